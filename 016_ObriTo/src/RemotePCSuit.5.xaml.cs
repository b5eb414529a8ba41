using CommonUtilities;
using GalaSoft.MvvmLight.Messaging;
using KeyManager;
using LogUploader;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Common;
using RemotePCSuite.ViewModel;
using ScreenShotDemo;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WebSocketClient;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public void logoutFromTray(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exceptions from re-enabling SSO login are swallowed so the rest of the sign-out
                // still runs.
                EnableSSOLoginButton();
            }
            catch (Exception ex)
            {

            }
            UpgradeGrid.Visibility = Visibility.Collapsed;
            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
            FreeTrialGrid.Visibility = Visibility.Collapsed;
            ini.Write("AccountStatus", string.Empty, "General Settings");
            ComputerRemovedMessage.Visibility = Visibility.Collapsed;
            // Cached host description files are deleted so the next account does not see the
            // previous account's host descriptions.
            if (File.Exists(App.dataPath + "HostDescriptions.xml"))
            {
                File.Delete(App.dataPath + "HostDescriptions.xml");
            }
            if (File.Exists(App.dataPath + "HostDescRM.xml"))
            {
                File.Delete(App.dataPath + "HostDescRM.xml");
            }
            LoginErrorText.Text = string.Empty;
            App.HasPasswordChanged = false;
            // ServiceType "2", or "3" with ServiceStarted "1", is saved as a running type-2
            // service. Any other combination resets both values to "0".
            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ((ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
            {
                ini.Write("ServiceStarted", "1", "General Settings");
                ini.Write("ServiceType", "2", "General Settings");
            }
            else
            {
                ini.Write("ServiceStarted", "0", "General Settings");
                ini.Write("ServiceType", "0", "General Settings");
                RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 5");
            }

            OnlineHoststryingConnection.Clear();

            updatingConnectionStatus = false;
            ini.Write("Login", "false", "DesktopIconClick");
            ViewerLoggedIn = false;
            App.IsSubUser = false;
            App.IsUser = false;
            App.IsSubAdmin = false;
            App.IsSuperAdmin = false;
            if (bSSOLogin)
            {
                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Visible;
            }
            else
            {
                LoginGrid.Visibility = Visibility.Visible;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
            }
            ini.Write("RememberKey", "0", "Advanced Settings");
            ini.Write("SaveWinCred", "0", "Advanced Settings");
            OneTimeRPCGrid.Visibility = Visibility.Collapsed;
            ConnectOneTimeRPCGrid.Visibility = Visibility.Collapsed;
            ConfigureNowGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            PasswordChangedGrid.Visibility = Visibility.Collapsed;
            LoggedInLabel.Visibility = Visibility.Collapsed;
            LoginLabel.Visibility = Visibility.Visible;
            LoginButton.IsEnabled = true;
            username.Visibility = Visibility.Visible;
            // With SSO only the SSO username is cleared; with normal login both username and
            // password are cleared.
            if (!bSSOLogin)
            {
                username.Text = "";
                password.Password = "";
            }
            else
            {
                ssousername.Text = string.Empty;
            }
            Intellisense = false;
            UsernameIntellisense.Visibility = Visibility.Collapsed;
            ClearHostsInTree();
            this.Focus();
            HideUpgradeMenu();
            // With RememberMe set, the saved username is restored and focus goes to the password
            // box, or to the username box if none was saved.
            if (ini.Read("RememberMe", "General Settings") == "1")
            {
                if (!bSSOLogin)
                {
                    username.Text = ini.Read("Username", "DesktopIconClick");
                    if (!string.IsNullOrEmpty(username.Text.ToString()))
                    {
                        password.Focus();
                    }
                    else
                    {
                        username.Focus();
                    }
                }
                else
                    ssousername.Focus();

            }
            else
            {
                if (!bSSOLogin)
                {
                    username.Focus();
                }
                else
                    ssousername.Focus();
            }
            UsernameIntellisense.Visibility = Visibility.Collapsed;

            // Background workers are aborted on sign-out. Thread.Abort raises ThreadAbortException
            // in each running thread, so those threads need to tolerate an abort at any point.
            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
            {
                RemoveHostReceiveEventthread.Abort();
            }
            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
            {
                ChangePersonalKeyEventThread.Abort();
            }
            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
            {
                EndSessionReceiveEventthread.Abort();
            }
            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
            {
                SuiteWebsocketForRefreshThread.Abort();
            }
            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
            {
                AccessTokenCheckThread.Abort();
            }
            if (SuitePingThread != null && SuitePingThread.IsAlive)
            {
                SuitePingThread.Abort();
            }
            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
            {
                RenameReceiveEventthread.Abort();
            }
            if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
            {
                SendMessageToHostEventthread.Abort();
            }

            // The host-list socket is closed only if still connected, then always dropped so the
            // next login creates a new one.
            if (webSockForHostList != null)
            {
                if (webSockForHostList.isConnected)
                {
                    webSockForHostList.CloseConnection();
                }
                webSockForHostList = null;
            }

            LogoutMenu.Visibility = Visibility.Collapsed;
            GeneralRefreshForXaml();
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }



        /// <summary>
        /// The rename queue is cleared before refreshing. The wait cursor shows only while
        /// DoRefresh runs on this thread.
        /// </summary>
        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            TobeRenamedList.Clear();
            this.Cursor = System.Windows.Input.Cursors.Wait;
            DoRefresh();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Turns "yyyy-MM-dd HH:mm:ss" into a fixed 14-digit key, for example "2021-03-05 14:07:09"
        /// becomes "20210305140709". Empty or unparsable input gives "00000000000000", so those
        /// entries sort before all real times. A null argument throws at Trim.
        /// </summary>
        private string GetFormattedDateTime(string dateTimeString)
        {
            string formattedViewerSessionCloseTime = string.Empty;
            if (!string.IsNullOrEmpty(dateTimeString.Trim()))
            {
                try
                {
                    DateTime viewerSessionCloseTime = DateTime.ParseExact(dateTimeString.Trim(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    formattedViewerSessionCloseTime = string.Format("{0:yyyyMMddHHmmss}", viewerSessionCloseTime);
                }
                catch (Exception ex)
                {
                    formattedViewerSessionCloseTime = "00000000000000";
                }

            }
            else
            {
                formattedViewerSessionCloseTime = "00000000000000";
            }
            return formattedViewerSessionCloseTime;
        }

        /// <summary>
        /// Parses with the current culture; an empty or unparsable value returns DateTime.MinValue
        /// instead of throwing. A null argument throws at Trim.
        /// </summary>
        private DateTime GetDateFormateForHRATime(string strRecentAccessTime)
        {
            DateTime dtval = new DateTime();
            if (!string.IsNullOrEmpty(strRecentAccessTime.Trim()))
            {
                try
                {
                    dtval = DateTime.Parse(strRecentAccessTime.Trim());
                }
                catch (Exception ex)
                {

                }
            }
            return dtval;
        }

        private void CheckForExpandTreeViewItem(string _type = "")
        {
            try
            {
                switch (_type)
                {
                    case "Always-ON Remote Access":
                        ExpandAllComputerListGroup();
                        break;
                    case "Online Computers":
                        ExpandOnlineComputerListGroup();
                        break;
                    case "Offline Computers":
                        ExpandOffLineComputerListGroup();
                        break;
                    case "In Session Computers":
                        ExpandInSessionComputerListGroup();
                        break;
                    default:
                        // The default case picks a starting group only when no group has been
                        // expanded yet or on the first load, and only when there is host data to
                        // expand.
                        if (LastExpandGroupName == null || isExpandFirstTime)
                        {
                            if (Ent_ObsColGrpHostListData != null && Ent_ObsColGrpHostListData.Count > 0)
                            {
                                ExpandRecentlyAccessdGroup();
                                // An empty string, not null, marks that the initial expansion has
                                // run, so later default calls skip this block unless
                                // isExpandFirstTime is set again.
                                LastExpandGroupName = string.Empty;
                            }
                        }
                        break;
                }
                // Distinct relies on the element type's equality, so it only drops entries that
                // compare equal; the result is a new list, and assigning it to ItemsSource rebinds
                // the view to that copy.
                Ent_ObsColGrpHostListData = Ent_ObsColGrpHostListData.Distinct().ToList();
                GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CheckForExpandTreeViewItem [" + ex.ToString());
            }
        }

        private void GroupHostListView_Collapsed(object sender, RoutedEventArgs e)
        {
            // Every host row is reset to the collapsed layout (no rename grid, height 32, default
            // name margin, no key error) before the expand-list bookkeeping, so rows look the same
            // whatever branch runs next.
            CompleteHostList.ToList().ForEach(x =>
            {
                x.ErrorHostKey = string.Empty;
                x.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
            });
            Ent_ObsColGrpHostListData.ToList().ForEach(x =>
            {
                x.Children.ToList().ForEach(y =>
                {
                    y.RenameGrid = Visibility.Collapsed;
                    y.GridHeight = 32;
                    y.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                    y.ErrorHostKey = string.Empty;
                });

            });

            if (!App.IfExpandCollapseClick)
            {
                try
                {
                    if (e != null)
                    {
                        // Only a collapse whose original source is a TreeViewItem is recorded; the
                        // header is cast to GroupListDataModel, so another header type throws and
                        // is swallowed by the catch below.
                        string colapseGroupName = string.Empty;
                        TreeViewItem tabItem = e.OriginalSource as TreeViewItem;
                        if (tabItem != null)
                        {
                            // The header cast is not null-checked before use; a null header gives
                            // a null group name, which RemoveFromExpandList then looks up and
                            // finds nothing to remove.
                            colapseGroupName = ((GroupListDataModel)tabItem.Header)?.group_name;
                            switch (SelectedListName.Text)
                            {
                                case "Always-ON Remote Access":
                                    RemoveFromExpandList(AllComputerExpandGroupList, colapseGroupName);
                                    break;
                                case "Online Computers":
                                    RemoveFromExpandList(OnLineExpandGroupList, colapseGroupName);
                                    break;
                                case "Offline Computers":
                                    RemoveFromExpandList(OffLineExpandGroupList, colapseGroupName);
                                    break;
                                case "In Session Computers":
                                    RemoveFromExpandList(InSessionExpandGroupList, colapseGroupName);
                                    break;
                            }
                            App.IfExpandCollapseClick = false;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
            else if (App.IfExpandCollapseClick)
            {

                App.IfExpandCollapseClick = false;
                App.IfGroupIsExpanded = false;
                ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                ExpandCollapseIcon.ToolTip = "Expand all groups";
                try
                {
                    if (e != null)
                    {
                        string colapseGroupName = string.Empty;
                        TreeViewItem tabItem = e.OriginalSource as TreeViewItem;
                        if (tabItem != null)
                        {
                            colapseGroupName = ((GroupListDataModel)tabItem.Header)?.group_name;
                            RemoveFromGroup(colapseGroupName);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        private void ExpandGroups(string _groupName)
        {
            try
            {
                switch (SelectedListName.Text)
                {
                    case "Always-ON Remote Access":
                        AddToExpandList(AllComputerExpandGroupList, _groupName);
                        ExpandAllComputerListGroup();
                        break;
                    case "Online Computers":
                        AddToExpandList(OnLineExpandGroupList, _groupName);
                        ExpandOnlineComputerListGroup();
                        break;
                    case "Offline Computers":
                        AddToExpandList(OffLineExpandGroupList, _groupName);
                        ExpandOffLineComputerListGroup();
                        break;
                    case "In Session Computers":
                        AddToExpandList(InSessionExpandGroupList, _groupName);
                        ExpandInSessionComputerListGroup();
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Removes the group from the current list's saved expansions, then reapplies the remaining
        /// ones. Groups already open are not closed here; the call only sets IsExpanded to true.
        /// </summary>
        private void CollaspeGroups(string _groupName)
        {
            try
            {
                switch (SelectedListName.Text)
                {
                    case "Always-ON Remote Access":
                        RemoveFromExpandList(AllComputerExpandGroupList, _groupName);
                        ExpandAllComputerListGroup();
                        break;
                    case "Online Computers":
                        RemoveFromExpandList(OnLineExpandGroupList, _groupName);
                        ExpandOnlineComputerListGroup();
                        break;
                    case "Offline Computers":
                        RemoveFromExpandList(OffLineExpandGroupList, _groupName);
                        ExpandOffLineComputerListGroup();
                        break;
                    case "In Session Computers":
                        RemoveFromExpandList(InSessionExpandGroupList, _groupName);
                        ExpandInSessionComputerListGroup();
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds the name only once, so repeated expand events leave one entry per group.
        /// </summary>
        private void AddToExpandList<T>(T list, string name) where T : List<string>
        {
            if (!list.Contains(name))
            {
                list.Add(name);
            }
        }

        /// <summary>
        /// Renames a saved entry in place so an expanded group stays expanded after a rename. A
        /// null or empty new name, or an old name not in the list, leaves the list unchanged.
        /// </summary>
        private void UpdateExpandList<T>(T list, string oldGroupName, string newGroupName) where T : List<string>
        {
            if (list == null || list.Count == 0)
            {
                return;
            }

            var result = list.FirstOrDefault(x => x == oldGroupName);

            if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(newGroupName))
            {
                list.Remove(result);
                list.Add(newGroupName);
            }
        }

        /// <summary>
        /// Contains is checked first, so removing a name that is not in the list does nothing.
        /// </summary>
        private void RemoveFromExpandList<T>(T list, string name) where T : List<string>
        {
            if (list.Contains(name))
            {
                list.Remove(name);
            }
        }

        private void RemoveFromGroup(string collapsedGroup)
        {
            switch (SelectedListName.Text)
            {
                case "Always-ON Remote Access":
                    RemoveFromExpandList(AllComputerExpandGroupList, collapsedGroup);
                    break;
                case "Online Computers":
                    RemoveFromExpandList(OnLineExpandGroupList, collapsedGroup);
                    break;
                case "Offline Computers":
                    RemoveFromExpandList(OffLineExpandGroupList, collapsedGroup);
                    break;
                case "In Session Computers":
                    RemoveFromExpandList(InSessionExpandGroupList, collapsedGroup);
                    break;
            }
        }

        private void ExpandAllComputerListGroup()
        {

            try
            {
                // ToList takes a copy, so the expand list can change during the loop without
                // breaking enumeration. Names with no matching group are skipped and stay in the
                // list.
                foreach (string item in AllComputerExpandGroupList.ToList())
                {
                    var result = Ent_ObsColGrpHostListData.ToList().Where(x => x.group_name == item && x.IsGroup == true).FirstOrDefault();
                    if (result != null)
                    {
                        result.IsExpanded = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void ExpandInSessionComputerListGroup()
        {
            try
            {
                foreach (string item in InSessionExpandGroupList.ToList())
                {
                    var result = Ent_ObsColGrpHostListData.ToList().Where(x => x.group_name == item && x.IsGroup == true).FirstOrDefault();
                    if (result != null)
                    {
                        result.IsExpanded = true;
                    }
                }
            }

            catch (Exception ex)
            {

            }
        }

        private void ExpandOnlineComputerListGroup()
        {
            try
            {
                foreach (string item in OnLineExpandGroupList.ToList())
                {
                    var result = Ent_ObsColGrpHostListData.ToList().Where(x => x.group_name == item && x.IsGroup == true).FirstOrDefault();
                    if (result != null)
                    {
                        result.IsExpanded = true;
                    }
                }
            }

            catch (Exception ex)
            {

            }
        }

        private void ExpandOffLineComputerListGroup()
        {
            try
            {
                foreach (string item in OffLineExpandGroupList.ToList())
                {
                    var result = Ent_ObsColGrpHostListData.ToList().Where(x => x.group_name == item && x.IsGroup == true).FirstOrDefault();
                    if (result != null)
                    {
                        result.IsExpanded = true;
                    }
                }
            }

            catch (Exception ex)
            {

            }
        }

        private void ExpandRecentlyAccessdGroup()
        {
            try
            {
                // In the Always-ON list the saved expansions are wiped and every group collapsed
                // first, so exactly one starting group ends up open.
                if (SelectedListName.Text == "Always-ON Remote Access")
                {
                    AllComputerExpandGroupList.Clear();
                    Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {
                        if (x.IsGroup)
                        {
                            x.IsExpanded = false;
                        }

                    });
                }
                // Fallback order: "Recently Accessed" group, then "Default" when it has at least
                // one child, then the first group of any name. isExpandFirstTime is cleared only
                // when a group name is newly added to the list, or when an exception occurs.
                var result = Ent_ObsColGrpHostListData.Where(x => x.group_name == "Recently Accessed" && x.IsGroup == true).FirstOrDefault();
                if (result != null)
                {
                    result.IsExpanded = true;
                    // The chosen group is always recorded in AllComputerExpandGroupList, even when
                    // another list is selected.
                    if (!AllComputerExpandGroupList.Contains(result.group_name))
                    {
                        AllComputerExpandGroupList.Add(result.group_name);
                        isExpandFirstTime = false;
                    }

                }
                else if (result == null)
                {
                    var result2 = Ent_ObsColGrpHostListData?.FirstOrDefault(x => x.group_name == "Default" && x.IsGroup == true);
                    if (result2 != null && (result2?.Children?.Count) > 0)
                    {
                        result2.IsExpanded = true;
                        if (!AllComputerExpandGroupList.Contains(result2.group_name))
                        {
                            AllComputerExpandGroupList.Add(result2.group_name);
                            isExpandFirstTime = false;
                        }
                    }
                    else
                    {
                        var result3 = Ent_ObsColGrpHostListData?.Where(x => x.IsGroup == true).FirstOrDefault();
                        if (result3 != null)
                        {
                            result3.IsExpanded = true;
                            if (!AllComputerExpandGroupList.Contains(result3.group_name))
                            {
                                AllComputerExpandGroupList.Add(result3.group_name);
                                isExpandFirstTime = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isExpandFirstTime = false;
            }
            try
            {
                // ItemsSource is set through the application dispatcher so the assignment runs on
                // the UI thread whichever thread called this method.
                System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while expanding recently accessed group [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Upserts one host by machine_id into the JSON file: it overwrites every copied field of
        /// the match or appends a new copy. A null Hostdetails throws on its first dereference and
        /// is only logged.
        /// </summary>
        private static void ModifyData(HostDetail Hostdetails, string RPCFilePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(RPCFilePath))
                {
                    //if file does not exist, create one
                    if (!File.Exists(RPCFilePath))
                    {
                        // An empty file is created so the read below succeeds; GetJSonData then
                        // returns an empty DeatilsOfHosts for it.
                        File.Create(RPCFilePath).Dispose();
                    }

                    var Row = GetJSonData(RPCFilePath);
                    var Hostdata = Row?.host_details?.Where(x => x?.machine_id == Hostdetails.machine_id).FirstOrDefault();

                    if (Hostdata != null)
                    {
                        Hostdata.host_name = Hostdetails.host_name;
                        Hostdata.username = Hostdetails.username;
                        Hostdata.host_os_version = Hostdetails.host_os_version;
                        Hostdata.version = Hostdetails.version;
                        Hostdata.machine_id = Hostdetails.machine_id;
                        Hostdata.host_os = Hostdetails.host_os;
                        Hostdata.host_status = Hostdetails.host_status;
                        Hostdata.wol = Hostdetails.wol;
                        Hostdata.block = Hostdetails.block;
                        Hostdata.host_ip = Hostdetails.host_ip;
                        Hostdata.proxy = Hostdetails.proxy;
                        Hostdata.flag1 = Hostdetails.flag1;
                        Hostdata.viewer_last_session_time = Hostdetails.viewer_last_session_time;
                        Hostdata.viewer_session_close_time = Hostdetails.viewer_session_close_time;
                        Hostdata.group_info = Hostdetails.group_info;
                        Hostdata.flag2 = Hostdetails.flag2;
                        Hostdata.flag3 = Hostdetails.flag3;
                        Hostdata.flag4 = Hostdetails.flag4;
                        Hostdata.flag5 = Hostdetails.flag5;
                        Hostdata.host_type = Hostdetails.host_type;
                        Hostdata.reconnect_flag = Hostdetails.reconnect_flag;
                        Hostdata.remotedata_status = Hostdetails.remotedata_status;
                        Hostdata.comments = Hostdetails.comments;
                        Hostdata.viewer_ip = Hostdetails.viewer_ip;
                        Hostdata.viewer_username = Hostdetails.viewer_username;
                        Hostdata.host_register_time = Hostdetails.host_register_time;

                    }
                    else
                    {
                        if (Hostdetails != null)
                        {
                            HostDetail hostDetail = new HostDetail();

                            hostDetail.host_name = Hostdetails.host_name;
                            hostDetail.username = Hostdetails.username;
                            hostDetail.host_os_version = Hostdetails.host_os_version;
                            hostDetail.version = Hostdetails.version;
                            hostDetail.machine_id = Hostdetails.machine_id;
                            hostDetail.host_os = Hostdetails.host_os;
                            hostDetail.host_status = Hostdetails.host_status;
                            hostDetail.wol = Hostdetails.wol;
                            hostDetail.block = Hostdetails.block;
                            hostDetail.host_ip = Hostdetails.host_ip;
                            hostDetail.proxy = Hostdetails.proxy;
                            hostDetail.flag1 = Hostdetails.flag1;
                            hostDetail.viewer_last_session_time = Hostdetails.viewer_last_session_time;
                            hostDetail.viewer_session_close_time = Hostdetails.viewer_session_close_time;
                            hostDetail.group_info = Hostdetails.group_info;
                            hostDetail.flag2 = Hostdetails.flag2;
                            hostDetail.flag3 = Hostdetails.flag3;
                            hostDetail.flag4 = Hostdetails.flag4;
                            hostDetail.flag5 = Hostdetails.flag5;
                            hostDetail.host_type = Hostdetails.host_type;
                            hostDetail.reconnect_flag = Hostdetails.reconnect_flag;
                            hostDetail.remotedata_status = Hostdetails.remotedata_status;
                            hostDetail.comments = Hostdetails.comments;
                            hostDetail.viewer_ip = Hostdetails.viewer_ip;
                            hostDetail.viewer_username = Hostdetails.viewer_username;
                            hostDetail.host_register_time = Hostdetails.host_register_time;
                            // If the file had no host_details array, the Add throws and the
                            // exception is logged; nothing is written.
                            if(Row != null)
                            {
                                Row.host_details.Add(hostDetail);
                            }
                        }
                        RPCSuiteLog.WriteLogFile("Host Description not found @MOdifyData");
                    }

                    // The write takes _lockObject, but GetJSonData reads under _incrementalLock,
                    // so a read and this write are not serialized by one shared lock.
                    lock (CommonUtilityFunctions._lockObject)
                    {
                        if(Row != null)
                        {
                            File.WriteAllText(RPCFilePath, JsonConvert.SerializeObject(Row));
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ModifyData [" + ex.ToString() + "]");
            }
        }

        private static void PrintData()
        {
        }

        /// <summary>
        /// Always returns an object, never null from a read failure: errors are logged and an empty
        /// instance comes back. If the JSON text deserializes to null, null is returned.
        /// </summary>
        private static DeatilsOfHosts GetJSonData(string RPCFilePath)
        {
            DeatilsOfHosts deatilsOfHostsObj = new DeatilsOfHosts();
            try
            {
                string _fileData = string.Empty;
                lock (CommonUtilityFunctions._incrementalLock)
                {
                    _fileData = File.ReadAllText(RPCFilePath);
                }
                if (!string.IsNullOrEmpty(_fileData))
                {
                    deatilsOfHostsObj= JsonConvert.DeserializeObject<DeatilsOfHosts>(_fileData);
                    if(deatilsOfHostsObj!=null)
                        deatilsOfHostsObj?.host_details?.OrderBy(x => x.machine_id)?.ToList();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetJSonData [" + ex.ToString());
            }
            return deatilsOfHostsObj;
        }
    }

    
}
