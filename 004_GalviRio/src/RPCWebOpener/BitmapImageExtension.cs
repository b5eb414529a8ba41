using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace RPCWebOpener
{
    public class BitmapImageExtension : MarkupExtension
    {
        public string Suffix { get; set; }

        public BitmapImageExtension(string suffix) //Suffix
        {
            Suffix = suffix;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string prefix = ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? "rd" : "rpc";
            string filename = prefix + Suffix + ".png";
            filename = Path.Combine("pack://application:,,,/", filename);
            return new BitmapImage(new Uri(filename, UriKind.RelativeOrAbsolute));
        }
    }
}
