/*
 * Validates the enterprise computer name and configures this PC for unattended remote access, and
 * also holds the Soho/Team enable path, a cross-process chat trigger and a computer-rename helper.
 * Settings such as the user name, host key, group info and description are read from and written
 * to the shared `ini` store. The enterprise click validates the name, resolves the host key and
 * writes the group broadcast message before it calls AutoEnableRemoteAccess. Both enable paths
 * raise `IgnoreAutoRefresh` and show a wait cursor while they run. Every failure path puts the
 * enable buttons and cursor back in their idle state.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ServiceProcess;
using System.Text;
using System.Net;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Linq;
using System.Security.Cryptography;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        #region PublicMethods
        #endregion
        #region PrivateMethods

        #region Static Methods
        #endregion
        #endregion


        #region EventMethods

        /// <summary>
        /// Enterprise "enable now" handler. Validation failures show their message in
        /// EntConfigErrorMessage and return early; any other exception is logged and the buttons
        /// are restored.
        /// </summary>
        internal void EnableEntepriseRemoteAccess_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region UpdatedCode07-08-2019
                var _currentHostName = EnterPrisehostHostDesc.Text;
                try
                {
                    // The duplicate check only runs when the typed name matches a MachineName in
                    // some group's Children; the comparison is trimmed and case-insensitive.
                    if (!string.IsNullOrEmpty(_currentHostName) && OriginalObsColGrpHostListData.ToList().Any(x => x != null && x.Children.ToList().Any(y => y != null && y?.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower())))
                    {
                        var _macID = ini.Read("ID", "General Settings").Trim();
                        // A match is allowed only if some entry pairs this machine's stored ID
                        // with the same name, which is the case when this PC is re-enabling
                        // itself. For example, if "LAB-01" is listed under another machine's ID
                        // and not under this one, the name is rejected as already existing.
                        if (!OriginalObsColGrpHostListData.Any(x => x != null && x.Children.ToList().Any(y => y != null && y?.MachineID?.Trim()?.ToLower() == _macID?.ToLower() && y.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower())))
                        {
                            EnterPrisehostHostDesc.Focus();
                            EntConfigErrorMessage.Visibility = Visibility.Visible;
                            this.EntConfigErrorMessage.Text = "Computer name already exists";
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure inside the duplicate check is only logged, and validation carries
                    // on without it.
                    RPCSuiteLog.WriteLogFile(string.Format("Error in {0},Error : {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex?.Message));
                }

                // Shows the disabled twin of the enable button while the work runs. Every early
                // return below swaps them back so the user can retry.
                EnableNowDisableButton.Visibility = Visibility.Visible;
                EnableNow.Visibility = Visibility.Collapsed;
                Refresh(EnableNow);
                Refresh(EnableNowDisableButton);

                EntConfigErrorMessage.Visibility = Visibility.Collapsed;
                if (string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
                {
                    EnterPrisehostHostDesc.Focus();
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    this.EntConfigErrorMessage.Text = "Computer name cannot be blank";
                    EnableNowDisableButton.Visibility = Visibility.Collapsed;
                    EnableNow.Visibility = Visibility.Visible;
                    return;
                }
                if (EnterPrisehostHostDesc.Text.Length < 1 || EnterPrisehostHostDesc.Text.Length > 50)
                {
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    this.EntConfigErrorMessage.Text = "Computer name should be between 1-50 characters";
                    EnableNowDisableButton.Visibility = Visibility.Collapsed;
                    EnableNow.Visibility = Visibility.Visible;
                    return;
                }
                // Checks the allowed characters after the blank and 1–50 length checks. The
                // message lists letters, digits, underscore, apostrophe and hyphen.
                if (!isAlphaNumericSpaceOrUnderscore(EnterPrisehostHostDesc.Text))
                {
                    EnterPrisehostHostDesc.Focus();
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    EntConfigErrorMessage.Text = "Computer Name Can Only Contain 'a-z', 'A-Z', '0-9',  _, ' and -. ";
                    EnableNowDisableButton.Visibility = Visibility.Collapsed;
                    EnableNow.Visibility = Visibility.Visible;
                    return;
                }
                // The raw length can pass while the trimmed length is zero, for a name made only
                // of whitespace that reaches this point. In that case the box is also rewritten
                // with the trimmed text.
                if (EnterPrisehostHostDesc.Text.Trim().Length < 1 || EnterPrisehostHostDesc.Text.Trim().Length > 50)
                {
                    EnterPrisehostHostDesc.Focus();
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    this.EntConfigErrorMessage.Text = "Computer name should be between 1-50 characters";
                    EnterPrisehostHostDesc.Text = EnterPrisehostHostDesc.Text.Trim();
                    EnableNowDisableButton.Visibility = Visibility.Collapsed;
                    EnableNow.Visibility = Visibility.Visible;
                    return;
                }
                // The group id comes from the currently selected group's team_id. It is used both
                // for the ini record and for the broadcast message.
                SelectedGroupInfo = SelectedGrop.team_id;
                #endregion


                KeyDescription.Visibility = Visibility.Collapsed;

                string L_Username = ini.Read("Username", "DesktopIconClick");
                string hostkeydata = string.Empty;

                // The description falls back in order: typed text, then the stored "Host
                // Description", then the Windows machine name when the result is blank after
                // trimming.
                string desc = string.Empty;
                if (!string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
                {
                    desc = EnterPrisehostHostDesc.Text;
                }
                else
                {
                    desc = ini.Read("Host Description", "RegSettings");
                }

                ini.Write("group_info", SelectedGroupInfo, L_Username);

                if (string.IsNullOrEmpty(desc.Trim()))
                {
                    desc = System.Environment.MachineName;
                }

                EnterPrisehostHostDesc.Text = desc;
                // The candidate host key is read from the "AT" section, keyed by the trimmed user
                // name.
                hostkeydata = ini.Read(L_Username.Trim(), "AT");

                string lastUser = ini.Read("Username", "RegSettings");
                string oldHostKey = string.Empty;
                string IsDefaultKey = ini.Read("IsDefaultkey", "RegSettings");

                // The user counts as the same user unless a previous user name is stored and
                // differs case-insensitively; for example "Alice" and "alice" match. When no
                // previous user is stored, "SameUser" is logged.
                bool IsSameUser = true;
                if (lastUser != string.Empty && lastUser != "")
                {
                    if (L_Username.ToLower() != lastUser.ToLower())
                        IsSameUser = false;
                }
                else
                    RPCSuiteLog.WriteLogFile("SameUser");


                // Unless the key is marked default ("0") for the same user, only the first four
                // characters of the "AT" value are kept. If that value is blank, the first four
                // characters of the user's "HostPT" value are used instead. Otherwise the stored
                // encrypted "Access Password" is decrypted and used.
                if (IsDefaultKey != "0" || IsSameUser == false)
                {
                    if (!string.IsNullOrEmpty(hostkeydata.Trim()))
                    {
                        hostkeydata = hostkeydata.Substring(0, 4);
                    }
                    else
                    {
                        hostkeydata = ini.Read("HostPT", L_Username.Trim());
                        if (!string.IsNullOrEmpty(hostkeydata.Trim()))
                        {
                            hostkeydata = hostkeydata.Substring(0, 4);
                        }
                    }
                }
                else
                {
                    hostkeydata = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));
                }

                // Both password boxes get the same value, so the key and its confirmation always
                // match.
                hostHostKeyConfirm.Password = hostHostKey.Password = hostkeydata;
                // The JSON is built by concatenation and contains only the trimmed group id. It is
                // stored under the "GroupInfo Broadcast" section, keyed by the user name.
                string msgdata = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"group_info\":\"" + SelectedGroupInfo.Trim() + "\"}}";
                ini.Write(L_Username, msgdata, "GroupInfo Broadcast");

                RPCSuiteLog.WriteLogFile("Application EntConfigure start");
                // Does nothing unless the app runs as super admin.
                AutoEnableRemoteAccess();
                RPCSuiteLog.WriteLogFile("Application EntConfigure end");

                UpdateAllowWindowsLogin(false); //False because we need to get the computer region info in case of VPC and Unattended access can also be updated with GPOs
                GroupHostListView.Items.Refresh();
                EnableNowDisableButton.Visibility = Visibility.Collapsed;
                EnableNow.Visibility = Visibility.Visible;

                Refresh(EnableNow);
                Refresh(EnableNowDisableButton);
            }
            catch (Exception ex)
            {
                // Any exception from the whole flow is logged with its full text, and the enable
                // button is restored.
                RPCSuiteLog.WriteLogFile("Exception @ Configure unattend access [" + ex.ToString() + "]");
                EnableNowDisableButton.Visibility = Visibility.Collapsed;
                EnableNow.Visibility = Visibility.Visible;

                Refresh(EnableNow);
                Refresh(EnableNowDisableButton);
            }
        }

        /// <summary>
        /// Soho/Team handler. It hides the key description and runs the credential-checked enable
        /// path between two log lines.
        /// </summary>
        internal void enableRemoteAccess_Click(object sender, RoutedEventArgs e)
        {

            KeyDescription.Visibility = Visibility.Collapsed;

            RPCSuiteLog.WriteLogFile("Application Soho/Team Configure start");
            EnableRemoteAccess();
            RPCSuiteLog.WriteLogFile("Application Soho/Team Configure end");

        }





        /// <summary>
        /// Credential-checked enable. The host is enabled only when ValidateUserCredentials
        /// succeeds. Exceptions become a server-connection message in CRAErrorText. The cursor is
        /// reset in finally, and since the catch handles everything, the final line always clears
        /// `IgnoreAutoRefresh`.
        /// </summary>
        private void EnableRemoteAccess()
        {
            IgnoreAutoRefresh = true;
            Mouse.OverrideCursor = Cursors.Wait;

            // Clears error text from any earlier attempt and hides the upgrade button before
            // trying again.
            CRAErrorText.Text = "";
            CRAErrorText2.Text = "";
            UpgradeAccountBtn.Visibility = Visibility.Collapsed;

            try
            {
                if (ValidateUserCredentials())
                {
                    RPCSuiteLog.WriteLogFile("RPCSuite : enableRemoteAccess entered...");

                    TryEnablingHost();
                }
            }
            catch (Exception ex)
            {
                CRAErrorText.Text = "Unable to connect to RemotePC server. Try again.";
                RPCSuiteLog.WriteLogFile("Exception (ERA) while enabling host " + ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            IgnoreAutoRefresh = false;
        }

        /// <summary>
        /// Auto-enable used by the enterprise handler. The whole body runs only for a super admin.
        /// `CheckTheat` is passed by ref so the callee can report that the failure was a name
        /// clash.
        /// </summary>
        private void AutoEnableRemoteAccess()
        {
            if (App.IsSuperAdmin)
            {
                IgnoreAutoRefresh = true;

                CRAErrorText.Text = "";
                CRAErrorText2.Text = "";
                UpgradeAccountBtn.Visibility = Visibility.Collapsed;
                Mouse.OverrideCursor = Cursors.Wait;
                string errMsg = string.Empty;
                bool CheckTheat = false;

                try
                {
                    // Admin, sub-admin and sub-user roles go straight to enabling the host. Other
                    // roles validate credentials first.
                    if (App.IsSuperAdmin || App.IsSubAdmin || App.IsSubUser)
                    {
                        // A blank name skips the enable call and sets the clash flag and errMsg,
                        // but does not write to the on-screen error label.
                        if (string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
                        {
                            errMsg = "Computer name cannot be blank";
                            CheckTheat = true;
                        }
                        else if (!TryAutoEnablingHost(ref CheckTheat))
                        {
                            // Only a failure flagged as a name clash shows the "already exists"
                            // message. Other failures fall through silently to finally.
                            if (CheckTheat)
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                EnterPrisehostHostDesc.Focus();
                                EntConfigErrorMessage.Visibility = Visibility.Visible;
                                this.EntConfigErrorMessage.Text = "Computer name already exists";
                                return;
                            }
                        }
                        else
                        {
                            try
                            {
                                RPCSuiteLog.WriteLogFile("Computer enabled successfully");
                                // On success the tray icon is shown and the show/hide checkbox is
                                // locked. A tray failure is logged and does not undo the enable.
                                if (notifyIcon != null)
                                {
                                    notifyIcon.ShowNotifyIcon();
                                    ShowHidechkBox.IsEnabled = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ Showing tray while system configuration time. [" + ex.ToString() + "]");
                            }
                        }
                    }
                    else
                    {
                        // AutoValidateUserCredentials can set both the flag and errMsg through
                        // ref. The flag is reset on the next line so that only TryAutoEnablingHost
                        // decides whether a clash occurred.
                        if (AutoValidateUserCredentials(ref CheckTheat, ref errMsg))
                        {
                            RPCSuiteLog.WriteLogFile("RPCSuite : enableRemoteAccess entered...");
                            CheckTheat = false;
                            if (!TryAutoEnablingHost(ref CheckTheat))
                            {
                                if (CheckTheat)
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;

                                    Mouse.OverrideCursor = Cursors.Arrow;
                                    EnterPrisehostHostDesc.Focus();
                                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                                    this.EntConfigErrorMessage.Text = "Computer name already exists";

                                    return;
                                }
                                else
                                {
                                    try
                                    {
                                        RPCSuiteLog.WriteLogFile("Computer enabled successfully");
                                        if (notifyIcon != null)
                                        {
                                            notifyIcon.ShowNotifyIcon();
                                            ShowHidechkBox.IsEnabled = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception 1 @ Showing tray while system configuration time. [" + ex.ToString() + "]");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A credential validation failure on this path is reported with the
                            // same "already exists" message.
                            Mouse.OverrideCursor = Cursors.Arrow;
                            EnterPrisehostHostDesc.Focus();
                            EntConfigErrorMessage.Visibility = Visibility.Visible;
                            this.EntConfigErrorMessage.Text = "Computer name already exists";
                            return;
                        }

                    }
                }
                catch (Exception ex)
                {
                    CRAErrorText.Text = "Unable to connect to RemotePC server. Try again.";
                    RPCSuiteLog.WriteLogFile("Exception (ERA) while enabling host " + ex.Message);
                }
                finally
                {
                    // The finally block also runs for the early returns above, so the cursor and
                    // `IgnoreAutoRefresh` are restored on every exit.
                    Mouse.OverrideCursor = Cursors.Arrow;
                    IgnoreAutoRefresh = false;
                }
                IgnoreAutoRefresh = false;
            }
        }

        /// <summary>
        /// Signals a named event in the Global namespace so another process waiting on it can open
        /// chat. Under Win32 CreateEvent semantics the event is auto-reset and starts unsignalled,
        /// and an existing event with that name is opened instead of created. The handle is closed
        /// right after signalling.
        /// </summary>
        private void StartChat(object sender, EventArgs args)
        {
            IntPtr hRPCChatEvent = CreateEvent(_Attributes, false, false, "Global\\RPCChatOpenFromHost");

            if (hRPCChatEvent != IntPtr.Zero)
                SetEvent(hRPCChatEvent);

            CloseHandle(hRPCChatEvent);
        }

        /// <summary>
        /// When no rename window is open, ChangeComputerName is called directly with oldName as the
        /// current name. Its extra message is passed back through `message`. A result of "failed"
        /// shows an error box and returns an empty string.
        /// </summary>
        private string RenameThisComputer(string oldName, ref string message)
        {
            string RenameMessage = string.Empty;

            if (RenameComputer == null)
            {
                string cur_HostName = oldName;
                string _repeatmessage = string.Empty;

                string copyOfRenameMessage = string.Empty;
                Window ownerWindow = null;

                try
                {
                    // If this call throws, it is retried once with a null owner. A second
                    // exception is not caught here.
                    RenameMessage = ChangeComputerName(ownerWindow, cur_HostName, "", ref _repeatmessage);
                }
                catch (Exception)
                {
                    RenameMessage = ChangeComputerName(null, cur_HostName, "", ref _repeatmessage);
                }
                message = _repeatmessage;
                if (!string.IsNullOrEmpty(RenameMessage.Trim()))
                {
                    if (RenameMessage == "failed")
                    {

                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, "Unable to Rename, please try later", MessageBoxButton.OK, "");

                        return string.Empty;
                    }
                }
                RenameComputer = null;
                return RenameMessage;
            }
            else
            {
                // When a rename window already exists, it is made visible, restored if minimized,
                // and either activated or shown. The method then returns an empty string.
                RenameComputer.Visibility = Visibility.Visible;
                if (RenameComputer.WindowState == WindowState.Minimized)
                {
                    RenameComputer.WindowState = WindowState.Normal;
                }

                if (RenameComputer.IsVisible)
                    RenameComputer.Activate();
                else
                    RenameComputer.Show();

                return RenameMessage;
            }

        }
        #endregion
    }
}
