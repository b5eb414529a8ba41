/*
 * Handles tray-driven dialogs, login-screen input behaviour and small UI reactions for the main
 * window. The tray can open a single rename window and a modal personal-key window. After the
 * personal-key window closes, the chosen key is written to the ini stores and the JSON settings,
 * and named global events are signalled so other processes react. Two blocking loops wait on other
 * named global events, one to launch the host key popup process and one to kill it. The rest
 * filters stored usernames into an autocomplete list, restores or persists the main window width
 * on state changes, and changes cursors and colours on hover.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Text; 
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Interop;
using Brushes = System.Windows.Media.Brushes;
using Brush = System.Windows.Media.Brush;
using Path = System.IO.Path;
using Encoding = System.Text.Encoding;
using UserControl = System.Windows.Controls.UserControl;
using System.Diagnostics;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Windows.Automation.Peers;
using System.Security.Cryptography;
using System.Web;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using WebSocketSharp;

namespace ObriTo
{
    // This class maintains all operations of the CalvaBex web desktop
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps at most one modeless HostDescForAutoEnable window in RenameComputer; while that
        /// field is non-null, a further call only activates the open window. When a parent is
        /// given, the parent is dimmed to 0.7 opacity and stops taking hit tests until the dialog
        /// closes. The result is always an empty string, and the ref result argument is not
        /// assigned here.
        /// </summary>
        public string TrayChangeComputerName(Window parent,string lastComputerName, string error, ref string result)
        {

            string success = string.Empty;
            if (RenameComputer == null)
            {
                RenameComputer = new HostDescForAutoEnable(lastComputerName, error, this);
                // The Closed handler clears the field so the next call builds a fresh window, and
                // undoes the dimming applied to the parent below.
                RenameComputer.Closed += (s, e) =>
                {
                    RenameComputer = null;
                    if (parent != null)
                    {
                        parent.Opacity = 1;
                        parent.IsHitTestVisible = true;
                    }
                };

                RenameComputer.ShowInTaskbar = false;
                // With no parent there is no owner to centre on or reach the dialog through, so it
                // centres on screen and gets its own taskbar button.
                if (parent == null)
                {
                    RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    RenameComputer.ShowInTaskbar = true;
                }
                else
                {
                    // A minimized parent has no usable on-screen position for CenterOwner, so the
                    // dialog centres on the screen instead, but Owner is still set so it stays
                    // tied to the parent.
                    if (parent.WindowState == WindowState.Minimized)
                    {
                        RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        RenameComputer.Owner = parent;
                        parent.Opacity = 0.7;
                        parent.IsHitTestVisible = false;
                    }
                    else
                    {
                        RenameComputer.Owner = parent;
                        RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        parent.Opacity = 0.7;
                        parent.IsHitTestVisible = false;
                    }
                }

                RenameComputer.Show();
            }
            else
            {
                try
                {
                    // A failure to bring the existing window forward is only logged, and the
                    // caller still receives the empty result.
                    RenameComputer.Activate();                    
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while Activating Rename Windows [" + ex.ToString() + "]");
                }
            }
            return success;
        }

        /// <summary>
        /// Tray handler that collects the inputs for ChangePersonalKey from RPCSettings.ini and
        /// HostDesc.ini. It stops early only when the network check reports no network. An
        /// exception thrown while creating the compact view or running the check is swallowed, and
        /// the flow goes on as if the network were available.
        /// </summary>
        private void SetPersonalKeyFromTray(object sender, EventArgs args) 
        {
            try
            {
                try
                {
                    // The shared hostCompactView is created on demand here because its network
                    // check is needed even if the view has not been built yet.
                    if (hostCompactView == null)
                    {
                        hostCompactView = new HostCompactView(this);
                        RPCSuiteLog.WriteLogFile("25");
                    }
                    if (!hostCompactView.IsNetWorkAvailable())
                    {
                        RPCSuiteLog.WriteLogFile("No network, rename not allowing");
                        return;
                    }

                }

                catch (Exception)
                {
                }

                bool exit = false;
                // type selects the dialog mode. It is 0 when AllowPasswordChange for the
                // configured user is empty or "0", and 1 for any other value. It becomes 2
                // whenever App.IsUser is true, overriding both.
                int type = 0;
                IniFile MainIni = new IniFile("RPCSettings.ini");
                string userName = MainIni.Read("Username", "RPCEnterprise");
                string isAllowPKChange = MainIni.Read("AllowPasswordChange", userName);
                if (string.IsNullOrEmpty(isAllowPKChange) || isAllowPKChange == "0")
                {
                    type = 0;
                }
                else
                {
                    type = 1;
                }
                string IsHostReg = MainIni.Read("flag5", "RegSettings");//to know the host is register or not
                string HostDesc = string.Empty;
                IniFileForUnicode HostDescIni = new IniFileForUnicode("HostDesc.ini");
                HostDesc = HostDescIni.ReadUnicodeData("Host Description", "RegSettings");
                // Falls back to the machine name when no description is stored, so the dialog
                // always has a host label to show.
                if (string.IsNullOrEmpty(HostDesc))
                {
                    HostDesc = Environment.MachineName;
                }
                if (App.IsUser)
                {
                    type = 2;//sso mode
                }
                // The returned key and the exit flag are not read by this handler; everything is
                // persisted inside ChangePersonalKey.
                ChangePersonalKey(HostDesc, type, ref exit);
            }
            catch (Exception ex) 
            {
                RPCSuiteLog.WriteLogFile("error: "+ex.ToString());
            }
        }

        /// <summary>
        /// Shows the PersonalKey dialog modally and, unless it is cancelled, persists the choice.
        /// The value "RMV" from NewHostKey switches the host to the default key; any other value is
        /// stored as the new key. The method returns NewHostKey, or an empty string when the dialog
        /// is cancelled or already open. exit is true only when the dialog result is not true. If
        /// PersonalKeyBox is already set, the open dialog is only activated and nothing is written.
        /// </summary>
        public string ChangePersonalKey(string HostDesc, int type, ref bool exit)
        {
            exit = false;
            string success = string.Empty;
            if (PersonalKeyBox == null)
            {
                PersonalKeyBox = new PersonalKey(type, HostDesc);
                PersonalKeyBox.ShowInTaskbar = false;
                // ShowDialog blocks until the dialog closes, so everything below runs after the
                // user decides. PersonalKeyBox stays non-null for that whole time, which sends a
                // re-entrant call to the Activate branch.
                bool? result = PersonalKeyBox.ShowDialog();
                if (result.Value)
                {
                    success = PersonalKeyBox.NewHostKey;
                }
                else
                {
                    exit = true;
                }
                PersonalKeyBox = null;
                // Makes sure General Settings has an ID: when it is empty, a value from
                // GetMACAddress is written; if that is also empty, the ID is re-read unchanged.
                // This runs whether the dialog was accepted or cancelled.
                string hostid = ini.Read("ID", "General Settings").Trim();
                if (string.IsNullOrEmpty(hostid))
                {
                    hostid = SetupProductTypeMapping.GetMACAddress(ini.Read("ID", "General Settings").Trim());
                    if (!string.IsNullOrEmpty(hostid))
                    {
                        ini.Write("ID", hostid, "General Settings");
                    }
                    else
                    {
                        hostid = ini.Read("ID", "General Settings").Trim();
                    }
                }
                if (!exit)
                {
                    // "RMV" marks the default key and disallows password change for the current
                    // user. No Access Password is written in this branch, so the previously stored
                    // encrypted value stays in place.
                    if (success == "RMV")
                    {
                        ini.Write("IsDefaultkey", "1", "RegSettings");
                        ini.Write("AllowPasswordChange", "0", ini.Read("Username", "RPCEnterprise"));
                    }
                    else
                    {
                        ini.Write("IsDefaultkey", "0", "RegSettings");
                        ini.Write("AllowPasswordChange", "1",ini.Read("Username", "RPCEnterprise"));
                        // ConvertToBase64ForPK sets unicode, and the flag is saved as isPKUnicode.
                        // The read-back below uses that flag to decide whether ConvertFromBase64
                        // must be applied after decryption.
                        bool unicode = false;
                        string s = Utilities.ConvertToBase64ForPK(success, ref unicode);
                        if (unicode)
                        {
                            ini.Write("isPKUnicode", "1", "RegSettings");
                        }
                        else
                        {
                            ini.Write("isPKUnicode", "0", "RegSettings");
                        }
                        // The same encrypted value goes to both ini and ConfigIni, so the two
                        // settings stores hold an identical Access Password.
                        string strpKEncri = RPCRegitryAPIs.AesHostKeyEncrypt(s);
                        ini.Write("Access Password", strpKEncri, "RegSettings");
                        ConfigIni.Write("Access Password", strpKEncri, "RegSettings");
                    }

                    // The JSON settings are fed from what was just stored, not from success. For
                    // example, with a new key "abc" and unicode false, IsDefaultkey is "0" and the
                    // decrypted "abc" is pushed with authentication enabled. With "RMV",
                    // IsDefaultkey is "1", so the JSON key is cleared and authentication is
                    // disabled, whatever password remains in the ini.
                    string HostPKOption = ini.Read("IsDefaultkey", "RegSettings");
                    string strtranspl = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));//is encrypteld
                    //Decript the AP
                    string strpKDecri = string.Empty;
                    if (ini.Read("isPKUnicode", "RegSettings") == "1")
                    {
                        strpKDecri = Utilities.ConvertFromBase64(strtranspl, "0");
                    }
                    else
                    {
                        strpKDecri = strtranspl;
                    }
                    if (HostPKOption == "0")
                    {
                        CodecJson.Instance.UpdateJsonSettingPersonalKey(strpKDecri);
                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                    }
                    else
                    {
                        CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                    }
                    // Both named events are manual-reset and are only set here, never reset, so
                    // the listening side has to reset them. The Global prefix makes them visible
                    // across sessions. The first announces the changed key, and the second is the
                    // signal the tray waits on.
                    EventWaitHandle service1Event = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                    service1Event.Set();

                    // Notify Tray to show/hide host personal key mathod
                    EventWaitHandle trayEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\UpdateTrayForPkey");
                    trayEvent.Set();

                    RPCSuiteLog.WriteLogFile("Change Personal Key event set");

                }
            }
            else
            {
                try
                {
                    // A second request while the modal dialog is open only brings it forward; any
                    // failure is logged and the empty result is returned.
                    PersonalKeyBox.Activate();
                }
                catch (Exception Ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ ChangePersonalKey [" + Ex.ToString() + "]");
                }
            }
            return success;
        }

        internal void password_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            // While focusKeyDownUsername is set, this one key press only clears the flag and is
            // otherwise ignored. Only a later Enter or Return triggers LoginButton_Click.
            if (focusKeyDownUsername)
            {
                focusKeyDownUsername = false;
                return;
            }
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                e.Handled = true;
                // LoginButton_Click receives null sender and args, so it must not depend on either
                // argument.
                LoginButton_Click(null, null);
            }
        }

        // Waiting for event from main module for Close RPCHostAuth.exe
        private void WaitForRPCHostAuthEndEvent()
        {
            // Blocking loop: WaitOne never returns without a signal, so it has to run on its own
            // thread. Each signal of Global\RPCHostAuthKill resets the event, kills a
            // ViewerHostKeyPopup process and writes AuthenticateHost=0. Exceptions inside the
            // inner loop are logged and waiting resumes on the same handle. Only a failure
            // creating the handle reaches the outer retry, and a ThreadAbortException ends the
            // method.
            int errCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle Event = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCHostAuthKill");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForRPCHostAuthEndEvent: Waiting");
                            Event.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForRPCHostAuthEndEvent Received");
                            // The event is manual-reset, so it is reset right after waking.
                            // Without this, WaitOne would return at once on every pass and the
                            // loop would spin.
                            Event.Reset();
                            Process[] proc = Process.GetProcessesByName("ViewerHostKeyPopup");
                            // The break after the first kill means only the first process in the
                            // returned array is terminated. AuthenticateHost is written even when
                            // no process was found.
                            for (var i = 0; i < proc.Length; i++)
                            {
                                proc[i].Kill();
                                RPCSuiteLog.WriteLogFile("ViewerHostKeyPopup terminated forcefully");
                                break;
                            }

                            ini.Write("AuthenticateHost", "0", "UserAccess");
                        }
                        catch (ThreadAbortException)
                        {
                            // On thread abort, the handle is closed before leaving so this waiter
                            // no longer holds the named event.
                            Event.Close();
                            Event = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForRPCHostAuthEndEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Retries opening the event after a one-second pause. errCount 1 to 4
                    // continues, and on the fifth failure errCount is 5, which is not below 5, so
                    // the loop gives up after five attempts.
                    System.Threading.Thread.Sleep(1000);
                    errCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForRPCHostAuthEndEvent  (" + errCount + ") at WaitForRPCHostAuthEndEvent: " + ex.Message);
                    if (errCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        //Waiting for event from tray for ServiceController
        private void WaitForRPCHostAuthStartEvent()
        {
            // Mirror of the kill waiter for Global\RPCHostAuthStart: each signal resets the event
            // and starts ViewerHostKeyPopup.exe with the argument "11", logging its process id.
            // Every signal starts another process, and nothing here checks for a running instance.
            // Error handling, the five-attempt retry and abort handling match
            // WaitForRPCHostAuthEndEvent.
            int errCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle Event = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCHostAuthStart");
                    while (true)
                    {
                        try
                        {

                            RPCSuiteLog.WriteLogFile("WaitForRPCHostAuthStartEvent: Waiting");
                            Event.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForRPCHostAuthStartEvent Received");
                            Event.Reset();
                            string id = string.Copy("11");
                            // App.InstallPath is joined by plain concatenation, so it must already
                            // end with a directory separator for the executable path to resolve.
                            Process proc = Process.Start(new ProcessStartInfo(App.InstallPath + "ViewerHostKeyPopup.exe", id));
                            RPCSuiteLog.WriteLogFile("ViewerKeypopup exe launched with 11, and process id [" + proc.Id.ToString() + "]");
                        }
                        catch (ThreadAbortException)
                        {
                            Event.Close();
                            Event = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForRPCHostAuthStartEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                    errCount++;
                    RPCSuiteLog.WriteLogFile("Exception while RPCHostAuthStartEvent  (" + errCount + ") at WaitForRPCHostAuthStartEvent: " + ex.Message);
                    if (errCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Every keystroke reruns the whole filter, so the suggestion list always matches the
        /// current text.
        /// </summary>
        internal void username_TextChanged(object sender, TextChangedEventArgs e) 
        {
            IntellisenseForUsername();
        }
        /// <summary>
        /// Filters StoredUsernameCompleteList by prefix into StoredUsernameSearchList, using the
        /// trimmed text of ssousername when bSSOLogin is set and of username otherwise. The popup
        /// is shown only when there is something to list and either login grid is visible. Empty
        /// text lists every stored name. For example, with stored {"alice","alan","bob"}, typing "
        /// al " trims to "al" and lists "alice" and "alan", while "c" matches nothing and collapses
        /// the popup. StartsWith here is case-sensitive, so "Al" matches neither.
        /// </summary>
        private void IntellisenseForUsername()
        {
            LoginErrorText.Visibility = Visibility.Collapsed;
            OldUserLoginText.Visibility = Visibility.Collapsed;
            // The search list is cleared and the popup refreshed first, so matches from the
            // previous keystroke never linger, even on the early return.
            StoredUsernameSearchList.Clear();
            UsernameIntellisense.Items.Refresh();
            if (bSSOLogin)
            {
                if (ssousername.Text.Trim() == string.Empty)
                {
                    if (StoredUsernameCompleteList.Count < 1)
                    {
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                    }
                    else if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                    {
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                        // SelectedIndex resets to 0 only when the popup was hidden, so the
                        // selection in an already open list is not moved back to the first item.
                        if (UsernameIntellisense.Visibility != Visibility.Visible)
                        {
                            UsernameIntellisense.SelectedIndex = 0;
                        }
                        UsernameIntellisense.Items.Refresh();
                        UsernameIntellisense.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                    }
                    return;
                }
                // Non-empty text: only names that begin with the trimmed input are copied into the
                // search list, in stored order.
                foreach (string s in StoredUsernameCompleteList)
                {
                    if (s.StartsWith(ssousername.Text.Trim()))
                    {
                        StoredUsernameSearchList.Add(s);
                    }
                }
                if (StoredUsernameSearchList.Count < 1)
                {
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
                else if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                {
                    UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    UsernameIntellisense.Items.Refresh();
                    UsernameIntellisense.Visibility = Visibility.Visible;
                }
                else
                {
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Same logic as the SSO branch, but it reads the regular username box.
                if (username.Text.Trim() == string.Empty)
                {
                    if (StoredUsernameCompleteList.Count < 1)
                    {
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                    }
                    else if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                    {
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                        if (UsernameIntellisense.Visibility != Visibility.Visible)
                        {
                            UsernameIntellisense.SelectedIndex = 0;
                        }
                        UsernameIntellisense.Items.Refresh();
                        UsernameIntellisense.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                    }
                    return;
                }
                foreach (string s in StoredUsernameCompleteList)
                {
                    if (s.StartsWith(username.Text.Trim()))
                    {
                        StoredUsernameSearchList.Add(s);
                    }
                }
                if (StoredUsernameSearchList.Count < 1)
                {
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
                else if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                {
                    UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    UsernameIntellisense.Items.Refresh();
                    UsernameIntellisense.Visibility = Visibility.Visible;
                }
                else
                {
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
            }
        }

        internal void password_PasswordChanged(object sender, RoutedEventArgs e) 
        {
            // Typing in the password box hides both login error texts, so a stale error does not
            // stay next to new input.
            if (LoginErrorText.Visibility != System.Windows.Visibility.Collapsed)
            {
                LoginErrorText.Visibility = Visibility.Collapsed;
            }
            if (OldUserLoginText.Visibility != System.Windows.Visibility.Collapsed)
            {
                OldUserLoginText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Undoes the error layout that HostKeyBox_KeyDown applies for a suspended account: the
        /// host row returns to height 90 and its host key error is hidden. The general ErrorText is
        /// cleared only while SessionBtn is visible.
        /// </summary>
        private void HostKeyBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // If OriginalSource is not a FrameworkElement, the null result throws here, and
                // the exception is logged by the catch below.
                GroupListDataModel host = (e.OriginalSource as System.Windows.FrameworkElement).DataContext as GroupListDataModel;
                if (host != null)
                {
                    host.GridHeight = 90;//Auto-adjustable
                    host.ShowErrorHostKey = Visibility.Collapsed;
                }
                if (SessionBtn.Visibility == Visibility.Visible)
                {
                    ErrorText.Visibility = Visibility.Collapsed;
                    ErrorText.Text = string.Empty;
                    ErrorText.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception in HostKeyBox_GotFocus: " + ex.ToString());
            }
        }
        // Below 4 funcitons changes the color of Forgot your Password label in Login Page.
        private void ForgotPasswordButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover colour: the darker value is set on enter and the lighter one on leave. Both
            // steps are skipped while the window cursor is Wait, so the app-wide OverrideCursor
            // does not hide a busy state.
            System.Windows.Media.Color color1 = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#005d9b");
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
                (sender as Label).Foreground = new System.Windows.Media.SolidColorBrush(color1);
            }
        }

        private void ForgotPasswordButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Media.Color color1 = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#0071bc");
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                (sender as Label).Foreground = new System.Windows.Media.SolidColorBrush(color1);
            }
        }

        /// <summary>
        /// Same hover behaviour for the localized label, which is a TextBlock. The cast has to
        /// match the element the handler is attached to, or `as` yields null.
        /// </summary>
        internal void ForgotPasswordButtonLocalized_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Media.Color color1 = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#005d9b");
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
                (sender as System.Windows.Controls.TextBlock).Foreground = new System.Windows.Media.SolidColorBrush(color1);
            }
        }

        internal void ForgotPasswordButtonLocalized_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Media.Color color1 = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#0071bc");
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                (sender as System.Windows.Controls.TextBlock).Foreground = new System.Windows.Media.SolidColorBrush(color1);
            }
        }

        /// <summary>
        /// Menu label hover highlight: LightBlue on enter, Transparent on leave. The next three
        /// pairs repeat this for their own labels.
        /// </summary>
        private void logoutStripMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightBlue;
        }

        private void logoutStripMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.Transparent;
        }

        private void SendErrorReport_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightBlue;
        }

        private void SendErrorReport_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.Transparent;
        }

        private void AboutCalvaBex_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightBlue;
        }

        private void AboutCalvaBex_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.Transparent;
        }

        private void OnlineHelp_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightBlue;
        }

        private void OnlineHelp_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// On a return to Normal, the window is sized to its content width and windowActualWidth is
        /// restored. If the width saved under Window Dimension/MainScreen is non-zero and smaller
        /// than the current width, that saved width is applied after layout, and the saved value is
        /// then reset to "0". In any other state, the current MainScreen width is saved. For
        /// example, with "900" saved and a restored width of 1200, the width becomes 900 and the
        /// ini value returns to "0".
        /// </summary>
        private void MainScreen_StateChanged(object sender, EventArgs e)
        {
            WindowState state = this.WindowState;
            if (state == WindowState.Normal)
            {
                // Restoring the width if the Main Screen of the viewer is expanded by the user ealier
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Application.Current.MainWindow.SizeToContent = SizeToContent.Width;
                    Application.Current.MainWindow.HorizontalAlignment = HorizontalAlignment.Stretch;
                    Application.Current.MainWindow.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                }), System.Windows.Threading.DispatcherPriority.Background);
                RPCSuiteLog.WriteLogFile("Test - ActualWidth: " + this.ActualWidth);
                RPCSuiteLog.WriteLogFile("Test - windowActualWidth: " + windowActualWidth);
                RPCSuiteLog.WriteLogFile("Test - Minwindow.width: " + Application.Current.MainWindow.Width);
                if (this.ActualWidth != windowActualWidth)
                {
                    this.Width = windowActualWidth;
                }
            }
            // A layout pass is queued after every state change, including minimize and maximize.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Application.Current.MainWindow.UpdateLayout();
            }), System.Windows.Threading.DispatcherPriority.Background);

            if (state == WindowState.Normal)
            {
                double widthValue = Convert.ToDouble(ini.Read("MainScreen", "Window Dimension"));
                RPCSuiteLog.WriteLogFile("Test - widthValue: " + widthValue);
                RPCSuiteLog.WriteLogFile("Test - MainScreen.ActualWidth: " + MainScreen.ActualWidth);
                RPCSuiteLog.WriteLogFile("Test - MainScreen.Width: " + MainScreen.Width);
                if (widthValue != 0 && MainScreen.ActualWidth > widthValue)
                {
                    // MainWindow is pointed at this window so the deferred width change below
                    // applies to it.
                    Application.Current.MainWindow = this;
                    Refresh(this);
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Application.Current.MainWindow.Width = widthValue;
                        Application.Current.MainWindow.UpdateLayout();
                    }), System.Windows.Threading.DispatcherPriority.Background);
                    Refresh(this);
                    RPCSuiteLog.WriteLogFile("Width MainScreen: " + MainScreen.Width);
                }
                // Clearing the value means a saved width is applied at most once per visit to a
                // non-Normal state.
                ini.Write("MainScreen", "0", "Window Dimension");
            }
            else
            {
                // Every non-Normal state overwrites the saved width with the current actual width.
                ini.Write("MainScreen", MainScreen.ActualWidth.ToString(), "Window Dimension");
            }
        }

        private void Label_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Generic hand cursor on hover, skipped while the window shows the Wait cursor.
            // Mouse.OverrideCursor applies to the whole application, so the leave handler must put
            // back the Arrow.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;

            }
        }

        private void Label_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Reads the viewer token and the user's topic from RPCSettings.ini and builds a
        /// URL-encoded form string with token, topic and op=upgrade. It then opens the upgrade
        /// login page through the shell. The catch starts the same page again, so a failure while
        /// reading settings still opens it.
        /// </summary>
        internal void UpgradeAccountBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IniFile MainIni = new IniFile("RPCSettings.ini");
                string Token = MainIni.Read("ViewerAT", "AT");
                string Username = ini.Read("Username", "DesktopIconClick");
                // The topic is stored under the AT section, keyed by the trimmed username from
                // DesktopIconClick.
                string Topic = MainIni.Read(Username.Trim(), "AT");

                string postData = "";
                postData += HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(Token) + "&" +
                 HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(Topic) + "&" +
                 HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade");

                Process.Start("https://www.upgrade-portal.example/rpcnew/login?from=upg");
            }
            catch (Exception ex)
            {
                Process.Start("https://www.upgrade-portal.example/rpcnew/login?from=upg");
            }
        }

        private void HostKeyBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in a host key box connects to that row's host unless BlockMessage is "1". In
            // that case the row shrinks to 32 and shows the suspended-account message, and
            // HostKeyBox_GotFocus later restores the row.
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                e.Handled = true;
                GroupListDataModel host = null;
                host = (e.OriginalSource as System.Windows.FrameworkElement).DataContext as GroupListDataModel;
                if (host != null)
                {
                    if (host.BlockMessage != "1")
                    {
                        ConnectFunction(host);
                    }
                    else
                    {
                        host.GridHeight = 32;
                        host.ShowErrorHostKey = Visibility.Visible;
                        host.ErrorHostKey = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage;
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Selected HostItem null / empty");
                }
            }

        }

        /// <summary>
        /// A click anywhere on the window drops the context menu and hides both help balloons. The
        /// Intellisense flag spares the open suggestion popups exactly once: it is cleared instead
        /// of closing them, so the following event closes them. Marking the event handled stops it
        /// from bubbling further.
        /// </summary>
        private void MainScreen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ContextMenu = null;
            if (BalloonUp != null)
            {
                BalloonUp.Hide();
                balloonVisFlagHelp1 = false;
            }
            if (BalloonDown != null)
            {
                BalloonDown.Hide();
                balloonVisFlagHelp2 = false;
            }
            if (!(Intellisense))
            {
                if (SessionIDIntellisense.Visibility == Visibility.Visible)
                {
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                }
                if (UsernameIntellisense.Visibility == Visibility.Visible)
                {
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                Intellisense = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same balloon and popup dismissal as MainScreen_MouseDown, without touching the context
        /// menu. It shares the one-shot Intellisense flag, so whichever event arrives first
        /// consumes it.
        /// </summary>
        private void MainScreen_GotFocus(object sender, RoutedEventArgs e)
        {
            if (BalloonUp != null)
            {
                BalloonUp.Hide();
                balloonVisFlagHelp1 = false;
            }
            if (BalloonDown != null)
            {
                BalloonDown.Hide();
                balloonVisFlagHelp2 = false;
            }
            if (!(Intellisense))
            {
                if (SessionIDIntellisense.Visibility == Visibility.Visible)
                {
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                }
                if (UsernameIntellisense.Visibility == Visibility.Visible)
                {
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                Intellisense = false;
            }
        }

        /// <summary>
        /// Losing focus only hides the balloons and leaves the suggestion popups and the
        /// Intellisense flag unchanged.
        /// </summary>
        private void MainScreen_LostFocus(object sender, RoutedEventArgs e)
        {
            if (BalloonUp != null)
            {
                BalloonUp.Hide();
                balloonVisFlagHelp1 = false;
            }
            if (BalloonDown != null)
            {
                BalloonDown.Hide();
                balloonVisFlagHelp2 = false;
            }           
        }

    }
}
