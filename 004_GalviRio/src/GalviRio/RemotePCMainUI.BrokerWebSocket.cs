using Microsoft.Win32;
using Newtonsoft.Json;
using GalviRio.Properties;
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Create the websocket, for autoloading response
        /// </summary>
        /// <param name="prefixFunctionname"></param>
        /// <param name="bRefreshButtonClick"></param>
        public void LaunchWebSocketThread(string prefixFunctionname, bool bRefreshButtonClick = false)
        {
            // Any exception from choosing or starting the thread is logged with the E @ LWST
            // prefix and swallowed, so callers never see a failure from this method.
            try
            {
                // prefixFunctionname only tags the log line, so the log shows which caller asked
                // for the launch.
                Log.WriteLogFile(prefixFunctionname + " @ Launch WebSocket Thread");

                // The long-lived listener is chosen when the suite websocket is enabled or when an
                // earlier UI connection has already fallen back to the service, so that a
                // reconnect attempt resumes.
                if (IsEnableSuiteWebsocket || bUIWebSocketFailed)
                {
                    // Both long-lived branches share _cwDebounceLock and _lastCWcalledTime, so a
                    // launch from either branch suppresses a launch from the other inside the
                    // window. The window is whatever _cwDebouncInterval holds; the 2 s in the log
                    // text is not read from it.
                    lock (_cwDebounceLock) 
                    {
                        // Worked example with a 2 s interval: a previous launch at 10:00:00.0 and
                        // a new request at 10:00:01.5 differ by 1.5 s, which is under 2 s, so the
                        // request is dropped; at 10:00:02.1 the 2.1 s gap passes and the launch
                        // proceeds.
                        if (DateTime.Now - _lastCWcalledTime < _cwDebouncInterval)
                        {
                            Log.WriteLogFile("createwebsokcet skipped @ LaunchWebSocketThread1 – debounce active (within 2 s)");
                            return;
                        }
                        // The timestamp is updated inside the lock, before the thread starts, so a
                        // second caller racing this one sees the new time and is debounced.
                        _lastCWcalledTime = DateTime.Now;
                    }
                    // The thread slot is passed by ref, so the helper can store the new thread in
                    // objListOfThreads.SuiteWebsocketForRefreshThread. The one-time path uses a
                    // different slot, RestartWebSocketThread.
                    ThreadFunctions.CreateThread(new Action(CreateWebsocket), ref GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
                }
                else if (!IsMachineConfigured())
                {
                    // This is the same debounce as the first branch. It is repeated here because a
                    // machine that is not configured also needs the long-lived listener even when
                    // the suite websocket is off.
                    lock (_cwDebounceLock) 
                    {
                        if (DateTime.Now - _lastCWcalledTime < _cwDebouncInterval)
                        {
                            Log.WriteLogFile("createwebsokcet skipped @ LaunchWebSocketThread2 – debounce active (within 2 s)");
                            return;
                        }
                        _lastCWcalledTime = DateTime.Now;
                    }
                    // Both long-lived branches use the same thread slot, so the two branches
                    // cannot keep separate listener threads in it.
                    ThreadFunctions.CreateThread(new Action(CreateWebsocket), ref GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
                }
                else //to show toaster msg or t show progress indicator.
                    ThreadFunctions.CreateThread(new Action(CreateOneTimeWebSocket), ref GetInstance.objListOfThreads.RestartWebSocketThread);
            }
            catch (Exception e)
            {
                // e.ToString() is logged, so the stack trace is kept along with the message.
                Log.WriteLogFile("E @ LWST [" + e.ToString() + "]");
            }
        }
        
        /// <summary>
        /// Need to extend, to connect to specific broker, other than ui broker.
        /// </summary>
        public void CreateOneTimeWebSocket()
        {
            // outString is declared outside the first try so that the parsing block after its
            // catch can read whatever text was received. If no message arrived, it is still empty
            // at that point.
            string outString = string.Empty;
            // trialcount counts consecutive failed connection attempts. It picks the retry delay:
            // a short wait for the first 20 failures and a long one after that.
            int trialcount = 0;       
            // The first try covers closing the previous temp socket, connecting and the single
            // receive. Every early exit inside it clears the cursor before returning.
            try
            {    
                //close the temp websocket
                try
                {
                    // make sure temp temp websocket disposed
                    if (restartWebSockForHostList != null)
                        if (restartWebSockForHostList.isConnected)
                            restartWebSockForHostList.CloseConnection();
                }
                catch (Exception)
                { }


                // The loop has no attempt limit and ends only on a successful connection or a
                // logout. Trace: failures 1 to 20 leave trialcount below 21 and wait 500 ms each,
                // about 10 s in total; from the 21st failure each retry waits 2 minutes.
                while (true)
                {
                    // The login flag is read again on every pass, so a logout during a long retry
                    // wait stops the retries at the next pass instead of connecting for a
                    // signed-out account.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true") //this check needed - for network failure case not to send any event..
                    {
                        Log.WriteLogFile("Comingout from websocket creation, since account got logged out - COTW");
                        return;
                    }
                    // The username is found indirectly: the stored Username value is used as the
                    // key into the AT section, so both reads must succeed for the username to be
                    // set.
                    string userName = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT");
                    string viewerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

                    // WB holds the broker host, and any message that changes it takes effect for
                    // connections built after that change.
                    string WB = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
                    string macID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();

                    // An empty or missing broker setting falls back to the built-in host, so the
                    // URI below always has a host part.
                    if (string.IsNullOrEmpty(WB))
                        WB = "broker1.hostbroker.example";

                    // The machine id carries the _RWS suffix here and _S in the long-lived
                    // listener, so the broker receives different ids from the two connections.
                    // gzip_output=yes asks for compressed output.
                    string brokerConnectURI = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_RWS&gzip_output=yes", WB, userName, viewerAT, macID);

                    // The three proxy strings stay empty unless a local proxy is configured, and
                    // are passed empty to the client in that case.
                    string urlProxy = string.Empty;
                    string userProxy = string.Empty;
                    string passProxy = string.Empty;
                    if (CommonMethods.GetInstance.IsLocalProxyConfigured())
                    {
                        urlProxy = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                        userProxy = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                        passProxy = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                    }

                    // A new client replaces restartWebSockForHostList on every attempt.
                    // isConnected is read straight after construction, so the constructor is
                    // expected to have attempted the connection. The last argument is false here
                    // and true in the long-lived listener.
                    restartWebSockForHostList = new WebSocketClient(brokerConnectURI, urlProxy, userProxy, passProxy, false);
                    if (restartWebSockForHostList.isConnected)
                        break;
                    else
                    {
                        // The cursor is cleared on each failed attempt, so a busy cursor shown by
                        // the caller does not stay up during the retry waits.
                        ClearCursor();
                        trialcount += 1;
                        if (trialcount < 21)
                        {
                            Log.WriteLogFile("$$$$$ One time Websock Broker Creation failed");
                            Thread.Sleep(500);
                        }
                        else
                            Thread.Sleep(2 * 60 * 1000); //2 min
                    }
                }

                // The connection result is checked and logged once more before the single receive.
                if (!restartWebSockForHostList.isConnected)
                {
                    ClearCursor();
                    Log.WriteLogFile("$$$$$ restart websocket connection not succeeded");
                    return;
                }
                else
                    Log.WriteLogFile("$$$$$ restart websocket connection succeeded");


                // Exactly one message is read from this socket. Later broker messages on this
                // connection are never read here.
                outString = restartWebSockForHostList.RecieveDataAsString(); 

                // The receive call reports a closed connection and a failed ping as these literal
                // strings, not as exceptions, so they must be matched before any JSON parsing.
                if (outString == "ConnectionClosed")
                {
                    ClearCursor();
                    Log.WriteLogFile("$$$$$ restart websocket connection closed");
                    return;
                }
                else if (outString == "Ping Failed...")
                {
                    ClearCursor();
                    Log.WriteLogFile("$$$$$ restart websocket ping failed");
                    return;
                }
                else if (outString.Contains("\"desc\":\"invalid token\"") || outString.Contains("\"desc\":\"invalid value passed for token\""))
                {
                    // Token rejection is detected by substring matching on the raw JSON, so only
                    // these exact desc texts count as token errors.
                    ClearCursor();
                    Log.WriteLogFile("$$$$$ restart websocket invalid token / invalid value passed for token");
                    return;
                }
                else if (outString.ToLower().Contains("\"error\""))
                {
                    // Any other reply with an "error" key, matched case-insensitively on the
                    // lowered text, also ends the fetch without touching the list.
                    ClearCursor();
                    Log.WriteLogFile("$$$$$ restart websocket - error");
                    return;
                }                    
            }
            catch (ThreadAbortException e)
            {
                // ThreadAbortException is logged here, and the runtime raises it again when this
                // catch ends, so the parsing below does not run after an abort.
                Log.WriteLogFile("$$$$$ ThreadAbortException - restart websocket - exception [" + e.ToString() + "]");
            }
            catch (Exception e)
            {
                // After any other exception, control falls through to the parsing block with
                // whatever outString holds.
                Log.WriteLogFile("$$$$$ restart websocket - exception [" + e.ToString() + "]");
            }

            try
            {
                // Parsing happens only after the sentinel and error checks, so the switch below
                // sees ordinary broker messages.
                WebsocketJson jsonResult = JsonConvert.DeserializeObject<WebsocketJson>(outString);
                if (!string.IsNullOrEmpty(jsonResult.type))
                {
                    // The type is lowered before the switch, so the case labels match in any
                    // letter case. Types other than the two list types are ignored by this fetch.
                    switch (jsonResult.type.ToLower())
                    {
                        case "incremental_host_details":
                            try
                            {
                                // An incremental message whose list is literally empty, written as
                                // incremental_host_details":[], is skipped so no empty update is
                                // queued.
                                if (!outString.Contains("incremental_host_details\":[]") && !string.IsNullOrEmpty(outString.Trim()))
                                {
                                    CQJsonData jd = new CQJsonData();
                                    jd.jsontype = CQType.IncrementalRefreshForList;
                                    jd.jsondata = outString;
                                    // The incremental item is queued with the number of host
                                    // entries as its second argument, while full refreshes pass 0.
                                    CQJson.GetInstance.EnqueJson(jd, jsonResult.host_details.Count);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteLogFile("Exception in incremental_host_details [" + e.ToString() + "]");
                            }
                            break;
                        // A full host list replaces the displayed list through the
                        // FullRefreshForList queue type. The cursor is cleared once it has been
                        // queued.
                        case "host_details":
                            try
                            {
                                if (!string.IsNullOrEmpty(outString))
                                {
                                    CQJsonData jd = new CQJsonData();
                                    jd.jsontype = CQType.FullRefreshForList;
                                    jd.jsondata = outString;
                                    CQJson.GetInstance.EnqueJson(jd, 0);
                                }
                            }
                            catch (Exception)
                            { }
                            ClearCursor();
                            break;
                    }
                }
                else if (!string.IsNullOrEmpty(jsonResult.msg))
                {
                    // A message that has no type but has msg text is handed to
                    // MessageReceivedFromCodecHost on its own STA thread, the apartment WPF needs
                    // for UI objects.
                    Thread objThread = new Thread(() => MessageReceivedFromCodecHost(outString));
                    objThread.SetApartmentState(ApartmentState.STA);
                    objThread.Start();
                }
                else
                {
                    // A parsed message with neither type nor msg is only logged.
                    ClearCursor();
                    Log.WriteLogFile("$$$$ Empty output from viewer broker call");
                }
            }
            catch (Exception ex)
            {
                // Parse failures are logged with only the exception message, not the stack trace.
                ClearCursor();
                Log.WriteLogFile("$$$$ writing HostList from viewer broker call [StartNewWesock]: " + ex.Message);
            }                
            // The cursor is cleared on every path that reaches this point. The temp socket is then
            // closed if it is still connected, and a failure while closing is logged.
            ClearCursor();

            //close the temp websocket
            try 
            {
                // make sure temp temp websocket disposed
                if (restartWebSockForHostList != null)
                    if (restartWebSockForHostList.isConnected)
                        restartWebSockForHostList.CloseConnection();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ closing temp websocket" + e.ToString());
            }
        }
       
        /// <summary>
        /// Web Socket Creation for new login
        /// </summary>
        private void CreateWebsocket()
        {
            // brokerConnectURI is rebuilt on every pass of the outer loop, so changes to the ini
            // settings (such as a new broker host) apply at the next reconnect.
            string brokerConnectURI = string.Empty;
            // trialcount counts consecutive failed connection attempts. It is reset to 0 only
            // after a successful connection.
            int trialcount = 0;
            // trialcounterror counts consecutive error replies from the broker. Any processed
            // message that is not an error resets it to 0.
            int trialcounterror = 0;
            // didTokenInvalid allows exactly one reconnect after an invalid-token reply. A second
            // invalid-token reply with no other processed message in between logs the user out.
            bool didTokenInvalid = false;
            // bIsNetWorkErr sets the delay after a closed connection. Trace: it starts true, so
            // the first ConnectionClosed waits 1 s and sets it false; if the next connection also
            // closes before any other message arrives, the wait is 10 s; any other message sets it
            // true again.
            bool bIsNetWorkErr = true;
            // Each pass of this loop builds a new connection and then reads from it. continue
            // means reconnect, and the break at the bottom ends the listener thread.
            while (true)
            {               
                // Each pass first adds TLS 1.2 to ServicePointManager.SecurityProtocol with a
                // bitwise OR, which leaves other enabled protocols in place. The setting applies
                // to the whole process, not just this socket.
                try
                {
                    //To enable TLS 1.2 for application
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                    // The login flag is checked at the start of every pass. After a logout, break
                    // leaves the outer loop and ends the thread instead of reconnecting.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true") //this check needed - for network failure case not to send any event..
                    {
                        Log.WriteLogFile("Comingout from websocket creation, since account got logged out -CW");
                        break;
                    }

                    // emailId is reused later as the ini section for per-account values and as the
                    // basis for the cache file names.
                    string emailId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string userName = ConfigurationIniFile.GetInstance.Read(emailId, "AT");
                    string viewerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

                    string WB = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
                    string macID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                    // appConfigurationPath is the folder for the host-list cache files. A Windows
                    // Store build uses its application data path instead.
                    string appConfigurationPath = GetApplicationConfigurationFilesPath();

                    if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                        appConfigurationPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath();

                    if (string.IsNullOrEmpty(WB))
                        WB = "broker1.hostbroker.example";

                    // The _S suffix keeps this connection's machine id apart from the one-time
                    // fetch, which uses _RWS.
                    brokerConnectURI = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_S&gzip_output=yes", WB, userName, viewerAT, macID);
                    // Every occurrence of the token is replaced with **** before logging. The
                    // empty check is needed because String.Replace throws ArgumentException when
                    // the value to replace is empty.
                    string maskedConnectURI = string.IsNullOrEmpty(viewerAT) ? brokerConnectURI : brokerConnectURI.Replace(viewerAT, "****");
                    Log.WriteLogFile("Wss log [" + maskedConnectURI + "]");

                    string urlProxy = string.Empty;
                    string userProxy = string.Empty;
                    string passProxy = string.Empty;
                    if (CommonMethods.GetInstance.IsLocalProxyConfigured())
                    {
                        urlProxy = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                        userProxy = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                        passProxy = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                    }
                   
                    Log.WriteLogFile("^^^^WebsockBroker before Creation call [" + maskedConnectURI + "] urlProxy [" + urlProxy + "]");
                    // Closing the old client and storing the new one happen under _wslockObject,
                    // so any other code that takes the same lock does not see the socket half
                    // replaced.
                    lock (_wslockObject)
                    {
                        // Dispose old webSocket to prevent connection leaks and duplicate events
                        try
                        {
                            // The previous client is closed before the new one is made, so a
                            // reconnect does not leave two live connections delivering the same
                            // events. Errors while closing are logged and ignored.
                            if (webSockForHostList != null)
                                webSockForHostList.CloseConnection();
                        }
                        catch (Exception ex) { Log.WriteLogFile("E @ closing previous webSockForHostList before recreate [" + ex.ToString() + "]"); }

                        webSockForHostList = null; //to make sure memory allocation removed.
                        // The final flag is true here, unlike the one-time fetch. Connection state
                        // is read right after construction, outside the lock.
                        webSockForHostList = new WebSocketClient(brokerConnectURI, urlProxy, userProxy, passProxy, true);
                    }
                    Log.WriteLogFile("^^^^WebsockBroker After Creation call");
                    // On a failed connection, attempts 1 to 20 wait 500 ms and retry. From the
                    // 21st failure, every retry runs the fallback block and then waits 2 minutes,
                    // because trialcount is not reset until a connection succeeds.
                    if (webSockForHostList == null || !webSockForHostList.isConnected)
                    {
                        ClearCursor();
                        trialcount += 1;
                        if (trialcount < 21)
                        {
                            Log.WriteLogFile("^^^^WebsockBroker Creation failed");
                            Thread.Sleep(500);
                            continue;
                        }
                        else
                        {
                            // The fallback runs only once per outage: bUIWebSocketFailed is set
                            // right after WebSocketFallbackEventsfromService starts, so later
                            // failures skip it, and only a full-suite install uses it.
                            try 
                            {
                                //fall back load if websocket is failed, called only once.
                                if (!bUIWebSocketFailed && IsFullSuite())
                                {
                                    // From this point the service delivers the events, and the
                                    // flags changed next make LaunchWebSocketThread keep choosing
                                    // the long-lived path.
                                    WebSocketFallbackEventsfromService();
                                    bUIWebSocketFailed = true;
                                    IsEnableSuiteWebsocket = false;
                                    // The 2 s pause comes before signalling the full-refresh
                                    // event.
                                    Thread.Sleep(2000);

                                    //full refresh call - in the case of when UI listens for service full refreshing..
                                    EventWaitHandle myEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FULL_REFRESH_FROM_SERVICE);
                                    // The named event is opened or created by name as manual-reset
                                    // and not initially signalled; Set leaves it signalled until
                                    // something resets it. If the event already exists, the
                                    // initial state given here is ignored.
                                    myEvent.Set();
                                    Log.WriteLogFile("Launching service websocket listerner threads.");
                                }

                                // bRefreshButtonClick is a field here. A pending refresh-button
                                // request is answered with a service full refresh and a success
                                // analytics record, then cleared so it is handled once.
                                if (bRefreshButtonClick)
                                {
                                    EventWaitHandle myEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FULL_REFRESH_FROM_SERVICE);
                                    myEvent.Set();
                                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.ui_refresh_click, null, "0", "1", "ui refreshed successfully", string.Empty, string.Empty, string.Empty);
                                    bRefreshButtonClick = false;
                                }
                            }
                            catch (ThreadAbortException)
                            { }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("ex@ UI side websocket failed case [" + ex.ToString() + "]");
                            }

                            // Each retry after the 20th failure waits 2 minutes, and the fallback
                            // set up above covers the gap.
                            Thread.Sleep(2 * 60 * 1000); //2 min
                            continue;
                        }
                    }
                    else
                    {
                        // A successful connection undoes an earlier fallback before the read loop
                        // starts.
                        if (webSockForHostList.isConnected)
                        {
                            // This runs only if the fallback had been started and this is a
                            // full-suite install. It stops the service listeners and restores the
                            // flags, so UI and service do not both deliver events.
                            if (bUIWebSocketFailed && IsFullSuite())
                            {
                                StopWebSocketFallbackEventsfromService();
                                bUIWebSocketFailed = false;
                                IsEnableSuiteWebsocket = true;
                                Log.WriteLogFile("Stopping service websocket listerner threads.");
                            }

                            // IsEnableSuiteWebsocket is also set when IsAnyHost returns true,
                            // whether or not a fallback happened.
                            if (IsAnyHost())
                                IsEnableSuiteWebsocket = true;

                            // A pending refresh-button request is recorded as successful and
                            // cleared. On this path no full-refresh event is signalled, because
                            // the connection itself delivers the list.
                            if (bRefreshButtonClick)
                            {
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.ui_refresh_click, null, "0", "1", "ui refreshed successfully", string.Empty, string.Empty, string.Empty);
                                bRefreshButtonClick = false;
                            }
                        }
                    }
                    Log.WriteLogFile("WebsockBroker Created Auto Refresh");

                    // Resetting trialcount here means a later connection failure starts again with
                    // the short 500 ms retries.
                    trialcount = 0;

                    // These variables are declared inside the outer loop, so the previously
                    // received message and the reconnect flag start empty for each new connection.
                    string APP_REMOTE_ACCESS_IP_CONTROL = "APP_REMOTE_ACCESS_IP_CONTROL";
                    string previousRcvdData = string.Empty;
                    string outString = string.Empty;
                    Boolean isIpControl = false;
                    // bReconnect is set by every error branch that breaks out of the read loop, so
                    // the outer loop can tell a reconnect apart from a normal exit.
                    bool bReconnect = false;






                    // Messages are read while the account is logged in and the machine is not
                    // configured. When that stops holding, the loop ends with bReconnect false and
                    // the thread exits at the bottom break.
                    while (IsAccoutLoginAndNotConfigured())
                    {
                        // Each call waits for the next message from the current socket; closures
                        // and ping failures come back as sentinel strings.
                        outString = webSockForHostList.RecieveDataAsString();


                        // The IP-control type name is matched case-insensitively anywhere in the
                        // text, so such messages skip the duplicate filter below.
                        if (outString.ToLower().Contains(APP_REMOTE_ACCESS_IP_CONTROL.ToLower()))
                        {
                            isIpControl = true;
                            Log.WriteLogFile("recevied APP_REMOTE_ACCESS_IP_CONTROL");
                        }
                        else
                            isIpControl = false;


                        // A message identical to the one before is dropped unless it is an
                        // IP-control, file-vault, msg or login-state message. Example: two
                        // identical host_details messages in a row refresh the list once, while
                        // two identical msg messages are both handled.
                        if (previousRcvdData != outString || 
                            isIpControl|| outString.Contains("\"type\":\"fileVaultError\"") ||
                            outString.Contains("\"msg\":") || outString.Contains("\"type\":\"get_logged_in_state\"") || outString.Contains("\"type\":\"current_hostlogin_state\"") || outString.Contains("\"type\":\"hostlogin_state\""))
                        {
                            
                            // Only messages that pass the filter become the new comparison value,
                            // so a dropped duplicate keeps the earlier copy.
                            previousRcvdData = outString;

                            // Any message other than a closure marks the link as working again, so
                            // the next closure gets the short 1 s wait.
                            if (outString != "ConnectionClosed")
                            {
                                bIsNetWorkErr = true;
                            }

                            // A closed connection leads to a reconnect only while the read-loop
                            // condition still holds. Otherwise the thread returns, and the outer
                            // loop does not run again.
                            if (outString == "ConnectionClosed")
                            {
                                Log.WriteLogFile(outString);
                                ClearCursor();

                                //User Websocket Creation failed,bcoz of Edit Account (network error).
                                if (IsAccoutLoginAndNotConfigured())
                                {
                                    // The reference is dropped before reconnecting; the outer loop
                                    // creates the next client.
                                    webSockForHostList = null;//for memory cleaning
                                    if (bIsNetWorkErr)
                                    {
                                        bIsNetWorkErr = false;
                                        // The first closure after working traffic waits 1 s. A
                                        // closure straight after a reconnect waits 10 s, which
                                        // slows the retries while the network stays down.
                                        Thread.Sleep(1000);
                                    }
                                    else
                                        Thread.Sleep(10 * 1000);
                                    // break leaves only the read loop; bReconnect then sends
                                    // control to the top of the outer loop.
                                    bReconnect = true;
                                    break; //creation
                                }
                                else
                                {
                                    ClearCursor();
                                    return;
                                }
                            }
                            else if (outString == "Ping Failed...")
                            {                                
                                // After a failed ping the socket is closed explicitly, the
                                // listener waits 10 s, and it reconnects, or it returns if the
                                // account state no longer allows reading.
                                ClearCursor();
                                Log.WriteLogFile("@@@ CW [" + outString + "]");
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;//for memory cleaning
                                if (IsAccoutLoginAndNotConfigured())
                                {
                                    Thread.Sleep(10 * 1000);
                                    bReconnect = true;
                                    break; //creation
                                }
                                else
                                {
                                    ClearCursor();
                                    Log.WriteLogFile("User Websocket Creation failed, bcoz of not logged in to application.");
                                    return;
                                }
                            }
                            else if (outString.Contains("\"desc\":\"invalid token\"") || outString.Contains("\"desc\":\"invalid value passed for token\""))  
                            {
                                // The raw token-error reply is logged before the socket is closed
                                // and dropped.
                                Log.WriteLogFile(outString); 
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;//for memory cleaning
                                if (IsAccoutLoginAndNotConfigured())
                                {
                                    //As a fix for not updating list
                                    Thread.Sleep(10 * 1000);

                                    // The first invalid-token reply reconnects after the 10 s
                                    // wait.
                                    if (!didTokenInvalid)
                                    {
                                        didTokenInvalid = true;
                                        bReconnect = true;
                                        break;
                                    }
                                    else
                                    {
                                        // A second consecutive invalid-token reply logs out
                                        // instead of reconnecting. The thread returns after
                                        // LogoutApplication(true).
                                        ClearCursor();
                                        Log.WriteLogFile("Stopped Update of list due to continuous invalid token error. Logging out.");
                                        LogoutApplication(true);
                                        return;
                                    }
                                }
                            }
                            else if (outString.ToLower().Contains("\"error\"") && !outString.Contains("\"desc\":\"Host is logged out state\"")) // no need to reload for ("desc":"Host is logged out state")
                            {
                                // Error replies whose desc says the host is logged out are
                                // excluded above. They are parsed normally instead of forcing a
                                // reconnect.
                                Log.WriteLogFile("Received error in broker: wait" + outString);
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;//for memory cleaning
                                if (IsAccoutLoginAndNotConfigured())
                                {
                                    trialcounterror++;
                                    // Same pattern as connection failures: error replies 1 to 20
                                    // reconnect after 500 ms, and from the 21st in a row each
                                    // reconnect waits 2 minutes.
                                    if (trialcounterror < 21)
                                    {
                                        Thread.Sleep(500);
                                        bReconnect = true;
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(2 * 60 * 1000); //2 min
                                        bReconnect = true;
                                        break;
                                    }
                                }
                            }

                            //incase no error and token invalid cases
                            trialcounterror = 0;
                            // This line is reached by any message that did not break out or return
                            // above, so both counters measure only consecutive token and error
                            // failures.
                            didTokenInvalid = false;

                            try
                            {
                                // Each processed message is parsed once into WebsocketJson, and
                                // its fields are used by the type switch below.
                                WebsocketJson jsonResult = JsonConvert.DeserializeObject<WebsocketJson>(outString);

                                // Account option and account type are saved under the account's
                                // own ini section whenever a message carries them, whatever its
                                // type.
                                if (!string.IsNullOrWhiteSpace(jsonResult.op))
                                    ConfigurationIniFile.GetInstance.Write("Account_Option", jsonResult.op, emailId);

                                if (!string.IsNullOrWhiteSpace(jsonResult.account_type))
                                    ConfigurationIniFile.GetInstance.Write("Account_type", jsonResult.account_type, emailId);


                                if (!string.IsNullOrEmpty(jsonResult.type))
                                {
                                    // The type is lowered before matching, so the case labels must
                                    // be lower case. A type that matches no label falls to the
                                    // default case and is logged.
                                    switch (jsonResult.type.ToLower())
                                    {
                                        // Connect acknowledgements and best-proxy messages need no
                                        // action here.
                                        case "connect":
                                            break;
                                        case "bestproxy":
                                            break;
                                        case "incremental_host_details":
                                            try
                                            {
                                                // An incremental message is skipped when its text
                                                // contains an empty incremental_host_details list or
                                                // is blank. Otherwise it is queued with the number
                                                // of hosts it lists.
                                                if (!outString.Contains("incremental_host_details\":[]") && !string.IsNullOrEmpty(outString.Trim()))
                                                {
                                                    CQJsonData jd = new CQJsonData();
                                                    jd.jsontype = CQType.IncrementalRefreshForList;
                                                    jd.jsondata = outString;
                                                    CQJson.GetInstance.EnqueJson(jd, jsonResult.host_details.Count);

                                                    string letter = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(emailId));
                                                    // The suffix depends on the product type: .uird_inc
                                                    // for RemoteDesktop, .uirpc_inc otherwise. Full
                                                    // lists use the same names without _inc.
                                                    string temp = (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop) ? ".uird_inc" : ".uirpc_inc";
                                                    string hostssName = appConfigurationPath + letter + temp;

                                                    // The raw message text is written to the incremental
                                                    // cache file.
                                                    WriteDataInRPCFile(hostssName, outString);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.WriteLogFile("Exception in incremental_host_details [" + e.ToString() + "]");
                                            }
                                            break;
                                        case "host_details":
                                            try
                                            {
                                                // Unlike the one-time fetch, every host_details
                                                // message is queued, with no empty check.
                                                CQJsonData jd = new CQJsonData();
                                                jd.jsontype = CQType.FullRefreshForList;
                                                jd.jsondata = outString;
                                                CQJson.GetInstance.EnqueJson(jd, 0);

                                                // The full list is saved under the same Base64 file
                                                // name as incremental updates, with the suffix .uird
                                                // or .uirpc.
                                                string letter = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(emailId));
                                                string temp = (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop) ? ".uird" : ".uirpc";
                                                string hostssName = appConfigurationPath + letter + temp;

                                                WriteDataInRPCFile(hostssName, outString);
                                            }
                                            catch (Exception)
                                            { }

                                            // Inside the switch, continue applies to the enclosing
                                            // read loop. While a context-menu operation is open it
                                            // goes straight to the next read and skips
                                            // ClearCursor.
                                            if (IsContextMenuOperationOpen)
                                                continue;
                                            else
                                                ClearCursor();
                                            break;
                                        // An account cancellation starts its handler thread and
                                        // returns. This ends the listener thread with no
                                        // reconnect.
                                        case "cancel_info":
                                            Log.WriteLogFile("*****cancel_info - received [" + outString + "]");
                                            ThreadFunctions.CreateThread(new Action(HandleAccountCancelNotification), ref GetInstance.objListOfThreads.CancelledAccountThread);
                                            return;
                                        // A password change also ends the listener. An
                                        // unconfigured machine gets the handler thread; a
                                        // configured one is logged out with the password-changed
                                        // message.
                                        case "pwd_info":
                                            Log.WriteLogFile("*****pwd_info - received [" + outString + "]");
                                            if (!IsMachineConfigured())
                                            {
                                                ThreadFunctions.CreateThread(new Action(HandlePasswordChangeNotification), ref GetInstance.objListOfThreads.PasswordChangedThread);
                                            }
                                            else
                                            {
                                                Log.WriteLogFile("password change notification recieved, since machine in configured state ignoring...");
                                                LogoutApplicationIncaseOfInvalidTokenValidation(false, strings.String_ThePasswordForThisAccountHasBeenChangedMessage);
                                            }

                                            return;
                                        // A removed machine is queued for removal from the list,
                                        // and the raw message is kept in the analytics object's
                                        // strRemovedHostDetails.
                                        case "machineremoved":
                                            try
                                            {
                                                Log.WriteLogFile("machineremoved jason from broker [" + outString + "]");
                                                CQJsonData jd = new CQJsonData();
                                                jd.jsontype = CQType.RemoveHostMachinesFromList;
                                                jd.jsondata = outString;
                                                CQJson.GetInstance.EnqueJson(jd, 0);
                                                AnalyticsData.GetInstance.strRemovedHostDetails = outString;
                                            }
                                            catch (Exception e)
                                            {
                                                Log.WriteLogFile("Exception @ remove row from list [" + e.ToString() + "]");
                                            }
                                            break;
                                        // upgrade_info starts the account-upgrade notification
                                        // handler, while upgrade only re-reads user information on
                                        // its own thread. Neither stops the read loop.
                                        case "upgrade_info":
                                            Log.WriteLogFile("upgrade_info/ group_update - received [" + outString + "]");
                                            ThreadFunctions.CreateThread(new Action(HandleAccountUpgradeNotification), ref GetInstance.objListOfThreads.AccountUpgradeNoficationThread);
                                            break;
                                        case "upgrade":
                                            Log.WriteLogFile("upgrade - received [" + outString + "]");
                                            ThreadFunctions.CreateThread(new Action(GetInstance.GetUserInformation), ref GetInstance.objListOfThreads.GetUserTypeThread);
                                            break;
                                        case "update_user_settings":
                                            try
                                            {
                                                Log.WriteLogFile("UPDATE_USER_SETTINGS - received [" + outString + "]");

                                                // The scheduler state is read before the new
                                                // settings are applied, so ApplySchedulerUserChanges
                                                // can compare it with the state afterwards.
                                                bool bIsSchedulerEnabled = IsScheduleAccessForUserEnabled();
                                                UpdateUserSettings data = JsonConvert.DeserializeObject<UpdateUserSettings>(outString);

                                                // The user type is reloaded, the UI refreshed on an
                                                // STA thread and scheduler changes applied only when
                                                // UpdateUserPreference returns true.
                                                if( UpdateUserPreference(data))
                                                {
                                                    PopulateUserTypeFromInI();

                                                    Thread objUpdateRemotePCUIThread = new Thread(StartUIRefreshThreadAfterUserSettingsChanged);
                                                    objUpdateRemotePCUIThread.SetApartmentState(ApartmentState.STA);
                                                    objUpdateRemotePCUIThread.Start();

                                                    ApplySchedulerUserChanges(bIsSchedulerEnabled);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.WriteLogFile("ex @ UPDATE_USER_SETTINGS [" + e.ToString() + "]");
                                            }
                                            break;
                                        // These handlers receive the raw message text and do their
                                        // own parsing.
                                        case "update_user_computer_settings":
                                            ApplyUserComputerSettings(outString);
                                            break;
                                        case "update_account_status":
                                            Log.WriteLogFile("UPDATE_ACCOUNT_STATUS - Recived [" + outString + "]");
                                            ProcessUpdateAccountStatus(outString);
                                            break;
                                        // Suspended and deleted accounts share one handler, and
                                        // both log the ACCOUNT_SUSPENDED text.
                                        case "account_suspended":
                                        case "account_deleted":
                                            Log.WriteLogFile("ACCOUNT_SUSPENDED - Recived [" + outString + "]");
                                            ProcessAccountSuspended(outString);
                                            break;
                                        case "update_brivedor360_details":
                                            Log.WriteLogFile("update Brivedor360 details - Recived [" + outString + "]");

                                            // The raw message is passed to the handler thread as
                                            // its parameter.
                                            ThreadFunctions.CreateParameterThread(new Action<string>(HandleBRIVEDOR360Notification), ref GetInstance.objListOfThreads.HandleBRIVEDOR360NotificationThread, outString);                                            

                                            break;

                                        // Wake-on-LAN details are only logged.
                                        case "woldetails":
                                            Log.WriteLogFile("woldetails - Recived [" + outString + "]");
                                            break;
                                        // Group changes are queued for the list as a group
                                        // operation.
                                        case "update_group_details":
                                            {
                                                string strUpdateGroup = outString;
                                                Log.WriteLogFile("Got update_group_details  [" + strUpdateGroup.ToString() + "]");
                                                CQJsonData jd = new CQJsonData();
                                                jd.jsontype = CQType.GroupOperationForList;
                                                jd.jsondata = outString;
                                                CQJson.GetInstance.EnqueJson(jd, 0);
                                                break;
                                            }
                                        case "update_broker_server_details":
                                            Log.WriteLogFile("update_broker_server_details - recieved [" + jsonResult.new_broker_server + "] Outstring [" + outString + "]");
                                            // The broker host is rewritten only when it differs.
                                            // Because the wss address is rebuilt from this ini
                                            // value on every outer pass, the next reconnect uses
                                            // the new host.
                                            if (ConfigurationIniFile.GetInstance.Read("WB", "Broker") != jsonResult.new_broker_server)
                                            {
                                                ConfigurationIniFile.GetInstance.Write("WB", jsonResult.new_broker_server, "Broker");
                                                if (IsMachineConfigured())
                                                {
                                                    // On a configured machine, ServiceStarted is written
                                                    // 0 and then 1, 100 ms apart, so its value toggles.
                                                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                                                    Thread.Sleep(100);
                                                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                                                }
                                            }
                                            break;
                                        case "filevaulterror":
                                            Log.WriteLogFile("Received filevaulterror : "+outString);
                                            try
                                            {
                                                // The message is copied into a local declared inside
                                                // the case, so the lambda captures this message and
                                                // not outString, which the loop overwrites with the
                                                // next read.
                                                string filevaultData = outString;
                                                Thread objThread = new Thread(() => ShowFileVaultErrorWindow(filevaultData));
                                                objThread.SetApartmentState(ApartmentState.STA);
                                                objThread.Start();
                                            }
                                            catch (Exception)
                                            { }
                                            break;
                                        // The same capture pattern runs
                                        // SendErrorReportWithJsonInput on its own STA thread.
                                        case "errorreport":
                                            Log.WriteLogFile("Received error report message : " + outString);
                                            try
                                            {
                                                string errorReportData = outString;
                                                Thread objThread = new Thread(() => SendErrorReportWithJsonInput(errorReportData));
                                                objThread.SetApartmentState(ApartmentState.STA);
                                                objThread.Start();
                                            }
                                            catch (Exception)
                                            { }
                                            break;
                                        case "app_remote_access_ip_control":
                                            Log.WriteLogFile("Received IP Control :" + outString);
                                            try
                                            {
                                                // The IP allow-list event is signalled only on an
                                                // unconfigured machine, and only when isenabled is
                                                // exactly the string "true"; any other value is only
                                                // logged.
                                                if (!IsMachineConfigured())
                                                {
                                                    if(jsonResult.isenabled=="true")
                                                    { 
                                                        // The named event is opened or created as
                                                        // manual-reset. Set leaves it signalled until
                                                        // something resets it.
                                                        EventWaitHandle myEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                                                        myEvent.Set();

                                                        Log.WriteLogFile("CW event set : "
                                                            + PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                                                    }
                                                    else
                                                        Log.WriteLogFile("Whitelisting Api option disabled");
                                                }
                                                else 
                                                    Log.WriteLogFile("Since machine is configured, so ignoring app_remote_access_ip_control event");
                                                        
                                                }
                                            catch (Exception e)
                                            {
                                                Log.WriteLogFile(" E @ app_remote_access_ip_control [" + e.ToString() + "]"); 
                                            }
                                            
                                            break;
                                        // Schedule access changes are queued for the list as
                                        // scheduler operations.
                                        case "update_schedule_access_details":
                                            try
                                            {
                                                Log.WriteLogFile("SchedulerEventData : [" + outString + "]");
                                                CQJsonData jd = new CQJsonData();
                                                jd.jsontype = CQType.SchedulerOperationForList;
                                                jd.jsondata = outString;
                                                CQJson.GetInstance.EnqueJson(jd, 0);                                          
                                            }
                                            catch (Exception e)
                                            {
                                                Log.WriteLogFile("Ex @ SchedulerEventData [" + e.ToString() + "]");
                                            }
                                            break;
                                        case "update_schedule_access_timezone":
                                            try
                                            {
                                                Log.WriteLogFile("SchedulerTimeZoneData : [" + outString + "]");
                                                // The offset defaults to an empty string, which is
                                                // passed on when the message or its offset field is
                                                // missing.
                                                string strUserTimeZoneOffSet = string.Empty;
                                                Usertimezone objUsertimezone = JsonConvert.DeserializeObject<Usertimezone>(outString);
                                                if (objUsertimezone != null)
                                                {
                                                    if (objUsertimezone.offset != null)
                                                        strUserTimeZoneOffSet = objUsertimezone.offset;
                                                }
                                                UpdateSchedulerUserTimeZoneOffSet(strUserTimeZoneOffSet);
                                            }
                                            catch (Exception e)
                                            {
                                                Log.WriteLogFile("Ex @ SchedulerTimeZoneData [" + e.ToString() + "]");
                                            }
                                            break;
                                        // A change to the user's schedule-access group starts a
                                        // thread that calls CallGetSchedulerDetails(true).
                                        case "update_schedule_access_client":
                                            try
                                            {
                                                Log.WriteLogFile("SchedulerUserGroupChangedData : [" + outString + "]");
                                                ThreadFunctions.CreateBoolParameterThread(new Action<bool>(CallGetSchedulerDetails), ref GetInstance.objListOfThreads.SchedulerAPICallNetworkChangeThead, true);
                                            }
                                            catch (Exception e)
                                            {
                                                Log.WriteLogFile("Ex @ SchedulerUserGroupChangedData [" + e.ToString() + "]");
                                            }
                                            break;
                                        case "get_logged_in_state":
                                            {
                                                // Each login-state query is copied to a local for
                                                // its lambda and handled on its own STA thread, so
                                                // the read loop does not wait for it.
                                                string hostLoggedStateData = outString;
                                                Thread objThread = new Thread(() => GetHostLoggedInStateFromWebSocketReceivedData(hostLoggedStateData));
                                                objThread.SetApartmentState(ApartmentState.STA);
                                                objThread.Start();
                                            }
                                                
                                            break;
                                        case "hostlogin_state":
                                            {
                                                string hostLoggedStateData = outString;
                                                Thread objThread = new Thread(() => GetSelectedHostLoggedInStateFromWebSocketReceivedData(hostLoggedStateData));
                                                objThread.SetApartmentState(ApartmentState.STA);
                                                objThread.Start();
                                            }
                                            break;
                                        // The RMM flag is written only as "true"; no message in
                                        // this switch writes it back to false.
                                        case "enabled_rmm":
                                            Log.WriteLogFile("&&& Recieved ENABLED_RMM");
                                            ConfigurationIniFile.GetInstance.Write("Is_RMM_Enabled", "true", emailId);
                                            break;
                                        case "2fa_enabled":
                                            {
                                                Log.WriteLogFile("&&& Recieved 2FA_ENABLED");
                                                // The 2FA flag is saved before deciding how to
                                                // react, so the ini value is up to date on both
                                                // paths.
                                                ConfigurationIniFile.GetInstance.Write("2fa_enabled", "true", emailId);

                                                // An unconfigured machine shows the 2FA notification
                                                // on its own thread. A configured one is logged out
                                                // with a message chosen by role.
                                                if (!IsMachineConfigured())
                                                    ThreadFunctions.CreateThread(new Action(Handle2FAEnableNotification), ref objListOfThreads.TwoFAEnableThread);
                                                else
                                                {
                                                    // SuperAdmin and User roles get the super-admin
                                                    // wording; all other roles get the general 2FA
                                                    // sign-out message.
                                                    string 
                                                        strMsg = ObjUt.SuperAdmin || ObjUt.User ? GalviRio.Properties.strings.string_2faSignedOutMsg_SuperAdmin : GalviRio.Properties.strings.string_2faSignedOutMsg;  

                                                    LogoutApplicationIncaseOfInvalidTokenValidation(false, strMsg);
                                                }
                                            }
                                            break;
                                        // Disabling 2FA only resets the stored flag and logs the
                                        // message.
                                        case "2fa_disabled":
                                            ConfigurationIniFile.GetInstance.Write("2fa_enabled", "false", emailId);
                                            Log.WriteLogFile("&&& Recieved 2FA_DISABLED ["+outString + "]");
                                            break;
                                        // Unknown types are logged with the full text and
                                        // otherwise ignored; the read loop continues.
                                        default:
                                            Log.WriteLogFile("Unknown type " + jsonResult.type + " received from broker outsting [" + outString + "]");
                                            break;

                                    }
                                }
                                else if (!string.IsNullOrEmpty(jsonResult.msg))
                                {
                                    // A message with msg text but no type is copied to a local and
                                    // handled on an STA thread, in the same way as in the one-time
                                    // fetch.
                                    string codeData = outString;
                                    Thread objThread = new Thread(() => MessageReceivedFromCodecHost(codeData));
                                    objThread.SetApartmentState(ApartmentState.STA);
                                    objThread.Start();
                                }
                                else
                                {
                                    // A parsed message with neither type nor msg is only logged,
                                    // and reading continues.
                                    ClearCursor();
                                    Log.WriteLogFile("Empty output from viewer broker call");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A parse or handler exception is logged without its stack trace,
                                // and the read loop goes on to the next message.
                                ClearCursor();
                                Log.WriteLogFile("writing HostList from viewer broker call [StartNewWesock]: " + ex.Message);
                            }
                        }
                    }

                    // Only the reconnect branches set bReconnect. Any other way out of the read
                    // loop reaches the final break and ends the thread.
                    if (bReconnect)
                        continue;

                }
                catch (ThreadAbortException ex)
                {
                    // On abort the current socket is closed and the cursor cleared. The runtime
                    // raises ThreadAbortException again when this catch ends, so the thread stops.
                    try
                    {
                        if (webSockForHostList != null)
                            webSockForHostList.CloseConnection();
                    }
                    catch (Exception)
                    { }
                    ClearCursor();
                    Log.WriteLogFile("Exxception @ StartNewWebsocketAutoRefresh [" + ex.Message.ToString() + "]");
                }
                catch (Exception ex)
                {
                    // Any other exception also closes the socket and clears the cursor. Control
                    // then reaches the final break, so the listener ends without reconnecting.
                    try
                    {
                        if (webSockForHostList != null)
                            webSockForHostList.CloseConnection();
                    }
                    catch (Exception)
                    { }
                    ClearCursor();
                    Log.WriteLogFile("Exxception @ StartNewWebsocketAutoRefresh [" + ex.Message.ToString() + "]");
                }

                // The outer loop repeats only through continue, so reaching this break always ends
                // the listener thread.
                break;
            }
        }

        
    }
}
