/*
 * Backs the settings panel of a compact host window: most checkbox handlers persist a flag to an
 * INI file, and the class-wide PreferenceLoading flag keeps a write from happening while saved
 * preferences are being applied to the controls. Some handlers also act on a live session: the
 * remote-access notification toggles show or hide the in-session toast popup and switch the tray
 * icon's menu items, and the start-with-Windows toggle adds or removes a startup shortcut. Hover
 * handlers swap the hand and arrow cursors unless a wait cursor is showing. Window handlers cover
 * dragging, closing, focus on load and the context menu.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Timers;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;
using System.Net.NetworkInformation;
using WebSocketSharp;

namespace ObriTo
{
    public partial class HostCompactView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes RememberKey as "1" or "0" under Advanced Settings. IsChecked is a nullable bool,
        /// so an indeterminate (null) state matches neither branch and nothing is written. Turning
        /// the option off also clears the HostKey of every child entry in every group of
        /// Ent_ObsColGrpHostListData.
        /// </summary>
        private void UpdateRememberKey()
        {
            if (RemberHostKey.IsChecked == true)
            {
                ini.Write("RememberKey", "1", "Advanced Settings");
            }
            else if (RemberHostKey.IsChecked == false)
            {
                ini.Write("RememberKey", "0", "Advanced Settings");
                Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                {
                    // Only entries whose key is non-empty are visited, so entries that are already
                    // cleared are left as they are.
                    x.Children.ToList().Where(y => y.HostKey != string.Empty).ToList().ForEach(z =>
                    {
                        if (z.HostKey != string.Empty)
                        {
                            z.HostKey = string.Empty;
                        }
                    });
                });
            }
        }

        private void RemberHostKey_Checked(object sender, RoutedEventArgs e)
        {
            // Only the first Checked or Unchecked event after PreferenceLoading is set is skipped,
            // because the flag is reset right after. For example, loading sets the flag and then
            // sets IsChecked to true; Checked fires, nothing is written and the flag goes false,
            // so a later user click is saved.
            if (!PreferenceLoading)
                UpdateRememberKey();
            PreferenceLoading = false;
        }

        private void RemberHostKey_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateRememberKey();
            PreferenceLoading = false;
        }

        private void RemotePCWindowsStarup_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // This local IniFile shadows the class field ini, so the write goes through a new
                // instance opened on "RPCSettings.ini". Unlike the other toggles, this one has no
                // PreferenceLoading guard.
                IniFile ini = new IniFile("RPCSettings.ini");
                ini.Write("StartRPCWithWindows", "1", "General Settings");
                // An exception from the write or from CreateStartupLink is only logged, so the
                // checkbox stays checked even when either step fails.
                App.CreateStartupLink();


            }
            catch (Exception error)
            {
                RPCSuiteLog.WriteLogFile("Exception @ RemotePCWindowsStarup_Checked [" + error.ToString() + "]");
            }

        }

        private void RemotePCWindowsStarup_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Mouse.OverrideCursor applies to the whole application until MouseLeave puts back
                // the arrow.
                Mouse.OverrideCursor = Cursors.Hand;
            }
            catch (Exception error)
            {
                RPCSuiteLog.WriteLogFile("Exception @ RemotePCWindowsStarup_MouseEnter [" + error.ToString() + "]");
            }
        }

        private void RemotePCWindowsStarup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception error)
            {
                RPCSuiteLog.WriteLogFile("Exception @ RemotePCWindowsStarup_MouseLeave [" + error.ToString() + "]");
            }
        }

        private void SaveRecordingFilesBrowse_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While the window shows the wait cursor, hovering leaves that cursor alone.
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void SaveRecordingFilesBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The stored Username under the "DesktopIconClick" section is then used as the section
            // name for this user's RecFilePath.
            IniFile _ini = new IniFile("RPCSettings.ini");
            string my_username = _ini.Read("Username", "DesktopIconClick");
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog's result is ignored; whether a folder was picked is judged only by
            // SelectedPath.
            fbd.ShowDialog();
            // On cancel the path falls back in order: the saved RecFilePath, then the user's
            // Personal folder, then C:\.
            if (fbd.SelectedPath != "")
            {
                SaveRecordingTextBox.Text = fbd.SelectedPath;
            }
            else
            {
                String temp = _ini.Read("RecFilePath", my_username);
                if (temp != "")
                {
                    SaveRecordingTextBox.Text = temp;
                }
                else
                {
                    try
                    {
                        SaveRecordingTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                    catch (Exception)
                    {
                        SaveRecordingTextBox.Text = @"C:\";
                    }
                }
            }
            // The result is written back on every path, so cancelling saves the same value again
            // or stores the fallback.
            _ini.Write("RecFilePath", SaveRecordingTextBox.Text, my_username);
        }

        private void SaveRecordingFilesBrowse_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void SaveRecordingTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The tooltip shows the full path, which helps when it is too long for the box. An
            // empty text clears the tooltip but leaves the tooltip service setting as it is.
            if (SaveRecordingTextBox.Text.Length > 0)
            {
                ToolTipService.SetIsEnabled(SaveRecordingTextBox, true);
                SaveRecordingTextBox.ToolTip = SaveRecordingTextBox.Text;
            }
            else
            {
                SaveRecordingTextBox.ToolTip = "";
            }
        }

        /// <summary>
        /// Same pattern as UpdateRememberKey: a null IsChecked writes nothing.
        /// </summary>
        private void UpdateSetCursor()
        {
            if (SetCursor.IsChecked == true)
            {
                ini.Write("CursorIcon", "1", "Advanced Settings");
            }
            else if (SetCursor.IsChecked == false)
            {
                ini.Write("CursorIcon", "0", "Advanced Settings");
            }
        }

        private void SetCursor_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateSetCursor();
            PreferenceLoading = false;
        }

        private void SetCursor_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateSetCursor();
            PreferenceLoading = false;
        }

        private void RemotePCWindowsStarup_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                ini.Write("StartRPCWithWindows", "0", "General Settings");
                // The product name decides which shortcut file is removed from the Startup folder.
                // For any other name the INI flag is still set to "0" but no file is deleted.
                if ("RemotePC" == App.ProductName)
                {
                    string StartupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    RPCSuiteLog.WriteLogFile("Windows Startup folder : [" + StartupFolder + "]");
                    string LinkPath = StartupFolder + @"\RemotePCUIU.lnk";
                    // The existence check keeps a missing shortcut from raising an exception.
                    if (File.Exists(LinkPath))
                    {
                        File.Delete(LinkPath);
                    }
                }
                else if ("RPCViewer" == App.ProductName)
                {
                    string StartupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    RPCSuiteLog.WriteLogFile("Windows Startup folder : [" + StartupFolder + "]");
                    string LinkPath = StartupFolder + @"\RPCViewerUIU.lnk";
                    if (File.Exists(LinkPath))
                    {
                        File.Delete(LinkPath);
                    }
                }
            }
            catch (Exception error)
            {
                RPCSuiteLog.WriteLogFile("Exception @ RemotePCWindowsStarup_Unchecked [" + error.ToString() + "]");
            }

        }


        private void ShowHidechkBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void ShowHidechkBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void ShowHidechkBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void ShowHidechkBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void ShowNotifications_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                // Only user changes are saved; a change made while loading preferences is not
                // written back.
                ini.Write("Notify", "1", "General Settings");
            }
            PreferenceLoading = false;
        }

        private void ShowNotifications_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("Notify", "0", "General Settings");
            }
            PreferenceLoading = false;
        }

        private void ShowRemoteaccessNotificationschkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("ShowRPCNotifications", "1", "General Settings");
                //Added Master Json Support for RPCNotification setting on Host
                CodecJson.Instance.UpdateJsonSettingshowAccessDetails(true);
                // End Master Json On Host
            }
            PreferenceLoading = false;

            try
            {
                // This block lies outside the PreferenceLoading guard, so it also runs when
                // preferences are being loaded. It acts only while InSession or InstantInSession
                // is "1".
                if (ini.Read("InSession", "General Settings") == "1" || ini.Read("InstantInSession", "General Settings") == "1")
                {
                    if (rpcSuit.BallonPopUp != null)
                    {
                        // Returns the popup to its toast layout: a 370 by 328 size, the whiteboard
                        // and its ink canvas hidden, the toast grid visible and the show/hide
                        // toggle off, before it is shown.
                        rpcSuit.BallonPopUp.Width = 370;
                        rpcSuit.BallonPopUp.Height = 328;


                        rpcSuit.BallonPopUp.Whiteboard.InkCanvas.Visibility = Visibility.Collapsed;
                        rpcSuit.BallonPopUp.Whiteboard.Visibility = Visibility.Hidden;

                        rpcSuit.BallonPopUp.MainToastPopupGrid.Visibility = Visibility.Visible;
                        rpcSuit.BallonPopUp.WBoardGrid.Visibility = Visibility.Hidden;
                        rpcSuit.BallonPopUp.ShowHideToggleButton.IsChecked = false;

                        rpcSuit.BallonPopUp.ToastPopUpWBEnd();

                        rpcSuit.BallonPopUp.Show();

                        //Hide menu items
                        if (rpcSuit.notifyIcon != null)
                            rpcSuit.notifyIcon.HideInsessionMenuItems();

                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("BallonPopup instance is null, So creating instance");
                        // With no popup instance yet, the named auto-reset event
                        // "Global\\RPCSessionStart" is signalled. As the log line says, this leads
                        // to the popup being created by whatever waits on that event.
                        EventWaitHandle BallonPopEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCSessionStart");
                        BallonPopEvent.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ShowRemoteaccessNotificationschkBox [" + ex.ToString() + "]");
            }
        }

        private void ShowRemoteaccessNotificationschkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("ShowRPCNotifications", "0", "General Settings");
                //Added Master Json Support for RPCNotification setting on Host
                CodecJson.Instance.UpdateJsonSettingshowAccessDetails(true);
                // End Master Json On Host
            }
            PreferenceLoading = false;
            // Clears the shared RemotePCSuit.ToastPopUpAlreadyDisplayed flag, so the toast is no
            // longer recorded as shown.
            RemotePCSuit.ToastPopUpAlreadyDisplayed = false;
            try
            {
                if (ini.Read("InSession", "General Settings") == "1" || ini.Read("InstantInSession", "General Settings") == "1")
                {
                    if (rpcSuit.BallonPopUp != null)
                    {
                        // The popup is hidden before the whiteboard is collapsed and hidden again
                        // afterwards. The null check on Whiteboard covers a popup that was created
                        // without one.
                        rpcSuit.BallonPopUp.Hide();
                        if (rpcSuit.BallonPopUp.Whiteboard != null)
                        {
                            rpcSuit.BallonPopUp.Whiteboard.InkCanvas.Visibility = Visibility.Collapsed;
                            rpcSuit.BallonPopUp.Whiteboard.Visibility = Visibility.Hidden;

                            rpcSuit.BallonPopUp.Hide();
                        }
                        if (rpcSuit.notifyIcon != null)
                        {
                            //Show menu items
                            if (String.Compare(ini.Read("ViewerType", "ConnectedMachine"), "6") == 0)
                                rpcSuit.notifyIcon.ShowInsessionMenuItemsForLinux();
                            else
                                rpcSuit.notifyIcon.ShowInsessionMenuItems();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void ShowRemoteaccessNotificationschkBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void ShowRemoteaccessNotificationschkBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void PowerSettingsButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void PowerSettingsButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void PowerSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the Windows Power Options control panel applet through the shell.
            Process.Start("powercfg.cpl");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Runs only when the close is not forced and the preference grid is visible. The
                // close itself is never cancelled, and any exception is swallowed.
                if ((!(rpcSuit.bForceClose)) && (PreferenceGrid.Visibility == Visibility.Visible))
                {
                    string sServicemode = ini.Read("ServiceType", "General Settings").Trim();
                    //Need to show a info message box that Power-Settings need to be changed for RPCService mode.
                    string bnonSecurity = ini.Read("ServiceStarted", "General Settings").Trim();

                    // The info is shown only when ServiceType is "2" and ServiceStarted is "1",
                    // after both values are trimmed.
                    if (sServicemode == "2" && bnonSecurity == "1")
                    {
                        launchPowersettingInfo();
                    }
                }
            }
            catch (Exception)
            { }
        }

        private void InternetErrorMessage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            CloseContextMenu();
        }

        private void CloseContextMenu()
        {
            try
            {
                // Setting the window's ContextMenu to null removes the menu, so right-clicking the
                // error message shows no menu. The menu stays gone for the window from then on.
                ContextMenu = null;
            }
            catch (Exception)
            {
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging from anywhere the left-button press
            // reaches this handler.
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both logical and keyboard focus are set on the username field when the window
                // loads. A failure here, including in Refresh, is swallowed so that loading goes
                // on.
                username.Focus();
                Keyboard.Focus(username);
                Refresh(username);
            }
            catch (Exception)
            {
            }
        }



    }
}
