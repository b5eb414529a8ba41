/*
 * Applies an incremental update to the remote-PC host list. It reads the current user's JSON
 * .rpc_inc file and turns each entry of its host_details array into GroupListDataModel rows for
 * online, in-session, offline and local ("self") hosts. Those rows are merged by MachineID into
 * ComleteListViewer, OnlineList, InsessionList and OfflineList. A HostDetail filled from the
 * parsed entries goes to ModifyData on a background thread to update the matching .rpc file.
 * CompleteHostList is then rebuilt, UpdateFinalUI runs with the search text, and a toast may
 * report the change. Settings come from ini files and the saved host descriptions, and most
 * failures are caught silently: a bad host entry is skipped, and an unreadable file ends the
 * refresh before any list changes.
 */
using ObriTo.Common;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Web.Script.Serialization;
using System.Collections;
using System.ServiceProcess;
using System.Windows.Forms;
using ObriTo;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using ObriTo.Common;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Web;
using Clipboard = System.Windows.Forms.Clipboard;
namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Refreshes the host lists from the incremental file. When strMachineName is non-empty,
        /// the rows with exactly that name get their ConnectionStatus cleared and their arrow icon
        /// collapsed after the rebuild; the default empty string skips that step. The method reads
        /// treeSearchBox.Text and sets HostListView.ItemsSource, so it has to run on the window's
        /// UI thread. From any other thread WPF throws, and the outer catch swallows the error.
        /// </summary>
        public void DoRefreshForIncremental(string strMachineName = "")
        {
            // Every failure caught at this level, from reading the file to rebuilding the list,
            // ends in the empty outer catch with nothing logged. Control then continues to the
            // final reset of App.isRefreshActive.
            try
            {
                // These flags are reset before any host is read. AWLAllowed can then only hold a
                // value set by a qualifying host in this response, and bAllowWindowsLogin becomes
                // true only when this response contains the local computer.
                App.AWLAllowed = string.Empty;
                App.isRefreshActive = true;
                App.bAllowWindowsLogin = false;
                HandleRequestToBringIntoView = true;

                // Overwritten for every host that gets as far as reading host_name, so after the
                // loop it holds the last such name. The toast text at the end uses it.
                string strRemoteHostName = string.Empty;
                // Per-refresh buckets, one for each kind of row. Each holds at most one row per
                // MachineID because every add is guarded by an Any check. The online, in-session,
                // offline and both self buckets are merged into the shared lists further down.
                List<GroupListDataModel> tempOnlineCollection = new List<GroupListDataModel>();
                List<GroupListDataModel> tempInsessionCollection = new List<GroupListDataModel>();
                List<GroupListDataModel> tempSelfOnlineCollection = new List<GroupListDataModel>();
                List<GroupListDataModel> tempSelfInsessionCollection = new List<GroupListDataModel>();
                List<GroupListDataModel> tempOfflineCollection = new List<GroupListDataModel>();
                List<GroupListDataModel> tempKroupCollection = new List<GroupListDataModel>();
                // temporary information to get old changes
                Dictionary<string, string> descriptionCollection = new Dictionary<string, string>();
                // Fills descriptionCollection from the saved host descriptions. It is looked up by
                // host name for a remembered key, and by host name plus "OSUser" or "OSPass" for
                // saved OS credentials.
                ObriTo.Common.CommonUtilityFunctions.ReadHostDescriptionsXML(out descriptionCollection);

                string strcomputername = ini.Read("Username", "DesktopIconClick");
                // The data file stem is the Base64 of the UTF-8 DesktopIconClick username. For
                // example, "user1" becomes "dXNlcjE=", giving dataPath + "dXNlcjE=.rpc_inc" as
                // input and the same stem with ".rpc" as the file ModifyData receives.
                string sRPCFileName = Convert.ToBase64String(Encoding.UTF8.GetBytes(strcomputername));
                string rpcIncData = string.Empty;
                string strRPCIncFilePath = App.dataPath + sRPCFileName + ".rpc_inc";
                string strRPCFilePath = App.dataPath + sRPCFileName + ".rpc";
                // The read holds CommonUtilityFunctions._lockObject so it cannot overlap other
                // code that takes the same lock. A missing or unreadable file throws here, and the
                // outer catch ends the refresh before any list is touched.
                lock (CommonUtilityFunctions._lockObject)
                {
                    rpcIncData = File.ReadAllText(strRPCIncFilePath);
                }
                string username = "";
                string homeusername = "";
                // A host counts as the local computer only when the RegSettings Username equals
                // the DesktopIconClick username read just below, and the RegSettings Host
                // Description equals that host's name.
                username = ini.Read("Username", "RegSettings");
                homeusername = ini.Read("Host Description", "RegSettings");
                string usernamefromini = ini.Read("Username", "DesktopIconClick");
                // JavaScriptSerializer yields a Dictionary<string, object> for a JSON object and
                // an object[] for a JSON array. The KeyValuePair loop, the System.Array length and
                // the object[] cast below depend on that shape. MaxJsonLength is raised to
                // Int32.MaxValue so large responses are not rejected for length.
                ICollection responsedetails = ((ICollection)(new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }).DeserializeObject(rpcIncData));
                // These keep a fresh object and a count of 0 unless a host_details key is present.
                // With a count of 0, both the host loop and the ModifyData hand-off are skipped.
                object hostdet = new object();
                int hostdetailcount = 0;
                // Keys are matched case-insensitively through ToLower. The whole top-level object
                // is scanned before any host is processed, so a requested_user mismatch stops the
                // refresh whatever the key order in the JSON.
                foreach (KeyValuePair<string, object> host in responsedetails)
                {
                    if (host.Key.ToLower() == "host_details")
                    {
                        hostdet = host.Value;
                        hostdetailcount = ((System.Array)host.Value).Length;
                    }
                    else if (host.Key.ToLower() == "requested_user")
                    {
                        string requesteduser = host.Value.ToString();
                        // The AT section of RPCSettings.ini is keyed by the DesktopIconClick
                        // username, and its value is the user this response must belong to.
                        IniFile UsernameForatSumbol = new IniFile("RPCSettings.ini");
                        string UserNameKeyForatSumbol = UsernameForatSumbol?.Read("Username", "DesktopIconClick");
                        string ATUsername = UsernameForatSumbol?.Read(UserNameKeyForatSumbol, "AT");
                        // Only IsUser or IsSuperAdmin sessions are checked. Both names are trimmed
                        // and compared case-sensitively, so "UserA" and "usera" count as
                        // different. On any difference the mismatch is logged and the method
                        // returns before any list changes.
                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            if (string.Compare(requesteduser.Trim(), ATUsername.Trim()) != 0)
                            {
                                RPCSuiteLog.WriteLogFile("Logged in user and broker response user different");
                                return;
                            }
                        }
                    }
                }
                // A count above 0 means host_details was a JSON array, so the object[] cast inside
                // the loop matches its runtime type.
                if (hostdet != null && hostdetailcount > 0)
                {
                    // A single HostDetail serves the whole loop and each host overwrites its
                    // fields, so afterwards it carries the values written last. group_info and the
                    // two viewer session times are written only when present and readable, so they
                    // can still hold an earlier host's value when a later host lacks them.
                    HostDetail Hostdetails = new HostDetail();
                    for (int i = 0; i < hostdetailcount; i++)
                    {
                        // Icon index passed to GetMachineIcon together with a status number (1
                        // online, 2 in session, 3 offline). It stays 0 unless host_os is "2", "3",
                        // "4" or "6".
                        int desktopicon = 0;

                        // Any exception for one host drops into the empty catch at the end of this
                        // block and skips only that host. That includes the NullReferenceException
                        // raised when host_name, username, host_os_version, version, machine_id,
                        // host_os, host_status or wol is absent or null. Fields already copied
                        // into Hostdetails keep their new values.
                        try
                        {
                            object hostobj = ((object[])hostdet)[i];

                            object MachineName = new object();
                            string strMachineName1 = string.Empty;
                            ((Dictionary<string, object>)hostobj).TryGetValue("host_name", out MachineName);
                            // TryGetValue leaves MachineName null when the key is absent, so
                            // ToString throws and the host is skipped. The name becomes the row's
                            // MachineName and the key for description and ini lookups.
                            strRemoteHostName = strMachineName1 = MachineName.ToString();
                            Hostdetails.host_name = MachineName.ToString();

                            object username1 = new object();
                            string username1String = string.Empty;
                            ((Dictionary<string, object>)hostobj).TryGetValue("username", out username1);
                            username1String = username1.ToString();
                            Hostdetails.username = username1.ToString();

                            object hostOSVersion = new object();
                            string hostOSVersionString = string.Empty;
                            ((Dictionary<string, object>)hostobj).TryGetValue("host_os_version", out hostOSVersion);
                            hostOSVersionString = hostOSVersion.ToString();
                            Hostdetails.host_os_version = hostOSVersion.ToString();

                            object version = new object();
                            string versionString = string.Empty;
                            ((Dictionary<string, object>)hostobj).TryGetValue("version", out version);
                            versionString = version.ToString();
                            Hostdetails.version = version.ToString();
                            // Stays 0 when the version text cannot be turned into an integer.
                            int versionno = 0;
                            try
                            {
                                // Dots are removed to form one integer; for example, "7.6.34"
                                // becomes 7634. This number is what CheckForSoundSupport,
                                // CheckForRenameSupport and CheckForEndSession receive. A failure
                                // is logged and leaves versionno at 0, while versionString keeps
                                // the raw text for display.
                                versionno = Convert.ToInt32(versionString.Replace(".", ""));
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Couldnot convert version: " + ex.Message);
                            }
                            object machineId = new object();
                            string machineIdString = string.Empty;
                            ((Dictionary<string, object>)hostobj).TryGetValue("machine_id", out machineId);
                            machineIdString = machineId.ToString();
                            Hostdetails.machine_id = machineId.ToString();
                            object groupInfo = new object();
                            string group_info = string.Empty;
                            
                            // There are three outcomes. If the key is absent, group_info stays
                            // empty and Hostdetails.group_info is unchanged. Text that is empty
                            // gives "-1", and the empty text is copied into Hostdetails. A JSON
                            // null sets "-1" first, then ToString throws into the empty catch, so
                            // Hostdetails.group_info is not updated.
                            try
                            {
                                if (((Dictionary<string, object>)hostobj).TryGetValue("group_info", out groupInfo))
                                {
                                    if (string.IsNullOrEmpty(groupInfo?.ToString()))
                                    {
                                        group_info = "-1";
                                    }
                                    else
                                    {
                                        group_info = groupInfo.ToString();
                                    }
                                    Hostdetails.group_info = groupInfo.ToString();
                                }
                            }
                            catch (Exception ex){}
                            object hostos = new object();
                            string hostosString = string.Empty;
                            int hostosImg = 1; // 1 = windows, 2 = linux, 3 == mac
                            ((Dictionary<string, object>)hostobj).TryGetValue("host_os", out hostos);
                            hostosString = hostos.ToString();
                            Hostdetails.host_os = hostos.ToString();
                            // host_os "2", "3", "4" and "6" map to the same hostosImg and to
                            // desktopicon 1, 2, 3 and 5. Any other value, "1" included, keeps
                            // hostosImg 1 and desktopicon 0. For example, "6" gives hostosImg 6
                            // and desktopicon 5, and every row kind then sets ShowFTButton to
                            // Hidden for it.
                            if (hostosString.Trim().Equals("2"))
                            {
                                hostosImg = 2;
                                desktopicon = 1;
                            }
                            else if (hostosString.Trim().Equals("3"))
                            {
                                hostosImg = 3;
                                desktopicon = 2;
                            }
                            else if (hostosString.Trim().Equals("4"))
                            {
                                hostosImg = 4;
                                desktopicon = 3;
                            }
                            else if (hostosString.Trim().Equals("6"))
                            {
                                hostosImg = 6;
                                desktopicon = 5;
                            }
                            object hoststatus = new object();
                            string hoststatusString = string.Empty;
                            ((Dictionary<string, object>)hostobj).TryGetValue("host_status", out hoststatus);
                            hoststatusString = hoststatus.ToString();
                            // host_status picks the branch further down: "1" online, "2" in
                            // session, "0" offline. Any other value builds no row, although
                            // Hostdetails has already been updated for that host.
                            Hostdetails.host_status = hoststatus.ToString();

                            object wol = new object();
                            string wolString = string.Empty;
                            ((Dictionary<string, object>)hostobj).TryGetValue("wol", out wol);
                            wolString = wol.ToString();
                            // wol is read like the other required fields. Its trimmed text later
                            // decides whether an offline row gets WOLEnabled set to Visible and
                            // WOLString filled.
                            Hostdetails.wol = wol.ToString();
                            object block = new object();
                            string blockString = string.Empty;
                            if (((Dictionary<string, object>)hostobj).TryGetValue("block", out block))
                            {
                                blockString = block.ToString();
                            }
                            // block is assigned even when the key is absent. In that case block is
                            // null here and Hostdetails.block is left null. host_ip, proxy, flag1,
                            // flag2, flag3 and flag4 below follow the same pattern.
                            Hostdetails.block = block?.ToString();
                            object hostip = new object();
                            string hostipString = string.Empty;
                            if (((Dictionary<string, object>)hostobj).TryGetValue("host_ip", out hostip))
                            {
                                hostipString = hostip.ToString();
                            }
                            Hostdetails.host_ip = hostip?.ToString();

                            object hostProxy = new object();
                            string hostProxyString = string.Empty;
                            if (((Dictionary<string, object>)hostobj).TryGetValue("proxy", out hostProxy))
                            {
                                hostProxyString = hostProxy.ToString();
                            }
                            Hostdetails.proxy = hostProxy?.ToString();

                            object flag1 = new object();
                            string flag1string = string.Empty;
                            if (((Dictionary<string, object>)hostobj).TryGetValue("flag1", out flag1))
                            {
                                flag1string = flag1.ToString();
                            }
                            Hostdetails.flag1 = flag1?.ToString();

                            object flag2 = new object();
                            string flag2string = string.Empty;
                            // The extra null check means a JSON null leaves flag2string empty
                            // instead of throwing. flag2string becomes HostPublicIP on online and
                            // self rows.
                            if (((Dictionary<string, object>)hostobj).TryGetValue("flag2", out flag2) && flag2 != null)
                            {
                                flag2string = flag2?.ToString();
                            }
                            Hostdetails.flag2 = flag2?.ToString();

                            // Host AWL 
                            object flag3 = new object();
                            string AWL = string.Empty;
                            // flag3 supplies AWL, which is copied into AllowWindowsLogin on online
                            // rows and drives the credential clearing. Unlike flag2 and flag4, a
                            // JSON null here makes ToString throw, so the host is skipped.
                            if (((Dictionary<string, object>)hostobj).TryGetValue("flag3", out flag3))
                            {
                                AWL = flag3.ToString();
                            }
                            Hostdetails.flag3 = flag3?.ToString();
                            // Only on the "enterprise" plan, and only for Windows or Linux hosts
                            // (host_os "1" or "2") whose status is not "0", does the AWL
                            // propagation below run.
                            if (App.UserTypePlanDescription == "enterprise")
                            {
                                if (Hostdetails.host_os == "1" || Hostdetails.host_os == "2")
                                {
                                    if (Hostdetails.host_status != "0")
                                    {
                                        bool iscompatible = false;
                                        // The version must be three dot-separated integers, or the
                                        // indexing throws and the host is skipped. For example,
                                        // "7.6.34" gives [7, 6, 34]. That is compatible for
                                        // Windows (third part at least 34) but not for Linux
                                        // unless the third part is at least 26. Any later minor
                                        // or major version qualifies.
                                        int[] versionNumbers = Hostdetails.version.Split('.').Select(n => Convert.ToInt32(n)).ToArray();
                                        // A version such as "8.0" or "7.7" qualifies on its first
                                        // two parts alone, so its third part is never indexed.
                                        if (versionNumbers[0] > 7 || (versionNumbers[0] == 7 && versionNumbers[1] > 6))
                                            iscompatible = true;
                                        else if (versionNumbers[0] == 7 && versionNumbers[1] == 6)
                                        {
                                            if (Hostdetails.host_os == "1" && versionNumbers[2] >= 34) //for windows
                                                iscompatible = true;
                                            else if (Hostdetails.host_os == "2" && versionNumbers[2] >= 26) //for linux
                                                iscompatible = true;
                                        }
                                        // When AWL is non-empty and the version qualifies,
                                        // App.AWLAllowed takes AWL. Every child in
                                        // Ent_ObsColGrpHostListData whose AllowWindowsLogin is
                                        // exactly "0" or "1" is set to it, and children with empty
                                        // or other values are left alone. If several hosts
                                        // qualify, the last one processed wins.
                                        if (!(string.IsNullOrEmpty(AWL)) & iscompatible)
                                        {
                                            App.AWLAllowed = AWL;
                                            Ent_ObsColGrpHostListData.ToList().ForEach(x => x.Children.ToList().Where(y => !string.IsNullOrEmpty(y.AllowWindowsLogin)).ToList().ForEach(z =>
                                            {
                                                if (z.AllowWindowsLogin == "0" || z.AllowWindowsLogin == "1")
                                                    z.AllowWindowsLogin = AWL;
                                            }));
                                        }
                                    }
                                }
                            }
                            // Host ethernet ID
                            object getHostEthernetID = new object();
                            string hostEthernetID = string.Empty;
                            // Same null guard as flag2. hostEthernetID becomes MachineEthernetID
                            // on every kind of row.
                            if (((Dictionary<string, object>)hostobj).TryGetValue("flag4", out getHostEthernetID) && getHostEthernetID != null)
                            {
                                hostEthernetID = getHostEthernetID?.ToString();
                            }
                            Hostdetails.flag4 = getHostEthernetID?.ToString();

                            object hostLastAccessEndTime = new object();
                            string hostLastAccessEndTime1 = string.Empty;

                            object hostLastAccessStartTime = new object();
                            string hostLastAccessStartTime1 = string.Empty;

                            // Both keys are optional. When a key is absent its string stays empty
                            // and Hostdetails keeps its earlier value. A JSON null throws into the
                            // empty catch; if that happens on the close time, the start time is
                            // not read either.
                            try
                            {
                                if (((Dictionary<string, object>)hostobj).TryGetValue("viewer_session_close_time", out hostLastAccessEndTime))
                                {
                                    hostLastAccessEndTime1 = hostLastAccessEndTime.ToString();
                                    Hostdetails.viewer_session_close_time = hostLastAccessEndTime.ToString();
                                }

                                if (((Dictionary<string, object>)hostobj).TryGetValue("viewer_last_session_time", out hostLastAccessStartTime))
                                {
                                    hostLastAccessStartTime1 = hostLastAccessStartTime.ToString();
                                    Hostdetails.viewer_last_session_time = hostLastAccessStartTime.ToString();
                                }
                            }
                            catch (Exception ex) { }

                            if (hoststatusString.Trim().Equals("1"))
                            {
                                // The local computer is recognised only under these conditions,
                                // all compared after trimming and case-sensitively: ServiceType is
                                // "2" or "3", ServiceStarted is "1", the two usernames are equal,
                                // and Host Description equals this host's name. A match builds one
                                // self row and continues to the next host.
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" &&
                                            username.Trim() == usernamefromini.Trim() &&
                                            homeusername.Trim() == strMachineName1.Trim())
                                    {
                                        // The self row hides the connect button, the file-transfer
                                        // button and the connection status, shows the SelfComputer
                                        // area, and is the one online row that sets
                                        // App.bAllowWindowsLogin. Its ConnectionStatus text is
                                        // what the sorting step searches for to move it to the
                                        // top, so both strings must stay identical.
                                        GroupListDataModel OnlineHost = new GroupListDataModel();
                                        OnlineHost.MachineIcon = GetMachineIcon(desktopicon, 1);
                                        OnlineHost.GridBgColour = "#FFFFFF";
                                        OnlineHost.ConnectionStatus = "You’re on this computer!";
                                        OnlineHost.ConnectionStatusColor = Blue;
                                        OnlineHost.SelfComputerGridHeight = 32;
                                        OnlineHost.MachineNameMargin = new Thickness(64, -20, 0, 0);
                                        // The support checks receive the dot-less version number
                                        // and the OS image code. For example, "7.6.34" on host_os
                                        // "1" passes 7634 and 1.
                                        OnlineHost.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(versionno, hostosImg);
                                        OnlineHost.HostVersion = versionString;
                                        OnlineHost.UserTopic = username1String;
                                        OnlineHost.AllowRename = m_rpcViewer.CheckForRenameSupport(versionno, hostosImg);
                                        OnlineHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                        OnlineHost.SelfComputer = System.Windows.Visibility.Visible;
                                        App.bAllowWindowsLogin = true;
                                        OnlineHost.MachineName = strMachineName1;
                                        OnlineHost.HostOSDetail = hostOSVersionString;
                                        OnlineHost.IsOnline = true;
                                        OnlineHost.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                        OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                        OnlineHost.MachineStatus = 1;
                                        OnlineHost.MachineOS = hostosImg;
                                        OnlineHost.MachineID = machineIdString;
                                        OnlineHost.HostIPAddress = hostipString;
                                        OnlineHost.BlockMessage = blockString;
                                        // Flag fields map onto row properties: flag1 to
                                        // AllowPasswordChange, flag3 to AllowWindowsLogin, flag2
                                        // to HostPublicIP and flag4 to MachineEthernetID. Each is
                                        // an empty string when its key was absent.
                                        OnlineHost.AllowPasswordChange = flag1string;
                                        OnlineHost.AllowWindowsLogin = AWL;
                                        OnlineHost.group_info = group_info;
                                        OnlineHost.HostPublicIP = flag2string;
                                        OnlineHost.MachineEthernetID = hostEthernetID;
                                        OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(hostLastAccessStartTime1);
                                        OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(hostLastAccessEndTime1);
                                        OnlineHost.HostRecentAccessTime = GetDateFormateForHRATime(hostLastAccessStartTime1);
                                        if (flag1string == "1")
                                        {
                                            // This condition is false only when App.IsUser and
                                            // IsFreeUser() are both true. In every other case a
                                            // flag1 of "1" shows the self key button, except under
                                            // the plans named below.
                                            if (!App.IsUser || !App.IsUser || !App.IsUser || !IsFreeUser())
                                            {
                                                OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Visible;
                                                string usernameUnderLogicalDrive = ini.Read("Username", "DesktopIconClick");
                                                // plan_desc is read from the ini section named after
                                                // the current DesktopIconClick username. The
                                                // comparison ignores case, so "Team" also hides the
                                                // button.
                                                string userTypePlanDescription = ini.Read("plan_desc", usernameUnderLogicalDrive);
                                                if (userTypePlanDescription.ToLower() == "team" ||
                                                    userTypePlanDescription.ToLower() == "consumer/soho" ||
                                                    userTypePlanDescription.ToLower() == "consumer" || userTypePlanDescription.ToLower() == "soho")
                                                    OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {
                                            OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Collapsed;
                                        }
                                        // Stores the local computer's AWL state in the ini AWL
                                        // section under the current username. The value is "1"
                                        // only when AWL is exactly "1", and "0" for anything else,
                                        // including an empty AWL.
                                        if (AWL == "1")
                                        {
                                            string username3 = ini.Read("Username", "DesktopIconClick");
                                            ini.Write(username3, "1", "AWL");
                                        }
                                        else
                                        {
                                            string username3 = ini.Read("Username", "DesktopIconClick");
                                            ini.Write(username3, "0", "AWL");
                                        }
                                        OnlineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        OnlineHost.ShowFTButton = System.Windows.Visibility.Collapsed;
                                        OnlineHost.HostProxyAddress = hostProxyString;
                                        if (desktopicon == 5)
                                            OnlineHost.ShowFTButton = System.Windows.Visibility.Hidden;
                                        // Only the first self row per MachineID is kept if the
                                        // response repeats the machine.
                                        if (!tempSelfOnlineCollection.Any(a => a.MachineID == OnlineHost.MachineID))
                                            tempSelfOnlineCollection.Add(OnlineHost);
                                        try
                                        {
                                            #region To set Self Computer
                                            RPCSuiteLog.WriteLogFile("Self Computer - DorefreshForIncremental");
                                            if (notifyIcon != null)
                                            {
                                                // This branch has just checked ServiceType and
                                                // ServiceStarted, so unless the ini changes between
                                                // reads it reaches UpdateNotifyIcon(1). Errors here,
                                                // including from stickyNote.StopEditing, are logged
                                                // and do not keep the self row out of the merge.
                                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                                {
                                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                                        notifyIcon.UpdateNotifyIcon(1);
                                                    else
                                                        notifyIcon.UpdateNotifyIcon(0);
                                                }
                                                else
                                                    notifyIcon.UpdateNotifyIcon(0);
                                            }
                                            else
                                                RPCSuiteLog.WriteLogFile("Self Computer (notifyIcon != null) - DorefreshForIncremental");

                                            if (stickyNote != null)
                                            {
                                                stickyNote.StopEditing();
                                            }
                                            #endregion
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception in - DorefreshForIncremental [" + ex.ToString() + "]");
                                        }
                                        // Skips the ordinary online rows for the local computer,
                                        // whose self row already sits in tempSelfOnlineCollection.
                                        continue;
                                    }
                                }
                                // For other online hosts, two models are built from mostly the
                                // same data. OnlineHost1 goes to tempOnlineList, which is not one
                                // of this method's local buckets. OnlineHost2 goes to
                                // tempOnlineCollection, which the merge below uses. They differ in
                                // BlockMessage, the state fields and the test for showing the
                                // credential error.
                                GroupListDataModel OnlineHost1 = new GroupListDataModel();
                                OnlineHost1.MachineIcon = GetMachineIcon(desktopicon, 1);
                                OnlineHost1.GridBgColour = "#FFFFFF";
                                OnlineHost1.MachineName = strMachineName1;
                                OnlineHost1.IsOnline = true;
                                OnlineHost1.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(versionno, hostosImg);
                                OnlineHost1.HostVersion = versionString;
                                OnlineHost1.UserTopic = username1String;
                                OnlineHost1.HostOSDetail = hostOSVersionString;
                                OnlineHost1.AllowRename = m_rpcViewer.CheckForRenameSupport(versionno, hostosImg);

                                // With RememberKey "1", the host name looks up a saved key.
                                // Nothing is assigned when the collection is empty, the name is
                                // absent, or the stored value is empty.
                                if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                {
                                    string hostKey = string.Empty;
                                    if (descriptionCollection.Count > 0)
                                    {
                                        descriptionCollection.TryGetValue(strMachineName1, out hostKey);
                                        if (!string.IsNullOrEmpty(hostKey))
                                        {
                                            OnlineHost1.HostKey = hostKey;
                                        }
                                    }
                                }

                                if (ini.Read("SaveWinCred", "Advanced Settings") == "1")
                                {
                                    string winUser = string.Empty;
                                    string winPass = string.Empty;
                                    // Saved OS credentials are keyed by host name plus a suffix.
                                    // For example, host "PC01" uses "PC01OSUser" and "PC01OSPass".
                                    string winUserKey = strMachineName1 + "OSUser";
                                    string winPassKey = strMachineName1 + "OSPass";
                                    if (descriptionCollection.Count > 0)
                                    {
                                        descriptionCollection.TryGetValue(winUserKey, out winUser);
                                        if (!string.IsNullOrEmpty(winUser))
                                        {
                                            OnlineHost1.HostOSUser = winUser;
                                        }
                                        descriptionCollection.TryGetValue(winPassKey, out winPass);
                                        if (!string.IsNullOrEmpty(winPass))
                                        {
                                            OnlineHost1.HostOSPass = winPass;
                                        }
                                    }
                                }
                                OnlineHost1.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                OnlineHost1.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                OnlineHost1.MachineStatus = 1;
                                OnlineHost1.MachineOS = hostosImg;
                                OnlineHost1.MachineID = machineIdString;
                                OnlineHost1.HostIPAddress = hostipString;
                                OnlineHost1.AllowPasswordChange = flag1string;
                                OnlineHost1.GridHeight = 32;
                                OnlineHost1.ErrorHostKey = string.Empty;
                                OnlineHost1.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                OnlineHost1.AllowWindowsLogin = AWL;
                                OnlineHost1.group_info = group_info;
                                OnlineHost1.HostPublicIP = flag2string;
                                OnlineHost1.MachineEthernetID = hostEthernetID;
                                OnlineHost1.HostLastAccessStartTime = GetFormattedDateTime(hostLastAccessStartTime1);
                                OnlineHost1.HostLastAccessEndTime = GetFormattedDateTime(hostLastAccessEndTime1);
                                OnlineHost1.HostRecentAccessTime = GetDateFormateForHRATime(hostLastAccessStartTime1);
                                // When flag1 is not "1", the key button is hidden, and outside
                                // IsUser sessions the host's "APC" description is deleted on a
                                // background thread that the refresh does not wait for. The lambda
                                // captures this iteration's model, so the thread deletes by this
                                // host's name.
                                if (flag1string != "1")
                                {
                                    OnlineHost1.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                    if (!App.IsUser)
                                    {
                                        Thread t = new Thread(() =>
                                        {
                                            string type = "APC";
                                            ObriTo.Common.CommonUtilityFunctions.DeleteHostDesc(OnlineHost1.MachineName, type);
                                        });
                                        t.Start();
                                    }
                                }
                                // Unless AWL is exactly "1", credentials loaded above are cleared
                                // again and the "AWL" description is deleted in the background.
                                // Saved OS credentials therefore reach the row only for hosts with
                                // AWL "1". This step must come after the SaveWinCred lookup, or
                                // the loaded values would stay.
                                if (AWL != "1")
                                {
                                    OnlineHost1.HostOSUser = string.Empty;
                                    OnlineHost1.HostOSPass = string.Empty;
                                    Thread t = new Thread(() =>
                                    {
                                        string type = "AWL";
                                        ObriTo.Common.CommonUtilityFunctions.DeleteHostDesc(OnlineHost1.MachineName, type);
                                    });
                                    t.Start();
                                }
                                OnlineHost1.HostProxyAddress = hostProxyString;
                                // OnlineHost1 shows the error whenever the AWL connectedhost entry
                                // is non-empty and App.showErrorMessage is set, whatever the
                                // host's name. A GridHeight of 48 and the larger negative top
                                // margin make room for the message.
                                if (!String.IsNullOrEmpty(ini.Read("connectedhost", "AWL")) && App.showErrorMessage)
                                {
                                    OnlineHost1.ErrorHostKey = "Invalid username or password";
                                    OnlineHost1.ShowErrorHostKey = System.Windows.Visibility.Visible;
                                    OnlineHost1.GridHeight = 48;
                                    OnlineHost1.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                }
                                if (desktopicon == 5)
                                    OnlineHost1.ShowFTButton = System.Windows.Visibility.Hidden;
                                // The row is added only if tempOnlineList holds no entry with the
                                // same MachineID.
                                if (!tempOnlineList.Any(a => a.MachineID == OnlineHost1.MachineID))
                                    tempOnlineList.Add(OnlineHost1);

                                // OnlineHost2 is the online row the shared lists receive. It
                                // repeats the key-button, remembered-key, credential and AWL steps
                                // of OnlineHost1, each with its own background deletions.
                                GroupListDataModel OnlineHost2 = new GroupListDataModel();
                                OnlineHost2.MachineIcon = GetMachineIcon(desktopicon, 1);
                                OnlineHost2.GridBgColour = "#FFFFFF";
                                OnlineHost2.MachineName = strMachineName1;
                                OnlineHost2.IsOnline = true;
                                OnlineHost2.BlockMessage = blockString;
                                OnlineHost2.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(versionno, hostosImg);
                                OnlineHost2.HostVersion = versionString;
                                OnlineHost2.UserTopic = username1String;
                                OnlineHost2.HostOSDetail = hostOSVersionString;
                                OnlineHost2.AllowPasswordChange = flag1string;
                                OnlineHost2.AllowWindowsLogin = AWL;
                                OnlineHost2.group_info = group_info;
                                OnlineHost2.HostPublicIP = flag2string;
                                OnlineHost2.MachineEthernetID = hostEthernetID;
                                OnlineHost2.HostLastAccessStartTime = GetFormattedDateTime(hostLastAccessStartTime1);
                                OnlineHost2.HostLastAccessEndTime = GetFormattedDateTime(hostLastAccessEndTime1);
                                OnlineHost2.HostRecentAccessTime = GetDateFormateForHRATime(hostLastAccessStartTime1);
                                if (flag1string != "1")
                                {
                                    OnlineHost2.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                    if (!App.IsUser)
                                    {
                                        Thread t = new Thread(() =>
                                        {
                                            string type = "APC";
                                            ObriTo.Common.CommonUtilityFunctions.DeleteHostDesc(OnlineHost2.MachineName, type);
                                        });
                                        t.Start();
                                    }
                                }
                                OnlineHost2.AllowRename = m_rpcViewer.CheckForRenameSupport(versionno, hostosImg);

                                if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                {
                                    string hostKey = string.Empty;
                                    if (descriptionCollection.Count > 0)
                                    {
                                        descriptionCollection.TryGetValue(strMachineName1, out hostKey);
                                        if (!string.IsNullOrEmpty(hostKey))
                                        {
                                            OnlineHost2.HostKey = hostKey;
                                        }
                                    }
                                }

                                if (ini.Read("SaveWinCred", "Advanced Settings") == "1")
                                {
                                    string winUser = string.Empty;
                                    string winPass = string.Empty;
                                    string winUserKey = strMachineName1 + "OSUser";
                                    string winPassKey = strMachineName1 + "OSPass";
                                    if (descriptionCollection.Count > 0)
                                    {
                                        descriptionCollection.TryGetValue(winUserKey, out winUser);
                                        if (!string.IsNullOrEmpty(winUser))
                                        {
                                            OnlineHost2.HostOSUser = winUser;
                                        }
                                        descriptionCollection.TryGetValue(winPassKey, out winPass);
                                        if (!string.IsNullOrEmpty(winPass))
                                        {
                                            OnlineHost2.HostOSPass = winPass;
                                        }
                                    }
                                }
                                if (AWL != "1")
                                {
                                    OnlineHost2.HostOSUser = string.Empty;
                                    OnlineHost2.HostOSPass = string.Empty;
                                    Thread t = new Thread(() =>
                                    {
                                        string type = "AWL";
                                        ObriTo.Common.CommonUtilityFunctions.DeleteHostDesc(OnlineHost2.MachineName, type);
                                    });
                                    t.Start();
                                }
                                OnlineHost2.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                OnlineHost2.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                OnlineHost2.MachineStatus = 1;
                                OnlineHost2.MachineOS = hostosImg;
                                OnlineHost2.MachineID = machineIdString;
                                OnlineHost2.HostIPAddress = hostipString;
                                // State is collapsed, with a colour and an empty DisplayState
                                // prepared. For free IsUser sessions, the rebuild step may later
                                // set DisplayState to "Online".
                                OnlineHost2.ShowState = System.Windows.Visibility.Collapsed;
                                OnlineHost2.StateColour = "#35ac19";
                                OnlineHost2.DisplayState = string.Empty;
                                OnlineHost2.HostProxyAddress = hostProxyString;
                                OnlineHost2.GridHeight = 32;
                                OnlineHost2.ErrorHostKey = string.Empty;
                                OnlineHost2.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                // Here the error shows only for the host whose lowercased, trimmed
                                // name equals the stored connectedhost value. For example, a
                                // stored "pc01" matches a host named "PC01 ".
                                string wHostName3 = ini.Read("connectedhost", "AWL");
                                if (App.showErrorMessage && wHostName3 == OnlineHost2.MachineName.ToLower().Trim())
                                {
                                    OnlineHost2.ErrorHostKey = "Invalid username or password";
                                    OnlineHost2.ShowErrorHostKey = System.Windows.Visibility.Visible;
                                    OnlineHost2.GridHeight = 48;
                                    OnlineHost2.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                }
                                if (desktopicon == 5)
                                    OnlineHost2.ShowFTButton = System.Windows.Visibility.Hidden;
                                // This is the only online model that reaches the shared lists,
                                // through the merge loops below.
                                if (!tempOnlineCollection.Any(a => a.MachineID == OnlineHost2.MachineID))
                                    tempOnlineCollection.Add(OnlineHost2);
                            }
                            else if (hoststatusString.Trim().Equals("2"))
                            {
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    // Same self test as the online branch. The self in-session row
                                    // has IsOnline false, MachineStatus 2 and no ArrowIcon, and it
                                    // hides the connect and file-transfer buttons.
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" &&
                                     username.Trim() == usernamefromini.Trim() &&
                                     homeusername.Trim() == strMachineName1.Trim())
                                    {
                                        GroupListDataModel InsessionHost = new GroupListDataModel();
                                        InsessionHost.MachineIcon = GetMachineIcon(desktopicon, 2);
                                        InsessionHost.GridBgColour = "#FFFFFF";
                                        InsessionHost.ConnectionStatus = "You’re on this computer!";
                                        InsessionHost.ConnectionStatusColor = Blue;
                                        InsessionHost.SelfComputerGridHeight = 32;
                                        InsessionHost.MachineNameMargin = new Thickness(64, -20, 0, 0);
                                        InsessionHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                        InsessionHost.SelfComputer = System.Windows.Visibility.Visible;
                                        App.bAllowWindowsLogin = true;
                                        InsessionHost.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(versionno, hostosImg);
                                        InsessionHost.HostVersion = versionString;
                                        InsessionHost.HostOSDetail = hostOSVersionString;
                                        InsessionHost.UserTopic = username1String;
                                        InsessionHost.MachineName = strMachineName1;
                                        InsessionHost.IsOnline = false;
                                        InsessionHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                        InsessionHost.MachineStatus = 2;
                                        InsessionHost.MachineID = machineIdString;
                                        InsessionHost.MachineOS = hostosImg;
                                        InsessionHost.BlockMessage = blockString;
                                        InsessionHost.HostProxyAddress = hostProxyString;
                                        InsessionHost.MachineEthernetID = hostEthernetID;
                                        InsessionHost.group_info = group_info;
                                        InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(hostLastAccessStartTime1);
                                        InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(hostLastAccessEndTime1);
                                        InsessionHost.HostRecentAccessTime = GetDateFormateForHRATime(hostLastAccessStartTime1);
                                        InsessionHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        InsessionHost.ShowFTButton = System.Windows.Visibility.Collapsed;
                                        if (desktopicon == 5)
                                            InsessionHost.ShowFTButton = System.Windows.Visibility.Hidden;
                                        if (!tempSelfInsessionCollection.Any(a => a.MachineID == InsessionHost.MachineID))
                                            tempSelfInsessionCollection.Add(InsessionHost);
                                        // ConnectAllowTime in the ini section named after the host
                                        // is cleared when it holds a value, both here and for
                                        // other in-session hosts.
                                        if (!string.IsNullOrEmpty(ini.Read("ConnectAllowTime", strMachineName1)))
                                            ini.Write("ConnectAllowTime", string.Empty, strMachineName1);
                                        continue;
                                    }
                                }
                                // Non-self in-session hosts also get two models. InsessionHost1
                                // goes to tempKroupCollection, and InsessionHost2, labelled "In
                                // Session", goes to tempInsessionCollection for the merge. Both
                                // show an end-session control as decided by CheckForEndSession for
                                // this version and OS.
                                GroupListDataModel InsessionHost1 = new GroupListDataModel();
                                if (!string.IsNullOrEmpty(ini.Read("ConnectAllowTime", strMachineName1)))
                                    ini.Write("ConnectAllowTime", string.Empty, strMachineName1);
                                InsessionHost1.MachineIcon = GetMachineIcon(desktopicon, 2);
                                InsessionHost1.GridBgColour = "#FFFFFF";
                                InsessionHost1.MachineName = strMachineName1;
                                InsessionHost1.IsOnline = false;
                                InsessionHost1.EndSessionIcon = "/Resources/endsession.png";
                                InsessionHost1.ArrowToolTip = "End Session";
                                InsessionHost1.ShowEndSession = m_rpcViewer.CheckForEndSession(versionno, hostosImg);
                                InsessionHost1.HostVersion = versionString;
                                InsessionHost1.UserTopic = username1String;
                                InsessionHost1.MachineStatus = 2;
                                InsessionHost1.HostOSDetail = hostOSVersionString;
                                InsessionHost1.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(versionno, hostosImg);
                                InsessionHost1.MachineOS = hostosImg;
                                InsessionHost1.MachineID = machineIdString;
                                InsessionHost1.MachineEthernetID = hostEthernetID;
                                InsessionHost1.HostProxyAddress = hostProxyString;
                                InsessionHost1.group_info = group_info;
                                InsessionHost1.HostLastAccessStartTime = GetFormattedDateTime(hostLastAccessStartTime1);
                                InsessionHost1.HostLastAccessEndTime = GetFormattedDateTime(hostLastAccessEndTime1);
                                InsessionHost1.HostRecentAccessTime = GetDateFormateForHRATime(hostLastAccessStartTime1);
                                if (!tempKroupCollection.Any(a => a.MachineID == InsessionHost1.MachineID))
                                    tempKroupCollection.Add(InsessionHost1);
                                
                                // InsessionHost2 also carries BlockMessage and hides the connect
                                // button. ShowFTButton is Collapsed unless desktopicon is 5, which
                                // makes it Hidden.
                                GroupListDataModel InsessionHost2 = new GroupListDataModel();
                                InsessionHost2.MachineIcon = GetMachineIcon(desktopicon, 2);
                                InsessionHost2.GridBgColour = "#FFFFFF";
                                InsessionHost2.MachineName = strMachineName1;
                                InsessionHost2.IsOnline = false;
                                InsessionHost2.EndSessionIcon = "/Resources/endsession.png";
                                InsessionHost2.ArrowToolTip = "End Session";
                                InsessionHost2.ShowEndSession = m_rpcViewer.CheckForEndSession(versionno, hostosImg);
                                InsessionHost2.MachineStatus = 2;
                                InsessionHost2.HostOSDetail = hostOSVersionString;
                                InsessionHost2.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(versionno, hostosImg);
                                InsessionHost2.HostVersion = versionString;
                                InsessionHost2.UserTopic = username1String;
                                InsessionHost2.MachineOS = hostosImg;
                                InsessionHost2.MachineID = machineIdString;
                                InsessionHost2.MachineEthernetID = hostEthernetID;
                                InsessionHost2.ShowState = System.Windows.Visibility.Collapsed;
                                InsessionHost2.StateColour = "#3b90c8";
                                InsessionHost2.DisplayState = "In Session";
                                InsessionHost2.HostProxyAddress = hostProxyString;
                                InsessionHost2.group_info = group_info;
                                InsessionHost2.HostLastAccessStartTime = GetFormattedDateTime(hostLastAccessStartTime1);
                                InsessionHost2.HostLastAccessEndTime = GetFormattedDateTime(hostLastAccessEndTime1);
                                InsessionHost2.HostRecentAccessTime = GetDateFormateForHRATime(hostLastAccessStartTime1);
                                InsessionHost2.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                InsessionHost2.ShowFTButton = System.Windows.Visibility.Collapsed;
                                InsessionHost2.BlockMessage = blockString;
                                if (desktopicon == 5)
                                    InsessionHost2.ShowFTButton = System.Windows.Visibility.Hidden;
                                if (!tempInsessionCollection.Any(a => a.MachineID == InsessionHost2.MachineID))
                                    tempInsessionCollection.Add(InsessionHost2);
                            }
                            else if (hoststatusString.Trim().Equals("0"))
                            {
                                // Offline rows get status 0, icon status 3, a grey HDColour and
                                // hidden connect and file-transfer buttons. Unlike online rows,
                                // they take no remembered key or OS credentials.
                                GroupListDataModel OfflineHost = new GroupListDataModel();
                                OfflineHost.MachineIcon = GetMachineIcon(desktopicon, 3);
                                OfflineHost.GridBgColour = "#FFFFFF";
                                OfflineHost.IsOnline = false;
                                OfflineHost.MachineName = strMachineName1;
                                OfflineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                OfflineHost.HostVersion = versionString;
                                OfflineHost.UserTopic = username1String;
                                OfflineHost.MachineStatus = 0;
                                OfflineHost.HostOSDetail = hostOSVersionString;
                                OfflineHost.MachineID = machineIdString;
                                OfflineHost.MachineEthernetID = hostEthernetID;
                                OfflineHost.MachineOS = hostosImg;
                                OfflineHost.HDColour = "#8a8a8a";
                                OfflineHost.HostProxyAddress = hostProxyString;
                                OfflineHost.BlockMessage = blockString;
                                OfflineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                OfflineHost.ShowFTButton = System.Windows.Visibility.Collapsed;
                                OfflineHost.group_info = group_info;
                                OfflineHost.HostLastAccessStartTime = GetFormattedDateTime(hostLastAccessStartTime1);
                                OfflineHost.HostLastAccessEndTime = GetFormattedDateTime(hostLastAccessEndTime1);
                                OfflineHost.HostRecentAccessTime = GetDateFormateForHRATime(hostLastAccessStartTime1);
                                // WOLEnabled becomes Visible and WOLString is set only when the
                                // wol text is non-empty after trimming; otherwise both keep their
                                // model defaults.
                                if (!string.IsNullOrEmpty(wolString.Trim()))
                                {
                                    OfflineHost.WOLEnabled = System.Windows.Visibility.Visible;
                                    OfflineHost.WOLString = wolString;
                                }

                                if (desktopicon == 5)
                                    OfflineHost.ShowFTButton = System.Windows.Visibility.Hidden;
                                if (!tempOfflineCollection.Any(a => a.MachineID == OfflineHost.MachineID))
                                    tempOfflineCollection.Add(OfflineHost);
                            }
                        }
                        catch (Exception ex) { }
                    }
                    // Hostdetails exists from before the loop, so this runs whenever host_details
                    // had entries. ModifyData gets the shared HostDetail and the .rpc path on its
                    // own STA thread. The refresh does not wait for it, and this method writes no
                    // more fields to the object after this point.
                    if (Hostdetails != null)
                    {
                        try
                        {
                            Thread UpdateRPCDetailsthread = new Thread(() => ModifyData(Hostdetails, strRPCFilePath));
                            UpdateRPCDetailsthread.SetApartmentState(ApartmentState.STA);
                            UpdateRPCDetailsthread.Start();
                        }
                        catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception @ UpdateRPCDetailsthread [" + ex.ToString() + "]"); }
                    }
                }

                // These flags are set by the online, self-online and offline merges, never by
                // in-session ones, and they choose the toast text.
                bool isOnlineListModified = false;
                bool isOfflineListModified = false;

                #region For Hosts removing from other different list before updating list
                // Each merge loop first removes any entry with the same MachineID from
                // ComleteListViewer and from the target list, then appends the new row. It also
                // drops the machine from the other two status lists, so the machine moves between
                // lists instead of appearing twice. With no match, FirstOrDefault gives null,
                // IndexOf returns -1 and the bounds check skips the removal.
                foreach (GroupListDataModel DOnlinelist in tempOnlineCollection)
                {
                    int ComleteListViewerIndex = m_rpcViewer.ComleteListViewer.IndexOf(m_rpcViewer.ComleteListViewer.Where(p => p.MachineID == DOnlinelist.MachineID).FirstOrDefault());
                    if (ComleteListViewerIndex > -1 && ComleteListViewerIndex < m_rpcViewer.ComleteListViewer.Count)
                        m_rpcViewer.ComleteListViewer.RemoveAt(ComleteListViewerIndex);
                    m_rpcViewer.ComleteListViewer.Add(DOnlinelist);

                    int indexDsktopOnlinelist = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == DOnlinelist.MachineID).FirstOrDefault());
                    if (indexDsktopOnlinelist > -1 && indexDsktopOnlinelist < OnlineList.Count)
                        OnlineList.RemoveAt(indexDsktopOnlinelist);
                    OnlineList.Add(DOnlinelist);

                    int indexDsktopInsessionlist = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == DOnlinelist.MachineID).FirstOrDefault());
                    if (indexDsktopInsessionlist > -1 && indexDsktopInsessionlist < InsessionList.Count)
                        InsessionList.RemoveAt(indexDsktopInsessionlist);

                    int indexDOfflinelist = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == DOnlinelist.MachineID).FirstOrDefault());
                    if (indexDOfflinelist > -1 && indexDOfflinelist < OfflineList.Count)
                        OfflineList.RemoveAt(indexDOfflinelist);
                    isOnlineListModified = true;
                }

                // Same pattern for in-session rows. They set neither modified flag, so a host
                // entering a session does not by itself produce a toast.
                foreach (GroupListDataModel DInsessionlist in tempInsessionCollection)
                {
                    int ComleteListViewerIndex = m_rpcViewer.ComleteListViewer.IndexOf(m_rpcViewer.ComleteListViewer.Where(p => p.MachineID == DInsessionlist.MachineID).FirstOrDefault());
                    if (ComleteListViewerIndex > -1 && ComleteListViewerIndex < m_rpcViewer.ComleteListViewer.Count)
                        m_rpcViewer.ComleteListViewer.RemoveAt(ComleteListViewerIndex);
                    m_rpcViewer.ComleteListViewer.Add(DInsessionlist);

                    int indexDsktopInsessionlist = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == DInsessionlist.MachineID).FirstOrDefault());
                    if (indexDsktopInsessionlist > -1 && indexDsktopInsessionlist < InsessionList.Count)
                        InsessionList.RemoveAt(indexDsktopInsessionlist);
                    InsessionList.Add(DInsessionlist);

                    int indexDsktopOnlinelist = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == DInsessionlist.MachineID).FirstOrDefault());
                    if (indexDsktopOnlinelist > -1 && indexDsktopOnlinelist < OnlineList.Count)
                        OnlineList.RemoveAt(indexDsktopOnlinelist);

                    int indexDOfflinelist = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == DInsessionlist.MachineID).FirstOrDefault());
                    if (indexDOfflinelist > -1 && indexDOfflinelist < OfflineList.Count)
                        OfflineList.RemoveAt(indexDOfflinelist);
                }

                //remove duplicates from complete, offlin, online, insession list if in other list
                foreach (GroupListDataModel Tofflinelist in tempOfflineCollection)
                {
                    // Offline rows are appended to ComleteListViewer and OfflineList after the
                    // machine is removed from the online and in-session lists.
                    int ComleteListViewerIndex = m_rpcViewer.ComleteListViewer.IndexOf(m_rpcViewer.ComleteListViewer.Where(p => p.MachineID == Tofflinelist.MachineID).FirstOrDefault());
                    if (ComleteListViewerIndex > -1 && ComleteListViewerIndex < m_rpcViewer.ComleteListViewer.Count)
                        m_rpcViewer.ComleteListViewer.RemoveAt(ComleteListViewerIndex);
                    m_rpcViewer.ComleteListViewer.Add(Tofflinelist);

                    int indexDOfflinelist = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == Tofflinelist.MachineID).FirstOrDefault());
                    if (indexDOfflinelist > -1 && indexDOfflinelist < OfflineList.Count)
                        OfflineList.RemoveAt(indexDOfflinelist);
                    OfflineList.Add(Tofflinelist);

                    int indexDsktopInsessionlist = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == Tofflinelist.MachineID).FirstOrDefault());
                    if (indexDsktopInsessionlist > -1 && indexDsktopInsessionlist < InsessionList.Count)
                        InsessionList.RemoveAt(indexDsktopInsessionlist);

                    int indexDsktopOnlinelist = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == Tofflinelist.MachineID).FirstOrDefault());
                    if (indexDsktopOnlinelist > -1 && indexDsktopOnlinelist < OnlineList.Count)
                        OnlineList.RemoveAt(indexDsktopOnlinelist);
                    isOfflineListModified = true;
                }

                // Self online rows are merged after the others and inserted at index 0 of
                // ComleteListViewer and OnlineList instead of appended, so the local computer
                // comes first.
                foreach (GroupListDataModel SOnlinelist in tempSelfOnlineCollection)
                {
                    int ComleteListViewerIndex = m_rpcViewer.ComleteListViewer.IndexOf(m_rpcViewer.ComleteListViewer.Where(p => p.MachineID == SOnlinelist.MachineID).FirstOrDefault());
                    if (ComleteListViewerIndex > -1 && ComleteListViewerIndex < m_rpcViewer.ComleteListViewer.Count)
                        m_rpcViewer.ComleteListViewer.RemoveAt(ComleteListViewerIndex);
                    m_rpcViewer.ComleteListViewer.Insert(0, SOnlinelist);

                    int indexDsktopOnlinelist = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == SOnlinelist.MachineID).FirstOrDefault());
                    if (indexDsktopOnlinelist > -1 && indexDsktopOnlinelist < OnlineList.Count)
                        OnlineList.RemoveAt(indexDsktopOnlinelist);
                    OnlineList.Insert(0, SOnlinelist);

                    int indexDsktopInsessionlist = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == SOnlinelist.MachineID).FirstOrDefault());
                    if (indexDsktopInsessionlist > -1 && indexDsktopInsessionlist < InsessionList.Count)
                        InsessionList.RemoveAt(indexDsktopInsessionlist);

                    int indexDOfflinelist = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == SOnlinelist.MachineID).FirstOrDefault());
                    if (indexDOfflinelist > -1 && indexDOfflinelist < OfflineList.Count)
                        OfflineList.RemoveAt(indexDOfflinelist);
                    isOnlineListModified = true;
                }

                // Self in-session rows follow the ordinary in-session pattern and are appended,
                // not inserted at the front.
                foreach (GroupListDataModel SInsessionlist in tempSelfInsessionCollection)
                {
                    int ComleteListViewerIndex = m_rpcViewer.ComleteListViewer.IndexOf(m_rpcViewer.ComleteListViewer.Where(p => p.MachineID == SInsessionlist.MachineID).FirstOrDefault());
                    if (ComleteListViewerIndex > -1 && ComleteListViewerIndex < m_rpcViewer.ComleteListViewer.Count)
                        m_rpcViewer.ComleteListViewer.RemoveAt(ComleteListViewerIndex);
                    m_rpcViewer.ComleteListViewer.Add(SInsessionlist);

                    int indexDsktopInsessionlist = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == SInsessionlist.MachineID).FirstOrDefault());
                    if (indexDsktopInsessionlist > -1 && indexDsktopInsessionlist < InsessionList.Count)
                        InsessionList.RemoveAt(indexDsktopInsessionlist);
                    InsessionList.Add(SInsessionlist);

                    int indexDsktopOnlinelist = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == SInsessionlist.MachineID).FirstOrDefault());
                    if (indexDsktopOnlinelist > -1 && indexDsktopOnlinelist < OnlineList.Count)
                        OnlineList.RemoveAt(indexDsktopOnlinelist);

                    int indexDOfflinelist = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == SInsessionlist.MachineID).FirstOrDefault());
                    if (indexDOfflinelist > -1 && indexDOfflinelist < OfflineList.Count)
                        OfflineList.RemoveAt(indexDOfflinelist);
                }

                #endregion

                //Bind list to datagrid
                HostListView.ItemsSource = null;
                try
                {
                    // CompleteHostList is rebuilt from scratch on every refresh. It holds the
                    // online rows sorted by MachineName, then InsessionList and OfflineList in
                    // their current order, with newly merged rows at the end of each.
                    CompleteHostList.Clear();
                    List<GroupListDataModel> sortOnlinelist = OnlineList.OrderBy(x => x.MachineName).ToList();
                    try
                    {
                        // The self row is found by its exact ConnectionStatus text and moved to
                        // index 0 after sorting, so it leads even when another name sorts first.
                        // If no self row exists, the sorted order is kept.
                        var selfComputerDetails = sortOnlinelist.FirstOrDefault(kvp => kvp.ConnectionStatus == "You’re on this computer!");
                        if (selfComputerDetails != null)
                        {
                            sortOnlinelist.Remove(selfComputerDetails);
                            sortOnlinelist.Insert(0, selfComputerDetails);
                        }
                    }
                    catch(System.Exception ex) { RPCSuiteLog.WriteLogFile("Exception in Onlinelist sorting [" + ex.ToString() +"]"); }
                    CompleteHostList.AddRange(sortOnlinelist);
                    CompleteHostList.AddRange(InsessionList);
                    CompleteHostList.AddRange(OfflineList);
                    // Runs only for IsUser sessions on a free plan. Each pass touches rows whose
                    // ArrowIcon is the dropdown image, which this method sets only on online rows.
                    // In-session rows built here keep their own DisplayState, and the self row's
                    // state stays collapsed.
                    if (App.IsUser && IsFreeUser())
                    {
                        CompleteHostList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png").ToList().ForEach(x =>
                        {
                            if (x.MachineStatus == 1)
                                x.DisplayState = "Online";
                        });
                        CompleteHostList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png").ToList().ForEach(x =>
                        {
                            if (x.MachineStatus == 2)
                                x.DisplayState = "In Session";
                        });
                        CompleteHostList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png").ToList().ForEach(x =>
                        {
                            if (x.MachineStatus == 2)
                                x.StateColour = Blue;
                        });
                        CompleteHostList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png").ToList().ForEach(x =>
                        {
                            if (x.ConnectionStatus == "You’re on this computer!")
                                x.ShowState = System.Windows.Visibility.Collapsed;
                        });
                    }
                    // Clears the status text and collapses the arrow for rows whose MachineName
                    // exactly equals strMachineName. The match is case-sensitive, and every match
                    // is changed, not just the first.
                    if (!string.IsNullOrEmpty(strMachineName))
                    {
                        //selected remove computer request
                        CompleteHostList.Where(x => x.MachineName == strMachineName).ToList().ForEach(x => x.ConnectionStatus = string.Empty);
                        CompleteHostList.Where(x => x.MachineName == strMachineName).ToList().ForEach(x => x.ShowArrowIcon = System.Windows.Visibility.Collapsed);
                        RPCSuiteLog.WriteLogFile("Collapsing allow/deny message and close icon");
                    }

                    // The empty-list and setup placeholders are hidden whenever the rebuild gets
                    // this far, even if the lists are empty.
                    EmptyList.Visibility = System.Windows.Visibility.Collapsed;
                    SetupUAccessForNoHost.Visibility = System.Windows.Visibility.Collapsed;
                    SetupUAccessForNoHostGroup.Visibility = System.Windows.Visibility.Collapsed;

                    // The search box text is lowercased before UpdateFinalUI gets it.
                    string txtSearch = treeSearchBox.Text.ToLower();
                    UpdateFinalUI(txtSearch);

                    string msg = string.Empty;
                    string Hostname = string.Empty;

                    // Names longer than 10 characters are cut to 9 plus "...". For example,
                    // "WORKSTATION01" becomes "WORKSTATI...", while a 10-character name is shown
                    // whole.
                    if (strRemoteHostName.Length > 10)
                        Hostname = strRemoteHostName.Substring(0, 9) + "...";
                    else
                        Hostname = strRemoteHostName;

                    // Offline is tested second, so when both flags are set the toast says "is
                    // Offline." The name used is the last host parsed, which need not be the one
                    // whose status changed.
                    if (isOnlineListModified)
                    {
                        msg = Hostname + " is Online.";
                    }
                    if (isOfflineListModified)
                    {
                        msg = Hostname + " is Offline.";
                    }
                    // With Notify set to "1", a worker thread creates and shows the toast through
                    // Dispatcher.Invoke, because WPF windows belong to the UI thread. The worker
                    // then waits 7000 ms off the UI thread and closes the toast the same way. The
                    // 10 ms sleep on the calling thread happens whether or not a toast was
                    // started.
                    if (ini.Read("Notify", "General Settings") == "1")
                    {
                        if (!String.IsNullOrEmpty(msg))
                        {
                            Thread t1 = new Thread(() =>
                            {
                                ToastPopUp_New popUp = null;
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                                {
                                    popUp = new ToastPopUp_New(string.Empty, msg, NotificationType.Information, true, false);
                                    popUp.Show();
                                }));

                                Thread.Sleep(7000);
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                                {
                                    popUp.Close();
                                    popUp = null;
                                }));
                            });
                            t1.Start();
                        }
                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex) { }
            }
            catch (Exception ex) { }
            // Reached after normal completion and after any exception swallowed by the outer
            // catch, clearing the flag set at the start.
            App.isRefreshActive = false;
        }
}
}
