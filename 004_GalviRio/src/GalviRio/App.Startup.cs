using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// The viewer's start: one instance per user. A second start hands its work to the running
    /// one (a protocol link, a "Send To" counter) and ends. Arguments: a link "…://?k:v,…"
    /// starts that connection, "startup" marks a start with Windows, a number is a "Send To"
    /// counter of SendToFiles{n}.json.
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
            string protocolLine = e.Args.FirstOrDefault(a => a.Contains("://"));
            int sendToCounter = e.Args.Select(a => int.TryParse(a, out int n) ? n : -1).FirstOrDefault(n => n >= 0);
            bool hasSendTo = e.Args.Any(a => int.TryParse(a, out _));

            singleInstanceMutex = new Mutex(true, "Global\\" + PredefinedGlobalEvents.PrefixForGlobalEvents + "GalviRio" + Environment.UserName, out bool isFirstInstance);
            if (!isFirstInstance)
            {
                Log.WriteLogFile("Another instance is running; handing over [" + string.Join(" ", e.Args) + "]");
                if (hasSendTo)
                    new InterProcessSender().SendToCompactUI(sendToCounter);
                else if (protocolLine == null)
                    SetUIOpenEvent();
                else
                    WebLauncher.GetInstance.ProcessCommandLineAndStartConnection(protocolLine);
                Shutdown();
                return;
            }

            // The suite's classes that the viewer uses (VirtualDisplay) read their settings from here.
            ObriTo.App.dataPath = Log.LogFolder;
            ObriTo.WhiteBoardToolbar.ToolSender = WhiteBoardToolBox.SendToCoreViewer;
            ObriTo.UpgradeBox.OpenUpgradePage = () =>
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                    return false;
                Upgrade.OpenAccountUpgradePage();
                return true;
            };
            RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
            MainWindow = mainUI;
            mainUI.bApplicationLaunchFromStartup = e.Args.Any(a => a.Equals("startup", StringComparison.OrdinalIgnoreCase));
            // The installer leaves these marks in the ini; configuring the host clears the MSI one.
            mainUI.IsLaunchedDuringFreshInstallation = ConfigurationIniFile.GetInstance.Read("FreshInstall", "General Settings") == "1";
            mainUI.IsLaunchedDuringOverrideInstallation = ConfigurationIniFile.GetInstance.Read("OverrideInstall", "General Settings") == "1";
            mainUI.IsLaunchedFromMSIInstallation = ConfigurationIniFile.GetInstance.Read("InstallationFromMsi", "RPCEnterpriseMSI") == "1";
            mainUI.TrayNotifyIconObj = new TrayNotifyIcon();
            mainUI.TrayNotifyIconObj.Show();

            if (hasSendTo)
            {
                isSendTo = true;
                SendToCounterQueue.Enqueue(sendToCounter);
            }

            if (protocolLine != null)
                WebLauncher.GetInstance.ProcessCommandLineAndStartConnection(protocolLine);
            else if (!mainUI.bApplicationLaunchFromStartup)
                mainUI.OpenMainUI(false);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            singleInstanceMutex?.Dispose();
            base.OnExit(e);
        }
    }
}
