/*
 * Sets the account-status panels of the main window and its compact host view from INI settings,
 * and handles the About, Minimise and close menu items plus a reset of the SSO login controls.
 * ShowFreeTrialGrid reads the remaining trial days, the account status and a per-user ecom flag,
 * then picks which of the upgrade, free-trial and configure grids is visible. Each change is
 * copied onto hostCompactView, which is created first if it does not exist yet. In the zero-days
 * path the shared ini field is replaced by a reader for RPCSettings.ini, so later reads through
 * ini use that file. Most compact-view updates sit in empty catch blocks, so a failure there
 * leaves the main window's changes in place.
 */
using Newtonsoft.Json;
using ObriTo.Properties;
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit
    {
        /// <summary>
        /// Shows the trial, upgrade or configure grid that matches the stored account state. It
        /// first resets the compact view's enable buttons to their usable state, then branches on
        /// the trial-day value: "0" shows the upgrade grid, any other non-empty value shows the day
        /// count, and an empty value may show the configure grid. A suspended status ("S") is then
        /// handled again, whatever branch ran, and it ends with the enable buttons disabled and the
        /// upgrade grid visible.
        /// </summary>
        public void ShowFreeTrialGrid()
        {

            String FreeTrailDays = String.Empty;
            // Guarantees hostCompactView is non-null for the rest of the method, including the
            // unguarded accesses in the suspended block further down.
            if (hostCompactView == null)
            {
                hostCompactView = new HostCompactView(this);
                RPCSuiteLog.WriteLogFile("3");
            }
            hostCompactView.EnableNowDisableButtonNew.Visibility = Visibility.Hidden;
            hostCompactView.enableRemoteAccess.Visibility = Visibility.Visible;
            hostCompactView.EnableNow.Visibility = Visibility.Visible;
            hostCompactView.EnableNowDisableButton.Visibility = Visibility.Hidden;
            Refresh(hostCompactView.EnableNow);
            Refresh(hostCompactView.EnableNowDisableButton);
            Refresh(hostCompactView.enableRemoteAccess);
            Refresh(hostCompactView.EnableNowDisableButtonNew);
            // The section name is the value of Username in the DesktopIconClick section, so the
            // trial days are stored per user.
            FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

            String AccountStatus = string.Empty;
            // This status comes from the ini reader as it was on entry and is the value the later
            // "S" and "Y" checks use, even after ini is replaced below.
            AccountStatus = ini.Read("AccountStatus", "General Settings");

            if (!string.IsNullOrEmpty(FreeTrailDays))
            {
                // Zero days left means the trial is over, so the upgrade grid replaces both trial
                // grids.
                if (FreeTrailDays == "0")
                {
                    UpgradeGrid.Visibility = System.Windows.Visibility.Visible;
                    FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
                    FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
                    try
                    {
                        hostCompactView.UpgradeGrid.Visibility = System.Windows.Visibility.Visible;
                        hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
                        hostCompactView.FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
                    }
                    catch(Exception ex)
                    {
                    }

                    // Replaces the shared ini field, so every later read through ini in this
                    // class, including in the close handler, uses RPCSettings.ini.
                    ini = new IniFile("RPCSettings.ini");
                    string PlanType = ini.Read("PlanType", "General Settings");
                    string AccountStatus1 = ini.Read("AccountStatus", "General Settings");
                    String ECOMflag = ini.Read("ecomflag", ini.Read("Username", "DesktopIconClick"));
                    // The match is case-insensitive here, so "Paid User" with status "s" or "S"
                    // gets the reactivate message.
                    if (PlanType.ToLower() == "paid user" && AccountStatus1.ToLower() == "s")
                    {
                        UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                        Upgrade.Content = strings.String_Reactivate;
                        try
                        {
                            hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                            hostCompactView.Upgrade.Content = strings.String_Reactivate;
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    // This check is case-sensitive and uses the status read on entry, not
                    // AccountStatus1. When it matches, it writes the same text again, possibly
                    // over what the block above set.
                    if (ECOMflag == "Y" && AccountStatus == "S")
                    {
                        UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                        Upgrade.Content = strings.String_Reactivate;
                        try
                        {
                            hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                            hostCompactView.Upgrade.Content = strings.String_Reactivate;
                        }
                        catch(Exception ex)
                        {
                        }
                    }
                    else if ((ECOMflag == "FT" || ECOMflag == "S" || String.IsNullOrEmpty(ECOMflag) || ECOMflag == "N") && AccountStatus == "S")
                    {
                        if (ECOMflag == "S" && AccountStatus == "S")
                        {
                            UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                            Upgrade.Visibility = System.Windows.Visibility.Hidden;
                            try
                            {
                                hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                hostCompactView.Upgrade.Visibility = System.Windows.Visibility.Hidden;
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else
                        {
                            UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                            Upgrade.Visibility = System.Windows.Visibility.Visible;
                                Upgrade.Content = strings.String_UpgradeNow1;
                            try
                            {
                                hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                hostCompactView.Upgrade.Visibility = System.Windows.Visibility.Visible;
                                    hostCompactView.Upgrade.Content = strings.String_UpgradeNow1;
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                else
                {
                    // The raw stored text is joined to the localized suffix, so a value of "7" is
                    // shown as "7" followed by String_Days.
                    DaysText.Text = Convert.ToString(FreeTrailDays) + ObriTo.Properties.strings.String_Days;
                    DaysText1.Text = Convert.ToString(FreeTrailDays) + ObriTo.Properties.strings.String_Days;

                    // Text longer than 49 characters keeps its first 49 and gets "...", so a
                    // 60-character text becomes 52 characters.
                    if (FreeTrialSetCompAlwaysONText.Text.Length > 49)
                    {
                        String name = FreeTrialSetCompAlwaysONText.Text.Substring(0, 49);
                        FreeTrialSetCompAlwaysONText.Text = name + "...";
                    }
                    else
                    {
                        FreeTrialSetCompAlwaysONText.Text = FreeTrialSetCompAlwaysONText.Text;

                    }
                    // Content longer than 13 characters is cut to 10 plus "...", so a 14-character
                    // label becomes 13 characters. A label of exactly 13 characters is left as it
                    // is.
                    if (Upgrade1.Content.ToString().Length > 13)
                    {

                        String name = Upgrade1.Content.ToString().Substring(0, 10);
                        Upgrade1.Content = name + "...";
                    }
                    else
                    {
                        Upgrade1.Content = Upgrade1.Content;
                    }

                    FreeTrialGrid.Visibility = System.Windows.Visibility.Visible;
                    FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
                    try
                    {
                        if (hostCompactView.Upgrade1.Content.ToString().Length > 13)
                        {

                            String name = hostCompactView.Upgrade1.Content.ToString().Substring(0, 10);
                            hostCompactView.Upgrade1.Content = name + "...";
                        }
                        else
                        {
                            hostCompactView.Upgrade1.Content = hostCompactView.Upgrade1.Content;
                        }
                        hostCompactView.DaysText.Text = Convert.ToString(FreeTrailDays) + ObriTo.Properties.strings.String_Days;
                        hostCompactView.DaysText1.Text = Convert.ToString(FreeTrailDays) + ObriTo.Properties.strings.String_Days;
                        hostCompactView.FreeTrialGrid.Visibility = System.Windows.Visibility.Visible;
                        hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
                    }
                    catch(Exception ex)
                    {
                    }
                }
            }
            else
            {
                string username = ini.Read("Username", "DesktopIconClick");
                string ECOMflag = ini.Read("ecomflag", username);
                // No trial days and an account that is not suspended: only App.IsUser or
                // App.IsSuperAdmin get the configure grid. The log line is written for any role.
                if (AccountStatus != "S")
                {
                    if (App.IsUser || App.IsSuperAdmin)
                    {
                        // Only the main window gets ConfigureNowGrid here. The compact view just
                        // has its other three grids hidden.
                        ConfigureNowGrid.Visibility = System.Windows.Visibility.Visible;
                        FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
                        FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
                        UpgradeGrid.Visibility = System.Windows.Visibility.Hidden;
                        try
                        {
                            hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
                            hostCompactView.FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
                            hostCompactView.UpgradeGrid.Visibility = System.Windows.Visibility.Hidden;
                        }
                        catch(Exception ex)
                        {
                        }
                    }
                    RPCSuiteLog.WriteLogFile("Showing configure Grid, since account not suspended ");
                }
            }

            // A suspended status is handled after the branches above, so it wins over what they
            // set. The enable buttons are switched to their disabled variants, and these accesses
            // are not in a try block.
            if (AccountStatus == "S")
            {
                hostCompactView.EnableNowDisableButtonNew.Visibility = Visibility.Visible;
                hostCompactView.enableRemoteAccess.Visibility = Visibility.Hidden;
                hostCompactView.EnableNow.Visibility = Visibility.Hidden;
                hostCompactView.EnableNowDisableButton.Visibility = Visibility.Visible;
                Refresh(hostCompactView.EnableNow);
                Refresh(hostCompactView.EnableNowDisableButton);
                Refresh(hostCompactView.enableRemoteAccess);
                Refresh(hostCompactView.EnableNowDisableButtonNew);
                UpgradeGrid.Visibility = System.Windows.Visibility.Visible;
                try
                {
                    hostCompactView.UpgradeGrid.Visibility = System.Windows.Visibility.Visible;
                }
                catch(Exception ex)
                {
                }
                IniFile settingsIni = new IniFile("RPCSettings.ini");
                string AccountStatus1 = settingsIni.Read("AccountStatus", "General Settings");
                string username = settingsIni.Read("Username", "DesktopIconClick");
                String ECOMflag = settingsIni.Read("ecomflag", username);
                // The ecom flag is read again from a separate RPCSettings.ini reader, keyed by
                // username. AccountStatus is still the value read on entry.
                if (ECOMflag == "Y" && AccountStatus == "S")
                {
                    UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                    Upgrade.Content = strings.String_Reactivate;
                    try
                    {
                        hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                        hostCompactView.Upgrade.Content = strings.String_Reactivate;
                    }
                    catch(Exception ex)
                    {
                    }
                }
                else if (ECOMflag == "FT" || ECOMflag == "S" || String.IsNullOrEmpty(ECOMflag) || ECOMflag == "N")
                {

                    if (AccountStatus == "S")
                    {
                        if (ECOMflag == "S" && AccountStatus == "S")
                        {
                            UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                            Upgrade.Visibility = System.Windows.Visibility.Hidden;
                            try
                            {
                                hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                hostCompactView.Upgrade.Visibility = System.Windows.Visibility.Hidden;
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else
                        {
                            UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                            Upgrade.Visibility = System.Windows.Visibility.Visible;
                            Upgrade.Content = strings.String_UpgradeNow1;
                            try
                            {
                                hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                hostCompactView.Upgrade.Visibility = System.Windows.Visibility.Visible;
                                hostCompactView.Upgrade.Content = strings.String_UpgradeNow1;
                            }
                            catch(Exception ex)
                            {
                                // Unlike the other compact-view blocks, a failure here is rethrown
                                // to the caller of ShowFreeTrialGrid.
                                throw;
                            }
                        }
                    }
                }

                // Hides any configure grid shown earlier, so a suspended account never shows it in
                // the main window.
                ConfigureNowGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (AccountStatus == "Y" && string.IsNullOrEmpty(FreeTrailDays))
            {
                if (App.IsUser || App.IsSuperAdmin)
                {
                    ConfigureNowGrid.Visibility = System.Windows.Visibility.Visible;
                }
                FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
                FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
                try
                {
                    if (hostCompactView != null)
                    {
                        hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Hidden;
                        hostCompactView.FreeTrialGrid.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                catch (Exception ex)
                {
                }
                RPCSuiteLog.WriteLogFile("Showing Configure grid, since account status is Y");
            }
        }
        /// <summary>
        /// Clears TobeRenamedList, then opens the help web page through Process.Start with the
        /// shell.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TobeRenamedList.Clear();
            Process.Start("https://help.vendor.example/help/windows/default.htm");
        }

        private void minimiseToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the window's position from before minimizing in leftprev and topprev.
            this.leftprev = this.Left;
            this.topprev = this.Top;
            this.WindowState = WindowState.Minimized;
        }

        private void xToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The key reset runs only for a super-admin who is not also App.IsUser, and only when
            // RememberMe is "0". The window is closed in every case.
            if (!App.IsUser && App.IsSuperAdmin)
            {
                try
                {
                    String remember = ini.Read("RememberMe", "General Settings");
                    String UserName = ini.Read("Username", "DesktopIconClick");
                    String SelfPKey = string.Empty;
                    // The personal key is stored in the AT section under the current username's
                    // key.
                    SelfPKey = ini.Read(UserName, "AT");

                    if (remember == "0")
                    {
                        String RPCKey = "0";
                        // If the stored key has fewer than four characters, Substring throws. The
                        // catch then skips the rest of this block, including the event signal, but
                        // the window still closes.
                        String its = SelfPKey.Substring(0, 4);
                        RPCKey = "1";
                        // Marks the default key as in use, and the access password below is
                        // rebuilt from the key's first four characters.
                        ini.Write("IsDefaultkey", RPCKey, "RegSettings");

                        String hostkey = string.Empty;
                        // The AES-encrypted value is written to both ini and ConfigIni so that the
                        // two files agree.
                        hostkey = RPCRegitryAPIs.AesHostKeyEncrypt(its);
                        ini.Write("Access Password", hostkey, "RegSettings");
                        ConfigIni.Write("Access Password", hostkey, "RegSettings");
                        // Only for the product name compared here are the personal-key JSON
                        // settings cleared and turned off.
                        if ("RemotePC" == App.ProductName)
                        {
                            // update Json
                            CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                        }

                        // A named manual-reset event in the Global namespace is visible across
                        // sessions. Once Set, it stays signaled until some process resets it,
                        // telling any waiter that the personal key changed.
                        EventWaitHandle ChangePKeyIPC = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                        ChangePKeyIPC.Set();
                        RPCSuiteLog.WriteLogFile("Change Self Personal Key event set");
                    }
                }
                catch (Exception Ex)
                {

                }
            }
            // Called with null sender and args for every role, whether or not the key reset ran or
            // failed.
            MainScreen_Closing(null, null);
        }

        /// <summary>
        /// Puts the SSO login controls in both views back into their ready state: the login buttons
        /// are shown, the disabled and connecting panels are hidden, the inputs are enabled, and
        /// the username box gets a white background. Each change is followed by Refresh on the same
        /// control.
        /// </summary>
        private void EnableSSOLoginButton()
        {
            try
            {
                SSOLoginButton.Visibility = System.Windows.Visibility.Visible;
                Refresh(SSOLoginButton);
                SSODisableLoginButton.Visibility = System.Windows.Visibility.Hidden;
                Refresh(SSODisableLoginButton);
                NonSSOButtonPanel.Visibility = System.Windows.Visibility.Visible;
                Refresh(NonSSOButtonPanel);
                SSOConnectingPanel.Visibility = System.Windows.Visibility.Hidden;
                Refresh(SSOConnectingPanel);
                NonSSODisableButtonPanel.Visibility = System.Windows.Visibility.Hidden;
                Refresh(NonSSODisableButtonPanel);
                SSODropDown.IsEnabled = true;
                Refresh(SSODropDown);
                ssousername.Background = new SolidColorBrush(Colors.White);
                ssousername.IsEnabled = true;
                Refresh(ssousername);
                SSORemember_CheckBox.IsEnabled = true;
                Refresh(SSORemember_CheckBox);
                UsernameDropdown.IsEnabled = true;
                Refresh(UsernameDropdown);
                // There is no null check on hostCompactView. Any exception from here on is caught
                // below, which skips the remaining updates, including the cursor reset.
                hostCompactView.SSOLoginButton.Visibility = System.Windows.Visibility.Visible;
                Refresh(hostCompactView.SSOLoginButton);
                hostCompactView.SSODisableLoginButton.Visibility = System.Windows.Visibility.Hidden;
                Refresh(hostCompactView.SSODisableLoginButton);
                hostCompactView.NonSSOButtonPanel.Visibility = System.Windows.Visibility.Visible;
                Refresh(hostCompactView.NonSSOButtonPanel);
                hostCompactView.SSOConnectingPanel.Visibility = System.Windows.Visibility.Hidden;
                Refresh(hostCompactView.SSOConnectingPanel);
                NonSSODisableButtonPanel.Visibility = System.Windows.Visibility.Hidden;
                Refresh(NonSSODisableButtonPanel);
                hostCompactView.ssousername.Background = new SolidColorBrush(Colors.White);
                hostCompactView.ssousername.IsEnabled = true;
                Refresh(hostCompactView.ssousername);
                hostCompactView.SSORemember_CheckBox.IsEnabled = true;
                Refresh(hostCompactView.SSORemember_CheckBox);
                // Setting OverrideCursor to Arrow puts back a normal pointer over the whole
                // application.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception Ex)
            {
                // Errors are only logged, so the caller is never told that the controls may be
                // left half updated.
                RPCSuiteLog.WriteLogFile("Exception @ EnableSSOLoginButton [ " + Ex.ToString() + "]");
            }

        }
    }
}
