/*
 * XAML extension that looks up Key in the strings resources, falling back to the key itself, and
 * formats the result with ProductInfo.Name as {0}.
 */
using System;
using System.Windows.Markup;

namespace RPCWebOpener
{
    using ZaldaRio.Properties;
    public class StringFormatExtension : MarkupExtension
    {
        public string Key { get; }

        public StringFormatExtension(string key)
        {
            Key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return string.Format(strings.ResourceManager.GetString(Key) ?? Key ?? "", ProductInfo.Name);
        }
    }
}
