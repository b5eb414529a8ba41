using System;
using System.Linq;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// The schedules ("resource_scheduler" groups) that give this account access to computers,
    /// as the main window holds them: lookups, and the settings a connection passes on.
    /// A schedule's own settings count; without them its resource's do.
    /// </summary>
    public class SchedulerListOperations
    {
        static readonly SchedulerListOperations instance = new SchedulerListOperations();
        public static SchedulerListOperations GetInstance => instance;

        public ResourceSchedulerGroup GetResourceSchedulerGroupItem(string resourceUid, string schedulerUid)
        {
            return RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.FirstOrDefault(x => x.resource_unique_id == resourceUid && x.scheduler_unique_id == schedulerUid);
        }

        /// <summary>The group of a "&lt;resource_uid&gt;_&lt;scheduler_uid&gt;" key.</summary>
        public ResourceSchedulerGroup GetResourceSchedulerGroupItem(string resourceSchedulerUid)
        {
            return RemotePCMainUI.GetInstance.ResourceSchedulerGroupList?.FirstOrDefault(x => x.resource_unique_id + "_" + x.scheduler_unique_id == resourceSchedulerUid);
        }

        ResourceSchedulerGroup GroupOf(RemoteHostModel host) => host == null ? null : GetResourceSchedulerGroupItem(host.ResourceUid, host.SchedulerUid);

        /// <summary>Whether a schedule lets the viewer connect while a user is signed in on the host.</summary>
        public bool AllowAccessLoggedInUser(RemoteHostModel host)
        {
            ResourceSchedulerGroup group = GroupOf(host);
            if (group == null)
                return true;
            return group.scheduler_settings?.allow_access_loggedin_user ?? group.resource_settings?.allow_access_loggedin_user ?? true;
        }

        /// <summary>The same rule, with the minutes the signed-in user is given (-1 when unknown).</summary>
        public bool GetAllowAccessLoggedInUserTimeout(RemoteHostModel host, ref int timeoutMinutes)
        {
            ResourceSchedulerGroup group = GroupOf(host);
            if (group == null)
                return true;
            timeoutMinutes = group.scheduler_settings?.allow_access_loggedin_user_timeout_minutes ?? group.resource_settings?.allow_access_loggedin_user_timeout_minutes ?? -1;
            return AllowAccessLoggedInUser(host);
        }

        /// <summary>The logout (lut) and lock-screen (lst) minutes of a schedule, empty when off.</summary>
        public void GetSchedulerDetailsForCodecMsgTo(RemoteHostModel host, ref string lut, ref string lst)
        {
            ResourceSchedulerGroup group = GroupOf(host);
            if (group == null)
                return;
            SchedulerSettings s = group.scheduler_settings;
            ResourceSettings r = group.resource_settings;
            bool logout = s?.logout_user_ondisconnect ?? r?.logout_user_ondisconnect ?? false;
            bool lockScreen = s?.lock_screen_user_logout ?? r?.lock_screen_user_logout ?? false;
            lut = logout ? (s?.logout_user_ondisconnect_timeout_minutes ?? r?.logout_user_ondisconnect_timeout_minutes ?? 0).ToString() : string.Empty;
            lst = lockScreen ? (s?.lock_screen_user_logout_timeout_minutes ?? r?.lock_screen_user_logout_timeout_minutes ?? 0).ToString() : string.Empty;
        }

        /// <summary>The schedule's values for the codec engine's command line ("1"/"0", local times, minutes).</summary>
        public void GetSchedulerDetailsForCodecCmdArgs(RemoteHostModel host, string policyUniqueId, ref string bhsBRIScheduledAccess, ref string scheduledStartTime,
            ref string scheduledEndTime, ref string sessionDisconnectOnScheduleEnd, ref string notifyUserBeforeSessionEnd)
        {
            ResourceSchedulerGroup group = GroupOf(host);
            if (group == null)
                return;
            SchedulerSettings s = group.scheduler_settings;
            bhsBRIScheduledAccess = (s?.bhs_bri_insession ?? group.resource_settings?.bhs_bri_insession ?? false) ? "1" : "0";
            scheduledStartTime = group.scheduled_start_time_local ?? group.scheduled_start_time ?? string.Empty;
            scheduledEndTime = group.scheduled_end_time_local ?? group.scheduled_end_time ?? string.Empty;
            sessionDisconnectOnScheduleEnd = s?.session_disconnect_on_schedule_end == true ? "1" : "0";
            notifyUserBeforeSessionEnd = (s?.notify_user_before_session_end_minutes ?? 0).ToString();
        }

        /// <summary>
        /// A schedule or resource was created, changed or deleted on the web: the schedules are
        /// fetched again, which rebuilds the scheduled list.
        /// </summary>
        public void UpdateSchedulerEventData(string eventJson)
        {
            try
            {
                SchedulerEvent schedulerEvent = JsonConvert.DeserializeObject<SchedulerEvent>(eventJson);
                Log.WriteLogFile("Scheduler event [" + schedulerEvent?.type + " " + schedulerEvent?.op + "]");
                RemotePCMainUI.GetInstance.CallGetSchedulerDetails(false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ UpdateSchedulerEventData [" + ex.Message + "]");
            }
        }
    }
}
