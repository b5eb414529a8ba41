/*
 * Rebuilds the host lists shown in the remote PC window from the viewer's current lists, filtered
 * by the search box text, and also supplies status icon paths and a time-gap check.
 * UpdateSearchList copies the viewer's four lists into temporary lists and walks the complete one
 * by MachineStatus. For each match it builds display models for the flat lists (OnlineList,
 * InsessionList, OfflineList) and separate models for the grouped view. The grouped models are
 * joined into CompleteHostList before the method decides which panels to show. GetMachineIcon maps
 * a machine type and a status code of 1, 2 or 3 to an image path. CalcualteTime alternates between
 * stamping two shared DateTime fields and reports whether they lie more than 1.5 seconds apart.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds every host list from the viewer's data and the current search text, then
        /// switches between the grouped view, the flat view and the empty panel. The auto flag
        /// marks calls that must not trigger GeneralRefreshForXaml even when a search is active.
        /// All work sits inside one try, so a failure anywhere is written to the log and leaves the
        /// lists in whatever state they had reached.
        /// </summary>
        private void UpdateSearchList(bool auto = false)
        {
            try
            {
                // The online group is collapsed on every rebuild, so a list that has just been
                // filtered never opens already expanded.
                OnlineGridExpanded = false;
                // Only the trimmed text decides whether a search is active; a box holding only
                // spaces counts as no search here.
                if (treeSearchBox.Text.Trim() == string.Empty)
                {
                    isSearch = false;
                }
                else
                {
                    isSearch = true;
                }
                // A refresh runs first only for a search the user started, not for automatic
                // calls, so the viewer lists read below are current before filtering.
                if (isSearch && !auto) GeneralRefreshForXaml();
                // The untrimmed text is kept for matching, so spaces typed in the box stay part of
                // the substring being looked for.
                string searchText = treeSearchBox.Text;
                // Temporary and display lists are all emptied before rebuilding; without this a
                // repeated call would stack a second copy of every host onto the first.
                tempCompleteList.Clear();
                tempOnlineList.Clear();
                tempInsessionList.Clear();
                tempOfflineList.Clear();

                CompleteHostList.Clear();
                OnlineList.Clear();
                InsessionList.Clear();
                OfflineList.Clear();

                // Each viewer list is copied into its temporary counterpart, skipping any entry
                // that Contains already finds there, so equal entries appear only once. Of the
                // four copies, only tempCompleteList is read later in this method.
                for (int i = 0; i < m_rpcViewer.ComleteListViewer.Count; i++)
                {
                    if (!tempCompleteList.Contains(m_rpcViewer.ComleteListViewer[i]))
                    {
                        tempCompleteList.Add(m_rpcViewer.ComleteListViewer[i]);
                    }
                }
                for (int i = 0; i < m_rpcViewer.OnlineListViewer.Count; i++)
                {
                    if (!tempOnlineList.Contains(m_rpcViewer.OnlineListViewer[i]))
                    {
                        tempOnlineList.Add(m_rpcViewer.OnlineListViewer[i]);
                    }
                }
                for (int i = 0; i < m_rpcViewer.InsessinListViewer.Count; i++)
                {
                    if (!tempInsessionList.Contains(m_rpcViewer.InsessinListViewer[i]))
                    {
                        tempInsessionList.Add(m_rpcViewer.InsessinListViewer[i]);
                    }
                }
                for (int i = 0; i < m_rpcViewer.OfflineListViewer.Count; i++)
                {
                    if (!tempOfflineList.Contains(m_rpcViewer.OfflineListViewer[i]))
                    {
                        tempOfflineList.Add(m_rpcViewer.OfflineListViewer[i]);
                    }
                }
                // Grouped-view models are collected here and later placed ahead of the offline
                // entries in CompleteHostList. GroupSelfSessionList gets online hosts and
                // GroupSelfOfflineList gets in-session hosts, despite its name.
                var GroupSelfSessionList = new List<GroupListDataModel>();
                var GroupSelfOfflineList = new List<GroupListDataModel>();
                // Per-status tallies, each bumped when a host of that status is built.
                int onlinecountnew = 0;
                int offlinecountnew = 0;
                int insessioncountnew = 0;


                string sUsername = "";
                string hostdesc = "";

                // These settings identify the computer the app runs on. A host counts as this
                // computer when the RegSettings username equals the DesktopIconClick username and
                // the RegSettings host description equals the host's machine name.
                sUsername = ini.Read("Username", "RegSettings");
                hostdesc = ini.Read("Host Description", "RegSettings");
                string sDesktopusername = ini.Read("Username", "DesktopIconClick");

                // Each host is handled by its MachineStatus: 1 is online, 2 is in session and 0 is
                // offline. Any other value adds nothing to any list.
                for (int i = 0; i < tempCompleteList.Count; i++)
                {
                    // These four values are read from every host, whatever its status. The offline
                    // branch takes its WOL fields from them, and all branches take the topic and
                    // version.
                    System.Windows.Visibility WOLEnabled = tempCompleteList[i].WOLEnabled;
                    string WOLString = tempCompleteList[i].WOLString;
                    string UserTopic = tempCompleteList[i].UserTopic;
                    string HostVersion = tempCompleteList[i].HostVersion;
                    // Online host: it is shown only when its name holds the search text, ignoring
                    // case. An empty search always matches because Contains with an empty string
                    // returns true.
                    if (tempCompleteList[i].MachineStatus == 1)
                    {
                        if (tempCompleteList[i].MachineName.ToLower().Contains(searchText.ToLower()))
                        {
                            var eachhostname = tempCompleteList[i].MachineName.Trim();
                            string strHostKey = tempCompleteList[i].HostKey.Trim();
                            // MachineOS is shifted down by one before use as the icon type, so a
                            // MachineOS of 2 becomes type 1 and picks the mac images in
                            // GetMachineIcon, and 6 becomes type 5, the linux images.
                            int MachineTypeSearch = tempCompleteList[i].MachineOS - 1;
                            string sMachineID = tempCompleteList[i].MachineID.Trim();
                            string sHostIP = tempCompleteList[i].HostIPAddress;
                            bool sSupportsIntegratedSound = tempCompleteList[i].SupportsIntegratedSound;
                            bool sAllowRename = tempCompleteList[i].AllowRename;
                            System.Windows.Visibility ShowArrowIcon = tempCompleteList[i].ShowArrowIcon;
                            // The this-computer check applies only when ServiceType is "2" or "3".
                            // For other service types every online host takes the generic path
                            // below.
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                            {
                                #region "Insession"
                                // ServiceStarted must also be "1" and both name comparisons must
                                // hold after trimming. If any part fails, the host falls through
                                // to the generic online path.
                                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && sUsername.Trim() == sDesktopusername.Trim() && hostdesc.Trim() == eachhostname.Trim())
                                {
                                    // This one model is added to both OnlineList and the grouped
                                    // list, so both views share the same object for this computer.
                                    GroupListDataModel OnlineHost = new GroupListDataModel();
                                    // The icon comes from this class's own GetMachineIcon with
                                    // status 1, unlike the generic path, which asks the viewer.
                                    OnlineHost.MachineIcon = GetMachineIcon(MachineTypeSearch, 1);
                                    OnlineHost.GridBgColour = "#FFFFFF";
                                    OnlineHost.ConnectionStatus = "You’re on this computer!";
                                    OnlineHost.ConnectionStatusColor = Blue;
                                    OnlineHost.SupportsIntegratedSound = sSupportsIntegratedSound;
                                    OnlineHost.UserTopic = UserTopic;
                                    OnlineHost.HostVersion = HostVersion;
                                    OnlineHost.AllowRename = sAllowRename;
                                    // The self row uses a fixed height and a negative top margin
                                    // on the name, and hides the connection status text, so the
                                    // name sits where the hidden status would be.
                                    OnlineHost.SelfComputerGridHeight = 32;
                                    OnlineHost.MachineNameMargin = new Thickness(64, -20, 0, 0);
                                    OnlineHost.ShowConnectionStatus = Visibility.Collapsed;
                                    OnlineHost.SelfComputer = Visibility.Visible;
                                    // The app-wide Windows-login flag is set whenever a host is
                                    // recognised as this computer; nothing in this method clears
                                    // it.
                                    App.bAllowWindowsLogin = true;
                                    OnlineHost.MachineName = eachhostname;
                                    OnlineHost.IsOnline = true;
                                    OnlineHost.MachineID = sMachineID;
                                    OnlineHost.HostOSDetail = tempCompleteList[i].HostOSDetail; ;
                                    // This arrow path is the one the free-user pass below looks
                                    // for, so the self row takes part in that pass even though its
                                    // arrow is hidden.
                                    OnlineHost.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                    OnlineHost.ShowArrowIcon = Visibility.Collapsed;
                                    OnlineHost.MachineStatus = 1;
                                    OnlineHost.AllowPasswordChange = tempCompleteList[i].AllowPasswordChange;
                                    // The self key button needs both a host that allows password
                                    // change ("1") and a super-admin session; either condition
                                    // failing collapses it.
                                    if (tempCompleteList[i].AllowPasswordChange == "1" && App.IsSuperAdmin)
                                    {
                                        OnlineHost.ShowSelfKeyButton = Visibility.Visible;
                                    }
                                    else
                                    {
                                        OnlineHost.ShowSelfKeyButton = Visibility.Collapsed;
                                    }
                                    OnlineHost.AllowWindowsLogin = tempCompleteList[i].AllowWindowsLogin;
                                    OnlineHost.HostIPAddress = sHostIP;
                                    OnlineHost.HostProxyAddress = tempCompleteList[i].HostProxyAddress;
                                    OnlineHost.HostLastAccessStartTime = tempCompleteList[i].HostLastAccessStartTime;
                                    OnlineHost.HostLastAccessEndTime = tempCompleteList[i].HostLastAccessEndTime;
                                    OnlineHost.HostRecentAccessTime = tempCompleteList[i].HostRecentAccessTime;

                                    // Connect and file-transfer buttons are collapsed because a
                                    // user cannot connect to the computer they are sitting at.
                                    OnlineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                    OnlineHost.ShowFTButton = System.Windows.Visibility.Collapsed;
                                    // Type 5 (MachineOS 6) gets Hidden rather than Collapsed for
                                    // the file-transfer button; Hidden keeps the button's layout
                                    // space while Collapsed does not.
                                    if (MachineTypeSearch == 5)
                                    {
                                        OnlineHost.ShowFTButton = Visibility.Hidden;
                                    }
                                    // Rows are deduplicated by MachineName, and the count rises
                                    // only when a row is really added, so two hosts with the same
                                    // name give one row and a count of 1.
                                    if (!OnlineList.Any(a => a.MachineName == OnlineHost.MachineName))
                                    {
                                        OnlineList.Add(OnlineHost);
                                        onlinecountnew = onlinecountnew + 1;
                                    }

                                    if (!GroupSelfSessionList.Any(a => a.MachineName == OnlineHost.MachineName))
                                    {
                                        GroupSelfSessionList.Add(OnlineHost);
                                    }
                                    // Skips the generic online block so this computer is not
                                    // listed a second time as an ordinary online host.
                                    continue;
                                }
                                #endregion
                            }
                            #region "Online"
                            {
                                // Generic online host: two separate models are built from the same
                                // source. OnlineHost1 goes to the flat OnlineList, and OnlineHost
                                // goes to the grouped list with a state label and colour added.
                                GroupListDataModel OnlineHost1 = new GroupListDataModel();
                                // Icons for ordinary hosts come from the viewer's GetMachineIcon,
                                // not from the method in this class.
                                OnlineHost1.MachineIcon = m_rpcViewer.GetMachineIcon(MachineTypeSearch, 1);
                                OnlineHost1.GridBgColour = "#FFFFFF";
                                OnlineHost1.MachineName = eachhostname;
                                OnlineHost1.ShowArrowIcon = ShowArrowIcon;
                                OnlineHost1.ArrowIcon = tempCompleteList[i].ArrowIcon;
                                OnlineHost1.IsOnline = true;
                                OnlineHost1.HostKey = strHostKey;
                                OnlineHost1.SupportsIntegratedSound = sSupportsIntegratedSound;
                                OnlineHost1.UserTopic = UserTopic;
                                OnlineHost1.HostVersion = HostVersion;
                                OnlineHost1.AllowRename = sAllowRename;
                                OnlineHost1.MachineID = sMachineID;
                                OnlineHost1.MachineStatus = 1;
                                OnlineHost1.AllowPasswordChange = tempCompleteList[i].AllowPasswordChange;
                                // The key button is collapsed only when password change is not
                                // "1"; otherwise it keeps whatever default the model gives it.
                                if (tempCompleteList[i].AllowPasswordChange != "1")
                                {
                                    OnlineHost1.ShowKeyButton = Visibility.Collapsed;
                                }
                                OnlineHost1.AllowWindowsLogin = tempCompleteList[i].AllowWindowsLogin;
                                OnlineHost1.HostIPAddress = sHostIP;
                                OnlineHost1.HostOSDetail = tempCompleteList[i].HostOSDetail; ;
                                // Connection status, animation, row height, background and button
                                // visibility are copied from the viewer's entry, so an in-progress
                                // connection keeps its look after filtering.
                                OnlineHost1.ConnectionStatus = tempCompleteList[i].ConnectionStatus;
                                OnlineHost1.ShowConnectionStatus = tempCompleteList[i].ShowConnectionStatus;
                                OnlineHost1.ShowAnimation = tempCompleteList[i].ShowAnimation;
                                OnlineHost1.GridHeight = tempCompleteList[i].GridHeight;
                                OnlineHost1.GridBgColour = tempCompleteList[i].GridBgColour;
                                OnlineHost1.ErrorHostKey = tempCompleteList[i].ErrorHostKey;
                                OnlineHost1.ShowConnectButton = tempCompleteList[i].ShowConnectButton;
                                OnlineHost1.ShowFTButton = tempCompleteList[i].ShowFTButton;
                                OnlineHost1.ConnectionStatusColor = tempCompleteList[i].ConnectionStatusColor;
                                OnlineHost1.HostProxyAddress = tempCompleteList[i].HostProxyAddress;
                                OnlineHost1.HostLastAccessStartTime = tempCompleteList[i].HostLastAccessStartTime;
                                OnlineHost1.HostLastAccessEndTime = tempCompleteList[i].HostLastAccessEndTime;
                                OnlineHost1.HostRecentAccessTime = tempCompleteList[i].HostRecentAccessTime;
                                if (MachineTypeSearch == 5)
                                {
                                    OnlineHost1.ShowFTButton = Visibility.Hidden;
                                }
                                if (!OnlineList.Any(a => a.MachineName == OnlineHost1.MachineName))
                                {
                                    OnlineList.Add(OnlineHost1);
                                    onlinecountnew = onlinecountnew + 1;
                                }



                                // The grouped-view copy repeats the flat copy's fields. It differs
                                // only in the state fields set just below.
                                GroupListDataModel OnlineHost = new GroupListDataModel();
                                OnlineHost.MachineIcon = m_rpcViewer.GetMachineIcon(MachineTypeSearch, 1);
                                OnlineHost.GridBgColour = "#FFFFFF";
                                OnlineHost.MachineName = eachhostname;
                                OnlineHost.ShowArrowIcon = ShowArrowIcon;
                                OnlineHost.ArrowIcon = tempCompleteList[i].ArrowIcon;
                                OnlineHost.IsOnline = true;
                                OnlineHost.HostKey = strHostKey;
                                OnlineHost.SupportsIntegratedSound = sSupportsIntegratedSound;
                                OnlineHost.UserTopic = UserTopic;
                                OnlineHost.HostVersion = HostVersion;
                                OnlineHost.AllowRename = sAllowRename;
                                OnlineHost.MachineID = sMachineID;
                                OnlineHost.MachineStatus = 1;
                                OnlineHost.AllowPasswordChange = tempCompleteList[i].AllowPasswordChange;
                                if (tempCompleteList[i].AllowPasswordChange != "1")
                                {
                                    OnlineHost.ShowKeyButton = Visibility.Collapsed;
                                }
                                OnlineHost.AllowWindowsLogin = tempCompleteList[i].AllowWindowsLogin;
                                OnlineHost.HostIPAddress = sHostIP;
                                OnlineHost.HostOSDetail = tempCompleteList[i].HostOSDetail;
                                // The "Online" label and the copied ShowState apply only to user
                                // sessions. The green state colour is set for every role.
                                if (App.IsUser)
                                {
                                    OnlineHost.DisplayState = "Online";
                                }
                                OnlineHost.StateColour = "#35ac19";
                                if (App.IsUser)
                                {
                                    OnlineHost.ShowState = tempCompleteList[i].ShowState;
                                }
                                OnlineHost.ConnectionStatus = tempCompleteList[i].ConnectionStatus;
                                OnlineHost.ShowConnectionStatus = tempCompleteList[i].ShowConnectionStatus;
                                OnlineHost.ShowAnimation = tempCompleteList[i].ShowAnimation;
                                OnlineHost.GridHeight = tempCompleteList[i].GridHeight;
                                OnlineHost.GridBgColour = tempCompleteList[i].GridBgColour;
                                OnlineHost.ErrorHostKey = tempCompleteList[i].ErrorHostKey;
                                OnlineHost.ShowConnectButton = tempCompleteList[i].ShowConnectButton;
                                OnlineHost.ShowFTButton = tempCompleteList[i].ShowFTButton;
                                OnlineHost.ConnectionStatusColor = tempCompleteList[i].ConnectionStatusColor;
                                OnlineHost.HostProxyAddress = tempCompleteList[i].HostProxyAddress;
                                OnlineHost.HostLastAccessStartTime = tempCompleteList[i].HostLastAccessStartTime;
                                OnlineHost.HostLastAccessEndTime = tempCompleteList[i].HostLastAccessEndTime;
                                OnlineHost.HostRecentAccessTime = tempCompleteList[i].HostRecentAccessTime;
                                if (MachineTypeSearch == 5)
                                {
                                    OnlineHost.ShowFTButton = Visibility.Hidden;
                                }
                                // Deduplicated by name like the flat list, so a name already
                                // present in the grouped list keeps its first model.
                                if (!GroupSelfSessionList.Any(a => a.MachineName == OnlineHost.MachineName))
                                {
                                    GroupSelfSessionList.Add(OnlineHost);
                                }
                            }
                            #endregion
                        }
                    }
                    else if (tempCompleteList[i].MachineStatus == 2)
                    {
                        if (tempCompleteList[i].MachineName.ToLower().Contains(searchText.ToLower()))
                        {
                            var eachhostname = tempCompleteList[i].MachineName.Trim();
                            int MachineTypeSearch = tempCompleteList[i].MachineOS - 1;
                            string sMachineID = tempCompleteList[i].MachineID.Trim();
                            System.Windows.Visibility ShowEndSession = tempCompleteList[i].ShowEndSession;
                            bool sSupportsIntegratedSound = tempCompleteList[i].SupportsIntegratedSound;
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                            {
                                #region "Insession"
                                // Same this-computer test as the online branch, here compared
                                // against the untrimmed-then-trimmed machine name from the source
                                // entry.
                                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && sUsername.Trim() == sDesktopusername.Trim() && hostdesc.Trim() == tempCompleteList[i].MachineName.Trim())
                                {
                                    // Unlike the online self row, this one gets no host key, arrow
                                    // icon or password fields. IsOnline is false because the host
                                    // is in a session.
                                    GroupListDataModel InsessionHost = new GroupListDataModel();
                                    // Status 2 picks the in-session image, a .gif for every
                                    // machine type in GetMachineIcon.
                                    InsessionHost.MachineIcon = GetMachineIcon(MachineTypeSearch, 2);
                                    InsessionHost.GridBgColour = "#FFFFFF";
                                    InsessionHost.ConnectionStatus = "You’re on this computer!";
                                    InsessionHost.SupportsIntegratedSound = sSupportsIntegratedSound;
                                    InsessionHost.UserTopic = UserTopic;
                                    InsessionHost.HostVersion = HostVersion;
                                    InsessionHost.ConnectionStatusColor = Blue;
                                    InsessionHost.SelfComputerGridHeight = 32;
                                    InsessionHost.MachineNameMargin = new Thickness(64, -20, 0, 0);
                                    InsessionHost.ShowConnectionStatus = Visibility.Collapsed;
                                    InsessionHost.SelfComputer = Visibility.Visible;
                                    App.bAllowWindowsLogin = true;
                                    InsessionHost.MachineName = tempCompleteList[i].MachineName;
                                    InsessionHost.IsOnline = false;
                                    InsessionHost.MachineID = sMachineID;
                                    InsessionHost.HostOSDetail = tempCompleteList[i].HostOSDetail;
                                    InsessionHost.HostLastAccessStartTime = tempCompleteList[i].HostLastAccessStartTime;
                                    InsessionHost.HostLastAccessEndTime = tempCompleteList[i].HostLastAccessEndTime;
                                    InsessionHost.HostRecentAccessTime = tempCompleteList[i].HostRecentAccessTime;
                                    InsessionHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                    InsessionHost.ShowFTButton = System.Windows.Visibility.Collapsed;
                                    InsessionHost.HostProxyAddress = tempCompleteList[i].HostProxyAddress;
                                    InsessionHost.MachineStatus = 2;
                                    InsessionHost.ShowArrowIcon = Visibility.Collapsed;

                                    if (MachineTypeSearch == 5)
                                    {
                                        InsessionHost.ShowFTButton = Visibility.Hidden;
                                    }
                                    // The flat row is added only if no row of that name exists,
                                    // but the in-session count below rises either way.
                                    if (!InsessionList.Any(a => a.MachineName == InsessionHost.MachineName))
                                    {
                                        InsessionList.Add(InsessionHost);
                                    }
                                    if (!GroupSelfOfflineList.Any(a => a.MachineName == InsessionHost.MachineName))
                                    {
                                        GroupSelfOfflineList.Add(InsessionHost);
                                    }
                                    insessioncountnew = insessioncountnew + 1;
                                    // Skips the generic in-session block so this computer appears
                                    // once.
                                    continue;
                                }
                                #endregion
                            }
                            #region "Insession"
                            {
                                // Generic in-session flat model: it carries the end-session icon
                                // and tooltip, and copies whether the end-session control is shown
                                // from the viewer's entry.
                                GroupListDataModel InsessionHost1 = new GroupListDataModel();
                                InsessionHost1.MachineIcon = m_rpcViewer.GetMachineIcon(MachineTypeSearch, 2);
                                InsessionHost1.GridBgColour = "#FFFFFF";
                                InsessionHost1.MachineName = tempCompleteList[i].MachineName;
                                InsessionHost1.EndSessionIcon = "/Resources/endsession.png";
                                InsessionHost1.ArrowToolTip = "End Session";
                                InsessionHost1.SupportsIntegratedSound = sSupportsIntegratedSound;
                                InsessionHost1.UserTopic = UserTopic;
                                InsessionHost1.HostVersion = HostVersion;
                                InsessionHost1.ShowEndSession = ShowEndSession;
                                InsessionHost1.IsOnline = false;
                                InsessionHost1.MachineStatus = 2;
                                InsessionHost1.MachineID = sMachineID;
                                InsessionHost1.HostOSDetail = tempCompleteList[i].HostOSDetail;
                                InsessionHost1.HostProxyAddress = tempCompleteList[i].HostProxyAddress;
                                InsessionHost1.HostLastAccessStartTime = tempCompleteList[i].HostLastAccessStartTime;
                                InsessionHost1.HostLastAccessEndTime = tempCompleteList[i].HostLastAccessEndTime;
                                InsessionHost1.HostRecentAccessTime = tempCompleteList[i].HostRecentAccessTime;
                                if (MachineTypeSearch == 5)
                                {
                                    InsessionHost1.ShowFTButton = Visibility.Hidden;
                                }
                                if (!InsessionList.Any(a => a.MachineName == InsessionHost1.MachineName))
                                {
                                    InsessionList.Add(InsessionHost1);
                                }
                                insessioncountnew = insessioncountnew + 1;


                                // The grouped-view copy adds the "In Session" label and its blue
                                // state colour, and is placed in GroupSelfOfflineList.
                                GroupListDataModel InsessionHost = new GroupListDataModel();
                                InsessionHost.MachineIcon = m_rpcViewer.GetMachineIcon(MachineTypeSearch, 2);
                                InsessionHost.GridBgColour = "#FFFFFF";
                                InsessionHost.MachineName = tempCompleteList[i].MachineName;
                                InsessionHost.EndSessionIcon = "/Resources/endsession.png";
                                InsessionHost.ArrowToolTip = "End Session";
                                InsessionHost.SupportsIntegratedSound = sSupportsIntegratedSound;
                                InsessionHost.UserTopic = UserTopic;
                                InsessionHost.HostVersion = HostVersion;
                                InsessionHost.ShowEndSession = ShowEndSession;
                                InsessionHost.IsOnline = false;
                                InsessionHost.MachineStatus = 2;
                                InsessionHost.MachineID = sMachineID;
                                InsessionHost.HostOSDetail = tempCompleteList[i].HostOSDetail;
                                InsessionHost.ArrowToolTip = "End Session";
                                InsessionHost.DisplayState = "In Session";
                                InsessionHost.StateColour = "#3b90c8";

                                InsessionHost.HostProxyAddress = tempCompleteList[i].HostProxyAddress;
                                InsessionHost.HostLastAccessStartTime = tempCompleteList[i].HostLastAccessStartTime;
                                InsessionHost.HostLastAccessEndTime = tempCompleteList[i].HostLastAccessEndTime;
                                InsessionHost.HostRecentAccessTime = tempCompleteList[i].HostRecentAccessTime;
                                if (MachineTypeSearch == 5)
                                {
                                    InsessionHost.ShowFTButton = Visibility.Hidden;
                                }
                                if (!GroupSelfOfflineList.Any(a => a.MachineName == InsessionHost.MachineName))
                                {
                                    GroupSelfOfflineList.Add(InsessionHost);
                                }
                                // The connect button is collapsed after the model has been placed
                                // in the grouped list; the flat model above leaves this property
                                // untouched.
                                InsessionHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                            }
                            #endregion
                        }
                    }
                    else if (tempCompleteList[i].MachineStatus == 0)
                    {
                        if (tempCompleteList[i].MachineName.ToLower().Contains(searchText.ToLower()))
                        {
                            var eachhostname = tempCompleteList[i].MachineName.Trim();
                            int MachineTypeSearch = tempCompleteList[i].MachineOS - 1;
                            string sMachineID = tempCompleteList[i].MachineID.Trim();

                            #region "Offline"
                            GroupListDataModel InsessionHost = new GroupListDataModel();
                            // Status 3 selects the offline image.
                            InsessionHost.MachineIcon = m_rpcViewer.GetMachineIcon(MachineTypeSearch, 3);
                            InsessionHost.GridBgColour = "#FFFFFF";
                            InsessionHost.IsOnline = false;
                            InsessionHost.MachineID = sMachineID;
                            InsessionHost.UserTopic = UserTopic;
                            InsessionHost.HostVersion = HostVersion;
                            InsessionHost.MachineStatus = 0;
                            InsessionHost.MachineName = tempCompleteList[i].MachineName;
                            InsessionHost.HostOSDetail = tempCompleteList[i].HostOSDetail;
                            InsessionHost.ShowArrowIcon = Visibility.Collapsed; ;
                            // Offline rows get a grey name colour and keep the Wake-on-LAN
                            // visibility and text from the source. Connect and file-transfer
                            // buttons are collapsed.
                            InsessionHost.HDColour = "#8a8a8a";
                            InsessionHost.WOLEnabled = WOLEnabled;
                            InsessionHost.WOLString = WOLString;
                            InsessionHost.HostProxyAddress = tempCompleteList[i].HostProxyAddress;
                            InsessionHost.HostLastAccessStartTime = tempCompleteList[i].HostLastAccessStartTime;
                            InsessionHost.HostLastAccessEndTime = tempCompleteList[i].HostLastAccessEndTime;
                            InsessionHost.HostRecentAccessTime = tempCompleteList[i].HostRecentAccessTime;

                            InsessionHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                            InsessionHost.ShowFTButton = System.Windows.Visibility.Collapsed;
                            if (MachineTypeSearch == 5)
                            {
                                InsessionHost.ShowFTButton = Visibility.Hidden;
                            }
                            OfflineList.Add(InsessionHost);
                            offlinecountnew = offlinecountnew + 1;
                            #endregion
                        }
                    }
                }

                // The grouped list is ordered online, then in-session, then offline. For example,
                // hosts A (online), B (offline) and C (in session) end up as A, C, B.
                CompleteHostList.AddRange(GroupSelfSessionList);
                CompleteHostList.AddRange(GroupSelfOfflineList);
                CompleteHostList.AddRange(OfflineList);


                // The view switching has its own try, so an error here only stores the message and
                // is not logged, while the outer catch handles everything earlier.
                try
                {
                    // The flat list view is detached from its old source before the panels are
                    // changed.
                    HostListView.ItemsSource = null;
                    if (App.IsUser)
                    {
                        // For a free user session, every row using the computer-dropdown arrow is
                        // given the "Online" label if it is online. The row for this computer then
                        // has its state hidden.
                        if (IsFreeUser())
                        {
                            CompleteHostList.Where(x => (x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png")).ToList().ForEach(x =>
                            {
                                if (x.MachineStatus == 1)
                                    x.DisplayState = "Online";
                            });
                            CompleteHostList.Where(x => (x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png")).ToList().ForEach(x =>
                            {
                                if (x.ConnectionStatus == "You’re on this computer!")
                                {
                                    x.ShowState = Visibility.Collapsed;
                                }
                            });
                        }
                    }
                    HostListView.Visibility = Visibility.Visible;
                    EmptyList.Visibility = Visibility.Hidden;
                    // An empty search rebuilds the groups with no filter. Any non-empty text, even
                    // spaces, takes the search branch.
                    if (String.IsNullOrEmpty(searchText.ToLower()))
                    {
                        // The grouped data comes from getGroups2 with the group name list, and
                        // CheckForExpandTreeViewItem is called with an empty argument right after.
                        Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, "", "");
                        CheckForExpandTreeViewItem("");

                        GroupGrid.Visibility = Visibility.Visible;
                        ListGrid.Visibility = Visibility.Hidden;
                        GroupHostListView.Visibility = Visibility.Visible;
                        // Zero groups switches to the empty panel with "No Results", even though
                        // the grouped view was made visible just above.
                        if (Ent_ObsColGrpHostListData.Count == 0)
                        {
                            EmptyList.Visibility = Visibility.Visible;
                            HostListView.Visibility = Visibility.Hidden;
                            GroupHostListView.Visibility = Visibility.Hidden;
                            ListGrid.Visibility = Visibility.Visible;
                            GroupGrid.Visibility = Visibility.Hidden;
                            NoListContent = "No Results";
                        }
                    }
                    else
                    {
                        List<GroupListDataModel> SearchList = new List<GroupListDataModel>();
                        // A second name filter over CompleteHostList decides whether anything
                        // matched at all. Because every entry was already filtered by the same
                        // text, this is empty only when no host matched.
                        SearchList = CompleteHostList.Where(a => a.MachineName.ToLower().Contains(searchText.ToLower())).ToList();
                        if (SearchList.Count > 0)
                        {
                            // When hosts matched, the groups are rebuilt with the search text
                            // passed to getGroups2. An empty group result still shows "No
                            // Results".
                            Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, searchText, "");
                            CheckForExpandTreeViewItem("");
                            GroupGrid.Visibility = Visibility.Visible;
                            ListGrid.Visibility = Visibility.Hidden;
                            GroupHostListView.Visibility = Visibility.Visible;
                            if (Ent_ObsColGrpHostListData.Count == 0)
                            {
                                EmptyList.Visibility = Visibility.Visible;
                                HostListView.Visibility = Visibility.Hidden;
                                GroupHostListView.Visibility = Visibility.Hidden;
                                ListGrid.Visibility = Visibility.Visible;
                                GroupGrid.Visibility = Visibility.Hidden;
                                NoListContent = "No Results";
                            }
                        }
                        else
                        {
                            // With no matching host the message is "No Search Results", which
                            // tells the user the filter, not an empty host list, caused it.
                            EmptyList.Visibility = Visibility.Visible;
                            HostListView.Visibility = Visibility.Hidden;
                            GroupHostListView.Visibility = Visibility.Hidden;
                            NoListContent = "No Search Results";
                        }
                    }
                }
                catch (Exception ex)
                {
                    string str = ex.Message;
                }
            }
            catch (Exception ex)
            {
                string str = ex.Message;
                // Both message and stack trace are written to the log, marked as a search-box
                // failure.
                RPCSuiteLog.WriteLogFile("Exception in search box . . . " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps a machine type and a host status to an image path. Status 1 is online, 2 is in
        /// session and 3 is offline. Type 1 gives the mac image, type 5 the linux image and any
        /// other type the Windows image. A status outside 1 to 3 leaves the starting value, the
        /// Windows online image. For example, type 5 with status 2 returns
        /// "/Resources/linux-insession.gif".
        /// </summary>
        public string GetMachineIcon(int strMachineType, int strHostStatus)
        {
            string imagepath = "/Resources/Windows_online_1.png";
            switch (strHostStatus)
            {
                case 1:
                    if (strMachineType == 1)
                    {
                        imagepath = "/Resources/mac_online_1.png";
                    }
                    else if (strMachineType == 5)
                    {
                        imagepath = "/Resources/linux-online.png";
                    }
                    else
                    {
                        imagepath = "/Resources/Windows_online_1.png";
                    }
                    break;
                case 2:
                    if (strMachineType == 1)
                    {
                        imagepath = "/Resources/mac_insession_1.gif";
                    }
                    else if (strMachineType == 5)
                    {
                        imagepath = "/Resources/linux-insession.gif";
                    }
                    else
                    {
                        imagepath = "/Resources/Windows_insession_1.gif";
                    }
                    break;
                case 3:
                    if (strMachineType == 1)
                    {
                        imagepath = "/Resources/mac_offline_1.png";
                    }
                    else if (strMachineType == 5)
                    {
                        imagepath = "/Resources/linux-offline.png";
                    }
                    else
                    {
                        imagepath = "/Resources/Windows_offline_1.png";
                    }
                    break;

            }
            return imagepath;
        }

        /// <summary>
        /// Each call stamps the current time into one of two shared fields, alternating on the
        /// Istimevalid flag. The first call of a pair sets _time1 and the second sets _time2. It
        /// then returns true when the two stamps differ by more than 1.5 seconds either way.
        /// </summary>
        private bool CalcualteTime()
        {
            bool calculatestatus = false;
            if (Istimevalid == false)
            {
                _time1 = DateTime.Now;
                Istimevalid = true;
            }
            else
            {
                _time2 = DateTime.Now;
                Istimevalid = false;
            }
            // The gap is always _time2 minus _time1, using whichever values the fields hold now.
            // After a call that only sets _time1, _time2 still holds the stamp from the earlier
            // call, so the gap can be negative.
            var diff = _time2 - _time1;
            // upper bound
            TimeSpan ts1 = System.TimeSpan.Parse("00:00:01.5");
            // lower bound
            TimeSpan ts2 = System.TimeSpan.Parse("-00:00:01.5");
            // The check is symmetric: a gap of +2 s or −2 s returns true, while +1 s or −1.5 s
            // exactly returns false, because both bounds are strict.
            if (diff > ts1 || diff < ts2)
            {
                calculatestatus = true;
            }
            // The two stamps and the gap are logged on every call, whatever the result.
            RPCSuiteLog.WriteLogFile("_time1:" + _time1.ToString().Trim());
            RPCSuiteLog.WriteLogFile("_time2:" + _time2.ToString().Trim());
            RPCSuiteLog.WriteLogFile("time diff:" + diff.ToString().Trim());
            RPCSuiteLog.WriteLogFile("time diff:" + diff.ToString().Trim());
            return calculatestatus;
        }
    }
}
