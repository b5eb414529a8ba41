/*
 * Starts the suite and holds the shared state that its windows read and write as statics. Startup
 * runs in a fixed order: the data folder from Path.INI, then the event prefix and product name
 * from RPCSettings.ini, then the single-instance mutex whose name comes from
 * PredefinedGlobalEvents. Only after this process wins the mutex does it set the version, pipe
 * name and Windows version flags and create the main window, so a second start shuts down before
 * writing anything. The helpers read the account type, build random codes, check TLS certificates
 * and add a Startup-folder shortcut.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The suite's start: the settings the windows read as statics, the single-instance mutex and
    /// the main window.
    /// </summary>
    public partial class App : Application
    {
        // Must hold its final value before PredefinedGlobalEvents.GetInstance is first used.
        public static string PrefixForGlobalEvents = "RPC";
        public static string ProductName = "RemotePC";
        /// <summary>
        /// The executable's folder. Path.INI is read from here, and it is the fallback data folder.
        /// </summary>
        public static string InstallPath = AppDomain.CurrentDomain.BaseDirectory;
        public static string dataPath = string.Empty;
        public static string Version = string.Empty;
        public static string CurrentInstalledSetupVersion = string.Empty;
        public static string PipePartialName = string.Empty;

        public static bool IsUser, IsSuperAdmin, IsSubAdmin, IsSubUser, IsGroupUser, IsGroupSubAdmin, FreeSubUser;
        public static string UserTypePlanDescription = string.Empty;
        public static string UserPlantype = string.Empty;
        public static string LicenseType = string.Empty;
        public static bool IsWindows7orAbove, IsWindows10orAbove, IsRemoteDesktopApp;
        public static bool bFromtray, bApplicationLaunchFromStartup, bRestore, bFreshInstall, bSimulateLogin;
        public static bool isFreshLogin, NewNewAccount, HasPasswordChanged, ShowInvalidTokenPopup, bCertfailed;
        public static bool m_bRememberAutoLogin, m_bRememberCheck, bAllowWindowsLogin, bBHSDriverInstallFromDeployementID;
        public static bool AppBusy, showErrorMessage, IsListEmpty, isRefreshActive, _result;
        public static bool IfGroupIsExpanded, IfExpandCollapseClick, IsPerformancePipeConnectionSuccess;
        public static int IsShowRecentlyAlways, nAllowedHostCount, CurrentHostCount;
        public static string m_LoginPassword = string.Empty, SSO_User_Name = string.Empty, HostAutoKey = string.Empty;
        public static string windowsUsername = string.Empty, windowsPassword = string.Empty, AWLAllowed = string.Empty;
        public static string ConnectedHost = string.Empty, LastReadHostList = string.Empty;
        public static string restoreWidth = string.Empty, restoreHeight = string.Empty, maxWidth = string.Empty;
        public static string[] ViewernamesArray;
        public static Dictionary<string, string> ProxyFullList = new Dictionary<string, string>();
        public static Dictionary<string, string> ProxyRtt = new Dictionary<string, string>();
        public static Dictionary<string, int> OldHostListData = new Dictionary<string, int>();

        /// <summary>
        /// Kept in a static field so the mutex stays referenced and held for the life of the
        /// process; a mutex referenced only by a local could be collected and released.
        /// </summary>
        private static Mutex applicationMutex;
        /// <summary>
        /// A single Random seeded once, so calls made in quick succession do not repeat the same
        /// sequence.
        /// </summary>
        private static readonly Random random = new Random();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // An optional Path.INI beside the executable can move the data folder elsewhere.
            IniFile pathIni = new IniFile(Path.Combine(InstallPath, "Path.INI"));
            dataPath = pathIni.Read("path", "Path");
            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = InstallPath;
            }
            // CodecJson builds its paths as dataPath + "settings.json", so the separator has to be
            // here: "D:\Data" becomes "D:\Data\", which gives "D:\Data\settings.json".
            if (!dataPath.EndsWith("\\") && !dataPath.EndsWith("/"))
            {
                dataPath += Path.DirectorySeparatorChar;
            }

            // Opened by bare file name, unlike Path.INI, which is combined with InstallPath.
            IniFile ini = new IniFile("RPCSettings.ini");
            string prefix = ini.Read("EventPrefix", "General Settings");
            // A missing or empty EventPrefix keeps the default "RPC".
            if (!string.IsNullOrEmpty(prefix))
            {
                PrefixForGlobalEvents = prefix;
            }
            // Only the prefix "RD" switches the product type and the ProductName that windows such
            // as CheckForUpdate use for titles and text.
            IsRemoteDesktopApp = PrefixForGlobalEvents == "RD";
            if (IsRemoteDesktopApp)
            {
                ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
                ProductName = "RemoteDesktop";
            }

            // initiallyOwned is true, so createdNew comes back false only when another process
            // already holds a mutex with this name.
            applicationMutex = new Mutex(true, PredefinedGlobalEvents.GetInstance.EVENT_APPLICATION_MUTEX, out bool createdNew);
            if (!createdNew)
            {
                // The return matters: without it the second instance would still rewrite the pipe
                // entry in RPCSettings.ini and open a window.
                Shutdown();
                return;
            }

            // Both start out equal. CheckForUpdate shows CurrentInstalledSetupVersion and falls
            // back to Version when it is empty.
            Version = ini.Read("ProductVersion", "General Settings");
            CurrentInstalledSetupVersion = Version;
            PipePartialName = Environment.UserName;
            // The file-transfer viewer finds the suite's pipe (\\.\pipe\RPC + this name) here.
            ini.Write("Pipe", PipePartialName, "General Settings");
            // Windows 7 is version 6.1, so 6.0 counts as below and 6.1 or anything later counts as
            // above.
            IsWindows7orAbove = Environment.OSVersion.Version >= new Version(6, 1);
            IsWindows10orAbove = Environment.OSVersion.Version.Major >= 10;
            // Matched case-insensitively; CreateStartupLink writes exactly this argument into the
            // shortcut.
            bApplicationLaunchFromStartup = e.Args.Any(arg => arg.Equals("startup", StringComparison.OrdinalIgnoreCase));

            // The window hides itself while it starts; started with Windows it stays in the tray,
            // otherwise it shows for the login.
            RemotePCSuit mainWindow = new RemotePCSuit();
            // Set before the window is shown or sent to the tray, so Application.MainWindow refers
            // to it either way.
            MainWindow = mainWindow;
            if (bApplicationLaunchFromStartup)
            {
                mainWindow.LaunchNotifyIconForTray(mainWindow);
            }
            else
            {
                mainWindow.Show();
            }
        }

        /// <summary>
        /// Account type that the broker's reply keeps in the signed-in user's section ("1" for a
        /// personal account).
        /// </summary>
        public static string LAccountType()
        {
            // The DesktopIconClick section's Username names the section that holds Account_type;
            // for example, Username "user1" makes this read Account_type from [user1].
            IniFile ini = new IniFile("RPCSettings.ini");
            return ini.Read("Account_type", ini.Read("Username", "DesktopIconClick"));
        }

        public static string RandomString(int length)
        {
            // 36 characters, each picked on its own. A length of 0 gives an empty string, and a
            // negative length makes Enumerable.Range throw.
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Random is not thread-safe. ToArray runs the deferred Select inside the lock, so
            // every Next call happens while the lock is held.
            lock (random)
            {
                return new string(Enumerable.Range(0, length).Select(i => chars[random.Next(chars.Length)]).ToArray());
            }
        }

        /// <summary>
        /// Matches RemoteCertificateValidationCallback. Any SslPolicyErrors value other than None
        /// rejects the connection, and the outcome is also left in bCertfailed for callers to read
        /// afterwards.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            bCertfailed = sslPolicyErrors != SslPolicyErrors.None;
            return !bCertfailed;
        }

        /// <summary>
        /// Puts a shortcut to the suite in the user's Startup folder, started with "startup".
        /// </summary>
        public static void CreateStartupLink()
        {
            try
            {
                // The same names that unchecking the startup option deletes.
                string linkName = "RPCViewer" == ProductName ? "RPCViewerUIU.lnk" : "RemotePCUIU.lnk";
                // The shortcut points at the entry executable, whatever assembly calls this.
                string exePath = System.Reflection.Assembly.GetEntryAssembly().Location;
                // WScript.Shell is created from its ProgID and driven by late-bound InvokeMember
                // calls, so no COM interop reference is needed. CreateShortcut followed by Save
                // writes the .lnk file, replacing a shortcut of the same name.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                object shell = Activator.CreateInstance(shellType);
                object link = shellType.InvokeMember("CreateShortcut", System.Reflection.BindingFlags.InvokeMethod, null, shell,
                    new object[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), linkName) });
                Type linkType = link.GetType();
                linkType.InvokeMember("TargetPath", System.Reflection.BindingFlags.SetProperty, null, link, new object[] { exePath });
                // Matches the "startup" check in Application_Startup, so a start from this
                // shortcut goes straight to the tray.
                linkType.InvokeMember("Arguments", System.Reflection.BindingFlags.SetProperty, null, link, new object[] { "startup" });
                linkType.InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, link, null);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller is not told whether the shortcut exists.
                RPCSuiteLog.WriteLogFile("Ex @ CreateStartupLink: " + ex.Message);
            }
        }
    }
}
