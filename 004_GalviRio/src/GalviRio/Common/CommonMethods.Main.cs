using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using GalviRio.PopUpWindows;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// The members of CommonMethods that open the viewer's windows or call its web API.
    /// </summary>
    public partial class CommonMethods
    {
        #region Dialogs

        /// <summary>Opens the viewer's message box modally; true when the user confirmed.</summary>
        public bool ShowMessageBoxDialogWindow(string title, string message, RPCMessageBoxOperation operation)
        {
            return Application.Current.Dispatcher.Invoke(() => new RPCMsgBox(title, message, true, operation).ShowDialogExtention());
        }

        /// <summary>Asks in the LoggingOut window, with the message, whether to log out.</summary>
        public bool ShowLogOutMessageBoxDialogWindow(string message)
        {
            Log.WriteLogFile("Logout confirmation : " + message);
            return Application.Current.Dispatcher.Invoke(() => new LoggingOut { txtMessage = { Text = message } }.ShowDialogExtention());
        }

        /// <summary>Shows a message in a non-modal box that closes by itself after the given seconds.</summary>
        public void DisplayNotification(string content, bool isCentered, int clarityDuration = 3)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                RPCMsgBox box = new RPCMsgBox(ProductInfo.Name, content, false, RPCMessageBoxOperation.Default);
                box.WindowStartupLocation = isCentered ? WindowStartupLocation.CenterScreen : WindowStartupLocation.Manual;
                if (!isCentered)
                {
                    box.Left = SystemParameters.WorkArea.Right - box.Width - 10;
                    box.Top = SystemParameters.WorkArea.Bottom - box.Height - 10;
                }
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(clarityDuration) };
                timer.Tick += (s, e) => { timer.Stop(); box.Close(); };
                box.Show();
                timer.Start();
            });
        }

        /// <summary>Asks for the proxy credentials; true when they were entered.</summary>
        public bool LaunchProxyAuthDialogWindow()
        {
            return Application.Current.Dispatcher.Invoke(() => new ProxyAuthentication().ShowDialogExtention());
        }

        public void ShowAboutRemotePCDialogWindow()
        {
            ShowAbout();
        }

        public void ShowAboutCalvaBexDialogWindow()
        {
            ShowAbout();
        }

        void ShowAbout()
        {
            string version = ConfigurationIniFile.GetInstance.Read("ProductNewVersion", IniSections.General_Settings);
            ShowMessageBoxDialogWindow(string.Format(strings.String_AboutRPC, ProductInfo.Name), ProductInfo.Name + " " + version, RPCMessageBoxOperation.Default);
        }

        /// <summary>Redraws the element now.</summary>
        public void Refresh(UIElement element)
        {
            element?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        #endregion

        #region Email alerts

        public void AddComputerEmailAlert(string hostDescription) => SendComputerEmailAlert(WebUrlEnum.AddComputerEmailAlerts, "host_desc=" + HttpUtility.UrlEncode(hostDescription));

        public void RemoveComputerEmailAlert(string hostDescription) => SendComputerEmailAlert(WebUrlEnum.RemoveComputerEmailAlerts, "host_desc=" + HttpUtility.UrlEncode(hostDescription));

        public void RenameComputerEmailAlert(string oldName, string newName) => SendComputerEmailAlert(WebUrlEnum.RenameComputerEmailAlerts, "old_host_desc=" + HttpUtility.UrlEncode(oldName) + "&host_desc=" + HttpUtility.UrlEncode(newName));

        public void RestartComputerEmailAlert(string hostDescription) => SendComputerEmailAlert(WebUrlEnum.RestartComputerEmailAlerts, "host_desc=" + HttpUtility.UrlEncode(hostDescription));

        public void MoveComputerEmailAlert(string hostDescriptions, string groupName) => SendComputerEmailAlert(WebUrlEnum.MoveComputerEmailAlerts, "host_desc=" + HttpUtility.UrlEncode(hostDescriptions) + "&group_name=" + HttpUtility.UrlEncode(groupName));

        public void DisableComputerEmailAlert(string hostDescription, bool isPerformanceHost) => SendComputerEmailAlert(WebUrlEnum.DisabledComputerEmailAlerts, "host_desc=" + HttpUtility.UrlEncode(hostDescription) + "&performance=" + (isPerformanceHost ? "1" : "0"));

        /// <summary>Tells the web that this computer changed, so that it mails the account's alerts.</summary>
        void SendComputerEmailAlert(WebUrlEnum alert, string postData)
        {
            try
            {
                string userName = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                string data = postData + "&token=" + HttpUtility.UrlEncode(ConfigurationIniFile.GetInstance.Read(userName, "AT"))
                    + "&machine_id=" + HttpUtility.UrlEncode(ConfigurationIniFile.GetInstance.Read("ID", IniSections.General_Settings))
                    + SetupProductTypeMapping.GetInstance.AppendProductCode();
                using (WEBAPI api = new WEBAPI(30000))
                {
                    APIResponse response = api.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(alert), data, true);
                    Log.WriteLogFile(alert + " email alert sent [" + response.IsSuccess + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ " + alert + " [" + ex.Message + "]");
            }
        }

        #endregion

        #region Viewer windows

        delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        [DllImport("user32.dll")]
        static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>The first visible top-level window whose title starts with the prefix.</summary>
        public IntPtr GetHandleWindow(string windowNamePrefix)
        {
            IntPtr found = IntPtr.Zero;
            EnumWindows((hWnd, lParam) =>
            {
                StringBuilder title = new StringBuilder(512);
                GetWindowText(hWnd, title, title.Capacity);
                if (IsWindowVisible(hWnd) && title.ToString().StartsWith(windowNamePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    found = hWnd;
                    return false;
                }
                return true;
            }, IntPtr.Zero);
            return found;
        }

        /// <summary>The window of the classic viewer (CoreViewer) connected to the host, titled by its description.</summary>
        public IntPtr GetClassicCoreViewerRunningHandle(string hostDescription) => GetHandleWindow(hostDescription);

        /// <summary>The window of the performance viewer connected to the host, titled by its description and the product header.</summary>
        public IntPtr GetPerformanceCoreViewerRunningHandle(string hostDescription) => GetHandleWindow(hostDescription + SetupProductTypeMapping.GetInstance.GetHeaderName(HeaderNameEnum.Performance));

        public bool IsClassicCoreViewerRunningAndBringFront(string hostDescription) => BringFront(GetClassicCoreViewerRunningHandle(hostDescription));

        public bool IsPerformanceCoreViewerRunningAndBringFront(string hostDescription) => BringFront(GetPerformanceCoreViewerRunningHandle(hostDescription));

        static bool BringFront(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return false;
            ShowWindow(handle, 9);
            SetForegroundWindow(handle);
            return true;
        }

        /// <summary>Ends the desktop-shortcut helpers still running.</summary>
        public void KllShortcutExecutables()
        {
            string shortcutExe = SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut);
            foreach (Process process in Process.GetProcessesByName(shortcutExe))
            {
                try { process.Kill(); }
                catch (Exception ex) { Log.WriteLogFile("Ex @ KllShortcutExecutables [" + ex.Message + "]"); }
            }
        }

        #endregion

        #region Machine details

        /// <summary>Stores this machine's LAN address in the ini for LAN connections.</summary>
        public void GetCurrentLocalIPAddress()
        {
            string ip = GetLocalIPv4(System.Net.NetworkInformation.NetworkInterfaceType.Ethernet);
            if (string.IsNullOrEmpty(ip))
                ip = GetLocalIPv4(System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211);
            ConfigurationIniFile.GetInstance.Write("LocalIP", ip, IniSections.General_Settings);
        }

        /// <summary>Notes in the ini whether an audio output device is present.</summary>
        public void CheckForAudioDevice()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SoundDevice"))
                    ConfigurationIniFile.GetInstance.Write("AudioDevice", searcher.Get().Count > 0 ? "1" : "0", IniSections.General_Settings);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CheckForAudioDevice [" + ex.Message + "]");
            }
        }

        /// <summary>Writes the BIOS serial number beside the machine id, once or again when forced.</summary>
        public void UpdateSystemMacIDWithSerialNumber(bool force)
        {
            try
            {
                if (!force && !string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read("SerialNumber", IniSections.General_Settings)))
                    return;
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    string serial = searcher.Get().Cast<ManagementObject>().Select(m => Convert.ToString(m["SerialNumber"])).FirstOrDefault() ?? string.Empty;
                    ConfigurationIniFile.GetInstance.Write("SerialNumber", serial.Trim(), IniSections.General_Settings);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ UpdateSystemMacIDWithSerialNumber [" + ex.Message + "]");
            }
        }

        public string GetProcessorDetail()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor"))
                    return searcher.Get().Cast<ManagementObject>().Select(m => Convert.ToString(m["Name"])).FirstOrDefault() ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetProcessorDetail [" + ex.Message + "]");
                return string.Empty;
            }
        }

        /// <summary>The OS caption and build, as shown in reports.</summary>
        public string GetCustomOSName()
        {
            OSInfo info = GetWindowsOSInfo();
            return string.IsNullOrEmpty(info.Name) ? GetOSName() : info.Name + " (" + info.buildNumber + ")";
        }

        public OSInfo GetWindowsOSInfo()
        {
            OSInfo info = new OSInfo();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption, Version, BuildNumber, OSArchitecture FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        info.Name = Convert.ToString(os["Caption"]);
                        info.fullName = info.Name + " " + Convert.ToString(os["OSArchitecture"]);
                        info.Version = Convert.ToString(os["Version"]);
                        info.buildNumber = Convert.ToString(os["BuildNumber"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetWindowsOSInfo [" + ex.Message + "]");
            }
            return info;
        }

        #endregion

        #region Startup shortcut

        string StartupShortcutPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), ProductInfo.Name + ".lnk");

        /// <summary>Starts the viewer with Windows: a shortcut to this executable in the Startup folder.</summary>
        public void CreateStartupFolderShortcut()
        {
            try
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(StartupShortcutPath);
                shortcut.TargetPath = Process.GetCurrentProcess().MainModule.FileName;
                shortcut.Arguments = "startup";
                shortcut.Save();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CreateStartupFolderShortcut [" + ex.Message + "]");
            }
        }

        public void DeleteFullStartupLnkFiles()
        {
            try
            {
                if (File.Exists(StartupShortcutPath))
                    File.Delete(StartupShortcutPath);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ DeleteFullStartupLnkFiles [" + ex.Message + "]");
            }
        }

        #endregion
    }
}
