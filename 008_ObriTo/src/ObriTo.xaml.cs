/*
 * Handles a group of window events for the remote PC window: removing a host's file-transfer
 * desktop shortcut, opening a comments dialog, limiting pasted text to digits, saving per-user
 * menu and codec choices, clearing context menus when other elements are clicked, and cancelling
 * an instant session. Settings live in INI files, and most handlers first read the login user name
 * stored with the Username and DesktopIconClick entry, then read or write values tied to that
 * name. Cancelling an instant session runs in a fixed order. First the viewer process recorded for
 * the current instant ID is killed, then an end-session message is sent over the instant web
 * socket, then a named global event is signalled, and finally the session-ID box is reset.
 * Failures are written to RPCSuiteLog and not rethrown, so the window stays usable after a failed
 * step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using WebSocketClient;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Point = System.Windows.Point;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Scans the desktop's .lnk files, reads the pipe-separated data stored in each shortcut,
        /// and removes the ones that open a file-transfer session ("FT") to the right-clicked host
        /// under the current account URL. For each removed shortcut it also deletes that host's
        /// ShortCut_&lt;user&gt; key from HostDesc.ini and shows a message.
        /// </summary>
        private void ContextMenuDeleteFTShortcut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This local IniFile over RPCSettings.ini hides the class-level ini field, so
                // every ini call below reads this file.
                IniFile ini = new IniFile("RPCSettings.ini");
                string loginUsername = ini.Read("Username", "DesktopIconClick");
                IniFileForUnicode HostDetail = new IniFileForUnicode("HostDesc.ini");
                DirectoryInfo desktopDir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                // Only .lnk files directly in the desktop folder are listed; subfolders are not
                // searched.
                List<FileInfo> files = desktopDir.GetFiles("*.lnk").ToList<FileInfo>();
                foreach (var file in files)
                {
                    string targetfile = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\" + file;
                    string val = string.Empty;
                    // The third argument is passed empty. If no shortcut data comes back, val
                    // stays empty and the file is skipped by the check below.
                    ObriTo.RemotePCSuit.GetShortcutInfo(targetfile, out val, "");
                    if (!string.IsNullOrEmpty(val))
                    {
                        // Shortcut data comes in two layouts that differ in field count. Both keep
                        // the machine ID at index 0 and the account URL at index 2. The session
                        // type sits at index 4 in the six-field form and at index 3 in the
                        // five-field form. For example, "M1|a|U|b|FT|c" is removed when the
                        // clicked host's ID is M1 and the user's AT value is U, while
                        // "M1|a|U|RD|x" is kept because its type is not FT.
                        string[] values = val.Split('|');
                        // The account URL is the AT value tied to the trimmed login user name. It
                        // is read again for each shortcut, and any field count other than five or
                        // six is ignored.
                        string url = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "AT");                      
                        if (values.Count() == 6)
                        {                           
                            if (values[0] == ContextMenuClickedItem.MachineID && values[2] == url && values[4] == "FT")
                            {                         
                                // The scan carries on after a deletion, so several matching
                                // shortcuts are each removed, each clears the same key, and each
                                // shows its own message.
                                System.IO.File.Delete(targetfile);
                                HostDetail.DeleteKey(ContextMenuClickedItem.MachineID, "ShortCut_" + loginUsername);
                                DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is removed", false);
                            }
                        }
                        else if (values.Count() == 5)
                        {                            
                            if (values[0] == ContextMenuClickedItem.MachineID && values[2] == url && values[3] == "FT")
                            {                             
                                System.IO.File.Delete(targetfile);
                                HostDetail.DeleteKey(ContextMenuClickedItem.MachineID, "ShortCut_" + loginUsername);
                                DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is removed", false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any shortcut ends the whole scan, so files after the failing
                // one are not checked.
                RPCSuiteLog.WriteLogFile("E @ ContextMenuDeleteFTShortcut_Click [" + Convert.ToString(ex) + "]");
            }

        }
        /// <summary>
        /// Opens the Comments dialog for the right-clicked host as a modal child of this window. It
        /// does nothing when the network check fails or when the item has no machine ID, and it
        /// gives no message in either case.
        /// </summary>
        private void ContextMenuComments_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsNetWorkAvailable())
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(ContextMenuClickedItem.MachineID))
                {
                    // The window is dimmed while the dialog is open. ShowDialog blocks until the
                    // dialog closes, and the line after it then restores full opacity.
                    this.Opacity = 0.5;
                    Comments comments = new Comments(ContextMenuClickedItem, this);
                    comments.Owner = this;
                    comments.ShowDialog();
                    this.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ContextMenuComments_Click [" + Convert.ToString(ex) + "]");
            }
        }

        private void hostHostKey_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        private void hostHostKey_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        private void hostHostKeyConfirm_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        private void hostHostKeyConfirm_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }
        /// <summary>
        /// Allows a paste into the recording quota box only when the data is text made entirely of
        /// digits. "250" is accepted, while "25a", "-5" and "1.5" all match the non-digit pattern
        /// and are cancelled. An empty string has no non-digit run and is let through. Non-text
        /// data such as files or images is always cancelled.
        /// </summary>
        private void RecordingQuotaTB_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String pastedText = (String)e.DataObject.GetData(typeof(String));
                Regex regex = new Regex("[^0-9]+");
                if (regex.IsMatch(pastedText))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Saves "1" for CoreviewerClassicMenu under the login user name through the class-level
        /// ini field. The Unchecked handler below writes "0" for the same entry, so the saved value
        /// follows the checkbox.
        /// </summary>
        private void CoreviewerClassicMenu_Checked(object sender, RoutedEventArgs e)
        {
            string loginUsername = ini.Read("Username", "DesktopIconClick");
            ini.Write("CoreviewerClassicMenu", "1", loginUsername);
            RPCSuiteLog.WriteLogFile("$$$$$$Classic coreviewer menu enabled");
        }
        private void CoreviewerClassicMenu_Unchecked(object sender, RoutedEventArgs e)
        {
            string loginUsername = ini.Read("Username", "DesktopIconClick");
            ini.Write("CoreviewerClassicMenu", "0", loginUsername);
            RPCSuiteLog.WriteLogFile("$$$$$$Classic coreviewer menu disabled");
        }

        #region coreviewer menu handlers
        /// <summary>
        /// Shows a hand cursor while over the classic-menu option, but only when the window's own
        /// cursor is not Wait. A busy indicator is therefore left in place; MouseLeave applies the
        /// same check before restoring the arrow.
        /// </summary>
        private void CoreviewerClassicMenu_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void CoreviewerClassicMenu_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        #endregion

        #region close contextmenu event
        /// <summary>
        /// All handlers in this region dismiss an open context menu when some other part of the
        /// window is pressed, right-clicked or opens its own menu.
        /// </summary>
        private void SettingsIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// Removes the menu assigned to the window itself; menus attached to child elements are
        /// untouched, which is why a few handlers below clear a specific element's menu instead.
        /// Any exception is swallowed so the calling mouse handlers cannot fail here.
        /// </summary>
        private void CloseContextMenu()
        {
            try
            {
                this.ContextMenu = null;
            }
            catch (Exception)
            {
            }
            
        }

        private void LogoutArrow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DropDownForHostList1Dummy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DropDownImage1Dummy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void AccessInstantLabelContentDummy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void ConnectOneTimeRPCGridMenuItemDummy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void SelectedListName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DropDownForHostList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void HelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UsernameForDisplayLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Dot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UsernameDisplayStack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UpperGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void optionsToolStripMenuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LogoutMenu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UsernameDisplayStack_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void HostListView_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void SelfComputerConnectStackpanel_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void RefreshIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Search_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void SearchCloseImage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void SelectedListName_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DropDownForHostList_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoggedInLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LogoutMenu_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UsernameDisplayStack_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Dot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UsernameForDisplayLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseRightButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LogoutArrow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void sendFeedbackToolStripMenuItem1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Label_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UpperGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void AlwaysOnRPCGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoginLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoginLabelContent_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Menu_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void helpToolStripMenuItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void optionsToolStripMenuItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void SettingsIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void menu1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DockPanelGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Image_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void VersionLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MeetingButton_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MeetingStackPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseRightButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void CertificateErrorMessage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoginAccountLabelSelect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Path_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseRightButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoggedInListViewSelect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void TextBlock_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void IconPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void TBLine1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void AddGroupIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void TBLine_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void ExpandCollapseIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoggedInLabelSelect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// Clears the menu on AttendedGrid rather than the window's, so a right-click on this grid
        /// does not show that grid's menu.
        /// </summary>
        private void Grid_MouseRightButtonDown_4(object sender, MouseButtonEventArgs e)
        {
            AttendedGrid.ContextMenu = null;
        }

        private void AttendedtabMenuDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            AttendedtabMenuDummy.ContextMenu = null;
        }

        private void ConnectOneTimeRPCGridMenuItemDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ConnectOneTimeRPCGridMenuItemDummy.ContextMenu = null;
        }

        private void StackPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DropDownImage1Dummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DropDownImage1Dummy.ContextMenu = null;
        }

        private void DockPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_MouseRightButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void ConnectOneTimeRPCGridDeep_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void AccessInstantlabelDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            AccessInstantLabelContentDummy.ContextMenu = null;
        }

        private void AccessInstantLabelContentDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            AccessInstantLabelContentDummy.ContextMenu = null;
        }

        /// <summary>
        /// Clears the window's menu directly, without the exception guard that CloseContextMenu
        /// adds.
        /// </summary>
        private void DropDownForHostList1Dummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ContextMenu = null;
        }

        private void ConnectUserDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ConnectUserDummy.ContextMenu = null;
        }

        private void ConnectUser1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MainWindow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void InternetErrorMessage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LocalProxyErrorMessage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void HelpIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// On a menu opening, only the window-level menu is cleared. The opening element's own
        /// ContextMenu property is not changed here.
        /// </summary>
        private void menu1_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_ContextMenuOpening_1(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void ConnectOneTimeRPCGridDeep_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void AccessInstantlabelDummy_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void AttendedtabMenuDummy_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }
        #endregion
        /// <summary>
        /// PreferenceLoading is true while saved preferences are being applied to the controls. The
        /// first Checked or Unchecked event in that state is not saved, and the flag is then
        /// cleared. So only one toggle is ignored per load; every later toggle calls
        /// UpdateH265Enable.
        /// </summary>
        private void enableh265_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateH265Enable();

            PreferenceLoading = false;
        }

        private void enableh265_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateH265Enable();

            PreferenceLoading = false;
        }

        #region INSTANT CONNECT - New OTA

        /// <summary>
        /// Cancels an instant (OTA) session. It kills the viewer tied to strInstantID, tells the
        /// host over the instant web socket that the session ended, signals a global event for
        /// other processes, and returns the session-ID input to its empty, focused state. The final
        /// lines reset the panels even when an earlier step threw.
        /// </summary>
        private void CancelInstantSessionBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                RPCSuiteLog.WriteLogFile("Cancel OTA connection - 2");
                RPCSuiteLog.WriteLogFile("InstandID [" + strInstantID + "]");
                SessionIdBox.IsEnabled = true;

                // Killing the process first else the session will get unstable 
                KillAttendedCoreviewer();

                try
                {
                    // The host's key for this session was stored under Connected_Instant_HostMACID
                    // with the instant ID as its key. If nothing is stored, the message goes out
                    // with whatever empty value the read returns.
                    string hostkey = ini.Read("Connected_Instant_HostMACID", strInstantID);

                    // The placeholders are filled by plain text replacement. With instant ID 123
                    // and host key H1, the message targets machine H1 and user 123, sets hostdesc
                    // to 123, and reports this PC's machine name as computerName.
                    string cancelSessionMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",message_details:{\"type\":\"EndInsession\",\"hostdesc\":\"{0}\",\"computerName\":\"{1}\"}}".Replace("{2}", strInstantID).Replace("{3}", hostkey).Replace("{0}", strInstantID).Replace("{1}", Environment.MachineName);

                    RPCSuiteLog.WriteLogFile("Instant end session broadcast message [" + cancelSessionMsg + "]");

                    // The outgoing message is also saved in the settings file under the login user
                    // name and End_Instant_Session_Broadcast.
                    ini.Write(ini.Read("Username", "DesktopIconClick"), cancelSessionMsg, "End_Instant_Session_Broadcast");

                    // Without a live instant socket, the message is only logged and not delivered,
                    // but the global event below is still signalled.
                    if (webSockForInstant != null)
                    {
                        webSockForInstant.SendData(cancelSessionMsg);
                        RPCSuiteLog.WriteLogFile("End session success: msg - " + cancelSessionMsg);

                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Ensession Unsuccessful as Socket was null");
                    }

                    // Creates or opens the machine-wide named event and sets it. Because it is
                    // manual-reset, it stays signalled and releases every waiter until something
                    // resets it.
                    EventWaitHandle SessionCancelHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCInstantEndInSession");
                    SessionCancelHandle.Set();
                }
                catch (Exception ex)
                {
                    // Errors whose message contains "is not running" are not logged; any other
                    // error is logged, and the UI reset below still runs.
                    if (!ex.Message.Contains("is not running"))
                    {
                        RPCSuiteLog.WriteLogFile("Exception in killing the viewer process... " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                ErrorText.Text = string.Empty;
                // Empties and re-enables the session-ID box and gives it keyboard focus. It hides
                // the session button and shows the disabled-connect and close elements, so a new
                // ID must be typed before connecting again.
                try
                {
                    SessionIdBox.Text = string.Empty;
                    SessionIdBox.Focus();
                    SessionIdBox.IsEnabled = true;
                    Keyboard.Focus(SessionIdBox);
                    SessionBtn.Visibility = Visibility.Collapsed;
                    DisableConnect.Visibility = Visibility.Visible;
                    instantConnectClose.Visibility = Visibility.Visible;
                }
                catch (Exception)
                {

                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in killing the viewer process...  " + ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // These run after both try blocks, so the error text is cleared, the close element is
            // shown and the start-connect panel is collapsed even if the cancel steps above
            // failed.
            ErrorText.Text = string.Empty;
            instantConnectClose.Visibility = System.Windows.Visibility.Visible;
            StartConnectStack.Visibility = Visibility.Collapsed;
        }

        // Kill viewer for instant and ota - SOLUTION for issue- viewer is invoked but mf is not launched due to host going offline in windows OS only 
        private void KillAttendedCoreviewer()
        {
            // Waits for the viewer process ID for strInstantID to appear in instantSessionIds,
            // kills that process, and drops its entry. It then restores the arrow cursor and
            // aborts the OTA worker thread. Every exception is swallowed, so callers always
            // continue.
            try
            {
                // The polling loop shares one counter for two cases: an empty map, and a map that
                // has no non-zero ID for this instant. It checks at counts 0 through 6 and sleeps
                // 500 ms between checks. That gives seven checks and at most about three seconds
                // of waiting before it gives up.
                int attemptcount = 0;
                int currentProcessId = 0;
                bool finished = false;
                while (true)
                {
                    RPCSuiteLog.WriteLogFile("@@@ session id's count - KAC [" + instantSessionIds.Count + "]");
                    if (instantSessionIds.Count == 0)
                    {
                        RPCSuiteLog.WriteLogFile("instantSessionIds count null @ KAC");
                        if (attemptcount >= 6)
                        {
                            // Setting finished here means no process was found. That skips the
                            // kill loop and the failure log and goes straight to the cursor and
                            // thread cleanup.
                            finished = true;
                            break;
                        }
                        attemptcount++;
                        Thread.Sleep(500);
                        continue;
                    }
                    // TryGetValue sets currentProcessId to 0 when the key is missing. A missing
                    // instant ID is therefore handled the same way as a stored zero.
                    instantSessionIds.TryGetValue(strInstantID, out currentProcessId);
                    RPCSuiteLog.WriteLogFile("processId @ KAC[" + currentProcessId + "]");
                    if (currentProcessId == 0)
                    {
                        if (attemptcount >= 6)
                        {
                            finished = true;
                            break;
                        }
                        attemptcount++;
                        Thread.Sleep(500);
                        continue;
                    }
                    break;
                }
                int retrycount = 0;
                while (!finished)
                {
                    Process newProc = Process.GetProcessById(currentProcessId);
                    if (newProc != null)
                    {
                        RPCSuiteLog.WriteLogFile("newProc not null for @ KAC[" + currentProcessId + "]");
                        try
                        {
                            // The map entry is removed only after Kill returns, so a later cancel
                            // does not target the same process ID again. Whether Kill succeeds or
                            // throws, finished is set and the loop ends after one attempt.
                            newProc.Kill();
                            if (instantSessionIds.ContainsKey(strInstantID))
                            {
                                instantSessionIds.Remove(strInstantID);
                            }
                            RPCSuiteLog.WriteLogFile("Coreviewer Viewer Exe @ KAC[" + currentProcessId + "] is getting terminated");
                            finished = true;
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Coreviewer Viewer Exe 1[" + currentProcessId + "] is not getting terminated... [" + ex.ToString());
                            finished = true;
                            break;
                        }
                    }
                    if (retrycount >= 3)
                    {
                        break;
                    }
                    RPCSuiteLog.WriteLogFile("Viewer Exe is not found retry count @ KAC[" + retrycount + "]");
                    Thread.Sleep(1000);
                    continue;
                }
                if (!finished)
                {
                    RPCSuiteLog.WriteLogFile("Viewer Exe is not getting terminated...@ KAC ");
                }

                // The cursor goes back to the arrow after the kill step, clearing any wait cursor
                // set while connecting.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // Aborts the OTA worker thread only when one exists and is still alive;
                // Thread.Abort raises ThreadAbortException inside that thread.
                if (OTAThread != null && OTAThread.IsAlive)
                    OTAThread.Abort();
            }
            catch (Exception)
            {
            }
        }
        #endregion

    }
}
