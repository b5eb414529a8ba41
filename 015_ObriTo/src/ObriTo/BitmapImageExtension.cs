/*
 * XAML markup extension that loads a PNG from the Resources folder, picked by the app flavour.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace ObriTo
{
    public class BitmapImageExtension : MarkupExtension
    {
        public string Suffix { get; set; }

        public BitmapImageExtension(string suffix)
        {
            Suffix = suffix;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var prefix = App.IsRemoteDesktopApp ? "rd" : "rpc";
            // Prefix and suffix join with no separator: suffix "Logo" gives rdLogo.png when
            // IsRemoteDesktopApp is true, else rpcLogo.png.
            var image = new BitmapImage(new Uri(".\\Resources\\"+prefix+Suffix+".png", UriKind.RelativeOrAbsolute));
            return image;
        }
    }
}
