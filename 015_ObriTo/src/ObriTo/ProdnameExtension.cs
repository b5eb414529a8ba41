/*
 * XAML markup extension that yields a string resource with the product name filled in.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Markup;
namespace ObriTo
{
    public class ProdnameExtension : MarkupExtension
    {
        public string Key { get; }

        public ProdnameExtension(string key)
        {
            Key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Falls back to the key itself, then to empty text; any {0} in the chosen text
            // receives ProductInfo.Name.
            return string.Format(Properties.strings.ResourceManager.GetString(Key) ?? Key ?? "", ProductInfo.Name);
        }
    }
}
