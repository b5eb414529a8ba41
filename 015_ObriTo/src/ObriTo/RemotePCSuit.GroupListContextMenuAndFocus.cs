using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Web.UI.WebControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Forms;

using System.Threading;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Application = System.Windows.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using Mouse = System.Windows.Input.Mouse;
using Cursors = System.Windows.Input.Cursors;
using Button = System.Windows.Controls.Button;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the right-click menu for one computer in the grouped host list by setting
        /// visibility and width properties on its GroupListDataModel. Setting e.Handled to true
        /// stops WPF from opening the menu. This method never resets e.Handled to false, so once it
        /// is set the menu stays closed, and any later lines only change item properties.
        /// </summary>
        private void GroupHostListView_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Cleared so that every opening resolves the clicked item again from the event source
            // instead of reusing the previous one.
            ContextMenuClickedItem = null;
            if (App.IsGroupUser)
            {
                // Group users get their group list fetched again each time before the menu is
                // built. This happens even when DisableContextMenu then suppresses the menu.
                bHostlist_contextmenu_Opened = true;
                lstGroupNameID = FetchGroupsWithHostList(Username);
            }
            if (DisableContextMenu)
            {
                e.Handled = true;
                return;
            }
            string strPasswordAdded = string.Empty;
            try
            {
                if (App.IsSuperAdmin || App.IsSubAdmin)
                {
                    // A right-click with Ctrl, Shift or both held keeps the current
                    // multi-selection untouched. Without those keys, the selection is kept only if
                    // the clicked item is already part of it.
                    if (!((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift)
           | Keyboard.Modifiers == ModifierKeys.Control
           | Keyboard.Modifiers == ModifierKeys.Shift))
                    {
                        if (ContextMenuClickedItem == null)
                        {
                            try
                            {
                                // OriginalSource can be a FrameworkContentElement, such as a text
                                // run, rather than a FrameworkElement. The direct cast then throws
                                // InvalidCastException, and the catch retries it as a content
                                // element. If it is neither, the second cast throws, and the outer
                                // catch only logs the error.
                                ContextMenuClickedItem = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
                            }
                            catch (Exception)
                            {
                                ContextMenuClickedItem = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                            }


                        }
                        if (ContextMenuClickedItem != null)
                        {
                            // A match needs both the same MachineID and the same CurrentGroupName.
                            // An entry for the same machine under a different group does not count
                            // as already selected, and group rows never count.
                            var Subtrick = SelectedNodes.ToList().Any(x => x.MachineID == ContextMenuClickedItem.MachineID && !x.IsGroup && x.CurrentGroupName == ContextMenuClickedItem.CurrentGroupName);
                            if (!Subtrick)
                            {
                                SelectedNodes.Clear();
                                Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                                {
                                    x.Children.ToList().ForEach(y =>
                                    {
                                        y.IsItemSelected = false;
                                        y.IsSelected = false;
                                        y.RenameGrid = System.Windows.Visibility.Collapsed;
                                        y.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        y.ShowFTButton = System.Windows.Visibility.Collapsed;
                                        y.ContextMenuArrowButton = System.Windows.Visibility.Collapsed;
                                        y.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                    });
                                });
                            }
                        }

                    }

                }
                else
                {
                    // Users who are neither super nor sub admin always lose any previous
                    // selection, so their menu acts on the clicked item alone.
                    SelectedNodes.Clear();
                    Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {
                        x.Children.ToList().ForEach(y =>
                        {
                            y.IsItemSelected = false;
                            y.IsSelected = false;
                            y.RenameGrid = System.Windows.Visibility.Collapsed;
                            y.ShowConnectButton = System.Windows.Visibility.Collapsed;
                            y.ShowFTButton = System.Windows.Visibility.Collapsed;
                            y.ContextMenuArrowButton = System.Windows.Visibility.Collapsed;
                            y.ShowKeyButton = System.Windows.Visibility.Collapsed;
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error when opening context menu ,Error : " + ex.Message);
            }


            // Without permission to move computers, the selection is cleared for group rows as
            // well, so no multi-item action can start from this menu.
            if (!CanMoveComputers)
            {
                SelectedNodes.Clear();
                Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                {
                    x.IsSelected = false;
                });
                Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                {
                    x.Children.ToList().ForEach(y =>
                    {
                        y.IsItemSelected = false;
                        y.IsSelected = false;
                        y.RenameGrid = System.Windows.Visibility.Collapsed;
                        y.ShowConnectButton = System.Windows.Visibility.Collapsed;
                        y.ShowFTButton = System.Windows.Visibility.Collapsed;
                        y.ContextMenuArrowButton = System.Windows.Visibility.Collapsed;
                        y.ShowKeyButton = System.Windows.Visibility.Collapsed;
                    });
                });
            }


            // Group rows are always deselected, whatever the role.
            Ent_ObsColGrpHostListData.ToList().ForEach(x => x.IsSelected = false);

            strPasswordAdded = ini.Read("AccountStatus", "General Settings");

            string MyPcHostCount = string.Empty;
            MyPcHostCount = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // The menu is built only when AccountStatus is not "S" and the current user's
            // FreeTrailDays is not "0". An empty FreeTrailDays value passes, because only "0"
            // blocks. The user's section name is itself read from the DesktopIconClick section.
            if ((strPasswordAdded != "S" || string.IsNullOrEmpty(strPasswordAdded)) && MyPcHostCount != "0")
            {
                ContextMenuClickedItem = (e.OriginalSource as FrameworkElement)?.DataContext as GroupListDataModel;
                if (ContextMenuClickedItem == null)
                {
                    try
                    {
                        ContextMenuClickedItem = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
                    }
                    catch (Exception)
                    {
                        ContextMenuClickedItem = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                    }


                }
                // Rows without a MachineName, such as group headers, get no menu.
                if (ContextMenuClickedItem != null && !string.IsNullOrEmpty(ContextMenuClickedItem.MachineName))
                {
                    IsListItemClicked = true;
                    if (ContextMenuClickedItem == null)
                    {
                        Grid borderGaID = (e.OriginalSource as Border).DataContext as Grid;
                        if (borderGaID != null)
                        {
                            ContextMenuClickedItem = borderGaID.DataContext as GroupListDataModel;
                            if (ContextMenuClickedItem == null)
                            {
                                e.Handled = true;
                                return;
                            }
                        }
                    }

                    // The clicked item is marked selected and remembered as lastHeldItem. Its
                    // Connect and file-transfer buttons are hidden while the menu is open.
                    ContextMenuClickedItem.IsItemSelected = true;
                    ContextMenuClickedItem.IsSelected = true;
                    if (lastHeldItem != ContextMenuClickedItem)
                    {
                        lastHeldItem = ContextMenuClickedItem;
                        lastHeldItem.IsItemSelected = true;
                        lastHeldItem.ShowConnectButton = System.Windows.Visibility.Collapsed;
                        lastHeldItem.ShowFTButton = System.Windows.Visibility.Collapsed;
                        if (lastHeldItem.IsOnline)
                        {
                            lastHeldItem.IsItemSelected = true;
                        }
                    }
                    // Hover buttons are hidden on every host in the complete list, so only the
                    // menu stays on screen.
                    foreach (GroupListDataModel dp in CompleteHostList)
                    {
                        dp.ShowConnectButton = System.Windows.Visibility.Collapsed;
                        dp.ShowFTButton = System.Windows.Visibility.Collapsed;
                        dp.ContextMenuArrowButton = System.Windows.Visibility.Collapsed;
                        dp.ShowKeyButton = System.Windows.Visibility.Collapsed;
                    }


                    // For MachineOS 1 the dots are stripped from HostOSDetail before parsing, so
                    // "6.1" becomes 61 and "10.0" becomes 100. Convert.ToInt32 throws
                    // FormatException if what remains is not numeric, unlike the TryParse used for
                    // the host version below.
                    int iHostOS = ContextMenuClickedItem.MachineOS, HostMajorBuildNumber = 0;
                    if (iHostOS == 1)
                    {
                        HostMajorBuildNumber = Convert.ToInt32(ContextMenuClickedItem.HostOSDetail.Replace(".", ""));
                    }

                    // Both reboot entries start hidden, and only the version checks below can show
                    // them again.
                    ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                    ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                    // The host version is compared as a dot-free integer: "7.6.15" becomes 7615,
                    // which passes the check of more than 7614. A version that does not parse
                    // leaves 0, which fails both the 769 and the 7614 checks, so no reboot entries
                    // are offered. Any version of 7.7 or above, whatever its digit count, is set to
                    // the largest value and passes every version check.
                    string strVersion = ContextMenuClickedItem.HostVersion.Replace(".", "");
                    int version = 0;
                    int.TryParse(strVersion, out version);
                    Version ParsedHostVersion;
                    if (Version.TryParse(ContextMenuClickedItem.HostVersion, out ParsedHostVersion) && ParsedHostVersion >= new Version(7, 7))
                    {
                        version = int.MaxValue;
                    }
                    if (ContextMenuClickedItem == null)
                    {
                        e.Handled = true;
                    }
                    // For status 2 on an enterprise plan, admins get a narrow menu, width 100,
                    // with Assign Group only. Everyone else gets no menu. On other plans the menu
                    // is suppressed unless the item is marked as SelfComputer.
                    if (ContextMenuClickedItem.MachineStatus == 2)
                    {
                        if (GetUserPlanTye() == "enterprise")
                        {
                            if (App.IsSuperAdmin || App.IsSubAdmin)
                            {
                                ContextMenuClickedItem.ContextMenuAssignGroupWidth = 100;
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                                ContextMenuClickedItem.ShowContextMenuLineSeparator = Visibility.Collapsed;
                            }
                            else
                            {
                                e.Handled = true;
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            if (ContextMenuClickedItem.SelfComputer == 0)
                            {
                                e.Handled = true;
                            }
                        }
                    }
                    // For status 0 every per-computer action is hidden. Only Assign Group
                    // (enterprise admins, including group sub-admins) and Remove (not for
                    // sub-admins or sub-users) can remain.
                    if (ContextMenuClickedItem.MachineStatus == 0)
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
                        if (GetUserPlanTye() == "enterprise")
                        {
                            if (App.IsSuperAdmin || App.IsSubAdmin || App.IsGroupSubAdmin)
                            {
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                e.Handled = true;
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                            }
                        }

                        if (!App.IsSubAdmin)
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                        }

                        if (App.IsSubUser || App.IsSubAdmin)
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuLineSeparator = Visibility.Collapsed;

                        }
                    }
                    else
                    {

                        // The menu is suppressed only when both flags are set and Rename is also
                        // unavailable. TrickPopup marks that Personal Key is hidden because the
                        // item is not this computer. TrickRename marks that Remove is hidden on a
                        // non-enterprise plan. Together with no Rename, no entry would be left to
                        // show.
                        bool TrickRename = false;
                        bool TrickPopup = false;

                        #region Machine Status 1
                        if (ContextMenuClickedItem.MachineStatus == 1)
                        {
                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                            ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                            // The MAC-based ID is worked out once and stored under "ID" in General
                            // Settings. Later openings reuse the stored value. An empty result is
                            // not stored, so it is tried again on the next opening.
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

                            if (iHostOS == 2)
                            {
                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                            }

                            // This computer is recognised only when MachineID equals the cached
                            // MACID and ConnectionStatus matches this exact text. The text uses a
                            // typographic apostrophe (’), so a status string written with a
                            // straight apostrophe will not match and the item is treated as
                            // another computer.
                            if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                            {
                                ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;
                                // When AllowPasswordChange is "1" the header offers to edit the
                                // key. For the listed plan names, compared in lower case, it
                                // offers to change the personal key instead.
                                if (ContextMenuClickedItem.AllowPasswordChange == "1")
                                {
                                    ContextMenuClickedItem.ContextMenuHeader = "    " + Properties.strings.String_EditKey;
                                    string UserName = ini.Read("Username", "DesktopIconClick");
                                    string PlanName = ini.Read("plan_desc", UserName);
                                    if (PlanName.ToLower() == "free" || PlanName.ToLower() == "team" || PlanName.ToLower() == "consumer/soho" || PlanName.ToLower() == "consumer" || PlanName.ToLower() == "soho")
                                    {
                                        ContextMenuClickedItem.ContextMenuHeader = Properties.strings.String_ChangePK;
                                    }
                                }
                                else
                                {
                                    if (!App.IsUser)
                                    {
                                        ContextMenuClickedItem.ContextMenuHeader = " " + Properties.strings.String_SetPersonalKey;
                                    }
                                    else
                                    {
                                        ContextMenuClickedItem.ContextMenuHeader = Properties.strings.String_ChangePK;
                                    }
                                }


                                ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Visible;
                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                                if (App.IsSuperAdmin)
                                {
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                if (iHostOS == 2)
                                {
                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                    ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;

                                    // Hosts with OS 2 need a version above 769 to be offered a
                                    // remote reboot. They only ever get the plain reboot entry,
                                    // never the safe-mode one.
                                    if (version > 769)
                                    {
                                        ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                        string RemoteReboot = string.Empty;
                                        RemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                        // The per-user RemoteReboot setting allows reboot when it
                                        // is empty or "1". Any other value hides the reboot
                                        // entries.
                                        if (string.IsNullOrEmpty(RemoteReboot) || RemoteReboot == "1")
                                        {
                                            if (ContextMenuClickedItem.MachineStatus != 0)
                                            {
                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {
                                            ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                                        }
                                    }
                                }
                                else if (version > 7614 && HostMajorBuildNumber >= 61)
                                {
                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                    ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;

                                    string RemoteReboot = string.Empty;
                                    RemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                    if (string.IsNullOrEmpty(RemoteReboot) || RemoteReboot == "1")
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
                                    if (App.IsSuperAdmin)
                                    {
                                        ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                                    }
                                }
                                else
                                {
                                    ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                    ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                    ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                                    ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                    ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;

                                }
                                ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Collapsed;
                                TrickPopup = true;
                            }
                        }
                        #endregion
                        #region machine status 2
                        else
                        {
                            // This branch handles status 2 and any other status that is neither 0
                            // nor 1.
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

                                ContextMenuPersonalKey.Header=Properties.strings.String_ChangePK;

                                ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Visible;
                                if (App.IsSuperAdmin)
                                {
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                                }
                                if (ContextMenuClickedItem.MachineStatus == 2)
                                {
                                    ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("ContextMenuPersonalKey - Collapsed - ContextMenuClickedItem.MachineID != MACID]");
                                ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                                ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;

                                ContextMenuClickedItem.ShowPersonalkeyContextMenu = System.Windows.Visibility.Collapsed;
                                TrickPopup = true;
                            }
                        }
                        #endregion

                        #region Common popup
                        // Remove is offered only to non-sub-admins and never for status 2. When it
                        // is hidden on a non-enterprise plan, TrickRename is set for the
                        // suppression check below.
                        if (!App.IsSubAdmin && ContextMenuClickedItem.MachineStatus != 2)
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                            if (GetUserPlanTye() != "enterprise")
                            {
                                TrickRename = true;
                            }

                        }

                        // Rename is offered only while the inline rename grid is closed and the
                        // item allows renaming.
                        if (ContextMenuClickedItem.RenameGrid == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.AllowRename)
                        {
                            ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Collapsed;
                            if (TrickRename && TrickPopup)
                            {
                                e.Handled = true;
                            }
                        }

                        if (App.IsSubUser || App.IsSubAdmin)
                        {
                            ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                        }

                        if (App.IsSubUser)
                        {
                            ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Collapsed;
                        }
                        #endregion
                    }

                    #region Group Menu
                    // This enterprise decision overrides the Assign Group visibility set by the
                    // status branches above. Only super and sub admins who can move computers keep
                    // it. That includes removing it for IsGroupSubAdmin, which was granted it for
                    // status 0.
                    if (GetUserPlanTye() == "enterprise")
                    {
                        if (App.IsSuperAdmin || App.IsSubAdmin)
                        {
                            if (CanMoveComputers)
                            {
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                        }
                    }
                    #endregion
                    // Group rows are dropped from the selection so the count below covers machines
                    // only. The loop walks a copy, so removing from SelectedNodes during it is
                    // allowed.
                    SelectedNodes.ToList().ForEach(x =>
                    {
                        if (x.IsGroup)
                        {
                            x.IsSelected = false;
                            SelectedNodes.Remove(x);
                        }
                    });
                    // With more than one machine selected, only Assign Group can remain, and only
                    // for enterprise admins, at width 100. On other plans the menu is suppressed.
                    if (SelectedNodes.Count > 1)
                    {
                        ContextMenuClickedItem.ShowContextMenuRemoteReboot = System.Windows.Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = System.Windows.Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRename = System.Windows.Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuLineSeparator = System.Windows.Visibility.Collapsed;

                        if (GetUserPlanTye() == "enterprise")
                        {
                            if (App.IsSuperAdmin || App.IsSubAdmin)
                            {
                                ContextMenuClickedItem.ContextMenuAssignGroupWidth = 100;
                                ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Visible;
                            }
                        }
                        else
                        {
                            e.Handled = true;
                        }

                    }
                    // Sub-users get no menu for MachineOS 6 hosts. When such a host has status 1,
                    // the Connect button is shown in place of the menu.
                    if (ContextMenuClickedItem.MachineOS == 6 && App.IsSubUser)
                    {
                        e.Handled = true;
                        if (ContextMenuClickedItem.MachineStatus == 1)
                        {
                            ContextMenuClickedItem.ShowConnectButton = System.Windows.Visibility.Visible;
                        }
                    }
                }
                else
                {
                    e.Handled = true;
                }


                // This is the final guard: without CanMoveComputers, Assign Group is never shown,
                // whatever the branches above decided.
                if (ContextMenuClickedItem != null && ContextMenuClickedItem.ShowContextMenuAssignGroup == System.Windows.Visibility.Visible && !CanMoveComputers)
                {
                    ContextMenuClickedItem.ShowContextMenuAssignGroup = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                // bPopupOpned stops a second upgrade box from opening on top of an existing one.
                // The main window is dimmed while the modal dialog is up and restored after
                // ShowDialog returns.
                if (!bPopupOpned)
                {
                    UpgradeBox upgrade_obj = new UpgradeBox(this);
                    upgrade_obj.Owner = this;
                    upgrade_obj.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.3;
                    upgrade_obj.ShowDialog();
                    upgrade_obj.Opacity = 1;
                    this.Opacity = 1;
                }
                e.Handled = true;
            }
        }

        #region Main window UI related functions.
        /// <summary>
        /// Focusing Options also puts the close and help icons back to their normal images.
        /// </summary>
        private void optionsToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/help.png", UriKind.Relative));
            SettingsIcon.Source = new BitmapImage(new Uri("/Resources/setting_hover.png", UriKind.Relative));
        }

        private void optionsToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            SettingsIcon.Source = new BitmapImage(new Uri("/Resources/setting.png", UriKind.Relative));
        }

        /// <summary>
        /// Focusing this item shows the minimize hover image and puts the close icon back to
        /// normal.
        /// </summary>
        private void toolStripMenuItem3_GotFocus(object sender, RoutedEventArgs e)
        {
            MinimizeIcon.Source = new BitmapImage(new Uri("/Resources/windowsminimize_button-hvr.png", UriKind.Relative));
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void toolStripMenuItem3_LostFocus(object sender, RoutedEventArgs e)
        {
            MinimizeIcon.Source = new BitmapImage(new Uri("/Resources/windowsminimize_button.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        /// <summary>
        /// Refresh restarts the web socket on a new STA thread. A restart thread that is still
        /// running is aborted first, so only one runs at a time. The wait cursor covers only this
        /// setup, because the restart itself runs in the background.
        /// </summary>
        private void RefreshIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                try
                {
                    TobeRenamedList.Clear();

                    if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                    {
                        RestartWebSocketThread.Abort();
                    }
                    RestartWebSocketThread = new System.Threading.Thread(RestartWebSocket);
                    RestartWebSocketThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    RestartWebSocketThread.Start();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ group_update case [" + ex.ToString() + "]");
                }
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                // The pending connection-attempt list and updatingConnectionStatus are reset so
                // that status updates start over after the restart.
                OnlineHoststryingConnection.Clear();
                updatingConnectionStatus = false;

                RefreshIcon.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception : RefreshIcon_MouseDown : " + ex?.ToString());
            }
        }

        internal void hostHostDesc_GotFocus(object sender, RoutedEventArgs e)
        {
            HostNameDisplayText.Visibility = System.Windows.Visibility.Visible;
            KeyDescription.Visibility = System.Windows.Visibility.Hidden;
        }

        internal void hostHostDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            HostDescriptionLabelDisplay();
        }

        /// <summary>
        /// Text made up only of whitespace counts as empty, so the label is not shown for it.
        /// </summary>
        private void HostDescriptionLabelDisplay()
        {
            if (hostHostDesc.Text.Trim() != string.Empty)
                HostNameDisplayText.Visibility = System.Windows.Visibility.Visible;
        }

        internal void hostHostKey_GotFocus(object sender, RoutedEventArgs e)
        {
            HostKeyDisplayText.Visibility = System.Windows.Visibility.Visible;
            KeyDescription.Visibility = System.Windows.Visibility.Hidden;
        }

        internal void hostHostKey_LostFocus(object sender, RoutedEventArgs e)
        {
            HostKeyLabelDisplay();
        }

        /// <summary>
        /// Password made up only of whitespace counts as empty, so the label is not shown for it.
        /// </summary>
        private void HostKeyLabelDisplay()
        {
            if (hostHostKey.Password.Trim() != string.Empty)
                HostKeyDisplayText.Visibility = System.Windows.Visibility.Visible;
        }

        internal void hostHostKeyConfirm_GotFocus(object sender, RoutedEventArgs e)
        {
            ConfirmKeyDisplayText.Visibility = System.Windows.Visibility.Visible;
            KeyDescription.Visibility = System.Windows.Visibility.Hidden;
        }

        internal void hostHostKeyConfirm_LostFocus(object sender, RoutedEventArgs e)
        {
            ConfirmKeyLabelDisplay();
        }

        /// <summary>
        /// Pressing Enter in the confirm-key box submits. The finally block puts the cursor back
        /// even if EnableRemoteAccess throws.
        /// </summary>
        internal void hostHostKeyConfirm_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                try
                {
                    EnableRemoteAccess();
                }
                finally
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        private void ConfirmKeyLabelDisplay()
        {
            if (hostHostKeyConfirm.Password.Trim() != string.Empty)
                ConfirmKeyDisplayText.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion

        #region Functions CB Message
        /// <summary>
        /// Starts the service stop on a separate thread, then blocks the calling thread for 5 s
        /// without joining it. The method returns after that delay whether or not the stop has
        /// finished, and the window does not respond while it sleeps.
        /// </summary>
        public void StopRemotePCService()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            Thread tServies = new Thread(new ThreadStart(StopRPCServiceThread));
            if (tServies != null)
            {
                tServies.Start();
            }
            System.Threading.Thread.Sleep(5000);
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        #endregion

    }
}
