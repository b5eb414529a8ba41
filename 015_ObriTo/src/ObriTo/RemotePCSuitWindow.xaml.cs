namespace ObriTo
{
    using ObriTo.Common;
    using ObriTo.Properties;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.ServiceProcess;
    using System.Security.Principal;
    using System.Collections.Generic;
    using System.Text;
    using WebSocketClient;
    using System.Net.WebSockets;
    using System.Threading;
    using System.Net;
    using System.Web;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Web.Script.Serialization;
    using System.Linq;

    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private void EndSession(GroupListDataModel heldItem)
        {
            try
            {
                bool encrypted_flag = false;
                string temp_host_desc = string.Empty;
                ///Only if linux os convert to base64 encode
                if (heldItem.MachineOS == 1)
                {
                    temp_host_desc = Utilities.ConvertToBase64(heldItem.MachineName, ref encrypted_flag);
                }
                else
                {
                    temp_host_desc = heldItem.MachineName;
                }
                var confirmResult = CommonUtilityFunctions.ShowMsgBox(this, strings.String_RemoteSessionIsActiveMessage,
                    MsgBoxButton.YesNo | MsgBoxButton.Yes_No_Background |
                        MsgBoxButton.Yes_No_RedWhiteTheme |
                        MsgBoxButton.Yes_No_RedPinkTheme|
                        MsgBoxButton.Yes_No_White_Yellow_ONLINETheme,
                    "");

                if (confirmResult == true)
                {
                    if (!string.IsNullOrEmpty(heldItem.MachineName))
                    {
                        string unsafeCommand = string.Empty;
                        int ver = System.Convert.ToInt32((heldItem.HostVersion).Replace(".", ""));
                        ///Send EndInsession command as type For all platform
                        unsafeCommand = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",message_details:{\"type\":\"EndInsession\",\"hostdesc\":\"{0}\",\"computerName\":\"{1}\"}}";

                        unsafeCommand = unsafeCommand.Replace("{2}", heldItem.UserTopic);
                        unsafeCommand = unsafeCommand.Replace("{3}", heldItem.MachineID);
                        unsafeCommand = unsafeCommand.Replace("{0}", temp_host_desc);
                        unsafeCommand = unsafeCommand.Replace("{1}", Environment.MachineName);

                        ini.Write(ini.Read("Username", "DesktopIconClick"), unsafeCommand, "End Session Broadcast");

                        if (heldItem.MachineOS == 1)
                        {
                            ini.Write(ini.Read("Username", "DesktopIconClick"), unsafeCommand, "End Session Broadcast");
                            EventWaitHandle ThisWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCEndInSession");                            
                            ThisWaitHandle.Set();
                        }
                        else
                        {
                            try
                            {
                                // Windows
                                WebSocketClient.RPCWebSocketClient objFinalWebSocketConnection = CommonUtilityFunctions.CreateTempWebSocket("_endinsession");
                                if (objFinalWebSocketConnection != null && objFinalWebSocketConnection.isConnected == true)
                                {
                                    objFinalWebSocketConnection.SendData(unsafeCommand);
                                    Thread.Sleep(1000);
                                    objFinalWebSocketConnection.CloseConnection();
                                    objFinalWebSocketConnection = null;
                                }
                            }
                            catch (Exception exx)
                            {
                               EventWaitHandle ThisWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCEndInSession");
                               ThisWaitHandle.Set();
                                RPCSuiteLog.WriteLogFile("End Session event set");
                            }
                        }

                        //collapse the arrow (or) image if shown and change connect button to Not Available
                        heldItem.ArrowToolTip = "";
                        heldItem.ShowEndSession = System.Windows.Visibility.Collapsed;
                        heldItem.IsItemSelected = false;
                        heldItem.ShowConnectButton = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("End Session was unsuccessful as machine name couldm't be found");
                    }

                    try
                    {
                        collapseAllOnlineList(heldItem.MachineName);
                        int processId = 0;
                        ViewerProcessIdForHostsDictionary.TryGetValue(heldItem.MachineName, out processId);
                        if (processId != 0)
                        {
                            try
                            {
                                ViewerProcessIdForHostsDictionary.Remove(heldItem.MachineName);
                                this.KillProcessByID(processId, false);
                                if (OnlineHoststryingConnection.ContainsKey(heldItem.MachineName))
                                {
                                    // Remove the machine name from OnlineHoststryingConnection dictiory.
                                    OnlineHoststryingConnection.Remove(heldItem.MachineName);
                                    if (OnlineHoststryingConnection.Count == 0)
                                    {
                                        updatingConnectionStatus = false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If viewer was closed without proper kill.
                                if (OnlineHoststryingConnection.ContainsKey(heldItem.MachineName))
                                {
                                    // Remove the machine name from OnlineHoststryingConnection dictiory.
                                    OnlineHoststryingConnection.Remove(heldItem.MachineName);
                                    if (OnlineHoststryingConnection.Count == 0)
                                    {
                                        updatingConnectionStatus = false;
                                    }
                                }
                                RPCSuiteLog.WriteLogFile("Unexpected Close of Viewer occured");
                            }
                        }
                    }
                    catch (Exception) { }

                    WhiteBoardToolbar myCurrentToolbar;
                    
                    if(ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc , out myCurrentToolbar))
                    {
                        if (myCurrentToolbar != null)
                        {
                            ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                            myCurrentToolbar.Close();
                        }

                    }
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                RPCSuiteLog.WriteLogFile("End Session UnauthorizedAccessException Exception: " + uae.Message);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("End Session Exception: " + ex.Message);
                try
                {
                    var confirmResult = CommonUtilityFunctions.ShowMsgBox(this, strings.String_RemoteSessionIsActiveMessage,
                    MsgBoxButton.YesNo | MsgBoxButton.Yes_No_Background |
                        MsgBoxButton.Yes_No_RedWhiteTheme |
                        MsgBoxButton.Yes_No_RedPinkTheme|
                        MsgBoxButton.Yes_No_White_Yellow_ONLINETheme,
                    "");

                    if (confirmResult == true && !string.IsNullOrEmpty(ContextMenuClickedItem.MachineID))
                    {
                        bool encrypted_flag = false;
                        string temp_host_desc = Utilities.ConvertToBase64(heldItem.MachineName, ref encrypted_flag);
                        string unsafeCommand = string.Empty;
                        int ver = System.Convert.ToInt32((heldItem.HostVersion).Replace(".", ""));
                        unsafeCommand = String.Format("{{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{0}\",\"to_username\":\"{1}\",message_details:{{\"type\":\"EndInsession\",\"hostdesc\":\"{2}\"}}}}", heldItem.MachineID, heldItem.UserTopic, temp_host_desc);

                        ini.Write(ini.Read("Username", "DesktopIconClick"), unsafeCommand, "Remove Host Broadcast");
                        EventWaitHandle ThisWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCEndInSession");
                        ThisWaitHandle.Set();
                        RPCSuiteLog.WriteLogFile("End Session event set");
                        //collapse the arrow (or) image if shown and change connect button to Not Available 

                        heldItem.ArrowToolTip = "";
                        heldItem.ShowEndSession = System.Windows.Visibility.Collapsed;
                    }
                }
                catch (Exception exx)
                {
                    RPCSuiteLog.WriteLogFile("error: " + exx.ToString());
                    CommonUtilityFunctions.ShowMsgBox(this, "Unable to End this Session, please try later", MsgBoxButton.OK, "");
                }
            }

        }

        /// <summary>
        /// Method to Find Child Visuals
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private void instantAccessButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string retitrievedAccessPassword = string.Empty;
            if (ini.Read("AccountStatus", "General Settings").ToLower() != "s")
            {
                string username = ini.Read("Username", "RegSettings Instant");
                string host_description = ini.Read("ScriptHostDesc", "RegSettings Instant");
                if (username.Trim() != string.Empty)
                {
                    if (host_description.Trim() != string.Empty && host_description.Trim() != username.Trim())
                    {
                        ShowCancelOrRefreshButton(InstantSesssionState.LoadingBtn);
                        
                        m_instUsername = username;
                        DecryptPasswords(ini.Read("Password", "RegSettings Instant"), ref m_instPassword);;
                        m_instHostDesc = ini.Read("Host Description", "RegSettings Instant");
                        m_randomGenerator = new Random();
                        //ENcrypt Decrypt Access Password
                        m_instHostkey = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings Instant"));
                        if (m_instHostkey.ToString().Trim() == string.Empty)
                        {
                            m_randomGenerator = new Random();
                            GetRandForHostKey(ref m_instHostkey);

                            string temp_encrypt = string.Empty;
                            temp_encrypt = RPCRegitryAPIs.AesHostKeyEncrypt(m_instHostkey);
                            ini.Write("Access Password", temp_encrypt, "RegSettings Instant");
                            ConfigIni.Write("Access Password", temp_encrypt, "RegSettings Instant");
                            //Update password for Personal Plan Json I004232
                            if (App.ProductName == "RemotePC")
                            {
                                CodecJson.Instance.UpdateJsonSettingPersonalKey(m_instHostkey);
                            }
                        }
                        string accessPassword = string.Empty;
                        accessPassword = RPCRegitryAPIs.AesHostKeyEncrypt(m_instHostkey);
                        ini.Write("Access Password", accessPassword, "RegSettings Instant");
                        ConfigIni.Write("Access Password", accessPassword, "RegSettings Instant");
                        //Update password for Personal Plan Json I004232
                        if (App.ProductName == "RemotePC")
                        {
                            CodecJson.Instance.UpdateJsonSettingPersonalKey(m_instHostkey);
                        }

                        sessionIDBox.Text = username;
                        sessionHostKeyBox.Text = m_instHostkey;

                        isInstanceActive = true;
                        string tempRegistartionToken = ini.Read("HostId", "RegSettings Instant");
                        ini.Write("HostAT", tempRegistartionToken, "RegSettings Instant");
                        //Update Registration Token for Personal Plan Json I004232
                        if (App.ProductName == "RemotePC")
                        {
                            CodecJson.Instance.UpdateJsonSettingRegistrationToken(tempRegistartionToken);
                        }

                        string tempSignature = ini.Read("Sig", "RegSettings Instant");
                        RPCRegitryAPIs RegServerApi = new RPCRegitryAPIs();
                        RegServerApi.StoreUserData(m_instUsername, m_instPassword, m_instHostDesc, m_instHostkey, tempRegistartionToken, false, true, host_description, true, false, tempSignature);

                        ini.Write("ServiceStarted", "1", "General Settings");

                        ini.Write("HostPT", username, "RegSettings Instant");
                        m_instMachineID = m_instUsername;
                        ShowCancelOrRefreshButton(InstantSesssionState.CloseSession);
                        StatusMessageText.Text = strings.String_ReadyToConnect;
                        RpcHostStatusColor = RTC;
                        StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                    }
                    else
                    {
                        SetupInstantAccess1();
                    }
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        SignUpNowGrid.Visibility = Visibility.Collapsed;

                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "3" || ini.Read("ServiceType", "General Settings").Trim() == "2") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid3");
                            }
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        SignUpNowGrid.Visibility = Visibility.Visible;
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }
                    if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                else
                {
                    SetupInstantAccess1();

                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        SignUpNowGrid.Visibility = Visibility.Collapsed;

                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "3" || ini.Read("ServiceType", "General Settings").Trim() == "2") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid3");
                            }
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        SignUpNowGrid.Visibility = Visibility.Visible;
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }
                    if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }

                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
            else
            {
                try
                {
                    if (!bPopupOpned)
                    {
                        UpgradeBox upgradePersonalWindow = new UpgradeBox(this);
                        upgradePersonalWindow.Owner = this;
                        upgradePersonalWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;
                        upgradePersonalWindow.ShowDialog();
                        upgradePersonalWindow.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
                catch (Exception ex)
                {
                }
            }



        }
        public void GetAllowedHostCout()
        {
            try
            {
                string authTK = ini.Read("ViewerAT", "AT");
                string test = "";
                bool booEncode = false;
                test =
                    HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(authTK) + "&" +
                    HttpUtility.UrlEncode("action") + "=" + HttpUtility.UrlEncode("4") + "&" +
                    HttpUtility.UrlEncode("host_description") + "=" + Utilities.ConvertToBase64(Environment.MachineName, ref booEncode);

                string strUrl = "https://www1.authservice.example/cgi-bin/rpc/v1/Authenticate_new.cgi";
                ServerCommunicator servercomm = new ServerCommunicator();
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strUrl);
                req.Timeout = HTTPTIMEOUT;
                req.Method = "POST";
                IWebProxy proxy = req.Proxy;
                string username = string.Empty;
                string proxyPassword = string.Empty;
                GetProxyCredentials(ref username, ref proxyPassword);
                RPCSuiteLog.WriteLogFile("Proxy : GetAllowedHostCout  : UserName = " + username);
                proxy.Credentials = new NetworkCredential(username, proxyPassword);
                req.Proxy = proxy;
                if (servercomm.CheckIfThereIsLocalProxy(ref servercomm.m_proxyName,
                            ref servercomm.m_proxyPort, ref servercomm.m_proxyUsername, ref servercomm.m_proxyPwd))
                {
                    servercomm.PopulateLocalProxy(ref req, servercomm.m_proxyName, servercomm.m_proxyPort);
                }

                byte[] data = Encoding.ASCII.GetBytes(test);

                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = data.Length;
                req.UserAgent = servercomm.AGENT + App.Version;

                using (var stream = req.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        System.IO.StreamReader streamReader = new System.IO.StreamReader(response.GetResponseStream());
                        if (streamReader != null)
                        {
                            string streamResult = streamReader.ReadToEnd();
                            if (streamResult.Contains("ERROR") && !streamResult.Contains("ERROR=NO_HOSTS_FOUND"))
                            {
                                if (streamResult.ToLower().Contains("token"))
                                {
                                    RPCSuiteLog.WriteLogFile("streamResult: " + streamResult);
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("streamResult: " + streamResult);
                                }
                                return;
                            }

                            int foundIndex = streamResult.IndexOf("&NUMHOSTSALLOWED=", 0);
                            if (foundIndex != -1)
                            {
                                App.nAllowedHostCount = int.Parse(streamResult.Substring(foundIndex + 17));

                                String hostlist = "";
                                String countofHosts = string.Empty;
                                String Allhoststhissession = "";
                                String loggedInUser = ini.Read("Username", "DesktopIconClick");
                                if (servercomm.GetHostList(authTK, loggedInUser, password.Password, ref countofHosts, ref hostlist, ref Allhoststhissession))
                                {
                                    int LoggedInUserConnectionCount = 0;
                                    int LoggedInUserAvailableConnectionCount = 0;
                                    //Hosts Section
                                    if (!string.IsNullOrEmpty(hostlist))
                                    {
                                        ICollection fetchedHostDetails;

                                        JavaScriptSerializer jss = new JavaScriptSerializer();
                                        jss.MaxJsonLength = Int32.MaxValue;
                                        fetchedHostDetails = jss.DeserializeObject(hostlist) as ICollection;
                                        //Localuser Details
                                        object deserializedCurrentHostDetails = new object();
                                        int hostCounts = 0;
                                        //break it further
                                        foreach (KeyValuePair<string, object> pair in fetchedHostDetails)
                                        {
                                            if (pair.Key.ToLower() == "hosts")
                                            {
                                                deserializedCurrentHostDetails = (object)pair.Value;
                                                hostCounts = ((object[])pair.Value).Length;
                                                break;
                                            }
                                        }

                                        //Now iterate through the array got from deserialization.
                                        if (hostCounts > 0)
                                        {
                                            for (int detailsCount = 0; detailsCount < hostCounts; detailsCount++)
                                            {
                                                try
                                                {
                                                    object tempHostItem = new object();
                                                    tempHostItem = (object)((object[])deserializedCurrentHostDetails)[detailsCount];

                                                    int MachineEnteries = ((Dictionary<string, object>)tempHostItem).Count;
                                                    //go to each record (list of hosts with details)
                                                    object itemStatus = new object();
                                                    object itemName = new object();
                                                    object itemOS = new object(); //ostype

                                                    string hostStatus = string.Empty;
                                                    string hostName = string.Empty;
                                                    string hostOS = string.Empty;

                                                    //for computer status
                                                    ((Dictionary<string, object>)tempHostItem).TryGetValue("status", out itemStatus);
                                                    ///To get machine name for offline label
                                                    ((Dictionary<string, object>)tempHostItem).TryGetValue("host_description", out itemName);
                                                    //TO Get the OS value from host
                                                    ((Dictionary<string, object>)tempHostItem).TryGetValue("os", out itemOS);
                                                    hostStatus = itemStatus.ToString();
                                                    hostName = itemName.ToString();
                                                    if (itemOS != null)
                                                    {
                                                        hostOS = itemOS.ToString();
                                                    }

                                                    object objhostip = new object();
                                                    string temphostip = string.Empty;
                                                    if (((Dictionary<string, object>)tempHostItem).TryGetValue("host_ip", out objhostip))
                                                    {
                                                        temphostip = objhostip.ToString();
                                                    }

                                                    if (hostStatus.Equals("Online"))
                                                    {
                                                        LoggedInUserAvailableConnectionCount++;
                                                    }
                                                    else if (hostStatus.Equals("In Session"))
                                                    {
                                                        LoggedInUserConnectionCount++;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                            }
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(Allhoststhissession))
                                    {
                                        ICollection fetchedAllSessionsLoggedInUser;
                                        JavaScriptSerializer jss = new JavaScriptSerializer();
                                        jss.MaxJsonLength = Int32.MaxValue;
                                        fetchedAllSessionsLoggedInUser = jss.DeserializeObject(Allhoststhissession) as ICollection;
                                        object deserializedAllSession = new object();
                                        int hostSessionsCount = 0;
                                        //Loop to get all host details.
                                        foreach (KeyValuePair<string, object> pairSessions in fetchedAllSessionsLoggedInUser)
                                        {
                                            if (pairSessions.Key.ToLower() == "host_details")
                                            {
                                                deserializedAllSession = (object)pairSessions.Value;
                                                hostSessionsCount = ((object[])pairSessions.Value).Length;
                                            }
                                            else if (pairSessions.Key.ToLower() == "requested_user")
                                            {
                                                string current_user = (pairSessions.Value).ToString();
                                                IniFile iniSettings = new IniFile("RPCSettings.ini");
                                                string loggedInUser2 = iniSettings?.Read("Username", "DesktopIconClick");
                                                string authentication_tk = iniSettings?.Read(loggedInUser2, "AT");
                                                if (App.IsUser || App.IsSuperAdmin)
                                                {
                                                    if (String.Compare(current_user.Trim(), authentication_tk.Trim()) != 0)
                                                    {
                                                        RPCSuiteLog.WriteLogFile("Logged in user and broker response user different");
                                                        //Restart host to get updated broker again.
                                                        try
                                                        {
                                                            if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                                                            {
                                                                RestartWebSocketThread.Abort();
                                                            }
                                                            RestartWebSocketThread = new Thread(RestartWebSocket);
                                                            RestartWebSocketThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                                            RestartWebSocketThread.Start();
                                                        }
                                                        catch(Exception ex)
                                                        {
                                                            RPCSuiteLog.WriteLogFile("Exception @ GetAllowedHostCount["+ex.ToString() +"]");
                                                        }

                                                        
                                                        return;
                                                    }
                                                }

                                            }
                                        }
                                        if (deserializedAllSession != null && hostSessionsCount > 0)
                                        {
                                            //now iterate through the array
                                            for (int detailsCount = 0; detailsCount < hostSessionsCount; detailsCount++)
                                            {
                                                try
                                                {
                                                    object temp2 = new object();
                                                    temp2 = (object)((object[])deserializedAllSession)[detailsCount];
                                                    int detailsParameterCount = ((Dictionary<string, object>)temp2).Count;
                                                    object host_name = new object();
                                                    string hostNameInSession = string.Empty;
                                                    ((Dictionary<string, object>)temp2).TryGetValue("host_name", out host_name);
                                                    hostNameInSession = host_name.ToString();
                                                    object host_Status = new object();
                                                    string hostStatusInSession = string.Empty;
                                                    ((Dictionary<string, object>)temp2).TryGetValue("host_status", out host_Status);
                                                    hostStatusInSession = host_Status.ToString();
                                                    if (hostStatusInSession.Trim().Equals("1"))
                                                    {
                                                        LoggedInUserAvailableConnectionCount++;
                                                    }
                                                    else if (hostStatusInSession.Trim().Equals("2"))
                                                    {
                                                        LoggedInUserConnectionCount++;
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                            }
                                        }
                                    }
                                    App.CurrentHostCount = LoggedInUserAvailableConnectionCount + LoggedInUserConnectionCount;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        private bool ShowDialogEx(Window windowTobeShown, Window ownerWindow)
        {
            windowTobeShown.Owner = ownerWindow;

            if (ownerWindow != null)
            {
                windowTobeShown.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                windowTobeShown.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            windowTobeShown.ResizeMode = ResizeMode.NoResize;
            if (ownerWindow != null)
                windowTobeShown.Margin = ownerWindow.Margin; // so that it can cover the background grid
            windowTobeShown.ShowInTaskbar = false;
            if (ownerWindow != null)
                ownerWindow.Opacity = 0.3;
            bool returnVal = windowTobeShown.ShowDialog().Value;
            if (ownerWindow != null)
                ownerWindow.Opacity = 1;
            return returnVal;
        }

        private void ConfigureUnAttendedAccess_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IniFileForUnicode titleIni = new IniFileForUnicode("HostDesc.ini");

            string accountStatus = string.Empty;
            accountStatus = ini.Read("AccountStatus", "General Settings");
            string nFreeTrialDays = string.Empty;
            nFreeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            if (accountStatus != "S" || string.IsNullOrEmpty(accountStatus))
            {
                if (nFreeTrialDays != "0")
                {
                    TobeRenamedList.Clear();
                    SelectedNodes.Clear();
                    if (!App.IsSuperAdmin)
                    {
                        ComputerRemovedMessage.Visibility = System.Windows.Visibility.Collapsed;
                        CRAErrorText.Text = "";
                        CRAErrorText2.Text = "";
                        UpgradeAccountBtn.Visibility = System.Windows.Visibility.Collapsed;
                        KeyDescription.Visibility = System.Windows.Visibility.Collapsed;
                        enableUnattendedAccess();
                    }
                    else //for enterprise plan plus
                    {
                        CRAErrorText.Text = "";
                        CRAErrorText2.Text = "";
                        EntConfigErrorMessage.Text = "";
                        EntConfigErrorMessage.Visibility = System.Windows.Visibility.Collapsed;
                        EnterPriseConfigureRemoteAccess.Visibility = System.Windows.Visibility.Visible;
                        ComputerRemovedMessage.Visibility = System.Windows.Visibility.Collapsed;
                        UpgradeAccountBtn.Visibility = System.Windows.Visibility.Collapsed;
                        KeyDescription.Visibility = System.Windows.Visibility.Collapsed;
                        AccessRemoteComputerGrid.Visibility = System.Windows.Visibility.Collapsed;
                        PreferenceGrid.Visibility = System.Windows.Visibility.Collapsed;
                        FeedbackGrid.Visibility = System.Windows.Visibility.Collapsed;
                        ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                        ConfigureRemoteAccess.Visibility = System.Windows.Visibility.Collapsed;
                        ProvideInstantAccessGrid.Visibility = System.Windows.Visibility.Collapsed;
                        LoggedInGrid.Visibility = System.Windows.Visibility.Collapsed;
                        LoginGrid.Visibility = System.Windows.Visibility.Collapsed;
                        SSOLoginGrid.Visibility = System.Windows.Visibility.Collapsed;
                        SignUpNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                        ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid4");
                        if (SignUpNowGrid.Visibility == System.Windows.Visibility.Collapsed && ConfigureNowGrid.Visibility == System.Windows.Visibility.Collapsed)
                        {
                            HostListView.Margin = new Thickness(0, 0, 0, 0);
                        }
                        string loggedInUser4 = ini.Read("Username", "DesktopIconClick");
                        string hostdescvalue = "";
                        hostdescvalue = titleIni.ReadUnicodeData("Host Description", "RegSettings");
                        if (string.IsNullOrEmpty(hostdescvalue.Trim()))
                            hostdescvalue = Environment.MachineName;
                        EnterPrisehostHostDesc.Text = hostdescvalue;
                        UpdateGroupComboBox();
                    }
                }
                else
                {
                    //Upgrade Account pop up
                    if (!bPopupOpned)
                    {
                        UpgradeBox UnAttendedPopUp = new UpgradeBox(this);
                        UnAttendedPopUp.Owner = this;
                        UnAttendedPopUp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;
                        UnAttendedPopUp.ShowDialog();
                        UnAttendedPopUp.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
            }
            else
            {
                //Upgrade Account pop up
                if (!bPopupOpned)
                {
                    UpgradeBox UnAttendedPopUp = new UpgradeBox(this);
                    UnAttendedPopUp.Owner = this;
                    UnAttendedPopUp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.3;
                    UnAttendedPopUp.ShowDialog();
                    UnAttendedPopUp.Opacity = 1;
                    this.Opacity = 1;
                }
            }
        }

    }
}
