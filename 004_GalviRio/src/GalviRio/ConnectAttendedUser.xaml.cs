/*
 * Drives an attended connection. The user types a numeric session code, the code is checked
 * against a web endpoint, and the returned broker details are saved to the INI configuration. Host
 * details are then obtained through the main window and a viewer process is launched with a
 * Base64-encoded command line. The Connect click runs its checks on the UI thread, then starts
 * StartAttendedAccessConnection on a worker thread kept in the main window's thread list. The
 * worker calls ValidateSessionID, then ParseValidatedSessionIDResponse, then
 * ConnectToAttendedHost. Every failure, the cancel button and the viewer's status messages end in
 * UpdateConnectionFailedStatus, which restores the controls on the dispatcher. State is shared
 * through the SessionID field, the in-progress flag, INI sections keyed by session code or host
 * machine id, and the main window's hostDetails, session list and socket tracker.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Threading;
using Forms = System.Windows.Forms;
using System.ServiceProcess;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for ConnectAttendedUser.xaml
    /// </summary>
    public partial class ConnectAttendedUser : UserControl, IDisposable
    {
        #region Variable Declaration
        /// <summary>
        /// Holds the entered code with dashes removed and is set only in btnConnect_Click. The
        /// worker methods read it as the INI section name, the socket tracker key, the username in
        /// request bodies and URLs, and the source of several command line fields.
        /// UpdateControlsStatus disables the text box for the length of an attempt, so the field
        /// cannot be edited mid-attempt through the UI.
        /// </summary>
        string SessionID = string.Empty;
        /// <summary>
        /// UpdateControlsStatus sets this to true when an attempt starts.
        /// UpdateConnectionFailedStatus and the Authenticated viewer message set it back to false.
        /// HandleInternetStatusChanged reads it to decide whether a network change should cancel
        /// the attempt.
        /// </summary>
        public bool IsAttendedConnectionInProgress;
        #endregion

        #region Constructor

        public ConnectAttendedUser()
        {
            // ProcessRenderMode is a static, process-wide WPF setting, so this switches rendering
            // to software for every window in the process, not just this control. It is set before
            // InitializeComponent builds the visual tree.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();

            // Change the attended access link based on the environment
            string attendedBaseUrl = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Attended);
            // Swaps the fixed host name stored in the XAML link text for the base URL configured
            // for the current environment. If the XAML text does not contain that exact host name,
            // Replace leaves the text unchanged.
            string linkText = AttendedLink.Text;
            linkText = linkText.Replace("attended.vendor.example", attendedBaseUrl);
            AttendedLink.Text = linkText;
        }
        #endregion

        #region Events Section
        private void ucConnectAttendedUser_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret in the session code box as soon as the control is shown, so the user
            // can type right away.
            txtSessionId.Focus();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Leaves this screen by asking the main window to show no user control. The same call
            // is used by btnCancel_Click.
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // txtSessionId_TextChanged shows the disabled button whenever the box is empty or
                // the digit count is neither 9 nor 12. This check therefore stops a click whenever
                // the entered code has an unusable length.
                if (btnDisableConnect.Visibility == Visibility.Visible)
                {
                    Log.WriteLogFile("Already one connection in progress for connet, so ignoring this");
                    return;
                }
                // Dashes are dropped before the code is used anywhere, so "123-456-789" and
                // "123456789" lead to the same SessionID, INI section and tracker key.
                SessionID = txtSessionId.Text.Replace("-", "");
                Log.WriteLogFile("Going to connect [" + SessionID + "]");

                #region Network Check

                // A false result stops the attempt before any control, cursor or thread state has
                // been changed.
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                #endregion

                #region Upgrade User Account  

                // A true result ends the click here, before the viewer process check and before
                // any UI change.
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                    return;
                #endregion

                #region  Check CoreViewer.exe Is Already Running Or Not
                // CheckCoreViewerAlreadyRunningorNot shows the "already running" message itself
                // through UpdateConnectionFailedStatus, so this branch only logs and returns.
                if (CheckCoreViewerAlreadyRunningorNot())
                {
                    Log.WriteLogFile("With this session id already session in progress [" + SessionID + "]");
                    return;
                }
                #endregion

                //Provide the user feedback
                ExtensionMethodsHelper.WaitCursor(this);
                // The connection starts only when the "VPN" setting under "General Settings" is
                // anything other than "1", including empty. When it is "1", only a log entry is
                // written.
                if (ConfigurationIniFile.GetInstance.Read("VPN", "General Settings") != "1")
                {
                    // Runs on the UI thread before the worker starts. It hides the buttons,
                    // disables the box and raises the in-progress flag, so a network change during
                    // the attempt can cancel it.
                    UpdateControlsStatus();

                    // LaunchAttendedClassicCoreViewer adds to this list without creating it, so it
                    // is created here before the worker runs.
                    if (RemotePCMainUI.GetInstance.AttendedSessionIDList == null)
                        RemotePCMainUI.GetInstance.AttendedSessionIDList = new List<AttendedSessionInfo>();

                    // The worker's thread reference is stored in the shared AttendedAccessThread
                    // slot. Cancel, failure and authentication paths can then stop it through
                    // ThreadFunctions.AbortThread.
                    ThreadFunctions.CreateThread(new Action(StartAttendedAccessConnection), ref RemotePCMainUI.GetInstance.objListOfThreads.AttendedAccessThread);
                }
                else
                    Log.WriteLogFile("VPN network enabled here");

                // Marks the routed click as handled, so parent elements do not also process it.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // WaitCursor may already have been applied when the exception happened, so the
                // cursor is cleared before logging.
                ExtensionMethodsHelper.ClearCursor(this);
                Log.WriteLogFile("Exception @ ConnectAttendedUser- btnConnect_Click: " + ex.ToString());
            }
        }

        private void lnkInviteUsers_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The invite dialog is owned by the main window, so it opens over that window
                // rather than as a free-standing one.
                InviteUser objUser = new InviteUser()
                {
                    Owner = RemotePCMainUI.GetInstance
                };

                ExtensionMethodsHelper.ShowDialogExtention(objUser);
            }
            catch (Exception ex)
            {
                // Sets the main window back to full opacity when showing the dialog throws.
                RemotePCMainUI.GetInstance.Opacity = 1;
                Log.WriteLogFile("Exception @ lnkInviteUsers_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Accepts, only numbeic value from 0 -9 
        /// Rejects, value like 1*7
        /// 
        /// Enables connect only for 9 or 12 digits
        /// </summary>
        private void txtSessionId_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Builds the code without dashes or surrounding whitespace; this normalized form
                // decides both validity and button state.
                string normalized = txtSessionId.Text.Replace("-", "").Trim();

                if (!string.IsNullOrWhiteSpace(normalized))
                {
                    // Any character outside 0-9 clears the whole box, not only the bad character.
                    // Pasting "12a4", for example, leaves it empty. Assigning Text raises this
                    // handler again with empty text, which falls through to the bottom and
                    // disables Connect.
                    if (IsNotNumeric(normalized))
                    {
                        //Remove invalid characters
                        txtSessionId.Text = "";
                        return;
                    }
                    else
                    {
                        // Runs only when the box held dashes or outer spaces. The text is
                        // rewritten without them, and the caret is kept next to the same digit.
                        if (txtSessionId.Text != normalized)
                        {
                            // Save the original caret position
                            int originalCaret = txtSessionId.CaretIndex;

                            // Count dashes before caret in current text
                            string beforeCaret = txtSessionId.Text.Substring(0, originalCaret);
                            // Worked example: with "123-456" and the caret at 5 (after the 4),
                            // beforeCaret is "123-4", which holds one dash. newCaret is then 4,
                            // which in "123456" is again just after the 4. The Math.Min and
                            // Math.Max clamp keeps the index inside the shorter text.
                            int dashesBefore = beforeCaret.Length - beforeCaret.Replace("-", "").Length;

                            // Adjust caret accordingly
                            int newCaret = Math.Max(0, Math.Min(originalCaret - dashesBefore, normalized.Length));

                            // Setting Text re-enters this handler. On that pass Text already
                            // equals normalized, so this block is skipped and the recursion stops
                            // after one extra call.
                            txtSessionId.Text = normalized;
                            txtSessionId.CaretIndex = newCaret;
                        }

                        txtErrorText.Visibility = Visibility.Collapsed;

                        // Only 9-digit and 12-digit codes enable Connect. A 10-digit entry, for
                        // example, keeps the disabled button visible, which btnConnect_Click also
                        // checks.
                        if (normalized.Length == 9 || normalized.Length == 12)
                        {
                            btnConnect.Visibility = Visibility.Visible;
                            btnDisableConnect.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            btnConnect.Visibility = Visibility.Collapsed;
                            btnDisableConnect.Visibility = Visibility.Visible;
                        }

                        return;
                    }
                }

                //If the field is empty, disable connect.
                btnConnect.Visibility = Visibility.Collapsed;
                btnDisableConnect.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ sessionid text changed [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// User is prevented from type any alphabet in the 
        /// txtsessionId textbox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtSessionId_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Runs before the typed text reaches the box. Setting Handled to true cancels the
            // insertion, so only digits and dashes get in.
            try
            {
                // Remove dashes before validating numeric input
                string inputText = e.Text.Replace("-", "");

                // Prevent alphabets from being entered
                e.Handled = IsNotNumeric(inputText);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ sessionid preview text changed [" + ex.ToString() + "]");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Same action as btnBack_Click: the main window is told to show no user control.
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
        }

        private void btnCancelConnection_Click(object sender, RoutedEventArgs e)
        {
            // Runs in this order: the worker is aborted, then viewer processes recorded for the
            // current SessionID are killed, then the end-session message is sent over the tracked
            // socket and the service event is set. Last, the controls are reset with an empty
            // status, so no error text is shown for a user cancel.
            try
            {
                ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.AttendedAccessThread);
                KillInstantCoreViewer();
                BroadCastInstantConnectionCloseMsg();
                UpdateConnectionFailedStatus("");
            }
            catch (Exception ec)
            {
                Log.WriteLogFile("E @ CC_C [" + ec.ToString() + "]");
            }
        }

        /// <summary>
        /// Internet connectivity status changed.
        /// Cancels the attended connection in progress when
        /// the network diagnostics call for the network banner
        /// </summary>
        /// <param name="info">current network diagnostics</param>
        public void HandleInternetStatusChanged(NetworkDiagnostics info)
        {
            // Network changes are ignored unless an attempt started by UpdateControlsStatus is
            // still running.
            if (!IsAttendedConnectionInProgress)
                return;

            // Only diagnostics that call for the network banner cancel the attempt; smaller
            // changes leave it running.
            if (!info.ShouldShowNetworkBanner())
                return;

            // The cancel is posted to the dispatcher because it touches controls. The flag is
            // checked again when the callback runs, because a failure or an Authenticated message
            // may have ended the attempt in the meantime.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                /* Check state when the dispatcher actually runs this */
                if (IsAttendedConnectionInProgress)
                    btnCancelConnection_Click(this, new RoutedEventArgs());
            }));
        }
        #endregion

        #region Connection Helper Methods

        /// <summary>
        /// Updates all the Control required for connection progress
        /// </summary>
        private void UpdateControlsStatus()
        {
            // Puts the form into its in-progress state: status text set, progress grid shown,
            // button section hidden and input disabled. This keeps a second connect click or an
            // edit from happening while the worker runs.
            try
            {
                txtStatus.Text = GalviRio.Properties.strings.String_ConnectingInProgress;
                grdConnectionProgress.Visibility = Visibility.Visible;
                grdButtonSection.Visibility = Visibility.Collapsed;
                txtSessionId.IsEnabled = false;
                txtErrorText.Visibility = Visibility.Collapsed;
                IsAttendedConnectionInProgress = true;

                Log.WriteLogFile("Updated Attended window Control status");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Attended Update Control status: [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Starts the instant connection to remote host
        /// </summary>
        private void StartAttendedAccessConnection()
        {
            // Runs on the worker thread started by btnConnect_Click. Any exception that reaches
            // the catch below reports the host-details failure message.
            try
            {
                Log.WriteLogFile("Started AttendedAccess Connection.");

                string webExceptionResponse = string.Empty;

                // An empty response means the request failed. Only the server's "Enter a valid
                // session code" reply is shown to the user as is; any other failure is reported
                // with the general connection failed message.
                string response = ValidateSessionID(ref webExceptionResponse);

                // On a parsed success, session recording is handled first. The main window is then
                // asked to create the attended socket for this code, and ConnectToAttendedHost
                // runs only if that leaves hostDetails set. A failed parse has already reported
                // its own message.
                if (!string.IsNullOrWhiteSpace(response))
                {
                    if (ParseValidatedSessionIDResponse(response) == true)
                    {
                        RemotePCMainUI.GetInstance.AutoSessionRecording();

                        RemotePCMainUI.GetInstance.CreateAttendedWebSocket(SessionID, false);

                        if (RemotePCMainUI.GetInstance.hostDetails != null)
                        {
                            ConnectToAttendedHost();
                        }
                    }
                }
                else if (webExceptionResponse.ContainsWithIgnoreCase("Enter a valid session code", StringComparison.OrdinalIgnoreCase))
                {
                    UpdateConnectionFailedStatus(webExceptionResponse);
                }
                else
                {
                    UpdateConnectionFailedStatus(string.Format(GalviRio.Properties.strings.String_InstantConnectionFailed, ProductInfo.Name));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ StartAttendedAccessConnection " + ex.ToString());
                // Any exception not handled deeper in the chain ends here and shows the
                // host-details failure message.
                UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
            }
        }

        /// <summary>
        /// Sends HTTP/HTTPS request for the entered SessionID
        /// </summary>
        private string ValidateSessionID(ref string webExecptionResponse)
        {
            // Posts a form-encoded body with four fields, each URL-encoded: the session code, this
            // machine's ID, the custom OS name and the product version from "General Settings". It
            // returns the response body, and hands back the web exception text through the ref
            // parameter for the caller's message choice.
            string response = string.Empty;

            string AccssTokenURL = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AttendedAccess);
            string versionToReport = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            string ID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string os = CommonMethods.GetInstance.GetCustomOSName();
            string accessString = ("host_client_id=" + HttpUtility.UrlEncode(SessionID) + "&id=" + HttpUtility.UrlEncode(ID) + "&os=" + HttpUtility.UrlEncode(os) + "&version=" + HttpUtility.UrlEncode(versionToReport));

            try
            {
                using (var webApi = new WEBAPI(30000))
                {
                    // Three results come back: the success flag, which is used only for logging;
                    // the response body, which becomes the return value; and the web exception
                    // text, which is copied to the ref parameter.
                    var apiResponse = webApi.ExecutePostURL(AccssTokenURL, accessString, false, RemotePCMainUI.SubscribeBy.AttendedAccess);
                    bool status = apiResponse.IsSuccess;
                    response = apiResponse.response;
                    webExecptionResponse = apiResponse.WebExceptionResponse;
                    if (status)
                        Log.WriteLogFile("Validate SessionID result received");
                    else
                        Log.WriteLogFile("Validate SessionID exception result - [" + webExecptionResponse + "]");
                }
            }
            catch (Exception exc) when (!ExtensionClass.IsThreadAborted(exc))
            {
                Log.WriteLogFile(" Ex @ Validate SessionID [" + exc.ToString() + "]");
                UpdateConnectionFailedStatus(string.Format(GalviRio.Properties.strings.String_InstantConnectionFailed, ProductInfo.Name));
            }

            return response;
        }

        /// <summary>
        /// Parses the session validation response and stores
        /// the broker details for the session
        /// </summary>
        private bool ParseValidatedSessionIDResponse(string response)
        {
            // Returns true only after the broker details are stored. Every other outcome reports
            // the host-details failure message itself, so callers do not need to.
            bool isUpdated = false;
            try
            {
                Log.WriteLogFile("Parsing ValidatedSessionIDResponse.");
                AttendedAccessAPIResponse responseObject = JsonConvert.DeserializeObject<AttendedAccessAPIResponse>(response);

                // The response counts as valid only when it deserializes to an object with status
                // "OK" and code 200. Any other status or code goes to the else branch.
                if (responseObject != null && responseObject.status == "OK" && responseObject.code == 200)
                {
                    // Each field is trimmed before storing. A missing field makes Trim throw,
                    // which the catch below turns into the host-details failure message.
                    string accossTocken = responseObject.message.access_token.Trim();
                    string borkerServer = responseObject.message.broker_server.Trim();
                    string host_desc = responseObject.message.host_desc.Trim();

                    // Broker, token and host description are stored under the section named by the
                    // session code, where PrepareCommandLine and CreateAttendedWebSocket_1 read
                    // them back. The last write records the code as both key and value in the "AT"
                    // section.
                    ConfigurationIniFile.GetInstance.Write("AttendedBroker", borkerServer, SessionID);
                    ConfigurationIniFile.GetInstance.Write("Access_token", accossTocken, SessionID);
                    ConfigurationIniFile.GetInstance.Write("Script_hostdesc", host_desc, SessionID);
                    ConfigurationIniFile.GetInstance.Write(SessionID, SessionID, "AT");

                    isUpdated = true;
                }
                else
                {
                    Log.WriteLogFile("Ex @ Parsing ValidatedSessionIDResponse json object is null");
                    UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                }
            }
            catch (Exception ex) when (!ExtensionClass.IsThreadAborted(ex))
            {
                Log.WriteLogFile("Ex @ ParseValidatedSessionIDResponse -Unable to get Attended Access Host Details " + ex.ToString());
                UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
            }

            return isUpdated;
        }

        /// <summary>
        /// Preapare web socket, which is used to receive hosts details from broker.
        /// </summary>
        public WebSocketClient CreateAttendedWebSocket_1()
        {
            // Builds the broker socket URL from the broker server, the session code as username,
            // the stored token, and this machine's ID with "_A" appended. It then loops: connect,
            // read messages until a host entry whose host_name equals the session code arrives,
            // and store that socket in AttendedWebsocketTracker under the code.
            Log.WriteLogFile("Create Attended WebSocket Started.");
            string UserName = SessionID;
            string AccessToken = ConfigurationIniFile.GetInstance.Read("Access_token", SessionID);
            string attndbroker = ConfigurationIniFile.GetInstance.Read("AttendedBroker", SessionID);
            // The broker is taken from the session's own INI section first. If that is empty, "WB"
            // under "Broker" is used, and if that is also empty, a fixed host name is used.
            if (string.IsNullOrEmpty(attndbroker))
            {
                attndbroker = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
                if (string.IsNullOrEmpty(attndbroker))
                {
                    attndbroker = "broker1.vendor.example";
                }
            }
            string Url = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_A",
            attndbroker, UserName, AccessToken, ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim());

            string proxyUrl = string.Empty;
            string proxyUsername = string.Empty;
            string proxyPassword = string.Empty;
            // Proxy URL and credentials are passed only when a local proxy is configured.
            // Otherwise empty strings are passed.
            if (CommonMethods.GetInstance.IsLocalProxyConfigured())
            {
                proxyUrl = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                proxyUsername = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                proxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                Log.WriteLogFile("Attended : Local Proxy enabled");
            }

            int retryCount = 0;
            int retryCount_Error = 0;
            bool isInvalidtokenRetryDone = false;
            WebSocketClient objWebSocket = null;
            while (true)
            {
                // Before every connection attempt, any socket already tracked for this code is
                // closed (if still connected) and removed. This keeps at most one tracker entry
                // per code.
                if (RemotePCMainUI.GetInstance.AttendedWebsocketTracker.ContainsKey((SessionID)))
                {
                    WebSocketClient oldWebClient = RemotePCMainUI.GetInstance.AttendedWebsocketTracker[SessionID];
                    if (oldWebClient != null)
                    {
                        if (oldWebClient.isConnected == true)
                        {
                            oldWebClient.CloseConnection();
                        }
                    }
                    RemotePCMainUI.GetInstance.AttendedWebsocketTracker.Remove(SessionID);
                }

                // Adds TLS 1.2 to the process-wide ServicePointManager protocols with OR, keeping
                // the protocols already enabled.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                objWebSocket = new WebSocketClient(Url, proxyUrl, proxyUsername, proxyPassword, false);
                // retryCount is never reset inside this method, so the limit covers the whole
                // call. Each of the first 20 failed connects waits 500 ms and tries again. The
                // 21st failure reports the host-details failure and returns the unconnected socket
                // object.
                if (!objWebSocket.isConnected)
                {
                    retryCount++;

                    if (retryCount < 21)
                    {
                        Thread.Sleep(500); //half a second
                        Log.WriteLogFile("WebSocketClient Creation For AttendedAccess Failed retryCount " + retryCount);
                        continue;
                    }
                    else
                    {
                        Log.WriteLogFile("Attended WebSocketClient connection not succeded after 20 retries");
                        UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                        return objWebSocket;
                    }
                }

                Log.WriteLogFile("WebSocket for AttendedAccess created success.");

                bool isHostFound = false;
                while (!isHostFound)
                {
                    string SessionIDResponse = objWebSocket.RecieveDataAsString();

                    Log.WriteLogFile("WebsocketBroker AttendedAccess response [" + SessionIDResponse + "]");

                    // A null read is treated as no message yet, and the same socket is read again.
                    if (SessionIDResponse == null)
                        continue;

                    // A closed connection drops the socket and returns to the outer loop after one
                    // second. That loop clears the tracker entry and reconnects.
                    if (SessionIDResponse == "ConnectionClosed")
                    {
                        Log.WriteLogFile("Attended Connection closed...");
                        objWebSocket = null;
                        Thread.Sleep(1000);
                        break;
                    }

                    // A ping failure closes the socket and waits ten seconds before the outer loop
                    // reconnects.
                    if (SessionIDResponse == "Ping Failed...")
                    {
                        Log.WriteLogFile("Attended Connection Ping Failed...");
                        objWebSocket.CloseConnection();
                        objWebSocket = null;
                        Thread.Sleep(10000);
                        break;
                    }

                    // An invalid-token reply closes the socket and waits ten seconds. The first
                    // one allows a single reconnect. A second one before any good message reports
                    // the failure and returns null. Any message that gets past the error checks
                    // resets this allowance.
                    if (SessionIDResponse.Contains("\"desc\":\"invalid token\"") || SessionIDResponse.Contains("\"desc\":\"invalid value passed for token\""))
                    {
                        Log.WriteLogFile("Attended Connection [" + SessionIDResponse + "]");
                        objWebSocket.CloseConnection();
                        objWebSocket = null;
                        Thread.Sleep(10000);
                        if (!isInvalidtokenRetryDone)
                        {
                            isInvalidtokenRetryDone = true;
                            break;
                        }
                        Log.WriteLogFile("Attended: Stopped retry due to continuous invalid token error.");
                        UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                        return objWebSocket;
                    }

                    // Any reply containing an "error" key closes the socket and reconnects. The
                    // first 20 consecutive errors wait 500 ms each; from the 21st on, each waits
                    // two minutes. A good message resets the count.
                    if (SessionIDResponse.ToLower().Contains("\"error\""))
                    {
                        Log.WriteLogFile("Received error in broker: wait " + SessionIDResponse);
                        objWebSocket.CloseConnection();
                        objWebSocket = null;

                        retryCount_Error++;
                        if (retryCount_Error < 21)
                        {
                            Thread.Sleep(500); //half a second
                            break;
                        }
                        Thread.Sleep(120000);
                        break;
                    }

                    retryCount_Error = 0;
                    isInvalidtokenRetryDone = false;
                    try
                    {
                        // A message that fails to deserialize is logged and does not stop the
                        // loop.
                        RemotePCMainUI.GetInstance.sessionIDDetails = JsonConvert.DeserializeObject<AttendedSessionIDDetails>(SessionIDResponse);//json parse here                    
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Exception @ DeserializeObject to AttendedSessionIDDetails class: [" + ex.ToString() + "]");
                    }

                    // When host details exist, only the first entry is used. If its host_name
                    // differs from the session code, the loop keeps reading. An empty detail list
                    // reports the failure and also keeps reading on the same socket.
                    if (RemotePCMainUI.GetInstance.sessionIDDetails != null && RemotePCMainUI.GetInstance.sessionIDDetails.host_details.Count > 0)
                    {
                        RemotePCMainUI.GetInstance.hostDetails = RemotePCMainUI.GetInstance.sessionIDDetails.host_details[0];

                        //To Avoid Validation Error from Partner                      
                        if (RemotePCMainUI.GetInstance.hostDetails.host_name == SessionID)
                        {
                            isHostFound = true;
                            // The tracker key is host_name, which equals SessionID at this point.
                            // CloseAttendedWebSocket and BroadCastInstantConnectionCloseMsg both
                            // look the socket up by the session code.
                            RemotePCMainUI.GetInstance.AttendedWebsocketTracker[RemotePCMainUI.GetInstance.hostDetails.host_name] = objWebSocket;
                            Log.WriteLogFile("AttendedWebsocketTracker updated for machine_id [" + RemotePCMainUI.GetInstance.hostDetails.machine_id + "] SessionID [" + SessionID + "]");
                        }
                    }
                    else
                    {
                        UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                        Log.WriteLogFile("Attended SessionID Details is Empty. SessionID Details[  ]");
                    }
                }

                if (isHostFound)
                    break;
            }

            return objWebSocket;
        }

        /// <summary>
        /// Connect to the remote host computer.
        /// </summary>
        private void ConnectToAttendedHost()
        {
            // Works on the shared hostDetails filled by the socket step. An empty machine_id or a
            // host_status of "0" stops with a message. Otherwise the INI is written before
            // PrepareCommandLine, because that write fills defaults for host_ip, version and
            // host_os_version that the Base64 step then encodes; a null value there would make
            // Encoding.GetBytes throw.
            try
            {
                Log.WriteLogFile("Connect To Attended Host.");

                if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.hostDetails.machine_id))
                {
                    Log.WriteLogFile("Unable to fetch macid of host. Aborting Instant Connection");
                    UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                }
                else if (RemotePCMainUI.GetInstance.hostDetails.host_status == "0")
                {
                    Log.WriteLogFile("System is in offline state. Aborting Instant Connection");
                    UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_HostOffline);
                }
                else
                {
                    WriteHostDeatilsInINI();
                    string cmdLine = PrepareCommandLine();
                    LaunchAttendedClassicCoreViewer(cmdLine, RemotePCMainUI.GetInstance.hostDetails.machine_id);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ConnectToAttendedHost " + ex.ToString());
            }
        }
        /// <summary>
        /// Launch core viewer
        /// </summary>
        public void LaunchAttendedClassicCoreViewer(string cmdLine, string macID)
        {
            // An empty command line, which PrepareCommandLine returns after an exception, stops
            // the launch after a log entry. A process ID of zero or below counts as a failed
            // launch and shows the general failure message.
            try
            {
                if (string.IsNullOrWhiteSpace(cmdLine))
                {
                    Log.WriteLogFile("CommandLine is empty cmdLine = " + cmdLine);
                    return;
                }

                int processID = RemotePCMainUI.GetInstance.LaunchCoreViewer(cmdLine);

                Log.WriteLogFile("Attended coreviewer launched [" + processID + "]");
                if (processID > 0)
                {
                    if (RemotePCMainUI.GetInstance.AttendedSessionIDList != null)
                    {
                        // Any earlier entry for the same code is removed before the new one is
                        // added, so this path keeps one entry per code. The Add call relies on the
                        // list created in btnConnect_Click.
                        AttendedSessionInfo sessionObject = RemotePCMainUI.GetInstance.AttendedSessionIDList.FirstOrDefault(t => t.SessionID == SessionID);
                        if (sessionObject != null)
                        {
                            Log.WriteLogFile("already session existed with this pid[" + processID + "]");
                            RemotePCMainUI.GetInstance.AttendedSessionIDList.Remove(sessionObject);
                        }
                    }

                    Log.WriteLogFile("Adding attended session list processID [" + processID + "] SessionID [" + SessionID + "]");

                    RemotePCMainUI.GetInstance.AttendedSessionIDList.Add(new AttendedSessionInfo(SessionID, processID, macID));

                    //Update the contacts for each connection and its status                    
                    if (RemotePCMainUI.GetInstance.sessionIDDetails != null)
                        RemotePCMainUI.GetInstance.AddToActiveAttendedConnectionList(RemotePCMainUI.GetInstance.sessionIDDetails);

                }
                else
                {
                    Log.WriteLogFile("AttendedAccess : Failed : LaunchCoreviewer.");
                    UpdateConnectionFailedStatus(string.Format(GalviRio.Properties.strings.String_InstantConnectionFailed, ProductInfo.Name));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception LaunchAttendedClassicCoreViewer = " + ex.ToString());
            }
        }

        /// <summary>
        /// Check CoreViewer.exe Is Already Running For Same SessionID
        /// </summary>
        private bool CheckCoreViewerAlreadyRunningorNot()
        {
            // Lists processes with the viewer executable name and reads their main window titles.
            // Any title containing the current code counts as a running session. This is a
            // substring match, so a 9-digit code that appears inside a 12-digit code's title also
            // matches. On a match it reports "already running" itself and returns true.
            bool isCoreViewerProcessAlreadyRunning = false;

            try
            {
                string[] existingSessionIDs = Array.ConvertAll(Process.GetProcessesByName(RemotePCMainUI.GetInstance.GetCoreViewerExeName(false)), p => p.MainWindowTitle);

                foreach (string sessionID in existingSessionIDs)
                {
                    // Processes without a main window report an empty title, which cannot contain
                    // a non-empty code.
                    if (sessionID != null && sessionID.Contains(SessionID))
                    {
                        isCoreViewerProcessAlreadyRunning = true;
                        Log.WriteLogFile("Attended connection coreviewer already running [" + sessionID.ToString() + "]");
                        UpdateConnectionFailedStatus(GalviRio.Properties.strings.Strings_ConnAlreadyRun);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CheckCoreViewerAlreadyRunningorNot " + ex.ToString());
            }

            return isCoreViewerProcessAlreadyRunning;
        }

        /// <summary>
        /// Writes the received host deatils in the INI file.
        /// </summary>
        private void WriteHostDeatilsInINI()
        {
            // Writes the host details to INI under three different sections. Connection keys go
            // under host_name, which equals the session code. Most host keys go under machine_id.
            // OS, attended flag and version go under SessionID. CloseAttendedWebSocket and
            // BroadCastInstantConnectionCloseMsg later read Connected_Instant_HostMACID from the
            // session code's section.
            try
            {
                Log.WriteLogFile("Updating SessionID Details in INI.");

                //If host proxy is not empty. Update the host details in ini file. Else Viewer will notify.
                if (!string.IsNullOrEmpty(RemotePCMainUI.GetInstance.hostDetails.proxy))
                {
                    WriteBestProxyInINIFile(RemotePCMainUI.GetInstance.hostDetails.proxy, SessionID, RemotePCMainUI.GetInstance.hostDetails.machine_id);
                }
                else
                {
                    Log.WriteLogFile("For instant access - No proxies received ");
                }

                // Missing host IP, version and OS version are replaced with fixed defaults on the
                // shared hostDetails object itself. PrepareCommandLine therefore encodes the same
                // values that are written here.
                if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.hostDetails.host_ip))
                {
                    Log.WriteLogFile("hostIP is empty - setting [1.1.1.1]");
                    RemotePCMainUI.GetInstance.hostDetails.host_ip = "1.1.1.1";
                }
                if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.hostDetails.version))
                {
                    Log.WriteLogFile("hostversion is empty - setting PredefinedElements.VERSION 7.6.91");
                    RemotePCMainUI.GetInstance.hostDetails.version = "7.6.91";
                }
                if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.hostDetails.host_os_version))
                {
                    Log.WriteLogFile("hostversion is empty - setting [0.0] ");
                    RemotePCMainUI.GetInstance.hostDetails.host_os_version = "0.0";
                }

                ConfigurationIniFile.GetInstance.Write("Connected_Instant_HostMACID", RemotePCMainUI.GetInstance.hostDetails.machine_id, RemotePCMainUI.GetInstance.hostDetails.host_name);
                ConfigurationIniFile.GetInstance.Write("HostIP", RemotePCMainUI.GetInstance.hostDetails.host_ip, RemotePCMainUI.GetInstance.hostDetails.machine_id);
                ConfigurationIniFile.GetInstance.Write("HostUserName", RemotePCMainUI.GetInstance.hostDetails.username, RemotePCMainUI.GetInstance.hostDetails.machine_id);
                ConfigurationIniFile.GetInstance.Write("HostOSDetails", RemotePCMainUI.GetInstance.hostDetails.host_os_version, RemotePCMainUI.GetInstance.hostDetails.machine_id);
                ConfigurationIniFile.GetInstance.Write("IsStandaredHost", RemotePCMainUI.GetInstance.hostDetails.flag5, RemotePCMainUI.GetInstance.hostDetails.host_name);
                ConfigurationIniFile.GetInstance.Write("HostOS", RemotePCMainUI.GetInstance.hostDetails.host_os, SessionID);
                ConfigurationIniFile.GetInstance.Write("HostOS", RemotePCMainUI.GetInstance.hostDetails.host_os, RemotePCMainUI.GetInstance.hostDetails.machine_id);
                // The attended marker is written under both the host machine id and the session
                // code, so it can be looked up by either key.
                ConfigurationIniFile.GetInstance.Write("Attended", "1", RemotePCMainUI.GetInstance.hostDetails.machine_id);
                ConfigurationIniFile.GetInstance.Write("Attended", "1", SessionID);
                ConfigurationIniFile.GetInstance.Write("HostVersion", RemotePCMainUI.GetInstance.hostDetails.version, SessionID);
                Log.WriteLogFile("Update SessionID Values in INI done.");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ UpdateHostDeatilsInINI " + ex.ToString());
            }
        }

        /// <summary>
        /// Prepare the command line string to be passed to core viewer
        /// </summary>
        /// <returns></returns>
        private string PrepareCommandLine()
        {
            // Produces a space-separated command line made of the Base64 fields below. The order
            // is: user code, host machine id, first four characters of the code, the code again,
            // "1", "0", broker, host IP, host description, and a sound flag. Next come host
            // version, host OS version (on Windows 7 or above only), and product type from flag3.
            // The raw token, the LAN/TCP mode and "LAUNCH_INSTANT" are added unencoded. On Windows
            // 7 or above every later field moves one position.
            Log.WriteLogFile("Prepare CommandLine Started.");
            string cmdline = string.Empty;

            try
            {
                string attendedBroker = ConfigurationIniFile.GetInstance.Read("AttendedBroker", SessionID);
                string script_token = ConfigurationIniFile.GetInstance.Read("Access_token", SessionID);
                string script_hostdesc = ConfigurationIniFile.GetInstance.Read("Script_hostdesc", SessionID);

                string us = SessionID.Trim();
                string pw = SessionID.Trim();
                string TF = SessionID.Trim();

                string usEncStr = string.Empty;
                string pwEncStr = string.Empty;
                string tempFolderEncStr = string.Empty;
                string machineIdEncStr = string.Empty;
                string port = string.Empty;
                string cursorType = string.Empty;
                string webSocketChars = string.Empty;
                string scriptHostDesc = string.Empty;
                string hostipEncStr = string.Empty;
                string hostMachineId = string.Empty;
                string hostVersion = string.Empty;
                string hostOSVersion = string.Empty;
                string productType = string.Empty;

                //Encrypt US
                EncryptString(us, ref usEncStr);

                //Encrypt PW
                EncryptString(pw, ref pwEncStr);

                //Encrypt TF
                EncryptString(TF.Trim().Substring(0, 4), ref tempFolderEncStr);

                //Encrypt Machine ID
                EncryptString(TF, ref machineIdEncStr);

                //For Port(Always "1")
                EncryptString("1", ref port);

                //For Cursor Type(Always "0")
                EncryptString("0", ref cursorType);

                //For Websocket Chars
                EncryptString(attendedBroker, ref webSocketChars);

                //Script Host Description
                EncryptString(script_hostdesc, ref scriptHostDesc);

                //Host IP
                EncryptString(RemotePCMainUI.GetInstance.hostDetails.host_ip, ref hostipEncStr);

                //Host MachineID
                EncryptString(RemotePCMainUI.GetInstance.hostDetails.machine_id, ref hostMachineId);

                //Host Version
                EncryptString(RemotePCMainUI.GetInstance.hostDetails.version, ref hostVersion);

                //Host OS Version
                EncryptString(RemotePCMainUI.GetInstance.hostDetails.host_os_version, ref hostOSVersion);

                //Host Product Type
                EncryptString(RemotePCMainUI.GetInstance.hostDetails.flag3, ref productType);

                // The mode is worked out before framing. Because every encoding step also runs
                // before framing, an encoding exception leaves cmdline empty rather than half
                // built.
                string isLANorTCP = GetIsLANorTCP(RemotePCMainUI.GetInstance.hostDetails.flag2);

                //Framing Command line
                cmdline = cmdline.Insert(cmdline.Length, usEncStr);
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, hostMachineId);
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, tempFolderEncStr);
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, machineIdEncStr);
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, port);
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, cursorType);
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, webSocketChars);
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, hostipEncStr);
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, scriptHostDesc);
                cmdline = cmdline.Insert(cmdline.Length, " ");

                // With "ReceiveSound" set to "1", the encoded "1" goes into this slot; any other
                // value, including empty, puts the encoded "0" here.
                if (ConfigurationIniFile.GetInstance.Read("ReceiveSound", "General Settings") != "1")
                {
                    cmdline = cmdline.Insert(cmdline.Length, cursorType);
                }
                else
                {
                    cmdline = cmdline.Insert(cmdline.Length, port);
                }

                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, hostVersion);

                if (RemotePCMainUI.GetInstance.IsWindows7orAbove)
                {
                    cmdline = cmdline.Insert(cmdline.Length, " ");
                    cmdline = cmdline.Insert(cmdline.Length, hostOSVersion);
                }
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, productType);

                cmdline = cmdline.Insert(cmdline.Length, " ");
                // The token read from the session's INI section is appended as is, without Base64
                // encoding.
                cmdline = cmdline.Insert(cmdline.Length, script_token);

                ////To make connection on Internal\External network while doing instant access
                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, isLANorTCP);

                cmdline = cmdline.Insert(cmdline.Length, " ");
                cmdline = cmdline.Insert(cmdline.Length, "LAUNCH_INSTANT");

                Log.WriteLogFile("Prepare CommandLine done");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ PrepareCommandLine " + ex.ToString());
            }

            return cmdline;
        }

        /// <summary>
        /// Decides whether the viewer should try the local network. flag2 carries the host's public
        /// IP, optionally followed by ":" and more text. For flag2 "A:B" the host part is "A". If
        /// the viewer's stored "IP" also equals "A", the result is "GO_LAN:INSTANT"; a different IP
        /// gives "GO_TCP:INSTANT". When flag2 or either IP is empty, or anything throws, the plain
        /// default "GO_TCP" is returned without the suffix.
        /// </summary>
        private string GetIsLANorTCP(string flag2)
        {
            string isLANorTCP = "GO_TCP";

            try
            {
                if (!string.IsNullOrEmpty(flag2))
                {
                    string hostPublicIP = string.Empty;
                    if (flag2.Contains(":"))
                    {
                        hostPublicIP = flag2.Substring(0, flag2.IndexOf(':'));
                    }
                    else
                    {
                        hostPublicIP = flag2;
                    }

                    string viewerPublicIP = string.Empty;
                    viewerPublicIP = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");

                    if (!string.IsNullOrEmpty(viewerPublicIP) && !string.IsNullOrEmpty(hostPublicIP))
                    {
                        if (viewerPublicIP == hostPublicIP)
                        {
                            isLANorTCP = "GO_LAN";
                        }
                        else
                        {
                            isLANorTCP = "GO_TCP";
                        }

                        isLANorTCP += ":INSTANT";
                    }
                    else
                    {
                        Log.WriteLogFile("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                    }
                }
            }
            catch (Exception)
            { }

            return isLANorTCP;
        }

        /// <summary>
        /// Function to write best proxies in ini file
        /// </summary>
        /// <param name="_ProxyList"></param>
        private void WriteBestProxyInINIFile(string _ProxyList, string _UserName, string HostMachinID)
        {
            // Splits the comma-separated proxy list and writes every entry as HostBestProxy1,
            // HostBestProxy2 and so on, plus HostBestProxyCount. Each key goes into two sections:
            // one named by ExtensionClass.ConvertToBase64 of the session code, and one named by
            // the host machine id. For "p1,p2" that gives HostBestProxy1=p1, HostBestProxy2=p2 and
            // HostBestProxyCount=2 in both sections.
            if (!string.IsNullOrEmpty(_ProxyList))
            {
                string firstBesProxy = "";
                string secondBestProxy = "";

                string[] proxies = _ProxyList.Split(',');
                bool isAlt = false;
                string SessioninitiatingVUIDEncrypt = ExtensionClass.ConvertToBase64(_UserName, ref isAlt);

                // Split always returns at least one element for a non-empty string, so this check
                // holds whenever the outer one does.
                if (proxies.Length > 0)
                {
                    try
                    {
                        for (int iProxyCount = 1; iProxyCount <= proxies.Length; iProxyCount++)
                        {
                            ConfigurationIniFile.GetInstance.Write("HostBestProxy" + iProxyCount.ToString(), proxies[iProxyCount - 1], SessioninitiatingVUIDEncrypt);
                            ConfigurationIniFile.GetInstance.Write("HostBestProxy" + iProxyCount.ToString(), proxies[iProxyCount - 1], HostMachinID);
                        }

                        ConfigurationIniFile.GetInstance.Write("HostBestProxyCount", proxies.Length.ToString(), SessioninitiatingVUIDEncrypt);
                        ConfigurationIniFile.GetInstance.Write("HostBestProxyCount", proxies.Length.ToString(), HostMachinID);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Exception while writing best proxies in ini file, so we are going to old method. [" + ex.ToString() + "]");

                        // If the numbered writes throw, only the first two entries are written,
                        // trimmed, under the single-key names. The second key is written as empty
                        // when the list has only one entry.
                        firstBesProxy = proxies[0].Trim();
                        if (proxies.Length > 1)
                        {
                            secondBestProxy = proxies[1].Trim();
                        }

                        ConfigurationIniFile.GetInstance.Write("HostBestProxy", firstBesProxy, SessioninitiatingVUIDEncrypt);
                        ConfigurationIniFile.GetInstance.Write("HostSecondBestProxy", secondBestProxy, SessioninitiatingVUIDEncrypt);

                        ConfigurationIniFile.GetInstance.Write("HostBestProxy", firstBesProxy, HostMachinID);
                        ConfigurationIniFile.GetInstance.Write("HostSecondBestProxy", secondBestProxy, HostMachinID);
                    }
                }
            }
        }

        #endregion

        #region Misclleneous
        /// <summary>
        /// Validate string non numeric
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool IsNotNumeric(string text)
        {
            // The class covers only ASCII 0-9, so any other character makes this true; "1*7" does,
            // while "" and "0123" do not. Digits from other scripts also count as non-numeric. A
            // new Regex is built on every call, including each keystroke through PreviewTextInput.
            Regex regex = new Regex("[^0-9]+"); //regex that matches non numeric 
            return regex.IsMatch(text);
        }

        /// <summary>
        /// This function encodes the given string into a Base64 encoded string.
        /// </summary>
        /// <param name="plainString">The string to encode.</param>
        /// <param name="encString">Replaced with the encoded string.</param>
        private void EncryptString(string plainString, ref string encString)
        {
            // The output is a reversible encoding of the UTF-8 bytes with no key involved. A null
            // input makes Encoding.GetBytes throw ArgumentNullException; an empty input gives an
            // empty string.
            byte[] bytes = Encoding.UTF8.GetBytes(plainString);
            encString = Convert.ToBase64String(bytes, Base64FormattingOptions.None);
        }

        #endregion
        /// <summary>
        /// Handles a status message list from the viewer. Element 0 is parsed as a
        /// CoreViewerPipeMsg name, element 1 is the session code (used for CoreViewerClosed), and
        /// element 2 is free status text. The text chosen is shown in txtStatus after the switch,
        /// including after failure cases. An empty list throws on the first index and is only
        /// logged.
        /// </summary>
        public void UpdateAttendedStatusFromCoreViewer(List<string> coreViewerMessageList)
        {
            try
            {
                string currentState = string.Empty;
                string firstParam = coreViewerMessageList[0].ToString();

                if (coreViewerMessageList.Count > 2)
                    currentState = coreViewerMessageList[2];

                CoreViewerPipeMsg coreViewMsg;
                // Enum.TryParse also accepts numeric strings. A number that matches no member
                // still parses and reaches the default case. A name that does not parse sends
                // element 2, or an empty string, to UpdateConnectionFailedStatus.
                if (Enum.TryParse(firstParam, out coreViewMsg))
                {
                    switch (coreViewMsg)
                    {
                        case CoreViewerPipeMsg.WaitingForRemoteUser:
                            currentState = GalviRio.Properties.strings.String_WaitRemoteUser;
                            break;

                        case CoreViewerPipeMsg.RefusedConnection:
                            UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_RemoteUserRefusedConn);
                            break;

                        case CoreViewerPipeMsg.Connecting:
                        case CoreViewerPipeMsg.RetryConnection:
                            currentState = GalviRio.Properties.strings.String_ConnectingInProgress;
                            break;

                        case CoreViewerPipeMsg.Authenticating:
                            currentState = GalviRio.Properties.strings.String_Authenticating;
                            break;

                        case CoreViewerPipeMsg.Authenticated:
                        {
                            // Invoke runs synchronously on the UI thread. It resets the form for a
                            // new code: clearing the box raises txtSessionId_TextChanged, which
                            // disables Connect again. It also clears the cursor and aborts the
                            // worker thread that is no longer needed.
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                IsAttendedConnectionInProgress = false;
                                Log.WriteLogFile("Authenticated updating UI controls");
                                txtErrorText.Visibility = Visibility.Collapsed;
                                grdButtonSection.Visibility = Visibility.Visible;
                                txtSessionId.IsEnabled = true;
                                txtSessionId.Text = string.Empty;
                                txtSessionId.Focus();
                                grdConnectionProgress.Visibility = Visibility.Collapsed;
                                ExtensionMethodsHelper.ClearCursor(this);
                                ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.AttendedAccessThread);
                            });
                        }
                            break;

                        case CoreViewerPipeMsg.TokenValidationFailedLogout:
                            UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InvalidEmailAddressPassword);
                            break;

                     case CoreViewerPipeMsg.ConnectionFailureError:
                          UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_UnableToEstablishConnection);
                          break;
                      case CoreViewerPipeMsg.CoreViewerClosed:
                      {
                          // The session code comes from the message, not from the SessionID field,
                          // so the socket that gets closed is the one belonging to the viewer that
                          // exited. An empty status is then passed, so no error text is shown.
                          string coreViewerCloseSessionID = coreViewerMessageList.Count > 1 ? coreViewerMessageList[1] : string.Empty;
                          CloseAttendedWebSocket(coreViewerCloseSessionID);
                          UpdateConnectionFailedStatus("");
                      }
                          break;
                      default:
                          if (coreViewerMessageList.Count > 2)
                              currentState = coreViewerMessageList[2];
                          break;

                    }
                    txtStatus.Text = currentState;
                }
                else
                {
                    UpdateConnectionFailedStatus(currentState);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Exception @ Instant UpdateStatusFromCoreViewer " + e.ToString());
            }
        }

        /// <summary>
        /// To Reset the UI elements and display error message
        /// </summary>
        public void UpdateConnectionFailedStatus(string status)
        {
            // Can be called from the worker thread because all control changes are posted to the
            // dispatcher with BeginInvoke and run later on the UI thread. An empty status restores
            // the controls without changing the error text's current visibility.
            try
            {
                Log.WriteLogFile("Attended connection - Update Connection Failed Status [" + status + "]");
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Forms.MethodInvoker(() =>
                {
                    IsAttendedConnectionInProgress = false;
                    if (!string.IsNullOrEmpty(status))
                    {
                        txtErrorText.Text = status;
                        txtErrorText.Visibility = Visibility.Visible;
                    }

                    grdButtonSection.Visibility = Visibility.Visible;
                    txtSessionId.IsEnabled = true;

                    grdConnectionProgress.Visibility = Visibility.Collapsed;
                    ExtensionMethodsHelper.ClearCursor(this);
                    // Stops the attempt's worker thread once the controls are restored. When the
                    // worker itself made this call, the abort happens later, when the dispatcher
                    // runs this callback.
                    ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.AttendedAccessThread);

                    // Each call creates its own timer. The timer stops itself on its first tick,
                    // so the error text is hidden about five seconds after this callback runs.
                    DispatcherTimer timer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(5),
                    };

                    timer.Tick += new EventHandler(delegate
                    {
                        timer.Stop();
                        txtErrorText.Visibility = Visibility.Collapsed;
                    });

                    timer.Start();
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Instant UpdateConnectionFailedStatus " + ex.ToString());
            }
        }

        // Method to kill the coreviewer process
        private void KillInstantCoreViewer()
        {
            // Works from the main window's session list, not from process names. Every entry for
            // the current code is killed and waited on for up to five seconds. Afterwards all of
            // them are removed from the list, whether or not each kill succeeded.
            try
            {
                if (RemotePCMainUI.GetInstance.AttendedSessionIDList == null || RemotePCMainUI.GetInstance.AttendedSessionIDList.Count == 0)
                {
                    Log.WriteLogFile("No attended sessions found to kill");
                    return;
                }

                // Find ALL CoreViewer processes for this SessionID
                var sessionsToKill = RemotePCMainUI.GetInstance.AttendedSessionIDList
                    .Where(session => session.SessionID == SessionID)
                    .ToList();

                if (sessionsToKill.Count == 0)
                {
                    Log.WriteLogFile("No CoreViewer processes found for SessionID: " + SessionID);
                    return;
                }

                Log.WriteLogFile(string.Format("Found {0} CoreViewer process(es) for SessionID: {1}", sessionsToKill.Count, SessionID));

                // Kill ALL CoreViewer processes for this SessionID
                foreach (var coreViewerSession in sessionsToKill)
                {
                    int processId = coreViewerSession.ProcessId;
                    try
                    {
                        Log.WriteLogFile(string.Format("Attempting to kill CoreViewer process with PID: {0} for SessionID: {1}", processId, SessionID));
                        
                        // GetProcessById throws ArgumentException when no process has that ID; the
                        // first catch below logs that as already gone.
                        var process = Process.GetProcessById(processId);
                        if (!process.HasExited)
                        {
                            process.Kill();
                            Log.WriteLogFile(string.Format("Called process.Kill() for PID: {0}. Waiting for exit...", processId));
                            
                            // Wait for process to exit
                            if (process.WaitForExit(5000))
                            {
                                Log.WriteLogFile(string.Format("Successfully killed CoreViewer process with PID: {0}", processId));
                            }
                            else
                            {
                                Log.WriteLogFile(string.Format("Process with PID: {0} did not exit within timeout", processId));
                            }
                        }
                        else
                        {
                            Log.WriteLogFile(string.Format("Process with PID: {0} has already exited", processId));
                        }
                    }
                    catch (ArgumentException ax)
                    {
                        Log.WriteLogFile(string.Format("Process with PID: {0} not found or already terminated. {1}", processId, ax.Message));
                    }
                    catch (Exception ex)
                    {
                        // Only log if not "is not running" error
                        if (!ex.Message.Contains("is not running"))
                        {
                            Log.WriteLogFile(string.Format("Exception killing CoreViewer process with PID: {0}. {1}{2}{3}", processId, ex.Message, Environment.NewLine, ex.StackTrace));
                        }
                    }
                }
                
                // Remove ALL CoreViewer session entries for this SessionID after kill attempt
                RemotePCMainUI.GetInstance.AttendedSessionIDList.RemoveAll(session => session.SessionID == SessionID);
                Log.WriteLogFile(string.Format("Removed {0} session(s) from AttendedSessionIDList for SessionID: {1}", sessionsToKill.Count, SessionID));

            }
            catch (Exception ex)
            {
                // Catch all exceptions and log, but don't re-throw
                Log.WriteLogFile("Exception in KillInstantCoreViewer for SessionID: " + SessionID + ". " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Close and remove the attended WebSocket for a specific session ID
        /// Called when CoreViewer exits to clean up before user tries new connection
        /// </summary>
        /// <param name="sessionID">Session ID whose WebSocket should be closed</param>
        private void CloseAttendedWebSocket(string sessionID)
        {
            // Needs the host machine id stored under the session's INI section. If that is
            // missing, the method returns before looking in the tracker, so a tracked socket for
            // that code stays in place. If the id is found, the socket is closed when connected
            // and then removed from the tracker.
            try
            {
                if (string.IsNullOrEmpty(sessionID))
                {
                    Log.WriteLogFile("CloseAttendedWebSocket: sessionID is empty, skipping close");
                    return;
                }

                string machineID = ConfigurationIniFile.GetInstance.Read("Connected_Instant_HostMACID", sessionID);
                if (string.IsNullOrEmpty(machineID))
                {
                    Log.WriteLogFile("CloseAttendedWebSocket: machine_id not found for SessionID [" + sessionID + "]");
                    return;
                }
                WebSocketClient webSocket;
                if (RemotePCMainUI.GetInstance.AttendedWebsocketTracker.TryGetValue(sessionID, out webSocket))
                {
                    if (webSocket != null && webSocket.isConnected)
                    {
                        webSocket.CloseConnection();
                        Log.WriteLogFile("CloseAttendedWebSocket: closed socket for machine_id [" + machineID + "] SessionID [" + sessionID + "]");
                    }
                    RemotePCMainUI.GetInstance.AttendedWebsocketTracker.Remove(sessionID);
                    Log.WriteLogFile("CloseAttendedWebSocket: removed socket from tracker for sessionID [" + sessionID + "]");
                }
                else
                {
                    Log.WriteLogFile("CloseAttendedWebSocket: no socket found in tracker for sessionID [" + sessionID + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CloseAttendedWebSocket [" + ex.ToString() + "]");
            }
        }

        // Method to send the end session message to hosts
        private void BroadCastInstantConnectionCloseMsg()
        {
            // Builds an end-session message addressed to the host machine id stored for this code.
            // The message is saved to INI, sent over the tracked socket when one is connected, and
            // a named system event is then signalled.
            try
            {
                string host_machine_id = ConfigurationIniFile.GetInstance.Read("Connected_Instant_HostMACID", SessionID);
                // Placeholders are filled with string.Replace rather than string.Format. The
                // template's literal JSON braces would make Format throw a FormatException. {2}
                // and {0} both receive the session code, {3} the host machine id and {1} this
                // computer's name.
                string json_broadcast_message_formatTemplate = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",message_details:{\"type\":\"EndInsession\",\"hostdesc\":\"{0}\",\"computerName\":\"{1}\"}}";

                string finalbroadcast = json_broadcast_message_formatTemplate.Replace("{2}", SessionID);
                finalbroadcast = finalbroadcast.Replace("{3}", host_machine_id);
                finalbroadcast = finalbroadcast.Replace("{0}", SessionID);
                finalbroadcast = finalbroadcast.Replace("{1}", Environment.MachineName);

                // The INI key is the "Username" value read from the "DesktopIconClick" section,
                // and the section is "End_Instant_Session_Broadcast".
                ConfigurationIniFile.GetInstance.Write(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), finalbroadcast, "End_Instant_Session_Broadcast");
                try
                {
                    WebSocketClient AttendedWebSocket;
                    // The message is sent only when a host machine id is known and the tracker has
                    // a connected socket for this code; otherwise only a log entry is written. A
                    // send failure is caught here, so the event below is still set.
                    if (!string.IsNullOrEmpty(host_machine_id) && RemotePCMainUI.GetInstance.AttendedWebsocketTracker.TryGetValue(SessionID, out AttendedWebSocket))
                    {
                        if (AttendedWebSocket != null && AttendedWebSocket.isConnected == true)
                        {
                            AttendedWebSocket.SendData(finalbroadcast);
                            Log.WriteLogFile("End session broadcastMsg success [" + finalbroadcast + "]");
                        }
                        else
                        {
                            Log.WriteLogFile("End session success broker connection is closed");
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("WebSocketForAttended not found in tracker for machine_id [" + host_machine_id + "]");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ Attended End session broadcastMsg Brodcast [" + ex.ToString() + "]");
                }

                // Set the aborting instant event
                EventWaitHandle sessionEndNotification = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_INSTANT_END_INSESSION_TO_SERVICE);
                sessionEndNotification.Set();
                Log.WriteLogFile("BCICCM event set : " + PredefinedGlobalEvents.GetInstance.EVENT_INSTANT_END_INSESSION_TO_SERVICE);
            }
            catch (Exception access)
            {
                if (!access.Message.Contains("is not running"))
                {
                    Log.WriteLogFile("Exception in killing the viewer process... " + access.Message + Environment.NewLine + access.StackTrace);
                }
            }
        }

        private void txtSessionId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // WPF text boxes do not send a typed space through PreviewTextInput, so the
            // digits-only filter there would not see it. The space is blocked here instead.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Set on the first Dispose call so that later calls, including the finalizer's, return at
        /// once.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only records that disposal happened. No resources are released, whatever the value of
        /// disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
                return;

            disposedValue = true;
        }

        /// <summary>
        /// The finalizer passes false, which this class handles the same way as true.
        /// </summary>
        ~ConnectAttendedUser()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Calls the shared Dispose(bool), then tells the garbage collector to skip the
            // finalizer, since its work is already done.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
