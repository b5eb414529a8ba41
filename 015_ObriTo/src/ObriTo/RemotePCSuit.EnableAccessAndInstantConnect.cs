/*
 * Picks which trial, upgrade or suspended banner the main window and its compact host view show,
 * using values read through IniFile, and drives the remote-access setup and instant-connect flows.
 * ShowFreeTrialWithoutConfigureGrid chooses a banner from per-user trial days, account status and
 * ecomflag. enableUnattendedAccess calls it after switching the main window to the setup panel, or
 * builds and shows the compact host view when RPCType is "host". instantConnect_Click checks the
 * same status and trial days before calling InstantRemoteControl, which starts StartConnection on
 * a new STA thread. StartAnimationEvent waits on a named global event and redraws the same
 * connecting UI whenever it is signalled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Timers;
using System.Reflection;
using System.Windows.Input;
using System.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Sets banner visibility from FreeTrailDays and AccountStatus. A non-empty day count with
        /// a status other than "S" shows either the upgrade banner (days "0") or the day-count
        /// banner. Otherwise ecomflag decides whether a suspended banner is queued on the
        /// dispatcher, and in any other case the banners are left as they were. Each
        /// hostCompactView update sits in its own try/catch, so a failure there, such as a null
        /// compact view, does not stop the main window update.
        /// </summary>
        public void ShowFreeTrialWithoutConfigureGrid()
        {
            try
            {
                string FreeTrailDays = string.Empty;

                // The section name is itself read from the ini, from the Username key under
                // DesktopIconClick, so the trial day count is looked up per stored user.
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                string strCountStatus = string.Empty;
                strCountStatus = ini.Read("AccountStatus", "General Settings");
                // The comparison is case-sensitive: only an exact "S" excludes this branch, so a
                // lowercase "s" status still enters it.
                if (!string.IsNullOrEmpty(FreeTrailDays) && strCountStatus != "S")
                {
                    // Only the exact string "0" counts as expired; a value such as "00" or " 0"
                    // falls through to the day-count banner.
                    if (FreeTrailDays == "0")
                    {
                        this.UpgradeGrid.Visibility = Visibility.Visible;
                        this.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        this.FreeTrialGrid.Visibility = Visibility.Collapsed;

                        IniFile iniVar = new IniFile("RPCSettings.ini");
                        string strPlanType = iniVar.Read("PlanType", "General Settings");
                        // The outer test has already excluded an uppercase "S", so this passes
                        // only when AccountStatus is stored in another case such as "s". PlanType
                        // must equal "paid user" in any case. When it passes, the suspension text
                        // and the Reactivate label replace the default upgrade text.
                        if (strPlanType.ToLower() == "paid user" && strCountStatus.ToLower() == "s")
                        {
                            UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                            Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                            try
                            {
                                hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                                hostCompactView.Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                            }
                            catch (Exception) { }
                        }

                        RPCSuiteLog.WriteLogFile("FreeTrailDays left so showing Upgrade banner");
                        try
                        {
                            hostCompactView.UpgradeGrid.Visibility = Visibility.Visible;
                            hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.FreeTrialGrid.Visibility = Visibility.Collapsed;
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else
                    {
                        // No separator is added, so for FreeTrailDays "7" the text is "7" followed
                        // directly by the String_Days resource; any spacing has to come from the
                        // resource. DaysText and DaysText1 receive the same text.
                        DaysText.Text = FreeTrailDays + ObriTo.Properties.strings.String_Days;
                        DaysText1.Text = FreeTrailDays + ObriTo.Properties.strings.String_Days;
                        // After this branch exactly one of the three banners is visible in the
                        // main window: the day-count banner.
                        this.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Visible;
                        this.FreeTrialGrid.Visibility = Visibility.Collapsed;
                        this.UpgradeGrid.Visibility = Visibility.Collapsed;
                        try
                        {
                            hostCompactView.DaysText.Text = FreeTrailDays + ObriTo.Properties.strings.String_Days;
                            hostCompactView.DaysText1.Text = FreeTrailDays + ObriTo.Properties.strings.String_Days;
                            hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Visible;
                            hostCompactView.FreeTrialGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.UpgradeGrid.Visibility = Visibility.Collapsed;
                        }
                        catch (Exception e)
                        {
                        }

                        RPCSuiteLog.WriteLogFile("FreeTrailDays left +[" + FreeTrailDays + "] showing FreeTrail banner without configure grid.");

                    }
                }
                else
                {
                    // ecomflag is read from the same per-user section as the trial days.
                    string strEcomflag = ini.Read("ecomflag", ini.Read("Username", "DesktopIconClick"));
                    // This and the next branch queue their UI work with BeginInvoke, so it runs
                    // later on the dispatcher thread, after this method has returned. A caller
                    // that reads banner visibility straight after the call still sees the state
                    // from before the queued work runs.
                    if (strEcomflag == "Y" && strCountStatus == "S")
                    {
                        // Normal dispatcher priority, with the Windows Forms MethodInvoker used
                        // only as the delegate type for the lambda.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            this.UpgradeGrid.Visibility = Visibility.Visible;
                            try
                            {
                                hostCompactView.UpgradeGrid.Visibility = Visibility.Visible;
                            }
                            catch (Exception e) { }
                            // PlanType and AccountStatus are read again when the queued work runs,
                            // not when it was queued.
                            IniFile iniVar = new IniFile("RPCSettings.ini");
                            string strPlanType = iniVar.Read("PlanType", "General Settings");
                            string strAccountStatus = iniVar.Read("AccountStatus", "General Settings");
                            // A paid plan with a suspended status (case-insensitive) switches the
                            // button to Reactivate and shows the first suspension message.
                            if (strPlanType.ToLower() == "paid user" && strAccountStatus.ToLower() == "s")
                            {
                                UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                                Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                                try
                                {
                                    hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                                    hostCompactView.Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                                }
                                catch
                                {

                                }
                            }
                            if (strEcomflag == "Y" && strCountStatus == "S")
                            {
                                UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                                Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                                try
                                {
                                    hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                                    hostCompactView.Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                                }
                                catch
                                {

                                }
                            }
                            else if ((strEcomflag == "FT" || strEcomflag == "S" || string.IsNullOrEmpty(strEcomflag) || strEcomflag == "N"))
                            {
                                if (strCountStatus == "S")
                                {
                                    if (strEcomflag == "S" && strCountStatus == "S")
                                    {
                                        UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                        Upgrade.Visibility = Visibility.Collapsed;
                                        try
                                        {
                                            hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                            hostCompactView.Upgrade.Visibility = Visibility.Collapsed;
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    else
                                    {
                                        UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                        Upgrade.Visibility = Visibility.Visible;
                                        Upgrade.Content = ObriTo.Properties.strings.String_UpgradeNow1;
                                        try
                                        {
                                            hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                            hostCompactView.Upgrade.Visibility = Visibility.Visible;
                                            hostCompactView.Upgrade.Content = ObriTo.Properties.strings.String_UpgradeNow1;
                                        }
                                        catch
                                        {

                                        }
                                    }

                                }
                            }
                            // Trial banners and the configure-now prompt are hidden in the main
                            // window. On the compact view only the two trial banners are hidden.
                            this.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                            this.FreeTrialGrid.Visibility = Visibility.Collapsed;
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            try
                            {
                                hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                                hostCompactView.FreeTrialGrid.Visibility = Visibility.Collapsed;
                            }
                            catch (Exception e) { }
                            RPCSuiteLog.WriteLogFile("Account cancelled/suspended, so showing upgrade banner");
                        }));
                    }
                    else if ((strEcomflag == "FT" || strEcomflag == "S" || string.IsNullOrEmpty(strEcomflag) || strEcomflag == "N"))
                    {
                        // For the free-trial, "S", "N" or empty flags, the banner changes only
                        // when status is exactly "S". Any other status leaves the banners
                        // untouched.
                        if (strCountStatus == "S")
                        {
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                            {
                                this.UpgradeGrid.Visibility = Visibility.Visible;
                                try
                                {
                                    hostCompactView.UpgradeGrid.Visibility = Visibility.Visible;
                                }
                                catch (Exception e) { }
                                IniFile iniVar = new IniFile("RPCSettings.ini");
                                string strPlanType = iniVar.Read("PlanType", "General Settings");
                                string strAccountStatus = iniVar.Read("AccountStatus", "General Settings");
                                // An ecomflag of "S" shows the third suspension message and hides
                                // the button, so no action is offered. Every other flag shows the
                                // second message with an Upgrade Now button.
                                if (strEcomflag == "S" && strCountStatus == "S")
                                {
                                    UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                    Upgrade.Visibility = Visibility.Collapsed;
                                    try
                                    {
                                        hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                        hostCompactView.Upgrade.Visibility = Visibility.Collapsed;
                                    }
                                    catch
                                    {

                                    }

                                }
                                else
                                {
                                    UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                    // The button is made visible again explicitly because an
                                    // earlier run of the "S" path may have collapsed it.
                                    Upgrade.Visibility = Visibility.Visible;
                                    Upgrade.Content = ObriTo.Properties.strings.String_UpgradeNow1;

                                    try
                                    {
                                        hostCompactView.UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                        hostCompactView.Upgrade.Visibility = Visibility.Visible;
                                        hostCompactView.Upgrade.Content = ObriTo.Properties.strings.String_UpgradeNow1;
                                    }
                                    catch
                                    {

                                    }

                                }

                                // Same hiding of trial banners and the configure prompt as in the
                                // paid-flag path, done after the message has been chosen.
                                this.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                                this.FreeTrialGrid.Visibility = Visibility.Collapsed;
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                try
                                {
                                    hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                                    hostCompactView.FreeTrialGrid.Visibility = Visibility.Collapsed;
                                }
                                catch (Exception e) { }
                                RPCSuiteLog.WriteLogFile("Free Account cancelled/suspended, so showing upgrade banner");
                            }));
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Errors in the ini reads or in the direct grid updates are logged here. Errors
                // inside the queued lambdas happen later on the dispatcher and are not caught by
                // this handler.
                RPCSuiteLog.WriteLogFile("Exception @ ShowFreeTrialWithoutConfigureGrid [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Switches to the remote-access setup UI. Any RPCType other than exactly "host" (including
        /// empty) reconfigures panels in this window and refreshes banners. "host" creates the
        /// compact host view on first use, sets it up for the current role and shows it. Both paths
        /// prefill the host description, clear the password boxes and move focus to the first empty
        /// field, then call OpenCalvaBexFromTray with a null sender and null arguments.
        /// </summary>
        private void enableUnattendedAccess()
        {
            IniFile iniVar = new IniFile("RPCSettings.ini");
            // The host description comes from HostDesc.ini through IniFileForUnicode's
            // ReadUnicodeData, separately from RPCSettings.ini.
            var iniVarUTF = new IniFileForUnicode("HostDesc.ini");
            string type = iniVar.Read("RPCType", "General Settings");
            if (type != "host")
            {
                EntConfigErrorMessage.Text = "";
                EntConfigErrorMessage.Visibility = Visibility.Collapsed;

                // Only the exact string "true" counts as logged in; any other value, including
                // empty, shows the login label.
                if (iniVar.Read("Login", "DesktopIconClick") == "true")
                {
                    ShowLoggedInLabel = Visibility.Visible;
                    ShowLoginLabel = Visibility.Collapsed;
                }
                else
                {
                    ShowLoggedInLabel = Visibility.Collapsed;
                    ShowLoginLabel = Visibility.Visible;
                }

                AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                PreferenceGrid.Visibility = Visibility.Collapsed;
                FeedbackGrid.Visibility = Visibility.Collapsed;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                // App.IsUser selects the personal setup panel; every other role gets the
                // enterprise panel.
                if (App.IsUser)
                {
                    ConfigureRemoteAccess.Visibility = Visibility.Visible;
                    // Error text longer than 100 characters is cut to its first 97 characters plus
                    // "...", giving exactly 100. For example, a 150-character message becomes 97
                    // characters plus the dots.
                    if (KeyIsError.Text.Length > 100)
                    {
                        KeyIsError.Text = KeyIsError.Text.Substring(0, 97) + "...";
                    }
                    else
                    {
                        KeyIsError.Text = KeyIsError.Text;
                    }
                    EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                    EnterPriseConfigureRemoteAccess.Visibility = Visibility.Visible;
                }
                ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                LoggedInGrid.Visibility = Visibility.Collapsed;
                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;

                // Called after the panels above are collapsed; it may queue more banner changes
                // that run after this method finishes.
                ShowFreeTrialWithoutConfigureGrid();

                if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                {
                    this.GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                // The key value is always empty here, so both password boxes are cleared on every
                // call.
                string hostHostKeyValue = "";
                string hostHostDescValue = "";
                hostHostDescValue = iniVarUTF.ReadUnicodeData("Host Description", "RegSettings");
                // A blank or whitespace-only stored description falls back to the computer's name
                // from Environment.MachineName.
                if (string.IsNullOrEmpty(hostHostDescValue.Trim()))
                    hostHostDescValue = Environment.MachineName;
				if (App.IsUser)
				{
					hostHostDesc.Text = hostHostDescValue;  
					hostHostDesc.Focus();               
				}
				else
				{
					this.EnterPrisehostHostDesc.Text = hostHostDescValue;
					this.EnterPrisehostHostDesc.Focus();
				}
                hostHostKeyConfirm.Password = hostHostKey.Password = hostHostKeyValue;

                // Each Focus call moves focus, so the last successful call wins. The chain below
                // then makes the final choice: the first empty field among description, key and
                // confirmation, otherwise the enable button. Example: with description "OFFICE-PC"
                // and the key just cleared, focus ends on hostHostKey.
                hostHostKey.Focus();
                hostHostKeyConfirm.Focus();
                enableRemoteAccess.Focus();

                if (string.IsNullOrEmpty(this.hostHostDesc.Text.Trim()))
                {
                    if (App.IsUser)
                        this.hostHostDesc.Focus();
                    else
                        this.EnterPrisehostHostDesc.Focus();
                }
                else if (string.IsNullOrEmpty(hostHostKey.Password.Trim()))
                {
                    this.hostHostKey.Focus();
                }
                else if (string.IsNullOrEmpty(hostHostKeyConfirm.Password.Trim()))
                {
                    this.hostHostKeyConfirm.Focus();
                }
                else
                {
                    this.enableRemoteAccess.Focus();
                }

                // Leaves 34 units of bottom margin under the host list while either the sign-up or
                // the configure-now prompt is visible, and no margin otherwise.
                if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                {
                    this.GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    this.GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                }

            }
            else
            {

                // Host path: the same description lookup and machine-name fallback, but applied to
                // the compact host view.
                string hostHostKeyValue = "";
                string hostHostDescValue = "";
                hostHostDescValue = iniVarUTF.ReadUnicodeData("Host Description", "RegSettings");
                if (string.IsNullOrEmpty(hostHostDescValue.Trim()))
                    hostHostDescValue = Environment.MachineName;

                // Non-user roles need the group list. It is fetched only when the list is null or
                // empty, so a filled list is reused on later calls.
                if (!App.IsUser)
                {
                    if (this.lstGroupNameID == null || this.lstGroupNameID.Count == 0)
                    {
                        this.lstGroupNameID = FetchGroupsWithHostList(this.Username);
                    }
                }


                // The compact view is created once with this window passed in and is reused
                // afterwards. The block below runs whether it was just created or already existed.
                if (hostCompactView == null)
                {
                    hostCompactView = new HostCompactView(this);
                    RPCSuiteLog.WriteLogFile("2");
                }
                {
                    // The group combo box is refreshed on every call, so it reflects the list
                    // loaded above.
                    hostCompactView.UpdateGroupComboBox();
                    hostCompactView.LoginGrid.Visibility = Visibility.Collapsed;
                    hostCompactView.SignUpNowGrid.Visibility = Visibility.Collapsed;
                    hostCompactView.PreferenceGrid.Visibility = Visibility.Collapsed;
                    hostCompactView.CRAErrorText.Text = String.Empty;
                    
                    // Roles are tested in order: SuperAdmin, then IsUser, then SubAdmin or
                    // SubUser. The first true flag wins, and with none of them set only the common
                    // collapses above apply.
                    if (App.IsSuperAdmin)
                    {
                        hostCompactView.LogoutMenu.Visibility = Visibility.Visible;
                        string strUserName = iniVar.Read("Username", "DesktopIconClick");
                        if (!string.IsNullOrEmpty(strUserName))
                            hostCompactView.UsernameForDisplayLabel.Text = strUserName.Substring(0, 1).ToUpper();

                        hostCompactView.UsernameDisplayStack.ToolTip = strUserName;
                        // Text longer than 38 characters is cut to 34 plus "..." (37 in all), and
                        // the tooltip then carries the full label. Texts of 35 to 38 characters
                        // are kept as they are.
                        if (hostCompactView.ConfigureAlwaysOnTextBlock.Text.Length > 38)
                        {
                            string strCreateAAONLable = hostCompactView.ConfigureAlwaysOnTextBlock.Text.Substring(0, 34);
                            hostCompactView.ConfigureAlwaysOnTextBlock.Text = strCreateAAONLable + "...";
                            hostCompactView.ConfigureAlwaysOnTextBlock.ToolTip = ObriTo.Properties.strings.String_ConfigureAlwaysON;
                        }
                        else
                        {
                            hostCompactView.ConfigureAlwaysOnTextBlock.Text = hostCompactView.ConfigureAlwaysOnTextBlock.Text;
                        }

                        hostCompactView.CRAErrorText.Text = String.Empty;
                        hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Visible;
                        hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                        hostCompactView.SubUserSubAdminGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.FeedbackGrid.Visibility = Visibility.Collapsed;
                    }
                    else if (App.IsUser)
                    {
                        hostCompactView.LogoutMenu.Visibility = Visibility.Visible;

                        string strUserName = iniVar.Read("Username", "DesktopIconClick");
                        if (!string.IsNullOrEmpty(strUserName))
                            hostCompactView.UsernameForDisplayLabel.Text = strUserName.Substring(0, 1).ToUpper();

                        UsernameDisplayStack.ToolTip = strUserName;

                        hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Visible;
                        hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                        hostCompactView.SubUserSubAdminGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.FeedbackGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.CRAErrorText.Text = String.Empty;
                    }
                    else if (App.IsSubAdmin || App.IsSubUser)
                    {
                                                    
                        // Sub-admins and sub-users get no setup, login, sign-up, preference or
                        // trial panels; only SubUserSubAdminGrid is shown.
                        hostCompactView.LogoutMenu.Visibility = Visibility.Visible;
                        hostCompactView.LoginGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.SignUpNowGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                        hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                        hostCompactView.PreferenceGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.SubUserSubAdminGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.FeedbackGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.FreeTrialGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.SubUserSubAdminGrid.Visibility = Visibility.Visible;
                        hostCompactView.FeedbackGrid.Visibility = Visibility.Collapsed;
                    }

                    // Runs for every role after the role-specific block, so the panel visibility
                    // and description set here are the final ones.
                    if (App.IsUser)
                    {
                        hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Visible;
                        hostCompactView.hostHostDesc.Text = hostHostDescValue;
                        hostCompactView.hostHostDesc.Focus();
                        hostCompactView.CRAErrorText.Text = String.Empty;
                    }
                    else
                    {
                        hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Visible;
                        hostCompactView.EnterPrisehostHostDesc.Text = hostHostDescValue;
                        hostCompactView.EnterPrisehostHostDesc.Focus();
                        hostCompactView.CRAErrorText.Text = String.Empty;
                    }

                    // Both compact-view password boxes are cleared with the empty key value.
                    hostCompactView.hostHostKeyConfirm.Password = hostCompactView.hostHostKey.Password = hostHostKeyValue;

                    hostCompactView.hostHostKey.Focus();
                    hostCompactView.hostHostKeyConfirm.Focus();
                    hostCompactView.enableRemoteAccess.Focus();

                    // Same first-empty-field focus rule as the main window path, applied to the
                    // compact view's fields.
                    if (string.IsNullOrEmpty(hostCompactView.hostHostDesc.Text.Trim()))
                    {
                        if (App.IsUser)
                            hostCompactView.hostHostDesc.Focus();
                        else
                            EnterPrisehostHostDesc.Focus();
                    }
                    else if (string.IsNullOrEmpty(hostCompactView.hostHostKey.Password.Trim()))
                    {
                        hostCompactView.hostHostKey.Focus();
                    }
                    else if (string.IsNullOrEmpty(hostCompactView.hostHostKeyConfirm.Password.Trim()))
                    {
                        hostCompactView.hostHostKeyConfirm.Focus();
                    }
                    else
                    {
                        hostCompactView.enableRemoteAccess.Focus();
                    }
                    try
                    {
                        // Wrapped so that a failure to show the compact view does not stop the
                        // tray call below.
                        hostCompactView.Show();
                    }
                    catch (Exception e) { }
                }

            }
            // Runs on both the host and non-host paths.
            OpenCalvaBexFromTray(null, null);
        }

        /// <summary>
        /// Instant connect is allowed only when AccountStatus is not exactly "S" and FreeTrailDays
        /// is not exactly "0". An empty status or empty day count passes. When allowed and VPN is
        /// "1", the click does nothing; otherwise the session box is disabled and
        /// InstantRemoteControl starts the connection. When blocked, the modal upgrade box is shown
        /// unless bPopupOpned is already true. Exceptions are logged.
        /// </summary>
        private void instantConnect_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                string strAccountStatus = string.Empty;
                strAccountStatus = ini.Read("AccountStatus", "General Settings");
                string FreeTrailDays = string.Empty;
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                if (strAccountStatus != "S" || string.IsNullOrEmpty(strAccountStatus))
                {
                    if (FreeTrailDays != "0")
                    {
                        if (ini.Read("VPN", "General Settings") == "1")
                        {
                        }
                        else
                        {
                            // Disabling the session ID box keeps the ID from changing while the
                            // connection starts. InstantRemoteControl re-enables it only when
                            // starting the thread fails.
                            SessionIdBox.IsEnabled = false;
                            // The wait cursor is set before the call, and InstantRemoteControl
                            // sets it back to the arrow right after starting the connection
                            // thread.
                            Mouse.OverrideCursor = Cursors.Wait;
                            InstantRemoteControl();
                            SessionIDIntellisense.Visibility = Visibility.Collapsed;
                        }


                    }
                    else
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        // While bPopupOpned is true, a blocked click only resets the cursor and
                        // opens no second dialog.
                        if (bPopupOpned == false)
                        {
                            var myUpgradeBox = new UpgradeBox(this);
                            myUpgradeBox.Owner = this;
                            myUpgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            // The main window is dimmed to 0.3 opacity while the upgrade box is
                            // open. ShowDialog blocks until the box closes, and full opacity is
                            // restored afterwards.
                            this.Opacity = 0.3;
                            myUpgradeBox.ShowDialog();
                            myUpgradeBox.Opacity = 1;
                            this.Opacity = 1;
                        }
                    }
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    // Same guarded upgrade dialog as the expired-trial path, reached here because
                    // the account status is exactly "S".
                    if (bPopupOpned == false)
                    {
                        var myUpgradeBox = new UpgradeBox(this);
                        myUpgradeBox.Owner = this;
                        myUpgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;
                        myUpgradeBox.ShowDialog();
                        myUpgradeBox.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Ëxception @  instantConnect_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Blocking loop meant to run on its own thread. It opens or creates a manual-reset named
        /// event, waits on it, and on each signal queues the connecting UI onto the dispatcher. A
        /// failure to create the event is retried after one second, giving at most five attempts:
        /// retries one to four continue and the fifth failure ends the method. A thread abort also
        /// ends it.
        /// </summary>
        private void StartAnimationEvent()
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    // The "Global\" prefix puts the event in the machine-wide kernel namespace, so
                    // it can be signalled from another process or session. It starts unsignalled.
                    // Creating global objects can fail without the right privilege, and that case
                    // is handled by the retry path.
                    EventWaitHandle evtAnimation = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCStartAnimation");
                    
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("EndSession: Waiting");
                            // Waits with no timeout, so this thread sleeps until some other code
                            // sets the event.
                            evtAnimation.WaitOne();
                            RPCSuiteLog.WriteLogFile("EndSession Received");
                            // The event is manual-reset, so it must be reset straight after
                            // waking. Otherwise the next WaitOne would return at once and the UI
                            // would be redrawn in a tight loop.
                            evtAnimation.Reset();
                            // Send is the highest dispatcher priority. BeginInvoke queues the
                            // update without making this waiting thread block on the UI.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(() =>
                            {
                                // The same connecting state that InstantRemoteControl shows:
                                // errors cleared, session button hidden, progress ring and cancel
                                // button visible.
                                ErrorText.Visibility = Visibility.Collapsed;
                                ErrorText.Text = "";
                                ViewerUnableToConnect.Text = String.Empty;
                                ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                                SessionBtn.Visibility = Visibility.Collapsed;
                                ConnectingMsg.Content = "Connecting ...";
                                ProgessRing1.Visibility = Visibility.Visible;
                                CancelInstantSessionBtn.Visibility = Visibility.Visible;
                                StartConnectStack.Visibility = Visibility.Visible;
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort during the wait closes the event handle and leaves the
                            // method.
                            evtAnimation.Close();
                            evtAnimation = null;
                            return;
                        }
                        catch (Exception Ex)
                        {
                            // Other errors inside the wait loop are logged and the wait resumes.
                            // They do not count toward the creation retry limit.
                            RPCSuiteLog.WriteLogFile("Exception at StartAnimationEvent: " + Ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception Ex)
                {
                    // Only failures in creating the event reach here; each one waits a second and
                    // adds one to retryCount before the limit check.
                    Thread.Sleep(1000);
                    retryCount += 1;
                    RPCSuiteLog.WriteLogFile("Exception while creating animation event (" + retryCount + ") at StartAnimationEvent: " + Ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }

            } //while loop
        }

        /// <summary>
        /// Shows the connecting UI on the calling UI thread, then runs StartConnection on a new
        /// thread and returns at once without waiting for it. The new thread is not a background
        /// thread, so it keeps the process alive until StartConnection returns. If building or
        /// starting the thread fails, the idle UI is restored with an error message.
        /// </summary>
        void InstantRemoteControl()
        {
            try
            {
                ErrorText.Visibility = Visibility.Collapsed;
                ErrorText.Text = "";
                ViewerUnableToConnect.Text = String.Empty;
                ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                SessionBtn.Visibility = Visibility.Collapsed;
                ConnectingMsg.Content = "Connecting ...";
                ProgessRing1.Visibility = Visibility.Visible;
                CancelInstantSessionBtn.Visibility = Visibility.Visible;
                StartConnectStack.Visibility = Visibility.Visible;
                Thread thread = new Thread(new ThreadStart(this.StartConnection));
                // The apartment state must be set before Start; STA is the threading model WPF
                // requires for creating UI objects on a thread.
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                // The arrow cursor comes back as soon as the thread starts, not when the
                // connection completes.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception Ex)
            {
                // On failure the connecting UI is rolled back: the error text is shown, the
                // session button comes back, the session box is re-enabled and the progress stack
                // is hidden.
                RPCSuiteLog.WriteLogFile("RPCSuite : InstantAccess : Failed : Exception " + Ex.Message + Environment.NewLine + Ex.StackTrace);
                ErrorText.Visibility = Visibility.Collapsed;
                ErrorText.Text = "Unable to establish Instant RemotePC Connection";
                ErrorText.Visibility = Visibility.Visible;
                DisableConnect.Visibility = Visibility.Collapsed;
                SessionBtn.Visibility = Visibility.Visible;
                SessionIdBox.IsEnabled = true;
                StartConnectStack.Visibility = Visibility.Collapsed;
                ConnectingMsg.Content = "";
                Cursor = System.Windows.Input.Cursors.Arrow;
                SessionIdBox.IsEnabled = true;
                DisableConnect.Visibility = Visibility.Collapsed;
            }
            // Sets the window's own Cursor property, separate from Mouse.OverrideCursor, on both
            // the success and failure paths.
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

    }
}
