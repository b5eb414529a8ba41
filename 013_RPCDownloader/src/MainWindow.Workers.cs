using Microsoft.Win32;
using RPCDownloader.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Web;

namespace RPCDownloader
{
    /// <summary>
    /// The jobs that the constructor dispatches to, one per mode.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The cmd processes started by ExecuteCommand; the service mode kills them when done.
        /// </summary>
        public List<int> ProcessIDList = new List<int>();
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const string BriveDorUninstallKey = @"Microsoft\Windows\CurrentVersion\Uninstall\BriveDor_is1";
        private const string InnoSilent = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART";

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        private static string AppFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// Runs a job on a worker thread, so that the window keeps painting, and ends the process
        /// when it is done.
        /// </summary>
        private void RunInBackground(string jobName, Action job)
        {
            Thread thread = new Thread(() =>
            {
                try { job(); }
                catch (Exception ex) { Log.WriteErrorLog("Ex @ " + jobName + " [" + ex.ToString() + "]"); }
                Log.WriteErrorLog(jobName + " done, closing downloader");
                Environment.Exit(0);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void ReportProgress(int percent)
        {
            Dispatcher.BeginInvoke(new Action(() => Title = strings.String_1 + " " + percent + "%"));
        }

        /// <summary>
        /// Downloads an installer to the temp folder, runs it silently and, when it succeeds (0, or
        /// 3010 with a restart pending), records iniKey in RPCSettings.ini so later runs skip it.
        /// </summary>
        private void DownloadAndInstall(string url, string arguments, string iniKey)
        {
            RunInBackground("Install " + iniKey, () =>
            {
                DownloadURL = url;
                if (string.IsNullOrEmpty(url))
                {
                    Log.WriteErrorLog("No download link for " + iniKey);
                    return;
                }
                exeName = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
                if (DownloadHelper.DownloadFile(url, exeName, HTTPTIMEOUT, ReportProgress))
                {
                    int exitCode = DownloadHelper.RunAndWait(exeName, arguments);
                    if (exitCode == 0 || exitCode == 3010)
                        new IniFile("RPCSettings.ini").Write(iniKey, "1", "General Settings");
                    try { File.Delete(exeName); } catch (Exception) { }
                }
            });
        }

        private void DownloadVCR12(string url)
        {
            DownloadAndInstall(url, "/install /quiet /norestart", "Vcredist");
        }

        private void DownloadPrinterVCRedist(string url)
        {
            DownloadAndInstall(url, "/install /quiet /norestart", "PrinterVSredist");
        }

        private void DownloadVCR2008(string url)
        {
            DownloadAndInstall(url, "/q", "Vcredist2008");
        }

        /// <summary>
        /// Downloads a component zip into the program folder; on success writes "yes" under iniKey,
        /// the value that the calling mode reads as installed.
        /// </summary>
        private void DownloadZipComponent(string url, string iniKey)
        {
            RunInBackground("Download " + iniKey, () =>
            {
                DownloadURL = url;
                if (DownloadHelper.DownloadAndExtract(url, AppFolder, HTTPTIMEOUT, ReportProgress))
                    new IniFile("RPCSettings.ini").Write(iniKey, "yes", "General Settings");
            });
        }

        private void DownloadPerfViewer(string url)
        {
            DownloadZipComponent(url, "PerformanceViewerzip");
        }

        private void Download32bitViewer(string url)
        {
            DownloadZipComponent(url, App.StoreAppViewerzip ? "StoreAppViewerzip" : "b32Viewerzip");
        }

        private void DownloadPdfdll()
        {
            dllDestPath = AppFolder;
            RunInBackground("DownloadPdfdll", () => DownloadHelper.DownloadAndExtract(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SpirePdf), dllDestPath, HTTPTIMEOUT, ReportProgress));
        }

        /// <summary>
        /// Downloads ffmpeg.exe to its ProgramData place and copies it into the program folder.
        /// </summary>
        private void Download32bitFFmpegExe(string url, string sourcePath)
        {
            RunInBackground("Download32bitFFmpegExe", () =>
            {
                if (DownloadHelper.DownloadFile(url, sourcePath, HTTPTIMEOUT, ReportProgress))
                {
                    string destPath = ProgramFilesx86() + "\\" + GetProductName() + "\\ffmpeg.exe";
                    File.Copy(sourcePath, destPath, true);
                    Log.WriteErrorLog("File Copied from [" + sourcePath + "] To [" + destPath + "]");
                }
            });
        }

        /// <summary>
        /// Fetches the viewer service zip into the program folder and installs ViewerService from
        /// it (007's ViewerService.exe), so that the service's data folder is the viewer's; the
        /// caller has already removed the old service.
        /// </summary>
        private void CallCodecViewerDownload()
        {
            RunInBackground("CallCodecViewerDownload", () =>
            {
                string folder = AppFolder;
                if (DownloadHelper.DownloadAndExtract(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.RemotePCViewerzip), folder, HTTPTIMEOUT, ReportProgress))
                {
                    DownloadHelper.RunAndWait("sc.exe", "create ViewerService binPath= \"" + folder + "ViewerService.exe\" start= auto");
                    DownloadHelper.RunAndWait("sc.exe", "start ViewerService");
                }
            });
        }

        /// <summary>
        /// Removes the viewer service and its program.
        /// </summary>
        private void UninstallCodecViewer()
        {
            foreach (Process process in Process.GetProcessesByName("ViewerService"))
                process.Kill();
            foreach (string service in new[] { "ViewerService", "RPCViewerService" })
            {
                DownloadHelper.RunAndWait("sc.exe", "stop " + service);
                DownloadHelper.RunAndWait("sc.exe", "delete " + service);
            }
            if (File.Exists(AppFolder + "ViewerService.exe"))
                File.Delete(AppFolder + "ViewerService.exe");
        }

        /// <summary>
        /// Deletes the codec DLLs of the "zip" component and clears dllStatus.
        /// </summary>
        private void UninstallCodec()
        {
            foreach (string file in ZipFolderStructure[""])
            {
                if (File.Exists(AppFolder + file))
                    File.Delete(AppFolder + file);
            }
            new IniFile("RPCSettings.ini").Write("dllStatus", "", "General Settings");
        }

        /// <summary>
        /// Uninstalls the product's Windows Installer entry, found by its display name.
        /// </summary>
        private void UninstallMSIWrapper()
        {
            string displayName = GetProductName();
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (RegistryKey uninstall = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                {
                    foreach (string productCode in uninstall?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey product = uninstall.OpenSubKey(productCode))
                        {
                            if (string.Equals(product?.GetValue("DisplayName") as string, displayName, StringComparison.OrdinalIgnoreCase) && productCode.StartsWith("{"))
                            {
                                DownloadHelper.RunAndWait("msiexec.exe", "/x " + productCode + " /qn /norestart");
                                return;
                            }
                        }
                    }
                }
            }
            Log.WriteErrorLog("No installer entry for [" + displayName + "]");
        }

        /// <summary>
        /// Runs the BriveDor uninstaller silently; false when it is not installed.
        /// </summary>
        private bool UninstallBriveDor()
        {
            string keyPath = "SOFTWARE\\" + (Environment.Is64BitOperatingSystem ? "WOW6432Node\\" : "") + BriveDorUninstallKey;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                string uninstaller = (key?.GetValue("UninstallString") as string ?? "").Trim('"');
                if (string.IsNullOrEmpty(uninstaller))
                {
                    Log.WriteErrorLog("BriveDor360 is not installed");
                    return false;
                }
                return DownloadHelper.RunAndWait(uninstaller, InnoSilent) == 0;
            }
        }

        private void Uninstall360FromUninst()
        {
            UninstallBriveDor();
        }

        /// <summary>
        /// Thread job of b360/b360Uninstall: uninstalls, reports flag7 "0" and releases the waiters.
        /// </summary>
        private void Uninstall360()
        {
            if (UninstallBriveDor())
                UpdateFlag7("0");
            SetBriveDor360EventAndExit();
        }

        /// <summary>
        /// Thread job of b360 with status "1": installs BriveDor360 silently and reports flag7 "1",
        /// or "2" when it fails.
        /// </summary>
        private void BriveDor360Install()
        {
            string setup = Path.Combine(Path.GetTempPath(), "BriveDor360Setup.exe");
            bool installed = DownloadHelper.DownloadFile(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.BriveDor360), setup, HTTPTIMEOUT, ReportProgress)
                && DownloadHelper.RunAndWait(setup, InnoSilent) == 0;
            Log.WriteErrorLog("BriveDor360 Setup installation " + (installed ? "succeeded" : "not succeded"));
            UpdateFlag7(installed ? "1" : "2");
            SetBriveDor360EventAndExit();
        }

        private void SetBriveDor360EventAndExit()
        {
            new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360").Set();
            Thread.Sleep(2000);
            Environment.Exit(0);
        }

        /// <summary>
        /// Reports the cloud-backup state (flag7) of this machine to update_host_info, with the
        /// signed-in user's tokens from RPCSettings.ini. Nothing is sent when one is missing.
        /// </summary>
        private bool UpdateFlag7(string strFlag7)
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string user = ini.Read("Username", "DesktopIconClick");
                string viewer_at = ini.Read(user, "AT"), machine_id = ini.Read("ID", "General Settings"), host_at = ini.Read("HostAT", user);
                if (string.IsNullOrEmpty(host_at) || string.IsNullOrEmpty(viewer_at) || string.IsNullOrEmpty(machine_id))
                {
                    Log.WriteErrorLog("UpdateFlag7 skipped, tokens missing");
                    return false;
                }
                string postData = "token=" + HttpUtility.UrlEncode(host_at) + "&proxy_topic=" + HttpUtility.UrlEncode(viewer_at)
                    + "&machine_id=" + HttpUtility.UrlEncode(machine_id) + "&flag7=" + HttpUtility.UrlEncode(strFlag7)
                    + "&productCode=" + (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? "rdp" : "rpc");
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    client.Headers[HttpRequestHeader.UserAgent] = AGENT;
                    string response = client.UploadString(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.update_host_info), postData);
                    Log.WriteErrorLog("UpdateFlag7 [" + strFlag7 + "] response [" + response + "]");
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ UpdateFlag7 [" + ex.ToString() + "]");
                return false;
            }
        }

        /// <summary>
        /// Checks that the RpcApp files stand in RemotePCPerformance\RpcApp, where LordeFen unpacks
        /// them and the viewer looks, or the codec ("zip") files in the program folder.
        /// </summary>
        private bool CheckRPCAPPFolderDownloadStatus(string component)
        {
            if (component == "RpcApp")
                return DownloadHelper.IsFolderComplete(Path.Combine(AppFolder, "RemotePCPerformance", "RpcApp"), RpcAppFolderStructure);
            return DownloadHelper.IsFolderComplete(AppFolder, ZipFolderStructure);
        }

        private static ServiceController FindService(string name)
        {
            return ServiceController.GetServices().FirstOrDefault(s => string.Equals(s.ServiceName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Creates the RPC service when it is missing, or starts it when it is not running.
        /// </summary>
        private void CheckRPCServiceStatus()
        {
            string name = SetupProductTypeMapping.GetInstance.GetServiceName(ServiceNameEnum.RPC);
            using (ServiceController service = FindService(name))
            {
                if (service == null)
                    CreateRPCService();
                else if (service.Status != ServiceControllerStatus.Running)
                {
                    Log.WriteErrorLog("Service [" + name + "] is " + service.Status + ", starting it");
                    ExecuteCommand("sc start " + name);
                }
            }
        }

        /// <summary>
        /// Registers the RPC service for the service program beside this one and starts it.
        /// </summary>
        private void CreateRPCService()
        {
            string name = SetupProductTypeMapping.GetInstance.GetServiceName(ServiceNameEnum.RPC);
            using (ServiceController service = FindService(name))
            {
                if (service != null)
                    return;
            }
            Log.WriteErrorLog("Service [" + name + "] missing, creating it");
            ExecuteCommand("sc create " + name + " binPath= \"" + AppFolder + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Service) + ".exe\" start= auto");
            Thread.Sleep(2000);
            ExecuteCommand("sc start " + name);
        }

        private void RestartService()
        {
            RestartViewerService(SetupProductTypeMapping.GetInstance.GetServiceName(ServiceNameEnum.RPC));
        }

        /// <summary>
        /// Stops and starts an installed service, waiting up to a minute for each step.
        /// </summary>
        private void RestartViewerService(string serviceName)
        {
            try
            {
                using (ServiceController service = FindService(serviceName))
                {
                    if (service == null)
                    {
                        Log.WriteErrorLog("Service [" + serviceName + "] not installed");
                        return;
                    }
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                    }
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                    Log.WriteErrorLog("Service [" + serviceName + "] restarted");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ restart [" + serviceName + "] [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs the command in a hidden "cmd /K", which stays open; its id is kept in ProcessIDList.
        /// </summary>
        private void ExecuteCommand(string command)
        {
            try
            {
                Process process = Process.Start(new ProcessStartInfo("cmd.exe", "/K " + command) { WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true });
                ProcessIDList.Add(process.Id);
                Log.WriteErrorLog("Executed [" + command + "]");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ ExecuteCommand [" + command + "] [" + ex.ToString() + "]");
            }
        }

        private void KillProcess(int processId)
        {
            try
            {
                Process.GetProcessById(processId).Kill();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ KillProcess [" + processId + "] [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// WebView2 is installed when its EdgeUpdate client key has a version ("pv") other than
        /// 0.0.0.0, for the machine or for the user.
        /// </summary>
        private bool IsMicrosoftEdgeWebview2SetupInstalled()
        {
            const string client = @"Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            foreach (string keyPath in new[] { @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\" + client, @"HKEY_LOCAL_MACHINE\SOFTWARE\" + client, @"HKEY_CURRENT_USER\Software\" + client })
            {
                string version = Registry.GetValue(keyPath, "pv", null) as string;
                if (!string.IsNullOrEmpty(version) && version != "0.0.0.0")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The 32-bit Program Files folder (the only one on 32-bit Windows).
        /// </summary>
        private string ProgramFilesx86()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        }

        /// <summary>
        /// The installed edition's folder name: the full suite's when its folder exists, else the
        /// viewer's when that exists, else the full suite's.
        /// </summary>
        private string GetProductName()
        {
            string fullSuite = SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.FullSuite);
            string viewer = SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.ViewerOnly);
            if (!Directory.Exists(ProgramFilesx86() + "\\" + fullSuite) && Directory.Exists(ProgramFilesx86() + "\\" + viewer))
                return viewer;
            return fullSuite;
        }

        /// <summary>
        /// The auto-update check: the first line of the "winnew" file is the latest version. When
        /// it is newer than the UI of the installed edition (the exe its launch mode starts), the
        /// edition's setup is downloaded and run quietly; nothing is done when that UI is missing.
        /// </summary>
        private void AutoUpdateTriggerCheck()
        {
            RunInBackground("AutoUpdateTriggerCheck", () =>
            {
                bool helpDesk = App.strProductname == CommandLine.HelpDeskProduct || App.bhdViewerAutoUpdate;
                SetupProductTypeMapping mapping = SetupProductTypeMapping.GetInstance;
                WebUrlEnum setupUrl = WebUrlEnum.RemotePC;
                string[] uis = { AppFolder + mapping.GetExeName(ExeNameEnum.FullUI) + ".exe" };
                if (helpDesk)
                {
                    setupUrl = WebUrlEnum.HelpDeskViewer;
                    uis = new[] { ProgramFilesx86() + "\\HelpDesk Viewer\\RPCHelpdeskViewer.exe" };
                }
                else if (new IniFile("RPCSettings.ini").Read("RPCType", "General Settings") == "host")
                {
                    setupUrl = WebUrlEnum.RemotePCHost;
                    uis = new[] { AppFolder + mapping.GetExeName(ExeNameEnum.HostUI) + ".exe", AppFolder + mapping.GetExeName(ExeNameEnum.RegularHostUI) + ".exe" };
                }
                else if (GetProductName() == mapping.GetFolderFileName(SetupTypeEnum.ViewerOnly))
                {
                    setupUrl = WebUrlEnum.RemotePCViewer;
                    uis = new[] { ProgramFilesx86() + "\\" + GetProductName() + "\\" + mapping.GetExeName(ExeNameEnum.ViewerUI) + ".exe" };
                }
                string ui = uis.FirstOrDefault(File.Exists);
                if (ui == null)
                {
                    Log.WriteErrorLog("AutoUpdate skipped, no UI of this edition [" + string.Join(", ", uis) + "]");
                    return;
                }
                string versionFile = Path.Combine(Path.GetTempPath(), "winnew.txt");
                if (!DownloadHelper.DownloadFile(mapping.GetWebUrl(helpDesk ? WebUrlEnum.Helpdeskwinnew : WebUrlEnum.winnew), versionFile, HTTPTIMEOUT, null))
                    return;
                Version latest, installed;
                Version.TryParse(File.ReadAllLines(versionFile).FirstOrDefault()?.Trim(), out latest);
                Version.TryParse(FileVersionInfo.GetVersionInfo(ui).FileVersion, out installed);
                Log.WriteErrorLog("AutoUpdate latest [" + latest + "] installed [" + installed + "] of [" + ui + "]");
                if (latest == null || (installed != null && latest <= installed))
                    return;

                string setup = Path.Combine(Path.GetTempPath(), setupUrl + "Setup.exe");
                if (DownloadHelper.DownloadFile(SetupProductTypeMapping.GetInstance.GetWebUrl(setupUrl), setup, HTTPTIMEOUT, ReportProgress))
                    Process.Start(new ProcessStartInfo(setup, "/quiet"));
            });
        }
    }
}
