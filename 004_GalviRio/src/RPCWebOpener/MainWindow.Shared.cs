using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using PerformanceCodec;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;
using CalvaBexAppLauncher;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZaldaRio;

namespace RPCWebOpener
{
    /// <summary>
    /// The start of the launcher window and the members that its other parts share: the choice
    /// between the Performance (CodecEngine) and the classic viewer, the broker messages, the host
    /// credentials and the error popups.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static string PKUsername = string.Empty;
        public static string PKPassword = string.Empty;
        public int ViewerSideRetrySleep = 1000;
        private readonly object _lockSessionDetailsObject = new object();
        private ConcurrentDictionary<string, PrintScreen> PrintScreenPopupDic = new ConcurrentDictionary<string, PrintScreen>();
        private string WaitTimeErrorMsg = string.Empty;
        private string SchedulerUid = string.Empty;
        private string ResourceUid = string.Empty;
        private bool IsConnectToCoreViewerPipe;
        private bool isHostAuthenticationSaved;
        private WhiteBoardToolBox whiteBoardToolBox;

        public MainWindow()
        {
            InitializeComponent();
            InitializeRPCOpener(false);
        }

        /// <summary>
        /// Starts the connection that the launch arguments describe: the Performance viewer for a
        /// host that supports deep integration (unless disableCodecEngine or it was tried already),
        /// else the classic CoreViewer.
        /// </summary>
        private void InitializeRPCOpener(bool disableCodecEngine)
        {
            try
            {
                // a link whose status is not 200, or that could not be read, leaves no command line
                if (string.IsNullOrEmpty(App.strCmdLine))
                {
                    Log.WriteErrorLog("InitializeRPCOpener : no launch arguments, closing");
                    // closed once shown: the constructor runs before the StartupUri shows the window
                    Dispatcher.BeginInvoke((Action)(() => Close()));
                    return;
                }
                if (App.CmdLineArgs == null)
                {
                    // launched by exe name: the token's reply filled only the App fields
                    App.CmdLineArgs = new CommadLineArgs
                    {
                        status = "200", username = App.username, ownerTopicId = App.OwnerTopicId, macId = App.MachineId,
                        hostDesc = App.HostDescription, brokerServer = App.BrokerServer, host_os = App.HostOSType,
                        hostVersion = Base64Encode(App.HostVersion), hostOSVersion = Base64Encode(App.HostOSVersionDetail),
                        viewerAccessToken = App.ViewerToken, sys_auth = App.IsWinAuthSet, show_key_prompt = App.IsHostKeySet,
                        sessionIdleTimeout = App._InactivityTimeOut, flag5 = App._Flag5, flag9 = App._Flag9, webLoginUser = App.WebLoggedinUser
                    };
                }
                // a scheduler host's link carries its resource and scheduler ids (Base64)
                ResourceUid = string.IsNullOrEmpty(App.CmdLineArgs.ruid) ? string.Empty : Base64Decode(App.CmdLineArgs.ruid);
                SchedulerUid = string.IsNullOrEmpty(App.CmdLineArgs.suid) ? string.Empty : Base64Decode(App.CmdLineArgs.suid);
                if (!string.IsNullOrEmpty(ResourceUid) && !string.IsNullOrEmpty(SchedulerUid))
                    ResourceSchedulerGroupItem = new ResourceSchedulerGroup { resource_unique_id = ResourceUid, scheduler_unique_id = SchedulerUid };
                objHostDetails = new HostDetailsMessage
                {
                    username = App.username,
                    macId = Base64Decode(App.MachineId),
                    hostDesc = App.HostDescription,
                    brokerServer = Base64Decode(App.BrokerServer),
                    hostVersion = App.HostVersion,
                    host_os = App.HostOSType,
                    proxy = string.Join(",", new[] { App.FirstBestproxy, App.Secondbestproxy, App.Thirdbestproxy, App.Fourthbestproxy, App.Fifthbestproxy }.Where(p => !string.IsNullOrEmpty(p)).Select(p => p + ":443")),
                    viewerAccessToken = App.ViewerToken,
                    webLoginUser = App.WebLoggedinUser
                };
                IsConnectToCoreViewerPipe = CheckForConnectToCoreViewerPipe();
                if (!disableCodecEngine && IsConnectToCoreViewerPipe && !App.bLaunchPerformanceViewer)
                {
                    CreatePerformanceViewerSettingsJsonFile();
                    SyncJsonAndXmlCredentials();
                    InitializePerformanceViewer();
                    return;
                }
                Thread workThread = new Thread(WorkThreadFunction);
                workThread.SetApartmentState(ApartmentState.STA);
                workThread.Start();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ InitializeRPCOpener : " + ex.ToString());
            }
        }

        #region Broker messages

        /// <summary>
        /// Handles a broker message from the Performance host ("command?key=value&amp;...").
        /// </summary>
        private void MessageRecievedFromWebSocket(string broadCastMsg)
        {
            try
            {
                Log.WriteErrorLog("Performance Viewer MsgTo Received " + broadCastMsg);
                PerformanceHostWebsocketJson phDetailsJsonObj = JsonConvert.DeserializeObject<PerformanceHostWebsocketJson>(broadCastMsg);
                if (phDetailsJsonObj == null || string.IsNullOrEmpty(phDetailsJsonObj.msg))
                    return;
                string phMsg = phDetailsJsonObj.msg;
                string command = GetFirstParameter(phMsg);
                string json = GetPerformanceViewerStringToJson(phMsg.Substring(phMsg.IndexOf('?') + 1));
                switch (command)
                {
                    case CodecCommands.START_VIEWER:
                        CodecEngineResponseWaitTimer?.Stop();
                        CreateCodecEngineWaitResponseTimer();
                        SaveHostAuthenticationOnSuccess();
                        // the proxy the host chose; GetPerformanceConnectionCommandLineArgs hands it to the CodecEngine
                        string proxyIndex = (string)JObject.Parse(json)["proxyIndex"];
                        new IniFile("RPCSettings.ini").Write("ProxyIndex", string.IsNullOrWhiteSpace(proxyIndex) ? "0" : proxyIndex, objHostDetails.macId);
                        StartCodecEngineViewer(phDetailsJsonObj, json);
                        break;
                    case CodecCommands.PASS_LOG_SESSION_ID:
                        string sessionId = (string)JObject.Parse(json)["sessionId"];
                        if (!string.IsNullOrEmpty(sessionId))
                        {
                            new IniFile("RPCSettings.ini").Write("FTSessionID", sessionId, MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id));
                            SendPipeDataToCodecEngine(RemotePCPerformanceGeneralCommands.SessionId, sessionId, phDetailsJsonObj.from_machine_id, phDetailsJsonObj.from_username);
                        }
                        break;
                    case CodecCommands.START_CHAT_CLIENT:
                        ParsePerformanceHostStartChatDetails(phDetailsJsonObj, json);
                        break;
                    case CodecCommands.AUTHENTICATE_HOST_RESPONSE:
                        CodecEngineResponseWaitTimer?.Stop();
                        ParsePerformanceHostAuthenticationFailed(phDetailsJsonObj, json);
                        break;
                    case CodecCommands.REQUEST_PERMISSION_NEEDED:
                        CodecEngineResponseWaitTimer?.Stop();
                        SaveHostAuthenticationOnSuccess();
                        ParsePerformanceHostRequestPermissionNeeded(json);
                        break;
                    case CodecCommands.HOST_NOT_READY:
                    case CodecCommands.BROKER_NOT_READY:
                    case CodecCommands.INVALID_TOKEN:
                        // the Performance host can't take the session: fall back to classic
                        StopCodecEnginePipeConnectionAndRemoveFromList();
                        CodecEngineResponseWaitTimer?.Stop();
                        CodecEngineResponseWaitTimer = null;
                        Dispatcher.Invoke(() => InitializeRPCOpener(disableCodecEngine: true));
                        break;
                    case CodecCommands.CODEC_VIEWER_EXIT:
                        CloseLauncherOnViewerClose();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ MessageRecievedFromWebSocket : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends on the broker connection, or opens it with the message when it is not up.
        /// </summary>
        private void BroadCastMessageToWebSocketClient(string broadCastMsg, bool exitIfCreationFailed)
        {
            try
            {
                if (objRPCWebSocketClientCodec != null && objRPCWebSocketClientCodec.isConnected)
                {
                    objRPCWebSocketClientCodec.SendData(broadCastMsg);
                    Log.WriteErrorLog("BroadCastMsg sent successfully =" + broadCastMsg);
                }
                else
                {
                    Thread webSocketThread = new Thread(() => CreateWebSocket(broadCastMsg, exitIfCreationFailed));
                    webSocketThread.SetApartmentState(ApartmentState.STA);
                    webSocketThread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ BroadCastMessageToWebSocketClient : " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks the Performance host to start a session ("startHost?..."), with the credentials
        /// entered, or to resume one when reconnectionDetails is given.
        /// </summary>
        private void BroadCastMessageToPerformanceHost(PerformanceReconnection reconnectionDetails, string proxyIndex)
        {
            try
            {
                string personalKey = string.Empty, userNameWin = string.Empty, password = string.Empty;
                if (hostAuthenticationCredentials != null)
                {
                    if (!string.IsNullOrEmpty(hostAuthenticationCredentials.HostPersonalKeyEntered))
                        personalKey = PerformanceV2.Instance.encryptV2(hostAuthenticationCredentials.HostPersonalKeyEntered);
                    if (!string.IsNullOrEmpty(hostAuthenticationCredentials.HostProfileUsernameEntered))
                        userNameWin = PerformanceCodecJson.Instance.AESEncrypted(hostAuthenticationCredentials.HostProfileUsernameEntered);
                    if (!string.IsNullOrEmpty(hostAuthenticationCredentials.HostProfilePasswordEntered))
                        password = PerformanceCodecJson.Instance.AESEncrypted(hostAuthenticationCredentials.HostProfilePasswordEntered);
                }
                var query = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("machineId", "PH_" + objHostDetails.macId + "_PV_" + GetMACAddress()),
                    new KeyValuePair<string, string>("userName", objHostDetails.username),
                    new KeyValuePair<string, string>("viewerVersion", GetCodecEngineAssemblyVersion()),
                    new KeyValuePair<string, string>("remoteOS", ConvertHostOSToremoteOS(Windows.ToString())),
                    new KeyValuePair<string, string>("hostName", objHostDetails.hostDesc),
                    new KeyValuePair<string, string>("viewerName", "\"" + Environment.MachineName + "\""),
                    new KeyValuePair<string, string>("registeredEmailId", objHostDetails.webLoginUser),
                    new KeyValuePair<string, string>("fileTransferAuth", "False"),
                    new KeyValuePair<string, string>("personalKey", personalKey),
                    new KeyValuePair<string, string>("userNameWin", userNameWin),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("enableFT", App.FTAllowed ? "1" : "0"),
                    new KeyValuePair<string, string>("connectionId", reconnectionDetails != null ? reconnectionDetails.connectionId : GetPerformanceViewerConnectionId()),
                    new KeyValuePair<string, string>("isReconnection", reconnectionDetails != null ? "1" : ""),
                    new KeyValuePair<string, string>("sessionKey", reconnectionDetails?.sessionKey),
                    new KeyValuePair<string, string>("proxyIndex", string.IsNullOrWhiteSpace(proxyIndex) ? "0" : proxyIndex),
                    new KeyValuePair<string, string>("vproxy", reconnectionDetails?.bestProxy),
                    new KeyValuePair<string, string>("firstName", App.IsFirstName),
                };
                PerformanceHostMsgTo msgTo = new PerformanceHostMsgTo
                {
                    message_type = "MESSAGE_TO",
                    message_details = new PerformanceHostMessageDetails
                    {
                        msg = CodecCommands.START_HOST + "?" + string.Join("&", query.Where(q => !string.IsNullOrWhiteSpace(q.Value)).Select(q => q.Key + "=" + q.Value)),
                        viewer_username = objHostDetails.webLoginUser,
                        viewer_topicid = objHostDetails.username
                    },
                    to_machine_id = MachineIDToPerformanceHost(objHostDetails.macId),
                    to_username = GetProxyTopic()
                };
                CreateCodecEngineWaitResponseTimer();
                BroadCastMessageToWebSocketClient(JsonConvert.SerializeObject(msgTo), true);
                Log.WriteErrorLog("Performance Viewer startHost MsgTo Sent");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ BroadCastMessageToPerformanceHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// The host's reply to a login state request: when it is logged in, the operation starts,
        /// else its error popup is shown.
        /// </summary>
        private void CheckLoggedInStateToPerformanceHost(string hostLoggedStateData)
        {
            try
            {
                JObject reply = JObject.Parse(hostLoggedStateData);
                string state = (string)reply["state"] ?? string.Empty;
                string operation = (string)reply["operation"] ?? string.Empty;
                bool isLoggedIn = state == PredefinedElements.RPC_HOST_STATE_LOGGEDIN;
                Log.WriteErrorLog("Host login state " + state + " for " + operation);
                switch (operation)
                {
                    case PredefinedElements.RPC_HOST_STATE_OP_CHAT:
                        if (isLoggedIn) SendChatMessageToHostAndLaunchChat();
                        else ShowChatErrorPopup(objHostDetails.hostDesc);
                        break;
                    case PredefinedElements.RPC_HOST_STATE_OP_WHITEBOARD:
                        if (isLoggedIn) { CloseErrorPopupForWhiteBoard(); OpenWhiteBoardToolBox(); }
                        else ShowErrorPopupForWhiteBoard("Unlock the remote computer to access Whiteboard.", false);
                        break;
                    case PredefinedElements.RPC_HOST_STATE_OP_FT:
                        if (isLoggedIn) LaunchFileTransferToHost(IsDeepIntPerfConnectionSuccess);
                        else msgboxFileTransferError = ShowMessagePopup(msgboxFileTransferError, "Unlock the remote computer to access File Transfer.", false);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CheckLoggedInStateToPerformanceHost : " + ex.ToString());
            }
        }

        private string GetProxyTopic()
        {
            return !string.IsNullOrEmpty(App.ProxyTopic) ? App.ProxyTopic : Base64Encode(App.OwnerTopicId);
        }

        private string MachineIDToPerformanceHost(string machineID)
        {
            return "PH_" + machineID;
        }

        private string GetPerformanceViewerConnectionId()
        {
            return DateTimeOffset.UtcNow.ToString("yyMMddHHmmssfff");
        }

        /// <summary>
        /// Older Windows hosts answer get_logged_in_state, newer ones current_hostlogin_state. A
        /// version that could not be read (null) counts as older.
        /// </summary>
        private string GetHostStateTypeToSendHost(int hostOS, Version hostVersion)
        {
            if (hostOS == Windows && (hostVersion == null || hostVersion <= DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT))
                return PredefinedElements.RPC_WEBSOCKET_GET_HOST_LOGGED_IN_STATE;
            return PredefinedElements.RPC_WEBSOCKET_CURRENT_HOST_LOGGED_IN_STATE;
        }

        /// <summary>
        /// The link's host OS code (PredefinedElements) as the CodecEngine and the chat client number the OS.
        /// </summary>
        private string ConvertHostOSToremoteOS(string hostOS)
        {
            switch (hostOS)
            {
                case "1": return "1";   // Windows
                case "2": return "2";   // Mac
                case "6": return "3";   // Linux
                case "5": return "4";   // iOS
                case "4": return "5";   // Android
                default: return "0";    // unsupported
            }
        }

        #endregion

        #region Performance viewer

        private int GetEnableFileTransferModeValue(string policyUniqueId, bool enableFT, bool isFTEnabledForUserAccount)
        {
            if (string.IsNullOrWhiteSpace(policyUniqueId))
                return isFTEnabledForUserAccount ? 1 : 0;
            if (isFTEnabledForUserAccount)
                return enableFT ? 2 : 3;
            return enableFT ? 4 : 5;
        }

        private PerformanceConnectionCommandLineArgs GetPerformanceConnectionCommandLineArgs(PerformanceHostDeatils performanceHostDetailsObj)
        {
            IniFile rpcIni = new IniFile("RPCSettings.ini");
            int inactivityTimeout = 0;
            if (App._InactivityTimeOut != "1440") int.TryParse(App._InactivityTimeOut, out inactivityTimeout);
            bool isFileTransferEnabled = App.userComputerSettingsPerf.file_transfer != "0";
            string proxyIndex = rpcIni.Read("ProxyIndex", objHostDetails.macId);
            return new PerformanceConnectionCommandLineArgs
            {
                enableConsole = 1,
                appMode = "viewer",
                url = performanceHostDetailsObj.serverUrl,
                useSSL = performanceHostDetailsObj.useSSL ? 1 : 0,
                userName = objHostDetails.username,
                machineId = "PH_" + objHostDetails.macId + "_PV_" + GetMACAddress(),
                machineDesc = objHostDetails.hostDesc,
                token = objHostDetails.viewerAccessToken,
                enableUDP = rpcIni.Read("disable_p2p", RPC_INI_SEC_GEN) == "1" ? 0 : (performanceHostDetailsObj.enableUDP ? 1 : 0),
                enableClipboard = performanceHostDetailsObj.enableClipboard ? 1 : 0,
                enableFileTransfer = GetEnableFileTransferModeValue(performanceHostDetailsObj.policyUniqueId, performanceHostDetailsObj.enableFT, isFileTransferEnabled),
                enableRemotePrint = App.userComputerSettingsPerf.remote_print == "0" ? 0 : 1,
                tokenOwner = Base64Decode(App.OwnerTopicId),
                sessionKey = performanceHostDetailsObj.sessionKey,
                connectionId = performanceHostDetailsObj.connectionId,
                remoteVersion = performanceHostDetailsObj.hostVersion,
                viewerName = Environment.MachineName,
                hardwareStatus = PerformanceHardWareStatus,
                enableChat = performanceHostDetailsObj.enableChat ? 1 : 0,
                enableWhiteboard = performanceHostDetailsObj.enableWhiteboard ? 1 : 0,
                enableRecording = App.userComputerSettingsPerf.session_recording == "0" ? 0 : 1,
                enableBHS = performanceHostDetailsObj.enableBHS ? 1 : 0,
                enableTakeScreenshot = performanceHostDetailsObj.enableTakeScreenshot ? 1 : 0,
                enableBlockRemoteInput = performanceHostDetailsObj.enableBlockInput ? 1 : 0,
                enableRestart = App.userComputerSettingsPerf.remote_reboot == "0" ? 0 : 1,
                inactivityTimeout = inactivityTimeout,
                enableRemoteSound = performanceHostDetailsObj.enableRemoteSound ? 1 : 0,
                enableLockOnSessionEnd = performanceHostDetailsObj.lockOnSessionEnd ? 1 : 0,
                deploymentId = performanceHostDetailsObj.deploymentId,
                policyId = performanceHostDetailsObj.policyUniqueId,
                recordingPath = GetViewerRecordingPath(Base64Decode(App.username)),
                enableClassicFT = 1,
                uiProcessId = Process.GetCurrentProcess().Id,
                eventPrefix = ProductInfo.EVENTPREFIX,
                proxyIndex = string.IsNullOrWhiteSpace(proxyIndex) ? "0" : proxyIndex,
                webLauncher = "1"
            };
        }

        /// <summary>
        /// "--name=value" for each set property; the texts that may hold spaces are quoted.
        /// </summary>
        private string ConstructCommandLineForCodecEngine(PerformanceConnectionCommandLineArgs config)
        {
            var sb = new StringBuilder();
            foreach (var prop in typeof(PerformanceConnectionCommandLineArgs).GetProperties())
            {
                string valStr = prop.GetValue(config)?.ToString();
                if (string.IsNullOrWhiteSpace(valStr))
                    continue;
                if (prop.Name == "machineDesc" || prop.Name == "recordingPath" || prop.Name == "viewerName")
                    sb.Append($" --{prop.Name}=\"{valStr}\"");
                else
                    sb.Append($" --{prop.Name}={valStr}");
            }
            return sb.ToString().TrimStart();
        }

        /// <summary>
        /// Sends "&lt;command number&gt;|&lt;payload&gt;" to the host's CodecEngine on its pipe.
        /// </summary>
        public void SendPipeDataToCodecEngine(RemotePCPerformanceGeneralCommands command, string msg, string machineID, string userTopic)
        {
            try
            {
                lock (_lockSessionDetailsObject)
                {
                    NamedPipeServerStream pipe = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == MachineIDFromPerformanceHost(machineID) && x.UserTopic == userTopic)?.NamedPipeServer
                        ?? PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == objHostDetails.macId)?.NamedPipeServer;
                    string message = ((int)command).ToString() + "|" + msg;
                    if (pipe != null && pipe.IsConnected)
                    {
                        byte[] messageBytes = Encoding.ASCII.GetBytes(message);
                        pipe.Write(messageBytes, 0, messageBytes.Length);
                        Log.WriteErrorLog("Message sent to CodecEngine pipe: " + message);
                    }
                    else
                    {
                        Log.WriteErrorLog("CodecEngine pipe is not connected @ SendPipeDataToCodecEngine msg : " + message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendPipeDataToCodecEngine : " + ex.ToString());
            }
        }

        /// <summary>
        /// True while a Performance viewer window for the host is open.
        /// </summary>
        public bool CheckPerfConnectedORNotExists(string machineName)
        {
            try
            {
                return GetHandleWindow(machineName + " - " + ProductInfo.Name + "™") != IntPtr.Zero
                    || (CodecProcess != null && !CodecProcess.HasExited);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ CheckPerfConnectedORNotExists : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Runs the hardware check tool beside the CodecEngine; its exit code goes to the viewer.
        /// </summary>
        public void LaunchHardWareMonitorUtility()
        {
            try
            {
                string ctrlFilePath = Path.Combine(GetPerformanceRpcAppDir(), "HardwareMonitorUtility.exe");
                if (!File.Exists(ctrlFilePath))
                {
                    Log.WriteErrorLog("Launch HardWare Monitor Utility exe doesn't exists at : " + ctrlFilePath);
                    return;
                }
                using (Process process = Process.Start(new ProcessStartInfo(ctrlFilePath, "c79a4e0d-9f16-4a8a-9ef3-97d1168bda8c") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    PerformanceHardWareStatus = (uint)process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ LaunchHardWareMonitorUtility : " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the host's deployment flags (Flag12, a JSON of bhs, rs, ft, uc, ls, bri, vo) in
        /// the host's section for the viewers.
        /// </summary>
        private void PopulateFlag12Value()
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string machineID = objHostDetails.macId;
                string flag12 = App.CmdLineArgs.flag12 ?? string.Empty;
                ini.Write("Flag12", flag12, machineID);
                JObject flag12Json = string.IsNullOrEmpty(flag12) ? new JObject() : JObject.Parse(flag12);
                string bhs = (string)flag12Json["bhs"] ?? string.Empty;
                string ft = (string)flag12Json["ft"] ?? string.Empty;
                ini.Write("bhs_deploy_insession", bhs, machineID);
                ini.Write("bhs_deployment", bhs, machineID);
                ini.Write("rs_deployment", (string)flag12Json["rs"] ?? string.Empty, machineID);
                ini.Write("copy_paste", (string)flag12Json["uc"] ?? string.Empty, machineID);
                ini.Write("ls_deployment", (string)flag12Json["ls"] ?? string.Empty, machineID);
                ini.Write("bri_deployment", (string)flag12Json["bri"] ?? string.Empty, machineID);
                ini.Write("incoming_view_only_mode", (string)flag12Json["vo"] ?? string.Empty, machineID);
                ini.Write("file_transfer", string.IsNullOrEmpty(ft) && !string.IsNullOrEmpty(flag12) ? "1" : ft, machineID);
                ini.Write("FTAllowed", ft == "2" ? "0" : "1", machineID);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ PopulateFlag12Value : " + ex.ToString());
            }
        }

        private void PopulateSchedulerHostDetails(ResourceSchedulerGroup schedulerItem)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            if (schedulerItem == null)
            {
                ini.Write("is_scheduler_host", "0", objHostDetails.macId);
                return;
            }
            ini.Write("is_scheduler_host", "1", objHostDetails.macId);
            ini.Write("resource_unique_id", schedulerItem.resource_unique_id, objHostDetails.macId);
            ini.Write("scheduler_unique_id", schedulerItem.scheduler_unique_id, objHostDetails.macId);
        }

        #endregion

        #region Host credentials

        /// <summary>
        /// The saved key, login and remember flag ("true"/"false") of the host, as far as the host
        /// asks for them.
        /// </summary>
        private string[] VerifyStoredCred(string hostDesc, string isHostKeySet, string isWinAuthSet)
        {
            string[] storedCred = new string[4];
            string pk = string.Empty, winUser = string.Empty, winPass = string.Empty, remember = string.Empty;
            ReadWriteHostDetails.ReadHostCredentials(hostDesc, ref pk, ref winUser, ref winPass, ref remember);
            if (isHostKeySet == "1")
                storedCred[0] = pk;
            if (isWinAuthSet == "1")
            {
                storedCred[1] = winUser;
                storedCred[2] = winPass;
            }
            storedCred[3] = remember == "1" ? "true" : "false";
            return storedCred;
        }

        /// <summary>
        /// The host took the credentials (startViewer or requestPermissionNeeded): once per
        /// connection, a remembered key and login are saved for the next launch with RM "1" (the
        /// host XML and the Performance viewer's settings), else the saved ones go and RM is "0".
        /// </summary>
        private void SaveHostAuthenticationOnSuccess()
        {
            AuthenticationCredentials credentials = hostAuthenticationCredentials;
            if (credentials == null || isHostAuthenticationSaved
                || (string.IsNullOrEmpty(credentials.HostPersonalKeyEntered) && string.IsNullOrEmpty(credentials.HostProfileUsernameEntered) && string.IsNullOrEmpty(credentials.HostProfilePasswordEntered)))
                return;
            isHostAuthenticationSaved = true;
            SessionSettings settings = new SessionSettings { machineID = objHostDetails.macId, authentication = new authentication { remember = credentials.IsHostAuthenticationRemembered } };
            if (credentials.IsHostAuthenticationRemembered)
            {
                settings.authentication.personalKey = PerformanceCodecJson.Instance.AESEncrypted(credentials.HostPersonalKeyEntered);
                settings.authentication.userName = PerformanceCodecJson.Instance.AESEncrypted(credentials.HostProfileUsernameEntered);
                settings.authentication.password = PerformanceCodecJson.Instance.AESEncrypted(credentials.HostProfilePasswordEntered);
                ReadWriteHostDetails.AddToHostDescriptionRMXML(App.HostDescription, "1");
                if (!string.IsNullOrEmpty(credentials.HostPersonalKeyEntered))
                    ReadWriteHostDetails.AddToHostDescriptionXML(App.HostDescription, credentials.HostPersonalKeyEntered, null, null);
                ReadWriteHostDetails.AddToHostDescriptionXML(App.HostDescription, null, credentials.HostProfileUsernameEntered, credentials.HostProfilePasswordEntered);
            }
            else
            {
                ReadWriteHostDetails.DeleteHostDesc(App.HostDescription, string.Empty);
                ReadWriteHostDetails.AddToHostDescriptionRMXML(App.HostDescription, "0");
                // the entry is written again below with remember false and no credentials
                PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(objHostDetails.macId);
            }
            new IniFile("RPCSettings.ini").Write("RMValue", credentials.IsHostAuthenticationRemembered ? "1" : "0", App.HostDescription);
            PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(settings);
            Log.WriteErrorLog("Host authentication saved, remember " + credentials.IsHostAuthenticationRemembered);
        }

        private bool IsRMValueExistsinXML(ref bool rememberMeChecked)
        {
            string pk = string.Empty, winUser = string.Empty, winPass = string.Empty, remember = string.Empty;
            ReadWriteHostDetails.ReadHostCredentials(App.HostDescription, ref pk, ref winUser, ref winPass, ref remember);
            rememberMeChecked = remember == "1";
            return !string.IsNullOrEmpty(remember);
        }

        /// <summary>
        /// The saved credentials, encrypted as the Performance viewer's settings file keeps them.
        /// </summary>
        private bool IsCredentialsExistsinXML(ref string pk, ref string username, ref string password)
        {
            string plainPk = string.Empty, winUser = string.Empty, winPass = string.Empty, remember = string.Empty;
            if (!ReadWriteHostDetails.ReadHostCredentials(App.HostDescription, ref plainPk, ref winUser, ref winPass, ref remember))
                return false;
            pk = PerformanceCodecJson.Instance.AESEncrypted(plainPk);
            username = PerformanceCodecJson.Instance.AESEncrypted(winUser);
            password = PerformanceCodecJson.Instance.AESEncrypted(winPass);
            return true;
        }

        private string GetBlockTimeErrorMessage()
        {
            return WaitTimeErrorMsg + TimeSpan.FromSeconds(Math.Max(WaitTime, 0)).ToString(@"mm\:ss") + " minutes.";
        }

        /// <summary>
        /// Starts (or stops) the one-second countdown of the host key popup's lock message.
        /// </summary>
        private void InitializeErrorMsgTimer(bool isStart)
        {
            Dispatcher.Invoke(() =>
            {
                ErrorMsgUpdateTimer?.Stop();
                if (!isStart)
                    return;
                ErrorMsgUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                ErrorMsgUpdateTimer.Tick += ErrorMsgTimer_Tick;
                ErrorMsgUpdateTimer.Start();
            });
        }

        #endregion

        #region Classic viewer

        /// <summary>
        /// Tells the host that a classic viewer connects, so that it gets ready for it.
        /// </summary>
        private void MessageTo()
        {
            try
            {
                int hostOSType;
                Version hostVersion;
                Int32.TryParse(App.CmdLineArgs.host_os, out hostOSType);
                Version.TryParse(objHostDetails.hostVersion, out hostVersion);
                HostLoggInStateMessageTo messageTo = new HostLoggInStateMessageTo
                {
                    message_type = "MESSAGE_TO",
                    to_machine_id = objHostDetails.macId,
                    to_username = GetProxyTopic(),
                    message_details = new HostLoggInStateMessageToDetails { type = GetHostStateTypeToSendHost(hostOSType, hostVersion), operation = "connect", connection_type = "1" }
                };
                BroadCastMessageToWebSocketClient(JsonConvert.SerializeObject(messageTo), false);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ MessageTo : " + ex.ToString());
            }
        }

        /// <summary>
        /// The CoreViewer sets SetAppLauncher1032 when its window is up: the launcher hides.
        /// </summary>
        private void Event1032Handle()
        {
            WaitForViewerEvent(PredefinedGlobalEvents.GetInstance.EVENT_SET_APPLAUNCHER_1032, () => Am.Hide());
        }

        /// <summary>
        /// The CoreViewer sets SetAppLauncher1033 to bring the launcher back.
        /// </summary>
        private void Event1033Handle()
        {
            WaitForViewerEvent(PredefinedGlobalEvents.GetInstance.EVENT_SET_APPLAUNCHER_1033, () => Am.Show());
        }

        private void WaitForViewerEvent(string eventName, Action onSet)
        {
            try
            {
                string hostDesc = App.isHostDescUnicode ? Base64Encode(App.HostDescription) : App.HostDescription;
                using (EventWaitHandle viewerEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName + hostDesc))
                {
                    while (viewerEvent.WaitOne())
                    {
                        Log.WriteErrorLog("Viewer event " + eventName);
                        Application.Current?.Dispatcher.Invoke(onSet);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WaitForViewerEvent " + eventName + " : " + ex.ToString());
            }
        }

        /// <summary>
        /// The CoreViewer's Applauncher_ErrorMessage after the session: anything but a success is
        /// shown to the user.
        /// </summary>
        private void ParseMessageFromClassicViewer(string strErrMsg, string hostDescForEvent)
        {
            if (ZaldaRio.Utilities.ContainsWithIgnoreCase(strErrMsg, "Success"))
                return;
            Log.WriteErrorLog("Classic viewer message for " + hostDescForEvent + " : " + strErrMsg);
            Application.Current.Dispatcher.Invoke(() =>
            {
                Am.Hide();
                RPCMessageBox message = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                message.txtMessage.Text = strErrMsg;
                message.ShowDialog();
            });
        }

        /// <summary>
        /// Closes what the session opened and ends the launcher.
        /// </summary>
        private void CloseLauncherOnViewerClose()
        {
            try
            {
                Log.WriteErrorLog("CloseLauncherOnViewerClose");
                ClosePrintScreenPopup(objHostDetails.hostDesc);
                if (ChatProcess != null && !ChatProcess.HasExited)
                    ChatProcess.Kill();
                objRPCWebSocketClientCodec?.CloseConnection();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CloseLauncherOnViewerClose : " + ex.ToString());
            }
            Environment.Exit(0);
        }

        private void ShowWhiteBoardPopup()
        {
            SendWhiteBoardStartMessageToRPCHost();
        }

        /// <summary>
        /// The host is logged in: the whiteboard tools open (once), and send to the host.
        /// </summary>
        private void OpenWhiteBoardToolBox()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (whiteBoardToolBox == null)
                {
                    whiteBoardToolBox = new WhiteBoardToolBox(objHostDetails.hostDesc, SendWhiteBoardDataMessageToHost);
                    whiteBoardToolBox.Closed += (s, e) => whiteBoardToolBox = null;
                    whiteBoardToolBox.Show();
                }
                whiteBoardToolBox.Activate();
            });
        }

        private void ProcessScreenShotNotification(List<string> receivedCoreViewerMessageList)
        {
            string filePath = receivedCoreViewerMessageList.Count > 2 ? receivedCoreViewerMessageList[2] : string.Empty;
            ZaldaRio.CommonMethods.GetInstance.DisplayNotification(ZaldaRio.Properties.strings.String_ScreenShotCaptured + "\n" + filePath, PredefinedElements.NOTIFICATION_TIME_OUT);
        }

        /// <summary>
        /// Starts the file-transfer viewer to the host, on the LAN when both are behind one address.
        /// </summary>
        private void LaunchFileTransferToHost(bool isPerformanceViewerFT)
        {
            try
            {
                KillRunningFileTransferForPerformance(objHostDetails.macId);
                string hostIPAddress = Base64Decode(App.CmdLineArgs.hostIp);
                int iHostVersion;
                int.TryParse(objHostDetails.hostVersion.Replace(".", ""), out iHostVersion);
                bool isLan = IsFTConnectionTypeLAN(App._HostPublicIP, hostIPAddress, objHostDetails.host_os);
                string args = GetFTCommandLineParameters(false, isPerformanceViewerFT, objHostDetails.macId, objHostDetails.hostDesc, objHostDetails.host_os,
                    objHostDetails.hostVersion, iHostVersion, objHostDetails.username, App.hostPersonalKey, hostAuthenticationCredentials?.HostProfileUsernameEntered,
                    hostAuthenticationCredentials?.HostProfilePasswordEntered, App._HostPublicIP, hostIPAddress, objHostDetails.viewerAccessToken, objHostDetails.brokerServer, isLan);
                string launcherPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string ftPath = Path.Combine(Path.GetDirectoryName(launcherPath), SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FTViewer));
                Process ftProcess = Process.Start(new ProcessStartInfo(ftPath, args));
                new IniFile("RPCSettings.ini").Write("FtPid", ftProcess.Id.ToString(), objHostDetails.macId);
                Log.WriteErrorLog("File Transfer launched with pid : " + ftProcess.Id);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ LaunchFileTransferToHost : " + ex.ToString());
            }
        }

        #endregion

        #region Popups

        private RPCMessageBox ShowMessagePopup(RPCMessageBox current, string message, bool isModal)
        {
            RPCMessageBox popup = current;
            Application.Current.Dispatcher.Invoke(() =>
            {
                popup?.Close();
                popup = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                popup.txtMessage.Text = message;
                if (isModal) popup.ShowDialog(); else popup.Show();
            });
            return popup;
        }

        private void ClosePopup(RPCMessageBox popup)
        {
            if (popup != null)
                Application.Current.Dispatcher.Invoke(() => popup.Close());
        }

        private void ShowErrorPopup(string message, bool isModal)
        {
            ShowMessagePopup(null, message, isModal);
        }

        private void ShowErrorPopupForWhiteBoard(string message, bool isModal)
        {
            msgboxWhiteBoardError = ShowMessagePopup(msgboxWhiteBoardError, message, isModal);
        }

        private void CloseErrorPopupForWhiteBoard()
        {
            ClosePopup(msgboxWhiteBoardError);
            msgboxWhiteBoardError = null;
        }

        private void CloseErrorPopupForChat()
        {
            ClosePopup(msgboxChatError);
            msgboxChatError = null;
        }

        private void CloseErrorPopupForFileTransfer()
        {
            ClosePopup(msgboxFileTransferError);
            msgboxFileTransferError = null;
        }

        /// <summary>
        /// The CodecEngine waits for the host user to allow the session.
        /// </summary>
        private void CodecMsgWaitingForRemoteUser()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                txtStatus.Text = "Waiting for the remote user to allow the connection...";
                Am.Show();
            });
        }

        private void CodecMsgConnectionRefused()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Am.Hide();
                RPCMessageBox message = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                message.txtMessage.Text = "The remote user denied the connection request.";
                message.ShowDialog();
            });
            CloseLauncherOnViewerClose();
        }

        #endregion

        #region Helpers

        private string Base64Decode(string base64EncodedData)
        {
            return App.Base64Decode(base64EncodedData);
        }

        private string Base64Encode(string plainText)
        {
            return App.Base64Encode(plainText);
        }

        private string GetMACAddress(string prevMACID = "")
        {
            return App.GetMACAddress(prevMACID);
        }

        private bool ExecuteURL(string url, ref string result, string postData)
        {
            return ((App)Application.Current).ExecuteURL(url, ref result, postData);
        }

        private string ConvertToBase64(string text)
        {
            return Base64Encode(text);
        }

        /// <summary>
        /// Reverses EncryptCommandLinePara; a value that is not Base64 gives defaultValue.
        /// </summary>
        private string ConvertFromBase64(string encoded, string defaultValue)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        private string EncryptCommandLinePara(string plainPwd)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainPwd ?? string.Empty));
        }

        /// <summary>
        /// The suite's EncryptHostKey format from the host builds that take it (OS "1" from 7649,
        /// "2" from 7634, "6" from 440), as the viewer sends it; older hosts get the Base64 form.
        /// </summary>
        private string GetEncrHostKey(string machineOS, int hostVersion, string hostKey)
        {
            string encryptedText = EncryptCommandLinePara(hostKey);
            if ((machineOS == "1" && hostVersion >= 7649) || (machineOS == "2" && hostVersion >= 7634) || (machineOS == "6" && hostVersion >= 440))
                ObriTo.Utilities.EncryptHostKey(hostKey, ref encryptedText);
            return encryptedText;
        }

        /// <summary>
        /// "domain\\user", "domain\user" and "user@domain" all become "domain\user".
        /// </summary>
        public string GetDomainName(string hostWinUserNameInput)
        {
            foreach (string pattern in new[] { @"^(?<domain>[^\\]+)\\\\(?<username>.+)$", @"^(?<domain>[^\\]+)\\(?<username>.+)$", @"^(?<username>[^@]+)@(?<domain>.+)$" })
            {
                var match = System.Text.RegularExpressions.Regex.Match(hostWinUserNameInput, pattern);
                if (match.Success)
                    return match.Groups["domain"].Value + @"\" + match.Groups["username"].Value;
            }
            return hostWinUserNameInput;
        }

        public string GetPublicIP()
        {
            try
            {
                string response = string.Empty;
                if (ExecuteURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetRemoteIPUrl), ref response, SetupProductTypeMapping.GetInstance.AppendProductCode().TrimStart('&')))
                {
                    var doc = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(response);
                    object ip;
                    if (doc.TryGetValue("remoteIp", out ip))
                        return ip.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception getting public IP: " + ex.Message);
            }
            return string.Empty;
        }

        #endregion
    }
}
