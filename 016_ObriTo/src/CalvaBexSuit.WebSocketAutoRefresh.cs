using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Threading;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using System.Collections;
using System.Xml.Serialization;
using Microsoft.Win32;
using ObriTo.Common;
using System.ServiceProcess;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using GalaSoft.MvvmLight;
using System.Security.Cryptography.X509Certificates;

namespace ObriTo
{
    public partial class RemotePCSuit : Window
    {
        #region methods

        /// <summary>
        /// Keeps one live broker socket for the signed-in user and acts on each message it pushes.
        /// The outer loop rebuilds the socket after a drop, a ping failure, a broker error or the
        /// first invalid-token reply. It leaves on logout, a failed certificate check, a cancel,
        /// password or HostConnect message, or a repeated invalid token.
        /// </summary>
        public void StartNewWesockAutoRefresh()
        {
            string webSockAddr = string.Empty;
            int iWebSockCreateTimeout = 0;
            int iErrorTimeout = 0;
            // Allows only one reconnect after an invalid-token reply. A second one in a row logs
            // the user out. Any other message that reaches the parse step clears the flag.
            bool retry_getting_token_flag = false;

            while (true)
            {
                string currentUserValue = ini.Read("Username", "DesktopIconClick");
                string strUsername = ini.Read(currentUserValue, "AT");
                string strAccessToken = ini.Read("ViewerAT", "AT");
                try
                {
                    // The token is passed by ref, so a refreshed token replaces the one read from
                    // the ini. "ShowLoginPage" and text containing "error:" are sentinel results
                    // and are checked before the token goes into the socket URL.
                    ValidateAndGetLatestViewerToken(ref strAccessToken);
                    if (strAccessToken == "ShowLoginPage")
                    {
                        LogoutForInvalidToken();
                        break;
                    }
                    else if (strAccessToken.ToLower().Contains("error:"))
                    {
                        RPCSuiteLog.WriteLogFile("Error generating a valid access token: " + strAccessToken);
                        ServerCommunicator oServerCommunicator = new ServerCommunicator();
                        oServerCommunicator.UpdateErrorCodeIntoDB("2", "Error generating a valid access token");
                        // Loops straight back to fetch a token again, with no sleep, so repeated
                        // token errors retry with no delay.
                        continue;
                    }
                }
                catch (Exception)
                {
                    // If validation throws, the stored token is used as it is and the connect
                    // attempt still goes ahead.
                    strAccessToken = ini.Read("ViewerAT", "AT");
                }

                string strBrokerLoc = ini.Read("WB", "Broker");
                if (string.IsNullOrEmpty(strBrokerLoc))
                {
                    strBrokerLoc = "broker1.hostlist.example";
                }

                // The machine id gets a "_S" suffix in the URL. The username comes from the AT
                // section, keyed by the current user name, and is not the raw name.
                webSockAddr = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_S", strBrokerLoc, strUsername, strAccessToken, ini.Read("ID", "General Settings").Trim());                
                CertificationValidation CertObj = new CertificationValidation();
                // A failed certificate check ends the whole method and no reconnect follows. The
                // banner stays visible until a later call passes the check.
                if (CertObj.ValidateCert(webSockAddr) == false)
                {
                    RPCSuiteLog.WriteLogFile("Certification Validation failed - In StartNewwebsockAutoRefresh");
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        CertificateErrorMessage.Visibility = Visibility.Visible;
                    });
                    return;
                }
                else
                {
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        CertificateErrorMessage.Visibility = Visibility.Collapsed;
                    });
                }

                RPCSuiteLog.WriteLogFile("Creating WebsockBroker Auto Refresh [" + strBrokerLoc + "]");
                // The old socket is closed and dropped before a new one is built, so two sockets
                // never stay open for the same list.
                if (webSockForHostList != null)
                {
                    if (webSockForHostList.isConnected)
                    {
                        webSockForHostList.CloseConnection();
                    }
                    webSockForHostList = null;
                }
                string strProxyHost = string.Empty, strProxyPort = string.Empty, strProxyUsername = string.Empty, strProxyPassword = string.Empty;
                string str_Proxy_server_url = string.Empty;
                string strProxyType = ini.Read("proxytype", "Proxy Settings");
                // Only proxy types "1" and "2" use a proxy. An empty proxy host leaves the URL
                // empty even when credentials are set.
                if (strProxyType == "1" || strProxyType == "2")
                {
                    strProxyHost = ini.Read("proxyip", "Proxy Settings");
                    strProxyPort = ini.Read("proxyport", "Proxy Settings");
                    strProxyUsername = ini.Read("username", "Proxy Settings");
                    strProxyPassword = ini.Read("password", "Proxy Settings");
                    if (!string.IsNullOrEmpty(strProxyHost))
                    {
                        str_Proxy_server_url = "http://" + strProxyHost + ":" + strProxyPort;
                    }
                }
                webSockForHostList = new WebSocketClient.RPCWebSocketClient(webSockAddr, str_Proxy_server_url, strProxyUsername, strProxyPassword);

                // The first 20 failed connects retry after 500 ms. From the 21st on, each retry
                // waits two minutes. The counter resets only after a successful connect.
                if (webSockForHostList.isConnected == false)
                {
                    iWebSockCreateTimeout++;
                    if (iWebSockCreateTimeout < 21)
                    {
                        RPCSuiteLog.WriteLogFile("^^^^WebsockBroker Creation failed");
                        Thread.Sleep(500);
                    }
                    else
                    {
                        Thread.Sleep(120000);
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("WebsockBroker Created Auto Refresh");
                    iWebSockCreateTimeout = 0;
                    string prevoutput = string.Empty;
                    bool bReconnect = false;
                    // Reads only while the user is logged in and the service type is neither "2"
                    // nor "3". The ini is read again on every message, so a logout or mode change
                    // stops the loop after the next receive.
                    while (ini.Read("Login", "DesktopIconClick") == "true" && (ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3"))
                    {
                        string strOutput = webSockForHostList.RecieveDataAsString();
                        // A message identical to the previous one is skipped. This also skips
                        // repeated nulls, and a repeated status string such as "ConnectionClosed"
                        // is not handled a second time.
                        if (prevoutput == strOutput)
                        {
                            continue;
                        }

                        prevoutput = strOutput;
                        // A null receive becomes an empty string. It then falls through to the
                        // parse step, where it clears the error counters.
                        if (strOutput == null)
                        {
                            strOutput = string.Empty;
                        }
                        else if (strOutput == "ConnectionClosed")
                        {
                            RPCSuiteLog.WriteLogFile(strOutput);
                            if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                            {
                                // The socket is dropped without calling CloseConnection. The 10 s
                                // wait comes before the outer loop builds a new one.
                                webSockForHostList = null;
                                Thread.Sleep(10000);
                                bReconnect = true;
                                break;
                            }
                            else
                            {
                                return;
                            }
                        }
                        else if (strOutput == "Ping Failed...")
                        {
                            ServerCommunicator oServerCommunicator = new ServerCommunicator();
                            oServerCommunicator.UpdateErrorCodeIntoDB("7", "Ping Failed...");

                            RPCSuiteLog.WriteLogFile(strOutput);
                            webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                // Reconnects when the service type is neither "2" nor "3", or when
                                // the service has not started.
                                if (ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3" || ini.Read("ServiceStarted", "General Settings").Trim() == "0")
                                {
                                    Thread.Sleep(10000);
                                    bReconnect = true;
                                    break;
                                }
                            }
                            RPCSuiteLog.WriteLogFile("User Websocket Creation failed, bcoz of not logged in to application.");
                            return;
                        }
                        else if (strOutput.Contains("\"desc\":\"invalid token\"") || (strOutput.Contains("\"desc\":\"invalid value passed for token\"") ))
                        {
                            ServerCommunicator oServerCommunicator = new ServerCommunicator();
                            oServerCommunicator.UpdateErrorCodeIntoDB("7", "invalid token");

                            RPCSuiteLog.WriteLogFile(strOutput);
                            webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                            if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                            {
                                Thread.Sleep(10000);

                                // The first invalid token forces a full reconnect, and that
                                // reconnect goes through ValidateAndGetLatestViewerToken again,
                                // which can refresh the token.
                                if (!retry_getting_token_flag)
                                {
                                    retry_getting_token_flag = true;
                                    bReconnect = true;
                                    break;
                                }

                                RPCSuiteLog.WriteLogFile("Stopped Update of list due to continuous invalid token error. Logging out.");
                                // invalid access token, time to log out
                                Thread LogOut_Thread = new Thread(LogoutForInvalidToken);
                                LogOut_Thread.SetApartmentState(ApartmentState.STA);
                                LogOut_Thread.Start();
                                return;
                            }
                        }
                        else if (strOutput.ToLower().Contains("\"error\""))
                        {
                            ServerCommunicator oServerCommunicator = new ServerCommunicator();
                            oServerCommunicator.UpdateErrorCodeIntoDB("7", "received error from broker");

                            RPCSuiteLog.WriteLogFile("Received error in broker: wait" + strOutput);
                            webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                            // When logged out or in service type "2" or "3", no break happens
                            // here. The error message then falls through to the parse step with
                            // the socket already null.
                            if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                            {
                                // Same back-off as the connect failures: 20 quick retries at 500
                                // ms, then two-minute waits. The counter is cleared by the next
                                // message that gets this far.
                                iErrorTimeout = iErrorTimeout + 1;
                                if (iErrorTimeout < 21)
                                {
                                    Thread.Sleep(500);
                                    bReconnect = true;
                                    break;
                                }
                                else
                                {
                                    Thread.Sleep(120000);
                                    bReconnect = true;
                                    break;
                                }
                            }
                        }
                        // Reaching this point means the message was not a failure. Both back-off
                        // states reset.
                        iErrorTimeout = 0;
                        retry_getting_token_flag = false;
                        try
                        {
                            JavaScriptSerializer js = new JavaScriptSerializer();
                            // The host list can be large, so the JSON size limit is lifted. If the
                            // text does not deserialize to a dictionary, ic is null. The foreach
                            // then throws, and the catch below logs it.
                            js.MaxJsonLength = Int32.MaxValue;
                            ICollection ic;
                            ic = js.DeserializeObject(strOutput) as ICollection;
                            object hostDetailsValue = new object();
                            string type = string.Empty,
                                iwol_param = string.Empty,
                                hide_tray = string.Empty,
                                file_transfer = string.Empty,
                                sso_flag = string.Empty,
                                is_admin = string.Empty;
                            string currentUserAlwaysOnValue = ini.Read("Username", "DesktopIconClick");
                            // Key names are matched case-insensitively. Settings keys are written
                            // to the ini as they arrive, before the message type is known, so they
                            // apply for every message type.
                            foreach (KeyValuePair<string, object> pair in ic)
                            {
                                if (pair.Key.ToLower() == "type")
                                {
                                    type = pair.Value.ToString();
                                }
                                else if (pair.Key.ToLower() == "host_details")
                                {
                                    hostDetailsValue = pair.Value;
                                }
                                else if (pair.Key.ToLower() == "woldata")
                                {
                                    iwol_param = pair.Value.ToString();
                                }
                                else if (pair.Key.ToLower() == "hide_tray")
                                {
                                    currentUserValue = ini.Read("Username", "DesktopIconClick");
                                    hide_tray = pair.Value.ToString();
                                    ini.Write("hide_tray", hide_tray, currentUserValue);
                                    if (hide_tray == "1")
                                    {
                                        // Named global events let other processes show or hide the
                                        // tray. The checkbox is set on the UI thread to match.
                                        EventWaitHandle hideTray = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCHideTray");
                                        hideTray.Set();
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            ShowHidechkBox.IsChecked = true;
                                        });
                                    }
                                    else
                                    {
                                        EventWaitHandle showTray = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCShowTray");
                                        showTray.Set();
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            ShowHidechkBox.IsChecked = false;
                                        });
                                    }
                                }
                                else if (pair.Key.ToLower() == "sys_auth")
                                {
                                    // A separate IniFile instance is used here, and the AWL flag
                                    // is stored under the current user's name.
                                    IniFile oIni = new IniFile("RPCSettings.ini");
                                    if (pair.Value.ToString() == "1")
                                    {
                                        string username = oIni.Read("Username", "DesktopIconClick");
                                        oIni.Write(username, "1", "AWL");
                                        RPCSuiteLog.WriteLogFile("Enable windows login received without system configured");
                                    }
                                    else
                                    {
                                        string username = oIni.Read("Username", "DesktopIconClick");
                                        oIni.Write(username, "0", "AWL");
                                        RPCSuiteLog.WriteLogFile("Disbale windows login received without system configured");
                                    }
                                }
                                else if (pair.Key.ToLower() == "file_transfer")
                                {
                                    file_transfer = pair.Value.ToString();
                                }
                                else if (pair.Key.ToLower() == "blank_host_screen")
                                {
                                    ini.Write("BHS", pair.Value.ToString(), currentUserAlwaysOnValue);
                                }
                                else if (pair.Key.ToLower() == "block_remote_input")
                                {
                                    ini.Write("BRI", pair.Value.ToString(), currentUserAlwaysOnValue);
                                }
                                else if (pair.Key.ToLower() == "remote_reboot")
                                {
                                    ini.Write("RemoteReboot", pair.Value.ToString(), currentUserAlwaysOnValue);
                                }
                                else if (pair.Key.ToLower() == "sso_flag")
                                {
                                    sso_flag = pair.Value.ToString();
                                }
                                else if (pair.Key.ToLower() == "is_admin")
                                {
                                    is_admin = pair.Value.ToString();
                                }
                                else if (pair.Key.ToLower() == "op")
                                {
                                    // account_option is assigned but never read. The ini write
                                    // stores the same value.
                                    String account_option = pair.Value.ToString();
                                    ini.Write("Account_Option", pair.Value.ToString(), currentUserAlwaysOnValue);
                                }
                                else if (pair.Key.ToLower() == "account_type")
                                {
                                    String account_option = pair.Value.ToString();
                                    ini.Write("Account_type", pair.Value.ToString(), currentUserAlwaysOnValue);
                                }
                            }
                            if (!string.IsNullOrEmpty(type))
                            {
                                switch (type.ToLower())
                                {
                                    case "connect":
                                    case "bestproxy":
                                        break;
                                    case "incremental_host_details":
                                        try
                                        {
                                            currentUserValue = ini.Read("Username", "DesktopIconClick");
                                            // The cache file name is the Base64 of the user name,
                                            // so each user gets a separate file. For example,
                                            // "bob" gives "Ym9i.rpc_inc".
                                            string file_name = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(currentUserValue));
                                            string fullpath = App.dataPath + file_name + ".rpc_inc";
                                            Directory.CreateDirectory(Path.GetDirectoryName(fullpath));
                                            // An empty incremental list leaves the previous file
                                            // in place. Either way, the refresh event below is
                                            // still signalled.
                                            if (!(strOutput.Contains("incremental_host_details\":[]") || String.IsNullOrEmpty(strOutput.Trim())))
                                            {
                                                if (File.Exists(fullpath))
                                                {
                                                    File.Delete(fullpath);
                                                }

                                                // Shares a lock with other readers and writers of
                                                // these cache files in this process. The delete
                                                // above happens outside the lock.
                                                lock (CommonUtilityFunctions._lockObject)
                                                {
                                                    using (StreamWriter w = new StreamWriter(fullpath))
                                                    {
                                                        w.WriteLine(strOutput);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception in incremental_host_details [" + ex.ToString() + "]");
                                        }
                                        // ManualReset: the event stays set until a listener resets
                                        // it.
                                        EventWaitHandle IsRefreshList_Inc = new EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCIncRefreshSuite");
                                        IsRefreshList_Inc.Set();
                                        RPCSuiteLog.WriteLogFile("Auto-IncRefresh set");
                                        break;
                                    case "host_details":
                                        currentUserValue = ini.Read("Username", "DesktopIconClick");
                                        string file_name1 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(currentUserValue));
                                        Directory.CreateDirectory(Path.GetDirectoryName(App.dataPath + file_name1 + ".rpc"));

                                        // An empty full list overwrites the cache with "No Hosts",
                                        // so readers can tell an empty account from a missing
                                        // file.
                                        if (!(strOutput.Contains("host_details\":[]") || String.IsNullOrEmpty(strOutput.Trim())))
                                        {
                                            if (File.Exists(App.dataPath + file_name1 + ".rpc"))
                                            {
                                                File.Delete(App.dataPath + file_name1 + ".rpc");
                                            }

                                            lock (CommonUtilityFunctions._lockObject)
                                            {
                                                using (StreamWriter w = new StreamWriter(App.dataPath + file_name1 + ".rpc"))
                                                {
                                                    w.WriteLine(strOutput);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (File.Exists(App.dataPath + file_name1 + ".rpc"))
                                            {
                                                File.Delete(App.dataPath + file_name1 + ".rpc");
                                            }
                                            lock (CommonUtilityFunctions._lockObject)
                                            {
                                                using (StreamWriter w = new StreamWriter(App.dataPath + file_name1 + ".rpc"))
                                                {
                                                    w.WriteLine("No Hosts");
                                                }
                                            }
                                        }
                                        EventWaitHandle IsRefreshList = new EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCRefreshSuite");
                                        IsRefreshList.Set();
                                        RPCSuiteLog.WriteLogFile("Auto-Refresh set");
                                        break;
                                    case "cancel_info":
                                        Thread cancelMsgThread = new Thread(new ThreadStart(HandleAccountCancelMsg));
                                        cancelMsgThread.Start();
                                        // These cases return, so the socket loop ends and no
                                        // reconnect follows. The handler thread takes over from
                                        // here.
                                        return;
                                    case "upgrade_info":
                                    case "group_update":
                                        {
                                            RPCSuiteLog.WriteLogFile("upgrade_info/ group_update - Recived");
                                            try
                                            {
                                                CallUpdateAccountStatus();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ upgrade_info [" + ex.ToString() + "]");
                                            }
                                            currentUserValue = ini.Read("Username", "DesktopIconClick");
                                            // Clears the stored trial days so the trial banner is
                                            // not shown again after an upgrade.
                                            ini.Write("FreeTrailDays", string.Empty, currentUserValue);
                                            Thread upgradeMsgThread = new Thread(new ThreadStart(UpdateOnAccountUpgrade));
                                            upgradeMsgThread.SetApartmentState(ApartmentState.STA);
                                            upgradeMsgThread.Start();
                                            RPCSuiteLog.WriteLogFile("Receive upgrade_info from broker");
                                            // Signals other listeners to restart their sockets.
                                            // This loop itself keeps reading.
                                            EventWaitHandle RestartEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RestartWebSocketEvent");
                                            RestartEvent.Set();
                                            break;
                                        }
                                    case "pwd_info":
                                        RPCSuiteLog.WriteLogFile("pwd_info - Recived");
                                        Thread pwdChgMsgThread = new Thread(new ThreadStart(HandlePasswordChangeMsg));
                                        pwdChgMsgThread.Start();
                                        return;
                                    case "UPDATE_ACCOUNT_STATUS":
                                    case "update_account_status":
                                        {
                                            RPCSuiteLog.WriteLogFile("UPDATE_ACCOUNT_STATUS - Recived");
                                            try
                                            {
                                                CallUpdateAccountStatus();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ CallUpdateAccountStatus [" + ex.ToString() + "]");
                                            }
                                            break;
                                        }
                                    case "UPDATE_USER_SETTINGS":
                                    case "update_user_settings":
                                        {
                                            RPCSuiteLog.WriteLogFile("UPDATE_USER_SETTINGS - Recived");
                                            string sso_flag_old = string.Empty;
                                            currentUserValue = ini.Read("Username", "DesktopIconClick");
                                            // Compares with the stored value case-insensitively.
                                            // If the SSO flag changed, is_admin is saved too and
                                            // the user is told. Otherwise the user type is fetched
                                            // again.
                                            if (ini.Read("sso_flag", currentUserValue).ToLower() != sso_flag.ToLower())
                                            {
                                                RPCSuiteLog.WriteLogFile("UPDATE_USER_SETTINGS - Recived");
                                                ini.Write("sso_flag", sso_flag.ToLower(), currentUserValue);
                                                ini.Write("is_admin", is_admin.ToString().ToLower(), currentUserValue);
                                                Thread ssoMsgThread = new Thread(new ThreadStart(SSOAccountChangedToNonSSOMsg));
                                                ssoMsgThread.Start();
                                                break;
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("User roll changed - calling getusertype");
                                                if (UserTypeThread != null && UserTypeThread.IsAlive)
                                                {
                                                    // Thread.Abort stops any earlier user-type fetch so
                                                    // that only one runs at a time. The new thread is
                                                    // STA because it may touch UI.
                                                    UserTypeThread.Abort();
                                                }
                                                UserTypeThread = new Thread(new ThreadStart(GetUserType));
                                                if (UserTypeThread != null)
                                                {
                                                    UserTypeThread.SetApartmentState(ApartmentState.STA);
                                                    UserTypeThread.Start();
                                                }
                                                break;
                                            }
                                        }
                                    case "UPDATE_USER_COMPUTER_SETTINGS":
                                    case "update_user_computer_settings":
                                        {
                                            RPCSuiteLog.WriteLogFile("UPDATE_USER_COMPUTER_SETTINGS - Recived");
                                            currentUserValue = ini.Read("Username", "DesktopIconClick");
                                            // Values other than "1" and "0", including a missing
                                            // key, leave the stored FTAllowed unchanged.
                                            if (file_transfer == "1")
                                            {
                                                ini.Write("FTAllowed", file_transfer, currentUserValue);
                                            }
                                            else if (file_transfer == "0")
                                            {
                                                ini.Write("FTAllowed", file_transfer, currentUserValue);
                                            }
                                            if (UserTypeThread != null && UserTypeThread.IsAlive)
                                            {
                                                UserTypeThread.Abort();
                                            }

                                            UserTypeThread = new Thread(new ThreadStart(GetUserType));
                                            if (UserTypeThread != null)
                                            {
                                                UserTypeThread.SetApartmentState(ApartmentState.STA);
                                                UserTypeThread.Start();
                                            }
                                            break;
                                        }
                                    // The switch is on the lowercased type, so this exact-case
                                    // label and the upper-case labels above can never match. Such
                                    // types go to default.
                                    case "HostConnect":
                                        RPCSuiteLog.WriteLogFile("HostConnect - Recived");
                                        Thread hostconnectMsgThread = new Thread(new ThreadStart(HandlePasswordChangeMsg));
                                        hostconnectMsgThread.Start();
                                        return;
                                    case "woldetails":
                                        string[] objSavedWolParametrs;
                                        RPCSuiteLog.WriteLogFile("woldetails - Recived");
                                        // Entries from index 2 on are compared with this machine's
                                        // host description. The first match starts one wake-on-LAN
                                        // thread.
                                        objSavedWolParametrs = iwol_param.Split('|');
                                        int windex = 2;
                                        while (windex < objSavedWolParametrs.Length)
                                        {
                                            if (objSavedWolParametrs[windex] == ini.Read("Host Description", "RegSettings"))
                                            {
                                                Thread thre = new Thread(hostToWOLLocalNetwork);
                                                thre.Start();
                                                break;
                                            }
                                            windex++;
                                        }
                                        break;
                                    case "update_group_details":
                                        {
                                            string update_group_dat = strOutput;
                                            RPCSuiteLog.WriteLogFile("Got update_group_details  [" + update_group_dat.ToString() + "]");
                                            UpdateGroupDetails(update_group_dat);
                                            break;
                                        }
                                    default:
                                        RPCSuiteLog.WriteLogFile("Unknown type " + type + " received from broker");
                                        RPCSuiteLog.WriteLogFile(strOutput);
                                        // The type keeps its original case here, so a
                                        // "HostConnect" message reaches this branch through
                                        // default.
                                        if (type == "HostConnect")
                                        {
                                            bConnectClick = false;
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                            }

                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("writing HostList from viewer broker call [StartNewWesock]: " + ex.Message);
                        }
                    }
                    if (bReconnect)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Refreshes the user type, then picks the banners. Suspended accounts get the upgrade or
        /// reactivate banner and return early. Otherwise banners follow the service state and
        /// product. UI work is marshalled to the dispatcher because callers run on worker threads.
        /// </summary>
        private void CallUpdateAccountStatus()
        {
            // Must run first, because it refreshes the ecomflag that is read just below.
            GetUserType();//To update ecomflag
            RPCSuiteLog.WriteLogFile("Accountstatus changed, calling Getusertype");
            string strCountStatus = string.Empty;
            strCountStatus = ini.Read("AccountStatus", "General Settings"); //Account Status
            string strCurrentUser = ini.Read("Username", "DesktopIconClick");
            string strEcomflag = ini.Read("ecomflag", strCurrentUser);

            // Ecomflag "Y" plus status "S" shows the reactivate text. Inside the lambda the same
            // test is repeated, and it overrides the plan-type branch.
            if ((strEcomflag == "Y") && (strCountStatus == "S"))
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    UpgradeGrid.Visibility = Visibility.Visible;
                    // The account deactivation message is shown to all users, to paid/free/sub admin users show change plan for
                    // sub admins who are user roll please show for their respective plan message
                    IniFile oIni = new IniFile("RPCSettings.ini");
                    String strPlanType = oIni.Read("PlanType", "General Settings");
                    String strAccountStatus = oIni.Read("AccountStatus", "General Settings");
                    if ((strPlanType.ToLower() == "paid user") && (strAccountStatus.ToLower() == "s"))
                    {                        
                        UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
                        Upgrade.Content = "Reactivate";
                    }
                    if ((strEcomflag == "Y") && (strCountStatus == "S"))
                    {
                        UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
                        Upgrade.Content = "Reactivate";
                    }
                    else if ((strEcomflag == "FT") || (strEcomflag == "S") || (string.IsNullOrEmpty(strEcomflag)) || (strEcomflag == "N"))
                    {
                        if (strCountStatus == "S")
                        {
                            // "S" as ecomflag leaves only the contact-your-admin text and hides
                            // the button. Other flags offer "Upgrade Now".
                            if ((strEcomflag == "S") && (strCountStatus == "S"))
                            {
                                UpgradeMsg.Text = "Your account has been suspended. In order to reactivate your account contact your admin.";
                                Upgrade.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                UpgradeMsg.Text = "Your account has been suspended. In order to reactivate and continue using the services, upgrade now.";
                                Upgrade.Visibility = Visibility.Visible;
                                Upgrade.Content = "Upgrade Now";
                            }
                        }
                    }

                    FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                    FreeTrialGrid.Visibility = Visibility.Collapsed;
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;

                    RPCSuiteLog.WriteLogFile("Account cancelled/suspended, so showing upgrade banner");
                }));
                // Suspended accounts skip the one-time-session setup below.
                return;
            }
            else if ((strEcomflag == "FT") || (strEcomflag == "S") || (string.IsNullOrEmpty(strEcomflag)) || (strEcomflag == "N"))
            {
                if (strCountStatus == "S")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        UpgradeGrid.Visibility = Visibility.Visible;
                        IniFile oIni = new IniFile("RPCSettings.ini");
                        string strPlanType = oIni.Read("PlanType", "General Settings");
                        string strAccountStatus = oIni.Read("AccountStatus", "General Settings");
                        // Uses the status read again inside the dispatcher callback, not
                        // strCountStatus from the outer method.
                        if ((strEcomflag == "S") && (strAccountStatus == "S"))
                        {
                            UpgradeMsg.Text = "Your account has been suspended. In order to reactivate your account contact your admin.";
                            Upgrade.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            UpgradeMsg.Text = "Your account has been suspended. In order to reactivate and continue using the services, upgrade now.";
                            Upgrade.Visibility = Visibility.Visible;
                            Upgrade.Content = "Upgrade Now";
                        }
                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        RPCSuiteLog.WriteLogFile("Free Account cancelled/suspended, so showing upgrade banner");

                    }));
                    return;
                }
            }

            // Service type "2" or "3" with the service started hides every banner.
            if (((ini.Read("ServiceType", "General Settings").Trim() == "2") || (ini.Read("ServiceType", "General Settings").Trim() == "3")) && (ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                    FreeTrialGrid.Visibility = Visibility.Collapsed;
                    UpgradeGrid.Visibility = Visibility.Collapsed;
                }));
                RPCSuiteLog.WriteLogFile("Account reactivated, so upgrade banner removed");
            }
            else if ("CalvaBex" == App.ProductName)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    // Only users and super admins see the configure banner. Everyone else sees no
                    // banner.
                    if (App.IsUser || App.IsSuperAdmin)
                    {
                        ConfigureNowGrid.Visibility = Visibility.Visible;
                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        UpgradeGrid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        UpgradeGrid.Visibility = Visibility.Collapsed;
                    }
                }));
                RPCSuiteLog.WriteLogFile("Account reactivated and system not configured, so showing configbanner");
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                    FreeTrialGrid.Visibility = Visibility.Collapsed;
                    UpgradeGrid.Visibility = Visibility.Collapsed;
                }));
                RPCSuiteLog.WriteLogFile("Account reactivated and removed all banners");
            }

            // So that if account not cancelled and admin/user regsitered then shows the One time session option.
            if ("CalvaBex" == App.ProductName)
            {
                this.Dispatcher.Invoke(() =>
                {
                    OneTimeRPCGrid.Visibility = Visibility.Visible;
                    ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                    // The always-on grid spans one column when the one-time grid is shown and two
                    // columns when it is collapsed.
                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 1);
                });
            }
            else if ("RPCViewer" == App.ProductName)
            {
                this.Dispatcher.Invoke(() =>
                {
                    OneTimeRPCGrid.Visibility = Visibility.Collapsed;
                    ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                });
            }
        }
        #endregion
    }
}
