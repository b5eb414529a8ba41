/*
 * Static product settings: ImagePrefix feeds PrefixedImageSource's resource keys and Name fills
 * ProdnameExtension's {0}. LauncherType is private and only ever set by its initialiser, so
 * IsApplicationLauncher and IsWebLauncher are true and IsZipLauncher is false.
 */
using System.Security;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Windows;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace GalviRio
{
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType = ProductTypeEnum.RemotePC;
        public static SetupTypeEnum SetupType = SetupTypeEnum.FullSuite;
        public static string ImagePrefix = "RPC";
        public static string Name = "RemotePC";
        private static LauncherTypeEnum LauncherType = LauncherTypeEnum.Application;
        public static bool IsWebLauncher => IsApplicationLauncher || IsZipLauncher;
        public static bool IsApplicationLauncher => LauncherType == LauncherTypeEnum.Application;
        public static bool IsZipLauncher => LauncherType == LauncherTypeEnum.Zip;
    }
}
