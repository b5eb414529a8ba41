/*
 * Event handlers for the main window. One handler toggles a dropdown of stored usernames under the
 * login fields. Hover handlers swap toolbar icons to their hover images and show a hand cursor
 * unless the window shows a wait cursor. Right-clicking the host list either builds a context menu
 * for the clicked host or opens an upgrade dialog. The menu depends on the host's status, OS type
 * and version, the user's role flags and ini settings, and it records the clicked host in
 * ContextMenuClickedItem and lastHeldItem and restyles every entry of CompleteHostList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

namespace ObriTo
{
    public partial class RemotePCSuit: System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Toggles the username dropdown: a click while it is visible only hides it, and a click
        /// while it is hidden rebuilds its source and shows it if there is anything to list.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            if (UsernameIntellisense.Visibility == System.Windows.Visibility.Visible)
            {
                UsernameIntellisense.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Emptied on each open so that entries copied on earlier clicks don't pile up as
                // duplicates.
                StoredUsernameSearchList.Clear();

                // The SSO and non-SSO branches differ only in which text box they check,
                // ssousername or username.
                if (!bSSOLogin)
                {
                    // The copy below takes every stored name with no filtering. So whether or not
                    // text was typed, the dropdown lists the full set; only which list object gets
                    // bound changes.
                    if (!string.IsNullOrEmpty(username.Text.Trim()))
                    {
                        foreach (var temp in StoredUsernameCompleteList)
                        {
                            StoredUsernameSearchList.Add(temp);
                        }

                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    }
                    else
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                }

                else
                {
                    if (!string.IsNullOrEmpty(ssousername.Text.Trim()))
                    {
                        foreach (var temp in StoredUsernameCompleteList)
                        {
                            StoredUsernameSearchList.Add(temp);
                        }

                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    }
                    else
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                }

                // A plain List<string> raises no change notifications, so the bound items must be
                // re-read by hand after the list was cleared and refilled.
                UsernameIntellisense.Items.Refresh();

                // With zero names the dropdown stays collapsed and Intellisense is not set. The
                // cast assumes both candidate sources are List<string>.
                if ((UsernameIntellisense.ItemsSource as List<string>).Count > 0)
                {
                    Intellisense = true;
                    UsernameIntellisense.Visibility = System.Windows.Visibility.Visible;
                }
            }
            // Marks the click handled on every path, so it does not bubble to parent elements.
            e.Handled = true;
        }

        private void Button_Click_2(object sender, System.Windows.RoutedEventArgs e)
        {
            // The flag is set first so it is already true while DisableUnAttendedAccess runs.
            AutoCloseunattendedDisable = true;
            DisableUnAttendedAccess(false, true);
            // After the call, both optional borders are collapsed and WLBorder gets a fixed
            // 20/160/20/0 margin.
            InstallDisplayDriver.Visibility = System.Windows.Visibility.Collapsed;
            BlankHostScreenBorder.Visibility = System.Windows.Visibility.Collapsed;
            WLBorder.Margin = new System.Windows.Thickness(20, 160, 20, 0);
            // Forces the arrow cursor whatever override was in place before, for example a wait
            // cursor.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void MainScreen_Activated(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The wait-cursor check below reads the window's own Cursor property, not
        /// Mouse.OverrideCursor, so a wait cursor set only through the override does not block the
        /// hand cursor.
        /// </summary>
        private void optionsToolStripMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //change the cursor only when the cursor is not in wait mode
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
            SettingsIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/setting-icon-hover.png", UriKind.Relative));
        }

        /// <summary>
        /// Sets OverrideCursor to Arrow rather than null, so an override stays in force after the
        /// pointer leaves.
        /// </summary>
        private void optionsToolStripMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //change the cursor only when the cursor is not in wait mode
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            SettingsIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/setting-icon.png", UriKind.Relative));
        }

        /// <summary>
        /// Besides showing the help hover image, this also puts the settings icon back to its
        /// normal image, so no stale settings hover image remains when the pointer moves straight
        /// from settings to help.
        /// </summary>
        private void helpToolStripMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //change the cursor only when the cursor is not in wait mode
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }

            SettingsIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/setting-icon.png", UriKind.Relative));
            HelpIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/help-icon-hover.png", UriKind.Relative));
        }

        private void helpToolStripMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //change the cursor only when the cursor is not in wait mode
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            HelpIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/help-icon.png", UriKind.Relative));
        }

        /// <summary>
        /// The minimize and close hover pairs only swap images and leave the cursor alone.
        /// </summary>
        private void toolStripMenuItem3_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MinimizeIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/windowsminimize_button-hvr.png", UriKind.Relative));
        }

        private void toolStripMenuItem3_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MinimizeIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/windowsminimize_button.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/windows_close-btn.png", UriKind.Relative));
        }

        /// <summary>
        /// Uses the sender instead of a named control, so one pair of handlers can serve any number
        /// of refresh images. A sender that is not an Image still gets the cursor change but no
        /// image swap.
        /// </summary>
        private void RefreshIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //change the cursor only when the cursor is not in wait mode
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
            if (sender is System.Windows.Controls.Image)
            {
                (sender as System.Windows.Controls.Image).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/refresh_hover.png", UriKind.Relative));
            }
        }

        private void RefreshIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //change the cursor only when the cursor is not in wait mode
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            if (sender is System.Windows.Controls.Image)
            {
                (sender as System.Windows.Controls.Image).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Resources/refresh.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// A preview event tunnels down before the box's own mouse handling, so Tag is emptied on
        /// every press, before anything else in the box reacts.
        /// </summary>
        private void SessionIdBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.SessionIdBox.Tag = string.Empty;
        }

        /// <summary>
        /// Runs before the host list's context menu opens. Setting e.Handled stops the menu from
        /// opening, so every path that sets it hides the whole menu. Otherwise the method shows or
        /// hides the shared menu items for the clicked host. When the account or trial check fails,
        /// it opens the upgrade dialog instead.
        /// </summary>
        private void SearchOnlineHostListView_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Leaves at once with the menu suppressed and without touching any host entry.
            if (this.DisableContextMenu)
            {
                e.Handled = true;
                return;
            }
            var fileControl = string.Empty;
            // Clears selection, highlight and rename state on every host before the clicked one is
            // marked. This also means the RenameGrid test near the end always sees Collapsed.
            CompleteHostList.ForEach(x => { x.GridBgColour = "#ffffff"; x.IsItemSelected = false; x.RenameGrid= System.Windows.Visibility.Collapsed; });
            fileControl = this.ini.Read("AccountStatus", "General Settings");
            string freeTrailDays = string.Empty;
            // The second argument of this read is itself read from the ini, under Username in
            // DesktopIconClick.
            freeTrailDays = this.ini.Read("FreeTrailDays", this.ini.Read("Username", "DesktopIconClick"));
            // The empty test adds nothing, because an empty status already differs from "S". Only
            // an account status of exactly "S" skips the menu logic.
            if (fileControl != "S" || string.IsNullOrEmpty(fileControl))
            {
                // Only the exact string "0" blocks the menu; an empty or missing trial-days value
                // lets it through.
                if (freeTrailDays != "0")
                {
                    // The clicked element's DataContext gives the host row. A right-click on empty
                    // list space gives no GroupListDataModel, and the menu is then suppressed.
                    ContextMenuClickedItem = ((e.OriginalSource as System.Windows.FrameworkElement).DataContext as GroupListDataModel);
                    if (ContextMenuClickedItem == null)
                    {
                        e.Handled = true;
                        return;
                    }
                    ContextMenuClickedItem.IsItemSelected = true;

                    // lastHeldItem is kept across openings; a click on the same host again skips
                    // this block.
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

                    // Hides the per-row action buttons on every host, the clicked one included,
                    // while the menu is in use.
                    foreach (var item in CompleteHostList)
                    {
                        item.ShowConnectButton = System.Windows.Visibility.Collapsed;
                        item.ShowFTButton = System.Windows.Visibility.Collapsed;
                        item.ContextMenuArrowButton = System.Windows.Visibility.Collapsed;
                        item.ShowKeyButton = System.Windows.Visibility.Collapsed;
                    }
                    // Light-blue highlight for the clicked row; the rows were reset to white
                    // above.
                    ContextMenuClickedItem.GridBgColour = "#c5eaf8";
                    var HostOStype = ContextMenuClickedItem.MachineOS;
                    var HostOS = 0;
                    // Only for MachineOS 1 is the OS detail turned into a number by dropping the
                    // dots, e.g. "6.1" becomes 61. Any other OS type leaves HostOS at 0, so the
                    // later HostOS >= 61 test fails and HostOS <= 60 holds. A detail that is not
                    // numeric once the dots are gone makes Convert.ToInt32 throw.
                    if (HostOStype == 1) { HostOS = Convert.ToInt32(ContextMenuClickedItem.HostOSDetail.Replace(".", "")); }
                    ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Collapsed;
                    ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Collapsed;

                    // The host version is parsed part by part, so "7.6.15" passes the later
                    // "> 7.6.14" test. A version that won't parse leaves hostVersion null, which
                    // disables every version-gated reboot option.
                    var vrsn = ContextMenuClickedItem.HostVersion.Replace(".", "");
                    int Version = 0;
                    int.TryParse(vrsn, out Version);
                    System.Version hostVersion;
                    System.Version.TryParse(ContextMenuClickedItem.HostVersion, out hostVersion);

                    // MachineStatus 2 hides the menu completely.
                    if (ContextMenuClickedItem == null || ContextMenuClickedItem.MachineStatus == 2)
                    {
                        e.Handled = true;
                    }
                    else if (ContextMenuClickedItem.MachineStatus == 0)
                    {
                        // For status 0 only Remove can appear, at width 120. Sub-admins and
                        // sub-users get no menu at all.
                        ContextMenuRemove.Width = 120;
                        ContextMenuRename.Width = 120;
                        ContextMenuPersonalKey.Width = 120;
                        ContextMenuRemoteReboot.Width = 120;
                        ContextMenuRemoteRebootSafe.Width = 120;

                        ContextMenuPersonalKey.Visibility = System.Windows.Visibility.Collapsed;
                        ContextMenuRename.Visibility = System.Windows.Visibility.Collapsed;
                        ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Collapsed;
                        ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Collapsed;
                        if (!App.IsSubAdmin)
                        {
                            ContextMenuRemove.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuRemove.Visibility = System.Windows.Visibility.Collapsed;
                            e.Handled = true;
                        }
                        // A sub-user who is not a sub-admin still has Remove marked visible, but
                        // the menu is suppressed anyway.
                        if (App.IsSubUser)
                        {
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        // Both flags record entries hidden for this host, Remove for remove and
                        // Personal key for personalKey. When both are set and Rename is hidden
                        // too, the menu is suppressed near the end.
                        bool remove = false;
                        bool personalKey = false;
                        if (ContextMenuClickedItem.MachineStatus == 1)
                        {
                            // The machine ID is read from the ini or, if that is empty, taken from
                            // GetMACAddress and saved there, so later openings read the stored
                            // value. An empty result is not saved.
                            if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                            {
                                MACID = GetMACAddress(MACID);
                                if (!string.IsNullOrEmpty(MACID))
                                    ini.Write("ID", MACID, "General Settings");
                            }
                            else
                                MACID = ini.Read("ID", "General Settings").Trim();

                            // All five entries start collapsed, then each case below turns some
                            // back on.
                            ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Collapsed;
                            ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Collapsed;
                            ContextMenuRemove.Visibility = System.Windows.Visibility.Collapsed;
                            ContextMenuRename.Visibility = System.Windows.Visibility.Collapsed;
                            ContextMenuPersonalKey.Visibility = System.Windows.Visibility.Collapsed;

                            // Exact string comparison, including the curly apostrophe, decides
                            // whether this row is the local computer.
                            if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus ==
                                "You’re on this computer!")
                            {
                                ContextMenuRemove.Width = 200;
                                ContextMenuRename.Width = 200;
                                ContextMenuPersonalKey.Width = 200;
                                ContextMenuRemoteReboot.Width = 200;
                                ContextMenuRemoteRebootSafe.Width = 200;
                                // The personal-key header depends on the role. A super-admin gets
                                // Edit/Remove when AllowPasswordChange is "1" and Set otherwise. A
                                // plain user gets Change. Any other role keeps whatever header was
                                // set last time.
                                if (App.IsSuperAdmin)
                                {
                                    if (ContextMenuClickedItem.AllowPasswordChange == "1")//Edit/Remove
                                        ContextMenuPersonalKey.Header = "    Edit/Remove Personal key";
                                    else//Set
                                        ContextMenuPersonalKey.Header = "    Set Personal key";
                                }
                                else if (App.IsUser)
                                {
                                    ContextMenuPersonalKey.Header = "    Change Personal key";
                                }
                                // Remove and Rename set here are set again by the shared role and
                                // rename checks after the status branches.
                                ContextMenuRemove.Visibility = System.Windows.Visibility.Visible;
                                ContextMenuRename.Visibility = System.Windows.Visibility.Visible;
                                ContextMenuPersonalKey.Visibility = System.Windows.Visibility.Visible;
                                ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Collapsed;
                                ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                // Non-local host of OS type 6: Rename is the only entry turned on
                                // here, and widths keep whatever value an earlier opening gave
                                // them.
                                if (HostOStype == 6)
                                {
                                    ContextMenuRename.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {

                                    // Narrow layout for OS type 2; the reboot width is set only
                                    // when the reboot entry is shown.
                                    if (HostOStype == 2)
                                    {
                                        ContextMenuRemove.Width = 120;
                                        ContextMenuRename.Width = 120;
                                        ContextMenuPersonalKey.Width = 120;
                                        // For OS type 2, remote reboot needs a host version above
                                        // 7.6.9. The safe-mode reboot entry is never offered for
                                        // this OS type.
                                        if (hostVersion != null && hostVersion > new System.Version(7, 6, 9))
                                        {
                                            // An empty or "1" RemoteReboot setting allows reboot;
                                            // any other value hides it. The status check inside
                                            // always passes, since this branch only runs for
                                            // status 1.
                                            string AllowRemoteReboot = string.Empty;
                                            AllowRemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                            if (string.IsNullOrEmpty(AllowRemoteReboot) || AllowRemoteReboot == "1")
                                            {
                                                if (ContextMenuClickedItem.MachineStatus != 0)
                                                {
                                                    ContextMenuRemoteReboot.Width = 120;
                                                    ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Visible;
                                                }
                                            }
                                            else
                                                ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Collapsed;
                                        }
                                        // Remote reboot for the local machine is never offered in
                                        // either status branch.
                                        ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                    else if (hostVersion != null && hostVersion > new System.Version(7, 6, 14) && HostOS >= 61)
                                    {
                                        // Reached only for MachineOS 1 hosts whose OS detail
                                        // number is at least 61 and whose host version is above
                                        // 7.6.14. For example, version "7.6.15" with detail "6.1"
                                        // gets both reboot entries if the setting allows. Other OS
                                        // types that fail these tests keep all reboot entries
                                        // collapsed.
                                        ContextMenuRemove.Width = 200;
                                        ContextMenuRename.Width = 200;
                                        ContextMenuPersonalKey.Width = 200;
                                        ContextMenuRemoteReboot.Width = 200;
                                        ContextMenuRemoteRebootSafe.Width = 200;
                                        string AllowRemoteReboot = string.Empty;
                                        AllowRemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                        if (string.IsNullOrEmpty(AllowRemoteReboot) || AllowRemoteReboot == "1")
                                        {
                                            if (ContextMenuClickedItem.MachineStatus != 0)
                                            {
                                                ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Visible;
                                                ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Visible;
                                            }
                                        }
                                        else
                                        {
                                            ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Collapsed;
                                            ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Collapsed;
                                        }
                                        ContextMenuRemove.Visibility = System.Windows.Visibility.Visible;
                                        ContextMenuRename.Visibility = System.Windows.Visibility.Visible;
                                    }

                                    // Every non-local host that is not OS type 6 loses the
                                    // personal-key entry and is flagged so.
                                    ContextMenuPersonalKey.Visibility = System.Windows.Visibility.Collapsed;
                                    personalKey = true;
                                    // A sub-user gets no menu for these hosts when HostOS is 60 or
                                    // less, which includes every non-1 OS type, since HostOS is
                                    // then 0.
                                    if (App.IsSubUser && HostOS <= 60)
                                    {
                                        e.Handled = true;
                                    }
                                }
                            }
                        }
                        else
                        {

                            // The remaining statuses, neither 0, 1 nor 2, reach this branch. It
                            // resolves the machine ID the same way as the status 1 branch.
                            if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                            {
                                MACID = GetMACAddress(MACID);
                                if (!string.IsNullOrEmpty(MACID))
                                    ini.Write("ID", MACID, "General Settings");
                            }
                            else
                                MACID = ini.Read("ID", "General Settings").Trim();
                            // Unlike status 1, the local case here always uses the Change header,
                            // and it may offer both reboot entries.
                            if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus ==
                             "You’re on this computer!")
                            {
                                ContextMenuRemove.Width = 200;
                                ContextMenuRename.Width = 200;
                                ContextMenuPersonalKey.Width = 200;
                                ContextMenuRemoteReboot.Width = 200;
                                ContextMenuRemoteRebootSafe.Width = 200;

                                ContextMenuPersonalKey.Header = "    Change Personal key";

                                ContextMenuPersonalKey.Visibility = System.Windows.Visibility.Visible;
                                // The same RemoteReboot setting gates reboot. The status test
                                // always passes here, because status 0 was handled earlier.
                                string AllowRemoteReboot = string.Empty;
                                AllowRemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                if (string.IsNullOrEmpty(AllowRemoteReboot) || AllowRemoteReboot == "1")
                                {
                                    if (ContextMenuClickedItem.MachineStatus != 0)
                                    {
                                        ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Visible;
                                        ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Visible;
                                    }
                                }
                                else
                                {
                                    ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Collapsed;
                                    ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                // Non-local host with this status: both reboot entries depend only
                                // on the setting, with no OS or version check, and the personal
                                // key is hidden.
                                RPCSuiteLog.WriteLogFile("ContextMenuPersonalKey - Collapsed - ContextMenuClickedItem.MachineID != MACID]");
                                ContextMenuRemove.Width = 120;
                                ContextMenuRename.Width = 120;
                                ContextMenuPersonalKey.Width = 120;
                                ContextMenuRemoteReboot.Width = 120;
                                ContextMenuRemoteRebootSafe.Width = 120;
                                ContextMenuPersonalKey.Visibility = System.Windows.Visibility.Collapsed;
                                personalKey = true;
                                string AllowRemoteReboot = string.Empty;
                                AllowRemoteReboot = ini.Read("RemoteReboot", ini.Read("Username", "DesktopIconClick"));
                                if (string.IsNullOrEmpty(AllowRemoteReboot) || AllowRemoteReboot == "1")
                                {
                                    if (ContextMenuClickedItem.MachineStatus != 0)
                                    {
                                        ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Visible;
                                        ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Visible;
                                    }
                                }
                                else
                                {
                                    ContextMenuRemoteReboot.Visibility = System.Windows.Visibility.Collapsed;
                                    ContextMenuRemoteRebootSafe.Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }
                        // Shared by all statuses other than 0 and 2: only sub-admins lose Remove,
                        // and this overrides any Remove visibility set in the branches above.
                        if (!App.IsSubAdmin)
                        {
                            ContextMenuRemove.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuRemove.Visibility = System.Windows.Visibility.Collapsed;
                            remove = true;
                        }
                        // Because every RenameGrid was collapsed at the start, this in practice
                        // shows Rename exactly when the host allows renaming.
                        if (ContextMenuClickedItem.RenameGrid == System.Windows.Visibility.Collapsed && ContextMenuClickedItem.AllowRename)
                        {
                            ContextMenuRename.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ContextMenuRename.Visibility = System.Windows.Visibility.Collapsed;
                            // Suppresses the menu when Remove, Rename and Personal key are all
                            // hidden, even if a reboot entry was made visible.
                            if (remove && personalKey)
                                e.Handled = true;
                        }
                        // Sub-users never see Remove or Rename, whatever was decided above.
                        if (App.IsSubUser)
                        {
                            ContextMenuRemove.Visibility = System.Windows.Visibility.Collapsed;
                            ContextMenuRename.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }

                    // Returns here, so a successful check never reaches the upgrade dialog below.
                    ContextMenuClickedItem.GridBgColour = "#c5eaf8";
                    return;
                }
            }
            // Reached when the account status is "S" or the trial days read "0". The upgrade
            // dialog opens unless bPopupOpned is set.
            if (!bPopupOpned)
            {
                UpgradeBox updateBox = new UpgradeBox(this);
                updateBox.Owner = this;
                updateBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // The main window is dimmed to 30% opacity while the modal dialog blocks, and is
                // restored to full opacity once ShowDialog returns.
                this.Opacity = 0.3;
                updateBox.ShowDialog();
                updateBox.Opacity = 1;
                this.Opacity = 1;
            }
        }
    }
}
