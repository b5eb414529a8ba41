/*
 * On startup, the app checks whether the printer and plugin component files exist under the entry
 * assembly's folder. For each group with a file missing, it downloads a setup executable from a
 * fixed URL, runs it silently into the executing assembly's folder, waits for it to finish, then
 * deletes it. The two checks run in sequence, then the process exits with code 0. Download state
 * is shared through the retryCount and isDownloadSuccess fields, which DownloadFilefromUrl resets
 * before each download and downloadFile updates. Each step catches and logs its own exceptions, so
 * a failure in the printer check does not stop the plugins check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;


namespace RPCPerformanceDownloader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// basePath is static so the instance field initializers below can refer to it.
        /// </summary>
        static string basePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        /// <summary>
        /// These paths are the marker files for the checks; if any single path in a group is
        /// absent, that group's whole setup is downloaded again.
        /// </summary>
        string printerInstallfilepath = Path.Combine(basePath, "RpcPrinter");
        string printerAdapterInstallfilepath= Path.Combine(basePath, "RpcPrinter", "RemotePCAdapter.exe");
        string printerUnInstallfilepath = Path.Combine(basePath, @"uninst_printer.exe");
        string pluginsInstallfilepath = Path.Combine(basePath, "RpcApp", "p2p-win.dll");
        string ftuInstallfilepath = Path.Combine(basePath, "RpcApp" ,"Tools", "TransferServer.exe");
        string chatInstallfilepath = Path.Combine(basePath, "RpcApp" ,"Tools", "Chat.exe");
        string printerInstallationurl = "https://downloads.example/downloads/PerformancePrinter.exe";
        string pluginsInstallationurl = "https://downloads.example/downloads/PerformancePlugins.exe";
        /// <summary>
        /// With the check retryCount &lt;= 1 in downloadFile, each download is attempted at most
        /// twice.
        /// </summary>
        int retryCount = 0;
        bool isDownloadSuccess;

        protected override void OnStartup(StartupEventArgs e)
        {
            LogWriter.Info("-----Starting RPCPerformanceDownloader App------");
            PrinterInstallationCheck();
            PluginsInstallationCheck();
            // exit ends the process here, so startup never goes on to show a window.
            exit();
        }

        private void PrinterInstallationCheck()
        {
            try
            {
                LogWriter.Info("Printer Re-Installation Checking");
                // The printer folder is tested as a directory, while the adapter and uninstaller
                // are tested as files.
                if (!Directory.Exists(printerInstallfilepath) || !File.Exists(printerUnInstallfilepath) || !File.Exists(printerAdapterInstallfilepath))
                {
                    LogWriter.Info("Printer Installation files are missing");
                    LogWriter.Info("Starting to download printer installation files");
                    DownloadFilefromUrl(printerInstallationurl);
                }
                else
                {
                    LogWriter.Info("Printer Installation files are already present");
                }

            }
            catch (Exception ex)
            {
                LogWriter.Info("Exception occured in PrinterInstallation path check" + ex.Message);
            }

        }

        private void PluginsInstallationCheck()
        {
            try
            {
                LogWriter.Info("Plugins Re-Installation Checking");
                if (!File.Exists(pluginsInstallfilepath) || !File.Exists(chatInstallfilepath) || !File.Exists(ftuInstallfilepath))
                {
                    LogWriter.Info("Plugins Installation files are missing");
                    LogWriter.Info("Starting to download plugins installation files");
                    DownloadFilefromUrl(pluginsInstallationurl);

                }
                else
                {
                    LogWriter.Info("Plugins Installation files are already present");
                }

            }
            catch (Exception ex)
            {
                LogWriter.Info("Exception occured in PluginsInstallation path check" + ex.Message);
            }

        }

        private void DownloadFilefromUrl(string downloadPath)
        {
            try
            {
                // These are reset on every call, so the plugins download is not affected by the
                // printer download's result or retry count.
                isDownloadSuccess = false;
                retryCount = 0;
                setSecurityProtocol();
                // The saved name is the URL's last segment, e.g. PerformancePrinter.exe placed
                // next to the executing assembly.
                string savePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.GetFileName(downloadPath));
                LogWriter.Info("File download started in to the path: " + savePath);
                downloadFile(downloadPath, savePath);
                if (isDownloadSuccess)
                {
                    LogWriter.Info("File download completed in to the path: " + savePath);
                    // StartProcess blocks until the setup exits, so the delete below only runs
                    // after the installer is done with the file.
                    StartProcess(savePath);
                    try
                    {
                        File.Delete(savePath);
                        LogWriter.Info("Deleted the downloaded file.");
                    }
                    catch (Exception e)
                    {
                        LogWriter.Error("Exception in file delete: " + e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception on file download: " + e.ToString());
            }
        }

        private void StartProcess(string path)
        {
            LogWriter.Info("Setup file launching started.");
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            // The target directory is appended unquoted after "/D=" as the last argument, e.g. "/S
            // /D=C:\App".
            processStartInfo.Arguments = "/S" + " /D=" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            processStartInfo.CreateNoWindow = true;
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processStartInfo.FileName = path;
            processStartInfo.RedirectStandardInput = true;
            processStartInfo.RedirectStandardOutput = false;
            // Process.Start requires UseShellExecute to be false when standard input is
            // redirected.
            processStartInfo.UseShellExecute = false;

            try
            {
                Process process = Process.Start(processStartInfo);
                process.WaitForExit();
                LogWriter.Info("Setup file completed successfully.");
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in starting the setup file : " + e.ToString());
            }
        }
        void setSecurityProtocol()
        {
            try
            {
                // This must run before downloadFile, because it sets the protocols used by later
                // WebClient connections in this process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in setting ServicePointManager SecurityProtocol: " + e.ToString());
            }

        }

        void downloadFile(string downloadPath, string savePath)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(downloadPath, savePath);
                }
                // This is reached only when DownloadFile returned without throwing.
                isDownloadSuccess = true;

            }
            catch (Exception e)
            {
                LogWriter.Error("Exception on file download: " + e.ToString());
                retryCount++;
                // Trace: after the first failure retryCount is 1, so it retries; after a second
                // failure it is 2, so it stops with isDownloadSuccess still false, and the caller
                // skips running the setup.
                if (retryCount <= 1)
                {
                    downloadFile(downloadPath, savePath);
                }
            }
        }

        public void exit()
        {
            LogWriter.Info("-----Exiting RPCPerformanceDownloader App-------");
            // The exit code is 0 whether or not the downloads and installs succeeded.
            Environment.Exit(0);
        }
    }
}
