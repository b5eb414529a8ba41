/*
 * Runs the viewer side of a performance-mode connection. It checks the codec files, registers a
 * connecting record, settles authentication, and broadcasts a MESSAGE_TO JSON whose msg field is a
 * startHost query string built from settings, plan permissions, encrypted credentials and
 * reconnection data. Host replies arrive in MessageReceivedFromCodecHost, which splits msg into a
 * command word and a query string (converted to JSON) and dispatches on the command. On
 * startViewer the proxy index is stored, a pipe thread is started, the codec engine process is
 * launched and entered credentials are persisted once per host. If the first message cannot be
 * sent, a classic viewer is launched on its own thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using GalviRio.PopUpWindows;
using CalvaBex.Common;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Looks up the host for machineId and opens the classic viewer for it, optionally sending
        /// a cancel to the performance host first. The loop makes at most 12 lookups with a
        /// 2-second sleep between failed ones, so it can block the calling thread for about 22
        /// seconds (11 sleeps) before logging that the host is missing. Every exception is logged
        /// and swallowed.
        /// </summary>
        private void SwitchFromPerformanceToClassic(string machineId, RemotePCPerfSwitchCmd CmdType, bool isSendCancelMsgTo = false)
        {
            try
            {
                // In a web launcher link process, nothing is done once that launcher reports it is
                // exiting the connection.
                if (WebLauncher.IsLinkProcess)
                {
                    if (WebLauncher.GetInstance.isExitConnection)
                    {
                        return;
                    }
                }
                if (!string.IsNullOrEmpty(machineId))
                {
                    ActiveConnectionDetails sessionDetails = null;
                    RemoteHostModel codecHostItem = null;
                    int retryCount = 0; // Max retries = 12 & interval time = 2 seconds

                    while (true)
                    {
                        // The session record is re-read on every attempt, so a scheduler ID that
                        // appears while waiting changes which list is searched.
                        sessionDetails = GetDeatilsFromActiveConnectionListWithMachineID(machineId);
                        // With no session or no scheduler ID, the host is matched by machine ID
                        // alone in CompleteHostList. Otherwise it must match both the machine ID
                        // and the session's scheduler ID in CompleteHostListScheduler. Either list
                        // being null yields null and counts as a failed attempt.
                        if (sessionDetails == null || string.IsNullOrEmpty(sessionDetails.Resource_Scheduler_Id))
                        {
                            codecHostItem = CompleteHostList?.FirstOrDefault(item => item.MachineID == machineId);
                        }
                        else
                        {
                            codecHostItem = CompleteHostListScheduler?.FirstOrDefault(
                                item => (item.MachineID == machineId) &&
                                        (item.ResourceSchedulerUid == sessionDetails.Resource_Scheduler_Id));
                        }
                        if (codecHostItem != null)
                        {
                            if (isSendCancelMsgTo)
                            {
                                CancelConnectionToPerformanceHost(codecHostItem.MachineID, codecHostItem.UserName, VersionCheckForPerformanceHostDeepIntegration(codecHostItem));
                            }
                            // The viewer is launched through the application dispatcher because
                            // this method is run from a worker thread (see
                            // SendMessageToPerformanceHost).
                            Application.Current?.Dispatcher.Invoke((System.Action)delegate
                            {
                                LaunchClassicCoreViewer(codecHostItem);
                            });
                            break;
                        }

                        // Trace: attempt 1 fails, count becomes 1, sleep. Attempt 12 fails, count
                        // becomes 12, and the loop exits without a further sleep.
                        retryCount++;
                        if (retryCount >= 12) break; // Stop retrying after 12 attempts
                        Thread.Sleep(2000); // Wait 2 seconds before retrying
                    }

                    if (codecHostItem == null)
                    {
                        Log.WriteLogFile($"Performance Viewer : Host is not there in the list for this macid - [{machineId}]");
                    }
                }
                else
                {
                    Log.WriteLogFile("Performance Viewer : Couldn't find host as MacId is empty");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Performance Viewer : SwitchToClassicConnection - [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Starts a performance connection to codecHostItem. It returns false only when the codec
        /// files are missing. Every other path, including a closed popup or a caught exception,
        /// returns true, so a true result does not mean a message was sent.
        /// </summary>
        private bool ConnectToPerformanceHost(RemoteHostModel codecHostItem)
        {
            try
            {
                if (!IsCodecFileExists())
                {
                    Log.WriteLogFile("Codec application or supporting files are missing in the RpcAPP folder path");
                    return false;
                }
                // Any earlier viewer and codec engine state for this machine ID is removed and its
                // processes are killed before a fresh record is added. This keeps one connection
                // record per machine.
                RemoveCoreViewerDetails(codecHostItem.MachineID);
                KillCoreViewerIfRunning(codecHostItem.MachineID);
                RemoveCodeEngineConnectionDetailsFromList(codecHostItem.MachineID);
                KillCodecEngineIfRunning(codecHostItem.MachineID);

                // The new record starts in the Connecting state and carries the deep-integration
                // flag, which later message building also derives from the same host item.
                CodeEngineConnectionDetails codeEngineConnections = new CodeEngineConnectionDetails();
                codeEngineConnections.MachineID = codecHostItem.MachineID;
                codeEngineConnections.UserTopic = codecHostItem.UserName;
                codeEngineConnections.HostOS = codecHostItem.HostOS;
                codeEngineConnections.HostVersion = codecHostItem.iHostVersion;
                codeEngineConnections.Resource_Scheduler_Id = codecHostItem.ResourceSchedulerUid;
                codeEngineConnections.ConnectionState = PerformanceHostConnectionState.Connecting;
                codeEngineConnections.isHostServiceDeepIntegrated = VersionCheckForPerformanceHostDeepIntegration(codecHostItem);
                AddCodeEngineConnectionDetailsToList(codeEngineConnections);

                // #2 : Send Hello msg to Host to receive host configuration details
                bool isProceedAuthCheck = false;
                AuthenticationPopupStatus authenticationPopupStatus = AuthenticationPopupStatus.None;
                AuthenticationCredentials hostAuthCredentials = new AuthenticationCredentials();
                // Check for Authentication popups
                if (!VerifyAuthentication(codecHostItem, ref authenticationPopupStatus, ConnectionType.RemoteConnection, true))
                {
                    // continue to show progress bar
                    string broadCastConnectProgressMsg = ((int)ProgressStatus.LoadAuthendicationStepCompleted).ToString() + "|" + codecHostItem.MachineID;
                    // When VerifyAuthentication returns false, a progress message in the form
                    // "<status number>|<machine ID>" is fed into the same handler that processes
                    // pipe messages from the performance viewer.
                    OnPipeMessageReceivedFromPerfViewer(broadCastConnectProgressMsg);
                }

                // A closed popup ends the attempt without sending anything. None sends with empty
                // credentials, and LoadedSavedCred sends the host item's stored key, OS user and
                // password. Any other status leaves isProceedAuthCheck false, so no message is
                // sent from here.
                if (authenticationPopupStatus == AuthenticationPopupStatus.PopupClosed) // popup cancelled by clicking close
                {
                    return true;
                }
                else if (authenticationPopupStatus == AuthenticationPopupStatus.None)
                {
                    isProceedAuthCheck = true;
                }
                else if (authenticationPopupStatus == AuthenticationPopupStatus.LoadedSavedCred)
                {
                    hostAuthCredentials.HostPersonalKeyEntered = codecHostItem.HostKey;
                    hostAuthCredentials.HostProfileUsernameEntered = codecHostItem.HostOSUser;
                    hostAuthCredentials.HostProfilePasswordEntered = codecHostItem.HostOSPass;
                    isProceedAuthCheck = true;
                }

                if (isProceedAuthCheck)
                {
                    string broadCastConnectProgressMsg = ((int)ProgressStatus.AuthenticationStepCompleted).ToString() + "|" + codecHostItem.MachineID;
                    OnPipeMessageReceivedFromPerfViewer(broadCastConnectProgressMsg);
                    SendMessageToPerformanceHost(codecHostItem, hostAuthCredentials);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ConnectToPerformanceHost : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Serialises and broadcasts the connection message. For a first connection, a successful
        /// send starts a 30000 ms timer for the host's reply, and a failed send switches to the
        /// classic viewer. For a reconnection (reconnectionDetails not null), neither happens and
        /// only a log line is written.
        /// </summary>
        public void SendMessageToPerformanceHost(RemoteHostModel codecHostItem, AuthenticationCredentials hostAuthCredentials, PerformanceReconnection reconnectionDetails = null)
        {
            string broadCastMsg = GetPerformanceViewerBroadcastMsg(codecHostItem, hostAuthCredentials, reconnectionDetails);
            bool isMsgTosent = SendBroadCastMessage(broadCastMsg);
            Log.WriteLogFile($"Performance Viewer MsgTo Sent {isMsgTosent} : {codecHostItem.MachineID}");
            if (reconnectionDetails == null)
            {
                if (isMsgTosent)
                {
                    StartConnectionTimer(ResponseFromHostMessageTo.PerformanceConnection, codecHostItem.MachineID, 30000);
                }
                else
                {
                    Log.WriteLogFile("Performance Viewer MsgTo not sent, so switching to classic connection");
                    // The switch runs on its own STA thread because SwitchFromPerformanceToClassic
                    // can sleep for about 22 seconds while polling the host lists, and its viewer
                    // launch is marshalled back to the dispatcher.
                    Thread switchLoginThread = new Thread(() =>
                    {
                        SwitchFromPerformanceToClassic(codecHostItem.MachineID, RemotePCPerfSwitchCmd.LaunchClassicCoreViewer);
                    });
                    switchLoginThread.SetApartmentState(ApartmentState.STA);
                    switchLoginThread.Start();
                }
            }
            else
            {
                Log.WriteLogFile("Reconnection to Performance Host, not starting connection timer");
            }
        }

        /// <summary>
        /// Wraps the query-string details in a MESSAGE_TO envelope addressed to the host's
        /// converted machine ID and user topic, then serialises it with Json.NET.
        /// </summary>
        private string GetPerformanceViewerBroadcastMsg(RemoteHostModel codecHostItem, AuthenticationCredentials hostAuthCredentials, PerformanceReconnection reconnectionDetails)
        {
            PerformanceViewerMsgToMessageDetailsClass connectionMsgDetails = GetPerformanceViewerConnectionMessageDetails(codecHostItem, hostAuthCredentials, reconnectionDetails);
            AppendLoginUserData(ref connectionMsgDetails, codecHostItem.UserName);
            PerformanceViewerMsgToClass perfViewerBroadCastMsg = new PerformanceViewerMsgToClass()
            {
                message_type = "MESSAGE_TO",
                message_details = connectionMsgDetails,
                to_machine_id = MachineIDToPerformanceHost(codecHostItem.MachineID, VersionCheckForPerformanceHostDeepIntegration(codecHostItem)),
                to_username = codecHostItem.UserName
            };
            return JsonConvert.SerializeObject(perfViewerBroadCastMsg);
        }

        /// <summary>
        /// Adds the logged-in viewer's name and topic ID from the "AT" section only when that topic
        /// is non-blank and differs from the host's user topic. Otherwise the viewer fields are
        /// left as they are.
        /// </summary>
        private void AppendLoginUserData(ref PerformanceViewerMsgToMessageDetailsClass msgData, string hostUserTopic)
        {
            string loginUsername = GetLoggedInUserName();
            string loginTopicId = ConfigurationIniFile.GetInstance.Read(loginUsername, "AT");
            if (!string.IsNullOrWhiteSpace(loginTopicId) && (hostUserTopic != loginTopicId))
            {
                msgData.viewer_username = loginUsername;
                msgData.viewer_topicid = loginTopicId;
            }
        }

        /// <summary>
        /// Collects every field of the startHost request. Fields left empty here are dropped later
        /// by ConvertToPerformanceQueryString, so for a non-enterprise plan the three permission
        /// flags are not sent at all.
        /// </summary>
        private PerformanceViewerMsgToMessageDetailsClass GetPerformanceViewerConnectionMessageDetails(RemoteHostModel codecHostItem, AuthenticationCredentials hostAuthCredentials, PerformanceReconnection reconnectionDetails)
        {
            string resource = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string registeredEmailId = GetLoggedInUserName();
            string machineIp = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
            string userName = ConfigurationIniFile.GetInstance.Read(registeredEmailId, "AT");
            string viewerName = Environment.MachineName;
            string viewerFirstName = GetLoggedInFirstName();

            // #3 : Remote Permission setting for Print
            string enableAuth = String.Empty;
            string enableFT = String.Empty;
            string enableRemotePrint = String.Empty;
            string planDesc = ConfigurationIniFile.GetInstance.Read("plan_desc", registeredEmailId);
            // For an enterprise plan, the flags start as auth "0", FT "1" and print "1". AWL set
            // to "1" turns auth on. For a sub user, an explicit "0" in FTAllowed or remote_print
            // turns that feature off. Any other value keeps it on.
            if (!string.IsNullOrEmpty(planDesc) && (planDesc.ToLower() == "enterprise"))
            {
                enableAuth = "0"; enableFT = "1"; enableRemotePrint = "1";
                if (ConfigurationIniFile.GetInstance.Read(registeredEmailId, "AWL") == "1")
                {
                    enableAuth = "1";
                }

                string userTypeInfo = GetUserTypeInfoForPerformance();
                if (!string.IsNullOrEmpty(userTypeInfo) && (userTypeInfo.ToLower() == "sub user"))
                {
                    if (ConfigurationIniFile.GetInstance.Read("FTAllowed", registeredEmailId) == "0")
                    {
                        enableFT = "0";
                    }
                    if (ConfigurationIniFile.GetInstance.Read("remote_print", registeredEmailId) == "0")
                    {
                        enableRemotePrint = "0";
                    }
                }
            }

            // #4 : Remote Permission setting for Authentication
            string personalKey = String.Empty;
            string userNameWin = String.Empty;
            string password = String.Empty;
            // Each credential is encrypted only when entered. The personal key is encrypted with
            // both AESEncrypted and AESEncryptedV2Key, and GetPerformanceV2PersonalKey picks which
            // form is sent.
            if (hostAuthCredentials != null)
            {
                if (!string.IsNullOrEmpty(hostAuthCredentials.HostPersonalKeyEntered))
                {
                    string cryptedPk1 = CredentialManager.Instance.AESEncrypted(hostAuthCredentials.HostPersonalKeyEntered);
                    string cryptedPk2 = CredentialManager.Instance.AESEncryptedV2Key(hostAuthCredentials.HostPersonalKeyEntered);
                    personalKey = GetPerformanceV2PersonalKey(codecHostItem, cryptedPk1, cryptedPk2);
                }
                if (!string.IsNullOrEmpty(hostAuthCredentials.HostProfileUsernameEntered))
                {
                    userNameWin = CredentialManager.Instance.AESEncrypted(hostAuthCredentials.HostProfileUsernameEntered);
                }
                if (!string.IsNullOrEmpty(hostAuthCredentials.HostProfilePasswordEntered))
                {
                    password = CredentialManager.Instance.AESEncrypted(hostAuthCredentials.HostProfilePasswordEntered);
                }
            }

            // #5 : Ignore Allow Screen for FT / RPrint
            string ignoreAllowScreen = string.Empty;  
            // Outside a link process, allowDeny becomes "0" only when both IsAllowedUser and
            // FTConnect are "1" for this machine. IsAllowedUser is then cleared, and FTConnect is
            // cleared on every pass, so the skip applies to one connection at most.
            if (!WebLauncher.IsLinkProcess)
            {
                if ((ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("IsAllowedUser", codecHostItem.MachineID) == "1") &&
                    (ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTConnect", codecHostItem.MachineID) == "1"))
                {
                    ignoreAllowScreen = "0";
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("IsAllowedUser", string.Empty, codecHostItem.MachineID);
                    Log.WriteLogFile("Since user is allowed through FT/CMD, so ignoring allow popup displaying at host side");
                }
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTConnect", "", codecHostItem.MachineID);
            }

            // #6 : MessageTo for Scheduler
            string lut = string.Empty;
            string lst = string.Empty;
            // lut and lst stay empty for non-scheduler hosts and are then omitted from the query
            // string.
            if (codecHostItem.IsSchedulerItem)
            {
                SchedulerListOperations.GetInstance.GetSchedulerDetailsForCodecMsgTo(codecHostItem, ref lut, ref lst);
            }

            // #7 : Reconnection Related
            string isReconnection = string.Empty;
            string sessionKey = string.Empty;
            string connectionId = string.Empty;
            string vproxy = string.Empty;
            // A reconnection reuses the session key, connection ID and best proxy it was given. A
            // first connection gets a fresh time-based connection ID instead.
            if (reconnectionDetails != null)
            {
                isReconnection = "1";
                sessionKey = reconnectionDetails.sessionKey;
                connectionId = reconnectionDetails.connectionId;
                vproxy = reconnectionDetails.bestProxy;
            }
            else
            {
                connectionId = GetPerformanceViewerConnectionId();
            }
            // A stored proxy index is sent as-is, and a missing or blank one is sent as "0".
            // Example: nothing stored for this machine gives proxyIndex=0 in the query string.
            string proxyIndex = ConfigurationIniFile.GetInstance.Read("ProxyIndex", codecHostItem.MachineID);
            if (string.IsNullOrWhiteSpace(proxyIndex))
            {
                proxyIndex = "0";
            }
            Log.WriteLogFile("###Best Proxy - host connection : [" + codecHostItem.HostName +"] host Macid [" + codecHostItem.MachineID + "] best Proxy number [" + proxyIndex + "]");

            // machineId takes the form "PH_<host machine ID>_PV_<viewer ID>". For a host "abc" and
            // viewer ID "7", that is "PH_abc_PV_7", the same form the codecViewerExit case
            // rebuilds. fileTransferAuth is sent as "False" on every call.
            PerformanceViewerMsgToMessageDetails performanceDetails = new PerformanceViewerMsgToMessageDetails()
            {
                machineId = "PH_" + codecHostItem.MachineID + "_PV_" + resource,
                userName = userName,
                viewerVersion = GetCodecEngineAssemblyVersion(),
                remoteOS = ConvertHostOSToRemoteOS(1), // Win OS
                viewerIp = machineIp,
                hostName = codecHostItem.HostName,
                viewerName = viewerName,
                registeredEmailId = registeredEmailId,
                fileTransferAuth = "False",
                enableAuth = enableAuth,
                personalKey = personalKey,
                userNameWin = userNameWin,
                password = password,
                enableFT = enableFT,
                enableRemotePrint = enableRemotePrint,
                allowDeny = ignoreAllowScreen,  // ib some cases, we have to skip allow screen, so passing false
                lut = lut,                      // lut - last updated time in milliseconds
                lst = lst,                      // lst - last sent time in milliseconds
                connectionId = connectionId,    // sample ID
                isReconnection = isReconnection,// used whenevr there is a auto re-connection
                sessionKey = sessionKey,        // used whenver there is a auto re-connection
                proxyIndex = proxyIndex,         // used to specify the port number
                vproxy = vproxy,       // used in the auto re-connection due to vertical switch of host
                firstName = viewerFirstName
            };
            string messageStr = ConvertToPerformanceQueryString(performanceDetails);
            PerformanceViewerMsgToMessageDetailsClass connectionMsgDetails = new PerformanceViewerMsgToMessageDetailsClass()
            {
                msg = messageStr
            };
            return connectionMsgDetails;
        }

        /// <summary>
        /// Maps the numeric OS codes handled in the switch to CodecConstants values and returns the
        /// number as a string. Any other code maps to OSUNSUPPORTED. Within this file it is only
        /// called with 1.
        /// </summary>
        private string ConvertHostOSToRemoteOS(int machineOS)
        {
            int constantOS;
            switch (machineOS)
            {
                case 1:     // Win
                    constantOS = (int)CodecConstants.OSWIN;
                    break;
                case 2:     // MAC
                    constantOS = (int)CodecConstants.OSMAC;
                    break;
                case 5:     // Linux
                    constantOS = (int)CodecConstants.OSLINUX;
                    break;
                case 4:     // iOS
                    constantOS = (int)CodecConstants.OSIOS;
                    break;
                case 7:     // Android
                    constantOS = (int)CodecConstants.OSANDROID;
                    break;
                case 6:     // Chrome
                    constantOS = (int)CodecConstants.OSCHROMEBOOK;
                    break;
                default:
                    constantOS = (int)CodecConstants.OSUNSUPPORTED;
                    break;
            }
            return constantOS.ToString();
        }

        /// <summary>
        /// Chooses which encrypted personal key to send. A blank Flag10 counts as latest. A Windows
        /// host with Flag10 set is tested with IsLatestRemoteVersion. Any other OS with Flag10 set
        /// counts as not latest. The V2 form is returned only when the host counts as latest and
        /// the V2 value is non-blank; otherwise the first form is returned.
        /// </summary>
        private string GetPerformanceV2PersonalKey(RemoteHostModel codecHostItem, string personalKeyEncrypted, string personalKeyEncryptedV2)
        {
            string hostVersion = codecHostItem.Flag10;
            bool isLatestOSOrHost = false;
            if (string.IsNullOrWhiteSpace(hostVersion))
            {
                isLatestOSOrHost = true;
            }
            else if (codecHostItem.HostOS == (int)ConnectHostOS.Windows)
            {
                isLatestOSOrHost = CredentialManager.Instance.IsLatestRemoteVersion(new VersionInfo(hostVersion));
            }
            if (isLatestOSOrHost && !string.IsNullOrWhiteSpace(personalKeyEncryptedV2))
            {
                return personalKeyEncryptedV2;
            }
            else
            {
                return personalKeyEncrypted;
            }
        }

        /// <summary>
        /// Produces a 15-digit UTC timestamp string, from two-digit year down to milliseconds. Two
        /// calls within the same millisecond give the same ID.
        /// </summary>
        private string GetPerformanceViewerConnectionId()
        {
            return DateTimeOffset.UtcNow.ToString("yyMMddHHmmssfff");
        }

        /// <summary>
        /// Builds "startHost?name=value&amp;..." from every public property of the details object,
        /// in the order reflection returns them. Null or whitespace values are skipped. viewerName
        /// is wrapped in double quotes, and values are appended as-is.
        /// </summary>
        private string ConvertToPerformanceQueryString(PerformanceViewerMsgToMessageDetails msgDetails)
        {
            PropertyInfo[] properties = typeof(PerformanceViewerMsgToMessageDetails).GetProperties();
            StringBuilder sb = new StringBuilder("startHost?");
            foreach (var property in properties)
            {
                string propertyName = property.Name;
                object value = property.GetValue(msgDetails);
                if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    if (propertyName == "viewerName")
                    {
                        sb.AppendFormat("{0}=\"{1}\"&", property.Name, value.ToString());
                    }
                    else
                    {
                        sb.AppendFormat("{0}={1}&", property.Name, value.ToString());
                    }   
                }
            }
            // The prefix keeps the length above zero, so the last character is always removed.
            // Normally that is the trailing '&'. If every property is blank, it is the '?',
            // leaving just "startHost".
            if (sb.Length > 0)
            {
                sb.Length--;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Entry point for messages from the performance host. It deserialises the JSON envelope,
        /// splits msg into a command word and its parameters (converted to JSON), and dispatches on
        /// the command. Commands not listed fall through the switch with no effect, and every
        /// exception is logged and swallowed.
        /// </summary>
        private void MessageReceivedFromCodecHost(string broadCastMsg)
        {
            try
            {
                Log.WriteLogFile("Performance Viewer MsgTo Received " + broadCastMsg);
                PerformanceHostWebsocketJson phDetailsJsonObj = JsonConvert.DeserializeObject<PerformanceHostWebsocketJson>(broadCastMsg);
                if (phDetailsJsonObj != null)
                {
                    string phMsg = phDetailsJsonObj.msg;
                    if (!string.IsNullOrEmpty(phMsg))
                    {
                        string firstParaInData = GetFirstParameter(phMsg);
                        // If msg has no '?', IndexOf returns -1 and Substring(0) keeps the whole
                        // string. Example: "startViewer?proxyIndex=2&enableFT=1" gives the command
                        // "startViewer" and parameters "proxyIndex=2&enableFT=1".
                        phMsg = phMsg.Substring(phMsg.IndexOf('?') + 1);
                        string phDetails = GetPerformanceViewerStringToJson(phMsg);
                        switch (firstParaInData)
                        {
                            // These three commands are recognised but deliberately handled as
                            // no-ops.
                            case "ftuLogOffResponse":
                            case "ftuPolicyResponse":
                            case "hostNotReadyChat":
                                break;
                            case "startViewer":
                                StopPerformanceHostConnectionTimer(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id));
                                ParsePerformanceHostAuthenticationSuccess(phDetailsJsonObj, phDetails);
                                break;
                            case "hostNotReady":
                                HandleCodecHostFailedCase(phDetailsJsonObj, ConnectionProgressStatus.HostNotReady);
                                break;
                            case "startChatClient":
                                ParsePerformanceHostStartChatDetails(phDetailsJsonObj, phDetails);
                                break;
                            case "authenticateHostResponse":
                                string machineIdAuthFail = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                                // The error code and description are recorded only when a timing
                                // entry exists for the host. The timer is stopped in either case
                                // before the failure is parsed.
                                if (_performanceConnectionTimeInfo.TryGetValue(machineIdAuthFail, out PerformanceConnectionTimeInfo perfInfo))
                                {
                                    perfInfo.ErrorCode = (int)PerformanceErrorCodes.WRONGPERSONALKEYANDCONNECTED;
                                    perfInfo.ErrorDescription = "Wrong Personal key and connected";
                                }
                                StopPerformanceHostConnectionTimer(machineIdAuthFail);
                                ParsePerformanceHostAuthenticationFailed(phDetailsJsonObj, phDetails);
                                break;
                            case "brokerNotReady":
                                HandleCodecHostFailedCase(phDetailsJsonObj, ConnectionProgressStatus.BrokerNotReady);
                                break;
                            case "codecViewerExit":
                                string machineIdViewerExit = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                                string viewerId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                                // Rebuilds the same "PH_<host>_PV_<viewer ID>" string that was
                                // sent as machineId, so exit events can be matched to this
                                // viewer's connection.
                                string previousViewerId = "PH_" + machineIdViewerExit + "_PV_" + viewerId;
                                TriggerCodecProcessExitEvents(machineIdViewerExit, previousViewerId);
                                UpdateCodecConnectionClosed(machineIdViewerExit);
                                break;
                            case "requestPermissionNeeded":
                                string machineIdPermNeed = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                                // A host that asks for permission still counts as authenticated,
                                // so credentials are saved here as well as on startViewer. The
                                // saved-status check in UpdateCodecHostAuthenticationSuccess keeps
                                // that save to once per host.
                                if (_performanceConnectionTimeInfo.TryGetValue(machineIdPermNeed, out PerformanceConnectionTimeInfo perfPermNeedInfo))
                                {
                                    perfPermNeedInfo.ErrorCode = (int)PerformanceErrorCodes.ALLOWDENYENABLEDANDCONNECTED;
                                    perfPermNeedInfo.ErrorDescription = "Allow-Deny enabled and connected";
                                }
                                StopPerformanceHostConnectionTimer(machineIdPermNeed);
                                UpdateCodecHostAuthenticationSuccess(machineIdPermNeed);
                                ParsePerformanceHostRequestPermissionNeeded(phDetailsJsonObj, phDetails);
                                break;
                            case "passSessionId":
                                ParsePerformanceHostSessionDetails(phDetailsJsonObj, phDetails);
                                break;
                            case "invalidToken":
                                HandleCodecHostFailedCase(phDetailsJsonObj, ConnectionProgressStatus.CodecInvalidTokenErrorSwitchToRegular);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MessageReceivedFromCodecHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the text before the first '?', the whole string if there is none, or an empty
        /// string for null or empty input. String.Split returns at least one element, so the length
        /// check passes for any non-empty input.
        /// </summary>
        private string GetFirstParameter(string urlString)
        {
            if (!string.IsNullOrEmpty(urlString))
            {
                string[] strArray = urlString.Split('?');
                if (strArray.Length > 0)
                {
                    return strArray[0];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns "a=1&amp;b=x=y" into an indented JSON object {"a":"1","b":"x=y"}. Only the first
        /// '=' splits a pair, a pair with no '=' gets an empty value, and a repeated key keeps its
        /// last value. An empty input produces a single entry with an empty key and value.
        /// </summary>
        private string GetPerformanceViewerStringToJson(string queryString)
        {
            var dict = new Dictionary<string, string>();
            foreach (string pair in queryString.Split('&'))
            {
                string[] split = pair.Split(new[] { '=' }, 2);
                dict[split[0]] = split.Length > 1 ? split[1] : string.Empty;
            }
            return JsonConvert.SerializeObject(dict, Formatting.Indented);
        }

        /// <summary>
        /// Handles startViewer. It marks the connection authenticated, saves credentials, stores
        /// the proxy index the host chose (or "0" when blank), starts the named-pipe thread, and
        /// launches the codec engine with arguments built from the host's reply. The pipe thread is
        /// started before the engine process is launched.
        /// </summary>
        private void ParsePerformanceHostAuthenticationSuccess(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            string machineId = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.AuthenticationSuccess, machineId);

            // authentication success
            UpdateCodecHostAuthenticationSuccess(machineId);            

            // save proxy index
            PerformanceHostDetails phDetailsObj = JsonConvert.DeserializeObject<PerformanceHostDetails>(json);
            if (phDetailsObj != null)
            {
                if (!string.IsNullOrWhiteSpace(phDetailsObj.proxyIndex))
                {
                    ConfigurationIniFile.GetInstance.Write("ProxyIndex", phDetailsObj.proxyIndex, machineId);
                    Log.WriteLogFile("###Best Proxy - Index received from Host : " + phDetailsObj.proxyIndex);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("ProxyIndex", "0", machineId);
                }
            }

            RemoteHostModel codecHostItem = GetCodecHostItemFromData(phDetailsJsonObj);
            if (codecHostItem != null)
            {
                string resource = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                CloseCodeEnginePipeIfExists(codecHostItem.MachineID);
                // Colons are stripped from the pipe name. For example, machine ID "a:b" with
                // viewer ID "7" becomes "RPCPH_ab_PV_7".
                string pipeName = "RPCPH_" + codecHostItem.MachineID + "_PV_" + resource;
                pipeName = pipeName.Replace(":", string.Empty);
                Thread pipeConnectionThread = new Thread(() =>
                {
                    StartPipeConnectionWithCodecEngine(pipeName, codecHostItem.MachineID);
                });
                pipeConnectionThread.SetApartmentState(ApartmentState.STA);
                pipeConnectionThread.Start();

                // Start codec engine process
                PerformanceConnectionCommandLineArgs codecEngineCmdLineData = GetPerformanceConnectionCommandLineArgs(phDetailsObj, codecHostItem);
                string cmdLine = ConstructCommandLineForCodecEngine(codecEngineCmdLineData);
                Log.WriteLogFile("Performance Viewer CodecEngine Command Line Args : " + cmdLine);
                // The executable path is wrapped in double quotes so that a folder path containing
                // spaces stays one argument. ".exe" is appended to the name that the product
                // mapping returns.
                ProcessStartInfo procInfo = new ProcessStartInfo(@"""" + Path.Combine(GetPerformanceRpcAppDir(), SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine)) + ".exe" + @"""", cmdLine);
                Process codecEngineProcess = Process.Start(procInfo);
                Log.WriteLogFile("Performance Viewer : CodecEngine Launched with pid : " + codecEngineProcess.Id);

                // making proxy index key as zero, as whenever codec engine gets launched the active proxy will be working fine as host has passed the proxy index  information
                ConfigurationIniFile.GetInstance.Write("ProxyIndex", "0", codecHostItem.MachineID);
                Log.WriteLogFile("###Bestproxy - making index zero : CodecEngine Launched with pid : " + codecEngineProcess.Id);

                int codecEngineProcessID = codecEngineProcess.Id;
                // EnableRaisingEvents must be true before Process raises Exited, so without it
                // CodecEngineProcess_Exited would never run.
                codecEngineProcess.EnableRaisingEvents = true;
                codecEngineProcess.Exited += CodecEngineProcess_Exited;
                PopulateFlag12Values(codecHostItem);
                // The process object, its ID, the URL from the command-line data, and the policy
                // ID and FT flag from the host's reply are stored on the connection record for
                // this machine.
                UpdateCodeEngineConnectionDetailsOnSuccess(codecHostItem.MachineID, codecEngineProcessID, codecEngineCmdLineData.url, codecEngineProcess, phDetailsObj.policyUniqueId, phDetailsObj.enableFT, codecHostItem.HostName);
            }
        }

        /// <summary>
        /// Persists the credentials entered for this host once per connection record. The record is
        /// marked saved before the work starts, so a second success message (startViewer after
        /// requestPermissionNeeded) returns early. Nothing is written when all three credentials
        /// are empty.
        /// </summary>
        private void UpdateCodecHostAuthenticationSuccess(string hostMachineID)
        {
            if (GetCodeEngineCredentialsSavedStatus(hostMachineID))
            {
                Log.WriteLogFile("Performance Viewer : Authenication Credentials Saved Previously so ignore");
                return;
            }

            UpdateCodeEngineCredentialsSavedStatus(hostMachineID);
            AuthenticationCredentials hostAuthCredentials = GetCodeEngineAuthDeatils(hostMachineID);
            if (hostAuthCredentials != null)
            {
                if (!string.IsNullOrEmpty(hostAuthCredentials.HostPersonalKeyEntered) ||
                    !string.IsNullOrEmpty(hostAuthCredentials.HostProfileUsernameEntered) ||
                    !string.IsNullOrEmpty(hostAuthCredentials.HostProfilePasswordEntered))
                {
                    // save to persisted json file
                    PerformanceViewerSessionSettingsDetails perfHostSettings = new PerformanceViewerSessionSettingsDetails();
                    PerformanceViewerAuthenticationDetails perfHostAuthDetails = new PerformanceViewerAuthenticationDetails();
                    perfHostSettings.authentication = perfHostAuthDetails;
                    perfHostSettings.machineID = MachineIDFromPerformanceHost(hostMachineID);
                    // When the credentials are not remembered, the settings are still written, but
                    // remember keeps its default and no credential fields are set.
                    if (hostAuthCredentials.IsHostAuthenticationRemembered)
                    {
                        perfHostSettings.authentication.remember = true;
                        if (!string.IsNullOrEmpty(hostAuthCredentials.HostPersonalKeyEntered))
                        {
                            perfHostSettings.authentication.personalKey = hostAuthCredentials.HostPersonalKeyEntered;
                        }
                        if (!string.IsNullOrEmpty(hostAuthCredentials.HostProfileUsernameEntered))
                        {
                            perfHostSettings.authentication.userName = hostAuthCredentials.HostProfileUsernameEntered;
                        }
                        if (!string.IsNullOrEmpty(hostAuthCredentials.HostProfilePasswordEntered))
                        {
                            perfHostSettings.authentication.password = hostAuthCredentials.HostProfilePasswordEntered;
                        }
                    }
                    PerformanceViewerJson.GetInstance.UpdateJsonSettingExistingAuthentication(perfHostSettings);

                    // update Personal Key status for Deep Integration
                    RemoteHostModel codecHostItem = GetHosItemWithMachineID(hostMachineID);
                    if (codecHostItem != null)
                    {
                        UpdatePerformanceViewerJsonCredentials(codecHostItem);
                    }

                    // The XML copy is skipped only for the RemotePC product outside a web
                    // launcher link's own process.
                    if (ProductInfo.ProductType != ProductTypeEnum.RemotePC || WebLauncher.IsLinkProcess)
                    {
                        // save to Xml file
                        if (codecHostItem != null)
                        {
                            string isPersonalKeyRemembered = hostAuthCredentials.IsHostAuthenticationRemembered ? "1" : "0";
                            string descKey = GetHostDescriptionXMLKey(codecHostItem.HostName, codecHostItem.MachineID);
                            UpdateCredentialsToXMLFile(descKey, isPersonalKeyRemembered, hostAuthCredentials.HostPersonalKeyEntered, hostAuthCredentials.HostProfileUsernameEntered, hostAuthCredentials.HostProfilePasswordEntered);
                        }
                    }

                    // update personal key popup ik
                    HostAuthentication hostAuthComputerObj = GetHostAuthenticationComputerObjFromDic(MachineIDFromPerformanceHost(hostMachineID), ConnectionType.RemoteConnection);
                    if (hostAuthComputerObj != null)
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                        {
                            hostAuthComputerObj.AuthenticationSuccess();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Converts the sender's from_machine_id to a local machine ID and returns the matching
        /// host item, or whatever the lookup returns when no host matches.
        /// </summary>
        private RemoteHostModel GetCodecHostItemFromData(PerformanceHostWebsocketJson phDetailsJsonObj)
        {
            string hostMachineId = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            return GetHosItemWithMachineID(hostMachineId);
        }
    }
}
