/*
 * Decides which context-menu entries to show for a clicked remote machine and applies that to the
 * WPF menu; it also runs the named-pipe link from the core viewer.
 * GetHostContextMenuItemVisibility builds a HostContextMenu model from the host's status, OS,
 * versions and group, using predicates that also read role flags on ObjUt and the signed-in
 * account's settings in the configuration file. CreateHostContextMenu then walks the menu and
 * shows or hides each tagged item from that model, so the model must be built first.
 * CreateCoreviewerPipe starts a pipe server per new name, plus a reader thread that drains a
 * shared message queue.
 */
using Newtonsoft.Json;
using System;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO.Pipes;
using System.Web;
using System.ServiceProcess;
using System.Web.UI;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Public Section
        /// <summary>
        /// When true, the Classic viewer entry is never switched on in the model, whatever the
        /// host's state.
        /// </summary>
        public bool IsDualConnectButton = false;
        /// <summary>
        /// Holds only the server made by the latest CreateCoreviewerPipe call that saw a new name;
        /// each new name replaces it.
        /// </summary>
        private Launch.CoreViewerPipeServer CoreViewerPipeServer;
        /// <summary>
        /// Pipe names that already have a server. Reads and writes go through a lock on this set.
        /// </summary>
        private readonly HashSet<string> coreViewerPipeNames = new HashSet<string>();

        #endregion Public Section

        #region Private Section

        /// <summary>
        /// Returns a model with a flag for each menu region. With a null item, only Move is set. If
        /// any predicate throws, the error is logged and the model comes back partly filled: flags
        /// set before the throw keep their values, and later ones stay as the new HostContextMenu
        /// left them.
        /// </summary>
        private HostContextMenu GetHostContextMenuItemVisibility(RemoteHostModel contextMenuClickedItem)
        {
            HostContextMenu contextMenuVisibilityModel = new HostContextMenu();
            try
            {
                if (contextMenuClickedItem != null)
                {
                    var isSelfComputer = contextMenuClickedItem.ShowSelfComputer == Visibility.Visible;
                    var machineStatus = contextMenuClickedItem.HostStatus;
                    var machineOS = contextMenuClickedItem.HostOS;
                    var machineName = contextMenuClickedItem.HostName;
                    var machineID = contextMenuClickedItem.MachineID;
                    // A group value of "-2" is replaced by the value GetOrginalGroupInfoFromRA
                    // returns. Every later group check then uses that value.
                    var groupInfo = contextMenuClickedItem.GroupInfo != "-2" ? contextMenuClickedItem.GroupInfo : GetOrginalGroupInfoFromRA(contextMenuClickedItem);
                    string username = GetUserPlanTye();
                    var hostVersion = contextMenuClickedItem.iHostVersion;
                    var hostOSVersion = contextMenuClickedItem.HostOSVersion;
                    var isSchedulerItem = contextMenuClickedItem.IsSchedulerItem;
                    // Stays 0 unless the host is Windows and its version string parses. A 0 value
                    // fails the ">= 61" tests in both reboot predicates.
                    int winHostOSVersion = 0;
                    if (machineOS == (int)HostOSType.Windows)
                    {
                        try
                        {
                            // The dots are removed, so "6.1" becomes 61 and "10.0" becomes 100. A
                            // null string throws inside the empty catch and leaves 0. A string too
                            // long for an int makes TryParse fail, which also leaves 0.
                            int.TryParse(contextMenuClickedItem.HostOSVersion.Replace(".", ""), out winHostOSVersion);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    contextMenuVisibilityModel.contextMenuRegion1.DisableNow = IsDisableNowVisibile(isSelfComputer, machineStatus);
                    // The Classic viewer needs all of these: single-button mode off, a host that
                    // isn't this computer, no display message, and a passing performance-host
                    // version check. Only the first visibility that IsConnectButtonVisible fills
                    // in decides the result.
                    if (!IsDualConnectButton && !isSelfComputer && string.IsNullOrEmpty(contextMenuClickedItem.DisplayMessage) && VersionCheckForPerformanceHost(contextMenuClickedItem))
                    {
                        Visibility quickActionsViewerButton = Visibility.Collapsed;
                        Visibility quickActionsViewerbtnvisible = Visibility.Collapsed;

                        IsConnectButtonVisible(contextMenuClickedItem, ref quickActionsViewerButton, ref quickActionsViewerbtnvisible);

                        if (quickActionsViewerButton == Visibility.Visible)
                        {
                            contextMenuVisibilityModel.contextMenuRegion1.ClassicViewer = true;
                        }
                    }
                    contextMenuVisibilityModel.contextMenuRegion1.CommandLineViewer = IsCommandLineViewerVisible(isSelfComputer, machineStatus, machineOS, hostVersion, hostOSVersion);
                    contextMenuVisibilityModel.contextMenuRegion2.SelfPersonalKey = IsPersonalKeyVisibile(isSelfComputer, machineStatus);
                    // Share and Manage Share never both show: Flag9 "1" picks Manage Share, and
                    // any other value picks Share.
                    if (IsShareComputerVisible(machineStatus, groupInfo))
                    {
                        if (contextMenuClickedItem.Flag9 == "1")
                        {
                            contextMenuVisibilityModel.contextMenuRegion2.ManageShare = true;
                        }
                        else
                        {
                            contextMenuVisibilityModel.contextMenuRegion2.ShareComputer = true;
                        }
                    }
                    contextMenuVisibilityModel.contextMenuRegion2.EnableBackup = IsEnableBackupVisible(contextMenuClickedItem);
                    contextMenuVisibilityModel.contextMenuRegion3.Rename = IsRenameVisibile(machineStatus, groupInfo, isSchedulerItem);

                    contextMenuVisibilityModel.contextMenuRegion3.Move = IsSupportsMoveComputer();

                    contextMenuVisibilityModel.contextMenuRegion3.Comments = IsCommentsVisible(groupInfo);

                    // The shortcut submenu gets its own nested model, with a create or delete
                    // choice for each shortcut kind.
                    contextMenuVisibilityModel.contextMenuRegion4.DesktopShortcutRegion = GetDesktopShortCutSubRegion(machineName, machineID, isSelfComputer, hostOSVersion, machineOS, hostVersion, isSchedulerItem);

                    contextMenuVisibilityModel.contextMenuRegion5.Restart = IsRebootVisibile(isSelfComputer, machineStatus, machineOS, hostVersion,
                        winHostOSVersion, hostOSVersion);
                    contextMenuVisibilityModel.contextMenuRegion5.RestartSafe = IsSafeRebootVisibile(isSelfComputer, machineStatus, machineOS, hostVersion,
                        winHostOSVersion);

                    contextMenuVisibilityModel.contextMenuRegion6.ClearCredentials = IsClearCredVisibile(isSelfComputer, machineName, machineID);

                    contextMenuVisibilityModel.contextMenuRegion7.Remove = IsRemoveVisibile(isSelfComputer, machineStatus, machineOS, groupInfo, isSchedulerItem);
                }
                else
                {

                    contextMenuVisibilityModel.contextMenuRegion3.Move = IsSupportsMoveComputer();
                }
            }
            catch (Exception ee)
            {
                Log.WriteLogFile("E @ GetHostContextMenuItemVisibility : " + ee.ToString());
            }
            return contextMenuVisibilityModel;
        }

        /// <summary>
        /// Items whose Tag isn't a ContextMenuMachineOperation, or whose operation has no entry in
        /// HostOperationVisibilityMap, are left as they are. Any exception stops the walk, so later
        /// items keep their earlier state.
        /// </summary>
        private void CreateHostContextMenu(ContextMenu hostContextMenu, HostContextMenu contextMenuItemObj, RemoteHostModel contextMenuClickedItem)
        {
            try
            {
                foreach (var obj in hostContextMenu.Items)
                {
                    if (obj is FrameworkElement item)
                    {
                        if (item.Tag is ContextMenuMachineOperation hostOperation)
                        {
                            if (HostOperationVisibilityMap.TryGetValue(hostOperation, out var visibilityFunc))
                            {
                                if (obj is MenuItem radItem)
                                {
                                    switch (hostOperation)
                                    {
                                        case ContextMenuMachineOperation.SetPersonalKey:
                                            // With no clicked item, the personal-key flag is
                                            // empty, so the header falls to the "set" wording, or
                                            // to the "change" wording for a plain user who isn't
                                            // new.
                                            string isSet = contextMenuClickedItem != null ? contextMenuClickedItem.Flag1 : string.Empty;
                                            // The header is set before visibility is applied. The
                                            // helper changes it only when the same map function
                                            // says the item is shown.
                                            UpdatePersonalKeyContextMenuHeader(radItem, contextMenuItemObj, isSet, visibilityFunc);
                                            break;
                                        case ContextMenuMachineOperation.DesktopShortcut:
                                            // Submenu entries are updated first. The parent's own
                                            // visibility is applied afterwards, on the line below.
                                            UpdateDesktopShortcutContextMenuSubItems(radItem, contextMenuItemObj);
                                            break;
                                    }
                                    UpdateContextMenuItemVisibilty(radItem, visibilityFunc(contextMenuItemObj));
                                }
                                else if (obj is Separator radSeperator)
                                {
                                    UpdateContextMenuSeparatorVisibilty(radSeperator, visibilityFunc(contextMenuItemObj));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                Log.WriteLogFile("E @ CreateHostContextMenu: " + ee.ToString());
            }
        }

        /// <summary>
        /// Does the same map lookup as the top-level walk, but one level down. Only direct children
        /// of the shortcut item are visited.
        /// </summary>
        private void UpdateDesktopShortcutContextMenuSubItems(MenuItem hostMenuItem, HostContextMenu contextMenuItemObj)
        {
            foreach (var obj in hostMenuItem.Items)
            {
                if (obj is FrameworkElement item)
                {
                    if (item.Tag is ContextMenuMachineOperation hostOperation)
                    {
                        if (HostOperationVisibilityMap.TryGetValue(hostOperation, out var visibilityFunc))
                        {
                            if (obj is MenuItem menuItem)
                            {
                                UpdateContextMenuItemVisibilty(menuItem, visibilityFunc(contextMenuItemObj));
                            }
                            else if (obj is Separator separator)
                            {
                                UpdateContextMenuSeparatorVisibilty(separator, visibilityFunc(contextMenuItemObj));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the item is hidden, its header is left untouched.
        /// </summary>
        private void UpdatePersonalKeyContextMenuHeader(MenuItem hostMenuItem, HostContextMenu contextMenuItemObj, string setPersonalKey, Func<HostContextMenu, bool> visibilityFunc)
        {
            if (visibilityFunc(contextMenuItemObj))
            {
                string setPersonalIndex = string.Empty;
                // If no role branch in GetPersonalKeyHeader matches, the header becomes an empty
                // string.
                GetPersonalKeyHeader(setPersonalKey, ref setPersonalIndex);
                hostMenuItem.Header = setPersonalIndex;
            }
        }

        /// <summary>
        /// Offered only for this computer while it isn't offline.
        /// </summary>
        private bool IsDisableNowVisibile(bool isSelfComputer, int machineStatus)
        {
            var isDisable = isSelfComputer && machineStatus != (int)HostStatusType.Offline;
            return isDisable;
        }

        /// <summary>
        /// Offered only for this computer while it isn't busy.
        /// </summary>
        private bool IsPersonalKeyVisibile(bool isSelfComputer, int machineStatus)
        {
            var isPersonalKeyMenu = isSelfComputer && !(machineStatus == (int)HostStatusType.Busy);
            return isPersonalKeyMenu;
        }

        /// <summary>
        /// Worked case: a super admin with flag "1" gets the Edit Key wording, and any other flag
        /// gets the Set Personal Key wording. The same applies to a user who IsNewUser reports as
        /// new. Other plain users always get the Change wording.
        /// </summary>
        private void GetPersonalKeyHeader(string personalKeySet, ref string itemHeader)
        {
            if (ObjUt.SuperAdmin || (ObjUt.User && IsNewUser()))
            {
                itemHeader = personalKeySet == "1" ? Properties.strings.String_EditKey : Properties.strings.String_SetPersonalKey;
            }
            else if (ObjUt.User)
            {
                itemHeader = Properties.strings.String_ChangePK;
            }
        }

        /// <summary>
        /// Needs the plain User role on a plan other than Free, a host that isn't busy, and a group
        /// other than "-3".
        /// </summary>
        private bool IsShareComputerVisible(int machineStatus, string groupInfo)
        {
            var isFreeUser = IsFreeUser();
            var IsShareComputer = ObjUt.User && !isFreeUser && machineStatus != (int)HostStatusType.Busy && !(groupInfo == "-3");
            return IsShareComputer;
        }

        /// <summary>
        /// Only the plain User role can count as free. The check reads the stored user name, then
        /// that user's plan_name, and matches "Free" in any letter case.
        /// </summary>
        public bool IsFreeUser()
        {
            if (ObjUt.User)
            {
                var username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string planMode = ConfigurationIniFile.GetInstance.Read("plan_name", username);
                if (string.Equals(planMode, "Free", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks run in order, and the first failing rule returns false. The product must be
        /// RemotePC; the host must not be in the share group, group "-3" or the scheduler; and the
        /// user must not be free. After that it needs a User or SuperAdmin role, HostOS and
        /// HostStatus each 1 or 2, Flag7 empty, "0" or "2", and a Backup_Plan_Activated setting of
        /// "false" in any letter case.
        /// </summary>
        private bool IsEnableBackupVisible(RemoteHostModel hostItem)
        {
            try
            {
                if (ProductInfo.ProductType != ProductTypeEnum.RemotePC)
                {
                    return false;
                }
                else if (hostItem.CurrentGroupName == Properties.strings.ShareComputer || hostItem.GroupInfo == "-3" || hostItem.IsSchedulerItem)
                {
                    return false;
                }
                else if (IsFreeUser())
                {
                    return false;
                }

                if (ObjUt.User || ObjUt.SuperAdmin)
                {
                    if (hostItem.HostOS == 1 || hostItem.HostOS == 2)
                    {
                        if (hostItem.HostStatus == 1 || hostItem.HostStatus == 2)
                        {
                            if (string.IsNullOrEmpty(hostItem.Flag7) || hostItem.Flag7 == "0" || hostItem.Flag7 == "2")
                            {
                                var username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                                string planMode = ConfigurationIniFile.GetInstance.Read("Backup_Plan_Activated", username);
                                if (planMode.ToLower() == "false")
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                Log.WriteLogFile("E @ IsEnableBackupVisible [" + ee.ToString() + "]");
            }
            return false;
        }

        /// <summary>
        /// Scheduler hosts never get Rename. Otherwise Rename needs a role other than SubUser, an
        /// online host, and a group other than "-3".
        /// </summary>
        private bool IsRenameVisibile(int machineStatus, string groupInfo, bool isSchedulerHost)
        {
            if (isSchedulerHost)
            {
                return false;
            }
            else
            {
                var Rename = !ObjUt.SubUser && machineStatus == (int)HostStatusType.Online && !(groupInfo == "-3");
                return Rename;
            }
        }


        /// <summary>
        /// Offered only for an online host that isn't this computer, and only when the account
        /// setting allows remote restart. The version gate depends on the OS. Linux needs a host
        /// version above 769. Windows needs above 7614 and a parsed OS version of at least 61. Mac
        /// needs at least 4102 and an OS string with none of the listed markers. For example, a Mac
        /// host at 4102 with "12.6" qualifies, but one with "12.6-wpi" does not.
        /// </summary>
        private bool IsRebootVisibile(bool isSelfComputer, int machineStatus, int machineOS, int hostVersion,
            int winHostOSVersion, string hostOSVersion)
        {
            if (!isSelfComputer && machineStatus == (int)HostStatusType.Online)
            {
                if ((machineOS == (int)HostOSType.Linux && hostVersion > 769) ||
                    (machineOS == (int)HostOSType.Windows && hostVersion > 7614 && winHostOSVersion >= 61) ||
                     (machineOS == (int)HostOSType.Mac && hostVersion >= 4102 && !hostOSVersion.Contains("cli") && !hostOSVersion.Contains("-wayland") && !hostOSVersion.Contains("-wpi") && !hostOSVersion.Contains("pi")))
                {
                    return IsReStartSupportforthisaccount();
                }
            }
                return false;
        }

        /// <summary>
        /// Offered only for Windows hosts, under the same Windows gate and account setting as a
        /// normal restart.
        /// </summary>
        private bool IsSafeRebootVisibile(bool IsSelfComputer, int MachineStatus, int MachineOS, int HostVersion,
            int HostOSVersion)
        {
            return !IsSelfComputer && MachineStatus == (int)HostStatusType.Online && MachineOS == (int)HostOSType.Windows &&
                   HostVersion > 7614 && HostOSVersion >= 61 && IsReStartSupportforthisaccount();
        }

        /// <summary>
        /// A missing or empty RemoteReboot setting counts as allowed. "1" allows it, and any other
        /// value, such as "0", forbids it.
        /// </summary>
        private bool IsReStartSupportforthisaccount()
        {
            var username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string planMode = ConfigurationIniFile.GetInstance.Read("RemoteReboot",username);
            if (((!String.IsNullOrEmpty(planMode))))
            {
                if (planMode == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// The plain User role never gets Move. A super admin needs at least two groups. A
        /// group-user sub-admin needs two or more groups whose TeamId isn't "-1", and the scheduler
        /// view must be hidden. For example, TeamIds "-1", "5", "7" count as 2. A null GroupsList
        /// makes each comparison false.
        /// </summary>
        public bool IsSupportsMoveComputer()
        {
            if (!ObjUt.User)
            {
                if (ObjUt.SuperAdmin)
                {
                    if (GroupsList?.Count >= 2)
                    {
                        return true;
                    }
                }
                else if (ObjUt.SubAdmin)
                {
                    if (ObjUt.GroupUser)
                    {
                        if (GroupsList?.Where(x => x.TeamId != @"-1").ToList().Count >= 2 && !IsSchedulerUIVisible)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (GroupsList?.Count >= 2)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool IsCommentsVisible(string groupInfo)
        {
            var commentsVisible = !(groupInfo == "-3");
            return commentsVisible;
        }

        /// <summary>
        /// Shown for any host but this computer when saved credentials turn up in one of three
        /// stores. The checks run in order and stop at the first match.
        /// </summary>
        private bool IsClearCredVisibile(bool isSelfComputer, string machineName, string machineID)
        {
            var formattedHostName = GetHostDescriptionXMLKey(machineName, machineID);

            if (!isSelfComputer)
            {
                if (IsCredentialsExistsInXML(formattedHostName) || IsCredentialsExistsInPerformanceJson(machineID) || IsCmdCredentialsExistsInXML(machineID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scheduler hosts and group "-3" never get Remove, and neither does this computer while it
        /// is busy. Everything else depends on the account check below.
        /// </summary>
        private bool IsRemoveVisibile(bool isSelfComputer, int machineStatus, int machineOS, string groupInfo, bool isSchedulerHost)
        {
            if (isSchedulerHost)
            {
                return false;
            }
            else
            {
                if (IsRemoveSupportforthisaccount())
                {
                    if (!(isSelfComputer && machineStatus == (int)HostStatusType.Busy))
                    {
                        if (!(groupInfo == "-3"))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Super admins and plain users may always remove. A sub-admin needs a delete_computer
        /// setting of "true" in any letter case. Every other role, and a sub-admin with no setting,
        /// gets false.
        /// </summary>
        private bool IsRemoveSupportforthisaccount()
        {
            if (ObjUt.SuperAdmin || ObjUt.User)
            {
                return true;
            }
            else if (ObjUt.SubAdmin)
            {
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string planMode = ConfigurationIniFile.GetInstance.Read("delete_computer", username);
                if (!String.IsNullOrEmpty(planMode))
                {
                    return planMode.ToLower() == "true";
                }
            }
            return false;
        }

        /// <summary>
        /// Returns all shortcut flags unset for this computer, scheduler hosts, the store-app UI,
        /// Windows 7, or a host name with special characters. Otherwise, each shortcut kind gets
        /// exactly one of Create or Delete, depending on whether its shortcut file already exists.
        /// </summary>
        private ContextMenuRegion4Sub GetDesktopShortCutSubRegion(string machineName, string machineID, bool isSelfMachine, string hostOSVersion, int machineOS, int hostVersion, bool isSchedulerHost)
        {
            ContextMenuRegion4Sub desktopShortCutItemsVisibilityModel = new ContextMenuRegion4Sub();

            if (!isSelfMachine && !isSchedulerHost && !IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI() && !CommonMethods.GetInstance.IsWindows7() && !UnicodeConversionUtility.GetInstance.IsWindowsSpecialChar(machineName))
            {
                // A host OS string containing "-cb" gets no remote-access shortcut entry. The
                // file-transfer entry is still judged on its own below.
                if (!hostOSVersion.Contains("-cb"))
                {
                    if (ShortcutFeatureMethods.GetInstance.ChecklnkFileExisted(machineID, "RA"))
                    {
                        desktopShortCutItemsVisibilityModel.contextMenuRegion4Sub1.DeleteRemoteAccessShortcut = true;
                    }
                    else
                    {
                        desktopShortCutItemsVisibilityModel.contextMenuRegion4Sub1.CreateRemoteAccessShortcut = true;
                    }
                }

                if (IsFTEnabledForHost(machineOS, hostOSVersion, hostVersion) == Visibility.Visible)
                {
                    if (ShortcutFeatureMethods.GetInstance.ChecklnkFileExisted(machineID, "FT"))
                    {
                        desktopShortCutItemsVisibilityModel.contextMenuRegion4Sub2.DeleteFileTransferShortcut = true;
                    }
                    else
                    {
                        desktopShortCutItemsVisibilityModel.contextMenuRegion4Sub2.CreateFileTransferShortcut = true;
                    }
                }
            }
            return desktopShortCutItemsVisibilityModel;
        }

        /// <summary>
        /// Unlike restart, a busy host also qualifies. The version floor is 7684 for Windows, 7733
        /// for Linux and 4195 for Mac, and Mac OS strings containing "cli" or "pi" are excluded.
        /// </summary>
        private bool IsCommandLineViewerVisible(bool isSelfMachine, int machineStatus, int machineOS, int hostVersion, string hostOSVersion)
        {
            if (!isSelfMachine && (machineStatus == (int)HostStatusType.Online || machineStatus == (int)HostStatusType.Busy))
            {
                if ((machineOS == (int)HostOSType.Windows && hostVersion >= 7684) ||
                    (machineOS == (int)HostOSType.Linux && hostVersion >= 7733) ||
                    (machineOS == (int)HostOSType.Mac && hostVersion >= 4195 && !hostOSVersion.Contains("cli") && !hostOSVersion.Contains("pi")))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hidden items are also disabled, so Visibility and IsEnabled always change together.
        /// </summary>
        private void UpdateContextMenuItemVisibilty(MenuItem radMenuItem, bool isRadMenuVisible)
        {
            radMenuItem.Visibility = isRadMenuVisible ? Visibility.Visible : Visibility.Collapsed;
            radMenuItem.IsEnabled = isRadMenuVisible;
        }

        private void UpdateContextMenuSeparatorVisibilty(Separator radMenuSeparator, bool isRadSeparatorVisible)
        {
            radMenuSeparator.Visibility = isRadSeparatorVisible ? Visibility.Visible : Visibility.Collapsed;
            radMenuSeparator.IsEnabled = isRadSeparatorVisible;
        }
        /// <summary>
        /// The pipeName argument is used only when WebLauncher.IsLinkProcess is true. Otherwise the
        /// name comes from the Pipe setting and the argument is ignored.
        /// </summary>
        public void CreateCoreviewerPipe(string pipeName = "")
        {
            try
            {
                var pipe = WebLauncher.IsLinkProcess ? pipeName : ConfigurationIniFile.GetInstance.Read("Pipe", "General Settings");
                bool isNewPipe;
                lock (coreViewerPipeNames)
                    isNewPipe = coreViewerPipeNames.Add(pipe);
                // One server for each name (each launcher connection has its own), built once:
                // if Start throws, later calls for the name log "already created".
                if (isNewPipe)
                {
                    // The server listens on "\\.\pipe\RPC" plus the chosen name, so a name of "42"
                    // gives "\\.\pipe\RPC42".
                    CoreViewerPipeServer = new Launch.CoreViewerPipeServer() { PipeName = @"\\.\pipe\RPC" + pipe };
                    CoreViewerPipeServer.Start();
                    Log.WriteLogFile("CreateCoreviewerPipe created [" + pipe + "]");
                    // Each new name asks for a reader thread, with the same slot in
                    // objListOfThreads passed by reference each time.
                    ThreadFunctions.CreateThread(ReadCoreViewerPipeMessages, ref objListOfThreads.ReadCoreViewerPipeMessagesThread);
                }
                else
                {
                    Log.WriteLogFile("CreateCoreviewerPipe already created");
                }
            }
            catch (Exception ee)
            {
                Log.WriteLogFile("E @ CreateCoreviewerPipe : " + ee.ToString());
            }
        }

        /// <summary>
        /// Loops for the thread's lifetime. Errors inside the loop are logged and the next pass
        /// begins, so the loop itself never exits.
        /// </summary>
        private void ReadCoreViewerPipeMessages()
        {
            Log.WriteLogFile("CoreViewer Pipe Message : ReadCoreViewerPipeMessages Started");
            while (true)
        {
            try
                {
                    try
                    {
                        // Blocks until a message is signalled. If the wait itself throws, the
                        // thread pauses 1.5 seconds and still goes on to dequeue.
                        Launch.CoreViewerPipeMessageQue.GetInstance.CoreviewerMsgSemaphore.WaitOne();
                    }
                    catch (Exception ee)
                    {
                        Log.WriteLogFile("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages WaitOne : " + ee.ToString());
                        Thread.Sleep(1500);
                    }

                // If the dequeue yields null, Split throws. The outer catch logs it and the loop
                // carries on.
                var message = Launch.CoreViewerPipeMessageQue.GetInstance.DequeMessage();
                Log.WriteLogFile("Pipe Message from CoreViewer : "+ message);
            // Fields are split on '|', so "A|B|C" gives ["A","B","C"]. Field 0 names the message
            // type.
            var messageArray = message.Split('|').ToList();
            // Enum.TryParse also accepts a numeric string, even one that matches no defined
            // member.
            if (!Enum.TryParse(messageArray.ElementAtOrDefault(0) ?? string.Empty, out CoreViewerPipeMsg protocolMsg))
            {
                Log.WriteLogFile("CoreViewer Pipe Message : Invalid protocol received: " + (messageArray.ElementAtOrDefault(0) ?? string.Empty));
                // A missing or unrecognised first field skips this message, and the thread
                // goes on to read later messages.
                continue;
            }
                    
                    // The whole field list, with field 0 still in it, goes to the handler together
                    // with the parsed type.
                    ProcessStatusMessageFromCoreViewer(protocolMsg, messageArray);
                }
                catch (Exception ee)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages : " + ee.ToString());
                }
            }
        }
        #endregion

    }
}
