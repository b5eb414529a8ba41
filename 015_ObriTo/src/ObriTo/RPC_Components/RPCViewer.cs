using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using ObriTo.Common;

namespace ObriTo.RPC_Components
{
    /// <summary>
    /// The viewer side of the suite: logs in, turns the account's host list (host_details) into
    /// the online, in-session and offline lists, keeps the list of the last refresh, and tells
    /// which features a host's version supports.
    /// </summary>
    public class RPCViewer
    {
        public const int STATUS_ONLINE = 1;
        public const int STATUS_INSESSION = 2;

        private readonly RemotePCSuit mainWindow;
        public List<GroupListDataModel> ComleteListViewer = new List<GroupListDataModel>();
        public List<GroupListDataModel> OnlineListViewer = new List<GroupListDataModel>();
        public List<GroupListDataModel> InsessinListViewer = new List<GroupListDataModel>();
        public List<GroupListDataModel> OfflineListViewer = new List<GroupListDataModel>();

        public RPCViewer(RemotePCSuit mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        // Versions are compared as their digits ("7.6.49" is 7649); Mac (2) and Linux (6)
        // hosts number their versions apart from Windows (1).
        public bool CheckForSoundSupport(int version, int hostOS)
        {
            return (hostOS == 1 && version >= 7649) || (hostOS == 2 && version >= 7634);
        }

        public bool CheckForRenameSupport(int version, int hostOS)
        {
            return (hostOS == 1 && version >= 7500) || (hostOS == 2 && version >= 7500) || (hostOS == 6 && version >= 440);
        }

        public System.Windows.Visibility CheckForEndSession(int version, int hostOS)
        {
            return (hostOS == 1 && version >= 7500) || (hostOS == 2 && version >= 7500) || (hostOS == 6 && version >= 440) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public string GetMachineIcon(int machineType, int hostStatus)
        {
            return mainWindow.GetMachineIcon(machineType, hostStatus);
        }

        /// <summary>
        /// Logs in and fills the lists from the reply. 1: logged in; 0: refused; -1: no network.
        /// Without a password (a remembered sign-in) the saved access token ([AT] ViewerAT) is sent.
        /// </summary>
        public int LoginAndDisplayHostList(string machineID, string username, string password, ref List<GroupListDataModel> online, ref List<GroupListDataModel> inSession,
            ref List<GroupListDataModel> offline, ref bool isNewAccount, ref string currentHostList, string proxyUser, string proxyPassword, bool rememberMe, bool ssoLogin)
        {
            return Login(username, password, ref online, ref inSession, ref offline, ref isNewAccount, ref currentHostList);
        }

        /// <summary>
        /// Single sign-on: the same login with the access token that the sign-on gave this machine
        /// ([AT] ViewerAT) in place of a password.
        /// </summary>
        public int LoginAndDisplayHostListWithSSO(string machineID, string username, ref List<GroupListDataModel> online, ref List<GroupListDataModel> inSession,
            ref List<GroupListDataModel> offline, ref bool isNewAccount, ref string currentHostList, string computerName, string listType, bool freeTrialExpired, bool ssoLogin)
        {
            return Login(username, string.Empty, ref online, ref inSession, ref offline, ref isNewAccount, ref currentHostList);
        }

        private int Login(string username, string password, ref List<GroupListDataModel> online, ref List<GroupListDataModel> inSession,
            ref List<GroupListDataModel> offline, ref bool isNewAccount, ref string currentHostList)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string token = string.IsNullOrEmpty(password) ? ini.Read("ViewerAT", "AT") : string.Empty;
            ServerCommunicator server = new ServerCommunicator();
            string accessToken = string.Empty, response = string.Empty, status = string.Empty;
            if (!server.GetHostList(token, username, password, ref accessToken, ref response, ref status))
            {
                return response == "NO INTERNET" ? -1 : 0;
            }
            isNewAccount = ServerCommunicator.Field(response, "newuser") == "1";
            ini.Write("Username", username, "General Settings");
            ini.Write("ViewerAT", string.IsNullOrEmpty(accessToken) ? token : accessToken, "AT");
            // The account's proxy topic, which the group requests send, under the user's name.
            ini.Write(username, ServerCommunicator.Field(response, "proxy"), "AT");
            currentHostList = HostListJson(response);
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile(username)));
            File.WriteAllText(CacheFile(username), currentHostList);
            List<GroupListDataModel> complete = new List<GroupListDataModel>();
            Dictionary<string, string> changes = new Dictionary<string, string>();
            bool available = false, selfOnline = false, selfInSession = false;
            PopulateAndDisplayHostList(currentHostList, ref online, ref inSession, ref offline, ref complete, status, ref available, ref changes, ref selfOnline, ref selfInSession);
            return 1;
        }

        /// <summary>
        /// The host list part of a login reply: the JSON after its status lines.
        /// </summary>
        private static string HostListJson(string response)
        {
            int start = response.IndexOf('{');
            return start < 0 ? "{\"type\":\"host_details\",\"host_details\":[]}" : response.Substring(start);
        }

        /// <summary>
        /// The cache of the account's host list: Base64 of the user name, ".rpc", in the data folder.
        /// </summary>
        public static string CacheFile(string username)
        {
            return App.dataPath + Convert.ToBase64String(Encoding.UTF8.GetBytes(username)) + ".rpc";
        }

        /// <summary>
        /// Sorts the hosts of a host_details message (or of a login reply that ends with one) into the three lists (status 1 online, 2 in
        /// session, anything else offline) and the complete list; changes gets each host whose
        /// status differs from the previous refresh, and the self flags tell this computer's state.
        /// </summary>
        public void PopulateAndDisplayHostList(string hostListJson, ref List<GroupListDataModel> online, ref List<GroupListDataModel> inSession, ref List<GroupListDataModel> offline,
            ref List<GroupListDataModel> complete, string status, ref bool isHostAvailable, ref Dictionary<string, string> changes, ref bool selfOnline, ref bool selfInSession)
        {
            DeatilsOfHosts hosts = string.IsNullOrEmpty(hostListJson) ? null : JsonConvert.DeserializeObject<DeatilsOfHosts>(HostListJson(hostListJson));
            IniFile ini = new IniFile("RPCSettings.ini");
            // This computer's row is marked as the broker's update marks it (RemotePCSuit.ExecuteIncRefresh):
            // service type 2 or 3 and started, the account the desktop user, the machine id the stored ID or else the MAC address.
            string selfID = ini.Read("ID", "General Settings").Trim(), serviceType = ini.Read("ServiceType", "General Settings").Trim();
            selfID = selfID == string.Empty ? SetupProductTypeMapping.GetMACAddress(selfID) : selfID;
            bool selfRow = (serviceType == "2" || serviceType == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && ini.Read("Username", "RegSettings").Trim() == ini.Read("Username", "DesktopIconClick").Trim();
            bool rememberKey = ini.Read("RememberKey", "Advanced Settings") == "1", saveWinCred = ini.Read("SaveWinCred", "Advanced Settings") == "1";
            Dictionary<string, string> hostDesc;
            CommonUtilityFunctions.ReadHostDescriptionsXML(out hostDesc);
            Dictionary<string, int> previous = ComleteListViewer.Where(h => h.MachineID != null).GroupBy(h => h.MachineID).ToDictionary(g => g.Key, g => g.First().MachineStatus);
            online = new List<GroupListDataModel>();
            inSession = new List<GroupListDataModel>();
            offline = new List<GroupListDataModel>();
            selfOnline = selfInSession = false;
            foreach (HostDetail host in hosts?.host_details ?? new List<HostDetail>())
            {
                GroupListDataModel item = new GroupListDataModel();
                item.MachineID = host.machine_id;
                item.MachineName = host.flag5 == "1" ? Utilities.ConvertFromBase64(host.host_name, "0") : host.host_name;
                item.HostVersion = host.version;
                item.HostIPAddress = host.host_ip;
                // As the broker's update: empty when the key is missing, "-1" when its value is empty.
                item.group_info = host.group_info == string.Empty ? "-1" : host.group_info ?? string.Empty;
                int os, state, version;
                int.TryParse(host.host_os, out os);
                int.TryParse(host.host_status, out state);
                int.TryParse((host.version ?? string.Empty).Replace(".", ""), out version);
                item.MachineOS = os;
                item.MachineStatus = state;
                item.IsOnline = state == STATUS_ONLINE;
                // The rest as the broker's update fills a row (RemotePCSuit.ExecuteIncRefresh).
                item.MachineIcon = GetMachineIcon(os - 1, state == STATUS_ONLINE || state == STATUS_INSESSION ? state : 3);
                item.UserTopic = host.username;
                item.HostOSDetail = host.host_os_version;
                item.HostProxyAddress = host.proxy;
                item.HostPublicIP = host.flag2;
                item.MachineEthernetID = host.flag4;
                item.AllowPasswordChange = host.flag1;
                item.AllowWindowsLogin = host.flag3;
                item.Flag5 = host.flag5;
                item.BlockMessage = host.block;
                item.SupportsIntegratedSound = CheckForSoundSupport(version, os);
                item.AllowRename = state == STATUS_ONLINE && CheckForRenameSupport(version, os);
                item.ShowEndSession = state == STATUS_INSESSION ? CheckForEndSession(version, os) : System.Windows.Visibility.Collapsed;
                item.WOLEnabled = state != STATUS_ONLINE && state != STATUS_INSESSION && !string.IsNullOrWhiteSpace(host.wol) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                item.WOLString = host.wol ?? string.Empty;
                item.HostLastAccessStartTime = mainWindow.GetFormattedDateTime(host.viewer_last_session_time ?? string.Empty);
                item.HostLastAccessEndTime = mainWindow.GetFormattedDateTime(host.viewer_session_close_time ?? string.Empty);
                item.HostRecentAccessTime = mainWindow.GetDateFormateForHRATime(host.viewer_last_session_time ?? string.Empty);
                // Saved host keys and, with Windows login allowed, Windows credentials, by host name.
                string saved;
                if (rememberKey && hostDesc.TryGetValue(item.MachineName ?? string.Empty, out saved))
                {
                    item.HostKey = saved;
                }
                if (host.flag3 == "1" && saveWinCred)
                {
                    item.HostOSUser = hostDesc.TryGetValue(item.MachineName + "OSUser", out saved) ? saved : string.Empty;
                    item.HostOSPass = hostDesc.TryGetValue(item.MachineName + "OSPass", out saved) ? saved : string.Empty;
                }
                (state == STATUS_ONLINE ? online : state == STATUS_INSESSION ? inSession : offline).Add(item);
                if ((host.machine_id ?? string.Empty).Trim() == selfID)
                {
                    selfOnline = state == STATUS_ONLINE;
                    selfInSession = state == STATUS_INSESSION;
                    if (selfRow && (selfOnline || selfInSession))
                    {
                        item.ConnectionStatus = "You’re on this computer!";
                        item.ShowConnectionStatus = item.ShowEndSession = System.Windows.Visibility.Collapsed;
                        item.SelfComputer = System.Windows.Visibility.Visible;
                    }
                }
                int before;
                if (previous.TryGetValue(host.machine_id ?? string.Empty, out before) && before != state)
                {
                    changes[host.host_name ?? string.Empty] = host.host_status;
                }
            }
            complete = online.Concat(inSession).Concat(offline).ToList();
            isHostAvailable = complete.Count > 0;
            OnlineListViewer = online;
            InsessinListViewer = inSession;
            OfflineListViewer = offline;
            ComleteListViewer = new List<GroupListDataModel>(complete);
        }

        /// <summary>
        /// Re-reads the cached host list (kept current by the broker websocket) and reports the
        /// hosts whose status changed.
        /// </summary>
        public void AutoRefreshHostList(string machineID, ref List<GroupListDataModel> online, ref List<GroupListDataModel> inSession, ref List<GroupListDataModel> offline,
            ref List<GroupListDataModel> complete, ref bool refreshed, ref Dictionary<string, string> stateChanged, ref bool selfOnline, ref bool selfInSession)
        {
            string file = CacheFile(mainWindow.Username ?? string.Empty);
            refreshed = File.Exists(file);
            if (!refreshed)
            {
                return;
            }
            bool available = false;
            PopulateAndDisplayHostList(File.ReadAllText(file), ref online, ref inSession, ref offline, ref complete, string.Empty, ref available, ref stateChanged, ref selfOnline, ref selfInSession);
        }
    }
}
