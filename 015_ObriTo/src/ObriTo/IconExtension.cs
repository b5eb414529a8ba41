/*
 * XAML markup extension that reads a flavour-specific .ico from application resources and hands it
 * to WPF as a BitmapSource.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Interop;


namespace ObriTo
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
            var prefix = App.IsRemoteDesktopApp ? "rd" : "rpc";
            // The name is built the same way as the PNG one: "rd" or "rpc", then Suffix, then
            // .ico.
            var icon = new Icon(System.Windows.Application.GetResourceStream(new Uri(".\\Resources\\"+prefix+Suffix+".ico", UriKind.RelativeOrAbsolute)).Stream);
            // Int32Rect.Empty converts the whole icon, and the empty size options keep its native
            // size.
            var image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            return  image;
        }
    }
}
