using System;
using System.Management;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ServiceProcess;
using System.Text;
using System.Net;
using resources = RemotePCSuite.Properties.Resources;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Linq;
using System.Security.Cryptography;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region PublicMethods

        public void TryEnablingHost()
        {
            ServerCommunicator serverComm = new ServerCommunicator(this);
            IniFile settingsIni = new IniFile("RPCSettings.ini");

            string AT = string.Empty;

            AT = "";

            string userName = string.Empty;

            string isAlreadyLoggedin = settingsIni.Read("Login", "DesktopIconClick");

            userName = settingsIni.Read("Username", "DesktopIconClick");

            if (string.IsNullOrEmpty(userName))
            {
                RPCSuiteLog.WriteLogFile("TryAutoEnablingHost failed due to username NULL");
                return;
            }

            // The check ignores case and surrounding spaces, so "True" and " true " both take the
            // stored-token path. Any other value performs a fresh REGISTER login.
            if (isAlreadyLoggedin.ToLower().Trim() == "true")
            {
                // CheckIfATValid fills AT by reference. The AT that comes back is the one sent to
                // the server below.
                bool isValid = serverComm.CheckIfATValid(ref AT);

                if (!isValid)
                {
                    RPCSuiteLog.WriteLogFile("TryEnablingHost RPCSuite : Invalidate token, Return to main UI");
                    AT = "AUTHENTICATION FAILED";
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";
                    return;
                }
            }
            else
            {
                string MAC_ID = string.Empty;

                // MAC_ID is passed empty on purpose, while the machine identity is carried by
                // MACID.
                string sPostData = serverComm.GetAESGCMEncryption(
                                                                MACID,
                                                                hostUserName,
                                                                hostPassword, MAC_ID, "REGISTER", "", 0, "", "");

                string sCGI = serverComm.Authentication2FA_Post;

                string sHttpWebErrorResponse = string.Empty, sHttpWebSuccessResponse = string.Empty;

                HttpWebResponseHandler(sPostData, sCGI, ref sHttpWebErrorResponse, ref sHttpWebSuccessResponse);

                // No message is set here because HttpWebResponseHandler has already put the
                // failure text on CRAErrorText before returning "NO INTERNET".
                if (sHttpWebErrorResponse == "NO INTERNET")
                {
                    return;
                }

                // The success body is parsed before the error code is checked. On failure it may
                // be empty, and only the "0" branch casts the result to a dictionary.
                var oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                var arrPrint = oSerializer.DeserializeObject(sHttpWebSuccessResponse) as ICollection;

                string authResult = string.Empty;
                object message = new object();

                // The handler writes the "error" field of the inner message into this string, and
                // "0" there means success. If that field is missing the string stays empty, and
                // the login counts as failed.
                if (sHttpWebErrorResponse == "0")
                {
                    if (((Dictionary<string, object>)arrPrint).TryGetValue("access_token", out message))
                    {
                        AT = message.ToString();
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("AUTHENTICATION FAILED. authResult : " + sHttpWebSuccessResponse);
                    AT = "AUTHENTICATION FAILED";
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";
                    return;
                }
            }

            // serverComm was created at the top of this method, so the else branch is reached only
            // if construction yields null.
            if (serverComm != null)
            {
                string sPD = string.Empty;
                string USR = string.Empty;

                try
                {
                    int Result;
                    // The host limit is loaded from the per-user ini section only when it has not
                    // been set yet. A value that is not a number makes int.Parse throw, and the
                    // outer catch reports that as a generic configuration failure.
                    if (Program.g_allowedHosts < 1)
                    {
                        string MaxHosts = ini.Read("MaxHostCount", userName);
                        if (!string.IsNullOrEmpty(MaxHosts))
                            Program.g_allowedHosts = int.Parse(MaxHosts);
                    }

                        Result = serverComm.CheckIfThisHostCanBeEnabled(MACID, AT, userName,
                                        App.m_LoginPassword,
                                        hostHostDesc.Text, ref sPD,
                                        ref USR, ref m_isNewUser);

                    // A paid plan may go past its host limit because extra hosts are charged, so 3
                    // becomes 1 and enabling goes ahead. A free plan, or a plan that matches
                    // neither string, keeps 3 and lands in the max-hosts branch below.
                    if (Result == 3) //Max Hosts reached, access only if you can buy more hosts
                    {
                        var planType = ini.Read("PlanType", "General Settings");
                        if (planType == "Free User" || App.UserPlantype == "Free User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan free account exceeded the maximum number of computers.");
                            Result = 3;
                        }
                        else if (planType == "Paid User" || App.UserPlantype == "Paid User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan Paid account Max Hosts Reached, Additional hosts will be charged");
                            Result = 1;
                        }

                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                    }

                    if (Result == 1) //Able to Enable
                    {
                        try
                        {
                            ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));

                            if (IsWindows10())
                            {
                                InstallDisplayDriver.Visibility = Visibility.Visible;
                                BlankHostScreenBorder.Visibility = Visibility.Visible;
                                BlankHostScreenBorder.Margin = new Thickness(20, 160, 20, 0);
                                WLBorder.Margin = new Thickness(20, 290, 20, 0);

                                if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                                {
                                    InstallDisplayDriver.Content = "Uninstall monitor driver";
                                }
                                else
                                {
                                    InstallDisplayDriver.Content = "Install monitor driver";
                                }
                            }
                            else
                            {
                                BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                                InstallDisplayDriver.Visibility = Visibility.Hidden;
                                WLBorder.Margin = new Thickness(20, 160, 20, 0);
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception@ TryEnablingHost [" + ex.ToString() + "]");
                        }

                        string L_AT = ini.Read(ini.Read("Username", "DesktopIconClick"), "AT").Trim();
                        string Old_HostPT = ini.Read("HostPT", ini.Read("Username", "DesktopIconClick")).Trim();
                        string L_Username = ini.Read("Username", "DesktopIconClick").Trim();

                        // HostPT is replaced only when a non-empty token differs from the stored
                        // one. An empty token never overwrites an existing HostPT.
                        if (!string.IsNullOrEmpty(L_Username) && Old_HostPT != L_AT && !string.IsNullOrEmpty(L_AT))
                        {
                            ini.Write("HostPT", L_AT, L_Username);
                            RPCSuiteLog.WriteLogFile("HostPT changed from " + Old_HostPT + " to " + L_AT);
                        }

                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Can Enable");

                        // The listener and ping threads, and the host-list socket, are stopped
                        // before the host is registered again. They are started fresh later, by
                        // the refresh after enabling.
                        if (RemoveHostReceiveEventthread != null)
                        {
                            if (RemoveHostReceiveEventthread.IsAlive)
                            {
                                RemoveHostReceiveEventthread.Abort();
                            }
                        }

                        if (ChangePersonalKeyEventThread != null)
                        {
                            if (ChangePersonalKeyEventThread.IsAlive)
                            {
                                ChangePersonalKeyEventThread.Abort();
                            }
                        }

                        if (EndSessionReceiveEventthread != null)
                        {
                            if (EndSessionReceiveEventthread.IsAlive)
                            {
                                EndSessionReceiveEventthread.Abort();
                            }
                        }

                        if (SuiteWebsocketForRefreshThread != null)
                        {
                            if (SuiteWebsocketForRefreshThread.IsAlive)
                            {
                                SuiteWebsocketForRefreshThread.Abort();
                            }
                        }

                        if (SuitePingThread != null)
                        {
                            if (SuitePingThread.IsAlive)
                            {
                                SuitePingThread.Abort();
                            }
                        }

                        if (RenameReceiveEventthread != null)
                        {
                            if (RenameReceiveEventthread.IsAlive)
                            {
                                RenameReceiveEventthread.Abort();
                            }
                        }

                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                            {
                                webSockForHostList.CloseConnection();
                            }

                            webSockForHostList = null;
                        }

                        string WOLMID = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick"));
                        // The WOL update is stored in the user's ini section as ready-made JSON,
                        // so it can be sent later. WOLMID is inserted as is, so it must contain no
                        // quote characters.
                        string msgdata = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WOLMID + "\"}}";
                        ini.Write("WOL Updated", msgdata, ini.Read("Username", "DesktopIconClick"));
                        Thread.Sleep(500);

                        RPCRegitryAPIs regPro = new RPCRegitryAPIs();
                        regPro.StoreUserData(Username, string.Empty,
                                        hostHostDesc.Text.Trim(),
                                      hostHostKey.Password, USR, true, m_isNewUser, hostHostDesc.Text, false, false, "");

                        // The value is forced to "0" only when it is not already "1", so an
                        // existing shared-session flag is kept.
                        if (ini.Read("InSession", "General Settings") != "1")
                        {
                            ini.Write("InSession", "0", "General Settings");  //To handle scenario when user do install on Normal login screen, user move to Shared session login without restarting(cade due to restart issue), then enable host when user login, InSession entry not updated by VPd settings app
                        }
                        // Success is recorded before the service starts and the alert is sent,
                        // because the status block after UpdateHostStatus reads this value to
                        // switch the UI into the configured state.
                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                        settingsIni.Write("ScriptHostDesc", hostHostDesc.Text, "RegSettings");

                        StartRemotePCService();

                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Enabled");
                        SendAddEmailAlert(hostHostDesc.Text.ToString());
                    }
                    else //Error In Configuring
                    {
                        if (Result == 2)
                        {
                            CRAErrorText.Visibility = Visibility.Visible;
                            CRAErrorText.Text = "Computer already exists";
                            RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
                            return;
                        }
                        else if (Result == 3)
                        {
                            CRAErrorText2.Visibility = Visibility.Visible;
                            CRAErrorText2.Text = "Exceeded the maximum number of computers allowed for your subscription!";
                            CRAErrorText.Text = "";
                            UpgradeAccountBtn.Visibility = Visibility.Visible;
                            Program.g_uAccessStatus = Program.UACCESS_UPGRADE;

                            RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                        }
                        else if (Result == 4)
                        {
                            // Code 4 also falls through. g_uAccessStatus is not changed here, so
                            // the final block acts on whatever value it already had.
                            CRAErrorText.Text = "Please download an older version of RemotePC for using this account.";
                        }
                        else if (Result == 5)
                        {
                            CRAErrorText.Text = "Invalid Computer Name. Allowed special characters are '_' and '-'.";
                            RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
                            return;
                        }
                        else if (Result == 6)
                        {
                            // Logout runs on its own thread so that this handler can return to the
                            // UI at once.
                            Thread t = new Thread(HandleLogOut);
                            t.Start();
                            return;
                        }
                        else
                        {
                            CRAErrorText.Text = "Failed to configure your computer. Try again.";

                            RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : TEH : Unknown result " + Result.ToString());
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";

                    RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Exception ( " + ex.ToString() + " )");
                    return;
                }
            }
            else
            {
                Program.g_uAccessStatus = Program.UACCESS_ERROR;

                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Error");
            }

            UpdateHostStatus();

            if (Program.g_uAccessStatus == Program.UACCESS_SUCCESS)
            {
                EnableInstantAccess = false;
                m_isUAccessSetup = true;
                SetupUAccessContent = resources.ID18;
                StatusMessageText.Text = resources.ID19;
                StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                ConfigureNowGrid.Visibility = Visibility.Collapsed;

                if (notifyIcon != null)
                {
                    notifyIcon.UpdateNotifyIcon(1);
                }


                if (m_accMonitorThread != null && m_accMonitorThread.IsAlive)
                {
                    m_accMonitorThread.Abort();
                }

                if (m_credentialMonitorThread != null && m_credentialMonitorThread.IsAlive)
                {
                    m_credentialMonitorThread.Abort();
                }

                // The credential monitor runs on an STA thread, which it needs if it touches COM
                // or WPF objects. The 10 ms sleep gives it a moment to start before the UI work
                // continues.
                m_credentialMonitorThread = new Thread(MonitorAccountCredentialChanges);
                if (m_credentialMonitorThread != null)
                {
                    RPCSuiteLog.WriteLogFile(" MonitorAccountCredentialChanges Thread - Started (E).");
                    m_credentialMonitorThread.SetApartmentState(ApartmentState.STA);
                    m_credentialMonitorThread.Start();
                    Thread.Sleep(10);
                }
                try
                {
                    RPCSuiteLog.WriteLogFile("Computer enabled successfully");
                    if (notifyIcon != null)
                    {
                        notifyIcon.ShowNotifyIcon();
                        ShowHidechkBox.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ Showing tray while system configuration time. [" + ex.ToString() + "]");
                }

                // The 2-second pause comes before the full refresh, so the newly started service
                // has time to register with the server.
                Thread.Sleep(2000);
                GeneralRefreshForXaml();
            }
            else
            {
                if (Program.g_uAccessStatus == Program.UACCESS_INVALID)
                {
                    ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, "Invalid credentials, please try later.", MessageBoxButton.OK, "");
                    RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Invalid Credentials");
                    return;
                }
                else
                {
                    if (Program.g_uAccessStatus == Program.UACCESS_ERROR)
                    {
                        ViewerUnableToConnect.Text = "Unable to connect to RemotePC server. Try again.";
                        ViewerUnableToConnect.Visibility = Visibility.Visible;
                        // The timer is reused across attempts. It closes the "unable to connect"
                        // message after 7000 ms, which is 7 seconds.
                        if (timerViewerClose == null)
                        {
                            timerViewerClose = new DispatcherTimer();
                        }

                        timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
                        timerViewerClose.IsEnabled = true;
                        timerViewerClose.Tick += new EventHandler(Timer_TickViewerClose);

                        RPCSuiteLog.WriteLogFile("{0} RPCSuite : Setup Unattaneded Access : Unable to contact Server");
                        return;
                    }
                    else
                    {
                        if (Program.g_uAccessStatus == Program.UACCESS_UPGRADE)
                        {
                            RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                            return;
                        }
                    }
                }
            }
        }


        private void OldUserTextBtn_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.vendor.example/downloads/RemoteAccessHost.exe");
            Process.Start("http://www.vendor.example/downloads/RemoteAccessViewer.exe");
        }

        private void SignUpForNewAccount_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.vendor.example/rpcnew/signup");
            Close();
        }

        #endregion



        #region PrivateMethods

        /// <summary>
        /// Posts the form body and splits the reply into two outputs. sHttpWebSuccessResponse
        /// receives the raw body, or the inner "message" when status is "OK". sHttpWebErrorResponse
        /// receives the inner "error" value, or "NO INTERNET" on a non-200 reply. After a
        /// WebException both stay as the caller passed them.
        /// </summary>
        private void HttpWebResponseHandler(string sPostData, string sCGI, ref string sHttpWebErrorResponse, ref string sHttpWebSuccessResponse)
        {
            var arrToPrint = new System.Web.Script.Serialization.JavaScriptSerializer();
            arrToPrint.MaxJsonLength = Int32.MaxValue;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(sCGI);
                // The request times out after 12000 ms, which is 12 seconds, and then throws a
                // WebException with a Timeout status.
                httpWebRequest.Timeout = 12000;
                httpWebRequest.Method = "POST";
                IWebProxy proxy = httpWebRequest.Proxy;

                string userName = string.Empty, password = string.Empty;
                GetProxyCredentials(ref userName, ref password);

                RPCSuiteLog.WriteLogFile("Proxy : TryEnablingHost serverComm : UserName = " + userName);

                // Proxy credentials are applied before CheckProxy runs, so CheckProxy can override
                // them.
                proxy.Credentials = new NetworkCredential(userName, password);
                httpWebRequest.Proxy = proxy;

                ServerCommunicator serCom = new ServerCommunicator();
                // Setting the Proxy details -- to avoid 407 Proxy
                serCom.CheckProxy(ref httpWebRequest);


                // The body is encoded as ASCII, so any non-ASCII character in the encrypted
                // payload would turn into '?'. ContentLength must equal the number of bytes
                // written.
                byte[] byte1 = Encoding.ASCII.GetBytes(sPostData);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = byte1.Length;
                httpWebRequest.UserAgent = serCom.AGENT + App.Version;
                Stream stream = httpWebRequest.GetRequestStream();
                stream.Write(byte1, 0, byte1.Length);
                stream.Close();
                HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();


                // Any status other than 200 counts as "NO INTERNET", so the caller returns quietly
                // and relies on the error text set here.
                if (webResponse == null || webResponse.StatusCode != HttpStatusCode.OK)
                {
                    RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler : NO INTERNET");
                    sHttpWebErrorResponse = "NO INTERNET";
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";
                    return;
                }

                StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());

                sHttpWebSuccessResponse = streamReader.ReadToEnd();
                var objAuth2fa123 = arrToPrint.DeserializeObject(sHttpWebSuccessResponse) as ICollection;

                object objAuth2faStatus = new object();
                string sAuth2faStatus = string.Empty;

                if (((Dictionary<string, object>)objAuth2fa123).TryGetValue("status", out objAuth2faStatus))
                {
                    sAuth2faStatus = objAuth2faStatus.ToString();
                }

                // The reply is nested. The outer object holds status and message, and message is
                // itself a JSON string that carries the "error" code. That is why it is
                // deserialized a second time.
                if (sAuth2faStatus == "OK")
                {
                    if (((Dictionary<string, object>)objAuth2fa123).TryGetValue("message", out objAuth2faStatus))
                    {
                        sHttpWebSuccessResponse = objAuth2faStatus.ToString();
                    }

                    if (!string.IsNullOrEmpty(sHttpWebSuccessResponse))
                    {

                        objAuth2fa123 = arrToPrint.DeserializeObject(sHttpWebSuccessResponse) as ICollection;
                        if (((Dictionary<string, object>)objAuth2fa123).TryGetValue("error", out objAuth2faStatus))
                            sHttpWebErrorResponse = objAuth2faStatus.ToString();
                    }

                }

            }
            catch (WebException webEx)
            {
                try
                {
                    // webEx.Response is null when no reply arrived, for example on a timeout or a
                    // DNS failure. The NullReferenceException that follows is caught by the outer
                    // catch and only logged.
                    using (var stream = webEx.Response.GetResponseStream())
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        string errCode = string.Empty;
                        string errorMsg = string.Empty;
                        try
                        {
                            var v = reader.ReadToEnd();
                            var v2 = arrToPrint.DeserializeObject(v) as ICollection;
                            object objErrStatus = new object();
                            if (((Dictionary<string, object>)v2).TryGetValue("status", out objErrStatus))
                            {
                                errCode = objErrStatus.ToString();
                                var authErrResp = arrToPrint.Deserialize<RootObject>(v);
                                // Only the first error description is logged. An empty errors list
                                // leaves errorMsg null.
                                errorMsg = authErrResp.errors.FirstOrDefault() != null ? authErrResp.errors.FirstOrDefault().description : null;
                            }
                        }
                        catch (Exception ex1)
                        {
                            RPCSuiteLog.WriteLogFile("2FA : Exception at WebException(Suite) " + ex1);
                        }

                        switch (errCode)
                        {
                            case "FORBIDDEN":
                                RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler Suite : " + errorMsg);
                                break;

                            case "BAD_REQUEST":
                                RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler Suite : " + errorMsg);
                                break;

                            default:
                                RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler Suite : Unknown");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("2FA : Exception RPCSuite HttpWebResponseHandler : " + ex);
                }
            }
        }

        #region Static Methods

        /// <summary>
        /// Invoking an empty delegate at ApplicationIdle blocks until the dispatcher has handled
        /// all work of higher priority, including layout and render. This lets a visibility change
        /// show up before a long synchronous call.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new NoArgDelegate(delegate
            {
            }));
        }

        /// <summary>
        /// Same as Refresh, but at Normal priority, so it waits only for queued work at Normal
        /// priority or above and may return before rendering.
        /// </summary>
        public static void RefreshControl(DependencyObject obj)
        {
            obj.Dispatcher.Invoke(DispatcherPriority.Normal, new NoArgDelegate(delegate
            {
            }));
        }
        #endregion
        #endregion


        #region EventMethods

        private void EnableEntepriseRemoteAccess_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region UpdatedCode07-08-2019
                var _currentHostName = EnterPrisehostHostDesc.Text;
                try
                {
                    // A name match ignores case and surrounding spaces. A name that is already
                    // used is still allowed when the entry with that name carries this machine's
                    // ID, which is the case when this computer is re-enabled under its own name.
                    if (!string.IsNullOrEmpty(_currentHostName) && OriginalObsColGrpHostListData.ToList().Any(x => x != null && x.Children.ToList().Any(y => y != null && y?.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower())))
                    {
                        var _macID = ini.Read("ID", "General Settings").Trim();
                        if (!OriginalObsColGrpHostListData.Any(x => x != null && x.Children.ToList().Any(y => y != null && y?.MachineID?.Trim()?.ToLower() == _macID?.ToLower() && y.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower())))
                        {
                            EnterPrisehostHostDesc.Focus();
                            EntConfigErrorMessage.Visibility = Visibility.Visible;
                            this.EntConfigErrorMessage.Text = "Computer name already exists";
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile(string.Format("Error in {0},Error : {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex?.Message));
                }

                // The disabled button is shown and flushed to the screen before the slow checks
                // and the server calls. Every exit path after this point must restore EnableNow.
                EnableNowDisableButton.Visibility = Visibility.Visible;
                EnableNow.Visibility = Visibility.Collapsed;
                Refresh(EnableNow);
                Refresh(EnableNowDisableButton);

                EntConfigErrorMessage.Visibility = Visibility.Collapsed;
                if (string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
                {
                    EnterPrisehostHostDesc.Focus();
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    this.EntConfigErrorMessage.Text = "Computer name cannot be blank";
                    return;
                }
                // Length is checked on the raw text first, and on the trimmed text after the
                // character check. So "  a  " passes both, while text made only of spaces fails
                // the second check if the character check lets spaces through.
                if (EnterPrisehostHostDesc.Text.Length < 1 || EnterPrisehostHostDesc.Text.Length > 50)
                {
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    this.EntConfigErrorMessage.Text = "Computer name should be between 1-50 characters";
                    return;
                }
                if (!isAlphaNumericSpaceOrUnderscore(EnterPrisehostHostDesc.Text))
                {
                    EnterPrisehostHostDesc.Focus();
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    EntConfigErrorMessage.Text = "Computer Name Can Only Contain 'a-z', 'A-Z', '0-9',  _, ' and -. ";
                    return;
                }
                // The trimmed text is written back so that the user sees what would be submitted.
                if (EnterPrisehostHostDesc.Text.Trim().Length < 1 || EnterPrisehostHostDesc.Text.Trim().Length > 50)
                {
                    EnterPrisehostHostDesc.Focus();
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    this.EntConfigErrorMessage.Text = "Computer name should be between 1-50 characters";
                    EnterPrisehostHostDesc.Text = EnterPrisehostHostDesc.Text.Trim();
                    return;
                }
                SelectedGroupInfo = SelectedGrop.team_id;
                #endregion


                KeyDescription.Visibility = Visibility.Collapsed;

                string L_Username = ini.Read("Username", "DesktopIconClick");
                string hostkeydata = string.Empty;

                string desc = string.Empty;
                if (!string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
                {
                    desc = EnterPrisehostHostDesc.Text;
                }
                else
                {
                    desc = ini.Read("Host Description", "RegSettings");
                }

                ini.Write("group_info", SelectedGroupInfo, L_Username);

                // If the box and the stored description are both blank, the Windows machine name
                // is used as the fallback.
                if (string.IsNullOrEmpty(desc.Trim()))
                {
                    desc = System.Environment.MachineName;
                }

                EnterPrisehostHostDesc.Text = desc;
                hostkeydata = ini.Read(L_Username.Trim(), "AT");

                string lastUser = ini.Read("Username", "RegSettings");
                string oldHostKey = string.Empty;
                string IsDefaultKey = ini.Read("IsDefaultkey", "RegSettings");

                bool IsSameUser = true;
                if (lastUser != string.Empty && lastUser != "")
                {
                    if (L_Username.ToLower() != lastUser.ToLower())
                        IsSameUser = false;
                }
                else
                    RPCSuiteLog.WriteLogFile("SameUser");


                // The key is reset to the first 4 characters of the token, or of HostPT, when the
                // stored key is not the user's own (IsDefaultkey is not "0") or another account
                // was used last. A value shorter than 4 characters makes Substring throw, and the
                // outer catch handles that.
                if (IsDefaultKey != "0" || IsSameUser == false)
                {
                    if (!string.IsNullOrEmpty(hostkeydata.Trim()))
                    {
                        hostkeydata = hostkeydata.Substring(0, 4);
                    }
                    else
                    {
                        hostkeydata = ini.Read("HostPT", L_Username.Trim());
                        if (!string.IsNullOrEmpty(hostkeydata.Trim()))
                        {
                            hostkeydata = hostkeydata.Substring(0, 4);
                        }
                    }
                }
                else
                {
                    // The same user keeps their custom key, which is decrypted from the stored
                    // access password.
                    hostkeydata = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));
                }

                // Both password boxes are filled so that the confirm check downstream always
                // matches.
                hostHostKeyConfirm.Password = hostHostKey.Password = hostkeydata;
                // The group change is queued in the ini as JSON for broadcast. team_id is inserted
                // unescaped.
                string msgdata = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"group_info\":\"" + SelectedGroupInfo.Trim() + "\"}}";
                ini.Write(L_Username, msgdata, "GroupInfo Broadcast");

                RPCSuiteLog.WriteLogFile("Application EntConfigure start");
                AutoEnableRemoteAccess();
                RPCSuiteLog.WriteLogFile("Application EntConfigure end");

                // The argument is false so that the region info is read again for VPC, and so that
                // unattended access can still be updated through GPOs.
                UpdateAllowWindowsLogin(false); //False because we need to get the computer region info in case of VPC and Unattended access can also be updated with GPOs
                GroupHostListView.Items.Refresh();
                EnableNowDisableButton.Visibility = Visibility.Collapsed;
                EnableNow.Visibility = Visibility.Visible;

                Refresh(EnableNow);
                Refresh(EnableNowDisableButton);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Configure unattend access [" + ex.ToString() + "]");
                EnableNowDisableButton.Visibility = Visibility.Collapsed;
                EnableNow.Visibility = Visibility.Visible;

                Refresh(EnableNow);
                Refresh(EnableNowDisableButton);
            }
        }

        private void enableRemoteAccess_Click(object sender, RoutedEventArgs e)
        {

            KeyDescription.Visibility = Visibility.Collapsed;

            RPCSuiteLog.WriteLogFile("Application Soho/Team Configure start");
            EnableRemoteAccess();
            RPCSuiteLog.WriteLogFile("Application Soho/Team Configure end");

        }





        /// <summary>
        /// IgnoreAutoRefresh keeps a background refresh from rebuilding the screen during the call.
        /// It is reset after the finally block, so it stays true if the finally block itself
        /// throws.
        /// </summary>
        private void EnableRemoteAccess()
        {
            IgnoreAutoRefresh = true;
            Mouse.OverrideCursor = Cursors.Wait;

            CRAErrorText.Text = "";
            CRAErrorText2.Text = "";
            UpgradeAccountBtn.Visibility = Visibility.Collapsed;

            try
            {
                if (ValidateUserCredentials())
                {
                    RPCSuiteLog.WriteLogFile("RPCSuite : enableRemoteAccess entered...");

                    TryEnablingHost();
                }
            }
            catch (Exception ex)
            {
                CRAErrorText.Text = "Unable to connect to RemotePC server. Try again.";
                RPCSuiteLog.WriteLogFile("Exception (ERA) while enabling host " + ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            IgnoreAutoRefresh = false;
        }

        /// <summary>
        /// Does nothing unless the user is a super admin. Inside, the role check is therefore
        /// always true, and the AutoValidateUserCredentials branch is never reached.
        /// </summary>
        private void AutoEnableRemoteAccess()
        {
            if (App.IsSuperAdmin)
            {
                IgnoreAutoRefresh = true;

                CRAErrorText.Text = "";
                CRAErrorText2.Text = "";
                UpgradeAccountBtn.Visibility = Visibility.Collapsed;
                Mouse.OverrideCursor = Cursors.Wait;
                string errMsg = string.Empty;
                bool CheckTheat = false;

                try
                {
                    if (App.IsSuperAdmin || App.IsSubAdmin || App.IsSubUser)
                    {
                        // An empty name sets CheckTheat but shows no message, because the else-if
                        // chain skips the branch that would display it.
                        if (string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
                        {
                            errMsg = "Computer name cannot be blank";
                            CheckTheat = true;
                        }
                        else if (!TryAutoEnablingHost(ref CheckTheat))
                        {
                            if (CheckTheat)
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                EnterPrisehostHostDesc.Focus();
                                EntConfigErrorMessage.Visibility = Visibility.Visible;
                                this.EntConfigErrorMessage.Text = "Computer name already exists";
                                return;
                            }
                        }
                        else
                        {
                            try
                            {
                                RPCSuiteLog.WriteLogFile("Computer enabled successfully");
                                if (notifyIcon != null)
                                {
                                    notifyIcon.ShowNotifyIcon();
                                    ShowHidechkBox.IsEnabled = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ Showing tray while system configuration time. [" + ex.ToString() + "]");
                            }
                        }
                    }
                    else
                    {
                        if (AutoValidateUserCredentials(ref CheckTheat, ref errMsg))
                        {
                            RPCSuiteLog.WriteLogFile("RPCSuite : enableRemoteAccess entered...");
                            CheckTheat = false;
                            if (!TryAutoEnablingHost(ref CheckTheat))
                            {
                                if (CheckTheat)
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;

                                    Mouse.OverrideCursor = Cursors.Arrow;
                                    EnterPrisehostHostDesc.Focus();
                                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                                    this.EntConfigErrorMessage.Text = "Computer name already exists";

                                    return;
                                }
                                else
                                {
                                    try
                                    {
                                        RPCSuiteLog.WriteLogFile("Computer enabled successfully");
                                        if (notifyIcon != null)
                                        {
                                            notifyIcon.ShowNotifyIcon();
                                            ShowHidechkBox.IsEnabled = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception 1 @ Showing tray while system configuration time. [" + ex.ToString() + "]");
                                    }
                                }
                            }
                        }
                        else
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            EnterPrisehostHostDesc.Focus();
                            EntConfigErrorMessage.Visibility = Visibility.Visible;
                            this.EntConfigErrorMessage.Text = "Computer name already exists";
                            return;
                        }

                    }
                }
                catch (Exception ex)
                {
                    CRAErrorText.Text = "Unable to connect to RemotePC server. Try again.";
                    RPCSuiteLog.WriteLogFile("Exception (ERA) while enabling host " + ex.Message);
                }
                finally
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
                IgnoreAutoRefresh = false;
            }
        }

        private void StartChat(object sender, EventArgs args)
        {
            // The named global event is auto-reset and initially unsignaled. Setting it wakes
            // exactly one waiter in another process, which opens the chat. The handle is closed
            // even when creation returned zero.
            IntPtr hRPCChatEvent = CreateEvent(_Attributes, false, false, "Global\\RPCChatOpenFromHost");

            if (hRPCChatEvent != IntPtr.Zero)
                SetEvent(hRPCChatEvent);

            CloseHandle(hRPCChatEvent);
        }

        private string RenameThisComputer(string oldName, ref string message)
        {
            string RenameMessage = string.Empty;

            // A new rename is started only when no rename window is open. Otherwise the existing
            // window is restored and brought to the front, and an empty string is returned.
            if (RenameComputer == null)
            {
                string cur_HostName = oldName;
                string _repeatmessage = string.Empty;

                string copyOfRenameMessage = string.Empty;
                Window ownerWindow = null;

                try
                {
                    RenameMessage = ChangeComputerName(ownerWindow, cur_HostName, "", ref _repeatmessage);
                }
                catch (Exception)
                {
                    // On any exception the rename is tried once more with a null owner. A second
                    // failure goes to the caller.
                    RenameMessage = ChangeComputerName(null, cur_HostName, "", ref _repeatmessage);
                }
                message = _repeatmessage;
                if (!string.IsNullOrEmpty(RenameMessage.Trim()))
                {
                    // "failed" is reported to the user and turned into an empty string, so callers
                    // see the same result as for no change.
                    if (RenameMessage == "failed")
                    {

                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, "Unable to Rename, please try later", MessageBoxButton.OK, "");

                        return string.Empty;
                    }
                }
                RenameComputer = null;
                return RenameMessage;
            }
            else
            {
                RenameComputer.Visibility = Visibility.Visible;
                if (RenameComputer.WindowState == WindowState.Minimized)
                {
                    RenameComputer.WindowState = WindowState.Normal;
                }

                if (RenameComputer.IsVisible)
                    RenameComputer.Activate();
                else
                    RenameComputer.Show();

                return RenameMessage;
            }

        }
        #endregion
    }
}
