/*
 * Builds the grouped host list for the UI. MapComputersToGroups reads the current search and
 * filter settings from RemotePCMainUI and buckets the complete host list by group id. It then
 * wraps each known group in a group row with sorted children and adjusts the result for account
 * type, a recently accessed row, retained expansion and selection, and a final order by group
 * index. All input is read from the RemotePCMainUI singleton, and hosts get CurrentGroupName
 * overwritten in place during bucketing. The class is a lazily created singleton, and each call to
 * MapComputersToGroups runs under one static lock, so two such passes do not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using System.Windows.Controls;
using System.Windows;
using System.Data;

namespace GalviRio.Listing
{
    public class MappingElements
    {

        #region Singleton Members
        /// <summary>
        /// Held for the whole of a MapComputersToGroups pass; it is separate from the lock that
        /// only guards creating the instance.
        /// </summary>
        private static readonly object _hostsToGroupsMappinglockObject = new object();
        static object _lockObjectMappingElements = new object();
        private static MappingElements instance = null;
        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the instance exists,
        /// and the inner test stops two threads that both saw null from each building an instance.
        /// </summary>
        public static MappingElements GetInstance
        {
            get {

                if (instance == null)
                {
                    lock (_lockObjectMappingElements)
                    {
                        if (instance == null)
                        {
                            instance = new MappingElements();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Runs one full mapping pass and returns the top-level group rows. Any exception in any
        /// step is logged and turned into an empty list, so callers never see it thrown. The two
        /// flags only decide whether the expansion and selection of the rows currently shown are
        /// carried over to the new rows.
        /// </summary>
        public List<RemoteHostModel> MapComputersToGroups(bool RetainExpandedGroups = false, bool RetainSelectedItems = false)
        {

            try
            {
                lock (_hostsToGroupsMappinglockObject)
                {
                    // The filter is read once and handed to every stage, so bucketing, group
                    // selection and validation all see the same search text and filter sets.
                    SearchFilter searchFilter = RemotePCMainUI.GetInstance.GetSearchPatternAndType();

                    Dictionary<string, List<RemoteHostModel>> groupToHosts = MapHostComputersWithGroupInfo(searchFilter);

                    List<RemoteHostModel> result = AssignComputerstoRespectiveGroups(groupToHosts, searchFilter);

                    // Passed by ref because several validation steps replace the list with a
                    // filtered or reordered copy rather than changing it in place.
                    ApplyValidations(ref result, searchFilter, RetainExpandedGroups, RetainSelectedItems);

                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E MappingElements @ MapComputersToGroups : " + ex.ToString());
                return new List<RemoteHostModel>();
            }
        }

        /// <summary>
        /// Wraps a group definition and its already sorted children in a group row. HostListCount
        /// is the plain child count, for example three children give " (3)".
        /// UpdateSelfComputerGroupCount may later overwrite it.
        /// </summary>
        public RemoteHostModel PopulateGroupFromGroupID(GroupModel groupIdItem, ObservableCollection<RemoteHostModel> children)
        {
            return new RemoteHostModel(true)
            {
                Children = children,
                GroupName = groupIdItem.TeamName,
                CurrentGroupName = groupIdItem.TeamName,
                GroupInfo = groupIdItem.TeamId,
                IsGroup = true,
                groupIndex = groupIdItem.Index,
                HostListCount = string.Format(" ({0})", children.Count)
            };
        }

        /// <summary>
        /// For non-User accounts, a list holding the visible self computer gets the count followed
        /// by String_ComputerInGroup, for example 4 children give " (4" plus that string; the
        /// format adds no closing parenthesis of its own. Every other case gives " (4)".
        /// </summary>
        public string GetGroupHostCount(List<RemoteHostModel> childrens)
        {
            if (!RemotePCMainUI.GetInstance.ObjUt.User)
            {
                if (childrens.Any(host => host.ShowSelfComputer == Visibility.Visible))
                {
                    return string.Format(" ({0}{1}", childrens.Count, GalviRio.Properties.strings.String_ComputerInGroup);
                }
            }
            return string.Format(" ({0})", childrens.Count);
        }

        /// <summary>
        /// Convenience overload: the OS, device and group sets are passed as null, which the full
        /// overload treats like empty sets and skips.
        /// </summary>
        public bool SearchAndTypeFilter(RemoteHostModel host, string searchPattern, HashSet<ComputerFilter> statusFilters)
        {
            return SearchAndTypeFilter(host, searchPattern, statusFilters, null, null, null);
        }

        public bool SearchAndTypeFilter(RemoteHostModel host, string searchPattern, HashSet<ComputerFilter> statusFilters, HashSet<OSFilter> osFilters, HashSet<DeviceFilter> deviceFilters)
        {
            return SearchAndTypeFilter(host, searchPattern, statusFilters, osFilters, deviceFilters, null);
        }

        /// <summary>
        /// A host passes when the pattern is empty or occurs, ignoring case, in its current group
        /// name or host name; each non-empty filter set then narrows that. Within one set any match
        /// is enough, across sets all must match. Example: status set {A, B} and OS set {Windows}
        /// keep a host whose status is A or B and whose HostOS is 1.
        /// </summary>
        public bool SearchAndTypeFilter(RemoteHostModel host, string searchPattern, HashSet<ComputerFilter> statusFilters, HashSet<OSFilter> osFilters, HashSet<DeviceFilter> deviceFilters, HashSet<string> groupFilters)
        {
            bool ret = false;
            
            // With a non-empty pattern, CurrentGroupName and HostName must not be null, as IndexOf
            // is called on them; MapHostComputersWithGroupInfo sets CurrentGroupName just before
            // calling here.
            ret = string.IsNullOrEmpty(searchPattern) || host.CurrentGroupName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) >= 0 || host.HostName.IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) >= 0;
            // Each later check only runs while ret is still true, so no filter can bring back a
            // host an earlier one rejected.
            if ((statusFilters != null && statusFilters.Count > 0) && ret)
            {
                // Compares the enum's integer value with HostStatus, so ComputerFilter values must
                // equal the status codes they stand for.
                ret = statusFilters.Any(statusFilter => host.HostStatus == (int)statusFilter);
            }
            if ((osFilters != null && osFilters.Count > 0) && ret)
            {
                ret = osFilters.Any(osFilter => host.HostOS == GetHostOSForFilter(osFilter));
            }
            if ((deviceFilters != null && deviceFilters.Count > 0) && ret)
            {
                // HostOS 4 or 5 counts as mobile and any other value as not mobile. Any
                // DeviceFilter value other than Mobile selects the non-mobile hosts, so a set
                // holding Mobile and one other value accepts every host.
                bool isMobileHost = host.HostOS == 4 || host.HostOS == 5;
                ret = deviceFilters.Any(deviceFilter => deviceFilter == DeviceFilter.Mobile ? isMobileHost : !isMobileHost);
            }
            if ((groupFilters != null && groupFilters.Count > 0) && ret)
            {
                // While the scheduler UI is visible, the group filter is matched against
                // ResourceSchedulerUid instead of GroupInfo, so the same set holds different kinds
                // of ids depending on that view.
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible){
                    ret = groupFilters.Contains(host.ResourceSchedulerUid);
                }else {
                    ret = groupFilters.Contains(host.GroupInfo);
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps an OS filter to the HostOS value it selects. Any other filter value gives -1 and so
        /// matches only hosts whose HostOS is -1. No filter maps to 5, which the device filter
        /// still counts as mobile.
        /// </summary>
        public int GetHostOSForFilter(OSFilter osFilter)
        {
            switch (osFilter)
            {
                case OSFilter.Windows:
                    return 1;
                case OSFilter.macOS:
                    return 2;
                case OSFilter.Linux:
                    return 6;
                case OSFilter.Android:
                    return 4;
                default:
                    return -1;

            }
        }

        /// <summary>
        /// Orders by HostStatus descending, then by HostName ascending within each status. Example:
        /// (b, 2), (c, 0), (a, 2) become a, b, c. The result is a new list and the input list keeps
        /// its order.
        /// </summary>
        public List<RemoteHostModel> GetSortMachincesList(List<RemoteHostModel> hostMachinesList)
        {
            List<RemoteHostModel> temp = new List<RemoteHostModel>();
            temp.AddRange(hostMachinesList
                // Group by status
                 .GroupBy(x => x.HostStatus)
                 .OrderByDescending(g => g.Key)
                 .SelectMany(g => g.OrderBy(x => x.HostName))
                 .ToList());
            return temp;
        }

        /// <summary>
        /// Same ordering, then the first host with a visible ShowSelfComputer is moved to index 0
        /// while the rest keep their sorted order.
        /// </summary>
        public List<RemoteHostModel> GetSortMachincesListWithSelfComputerCheck(List<RemoteHostModel> hostMachinesList)
        {
            List<RemoteHostModel> temp = GetSortMachincesList(hostMachinesList);
            RemoteHostModel selfMachine = temp.FirstOrDefault(x => x.ShowSelfComputer == Visibility.Visible);
            if (selfMachine != null)
            {
                if (temp.Contains(selfMachine))
                {
                    temp.Remove(selfMachine);
                }
                if (!temp.Contains(selfMachine))
                {
                    temp.Insert(0, selfMachine);
                }

            }
            return temp;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Buckets hosts by GroupInfo, but only for ids present in GroupsList; hosts whose group id
        /// is unknown are dropped. Every kept host gets its CurrentGroupName replaced by the team
        /// name, which search then matches against.
        /// </summary>
        private Dictionary<string, List<RemoteHostModel>> MapHostComputersWithGroupInfo(SearchFilter searchFilter)
        {
            Dictionary<string, List<RemoteHostModel>> groupToHosts = new Dictionary<string, List<RemoteHostModel>>();

            if (RemotePCMainUI.GetInstance.CompleteHostList == null)
            {
                return groupToHosts;
            }

            // If a TeamId repeats in GroupsList, the last entry's TeamName wins; grouping first
            // keeps ToDictionary from throwing on the repeated key. A null GroupsList yields an
            // empty map, so no host is kept.
            Dictionary<string, string> infoToTeamName = RemotePCMainUI.GetInstance.GroupsList?.GroupBy(item => item.TeamId)
                .ToDictionary(
                    group => group.Key,
                    group => group.Last().TeamName
                ) ?? new Dictionary<string, string>();

            // Renaming of My computers group in account users
            if (RemotePCMainUI.GetInstance.ObjUt.User && infoToTeamName.ContainsKey("-1"))
            {
                // Only the name map changes here, so the children receive the new caption; the
                // group row itself is renamed later in ValidateMyComputersGroupName.
                infoToTeamName["-1"] = RemotePCMainUI.GetInstance.IsMyComputerGroup() ? GalviRio.Properties.strings.String_MyComputer : GalviRio.Properties.strings.String_MyComputers;
            }

            // With no search text and default filters, every host of a known group is kept and
            // SearchAndTypeFilter is skipped.
            if (string.IsNullOrEmpty(searchFilter.search) && searchFilter.IsDefaultFilter())
            {
                foreach (var host in RemotePCMainUI.GetInstance.CompleteHostList)
                {
                    string groupInfo = host.GroupInfo;
                    // GroupInfo must not be null, because a Dictionary lookup throws on a null
                    // key.
                    if (infoToTeamName.TryGetValue(groupInfo, out string currentGroupName))
                    {
                        host.CurrentGroupName = currentGroupName;
                        if (!groupToHosts.ContainsKey(groupInfo))
                        {
                            groupToHosts[groupInfo] = new List<RemoteHostModel>();
                        }

                        groupToHosts[groupInfo].Add(host);
                    }
                }
            }
            else
            {
                // Any search text or non-default filter sends every host of a known group through
                // SearchAndTypeFilter with all four filter sets.
                string searchPattern = searchFilter.search;

                foreach (var host in RemotePCMainUI.GetInstance.CompleteHostList)
                {
                    string groupInfo = host.GroupInfo;
                    if (infoToTeamName.TryGetValue(groupInfo, out string currentGroupName))
                    {
                        host.CurrentGroupName = currentGroupName;
                        if (SearchAndTypeFilter(host, searchPattern, searchFilter.statusFilters, searchFilter.osFilters, searchFilter.deviceFilters, searchFilter.groupFilters))
                        {
                            if (!groupToHosts.ContainsKey(groupInfo))
                            {
                                groupToHosts[groupInfo] = new List<RemoteHostModel>();
                            }

                            groupToHosts[groupInfo].Add(host);
                        }
                    }
                }
            }
            return groupToHosts;
        }
        
        /// <summary>
        /// Walks GroupsList in its own order and builds a row for each entry that qualifies, with
        /// children taken from the buckets and sorted. A TeamId listed twice yields two rows
        /// holding the same hosts.
        /// </summary>
        private List<RemoteHostModel> AssignComputerstoRespectiveGroups(Dictionary<string, List<RemoteHostModel>> groupToHosts, SearchFilter searchFilter)
        {
            List<RemoteHostModel> result = new List<RemoteHostModel>();

            if (RemotePCMainUI.GetInstance.GroupsList == null)
            {
                return result;
            }

            bool IsSearchPatternEmpty = string.IsNullOrEmpty(searchFilter.search);

            // Default filters: with no search every group is listed, even an empty one; with
            // search, a group stays if it has a matching host or its own name contains the text.
            if (searchFilter.IsDefaultFilter())
            {
                foreach (var groupInfoItem in RemotePCMainUI.GetInstance.GroupsList)
                {
                    ObservableCollection<RemoteHostModel> gChildren = new ObservableCollection<RemoteHostModel>();
                    if (groupToHosts.TryGetValue(groupInfoItem.TeamId, out var childrens))
                    {
                        gChildren = new ObservableCollection<RemoteHostModel>(GetSortMachincesList(childrens));
                    }

                    if (IsSearchPatternEmpty)
                    {
                        result.Add(PopulateGroupFromGroupID(groupInfoItem, gChildren));
                    }
                    else if (gChildren.Any() || (groupInfoItem.TeamName.IndexOf(searchFilter.search, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        result.Add(PopulateGroupFromGroupID(groupInfoItem, gChildren));
                    }
                }
            }
            else
            {
                // Group filters can keep an empty group only when they are the only non-empty
                // filter set; once status, OS or device filters are active, a group needs at least
                // one surviving host.
                bool useGroupFilter = (searchFilter.groupFilters != null && searchFilter.groupFilters.Count > 0) &&
                                (searchFilter.statusFilters == null || searchFilter.statusFilters.Count == 0) &&
                                (searchFilter.osFilters == null || searchFilter.osFilters.Count == 0) &&
                                (searchFilter.deviceFilters == null || searchFilter.deviceFilters.Count == 0);
                foreach (var groupInfoItem in RemotePCMainUI.GetInstance.GroupsList)
                {
                    ObservableCollection<RemoteHostModel> gChildren = new ObservableCollection<RemoteHostModel>();
                    if (groupToHosts.TryGetValue(groupInfoItem.TeamId, out var childrens))
                    {
                        gChildren = new ObservableCollection<RemoteHostModel>(GetSortMachincesList(childrens));
                    }
                    // A group chosen by the group filter is kept even without hosts when there is
                    // no search text; with search text, such an empty group also needs its name to
                    // contain the text.
                    bool filterByGroup = useGroupFilter && searchFilter.groupFilters.Contains(groupInfoItem.TeamId);
                    if (IsSearchPatternEmpty)
                    {
                        if (gChildren.Any() || filterByGroup)
                            result.Add(PopulateGroupFromGroupID(groupInfoItem, gChildren));
                    }
                    else if (gChildren.Any() || (filterByGroup && groupInfoItem.TeamName.IndexOf(searchFilter.search, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        result.Add(PopulateGroupFromGroupID(groupInfoItem, gChildren));
                    }
                }
            }
            return result;
        }

       
        /// <summary>
        /// Order matters: the sub-user filter runs before the recently accessed row is added, and
        /// the retain steps run after removals and renames, so they resolve against the final rows.
        /// The closing sort by groupIndex places the recently accessed row (-2) before rows with
        /// larger indexes.
        /// </summary>
        private void ApplyValidations(ref List<RemoteHostModel> result, SearchFilter searchFilter, bool isRetainExpandedGroups, bool isRetainSelectedItems)
        {
            //ws user validation
            if (RemotePCMainUI.GetInstance.ObjUt.SubUser && !RemotePCMainUI.GetInstance.ObjUt.GroupUser)
            {
                // For SubUser accounts that are not GroupUser, group rows without hosts are
                // dropped.
                result = result
                    .Where(x => x.Children.Any())
                    .ToList();
            }

            // If search is empty , add validations for recently accessed grp
            if (string.IsNullOrEmpty(searchFilter.search) && searchFilter.IsDefaultFilter())
            {
                // The recently accessed row appears only with no search text and default filters.
                AddRecentAccessGroup(ref result);
            }

            AddValidations(ref result);

            AddRetainValidations(ref result, isRetainExpandedGroups, isRetainSelectedItems);

            //Final sorting
            result = result.OrderBy(x => x.groupIndex).ToList();
        }
        
        /// <summary>
        /// Self-computer ordering runs for every account. The default-group check may remove the
        /// "-1" row before the User-only rename looks for it, in which case the rename does
        /// nothing.
        /// </summary>
        private void AddValidations(ref List<RemoteHostModel> result)
        {
            UpdateSelfComputerGroupCount(ref result);
            ValidateDefaultGroup(ref result);
            if (RemotePCMainUI.GetInstance.ObjUt.User)
            {
                ValidateMyComputersGroupName(ref result);
                ValidateSharedWithMeGroup(ref result);
            }
        }
        
        /// <summary>
        /// Finds the group of the first host in the complete list with a visible ShowSelfComputer
        /// and moves that host to the top of the matching row's children. For non-User accounts it
        /// also rewrites the count with String_ComputerInGroup, as GetGroupHostCount does.
        /// </summary>
        public void UpdateSelfComputerGroupCount(ref List<RemoteHostModel> result)
        {
            var selfComputerGroupInfo = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.ShowSelfComputer == Visibility.Visible)?.GroupInfo;
            var selfComputersGroup = result.FirstOrDefault(x => x.GroupInfo == selfComputerGroupInfo);
            // The && order means BringSelfComputerToTop runs for every account type whenever a row
            // matched; only the count rewrite depends on the account.
            if (selfComputersGroup != null && BringSelfComputerToTop(selfComputersGroup) && !RemotePCMainUI.GetInstance.ObjUt.User)
            {
                selfComputersGroup.HostListCount = string.Format(" ({0}{1}", selfComputersGroup.Children.Count, GalviRio.Properties.strings.String_ComputerInGroup);
            }
        }
    
        /// <summary>
        /// Moves the first child with a visible ShowSelfComputer to index 0 and returns true. It
        /// returns false and leaves the children untouched when none is visible. Children is an
        /// ObservableCollection, so the move raises a remove and an insert notification.
        /// </summary>
        public bool BringSelfComputerToTop(RemoteHostModel hostGroupRecord)
        {
            var currentMachine = hostGroupRecord.Children.FirstOrDefault(x => x.ShowSelfComputer == Visibility.Visible);
            if (currentMachine != null)
            {
                if (hostGroupRecord.Children.Contains(currentMachine))
                {
                    hostGroupRecord.Children.Remove(currentMachine);
                }
                if (!hostGroupRecord.Children.Contains(currentMachine))
                {
                    hostGroupRecord.Children.Insert(0, currentMachine);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Renames the "-1" row and each of its children to the single or plural caption chosen by
        /// IsMyComputerGroup, the same choice used for the name map during bucketing.
        /// </summary>
        private void ValidateMyComputersGroupName(ref List<RemoteHostModel> result)
        {
            RemoteHostModel myComputers = result.Where(x => x.GroupInfo == "-1")?.FirstOrDefault();
            if (myComputers != null)
            {
                var myComputerGroupName = RemotePCMainUI.GetInstance.IsMyComputerGroup() ? GalviRio.Properties.strings.String_MyComputer : GalviRio.Properties.strings.String_MyComputers;
                myComputers.CurrentGroupName = myComputerGroupName;
                myComputers.GroupName = myComputerGroupName;
                // ToList copies the children only to get ForEach; the collection itself is not
                // changed, only each host's name.
                myComputers.Children.ToList().ForEach(x => { x.CurrentGroupName = myComputerGroupName; });
            }
        }

        /// <summary>
        /// The "-1" row is removed for GroupUser accounts or when IsEmptyDefaultWithNoGroups holds;
        /// otherwise its font size is set to 14.
        /// </summary>
        private void ValidateDefaultGroup(ref List<RemoteHostModel> result)
        {
            RemoteHostModel defaultComputers = result.Where(x => x.GroupInfo == "-1")?.FirstOrDefault();
            if (defaultComputers != null)
            {
                if (RemotePCMainUI.GetInstance.ObjUt.GroupUser || RemotePCMainUI.GetInstance.IsEmptyDefaultWithNoGroups())
                {
                    result.Remove(defaultComputers);
                }
                else
                {
                    defaultComputers.GroupFontSize = 14;
                }
            }
        }
        
        /// <summary>
        /// The "-3" row is removed when it has no hosts and otherwise gets font size 14;
        /// AddValidations calls this for User accounts only.
        /// </summary>
        private void ValidateSharedWithMeGroup(ref List<RemoteHostModel> result)
        {
            RemoteHostModel sharedWithMe = result.Where(x => x.GroupInfo == "-3")?.FirstOrDefault();
            if (sharedWithMe != null)
            {
                if (!sharedWithMe.Children.Any())
                {
                    result.Remove(sharedWithMe);
                }
                else
                {
                    sharedWithMe.GroupFontSize = 14;
                }
            }
        }
        /// <summary>
        /// Carries expansion and selection from the rows currently shown in RemotePCMainUI onto the
        /// freshly built rows, matching groups by GroupInfo.
        /// </summary>
        private void AddRetainValidations(ref List<RemoteHostModel> result, bool isRetainExpandedGroups, bool isRetainSelectedItems)
        {
            var expandedGroups = FetchExistingExpandedGroups(isRetainExpandedGroups);

            var selectedItemsSet = FetchExistingSelectedItemsSet(isRetainSelectedItems);

            if (expandedGroups != null || selectedItemsSet != null)
            {
                // Groups that share a GroupInfo are collapsed to the first one, so ToDictionary
                // cannot throw on a repeated key.
                var groupInfoToGroup = result.GroupBy(g => g.GroupInfo).ToDictionary(g => g.Key, g => g.First());

                if (expandedGroups != null && expandedGroups.Count > 0)
                {
                    ExpandGroups(expandedGroups, groupInfoToGroup);
                }
                if (selectedItemsSet != null && selectedItemsSet.Count > 0)
                {
                    SelectItems(selectedItemsSet, groupInfoToGroup, result);
                }
            }
        }

        /// <summary>
        /// Returns null when retention is off or there is no current data, which makes
        /// AddRetainValidations skip expansion.
        /// </summary>
        private HashSet<string> FetchExistingExpandedGroups(bool isRetainExpandedGroups)
        {
            if (isRetainExpandedGroups)
            {
                var expandedGroups = RemotePCMainUI.GetInstance.RemoteHostObsColData?.Where(x => x.IsGroupExpanded)?.Select(x => x.GroupInfo);
                if (expandedGroups != null)
                {
                    return new HashSet<string>(expandedGroups);
                }
            }
            return null;
        }

        /// <summary>
        /// Captures machine id, user name, group name, group id and group flag of each selected
        /// row, so each can be found again among the new objects.
        /// </summary>
        private HashSet<SelectedItemClass> FetchExistingSelectedItemsSet(bool isRetainSelectedItems)
        {
            if (isRetainSelectedItems)
            {
                var selectedItems = RemotePCMainUI.GetInstance.GetSelectedItems()
                    ?.Select(x => new SelectedItemClass
                    {
                        MachineID = x.MachineID,
                        UserTopic = x.UserName,
                        CurrentGroupName = x.CurrentGroupName,
                        group_info = x.GroupInfo,
                        IsGroup = x.IsGroup
                    });
                if (selectedItems != null)
                {
                    return new HashSet<SelectedItemClass>(selectedItems);
                }
            }
            return null;
        }

        /// <summary>
        /// Ids with no row in the new result are ignored.
        /// </summary>
        private void ExpandGroups(HashSet<string> expandedGroups, Dictionary<string, RemoteHostModel> groupInfoToGroup)
        {
            foreach (var group_info in expandedGroups)
            {
                if (groupInfoToGroup.TryGetValue(group_info, out var groupItem))
                {
                    groupItem.IsGroupExpanded = true;
                }
            }
        }

        /// <summary>
        /// Clears the current selection, then reselects. Groups are found by GroupInfo among the
        /// new rows. Hosts are found in the new recently accessed row if they were selected there,
        /// and otherwise in CompleteHostList. For User accounts a host must also match the user
        /// name, so the same machine under another user is not picked. With exactly one selection
        /// afterwards, its button row is populated.
        /// </summary>
        private void SelectItems(HashSet<SelectedItemClass> selectedItemsSet, Dictionary<string, RemoteHostModel> groupinfonumberToGroup, List<RemoteHostModel> result)
        {
            RemotePCMainUI.GetInstance.RemoveAllselectedHostItemsDuringMapping(false);
            foreach (var selectedItem in selectedItemsSet)
            {
                if (selectedItem.IsGroup)
                {
                    if (groupinfonumberToGroup.TryGetValue(selectedItem.group_info, out var groupItem))
                    {
                        RemotePCMainUI.GetInstance.AssignToSelectedList(groupItem);
                    }
                }
                else
                {
                    RemoteHostModel selectedHostItem = null;
                    // Hosts selected under the recently accessed row are looked up in that row's
                    // children in the new result, not in CompleteHostList.
                    if (selectedItem.CurrentGroupName == GalviRio.Properties.strings.RECENTLY_ACCESSED)
                    {
                        var recentGrp = result.FirstOrDefault(x => x.CurrentGroupName == GalviRio.Properties.strings.RECENTLY_ACCESSED);
                        if (recentGrp != null)
                        {
                            selectedHostItem = recentGrp.Children.FirstOrDefault(x => x.MachineID == selectedItem.MachineID && (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == selectedItem.UserTopic));
                        }
                    }
                    else
                    {
                        selectedHostItem = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == selectedItem.MachineID && (!RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == selectedItem.UserTopic));
                    }

                    if (selectedHostItem != null)
                    {
                        RemotePCMainUI.GetInstance.AssignToSelectedList(selectedHostItem);
                    }
                }
            }
            if (RemotePCMainUI.GetInstance.GetSelectedItemsCount() == 1)
            {
                RemotePCMainUI.GetInstance.PopuplateButtonsHostGridRow(RemotePCMainUI.GetInstance.GetFirstSelectedItem(), true);
            }
        }

        /// <summary>
        /// Nothing is added when no host has a recorded access time.
        /// </summary>
        private void AddRecentAccessGroup(ref List<RemoteHostModel> result)
        {
            RemoteHostModel recentAccessGrpRecord = GetRecentAccessGroup();
            if (recentAccessGrpRecord != null)
            {
                result.Add(recentAccessGrpRecord);
            }
        }

        /// <summary>
        /// Builds the recently accessed row with GroupInfo "-2" and groupIndex -2, which decides
        /// where the final sort puts it; returns null when the list is empty.
        /// </summary>
        public RemoteHostModel GetRecentAccessGroup()
        {
            List<RemoteHostModel> recentAccessHostList = GetRecentHostList();
            if (recentAccessHostList.Count > 0)
            {
                return new RemoteHostModel(true)
                {
                    GroupName = GalviRio.Properties.strings.RECENTLY_ACCESSED,
                    CurrentGroupName = GalviRio.Properties.strings.RECENTLY_ACCESSED,
                    groupIndex = -2,
                    GroupInfo = "-2",
                    Children = new ObservableCollection<RemoteHostModel>(recentAccessHostList),
                    IsGroup = true,
                    HostListCount = string.Format(" ({0})", recentAccessHostList.Count)
                };
            }
            return null;
        }

        /// <summary>
        /// Takes hosts with a non-default access time, newest first, up to GetGroupDisplayCount.
        /// Each one is passed through DeepCopyForRecentlyAccessedGroup and has its grid buttons
        /// collapsed. A failing entry is logged and skipped; a failing query is logged and returns
        /// whatever was collected so far.
        /// </summary>
        public List<RemoteHostModel> GetRecentHostList()
        {
            List<RemoteHostModel> recentHostList = new List<RemoteHostModel>();
            try
            {
                // Distinct runs after Take, so it can only shorten the taken slice, never pull in
                // older hosts.
                var hostCount =  RemotePCMainUI.GetInstance.CompleteHostList?
                                .Where(x => x?.HostRecentAccessTime != default(DateTime))
                                .OrderByDescending((RemoteHostModel x) => x.HostRecentAccessTime)
                                .Take(GetGroupDisplayCount())?.Distinct().ToList();
                hostCount = hostCount ?? new List<RemoteHostModel>();
                foreach (RemoteHostModel host in hostCount)
                {
                    // Applied after Take, so fewer rows than the limit can appear. Example: in
                    // compact mode with two of the five newest hosts in "-1", a GroupUser sees
                    // three.
                    if (RemotePCMainUI.GetInstance.ObjUt.GroupUser && host.GroupInfo == "-1")
                        continue;
                    try { 
                        RemoteHostModel hostModel = host.DeepCopyForRecentlyAccessedGroup();
                        RemotePCMainUI.GetInstance.CollapseButtonsInHostGridRow(hostModel);
                        recentHostList.Add(hostModel);
					}
                    catch (Exception ex)
                    {
                        Log.WriteLogFile($"Error in Deep copy , Error : {ex}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Error in Creating deepcopy of recently accessed list, Error : {ex}");
            }
            return recentHostList;
        }

        /// <summary>
        /// Limit for the recently accessed row: 5 in the compact UI, 10 otherwise.
        /// </summary>
        public int GetGroupDisplayCount()
        {
            if (RemotePCMainUI.GetInstance.isCompactUI)
                return 5;
            else return 10;
        }
        #endregion
    }
}
