/*
 * Code-behind handlers for a WPF window that decide which panels are shown, based on login state
 * and role flags read from the `ini` settings store. `GeneralRefreshForXaml` is the central reset:
 * it collapses the side panels, picks the logged-in or login layout (and may create and show the
 * compact host view), and flags a previously connected host with an error. The feedback handlers
 * open a feedback panel over the same grids. The all-computers and online-computers filters
 * rebuild `Ent_ObsColGrpHostListData` with `getGroups2`, bind it to `GroupHostListView`, and then
 * call `GeneralRefreshForXaml`, which in turn decides whether `GroupGrid` becomes visible. The
 * list choice is stored in the ini key "List" ("0" for all, "1" for online).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Window = System.Windows.Window;
using Button = System.Windows.Controls.Button;
using Label = System.Windows.Controls.Label;
using Application = System.Windows.Application;
using System.ServiceProcess;
using System.Windows.Threading;
using Microsoft.Win32;
using static System.Security.Principal.WindowsIdentity;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using ObriTo.Properties;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region XAML Handlers
        /// <summary>
        /// Resets the main window to its default panel layout. It first collapses every side panel,
        /// then branches on the stored login flag. `bCompactView` only matters for the RemotePC
        /// product with a user or super-admin role: when it is false and the compact view is
        /// already loaded, the free-trial grid is shown.
        /// </summary>
        private void GeneralRefreshForXaml(bool bCompactView = false)
        {
            ShowUpperGrid = Visibility.Visible;
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            EnterPriseConfigureRemoteAccess.Visibility= Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;
            
            // The login flag must be exactly the string "true". Any other value, including a
            // missing one, takes the logged-out branch.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                ShowLoggedInLabel = Visibility.Visible;
                ShowLoginLabel = Visibility.Collapsed;
                // After a password change, the password-changed notice replaces the logged-in grid
                // until `App.HasPasswordChanged` is cleared elsewhere.
                if (!App.HasPasswordChanged)
                {
                    LoggedInGrid.Visibility = Visibility.Visible;
                    PasswordChangedGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LoggedInGrid.Visibility = Visibility.Collapsed;
                    PasswordChangedGrid.Visibility = Visibility.Visible;
                }
                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                // Role flags are read from an ini section named after the stored username, so each
                // account keeps its own role values.
                var User = ini.Read("Username", "DesktopIconClick");
                var SubUser = ini.Read("SubUser", User);
                var SuperAdmin = ini.Read("SuperAdmin", User);
                var user = ini.Read("User", User);
                var SubAdmin = ini.Read("SubAdmin", User);
                // Only the user and super-admin roles, each stored as "1", can reach the
                // configure/free-trial logic. Every other role gets `ConfigureNowGrid` collapsed.
                if (user == "1" || SuperAdmin == "1")

                {
                    if ("RemotePC" == App.ProductName)
                    {
                        if (!bCompactView)
                        {
                            if (hostCompactView != null && hostCompactView.IsLoaded)
                            {
                                ShowFreeTrialGrid();
                            }
                        }
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid21");
                    }


                    // When `ServiceType` is "2" or "3" and the service has started ("1"), the
                    // configure prompt is hidden whichever product is running. Values are trimmed
                    // so stray spaces still match.
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && (ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid22");
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
                
            }
            else
            {
                ShowLoggedInLabel = Visibility.Collapsed;
                ShowLoginLabel = Visibility.Visible;
                
                LoggedInGrid.Visibility = Visibility.Collapsed;
                GroupGrid.Visibility = Visibility.Collapsed;
                ListGrid.Visibility = Visibility.Collapsed;
                // In the logged-out branch, `bSSOLogin` chooses between the SSO login grid and the
                // normal one.
                if (bSSOLogin)
                {
                    LoginGrid.Visibility = Visibility.Collapsed;
                    SSOLoginGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    LoginGrid.Visibility = Visibility.Visible;
                    // The compact view is created only once. Later refreshes reuse the existing
                    // instance and skip the focus, label shortening and show/hide steps below.
                    if (hostCompactView == null)
                    {
                        hostCompactView = new HostCompactView(this);
                        RPCSuiteLog.WriteLogFile("27");
                        System.Windows.Input.Keyboard.Focus(hostCompactView.username);
                        hostCompactView.username.Focus();
                        hostCompactView.LoginGrid.Visibility = Visibility.Visible;

                        // Long labels are shortened to fit the compact view. For example, a
                        // 20-character `NewToRPC` text exceeds 17, so it becomes its first 14
                        // characters plus "...", 17 characters in all.
                        if (hostCompactView.NewToRPC.Text.Length > 17)
                        {
                            var data = hostCompactView.NewToRPC.Text.Substring(0, 14);
                            hostCompactView.NewToRPC.Text = data + "...";
                        }
                        else
                        {
                            hostCompactView.NewToRPC.Text = hostCompactView.NewToRPC.Text;
                        }
                        // Checkbox captions longer than 11 characters keep their first 11
                        // characters and gain "...".
                        if (hostCompactView.Remember_CheckBox.Content.ToString().Length > 11)
                        {
                            var data = hostCompactView.Remember_CheckBox.Content.ToString().Substring(0, 11);
                            hostCompactView.Remember_CheckBox.Content = data + "...";
                        }
                        else
                        {
                            hostCompactView.Remember_CheckBox.Content = hostCompactView.Remember_CheckBox.Content;
                        }

                        // Forgot-password text longer than 17 characters is cut to 13 characters
                        // plus "...".
                        if (hostCompactView.ForgotPasswordLabel.Text.Length > 17)
                        {
                            var data = hostCompactView.ForgotPasswordLabel.Text.ToString().Substring(0, 13);
                            hostCompactView.ForgotPasswordLabel.Text = data + "...";
                        }
                        else
                        {
                            hostCompactView.ForgotPasswordLabel.Text = hostCompactView.ForgotPasswordLabel.Text;
                        }
                        // For example, a 30-character SSO label becomes its first 23 characters
                        // plus "...", 26 characters in all.
                        if (hostCompactView.SSOLabel.Text.Length > 23)
                        {
                            var data = hostCompactView.SSOLabel.Text.ToString().Substring(0, 23);
                            hostCompactView.SSOLabel.Text = data + "...";
                        }
                        else
                        {
                            hostCompactView.SSOLabel.Text = hostCompactView.SSOLabel.Text;
                        }

                        // The length test is greater than 11, so the text has at least 12
                        // characters and `Substring(0, 12)` stays in range.
                        if (hostCompactView.ForgotPasswordLabel1.Text.Length > 11)
                        {
                            var data = hostCompactView.ForgotPasswordLabel1.Text.ToString().Substring(0, 12);
                            hostCompactView.ForgotPasswordLabel1.Text = data + "...";
                        }
                        else
                        {
                            hostCompactView.ForgotPasswordLabel1.Text = hostCompactView.ForgotPasswordLabel1.Text;
                        }
                        // A "RememberMe" value of "1" or a missing value checks the box, and "0"
                        // unchecks it. Any other value leaves the checkbox in its XAML default
                        // state.
                        var sRememberValue = ini.Read("RememberMe", "General Settings");
                        if (sRememberValue == "1" || string.IsNullOrEmpty(sRememberValue))
                        {
                            hostCompactView.Remember_CheckBox.IsChecked = true;
                        }
                        else if (sRememberValue == "0")
                        {
                            hostCompactView.Remember_CheckBox.IsChecked = false;
                        }
                        hostCompactView.UpgradeGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.SignUpNowGrid.Visibility = Visibility.Visible;

                        hostCompactView.LogoutMenu.Visibility = Visibility.Collapsed;
                        hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                        hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                        hostCompactView.SubUserSubAdminGrid.Visibility = Visibility.Collapsed;
                        // The "Logoff-Shutdown" flag is consumed once: the compact view stays
                        // hidden, and the flag is written back to "0" so the next refresh can show
                        // it.
                        if (ini.Read("Logoff-Shutdown", "General Settings") == "1")
                        {
                            hostCompactView.Hide();
                            ini.Write("Logoff-Shutdown", "0", "General Settings");
                        }
                        else
                        {
                            // The compact view is shown only when `App.ShowInvalidTokenPopup` is
                            // true. Otherwise it is created but left hidden, and only a log line
                            // is written.
                            if (App.ShowInvalidTokenPopup)
                            {
                                hostCompactView.Show();
                                RPCSuiteLog.WriteLogFile("$$$$$Token valid, showing UI");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("$$$$$Invalid Token, but host configured state so not showing UI");
                            }

                        }
                    }

                    // In the non-SSO logged-out path the main window hides itself, leaving login
                    // to the compact view. The SSO grid is then collapsed too.
                    Hide();
                    SSOLoginGrid.Visibility = Visibility.Collapsed;

                }
                ShowOneTimeRPCGrid = Visibility.Collapsed;
                ShowConnectOneTimeRPCGrid = Visibility.Collapsed;

                    // The sign-up bar stays hidden while a trusted-window prompt is visible,
                    // whether in this window or in the compact view.
                    if (Trustedwindow_Grid.Visibility == Visibility.Visible || (hostCompactView != null && hostCompactView.Trustedwindow_Grid.Visibility == Visibility.Visible))
                    {
                        SignUpNowGrid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        SignUpNowGrid.Visibility = Visibility.Visible;
                    }
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;

            }
            // A second pass for logged-in users, run after the panel choices above. It re-reads
            // the login flag from the ini store.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                // The grouped host list is shown only when the empty-list placeholder and every
                // side panel are collapsed, so an open panel is never covered by the list.
                if (EmptyList.Visibility == Visibility.Collapsed && EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed &&
                       FeedbackGrid.Visibility == Visibility.Collapsed && ConfigureRemoteAccess.Visibility == Visibility.Collapsed &&
                        PreferenceGrid.Visibility == Visibility.Collapsed &&
                        AccessRemoteComputerGrid.Visibility == Visibility.Collapsed &&
                        ProvideInstantAccessGrid.Visibility == Visibility.Collapsed)
                {
                    GroupGrid.Visibility = Visibility.Visible;
                    GroupHostListView.Visibility = Visibility.Visible;
                }
                // The 34-unit bottom margin keeps room for the sign-up or configure bar. With both
                // bars collapsed, the list fills the full height.
                if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                }
                //For EM-KD-2031
                if (App.showErrorMessage)
                {
                    // The stored "connectedhost" value is "name|flag". A flag of "1" means the
                    // name is Base64-encoded, while an empty or "0" flag means plain text. For
                    // example, "pc1|0" yields "pc1", and a value with no '|' is used whole.
                    var ConnectedHost = string.Empty;
                    var sConnectedHost = ini.Read("connectedhost", "IXNOTRO").Split('|');
                    if (sConnectedHost.Length > 1)
                    {
                        if (string.IsNullOrEmpty(sConnectedHost[1]) || sConnectedHost[1] == "0")
                        {
                            ConnectedHost = sConnectedHost[0];
                        }
                        else if (sConnectedHost[1] == "1")
                        {
                            ConnectedHost = Utilities.ConvertFromBase64(sConnectedHost[0], "0");
                        }
                    }
                    else
                    {
                        ConnectedHost = sConnectedHost[0];
                    }
                    // Every child host in every group whose lowercased machine name equals the
                    // connected host gets the invalid-credentials message. The row is also made
                    // taller (48) to fit the message. The stored name is not lowercased, so it
                    // must already be lowercase to match.
                    Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {
                        x.Children.ToList().ForEach(y =>
                        {
                            if (!string.IsNullOrEmpty(ConnectedHost) && y.MachineName.ToLower() == ConnectedHost)
                            {
                                y.ErrorHostKey = Properties.strings.String_InvalidUserPass;
                                y.ShowErrorHostKey = Visibility.Visible;
                                y.GridHeight = 48;
                                y.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                            }
                        });
                    });
                }
            }

            RPCSuiteLog.WriteLogFile("GeneralRefreshForXaml complete");
        }
        /// <summary>
        /// Help menu handler. It opens the feedback panel with empty fields. For account status
        /// "S", the feedback panel and its label are first pushed down with larger top margins.
        /// </summary>
        private void helpToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowUpperGrid = Visibility.Visible;
            ComputersLoadGrid.Visibility = Visibility.Collapsed;

            string sFreeTrialDays = string.Empty;
            if (ini.Read("AccountStatus", "General Settings") == "S")
            {
                FeebackSpanel.Margin = new Thickness(0, 40, 0, 0);
                FeedbackLabel.Margin = new Thickness(0, 15, 0, 0);
            }
            fbUsername.Text = "";
            fbContactNo.Text = "";
            fbMsg.Text = "";
            ShowFeedbackWindow();
        }
        /// <summary>
        /// Opens the feedback panel only if it is not already visible, so repeated calls leave the
        /// panel and any typed text alone. Logged-in users get their username filled in and focus
        /// on the contact field. Logged-out users get focus on the username field, and any
        /// trusted-window prompt is closed.
        /// </summary>
        private void ShowFeedbackWindow()
        {
            if (FeedbackGrid.Visibility != Visibility.Visible)
            {
                FeedbackGrid.Visibility = Visibility.Visible;
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    fbUsername.Text = ini.Read("Username", "DesktopIconClick");
                    fbContactNo.Focus();
                    ShowLoggedInLabel = Visibility.Visible;
                    ShowLoginLabel = Visibility.Collapsed;
                    SignUpNowGrid.Visibility = Visibility.Collapsed;
                    // Same role and service checks as in `GeneralRefreshForXaml`, but here the
                    // roles come from `App.IsUser` and `App.IsSuperAdmin` rather than the ini role
                    // keys.
                    if (App.IsUser || App.IsSuperAdmin)
                    {
                        if (!("RemotePC" == App.ProductName))
                        {
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            ShowFreeTrialWithoutConfigureGrid();
                            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid23");
                        }
                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && (ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
                        {
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            ShowFreeTrialWithoutConfigureGrid();
                            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid24");
                        }
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    fbUsername.Focus();
                    ShowLoggedInLabel = Visibility.Collapsed;
                    ShowLoginLabel = Visibility.Visible;
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                    {
                        CollapseTrustedPrompt();
                    }
                }
                // The list margin is worked out from the bar visibility before the lines below
                // collapse both bars. The zero margin goes to whichever list (flat or grouped) is
                // currently shown, while the 34 margin only ever touches the grouped list.
                if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                {
                    if (ListGrid.Visibility == Visibility.Visible)
                    {
                        HostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                }

                // Every other panel is collapsed so the feedback grid is the only panel in view.
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
                LoggedInGrid.Visibility= Visibility.Collapsed;
                AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                ConfigureRemoteAccess.Visibility= Visibility.Collapsed;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                PreferenceGrid.Visibility = Visibility.Collapsed;
            }
        }

        #region XAML events

        /// <summary>
        /// Closing feedback runs the full refresh, which collapses `FeedbackGrid` among the other
        /// panels. The grouped list is then refreshed so its rows redraw.
        /// </summary>
        internal void fbClose_Click_1(object sender, RoutedEventArgs e)
        {
            GeneralRefreshForXaml();

            GroupHostListView.Items.Refresh();
        }
        /// <summary>
        /// Clicking the username box shows suggestions and sets the `Intellisense` flag, which
        /// other handlers can read.
        /// </summary>
        internal void username_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IntellisenseForUsername();
            Intellisense = true;
        }
        /// <summary>
        /// Loads all computers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllComputerList_Click(object sender, RoutedEventArgs e)
        {
            // The body is empty, so this call has no effect on the selection.
            ClearUISelection();

            // A null sender marks a call from code rather than a click. In that case, the
            // expand/collapse flags and the icon keep their current state.
            if (sender != null)
            {
                App.IfExpandCollapseClick = false;
                App.IfGroupIsExpanded = false;
            }
            

            ExpandGroupName = string.Empty;
            if (sender != null)
            {
                ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                ExpandCollapseIcon.ToolTip = Properties.strings.String_ExpandGroups;
            }

            SelectedListName.Text = Properties.strings.String_AlwaysOnRemote;
            // Stores "0" under "List" so the all-computers view is recorded as the current list.
            // The online view writes "1".
            ini.Write("List", "0", "General Settings");
            HostListView.Visibility = Visibility.Visible;
            EmptyList.Visibility = Visibility.Collapsed;
            HostListView.ItemsSource = null;
            // Rows whose arrow is the computer dropdown and whose `MachineStatus` is 1 get the
            // Online label. The online view clears this label, because every row there is online.
            OnlineList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png").ToList().ForEach(x => { if (x.MachineStatus == 1) { x.DisplayState = Properties.strings.String_Online; } });
            // With an empty search box, the groups are rebuilt without a filter. If the result has
            // no groups, the empty placeholder is shown with the no-computers text. A non-empty
            // search goes through the optimized search update instead.
            if (string.IsNullOrEmpty(treeSearchBox.Text.ToLower().ToLower()))
            {
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, "", "");
                CheckForExpandTreeViewItem(SelectedListName.Text);
                GroupGrid.Visibility = Visibility.Visible;
                ListGrid.Visibility = Visibility.Collapsed;
                GroupHostListView.Visibility = Visibility.Visible;
                if (Ent_ObsColGrpHostListData.Count == 0)
                {
                    EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    ListGrid.Visibility = Visibility.Visible;
                    GroupGrid.Visibility = Visibility.Collapsed;
                    NoListContent = Properties.strings.NO_COMPUTERS;
                }
                else
                {
                    GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                }
            }
            else
            {
                UpdateOptimizedSerachList();
            }
            

            CompleteListCheck();
            // The refresh runs after the list is bound, so its check on the empty placeholder sees
            // the state set above.
            GeneralRefreshForXaml();
            // Any groups or hosts hide the set-up-access prompts. With neither, the prompts are
            // decided only when `Searchtext` is empty, so an empty search result does not invite
            // set-up.
            if (Ent_ObsColGrpHostListData.Count > 0 || CompleteHostList.Count > 0)
            {
                SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (string.IsNullOrEmpty(Searchtext))
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            SetupUAccessForNoHost.Visibility = Visibility.Visible;
                            SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                        }
                        // A visible upgrade grid overrides the role check and keeps the set-up
                        // prompts hidden.
                        if (UpgradeGrid.Visibility == Visibility.Visible)
                        {
                            SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                            SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                        SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;

                    }
                }
              
               
               
            }
            // A second rule for plain users who are not sub-admins. If no hosts exist, the account
            // status is not "S", the free-trial days are not "0", and there are no groups, the
            // set-up prompts are shown.
            if ("RemotePC" == App.ProductName)
            {
                if (App.IsUser && !App.IsSubAdmin)
                {
                    // With the null-conditional, a null `CompleteHostList` gives a null count, and
                    // `null <= 0` is false, so this block is skipped.
                    if (CompleteHostList?.Count <= 0)
                    {
                        var AccountStatus = string.Empty;
                        AccountStatus = ini.Read("AccountStatus", "General Settings");
                        
                        var FreeTrialDays = string.Empty;
                        // The free-trial days come from the "FreeTrailDays" key, spelled that way,
                        // in the section named after the logged-in username.
                        FreeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                        if (AccountStatus != "S" || string.IsNullOrEmpty(AccountStatus) )
                        {
                            if(FreeTrialDays !="0" && GroupNamesList.Count == 0)
                            {
                                if ("RemotePC" == App.ProductName)
                                {
                                    if (App.IsUser || App.IsSuperAdmin)
                                    {
                                        SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                        SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                    }
                                }
                                else
                                {
                                    SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                    SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                }
                            }
                           
                        }
                    }
                }
            }
        }
        private void ClearUISelection()
        {
        }

        /// <summary>
        /// Loads Online computers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnlineComputerList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearUISelection();
                OnlineList.ToList().ForEach(x => 
                { 
                    x.RenameGrid = Visibility.Collapsed;
                    x.GridHeight = 32;
                });
            }
            catch (Exception ex)
            {

            }
                App.IfExpandCollapseClick = false;
                App.IfGroupIsExpanded = true;

            ExpandGroupName = string.Empty;

            SelectedListName.Text = Properties.strings.String_OnlineComputers;
            ini.Write("List", "1", "General Settings");
            HostListView.ItemsSource = null;
            OnlineList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png").ToList().ForEach(x => { x.DisplayState = string.Empty; });
            HostListView.Visibility = Visibility.Visible;
            EmptyList.Visibility = Visibility.Collapsed;
            // `OnlineListCheck` runs before the groups are rebuilt, so `getGroups2` works on the
            // updated online data.
            OnlineListCheck();
            var searchText = treeSearchBox.Text.ToLower();
            // No search text: groups are built with the online filter "1". On a real click
            // (non-null sender), every group is expanded, recorded in `OnLineExpandGroupList`, and
            // the icon switches to collapse.
            if (string.IsNullOrEmpty(searchText.ToLower()))
            {
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "1");
                if (sender != null)
                {
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;
                        AddToExpandList(OnLineExpandGroupList, item.group_name);
                        
                    }                    ;
                    ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    ExpandCollapseIcon.ToolTip = Properties.strings.String_CollapseGroups;
                }
                // Moves the DEFAULT group to the top. When no group has that name, the list is
                // empty, `defaultListData[0]` throws, and the empty catch leaves the order
                // unchanged.
                var defaultListData = Ent_ObsColGrpHostListData.Where(x => x.group_name == Properties.strings.DEFAULT).ToList();
                try
                {
                    if (defaultListData != null)
                    {
                        if (Ent_ObsColGrpHostListData.Contains(defaultListData[0]))
                        {
                            Ent_ObsColGrpHostListData.Remove(defaultListData[0]);
                            Ent_ObsColGrpHostListData.Insert(0, defaultListData[0]);
                        }
                    }
                }
                catch (Exception gE)
                {
                }
                GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                // The grouped list is shown only when no side panel is open, matching the rule in
                // `GeneralRefreshForXaml`.
                if (EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && 
                    FeedbackGrid.Visibility == Visibility.Collapsed && 
                    ConfigureRemoteAccess.Visibility == Visibility.Collapsed &&
                     PreferenceGrid.Visibility == Visibility.Collapsed &&
                     AccessRemoteComputerGrid.Visibility == Visibility.Collapsed &&
                     ProvideInstantAccessGrid.Visibility == Visibility.Collapsed)
                {
                    GroupGrid.Visibility = Visibility.Visible;
                    ListGrid.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Visible;
                }
                if (Ent_ObsColGrpHostListData.Count == 0)
                {
                    EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    ListGrid.Visibility = Visibility.Visible;
                    GroupGrid.Visibility = Visibility.Collapsed;
                    NoListContent = Properties.strings.NO_COMPUTERS;
                }
            }
            else
            {
                List<GroupListDataModel> OsearchList = new List<GroupListDataModel>();
                // With search text, groups are rebuilt only if some online machine name contains
                // the text, compared case-insensitively. The matching groups are expanded but not
                // added to the expand list. Otherwise, the empty placeholder shows the
                // no-search-result text.
                if (OnlineList.Where(a => a.MachineName.ToLower().Contains(searchText.ToLower())).ToList().Count > 0)
                {
                    Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "1");
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;

                    }
                    GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                    GroupGrid.Visibility = Visibility.Visible;
                    ListGrid.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Visible;
                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        EmptyList.Visibility = Visibility.Visible;
                        HostListView.Visibility = Visibility.Collapsed;
                        GroupHostListView.Visibility = Visibility.Collapsed;
                        ListGrid.Visibility = Visibility.Visible;
                        GroupGrid.Visibility = Visibility.Collapsed;
                        NoListContent = Properties.strings.String_NoSearchResult;
                    }
                }
                else
                {
                    ListGrid.Visibility = Visibility.Visible;
                    EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    NoListContent = Properties.strings.String_NoSearchResult;
                }
            }

            // The refresh runs after binding. Tree expansion is then restored for the selected
            // list, and the set-up prompts are always hidden in the online view.
            GeneralRefreshForXaml();
            CheckForExpandTreeViewItem(SelectedListName.Text);
            CollapseSetUpAccessDownArrow();
        }

        /// <summary>
        /// Hides both set-up-access prompts. Any exception thrown while doing so is ignored.
        /// </summary>
        private void CollapseSetUpAccessDownArrow()
        {
            try
            {
                SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {

            }
        }

        #endregion

        #endregion
    }
}
