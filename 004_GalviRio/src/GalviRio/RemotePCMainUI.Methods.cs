using System;
using System.IO;
using System.ServiceProcess;
using System.Web;
using System.Windows;
using GalviRio.Properties;
using Newtonsoft.Json.Linq;

namespace GalviRio
{
    /// <summary>
    /// Methods of the main window that its other pieces call.
    /// </summary>
    public partial class RemotePCMainUI
    {
        public RPCPerformancePipe PerfViewerPipeClient;

        /// <summary>Path of the host setup's command-line parameters (easy deployment).</summary>
        private readonly string hostSetupCmdParam = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RemotePC Host", "CommandLine.json");

        internal void RefreshHostTree() => PopulateTreeView();

        internal void RefreshSchedulerHostTree() => PopulateSchedulerTreeView();

        /// <summary>The host allowed the scheduled connection: it is launched without asking again.</summary>
        private void ProcessLaunchCodeEngineOperation(RemoteHostModel hostItem, bool isPerformanceHost, bool isSchedulerAllowed)
        {
            GetHostStateDetails details = TakeSchedulerRequest(hostItem, ResponseFromHostMessageTo.SchedulerConnection);
            LaunchConnectionToHost(hostItem, isPerformanceHost, isConnectionPool: details.IsConnectionPool, isSendMsgToForSchHost: !isSchedulerAllowed);
        }

        private void ProcessSchedulerFileTransferOperation(RemoteHostModel hostItem)
        {
            TakeSchedulerRequest(hostItem, ResponseFromHostMessageTo.SchedulerFileTransfer);
            LaunchFileTransferToHost(hostItem, false, string.Empty, false, ResponseFromHostMessageTo.SchedulerFileTransfer);
        }

        private void ProcessSchedulerCommandLineOperation(RemoteHostModel hostItem)
        {
            TakeSchedulerRequest(hostItem, ResponseFromHostMessageTo.SchedulerCommandLine);
            LaunchCommandLineToHost(hostItem, ResponseFromHostMessageTo.SchedulerCommandLine);
        }

        private void ProcessSchedulerVideoChatOperation(RemoteHostModel hostItem)
        {
            TakeSchedulerRequest(hostItem, ResponseFromHostMessageTo.SchedulerVideoChat);
            LaunchVideoChat(hostItem, ResponseFromHostMessageTo.SchedulerVideoChat);
        }

        /// <summary>
        /// The host's reply ends the pending scheduler request, so a later action on the host can ask
        /// again; a key or Windows credentials saved with the request go to the host item.
        /// </summary>
        private GetHostStateDetails TakeSchedulerRequest(RemoteHostModel hostItem, ResponseFromHostMessageTo operation)
        {
            GetHostStateDetails details = GetDetailsFromHostStateListWithMachineID(hostItem.MachineID, operation) ?? new GetHostStateDetails();
            RemoveDetailsFromGetHostStateListWithMachineID(hostItem.MachineID, operation);
            if (!string.IsNullOrEmpty(details.PersonalKey))
                hostItem.HostKey = details.PersonalKey;
            if (!string.IsNullOrEmpty(details.WinAuthUserName))
            {
                hostItem.HostOSUser = details.WinAuthUserName;
                hostItem.HostOSPass = details.WinAuthPassword;
            }
            return details;
        }

        /// <summary>The host's logged-in user does not allow the scheduled access now.</summary>
        private void DoNotAllowLoggedInUserPopup(RemoteHostModel hostItem, ResponseFromHostMessageTo operation)
        {
            RemoveDetailsFromGetHostStateListWithMachineID(hostItem.MachineID, operation);
            // Only a link's own process has the launcher's window to show the message in.
            if (WebLauncher.IsLinkProcess)
                WebLauncher.GetInstance.ShowMessageBox(hostItem.HostName + ": " + strings.Access_Denied, strings.Access_Denied);
            else
                CommonMethods.GetInstance.ShowMessageBoxDialogWindow(strings.Access_Denied, hostItem.HostName + ": " + strings.Access_Denied, RPCMessageBoxOperation.CannotConnectIdleTimeOut);
        }

        private void ApplyHostLoginState(string hostLoggedStateData) => ParseWebsocketForHostLoggedInState(hostLoggedStateData);

        private void GetHostLoggedInStateFromWebSocketReceivedData(string hostLoggedStateData) => ParseWebsocketForHostLoggedInState(hostLoggedStateData);

        private void GetSelectedHostLoggedInStateFromWebSocketReceivedData(string hostLoggedStateData) => ParseWebsocketForHostLoggedInState(hostLoggedStateData);

        /// <summary>A performance session falls back to the classic viewer.</summary>
        private void LaunchClassicCoreViewer(RemoteHostModel hostItem)
        {
            LaunchConnectionToHost(hostItem, false, isSwitchFromPerformance: true);
        }

        /// <summary>A desktop shortcut was clicked: connect to its host, or tell the shortcut why not.</summary>
        private void ProcessShorcutClickFromFile(string applicationHandle, string hostDescription, string machineID, string proxyTopic, string resourceSchedulerID)
        {
            RemoteHostModel hostItem = GetHosItemWithMachineID(machineID, resourceSchedulerID);
            if (hostItem == null)
            {
                Log.WriteLogFile("Shortcut host not in list : " + hostDescription);
                ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_NO_HOST_TO_SHORTCUT, machineID);
                return;
            }
            if (hostItem.HostStatus == (int)RemoteHostStatus.Offline)
            {
                ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_OFFLINE_TO_SHORTCUT, machineID);
                return;
            }
            Application.Current?.Dispatcher.Invoke(() => LaunchConnectionToHost(hostItem, VersionCheckForPerformanceHost(hostItem), applicationHandle));
        }

        private void fileTransferfromShortCut(string applicationHandle, string hostDescription, string machineID, string proxyTopic, string resourceSchedulerID)
        {
            RemoteHostModel hostItem = GetHosItemWithMachineID(machineID, resourceSchedulerID);
            if (hostItem == null)
            {
                Log.WriteLogFile("Shortcut FT host not in list : " + hostDescription);
                ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_NO_HOST_TO_SHORTCUT, machineID);
                return;
            }
            Application.Current?.Dispatcher.Invoke(() => LaunchFileTransferToHost(hostItem, false, applicationHandle, false));
        }

        private void fileTransferfromShortCutForSubUser(RemoteHostModel hostItem)
        {
            Application.Current?.Dispatcher.Invoke(() => LaunchFileTransferToHost(hostItem, false, string.Empty, false));
        }

        /// <summary>Copies the setup's command-line parameters (a flat JSON object) into the ini section RPCEnterpriseMSI.</summary>
        private void PopulateEasyDeploymentParams(string commandLineJsonPath)
        {
            try
            {
                if (!File.Exists(commandLineJsonPath))
                    return;
                foreach (JProperty param in JObject.Parse(File.ReadAllText(commandLineJsonPath)).Properties())
                    ConfigurationIniFile.GetInstance.Write(param.Name, param.Value.ToString(), "RPCEnterpriseMSI");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PopulateEasyDeploymentParams : " + ex.Message);
            }
        }

        /// <summary>Asks the deployment API for this install's deployment ID and applies the reply.</summary>
        private bool IsDeploymentIdDetailsAvailable(ref string deploymentPackageResponse, bool bFromAutoLogin)
        {
            string deploymentID = ConfigurationIniFile.GetInstance.Read("DeployementID", "RPCEnterprise").Trim();
            if (string.IsNullOrEmpty(deploymentID))
                return false;
            using (WEBAPI objWEBAPI = new WEBAPI())
            {
                var apiResponse = objWEBAPI.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetDeployementDetailsData),
                    "deployment_id=" + HttpUtility.UrlEncode(deploymentID) + SetupProductTypeMapping.GetInstance.AppendProductCode());
                deploymentPackageResponse = apiResponse.response;
                if (!apiResponse.IsSuccess)
                    return false;
            }
            return ProcessDeploymentApiResult(deploymentPackageResponse, bFromAutoLogin);
        }

        /// <summary>Starts the product's service when it is not running.</summary>
        private void StartCalvaBexService()
        {
            try
            {
                using (ServiceController service = new ServiceController(SetupProductTypeMapping.GetInstance.GetServiceName(ServiceNameEnum.RPC)))
                {
                    if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
                        service.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StartCalvaBexService : " + ex.Message);
            }
        }
    }
}
