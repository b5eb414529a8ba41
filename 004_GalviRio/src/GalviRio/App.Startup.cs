using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace GalviRio
{
    /// <summary>
    /// The viewer's start: one instance per user. A link "…://?k:v,…" runs as a process of its
    /// own, one per host (WebLauncher's mutex), which ends with its session. A second start hands
    /// its "Send To" counter to the running one, or brings its window up, and ends. Arguments:
    /// "startup" marks a start with Windows, "lfmsi" a start by the installer, a number is a
    /// "Send To" counter of SendToFiles{n}.json.
    /// </summary>
    public partial class App
    {
        static Mutex singleInstanceMutex;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // the launcher's PrintScreen and CoreViewer pipe classes (ZaldaRio) work in the viewer's data folder, with its event prefix
            RPCWebOpener.IniFile.Folder = System.IO.Path.GetDirectoryName(ConfigurationIniFile.RegSettingIniPath);
            RPCWebOpener.ProductInfo.EVENTPREFIX = PredefinedGlobalEvents.PrefixForGlobalEvents;
            RPCWebOpener.ProductInfo.ProductType = (RPCWebOpener.ProductTypeEnum)(int)ProductInfo.ProductType;
            // The suite's classes that the viewer uses (VirtualDisplay) read their settings from here.
            ObriTo.App.dataPath = Log.LogFolder;
            ObriTo.WhiteBoardToolbar.ToolSender = WhiteBoardSender.SendToHost;
            ObriTo.UpgradeBox.OpenUpgradePage = () =>
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                    return false;
                Upgrade.OpenAccountUpgradePage();
                return true;
            };
            string protocolLine = e.Args.FirstOrDefault(a => a.Contains("://"));
            int sendToCounter = e.Args.Select(a => int.TryParse(a, out int n) ? n : -1).FirstOrDefault(n => n >= 0);
            bool hasSendTo = e.Args.Any(a => int.TryParse(a, out _));

            if (protocolLine != null)
            {
                if (!WebLauncher.GetInstance.ProcessCommandLineAndStartConnection(protocolLine))
                    Shutdown();
                return;
            }

            singleInstanceMutex = new Mutex(true, "Global\\" + PredefinedGlobalEvents.PrefixForGlobalEvents + "GalviRio" + Environment.UserName, out bool isFirstInstance);
            if (!isFirstInstance)
            {
                Log.WriteLogFile("Another instance is running; handing over [" + string.Join(" ", e.Args) + "]");
                if (hasSendTo)
                    new InterProcessSender().SendToCompactUI(sendToCounter);
                else
                    SetUIOpenEvent();
                Shutdown();
                return;
            }

            RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
            MainWindow = mainUI;
            mainUI.bApplicationLaunchFromStartup = e.Args.Any(a => a.Equals("startup", StringComparison.OrdinalIgnoreCase));
            // The installer leaves these marks in the ini; configuring the host clears the MSI one.
            mainUI.IsLaunchedDuringFreshInstallation = ConfigurationIniFile.GetInstance.Read("FreshInstall", "General Settings") == "1";
            mainUI.IsLaunchedDuringOverrideInstallation = ConfigurationIniFile.GetInstance.Read("OverrideInstall", "General Settings") == "1";
            mainUI.IsLaunchedFromMSIInstallation = ConfigurationIniFile.GetInstance.Read("InstallationFromMsi", "RPCEnterpriseMSI") == "1";
            mainUI.IsLaunchedfromLFMSI = e.Args.Any(a => a.Equals("lfmsi", StringComparison.OrdinalIgnoreCase));
            mainUI.ToggleNotifyIconVisibility();
            // The window's handle, its message hook and the handle in the ini exist from the start,
            // so a "Send To" reaches a viewer that is only in the tray.
            IntPtr handle = new WindowInteropHelper(mainUI).EnsureHandle();
            ConfigurationIniFile.GetInstance.Write("CompactUIHandle", handle.ToString(), "General Settings");
            new Thread(WaitForUIOpenEvent) { IsBackground = true }.Start();

            if (hasSendTo)
            {
                isSendTo = true;
                SendToCounterQueue.Enqueue(sendToCounter);
            }

            // As OpenMainUI's sign-in branch: a saved sign-in logs in, else the sign-in view; a
            // "startup" start does the same behind the tray.
            if (mainUI.IsUserLoggedIn())
                ThreadFunctions.CreateThread(mainUI.CallAutoLogin, ref mainUI.objListOfThreads.LoginSucessThread);
            else
                mainUI.DisplayUserControl(UserControlTypes.UserLogin);
            if (!mainUI.bApplicationLaunchFromStartup)
                mainUI.OpenMainUI(false);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            singleInstanceMutex?.Dispose();
            base.OnExit(e);
        }
    }
}
