/*
 * Event handlers for the remote-PC window: a username suggestion dropdown, a meeting button that
 * opens a web page in the browser, preference checkboxes that persist settings and update the
 * in-session popup and tray icon, and small key and text-input filters. Most handlers share the
 * ini settings object. The checkbox handlers also read the PreferenceLoading flag and reset it, so
 * one programmatic check or uncheck skips the settings write. Popup and tray updates go through
 * BallonPopUp and notifyIcon, and each handler first checks that these exist.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WebSocketSharp;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window
    {
        #region Events

        /// <summary>
        /// SSO DropDown MouseLeftButtonDown Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SSODropDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the dropdown toggles the list: a click while it is visible only hides it,
            // and any other click rebuilds the items.
            if (UsernameIntellisense.Visibility == System.Windows.Visibility.Visible)
            {
                UsernameIntellisense.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // The search list is cleared before it is filled, so repeated clicks do not stack
                // duplicate entries.
                StoredUsernameSearchList.Clear();

                // bSSOLogin decides which textbox is checked. Both branches behave the same way:
                // with text present, every stored name is copied unfiltered into the search list;
                // otherwise the complete list is bound directly.
                if (!bSSOLogin)
                {
                    if (!String.IsNullOrEmpty(username.Text.Trim()))
                    {
                        foreach (string item in StoredUsernameCompleteList)
                        {
                            StoredUsernameSearchList.Add(item);
                        }

                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    }
                    else
                    {
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(ssousername.Text.Trim()))
                    {
                        foreach (string item in StoredUsernameCompleteList)
                        {
                            StoredUsernameSearchList.Add(item);
                        }

                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    }
                    else
                    {
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                    }
                }

                // The source is a plain list with no change notifications, so the view is
                // refreshed by hand; when the same list instance is rebound, the control would
                // otherwise keep showing stale items.
                UsernameIntellisense.Items.Refresh();

                // The cast needs both username lists to be List<string>. With no entries the popup
                // stays hidden and Intellisense is left unchanged.
                if (((List<string>)UsernameIntellisense.ItemsSource).Count > 0)
                {
                    Intellisense = true;
                    UsernameIntellisense.Visibility = System.Windows.Visibility.Visible;
                }
            }

            // Marking the routed event handled keeps ancestor elements from also processing this
            // mouse-down.
            e.Handled = true;
        }

        /// <summary>
        /// Sso Username TextChanged Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void ssousername_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke in the SSO username box reruns the shared suggestion logic.
            IntellisenseForUsername();
        }


        /// <summary>
        /// MeetingStackPanel MouseEnter Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeetingStackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover uses a lighter shade than the colour set on mouse leave.
            MeetingStackPanel.Background = new SolidColorBrush(Color.FromRgb(255, 136, 110));
        }

        /// <summary>
        /// MeetingStackPanel MouseLeave Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeetingStackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the resting colour set by this handler pair.
            MeetingStackPanel.Background = new SolidColorBrush(Color.FromRgb(248, 113, 82));
        }

        /// <summary>
        /// MeetingButton MouseLeftButtonDown Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeetingButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Auto sign-in is considered only when key Login in section DesktopIconClick is
                // exactly "true"; the string match is case-sensitive.
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    IniFile RPCSettingsIniFile = new IniFile("RPCSettings.ini");

                    // The viewer token and the per-user token come from a separate
                    // RPCSettings.ini. The per-user token is keyed by the trimmed desktop-icon
                    // username.
                    string _viewerAT = RPCSettingsIniFile.Read("ViewerAT", "AT");
                    string _desktopIconUsername = ini.Read("Username", "DesktopIconClick");
                    string _loginAPIAT = RPCSettingsIniFile.Read(_desktopIconUsername.Trim(), "AT");

                    // Auto sign-in is attempted only when two-factor is recorded as "NO" for the
                    // desktop-icon user. For any other value the plain meeting page is opened.
                    if (ini.Read("2FAEnable", _desktopIconUsername.Trim()) == "NO")
                    {
                        // Each name and value is URL-encoded, so a token "a b" becomes
                        // "token=a+b", and the full query reads token=...&topic=...&op=login.
                        string _postParameter = "";
                        _postParameter = _postParameter + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(_viewerAT);
                        _postParameter = _postParameter + "&" + HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(_loginAPIAT);
                        _postParameter = _postParameter + "&" + HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("login");

                        // Starting a URL as a process opens it in the default browser.
                        Process.Start("https://www.meetinghost.example/rpcnew/auto?" + _postParameter);
                    }
                    else
                    {
                        Process.Start("https://www.meetinghost.example/meeting.htm");
                    }
                }
                else
                {
                    Process.Start("https://www.meetinghost.example/meeting.htm");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception While click on Meeting button: " + ex.ToString());
                Process.Start("https://www.meetinghost.example/meeting.htm");
            }
        }

        /// <summary>
        /// ShowRemoteaccessNotificationschkBox Checked Event -- BackgroundApp Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowRemoteaccessNotificationschkBox_Checked(object sender, RoutedEventArgs e)
        {
            // While PreferenceLoading is true the checkbox is being set from stored settings, so
            // the value is not written back.
            if (!PreferenceLoading)
            {
                ini.Write("ShowRPCNotifications", "1", "General Settings");
            }
            // The flag is reset unconditionally, so it suppresses exactly one handler call.
            PreferenceLoading = false;

            try
            {
                // The popup and tray menu change only while either session flag is "1"; outside a
                // session only the preference is saved.
                if (ini.Read("InSession", "General Settings") == "1" || ini.Read("InstantInSession", "General Settings") == "1")
                {
                    if (BallonPopUp != null)
                    {
                        // In toast mode the popup is 300 wide, the whiteboard and its ink canvas
                        // are hidden, and the toast grid is visible. AdjustWindow runs both before
                        // and after Show.
                        BallonPopUp.Width = 300;
                        BallonPopUp.Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Hidden;
                        BallonPopUp.Whiteboard.Visibility = System.Windows.Visibility.Collapsed;
                        BallonPopUp.MainToastPopupGrid.Visibility = System.Windows.Visibility.Visible;
                        BallonPopUp.WBoardGrid.Visibility = System.Windows.Visibility.Collapsed;
                        BallonPopUp.AdjustWindow();
                        BallonPopUp.Show();
                        BallonPopUp.AdjustWindow();

                        if (notifyIcon != null)
                        {
                            // In-session items are removed from the tray menu while the popup is
                            // showing, the reverse of the Unchecked handler.
                            notifyIcon.HideInsessionMenuItems();
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        ///  ShowRemoteaccessNotificationschkBox UnChecked Event -- BackgroundApp Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowRemoteaccessNotificationschkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("ShowRPCNotifications", "0", "General Settings");
            }
            PreferenceLoading = false;

            try
            {
                if (ini.Read("InSession", "General Settings") == "1" || ini.Read("InstantInSession", "General Settings") == "1")
                {
                    if (BallonPopUp != null)
                    {
                        // The popup is hidden first, even when it has no whiteboard.
                        BallonPopUp.Hide();

                        if (BallonPopUp.Whiteboard != null)
                        {
                            BallonPopUp.Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Hidden;
                            BallonPopUp.Whiteboard.Visibility = System.Windows.Visibility.Collapsed;
                            BallonPopUp.Hide();
                        }

                        if (notifyIcon != null)
                        {
                            // A ViewerType of "6" selects the Linux variant of the in-session menu
                            // items. Any other value, including a missing one, uses the standard
                            // items.
                            if (String.Compare(ini.Read("ViewerType", "ConnectedMachine"), "6") == 0)
                            {
                                notifyIcon.ShowInsessionMenuItemsForLinux();
                            }
                            else
                            {
                                notifyIcon.ShowInsessionMenuItems();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// ShowHidechkBox Checked event --BackgroundApp Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowHidechkBox_Checked(object sender, RoutedEventArgs e)
        {
            // The setting is inverted: checked stores MinimizeTray as "0" and shows the tray icon.
            // When notifyIcon is null nothing is written.
            if (notifyIcon != null)
            {
                ini.Write("MinimizeTray", "0", "General Settings");
                notifyIcon.ShowNotifyIcon();
            }
        }
        /// <summary>
        /// ShowHidechkBox unchecked event  --BackgroundApp Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowHidechkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (notifyIcon != null)
            {
                // Unchecked stores MinimizeTray as "1" and hides the tray icon; nothing is written
                // without an icon.
                ini.Write("MinimizeTray", "1", "General Settings");
                notifyIcon.HideNotifyIcon();
                RPCSuiteLog.WriteLogFile("Hide 24");
            }
        }

        /// <summary>
        /// ShowHidechkBox MouseEnter event --BackgroundApp Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowHidechkBox_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// ShowHidechkBox MouseLeave event --BackgroundApp Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowHidechkBox_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// ShowRemoteaccessNotificationschkBox Mouse Enter Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowRemoteaccessNotificationschkBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // The window's cursor is compared, and the override is skipped while it shows Wait.
            // Mouse.OverrideCursor applies to the whole application.
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// ShowRemoteaccessNotificationschkBox MouseLeave Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowRemoteaccessNotificationschkBox_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                // On leave the override is set to Arrow rather than cleared, and again only when
                // the window cursor is not Wait.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        internal void fbContactNo_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Top-row and numpad digits each form a contiguous range in the Key enum: Key.D5 and
        /// Key.NumPad5 return true, Key.A returns false. Only the key is checked, so Shift+D5 also
        /// counts as a digit.
        /// </summary>
        private bool IsNumberKey(System.Windows.Input.Key inKey)
        {
            if ((inKey < System.Windows.Input.Key.D0 || inKey > System.Windows.Input.Key.D9) &&
                (inKey < Key.NumPad0 || inKey > Key.NumPad9))
            {
                return false;
            }
            return true;
        }

        private bool IsDelOrBackspaceOrTabKey(System.Windows.Input.Key inKey)
        {
            // Only Delete, Backspace and Tab qualify; arrow keys and Enter return false.
            return inKey == System.Windows.Input.Key.Delete || inKey == System.Windows.Input.Key.Back || inKey == System.Windows.Input.Key.Tab;
        }

        #endregion

        #region PASSWORD REGION//

        /// <summary>
        /// Host Password Password Changed Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void hostHostKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any change to the host key clears the previous error message, so stale errors do not
            // remain while the user retypes.
            CRAErrorText.Text = "";
        }

        #endregion

        #region INPREVIEWTEXTBOXKEYDOWNEVENTS

        /// <summary>
        /// The pattern matches any run of non-digit characters. Setting Handled to true rejects the
        /// whole typed chunk: "5" is accepted, while "5a" or "-" is blocked. An empty composition
        /// text does not match and passes through.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion
    }
}
