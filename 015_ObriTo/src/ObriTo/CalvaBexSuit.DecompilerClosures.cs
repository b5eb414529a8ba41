#region Using Directives

using GalaSoft.MvvmLight.Command;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

#endregion Using Directives

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        private sealed partial class bh
        {
            /// <summary>
            /// Rebuilds SortedGroups in display order: the recently accessed group first, then the
            /// default group, then the remaining groups sorted by name. Empty recent groups and
            /// hidden default groups are dropped at the end.
            /// </summary>
            internal void ars()
            {
                // Held for the whole rebuild so that GroupNamesList and SortedGroups are never
                // seen half built by another caller using the same lock.
                lock (_grouplockObject)
                {
                    List<GroupListDataModel> grplist = new List<GroupListDataModel>();
                    // The name list is only cleared when the "List" setting is "0". With any other
                    // value, names from earlier refreshes are kept and only added to, never
                    // duplicated.
                    if (arr.ini.Read("List", "General Settings") == "0")//bug no  06370
                        arr.GroupNamesList.Clear();
                    try
                    {
                        Dictionary<string, List<GroupListDataModel>> hostinfo = new Dictionary<string, List<GroupListDataModel>>();
                        hostinfo = arr.GetAllGroupsInfo(string.Empty);

                        foreach (KeyValuePair<string, List<GroupListDataModel>> item in hostinfo)
                        {
                            // The default group is matched by its localized display name, not by
                            // an id, so it does not go through the team lookup in lstGroupNameID.
                            if (item.Key == ObriTo.Properties.strings.DEFAULT)
                            {
                                // The default name is registered even when the group has no hosts,
                                // so it can still be chosen as a target.
                                if (!arr.GroupNamesList.Contains(ObriTo.Properties.strings.DEFAULT))
                                {
                                    arr.GroupNamesList.Add(ObriTo.Properties.strings.DEFAULT);

                                }
                                // An empty default group is not added here. The placement logic
                                // further down decides whether a placeholder default group takes
                                // its place.
                                if (item.Value.Count != 0)
                                {
                                    GroupListDataModel gc = new GroupListDataModel();
                                    gc.group_name = ObriTo.Properties.strings.DEFAULT;
                                    gc.GroupFontSize = 14;
                                    gc.EditButtonVisibility = System.Windows.Visibility.Collapsed;
                                    gc.IsGroup = true;
                                    // -1 marks the default group, since it has no team id.
                                    gc.Groupinfonumber = -1;
                                    gc.Children = new ObservableCollection<GroupListDataModel>(item.Value);
                                    // If any child reports that the user is on this computer, the
                                    // count uses the localized "computers in group" suffix.
                                    // Otherwise it is closed with a plain ")". For example, three
                                    // hosts give " (3)".
                                    if (gc.Children.Where(x => x.ConnectionStatus.Contains("You’re on this computer")).ToList().Count > 0)
                                    {
                                        if (gc.Children.Count > 0)
                                        {
                                            gc.HostListCount = " (" + gc.Children.Count.ToString() + ObriTo.Properties.strings.String_ComputerInGroup;
                                        }
                                    }
                                    else
                                    {
                                        if (gc.Children.Count > 0)
                                        {
                                            gc.HostListCount = " (" + gc.Children.Count.ToString() + ")";
                                        }
                                    }



                                    grplist.Add(gc);
                                }



                            }
                            else
                            {

                                // Team ids are compared case-insensitively. A key with no matching
                                // team is skipped, so its hosts are not shown at all.
                                GroupNameID regiser = arr.lstGroupNameID.Where(x => x.team_id.ToLower() == item.Key.ToLower()).FirstOrDefault();
                                if (regiser != null)
                                {
                                    GroupListDataModel gc = new GroupListDataModel();
                                    gc.group_name = regiser.team_name;
                                    // The key must be a numeric string here. A non-numeric team id
                                    // throws, and the outer catch then leaves SortedGroups
                                    // unassigned for this refresh.
                                    gc.Groupinfonumber = Convert.ToInt32(item.Key.ToLower());
                                    if (!arr.GroupNamesList.Contains(gc.group_name))
                                    {
                                        arr.GroupNamesList.Add(gc.group_name);
                                    }
                                    // Sub users get no edit button on team groups.
                                    if (arr.ini.Read("SubUser", arr.Username) == "1")
                                    {
                                        gc.EditButtonVisibility = System.Windows.Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        gc.EditButtonVisibility = System.Windows.Visibility.Visible;
                                    }
                                    gc.IsGroup = true;
                                    gc.Children = new ObservableCollection<GroupListDataModel>(item.Value);
                                    if (gc.Children.Where(x => x.ConnectionStatus.Contains("You’re on this computer")).ToList().Count > 0)
                                    {
                                        if (gc.Children.Count > 0)
                                        {
                                            gc.HostListCount = " (" + gc.Children.Count.ToString() + ObriTo.Properties.strings.String_ComputerInGroup;
                                        }
                                    }
                                    else
                                    {
                                        if (gc.Children.Count > 0)
                                        {
                                            gc.HostListCount = " (" + gc.Children.Count.ToString() + ")";
                                        }
                                    }

                                    grplist.Add(gc);
                                }
                            }
                        }
                        // For these roles, every known team is listed even when it has no hosts.
                        // Such a team gets an empty group showing " (0)". Names are compared after
                        // trimming and ignoring case, so no second entry is made for a team that
                        // already has one.
                        if (App.IsUser || App.IsSuperAdmin || App.IsSubAdmin || App.IsGroupUser)//bug no 6370
                        {
                            foreach (GroupNameID item in arr.lstGroupNameID)
                            {
                                if (!arr.GroupNamesList.Contains(item.team_name.ToString()))
                                {
                                    arr.GroupNamesList.Add(item.team_name.ToString());
                                }
                                if (grplist.Where(x => x.group_name.ToLower().Trim() == item.team_name.ToLower().Trim()).ToList().Count <= 0)
                                {
                                    GroupListDataModel gc = new GroupListDataModel();
                                    gc.group_name = item.team_name;
                                    gc.IsGroup = true;
                                    // team_id must parse as an integer, for the same reason as
                                    // above.
                                    gc.Groupinfonumber = Convert.ToInt32(item.team_id);
                                    gc.Children = new ObservableCollection<GroupListDataModel>();
                                    gc.HostListCount = " (" + gc.Children.Count.ToString() + ")";
                                    grplist.Add(gc);
                                }
                            }
                        }
                        // Plain ordinal-free alphabetical order. The recent and default groups are
                        // moved to the top afterwards, so their names do not affect where they
                        // appear.
                        SortedGroups = grplist.OrderBy(x => x.group_name).ToList();
                        //Adding Revent group
                        List<GroupListDataModel> recentHosts = new List<GroupListDataModel>();
                        List<GroupListDataModel> lstremoteDeafult = new List<GroupListDataModel>();

                        List<GroupListDataModel> lstremoterecentHosts = new List<GroupListDataModel>();
                        recentHosts = arr.GetRecentHostList();
                        // The recent group is only built when the recent list has entries. A null
                        // or empty list leaves any existing recent entry alone.
                        if (recentHosts != null && recentHosts?.Count > 0)
                        {
                            List<GroupListDataModel> _localrecentHosts = new List<GroupListDataModel>();
                            _localrecentHosts.AddRange(recentHosts);
                            List<GroupListDataModel> _remoterecentHosts = new List<GroupListDataModel>(_localrecentHosts);
                            GroupListDataModel gc = new GroupListDataModel();
                            gc.group_name = ObriTo.Properties.strings.RECENTLY_ACCESSED;
                            gc.Children = new ObservableCollection<GroupListDataModel>(_remoterecentHosts);
                            gc.IsGroup = true;
                            if (_remoterecentHosts.Count > 0)
                            {
                                gc.HostListCount = " (" + _remoterecentHosts.Count + ")";
                            }

                            // Any earlier recent entry is replaced, so there is at most one.
                            var _remoterecentHosts1 = SortedGroups.Where(x => x.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList();
                            if (_remoterecentHosts1.Count > 0 && SortedGroups.Contains(_remoterecentHosts1[0]))
                            {
                                SortedGroups.Remove(_remoterecentHosts1[0]);
                            }
                            if (!SortedGroups.Contains(gc))
                            {
                                SortedGroups.Add(gc);
                            }
                        }


                        // Where() with ToList() never returns null, so only the first branch below
                        // can run. Both lists hold zero or one item.
                        lstremoteDeafult = SortedGroups.Where(x => x.group_name == ObriTo.Properties.strings.DEFAULT).ToList();
                        lstremoterecentHosts = SortedGroups.Where(x => x.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList();
                        try
                        {
                            bool mani = false;
                            if ((lstremoteDeafult != null) && (lstremoterecentHosts != null))
                            {

                                if (lstremoterecentHosts.Count > 0)
                                {
                                    if (SortedGroups.Contains(lstremoterecentHosts[0]))
                                    {
                                        SortedGroups.Remove(lstremoterecentHosts[0]);
                                    }
                                    // Recent is always placed at index 0.
                                    SortedGroups.Insert(0, lstremoterecentHosts[0]);

                                    // Records that index 0 is taken, so the default group goes in
                                    // at index 1.
                                    mani = true;
                                }
                                if (lstremoteDeafult.Count > 0)
                                {


                                    if (SortedGroups.Contains(lstremoteDeafult[0]))
                                    {
                                        SortedGroups.Remove(lstremoteDeafult[0]);
                                    }
                                    if (mani)
                                    {
                                        SortedGroups.Insert(1, lstremoteDeafult[0]);
                                    }
                                    else
                                    {
                                        SortedGroups.Insert(0, lstremoteDeafult[0]);
                                    }


                                }

                                else if (lstremoteDeafult.Count == 0)
                                {

                                    // No default group with hosts exists, so an empty placeholder
                                    // is inserted in the default slot with the count " (0)".
                                    GroupListDataModel gc = new GroupListDataModel();
                                    gc.group_name = ObriTo.Properties.strings.DEFAULT;
                                    gc.HostListCount = " (" + gc.Children.ToList().Count + ")";

                                    if (mani)
                                    {
                                        SortedGroups.Insert(1, gc);
                                    }
                                    else
                                    {
                                        SortedGroups.Insert(0, gc);
                                    }
                                    if (!arr.GroupNamesList.Contains(ObriTo.Properties.strings.DEFAULT))
                                    {
                                        arr.GroupNamesList.Add(ObriTo.Properties.strings.DEFAULT);

                                    }
                                    gc.IsGroup = true;
                                    lstremoteDeafult = SortedGroups.Where(x => x.group_name == ObriTo.Properties.strings.DEFAULT).ToList();

                                    // If the placeholder is the only group left, it is removed.
                                    // The show-default setting is then turned off for the user who
                                    // was read from the ini.
                                    if (SortedGroups?.Count == 1 && lstremoteDeafult[0].Children?.Count == 0)
                                    {
                                        SortedGroups.Remove(lstremoteDeafult[0]);
                                        arr.ini.Write("ShowDefaultGroup", "False", arr.ini.Read("Username", "DesktopIconClick")); //if there are no hosts in the group.(BugNo=7119) 

                                    }
                                }


                            }
                            else if (lstremoteDeafult == null && lstremoterecentHosts != null)
                            {
                                if (lstremoterecentHosts.Count > 0)
                                {
                                    if (SortedGroups.Contains(lstremoterecentHosts[0]))
                                    {
                                        SortedGroups.Remove(lstremoterecentHosts[0]);
                                    }
                                    SortedGroups.Insert(0, lstremoterecentHosts[0]);



                                    GroupListDataModel gc = new GroupListDataModel();
                                    gc.group_name = ObriTo.Properties.strings.DEFAULT;
                                    gc.HostListCount = " (" + 0 + ")";
                                    gc.IsGroup = true;
                                    SortedGroups.Insert(1, gc);
                                    if (!arr.GroupNamesList.Contains(ObriTo.Properties.strings.DEFAULT))
                                    {
                                        arr.GroupNamesList.Add(ObriTo.Properties.strings.DEFAULT);

                                    }
                                }



                            }
                            else if (lstremoteDeafult != null && lstremoterecentHosts == null)
                            {
                                if (lstremoteDeafult.Count > 0)
                                {

                                    if (SortedGroups.Contains(lstremoteDeafult[0]))
                                    {
                                        SortedGroups.Remove(lstremoteDeafult[0]);
                                    }
                                    SortedGroups.Insert(0, lstremoteDeafult[0]);


                                }
                                else
                                {
                                    GroupListDataModel gc = new GroupListDataModel();
                                    gc.group_name = ObriTo.Properties.strings.DEFAULT;
                                    gc.EditButtonVisibility = System.Windows.Visibility.Collapsed;
                                    gc.IsGroup = true;
                                    gc.HostListCount = " (" + 0 + ")";
                                    SortedGroups.Insert(0, gc);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while ordering only resets the cursor. SortedGroups keeps
                            // whatever state it had reached.
                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                        }
                    }
                    catch (Exception e)
                    {
                        // This catch covers the whole build. SortedGroups may still hold the
                        // previous refresh's list.
                        RPCSuiteLog.WriteLogFile("Exception while accessing recent access computers - [" + e.ToString() + "]");
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    }

                    //Bug#8203
                    if (!arr.bShowDefaultGroup)
                    {
                        var listDfaultgroups = SortedGroups.Where(x => x.group_name == ObriTo.Properties.strings.DEFAULT).ToList();
                        if (listDfaultgroups != null && listDfaultgroups.Count > 0 && SortedGroups.Count > 0 && SortedGroups.Contains(listDfaultgroups[0]))
                        {
                            // Unless the per-user ini setting is exactly "True", the default group
                            // is removed. The setting's key comes from the stored Username entry.
                            if (arr.ini.Read("ShowDefaultGroup", arr.ini.Read("Username", "DesktopIconClick")) != "True")
                            {
                                SortedGroups.Remove(listDfaultgroups[0]);
                            }
                            else if (SortedGroups?.Count == 1 && listDfaultgroups[0].Children?.Count == 0)
                            {
                                SortedGroups.Remove(listDfaultgroups[0]);
                                arr.ini.Write("ShowDefaultGroup", "False", arr.ini.Read("Username", "DesktopIconClick")); //if there are no hosts in the group.(BugNo=7119) 
                            }

                        }
                    }
                    // A recent group with no children is always dropped. This covers entries left
                    // over from earlier refreshes, since new ones are only built when hosts exist.
                    var listrecentlyAccessedgroups = SortedGroups.Where(x => x?.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED).FirstOrDefault();
                    if (listrecentlyAccessedgroups != null)
                    {

                        if (listrecentlyAccessedgroups != null && listrecentlyAccessedgroups?.Children?.Count == 0)
                        {
                            SortedGroups.Remove(listrecentlyAccessedgroups);

                        }

                    }
                }
            }
        }

        private sealed partial class bm
        {
            /// <summary>
            /// Fields only. The Func and Action members hold delegates that are set elsewhere.
            /// </summary>
            public RemotePCSuit arw;
            public string HostStatus;
            public string SearchPattern;
            public List<GroupNameID> lstGroupNameID;
            public Func<GroupListDataModel, bool> arx;
            public Func<GroupListDataModel, bool> ary;
            public Func<GroupListDataModel, bool> arz;
            public Func<GroupListDataModel, bool> asa;
            public Func<GroupListDataModel, bool> asb;
            public Action asc;
            public Action asd;
        }
    }
}
