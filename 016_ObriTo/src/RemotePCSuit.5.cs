using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.IO;
using ObriTo.Common;
using ObriTo.Common.uaccessDataStructures;
using System.Web.Script.Serialization;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Threading;
using ObriTo;
using System.ComponentModel;
using System.Drawing;
using Application = System.Windows.Application;
using Point = System.Drawing.Point;
using Screen = System.Windows.Forms.Screen;
using TextBox = System.Windows.Controls.TextBox;
using Control = System.Windows.Controls.Control;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.ServiceProcess;
using RemotePCSuite.ScreenCaptureLogic;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Management;
using System.Security.Principal;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Markup;
using Path = System.IO.Path;
using TextBlock = System.Windows.Controls.TextBlock;
using CheckBox = System.Windows.Controls.CheckBox;
using WebSocketSharp;
using UserControl = System.Windows.Controls.UserControl;
using GalviRio;
using RemotePCSuite.CP_Downloader;
 using System.Windows.Documents;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
         #region "Main screen events"

        void InstantLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {

            TobeRenamedList.Clear();

            ProvideInstantAccessGrid.Visibility = Visibility.Visible;

            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                if ((App.IsUser || App.IsSuperAdmin))
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        ShowFreeTrialGrid();
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }

                    // ServiceType "2" or "3" with the service started replaces the configure
                    // prompt with the trial-only banner. This runs after the product check, so it
                    // overrides what ShowFreeTrialGrid set for "RemotePC".
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid17");
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                LoggedInLabel.Visibility = Visibility.Collapsed;
                LoginLabel.Visibility = Visibility.Visible;
                SignUpNowGrid.Visibility = Visibility.Visible;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                {
                    CollapseTrustedPrompt();
                }
            }
            LoginGrid.Visibility = Visibility.Collapsed;
            SSOLoginGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;

            // Margin rule shared by the panel handlers: when neither the sign-up nor the configure
            // banner is shown, the active list uses the full height; otherwise GroupHostListView
            // keeps 34 units at the bottom so the banner does not cover the last row. Only
            // GroupHostListView gets the 34-unit margin, never HostListView.
            if ((SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed))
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

            // ServiceType "1" or "3" with ServiceStarted "1" means an instant-access session can
            // run. A session is started automatically only if the ID or key box is still empty, so
            // reopening this panel does not replace a session that already has credentials.
            if (ini.Read("ServiceType", "General Settings").Trim() == "1" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    // When both boxes already hold text, the End Session and Refresh buttons keep
                    // whatever visibility they had before.
                    if (String.IsNullOrEmpty(sessionIDBox.Text.Trim()) || String.IsNullOrEmpty(sessionHostKeyBox.Text.Trim()))
                    {
                        EndSessionBtn.Visibility = Visibility.Visible;
                        RefreshInstantAccessBtn.Visibility = Visibility.Collapsed;
                        // Null sender and args stand for a programmatic call rather than a real
                        // click.
                        instantAccessButton_Click(null, null);
                    }
                }
                else
                {
                    RefreshInstantAccessBtn.Visibility = Visibility.Visible;
                    EndSessionBtn.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                RefreshInstantAccessBtn.Visibility = Visibility.Visible;
                EndSessionBtn.Visibility = Visibility.Collapsed;
            }

            // Focus goes to whichever of the two buttons ended up visible; Refresh is preferred if
            // both are.
            if (RefreshInstantAccessBtn.Visibility == Visibility.Visible)
            {
                RefreshInstantAccessBtn.Focus();
            }
            else if (EndSessionBtn.Visibility == Visibility.Visible)
            {
                EndSessionBtn.Focus();
            }
        }

        private void AccessInstantlabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
           

            TobeRenamedList.Clear();
            string Username = ini.Read("Username", "DesktopIconClick");

            string FTAllowed = string.Empty;
            FTAllowed = ini.Read("FTAllowed", Username);
            // A missing FTAllowed value is treated as allowed; file transfer is disabled only for
            // an explicit value other than "1".
            if (FTAllowed == "1" || string.IsNullOrEmpty(FTAllowed))
            {
                RadioFileTransfer.IsEnabled = true;
            }
            else
            {
                RadioFileTransfer.IsEnabled = false;
            }
            SessionIDIntellisense.Visibility = Visibility.Collapsed;

            // The same login-state banner logic as the instant-access panel, except that for
            // products other than "RemotePC" the trial banner without configure is shown here too.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;

                if ((App.IsUser || App.IsSuperAdmin))
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        ShowFreeTrialGrid();
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid18");
                    }

                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid19");
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                LoggedInLabel.Visibility = Visibility.Collapsed;
                LoginLabel.Visibility = Visibility.Visible;
                SignUpNowGrid.Visibility = Visibility.Visible;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                {
                    CollapseTrustedPrompt();
                }
            }

            AccessRemoteComputerGrid.Visibility = Visibility.Visible;
            LoginGrid.Visibility = Visibility.Collapsed;
            SSOLoginGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;

            if ((SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed))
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
            SessionIdBox.Focus();
        }

        private void LoggedInLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {

            TobeRenamedList.Clear();
            if (String.IsNullOrEmpty(LastExpandGroupName))
            {
                bool IfIsExpandCollpaseClick = App.IfExpandCollapseClick;
            }
            // The panel is rebuilt only when it is not already showing, so a repeated click does
            // not clear the search box. The margin and refresh steps below still run every time.
            if (LoggedInGrid.Visibility != Visibility.Visible)
            {
                // After a password change, the password-changed notice takes the place of the host
                // list until App.HasPasswordChanged is reset.
                if (App.HasPasswordChanged == false)
                {
                    LoggedInGrid.Visibility = Visibility.Visible;
                    PasswordChangedGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LoggedInGrid.Visibility = Visibility.Collapsed;
                    PasswordChangedGrid.Visibility = Visibility.Visible;
                }

                if (App.IsUser || App.IsSuperAdmin)
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        ShowFreeTrialGrid();
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid20");
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
                ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                PreferenceGrid.Visibility = Visibility.Collapsed;
                FeedbackGrid.Visibility = Visibility.Collapsed;
                if (treeSearchBox.Text.Trim() != "")
                {
                    treeSearchBox.Text = "";
                }
            }
            if ((SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed))
            {
                if (ListGrid.Visibility == Visibility.Visible)
                {
                    HostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    // Items.Refresh re-reads row heights and margins that may have changed on the
                    // bound items, such as the error row set in GeneralRefreshForXaml.
                    GroupHostListView.Items.Refresh();
                }
            }
            else
            {
                GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                GroupHostListView.Items.Refresh();
            }
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {

            }

        }

        private void LoggedInListViewSelect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {

            }
        }

        private void MainScreen_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Returns the window to its default state: for a signed-in user that is the host list,
        /// otherwise the login form (SSO or normal, chosen by bSSOLogin). Every action panel is
        /// collapsed first, which the visibility test further down depends on.
        /// </summary>
        private void GeneralRefreshForXaml()
        {
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;

            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Collapsed;
                if (App.HasPasswordChanged == false)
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

                var Username = ini.Read("Username", "DesktopIconClick");
                string SubUser = ini.Read("SubUser", Username);
                string SuperAdmin = ini.Read("SuperAdmin", Username);
                string User = ini.Read("User", Username);
                string SubAdmin = ini.Read("SubAdmin", Username);
                // Unlike the click handlers, the role here is read from the INI section named
                // after the user rather than from the App flags.
                if (User == "1" || SuperAdmin == "1")
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        ShowFreeTrialGrid();
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid21");
                    }

                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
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
                LoggedInLabel.Visibility = Visibility.Collapsed;
                LoginLabel.Visibility = Visibility.Visible;
                LoggedInGrid.Visibility = Visibility.Collapsed;
                GroupGrid.Visibility = Visibility.Collapsed;
                ListGrid.Visibility = Visibility.Collapsed;
                if (bSSOLogin)
                {
                    LoginGrid.Visibility = Visibility.Collapsed;
                    SSOLoginGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    LoginGrid.Visibility = Visibility.Visible;
                    SSOLoginGrid.Visibility = Visibility.Collapsed;
                }
                OneTimeRPCGrid.Visibility = Visibility.Collapsed;
                ConnectOneTimeRPCGrid.Visibility = Visibility.Collapsed;
                // The sign-up banner stays hidden while the trusted-window prompt is open, so the
                // two do not overlap.
                if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                {
                    SignUpNowGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SignUpNowGrid.Visibility = Visibility.Visible;
                }
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
            }

            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                // The group list is forced visible only when no other panel or the empty-list
                // placeholder is showing. At this point the panels were collapsed at the top of
                // this method, so in practice EmptyList alone decides it.
                if ((EmptyList.Visibility == Visibility.Collapsed && EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && FeedbackGrid.Visibility == Visibility.Collapsed && ConfigureRemoteAccess.Visibility == Visibility.Collapsed && PreferenceGrid.Visibility == Visibility.Collapsed && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed))
                {
                    GroupGrid.Visibility = Visibility.Visible;
                    GroupHostListView.Visibility = Visibility.Visible;
                }
                if ((SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed))
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                }

                // The failed-login flag is raised elsewhere. This only marks the matching host row
                // and does not clear App.showErrorMessage, so every later refresh marks it again
                // until the flag is reset.
                if (App.showErrorMessage)
                {
                    string ConnectedHost = ini.Read("connectedhost", "AWL");

                    (Ent_ObsColGrpHostListData).ToList().ForEach(x =>
                    {
                        (x.Children).ToList().ForEach(y =>
                        {
                            if (!string.IsNullOrEmpty(ConnectedHost))
                            {
                                // The stored host name is compared against a lower-cased
                                // MachineName, so a match only happens when the value under
                                // "connectedhost" in section "AWL" is itself lower case.
                                if (y.MachineName.ToLower() == ConnectedHost)
                                {
                                    y.ErrorHostKey = "Invalid username or password";
                                    y.ShowErrorHostKey = Visibility.Visible;
                                    // The extra height makes room for the error line, and the
                                    // negative top margin of -38 pulls the machine name back up
                                    // into that row so name and error sit together within the
                                    // 48-unit cell.
                                    y.GridHeight = 48;
                                    y.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                }
                            }
                        });
                    });
                }
            }
            RPCSuiteLog.WriteLogFile("GeneralRefreshForXaml complete");

        }
        #endregion

        #region FEEDBACK EVENTS

        void helpToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var Username = String.Empty;
            // Account status "S" moves the feedback form down to a different offset.
            if (ini.Read("AccountStatus", "General Settings") == "S")
            {
                FeebackSpanel.Margin = new System.Windows.Thickness(0, 40, 0, 0);
                FeedbackLabel.Margin = new System.Windows.Thickness(0, 15, 0, 0);
            }

            fbUsername.Text = "";
            fbContactNo.Text = "";
            fbMsg.Text = "";
            ShowFeedbackWindow();
        }

        /// <summary>
        /// Opens the feedback panel only if it is hidden, so a second open keeps what the user has
        /// typed. A signed-in user gets the name filled in and focus on the contact field.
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
                    LoggedInLabel.Visibility = Visibility.Visible;
                    LoginLabel.Visibility = Visibility.Collapsed;
                    SignUpNowGrid.Visibility = Visibility.Collapsed;

                    if ((App.IsUser || App.IsSuperAdmin))
                    {
                        if ("RemotePC" == App.ProductName)
                        {
                            ShowFreeTrialGrid();
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            ShowFreeTrialWithoutConfigureGrid();
                            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid23");
                        }

                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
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
                    LoggedInLabel.Visibility = Visibility.Collapsed;
                    LoginLabel.Visibility = Visibility.Visible;
                    SignUpNowGrid.Visibility = Visibility.Visible;
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                    {
                        CollapseTrustedPrompt();
                    }
                }
                if ((SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed))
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
                // The banners are hidden after the margin was computed from them, so the list
                // keeps whatever bottom margin the banner state implied.
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
                LoggedInGrid.Visibility = Visibility.Collapsed;
                AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                PreferenceGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void fbClose_Click_1(object sender, RoutedEventArgs e)
        {
            // Closing feedback is handled by a full refresh back to the default panel; the rebound
            // list is then redrawn.
            GeneralRefreshForXaml();
            GroupHostListView.Items.Refresh();
        }

         #endregion

        #region Intellisense events
        private void username_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IntellisenseForUsername();
            Intellisense = true;
        }

        #endregion

        #region "All computer list" logic
        private void AllComputerList_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClearUISelection();

            // A null sender marks a call from code. In that case the stored expand state and the
            // expand icon are left as they are, and only a real click resets them to collapsed.
            if (sender != null)
            {
                App.IfExpandCollapseClick = false;
                App.IfGroupIsExpanded = false;
            }
            ExpandGroupName = string.Empty;
            if (sender != null)
            {
                ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                ExpandCollapseIcon.ToolTip = "Expand all groups";
            }

            SelectedListName.Text = "Always-ON Remote Access";
            ini.Write("List", "0", "General Settings");
            HostListView.Visibility = Visibility.Visible;
            EmptyList.Visibility = Visibility.Collapsed;

            // The ItemsSource is detached first so the display-state changes below are not pushed
            // to a view that is about to be replaced.
            HostListView.ItemsSource = null;
            (from x in OnlineList where x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png" select x).ToList().ForEach(x => { if (x.MachineStatus == 1) { x.DisplayState = "Online"; } });

            // With an empty search the grouped view is rebuilt from all groups; otherwise the
            // search path supplies the list.
            if (string.IsNullOrEmpty(treeSearchBox.Text.ToLower().ToLower()))
            {
                
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, "", "");
                
                CheckForExpandTreeViewItem(SelectedListName.Text);
                GroupGrid.Visibility = Visibility.Visible;
                ListGrid.Visibility = Visibility.Collapsed;

                    GroupHostListView.Visibility = Visibility.Visible;
                
                    // An empty group set swaps in the plain list grid with the "No Computers."
                    // placeholder.
                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        EmptyList.Visibility = Visibility.Visible;
                        HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                        ListGrid.Visibility = Visibility.Visible;
                        GroupGrid.Visibility = Visibility.Collapsed;
                        NoListContent = "No Computers.";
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
            GeneralRefreshForXaml();
            // The setup prompt is hidden if either the grouped or the flat list has any host. It
            // is shown only when there is no search text, the product is "RemotePC" and the user
            // is a user or super admin.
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
                        if ((App.IsUser || App.IsSuperAdmin))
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

            // Second trial check: a plain user who is not a sub-admin, has no hosts and no groups,
            // an account status other than "S" and remaining trial days other than "0" also gets
            // the setup prompt. A null CompleteHostList skips this check.
            if ("RemotePC" == App.ProductName)
            {
                if (App.IsUser)
                {
                    if (App.IsSubAdmin == false)
                    {
                        if ((CompleteHostList !=null && CompleteHostList.Count <= 0))
                        {
                            string AccountStatus = string.Empty;
                            AccountStatus = ini.Read("AccountStatus", "General Settings");
                            string FreeTrailDays = string.Empty;
                            FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                            if (AccountStatus != "S" || string.IsNullOrEmpty(AccountStatus))
                            {
                                if (FreeTrailDays != "0" && GroupNamesList.Count == 0)
                                {
                                    if ("RemotePC" == App.ProductName)
                                    {
                                        if ((App.IsUser || App.IsSuperAdmin))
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
        }

        private void ClearUISelection()
        {
        }
        #endregion

    }
}
