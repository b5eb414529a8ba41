/*
 * Drives the host-list window's in-session and offline filter views, several hover and visibility
 * handlers, host-key entry focus, and Wake-on-LAN sending. Each list handler records its list
 * index in the settings file and rebuilds the grouped data through getGroups2 with a status code.
 * It moves the Default group to the top, then switches between the group grid and the
 * empty-message panel. TriggerWOL_Click parses the clicked item's pipe-separated WOL string: a
 * "1|" string is sent either locally or as websocket messages to relay machines, using a temporary
 * socket from CreateTempWebSocket when no shared socket exists. A "2|" string is sent with the
 * address and port it carries. Either way a notification is shown and a 7-second DispatcherTimer
 * closes it through NotificationClose.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Channels;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shows the in-session computers as expandable groups, either unfiltered or narrowed by
        /// the tree search text. It ends with the same three refresh calls on every branch.
        /// </summary>
        private void InsessionComputerList_Click(object sender, RoutedEventArgs e)
        {
            // Resets the shared expand/collapse flags and the remembered expanded group so the new
            // list starts from a known state.
            App.IfExpandCollapseClick = false;
            App.IfGroupIsExpanded = true;
            ExpandGroupName = string.Empty;
            SelectedListName.Text = ObriTo.Properties.strings.String_InSessionComputers;
            // Persists list index 2 under "List" in General Settings; the offline handler writes 3
            // for its list.
            ini.Write("List", "2", "General Settings");
            // Detaches the flat list's source first so the stale list from the previous view can't
            // stay bound while the grouped view is rebuilt.
            HostListView.ItemsSource = null;
            HostListView.Visibility = Visibility.Visible;
            EmptyList.Visibility = Visibility.Collapsed;
            // Called before the search branch, which reads InsessionList.
            InsessionListCheck();
            // Search is case-insensitive: both the box text and each machine name are lowercased
            // before Contains. An empty box takes the unfiltered branch.
            var searchText = treeSearchBox.Text.ToLower();
            #region Condition: No Search Text
            if (string.IsNullOrEmpty(searchText.ToLower()))
            {
                // Status code "2" selects the in-session groups. The search text is empty here, so
                // no name filter applies.
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "2");

                // Only a real click (non-null sender) forces every group open and records it in
                // InSessionExpandGroupList. Calls from code with a null sender keep the current
                // expansion and icon.
                if (sender != null)
                {
                    foreach (var val in Ent_ObsColGrpHostListData)
                    {
                        val.IsExpanded = true;
                        AddToExpandList(InSessionExpandGroupList, val.group_name);
                    }

                    ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_CollapseGroups;
                }
                GroupGrid.Visibility = Visibility.Visible;
                ListGrid.Visibility = Visibility.Collapsed;
                GroupHostListView.Visibility = Visibility.Visible;

                // With no groups, the view falls back to the flat grid showing EmptyList, whose
                // text comes from NoListContent.
                if (Ent_ObsColGrpHostListData.Count == 0)
                {
                    EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    ListGrid.Visibility = Visibility.Visible;
                    GroupGrid.Visibility = Visibility.Collapsed;
                    NoListContent = ObriTo.Properties.strings.NO_COMPUTERS;
                }
                else
                {
                    // Moves the Default group to index 0. For example, [A, Default, B] becomes [A,
                    // B] after Remove and [Default, A, B] after Insert.
                    List<GroupListDataModel> Def = Ent_ObsColGrpHostListData.Where(x => x.group_name == ObriTo.Properties.strings.DEFAULT).ToList();

                    // If no group is named Default, Def is empty, Def[0] throws, and the catch
                    // leaves the order as getGroups2 returned it.
                    try
                    {
                        if (Def != null)
                        {
                            if (Ent_ObsColGrpHostListData.Contains(Def[0]))
                            {
                                Ent_ObsColGrpHostListData.Remove(Def[0]);

                                Ent_ObsColGrpHostListData.Insert(0, Def[0]);
                            }
                        }

                    }
                    catch (Exception error)
                    {

                    }
                    // Binding happens after the reorder so the view shows Default first.
                    GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                }
            }
            #endregion
            #region Condition: Search Text
            else
            {
                List<GroupListDataModel> list = new List<GroupListDataModel>();

                // Only decides whether any in-session machine name contains the text, e.g. "lab"
                // matches "LAB-PC01". The groups shown are rebuilt by getGroups2 using the same
                // search text.
                var matchingMachines = InsessionList.Where(a => a.MachineName.ToLower().Contains(searchText.ToLower())).ToList();

                if (matchingMachines.Count > 0)
                {
                    // Same status code "2" as the unfiltered branch, now with the search text
                    // passed in.
                    Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "2");

                    // Search results open every group, but unlike the unfiltered branch they are
                    // not added to InSessionExpandGroupList.
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;
                    }

                    GroupGrid.Visibility = Visibility.Visible;
                    ListGrid.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Visible;

                    // A machine can match in InsessionList while getGroups2 still returns no
                    // groups; that case shows the no-result message.
                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        EmptyList.Visibility = Visibility.Visible;
                        HostListView.Visibility = Visibility.Collapsed;
                        GroupHostListView.Visibility = Visibility.Collapsed;
                        ListGrid.Visibility = Visibility.Visible;
                        GroupGrid.Visibility = Visibility.Collapsed;
                        NoListContent = ObriTo.Properties.strings.String_NoSearchResult;
                    }
                    else
                    {
                        GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                    }
                }
                else
                {
                    // No machine matched, so the group view is hidden and the no-result message is
                    // shown.
                    EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    ListGrid.Visibility = Visibility.Visible;
                    GroupGrid.Visibility = Visibility.Collapsed;
                    NoListContent = ObriTo.Properties.strings.String_NoSearchResult;
                }
            }
            #endregion
            // These run after either branch so the shared display state, the tree selection and
            // the arrow match the chosen list.
            GeneralRefreshForXaml(false);
            CheckForExpandTreeViewItem(SelectedListName.Text);
            CollapseSetUpAccessDownArrow();
        }
        /// <summary>
        /// Mirrors the in-session handler for offline computers: status code "0", list index 3,
        /// OfflineList for matching and OffLineExpandGroupList for expansion. It clears any UI
        /// selection first.
        /// </summary>
        private void OfflineComputerList_Click(object sender, RoutedEventArgs e)
        {
            ClearUISelection();

            App.IfExpandCollapseClick = false;
            App.IfGroupIsExpanded = true;
            ExpandGroupName = string.Empty;
            SelectedListName.Text = ObriTo.Properties.strings.String_OfflineComputers;
            ini.Write("List", "3", "General Settings");
            HostListView.ItemsSource = null;
            HostListView.Visibility = Visibility.Visible;
            EmptyList.Visibility = Visibility.Collapsed;
            OfflineListCheck();
            var searchText = treeSearchBox.Text.ToLower();

            if (string.IsNullOrEmpty(searchText.ToLower()))
            {
                // Status code "0" selects offline groups.
                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "0");
                // As in the in-session view, only a real click forces all groups open and records
                // them.
                if (sender != null)
                {
                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;
                        AddToExpandList(OffLineExpandGroupList, item.group_name);
                    }
                    ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_CollapseGroups;
                }

                GroupGrid.Visibility = Visibility.Visible;
                ListGrid.Visibility = Visibility.Collapsed;
                GroupHostListView.Visibility = Visibility.Visible;

                if (Ent_ObsColGrpHostListData.Count == 0)
                {
                    EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    ListGrid.Visibility = Visibility.Visible;
                    GroupGrid.Visibility = Visibility.Collapsed;
                    NoListContent = ObriTo.Properties.strings.NO_COMPUTERS;
                }
                else
                {
                    // Same Default-first reorder; the catch absorbs the out-of-range access when
                    // there is no Default group.
                    List<GroupListDataModel> Def = Ent_ObsColGrpHostListData.Where(x => x.group_name == ObriTo.Properties.strings.DEFAULT).ToList();

                    try
                    {
                        if (Def != null)
                        {
                            if (Ent_ObsColGrpHostListData.Contains(Def[0]))
                            {
                                Ent_ObsColGrpHostListData.Remove(Def[0]);

                                Ent_ObsColGrpHostListData.Insert(0, Def[0]);
                            }
                        }

                    }
                    catch (Exception error)
                    {

                    }
                    GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                }
            }
            else
            {
                List<GroupListDataModel> list = new List<GroupListDataModel>();

                // Matching is a case-insensitive substring test on MachineName, used only as a
                // yes/no gate before rebuilding the groups.
                var matchingMachines = OfflineList.Where(a => a.MachineName.ToLower().Contains(searchText.ToLower())).ToList();

                if (matchingMachines.Count > 0)
                {
                    Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "0");

                    foreach (var item in Ent_ObsColGrpHostListData)
                    {
                        item.IsExpanded = true;

                        // Unlike the in-session search branch, search results here are also
                        // recorded as expanded, without adding duplicates.
                        if (!OffLineExpandGroupList.Contains(item.group_name))
                        {
                            OffLineExpandGroupList.Add(item.group_name);
                        }
                    }
                    GroupGrid.Visibility = Visibility.Visible;
                    ListGrid.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Visible;

                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        EmptyList.Visibility = Visibility.Visible;
                        HostListView.Visibility = Visibility.Collapsed;
                        GroupHostListView.Visibility = Visibility.Collapsed;
                        ListGrid.Visibility = Visibility.Visible;
                        GroupGrid.Visibility = Visibility.Collapsed;
                        NoListContent = ObriTo.Properties.strings.String_NoSearchResult;
                    }
                    else
                    {
                        GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                    }
                }
                else
                {
                    // This branch shows ListGrid and EmptyList but leaves GroupGrid at whatever
                    // visibility it already had.
                    ListGrid.Visibility = Visibility.Visible;
                    EmptyList.Visibility = Visibility.Visible;
                    HostListView.Visibility = Visibility.Collapsed;
                    GroupHostListView.Visibility = Visibility.Collapsed;
                    NoListContent = ObriTo.Properties.strings.String_NoSearchResult;
                }
            }
            // Refreshes the flat list's items after its source was cleared above, before the
            // shared refresh steps.
            HostListView.Items.Refresh();
            GeneralRefreshForXaml(false);
            CheckForExpandTreeViewItem(SelectedListName.Text);
            CollapseSetUpAccessDownArrow();
        }
        /// <summary>
        /// Clicking the search area clears the pending rename list, removes the window's context
        /// menu and gives the search box keyboard focus.
        /// </summary>
        private void BorderForSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TobeRenamedList.Clear();

            try
            {
                this.ContextMenu = null;
            }
            catch (Exception ex)
            {
            }
            // The focus check avoids calling Focus again when the box already has it.
            if (!treeSearchBox.IsFocused)
                treeSearchBox.Focus();
        }
        /// <summary>
        /// Swaps in the hover image for the logout dropdown arrow; the MouseLeave handler restores
        /// the normal icon.
        /// </summary>
        internal void LogoutArrow_MouseEnter(object sender, MouseEventArgs e)
        {
            LogoutArrow.Source = new BitmapImage(new Uri("/Resources/dropdown_hover.png", UriKind.Relative));
        }
        internal void LogoutArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            LogoutArrow.Source = new BitmapImage(new Uri("/Resources/dropdown-icon.png", UriKind.Relative));
        }
        /// <summary>
        /// Hover tints the label text light blue (ARGB 255,170,220,255); MouseLeave sets it back to
        /// opaque white. The two access-label and login-label pairs below follow the same pattern.
        /// </summary>
        private void InstantLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            InstantLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 220, 255));
        }
        private void InstantLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            InstantLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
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
        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application. It is only changed when the
        /// window is not showing the wait cursor, so a busy indicator is not replaced by the hand.
        /// </summary>
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
            DropDownForHostList.Source = new BitmapImage(new Uri("/Resources/dropdown-icon-hover.png", UriKind.Relative));
        }
        /// <summary>
        /// Restores the arrow cursor under the same wait-cursor guard and swaps the dropdown image
        /// back.
        /// </summary>
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
            DropDownForHostList.Source = new BitmapImage(new Uri("/Resources/dropdown-icon.png", UriKind.Relative));
        }
        /// <summary>
        /// Fires on any visibility change but acts only when the refresh button becomes visible. It
        /// then hides the ID and key stacks and shifts the layout. Thickness takes left, top,
        /// right, bottom.
        /// </summary>
        private void RefreshInstantAccessBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (RefreshInstantAccessBtn.Visibility == Visibility.Visible)
            {
                InstantAccessIDStack.Visibility = Visibility.Collapsed;
                InstantKeyStack.Visibility = Visibility.Collapsed;
                RefreshInstantAccessBtn.Margin = new Thickness(0, 86, 0, 142);
                GenrateSessionId.Margin = new Thickness(0, 50, 0, 0);
                ProvideInstantDisplayMessage.Text = ObriTo.Properties.strings.String_GenerateAccessIDKey;
                ProvideInstantTitle.Margin = new Thickness(0, 131, 0, 0);
                ProvideInstantDisplayMessage.Margin = new Thickness(0, 168, 0, 0);
            }
        }
        /// <summary>
        /// The counterpart layout: when the end-session button appears, the ID and key stacks are
        /// shown with tighter margins and the share-ID message. Neither handler acts when its
        /// button is hidden.
        /// </summary>
        private void EndSessionBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (EndSessionBtn.Visibility == Visibility.Visible)
            {
                InstantAccessIDStack.Visibility = Visibility.Visible;
                InstantKeyStack.Visibility = Visibility.Visible;
                RefreshInstantAccessBtn.Margin = new Thickness(0, 20, 0, 60);
                GenrateSessionId.Margin = new Thickness(0, 20, 0, 0);
                ProvideInstantDisplayMessage.Text = ObriTo.Properties.strings.String_ShareIDKey;
                ProvideInstantTitle.Margin = new Thickness(0, 60, 0, 0);
                ProvideInstantDisplayMessage.Margin = new Thickness(0, 100, 0, 0);
            }
        }
        /// <summary>
        /// The click already runs on the UI thread, so Invoke runs the about dialog immediately on
        /// that thread.
        /// </summary>
        private void AboutCalvaBex_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
            {
                ObriTo.Common.CommonUtilityFunctions.AboutCalvaBex(this);
            });
        }
        /// <summary>
        /// Clears both error texts and the upgrade button, shows the key description, and starts a
        /// 7000 ms timer whose tick runs HideKeyDescription.
        /// </summary>
        internal void HelpForKey_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CRAErrorText.Text = "";
            CRAErrorText2.Text = "";
            UpgradeAccountBtn.Visibility = Visibility.Collapsed;
            KeyDescription.Visibility = Visibility.Visible;
            // The timer is created once and reused on later clicks; each click sets its interval
            // again and re-enables it.
            if (KeyDesribe == null)
            {
                KeyDesribe = new DispatcherTimer();
            }
            KeyDesribe.Interval = TimeSpan.FromMilliseconds(7000);
            KeyDesribe.IsEnabled = true;
            KeyDesribe.Tick += HideKeyDescription;
        }
        /// <summary>
        /// Gives keyboard focus to the host key box as soon as it loads. A sender that is not a
        /// UIElement is ignored, and focus exceptions are only logged.
        /// </summary>
        private void HostKeyBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                UIElement uiElement = sender as UIElement;
                if (uiElement == null)
                {
                    return;
                }
                uiElement.Focus();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception focusing on host key: " + ex.Message);
            }
        }
        /// <summary>
        /// Reacts only while the changed PasswordBox has focus and holds exactly one character. It
        /// moves focus to the next element in tab order and then calls Focus on the same box.
        /// </summary>
        private void HostKeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                DependencyObject _ = Keyboard.FocusedElement as DependencyObject;
                // If the sender is not a PasswordBox, pb is null; the resulting exception is
                // caught and logged.
                PasswordBox pb = sender as PasswordBox;
                if (pb.IsFocused)
                {
                    if (pb.Password.Length == 1)
                    {
                        pb.MoveFocus(tRequest);
                        pb.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception during Password Change: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when any field from index 2 onward matches this machine's host description
        /// from HostDesc.ini or its ID from General Settings. Fields 0 and 1 are skipped because
        /// they hold the prefix and MAC.
        /// </summary>
        private bool CheckIfCurrentHostPresent(string listOfHostDesc)
        {
            bool found = false;
            IniFileForUnicode hostIni = new IniFileForUnicode("HostDesc.ini");

            string[] hostParams = listOfHostDesc.Split('|');
            // Example: "1|mac|hostA|hostB" compares hostA and then hostB, and stops at the first
            // match. Both sides are trimmed before comparing.
            for (int i = 2; i < hostParams.Length; i++)
            {
                if (hostParams[i].Trim() == hostIni.ReadUnicodeData("Host Description", "RegSettings").Trim() ||
                    hostParams[i].Trim() == (ini.Read("ID", "General Settings")).Trim())
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Sends Wake-on-LAN for the row whose button was clicked. Every failure, including a null
        /// data context, ends in the outer catch and is logged.
        /// </summary>
        private void TriggerWOL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row's GroupListDataModel comes from the DataContext of the element that
                // raised the click.
                GroupListDataModel heldItem = ((FrameworkElement)e.OriginalSource).DataContext as GroupListDataModel;

                RPCSuiteLog.WriteLogFile("WOL Click - heldItem [" + heldItem.MachineName + "]");

                string SavedMediators = heldItem.WOLString.Trim();
                RPCSuiteLog.WriteLogFile("WOL Click - SavedMediators [" + SavedMediators + "]");

                // The split fields are captured by the local-send thread below.
                var WolStrinfArr = SavedMediators.Split('|').ToArray();

                // In a "1|" string, field 1 is the MAC used for the local packet and fields 2
                // onward name the machines that can relay the request.
                if (SavedMediators.StartsWith("1|"))
                {
                    // The packet goes out directly only when ServiceType is "2", ServiceStarted is
                    // "1", and this machine appears in the string. Otherwise the request is
                    // relayed through the websocket.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2"
                        && ini.Read("ServiceStarted", "General Settings").Trim() == "1"
                        && CheckIfCurrentHostPresent(SavedMediators))
                    {
                        // The magic packet is sent on a separate thread so the click handler does
                        // not wait on the network. Its exceptions are logged inside the thread.
                        var wolThread = new Thread(() =>
                        {
                            try
                            {
                                // Fixed broadcast arguments for the local send, unlike the "2|"
                                // path, which takes its arguments from the string.
                                CBroadCastData broadCost = new CBroadCastData(9, false, "0");

                                string MacIDForWOLFirst = WolStrinfArr[1];

                                RPCSuiteLog.WriteLogFile("WOL Click - First Mediator MacID [" + MacIDForWOLFirst + "]");

                                CWolClient wolClient = new CWolClient(MacIDForWOLFirst);
                                wolClient.BroadcastMagicPacket(ref broadCost);
                                RPCSuiteLog.WriteLogFile("WOL Click - First Mediator - After BroadcastMagicPacket");
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Unable to use WOL(Local): exception: " + ex.ToString());
                            }
                        });

                        wolThread.Start();

                        // More than three fields means at least two relay names after the MAC,
                        // e.g. "1|mac|hostA|hostB". The whole string is then also passed on as a
                        // broadcast.
                        if (WolStrinfArr.Length > 3)
                        {
                            string BroadCastMessage = string.Empty;
                            // Placeholders are filled with Replace rather than string.Format,
                            // since the JSON braces would make string.Format throw.
                            BroadCastMessage = "{\"message_type\":\"MESSAGE_BROADCAST\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";
                            BroadCastMessage = BroadCastMessage.Replace("{0}", SavedMediators);
                            RPCSuiteLog.WriteLogFile("WOL Click - broadcastMsg [" + BroadCastMessage + "]");

                            // Stores the broadcast under the desktop username in the "End Session
                            // Broadcast" section, then signals the named global event.
                            ini.Write(ini.Read("Username", "DesktopIconClick"), BroadCastMessage, "End Session Broadcast");

                            // A named event under the Global\ prefix can be opened by other
                            // processes and sessions. ManualReset keeps it signalled after Set
                            // until something resets it.
                            EventWaitHandle hWaitEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCEndInSession");
                            hWaitEvent.Set();
                            RPCSuiteLog.WriteLogFile("WOL event set");
                        }
                    }
                    else
                    {
                        string MessageTo = string.Empty;
                        try
                        {
                            MacIDStruct param = new MacIDStruct();
                            param.wolString = SavedMediators.Split('|');
                            param.macidstring = new List<string>();

                            // Reloads all groups with no search text or status filter, so the MAC
                            // lookups below can see every host. This replaces the list bound to
                            // the view.
                            Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, string.Empty, "");

                            // Runs once per field after the prefix. Each pass applies all five
                            // lookup helpers to every group and fills param.macidstring.
                            for (int i = 1; i < param.wolString.Count(); i++)
                            {
                                // ToList takes a snapshot so ForEach can be used on the observable
                                // collection.
                                Ent_ObsColGrpHostListData.ToList().ForEach(x => GetMacID(x, param));
                                Ent_ObsColGrpHostListData.ToList().ForEach(x => GetSavedMacID(x, param));
                                Ent_ObsColGrpHostListData.ToList().ForEach(x => GetSavedMacID_Group(x, param));
                                Ent_ObsColGrpHostListData.ToList().ForEach(x => GetSavedIP(x, param));
                                Ent_ObsColGrpHostListData.ToList().ForEach(x => GetSavedIP_Group(x, param));
                            }

                            // A temporary socket is created only when no shared host-list socket
                            // exists; it is closed after sending.
                            WebSocketClient.RPCWebSocketClient tempWebSockForMsgTo = null;
                            if (webSockForHostList == null)
                            {
                                tempWebSockForMsgTo = CreateTempWebSocket();
                            }

                            foreach (string MAC in param.macidstring)
                            {
                                // Each collected entry is split as machine ID then username to
                                // address the MESSAGE_TO. An entry without a second part throws
                                // here, which leads to the broadcast fallback.
                                string[] toParams = MAC.Split('|');

                                MessageTo = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{1}\",\"to_username\":\"{2}\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";
                                MessageTo = MessageTo.Replace("{1}", toParams[0]);
                                MessageTo = MessageTo.Replace("{2}", toParams[1]);
                                MessageTo = MessageTo.Replace("{0}", SavedMediators);
                                // Prefers the shared socket; the temporary one is used only when
                                // the shared one was null at the start.
                                if (webSockForHostList != null)
                                {
                                    webSockForHostList.SendData(MessageTo);
                                    RPCSuiteLog.WriteLogFile("WOL MESSAGE_TO to Mediator MacID [" + toParams[0] + "][" + MessageTo + "]");
                                }
                                else
                                {
                                    tempWebSockForMsgTo.SendData(MessageTo);
                                    RPCSuiteLog.WriteLogFile("WOL MESSAGE_TO to Mediator MacID [" + toParams[0] + "][" + MessageTo + "]");
                                }
                            }
                            // Closes the temporary socket only if it connected, and drops the
                            // reference either way.
                            if (tempWebSockForMsgTo != null)
                            {
                                if (tempWebSockForMsgTo.isConnected)
                                {
                                    tempWebSockForMsgTo.CloseConnection();
                                }
                                tempWebSockForMsgTo = null;
                            }
                        }
                        catch (Exception excep)
                        {
                            // Any failure in the lookup or send, including a null temporary
                            // socket, falls back to one MESSAGE_BROADCAST. That fallback goes out
                            // only when the shared socket exists.
                            RPCSuiteLog.WriteLogFile("Exception @ WOL MESSAGE_TO, sowe are going to MESSAGE_BROADCAST [" + excep.ToString() + "]");

                            MessageTo = "{\"message_type\":\"MESSAGE_BROADCAST\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";
                            MessageTo = MessageTo.Replace("{0}", SavedMediators);
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(MessageTo);
                                RPCSuiteLog.WriteLogFile("WOL BroadCostMessage  - [" + MessageTo + "]");
                            }
                        }
                        RPCSuiteLog.WriteLogFile("WOL event set");
                    }

                    // Replaces any notification still open from an earlier click before showing
                    // one for this machine.
                    if (NotificationForWOl != null)
                    {
                        NotificationForWOl.Close();
                    }

                    NotificationForWOl = new Notification.RemoteUpdate("RemoteUpdateNotification", true, heldItem.MachineName);
                    NotificationForWOl.Show();

                    // The close timer is reused; NotificationClose disables it after the first
                    // tick.
                    if (NotificationCloseTimer == null)
                    {
                        NotificationCloseTimer = new DispatcherTimer();
                    }
                    NotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                    NotificationCloseTimer.IsEnabled = true;
                    NotificationCloseTimer.Tick += NotificationClose;
                }
                else if (SavedMediators.StartsWith("2|"))
                {
                    RPCSuiteLog.WriteLogFile("WOL Click - Public IP [" + SavedMediators + "]");
                    // A "2|" string must have exactly four fields: comma-separated MACs, an
                    // address and an integer port. Any other count sends nothing and shows no
                    // notification.
                    string[] SavedWolParametrs = SavedMediators.Split('|').ToArray();

                    if (SavedWolParametrs.Length == 4)
                    {
                        try
                        {
                            // Sends one packet per MAC in field 1, e.g. "2|m1,m2|addr|port" sends
                            // for m1 and then m2 with the same address and port.
                            var wolLocalThread = new Thread(() =>
                            {
                                try
                                {
                                    // Convert.ToInt32 throws on a non-numeric port. That is caught
                                    // and logged inside the thread, so the UI thread is not
                                    // affected.
                                    CBroadCastData broadCost = new CBroadCastData(Convert.ToInt32(SavedWolParametrs[3]), true, SavedWolParametrs[2]);
                                    string[] Macids = SavedWolParametrs[1].Split(',');

                                    for (int i = 0; i < Macids.Length; i++)
                                    {

                                        CWolClient wolClient = new CWolClient(Macids[i]);
                                        wolClient.BroadcastMagicPacket(ref broadCost);
                                        RPCSuiteLog.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket - macID -" + Macids[i]);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                }
                            });

                            wolLocalThread.Start();

                            // A second thread sends once more with the whole field 1 passed to
                            // CWolClient as a single value.
                            var wolPublicThread = new Thread(() =>
                            {
                                try
                                {
                                    CBroadCastData broadCost = new CBroadCastData(Convert.ToInt32(SavedWolParametrs[3]), true, SavedWolParametrs[2]);
                                    CWolClient wolClientPub = new CWolClient(SavedWolParametrs[1]);
                                    wolClientPub.BroadcastMagicPacket(ref broadCost);
                                    RPCSuiteLog.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket");
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                }
                            });

                            wolPublicThread.Start();

                            // The notification is shown as soon as both threads start, without
                            // waiting for the sends to finish.
                            if (NotificationForWOl != null)
                            {
                                NotificationForWOl.Close();
                            }

                            NotificationForWOl = new Notification.RemoteUpdate("RemoteUpdateNotification", true, heldItem.MachineName);
                            NotificationForWOl.Show();

                            if (NotificationCloseTimer == null)
                            {
                                NotificationCloseTimer = new DispatcherTimer();
                            }
                            NotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                            NotificationCloseTimer.IsEnabled = true;
                            NotificationCloseTimer.Tick += NotificationClose;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Unable to use WOL: exception: " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("TriggerWOL_Click: exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds, but does not connect or close, a websocket client for relaying WOL messages. The
        /// caller must close it. Any exception is logged and yields null.
        /// </summary>
        public WebSocketClient.RPCWebSocketClient CreateTempWebSocket()
        {
            WebSocketClient.RPCWebSocketClient tempWebSock = null;

            try
            {
                // The desktop username selects the mediator's token in the AT section. The viewer
                // token and the broker come from their own keys.
                var mediatorUsername = ini.Read("Username", "DesktopIconClick");
                var mediatorsAuthToken = ini.Read(mediatorUsername, "AT");
                var viewerAuthToken = ini.Read("ViewerAT", "AT");
                string Broker = ini.Read("WB", "Broker");
                // An empty broker setting falls back to the built-in default host.
                if (string.IsNullOrEmpty(Broker))
                {
                    Broker = "broker1.wol-relay.example";
                }

                // The tokens and this machine's ID, with "_wol" appended, go into the query
                // string. Values are inserted as read, with no URL encoding.
                string uri = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_wol", Broker, mediatorsAuthToken, viewerAuthToken, ini.Read("ID", "General Settings").Trim());

                //if there is a proxy
                var host = string.Empty;
                var proxyport = string.Empty;
                var proxyUserName = string.Empty;
                var proxyPassword = string.Empty;
                var finalProxyUri = string.Empty;

                var proxyType = ini.Read("proxytype", "Proxy Settings");
                // A proxy is used only for proxy types "1" and "2". The proxy URI is built only
                // when an address is set, but the username and password are still passed when it
                // is empty.
                if (proxyType == "1" || proxyType == "2")
                {
                    host = ini.Read("proxyip", "Proxy Settings");
                    proxyport = ini.Read("proxyport", "Proxy Settings");
                    proxyUserName = ini.Read("username", "Proxy Settings");
                    proxyPassword = ini.Read("password", "Proxy Settings");
                    if (!string.IsNullOrEmpty(host))
                    {
                        finalProxyUri = "http://" + host + ":" + proxyport;
                    }
                }
                tempWebSock = new WebSocketClient.RPCWebSocketClient(uri, finalProxyUri, proxyUserName, proxyPassword);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CreateTempWebSocket [" + ex.ToString() + "]");
            }

            return tempWebSock;
        }

        /// <summary>
        /// Timer tick handler: closes the WOL notification if one is open, clears the reference so
        /// the next click creates a new one, and stops the timer.
        /// </summary>
        private void NotificationClose(object sender, EventArgs e)
        {
            if (NotificationForWOl != null)
            {
                NotificationForWOl.Close();
            }

            NotificationForWOl = null;
            NotificationCloseTimer.IsEnabled = false;
        }

        /// <summary>
        /// Same close-and-stop pattern for the screenshot notification and its own timer.
        /// </summary>
        private void ScreenshotNotificationClose(object sender, EventArgs e)
        {
            if (NotificationforScreenshot != null)
            {
                NotificationforScreenshot.Close();
            }

            NotificationforScreenshot = null;
            ScreenshotNCloseTimer.IsEnabled = false;
        }
    }
}
