/*
 * Decides, each time a host row's context menu is about to open, which of its entries appear and
 * how wide they are, and cancels the menu when none should show. OpenContextmenu first clears
 * selection and hover buttons across the host lists. It then checks two stored account settings
 * and shows an upgrade dialog instead of the menu when either blocks use. For allowed accounts it
 * branches on the host's MachineStatus, its OS code, its parsed host version and whether it is the
 * local computer, then applies role, plan and multi-selection overrides. Results are written as
 * the Show… visibility and …Width properties of the clicked GroupListDataModel, and marking the
 * ContextMenuEventArgs handled keeps WPF from opening the menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;




namespace ObriTo
{
    public partial class RemotePCSuit : INotifyPropertyChanged
    {
        /// <summary>
        /// The clicked item may be null or lack a machine name, and both cases end with the event
        /// marked handled. Flags that a given path does not set keep whatever value an earlier
        /// opening left on the item. For example, the status-1 path never touches assign-group.
        /// </summary>
        private void OpenContextmenu(GroupListDataModel ContextMenuClickedItem, ContextMenuEventArgs e)
        {
            string Update = String.Empty;
            // Resets every child of every group: it deselects the child, closes any open rename
            // box and hides its hover buttons, so only the clicked item ends up highlighted.
            // ToList copies each collection before ForEach runs over it.
            Ent_ObsColGrpHostListData.ToList().ForEach(x => { x.Children.ToList().ForEach(y => { y.IsItemSelected = false; y.RenameGrid = Visibility.Collapsed; y.ShowConnectButton = Visibility.Collapsed; y.ShowFTButton = Visibility.Collapsed; y.ContextMenuArrowButton = Visibility.Collapsed; y.ShowKeyButton = Visibility.Collapsed; }); });
            // Only the exact value "S" blocks the menu here; an empty status passes the test below
            // and continues.
            Update = ini.Read("AccountStatus", "General Settings");
            string dayLeft = string.Empty;
            // The inner Read supplies the section name, so FreeTrailDays is looked up under the
            // section named by the stored Username, which keeps the count per username.
            dayLeft = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // Proceeds for any status other than "S", an empty one included; "S" goes to the
            // upgrade dialog at the end of the method.
            if (Update != "S" || string.IsNullOrEmpty(Update))
            {
                // Only the exact string "0" counts as no days left; an empty or any other value
                // lets the menu through.
                if (dayLeft != "0")
                {
                    // An item without a machine name gets no menu: it falls to the else branch
                    // that marks the event handled.
                    if (ContextMenuClickedItem != null && String.IsNullOrEmpty(ContextMenuClickedItem.MachineName) == false)
                    {
                        IsListItemClicked = true;
                        ContextMenuClickedItem.IsItemSelected = true;
                        // Records the clicked item as lastHeldItem when it differs from the one
                        // already held, and hides that item's connect and file-transfer buttons.
                        if (!(lastHeldItem == ContextMenuClickedItem))//set last lastHeldItem to selected
                        {
                            lastHeldItem = ContextMenuClickedItem;
                            lastHeldItem.IsItemSelected = true;
                            lastHeldItem.ShowConnectButton = Visibility.Collapsed;
                            lastHeldItem.ShowFTButton = Visibility.Collapsed;
                            if (lastHeldItem.IsOnline)
                            {
                                lastHeldItem.IsItemSelected = true;
                            }
                        }
                        // The same hover buttons are cleared on every host in CompleteHostList as
                        // well, so no row keeps them while the menu is shown.
                        foreach (GroupListDataModel ent in CompleteHostList)
                        {
                            ent.ShowConnectButton = Visibility.Collapsed;
                            ent.ShowFTButton = Visibility.Collapsed;
                            ent.ContextMenuArrowButton = Visibility.Collapsed;
                            ent.ShowKeyButton = Visibility.Collapsed;
                        }

                        // OS code 1 is the only one whose HostOSDetail is read. Its dots are
                        // dropped and the rest is parsed, so "6.1" gives 61 and "10.0" gives 100.
                        // Every other code leaves hostWinvertion at 0, which always fails the ">=
                        // 61" test on the 200-width remote branch.
                        int machineOS = Convert.ToInt32(ContextMenuClickedItem.MachineOS);
                        int hostWinvertion = 0;
                        if (machineOS == 1)
                        {
                            // Unlike the host version below, this parse has no fallback: a detail
                            // holding anything but digits and dots makes Convert.ToInt32 throw a
                            // FormatException.
                            hostWinvertion = Convert.ToInt32(ContextMenuClickedItem.HostOSDetail.Replace(".", ""));
                        }

                        // Both reboot entries start collapsed, and later branches turn them on
                        // only where the status, OS code, version and RemoteReboot setting allow.
                        ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                        // Dots are removed the same way: for example "7.6.15" becomes 7615.
                        // TryParse leaves hostver at 0 on failure, so an unparsable version fails
                        // every "hostver >" test below. Any version of 7.7 or above, whatever its
                        // digit count, is set to the largest value and passes every such test.
                        string fhostver = ContextMenuClickedItem.HostVersion.Replace(".", "");
                        int hostver = 0;
                        Int32.TryParse(fhostver, out hostver);
                        // Version.TryParse needs at least two parts, so "7" fails it and keeps the
                        // digit value 7, while "7.7" and "8.0.1" both lift hostver to
                        // int.MaxValue. A digit string too long for an int, such as one from
                        // "7.6.1234567890", leaves 0 from Int32.TryParse and is not lifted,
                        // because 7.6 is below 7.7.
                        Version ParsedHostVersion;
                        if (Version.TryParse(ContextMenuClickedItem.HostVersion, out ParsedHostVersion) && ParsedHostVersion >= new Version(7, 7))
                        {
                            hostver = int.MaxValue;
                        }
                        if (ContextMenuClickedItem == null)
                        {
                            e.Handled = true;
                        }

                        // For status 2, only enterprise-plan super or sub admins can get an entry,
                        // the assign-group one at width 100, and only when CanMoveComputers is
                        // set. The return leaves the method at once, so the OS-6, multi-select,
                        // CanMoveComputers and all-collapsed checks further down never run for
                        // this status.
                        if (ContextMenuClickedItem.MachineStatus == 2)
                        {
                            // Outside the enterprise plan nothing is set in this branch, and the
                            // method returns with only the two reboot entries reset.
                            if (this.GetUserPlanTye() == "enterprise")
                            {
                                if (App.IsSuperAdmin || App.IsSubAdmin)
                                {
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 100;
                                    if (this.CanMoveComputers)
                                        ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                                    else
                                    {
                                        // Without move rights no entry is left in the status-2
                                        // menu, so the event is marked handled here.
                                        ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                                        e.Handled = true;
                                    }
                                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                    ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                                    ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Collapsed;
                                    ContextMenuClickedItem.ShowContextMenuLineSeparator = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                                }
                            }
                            return;
                        }
                        else if (ContextMenuClickedItem.MachineStatus == 0)
                        {
                            ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                            ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                            ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                            ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                            ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                            ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;
                            ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;

                            // Enterprise super and sub admins may assign this host to a group; on
                            // other plans the collapsed value set just above stands.
                            if (this.GetUserPlanTye() == "enterprise")
                            {
                                if (App.IsSuperAdmin || App.IsSubAdmin)
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                                else
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                            }

                            // Remove shows for every role except sub-admin, and the next check
                            // also hides it, along with the separator, for sub-users.
                            if (!App.IsSubAdmin)
                                ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Visible;
                            else
                                ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;

                            if (App.IsSubUser || App.IsSubAdmin)
                            {
                                ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuLineSeparator = System.Windows.Visibility.Collapsed;
                            }

                            string RemoteStatus = string.Empty;
                            // RemoteReboot is read per user, from the section named by the stored
                            // Username.
                            RemoteStatus = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                            // This branch only runs for status 0, so the inner status test always
                            // takes its else side and both reboot entries stay collapsed whatever
                            // RemoteReboot holds.
                            if (String.IsNullOrEmpty(RemoteStatus) || RemoteStatus == "1")
                            {
                                if (ContextMenuClickedItem.MachineStatus != 0)
                                {
                                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Visible;
                                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                            }
                        }
                        else
                        {

                            // Covers status 1 and any status other than 0 and 2. exitFromFunction
                            // records that the clicked host is not this computer, and
                            // exitFromFunctionSubAdmin records that the user is a sub-admin. The
                            // menu is cancelled here only when both hold and rename is hidden.
                            bool exitFromFunctionSubAdmin = false;
                            bool exitFromFunction = false;

                            // Status 1 resets the reboot entries again, then resolves MACID, the
                            // local ID compared with the host's MachineID, to tell whether the
                            // clicked host is this computer.
                            if (ContextMenuClickedItem.MachineStatus == 1)
                            {
                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                // The ID is cached in General Settings. When the stored value is
                                // blank, GetMACAddress supplies one, and it is written back only
                                // if it is non-empty, so an empty result is looked up again on the
                                // next opening.
                                if (String.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                                {
                                    MACID = GetMACAddress(MACID);
                                    if (!String.IsNullOrEmpty(MACID))
                                    {
                                        ini.Write("ID", MACID, "General Settings");
                                    }
                                }
                                else
                                {
                                    MACID = ini.Read("ID", "General Settings").Trim();
                                }
                                // For OS code 2 the safe-reboot entry stays hidden, and no branch
                                // below turns it on for that code.
                                if (machineOS == 2)
                                {
                                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                }
                                // The local-machine test needs both the ID match and this exact
                                // status text, typographic apostrophe included; text with a plain
                                // apostrophe would not match.
                                if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                                {
                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                    ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;
                                    // With AllowPasswordChange set to "1" the header offers
                                    // edit/remove, except on the listed plans, compared in lower
                                    // case, which get the change wording. The plan is read from
                                    // plan_desc under the section named by the stored Username.
                                    if (ContextMenuClickedItem.AllowPasswordChange == "1")
                                    {
                                        ContextMenuClickedItem.ContextMenuHeader = "    Edit/Remove Personal key";

                                        var user = ini.Read("Username", "DesktopIconClick");
                                        var plan = ini.Read("plan_desc", user);
                                        if (plan.ToLower() == "free" || plan.ToLower() == "team" || plan.ToLower() == "consumer/soho" || plan.ToLower() == "consumer" || plan.ToLower() == "soho")
                                        {
                                            ContextMenuClickedItem.ContextMenuHeader = "    Change Personal key";
                                        }
                                    }
                                    else
                                    {
                                        // When AllowPasswordChange holds anything else, App.IsUser
                                        // picks the change wording over set. The leading spaces
                                        // are part of the header text.
                                        if (!App.IsUser)
                                        {
                                            ContextMenuClickedItem.ContextMenuHeader = "    Set Personal key";
                                        }
                                        else
                                        {
                                            ContextMenuClickedItem.ContextMenuHeader = "    Change Personal key";
                                        }
                                    }
                                    // On the local computer the personal-key entry shows and both
                                    // reboot entries are hidden.
                                    ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Visible;
                                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                    // MachineStatus is 1 throughout this branch, so this test
                                    // never holds here.
                                    if (ContextMenuClickedItem.MachineStatus == 2)
                                    {
                                        ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Collapsed;
                                    }
                                }
                                else
                                {
                                    // For a remote host with OS code 2, most widths are 150 and
                                    // only plain reboot can appear, once hostver is above 769. So
                                    // "7.6.10" (7610) and "7.7" (int.MaxValue) qualify, while
                                    // "7.6.9" gives exactly 769 and "7.5" gives 75, and both fail.
                                    // The safe-reboot width is not set on this path.
                                    if (machineOS == 2)
                                    {
                                        ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                        ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                        ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                        ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;
                                        if (hostver > 769)
                                        {
                                            ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                            string RemoteStatus = string.Empty;
                                            RemoteStatus = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                            if (String.IsNullOrEmpty(RemoteStatus) || RemoteStatus == "1")
                                            {
                                                // Status is 1 here, so plain reboot always shows
                                                // when RemoteReboot is empty or "1".
                                                if (ContextMenuClickedItem.MachineStatus != 0)
                                                {
                                                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Visible;
                                                }
                                                else
                                                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                            }
                                            else
                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                        }
                                    }
                                    else if (hostver > 7614 && hostWinvertion >= 61)
                                    {
                                        ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                        ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                        ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                        ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                        string RemoteStatus = string.Empty;
                                        RemoteStatus = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                        // An empty or "1" RemoteReboot value enables both entries;
                                        // any other value hides them.
                                        if (String.IsNullOrEmpty(RemoteStatus) || RemoteStatus == "1")
                                        {
                                            if (ContextMenuClickedItem.MachineStatus != 0)
                                            {
                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Visible;
                                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {
                                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                        }
                                    }
                                    else
                                    {
                                        // The remaining remote hosts use width 150. Both reboots
                                        // show when the setting allows, unless MachineOS is 6, in
                                        // which case they stay collapsed from the reset above.
                                        ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                        ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                        ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                        ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;
                                        string RemoteStatus = string.Empty;
                                        RemoteStatus = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                        if (String.IsNullOrEmpty(RemoteStatus) || RemoteStatus == "1")
                                        {
                                            if (ContextMenuClickedItem.MachineStatus != 0)
                                            {
                                                if (ContextMenuClickedItem.MachineOS != 6)
                                                {
                                                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Visible;
                                                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Visible;
                                                }
                                            }
                                            else
                                            {
                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {
                                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                        }
                                    }
                                    // A remote host never gets the personal-key entry, and
                                    // exitFromFunction marks it as remote for the cancel test
                                    // further down.
                                    ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Collapsed;
                                    exitFromFunction = true;
                                }
                            }
                            else
                            {
                                // Statuses other than 0, 1 and 2 resolve MACID in the same cached
                                // way as status 1.
                                if (String.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                                {
                                    MACID = GetMACAddress(MACID);
                                    if (!String.IsNullOrEmpty(MACID))
                                    {
                                        ini.Write("ID", MACID, "General Settings");
                                    }
                                }
                                else
                                {
                                    MACID = ini.Read("ID", "General Settings").Trim();
                                }
                                if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                                {
                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                    ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;
                                    // Unlike status 1, this path sets the header on the
                                    // ContextMenuPersonalKey element itself rather than on the
                                    // item's ContextMenuHeader, and always to the change wording.
                                    this.ContextMenuPersonalKey.Header = "    Change Personal key";
                                    ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Visible;
                                    string RemoteStatus = string.Empty;
                                    RemoteStatus = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                    if (String.IsNullOrEmpty(RemoteStatus) || RemoteStatus == "1")
                                    {
                                        // The status here is never 0, so on the local computer
                                        // reboot visibility rests only on the RemoteReboot
                                        // setting, unlike the status-1 local path, which always
                                        // hides it.
                                        if (ContextMenuClickedItem.MachineStatus != 0)
                                        {
                                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Visible;
                                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Visible;
                                        }
                                        else
                                        {
                                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                        }
                                    }
                                    else
                                    {
                                        ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                        ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                    }
                                }
                                else
                                {
                                    // A remote host in this status is logged, sized at 150 and
                                    // gets no personal-key entry; its reboot entries stay
                                    // collapsed from the reset near the top.
                                    RPCSuiteLog.WriteLogFile("ContextMenuPersonalKey - Collapsed - ContextMenuClickedItem.MachineID != MACID]");
                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                    ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;
                                    ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Collapsed;
                                    exitFromFunction = true;

                                }
                            }
                            // Sub-admins lose remove here and are flagged for the cancel test
                            // below.
                            if (!App.IsSubAdmin)
                                ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Visible;
                            else
                            {
                                ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                                exitFromFunctionSubAdmin = true;
                            }
                            // Rename shows only when no rename box is open on the item and
                            // AllowRename is true.
                            if (ContextMenuClickedItem.RenameGrid == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.AllowRename == true)
                            {
                                ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Collapsed;
                                // The menu is cancelled only for a sub-admin on a remote host with
                                // rename hidden, even if reboot entries were made visible above.
                                if (exitFromFunctionSubAdmin && exitFromFunction)
                                {
                                    e.Handled = true;
                                }
                            }
                            // These role overrides run last in this branch, so they win over
                            // anything set above: sub-users and sub-admins never see remove, and
                            // sub-users never see rename.
                            if (App.IsSubUser || App.IsSubAdmin)
                            {
                                ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                            }
                            if (App.IsSubUser)
                            {
                                ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Collapsed;
                            }
                        }



                        // For OS code 6 a sub-user gets no menu at all, whichever status branch
                        // ran; a status-1 host shows its connect button instead.
                        if (machineOS == 6)
                        {
                            if (App.IsSubUser)
                            {
                                e.Handled = true;
                                if (ContextMenuClickedItem.MachineStatus == 1)
                                {
                                    ContextMenuClickedItem.ShowConnectButton = Visibility.Visible;
                                }
                            }
                        }

                        // ToList takes a copy, so removing from SelectedNodes inside ForEach does
                        // not disturb the loop. Groups are deselected and dropped, so the count
                        // below covers hosts only.
                        SelectedNodes.ToList().ForEach(x =>
                        {
                            if (x.IsGroup == true)
                            {
                                x.IsSelected = false;
                                SelectedNodes.Remove(x);
                            }
                        });//remove group from selectednodes

                        // With more than one host selected, only assign-group can stay, for
                        // enterprise super or sub admins at width 100; on other plans the menu is
                        // cancelled. Enterprise users in other roles keep whatever assign-group
                        // value was set earlier.
                        if (SelectedNodes.Count > 1)
                        {
                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuLineSeparator = System.Windows.Visibility.Collapsed;
                            if (this.GetUserPlanTye() != "enterprise")
                            {
                                e.Handled = true;
                            }
                            else
                            {
                                if (App.IsSuperAdmin || App.IsSubAdmin)
                                {
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 100;
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached for a null item or one with no machine name, so the item checks
                        // that follow guard against null for this path.
                        e.Handled = true;
                    }

                    // CanMoveComputers has the last word on assign-group for every path except
                    // status 2, which has already returned. The null test matters because the path
                    // just above lets a null item through.
                    if (!(ContextMenuClickedItem == null) && (ContextMenuClickedItem.ShowContextMenuAssignGroup == System.Windows.Visibility.Visible) && !(CanMoveComputers))
                    {
                        ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    // bPopupOpned stops the dialog from opening when it is set. The window is
                    // dimmed to 0.3 while the modal UpgradeBox is up; ShowDialog blocks until the
                    // dialog closes, and then opacity is restored.
                    if (!bPopupOpned)
                    {
                        UpgradeBox ulf = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        this.Opacity = 0.3;
                        ulf.ShowDialog();
                        ulf.Opacity = 1;
                        this.Opacity = 1;
                    }
                    // The menu never opens on this path, whether or not the dialog was shown.
                    e.Handled = true;
                }
            }
            else
            {
                // Same upgrade prompt as above, reached when AccountStatus is exactly "S".
                if (!bPopupOpned)
                {
                    UpgradeBox ulf = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    this.Opacity = 0.3;
                    ulf.ShowDialog();
                    ulf.Opacity = 1;
                    this.Opacity = 1;
                }
                e.Handled = true;
            }
            // Final guard: if all six entries and the separator are collapsed, the empty menu is
            // cancelled. Every path except the status-2 return reaches this check, and the null
            // test covers the upgrade and no-name paths, where the item was never checked.
            if (ContextMenuClickedItem != null && ContextMenuClickedItem.ShowContextMenuRemoteReboot == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.ShowContextMenuRemove == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.ShowContextMenuRename == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.ShowPersonalkeyContextMenu == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.ShowContextMenuLineSeparator == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.ShowContextMenuAssignGroup == System.Windows.Visibility.Collapsed)
            {
                e.Handled = true;
            }
        }
    }
}
