/*
 * Runs the link between the desktop client and a separate performance viewer process. Status
 * messages arrive over a pipe as '|' separated text; they update the matching host rows and fire
 * shortcut events. Failures switch the connection to the classic viewer on a new STA thread.
 * Commands go the other way, either through the deep-integration calls or through the pipe, and
 * only after version, process and pipe checks pass. Settings read from the INI configuration are
 * written into the viewer's JSON store on login, on user-type refresh and before each connect, and
 * the same store is cleared on logout and queried for remembered credentials.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Documents.Serialization;
using WebSocketSharp;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.ServiceProcess;
using static GalviRio.RemotePCMainUI;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Web;
using System.Net.Http;
using System.Security.Policy;
using System.Windows.Forms.VisualStyles;



namespace GalviRio
{
    #region PerformanceViewerMethods
    public partial class RemotePCMainUI
    {
        #region Pipes_Method
        /// <summary>
        /// Handles one pipe message of the form "status|machineId|field3|field4", where only the
        /// status is required. For "Connecting|M1", msgType is "Connecting" and machineId is "M1".
        /// Fields past the second are read only by ProxyIndex. The whole body sits in one try, so
        /// an exception from any branch is logged and never reaches the pipe reader.
        /// </summary>
        public void OnPipeMessageReceivedFromPerfViewer(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    Log.WriteLogFile("Performance Viewer : OnPipeMessageReceivedFromPerfViewer Codec - empty string received");
                    return;
                }

                // Missing fields come back from ElementAtOrDefault as null and are turned into
                // empty strings. A bare "CodecClosed" therefore runs with machineId "".
                string[] receivedMessage = message.Split('|');
                string msgType = receivedMessage.ElementAtOrDefault(0) ?? string.Empty;
                string machineId = receivedMessage.ElementAtOrDefault(1) ?? string.Empty;

                // The status text must parse as a ConnectionProgressStatus name, and the match is
                // case-sensitive. Enum.TryParse also accepts numeric text, so "3" parses as
                // whichever member has that value.
                if (!Enum.TryParse(msgType, out ConnectionProgressStatus connMessage))
                {
                    Log.WriteLogFile("Performance Viewer : Invalid protocol received: " + msgType);
                    return;
                }

                Log.WriteLogFile("Performance Viewer : OnPipeMessageReceivedFromPerfViewer Codec, MAC ID: " + machineId + ", status Type: " + connMessage.ToString() + ", protocol : " + msgType);
                #region GenericProgressMessages

                // Progress statuses refresh the host rows through UpdatePerformanceHostsUI and set
                // their shortcut event there. Failure groups hand the connection to the classic
                // viewer. Closing statuses also drop the machine from the scheduler pool and from
                // the active-connection list.
                switch (connMessage)
                {
                    case ConnectionProgressStatus.Connecting:
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_ConnectingInProgress, true, false, false, false);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CONNECTING_TO_SHORTCUT);
                        break;
                    case ConnectionProgressStatus.Authenticating:
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_Authenticating, true, false, false, false);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATING_TO_SHORTCUT);
                        break;
                    case ConnectionProgressStatus.ConnectionSuccess:
                        // Blocks the handling thread for 500 ms before the status text is cleared,
                        // so this message takes at least that long to finish.
                        System.Threading.Thread.Sleep(500);
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            RemoveDisplayMsgForHost(hostItem, true, false, true);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATED_TO_SHORTCUT);

                        // The scheduler's previous-connection pool is updated only on success;
                        // every closing path below clears the machine from the pool instead.
                        UpdateSchedulerPreviousConnectionPoolForPerformance(machineId);

                        if (WebLauncher.IsLinkProcess)
                        {
                            WebLauncher.GetInstance.HideAnimationWindow();
                        }

                        // Analytics are recorded only when connection details exist for this
                        // machine, because the proxy server value is taken from them.
                        CodeEngineConnectionDetails items = GetCodeEngineConnectionDetailsFromList(machineId);
                        if (items != null)
                        {
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineID(machineId), "1", "1", "Connection Success", items.ProxyServer, "", "");
                        }
                        break;
                    case ConnectionProgressStatus.WaitingforthePermission:
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_WaitRemoteUser, true, false, false, false);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_PERMISSION_TO_SHORTCUT);
                        break;
                    case ConnectionProgressStatus.PermissionDenied:
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            // The exclamation icon is requested only when the host's GroupInfo is
                            // exactly "-2".
                            bool isExclamationIconNeeded = hostItem.GroupInfo == "-2";
                            PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_RemoteUserRefusedConn1, false, true, isExclamationIconNeeded, true);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_DECLINE_TO_SHORTCUT);
                        // A refusal ends the attempt, so the machine is removed from the scheduler
                        // pool and the active-connection list after its row is updated.
                        ProcessCodecConnectionClosedMessage(machineId);
                        break;
                    case ConnectionProgressStatus.AuthenticationCancelled:
                        System.Threading.Thread.Sleep(200);
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            RemoveDisplayMsgForHost(hostItem, true, false, true);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATION_CANCELLED_TO_SHORTCUT);
                        ProcessCodecConnectionClosedMessage(machineId);
                        break;
                    // Clears the row the same way as AuthenticationCancelled, but does not call
                    // ProcessCodecConnectionClosedMessage, so the scheduler pool and the
                    // active-connection list keep this machine.
                    case ConnectionProgressStatus.FTAuthCancelled:
                        System.Threading.Thread.Sleep(200);
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            RemoveDisplayMsgForHost(hostItem, true, false, true);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATION_CANCELLED_TO_SHORTCUT);
                        break;
                    case ConnectionProgressStatus.FTUStarted:
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            // This is the only branch that passes true as the second flag to
                            // RemoveDisplayMsgForHost.
                            RemoveDisplayMsgForHost(hostItem, true, true, true);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        break;
                    case ConnectionProgressStatus.FTUClosed:
                        System.Threading.Thread.Sleep(200);
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            RemoveDisplayMsgForHost(hostItem, true, false, true);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        break;
                    case ConnectionProgressStatus.CodecClosed:
                        System.Threading.Thread.Sleep(200);
                        UpdatePerformanceHostsUI(machineId, (hostItem) =>
                        {
                            RemoveDisplayMsgForHost(hostItem, true, false, true);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCodecConnectionClosedMessage(machineId);
                        break;
                    // Each of these statuses sends the core session to the classic viewer.
                    case ConnectionProgressStatus.HostNotReady:
                    case ConnectionProgressStatus.BrokerNotReady:
                    case ConnectionProgressStatus.SwitchToRegularAsNoSuchHost:
                    case ConnectionProgressStatus.HostInConnectionStateAsHostOffine:
                    case ConnectionProgressStatus.Codec30TimeOutSwitchToRegular:
                    case ConnectionProgressStatus.CodecWebsocketNotReadySwitchToRegular:
                    case ConnectionProgressStatus.CodecInvalidTokenErrorSwitchToRegular:
                        // The message may arrive without a machine id. The id is then taken from
                        // the most recent active connection, but only if that connection is a
                        // performance one; otherwise it stays empty and the switch is attempted
                        // with "".
                        if (string.IsNullOrEmpty(machineId))
                        {
                            ActiveConnectionDetails ips = GetLatestDeatilsFrommActiveConnectionList();
                            if (ips != null && ips.IsPerformanceConnection)
                            {
                                machineId = ips.HostMachineId;
                                Log.WriteLogFile("Performance Viewer connection empty machineid : " + machineId);
                            }
                        }
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineID(machineId), "1", "0", "Connection Failed", "", "", "");
                        // The lambda captures the variable machineId, so the thread sees the id
                        // recovered above. The thread is STA, the apartment WPF requires of
                        // threads that create its objects. The handler returns without waiting for
                        // the switch to finish.
                        Thread ret = new Thread(() => SwitchFromPerformanceToClassic(machineId, RemotePCPerfSwitchCmd.LaunchClassicCoreViewer, false));
                        ret.SetApartmentState(ApartmentState.STA);
                        ret.Start();
                        break;
                    // Same id recovery as the group above, but these statuses switch to the
                    // classic file-transfer module and record no analytics.
                    case ConnectionProgressStatus.FTHostNotReady:
                    case ConnectionProgressStatus.FTHostDetailsNotAvailable:
                    case ConnectionProgressStatus.FTHostOffline:
                    case ConnectionProgressStatus.FTHost30secRequestTimeout:
                    case ConnectionProgressStatus.FTHostWebsocketconnectionNotReady:
                    case ConnectionProgressStatus.FTHostBrokerNotReady:
                    case ConnectionProgressStatus.FTHostTokenInvalid:
                        if (string.IsNullOrEmpty(machineId))
                        {
                            ActiveConnectionDetails ips = GetLatestDeatilsFrommActiveConnectionList();
                            if (ips != null && ips.IsPerformanceConnection)
                            {
                                machineId = ips.HostMachineId;
                                Log.WriteLogFile("Performance Viewer FT empty machineid : " + machineId);
                            }
                        }
                        Thread thFT = new Thread(() => SwitchFromPerformanceToClassic(machineId, RemotePCPerfSwitchCmd.LaunchClassicFT, false));
                        thFT.SetApartmentState(ApartmentState.STA);
                        thFT.Start();
                        break;
                    // Unlike the failure groups, an empty id is not recovered here, so nothing
                    // happens. The shortcut event is set directly because no
                    // UpdatePerformanceHostsUI call is made on this path.
                    case ConnectionProgressStatus.InvalidToken:
                        if (!string.IsNullOrEmpty(machineId))
                        {
                            //load classic module.
                            Thread th = new Thread(() => SwitchFromPerformanceToClassic(machineId, RemotePCPerfSwitchCmd.LaunchClassicCoreViewer, false));
                            th.SetApartmentState(ApartmentState.STA);
                            th.Start();

                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineID(machineId), "1", "0", "InvalidToken", "", "", "");
                            //set shortcut event
                            ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATION_CANCELLED_TO_SHORTCUT, machineId);
                        }
                        break;
                    // For this status the second field carries a path, not a machine id. It is
                    // stored in SendErrorReportPerformanceViewerPath before the event is
                    // signalled, so whatever waits on the event can read it.
                    case ConnectionProgressStatus.Codecuploadpath:
                        //Codec sent upload path for report
                        SendErrorReportPerformanceViewerPath = machineId;

                        try
                        {
                            // This constructor opens the named event if it already exists and
                            // creates it otherwise. The Global\ prefix places the name in the
                            // kernel's global namespace, visible across sessions. A manual-reset
                            // event stays signalled after Set until something resets it.
                            var eventSendErrorReport = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCSendErrorReportPerformanceViewer");
                            eventSendErrorReport.Set();
                        }
                        catch (Exception exe)
                        {
                            Log.WriteLogFile("E @ Performance Viewer : SER onMR  [" + exe.ToString() + "]");
                        }
                        break;
                    // The third field is an error text, which is only logged. The fourth is the
                    // index to store for this machine. For "ProxyIndex|M1|err|2", "2" is written
                    // for M1; a blank fourth field writes "0". The connection is then started
                    // again through ConnectToPerformanceHost, which can read the value just
                    // written.
                    case ConnectionProgressStatus.ProxyIndex:
                        {
                            string errormsg = receivedMessage.ElementAtOrDefault(2) ?? string.Empty;
                            string bestProxyIndex = receivedMessage.ElementAtOrDefault(3) ?? string.Empty;
                            Log.WriteLogFile("##Bestproxy - Performance Viewer : OnPipeMessageReceivedFromPerfViewer Proxy Index, MAC ID: " + machineId + ", Error Msg: " + errormsg + ", Best Proxy Index: " + bestProxyIndex);
                            if(!string.IsNullOrWhiteSpace(bestProxyIndex))
                            {
                                ConfigurationIniFile.GetInstance.Write("ProxyIndex", bestProxyIndex, machineId);
                            }
                            else
                            {
                                ConfigurationIniFile.GetInstance.Write("ProxyIndex", "0", machineId);
                            }
                            ConnectToPerformanceHost(GetHosItemWithMachineID(machineId));
                            break;
                        }
                        #endregion
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ OnPipeMessageReceivedFromPerfViewer: " + ex.ToString());
            }

        }


        /// <summary>
        /// Finds every host row for the machine, skips rows whose HostStatus is Online, and runs
        /// the given UI action on each remaining row. The shortcut event, when named, is set once,
        /// using the first remaining row's MachineID. If no row remains, the action never runs and
        /// the event is not set; that case is only logged.
        /// </summary>
        private void UpdatePerformanceHostsUI(string machineId, Action<RemoteHostModel> action, string shortcutEventName = "")
        {
            List<RemoteHostModel> hostItems = GetHostMachineItems(machineId, null);
            // Rows already shown as Online are left alone, so a late progress message cannot
            // overwrite their status text.
            hostItems = hostItems.Where(x => x.HostStatus != (int)RemoteHostStatus.Online).ToList();
            foreach (RemoteHostModel hostItem in hostItems)
            {
                action.Invoke(hostItem);
            }

            if (!string.IsNullOrEmpty(shortcutEventName))
            {
                // Several rows can share one machine, but the event is raised only once per
                // message.
                RemoteHostModel host = hostItems.FirstOrDefault();
                if (host != null)
                {
                    Log.WriteLogFile("performance connection shortcut event set name : " + shortcutEventName + host.MachineID);
                    ShortcutFeatureMethods.GetInstance.SetEvent(shortcutEventName, host.MachineID);
                }
                else
                {
                    Log.WriteLogFile("performance connection host list item null, not setting : " + shortcutEventName);
                }
            }
        }

        /// <summary>
        /// Forgets a finished connection: the machine is first removed from the scheduler
        /// connection pool, then from the active-connection list.
        /// </summary>
        private void ProcessCodecConnectionClosedMessage(string machineId)
        {
            ClearSchedulerConnectionPoolDicWithMachineID(machineId);
            RemoveDeatilsFromActiveConnectionListWithMachineID(machineId);
        }
        #endregion

        #region Performance UI_Methods

        /// <summary>
        /// Starts a performance connection for the host row whose button was clicked. Nothing
        /// happens when the connectivity monitor returns false or when the account is flagged as
        /// needing an upgrade.
        /// </summary>
        private void PerformanceConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (IsAccountNeedsToUpgrade(true))
                    return;

                // The host comes from the DataContext of the clicked element. A sender that is not
                // a FrameworkElement ends up in the catch block below.
                RemoteHostModel codecHostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (codecHostItem != null)
                {
                    if (codecHostItem != null)
                    {
                        // The row is selected in the tree before the launch, so the selection
                        // matches the host being connected.
                        GridSelectTreeViewHostItem(codecHostItem, true);
                        LaunchConnectionToHost(codecHostItem, true, "", false, true); //isPerformanceConnection => true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ PerformanceConnectButton_Click : " + ex.ToString());
            }
        }
        #endregion



        #region PerformanceMethodsForProtocol

        /// <summary>
        /// Sends a command to the performance viewer and returns whether it was handed over. With
        /// deep integration, ConnectToHost returns ConnectToPerformanceHost's own result,
        /// CancelConnection always returns true, and any other command returns false. Without deep
        /// integration, the message goes over the pipe, and each failed check logs and falls
        /// through to the final false. The optional shortcutHandle replaces the application handle
        /// in the pipe message.
        /// </summary>
        private bool SendProtocolToPerformanceViewer(RemoteHostModel codecHostItem, RemotePCPerformanceCommand cmdType, string shortcutHandle = "")
        {
            try
            {
                if (IsPerformanceViewerDeepIntegration)
                {
                    if (VersionCheckForPerformanceConnection(codecHostItem))
                    {
                        if (cmdType == RemotePCPerformanceCommand.ConnectToHost)
                        {
                            return ConnectToPerformanceHost(codecHostItem);
                        }
                        else if (cmdType == RemotePCPerformanceCommand.CancelConnection)
                        {
                            // The third argument tells the cancel call whether the host's version
                            // meets the deep-integration threshold.
                            CancelConnectionToPerformanceHost(codecHostItem.MachineID, codecHostItem.UserName, VersionCheckForPerformanceHostDeepIntegration(codecHostItem));
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // The pipe path needs four things to hold: the pipe connection flag is set,
                    // the host passes the version check, the viewer process is running, and the
                    // pipe reports connected.
                    if (!IsPerformancePipeConnectionSuccess)
                    {
                        Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : Performance Pipe Connection is Failed so return False @ SendProtocolToPerformanceViewer, " + codecHostItem.HostName);
                        return false;
                    }

                    if (VersionCheckForPerformanceConnection(codecHostItem))
                    {
                        // The process is looked up by name only, so any running process with that
                        // name counts.
                        var processes = Process.GetProcessesByName("RPCPerfViewer");
                        if (processes != null && processes.Length > 0)
                        {
                            if (PerfViewerPipeClient.IsPerfPipeConnected())
                            {
                                // A blank MachineID skips the send without a log entry and returns
                                // false.
                                if (!string.IsNullOrWhiteSpace(codecHostItem.MachineID))
                                {
                                    Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : Protocol Send to Performance Viewer before : " + codecHostItem.HostName);

                                    // The window handle is sent as decimal text. A handle of
                                    // 0x1A2B becomes "6699".
                                    string shorcutAppHandle = ((IntPtr)ApplicationHandle).ToInt64().ToString();

                                    if (!string.IsNullOrEmpty(shortcutHandle))
                                    {
                                        shorcutAppHandle = shortcutHandle;
                                        Log.WriteLogFile("Performance Viewer : Protocol Send shortcutHandle [" + shorcutAppHandle + "]");
                                    }

                                    // For connect commands, the credentials are written to the
                                    // JSON store before the pipe message is sent, so the viewer
                                    // can find them when it handles the command.
                                    if (cmdType == RemotePCPerformanceCommand.ConnectToHost
                                        || cmdType == RemotePCPerformanceCommand.ConnectToFTU)
                                    {
                                        UpdatePerformanceViewerJsonCredentials(codecHostItem);
                                    }

                                    PerfViewerPipeClient.SendPipeMessageToPerformanceViewer(codecHostItem.MachineID, cmdType, shorcutAppHandle);
                                    Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : Performance Viewer Sent protocol : " + codecHostItem.HostName);
                                    if (cmdType == RemotePCPerformanceCommand.ConnectToHost)
                                    {
                                        // Only ConnectToHost hides the row's performance connect
                                        // button; ConnectToFTU leaves it visible.
                                        codecHostItem.ShowPerfConnectButton = Visibility.Collapsed;
                                    }
                                    return true;
                                }                               
                            }
                            else
                            {
                                Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : No Protocol Send to Performance Viewer as Pipe is not Connected: " + codecHostItem.HostName);
                            }
                        }
                        else
                        {
                            // The log also records whether the viewer executable exists under the
                            // application path, to tell a missing install apart from a process
                            // that is not running.
                            Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : No Protocol Send to Performance Viewer as RPCPerfViewer.exe not running: " + codecHostItem.HostName + ", and Performance File Path: " + File.Exists((GetApplicationPath() + "RemotePCPerformance\\RPCPerfViewer.exe")));
                        }
                    }
                    else
                    {
                        Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : No Protocol Send to Performance Viewer as HostOS : " + codecHostItem.HostOS + ", RemotedataStatus : " + codecHostItem.RemotedataStatus + " and Version : " + codecHostItem.iHostVersion + " , "+ codecHostItem.HostName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : Exception @ SendProtocolToPerformanceViewer [" + ex.ToString()+ "] "+ codecHostItem.HostName);
            }
            return false;
        }

        /// <summary>
        /// True for a Windows host at or above the deep-integration version. Below that, the host
        /// also needs RemotedataStatus "1" and the basic version. A Windows host at 7680 passes
        /// only when RemotedataStatus is "1"; one at 7700 passes whatever that status is.
        /// Non-Windows hosts always fail.
        /// </summary>
        public bool VersionCheckForPerformanceConnection(RemoteHostModel codecHostItem)
        {
            if (VersionCheckForPerformanceHostDeepIntegration(codecHostItem))
                return true;

            if (codecHostItem.RemotedataStatus == "1" && VersionCheckForPerformanceHost(codecHostItem))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive threshold: version 7665 passes and 7664 does not.
        /// </summary>
        private bool VersionCheckForPerformanceHost(RemoteHostModel codecHostItem)
        {
            if (codecHostItem.HostOS == ClientOsType.Windows && codecHostItem.iHostVersion >= 7665)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive threshold of 7691. Any host that passes here also passes
        /// VersionCheckForPerformanceHost, since 7691 is above 7665.
        /// </summary>
        private bool VersionCheckForPerformanceHostDeepIntegration(RemoteHostModel codecHostItem)
        {
            if (codecHostItem.HostOS == ClientOsType.Windows && codecHostItem.iHostVersion >= 7691)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region PerformanceSettingsJson_Methods

        /// <summary>
        /// Builds the login section of the viewer's JSON from the INI configuration and writes it
        /// through PerformanceViewerJson. The logged-in email is the key for most of the reads, so
        /// an empty email makes those reads use an empty key.
        /// </summary>
        private void UpdatePerformanceViewerJsonLogin()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Updated Performance Viewer Json File during Login");
                PerformanceViewerLogin loginSettings = new PerformanceViewerLogin();

                string email = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                string isLogin = ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick");
                // Login is true only for the exact, case-sensitive text "true"; "True" or "1"
                // gives false.
                if (isLogin == "true")
                {
                    loginSettings.Login = true;
                }
                else
                {
                    loginSettings.Login = false;
                }

                string strMachineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                loginSettings.MachineID = strMachineID;

                loginSettings.EmailAddress = email;

                // UserName and Topic are filled by the same read (the email key in the AT
                // section), so the two always hold the same value.
                loginSettings.UserName = ConfigurationIniFile.GetInstance.Read(email, "AT");

                loginSettings.Token = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

                loginSettings.Topic = ConfigurationIniFile.GetInstance.Read(email, "AT");

                loginSettings.FirstName = ConfigurationIniFile.GetInstance.Read("FirstName", "General Settings");

                // The recording path is read through the Unicode reader, unlike the other values.
                loginSettings.RecordingFilePath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("RecFilePath", email);

                string recAuto = ConfigurationIniFile.GetInstance.Read("RecordingAutomatically", email);
                // Auto recording is enabled only by "1"; any other text, including empty, disables
                // it.
                loginSettings.EnableAutoRecording = recAuto == "1" ? true : false;

                string recLimit = ConfigurationIniFile.GetInstance.Read("RecordingLimit", email);
                // An unset recording limit is sent as "0".
                if (string.IsNullOrEmpty(recLimit))
                {
                    recLimit = "0";
                }
                loginSettings.AutoRecordingSizeLimit = recLimit;

                string broker = ConfigurationIniFile.GetInstance.Read("WB", "Broker");

                if (!string.IsNullOrEmpty(broker))
                {
                    broker = "wss://" + broker;
                }
                loginSettings.Broker = broker;

                string inactivity = ConfigurationIniFile.GetInstance.Read("Inactivity", "General Settings");

                int inactivityValue = 0;

                // Empty, "-1" and "1440" all leave the inactivity value at 0. Any other text is
                // parsed: "30" gives 30, and text that does not parse gives 0 because TryParse
                // sets its output to 0 on failure.
                if (!string.IsNullOrEmpty(inactivity) && inactivity != "-1" && inactivity != "1440")
                {
                    try
                    {
                        int.TryParse(inactivity, out inactivityValue);
                    }
                    catch (Exception exe)
                    {
                        Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonLogin Inacitivity : " + inactivity + " : " + exe.ToString());
                    }

                }

                loginSettings.Inacitivity = inactivityValue;
               
                PerformanceViewerJson.GetInstance.UpdateJsonSettingOnLogin(loginSettings);
               

                Log.WriteLogFile("Performance Viewer : Login : Login = " + loginSettings.Login + ", MachineID = " + loginSettings.MachineID);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonLogin : " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes plan and permission flags to the viewer's JSON. System authentication is read
        /// only for an "enterprise" plan (case-insensitive) and is "0" for every other plan.
        /// </summary>
        private void UpdatePerformanceViewerJsonUserType()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Updated Performance Viewer Json File during UserType");

                PerformanceViewerGetUserType loginSettings = new PerformanceViewerGetUserType();
                string email = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                loginSettings.Topic = ConfigurationIniFile.GetInstance.Read(email, "AT");

                loginSettings.PlanDesc = ConfigurationIniFile.GetInstance.Read("plan_desc", email);
                if (!string.IsNullOrEmpty(loginSettings.PlanDesc) && loginSettings.PlanDesc.ToLower() == "enterprise")
                {
                    loginSettings.SystemAuth = ConfigurationIniFile.GetInstance.Read(email, "AWL");
                }
                else
                {
                    loginSettings.SystemAuth = "0";
                }

                loginSettings.UserType = GetUserTypeInfoForPerformance();
                // Only the "Sub User" type takes its eight permission flags from the INI. "Admin
                // Sub User" lowercases to a different string, so that type, like "Super Admin",
                // "User" and an empty type, gets every flag set to "1".
                if (!string.IsNullOrEmpty(loginSettings.UserType) && loginSettings.UserType.ToLower() == "sub user")
                {
                    loginSettings.FileTransfer = ConfigurationIniFile.GetInstance.Read("FTAllowed", email);
                    loginSettings.ConcurrentSessions = ConfigurationIniFile.GetInstance.Read("concurrent_remote_sessions", email); ;
                    loginSettings.RemoteReboot = ConfigurationIniFile.GetInstance.Read("RemoteReboot", email);
                    loginSettings.RemotePrint = ConfigurationIniFile.GetInstance.Read("remote_print", email);
                    loginSettings.SessionRecording = ConfigurationIniFile.GetInstance.Read("session_recording", email);
                    loginSettings.VideoChat = ConfigurationIniFile.GetInstance.Read("video_chat_presession", email);
                    loginSettings.RemoteSound = ConfigurationIniFile.GetInstance.Read("ResumeSound", email);
                    loginSettings.InSessionIndicator = ConfigurationIniFile.GetInstance.Read("in-session_indicator", email);
                }
                else
                {
                    loginSettings.FileTransfer = "1";
                    loginSettings.ConcurrentSessions = "1";
                    loginSettings.RemoteReboot = "1";
                    loginSettings.RemotePrint = "1";
                    loginSettings.SessionRecording = "1";
                    loginSettings.VideoChat = "1";
                    loginSettings.RemoteSound = "1";
                    loginSettings.InSessionIndicator = "1";
                }

                PerformanceViewerJson.GetInstance.UpdateJsonSettingUserType(loginSettings);
                Log.WriteLogFile("Performance Viewer : UserType : " + loginSettings.UserType + ", PlanDesc : " + loginSettings.PlanDesc);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonUserType : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the first role whose INI flag is "1", checked in this order: SuperAdmin,
        /// SubAdmin, SubUser, User. For example, SubAdmin "1" with SubUser "1" gives "Admin Sub
        /// User". If no flag is "1", the result is an empty string. The email comes from
        /// GetLoggedInUserName, not from the DesktopIconClick Username entry read by the methods
        /// above.
        /// </summary>
        private string GetUserTypeInfoForPerformance()
        {
            string userType = string.Empty; ;
            string email = GetLoggedInUserName();
            var superadmin = ConfigurationIniFile.GetInstance.Read("SuperAdmin", email);
            var isadmin = ConfigurationIniFile.GetInstance.Read("SubAdmin", email);
            var issubUser = ConfigurationIniFile.GetInstance.Read("SubUser", email);
            var userentered = ConfigurationIniFile.GetInstance.Read("User", email);

            if (superadmin == "1")
            {
                userType = "Super Admin";
            }
            else if (isadmin == "1")
            {
                userType = "Admin Sub User";
            }
            else if (issubUser == "1")
            {
                userType = "Sub User";
            }
            else if (userentered == "1")
            {
                userType = "User";
            }
            return userType;
        }

        /// <summary>
        /// On logout, both the login section and the user-type section are overwritten with newly
        /// constructed objects, replacing the previous values with the defaults those types hold.
        /// </summary>
        private void UpdatePerformanceViewerJsonLogout()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Updated Performance Viewer Json File during Logout");
                PerformanceViewerLogin loginSettings = new PerformanceViewerLogin();
                PerformanceViewerJson.GetInstance.UpdateJsonSettingOnLogin(loginSettings);


                PerformanceViewerGetUserType loginSettingsUserType = new PerformanceViewerGetUserType();
                PerformanceViewerJson.GetInstance.UpdateJsonSettingUserType(loginSettingsUserType);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonLogout : " + ex.ToString());
            }
        }

        /// <summary>
        /// Picks the authentication mode for the host through ValidateWindowsAuthSupport, then
        /// syncs that host's JSON and XML credentials under its machine id and host name.
        /// </summary>
        private void UpdatePerformanceViewerJsonCredentials(RemoteHostModel hostItem)
        {
            try
            {
                string machineId = hostItem.MachineID;
                string hostName = hostItem.HostName;
                
                string selectedAuthenticateMode = ValidateWindowsAuthSupport(hostItem);
                      
                Log.WriteLogFile("Performance Viewer : Sync Credentials during Authentication : " + hostName);
                PerformanceViewerJson.GetInstance.SyncJsonAndXmlCredentials(machineId, hostName, selectedAuthenticateMode);                
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonCredentials : " + ex.ToString());
            }
        }



        /// <summary>
        /// Removes one machine's stored authentication in two places: its entry in the shared JSON,
        /// then its per-machine launcher settings file.
        /// </summary>
        private void ClearPerformanceViewerJsonCredentialsWithMachineID(string machineID)
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Clear Credentials : " + machineID);
                PerformanceViewerJson.GetInstance.RemoveJsonSettingAuthentication(machineID);

                //remove for app launcher 1.1.1
                ClearPerformanceViewerAppLauncherJsonCredentialsWithMachineID(machineID);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ ClearPerformanceViewerJsonCredentialsWithMachineID : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only for the RemotePC product type. The target is a settings_&lt;machineID&gt;.json file
        /// in the viewer's folder under the application data path; for id "M1" it is
        /// settings_M1.json. A file that does not exist is skipped silently.
        /// </summary>
        private void ClearPerformanceViewerAppLauncherJsonCredentialsWithMachineID(string machineID)
        {
            try
            {
                if (ProductInfo.ProductType != ProductTypeEnum.RemotePC) { return; }
                //clear settings_<machine_id> file in the Performance Viewer application data folder
                string filePath = this.strApplicationDataFolderPath + "\\RemotePC Performance Viewer\\settings_" + machineID + ".json";
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    Log.WriteLogFile("Performance Viewer : App Launcher Clear Credentials : " + machineID);
                }                
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ ClearPerformanceViewerAppLauncherJsonCredentialsWithMachineID : " + ex.ToString());
            }
        }        


        public void ClearPerformanceViewerJsonCredentials()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Clear All Credentials");
                // Passes null as the whole authentication setting, in contrast with the
                // per-machine RemoveJsonSettingAuthentication above.
                PerformanceViewerJson.GetInstance.UpdateJsonSettingAuthentication(null);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ ClearPerformanceViewerJsonCredentials : " + ex.ToString());
            }
        }

        /// <summary>
        /// Deletes every settings_*.json file in the viewer's application data folder. Each
        /// deletion has its own try, so one locked file does not stop the rest. A missing folder
        /// makes Directory.GetFiles throw, and that is logged by the outer catch.
        /// </summary>
        public void ClearPerformanceViewerAppLauncherJsonCredentials()
        {
            try
            {
                if (ProductInfo.ProductType != ProductTypeEnum.RemotePC) { return;}
                //clear settings_* files in the Performance Viewer application data folder
                Log.WriteLogFile("Performance Viewer : Clear All App Launcher Credentials");
                var jsonFiles = Directory.GetFiles(this.strApplicationDataFolderPath + "\\RemotePC Performance Viewer", "settings_*.json");

                foreach (var file in jsonFiles)
                {
                    try
                    {
                        File.Delete(file);
                        Log.WriteLogFile("Deleted: " + file);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Failed to delete " + file + ": " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ ClearPerformanceViewerAppLauncherJsonCredentials : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reports whether remembered credentials exist: for any machine when machineID is empty,
        /// otherwise for the first entry with that id. An entry counts only if remember is set and
        /// it has either personal key, or both a user name and a password. User name "a" with an
        /// empty password and no keys does not count. The method returns false for any other
        /// product type, when the settings cannot be read, or on any exception.
        /// </summary>
        public bool IsCredentialsExistsInPerformanceJson(string machineID = "")
        {
            bool isCredentialsExists = false;
            try
            {
                if (ProductInfo.ProductType != ProductTypeEnum.RemotePC) { return false; }
                bool isFailed = false;
                
                var settingsDetails = PerformanceViewerJson.GetInstance.ReadSettingsJsonFile(out isFailed);
                if (settingsDetails != null && settingsDetails.sessionSettings != null && settingsDetails.sessionSettings.Count > 0)
                {
                    List<PerformanceViewerSessionSettingsDetails> sessionSettingsList = settingsDetails.sessionSettings;
                
                    if (string.IsNullOrEmpty(machineID))
                    {
                        foreach(PerformanceViewerSessionSettingsDetails sessionSettingsItem in sessionSettingsList)
                        {
                            if (sessionSettingsItem.authentication.remember)
                            {
                                if(!string.IsNullOrEmpty(sessionSettingsItem.authentication.personalKey) || !string.IsNullOrEmpty(sessionSettingsItem.authentication.personalKeyV2) || (!string.IsNullOrEmpty(sessionSettingsItem.authentication.userName) && !string.IsNullOrEmpty(sessionSettingsItem.authentication.password)))
                                {
                                    isCredentialsExists = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only the first entry for the machine is checked, even if the list holds
                        // more than one.
                        PerformanceViewerSessionSettingsDetails sessionSettings = sessionSettingsList.Where(x => x.machineID == machineID)?.FirstOrDefault();
                        if (sessionSettings != null && sessionSettings.authentication.remember)
                        {
                            if (!string.IsNullOrEmpty(sessionSettings.authentication.personalKey) || !string.IsNullOrEmpty(sessionSettings.authentication.personalKeyV2) || (!string.IsNullOrEmpty(sessionSettings.authentication.userName) && !string.IsNullOrEmpty(sessionSettings.authentication.password)))
                            {
                                isCredentialsExists = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ IsCredentialsExistsInPerformanceJson : " + ex.ToString());
            }
            return isCredentialsExists;
        }
        #endregion
    }


    #endregion
}
