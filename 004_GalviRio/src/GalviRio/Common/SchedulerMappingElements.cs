using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GalviRio.Listing;

namespace GalviRio
{
    /// <summary>
    /// Groups the scheduled hosts (CompleteHostListScheduler) under their resource/schedule pairs
    /// (ResourceSchedulerGroupList), and converts schedule times between the admin's offset
    /// ("+05:30") and this machine's time zone.
    /// </summary>
    public class SchedulerMappingElements
    {
        static readonly SchedulerMappingElements instance = new SchedulerMappingElements();
        public static SchedulerMappingElements GetInstance => instance;
        static readonly object mappingLock = new object();

        public List<RemoteHostModel> MapComputersToResourceSchedulerGroup(bool RetainExpandedGroups = false, bool RetainSelectedItems = false)
        {
            List<RemoteHostModel> result = new List<RemoteHostModel>();
            try
            {
                lock (mappingLock)
                {
                    RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
                    HashSet<string> expanded = RetainExpandedGroups
                        ? new HashSet<string>(mainUI.RemoteHostObsColDataScheduler?.Where(g => g.IsGroupExpanded).Select(g => g.GroupInfo) ?? Enumerable.Empty<string>())
                        : new HashSet<string>();
                    HashSet<string> selected = RetainSelectedItems
                        ? new HashSet<string>(mainUI.RemoteHostObsColDataScheduler?.SelectMany(g => g.Children).Where(h => h.IsSelected).Select(h => h.ResourceSchedulerUid + "|" + h.MachineID) ?? Enumerable.Empty<string>())
                        : new HashSet<string>();
                    bool isFiltered = !string.IsNullOrEmpty(mainUI.SearchText) || mainUI.SchedulerFilteredTypes.Count > 0 || mainUI.SchedulerOSFilteredTypes.Count > 0
                        || mainUI.SchedulerDeviceFilteredTypes.Count > 0 || mainUI.SchedulerGroupFilteredTypes.Count > 0;

                    foreach (ResourceSchedulerGroup group in mainUI.ResourceSchedulerGroupList ?? new List<ResourceSchedulerGroup>())
                    {
                        string key = group.resource_unique_id + "_" + group.scheduler_unique_id;
                        List<RemoteHostModel> children = new List<RemoteHostModel>();
                        foreach (RemoteHostModel host in mainUI.CompleteHostListScheduler ?? new List<RemoteHostModel>())
                        {
                            if (host.ResourceSchedulerUid != key)
                                continue;
                            host.CurrentGroupName = group.groupname;
                            if (MappingElements.GetInstance.SearchAndTypeFilter(host, mainUI.SearchText, mainUI.SchedulerFilteredTypes, mainUI.SchedulerOSFilteredTypes, mainUI.SchedulerDeviceFilteredTypes, mainUI.SchedulerGroupFilteredTypes))
                            {
                                host.IsSelected = selected.Contains(host.ResourceSchedulerUid + "|" + host.MachineID);
                                children.Add(host);
                            }
                        }
                        if (isFiltered && children.Count == 0)
                            continue;
                        RemoteHostModel groupItem = MappingElements.GetInstance.PopulateGroupFromGroupID(
                            new GroupModel { TeamId = key, TeamName = group.groupname, Index = group.index },
                            new ObservableCollection<RemoteHostModel>(MappingElements.GetInstance.GetSortMachincesList(children)));
                        groupItem.ResourceSchedulerUid = key;
                        groupItem.IsGroupExpanded = expanded.Contains(key);
                        result.Add(groupItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E SchedulerMappingElements @ MapComputersToResourceSchedulerGroup : " + ex.ToString());
            }
            return result;
        }

        /// <summary>"resource - schedule", or the schedule name alone when the resource has none.</summary>
        public string GetSchedulerGroupName(ResourceSchedulerGroup group)
        {
            return string.IsNullOrEmpty(group.resource_name) ? group.scheduler_name : group.resource_name + " - " + group.scheduler_name;
        }

        /// <summary>"start - end" in local time.</summary>
        public string GetSchedulerTime(ResourceSchedulerGroup group)
        {
            return group.scheduled_start_time_local + " - " + group.scheduled_end_time_local;
        }

        public TimeZoneInfo GetCurrentTimeZone()
        {
            return TimeZoneInfo.Local;
        }

        /// <summary>
        /// A schedule time ("HH:mm") given at the admin's offset, in this machine's zone. With no
        /// offset, or a time that does not parse, the time is returned as it came.
        /// </summary>
        public string GetLocalSchedulerTime(string time, string offset, TimeZoneInfo currentTimeZone)
        {
            if (!TryParseOffset(offset, out TimeSpan adminOffset) || !TryParseTime(time, out TimeSpan timeOfDay))
                return time;
            DateTime utc = DateTime.SpecifyKind(DateTime.UtcNow.Date + timeOfDay - adminOffset, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utc, currentTimeZone).ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>The reverse of GetLocalSchedulerTime: a local "HH:mm" at the admin's offset.</summary>
        public string ConvertLocalTimeToOffset(string localTime, string offset, TimeZoneInfo currentTimeZone)
        {
            if (!TryParseOffset(offset, out TimeSpan adminOffset) || !TryParseTime(localTime, out TimeSpan timeOfDay))
                return localTime;
            DateTime local = DateTime.SpecifyKind(DateTime.Today + timeOfDay, DateTimeKind.Unspecified);
            DateTime utc = local - currentTimeZone.GetUtcOffset(local);
            return (utc + adminOffset).ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>Reads "+05:30", "-0400", "UTC+5" or "GMT-03:30".</summary>
        public static bool TryParseOffset(string offset, out TimeSpan value)
        {
            value = TimeSpan.Zero;
            Match m = Regex.Match(offset ?? string.Empty, @"([+-])\s*(\d{1,2})(?::?(\d{2}))?");
            if (!m.Success)
                return false;
            value = new TimeSpan(int.Parse(m.Groups[2].Value), m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0, 0);
            if (m.Groups[1].Value == "-")
                value = value.Negate();
            return true;
        }

        static bool TryParseTime(string time, out TimeSpan value)
        {
            value = TimeSpan.Zero;
            if (!DateTime.TryParseExact((time ?? string.Empty).Trim(), new[] { "HH:mm", "H:mm", "HH:mm:ss", "h:mm tt", "hh:mm tt" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed))
                return false;
            value = parsed.TimeOfDay;
            return true;
        }
    }

    /// <summary>
    /// Applies one broker change to the scheduled hosts: every schedule copy of the host takes the
    /// new attributes, keeping its own schedule keys, and the scheduler tree is redrawn.
    /// </summary>
    public class SchedulerIncremental
    {
        static readonly SchedulerIncremental instance = new SchedulerIncremental();
        public static SchedulerIncremental GetInstance => instance;

        public void ProcessIncrementalSchedulerHostChange(RemoteHostModel changed)
        {
            RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
            // A changed copy replaces the list, so a mapping that is reading the old one is not disturbed.
            List<RemoteHostModel> list = new List<RemoteHostModel>(mainUI.CompleteHostListScheduler ?? new List<RemoteHostModel>());
            for (int i = 0; i < list.Count; i++)
            {
                RemoteHostModel old = list[i];
                if (old.MachineID != changed.MachineID)
                    continue;
                RemoteHostModel copy = changed.DeepCopy();
                copy.SchedulerUid = old.SchedulerUid;
                copy.ResourceUid = old.ResourceUid;
                copy.ResourceSchedulerUid = old.ResourceSchedulerUid;
                copy.IsSchedulerItem = true;
                copy.IsSelected = old.IsSelected;
                list[i] = copy;
            }
            mainUI.CompleteHostListScheduler = list;
            mainUI.RefreshSchedulerHostTree();
        }

        /// <summary>Schedules were added or removed for these hosts: their schedule copies are rebuilt.</summary>
        public void UpdateListForMachinesAddedIncrementalRefreshScheduler(List<RemoteHostModel> hosts, List<SchedulerHostDetailJson> scheduleHostDetails)
        {
            RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
            HashSet<string> machineIds = new HashSet<string>(hosts.Select(h => h.MachineID));
            List<RemoteHostModel> list = (mainUI.CompleteHostListScheduler ?? new List<RemoteHostModel>()).Where(h => !machineIds.Contains(h.MachineID)).ToList();
            list.AddRange(mainUI.GetSchedulerCompleteHost(hosts, scheduleHostDetails));
            mainUI.CompleteHostListScheduler = list;
            mainUI.RefreshSchedulerHostTree();
        }
    }
}

namespace GalviRio.Listing
{
    /// <summary>
    /// Applies one broker change (a host changed, added or removed, or this PC going online or
    /// offline) to CompleteHostList and redraws the host tree. Changes go to a copy that then
    /// replaces the list, so a mapping that is reading the old list is not disturbed.
    /// </summary>
    public class Incremental
    {
        static readonly Incremental instance = new Incremental();
        public static Incremental GetInstance => instance;
        static readonly object listLock = new object();

        /// <summary>The host (same machine and owner) is replaced, or added when new.</summary>
        public void ProcessIncrementalHostChange(RemoteHostModel changed)
        {
            RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
            lock (listLock)
            {
                List<RemoteHostModel> list = new List<RemoteHostModel>(mainUI.CompleteHostList ?? new List<RemoteHostModel>());
                int index = list.FindIndex(h => h.MachineID == changed.MachineID && h.UserName == changed.UserName);
                if (index >= 0)
                {
                    changed.IsSelected = list[index].IsSelected;
                    list[index] = changed;
                }
                else
                {
                    list.Add(changed);
                }
                mainUI.CompleteHostList = list;
            }
            mainUI.RefreshHostTree();
        }

        /// <summary>Removes the machine; an empty proxy topic removes it under every owner.</summary>
        public void ProcessRemoveHost(string machineId, string proxyTopic)
        {
            RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
            lock (listLock)
            {
                List<RemoteHostModel> list = new List<RemoteHostModel>(mainUI.CompleteHostList ?? new List<RemoteHostModel>());
                list.RemoveAll(h => h.MachineID == machineId && (string.IsNullOrEmpty(proxyTopic) || h.UserName == proxyTopic));
                mainUI.CompleteHostList = list;
            }
            mainUI.RefreshHostTree();
        }

        /// <summary>Shows this PC online at once after it is configured, in the group named.</summary>
        public void ShowSelfMachineOnlineQuickly(bool isEntUser, string groupName)
        {
            RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
            foreach (RemoteHostModel host in SelfMachines())
            {
                host.HostStatus = (int)RemoteHostStatus.Online;
                if (isEntUser && !string.IsNullOrEmpty(groupName))
                {
                    GroupModel group = mainUI.GroupsList?.FirstOrDefault(g => g.TeamName == groupName);
                    if (group != null)
                        host.GroupInfo = group.TeamId;
                }
            }
            mainUI.RefreshHostTree();
        }

        public void ShowSelfMachineOfflineQuickly()
        {
            foreach (RemoteHostModel host in SelfMachines())
                host.HostStatus = (int)RemoteHostStatus.Offline;
            RemotePCMainUI.GetInstance.RefreshHostTree();
        }

        static List<RemoteHostModel> SelfMachines()
        {
            return RemotePCMainUI.GetInstance.CompleteHostList?.Where(h => h.ShowSelfComputer == System.Windows.Visibility.Visible).ToList() ?? new List<RemoteHostModel>();
        }
    }

    /// <summary>
    /// A group was added, renamed or deleted (websocket "update_group_details", or the service's
    /// group event): the group list is fetched again and the tree redrawn.
    /// </summary>
    public class GroupListOperations
    {
        static readonly GroupListOperations instance = new GroupListOperations();
        public static GroupListOperations GetInstance => instance;

        public void UpdateGroupDetails(string groupDetails, bool isFromService = false)
        {
            Log.WriteLogFile("UpdateGroupDetails (service: " + isFromService + ") [" + groupDetails + "]");
            bool redraw = true;
            using (GroupsAPICall groupsAPICall = new GroupsAPICall())
            {
                groupsAPICall.GetGroupListFromBroker(ref redraw);
            }
            if (redraw && !RemotePCMainUI.GetInstance.IsAnyHost())
                RemotePCMainUI.GetInstance.RefreshHostTree();
        }
    }
}
