extern alias Downloader;
global using DownloadHelper = Downloader::RPCDownloader.DownloadHelper;
global using IniFile = Downloader::RPCDownloader.IniFile;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using RPCPrinterUninstall = PreUninstall.RPCPrinterUninstall;

namespace RPCDownloader
{
    /// <summary>
    /// The printer job. With PRINT_INSTALL it downloads and installs the runtime and the printer
    /// MSI in the background, records IsPrinterInstalled and signals
    /// Global\RPCPrinterDriverOperationDone; with no job the program closes. The static members
    /// serve App's PRINT_UNINSTALL.
    /// </summary>
    public partial class PrinterDownloader : Window
    {
        private const int HTTPTIMEOUT = 12000;

        static PrinterDownloader()
        {
            SetupProductTypeMapping.GetInstance.Initializemappings();
            Downloader::RPCDownloader.Log.dataPath = App.dataPath; // DownloadHelper's lines: RPCDownloaderLogFile.txt, as Log's exception lines
        }

        public PrinterDownloader()
        {
            InitializeComponent();
            if (App.IsPrinterInstallPref)
                new Thread(InstallPrinter) { IsBackground = true }.Start();
            else
                Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
        }

        private void InstallPrinter()
        {
            try
            {
                IniFile ini = new IniFile(PredefinedElements.RPC_INI_FILE_NAME);
                string temp = Path.GetTempPath();
                if (string.IsNullOrEmpty(ini.Read("PrinterVSredist", PredefinedElements.RPC_INI_SEC_GEN)))
                {
                    string redist = Path.Combine(temp, "VC_redist.x64.exe");
                    if (DownloadHelper.DownloadFile(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.DownloadPrinterRedist), redist, HTTPTIMEOUT, null)
                        && IsSuccess(DownloadHelper.RunAndWait(redist, "/install /quiet /norestart")))
                        ini.Write("PrinterVSredist", "1", PredefinedElements.RPC_INI_SEC_GEN);
                }
                string url = SetupProductTypeMapping.GetInstance.GetWebUrl(Environment.Is64BitOperatingSystem ? WebUrlEnum.DownloadPrinterx64 : WebUrlEnum.DownloadPrinterx86);
                string msi = Path.Combine(temp, "Printer.msi");
                if (DownloadHelper.DownloadFile(url, msi, HTTPTIMEOUT, null))
                {
                    CheckStartSpoolerService();
                    bool installed = IsSuccess(DownloadHelper.RunAndWait("msiexec.exe", "/i \"" + msi + "\" /qn /norestart"));
                    Log.WriteErrorLog("Printer [" + SetupProductTypeMapping.GetInstance.GetPrinterName(PrinterNameEnum.RPC) + "] installed [" + installed + "]");
                    if (installed)
                        ini.Write("IsPrinterInstalled", "1", PredefinedElements.RPC_INI_SEC_GEN);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ Install printer [" + ex.ToString() + "]");
            }
            new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCPrinterDriverOperationDone").Set();
            Log.WriteErrorLog("Global\\RPCPrinterDriverOperationDone event set");
            Thread.Sleep(500);
            Environment.Exit(0);
        }

        /// <summary>
        /// 0 is success, 3010 success with a restart pending.
        /// </summary>
        private static bool IsSuccess(int exitCode)
        {
            return exitCode == 0 || exitCode == 3010;
        }

        /// <summary>
        /// Removes a Windows Installer product quietly; a code that is not installed is only logged
        /// by msiexec's exit code.
        /// </summary>
        public static void RunUninstallMSI(string productCode)
        {
            DownloadHelper.RunAndWait("msiexec.exe", "/x " + productCode + " /qn /norestart");
        }

        /// <summary>
        /// Starts the print spooler when it is not running and waits up to 30 seconds for it.
        /// </summary>
        public static void CheckStartSpoolerService()
        {
            try
            {
                using (ServiceController spooler = new ServiceController("Spooler"))
                {
                    if (spooler.Status != ServiceControllerStatus.Running)
                    {
                        spooler.Start();
                        spooler.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CheckStartSpoolerService [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Deletes the product's printer, if it is still there after its MSI removal, as the
        /// uninstall helper does.
        /// </summary>
        public static void UninstallPdfScribePrinter()
        {
            RPCPrinterUninstall.DeletePrinter(SetupProductTypeMapping.GetInstance.GetPrinterName(PrinterNameEnum.RPC));
        }
    }
}
