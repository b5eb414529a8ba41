/*
 * Deserializes the broker's host-list JSON and turns each host entry into a RemoteHostModel row
 * with an icon path. GetHostDetailsJsonData parses and screens the response.
 * PopulateCompleteHostListFromJson appends rows to lists the caller owns. ToRemoteHostModel
 * converts each host, and GetMachineIcon builds its icon path from the OS and status codes. The
 * row whose machine ID matches the ID in the INI general settings is marked as this computer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// A host list from the broker: the account's computers, the computers reached through a
    /// schedule, and the schedules that give access to them.
    /// </summary>
    public class HostsJsonData
    {
        /// <summary>
        /// The lower-case property names match the JSON keys directly.
        /// </summary>
        public string type { get; set; }
        public List<HostDetail> host_details { get; set; }
        public List<HostDetail> scheduler_host_details { get; set; }
        public List<SchedulerHostDetailJson> schedule_details { get; set; }
    }

    /// <summary>
    /// Turns broker host lists into the rows of the host list and picks their icons.
    /// </summary>
    public class PopulateListItems
    {
        static readonly PopulateListItems instance = new PopulateListItems();
        public static PopulateListItems GetInstance => instance;

        /// <summary>The list in the broker's JSON; null when it cannot be read.</summary>
        public HostsJsonData GetHostDetailsJsonData(string brokerResponseJson, bool isFullRefresh)
        {
            try
            {
                HostsJsonData data = JsonConvert.DeserializeObject<HostsJsonData>(brokerResponseJson);
                // This also holds when the JSON deserializes to null. A full refresh returns the
                // hostless data so the caller can still act on it, while an incremental one
                // returns null, just as a parse failure does. For example, an incremental
                // {"type":"x"} yields null.
                if (data?.host_details == null && data?.scheduler_host_details == null)
                {
                    Log.WriteLogFile((isFullRefresh ? "Full" : "Incremental") + " host list without hosts");
                    return isFullRefresh ? data : null;
                }
                return data;
            }
            catch (Exception ex)
            {
                // Any parse error gives null, so the caller cannot tell bad JSON from an empty
                // incremental list.
                Log.WriteLogFile("Ex @ GetHostDetailsJsonData [" + ex.Message + "]");
                return null;
            }
        }

        /// <summary>
        /// Fills the rows of the account's computers and of the scheduled ones, and hands on the
        /// schedules; isScheduleDetailsNull tells that the list carried no schedules.
        /// </summary>
        public void PopulateCompleteHostListFromJson(HostsJsonData data, ref List<RemoteHostModel> hostList, ref List<RemoteHostModel> schedulerHostList,
            ref List<SchedulerHostDetailJson> scheduleDetails, bool isFullRefresh, ref bool isScheduleDetailsNull)
        {
            // Read once per call and trimmed, so stray spaces in the INI value do not stop the
            // match.
            string selfMachineID = ConfigurationIniFile.GetInstance.Read("ID", IniSections.General_Settings).Trim();
            // The lists are only appended to, never cleared, so the caller must clear them before
            // a full rebuild. Null data adds nothing.
            foreach (HostDetail host in data?.host_details ?? new List<HostDetail>())
                hostList.Add(ToRemoteHostModel(host, selfMachineID));
            foreach (HostDetail host in data?.scheduler_host_details ?? new List<HostDetail>())
                schedulerHostList.Add(ToRemoteHostModel(host, selfMachineID));
            // Tells a missing schedule list apart from an empty one; an empty list leaves this
            // false.
            isScheduleDetailsNull = data?.schedule_details == null;
            if (data?.schedule_details != null)
                scheduleDetails.AddRange(data.schedule_details);
        }

        /// <summary>The row of one computer; this machine's own row shows as "self".</summary>
        public RemoteHostModel ToRemoteHostModel(HostDetail host, string selfMachineID)
        {
            // A missing or non-numeric value leaves 0, which OSName and StatusName map to
            // "unknown" and "offline" unless an enum member has that value.
            int.TryParse(host.host_os, out int hostOS);
            int.TryParse(host.host_status, out int hostStatus);
            // The ?? string.Empty substitutions keep every text property non-null for the
            // bindings.
            RemoteHostModel item = new RemoteHostModel(false)
            {
                MachineID = host.machine_id ?? string.Empty,
                HostName = host.host_name ?? string.Empty,
                UserName = host.username ?? string.Empty,
                HostOS = hostOS,
                HostOSVersion = host.host_os_version ?? string.Empty,
                Version = host.version ?? string.Empty,
                HostStatus = hostStatus,
                HostIPAddress = host.host_ip ?? string.Empty,
                GroupInfo = host.group_info ?? string.Empty,
                WakeOnLan = host.wol ?? string.Empty,
                BlockMessage = host.block ?? string.Empty,
                Proxy = host.proxy ?? string.Empty,
                Flag1 = host.flag1 ?? string.Empty,
                Flag2 = host.flag2 ?? string.Empty,
                Flag3 = host.flag3 ?? string.Empty,
                Flag4 = host.flag4 ?? string.Empty,
                Flag5 = host.flag5 ?? string.Empty,
                Flag6 = host.flag6 ?? string.Empty,
                Flag7 = host.flag7 ?? string.Empty,
                Flag8 = host.flag8 ?? string.Empty,
                Flag9 = host.flag9 ?? string.Empty,
                Flag10 = host.flag10 ?? string.Empty,
                Flag12 = host.flag12 ?? string.Empty,
                RemotedataStatus = host.remotedata_status ?? string.Empty,
                ShowSelfComputer = !string.IsNullOrEmpty(selfMachineID) && host.machine_id == selfMachineID ? Visibility.Visible : Visibility.Collapsed
            };
            // A missing or unparsable time leaves HostRecentAccessTime at its default. Parsing
            // uses the current culture.
            if (DateTime.TryParse(host.last_access_time, out DateTime lastAccess))
                item.HostRecentAccessTime = lastAccess;
            item.MachineIcon = GetMachineIcon(hostOS, hostStatus);
            return item;
        }

        /// <summary>The icon of a computer by OS and state, a resource path such as Resources/HostIcons/windows_online.png.</summary>
        public string GetMachineIcon(int hostOS, int hostStatus)
        {
            // Example: Mac with RemoteSessionRunning gives Resources/HostIcons/mac_insession.png.
            return "Resources/HostIcons/" + OSName(hostOS) + "_" + StatusName(hostStatus) + ".png";
        }

        /// <summary>The icon of a computer shared with this account.</summary>
        public string GetSharedComputerMachineIcon(int hostOS, int hostStatus)
        {
            // Example: Windows with an unrecognised status gives
            // Resources/HostIcons/windows_shared_offline.png.
            return "Resources/HostIcons/" + OSName(hostOS) + "_shared_" + StatusName(hostStatus) + ".png";
        }

        static string OSName(int hostOS)
        {
            switch (hostOS)
            {
                // Linux and Chrome are matched against HostMachineType and the others against
                // ActualHostOS, all compared as plain ints.
                case (int)ActualHostOS.Windows: return "windows";
                case (int)ActualHostOS.Mac: return "mac";
                case (int)ActualHostOS.iPhone: return "ios";
                case (int)HostMachineType.Linux: return "linux";
                case (int)HostMachineType.Chrome: return "chrome";
                case (int)ActualHostOS.Android: return "android";
                default: return "unknown";
            }
        }

        static string StatusName(int hostStatus)
        {
            switch (hostStatus)
            {
                case (int)RemoteHostStatus.Online: return "online";
                case (int)RemoteHostStatus.RemoteSessionRunning: return "insession";
                // Every status other than online and in session, including a failed parse, shows
                // the offline icon.
                default: return "offline";
            }
        }
    }
}
