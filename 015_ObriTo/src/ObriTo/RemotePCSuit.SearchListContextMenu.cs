/*
 * Decides, each time the host list's context menu is about to open, whether the menu is shown and
 * which of its Remove, Rename, Personal Key, Restart and Safe-mode Restart items appear and how
 * wide they are. It first clears the highlight, selection and rename state on every host in
 * CompleteHostList, then reads the account status and trial days from the INI store through ini.
 * When the account passes, it takes the host under the cursor, records it in
 * ContextMenuClickedItem and lastHeldItem, and hides the row buttons. It then runs the host's
 * status, OS code, agent version, the local MAC ID and the App role flags through a chain of
 * checks, where setting e.Handled cancels the menu. Otherwise it shows the upgrade dialog instead,
 * unless bPopupOpned is set.
 */
using Newtonsoft.Json.Linq;
using ObriTo.Properties;
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Web.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Every path does one of three things: it returns after configuring the menu, it cancels
        /// the menu through e.Handled, or it falls through to the upgrade dialog at the end. Menu
        /// items that a path does not touch keep the width, header and visibility left by the
        /// previous opening.
        /// </summary>
        private void SearchOnlineHostListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // When DisableContextMenu is set, the menu is cancelled before any host state is
            // reset.
            if (DisableContextMenu) {
                e.Handled = true;
                return;
            }

            string showupgrade = String.Empty;
            // Clears highlight, selection and the inline rename grid on every host, so only the
            // clicked host ends up highlighted. This runs before the account check, so it also
            // happens when the upgrade dialog is shown instead.
            CompleteHostList.ForEach((x) => {
                x.GridBgColour = "#ffffff";
                x.IsItemSelected = false;
                x.RenameGrid = Visibility.Collapsed;
            });

            showupgrade = ini.Read("AccountStatus", "General Settings");
            string days = string.Empty;
            // The second argument to Read is the section, as with General Settings elsewhere here.
            // The trial days are therefore read from a section named by the value stored under
            // Username in DesktopIconClick.
            days = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // The menu is configured only when the status is anything but "S" (an empty value
            // counts as anything) and the day count is not exactly "0". An empty day count passes.
            // A status of "S" or a count of "0" goes to the upgrade dialog at the end.
            if (showupgrade != "S" || string.IsNullOrEmpty(showupgrade))
            {
                if (days != "0")
                {
                    // OriginalSource is the element hit inside the item template. A click on empty
                    // list space has no GroupListDataModel context, and the null check below
                    // cancels the menu, as does a source that is not a FrameworkElement.
                    ContextMenuClickedItem = (e.OriginalSource as FrameworkElement)?.DataContext as GroupListDataModel;

                    if (ContextMenuClickedItem == null)
                    {
                        e.Handled = true;
                        return;
                    }

                    //Select the same item - borad binding showing issue
                    ContextMenuClickedItem.IsItemSelected = true;

                    // lastHeldItem changes only when a different host is clicked, so repeated
                    // right-clicks on the same host skip this block. The loop below hides the same
                    // buttons on every host anyway.
                    if (ReferenceEquals(lastHeldItem, ContextMenuClickedItem) == false)
                    {
                        lastHeldItem = ContextMenuClickedItem;
                        lastHeldItem.IsItemSelected = true;
                        lastHeldItem.ShowConnectButton = Visibility.Collapsed;
                        lastHeldItem.ShowFTButton = Visibility.Collapsed;

                        if (lastHeldItem.IsOnline)  //Selecting the first item - last held item null - borad binding showing issue
                        {
                            lastHeldItem.IsItemSelected = true;
                        }
                    }

                    //All OFF - Buttons
                    foreach (GroupListDataModel e11 in CompleteHostList)
                    {
                        // Every host's row buttons are hidden while the menu is open, whichever
                        // host was clicked.
                        e11.ShowConnectButton = Visibility.Collapsed;
                        e11.ShowFTButton = Visibility.Collapsed;

                        e11.ContextMenuArrowButton = Visibility.Collapsed;

                        e11.ShowKeyButton = Visibility.Collapsed;
                    }

                    // Highlights the clicked host. The same colour is set again just before the
                    // configured return.
                    ContextMenuClickedItem.GridBgColour = "#c5eaf8";

                    int OS = ContextMenuClickedItem.MachineOS;
                    int MachineOS = 0;
                    // MachineOS is filled only for OS code 1, by dropping the dots from
                    // HostOSDetail: "6.1" becomes 61 and "10.0" becomes 100. For any other code it
                    // stays 0, which fails the >= 61 test and passes the <= 60 test further down.
                    // Text that is not digits and dots makes Convert.ToInt32 throw.
                    if (OS == 1)
                        MachineOS = Convert.ToInt32(ContextMenuClickedItem.HostOSDetail.Replace(".", ""));

                    // Both restart items start hidden and are revealed only on online paths below.
                    ContextMenuRemoteReboot.Visibility = Visibility.Collapsed;//Hide by default
                    ContextMenuRemoteRebootSafe.Visibility = Visibility.Collapsed;//Hide by default
                    // The agent version is read two ways. hostVer comes from Version.TryParse, and
                    // HostVersion is the digits with the dots removed, so "7.6.14" gives 7614. The
                    // comparisons use hostVer when it parsed and fall back to the integer only
                    // when hostVer is null. HostVersion stays 0 if its parse fails.
                    string h = ContextMenuClickedItem.HostVersion.Replace(".", "");
                    int HostVersion = 0;
                    Int32.TryParse(h, out HostVersion);
                    Version hostVer;
                    Version.TryParse(ContextMenuClickedItem.HostVersion, out hostVer);
                    // Status 2 cancels the menu outright, status 0 is handled as offline, and any
                    // other value is handled as online.
                    if (ContextMenuClickedItem == null || ContextMenuClickedItem.MachineStatus == 2)
                    {
                        e.Handled = true;
                    }
                    else if (ContextMenuClickedItem.MachineStatus == 0)
                    {//offline
                        // Offline hosts use the narrow 120 layout and can offer at most Remove.
                        ContextMenuRemove.Width = 120;
                        ContextMenuRename.Width = 120;
                        ContextMenuPersonalKey.Width = 120;
                        ContextMenuRemoteReboot.Width = 120;
                        ContextMenuRemoteRebootSafe.Width = 120;

                        ContextMenuPersonalKey.Visibility = Visibility.Collapsed;
                        ContextMenuRename.Visibility = Visibility.Collapsed;
                        ContextMenuRemoteReboot.Visibility = Visibility.Collapsed;
                        ContextMenuRemoteRebootSafe.Visibility = Visibility.Collapsed;
                        // Only a non-sub-admin sees Remove for an offline host. A sub-admin would
                        // have nothing left, so the menu is cancelled.
                        if (App.IsSubAdmin == false)//admin
                        {
                            ContextMenuRemove.Visibility = Visibility.Visible;
                        }
                        else//subadmin
                        {
                            ContextMenuRemove.Visibility = Visibility.Collapsed;
                            e.Handled = true;
                        }

                        // A sub-user never gets a menu for an offline host, even when Remove was
                        // made visible above.
                        if (App.IsSubUser)
                        {
                            e.Handled = true;
                        }
                    }
                    else //online
                    {
                        // bSubAdmin and bMACIDPresent together decide, near the end, whether a
                        // menu with Rename hidden is cancelled.
                        bool bSubAdmin = false;
                        bool bMACIDPresent = false;

                        //Limit Menu items
                        if (ContextMenuClickedItem.MachineStatus == 1)
                        {
                            //'ID','Gets the machine MAC ID
                            if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                            {
                                //Get the MAC. Address
                                MACID = SetupProductTypeMapping.GetMACAddress(MACID);
                                // Only a non-empty lookup result is saved under ID. A failed
                                // lookup leaves ID blank, so it is tried again on the next
                                // opening.
                                if (!string.IsNullOrEmpty(MACID)) {
                                    //Save the MAC ID in the INI file
                                    ini.Write("ID", MACID, "General Settings");
                                }
                            }
                            else
                            {
                                // The cached value, trimmed, is compared with the host's MachineID
                                // below to recognise the local computer.
                                MACID = ini.Read("ID", "General Settings").Trim();
                            }

                            // For status 1, all five items start hidden, and the branches below
                            // reveal only what applies.
                            ContextMenuRemoteReboot.Visibility = Visibility.Collapsed;
                            ContextMenuRemoteRebootSafe.Visibility = Visibility.Collapsed;
                            ContextMenuRemove.Visibility = Visibility.Collapsed;
                            ContextMenuRename.Visibility = Visibility.Collapsed;
                            ContextMenuPersonalKey.Visibility = Visibility.Collapsed;

                            // A host counts as this computer only when its MachineID equals the
                            // local MAC ID and its status text is exactly this phrase, typographic
                            // apostrophe included.
                            if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                            {
                                // This computer gets the wide 200 layout and the personal-key
                                // item, but never the restart items.
                                ContextMenuRemove.Width = 200;
                                ContextMenuRename.Width = 200;
                                ContextMenuPersonalKey.Width = 200;
                                ContextMenuRemoteReboot.Width = 200;
                                ContextMenuRemoteRebootSafe.Width = 200;

                                // Super-admins see the edit header when AllowPasswordChange is "1"
                                // and the set header otherwise. Plain users see String_ChangePK.
                                // For any other role, the header keeps its previous value.
                                if (App.IsSuperAdmin)
                                {
                                    if (ContextMenuClickedItem.AllowPasswordChange == "1") //Edit Personal Key
                                    {
                                        ContextMenuPersonalKey.Header = " " + Properties.strings.String_EditKey;
                                    }
                                    else //Set Personal Key
                                    {
                                        ContextMenuPersonalKey.Header = " " + Properties.strings.String_SetPersonalKey;
                                    }
                                }
                                else if (App.IsUser)
                                {
                                    ContextMenuPersonalKey.Header = Properties.strings.String_ChangePK;
                                }

                                ContextMenuRemove.Visibility = Visibility.Visible;
                                ContextMenuRename.Visibility = Visibility.Visible;
                                ContextMenuPersonalKey.Visibility = Visibility.Visible;
                                ContextMenuRemoteReboot.Visibility = Visibility.Collapsed;
                                ContextMenuRemoteRebootSafe.Visibility = Visibility.Collapsed;
                            }
                            else if (OS == 6)
                            {
                                // Hosts with OS code 6 only get Rename here. Widths are left as an
                                // earlier opening set them.
                                ContextMenuRename.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                // OS 2 hosts only get normal restart, and only when the agent
                                // version is above 7.6.9. Safe-mode restart is always hidden for
                                // them.
                                if (OS == 2)
                                {
                                    ContextMenuRemove.Width = 120;
                                    ContextMenuRename.Width = 120;
                                    ContextMenuPersonalKey.Width = 120;
                                    // With a parsed version, 7.6.10 passes because Version
                                    // compares part by part. Only an unparsable version falls back
                                    // to HostVersion > 769.
                                    if (hostVer != null ? hostVer > new Version(7, 6, 9) : HostVersion > 769)
                                    {
                                        // A missing or empty RemoteReboot value counts as enabled,
                                        // and otherwise only "1" enables it. The status test
                                        // always passes here, because this branch is reached only
                                        // for status 1.
                                        string bSetting = string.Empty; bSetting = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                        if ((string.IsNullOrEmpty(bSetting) || bSetting == "1") && ContextMenuClickedItem.MachineStatus != 0)
                                        {
                                            ContextMenuRemoteReboot.Width = 120;
                                            ContextMenuRemoteReboot.Visibility = Visibility.Visible;
                                        }
                                        else {
                                            ContextMenuRemoteReboot.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                    ContextMenuRemoteRebootSafe.Visibility = Visibility.Collapsed;
                                }
                                else if ((hostVer != null ? hostVer > new Version(7, 6, 14) : HostVersion > 7614) && MachineOS >= 61)
                                {
                                    // Other OS codes need an agent above 7.6.14 and a MachineOS of
                                    // at least 61, which only an OS 1 host can reach, for example
                                    // HostOSDetail "6.1". A host failing either test has nothing
                                    // revealed in this block.
                                    ContextMenuRemove.Width = 200;
                                    ContextMenuRename.Width = 200;
                                    ContextMenuPersonalKey.Width = 200;
                                    ContextMenuRemoteReboot.Width = 200;
                                    ContextMenuRemoteRebootSafe.Width = 200;

                                    // Both restart items follow the same RemoteReboot switch
                                    // together.
                                    string bSetting = string.Empty; bSetting = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                    if ((string.IsNullOrEmpty(bSetting) || bSetting == "1") && ContextMenuClickedItem.MachineStatus != 0)
                                    {
                                        ContextMenuRemoteReboot.Visibility = Visibility.Visible;
                                        ContextMenuRemoteRebootSafe.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        ContextMenuRemoteReboot.Visibility = Visibility.Collapsed;
                                        ContextMenuRemoteRebootSafe.Visibility = Visibility.Collapsed;
                                    }

                                    ContextMenuRemove.Visibility = Visibility.Visible;
                                    ContextMenuRename.Visibility = Visibility.Visible;
                                }
                                ContextMenuPersonalKey.Visibility = Visibility.Collapsed;

                                // bMACIDPresent marks a remote host reached through this branch.
                                bMACIDPresent = true;

                                if (App.IsSubUser)
                                {
                                    // MachineOS stays 0 unless the OS code is 1. This means every
                                    // non-OS-1 host in this branch, and any OS 1 host reporting
                                    // 6.0 or lower, cancels the menu for a sub-user.
                                    if (MachineOS <= 60)
                                    {
                                        e.Handled = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //'ID','Gets the machine MAC ID
                            if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                            {
                                //Get the MAC. Address
                                MACID = SetupProductTypeMapping.GetMACAddress(MACID);
                                // Statuses other than 0, 1 and 2 land here and use the same cached
                                // MAC ID handling as status 1.
                                if (!string.IsNullOrEmpty(MACID)) {
                                    //Save the MAC ID in the INI file
                                    ini.Write("ID", MACID, "General Settings");
                                }
                            }
                            else
                            {
                                MACID = ini.Read("ID", "General Settings").Trim();
                            }

                            // Here this computer gets the String_ChangePK key item, plus the
                            // restart items when RemoteReboot allows. Remove and Rename are
                            // decided by the role checks that follow.
                            if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
                            {
                                ContextMenuRemove.Width = 200;
                                ContextMenuRename.Width = 200;
                                ContextMenuPersonalKey.Width = 200;
                                ContextMenuRemoteReboot.Width = 200;
                                ContextMenuRemoteRebootSafe.Width = 200;

                                ContextMenuPersonalKey.Header = Properties.strings.String_ChangePK;
                                ContextMenuPersonalKey.Visibility = Visibility.Visible;
                                string bSetting = string.Empty; bSetting = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                if ((string.IsNullOrEmpty(bSetting) || bSetting == "1") && ContextMenuClickedItem.MachineStatus != 0)
                                {
                                    ContextMenuRemoteReboot.Visibility = Visibility.Visible;
                                    ContextMenuRemoteRebootSafe.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    ContextMenuRemoteReboot.Visibility = Visibility.Collapsed;
                                    ContextMenuRemoteRebootSafe.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                // Any other host gets the narrow layout, a log entry, and restart
                                // items according to RemoteReboot alone, with no OS or version
                                // test.
                                RPCSuiteLog.WriteLogFile("ContextMenuPersonalKey - Collapsed - ContextMenuClickedItem.MachineID != MACID]");
                                ContextMenuRemove.Width = 120;
                                ContextMenuRename.Width = 120;
                                ContextMenuPersonalKey.Width = 120;
                                ContextMenuRemoteReboot.Width = 120;
                                ContextMenuRemoteRebootSafe.Width = 120;

                                ContextMenuPersonalKey.Visibility = Visibility.Collapsed;
                                bMACIDPresent = true;
                                string bSetting = string.Empty; bSetting = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                if ((string.IsNullOrEmpty(bSetting) || bSetting == "1") && ContextMenuClickedItem.MachineStatus != 0)
                                {
                                    ContextMenuRemoteReboot.Visibility = Visibility.Visible;
                                    ContextMenuRemoteRebootSafe.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    ContextMenuRemoteReboot.Visibility = Visibility.Collapsed;
                                    ContextMenuRemoteRebootSafe.Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                        // These checks run for every online host and override any Remove and
                        // Rename visibility set above. A non-sub-admin always gets Remove.
                        if (App.IsSubAdmin == false)//admin
                        {
                            ContextMenuRemove.Visibility = Visibility.Visible;
                        }
                        else//subadmin
                        {
                            ContextMenuRemove.Visibility = Visibility.Collapsed;
                            bSubAdmin = true;
                        }

                        // Every host in CompleteHostList had RenameGrid collapsed at the top, so
                        // for those hosts the result depends on AllowRename alone.
                        if (ContextMenuClickedItem.RenameGrid == Visibility.Collapsed && ContextMenuClickedItem.AllowRename)
                        {
                            ContextMenuRename.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuRename.Visibility = Visibility.Collapsed;
                            // A sub-admin on a remote host that set bMACIDPresent, with Rename
                            // hidden, gets no menu at all, even when restart items were revealed.
                            if (bSubAdmin && bMACIDPresent) {
                                e.Handled = true;
                            }
                        }

                        // Sub-users never see Remove or Rename on an online host. The restart and
                        // personal-key items stay as set above.
                        if (App.IsSubUser)
                        {
                            ContextMenuRemove.Visibility = Visibility.Collapsed;
                            ContextMenuRename.Visibility = Visibility.Collapsed;
                        }
                    }
                    // Re-applies the highlight and returns, so the upgrade dialog below is skipped
                    // for every configured or cancelled menu.
                    ContextMenuClickedItem.GridBgColour = "#c5eaf8";
                    return;
                }
            }

            // Reached only when the status is "S" or the day count is "0". bPopupOpned is read but
            // never changed in this method.
            if (!bPopupOpned)
            {
                // FadeOut
                UpgradeBox uWind = new UpgradeBox(this);
                // Owner plus CenterOwner places the dialog over this window.
                uWind.Owner = this;
                uWind.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The main window is dimmed to 30% while the modal dialog is open. ShowDialog
                // blocks until the dialog closes, after which both windows return to full opacity.
                this.Opacity = 0.3;

                uWind.ShowDialog();
                uWind.Opacity = 1;
                this.Opacity = 1;
            }
        }
    }
}
