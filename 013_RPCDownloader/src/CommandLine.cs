using System;
using System.Collections.Generic;
using System.Linq;

namespace RPCDownloader
{
    /// <summary>
    /// The rules that turn the downloader's arguments into App's mode flags.
    /// </summary>
    public static class CommandLine
    {
        /// <summary>
        /// The App fields that an argument can set; each selects one branch of MainWindow.
        /// </summary>
        public static readonly string[] FlagNames =
        {
            "bVcredist", "bPrinterVcredist", "bVcredist2008", "bAutoServiceStop", "bServiceMonitor", "bPdfdll", "bWebView", "bSS",
            "bMSIUninstall", "bCHUninstall", "bBriveDorUninstall", "bCVUninstall", "bCodec", "bCodecAutoupdate", "bCodecViewerAutoupdate",
            "bCodecViewerDownload", "btrayRefresh", "b360", "b360Uninstall", "bServicehealthCheck", "bSuiteLaunch", "bViewerUILaunch",
            "bPerformanceViewerzip", "bhdViewer", "bFFmpeg", "StoreAppViewerzip", "b32Viewerzip", "bAutoupdatefromWebMsgTo", "bhdViewerAutoUpdate"
        };

        public const string HelpDeskProduct = "HelpDesk";

        /// <summary>
        /// An argument names a flag without its "b" prefix, in any case, with an optional leading
        /// '/' or '-': "ServiceMonitor" or "/servicemonitor" sets bServiceMonitor, "360" sets b360,
        /// "StoreAppViewerzip" sets StoreAppViewerzip. "HelpDesk" sets the product name. Other
        /// arguments are logged and ignored; with no argument at all the downloader runs its default
        /// auto-update check. Returns null when arguments were given and none matched.
        /// </summary>
        public static List<string> ParseFlags(string[] args, out string productName)
        {
            productName = string.Empty;
            List<string> flags = new List<string>();
            int matched = 0;
            foreach (string arg in args)
            {
                string name = arg.Trim().TrimStart('/', '-');
                if (string.Equals(name, HelpDeskProduct, StringComparison.OrdinalIgnoreCase))
                {
                    productName = HelpDeskProduct;
                    matched++;
                    continue;
                }
                string flag = FlagNames.FirstOrDefault(f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase)
                    || (f.StartsWith("b") && string.Equals(f.Substring(1), name, StringComparison.OrdinalIgnoreCase)));
                if (flag == null)
                    Log.WriteErrorLog("Unknown argument [" + arg + "] ignored");
                else
                {
                    matched++;
                    if (!flags.Contains(flag))
                        flags.Add(flag);
                }
            }
            return args.Length > 0 && matched == 0 ? null : flags;
        }
    }
}
