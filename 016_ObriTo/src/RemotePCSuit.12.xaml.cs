using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using ObriTo.Common;
using RemotePCSuite.Modals;
using RemotePCSuite.Responses;
using RemotePCSuite.ViewModel;
using RemotePCSuite.WSProto;
using RemotePCSuite.Properties;
using Microsoft.Practices.ServiceLocation;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using RemotePCSuite.Entity;
using System.Data;
using System.Web.Security;
using System.Windows.Automation.Peers;


namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Switches the main view to online computers. It is also called with a null sender to
        /// refresh the list in place. The three list handlers share the same flow: save the choice,
        /// rebuild groups filtered by the search box, then show either the groups or an empty-state
        /// message.
        /// </summary>
        private void OnlineComputerList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearUISelection();
                // Any open inline rename is closed and each row goes back to the 32-unit height
                // before the list is redrawn. Errors here are ignored so the list switch always
                // goes ahead.
                OnlineList.ToList().ForEach(
                    x =>
                    {
                        x.RenameGrid = Visibility.Collapsed;
                        x.GridHeight = 32;
                    }
                );
            }
            catch (Exception)
            {

            }
            App.IfExpandCollapseClick = false;
            App.IfGroupIsExpanded = true;
            ExpandGroupName = string.Empty;
            SelectedListName.Text = "Online Computers";
            // The chosen list is stored as "1" = online, "2" = in session, "3" = offline. The code
            // passes "0" to getGroups2 for offline, so the saved value and the group filter use
            // different codes.
            ini.Write("List", "1", "General Settings");
            HostListView.ItemsSource = null;
            // For hosts showing the dropdown arrow, DisplayState is cleared before the list is
            // rebuilt.
            OnlineList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png").ToList().ForEach(x => { x.DisplayState = string.Empty; });
            HostListView.Visibility = Visibility.Visible;
            EmptyList.Visibility = Visibility.Collapsed;
            OnlineListCheck();
            string searchText = treeSearchBox.Text.ToLower();
            if (string.IsNullOrEmpty(searchText.ToLower()))
            {

                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "1");
                // A null sender marks a call made from code, not a click. In that case the groups
                // are not all expanded, so the user's expand and collapse state is kept. A real
                // click expands every group and records it in the online expand list.
                if (sender != null)
                {
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;
                        AddToExpandList(OnLineExpandGroupList, item.group_name);
                    }
                    ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = "Collapse all groups";
                }

                var Rang2DrectedList = Ent_ObsColGrpHostListData.Where(x => x.group_name == "Default").ToList();

                try
                {
                    // The Default group is moved to the top of the list. When no group is named
                    // Default, indexing [0] throws, and the empty catch leaves the order
                    // unchanged. The null check never fails, because ToList never returns null.
                    if (Rang2DrectedList != null && Ent_ObsColGrpHostListData.Contains(Rang2DrectedList[0]))
                    {
                        Ent_ObsColGrpHostListData.Remove(Rang2DrectedList[0]);
                        Ent_ObsColGrpHostListData.Insert(0, Rang2DrectedList[0]);
                    }
                }
                catch (Exception)
                {
                }
                GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                // The group view is shown only when no settings, feedback, access or
                // instant-access panel is open, so refreshing the list does not cover an open
                // panel.
                if (this.EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && this.FeedbackGrid.Visibility == Visibility.Collapsed
                    && this.ConfigureRemoteAccess.Visibility == Visibility.Collapsed && this.PreferenceGrid.Visibility == Visibility.Collapsed
                    && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed)
                {
                    this.GroupGrid.Visibility = Visibility.Visible;
                    ListGrid.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Visible;
                }
                if (Ent_ObsColGrpHostListData.Count == 0)
                {
                    this.EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    ListGrid.Visibility = Visibility.Visible;
                    this.GroupGrid.Visibility = Visibility.Collapsed;
                    NoListContent = "No Computers.";
                }
            }
            else
            {
                // Search matching is a case-insensitive substring test on MachineName. When
                // nothing matches, the group list is not rebuilt and "No Search Results" is shown
                // instead.
                if (OnlineList.Where(a => a.MachineName.ToLower().Contains(searchText.ToLower())).ToList().Count > 0)
                {
                    Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "1");
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;
                    }
                    GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;

                    this.GroupGrid.Visibility = Visibility.Visible;
                    ListGrid.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Visible;
                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        this.EmptyList.Visibility = Visibility.Visible;
                        HostListView.Visibility = Visibility.Collapsed;
                        GroupHostListView.Visibility = Visibility.Collapsed;
                        ListGrid.Visibility = Visibility.Visible;
                        this.GroupGrid.Visibility = Visibility.Collapsed;
                        NoListContent = "No Results";
                    }

                }
                else
                {
                    ListGrid.Visibility = Visibility.Visible;
                    this.EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;

                    NoListContent = "No Search Results";
                }
            }
            GeneralRefreshForXaml();
            CheckForExpandTreeViewItem(SelectedListName.Text);
            this.CollapseSetUpAccessDownArrow();
        }

        private void CollapseSetUpAccessDownArrow()
        {
            try
            {
              this.SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
              this.SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// This is the in-session counterpart of OnlineComputerList_Click, using list code "2".
        /// Unlike the online and offline handlers, it does not call ClearUISelection.
        /// </summary>
        private void InsessionComputerList_Click(object sender, RoutedEventArgs e)
        {
            App.IfExpandCollapseClick = false;
            App.IfGroupIsExpanded = true;
            ExpandGroupName = string.Empty;
            SelectedListName.Text = "In Session Computers";
            ini.Write("List", "2", "General Settings");
            HostListView.ItemsSource = null;
            HostListView.Visibility = Visibility.Visible;
            EmptyList.Visibility = Visibility.Collapsed;
            InsessionListCheck();
            string searchText = treeSearchBox.Text.ToLower();
            if (string.IsNullOrEmpty(searchText.ToLower()))
            {
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "2");
                // As with the online list, only a real click (non-null sender) expands every group
                // and changes the icon to "collapse all".
                if (sender != null)
                {
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;
                        AddToExpandList(InSessionExpandGroupList, item.group_name);
                    }
                    ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = "Collapse all groups";
                }

                this.GroupGrid.Visibility = Visibility.Visible;
                ListGrid.Visibility = Visibility.Collapsed;
                GroupHostListView.Visibility = Visibility.Visible;
                if (Ent_ObsColGrpHostListData.Count == 0)
                {
                    this.EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    ListGrid.Visibility = Visibility.Visible;
                    this.GroupGrid.Visibility = Visibility.Collapsed;
                    NoListContent = "No Computers.";
                }
                else
                {
                    var Rang2DrectedList = Ent_ObsColGrpHostListData.Where(x => x.group_name == "Default").ToList();

                    try
                    {
                        if (Rang2DrectedList != null && Ent_ObsColGrpHostListData.Contains(Rang2DrectedList[0]))
                        {
                            Ent_ObsColGrpHostListData.Remove(Rang2DrectedList[0]);
                            Ent_ObsColGrpHostListData.Insert(0, Rang2DrectedList[0]);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                }


            }
            else
            {
                if (InsessionList.Where(a => a.MachineName.ToLower().Contains(searchText.ToLower())).ToList().Count > 0)
                {
                    Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "2");
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;
                    }

                    this.GroupGrid.Visibility = Visibility.Visible;
                    ListGrid.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Visible;
                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        this.EmptyList.Visibility = Visibility.Visible;
                        HostListView.Visibility = Visibility.Collapsed;
                        GroupHostListView.Visibility = Visibility.Collapsed;
                        ListGrid.Visibility = Visibility.Visible;
                        this.GroupGrid.Visibility = Visibility.Collapsed;
                        NoListContent = "No Results";
                    }
                    else
                    {
                        GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                    }

                }
                else
                {
                    this.EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    ListGrid.Visibility = Visibility.Visible;
                    this.GroupGrid.Visibility = Visibility.Collapsed;
                    NoListContent = "No Search Results";
                }
            }
            GeneralRefreshForXaml();
            CheckForExpandTreeViewItem(SelectedListName.Text);
            this.CollapseSetUpAccessDownArrow();
        }

        /// <summary>
        /// This is the offline counterpart, using list code "3" in the settings and "0" for
        /// getGroups2.
        /// </summary>
        private void OfflineComputerList_Click(object sender, RoutedEventArgs e)
        {
            ClearUISelection();
            App.IfExpandCollapseClick = false;
            App.IfGroupIsExpanded = true;
            ExpandGroupName = string.Empty;
            SelectedListName.Text = "Offline Computers";
            ini.Write("List", "3", "General Settings");
            HostListView.ItemsSource = null;
            HostListView.Visibility = Visibility.Visible;
            EmptyList.Visibility = Visibility.Collapsed;
            OfflineListCheck();
            string searchText = treeSearchBox.Text.ToLower();
            if (string.IsNullOrEmpty(searchText.ToLower()))
            {
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "0");

                // Only a real click (non-null sender) resets every offline group to expanded.
                // Calls made from code keep the current state.
                if (sender != null)
                {
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;
                        AddToExpandList(OffLineExpandGroupList, item.group_name);
                    }
                    ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = "Collapse all groups";
                }

                this.GroupGrid.Visibility = Visibility.Visible;
                ListGrid.Visibility = Visibility.Collapsed;
                GroupHostListView.Visibility = Visibility.Visible;
                if (Ent_ObsColGrpHostListData.Count == 0)
                {
                    this.EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    ListGrid.Visibility = Visibility.Visible;
                    this.GroupGrid.Visibility = Visibility.Collapsed;
                    NoListContent = "No Computers.";
                }
                else
                {
                    var Rang2DrectedList = Ent_ObsColGrpHostListData.Where(x => x.group_name == "Default").ToList();

                    try
                    {
                        if (Rang2DrectedList != null && Ent_ObsColGrpHostListData.Contains(Rang2DrectedList[0]))
                        {
                            Ent_ObsColGrpHostListData.Remove(Rang2DrectedList[0]);
                            Ent_ObsColGrpHostListData.Insert(0, Rang2DrectedList[0]);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                }
            }
            else
            {
                if (OfflineList.Where(a => a.MachineName.ToLower().Contains(searchText.ToLower())).ToList().Count > 0)
                {
                    Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "0");
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;
                        // Unlike the online and in-session searches, an offline search also
                        // records the matched groups as expanded. This keeps them open when the
                        // list is shown again.
                        if (!OffLineExpandGroupList.Contains(item.group_name))
                        {
                            OffLineExpandGroupList.Add(item.group_name);
                        }
                    }

                    this.GroupGrid.Visibility = Visibility.Visible;
                    ListGrid.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Visible;
                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        this.EmptyList.Visibility = Visibility.Visible;
                        HostListView.Visibility = Visibility.Collapsed;
                        GroupHostListView.Visibility = Visibility.Collapsed;
                        ListGrid.Visibility = Visibility.Visible;
                        this.GroupGrid.Visibility = Visibility.Collapsed;
                        NoListContent = "No Results";
                    }
                    else
                    {

                        GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                    }
                }
                else
                {
                    ListGrid.Visibility = Visibility.Visible;
                    this.EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    NoListContent = "No Search Results";
                }
            }
            // Only the offline handler refreshes HostListView explicitly before the general
            // refresh.
            HostListView.Items.Refresh();
            GeneralRefreshForXaml();
            CheckForExpandTreeViewItem(SelectedListName.Text);
            this.CollapseSetUpAccessDownArrow();
        }

        private void BorderForSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the search border discards any pending renames and the window context menu
            // before focus moves to the search box.
            TobeRenamedList.Clear();
            try
            {
                this.ContextMenu = null;
            }
            catch (Exception)
            {
            }

            if (!this.treeSearchBox.IsFocused)
            {
                this.treeSearchBox.Focus();
            }
        }

        private void LogoutArrow_MouseEnter(object sender, MouseEventArgs e)
        {
            LogoutArrow.Source = new BitmapImage(new Uri("/Resources/dropdown_hover.png", UriKind.Relative));
        }

        private void LogoutArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            LogoutArrow.Source = new BitmapImage(new Uri("/Resources/dropdown-icon.png", UriKind.Relative));
        }

        private void InstantLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            this.InstantLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 220, 255));
        }

        private void InstantLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            this.InstantLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }

        private void AccessInstantlabel_MouseEnter(object sender, MouseEventArgs e)
        {
            AccessInstantLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 220, 255));
        }

        private void AccessInstantlabel_MouseLeave(object sender, MouseEventArgs e)
        {

            AccessInstantLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }

        private void LoginLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            LoginLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 220, 255));
        }

        private void LoginLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            LoginLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand or arrow cursor is applied only when the window is not showing the wait
            // cursor, so a busy indicator is not replaced by hovering.
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
            }
            DropDownForHostList.Source = new BitmapImage(new Uri("/Resources/dropdown-icon-hover.png", UriKind.Relative));
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
            }
            DropDownForHostList.Source = new BitmapImage(new Uri("/Resources/dropdown-icon.png", UriKind.Relative));
        }

        private void RefreshInstantAccessBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the refresh button becomes visible, meaning no session ID is on
            // screen. The ID and key rows are hidden, and the margins push the title and message
            // down to fill the space.
            if (RefreshInstantAccessBtn.Visibility == Visibility.Visible)
            {
                InstantAccessIDStack.Visibility = Visibility.Collapsed;
                InstantKeyStack.Visibility = Visibility.Collapsed;
                RefreshInstantAccessBtn.Margin = new Thickness(0, 86, 0, 142);
                GenrateSessionId.Margin = new Thickness(0, 50, 0, 0);
                ProvideInstantDisplayMessage.Text = "Generate an Access ID and Key for your associate to temporarily access this computer";
                ProvideInstantTitle.Margin = new Thickness(0, 131, 0, 0);
                ProvideInstantDisplayMessage.Margin = new Thickness(0, 168, 0, 0);
            }

        }

        private void EndSessionBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs when the end-session button appears, meaning an ID and key exist. Both rows are
            // shown and the layout is tightened to make room for them.
            if (EndSessionBtn.Visibility == Visibility.Visible)
            {
                InstantAccessIDStack.Visibility = Visibility.Visible;
                InstantKeyStack.Visibility = Visibility.Visible;
                RefreshInstantAccessBtn.Margin = new Thickness(0, 20, 0, 60);
                GenrateSessionId.Margin = new Thickness(0, 20, 0, 0);
                ProvideInstantDisplayMessage.Text = "Share this ID and Key with your associate to temporarily allow remote access to this computer";
                ProvideInstantTitle.Margin = new Thickness(0, 60, 0, 0);
                ProvideInstantDisplayMessage.Margin = new Thickness(0, 100, 0, 0);

            }

        }

        private void AboutRemotePC_Click(object sender, RoutedEventArgs e)
        {
            CommonUtilityFunctions.AboutRemotePC(this);
        }


        private void HelpForKey_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The error texts and upgrade button are cleared so the key description is the only
            // message shown in this area.
            this.CRAErrorText.Text = "";
            this.CRAErrorText2.Text = "";
            this.UpgradeAccountBtn.Visibility = Visibility.Collapsed;
            this.KeyDescription.Visibility = Visibility.Visible;
            if (KeyDesribe == null)
            {
                KeyDesribe = new DispatcherTimer();
            }
            // The timer is reused across clicks, but the handler is added again on every click.
            // Each Tick after repeated clicks therefore runs HideKeyDescription once per earlier
            // click.
            KeyDesribe.Interval = TimeSpan.FromMilliseconds(7000);
            KeyDesribe.IsEnabled = true;
            KeyDesribe.Tick += HideKeyDescription;
        }

        private void HostKeyBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus is set only when the sender is a UIElement; any other sender is ignored.
                var control = sender as UIElement;

                if (control == null)
                    return;

                control.Focus();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception focusing on host key: " + ex.Message);
            }

        }

        private void HostKeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                var passwordBox = sender as PasswordBox;
                // Focus moves on only when exactly one character is in the focused box, so each
                // box takes a single key character before the next box gets focus. Typing into a
                // box that already holds a character does not move focus.
                if (passwordBox.IsFocused && passwordBox.Password.Length == 1)
                {
                    passwordBox.MoveFocus(tRequest);
                    // After MoveFocus, Focus is called on the same box again. Removing either call
                    // changes which box ends up focused after a keystroke.
                    passwordBox.Focus();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception during Password Change: " + ex.Message);
            }
        }



        /// <summary>
        /// Reports whether this computer appears in a '|'-separated host list, matched by its host
        /// description or its ID. The argument must not be null, because Split is called on it
        /// directly.
        /// </summary>
        private bool CheckIfCurrentHostPresent(string listOfHostDesc)
        {
            {
                bool flag = false;
                // The string is split on '|' and the first two fields are skipped; only fields
                // from index 2 onward are compared as host identifiers. A string with fewer than
                // three fields returns false.
                string[] validItemsArray = (listOfHostDesc.Split('|'));
                for (int i = 2; i < validItemsArray.Length; i++)
                {
                    // A field matches if, after trimming, it equals either the stored host
                    // description or the stored ID. Both ini values are read again on each pass of
                    // the loop.
                    if (validItemsArray[i].Trim() == (ini.Read("Host Description", "RegSettings")).Trim() || validItemsArray[i].Trim() == (ini.Read("ID", "General Settings").Trim()))
                    {
                        flag = true;
                        break;
                    }
                }
                return flag;
            }
        }
    }
}
