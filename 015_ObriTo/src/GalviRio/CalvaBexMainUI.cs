/*
 * Builds the option set for launching an external performance viewer (the codec engine) for one
 * remote host, turns it into a command line, and handles the status messages that viewer sends
 * back over a named pipe. GetPerformanceConnectionCommandLineArgs gathers values from the INI
 * configuration, the host model, the host details object and per-user permissions, using the small
 * helpers below to map flags into numeric modes. ConstructCommandLineForCodecEngine serialises
 * every non-empty property by reflection, and ParseCommandLineString reads that format back.
 * StartPipeConnectionWithCodecEngine reads pipe lines and passes each to
 * ProcessPipeDataFromCodecEngine, which pulls the host id out of the "PH_..._PV_" machine id and
 * dispatches to ProcessCodecEngineConnectionStatus. The ProxyIndex value that the pipe handler
 * writes per machine id is read back the next time the arguments are built.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;

namespace GalviRio
{
    public partial class CalvaBexMainUI
    {
        #region Private Methods

        /// <summary>
        /// Collects every launch option for the viewer into one
        /// PerformanceConnectionCommandLineArgs. Values come from four places: global and per-user
        /// INI keys, the RemoteHostModel (user name, machine id, Flag2, Flag3 and Flag12), the
        /// PerformanceHostDetails returned for the connection, and permission keys that are read
        /// only for an enterprise sub user. Nothing is launched or written to the INI file here;
        /// the only side effect is a log line naming the proxy index. The result is usually passed
        /// to ConstructCommandLineForCodecEngine.
        /// </summary>
        private PerformanceConnectionCommandLineArgs GetPerformanceConnectionCommandLineArgs(PerformanceHostDetails performanceHostDetailsObj, RemoteHostModel codecHostItem)
        {
            // This value becomes the suffix of machineId ("PH_" + MachineID + "_PV_" + this),
            // which ProcessPipeDataFromCodecEngine later cuts apart to recover the host id.
            string codeEngineVersion = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");

            string perfToken = GetLoggedInToken();

            // The web launcher supplies its own idle timeout; any other product reads the
            // "Inactivity" key from the general settings section.
            string perfInactivityTimeout = ProductInfo.IsWebLauncher ? ZaldaRio.WebLauncher.GetInstance.sessionIdleTimeOut : ConfigurationIniFile.GetInstance.Read("Inactivity", "General Settings");

            string loggedInUser = GetLoggedInUserName();

            bool autoRecordingEnabled = false;
            string autoRecordingPath = string.Empty;
            GetAutoRecordingInfo(loggedInUser, ref autoRecordingEnabled, ref autoRecordingPath);

            string autoLoginValue = ConfigurationIniFile.GetInstance.Read(loggedInUser, "AWL");
            // When ObjUt.User is true, auto-login is decided per host by Flag3 == "1". Otherwise
            // it comes from the logged-in user's "AWL" key. Any other value, including an empty
            // one, turns it off.
            bool perfEnableAutoLogin = ObjUt.User ? (codecHostItem.Flag3 == "1") : (autoLoginValue == "1");

            string recordingPath = GetViewerRecordingPath(loggedInUser);

            if (string.IsNullOrEmpty(autoRecordingPath))
                autoRecordingPath = "0";

            int perfInactivityTimeoutValue = 0;

            // A value of exactly "1440" leaves the timeout at 0, the same result as an empty or
            // non-numeric string, because TryParse writes 0 when it fails. For example, "30" gives
            // 30, and both "abc" and "1440" give 0.
            if (perfInactivityTimeout != "1440")
                int.TryParse(perfInactivityTimeout, out perfInactivityTimeoutValue);

            string perfViewerName = System.Environment.MachineName;

            // The user's "AT" key, when it is non-blank, replaces the host's own user name as the
            // token owner. When it is blank, the host's UserName is kept.
            string owner = ConfigurationIniFile.GetInstance.Read(loggedInUser, "AT");

            string perfTokenOwner = codecHostItem.UserName;

            if (!string.IsNullOrWhiteSpace(owner) && perfTokenOwner != owner)
            {
                perfTokenOwner = owner;
            }

            bool perfEnableUDP = true;
            // A global "disable_p2p" of "1" forces UDP off whatever the host details say. Any
            // other value defers to performanceHostDetailsObj.enableUDP.
            string disable_p2pKeyVal = ConfigurationIniFile.GetInstance.Read("disable_p2p", "General Settings");
            if (disable_p2pKeyVal == "1")
            {
                perfEnableUDP = false;
            }
            else
            {
                perfEnableUDP = performanceHostDetailsObj.enableUDP;
            }
            // These defaults are the values sent for every user who is not an enterprise sub user.
            // Only the sub-user branch below reads per-user permission keys and overrides them.
            int perfEnableFileTransfer = 1, perfEnableUniversalClipboard = 1;
            bool isFileTransferEnabled = true, isClipboardEnabled = true, performanceEnablePrintOption = true, isRebootEnabledForUser = true;
            bool isAutoRecordingEnabledForUser = true, isResumeSoundEnabled = true, isSessionRecordConfigureScreenEnabled = false;
            bool isViewOnlyModeEnabled = false, isStartPauseRecordingEnabled = true, isSendKeyCombinationsEnabled = false, isShowPartnerCursorEnabled = false;
            bool isBlockRemoteInputsEnabled = true;
            string product = GetUserTypeInfoForPerformance();
            // The comparison with "sub user" ignores case. It applies only when ObjUt.User is
            // false and the product string is non-empty.
            bool isEntSubUser = !ObjUt.User && (!string.IsNullOrEmpty(product) && (product.ToLower() == "sub user"));
            if (isEntSubUser)
            {
                //File Query param - FTAllowed
                string isFileTransferEnabledVal = ConfigurationIniFile.GetInstance.Read("FTAllowed", loggedInUser);
                // Every permission in this block follows the same rule: it is on unless its key
                // reads exactly "0". A missing or empty key therefore turns the feature on. That
                // includes view-only mode, send-key combinations and the partner cursor, which
                // default to off for other users.
                isFileTransferEnabled = (!(isFileTransferEnabledVal == "0"));

                string isClipboardEnabledVal = ConfigurationIniFile.GetInstance.Read("web_copy_paste", loggedInUser);
                isClipboardEnabled = (!(isClipboardEnabledVal == "0"));

                //Reboot Option - RemoteReboot
                string isRebootEnabledForUserVal = ConfigurationIniFile.GetInstance.Read("RemoteReboot", loggedInUser);
                isRebootEnabledForUser = (!(isRebootEnabledForUserVal == "0"));

                //Print Option - remote_print
                string performanceEnablePrintOptionVal = ConfigurationIniFile.GetInstance.Read("remote_print", loggedInUser);
                performanceEnablePrintOption = (!(performanceEnablePrintOptionVal == "0"));

                //Recording Option - session_recording
                string isAutoRecordingEnabledForUserVal = ConfigurationIniFile.GetInstance.Read("session_recording", loggedInUser);
                isAutoRecordingEnabledForUser = (!(isAutoRecordingEnabledForUserVal == "0"));

                string isRemoteSoundEnabledVal = ConfigurationIniFile.GetInstance.Read("ResumeSound", loggedInUser);
                isResumeSoundEnabled = (!(isRemoteSoundEnabledVal == "0"));

                //Viewonly option - access_control_viewonly
                string isViewOnlyModeEnabledforUser = ConfigurationIniFile.GetInstance.Read("access_control_viewonly", loggedInUser);
                isViewOnlyModeEnabled = (!(isViewOnlyModeEnabledforUser == "0"));

                //session Recording Screen - stop_pause_session_recording
                string isStartPauseRecordingEnabledVal = ConfigurationIniFile.GetInstance.Read("stop_pause_session_recording", loggedInUser);
                isStartPauseRecordingEnabled = (!(isStartPauseRecordingEnabledVal == "0"));

                //Send key combinations - send_key_combinations
                string isSendKeyCombinationsEnabledVal = ConfigurationIniFile.GetInstance.Read("send_key_combinations", loggedInUser);
                isSendKeyCombinationsEnabled = (!(isSendKeyCombinationsEnabledVal == "0"));

                //Show pertner cursor - show_partner_cursor
                string isShowPartnerCursorEnabledVal = ConfigurationIniFile.GetInstance.Read("show_partner_cursor", loggedInUser);
                isShowPartnerCursorEnabled = (!(isShowPartnerCursorEnabledVal == "0"));

                //"Block Remote inputs option - web_block_remote_input
                string blockRemoteInputsForUserVal = ConfigurationIniFile.GetInstance.Read("web_block_remote_input", loggedInUser);
                isBlockRemoteInputsEnabled = (!(blockRemoteInputsForUserVal == "0"));


                // Auto-recording is overridden only when this key is present. "1" turns it on, and
                // any other non-empty value turns it off, replacing what GetAutoRecordingInfo
                // returned.
                string performanceEnableAutoRecordingVal = ConfigurationIniFile.GetInstance.Read("autostart_session_recording", loggedInUser);
                if (!string.IsNullOrEmpty(performanceEnableAutoRecordingVal))
                {
                    autoRecordingEnabled = (performanceEnableAutoRecordingVal == "1" ? true : false);
                }
            }

            string flag12BHS = string.Empty, flag12BRI = string.Empty, flag12Sound = string.Empty, flag12LockScreen = string.Empty, flag12ViewOnly = string.Empty, flag12FT = string.Empty, flag12UC = string.Empty;

            // File transfer and clipboard modes, and the Flag12 policy values, are worked out only
            // when ObjUt.User is false. When it is true, both modes stay at 1 and all Flag12
            // strings stay empty, so the policy-based fields further down fall back to their
            // defaults.
            if (!ObjUt.User)
            {
                //handle FT Mode
                perfEnableFileTransfer = GetEnableFileTransferModeValue(performanceHostDetailsObj.policyUniqueId, performanceHostDetailsObj.enableFT, isFileTransferEnabled);

                //Flag12 values parsing is moved here because FT flag value needs to be updated here
                FetchFlag12ValuesForPerformanceConnection(codecHostItem, out flag12BHS, out flag12BRI, out flag12Sound, out flag12LockScreen, out flag12ViewOnly, out flag12FT, out flag12UC);

                // The clipboard reuses the file-transfer mode mapping, with Flag12 "uc" standing
                // in for the host's FT flag. For example, with a policy id present, uc "2" and
                // clipboard allowed for the user, the mapping returns 3.
                var FTBasedOnFlag12Setting = (flag12UC!="2");
                perfEnableUniversalClipboard = GetEnableFileTransferModeValue(performanceHostDetailsObj.policyUniqueId, FTBasedOnFlag12Setting, isClipboardEnabled);
            }

            //Start of Enable Web Launcher
            string perfWebLauncherValue = string.Empty;
            // The application launcher sends "1" and the zip launcher sends "2". Any other product
            // leaves this empty, and ConstructCommandLineForCodecEngine then leaves webLauncher
            // out of the command line.
            if (ProductInfo.IsApplicationLauncher)
            {
                perfWebLauncherValue = "1";
            }
            else if (ProductInfo.IsZipLauncher)
            {
                perfWebLauncherValue = "2";
            }
            //End Of Enable Web Launcher

            string sessionQualityModeVal = GetDisplayQualityMode(loggedInUser, isEntSubUser);

            string isScheduledAccess = string.Empty,BHSBRIScheduledAccess = string.Empty, scheduledStartTime = string.Empty, scheduledEndTime = string.Empty, sessionDisconnectOnSheduleEnd = string.Empty, notifyUserBeforeSessionEnd = string.Empty;
            // The schedule fields are filled only for scheduler items. For other hosts they stay
            // empty strings and are likewise left out of the command line.
            if (codecHostItem.IsSchedulerItem)
            {
                isScheduledAccess = "1"; //Only Scheduler Item
                SchedulerListOperations.GetInstance.GetSchedulerDetailsForCodecCmdArgs(codecHostItem, performanceHostDetailsObj.policyUniqueId, ref BHSBRIScheduledAccess, ref scheduledStartTime, ref scheduledEndTime, ref sessionDisconnectOnSheduleEnd, ref notifyUserBeforeSessionEnd);
            }

            // The proxy index is stored in an INI section named after the host's machine id. The
            // ProxyIndex pipe message writes it, so a relaunch after that message picks up the
            // newer index. A blank value becomes "0".
            string proxyIndex = ConfigurationIniFile.GetInstance.Read("ProxyIndex", codecHostItem.MachineID);
            if(string.IsNullOrWhiteSpace(proxyIndex))
            {
                proxyIndex = "0";
            }

            Log.WriteLogFile($"###Best Proxy - While launching codecviewer- Proxy number [{proxyIndex}]");

            // Several fields combine a user permission with a Flag12 policy value. For example,
            // enableBlockRemoteInput is 0 when the user permission is off, and otherwise takes the
            // GetPolicyOrDeploymentValue result. viewOnlyMode is 1 whenever the user flag is set.
            // When it is not, valuePresentInDeployment is false, so only Flag12 "2" or "3" change
            // it from the Disabled default. enableClassicWhiteboard is 1 only when
            // VersionCheckForHostWhiteBoardMsgSupport returns true for the host OS and version.
            return new PerformanceConnectionCommandLineArgs()
            {
                enableConsole = 1,
                appMode = "viewer",
                url = performanceHostDetailsObj.serverUrl,
                useSSL = performanceHostDetailsObj.useSSL ? 1 : 0,
                userName = codecHostItem.UserName,
                machineId = "PH_" + codecHostItem.MachineID + "_PV_" + codeEngineVersion,
                machineDesc = codecHostItem.HostName,
                token = perfToken,
                enableUDP = perfEnableUDP ? 1 : 0,
                enableClipboard = performanceHostDetailsObj.enableClipboard ? 1 : 0,
                udpSwitchingDelay = 3,
                enableFileTransfer = perfEnableFileTransfer,
                enableUniversalClipboard = perfEnableUniversalClipboard,
                enableRemotePrint = performanceEnablePrintOption ? 1 : 0,
                hostIP = GetHostPublicIp(codecHostItem.Flag2),
                tokenOwner = perfTokenOwner,
                sessionKey = GetPerformanceViewerSessionKey(performanceHostDetailsObj.sessionKey),
                connectionId = performanceHostDetailsObj.connectionId,
                remoteVersion = performanceHostDetailsObj.hostVersion,
                viewerName = perfViewerName,
                parentProcessId = 0,
                hardwareStatus = this.PerformanceHardWareStatus,
                enableChat = performanceHostDetailsObj.enableChat ? 1 : 0,
                enableWhiteboard = performanceHostDetailsObj.enableWhiteboard ? 1 : 0,
                enableRecording = isAutoRecordingEnabledForUser ? 1 : 0,
                enableBHS = GetPolicyOrDeploymentValue(flag12BHS, true, PolicyDeploymentMode.Enabled),
                enableTakeScreenshot = performanceHostDetailsObj.enableTakeScreenshot ? 1 : 0,
                enableBlockRemoteInput = isBlockRemoteInputsEnabled ? GetPolicyOrDeploymentValue(flag12BRI, true, PolicyDeploymentMode.Enabled) : 0,
                enableRestart = isRebootEnabledForUser ? 1 : 0,
                inactivityTimeout = perfInactivityTimeoutValue,
                enableAutoLogin = perfEnableAutoLogin ? 1 : 0,
                enableRemoteSound = isResumeSoundEnabled ? GetPolicyOrDeploymentValue(flag12Sound, true, PolicyDeploymentMode.Enabled) : 0,
                enableLockOnSessionEnd = GetPolicyOrDeploymentValue(flag12LockScreen, true, PolicyDeploymentMode.Enabled),
                enableAutoRecording = autoRecordingEnabled ? 1 : 0,
                attendedAccess = 0,
                deploymentId = performanceHostDetailsObj.deploymentId,
                policyId = performanceHostDetailsObj.policyUniqueId,
                recordingPath = recordingPath,
                encryptKeySelectMode = (codecHostItem.HostOS == 2) ? "1" : string.Empty,
                enableClassicFT = 1, // 1 - user has premission to start classic viewer if v2 version is not responding
                enableClassicWhiteboard = (VersionCheckForHostWhiteBoardMsgSupport(codecHostItem.HostOS, codecHostItem.iHostVersion)) ? 1 : 0,
                enableScheduledAccess = isScheduledAccess, //scheduler remote connect
                enableBHSBRIScheduledAccess = BHSBRIScheduledAccess,
                scheduledStartTime = scheduledStartTime,
                scheduledEndTime = scheduledEndTime,
                sessionDisconnectOnSheduleEnd = sessionDisconnectOnSheduleEnd,
                notifyUserBeforeSessionEnd = notifyUserBeforeSessionEnd,
                uiProcessId = Process.GetCurrentProcess().Id,
                eventPrefix = PredefinedGlobalEvents.PrefixForGlobalEvents,
                proxyIndex = proxyIndex,
                viewOnlyMode = isViewOnlyModeEnabled == true ? 1 : GetPolicyOrDeploymentValue(flag12ViewOnly, false, PolicyDeploymentMode.Disabled),
                stopPauseSessionRecording = isStartPauseRecordingEnabled ? 1 : 0,
                sessionQualityMode = sessionQualityModeVal,
                sendKeyCombinations = isSendKeyCombinationsEnabled ? 1 : 0,
                showPartnerCursor = isShowPartnerCursorEnabled ? 1 : 0,
                webLauncher= perfWebLauncherValue
            };
        }

        /// <summary>
        /// Returns "1" when the global SelectedQuality is "quality" and "2" when it is "speed",
        /// after trimming. Any other value, or a missing one, gives "0". For an enterprise sub
        /// user, a non-empty per-user "session_quality_mode" replaces that result as it stands,
        /// without being checked or mapped.
        /// </summary>
        private string GetDisplayQualityMode(string userName, bool isEntSubUser)
        {
            string isDisplayQualityEnabledForUser = "0";
            string selectedQualityMode = ConfigurationIniFile.GetInstance.Read("SelectedQuality", "General Settings");

            if (!string.IsNullOrEmpty(selectedQualityMode))
            {
                selectedQualityMode = selectedQualityMode.Trim();
                if (selectedQualityMode == "quality")
                {
                    isDisplayQualityEnabledForUser = "1";
                }
                else if (selectedQualityMode == "speed")
                {
                    isDisplayQualityEnabledForUser = "2";
                }
            }
            if (isEntSubUser)
            {
                string basedOnUserPermissionValue = ConfigurationIniFile.GetInstance.Read("session_quality_mode", userName);

                if (!string.IsNullOrEmpty(basedOnUserPermissionValue))
                {
                    isDisplayQualityEnabledForUser = basedOnUserPermissionValue;
                }
            }

            return isDisplayQualityEnabledForUser;
        }

        private void FetchFlag12ValuesForPerformanceConnection(RemoteHostModel codecHostItem, out string flag12BHS, out string flag12BRI, out string flag12Sound, out string flag12LockScreen, out string flag12ViewOnly, out string flag12FT, out string flag12UC)
        {
            // Every out value starts empty, so a missing, null or malformed Flag12 leaves all
            // seven empty. Empty values make GetPolicyOrDeploymentValue fall back to its default.
            flag12BHS = string.Empty; flag12BRI = string.Empty; flag12Sound = string.Empty; flag12LockScreen = string.Empty; flag12ViewOnly = string.Empty; flag12FT = string.Empty; flag12UC = string.Empty;

            if (!string.IsNullOrEmpty(codecHostItem.Flag12))
            {
                try
                {
                    // Flag12 holds JSON whose short fields (bhs, bri, rs, ls, vo, ft, uc) are
                    // copied one-for-one. Absent fields become empty strings rather than null.
                    Flag12JsonClass jsonRes = JsonConvert.DeserializeObject<Flag12JsonClass>(codecHostItem.Flag12);
                    if (jsonRes != null)
                    {
                        flag12BHS = jsonRes.bhs ?? string.Empty;
                        flag12BRI = jsonRes.bri ?? string.Empty;
                        flag12Sound = jsonRes.rs ?? string.Empty;
                        flag12LockScreen = jsonRes.ls ?? string.Empty;
                        flag12ViewOnly = jsonRes.vo ?? string.Empty;
                        flag12FT = jsonRes.ft ?? string.Empty;
                        flag12UC = jsonRes.uc ?? string.Empty;
                    }
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Reads the per-user recording folder through the Unicode INI reader and creates the
        /// folder when it does not exist. Creation failures are ignored, so the path is returned
        /// even if the folder could not be made.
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
                    catch
                    {

                    }
                }

                // Trailing backslashes are removed only after the folder check. For example,
                // "D:\Rec\" becomes "D:\Rec". A blank path is returned unchanged and is then
                // skipped when the command line is built.
                recordingPath = recordingPath.TrimEnd('\\');
            }

            return recordingPath;
        }

        /// <summary>
        /// Maps a policy id, a host or policy flag and a user permission to one mode number. With a
        /// policy id, the results are: user allowed and flag on gives 2, user allowed and flag off
        /// gives 3, user denied and flag on gives 4, user denied and flag off gives 5. Without a
        /// policy id, enableFT is ignored and the result is 1 or 0 from the user permission alone.
        /// </summary>
        private int GetEnableFileTransferModeValue(string policyUniqueId, bool enableFT, bool isFTEnabledForUserAccount)
        {
            int perfEnableFileTransfer = 0;
            if (!string.IsNullOrWhiteSpace(policyUniqueId))
            {
                bool performanceEnableFileTransfer = enableFT;

                if (isFTEnabledForUserAccount)
                {
                    if (performanceEnableFileTransfer)
                    {
                        perfEnableFileTransfer = 2;
                    }
                    else
                    {
                        perfEnableFileTransfer = 3;
                    }
                }
                else
                {
                    if (performanceEnableFileTransfer)
                    {
                        perfEnableFileTransfer = 4;
                    }
                    else
                    {
                        perfEnableFileTransfer = 5;
                    }
                }
            }
            else
            {
                //session deployment
                perfEnableFileTransfer = (isFTEnabledForUserAccount == true ? 1 : 0);
            }
            return perfEnableFileTransfer;
        }

        /// <summary>
        /// Turns a Flag12 string into the number sent to the viewer. A blank value returns
        /// defaultValue. "2" and "3" are returned as they are, whatever valuePresentInDeployment
        /// is. "0" gives 4 and "1" gives 5, but only when valuePresentInDeployment is true;
        /// otherwise both give defaultValue. Any other string gives defaultValue. For example,
        /// ("1", true, Enabled) returns 5, and ("1", false, Disabled) returns (int)Disabled.
        /// </summary>
        private int GetPolicyOrDeploymentValue(string flag12Value, bool valuePresentInDeployment, PolicyDeploymentMode defaultValue)
        {
            if (string.IsNullOrWhiteSpace(flag12Value))
                return (int)defaultValue;

            switch (flag12Value)
            {
                case "0":
                    if (!valuePresentInDeployment)
                    {
                        return (int)defaultValue;
                    }
                    // Leaving the switch here reaches the final return of 4, so "0" with
                    // valuePresentInDeployment true yields 4.
                    break; // only policy
                case "1":
                    if (!valuePresentInDeployment)
                    {
                        return (int)defaultValue;
                    }
                    return 5; // policy and deployment
                case "2":
                    return 2;
                case "3":
                    return 3;
                default:
                    return (int)defaultValue;
            }

            return 4;
        }

        private string GetHostPublicIp(string hostPublicIPWithPort)
        {
            string hostPublicIP = "127.0.0.1";
            if (!string.IsNullOrEmpty(hostPublicIPWithPort))
            {
                string[] ipParts = hostPublicIPWithPort.Split(':');
                if (ipParts.Length > 0)
                {
                    hostPublicIP = ipParts[0];
                }
            }
            return hostPublicIP;
        }

        /// <summary>
        /// Decrypts the host's session key and re-encodes it as Base64. If the input is blank, or
        /// the decryption yields a blank key, the result is an empty string, and the sessionKey
        /// option is then omitted from the command line.
        /// </summary>
        private string GetPerformanceViewerSessionKey(string sessionKey)
        {
            string perfSessionKey = string.Empty;
            string key = string.Empty;
            if (!string.IsNullOrWhiteSpace(sessionKey))
            {
                key = CredentialManager.Instance.AESDecryptedV2Key(sessionKey);
            }
            if (!string.IsNullOrWhiteSpace(key))
            {
                perfSessionKey = CredentialManager.Instance.EnocdeToBase64String(key);
            }
            return perfSessionKey;
        }

        /// <summary>
        /// Writes one " --name=value" pair per public property, in the order GetProperties returns
        /// them, and trims the leading space from the result. Null and whitespace-only values are
        /// skipped, so empty strings such as enableScheduledAccess vanish, while an int 0 is still
        /// written as "0".
        /// </summary>
        private string ConstructCommandLineForCodecEngine(PerformanceConnectionCommandLineArgs config)
        {
            StringBuilder commandLine = new StringBuilder();
            PropertyInfo[] properties = typeof(PerformanceConnectionCommandLineArgs).GetProperties();

            foreach (PropertyInfo property in properties)
            {
                string propertyName = property.Name;
                object propertyValue = property.GetValue(config);

                if (propertyValue != null)
                {
                    string propertyValueString = propertyValue.ToString();
                    if (!string.IsNullOrWhiteSpace(propertyValueString))
                    {
                        // These three values are wrapped in double quotes so they can contain
                        // spaces. ParseCommandLineString reads a quoted value up to the closing
                        // quote but reads an unquoted value only up to the first whitespace. For
                        // example, machineDesc "Office PC" is written as --machineDesc="Office
                        // PC".
                        if (propertyName == nameof(config.machineDesc) || propertyName == nameof(config.recordingPath) || propertyName == nameof(config.viewerName))
                        {
                            commandLine.Append($" --{propertyName}=\"{propertyValueString}\"");
                        }
                        else
                        {
                            commandLine.Append($" --{propertyName}={propertyValueString}");
                        }
                    }
                }
            }

            return commandLine.ToString().TrimStart();
        }

        /// <summary>
        /// Rebuilds a PerformanceConnectionCommandLineArgs from text in the format
        /// ConstructCommandLineForCodecEngine produces. Keys must match property names exactly,
        /// including case. Unknown keys, read-only properties and values that fail to convert are
        /// skipped one by one, so a partly filled object is returned rather than an error. Blank
        /// input returns an object with default values.
        /// </summary>
        public PerformanceConnectionCommandLineArgs ParseCommandLineString(string commandLine)
        {
            PerformanceConnectionCommandLineArgs config = new PerformanceConnectionCommandLineArgs();

            try
            {
                if (string.IsNullOrWhiteSpace(commandLine))
                    return config;

                // The key is one run of word characters. The value is either a quoted string with
                // no inner quote or a run of non-whitespace characters, so an unquoted value with
                // a space is cut short at the space.
                var regex = new Regex(@"--(?<key>\w+)=(?<value>""[^""]*""|\S+)");
                var matches = regex.Matches(commandLine);

                PropertyInfo[] properties = typeof(PerformanceConnectionCommandLineArgs).GetProperties();

                foreach (Match match in matches)
                {
                    var key = match.Groups["key"].Value;
                    var value = match.Groups["value"].Value;

                    // Remove quotes around the value if present
                    if (value.StartsWith("\"") && value.EndsWith("\"") && value.Length >= 2)
                    {
                        value = value.Substring(1, value.Length - 2);
                    }

                    // Find the matching property by name
                    var prop = properties.FirstOrDefault(p => p.Name == key);
                    if (prop != null && prop.CanWrite)
                    {
                        try
                        {
                            // Nullable properties are converted to their underlying type. Enums
                            // are matched by name, ignoring case. Everything else goes through
                            // Convert.ChangeType, which throws for text such as "abc" into an int;
                            // that property is then left unset by the empty catch.
                            var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                            object convertedValue;

                            if (targetType.IsEnum)
                                convertedValue = Enum.Parse(targetType, value, true);
                            else
                                convertedValue = Convert.ChangeType(value, targetType);

                            prop.SetValue(config, convertedValue);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("E @ ParseCommandLineString : " + ex.ToString());
            }
            return config;
        }

        /// <summary>
        /// Runs a blocking loop, so it needs a thread of its own. Each pass creates a
        /// single-instance, message-mode server pipe, registers it through
        /// UpdateCodeEnginePipeDetails, and waits for the viewer to connect. It then reads lines
        /// until the host is no longer marked connected or the pipe drops. Disposing the
        /// StreamReader also disposes the pipe. The checks after the read loop decide what happens
        /// next: return when the host is disconnected, leave when the pipe still reports connected,
        /// and otherwise create a new pipe and wait again.
        /// </summary>
        private void StartPipeConnectionWithCodecEngine(string pipeName, string hostMachineID)
        {
            try
            {
                while (true)
                {
                    Log.WriteLogFile("Pipe Connection with CodecEngine : " + pipeName);
                    NamedPipeServerStream serverPipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxNumberOfServerInstances: 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                    UpdateCodeEnginePipeDetails(serverPipe, hostMachineID);

                    // WaitForConnection blocks this thread until a client opens the pipe; the
                    // Asynchronous option does not change that.
                    serverPipe.WaitForConnection();

                    Log.WriteLogFile("Pipe Connection with CodecEngine Accepted: " + pipeName);

                    using (StreamReader reader = new StreamReader(serverPipe))
                    {
                        while (IsCodecEngineConnected(hostMachineID) && serverPipe?.IsConnected == true)
                        {
                            try
                            {
                                // ReadLine returns null once the stream ends, and null, empty or
                                // whitespace lines all lead to the 10 ms sleep instead of
                                // processing. Only the first '|' field (the status) is logged, not
                                // the rest of the message.
                                string message = reader.ReadLine();
                                if (!string.IsNullOrWhiteSpace(message))
                                {
                                    Log.WriteLogFile("Pipe Data from CodecEngine : " + message.Split('|')[0]);
                                    ProcessPipeDataFromCodecEngine(message);
                                }
                                else
                                {
                                    Thread.Sleep(10);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception during one read is logged and the loop checks its
                                // conditions again, so one bad read does not end the connection.
                                Log.WriteLogFile("E @ StartPipeConnectionWithCodecEngine 1 : " + ex.ToString());
                            }
                        }
                    }
                    if (serverPipe == null)
                    {
                        Log.WriteLogFile("Pipe Connection with CodecEngine Closed 1: " + pipeName);
                        return;
                    }
                    else if (!IsCodecEngineConnected(hostMachineID))
                    {
                        Log.WriteLogFile("Pipe Connection with CodecEngine Closed 2: " + pipeName);
                        return;
                    }
                    else
                    {
                        if (serverPipe.IsConnected)
                        {
                            break;
                        }
                        else
                        {
                            Log.WriteLogFile("Pipe Connection with CodecEngine Closed 3: " + pipeName + ", Retrying...");
                        }
                    }
                }
                Log.WriteLogFile("Pipe Connection with CodecEngine Closed 4: " + pipeName);

            }
            catch(Exception ex)
            {
                Log.WriteLogFile("E @ StartPipeConnectionWithCodecEngine : " + ex.ToString());
            }
        }

        /// <summary>
        /// Expects at least three '|' fields in the form "Status|UniqueID|...". The UniqueID has
        /// the machineId form built in GetPerformanceConnectionCommandLineArgs. For example,
        /// "PH_abc123_PV_5" gives a start of 0+3=3 and an end of 9, so the host id is "abc123".
        /// </summary>
        private void ProcessPipeDataFromCodecEngine(string message)
        {
            try
            {
                //["Status"|"UniqueID"|"ErrorCode"|"Error Msg", ..., ...]
                string[] objData = message.Split('|');
                if (objData.Length > 2)
                {
                    string status = objData[0];
                    string uniqueID = objData[1];
                    int machineIdStart = uniqueID.IndexOf("PH_") + 3;
                    int machineIdEnd = uniqueID.IndexOf("_PV");
                    var codecUniqueId = uniqueID.Substring(machineIdStart, machineIdEnd - machineIdStart);
                    if (!string.IsNullOrEmpty(codecUniqueId))
                    {
                        // The status must be an exact CodeEngineConnectionProgressStatus member
                        // name, because this Enum.Parse overload is case-sensitive. An unknown
                        // name throws and is logged by the catch below, and that message is
                        // dropped.
                        CodeEngineConnectionProgressStatus connectionStatus = (CodeEngineConnectionProgressStatus)Enum.Parse(typeof(CodeEngineConnectionProgressStatus), status);
                        ProcessCodecEngineConnectionStatus(connectionStatus, codecUniqueId, message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ProcessPipeDataFromCodecEngine : " + ex.ToString());
            }

        }

        /// <summary>
        /// Dispatches one viewer status for the host id taken from the pipe message. pipeMsg is the
        /// full original line, so some cases read extra '|' fields from index 2 onward. Several
        /// statuses are listed only so they are known to be ignored.
        /// </summary>
        private void ProcessCodecEngineConnectionStatus(CodeEngineConnectionProgressStatus statusType, string hostMachineID, string pipeMsg)
        {
            switch (statusType)
            {
                case CodeEngineConnectionProgressStatus.ConnectionSuccess:
                    UpdateHostItemPipeMessage(statusType, hostMachineID);
                    UpdatePerformanceConnectionSuccess(hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.SetStartTime:
                    Log.WriteLogFile("First frame received in Codec");
                    // Ping results go out only when a codec engine connection record exists for
                    // this host; without one, the status is just logged.
                    CodeEngineConnectionDetails codeEngineObj = GetCodeEngineConnectionDetailsFromList(hostMachineID);
                    if (codeEngineObj != null)
                        SendViewerPingResultsOfServer(hostMachineID, codeEngineObj.UserTopic, codeEngineObj.isHostServiceDeepIntegrated);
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
                    // The viewer status is forwarded as the older
                    // ConnectionProgressStatus.InvalidToken in the same "status|id" form, so the
                    // shared pipe-message handler processes it, and the connection is then marked
                    // failed.
                    string message = ConnectionProgressStatus.InvalidToken.ToString() + "|" + hostMachineID;
                    OnPipeMessageReceivedFromPerfViewer(message);
                    UpdatePerformanceConnectionFailed(hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.LaunchClassicFT:
                    var codecHostItem = GetHosItemWithMachineID(hostMachineID);
                    if (codecHostItem != null)
                    {
                        // The file transfer window is launched on the WPF dispatcher because this
                        // code runs on the pipe-reading thread. When there is no current
                        // Application, the call is skipped.
                        Application.Current?.Dispatcher.Invoke(delegate
                        {
                            LaunchFileTransferForCodec(codecHostItem);
                        });
                    }
                    break;
                case CodeEngineConnectionProgressStatus.LaunchClassicWhiteBoard:
                    CodeEngineConnectionDetails codeWhiteBoardObj = GetCodeEngineConnectionDetailsFromList(hostMachineID);
                    if (codeWhiteBoardObj != null)
                    {
                        var responseMessageType = ResponseFromHostMessageTo.WhiteBoard;
                        // If a whiteboard request for this host is already pending, the status is
                        // ignored, so repeated messages do not send duplicate start requests.
                        if (IsPreviousHostStateMessageInProgress(hostMachineID, responseMessageType))
                            return;

                        GetHostStateDetails stateObj = new GetHostStateDetails()
                        {
                            HostMachineId = hostMachineID,
                            UserTopic = codeWhiteBoardObj.UserTopic,
                            Resource_Scheduler_Id = codeWhiteBoardObj.Resource_Scheduler_Id,
                            Operation = responseMessageType
                        };

                        // The pending-state entry is added before the start message is sent and
                        // the timer with 5000 is started. That order lets the same pending check
                        // above turn away a second request while this one is in progress.
                        AddDetailsToGetHostStateList(stateObj);

                        SendWhiteBoardStartMessageToRPCHost(codeWhiteBoardObj);
                        StartConnectionTimer(responseMessageType, hostMachineID, 5000);

                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.whiteboard_click, GetHosItemWithMachineID(hostMachineID), "1", "1", "Whiteboard Launched Successfully");
                    }
                    break;
                case CodeEngineConnectionProgressStatus.HostUnlocked:
                    string codecHostName = GetCodecHostNameFromMachineID(hostMachineID);
                    if (!string.IsNullOrEmpty(codecHostName))
                    {
                        CloseWhiteBoardErrorPopup(codecHostName);
                        CloseFileTransferErrorPopup(codecHostName);
                    }
                    break;
                case CodeEngineConnectionProgressStatus.BHS:
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bhs_enable, GetHosItemWithMachineID(hostMachineID), "1", "1", "bhs enabled Successfully");
                    break;
                case CodeEngineConnectionProgressStatus.BRI:
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bri_enable, GetHosItemWithMachineID(hostMachineID), "1", "1", "bri enabled Successfully");
                    break;
                case CodeEngineConnectionProgressStatus.RTT:
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_round_trip, GetHosItemWithMachineID(hostMachineID), "1", "1", "", "", "RttValue");
                    break;
                case CodeEngineConnectionProgressStatus.ShowSessionStartNotification:
                    string[] startObj = pipeMsg.Split('|');
                    // Field 2, when present, is the "0"/"1" unlock choice. A shorter message
                    // passes an empty string. The notification is shown only when the host item
                    // can be found.
                    string unlockIfNeeded = startObj.Length > 2 ? startObj[2] : string.Empty; //0-False, 1-True
                    RemoteHostModel codecHostItemStart = GetHosItemWithMachineID(hostMachineID);
                    if (codecHostItemStart != null)
                    {
                        DisplaySessionStartNotification(codecHostItemStart.HostName, unlockIfNeeded);
                    }
                    break;

                case CodeEngineConnectionProgressStatus.ShowSessionEndNotification:
                    string[] endObj = pipeMsg.Split('|');
                    string lockIfNeeded = endObj.Length > 2 ? endObj[2] : string.Empty; //0-False, 1-True
                    RemoteHostModel codecHostItemEnd = GetHosItemWithMachineID(hostMachineID);
                    if (codecHostItemEnd != null)
                    {
                        DisplaySessionEndNotification(codecHostItemEnd.HostName, lockIfNeeded);
                    }
                    break;

                case CodeEngineConnectionProgressStatus.ReconnectionAttempt:
                {
                    // Fields 2, 3 and 4 carry the new session key, connection id and best proxy,
                    // and any missing field becomes an empty string. The timing record is tagged
                    // with error code 101, "Reconnection", before the new attempt starts.
                    Log.WriteLogFile("Reconnection Attempt Request Received, MachineID: " + hostMachineID);
                    string[] reconnectionObj = pipeMsg.Split('|');
                    string SessionKey = reconnectionObj.Length > 2 ? reconnectionObj[2] : string.Empty;
                    string ConnectionId = reconnectionObj.Length > 3 ? reconnectionObj[3] : string.Empty;
                    string BestProxy = reconnectionObj.Length > 4 ? reconnectionObj[4] : string.Empty;
                    RemoteHostModel codecHostItem = GetHosItemWithMachineID(hostMachineID);
                    if (codecHostItem != null)
                    {
                        PerformanceReconnection reconnectionDetails = new PerformanceReconnection()
                        {
                            sessionKey = SessionKey,
                            connectionId = ConnectionId,
                            bestProxy = BestProxy
                        };

                        if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo info))
                        {
                            info.ErrorCode = 101;
                            info.ErrorDescription = "Reconnection";
                        }

                        // The reconnect runs on its own STA background thread, which blocks until
                        // ConnectToPerformanceHost finishes, so the pipe-reading loop is not held
                        // up.
                        Thread codecThread = new Thread(delegate ()
                        {
                            Task.Run(async () =>
                            {
                                await ConnectToPerformanceHost(codecHostItem, reconnectionDetails);
                            }).Wait(); // Blocks current thread until work is completed
                        });

                        codecThread.SetApartmentState(ApartmentState.STA);
                        codecThread.IsBackground = true;
                        codecThread.Start();
                    }
                    else
                    {
                        Log.WriteLogFile("Host Item not found for Reconnection Attempt, item may not exists or offline, MachineID: " + hostMachineID);
                    }

                    // The reconnection time is updated even when the host item was not found.
                    UpdatePerformanceReconnectionTime(hostMachineID);
                    break;
                }
                case CodeEngineConnectionProgressStatus.ProxyIndex:
                    string[] PIObj = pipeMsg.Split('|');
                    // Field 2 is an error text and field 3 is the new proxy index. The index is
                    // stored under the host's machine id section, with "0" when blank, for
                    // GetPerformanceConnectionCommandLineArgs to read on the next launch.
                    string errorMsg = PIObj.Length > 2 ? PIObj[2] : string.Empty;
                    string proxyIndexResult = PIObj.Length > 3 ? PIObj[3] : string.Empty;
                    Log.WriteLogFile($"###Best Proxy -Changing best Proxy : ProcessCodecEngineConnectionStatus , MAC ID: {hostMachineID}, Error Msg: {errorMsg}, Proxy Index {proxyIndexResult}");
                    if(!string.IsNullOrWhiteSpace(proxyIndexResult))
                    {
                        ConfigurationIniFile.GetInstance.Write("ProxyIndex", proxyIndexResult, hostMachineID);
                    }
                    else
                    {
                        ConfigurationIniFile.GetInstance.Write("ProxyIndex", "0", hostMachineID);
                    }

                    if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo info1))
                    {
                        info1.ErrorCode = 102;
                        info1.ErrorDescription = "Connected with 2nd/other proxy";
                    }                    

                    CodeEngineConnectionDetails codeEngineObject = GetCodeEngineConnectionDetailsFromList(hostMachineID);
                    if (codeEngineObject != null)
                    {
                        // The current pipe connection is stopped before any relaunch, so the old
                        // viewer's pipe is closed first whichever path follows.
                        StopCodecEnginePipeConnection(codeEngineObject, true);
                        Log.WriteLogFile($"###Best Proxy - Stopped Pipe Connection to restart with new Proxy Index");
                    }

                    int intvalue = 0;
                    // A missing or non-numeric index parses to 0 and so never triggers the
                    // classic-viewer switch. For example, index "3" with IsDualConnectButton false
                    // and no successful connection yet switches to the classic viewer, while "2"
                    // relaunches the performance viewer.
                    int.TryParse(proxyIndexResult, out intvalue);
                    if (!IsDualConnectButton && intvalue > 2 && codeEngineObject!=null && !codeEngineObject.isConnectionSuccessful)
                    {
                        Log.WriteLogFile("###Best Proxy - Switching to classic viewer as connection not successful and proxy index is more than 2");

                        // The classic viewer is launched on a separate STA thread that is not
                        // marked background. The connection is then marked failed and the method
                        // returns without relaunching the performance viewer.
                        Thread codecThread = new Thread(delegate ()
                        {
                            Log.WriteLogFile("###Best Proxy - Switching to classic viewer");
                            LaunchClassicDesk_CodecNotRespondingInfo(hostMachineID);
                        });

                        codecThread.SetApartmentState(ApartmentState.STA);
                        codecThread.Start();
                        UpdatePerformanceConnectionFailed(hostMachineID);
                        return;
                    }

                    // The relaunch rebuilds the arguments, so it uses the proxy index just
                    // written. Its returned task is not awaited, so this case finishes without
                    // waiting for the connection.
                    ConnectToPerformanceHost(GetHosItemWithMachineID(hostMachineID));
                    Log.WriteLogFile($"###Best Proxy - launching performance Viewer after bestproxy recieved");
                    break;
                case CodeEngineConnectionProgressStatus.ShareMyScreen:
                    var codecShareMyScreenItem = GetHosItemWithMachineID(hostMachineID);
                    ProcessShareMyScreen(codecShareMyScreenItem,false);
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
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Matches flow text without regard to case. "first frame rendered" sends the stored timing
        /// record to CallPerformanceConnectionTimeDB on a pool thread without waiting. "channel-0
        /// remote connected" records how long proxy pairing took. A host with no timing record is
        /// only logged for the first case and ignored for the second.
        /// </summary>
        private void ProcessConnectionFlowUpdateMessage(string hostMachineID, string pipeMsg)
        {       
            if (pipeMsg.ToLower().Contains("first frame rendered"))
            {
                try
                {
                    if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo info))
                    {
                        Task.Run(() =>
                        {
                            CallPerformanceConnectionTimeDB(hostMachineID, info);
                        });
                    }
                    else
                    {
                        Log.WriteLogFile("##############Start time not found for host " + hostMachineID);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("##############ex @ calculating performance connection time  " + e.ToString());
                }
            }
            else if (pipeMsg.ToLower().Contains("channel-0 remote connected"))
            {
                try
                {
                    if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo info))
                    {
                        // ProxyPairTime is the time from StartTime to now in milliseconds, kept to
                        // two decimals. For example, 1234.5678 ms is stored as "1234.57". It is
                        // written into the shared record that the first-frame branch later passes
                        // to the database call.
                        var time = (DateTime.UtcNow) - info.StartTime;
                        var milliseconds = time.TotalMilliseconds;
                        info.ProxyPairTime = milliseconds.ToString("F2");
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("##############ex @ calculating ProxyPairTime  " + e.ToString());
                }
            }            
        }

        #endregion End Of Private Methods
    }
}
