/*
 * Markup extension that returns the localized string for Key with ProductInfo.Name filled into its
 * {0}; an unknown key yields the text "!!Key!!".
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Markup;

namespace GalviRio
{
    public class ProdnameExtension : MarkupExtension
    {
        public string Key { get; }
        public ProdnameExtension(string key) { Key = key; }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return string.Format((Properties.strings.ResourceManager.GetString(Key) ?? "!!" + Key + "!!"), ProductInfo.Name);
        }
    }
}
