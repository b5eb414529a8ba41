/*
 * Rebuilds the grouped host tree for the window. It asks one of four group fetchers for hosts that
 * match a status and a lowercased search text, and wraps each returned group key in a parent row.
 * When no status is given, it also adds empty rows for known teams that have no matches, then
 * sorts every row by name and adds a Recently Accessed row built from GetRecentHostList. The rows
 * are then reordered so Recently Accessed comes first and the default group next, and the default
 * row may be dropped according to bShowDefaultGroup and the per-user ShowDefaultGroup ini value.
 * Everything runs under _grouplockObject and writes shared state: SortedGroups, GroupNamesList,
 * the toSearch dictionary for the chosen status and, in some cases, OriginalObsColGrpHostListData.
 * Failures are logged or swallowed, the cursor is reset to the arrow on the UI thread, and for
 * CalvaBex the no-computers setup prompt is then shown or hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds SortedGroups from the status-filtered host dictionaries. HostStatus "0" means
        /// offline, "1" online, "2" in session, and anything else, including null or empty, means
        /// all hosts. The rebuild runs on the caller's thread and has finished when the method
        /// returns; an exception that escapes the try blocks below goes back to the caller.
        /// </summary>
        public void UpdateHostListSearch(string HostStatus, string SearchPattern = "")
        {
            // The setup-prompt visibility changes near the end go through the Dispatcher, so the
            // caller may be on any thread.
            {
                // The lock is held for the whole rebuild, including the Dispatcher.Invoke calls
                // below, so a second caller waits here until the UI-thread work of the first has
                // also finished.
                lock (_grouplockObject)
                {
                    List<GroupListDataModel> newlist = new List<GroupListDataModel>();
                    // GroupNamesList is emptied only when the General Settings "List" value is
                    // "0". Otherwise names from earlier calls stay, and this call adds only names
                    // not already present.
                    if (ini.Read("List", "General Settings") == "0")
                    {
                        GroupNamesList.Clear();
                    }
                    try
                    {
                        Dictionary<string, List<GroupListDataModel>> openginfodict = new Dictionary<string, List<GroupListDataModel>>();
                        // Each fetcher receives the lowercased search text, and its result is also
                        // stored in the toSearch field for that status only. For example,
                        // HostStatus "1" with "Lab" calls GetOnlineGroupsInfo("lab") and refreshes
                        // toSearchOnlinedict, leaving the other three fields untouched. A null
                        // SearchPattern makes ToLower throw here, which the outer catch logs.
                        switch (HostStatus)
                        {
                            case "0":
                                openginfodict = GetOfflineGroupsInfo(SearchPattern.ToLower());
                                toSearchOfflinedict = openginfodict;
                                break;
                            case "1":
                                openginfodict = GetOnlineGroupsInfo(SearchPattern.ToLower());
                                toSearchOnlinedict = openginfodict;
                                break;
                            case "2":
                                openginfodict = GetInsessionGroupsInfo(SearchPattern.ToLower());
                                toSearchInsessiondict = openginfodict;
                                break;
                            default:
                                openginfodict = GetAllGroupsInfo(SearchPattern.ToLower());
                                toSearchFulldict = openginfodict;
                                break;
                        }

                        // Each dictionary key is one group. The DEFAULT key is matched by its
                        // localized name, and every other key is treated as a team id to be looked
                        // up in lstGroupNameID.
                        foreach (var item in openginfodict)
                        {
                            // The DEFAULT name goes into GroupNamesList even when it has no hosts,
                            // but a row is built for it only when its host list is non-empty.
                            if (item.Key == ObriTo.Properties.strings.DEFAULT)
                            {
                                if (!GroupNamesList.Contains(ObriTo.Properties.strings.DEFAULT))
                                {
                                    GroupNamesList.Add(ObriTo.Properties.strings.DEFAULT);
                                }
                                if (item.Value.Count != 0)
                                {
                                    var objGroupListDataModel = new GroupListDataModel();
                                    objGroupListDataModel.group_name = ObriTo.Properties.strings.DEFAULT;
                                    objGroupListDataModel.GroupFontSize = Convert.ToDouble(14);
                                    objGroupListDataModel.EditButtonVisibility = Visibility.Collapsed;
                                    objGroupListDataModel.IsGroup = true;
                                    objGroupListDataModel.Groupinfonumber = -1; //mask it with other id
                                    objGroupListDataModel.Children = new ObservableCollection<GroupListDataModel>(item.Value);

                                    // The count label depends on whether any child's MachineName
                                    // contains the search text. With 3 children and a match for
                                    // "pc", the label is " (3" followed by String_ComputerInGroup;
                                    // with no match it is " (3)". An empty search matches every
                                    // name, so the first form is used then.
                                    if (objGroupListDataModel.Children.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList().Count > 0)
                                    {
                                        if (objGroupListDataModel.Children.Count > 0)
                                        {
                                            objGroupListDataModel.HostListCount = " (" + objGroupListDataModel.Children.Count + ObriTo.Properties.strings.String_ComputerInGroup;
                                        }
                                    }
                                    else
                                    {
                                        if (objGroupListDataModel.Children.Count > 0)
                                        {
                                            objGroupListDataModel.HostListCount = " (" + objGroupListDataModel.Children.Count + ")";
                                        }
                                    }
                                    newlist.Add(objGroupListDataModel);
                                }
                            }
                            else
                            {
                                // Keys whose team_id is not found, compared case-insensitively,
                                // are skipped, so their hosts get no row in this pass.
                                var res = lstGroupNameID.Where(x => x.team_id.ToLower() == item.Key.ToLower()).FirstOrDefault();
                                if (res != null)
                                {
                                    var objGroupListDataModel = new GroupListDataModel();
                                    objGroupListDataModel.group_name = res.team_name;
                                    bool ifGroupIsExpanded = App.IfGroupIsExpanded;
                                    // The key must parse as an Int32. A non-numeric key makes
                                    // Convert.ToInt32 throw, which ends the build through the
                                    // outer catch before SortedGroups is reassigned, so the later
                                    // steps then work on the previous call's list.
                                    objGroupListDataModel.Groupinfonumber = Convert.ToInt32(item.Key.ToLower());
                                    if (!GroupNamesList.Contains(objGroupListDataModel.group_name))
                                    {
                                        GroupNamesList.Add(objGroupListDataModel.group_name);
                                    }
                                    // Read takes the key first and the section second, so this
                                    // checks the "SubUser" value in the section named by Username.
                                    // Only "1" hides the edit button; any other result shows it.
                                    if (ini.Read("SubUser", Username) == "1")
                                    {
                                        objGroupListDataModel.EditButtonVisibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        objGroupListDataModel.EditButtonVisibility = Visibility.Visible;
                                    }
                                    objGroupListDataModel.IsGroup = true;
                                    // Unlike DEFAULT, a team row is added even when its host list
                                    // is empty, and in that case HostListCount is never set.
                                    objGroupListDataModel.Children = new ObservableCollection<GroupListDataModel>(item.Value);
                                    if (objGroupListDataModel.Children.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList().Count > 0)
                                    {
                                        if (objGroupListDataModel.Children.Count > 0)
                                        {
                                            objGroupListDataModel.HostListCount = " (" + objGroupListDataModel.Children.Count + ObriTo.Properties.strings.String_ComputerInGroup;
                                        }
                                    }
                                    else
                                    {
                                        if (objGroupListDataModel.Children.Count > 0)
                                        {
                                            objGroupListDataModel.HostListCount = " (" + objGroupListDataModel.Children.Count + ")";
                                        }
                                    }
                                    newlist.Add(objGroupListDataModel);
                                }
                            }
                        }

                        #region Groups_Where_all_hosts_are_filted_by_search

                        // Placeholder rows are considered only when HostStatus is null or empty,
                        // not for other unknown values that also took the default branch above,
                        // and only for the four listed roles.
                        if (string.IsNullOrEmpty(HostStatus))
                        {
                            if (App.IsUser || App.IsSuperAdmin || App.IsSubAdmin || App.IsGroupUser)
                            {
                                // Every known team name is recorded in GroupNamesList here,
                                // whether or not it ends up with a row.
                                foreach (var item in lstGroupNameID)
                                {
                                    if (!GroupNamesList.Contains(item.team_name.ToString()))
                                    {
                                        GroupNamesList.Add(item.team_name.ToString());
                                    }

                                    // Rows already built above are matched to this team by
                                    // trimmed, case-insensitive group name.
                                    var FindGroupinOpenObjMatching = newlist.Where(x => x.group_name.ToLower().Trim() == item.team_name.ToLower().Trim()).ToList();
                                    // With search text, a placeholder is considered only when an
                                    // existing row for this team has a name containing the text.
                                    // It is then added only if no row in newlist has the same
                                    // lowercase name compared without trimming, and it carries no
                                    // children and the label " (0)".
                                    if (!string.IsNullOrEmpty(SearchPattern.ToLower()))
                                    {
                                        List<GroupListDataModel> FilterGroupfromsearch = new List<GroupListDataModel>();

                                        if (FindGroupinOpenObjMatching.Where(a => a.group_name.ToLower().Contains(SearchPattern.ToLower())).ToList().Count > 0)
                                        {
                                            GroupListDataModel objGroupListDataModel = new GroupListDataModel();
                                            objGroupListDataModel.group_name = item.team_name;
                                            bool ifGroupIsExpanded = App.IfGroupIsExpanded;
                                            objGroupListDataModel.IsGroup = true;
                                            objGroupListDataModel.Groupinfonumber = Convert.ToInt32(item.team_id);
                                            if (ini.Read("SubUser", Username) == "1")
                                            {
                                                objGroupListDataModel.EditButtonVisibility = Visibility.Collapsed;
                                            }
                                            else
                                            {
                                                objGroupListDataModel.EditButtonVisibility = Visibility.Visible;
                                            }

                                            objGroupListDataModel.Children = new ObservableCollection<GroupListDataModel>();
                                            objGroupListDataModel.HostListCount = " (" + objGroupListDataModel.Children.Count + ")";
                                            if (!newlist.Any(x => x.group_name.ToLower() == item.team_name.ToLower()))
                                            {
                                                newlist.Add(objGroupListDataModel);
                                            }

                                        }
                                    }
                                    else if (FindGroupinOpenObjMatching.Count <= 0)
                                    {
                                        // Without search text, a team that has no row yet gets an
                                        // empty row labelled " (0)", so every known team is listed
                                        // even when none of its hosts have the requested status.
                                        GroupListDataModel objGroupListDataModel = new GroupListDataModel();
                                        objGroupListDataModel.group_name = item.team_name;
                                        bool ifGroupIsExpanded = App.IfGroupIsExpanded;
                                        objGroupListDataModel.IsGroup = true;
                                        objGroupListDataModel.Groupinfonumber = Convert.ToInt32(item.team_id);
                                        // Sub-users get a hidden edit button. Otherwise it is
                                        // shown unless the team's name equals the
                                        // RECENTLY_ACCESSED text, in which case
                                        // EditButtonVisibility keeps the model's initial value.
                                        if (ini.Read("SubUser", Username) == "1")
                                        {
                                            objGroupListDataModel.EditButtonVisibility = Visibility.Collapsed;
                                        }
                                        else if (objGroupListDataModel?.group_name != ObriTo.Properties.strings.RECENTLY_ACCESSED)
                                        {
                                            objGroupListDataModel.EditButtonVisibility = Visibility.Visible;
                                        }
                                        objGroupListDataModel.Children = new ObservableCollection<GroupListDataModel>();
                                        objGroupListDataModel.HostListCount = " (" + objGroupListDataModel.Children.Count + ")";
                                        newlist.Add(objGroupListDataModel);
                                    }

                                }
                            }

                        }
                        #endregion


                        // Rows are ordered by group_name using the default culture-sensitive
                        // string comparison. SortedGroups then receives a new list object, so any
                        // earlier reference to the old SortedGroups list does not see the changes
                        // made below.
                        List<GroupListDataModel> SortList = newlist.OrderBy(g => g.group_name).ToList();
                        SortedGroups = new List<GroupListDataModel>(SortList);



                        List<GroupListDataModel> meetinglist = new List<GroupListDataModel>();
                        List<GroupListDataModel> onlinelist = new List<GroupListDataModel>();
                        List<GroupListDataModel> insessionlist = new List<GroupListDataModel>();
                        List<GroupListDataModel> offlinelist = new List<GroupListDataModel>();
                        List<GroupListDataModel> AllLists = new List<GroupListDataModel>();
                        // GetRecentHostList may return null, and the null check below handles that
                        // case. The per-status lists take the recent hosts by MachineStatus.
                        meetinglist = GetRecentHostList();
                        #region Recently_Accessed_group
                        if (meetinglist != null && meetinglist.Count > 0)
                        {
                            AllLists = new List<GroupListDataModel>();
                            AllLists.AddRange(meetinglist);
                            // A recent host's MachineStatus of 1 counts as online and 2 as in
                            // session. Any other value, for example 0 or 5, is put in the offline
                            // list, matching the HostStatus codes "1", "2" and "0" used in the
                            // switch below.
                            onlinelist = meetinglist.Where(a => a.MachineStatus == 1).ToList();
                            insessionlist = meetinglist.Where(a => a.MachineStatus == 2).ToList();
                            offlinelist = meetinglist.Where(a => a.MachineStatus != 1 && a.MachineStatus != 2).ToList();


                            // With search text, the Recently Accessed row holds only the recent
                            // hosts of the requested status whose MachineName contains the text,
                            // and it is appended and expanded only when at least one matches. For
                            // example, search "lab" with HostStatus "2" keeps in-session recent
                            // hosts such as one named "LAB-01".
                            if (!string.IsNullOrEmpty(SearchPattern.ToLower()))
                            {
                                List<GroupListDataModel> InnerPopulate = new List<GroupListDataModel>();
                                switch (HostStatus)
                                {
                                    case "0":
                                        InnerPopulate = offlinelist.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList();
                                        break;
                                    case "1":
                                        InnerPopulate = onlinelist.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList();
                                        break;
                                    case "2":
                                        InnerPopulate = insessionlist.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList();
                                        break;
                                    default:
                                        InnerPopulate = AllLists.Where(a => a.MachineName.ToLower().Contains(SearchPattern.ToLower())).ToList();
                                        break;
                                }

                                if (InnerPopulate.Count > 0)  // show group if len is greater than 0
                                {
                                    List<GroupListDataModel> MakeCopy = new List<GroupListDataModel>(InnerPopulate);
                                    GroupListDataModel objGroupListDataModel = new GroupListDataModel();
                                    objGroupListDataModel.group_name = ObriTo.Properties.strings.RECENTLY_ACCESSED;
                                    objGroupListDataModel.GroupFontSize = Convert.ToDouble(14);
                                    if (MakeCopy.Count > 0)
                                    {
                                        objGroupListDataModel.HostListCount = " (" + MakeCopy.Count + ")";
                                    }
                                    objGroupListDataModel.Children = new ObservableCollection<GroupListDataModel>(MakeCopy);
                                    objGroupListDataModel.IsExpanded = true;
                                    objGroupListDataModel.IsGroup = true;

                                    if (!SortedGroups.Contains(objGroupListDataModel))
                                    {
                                        SortedGroups.Add(objGroupListDataModel);
                                    }
                                }
                            }
                            else if (HostStatus != "0" && HostStatus != "1" && HostStatus != "2")
                            {
                                // With no search text, this row is built only when there is no
                                // status filter, and it holds every recent host. With "0", "1" or
                                // "2" and no search, no Recently Accessed row is added at all.
                                List<GroupListDataModel> MakeCopy = new List<GroupListDataModel>(AllLists);

                                GroupListDataModel objGroupListDataModel = new GroupListDataModel();
                                objGroupListDataModel.group_name = ObriTo.Properties.strings.RECENTLY_ACCESSED;
                                objGroupListDataModel.EditButtonVisibility = Visibility.Collapsed;
                                objGroupListDataModel.Children = new ObservableCollection<GroupListDataModel>(MakeCopy);
                                objGroupListDataModel.IsGroup = true;
                                if (App.IfExpandCollapseClick)
                                {
                                    bool ifGroupIsExpanded = App.IfGroupIsExpanded;
                                }
                                if (MakeCopy.Count > 0)
                                {
                                    objGroupListDataModel.HostListCount = " (" + MakeCopy.Count + ")";
                                }
                                // Any row already named RECENTLY_ACCESSED, such as a team
                                // placeholder with that name, is removed first so the new row
                                // replaces it. Only the first such row is removed.
                                List<GroupListDataModel> myObjCopy = SortedGroups.Where(a => a.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList();

                                if (myObjCopy.Count > 0)  // remove the old one 
                                {
                                    if (SortedGroups.Contains(myObjCopy[0]))
                                    {
                                        SortedGroups.Remove(myObjCopy[0]);
                                    }
                                }

                                if (!SortedGroups.Contains(objGroupListDataModel))
                                {
                                    SortedGroups.Add(objGroupListDataModel);
                                }
                            }
                        }
                        #endregion Recently_Accessed_group

                        // This block fixes the order of the special rows: Recently Accessed at
                        // index 0 and the default group after it. For example, [A, DEFAULT,
                        // RECENT] becomes [RECENT, A, DEFAULT] after the first move and [RECENT,
                        // DEFAULT, A] after the second.
                        try
                        {
                            List<GroupListDataModel> DefaultGroup = new List<GroupListDataModel>();
                            DefaultGroup = SortedGroups.Where(a => a.group_name == ObriTo.Properties.strings.DEFAULT).ToList();
                            List<GroupListDataModel> recentDefaultGroup = new List<GroupListDataModel>();
                            recentDefaultGroup = SortedGroups.Where(a => a.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList();   // copy recent host 
                            bool checktoinsertatzero = false;
                            if (DefaultGroup != null && recentDefaultGroup != null && DefaultGroup != null)
                            {
                                // Only the first row of each special name is moved; any duplicate
                                // stays where sorting put it.
                                if (recentDefaultGroup.Count > 0)
                                {
                                    if (SortedGroups.Contains(recentDefaultGroup[0]))
                                    {
                                        SortedGroups.Remove(recentDefaultGroup[0]);
                                    }
                                    SortedGroups.Insert(0, recentDefaultGroup[0]); // add the recent host Group
                                    checktoinsertatzero = true;
                                }
                                if (DefaultGroup.Count > 0)
                                {
                                    if (SortedGroups.Contains(DefaultGroup[0]))
                                    {
                                        SortedGroups.Remove(DefaultGroup[0]);
                                    }

                                    // The flag records whether index 0 already holds Recently
                                    // Accessed, so the default row goes to index 1 in that case
                                    // and to index 0 otherwise.
                                    if (checktoinsertatzero)
                                    {
                                        SortedGroups.Insert(1, DefaultGroup[0]); //Add it after recently accessed, where we have single hosts
                                    }
                                    else
                                    {
                                        SortedGroups.Insert(0, DefaultGroup[0]);
                                    }
                                }
                                else if (DefaultGroup.Count == 0 && HostStatus != "0" && HostStatus != "1" && HostStatus != "2" && string.IsNullOrEmpty(Searchtext))
                                {
                                    // When no default row exists, no status filter is set and the
                                    // Searchtext field (not the SearchPattern parameter) is empty,
                                    // an empty default row is inserted in that same slot and its
                                    // name is added to GroupNamesList.
                                    GroupListDataModel localGroup = new GroupListDataModel();
                                    localGroup.group_name = ObriTo.Properties.strings.DEFAULT;
                                    localGroup.EditButtonVisibility = Visibility.Collapsed;
                                    localGroup.HostListCount = " (" + ((ObservableCollection<GroupListDataModel>)(localGroup.Children)).ToList().Count + ")";

                                    if (checktoinsertatzero)
                                    {
                                        SortedGroups.Insert(1, localGroup);
                                    }
                                    else
                                    {
                                        SortedGroups.Insert(0, localGroup);
                                    }


                                    if (!GroupNamesList.Contains(ObriTo.Properties.strings.DEFAULT))
                                    {
                                        GroupNamesList.Add(ObriTo.Properties.strings.DEFAULT);
                                    }
                                    localGroup.IsGroup = true;

                                    // If this empty default row is now the only row, it is taken
                                    // out again and its name is removed from GroupNamesList.
                                    // ShowDefaultGroup is then set to "False" in the ini section
                                    // whose name is the "Username" value stored under
                                    // "DesktopIconClick".
                                    List<GroupListDataModel> CheckLocalGroup = SortedGroups.Where(a => a.group_name == ObriTo.Properties.strings.DEFAULT).ToList();
                                    if (SortedGroups?.Count == 1)
                                    {
                                        if (CheckLocalGroup[0].Children?.Count == 0)
                                        {
                                            SortedGroups.Remove(CheckLocalGroup[0]);
                                            if (GroupNamesList != null && GroupNamesList.Contains(ObriTo.Properties.strings.DEFAULT))
                                            {
                                                GroupNamesList?.Remove(ObriTo.Properties.strings.DEFAULT);
                                            }
                                            ini.Write("ShowDefaultGroup", "False", ini.Read("Username", "DesktopIconClick"));
                                        }
                                    }
                                }
                            }

                            else if (DefaultGroup == null && recentDefaultGroup != null)
                            {
                                if (recentDefaultGroup.Count > 0)
                                {
                                    if (SortedGroups.Contains(recentDefaultGroup[0]))
                                    {
                                        SortedGroups.Remove(recentDefaultGroup[0]);
                                    }
                                    SortedGroups.Insert(0, recentDefaultGroup[0]); //Always Show Recent Host

                                    GroupListDataModel localGroup = new GroupListDataModel();
                                    localGroup.group_name = ObriTo.Properties.strings.DEFAULT;
                                    localGroup.EditButtonVisibility = Visibility.Collapsed;
                                    localGroup.HostListCount = " (" + 0 + ")";

                                    localGroup.IsGroup = true;

                                    SortedGroups.Insert(1, localGroup); //Add it after recently accessed, where we have single hosts

                                    if (!GroupNamesList.Contains(ObriTo.Properties.strings.DEFAULT))
                                    {
                                        GroupNamesList.Add(ObriTo.Properties.strings.DEFAULT);
                                    }
                                }
                            }

                            else if (DefaultGroup != null && recentDefaultGroup == null)
                            {
                                if (DefaultGroup.Count > 0)
                                {
                                    if (SortedGroups.Contains(DefaultGroup[0]))
                                    {
                                        SortedGroups.Remove(DefaultGroup[0]);
                                    }
                                    SortedGroups.Insert(0, DefaultGroup[0]);
                                }
                                else
                                {
                                    GroupListDataModel localGroup = new GroupListDataModel();
                                    localGroup.group_name = ObriTo.Properties.strings.DEFAULT;
                                    localGroup.EditButtonVisibility = Visibility.Collapsed;
                                    localGroup.IsGroup = true;
                                    localGroup.HostListCount = " (" + 0 + ")";
                                    SortedGroups.Insert(0, localGroup);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // This catch only resets the cursor and does not log, so the list may
                            // be left only partly reordered.
                            Dispatcher.Invoke(() => { Mouse.OverrideCursor = Cursors.Arrow; });
                        }
                    }
                    catch (Exception oEx)
                    {
                        // Errors from the group build and the recent-host step land here. After
                        // logging, the steps below still run on whatever SortedGroups holds at
                        // that point.
                        RPCSuiteLog.WriteLogFile("Exception while accessing recent access computers - [" + oEx.ToString() + "]");
                        Dispatcher.Invoke(() => { Mouse.OverrideCursor = Cursors.Arrow; });
                    }

                    // A single remaining row, for example one team or only Recently Accessed, is
                    // expanded so its hosts show without a click.
                    if (SortedGroups.Count == 1)
                    {
                        SortedGroups[0].IsExpanded = true;

                    }

                    try
                    {
                        var currentchecking = Dispatcher.Invoke(() => EnterPriseConfigureRemoteAccess.Visibility);
                    }
                    catch (Exception)
                    {
                        Dispatcher.Invoke(() => { Mouse.OverrideCursor = Cursors.Arrow; });
                    }


                    // When bShowDefaultGroup is false, the default row is kept only if the
                    // per-user ShowDefaultGroup value is "True". Even then, if it is the only row
                    // and has no children, it is removed and the value is rewritten to "False", so
                    // the next rebuild in this state removes it at the first check.
                    if (!bShowDefaultGroup)
                    {
                        List<GroupListDataModel> CheckLocalGroup = SortedGroups.Where(a => a.group_name == ObriTo.Properties.strings.DEFAULT).ToList();
                        if (CheckLocalGroup != null && CheckLocalGroup.Count > 0)
                        {
                            if (SortedGroups.Count > 0)
                            {
                                if (SortedGroups.Contains(CheckLocalGroup[0]))
                                {
                                    if (ini.Read("ShowDefaultGroup", ini.Read("Username", "DesktopIconClick")) != "True")
                                    {
                                        SortedGroups.Remove(CheckLocalGroup[0]);
                                    }
                                    else if (SortedGroups?.Count == 1)
                                    {
                                        if (CheckLocalGroup[0].Children?.Count == 0)
                                        {
                                            SortedGroups.Remove(CheckLocalGroup[0]);
                                            ini.Write("ShowDefaultGroup", "False", ini.Read("Username", "DesktopIconClick"));
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // The snapshot is refreshed only when SortedGroups was built with an empty
                    // SearchPattern and the General Settings "List" value is "0". A search leaves
                    // the last such snapshot in place, although a HostStatus filter still shapes
                    // what the snapshot holds.
                    if (string.IsNullOrEmpty(SearchPattern))
                    {
                        if (ini.Read("List", "General Settings") == "0")
                        {
                            // The old snapshot list is emptied before the field is pointed at
                            // SortedGroups. After the assignment both names refer to one list
                            // object, so later changes made through SortedGroups show in the
                            // snapshot until the next rebuild replaces SortedGroups.
                            OriginalObsColGrpHostListData.Clear();

                            // In this mode an empty default row is dropped whatever
                            // ShowDefaultGroup says.
                            GroupListDataModel DefaultGroup = SortedGroups.FirstOrDefault(a => a.group_name == ObriTo.Properties.strings.DEFAULT);
                            if (DefaultGroup != null)
                            {
                                if (DefaultGroup != null && DefaultGroup.Children?.Count == 0)
                                {
                                    SortedGroups.Remove(DefaultGroup);
                                }
                            }
                            OriginalObsColGrpHostListData = SortedGroups;
                        }
                    }


                    // None of the prompt logic runs for other product names.
                    if ("CalvaBex" == App.ProductName)
                    {
                        // The no-computers setup prompt is shown only to CalvaBex accounts that are
                        // not sub-admins or sub-users, and only when there are no rows, no hosts,
                        // no search text, and ShowDefaultGroup is not "True".
                        if (!App.IsSubAdmin && !App.IsSubUser && SortedGroups.Count == 0 && CompleteHostList.Count <= 0 && string.IsNullOrEmpty(SearchPattern) && ini.Read("ShowDefaultGroup", ini.Read("Username", "DesktopIconClick")) != "True")
                        {
                            // The lambda runs on the application's UI thread and does nothing if
                            // Application.Current is null. If the account status is "S" or the
                            // per-user FreeTrailDays value is "0", the prompts keep their current
                            // visibility.
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                string currAccountStatus = string.Empty;
                                currAccountStatus = ini.Read("AccountStatus", "General Settings");

                                String FreeTrialDays = String.Empty;
                                FreeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                                if (currAccountStatus != "S" || String.IsNullOrEmpty(currAccountStatus))
                                {
                                    if (FreeTrialDays != "0")
                                    {
                                        // The prompts are shown only when GroupNamesList is empty
                                        // and the "List" value is "0", and then only for the user
                                        // or super-admin roles; other roles leave them unchanged.
                                        // If team names exist or the list setting differs, both
                                        // prompts are hidden.
                                        if (GroupNamesList.Count == 0 && ini.Read("List", "General Settings") == "0")
                                        {

                                            if ("CalvaBex" == App.ProductName)
                                            {
                                                if (App.IsUser || App.IsSuperAdmin)
                                                {
                                                    SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                                    SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                                }
                                            }
                                            else
                                            {
                                                SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                                SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {
                                            SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                            SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                            });
                        }
                        else if (CompleteHostList.Count > 0 || SortedGroups.Count > 0)
                        {
                            // Any hosts or rows hide both prompts. If there are no rows and no
                            // hosts but the first test failed for another reason, such as a
                            // non-empty search, neither branch runs and the prompts keep their
                            // current visibility.
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                            });
                        }
                    }

                }
            }
        }
    }
}
