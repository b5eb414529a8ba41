/*
 * Ends a signed-in session in the main window and returns the UI to its login state. Both logout
 * handlers follow the same path: reset account values in the ini store, delete two cached host XML
 * files, clear role flags, host lists, search and group-expand state, abort the background worker
 * threads, close the host-list websocket and show the login controls. When the ini settings still
 * report ServiceType 2 or 3 with ServiceStarted 1 after DisableUnAttendedAccess runs, both
 * handlers stop early and the session stays in place. LogoutMenuItem_Click also clears per-user
 * ini sections and builds or refreshes hostCompactView as the login surface, while
 * logoutToolStripMenuItem_Click refills the main window's own login fields.
 * CloseAllPerfConnectedViewersOnLogout closes each connection in a stored machine list.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Logs out and moves login to hostCompactView. The steps run in a fixed order: UI and ini
        /// resets, the unattended-access check that can return early, role and list resets,
        /// per-user ini cleanup, thread and socket shutdown, and finally the compact view setup
        /// inside its own try. Any exception thrown outside the try blocks ends the handler at that
        /// point, and every later step is skipped.
        /// </summary>
        public void LogoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from EnableSSOLoginButton is swallowed, so a failure there cannot stop
            // the rest of the logout.
            try
            {
                EnableSSOLoginButton();
            }
            catch (Exception)
            {

            }
            ShowUpperGrid = Visibility.Visible;
            bConnectClick = false;
            RPCSuiteLog.WriteLogFile("Logout Initiated");
            UpgradeGrid.Visibility = System.Windows.Visibility.Hidden;
            FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
            optionsToolStripMenuItem.Visibility = System.Windows.Visibility.Hidden;
            FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
            // AccountStatus under "General Settings" is emptied at the start, and again later if
            // ServiceType is "2".
            ini.Write("AccountStatus", string.Empty, "General Settings");
            ComputerRemovedMessage.Visibility = System.Windows.Visibility.Hidden;

            // Both cached host description files under App.dataPath are removed, so host data from
            // this session does not stay on disk. A failing delete, for example on a locked file,
            // is not caught here and ends the handler before the settings below are reset.
            if (File.Exists(App.dataPath + "HostDescriptions.xml"))
            {
                File.Delete(App.dataPath + "HostDescriptions.xml");
            }

            if (File.Exists(App.dataPath + "HostDescRM.xml"))
            {
                File.Delete(App.dataPath + "HostDescRM.xml");
            }

            LoginErrorText.Text = string.Empty;

            // The check trims both values, so " 3 " counts as "3". On a match,
            // Logout_AlwaysON_Disable is true only for the length of the DisableUnAttendedAccess
            // call, and sw, if present, is marked with bLogout first. The settings are then read
            // again. If they still match, the call left the service settings unchanged, so the
            // cursor is reset, the options menu is shown again and the method returns with the
            // user still logged in.
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                Logout_AlwaysON_Disable = true;
                if (sw != null)
                {
                    sw.bLogout = true;
                }
                DisableUnAttendedAccess(false, true);
                Logout_AlwaysON_Disable = false;

                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

                    optionsToolStripMenuItem.Visibility = System.Windows.Visibility.Visible;

                    return;
                }
            }
            else
            {
                // Runs only when the service check fails. The one-time grids collapse and both
                // always-on grids span three columns. The same four steps also run unconditionally
                // further down, so any path that does not return early gets them.
                ShowOneTimeRPCGrid = Visibility.Collapsed;

                ShowConnectOneTimeRPCGrid = Visibility.Collapsed;

                System.Windows.Controls.Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
                System.Windows.Controls.Grid.SetColumnSpan(AlwaysOnRPCGridCompact, 3);
            }
            App.HasPasswordChanged = false;

            // Read after the unattended-access step, so the values seen here may have been changed
            // by it. Example: "2" becomes ServiceType "0" with ServiceStarted "0", and "3" becomes
            // ServiceType "1" with ServiceStarted left unchanged. Any other value is left as it
            // is.
            if (ini.Read("ServiceType", "General Settings").Trim() == "2")
            {
                ini.Write("ServiceType", "0", "General Settings");
                ini.Write("ServiceStarted", "0", "General Settings");
                ini.Write("AccountStatus", string.Empty, "General Settings");

                RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 4");
            }
            else if (ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                ini.Write("ServiceType", "1", "General Settings");
            }

            // Clears pending connection attempts and the connection-status flag, so no status
            // update from the old session is treated as still running.
            OnlineHoststryingConnection.Clear();

            updatingConnectionStatus = false;

            // ShowConfigWindow is emptied in the section named by the stored DesktopIconClick
            // username, and AllowPasswordChange is set to "0" in the section named by the
            // RPCEnterprise username. Both names must be read before Username is emptied further
            // down.
            ini.Write("Login", "false", "DesktopIconClick");
            ini.Write("ShowConfigWindow", "", ini.Read("Username", "DesktopIconClick"));
            ini.Write("AllowPasswordChange", "0", ini.Read("Username", "RPCEnterprise"));
            // The JSON registration flag is cleared only when App.ProductName matches this exact
            // literal; other product names skip the call.
            if ("RemotePC" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
            }
            // Every role flag is reset and the plan description is emptied, so the next login
            // starts with no role from this session.
            ViewerLoggedIn = false;
            App.IsSubUser = false;
            App.IsUser = false;
            App.IsSubAdmin = false;
            App.IsSuperAdmin = false;
            App.IsGroupSubAdmin = false;
            App.IsGroupUser = false;
            App.UserTypePlanDescription = string.Empty;
            // GroupNamesList is cleared without a null check and must already exist, while
            // lstGroupNameID may be null. Setting ItemsSource to null detaches the combo box from
            // its group data.
            GroupNamesList.Clear();
            lstGroupNameID?.Clear();
            GroupCombobox.ItemsSource = null;
            // bSSOLogin decides which of the two login grids is visible: the SSO grid when true,
            // the username/password grid otherwise.
            if (bSSOLogin)
            {
                LoginGrid.Visibility = System.Windows.Visibility.Hidden;
                SSOLoginGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                LoginGrid.Visibility = System.Windows.Visibility.Visible;
                SSOLoginGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            // RememberKey and SaveWinCred are set to "0" on every logout that gets past the
            // service check.
            ini.Write("RememberKey", "0", "Advanced Settings");
            ini.Write("SaveWinCred", "0", "Advanced Settings");

            // Repeats the grid collapse and column span from the else branch above, so both paths
            // through the service check end with the same layout.
            ShowOneTimeRPCGrid = Visibility.Collapsed;

            ShowConnectOneTimeRPCGrid = Visibility.Collapsed;

            System.Windows.Controls.Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            System.Windows.Controls.Grid.SetColumnSpan(AlwaysOnRPCGridCompact, 3);

            ConfigureNowGrid.Visibility = System.Windows.Visibility.Hidden;
            LoggedInGrid.Visibility = System.Windows.Visibility.Hidden;
            PasswordChangedGrid.Visibility = System.Windows.Visibility.Hidden;

            // The main window switches to its logged-out labels, and the login button is enabled
            // again for the next attempt.
            ShowLoggedInLabel = System.Windows.Visibility.Collapsed;
            ShowLoginLabel = Visibility.Visible;
            LoginButton.IsEnabled = true;
            username.Visibility = System.Windows.Visibility.Visible;

            treeSearchBox.Text = string.Empty;
            Searchtext = string.Empty;

            // Group-expand state goes back to its starting values: empty lists and name, the
            // first-time flag set to true, the App flags cleared, and the icon showing the expand
            // image. This handler sets a literal tooltip, while logoutToolStripMenuItem_Click uses
            // the localized resource string.
            OnLineExpandGroupList.Clear();
            OffLineExpandGroupList.Clear();
            InSessionExpandGroupList.Clear();
            ExpandGroupName = string.Empty;
            isExpandFirstTime = true;
            App.IfGroupIsExpanded = false;
            App.IfExpandCollapseClick = false;
            _lastExpandGroupName = null;
            App.IsShowRecentlyAlways = 0;
            ExpandCollapseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
            ExpandCollapseIcon.ToolTip = "Expand all groups";


            // FinalCollection is cleared without a null check, so it must exist. The other
            // collections here use ?. and are skipped when null.
            ToMoveComputer?.Clear();
            FinalCollection.Clear();
            CanMoveComputers = false;
            Ent_ObsColGrpHostListData?.Clear();
            CompleteHostList?.Clear();

            // Only the credential fields of the active login mode are emptied: username and
            // password for a normal login, ssousername for SSO.
            if (!bSSOLogin)
            {
                username.Text = "";
                password.Password = "";
            }
            else
            {
                ssousername.Text = "";
            }
            Intellisense = false;
            UsernameIntellisense.Visibility = System.Windows.Visibility.Hidden;
            IsUserUnlockedSettings = false;

            // The tray icon gets its logout update whenever it exists. When isInstanceActive is
            // false, the preference and add-computer items are also hidden and UpdateNotifyIcon
            // receives 3.
            if (notifyIcon != null)
            {
                notifyIcon.UpdateOnLogout();
            }

            if (!isInstanceActive && notifyIcon != null)
            {

                notifyIcon.HidePreferenceMenuItem();

                notifyIcon.HideAddComputers();

                notifyIcon.UpdateNotifyIcon(3);

            }

            // The host tree is cleared and focus moves back to this window before the login fields
            // are prepared.
            ClearHostsInTree();

            this.Focus();

            HideUpgradeMenu();
            //Remember me ON
            if (ini.Read("RememberMe", "General Settings") == "1")
            {
                // With RememberMe "1", the stored DesktopIconClick username fills the compact
                // view's field. Focus then goes to password when a name exists, or to username
                // when the stored value is empty. Nothing happens here if hostCompactView is null;
                // the block further down creates the view and repeats this prefill.
                if (!bSSOLogin)
                {
                    if (hostCompactView != null)
                    {
                        hostCompactView.username.Text = ini.Read("Username", "DesktopIconClick");
                        if (!string.IsNullOrEmpty(hostCompactView.username.Text.ToString()))
                        {
                            hostCompactView.password.Focus();
                        }
                        else
                        {
                            hostCompactView.username.Focus();
                        }
                    }
                }
                else if (hostCompactView != null)
                {
                    hostCompactView.ssousername.Text = ini.Read("Username", "DesktopIconClick");
                    hostCompactView.ssousername.Focus();
                }
            }
            //Remember me Off
            else
            {
                // With RememberMe off, only focus is set, and the ?. skips this when
                // hostCompactView is null.
                if (!bSSOLogin)
                {
                    hostCompactView?.username.Focus();
                }
                else
                {
                    hostCompactView?.ssousername.Focus();
                }
            }
            try
            {
                // Hides the compact view's connection-permission panel. A failure is logged and
                // logout continues.
                if (hostCompactView != null)
                {
                    hostCompactView.RPCConnectionPermissionPanel.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ LMC [" + ex.ToString() + "]");
            }

            // The username is read before any Username reset, so the per-user section below is the
            // one for the user who is logging out.
            string userName = ini.Read("Username", "DesktopIconClick");

            // The user's section loses HostAT, HostId, HostPT, "WOL Updated", update_group_details
            // and ConnectButtonClickTime. The "AT" section loses ViewerAT and the entry keyed by
            // the username. A write failure is logged and the remaining logout steps still run.
            try
            {
                //disconnect time clear the old details
                ini.Write("HostAT", string.Empty, userName);
                ini.Write("HostId", string.Empty, userName);
                ini.Write("HostPT", string.Empty, userName);
                ini.Write("WOL Updated", string.Empty, userName);
                ini.Write("update_group_details", string.Empty, userName);
                ini.Write("ConnectButtonClickTime", string.Empty, userName);
                ini.Write("ViewerAT", string.Empty, "AT");
                ini.Write(userName, string.Empty, "AT");
                RPCSuiteLog.WriteLogFile("Cleared the user details");

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while deleting ini entires [" + ex.ToString() + "]");
            }

            UsernameIntellisense.Visibility = System.Windows.Visibility.Hidden;

            // Each worker thread is aborted only when it exists and IsAlive is true, so threads
            // that were never created, never started or have already finished are skipped.
            // Thread.Abort raises ThreadAbortException inside the target thread.
            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
            {
                RemoveHostReceiveEventthread.Abort();
            }

            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
            {
                ChangePersonalKeyEventThread.Abort();
            }

            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
            {
                EndSessionReceiveEventthread.Abort();
            }

            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
            {
                SuiteWebsocketForRefreshThread.Abort();
            }

            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
            {
                AccessTokenCheckThread.Abort();
            }

            if (SuitePingThread != null && SuitePingThread.IsAlive)
            {
                SuitePingThread.Abort();
            }

            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
            {
                RenameReceiveEventthread.Abort();
            }

            if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
            {
                SendMessageToHostEventthread.Abort();
            }

            // The host-list socket is closed only while isConnected is true, but the field is set
            // to null in every case, so no reference to the old socket remains.
            if (webSockForHostList != null)
            {
                if (webSockForHostList.isConnected)
                {
                    webSockForHostList.CloseConnection();
                }
                webSockForHostList = null;
            }

            LogoutMenu.Visibility = Visibility.Hidden;

            // SelectedNodes may be null and is skipped then. GeneralRefreshForXaml(false) runs
            // after all the state above has been cleared.
            SelectedNodes?.Clear();

            GeneralRefreshForXaml(false);

            // OverrideCursor is application-wide, so setting it to Arrow replaces any override
            // cursor that is still active.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

            RPCSuiteLog.WriteLogFile("Logged out");

            // Session-ID controls return to their empty, enabled state, with the session button
            // hidden and the disabled-connect indicator shown.
            SessionBtn.Visibility = System.Windows.Visibility.Hidden;
            DisableConnect.Visibility = System.Windows.Visibility.Visible;
            SessionIdBox.IsEnabled = true;
            SessionIdBox.Text = string.Empty;
            SessionIDIntellisense.Visibility = System.Windows.Visibility.Hidden;

            // Dispatcher.Invoke runs the two Hidden assignments synchronously on the UI thread.
            // The ?. chain skips them when there is no current Application.
            Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                CertificateErrorMessage.Visibility = Visibility.Hidden;
                LocalProxyErrorMessage.Visibility = Visibility.Hidden;
            }));

            try
            {
                // When no compact view exists, one is created with this window as its argument. It
                // then gets the username prefill, checkbox state, label truncation and login-mode
                // visibilities, and is shown before sw, if present, is closed.
                if (hostCompactView == null)
                {
                    hostCompactView = new HostCompactView(this);
                    RPCSuiteLog.WriteLogFile("5");

                    if (ini.Read("RememberMe", "General Settings") == "1")
                    {
                        hostCompactView.username.Text = ini.Read("Username", "DesktopIconClick");
                        if (!string.IsNullOrEmpty(hostCompactView.username.Text.ToString()))
                        {
                            hostCompactView.password.Focus();

                            Keyboard.Focus(hostCompactView.password);
                        }
                        else
                        {
                            hostCompactView.username.Focus();

                            Keyboard.Focus(hostCompactView.username);
                        }
                    }
                    //Remember me off
                    else
                    {
                        hostCompactView.username.Focus();
                        Keyboard.Focus(hostCompactView.username);

                    }
                    // The checkbox is checked when RememberMe is "1" or missing/empty and
                    // unchecked when it is "0". Any other value leaves the checkbox's current
                    // state.
                    string CompactRemPassState = ini.Read("RememberMe", "General Settings");
                    if (CompactRemPassState == "1" || string.IsNullOrEmpty(CompactRemPassState))
                    {

                        hostCompactView.Remember_CheckBox.IsChecked = true;
                    }
                    else if (CompactRemPassState == "0")
                    {

                        hostCompactView.Remember_CheckBox.IsChecked = false;
                    }

                    // Example: a 20-character NewToRPC text exceeds 17, so it becomes its first 14
                    // characters plus "...", 17 in total. A text of exactly 17 characters is left
                    // unchanged.
                    if (hostCompactView.NewToRPC.Text.Length > 17)
                    {
                        string NewToRPCString = hostCompactView.NewToRPC.Text.Substring(0, 14);
                        hostCompactView.NewToRPC.Text = NewToRPCString + "...";
                    }
                    else
                    {
                        hostCompactView.NewToRPC.Text = hostCompactView.NewToRPC.Text;
                    }

                    // The checkbox Content is shortened to 11 characters plus "..." when it is
                    // longer than 11. A null Content would throw here, be caught by the final
                    // catch and skip every step after it.
                    if (hostCompactView.Remember_CheckBox.Content.ToString().Length > 11)
                    {
                        string rememberString = hostCompactView.Remember_CheckBox.Content.ToString().Substring(0, 11);
                        hostCompactView.Remember_CheckBox.Content = rememberString + "...";
                    }
                    else
                    {
                        hostCompactView.Remember_CheckBox.Content = hostCompactView.Remember_CheckBox.Content;
                    }

                    // Thresholds and cut lengths differ per label. ForgotPasswordLabel longer than
                    // 17 keeps 13 characters, SSOLabel longer than 23 keeps 23, and
                    // ForgotPasswordLabel1 longer than 11 keeps 12, which is safe because a length
                    // above 11 is at least 12. For example, a 15-character ForgotPasswordLabel1
                    // becomes 12 characters plus "...", 15 in total.
                    if (hostCompactView.ForgotPasswordLabel.Text.Length > 17)
                    {
                        string forgotPasswordString = hostCompactView.ForgotPasswordLabel.Text.ToString().Substring(0, 13);
                        hostCompactView.ForgotPasswordLabel.Text = forgotPasswordString + "...";
                    }
                    else
                    {
                        hostCompactView.ForgotPasswordLabel.Text = hostCompactView.ForgotPasswordLabel.Text;
                    }

                    if (hostCompactView.SSOLabel.Text.Length > 23)
                    {
                        string ssoString = hostCompactView.SSOLabel.Text.ToString().Substring(0, 23);
                        hostCompactView.SSOLabel.Text = ssoString + "...";
                    }
                    else
                    {
                        hostCompactView.SSOLabel.Text = hostCompactView.SSOLabel.Text;
                    }

                    if (hostCompactView.ForgotPasswordLabel1.Text.Length > 11)
                    {
                        string forgotPasswordString1 = hostCompactView.ForgotPasswordLabel1.Text.ToString().Substring(0, 12);
                        hostCompactView.ForgotPasswordLabel1.Text = forgotPasswordString1 + "...";
                    }
                    else
                    {
                        hostCompactView.ForgotPasswordLabel1.Text = hostCompactView.ForgotPasswordLabel1.Text;
                    }

                    // The compact view is put into login mode: the login and sign-up grids are
                    // shown and the logout, configure, feedback, trial and sub-user grids are
                    // hidden. Show comes before sw.Close, so a visible window exists when sw
                    // closes.
                    hostCompactView.LoginGrid.Visibility = System.Windows.Visibility.Visible;
                    hostCompactView.UpgradeGrid.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.SignUpNowGrid.Visibility = System.Windows.Visibility.Visible;
                    hostCompactView.LogoutMenu.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.ConfigureRemoteAccess.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.FeedbackGrid.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;

                    hostCompactView.SubUserSubAdminGrid.Visibility = System.Windows.Visibility.Hidden;

                    hostCompactView.Show();
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
                else
                {
                    // An existing compact view goes through the same preparation. In addition, a
                    // RememberMe of "0" empties both credential fields, PreferenceGrid is hidden,
                    // and the stored Username is emptied at the end.
                    if (ini.Read("RememberMe", "General Settings") == "1")
                    {
                        hostCompactView.username.Text = ini.Read("Username", "DesktopIconClick");
                        if (!string.IsNullOrEmpty(hostCompactView.username.Text.ToString()))
                        {
                            hostCompactView.username.Text = ini.Read("Username", "DesktopIconClick");
                            hostCompactView.password.Focus();

                            Keyboard.Focus(hostCompactView.password);



                        }
                        else
                        {
                            hostCompactView.username.Focus();

                            Keyboard.Focus(hostCompactView.username);


                        }
                    }
                    //Remember me off
                    else
                    {
                        hostCompactView.username.Focus();

                        Keyboard.Focus(hostCompactView.username);

                    }
                    string CompactRemPassState = ini.Read("RememberMe", "General Settings");
                    if (CompactRemPassState == "1" || string.IsNullOrEmpty(CompactRemPassState))
                    {

                        hostCompactView.Remember_CheckBox.IsChecked = true;
                    }
                    else if (CompactRemPassState == "0")
                    {

                        // Only the existing-view branch wipes the fields on "0", since a newly
                        // created view has not been filled in this call.
                        hostCompactView.Remember_CheckBox.IsChecked = false;
                        hostCompactView.username.Text = string.Empty;
                        hostCompactView.password.Password = string.Empty;
                        hostCompactView.username.Focus();

                        Keyboard.Focus(hostCompactView.username);


                    }

                    if (hostCompactView.NewToRPC.Text.Length > 17)
                    {
                        string NewToRPCString = hostCompactView.NewToRPC.Text.Substring(0, 14);
                        hostCompactView.NewToRPC.Text = NewToRPCString + "...";
                    }
                    else
                    {
                        hostCompactView.NewToRPC.Text = hostCompactView.NewToRPC.Text;
                    }

                    if (hostCompactView.Remember_CheckBox.Content.ToString().Length > 11)
                    {
                        string rememberString = hostCompactView.Remember_CheckBox.Content.ToString().Substring(0, 11);
                        hostCompactView.Remember_CheckBox.Content = rememberString + "...";
                    }
                    else
                    {
                        hostCompactView.Remember_CheckBox.Content = hostCompactView.Remember_CheckBox.Content;
                    }

                    if (hostCompactView.ForgotPasswordLabel.Text.Length > 17)
                    {
                        string forgotPasswordString = hostCompactView.ForgotPasswordLabel.Text.ToString().Substring(0, 13);
                        hostCompactView.ForgotPasswordLabel.Text = forgotPasswordString + "...";
                    }
                    else
                    {
                        hostCompactView.ForgotPasswordLabel.Text = hostCompactView.ForgotPasswordLabel.Text;
                    }

                    if (hostCompactView.SSOLabel.Text.Length > 23)
                    {
                        string ssoString = hostCompactView.SSOLabel.Text.ToString().Substring(0, 23);
                        hostCompactView.SSOLabel.Text = ssoString + "...";
                    }
                    else
                    {
                        hostCompactView.SSOLabel.Text = hostCompactView.SSOLabel.Text;
                    }

                    if (hostCompactView.ForgotPasswordLabel1.Text.Length > 11)
                    {
                        string forgotPasswordString1 = hostCompactView.ForgotPasswordLabel1.Text.ToString().Substring(0, 12);
                        hostCompactView.ForgotPasswordLabel1.Text = forgotPasswordString1 + "...";
                    }
                    else
                    {
                        hostCompactView.ForgotPasswordLabel1.Text = hostCompactView.ForgotPasswordLabel1.Text;
                    }

                    hostCompactView.LoginGrid.Visibility = System.Windows.Visibility.Visible;
                    hostCompactView.UpgradeGrid.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.SignUpNowGrid.Visibility = System.Windows.Visibility.Visible;
                    hostCompactView.LogoutMenu.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.ConfigureRemoteAccess.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.FeedbackGrid.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.PreferenceGrid.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.SubUserSubAdminGrid.Visibility = System.Windows.Visibility.Hidden;
                    hostCompactView.SubUserSubAdminGrid.Visibility = System.Windows.Visibility.Hidden;

                    hostCompactView.Show();
                    if (sw != null)
                    {
                        sw.Close();
                    }
                    // Username under DesktopIconClick is emptied only in this branch and after its
                    // last read here. The newly-created-view branch leaves it stored.
                    ini.Write("Username", string.Empty, "DesktopIconClick");
                }
                // Both branches end here. The password is always emptied, and focus goes to
                // password if a username is filled in, otherwise to username. This replaces any
                // focus set earlier in the method.
                hostCompactView.password.Password = string.Empty;
                if (!string.IsNullOrEmpty(hostCompactView.username.Text.ToString()))
                {
                    hostCompactView.password.Focus();

                    Keyboard.Focus(hostCompactView.password);
                }
                else
                {
                    hostCompactView.username.Focus();

                    Keyboard.Focus(hostCompactView.username);
                }
            }

            catch (Exception ex)
            {
                // Any exception in the compact view setup is logged. By this point all session
                // state has already been cleared.
                RPCSuiteLog.WriteLogFile("E@: LogoutMenu " + ex);
            }
            return;
        }
        /// <summary>
        /// Reads perf_machine_list from the perf_multiple_conn section of HostDesc.ini. Each
        /// '|'-separated item has the machine ID as the text before its first comma. Example:
        /// "A1,x|B2,y" gives "A1" and "B2", and each is closed with ClosePeformanceConnection and
        /// then passed to UpdateConnectedViewerList.
        /// </summary>
        private void CloseAllPerfConnectedViewersOnLogout()
        {
            try
            {
                RPCSuiteLog.WriteLogFile("CloseAllPerfConnectedViewersOnLogout method Called.");
                var iniFile1 = new IniFileForUnicode("HostDesc.ini");
                string perfMachineList = iniFile1.ReadUnicodeData("perf_machine_list", "perf_multiple_conn");

                RPCSuiteLog.WriteLogFile("perf_MachineList " + perfMachineList);
                if (!string.IsNullOrEmpty(perfMachineList))
                {
                    // Split never returns null, and item.Split(',') always has at least one
                    // element. An empty item, such as one from a trailing '|', therefore gives an
                    // empty ID and is skipped.
                    string[] pml = perfMachineList.Split('|');
                    if (pml != null)
                    {
                        foreach (string item in pml)
                        {
                            string perfMachineId = string.Empty;
                            try
                            {
                                perfMachineId = item.Split(',')[0];
                            }
                            catch (Exception)
                            {

                            }
                            // An exception from either call for one ID reaches the outer catch,
                            // which logs it. IDs later in the list are then not processed.
                            if (!string.IsNullOrEmpty(perfMachineId))
                            {
                                ClosePeformanceConnection(perfMachineId);
                                UpdateConnectedViewerList(perfMachineId);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E@: CloseAllPerfConnectedViewersOnLogout " + ex);
            }
        }
        /// <summary>
        /// Runs the same logout sequence as LogoutMenuItem_Click, with these differences: a null
        /// sender changes the DisableUnAttendedAccess argument, ShowConfigWindow,
        /// AllowPasswordChange, the registration JSON and the per-user HostAT-type entries are not
        /// touched, the main window's own login fields are refilled, and hostCompactView is never
        /// used.
        /// </summary>
        private void logoutToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EnableSSOLoginButton();
            }
            catch (Exception)
            {

            }
            ShowUpperGrid = Visibility.Visible;
            bConnectClick = false;
            RPCSuiteLog.WriteLogFile("Logout Initiated");
            UpgradeGrid.Visibility = System.Windows.Visibility.Hidden;
            FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
            optionsToolStripMenuItem.Visibility = System.Windows.Visibility.Hidden;
            FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
            ini.Write("AccountStatus", string.Empty, "General Settings");
            ComputerRemovedMessage.Visibility = System.Windows.Visibility.Hidden;

            if (File.Exists(App.dataPath + "HostDescriptions.xml"))
            {
                File.Delete(App.dataPath + "HostDescriptions.xml");
            }

            if (File.Exists(App.dataPath + "HostDescRM.xml"))
            {
                File.Delete(App.dataPath + "HostDescRM.xml");
            }

            LoginErrorText.Text = string.Empty;

            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                Logout_AlwaysON_Disable = true;
                if (sw != null)
                {
                    sw.bLogout = true;
                }

                // A null sender, which a direct call from code can pass, makes the first
                // DisableUnAttendedAccess argument true. A menu click passes false, as
                // LogoutMenuItem_Click always does.
                if (sender == null)
                {
                    DisableUnAttendedAccess(true, true);
                }
                else
                {
                    DisableUnAttendedAccess(false, true);
                }


                Logout_AlwaysON_Disable = false;

                // The same second read as in LogoutMenuItem_Click. If the service settings still
                // match, the user stays logged in and the method returns.
                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

                    optionsToolStripMenuItem.Visibility = System.Windows.Visibility.Visible;

                    return;
                }
            }
            else
            {
                ShowOneTimeRPCGrid = Visibility.Collapsed;

                ShowConnectOneTimeRPCGrid = Visibility.Collapsed;

                System.Windows.Controls.Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
                System.Windows.Controls.Grid.SetColumnSpan(AlwaysOnRPCGridCompact, 3);
            }
            App.HasPasswordChanged = false;

            // Same ServiceType transition: "2" becomes "0" with ServiceStarted "0", and "3"
            // becomes "1".
            if (ini.Read("ServiceType", "General Settings").Trim() == "2")
            {
                ini.Write("ServiceType", "0", "General Settings");
                ini.Write("ServiceStarted", "0", "General Settings");
                ini.Write("AccountStatus", string.Empty, "General Settings");

                RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 4");
            }
            else if (ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                ini.Write("ServiceType", "1", "General Settings");
            }

            OnlineHoststryingConnection.Clear();

            updatingConnectionStatus = false;

            // Only the Login flag is written here. The per-user ShowConfigWindow and
            // AllowPasswordChange entries keep their values in this handler.
            ini.Write("Login", "false", "DesktopIconClick");
            ViewerLoggedIn = false;
            App.IsSubUser = false;
            App.IsUser = false;
            App.IsSubAdmin = false;
            App.IsSuperAdmin = false;
            App.IsGroupSubAdmin = false;
            App.IsGroupUser = false;
            App.UserTypePlanDescription = string.Empty;
            GroupNamesList.Clear();
            lstGroupNameID?.Clear();
            GroupCombobox.ItemsSource = null;
            if (bSSOLogin)
            {
                LoginGrid.Visibility = System.Windows.Visibility.Hidden;
                SSOLoginGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                LoginGrid.Visibility = System.Windows.Visibility.Visible;
                SSOLoginGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            ini.Write("RememberKey", "0", "Advanced Settings");
            ini.Write("SaveWinCred", "0", "Advanced Settings");

            ShowOneTimeRPCGrid = Visibility.Collapsed;

            ShowConnectOneTimeRPCGrid = Visibility.Collapsed;

            System.Windows.Controls.Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            System.Windows.Controls.Grid.SetColumnSpan(AlwaysOnRPCGridCompact, 3);

            ConfigureNowGrid.Visibility = System.Windows.Visibility.Hidden;
            LoggedInGrid.Visibility = System.Windows.Visibility.Hidden;
            PasswordChangedGrid.Visibility = System.Windows.Visibility.Hidden;

            ShowLoggedInLabel = System.Windows.Visibility.Collapsed;
            ShowLoginLabel = Visibility.Visible;
            LoginButton.IsEnabled = true;
            username.Visibility = System.Windows.Visibility.Visible;

            treeSearchBox.Text = string.Empty;
            Searchtext = string.Empty;

            OnLineExpandGroupList.Clear();
            OffLineExpandGroupList.Clear();
            InSessionExpandGroupList.Clear();
            ExpandGroupName = string.Empty;
            isExpandFirstTime = true;
            App.IfGroupIsExpanded = false;
            App.IfExpandCollapseClick = false;
            _lastExpandGroupName = null;
            App.IsShowRecentlyAlways = 0;
            ExpandCollapseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
            // The tooltip comes from the localized resources, so it follows the UI language.
            ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_ExpandGroups;


            ToMoveComputer?.Clear();
            FinalCollection.Clear();
            CanMoveComputers = false;
            Ent_ObsColGrpHostListData?.Clear();
            CompleteHostList?.Clear();

            // Empties the credentials of the active login mode before the RememberMe prefill below
            // can refill the username.
            if (!bSSOLogin)
            {
                username.Text = "";
                password.Password = "";
            }
            else
            {
                ssousername.Text = "";
            }
            Intellisense = false;
            UsernameIntellisense.Visibility = System.Windows.Visibility.Hidden;
            IsUserUnlockedSettings = false;

            if (notifyIcon != null)
            {
                notifyIcon.UpdateOnLogout();
            }

            if (!isInstanceActive && notifyIcon != null)
            {

                notifyIcon.HidePreferenceMenuItem();

                notifyIcon.HideAddComputers();

                notifyIcon.UpdateNotifyIcon(3);

            }

            ClearHostsInTree();

            this.Focus();

            HideUpgradeMenu();
            //Remember me ON
            if (ini.Read("RememberMe", "General Settings") == "1")
            {
                // With RememberMe "1", this window's own username or ssousername field is filled
                // from the stored DesktopIconClick username. For a normal login, focus goes to
                // password when the name is non-empty.
                if (!bSSOLogin)
                {
                    username.Text = ini.Read("Username", "DesktopIconClick");
                    if (!string.IsNullOrEmpty(username.Text.ToString()))
                    {
                        password.Focus();
                    }
                    else
                    {
                        username.Focus();
                    }
                }
                else
                {
                    ssousername.Text = ini.Read("Username", "DesktopIconClick");
                    ssousername.Focus();
                }
            }
            //Remember me Off
            else
            {
                if (!bSSOLogin)
                {
                    username.Focus();
                }
                else
                {
                    ssousername.Focus();
                }
            }


            // Username is emptied after the prefill above has read it, so the field keeps the name
            // even though the stored value is now empty.
            ini.Write("Username", string.Empty, "DesktopIconClick");

            UsernameIntellisense.Visibility = System.Windows.Visibility.Hidden;

            // The same eight workers as in LogoutMenuItem_Click are aborted when they exist and
            // are alive.
            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
            {
                RemoveHostReceiveEventthread.Abort();
            }

            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
            {
                ChangePersonalKeyEventThread.Abort();
            }

            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
            {
                EndSessionReceiveEventthread.Abort();
            }

            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
            {
                SuiteWebsocketForRefreshThread.Abort();
            }

            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
            {
                AccessTokenCheckThread.Abort();
            }

            if (SuitePingThread != null && SuitePingThread.IsAlive)
            {
                SuitePingThread.Abort();
            }

            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
            {
                RenameReceiveEventthread.Abort();
            }

            if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
            {
                SendMessageToHostEventthread.Abort();
            }

            // The socket is closed only while connected, and the field is cleared in every case.
            if (webSockForHostList != null)
            {
                if (webSockForHostList.isConnected)
                {
                    webSockForHostList.CloseConnection();
                }
                webSockForHostList = null;
            }

            LogoutMenu.Visibility = Visibility.Hidden;

            SelectedNodes?.Clear();

            GeneralRefreshForXaml(false);

            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

            RPCSuiteLog.WriteLogFile("Logged out");

            SessionBtn.Visibility = System.Windows.Visibility.Hidden;
            DisableConnect.Visibility = System.Windows.Visibility.Visible;
            SessionIdBox.IsEnabled = true;
            SessionIdBox.Text = string.Empty;
            SessionIDIntellisense.Visibility = System.Windows.Visibility.Hidden;

            // Hides the certificate and proxy error messages synchronously on the UI thread. This
            // is the last step; the early return above is the only other way out of this handler.
            Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                CertificateErrorMessage.Visibility = Visibility.Hidden;
                LocalProxyErrorMessage.Visibility = Visibility.Hidden;
            }));
        }
    }
}
