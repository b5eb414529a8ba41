/*
 * Builds and shows the context menus for the host list, and carries out the host operations chosen
 * from them. A right-click starts at RemoteHostListTreeView_ContextMenuOpening and a more-button
 * click starts at GridHostMoreButton_Click. Both check network and account state, then call
 * ShowContextMenu, which picks a group menu or a host menu from the window resources and sets
 * which items are visible. An open host menu is recorded in ContextDict, so
 * ClosingContextMenuCheck and ClosingContextMenuCheckWithGroupInfo can later close it if its host
 * no longer matches. HostContextMenuOperationCommand takes a ContextMenuMachineOperation value and
 * sends it to dialog helpers, most of which check enterprise policy before showing a modal window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using ListView = System.Windows.Controls.ListView;
using System.Management;
using System.ServiceProcess;
using Newtonsoft.Json;
using WebSocketSharp;
using Microsoft.Win32;
using System.Windows.Media;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Host Context Menu

        /// <summary>
        /// 1. Getting Selected Host Data
        /// 2. passing SelectedHostItem to functions
        /// </summary>
        private void HostContextMenuOperationCommand(object actionType)
        {
            // Any failure in the dispatch, including a bad cast of actionType or a dialog that
            // throws, is logged here and never reaches the caller.
            try
            {
                // actionType arrives as object, so it must be a boxed ContextMenuMachineOperation;
                // any other type throws InvalidCastException, which the catch below logs.
                ContextMenuMachineOperation commandType = (ContextMenuMachineOperation)actionType;
                Log.WriteLogFile("%%%% User initiated " + commandType.ToString()+" Host Operation");
              
                // The first selected host is read once for every command. Only Move looks at the
                // whole selection, so the other operations act on this one item even when several
                // hosts are selected.
                RemoteHostModel selectetHostItem = GetFirstSelectedItem();

                switch (commandType)
                {
                    case ContextMenuMachineOperation.DisableNow:
                        // The enterprise policy gate runs before the confirmation dialog; when the
                        // setting stays locked the method returns without showing anything.
                        if (!EnterPrisePolicySettings.GetInstance.CheckForUnlockSetting("Disable from context menu"))
                        {
                            return;
                        }
                        // The dialog gets RPCMessageBoxOperation.DisableNow, and this method takes
                        // no further step after it, whatever the dialog returns.
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name), Properties.strings.String_AreYouSure, RPCMessageBoxOperation.DisableNow);
                        break;

                    case ContextMenuMachineOperation.ClassicViewer:
                        // The five extra arguments select the classic viewer mode of
                        // LaunchConnectionToHost: false, an empty string, false, true and false,
                        // in the order its parameters take them.
                        LaunchConnectionToHost(selectetHostItem, false, "", false, true, false);
                        break;
                     
                    case ContextMenuMachineOperation.CommandLineViewer:
                        LaunchCommandLineToHost(selectetHostItem, ResponseFromHostMessageTo.Default);
                        break;
                     
                    case ContextMenuMachineOperation.SetPersonalKey:
                        ShowSetPersonalKeyWindow(selectetHostItem);
                        break;
                     
                    case ContextMenuMachineOperation.ShareComputer:
                        ShowShareComputerWindow(selectetHostItem);
                        break;
                     
                    case ContextMenuMachineOperation.ManageShare:
                        ShowManageShareWindow(selectetHostItem);
                        break;
                     
                    case ContextMenuMachineOperation.EnableBackup:
                        EnableBackupFeatureForThisAccount(selectetHostItem);
                        break;
                     
                    case ContextMenuMachineOperation.Rename:
                        ShowRenameWindow(selectetHostItem);
                        break;
                     
                    case ContextMenuMachineOperation.Move:
                        // Move is the only command that works on the full selection, because
                        // several hosts can be moved to a group in one step.
                        List<RemoteHostModel> selectedHostItems = GetSelectedItems();
                        // The selection is cleared only when the move window reports a change. A
                        // cancelled move leaves the same hosts selected.
                        if (ShowMoveWindow(selectedHostItems))
                        {
                            DeselectAllHostItems();
                        }
                        break;
                     
                    case ContextMenuMachineOperation.Comments:
                        DisplayUserControl(UserControlTypes.Comments, null, true);
                        break;
                     
                    case ContextMenuMachineOperation.CreateRemoteAccessShortcut:
                    // The four shortcut operations share one handler. The operation value itself
                    // tells DesktopShortcutOperation whether to create or delete, and which kind
                    // of shortcut.
                    case ContextMenuMachineOperation.DeleteRemoteAccessShortcut:
                    case ContextMenuMachineOperation.CreateFileTransferShortcut:
                    case ContextMenuMachineOperation.DeleteFileTransferShortcut:
                        // The shortcut work runs on its own thread, so the context menu handler
                        // returns without waiting for it. The lambda captures commandType and
                        // selectetHostItem as they were when the thread was created.
                        Thread shortcutThread = new Thread(() =>
                        {
                            ShortcutFeatureMethods.GetInstance.DesktopShortcutOperation(commandType, selectetHostItem);
                        });
                        // The apartment state can only be set before Start; calling
                        // SetApartmentState after the thread starts throws.
                        shortcutThread.SetApartmentState(ApartmentState.STA);
                        shortcutThread.Start();
                        break;
                     
                    case ContextMenuMachineOperation.Restart:
                    // Restart and RestartSafe open the same window, and the command type is passed
                    // on so it can tell the two apart.
                    case ContextMenuMachineOperation.RestartSafe:
                        ShowRestartWindow(commandType, selectetHostItem);
                        break;
                     
                    case ContextMenuMachineOperation.ClearCredentials:
                        // Here the dialog result is used: true means the user confirmed removal of
                        // the credentials saved for this host name.
                        bool showConfirmationWindow = CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name), Properties.strings.Strings_DoYouWishToRemoveSavedCred + " " + selectetHostItem.HostName + "?", RPCMessageBoxOperation.ClearCredentialsOfHost);
                        if (showConfirmationWindow)
                        {
                            Log.WriteLogFile("%%%% User clicked on Clear Credentials Yes : "+ selectetHostItem.HostName);
                            // Credentials are cleared by MachineID; the host name goes along too
                            // and is also used in the log line and the notification.
                            ClearCredentialsOfHost(selectetHostItem.MachineID,selectetHostItem.HostName);
                            CommonMethods.GetInstance.DisplayNotification(Properties.strings.String_CredentialsRemovedFor + selectetHostItem.HostName + ".", true);
                        }
                        break;
                     
                    case ContextMenuMachineOperation.Remove:
                        ShowRemoveWindow(selectetHostItem);
                        break;
                     
                    default:
                        // Operations with no case above, such as values reached only from other
                        // menus, are logged and otherwise ignored.
                        Log.WriteLogFile("HostContextMenuOperationCommand [" + commandType.ToString() + "]");
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostContextMenuOperationCommand : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the personal key dialog in one of four modes, chosen from the account role and the
        /// host's Flag1. For example, a SuperAdmin with Flag1 "1" gets EditPersonalKey, and with
        /// any other Flag1 gets SetPersonalKey.
        /// </summary>
        public void ShowSetPersonalKeyWindow(RemoteHostModel setPersonalKeyItem)
        {
            try
            {
                // The policy unlock check comes first. A locked setting ends the method before any
                // role logic or window creation.
                if (!EnterPrisePolicySettings.GetInstance.CheckForUnlockSetting("Personal key change"))
                {
                    return;
                }
                // Default stays the mode when the account is neither SuperAdmin nor User, and the
                // dialog still opens with it.
                ContextMenuMachineOperation setPersonalKeyOperation = ContextMenuMachineOperation.Default;

                if (ObjUt.SuperAdmin)
                {
                    if (setPersonalKeyItem.Flag1 == "1")
                    {
                        setPersonalKeyOperation = ContextMenuMachineOperation.EditPersonalKey;
                    }
                    else
                    {
                        setPersonalKeyOperation = ContextMenuMachineOperation.SetPersonalKey;
                    }
                }
                else if (ObjUt.User)
                {
                    // A User gets the set mode only when IsNewUser() is true and Flag1 is not "1".
                    // For example, a new user with Flag1 "1" still gets EditUserPersonalKey.
                    if (IsNewUser() && setPersonalKeyItem.Flag1 != "1")
                    {
                        setPersonalKeyOperation = ContextMenuMachineOperation.UserSetpersonalKey;
                    }
                    else
                    {
                        setPersonalKeyOperation = ContextMenuMachineOperation.EditUserPersonalKey;
                    }
                }
               
                PopUpWindows.PersonalKey personalKeyUI = new PopUpWindows.PersonalKey(setPersonalKeyOperation, setPersonalKeyItem);
                var Parentwindow = GetCurrentParrentWindow();
                // Owner is set only when the parent window exists and is visible. Otherwise the
                // dialog has no owner and is centred on the screen.
                if (Parentwindow != null && Parentwindow.IsVisible == true)
                {
                    personalKeyUI.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    personalKeyUI.Owner = Parentwindow;
                }
                else
                {
                    personalKeyUI.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                personalKeyUI.Activate();
                personalKeyUI.ShowDialogExtention();

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowSetPersonalKeyWindow : " + ex.ToString());
            }
        }

        private void ShowShareComputerWindow(RemoteHostModel shareComputerItem)
        {
            try
            {
                // The share dialog gets the chosen host and is owned by the current parent window,
                // so it stays on top of it while it is modal.
                ShareComputer shareWindow = new ShareComputer(shareComputerItem); 
                shareWindow.Owner = GetCurrentParrentWindow();
                shareWindow.ShowDialogExtention();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowShareComputerWindow : " + ex.ToString());
            }
        }

        private void ShowManageShareWindow(RemoteHostModel manageShareItem)
        {
            try
            {
                // Same pattern as the share window: the host is passed to the dialog, which is
                // owned by the current parent window and shown modally.
                ManageShareComputer manageShareWindow = new ManageShareComputer(manageShareItem);
                manageShareWindow.Owner = GetCurrentParrentWindow();
                manageShareWindow.ShowDialogExtention();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowManageSharWindow : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the website backup page for a host, but only when the network is up, the account
        /// needs no upgrade, the host version is new enough and the saved backup flag for this
        /// account is "false".
        /// </summary>
        private void EnableBackupFeatureForThisAccount(RemoteHostModel enableBackupItem)
        {
            try
            {
                // ShowNetWorkErrorWindow returns false when there is no connection, and this
                // method then stops.
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                if (IsAccountNeedsToUpgrade(true))
                {
                   return;
                }
                int enableBackupHostVersion = enableBackupItem.iHostVersion;
                // Version gate by HostOS: for HostOS 1 the minimum is 7653, for HostOS 2 it is
                // 7635. For example, HostOS 1 with version 7600 returns here, while 7653
                // continues. Any other HostOS value is not gated.
                if ((enableBackupItem.HostOS == 1 && enableBackupHostVersion < 7653)
                    || (enableBackupItem.HostOS == 2 && enableBackupHostVersion < 7635))
                {
                    // The cursor is reset before this early return. It is the only early exit here
                    // that does so.
                    ClearCursor();
                    return;
                }
                // The account email is read from the Username value stored with DesktopIconClick.
                // It then serves as the lookup for the backup and ecom flags read below.
                string emailId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string backupPlanActivated = ConfigurationIniFile.GetInstance.Read("Backup_Plan_Activated", emailId);
                string ecomFlag = ConfigurationIniFile.GetInstance.Read("ecomflag", emailId);
                if (ObjUt.SuperAdmin || ObjUt.User)
                {
                    // The comparison ignores case, so "False" and "FALSE" also count as not
                    // activated. Any other value, such as "true", leaves the method without doing
                    // anything.
                    if (backupPlanActivated.ToLower() == "false")
                    {
                        // User accounts with ecomflag "S" get an information message instead of
                        // the website. SuperAdmins and other Users go on to the browser.
                        if (ObjUt.User && ecomFlag == "S")
                        {
                            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name), string.Format(Properties.strings.Strings_BackupNotEnabled, ProductInfo.Name), RPCMessageBoxOperation.Default);
                        }
                        else
                        {
                            // Builds a query string from five pairs, each name and value
                            // URL-encoded. HttpUtility.UrlEncode turns a space into '+', so a host
                            // named "Office PC" is sent as host_desc=Office+PC.
                            string backupQuery = HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(enableBackupItem.Flag6) + "&" + HttpUtility.UrlEncode("host_desc") + "=" + HttpUtility.UrlEncode(enableBackupItem.HostName) + "&" + HttpUtility.UrlEncode("mid") + "=" + HttpUtility.UrlEncode(enableBackupItem.MachineID) + "&" + HttpUtility.UrlEncode("ver") + "=" + HttpUtility.UrlEncode(enableBackupItem.Version) + "&" + HttpUtility.UrlEncode("email") + "=" + HttpUtility.UrlEncode(emailId);
                            // The query is added directly after the backup page URL returned by
                            // GetWebUrl. Process.Start on a URL hands it to the shell, which opens
                            // the default browser.
                            Process backupInBrowser = Process.Start(new ProcessStartInfo(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.BackupPage) + backupQuery));
                            // The using block releases the Process object right after the log
                            // line; the browser keeps running.
                            using (backupInBrowser)
                            {
                                Log.WriteLogFile("Opened Backup Url page in Website");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ EBA [" + ex.ToString() + ']');
            }
        }

        public  void ShowRenameWindow(RemoteHostModel renameComputerItem)
        {
            try
            {
                // Policy checks run before the dialog is created. A blocked host shows the policy
                // error from IsRenameBlockedWithPolicy and opens no window.
                if (IsRenameBlockedWithPolicy(renameComputerItem))
                {
                    return;
                }
                RenameHost renameComputer = new RenameHost(renameComputerItem);
                var Parentwindow = GetCurrentParrentWindow();
                // Same owner rule as the personal key dialog: the parent is the owner only while
                // it exists and is visible.
                if (Parentwindow != null && Parentwindow.IsVisible == true)
                {
                    renameComputer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    renameComputer.Owner = Parentwindow;
                }
                else
                {
                    renameComputer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                renameComputer.Activate();
                renameComputer.ShowDialogExtention();
                renameComputer = null;

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowRenameWindow : " + ex.ToString());
            }
        }

        /// <summary>
        /// Host is belongs to this Account Owner, checking Policy is on/off
        /// for Remote Hosts, it depends on how that host is assigned to this User
        /// </summary>
        /// <returns>True/false</returns>
        private bool IsRenameBlockedWithPolicy(RemoteHostModel renameComputerItem)
        {
            // A JSON error in Flag12 or any other exception is logged, and the method then returns
            // false, so the rename is allowed.
            try
            {
                // User accounts are never blocked by this method; only other roles go through the
                // policy checks below.
                if (ObjUt.User)
                {
                    return false;
                }
                // ShowSelfComputer 0 selects the local policy path, read from the ini file. Any
                // other value uses the per-host Flag12 JSON.
                if (renameComputerItem.ShowSelfComputer == 0)//self computer chekc policy from remote policy file
                {
                    string emailId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    // Either ini value equal to "1" blocks the rename, whatever the enterprise
                    // unlock setting says.
                    if (ConfigurationIniFile.GetInstance.Read("lock_remote_pc_name", emailId) == "1" || ConfigurationIniFile.GetInstance.Read("sync_with_os_hostname", emailId) == "1")
                    {
                        Log.WriteLogFile("Rename disable for this host machine [" + renameComputerItem.HostName.ToString() + ']');
                        EnterPrisePolicySettings.GetInstance.ShowPolicyErrorMessage();
                        return  true;
                    }
                    // When neither ini lock is set, the rename still needs the enterprise unlock
                    // setting. A refusal returns true.
                    if(!EnterPrisePolicySettings.GetInstance.CheckForUnlockSetting("Rename")) {
                        return true;
                    }
                }
                else
                {
                    // A host without Flag12 has no remote policy, so the rename is allowed.
                    if (string.IsNullOrEmpty(renameComputerItem.Flag12))
                    {
                        return false;
                    }
                    Flag12JsonClass flagResult = JsonConvert.DeserializeObject<Flag12JsonClass>(renameComputerItem.Flag12);
                    if (flagResult != null)
                    {
                        // The rename is blocked when either field ld or field sn of Flag12 is the
                        // string "3". For example, {"ld":"3"} blocks it, while {"ld":"1","sn":"2"}
                        // allows it.
                        if (flagResult.ld == "3" || flagResult.sn == "3")//host is remote PC checking.. flag12 with ld or sn value3
                        {
                            Log.WriteLogFile("Rename disable for this remote machine [" + renameComputerItem.HostName.ToString() + ']');
                            EnterPrisePolicySettings.GetInstance.ShowPolicyErrorMessage();
                            return true;
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ IsRenameBlockedWithPolicy : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Shows the move dialog for every selected host and returns its result. The result is
        /// false if the dialog throws.
        /// </summary>
        private bool ShowMoveWindow(List<RemoteHostModel> selectedHostItemsList)
        {
            bool isDataChanged = false;
            // IsContextMenuOperationOpen stays true for as long as the modal move dialog is up.
            // Because the catch does not rethrow, the reset below also runs after an exception.
            IsContextMenuOperationOpen = true;
            try
            {
                MoveHost moveHostWindow = new MoveHost(selectedHostItemsList);
                moveHostWindow.Owner = GetCurrentParrentWindow();
                // ShowDialogExtention returns the dialog outcome. The caller reads true as "hosts
                // were moved" and clears the selection.
                isDataChanged = moveHostWindow.ShowDialogExtention();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowMoveWindow : " + ex.ToString());
            }
            IsContextMenuOperationOpen = false;
            return isDataChanged;
        }

        private void ShowRestartWindow(ContextMenuMachineOperation commandType,RemoteHostModel restartComputerItem)
        {
            try
            {
                // HostOperations is built with the command type, so the same window serves both
                // Restart and RestartSafe.
                PopUpWindows.HostOperations hostOperation = new PopUpWindows.HostOperations(commandType, restartComputerItem);
                hostOperation.Owner = GetCurrentParrentWindow();
                hostOperation.ShowDialogExtention();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowRestartWindow : " + ex.ToString());
            }
        }

        private void ShowRemoveWindow(RemoteHostModel removeComputerItem)
        {
            try
            {
                // The policy unlock check applies only when ShowSelfComputer is 0. For other hosts
                // the remove dialog opens without it.
                if (removeComputerItem.ShowSelfComputer == 0)
                {
                    if(!EnterPrisePolicySettings.GetInstance.CheckForUnlockSetting("Remove from context menu"))
                    {
                        return;
                    }
                   
                }
               
                PopUpWindows.HostOperations removeHostWindow = new PopUpWindows.HostOperations(ContextMenuMachineOperation.Remove, removeComputerItem);
                removeHostWindow.Owner = GetCurrentParrentWindow();
                removeHostWindow.ShowDialogExtention();
                // IsDeleteFailed is read after the modal dialog closes, and an error box follows
                // only when the delete failed.
                if (removeHostWindow.IsDeleteFailed)
                {
                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name), Properties.strings.String_UnableToError, RPCMessageBoxOperation.RemoveHostFailed);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowRemoveWindow : " + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// For Mac OS bootcamp partition and File vault settings RotateRecoveryLockPassword = false
        /// Restart / Restart Password option(Password needs to set in Mac side) affects user experinece.
        /// RotateRecoveryLockPassword = false  forces the user to go for "Restart with Filevault password" option.
        /// </summary>
        private void ShowFileVaultErrorWindow(string fileVaultErrorResponse)
        {
            try
            {
                // A parse failure is caught and ignored, so objFileVaultErrorMac stays null and no
                // message is shown.
                FileVaultErrorMacClass objFileVaultErrorMac = null;
                try
                {
                    objFileVaultErrorMac = JsonConvert.DeserializeObject<FileVaultErrorMacClass>(fileVaultErrorResponse);
                }
                catch (Exception){}

				// Without a parsed response there is no host description for the title, so nothing
				// is shown.
				if (objFileVaultErrorMac != null)
                {
                    // The title joins the localized Restart string and the host description from
                    // the response, separated by " - ".
                    string alertMsg = GalviRio.Properties.strings.String_Restart + " - " + objFileVaultErrorMac.hostdesc;
                    string showMsgBody = "FileVault is turned on for this Mac. To restart the machine, use the 'Restart System With FileVault Password' option on the remote end.";
                    // The message box is sent to the UI thread through the dispatcher, so the
                    // method can be called from a background thread. If there is no Application or
                    // Dispatcher, the null-conditional operators skip the call.
                    Application.Current?.Dispatcher?.Invoke(new Action(()=>{
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(alertMsg, showMsgBody, RPCMessageBoxOperation.Filevault);
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowFileVaultErrorWindow : " + ex.ToString());
            }
        }

        /// <summary>
        /// Records the host menu that was just opened, keyed by machine ID and user topic, so the
        /// close checks can find it later.
        /// </summary>
        public void UpdateHostContextMenuToDictionary(string machineID, string userTopic, string groupInfo , string resource_SchedulerUid)
        {
            try
            {
                // The dictionary is cleared first, so after each call it holds only the most
                // recent menu.
                ContextDict.Clear();
                ContextMenuInfo contextKey = new ContextMenuInfo();
                contextKey.MacId = machineID;
                contextKey.UserTopic = userTopic;

                ContextMenuInfoItem contextValue = new ContextMenuInfoItem();
                // The value keeps a reference to the current ContextMenu, its group information,
                // the scheduler uid and its own key. Together these let
                // ClosingContextMenuCheckWithGroupInfo work from the value alone.
                contextValue.contextMenu = ContextMenu;
                contextValue.GroupInfo = groupInfo;
                contextValue.contextmenuinfo = contextKey;
                contextValue.Resource_scheduler_uid = resource_SchedulerUid;
                ContextDict.Add(contextKey, contextValue);

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Closes the recorded menu if it belongs to the given host. For User accounts the user
        /// topic must match too; for other roles only the machine ID is compared.
        /// </summary>
        public void ClosingContextMenuCheck(string machineID, string userTopic)
        {
            try
            {
                ContextMenuInfoItem result = null;
                // The loop runs over every entry, so the last match wins. Because
                // UpdateHostContextMenuToDictionary clears the dictionary before adding, that
                // method alone never leaves more than one entry.
                foreach (var pair in ContextDict)
                {
                    if (ObjUt.User)//with usertopic
                    {
                        if (pair.Key.MacId == machineID && pair.Key.UserTopic == userTopic)
                        {
                            result = pair.Value;
                        }
                    }
                    else
                    {
                        if (pair.Key.MacId == machineID)//Without user topic
                        {
                            result = pair.Value;
                        }
                    }

                }
                if (result != null)
                {
                    ContextMenu contextMenuTemp = null;
                    contextMenuTemp = result.contextMenu;
                    // Only a menu that is still open is closed; an entry whose menu is already
                    // closed needs no change.
                    if (contextMenuTemp != null && contextMenuTemp.IsOpen == true)
                    {
                        contextMenuTemp.IsOpen = false;
                    }
                }
            }
            catch (Exception ex) { Log.WriteLogFile("E @ ClosingContextMenuCheck [" + ex.ToString() + ']'); }
        }

        /// <summary>
        /// Closes the recorded menu when its host has left the group it was shown in. For example,
        /// if machine M was in group G when the menu opened and a refresh moves M to group H, G has
        /// no child M, so the menu is closed.
        /// </summary>
        private void ClosingContextMenuCheckWithGroupInfo()
        {
            try
            {
                ContextMenuInfoItem result = null;
                // No filter is applied; the loop just takes the last entry, which with the
                // single-entry rule of UpdateHostContextMenuToDictionary is the only one.
                foreach (var pair in ContextDict)
                {
                   
                        result = pair.Value;
                   
                }

                if (result != null && result.contextmenuinfo != null) {
                    string groupInfo = result.GroupInfo;
                    string resource_SchedulerUid = result.Resource_scheduler_uid;
                    string machineID = result.contextmenuinfo.MacId;
                    string userTopic = result.contextmenuinfo.UserTopic;
                    bool isItemExists = false;

                    // An empty scheduler uid means the host came from the normal group list.
                    // Otherwise it is looked up in the scheduler list by ResourceSchedulerUid.
                    if (string.IsNullOrEmpty(resource_SchedulerUid))
                    {
                        if (RemoteHostObsColData != null)
                        {
                            // Every group whose GroupInfo matches is searched, and one matching
                            // child in any of them is enough to keep the menu open.
                            RemoteHostObsColData.Where(x => x.GroupInfo == groupInfo).ToList().ForEach(y =>
                            {
                                if (ObjUt.User)//with usertopic
                                {
                                    // For User accounts the stored user topic is compared with the
                                    // child's UserName, since that is the value
                                    // UpdateHostContextMenuToDictionary recorded from the clicked
                                    // host.
                                    if (y.Children.Where(a => a.MachineID == machineID && a.UserName == userTopic).Count() > 0)
                                    {
                                        isItemExists = true;
                                    }
                                }
                                else
                                {
                                    if (y.Children.Where(a => a.MachineID == machineID).Count() > 0)//Without user topic
                                    {
                                        isItemExists = true;
                                    }
                                }
                            });
                        }

                    }
                    else
                    {
                        if (RemoteHostObsColDataScheduler != null)
                        {
                            RemoteHostObsColDataScheduler.Where(x => x.ResourceSchedulerUid == resource_SchedulerUid).ToList().ForEach(y =>
                            {
                                // Scheduler groups are matched on machine ID alone, whatever the
                                // account role.
                                if (y.Children.Where(a => a.MachineID == machineID).Count() > 0)
                                {
                                    isItemExists = true;
                                }
                            });
                        }
                    }
                    // isItemExists is false when no group matched, or when the matching list was
                    // null, and both cases close an open menu.
                    if (isItemExists == false)
                    {
                        ContextMenu contextMenuTemp = null;
                        contextMenuTemp = result.contextMenu;
                        if (contextMenuTemp != null && contextMenuTemp.IsOpen == true)
                        {
                            contextMenuTemp.IsOpen = false;
                        }
                    }
                }
            }
            catch (Exception ex) { Log.WriteLogFile("E @ ClosingContextMenuCheckWithGroupInfo [" + ex.ToString() + ']'); }
        }

        /// <summary>
        /// Moves the dragged hosts to the target group through MoveHost's post request. On success
        /// it shows a notification and expands the target group.
        /// </summary>
        private void MoveComputerDragAndDrop(string targetItemGroupName, List<string> moveHostMachineIDList)
        {
            try
            {
                // The wait cursor is set through the dispatcher because the drop handling may run
                // off the UI thread.
                Application.Current?.Dispatcher.Invoke(new Action(()=>{
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                }));
                string response = string.Empty;
                MoveHost moveHostObj = new MoveHost();
                // response is passed by ref to receive the server reply; only the bool result
                // decides what happens next.
                if (moveHostObj.MoveOperationPostRequest(targetItemGroupName, moveHostMachineIDList, ref response))
                {
                    // The target group is looked up by name in the main list so it can be named in
                    // the notification and expanded.
                    var groupToExpand = GetInstance.RemoteHostObsColData?.FirstOrDefault(x => x.GroupName == targetItemGroupName);
                    string notificationMessage = Properties.strings.String_ComputerMoved + ' ' + groupToExpand.GroupName;
                    CommonMethods.GetInstance.DisplayNotification(notificationMessage, true);

                    // IsGroupExpanded is changed on the UI thread, since the tree binds to it.
                    Application.Current?.Dispatcher.Invoke(new Action(()=>{
                        if(groupToExpand != null)
                        {
                            groupToExpand.IsGroupExpanded = true;
                        }
                    }));
                }
                // The cursor is reset whether the move succeeded or failed.
                ClearCursor();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MoveComputerDragnDrop : " + ex.ToString());
            }
        }

        #region Host Switching & processes

        /// <summary>
        /// Lets the tree view's context menu open only when the click lands on a TreeViewItem and
        /// ShowContextMenu builds a menu. Setting e.Handled to true cancels the default opening.
        /// </summary>
        private void RemoteHostListTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // The network and upgrade checks run before any hit test, and each can show its
                // own window and stop the menu.
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                if (IsAccountNeedsToUpgrade(true))
                {
                   return;
                }
                if (sender is TreeView)
                {
                    TreeView clickedItem = sender as TreeView;
                    if (clickedItem != null)
                    {
                        double cursorL = e.CursorLeft;
                        double cursorT = e.CursorTop;
                        // CursorLeft and CursorTop are relative to the tree view, so the point can
                        // go straight to InputHitTest on that control.
                        Point point = new Point(cursorL, cursorT);
                        // The hit element is often a text block or border inside the row, so the
                        // walk up the visual tree finds the row that contains it.
                        TreeViewItem selectedTreeViewItem = FindAncestor<TreeViewItem>(clickedItem.InputHitTest(point) as DependencyObject);
                        if(selectedTreeViewItem != null )
                        {
                            if (!ShowContextMenu(sender, null))
                            {
                                e.Handled = true;
                                CloseContextMenu();
                            }
                        }
                        else
                        {
                            // A right-click on empty tree space, with no row under the cursor,
                            // cancels the menu and clears the stored one.
                            e.Handled = true;
                            CloseContextMenu();
                        }
                       
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListTreeView_ContextMenuOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Walks up the visual tree until it reaches an element of type T. If current is already a
        /// T it is returned as is, and reaching the root returns null.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null && !(current is T))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }

        /// <summary>
        /// Handles the more button on a host row. It selects only that row, then shows the host
        /// menu with the button as the placement source.
        /// </summary>
        private void GridHostMoreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                if (IsAccountNeedsToUpgrade(true))
                {
                   return;
                }
                // The selection is narrowed to the clicked row first, so ShowContextMenu sees
                // exactly one item and builds that host's menu.
                SelectOnlySingleHostItem(sender);
                if (!ShowContextMenu(null, sender))
                {
                    e.Handled = true;
                    CloseContextMenu();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GridHostMoreButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Selected multiple hosts
        ///         --  choose Any One of hosts from selected hosts (hosts may belongs to same user or diff user)
        ///         --  now Apply proper hosttype based contextmenu to all selected hosts
        /// Single Host Selection
        ///         -- Apply normal hosttype based contextmenu 
        /// </summary>
        private bool ShowContextMenu(object senderRightClick, object senderMoreButton)
        {
            // Returns true only when a menu was built and opened. Both callers cancel the event
            // and clear the menu on false.
            try
            {
                // offSet is always 0 here and is passed on as the HorizontalOffset of the menu
                // that gets built.
                int offSet = 0;
                if (GetSelectedItemsCount() == 0)
                {
                    Log.WriteLogFile("Selected hosts count are Zero, so not showing contextmenu");
                    return false;
                }

                RemoteHostModel selectedHostItem = null;
                bool isContextMenuOpened = false;
                // With one selection the item drives the menu. With several, selectedHostItem
                // stays null and the host menu is built for the whole selection.
                if (GetSelectedItemsCount() == 1)
                {
                    selectedHostItem = GetFirstSelectedItem();
                }
                
                // A single group row gets the group menu; everything else, including a
                // multi-selection, gets the host menu.
                if (selectedHostItem != null && selectedHostItem.IsGroup)
                {
                    isContextMenuOpened = IsContextMenuOpenedForSelectedGroup(selectedHostItem, offSet);
                }
                else
                {
                    isContextMenuOpened = IsContextMenuOpenedForSelectedHostComputer(selectedHostItem, offSet);
                }
               
                if (isContextMenuOpened && ContextMenu != null)
                {
                    if (senderRightClick != null)
                    {
                        // For a right-click the tree view is the placement target.
                        ContextMenu.PlacementTarget = senderRightClick as TreeView;
                    }
                    if (senderMoreButton != null)
                    {
                        // For the more button the enclosing tree view is used when there is one,
                        // and otherwise the button itself.
                        TreeView ancestorType = FindAncestor<TreeView>(senderMoreButton as DependencyObject);
                        if (ancestorType != null)
                        {
                            ContextMenu.PlacementTarget = ancestorType;
                        }
                        else
                        {
                            ContextMenu.PlacementTarget = senderMoreButton as Button;
                        }
                    }
                  
                    // MousePoint places the menu at the mouse pointer, whatever control was set as
                    // the target.
                    ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                }
                return isContextMenuOpened;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowContextMenu : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Closes the stored menu and clears the reference, so ContextMenu stays null until another
        /// menu is built.
        /// </summary>
        private void CloseContextMenu()
        {
            try
            {
                if (ContextMenu != null)
                {
                    ContextMenu.IsOpen = false;
                    ContextMenu = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseContextMenu : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the group menu only for a row that has a group name and for a role that passes
        /// IsUserHasCreateGroupAccess; otherwise it returns false and nothing opens.
        /// </summary>
        private bool IsContextMenuOpenedForSelectedGroup(RemoteHostModel contextMenuClickedGroup, int offSet)
        {
            try
            {
                if (!string.IsNullOrEmpty(contextMenuClickedGroup?.CurrentGroupName) && IsUserHasCreateGroupAccess())
                {
                    GroupContextMenu contextMenuItemObj = GetGroupContextMenuItemVisibility(contextMenuClickedGroup.CurrentGroupName);
                    if (contextMenuItemObj != null)
                    {
                        // The shared menu instance comes from the window resources, and its items
                        // are shown or hidden again on each opening.
                        ContextMenu groupContextmenu = (ContextMenu)Resources["GroupContextMenuItem"];
                        CreateGroupContextMenu(groupContextmenu, contextMenuItemObj);
                        groupContextmenu.HorizontalOffset = (double)offSet;
                        ContextMenu = groupContextmenu;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowContextMenuForSelectedGroup : " + ex.ToString());
            }
            return false;
        }


        /// <summary>
        //Admin Group can create/edit/remove
        //Sub Admin Group can create/edit/remove
        //Sub Admin - GroupUser can't create/edit/remove
        //User - not applicable
        //default/recent activity - not applicable
        //New Group -  only for Admin/Group Coulmn not applicable
        /// </summary>
        private bool IsUserHasCreateGroupAccess()
        {
            // && binds tighter than ||, so this is SuperAdmin OR (SubAdmin AND NOT GroupUser). For
            // example, a SubAdmin who is a GroupUser gets false, while a SuperAdmin gets true
            // whatever the other flags are.
            return ObjUt.SuperAdmin || ObjUt.SubAdmin && !ObjUt.GroupUser;
        }

        /// <summary>
        /// Group Context Menu items assign here based on below condition
        /// Default group cannot be renamed/deleted, But create Group allowed for all take
        /// Same for Recenly Accessed group also
        /// </summary>
        private GroupContextMenu GetGroupContextMenuItemVisibility(string clickedGroupName)
        {
            GroupContextMenu contextMenuItemObj = default;
            try
            {
                // Rename and delete are hidden for the Recently Accessed and Default groups and
                // shown for every other name; create stays visible in all cases.
                bool isContextMenuOptionsVisible = clickedGroupName != Properties.strings.RECENTLY_ACCESSED && clickedGroupName != Properties.strings.DEFAULT;
                contextMenuItemObj = new GroupContextMenu();
                contextMenuItemObj.contextMenuRegion1.RenameGroup = isContextMenuOptionsVisible;
                contextMenuItemObj.contextMenuRegion1.DeleteGroup = isContextMenuOptionsVisible;
                contextMenuItemObj.contextMenuRegion2.CreateGroup = true;

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetGroupContextMenuItemVisibility : " + ex.ToString());
            }
            return contextMenuItemObj;
        }

        /// <summary>
        /// According to the GroupContextMenu Visiblity settings, Context Menu Group separator and Context menmu items get visibility
        /// </summary>
        private void CreateGroupContextMenu(ContextMenu groupContextmenu, GroupContextMenu contextMenuItemObj)
        {
            try
            {

                // Only items whose Tag is a ContextMenuGroupOperation with an entry in
                // GroupOperationVisibilityMap are changed; any other item keeps its current
                // visibility.
                foreach (var eachContextMenuItem in groupContextmenu.Items)
                {
                    if (eachContextMenuItem is FrameworkElement contextMenuItem)
                    {
                        if (contextMenuItem.Tag is ContextMenuGroupOperation operationType)
                        {
                            // The map returns a function that reads one flag from
                            // contextMenuItemObj, so one loop handles both menu items and
                            // separators.
                            if (GroupOperationVisibilityMap.TryGetValue(operationType, out var getVisibility))
                            {
                                if (eachContextMenuItem is MenuItem menuItem)
                                {
                                    UpdateContextMenuItemVisibilty(menuItem, getVisibility(contextMenuItemObj));

                                }
                                else if (eachContextMenuItem is Separator menuSeparator)
                                {
                                    UpdateContextMenuSeparatorVisibilty(menuSeparator, getVisibility(contextMenuItemObj));
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CreateHostContextMenu: " + ex.ToString());
            }
        }

        /// <summary>
        /// -Right Click Action => select multiple hosts and choose from any selected hosts
        /// -More click Action => single host selection, SelectAllItems will take care for single host selection click.
        /// </summary>
        private bool IsContextMenuOpenedForSelectedHostComputer(RemoteHostModel contextMenuClickedItem, int offSet)
        {
            try
            {
                // The using block disposes the visibility object when the block exits.
                // contextMenuRegion1 is disposed on its own just before the success return.
                using (HostContextMenu contextMenuItemObj = GetHostContextMenuItemVisibility(contextMenuClickedItem))
                {
                    if (contextMenuItemObj != null)
                    {
                        // The same host menu resource is reused on every opening;
                        // CreateHostContextMenu sets its items for the clicked host, or for the
                        // selection when the host is null.
                        ContextMenu hostContextmenu = (ContextMenu)Resources["HostContextMenuItem"];
                        CreateHostContextMenu(hostContextmenu, contextMenuItemObj, contextMenuClickedItem);
                        // IsContextMenuVisible false means no item is usable for this selection,
                        // so no menu is stored and the method returns false.
                        if (contextMenuItemObj.IsContextMenuVisible)
                        {
                            hostContextmenu.HorizontalOffset = (double)offSet;
                            ContextMenu = hostContextmenu;
                            // Only a single-host menu is recorded for the close checks; a
                            // multi-selection passes null and is not recorded.
                            if (contextMenuClickedItem != null)
                            {
                                UpdateHostContextMenuToDictionary(contextMenuClickedItem.MachineID, contextMenuClickedItem.UserName, contextMenuClickedItem.GroupInfo, contextMenuClickedItem.ResourceSchedulerUid);
                            }
                            contextMenuItemObj.contextMenuRegion1.Dispose();
                            return true;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowContextMenuForSelectedHostComputer : " + ex.ToString());
            }
            return false;
        }

        #endregion
    }
}
