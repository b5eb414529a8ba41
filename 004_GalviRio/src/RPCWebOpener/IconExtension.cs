/*
 * XAML markup extension that builds "rd" or "rpc" plus Suffix plus ".ico", choosing the prefix by
 * product type. It reads that pack resource stream into a System.Drawing Icon and converts the
 * icon's handle to a WPF BitmapSource, so it can be used where an ImageSource is expected.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace RPCWebOpener
{
    public class IconExtension : MarkupExtension
    {
        public string Suffix { get; set; }

        public IconExtension(string suffix)
        {
            Suffix = suffix;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string prefix = ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? "rd" : "rpc";
            string filename = prefix + Suffix + ".ico";
            filename = System.IO.Path.Combine("pack://application:,,,/", filename);

            Icon icon = new Icon(Application.GetResourceStream(new Uri(filename, UriKind.RelativeOrAbsolute)).Stream);
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
