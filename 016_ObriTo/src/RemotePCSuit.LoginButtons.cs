/*
 * Handles the window's two login buttons. The SSO button validates an email address, locks the SSO
 * form and runs InitiateSSOLogin on a separate STA thread. The regular button validates either the
 * email/password form or the SSO email, chosen by bSSOLogin, and runs StartLogin synchronously
 * under a wait cursor. Both handlers first check App.bCertfailed; if it is set, they show a server
 * error and call logoutFromTray instead of logging in. Afterwards both read ini settings to decide
 * whether the upgrade menu and tray icon are shown. An exception in that step puts the SSO login
 * button and arrow cursor back.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ObriTo
{
/// <summary>
/// Interaction logic for RemotePCSuit.xaml
/// </summary>
public partial class RemotePCSuit : Window
{
    #region SingleSignOnLogin
    /// <summary>
    /// Starts a single sign-on login from the SSO form: only the email is required, with no
    /// password check. The actual login runs on a background thread, so this handler returns while
    /// it is still in progress.
    /// </summary>
    internal void SSOLoginButton_Click(object sender, RoutedEventArgs e)
        {
            #region LoginCode
            #region validation check for Email id
            if (!Regex.IsMatch(ssousername.Text.Trim(), @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
            {
                // This tests the untrimmed text, so whitespace-only input such as "   " fails the
                // trimmed regex but lands in the "valid Email" branch. Only a truly empty box gets
                // "Enter your credentials".
                if (string.IsNullOrEmpty(ssousername.Text))
                {
                    SSOLoginErrorText.Text = "Enter your credentials";
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    SSOLoginErrorText.Text = "Enter a valid Email address.";
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    return;
                }
            }
            else
            {
                // Clears an error left over from an earlier failed attempt once the address
                // passes.
                SSOLoginErrorText.Text = "";
            }
            #endregion
            treeSearchBox.Text = "";
            LoginErrorText.Text = "";
            // Login is only attempted when App.bCertfailed is false; otherwise the else branch
            // shows the server error and logs out.
            if (App.bCertfailed == false)
            {
                RPCSuiteLog.WriteLogFile("Cert Success, Login Start");
                // Swaps the enabled button for its disabled copy and disables the username box,
                // remember box and both dropdowns, so the SSO form can't be edited while
                // InitiateSSOLogin runs. Each change is followed by a Refresh of that control.
                // None of these controls is re-enabled in this method; only the catch block
                // restores the button.
                SSOLoginButton.Visibility = Visibility.Hidden;
                Refresh(SSOLoginButton);
                SSODisableLoginButton.Visibility = Visibility.Visible;
                Refresh(SSODisableLoginButton);
                NonSSOButtonPanel.Visibility = Visibility.Hidden;
                Refresh(NonSSOButtonPanel);
                SSOConnectingPanel.Visibility = Visibility.Visible;
                Refresh(SSOConnectingPanel);
                NonSSODisableButtonPanel.Visibility = Visibility.Visible;
                Refresh(NonSSODisableButtonPanel);
                ssousername.IsEnabled = false;
                ssousername.Background = new SolidColorBrush(Colors.LightGray);
                Refresh(ssousername);
                SSORemember_CheckBox.IsEnabled = false;
                Refresh(SSORemember_CheckBox);
                UsernameDropdown.IsEnabled = false;
                Refresh(UsernameDropdown);
                SSODropDown.IsEnabled = false;
                Refresh(SSODropDown);
                // Resets the search text and the no-host flag and marks the session as a fresh
                // login before the new host list is loaded.
                Searchtext = string.Empty;
                App.isFreshLogin = true;
                NoHostForUser = false;

                CertificateErrorMessage.Visibility = Visibility.Hidden;
                LocalProxyErrorMessage.Visibility = Visibility.Hidden;

                SetupUAccessForNoHost.Visibility = Visibility.Hidden;
                SetupUAccessForNoHostGroup.Visibility = Visibility.Hidden;
                UsernameIntellisense.Visibility = Visibility.Collapsed;
                // Shows the SSO login grid and hides the logged-in, regular login and one-time
                // connection grids while the login is pending.
                LoggedInGrid.Visibility = Visibility.Hidden;
                LoginGrid.Visibility = Visibility.Hidden;
                SSOLoginGrid.Visibility = Visibility.Visible;
                OneTimeRPCGrid.Visibility = Visibility.Hidden;
                ConnectOneTimeRPCGrid.Visibility = Visibility.Hidden;
                Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
                ConfigureNowGrid.Visibility = Visibility.Hidden;
                SignUpNowGrid.Visibility = Visibility.Visible;
                // Clears the cached host list and stores the trimmed email in App.SSO_User_Name,
                // presumably for InitiateSSOLogin to read.
                App.LastReadHostList = string.Empty;
                App.SSO_User_Name = ssousername.Text.Trim();
                if (ssousername.Text.Trim().Length == 0)
                {
                    ssousername.Focus();
                    SSOLoginErrorText.Text = "Enter your Email address.";
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    return;
                }
                // Clears the connection-status flag and empties the host tree before the new login
                // fills it.
                updatingConnectionStatus = false;
                ClearHostsInTree();
                // The thread is set to STA before Start, because a new Thread otherwise defaults
                // to a multithreaded apartment. Since the call is not awaited, the ini and tray
                // code below runs right away, not after login completes.
                Thread _loginThread = new Thread(InitiateSSOLogin);
                _loginThread.SetApartmentState(ApartmentState.STA);
                _loginThread.Start();
            }
            else
            {
                RPCSuiteLog.WriteLogFile("Cert failed, Login failed");
                // Invoke runs the lambda on the UI dispatcher; if Application.Current is null, the
                // ?. skips the whole block, so no error is shown and no logout happens.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    SSOLoginErrorText.Text = "Unable to connect to RemotePC server.Contact support for assistance.";
                    CertificateErrorMessage.Visibility = Visibility.Visible;
                    // Called with null sender and args.
                    logoutFromTray(null, null);
                });
            }
            // Runs after both the login and certificate-failure branches, and without waiting for
            // the login thread.
            try
            {
                // The upgrade menu is shown only when PlanType is "Free User", App.LAccountType()
                // returns "1" and DesktopIconClick/Login is "true". Every other case hides both
                // the upgrade menu and its separator.
                if (ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                {
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        ShowUpgradeMenu();

                    }
                    else
                    {
                        HideUpgradeMenu();
                        HideSeparatorMenu();
                        // Only for RPCViewer does a MinimizeTray value of "1" hide the tray icon;
                        // any other value, or any other product name, shows it. The numbered log
                        // texts tell apart which branch ran.
                        if ("RPCViewer" == App.ProductName)
                        {
                            string desktopIconClickUsername = ini.Read("Username", "DesktopIconClick");
                            string trayMinimizeWhenAppClose = ini.Read("MinimizeTray", "General Settings");
                            if (trayMinimizeWhenAppClose == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Hide 10");
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Show 7");
                            }
                        }
                        else
                        {
                            notifyIcon.ShowNotifyIcon();
                            RPCSuiteLog.WriteLogFile("Show 8");
                        }
                    }
                }
                else
                {
                    HideUpgradeMenu();
                    HideSeparatorMenu();
                    if ("RPCViewer" == App.ProductName)
                    {
                        string desktopIconClickUsername = ini.Read("Username", "DesktopIconClick");
                        string trayMinimizeWhenAppClose = ini.Read("MinimizeTray", "General Settings");
                        if (trayMinimizeWhenAppClose == "1")
                        {
                            notifyIcon.HideNotifyIcon();
                            RPCSuiteLog.WriteLogFile("Hide 11");
                        }
                        else
                        {
                            notifyIcon?.ShowNotifyIcon();
                            RPCSuiteLog.WriteLogFile("Show 9");
                        }
                    }
                    else
                    {
                        notifyIcon?.ShowNotifyIcon();
                        RPCSuiteLog.WriteLogFile("Show 10");
                    }
                }
            }
            catch(Exception ex)
            {
                // The exception is not logged. The SSO button is re-enabled and the cursor reset
                // so the user can try again.
                SSOLoginButton.Visibility = Visibility.Visible;
                SSODisableLoginButton.Visibility = Visibility.Hidden;
                Refresh(SSOLoginButton);
                Refresh(SSODisableLoginButton);
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
            }
            #endregion
        }

        /// <summary>
        /// Handles the regular login button. bSSOLogin decides which form's email is validated, and
        /// StartLogin then runs on the UI thread, blocking the handler until it returns.
        /// </summary>
        internal void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            #region validation check for Email id
            // bSSOLogin false means the email/password form is active; true means only the SSO
            // email box is checked.
            if (!bSSOLogin)
            {
                if (!Regex.IsMatch(username.Text.Trim(), @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                {
                    // "Enter your credentials" appears only when both the email and password are
                    // empty. An empty email with a password typed gets "Enter a valid Email
                    // address". The password itself is not checked here.
                    if (string.IsNullOrEmpty(username.Text) && string.IsNullOrEmpty(password.Password))
                    {
                        LoginErrorText.Text = "Enter your credentials";
                        LoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        return;
                    }
                    else
                    {
                        LoginErrorText.Text = "Enter a valid Email address.";
                        LoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        return;
                    }

                }
                else
                {
                    LoginErrorText.Text = "";
                }
            }
            else
            {
                // Same email rule and empty-text handling as in SSOLoginButton_Click, reporting
                // through SSOLoginErrorText.
                if (!Regex.IsMatch(ssousername.Text.Trim(), @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                {
                    if (string.IsNullOrEmpty(ssousername.Text))
                    {
                        SSOLoginErrorText.Text = "Enter your credentials";
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        return;
                    }
                    else
                    {
                        SSOLoginErrorText.Text = "Enter a valid Email address.";
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        return;
                    }
                }
                else
                {
                    SSOLoginErrorText.Text = "";
                }
            }
            #endregion

            treeSearchBox.Text = "";
            LoginErrorText.Text = "";
            if (App.bCertfailed == false)
            {
                // The wait cursor and disabled SSO button cover the synchronous StartLogin call
                // and are restored after it returns. This happens whether bSSOLogin is true or
                // false.
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                RPCSuiteLog.WriteLogFile("Cert Success, Login Start");
                SSOLoginButton.Visibility = Visibility.Hidden;
                SSODisableLoginButton.Visibility = Visibility.Visible;
                Refresh(SSOLoginButton);
                Refresh(SSODisableLoginButton);
                StartLogin();
                SSOLoginButton.Visibility = Visibility.Visible;
                SSODisableLoginButton.Visibility = Visibility.Hidden;
                Refresh(SSOLoginButton);
                Refresh(SSODisableLoginButton);
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
            }
            else
            {
                RPCSuiteLog.WriteLogFile("Cert failed, Login failed");
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    // The error text goes to whichever form is active. LoginErrorText is then
                    // shown with the same message either way, so in SSO mode both error labels are
                    // visible.
                    if (bSSOLogin == false)
                    {
                        LoginErrorText.Visibility = Visibility.Visible;
                        LoginErrorText.Text = "Unable to connect to RemotePC server.Contact support for assistance.";
                    }
                    else
                    {
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        SSOLoginErrorText.Text = "Unable to connect to RemotePC server.Contact support for assistance.";
                    }
                    CertificateErrorMessage.Visibility = Visibility.Visible;
                    LoginErrorText.Visibility = Visibility.Visible;
                    LoginErrorText.Text = "Unable to connect to RemotePC server.Contact support for assistance.";
                    logoutFromTray(null, null);
                });
            }
            try
            {
                // Same upgrade-menu rule as the SSO handler, without the tray handling that is
                // nested there.
                if (ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                {
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        ShowUpgradeMenu();

                    }
                    else
                    {
                        HideUpgradeMenu();
                        HideSeparatorMenu();
                    }
                }
                else
                {
                    HideUpgradeMenu();
                    HideSeparatorMenu();
                   
                }

                // For RemotePC and RPCViewer, MinimizeTray "1" hides the tray icon and any other
                // value shows it. For other product names the icon is left unchanged here. Both
                // products log the same texts.
                string trayMinimizeWhenAppClose = ini.Read("MinimizeTray", "General Settings");
                if ("RemotePC" == App.ProductName)
                {
                    if (trayMinimizeWhenAppClose == "1")
                    {
                        notifyIcon.HideNotifyIcon();
                        RPCSuiteLog.WriteLogFile("Hide 12");
                    }
                    else
                    {
                        notifyIcon.ShowNotifyIcon();
                        RPCSuiteLog.WriteLogFile("Show 11");
                    }
                }
                else if ("RPCViewer" == App.ProductName)
                {
                    if (trayMinimizeWhenAppClose == "1")
                    {
                        notifyIcon.HideNotifyIcon();
                        RPCSuiteLog.WriteLogFile("Hide 12");
                    }
                    else
                    {
                        notifyIcon.ShowNotifyIcon();
                        RPCSuiteLog.WriteLogFile("Show 11");
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is not logged. This restores the SSO button and arrow cursor in
                // case StartLogin-related UI was left in its busy state.
                SSOLoginButton.Visibility = Visibility.Visible;
                SSODisableLoginButton.Visibility = Visibility.Hidden;
                Refresh(SSOLoginButton);
                Refresh(SSODisableLoginButton);
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        #endregion
    }
}
