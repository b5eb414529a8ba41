/*
 * Drives a connection to a remote machine from the host list of this window. ConnectButton_Click
 * checks the account status and trial-day count in the shared ini, clears the action buttons on
 * every row and passes the clicked row to ConnectFunction. ConnectFunction loads stored
 * credentials through VerifyStoredCred and prompts through EnterHostKey when needed. It then
 * validates the key, writes proxy and OS values into an ini section named after the machine, calls
 * ConnectToSelectedHost and applies every visual change to both the row and the matching row in
 * its regular group. StoreNewKey applies a key result to an online row, BlockTime builds a lockout
 * message, and each modal dialog shown here dims this window to 0.3 opacity while it is open.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Web.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using WebSocketClient;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Handles the Connect button on a host row. The row model comes from the DataContext of
        /// the element that raised the event, so a click from an element bound to anything else
        /// leaves it null. An account status of "S" or a trial-day count of "0" skips the connect
        /// path and shows the upgrade dialog instead, unless bPopupOpned is set.
        /// </summary>
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            string key = string.Empty;
            key = ini.Read("AccountStatus", "General Settings");
            string freeTrialDays = string.Empty;
            // The trial-day count lives in an ini section whose name is itself read from the
            // Username key of the DesktopIconClick section, so both reads depend on the same file
            // layout.
            freeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // The null-or-empty test adds nothing beyond key != "S": an empty status already
            // differs from "S" and enters this branch.
            if (key != "S" || string.IsNullOrEmpty(key))
            {
                if (freeTrialDays != "0")
                {
                    GroupListDataModel groupListDataModel = null;
                    groupListDataModel = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
                    // Everything from the row reset to the connect call runs while holding
                    // _ConnectlockObject, so any other code taking the same lock waits until
                    // ConnectFunction returns.
                    lock (_ConnectlockObject)
                    {
                        // Hides the action buttons and rename grid and drops the selection on
                        // every child row of every group. ToList takes a snapshot of each
                        // collection before it is walked.
                        Ent_ObsColGrpHostListData.ToList().ForEach(delegate (GroupListDataModel x)
                        {
                            x.Children.ToList().ForEach(delegate (GroupListDataModel y)
                            {
                                y.ShowConnectButton = Visibility.Collapsed;
                                y.ShowFTButton = Visibility.Collapsed;
                                y.ContextMenuArrowButton = Visibility.Collapsed;
                                y.ShowKeyButton = Visibility.Collapsed;
                                y.RenameGrid = Visibility.Collapsed;
                                y.IsItemSelected = false;
                            });
                        });
                        e.Handled = true;
                        // The status is read again inside the lock; if it has become "S" since the
                        // first read, the upgrade dialog in the else branch is shown instead of
                        // connecting.
                        if (ini.Read("AccountStatus", "General Settings") != "S")
                        {
                            ((Button)sender).Style = (System.Windows.Style)base.Resources["ConnectButtonStyle"];
                            OnlineGridExpanded = false;
                            if (groupListDataModel != null)
                            {
                                groupListDataModel.ShowKeyButton = Visibility.Collapsed;
                                groupListDataModel.ContextMenuArrowButton = Visibility.Collapsed;
                                // BlockMessage "1" marks a suspended account: no connection is
                                // tried and the row shows the suspension text instead.
                                if (groupListDataModel.BlockMessage != "1")
                                {

                                    try
                                    {
                                        // The audio device check runs on its own STA thread and is
                                        // not waited for, so it proceeds alongside the connect
                                        // call below; only a failure to create or start the thread
                                        // is caught here.
                                        Thread thread = new Thread(CheckForAudioDevice);
                                        thread.SetApartmentState(ApartmentState.STA);
                                        thread.Start();
                                    }
                                    catch (Exception ex4)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception while checking CheckForAudioDevice - ConnectButtonClick [" + ex4.ToString() + "]");
                                    }

                                    RPCSuiteLog.WriteLogFile("Going to connect machine [" + groupListDataModel.MachineName + "]");
                                    // ConnectFunction returns normally on success, cancel and
                                    // invalid key alike, so the clean-up below runs in all those
                                    // cases.
                                    ConnectFunction(groupListDataModel);
                                    // Unless RememberKey is "1", the in-memory key is wiped after
                                    // the attempt; VerifyStoredCred reloads it from the host
                                    // description store on the next connect when the permissions
                                    // allow.
                                    if (ini.Read("RememberKey", "Advanced Settings") != "1")
                                    {
                                        groupListDataModel.HostKey = "";
                                    }

                                    // The same rule applies to the Windows login: only SaveWinCred
                                    // "1" keeps the user and password on the row model.
                                    if (ini.Read("SaveWinCred", "Advanced Settings") != "1")
                                    {
                                        groupListDataModel.HostOSUser = "";
                                        groupListDataModel.HostOSPass = "";
                                    }
                                    try
                                    {
                                        string value = string.Empty;
                                        string dateFull = string.Empty;
                                        IniFile settings = new IniFile("RPCSettings.ini");
                                        // Year to second in fourteen zero-padded digits, as the
                                        // end-session check reads it.
                                        value = DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                                        // Writes to RPCSettings.ini through a separate IniFile, in
                                        // the section named by the Username value under
                                        // DesktopIconClick. A failure anywhere in this block is
                                        // swallowed, so recording the time never affects the
                                        // connect that already ran.
                                        dateFull = settings.Read("Username", "DesktopIconClick");
                                        settings.Write("ConnectButtonClickTime", value, dateFull);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }                               
                                else
                                {
                                    groupListDataModel.ShowErrorHostKey = Visibility.Visible;
                                    groupListDataModel.ErrorHostKey = "Your account has been suspended. Contact Admin.";
                                }
                            }
                            // Returns the cursor to the arrow once the connect path has finished.
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                        else if (!bPopupOpned)
                        {
                            // The upgrade dialog is modal; the main window stays dimmed to 0.3
                            // opacity while ShowDialog blocks and is restored afterwards.
                            UpgradeBox upgradeBox = new UpgradeBox(this);
                            upgradeBox.Owner = this;
                            upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            Opacity = 0.3;
                            upgradeBox.ShowDialog();
                            upgradeBox.Opacity = 1.0;
                            Opacity = 1.0;
                        }
                    }
                    e.Handled = true;
                    try
                    {
                        // When no row model was found, this assignment throws and the empty catch
                        // lets the handler return normally.
                        groupListDataModel.ConnectButtonEnable = true;
                    }
                    catch (Exception)
                    {
                    }

                    return;
                }
            }

            // Reached only when the status is "S" or the trial-day count is "0"; nothing is shown
            // while bPopupOpned is set.
            if (!bPopupOpned)
            {
                UpgradeBox upgradeBox2 = new UpgradeBox(this);
                upgradeBox2.Owner = this;
                upgradeBox2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                
                Opacity = 0.3;
                upgradeBox2.ShowDialog();
                upgradeBox2.Opacity = 1.0;
                Opacity = 1.0;
            }
        }

        /// <summary>
        /// Shows the PromptForHostKey dialog modally and returns a four-slot array: key, Windows
        /// user, Windows password, and "true" or "false" in slot 3 for whether the dialog was
        /// accepted. On cancel, exit is set to true and slots 0 to 2 stay null. showPKUI selects
        /// the dialog layout, and ConnectFunction passes "2", "1" or "0". hostOS1 reaches the
        /// dialog as its decimal string.
        /// </summary>
        public string[] EnterHostKey(string HostDesc, string error, ref bool exit, string showPKUI, int hostOS1)
        {
            exit = false;
            string[] result = new string[4];
            string newkey = string.Empty;
            string wincreds = string.Empty;
            string showPersonalKeyUI = hostOS1.ToString();
            PromptForHostKey promptForHostKey = new PromptForHostKey(HostDesc, error, showPKUI, showPersonalKeyUI);
            if (this == null)
            {
                promptForHostKey.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (base.WindowState == WindowState.Minimized)
            {
                promptForHostKey.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                promptForHostKey.Owner = this;
                Opacity = 0.3;
            }
            else
            {
                promptForHostKey.Owner = this;
                promptForHostKey.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Opacity = 0.3;
            }
            promptForHostKey.ShowInTaskbar = false;
            result[3] = "false";
            // ShowDialog gives false when the dialog closes without an accepted result, so closing
            // it by any other means counts as a cancel.
            if (promptForHostKey.ShowDialog().Value)
            {
                result[0] = promptForHostKey.NewHostKey;
                result[1] = promptForHostKey.NewWinUser;
                result[2] = promptForHostKey.NewWinPass;
                result[3] = "true";
            }
            else
            {
                exit = true;
            }
            // Restores the arrow cursor and full opacity whatever the outcome, undoing the 0.3
            // dimming set above.
            Mouse.OverrideCursor = Cursors.Arrow;
            if (this != null)
            {
                Opacity = 1.0;
            }

            return result;
        }

        /// <summary>
        /// Shows the PersonalKey dialog for the given type and host text and returns the key
        /// entered, or an empty string with exit set to true on cancel. The dialog is owned by
        /// parent, but the dimming to 0.3 and the restore apply to this window, not to parent. With
        /// a null parent the dialog has no owner and is centered on the screen.
        /// </summary>
        public string ChangePersonalKey(System.Windows.Window parent ,string HostDesc, int type, ref bool exit)
        {
            exit = false;
            string personalkey = string.Empty;
            PersonalKey personalKey = new PersonalKey(type, HostDesc);
            if (parent == null)
            {
                personalKey.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                personalKey.Owner = parent;
                Opacity = 0.3;
            }
            else if (parent.WindowState == WindowState.Minimized)
            {
                personalKey.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                personalKey.Owner = parent;
                Opacity = 0.3;
            }
            else
            {
                personalKey.Owner = parent;
                personalKey.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Opacity = 0.3;
            }
            if (personalKey.ShowDialog().Value)
            {
                personalkey = personalKey.NewHostKey;
            }
            else
            {
                exit = true;
            }
            Mouse.OverrideCursor = Cursors.Arrow;
            if (this != null)
            {
                Opacity = 1.0;
            }

            return personalkey;
        }

        /// <summary>
        /// Loads the stored key and Windows login for the held machine from the host description
        /// file.
        /// </summary>
        private void VerifyStoredCred(GroupListDataModel heldItem)
        {
            // A null item leaves everything unchanged.
            if (heldItem != null)
            {
                string machineName = heldItem.MachineName;
                Dictionary<string, string> hostDesCollection = new Dictionary<string, string>();
                // The store is a flat dictionary holding the key under the machine name itself,
                // the Windows user under the name plus "OSUser" and the password under the name
                // plus "OSPass". For machine "PC01" the lookups are "PC01", "PC01OSUser" and
                // "PC01OSPass".
                CommonUtilityFunctions.ReadHostDescriptionsXML(out hostDesCollection);
                // An empty store clears all three fields regardless of the permission flags.
                if (hostDesCollection.Count == 0)
                {
                    heldItem.HostKey = string.Empty;
                    heldItem.HostOSUser = string.Empty;
                    heldItem.HostOSPass = string.Empty;
                }
                else
                {
                    // The key is reloaded only when AllowPasswordChange is "1" or App.IsUser. It
                    // is cleared first, so a missing or empty entry leaves it empty rather than
                    // stale. Otherwise the key on the model is left untouched.
                    if (heldItem.AllowPasswordChange == "1" || App.IsUser)
                    {
                        string hostKey = string.Empty;
                        heldItem.HostKey = string.Empty;
                        if (hostDesCollection.Count > 0)
                        {
                            hostDesCollection.TryGetValue(machineName, out hostKey);
                            if (!string.IsNullOrEmpty(hostKey))
                            {
                                heldItem.HostKey = hostKey;
                            }
                        }
                    }

                    // With Windows login allowed, a found entry overwrites the field but a missing
                    // one keeps whatever the model already held. TryGetValue yields null for a
                    // missing name, which IsNullOrEmpty filters out.
                    if (heldItem.AllowWindowsLogin == "1")
                    {
                        string hostOSUser = string.Empty;
                        string hostOSPass = string.Empty;
                        string machinename = machineName + "OSUser";
                        string machinepassName = machineName + "OSPass";
                        if (hostDesCollection.Count > 0)
                        {
                            hostDesCollection.TryGetValue(machinename, out hostOSUser);
                            if (!string.IsNullOrEmpty(hostOSUser))
                            {
                                heldItem.HostOSUser = hostOSUser;
                            }

                            hostDesCollection.TryGetValue(machinepassName, out hostOSPass);
                            if (!string.IsNullOrEmpty(hostOSPass))
                            {
                                heldItem.HostOSPass = hostOSPass;
                            }

                        }
                    }

                    // Without Windows login permission, the credentials are always cleared, even
                    // when the store holds them.
                    if (heldItem.AllowWindowsLogin != "1")
                    {
                        heldItem.HostOSUser = string.Empty;
                        heldItem.HostOSPass = string.Empty;
                    }

                }
            }
        }

        /// <summary>
        /// Runs one connection attempt for heldItem. It repeats the account and trial checks and
        /// settles a key through stored values, prompts and a default. It then writes the proxy
        /// list and OS under the machine's ini section, calls ConnectToSelectedHost and styles the
        /// row for success or failure. Exceptions inside the attempt are logged by message and not
        /// rethrown.
        /// </summary>
        private void ConnectFunction(GroupListDataModel heldItem)
        {
            string key = string.Empty;
            key = ini.Read("AccountStatus", "General Settings");
            string freeTrialDays = string.Empty;
            freeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            if (key != "S" || string.IsNullOrEmpty(key))
            {
                if (freeTrialDays != "0")
                {
                    GroupListDataModel groupListDataModel = null;
                    GroupListDataModel groupListDataModel2 = null;
                    try
                    {
                        // The lookup skips the "Recently Accessed" group and matches
                        // Groupinfonumber against group_info converted to a 64-bit integer. A
                        // non-numeric group_info makes Convert throw, the empty catch absorbs it
                        // and the matching row stays null. MachineID then picks the child within
                        // the group.
                        groupListDataModel = Ent_ObsColGrpHostListData.FirstOrDefault((GroupListDataModel x) => x.group_name != "Recently Accessed" && x.Groupinfonumber == Convert.ToInt64(heldItem.group_info));
                        if (groupListDataModel != null)
                        {
                            groupListDataModel2 = (groupListDataModel != null ? groupListDataModel.Children.ToList().FirstOrDefault((GroupListDataModel x) => x.MachineID == heldItem.MachineID) : null);
                            if (groupListDataModel2 != null)
                            {
                                // Copies the arrow state from heldItem so the matching row starts
                                // from the same look.
                                groupListDataModel2.ArrowIcon = heldItem.ArrowIcon;
                                groupListDataModel2.ShowArrowIcon = heldItem.ShowArrowIcon;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    OnlineGridExpanded = false;
                    try
                    {
                        updatingConnectionStatus = true;
                        // A leftover error text is cleared on both rows, with the name margin
                        // reset, before a new attempt.
                        if (heldItem.ErrorHostKey.Trim() != "")
                        {
                            heldItem.ErrorHostKey = "";
                            heldItem.ConnectMachineNameMargiin = new Thickness(30.0, -30.0, 0.0, 10.0);
                            heldItem.ShowErrorHostKey = Visibility.Collapsed;
                            if (groupListDataModel2 != null)
                            {
                                groupListDataModel2.ErrorHostKey = "";
                                groupListDataModel2.ConnectMachineNameMargiin = new Thickness(30.0, -30.0, 0.0, 10.0);
                                groupListDataModel2.ShowErrorHostKey = Visibility.Collapsed;
                            }
                        }
                        heldItem.ShowConnectionStatus = Visibility.Collapsed;
                        if (groupListDataModel2 != null)
                        {
                            groupListDataModel2.ShowConnectionStatus = Visibility.Collapsed;
                        }
                        bool exit = false;
                        bool isLastTry = false;
                        // Runs at most twice. The first invalid key sets isLastTry and loops to reload
                        // stored credentials and prompt again. A second invalid key returns with
                        // the error shown on the row.
                        while (true)
                        {
                            VerifyStoredCred(heldItem);
                            // A prompt is considered when App.IsUser is set, when the key is
                            // editable but empty, or when Windows login is allowed and neither
                            // user nor password is held. Only one of the three nested branches
                            // shows the dialog, and only when no key and no Windows credentials
                            // are held.
                            if (App.IsUser || (heldItem.AllowPasswordChange == "1" && (heldItem.HostKey == null || heldItem.HostKey.Trim() == "")) || (heldItem.AllowWindowsLogin == "1" && string.IsNullOrEmpty(heldItem.HostOSUser) && string.IsNullOrEmpty(heldItem.HostOSPass)))
                            {
                                RPCSuiteLog.WriteLogFile("User / Super Admin, Set the personal key, asking personal key for connect");

                                Mouse.OverrideCursor = Cursors.Arrow;
                                // bConnectClick is set before any prompt and reset only on the
                                // cancel path below.
                                bConnectClick = true;
                                string[] enteredCredentials = new string[4];
                                // Layout "2": the key is editable and Windows login is allowed
                                // with both empty, so the dialog asks for the key and the Windows
                                // login together.
                                if (string.IsNullOrEmpty(heldItem.HostKey) && (heldItem.AllowPasswordChange == "1" || App.IsUser) && heldItem.AllowWindowsLogin == "1" && string.IsNullOrEmpty(heldItem.HostOSUser) && string.IsNullOrEmpty(heldItem.HostOSPass))
                                {
                                    isLastTry = true;
                                    string showPKUI = "2";
                                    enteredCredentials = EnterHostKey(heldItem.MachineName, "", ref exit, showPKUI, heldItem.MachineOS);
                                    if (enteredCredentials[3] == "true")
                                    {
                                        heldItem.HostKey = enteredCredentials[0];
                                        heldItem.HostOSUser = enteredCredentials[1];
                                        heldItem.HostOSPass = enteredCredentials[2];
                                    }
                                }
                                else
                                {
                                    // Layout "1": the key is editable and nothing is held. This
                                    // branch is reached only when AllowWindowsLogin is not "1",
                                    // since otherwise the branch above would have matched.
                                    if (string.IsNullOrEmpty(heldItem.HostKey) && (heldItem.AllowPasswordChange == "1" || App.IsUser) && string.IsNullOrEmpty(heldItem.HostOSUser) && string.IsNullOrEmpty(heldItem.HostOSPass))
                                    {
                                        isLastTry = true;
                                        string showPKUI = "1";
                                        enteredCredentials = EnterHostKey(heldItem.MachineName, "", ref exit, showPKUI, heldItem.MachineOS);
                                        if (enteredCredentials[3] == "true")
                                        {
                                            heldItem.HostKey = enteredCredentials[0];
                                            heldItem.HostOSUser = enteredCredentials[1];
                                            heldItem.HostOSPass = enteredCredentials[2];
                                        }
                                    }
                                    else
                                    {
                                        // For a non-editable key, the model key is dropped. The
                                        // dialog with layout "0" appears only when Windows login
                                        // is allowed and no Windows credentials are held.
                                        if (!App.IsUser && (heldItem.AllowPasswordChange == "0" || string.IsNullOrEmpty(heldItem.AllowPasswordChange)))
                                        {
                                            heldItem.HostKey = string.Empty;
                                            if (string.IsNullOrEmpty(heldItem.HostOSUser) && string.IsNullOrEmpty(heldItem.HostOSPass) && heldItem.AllowWindowsLogin == "1" && string.IsNullOrEmpty(heldItem.HostKey))
                                            {
                                                isLastTry = true;
                                                string showPKUI = "0";
                                                enteredCredentials = EnterHostKey(heldItem.MachineName, "", ref exit, showPKUI, heldItem.MachineOS);
                                                if (enteredCredentials[3] == "true")
                                                {
                                                    heldItem.HostKey = enteredCredentials[0];
                                                    heldItem.HostOSUser = enteredCredentials[1];
                                                    heldItem.HostOSPass = enteredCredentials[2];
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The wait cursor from here on covers validation and the connect call.
                            Mouse.OverrideCursor = Cursors.Wait;
                            // exit is true only after a prompt was cancelled. For a non-editable
                            // key the key button is hidden on both rows, then the method returns
                            // without connecting.
                            if (exit)
                            {
                                if (!App.IsUser && heldItem.AllowPasswordChange != "1")
                                {
                                    heldItem.ShowKeyButton = Visibility.Collapsed;
                                    if (groupListDataModel2 != null)
                                    {
                                        groupListDataModel2.ShowKeyButton = Visibility.Collapsed;
                                    }
                                }
                                bConnectClick = false;
                                return;
                            }
                            // The default key "0000" is used when no key was found or entered. It
                            // is also used whenever a non-user has AllowPasswordChange exactly
                            // "0", replacing any entered key.
                            if (heldItem.HostKey == null || heldItem.HostKey.Trim() == "" || (!App.IsUser && heldItem.AllowPasswordChange == "0"))
                            {
                                heldItem.HostKey = "0000";
                                RPCSuiteLog.WriteLogFile("Setting default key");
                            }

                            // The accepted length is 2 to 15 characters inclusive: "0000" (4)
                            // passes, while "7" (1) and a 16-character key fail.
                            if (heldItem.HostKey.Length <= 15 && heldItem.HostKey.Length >= 2)
                            {
                                break;
                            }

                            // A rejected key shows "Enter a valid key" on heldItem and passes an
                            // empty key and empty credentials for the machine to the host
                            // description store.
                            heldItem.ErrorHostKey = "Enter a valid key";
                            heldItem.ShowErrorHostKey = Visibility.Visible;
                            CommonUtilityFunctions.AddToHostDescriptionXML(heldItem.MachineName, "", "", "");
                            // isLastTry is already set when a prompt has been shown, so the invalid key
                            // came from the user and there is no second try.
                            if (isLastTry)
                            {
                                // The matching row shows the error only on this final exit.
                                if (groupListDataModel2 != null)
                                {
                                    groupListDataModel2.ErrorHostKey = "Enter a valid key";
                                    groupListDataModel2.ShowErrorHostKey = Visibility.Visible;
                                }
                                return;
                            }
                            // This is the first rejection without a prompt. The loop runs once
                            // more, and the reload there may now lead to the prompt.
                            isLastTry = true;
                        }
                        // Gives the row the connecting look. The same values are then repeated on
                        // the matching row.
                        heldItem.ArrowIcon = "/Resources/hostlist_closeicon.png";
                        heldItem.ShowArrowIcon = Visibility.Visible;
                        heldItem.CloseViewerButtonEnable = false;
                        heldItem.GridBgColour = "#F0F6FA";
                        heldItem.GridHeight = 32.0;
                        heldItem.ConnectMachineNameMargiin = new Thickness(30.0, -30.0, 0.0, 10.0);
                        heldItem.ErrorHostKey = string.Empty;
                        heldItem.MachineNameMargin = new Thickness(64.0, -20.0, 0.0, 0.0);
                        heldItem.ConnectionStatusColor = "#145f8e";
                        heldItem.ShowConnectionStatus = Visibility.Visible;
                        heldItem.ConnectionStatus = "Connecting...";
                        heldItem.ShowTextBox = Visibility.Collapsed;
                        heldItem.ShowConnectButton = Visibility.Collapsed;
                        heldItem.ShowFTButton = Visibility.Collapsed;
                        // MachineOS 6 hides the FT button with Hidden instead of Collapsed, so it
                        // keeps its layout space while invisible.
                        if(heldItem.MachineOS==6)
                        {
                            heldItem.ShowFTButton = Visibility.Hidden;
                        }
                        heldItem.ShowAnimation = Visibility.Visible;
                        if (groupListDataModel2 != null)
                        {
                            groupListDataModel2.ArrowIcon = "/Resources/hostlist_closeicon.png";
                            groupListDataModel2.ShowArrowIcon = Visibility.Visible;
                            groupListDataModel2.CloseViewerButtonEnable = false;
                            groupListDataModel2.GridBgColour = "#F0F6FA";
                            groupListDataModel2.GridHeight = 32.0;
                            groupListDataModel2.ConnectMachineNameMargiin = new Thickness(30.0, -30.0, 0.0, 10.0);
                            groupListDataModel2.ErrorHostKey = string.Empty;
                            groupListDataModel2.MachineNameMargin = new Thickness(64.0, -20.0, 0.0, 0.0);
                            groupListDataModel2.ConnectionStatusColor = "#145f8e";
                            groupListDataModel2.ShowConnectionStatus = Visibility.Visible;
                            groupListDataModel2.ConnectionStatus = "Connecting...";
                            groupListDataModel2.ShowTextBox = Visibility.Collapsed;
                            groupListDataModel2.ShowConnectButton = Visibility.Collapsed;
                            groupListDataModel2.ShowFTButton = Visibility.Collapsed;
                            if (groupListDataModel2.MachineOS == 6)
                            {
                                groupListDataModel2.ShowFTButton = Visibility.Hidden;
                            }
                            groupListDataModel2.ShowAnimation = Visibility.Visible;
                        }
                        string bestProxy = "";
                        string secondBestProxy = "";
                        // HostProxyAddress is a comma-separated list. For "a,b,c", HostBestProxy1
                        // to HostBestProxy3 are written and HostBestProxyCount is set to 3. Split
                        // always returns at least one element, so proxyAddresses[0] exists in the
                        // fallback.
                        string[] proxyAddresses = heldItem.HostProxyAddress.Split(',');
                        // Each entry is written untrimmed under the machine's section. If any
                        // write throws, the catch falls back to the keys HostBestProxy and
                        // HostSecondBestProxy, holding the trimmed first and second entries; the
                        // second stays empty when the list has one entry.
                        try
                        {
                            for (int i = 1; i <= proxyAddresses.Length; i++)
                            {
                                ini.Write("HostBestProxy" + i, proxyAddresses[i - 1], heldItem.MachineName);
                            }
                            ini.Write("HostBestProxyCount", proxyAddresses.Length.ToString(), heldItem.MachineName);
                        }
                        catch (Exception ex4)
                        {
                            RPCSuiteLog.WriteLogFile("Exception while writing best proxies in ini file, so we are going to old method. [" + ex4.ToString() + "]");
                            bestProxy= proxyAddresses[0].Trim();
                            if (proxyAddresses.Length > 1)
                            {
                                secondBestProxy = proxyAddresses[1].Trim(); 
                            }
                            ini.Write("HostBestProxy", bestProxy, heldItem.MachineName);
                            ini.Write("HostSecondBestProxy", secondBestProxy, heldItem.MachineName);
                        }
                        // Records the host OS number in the same machine section before
                        // connecting.
                        ini.Write("HostOS", heldItem.MachineOS.ToString(), heldItem.MachineName);
                        // ConnectToSelectedHost decides success. On true, FTOSCred Valid is reset
                        // to "0" under General Settings, and the connect button is disabled, then
                        // re-enabled after Thread.Sleep(1000), which blocks the calling thread for
                        // that second. The matching row is toggled without the pause.
                        if (ConnectToSelectedHost(heldItem))
                        {
                            ini.Write("FTOSCred Valid", "0", "General Settings");
                            heldItem.CloseViewerButtonEnable = true;
                            heldItem.ConnectButtonEnable = false;
                            Thread.Sleep(1000);
                            heldItem.ConnectButtonEnable = true;
                            if (groupListDataModel2 != null)
                            {
                                groupListDataModel2.CloseViewerButtonEnable = true;
                                groupListDataModel2.ConnectButtonEnable = false;
                                groupListDataModel2.ConnectButtonEnable = true;
                            }
                        }
                        else
                        {
                            // On failure both rows return to the idle look: white background,
                            // arrow hidden, status text empty and animation stopped.
                            heldItem.ShowAnimation = Visibility.Collapsed;
                            heldItem.CloseViewerButtonEnable = true;
                            heldItem.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                            heldItem.GridBgColour = "#FFFFFF";
                            heldItem.GridHeight = 32.0;
                            heldItem.ErrorHostKey = string.Empty;
                            heldItem.ConnectMachineNameMargiin = new Thickness(30.0, -30.0, 0.0, 10.0);
                            heldItem.ConnectionStatusColor = "#145f8e";
                            heldItem.ShowConnectionStatus = Visibility.Collapsed;
                            heldItem.ConnectionStatus = "";
                            heldItem.ShowTextBox = Visibility.Collapsed;
                            heldItem.ShowArrowIcon = Visibility.Collapsed;
                            if (groupListDataModel2 != null)
                            {
                                groupListDataModel2.ShowAnimation = Visibility.Collapsed;
                                groupListDataModel2.CloseViewerButtonEnable = true;
                                groupListDataModel2.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                groupListDataModel2.GridBgColour = "#FFFFFF";
                                groupListDataModel2.GridHeight = 32.0;
                                groupListDataModel2.ConnectMachineNameMargiin = new Thickness(30.0, -30.0, 0.0, 10.0);
                                groupListDataModel2.ErrorHostKey = string.Empty;
                                groupListDataModel2.ConnectionStatusColor = "#145f8e";
                                groupListDataModel2.ShowConnectionStatus = Visibility.Collapsed;
                                groupListDataModel2.ConnectionStatus = "";
                                groupListDataModel2.ShowTextBox = Visibility.Collapsed;
                                groupListDataModel2.ShowArrowIcon = Visibility.Collapsed;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only ex.Message is logged, without the stack trace, and the caller sees
                        // a normal return.
                        RPCSuiteLog.WriteLogFile("Exception: Connect Func: " + ex.Message);
                    }

                    return;
                }
            }

            // The same upgrade dialog as in ConnectButton_Click, shown when the account checks at
            // the top fail.
            if (!bPopupOpned)
            {
                UpgradeBox upgradeBox = new UpgradeBox(this);
                upgradeBox.Owner = this;
                upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;                
                Opacity = 0.3;
                upgradeBox.ShowDialog();
                upgradeBox.Opacity = 1.0;
                Opacity = 1.0;
            }
        }

        /// <summary>
        /// Applies a key result to the online row whose MachineName equals HostDesc. It runs on the
        /// UI thread through a synchronous Dispatcher.Invoke, so the caller waits for it. An empty
        /// Key puts the first matching row into key-entry state with "Enter Key" shown. A non-empty
        /// Key is set on that row and saved to the host description store with empty Windows
        /// credentials. Only OnlineList is searched.
        /// </summary>
        private void StoreNewKey(string HostDesc, string Key)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
            {
                if (string.IsNullOrEmpty(Key))
                {
                    bool isExist = false;
                    foreach (GroupListDataModel item in OnlineList)
                    {
                        if (HostDesc == item.MachineName)
                        {
                            item.ArrowIcon = "/Resources/uparrow.png";
                            item.ShowArrowIcon = Visibility.Collapsed;
                            item.GridBgColour = "#FEF4F4";
                            item.ShowConnectionStatus = Visibility.Collapsed;
                            item.ShowTextBox = Visibility.Visible;
                            item.ShowAnimation = Visibility.Collapsed;
                            item.ErrorHostKey = "Enter Key";
                            item.ShowErrorHostKey = Visibility.Visible;
                            isExist = true;
                            break;
                        }
                    }
                    // The combined list is rebuilt as online, then in-session, then offline rows
                    // on every empty-key call, even when no row matched. The view refreshes only
                    // after a match.
                    CompleteHostList.Clear();
                    CompleteHostList.AddRange(OnlineList);
                    CompleteHostList.AddRange(InsessionList);
                    CompleteHostList.AddRange(OfflineList);
                    if (isExist)
                    {
                        HostListView.Items.Refresh();
                    }
                }
                else
                {
                    bool isExist = false;
                    foreach (GroupListDataModel item in OnlineList)
                    {
                        if (HostDesc == item.MachineName)
                        {
                            item.GridBgColour = "#FFFFFF";
                            item.HostKey = Key;
                            isExist = true;
                            break;
                        }
                    }
                    if (isExist)
                    {
                        // Saved only when a row matched, so a key for a host not in OnlineList is
                        // neither stored nor shown.
                        CommonUtilityFunctions.AddToHostDescriptionXML(HostDesc, Key, "", "");
                        HostListView.Items.Refresh();
                    }
                }
            }));
        }

        /// <summary>
        /// Builds the lockout message for secs seconds. When HostDescription is given, it also
        /// records the unlock time under that host's ini section.
        /// </summary>
        public string BlockTime(int secs, string HostDescription = "")
        {
            int hours = 0;
            int mins = 0;
            int days = 0;
            string time = string.Empty;
            RPCSuiteLog.WriteLogFile("Coreviewer PipeData - BlcokTime in seconds [" + secs + "]");
            try
            {
                // With TimeSpan formatting, 3725 gives "01:02:05", so the text reads "Too many
                // failed attempts. Try in 01:02:05s". At a day or more the day count comes first,
                // so 90000 gives "1.01:00:00".
                time = "Too many failed attempts. Try in " + TimeSpan.FromSeconds(secs).ToString() + "s";
                RPCSuiteLog.WriteLogFile("Coreviewer PipeData - BlcokTime Formate Message [" + time + "]");
                if (!string.IsNullOrEmpty(HostDescription))
                {
                    var errorTime = Convert.ToDouble(secs.ToString());
                    DateTime now = DateTime.Now;
                    DateTime newTime = now.AddSeconds(errorTime);
                    // ConnectAllowTime holds now plus secs, formatted by DateTime.ToString in the
                    // current culture, then a "|" and the whole message. Parsing the time back
                    // needs the same culture.
                    ini.Write("ConnectAllowTime", newTime.ToString() + "|" + time.ToString(), HostDescription);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ BlockTime Parsing [" + ex.ToString() + "]");
                hours = secs % 60;
                secs = secs / 60;
                mins = secs % 60;
                days = secs / 60;
                time = "Too many failed attempts. Try in " + string.Format("{0:D2}:{1:D2}:{2:D2}", days, mins, hours) + "s";
                if (!string.IsNullOrEmpty(HostDescription))
                {
                    var errorTime = Convert.ToDouble(secs.ToString());
                    DateTime now = DateTime.Now;
                    DateTime newTime = now.AddSeconds(errorTime);
                    ini.Write("ConnectAllowTime", newTime.ToString() + "|" + secs.ToString(), HostDescription);
                }
            }
            return time;
        }

        /// <summary>
        /// Swaps StartConnectStack out for the session button, the progress ring and the cancel
        /// button, then stops ErrorTimer. BeginInvoke queues this work on the UI thread and returns
        /// at once.
        /// </summary>
        private void CollapeErrorMsg(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
            {
                SessionBtn.Visibility = Visibility.Visible;
                StartConnectStack.Visibility = Visibility.Collapsed;
                ProgessRing.Visibility = Visibility.Visible;
                CancelInstantSessionBtn.Visibility = Visibility.Visible;
                ErrorTimer.Stop();
            }));
        }
    }
}
