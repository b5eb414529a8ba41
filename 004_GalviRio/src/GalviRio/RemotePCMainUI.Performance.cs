namespace GalviRio
{
    using Newtonsoft.Json;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    public partial class RemotePCMainUI
    {
        /// <summary>
        /// Layers the settings in a fixed order. It starts from full-access defaults, lets a sub
        /// user's per-user INI entries override them, and in non-User mode turns file transfer and
        /// clipboard into policy mode codes. Flag12 policy values decide block host screen, block
        /// remote input, sound, lock screen and view-only.
        /// </summary>
        private PerformanceConnectionCommandLineArgs GetPerformanceConnectionCommandLineArgs(PerformanceHostDetails performanceHostDetailsObj, RemoteHostModel codecHostItem)
        {
            // The agent ID becomes the tail of machineId ("PH_<host>_PV_<agent>"). The pipe
            // message parser later depends on the "PH_" and "_PV" markers in that string.
            string agentId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string userToken = GetLoggedInToken();
            // A web-launcher link process takes its idle timeout from WebLauncher. Every other
            // launch reads the Inactivity entry of General Settings.
            string sessionIdleTimeOut = WebLauncher.IsLinkProcess ? WebLauncher.GetInstance.sessionIdleTimeOut : ConfigurationIniFile.GetInstance.Read("Inactivity", "General Settings");
            string userName = GetLoggedInUserName();

            bool autoStartRec = false;
            string recordingBindingKeyCode = string.Empty;
            // Both values are filled through ref. For an enterprise sub user with a non-empty
            // autostart_session_recording entry, autoStartRec is overwritten further down.
            GetAutoRecordingInfo(userName, ref autoStartRec, ref recordingBindingKeyCode);

            string autoLogin = ConfigurationIniFile.GetInstance.Read(userName, "AWL");
            // In User mode, auto login follows the host item's Flag3 being "1". Otherwise it
            // follows the user's entry in the AWL section being "1".
            bool isAutoLoginEnabled = this.ObjUt.User ? codecHostItem.Flag3 == "1" : autoLogin == "1";

            string recordingPath = GetViewerRecordingPath(userName);

            if (string.IsNullOrEmpty(recordingBindingKeyCode)) recordingBindingKeyCode = "0";

            int inactivityTimeout = 0;
            // A value of "1440" is treated as no timeout, so inactivityTimeout stays 0. TryParse
            // also leaves 0 for text that is not a number. Examples: "30" gives 30, "1440" gives
            // 0, "abc" gives 0.
            if (sessionIdleTimeOut != "1440") int.TryParse(sessionIdleTimeOut, out inactivityTimeout);
            string viewerName = System.Environment.MachineName;

            string licenseAssignedUserAccountName = ConfigurationIniFile.GetInstance.Read(userName, "AT");
            string tokenOwner = codecHostItem.UserName;
            // The token owner defaults to the host item's user name. A non-blank AT entry for this
            // user that differs from it takes its place.
            if (!string.IsNullOrWhiteSpace(licenseAssignedUserAccountName) && licenseAssignedUserAccountName != tokenOwner) tokenOwner = licenseAssignedUserAccountName;

            bool enableUDP = true;
            // A local disable_p2p of "1" turns UDP off whatever the server reports. Otherwise the
            // server's enableUDP value is used as is.
            if (ConfigurationIniFile.GetInstance.Read("disable_p2p", "General Settings") == "1") enableUDP = false;
            else enableUDP = performanceHostDetailsObj.enableUDP;// p2p support value from performance server

            // These defaults are used unchanged by anyone who is not an enterprise sub user. Only
            // the sub-user branch below reads per-user permission entries.
            int enableFileTransfer = 1;//FileTransfer 
            int enableUniversalClipboard = 1;//Paste
            bool isFileTransferEnabled = true;
            bool isUniversalClipboardEnabled = true;
            bool isRebootEnabled = true;
            bool isRemotePrintEnabled = true;
            bool isSessionRecordingEnabled = true;
            bool isRemoteSoundEnabled = true;
            bool isAccessCntrlViewOnlyEnabled = false;
            bool isStopPauseSessionRecordingEnabled = true;
            bool isSendKeyCombinationsEnabled = false;
            bool isShowPartnerCursorEnabled = false;
            bool isBlockRemoteInputEnabled = true;

            string currentUserType = GetUserTypeInfoForPerformance();
            // A sub user is detected only outside User mode, by a case-insensitive match of the
            // user type text against "sub user".
            bool isEntSubUser = !this.ObjUt.User && !string.IsNullOrEmpty(currentUserType) && currentUserType.ToLower() == "sub user";
            if (isEntSubUser)
            {
                // Each permission is switched off only when its per-user entry reads exactly "0".
                // Any other result, including an empty one, sets the flag to true, even for flags
                // whose default above is false.
                isFileTransferEnabled = ConfigurationIniFile.GetInstance.Read("FTAllowed", userName) == "0" ? false : true;
                isUniversalClipboardEnabled = ConfigurationIniFile.GetInstance.Read("web_copy_paste", userName) == "0" ? false : true;
                isRebootEnabled = ConfigurationIniFile.GetInstance.Read("RemoteReboot", userName) == "0" ? false : true;
                isRemotePrintEnabled = ConfigurationIniFile.GetInstance.Read("remote_print", userName) == "0" ? false : true;
                isSessionRecordingEnabled = ConfigurationIniFile.GetInstance.Read("session_recording", userName) == "0" ? false : true;
                isRemoteSoundEnabled = ConfigurationIniFile.GetInstance.Read("ResumeSound", userName) == "0" ? false : true;
                isAccessCntrlViewOnlyEnabled = ConfigurationIniFile.GetInstance.Read("access_control_viewonly", userName) == "0" ? false : true;
                isStopPauseSessionRecordingEnabled = ConfigurationIniFile.GetInstance.Read("stop_pause_session_recording", userName) == "0" ? false : true;
                isSendKeyCombinationsEnabled = ConfigurationIniFile.GetInstance.Read("send_key_combinations", userName) == "0" ? false : true;
                isShowPartnerCursorEnabled = ConfigurationIniFile.GetInstance.Read("show_partner_cursor", userName) == "0" ? false : true;
                isBlockRemoteInputEnabled = ConfigurationIniFile.GetInstance.Read("web_block_remote_input", userName) == "0" ? false : true;

                // Auto recording is overridden only when the entry is non-empty: "1" turns it on
                // and any other value turns it off.
                string autoStartRecording = ConfigurationIniFile.GetInstance.Read("autostart_session_recording", userName);
                if (!string.IsNullOrEmpty(autoStartRecording))
                    autoStartRec = autoStartRecording == "1" ? true : false;
            }

            string flag12BHS = string.Empty;
            string flag12BRI = string.Empty;
            string flag12RemoteSound = string.Empty;
            string flag12LockScreen = string.Empty;
            string flag12ViewOnly = string.Empty;
            string flag12Ft = string.Empty;
            string flag12Uc = string.Empty;

            // In User mode this block is skipped. File transfer and clipboard then keep the plain
            // value 1, and every Flag12 value stays empty, so GetPolicyOrDeploymentValue falls
            // back to its defaults.
            if (!this.ObjUt.User)
            {
                enableFileTransfer = GetEnableFileTransferModeValue(performanceHostDetailsObj.policyUniqueId, performanceHostDetailsObj.enableFT, isFileTransferEnabled);

                FetchFlag12ValuesForPerformanceConnection(codecHostItem, out flag12BHS, out flag12BRI, out flag12RemoteSound, out flag12LockScreen, out flag12ViewOnly, out flag12Ft, out flag12Uc);


                // The clipboard counts as allowed by the host unless Flag12's uc value is "2". The
                // file transfer mode-code function is then reused to combine that with the sub
                // user's clipboard permission.
                bool enableUC = flag12Uc != "2";

                enableUniversalClipboard = GetEnableFileTransferModeValue(performanceHostDetailsObj.policyUniqueId, enableUC, isUniversalClipboardEnabled);//connection access control uc value also passing in this enableUC
            }

            string wl_param = string.Empty;
            // "1" marks an application launcher and "2" a zip launcher, both only for a
            // web-launcher link process. An empty value is left off the command line altogether.
            if (WebLauncher.IsLinkProcess && ProductInfo.IsApplicationLauncher)
                wl_param = "1";
            else if (WebLauncher.IsLinkProcess && ProductInfo.IsZipLauncher)
                wl_param = "2";

            string displayQualityMode = GetDisplayQualityMode(userName, isEntSubUser);

            string isScheduler = string.Empty;
            string bhsBRIScheduler = string.Empty;
            string schedulerSchedulingStartTime = string.Empty;
            string schedulerSchedulingEndTime = string.Empty;
            string schedulerDisconnectOnSheduleEnd = string.Empty;
            string schedulerNotifyUserBeforeSessionEnd = string.Empty;

            // For scheduler items the scheduler details are filled through ref. For other hosts
            // these stay empty and so are also left off the command line.
            if (codecHostItem.IsSchedulerItem)
            {
                isScheduler = "1";
                SchedulerListOperations.GetInstance.GetSchedulerDetailsForCodecCmdArgs(codecHostItem, performanceHostDetailsObj.policyUniqueId, ref bhsBRIScheduler,
                        ref schedulerSchedulingStartTime, ref schedulerSchedulingEndTime, ref schedulerDisconnectOnSheduleEnd, ref schedulerNotifyUserBeforeSessionEnd);
            }

            // ProxyIndex is stored per host machine ID by the ProxyIndex pipe message handler. A
            // missing or blank entry means proxy "0".
            string proxyIndex = ConfigurationIniFile.GetInstance.Read("ProxyIndex", codecHostItem.MachineID);
            if (string.IsNullOrWhiteSpace(proxyIndex))
            {
                proxyIndex = "0";
            }
            Log.WriteLogFile("###Best Proxy - While launching codecviewer- Proxy number [" + proxyIndex + "]");
            // Booleans go out as 1/0 integers. machineId has the form "PH_<host machine
            // ID>_PV_<agent ID>". encryptKeySelectMode is "1" only when HostOS is 2. Block remote
            // input and remote sound drop to 0 when the user permission is off, before any policy
            // value is consulted. View-only is forced to 1 by the access-control flag and
            // otherwise follows Flag12 with a Disabled default.
            return new PerformanceConnectionCommandLineArgs
            {
                enableConsole = 1,
                appMode = "viewer",
                url = performanceHostDetailsObj.serverUrl,
                useSSL = performanceHostDetailsObj.useSSL ? 1 : 0,
                userName = codecHostItem.UserName,
                machineId = "PH_" + codecHostItem.MachineID + "_PV_" + agentId,
                machineDesc = codecHostItem.HostName,
                token = userToken,
                enableUDP = enableUDP ? 1 : 0,
                enableClipboard = performanceHostDetailsObj.enableClipboard ? 1 : 0,
                udpSwitchingDelay = 3,
                enableFileTransfer = enableFileTransfer,
                enableUniversalClipboard = enableUniversalClipboard,
                enableRemotePrint = isRemotePrintEnabled ? 1 : 0,
                hostIP = GetHostPublicIp(codecHostItem.Flag2),
                tokenOwner = tokenOwner,
                sessionKey = GetPerformanceViewerSessionKey(performanceHostDetailsObj.sessionKey),
                connectionId = performanceHostDetailsObj.connectionId,
                remoteVersion = performanceHostDetailsObj.hostVersion,
                viewerName = viewerName,
                parentProcessId = 0,//NA
                hardwareStatus = PerformanceHardWareStatus,
                enableChat = performanceHostDetailsObj.enableChat ? 1 : 0,
                enableWhiteboard = performanceHostDetailsObj.enableWhiteboard ? 1 : 0,
                enableRecording = isSessionRecordingEnabled ? 1 : 0,
                enableBHS = GetPolicyOrDeploymentValue(flag12BHS, true, PolicyDeploymentMode.Enabled),
                enableTakeScreenshot = performanceHostDetailsObj.enableTakeScreenshot ? 1 : 0,
                enableBlockRemoteInput = isBlockRemoteInputEnabled ? GetPolicyOrDeploymentValue(flag12BRI, true, PolicyDeploymentMode.Enabled) : 0,
                enableRestart = isRebootEnabled ? 1 : 0,
                inactivityTimeout = inactivityTimeout,
                enableAutoLogin = isAutoLoginEnabled ? 1 : 0,
                enableRemoteSound = isRemoteSoundEnabled ? GetPolicyOrDeploymentValue(flag12RemoteSound, true, PolicyDeploymentMode.Enabled) : 0,
                enableLockOnSessionEnd = GetPolicyOrDeploymentValue(flag12LockScreen, true, PolicyDeploymentMode.Enabled),
                enableAutoRecording = autoStartRec ? 1 : 0,
                attendedAccess = 0,
                deploymentId = performanceHostDetailsObj.deploymentId,
                policyId = performanceHostDetailsObj.policyUniqueId,
                recordingPath = recordingPath,
                encryptKeySelectMode = codecHostItem.HostOS == 2 ? "1" : string.Empty,
                enableClassicFT = 1,//set default value as always enabled
                enableClassicWhiteboard = VersionCheckForHostWhiteBoardMsgSupport(codecHostItem.HostOS, codecHostItem.iHostVersion) ? 1 : 0,
                enableScheduledAccess = isScheduler,
                enableBHSBRIScheduledAccess = bhsBRIScheduler,
                scheduledStartTime = schedulerSchedulingStartTime,
                scheduledEndTime = schedulerSchedulingEndTime,
                sessionDisconnectOnSheduleEnd = schedulerDisconnectOnSheduleEnd,
                notifyUserBeforeSessionEnd = schedulerNotifyUserBeforeSessionEnd,
                uiProcessId = Process.GetCurrentProcess().Id,
                eventPrefix = PredefinedGlobalEvents.PrefixForGlobalEvents,
                proxyIndex = proxyIndex,
                viewOnlyMode = isAccessCntrlViewOnlyEnabled ? 1 : GetPolicyOrDeploymentValue(flag12ViewOnly, false, PolicyDeploymentMode.Disabled),
                stopPauseSessionRecording = isStopPauseSessionRecordingEnabled ? 1 : 0,
                sessionQualityMode = displayQualityMode,
                sendKeyCombinations = isSendKeyCombinationsEnabled ? 1 : 0,
                showPartnerCursor = isShowPartnerCursorEnabled ? 1 : 0,
                webLauncher = wl_param,
            };
        }

        /// <summary>
        /// Starts at "0". A trimmed General Settings value of "quality" gives "1" and "speed" gives
        /// "2". For an enterprise sub user, a non-empty session_quality_mode entry replaces the
        /// result verbatim. Example: SelectedQuality " speed " gives "2", but a sub user whose
        /// entry is "1" gets "1".
        /// </summary>
        private string GetDisplayQualityMode(string userName, bool isEntSubUser)
        {
            string displayQualityMode = "0";

            string selectedQuality = ConfigurationIniFile.GetInstance.Read("SelectedQuality", "General Settings");
            if (!string.IsNullOrEmpty(selectedQuality))
            {
                selectedQuality = selectedQuality.Trim();
                if (selectedQuality == "quality")
                    displayQualityMode = "1";
                else if (selectedQuality == "speed")
                    displayQualityMode = "2";
            }

            if (isEntSubUser)
            {
                string sessionQualityMode = ConfigurationIniFile.GetInstance.Read("session_quality_mode", userName);
                if (!string.IsNullOrEmpty(sessionQualityMode))
                    displayQualityMode = sessionQualityMode;
            }

            return displayQualityMode;
        }

        /// <summary>
        /// Every out value starts empty and is filled only when Flag12 holds JSON that deserializes
        /// to a non-null object. Fields that are null in the JSON stay empty.
        /// </summary>
        private void FetchFlag12ValuesForPerformanceConnection(RemoteHostModel codecHostItem, out string flag12BHS, out string flag12BRI, out string flag12Sound, out string flag12LockScreen, out string flag12ViewOnly, out string flag12FT, out string flag12UC)
        {
            flag12BHS = string.Empty;
            flag12BRI = string.Empty;
            flag12Sound = string.Empty;
            flag12LockScreen = string.Empty;
            flag12ViewOnly = string.Empty;
            flag12FT = string.Empty;
            flag12UC = string.Empty;

            if (!string.IsNullOrEmpty(codecHostItem.Flag12))
            {
                try
                {
                    Flag12JsonClass flag12JsonObj = JsonConvert.DeserializeObject<Flag12JsonClass>(codecHostItem.Flag12);
                    if (flag12JsonObj != null)
                    {
                        flag12BHS = flag12JsonObj.bhs ?? string.Empty;
                        flag12BRI = flag12JsonObj.bri ?? string.Empty;
                        flag12Sound = flag12JsonObj.rs ?? string.Empty;
                        flag12LockScreen = flag12JsonObj.ls ?? string.Empty;
                        flag12ViewOnly = flag12JsonObj.vo ?? string.Empty;
                        flag12FT = flag12JsonObj.ft ?? string.Empty;
                        flag12UC = flag12JsonObj.uc ?? string.Empty;
                    }
                }
                catch (Exception)
                {
                    // Return default values on error
                }
            }
        }

        /// <summary>
        /// Reads the recording folder from the Unicode INI and tries to create it when it does not
        /// exist, ignoring any failure. Example: "D:\Rec\" is created if needed and returned as
        /// "D:\Rec".
        /// </summary>
        private string GetViewerRecordingPath(string userName)
        {
            string recordingPath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("RecFilePath", userName);
            if (!string.IsNullOrWhiteSpace(recordingPath))
            {
                if (!Directory.Exists(recordingPath))
                {
                    try
                    {
                        Directory.CreateDirectory(recordingPath);
                    }
                    catch { }
                }
                // Trailing backslashes are stripped only after the directory check and creation.
                recordingPath = recordingPath.TrimEnd('\\');
            }
            return recordingPath;
        }

        /// <summary>
        /// Produces the mode code the engine receives. With no policy ID, the result is 1 or 0 from
        /// the account permission alone. With a policy ID, account on with flag on gives 2, account
        /// on with flag off gives 3, account off with flag on gives 4, and both off gives 5.
        /// </summary>
        private int GetEnableFileTransferModeValue(string policyUniqueId, bool enableFT, bool isFTEnabledForUserAccount)
        {
            int enableFileTransfer = 0;
            if (!string.IsNullOrWhiteSpace(policyUniqueId))
            {
                bool isFTFlagEnabled = enableFT;
                if (isFTEnabledForUserAccount)
                {
                    if (isFTFlagEnabled)
                        enableFileTransfer = 2;//Enabled
                    else
                        enableFileTransfer = 3;//Disabled
                }
                else
                {
                    if (isFTFlagEnabled)
                        enableFileTransfer = 4;//GUI will be disabled for FT access
                    else
                        enableFileTransfer = 5;//Partner cannot able to access FT. Remotepc user is allowed to access
                }
            }
            else
            {
                enableFileTransfer = (isFTEnabledForUserAccount ? 1 : 0);
            }
            return enableFileTransfer;
        }

        /// <summary>
        /// Maps a Flag12 policy value to an engine code. A blank or unrecognized value gives the
        /// default; "2" and "3" pass through. "1" gives 5 and "0" gives 4 when
        /// valuePresentInDeployment is true; when it is false, both give the default. Example: BHS
        /// with flag "0" gives 4, while view-only with "1" gives Disabled.
        /// </summary>
        private int GetPolicyOrDeploymentValue(string flag12Value, bool valuePresentInDeployment, PolicyDeploymentMode defaultValue)
        {
            if (string.IsNullOrWhiteSpace(flag12Value))
            {
                return (int)defaultValue;
            }
            switch (flag12Value)
            {
                case "0":
                    if (!valuePresentInDeployment) return (int)defaultValue;
                    break;
                case "1":
                    if (!valuePresentInDeployment)
                        return (int)defaultValue;
                    else
                        return 5;
                case "2":
                    return 2;
                case "3":
                    return 3;
                default:
                    return (int)defaultValue;
            }
            // Only case "0" with valuePresentInDeployment true falls through to this line.
            return 4;
        }


        private string GetHostPublicIp(string hostPublicIPWithPort)
        {
            string hostPublicIP = "127.0.0.1";
            if (!string.IsNullOrEmpty(hostPublicIPWithPort))
            {
                string[] splitValues = hostPublicIPWithPort.Split(':');
                if (splitValues.Length != 0) hostPublicIP = splitValues[0];
            }
            return hostPublicIP;
        }

        /// <summary>
        /// Decrypts the server's session key, then re-encodes the result as Base64 for the engine.
        /// A blank input, or a blank decryption result, gives an empty string.
        /// </summary>
        private string GetPerformanceViewerSessionKey(string sessionKey)
        {
            string encodedSessionKey = string.Empty;
            string base64SessionKey = string.Empty;
            if (!string.IsNullOrWhiteSpace(sessionKey))
            {
                base64SessionKey = CredentialManager.Instance.AESDecryptedV2Key(sessionKey);
            }

            if (!string.IsNullOrWhiteSpace(base64SessionKey))
            {
                encodedSessionKey = CredentialManager.Instance.EnocdeToBase64String(base64SessionKey);
            }

            return encodedSessionKey;
        }

        /// <summary>
        /// Writes one " --name=value" pair for each property whose value is non-null and whose
        /// ToString is not blank. Integers such as 0 are therefore always written. machineDesc,
        /// recordingPath and viewerName are wrapped in double quotes so that spaces survive.
        /// Example: machineDesc "My PC" becomes --machineDesc="My PC".
        /// </summary>
        private string ConstructCommandLineForCodecEngine(PerformanceConnectionCommandLineArgs config)
        {
            var sb = new StringBuilder();

            foreach (var prop in typeof(PerformanceConnectionCommandLineArgs).GetProperties())
            {
                var name = prop.Name;
                var value = prop.GetValue(config);
                if (value != null)
                {
                    var valStr = value.ToString();
                    if (!string.IsNullOrWhiteSpace(valStr))
                    {
                        if (name == "machineDesc" || name == "recordingPath" || name == "viewerName")
                        {
                            sb.Append($" --{name}=\"{valStr}\"");
                        }
                        else
                        {
                            sb.Append($" --{name}={valStr}");
                        }
                    }
                }
            }
            // Removes the leading space added by the first pair.
            return sb.ToString().TrimStart();
        }

        /// <summary>
        /// Does the reverse of ConstructCommandLineForCodecEngine. A blank input gives a default
        /// object. Unknown keys, read-only properties and values that fail to convert are skipped,
        /// so those properties keep their defaults. Any other failure is logged and the partly
        /// filled object is returned.
        /// </summary>
        public PerformanceConnectionCommandLineArgs ParseCommandLineString(string commandLine)
        {
            var result = new PerformanceConnectionCommandLineArgs();

            try
            {
                if (string.IsNullOrWhiteSpace(commandLine))
                    return result;

                // A key is a run of word characters. Its value is either a double-quoted span that
                // contains no quotes, or a run of non-space characters. Example: --viewerName="My
                // PC" --useSSL=1 yields two matches.
                var regex = new Regex(@"--(?<key>\w+)=(?<value>""[^""]*""|\S+)");
                var matches = regex.Matches(commandLine);

                var props = typeof(PerformanceConnectionCommandLineArgs).GetProperties();

                foreach (Match match in matches)
                {
                    var key = match.Groups["key"].Value;
                    var rawValue = match.Groups["value"].Value;

                    // Surrounding quotes are removed, so quoted values round-trip to their plain
                    // text.
                    if (rawValue.StartsWith("\"") && rawValue.EndsWith("\"") && rawValue.Length >= 2)
                    {
                        rawValue = rawValue.Substring(1, rawValue.Length - 2);
                    }

                    var prop = props.FirstOrDefault(p => p.Name == key);
                    if (prop != null && prop.CanWrite)
                    {
                        try
                        {
                            // Nullable properties are converted to their underlying type, so an
                            // int? is parsed as an int.
                            Type type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                            object converted;

                            if (type.IsEnum)
                            {
                                // Enum values are accepted by name, without regard to case, or as
                                // a number.
                                converted = Enum.Parse(type, rawValue, ignoreCase: true);
                            }
                            else
                            {
                                converted = Convert.ChangeType(rawValue, type);
                            }
                            prop.SetValue(result, converted);
                        }
                        catch (Exception)
                        {
                            // Skip if conversion fails
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ParseCommandLineString : " + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Creates a single-instance, message-mode pipe server and registers it under the host
        /// machine ID. It then blocks the calling thread in WaitForConnection until the engine
        /// connects. After that it reads line by line while the host is still marked connected and
        /// the pipe is still connected.
        /// </summary>
        private void StartPipeConnectionWithCodecEngine(string pipeName, string hostMachineID)
        {
            try
            {
                Log.WriteLogFile("Pipe Connection with CodecEngine : " + pipeName);
                var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                UpdateCodeEnginePipeDetails(server, hostMachineID);
                server.WaitForConnection();
                Log.WriteLogFile("Pipe Connection with CodecEngine Accepted: " + pipeName);

                using (var reader = new StreamReader(server))
                {
                    while (IsCodecEngineConnected(hostMachineID) && server?.IsConnected == true)
                    {
                        try
                        {
                            string line = reader.ReadLine();
                            if (!string.IsNullOrWhiteSpace(line))
                            {
                                // Message received from CodecEngine
                                Log.WriteLogFile("Pipe Data from CodecEngine : " + MaskPipeDataForLog(line));
                                // Each line is handled synchronously on this thread, so a slow
                                // handler delays reading of the next message.
                                ProcessPipeDataFromCodecEngine(line);
                            }
                            else
                            {
                                // ReadLine returns null at end of stream. Both that and a blank
                                // line lead to a short pause before the loop checks the connection
                                // state again.
                                Thread.Sleep(10); // Wait for some time before checking again
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error on one message is logged and reading continues.
                            Log.WriteLogFile("E @ StartPipeConnectionWithCodecEngine 1 : " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StartPipeConnectionWithCodecEngine : " + ex.ToString());
            }
        }

        /// <summary>
        /// Expects "&lt;status&gt;|&lt;machine ID&gt;|..." with at least three fields. The host ID
        /// is the text between "PH_" and "_PV". Example: "ConnectionSuccess|PH_abc_PV_xyz|1" gives
        /// host "abc" and status ConnectionSuccess.
        /// </summary>
        private void ProcessPipeDataFromCodecEngine(string message)
        {
            try
            {
                var tokens = message.Split('|');
                if (tokens.Length > 2)
                {
                    string strConnectionProgressType = tokens[0];
                    string strMachineID = tokens[1];
                    // If "_PV" is missing, pvIndex is -1, the length passed to Substring is
                    // negative, and the exception is caught and logged below.
                    int pIndex = strMachineID.IndexOf("PH_") + 3;
                    int pvIndex = strMachineID.IndexOf("_PV");
                    string hostMachineID = strMachineID.Substring(pIndex, pvIndex - pIndex);

                    if (!string.IsNullOrEmpty(hostMachineID))
                    {
                        // Enum.Parse throws on a status name it does not know. That message is
                        // then dropped through the catch below.
                        var progressType = (CodeEngineConnectionProgressStatus)Enum.Parse(typeof(CodeEngineConnectionProgressStatus), strConnectionProgressType);
                        ProcessCodecEngineConnectionStatus(progressType, hostMachineID, message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ProcessPipeDataFromCodecEngine : " + ex.ToString());
            }
        }

        /// <summary>
        /// Acts on one engine status for a host. Several cases split the raw pipe message again to
        /// read extra fields from index 2 onward; missing fields become empty strings.
        /// </summary>
        private void ProcessCodecEngineConnectionStatus(CodeEngineConnectionProgressStatus statusType, string hostMachineID, string pipeMsg)
        {
            switch (statusType)
            {
                case CodeEngineConnectionProgressStatus.ConnectionSuccess:
                    UpdateHostItemPipeMessage(statusType, hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.SetStartTime:
                    Log.WriteLogFile("First frame received in Codec");
                    // The first frame triggers sending the viewer's server ping results, but only
                    // when connection details exist for the host.
                    CodeEngineConnectionDetails tmpDetails = GetCodeEngineConnectionDetailsFromList(hostMachineID);
                    if (tmpDetails != null)
                    {
                        SendViewerPingResultsOfServer(hostMachineID, tmpDetails.UserTopic, tmpDetails.isHostServiceDeepIntegrated);
                    }
                    break;
                case CodeEngineConnectionProgressStatus.ConnectionFlowUpdate:
                    ProcessConnectionFlowUpdateMessage(hostMachineID, pipeMsg);
                    break;
                case CodeEngineConnectionProgressStatus.ConnectionType:
                    UpdateHostItemPipeMessage(statusType, hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.CodecClosed:
                    UpdateCodecConnectionClosed(hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.InvalidToken:
                    // Rebuilt as a ConnectionProgressStatus message "InvalidToken|<host ID>" for
                    // the performance viewer message handler.
                    string strMsg = ConnectionProgressStatus.InvalidToken.ToString() + "|" + hostMachineID;
                    OnPipeMessageReceivedFromPerfViewer(strMsg);
                    break;
                case CodeEngineConnectionProgressStatus.LaunchClassicFT:
                    RemoteHostModel ftHostItem = GetHosItemWithMachineID(hostMachineID);
                    if (ftHostItem != null)
                    {
                        // This runs on the pipe-reading thread, so the file transfer launch is
                        // marshalled to the UI dispatcher. Invoke waits for it to finish, and
                        // nothing happens if Application.Current is null.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            LaunchFileTransferToHost(ftHostItem, false, string.Empty, true, ResponseFromHostMessageTo.Default, 0);
                        });
                    }
                    break;
                case CodeEngineConnectionProgressStatus.LaunchClassicWhiteBoard:
                    CodeEngineConnectionDetails wbDetails = GetCodeEngineConnectionDetailsFromList(hostMachineID);
                    if (wbDetails != null)
                    {
                        ResponseFromHostMessageTo wbOperation = ResponseFromHostMessageTo.WhiteBoard;
                        // Returns outright when a whiteboard host-state request for this host is
                        // still in progress, so a second request is not queued.
                        if (IsPreviousHostStateMessageInProgress(hostMachineID, wbOperation))
                            return;

                        GetHostStateDetails tmpHostStateDetails = new GetHostStateDetails()
                        {
                            HostMachineId = hostMachineID,
                            UserTopic = wbDetails.UserTopic,
                            Resource_Scheduler_Id = wbDetails.Resource_Scheduler_Id,
                            Operation = wbOperation
                        };
                        // The state entry is recorded before the start message is sent. A 5000 ms
                        // connection timer is then started for the whiteboard operation.
                        AddDetailsToGetHostStateList(tmpHostStateDetails);
                        SendWhiteBoardStartMessageToRPCHost(wbDetails);
                        StartConnectionTimer(wbOperation, hostMachineID, 5000);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.whiteboard_click, GetHosItemWithMachineID(hostMachineID), "1", "1", "Whiteboard Launched Successfully", "", "", "");
                    }
                    break;
                case CodeEngineConnectionProgressStatus.HostUnlocked:
                    string hostName = GetCodecHostNameFromMachineID(hostMachineID);
                    if (!string.IsNullOrEmpty(hostName))
                    {
                        // When the host is unlocked, any whiteboard or file transfer error popup
                        // open for that host name is closed.
                        CloseWhiteBoardErrorPopup(hostName);
                        CloseFileTransferErrorPopup(hostName);
                    }
                    break;
                case CodeEngineConnectionProgressStatus.BHS:
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bhs_enable, GetHosItemWithMachineID(hostMachineID), "1", "1", "bhs enabled Successfully", "", "", "");
                    break;
                case CodeEngineConnectionProgressStatus.BRI:
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bri_enable, GetHosItemWithMachineID(hostMachineID), "1", "1", "bri enabled Successfully", "", "", "");
                    break;
                case CodeEngineConnectionProgressStatus.RTT:
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_round_trip, GetHosItemWithMachineID(hostMachineID), "1", "1", "", "", "RttValue", "");
                    break;
                case CodeEngineConnectionProgressStatus.ShowSessionStartNotification:
                    // The third field, when present, names the session partner shown in the
                    // notification.
                    var parts = pipeMsg.Split('|');
                    var partner = parts.Length > 2 ? parts[2] : string.Empty;
                    RemoteHostModel startHostItem = GetHosItemWithMachineID(hostMachineID);
                    if (startHostItem != null)
                    {
                        DisplaySessionStartNotification(startHostItem.HostName, partner);
                    }
                    break;
                case CodeEngineConnectionProgressStatus.ShowSessionEndNotification:
                    var endParts = pipeMsg.Split('|');
                    var endPartner = endParts.Length > 2 ? endParts[2] : string.Empty;
                    RemoteHostModel endHostItem = GetHosItemWithMachineID(hostMachineID);
                    if (endHostItem != null)
                    {
                        DisplaySessionEndNotification(endHostItem.HostName, endPartner);
                    }
                    break;
                case CodeEngineConnectionProgressStatus.ReconnectionAttempt:
                    // The log is written through MaskPipeDataForLog so that the session key in the
                    // third field is masked.
                    Log.WriteLogFile("Reconnection Attempt Request Received : " + MaskPipeDataForLog(pipeMsg));
                    var reconnectParts = pipeMsg.Split('|');
                    // The fields are read by position: session key at 2, connection ID at 3 and
                    // best proxy at 4. Any that are missing become empty.
                    var reconnectSessionKey = reconnectParts.Length > 2 ? reconnectParts[2] : string.Empty;
                    var reconnectConnectionId = reconnectParts.Length > 3 ? reconnectParts[3] : string.Empty;
                    var reconnectBestProxy = reconnectParts.Length > 4 ? reconnectParts[4] : string.Empty;

                    RemoteHostModel reconnectHostItem = GetHosItemWithMachineID(hostMachineID);
                    if (reconnectHostItem != null)
                    {
                        PerformanceReconnection reconnectionData = new PerformanceReconnection()
                        {
                            sessionKey = reconnectSessionKey,
                            connectionId = reconnectConnectionId,
                            bestProxy = reconnectBestProxy
                        };
                        if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo timeInfo))
                        {
                            // Code 101 marks this host's timing entry as a reconnection before the
                            // host is contacted again.
                            timeInfo.ErrorCode = 101;
                            timeInfo.ErrorDescription = "Reconnection";
                        }
                        // Sends empty credentials together with the new session key, connection ID
                        // and proxy to the performance host.
                        SendMessageToPerformanceHost(reconnectHostItem, new AuthenticationCredentials(), reconnectionData);
                    }
                    else
                    {
                        Log.WriteLogFile("Host Item not found for Reconnection Attempt, item may not exists or offline, MachineID: " + hostMachineID);
                    }
                    break;
                case CodeEngineConnectionProgressStatus.ProxyIndex:
                    // Field 2 holds an error message and field 3 the new proxy index.
                    var proxyInfo = pipeMsg.Split('|');
                    var errorMessage = proxyInfo.Length > 2 ? proxyInfo[2] : string.Empty;
                    var proxyIndex = proxyInfo.Length > 3 ? proxyInfo[3] : string.Empty;
                    Log.WriteLogFile("###Best Proxy -Changing best Proxy : ProcessCodecEngineConnectionStatus , MAC ID: " + hostMachineID + ", Error Msg: " + errorMessage + ", Proxy Index " + proxyIndex);
                    // A blank index is stored as "0". GetPerformanceConnectionCommandLineArgs
                    // reads this same per-machine ProxyIndex entry when it builds the next
                    // launch's arguments.
                    if (!string.IsNullOrWhiteSpace(proxyIndex))
                    {
                        ConfigurationIniFile.GetInstance.Write("ProxyIndex", proxyIndex, hostMachineID);
                    }
                    else
                    {
                        ConfigurationIniFile.GetInstance.Write("ProxyIndex", "0", hostMachineID);
                    }
                    if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo connTimeInfo))
                    {
                        // Code 102 records that the connection moved to another proxy.
                        connTimeInfo.ErrorCode = 102;
                        connTimeInfo.ErrorDescription = "Connected with 2nd/other proxy";
                    }

                    CodeEngineConnectionDetails details = GetCodeEngineConnectionDetailsFromList(hostMachineID);
                    if (details != null)
                    {
                        // The current pipe connection is stopped before the reconnect below. The
                        // INI value has already been written by this point.
                        StopCodecEnginePipeConnection(details, true);
                        Log.WriteLogFile("###Best Proxy - Stopped Pipe Connection to restart with new Proxy Index");
                    }
                    //Retry Connecting with codec viewer
                    ConnectToPerformanceHost(GetHosItemWithMachineID(hostMachineID));
                    Log.WriteLogFile("###Best Proxy -launching performance Viewer after bestproxy recieved");
                    break;
                case CodeEngineConnectionProgressStatus.ShareMyScreen:
                    RemoteHostModel reverseScreenShareHostItem = GetHosItemWithMachineID(hostMachineID);
                    // The host item is passed on as found, together with false.
                    ProcessShareMyScreen(reverseScreenShareHostItem, false);
                    break;
                case CodeEngineConnectionProgressStatus.ChatStarted:
                case CodeEngineConnectionProgressStatus.ChatClosed:
                case CodeEngineConnectionProgressStatus.FTUStarted:
                case CodeEngineConnectionProgressStatus.FTUClosed:
                case CodeEngineConnectionProgressStatus.Authenticating:
                case CodeEngineConnectionProgressStatus.WaitingforthePermission:
                case CodeEngineConnectionProgressStatus.AuthenticationCancelled:
                case CodeEngineConnectionProgressStatus.PermissionDenied:
                case CodeEngineConnectionProgressStatus.AuthenticationSuccess:
                // The listed statuses, and any other value, are received but not acted on.
                default:
                    //Ignore these messages for now
                    break;
            }
        }

        /// <summary>
        /// Replaces the third field with "***" only for ReconnectionAttempt messages, where that
        /// field carries the session key. Every other line is rejoined unchanged. Example:
        /// "ReconnectionAttempt|PH_a_PV_b|key|id" becomes "ReconnectionAttempt|PH_a_PV_b|***|id".
        /// </summary>
        private string MaskPipeDataForLog(string line)
        {
            var tokens = line.Split('|');
            if (tokens.Length > 2 && Enum.TryParse(tokens[0], out CodeEngineConnectionProgressStatus status) && status == CodeEngineConnectionProgressStatus.ReconnectionAttempt)
                tokens[2] = "***";
            return string.Join("|", tokens);
        }

        /// <summary>
        /// Matches phrases in the flow text without regard to case, and the first match wins.
        /// "first frame rendered" hands the stored timing to the database call. "channel-0 remote
        /// connected" records the proxy pairing time in milliseconds to two decimals; for example,
        /// 1234.567 ms is stored as "1234.57".
        /// </summary>
        private void ProcessConnectionFlowUpdateMessage(string hostMachineID, string pipeMsg)
        {
            if (pipeMsg.ToLower().Contains("first frame rendered"))
            {
                try
                {
                    if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo tmpPerformanceConnection))
                    {
                        // Task.Run returns at once, so the database call does not hold up the
                        // pipe-reading loop.
                        Task.Run(() =>
                        {
                            CallPerformanceConnectionTimeDB(hostMachineID, tmpPerformanceConnection, string.Empty);
                        });
                    }
                    else
                    {
                        Log.WriteLogFile("##############Start time not found for host " + hostMachineID);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("##############ex @ calculating performance connection time  " + ex.ToString());
                }
            }
            else if (pipeMsg.ToLower().Contains("channel-0 remote connected"))
            {
                try
                {
                    if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo tmpPerformanceConnection))
                    {
                        TimeSpan ts = DateTime.UtcNow - tmpPerformanceConnection.StartTime;
                        double timeTaken = ts.TotalMilliseconds;
                        tmpPerformanceConnection.ProxyPairTime = timeTaken.ToString("F2");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("##############ex @ calculating ProxyPairTime  " + ex.ToString());
                }
            }
        }
    }
}
