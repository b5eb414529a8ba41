/*
 * Builds the window's grouped host list. Hosts from GetAllGroupsInfo are wrapped into one group
 * model per group, named through lstGroupNameID, and published as SortedGroups, while
 * GroupNamesList collects the group names. Teams that hold no hosts are added as empty groups
 * unless App.IsSubUser is set. The list is sorted by name, and a "Recently Accessed" group built
 * from GetRecentHostList is appended. The result is reordered so "Recently Accessed" comes first
 * and "Default" next, and ini settings plus bShowDefaultGroup decide whether "Default" stays;
 * group keys with no match in lstGroupNameID are skipped, so it must be filled before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Timers;
using WebSocketSharp;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Web;
using System.Web.Script.Serialization;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    /// 
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Rebuilds SortedGroups on each call. Exceptions are logged or swallowed, so a failure
        /// leaves either the previous list or a partly reordered one, and nothing reaches the
        /// caller.
        /// </summary>
        public void GetGroupInfo()
        {
            // Calls that take this lock run one at a time, so two refreshes cannot interleave
            // their edits to GroupNamesList and SortedGroups.
            lock (_grouplockObject)
            {
                var model = new GroupListDataModel();
                List<GroupListDataModel> sortedGroups = new List<GroupListDataModel>();
                // For any value other than "0", earlier names stay in the list and the Contains
                // checks below only add new ones.
                if (ini.Read("List", "General Settings") == "0")
                {
                    GroupNamesList.Clear();
                }
                try
                {
                    // Each entry maps a group key to its hosts. The key is either "Default" or a
                    // team id that is looked up in lstGroupNameID.
                    foreach (var item in GetAllGroupsInfo(string.Empty))
                    {
                        // The name "Default" is always registered, but a model is built only when
                        // it has hosts; an empty Default is added later as a placeholder.
                        if (item.Key == "Default")
                        {
                            if (!GroupNamesList.Contains("Default"))
                                GroupNamesList.Add("Default");
                            if (item.Value.Count != 0)
                            {
                                model = new GroupListDataModel();
                                model.group_name = "Default";
                                model.GroupFontSize = 14;
                                model.EditButtonVisibility = Visibility.Collapsed;
                                model.IsGroup = true;
                                // -1 is used here because Default has no team id to convert.
                                model.Groupinfonumber = -1;
                                model.Children = new ObservableCollection<GroupListDataModel>(item.Value);
                                // Example: with 3 hosts, one of whose ConnectionStatus contains
                                // the local-computer text, HostListCount becomes " (3, your
                                // computer is in this group)"; with no such host it becomes "
                                // (3)".
                                if (model.Children.Where(x => x.ConnectionStatus.Contains("You’re on this computer")).ToList().Count > 0)
                                {
                                    if (model.Children.Count > 0)
                                        model.HostListCount = " (" + model.Children.Count.ToString() + ", your computer is in this group)";
                                }
                                else if (model.Children.Count > 0)
                                {
                                    model.HostListCount = " (" + model.Children.Count.ToString() + ")";
                                }
                                sortedGroups.Add(model);
                            }
                        }
                        else
                        {
                            // Team ids are compared case-insensitively. A key with no match is
                            // dropped together with its hosts.
                            GroupNameID groupDetails = lstGroupNameID.Where(x => x.team_id.ToLower() == item.Key.ToLower()).FirstOrDefault();
                            if (groupDetails != null)
                            {
                                model = new GroupListDataModel();
                                model.group_name = groupDetails.team_name;
                                // Convert.ToInt32 throws on a non-numeric key, which jumps to the
                                // outer catch and skips everything up to the logging, including
                                // the assignment to SortedGroups.
                                model.Groupinfonumber = Convert.ToInt32(item.Key.ToLower());
                                if (!GroupNamesList.Contains(model.group_name))
                                    GroupNamesList.Add(model.group_name);
                                // The edit button is hidden when the SubUser entry under Username
                                // reads "1".
                                if (ini.Read("SubUser", Username) == "1")
                                    model.EditButtonVisibility = Visibility.Collapsed;
                                else
                                    model.EditButtonVisibility = Visibility.Visible;
                                model.IsGroup = true;
                                model.Children = new ObservableCollection<GroupListDataModel>(item.Value);
                                // If this team's host list is empty, both branches fail and
                                // HostListCount keeps the model's default value.
                                if (model.Children.Where(x => x.ConnectionStatus.Contains("You’re on this computer")).ToList().Count > 0)
                                {
                                    if (model.Children.Count > 0)
                                        model.HostListCount = " (" + model.Children.Count.ToString() + ", your computer is in this group)";
                                }
                                else if (model.Children.Count > 0)
                                {
                                    model.HostListCount = " (" + model.Children.Count.ToString() + ")";
                                }
                                sortedGroups.Add(model);
                            }
                        }
                    }
                    // Non-sub users see every known team, even one with no hosts. Names are
                    // matched trimmed and lowercased, so a team "Sales " that already has hosts
                    // under "sales" is not added a second time.
                    if (!App.IsSubUser)
                    {
                        foreach (var item in lstGroupNameID)
                        {
                            if (!GroupNamesList.Contains(item.team_name.ToString()))
                                GroupNamesList.Add(item.team_name.ToString());
                            if (sortedGroups.Where(x => x.group_name.ToLower().Trim() == item.team_name.ToLower().Trim()).ToList().Count <= 0)
                            {
                                model = new GroupListDataModel();
                                model.group_name = item.team_name;
                                model.IsGroup = true;
                                model.Groupinfonumber = Convert.ToInt32(item.team_id);
                                model.Children = new ObservableCollection<GroupListDataModel>();
                                // The new children collection is empty, so this is always " (0)".
                                model.HostListCount = " (" + model.Children.Count + ")";
                                sortedGroups.Add(model);
                            }
                        }
                    }
                    // The sort runs before the special groups are placed; their final positions
                    // are set in the reordering below.
                    sortedGroups = sortedGroups.OrderBy(x => x.group_name).ToList();
                    // Everything after this edits the SortedGroups property, not the local list.
                    this.SortedGroups = new List<GroupListDataModel>(sortedGroups);

                    List<GroupListDataModel> recentHostList = new List<GroupListDataModel>();
                    recentHostList = GetRecentHostList();

                    #region [RecentHostlist]

                    // The "Recently Accessed" group exists only when GetRecentHostList returns at
                    // least one host.
                    if (recentHostList != null && recentHostList.Count > 0)
                    {
                        List<GroupListDataModel> recentHost = new List<GroupListDataModel>();
                        recentHost.AddRange(recentHostList);
                        List<GroupListDataModel> recenlyList = new List<GroupListDataModel>(recentHost);
                        GroupListDataModel recent_model = new GroupListDataModel();
                        recent_model.group_name = "Recently Accessed";
                        recent_model.Children = new ObservableCollection<GroupListDataModel>(recenlyList);
                        recent_model.IsGroup = true;
                        if (recenlyList.Count > 0)
                            recent_model.HostListCount = " (" + recenlyList.Count + ")";

                        // Any group already carrying this name is removed first, so the list holds
                        // a single "Recently Accessed" entry.
                        var groupRecent = SortedGroups.Where(x => x.group_name == "Recently Accessed").ToList();
                        if (groupRecent.Count > 0 && SortedGroups.Contains(groupRecent[0]))
                        {
                            SortedGroups.Remove(groupRecent[0]);
                        }
                        if (!SortedGroups.Contains(recent_model))
                        {
                            SortedGroups.Add(recent_model);
                        }
                    }

                    #endregion

                    #region [LocalComputerVisibilityCode]

                    // These are lists built by ToList, so the branches below decide by their
                    // Count.
                    var groupDefault = SortedGroups.Where(x => x.group_name == "Default").ToList();
                    var groupRecentAccess = SortedGroups.Where(x => x.group_name == "Recently Accessed").ToList();

                    try
                    {
                        bool isRecentAccessgroup = false;
                        if (groupDefault != null && groupRecentAccess != null)
                        {
                            // Example: [Alpha, Default, Zeta, Recently Accessed] becomes [Recently
                            // Accessed, Default, Alpha, Zeta] once the Default step below has run.
                            if (groupRecentAccess.Count > 0)
                            {
                                if (SortedGroups.Contains(groupRecentAccess[0]))
                                {
                                    SortedGroups.Remove(groupRecentAccess[0]);
                                }
                                SortedGroups.Insert(0, groupRecentAccess[0]);
                                isRecentAccessgroup = true;
                            }
                            if (groupDefault.Count > 0)
                            {
                                if (SortedGroups.Contains(groupDefault[0]))
                                {
                                    SortedGroups.Remove(groupDefault[0]);
                                }
                                // Default goes right after "Recently Accessed" when that group was
                                // placed, otherwise first.
                                if (isRecentAccessgroup)
                                    SortedGroups.Insert(1, groupDefault[0]);
                                else
                                    SortedGroups.Insert(0, groupDefault[0]);
                            }
                            else if (groupDefault.Count == 0)
                            {
                                // A placeholder Default with no hosts keeps its usual slot. Unlike
                                // the Default built from hosts, it gets no edit-button or font
                                // settings.
                                GroupListDataModel childModel = new GroupListDataModel();
                                childModel.group_name = "Default";
                                childModel.HostListCount = " (" + childModel.Children.ToList().Count + ")";
                                if (isRecentAccessgroup)
                                    SortedGroups.Insert(1, childModel);
                                else
                                    SortedGroups.Insert(0, childModel);
                                if (!GroupNamesList.Contains("Default"))
                                    GroupNamesList.Add("Default");
                                childModel.IsGroup = true;
                                groupDefault = SortedGroups.Where(x => x.group_name == "Default").ToList();
                                // The placeholder is removed again only when it is the sole, empty
                                // entry, meaning there are no recent hosts and no other groups.
                                // ShowDefaultGroup is then written "False" under the value read
                                // from Username/DesktopIconClick.
                                if (SortedGroups?.Count == 1)
                                {
                                    if (groupDefault[0].Children?.Count == 0)
                                    {
                                        SortedGroups.Remove(groupDefault[0]);
                                        ini.Write("ShowDefaultGroup", "False", ini.Read("Username", "DesktopIconClick"));
                                    }
                                }
                            }
                        }
                        else if (groupDefault == null && groupRecentAccess != null)
                        {
                            if (groupRecentAccess.Count > 0)
                            {
                                if (SortedGroups.Contains(groupRecentAccess[0]))
                                {
                                    SortedGroups.Remove(groupRecentAccess[0]);
                                }
                                SortedGroups.Insert(0, groupRecentAccess[0]);
                                GroupListDataModel childModel = new GroupListDataModel();
                                childModel.group_name = "Default";
                                childModel.HostListCount = " (" + 0 + ")";
                                childModel.IsGroup = true;
                                SortedGroups.Insert(1, childModel);
                                if (!GroupNamesList.Contains("Default"))
                                    GroupNamesList.Add("Default");
                            }
                        }
                        else if (groupDefault != null && groupRecentAccess == null)
                        {
                            if (groupDefault.Count > 0)
                            {
                                if (SortedGroups.Contains(groupDefault[0]))
                                {
                                    SortedGroups.Remove(groupDefault[0]);
                                }
                                SortedGroups.Insert(0, groupDefault[0]);
                            }
                            else
                            {
                                GroupListDataModel childModel = new GroupListDataModel();
                                childModel.group_name = "Default";
                                childModel.EditButtonVisibility = Visibility.Collapsed;
                                childModel.IsGroup = true;
                                childModel.HostListCount = " (" + 0 + ")";
                                SortedGroups.Insert(0, childModel);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // This only restores the cursor, so a failure leaves the order partly
                        // rearranged and the code after the region still runs.
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                    #endregion

                }
                catch (Exception ex)
                {
                    // After logging, execution continues to the Default and Recently Accessed
                    // checks below, using whatever SortedGroups currently holds.
                    RPCSuiteLog.WriteLogFile("Exception while accessing recent access computers - [" + ex.ToString() + "]");
                    Mouse.OverrideCursor = Cursors.Arrow;
                }

                // When bShowDefaultGroup is false, Default is removed unless the ShowDefaultGroup
                // ini entry reads "True". Even then it is removed if it is the only group and has
                // no hosts, and the setting is reset to "False".
                if (!bShowDefaultGroup)
                {
                    var childrenList = SortedGroups.Where(x => x.group_name == "Default").ToList();
                    if (childrenList != null && childrenList.Count > 0 && SortedGroups.Count > 0 && SortedGroups.Contains(childrenList[0]))
                    {
                        if(ini.Read("ShowDefaultGroup", ini.Read("Username", "DesktopIconClick") ) != "True")
                        {
                            SortedGroups.Remove(childrenList[0]);
                        }
                        else if (SortedGroups?.Count == 1)
                        {
                            if (childrenList[0].Children?.Count == 0)
                            {
                                SortedGroups.Remove(childrenList[0]);
                                ini.Write("ShowDefaultGroup", "False", ini.Read("Username", "DesktopIconClick"));
                            }
                        }
                    }
                }
                // An empty "Recently Accessed" group is removed. If its Children is null, null
                // compared with 0 is false, so the group is kept.
                var recetSerachGroup = SortedGroups.FirstOrDefault(x => x?.group_name == "Recently Accessed");
                if (recetSerachGroup != null)
                {
                    if (recetSerachGroup != null && recetSerachGroup.Children?.Count == 0)
                    {
                        SortedGroups.Remove(recetSerachGroup);
                    }
                }
            }
        }
    }
}
