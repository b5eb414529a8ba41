using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows;

namespace RPCDownloader
{
    /// <summary>
    /// Reads the mode flags from the command line (see CommandLine.ParseFlags) and opens
    /// MainWindow, whose constructor runs the selected mode.
    /// </summary>
    public partial class App : Application
    {
        public static bool bVcredist, bPrinterVcredist, bVcredist2008, bAutoServiceStop, bServiceMonitor, bPdfdll, bWebView, bSS,
            bMSIUninstall, bCHUninstall, bBriveDorUninstall, bCVUninstall, bCodec, bCodecAutoupdate, bCodecViewerAutoupdate,
            bCodecViewerDownload, btrayRefresh, b360, b360Uninstall, bServicehealthCheck, bSuiteLaunch, bViewerUILaunch,
            bPerformanceViewerzip, bhdViewer, bFFmpeg, StoreAppViewerzip, b32Viewerzip, bAutoupdatefromWebMsgTo, bhdViewerAutoUpdate;
        public static string strProductname = string.Empty;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Log.dataPath = new IniFile("Path.INI").Read("path", "Path");
            // The same program ships as RPCDownloader and as RDDownloader.
            ProductInfo.ProductType = Process.GetCurrentProcess().ProcessName.StartsWith("RD", StringComparison.OrdinalIgnoreCase) ? ProductTypeEnum.RemoteDesktop : ProductTypeEnum.RemotePC;
            SetupProductTypeMapping.GetInstance.Initializemappings();
            List<string> flags = CommandLine.ParseFlags(e.Args, out strProductname);
            Log.WriteErrorLog("Downloader started with [" + string.Join(" ", e.Args) + "]");
            // A mistyped argument stops here rather than falling into the default auto-update.
            if (flags == null)
            {
                Log.WriteErrorLog("No argument matched, closing downloader");
                Shutdown();
                return;
            }
            foreach (string flag in flags)
                typeof(App).GetField(flag).SetValue(null, true);

            // MainWindow skips every mode for bAutoServiceStop; the stop itself is done here.
            if (bAutoServiceStop)
            {
                try
                {
                    using (ServiceController service = new ServiceController(SetupProductTypeMapping.GetInstance.GetServiceName(ServiceNameEnum.RPC)))
                    {
                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        }
                        Log.WriteErrorLog("Service stopped [" + service.ServiceName + "]");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Ex @ AutoServiceStop [" + ex.ToString() + "]");
                }
                Shutdown();
                return;
            }
            // The constructor runs the mode; modes without UI hide the window, which then stays unshown.
            MainWindow window = new MainWindow();
            if (window.Visibility != Visibility.Hidden)
                window.Show();
        }
    }
}
