/*
 * Relays the compact view's control events to the main window (rpcSuit), which holds the sign-in,
 * remote-access, feedback and preference logic; most handlers pass sender and event through
 * unchanged. Buttons that start an action first copy this view's typed values into the main
 * window's controls, because the main window's handlers read their own boxes. The
 * connection-permission preferences are handled here and written straight to the settings ini
 * through the view's IniFile. Closing the view clears the main window's reference to it, so the
 * main window builds a new view the next time.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// The compact view's controls act through the main window: each handler that the layout
    /// wires and this view does not define runs the main window's handler of the same name; the
    /// empty ones have no such handler in any part.
    /// </summary>
    public partial class HostCompactView
    {
        /// <summary>
        /// Every forwarder uses ?. on rpcSuit. A view built only by the parameterless constructor
        /// has no main window, so its events do nothing instead of throwing.
        /// </summary>
        private void AboutRemotePC_Click(object sender, RoutedEventArgs e) => rpcSuit?.AboutRemotePC_Click(sender, e);
        private void AllowWindowsLogin_Checked(object sender, RoutedEventArgs e) => rpcSuit?.AllowWindowsLogin_Checked(sender, e);
        private void AllowWindowsLogin_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.AllowWindowsLogin_MouseEnter(sender, e);
        private void AllowWindowsLogin_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.AllowWindowsLogin_MouseLeave(sender, e);
        private void AllowWindowsLogin_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.AllowWindowsLogin_Unchecked(sender, e);
        private void BackFromPreference_MouseDown(object sender, MouseButtonEventArgs e) => rpcSuit?.BackFromPreference_MouseDown(sender, e);
        private void BackFromPreference_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.BackFromPreference_MouseEnter(sender, e);
        private void BackFromPreference_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.BackFromPreference_MouseLeave(sender, e);
        private void ConfigureForWOL_Click(object sender, RoutedEventArgs e) => rpcSuit?.ConfigureForWOL_Click(sender, e);
        private void ConfigureForWOL_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.ConfigureForWOL_MouseEnter(sender, e);
        private void ConfigureForWOL_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.ConfigureForWOL_MouseLeave(sender, e);
        private void ConnectViaRDP_Checked(object sender, RoutedEventArgs e) => rpcSuit?.ConnectViaRDP_Checked(sender, e);
        private void ConnectViaRDP_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.ConnectViaRDP_MouseEnter(sender, e);
        private void ConnectViaRDP_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.ConnectViaRDP_MouseLeave(sender, e);
        private void ConnectViaRDP_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.ConnectViaRDP_Unchecked(sender, e);
        /// <summary>
        /// The handover must come before the main window's handler runs. In the other order, the
        /// handler would act on whatever its own boxes held before, not on what the user typed
        /// here.
        /// </summary>
        private void EnableEntepriseRemoteAccess_Click(object sender, RoutedEventArgs e) { HandOverToMainWindow(); rpcSuit?.EnableEntepriseRemoteAccess_Click(sender, e); }
        private void EnterPrisehostHostDesc_PreviewKeyDown(object sender, KeyEventArgs e) => rpcSuit?.EnterPrisehostHostDesc_PreviewKeyDown(sender, e);
        /// <summary>
        /// Typing in the description needs no action here. The text reaches the main window only
        /// when an action button copies it over.
        /// </summary>
        private void EnterPrisehostHostDesc_TextChanged(object sender, TextChangedEventArgs e) { }
        private void ForgotPasswordButtonLocalized_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.ForgotPasswordButtonLocalized_MouseEnter(sender, e);
        private void ForgotPasswordButtonLocalized_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.ForgotPasswordButtonLocalized_MouseLeave(sender, e);
        private void ForgotPasswordButton_Click(object sender, MouseButtonEventArgs e) => rpcSuit?.ForgotPasswordButton_Click(sender, e);
        /// <summary>
        /// The sender passed on is this view's control, not the main window's, so a main-window
        /// handler that reads its sender sees the compact view's element.
        /// </summary>
        private void GroupCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e) => rpcSuit?.GroupCombobox_SelectionChanged(sender, e);
        private void HWAcclr_Checked(object sender, RoutedEventArgs e) => rpcSuit?.HWAcclr_Checked(sender, e);
        private void HWAcclr_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.HWAcclr_Unchecked(sender, e);
        private void HelpForKey_MouseDown(object sender, MouseButtonEventArgs e) => rpcSuit?.HelpForKey_MouseDown(sender, e);
        private void Hibernate_Checked(object sender, RoutedEventArgs e) => rpcSuit?.Hibernate_Checked(sender, e);
        private void Hibernate_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.Hibernate_Unchecked(sender, e);
        private void Image_MouseDown(object sender, MouseButtonEventArgs e) => rpcSuit?.Image_MouseDown(sender, e);
        private void Image_MouseEnter_3(object sender, MouseEventArgs e) => rpcSuit?.Image_MouseEnter_3(sender, e);
        private void Image_MouseLeave_3(object sender, MouseEventArgs e) => rpcSuit?.Image_MouseLeave_3(sender, e);
        private void InstallDisplayDriver_click(object sender, RoutedEventArgs e) => rpcSuit?.InstallDisplayDriver_click(sender, e);
        private void InstallPrinterDriver_click(object sender, RoutedEventArgs e) => rpcSuit?.InstallPrinterDriver_click(sender, e);
        private void KeyCombination_Checked(object sender, RoutedEventArgs e) => rpcSuit?.KeyCombination_Checked(sender, e);
        private void KeyCombination_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.KeyCombination_Unchecked(sender, e);
        private void KnowMore_Click(object sender, RoutedEventArgs e) => rpcSuit?.KnowMore_Click(sender, e);
        /// <summary>
        /// Sign-in reads the user name, password and remember flag, so these are handed over first.
        /// </summary>
        private void LoginButton_Click(object sender, RoutedEventArgs e) { HandOverToMainWindow(); rpcSuit?.LoginButton_Click(sender, e); }
        private void LoginButton_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.LoginButton_MouseEnter(sender, e);
        private void LoginButton_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.LoginButton_MouseLeave(sender, e);
        private void LogoutArrow_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.LogoutArrow_MouseEnter(sender, e);
        private void LogoutArrow_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.LogoutArrow_MouseLeave(sender, e);
        private void LogoutMenuItem_Click(object sender, RoutedEventArgs e) => rpcSuit?.LogoutMenuItem_Click(sender, e);
        private void LogoutMenu_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.LogoutMenu_MouseEnter(sender, e);
        private void LogoutMenu_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.LogoutMenu_MouseLeave(sender, e);
        private void NewToRPC_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.NewToRPC_MouseEnter(sender, e);
        private void NewToRPC_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.NewToRPC_MouseLeave(sender, e);
        private void NewToRPC_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => rpcSuit?.NewToRPC_MouseLeftButtonDown(sender, e);
        private void NonSSOButton_Click(object sender, MouseButtonEventArgs e) => rpcSuit?.NonSSOButton_Click(sender, e);
        /// <summary>
        /// Handled in this view rather than forwarded: it stores the choice and enables or greys
        /// out the three request-action options.
        /// </summary>
        private void PermissionRequest_Checked(object sender, RoutedEventArgs e) => UpdatePermissionRequest(true);
        /// <summary>
        /// The permission options reuse the hover handlers of removeWPCheck, so they all share that
        /// one hover behaviour in the main window.
        /// </summary>
        private void PermissionRequest_MouseEnter(object sender, MouseEventArgs e) => removeWPCheck_MouseEnter(sender, e);
        private void PermissionRequest_MouseLeave(object sender, MouseEventArgs e) => removeWPCheck_MouseLeave(sender, e);
        private void PermissionRequest_Unchecked(object sender, RoutedEventArgs e) => UpdatePermissionRequest(false);
        private void Rememberme_Checked(object sender, RoutedEventArgs e) => rpcSuit?.Rememberme_Checked(sender, e);
        private void Rememberme_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.Rememberme_Unchecked(sender, e);
        private void SSOButton_Click(object sender, RoutedEventArgs e) => rpcSuit?.SSOButton_Click(sender, e);
        private void SSOLabel_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.SSOLabel_MouseEnter(sender, e);
        private void SSOLabel_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.SSOLabel_MouseLeave(sender, e);
        private void SSOLoginButton_Click(object sender, RoutedEventArgs e) { HandOverToMainWindow(); rpcSuit?.SSOLoginButton_Click(sender, e); }
        private void SignUpButton_Click(object sender, MouseButtonEventArgs e) => rpcSuit?.SignUpButton_Click(sender, e);
        private void TrustedClose_Click(object sender, RoutedEventArgs e) => rpcSuit?.TrustedClose_Click(sender, e);
        private void UpgradeAccountBtn_Click(object sender, RoutedEventArgs e) => rpcSuit?.UpgradeAccountBtn_Click(sender, e);
        private void UpgradeAccountBtn_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.UpgradeAccountBtn_MouseEnter(sender, e);
        private void UpgradeAccountBtn_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.UpgradeAccountBtn_MouseLeave(sender, e);
        private void Upgrade_Click(object sender, RoutedEventArgs e) => rpcSuit?.Upgrade_Click(sender, e);
        private void Upgrade_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.Upgrade_MouseEnter(sender, e);
        private void Upgrade_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.Upgrade_MouseLeave(sender, e);
        private void UsernameDisplayStack_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.UsernameDisplayStack_MouseEnter(sender, e);
        private void aeroCheck_Checked(object sender, RoutedEventArgs e) => rpcSuit?.aeroCheck_Checked(sender, e);
        private void aeroCheck_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.aeroCheck_Unchecked(sender, e);
        /// <summary>
        /// Each radio button passes its action code and the two buttons to clear. For example,
        /// allowautomatically writes "2" and unchecks rejectautomatically and allowrequestexpires.
        /// </summary>
        private void allowautomatically_Checked(object sender, RoutedEventArgs e) => UpdateRequestAction("2", rejectautomatically, allowrequestexpires);
        private void allowautomatically_MouseEnter(object sender, MouseEventArgs e) => removeWPCheck_MouseEnter(sender, e);
        private void allowautomatically_MouseLeave(object sender, MouseEventArgs e) => removeWPCheck_MouseLeave(sender, e);
        private void allowrequestexpires_Checked(object sender, RoutedEventArgs e) => UpdateRequestAction("3", rejectautomatically, allowautomatically);
        private void allowrequestexpires_MouseEnter(object sender, MouseEventArgs e) => removeWPCheck_MouseEnter(sender, e);
        private void allowrequestexpires_MouseLeave(object sender, MouseEventArgs e) => removeWPCheck_MouseLeave(sender, e);
        private void checkBoxFont_Checked(object sender, RoutedEventArgs e) => rpcSuit?.checkBoxFont_Checked(sender, e);
        private void checkBoxFont_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.checkBoxFont_Unchecked(sender, e);
        private void enableAutoUpdate_Checked(object sender, RoutedEventArgs e) => rpcSuit?.enableAutoUpdate_Checked(sender, e);
        private void enableAutoUpdate_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.enableAutoUpdate_Unchecked(sender, e);
        private void enableLanCombo_Checked(object sender, RoutedEventArgs e) => rpcSuit?.enableLanCombo_Checked(sender, e);
        private void enableLanCombo_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.enableLanCombo_Unchecked(sender, e);
        private void enableRemoteAccess_Click(object sender, RoutedEventArgs e) { HandOverToMainWindow(); rpcSuit?.enableRemoteAccess_Click(sender, e); }
        private void enableRemoteAccess_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.enableRemoteAccess_MouseEnter(sender, e);
        private void enableRemoteAccess_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.enableRemoteAccess_MouseLeave(sender, e);
        /// <summary>
        /// The one forwarder whose main-window target has a different name: fbClose_Click maps to
        /// fbClose_Click_1.
        /// </summary>
        private void fbClose_Click(object sender, RoutedEventArgs e) => rpcSuit?.fbClose_Click_1(sender, e);
        private void fbClose_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.fbClose_MouseEnter(sender, e);
        private void fbClose_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.fbClose_MouseLeave(sender, e);
        private void fbContactNo_GotFocus(object sender, RoutedEventArgs e) => rpcSuit?.fbContactNo_GotFocus(sender, e);
        private void fbContactNo_KeyDown(object sender, KeyEventArgs e) => rpcSuit?.fbContactNo_KeyDown(sender, e);
        private void fbContactNo_LostFocus(object sender, RoutedEventArgs e) => rpcSuit?.fbContactNo_LostFocus(sender, e);
        private void fbContactNo_PreviewTextInput(object sender, TextCompositionEventArgs e) => rpcSuit?.fbContactNo_PreviewTextInput(sender, e);
        private void fbMsg_GotFocus(object sender, RoutedEventArgs e) => rpcSuit?.fbMsg_GotFocus(sender, e);
        private void fbMsg_LostFocus(object sender, RoutedEventArgs e) => rpcSuit?.fbMsg_LostFocus(sender, e);
        private void fbMsg_TextChanged(object sender, TextChangedEventArgs e) { }
        /// <summary>
        /// The feedback send reads the name, contact number and message, so the view's values are
        /// copied over first.
        /// </summary>
        private void fbSend_Click(object sender, RoutedEventArgs e) { HandOverToMainWindow(); rpcSuit?.fbSend_Click(sender, e); }
        private void fbSend_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.fbSend_MouseEnter(sender, e);
        private void fbSend_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.fbSend_MouseLeave(sender, e);
        private void fbUsername_GotFocus(object sender, RoutedEventArgs e) => rpcSuit?.fbUsername_GotFocus(sender, e);
        private void fbUsername_LostFocus(object sender, RoutedEventArgs e) => rpcSuit?.fbUsername_LostFocus(sender, e);
        private void fbUsername_TextChanged(object sender, TextChangedEventArgs e) => rpcSuit?.fbUsername_TextChanged(sender, e);
        private void hostHostDesc_GotFocus(object sender, RoutedEventArgs e) => rpcSuit?.hostHostDesc_GotFocus(sender, e);
        private void hostHostDesc_LostFocus(object sender, RoutedEventArgs e) => rpcSuit?.hostHostDesc_LostFocus(sender, e);
        private void hostHostDesc_PreviewKeyDown(object sender, KeyEventArgs e) => rpcSuit?.hostHostDesc_PreviewKeyDown(sender, e);
        private void hostHostDesc_TextChanged(object sender, TextChangedEventArgs e) { }
        private void hostHostKeyConfirm_GotFocus(object sender, RoutedEventArgs e) => rpcSuit?.hostHostKeyConfirm_GotFocus(sender, e);
        private void hostHostKeyConfirm_KeyUp(object sender, KeyEventArgs e) => rpcSuit?.hostHostKeyConfirm_KeyUp(sender, e);
        private void hostHostKeyConfirm_LostFocus(object sender, RoutedEventArgs e) => rpcSuit?.hostHostKeyConfirm_LostFocus(sender, e);
        private void hostHostKey_GotFocus(object sender, RoutedEventArgs e) => rpcSuit?.hostHostKey_GotFocus(sender, e);
        private void hostHostKey_LostFocus(object sender, RoutedEventArgs e) => rpcSuit?.hostHostKey_LostFocus(sender, e);
        private void hostHostKey_PasswordChanged(object sender, RoutedEventArgs e) => rpcSuit?.hostHostKey_PasswordChanged(sender, e);
        private void password_KeyDown(object sender, KeyEventArgs e) => rpcSuit?.password_KeyDown(sender, e);
        private void password_PasswordChanged(object sender, RoutedEventArgs e) => rpcSuit?.password_PasswordChanged(sender, e);
        /// <summary>
        /// Rejecting automatically is action "1"; it clears the allow and allow-on-expiry choices.
        /// </summary>
        private void rejectautomatically_Checked(object sender, RoutedEventArgs e) => UpdateRequestAction("1", allowautomatically, allowrequestexpires);
        private void rejectautomatically_MouseEnter(object sender, MouseEventArgs e) => removeWPCheck_MouseEnter(sender, e);
        private void rejectautomatically_MouseLeave(object sender, MouseEventArgs e) => removeWPCheck_MouseLeave(sender, e);
        private void removeWPCheck_Checked(object sender, RoutedEventArgs e) => rpcSuit?.removeWPCheck_Checked(sender, e);
        private void removeWPCheck_MouseEnter(object sender, MouseEventArgs e) => rpcSuit?.removeWPCheck_MouseEnter(sender, e);
        private void removeWPCheck_MouseLeave(object sender, MouseEventArgs e) => rpcSuit?.removeWPCheck_MouseLeave(sender, e);
        private void removeWPCheck_Unchecked(object sender, RoutedEventArgs e) => rpcSuit?.removeWPCheck_Unchecked(sender, e);
        private void ssousername_GotFocus(object sender, RoutedEventArgs e) => rpcSuit?.ssousername_GotFocus(sender, e);
        private void ssousername_LostFocus(object sender, RoutedEventArgs e) => rpcSuit?.ssousername_LostFocus(sender, e);
        private void ssousername_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => rpcSuit?.ssousername_MouseLeftButtonDown(sender, e);
        private void ssousername_TextChanged(object sender, TextChangedEventArgs e) => rpcSuit?.ssousername_TextChanged(sender, e);
        private void username_GotFocus(object sender, RoutedEventArgs e) => rpcSuit?.username_GotFocus(sender, e);
        private void username_LostFocus(object sender, RoutedEventArgs e) => rpcSuit?.username_LostFocus(sender, e);
        private void username_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => rpcSuit?.username_MouseLeftButtonDown(sender, e);
        private void username_PreviewKeyDown(object sender, KeyEventArgs e) => rpcSuit?.username_PreviewKeyDown(sender, e);
        private void username_TextChanged(object sender, TextChangedEventArgs e) => rpcSuit?.username_TextChanged(sender, e);

        /// <summary>
        /// The main window's handlers read the main window's own boxes: this view's values are
        /// handed over before one of them runs.
        /// </summary>
        private void HandOverToMainWindow()
        {
            // With no main window there are no controls to copy into.
            if (rpcSuit == null)
            {
                return;
            }
            // Copies every input that the main window's action handlers read: sign-in, single
            // sign-on, host description and keys, enterprise description and group, and feedback.
            // A field added to this view must be added here too, or the main window keeps its own
            // old value.
            rpcSuit.username.Text = username.Text;
            // Password boxes expose their text only through Password, so they are copied that way
            // rather than through Text.
            rpcSuit.password.Password = password.Password;
            rpcSuit.Remember_CheckBox.IsChecked = Remember_CheckBox.IsChecked;
            rpcSuit.ssousername.Text = ssousername.Text;
            rpcSuit.SSORemember_CheckBox.IsChecked = SSORemember_CheckBox.IsChecked;
            rpcSuit.hostHostDesc.Text = hostHostDesc.Text;
            rpcSuit.hostHostKey.Password = hostHostKey.Password;
            rpcSuit.hostHostKeyConfirm.Password = hostHostKeyConfirm.Password;
            rpcSuit.EnterPrisehostHostDesc.Text = EnterPrisehostHostDesc.Text;
            // The group is copied by index, so it names the same group only if both combo boxes
            // hold the same items in the same order. This view's list comes from
            // rpcSuit.lstGroupNameID.
            rpcSuit.GroupCombobox.SelectedIndex = GroupCombobox.SelectedIndex;
            rpcSuit.fbUsername.Text = fbUsername.Text;
            rpcSuit.fbContactNo.Text = fbContactNo.Text;
            rpcSuit.fbMsg.Text = fbMsg.Text;
        }

        /// <summary>
        /// Whether a connection request needs this user's permission ([UserAccess] HostAllowDeny);
        /// the three choices of what an unanswered request does follow it.
        /// </summary>
        private void UpdatePermissionRequest(bool isChecked)
        {
            // While PreferenceLoading is true nothing is written or enabled. Setting IsChecked
            // from code raises these same events, and without this guard it would rewrite the ini.
            if (PreferenceLoading)
            {
                return;
            }
            // Stored as "1" or "0". For example, unchecking writes HostAllowDeny=0 under
            // [UserAccess], and the next line greys out all three action choices.
            ini.Write("HostAllowDeny", isChecked ? "1" : "0", "UserAccess");
            // The chained assignment gives all three radio buttons the same IsEnabled value as the
            // checkbox.
            rejectautomatically.IsEnabled = allowautomatically.IsEnabled = allowrequestexpires.IsEnabled = isChecked;
        }

        /// <summary>
        /// What an unanswered connection request does: "1" reject, "2" allow, "3" allow when it
        /// expires ([UserAccess] HostAllowDenyAction); the other two choices are cleared.
        /// </summary>
        private void UpdateRequestAction(string action, RadioButton other1, RadioButton other2)
        {
            // The same loading guard as for the permission checkbox: values set from code must not
            // be written back.
            if (PreferenceLoading)
            {
                return;
            }
            // The other two are unchecked by hand, so only the clicked choice stays checked
            // whatever grouping the layout gives the buttons.
            other1.IsChecked = false;
            other2.IsChecked = false;
            // For example, checking allowrequestexpires writes HostAllowDenyAction=3 under
            // [UserAccess]. Only a newly checked button writes anything.
            ini.Write("HostAllowDenyAction", action, "UserAccess");
        }

        /// <summary>
        /// Shows the feedback form with the signed-in user's address.
        /// </summary>
        private void SendErrorReportMenu_Click(object sender, RoutedEventArgs e)
        {
            // The stored sign-in name is kept under [DesktopIconClick] Username, the same key the
            // comment window uses to find the cached host list.
            string user = ini.Read("Username", "DesktopIconClick");
            if (!string.IsNullOrEmpty(user))
            {
                // The avatar label shows the name's first letter in upper case, so a name starting
                // with "m" gives "M". This is skipped for an empty name, where Substring would
                // throw.
                UsernameForDisplayLabel.Text = user.Substring(0, 1).ToUpper();
            }
            // Set even when the name is empty, so the form never keeps a name from an earlier
            // opening.
            fbUsername.Text = user;
            // Hides every other panel of the view, so only the feedback form and the logout menu
            // are visible.
            LoginGrid.Visibility = SignUpNowGrid.Visibility = ConfigureRemoteAccess.Visibility = EnterPriseConfigureRemoteAccess.Visibility = Visibility.Hidden;
            FreeTrialGrid.Visibility = FreeTrialWithoutConfigureGrid.Visibility = PreferenceGrid.Visibility = Visibility.Hidden;
            FeedbackGrid.Visibility = LogoutMenu.Visibility = Visibility.Visible;
            // The message and contact number start blank each time the form opens, and the caret
            // goes to the contact number.
            fbMsg.Text = fbContactNo.Text = string.Empty;
            fbContactNo.Focus();
            // Brings the view up if it was hidden when the menu item was used.
            Show();
        }

        /// <summary>
        /// A closed window cannot be shown again: the main window makes a new view next time.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // The reference is cleared only when it still points at this view, so closing an older
            // view cannot drop a newer one the main window has since made.
            if (rpcSuit != null && rpcSuit.hostCompactView == this)
            {
                rpcSuit.hostCompactView = null;
            }
        }
    }
}
