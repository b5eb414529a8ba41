namespace ZaldaRio
{
    /// <summary>
    /// A broker message: only its type is read first.
    /// </summary>
    public class WebsocketJson
    {
        public string type { get; set; }
    }

    /// <summary>
    /// The user's computer settings, as the web sends them.
    /// </summary>
    public class UserComputerSettingsJson
    {
        public string type { get; set; }
        public string file_transfer { get; set; }
        public string concurrent_remote_sessions { get; set; }
        public string remote_print { get; set; }
        public string remote_reboot { get; set; }
        public string sys_auth { get; set; }
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string remote_sound { get; set; }
    }
}
