/*
 * Lets the user turn this machine into a host. The constructor picks one of three layouts from the
 * user type: a group picker for enterprise users, personal key fields for other existing users, or
 * neither for new users. It pre-fills the computer name and, for enterprise users, the group list.
 * Typing in the name and key boxes re-checks the input at once, and Enable Now validates
 * everything on the UI thread before handing the captured values to ConfigureHost on a separate
 * STA thread. ConfigureHost runs EnableHost, which either updates the existing host with the
 * stored HostAT token or posts a fresh configure request through ConfigureHostComputer and
 * ParseConfigureHostResponse, retrying some failures. It then writes follow-up settings, restarts
 * the configured-case threads and service, and sends every control update back through the
 * application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.Security.Principal;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for ConfigureAlwaysON.xaml
    /// </summary>
    public partial class ConfigureAlwaysON : UserControl, IDisposable
    {
        /// <summary>
        /// Set only by Dispose(bool); nothing else in this control reads it.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Team names bound to cmbGroup, with DEFAULT always at index 0. Both the constructor and
        /// RefreshGroupComboBox rebuild it.
        /// </summary>
        List<String> GroupsToDisplayList = new List<string>();
        /// <summary>
        /// Set once in the constructor as the inverse of ObjUt.User. It decides which panel is
        /// visible, whether a group name is sent, whether the typed personal key is discarded, and
        /// whether the key box gets focus on load.
        /// </summary>
        bool IsEntUser = false;
        public ConfigureAlwaysON()
        {
            // Any failure here is only logged, so the control can be left partly filled, for
            // example with no group list or an empty name.
            try
            {
                // ProcessRenderMode is a process-wide WPF setting, so software rendering applies
                // to every window in the application, not just this control.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                string hostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();
                // A blank stored description falls back to the Windows machine name, so the name
                // box never starts empty because of missing configuration.
                if (string.IsNullOrEmpty(hostDesc.Trim()))
                {
                    hostDesc = System.Environment.MachineName;
                }
                txtComputerName.Text = hostDesc;
                IsEntUser = !RemotePCMainUI.GetInstance.ObjUt.User;
                if (IsEntUser)
                {
                    // Layout choice: enterprise users see spEnt (group picker), new users see
                    // neither panel, and everyone else sees spNonEnt (personal key).
                    spNonEnt.Visibility = Visibility.Collapsed;
                    spEnt.Visibility = Visibility.Visible;
                    // Collects team names without DEFAULT and then inserts DEFAULT first, so it
                    // appears exactly once at the top. For example, teams [Sales, DEFAULT, Ops]
                    // become [DEFAULT, Sales, Ops]. A null GroupsList yields just [DEFAULT].
                    GroupsToDisplayList = RemotePCMainUI.GetInstance.GroupsList?.Select(x => x.TeamName).Where(y => y != GalviRio.Properties.strings.DEFAULT)?.ToList() ?? new List<string>();
                    GroupsToDisplayList.Insert(0, GalviRio.Properties.strings.DEFAULT);
                    cmbGroup.ItemsSource = GroupsToDisplayList;

                    // Preselects the group this machine already belongs to. It finds the machine's
                    // record by stored ID, then the team whose TeamId equals the record's
                    // GroupInfo. If either lookup fails, nothing is selected and
                    // btnEnableNow_Click later reads a null group name.
                    string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                    RemoteHostModel selfMachineRecord = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == machineID);
                    if (selfMachineRecord != null)
                    {
                        GroupModel gm = RemotePCMainUI.GetInstance.GroupsList?.FirstOrDefault(x => x.TeamId == selfMachineRecord.GroupInfo);
                        if (gm != null)
                        {
                            cmbGroup.SelectedItem = gm.TeamName;
                        }
                    }
                }
                else if (RemotePCMainUI.GetInstance.IsNewUser())
                {
                    spNonEnt.Visibility = Visibility.Collapsed;
                    spEnt.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spNonEnt.Visibility = Visibility.Visible;
                    spEnt.Visibility = Visibility.Collapsed;
                }

                if (RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    // For a regular host the back button is hidden, so this screen can only be
                    // left by configuring.
                    btnConfigureGridBack.Visibility = Visibility.Collapsed;
                    RemotePCMainUI.GetInstance.ShowFreeTrialGrid();
                }
                if (RemotePCMainUI.GetInstance.IsNewUser())
                {
                    // New users get the set-a-key message; everyone else gets the standard
                    // personal key message.
                    txtPersonalKeyMessage.Text = GalviRio.Properties.strings.Strings_SetPersonalKeyMsg;
                }
                else
                {
                    txtPersonalKeyMessage.Text = GalviRio.Properties.strings.String_PKMessge;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ConfigureAlwaysON : " + ex.ToString());
            }
        }
        /// <summary>
        /// Runs on every edit. It first clears the error and shows the active Enable Now button, so
        /// a previous error never lingers once the text changes.
        /// </summary>
        private void ComputerName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                txtConfigureError.Text = "";
                txtConfigureError.Visibility = Visibility.Collapsed;
                btnEnableNowdisable.Visibility = Visibility.Collapsed;
                btnEnableNow.Visibility = Visibility.Visible;
                string hostDesc = txtComputerName.Text.Trim();
                string errorMsg = string.Empty;

                // A blank name stops after the reset, leaving the active button visible.
                if (string.IsNullOrEmpty(hostDesc))
                {
                    return;
                }
                // The button is swapped for its disabled twin only when validation fails and also
                // returns a message. A failure without a message leaves Enable Now active.
                if (!RemotePCMainUI.GetInstance.ValidateConfigureComputerName(hostDesc, ref errorMsg))
                {
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        txtComputerName.Focus();
                        txtConfigureError.Visibility = Visibility.Visible;
                        txtConfigureError.Text = errorMsg;
                        btnEnableNowdisable.Visibility = Visibility.Visible;
                        btnEnableNow.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ComputerName_TextChanged : " + ex.ToString());
            }
        }
        /// <summary>
        /// Copies the masked key into the plain-text twin on every change, so the visibility toggle
        /// always shows the current value.
        /// </summary>
        private void PersonalKeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                txtConfigureError.Text = "";
                pwPersonalKeyShow.Text = pwPersonalKey.Password;
                // The check counts characters after trimming, so 26 visible characters trigger the
                // message. The key itself is left unchanged and can still be submitted.
                if (pwPersonalKey.Password.Trim().Length > 25)
                {
                    pwPersonalKey.Focus();
                    txtConfigureError.Text = GalviRio.Properties.strings.String_Key4to15Char;
                    txtConfigureError.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ PersonalKeyBox_PasswordChanged : " + ex.ToString());
            }
        }
        /// <summary>
        /// Does not change visibility itself. It focuses whichever of the two boxes is currently
        /// shown and places the caret after the last character.
        /// </summary>
        private void BtnTogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (pwPersonalKeyShow.Visibility == Visibility.Visible)
            {
                pwPersonalKeyShow.Focus();
                pwPersonalKeyShow.Select(pwPersonalKeyShow.Text.Length, 0);
            }
            else
            {
                pwPersonalKey.Focus();
                // PasswordBox exposes no public Select, so reflection finds the non-public
                // instance Select(start, length). Calling it with (Length, 0) places the caret at
                // the end.
                Type passwordBoxType = typeof(PasswordBox);
                var method = passwordBoxType.GetMethod("Select",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                method.Invoke(pwPersonalKey, new object[] { pwPersonalKey.Password.Length, 0 });
            }
        }
        /// <summary>
        /// Keeps the plain-text twin of the confirm box in sync, as PersonalKeyBox_PasswordChanged
        /// does for the key box.
        /// </summary>
        private void ConfirmPersonalKeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            pwConfirmPersonalKeyShow.Text = pwConfirmPersonalKey.Password;
        }
        /// <summary>
        /// Same caret handling as BtnTogglePasswordVisibility_Click, applied to the confirm key
        /// pair.
        /// </summary>
        private void BtnToggleConfirmPasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (pwConfirmPersonalKeyShow.Visibility == Visibility.Visible)
            {
                pwConfirmPersonalKeyShow.Focus();
                pwConfirmPersonalKeyShow.Select(pwConfirmPersonalKeyShow.Text.Length, 0);
            }
            else
            {
                pwConfirmPersonalKey.Focus();
                Type passwordBoxType = typeof(PasswordBox);
                var method = passwordBoxType.GetMethod("Select",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                method.Invoke(pwConfirmPersonalKey, new object[] { pwConfirmPersonalKey.Password.Length, 0 });
            }
        }
        private void btnConfigureGridBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Goes back by asking the main UI to show no user control.
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ConfigureGridBackButton_Click : " + ex.ToString());
            }
        }
        private void btnEnableNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focusing the button first moves focus out of the text boxes, so their pending
                // edits are committed before they are read.
                btnEnableNow.Focus();
                // Gate checks: stops when the network-error check returns false or when the
                // account needs an upgrade. Both checks run before any control is read.
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }
                string hostDesc = txtComputerName.Text.Trim();
                string personalKey = pwPersonalKey.Password;
                string confirmPersonalKey = pwConfirmPersonalKey.Password;
                string errorMsg = string.Empty;
                PreConfiguration preConfiguration = PreConfiguration.None;
                string groupName = string.Empty;

                // Shows the disabled button right away and forces a redraw with Refresh, because
                // the validation below runs on the UI thread and would otherwise delay the visual
                // change.
                btnEnableNowdisable.Visibility = Visibility.Visible;
                btnEnableNow.Visibility = Visibility.Collapsed;
                CommonMethods.GetInstance.Refresh(btnEnableNowdisable);
                CommonMethods.GetInstance.Refresh(btnEnableNow);
                // On failure, preConfiguration names the field to focus. Both Focus and
                // Keyboard.Focus are called so the field gets logical and keyboard focus. The
                // button is restored only when a message came back.
                if (!RemotePCMainUI.GetInstance.ValidateUserCredentials(hostDesc, IsEntUser, personalKey, confirmPersonalKey, ref errorMsg, ref preConfiguration))
                {
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        txtConfigureError.Visibility = Visibility.Visible;
                        txtConfigureError.Text = errorMsg;
                        if (preConfiguration == PreConfiguration.HostDescription)
                        {
                            txtComputerName.Focus();
                            Keyboard.Focus(txtComputerName);
                        }
                        else if (preConfiguration == PreConfiguration.HostKey)
                        {
                            pwPersonalKey.Focus();
                            Keyboard.Focus(pwPersonalKey);
                        }
                        else if (preConfiguration == PreConfiguration.ConfirmHostKey)
                        {
                            pwConfirmPersonalKey.Focus();
                            Keyboard.Focus(pwConfirmPersonalKey);
                        }
                        btnEnableNowdisable.Visibility = Visibility.Collapsed;
                        btnEnableNow.Visibility = Visibility.Visible;
                    }
                    return;
                }
                // The wait cursor is cleared later by ClearCursor inside ConfigureHost.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (IsEntUser)
                {
                    // Only enterprise users send a group. For other users groupName stays empty,
                    // and it is null when no item is selected.
                    groupName = cmbGroup.SelectedItem?.ToString();
                }

                // Every control value is read above on the UI thread before the thread starts.
                // ConfigureHost blocks for network calls and retry sleeps and touches controls
                // only through the dispatcher.
                Thread td = new Thread(() =>
                {
                    ConfigureHost(hostDesc, personalKey, groupName);
                });
                // The worker is marked STA, as is also done for UpdateValuesAfterConfigure.
                td.SetApartmentState(ApartmentState.STA);
                td.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ EnableNowButton_Click : " + ex.ToString());
            }
        }
        /// <summary>
        /// Blocks Ctrl+C and Ctrl+X in a key box by marking the key handled, and shows a popup only
        /// if the box holds non-blank text.
        /// </summary>
        private void pwPersonalKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // While the popup is open, any key just closes it. The event is not marked handled, so
            // that key still reaches the box.
            if (CopyErrorPopup.IsOpen)
            {
                CopyErrorPopup.IsOpen = false;
                return;
            }
            if ((e.Key == Key.C && ((Keyboard.Modifiers &
                            ModifierKeys.Control) == ModifierKeys.Control)) ||
                        (e.Key == Key.X && ((Keyboard.Modifiers &
                            ModifierKeys.Control) == ModifierKeys.Control)))

            {
                if (!string.IsNullOrEmpty(passwordBox.Password.Trim()))
                {
                    CopyErrorPopup.PlacementTarget = passwordBox;
                    CopyErrorPopup.IsOpen = true;
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// A click on the border closes the copy warning popup.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CopyErrorPopup.IsOpen)
            {
                CopyErrorPopup.IsOpen = false;
            }
        }
        /// <summary>
        /// Runs on the worker thread started by btnEnableNow_Click. Steps: record whether this is a
        /// fresh configure, call EnableHost, then either apply the post-configure steps or map the
        /// error to a message. Every control change goes through the dispatcher.
        /// </summary>
        public void ConfigureHost(string machineName, string personalKey, string groupName)
        {
            try
            {
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string viewerToken = ConfigurationIniFile.GetInstance.Read(username, "AT");
                string HostToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                string unattendedPassword = ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick");
                HostConfigureError hostConfigureError = HostConfigureError.None;
                bool isFreshConfigure = false;

                string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                // isFreshConfigure is true when this machine's ID is not yet in CompleteHostList.
                // It is forwarded to UpdateValuesAfterConfigure.
                RemoteHostModel selfMachineRecord = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == machineID);
                if (selfMachineRecord == null)
                {
                    isFreshConfigure = true;
                    Log.WriteLogFile("Configure Host : Fresh Configure - SEA true");
                }
                else
                {
                    Log.WriteLogFile("Configure Host : Configured - SEA false : " + selfMachineRecord.HostName);
                }
                if (EnableHost(ref machineName, ref hostConfigureError))
                {
                    try
                    {
                        // When the per-user flag equals "true", this sets the system-wide named
                        // event (created if absent, manual reset so it stays set) and writes the
                        // flag back as "false", so the restart request fires once per flag.
                        if (ConfigurationIniFile.GetInstance.Read("ShowConfigureButtonForcefully", username) == "true")
                        {
                            EventWaitHandle registerEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FORCE_RESTART_TO_SERVICE);
                            registerEvent.Set();
                            ConfigurationIniFile.GetInstance.Write("ShowConfigureButtonForcefully", "false", username);
                            Log.WriteLogFile("####### Set RPCForceServiceRestart event - TAEH " + PredefinedGlobalEvents.GetInstance.EVENT_FORCE_RESTART_TO_SERVICE);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("####### E @ while Setting the event - TAEH [" + ex.ToString() + "]");
                    }
                    ConfigurationIniFile.GetInstance.Write("ShowDefaultGroup", "True", username);
                    // The non-configured threads are stopped before the configured ones start.
                    RemotePCMainUI.GetInstance.StopNonConfiguredCaseThreads();
                    RemotePCMainUI.GetInstance.StartConfiguredCaseThreads();
                    RemotePCMainUI.GetInstance.IsUserUnlockedSettings = false;

                    // Enterprise and new users always store an empty personal key, whatever was
                    // typed.
                    if (IsEntUser || RemotePCMainUI.GetInstance.IsNewUser())
                    {
                        personalKey = string.Empty;
                    }
                    RemotePCMainUI.GetInstance.UpdatePersonalKey(personalKey);
                    // Any value other than "1", including a missing one, is written back as "0".
                    if (ConfigurationIniFile.GetInstance.Read("InSession", "General Settings") != "1")
                    {
                        ConfigurationIniFile.GetInstance.Write("InSession", "0", "General Settings");
                    }
                    RemotePCMainUI.GetInstance.StartRemotePCService();
                    // UpdateValuesAfterConfigure runs on its own STA thread, concurrently with the
                    // rest of this method, which does not wait for it.
                    Thread td = new Thread(() =>
                    {
                        RemotePCMainUI.GetInstance.UpdateValuesAfterConfigure(IsEntUser, isFreshConfigure, machineName, groupName);
                    });
                    td.SetApartmentState(ApartmentState.STA);
                    td.Start();
                    ConfigurationIniFile.GetInstance.Write("GroupName", groupName, "RegSettings");
                    try
                    {
                        // Shows this machine online right away only when the main UI reports no
                        // host yet.
                        if (!RemotePCMainUI.GetInstance.IsAnyHost())
                        {
                            GalviRio.Listing.Incremental.GetInstance.ShowSelfMachineOnlineQuickly(IsEntUser, groupName);
                        }

                        RemotePCMainUI.GetInstance.ClearCursor();
                        if (IsEntUser)
                        {
                            // Enterprise users get MinimizeTray reset to "0".
                            ConfigurationIniFile.GetInstance.Write("MinimizeTray", "0", "General Settings");
                        }
                        // Invoke is synchronous, so the worker waits while the UI thread refreshes
                        // the tray and then shows either the status window (regular host) or no
                        // user control.
                        System.Windows.Application.Current?.Dispatcher?.Invoke((Action)delegate
                        {
                            RemotePCMainUI.GetInstance.UpdateSystemTrayOptionsAndStatus();
                            RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                            if (RemotePCMainUI.GetInstance.IsRegularHost())
                            {
                                RemotePCMainUI.GetInstance.ShowHostConfigurationStatusWindow(true);
                            }
                            else
                            {
                                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
                            }
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Error mapping: a duplicate name gets a specific message that also refocuses
                    // the name box. UnAuthorized shows nothing. A cancelled account starts the
                    // cancel-notification thread. Invalid app password and every other error share
                    // the generic failure text.
                    if (hostConfigureError == HostConfigureError.HostDescriptionExists)
                    {
                        UpdateError(GalviRio.Properties.strings.String_ComputerNameExistsTryDiffName);
                    }
                    else if (hostConfigureError == HostConfigureError.UnAuthorized)
                    {
                    }
                    else if (hostConfigureError == HostConfigureError.CanceledUser)
                    {
                        Log.WriteLogFile("ConfigureHost Account info : Your Account has been cancelled : TAEH");
                        ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.HandleAccountCancelNotification, ref RemotePCMainUI.GetInstance.objListOfThreads.CancelledAccountThread);
                    }
                    else if (hostConfigureError == HostConfigureError.InvalidAppPassword)
                    {
                        UpdateError(GalviRio.Properties.strings.String_FailedToConfigure);
                    }
                    else
                    {
                        UpdateError(GalviRio.Properties.strings.String_FailedToConfigure);
                    }
                    // On every failure path the active Enable Now button comes back, on the UI
                    // thread.
                    System.Windows.Application.Current?.Dispatcher?.Invoke((Action)delegate
                    {
                        btnEnableNow.Visibility = Visibility.Visible;
                        btnEnableNowdisable.Visibility = Visibility.Collapsed;
                    });
                }
                // Runs after both outcomes; on success ClearCursor has already run once above.
                RemotePCMainUI.GetInstance.ClearCursor();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Configure Host : E @ ConfigureNonEntHost : " + e.ToString());
            }
        }
        /// <summary>
        /// When a HostAT token is stored for the current user, posts it to the deactivate endpoint
        /// and removes HostAT only if the reply's msg contains "Success". When there is no token,
        /// removes the user's HostId and HostPT keys instead.
        /// </summary>
        private void DeactivateExistingHostToken()
        {
            try
            {
                string hostToken = ConfigurationIniFile.GetInstance.Read("HostAT", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                if (!string.IsNullOrEmpty(hostToken))
                {
                    // The doubled braces in the format string are literal braces, and the outer
                    // pair is concatenated. Token abc gives {"regular":{"host":{"token":"abc"}}}.
                    string getStatusPacket = "{" + string.Format("\"regular\":{{\"host\":{{\"token\":\"{0}\"}}}}", hostToken) + "}";
                    // Form body: url-encoded id and device_list pairs, followed by the product
                    // code suffix.
                    string PostData = HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(ConfigurationIniFile.GetInstance.Read("ID", "General Settings")) + "&" + HttpUtility.UrlEncode("device_list") + "=" + HttpUtility.UrlEncode(getStatusPacket) + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    string response = string.Empty;
                    bool IsSuccess = false;
                    string webEception = string.Empty;
                    using (WEBAPI myRequest = new WEBAPI(30000))
                    {
                        APIResponse objApiResp = myRequest.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.DeactivateHostToken), PostData, false, RemotePCMainUI.SubscribeBy.Deafult);
                        IsSuccess = objApiResp.IsSuccess; response = objApiResp.response; webEception = objApiResp.WebExceptionResponse;
                    }
                    if (IsSuccess)
                    {
                        if (!string.IsNullOrEmpty(response))
                        {
                            // A failed request, an empty reply or a reply without "Success" leaves
                            // HostAT in place.
                            DeactivateTokenResult deactivateTokenResult = JsonConvert.DeserializeObject<DeactivateTokenResult>(response);
                            if (deactivateTokenResult != null && deactivateTokenResult.msg.Contains("Success"))
                            {
                                ConfigurationIniFile.GetInstance.DeleteKey("HostAT", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                                Log.WriteLogFile("existing token deactivated Successfully");
                            }
                        }
                    }
                }
                else
                {
                    ConfigurationIniFile.GetInstance.DeleteKey("HostId", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                    ConfigurationIniFile.GetInstance.DeleteKey("HostPT", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ DEHT [" + e.ToString() + "]");
            }
        }
        /// <summary>
        /// Decodes a two-level reply. The outer HostConfigureJson must have status "OK" and code
        /// 200, and its message field is itself a JSON string decoded as HostConfigureMessage.
        /// </summary>
        private bool ParseConfigureHostResponse(string response, ref string errorMsg)
        {
            bool rtn = false;
            try
            {
                HostConfigureJson jsonObj = null;
                HostConfigureMessage hostConfigureMessage = null;
                try
                {
                    // An empty response or a parse failure leaves jsonObj null. The ?. checks
                    // below then fail, and the method returns false with errorMsg untouched.
                    if (!string.IsNullOrEmpty(response))
                    {
                        jsonObj = JsonConvert.DeserializeObject<HostConfigureJson>(response);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ PCHR - HCJ [" + ex.ToString() + "]");
                }
                if (jsonObj?.status == "OK" && jsonObj?.code == 200)
                {
                    string configureHostInfo = jsonObj.message;
                    try
                    {
                        if (!string.IsNullOrEmpty(configureHostInfo))
                        {
                            hostConfigureMessage = JsonConvert.DeserializeObject<HostConfigureMessage>(configureHostInfo);
                        }
                        else
                        {
                            Log.WriteLogFile("HostConfigureJson message is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ PCHR - HCM [" + ex.ToString() + "]");
                    }
                }
                if (hostConfigureMessage != null)
                {
                    // error 0 means success. Any other value returns false and passes the server's
                    // message back through errorMsg for EnableHost to match.
                    if (hostConfigureMessage.error == 0)
                    {
                        string accessToken = hostConfigureMessage.access_token;
                        string proxyToken = hostConfigureMessage.proxy_topic;
                        string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        // The access token is written under both HostAT and HostId for the current
                        // user, and proxy_topic under HostPT. A non-empty HostAT makes the next
                        // EnableHost take the update path.
                        ConfigurationIniFile.GetInstance.Write("HostAT", accessToken, username);
                        ConfigurationIniFile.GetInstance.Write("HostId", accessToken, username);
                        ConfigurationIniFile.GetInstance.Write("HostPT", proxyToken, username);

                        // The server's host description is stored four times: Base64 in
                        // ConfigurationIniFile and plain in the Unicode ini, each under Host
                        // Description and ScriptHostDesc. The constructor reads the Unicode Host
                        // Description.
                        ConfigurationIniFile.GetInstance.Write("Host Description", UnicodeConversionUtility.GetInstance.ConvertToBase64(hostConfigureMessage.host_description), "RegSettings");
                        ConfigurationIniFile.GetInstance.Write("ScriptHostDesc", UnicodeConversionUtility.GetInstance.ConvertToBase64(hostConfigureMessage.host_description), "RegSettings");

                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("ScriptHostDesc", hostConfigureMessage.host_description, "RegSettings");
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("Host Description", hostConfigureMessage.host_description, "RegSettings");
                        rtn = true;
                    }
                    else
                    {
                        errorMsg = hostConfigureMessage.message;
                        rtn = false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Configure Host : E @ ParseRegisterHostResponse : " + e.ToString());
            }
            return rtn;
        }
        /// <summary>
        /// Builds the form body for a fresh configure from stored settings plus the given
        /// description and Environment.OSVersion.
        /// </summary>
        private string GetConfigureHostPostData(string shostDesc)
        {
            string postData = string.Empty;
            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string viewer = ConfigurationIniFile.GetInstance.Read(username, "AT");
            string appPassword = ConfigurationIniFile.GetInstance.Read("AppPassword", username);
            string viewerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
            string trustedToken = ConfigurationIniFile.GetInstance.Read("TrustedToken", username);
            string machineId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string version = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            string os = Environment.OSVersion.ToString();
            // Pairs go in order token, topic_id, app_pwd, id, host_description, os, version,
            // trust_token, followed by the product code. topic_id takes the value stored under the
            // username key in the AT section, and only host_description names UTF-8 explicitly.
            postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerAT) + "&" + HttpUtility.UrlEncode("topic_id") + "=" + HttpUtility.UrlEncode(viewer) + "&" + HttpUtility.UrlEncode("app_pwd") + "=" + HttpUtility.UrlEncode(appPassword) + "&" + HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(machineId) + "&" + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(shostDesc, Encoding.UTF8) + "&" + HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode(os) + "&" + HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(version) + "&" + HttpUtility.UrlEncode("trust_token") + "=" + HttpUtility.UrlEncode(trustedToken) + SetupProductTypeMapping.GetInstance.AppendProductCode();
            return postData;
        }
        /// <summary>
        /// Marshals the message to the UI thread. The name box is refocused only when the text
        /// equals the name-exists resource string.
        /// </summary>
        private void UpdateError(string serror)
        {
            try
            {
                System.Windows.Application.Current?.Dispatcher?.Invoke((Action)delegate
                {
                    txtConfigureError.Visibility = Visibility.Visible;
                    txtConfigureError.Text = serror;
                    if (serror == GalviRio.Properties.strings.String_ComputerNameExistsTryDiffName)
                    {
                        txtComputerName.Focus();
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Loops until it can decide. With a stored HostAT it tries UpdateHostInfoScript. A name
        /// clash fails, and any other failure clears the token so the next pass does a fresh
        /// configure, never returning to the token path. A fresh configure succeeds, or fails at
        /// once on a duplicate name or a cancelled account.
        /// </summary>
        private bool EnableHost(ref string hostDesc, ref HostConfigureError errorType)
        {
            try
            {
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string hostToken = ConfigurationIniFile.GetInstance.Read("HostAT", username);
                int unauthorizedCount = 0;
                while (true)
                {
                    if (string.IsNullOrEmpty(hostToken))
                    {
                        string postData = GetConfigureHostPostData(hostDesc);
                        string errorMsg = string.Empty;
                        if (ConfigureHostComputer(postData, ref errorMsg))
                        {
                            return true;
                        }
                        // The name-exists and invalid-app-password cases are matched by substring,
                        // while the cancelled and UNAUTHORIZED cases need the whole message to
                        // match exactly.
                        if (errorMsg.Contains("Error: A host with this host_description already exists"))
                        {
                            errorType = HostConfigureError.HostDescriptionExists;
                            return false;
                        }
                        else if (errorMsg.Contains("Error: Invalid combination of username and/or app_password"))
                        {
                            Log.WriteLogFile("EnableHost failed : Invalid combination of username and/or app_password");
                            // Invalid app password, UNAUTHORIZED and unrecognised errors all bump
                            // the same counter. Twelve failed attempts in any mix end the loop,
                            // after 11 sleeps of 5000 ms, about 55 s plus request time.
                            unauthorizedCount++;
                            if (unauthorizedCount < 12)
                            {
                                System.Threading.Thread.Sleep(5000);
                                continue;
                            }
                            errorType = HostConfigureError.InvalidAppPassword;
                            return false;
                        }
                        else if (errorMsg == GalviRio.Properties.strings.String_canceled_user)
                        {
                            errorType = HostConfigureError.CanceledUser;
                            return false;
                        }
                        else if (errorMsg == "UNAUTHORIZED")
                        {
                            Log.WriteLogFile("EnableHost failed : UNAUTHORIZED");
                            unauthorizedCount++;
                            if (unauthorizedCount < 12)
                            {
                                Thread.Sleep(5000);
                                continue;
                            }
                            errorType = HostConfigureError.UnAuthorized;
                            return false;
                        }
                        else
                        {
                            Log.WriteLogFile("EnableHost failed : None");
                            unauthorizedCount++;
                            if (unauthorizedCount < 12)
                            {
                                Thread.Sleep(5000);
                                continue;
                            }
                            // errorType ends as None here, which ConfigureHost maps to the generic
                            // failure message.
                            errorType = HostConfigureError.None;
                            return false;
                        }
                    }
                    else
                    {
                        UpdateHostScriptInfoError hostInfoUpdateErrorMsg = UpdateHostScriptInfoError.None;
                        if (RemotePCMainUI.GetInstance.UpdateHostInfoScript(true, hostToken, hostDesc, ref hostInfoUpdateErrorMsg))
                        {
                            return true;
                        }
                        else
                        {
                            if (hostInfoUpdateErrorMsg == UpdateHostScriptInfoError.HostDescriptionnotavailable)
                            {
                                errorType = HostConfigureError.HostDescriptionExists;
                                return false;
                            }
                            else
                            {
                                hostToken = string.Empty;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception returns false with errorType left as the caller set it.
                Log.WriteLogFile("Configure Host : E @ EnableNonEntHost : " + e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Returns the parsed reply when the POST succeeds. Otherwise errorMsg becomes the web
        /// exception text, which EnableHost compares with strings such as "UNAUTHORIZED".
        /// </summary>
        private bool ConfigureHostComputer(string postData, ref string errorMsg)
        {
            bool rtn = false;
            try
            {
                Log.WriteLogFile("Configure Host : ConfigureHostComputerAsFresh");
                bool IsSuccess = false;
                string response = string.Empty;
                string webExceptionResponse = string.Empty;
                using (WEBAPI myRequest = new WEBAPI(30000))
                {
                    APIResponse objApiResp = myRequest.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ConfigureHost), postData, true, RemotePCMainUI.SubscribeBy.HostConfigure);
                    IsSuccess = objApiResp.IsSuccess; response = objApiResp.response; webExceptionResponse = objApiResp.WebExceptionResponse;
                }

                if (IsSuccess)
                {
                    Log.WriteLogFile("Configure Host : ConfigureHost Computer Success");
                    return ParseConfigureHostResponse(response, ref errorMsg);
                }
                else
                {
                    errorMsg = webExceptionResponse;
                    Log.WriteLogFile("Configure Host : ConfigureHost Failed : " + webExceptionResponse);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Configure Host : E @ ConfigureHost : " + e.ToString());
            }
            return rtn;
        }
        /// <summary>
        /// Rebuilds the group list the same way as the constructor, DEFAULT first, and rebinds it.
        /// Non-enterprise users are left unchanged.
        /// </summary>
        public void RefreshGroupComboBox()
        {
            try
            {
                if (IsEntUser)
                {
                    GroupsToDisplayList = RemotePCMainUI.GetInstance.GroupsList?.Select(x => x.TeamName).Where(y => y != GalviRio.Properties.strings.DEFAULT)?.ToList() ?? new List<string>();
                    GroupsToDisplayList.Insert(0, GalviRio.Properties.strings.DEFAULT);
                    cmbGroup.ItemsSource = GroupsToDisplayList;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ UpdateGroupComboBox : " + ex.ToString());
            }
        }

        #region IDisposable Support
        /// <summary>
        /// The first call only sets disposedValue; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
                return;
            }
        }
        /// <summary>
        /// Runs only if Dispose() was never called, because Dispose() suppresses finalization.
        /// </summary>
        ~ConfigureAlwaysON()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Gives the personal key box logical and keyboard focus on load for every non-enterprise
        /// user.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsEntUser)
            {
                pwPersonalKey.Focus();
                Keyboard.Focus(pwPersonalKey);
            }
        }
    }
}
