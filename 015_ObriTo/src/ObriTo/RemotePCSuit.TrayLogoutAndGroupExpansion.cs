/*
 * Signs the user out of the main window in two ways and keeps track of which host groups are
 * expanded in the grouped computer tree. One way is a logout triggered by a single-sign-on
 * settings change; the other is a logout chosen from the tray. Both logout routines do the same
 * core work: they hide the account grids, delete the cached host description files and reset the
 * static role flags on App. They also empty the login fields, abort the background event threads,
 * close the host-list websocket and finish with GeneralRefreshForXaml(false). The expansion
 * helpers keep one list of expanded group names for each of four views, picking the list by
 * mapping the localized text in SelectedListName to a code from "1" to "4", then set IsExpanded on
 * the matching group rows of Ent_ObsColGrpHostListData. Two date helpers turn server timestamp
 * strings into a sortable digit string or a DateTime and fall back on a default when parsing
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.ServiceProcess;
using System.Linq;
using System.ComponentModel;
using System.Web;
using Cursors = System.Windows.Input.Cursors;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Logs out in place after an SSO settings change, leaving this window shown and switching
        /// it to the plain or SSO login grid according to bSSOLogin. Unlike logoutFromTray, it
        /// leaves the ServiceType and ServiceStarted ini values alone and does not touch
        /// hostCompactView. It also clears the group, move and host collections and aborts
        /// SSOChangeEventThread.
        /// </summary>
        private void LogoutForSSOSettingsChanged()
        {
            // A failure in EnableSSOLoginButton is ignored so that the rest of the logout still
            // runs.
            try
            {
                EnableSSOLoginButton();
            }
            catch (Exception)
            {
            }

            bConnectClick = false;
            RPCSuiteLog.WriteLogFile("Logout Initiated");
            UpgradeGrid.Visibility = Visibility.Hidden;
            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Hidden;
            optionsToolStripMenuItem.Visibility = Visibility.Hidden;
            FreeTrialGrid.Visibility = Visibility.Hidden;
            // Blanks the stored account status in the "General Settings" section, so no status
            // from the signed-out account stays in the ini file.
            ini.Write("AccountStatus", string.Empty, "General Settings");
            ComputerRemovedMessage.Visibility = Visibility.Hidden;
            // Both host description caches are deleted only when present. The path is built by
            // plain string concatenation, so App.dataPath has to end with a directory separator
            // for these names to land inside that folder.
            if (File.Exists(App.dataPath + "HostDescriptions.xml"))
            {
                File.Delete(App.dataPath + "HostDescriptions.xml");
            }

            if (File.Exists(App.dataPath + "HostDescRM.xml"))
            {
                File.Delete(App.dataPath + "HostDescRM.xml");
            }

            LoginErrorText.Text = string.Empty;
            // With the one-time panels collapsed, both always-on grids are stretched across three
            // columns so the always-on list fills the width the one-time panels used.
            ShowOneTimeRPCGrid = Visibility.Collapsed;
            ShowConnectOneTimeRPCGrid = Visibility.Collapsed;
            Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            Grid.SetColumnSpan(AlwaysOnRPCGridCompact, 3);
            // Drops the hosts that were mid-connection and clears the updating flag, so connection
            // status work from the old session is no longer tracked.
            OnlineHoststryingConnection.Clear();
            updatingConnectionStatus = false;
            ini.Write("Login", "false", "DesktopIconClick");
            // Open viewers are closed while the session state still exists, before the role flags
            // and collections below are reset.
            CloseAllPerfConnectedViewersOnLogout();
            // The codec JSON registration flag is only marked invalid for one specific
            // App.ProductName value; other product names skip it.
            if ("RemotePC" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
            }

            // The role flags live on App and are shared across windows, so all four are cleared
            // here to keep no role from the old account for the next login.
            ViewerLoggedIn = false;
            App.IsSubUser = false;
            App.IsUser = false;
            App.IsSubAdmin = false;
            App.IsSuperAdmin = false;
            App.UserTypePlanDescription = string.Empty;
            // GroupNamesList is dereferenced directly and must exist, while lstGroupNameID is
            // null-checked and may not have been created yet.
            GroupNamesList.Clear();
            lstGroupNameID?.Clear();
            GroupCombobox.ItemsSource = null;
            // bSSOLogin decides which of the two login grids becomes visible; the other is hidden
            // so only one login form shows.
            if (bSSOLogin)
            {
                LoginGrid.Visibility = Visibility.Hidden;
                SSOLoginGrid.Visibility = Visibility.Visible;
            }
            else
            {
                LoginGrid.Visibility = Visibility.Visible;
                SSOLoginGrid.Visibility = Visibility.Hidden;
            }

            ShowOneTimeRPCGrid = Visibility.Collapsed;
            ShowConnectOneTimeRPCGrid = Visibility.Collapsed;
            Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            Grid.SetColumnSpan(AlwaysOnRPCGridCompact, 3);
            ConfigureNowGrid.Visibility = Visibility.Hidden;
            LoggedInGrid.Visibility = Visibility.Hidden;
            PasswordChangedGrid.Visibility = Visibility.Hidden;
            ShowLoggedInLabel = Visibility.Collapsed;
            ShowLoginLabel = Visibility.Visible;
            LoginButton.IsEnabled = true;
            username.Visibility = Visibility.Visible;
            treeSearchBox.Text = string.Empty;
            Searchtext = string.Empty;
            // Resets the expansion memory. The online, offline and in-session name lists are
            // emptied, and isExpandFirstTime is set to true so the default branch of
            // CheckForExpandTreeViewItem may expand the recently accessed group again. The header
            // icon and tooltip go back to the expand state.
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
            ExpandCollapseIcon.ToolTip = Properties.strings.String_ExpandGroups;

            // ToMoveComputer, Ent_ObsColGrpHostListData and CompleteHostList are null-checked
            // before clearing; FinalCollection is cleared directly and must already exist.
            ToMoveComputer?.Clear();
            FinalCollection.Clear();
            CanMoveComputers = false;
            Ent_ObsColGrpHostListData?.Clear();
            CompleteHostList?.Clear();

            // Only the fields of the active login mode are emptied: username and password for
            // plain login, or ssousername for SSO.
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
            UsernameIntellisense.Visibility = Visibility.Hidden;
            if (notifyIcon != null)
            {
                notifyIcon.UpdateOnLogout();
            }

            // When isInstanceActive is false, the preference and add-computer tray items are
            // hidden as well and the tray icon is switched with UpdateNotifyIcon(3).
            if (!isInstanceActive && notifyIcon != null)
            {
                notifyIcon.HidePreferenceMenuItem();
                notifyIcon.HideAddComputers();
                notifyIcon.UpdateNotifyIcon(3);
            }

            ClearHostsInTree();

            this.Focus();
            HideUpgradeMenu();
            // With RememberMe set to "1", the saved username from the DesktopIconClick section is
            // put back. Focus goes to the password box when a name was restored, and to the
            // username box when it was empty. In SSO mode, focus goes to ssousername in every
            // case.
            if (ini.Read("RememberMe", "General Settings") == "1")
            {
                if (!bSSOLogin)
                {
                    username.Text = ini.Read("Username", "DesktopIconClick");
                    if (!String.IsNullOrEmpty(username.Text.ToString()))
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
            else if (!bSSOLogin)
            {
                username.Focus();
            }
            else
            {
                ssousername.Focus();
            }

            UsernameIntellisense.Visibility = Visibility.Hidden;

            // Each background thread is aborted only when it has been created and is still
            // running. The null and IsAlive checks keep a never-started or finished thread from
            // being touched.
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

            // The host-list websocket is closed only if connected, and the field is set to null in
            // both cases, so nothing from this session is reused afterwards.
            if (webSockForHostList != null)
            {
                if (webSockForHostList.isConnected)
                {
                    webSockForHostList.CloseConnection();
                }

                webSockForHostList = null;
            }

            // SSOChangeEventThread is aborted only in this SSO-change logout; logoutFromTray
            // leaves it running.
            if (SSOChangeEventThread != null && SSOChangeEventThread.IsAlive)
            {
                SSOChangeEventThread.Abort();
            }

            LogoutMenu.Visibility = Visibility.Hidden;
            SelectedNodes?.Clear();
            // After the UI refresh, the cursor override is set to the arrow so no busy cursor left
            // by the logout work remains.
            GeneralRefreshForXaml(false);
            Mouse.OverrideCursor = Cursors.Arrow;
            RPCSuiteLog.WriteLogFile("Logged out for SSO account change");
            // The two error banners are hidden through the application dispatcher, which runs the
            // lambda on the UI thread. The null-conditional calls skip this step when
            // Application.Current is null, for example while the application is shutting down.
            System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
            {
                CertificateErrorMessage.Visibility = Visibility.Hidden;
                LocalProxyErrorMessage.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// Logs out from the tray menu and updates both this window and hostCompactView. It
        /// rewrites the host service settings, resets RememberKey and SaveWinCred, and aborts the
        /// same background threads as the SSO logout except SSOChangeEventThread. For plain login,
        /// this window is hidden and the compact view becomes the login surface; for SSO, this
        /// window stays and shows its SSO grid.
        /// </summary>
        public void logoutFromTray(object sender, RoutedEventArgs e)
        {
            try
            {
                EnableSSOLoginButton();
            }
            catch (Exception)
            {
            }

            UpgradeGrid.Visibility = Visibility.Hidden;
            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Hidden;
            FreeTrialGrid.Visibility = Visibility.Hidden;
            // The compact view has its own copies of the upgrade and free-trial grids, so they are
            // hidden here as well.
            hostCompactView.UpgradeGrid.Visibility = Visibility.Hidden;
            hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Hidden;
            hostCompactView.FreeTrialGrid.Visibility = Visibility.Hidden;
            ini.Write("AccountStatus", string.Empty, "General Settings");
            ComputerRemovedMessage.Visibility = Visibility.Hidden;
            if (File.Exists(App.dataPath + "HostDescriptions.xml"))
            {
                File.Delete(App.dataPath + "HostDescriptions.xml");
            }

            if (File.Exists(App.dataPath + "HostDescRM.xml"))
            {
                File.Delete(App.dataPath + "HostDescRM.xml");
            }

            hostCompactView.LoginErrorText.Text = string.Empty;
            App.HasPasswordChanged = false;
            // Keeps the host service marked active when ServiceType is "2", or when it is "3" with
            // ServiceStarted "1"; values are trimmed first. For example, " 3 " with ServiceStarted
            // "1" becomes type "2" started "1". Type "2" with ServiceStarted "0" is forced to
            // started "1". Type "3" with ServiceStarted "0", or any other type, becomes "0" and
            // "0".
            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || (ini.Read("ServiceType", "General Settings").Trim() == "3" && ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
            {
                ini.Write("ServiceStarted", "1", "General Settings");
                ini.Write("ServiceType", "2", "General Settings");

                // For one specific App.ProductName value, the codec JSON also records the machine
                // as a configured host with valid registration.
                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                    CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                    RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid at Logout from Tray - Service Started, Type 2");
                }
            }
            else
            {

                ini.Write("ServiceStarted", "0", "General Settings");
                ini.Write("ServiceType", "0", "General Settings");
                RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 5");

            }
            OnlineHoststryingConnection.Clear();
            updatingConnectionStatus = false;
            ini.Write("Login", "false", "DesktopIconClick");

            ViewerLoggedIn = false;
            App.IsSubUser = false;
            App.IsUser = false;
            App.IsSubAdmin = false;
            App.IsSuperAdmin = false;
            // SSO logins stay in this window on the SSO grid; plain logins are handed to the
            // compact view below.
            if (bSSOLogin)
            {
                LoginGrid.Visibility = Visibility.Hidden;
                SSOLoginGrid.Visibility = Visibility.Visible;
            }
            else
            {
                LoginGrid.Visibility = Visibility.Visible;
                // When no compact view exists, a new one is created with this window passed in and
                // then shown. It starts with the SSO login grid and sign-up grid visible and the
                // plain login, upgrade, logout and configure grids hidden. An existing compact
                // view only gets focus on its username box and an emptied password.
                if (hostCompactView == null)
                {
                    hostCompactView = new HostCompactView(this);
                    RPCSuiteLog.WriteLogFile("6");
                    Keyboard.Focus(hostCompactView.username);
                    hostCompactView.username.Focus();
                    hostCompactView.LoginGrid.Visibility = Visibility.Hidden;
                    hostCompactView.SSOLoginGrid.Visibility = Visibility.Visible;
                    hostCompactView.UpgradeGrid.Visibility = Visibility.Hidden;
                    hostCompactView.SignUpNowGrid.Visibility = Visibility.Visible;
                    hostCompactView.LogoutMenu.Visibility = Visibility.Hidden;
                    hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Hidden;
                    hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Hidden;
                    hostCompactView.SubUserSubAdminGrid.Visibility = Visibility.Hidden;
                    hostCompactView.Show();
                }
                else
                {
                    Keyboard.Focus(hostCompactView.username);
                    hostCompactView.username.Focus();
                    hostCompactView.password.Password = String.Empty;
                }
                // The main window is hidden only after the compact view is ready, and its own SSO
                // grid is hidden as well.
                this.Hide();
                SSOLoginGrid.Visibility = Visibility.Hidden;
            }
            // Both saved-credential switches in "Advanced Settings" are turned off on tray logout.
            ini.Write("RememberKey", "0", "Advanced Settings");
            ini.Write("SaveWinCred", "0", "Advanced Settings");
            ShowOneTimeRPCGrid = Visibility.Collapsed;
            ShowConnectOneTimeRPCGrid = Visibility.Collapsed;
            ConfigureNowGrid.Visibility = Visibility.Hidden;
            LoggedInGrid.Visibility = Visibility.Hidden;
            PasswordChangedGrid.Visibility = Visibility.Hidden;
            ShowLoggedInLabel = Visibility.Collapsed;
            ShowLoginLabel = Visibility.Visible;
            LoginButton.IsEnabled = true;
            username.Visibility = Visibility.Visible;
            // The compact view's fields are emptied here, not this window's, because the compact
            // view is where the user logs in next.
            if (!bSSOLogin)
            {
                hostCompactView.username.Text = "";
                hostCompactView.password.Password = "";
            }
            else
            {
                hostCompactView.ssousername.Text = String.Empty;
            }
            Intellisense = false;
            UsernameIntellisense.Visibility = Visibility.Hidden;
            ClearHostsInTree();
            this.Focus();
            HideUpgradeMenu();
            if (notifyIcon != null)
            {
                notifyIcon.HidePreferenceMenuItem();
            }
            // A remembered username is written to both this window's and the compact view's
            // username boxes, but focus is placed only in the compact view. The password box gets
            // focus when a name was restored.
            if (ini.Read("RememberMe", "General Settings") == "1")
            {
                if (!bSSOLogin)
                {
                    hostCompactView.username.Text = username.Text = ini.Read("Username", "DesktopIconClick");
                    if (!String.IsNullOrEmpty(hostCompactView.username.Text.ToString()))
                    {
                        hostCompactView.password.Focus();
                    }
                    else
                    {
                        hostCompactView.username.Focus();
                    }
                }
                else
                {
                    hostCompactView.ssousername.Focus();
                }
            }
            else if (!bSSOLogin)
            {
                hostCompactView.username.Focus();
            }
            else
            {
                hostCompactView.ssousername.Focus();
            }

            UsernameIntellisense.Visibility = Visibility.Hidden;

            // Same thread shutdown as in the SSO-change logout: each thread is aborted only if it
            // exists and is alive.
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

            // The websocket is closed if connected and the field is set to null either way.
            if (webSockForHostList != null)
            {
                if (webSockForHostList.isConnected)
                {
                    webSockForHostList.CloseConnection();
                }

                webSockForHostList = null;
            }

            LogoutMenu.Visibility = Visibility.Hidden;
            GeneralRefreshForXaml(false);
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Turns a "yyyy-MM-dd HH:mm:ss" string into fourteen digits in yyyyMMddHHmmss order, so
        /// plain text comparison sorts the values by time. Blank or unparseable input yields
        /// "00000000000000", which sorts before any real timestamp. The argument must not be null,
        /// because Trim is called before the try block.
        /// </summary>
        internal string GetFormattedDateTime(string dateTimeString)
        {
            string dateTimeStr = string.Empty;

            if (!string.IsNullOrEmpty(dateTimeString.Trim()))
            {
                try
                {
                    // ParseExact with the invariant culture accepts only this exact pattern with a
                    // 24-hour clock. A value with a "T" separator, missing seconds or extra text
                    // goes to the catch branch.
                    DateTime dt = DateTime.ParseExact(dateTimeString.Trim(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    dateTimeStr = string.Format("{0:yyyyMMddHHmmss}", dt);
                }
                catch (Exception)
                {
                    dateTimeStr = "00000000000000";
                }
            }
            else
            {
                dateTimeStr = "00000000000000";
            }

            return dateTimeStr;
        }

        /// <summary>
        /// Parses a recent-access time string into a DateTime. Blank or unparseable input returns
        /// new DateTime(), which is DateTime.MinValue. A null argument throws at Trim before any
        /// parsing.
        /// </summary>
        internal DateTime GetDateFormateForHRATime(string strRecentAccessTime)
        {
            DateTime HRATime;
            HRATime = new DateTime();

            if (!string.IsNullOrEmpty(strRecentAccessTime.Trim()))
            {
                try
                {
                    // DateTime.Parse uses the current culture, so how day and month are read from
                    // an ambiguous string depends on the machine's regional settings.
                    HRATime = DateTime.Parse(strRecentAccessTime.Trim());
                }
                catch (Exception)
                {
                }
            }

            return HRATime;
        }

        //Make some item expandable based on type that excuted action
        private void CheckForExpandTreeViewItem(string _type1 = "")
        {
            // _type1 is the localized title of a computer view. A known title expands the
            // remembered groups of that view, and any text not among the keys falls back to the
            // all-computers list. The default empty string hits the default branch. That branch
            // expands the recently accessed group only when host data has rows and either
            // LastExpandGroupName is null or isExpandFirstTime is set, then sets
            // LastExpandGroupName to empty.
            try
            {
                // The map is rebuilt on each call from the current resource strings, so its keys
                // follow the active UI language. The empty-string entry makes the default argument
                // a valid key.
                Dictionary<string, string> switchType = new Dictionary<string, string>()
                {
                    {ObriTo.Properties.strings.String_AlwaysOnRemote, "1" },
                    {ObriTo.Properties.strings.String_OnlineComputers, "2" },
                    {ObriTo.Properties.strings.String_OfflineComputers , "3" },
                    {ObriTo.Properties.strings.String_InSessionComputers, "4" },
                    {"", "" },
                };

                if (switchType.ContainsKey(_type1))
                {
                    switch (switchType[_type1])
                    {
                        case "1":
                            ExpandAllComputerListGroup();
                            break;

                        case "2":
                            ExpandOnlineComputerListGroup();
                            break;

                        case "3":
                            ExpandOffLineComputerListGroup();
                            break;

                        case "4":
                            ExpandInSessionComputerListGroup();
                            break;

                        default:
                            if ((LastExpandGroupName == null || isExpandFirstTime) && (this.Ent_ObsColGrpHostListData != null && this.Ent_ObsColGrpHostListData.Count > 0))
                            {
                                ExpandRecentlyAccessdGroup();
                                LastExpandGroupName = string.Empty;
                            }
                            break;
                    }
                }
                else
                {
                    ExpandAllComputerListGroup();
                }

                // Distinct drops repeated GroupListDataModel entries by their equality. Copying
                // into a new List also gives the tree a new ItemsSource instance. A null
                // Ent_ObsColGrpHostListData throws here and is only logged.
                this.Ent_ObsColGrpHostListData = new List<GroupListDataModel> (this.Ent_ObsColGrpHostListData.Distinct());

                this.GroupHostListView.ItemsSource = this.Ent_ObsColGrpHostListData;
            }

            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CheckForExpandTreeViewItem [" + ex.ToString());
            }
        }

        //adding Event for collapsed group based on current selected  group(ex:1) to local according value
        private void GroupHostListView_Collapsed(object sender, RoutedEventArgs e)
        {
            // On any group collapse, every host in CompleteHostList and every child of each group
            // row is reset: the error key is cleared and the margin returns to (30,-30,0,10).
            // Children also get the rename grid collapsed and a height of 32, so no inline rename
            // or error layout stays open. This runs outside the try block, so a null collection
            // throws to the caller.
            CompleteHostList.ToList().ForEach(x => x.ErrorHostKey = string.Empty);
            CompleteHostList.ToList().ForEach(x => x.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10));
            Ent_ObsColGrpHostListData.ToList().ForEach(x => x.Children.ToList().ForEach(z =>
            {
                z.RenameGrid = Visibility.Collapsed;
                z.GridHeight = 32;
                z.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                z.ErrorHostKey = string.Empty;
            }));
            // App.IfExpandCollapseClick separates a bulk expand/collapse from the header button
            // from a user collapsing one group. In both cases, the collapsed group's name is taken
            // out of the current view's expand list. Only the bulk path clears the flags and
            // resets the header icon to the expand state.
            if (!App.IfExpandCollapseClick)
            {
                try
                {
                    if (e != null)
                    {
                        string groupName = string.Empty;
                        // Collapsed is a routed event that bubbles up from nested items, so the
                        // item that raised it is read from OriginalSource rather than sender. A
                        // header that is not a GroupListDataModel gives a null name, and removing
                        // null from the list finds nothing.
                        TreeViewItem item = e.OriginalSource as TreeViewItem;
                        if (item != null)
                        {
                            groupName = (item.Header as GroupListDataModel)?.group_name;
                            Dictionary<string, string> switchType = new Dictionary<string, string>()
                            {
                            {ObriTo.Properties.strings.String_AlwaysOnRemote, "1" },
                            {ObriTo.Properties.strings.String_OnlineComputers, "2" },
                            {ObriTo.Properties.strings.String_OfflineComputers , "3" },
                            {ObriTo.Properties.strings.String_InSessionComputers, "4" },
                            {"", "" },
                            };

                            // SelectedListName.Text must match one of the localized keys. Any
                            // other text throws KeyNotFoundException, which the empty catch
                            // swallows, and nothing is removed. The empty title matches no case.
                            switch (switchType[SelectedListName.Text])
                            {
                                case "1":
                                    RemoveFromExpandList(AllComputerExpandGroupList, groupName);
                                    break;

                                case "2":
                                    RemoveFromExpandList(OnLineExpandGroupList, groupName);
                                    break;

                                case "3":
                                    RemoveFromExpandList(OffLineExpandGroupList, groupName);
                                    break;

                                case "4":
                                    RemoveFromExpandList(InSessionExpandGroupList, groupName);
                                    break;
                            }

                            App.IfExpandCollapseClick = false;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (App.IfExpandCollapseClick)
            {
                App.IfExpandCollapseClick = false;
                App.IfGroupIsExpanded = false;
                ExpandCollapseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                ExpandCollapseIcon.ToolTip = Properties.strings.String_ExpandGroups;
                try
                {
                    if (e != null)
                    {
                        string groupName = string.Empty;
                        TreeViewItem item = e.OriginalSource as TreeViewItem;
                        if (item != null)
                        {
                            groupName = (item.Header as GroupListDataModel)?.group_name;
                            RemoveFromGroup(groupName);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Remembers a group as expanded in the current view's list and then reruns that view's
        /// expansion pass, which sets IsExpanded on every remembered group row. An empty
        /// SelectedListName matches no case, so nothing happens. Unknown text throws, and the
        /// exception is swallowed.
        /// </summary>
        private void ExpandGroups(string _groupName)
        {
            try
            {
                Dictionary<string, string> switchType = new Dictionary<string, string>()
                {
                    {ObriTo.Properties.strings.String_AlwaysOnRemote, "1" },
                    {ObriTo.Properties.strings.String_OnlineComputers, "2" },
                    {ObriTo.Properties.strings.String_OfflineComputers , "3" },
                    {ObriTo.Properties.strings.String_InSessionComputers, "4" },
                    {"", "" },
                };

                switch (switchType[SelectedListName.Text])
                {
                    case "1":
                        AddToExpandList(AllComputerExpandGroupList, _groupName);
                        ExpandAllComputerListGroup();
                        break;

                    case "2":
                        AddToExpandList(OnLineExpandGroupList, _groupName);
                        ExpandOnlineComputerListGroup();
                        break;

                    case "3":
                        AddToExpandList(OffLineExpandGroupList, _groupName);
                        ExpandOffLineComputerListGroup();
                        break;

                    case "4":
                        AddToExpandList(InSessionExpandGroupList, _groupName);
                        ExpandInSessionComputerListGroup();
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Forgets a group for the current view and reruns the expansion pass. That pass only sets
        /// IsExpanded to true on the names still in the list and never sets the removed group to
        /// false. Closing that row is therefore left to the tree item's own state.
        /// </summary>
        private void CollaspeGroups(string _groupName)
        {
            try
            {
                Dictionary<string, string> switchType = new Dictionary<string, string>()
                {
                    {ObriTo.Properties.strings.String_AlwaysOnRemote, "1" },
                    {ObriTo.Properties.strings.String_OnlineComputers, "2" },
                    {ObriTo.Properties.strings.String_OfflineComputers , "3" },
                    {ObriTo.Properties.strings.String_InSessionComputers, "4" },
                    {"", "" },
                };
                switch (switchType[SelectedListName.Text])
                {
                    case "1":
                        RemoveFromExpandList(AllComputerExpandGroupList, _groupName);
                        ExpandAllComputerListGroup();
                        break;

                    case "2":
                        RemoveFromExpandList(OnLineExpandGroupList, _groupName);
                        ExpandOnlineComputerListGroup();
                        break;

                    case "3":
                        RemoveFromExpandList(OffLineExpandGroupList, _groupName);
                        ExpandOffLineComputerListGroup();
                        break;

                    case "4":
                        RemoveFromExpandList(InSessionExpandGroupList, _groupName);
                        ExpandInSessionComputerListGroup();
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        //Adding item to respective expandable list key values
        private void AddToExpandList<T>(T list, string name) where T : List<string>
        {
            // The lists are treated as sets: adding "Sales" twice leaves a single "Sales" entry.
            if (!list.Contains(name)) { list.Add(name); }
        }

        /// <summary>
        /// Renames a remembered group by removing the old name and appending the new one, so order
        /// can change. For example, ["A","B"] with "A" renamed to "C" becomes ["B","C"]. A null or
        /// empty list, an old name not in the list, or an empty new name leaves the list unchanged.
        /// </summary>
        private void UpdateExpandList<T>(T list, string oldGroupName, string newGroupName) where T : List<string>
        {
            if (list == null || list.Count == 0) { return; }
            var item = list.FirstOrDefault(x => x == oldGroupName);
            if (!string.IsNullOrEmpty(item) && !string.IsNullOrEmpty(newGroupName))
            {
                list.Remove(item);
                list.Add(newGroupName);
            }
        }

        /// <summary>
        /// List.Remove takes out only the first match; AddToExpandList keeps names unique, so one
        /// removal is enough.
        /// </summary>
        private void RemoveFromExpandList<T>(T list, string name) where T : List<string>
        {
            if (list.Contains(name)) { list.Remove(name); }
        }

        /// <summary>
        /// Removes a collapsed group from the list of the current view without rerunning any
        /// expansion. There is no try block here, so unknown SelectedListName text throws
        /// KeyNotFoundException to the caller; the caller shown here catches it.
        /// </summary>
        private void RemoveFromGroup(string collapsedGroup)//if is collapsed
        {
            Dictionary<string, string> switchType = new Dictionary<string, string>()
                {
                    {ObriTo.Properties.strings.String_AlwaysOnRemote, "1" },
                    {ObriTo.Properties.strings.String_OnlineComputers, "2" },
                    {ObriTo.Properties.strings.String_OfflineComputers , "3" },
                    {ObriTo.Properties.strings.String_InSessionComputers, "4" },
                    {"", "" },
                };
            switch (switchType[SelectedListName.Text])
            {
                case "1":
                    RemoveFromExpandList(AllComputerExpandGroupList, collapsedGroup);
                    break;

                case "2":
                    RemoveFromExpandList(OnLineExpandGroupList, collapsedGroup);
                    break;

                case "3":
                    RemoveFromExpandList(OffLineExpandGroupList, collapsedGroup);
                    break;

                case "4":
                    RemoveFromExpandList(InSessionExpandGroupList, collapsedGroup);
                    break;
            }
        }
        #region Expanded Groups

        //Expanded TreeView Items for group key values in All Groups
        private void ExpandAllComputerListGroup()
        {
            // For each remembered name, the first row of Ent_ObsColGrpHostListData whose
            // group_name matches and whose IsGroup is true gets IsExpanded set to true. Names with
            // no such row are skipped. Both collections are copied with ToList before the loop and
            // the lookup, and any exception, such as null host data, is swallowed.
            try
            {
                foreach (var item in AllComputerExpandGroupList.ToList())
                {
                    var matchGroup = Ent_ObsColGrpHostListData.ToList().FirstOrDefault(x => x.group_name == item && x.IsGroup);
                    if (matchGroup != null)
                    {
                        matchGroup.IsExpanded = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //Expanded TreeView Items for group key values in Insession Groups
        private void ExpandInSessionComputerListGroup()
        {
            // Same expansion pass as for all computers, driven by the in-session view's list; it
            // only sets IsExpanded to true on matching group rows.
            try
            {
                foreach (var item in InSessionExpandGroupList.ToList())
                {
                    var matchGroup = Ent_ObsColGrpHostListData.ToList().FirstOrDefault(x => x.group_name == item && x.IsGroup);
                    if (matchGroup != null)
                    {
                        matchGroup.IsExpanded = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //Expanded TreeView Items for group key values in Online Groups
        private void ExpandOnlineComputerListGroup()
        {
            // Same expansion pass, driven by the online view's list; names with no matching group
            // row are skipped.
            try
            {
                foreach (var item in OnLineExpandGroupList.ToList())
                {
                    var matchGroup = Ent_ObsColGrpHostListData.ToList().FirstOrDefault(x => x.group_name == item && x.IsGroup);
                    if (matchGroup != null)
                    {
                        matchGroup.IsExpanded = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //Expanded TreeView Items for group key values in Offline Groups
        private void ExpandOffLineComputerListGroup()
        {
            // Same expansion pass, driven by the offline view's list; any exception during the
            // lookup is swallowed.
            try
            {
                foreach (var item in OffLineExpandGroupList.ToList())
                {
                    var matchGroup = Ent_ObsColGrpHostListData.ToList().FirstOrDefault(x => x.group_name == item && x.IsGroup);
                    if (matchGroup != null)
                    {
                        matchGroup.IsExpanded = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Expanded Groups
    }
}
