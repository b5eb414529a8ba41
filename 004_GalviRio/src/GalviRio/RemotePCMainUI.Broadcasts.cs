/*
 * Sends text messages over the broker WebSocket links and reacts to broker notifications for the
 * main window. Ordinary messages go through the shared main socket `webSockForHostList`. A
 * short-lived socket can be opened for a one-off batch, and each attended session has its own
 * socket kept in `AttendedWebsocketTracker` under its session ID. `CreateAttendedWebSocket` builds
 * that per-session socket, waits for the broker's host-details reply, and only then registers the
 * socket and fills `sessionIDDetails` and `hostDetails`. The remaining handlers turn notifications
 * into UI dialogs, logouts or host-list updates, and they log exceptions instead of throwing.
 */
using Newtonsoft.Json;
using GalviRio.Listing;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using Point = System.Windows.Point;
using System.Windows.Interop;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Turns a host-removed notice into `DisableHost` with the Remove mode. Any exception is
        /// logged and swallowed, so the caller's message loop keeps running.
        /// </summary>
        public void HandleHostRemovedMsg()
        {
            try
            {
                DisableHost(DeactivateHostSystem.Remove);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HHR [" + ex + "]");
            }
        }
        /// <summary>
        /// Shows the password-changed dialog on the UI thread and logs out only when the dialog
        /// returns true. `ClearCursor` then runs on the calling thread after the synchronous
        /// `Invoke` has returned.
        /// </summary>
        private void HandlePasswordChangeNotification()
        {
            try
            {
                string displayText = GalviRio.Properties.strings.String_ThePasswordForThisAccountHasBeenChangedMessage;

                // `Invoke` blocks until the dialog closes. If there is no current application or
                // dispatcher, nothing is shown and no logout happens, but `ClearCursor` still
                // runs.
                Application.Current?.Dispatcher?.Invoke(() =>
                {

                    if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), displayText, RPCMessageBoxOperation.PasswordChanged))
                    {
                        LogoutApplication();
                    }
                });
                ClearCursor();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception Handle Password Change Notification: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the two-factor sign-out notice and then always logs out, whatever the dialog
        /// returns. Unlike the password-change handler, the logout does not depend on the user's
        /// answer.
        /// </summary>
        private void Handle2FAEnableNotification()
        {
            try
            {
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    // Super-admin and User accounts get a different message text. Every other
                    // account type gets the general one.
                    string displayText = ObjUt.SuperAdmin || ObjUt.User ? GalviRio.Properties.strings.string_2faSignedOutMsg_SuperAdmin : GalviRio.Properties.strings.string_2faSignedOutMsg;
                    // The dialog is opened with the PasswordChanged operation kind, and its return
                    // value is ignored here.
                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), displayText, RPCMessageBoxOperation.PasswordChanged);
                    LogoutApplication();
                });
                ClearCursor();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception Handle 2FA Enable Notification: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens a short-lived broker socket for one broadcast type, retrying every 500 ms. It
        /// makes at most 21 attempts, about 10 seconds of waiting. It returns the last socket it
        /// built even when that socket never connected, so callers must check `isConnected`
        /// themselves.
        /// </summary>
        private WebSocketClient CreateTempWebSocket(string type)
        {
            WebSocketClient rpctempSocket = null;
            Log.WriteLogFile("Create Temp WebSocket");
            int retryCounter = 0;
            while (true)
            {
                // Configuration is re-read on every attempt, so values written by another
                // component while this loop waits are picked up on the next try.
                string username1 = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string accessToken1 = ConfigurationIniFile.GetInstance.Read(username1, "AT");
                string viewerAccessToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

                string urlString = null;
                // An empty "WB" broker setting falls back to a fixed default broker host.
                string broker = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
                if (string.IsNullOrEmpty(broker))
                {
                    broker = "broker1.relay.example";
                }

                // `type` is appended straight after the machine ID with no separator, so it
                // becomes part of the `machine_id` value unless it begins with '&'. For example,
                // ID "abc" and type "_X" give `machine_id=abc_X`. The `username` parameter carries
                // the value stored under the user's key in section "AT", and `token` carries the
                // "ViewerAT" value.
                urlString = String.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}" + type, broker, accessToken1, viewerAccessToken, ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim());

                // A socket left from the previous failed attempt is closed and dropped before a
                // new one is built, so at most one temporary socket exists at a time.
                if (rpctempSocket != null)
                {
                    if (rpctempSocket.isConnected)
                    {
                        rpctempSocket.CloseConnection();
                    }
                    rpctempSocket = null;
                }

                // The proxy fields stay empty unless a local proxy is configured. The same values
                // are used for every attempt.
                string proxyUri = string.Empty; string username = string.Empty; string password = string.Empty;
                if (CommonMethods.GetInstance.IsLocalProxyConfigured())
                {
                    proxyUri = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                    username = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                    password = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                }

                rpctempSocket = new WebSocketClient(urlString, proxyUri, username, password);
                if (rpctempSocket.isConnected)
                {
                    Log.WriteLogFile("temp WebsockBroker Created for " + type + " to MAC");
                    break;
                }
                retryCounter++;
                // The counter reaches 21 after the 21st failed connect. The loop stops there
                // without a final sleep.
                if (retryCounter >= 21)
                {
                    break;
                }
                System.Threading.Thread.Sleep(500);
            }
            return rpctempSocket;
        }

        /// <summary>
        /// Sends a batch of messages over a throwaway socket and then closes it. Empty or null
        /// entries are skipped. The main socket is used only when the temporary path throws; if the
        /// temporary socket simply never connects, nothing is sent.
        /// </summary>
        public void CreateTempWebSockAndBrodCastMsg(List<string> broadCastMsgsList, string type)
        {
            try
            {
                try
                {
                    WebSocketClient rpctempSocket = CreateTempWebSocket(type);
                    if (rpctempSocket != null && rpctempSocket.isConnected)
                    {
                        broadCastMsgsList.ForEach((broadCastMessage) => { if (!String.IsNullOrEmpty(broadCastMessage)) { rpctempSocket.SendData(broadCastMessage); } });
                        // The one-second pause before closing gives the queued sends time to go
                        // out before the connection is torn down.
                        System.Threading.Thread.Sleep(1000);

                        rpctempSocket.CloseConnection();
                        rpctempSocket = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ Temp Websocket Send Failed for : " + type + ", : " + ex.ToString());

                    // Fallback path: the same non-empty messages go to the main socket, if one
                    // exists, without checking that it is connected.
                    if (webSockForHostList != null)
                    {
                        broadCastMsgsList.ForEach((broadCastMessage) => { if (!String.IsNullOrEmpty(broadCastMessage)) { webSockForHostList.SendData(broadCastMessage); } });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CreateTempWebSockAndBrodCastMsg : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends every non-empty message in the list over the main socket in order. When the main
        /// socket is null, the batch is only logged and dropped. Connection state is not checked
        /// here, so send failures surface as exceptions and are logged.
        /// </summary>
        public void SendBroadCastMessage(List<string> broadCastMsgsList)
        {
            try
            {
                if (webSockForHostList != null)
                {
                    broadCastMsgsList.ForEach((broadCastMessage) => { if (!String.IsNullOrEmpty(broadCastMessage)) { webSockForHostList.SendData(broadCastMessage); } });
                    Log.WriteLogFile("Send BroadCastMessage @ WSML");
                }
                else
                {
                    Log.WriteLogFile("Send BroadCastMessage : Temp Suite as Main socket is null");
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendBroadCastMessages : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sends one message over the main socket and returns true only when `SendData` was called.
        /// Link-process runs are routed to the app-launcher variant. Without `isRetry` there is a
        /// single attempt. With it there are up to four attempts (retryCount 0 to 3) with 2-second
        /// sleeps in between, about 6 seconds in total.
        /// </summary>
        public bool SendBroadCastMessage(string broadCastMsg, bool isRetry = false)
        {
            if (WebLauncher.IsLinkProcess)
            {
                return SendBroadCastMessageForAppLauncher(broadCastMsg);
            }

            try
            {
                int retryCount = 0;

                while (true)
                {
                    if (webSockForHostList != null)
                    {
                        if (webSockForHostList.isConnected)
                        {
                            // An empty message never gets sent. With `isRetry` set it is still
                            // retried the full four times, so the call always returns false after
                            // about 6 seconds.
                            if (!string.IsNullOrEmpty(broadCastMsg))
                            {
                                webSockForHostList.SendData(broadCastMsg);
                                Log.WriteLogFile("Send BroadCastMessage @ WSM");
                                return true;
                            }
                            else
                            {
                                Log.WriteLogFile("Send BroadCastMessage @ WSM IsNullOrEmpty " + retryCount + ": " + broadCastMsg);
                            }
                        }
                        else
                        {
                            Log.WriteLogFile($"Websocket is in not connected state {retryCount}");
                        }
                    }
                    else
                    {
                        Log.WriteLogFile($"No Websocket connection established {retryCount}");
                    }

                    // The exit check runs before the sleep, so a non-retry call returns without
                    // waiting. The counter caps the loop at three extra attempts.
                    if (!isRetry || retryCount >= 3)
                    {
                        break;
                    }

                    retryCount += 1;
                    System.Threading.Thread.Sleep(2000);
                    Log.WriteLogFile("Retrying SendBroadCastMessage, attempt: " + retryCount);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendBroadCastMessage : [" + ex.ToString() + "]");
            }

            return false;
        }


        /// <summary>
        /// App-launcher path: blocks the calling thread until the main socket is connected, then
        /// sends the message unchanged. Empty messages are not filtered here. It returns false if
        /// the launcher is flagged to exit, if 35 checks pass without a connection, or if an
        /// exception occurs.
        /// </summary>
        public bool SendBroadCastMessageForAppLauncher(string broadCastMsg)
        {
            try
            {
                if (WebLauncher.GetInstance.isExitConnection)
                {
                    Log.WriteLogFile("Aborting: WebLauncher connection is flagged as exit.");
                    return false;
                }

                int retryCounter = 0;
                // The loop keeps polling the field itself, so it notices a socket created or
                // reconnected elsewhere while it waits.
                while (webSockForHostList == null || !webSockForHostList.isConnected)
                {
                    retryCounter++;
                    Log.WriteLogFile($"Web socket not connected. Attempt: {retryCounter}");

                    // The 35th failed check aborts. At that point the waits have added up to 9 ×
                    // 0.5 s plus 25 × 1 s, about 29.5 seconds.
                    if (retryCounter >= 35)
                    {
                        Log.WriteLogFile("Web socket connection timeout. Broadcast aborted.");
                        return false;
                    }

                    // Polls every 500 ms for the first nine checks, then once per second, so a
                    // connection that comes up quickly is caught quickly.
                    System.Threading.Thread.Sleep(retryCounter < 10 ? 500 : 1000);

                    // The exit flag is checked again after every sleep, so a shutdown cuts the
                    // wait short instead of running out the full timeout.
                    if (WebLauncher.GetInstance.isExitConnection)
                    {
                        return false;
                    }
                }

                // The field is read again before sending instead of trusting the loop's last
                // check.
                if (webSockForHostList?.isConnected == true)
                {
                    webSockForHostList.SendData(broadCastMsg);
                    Log.WriteLogFile("Web socket broadcast message sent: " + broadCastMsg);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Error in SendBroadCastMessageForAppLauncher: " + ex.ToString());
            }

            return false;
        }
        /// <summary>
        /// Sends one message over the socket for an attended session. A connected socket sends only
        /// non-empty messages. A disconnected socket is rebuilt through `CreateAttendedWebSocket`,
        /// which re-registers it in the tracker on success, and the message is sent without the
        /// empty check. Sessions with no tracker entry get nothing sent and no socket is created.
        /// </summary>
        public void SendAttendedBroadCastMessage(string broadCastMsg, string ATsessionID)
        {
            try
            {
                WebSocketClient webSock;
                if (AttendedWebsocketTracker.TryGetValue(ATsessionID, out webSock))
                {
                    if (webSock.isConnected)
                    {
                        if (!string.IsNullOrEmpty(broadCastMsg))
                        {
                            webSock.SendData(broadCastMsg);
                            Log.WriteLogFile("Send Attended BroadCastMessage @ WSMA");
                        }
                        else
                        {
                            Log.WriteLogFile("Send Attended BroadCastMessage @ WSMA IsNullOrEmpty: " + broadCastMsg);
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("Websocket is in not connected state");
                        // This call can block for a long time, because it retries connects and
                        // waits for the broker's host-details reply before returning.
                        webSock = CreateAttendedWebSocket(ATsessionID);
                        if (webSock != null && webSock.isConnected == true)
                        {
                            webSock.SendData(broadCastMsg);
                            Log.WriteLogFile("Send Attended BroadCastMessage after object created @ WSMA");
                        }
                        else
                        {
                            Log.WriteLogFile("Websocket creation failed after retried @ WSMA ");
                        }
                    }
                }
                else
                {
                    Log.WriteLogFile("No Websocket connection established");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendBroadCastMessage : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Opens and registers the attended-session socket for `SessionID`. It returns the
        /// connected socket once the broker replies with host details naming this session. It
        /// returns a non-null but unconnected socket after 21 failed connects, and null after two
        /// invalid-token replies in a row. Broker error replies make it reconnect without any
        /// limit, so this can block indefinitely. `isRetry` only suppresses the failure messages
        /// shown in the UI.
        /// </summary>
        public WebSocketClient CreateAttendedWebSocket(string SessionID, bool isRetry = false)
        {
            Log.WriteLogFile("Create Attended WebSocket Started.");
            string username = SessionID;
            string accessToken1 = ConfigurationIniFile.GetInstance.Read("Access_token", SessionID);
            // Broker lookup order is the session's own "AttendedBroker", then the general "WB"
            // broker, then the fixed default host.
            string broker = ConfigurationIniFile.GetInstance.Read("AttendedBroker", SessionID);
            if (string.IsNullOrEmpty(broker))
            {
                broker = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
                if (string.IsNullOrEmpty(broker))
                {
                    broker = "broker1.relay.example";
                }
            }

            // The session ID itself is the username, and the "_A" suffix marks the machine ID as
            // an attended connection.
            string urlString = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_A", broker, username, accessToken1, ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim());

            string proxyUri = ""; string proxyUsername = ""; string proxyPassword = "";
            if (CommonMethods.GetInstance.IsLocalProxyConfigured())
            {
                proxyUri = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                proxyUsername = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                proxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                Log.WriteLogFile("Attended : Local Proxy enabled");
            }

            // These counters are not reset by the goto jumps, only by a normal reply. Connect
            // failures and error replies therefore add up over the whole call rather than per
            // reconnect.
            int retryCount = 0;
            int retryRecycleCount = 0;
            bool is401org404Reset = false;
            WebSocketClient attendedSocket = null;

            // Every reconnect path jumps back here. The tracker entry for this session is closed
            // and removed before a new socket is built, so the tracker never holds two sockets for
            // one session.
            CreateWebsocket:
            {
                if (GetInstance.AttendedWebsocketTracker.TryGetValue(SessionID, out WebSocketClient webSocket))
                {
                    if (webSocket != null && webSocket.isConnected)
                    {
                        // Close the websocket connection.
                        webSocket.CloseConnection();
                    }
                    GetInstance.AttendedWebsocketTracker.Remove(SessionID);
                }
                // TLS 1.2 is added to the process-wide protocol flags with `|=`, so any protocols
                // already enabled stay enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                attendedSocket = new WebSocketClient(urlString, proxyUri, proxyUsername, proxyPassword);
                if (!attendedSocket.isConnected)
                {
                    retryCount++;
                    // Failures 1 to 20 sleep 500 ms and retry. The 21st failure gives up, matching
                    // the "20 retries" log.
                    if (retryCount < 21)
                    {
                        System.Threading.Thread.Sleep(500);
                        Log.WriteLogFile("WebSocketClient Creation For AttendedAccess Failed retryCount " + retryCount);
                        goto CreateWebsocket; //Retry the websocket connection
                    }
                    else
                    {
                        Log.WriteLogFile("Attended WebSocketClient connection not succeded after 20 retries"); //Failed after retries.
                        if (!isRetry)
                        {
                            UpdateAttendedControl(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                        }
                        // The unconnected socket is still returned from here. It is not put in the
                        // tracker.
                        goto EndOfAttendedWebSocket;
                    }
                }
                else
                {
                    Log.WriteLogFile("WebSocket for AttendedAccess created success.");
                }

                bool ReceivedConfig = false;
                // Reads replies until one yields host details for this session. Replies that are
                // not recognised do not end the loop; they are just read past.
                while (!ReceivedConfig)
                {

                    string outString = attendedSocket.RecieveDataAsString();
                    Log.WriteLogFile("WebsocketBroker AttendedAccess response [" + outString + "]");

                    // A null read becomes an empty string and skips the rest of the chain, so the
                    // loop simply reads again.
                    if (outString == null)
                    {
                        outString = string.Empty;
                    }

                    else if (outString == "ConnectionClosed")
                    {
                        Log.WriteLogFile("Attended Connection closed...");
                        attendedSocket = null;
                        // A closed connection is retried after 1 second, and this path adds
                        // nothing to any counter.
                        System.Threading.Thread.Sleep(1000);
                        goto CreateWebsocket;
                    }
                    else if (outString == "Ping Failed...")
                    {
                        Log.WriteLogFile("Attended Connection Ping Failed...");
                        attendedSocket.CloseConnection();
                        attendedSocket = null;
                        // A ping failure waits 10 seconds before reconnecting, which gives the
                        // broker longer to recover than a plain close.
                        System.Threading.Thread.Sleep(10000);
                        goto CreateWebsocket;
                    }
                    else if (outString.Contains("\"desc\":\"invalid token\"") || outString.Contains("\"desc\":\"invalid value passed for token\""))
                    {
                        Log.WriteLogFile("Attended Connection [" + outString + "]");
                        attendedSocket.CloseConnection();
                        attendedSocket = null;
                        System.Threading.Thread.Sleep(10000);
                        // One reconnect is allowed after an invalid token. A second invalid-token
                        // reply in a row ends the call with a null socket. The flag is cleared by
                        // any normal reply, so only back-to-back token failures count.
                        if (is401org404Reset == false)
                        {
                            is401org404Reset = true;
                            goto CreateWebsocket;
                        }
                        else
                        {
                            Log.WriteLogFile("Attended: Stopped retry due to continuous invalid token error.");
                            if (LoadConnectAttendeUserXaml.Content != null)
                            {
                                if (!isRetry)
                                {
                                    UpdateAttendedControl(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                                }
                            }
                            goto EndOfAttendedWebSocket;
                        }
                    }
                    else if (outString.ToLower().Contains("\"error\""))
                    {
                        Log.WriteLogFile("Received error in broker: wait " + outString);
                        attendedSocket.CloseConnection();
                        attendedSocket = null;
                        retryRecycleCount++;
                        if (retryRecycleCount < 21)
                        {
                            System.Threading.Thread.Sleep(500);
                            goto CreateWebsocket;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(120000);
                            goto CreateWebsocket;
                        }
                    }
                    else
                    {
                        // A normal reply resets all three counters, so later failures start
                        // counting from zero again.
                        retryCount = 0;
                        retryRecycleCount = 0;
                        is401org404Reset = false;
                        try
                        {
                            // The reply is stored in the shared `sessionIDDetails` field, so other
                            // members see the most recent reply even when it names a different
                            // session.
                            sessionIDDetails = JsonConvert.DeserializeObject<AttendedSessionIDDetails>(outString);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception @ DeserializeObject to AttendedSessionIDDetails class: [" + ex.ToString() + "]");
                        }
                        // Only the first host entry is looked at. A reply whose first host has
                        // another name leaves the loop running and waits for the next message.
                        if (sessionIDDetails != null && sessionIDDetails.host_details.Count > 0)
                        {
                            hostDetails = sessionIDDetails.host_details[0];
                            if (hostDetails.host_name == SessionID)
                            {
                                ReceivedConfig = true;
                                // The socket is registered under the host name, which at this
                                // point equals `SessionID`, so later lookups by session ID find
                                // it.
                                GetInstance.AttendedWebsocketTracker[hostDetails.host_name] = attendedSocket;
                                Log.WriteLogFile("AttendedWebsocketTracker updated for machine_id [" + hostDetails.machine_id + "] SessionID [" + SessionID + "]");
                            }
                        }
                        else
                        {
                            // An empty host list updates the UI but does not end the loop; the
                            // method keeps reading replies.
                            if (!isRetry)
                            {
                                UpdateAttendedControl(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                            }

                            Log.WriteLogFile("Attended SessionID Details is Empty. SessionID Details[  ]");
                        }
                    }
                }
            }
            // Both the give-up paths and the normal end of the loop come here. On the
            // invalid-token path, `attendedSocket` has already been set to null.
            EndOfAttendedWebSocket:
            return attendedSocket;
        }

        //Update the Attended Control with status message.
        private void UpdateAttendedControl(string errorMessage)
        {
            try
            {
                //Status update
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        if (LoadConnectAttendeUserXaml.Content != null)
                        {
                            var User = LoadConnectAttendeUserXaml.Content;
                            if (User is ConnectAttendedUser)
                            {
                                (User as ConnectAttendedUser).UpdateConnectionFailedStatus(errorMessage);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Ex @ UpdateAttendedControl (UI) [" + ex.ToString() + "]");
                    }

                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ UpdateAttendedControl [" + ex.ToString() + "]");
            }
        }

        #region XmlManupulation
        /// <summary>
        /// Removes hosts named in a remove-computer notice. The text is first parsed as a list of
        /// hosts and each entry is removed. If that parse fails, returns null, or has no host list,
        /// it is parsed again as a single-machine notice. Parse errors are swallowed, so text that
        /// fits neither shape changes nothing.
        /// </summary>
        private void RemoveMachineFromListForRemoveComputer(string outString)
        {
            try
            {
                if (!string.IsNullOrEmpty(outString))
                {
                    RemoveHostMessageDetailsAll removeHostMessageDetailsAll = null;
                    try
                    {
                        removeHostMessageDetailsAll = JsonConvert.DeserializeObject<RemoveHostMessageDetailsAll>(outString);
                    }
                    catch (Exception) { }
                    if (removeHostMessageDetailsAll != null)
                    {
                        if (removeHostMessageDetailsAll.host_details != null)
                        {
                            foreach (var hostDetails in removeHostMessageDetailsAll.host_details)
                            {
                                // Each listed host is removed by machine ID and proxy topic, in
                                // list order.
                                Incremental.GetInstance.ProcessRemoveHost(hostDetails.machine_id, hostDetails.proxy_topic);
                            }
                        }
                        else
                        {
                            MachineRemovedClass machineRemovedMessageDetails = null;
                            try
                            {
                                machineRemovedMessageDetails = JsonConvert.DeserializeObject<MachineRemovedClass>(outString);
                            }
                            catch (Exception) { }

                            if (machineRemovedMessageDetails != null)
                            {
                                Incremental.GetInstance.ProcessRemoveHost(machineRemovedMessageDetails.machine_id, machineRemovedMessageDetails.proxy_topic);
                            }
                        }

                    }
                    else
                    {
                        // Covers text that is not in the multi-host shape at all, or that
                        // deserializes to null (for example the literal `null`).
                        MachineRemovedClass machineRemovedMessageDetails = null;
                        try
                        {
                            machineRemovedMessageDetails = JsonConvert.DeserializeObject<MachineRemovedClass>(outString);
                        }
                        catch (Exception) { }

                        if (machineRemovedMessageDetails != null)
                        {
                            Incremental.GetInstance.ProcessRemoveHost(machineRemovedMessageDetails.machine_id, machineRemovedMessageDetails.proxy_topic);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoveMachineFromListForRemoveComputer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies an incremental change to this machine's own row in the host list. The online
        /// state comes from the message type: `IncrementalSelfOnlineRefreshForList` gives 1, and
        /// every other type gives 0. The shared-computer icon is chosen only for User accounts
        /// whose row matches the signed-in account and has Flag9 set to "1". The updated model is
        /// then passed to `ProcessIncrementalHostChange`.
        /// </summary>
        private void UpdateIncrementalSelfMachineForList(CQJsonData OutCQDataObj)
        {
            try
            {
                RemoteHostModel rObj = JsonConvert.DeserializeObject<RemoteHostModel>(OutCQDataObj.jsondata);
                if (rObj != null)
                {
                    int isOnline = (OutCQDataObj.jsontype == CQType.IncrementalSelfOnlineRefreshForList) ? 1 : 0;

                    bool isSharedComputer = false;

                    if (ObjUt.User)
                    {
                        // The comparison value is what section "AT" stores under the signed-in
                        // username key, the same lookup `CreateTempWebSocket` uses.
                        var currentLoginUserName = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT");

                        if (rObj.UserName == currentLoginUserName && rObj.Flag9 == "1")
                        {
                            isSharedComputer = true;
                        }
                    }

                    if (isSharedComputer)
                    {
                        rObj.MachineIcon = PopulateListItems.GetInstance.GetSharedComputerMachineIcon(1, isOnline);
                    }
                    else
                    {
                        rObj.MachineIcon = PopulateListItems.GetInstance.GetMachineIcon(1, isOnline);
                    }
                    // The icon has to be set before this call, so the list receives the model with
                    // its final icon in place.
                    Incremental.GetInstance.ProcessIncrementalHostChange(rObj);
                }
            }
            catch (Exception ex)
            {
                // Failures go to the incremental log rather than the main log, and the list is
                // left unchanged.
                Log.WriteIncLogFile("Self Incremental Refresh - UpdateIncrementalSelfMachineForList ex : [" + ex.ToString() + "]");
            }
        }
        #endregion
    }
}
