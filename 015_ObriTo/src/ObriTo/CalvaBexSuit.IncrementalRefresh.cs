/*
 * Applies an incremental host update, given as a JSON object, to the window's host lists and then
 * refreshes the view from them. ExecuteIncRefresh first compares the "requested_user" value with
 * the stored account. On a mismatch it restarts the web socket thread and stops. Otherwise each
 * entry of "host_details" becomes a GroupListDataModel in one of four temporary lists, chosen by
 * its host_status and by whether it matches this machine, and each entry is then moved into
 * OnlineList, InsessionList or OfflineList after its MachineID is removed from the other two.
 * CompleteHostList is rebuilt in online, in-session, offline order, the UI is updated through the
 * dispatcher, and an optional notification names the last host parsed.
 */
using Microsoft.Win32;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WF = System.Windows.Forms;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs the whole update on the calling thread and returns nothing. Exceptions that escape
        /// the inner handlers are swallowed by the outer catch. A malformed payload therefore
        /// leaves the lists in whatever state they reached. App.AWLAllowed and
        /// App.bAllowWindowsLogin are reset on entry and set again only when a qualifying host or
        /// this machine is found, so they reflect only the payload just processed.
        /// </summary>
        public void ExecuteIncRefresh(string json)
        {
            try
            {
                // Both App flags are cleared before parsing. App.AWLAllowed is set again only by a
                // host that passes the plan, OS, status and version checks further down.
                // App.bAllowWindowsLogin is set again only when a host is recognised as this
                // machine. If the method returns early on a user mismatch, both stay cleared.
                App.AWLAllowed = string.Empty;
                App.bAllowWindowsLogin = false;
                HandleRequestToBringIntoView = true;
                // HostName is declared outside the host loop, so after the loop it holds the name
                // of the last host parsed. The notification at the end builds its message from
                // that value, not from the hosts that changed.
                string HostName = string.Empty;
                // Go by the code, not the names, for these lists. SelfComputer holds this machine
                // when it is online, and Online holds this machine when it is in session.
                // InSession holds other online hosts (MachineStatus 1) and other in-session hosts
                // (MachineStatus 2), and Offline holds offline hosts.
                List<GroupListDataModel> SelfComputer = new List<GroupListDataModel>();
                List<GroupListDataModel> Online = new List<GroupListDataModel>();
                List<GroupListDataModel> Offline = new List<GroupListDataModel>();
                List<GroupListDataModel> InSession = new List<GroupListDataModel>();
                List<GroupListDataModel> AWLInCompatible = new List<GroupListDataModel>();

                // hostDesc is filled from the stored host descriptions. It is later looked up by
                // host name for a saved key, and by host name plus "OSUser" or "OSPass" for saved
                // credentials.
                Dictionary<string, string> hostDesc = new Dictionary<string, string>();
                CommonUtilityFunctions.ReadHostDescriptionsXML(out hostDesc);

                IniFileForUnicode ini1 = new IniFileForUnicode("HostDesc.ini");
                string AccountId = "";
                // AccountId and DesktopIconClick are both read as "Username", from the
                // "RegSettings" and "DesktopIconClick" sections. A host counts as this machine
                // only when these two match after trimming, together with the service settings and
                // the machine ID.
                AccountId = ini.Read("Username", "RegSettings");
                string Description = ini1.ReadUnicodeData("Host Description", "RegSettings");

                string DesktopIconClick = ini.Read("Username", "DesktopIconClick");
                string mid = string.Empty;
                // mid is the ID compared with each host's machine_id. The "ID" setting is used
                // when it is non-blank after trimming. Otherwise
                // SetupProductTypeMapping.GetMACAddress supplies the value and is passed the
                // current empty string.
                if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                    mid = SetupProductTypeMapping.GetMACAddress(mid);
                else
                    mid = ini.Read("ID", "General Settings").Trim();

                // MaxJsonLength is raised to Int32.MaxValue so a large host list does not hit the
                // serializer's default length limit. DeserializeObject turns a JSON object into a
                // Dictionary<string, object> and a JSON array into object[], and the casts below
                // depend on this. If the top-level value is not an object, the foreach cast fails
                // and the outer catch ends the method.
                var json_serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var routes_list = (System.Collections.ICollection)json_serializer.DeserializeObject(json);
                object val = new object();
                // hostCount is the length of the host_details array. It stays 0 when the key is
                // missing or the array is empty, which skips parsing but still runs the merge and
                // UI steps with empty temporary lists. If host_details is not an array, the cast
                // throws into the outer catch.
                int hostCount = 0;

                // Keys are matched case-insensitively through ToLower, and only "host_details" and
                // "requested_user" are acted on. Hosts are processed after this loop, so the user
                // check returns before any host is parsed, whichever key comes first in the JSON.
                foreach (KeyValuePair<string, object> kvp in routes_list)
                {
                    if (kvp.Key.ToLower() == "host_details")
                    {
                        val = kvp.Value;
                        hostCount = ((object[])(kvp.Value)).Length;
                    }
                    else if (kvp.Key.ToLower() == "requested_user")
                    {
                        // The expected account comes from RPCSettings.ini. The user name read from
                        // "Username" in "DesktopIconClick" is itself passed as the key, with "AT"
                        // as the section.
                        string requestedUser = kvp.Value.ToString();
                        IniFile cfg = new IniFile("RPCSettings.ini");
                        string desktopIconClick = cfg?.Read("Username", "DesktopIconClick");
                        string accId = cfg?.Read(desktopIconClick, "AT");
                        // Only users and super admins are checked; for other roles a different
                        // requested_user is accepted. Both sides are trimmed and string.Compare is
                        // case-sensitive here, so "ABC" and "abc" count as different and trigger
                        // the restart. If the "AT" entry reads as null, Trim throws and the outer
                        // catch ends the method.
                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            if (string.Compare(requestedUser.Trim(), accId.Trim()) != 0)
                            {
                                RPCSuiteLog.WriteLogFile("Logged in user and broker response user different");

                                try
                                {
                                    // A restart thread that is still alive is aborted before a new
                                    // one is created, so only one RestartWebSocket thread runs at
                                    // a time. The new thread is set to STA before Start, because
                                    // an apartment state can only be set before a thread starts.
                                    if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                                    {
                                        RestartWebSocketThread.Abort();
                                    }

                                    RestartWebSocketThread = new Thread(RestartWebSocket);
                                    RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                                    RestartWebSocketThread.Start();
                                }
                                catch (Exception ex1)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ DorefreshIncremental[" + ex1.ToString() + "]");
                                }
                                // Returning here skips host parsing, list merging and all UI
                                // updates. The current lists stay as they were before this call.
                                return;
                            }
                        }
                    }
                }

                // val starts as a non-null placeholder, so hostCount alone decides whether parsing
                // runs.
                if (val != null && hostCount > 0)
                {
                    // A single HostDetail is reused for every host, and its fields are overwritten
                    // host by host. Fields assigned only when their key is present, such as
                    // group_info and the viewer times, keep the previous host's value when the key
                    // is absent. This method adds hd to no list.
                    HostDetail hd = new HostDetail();
                    for (int i = 0; i < (hostCount); i++)
                    {
                        // nVal is the icon index passed to GetMachineIcon and is compared with 5
                        // for the file-transfer button. It stays 0 unless host_os is "2", "3", "4"
                        // or "6".
                        int nVal = 0;
                        // Each host is parsed inside its own try, so a host with a bad field is
                        // logged and skipped while the loop moves to the next index. host_name,
                        // username, host_os_version, version, machine_id, host_os, host_status and
                        // wol are required. When any of them is absent, TryGetValue leaves the out
                        // value null and the following ToString throws.
                        try
                        {
                            var dictionary = ((object[])val)[i];
                            int count = ((System.Collections.Generic.Dictionary<string, object>)dictionary).Count;

                            object Flag5 = new object();
                            string newFlag5 = string.Empty;
                            // flag5 is read with both a presence check and a null check, so
                            // newFlag5 is empty for a missing or null value and this step never
                            // throws.
                            if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("flag5", out Flag5) && Flag5 != null)
                            {
                                newFlag5 = Flag5?.ToString();
                            }

                            // TryGetValue sets Flag5 to null when the key is absent, so the
                            // checked newFlag5 is stored instead.
                            hd.flag5 = newFlag5;

                            object HostNameVal = new object();
                            string finalHostNm = string.Empty;
                            ((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("host_name", out HostNameVal);
                            // When flag5 is "1", the displayed name is host_name passed through
                            // Utilities.ConvertFromBase64. Otherwise host_name is used unchanged.
                            // hd.host_name below always keeps the raw value, while HostName and
                            // finalHostNm hold the displayed one.
                            if (newFlag5 == "1")
                            {
                                HostName = finalHostNm = Utilities.ConvertFromBase64(HostNameVal.ToString(), "0");
                            }
                            else
                            {
                                HostName = finalHostNm = HostNameVal.ToString();
                            }

                            hd.host_name = HostNameVal.ToString();

                            // username becomes UserTopic on every list entry built for this host.
                            object UsernameVal = new object();
                            string Username = string.Empty;
                            ((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("username", out UsernameVal);
                            Username = UsernameVal.ToString();

                            hd.username = UsernameVal.ToString();

                            object HostOSVersionVal = new object();
                            string HostOSVersion = string.Empty;
                            ((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("host_os_version", out HostOSVersionVal);
                            HostOSVersion = HostOSVersionVal.ToString();

                            hd.host_os_version = HostOSVersionVal.ToString();

                            object Version = new object();
                            string hostVersion = string.Empty;
                            ((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("version", out Version);
                            hostVersion = Version.ToString();

                            hd.version = Version.ToString();
                            // hVersion is the version string with its dots removed, read as one
                            // integer, so "7.6.34" gives 7634. A version that does not parse is
                            // logged and leaves hVersion at 0. That 0 is then passed to the
                            // feature checks on m_rpcViewer.
                            int hVersion = 0;
                            try
                            {
                                hVersion = Convert.ToInt32(hostVersion.Replace(".", ""));
                            }
                            catch (Exception ex1)
                            {
                                RPCSuiteLog.WriteLogFile("Couldnot convert version: " + ex1.Message);
                            }

                            // machine_id drives self detection, the duplicate checks on the
                            // temporary lists and every match in the merge below.
                            object MachineIDVal = new object();
                            string MachineID = string.Empty;
                            ((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("machine_id", out MachineIDVal);
                            MachineID = MachineIDVal.ToString();

                            hd.machine_id = MachineIDVal.ToString();

                            #region group_info
                            object GropuID = new object();
                            string GroupIDval = string.Empty;
                            try
                            {
                                // group_info falls back to "-1" when it is present but null or
                                // empty; when the key is absent, GroupIDval stays an empty string.
                                // For a null value, GroupIDval is already "-1" when
                                // GropuID.ToString() for hd.group_info throws into the empty
                                // catch, so the host still gets "-1".
                                if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("group_info", out GropuID))
                                {
                                    if (string.IsNullOrEmpty(GropuID?.ToString()))
                                    {
                                        GroupIDval = "-1";
                                    }
                                    else
                                    {
                                        GroupIDval = GropuID.ToString();
                                    }
                                    hd.group_info = GropuID.ToString();
                                }
                            }
                            catch (Exception) { }
                            #endregion group_info

                            object HostOSVal = new object();
                            string HostOS = string.Empty;
                            // MachineOS keeps the host_os code for "2", "3", "4" and "6", and is 1
                            // for any other value, including "1" and "5". nVal is that code minus
                            // one for the four matched codes and 0 otherwise. For example, host_os
                            // "6" gives MachineOS 6 and nVal 5.
                            int MachineOS = 1;
                            ((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("host_os", out HostOSVal);
                            HostOS = HostOSVal.ToString();

                            hd.host_os = HostOSVal.ToString();
                            if (HostOS.Trim().Equals("2"))
                            {
                                MachineOS = 2;
                                nVal = 1; //Mac
                            }
                            else if (HostOS.Trim().Equals("3"))
                            {
                                MachineOS = 3;
                                nVal = 2; //Linux
                            }
                            else if (HostOS.Trim().Equals("4"))
                            {
                                MachineOS = 4;
                                nVal = 3; //Android
                            }
                            else if (HostOS.Trim().Equals("6"))
                            {
                                MachineOS = 6;
                                nVal = 5; //IOS
                            }

                            // host_status is compared after Trim in the branches below, so " 1"
                            // counts as "1".
                            object HostStatus = new object();
                            string machineStat = string.Empty;
                            ((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("host_status", out HostStatus);
                            machineStat = HostStatus.ToString();

                            hd.host_status = HostStatus.ToString();

                            object wolVal = new object();
                            string wol = string.Empty;
                            ((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("wol", out wolVal);
                            wol = wolVal.ToString();

                            hd.wol = wolVal.ToString();

                            #region block access
                            object block = new object();
                            string blockString = string.Empty;
                            // block, host_ip, proxy and flag1 are read with a presence check.
                            // Their hd fields are set from the checked strings, which stay empty
                            // when the key is absent.
                            if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("block", out block))
                            {
                                blockString = block.ToString();
                            }

                            hd.block = blockString;
                            #endregion block access

                            #region HostIP
                            object hostIP = new object();
                            string machineIP = string.Empty;
                            if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("host_ip", out hostIP))
                            {
                                machineIP = hostIP.ToString();
                            }

                            hd.host_ip = machineIP;
                            #endregion

                            #region Host Proxy
                            object hProxy = new object();
                            string machineProxy = string.Empty;
                            if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("proxy", out hProxy))
                            {
                                machineProxy = hProxy.ToString();
                            }

                            hd.proxy = machineProxy;
                            #endregion

                            #region password allowed?
                            object allowPasswordChangeValue = new object();
                            string AllowPasswordChange = string.Empty;
                            if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("flag1", out allowPasswordChangeValue))
                            {
                                AllowPasswordChange = allowPasswordChangeValue.ToString();
                            }

                            hd.flag1 = AllowPasswordChange;
                            #endregion

                            #region public ip
                            object publicIpValue = new object();
                            string flag2Val = string.Empty;
                            // flag2 and flag4 are checked for null as well as for presence. block,
                            // host_ip, proxy, flag1 and flag3 are checked for presence only, so a
                            // present null value for one of those throws on ToString and the host
                            // is skipped.
                            if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("flag2", out publicIpValue) && publicIpValue != null)
                            {
                                flag2Val = publicIpValue?.ToString();
                            }

                            hd.flag2 = flag2Val;
                            #endregion

                            #region AWL
                            object awlValue = new object();
                            string AWL = string.Empty;

                            // flag3 becomes AWL. AWL drives the enterprise propagation below and
                            // the AWL setting written for this machine. It also decides whether
                            // saved OS credentials are kept for other online hosts.
                            if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("flag3", out awlValue))
                            {
                                AWL = awlValue.ToString();
                            }

                            hd.flag3 = AWL;
                            #endregion

                            // Propagation applies only on the enterprise plan, for host_os "1" or
                            // "2", and for a host whose host_status is anything but "0".
                            // App.UserTypePlanDescription is lowercased before comparing, so its
                            // case does not matter.
                            if (App.UserTypePlanDescription.ToLower() == "enterprise")
                            {
                                if(hd.host_os == "1" || hd.host_os == "2")
                                {
                                    if(hd.host_status != "0")
                                    {
                                        bool vMinAWLVersion = false;
                                        // Each dot-separated part must be numeric, or
                                        // Convert.ToInt32 throws. The minor and build parts are
                                        // read only when needed, so "8" alone passes, while "7.6"
                                        // with no build part throws when the build is read. Any
                                        // such throw goes to the per-host catch, which skips the
                                        // rest of this host.
                                        int[] winVersionSplit = hd.version.Split('.').Select(n => Convert.ToInt32(n)).ToArray();
                                        // The minimum is 7.6 plus build 34 or higher on Windows or
                                        // build 26 or higher on Mac; any later minor or major
                                        // version qualifies. For example, 7.6.34 qualifies on
                                        // Windows and 7.6.30 does not.
                                        if (winVersionSplit[0] > 7 || (winVersionSplit[0] == 7 && winVersionSplit[1] > 6))
                                            vMinAWLVersion = true;
                                        else if (winVersionSplit[0] == 7 && winVersionSplit[1] == 6)
                                        {
                                            if ( hd.host_os == "1" && winVersionSplit[2] >= 34) //Windows
                                                vMinAWLVersion = true;
                                            if (hd.host_os == "2" && winVersionSplit[2] >= 26) //Mac
                                                vMinAWLVersion = true;
                                        }

                                        // When AWL is non-empty and the version qualifies,
                                        // App.AWLAllowed takes the host's AWL. Every group child
                                        // in Ent_ObsColGrpHostListData whose AllowWindowsLogin is
                                        // exactly "0" or "1" is set to it, and children with other
                                        // or empty values are left alone. This runs per host, so
                                        // the last qualifying host in the array decides the final
                                        // values.
                                        if ((!string.IsNullOrEmpty(AWL)) && vMinAWLVersion)
                                        {
                                            App.AWLAllowed = AWL;
                                            Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                                            {
                                                x.Children.ToList().Where(y => !string.IsNullOrEmpty(y.AllowWindowsLogin)).ToList().ForEach(z => 
                                                {
                                                    if(z.AllowWindowsLogin == "0" || z.AllowWindowsLogin == "1")
                                                    {
                                                        z.AllowWindowsLogin = AWL;
                                                    }
                                                });
                                            });
                                        }
                                    }
                                }
                            }

                            #region survey
                            // flag4Val becomes MachineEthernetID on every list entry built below.
                            object val4 = new object();
                            string flag4Val = string.Empty;
                            if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("flag4", out val4) && val4 != null)
                            {
                                flag4Val = val4?.ToString();
                            }

                            hd.flag4 = flag4Val;
                            #endregion

                            #region statistics
                            object sessionCloseTimeValue = new object();
                            object lastSessionTimeValue = new object();
                            string viewer_session_close_time = string.Empty;
                            string viewer_last_session_time = string.Empty;
                            // The viewer times are optional. A missing key leaves the string
                            // empty, and that empty string is what GetFormattedDateTime and
                            // GetDateFormateForHRATime receive. A null value throws into the empty
                            // catch instead of skipping the host, and the string that failed stays
                            // empty.
                            try
                            {
                                if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("viewer_session_close_time", out sessionCloseTimeValue))
                                {
                                    viewer_session_close_time = sessionCloseTimeValue.ToString();
                                    hd.viewer_session_close_time = sessionCloseTimeValue.ToString();
                                }
                                if (((System.Collections.Generic.Dictionary<string, object>)dictionary).TryGetValue("viewer_last_session_time", out lastSessionTimeValue))
                                {
                                    viewer_last_session_time = lastSessionTimeValue.ToString();
                                    hd.viewer_last_session_time = lastSessionTimeValue.ToString();
                                }
                            }
                            catch (Exception) { }
                            #endregion

                            // host_status "1", "2" and "0" give MachineStatus 1, 2 and 0 in the
                            // branches below. Any other value matches no branch, and the host is
                            // added to no list.
                            if (machineStat.Trim().Equals("1"))
                            {
                                // The host counts as this machine only when all of these hold
                                // after trimming: ServiceType is "2" or "3", ServiceStarted is
                                // "1", the RegSettings user equals the DesktopIconClick user, and
                                // mid equals machine_id. A matching host gets the self entry and
                                // skips the generic online entry through the continue below. A
                                // host that does not match falls through to the generic entry.
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && AccountId.Trim() == DesktopIconClick.Trim() && mid.Trim() == MachineID.Trim())
                                    {
                                        // The self entry hides its connection status and its
                                        // connect and file-transfer buttons, and shows the self
                                        // marker. The sorting and free-user steps later search for
                                        // this exact ConnectionStatus text, so a change to the
                                        // text must be made in all three places.
                                        GroupListDataModel SelfOnlineHost = new GroupListDataModel();
                                        SelfOnlineHost.MachineIcon = GetMachineIcon(nVal, 1);
                                        SelfOnlineHost.GridBgColour = "#FFFFFF";
                                        SelfOnlineHost.ConnectionStatus = "You’re on this computer!";
                                        SelfOnlineHost.ConnectionStatusColor = Blue;
                                        SelfOnlineHost.SelfComputerGridHeight = 32;
                                        SelfOnlineHost.MachineNameMargin = new Thickness(64, -20, 0, 0);
                                        // SupportsIntegratedSound and AllowRename come from
                                        // m_rpcViewer checks on hVersion and MachineOS. A version
                                        // that failed to parse is therefore checked as 0.
                                        SelfOnlineHost.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(hVersion, MachineOS);
                                        SelfOnlineHost.HostVersion = hostVersion;
                                        SelfOnlineHost.UserTopic = Username;
                                        SelfOnlineHost.AllowRename = m_rpcViewer.CheckForRenameSupport(hVersion, MachineOS);
                                        SelfOnlineHost.ShowConnectionStatus = Visibility.Collapsed;
                                        SelfOnlineHost.SelfComputer = Visibility.Visible;
                                        // App.bAllowWindowsLogin is set as soon as this machine is
                                        // found online or in session, whatever its AWL value.
                                        App.bAllowWindowsLogin = true;
                                        SelfOnlineHost.MachineName = HostName;
                                        SelfOnlineHost.HostOSDetail = HostOSVersion;
                                        SelfOnlineHost.IsOnline = true;
                                        SelfOnlineHost.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                        SelfOnlineHost.ShowArrowIcon = Visibility.Collapsed;
                                        SelfOnlineHost.MachineStatus = 1;
                                        SelfOnlineHost.MachineID = MachineID;
                                        SelfOnlineHost.MachineOS = MachineOS;
                                        SelfOnlineHost.HostIPAddress = machineIP;
                                        SelfOnlineHost.BlockMessage = blockString;
                                        SelfOnlineHost.AllowPasswordChange = AllowPasswordChange;
                                        SelfOnlineHost.Flag5 = newFlag5;
                                        SelfOnlineHost.AllowWindowsLogin = AWL;
                                        SelfOnlineHost.group_info = GroupIDval;
                                        SelfOnlineHost.HostPublicIP = flag2Val;
                                        SelfOnlineHost.MachineEthernetID = flag4Val;
                                        // The start time and the recent-access time both come from
                                        // viewer_last_session_time, and the end time comes from
                                        // viewer_session_close_time. Empty strings are passed on
                                        // when those keys are absent.
                                        SelfOnlineHost.HostLastAccessStartTime = GetFormattedDateTime(viewer_last_session_time);
                                        SelfOnlineHost.HostLastAccessEndTime = GetFormattedDateTime(viewer_session_close_time);
                                        SelfOnlineHost.HostRecentAccessTime = GetDateFormateForHRATime(viewer_last_session_time);

                                        // The key button shows only when password change is "1"
                                        // and the user is not both App.IsUser and IsFreeUser(). It
                                        // is hidden again for the team, consumer/soho, consumer
                                        // and soho plans. The plan is read as plan_desc from the
                                        // section named by the current user and compared in lower
                                        // case.
                                        if (AllowPasswordChange == "1")
                                        {
                                            if (!App.IsUser || !IsFreeUser())
                                            {
                                                SelfOnlineHost.ShowSelfKeyButton = Visibility.Visible;
                                                string DesktopiconClick = ini.Read("Username", "DesktopIconClick");
                                                string UserTypePlanDesc = ini.Read("plan_desc", DesktopiconClick);
                                                if (UserTypePlanDesc.ToLower() == "team" || UserTypePlanDesc.ToLower() == "consumer/soho" || UserTypePlanDesc.ToLower() == "consumer" || UserTypePlanDesc.ToLower() == "soho")
                                                {
                                                    SelfOnlineHost.ShowSelfKeyButton = Visibility.Collapsed;
                                                }
                                            }
                                        }
                                        else
                                            SelfOnlineHost.ShowSelfKeyButton = Visibility.Collapsed;

                                        // AWL "1" is stored for the current user. The JSON codec
                                        // setting is turned on only for the CalvaBex product, while
                                        // the setting is turned off for every product.
                                        if (AWL == "1")
                                        {
                                            string DesktopIconClickUserName = ini.Read("Username", "DesktopIconClick");
                                            ini.Write(DesktopIconClickUserName, "1", "AWL");
                                            if ("CalvaBex" == App.ProductName)
                                                CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                                        }
                                        else
                                        {
                                            // Any AWL other than "1", including an empty or
                                            // missing flag3, takes this branch.
                                            string DesktopIconClickUserName = ini.Read("Username", "DesktopIconClick");
                                            ini.Write(DesktopIconClickUserName, "0", "AWL");
                                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                                            RPCSuiteLog.WriteLogFile("UpdateJsonSettingEnableWindowsAuthentication case 15: false");
                                        }

                                        SelfOnlineHost.ShowConnectButton = Visibility.Collapsed;
                                        SelfOnlineHost.ShowFTButton = Visibility.Collapsed;
                                        SelfOnlineHost.HostProxyAddress = machineProxy;

                                        // For nVal 5 (host_os "6") the file-transfer button is set
                                        // to Hidden, which in WPF keeps its layout space, instead
                                        // of Collapsed, which removes it. The same rule is applied
                                        // to the in-session self entry and to online and offline
                                        // hosts.
                                        if (nVal == 5)
                                        {
                                            SelfOnlineHost.ShowFTButton = Visibility.Hidden;
                                        }

                                        // The MachineID check keeps only the first entry when the
                                        // array repeats a machine_id. The same check guards each
                                        // of the other temporary lists.
                                        if (!SelfComputer.Any(a => a.MachineID == SelfOnlineHost.MachineID))
                                        {
                                            SelfComputer.Add(SelfOnlineHost);
                                        }

                                        try
                                        {
                                            RPCSuiteLog.WriteLogFile("Self Computer - DorefreshForIncremental");
                                            // The tray icon state repeats the service test: 1 when
                                            // ServiceType is "2" or "3" and ServiceStarted is "1",
                                            // and 0 otherwise. Inside this branch those settings
                                            // were just read with those values. Failures here are
                                            // only logged and do not drop the self entry, which
                                            // was added above.
                                            if (notifyIcon != null)
                                            {
                                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                                {
                                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                                    {
                                                        notifyIcon.UpdateNotifyIcon(1); //Connected
                                                    }
                                                    else
                                                        notifyIcon.UpdateNotifyIcon(0);
                                                }
                                                else
                                                    notifyIcon.UpdateNotifyIcon(0);
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("Self Computer (notifyIcon != null) - DorefreshForIncremental");
                                            }
                                            // Editing in stickyNote is stopped whenever this
                                            // machine is seen online.
                                            if (stickyNote != null)
                                            {
                                                stickyNote.StopEditing();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception in - DorefreshForIncremental [" + ex.ToString() + "]");
                                        }

                                        // continue skips the generic entry, so in this pass this
                                        // machine appears only in SelfComputer.
                                        continue;
                                    }
                                }

                                // Other online hosts get MachineStatus 1 and go into InSession.
                                // The merge later selects them by that status and moves them to
                                // OnlineList.
                                GroupListDataModel OnlineHost = new GroupListDataModel();
                                OnlineHost.MachineIcon = GetMachineIcon(nVal, 1);
                                OnlineHost.GridBgColour = "#FFFFFF";
                                OnlineHost.MachineName = HostName;
                                OnlineHost.IsOnline = true;
                                OnlineHost.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(hVersion, MachineOS);
                                OnlineHost.HostVersion = hostVersion;
                                OnlineHost.UserTopic = Username;
                                OnlineHost.HostOSDetail = HostOSVersion;
                                OnlineHost.AllowRename = m_rpcViewer.CheckForRenameSupport(hVersion, MachineOS);

                                // With RememberKey set to "1", a saved key is looked up by the
                                // displayed host name. An empty or missing value leaves HostKey
                                // unset.
                                if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                {
                                    string hKey = string.Empty;
                                    if (hostDesc.Count > 0)
                                    {
                                        hostDesc.TryGetValue(HostName, out hKey);
                                        if (!string.IsNullOrEmpty(hKey))
                                        {
                                            OnlineHost.HostKey = hKey;
                                        }
                                    }
                                }

                                // With SaveWinCred set to "1", saved credentials are looked up
                                // under the host name plus a suffix, so a host named PC1 uses
                                // PC1OSUser and PC1OSPass. These values are cleared again below
                                // unless AWL is "1".
                                if (ini.Read("SaveWinCred", "Advanced Settings") == "1")
                                {
                                    string osUser = string.Empty;
                                    string osPass = string.Empty;
                                    string osUserKey = HostName + "OSUser";
                                    string osPassKey = HostName + "OSPass";

                                    if (hostDesc.Count > 0)
                                    {
                                        hostDesc.TryGetValue(osUserKey, out osUser);
                                        if (!string.IsNullOrEmpty(osUser))
                                        {
                                            OnlineHost.HostOSUser = osUser;
                                        }

                                        hostDesc.TryGetValue(osPassKey, out osPass);
                                        if (!string.IsNullOrEmpty(osPass))
                                        {
                                            OnlineHost.HostOSPass = osPass;
                                        }
                                    }
                                }

                                OnlineHost.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                OnlineHost.ShowArrowIcon = Visibility.Collapsed;
                                OnlineHost.MachineStatus = 1;
                                OnlineHost.MachineOS = MachineOS;
                                OnlineHost.MachineID = MachineID;
                                OnlineHost.HostIPAddress = machineIP;
                                OnlineHost.AllowPasswordChange = AllowPasswordChange;
                                // GridHeight 32 and the top margin of -30 are the normal layout.
                                // The error case below changes them to 48 and -38 to make room for
                                // the error line.
                                OnlineHost.GridHeight = 32;
                                OnlineHost.ErrorHostKey = string.Empty;
                                OnlineHost.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                OnlineHost.AllowWindowsLogin = AWL;
                                OnlineHost.group_info = GroupIDval;
                                OnlineHost.HostPublicIP = flag2Val;
                                OnlineHost.MachineEthernetID = flag4Val;
                                OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(viewer_last_session_time);
                                OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(viewer_session_close_time);
                                OnlineHost.HostRecentAccessTime = GetDateFormateForHRATime(viewer_last_session_time);
                                OnlineHost.Flag5 = newFlag5;

                                // When password change is not "1", the key button is hidden. For
                                // anyone who is not App.IsUser, a background thread also removes
                                // the host's "APC" entry through DeleteHostDesc. The thread is
                                // started and not awaited, so the removal can finish after this
                                // method returns.
                                if (AllowPasswordChange != "1")
                                {
                                    OnlineHost.ShowKeyButton = Visibility.Collapsed;
                                    if (!App.IsUser)
                                    {
                                        new Thread(() =>
                                        {
                                            string fileName = "APC";
                                            CommonUtilityFunctions.DeleteHostDesc(OnlineHost.MachineName, fileName);
                                        }).Start();

                                    }
                                }
                                OnlineHost.HostProxyAddress = machineProxy;

                                // Unless AWL is "1", the credentials read above are cleared on the
                                // entry and a background thread removes the host's "AWL" entry.
                                // Saved OS credentials therefore survive only for hosts whose
                                // flag3 is "1".
                                if (AWL != "1")
                                {
                                    OnlineHost.HostOSUser = string.Empty;
                                    OnlineHost.HostOSPass = string.Empty;
                                    new Thread(() =>
                                    {
                                        string fileName = "AWL";
                                        CommonUtilityFunctions.DeleteHostDesc(OnlineHost.MachineName, fileName);
                                    }).Start();
                                }
                                // The condition does not depend on the host. A non-empty
                                // "connectedhost" setting in the "AWL" section together with
                                // App.showErrorMessage marks every generic online host in this
                                // pass with the error text.
                                if (!string.IsNullOrEmpty(ini.Read("connectedhost", "AWL")) && App.showErrorMessage)
                                {
                                    OnlineHost.ErrorHostKey = "Invalid username or password";
                                    OnlineHost.ShowErrorHostKey = Visibility.Visible;
                                    OnlineHost.GridHeight = 48;
                                    OnlineHost.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                }

                                if (nVal == 5)
                                {
                                    OnlineHost.ShowFTButton = Visibility.Hidden;
                                }

                                // The generic online host goes into InSession rather than Online;
                                // the merge below sorts it out by MachineStatus.
                                if (!InSession.Any(a => a.MachineID == OnlineHost.MachineID))
                                {
                                    InSession.Add(OnlineHost);
                                }

                            }
                            else if (machineStat.Trim().Equals("2"))
                            {
                                // This is the same self test as for online hosts. A match gives
                                // the in-session self entry, which is stored in the Online list
                                // and ends up in InsessionList.
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && AccountId.Trim() == DesktopIconClick.Trim() && mid.Trim() == MachineID.Trim())
                                    {
                                        // Unlike the online self entry, this one has IsOnline
                                        // false and MachineStatus 2. It sets no ArrowIcon,
                                        // AllowPasswordChange or AllowWindowsLogin, and it writes
                                        // no AWL setting.
                                        GroupListDataModel SelfInsessionHost = new GroupListDataModel();
                                        SelfInsessionHost.MachineIcon = GetMachineIcon(nVal, 2);
                                        SelfInsessionHost.GridBgColour = "#FFFFFF";
                                        SelfInsessionHost.ConnectionStatus = "You’re on this computer!";
                                        SelfInsessionHost.ConnectionStatusColor = Blue;
                                        SelfInsessionHost.SelfComputerGridHeight = 32;
                                        SelfInsessionHost.MachineNameMargin = new Thickness(64, -20, 0, 0);
                                        SelfInsessionHost.ShowConnectionStatus = Visibility.Collapsed;
                                        SelfInsessionHost.SelfComputer = Visibility.Visible;
                                        App.bAllowWindowsLogin = true;
                                        SelfInsessionHost.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(hVersion, MachineOS);
                                        SelfInsessionHost.HostVersion = hostVersion;
                                        SelfInsessionHost.HostOSDetail = HostOSVersion;
                                        SelfInsessionHost.UserTopic = Username;
                                        SelfInsessionHost.MachineName = HostName;
                                        SelfInsessionHost.IsOnline = false;
                                        SelfInsessionHost.ShowArrowIcon = Visibility.Collapsed;
                                        SelfInsessionHost.MachineStatus = 2;
                                        SelfInsessionHost.MachineID = MachineID;
                                        SelfInsessionHost.MachineOS = MachineOS;
                                        SelfInsessionHost.BlockMessage = blockString;
                                        SelfInsessionHost.HostProxyAddress = machineProxy;
                                        SelfInsessionHost.MachineEthernetID = flag4Val;
                                        SelfInsessionHost.group_info = GroupIDval;
                                        SelfInsessionHost.HostLastAccessStartTime = GetFormattedDateTime(viewer_last_session_time);
                                        SelfInsessionHost.HostLastAccessEndTime = GetFormattedDateTime(viewer_session_close_time);
                                        SelfInsessionHost.HostRecentAccessTime = GetDateFormateForHRATime(viewer_last_session_time);

                                        SelfInsessionHost.ShowConnectButton = Visibility.Collapsed;
                                        SelfInsessionHost.ShowFTButton = Visibility.Collapsed;
                                        SelfInsessionHost.Flag5 = newFlag5;
                                        if (nVal == 5)
                                        {
                                            SelfInsessionHost.ShowFTButton = Visibility.Hidden;
                                        }

                                        if (!Online.Any(a => a.MachineID == SelfInsessionHost.MachineID))
                                        {
                                            Online.Add(SelfInsessionHost);
                                        }

                                        // A stored ConnectAllowTime for this host name is cleared
                                        // whenever the host is in session, on both the self path
                                        // and the generic path.
                                        if (!String.IsNullOrEmpty(ini.Read("ConnectAllowTime", HostName)))
                                        {
                                            ini.Write("ConnectAllowTime", string.Empty, HostName);
                                        }

                                        continue;
                                    }
                                }

                                // Other in-session hosts get MachineStatus 2 and an end-session
                                // icon whose visibility comes from m_rpcViewer.CheckForEndSession.
                                // They share the InSession list with the online hosts.
                                GroupListDataModel InsessionHost = new GroupListDataModel();
                                if (!String.IsNullOrEmpty(ini.Read("ConnectAllowTime", HostName)))
                                {
                                    ini.Write("ConnectAllowTime", string.Empty, HostName);

                                }
                                InsessionHost.MachineIcon = GetMachineIcon(nVal, 2);
                                InsessionHost.GridBgColour = "#FFFFFF";
                                InsessionHost.MachineName = HostName;
                                InsessionHost.IsOnline = false;
                                InsessionHost.EndSessionIcon = "/Resources/endsession.png";
                                InsessionHost.ArrowToolTip = "End Session";
                                InsessionHost.ShowEndSession = m_rpcViewer.CheckForEndSession(hVersion, MachineOS);
                                InsessionHost.HostVersion = hostVersion;
                                InsessionHost.UserTopic = Username;
                                InsessionHost.MachineStatus = 2;
                                InsessionHost.HostOSDetail = HostOSVersion;
                                InsessionHost.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(hVersion, MachineOS);
                                InsessionHost.MachineOS = MachineOS;
                                InsessionHost.MachineID = MachineID;
                                InsessionHost.MachineEthernetID = flag4Val;
                                InsessionHost.HostProxyAddress = machineProxy;
                                InsessionHost.group_info = GroupIDval;
                                InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(viewer_last_session_time);
                                InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(viewer_session_close_time);
                                InsessionHost.HostRecentAccessTime = GetDateFormateForHRATime(viewer_last_session_time);
                                InsessionHost.Flag5 = newFlag5;

                                if (!InSession.Any(a => a.MachineID == InsessionHost.MachineID))
                                {
                                    InSession.Add(InsessionHost);
                                }

                            }
                            else if (machineStat.Trim().Equals("0"))
                            {
                                // Offline hosts have no self check, so this machine, when reported
                                // offline, is listed like any other offline host.
                                GroupListDataModel OfflineHost = new GroupListDataModel();
                                OfflineHost.MachineIcon = GetMachineIcon(nVal, 3);
                                OfflineHost.GridBgColour = "#FFFFFF";
                                OfflineHost.IsOnline = false;
                                OfflineHost.MachineName = HostName;
                                OfflineHost.ShowArrowIcon = Visibility.Collapsed;
                                OfflineHost.HostVersion = hostVersion;
                                OfflineHost.UserTopic = Username;
                                OfflineHost.MachineStatus = 0;
                                OfflineHost.HostOSDetail = HostOSVersion;
                                OfflineHost.MachineID = MachineID;
                                OfflineHost.MachineEthernetID = flag4Val;
                                OfflineHost.MachineOS = MachineOS;
                                OfflineHost.HDColour = "#8a8a8a";
                                OfflineHost.HostProxyAddress = machineProxy;
                                OfflineHost.BlockMessage = blockString;
                                OfflineHost.ShowConnectButton = Visibility.Collapsed;
                                OfflineHost.ShowFTButton = Visibility.Collapsed;
                                OfflineHost.group_info = GroupIDval;
                                OfflineHost.HostLastAccessStartTime = GetFormattedDateTime(viewer_last_session_time);
                                OfflineHost.HostLastAccessEndTime = GetFormattedDateTime(viewer_session_close_time);
                                OfflineHost.HostRecentAccessTime = GetDateFormateForHRATime(viewer_last_session_time);
                                OfflineHost.Flag5 = newFlag5;

                                // WOLEnabled is shown and WOLString is set only when the wol value
                                // is non-blank after trimming.
                                if (!string.IsNullOrEmpty(wol.Trim()))
                                {
                                    OfflineHost.WOLEnabled = Visibility.Visible;
                                    OfflineHost.WOLString = wol;
                                }

                                if (nVal == 5)
                                {
                                    OfflineHost.ShowFTButton = Visibility.Hidden;
                                }

                                if (!Offline.Any(a => a.MachineID == OfflineHost.MachineID))
                                {
                                    Offline.Add(OfflineHost);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failing host is logged and skipped. Entries already added to the
                            // temporary lists for earlier hosts are kept.
                            RPCSuiteLog.WriteLogFile("Exception @ ExecuteInc [" + ex.ToString() + "]");
                        }
                    }
                }

                // isOnline and isOffline only select the notification text at the end. They record
                // that some entry of that kind was merged, not which host it was.
                bool isOnline = false;
                bool isOffline = false;

                // Each status-1 entry replaces the first OnlineList entry with the same MachineID
                // and is appended at the end. It is also removed from InsessionList and
                // OfflineList. When nothing matches, IndexOf on the null from FirstOrDefault gives
                // -1 and the range check skips the removal. Only the first match in each list is
                // removed.
                foreach (GroupListDataModel DOnlinelist in InSession.Where(x => x.MachineStatus == 1))
                {
                    int index = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == DOnlinelist.MachineID).FirstOrDefault());
                    if (index > -1 && index < OnlineList.Count)
                        OnlineList.RemoveAt(index);
                    OnlineList.Add(DOnlinelist);

                    int index2 = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == DOnlinelist.MachineID).FirstOrDefault());
                    if (index2 > -1 && index2 < InsessionList.Count)
                        InsessionList.RemoveAt(index2);

                    int index3 = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == DOnlinelist.MachineID).FirstOrDefault());
                    if (index3 > -1 && index3 < OfflineList.Count)
                        OfflineList.RemoveAt(index3);

                    isOnline = true;
                }

                // Status-2 entries move into InsessionList the same way and leave OnlineList and
                // OfflineList. isOnline is not set for them.
                foreach (GroupListDataModel DInsessionlist in InSession.Where(x => x.MachineStatus == 2))
                {
                    int index2 = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == DInsessionlist.MachineID).FirstOrDefault());
                    if (index2 > -1 && index2 < InsessionList.Count)
                        InsessionList.RemoveAt(index2);
                    InsessionList.Add(DInsessionlist);

                    int index1 = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == DInsessionlist.MachineID).FirstOrDefault());
                    if (index1 > -1 && index1 < OnlineList.Count)
                        OnlineList.RemoveAt(index1);

                    int index3 = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == DInsessionlist.MachineID).FirstOrDefault());
                    if (index3 > -1 && index3 < OfflineList.Count)
                        OfflineList.RemoveAt(index3);
                }

                // Offline entries move into OfflineList, leave the other two lists and set
                // isOffline.
                foreach (GroupListDataModel Tofflinelist in Offline)
                {
                    int index3 = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == Tofflinelist.MachineID).FirstOrDefault());
                    if (index3 > -1 && index3 < OfflineList.Count)
                        OfflineList.RemoveAt(index3);

                    OfflineList.Add(Tofflinelist);

                    int index2 = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == Tofflinelist.MachineID).FirstOrDefault());
                    if (index2 > -1 && index2 < InsessionList.Count)
                        InsessionList.RemoveAt(index2);

                    int index1 = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == Tofflinelist.MachineID).FirstOrDefault());
                    if (index1 > -1 && index1 < OnlineList.Count)
                        OnlineList.RemoveAt(index1);

                    isOffline = true;
                }

                // This machine's online entry is inserted at index 0 of OnlineList instead of
                // appended, after its old position is removed.
                foreach (GroupListDataModel SOnlinelist in SelfComputer)
                {
                    int index1 = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == SOnlinelist.MachineID).FirstOrDefault());
                    if (index1 > -1 && index1 < OnlineList.Count)
                        OnlineList.RemoveAt(index1);

                    OnlineList.Insert(0, SOnlinelist);

                    int index2 = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == SOnlinelist.MachineID).FirstOrDefault());
                    if (index2 > -1 && index2 < InsessionList.Count)
                        InsessionList.RemoveAt(index2);

                    int index3 = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == SOnlinelist.MachineID).FirstOrDefault());
                    if (index3 > -1 && index3 < OfflineList.Count)
                        OfflineList.RemoveAt(index3);

                    isOnline = true;
                }

                // The in-session self entries, held in Online, are appended to InsessionList last.
                // The loop order matters: a MachineID found in more than one temporary list ends
                // up in the list of the last loop that handled it.
                foreach (GroupListDataModel SInsessionlist in Online)
                {
                    int index2 = InsessionList.IndexOf(InsessionList.Where(p => p.MachineID == SInsessionlist.MachineID).FirstOrDefault());
                    if (index2 > -1 && index2 < InsessionList.Count)
                        InsessionList.RemoveAt(index2);

                    InsessionList.Add(SInsessionlist);

                    int index1 = OnlineList.IndexOf(OnlineList.Where(p => p.MachineID == SInsessionlist.MachineID).FirstOrDefault());
                    if (index1 > -1 && index1 < OnlineList.Count)
                        OnlineList.RemoveAt(index1);

                    int index3 = OfflineList.IndexOf(OfflineList.Where(p => p.MachineID == SInsessionlist.MachineID).FirstOrDefault());
                    if (index3 > -1 && index3 < OfflineList.Count)
                        OfflineList.RemoveAt(index3);
                }
                try
                {
                    // searchText stays empty in the computers view and is taken from treeSearchBox
                    // in the group and user views inside the dispatcher call. Invoke runs
                    // synchronously, so the new value is set before UpdateFinalUI reads it.
                    string searchText = string.Empty;
                    CompleteHostList.Clear();
                    // OnlineList is sorted by MachineName with the default string comparer, and
                    // OrderBy is stable, so equal names keep their order. Sorting can move the
                    // self entry away from index 0, so it is found again by its status text and
                    // moved back to the front. Only the first match is moved, and a failure here
                    // is only logged.
                    var orderedOnlineList = OnlineList.OrderBy(x => x.MachineName).ToList();

                    try
                    {
                        var result = orderedOnlineList.FirstOrDefault(kvp => kvp.ConnectionStatus == "You’re on this computer!");
                        if(result != null)
                        {
                            orderedOnlineList.Remove(result);
                            orderedOnlineList.Insert(0, result);
                        }
                    }
                    catch(Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception in Onlinelist sorting [" + ex.ToString() + "]");
                    }
                    
                    // CompleteHostList is rebuilt from scratch: the sorted online entries first,
                    // then InsessionList and OfflineList in their current order.
                    CompleteHostList.AddRange(orderedOnlineList);
                    CompleteHostList.AddRange(InsessionList);
                    CompleteHostList.AddRange(OfflineList);

                    // For a user who is both App.IsUser and IsFreeUser(), entries with the
                    // dropdown ArrowIcon get a DisplayState text by MachineStatus. Status-2
                    // entries also get the Blue StateColour, and the self entry hides its state.
                    // Among the entries this method builds, only status-1 hosts and this machine's
                    // online entry set that ArrowIcon.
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
                                x.ShowState = Visibility.Collapsed;
                        });
                    }

                    // Invoke runs each lambda on the UI thread and waits for it to finish. The
                    // three placeholders are hidden first, and EmptyList is shown again below only
                    // when the loaded view has nothing to list.
                    Application.Current.Dispatcher.Invoke(() => EmptyList.Visibility = Visibility.Collapsed);
                    Application.Current.Dispatcher.Invoke(() => SetupUAccessForNoHost.Visibility = Visibility.Collapsed);
                    Application.Current.Dispatcher.Invoke(() => SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // LoadedView is compared with COMPUTERS, GROUPS and USERS. In any other
                        // view, CompleteHostList keeps the merged content and EmptyList stays
                        // hidden.
                        if (LoadedView == COMPUTERS)
                        {
                            if (CompleteHostList.Count == 0)
                            {
                                EmptyList.Visibility = Visibility.Visible;
                                EmptyList.Content = "No Computers to Display";
                            }
                        }
                        else if (LoadedView == GROUPS)
                        {
                            // In the group and user views, the list just built is discarded and
                            // replaced with the contents of HostList.
                            CompleteHostList.Clear();
                            CompleteHostList.AddRange(HostList);
                            if (CompleteHostList.Count == 0)
                            {
                                EmptyList.Visibility = Visibility.Visible;
                                EmptyList.Content = "No Computers in this Group";
                            }
                            searchText = treeSearchBox.Text;
                        }
                        else if (LoadedView == USERS)
                        {
                            CompleteHostList.Clear();
                            CompleteHostList.AddRange(HostList);
                            if (CompleteHostList.Count == 0)
                            {
                                EmptyList.Visibility = Visibility.Visible;
                                EmptyList.Content = "No Computers for this User";
                            }
                            searchText = treeSearchBox.Text;
                        }
                    });

                    // UpdateFinalUI is called once CompleteHostList has its final content, with
                    // the search text of the current view.
                    UpdateFinalUI(searchText);
                    #region Notification
                    // With Notify set to "1", one message names the last host parsed. A name
                    // longer than ten characters is cut to nine plus "...", so "WORKSTATION01"
                    // becomes "WORKSTATI...", while a ten-character name is kept whole.
                    if (ini.Read("Notify", "General Settings") == "1")
                    {
                        string msg = string.Empty;
                        string HostNewName;

                        if (HostName.Length > 10)
                        {
                            HostNewName = HostName.Substring(0, 9) + "...";
                        }
                        else
                        {
                            HostNewName = HostName;
                        }

                        if (isOnline)
                        {
                            msg = HostNewName + " is Online.";
                        }
                        // When both flags are set, the offline text wins because it is assigned
                        // last. When neither is set, msg stays empty and no notification is
                        // posted.
                        if (isOffline)
                        {
                            msg = HostNewName + " is Offline.";
                        }

                        if (!string.IsNullOrEmpty(msg))
                        {
                            // The notification is posted from a new thread through the dispatcher,
                            // so this method does not wait for it. It is skipped when
                            // App.LicenseType is "UC", and stickyNote is shown unless it is
                            // maximized.
                            new Thread(delegate ()
                            {
                                Application.Current.Dispatcher.Invoke(
                                  (Action)(() => {
                                      if (!(App.LicenseType == "UC"))
                                      {
                                          if (!(notificationText.Text == msg))
                                          {
                                              notificationText.Text = msg;
                                          }
                                          notificationText.Text = msg;
                                          if (stickyNote.WindowState != System.Windows.WindowState.Maximized)
                                          {
                                              stickyNote.Show();
                                          }
                                      }
                                  }));
                            }).Start();
                        }

                        // The short sleep runs on the calling thread after the notification thread
                        // has been started.
                        Thread.Sleep(10);
                    }
                    #endregion
                }
                catch (Exception ex) { }
            }
            catch (Exception ex) { }
        }
    }
}
