using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;
using WebSocketClient;
using ObriTo.Common;

namespace ObriTo
{
    public partial class RemotePCSuit : Window,System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds the broker websocket and pumps its messages until a host list arrives, login
        /// ends or a terminal error returns. It blocks with long sleeps, so it must run off the UI
        /// thread; UI changes go through the dispatcher.
        /// </summary>
        public void RestartWebSocket()
        {
            RPCWebSocketClient ws = null;
            ObriTo.RPCSuiteLog.WriteLogFile("WebSocket Reatrted for manual Refresh");
            string WebSocketURL = string.Empty;
            // Counts failed connect attempts in a row. It resets only after a successful connect,
            // so the short 500 ms retries give way to two-minute waits after 20 failures.
            int nSeconds = 0;
            int ConnectionNotResponding = 0;
            // Allows one reconnect for an invalid token. A second invalid token with no valid
            // message in between leads to logout.
            bool bErrorInvalidtoken = false;
            bool bReconnect;
            // The outer loop runs again only when a receive-loop branch sets bReconnect; every
            // other exit leaves the method.
            do
            {
                bReconnect = false;
                while (true)
                {
                    // Settings are read again on every attempt, so a changed user, token or broker
                    // takes effect on the next reconnect.
                    string username = this.ini.Read("Username", "DesktopIconClick");
                    string AT = this.ini.Read(username, "AT");
                    string AT2 = this.ini.Read("ViewerAT", "AT");
                    string text = this.ini.Read("WB", "Broker");
                    if (string.IsNullOrEmpty(text))
                    {
                        // Fallback host used when no broker is configured.
                        text = "broker1.example";
                    }
                    // The machine ID is trimmed because ini values can carry whitespace; the other
                    // values go into the query string exactly as read.
                    WebSocketURL = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_temp", new object[]
                    {
                        text,
                        AT,
                        AT2,
                        this.ini.Read("ID", "General Settings").Trim()
                    });
                    // Drops any earlier socket before a new one is built, so only one connection
                    // is live at a time.
                    if (ws != null)
                    {
                        if (ws.isConnected)
                        {
                            ws.CloseConnection();
                        }
                        ws = null;
                    }
                    string _ProxyAddress = string.Empty;
                    string proxyPort = string.Empty;
                    string proxyUsername = string.Empty;
                    string proxyPassword = string.Empty;
                    string ProxyURL = string.Empty;
                    string proxytype = this.ini.Read("proxytype", "Proxy Settings");
                    // A proxy is used only for proxy types "1" and "2". With no proxy address,
                    // ProxyURL stays empty even if credentials are set, but the credentials are
                    // still passed on.
                    if (proxytype == "1" || proxytype == "2")
                    {
                        _ProxyAddress = this.ini.Read("proxyip", "Proxy Settings");
                        proxyPort = this.ini.Read("proxyport", "Proxy Settings");
                        proxyUsername = this.ini.Read("username", "Proxy Settings");
                        proxyPassword = this.ini.Read("password", "Proxy Settings");
                        if (!string.IsNullOrEmpty(_ProxyAddress))
                        {
                            ProxyURL = "http://" + _ProxyAddress + ":" + proxyPort;
                        }
                    }
                    CertificationValidation authentication = new CertificationValidation();

                    // A failed certificate check ends the method with no retry; the error banner
                    // stays visible until a later check passes.
                    if (!authentication.ValidateCert(WebSocketURL))
                    {
                        ObriTo.RPCSuiteLog.WriteLogFile("Certification Authentication failed");

                        Application.Current?.Dispatcher?.Invoke(new Action(() =>
                        {
                            this.CertificateErrorMessage.Visibility = Visibility.Visible;
                        }));
                        return;
                    }

                    Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        this.CertificateErrorMessage.Visibility = Visibility.Collapsed;
                    }));
                    ws = new RPCWebSocketClient(WebSocketURL, ProxyURL, proxyUsername, proxyPassword);
                    // With 20 quick failures at 500 ms (about 10 s), later failures wait 120 s
                    // each. The count is not reset, so every failure after the 20th waits the full
                    // two minutes.
                    if (!ws.isConnected)
                    {
                        nSeconds++;
                        if (nSeconds < 21)
                        {
                            Thread.Sleep(500);
                            continue;
                        }

                        Thread.Sleep(120000);
                        continue;
                    }

                    ObriTo.RPCSuiteLog.WriteLogFile("WebsockBroker Created Auto Refresh");

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                    {
                        // Leaves 34 px at the bottom of the host list when the configure-now bar
                        // is shown.
                        if (this.ConfigureNowGrid.Visibility == Visibility.Collapsed)
                            this.GroupHostListView.Margin = new Thickness(0d, 0d, 0d, 0);
                        else
                            this.GroupHostListView.Margin = new Thickness(0d, 0d, 0d, 34d);
                    }));

                    nSeconds = 0;
                    break;
                }
                // Holds the last message handled, so the same string returned twice in a row is
                // skipped.
                string output = string.Empty;
                string RecieveHostListfromBroker = this.ini.Read("Login", "DesktopIconClick");
                // The Login flag is read once here. Later logouts are seen only through the
                // per-branch checks, and a host_details message clears the local copy.
                while (RecieveHostListfromBroker == "true")
                {
                    string strQueueData = ws.RecieveDataAsString();

                    object lockdata = CommonUtilityFunctions._lockObject;
                    if (output != strQueueData)
                    {
                        output = strQueueData;
                        if (strQueueData == null)
                        {
                            strQueueData = string.Empty;
                        }
                        else
                        {
                            // "ConnectionClosed" is a marker string from the socket client, not
                            // broker JSON. Service types "2" and "3" do not reconnect and leave
                            // the method.
                            if (strQueueData == "ConnectionClosed")
                            {
                                ObriTo.RPCSuiteLog.WriteLogFile(strQueueData);
                                if (this.ini.Read("Login", "DesktopIconClick") == "true" && this.ini.Read("ServiceType", "General Settings").Trim() != "2" && this.ini.Read("ServiceType", "General Settings").Trim() != "3")
                                {
                                    ws = null;
                                    Thread.Sleep(10000);
                                    bReconnect = true;
                                    break;
                                }
                                return;
                            }
                            else if (strQueueData == "Ping Failed...")
                            {
                                // Error code "7" is recorded for all broker and ping failures;
                                // only the message text differs.
                                ServerCommunicator status = new ServerCommunicator();
                                status.UpdateErrorCodeIntoDB("7", "Ping Failed...");

                                ObriTo.RPCSuiteLog.WriteLogFile(strQueueData);
                                ws.CloseConnection();
                                ws = null;
                                if (this.ini.Read("Login", "DesktopIconClick") == "true")
                                {
                                    // Reconnects when the service type is neither "2" nor "3",
                                    // or when the service has not started.
                                    if (this.ini.Read("ServiceType", "General Settings").Trim() != "2" && this.ini.Read("ServiceType", "General Settings").Trim() != "3" || this.ini.Read("ServiceStarted", "General Settings").Trim() == "0")
                                    {
                                        Thread.Sleep(10000);
                                        bReconnect = true;
                                        break;
                                    }
                                }
                                return;
                            }
                            else if (strQueueData.Contains("\"desc\":\"invalid token\"") || strQueueData.Contains("\"desc\":\"invalid value passed for token\""))
                            {
                                ServerCommunicator status = new ServerCommunicator();
                                status.UpdateErrorCodeIntoDB("7", "invalid token");

                                ObriTo.RPCSuiteLog.WriteLogFile(strQueueData);
                                ws.CloseConnection();
                                ws = null;
                                if (this.ini.Read("Login", "DesktopIconClick") == "true" && this.ini.Read("ServiceType", "General Settings").Trim() != "2" && this.ini.Read("ServiceType", "General Settings").Trim() != "3")
                                {
                                    Thread.Sleep(10000);
                                    // The 10 s wait happens before either choice, including before
                                    // logout.
                                    if (!bErrorInvalidtoken)
                                    {
                                        bErrorInvalidtoken = true;
                                        bReconnect = true;
                                        break;
                                    }
                                    else
                                    {
                                        ObriTo.RPCSuiteLog.WriteLogFile("Stopped Update of list due to continuous invalid token error. Logging out.");
                                        // Logout runs on its own STA thread because it may create
                                        // UI, and this thread returns at once.
                                        Thread thLogout = new Thread(new ThreadStart(LogoutForInvalidToken));
                                        thLogout.SetApartmentState(ApartmentState.STA);
                                        thLogout.Start();
                                        return;
                                    }
                                }
                                return;
                            }
                            else if (strQueueData.ToLower().Contains("\"error\""))
                            {
                                ServerCommunicator status = new ServerCommunicator();
                                status.UpdateErrorCodeIntoDB("7", "received error from broker");

                                ObriTo.RPCSuiteLog.WriteLogFile("Received error in broker: wait" + strQueueData);
                                ws.CloseConnection();
                                ws = null;
                                if (this.ini.Read("Login", "DesktopIconClick") == "true" && this.ini.Read("ServiceType", "General Settings").Trim() != "2" && this.ini.Read("ServiceType", "General Settings").Trim() != "3")
                                {
                                    ConnectionNotResponding++;
                                    // Same backoff as connecting: 20 quick retries, then 120 s
                                    // waits, until a non-error message resets the count.
                                    if (ConnectionNotResponding < 21)
                                    {
                                        Thread.Sleep(500);
                                    }
                                    else
                                    {
                                        Thread.Sleep(120000);
                                    }
                                    bReconnect = true;
                                    break;
                                }
                                return;
                            }
                        }


                        // Any message that reaches parsing clears both failure counters.
                        ConnectionNotResponding = 0;
                        bErrorInvalidtoken = false;
                        try
                        {
                            JavaScriptSerializer ser = new JavaScriptSerializer();
                            // Host lists can be large; the default JSON length limit would reject
                            // them.
                            ser.MaxJsonLength = Int32.MaxValue;
                            // Non-object JSON gives null here and throws in the loop below. The
                            // catch at the end logs it and the loop goes on.
                            ICollection res = ser.DeserializeObject(strQueueData) as ICollection;
                            object result = new object();
                            string type = string.Empty;

                            foreach (KeyValuePair<string, object> entry in res)
                            {
                                if (entry.Key.ToLower() == "type")
                                {
                                    type = entry.Value.ToString();
                                }
                                else if (entry.Key.ToLower() == "host_details")
                                {
                                    result = entry.Value;
                                }
                                else if (entry.Key.ToLower() == "sys_auth")
                                {
                                    // sys_auth is stored per user in RPCSettings.ini under section
                                    // "AWL". Any value other than "1" turns Windows login off.
                                    IniFile obj = new IniFile("RPCSettings.ini");
                                    if (entry.Value.ToString() == "1")
                                    {
                                        string username1 = obj.Read("Username", "DesktopIconClick");
                                        obj.Write(username1, "1", "AWL");

                                        if (App.ProductName == "RemotePC")
                                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                                        ObriTo.RPCSuiteLog.WriteLogFile("Enable windows login received without system configured");
                                    }
                                    else
                                    {
                                        string username1 = obj.Read("Username", "DesktopIconClick");
                                        obj.Write(username1, "0", "AWL");
                                        if (App.ProductName == "RemotePC")
                                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                                        ObriTo.RPCSuiteLog.WriteLogFile("Disbale windows login received without system configured");
                                    }
                                }
                            }


                            if (!string.IsNullOrEmpty(type))
                            {
                                switch (type.ToLower())
                                {
                                    case "host_details":
                                        if (!App.IsUser)
                                        {
                                            lstGroupNameID = FetchGroupsWithHostList(this.Username);
                                        }
                                        string username1 = this.ini.Read("Username", "DesktopIconClick");

                                        string dataPath = App.dataPath;

                                        // The cache file name is the Base64 of the username.
                                        // Base64 can contain '/', which is read as a folder
                                        // separator in the path, so that folder is created first.
                                        var encodedusername = Convert.ToBase64String(Encoding.UTF8.GetBytes(username1));
                                        Directory.CreateDirectory(Path.GetDirectoryName(RPC_Components.RPCViewer.CacheFile(username1)));
                                        // An empty host array is cached and queued as the literal
                                        // "No Hosts", so readers of the file and queue must handle
                                        // that marker.
                                        if (!strQueueData.Contains("host_details\":[]") && !string.IsNullOrEmpty(strQueueData.Trim()))
                                        {
                                            if (System.IO.File.Exists(dataPath + encodedusername + ".rpc"))
                                                System.IO.File.Delete(dataPath + encodedusername + ".rpc");

                                            // The file write and the enqueue share one lock so
                                            // readers never see one without the other. The delete
                                            // before it runs outside the lock.
                                            lock (lockdata)
                                            {
                                                using (StreamWriter sw1 = new StreamWriter(dataPath + encodedusername + ".rpc"))
                                                {
                                                    sw1.WriteLine(strQueueData);
                                                }
                                                ObriTo.Common.CQJson.GetInstance.EnqueJson(strQueueData);
                                            }
                                        }
                                        else
                                        {
                                            if (System.IO.File.Exists(dataPath + encodedusername + ".rpc"))
                                                System.IO.File.Delete(dataPath + encodedusername + ".rpc");
                                            lock (lockdata)
                                            {
                                                using (StreamWriter sw1 = new StreamWriter(dataPath + encodedusername + ".rpc"))
                                                {
                                                    sw1.WriteLine("No Hosts");
                                                }
                                                ObriTo.Common.CQJson.GetInstance.EnqueJson("No Hosts");
                                            }
                                        }

                                        try
                                        {
                                            // Getting the host list ends the receive loop. With
                                            // bReconnect false, the method then finishes.
                                            RecieveHostListfromBroker = "false";
                                        }
                                        catch (Exception e)
                                        {
                                            ObriTo.RPCSuiteLog.WriteLogFile("Exception @ Group Update read case [" + e.ToString() + "]");
                                        }
                                        break;
                                    case "update_group_details":
                                        string gethostdetail = strQueueData;
                                        ObriTo.RPCSuiteLog.WriteLogFile("Got update_group_details  [" + gethostdetail.ToString() + "]");
                                        UpdateGroupDetails(gethostdetail);
                                        break;
                                    default:
                                        ObriTo.RPCSuiteLog.WriteLogFile("Unknown type " + type + " received from broker");
                                        ObriTo.RPCSuiteLog.WriteLogFile(strQueueData);
                                        break;
                                }
                            }
                            else
                            {
                                ObriTo.RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                            }
                        }
                        catch (Exception ex)
                        {
                            ObriTo.RPCSuiteLog.WriteLogFile("writing HostList from viewer broker call [StartNewWesock]: " + ex.Message);
                        }
                    }
                }
            } while (bReconnect);
            // The layout refresh is queued at Background priority so it does not block this
            // thread. Failures are ignored.
            try
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    App.Current.MainWindow.UpdateLayout();
                }), System.Windows.Threading.DispatcherPriority.Background, null);
            }
            catch (Exception)
            {

            }
            // If this method is running on RestartWebSocketThread, the abort ends the current
            // thread here.
            if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
            {
                RestartWebSocketThread.Abort();
            }
        }

        /// <summary>
        /// Waits on a machine-wide named event that another process signals when this IP is
        /// blocked, then logs out and shows the reason.
        /// </summary>
        private void WaitForIPBlockedLogoutEvent()
        {
            int retry = 0;
            // Up to 5 failures to create or open the event are allowed, 1 s apart. After that the
            // watcher stops for good.
            int retryCount = 5;
            while (true)
            {
                try
                {
                    EventWaitHandle ipBlockedLogoutEvt = null;

                    if (ipBlockedLogoutEvt == null)
                    {
                        // The "Global\" prefix puts the event in the global namespace so it can be
                        // shared across sessions. Opening it can fail without the needed rights,
                        // which leads to the retry path.
                        ipBlockedLogoutEvt = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\Logoutforipblocked");
                    }

                    while (true)
                    {
                        try
                        {
                            ObriTo.RPCSuiteLog.WriteLogFile("WaitForIPBlockedLogoutEvent: Waiting");
                            ipBlockedLogoutEvt.WaitOne();
                            ObriTo.RPCSuiteLog.WriteLogFile("WaitForIPBlockedLogoutEvent Received");

                            // The event is manual-reset, so it must be reset by hand; otherwise
                            // WaitOne would return at once and log out again and again.
                            ipBlockedLogoutEvt.Reset();
                            Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                // Logout happens before the message is set, so the message shows
                                // on the login view that appears after logout.
                                logoutFromTray(null, null);
                                string strIp = ini.Read("IP", "General Settings");
                                string errstr = "Access denied for IP address: " + strIp.ToString() + ". Contact your administrator.";

                                // The message goes to the SSO or the normal login error field,
                                // depending on how the user logged in.
                                if (!this.bSSOLogin)
                                {
                                    hostCompactView.LoginErrorText.Text = errstr;
                                    hostCompactView.LoginErrorText.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    hostCompactView.SSOLoginErrorText.Text = errstr;
                                    hostCompactView.SSOLoginErrorText.Visibility = Visibility.Visible;
                                }
                            }));


                        }
                        catch (ThreadAbortException)
                        {
                            // An abort of the watcher thread closes the handle and ends the
                            // method. Any other exception inside the wait is logged, and waiting
                            // resumes without a retry count.
                            ipBlockedLogoutEvt.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            ObriTo.RPCSuiteLog.WriteLogFile("Exception at WaitForIPBlockedLogoutEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000); retry++;
                    ObriTo.RPCSuiteLog.WriteLogFile("Exception while WaitForIPBlockedLogoutEvent event (" + retry.ToString() + ") at WaitForIPBlockedLogoutEvent: " + ex.Message);
                    if (retry >= retryCount)
                    {
                        break;
                    }
                }
            }
        }
    }
}
