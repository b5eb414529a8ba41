/*
 * Starts the downloader as one instance across all sessions: a named global mutex decides whether
 * this process goes on or kills itself. The first instance sets the product type from its process
 * name, loads the data folder and type setting from two INI files, then acts on its command-line
 * arguments. A lone PRINT_UNINSTALL argument removes printer packages, restarts the spooler,
 * clears the installed flag, signals a named event and exits. Otherwise a PrinterDownloader is
 * created, and the mutex is released when it closes. Log writes into the folder read here, so log
 * lines written before that read go elsewhere.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace RPCDownloader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private IniFile ini = new IniFile("Path.INI");
       /// <summary>
       /// Folder prefix that Log puts before its file names; while it is still empty, log files are
       /// created in the working directory.
       /// </summary>
       public static string dataPath = string.Empty;
        /// <summary>
        /// Set to true only when the sole argument is PRINT_INSTALL.
        /// </summary>
        public static bool IsPrinterInstallPref = false;
        public static bool bShowMainWindow = false;
        public static string CalvaBexType = string.Empty;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            // The mutex is owned at creation and global, so a second launch in any session gets
            // createdNew false and is killed in the else branch.
            var mutex = new System.Threading.Mutex(true, "Global\\RPCPrinterDownloaderMutex2018", out createdNew);
            if (createdNew)
            {
                // As in the downloader, an exe named RD… works as RemoteDesktop.
                ProductInfo.ProductType = Process.GetCurrentProcess().ProcessName.StartsWith("RD", StringComparison.OrdinalIgnoreCase) ? ProductTypeEnum.RemoteDesktop : ProductTypeEnum.RemotePC;
                ini = new IniFile("Path.INI");
                // The folder is read before any logging below, so that Log writes into it.
                App.dataPath = ini.Read("path", "Path");
                ini = new IniFile("RPCSettings.ini");
                App.CalvaBexType = ini.Read("RPCType", "General Settings");
                // This only logs; execution continues and still creates the downloader.
                if (e.Args.Length == 0)
                    Log.WriteErrorLog("No args received so, closing exe");

                if (e.Args.Length == 1 && e.Args[0] == "PRINT_INSTALL")
                {
                    App.IsPrinterInstallPref = true;
                    Log.WriteErrorLog("Recieved args [" + e.Args[0] + "]");                    
                }
                  
                if (e.Args.Length == 1 && e.Args[0] == "PRINT_UNINSTALL")
                {
                    try
                    {
                        Log.WriteErrorLog("Recieved args [" + e.Args[0] + "]");
                        Log.WriteErrorLog("Printer Uninstalled starting  ..via preferences ");
                        //Uninstalling CalvaBex Printer driver
                        PrinterDownloader.RunUninstallMSI("{4011606E-CB2A-46D7-8A5E-7EF535C3DEA7}");
                        PrinterDownloader.RunUninstallMSI("{AA4B39D8-F8D7-43D2-9797-4E887760E360}");
                        PrinterDownloader.RunUninstallMSI("{40E22742-1A82-4B3B-9C75-EFE349E1AC8B}");
                        PrinterDownloader.RunUninstallMSI("{0CF4A039-A836-4DC6-A785-178815EFBB11}");
                       
                        Log.WriteErrorLog("Printer Uninstalling ..via preferences ");
                        IniFile IniUninst = new IniFile("RPCSettings.ini");
                        Log.WriteErrorLog("before CheckStartSpoolerService");
                        // The spooler is checked before and after the printer removal, with pauses
                        // of 3 and 2 seconds between the steps.
                        PrinterDownloader.CheckStartSpoolerService();
                        Log.WriteErrorLog("after CheckStartSpoolerService ");
                        System.Threading.Thread.Sleep(3000);
                        Log.WriteErrorLog("before UninstallPdfScribePrinter");
                        PrinterDownloader.UninstallPdfScribePrinter();
                        Log.WriteErrorLog("after UninstallPdfScribePrinter");

                        // Marks the printer as not installed in RPCSettings.ini, a different file
                        // from the one that holds the data folder.
                        IniUninst.Write("IsPrinterInstalled", "0", "General Settings");
                        System.Threading.Thread.Sleep(2000);
                        Log.WriteErrorLog("before CheckStartSpoolerService");
                        PrinterDownloader.CheckStartSpoolerService();
                        Log.WriteErrorLog("after CheckStartSpoolerService");
                        System.Threading.Thread.Sleep(2000); 

                        EventWaitHandle oDoneEvent;
                       // This manual-reset named event is global, so a process in another session
                       // waiting on it is released, and it stays signalled until it is reset; a
                       // 500 ms pause follows.
                       oDoneEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCPrinterDriverOperationDone");
                        oDoneEvent.Set();
                        Log.WriteErrorLog("Global\\RPCPrinterDriverOperationDone event set");
                        Thread.Sleep(500);
                    }

                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ Uninstall time [" + ex.ToString() + "]");
                    }
                    // The process exits whether the uninstall succeeded or threw, so in this mode
                    // the downloader below is never created.
                    Environment.Exit(0);
                    Application.Current.Shutdown();
                }
                PrinterDownloader printerDownloader = null;
                try
                {
                    printerDownloader = new PrinterDownloader();
                    // Releasing the named mutex when the window closes lets a new instance start
                    // after that.
                    printerDownloader.Closed += (sender2, args) => mutex.Close();
                    // The window is shown modally only when this static flag is true; it starts as
                    // false.
                    if (bShowMainWindow)
                        printerDownloader.ShowDialog();
                }
                catch (Exception ex) { Log.WriteErrorLog("Appstartup path [" + ex.Message.ToString() + "]"); }
            }
            else
                System.Diagnostics.Process.GetCurrentProcess().Kill();

        }

    }
}
