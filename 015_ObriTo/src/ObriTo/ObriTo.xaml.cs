/*
 * Partial code-behind for the main window. Its largest part rebuilds the shared drop-down context
 * menu for a clicked computer row, choosing each item's visibility, enabled state and width from
 * the user's role, the machine's status and OS, its host version and per-user INI toggles.
 * Accounts that fail the subscription or trial test get an upgrade dialog instead. Smaller
 * handlers reset the search and reload the chosen list on an STA thread, open the personal key
 * dialog for the local machine, switch cursors and icons on hover, and gate RDP preference writes.
 * Two blocking loops wait on named global events and update the UI through the dispatcher or show
 * a tray balloon. State is shared through the `ini` settings object, `MACID`,
 * `ContextMenuClickedItem` and `Ent_ObsColGrpHostListData`.
 */
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using SystemIcons = System.Drawing.SystemIcons;


namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds the `DownArrowContextMenu` resource for the row whose button was clicked. It
        /// checks the account, clears the hover state of every row, works out the host's version
        /// and OS numbers, then walks the menu items and sets each one's Visibility, IsEnabled and
        /// Width. Nothing is built per click beyond those property changes. If the account check
        /// fails, it shows the upgrade dialog instead.
        /// </summary>
        private void ContextMenuArrowButton_Click(object sender, RoutedEventArgs e)
        {
            string SubscriptionStatus = string.Empty;
            // Holds the width chosen most recently inside a case. Each case assigns it before
            // using it, so a value left over from an earlier item never carries into a later one.
            double MenuWidth = 0.0;
            SubscriptionStatus = ini.Read("AccountStatus", "General Settings");

            string RPCFreeTrialValidDays = string.Empty;
            // The section name is itself read from the INI file. The value of Username under
            // DesktopIconClick names the section, so trial days are stored per user. The
            // RemoteReboot toggle read further down uses the same lookup.
            RPCFreeTrialValidDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // The menu is built only when AccountStatus is anything other than "S" and the
            // trial-days value is not "0". An empty trial-days value passes this test. When the
            // test fails, control skips the whole block and reaches the upgrade dialog at the end
            // of the method.
            if ((SubscriptionStatus != "S" || string.IsNullOrEmpty(SubscriptionStatus)) && RPCFreeTrialValidDays != "0")
            {
                // Each flag is set to true only in branches that leave its menu item hidden. When
                // all six end up true, the menu is closed again near the end of the block. Any
                // path that hides an item without setting its flag keeps the menu open.
                bool PermittedForPWD = false;
                bool PermittedForSafeReboot = false;
                bool PermittedForRename = false;
                bool PermittedForRemove = false;
                bool PermittedForReboot = false;
                bool PermittedForMove = false;

                // The menu is attached to the window before the clicked row is checked, so the
                // early return for a null row still leaves it attached.
                this.ContextMenu = (ContextMenu)this.Resources["DownArrowContextMenu"];

                {

                    //assigned DataContext of the button to the ContextMenu Source material.
                    ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;

                    // This is null when the clicked element's DataContext is not a
                    // GroupListDataModel. The handler then returns without opening the menu or
                    // showing the upgrade dialog.
                    if (ContextMenuClickedItem == null)
                    {
                        return;
                    }

                    // Clears the hover buttons, the rename grid and the selection on every child
                    // of every group. After this, only the clicked row is marked selected. Group
                    // objects themselves are not touched.
                    Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                        {
                            x.Children.ToList().ForEach(y =>
                            {
                                y.ShowConnectButton = Visibility.Collapsed;
                                y.ShowFTButton = Visibility.Collapsed;
                                y.ContextMenuArrowButton = Visibility.Collapsed;
                                y.ShowKeyButton = Visibility.Collapsed;
                                y.RenameGrid = Visibility.Collapsed;
                                y.IsSelected = false;
                            });
                        }
                    );


                    // MachineOS is compared below with 1, 2 and 6. Here it only decides whether
                    // HostOSDetail is parsed.
                    int cHostOS = ContextMenuClickedItem.MachineOS;
                    // HostVersion has its dots removed before parsing, so "7.6.15" becomes 7615,
                    // which passes the "> 7614" checks below. Different digit counts compare as
                    // plain integers, so any version of 7.7 or above is set to the largest value
                    // and passes every version check. If parsing fails,
                    // Converted_HostVersion stays 0 and every version-gated reboot item stays
                    // hidden.
                    string CHostVersion = ContextMenuClickedItem.HostVersion.Replace(".", "");
                    int Converted_HostVersion = 0;
                    Int32.TryParse(CHostVersion, out Converted_HostVersion);
                    Version ParsedHostVersion;
                    // Version.TryParse accepts two to four numeric parts. A single number such as
                    // "8" fails here and keeps its digit value 8, which is below every threshold.
                    // "7.7.2" parses as at least 7.7, so it becomes int.MaxValue.
                    if (Version.TryParse(ContextMenuClickedItem.HostVersion, out ParsedHostVersion) && ParsedHostVersion >= new Version(7, 7))
                    {
                        Converted_HostVersion = int.MaxValue;
                    }

                    int Converted_HostOS = 0;
                    // Converted_HostOS is filled only for MachineOS 1 and stays 0 otherwise, so
                    // every ">= 61" test below fails for other machines. For example, "6.1" gives
                    // 61 and passes, "6.0" gives 60 and fails, and "10.0" gives 100 and passes.
                    // Convert.ToInt32 throws a FormatException on non-digit text, and this call
                    // sits outside the try block further down.
                    if (cHostOS == 1)
                    {
                        Converted_HostOS = Convert.ToInt32(ContextMenuClickedItem.HostOSDetail.Replace(".", ""));
                    }

                    if (this.ContextMenu != null)
                    {
                        // Marks the clicked row as selected, after the reset loop has cleared
                        // every other row.
                        ContextMenuClickedItem.IsSelected = true;
                        // MACID is looked up only when it is still empty. A non-empty result is
                        // saved under ID in General Settings, which is where
                        // PersonalKeyButton_Click reads it from.
                        if (string.IsNullOrEmpty(MACID))
                        {
                            MACID = SetupProductTypeMapping.GetMACAddress(MACID);
                            if (!string.IsNullOrEmpty(MACID))
                            {
                                ini.Write("ID", MACID, "General Settings");
                            }
                        }

                        // The try wraps only the item loop. If one item throws, the remaining
                        // items keep the state they had before, the error is logged, and the menu
                        // is still opened afterwards.
                        try
                        {
                            // Items are handled in their order in the menu. PermittedForPWD is set
                            // only by the personal key case, so the Rename and Remove width rules
                            // see its value only if the personal key item comes before them.
                            foreach (var item in this.ContextMenu.Items)
                            {
                                if (item is MenuItem)
                                {
                                    // Matches items by their x:Name. Items with any other name,
                                    // and non-MenuItem entries other than separators, are left as
                                    // they are.
                                    switch ((item as MenuItem).Name)
                                    {
                                        case "DownArrowContextMenuPersonalKey":
                                            // Treats the row as this computer only when its
                                            // MachineID equals MACID and its ConnectionStatus
                                            // matches this exact literal, including the
                                            // typographic apostrophe. Any other wording makes the
                                            // row count as remote, and the item is hidden.
                                            if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                                            {
                                                (item as MenuItem).Width = 200;

                                                // Super admins get Edit Key when AllowPasswordChange
                                                // is "1", and Set Personal Key otherwise. Plain
                                                // users always get Change PK. Roles that match
                                                // neither branch leave Header and Visibility
                                                // unchanged.
                                                if (App.IsSuperAdmin)
                                                {
                                                    (item as MenuItem).IsEnabled = true;
                                                    (item as MenuItem).Visibility = Visibility.Visible;

                                                    if (ContextMenuClickedItem.AllowPasswordChange == "1")
                                                    {
                                                        (item as MenuItem).Header = " " + strings.String_EditKey;
                                                        // The leading space counts toward the 29-character
                                                        // limit. For example, a 35-character header becomes
                                                        // its first 29 characters plus "...", 32 in all, and
                                                        // the full untrimmed string becomes the tooltip. No
                                                        // tooltip is set when the header fits.
                                                        if ((item as MenuItem).Header.ToString().Length > 29)
                                                        {
                                                            (item as MenuItem).Header = (item as MenuItem).Header.ToString().Substring(0, 29) + "...";
                                                            (item as MenuItem).ToolTip = strings.String_EditKey;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        (item as MenuItem).Header = " " + strings.String_SetPersonalKey;
                                                        if ((item as MenuItem).Header.ToString().Length > 29)
                                                        {
                                                            (item as MenuItem).Header = (item as MenuItem).Header.ToString().Substring(0, 29) + "...";
                                                            (item as MenuItem).ToolTip = strings.String_SetPersonalKey;
                                                        }
                                                    }
                                                    PermittedForPWD = false; // this is added to device group name text is some changes as per clipping.
                                                }
                                                else if (App.IsUser)
                                                {
                                                    (item as MenuItem).IsEnabled = true;
                                                    (item as MenuItem).Visibility = Visibility.Visible;


                                                    (item as MenuItem).Header = strings.String_ChangePK;
                                                    if ((item as MenuItem).Header.ToString().Length > 29)
                                                    {
                                                        (item as MenuItem).Header = (item as MenuItem).Header.ToString().Substring(0, 29) + "...";
                                                        (item as MenuItem).ToolTip = strings.String_ChangePK;
                                                    }
                                                    PermittedForPWD = false;  // this is added to device group name text is some changes as per clipping.
                                                }
                                                // Status 2 hides the item even for the local
                                                // machine. This runs after the header is set and
                                                // does not set PermittedForPWD.
                                                if (ContextMenuClickedItem.MachineStatus == 2)
                                                {
                                                    (item as MenuItem).Visibility = Visibility.Collapsed; //ContextMenuPersonalKey.
                                                }
                                            }
                                            else
                                            {
                                                (item as MenuItem).IsEnabled = false;
                                                (item as MenuItem).Visibility = Visibility.Collapsed; //ContextMenuPersonalKey.
                                                // This is the only place PermittedForPWD becomes
                                                // true: when the row is not the local machine.
                                                PermittedForPWD = true;
                                            }
                                            break;

                                        case "DownArrowContextMenuRename":
                                            // Rows with status 1 and OS 6 get a 150-wide visible
                                            // item. The break leaves the switch at once, skipping
                                            // the status, AllowRename and sub-user rules below.
                                            if (ContextMenuClickedItem.MachineStatus == 1 && ContextMenuClickedItem.MachineOS == 6)
                                            {
                                                (item as MenuItem).Width = 150;
                                                (item as MenuItem).IsEnabled = true;
                                                (item as MenuItem).Visibility = Visibility.Visible;
                                                break; // this is added to support RDP for Rename button as well.
                                            }

                                            // Status 2 or 0 hides the item first. The AllowRename
                                            // check runs afterwards, so its result decides the
                                            // final visibility.
                                            if (ContextMenuClickedItem.MachineStatus == 2 || ContextMenuClickedItem.MachineStatus == 0)
                                            {
                                                (item as MenuItem).IsEnabled = false;
                                                (item as MenuItem).Visibility = Visibility.Collapsed;
                                            }
                                            // The reset loop has already collapsed RenameGrid on
                                            // every child row. For a clicked child row, this test
                                            // therefore comes down to AllowRename.
                                            if (ContextMenuClickedItem.RenameGrid == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.AllowRename)
                                            {
                                                MenuWidth = 200;

                                                (item as MenuItem).Width = MenuWidth;//200                                               

                                                // Width is 200 by default. It narrows to 150 only
                                                // when the personal key item was hidden earlier in
                                                // this loop and the machine has OS 2; for example, a
                                                // remote OS 2 row gets 150.
                                                if (PermittedForPWD)
                                                {
                                                    if (ContextMenuClickedItem.MachineOS == 2)
                                                    {
                                                        MenuWidth = 150;
                                                        (item as MenuItem).Width = MenuWidth;
                                                    }
                                                    else
                                                    {
                                                        MenuWidth = 200;
                                                        (item as MenuItem).Width = MenuWidth;
                                                    }
                                                }
                                                (item as MenuItem).IsEnabled = true;
                                                (item as MenuItem).Visibility = Visibility.Visible;
                                                // Sub users never see Rename, even when AllowRename
                                                // is true.
                                                if (App.IsSubUser)
                                                {
                                                    (item as MenuItem).IsEnabled = false;
                                                    (item as MenuItem).Visibility = Visibility.Collapsed;
                                                }
                                            }
                                            else
                                            {
                                                (item as MenuItem).IsEnabled = false;
                                                (item as MenuItem).Visibility = Visibility.Collapsed;
                                                PermittedForRename = true;
                                            }
                                            break;

                                        case "DownArrowContextMenuRemove":

                                            // The order of checks matters. The role test comes
                                            // first, then status 2, OS 6 and status 0. A sub admin
                                            // is therefore hidden here before any status rule can
                                            // show the item.
                                            if (App.IsSubUser || App.IsSubAdmin)  // this is added to hide RDP permission for sub user
                                            {
                                                (item as MenuItem).IsEnabled = false;
                                                (item as MenuItem).Visibility = Visibility.Collapsed;
                                                PermittedForRemove = true;
                                            }
                                            else if (ContextMenuClickedItem.MachineStatus == 2)
                                            {
                                                (item as MenuItem).IsEnabled = false;
                                                (item as MenuItem).Visibility = Visibility.Collapsed;
                                                PermittedForRemove = true;
                                            }
                                            else if (ContextMenuClickedItem.MachineOS == 6)
                                            {
                                                (item as MenuItem).Width = 150;
                                                (item as MenuItem).IsEnabled = true;
                                                (item as MenuItem).Visibility = Visibility.Visible;
                                                // Ends this case with a 150-wide visible item. Each
                                                // break leaves only the switch, so the loop
                                                // continues with the next item.
                                                break;
                                            }
                                            else if (ContextMenuClickedItem.MachineStatus == 0)
                                            {
                                                (item as MenuItem).Width = 150;
                                                (item as MenuItem).IsEnabled = true;
                                                (item as MenuItem).Visibility = Visibility.Visible;
                                                break; // this is added to support RDP for remove button as well.
                                            }
                                            else if ((!App.IsSubAdmin))
                                            {
                                                MenuWidth = 200; // this is added to device group name text is some changes as per clipping.
                                                (item as MenuItem).Width = MenuWidth;
                                                (item as MenuItem).IsEnabled = true;
                                                (item as MenuItem).Visibility = Visibility.Visible;
                                                if (PermittedForPWD)
                                                {
                                                    if (ContextMenuClickedItem.MachineOS == 2)
                                                    {
                                                        MenuWidth = 150;
                                                        (item as MenuItem).Width = MenuWidth;
                                                    }
                                                    else
                                                    {
                                                        MenuWidth = 200;
                                                        (item as MenuItem).Width = MenuWidth;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                (item as MenuItem).IsEnabled = false;
                                                (item as MenuItem).Visibility = Visibility.Collapsed;
                                                this.ContextMenu.IsOpen = true;
                                                PermittedForRemove = true;
                                            }
                                            break;

                                        // The item starts hidden, so any path that does not show
                                        // it explicitly leaves it hidden. For example, status 1
                                        // with OS 6 falls through with the item hidden and no flag
                                        // set.
                                        case "DownArrowContextMenuRemoteReboot":
                                            (item as MenuItem).IsEnabled = false;
                                            (item as MenuItem).Visibility = Visibility.Collapsed;
                                            if (ContextMenuClickedItem.MachineStatus == 0)
                                            {
                                                (item as MenuItem).IsEnabled = false;
                                                (item as MenuItem).Visibility = Visibility.Collapsed;
                                                PermittedForReboot = true;
                                            }
                                            else if (ContextMenuClickedItem.MachineStatus == 1)
                                            {
                                                // Rebooting the local machine through this menu is
                                                // never offered.
                                                if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                                                {
                                                    (item as MenuItem).IsEnabled = false;
                                                    (item as MenuItem).Visibility = Visibility.Collapsed;
                                                    PermittedForReboot = true;
                                                }
                                                else if (ContextMenuClickedItem.MachineOS == 2 && Converted_HostVersion > 769)
                                                {
                                                    MenuWidth = 150;
                                                    (item as MenuItem).Width = MenuWidth;
                                                    (item as MenuItem).IsEnabled = true;
                                                    string ToggleValueStart = string.Empty;
                                                    // Reads the per-user RemoteReboot toggle. An empty
                                                    // value counts the same as "1", meaning enabled. Any
                                                    // other value hides the item and sets the flag.
                                                    ToggleValueStart = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                                    if (string.IsNullOrEmpty(ToggleValueStart) || ToggleValueStart == "1")
                                                    {
                                                        if (ContextMenuClickedItem.MachineStatus != 0)
                                                        {
                                                            (item as MenuItem).Visibility = Visibility.Visible;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        (item as MenuItem).Visibility = Visibility.Collapsed;
                                                        PermittedForReboot = true;
                                                    }
                                                }
                                                else if (ContextMenuClickedItem.MachineOS == 1 && Converted_HostVersion > 7614 && Converted_HostOS >= 61)
                                                {
                                                    MenuWidth = 200;
                                                    (item as MenuItem).Width = MenuWidth;
                                                    (item as MenuItem).IsEnabled = true;
                                                    string ToggleValueStart = string.Empty;
                                                    ToggleValueStart = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                                    if (string.IsNullOrEmpty(ToggleValueStart) || ToggleValueStart == "1")
                                                    {
                                                        if (ContextMenuClickedItem.MachineStatus != 0)
                                                        {
                                                            (item as MenuItem).Visibility = Visibility.Visible;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        (item as MenuItem).Visibility = Visibility.Collapsed;
                                                        PermittedForReboot = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                (item as MenuItem).IsEnabled = false;
                                                (item as MenuItem).Visibility = Visibility.Collapsed;
                                            }
                                            break;

                                        // Starts hidden for the same reason as the plain reboot
                                        // item.
                                        case "DownArrowContextMenuRemoteRebootSafe":
                                            (item as MenuItem).IsEnabled = false;
                                            (item as MenuItem).Visibility = Visibility.Collapsed;
                                            // Trims the named safe-reboot item's header to its
                                            // first 9 characters plus "..." once it passes 15
                                            // characters. For example, a 20-character header
                                            // becomes 12 characters, which stays within 15, so
                                            // later clicks leave it alone.
                                            if (ContextMenuRemoteRebootSafe.Header.ToString().Length > 15)
                                            {
                                                ContextMenuRemoteRebootSafe.Header = ContextMenuRemoteRebootSafe.Header.ToString().Substring(0, 9) + "...";
                                            }
                                            else { ContextMenuRemoteRebootSafe.Header = ContextMenuRemoteRebootSafe.Header; }

                                            // Limits the matched item's header to 29 characters
                                            // and puts the rest-mode text in its tooltip.
                                            if ((item as MenuItem).Header.ToString().Length > 29)
                                            {
                                                (item as MenuItem).Header = (item as MenuItem).Header.ToString().Substring(0, 29) + "...";
                                                (item as MenuItem).ToolTip = strings.String_RestMode;
                                            }

                                            if (ContextMenuClickedItem.MachineStatus == 0)
                                            {
                                                (item as MenuItem).IsEnabled = false;
                                                (item as MenuItem).Visibility = Visibility.Collapsed;
                                                PermittedForSafeReboot = true;
                                            }
                                            else if (ContextMenuClickedItem.MachineStatus == 1 && Converted_HostOS >= 61)
                                            {
                                                if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                                                {
                                                    (item as MenuItem).IsEnabled = false;
                                                    (item as MenuItem).Visibility = Visibility.Collapsed;
                                                    PermittedForSafeReboot = true;
                                                }
                                                else if (Converted_HostVersion > 7614)
                                                {
                                                    MenuWidth = 200;
                                                    (item as MenuItem).Width = MenuWidth;
                                                    (item as MenuItem).IsEnabled = true;
                                                    string ToggleValueStart = string.Empty;
                                                    ToggleValueStart = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                                    if (string.IsNullOrEmpty(ToggleValueStart) || ToggleValueStart == "1")
                                                    {
                                                        if (ContextMenuClickedItem.MachineStatus != 0)
                                                        {
                                                            (item as MenuItem).Visibility = Visibility.Visible;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        (item as MenuItem).Visibility = Visibility.Collapsed;
                                                        PermittedForSafeReboot = true;
                                                    }
                                                }

                                                if (ContextMenuClickedItem.MachineOS == 2)
                                                {
                                                    MenuWidth = 150;
                                                    (item as MenuItem).Width = MenuWidth;
                                                    (item as MenuItem).IsEnabled = false;
                                                    (item as MenuItem).Visibility = Visibility.Collapsed;
                                                }
                                                else if (ContextMenuClickedItem.MachineOS == 1 && Converted_HostVersion > 7614)
                                                {
                                                    if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                                                    {
                                                        (item as MenuItem).IsEnabled = false;
                                                        (item as MenuItem).Visibility = Visibility.Collapsed;
                                                        PermittedForSafeReboot = true;
                                                    }
                                                    else
                                                    {
                                                        MenuWidth = 200;
                                                        (item as MenuItem).Width = MenuWidth;
                                                        (item as MenuItem).IsEnabled = true;
                                                        string ToggleValueStart = string.Empty;
                                                        ToggleValueStart = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                                        if (string.IsNullOrEmpty(ToggleValueStart) || ToggleValueStart == "1")
                                                        {
                                                            if (ContextMenuClickedItem.MachineStatus != 0)
                                                            {
                                                                (item as MenuItem).Visibility = Visibility.Visible;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            (item as MenuItem).Visibility = Visibility.Collapsed;
                                                            PermittedForSafeReboot = true;
                                                        }
                                                    }
                                                }
                                            }
                                            break;

                                        // Starts hidden at width 200. It is shown only to super or
                                        // sub admins on an enterprise plan when CanMoveComputers
                                        // is true.
                                        case "DownArrowContextMenuAssignGroup":
                                            MenuWidth = 200;//200
                                            (item as MenuItem).Width = MenuWidth;
                                            (item as MenuItem).IsEnabled = false;
                                            (item as MenuItem).Visibility = Visibility.Collapsed;

                                            // The plan type is compared case-sensitively with
                                            // lowercase "enterprise". Non-admin users who pass
                                            // this test keep the item hidden without setting
                                            // PermittedForMove.
                                            if (GetUserPlanTye() == "enterprise" && CanMoveComputers == true)
                                            {
                                                if (App.IsSuperAdmin || App.IsSubAdmin)
                                                {
                                                    {
                                                        (item as MenuItem).IsEnabled = true;
                                                        (item as MenuItem).Visibility = Visibility.Visible;
                                                        // OS 6 rows get a 150-wide item and skip every later
                                                        // width rule.
                                                        if (ContextMenuClickedItem.MachineOS == 6)
                                                        {
                                                            (item as MenuItem).Width = 150;
                                                            (item as MenuItem).IsEnabled = true;
                                                            (item as MenuItem).Visibility = Visibility.Visible;
                                                            break;
                                                        }
                                                        if (App.IsSubAdmin)
                                                        {
                                                            MenuWidth = 200; // this is added to device group name text is some changes as per clipping.
                                                            (item as MenuItem).Width = MenuWidth;
                                                        }
                                                        // The width rules run in sequence, and each later
                                                        // match overwrites the width. For example, a local
                                                        // OS 2 row with status 0 goes 150, then 200, then
                                                        // ends at 150, and any status-2 row ends at 100.
                                                        if (ContextMenuClickedItem.MachineStatus == 2 || ContextMenuClickedItem.MachineStatus == 1 || ContextMenuClickedItem.MachineStatus == 0)
                                                        {
                                                            if (ContextMenuClickedItem.MachineOS == 2)
                                                            {
                                                                MenuWidth = 150;
                                                                (item as MenuItem).Width = MenuWidth;
                                                            }
                                                        }
                                                        if (ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                                                        {
                                                            MenuWidth = 200;
                                                            (item as MenuItem).Width = MenuWidth;
                                                        }
                                                        if (ContextMenuClickedItem.MachineStatus == 0)
                                                        {
                                                            MenuWidth = 150;
                                                            (item as MenuItem).Width = MenuWidth;
                                                        }
                                                        if (ContextMenuClickedItem.MachineStatus == 2)
                                                        {
                                                            MenuWidth = 100;
                                                            (item as MenuItem).Width = MenuWidth;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                (item as MenuItem).Visibility = Visibility.Collapsed;
                                                // This is the only place PermittedForMove becomes
                                                // true: when the plan or move permission test fails.
                                                PermittedForMove = true;
                                            }
                                            break;
                                    }
                                }
                                // Separators start hidden. One is shown only for admins when at
                                // most one node is selected, and sub admins lose it again when the
                                // row's status is not 1.
                                if (item is Separator)
                                {
                                    (item as Separator).Visibility = Visibility.Collapsed;

                                    if (SelectedNodes.Count <= 1)
                                    {
                                        if (App.IsSubAdmin || App.IsSuperAdmin)
                                        {
                                            (item as Separator).Visibility = Visibility.Visible;
                                        }
                                    }
                                    if (ContextMenuClickedItem.MachineStatus != 1)
                                    {
                                        if (App.IsSubAdmin)
                                        {
                                            (item as Separator).Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the item loop is covered. The exception is logged and the
                            // method carries on to open the menu.
                            RPCSuiteLog.WriteLogFile("Exception on down arrow context menyu click: " + ex.ToString());
                        }
                    }

                    // Opens the menu whether or not the item loop threw.
                    this.ContextMenu.IsOpen = true;

                    // Picks the row background according to its IsItemSelected state.
                    if (ContextMenuClickedItem.IsItemSelected)
                    {
                        ContextMenuClickedItem.GridBgColour = "#c5eaf8";
                    }
                    else { ContextMenuClickedItem.GridBgColour = "#eaeef2"; }
                }
                // When every item ended in a flagged hidden branch, the click is marked handled
                // and the just-opened menu is closed again, so an empty menu is not shown.
                if (PermittedForPWD == true && PermittedForSafeReboot == true && PermittedForRename == true && PermittedForRemove == true && PermittedForReboot == true && PermittedForMove == true)
                {
                    e.Handled = true;
                    this.ContextMenu.IsOpen = false;
                    return;
                }
                // Returns here so that accounts which passed the subscription check never reach
                // the upgrade dialog.
                return;
            }

            // Shows the upgrade dialog only while bPopupOpned is false.
            if (bPopupOpned == false)
            {
                // The dialog is owned by this window and centred on it.
                UpgradeBox upgma = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };                
                // Dims this window while the modal dialog is up. ShowDialog blocks until the
                // dialog closes, and then both opacities are restored.
                this.Opacity = 0.3;
                upgma.ShowDialog();
                upgma.Opacity = 1;
                this.Opacity = 1;
            }
            
          
        }

        /// <summary>
        /// This event should be triggered when the use clicks the Personal Key Link.
        /// then this should trigger Context menu click event automatically.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PersonalKeyButton_Click(object sender, RoutedEventArgs e)
        {
            //assigned DataContext of the button to the ContextMenu Source material.
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
            // A missing or whitespace-only ID triggers a fresh MAC lookup, which is saved only if
            // it is non-empty. Otherwise the trimmed stored ID becomes MACID, so this handler
            // always refreshes MACID before comparing.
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
            // Forwards to the personal key menu handler only for the local machine, using the same
            // MachineID and status-string test as the context menu. Clicks on other rows do
            // nothing.
            if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
            {
                // Passes the original sender and event arguments through unchanged.
                this.ContextMenuPersonalKey_Click(sender, e);
            }
        }

        /// <summary>
        /// Swaps to the hover image by a relative resource URI. A sender that is not an Image is
        /// ignored.
        /// </summary>
        private void PersonalKeyIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(@"/Resources/key-icon-hover.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Restores the normal key image when the pointer leaves.
        /// </summary>
        private void PersonalKeyIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(@"/Resources/key-icon.png", UriKind.Relative));
            }
        }
        /// <summary>
        /// The below three events were written to disable context menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderForSearch_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Removing the window's context menu here means a right-click on the search area opens
            // no menu. ContextMenuArrowButton_Click reattaches it on the next arrow click.
            try
            {
                this.ContextMenu = null;
            }
            catch (Exception)
            {
            }
        }

        private void treeSearchBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same removal for the search text box itself.
            try
            { this.ContextMenu = null; }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// While PreferenceLoading is true, the first change event is not written back. The flag is
        /// cleared after that one event, so only a single event per load is suppressed.
        /// </summary>
        internal void ConnectViaRDP_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateRDPFlag();
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Mirrors the Checked handler, so both directions go through UpdateRDPFlag.
        /// </summary>
        internal void ConnectViaRDP_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateRDPFlag();
            }
            PreferenceLoading = false;
        }
        internal void ConnectViaRDP_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application. It is left alone while the
            // window shows the wait cursor, so a busy indicator is not replaced.
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }
        internal void ConnectViaRDP_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Resets to the arrow on leave, under the same wait-cursor condition.
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Reports whether at least one audio output device exists. waveOutGetNumDevs returns the
        /// number of waveform-audio output devices.
        /// </summary>
        public bool IsAudioDeviceAvailabe()
        {
            bool bISAudiodevicepresent = false;
            var Dev_cnt = new List<string>();
            uint devCount = 0;
            try
            {
                try
                {
                    // A failure in the native call is logged and reported as no device.
                    devCount = waveOutGetNumDevs();
                }
                catch (Exception ex)
                {
                    bISAudiodevicepresent = false;
                    RPCSuiteLog.WriteLogFile("Exception @ waveOutGetNumDevs [" + ex.ToString() + "]");
                    return bISAudiodevicepresent;

                }

                // Any count above zero means a device is present. For example, 0 gives false and 2
                // gives true.
                if (devCount > 0)
                {
                    bISAudiodevicepresent = true;
                }
                else
                {
                    bISAudiodevicepresent = false;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while enumerating Audiodevices [" + ex.ToString() + "]");
            }
            return bISAudiodevicepresent;
        }

        /// <summary>
        /// Clears every search field, restores the search icon, then reloads the list named by the
        /// List setting.
        /// </summary>
        private void SearchCloseImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ExpandGroupName = string.Empty;
            IsSearchActive = false;
            // Resets the expand state only while the Always On Remote list is shown.
            if (SelectedListName.Text == strings.String_AlwaysOnRemote)
            {
                App.IfGroupIsExpanded = false;
                App.IfExpandCollapseClick = false;
            }
            treeSearchBox.Text = string.Empty;
            Searchtext = string.Empty;
            ShowSearchCloseImage = Visibility.Collapsed;
            ShowSearch = Visibility.Visible;
            // List "0" restores the saved unfiltered collection. "1", "2" and "3" rebuild it
            // through getGroups2 with filters "1", "2" and "0", titled Online, In Session and
            // Offline. Any other value leaves the collection unchanged and starts no thread.
            if (ini.Read("List", "General Settings") == "0")
            {
                Ent_ObsColGrpHostListData = OriginalObsColGrpHostListData;
                // The redraw runs on a new thread. WPF needs an STA thread for any UI objects that
                // thread creates, and SetApartmentState must be called before Start.
                Thread thread = new Thread(() => DisplayUIThread(strings.String_AlwaysOnRemote));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            else if (ini.Read("List", "General Settings") == "1")
            {
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "1");
                Thread thread = new Thread(() => DisplayUIThread(strings.String_OnlineComputers));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            else if (ini.Read("List", "General Settings") == "2")
            {
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "2");
                Thread thread = new Thread(() => DisplayUIThread(strings.String_InSessionComputers));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            else if (ini.Read("List", "General Settings") == "3")
            {
                // Setting "3" maps to filter "0", the offline list.
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "0");
                Thread thread = new Thread(() => DisplayUIThread(strings.String_OfflineComputers));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            // For every value other than "0", including an empty one, all groups are expanded and
            // the button offers Collapse. Only "0" shows the Expand icon and clears
            // App.IfGroupIsExpanded.
            if (ini.Read("List", "General Settings") != "0")
            {
                // This runs on the calling thread right after the redraw thread starts, on the
                // collection just assigned.
                foreach (var i in Ent_ObsColGrpHostListData)
                {
                    i.IsExpanded = true;
                }
                ExpandCollapseIcon.Source = new BitmapImage(new Uri(@"/Resources/collapse-icon.png", UriKind.Relative));
                ExpandCollapseIcon.ToolTip = strings.String_CollapseGroups;
            }
            else
            {
                ExpandCollapseIcon.Source = new BitmapImage(new Uri(@"/Resources/expand-icon.png", UriKind.Relative));
                ExpandCollapseIcon.ToolTip = strings.String_ExpandGroups;
                App.IfGroupIsExpanded = false;
            }
        }
        private void Search_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.IBeam;
        }

        private void Search_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// The below function is used for waiting till service do its driver operation.after driver operation done. it will signal this event.
        /// </summary>
        private void DoWork()
        {
            // Never returns during normal operation. Each signal updates the display driver
            // button, and the loop waits again.
            int iRetryCount = 0;
            while (true)
            {
                try
                {
                    // Opens the named global event if it already exists, or creates it unsignalled
                    // otherwise. If creation fails, the outer catch retries.
                    EventWaitHandle DriverOpDonehandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCBlankHostDriverOperationDone");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("DriverOpDonehandle: Waiting");
                            // Blocks this thread until the event is signalled.
                            DriverOpDonehandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("DriverOpDonehandle Received");
                            // A manual-reset event stays signalled until reset. Without this
                            // reset, the next WaitOne would return at once and the loop would
                            // spin.
                            DriverOpDonehandle.Reset();
                            try
                            {
                                // Reads a fresh IniFile on every signal, so the button shows the
                                // InstallDisplayDriver value as it is after the operation
                                // completes.
                                IniFile riniFile = new IniFile("RPCSettings.ini");
                                // "1" makes the button offer Uninstall, and any other value makes
                                // it offer Install. Either way the label is hidden and the button
                                // shown.
                                if (riniFile.Read("InstallDisplayDriver", "General Settings") == "1")
                                {
                                    // Controls belong to the UI thread, so each update is
                                    // marshalled through Dispatcher.Invoke, which waits until the
                                    // UI thread has run it.
                                    this.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        BlankHostScreenLabel.Visibility = Visibility.Collapsed;
                                        InstallDisplayDriver.Visibility = Visibility.Visible;
                                        InstallDisplayDriver.Content = strings.String_Uninstall;
                                    }));
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        BlankHostScreenLabel.Visibility = Visibility.Collapsed;
                                        InstallDisplayDriver.Visibility = Visibility.Visible;
                                        InstallDisplayDriver.Content = strings.String_Install;
                                    }));
                                }
                                // Re-enables the button and refreshes it once the text is set.
                                this.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    InstallDisplayDriver.IsEnabled = true;
                                    Refresh(InstallDisplayDriver);
                                }));
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        catch (System.Threading.ThreadAbortException ex)
                        {
                            // On thread abort, the handle is closed and the method exits.
                            DriverOpDonehandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at DriverOpDonehandle: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException ex)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Failures while opening the event are retried once a second. The count is
                    // never reset, so the fifth failure in total ends the method and no further
                    // signals are handled.
                    System.Threading.Thread.Sleep(1000);
                    iRetryCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating DriverOpDonehandleReceive event (" + iRetryCount + ") at DriverOpDonehandleReceiveEvent: " + ex.Message);
                    if (iRetryCount >= 5)
                    {
                        break;
                    }
                }
            }
        }
        private void DoPrintDriverWork()
        {
        }
        /// <summary>
        /// used to get the connected viewers
        /// </summary>
        /// <returns></returns>
        public string[] ConnectedViewerNames()
        {
            // Asks for the connected-viewer count first. The list is fetched only when the count
            // is non-empty and not "0".
            var signalStrength = GetClassicAndPerfConnectedViewersCount();
            RPCSuiteLog.WriteLogFile("Connected Viewer Count: " + signalStrength);
            if (signalStrength != "0" && !string.IsNullOrEmpty(signalStrength))
            {
                try
                {
                    var LINESSIZE = GetClassicAndPerfConnectedViewersList();
                    RPCSuiteLog.WriteLogFile("Connected Viewer MAchine List: " + LINESSIZE);
                    if (!String.IsNullOrEmpty(LINESSIZE))
                    {
                        // The dictionary is cleared only when a non-empty list arrives. An empty
                        // list leaves it and App.ViewernamesArray as the previous call left them.
                        MachineListDict.Clear();
                        // Entries are separated by '|' and fields by ','. For example, "x,y|p,q"
                        // gives the pairs (y,x) and (p,q) and the array ["y","q"].
                        var vwrlist = LINESSIZE.Split('|');
                        if (vwrlist != null)
                        {
                            // The array has one slot per '|' piece. Empty pieces, such as one
                            // after a trailing '|', and duplicate pairs leave null slots at their
                            // index.
                            App.ViewernamesArray = new string[vwrlist.Length];
                            for (int i = 0; i < vwrlist.Length; i++)
                            {
                                if (!String.IsNullOrEmpty(vwrlist[i]))
                                {
                                    var vwrListvalues = vwrlist[i].Split(',');
                                    if (vwrListvalues != null)
                                    {
                                        // Skips a pair already in the dictionary, so a repeated
                                        // viewer is stored once.
                                        if (!MachineListDict.Contains(new KeyValuePair<string, string>(vwrListvalues[1], vwrListvalues[0])))
                                        {
                                            MachineListDict.Add(new KeyValuePair<string, string>(vwrListvalues[1], vwrListvalues[0]));
                                            App.ViewernamesArray[i] = vwrListvalues[1];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Returns the shared App.ViewernamesArray, not a copy. When the count is "0"
                    // or empty, the array from the previous call comes back unchanged.
                    return App.ViewernamesArray;
                }
                catch (Exception ex)
                {
                    // An entry without a comma makes index 1 out of range. The error is logged,
                    // and the array is returned as far as it was filled.
                    RPCSuiteLog.WriteLogFile("Exception in parsing ini viewer count value: " + ex.ToString());
                    return App.ViewernamesArray;
                }
            }
            else
            {
                return App.ViewernamesArray;
            }
        }

        /// <summary>
        /// The event is received from service when its remote safe restart
        /// </summary>
        private void WaitForRebootEvent()
        {
            // Blocks forever, showing a tray balloon each time the reboot event is signalled. Any
            // exception is ignored, and the loop starts over by reopening the event.
            while (true)
            {
                try
                {
                    // Opens the named global event, or creates it unsignalled, on every pass of
                    // the loop.
                    EventWaitHandle DriverOpDonehandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCRemoteReboot");
                    RPCSuiteLog.WriteLogFile("Reboot event: Waiting");
                    DriverOpDonehandle.WaitOne();
                    RPCSuiteLog.WriteLogFile("REboot event from service ");
                    // Resets the manual-reset event so the next wait blocks until the next signal.
                    DriverOpDonehandle.Reset();
                    // A new visible tray icon with the information icon is created for each
                    // signal, showing the logged-out title and the admin-reboot text.
                    System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon()
                    {
                        Visible = true,
                        Icon = SystemIcons.Information,
                        BalloonTipTitle = strings.String_LoggedOutOfAccount,
                        BalloonTipText = strings.String_AdminInitiatedReboot
                    };
                    // Asks Windows to show the balloon with a 5000 ms timeout.
                    notifyIcon.ShowBalloonTip(5000);
                }
                catch (Exception ex)
                {

                }
            }
        }
    }
}
