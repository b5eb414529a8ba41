/*
 * Drives search in the remote-computer window, including a session-id box that drops whitespace as
 * the user types. Typing in the tree search box hides the other panels and keeps cached groups
 * whose names match. It merges them with SearchOpt, which rebuilds group headers from a per-status
 * lookup chosen by the "List" setting in ini. Clearing the box restores the unfiltered view for
 * that same setting, either as flat host lists or as regrouped data shown through DisplayUIThread.
 * UpdateOptimizedSerachList is a separate host-level filter that hands its matches to
 * DisplayFinalSearchList. These paths share Searchtext, Ent_ObsColGrpHostListData, GroupNamesList
 * and the "List" setting.
 */
namespace ObriTo
{
    #region Namespaces
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.ServiceProcess;
    using System.Threading;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Web.Script.Serialization;
    using System.Xml.Linq;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using ObriTo;
    #endregion


    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        #region Variables

        #region Access Remote Computer Grid

        /// <summary>
        /// Clears any earlier error message, then keeps the session id free of whitespace before
        /// IntellisenseForInstant runs on it.
        /// </summary>
        private void SessionIdBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ErrorText.Visibility = Visibility.Collapsed;
            ErrorText.Text = "";
            var sessionIdText = SessionIdBox.Text;
            // Removes every whitespace character, including inner ones, so "12 34 5" becomes
            // "12345"; null or empty text is written back unchanged.
            SessionIdBox.Text = string.IsNullOrEmpty(sessionIdText) ? sessionIdText : new string(sessionIdText.Where(x => !Char.IsWhiteSpace(x)).ToArray());
            IntellisenseForInstant();
        }

        #endregion



        private bool IsSearchActive { get; set; }

        #endregion

        #region SearchEvaluation
        /// <summary>
        /// Builds one group header per group key returned by the status-specific lookup, with the
        /// matching hosts as its Children, and adds names to GroupNamesList as a side effect.
        /// </summary>
        private List<GroupListDataModel> SearchOpt(string SearchPattern)
        {
            List<GroupListDataModel> testList = new List<GroupListDataModel>();
            Dictionary<string, List<GroupListDataModel>> lstGroup = new Dictionary<string, List<GroupListDataModel>>();
            // The "List" value selects the lookup: "0" calls GetAllGroupsInfo, "1"
            // GetOnlineGroupsInfo, "2" GetInsessionGroupsInfo and "3" GetOfflineGroupsInfo, each
            // given the lowercased pattern.
            string SortState = ini.Read("List", "General Settings");
            switch (SortState)
            {
                case "3":
                    lstGroup = GetOfflineGroupsInfo(SearchPattern.ToLower());
                    break;
                case "1":
                    lstGroup = GetOnlineGroupsInfo(SearchPattern.ToLower());
                    break;
                case "2":
                    lstGroup = GetInsessionGroupsInfo(SearchPattern.ToLower());
                    break;
                case "0":
                    lstGroup = GetAllGroupsInfo(SearchPattern.ToLower());
                    break;
                // Any other value, including a missing setting, falls back to the full lookup and
                // writes an extra log line.
                default:
                    lstGroup = GetAllGroupsInfo(SearchPattern.ToLower());
                    RPCSuiteLog.WriteLogFile("GetAllGroupsInfo - search default");
                    break;
            }
            RPCSuiteLog.WriteLogFile("GetAllGroupsInfo - search");
            foreach (var lst in lstGroup)
            {
                // The "Default" key has no entry in lstGroupNameID, so its header is built by
                // hand: fixed font size 14, no edit button and Groupinfonumber -1.
                if (lst.Key == "Default")
                {
                    // "Default" is recorded in GroupNamesList even when none of its hosts match,
                    // while the header itself is only added when at least one does.
                    if (!GroupNamesList.Contains("Default"))
                    {
                        GroupNamesList.Add("Default");
                    }
                    if (lst.Value.Count > 0)
                    {
                        GroupListDataModel _grouplist = new GroupListDataModel();
                        _grouplist.group_name = "Default";
                        _grouplist.GroupFontSize = 14;
                        _grouplist.EditButtonVisibility = Visibility.Collapsed;
                        _grouplist.IsGroup = true;
                        _grouplist.Groupinfonumber = -1;
                        _grouplist.Children = new ObservableCollection<GroupListDataModel>(lst.Value);
                        // A child whose ConnectionStatus contains the "You’re on this computer"
                        // text marks the local machine. With 3 children, one of them local,
                        // HostListCount becomes " (3, your computer is in this group)"; with none
                        // local it is " (3)".
                        if (_grouplist.Children.Where(x => x.ConnectionStatus.Contains("You’re on this computer")).ToList().Count > 0)
                        {
                            if (_grouplist.Children.Count > 0)
                            {
                                _grouplist.HostListCount = " (" + _grouplist.Children.Count.ToString() + ", your computer is in this group)";
                            }
                        }
                        else
                        {
                            if (_grouplist.Children.Count > 0)
                            {
                                _grouplist.HostListCount = " (" + _grouplist.Children.Count.ToString() + ")";
                            }
                        }
                        testList.Add(_grouplist);
                    }
                }
                else
                {
                    // Keys are matched to lstGroupNameID by team_id, ignoring case; a key with no
                    // match is dropped and gives no header at all.
                    GroupNameID _drpdwn = lstGroupNameID.Where(x => x.team_id.ToLower() == lst.Key.ToLower()).FirstOrDefault();
                    if (_drpdwn != null)
                    {
                        GroupListDataModel _grouplist = new GroupListDataModel();
                        _grouplist.group_name = _drpdwn.team_name;
                        bool res = App.IfGroupIsExpanded;
                        // The key must be numeric text, because Convert.ToInt32 throws a
                        // FormatException for anything else.
                        _grouplist.Groupinfonumber = Convert.ToInt32(lst.Key.ToLower());
                        if (!GroupNamesList.Contains(_grouplist.group_name))
                        {
                            GroupNamesList.Add(_grouplist.group_name);
                        }
                        _grouplist.IsGroup = true;
                        _grouplist.Children = new ObservableCollection<GroupListDataModel>(lst.Value);
                        if (_grouplist.Children.Where(x => x.ConnectionStatus.Contains("You’re on this computer")).ToList().Count > 0)
                        {
                            if (_grouplist.Children.Count > 0)
                            {
                                _grouplist.HostListCount = " (" + _grouplist.Children.Count.ToString() + ", your computer is in this group)";
                            }
                        }
                        else
                        {
                            // Unlike the Default branch, an empty group here is still added, with
                            // HostListCount left unset.
                            if (_grouplist.Children.Count > 0)
                            {
                                _grouplist.HostListCount = " (" + _grouplist.Children.Count.ToString() + ")";
                            }
                        }
                        testList.Add(_grouplist);
                    }
                }
            }
            return testList;
        }
        #endregion

        /// <summary>
        /// On non-empty text, shows the merged result of group-name and host matches with all
        /// groups expanded. On empty text, rebuilds the list for the current "List" setting.
        /// </summary>
        private void treeSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null)
            {
                e.Handled = true;
            }
            bool searchFlag = false;
            ExpandGroupName = string.Empty;
            this.treeSearchBox.Tag = string.Empty;
            this.ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
            this.AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Visible;


            // The trimmed text decides the branch, so a box holding only spaces counts as cleared.
            if (!string.IsNullOrEmpty(this.treeSearchBox.Text.Trim()))
            {
                searchFlag = true;
                this.SearchCloseImage.Visibility = Visibility.Visible;
                this.Search.Visibility = Visibility.Collapsed;
                Searchtext = this.treeSearchBox.Text.Trim().ToLower();
                searchFlag = false;
                // Name matching runs on the cached groups and skips "Recently Accessed" and groups
                // with a null name. "pro" matches a group named "Production".
                ObservableCollection<GroupListDataModel> FilteredCollection = new ObservableCollection<GroupListDataModel>(OriginalObsColGrpHostListData
                    .Where(a => a.group_name != "Recently Accessed" && a.group_name != null && a.group_name.ToLower().Contains(Searchtext)));

                if (searchFlag)
                {
                    return;
                }
                // Both sets use GroupCompare for equality. In Union, elements of the first
                // sequence come first, so a group found by both name and host search keeps its
                // name-matched version from OriginalObsColGrpHostListData.
                HashSet<GroupListDataModel> downloadQueue = new HashSet<GroupListDataModel>(FilteredCollection, new GroupCompare());
                HashSet<GroupListDataModel> searchCollection = new HashSet<GroupListDataModel>(SearchOpt(Searchtext), new GroupCompare());
                var searchresult = downloadQueue.Union(searchCollection, new GroupCompare());
                if (!searchFlag)
                {
                    Ent_ObsColGrpHostListData = new List<GroupListDataModel>(searchresult);
                    // An empty merge switches to the list grid with the "No Results" message
                    // instead of showing an empty tree.
                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        EmptyList.Visibility = Visibility.Visible;
                        HostListView.Visibility = Visibility.Collapsed;
                        GroupHostListView.Visibility = Visibility.Collapsed;
                        ListGrid.Visibility = Visibility.Visible;
                        GroupGrid.Visibility = Visibility.Collapsed;
                        NoListContent = "No Results";
                    }
                    else
                    {
                        // The Default group is moved to index 0: it is removed from its current
                        // position by reference and reinserted at the front, so it appears once
                        // and on top.
                        List<GroupListDataModel> DefaultGroup = Ent_ObsColGrpHostListData.Where(x => x.group_name == "Default").ToList();
                        if (DefaultGroup.Count > 0)
                        {
                            if (Ent_ObsColGrpHostListData.Contains(DefaultGroup[0]))
                            {
                                Ent_ObsColGrpHostListData.Remove(DefaultGroup[0]);
                            }
                            Ent_ObsColGrpHostListData.Insert(0, DefaultGroup[0]);
                        }
                        EmptyList.Visibility = Visibility.Collapsed;
                        HostListView.Visibility = Visibility.Collapsed;
                        GroupHostListView.Visibility = Visibility.Visible;
                        ListGrid.Visibility = Visibility.Collapsed;
                        GroupGrid.Visibility = Visibility.Visible;
                        GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                    }
                    // Search results are always shown fully expanded, and the toolbar icon and
                    // tooltip are set to offer "Collapse all groups" to match.
                    Ent_ObsColGrpHostListData.ToList().ForEach(x => x.IsExpanded = true);
                    ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    ExpandCollapseIcon.ToolTip = "Collapse all groups";
                }
                else
                {
                    return;
                }
                this.GroupHostListView.Items.Refresh();
            }
            else
            {
                this.IsSearchActive = false;

                // For this user type the ItemsSource becomes one of four prebuilt flat lists
                // chosen by the "List" value. A value outside "0"–"3" leaves the current source in
                // place.
                if (App.IsUser && IsFreeUser())
                {
                    if (ini.Read("List", "General Settings") == "0")
                    {
                        this.HostListView.ItemsSource = CompleteHostList;
                    }
                    else if (ini.Read("List", "General Settings") == "1")
                    {
                        this.HostListView.ItemsSource = OnlineList;
                    }
                    else if (ini.Read("List", "General Settings") == "2")
                    {
                        this.HostListView.ItemsSource = InsessionList;
                    }
                    else if (ini.Read("List", "General Settings") == "3")
                    {
                        this.HostListView.ItemsSource = OfflineList;
                    }
                }
                else
                {
                    // Resets the shared expand flags on App only when the "Always-ON Remote
                    // Access" list is selected.
                    if (this.SelectedListName.Text == "Always-ON Remote Access")
                    {
                        App.IfGroupIsExpanded = false;
                        App.IfExpandCollapseClick = false;
                    }
                    this.SearchCloseImage.Visibility = Visibility.Collapsed;
                    this.Search.Visibility = Visibility.Visible;
                    Searchtext = string.Empty;
                    if (ini.Read("List", "General Settings") == "0")
                    {
                        // getGroups2 is given a status filter derived from the setting: "0" passes
                        // "", "1" passes "1", "2" passes "2" and "3" passes "0".
                        Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "");
                        // DisplayUIThread runs on a new STA thread with the list title, and the
                        // handler continues without waiting for it.
                        Thread DisplayUI_UI_thread = new Thread(() => DisplayUIThread("Always-ON Remote Access"));
                        DisplayUI_UI_thread.SetApartmentState(ApartmentState.STA);
                        DisplayUI_UI_thread.Start();
                    }
                    else if (ini.Read("List", "General Settings") == "1")
                    {
                        Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "1");
                        Thread DisplayUI_UI_thread = new Thread(() => DisplayUIThread("Online Computers"));
                        DisplayUI_UI_thread.SetApartmentState(ApartmentState.STA);
                        DisplayUI_UI_thread.Start();
                    }
                    else if (ini.Read("List", "General Settings") == "2")
                    {
                        Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "2");
                        Thread DisplayUI_UI_thread = new Thread(() => DisplayUIThread("In Session Computers"));
                        DisplayUI_UI_thread.SetApartmentState(ApartmentState.STA);
                        DisplayUI_UI_thread.Start();
                    }
                    else if (ini.Read("List", "General Settings") == "3")
                    {
                        Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "0");
                        Thread DisplayUI_UI_thread = new Thread(() => DisplayUIThread("Offline Computers"));
                        DisplayUI_UI_thread.SetApartmentState(ApartmentState.STA);
                        DisplayUI_UI_thread.Start();
                    }
                    //Added for setting Expand related settings of collapse all.
                    if (ini.Read("List", "General Settings") != "0")
                    {
                        // Every setting except "0" expands all groups after rebuilding and sets
                        // the icon to "Collapse all groups"; under "0" the groups keep whatever
                        // IsExpanded state getGroups2 produced.
                        Ent_ObsColGrpHostListData.ToList().ForEach(x => x.IsExpanded = true);
                        ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                        ExpandCollapseIcon.ToolTip = "Collapse all groups";
                    }
                    // Runs after both branches so the recently accessed group gets its own expand
                    // handling after the rebuild.
                    ExpandRecentlyAccessdGroup();
                }
            }
            this.IsSearchActive = false;
        }


        /// <summary>
        /// Filters at host level rather than group level and passes host and group matches to
        /// DisplayFinalSearchList, or shows the "No Results" layout when both are empty.
        /// </summary>
        private void UpdateOptimizedSerachList()
        {
            // The raw box text is used untrimmed, so a leading or trailing space becomes part of
            // the match.
            string searchText = this.treeSearchBox.Text;
            // FinalCollection is assigned the same collection reference as
            // OriginalObsColGrpHostListData.
            FinalCollection = OriginalObsColGrpHostListData;
            List<GroupListDataModel> groupListmodel = FinalCollection.ToList().Where(x => x.group_name.ToLower().Contains(searchText.ToLower())).ToList();

            List<GroupListDataModel> hostListmodel = new List<GroupListDataModel>();
            List<GroupListDataModel> hostCompleteListmodel = new List<GroupListDataModel>();
            // A host matches when MachineName, MachineName20 or DisplayState contains the text,
            // ignoring case.
            hostCompleteListmodel = CompleteHostList.Where(a => a.MachineName.ToLower().Contains(searchText.ToLower()) || a.MachineName20.ToLower().Contains(searchText.ToLower()) || a.DisplayState.ToLower().Contains(searchText.ToLower())).ToList();
            string sortState = "0";
            sortState = ini.Read("List", "General Settings");
            // The "List" value maps to MachineStatus: "1" keeps status 1, "2" keeps status 2 and
            // "3" keeps status 0. For example, under "3" a host with MachineStatus 1 is dropped
            // even when its name matches.
            switch (sortState)
            {
                case "1":
                    hostListmodel = hostCompleteListmodel.Where(x => x.MachineStatus == 1).ToList();
                    break;

                case "2":
                    hostListmodel = hostCompleteListmodel.Where(x => x.MachineStatus == 2).ToList();
                    break;

                case "3":
                    hostListmodel = hostCompleteListmodel.Where(x => x.MachineStatus == 0).ToList();
                    break;

                case "0":
                default:
                    hostListmodel.AddRange(hostCompleteListmodel);
                    break;
            }

            // Only when both hosts and groups come up empty are all content panels hidden in
            // favour of the empty list and the "No Results" text.
            if (hostListmodel.Count <= 0 && groupListmodel.Count <= 0)
            {
                HostListView.Visibility = Visibility.Collapsed;
                GroupHostListView.Visibility = Visibility.Collapsed;
                EmptyList.Visibility = Visibility.Visible;
                LoggedInGrid.Visibility = Visibility.Visible;
                ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                GroupGrid.Visibility = Visibility.Collapsed;
                SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                ListGrid.Visibility = Visibility.Visible;
                SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                PreferenceGrid.Visibility = Visibility.Collapsed;
                FeedbackGrid.Visibility = Visibility.Collapsed;
                ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                NoListContent = "No Results";
                // Called after the visibility changes so it can adjust the layout set up here.
                ShowConfigureNowGrid();

            }
            else
            {
                //This code is for displaying search List with the configured sorting.
                DisplayFinalSearchList(hostListmodel, false, searchText, groupListmodel);
            }
        }

    }
}
