/*
 * Builds the grouped host tree for this window. GetAllGroupInfo fetches host groups for one status
 * filter and search text, and turns each group into a node whose children are hosts. In the
 * all-hosts view it also adds empty nodes for teams that have no hosts, and it appends a Recently
 * Accessed node taken from the recent-host list. The nodes are sorted by name, then Default and
 * Recently Accessed are moved to the top. The result is stored in the shared SortedGroups field,
 * alongside GroupNamesList and one search dictionary per status. Ini settings decide whether
 * Default survives, and for RemotePC the method ends by running SideBarLoadData or
 * CreateCompleteGroupList on the UI thread.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Timers;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Sequential layout with CharSet.Auto matches the Win32 DRIVER_INFO_2 record. Field order
        /// and types must stay exactly as declared, or native code will read the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DRIVER_INFO_2
        {
            public uint cVersion;
            /// <summary>
            /// LPTStr follows the struct's CharSet.Auto, so each of these strings is marshalled as
            /// a pointer to a string of the same character width as the struct.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pEnvironment;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pDriverPath;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pDataFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pConfigFile;
        }

        /// <summary>
        /// HostStatus "0", "1" and "2" select offline, online and in-session hosts, and any other
        /// value selects all hosts. SearchPattern must not be null, because ToLower is called on
        /// it. lstGroupNameID maps team ids to display names.
        /// </summary>
        public void GetAllGroupInfo(string HostStatus, string SearchPattern, List<GroupNameID> lstGroupNameID)
        {
            // Every step below reads or replaces shared fields such as SortedGroups and
            // GroupNamesList, so concurrent callers are serialized here.
            lock (_grouplockObject)
            {
                // Collects group nodes before sorting. SortedGroups is only rebuilt from this list
                // further down.
                List<GroupListDataModel> ItemsSource = new List<GroupListDataModel>();
                // GroupNamesList is cleared only when the ini List setting reads "0". Otherwise
                // names pile up across calls, and only the Contains checks below keep them unique.
                if (this.ini.Read("List", "General Settings") == "0")
                {
                    this.GroupNamesList.Clear();
                }
                try
                {
                    Dictionary<string, List<GroupListDataModel>> groupsInfo = new Dictionary<string, List<GroupListDataModel>>();

                    // Each branch also keeps its result in a per-status field, so the last
                    // dictionary fetched for that status stays available outside this call.
                    switch (HostStatus)
                    {
                        case "0":
                            groupsInfo = GetOfflineGroupsInfo(SearchPattern.ToLower());
                            toSearchOfflinedict = groupsInfo; break;
                        case "1":
                            groupsInfo = GetOnlineGroupsInfo(SearchPattern.ToLower());
                            toSearchOnlinedict = groupsInfo;
                            break;
                        case "2":
                            groupsInfo = GetInsessionGroupsInfo(SearchPattern.ToLower());
                            toSearchInsessiondict = groupsInfo;
                            break;
                        default:
                            groupsInfo = GetAllGroupsInfo(SearchPattern.ToLower());
                            toSearchFulldict = groupsInfo;
                            // Only the all-hosts branch logs, and it records the raw HostStatus it
                            // fell through with.
                            RPCSuiteLog.WriteLogFile("GetAllGroupsInfo - [" + HostStatus + "]");
                            break;
                    }

                    foreach (var item in groupsInfo)
                    {
                        // The Default key needs no team lookup; it gets a fixed name and a hidden
                        // edit button.
                        if (item.Key == "Default")
                        {
                            if (!this.GroupNamesList.Contains("Default"))
                                this.GroupNamesList.Add("Default");

                            // An empty Default group adds its name to GroupNamesList but produces
                            // no node.
                            if (item.Value.Count != 0)
                            {
                                GroupListDataModel groups = new GroupListDataModel();
                                groups.group_name = "Default";

                                groups.GroupFontSize = 14;
                                groups.EditButtonVisibility = Visibility.Collapsed;
                                groups.IsGroup = true;
                                // Team groups take their numeric key here, whereas Default has no
                                // team id and gets -1.
                                groups.Groupinfonumber = -1;
                                groups.Children = new ObservableCollection<GroupListDataModel>(item.Value);
                                // Example: three hosts with one IsSelfHost gives " (3, your
                                // computer is in this group)", while three hosts with none gives "
                                // (3)".
                                if (groups.Children.Where(h => h.IsSelfHost == true).ToList().Count > 0)
                                {
                                    if (groups.Children.Count > 0)
                                        groups.HostListCount = " (" + groups.Children.Count.ToString() + ", your computer is in this group)";
                                }
                                else
                                {
                                    if (groups.Children.Count > 0)
                                        groups.HostListCount = " (" + groups.Children.Count.ToString() + ")";
                                }
                                ItemsSource.Add(groups);
                            }
                        }
                        else
                        {
                            // Team ids are matched case-insensitively. A key with no matching
                            // entry in lstGroupNameID is dropped with all its hosts.
                            var groupitem = lstGroupNameID.Where(x => x.team_id.ToLower() == item.Key.ToLower()).FirstOrDefault();
                            if (groupitem != null)
                            {
                                GroupListDataModel groups = new GroupListDataModel();
                                groups.group_name = groupitem.team_name;
                                // A key that is not an integer makes Convert.ToInt32 throw
                                // FormatException. The outer catch then abandons the rest of the
                                // node building.
                                groups.Groupinfonumber = Convert.ToInt32(item.Key.ToLower());
                                if (!this.GroupNamesList.Contains(groups.group_name))
                                    this.GroupNamesList.Add(groups.group_name);

                                // The SubUser ini value for the current Username decides whether
                                // the group can be edited.
                                if (this.ini.Read("SubUser", Username) == "1")
                                    groups.EditButtonVisibility = Visibility.Collapsed;
                                else
                                    groups.EditButtonVisibility = Visibility.Visible;
                                groups.IsGroup = true;
                                
                                groups.Children = new ObservableCollection<GroupListDataModel>(item.Value);
                                if (groups.Children.Where(h => h.IsSelfHost == true).ToList().Count > 0)
                                {
                                    if (groups.Children.Count > 0)
                                        groups.HostListCount = " (" + groups.Children.Count.ToString() + ", your computer is in this group)";
                                }
                                else
                                {
                                    if (groups.Children.Count > 0)
                                        groups.HostListCount = " (" + groups.Children.Count.ToString() + ")";
                                }
                                ItemsSource.Add(groups);
                            }
                        }
                    }
                    // Runs only when HostStatus is null or empty and the user is not a sub-user.
                    // An unknown non-empty status still fetches all hosts in the switch, but skips
                    // this block.
                    if (string.IsNullOrEmpty(HostStatus) && !App.IsSubUser)
                    {
                        foreach (var item in lstGroupNameID)
                        {
                            if (!this.GroupNamesList.Contains(item.team_name.ToString()))
                                this.GroupNamesList.Add(item.team_name.ToString());

                            // Finds nodes already built for this team by trimmed, case-insensitive
                            // name.
                            List<GroupListDataModel> groupList = ItemsSource.Where(x => x.group_name.ToLower().Trim() == item.team_name.ToLower().Trim()).ToList();
                            // With a search, an empty team node is considered only when an
                            // existing node's name contains the search text.
                            if (!string.IsNullOrEmpty(SearchPattern.ToLower()))
                            {
                                if (groupList.Where(a => a.group_name.ToLower().Contains(SearchPattern.ToLower())).ToList().Count > 0)
                                {
                                    GroupListDataModel groups1 = new GroupListDataModel();
                                    groups1.group_name = item.team_name;
                                    groups1.IsGroup = true;
                                    groups1.Groupinfonumber = Convert.ToInt32(item.team_id);                                        
                                    if (this.ini.Read("SubUser", Username) == "1")
                                        groups1.EditButtonVisibility = Visibility.Collapsed;
                                    else
                                        groups1.EditButtonVisibility = Visibility.Visible;
                                    groups1.Children = new ObservableCollection<GroupListDataModel>();
                                    groups1.HostListCount = " (" + groups1.Children.Count.ToString() + ")";
                                    // This guard compares untrimmed lowercase names, so it stops a
                                    // second node whose name equals an existing one apart from
                                    // case.
                                    if (!ItemsSource.Any(x => x.group_name.ToLower() == item.team_name.ToLower()))
                                        ItemsSource.Add(groups1);
                                }
                            }
                            else
                            {
                                // Without a search, every team that produced no node gets an empty
                                // one, so it still shows in the tree with " (0)".
                                if (groupList.Count <= 0)
                                {
                                    GroupListDataModel groups1 = new GroupListDataModel();
                                    groups1.group_name = item.team_name;
                                    groups1.IsGroup = true;
                                    groups1.Groupinfonumber = Convert.ToInt32(item.team_id);                                        
                                    // A team named "Recently Accessed" keeps whatever edit
                                    // visibility the new node starts with.
                                    if (this.ini.Read("SubUser", Username) == "1")
                                        groups1.EditButtonVisibility = Visibility.Collapsed;
                                    else if (groups1?.group_name != "Recently Accessed")
                                        groups1.EditButtonVisibility = Visibility.Visible;

                                    groups1.Children = new ObservableCollection<GroupListDataModel>();
                                    groups1.HostListCount = " (" + groups1.Children.Count.ToString() + ")";
                                    ItemsSource.Add(groups1);

                                }
                            }
                        }
                    }
                    // OrderBy is stable and compares names with the default string comparer, which
                    // is culture-sensitive.
                    List<GroupListDataModel> AscOrderGroupListObj = ItemsSource.OrderBy(a => a.group_name).ToList();
                    // SortedGroups is replaced by a new list on each call rather than updated in
                    // place.
                    SortedGroups = new List<GroupListDataModel>(AscOrderGroupListObj);

                    List<GroupListDataModel> GroupTopListObj = new List<GroupListDataModel>();
                    List<GroupListDataModel> GroupTopListObjOnline = new List<GroupListDataModel>();
                    List<GroupListDataModel> GroupTopListObjInSession = new List<GroupListDataModel>();
                    List<GroupListDataModel> GroupTopListObjOffline = new List<GroupListDataModel>();
                    List<GroupListDataModel> TopRecentlyAccessedGroupsList = new List<GroupListDataModel>();


                    // GetRecentHostList may return null or an empty list, and either case skips
                    // the whole Recently Accessed block.
                    GroupTopListObj = GetRecentHostList();
                    if (GroupTopListObj != null && GroupTopListObj.Count > 0)
                    {
                        TopRecentlyAccessedGroupsList = new List<GroupListDataModel>();
                        TopRecentlyAccessedGroupsList.AddRange(GroupTopListObj);
                        // Recent hosts are split by MachineStatus: 1 is online, 2 is in session,
                        // and every other value counts as offline. For example, statuses [1, 2, 0,
                        // 5] give one online, one in-session and two offline hosts.
                        GroupTopListObjOnline = GroupTopListObj.Where(a => a.MachineStatus == 1).ToList();
                        GroupTopListObjInSession = GroupTopListObj.Where(a => a.MachineStatus == 2).ToList();
                        GroupTopListObjOffline = GroupTopListObj.Where(a => a.MachineStatus != 1 && a.MachineStatus != 2).ToList();

                        // With a search, the bucket matching HostStatus is filtered by
                        // case-insensitive substring on MachineName.
                        if (!string.IsNullOrEmpty(SearchPattern.ToLower()))
                        {
                            List<GroupListDataModel> grpobj = new List<GroupListDataModel>();
                            switch (HostStatus)
                            {
                                case "0": grpobj = GroupTopListObjOffline.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList(); break;
                                case "1": grpobj = GroupTopListObjOnline.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList(); break;
                                case "2": grpobj = GroupTopListObjInSession.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList(); break;
                                default:
                                    grpobj = TopRecentlyAccessedGroupsList.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList(); break;
                            }
                            // The searched Recently Accessed node is added only when at least one
                            // recent host matches, and it starts expanded.
                            if (grpobj.Count > 0)
                            {
                                var refreshList = new List<GroupListDataModel>(grpobj);
                                GroupListDataModel topgroup = new GroupListDataModel();
                                topgroup.group_name = "Recently Accessed";
                                topgroup.GroupFontSize = 14;
                                if (refreshList.Count > 0)
                                    topgroup.HostListCount = " (" + refreshList.Count.ToString() + ")";
                                topgroup.Children = new ObservableCollection<GroupListDataModel>(refreshList);
                                topgroup.IsExpanded = true;
                                topgroup.IsGroup = true;
                                if (!SortedGroups.Contains(topgroup))
                                    SortedGroups.Add(topgroup);
                            }
                        }
                        else
                        {
                            // Without a search, the node is built even when the chosen bucket is
                            // empty. HostListCount stays unset in that case.
                            List<GroupListDataModel> grpobj = new List<GroupListDataModel>();
                            switch (HostStatus)
                            {
                                case "0": grpobj = new List<GroupListDataModel>(GroupTopListObjOffline); break;
                                case "1": grpobj = new List<GroupListDataModel>(GroupTopListObjOnline); break;
                                case "2": grpobj = new List<GroupListDataModel>(GroupTopListObjInSession); break;
                                default: grpobj = new List<GroupListDataModel>(TopRecentlyAccessedGroupsList); break;
                            }

                            GroupListDataModel topgroup = new GroupListDataModel();
                            topgroup.group_name = "Recently Accessed";
                            topgroup.EditButtonVisibility = Visibility.Collapsed;
                            topgroup.Children = new ObservableCollection<GroupListDataModel>(grpobj);
                            topgroup.IsGroup = true;
                            if (grpobj.Count > 0)
                                topgroup.HostListCount = " (" + grpobj.Count.ToString() + ")";
                            // Any node already named Recently Accessed, such as one built for a
                            // team of that name, is replaced. Only the first such entry is
                            // removed.
                            var topgroupToRemove = SortedGroups.Where(a => a.group_name == "Recently Accessed").ToList();
                            if (topgroupToRemove.Count > 0)
                            {
                                if (SortedGroups.Contains(topgroupToRemove[0]))
                                    SortedGroups.Remove(topgroupToRemove[0]);
                            }
                            if (!SortedGroups.Contains(topgroup))
                                SortedGroups.Add(topgroup);
                        }
                    }
                    // Both lookups are by exact name and run after the recent node has been
                    // appended at the end of the list.
                    var defaultGroup = SortedGroups.Where(a => a.group_name == "Default").ToList();
                    var TopGroups = SortedGroups.Where(a => a.group_name == "Recently Accessed").ToList();
                    #region FS-34592
                    try
                    {
                        // Set once Default has been moved to the front, so that Recently Accessed
                        // goes at index 1 after it rather than at 0.
                        bool IsRecentlyAccessedExist = false;
                        if (TopGroups != null && defaultGroup != null)
                        {
                            if (defaultGroup.Count > 0)
                            {

                                // Example: [Alpha, Default, Zeta, Recently Accessed] becomes
                                // [Default, Recently Accessed, Alpha, Zeta] after this move and
                                // the one below.
                                if (SortedGroups.Contains(defaultGroup[0]))
                                    SortedGroups.Remove(defaultGroup[0]);
                                SortedGroups.Insert(0, defaultGroup[0]);
                                IsRecentlyAccessedExist = true;
                            }
                            if (TopGroups.Count > 0)
                            {
                                if (SortedGroups.Contains(TopGroups[0]))
                                    SortedGroups.Remove(TopGroups[0]);
                                if (IsRecentlyAccessedExist)
                                    SortedGroups.Insert(1, TopGroups[0]);
                                else
                                    SortedGroups.Insert(0, TopGroups[0]);
                            }
                            else if (TopGroups.Count == 0 && (HostStatus != "0" && HostStatus != "1" && HostStatus != "2") && string.IsNullOrEmpty(Searchtext))
                            {
                                // Reached only when there is no Recently Accessed node, the status
                                // is not 0, 1 or 2, and the Searchtext field (not SearchPattern)
                                // is empty. A Default node with no assigned children is then
                                // inserted after any existing Default.
                                GroupListDataModel group = new GroupListDataModel();
                                group.group_name = "Default";
                                group.EditButtonVisibility = Visibility.Collapsed;
                                group.HostListCount = " (" + group.Children.ToList().Count.ToString() + ")";
                                if (IsRecentlyAccessedExist)
                                    SortedGroups.Insert(1, group);
                                else
                                    SortedGroups.Insert(0, group);
                                if (!this.GroupNamesList.Contains("Default"))
                                    this.GroupNamesList.Add("Default");
                                group.IsGroup = true;
                                // TopGroups is reused here to hold the Default entries, not the
                                // recent ones.
                                TopGroups = SortedGroups.Where(a => a.group_name == "Default").ToList();


                                // When this Default is the only node and has no children, it is
                                // removed again. ShowDefaultGroup is then stored as False under
                                // the key read from the Username entry.
                                if (SortedGroups?.Count == 1)
                                {
                                    if (TopGroups[0].Children?.Count == 0)
                                    {
                                        SortedGroups.Remove(TopGroups[0]);
                                        if (GroupNamesList != null && GroupNamesList.Contains("Default"))
                                            GroupNamesList?.Remove("Default");
                                        ini.Write("ShowDefaultGroup", "False", this.ini.Read("Username", "DesktopIconClick"));
                                    }

                                }

                            }
                        }
                        else if (TopGroups == null && defaultGroup != null)
                        {
                            if (defaultGroup.Count > 0)
                            {
                                if (SortedGroups.Contains(defaultGroup[0]))
                                    SortedGroups.Remove(defaultGroup[0]);
                                SortedGroups.Insert(0, defaultGroup[0]);

                                GroupListDataModel group = new GroupListDataModel();
                                group.group_name = "Default";
                                group.EditButtonVisibility = Visibility.Collapsed;
                                group.HostListCount = " (" + 0 + ")";
                                group.IsGroup = true;
                                SortedGroups.Insert(1, group);
                                if (!this.GroupNamesList.Contains("Default"))
                                    this.GroupNamesList.Add("Default");
                            }
                        }
                        else
                        {
                            if (TopGroups != null && defaultGroup == null)
                            {
                                if (TopGroups.Count > 0)
                                {
                                    if (SortedGroups.Contains(TopGroups[0]))
                                        SortedGroups.Remove(TopGroups[0]);
                                    SortedGroups.Insert(0, TopGroups[0]);
                                }
                                else
                                {
                                    GroupListDataModel group = new GroupListDataModel();
                                    group.group_name = "Default";
                                    group.EditButtonVisibility = Visibility.Collapsed;
                                    group.IsGroup = true;

                                    group.HostListCount = " (" + 0 + ")";
                                    SortedGroups.Insert(0, group);
                                }
                            }

                        }
                    }
                    catch (Exception)
                    {
                        // A failure while reordering only resets the cursor. The code after the
                        // outer try still runs on the list as it stands.
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                    #endregion                        
                }
                catch (Exception ex)
                {
                    // Execution continues after this catch. If the failure came before the
                    // reassignment, the steps below use the SortedGroups left by an earlier call.
                    RPCSuiteLog.WriteLogFile("Exception while accessing recent access computers - [" + ex.ToString() + "]");
                    Mouse.OverrideCursor = Cursors.Arrow;
                }

                // A lone group is expanded so its hosts are visible without a click.
                if (SortedGroups.Count == 1)
                    SortedGroups[0].IsExpanded = true;

                // Default is pruned only when bShowDefaultGroup is false. Only the first Default
                // entry is considered.
                if (!bShowDefaultGroup)
                {
                    List<GroupListDataModel> DefaultGroups = SortedGroups.Where(a => a.group_name == "Default").ToList();
                    if (DefaultGroups != null && DefaultGroups.Count > 0 && SortedGroups.Count > 0)
                    {
                        if (SortedGroups.Contains(DefaultGroups[0]))
                        {
                            // Any ShowDefaultGroup value other than "True" for this user removes
                            // Default, whether or not it has hosts.
                            if (this.ini.Read("ShowDefaultGroup", this.ini.Read("Username", "DesktopIconClick")) != "True")
                                SortedGroups.Remove(DefaultGroups[0]);
                            else if (SortedGroups?.Count == 1)
                            {
                                // Even when Default is set to show, an empty Default that is the
                                // only node is removed, and the setting is written back as False.
                                if (DefaultGroups[0].Children?.Count == 0)
                                {
                                    SortedGroups.Remove(DefaultGroups[0]);
                                    ini.Write("ShowDefaultGroup", "False", this.ini.Read("Username", "DesktopIconClick"));
                                }
                            }
                        }
                    }
                }

                // Only an unfiltered refresh in the List "0" mode updates
                // OriginalObsColGrpHostListData. Search results never overwrite it.
                if (string.IsNullOrEmpty(SearchPattern) && ini.Read("List", "General Settings") == "0")
                {
                    OriginalObsColGrpHostListData.Clear();
                    var refreshGroup = SortedGroups.FirstOrDefault(a => a.group_name == "Recently Accessed");
                    if (refreshGroup != null)
                    {
                        // An empty Recently Accessed node is dropped before the unfiltered list is
                        // stored.
                        if (refreshGroup != null && refreshGroup.Children?.Count == 0)
                            SortedGroups.Remove(refreshGroup);
                    }
                    // OriginalObsColGrpHostListData is set from SortedGroups after pruning, so it
                    // keeps the final unfiltered order with Default and Recently Accessed at the
                    // top.
                    OriginalObsColGrpHostListData = SortedGroups;
                }

                // The follow-up UI work below runs only for the RemotePC product.
                if ("RemotePC" == App.ProductName)
                {

                    // With no groups, no hosts, no search, a non-sub account and Default not set
                    // to show, the side bar is loaded instead. Otherwise CreateCompleteGroupList
                    // runs, but only if there is something to list. Dispatcher.Invoke is
                    // synchronous, so the UI work finishes while this thread still holds the lock.
                    // If Application.Current is null, both calls are skipped.
                    if (!App.IsSubAdmin && !App.IsSubUser && SortedGroups.Count == 0 && CompleteHostList.Count <= 0 && String.IsNullOrEmpty(SearchPattern) &&
                    this.ini.Read("ShowDefaultGroup", this.ini.Read("Username", "DesktopIconClick")) != "True")
                        Application.Current?.Dispatcher.Invoke(() => { SideBarLoadData(); });
                    else if (CompleteHostList.Count > 0 || SortedGroups.Count > 0)
                        Application.Current?.Dispatcher.Invoke(() => { CreateCompleteGroupList(); });
                }                    

            }
        }
    }
}
