/*
 * Receives account and host-list notifications and turns them into UI changes, INI updates and
 * worker threads. The broker WebSocket is either built once under a 12-second wait or kept alive
 * by a long receive loop; that loop drops repeated payloads, maps connection errors to retry
 * delays and sends typed JSON messages to their handlers. Account-status JSON is matched on its
 * "op" field, and for the suspension path also on its "type" field. Each match starts a handler
 * thread through ThreadFunctions, stored in a slot of objListOfThreads. A separate consumer loop
 * waits on App.semaphore and routes each CQJson item by its CQType. The banner and logout handlers
 * read ecomflag and AccountStatus from ConfigurationIniFile and pass their UI work to the WPF
 * dispatcher.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Linq;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.ServiceProcess;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the host-list WebSocketClient on a separate task and gives it a bounded time to
        /// finish. The client is not returned: it is stored in the shared webSockForHostList field,
        /// so callers read that field and its isConnected flag afterwards.
        /// </summary>
        void ConnectToBrokerWebSocket(string strUrl, string urlProxy, string sLocalProxyUsername, string sLocalProxyPassword)
        {
            try
            {
                // A new token source replaces the field on every call, so
                // CancelBrokerConnectionTask only ever signals the most recent attempt.
                wscCancellationTokenSource = new CancellationTokenSource();
                wscCancellationToken = wscCancellationTokenSource.Token;
                
                wscTask = new Task(() =>
                {
                    // The token is passed to the Task constructor, not to WebSocketClient, so it
                    // is not handed to the connection attempt itself.
                    webSockForHostList = new WebSocketClient(strUrl, urlProxy, sLocalProxyUsername, sLocalProxyPassword, false);
                }, wscCancellationToken);

                wscTask.Start();
                // Wait with a timeout returns false rather than throwing when time runs out. If
                // the task faulted, Wait throws an AggregateException, which the catch below logs.
                wscTask.Wait(1000 * 12); // 12 seconds timeout

                // If the task is still running (i.e., the connection attempt didn't succeed within the timeout),cancel it
                if (wscTask?.Status == TaskStatus.Running)
                {
                    // Only logs here. A client that exists but is not yet connected is left in
                    // webSockForHostList as it is.
                    if (webSockForHostList == null || !webSockForHostList.isConnected)
                    {
                        Log.WriteLogFile("ConnectToBrokerWebSocket : Connect Failed going for retry");
                    }

                    // Signals the token but does not reset webSockForHostList.
                    wscCancellationTokenSource.Cancel();
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ConnectToBrokerWebSocket : "+ e.ToString());
            }
        }

        /// <summary>
        /// Acts only while the last broker task reports Running. A null wscTask or a finished task
        /// makes this a no-op.
        /// </summary>
        void CancelBrokerConnectionTask()
        {
            try
            {
                if (wscTask?.Status == TaskStatus.Running)
                {
                    Log.WriteLogFile("ConnectToBrokerWebSocket is still running so cancelling the task");
                    // If the broker connections creation has timed out, cancel it
                    wscCancellationTokenSource.Cancel();
                    // Blocks the caller for one second after signalling, before logging that the
                    // task was cancelled.
                    Thread.Sleep(1000);                    
                    Log.WriteLogFile("ConnectToBrokerWebSocket task cancelled");
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ CancelBrokerConnectionTask : " + e.ToString());
            }
        }

        /// <summary>
        /// Parses an account-status message and starts the matching handler thread. Matching is
        /// case-insensitive, and the "op" field wins. The "type" field is only consulted when "op"
        /// is null, empty or not a known value. Example: {"op":"","type":"Cancel"} falls to the
        /// default branch, "cancel" then matches on type, and the cancel handler thread is started.
        /// </summary>
        public void ProcessAccountSuspended(string outString)
        {
            try
            {
                // Malformed JSON throws and ends in the outer catch. A null result, for example
                // from the JSON literal null, is logged and ignored.
                UPDATEACCOUNTSTATUSINFO objAccountBaseJson = JsonConvert.DeserializeObject<UPDATEACCOUNTSTATUSINFO>(outString);

                if (objAccountBaseJson == null)
                {
                    Log.WriteLogFile("ProcessAccountSuspended @ parsing given null value");
                    return;
                }

                string operationType = objAccountBaseJson.op;

                // A null op becomes empty so the ToLowerInvariant call below cannot throw, and the
                // message falls through to the type-based match.
                if (operationType == null)
                {
                    operationType = string.Empty;
                }

                string typeString = objAccountBaseJson.type ?? string.Empty;

                switch (operationType.ToLowerInvariant())
                {
                    // Both suspension forms pass account_type through to
                    // HandleAccountSuspendedNotification. That value decides which dialog text is
                    // shown.
                    case "account_suspended":
                    case "parent_account_suspended":
                        // The suspended, deleted and cancel handlers all pass the same
                        // CancelledAccountThread slot to ThreadFunctions.
                        ThreadFunctions.CreateParameterThread(HandleAccountSuspendedNotification, ref objListOfThreads.CancelledAccountThread, objAccountBaseJson.account_type);
                        break;
                    case "upgrade":
                    case "account_reactivated":
                        ThreadFunctions.CreateThread(HandleAccountUpgradeNotification, ref objListOfThreads.HandleAccountUpgradeThread);
                        break;
                    case "account_deleted":
                        ThreadFunctions.CreateThread(HandleAccountDeletedNotification, ref objListOfThreads.CancelledAccountThread);
                        break;
                    case "cancel":
                        ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref objListOfThreads.CancelledAccountThread);
                        break;
                    case "password_reset":
                        // A password reset only leads to action when this machine is not
                        // configured as a host.
                        if (IsMachineConfigured())
                        {
                            //no actions required for configured state.
                        }
                        else
                        {
                            ThreadFunctions.CreateThread(HandlePasswordChangeNotification, ref GetInstance.objListOfThreads.PasswordChangedThread);
                        }
                        break;
                    default:                       
                        // Second chance on the "type" field. It covers the same operations as the
                        // op switch, so the same message routes the same way whichever field
                        // carries the name.
                        switch (typeString.ToLowerInvariant())
                        {
                            case "account_suspended":
                            case "parent_account_suspended":
                                ThreadFunctions.CreateParameterThread(HandleAccountSuspendedNotification, ref objListOfThreads.CancelledAccountThread, objAccountBaseJson.account_type);
                                break;
                            case "upgrade":
                            case "account_reactivated":
                                ThreadFunctions.CreateThread(HandleAccountUpgradeNotification, ref objListOfThreads.HandleAccountUpgradeThread);
                                break;
                            case "cancel":
                                ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref objListOfThreads.CancelledAccountThread);
                                break;
                            case "account_deleted":
                                ThreadFunctions.CreateThread(HandleAccountDeletedNotification, ref objListOfThreads.CancelledAccountThread);
                                break;
                            case "password_reset":
                                if (IsMachineConfigured())
                                {
                                    //no actions required for configured state.
                                }
                                else
                                {
                                    ThreadFunctions.CreateThread(HandlePasswordChangeNotification, ref GetInstance.objListOfThreads.PasswordChangedThread);
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ProcessAccountSuspended [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Variant of the account-status dispatcher. The match on op is exact and case-sensitive,
        /// and there is no fallback to "type". "account_status_updated" is routed to the upgrade
        /// handler here, and "account_deleted" is not handled. A null op matches no case and
        /// nothing happens.
        /// </summary>
        public void ProcessUpdateAccountStatus(string outString)
        {
            try
            {
                UPDATEACCOUNTSTATUSINFO objAccountBaseJson = JsonConvert.DeserializeObject<UPDATEACCOUNTSTATUSINFO>(outString);

                if (objAccountBaseJson != null)
                {
                    switch (objAccountBaseJson.op)
                    {
                        case "account_suspended":
                        case "parent_account_suspended":
                            ThreadFunctions.CreateParameterThread(HandleAccountSuspendedNotification, ref objListOfThreads.CancelledAccountThread, objAccountBaseJson.account_type);
                            break;
                        case "upgrade":
                        case "account_reactivated":
                        case "account_status_updated":
                            ThreadFunctions.CreateThread(HandleAccountUpgradeNotification, ref objListOfThreads.HandleAccountUpgradeThread);
                            break;
                        case "cancel":
                            ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref objListOfThreads.CancelledAccountThread);
                            break;
                        case "password_reset":
                            // Same rule as the other dispatcher: a password reset on a configured
                            // machine is ignored.
                            if (IsMachineConfigured())
                            {
                                //no actions required for configured state.
                            }
                            else
                            {
                                ThreadFunctions.CreateThread(HandlePasswordChangeNotification, ref GetInstance.objListOfThreads.PasswordChangedThread);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ HandleAccountUpgradeNotification [" + ex.ToString() + "]");
            }
        }
                       
        /// <summary>
        /// Logs the raw settings payload, then applies it through UpdateUserComputerSettings with
        /// its second argument false. The performance follow-up runs only when
        /// IsPerformanceViewerDeepIntegration is set. Any parse or apply error is logged and
        /// nothing else happens.
        /// </summary>
        private void ApplyUserComputerSettings(string outString)
        {
            try
            {
                Log.WriteLogFile("UPDATE_USER_COMPUTER_SETTINGS - Recived [" + outString + "]");
                UserComputerSettingsJson objSettings = JsonConvert.DeserializeObject<UserComputerSettingsJson>(outString);
                UpdateUserComputerSettings(objSettings, false);

                if (IsPerformanceViewerDeepIntegration)
                {
                    HandleUserComputerSettingChangeForPerformance();
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("Ex @ ApplyUserComputerSettings [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Replaces the file's content with outString followed by a line break. The lock on
        /// ReadAndWriteRPCFileLockObject serialises this with any other code that takes the same
        /// lock object. Exceptions are swallowed, so the caller gets no signal whether the write
        /// happened.
        /// </summary>
        private void WriteDataInRPCFile(string rpcFilePath, string outString)
        {
            try
            {
                lock (ReadAndWriteRPCFileLockObject)
                {
                    if (File.Exists(rpcFilePath))
                        File.Delete(rpcFilePath);
                    using (StreamWriter sWriter = new StreamWriter(rpcFilePath))
                    {
                        sWriter.WriteLine(outString);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs both refreshes on the caller's thread, user information first and then group
        /// details with true.
        /// </summary>
        private void StartUIRefreshThreadAfterUserSettingsChanged()
        {
            GetUserInformation();
            CallGetGroupDetails(true);
        }

        /// <summary>
        /// The caller passes the scheduler-access state it saw before a change. The UI is only
        /// rebuilt when the current IsScheduleAccessForUserEnabled result differs from it. Invoke
        /// is synchronous, so this method returns only after the UI work ends. When
        /// Application.Current is null, the UI step is skipped.
        /// </summary>
        public void ApplySchedulerUserChanges(bool isExistedSchedulerUser)
        {
            try
            {
                bool isNewSchedulerUser = IsScheduleAccessForUserEnabled();

                if (isExistedSchedulerUser != isNewSchedulerUser)
                {
                    Log.WriteLogFile(string.Format("Scheduler user changed so updating UI {0} : {1}", isExistedSchedulerUser, isNewSchedulerUser));

                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // Rebuild order: reload the access menu, reset the access drop-down,
                            // then switch to the schedule view only if the scheduler UI is
                            // visible. Exceptions inside this block are discarded.
                            ucUpperGrid.LoadRemoteAccessMenu(null, null);
                            ucUpperGrid.ResetAccessDropDown();
                            if (IsSchedulerUIVisible)
                            {
                                ucUpperGrid.LaunchRegularToScheduleSwitchThread(true);
                            }
                        }
                        catch (Exception)
                        {
   
                        }
                    });
                }    
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ApplySchedulerUserChanges : " + e.ToString());
            }
        }

        /// <summary>
        /// Long-running receive loop for the broker host list. The outer loop makes a fresh
        /// connection on each pass and repeats only through continue. The inner loop reads messages
        /// until WebLauncher's isExitConnection becomes true. The method ends on exit, on an
        /// invalid token, or on any exception escaping the inner handling.
        /// </summary>
        public void CreateWebLauncherWebSocket()
        {
            string strWSFormationUrl = String.Empty;
            // These counters live outside the outer loop, so they keep their values across
            // reconnects. brokercounter counts failed connects and count counts error payloads;
            // each is reset only at its own success point.
            int brokercounter = 0,count =0;
            // IsGetViewerUsersCalled allows one reconnect after an invalid-token reply.
            // IsReIteration picks a short or long wait after "ConnectionClosed".
            bool IsGetViewerUsersCalled = false, IsReIteration =true;
            

            while (true)
            {
                try
                {
                    // OR-ing adds TLS 1.2 to the protocols already enabled without removing any.
                    // Repeating it on every pass changes nothing after the first time.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                    string subUserMailID = WebLauncher.GetInstance.webLoginEmailID;
                    string proxyTopic = WebLauncher.GetInstance.proxyTopic;
                    string token = WebLauncher.GetInstance.accessToken;
                    string brokerServer = WebLauncher.GetInstance.brokerServer;
                    // The email, proxy topic, token and broker host are re-read from WebLauncher
                    // on each pass, so a reconnect picks up a token that has changed since.
                    string remoteComputerID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();

                    // Example: an ID of "ABC" in a zip launcher becomes "ABC_ZAPL", and the URL
                    // then carries machine_id=ABC_ZAPL_S.
                    remoteComputerID += ProductInfo.IsZipLauncher ? "_ZAPL" : "_APL";
                    GetApplicationConfigurationFilesPath();

                    // An empty broker host falls back to the built-in default host.
                    if (string.IsNullOrEmpty(brokerServer))
                    {
                        brokerServer = "broker1.hostlist.example";
                    }

                    strWSFormationUrl = String.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_S&gzip_output=yes", brokerServer, proxyTopic, token, remoteComputerID);
                    // Same URL with the token replaced by asterisks, so the access token is not
                    // written to the log file.
                    string strWSLogUrl = String.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token=***&machine_id={2}_S&gzip_output=yes", brokerServer, proxyTopic, remoteComputerID);
                    Log.WriteLogFile("Wss log [" + strWSLogUrl + "]");

                    // Any client left from the previous pass is closed (if still connected) and
                    // dropped before the new one is built.
                    if (webSockForHostList != null)
                    {
                        if (webSockForHostList.isConnected)
                        {
                            webSockForHostList.CloseConnection();
                        }
                        webSockForHostList = null;
                    }

                    string urlProxy = string.Empty;
                    string localProxyUserName = string.Empty;
                    string localProxyEncryptedPassword = string.Empty;

                    // Proxy URL and credentials are only filled when a local proxy is configured;
                    // otherwise empty strings are passed. The password is passed as read from the
                    // INI file.
                    if (CommonMethods.GetInstance.IsLocalProxyConfigured())
                    {
                        urlProxy = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                        localProxyUserName = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                        localProxyEncryptedPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                    }
                    Log.WriteLogFile("^^^^WebSocketBroker before Creation call [" + strWSLogUrl + "] urlProxy [" + urlProxy + "]");

                    // The connect happens inside the constructor here, with no timeout of its own.
                    // Success is judged only by isConnected right afterwards.
                    webSockForHostList = new WebSocketClient(strWSFormationUrl,urlProxy,localProxyUserName, localProxyEncryptedPassword,false);
                    Log.WriteLogFile("^^^^WebSocketBroker After Creation call");
                    if (webSockForHostList == null || !webSockForHostList.isConnected)
                    {
                        brokercounter = brokercounter + 1;
                        // Retry pacing: failures 1 to 20 wait half a second each, about 10 seconds
                        // in total. From the 21st failure on, each retry waits two minutes until a
                        // connect succeeds.
                        if (brokercounter < 21)
                        {
                            Log.WriteLogFile("^^^^WebSocketBroker Creation failed");
                            Thread.Sleep(500);
                            continue;
                        }
                        else
                        {
                            Thread.Sleep(120000);
                            continue;
                        }
                    }
                    Log.WriteLogFile("WebSocketBroker Created Auto Refresh");
                    // A successful connect restarts the short-retry budget for the next failure
                    // run.
                    brokercounter = 0;
                    string strUpdateFor = "APP_REMOTE_ACCESS_IP_CONTROL";
                    // Holds the last payload that passed the duplicate filter. It is declared
                    // inside the outer loop, so it starts empty on every new connection.
                    string strLastWSRecievedOp = string.Empty;
                    string strWSRecieveString;
                    bool isIPControlUpdate;
                    bool isReconnectRequired = false;
                    while (WebLauncher.GetInstance.isExitConnection != true) //websocket status in weblauncher
                    {
                        isIPControlUpdate = false;
                        // Returns either a payload or one of the marker strings "ConnectionClosed"
                        // and "Ping Failed...", which are handled below.
                        strWSRecieveString = webSockForHostList.RecieveDataAsString();
                        // Case-insensitive match. An IP-control update is processed even when it
                        // repeats the previous message verbatim, because the duplicate filter
                        // below lets it through when isIPControlUpdate is set.
                        if (strWSRecieveString.ToLower().Contains(strUpdateFor.ToLower()) == true)
                        {
                            isIPControlUpdate = true;
                            Log.WriteLogFile("received APP_REMOTE_ACCESS_IP_CONTROL");
                        }
                        else
                            isIPControlUpdate = false;

                        // Checked after every receive and before the duplicate filter. It ends the
                        // whole method, sets the shared exit flag for WebLauncher and shows the
                        // unable-to-connect message.
                        if (webSockForHostList.isTokenInvalid == true)
                        {
                            WebLauncher.GetInstance.isExitConnection = true;
                            Log.WriteLogFile("WebSocketBroker Token Invalid so break");
                            WebLauncher.GetInstance.ShowMessageBox(GalviRio.Properties.strings.String_UnableConnect, "");
                            return;
                        }
                        // A payload identical to the last processed one is skipped. Exceptions are
                        // IP-control updates and payloads carrying the listed type markers or a
                        // "msg" field. Example: the same settings message sent twice in a row is
                        // applied only once.
                        if (strLastWSRecievedOp != strWSRecieveString || isIPControlUpdate == true || strWSRecieveString.Contains("\"type\":\"fileVaultError\"") || strWSRecieveString.Contains("\"msg\":") || strWSRecieveString.Contains("\"type\":\"get_logged_in_state\"") || strWSRecieveString.Contains("\"type\":\"current_hostlogin_state\"") || strWSRecieveString.Contains("\"type\":\"hostlogin_state\""))
                        {
                            strLastWSRecievedOp = strWSRecieveString;
                            if (strWSRecieveString != "ConnectionClosed") //this check is added if proxy is not available , Web launcher stocked it is in while loop and CPU reaches  100%, so added this condition.
                                IsReIteration = true;
                            // The wait before reconnecting depends on IsReIteration. Example: a
                            // message arrives (flag true), then the socket closes: wait 1 second
                            // and clear the flag. If the next connection closes before any other
                            // message, wait 10 seconds.
                            if (strWSRecieveString == "ConnectionClosed")
                            {
                                Log.WriteLogFile(strWSRecieveString);
                                if (WebLauncher.GetInstance.isExitConnection != true)
                                {
                                    // The reference is dropped and the outer loop builds a new
                                    // client.
                                    webSockForHostList = null;
                                    if (IsReIteration == true)
                                    {
                                        Thread.Sleep(1000);
                                        IsReIteration = false;
                                    }
                                    else
                                        Thread.Sleep(10000);
                                    isReconnectRequired = true;
                                    break;
                                }
                                else
                                {
                                    // Exit was requested, so the method ends without reconnecting.
                                    return;
                                }
                            }
                            else if (strWSRecieveString == "Ping Failed...")
                            {
                                Log.WriteLogFile("@@@ CW ["+strWSRecieveString+"]");
                                // A failed ping closes and drops the client. It reconnects after
                                // 10 seconds unless exit was requested, in which case the method
                                // ends.
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                                if (WebLauncher.GetInstance.isExitConnection != true)
                                {
                                    Thread.Sleep(10000);
                                    isReconnectRequired = true;
                                    break;
                                }
                                else
                                {
                                    Log.WriteLogFile("User WebSocket Creation failed 1");
                                    return;
                                }
                            }
                            else if (strWSRecieveString.Contains("\"desc\":\"invalid token\"") || strWSRecieveString.Contains("\"desc\":\"invalid value passed for token\""))
                            {
                                Log.WriteLogFile(strWSRecieveString);
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                                if (WebLauncher.GetInstance.isExitConnection != true)
                                {
                                    Thread.Sleep(10000);
                                    if (IsGetViewerUsersCalled == false)
                                    {
                                        IsGetViewerUsersCalled = true;
                                        isReconnectRequired = true;
                                        break;
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("Stopped Update of list due to continuous invalid token error.");
                                        WebLauncher.GetInstance.isExitConnection = true;
                                        Log.WriteLogFile("WebSocketBroker Token Invalid so return");
                                        WebLauncher.GetInstance.ShowMessageBox(GalviRio.Properties.strings.String_UnableConnect, "");
                                        return;
                                    }
                                }
                            }
                            else if (strWSRecieveString.ToLower().Contains("\"error\"") && !strWSRecieveString.Contains("\"desc\":\"Host is logged out state\""))
                            {
                                Log.WriteLogFile("Received error in broker: wait" + strWSRecieveString);
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                                if (WebLauncher.GetInstance.isExitConnection != true)
                                {
                                    count = count + 1;
                                    if (count < 21)
                                    {
                                        Thread.Sleep(500);
                                        isReconnectRequired = true;
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(120000);
                                        isReconnectRequired = true;
                                        break;
                                    }
                                }
                            }
                            // Reaching here means the payload is a normal message, so the error
                            // counter and the invalid-token allowance both reset.
                            count = 0;
                            IsGetViewerUsersCalled = false;
                            try
                            {
                                // "type" takes precedence over "msg". A type not listed below is
                                // ignored without a log entry. Any exception while parsing or
                                // dispatching is logged by the inner catch, and the receive loop
                                // carries on.
                                var data = JsonConvert.DeserializeObject<WebsocketJson>(strWSRecieveString);

                                if (!string.IsNullOrEmpty(data.type))
                                {
                                    switch (data.type.ToLower())
                                    {
                                        case "update_user_computer_settings":
                                            // Runs on the receive thread, so no further message is
                                            // read until the settings are applied.
                                            ApplyUserComputerSettings(strWSRecieveString);
                                            break;

                                        case "get_logged_in_state":
                                        case "hostlogin_state":
                                            {
                                                // Copied into a local so the thread's closure keeps
                                                // this payload. strWSRecieveString is reassigned by
                                                // the next receive.
                                                string hostLoggedStateData = strWSRecieveString;
                                                Thread newThread = new Thread(delegate ()
                                                {
                                                    ApplyHostLoginState(hostLoggedStateData);
                                                });
                                                // Each login-state message gets its own new STA
                                                // thread, so handling it does not hold up the
                                                // receive loop.
                                                newThread.SetApartmentState(ApartmentState.STA);
                                                newThread.Start();
                                            }
                                            break;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(data.msg))
                                {
                                    // Same pattern for "msg" payloads: a local copy, then a new
                                    // STA thread per message.
                                    string codeData = strWSRecieveString;
                                    Thread newThread = new Thread(delegate ()
                                    {
                                        MessageReceivedFromCodecHost(codeData);
                                    }); 
                                    newThread.SetApartmentState(ApartmentState.STA);
                                    newThread.Start();
                                }
                                else
                                {
                                    Log.WriteLogFile("Empty output from viewer broker call");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("Exception @ CreateWebLauncherWebSocket inner [" + ex.ToString() + "]");
                            }
                        }
                    }
                    // Only the break paths that set isReconnectRequired lead back to the outer
                    // loop. An inner loop that ended because exit was requested falls through to
                    // the final break.
                    if (isReconnectRequired)
                        continue;
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ CreateWebLauncherWebSocket [" + ex.ToString() + "]");
                }
                // Reached after the inner loop ends without a reconnect request, or after an
                // exception. Either way the method ends with no further connect attempt. A caught
                // ThreadAbortException is re-raised by the runtime at the end of its catch block.
                break;
            }
        }

        /// <summary>
        /// The first matching flag wins, in the order user, sub user, subadmin, super admin. If no
        /// flag is set, an empty string is returned.
        /// </summary>
        private string GetExistingUserRole()
        {
            string roleName = string.Empty;

            if (GetInstance.ObjUt.User)
                roleName = "user";
            else if (GetInstance.ObjUt.SubUser)
                roleName = "sub user";
            else if (GetInstance.ObjUt.SubAdmin)
                roleName = "subadmin";
            else if (GetInstance.ObjUt.SuperAdmin)
                roleName = "super admin";

            return roleName;
        }


        /// <summary>
        /// Consumer side of the CQJson queue. Each pass waits for one signal on App.semaphore, then
        /// dequeues at most one item and routes it by type. A null dequeue result does nothing. The
        /// loop only ends when the thread is aborted.
        /// </summary>
        private void DequeueJson()
        {
            try
            {
                Log.WriteLogFile("Start DJT");
                string outString = string.Empty;
                while (true)
                {
                    try { App.semaphore.WaitOne(); }
                    catch(Exception e)
                    {
                        // If WaitOne throws, the loop waits 1.5 seconds and still tries to
                        // dequeue, so an item may be taken without a signal.
                        Log.WriteLogFile("E @ waitone [" + e.ToString() + "]");
                        Thread.Sleep(1500);
                    }
                    try
                    {
                        CQJsonData cqData = CQJson.GetInstance.DequeJson();
                        if (cqData != null)
                        {
                            outString = cqData.jsondata;
                            switch (cqData.jsontype)
                            {
                                case CQType.IncrementalRefreshForList:
                                    Log.WriteIncLogFile("Incremental Refresh - DJS  : [" + outString + "]");
                                    ExecuteIncrementalRefresh(outString);
                                    break;

                                case CQType.FullRefreshForList:
                                    ExecuteFullRefresh(outString);
                                    break;

                                case CQType.RemoveHostMachinesFromList:
                                    Log.WriteIncLogFile("Remove Host - DJS  : [" + outString + "]");
                                    RemoveMachineFromListForRemoveComputer(outString);
                                    break;

                                case CQType.GroupOperationForList:
                                    Listing.GroupListOperations.GetInstance.UpdateGroupDetails(outString);
                                    break;

                                case CQType.IncrementalSelfOnlineRefreshForList:
                                case CQType.IncrementalSelfOfflineRefreshForList:
                                    // Self-machine online and offline items are passed as the
                                    // whole CQJsonData, not just the JSON text, so the handler can
                                    // read the item type.
                                    UpdateIncrementalSelfMachineForList(cqData);
                                    break;
                                case CQType.SchedulerOperationForList:
                                    SchedulerListOperations.GetInstance.UpdateSchedulerEventData(outString);
                                    break;
                                default:
                                    Log.WriteLogFile("OutString : DJS [" + outString + "]");
                                    // Any other type goes through HandleDefaultCase, which checks
                                    // the text against the three service control strings.
                                    HandleDefaultCase(outString);
                                    break;
                            }
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                        // break leaves the loop. The runtime would re-raise the abort at the end
                        // of this catch in any case.
                        Log.WriteLogFile("E @ DT Abort [" + e.ToString() + "]");
                        break;
                    }
                    catch(Exception e)
                    {
                        Log.WriteLogFile("E @ DT [" + e.ToString() + "]");
                        // Abort is detected from the exception text. Any other error pauses 100 ms
                        // and the loop continues with the next item.
                        if (!e.ToString().Contains("Thread was being aborted"))
                            Thread.Sleep(100);
                        else
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Exception @ DequeueJsonThread() [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// The control strings must match exactly here, with no trimming. Anything else is queued
        /// as a full-refresh item for DequeueJson. Example: " removed host" with a leading space
        /// misses the case and is queued as list data for ExecuteFullRefresh.
        /// </summary>
        private void HandleHostDetails(string outString)
        {
            switch (outString)
            {
                case "cancelled user":
                    HandleCanceledUser(outString);
                    break;
                case "invalid token crash":
                    HandleInvalidTokenCrash(outString);
                    break;
                case "removed host":
                    HandleRemoveHost(outString);
                    break;
                default:
                    {
                        CQJsonData cqInitData = new CQJsonData();
                        cqInitData.jsontype = CQType.FullRefreshForList;
                        cqInitData.jsondata = outString;
                        // The second argument is passed as 0.
                        CQJson.GetInstance.EnqueJson(cqInitData, 0);
                    }
                    break;
            }
        }

        /// <summary>
        /// All three checks run in turn. Each compares the trimmed text with its own string, so at
        /// most one acts. Each handler also catches its own exceptions, so a failure in one does
        /// not skip the others.
        /// </summary>
        private void HandleDefaultCase(string outString)
        {
            try
            {
                HandleCanceledUser(outString);
                HandleInvalidTokenCrash(outString);
                HandleRemoveHost(outString);
            }
            catch (Exception e)
            {
                Log.WriteLogFile(" E @ HDC [" + e.ToString() + "]");
            }
        }

        private void HandleCanceledUser(string OutString)
        {
            try
            {
                // Trimming lets the marker match even with surrounding spaces or a trailing
                // newline. A null string throws here and is logged.
                if (OutString.Trim() == "cancelled user")
                {
                    Log.WriteLogFile("Cancelled user ");
                    ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref GetInstance.objListOfThreads.CancelledAccountThread);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ HCU [" + e.ToString() + "]");
            }
        }

        private void HandleRemoveHost(string OutString)
        {
            try
            {
                if (OutString.Trim() == "removed host")
                {
                    Log.WriteLogFile("removed host event from Service - DJ");
                    // HandleHostRemovedMsg runs on a new thread, and ClearCursor runs at once on
                    // the caller's thread without waiting for it.
                    new Thread(HandleHostRemovedMsg).Start();
                    ClearCursor();
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ HRH [" + e.ToString() + "]");
            }
        }

        private void HandleInvalidTokenCrash(string OutString)
        {
            try
            {
                if (OutString.Trim() == "invalid token crash")
                {
                    Log.WriteLogFile("invalid token crash received from Service");
                    // Order: stop the service, restart the WebSocket thread with false, then queue
                    // the configure screen on its own thread slot.
                    StopRemotePCService();
                    LaunchWebSocketThread("HandleInvalidTokenCrash",false);
                    ThreadFunctions.CreateThread(ShowConfigureGridForEvent, ref GetInstance.objListOfThreads.AwaitForShowConfigureGridthread);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ HITC [" + e.ToString() + "]");
            }
        }

        private void HandleBRIVEDOR360Notification(string outString)
        {
            try
            {
                // The local user name from the DesktopIconClick section is used as the INI section
                // name for both writes.
                string sLocalUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                UPDATEIDRIVE360DETAILS objBrivedor360 = JsonConvert.DeserializeObject<UPDATEIDRIVE360DETAILS>(outString);
                // Each field has its own try, so a failure on one does not stop the other. A null
                // parse result makes both throw and both writes are skipped silently. Values are
                // stored as the property's ToString text.
                try
                {
                    var result = objBrivedor360.is_backup_plan_activated.ToString();
                    if (!string.IsNullOrEmpty(result))
                        ConfigurationIniFile.GetInstance.Write("Backup_Plan_Activated", result, sLocalUserName);
                }
                catch (Exception) { }

                try
                {
                    var result = objBrivedor360.is_backup_user_registered.ToString();
                    if (!string.IsNullOrEmpty(result))
                        ConfigurationIniFile.GetInstance.Write("Backup_User_Registered", result, sLocalUserName);
                }
                catch (Exception) { }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ HandleBRIVEDOR360Notification [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Picks the upper and lower banners from the INI state. It only runs when the Login value
        /// is exactly "true"; ecomflag is read from the section named after the logged-in email.
        /// Banner calls go through BeginInvoke, so they take effect after this method has moved on,
        /// and the log lines may come first.
        /// </summary>
        private void HandleAccountUpdateStatus()
        {
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                string accountStatus = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings");
                string mailID = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string ecomFlag = ConfigurationIniFile.GetInstance.Read("ecomflag", mailID);

                ConfigurationIniFile.GetInstance.Read("PlanType", "General Settings");

                if (!IsMachineConfigured())
                {
                    // Flag "y" with status "s": a visible free-trial upper banner is hidden and
                    // the reactivate lower banner is shown. The method then goes on to the checks
                    // further below.
                    if (ecomFlag.ToLower() == "y" && accountStatus.ToLower() == "s")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            BannerTypes currentVisiblebannerType = GetCurrentVisibleUpperBanner();

                            if (currentVisiblebannerType == BannerTypes.FreeTrial)
                            {
                                DisplayUpperBanner(BannerTypes.NoBanner, false);
                            }
                            DisplayLowerBanner(BannerTypes.ReActivate);                            
                        }));
                        Log.WriteLogFile("Showing reactivate lower banner");
                    }

                    else if (ecomFlag.ToLower() == "ft" ||
                        ecomFlag.ToLower() == "f" || ecomFlag.ToLower() == "s" || ecomFlag.ToLower() == "n" || string.IsNullOrEmpty(ecomFlag))
                    {
                        // Suspended status with any of these flags shows the upgrade lower banner
                        // and returns. The subuser message is picked only when both values are
                        // exactly uppercase "S". For example, flag "s" with status "s" gets the
                        // general suspended message.
                        if (accountStatus.ToLower() == "s")
                        {
                            if (ecomFlag == "S" && accountStatus == "S")
                            {
                                List<string> ParamsList = new List<string>() { GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage3, "false" };
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    GetInstance.DisplayLowerBanner(BannerTypes.UpGrade, ParamsList);
                                }));
                                Log.WriteLogFile("Showing upgrade lower banner for subuser");
                                return;
                            }
                            else
                            {
                                List<string> ParamsList = new List<string>() { GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage2 };
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    GetInstance.DisplayLowerBanner(BannerTypes.UpGrade, ParamsList);
                                }));
                            }
                            Log.WriteLogFile("Account cancelled/suspended, so showing upgrade lower banner");
                            return;
                        }                             
                    }
                    // Free flag with active status shows the Free upper banner. Active flag with
                    // active status decides the lower banner from IsFullSuite and the user's role.
                    if (ecomFlag.ToLower() == "f" && accountStatus.ToLower() == "y")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            GetInstance.DisplayUpperBanner(BannerTypes.Free, false);
                        }));
                    }
                    else if (ecomFlag.ToLower() == "y" && accountStatus.ToLower() == "y")
                    {
                        if (IsFullSuite())
                        {
                            if (IsMachineConfigured())
                            {
                                DisplayLowerBanner(BannerTypes.NoBanner);
                                Log.WriteLogFile("Displaying No lower banner @ HAUS");
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    // Only users and super admins are offered the configure-now
                                    // banner; other roles get no lower banner.
                                    if (ObjUt.User || ObjUt.SuperAdmin)
                                    {
                                        DisplayLowerBanner(BannerTypes.ConfigureNow);
                                        Log.WriteLogFile("Displaying CN lower banner @ HAUS");
                                    }
                                    else
                                    {
                                        DisplayLowerBanner(BannerTypes.NoBanner);
                                        Log.WriteLogFile("Displaying No lower banner @ HAUS");
                                    }
                                }));
                            }
                        }
                        else
                        {
                            DisplayLowerBanner(BannerTypes.NoBanner);
                            Log.WriteLogFile("Displaying No lower banner for viewer build @ HAUS");
                        }                        
                    }
                }
                else
                {
                    // On a configured machine the lower banner is cleared, unless
                    // IsAccountNeedsToUpgrade reports that an upgrade is still needed.
                    if (IsMachineConfigured())
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            if (!GetInstance.IsAccountNeedsToUpgrade()) 
                            {
                                DisplayLowerBanner(BannerTypes.NoBanner);
                            }
                        }));
                        Log.WriteLogFile("Machine configured, remove lower banner");
                    }
                    else if (IsFullSuite())
                    {                        
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            if (ObjUt.User || ObjUt.SuperAdmin)
                            {
                                DisplayLowerBanner(BannerTypes.ConfigureNow);
                                Log.WriteLogFile("Displaying CN lower banner @ HAUS");
                            }
                            else
                            {
                                DisplayLowerBanner(BannerTypes.NoBanner);
                                Log.WriteLogFile("Displaying No lower banner @ HAUS");
                            }
                        }));                        
                    }
                }
            }
        }

        /// <summary>
        /// Clears the stored free-trial day count and hides the upper banner synchronously on the
        /// UI thread. It then reloads user information and re-evaluates the banners. The upgrade
        /// notice is shown only when AccountStatus is "y", in any case, and is passed 5. The
        /// more-options menu is refreshed last.
        /// </summary>
        private void HandleAccountUpgradeNotification()
        {
            try
            {
                string mailID = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("FreeTrailDays", string.Empty, mailID);

                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    GetInstance.DisplayUpperBanner(BannerTypes.NoBanner, false);
                });

                GetUserInformation();            
                HandleAccountUpdateStatus();
                if (ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings").ToLower() == "y")
                {
                    CommonMethods.GetInstance.DisplayNotification(GalviRio.Properties.strings.Strings_AccountHasBeenUpgraded, true, 5);
                }

                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    ucUpperGrid.RefreshMoreOptionsMenuState();
                    ucUpperGrid.UpdateMoreOptions();
                });
            }
            catch (Exception e1)
            {
                Log.WriteLogFile("Exception @ upgrade_info [" + e1.ToString() + "]");
            }
            // Logged whether or not the steps above threw.
            Log.WriteLogFile("Receive upgrade_info from broker");

            try
            {
                // On a configured machine a one-time WebSocket is started on the
                // RestartWebSocketThread slot after the upgrade.
                if (IsMachineConfigured())
                {
                    ThreadFunctions.CreateThread(CreateOneTimeWebSocket, ref GetInstance.objListOfThreads.RestartWebSocketThread);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile(" E @ Receive upgrade_info from broker [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// sUserType carries account_type from the notification. Exactly "sub_user" or "sub_admin"
        /// gets the admin-suspended text; anything else, including the empty default, gets the
        /// account-cancelled text. Logout and dialog both run synchronously on the UI thread,
        /// logout first. Unlike the delete and cancel handlers, there is no configured-machine
        /// check.
        /// </summary>
        public void HandleAccountSuspendedNotification(string sUserType = "")
        {
            try
            {
                ClearCursor();
                System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                {
                    LogoutApplication(true, false, "");
                    if (sUserType == "sub_user" || sUserType == "sub_admin")
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.Srinng_adminSuspended, RPCMessageBoxOperation.LogOutInvalidToken);
                    }
                    else
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.String_AccountCancelled, RPCMessageBoxOperation.LogOutInvalidToken);
                    }
                });
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Exception Handling Account cancel change: " + e.Message);
            }
        }

        /// <summary>
        /// On a configured machine this only logs. Otherwise it logs out, then shows the
        /// deactivated-by-admin dialog, all inside one synchronous dispatcher call.
        /// </summary>
        public void HandleAccountDeletedNotification()
        {
            try
            {
                ClearCursor();
                string mailID = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string ecomflag = ConfigurationIniFile.GetInstance.Read("ecomflag", mailID);

                System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (IsMachineConfigured())
                    {
                        Log.WriteLogFile("Account deleted notitifcation recieved but machine configured state");
                    }
                    else
                    {
                        LogoutApplication(true, false, "");
                        Log.WriteLogFile("Account deleted notitifcation recieved,machine not configured state so logout application");

                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.String_AccountDeactivatedByAdmin, RPCMessageBoxOperation.LogOutInvalidToken);
                    }                   
                });
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Exception Handling Account deleted change: " + e.Message);
            }
        }

        /// <summary>
        /// Does nothing in a link's own process. Otherwise it follows the deletion rules, and the
        /// message depends on whether ecomflag is exactly "S".
        /// </summary>
        public void HandleAccountCancelNotification()
        {
            // Read on the calling thread before the dispatcher call and captured by the lambda,
            // which chooses the dialog text.
            string strEcomflag;
            try
            {
                // Returns before ClearCursor, so a link process keeps its cursor and session
                // untouched.
                if (WebLauncher.IsLinkProcess)
                {
                    return;
                }
                ClearCursor();

                string mailID = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                strEcomflag = ConfigurationIniFile.GetInstance.Read("ecomflag", mailID);

                System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (IsMachineConfigured())
                    {
                        Log.WriteLogFile("Account cancel notitifcation recieved but machine configured state");
                    }
                    else
                    {
                        LogoutApplication(true, false, "");
                        Log.WriteLogFile("Account cancel notitifcation recieved,machine not configured state so logout application");
                        
                        // The comparison is case-sensitive, so a lowercase "s" gets the general
                        // cancelled text.
                        if (strEcomflag == "S")
                        {
                            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.Strings_AccountCanceledByAdmin, RPCMessageBoxOperation.LogOutInvalidToken);
                        }
                        else
                        {
                            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.String_AccountCancelled, RPCMessageBoxOperation.LogOutInvalidToken);
                        }
                    }                   
                });
            } 
            catch (Exception e)
            {
                Log.WriteLogFile("Exception Handling Account cancel change: " + e.Message);
            }
        }       
    }
}
