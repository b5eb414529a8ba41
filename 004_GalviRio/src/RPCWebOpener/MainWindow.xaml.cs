/*
 * Runs the codec engine viewer as a child process and follows its progress over a named pipe.
 * StartCodecEngineViewer clears any earlier session for the host, starts a background pipe
 * listener, launches the engine and records a CodeEngineConnectionDetails entry in
 * PerformanceViewerSessionDetailsList; the listener attaches its pipe to that entry once the
 * engine connects. Each pipe line is parsed into a CodeEngineConnectionProgressStatus that drives
 * UI updates, fallback to the classic opener, reconnection or proxy changes, and messages to the
 * host over the websocket. The session list is shared across threads and guarded by
 * _lockSessionDetailsObject, and an entry's presence in it decides whether the reader loop keeps
 * running and whether an engine exit closes the app. Host authentication and permission messages,
 * whiteboard messages, ping results and recording-folder helpers are handled here too.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Resources;
using WebSocketSharp;
using Microsoft.Win32;
using System.Management.Instrumentation;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Interop;
using System.IO.Pipes;
using static RPCWebOpener.MainWindow;
using System.Web;

namespace RPCWebOpener
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Records a launched engine as connected for the current host and user so that later
        /// lookups by MachineID find it. The list is created on first use, and a second call
        /// without a stop in between adds a second entry for the same machine.
        /// </summary>
        private void AddCodeEngineConnectionDetailsOnSuccess(string url, Process viewerProcess, PerformanceHostDeatils objCodecResponse)
        {
            try
            {
                lock (_lockSessionDetailsObject)
                {
                    // The entry keeps the Process object so a later stop can detach Exited and
                    // kill it; NamedPipeServer stays unset until the listener thread accepts the
                    // engine's connection.
                    CodeEngineConnectionDetails sessionDetails = new CodeEngineConnectionDetails()
                    {
                        MachineID = objHostDetails.macId,
                        UserTopic = objHostDetails.username,
                        ConnectionState = PerformanceHostConnectionState.CodecEngineLaunched,
                        ProccessID = viewerProcess.Id,
                        IsConnected = true,
                        ProxyServer = url,
                        ViewerProcess = viewerProcess,
                        PolicyUniqueId = objCodecResponse.policyUniqueId,
                        EnableFT = objCodecResponse.enableFT
                    };
                    if (PerformanceViewerSessionDetailsList == null) PerformanceViewerSessionDetailsList = new List<CodeEngineConnectionDetails>();
                    PerformanceViewerSessionDetailsList.Add(sessionDetails);
                }
            }
            catch (Exception ex) { Log.WriteErrorLog("Ex @ AddCodeEngineConnectionDetailsOnSuccess" + ex.ToString()); }
        }
        /// <summary>
        /// Called from the pipe listener thread once the engine connects, so that a later stop can
        /// close the pipe. Every entry with the current host's MachineID gets the same stream.
        /// </summary>
        private void UpdateCodeEnginePipeDetails(NamedPipeServerStream pipeServerStream)
        {
            try
            {
                lock (_lockSessionDetailsObject)
                {
                    List<CodeEngineConnectionDetails> objList = PerformanceViewerSessionDetailsList;
                    // ToList copies the matches before ForEach, so the assignment does not run
                    // against the live list.
                    objList?.Where(x => x.MachineID == objHostDetails.macId).ToList().ForEach(y =>
                    {
                        y.NamedPipeServer = pipeServerStream;
                    });
                }
            }
            catch (Exception ex) { Log.WriteErrorLog("Ex @ UpdateCodeEnginePipeDetails" + ex.ToString()); }
        }
        /// <summary>
        /// Returns the first entry whose MachineID matches, or null when the list is missing or has
        /// no match; callers treat null as "no session for this host".
        /// </summary>
        private CodeEngineConnectionDetails GetCodeEngineConnectionDetailsFromList(string hostMachineID)
        {
            lock (_lockSessionDetailsObject)
            {
                List<CodeEngineConnectionDetails> objList = PerformanceViewerSessionDetailsList;
                return objList?.FirstOrDefault(x => x.MachineID == hostMachineID);
            }
        }
        /// <summary>
        /// Ends every session for the current host and user: each one is removed from the list, its
        /// pipe is closed and, unless isKillCodecEngine is false, its process is killed. Because an
        /// entry is removed before its process stops, the Exited handler finds no entry and does
        /// not exit the app.
        /// </summary>
        private void StopCodecEnginePipeConnectionAndRemoveFromList(bool isKillCodecEngine = true)
        {
            try
            {
                lock (_lockSessionDetailsObject)
                {
                    // Stopping the wait timer here keeps it from firing for a session that is
                    // being torn down.
                    CodecEngineResponseWaitTimer?.Stop();
                    List<CodeEngineConnectionDetails> objList = PerformanceViewerSessionDetailsList;
                    List<CodeEngineConnectionDetails> objTempList = null;
                    // Matches need both MachineID and UserTopic, so sessions for the same machine
                    // under another user are kept.
                    objTempList = objList?.Where(x => x.MachineID == objHostDetails.macId && x.UserTopic == objHostDetails.username).ToList();
                    if (objTempList == null) objTempList = new List<CodeEngineConnectionDetails>();
                    // Looping over the copied list lets items be removed from
                    // PerformanceViewerSessionDetailsList without changing the collection being
                    // enumerated.
                    foreach (var item in objTempList)
                    {
                        PerformanceViewerSessionDetailsList.Remove(item);
                        StopCodecEnginePipeConnection(item, isKillCodecEngine);
                    }
                }
            }
            catch (Exception ex) { Log.WriteErrorLog("Ex @ StopCodecEnginePipeConnectionAndRemoveFromList" + ex.ToString()); }
        }
        /// <summary>
        /// Releases one session's pipe and process without touching the list. Each step has its own
        /// try so a failure closing the pipe still lets the process be detached and killed.
        /// </summary>
        private void StopCodecEnginePipeConnection(CodeEngineConnectionDetails codecEngine, bool isKillCodecEngine = true)
        {
            // Closing the server stream makes the listener's reads fail or report disconnected,
            // which ends its loop.
            if (codecEngine.NamedPipeServer != null)
            {
                try
                {
                    codecEngine.NamedPipeServer.Close();
                    codecEngine.NamedPipeServer.Dispose();
                    codecEngine.NamedPipeServer = null;
                }
                catch (Exception) { }
            }
            if (codecEngine.ViewerProcess != null)
            {
                try
                {
                    // Exited is detached before Kill so a deliberate stop does not run
                    // CodecEngineProcess_Exited, which exits the whole app when the session is
                    // still listed, as it is in the proxy-change path.
                    codecEngine.ViewerProcess.Exited -= CodecEngineProcess_Exited;
                }
                catch (Exception) { }
                try
                {
                    if (isKillCodecEngine)
                        codecEngine.ViewerProcess.Kill();
                }
                catch (Exception) { }
            }
        }

        #region RPH message handling

        /// <summary>
        /// Handle Host permission needed status -- Waiting for Permission, Permission denied
        /// </summary>
        /// <param name="json"></param>
        private void ParsePerformanceHostRequestPermissionNeeded(string json)
        {
            // A missing or unparsable permissionStatus comes back as a failed TryParse and is only
            // logged.
            PerformanceRequestPermissionMsgDetails objPermDetails = JsonConvert.DeserializeObject<PerformanceRequestPermissionMsgDetails>(json);
            string permissionStatus = objPermDetails.permissionStatus;
            if (!Enum.TryParse(permissionStatus, out ConnectionProgressStatus statusType))
            {
                Log.WriteErrorLog("Performance Viewer : Invalid permissionStatus received: " + permissionStatus);
                return;
            }

            // Only WaitingforthePermission shows the waiting message; PermissionDenied and every
            // other parsed value show the refused message.
            switch (statusType)
            {
                case ConnectionProgressStatus.WaitingforthePermission:
                    CodecMsgWaitingForRemoteUser();
                    break;
                case ConnectionProgressStatus.PermissionDenied:
                default:
                    CodecMsgConnectionRefused();
                    break;
            }
        }

        /// <summary>
        /// Handle Host authentication Error response
        /// </summary>
        /// <param name="phDetailsJsonObj"></param>
        /// <param name="json"></param>
        private void ParsePerformanceHostAuthenticationFailed(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            // Maps the failure fields to an error key for verifyHost. Example: waitTime 30 and
            // isLocked false give "TooManyFailedAttempts" with a wait of 30 and the stored
            // credentials cleared; waitTime 30 and isLocked true give "LockedAuthentication" and
            // keep them.
            PerformanceAuthFailMsgDetails perfAuthFailedMsgDetails = JsonConvert.DeserializeObject<PerformanceAuthFailMsgDetails>(json);
            string errorMsg = string.Empty;
            // An authenticated response falls through with no action.
            if (!perfAuthFailedMsgDetails.isAuthenticated)
            {
                bool isClearTokenRequired = false;
                int waitTime = 0;
                // A positive waitTime means the host imposed a delay, so the lock state alone
                // picks the message.
                if (perfAuthFailedMsgDetails.waitTime > 0)
                {
                    waitTime = perfAuthFailedMsgDetails.waitTime;
                    if (perfAuthFailedMsgDetails.isLocked)
                    {
                        errorMsg = "LockedAuthentication";
                    }
                    else
                    {
                        errorMsg = "TooManyFailedAttempts";
                        isClearTokenRequired = true;
                    }
                }
                else
                {
                    // With no wait, the key depends on the authentication type: a Windows login
                    // under a different host account, a Windows login failure, or any other type,
                    // which is reported as an invalid personal key.
                    if (perfAuthFailedMsgDetails.authenticatedType == "windows" && perfAuthFailedMsgDetails.hostLoggedInDifferentAccount)
                    {

                        errorMsg = "HostLoggedInDiffUser";
                    }
                    else if (perfAuthFailedMsgDetails.authenticatedType == "windows")
                    {
                        errorMsg = "IUOPassword";
                    }
                    else
                    {
                        errorMsg = "InvalidPersonalKey";
                    }
                    // Every no-wait failure clears the stored credentials so the next attempt asks
                    // the user again.
                    isClearTokenRequired = true;
                }

                if (isClearTokenRequired)
                {
                    // Token is invalid , so clear the token
                    Log.WriteErrorLog("Host Authentication failed so clearing Auth");
                    // The stored host description is removed along with the JSON credentials so
                    // neither is reused on the next connect.
                    ZaldaRio.ReadWriteHostDetails.DeleteHostDesc(App.HostDescription, "");
                    RemoveCredentialFromJson();
                }

                if (!string.IsNullOrEmpty(errorMsg))
                {
                    // verifyHost runs on the UI thread through the dispatcher; Invoke blocks this
                    // caller until it finishes, and nothing runs when there is no current
                    // Application.
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        Log.WriteErrorLog("Login Failed through Host Authentication, popup launching again");
                        verifyHost(errorMsg, waitTime, perfAuthFailedMsgDetails.authenticatedType);

                    });
                }
            }
        }

        #endregion //RPH message handling

        #region Codec Engine Handling
        /// <summary>
        /// Returns the text before the first '?', e.g. "host/path?a=1" gives "host/path". A string
        /// with no '?' comes back whole, because Split always returns at least one element; null or
        /// empty gives an empty string.
        /// </summary>
        private string GetFirstParameter(string urlString)
        {
            if (!string.IsNullOrEmpty(urlString))
            {
                string[] queryParams = urlString.Split('?');
                if (queryParams.Length > 0)
                {
                    return queryParams[0];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns a query string into an indented JSON object of strings. Each pair is split at its
        /// first '=' only, so "a=1&amp;b=x=y&amp;c" gives a="1", b="x=y", c="". Values are not
        /// URL-decoded, a repeated key keeps its last value, and an empty input yields one empty
        /// key.
        /// </summary>
        private string GetPerformanceViewerStringToJson(string queryString)
        {
            var queryParams = new Dictionary<string, string>();

            foreach (var param in queryString.Split('&'))
            {
                var keyValue = param.Split(new[] { '=' }, 2);
                queryParams[keyValue[0]] = keyValue.Length > 1 ? keyValue[1] : string.Empty;
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(queryParams, Formatting.Indented);
        }

        /// <summary>
        /// Start Codec Engine Performance Viewer
        /// </summary>
        /// <param name="phDetailsJsonObj"></param>
        /// <param name="json"></param>
        private void StartCodecEngineViewer(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            // Any failure is only logged, so a launch that fails part way can leave the listener
            // thread running with no list entry.
            try
            {
                // Clearing an earlier session first closes its pipe, which frees the pipe name for
                // the new single-instance server, and kills its engine.
                StopCodecEnginePipeConnectionAndRemoveFromList();
                PerformanceHostDeatils objCodecResponse = JsonConvert.DeserializeObject<PerformanceHostDeatils>(json);
                string codecEngineProxyMID = GetMACAddress();
                IniFile MyIni = new IniFile("RPCSettings.ini");
                string rpcMID = MyIni.Read("ID", RPC_INI_SEC_GEN).Trim();
                //Get Command Line Arguments
                PerformanceConnectionCommandLineArgs perfCmdArgs = GetPerformanceConnectionCommandLineArgs(objCodecResponse);
                string commandLineArguments = ConstructCommandLineForCodecEngine(perfCmdArgs);
                Log.WriteErrorLog("CodecEngine Command Line Args : " + commandLineArguments);
                //Pipe Name to create Connection
                string PipeName = "RPCPH_" + Base64Decode(App.CmdLineArgs.macId) + "_PV_" + codecEngineProxyMID;
                // The listener starts before the engine is launched so the pipe server is already
                // waiting when the engine tries to connect; WaitForConnection blocks, so it needs
                // its own thread.
                Thread connectionThread = new Thread(() =>
                {
                    CreatePipeConnectionWithCodecEngine(PipeName, objHostDetails.macId);
                });
                connectionThread.SetApartmentState(ApartmentState.STA);
                connectionThread.Start();
                // The path is wrapped in quotes so a folder with spaces stays a single executable
                // path.
                string rpcPerfViewerPath = "\"" + Path.Combine(GetPerformanceRpcAppDir(), SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine)) + "\"";
                Log.WriteErrorLog("Performance Viewer : CodecEngine path : " + rpcPerfViewerPath);
                ProcessStartInfo processStartInfo = new ProcessStartInfo(rpcPerfViewerPath, commandLineArguments);
                CodecProcess = System.Diagnostics.Process.Start(processStartInfo);
                Log.WriteErrorLog("Performance Viewer : CodecEngine Launched with pid : " + CodecProcess.Id.ToString());
                // EnableRaisingEvents must be true or Process never raises Exited.
                CodecProcess.EnableRaisingEvents = true;
                CodecProcess.Exited += CodecEngineProcess_Exited;

                Log.WriteErrorLog("App.IsPerformancePipeConnectionSuccess: " + App.IsPerformancePipeConnectionSuccess.ToString());
                // The session entry is added only after a successful launch; an exception before
                // this line leaves no entry.
                AddCodeEngineConnectionDetailsOnSuccess(perfCmdArgs.url, CodecProcess, objCodecResponse);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ StartCodecEngineViewer " + ex.ToString());
            }
        }

        /// <summary>
        /// Got the Exited event from CodecEngine so show launcher
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CodecEngineProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                // Exited is raised on a worker thread; sender is the engine Process whose exit
                // code is logged.
                Process proccessObj = sender as Process;
                if (proccessObj != null)
                {
                    Log.WriteErrorLog("CodecEngine process exited: Id : " + proccessObj.Id.ToString() + ", Exit Code : " + proccessObj.ExitCode.ToString());
                    // A listed session means the engine ended on its own rather than through a
                    // stop, which removes the entry first, so the launcher is closed and the app
                    // exits with code 0.
                    if (GetCodeEngineConnectionDetailsFromList(objHostDetails.macId) != null)
                    {
                        CloseLauncherOnViewerClose();
                        Log.WriteErrorLog("Performance Viewer : On CodecEngine Exit CodecEngine Connection Closed for Host MachineID : " + objHostDetails.macId);
                        Environment.Exit(0);
                        System.Windows.Application.Current.Shutdown();
                    }
                    else
                    {
                        Log.WriteErrorLog("Performance Viewer : On CodecEngine Exit Connection Details not found in list for Host MachineID : " + objHostDetails.macId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ CodecEngineProcess_Exited " + ex.ToString());
            }

        }

        /// <summary>
        /// Runs on the listener thread: creates a one-instance, message-mode, two-way pipe server,
        /// blocks until the engine connects, stores the stream in the session entry, then reads
        /// lines until the session is gone or the pipe disconnects.
        /// </summary>
        private void CreatePipeConnectionWithCodecEngine(string pipeName, string hostMachineID)
        {
            try
            {
                Log.WriteErrorLog("Started listening pipe connection from CodecEngine : " + pipeName);
                // Create a named pipe server
                NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);

                // Wait for a connection from the client
                pipeServer.WaitForConnection();

                Log.WriteErrorLog("Pipe Connection with CodecEngine Accepted: " + pipeName);
                // Stores the stream so StopCodecEnginePipeConnection can close it later and so end
                // this loop.
                UpdateCodeEnginePipeDetails(pipeServer);

                // Read data from the client
                using (StreamReader reader = new StreamReader(pipeServer))
                {
                    // The loop checks the session list on every pass, so removing the entry for
                    // this host stops the reads after the current line.
                    while (IsCodecEngineConnected(hostMachineID) && pipeServer?.IsConnected == true)
                    {
                        try
                        {
                            // ReadLine blocks for a line and returns null at end of stream; null
                            // and blank lines lead to a 10 ms pause before the loop conditions are
                            // checked again.
                            string clientMessage = reader.ReadLine();
                            if (!string.IsNullOrWhiteSpace(clientMessage))
                            {
                                Log.WriteErrorLog("Pipe Data from CodecEngine : " + MaskPipeDataForLog(clientMessage));
                                ProccessPipeDataFromCodecEngine(clientMessage);
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed read is logged and the loop continues; it ends only when
                            // the session is gone or the pipe reports disconnected.
                            Log.WriteErrorLog("E @ CreatePipeConnectionWithCodecEngine 1 : " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception exe)
            {
                Log.WriteErrorLog("E @ CreatePipeConnectionWithCodecEngine : " + exe.ToString());
            }
        }

        /// <summary>
        /// Expects "status|pipeName|payload[|more]". Lines with fewer than three fields are
        /// ignored. Example: pipe name "RPCPH_ABC_PV_X" has "PH_" at 3 and "_PV" at 9, so
        /// startIndex is 6 and the host id is "ABC".
        /// </summary>
        private void ProccessPipeDataFromCodecEngine(string message)
        {
            try
            {
                string[] messageArray = message.Split('|');
                if (messageArray.Length > 2)
                {
                    string msgStatusType = messageArray[0];
                    string namedPipeServer = messageArray[1];
                    int startIndex = namedPipeServer.IndexOf("PH_") + 3, endIndex = namedPipeServer.IndexOf("_PV");
                    string hostMachineID = namedPipeServer.Substring(startIndex, endIndex - startIndex);
                    if (!string.IsNullOrEmpty(hostMachineID))
                    {
                        string msgToPerfViewer = messageArray[2];
                        Log.WriteErrorLog("Pipe Message " + MaskPipeDataForLog(message).Split('|')[2]);
                        // Enum.Parse takes a status name or a numeric string and throws on
                        // anything else; the catch logs only the exception message.
                        CodeEngineConnectionProgressStatus statusType = (CodeEngineConnectionProgressStatus)Enum.Parse(typeof(CodeEngineConnectionProgressStatus), msgStatusType);
                        ProcessCodecEngineConnectionStatus(statusType, hostMachineID, msgToPerfViewer, message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ProccessPipeDataFromCodecEngine: " + ex.Message);
            }
        }
        /// <summary>
        /// The third field of a ReconnectionAttempt line carries the session key, so it is replaced
        /// by "***" before logging; every other line is returned with the same fields.
        /// </summary>
        private string MaskPipeDataForLog(string line)
        {
            var tokens = line.Split('|');
            if (tokens.Length > 2 && Enum.TryParse(tokens[0], out CodeEngineConnectionProgressStatus status) && status == CodeEngineConnectionProgressStatus.ReconnectionAttempt)
                tokens[2] = "***";
            return string.Join("|", tokens);
        }

        /// <summary>
        /// Dispatches one engine status. msg is the third pipe field and pipeMsg the full line,
        /// which the reconnection and proxy cases split again for their extra fields.
        /// </summary>
        private void ProcessCodecEngineConnectionStatus(CodeEngineConnectionProgressStatus statusType, string hostMachineID, string msg, string pipeMsg)
        {
            switch (statusType)
            {
                case CodeEngineConnectionProgressStatus.ConnectionSuccess:
                    // Forwards the numeric status value to OnPipeMessageReceivedFromCodecEngine,
                    // which reads it as a ConnectionProgressStatus.
                    UpdateHostItemPipeMessage(statusType, hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.SetStartTime:
                    Log.WriteErrorLog("First frame received in Codec");
                    // The first decoded frame triggers one ping to the proxy server and a report
                    // of the result to the host.
                    SendViewerPingResultsOfServer(hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.ConnectionType:
                    UpdateHostItemPipeMessage(statusType, hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.CodecClosed:
                    CloseLauncherOnViewerClose();
                    break;
                case CodeEngineConnectionProgressStatus.InvalidToken:
                    // The status name is sent instead of a number, so
                    // OnPipeMessageReceivedFromCodecEngine parses it by name to InvalidToken and
                    // falls back to the classic opener.
                    string statusMessage = ConnectionProgressStatus.InvalidToken.ToString() + "|" + hostMachineID;
                    OnPipeMessageReceivedFromCodecEngine(statusMessage);
                    break;
                case CodeEngineConnectionProgressStatus.LaunchClassicFT:
                    Log.WriteErrorLog("Classic FT Launched from codec Engine");
                    LaunchFileTransferToHost(true);
                    break;
                case CodeEngineConnectionProgressStatus.LaunchClassicWhiteBoard:
                    Log.WriteErrorLog("Classic Whiteboard Launched from codec Engine");
                    SendWhiteBoardStartMessageToRPCHost();
                    break;
                case CodeEngineConnectionProgressStatus.HostUnlocked:
                    // Once the host is unlocked, any whiteboard or file transfer error popup still
                    // open is closed.
                    CloseErrorPopupForWhiteBoard();
                    CloseErrorPopupForFileTransfer();
                    break;
                case CodeEngineConnectionProgressStatus.ShowSessionStartNotification:
                    DisplaySessionStartNotification(App.HostDescription, msg);
                    break;
                case CodeEngineConnectionProgressStatus.ShowSessionEndNotification:
                    DisplaySessionEndNotification(App.HostDescription, msg);
                    break;
                case CodeEngineConnectionProgressStatus.ReconnectionAttempt:
                    Log.WriteErrorLog("Reconnection Attempt Request Received : " + MaskPipeDataForLog(pipeMsg));
                    // Fields after the status and pipe name are session key, connection id and
                    // best proxy; missing ones become empty strings, and the result is relayed to
                    // the performance host.
                    string[] messageArray = pipeMsg.Split('|');
                    string sessionKey = messageArray.Length > 2 ? messageArray[2] : string.Empty;
                    string connectionId = messageArray.Length > 3 ? messageArray[3] : string.Empty;
                    string bestProxy = messageArray.Length > 4 ? messageArray[4] : string.Empty;
                    PerformanceReconnection objPrefReconnection = new PerformanceReconnection()
                    {
                        bestProxy = bestProxy,
                        connectionId = connectionId,
                        sessionKey = sessionKey
                    };
                    BroadCastMessageToPerformanceHost(objPrefReconnection, "0");
                    break;
                case CodeEngineConnectionProgressStatus.ProxyIndex:
                    // Fields after the status and pipe name are an error message and the new proxy
                    // index, each empty when absent.
                    string[] messageArrayProIndex = pipeMsg.Split('|');
                    string errorMessage = messageArrayProIndex.Length > 2 ? messageArrayProIndex[2] : string.Empty;
                    string proxyIndex = messageArrayProIndex.Length > 3 ? messageArrayProIndex[3] : string.Empty;
                    Log.WriteErrorLog("###Best Proxy - Changing best Proxy : ProcessCodecEngineConnectionStatus , MAC ID: " + hostMachineID + ", Error Msg: " + errorMessage + ", Proxy Index " + proxyIndex);
                    var objConnectCodecPipe = GetCodeEngineConnectionDetailsFromList(hostMachineID);
                    if (objConnectCodecPipe != null)
                    {
                        // The pipe is closed and the engine killed, but the entry stays in the
                        // list; since Exited was detached first, this does not exit the app.
                        StopCodecEnginePipeConnection(objConnectCodecPipe);
                        Log.WriteErrorLog("###Best Proxy - Stopped Pipe Connection to restart with new Proxy Index");
                    }
                    // Both success flags are reset before asking the host to reconnect with the
                    // new proxy index, so the new session starts as not yet connected.
                    App.IsPerformancePipeConnectionSuccess = false;
                    IsDeepIntPerfConnectionSuccess = false;
                    BroadCastMessageToPerformanceHost(null, proxyIndex);
                    Log.WriteErrorLog("###Best Proxy - launching performance Viewer after bestproxy recieved");
                    break;
                // These statuses are accepted and deliberately ignored.
                case CodeEngineConnectionProgressStatus.ChatStarted:
                    break;
                case CodeEngineConnectionProgressStatus.ChatClosed:
                    break;
                case CodeEngineConnectionProgressStatus.FTUStarted:
                    break;
                case CodeEngineConnectionProgressStatus.FTUClosed:
                    break;
                case CodeEngineConnectionProgressStatus.ConnectionFlowUpdate:
                    break;
                default:
                    // Update ui 
                    if (statusType == CodeEngineConnectionProgressStatus.Authenticating || statusType == CodeEngineConnectionProgressStatus.WaitingforthePermission)
                    {
                        CodecEngineResponseWaitTimer?.Stop();
                        CodecEngineResponseWaitTimer = null;
                        CodecMsgWaitingForRemoteUser();
                    }
                    else if (statusType == CodeEngineConnectionProgressStatus.AuthenticationCancelled || statusType == CodeEngineConnectionProgressStatus.PermissionDenied)
                    {

                        // A cancel or denial ends the session through the full stop, which removes
                        // the entry before killing the engine so the app does not exit, and then
                        // shows the refused message.
                        StopCodecEnginePipeConnectionAndRemoveFromList();
                        CodecEngineResponseWaitTimer?.Stop();
                        CodecEngineResponseWaitTimer = null;
                        CodecMsgConnectionRefused();
                    }
                    else if (statusType == CodeEngineConnectionProgressStatus.AuthenticationSuccess || statusType == CodeEngineConnectionProgressStatus.PermissionGranted)
                    {
                        // Connection Established
                        CodecEngineResponseWaitTimer?.Stop();
                        CodecEngineResponseWaitTimer = null;
                        // Both flags are set, and Hide on Am runs on the UI thread through the
                        // dispatcher because this code runs on the pipe listener thread.
                        App.IsPerformancePipeConnectionSuccess = true;
                        IsDeepIntPerfConnectionSuccess = true;
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            Am.Hide();
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Pings the proxy stored for the host's session and sends
        /// "viewerPingResult?viewerPingValue=N" to the host as a MESSAGE_TO; nothing is sent when
        /// the host has no session. A failed ping reports 9223372036854775807.
        /// </summary>
        private void SendViewerPingResultsOfServer(string hostMachineID)
        {
            var objConnectCodecPipe = GetCodeEngineConnectionDetailsFromList(hostMachineID);
            if (objConnectCodecPipe != null)
            {
                long viewerPingValue = GetPingTime(objConnectCodecPipe.ProxyServer);

                PerformanceHostMessageDetails phMsgDetails = new PerformanceHostMessageDetails();
                phMsgDetails.msg = "viewerPingResult?viewerPingValue=" + viewerPingValue;

                string viewerPingResutMsg = JsonConvert.SerializeObject(new PerformanceHostMsgTo()
                {
                    message_type = "MESSAGE_TO",
                    message_details = phMsgDetails,
                    to_machine_id = MachineIDToPerformanceHost(objHostDetails.macId),
                    to_username = GetProxyTopic()
                });
                BroadCastMessageToWebSocketClient(viewerPingResutMsg, false);
                Log.WriteErrorLog("PerformanceViewer ViewerPing Results MsgTo Sent.");
            }
        }

        /// <summary>
        /// Sends one ping with a 1000 ms timeout and returns the round trip in milliseconds. A
        /// non-success status, a null reply or an exception returns long.MaxValue, so failures sort
        /// after any real time.
        /// </summary>
        public long GetPingTime(string server)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(server, 1000);
                    if (reply?.Status == IPStatus.Success)
                    {
                        return reply.RoundtripTime;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in GetPingTime - " + server + ": " + ex.Message);
            }
            return long.MaxValue;
        }

        /// <summary>
        /// Asks the host to start a whiteboard through a MESSAGE_TO addressed to the host's MAC id
        /// and proxy topic; the message type depends on the host OS value and host version.
        /// </summary>
        public void SendWhiteBoardStartMessageToRPCHost()
        {
            try
            {
                HostLoggInStateMessageTo objHostLogInLogout = new HostLoggInStateMessageTo();
                string proxyTopic = GetProxyTopic();
                objHostLogInLogout.message_type = "MESSAGE_TO";
                objHostLogInLogout.to_machine_id = objHostDetails.macId;
                objHostLogInLogout.to_username = proxyTopic;
                int sidVersion;
                // A host_os that is not an integer leaves sidVersion at 0.
                _ = int.TryParse(App.CmdLineArgs.host_os, out sidVersion);
                Version hostVersion;
                // The host version is compared part by part, so "7.7.1" is newer than "7.6.89". A
                // version that fails to parse gives null.
                _ = Version.TryParse(objHostDetails.hostVersion, out hostVersion);
                HostLoggInStateMessageToDetails objMsgToDetails = new HostLoggInStateMessageToDetails();
                objMsgToDetails.type = GetHostStateTypeToSendHost(sidVersion, hostVersion);
                objMsgToDetails.operation = "whiteboard";
                objMsgToDetails.connection_type = "2";
                objHostLogInLogout.message_details = objMsgToDetails;
                string loggedInState = JsonConvert.SerializeObject(objHostLogInLogout);
                BroadCastMessageToWebSocketClient(loggedInState, false);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendWhiteBoardStartMessageToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends whiteboard content to the host as Base64 in a MESSAGE_TO; the full serialized
        /// message, payload included, is written to the log.
        /// </summary>
        public void SendWhiteBoardDataMessageToHost(string performanceWhiteBoardViewerMsg)
        {
            try
            {
                PerformanceWhiteBoardDataMessageTO objPerformanceWhiteBoardDataMessage = new PerformanceWhiteBoardDataMessageTO();
                string proxyTopic = GetProxyTopic();
                objPerformanceWhiteBoardDataMessage.message_type = "MESSAGE_TO";
                objPerformanceWhiteBoardDataMessage.to_machine_id = objHostDetails.macId;
                objPerformanceWhiteBoardDataMessage.to_username = proxyTopic;
                PerformanceWhiteBoardDataMessageToDetails objMsgToDetails = new PerformanceWhiteBoardDataMessageToDetails();
                objMsgToDetails.type = "Whiteboard";
                objMsgToDetails.whiteboard_data = ConvertToBase64(performanceWhiteBoardViewerMsg);
                objPerformanceWhiteBoardDataMessage.message_details = objMsgToDetails;
                string loggedInState = JsonConvert.SerializeObject(objPerformanceWhiteBoardDataMessage);
                BroadCastMessageToWebSocketClient(loggedInState, false);
                Log.WriteErrorLog("Viewer Launch Whiteboard MsgTo Sent " + loggedInState);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendWhiteBoardDataMessageToHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Produces "N|hostId" where N is the integer value of the engine status. Enum.TryParse
        /// accepts numeric strings, so the receiver reads N as the ConnectionProgressStatus with
        /// that number.
        /// </summary>
        private void UpdateHostItemPipeMessage(CodeEngineConnectionProgressStatus statusType, string hostMachineID)
        {
            string statusMessage = ((int)statusType).ToString() + "|" + hostMachineID;
            OnPipeMessageReceivedFromCodecEngine(statusMessage);
        }

        /// <summary>
        /// Reads "status|id", with missing parts treated as empty strings. Unparsable statuses are
        /// logged and dropped, and parsed values outside the listed failure cases are only logged.
        /// </summary>
        public void OnPipeMessageReceivedFromCodecEngine(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    Log.WriteErrorLog("Performance Viewer : OnPipeMessageReceivedFromCodecEngine - empty string received");
                    return;
                }
                // Use the delimiter to split the string into an array
                string[] messageParts = message.Split('|');

                // Access the specific part of the message based on the index
                string protocol = messageParts.ElementAtOrDefault(0) ?? string.Empty;
                string connctionId = messageParts.ElementAtOrDefault(1) ?? string.Empty;
                if (!Enum.TryParse(protocol, out ConnectionProgressStatus statusType))
                {
                    Log.WriteErrorLog("Performance Viewer : Invalid protocol received: " + protocol);
                    return;
                }
                Log.WriteErrorLog("Performance Viewer : OnPipeMessageReceivedFromPerfViewer Codec, MAC ID: " + connctionId + ", status Type: " + statusType.ToString() + ", protocol : " + protocol);
                switch (statusType)
                {
                    case ConnectionProgressStatus.InvalidToken:
                    case ConnectionProgressStatus.HostNotReady:
                    case ConnectionProgressStatus.BrokerNotReady:
                    case ConnectionProgressStatus.SwitchToRegularAsNoSuchHost:
                    case ConnectionProgressStatus.HostInConnectionStateAsHostOffine:
                    case ConnectionProgressStatus.Codec30TimeOutSwitchToRegular:
                    case ConnectionProgressStatus.CodecWebsocketNotReadySwitchToRegular:
                    case ConnectionProgressStatus.FTHostNotReady:
                    case ConnectionProgressStatus.FTHostDetailsNotAvailable:
                    case ConnectionProgressStatus.FTHostOffline:
                    case ConnectionProgressStatus.FTHost30secRequestTimeout:
                    case ConnectionProgressStatus.FTHostWebsocketconnectionNotReady:
                    case ConnectionProgressStatus.FTHostBrokerNotReady:
                        // For any listed host, broker, timeout or file transfer failure, the
                        // session is stopped and the opener is initialised again with the codec
                        // engine disabled, so the connection falls back to the classic path.
                        StopCodecEnginePipeConnectionAndRemoveFromList();
                        Log.WriteErrorLog("InvalidToken recevied from Codec ,switching to classic");
                        InitializeRPCOpener(disableCodecEngine: true);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Performance Viewer : Exception @ OnPipeMessageReceivedFromPerfViewer: " + ex.ToString());
            }
        }
        #endregion //Codec Engine Handling

        //Helper Functions
        private bool IsCodecEngineConnected(string hostMachineID)
        {
            // Reads the list without taking the lock; the pipe reader uses this as its loop
            // condition, so removing the host's entry ends that loop.
            if (PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == hostMachineID) != null)
                return true;
            else
                return false;
        }

        #region Viewer File Recording 

        #region Folder Exist for Recording

        /// <summary>
        /// Reads RecFilePath from the userName section of HostDesc.ini and creates the folder when
        /// it is missing, ignoring creation errors. Trailing backslashes are trimmed only when the
        /// folder exists, e.g. "D:\Rec\" becomes "D:\Rec"; an unset value returns empty.
        /// </summary>
        private string GetViewerRecordingPath(string userName)
        {
            string fileRecordingFullPath = string.Empty;

            IniFile MyIni = new IniFile("HostDesc.ini");
            fileRecordingFullPath = MyIni.Read("RecFilePath", userName);
            if (!string.IsNullOrWhiteSpace(fileRecordingFullPath))
            {
                if (!System.IO.Directory.Exists(fileRecordingFullPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(fileRecordingFullPath);
                    }
                    catch
                    {

                    }
                }

                // If creation failed, the path is returned as read, trailing separators included.
                if (System.IO.Directory.Exists(fileRecordingFullPath))
                {
                    fileRecordingFullPath = fileRecordingFullPath.TrimEnd('\\');
                }
            }

            return fileRecordingFullPath;
        }

        /// <summary>
        /// Builds the product folder under the user's Documents and tries to create it; if
        /// resolving the path throws, "C:" is used. Creation errors are ignored, so the returned
        /// folder might not exist.
        /// </summary>
        private string GetDefaultViewerRecordingPath()
        {
            string defaultRecordingFilePath = string.Empty;
            try
            {
                defaultRecordingFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name);
            }
            catch (Exception)
            {
                defaultRecordingFilePath = "C:";
            }

            if (!Directory.Exists(defaultRecordingFilePath))
            {
                try
                {
                    Directory.CreateDirectory(defaultRecordingFilePath);
                }
                catch
                {

                }
            }

            return defaultRecordingFilePath;
        }
        #endregion
        #endregion
    }
}
