/*
 * Message shapes for Newtonsoft.Json to fill. Property names match the message keys as they
 * arrive, and each scalar value, settings included, is kept as a string, so callers must parse it
 * themselves.
 */
namespace ZaldaRio
{
    /// <summary>
    /// A broker message: only its type is read first.
    /// </summary>
    public class WebsocketJson
    {
        public string type { get; set; }
        public string op { get; set; }
        public string msg { get; set; }
        public string account_type { get; set; }
        public string new_broker_server { get; set; }
        public string isenabled { get; set; }
        /// <summary>
        /// Each host stays a JObject, so its fields are read by key later rather than bound to a
        /// class here.
        /// </summary>
        public System.Collections.Generic.List<Newtonsoft.Json.Linq.JObject> host_details { get; set; }
    }

    /// <summary>
    /// The user's computer settings, as the web sends them.
    /// </summary>
    public class UserComputerSettingsJson
    {
        /// <summary>
        /// Carries the message type alongside the settings, like WebsocketJson.
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// Each setting arrives as text, for example "1" or "0", and is not turned into a bool.
        /// </summary>
        public string file_transfer { get; set; }
        public string concurrent_remote_sessions { get; set; }
        public string remote_print { get; set; }
        public string remote_reboot { get; set; }
        public string sys_auth { get; set; }
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string remote_sound { get; set; }
        public string in_session_indicator { get; set; }
        public string access_control_viewonly { get; set; }
        public string send_key_combinations { get; set; }
        public string stop_pause_session_recording { get; set; }
        public string show_partner_cursor { get; set; }
        public string copy_paste { get; set; }
        public string autostart_session_recording_manage { get; set; }
        public string autostart_session_recording { get; set; }
        public string session_quality_enabled { get; set; }
        public string session_quality_mode { get; set; }
        public string block_remote_input { get; set; }
    }
}
