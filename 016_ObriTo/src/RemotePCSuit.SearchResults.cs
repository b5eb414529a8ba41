/*
 * Turns a search result into the grouped computer view, choosing one of four layouts from the
 * "List" value in "General Settings" of the ini file. Matched machines are split by MachineStatus
 * to decide whether anything is shown. Freshly built groups from getGroups2 are then merged with
 * the searched groups through a GroupCompare-keyed set, with "Recently Accessed" left out. In the
 * status layouts, each group's Children are also trimmed to one status. The result replaces
 * Ent_ObsColGrpHostListData and is bound to GroupHostListView, or the empty state is shown;
 * afterwards the expand flag is reset and the expand/collapse handler and ShowConfigureNowGrid
 * run, in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WebSocketSharp;
using static ObriTo.RemotePCSuit;
using Forms = System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using TreeView = System.Windows.Controls.TreeView;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit
    {
        /// <summary>
        /// Builds the grouped computer view for the current search. searchList holds matching
        /// machines; SearchedGroups holds matching groups whose Children the status cases filter in
        /// place. isRemoveOffline is not read here. Every case iterates SearchedGroups; a null
        /// SearchedGroups with a non-empty searchList is treated as an empty list.
        /// </summary>
        private void DisplayFinalSearchList(List<GroupListDataModel> searchList, bool isRemoveOffline, string searchText = "", List<GroupListDataModel> SearchedGroups = null)
        {

            var onlinelist = new List<GroupListDataModel>();
            var offlineList = new List<GroupListDataModel>();
            var lockedList = new List<GroupListDataModel>();
            var allList = new List<GroupListDataModel>();
            // searchList must be non-null, since Where throws on null; the null-conditional never
            // fires because Where never returns null. Machines are split by status 1, 2 and 0, in
            // that order, and any other status is dropped. For example, statuses [2, 1, 5] give
            // allList [status-1 item, status-2 item], and the status-5 machine is discarded.
            onlinelist = searchList.Where(a => a.MachineStatus == 1)?.ToList();
            offlineList = searchList.Where(a => a.MachineStatus == 2)?.ToList();
            lockedList = searchList.Where(a => a.MachineStatus == 0)?.ToList();
            allList.AddRange(onlinelist);
            allList.AddRange(offlineList);
            allList.AddRange(lockedList);
            // allList is used only for this count. A non-null but empty SearchedGroups still
            // enters this branch, so the else branch runs only when no machine has status 0–2 and
            // SearchedGroups is null.
            if (allList.Count > 0 || SearchedGroups != null)
            {
                string displayType = "0";
                // Needed because this branch can be entered with machines but a null
                // SearchedGroups, and every case below iterates it.
                SearchedGroups = SearchedGroups ?? new List<GroupListDataModel>();
                // The "0" set above is always overwritten here. A stored value other than "0" to
                // "3" matches no case, so nothing is rebuilt, but the closing steps at the end
                // still run.
                displayType = ini.Read("List", "General Settings");
                // During a refresh the panels are left as they are. The switch then runs only if
                // GroupGrid was already visible, so a refresh while another panel is open rebuilds
                // no list.
                if (!App.isRefreshActive)
                {
                    EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                    FeedbackGrid.Visibility = Visibility.Collapsed;
                    ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                    PreferenceGrid.Visibility = Visibility.Collapsed;
                    AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                    ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                    GroupGrid.Visibility = Visibility.Visible;
                }
                if (GroupGrid.Visibility == Visibility.Visible)
                {
                    switch (displayType)
                    {
                        case "0":
                            // This layout calls getGroups2 without a status argument and does not
                            // filter any group's Children.
                            Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText);
                            GroupGrid.Visibility = Visibility.Visible;
                            ListGrid.Visibility = Visibility.Collapsed;
                            GroupHostListView.Visibility = Visibility.Visible;
                            var removedGroup = new List<GroupListDataModel>();
                            // For each searched group, only the first fresh group with the same
                            // name is removed, so the searched entry takes its place in the union
                            // below. Groups found by name through Where are never null, so the ?.
                            // check only guards form.
                            foreach (GroupListDataModel groupitem in SearchedGroups)
                            {
                                removedGroup = Ent_ObsColGrpHostListData.Where(x => x.group_name == groupitem.group_name).ToList();
                                if (removedGroup?.Count > 0)
                                {
                                    Ent_ObsColGrpHostListData.Remove(removedGroup[0]);
                                }
                            }
                            // The set uses GroupCompare, so UnionWith adds a searched group only
                            // if the comparer finds no equal entry already in the set; an existing
                            // entry is kept. "Recently Accessed" is excluded on both sides.
                            var GrouponFilter = new HashSet<GroupListDataModel>(new ObservableCollection<GroupListDataModel>(Ent_ObsColGrpHostListData.Where(e => e.group_name != "Recently Accessed")), new GroupCompare());
                            ObservableCollection<GroupListDataModel> SearchFullCopy = new ObservableCollection<GroupListDataModel>(SearchedGroups.Where(e => e.group_name != "Recently Accessed"));
                            GrouponFilter.UnionWith(SearchFullCopy);
                            var listedGroupsStatus = GrouponFilter.ToList();
                            // The field gets a new list in the set's enumeration order. No sort or
                            // "Default" reordering is applied in this layout.
                            this.Ent_ObsColGrpHostListData = new List<GroupListDataModel>(listedGroupsStatus);
                            // An empty result swaps GroupGrid for ListGrid with EmptyList.
                            // GroupHostListView.ItemsSource is not reassigned, so the previous
                            // binding stays but is hidden.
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
                                GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                            }
                            this.SelectedListName.Text = "Always-ON Remote Access";
                            break;
                        case "1":
                            // Of the four cases, only this one also records each group name
                            // through AddToExpandList in OnLineExpandGroupList, besides marking it
                            // expanded.
                            Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "1");
                            foreach (GroupListDataModel item in Ent_ObsColGrpHostListData)
                            {
                                item.IsExpanded = true;
                                this.AddToExpandList(OnLineExpandGroupList, item.group_name);
                            }
                            GroupGrid.Visibility = Visibility.Visible;
                            ListGrid.Visibility = Visibility.Collapsed;
                            GroupHostListView.Visibility = Visibility.Visible;
                            // The set is built from the fresh groups before SearchedGroups is
                            // pruned. The pruning therefore affects only the searched groups added
                            // by the union.
                            var OnlyOnlineFilter = new HashSet<GroupListDataModel>(new ObservableCollection<GroupListDataModel>(Ent_ObsColGrpHostListData.Where(e => e.group_name != "Recently Accessed")), new GroupCompare());
                            // Any exception ends the pruning or counting loop at that point with
                            // nothing reported. For example, a group with null Children makes Any
                            // throw, leaving that group and any later ones unpruned.
                            try
                            {
                                // The loop iterates a ToList copy because Remove changes
                                // SearchedGroups. When the caller passed a list, that same list is
                                // pruned. A group whose children have statuses [0, 2] has no
                                // status-1 child and is removed.
                                foreach (GroupListDataModel item in SearchedGroups.ToList())
                                {
                                    if (!item.Children.Any(x => x.MachineStatus == 1))
                                    {
                                        SearchedGroups.Remove(item);
                                    }
                                }
                                // HostListCount is taken from Children as they stand now, before
                                // the filter further down replaces Children.
                                SearchedGroups.ToList().ForEach(x =>
                                {
                                    if (x != null)
                                    {
                                        x.HostListCount = string.Format("({0})", x.Children?.Count ?? 0);
                                    }
                                });
                            }
                            catch (Exception e)
                            {
                            }
                            ObservableCollection<GroupListDataModel> searchedFull = new ObservableCollection<GroupListDataModel>(SearchedGroups.Where(e => e.group_name != "Recently Accessed"));
                            // The pruned searched groups are merged into the fresh set with the
                            // same GroupCompare rule as the first layout.
                            OnlyOnlineFilter.UnionWith(searchedFull);
                            List<GroupListDataModel> onlyOnlineStatus = OnlyOnlineFilter.ToList();
                            try
                            {
                                // Children is replaced on the group objects themselves, which
                                // SearchedGroups and the getGroups2 result also hold. A group with
                                // children [1, 0, 1] keeps two. Null Children makes the
                                // constructor throw, and the catch ends the loop for the remaining
                                // groups.
                                foreach (GroupListDataModel item in onlyOnlineStatus.ToList())
                                {
                                    item.Children = new ObservableCollection<GroupListDataModel>(item?.Children
                                        ?.Where(x => x?.MachineStatus == 1)?.ToList());
                                }
                            }
                            catch (Exception e)
                            {
                            }
                            Ent_ObsColGrpHostListData = new List<GroupListDataModel>(onlyOnlineStatus);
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
                                // The first group named "Default" is moved to index 0. The Where
                                // result is never null, so the null check always passes. With no
                                // "Default" group, indexing [0] throws
                                // ArgumentOutOfRangeException, the catch leaves the order
                                // unchanged, and the ItemsSource assignment after the try still
                                // runs.
                                List<GroupListDataModel> defaultGroup = Ent_ObsColGrpHostListData.Where(x => x.group_name == "Default").ToList();
                                try
                                {
                                    if (defaultGroup != null && Ent_ObsColGrpHostListData.Contains(defaultGroup[0]))
                                    {
                                        this.Ent_ObsColGrpHostListData.Remove(defaultGroup[0]);
                                        this.Ent_ObsColGrpHostListData.Insert(0, defaultGroup[0]);
                                    }
                                }
                                catch (Exception e)
                                {
                                }

                                GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                            }
                            this.SelectedListName.Text = "Online Computers";
                            break;
                        case "2":
                            // Status "2" is passed to getGroups2, and the Children filter below
                            // keeps MachineStatus 2. Groups are expanded but not recorded in
                            // OnLineExpandGroupList.
                            Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "2");
                            foreach (GroupListDataModel item in Ent_ObsColGrpHostListData)
                            {
                                item.IsExpanded = true;
                            }
                            GroupGrid.Visibility = Visibility.Visible;
                            ListGrid.Visibility = Visibility.Collapsed;
                            GroupHostListView.Visibility = Visibility.Visible;
                            var onlyinsessionFilter = new HashSet<GroupListDataModel>(new ObservableCollection<GroupListDataModel>(Ent_ObsColGrpHostListData.Where(e => e.group_name != "Recently Accessed")), new GroupCompare());
                            // Unlike the online layout, this pruning is not inside a try. A group
                            // with null Children makes Any throw out of the method, so the binding
                            // and the closing steps are skipped.
                            foreach (GroupListDataModel item in SearchedGroups.ToList())
                            {
                                if (!item.Children.Any(x => x.MachineStatus == 2))
                                {
                                    SearchedGroups.Remove(item);
                                }
                            }
                            // The count reflects Children before the status-2 filter below
                            // replaces them.
                            SearchedGroups.ToList().ForEach(x =>
                            {
                                if (x != null)
                                {
                                    x.HostListCount = string.Format("({0})", x.Children?.Count ?? 0);
                                }
                            });
                            ObservableCollection<GroupListDataModel> searchedWithStatus = new ObservableCollection<GroupListDataModel>(SearchedGroups.Where(e => e.group_name != "Recently Accessed"));
                            // The union follows the same GroupCompare rule, so an existing fresh
                            // group wins over an equal searched one.
                            onlyinsessionFilter.UnionWith(searchedWithStatus);
                            List<GroupListDataModel> onlyInSessionStatus = onlyinsessionFilter.ToList();
                            try
                            {

                                // The status-2 trim works like the online one: a new collection is
                                // created per group, and a null Children ends the loop through the
                                // catch.
                                foreach (GroupListDataModel item in onlyInSessionStatus.ToList())
                                {
                                    item.Children = new ObservableCollection<GroupListDataModel>(item?.Children
                                        ?.Where(x => x?.MachineStatus == 2)?.ToList());
                                }
                            }
                            catch (Exception e)
                            {
                            }
                            Ent_ObsColGrpHostListData = new List<GroupListDataModel>(onlyInSessionStatus);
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
                                // The first "Default" group is moved to the front. With none
                                // present, the ArgumentOutOfRangeException is caught and the order
                                // stays.
                                List<GroupListDataModel> defaultGroupData = Ent_ObsColGrpHostListData.Where(x => x.group_name == "Default").ToList();
                                try
                                {
                                    if (defaultGroupData != null && Ent_ObsColGrpHostListData.Contains(defaultGroupData[0]))
                                    {
                                        this.Ent_ObsColGrpHostListData.Remove(defaultGroupData[0]);
                                        this.Ent_ObsColGrpHostListData.Insert(0, defaultGroupData[0]);
                                    }
                                }
                                catch (Exception e)
                                {
                                }

                                GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                            }
                            this.SelectedListName.Text = "In Session Computers";

                            break;
                        case "3":
                            // This layout passes "0" to getGroups2 and keeps MachineStatus 0 in
                            // the pruning and the Children filter below.
                            Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "0");
                            foreach (GroupListDataModel item in Ent_ObsColGrpHostListData)
                            {
                                item.IsExpanded = true;
                            }
                            GroupGrid.Visibility = Visibility.Visible;
                            ListGrid.Visibility = Visibility.Collapsed;
                            GroupHostListView.Visibility = Visibility.Visible;
                            var offlineFilter = new HashSet<GroupListDataModel>(new ObservableCollection<GroupListDataModel>(Ent_ObsColGrpHostListData.Where(e => e.group_name != "Recently Accessed")), new GroupCompare());
                            // This loop also runs outside any try, so a null Children throws out
                            // of the method here.
                            foreach (GroupListDataModel item in SearchedGroups.ToList())
                            {
                                if (!item.Children.Any(x => x.MachineStatus == 0))
                                {
                                    SearchedGroups.Remove(item);
                                }

                            }
                            // HostListCount is set from the untrimmed Children of each remaining
                            // searched group.
                            SearchedGroups.ToList().ForEach(x =>
                            {
                                if (x != null)
                                {
                                    x.HostListCount = string.Format("({0})", x.Children?.Count ?? 0);
                                }
                            });
                            ObservableCollection<GroupListDataModel> SearchGroupsInOffline = new ObservableCollection<GroupListDataModel>(SearchedGroups.Where(e => e.group_name != "Recently Accessed"));
                            offlineFilter.UnionWith(SearchGroupsInOffline);
                            List<GroupListDataModel> ofileinedata = offlineFilter.ToList();
                            try
                            {
                                // Each group's Children is replaced with only its status-0
                                // entries. The catch stops the loop at the first failure.
                                foreach (GroupListDataModel itemparent in ofileinedata.ToList())
                                {
                                    itemparent.Children = new ObservableCollection<GroupListDataModel>(itemparent?.Children
                                        ?.Where(x => x?.MachineStatus == 0)?.ToList());
                                }
                            }
                            catch (Exception e)
                            {
                            }
                            Ent_ObsColGrpHostListData = new List<GroupListDataModel>(ofileinedata);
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
                                // "Default" is moved to the top in the same way. A missing
                                // "Default" is handled by the catch, and the binding after the try
                                // still happens.
                                List<GroupListDataModel> defaultOfllineGroup = Ent_ObsColGrpHostListData.Where(x => x.group_name == "Default").ToList();
                                try
                                {
                                    if (defaultOfllineGroup != null && Ent_ObsColGrpHostListData.Contains(defaultOfllineGroup[0]))
                                    {
                                        this.Ent_ObsColGrpHostListData.Remove(defaultOfllineGroup[0]);
                                        this.Ent_ObsColGrpHostListData.Insert(0, defaultOfllineGroup[0]);
                                    }
                                }
                                catch (Exception e)
                                {
                                }
                                GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                            }
                            this.SelectedListName.Text = "Offline Computers";
                            break;
                    }
                }
            }
            else
            {

                // This branch changes neither GroupGrid nor ListGrid visibility. It hides both
                // list views and shows EmptyList with "No Results".
                HostListView.Visibility = Visibility.Collapsed;
                GroupHostListView.Visibility = Visibility.Collapsed;
                EmptyList.Visibility = Visibility.Visible;
                NoListContent = "No Results";
            }
            // All six panels are collapsed here whenever the non-refresh branch above ran.
            // LoggedInGrid is shown only in that state, and the collapses below leave those panels
            // as they were.
            if (EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed
                && FeedbackGrid.Visibility == Visibility.Collapsed
                && ConfigureRemoteAccess.Visibility == Visibility.Collapsed
                && PreferenceGrid.Visibility == Visibility.Collapsed
                && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed
                && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed)
            {
                LoggedInGrid.Visibility = Visibility.Visible;
                ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                PreferenceGrid.Visibility = Visibility.Collapsed;
                FeedbackGrid.Visibility = Visibility.Collapsed;
                ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            }
            // The flag is cleared before the expand/collapse handler is called directly with null
            // sender and null event args.
            App.IfGroupIsExpanded = false;
            ExpandCollapseIcon_Click(null, null);
            // Runs last, after the group list has been rebound or the empty state set, whichever
            // case applied.
            ShowConfigureNowGrid();
        }
    }

}
