namespace ObriTo
{
    using System;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Read by the markup extensions when the interface loads, so ProductType must be set before
    /// any XAML that uses them is parsed.
    /// </summary>
    public static class ProductInfo
    {
        /// <summary>
        /// For RPC build internal, set this value to CalvaBex;
        /// Outside, set this value as per build requirement
        /// </summary>
        public static ProductTypeEnum ProductType;

        /// <summary>
        /// For RPC build internal, set this value to SetupType.Internal;
        /// Outside, set this value as per build requirement
        /// </summary>
        public static SetupTypeEnum SetupType;

        // used to create the tab for localisations
        public static string Name
        {
            get
            {
                return GetName();
            }
        }

        // used to ref pck uri prefix
        public static string Prefix
        {
            get
            {
                return GetPrefix();
            }
        }

        /// <summary>
        /// Any ProductType value other than RemoteDesktop falls back to the CalvaBex name, including
        /// the default value of the field.
        /// </summary>
        private static string GetName()
        {
            switch (ProductType)
            {
                case ProductTypeEnum.RemotePC:
                    return "CalvaBex";

                case ProductTypeEnum.RemoteDesktop:
                    return "RemoteDesktop";

                default:
                    return "CalvaBex";
            }
        }

        /// <summary>
        /// Follows the same fallback as GetName, so the name and the image prefix stay paired:
        /// CalvaBex with "RPC", RemoteDesktop with "RD".
        /// </summary>
        private static string GetPrefix()
        {
            switch (ProductType)
            {
                case ProductTypeEnum.RemotePC:
                    return "RPC";

                case ProductTypeEnum.RemoteDesktop:
                    return "RD";

                default:
                    return "RPC";
            }
        }
    }

    public class ProdnameExtension : MarkupExtension
    {
        // value is just {Prod} which front end pack uri
        public ProdnameExtension(string key)
        {
            this.Key = key;
        }

        public string Key { get; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The resource string is a format pattern whose {0} becomes the product name. A
            // missing key shows "!!key!!" in the interface instead of failing. A stray brace in a
            // found resource makes string.Format throw.
            return string.Format(Properties.strings.ResourceManager.GetString(this.Key) ?? ("!!" + this.Key + "!!"), ProductInfo.Name);
        }
    }

    public class ProductImageExtension : MarkupExtension
    {
        // value is just {Pice} which front end pack uri
        public ProductImageExtension(string suffix)
        {
            this.Suffix = suffix;
        }

        public string Suffix { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var prefix = ProductInfo.Prefix;
            return new BitmapImage(new Uri($"pack://application:,,,/Resources/{prefix}{this.Suffix}", UriKind.RelativeOrAbsolute));
        }
    }
}
