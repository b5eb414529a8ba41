/*
 * Plain data shapes for policy JSON. RootPolicy wraps a status, a numeric code and a
 * PolicyMessage, and the PolicyMessage pairs a PolicyInfo header with the PolicySettings values.
 * The UPDATE and DELETE classes carry a policy_id and a type, and the UPDATE classes also carry
 * computer lists and a DeployementSettings block. Property names are spelled like the JSON keys
 * and have no attribute mapping, so renaming a property changes the key it matches.
 */
using System.Collections.Generic;

namespace GalviRio
{
    public class PolicyMessage
    {
        public PolicyInfo policyInfo { get; set; }
        public PolicySettings policySettings { get; set; }
    }

    /// <summary>
    /// Nine flat string members and no nested objects; none is initialised, so each is null until
    /// assigned.
    /// </summary>
    public class Flag12JsonClass
    {
        public string rs { get; set; }
        public string ls { get; set; }
        public string bri { get; set; }
        public string bhs { get; set; }
        public string ft { get; set; }
        public string uc { get; set; }
        public string ld { get; set; }
        public string vo { get; set; }
        public string sn { get; set; }
    }

    /// <summary>
    /// Uses public fields rather than properties, unlike the other classes here, so a serializer
    /// that handles only properties would skip message_type and details.
    /// </summary>
    public class Flag12updateclass
    {
        public string message_type;
        public Flag12msgdetails details;
    }

    /// <summary>
    /// Holds the single flag12 string that Flag12updateclass nests under details.
    /// </summary>
    public class Flag12msgdetails
    {
        public string flag12;
    }

    /// <summary>
    /// The dates stay strings, so filling this object does no date parsing or time-zone conversion.
    /// </summary>
    public class PolicyInfo
    {
        public string policy_unique_id { get; set; }
        public string policy_name { get; set; }
        public string policy_description { get; set; }
        public string created_date { get; set; }
        public string modified_date { get; set; }
    }

    /// <summary>
    /// Several settings come in pairs, an X_manage flag next to X, and the idle timeout and
    /// connection-request values each pair a status flag with minutes or a string. Policy_unique_id
    /// and deployement_id are the only members that DeployementSettings does not repeat.
    /// </summary>
    public class PolicySettings
    {
        public bool blank_host_screen_insession_manage { get; set; }
        public bool blank_host_screen_insession { get; set; }
        public bool idle_timeout_status { get; set; }
        public int idle_timeout_minutes { get; set; }
        public bool remote_sound_manage { get; set; }
        public bool remote_sound { get; set; }
        public bool hide_tray { get; set; }
        public bool lock_host_screen_onsession_end_manage { get; set; }
        public bool lock_host_screen_onsession_end { get; set; }
        public bool block_remote_input_manage { get; set; }
        public bool block_remote_input { get; set; }
        public bool file_transfer { get; set; }
        public bool copy_paste { get; set; }
        public string Policy_unique_id { get; set; }
        public string deployement_id { get; set; }
        public bool lock_remote_pc_name { get; set; }
        public bool lock_settings_admin_only { get; set; }
        public bool disable_remote_pc_shutdown { get; set; }
        public bool incoming_view_only_mode_manage { get; set; }
        public bool incoming_view_only_mode { get; set; }
        public bool remove_wallpaper_on_connect_manage { get; set; }
        public bool remove_wallpaper_on_connect { get; set; }
        public bool sync_with_os_hostname { get; set; }
        public bool con_req_permission_status { get; set; }
        public string con_req_permission { get; set; }
    }

    /// <summary>
    /// Top-level response: status and code sit beside message, so a caller can check them before
    /// reading message, which stays null if the JSON has no message.
    /// </summary>
    public class RootPolicy
    {
        public string status { get; set; }
        public int code { get; set; }
        public PolicyMessage message { get; set; }
    }

    /// <summary>
    /// Same as UPDATEPOLICYSETTINGS plus an unassigned_computers list; neither list is initialised,
    /// so each starts null rather than empty.
    /// </summary>
    public class UPDATEPOLICYSETTINGCOMPUTERS
    {
        public List<string> assigned_computers { get; set; }
        public List<string> unassigned_computers { get; set; }
        public DeployementSettings settings { get; set; }
        public string policy_id { get; set; }
        public string type { get; set; }
    }
    public class UPDATEPOLICYSETTINGS
    {
        public List<string> assigned_computers { get; set; }
        public DeployementSettings settings { get; set; }
        public string policy_id { get; set; }
        public string type { get; set; }
    }
    /// <summary>
    /// Repeats PolicySettings member for member, in a different order, except for its two id
    /// strings; a setting added to one class is not added to the other.
    /// </summary>
    public class DeployementSettings
    {
        public bool hide_tray { get; set; }
        public bool lock_host_screen_onsession_end_manage { get; set; }
        public bool lock_host_screen_onsession_end { get; set; }
        public bool blank_host_screen_insession_manage { get; set; }
        public bool blank_host_screen_insession { get; set; }
        public bool block_remote_input_manage { get; set; }
        public bool block_remote_input { get; set; }
        public bool idle_timeout_status { get; set; }
        public bool remote_sound_manage { get; set; }
        public bool remote_sound { get; set; }
        public int idle_timeout_minutes { get; set; }
        public bool file_transfer { get; set; }
        public bool copy_paste { get; set; }
        public bool lock_remote_pc_name { get; set; }
        public bool lock_settings_admin_only { get; set; }
        public bool disable_remote_pc_shutdown { get; set; }
        public bool incoming_view_only_mode_manage { get; set; }
        public bool incoming_view_only_mode { get; set; }
        public bool remove_wallpaper_on_connect_manage { get; set; }
        public bool remove_wallpaper_on_connect { get; set; }
        public bool sync_with_os_hostname { get; set; }
        public bool con_req_permission_status { get; set; }
        public string con_req_permission { get; set; }
    }      
    /// <summary>
    /// Carries only policy_id and type, with no settings and no computer lists.
    /// </summary>
    public class DELETEPOLICYSETTINGS
    {
        public string policy_id { get; set; }
        public string type { get; set; }
    }
}
