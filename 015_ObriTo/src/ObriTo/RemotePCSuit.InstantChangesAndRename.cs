/*
 * Part of the main window that refreshes the instant-access display, waits in the background on a
 * system-wide named event, and handles rename and personal-key changes for hosts picked from the
 * context menu. CallInstantChanges copies instant-access credentials from the settings INI into
 * the UI and then sets which banner grids show. OTAConfiguredFromwebReceiveEvent blocks on the
 * "Global\\RPCSuite" event and calls CallInstantChanges each time it is signalled. Rename and
 * personal-key actions check input, store results in INI files (and, for one product name, in
 * codec JSON settings), then pass work to another process: they write a message into an INI
 * section first and only then set a named global event. RenameHost uses SaveSelfHostName for this
 * computer and SendRenameBroadcast for both this and remote computers; all of them act on the
 * shared ContextMenuClickedItem.
 */
using System;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Timers;
using System.Security.Cryptography;
using System.Windows.Interop;
using System.Windows.Threading;
using System.IO.Compression;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.ServiceProcess;
using System.Security.Principal;
using WebSocketSharp;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using System.Drawing.Drawing2D;
using ObriTo.Common;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        #region CallInstantChanges
            /// <summary>
            /// Reloads the instant-access ID and key into the UI and marks the session ready to
            /// connect, then works out which sign-up and configure banners show and the list
            /// margins that follow from them.
            /// </summary>
            private void CallInstantChanges()
            {
                try
                {
                    // Dispatcher.Invoke runs the delegate synchronously on the UI thread, so this
                    // method can be called from the background event-waiting thread without
                    // touching controls from the wrong thread.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(() =>
                    {
                        m_instUsername = ini.Read("Username", "RegSettings Instant");
                        // The access password is stored encrypted in the INI and is decrypted here
                        // before it is shown in the host key box.
                        m_instHostkey = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings Instant"));
                        sessionIDBox.Text = m_instUsername;
                        sessionHostKeyBox.Text = m_instHostkey;
                        ShowCancelOrRefreshButton(InstantSesssionState.CloseSession);
                        RpcHostStatusColor = RTC;
                        StatusMessageText.Text = ObriTo.Properties.strings.String_ReadyToConnect;
                        StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                        // Read back from the box just filled, so generatedSessionID ends up equal
                        // to m_instUsername.
                        generatedSessionID = sessionIDBox.Text;

                    }));
                    RPCSuiteLog.WriteLogFile("RPCSuite : Instant Access : Enabled");
                }
                catch(ObjectDisposedException)
                {
                    // Only an ObjectDisposedException from the first block is caught here and
                    // logged; the banner update below still runs after it.
                    RPCSuiteLog.WriteLogFile("The Instant Access dialog was closed before the instant access ID was generated and a \"ObjectDisposedException\" was thrown .");
                }
                // Second UI pass: chooses banner visibility from login state, role, product name
                // and service state.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(() =>
                {
                    // Exact string match, so any value other than the lowercase "true" counts as
                    // not logged in and shows the sign-up banner.
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        SignUpNowGrid.Visibility = Visibility.Collapsed;
                        // For users and super admins the configure banner is hidden for any other
                        // product name, and also when the service type is 2 or 3 and
                        // ServiceStarted is 1; if neither holds, its current visibility is left as
                        // it was.
                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            if ("RemotePC" != App.ProductName)
                            {
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid25");
                            }
                            // Both settings are trimmed before comparing, so " 2 " and "2" are
                            // treated the same.
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && (ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
                            {
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid26");
                            }
                        }
                        else
                        {
                            // Roles other than user or super admin never see the configure banner.
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        SignUpNowGrid.Visibility = Visibility.Visible;
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }
                    // With both banners hidden, the visible list (plain or grouped) gets no bottom
                    // margin; if either banner shows, the grouped list keeps 34 units free at the
                    // bottom, and the plain list margin is not changed on that path.
                    if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                    {
                        if (ListGrid.Visibility == System.Windows.Visibility.Visible)
                        {
                            HostListView.Margin = new Thickness(0, 0, 0, 0);
                        }
                        else
                        {
                            GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                        }
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }
                }));
            }
        #endregion CallInstantChanges

        #region OTAConfiguredFromwebReceiveEvent
            /// <summary>
            /// Meant to run on its own thread: it blocks forever in WaitOne and re-runs
            /// CallInstantChanges on each signal.
            /// </summary>
            private void OTAConfiguredFromwebReceiveEvent()
            {
                // Counts failures to open or use the event. Each failure sleeps 1 s and increments
                // count; counts 1 to 4 retry, and the fifth failure ends the method, so there are
                // at most five attempts.
                int count = 0;
                while (true)
                {
                    try
                    {
                        // Opens or creates a manual-reset event in the Global namespace, shared
                        // across sessions; if this fails the outer catch handles the retry.
                        EventWaitHandle OTAConfiguredEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCSuite");
                        while (true)
                        {
                            try
                            {
                                RPCSuiteLog.WriteLogFile("EndSession: Waiting");
                                // Blocks until another process sets the event.
                                OTAConfiguredEvent.WaitOne();
                                RPCSuiteLog.WriteLogFile("EndSession Received");
                                // CallInstantChanges marshals its own work to the UI thread, so
                                // calling it from this thread is fine.
                                CallInstantChanges();
                                ShowCancelOrRefreshButton(InstantSesssionState.CloseSession);
                                // A manual-reset event stays signalled after Set; without this
                                // Reset, WaitOne would return at once and the loop would spin and
                                // refresh the UI over and over.
                                OTAConfiguredEvent.Reset();
                            }
                            catch (ThreadAbortException)
                            {
                                // On thread abort the handle is closed before leaving.
                                OTAConfiguredEvent.Close();
                                return;
                            }
                            catch (Exception ex)
                            {
                                // Any other error during one wait cycle is logged and the inner
                                // loop goes back to waiting on the same handle.
                                RPCSuiteLog.WriteLogFile("Exception at OTAConfiguredFromwebReceiveEvent: " + ex.Message);
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(1000);
                        count++;
                        if (count < 5)
                        {
                            continue;
                        }
                        break;
                    }
                }
            }
        #endregion OTAConfiguredFromwebReceiveEvent

        #region ContextMenuRename_Click
            /// <summary>
            /// Opens the rename dialog when the account may rename hosts, or else shows the upgrade
            /// box; does nothing when no item was right-clicked.
            /// </summary>
            private void ContextMenuRename_Click(object sender, RoutedEventArgs e)
            {
                if (ContextMenuClickedItem != null)
                {
                    {
                        string MachineDesc = ContextMenuClickedItem.MachineName;
                        string AccountStatus = string.Empty;
                        AccountStatus = ini.Read("AccountStatus", "General Settings");
                        string FreeTrial = string.Empty;
                        // The trial-days value is read from the section named after the logged-in
                        // user.
                        FreeTrial = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                        // Renaming is allowed when the status is not "S" (empty included) and the
                        // trial days are not "0". Example: status "" with trial "5" opens the
                        // dialog; status "S", or trial "0", falls through to the upgrade box.
                        if (AccountStatus != "S" || string.IsNullOrEmpty(AccountStatus))
                        {
                            if (FreeTrial != "0")
                            {
                                // Receives the clicked item and a snapshot list of the original
                                // grouped host data, or null when that collection is null.
                                var RenameWindow = new RenameHostWindow(ContextMenuClickedItem, OriginalObsColGrpHostListData?.ToList())
                                {
                                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                                };
                                if (this == null)
                                    RenameWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                else
                                {
                                    // A minimized owner has no useful position, so the dialog is
                                    // centred on screen but still owned; otherwise it is centred
                                    // on this window.
                                    if (this.WindowState == WindowState.Minimized)
                                    {
                                        RenameWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        RenameWindow.Owner = this;
                                        // The owner is dimmed to 30% opacity while the modal
                                        // dialog is open and restored after it closes.
                                        this.Opacity = .3;
                                    }
                                    else
                                    {
                                        RenameWindow.Owner = this;
                                        RenameWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                        this.Opacity = .3;
                                    }
                                }
                                // ShowDialog blocks until the rename window closes.
                                bool dialogResult = RenameWindow.ShowDialog().Value;
                                this.Opacity = 1;
                                // Setting Topmost on and then off brings this window to the front
                                // without leaving it always on top.
                                this.Topmost = true;
                                this.Topmost = false;
                                return;
                            }
                        }
                        // bPopupOpned stops a second upgrade box from opening while one is already
                        // up.
                        if (!bPopupOpned)
                        {
                            var messageBox = new UpgradeBox(this)
                            {
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            };
                            this.Opacity = 0.3;
                            messageBox.ShowDialog();
                            messageBox.Opacity = 1;
                            this.Opacity = 1;
                            return;
                        }
                    }
                }
            }

            //changing personal key
            private void ContextMenuPersonalKey_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    // Accounts with status "S" cannot change keys and get the upgrade box instead.
                    if (ini.Read("AccountStatus", "General Settings") != "S")
                    {
                        if (ContextMenuClickedItem == null)
                        {
                            // When no item was stored from the right-click, the data context of
                            // the clicked element is used. A non-matching context gives null and
                            // the error path below; a source that is not a FrameworkElement throws
                            // and lands in the outer catch.
                            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                        }

                        if (ContextMenuClickedItem != null)
                        {
                            bool isCanceled = false;
                            int pkOption = 0;

                            // pkOption is 0 by default, 1 when the host allows password change,
                            // and 2 for App.IsUser, which overrides 1. Example:
                            // AllowPasswordChange "1" and IsUser gives 2.
                            if (ContextMenuClickedItem.AllowPasswordChange == "1")
                                pkOption = 1;
                            if (App.IsUser)
                                pkOption = 2;

                            // Returns the new key, or "RMV" to remove the personal key; isCanceled
                            // is set through the ref argument.
                            string localPK = ChangePersonalKey(this, ContextMenuClickedItem.MachineName, pkOption, ref isCanceled);
                            if (isCanceled != true)
                            {
                                // SelfComputer visibility tells this machine's entry apart from
                                // remote ones; remote hosts get a message, while this machine
                                // updates its own settings.
                                if (ContextMenuClickedItem.SelfComputer != Visibility.Visible) //other computer
                                {
                                    string msg = string.Empty;
                                    bool rtn = false;

                                    // Removal sends an empty pkeyset; otherwise the trimmed key is
                                    // encrypted first. The host name always goes out
                                    // Base64-encoded.
                                    if (localPK == "RMV") //remove personal key
                                        msg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\",\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\",message_details:{\"type\":\"personalkey\",\"hostdesc\":\"" + Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref rtn) + "\",\"pkeyset\":\"\"}}";
                                    else
                                    {
                                        string encryptPK = string.Empty;
                                        EncryptPasswords(localPK.Trim(), ref encryptPK);
                                        msg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\",\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\",message_details:{\"type\":\"personalkey\",\"hostdesc\":\"" + Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref rtn) + "\",\"pkeyset\":\"" + encryptPK + "\"}}";
                                    }
                                    // The message is stored under the logged-in username in the
                                    // "Change Personal Key" section before the event is set, so it
                                    // is already there when the event is seen.
                                    ini.Write(ini.Read("Username", "DesktopIconClick"), msg, "Change Personal Key");

                                    // Opens or creates the global manual-reset event and sets it;
                                    // nothing here resets it.
                                    EventWaitHandle PChangeKeyRPC = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangePKey");
                                    PChangeKeyRPC.Set();
                                    RPCSuiteLog.WriteLogFile("Change Personal Key event set");
                                }
                                else
                                {
                                    // removeQ is written as IsDefaultkey: "1" when the key goes
                                    // back to the default, "0" for a custom key.
                                    string removeQ = "0";
                                    //restore pk process
                                    if (localPK == "RMV")
                                    {
                                        // Removal restores the default key, the first four
                                        // characters of UserTopic; a shorter UserTopic makes
                                        // Substring throw into the outer catch.
                                        localPK = (ContextMenuClickedItem.UserTopic).Substring(0, 4);
                                        removeQ = "1";
                                        if ("RemotePC" == App.ProductName)
                                        {
                                            CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                                        }
                                    }
                                    ini.Write("IsDefaultkey", removeQ, "RegSettings");
                                    string encryptedPass = string.Empty;
                                    bool rtu = false;
                                    // rtu reports whether the key needed Unicode handling during
                                    // Base64 conversion, and that is stored as isPKUnicode.
                                    string base64PwdLocalPK = Utilities.ConvertToBase64ForPK(localPK, ref rtu);
                                    if (rtu == true) { ini.Write("isPKUnicode", "1", "RegSettings"); } else { ini.Write("isPKUnicode", "0", "RegSettings"); };
                                    // The Base64 key is AES-encrypted and the same value is
                                    // written to both ini and ConfigIni so the two files agree.
                                    encryptedPass = RPCRegitryAPIs.AesHostKeyEncrypt(base64PwdLocalPK);

                                    ini.Write("Access Password", encryptedPass, "RegSettings");
                                    ConfigIni.Write("Access Password", encryptedPass, "RegSettings");
                                    if ("RemotePC" == App.ProductName)
                                    {
                                        string curHostEmail = ini.Read("Username", "RegSettings");
                                        // The default key is the first four characters of the
                                        // HostPT value for the current host email. Example: HostPT
                                        // "abcd1234" with localPK "abcd" counts as default, so the
                                        // codec personal key is cleared and disabled; any other
                                        // key is stored and enabled.
                                        string defaultCId = ini.Read("HostPT", curHostEmail).Substring(0, 4);
                                        if (localPK.Trim() == defaultCId.Trim())
                                        {
                                            //User set to defaut PK
                                            CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                                        }
                                        else
                                        {
                                            //User changed to PK
                                            CodecJson.Instance.UpdateJsonSettingPersonalKey(localPK);
                                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                                        }
                                    }
                                    // Signalled only after every settings write above, so the
                                    // other process reads the new key.
                                    EventWaitHandle eventPKeyChange = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                                    eventPKeyChange.Set();
                                    RPCSuiteLog.WriteLogFile("Change Self Personal Key event set");
                                }
                            }
                        }
                        else
                        {
                            // Reached when no item could be found from either the stored item or
                            // the click source.
                            RPCSuiteLog.WriteLogFile("Context was null");
                            CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_Tey, CommonUtilityFunctions.StyleClass.Alert, "");
                        }
                    }
                    else
                    {
                        // The cursor is reset to an arrow so it is not left as a busy cursor while
                        // the upgrade box is up.
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                        if (!bPopupOpned)
                        {
                            var messageBox = new UpgradeBox(this)
                            {
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            };
                            this.Opacity = 0.3;
                            messageBox.ShowDialog();
                            messageBox.Opacity = 1;
                            this.Opacity = 1;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged with its stack trace, and a generic alert is shown.
                    RPCSuiteLog.WriteLogFile("error: " + ex.ToString());
                    CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_Tey, CommonUtilityFunctions.StyleClass.Alert, "");
                }
            }

        #endregion ContextMenuRename_Click

        #region RenameHost
            /// <summary>
            /// Checks a new name for ContextMenuClickedItem, applies it (server update for this
            /// computer, a message for remote ones), sends the rename broadcast and updates names
            /// in the grouped lists. Each failed check shows its error in the item's rename row
            /// instead.
            /// </summary>
            private void RenameHost(string NewHostname)
            {
                try
                {
                    // Starts from the normal 32-unit rename row with no error; every failed check
                    // below sets 52 to make room for the error text.
                    ContextMenuClickedItem.RenameComputerGridHeight = 32;
                    ContextMenuClickedItem.RenameError = "";
                    Dictionary<string, int> KvData = new Dictionary<string, int>();

                    // Builds a lowercase lookup of known host names from App.OldHostListData,
                    // keeping only entries whose value is 1 or 2; for names that differ only by
                    // case, the first entry wins.
                    if (App.OldHostListData.Count > 0)
                    {
                        foreach (KeyValuePair<string, int> kvp in App.OldHostListData)
                        {
                            if (kvp.Value == 1)
                            {
                                if (!KvData.ContainsKey(kvp.Key.ToLower()))
                                {
                                    KvData.Add(kvp.Key.ToLower(), 1);
                                }
                            }
                            else if (kvp.Value == 2)
                            {
                                if (!KvData.ContainsKey(kvp.Key.ToLower()))
                                {
                                    KvData.Add(kvp.Key.ToLower(), 2);
                                }
                            }
                        }
                    }
                    string MachineDesc = string.Empty;
                    MachineDesc = NewHostname;
                    ServerCommunicator serverCommunicator = new ServerCommunicator(this);
                    int val = 0;
                    bool rtn = false;
                    // Matching the current name, trimmed and ignoring case, is reported as
                    // "already exists", so no request is made for a no-op rename.
                    if (MachineDesc.Trim().ToLower() == ContextMenuClickedItem.MachineName.Trim().ToLower())
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        ContextMenuClickedItem.RenameComputerGridHeight = 52;
                        ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                    }
                    else
                    {
                        // Names that are empty or only whitespace are rejected before any other
                        // check.
                        if (string.IsNullOrEmpty(MachineDesc.Trim()))
                        {
                            this.Cursor = System.Windows.Input.Cursors.Arrow;
                            ContextMenuClickedItem.RenameComputerGridHeight = 52;
                            ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerNameCannotBlank;
                        }
                        else
                        {
                            bool isEmoji = false;
                            // Emoji are rejected before the length checks, so such a name always
                            // gets the emoji message.
                            isEmoji = isEmojiCharacter(MachineDesc);
                            if (isEmoji == true)
                            {
                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                ContextMenuClickedItem.RenameComputerGridHeight = 52;
                                ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.Strings_ComputerNameEmojis;
                            }
                            else if ((MachineDesc.Trim().Length < 1) || (MachineDesc.Trim().Length > 50))
                            {
                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                ContextMenuClickedItem.RenameComputerGridHeight = 52;
                                ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerName1to50Char;
                            }
                            else if (((Utilities.ConvertToBase64(MachineDesc.Trim(), ref rtn)).Length < 1) || ((Utilities.ConvertToBase64(MachineDesc.Trim(), ref rtn)).Length > 50))
                            {
                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                ContextMenuClickedItem.RenameComputerGridHeight = 52;
                                ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.Strings_ComputerNameLong;
                            }
                            else if (KvData.TryGetValue(MachineDesc.ToLower(), out val) == true)
                            {
                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                ContextMenuClickedItem.RenameComputerGridHeight = 52;
                                ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                            }
                            else
                            {
                                string broadcastMsg = string.Empty;
                                if (ContextMenuClickedItem.SelfComputer == Visibility.Visible)
                                {
                                    int rowid = 0;
                                    // Renames this computer on the server and in local settings;
                                    // on failure rowid 2 means the name is taken, and any other
                                    // value gets a generic error.
                                    if (SaveSelfHostName(MachineDesc, ref rowid, ref broadcastMsg))
                                    {
                                        // On success the inline rename UI is collapsed and the row
                                        // goes back to its normal 32-unit height.
                                        OnlineGridExpanded = false;
                                        ContextMenuClickedItem.RenameGrid = System.Windows.Visibility.Collapsed;
                                        ContextMenuClickedItem.GridHeight = 32;
                                        ContextMenuClickedItem.RenameError = "";
                                        try
                                        {
                                            // Finds the groups whose number equals the item's
                                            // group_info and renames each child still carrying the
                                            // old name; a non-numeric group_info throws into the
                                            // catch below, which only logs.
                                            var SelfData = Ent_ObsColGrpHostListData.ToList().Where(x => x.Groupinfonumber == Convert.ToInt32(ContextMenuClickedItem.group_info)).ToList();
                                            var Selfmachinename = ContextMenuClickedItem.MachineName;
                                            if (SelfData != null)
                                            {
                                                foreach (var hl in SelfData.ToList())
                                                {
                                                    var shl = hl.Children.ToList().FirstOrDefault(x => x.MachineName == Selfmachinename);
                                                    if (shl != null)
                                                    {
                                                        shl.MachineName = NewHostname;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex1)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception @ RenameHost [" + ex1.ToString() + "]");
                                        }
                                    }
                                    else
                                    {
                                        // Both failure branches return before any broadcast is
                                        // sent.
                                        if (rowid == 2)
                                        {
                                            this.Cursor = System.Windows.Input.Cursors.Arrow;
                                            ContextMenuClickedItem.RenameComputerGridHeight = 52;
                                            ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                                            return;
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("Updating Host Info Failed");
                                            CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_UnableRenameTry, CommonUtilityFunctions.StyleClass.Alert, "");
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    // For a remote host no server call is made here; the remote
                                    // side is asked to apply the name through the broadcast
                                    // message.
                                    OnlineGridExpanded = false;
                                    ContextMenuClickedItem.RenameGrid = System.Windows.Visibility.Collapsed;
                                    ContextMenuClickedItem.GridHeight = 32;
                                    ContextMenuClickedItem.RenameError = "";
                                    int currHostVersion = 0;
                                    // The version has its dots removed and is parsed as an
                                    // integer, e.g. "7.6.2" becomes 762; a non-numeric version
                                    // throws into the outer catch after the rename UI has already
                                    // collapsed.
                                    currHostVersion = Convert.ToInt32(ContextMenuClickedItem.HostVersion.Replace(".", ""));
                                    IniFile RPCSettingsINI = new IniFile("RPCSettings.ini");
                                    string currUsername = RPCSettingsINI?.Read("Username", "DesktopIconClick");
                                    string currPageName = RPCSettingsINI?.Read(currUsername, "AT");
                                    // Both the old and the new name are Base64-encoded; viewer_pt
                                    // is read from the "AT" section under the current username in
                                    // RPCSettings.ini.
                                    broadcastMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\",\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\",message_details: {\"type\":\"updatename\",\"hostdesc\":\"" + Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref rtn) + "\",\"newname\":\"" + Utilities.ConvertToBase64(MachineDesc.Trim(), ref rtn) + "\",\"viewer_pt\":\"" + currPageName + "\"}}";
                                }
                                // This is signalled for both self and remote renames.
                                SendRenameBroadcast(broadcastMsg);
                                // After the broadcast, renames matching children in the same group
                                // filter, for both self and remote renames.
                                try
                                {
                                    var AllData = Ent_ObsColGrpHostListData.ToList().Where(x => x.Groupinfonumber == Convert.ToInt32(ContextMenuClickedItem.group_info)).ToList();
                                    var HData = ContextMenuClickedItem.MachineName;
                                    if (AllData != null)
                                    {
                                        foreach (var hl in AllData.ToList())
                                        {
                                            var shl = hl.Children.ToList().FirstOrDefault(x => x.MachineName == HData);
                                            if (shl != null)
                                            {
                                                shl.MachineName = NewHostname;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ RenameHost-1 [" + ex1.ToString() + "]");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any error not caught above is logged, and the user is told the rename could
                    // not be done.
                    RPCSuiteLog.WriteLogFile("error in rename: " + ex.ToString());
                    CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_UnableRenameTry, CommonUtilityFunctions.StyleClass.Alert, "");
                }
            }
            /// <summary>
            /// Renames this computer on the server and, when it takes the name, stores it and
            /// sets the service to restart with it; broadcastMsg is the host-details update for
            /// the service to send. rowid 2: the name is taken.
            /// </summary>
            internal bool SaveSelfHostName(string MachineDesc, ref int rowid, ref string broadcastMsg)
            {
                ServerCommunicator serverCommunicator = new ServerCommunicator(this);
                bool rtn = false;
                string currHostAT = string.Empty;
                // The host token is read from the section named after the logged-in user.
                currHostAT = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                string rserror = string.Empty;
                // The server update comes first; on failure nothing local is written and rowid
                // keeps the value the server call set.
                if (!serverCommunicator.UpdateHostInfoScript(true, currHostAT, MachineDesc.Trim(), ref rowid, ref rserror))
                {
                    return false;
                }
                // Unlike the remote-rename message, this one carries the trimmed name as plain
                // text, not Base64.
                broadcastMsg = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"host_name\":\"" + MachineDesc.Trim() + "\"}}";

                //if Service already Stopped bcz of Personal Key Change ,SErvice type would be 2
                if (ini.Read("ServiceType", "General Settings").Trim() == "3" && (ini.Read("ServiceStarted", "General Settings") == "1")) // the reason for having this is when you change host name two times the service need to be restarted on second attempt
                {
                    ini.Write("ServiceType", "1", "General Settings");
                }
                else if (ini.Read("ServiceType", "General Settings").Trim() == "2" && (ini.Read("ServiceStarted", "General Settings") == "1"))
                {
                    ini.Write("ServiceStarted", "0", "General Settings");
                    ini.Write("ServiceType", "0", "General Settings");
                    RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 15");
                }
                // Both description keys get the Base64 name in the main INI.
                ini.Write("ScriptHostDesc", Utilities.ConvertToBase64(MachineDesc.Trim(), ref rtn), "RegSettings");
                ini.Write("Host Description", Utilities.ConvertToBase64(MachineDesc.Trim(), ref rtn), "RegSettings");

                // HostDesc.ini keeps the same two keys as plain Unicode text, written with the
                // Unicode INI writer.
                var Diffrentunicode = new IniFileForUnicode("HostDesc.ini");
                Diffrentunicode.WriteUnicode("ScriptHostDesc", MachineDesc.Trim(), "RegSettings");
                Diffrentunicode.WriteUnicode("Host Description", MachineDesc.Trim(), "RegSettings");

                // Any state not handled by the type-1 path ends at type 2 with ServiceStarted 1;
                // for the matching product name, registration valid and configured-as-host are
                // also turned on in the codec settings.
                if (ini.Read("ServiceStarted", "General Settings") == "1")
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "1")
                    {
                        ini.Write("ServiceType", "3", "General Settings");
                    }
                    else
                    {
                        ini.Write("ServiceType", "2", "General Settings");
                        ini.Write("ServiceStarted", "1", "General Settings");
                        if ("RemotePC" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                            RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Rename Host Service Started");
                        }
                    }
                }
                else
                {
                    ini.Write("ServiceType", "2", "General Settings");
                    ini.Write("ServiceStarted", "1", "General Settings");
                    if ("RemotePC" == App.ProductName)
                    {
                        CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                        CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                        RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Rename Host");
                    }
                }
                // Reaching here means the server accepted the name and all local writes were done.
                return true;
            }

            /// <summary>
            /// Hands a rename message to the service: written to "Rename Broadcast" first, then
            /// the service is signalled.
            /// </summary>
            internal void SendRenameBroadcast(string broadcastMsg)
            {
                // The message is stored under the logged-in username in the "Rename Broadcast"
                // section of HostDesc.ini before the event is set, so it is there when the event
                // is seen.
                IniFileForUnicode HDInitForUnicode = new IniFileForUnicode("HostDesc.ini");
                HDInitForUnicode.WriteUnicode(ini.Read("Username", "DesktopIconClick"), broadcastMsg, "Rename Broadcast");

                // Opens or creates the global manual-reset event and sets it; it stays signalled,
                // since nothing here resets it.
                EventWaitHandle RenameHostEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRenameHost");
                RenameHostEvent.Set();
                RPCSuiteLog.WriteLogFile("Rename event set");
            }
        #endregion RenameHost
    }
}
