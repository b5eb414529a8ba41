/*
 * Plain data classes for scheduler JSON, filled by Newtonsoft.Json from broker responses and event
 * payloads. The two response wrappers map lowercase keys to PascalCase properties through
 * JsonProperty. All other classes use snake_case property names that match the JSON keys directly;
 * Json.NET also accepts keys that differ only in case. The scheduler API code reads the wrappers
 * and then flattens ResourceDetails and SchedulerDetails into ResourceSchedulerGroup rows for
 * display.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GalviRio
{
    /// <summary>
    /// Holds only op and type, the two fields that ResourceCUD and SchedulerCUD also begin with.
    /// </summary>
    public class SchedulerEvent
    {
        public string op { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// Puts the resource identity and all its settings at one level; it matches ResourceSettings
    /// except that it adds description and identity fields and lacks resource_status.
    /// </summary>
    public class ResourceCUD
    {
        public string op { get; set; }
        public string type { get; set; }
        public string resource_unique_id { get; set; }
        public string resource_name { get; set; }
        public bool connection_pool { get; set; }
        public int allow_access_loggedin_user_timeout_minutes { get; set; }
        public bool bhs_bri_insession { get; set; }
        public bool logout_user_ondisconnect { get; set; }
        public bool schedule_connection_pool { get; set; }
        public int lock_screen_user_logout_timeout_minutes { get; set; }
        public bool lock_screen_user_logout { get; set; }
        public int logout_user_ondisconnect_timeout_minutes { get; set; }
        public bool exclusive_access { get; set; }
        public string resource_description { get; set; }
        public bool concurent_access { get; set; }
        public bool allow_access_loggedin_user { get; set; }
    }

    /// <summary>
    /// Combines schedule identity, raw server times and the scheduler settings at one level, and
    /// nests the related resource under resource_info.
    /// </summary>
    public class SchedulerCUD
    {
        public string op { get; set; }
        public string type { get; set; }
        public string scheduler_name { get; set; }
        public string scheduler_unique_id { get; set; }
        public string resource_unique_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string scheduled_start_time { get; set; }
        public string scheduled_end_time { get; set; }
        public int allow_access_loggedin_user_timeout_minutes { get; set; }
        public bool bhs_bri_insession { get; set; }
        public bool logout_user_ondisconnect { get; set; }
        public bool schedule_connection_pool { get; set; }
        public int lock_screen_user_logout_timeout_minutes { get; set; }
        public bool lock_screen_user_logout { get; set; }
        public bool session_disconnect_on_schedule_end { get; set; }
        public int logout_user_ondisconnect_timeout_minutes { get; set; }
        public bool concurent_access { get; set; }
        public string scheduler_description { get; set; }
        public bool allow_access_loggedin_user { get; set; }
        public int notify_user_before_session_end_minutes { get; set; }
        public ResourceInfoScheduler resource_info { get; set; }
    }


    /// <summary>
    /// Pairs a resource's identity with its settings inside a scheduler payload.
    /// </summary>
    public class ResourceInfoScheduler
    {
        public ResourceDetails scheduleResourceInfo { get; set; }
        public ResourceSettings scheduleResourceSettings { get; set; }
    }

    /// <summary>
    /// The caller processes the message only when Status equals the exact string "OK"; here message
    /// is a single object holding both lists.
    /// </summary>
    public class SchedulerResourceResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public SchedulerResourceMessage Message { get; set; }
    }

    public class SchedulerResourceMessage
    {
        [JsonProperty("resource_list")]
        public ResourceDetails[] ResourceList { get; set; }

        [JsonProperty("scheduler_list")]
        public SchedulerDetails[] SchedulerList { get; set; }

        [JsonProperty("usertimezone")]
        public Usertimezone UserTimeZone { get; set; }
    }

    /// <summary>
    /// Unlike SchedulerResourceResponse, message is an array; the web-launcher path reads only its
    /// first element.
    /// </summary>
    public class SchedulerResourceWebLauncherResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public SchedulerResourceWebLauncherMessage[] Message { get; set; }
    }

    /// <summary>
    /// The first four fields are typed object, so any JSON value type deserializes into them; the
    /// caller reads only scheduleInfo, resourceSetting, scheduleSetting and userTimeZone.
    /// </summary>
    public class SchedulerResourceWebLauncherMessage
    {
        public object token { get; set; }
        public object proxy_topic { get; set; }
        public object resource_unique_id { get; set; }
        public object schedule_unique_id { get; set; }
        public SchedulerDetails scheduleInfo { get; set; }
        public ResourceSettings resourceSetting { get; set; }
        public SchedulerSettings scheduleSetting { get; set; }
        public Usertimezone userTimeZone { get; set; }
    }

    /// <summary>
    /// schedule_unique_ids links this resource to SchedulerDetails.scheduler_unique_id values; ids
    /// with no matching scheduler are skipped when groups are built.
    /// </summary>
    public class ResourceDetails
    {
        public string resource_unique_id { get; set; }
        public string resource_name { get; set; }
        public List<string> schedule_unique_ids { get; set; }
        public ResourceSettings resource_settings { get; set; }
    }

    #region ResourceSettings

    public class ResourceSettings
    {
        public bool connection_pool { get; set; }
        public bool exclusive_access { get; set; }
        public bool schedule_connection_pool { get; set; }
        public bool concurent_access { get; set; }
        public bool allow_access_loggedin_user { get; set; }
        public int allow_access_loggedin_user_timeout_minutes { get; set; }
        public bool bhs_bri_insession { get; set; }
        public bool logout_user_ondisconnect { get; set; }
        public int logout_user_ondisconnect_timeout_minutes { get; set; }
        public bool lock_screen_user_logout { get; set; }
        public int lock_screen_user_logout_timeout_minutes { get; set; }
        public bool resource_status { get; set; }
    }

    #endregion


    #region SchedulerDetails
    /// <summary>
    /// The two scheduled_*_time fields come from the server. The *_local fields are filled on the
    /// client by converting those times with the user's offset.
    /// </summary>
    public class SchedulerDetails
    {
        public string scheduler_unique_id { get; set; }
        public string scheduler_name { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string scheduled_start_time { get; set; }
        public string scheduled_end_time { get; set; }
        public string scheduled_start_time_local { get; set; }
        public string scheduled_end_time_local { get; set; }
        public SchedulerSettings scheduler_settings { get; set; }
    }

    public class SchedulerSettings
    {
        public bool session_disconnect_on_schedule_end { get; set; }
        public int notify_user_before_session_end_minutes { get; set; }
        public bool schedule_connection_pool { get; set; }
        public bool concurent_access { get; set; }
        public bool allow_access_loggedin_user { get; set; }
        public int allow_access_loggedin_user_timeout_minutes { get; set; }
        public bool bhs_bri_insession { get; set; }
        public bool logout_user_ondisconnect { get; set; }
        public int logout_user_ondisconnect_timeout_minutes { get; set; }
        public bool lock_screen_user_logout { get; set; }
        public int lock_screen_user_logout_timeout_minutes { get; set; }
        public bool schedule_status { get; set; }
    }

    /// <summary>
    /// The scheduler API code reads only offset from this class and treats a missing offset as an
    /// empty string.
    /// </summary>
    public class Usertimezone
    {
        public string offset { get; set; }
        public string user_timezone_id { get; set; }
        public string timezone_id { get; set; }
        public string region_name { get; set; }
        public string time_zone { get; set; }
        public string region_code { get; set; }
    }


    /// <summary>
    /// One display row pairing a resource with one of its schedulers. index is 1-based in build
    /// order on the broker path and stays 0 on the web-launcher path. groupname and schedulertime
    /// are derived after the other fields are set.
    /// </summary>
    public class ResourceSchedulerGroup
    {
        public string resource_unique_id { get; set; }
        public string resource_name { get; set; }
        public ResourceSettings resource_settings { get; set; }
        public string scheduler_unique_id { get; set; }
        public string scheduler_name { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string scheduled_start_time { get; set; }
        public string scheduled_end_time { get; set; }
        public string scheduled_start_time_local { get; set; }
        public string scheduled_end_time_local { get; set; }
        public string groupname { get; set; }
        public string schedulertime { get; set; }
        public SchedulerSettings scheduler_settings { get; set; }
        public int index { get; set; }
    }

    #endregion

}
