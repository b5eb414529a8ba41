using RemotePCSuite.Commands;
using RemotePCSuite.Helpers;
using RemotePCSuite.Models;
using RemotePCSuite.Remote_PC_Service;
using RemotePCSuite.Zoho;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using Microsoft.Win32;
using RemotePCSuite.MemberShip;
using System.Windows.Controls.Primitives;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using GalaSoft.MvvmLight.Command;
using System.Security;
using System.Management.Instrumentation;
using System.Windows.Interactivity;
using System.Windows.Threading;
using System.Web;
using WebSocketSharp;

namespace ObriTo
{
    using ObriTo;
    using System.CodeDom.Compiler;
    using System.Windows.Markup;

    public partial class RemotePCSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Decides whether the host list's context menu opens and which items it shows. Setting
        /// e.Handled to true cancels the menu. The visibility and width values are written onto the
        /// clicked GroupListDataModel, which the menu binds to.
        /// </summary>
        private void GroupHostListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Cleared on every opening so the clicked item is resolved again and never carried
            // over from the previous right-click.
            ContextMenuClickedItem = null;

            // When DisableContextMenu is true, the menu is suppressed before any selection state
            // is touched.
            if (DisableContextMenu == true)
            {
                e.Handled = true;
                return;
            }

            string IsAccountStatus = string.Empty;
            string IsFreeTrailDays;
            try
            {

                if (App.IsSuperAdmin == true || App.IsSubAdmin == true)
                {
                    // Admins holding Ctrl, Shift or both keep their current multi-selection, so
                    // several computers can be assigned to a group at once. Only a plain
                    // right-click resets the selection.
                    if (!((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift) ||
                        Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift))
                    {

                        if (ContextMenuClickedItem == null)
                        {
                            try
                            {
                                // OriginalSource can be a FrameworkContentElement rather than a
                                // FrameworkElement, for example text inside a template. In that
                                // case the direct cast throws InvalidCastException and the catch
                                // block reads DataContext through the other base type.
                                ContextMenuClickedItem = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
                            }
                            catch (Exception ex)
                            {
                                ContextMenuClickedItem = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                            }
                        }

                        // When the right-clicked computer is not already part of the selection,
                        // the selection is cleared so the menu acts on that computer alone. If it
                        // is already selected, the whole selection is kept.
                        if (ContextMenuClickedItem != null && !SelectedNodes.ToList().Any((GroupListDataModel x) => x.MachineID == ContextMenuClickedItem.MachineID && x.IsGroup == false && x.CurrentGroupName == ContextMenuClickedItem.CurrentGroupName))
                        {
                            // The list is cleared first and the per-child flags are reset
                            // afterwards, so no child is left marked as selected while absent from
                            // SelectedNodes.
                            SelectedNodes.Clear();

                            Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                            {

                                x.Children.ToList().ForEach(y =>
                                {
                                    y.IsItemSelected = false;
                                    y.IsSelected = false;
                                    y.RenameGrid = Visibility.Collapsed;
                                    y.ShowConnectButton = Visibility.Collapsed;
                                    y.ShowFTButton = Visibility.Collapsed;
                                    y.ContextMenuArrowButton = Visibility.Collapsed;
                                    y.ShowKeyButton = Visibility.Collapsed;
                                });
                            });

                        }
                    }
                }

                else
                {

                    // Users who are neither super admin nor sub-admin never keep a
                    // multi-selection. Every right-click starts from an empty selection.
                    SelectedNodes.Clear();

                    Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {

                        x.Children.ToList().ForEach(y =>
                        {
                            y.IsItemSelected = false;
                            y.IsSelected = false;
                            y.RenameGrid = Visibility.Collapsed;
                            y.ShowConnectButton = Visibility.Collapsed;
                            y.ShowFTButton = Visibility.Collapsed;
                            y.ContextMenuArrowButton = Visibility.Collapsed;
                            y.ShowKeyButton = Visibility.Collapsed;
                        });
                    });

                }

            }
            catch (Exception ex)
            {
                // Selection errors are only logged. Menu building continues below with whatever
                // selection state was reached.
                RPCSuiteLog.WriteLogFile("Error when opening context menu ,Error : " + ex.Message);
            }

            // Without permission to move computers, multi-selection serves no purpose here. Both
            // group rows and computer rows are cleared.
            if (CanMoveComputers == false)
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
                        y.RenameGrid = Visibility.Collapsed;
                        y.ShowConnectButton = Visibility.Collapsed;
                        y.ShowFTButton = Visibility.Collapsed;
                        y.ContextMenuArrowButton = Visibility.Collapsed;
                        y.ShowKeyButton = Visibility.Collapsed;
                    });
                });
            }
            // Group rows are always deselected, so a group header never stays highlighted next to
            // the clicked computer.
            Ent_ObsColGrpHostListData.ToList().ForEach(x =>
            {

                x.IsSelected = false;
            });

            // The menu is built only when AccountStatus is anything other than "S". An empty value
            // also passes this test; otherwise the upgrade dialog is shown instead.
            IsAccountStatus = ini.Read("AccountStatus", "General Settings");

            IsFreeTrailDays = string.Empty;

            // The section name is the username stored under DesktopIconClick, so the trial-days
            // value is read per user.
            IsFreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));




            // The IsNullOrEmpty half adds nothing, because an empty string already differs from
            // "S".
            if (IsAccountStatus != "S" || string.IsNullOrEmpty(IsAccountStatus))
            {
                // A trial-days value of exactly "0" shows the upgrade dialog. An empty or missing
                // value does not.
                if (IsFreeTrailDays != "0")
                {



                    // The "as" cast yields null for a non-FrameworkElement source. The fallback
                    // below then retries through FrameworkContentElement.
                    ContextMenuClickedItem = (e.OriginalSource as FrameworkElement)?.DataContext as GroupListDataModel;


                    if (ContextMenuClickedItem == null)
                    {
                        try
                        {
                            ContextMenuClickedItem = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;
                        }
                        catch (Exception ex)
                        {
                            ContextMenuClickedItem = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                        }
                    }

                    // Rows without a MachineName get no menu at all; see the matching else branch,
                    // which sets e.Handled.
                    if (ContextMenuClickedItem != null && !string.IsNullOrEmpty(ContextMenuClickedItem.MachineName))
                    {
                        IsListItemClicked = true;
                        int MyPCOS;
                        int Hostos;
                        int hostver;

                        if (ContextMenuClickedItem == null)
                        {
                            var Item = (e.OriginalSource as Border).DataContext as Grid;
                            if (Item is Grid)
                            {
                                ContextMenuClickedItem = Item.DataContext as Models.GroupListDataModel;
                                if (ContextMenuClickedItem == null)
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }

                        ContextMenuClickedItem.IsItemSelected = true;
                        ContextMenuClickedItem.IsSelected = true;

                        // lastHeldItem remembers the most recently right-clicked computer. Its
                        // hover buttons are hidden only when the target changes.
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

                        // The hover buttons are hidden on every host, not just the clicked one, so
                        // no other row keeps its Connect or FT button while the menu is open.
                        foreach (Models.GroupListDataModel Item in CompleteHostList)
                        {
                            Item.ShowConnectButton = Visibility.Collapsed;
                            Item.ShowFTButton = Visibility.Collapsed;
                            Item.ContextMenuArrowButton = Visibility.Collapsed;
                            Item.ShowKeyButton = Visibility.Collapsed;
                        }

                        MyPCOS = this.ContextMenuClickedItem.MachineOS;
                        Hostos = 0;
                        // The host OS detail is read only when MachineOS is 1. Dots are removed
                        // before the value is parsed, so "6.1" becomes 61 and is compared with 61
                        // further down. Convert.ToInt32 throws on a value that is not numeric once
                        // the dots are gone.
                        if (MyPCOS == 1)
                        {
                            Hostos = Convert.ToInt32(this.ContextMenuClickedItem.HostOSDetail.Replace(".", ""));
                        }
                        ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                        ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                        // The host version is flattened the same way, so "7.6.15" becomes 7615. If
                        // TryParse fails, hostver stays 0 and the version-gated reboot items stay
                        // hidden. Any version of 7.7 or above, whatever its digit count, is set to
                        // the largest value and passes every version check.
                        string Ver = ContextMenuClickedItem.HostVersion.Replace(".", "");
                        hostver = 0;
                        int.TryParse(Ver, out hostver);                        
                        Version ParsedHostVersion;
                        if (Version.TryParse(ContextMenuClickedItem.HostVersion, out ParsedHostVersion) && ParsedHostVersion >= new Version(7, 7))
                        {
                            hostver = int.MaxValue;
                        }
                        if (ContextMenuClickedItem == null)
                        {
                            e.Handled = true;
                        }

                        // Status 2 on an enterprise plan lets super admins and sub-admins assign a
                        // group using the narrow width of 100. For other users the menu is
                        // cancelled. Outside enterprise, the menu is cancelled only for the user's
                        // own computer.
                        if (ContextMenuClickedItem.MachineStatus == 2)
                        {
                            if (GetUserPlanTye() == "enterprise")
                            {
                                if (App.IsSuperAdmin == true || App.IsSubAdmin == true)
                                {
                                    this.ContextMenuClickedItem.ContextMenuAssignGroupWidth = 100;
                                    this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;
                                    this.ContextMenuClickedItem.ShowContextMenuLineSeparator = Visibility.Collapsed;
                                }
                                else
                                {
                                    e.Handled = true;
                                    this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                if (this.ContextMenuClickedItem.SelfComputer == Visibility.Visible)
                                    e.Handled = true;
                            }

                        }

                        // Status 0 hides every item except Remove and, for enterprise admins,
                        // Assign group. All item widths are set to 150.
                        if (ContextMenuClickedItem.MachineStatus == 0)
                        {
                            this.ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                            this.ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                            this.ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                            this.ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                            this.ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                            this.ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;

                            this.ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Collapsed;
                            this.ContextMenuClickedItem.ShowContextMenuRename = Visibility.Collapsed;
                            this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                            this.ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                            this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                            if (GetUserPlanTye() == "enterprise")
                            {
                                if (App.IsSuperAdmin == true || App.IsSubAdmin == true)
                                {
                                    this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;
                                }
                                else
                                {
                                    e.Handled = true;
                                    this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                                }
                            }
                            // Remove is offered only to users who are not sub-admins. The check
                            // that follows also hides it for sub-users.
                            if (!App.IsSubAdmin)
                                this.ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Visible;
                            else
                                this.ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                            if (App.IsSubUser == true || App.IsSubAdmin == true)
                            {
                                this.ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                                this.ContextMenuClickedItem.ShowContextMenuLineSeparator = Visibility.Collapsed;
                            }

                        }
                        else
                        {
                            // RemoveUnwanted is set when the clicked row is not this computer.
                            // SkipV is set when Remove is hidden outside an enterprise plan. If
                            // both are set and Rename is also hidden, nothing is left to show, so
                            // the menu is cancelled.
                            bool RemoveUnwanted = false;
                            bool SkipV = false;

                            if (ContextMenuClickedItem.MachineStatus == 1)
                            {
                                this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                this.ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                // This computer's ID is cached in the ini file under "ID". It is
                                // computed from the MAC address only when the cached value is
                                // empty, and written back only when the computed value is
                                // non-empty.
                                if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                                {
                                    MACID = GetMACAddress(MACID);
                                    if (!string.IsNullOrEmpty(MACID))
                                    {
                                        ini.Write("ID", MACID, "General Settings");
                                    }
                                }
                                else
                                {
                                    MACID = ini.Read("ID", "General Settings").Trim();
                                }
                                if (MyPCOS == 2)
                                {
                                    this.ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                }
                                // The current computer is recognised by the ID match together with
                                // an exact match on the status text, including its typographic
                                // apostrophe. Any change to that text breaks the Personal key
                                // item.
                                if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                                {
                                    this.ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;
                                    // The header depends on AllowPasswordChange. When it is "1",
                                    // the header offers edit/remove, except on the listed smaller
                                    // plans, which get "Change". The plan name is compared in
                                    // lower case.
                                    if (ContextMenuClickedItem.AllowPasswordChange == "1")
                                    {
                                        this.ContextMenuClickedItem.ContextMenuHeader = "    Edit/Remove Personal key";

                                        string username = ini.Read("Username", "DesktopIconClick");
                                        string planDescription = ini.Read("plan_desc", username);

                                        if (planDescription.ToLower() == "free" || planDescription.ToLower() == "team" ||
                                            planDescription.ToLower() == "consumer/soho" || planDescription.ToLower() == "consumer" ||
                                            planDescription.ToLower() == "soho")
                                        {
                                            this.ContextMenuClickedItem.ContextMenuHeader = "    Change Personal key";
                                        }
                                    }
                                    else
                                    {
                                        // When AllowPasswordChange is not "1", non-user roles get
                                        // "Set" and the user role gets "Change".
                                        if (!App.IsUser)
                                        {
                                            this.ContextMenuClickedItem.ContextMenuHeader = "    Set Personal key";
                                        }
                                        else
                                        {
                                            this.ContextMenuClickedItem.ContextMenuHeader = "    Change Personal key";
                                        }
                                    }
                                    this.ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Visible;
                                    this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                    this.ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                    if (App.IsSuperAdmin)
                                    {
                                        this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;
                                    }
                                    else
                                    {
                                        this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                                    }

                                }
                                else 
                                {
                                    // For MachineOS 2, only the plain Remote Reboot item is ever
                                    // offered. It requires hostver above 769; for example, "7.7.0"
                                    // gives 770.
                                    if (MyPCOS == 2)
                                    {
                                        this.ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                        this.ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                        this.ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                        this.ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;
                                        if(hostver > 769)
                                        {
                                            this.ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                            string RemoteReboot = string.Empty;
                                            RemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                            // An empty RemoteReboot setting counts as enabled, the
                                            // same as "1". Only another explicit value hides the
                                            // reboot items.
                                            if (string.IsNullOrEmpty(RemoteReboot) || RemoteReboot == "1")
                                            {
                                                if (ContextMenuClickedItem.MachineStatus != 0)
                                                {
                                                    this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Visible;
                                                }
                                                else
                                                {
                                                    this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                                }
                                            }
                                            else
                                            {
                                                this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                            }
                                        }
                                    
                                    }
                                    else if (hostver > 7614 && Hostos >= 61)
                                    {
                                        this.ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                        this.ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                        this.ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                        this.ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                        this.ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                        this.ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;
                                        string RemoteReboot = string.Empty;
                                        RemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                        if (string.IsNullOrEmpty(RemoteReboot) || RemoteReboot == "1")
                                        {
                                            if (ContextMenuClickedItem.MachineStatus != 0)
                                            {
                                                this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Visible;
                                                this.ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Visible;
                                            }
                                            else
                                            {
                                                this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                                this.ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {
                                            this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                                            this.ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                                        }
                                        if (App.IsSuperAdmin)
                                        {
                                            this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;
                                        }
                                        else
                                        {
                                            this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                                        }
                                    }
                                    else
                                    {
                                        this.ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                        this.ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                        this.ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                        this.ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                                        this.ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                        this.ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;
                                    }

                                    // Personal key is offered only on the computer the app runs
                                    // on, so it is hidden for every other computer.
                                    this.ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Collapsed;
                                    RemoveUnwanted = true;
                                }
                            }
                            else
                            {

                                if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                                {
                                    MACID = GetMACAddress(MACID);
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
                                    this.ContextMenuClickedItem.ContextMenuRemoveWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuRenameWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 200;
                                    this.ContextMenuClickedItem.ContextMenuAssignGroupWidth = 200;
                                    // This branch writes the header onto the named menu item,
                                    // whereas the status-1 branch writes it onto the model's
                                    // ContextMenuHeader.
                                    ContextMenuPersonalKey.Header = "    Change Personal key";
                                    this.ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Visible;
                                    if (App.IsSuperAdmin)
                                    {
                                        this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;
                                    }
                                    else
                                    {
                                        this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                                    }
                                    // Personal key is not offered for status 2, even on this
                                    // computer.
                                    if (this.ContextMenuClickedItem.MachineStatus == 2)
                                    {
                                        this.ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Collapsed;
                                    }
                                }
                                else
                                {
                                    ObriTo.RPCSuiteLog.WriteLogFile("ContextMenuPersonalKey - Collapsed - ContextMenuClickedItem.MachineID != MACID]");

                                    this.ContextMenuClickedItem.ContextMenuRemoveWidth = 150;
                                    this.ContextMenuClickedItem.ContextMenuRenameWidth = 150;
                                    this.ContextMenuClickedItem.ContextMenuPersonalKeyWidth = 150;
                                    this.ContextMenuClickedItem.ContextMenuRemoteRebootSafeWidth = 150;
                                    this.ContextMenuClickedItem.ContextMenuRemoteRebootWidth = 150;
                                    this.ContextMenuClickedItem.ContextMenuAssignGroupWidth = 150;
                                    this.ContextMenuClickedItem.ShowPersonalkeyContextMenu = Visibility.Collapsed;
                                    RemoveUnwanted = true;
                                }
                            }

                            // Remove is hidden for sub-admins and for status 2. Outside an
                            // enterprise plan, this also marks the menu as a candidate for
                            // cancellation.
                            if (!App.IsSubAdmin && ContextMenuClickedItem.MachineStatus != 2)
                                this.ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Visible;
                            else
                            {
                                this.ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                                if (GetUserPlanTye() != "enterprise")
                                {
                                    SkipV = true;
                                }
                            }
                            // Rename is not offered while the inline rename grid is already open
                            // for this row.
                            if (this.ContextMenuClickedItem.RenameGrid == Visibility.Collapsed && ContextMenuClickedItem.AllowRename == true)
                            {
                                this.ContextMenuClickedItem.ShowContextMenuRename = Visibility.Visible;
                            }
                            else
                            {
                                this.ContextMenuClickedItem.ShowContextMenuRename = Visibility.Collapsed;
                                if (SkipV && RemoveUnwanted)
                                {
                                    e.Handled = true;
                                }
                            }
                            if (App.IsSubUser == true || App.IsSubAdmin == true)
                            {
                                this.ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                            }
                            if (App.IsSubUser)
                            {
                                this.ContextMenuClickedItem.ShowContextMenuRename = Visibility.Collapsed;
                            }
                        }

                        // On an enterprise plan, this final pass decides Assign group from the
                        // role and CanMoveComputers, overriding what the branches above set.
                        if (GetUserPlanTye() == "enterprise")
                        {
                            if (App.IsSuperAdmin == true || App.IsSubAdmin == true)
                            {
                                if (CanMoveComputers == true)
                                {
                                    this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;                                    
                                }
                                else
                                {
                                    this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;

                                }
                            }
                            else
                            {
                                this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                            }
                        }
                    
                         //Remove groups from source to avoid rename,remove etc.

                        SelectedNodes.ToList().ForEach(x => { if (x.IsGroup == true) { x.IsSelected = false; SelectedNodes.Remove(x); } });

                        // With more than one computer selected, only Assign group remains, and
                        // only for enterprise admins. On other plans the menu is cancelled.
                        if (SelectedNodes.Count > 1)
                        {
                            this.ContextMenuClickedItem.ShowContextMenuRemoteReboot = Visibility.Collapsed;
                            this.ContextMenuClickedItem.ShowContextMenuRemoteRebootSafe = Visibility.Collapsed;
                            this.ContextMenuClickedItem.ShowContextMenuRemove = Visibility.Collapsed;
                            this.ContextMenuClickedItem.ShowContextMenuRename = Visibility.Collapsed;
                            this.ContextMenuClickedItem.ShowContextMenuLineSeparator = Visibility.Collapsed;
                            if (GetUserPlanTye() == "enterprise")
                            {
                                if (App.IsSuperAdmin == true || App.IsSubAdmin == true)
                                {
                                    this.ContextMenuClickedItem.ContextMenuAssignGroupWidth = 100;
                                    this.ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Visible;
                                }
                            }
                            else
                            {
                                e.Handled = true;
                            }
                        }

                        // For MachineOS 6, sub-users get no menu. An online host (status 1) shows
                        // its Connect button instead.
                        if (MyPCOS == 6 && App.IsSubUser)
                        {
                            e.Handled = true;
                            if (this.ContextMenuClickedItem.MachineStatus == 1)
                            {
                                this.ContextMenuClickedItem.ShowConnectButton = Visibility.Visible;
                            }

                        }
                    }
                    else
                    {
                        e.Handled = true;
                    }

                    // Regardless of the branches above, Assign group is never shown without
                    // permission to move computers.
                    if (ContextMenuClickedItem != null && ContextMenuClickedItem.ShowContextMenuAssignGroup == Visibility.Visible && CanMoveComputers == false)
                    {
                        ContextMenuClickedItem.ShowContextMenuAssignGroup = Visibility.Collapsed;
                    }
                }
                else
                {
                    // bPopupOpned keeps a second upgrade dialog from stacking. The main window is
                    // dimmed while the modal dialog is open.
                    if (bPopupOpned == false)
                    {
                        UpgradeBox popup = new UpgradeBox(this)
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner

                        };

                        this.Opacity = 0.3;
                        // ShowDialog blocks until the dialog closes; only then is the opacity
                        // restored.
                        popup.ShowDialog();
                        popup.Opacity = 1;
                        this.Opacity = 1;

                    }
                    e.Handled = true;
                }
            }
            else
            {
                if (bPopupOpned == false)
                {
                    UpgradeBox popup = new UpgradeBox(this)
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner

                    };

                    this.Opacity = 0.3;
                    popup.ShowDialog();
                    popup.Opacity = 1;
                    this.Opacity = 1;
                }

                e.Handled = true;
            }
        }

        

        private void optionsToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri(@"/Resources/windows_close-btn.png", UriKind.Relative));
            HelpIcon.Source = new BitmapImage(new Uri(@"/Resources/help.png", UriKind.Relative));
            SettingsIcon.Source = new BitmapImage(new Uri(@"/Resources/setting_hover.png", UriKind.Relative));
        }

        private void optionsToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            SettingsIcon.Source = new BitmapImage(new Uri(@"/Resources/setting.png", UriKind.Relative));
        }

        private void toolStripMenuItem3_GotFocus(object sender, RoutedEventArgs e)
        {
            MinimizeIcon.Source = new BitmapImage(new Uri(@"/Resources/windowsminimize_button-hvr.png", UriKind.Relative));
            CloseIcon.Source = new BitmapImage(new Uri(@"/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void toolStripMenuItem3_LostFocus(object sender, RoutedEventArgs e)
        {
            MinimizeIcon.Source = new BitmapImage(new Uri(@"/Resources/windowsminimize_button.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri(@"/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri(@"/Resources/windows_close-btn.png", UriKind.Relative));
        }
        /// <summary>
        /// Refresh restarts the websocket work on a new STA thread, aborting any previous run that
        /// is still alive, and clears the pending renames.
        /// </summary>
        private void RefreshIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                try
                {
                    TobeRenamedList.Clear();
                    if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                    {
                        RestartWebSocketThread.Abort();
                    }
                    RestartWebSocketThread = new Thread(RestartWebSocket);
                    RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                    RestartWebSocketThread.Start();
                }
                catch (Exception msg)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ group_update case [" + msg.ToString() + "]");
                }
                this.Cursor = Cursors.Arrow;
                // Clearing this tracking lets connection statuses be evaluated again after the
                // refresh.
                OnlineHoststryingConnection.Clear();
                updatingConnectionStatus = false;
                RefreshIcon.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception : RefreshIcon_MouseDown : " + ex);
            }
        }
        /// <summary>
        /// The floating label is shown while the field has focus, and the key description is
        /// hidden.
        /// </summary>
        private void hostHostDesc_GotFocus(object sender, RoutedEventArgs e)
        {
            HostNameDisplayText.Visibility = Visibility.Visible;
            KeyDescription.Visibility = Visibility.Collapsed;
        }

        private void hostHostDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            HostDescriptionLabelDisplay();
        }

        /// <summary>
        /// Setting visibility of label
        /// </summary>
        private void HostDescriptionLabelDisplay()
        {
            // On losing focus, the label stays visible only if the field holds non-blank text.
            if (hostHostDesc.Text.Trim() != String.Empty)
                HostNameDisplayText.Visibility = Visibility.Visible;
        }


        private void hostHostKey_GotFocus(object sender, RoutedEventArgs e)
        {
            this.HostKeyDisplayText.Visibility = Visibility.Visible;
            this.KeyDescription.Visibility = Visibility.Collapsed;
        }
        private void hostHostKey_LostFocus(object sender, RoutedEventArgs e)
        {
            HostKeyLabelDisplay();
        }
        private void HostKeyLabelDisplay()
        {
            if (hostHostKey.Password.Trim() != String.Empty)
                HostKeyDisplayText.Visibility = Visibility.Visible;
        }



        private void hostHostKeyConfirm_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ConfirmKeyDisplayText.Visibility = Visibility.Visible;
            this.KeyDescription.Visibility = Visibility.Collapsed;
        }

        private void hostHostKeyConfirm_LostFocus(object sender, RoutedEventArgs e)
        {

            ConfirmKeyLabelDisplay();

        }

        /// <summary>
        /// Enter Press after filling of ConfirmKeyBox
        /// </summary>  
        private void hostHostKeyConfirm_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter submits the key. The cursor is restored in finally, so it does not stay on
            // Wait if EnableRemoteAccess throws.
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                try
                {
                    EnableRemoteAccess();
                }
                finally
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }

            }
        }

        /// <summary>
        ///  to  show Label If Text is not empty in confirm key textbox control
        /// </summary>
        private void ConfirmKeyLabelDisplay()
        {
            if (hostHostKeyConfirm.Password.Trim() != String.Empty)
                ConfirmKeyDisplayText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// STOP Remote PCService.
        /// </summary>
        public void StopRemotePCService()
        {
            // The service is stopped on a separate thread, but this method then blocks the calling
            // thread for a fixed 5 seconds. It returns after that delay whether or not the stop
            // has finished.
            this.Cursor = Cursors.Wait;
            Thread service = new Thread(StopRPCServiceThread);
            if (service != null)
            {
                service.Start();
            }
            Thread.Sleep(5000);
            this.Cursor = Cursors.Arrow;
        }
    }
}
