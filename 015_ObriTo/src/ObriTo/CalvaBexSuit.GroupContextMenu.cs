using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using System.Windows.Threading;
using System.ServiceProcess;
using System.Xml.Linq;
using ObriTo;
using System.Diagnostics.Eventing.Reader;
using System.Security.Principal;
using System.Drawing.Imaging;
using System.Windows.Media.Effects;
using System.Media;
using System.Runtime;
using System.Windows.Resources;
using System.Runtime.ConstrainedExecution;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged

    {
        /// <summary>
        /// Works only through side effects: it sets the visibility, width and header properties on
        /// ContextMenuClickedItem and returns nothing. For a WPF ContextMenuOpening event, setting
        /// e.Handled to true stops the menu from showing, and every branch that wants no menu does
        /// exactly that. It also changes shared window state: lastHeldItem, IsListItemClicked,
        /// MACID, SelectedNodes, the hover buttons on every host, and the "ID" ini entry when that
        /// entry is empty.
        /// </summary>
        private void OpenContextmenu(GroupListDataModel ContextMenuClickedItem, ContextMenuEventArgs e)
        {
           
            string status = string.Empty;
            // Resets every child of every group: each is deselected, its rename grid is hidden and
            // its hover buttons are collapsed, so only the clicked item is left selected. Because
            // of this, a clicked item that is one of these children has RenameGrid collapsed when
            // the rename test near the end runs.
            Ent_ObsColGrpHostListData.ToList().ForEach(x =>
            {
                x.Children.ToList().ForEach(y =>
                {
                    y.IsItemSelected = false;
                    y.RenameGrid = Visibility.Collapsed;
                    y.ShowConnectButton = Visibility.Collapsed;
                    y.ShowFTButton = Visibility.Collapsed;
                    y.ContextMenuArrowButton = Visibility.Collapsed;
                    y.ShowKeyButton = Visibility.Collapsed;
                });
            });
            // The account gate uses two values: AccountStatus from "General Settings", and
            // FreeTrailDays read with the stored "Username" value as its second argument.
            status = ini.Read("AccountStatus", "General Settings");
            var NumOfTrialDaysRemaining = string.Empty;
            NumOfTrialDaysRemaining = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // The menu is built only when the status is not exactly "S" and the trial value is not
            // exactly the text "0". An empty status passes, and so does an empty or missing trial
            // value. Either blocking value leads to the upgrade dialog in the else branch.
            if ((status != "S" || string.IsNullOrEmpty(status)) && NumOfTrialDaysRemaining != "0")
            {
                // A null item, or one with an empty MachineName, skips all menu building and is
                // suppressed by the else branch below.
                if (ContextMenuClickedItem != null && !string.IsNullOrEmpty(ContextMenuClickedItem.MachineName))
                {
                    // Set before any branching, so it stays true even when the menu is later
                    // suppressed.
                    IsListItemClicked = true;
                    ContextMenuClickedItem.IsItemSelected = true;
                    // lastHeldItem changes only when a different item is clicked. Right-clicking
                    // the same item again leaves it as it is.
                    if (lastHeldItem != ContextMenuClickedItem)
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

                    // Clears the hover buttons on every host in CompleteHostList too, not only on
                    // the group children reset above.
                    foreach (GroupListDataModel item in CompleteHostList)
                    {
                        item.ShowConnectButton = Visibility.Collapsed;
                        item.ShowFTButton = Visibility.Collapsed;
                        item.ContextMenuArrowButton = Visibility.Collapsed;
                        item.ShowKeyButton = Visibility.Collapsed;
                    }


                    // OS codes used below: 2 is treated as Mac by the comments at the later
                    // checks, 6 gets its own sub-user and reboot handling, and 1 is the only code
                    // for which HostOSDetail is parsed.
                    int os = ContextMenuClickedItem.MachineOS;
                    int MacOSVersion = 0;
                    if (os == 1)//this check for is it mac os or win
                    {
                        // Dots are stripped before conversion, so "6.1" gives 61 and "10.0" gives
                        // 100. HostOSDetail must then be a non-null string of digits and dots, or
                        // this line throws. For any other OS code MacOSVersion stays 0.
                        MacOSVersion = Convert.ToInt32(ContextMenuClickedItem.HostOSDetail.Replace(".", ""));
                    }
                    // Both reboot entries start collapsed. Paths that never set them again, such
                    // as a non-local computer with a status other than 0, 1 or 2, leave them
                    // hidden.
                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                    // HostVersion must be non-null here. TryParse leaves 0 for unparseable text,
                    // so an odd version string ends up on the lowest-version paths. Any version of
                    // 7.7 or above, whatever its digit count, is set to the largest value and
                    // passes every version check.
                    string HostVerion = ContextMenuClickedItem.HostVersion.Replace(".", "");
                    int hostVersionint = 0;
                    int.TryParse(HostVerion, out hostVersionint); //6.1.1.0 wil be 6110
                    Version ParsedHostVersion;
                    // Version.TryParse needs two to four numeric parts. For example, "7.7" or
                    // "8.0.1" parse and compare at least 7.7, so they get int.MaxValue, while
                    // "7.6.15" stays at 7615.
                    if (Version.TryParse(ContextMenuClickedItem.HostVersion, out ParsedHostVersion) && ParsedHostVersion >= new Version(7, 7))
                    {
                        hostVersionint = int.MaxValue;
                    }

                    if (ContextMenuClickedItem == null)
                    {
                        e.Handled = true;
                    }

                    // Status 2 only ever offers the assign-group entry, and the branch always
                    // returns early. That skips the OS-6 check, the pruning of SelectedNodes, the
                    // CanMoveComputers recheck and the final all-collapsed test.
                    // ShowPersonalkeyContextMenu is not set on this path.
                    if (ContextMenuClickedItem.MachineStatus == 2)
                    {
                        // The plan type must equal the lowercase text "enterprise" exactly.
                        if (GetUserPlanTye() == "enterprise")
                        {
                            if ((App.IsSuperAdmin) || (App.IsSubAdmin))
                            {
                                // The narrow width of 100 fits a menu whose only entry can be
                                // assign-group.
                                ContextMenuClickedItem.ContextMenuAssignGroupWidth = 100;
                                if (CanMoveComputers)
                                {
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;
                                }
                                else
                                {
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                                    // Without move rights nothing else is visible on this path, so
                                    // the menu is kept closed.
                                    e.Handled = true;
                                }
                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuRename = Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuLineSeparator = Visibility.Collapsed;

                                // All other entries were just collapsed, so an admin sees at most
                                // assign-group.
                                return;
                            }
                            else
                            {
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                            }


                        }

                        // Non-enterprise plans and non-admin roles also end here, without setting
                        // e.Handled.
                        return;
                    }
                    else if (ContextMenuClickedItem.MachineStatus == 0)
                    {
                        // Status 0 starts every entry at width 150 and collapses all entries
                        // except remove, which is then decided by role.
                        ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                        ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                        ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                        ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                        ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                        ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;

                        ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRename = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;

                        // Only super admins and sub admins on the enterprise plan get assign-group
                        // here. It may still be hidden later by the CanMoveComputers recheck.
                        if (GetUserPlanTye() == "enterprise")
                        {
                            if ((App.IsSuperAdmin) || (App.IsSubAdmin))
                            {
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;
                            }
                            else
                            {
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;

                            }
                        }

                        // Remove is shown for every role except sub admin. The next test also
                        // hides it for sub users and hides the separator for both roles.
                        if ((!App.IsSubAdmin))
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                        }

                        if ((App.IsSubUser) || (App.IsSubAdmin))
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;

                            ContextMenuClickedItem.ShowContextMenuLineSeparator = Visibility.Collapsed;
                        }
                        var RemoteReboot = string.Empty;
                        // The RemoteReboot setting is read with the stored username value as its
                        // second argument. An empty value or "1" counts as enabled, and any other
                        // value disables both reboot entries.
                        RemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                        if (string.IsNullOrEmpty(RemoteReboot) || RemoteReboot == "1")
                        {
                            // MachineStatus is 0 throughout this branch, so this test is false.
                            // Both reboot entries therefore end collapsed here, and the 220
                            // widening is never reached.
                            if (ContextMenuClickedItem.MachineStatus != 0)
                            {
                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Visible;
                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Visible;
                                if (ObriTo.Properties.strings.String_RestartComputer.Length > 26 || ObriTo.Properties.strings.String_RestMode.Length > 26)
                                {
                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 220;
                                    ContextMenuClickedItem.ContextMenuRenameWidth = 220;
                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 220;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 220;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 220;
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 220;
                                }
                            }
                            else
                            {

                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                            }
                        }
                        else
                        {

                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // These flags record that remove or rename is unavailable because of the
                        // machine or the role. They are only read together, at the rename decision
                        // below.
                        bool Skip_ShowContextMenuRemove = false;
                        bool Skip_ShowContextMenuRename = false;
                        // Status 1: both reboot entries are collapsed first, then re-enabled only
                        // on the remote-computer paths.
                        if (ContextMenuClickedItem.MachineStatus == 1)
                        {
                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                            // Finds the local computer's ID. The stored "ID" value is used when it
                            // is present. Otherwise a MAC address is looked up and saved, so later
                            // calls read it from the ini file, and an empty lookup result is not
                            // stored.
                            if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                            {
                                MACID = SetupProductTypeMapping.GetMACAddress(MACID);
                                if (!string.IsNullOrEmpty(MACID))
                                {
                                    ini.Write("ID", MACID, "General Settings");
                                }
                            }
                            else
                            {
                                MACID = ini.Read("ID", "General Settings").Trim();
                            }
                            // For OS code 2 the safe-mode reboot stays collapsed on every later
                            // path of this branch, because only the plain reboot entry is
                            // re-enabled for that code.
                            if (os == 2)//restartsafe mode should not appear for mac computers
                            {
                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                            }
                            // The local computer is recognised by a matching MachineID plus an
                            // exact ConnectionStatus text. The apostrophe in that literal is the
                            // typographic one (U+2019), so a plain ASCII apostrophe would not
                            // match.
                            if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                            {
                                // Width 200 is the base for the local computer. It is raised to
                                // 270 or 210 below when the localized key caption is longer than
                                // 28 characters.
                                ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;

                                // When AllowPasswordChange is "1", the key entry is captioned as
                                // editing the key. Otherwise it is captioned as setting or
                                // changing the personal key, depending on App.IsUser.
                                if (ContextMenuClickedItem.AllowPasswordChange == "1")
                                {
                                    if ((ObriTo.Properties.strings.String_EditKey.Length > 28))
                                    {
                                        ContextMenuClickedItem.ContextMenuRemoveWidth = 270;
                                        ContextMenuClickedItem.ContextMenuRenameWidth = 270;
                                        ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 270;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 270;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 270;
                                        ContextMenuClickedItem.ContextMenuAssignGroupWidth = 270;
                                    }
                                    // The leading space is part of the header text. The plan check
                                    // below can replace it with String_ChangePK, which has no
                                    // space.
                                    ContextMenuClickedItem.ContextMenuHeader = " " + ObriTo.Properties.strings.String_EditKey;
                                    var CurrentUserEmail = ini.Read("Username", "DesktopIconClick");
                                    // plan_desc is read with the current user's email as its
                                    // second argument. It is compared in lowercase, so "Team" and
                                    // "TEAM" both match "team".
                                    string plan = ini.Read("plan_desc", CurrentUserEmail);

                                    if (plan.ToLower() == "free" || plan.ToLower() == "team" || plan.ToLower() == "consumer/soho" || plan.ToLower() == "consumer" || plan.ToLower() == "soho")
                                    {

                                        ContextMenuClickedItem.ContextMenuHeader = ObriTo.Properties.strings.String_ChangePK;
                                    }
                                }
                                else
                                {
                                    // Non-user roles are offered to set a personal key, widened to
                                    // 210 when that caption is longer than 28 characters.
                                    // App.IsUser gets the change-key caption instead.
                                    if (!App.IsUser)
                                    {
                                        ContextMenuClickedItem.ContextMenuHeader = " " + ObriTo.Properties.strings.String_SetPersonalKey;
                                        if ((ObriTo.Properties.strings.String_SetPersonalKey.Length > 28))
                                        {
                                            ContextMenuClickedItem.ContextMenuRemoveWidth = 210;
                                            ContextMenuClickedItem.ContextMenuRenameWidth = 210;
                                            ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 210;
                                            ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 210;
                                            ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 210;
                                            ContextMenuClickedItem.ContextMenuAssignGroupWidth = 210;

                                        }
                                    }
                                    else
                                    {
                                        ContextMenuClickedItem.ContextMenuHeader = ObriTo.Properties.strings.String_ChangePK;
                                    }

                                }
                                // On the local computer the personal-key entry is shown and both
                                // reboot entries are hidden, so this menu never offers to reboot
                                // the computer the app runs on.
                                ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Visible;
                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                if (ContextMenuClickedItem.MachineStatus == 2)
                                {
                                    ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                // Remote Mac: widths are 150 and only the plain reboot entry can
                                // appear, and only when hostVersionint is above 769. For example,
                                // "7.7" gives int.MaxValue and passes, while "7.6.9" gives 769 and
                                // fails.
                                if (os == 2)//mac
                                {
                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                    ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;
                                    if (hostVersionint > 769)
                                    {
                                        ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                        var RemoteReboot = string.Empty;
                                        RemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                        if (string.IsNullOrEmpty(RemoteReboot) || RemoteReboot == "1")
                                        {
                                            // MachineStatus is 1 inside this branch, so this test
                                            // always holds and the disabled-setting else is the
                                            // only way to hide reboot here.
                                            if (ContextMenuClickedItem.MachineStatus != 0)
                                            {
                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Visible;
                                                // Localized reboot captions longer than 26
                                                // characters widen every entry to 220. This
                                                // overrides the base width set just above, so the
                                                // order of these assignments matters.
                                                if (ObriTo.Properties.strings.String_RestartComputer.Length > 26 || ObriTo.Properties.strings.String_RestMode.Length > 26)
                                                {
                                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuRenameWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 220;
                                                }
                                            }
                                            else
                                            {

                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {

                                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                        }
                                    }
                                }
                                else
                                {
                                    // Needs a host version above 7614, for example "7.6.15" gives
                                    // 7615, and a parsed OS detail of at least 61. MacOSVersion is
                                    // 0 unless the OS code is 1, so only code 1 can take this
                                    // width-200 path. Every other code falls to the 150 path
                                    // below.
                                    if (hostVersionint > 7614 && MacOSVersion >= 61)
                                    {
                                        ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                        ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                        ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                        ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;

                                        var RemoteReboot = string.Empty;
                                        RemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                        if (string.IsNullOrEmpty(RemoteReboot) || RemoteReboot == "1")
                                        {
                                            if (ContextMenuClickedItem.MachineStatus != 0)
                                            {
                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Visible;
                                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Visible;
                                                if (ObriTo.Properties.strings.String_RestartComputer.Length > 26 || ObriTo.Properties.strings.String_RestMode.Length > 26)
                                                {
                                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuRenameWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 220;
                                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 220;
                                                }
                                            }
                                            else
                                            {

                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {

                                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                        }
                                    }
                                    else
                                    {
                                        // Fallback for older hosts or other OS codes: widths are
                                        // 150, and both reboot entries are shown when the setting
                                        // allows it, except for OS code 6.
                                        ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                        ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                        ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                                        ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                        ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;

                                        var RemoteReboot = string.Empty;
                                        RemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                        if (string.IsNullOrEmpty(RemoteReboot) || RemoteReboot == "1")
                                        {
                                            if (ContextMenuClickedItem.MachineStatus != 0)
                                            {
                                                if (ContextMenuClickedItem.MachineOS != 6)
                                                {
                                                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Visible;
                                                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Visible;
                                                    if (ObriTo.Properties.strings.String_RestartComputer.Length > 26 || ObriTo.Properties.strings.String_RestMode.Length > 26)
                                                    {
                                                        ContextMenuClickedItem.ContextMenuRemoveWidth = 220;
                                                        ContextMenuClickedItem.ContextMenuRenameWidth = 220;
                                                        ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 220;
                                                        ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 220;
                                                        ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 220;
                                                        ContextMenuClickedItem.ContextMenuAssignGroupWidth = 220;
                                                    }
                                                }
                                            }
                                            else
                                            {

                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {

                                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                        }
                                    }
                                }
                                // A remote computer never gets the personal-key entry.
                                // Skip_ShowContextMenuRename marks that rename alone cannot
                                // justify the menu.
                                ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Collapsed;
                                Skip_ShowContextMenuRename = true;
                            }
                        }
                        else
                        {
                            // Any status other than 0, 1 or 2 resolves MACID the same way as
                            // status 1.
                            if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                            {
                                MACID = SetupProductTypeMapping.GetMACAddress(MACID);
                                if (!string.IsNullOrEmpty(MACID))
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
                                // On this path the personal-key caption is written straight to the
                                // ContextMenuPersonalKey control's Header, not to the item's bound
                                // ContextMenuHeader as on the status-1 path.
                                ContextMenuPersonalKey.Header = ObriTo.Properties.strings.String_ChangePK;
                                ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Visible;

                                var RemoteReboot = string.Empty;
                                RemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                // The status is neither 0 nor 2 here, so the inner test holds and
                                // only the RemoteReboot setting decides whether both reboot
                                // entries are shown.
                                if (string.IsNullOrEmpty(RemoteReboot) || RemoteReboot == "1")
                                {
                                    if (ContextMenuClickedItem.MachineStatus != 0)
                                    {
                                        ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Visible;
                                        ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Visible;
                                        if (ObriTo.Properties.strings.String_RestartComputer.Length > 26 || ObriTo.Properties.strings.String_RestMode.Length > 26)
                                        {
                                            ContextMenuClickedItem.ContextMenuRemoveWidth = 220;
                                            ContextMenuClickedItem.ContextMenuRenameWidth = 220;
                                            ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 220;
                                            ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 220;
                                            ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 220;
                                            ContextMenuClickedItem.ContextMenuAssignGroupWidth = 220;
                                        }
                                    }
                                    else
                                    {

                                        ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                        ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                    }
                                }
                                else
                                {

                                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                // Logs that the personal-key entry was hidden because the item is
                                // not the local computer. The reboot entries stay collapsed from
                                // the reset near the top.
                                RPCSuiteLog.WriteLogFile("ContextMenuPersonalKey - Collapsed - ContextMenuClickedItem.MachineID != MACID]");
                                ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                                ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;

                                ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Collapsed;
                                Skip_ShowContextMenuRename = true;
                            }
                        }

                        // Remove depends on role alone: a sub admin loses it and sets the matching
                        // skip flag.
                        if (!App.IsSubAdmin)
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                            Skip_ShowContextMenuRemove = true;
                        }

                        // Rename is offered only while the item's rename grid is hidden and the
                        // item allows renaming. For example, a sub admin right-clicks a remote
                        // computer whose AllowRename is false: both skip flags are true and rename
                        // is collapsed, so the menu is suppressed. If either flag is false, the
                        // menu may still open with other entries.
                        if (ContextMenuClickedItem.RenameGrid == Visibility.Collapsed && ContextMenuClickedItem.AllowRename)
                        {
                            ContextMenuClickedItem.ShowContextMenuRename = Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuClickedItem.ShowContextMenuRename = Visibility.Collapsed;
                            if (Skip_ShowContextMenuRemove && Skip_ShowContextMenuRename)
                            {
                                e.Handled = true;
                            }
                        }

                        // Role overrides are applied last, after the availability tests above: sub
                        // users and sub admins lose remove, and sub users also lose rename.
                        if ((App.IsSubUser) || (App.IsSubAdmin))
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                        }
                        if ((App.IsSubUser))
                        {
                            ContextMenuClickedItem.ShowContextMenuRename = Visibility.Collapsed;
                        }
                    }
                    // For OS code 6, a sub user gets no menu. If the machine's status is 1, the
                    // connect button is shown on the item instead.
                    if (os == 6)
                    {
                        if ((App.IsSubUser))
                        {
                            e.Handled = true;
                            if (ContextMenuClickedItem.MachineStatus == 1)
                            {
                                ContextMenuClickedItem.ShowConnectButton = Visibility.Visible;
                            }
                        }


                    }
                    // ToList iterates over a snapshot, so removing entries from SelectedNodes
                    // inside the loop does not disturb the iteration. Groups are deselected and
                    // dropped, so only computers count toward the multi-select test.
                    SelectedNodes.ToList().ForEach(x =>
                    {
                        if (x.IsGroup)
                        {
                            x.IsSelected = false;
                            SelectedNodes.Remove(x);
                        }

                    });
                    // With more than one computer selected, for example three, every entry for a
                    // single machine is hidden. Only enterprise super admins and sub admins keep
                    // assign-group, at width 100. Non-enterprise plans suppress the menu, and an
                    // enterprise non-admin ends with nothing visible, which the final check then
                    // suppresses.
                    if (SelectedNodes.Count > 1)
                    {
                        ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRename = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuLineSeparator = Visibility.Collapsed;
                        if (GetUserPlanTye() == "enterprise")
                        {
                            if ((App.IsSuperAdmin) || (App.IsSubAdmin))
                            {
                                ContextMenuClickedItem.ContextMenuAssignGroupWidth = 100;
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;
                            }
                        }
                        else
                        {
                            e.Handled = true;

                        }

                    }
                }
                else
                {
                    e.Handled = true;
                }

                // Rechecks move rights, because the status-0 and multi-select paths make
                // assign-group visible without consulting CanMoveComputers.
                if (ContextMenuClickedItem != null)
                {
                    if (ContextMenuClickedItem.ShowContextMenuAssignGroup == Visibility.Visible)
                    {
                        if (!CanMoveComputers)
                        {
                            ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                        }
                    }

                }



            }
            else
            {
                // bPopupOpned keeps a second upgrade dialog from opening. While the modal
                // ShowDialog call blocks, the window is dimmed to 0.3 opacity, and it is restored
                // to 1 after the dialog closes.
                if (!(bPopupOpned))
                {
                    UpgradeBox cb = new UpgradeBox(this);
                    cb.Owner = this;
                    cb.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.3;
                    cb.ShowDialog();
                    cb.Opacity = 1;
                    this.Opacity = 1;
                }
                // A blocked account never gets a menu, whether or not the dialog was shown.
                e.Handled = true;
            }
            // Runs for every path that did not return early, including the blocked-account path.
            // If all seven checked entries are collapsed, the menu is kept closed so an empty menu
            // never opens. Hover buttons such as connect are not part of this check.
            if (ContextMenuClickedItem != null &&
                ContextMenuClickedItem.ShowContextMenuRemoteReboot == Visibility.Collapsed &&
                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe == Visibility.Collapsed &&
                ContextMenuClickedItem.ShowContextMenuRemove == Visibility.Collapsed &&
                ContextMenuClickedItem.ShowContextMenuRename == Visibility.Collapsed &&
                ContextMenuClickedItem.ShowPersonalkeyContextMenu == Visibility.Collapsed &&
                ContextMenuClickedItem.ShowContextMenuLineSeparator == Visibility.Collapsed &&
                ContextMenuClickedItem.ShowContextMenuAssignGroup == Visibility.Collapsed)
            {
                e.Handled = true;
            }
        }
    }
}
