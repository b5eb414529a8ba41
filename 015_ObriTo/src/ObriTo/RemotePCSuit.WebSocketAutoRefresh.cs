namespace ObriTo
{
    using ObriTo.Common;
    using ObriTo.Properties;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Web.Script.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using WebSocketClient;

    public partial class RemotePCSuit : Window
    {
        /// <summary>
        /// Starts the new websocket auto refresh.
        /// </summary>
        public void StartNewWesockAutoRefresh()
        {
            // Data is rebuilt on every pass of the outer loop, so a reconnect picks up changed
            // tokens, broker name or machine ID from the ini settings.
            string Data = string.Empty;
            // WebsockRetryCount counts failed connects in a row and is reset only by a successful
            // connect. errRetryCount counts broker error messages in a row and is reset by any
            // message that gets past the error checks.
            int WebsockRetryCount = 0,errRetryCount = 0;
            // Allows exactly one reconnect after an invalid-token reply. A second invalid token
            // before any other message clears the flag (at the reset further down) starts the
            // logout instead.
            bool tokenInvalidTriedAutoLogin = false;
            // The loop repeats only through the continue statements (connect retry, or
            // restartConnection after a broken connection). Every other path reaches the break at
            // the bottom, or returns, so the method then ends.
            while (true)
            {
                try
                {
                    {

                        // iniFile is read only by the woldetails handler, which compares
                        // wake-on-LAN entries with the host description stored here.
                        IniFileForUnicode iniFile = new IniFileForUnicode("HostDesc.ini");
                        // u is the logged-in user name. It names the key for the access token in
                        // section AT, and later the file names of the host cache.
                        string u = ini.Read("Username", "DesktopIconClick");
                        string access_token = ini.Read(u, "AT");
                        string viewertoken = ini.Read("ViewerAT", "AT");
                        string broker_name = ini.Read("WB", "Broker");
                        // An empty broker setting falls back to a built-in host name, so the URL
                        // always has a host part.
                        if (string.IsNullOrEmpty(broker_name))
                        {
                            broker_name = "broker1.hostbroker.example";
                        }
                        // The query carries the per-user AT value, the viewer token and the
                        // machine ID from General Settings with "_S" added. With ID "1234" the
                        // last parameter becomes machine_id=1234_S.
                        Data = string.Format("wss://{0}/proxy/remotehosts?" + "username={1}&action=connect&" + "token={2}&machine_id={3}_S", broker_name, access_token, viewertoken, ini.Read("ID", "General Settings").Trim());

                        RPCSuiteLog.WriteLogFile(@"Wss log [" + broker_name + "]");

                        // When certificate validation fails, show the error and stop.
                        CertificationValidation brokCert = new CertificationValidation();
                        // The certificate is checked against the full wss URL before any socket is
                        // opened.
                        bool validationStatus = brokCert.ValidateCert(Data);
                        if (validationStatus == false)
                        {
                            RPCSuiteLog.WriteLogFile("Certification Validation failed - In StartNewwebsockAutoRefresh");
                            // A failed check shows the certificate error on the UI thread and
                            // breaks out of the outer loop, so the method ends with no further
                            // retry. Only a new call to this method tries again.
                            System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() => CertificateErrorMessage.Visibility = Visibility.Visible));
                            break;
                        }
                        else
                        {
                            // On success the error is hidden again, so a banner left by an earlier
                            // failed run is cleared.
                            System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() => CertificateErrorMessage.Visibility = Visibility.Collapsed));
                        }

                        // Any socket from an earlier pass is closed and released before a new one
                        // is made, so this field never holds two live host-list sockets.
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                            {
                                webSockForHostList.CloseConnection();
                            }
                            webSockForHostList = null;
                        }

                        // All proxy values stay empty unless proxytype is "1" or "2", and the
                        // client is then created with no proxy.
                        string proxyURL = string.Empty, proxyIP = string.Empty, proxyPort = string.Empty, proxyUserName = string.Empty, proxyPassword = string.Empty;
                        string proxytype = ini.Read("proxytype", "Proxy Settings");
                        if (proxytype == "1" || proxytype == "2")
                        {
                            proxyIP = ini.Read("proxyip", "Proxy Settings");
                            proxyPort = ini.Read("proxyport", "Proxy Settings");
                            proxyUserName = ini.Read("username", "Proxy Settings");
                            proxyPassword = ini.Read("password", "Proxy Settings");
                            if (!string.IsNullOrEmpty(proxyIP))
                            {
                                proxyURL = "http://" + proxyIP + ":" + proxyPort;
                            }
                        }
                        // Connection state is read through isConnected right after construction,
                        // and the rest of the loop depends on that.
                        webSockForHostList = new RPCWebSocketClient(Data, proxyURL, proxyUserName, proxyPassword);
                        if (!webSockForHostList.isConnected)
                        {
                            // Backoff for failed connects: failures 1 to 20 each wait 0.5 s (about
                            // 10 s in all). From the 21st failure on, each retry waits 120 s until
                            // a connect works and resets the count.
                            WebsockRetryCount += 1;
                            if (WebsockRetryCount < 21)
                            {
                                RPCSuiteLog.WriteLogFile("^^^^WebsockBroker Creation failed");
                                System.Threading.Thread.Sleep(500);
                                continue;
                            }
                            System.Threading.Thread.Sleep(120000);
                            continue;
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("WebsockBroker Created Auto Refresh");
                            // A successful connect clears the connect backoff. errRetryCount and
                            // tokenInvalidTriedAutoLogin are not cleared here; they keep counting
                            // across reconnects until a message reaches their reset.
                            WebsockRetryCount = 0;
                            // lastString is local to this connection, so after a reconnect the
                            // first message is always handled, even if it matches the last one
                            // from the old socket.
                            string lastString = string.Empty;
                            // Set by the handlers that break out of the inner loop to ask for a
                            // new connection. If the loop ends because its condition fails
                            // instead, this stays false and the method ends.
                            bool restartConnection = false;
                            // The login and service-type settings are read again before every
                            // receive. Logging out, or switching ServiceType to "2" or "3", ends
                            // the loop at the next check, and the method then returns with the
                            // socket still assigned.
                            while (ini.Read("Login", "DesktopIconClick") == "true" && (ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3"))
                            {
                                // Every handler below works on this raw text. The JSON parse
                                // happens only after the string checks for connection state and
                                // errors.
                                string outString = webSockForHostList.RecieveDataAsString();


                                RPCSuiteLog.WriteLogFile("webSockForHostList recevied outString=" + outString);

                                //To check RAC apiurl supported by broker.
                                var returnString = "APP_REMOTE_ACCESS_IP_CONTROL";
                                // This match only writes a log entry. The IP-control message
                                // itself is handled by its type further down.
                                if (outString.ToLower().Contains(returnString.ToLower()))
                                {
                                    RPCSuiteLog.WriteLogFile("recevied APP_REMOTE_ACCESS_IP_CONTROL");
                                }

                                // A message identical to the one just before it is skipped
                                // entirely, e.g. a second copy of the same host_details text is
                                // neither parsed nor saved.
                                if (lastString != outString)
                                {
                                    lastString = outString;
                                    // An empty message falls through to the JSON parse, where the
                                    // failure is logged by the catch at the end of this block.
                                    if (outString == "" || outString == null)
                                    {
                                        outString = "";

                                    }
                                    else if (outString == "ConnectionClosed")
                                    {
                                        // The inner loop's condition is tested again here. If it
                                        // still holds, the socket reference is dropped, the loop
                                        // waits 10 s and asks for a reconnect. If it does not, the
                                        // method returns at once.
                                        RPCSuiteLog.WriteLogFile(outString);
                                        if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                                        {
                                            webSockForHostList = null;
                                            System.Threading.Thread.Sleep(10000);
                                            restartConnection = true;
                                            break;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                    else if (outString == "Ping Failed...")
                                    {
                                        // Ping failures are reported with error code "7", the same
                                        // code used for token and broker errors below.
                                        ServerCommunicator commObj = new ServerCommunicator();
                                        commObj.UpdateErrorCodeIntoDB("7", "Ping Failed...");
                                        RPCSuiteLog.WriteLogFile(outString);
                                        // This socket is closed and released before deciding
                                        // whether to reconnect, so no path out of this branch
                                        // leaves it open.
                                        webSockForHostList.CloseConnection();
                                        webSockForHostList = null;

                                        if (ini.Read("Login", "DesktopIconClick") == "true")
                                        {
                                            // Reconnects when the service type is neither "2" nor
                                            // "3", or when the service has not started.
                                            if (ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3" || ini.Read("ServiceStarted", "General Settings").Trim() == "0")
                                            {
                                                System.Threading.Thread.Sleep(10000);
                                                restartConnection = true;
                                                break;
                                            }
                                        }

                                        // Reached when the user is logged out, or for service
                                        // type "2" or "3" once the service has started; the
                                        // method ends with no socket open.
                                        RPCSuiteLog.WriteLogFile("User Websocket Creation failed, bcoz of not logged in to application.");
                                        return;
                                    }
                                    // invalid token error 
                                    // invalid value passed for token
                                    else if (outString.Contains("\"desc\":\"invalid token\"") || outString.Contains("\"desc\":\"invalid value passed for token\""))
                                    {
                                        // Matches the broker's JSON "desc" text for the two token
                                        // errors by plain substring, before any JSON parsing.
                                        ServerCommunicator commObj = new ServerCommunicator();
                                        commObj.UpdateErrorCodeIntoDB("7", "invalid token");
                                        RPCSuiteLog.WriteLogFile(outString);
                                        webSockForHostList.CloseConnection();
                                        webSockForHostList = null;
                                        // If the login or service-type check fails, control falls
                                        // through to the JSON parse below, and the inner loop then
                                        // ends because its own condition is the same check.
                                        if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                                        {
                                            System.Threading.Thread.Sleep(10000);
                                            // First invalid token: wait 10 s and reconnect once,
                                            // since the URL is rebuilt from the ini settings on
                                            // the next pass. Second one in a row: give up.
                                            if (tokenInvalidTriedAutoLogin == false)
                                            {
                                                tokenInvalidTriedAutoLogin = true;
                                                restartConnection = true;
                                                break;
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("Stopped Update of list due to continuous invalid token error. Logging out.");
                                                // Logout runs on its own STA thread and this method
                                                // returns at once, so the socket loop is not running
                                                // while the logout happens.
                                                Thread LogoutInvalidTokenThread = new System.Threading.Thread(new ThreadStart(LogoutForInvalidToken));
                                                LogoutInvalidTokenThread.SetApartmentState(ApartmentState.STA);
                                                LogoutInvalidTokenThread.Start();
                                                return;
                                            }
                                        }
                                    }
                                    else if (outString.ToLower().Contains("\"error\""))
                                    {
                                        // Any other message with an "error" key (any letter case)
                                        // counts as a broker error, after the more specific token
                                        // checks above have failed.
                                        ServerCommunicator commObj = new ServerCommunicator();
                                        commObj.UpdateErrorCodeIntoDB("7", "received error from broker");
                                        RPCSuiteLog.WriteLogFile("Received error in broker: wait" + outString);
                                        webSockForHostList.CloseConnection();
                                        webSockForHostList = null;
                                        if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                                        {
                                            // Broker-error backoff: errors 1 to 20 in a row
                                            // reconnect after 0.5 s. From the 21st on, each
                                            // reconnect waits 120 s until a normal message resets
                                            // errRetryCount.
                                            errRetryCount++;
                                            if (errRetryCount < 21)
                                            {
                                                System.Threading.Thread.Sleep(500);
                                                restartConnection = true;
                                                break;
                                            }
                                            else
                                            {
                                                System.Threading.Thread.Sleep(120000);
                                                restartConnection = true;
                                                break;
                                            }
                                        }
                                    }
                                    // Reaching this point means the message was not a connection
                                    // or error signal (or its reconnect check failed), so both
                                    // error counters start over.
                                    errRetryCount = 0;
                                    tokenInvalidTriedAutoLogin = false;
                                    try
                                    {
                                        JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                                        // Raises the length limit to int.MaxValue so large host
                                        // lists can be parsed, since JavaScriptSerializer rejects
                                        // input beyond MaxJsonLength.
                                        json_serializer.MaxJsonLength = int.MaxValue;
                                        // A top-level JSON object comes back as a
                                        // Dictionary<string, object>, which the loop below walks
                                        // as key/value pairs. A parse or cast failure goes to the
                                        // catch at the end of this block and is only logged.
                                        ICollection resultObjects = json_serializer.DeserializeObject(outString) as ICollection;

                                        // These hold values picked out of the message for use
                                        // after the loop, once the message type is known.
                                        string type = string.Empty, wolData = string.Empty, hideTraychk = string.Empty,
                                            sysAuthChk = string.Empty, fileTransferChk = string.Empty, SSOFlag = string.Empty,
                                            ISAdminFlag = string.Empty, isIPWhitelistingEnabled = string.Empty;
                                        // username is read once per message and used as the ini
                                        // section for the per-user settings written in the loop.
                                        string username = ini.Read("Username", "DesktopIconClick");
                                        // Keys are matched in lower case, and each setting key is
                                        // acted on as soon as it is seen. So settings such as
                                        // hide_tray or blank_host_screen are applied whatever the
                                        // message's type.
                                        foreach (KeyValuePair<string, object> v in resultObjects)
                                        {
                                            // type is kept for the switch below. A message without
                                            // a type key still applies its settings but skips the
                                            // handlers.
                                            if (v.Key.ToLower() == "type")
                                            {
                                                type = v.Value.ToString();
                                            }
                                            else if (v.Key.ToLower() == "woldata")
                                            {
                                                wolData = v.Value.ToString();
                                            }
                                            else if (v.Key.ToLower() == "hide_tray")
                                            {
                                                // u is read again so the hideTray value is written
                                                // under the current user's section.
                                                u = ini.Read("Username", "DesktopIconClick");
                                                hideTraychk = v.Value.ToString();
                                                ini.Write("hideTray", hideTraychk, u);
                                                if (hideTraychk == "1")
                                                {
                                                    // Signals the named Global event for hiding the
                                                    // tray. Being auto-reset, one waiting process or
                                                    // thread is released per Set. The checkbox is then
                                                    // updated synchronously on the UI thread.
                                                    System.Threading.EventWaitHandle eventHide = new System.Threading.EventWaitHandle(false,
                                                        System.Threading.EventResetMode.AutoReset, @"Global\RPCHideTray");
                                                    eventHide.Set();
                                                    this.Dispatcher.Invoke(() =>
                                                    {
                                                        this.ShowHidechkBox.IsChecked = true;
                                                    });
                                                }
                                                else
                                                {
                                                    // Any value other than "1" shows the tray, through
                                                    // the matching Global show event, and clears the
                                                    // checkbox.
                                                    System.Threading.EventWaitHandle eevworker = new System.Threading.EventWaitHandle(false,
                                                        System.Threading.EventResetMode.AutoReset, @"Global\RPCShowTray");
                                                    eevworker.Set();
                                                    this.Dispatcher.Invoke(() =>
                                                    {
                                                        this.ShowHidechkBox.IsChecked = false;
                                                    });
                                                }
                                            }
                                            else if (v.Key.ToLower() == "sys_auth")
                                            {
                                                // Reads and writes go to RPCSettings.ini here: the
                                                // flag is stored under a key named after the user,
                                                // in section AWL.
                                                IniFile ini = new IniFile("RPCSettings.ini");
                                                sysAuthChk = v.Value.ToString();
                                                // Only "1" turns Windows authentication on; any
                                                // other value turns it off, both in the ini and, for
                                                // the one product name tested, in the codec JSON
                                                // settings.
                                                if (sysAuthChk == "1")
                                                {                                                      
                                                    string username1 = ini.Read("Username", "DesktopIconClick");
                                                    ini.Write(username1, "1", "AWL");

                                                    if (App.ProductName == "RemotePC")
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                                                    }
                                                    RPCSuiteLog.WriteLogFile("Enable windows login received without system configured");
                                                }
                                                else
                                                {
                                                    string username1 = ini.Read("Username", "DesktopIconClick");
                                                    ini.Write(username1, "0", "AWL");
                                                    if (App.ProductName == "RemotePC")
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                                                    }
                                                    RPCSuiteLog.WriteLogFile("Disbale windows login received without system configured");
                                                }
                                            }
                                            else if (v.Key.ToLower() == "file_transfer")
                                            {
                                                // The file-transfer value is only kept here. It
                                                // takes effect only when the message type is
                                                // update_user_computer_settings.
                                                fileTransferChk = v.Value.ToString();
                                            }
                                            else if (v.Key.ToLower() == "blank_host_screen")
                                            {
                                                // The raw value is stored per user as BHS. For the
                                                // tested product name the codec JSON setting is also
                                                // switched, on for "1" and off for anything else.
                                                ini.Write("BHS", v.Value.ToString(), username);
                                                if (App.ProductName == "RemotePC")
                                                {
                                                    if (v.Value.ToString() == "1")
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingEnableBHS(true);
                                                    }
                                                    else
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingEnableBHS(false);
                                                    }
                                                }
                                            }
                                            else if (v.Key.ToLower() == "block_remote_input")
                                            {
                                                // The same pattern as BHS: the value is stored per
                                                // user as BRI, and "1" enables input blocking in the
                                                // codec settings.
                                                ini.Write("BRI", v.Value.ToString(), username);
                                                if (App.ProductName == "RemotePC")
                                                {
                                                    if (v.Value.ToString() == "1")
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingEnableBlockInput(true);
                                                    }
                                                    else
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingEnableBlockInput(false);
                                                    }
                                                }
                                            }
                                            else if (v.Key.ToLower() == "remote_reboot")
                                            {
                                                // Stored per user as RemoteReboot. "1" enables
                                                // restart in the codec settings for the tested
                                                // product name, and any other value disables it.
                                                ini.Write("RemoteReboot", v.Value.ToString(), username);
                                                if (App.ProductName == "RemotePC")
                                                {
                                                    if (v.Value.ToString() == "1")
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingEnableRestart(true);
                                                    }
                                                    else
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingEnableRestart(false);
                                                    }
                                                }
                                            }
                                            else if (v.Key.ToLower() == "sso_flag")
                                            {
                                                // SSOFlag and ISAdminFlag are used only by the
                                                // update_user_settings handler, which compares the
                                                // SSO flag with the stored one.
                                                SSOFlag = v.Value.ToString();
                                            }
                                            else if (v.Key.ToLower() == "is_admin")
                                            {
                                                ISAdminFlag = v.Value.ToString();
                                            }
                                            else if (v.Key.ToLower() == "op")
                                            {
                                                // op and account_type are stored per user straight
                                                // away as Account_Option and Account_type.
                                                ini.Write("Account_Option", v.Value.ToString(), username);
                                            }
                                            else if (v.Key.ToLower() == "account_type")
                                            {
                                                ini.Write("Account_type", v.Value.ToString(), username);
                                            }
                                            else if (v.Key.ToLower() == "isenabled")
                                            {
                                                // The text of isenabled is compared with "True"
                                                // later. A JSON boolean true turns into "True"
                                                // through ToString, while a JSON string "true" would
                                                // not match.
                                                isIPWhitelistingEnabled = v.Value.ToString();
                                            }
                                        }
                                        // type is matched in lower case, so "Connect" and
                                        // "connect" reach the same case.
                                        if (!string.IsNullOrEmpty(type))
                                        {

                                            switch (type.ToLower())
                                            {
                                                // connect and bestproxy need nothing beyond the
                                                // settings already applied in the loop.
                                                case "connect":
                                                    {
                                                        break;
                                                    }
                                                case "bestproxy":
                                                    {
                                                        break;
                                                    }
                                                case "cancel_info":
                                                    {
                                                        // The account-cancel handling runs on a new thread
                                                        // and this method returns, ending the socket loop
                                                        // without closing webSockForHostList.
                                                        new Thread(HandleAccountCancelMsg).Start();
                                                        return;
                                                    }
                                                case "incremental_host_details":
                                                    {
                                                        try
                                                        {
                                                            // The cache file name is the Base64 of the UTF-8
                                                            // user name plus ".rpc_inc" under App.dataPath, e.g.
                                                            // user "ab" gives "YWI=.rpc_inc".
                                                            u = ini.Read("Username", "DesktopIconClick");
                                                            string strJsFileName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(u));
                                                            string strIncFilePath = App.dataPath + strJsFileName + ".rpc_inc";
                                                            // Creates the data folder if needed so the
                                                            // StreamWriter below can open the file.
                                                            Directory.CreateDirectory(Path.GetDirectoryName(strIncFilePath));

                                                            // An empty incremental list leaves the existing file
                                                            // and queue untouched. Otherwise the old file is
                                                            // deleted and the new message written whole.
                                                            if (!outString.Contains("incremental_host_details\":[]") && !string.IsNullOrEmpty(outString.Trim()))
                                                            {
                                                                if (File.Exists(strIncFilePath))
                                                                    File.Delete(strIncFilePath);

                                                                // The write is under
                                                                // CommonUtilityFunctions._lockObject, the same lock
                                                                // used for the full host-list file below, so writes
                                                                // to the two cache files are serialised with each
                                                                // other.
                                                                lock (CommonUtilityFunctions._lockObject)
                                                                {
                                                                    using (StreamWriter writer = new StreamWriter(strIncFilePath))
                                                                    {
                                                                        writer.WriteLine(outString);
                                                                    }
                                                                }
                                                                if (!string.IsNullOrEmpty(outString))
                                                                {
                                                                    // The raw message is also queued on CQJson so the
                                                                    // host list is updated from it.
                                                                    CQJson.GetInstance.EnqueJson(outString);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception exInc)
                                                        {
                                                            RPCSuiteLog.WriteLogFile("Exception in incremental_host_details [" + exInc.ToString() + "]");
                                                        }
                                                        break;
                                                    }
                                                case "host_details":
                                                    {
                                                        // The write of the full host list is retried while
                                                        // it throws: cnt counts failures, and the do-while
                                                        // stops after the first success or after 10 failed
                                                        // attempts, each of which is logged.
                                                        int cnt = 0;
                                                        bool exceptionCheck;
                                                        do
                                                        {
                                                            exceptionCheck = false;
                                                            try
                                                            {
                                                                u = ini.Read("Username", "DesktopIconClick");
                                                                string strJsFileName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(u));
                                                                // The directory created is the one holding
                                                                // RPC_Components.RPCViewer.CacheFile(u), while the
                                                                // file itself is written under App.dataPath using
                                                                // the Base64 name.
                                                                Directory.CreateDirectory(Path.GetDirectoryName(RPC_Components.RPCViewer.CacheFile(u)));
                                                                // A non-empty list replaces the .rpc file with the
                                                                // raw message and queues it. An empty list takes the
                                                                // else path, which writes the marker text "No Hosts"
                                                                // instead.
                                                                if (!outString.Contains("host_details\":[]") && !string.IsNullOrEmpty(outString.Trim()))
                                                                {
                                                                    if (File.Exists(App.dataPath + strJsFileName + ".rpc"))
                                                                        File.Delete(App.dataPath + strJsFileName + ".rpc");

                                                                    lock (CommonUtilityFunctions._lockObject)
                                                                    {
                                                                        using (StreamWriter writer = new StreamWriter(App.dataPath + strJsFileName + ".rpc"))
                                                                        {
                                                                            writer.WriteLine(outString);
                                                                        }
                                                                        if (!string.IsNullOrEmpty(outString))
                                                                        {
                                                                            CQJson.GetInstance.EnqueJson(outString);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {

                                                                    // The old cache file is replaced with "No Hosts",
                                                                    // and the empty-list message is still queued, so
                                                                    // readers of both the file and the queue see that
                                                                    // the list is now empty.
                                                                    if (File.Exists(App.dataPath + strJsFileName + ".rpc"))
                                                                        File.Delete(App.dataPath + strJsFileName + ".rpc");
                                                                    lock (CommonUtilityFunctions._lockObject)
                                                                    {
                                                                        using (StreamWriter writer = new StreamWriter(App.dataPath + strJsFileName + ".rpc"))
                                                                        {
                                                                            writer.WriteLine("No Hosts");
                                                                            CQJson.GetInstance.EnqueJson(outString);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex1)
                                                            {
                                                                cnt++;
                                                                exceptionCheck = true;
                                                                RPCSuiteLog.WriteLogFile("Exception @ StartNewWesockAutoRefresh broker json writing in .rpc file [" + ex1.ToString() + "]");
                                                            }
                                                        }
                                                        while (exceptionCheck && cnt < 10);
                                                        break;
                                                    }
                                                case "woldetails":
                                                    {
                                                        // A new wake-on-LAN object is made per message, and
                                                        // the split wolData values are handed to it as its
                                                        // saved parameters.
                                                        WakeOnLanCollection cliWol = new WakeOnLanCollection();
                                                        RPCSuiteLog.WriteLogFile("woldetails - Recived");
                                                        // Splitting on '|' gives the fields in order. The
                                                        // scan below starts at index 2, so the first two
                                                        // fields are never compared, e.g. "a|b|PC1|PC2"
                                                        // compares only PC1 and PC2.
                                                        cliWol.SavedWolParametrs = wolData.Split('|');

                                                        for (int wolCnt = 2; wolCnt < cliWol.SavedWolParametrs.Length; wolCnt++)
                                                        {
                                                            // An entry must equal the host description read from
                                                            // HostDesc.ini exactly. The first match starts the
                                                            // wake on its own thread and stops the scan, so at
                                                            // most one wake runs per message.
                                                            if (cliWol.SavedWolParametrs[wolCnt] == iniFile.ReadUnicodeData("Host Description", "RegSettings"))
                                                            {
                                                                new Thread(() => cliWol.WakeOnLanWebsocket()).Start();
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    }
                                                case "APP_REMOTE_ACCESS_IP_CONTROL":
                                                case "app_remote_access_ip_control":
                                                    try
                                                    {
                                                        // When enabled, the manual-reset
                                                        // Global\IPWhiteListEvent is set and stays set for
                                                        // every waiter until someone resets it. When
                                                        // disabled, only a log entry is written.
                                                        if (isIPWhitelistingEnabled == "True")
                                                        {
                                                            EventWaitHandle ewIPWhitelisting = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\IPWhiteListEvent");
                                                            ewIPWhitelisting.Set();
                                                        }
                                                        else
                                                        {
                                                            RPCSuiteLog.WriteLogFile("Whitelisting Api option disabled");
                                                        }
                                                    }
                                                    catch (Exception ex3)
                                                    {
                                                        RPCSuiteLog.WriteLogFile(" E @ app_remote_access_ip_control [" + ex3.ToString() + "]");
                                                    }
                                                    break;
                                                case "upgrade_info":
                                                case "group_update":
                                                    {
                                                        RPCSuiteLog.WriteLogFile("upgrade_info/ group_update - Recived");
                                                        try
                                                        {
                                                            // The account status refresh runs here on the socket
                                                            // thread, so its GetUserType call finishes before
                                                            // the next message is read. A failure is logged and
                                                            // the steps below still run.
                                                            CallUpdateAccountStatus();
                                                        }
                                                        catch (Exception exCallUpgStatus)
                                                        {
                                                            RPCSuiteLog.WriteLogFile("Exception @ upgrade_info [" + exCallUpgStatus.ToString() + "]");

                                                        }
                                                        string strRPCUserName = ini.Read("Username", "DesktopIconClick");

                                                        // Clears the stored free-trial day count for the
                                                        // user before the upgrade thread runs.
                                                        ini.Write("FreeTrailDays", string.Empty, strRPCUserName);
                                                        // The upgrade follow-up runs on an STA thread so it
                                                        // can touch WPF objects without blocking message
                                                        // reading.
                                                        Thread upgradeInfoThread = new System.Threading.Thread(new ThreadStart(UpdateOnAccountUpgrade));
                                                        upgradeInfoThread.SetApartmentState(ApartmentState.STA);
                                                        upgradeInfoThread.Start();
                                                        RPCSuiteLog.WriteLogFile("Receive upgrade_info from broker");
                                                        // Sets the manual-reset Global\RestartWebSocketEvent
                                                        // for other waiters. This loop itself does not wait
                                                        // on it.
                                                        System.Threading.EventWaitHandle _eventWebsock =
                                                        new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RestartWebSocketEvent");
                                                        _eventWebsock.Set();
                                                        break;
                                                    }
                                                case "pwd_info":
                                                    {
                                                        RPCSuiteLog.WriteLogFile("pwd_info - Recived");
                                                        RPCSuiteLog.WriteLogFile("Dispalying password change popup 2");
                                                        // Like cancel_info, this starts a handler thread and
                                                        // returns, so no more broker messages are read by
                                                        // this method.
                                                        new Thread(HandlePasswordChangeMsg).Start();
                                                        return;
                                                    }
                                                case "UPDATE_USER_SETTINGS":
                                                case "update_user_settings":
                                                    {
                                                        RPCSuiteLog.WriteLogFile("UPDATE_USER_SETTINGS - Recived");
                                                        string rpcUsername = ini.Read("Username", "DesktopIconClick");
                                                        // The stored and received SSO flags are compared
                                                        // case-insensitively. A change stores both flags in
                                                        // lower case and starts the SSO-change thread, and
                                                        // GetUserType is not restarted on that path.
                                                        if (ini.Read("sso_flag", rpcUsername).ToLower() != SSOFlag.ToLower())
                                                        {
                                                            RPCSuiteLog.WriteLogFile("UPDATE_USER_SETTINGS - Recived");
                                                            ini.Write("sso_flag", SSOFlag.ToLower(), rpcUsername);
                                                            ini.Write("is_admin", ISAdminFlag.ToString().ToLower(), rpcUsername);
                                                            new Thread(SSOAccountChangedToNonSSOMsg).Start();
                                                        }
                                                        else
                                                        {
                                                            // With no SSO change, the user-settings flag is
                                                            // raised and GetUserType is run again on a fresh STA
                                                            // thread.
                                                            bUserSettingsChanged = true;
                                                            RPCSuiteLog.WriteLogFile("User roll changed - calling getusertype");
                                                            // Any GetUserType thread still running is aborted
                                                            // first, so UserTypeThread always refers to the
                                                            // newest run.
                                                            if (UserTypeThread != null && UserTypeThread.IsAlive)
                                                            {
                                                                UserTypeThread.Abort();
                                                            }
                                                            UserTypeThread = new Thread(GetUserType);
                                                            UserTypeThread?.SetApartmentState(ApartmentState.STA);
                                                            UserTypeThread?.Start();
                                                        }
                                                        break;
                                                    }
                                                case "UPDATE_USER_COMPUTER_SETTINGS":
                                                case "update_user_computer_settings":
                                                    {
                                                        RPCSuiteLog.WriteLogFile("UPDATE_USER_COMPUTER_SETTINGS - Recived");
                                                        string strRPCUserName = ini.Read("Username", "DesktopIconClick");
                                                        // Only "1" or "0" change anything. File transfer and
                                                        // clipboard are switched together, and any other
                                                        // value leaves both settings as they were.
                                                        if (fileTransferChk == "1")
                                                        {

                                                            ini.Write("FTAllowed", fileTransferChk, strRPCUserName);
                                                            if (App.ProductName == "RemotePC")
                                                            {
                                                                CodecJson.Instance.UpdateJsonSettingEnableFileTransfer(true);
                                                                CodecJson.Instance.UpdateJsonSettingEnableClipboard(true);
                                                            }
                                                        }
                                                        else if (fileTransferChk == "0")
                                                        {

                                                            ini.Write("FTAllowed", fileTransferChk, strRPCUserName);
                                                            if (App.ProductName == "RemotePC")
                                                            {
                                                                CodecJson.Instance.UpdateJsonSettingEnableFileTransfer(false);
                                                                CodecJson.Instance.UpdateJsonSettingEnableClipboard(false);
                                                            }
                                                        }
                                                        // GetUserType is restarted the same way as in
                                                        // update_user_settings, aborting any run still in
                                                        // progress.
                                                        if (UserTypeThread != null && UserTypeThread.IsAlive)
                                                        {
                                                            UserTypeThread.Abort();
                                                        }
                                                        UserTypeThread = new Thread(GetUserType);
                                                        UserTypeThread?.SetApartmentState(ApartmentState.STA);
                                                        UserTypeThread?.Start();
                                                        break;
                                                    }
                                                case "UPDATE_ACCOUNT_STATUS":
                                                case "update_account_status":
                                                    {
                                                        RPCSuiteLog.WriteLogFile("UPDATE_ACCOUNT_STATUS - Recived");
                                                        try
                                                        {
                                                            // A failure in the status refresh is logged and does
                                                            // not end the socket loop.
                                                            CallUpdateAccountStatus();
                                                        }
                                                        catch (Exception exAccountStatus)
                                                        {
                                                            RPCSuiteLog.WriteLogFile("Exception @ CallUpdateAccountStatus [" + exAccountStatus.ToString() + "]");
                                                        }
                                                        break;
                                                    }
                                                case "update_group_details":
                                                    {
                                                        string groupDetails = outString;
                                                        RPCSuiteLog.WriteLogFile("Got update_group_details  [" + groupDetails.ToString() + "]");
                                                        // The whole raw message, not a parsed part of it, is
                                                        // passed on for the group update.
                                                        UpdateGroupDetails(groupDetails);
                                                        break;
                                                    }
                                                default:
                                                    // Unlisted types are logged with their full message
                                                    // and otherwise ignored.
                                                    RPCSuiteLog.WriteLogFile("Unknown type " + type + " received from broker");
                                                    RPCSuiteLog.WriteLogFile(outString);
                                                    // This compares the original casing of type, so only
                                                    // exactly "HostConnect" clears bConnectClick.
                                                    if (type == "HostConnect")
                                                        this.bConnectClick = false;
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // A message that parsed but had no type key, or an
                                            // empty one, gets only this log entry after its
                                            // settings were applied.
                                            RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        // Parse and handler failures are only logged by message
                                        // text. The inner loop keeps reading from the same socket.
                                        RPCSuiteLog.WriteLogFile(@"writing HostList from viewer broker call [StartNewWesock]: " + ex1.Message);
                                    }
                                   
                                }
                            }
                            // A handler asked for a new socket, so the outer loop starts over:
                            // settings are re-read, the certificate is checked again and the
                            // connection is rebuilt.
                            if (restartConnection)
                            {
                                continue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception outside the per-message try (for example while connecting or
                    // receiving) is logged, and then the break below ends the method with no
                    // retry.
                    RPCSuiteLog.WriteLogFile("Exxception @ StartNewWebsocketAutoRefresh [" + ex.ToString() + "]");
                }
                // Reached after a normal end of the inner loop or after an exception. Only the
                // continue statements above keep the outer loop going.
                break;

            }
        }

        /// <summary>
        /// Refreshes the user type, then picks which account banner the window shows: a suspended
        /// paid account gets the reactivate banner, a suspended free or non-ecom account gets the
        /// upgrade banner, and in any other case all banners are hidden except the configure banner
        /// for users or super admins. All UI changes are queued with BeginInvoke, so this method
        /// can run on a worker thread and returns before the UI changes are applied.
        /// </summary>
        void CallUpdateAccountStatus()
        {

            // GetUserType runs synchronously first, so the status values read below are read after
            // it has finished.
            this.GetUserType();

            RPCSuiteLog.WriteLogFile("Accountstatus changed, calling Getusertype");
            string strCountStatus = string.Empty;
            strCountStatus = ini.Read("AccountStatus", "General Settings");
            string strRPCUserName = ini.Read("Username", "DesktopIconClick");



            // ecomflag is stored per user. Together with AccountStatus it picks the branch, e.g.
            // flag "Y" with status "S" takes the first branch, and flag "N" with status "S" takes
            // the second.
            string strEcomflag = ini.Read("ecomflag", strRPCUserName);

            if (strEcomflag == "Y" && strCountStatus == "S")
            {
                // Suspended with ecom flag "Y": the upgrade banner is shown with reactivate text
                // and the method returns. The final one-time grid change at the end is skipped.
                this.Dispatcher.BeginInvoke(
                   System.Windows.Threading.DispatcherPriority.Normal,
                  new System.Windows.Forms.MethodInvoker(delegate
                  {
                      UpgradeGrid.Visibility = Visibility.Visible;

                      // PlanType and AccountStatus are read again from RPCSettings.ini when the
                      // dispatcher runs, not when the method was called.
                      IniFile ini = new IniFile("RPCSettings.ini");
                      string strPlanType = ini.Read("PlanType", "General Settings");
                      string strAccntStatus = ini.Read("AccountStatus", "General Settings");
                      // A paid plan with status "s" (any letter case) gets the reactivate text.
                      // The test just after uses the values captured when the method was called.
                      if (strPlanType.ToLower() == "paid user" && strAccntStatus.ToLower() == "s")
                      {
                          UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                          Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                      }
                      if (strEcomflag == "Y" && strCountStatus == "S")
                      {
                          UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                          this.Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;

                      }
                      else if (strEcomflag == "FT" || strEcomflag == "S" || string.IsNullOrEmpty(strEcomflag) || strEcomflag == "N")
                      {
                          if (strCountStatus == "S")
                          {

                              if (strEcomflag == "S" && strCountStatus == "S")
                              {
                                  UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                  Upgrade.Visibility = Visibility.Collapsed;


                              }
                              else
                              {
                                  UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                  Upgrade.Visibility = Visibility.Visible;
                                  this.Upgrade.Content = ObriTo.Properties.strings.String_UpgradeNow1;
                              }
                          }
                      }

                      // Whatever text was chosen, the trial and configure banners are hidden so
                      // only the upgrade banner remains.
                      FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                      FreeTrialGrid.Visibility = Visibility.Collapsed;
                      ConfigureNowGrid.Visibility = Visibility.Collapsed;
                      RPCSuiteLog.WriteLogFile("Account cancelled/suspended, so showing upgrade banner");

                  }));
                // Returning here ends the method as soon as the work is queued, before the UI
                // thread has run it.
                return;
            }
            // Covers the free-trial, "S", "N" and empty ecom flags. Only status "S" changes
            // anything, and any other status falls through to the banner-removal steps below.
            if (strEcomflag == "FT" || strEcomflag == "S" || string.IsNullOrEmpty(strEcomflag) || strEcomflag == "N")
            {
                if (strCountStatus == "S")
                {
                    // Shows the upgrade banner. Flag "S" with status "S" in RPCSettings.ini hides
                    // the button with message 3. Otherwise message 2 is shown with a visible
                    // button labelled by a literal string rather than a resource.
                    this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
               new System.Windows.Forms.MethodInvoker(delegate
               {
                   UpgradeGrid.Visibility = Visibility.Visible;

                   // strAccntStatus comes from RPCSettings.ini when the dispatcher runs, and it
                   // may differ from strCountStatus, which was read earlier from the ini field.
                   IniFile ini = new IniFile("RPCSettings.ini");
                   string strPlanType = ini.Read("PlanType", "General Settings");
                   string strAccntStatus = ini.Read("AccountStatus", "General Settings");

                   if (strEcomflag == "S" && strAccntStatus == "S")
                   {
                       UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                       this.Upgrade.Visibility = Visibility.Collapsed;
                   }
                   else
                   {
                       UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                       this.Upgrade.Visibility = Visibility.Visible;
                       this.Upgrade.Content = "Upgrade Now";

                   }

                   FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                   FreeTrialGrid.Visibility = Visibility.Collapsed;
                   ConfigureNowGrid.Visibility = Visibility.Collapsed;
                   RPCSuiteLog.WriteLogFile("Free Account cancelled/suspended, so showing upgrade banner");



               }));
                    // As in the first branch, the return skips the final one-time grid change.
                    return;
                }
            }
            // Not suspended: with ServiceType "2" or "3" and ServiceStarted "1", all four banners
            // are hidden.
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                this.Dispatcher.BeginInvoke(
               System.Windows.Threading.DispatcherPriority.Normal,
              new System.Windows.Forms.MethodInvoker(delegate
              {
                  this.ConfigureNowGrid.Visibility = Visibility.Collapsed;
                  FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                  FreeTrialGrid.Visibility = Visibility.Collapsed;
                  UpgradeGrid.Visibility = Visibility.Collapsed;

              }));
                RPCSuiteLog.WriteLogFile("Account reactivated, so upgrade banner removed");
            }
            else if (App.ProductName == "RemotePC")
            {
                // For the one product name tested here, the configure banner is shown to a user or
                // a super admin and every banner is hidden for anyone else.
                this.Dispatcher.BeginInvoke(
                   System.Windows.Threading.DispatcherPriority.Normal,
                  new System.Windows.Forms.MethodInvoker(delegate
                  {
                      if (App.IsUser || App.IsSuperAdmin)
                      {
                          this.ConfigureNowGrid.Visibility = Visibility.Visible;
                          FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                          FreeTrialGrid.Visibility = Visibility.Collapsed;
                          UpgradeGrid.Visibility = Visibility.Collapsed;
                      }
                      else
                      {
                          this.ConfigureNowGrid.Visibility = Visibility.Collapsed;
                          FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                          FreeTrialGrid.Visibility = Visibility.Collapsed;
                          UpgradeGrid.Visibility = Visibility.Collapsed;
                      }
                  }));
                RPCSuiteLog.WriteLogFile("Account reactivated and system not configured, so showing configbanner");

            }
            else
            {
                // Any other product name with an active account has all four banners hidden.
                this.Dispatcher.BeginInvoke(
                                   System.Windows.Threading.DispatcherPriority.Normal,
                                  new System.Windows.Forms.MethodInvoker(delegate
                                  {
                                      ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                      FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                                      FreeTrialGrid.Visibility = Visibility.Collapsed;
                                      UpgradeGrid.Visibility = Visibility.Collapsed;

                                  }));
                RPCSuiteLog.WriteLogFile("Account reactivated and removed all banners");
            }

            // Queued last at the same Normal priority, so it runs after the banner update above.
            // It is reached only when the account is not suspended.
            this.Dispatcher.BeginInvoke(
               System.Windows.Threading.DispatcherPriority.Normal,
              new System.Windows.Forms.MethodInvoker(delegate
              {
                  ShowOneTimeRPCGrid = Visibility.Collapsed;
                  ShowConnectOneTimeRPCGrid = Visibility.Visible;
                  // Both always-on grids span two columns once the one-time grid is collapsed.
                  Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                  Grid.SetColumnSpan(AlwaysOnRPCGridCompact, 2);
              }));

        }
    }
}
