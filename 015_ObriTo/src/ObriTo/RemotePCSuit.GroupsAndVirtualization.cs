/*
 * Builds the grouped host tree shown in the remote computer window, and handles the group-related
 * mouse and tree events. getGroups2 is the main path. It has the host lists rebuilt into
 * SortedGroups, tags each host with its group name, restores earlier selections, and flags the
 * connected host whose login failed. It then applies plan- and user-specific changes to the
 * default and recently accessed groups before returning the list. Grouping helpers bucket hosts by
 * group_info into a dictionary, with ungrouped hosts going under the default key. Static helpers
 * read the cached host file, parse host JSON and send the GET request that fetches data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.ComponentModel;
using ObriTo.Properties;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using ObriTo.Common;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Bitmap = System.Drawing.Bitmap;
using TextBox = System.Windows.Controls.TextBox;
using Color = System.Windows.Media.Color;
using Application = System.Windows.Application;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using System.Dynamic;
using System.Windows.Media;
using System.Windows.Automation.Peers;






namespace ObriTo
{
    public partial class RemotePCSuit : Window,INotifyPropertyChanged
    {

        #region variables & properties

        /// <summary>
        /// Backing list for the Add/Edit Group popup; UpdateAddEditGroupList sets it to null when
        /// the popup closes, so readers must handle null.
        /// </summary>
        public List<GroupListDataModel> ForAddEditGroupList = new List<GroupListDataModel>();
        /// <summary>
        /// While true, the edit-group click shows no upgrade dialog.
        /// </summary>
        public bool bPopupOpned = false;

        /// <summary>
        /// Shared across instances; GetFinalDic reads it to decide whether an empty result still
        /// gets an empty default group.
        /// </summary>
        public static string Searchtext;
        #endregion


        /// <summary>
        /// Get and Create Groups list
        /// </summary>
        /// <param name="lstGroupNameID">List of groups to be returned</param>
        /// <param name="SearchPattern">pattern text </param>
        /// <param name="HostStatus">Selected host status combo content</param>
        public List<GroupListDataModel> getGroups2(List<GroupNameID> lstGroupNameID, string SearchPattern = "", string HostStatus = "")
        {
            // Runs in a fixed order. The later steps read SortedGroups, set CurrentGroupName and
            // then match on it, so reordering them breaks selection mapping. Each stage has its
            // own try block, so a failure in one is logged or ignored and the next stage still
            // runs on whatever SortedGroups holds.
            try
            {
                // The groups (SortedGroups) are rebuilt from the host lists before they are read
                // below.
                UpdateHostListSearch(HostStatus, SearchPattern);

                // Getting the selected group info which needs to be shown
                Application.Current?.Dispatcher?.Invoke(() => {
                    // Each GroupSearchText overwrites the same group_name, so only the last entry
                    // of lstGroupNameID remains; an empty list leaves selectedGroupInfo untouched.
                    // The work runs on the UI thread through the dispatcher.
                    lstGroupNameID.ConvertAll<string>(x => x.GroupSearchText).ForEach(
                         x =>
                         {
                             // Creates the shared selected-group model on first use and reuses it
                             // afterwards.
                             GroupInfoViewModels.selectedGroupInfo = GroupInfoViewModels.selectedGroupInfo == null ? new GroupListDataModel() : GroupInfoViewModels.selectedGroupInfo;
                             GroupInfoViewModels.selectedGroupInfo.group_name = x;
                             GroupInfoViewModels.selectedGroupInfo.IsGroup = true;
                         });
                });
            }
            catch (Exception e)
            {
                // Logs and carries on, so the steps below work on whatever SortedGroups holds at
                // this point.
                RPCSuiteLog.WriteLogFile("Error in getGroups2 ,Error :" + e?.ToString());
            }

            // Despite the name, this may also turn virtualization on, for enterprise users with
            // 1000 or more hosts.
            DisableVirtualization();
            
            // Calling Method to remove all previous selections
            ToMoveComputer.Clear();

            // added check to display Recently Accessed for free user only.
            if (GetUserPlanTye() != "enterprise")
            {
                // Calling Method to map the default groupname with Recently Accessed
                MapDefaultGroupName(SortedGroups);
            }

            // CurrentGroupName must be set on every group and child before MapSelectedGroups,
            // which finds groups by comparing CurrentGroupName.
            try
            {
                // Calling Method to map the GroupInfo
                SortedGroups.ToList().ForEach(x => { x.Children.ToList().ForEach(y => { y.CurrentGroupName = x.group_name; }); x.CurrentGroupName = x.group_name; });

                // Calling Method to map the selections
                MapSelectedGroups(SortedGroups);


                // added condition to check activation status before showing error message.

                if (App.showErrorMessage)
                {
                    // The stored value has the form "host|flag". An empty flag or "0" means the
                    // host is stored as is, and "1" means it is Base64 and must be converted. A
                    // value with no '|' is used whole. For example, "pc01|0" gives "pc01".
                    string ConnectedHost = string.Empty;
                    string[] ConnectedInfo = ini.Read("connectedhost", "AWL").Split('|');
                    if (ConnectedInfo.Length > 1)
                    {
                        if (string.IsNullOrEmpty(ConnectedInfo[1]) || ConnectedInfo[1] == "0")
                        {
                            ConnectedHost = ConnectedInfo[0];
                        }
                        else if (ConnectedInfo[1] == "1")
                        {
                            ConnectedHost = Utilities.ConvertFromBase64(ConnectedInfo[0], "0");
                        }
                    }
                    else
                    {
                        ConnectedHost = ConnectedInfo[0];
                    }
                   
                    // Every host whose lower-cased MachineName equals ConnectedHost gets the
                    // invalid-credentials message, and its row is enlarged and shifted so the
                    // message fits.
                    SortedGroups.ToList().ForEach(x =>
                    {
                        x.Children.ToList().Where(y => !string.IsNullOrEmpty(y.MachineName))
                         .ToList().ForEach(z =>
                         {
                             if (!string.IsNullOrEmpty(ConnectedHost) && z.MachineName.ToLower() == ConnectedHost)
                             {
                                 z.ErrorHostKey = ObriTo.Properties.strings.String_InvalidUserPass;
                                 z.ShowErrorHostKey = Visibility.Visible;
                                 z.GridHeight = 48;
                                 z.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                             }
                         });
                    });
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Mapping Selection Error at GetGroup " + e?.Message);
            }

            // Calling Method to check and delete if the login if an groupuser , so default group will be auto deleted
            //  as it will be always empty and not mandatory for the group users
            try
            {
                    // code Added to remove default group in case of group user #629

                if (App.IsGroupUser)
                {
                    // Only runs for group users; the filter finds the group still carrying the
                    // DEFAULT name.
                    var tempGroup = SortedGroups.ToList().Where(x => x.group_name == Properties.strings.DEFAULT)?.ToList();
                    if (tempGroup != null)
                    {
                        SortedGroups.Remove(tempGroup[0]);
                    }
                }

            }
            catch (Exception)
            {
                
            }

            // Selecting group with new name entered in Add/Edit Group UI
            try
            {
                // The Add/Edit Group dialog leaves the new group's name under this key so the
                // refreshed list can select it.
                var groupName = ini.Read("New Group", "General Settings");
                if (!string.IsNullOrEmpty(groupName))
                {
                    // The key is deleted only after the selection succeeds, so the group is
                    // preselected once and not on later refreshes.
                    SortedGroups.Find(x => x.group_name == groupName).IsSelected = true;
                    ini.DeleteKey("New Group", "General Settings");
                }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ selecting newly created group");
            }

            // The returned list is also kept as the unfiltered reference for later use.
            OriginalObsColGrpHostListData = SortedGroups;

            return SortedGroups;
        }

        /// <summary>
        /// Turns on panel virtualization for the host tree, but only for enterprise plans; any
        /// other plan returns without touching the view. The property is read first so it is set
        /// only when it changes.
        /// </summary>
        private void EnableVirtualization()
        {
            try
            {
                //Turn on virtualization only if user has more than 1000 hosts
                if (GetUserPlanTye() != "enterprise")   //Enable virtualization only for enterprise users
                {
                    return;
                }

                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    // The dependency property can only be read and written on the UI thread, hence
                    // the dispatcher Invoke.
                    if (!(bool)GroupHostListView.GetValue(VirtualizingPanel.IsVirtualizingProperty))
                    {
                        // set on UI thread because these properties are dependency props
                        GroupHostListView.SetValue(VirtualizingPanel.IsVirtualizingProperty, true);
                    }
                }
                );
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Error : " + e?.Message);
            }

        }

        /// <summary>
        /// Called on each getGroups2 refresh to size virtualization to the host count;
        /// non-enterprise plans return with no change.
        /// </summary>
        private void DisableVirtualization()
        {
            try
            {
                //Turn off virtualization only if user has fewer than 1000 hosts
                if (GetUserPlanTye() != "enterprise")   //Enable virtualization only for enterprise users
                {
                    return;
                }

                // The threshold is inclusive: 1000 hosts enable virtualization, and 999 fall
                // through and disable it.
                if (CompleteHostList.Count >= 1000) //Limit = 1000 hosts
                {
                    EnableVirtualization();
                    return;
                }

                // Writes only when the flag is currently true, so a tree that is already
                // non-virtualized is left alone.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if ((bool)GroupHostListView.GetValue(VirtualizingPanel.IsVirtualizingProperty))
                    {
                        // set on UI thread because these properties are dependency props
                        GroupHostListView.SetValue(VirtualizingPanel.IsVirtualizingProperty, false);
                    }
                }
                );
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Error : " + e?.Message);
            }

        }

        #region MappingSelections

        /// <summary>
        /// Re-applies the user's previous selection to the freshly rebuilt groups. Each remembered
        /// node is matched to groups by CurrentGroupName and then to a host by MachineName.
        /// </summary>
        private void MapSelectedGroups(List<GroupListDataModel> _sortedGroups)
        {
            try
            {
                // SelectedNodes can be null or empty, for example on the first load; then there is
                // nothing to restore.
                if (SelectedNodes != null && SelectedNodes.ToList().Count > 0)
                {

                    // Iterates over a snapshot, so removing entries from SelectedNodes inside the
                    // loop does not disturb the enumeration.
                    foreach (GroupListDataModel node in SelectedNodes.ToList())
                    {

                        if (node == null)
                        {
                            SelectedNodes.Remove(node);
                            continue;
                        }

                        // The same group name can appear in more than one group, so every match is
                        // visited.
                        List<GroupListDataModel> foundGroups = _sortedGroups.Where(x => x.CurrentGroupName == node.CurrentGroupName)?.ToList();

                        // selecting the host for matching node[Group]
                        if (foundGroups != null)
                        {
                            foreach (GroupListDataModel item in foundGroups)
                            {
                                // Marks the first host in the group whose MachineName equals the
                                // node's.
                                var foundHost = item.Children.ToList()?.Where(x => x.MachineName == node.MachineName).FirstOrDefault();

                                if (foundHost != null)
                                {
                                    foundHost.IsSelected = true;
                                }
                                else
                                {
                                    // remove the node if not found - DC-6959
                                    if (node != null && node.IsGroup)
                                    {
                                        // Only group nodes are dropped when no matching host
                                        // exists; host nodes stay in SelectedNodes.
                                        SelectedNodes.Remove(node);
                                    }
                                }
                            }

                            //checking if there is only one host selected ...[Like in case of recently accessed]
                            if (SelectedNodes.Count == 1)
                            {
                                // With exactly one selection left, HostReselection is run on the
                                // matching host in each found group, so the UI returns to that
                                // host's own group.
                                foreach (GroupListDataModel item in foundGroups)
                                {
                                    // returning the UI back to selected grouped instead of recentl accsessed
                                    var entHost = item.Children.ToList().Where(x => x.MachineName == node.MachineName)?.FirstOrDefault();
                                    if (entHost != null)
                                    {
                                        HostReselection(entHost);
                                    }
                                }
                            }
                        }

                    }

                }
            }
            catch (Exception E)
            {
                RPCSuiteLog.WriteLogFile("Mapping Selection Error " + E?.Message);
            }


        }
        
        
        /// <summary>
        /// Runs only for non-enterprise plans. It renames the default group to the plan-aware label
        /// and sets its count suffix. For free users it also removes the Recently Accessed group.
        /// </summary>
        private void MapDefaultGroupName(List<GroupListDataModel> sortedGroups)
        {
            // Updating Default Group name
            try
            {
                // Updating Group name
                GroupListDataModel tempDefault = sortedGroups?.Where(x => x.group_name == Properties.strings.DEFAULT)?.FirstOrDefault();
                if (tempDefault != null)
                {
                    tempDefault.group_name = GetNameForDefaultGroup();
                    // The suffix counts the group's children: a default group with 3 hosts gets "
                    // (3)".
                    tempDefault.HostListCount = " (" + tempDefault.Children.Count.ToString() + ")";
                }

                // For free users the Recently Accessed group is removed from the list in place, if
                // it exists.
                if (IsFreeUser())
                {
                    var tempRecentGroup = sortedGroups?.Where(x => x.group_name == Properties.strings.RECENTLY_ACCESSED)?.FirstOrDefault();
                    if (tempRecentGroup != null)
                    {
                        sortedGroups.Remove(tempRecentGroup);
                    }
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception at MapDefaultGroupName for default group [" + e.ToString() + "]");
            }
        }
        /// <summary>
        /// Starts from the DEFAULT label and swaps it for a singular or plural label, but only for
        /// the listed consumer, team and free plans.
        /// </summary>
        private string GetNameForDefaultGroup()
        {
            string DEFAULT = ObriTo.Properties.strings.DEFAULT;
            try
            {
                //To add Groupname as string as "My Computer" and "My Computers" based on the Plan type and the count of the hosts.
                var usertype = GetUserPlanTye();
                if (!string.IsNullOrEmpty(usertype))
                {
                    // Plan names are compared lower-cased, because GetUserPlanTye lowers them.
                    if (usertype == "consumer/soho" || usertype == "consumer" || usertype == "soho" || usertype == "team" || usertype == "free")
                    {
                        // Counts all hosts, not only the default group. For example, 2 hosts give
                        // the plural label and 1 host the singular; with 0 hosts, or any other
                        // plan such as enterprise, DEFAULT is kept.
                        if (CompleteHostList.Count > 1)
                        {
                            //if More than 1
                            DEFAULT = ObriTo.Properties.strings.String_MyComputers;
                        }
                        else if (CompleteHostList.Count == 1)
                        {
                            //if 1
                            DEFAULT = ObriTo.Properties.strings.String_MyComputer;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception at Getname for default group [" + e.ToString() + "]");
            }
            return DEFAULT;
        }

        /// <summary>
        /// Reads the current user name from the DesktopIconClick section and then looks up
        /// plan_desc in the section named after that user.
        /// </summary>
        public string GetUserPlanTye()
        {
            var username = ini.Read("Username", "DesktopIconClick");
            // A missing value gives an empty string, never null, so callers can compare directly
            // with "enterprise".
            return ini.Read("plan_desc", username)?.ToLower() ?? string.Empty;
        }
        #endregion

        #region Grouping Methods
        /// <summary>
        /// Returns copies of the most recently accessed hosts, with their group set to Recently
        /// Accessed, so the originals keep their own group.
        /// </summary>
        List<GroupListDataModel> GetRecentHostList()
        {
            List<GroupListDataModel> RecentList = new List<GroupListDataModel>();
            List<GroupListDataModel> tempList = new List<GroupListDataModel>();

            try
            {
                //sorting user data as per their recently accessed time
                tempList = null;
                // Hosts never accessed (DateTime.MinValue) are excluded. The rest are ordered
                // newest first and cut to GetGroupDisplayCount. For example, with a limit of 5 and
                // 7 accessed hosts, the 5 newest are kept.
                tempList = CompleteHostList?.Where(x => x != null && x.HostRecentAccessTime != DateTime.MinValue).OrderByDescending(x => x.HostRecentAccessTime)?.Take(GetGroupDisplayCount())?.ToList();

                if (tempList != null && tempList.Count > 0)
                {
                    foreach (var host in tempList)
                    {
                        try
                        {
                            // For group users the account device (group_info "-1") is skipped
                            // after the limit was applied, so the result can be shorter than the
                            // display count.
                            if (App.IsGroupUser && host.group_info == "-1") { continue; }// code added to omit entry of account device in recently accessed category

                            // A failed copy is logged and skipped, so one bad host does not stop
                            // the rest from being added.
                            var tempHost = host.Ent_DeepCopy(ObriTo.Properties.strings.RECENTLY_ACCESSED);

                            if (tempHost != null)
                            {
                                RecentList.Add(tempHost);
                            }
                        }
                        catch (Exception e)
                        {
                            RPCSuiteLog.WriteLogFile("Error in Deep copy , Error : " + e.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Error in Creating deepcopy of recently accessed list,Error : " + e.ToString());
            }
            return RecentList;
        }

        /// <summary>
        /// Groups only the hosts in OnlineList. A non-empty SearchPattern first keeps hosts whose
        /// lower-cased MachineName contains it, so the match is case-insensitive only if the
        /// pattern is already lower case.
        /// </summary>
        Dictionary<string, List<GroupListDataModel>> GetOnlineGroupsInfo(string SearchPattern)
        {
            Dictionary<string, List<GroupListDataModel>> Dic = new Dictionary<string, List<GroupListDataModel>>();

            try
            {
                // With no search text the whole list is grouped; any exception returns the
                // dictionary as it stood.
                if (string.IsNullOrEmpty(SearchPattern))
                {
                    Dic = GetFinalDic(OnlineList);
                }
                else
                {
                    List<GroupListDataModel> Temp = new List<GroupListDataModel>();
                    // Same filtering rule as the other status helpers.
                    Temp = OnlineList?.Where(a => a.MachineName.ToLower().Contains(SearchPattern))?.ToList();
                    Dic = GetFinalDic(Temp);
                }
            }
            catch (Exception)
            {
            }
            return Dic;
        }

        /// <summary>
        /// Same as the online helper, but over InsessionList.
        /// </summary>
        Dictionary<string, List<GroupListDataModel>> GetInsessionGroupsInfo(string SearchPattern)
        {
            Dictionary<string, List<GroupListDataModel>> Dic = new Dictionary<string, List<GroupListDataModel>>();

            try
            {
                if (string.IsNullOrEmpty(SearchPattern))
                {
                    Dic = GetFinalDic(InsessionList);
                }
                else
                {
                    List<GroupListDataModel> Temp = new List<GroupListDataModel>();
                    Temp = InsessionList?.Where(a => a.MachineName.ToLower().Contains(SearchPattern))?.ToList();
                    Dic = GetFinalDic(Temp);
                }
            }
            catch (Exception)
            {
            }
            return Dic;
        }
        /// <summary>
        /// Same as the online helper, but over OfflineList.
        /// </summary>
        Dictionary<string, List<GroupListDataModel>> GetOfflineGroupsInfo(string SearchPattern)
        {
            Dictionary<string, List<GroupListDataModel>> Dic = new Dictionary<string, List<GroupListDataModel>>();

            try
            {
                if (string.IsNullOrEmpty(SearchPattern))
                {
                    Dic = GetFinalDic(OfflineList);
                }
                else
                {
                    List<GroupListDataModel> Temp = new List<GroupListDataModel>();
                    Temp = OfflineList?.Where(a => a.MachineName.ToLower().Contains(SearchPattern))?.ToList();
                    Dic = GetFinalDic(Temp);
                }
            }
            catch (Exception)
            {
            }
            return Dic;
        }

        /// <summary>
        /// Buckets hosts by group_info into a dictionary keyed by group name. Hosts with group_info
        /// "-1" or empty go under the DEFAULT key. For example, hosts tagged "A", "A", "-1" and ""
        /// give {"A": 2 hosts, DEFAULT: 2 hosts}. It also updates bShowDefaultGroup on the UI
        /// thread.
        /// </summary>
        Dictionary<string, List<GroupListDataModel>> GetFinalDic(List<GroupListDataModel> ComputersList)
        {
            Dictionary<string, List<GroupListDataModel>> Dic = new Dictionary<string, List<GroupListDataModel>>();

            try
            {
                // tempList holds hosts that belong to a named group.
                List<GroupListDataModel> tempList = ComputersList?.Where(x => x.group_info != "-1" && x.group_info != string.Empty)?.ToList();
                List<GroupListDataModel> DefaultList = new List<GroupListDataModel>();
                // DefaultList holds ungrouped hosts, the ones that go under the DEFAULT key.
                DefaultList = ComputersList?.Where(x => x.group_info == "-1" || x.group_info == string.Empty)?.ToList();

                // A group's first host creates its list; later hosts are appended, so order inside
                // a group follows the input order.
                foreach(var Computer in tempList)
                {
                    if(!string.IsNullOrEmpty(Computer.group_info))
                    {
                        if(Dic.ContainsKey(Computer.group_info))
                        {
                            Dic[Computer.group_info].Add(Computer);
                        }
                        else
                        {
                            List<GroupListDataModel> machinelist = new List<GroupListDataModel>();
                            machinelist.Add(Computer);
                            Dic.Add(Computer.group_info, machinelist);
                        }
                    }
                }
                // When there are no ungrouped hosts, an empty DEFAULT entry is added only if the
                // search text is empty and the "List" setting is "0".
                if (DefaultList.Count > 0)
                {
                    foreach (var Computer in DefaultList)
                    {
                        if (!string.IsNullOrEmpty(Properties.strings.DEFAULT))
                        {
                            if (Dic.ContainsKey(Properties.strings.DEFAULT))
                            {
                                Dic[Properties.strings.DEFAULT].Add(Computer);
                            }
                            else
                            {
                                List<GroupListDataModel> machinelist = new List<GroupListDataModel>();
                                machinelist.Add(Computer);
                                Dic.Add(Properties.strings.DEFAULT, machinelist);
                            }
                        }
                    }
                }
                else
                {
                    //-----Added for Empty list issue----//
                    if (string.IsNullOrEmpty(Searchtext.ToLower()) && ini.Read("List", "General Settings") == "0")
                    {
                        // The empty list keeps a DEFAULT group visible even though it has no
                        // hosts.
                        List<GroupListDataModel> machinelist = new List<GroupListDataModel>();
                        Dic.Add(Properties.strings.DEFAULT, machinelist);
                    }
                
                }
                #region Removing Second arrow on Empty group
                try
                {
                    // The Invoke runs synchronously on the UI thread, because it reads the text
                    // boxes below.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            // The default group is hidden only when nothing matched at all, the
                            // selected list is Always-ON Remote Access, the search box is empty
                            // and this is a fresh login. Every other case shows it.
                            if (tempList.Count == 0 && DefaultList.Count == 0)
                            {
                                if (SelectedListName.Text == "Always - ON Remote Access" || SelectedListName.Text == ObriTo.Properties.strings.String_AlwaysOnRemote)
                                {
                                    if (string.IsNullOrEmpty(treeSearchBox.Text) && treeSearchBox.Text.Length == 0 && App.isFreshLogin)
                                    {
                                        bShowDefaultGroup = false;
                                        return;
                                    }
                                }
                            }
                            bShowDefaultGroup = true;
                        }));
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while changing empty list arrow display" + ex.ToString());
                }
                #endregion
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception in  Get final Dictionary" + e.ToString());
            }
            
            return Dic;
        }

        /// <summary>
        /// Groups every known host from CompleteHostList, applying the same search filter and
        /// DEFAULT bucketing as the per-status helpers.
        /// </summary>
        Dictionary<string,List<GroupListDataModel>> GetAllGroupsInfo(string SearchPattern)
        {
            Dictionary<string, List<GroupListDataModel>> Dic = new Dictionary<string, List<GroupListDataModel>> ();

            try
            {
                if (string.IsNullOrEmpty(SearchPattern))
                {
                    Dic = GetFinalDic(CompleteHostList);                  
                }
                else
                {
                    List<GroupListDataModel> Temp = new List<GroupListDataModel>();
                    Temp = CompleteHostList.Where(a => a.MachineName.ToLower().Contains(SearchPattern))?.ToList();
                    Dic = GetFinalDic(Temp);
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetAllGroupsInfo [" + e.ToString() + "]");
            }

            return Dic;
        }
        #endregion

        /// <summary>
        /// Parses a host JSON payload with JavaScriptSerializer and returns its host_details list.
        /// </summary>
        public static IList<GroupListDataModel>LoadJsonFile(string json)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();

            JsonObject jsonObjectData;
            try
            {
                // The catch only rethrows, so parse errors reach the caller unchanged.
                jsonObjectData = js.Deserialize<JsonObject>(json);
            }
            catch (Exception)
            {
                throw;
            }

            return jsonObjectData.host_details;
        }

        /// <summary>
        /// Sends a GET request with postData appended as the query string. The response body goes
        /// into result, and the response object is returned to the caller.
        /// </summary>
        public static HttpWebResponse HTTPHelper(string url, string method, string postData, ref string result)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            try
            {
                // SecurityProtocol is a process-wide setting, so this affects every later request
                // in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // postData must already be URL-encoded, because it is appended directly after "?".
                HttpWebRequest req_get = (HttpWebRequest)WebRequest.Create(url + "?" + postData);
                // The timeout is 12000 ms, that is 12 seconds.
                req_get.Timeout = 12000;
                req_get.Method = "GET";
                req_get.UserAgent = "RemotePC Windows:" + App.Version;
                req_get.ContentType = "application/x-www-form-urlencoded";
                
                HttpWebResponse resp = (HttpWebResponse)req_get.GetResponse();
                {
                    // HttpWebRequest.GetResponse throws a WebException for error status codes. So
                    // this branch only sees non-error responses, and any status other than 200
                    // gives "NO INTERNET".
                    if ((resp != null) && (resp.StatusCode == HttpStatusCode.OK))
                    {
                        StreamReader sr = new StreamReader(resp.GetResponseStream());
                        result = sr.ReadToEnd();
                        sr.Close();
                    }
                    else
                    {
                        result = "NO INTERNET";
                    }
                    // The response is returned open, so callers can use its status and headers.
                    // The body is only in result.
                    return resp;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the cached host data for the current user: the full file by default, or the
        /// incremental ".rpc_inc" file when bIncremental is true. If the file is missing, the
        /// result is an empty string.
        /// </summary>
        public static string ReadFile(bool bIncremental=false)
        {
            string output = string.Empty;
            var iniFile = new IniFile("RPCSettings.ini");
            string username = iniFile.Read("Username", "DesktopIconClick");
            // The file name is the Base64 of the UTF-8 user name; for example, "ab" gives "YWI=".
            string user_hash = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));

            if (!bIncremental)
            {
                if(File.Exists(@App.dataPath + user_hash + ".rpc"))
                {
                    // Reads take the shared lock in the common utility class, so they are
                    // serialized against other code holding it while the file is rewritten.
                    lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                    {
                        output = System.IO.File.ReadAllText(@App.dataPath + user_hash + ".rpc");
                    }
                    // These marker texts are only logged; they are still returned, so callers must
                    // check for them themselves.
                    if (string.IsNullOrEmpty(output)||(output.Trim() == "No Hosts") || (output.Trim() == "removed host"))
	                {
                        RPCSuiteLog.WriteLogFile("No host available");
	                }
                }
            }
            else
            {
                // The incremental branch works the same as the full one, with only the file
                // extension changed.
                if (File.Exists(@App.dataPath + user_hash + ".rpc_inc"))
                {
                    lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                    {
                        output = System.IO.File.ReadAllText(@App.dataPath + user_hash + ".rpc_inc");
                    }
                    if (string.IsNullOrEmpty(output)||(output.Trim() == "No Hosts") || (output.Trim() == "removed host"))
                    {
                        RPCSuiteLog.WriteLogFile("No host available");
                    }
                }                
            }
            return output;
        }
        #region UI Events & Methods

        /// <summary>
        /// The handler is attached but does nothing.
        /// </summary>
        private void HostListView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Shows a hand cursor and the hover image for the add icon. The cursor is left alone while
        /// the window shows the wait cursor.
        /// </summary>
        private void AddGroupIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                // Mouse.OverrideCursor applies to the whole application until it is reset, which
                // the matching MouseLeave does.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
            if (sender is Image)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(@"/Resources/Addcomputer-hover.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Restores the arrow cursor and the normal add icon; the wait cursor is kept while the
        /// window is busy.
        /// </summary>
        private void AddGroupIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            if (sender is Image)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(@"/Resources/Addcomputer.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Hover and leave handlers for the edit icon only swap its image; they do not change the
        /// cursor.
        /// </summary>
        private void EditGroupIcon_MouseEnter(object sender, MouseEventArgs e)
        {

            if (sender is Image)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(@"/Resources/editicon-hover.png", UriKind.Relative));
            }
        }

        private void EditGroupIcon_MouseLeave(object sender, MouseEventArgs e)
        {

            if (sender is Image)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(@"/Resources/editicon.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Opens the Add/Edit Group dialog for the clicked group. If the account is suspended or
        /// has no trial days left, it shows the upgrade box instead.
        /// </summary>
        private void EditGroupIconButton_Click(object sender, RoutedEventArgs e)
        {
            #region Checking for Status
            // AccountStatus "S" always leads to the upgrade box.
            var tempaccountstatus = string.Empty;
            tempaccountstatus = ini.Read("AccountStatus", "General Settings");

            var trialdays =string.Empty ;
            trialdays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

            // Otherwise, trial days of "0" lead to the upgrade box.
            if (tempaccountstatus != "S" || string.IsNullOrEmpty(tempaccountstatus))
            {
                if (trialdays != "0")
                {
                    #region EditGroupCall

                    var EditGroupName = string.Empty;
                    GroupListDataModel SelectedGroupInfo = null;
                    // If the clicked element's DataContext is not GroupListDataModel, the dialog opens
                    // with a null group and an empty name.
                    SelectedGroupInfo = ((e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel);

                    // A null group produces an empty EditGroupName, which is passed on to the
                    // dialog.
                    if(SelectedGroupInfo != null )
                    {
                         EditGroupName = SelectedGroupInfo.group_name;
                    }

                    // The dialog is modal. The owner is dimmed to 0.3 opacity while it is open and
                    // restored to 1.0 once ShowDialog returns.
                    AddEditGroup newGroup = new AddEditGroup(this, this, SelectedGroupInfo, EditGroupName);
                    if (this == null)
                    {
                        newGroup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    // If RPC title is minimized - set it as owner to show on VSC
                    else if (WindowState == System.Windows.WindowState.Minimized)
                    {
                        // When this window is minimized, the dialog is centred on the screen
                        // instead of on its owner.
                        newGroup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        newGroup.Owner = this;
                        this.Opacity = 0.3;
                    }
                    else
                    {
                        newGroup.Owner = this;
                        newGroup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;
                    }
                    newGroup.ShowDialog();
                    this.Opacity = 1.0;
                    return;
                    #endregion
                }
                else
                {
                    // The bPopupOpned guard keeps a second upgrade box from opening.
                    if (bPopupOpned == false)
                    {
                        UpgradeBox upgradebox = new UpgradeBox(this) { Owner = this, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                        this.Opacity = 0.3;
                        upgradebox.ShowDialog();
                        upgradebox.Opacity = 1.0;
                        this.Opacity = 1.0;
                    }
                }
            }
            else
            {
                if (bPopupOpned == false)
                {
                    UpgradeBox upgradebox = new UpgradeBox(this) { Owner = this, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                    this.Opacity = 0.3;
                    upgradebox.ShowDialog();
                    upgradebox.Opacity = 1.0;
                    this.Opacity = 1.0;
                }
            }

            #endregion

            e.Handled = true;
        }

        /// <summary>
        /// Called when the popup closes; anything reading ForAddEditGroupList afterwards gets null.
        /// </summary>
        private void UpdateAddEditGroupList()
        {
            // Setting ForAddEditGroup Variable to null, while PopUP closes
            ForAddEditGroupList = null;
        }

        /// <summary>
        /// HandleRequestToBringIntoView works as a one-shot flag: when set, it blocks a single
        /// scroll-into-view request and is then cleared, so later requests scroll normally.
        /// </summary>
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                // Marking the event handled stops the tree from scrolling to the item that raised
                // it.
                if (HandleRequestToBringIntoView)
                {
                    e.Handled = true;
                }
                HandleRequestToBringIntoView = false;
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// When a group node is expanded by the user, and not by the expand/collapse-all button,
        /// the group is expanded by name. If every group is then expanded, the toggle icon switches
        /// to collapse.
        /// </summary>
        private void GroupHostListView_Expanded(object sender, RoutedEventArgs e)
        {
            if (!App.IfExpandCollapseClick)
            {
                try
                {
                    string name = string.Empty;
                    if (e != null)
                    {
                        var item = e.OriginalSource as TreeViewItem;
                        if (item != null)
                        {
                            // If the header is not a GroupListDataModel, the cast throws and the
                            // empty catch ends this part; unnamed groups return early.
                            name = ((GroupListDataModel)item.Header)?.group_name;
                            if (string.IsNullOrEmpty(name))
                            {
                                return;
                            }
                            // ExpandGroupName is set both before and after ExpandGroups, so it
                            // still holds this name even if ExpandGroups changes it.
                            ExpandGroupName = name;
                            ExpandGroups(name);
                            ExpandGroupName = name;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // This check runs even after an expand/collapse-all click, so the toggle icon stays in
            // step in both cases.
            if (Ent_ObsColGrpHostListData != null && Ent_ObsColGrpHostListData.Count > 0)
            {

                // The icon changes only when all groups are expanded; a partly expanded tree keeps
                // its current icon.
                if (Ent_ObsColGrpHostListData.TrueForAll(x => x.IsExpanded))
                {
                    UpdateGroupExpandCollaspeIcons();
                }
            }
        }

        /// <summary>
        /// Records that groups are expanded and turns the toggle into a collapse button, with the
        /// collapse icon and tooltip.
        /// </summary>
        private void UpdateGroupExpandCollaspeIcons()
        {
            try
            {

                // The App-wide flag lets other handlers tell what the next toggle click should do.
                App.IfGroupIsExpanded = true;
                ExpandCollapseIcon.Source = new BitmapImage(new Uri(@"/Resources/collapse-icon.png", UriKind.Relative));
                ExpandCollapseIcon.ToolTip = Properties.strings.String_CollapseGroups;
            }

            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + " ,Error : " + e?.Message);
            }
        }

        #endregion
    }
}
