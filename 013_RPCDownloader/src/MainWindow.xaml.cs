using Microsoft.CSharp;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cloudbackup = PreUninstall.Cloudbackup;
using RPCDownloader.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RPCDownloader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public string AGENT = "RemotePC Windows:";
        private string DownloadURL = string.Empty;
        private string exeName = string.Empty;
        private string WebViewExeName = string.Empty;

        public string dllPath = string.Empty;
        public string dllDestPath = string.Empty;

        public Dictionary<string, List<string>> RpcAppFolderStructure = new Dictionary<string, List<string>>
        {
            { "", new List<string>{"HardwareMonitorUtility.exe","avcodec-60.dll", "avformat-60.dll", "avutil-58.dll", "libx264-164.dll","libx265.dll", "avformat-60.dll","swscale-7.dll","Mp4RecordDll.dll", "avformat-60.dll"} },
            { "Tools", new List<string>{"Chat.exe","RpcAccessNotifier.exe","RpcAccessPermissionNotifier.exe","BouncyCastle.Crypto.dll", "Typography.OpenFont.dll" } },
            { "Resources",new List<string>{"it.dll","pt-br.dll"} }
        };
        public Dictionary<string, List<string>> ZipFolderStructure = new Dictionary<string, List<string>>
        {
            { "", new List<string>{"avcodec-59.dll","avfilter-8.dll","avformat-59.dll"} },
        };
        public int HTTPTIMEOUT = 12000;
        public MainWindow()
        {
            InitializeComponent();
            // Holds the window for one second after the XAML loads. Every launch mode pays this
            // delay before its branch runs.
            Thread.Sleep(1000);
            try
            {
                if (App.strProductname == "HelpDesk")
                {                    
                   HelpDeskProductLogo.Visibility = Visibility.Visible;
                   RPCProductLogo.Visibility = Visibility.Hidden;
                }
                else
                {                    
                   HelpDeskProductLogo.Visibility = Visibility.Hidden;
                   RPCProductLogo.Visibility = Visibility.Visible;
                }

                // Captions longer than 31 characters are cut to their first 29 characters plus
                // "...", and the tooltip keeps the full text. For example, a 40-character caption
                // shows 29 characters and the ellipsis.
                if (global::RPCDownloader.Properties.strings.String_1.ToString().Length > 31)
                {
                    Information.Text = global::RPCDownloader.Properties.strings.String_1.Substring(0, 29) + "...";
                    Information.ToolTip = global::RPCDownloader.Properties.strings.String_1;
                }
                else
                {
                    Information.Text = global::RPCDownloader.Properties.strings.String_1;
                }
                // These modes work with no visible UI, so the window is hidden. Any exception
                // while setting up the logos or caption is swallowed, and the selected mode still
                // runs.
                if (App.bVcredist || App.bSuiteLaunch || App.bViewerUILaunch || App.bhdViewer || App.bVcredist2008 || App.bPrinterVcredist || App.btrayRefresh || App.b360)
                {
                    this.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception)
            { }

            // Set before any branch below makes a web request, so every download this process
            // starts can negotiate TLS 1.0 through 1.2 and not only the framework default.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            if (App.bVcredist)
            {
                Log.WriteErrorLog("Downloader launched for VSredist");
                IniFile INI = new IniFile("RPCSettings.ini");
                // An empty INI value means the runtime is not yet recorded as installed. Any
                // non-empty value skips the download.
                if (string.IsNullOrEmpty(INI.Read("Vcredist", "General Settings")))
                {
                    // The 64-bit or 32-bit installer is chosen from the operating system's
                    // bitness, not from this process's bitness.
                    string strUrl = SetupProductTypeMapping.GetInstance.GetWebUrl(Environment.Is64BitOperatingSystem ? WebUrlEnum.EVc64 : WebUrlEnum.EVc32);
                    DownloadVCR12(strUrl);
                }
                else
                {
                    Log.WriteErrorLog("Visual studio redistributable already installed.");
                }

            }
            else if(App.bPrinterVcredist)
            {
                Log.WriteErrorLog("Downloader launched for printer VSredist");
                IniFile INI = new IniFile("RPCSettings.ini");
                if (string.IsNullOrEmpty(INI.Read("PrinterVSredist", "General Settings")))
                {                  
                    string strUrl = string.Empty;
                    // Only 64-bit systems get a URL. On 32-bit systems DownloadPrinterVCRedist
                    // receives an empty string.
                    if(Environment.Is64BitOperatingSystem)
                    {
                        strUrl = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.PVc64);
                    }
                    DownloadPrinterVCRedist(strUrl);                   
                }
                else
                {
                    Log.WriteErrorLog("Visual studio printer redistributable already installed. ");
                    // Only this "already installed" branch exits at once. The other runtime
                    // branches leave the process running.
                    Application.Current.Shutdown();
                    System.Environment.Exit(0);
                }

            }
            else if (App.bVcredist2008)
            {
                Log.WriteErrorLog("Downloader launched for VSredist2008");
                IniFile INI = new IniFile("RPCSettings.ini");
                if (string.IsNullOrEmpty(INI.Read("Vcredist2008", "General Settings")))
                {                    
                    string strUrl = string.Empty;
                    // As with the printer runtime, 32-bit systems pass an empty URL to
                    // DownloadVCR2008.
                    if(Environment.Is64BitOperatingSystem)
                    {
                        strUrl = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Vc2008x64);
                    }                    
                    DownloadVCR2008(strUrl);
                }
                else
                {
                    Log.WriteErrorLog("Visual studio redistributable already installed. ");
                }

            }

            else if (!App.bAutoServiceStop)
            {

                if (App.bServiceMonitor)
                {
                    // Short delay before the service check. The RpcApp and zip component checks
                    // run after the service check and only when their INI flags are not yet "1".
                    Thread.Sleep(2000);
                    CheckRPCServiceStatus();                    
                    IniFile INI = new IniFile("RPCSettings.ini");
                    // Once the folder check passes, RpcAppStatus is written as "1", so later runs
                    // skip the check. If the check fails, the background utility is launched to
                    // fetch the files, and the flag stays unset until a later run finds the folder
                    // complete.
                    if(INI.Read("RpcAppStatus", "General Settings") != "1")
                    {
                        Log.WriteErrorLog("RpcAppStatus is not one, so checking folder");

                        if (!CheckRPCAPPFolderDownloadStatus("RpcApp"))
                        {
                            try
                            {
                                string strWorkPath = Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                                // Keeps the trailing backslash. For example, C:\App\x.exe gives
                                // C:\App\, so the executable name can be appended directly.
                                string strPath = strWorkPath.Substring(0, strWorkPath.LastIndexOf('\\') + 1);
                                if (File.Exists(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.BackgroundUtility) + ".exe"))
                                {
                                    // The utility is started in the signed-in user's session
                                    // first. Any result other than 1 counts as failure and falls
                                    // back to a normal start in this process's own context.
                                    int b = DesktopUser.RunAsDesktopUser(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.BackgroundUtility) + ".exe", "rpcapp", strPath);

                                    if (b != 1)
                                    {
                                        ProcessStartInfo ProcessInfo = new ProcessStartInfo(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.BackgroundUtility) + ".exe", "rpcapp");
                                        Process.Start(ProcessInfo);
                                        Log.WriteErrorLog("LordeFen desktopuser failed, so launching LordeFen as process for rpcapp");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("Ex @ LordeFen launch [" + ex.ToString() + "]");
                            }
                        }
                        else
                        {
                            Log.WriteErrorLog("RpcApp Folder upto date - Inside Check");
                            INI.Write("RpcAppStatus", "1", "General Settings");
                        }
                    }
                    // Same pattern as RpcAppStatus, but for the zip component under the dllStatus
                    // flag.
                    if (INI.Read("dllStatus", "General Settings") != "1")
                    {
                        if (!CheckRPCAPPFolderDownloadStatus("zip"))
                        {                            
                            try
                            {
                                string strWorkPath = Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                                string strPath = strWorkPath.Substring(0, strWorkPath.LastIndexOf('\\') + 1);
                                if (File.Exists(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.BackgroundUtility) + ".exe"))
                                {
                                    int b = DesktopUser.RunAsDesktopUser(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.BackgroundUtility) + ".exe", "zip", strPath);

                                    if (b != 1)
                                    {
                                        ProcessStartInfo ProcessInfo = new ProcessStartInfo(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.BackgroundUtility) + ".exe", "zip");
                                        Process.Start(ProcessInfo);
                                        Log.WriteErrorLog("LordeFen desktopuser failed, so launching LordeFen as process for zip");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("Ex @ LordeFen launch [" + ex.ToString() + "]");
                            }
                        }
                        else
                        {
                            Log.WriteErrorLog("zip Folder upto date - Inside Check");
                            INI.Write("dllStatus", "1", "General Settings");
                        }
                    }
                    // Exit runs right after Close, so the service monitor mode never reaches the
                    // WPF message loop.
                    this.Close();
                    System.Environment.Exit(0);
                }
                else if (App.bPdfdll)
                {
                    try
                    {
                        Log.WriteErrorLog("Before DownloadPdfdll");
                        DownloadPdfdll();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog(" E @ DownloadPdfdll [" + ex.ToString() + "]");
                    }
                }

                else if (App.bWebView)
                {
                    try
                    {
                        Log.WriteErrorLog("Start check webView Installed");

                        string download = AppDomain.CurrentDomain.BaseDirectory;
                        int i = 0;
                        // Waits for the WebView2 setup file to appear next to this executable. It
                        // checks up to 11 times with 2 seconds between checks, so about 20
                        // seconds, then gives up without installing anything.
                        while (true)
                        {
                            string finalpath = download + "MicrosoftEdgeWebview2Setup.exe";
                            if (File.Exists(finalpath))
                            {
                                // The setup runs only when WebView2 is not already installed.
                                // Start does not wait for the installer, so the Exit below can run
                                // while the install is still going.
                                if (!IsMicrosoftEdgeWebview2SetupInstalled())
                                {
                                    System.Diagnostics.Process processInfo = new System.Diagnostics.Process();
                                    processInfo.StartInfo.FileName = finalpath;
                                    processInfo.StartInfo.Arguments = "/silent /install";
                                    processInfo.Start();

                                   
                                }
                                break;
                            }
                            else
                            {
                                if(i >= 10)
                                {
                                    break;
                                }
                                Thread.Sleep(2000);
                                i++;
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ IsMicrosoftEdgeWebview2SetupInstalled checked [" + ex.ToString() + "]");
                    }
                    this.Close();
                    System.Environment.Exit(0);

                }
                else if (App.bSS)
                {
                    Log.WriteErrorLog("Launch downloader for Checking Service Status");
                    CreateRPCService();
                    // Fixed two-minute wait between creating the service and checking it, so the
                    // check sees the service after it has had time to start. This mode always
                    // holds the process for at least 120 seconds.
                    Thread.Sleep(120000);
                    CheckRPCServiceStatus();
                    Log.WriteErrorLog("Service Status Checking done");
                    try
                    {
                        // Processes recorded in ProcessIDList during the service check are killed
                        // here and the list is cleared, so they do not outlive this helper.
                        if (ProcessIDList.Count > 0)
                        {
                            foreach (var item in ProcessIDList)
                            {
                                KillProcess(item);
                            }
                            ProcessIDList.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ clear process id lst [" + ex.ToString() + "]");
                    }
                    this.Close();
                    System.Environment.Exit(0);

                }
                else if (App.bMSIUninstall)
                {
                    try
                    {
                        Log.WriteErrorLog("Received MSI Uninstall event");
                        UninstallMSIWrapper();
                        Log.WriteErrorLog("After MSI Uninstall event");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While UninstallMSIWrapper [" + ex.ToString() + "]");
                        Close();
                        System.Environment.Exit(0);
                    }
                    Close();
                    System.Environment.Exit(0);
                }
                else if (App.bCHUninstall)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for codec uninstall");
                        UninstallCodec();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While uninstalling CodecHost [" + ex.ToString() + "]");
                    }
                    Close();
                    System.Environment.Exit(0);
                }
                else if (App.bBriveDorUninstall)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for uninstall360");
                        Uninstall360FromUninst();
                        Close();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While Uninstall360FromUninst [" + ex.ToString() + "]");
                        Close();
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bCVUninstall)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for uninstall codec viewer");                       
                        UninstallCodecViewer();                        
                        Close();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ Uninstall CodecViewer [" + ex.ToString() + "]");
                        Close();
                        System.Environment.Exit(0);
                    }                    
                }
                else if (App.bCodec)
                {
                    try
                    {
                        // Exit ends the process here, so the Shutdown call after it never runs.
                        Close();
                        System.Environment.Exit(0);
                        Application.Current.Shutdown();
                    }
                    catch (Exception)
                    {
                        Application.Current.Shutdown();
                    }
                }
                else if (App.bCodecAutoupdate)
                {
                    Log.WriteErrorLog("Codec download called for auto update ");
                    Close();
                    System.Environment.Exit(0);
                }
                else if (App.bCodecViewerAutoupdate)
                {
                    Log.WriteErrorLog("CodecViewer download called for auto update ");
                    Close();
                    System.Environment.Exit(0);
                }
                else if (App.bCodecViewerDownload)
                {
                    Log.WriteErrorLog("CodecViewer download called for download");

                    try
                    {
                        Process[] processes = Process.GetProcessesByName("ViewerService");
                        if (processes.Length > 0)
                        {
                            foreach (var process in processes)
                            {
                                process.Kill();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While killing RPCViewerService [" + ex.ToString() + "]");
                    }

                    // Each service is stopped before it is deleted. The one-second sleep
                    // afterwards gives the sc commands time to finish before their cmd processes
                    // are killed.
                    ExecuteCommand("sc stop ViewerService");
                    ExecuteCommand("sc delete ViewerService");
                    ExecuteCommand("sc stop RPCViewerService");
                    ExecuteCommand("sc delete RPCViewerService");
                    Thread.Sleep(1000);
                    try
                    {
                        // Kills only the cmd processes whose parent is this process, that is the
                        // ones ExecuteCommand started.
                        Process[] processes = Process.GetProcessesByName("cmd");                       
                        if (processes.Length > 0)
                        {                            
                            int currentId = Process.GetCurrentProcess().Id;
                            foreach (var process in processes)
                            {
                                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId=" + process.Id))
                                {
                                    foreach (ManagementObject mo in searcher.Get())
                                    {
                                        if (Convert.ToInt32(mo["ParentProcessId"]) == currentId)
                                        {
                                            process.Kill();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While killing cmd [" + ex.ToString() + "]");
                    }                    

                    CallCodecViewerDownload();
                }
                else if (App.btrayRefresh)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for system refresh");
                        Thread.Sleep(10000);
                        // Sends a file association change notice to the shell after a 10-second
                        // delay. The shell reloads its icon and association data on this notice.
                        SHChangeNotify(SHCNE_ASSOCCHANGED, 0u, IntPtr.Zero, IntPtr.Zero);
                        Application.Current.Shutdown();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Ex @ SystemTray Refresh [" + ex.ToString() + "]");
                        Environment.Exit(0);
                    }

                }
                else if (App.b360)
                {
                    Log.WriteErrorLog("Downloader launched for 360");
                    IniFile INI = new IniFile("RPCSettings.ini");
                    string RPCType = INI.Read("RPCType", "General Settings");
                    string HostUser = INI.Read("HostUser", "General Settings");
                    string LoginUsername = string.Empty;
                    try
                    {
                        // For a host, the user name comes from RegSettings first. If that is
                        // empty, HostUser "0" or empty picks the RPCEnterprise section, and any
                        // other value picks DesktopIconClick. Non-host installs always use
                        // DesktopIconClick.
                        if (RPCType == "host")
                        {
                            LoginUsername = INI.Read("Username", "RegSettings");
                            if (string.IsNullOrEmpty(LoginUsername))

                            {
                                if (HostUser == "0" || string.IsNullOrEmpty(HostUser))
                                {
                                    LoginUsername = INI.Read("Username", "RPCEnterprise");
                                }
                                else
                                {
                                    LoginUsername = INI.Read("Username", "DesktopIconClick");
                                }
                            }
                        }
                        else
                        {
                            LoginUsername = INI.Read("Username", "DesktopIconClick");
                        }
                        Log.WriteErrorLog("RemotePCType [" + RPCType + "] HostUser [" + HostUser + "] user [" + LoginUsername + "]");
                        // The cloud_backup JSON is read from an INI section named after the
                        // resolved user. If the user name is empty, the lookup uses an empty
                        // section name.
                        string strCloudbackup = INI.Read("cloud_backup", LoginUsername);
                        Log.WriteErrorLog("Cloudbackupjson [" + strCloudbackup + "]");

                        if (!String.IsNullOrEmpty(strCloudbackup))
                        {
                            Cloudbackup obj_Cloudbackup = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Cloudbackup>(strCloudbackup);
                            Log.WriteErrorLog("Cloudbackupjson [" + strCloudbackup + "]");
                            // Status "1" installs and "0" uninstalls, each on an STA thread. Any
                            // other status does nothing, and the process stays open.
                            if (obj_Cloudbackup.status == "1")
                            {
                                Thread thread = new Thread(BriveDor360Install);
                                thread.SetApartmentState(ApartmentState.STA);
                                thread.Start();
                            }
                            else if (obj_Cloudbackup.status == "0")
                            {
                                Thread thread = new Thread(Uninstall360);
                                thread.SetApartmentState(ApartmentState.STA);
                                thread.Start();
                            }
                        }
                        else
                        {
                            // The failure path records flag7 = "2" both in the INI file and
                            // through UpdateFlag7. It then signals the global BriveDor360 event,
                            // so a process waiting on that event is released before this helper
                            // exits.
                            INI.Write("flag7", "2", LoginUsername);
                            Log.WriteErrorLog("BriveDor360 Setup installation not succeded");
                            UpdateFlag7("2");
                            // A manual-reset event stays signalled until it is reset, so every
                            // waiter on this name is released, not just one.
                            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                            waitHandle.Set();
                            Log.WriteErrorLog("Cloudbackupjson null, so closing exe");
                            System.Threading.Thread.Sleep(2000);
                            this.Close();
                            System.Environment.Exit(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception while BriveDor360 command process [" + ex.ToString() + "]");
                        INI.Write("flag7", "2", LoginUsername);
                        Log.WriteErrorLog("BriveDor360 Setup installation not succeded");
                        UpdateFlag7("2");
                        EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                        waitHandle.Set();
                        Log.WriteErrorLog("Cloudbackupjson null, so closing exe");
                        System.Threading.Thread.Sleep(2000);
                        this.Close();
                        System.Environment.Exit(0);
                    }
                }
                else if (App.b360Uninstall)
                {
                    Log.WriteErrorLog("Downloader launched for Uninstall BriveDor360");
                    try
                    {
                        Thread thread = new Thread(Uninstall360);
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ Uninstall BriveDor360 [" + ex.ToString() + "]");
                    }
                }
                else if (App.bServicehealthCheck)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for Service healthcheck");
                        bool blnFound = false;
                        IniFile objIni = new IniFile("RPCSettings.ini");
                        // The health check is skipped while either session flag is "1", so
                        // services are not restarted during an active session.
                        if (objIni.Read("InSession", "General Settings") == "1" || objIni.Read("InstantInSession", "General Settings") == "1")
                        {
                            blnFound = true;
                        }
                        if (!blnFound)
                        {
                            Log.WriteErrorLog("Checking Service healthcheck");
                            RestartService();//for healthcheck
                            // Each restart is followed by a fixed one-minute wait, so a full
                            // health check takes at least two minutes.
                            System.Threading.Thread.Sleep(60000);
                            CheckRPCServiceStatus();
                            RestartViewerService("ViewerService");
                            System.Threading.Thread.Sleep(60000);
                            Log.WriteErrorLog("Checking Service healthcheck done");
                        }
                        else
                        {
                            Log.WriteErrorLog("Service healthcheck cancelled because host is in session");
                        }
                        this.Close();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception while Service healthcheck [" + ex.ToString() + "]");
                        this.Close();
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bSuiteLaunch)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for SuiteLaunch");
                        IniFile INI = new IniFile("RPCSettings.ini");
                        string RPCType = INI.Read("RPCType", "General Settings");
                        Log.WriteErrorLog("launching UI + RPCType [" + RPCType + "]");
                        string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\";
                        int b = 0;
                        int k = 0;
                        // Only a host reaches continue, and at most once, because k limits the
                        // recheck to one. Every other path ends with break, so the loop runs at
                        // most twice.
                        while (true)
                        {
                            if (RPCType == "host")
                            {
                                Thread.Sleep(3000);
                                string strDeployID = INI.Read("DeployementID", "RPCEnterprise").Trim();
                                string strOvrInst = INI.Read("OverrideInstall", "General Settings").Trim();
                                string strFreshInstall = INI.Read("FreshInstall", "General Settings").Trim();
                                // Case 1 applies when there is no deployment ID and this is an
                                // override install. It launches the regular host UI only when the
                                // executable exists and no instance is running.
                                if (string.IsNullOrEmpty(strDeployID) && strOvrInst == "1")
                                {
                                    Log.WriteErrorLog("Case 1  Launching Ragular Host UI");                                    
                                    if (File.Exists(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.RegularHostUI) + ".exe"))
                                    {
                                        bool Status1 = false;
                                        if (Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.RegularHostUI)).Length == 0)
                                        {
                                            Status1 = false;
                                            Log.WriteErrorLog("RemotePCHostUI not running, so launching UI");
                                        }
                                        else
                                        {
                                            Status1 = true;
                                            Log.WriteErrorLog("RemotePCHostUI running, so avoiding Launching");
                                        }
                                        if (!Status1)
                                        {
                                            b = DesktopUser.RunAsDesktopUser(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.RegularHostUI) + ".exe",string.Empty, strPath);
                                            if (b != 1)
                                            {
                                                ProcessStartInfo ProcessInfo = new ProcessStartInfo(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.RegularHostUI) + ".exe");
                                                Process.Start(ProcessInfo);
                                                Log.WriteErrorLog("Case 1 launch desktopuser failed, so launching Full]");
                                            }
                                        }
                                    }
                                    break;
                                }
                                else if (string.IsNullOrEmpty(strDeployID) && strFreshInstall == "1")
                                {
                                    // The deployment ID is read again after a three-second wait.
                                    // If it appears on the first pass, the outer loop is restarted
                                    // once so cases 3 and 4 can handle it.
                                    int i = 0;
                                    bool recheck = false;
                                    while (true)
                                    {
                                        strDeployID = INI.Read("DeployementID", "RPCEnterprise").Trim();
                                        if (string.IsNullOrEmpty(strDeployID))
                                        {
                                            if (i == 0)
                                            {
                                                i++;
                                                Thread.Sleep(3000);
                                                Log.WriteErrorLog(" try to read DeployementID again");
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (k == 0)
                                            {
                                                k++;
                                                Log.WriteErrorLog(" Rechecking DeployementID is null or not");
                                                recheck = true;
                                            }
                                            break;
                                        }
                                    }
                                    if (recheck)
                                    {
                                        continue;
                                    }

                                    Log.WriteErrorLog(" Case 2 Launching Ragular Host UI");
                                    bool Status2 = false;
                                    // This check uses the literal process name, while case 1 uses
                                    // the mapped RegularHostUI name. The two must match for the
                                    // duplicate check to work.
                                    if (Process.GetProcessesByName("RemotePCHostUI").Length == 0)
                                    {
                                        Status2 = false;
                                        Log.WriteErrorLog("RemotePCHostUI not running, so launching UI");
                                    }
                                    else
                                    {
                                        Status2 = true;
                                        Log.WriteErrorLog("RemotePCHostUI running, so avoiding Launching");
                                    }
                                    if (!Status2 && File.Exists(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.RegularHostUI) + ".exe"))
                                    {
                                        b = DesktopUser.RunAsDesktopUser(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.RegularHostUI) + ".exe", string.Empty, strPath);
                                        if (b != 1)
                                        {
                                            ProcessStartInfo ProcessInfo = new ProcessStartInfo(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.RegularHostUI) + ".exe");
                                            Process.Start(ProcessInfo);
                                            Log.WriteErrorLog("Case 2 launch desktopuser failed, so launching Full]");
                                        }
                                    }
                                    break;
                                }
                                else if (!string.IsNullOrEmpty(strDeployID) && strFreshInstall == "1")
                                {
                                    Log.WriteErrorLog("Case 3 Launching Ent RemotePCUIU ");
                                    bool Status1 = false;
                                    if (Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.HostUI)).Length == 0)
                                    {
                                        Status1 = false;
                                        Log.WriteErrorLog("UI not running, so launching UI");
                                    }
                                    else
                                    {
                                        Status1 = true;
                                        Log.WriteErrorLog("UI running, so avoiding Launching");
                                    }
                                    if (!Status1 && File.Exists(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.HostUI) + ".exe"))
                                    {
                                        b = DesktopUser.RunAsDesktopUser(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.HostUI) + ".exe", string.Empty, strPath);
                                        if (b != 1)
                                        {
                                            ProcessStartInfo ProcessInfo = new ProcessStartInfo(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.HostUI) + ".exe");
                                            Process.Start(ProcessInfo);
                                            Log.WriteErrorLog("Case 3 launch desktopuser failed, so launching HostUI]");
                                        }
                                    }
                                }
                                else if (!string.IsNullOrEmpty(strDeployID) && strOvrInst == "1")
                                {
                                    Log.WriteErrorLog("Case 4 Launching RemotePCUIU ]");
                                    Log.WriteErrorLog("Exename [" + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.HostUI) + ".exe ]");
                                    Log.WriteErrorLog("WorkPath [" + strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.HostUI) + ".exe ]");
                                    bool Status3 = false;
                                    if (Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.HostUI)).Length == 0)
                                    {
                                        Status3 = false;
                                        Log.WriteErrorLog("UI not running, so launching UI");
                                    }
                                    else
                                    {
                                        Status3 = true;
                                        Log.WriteErrorLog("UI running, so avoiding Launching");
                                    }
                                    if (!Status3)
                                    {
                                        var shortcutPath = SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.HostUI) + ".exe";
                                        if (File.Exists(strPath + shortcutPath))
                                        {
                                            b = DesktopUser.RunAsDesktopUser(shortcutPath, string.Empty, strPath);
                                            Log.WriteErrorLog("RunAsDesktopUser result [" + b.ToString() + "]");
                                            if (b != 1)
                                            {
                                                ProcessStartInfo ProcessInfo = new ProcessStartInfo(strPath + shortcutPath);
                                                Process.Start(ProcessInfo);
                                                Log.WriteErrorLog("Case 4 launch desktopuser failed, so launching HostUI]");
                                            }
                                            else if (b < 0 || b > 1)
                                            {
                                                Log.WriteErrorLog("exe launched successfully ");
                                            }
                                        }
                                    }
                                }
                                
                                break;
                            }
                            else
                            {
                                // Non-host installs always kill any running RemotePCAPPUI before
                                // launching the full UI, and only one attempt is made.
                                Thread.Sleep(3000);
                                bool Status1 = false;
                                if (Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI)).Length == 0)
                                {
                                    Status1 = false;
                                    Log.WriteErrorLog("UI not running, so launching UI");
                                }
                                else
                                {
                                    Status1 = true;
                                    Log.WriteErrorLog("UI running, so avoiding Launching");
                                }
                                Log.WriteErrorLog("FullSetup [" + strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI) + ".exe ]");
                                try
                                {
                                    Process[] processes = Process.GetProcessesByName("RemotePCAPPUI");
                                    foreach (Process process in processes)
                                    {
                                        process.Kill();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteErrorLog("E @ while killing RemotePCAPPUI [" + ex.ToString() + "]");
                                }
                                if (!Status1)
                                {
                                    // Both arms make the same call, so the launch does not depend
                                    // on whether the file exists.
                                    if (File.Exists(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI) + ".exe"))
                                    {
                                        b = DesktopUser.RunAsDesktopUser(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI) + ".exe", string.Empty, strPath);
                                        Log.WriteErrorLog(strPath);
                                    }
                                    else
                                    {
                                        b = DesktopUser.RunAsDesktopUser(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI) + ".exe", string.Empty, strPath);
                                        Log.WriteErrorLog(strPath);
                                    }

                                    if (b != 1)
                                    {
                                        ProcessStartInfo ProcessInfo = new ProcessStartInfo(strPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI) + ".exe");
                                        Process.Start(ProcessInfo);
                                        Log.WriteErrorLog("launch desktopuser failed, so launching directly]");
                                    }
                                }
                                break;
                            }

                        }
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ RunAsDesktopUser[" + ex.ToString() + "]");
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bViewerUILaunch)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for Viewer UI launch");
                        String InstallPath = String.Empty;
                        InstallPath = ProgramFilesx86();
                        try
                        {
                            Process[] processes = Process.GetProcessesByName("RemotePCAPPUI");
                            foreach (Process process in processes)
                            {
                                process.Kill();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("E @ ViewerLaunch - while killing RemotePCAPPUI [" + ex.ToString() + "]");
                        }
                        // The viewer UI is launched from its Program Files (x86) folder as the
                        // desktop user. The return value is not checked, and there is no
                        // direct-start fallback.
                        DesktopUser.RunAsDesktopUser(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.ViewerUI) + ".exe", string.Empty, InstallPath + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.ViewerOnly) + "\\");
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ RunAsDesktopUser[" + ex.ToString() + "]");
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bPerformanceViewerzip)
                {
                    Log.WriteErrorLog("Downloader launched for PerformanceViewerzip");

                    IniFile INI = new IniFile("RPCSettings.ini");
                    string RPCType = INI.Read("PerformanceViewerzip", "General Settings");
                    // Only an empty value or "no" triggers the download. The inner test is then
                    // always true, and any other value is treated as installed.
                    if (string.IsNullOrEmpty(RPCType) || RPCType == "no")
                    {
                        if (RPCType != "yes")
                        {
                            string url = string.Empty;                            
                            url = SetupProductTypeMapping.GetInstance.GetWebUrl(Environment.Is64BitOperatingSystem ? WebUrlEnum.PV64 : WebUrlEnum.PView);
                            DownloadPerfViewer(url);
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("PerformanceViewerzip already installed. ");
                        // Exit ends the process, so the Shutdown after it never runs.
                        Environment.Exit(0);
                        Application.Current.Shutdown();
                    }

                }
                else if (App.bhdViewer)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for HelpDesk Viewer UI launch");
                        String InstallPath = String.Empty;
                        InstallPath = ProgramFilesx86();
                        try
                        {
                            Process[] processes = Process.GetProcessesByName("RPCHelpdeskViewer");
                            foreach (Process process in processes)
                            {
                                process.Kill();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("E @ Help DeskViewer Launch - while killing HelpDesk Viewer [" + ex.ToString() + "]");
                        }
                        DesktopUser.RunAsDesktopUser("RPCHelpdeskViewer.exe", string.Empty, InstallPath + "\\" + "HelpDesk Viewer" + "\\");
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ RunAsDesktopUser[" + ex.ToString() + "]");
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bFFmpeg)
                {
                    try
                    {
                        string CommonAppdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        string strProductname = GetProductName();
                        if (strProductname == "RemotePC")
                        {
                            if (!Directory.Exists(CommonAppdata + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.FullSuite) + "\\"))
                            {
                                Directory.CreateDirectory(CommonAppdata + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.FullSuite) + "\\");
                            }
                        }
                        else if (strProductname == "RemotePC Viewer")
                        {
                            if (!Directory.Exists(CommonAppdata + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.ViewerOnly) + "\\"))
                            {
                                Directory.CreateDirectory(CommonAppdata + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.ViewerOnly) + "\\");
                            }
                        }
                        // The path uses the raw product name, while the folder above is created
                        // from the mapped folder name. The two must match for the copy source to
                        // exist.
                        string source_path = CommonAppdata + "\\\\" + strProductname + "\\ffmpeg.exe";
                        string dest_path = string.Empty;
                        dest_path = ProgramFilesx86() + "\\\\" + strProductname + "\\ffmpeg.exe";
                        if (File.Exists(source_path))
                        {
                            try
                            {
                                File.Copy(source_path, dest_path, true);
                                Log.WriteErrorLog("File Copied from [" + source_path + "] To [" + dest_path + "]");
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("E @ Existing file copied [" + ex.ToString() + "]");
                            }
                            Application.Current.Shutdown();
                        }
                        else if (!Environment.Is64BitOperatingSystem)
                        {
                            Log.WriteErrorLog("Going to download ffmpeg.exe");
                            string url = string.Empty;                            
                            url = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ffmpeg);
                            Download32bitFFmpegExe(url, source_path);
                        }
                    }

                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ Downloading ffmpeg exe [" + ex.ToString() + "]");
                    }
                }
                else if (App.StoreAppViewerzip)
                {
                    Log.WriteErrorLog("Downloader launched for StoreAppViewerzip");

                    IniFile INI = new IniFile("RPCSettings.ini");
                    string RPCType = INI.Read("StoreAppViewerzip", "General Settings");
                    if (string.IsNullOrEmpty(RPCType) || RPCType == "no")
                    {
                        if (RPCType != "yes")
                        {
                            // The 64-bit or 32-bit package is chosen from the operating system's
                            // bitness. Both packages go through Download32bitViewer.
                            string url = Environment.Is64BitOperatingSystem ? SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SA64) : SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SA32);
                            Download32bitViewer(url);
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("Viewer zip already installed. ");
                        Environment.Exit(0);
                        Application.Current.Shutdown();
                    }

                }
                else if (App.b32Viewerzip)
                {
                    Log.WriteErrorLog("Downloader launched for b32Viewerzip");

                    IniFile INI = new IniFile("RPCSettings.ini");
                    string RPCType = INI.Read("b32Viewerzip", "General Settings");
                    if (string.IsNullOrEmpty(RPCType) || RPCType == "no")
                    {
                        if (RPCType != "yes")
                        {
                            string url = Environment.Is64BitOperatingSystem ? SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.IA64) : SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.IA32);
                            Download32bitViewer(url);
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("Viewer zip already installed. ");
                        Environment.Exit(0);
                        Application.Current.Shutdown();
                    }

                }
                else if (App.bAutoupdatefromWebMsgTo)
                {
                    try
                    {
                        Log.WriteErrorLog("Auto Update From Web MessageTo");
                        AutoUpdateTriggerCheck();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in - MainWindow AutoUpdateTriggerCheck WebMsgTo: " + ex.ToString());
                        Environment.Exit(0);
                    }
                }
                else if (App.bhdViewerAutoUpdate)
                {
                    try
                    {
                        Log.WriteErrorLog("Auto Update From HelpDeskViewer");
                        AutoUpdateTriggerCheck();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in - MainWindow AutoUpdateTriggerCheck HelpDeskViewer: " + ex.ToString());
                        Environment.Exit(0);
                    }
                }
                else if(!App.bAutoServiceStop)
                {
                    try
                    {
                        Log.WriteErrorLog("Before CheckMicrosoftEdgeWebview2SetupInstalled");
                        try
                        {
                            string download = AppDomain.CurrentDomain.BaseDirectory;
                            int i = 0;
                            // Same bounded wait of about 20 seconds as the WebView branch. The
                            // auto update check below runs whether or not the file ever showed up.
                            while (true)
                            {
                                string finalpath = download + "MicrosoftEdgeWebview2Setup.exe";
                                if (File.Exists(finalpath))
                                {
                                    if (!IsMicrosoftEdgeWebview2SetupInstalled())
                                    {
                                        System.Diagnostics.Process processInfo = new System.Diagnostics.Process();
                                        processInfo.StartInfo.FileName = finalpath;
                                        processInfo.StartInfo.Arguments = "/silent /install";
                                        processInfo.Start();


                                    }
                                    break;
                                }
                                else
                                {
                                    if (i >= 10)
                                    {
                                        break;
                                    }
                                    Thread.Sleep(2000);
                                    i++;
                                }

                            }
                            Log.WriteErrorLog("After CheckMicrosoftEdgeWebview2SetupInstalled");

                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("Exception @ IsMicrosoftEdgeWebview2SetupInstalled checked [" + ex.ToString() + "]");
                        }
                        AutoUpdateTriggerCheck();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in - MainWindow --- " + ex.ToString());
                        this.Close();
                        System.Environment.Exit(0);
                    }
                }
            }
        }
    }
}
