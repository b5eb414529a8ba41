/*
 * Runs the viewer side of codec engine sessions, with one separate codec engine process per remote
 * host. A list guarded by a lock holds each session's details: the process, its named pipe,
 * credentials, connection state and proxy server. Replies from the host (session ID,
 * authentication failure, permission status) are turned into pipe commands to the codec engine, or
 * into "status|machineId" strings passed to OnPipeMessageReceivedFromPerfViewer. A session ends in
 * one of two ways. When the process exits, the Exited event starts a background thread that runs
 * UpdateCodecConnectionClosed. When the viewer cancels, a codecHostExit message goes to the host,
 * the process is killed and the entry is removed.
 */
using IWshRuntimeLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using websocket = WebSocketSharp;
using GalviRio.PopUpWindows;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Clean-up after a codec session ends. The storage check runs on its own STA thread, so
        /// the rest of the teardown does not wait for it.
        /// </summary>
        private void UpdateCodecConnectionClosed(string hostMachineID)
        {
            Thread checkPerformanceCaseThread = new Thread(() =>
            {
                CheckForStorageCleanupForPerformanceAutoRecording();
            });
            checkPerformanceCaseThread.SetApartmentState(ApartmentState.STA);
            checkPerformanceCaseThread.Start();
            
            // The host name is read before the entry is removed on the next line, because
            // GetCodecHostNameFromMachineID looks in the session list first and would otherwise
            // have to fall back to the host item.
            string hostName = GetCodecHostNameFromMachineID(hostMachineID);

            RemoveCodeEngineConnectionDetailsFromList(hostMachineID);
            // Reports the CodecClosed status through the same handler that processes pipe
            // messages, encoded as "<status number>|<machine ID>".
            UpdateHostItemPipeMessage(CodeEngineConnectionProgressStatus.CodecClosed, hostMachineID);
            KillRunningFileTransferForPerformance(hostMachineID);

            string myId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            // For a host ID "H1" and an own ID "V9", the chat window name is "PH_H1_PV_V9_Chat".
            string chatAppName = "PH_" + hostMachineID + "_PV_" + myId + "_Chat";
            CloseChatApp(chatAppName);

            // The popups are found by host name, so this step is skipped when neither the session
            // list nor the host list knew the machine.
            if (!string.IsNullOrEmpty(hostName))
            {
                CloseWhiteBoardPopup(hostName);
                CloseWhiteBoardErrorPopup(hostName);
                CloseFileTransferErrorPopup(hostName);
            }
                        
            // The web launcher is told about the closed connection only when this process was
            // started from a link.
            if (WebLauncher.IsLinkProcess)
            {
                WebLauncher.GetInstance.ConnectionClosed();
            }
        }

        /// <summary>
        /// Tries the codec session entry first, then the host list. Returns an empty string, and
        /// logs each miss, when neither holds the machine ID.
        /// </summary>
        private string GetCodecHostNameFromMachineID(string hostMachineID)
        {
            string hostName = string.Empty;

            CodeEngineConnectionDetails codecItem = GetCodeEngineConnectionDetailsFromList(hostMachineID);
            if (codecItem != null)
            {
                hostName = codecItem.HostName;
            }
            else
            {
                Log.WriteLogFile(hostMachineID + " : Codec Connection Closed - Codec details not found in list");

                RemoteHostModel hostItem = GetHosItemWithMachineID(hostMachineID);
                if (hostItem != null)
                {
                    hostName = hostItem.HostName;
                }
                else
                {
                    Log.WriteLogFile(hostMachineID + " : Codec Connection Closed - Host item not found in list");
                }
            }
            return hostName;
        }

        /// <summary>
        /// Pings the proxy server stored for this session by
        /// UpdateCodeEngineConnectionDetailsOnSuccess. It sends the result to the host as
        /// "viewerPingResult?viewerPingValue=&lt;ping&gt;". The userTopic argument goes only into
        /// the login data. The recipient username comes from the session's stored UserTopic.
        /// </summary>
        private void SendViewerPingResultsOfServer(string hostMachineID, string userTopic, bool isHostServiceDeepIntegrated)
        {
            CodeEngineConnectionDetails codecItem = GetCodeEngineConnectionDetailsFromList(hostMachineID);
            long pingTime = CommonMethods.GetInstance.GetPingTimeForPerformance(codecItem.ProxyServer);

            PerformanceViewerMsgToMessageDetailsClass messageDetails = new PerformanceViewerMsgToMessageDetailsClass
            {
                msg = "viewerPingResult?" + "viewerPingValue=" + pingTime.ToString()
            };
            AppendLoginUserData(ref messageDetails, userTopic);

            var message = JsonConvert.SerializeObject(new PerformanceViewerMsgToClass
            {
                message_type = "MESSAGE_TO",
                message_details = messageDetails,
                to_machine_id = MachineIDToPerformanceHost(hostMachineID, isHostServiceDeepIntegrated),
                to_username = codecItem.UserTopic
            });
            SendBroadCastMessage(message, true);
            Log.WriteLogFile("Performance Viewer Viewer Ping Results MsgTo Sent " + message);
        }

        /// <summary>
        /// Encodes a status as its numeric value and the machine ID, for example "3|H1". This lets
        /// local status changes reuse the pipe-message handler.
        /// </summary>
        private void UpdateHostItemPipeMessage(CodeEngineConnectionProgressStatus statusType, string hostMachineID)
        {
            string CMD = ((int)statusType).ToString() + "|" + hostMachineID;
            OnPipeMessageReceivedFromPerfViewer(CMD);
        }
        /// <summary>
        /// Finds the session by machine ID (converted from the host's form) and user topic, then
        /// writes "&lt;command number&gt;|&lt;msg&gt;" to that session's pipe. Lookup and write
        /// start inside the lock, so UpdateCodeEnginePipeDetails and the removal methods cannot
        /// swap or close the pipe at the same moment. Errors are only logged.
        /// </summary>
        public void SendPipeDataToCodecEngine(RemotePCPerformanceGeneralCommands command, string msg, string machineID, string userTopic)
        {
            try
            {
                NamedPipeServerStream pipe = null;
                lock (_lockPerformanceSessionDetailsObject)
                {
                    pipe = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == MachineIDFromPerformanceHost(machineID) && x.UserTopic == userTopic)?.NamedPipeServer;

                    string message = ((int)command).ToString() + "|" + msg;
                    if (pipe != null && pipe.IsConnected)
                    {
                        // Encoding.ASCII replaces any character outside ASCII with '?', so msg
                        // must be plain ASCII to arrive intact.
                        var messageBytes = Encoding.ASCII.GetBytes(message);
                        pipe.WriteAsync(messageBytes, 0, messageBytes.Length);
                        Log.WriteLogFile("Message send to " + pipe.GetImpersonationUserName() + " pipe: " + message);
                    }
                    else
                    {
                        Log.WriteLogFile("Pipe Object is null or not connected @ SendPipeDataToCodecEngine msg : " + message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendPipeDataToCodecEngine : " + ex.ToString());
            }
        }

        /// <summary>
        /// Handles a session-ID message from the host. An empty ID is ignored. Otherwise the ID is
        /// saved in the INI file as FTSessionID under a section named after the host machine ID. It
        /// is then forwarded to the codec engine. from_machine_id is passed unconverted because
        /// SendPipeDataToCodecEngine converts it itself.
        /// </summary>
        private void ParsePerformanceHostSessionDetails(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            PerformanceSessionIDMsgDetails sessionIDMsgDetailsObj = JsonConvert.DeserializeObject<PerformanceSessionIDMsgDetails>(json);
            string item = sessionIDMsgDetailsObj.sessionId;
            if (!string.IsNullOrEmpty(item))
            {
                string hostMachineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                ConfigurationIniFile.GetInstance.Write("FTSessionID", item, hostMachineID);
                SendPipeDataToCodecEngine(RemotePCPerformanceGeneralCommands.SessionId, item, phDetailsJsonObj.from_machine_id, phDetailsJsonObj.from_username);
            }
        }

        /// <summary>
        /// Handles an authentication failure in one of two ways. If an authentication window is
        /// already open for the host, the error is shown in it. Otherwise, if the host item is
        /// known, a new prompt is opened through VerifyAuthentication. A positive waitTime means
        /// the host is in a lockout: isLocked keeps the saved credentials, and any other lockout
        /// deletes them. With no waitTime, the message depends on the authentication type and
        /// credentials are always deleted. Example: waitTime 30 and isLocked false give
        /// "TooManyFailedAttempts", delete the credentials and pass 30 to the window.
        /// </summary>
        private void ParsePerformanceHostAuthenticationFailed(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            PerformanceAuthFailMsgDetails perfFailDetailsObj = JsonConvert.DeserializeObject<PerformanceAuthFailMsgDetails>(json);
            string errorMsg = string.Empty;
            // A message that reports success does nothing here.
            if (!perfFailDetailsObj.isAuthenticated)
            {
                bool IsDeleteCredentials = false;
                RemoteHostModel codecHostItem = GetCodecHostItemFromData(phDetailsJsonObj);
                HostAuthentication hostAuthComputerObj = GetHostAuthenticationComputerObjFromDic(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id), ConnectionType.RemoteConnection);
                if (hostAuthComputerObj != null)
                {
                    int waitTime = 0;
                    if (perfFailDetailsObj.waitTime > 0)
                    {
                        waitTime = perfFailDetailsObj.waitTime;
                        if (perfFailDetailsObj.isLocked)
                        {
                            errorMsg = "LockedAuthentication";
                        }
                        else
                        {
                            errorMsg = "TooManyFailedAttempts";
                            IsDeleteCredentials = true;
                        }
                    }
                    else
                    {
                        if (perfFailDetailsObj.authenticatedType == "windows" && perfFailDetailsObj.hostLoggedInDifferentAccount)
                        {
                            errorMsg = "HostLoggedInDiffUser";
                        }
                        else if (perfFailDetailsObj.authenticatedType == "windows")
                        {
                            errorMsg = "IUOPassword";
                        }
                        else
                        {
                            errorMsg = "InvalidPersonalKey";
                        }
                        IsDeleteCredentials = true;
                    }

                    // Deletes the credentials from both the performance viewer JSON settings and
                    // the saved host credentials. The saved credentials are keyed by host name
                    // plus machine ID.
                    if (IsDeleteCredentials)
                    {
                        PerformanceViewerJson.GetInstance.RemoveJsonSettingAuthentication(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id));
                        if (codecHostItem != null)
                        {
                            string hostKey = GetHostDescriptionXMLKey(codecHostItem.HostName, codecHostItem.MachineID);
                            RemoveSavedCredentials(hostKey);
                        }
                    }

                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        // Runs on the UI thread. Setting Topmost to true and then false brings the
                        // window to the front without pinning it above other windows.
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            hostAuthComputerObj.AuthenticationFailed(errorMsg, waitTime);
                            hostAuthComputerObj.Topmost = true;
                            hostAuthComputerObj.Topmost = false;
                        }));
                    }
                }
                else if (codecHostItem != null)
                {
                    int waitTime = 0;
                    if (perfFailDetailsObj.waitTime > 0)
                    {
                        waitTime = perfFailDetailsObj.waitTime;
                        if (perfFailDetailsObj.isLocked)
                        {
                            errorMsg = "LockedAuthentication";
                        }
                        else
                        {
                            errorMsg = "TooManyFailedAttempts";
                            IsDeleteCredentials = true;
                        }
                    }
                    else
                    {
                        if (perfFailDetailsObj.authenticatedType == "windows" && perfFailDetailsObj.hostLoggedInDifferentAccount)
                        {
                            errorMsg = "HostLoggedInDiffUser";
                        }
                        else if (perfFailDetailsObj.authenticatedType == "windows")
                        {
                            errorMsg = "EnterValidWindowsCredentials";
                        }
                        else
                        {
                            errorMsg = "EnterValidPersonalKey";
                        }
                        IsDeleteCredentials = true;
                    }

                    if (IsDeleteCredentials)
                    {
                        PerformanceViewerJson.GetInstance.RemoveJsonSettingAuthentication(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id));
                        if (codecHostItem != null)
                        {
                            string hostKey = GetHostDescriptionXMLKey(codecHostItem.HostName, codecHostItem.MachineID);
                            RemoveSavedCredentials(hostKey);
                        }
                    }

                    // If the user has already cancelled authentication for this host, no new
                    // prompt is opened.
                    if (GetCodeEngineConnectionStatus(codecHostItem.MachineID) == PerformanceHostConnectionState.AuthenticationCancelled)
                    {
                        return;
                    }

                    AuthenticationPopupStatus AuthPopUpStatus = AuthenticationPopupStatus.None;

                    // The handler receives DefaultASyncReceivedMessage before the prompt opens. It
                    // receives DefaultAuthCompletedMessage afterwards only if VerifyAuthentication
                    // returns false.
                    string cmd1 = ((int)CoreViewerPipeMsg.DefaultASyncReceivedMessage).ToString() + "|" + codecHostItem.MachineID;
                    OnPipeMessageReceivedFromPerfViewer(cmd1);

                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        bool result = VerifyAuthentication(codecHostItem, ref AuthPopUpStatus, ConnectionType.RemoteConnection, isPerformaceAuth: true, isisPerformaceRetryFromAuth: true, errorMsg: errorMsg, waitTime: waitTime);
                        if (!result)
                        {
                            string cmd = ((int)CoreViewerPipeMsg.DefaultAuthCompletedMessage).ToString() + "|" + codecHostItem.MachineID;
                            OnPipeMessageReceivedFromPerfViewer(cmd);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// permissionStatus is parsed by name into ConnectionProgressStatus, and unknown names are
        /// logged and dropped. WaitingforthePermission becomes WaitingForRemoteUser.
        /// PermissionDenied, and any other parsed value, sends AbortConnection to the handler. The
        /// web launcher, however, receives RefusedConnection.
        /// </summary>
        private void ParsePerformanceHostRequestPermissionNeeded(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            PerformanceRequestPermissionMsgDetails reqDetailsObj = JsonConvert.DeserializeObject<PerformanceRequestPermissionMsgDetails>(json);
            string permissionStatus = reqDetailsObj.permissionStatus;
            if (!Enum.TryParse(permissionStatus, out ConnectionProgressStatus statusType))
            {
                Log.WriteLogFile("Performance Viewer : Invalid permissionStatus received: " + permissionStatus);
                return;
            }

            CoreViewerPipeMsg coreMsg = CoreViewerPipeMsg.DefaultValue;
            switch (statusType)
            {
                case ConnectionProgressStatus.WaitingforthePermission:
                    string machineId = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                    string cmd1 = ((int)CoreViewerPipeMsg.WaitingForRemoteUser).ToString() + "|" + machineId;
                    coreMsg = CoreViewerPipeMsg.WaitingForRemoteUser;
                    OnPipeMessageReceivedFromPerfViewer(cmd1);
                    break;
                case ConnectionProgressStatus.PermissionDenied:
                default:
                    string machineId1 = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                    string cmd2 = ((int)CoreViewerPipeMsg.AbortConnection).ToString() + "|" + machineId1;
                    coreMsg = CoreViewerPipeMsg.RefusedConnection;
                    OnPipeMessageReceivedFromPerfViewer(cmd2);
                    break;
            }
            if (WebLauncher.IsLinkProcess)
            {
                HandleWebLauncherSpecifics(coreMsg);
            }
        }

        /// <summary>
        /// Steps run in order: tell the host to exit, kill the local engine, fire the exit events
        /// with the session name returned as p ("PH_&lt;host&gt;_PV_&lt;own ID&gt;"), then remove
        /// the entry. The entry must still exist when the process is read for killing.
        /// </summary>
        private void CancelConnectionToPerformanceHost(string hostMachineID, string hostUserName, bool isHostServiceDeepIntegrated)
        {
            string p = SendCodecSessionCancelMessageToHost(hostMachineID, hostUserName, isHostServiceDeepIntegrated);

            CodeEngineConnectionDetails codecDetailsItem = GetCodeEngineConnectionDetailsFromList(hostMachineID);
            KillCodeEngineIfRunningOnCancelConnection(codecDetailsItem);

            TriggerCodecProcessExitEvents(hostMachineID, p);
            RemoveCodeEngineConnectionDetailsFromList(hostMachineID);
        }

        /// <summary>
        /// Sends "codecHostExit?machineId=PH_&lt;host&gt;_PV_&lt;own ID&gt;" as a MESSAGE_TO to the
        /// host user. It returns that same session name to the caller.
        /// </summary>
        private string SendCodecSessionCancelMessageToHost(string hostMachineID, string hostUserName, bool isHostServiceDeepIntegrated)
        {
            string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string machineid = "PH_" + hostMachineID + "_PV_" + machineID;
            PerformanceViewerMsgToMessageDetailsClass messageDetails = new PerformanceViewerMsgToMessageDetailsClass
            {
                msg = "codecHostExit?" + "machineId=" + machineid
            };
            AppendLoginUserData(ref messageDetails, hostUserName);

            var message = JsonConvert.SerializeObject(new PerformanceViewerMsgToClass
            {
                message_type = "MESSAGE_TO",
                message_details = messageDetails,
                to_machine_id = MachineIDToPerformanceHost(hostMachineID, isHostServiceDeepIntegrated),
                to_username = hostUserName
            });
            SendBroadCastMessage(message, false);
            Log.WriteLogFile("Performance Viewer Cancel Connection MsgTo Sent " + message);
            return machineid;
        }

        /// <summary>
        /// Kills the engine only if a process is recorded and still running. Any exception, for
        /// example from a process exiting between the check and the kill, is logged.
        /// </summary>
        private void KillCodeEngineIfRunningOnCancelConnection(CodeEngineConnectionDetails codecDetailsItem)
        {
            try
            {
                if (codecDetailsItem != null)
                {
                    Process codecEngineProcess = codecDetailsItem.ViewerProcess;
                    if (codecEngineProcess != null && !codecEngineProcess.HasExited)
                    {
                        Log.WriteLogFile("Performance Viewer Cancel Connection Kill CodecEngine");
                        codecEngineProcess.Kill();
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("E @ KCCConnection [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// First asks the engine to close through its main window. It waits up to 10000 ms, then
        /// force-kills it if it is still running. Returns true as soon as a running process has
        /// been asked to close, whether it then exited or was killed.
        /// </summary>
        private bool CloseCodeEngineIfRunning(string hostMachineID)
        {
            bool isCloseReqd = false;
            try
            {
                var codecItem = GetCodeEngineConnectionDetailsFromList(hostMachineID);

                if (codecItem != null)
                {
                    Process codecEngineProcess = codecItem.ViewerProcess;
                    if (codecEngineProcess != null && !codecEngineProcess.HasExited)
                    {
                        codecEngineProcess.CloseMainWindow();
                        isCloseReqd = true;
                        codecEngineProcess.WaitForExit(10000);
                        if (codecEngineProcess != null && !codecEngineProcess.HasExited)
                        {
                            codecEngineProcess.Kill();
                            Log.WriteLogFile("Already running codecengine force killed for host connection [ " + hostMachineID + "]");
                        }
                        else
                        {
                            Log.WriteLogFile("Already running codecengine killed for host connection [ " + hostMachineID + "]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseCodeEngineIfRunnning [" + ex.ToString() + "]");
            }
            return isCloseReqd;
        }

        /// <summary>
        /// Stops the connection timer and closes any open authentication window. It then passes the
        /// failure status to the handler as "&lt;status number&gt;|&lt;machine ID&gt;".
        /// </summary>
        private void HandleCodecHostFailedCase(PerformanceHostWebsocketJson phDetailsJsonObj, ConnectionProgressStatus statusType)
        {
            StopPerformanceHostConnectionTimer(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id));

            string hostMachineId = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            ClosePerfAuthAndSyncCredentialsForFailedCases(hostMachineId);

            string message = ((int)statusType).ToString() + "|" + hostMachineId;
            OnPipeMessageReceivedFromPerfViewer(message);
        }

        /// <summary>
        /// Closes the authentication window on the UI thread. Dispatcher.Invoke blocks until the
        /// window has closed.
        /// </summary>
        private void ClosePerfAuthAndSyncCredentialsForFailedCases(string hostMachineID)
        {
            HostAuthentication hostAuthComputerObj = GetHostAuthenticationComputerObjFromDic(hostMachineID, ConnectionType.RemoteConnection);
            if (hostAuthComputerObj != null)
            {
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    hostAuthComputerObj.CloseAuthWindow();
                }));
            }
        }

        #region Performance Session Specific Methods
        /// <summary>
        /// Keeps at most one entry per machine ID and user topic pair. Matching entries are first
        /// copied with ToList, so the list is not changed while being enumerated. Each is then
        /// removed, with its pipe closed and its engine killed. Only after that is the new entry
        /// added. The list is created on first use.
        /// </summary>
        private void AddCodeEngineConnectionDetailsToList(CodeEngineConnectionDetails codeEngineConnectionDetailsObj)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var pffViewerSesionDetailsItems = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == codeEngineConnectionDetailsObj.MachineID && x.UserTopic == codeEngineConnectionDetailsObj.UserTopic).ToList();
                if (pffViewerSesionDetailsItems != null)
                {
                    foreach (var item in pffViewerSesionDetailsItems)
                    {
                        PerformanceViewerSessionDetailsList.Remove(item);
                        StopCodecEnginePipeConnection(item, true);
                    }
                }
                if (PerformanceViewerSessionDetailsList == null)
                {
                    PerformanceViewerSessionDetailsList = new List<CodeEngineConnectionDetails>();
                }
                PerformanceViewerSessionDetailsList.Add(codeEngineConnectionDetailsObj);
            }
        }

        /// <summary>
        /// Sets the state on every entry for the machine, whatever its user topic. Where returns an
        /// empty list rather than null, so the null check only catches a list that does not exist
        /// yet.
        /// </summary>
        private void UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState hostConnectionState, string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                if (item == null)
                {
                    return;
                }
                item.ForEach(y => y.ConnectionState = hostConnectionState);
            }
        }

        /// <summary>
        /// Returns the first matching entry's state, or Default when there is no entry.
        /// GetCodeEngineConnectionStatus relies on this to detect AuthenticationCancelled.
        /// </summary>
        private PerformanceHostConnectionState GetCodeEngineConnectionStatus(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == hostMachineID);
                if (item != null)
                {
                    return item.ConnectionState;
                }
            }
            return PerformanceHostConnectionState.Default;
        }

        /// <summary>
        /// Marks every entry for the machine as having saved credentials. The flag is only ever set
        /// to true here.
        /// </summary>
        private void UpdateCodeEngineCredentialsSavedStatus(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                if (item == null)
                {
                    return;
                }
                item.ForEach(y => y.IsCredentialsSaved = true);
            }
        }

        /// <summary>
        /// Reads the flag from the first matching entry. Returns false when there is no entry.
        /// </summary>
        private bool GetCodeEngineCredentialsSavedStatus(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == hostMachineID);
                if (item != null)
                {
                    return item.IsCredentialsSaved;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the remember flag, personal key and Windows username and password into every
        /// entry for the machine.
        /// </summary>
        public void UpdateCodeEngineAuthDeatils(AuthenticationCredentials hostAuthCredentials, string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                if (item == null)
                {
                    return;
                }

                item.ForEach(y =>
                {
                    y.IsRememberTicked = hostAuthCredentials.IsHostAuthenticationRemembered;
                    y.PersonalKey = hostAuthCredentials.HostPersonalKeyEntered;
                    y.WinUserName = hostAuthCredentials.HostProfileUsernameEntered;
                    y.WinPassword = hostAuthCredentials.HostProfilePasswordEntered;
                });
            }
        }

        /// <summary>
        /// Each entry overwrites the result, so with several entries for one machine the last
        /// entry's values win. With no entry, a new empty AuthenticationCredentials is returned.
        /// </summary>
        private AuthenticationCredentials GetCodeEngineAuthDeatils(string hostMachineID)
        {
            AuthenticationCredentials hostAuthCredentials = new AuthenticationCredentials();
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                if (item == null)
                {
                    return hostAuthCredentials;
                }

                item.ForEach(y =>
                {
                    hostAuthCredentials.IsHostAuthenticationRemembered = y.IsRememberTicked;
                    hostAuthCredentials.HostPersonalKeyEntered = y.PersonalKey;
                    hostAuthCredentials.HostProfileUsernameEntered = y.WinUserName;
                    hostAuthCredentials.HostProfilePasswordEntered = y.WinPassword;
                });
            }
            return hostAuthCredentials;
        }

        /// <summary>
        /// Called once the engine is running. It records the process, its ID and the proxy URL,
        /// which the ping later uses. It also marks each entry for the machine as launched and
        /// connected.
        /// </summary>
        private void UpdateCodeEngineConnectionDetailsOnSuccess(string hostMachineID, int processId, string url, Process viewerProcess, string policyUniqueId, bool isenableFT, string hostName)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                if (item == null)
                {
                    return;
                }

                item.ForEach(y =>
                {
                    y.ConnectionState = PerformanceHostConnectionState.CodecEngineLaunched;
                    y.ProccessID = processId;
                    y.IsConnected = true;
                    y.ProxyServer = url;
                    y.ViewerProcess = viewerProcess;
                    y.PolicyUniqueId = policyUniqueId;
                    y.EnableFT = isenableFT;
                    y.HostName = hostName;
                });
            }
        }

        /// <summary>
        /// Stores the pipe that SendPipeDataToCodecEngine later looks up by machine ID and user
        /// topic.
        /// </summary>
        private void UpdateCodeEnginePipeDetails(NamedPipeServerStream pipeServerStream, string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                if (item == null)
                {
                    return;
                }
                item.ForEach(y => y.NamedPipeServer = pipeServerStream);
            }
        }

        /// <summary>
        /// Closes the pipe and kills the engine of the first entry for the machine, but leaves the
        /// entry in the list. Errors are ignored.
        /// </summary>
        private void CloseCodeEnginePipeIfExists(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                try
                {
                    var item = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == hostMachineID);
                    if (item != null)
                    {
                        StopCodecEnginePipeConnection(item, true);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The pipe is closed before the process is stopped or released.
        /// </summary>
        private void StopCodecEnginePipeConnection(CodeEngineConnectionDetails codecItem, bool isKillCodecEngine = false)
        {
            CloseCodecNamedPipeServer(codecItem);
            CloseCodecViewerProcess(codecItem, isKillCodecEngine);
        }

        /// <summary>
        /// The Exited handler is unsubscribed before the kill, so killing the process here does not
        /// also run CodecEngineProcess_Exited and its closing path. Each step has its own try, so
        /// one failure does not skip the rest. Setting ViewerProcess to null makes later checks
        /// treat the session as having no process.
        /// </summary>
        private void CloseCodecViewerProcess(CodeEngineConnectionDetails codecItem, bool isKillCodecEngine = false)
        {
            try
            {
                if (codecItem.ViewerProcess != null)
                {
                    try
                    {
                        codecItem.ViewerProcess.Exited -= CodecEngineProcess_Exited;
                    }
                    catch (Exception) { }

                    if (isKillCodecEngine)
                    {
                        try
                        {
                            codecItem.ViewerProcess.Kill();
                        }
                        catch (Exception) { }
                    }
                    try
                    {
                        codecItem.ViewerProcess.Dispose();
                    }
                    catch (Exception) { }
                    codecItem.ViewerProcess = null;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Close and Dispose are each attempted even if the other fails. Clearing NamedPipeServer
        /// makes SendPipeDataToCodecEngine log that there is no pipe instead of writing.
        /// </summary>
        private void CloseCodecNamedPipeServer(CodeEngineConnectionDetails codecItem)
        {
            try
            {
                if (codecItem.NamedPipeServer != null)
                {
                    try
                    {
                        codecItem.NamedPipeServer.Close();
                    }
                    catch (Exception) { }

                    try
                    {
                        codecItem.NamedPipeServer.Dispose();
                    }
                    catch (Exception) { }
                    codecItem.NamedPipeServer = null;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes only the first entry for the machine. Its pipe is closed and its process
        /// released without a kill, since isKillCodecEngine defaults to false. The connection timer
        /// is stopped after the lock is released.
        /// </summary>
        private void RemoveCodeEngineConnectionDetailsFromList(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                try
                {
                    var item = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == hostMachineID);
                    if (item != null)
                    {
                        PerformanceViewerSessionDetailsList.Remove(item);
                        StopCodecEnginePipeConnection(item);
                    }
                }
                catch (Exception) { }
            }
            StopPerformanceHostConnectionTimer(hostMachineID);
        }

        /// <summary>
        /// Returns the entry object itself, or null. Callers read and change its fields after the
        /// lock is released.
        /// </summary>
        private CodeEngineConnectionDetails GetCodeEngineConnectionDetailsFromList(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == hostMachineID);
                return item;
            }
        }

        /// <summary>
        /// Returns the shared list itself rather than a copy, or null if no session has been added
        /// yet.
        /// </summary>
        private List<CodeEngineConnectionDetails> GetAllCodeEngineConnectionDetailsFromList()
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                return PerformanceViewerSessionDetailsList;
            }
        }

        /// <summary>
        /// True whenever any entry exists for the machine, whatever its ConnectionState.
        /// </summary>
        private bool IsCodecEngineConnected(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == hostMachineID);
                if (item != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the process ID stored by UpdateCodeEngineConnectionDetailsOnSuccess. The exit
        /// handler uses this lookup to find its session.
        /// </summary>
        private CodeEngineConnectionDetails GetCodeEngineConnectionDetailsFromListFromProcess(int processID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var item = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.ProccessID == processID);
                return item;
            }
        }
        #endregion

        #region Codec Process Events
        /// <summary>
        /// Handles the Exited event of a codec engine process. The using block disposes the Process
        /// once handling is done. Clean-up runs on a new STA thread, so the event thread is not
        /// held while popups and timers are closed. A process that no longer has an entry is only
        /// logged and unsubscribed.
        /// </summary>
        private void CodecEngineProcess_Exited(object sender, EventArgs e)
        {
            CodeEngineConnectionDetails codecItem;
            try
            {
                using (Process item = sender as Process)
                {
                    if (item == null)
                    {
                        return;
                    }
                    Log.WriteLogFile("CodecEngine process exited: Id : " + item.Id + ", Exit Code : " + item.ExitCode);
                    codecItem = GetCodeEngineConnectionDetailsFromListFromProcess(item.Id);
                    if (codecItem != null)
                    {
                        Thread checkForDisconnectionThread = new Thread(() =>
                        {
                            UpdateCodecConnectionClosed(codecItem.MachineID);
                        });
                        checkForDisconnectionThread.SetApartmentState(ApartmentState.STA);
                        checkForDisconnectionThread.Start();
                        Log.WriteLogFile("CodecEngine process exited: launched closed thread");
                    }
                    item.Exited -= CodecEngineProcess_Exited;
                    Log.WriteLogFile("CodecEngine process exited : success");
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
