using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// Handlers of the main view: dragging, closing, and its smaller controls.
    /// </summary>
    public partial class RemotePCSuit
    {
        private void MainScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// The window is gone: the tray icon goes with it.
        /// </summary>
        private void MainScreen_Closed(object sender, EventArgs e)
        {
            notifyIcon?.HideNotifyIcon();
        }

        /// <summary>
        /// Moves the selected computers (or the one right-clicked) to another group.
        /// </summary>
        private void ContextMenuAssignGroup_Click(object sender, RoutedEventArgs e)
        {
            List<GroupListDataModel> hosts = SelectedNodes.Where(x => x != null && !x.IsGroup).ToList();
            if (hosts.Count == 0 && ContextMenuClickedItem != null)
            {
                hosts.Add(ContextMenuClickedItem);
            }
            AssignGroup assignGroup = new AssignGroup(lstGroupNameID ?? new List<GroupNameID>(), hosts) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            if (assignGroup.ShowDialog() == true)
            {
                UpdateFinalUI(Searchtext);
            }
        }

        /// <summary>
        /// Renames the group right-clicked in the list.
        /// </summary>
        private void ContextMenuRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            if (ContextMenuClickedGroup == null)
            {
                return;
            }
            List<string> groupNames = (lstGroupNameID ?? new List<GroupNameID>()).Select(x => x.team_name).ToList();
            CreateGroup renameGroup = new CreateGroup(groupNames, ContextMenuClickedGroup.group_name) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            renameGroup.ShowDialog();
            UpdateGroupDetails(string.Empty);
        }

        /// <summary>
        /// Start with Windows: the setting and the shortcut in the Startup folder.
        /// </summary>
        private void RemotePCWindowsStarup_Checked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading)
            {
                return;
            }
            ini.Write("StartRPCWithWindows", "1", "General Settings");
            App.CreateStartupLink();
        }

        private void RemotePCWindowsStarup_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreferenceLoading)
            {
                return;
            }
            ini.Write("StartRPCWithWindows", "0", "General Settings");
            string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "RPCViewer" == App.ProductName ? "RPCViewerUIU.lnk" : "RemotePCUIU.lnk");
            if (File.Exists(link))
            {
                File.Delete(link);
            }
        }

        /// <summary>
        /// The folder where session recordings are saved, kept per user.
        /// </summary>
        private void SaveRecordingFilesBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = SaveRecordingTextBox.Text })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SaveRecordingTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        private void SaveRecordingTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!PreferenceLoading && Directory.Exists(SaveRecordingTextBox.Text))
            {
                ini.Write("RecFilePath", SaveRecordingTextBox.Text, ini.Read("Username", "DesktopIconClick"));
            }
        }

        private void SessionIDIntellisense_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SessionIDIntellisense.SelectedItem != null && mouseclickdownSessionID)
            {
                SessionIdBox.Text = SessionIDIntellisense.SelectedItem.ToString();
            }
        }

        private void UsernameIntellisense_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UsernameIntellisense.SelectedItem != null && mouseclickdownUsername)
            {
                username.Text = UsernameIntellisense.SelectedItem.ToString();
            }
        }

        // Hover cursors of the compact filter, the start-with-Windows box and the recordings
        // folder button, as on the other preference controls.
        private void FilterCompact_MouseEnter(object sender, MouseEventArgs e) => removeWPCheck_MouseEnter(sender, e);
        private void FilterCompact_MouseLeave(object sender, MouseEventArgs e) => removeWPCheck_MouseLeave(sender, e);
        private void RemotePCWindowsStarup_MouseEnter(object sender, MouseEventArgs e) => removeWPCheck_MouseEnter(sender, e);
        private void RemotePCWindowsStarup_MouseLeave(object sender, MouseEventArgs e) => removeWPCheck_MouseLeave(sender, e);
        private void SaveRecordingFilesBrowse_MouseEnter(object sender, MouseEventArgs e) => removeWPCheck_MouseEnter(sender, e);
        private void SaveRecordingFilesBrowse_MouseLeave(object sender, MouseEventArgs e) => removeWPCheck_MouseLeave(sender, e);

        private void CancelInstantSessionBtn_Click_1(object sender, RoutedEventArgs e)
        {
            CancelInstantSessionBtn_MouseUp(sender, null);
        }

        private void instantConnectClose_Click(object sender, RoutedEventArgs e)
        {
            CloseInstantAccessSession(false);
        }

        /// <summary>
        /// Ends the session with the computer of the row; the instant-access panel's button ends
        /// this computer's instant session.
        /// </summary>
        private void EndSessionBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == EndSessionBtn)
            {
                CloseInstantAccessSession(false);
                return;
            }
            GroupListDataModel host = (sender as FrameworkElement)?.DataContext as GroupListDataModel ?? ContextMenuClickedItem;
            if (host != null)
            {
                EndSession(host);
            }
        }
    }
}
