/*
 * These handlers switch the main window between its content panels: provide instant access, access
 * a remote computer, the logged-in computer list, and a full refresh of the layout. Each one reads
 * the saved login state (key "Login" with "DesktopIconClick") and the user's role, then decides
 * which banner grids (sign-up, configure, free trial) to show. It then collapses the other panels
 * and sets a bottom margin on the list view: 34 while a banner is showing, 0 otherwise. The
 * service settings "ServiceType" and "ServiceStarted" under "General Settings" control the
 * instant-access buttons and can swap in the free-trial-without-configure banner.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.IO;
using ObriTo.Common;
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
 using System.Windows.Documents;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
         #region "Main screen events"

        /// <summary>
        /// Opens the provide-instant-access panel. When the service type is 1 or 3, the service has
        /// started, and a session field is empty, it starts a session by calling
        /// instantAccessButton_Click(null, null), so that handler must cope with a null sender and
        /// null args.
        /// </summary>
        void InstantLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Pending entries in TobeRenamedList are discarded on every panel switch;
            // AccessInstantlabel_MouseDown and LoggedInLabel_MouseDown do the same.
            TobeRenamedList.Clear();

            ProvideInstantAccessGrid.Visibility = Visibility.Visible;

            // The comparison is exact and case-sensitive: only the stored text "true" counts as
            // logged in. "True", an empty value or any other text takes the logged-out branch.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                // Only users and super admins get the trial or configure banner logic; every other
                // role just has the configure banner collapsed.
                if ((App.IsUser || App.IsSuperAdmin))
                {
                    // A matching product name shows the free-trial grid; any other product only
                    // hides the configure banner here.
                    if ("RemotePC" == App.ProductName)
                    {
                        ShowFreeTrialGrid();
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }

                    // This check runs after the product-name branch and overrides it. With
                    // ServiceType "2" or "3" (trimmed, so " 2" also matches) and ServiceStarted
                    // "1", the configure banner is hidden and the trial banner without configure
                    // is shown instead.
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        // The numbered log tag differs at each call site in this file, so the log
                        // shows which handler made the call.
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
                // When logged out, a trusted-device prompt that is still visible is closed before
                // the sign-up banner shows.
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

            // Margin rule: with both banners collapsed, the visible list (HostListView if ListGrid
            // shows, otherwise GroupHostListView) gets no bottom margin. Otherwise
            // GroupHostListView keeps 34 units free for the banner. Example: logged out, so
            // SignUpNowGrid is visible, so GroupHostListView gets Thickness(0,0,0,34).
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

            // Service types 1 and 3 allow instant access. Any other value shows the Refresh button
            // and hides End Session.
            if (ini.Read("ServiceType", "General Settings").Trim() == "1" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    // A session is started only when the session ID box or the host key box is
                    // blank after trimming. If both hold text, the buttons keep whatever
                    // visibility they already had.
                    if (String.IsNullOrEmpty(sessionIDBox.Text.Trim()) || String.IsNullOrEmpty(sessionHostKeyBox.Text.Trim()))
                    {
                        EndSessionBtn.Visibility = Visibility.Visible;
                        RefreshInstantAccessBtn.Visibility = Visibility.Collapsed;
                        instantAccessButton_Click(null, null);
                    }
                }
                else
                {
                    // The service is configured but not started, so the user can only refresh.
                    RefreshInstantAccessBtn.Visibility = Visibility.Visible;
                    EndSessionBtn.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                RefreshInstantAccessBtn.Visibility = Visibility.Visible;
                EndSessionBtn.Visibility = Visibility.Collapsed;
            }

            // Refresh gets focus first; End Session gets it only when Refresh is hidden. If
            // neither is visible, focus stays where it was.
            if (RefreshInstantAccessBtn.Visibility == Visibility.Visible)
            {
                RefreshInstantAccessBtn.Focus();
            }
            else if (EndSessionBtn.Visibility == Visibility.Visible)
            {
                EndSessionBtn.Focus();
            }
        }

        /// <summary>
        /// Opens the access-remote-computer panel. It enables or disables the file-transfer option
        /// per user, applies the same banner logic as the instant-access handler, and ends by
        /// focusing the session ID box.
        /// </summary>
        private void AccessInstantlabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
           

            TobeRenamedList.Clear();
            // The stored username names the settings section that holds this user's file-transfer
            // flag.
            string Username = ini.Read("Username", "DesktopIconClick");

            string FTAllowed = string.Empty;
            FTAllowed = ini.Read("FTAllowed", Username);
            // "1" or a missing (null or empty) flag enables file transfer; any other value, such
            // as "0", disables the radio button.
            if (FTAllowed == "1" || string.IsNullOrEmpty(FTAllowed))
            {
                RadioFileTransfer.IsEnabled = true;
            }
            else
            {
                RadioFileTransfer.IsEnabled = false;
            }
            SessionIDIntellisense.Visibility = Visibility.Collapsed;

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
                        // Unlike InstantLabel_MouseDown, a non-matching product here also shows
                        // the trial banner without configure, not just a hidden configure banner.
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid18");
                    }

                    // Same override as in the instant-access handler: a started service of type 2
                    // or 3 replaces whatever banner the product check chose.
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

            // The target panel is made visible before its siblings are collapsed. All of these
            // assignments run in one handler, so only the final state renders.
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
            // Focus is set last, after the panel has become visible; a collapsed element cannot
            // take keyboard focus.
            SessionIdBox.Focus();
        }

        /// <summary>
        /// Switches to the logged-in computer list. The panel setup runs only when LoggedInGrid is
        /// not already visible, so a repeat click only reapplies the margins and refreshes the
        /// grouped list.
        /// </summary>
        private void LoggedInLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {

            TobeRenamedList.Clear();
            if (String.IsNullOrEmpty(LastExpandGroupName))
            {
                bool IfIsExpandCollpaseClick = App.IfExpandCollapseClick;
            }
            if (LoggedInGrid.Visibility != Visibility.Visible)
            {
                // After a password change the list is replaced by PasswordChangedGrid, which keeps
                // the computer list hidden until App.HasPasswordChanged is false again.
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

                // Same role and banner rules as the other handlers; ServiceType 2 or 3 with a
                // started service wins over the product-name choice.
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
                // A search filter left over from earlier is cleared when the list panel opens.
                // Text that is only whitespace is left in place.
                if (treeSearchBox.Text.Trim() != "")
                {
                    treeSearchBox.Text = "";
                }
            }
            // Unlike the other handlers, this one also calls Items.Refresh on GroupHostListView
            // whenever its margin is set, so the grouped rows are laid out again.
            if ((SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed))
            {
                if (ListGrid.Visibility == Visibility.Visible)
                {
                    HostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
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
        /// Rebuilds the whole main-screen layout from stored settings rather than from a click. It
        /// collapses every content panel, then shows either the logged-in view with banners or the
        /// login view. It can also flag the last connected host with a credentials error. It writes
        /// a log line when done.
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
                // As in LoggedInLabel_MouseDown, a pending password change shows
                // PasswordChangedGrid in place of the list.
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

                // Roles are read from the ini section named by the stored username, not from
                // App.IsUser or App.IsSuperAdmin. Only User or SuperAdmin equal to "1" enables the
                // banner logic.
                var Username = ini.Read("Username", "DesktopIconClick");
                string SubUser = ini.Read("SubUser", Username);
                string SuperAdmin = ini.Read("SuperAdmin", Username);
                string User = ini.Read("User", Username);
                string SubAdmin = ini.Read("SubAdmin", Username);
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

                    // The started-service override is applied after the product check, as in the
                    // click handlers, so ServiceType 2 or 3 always ends with the trial banner
                    // without configure.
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
                // bSSOLogin chooses between the SSO login grid and the username/password grid;
                // exactly one of the two is shown.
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
                // The one-time connection grids are hidden in the logged-out view.
                OneTimeRPCGrid.Visibility = Visibility.Collapsed;
                ConnectOneTimeRPCGrid.Visibility = Visibility.Collapsed;
                // The sign-up banner stays hidden while the trusted-device prompt is visible, so
                // the two are not shown together.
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

            // The group list is shown only when EmptyList and all content panels are collapsed.
            // The panels were collapsed at the top of this method, so unless a call in between
            // reopens one, EmptyList decides.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if ((EmptyList.Visibility == Visibility.Collapsed && EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && FeedbackGrid.Visibility == Visibility.Collapsed && ConfigureRemoteAccess.Visibility == Visibility.Collapsed && PreferenceGrid.Visibility == Visibility.Collapsed && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed))
                {
                    GroupGrid.Visibility = Visibility.Visible;
                    GroupHostListView.Visibility = Visibility.Visible;
                }
                // Here only GroupHostListView is adjusted, whatever ListGrid's state: 0 with no
                // banners, 34 when the sign-up or configure banner shows.
                if ((SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed))
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                }

                // When App.showErrorMessage is set, the host last connected to (key
                // "connectedhost" with "AWL") is marked in the grouped list. It gets an error
                // text, a visible error line, a row height of 48 and a shifted name margin.
                if (App.showErrorMessage)
                {
                    // Every group's Children is scanned. ToList takes a copy of each collection,
                    // so the loops walk a snapshot while the item properties change.
                    string ConnectedHost = ini.Read("connectedhost", "AWL");

                    (Ent_ObsColGrpHostListData).ToList().ForEach(x =>
                    {
                        (x.Children).ToList().ForEach(y =>
                        {
                            // An empty stored host name marks no row at all.
                            if (!string.IsNullOrEmpty(ConnectedHost))
                            {
                                // Only MachineName is lowercased; the stored name is used as
                                // saved. For example, machine "Office-PC" matches a stored
                                // "office-pc", but a stored "Office-PC" matches nothing.
                                if (y.MachineName.ToLower() == ConnectedHost)
                                {
                                    y.ErrorHostKey = "Invalid username or password";
                                    y.ShowErrorHostKey = Visibility.Visible;
                                    y.GridHeight = 48;
                                    y.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                }
                            }
                        });
                    });
                }
            }
            // Written after both login branches and the optional error marking have run.
            RPCSuiteLog.WriteLogFile("GeneralRefreshForXaml complete");

        }

        #endregion
        #region FEEDBACK EVENTS
         #endregion
        #region Intellisense events
        #endregion
        #region "All computer list" logic
        #endregion

    }
}
