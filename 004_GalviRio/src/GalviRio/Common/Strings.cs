/*
 * Holds the ini key names and section names as constants, so readers and writers of a preference
 * use the same spelling. The values mix styles, CamelCase and snake_case, and each value is the
 * stored key exactly as written, not a display name.
 */
namespace GalviRio
{
    /// <summary>
    /// Ini key names of the preferences, as the other files write them.
    /// </summary>
    public static class Strings
    {
        public const string AllowWinAuth = "AllowWinAuth";
        /// <summary>
        /// Snake_case keys such as this one are spelled in lower case; changing a value's case or
        /// spelling makes the program look under a different key.
        /// </summary>
        public const string AutostartSessionRecording = "autostart_session_recording";
        public const string CompactView = "CompactView";
        public const string ConReqPermission = "con_req_permission";
        public const string ConReqPermissionStatus = "con_req_permission_status";
        public const string ConnectViaRDP = "ConnectViaRDP";
        public const string CoreviewerClassicMenu = "CoreviewerClassicMenu";
        public const string CursorIcon = "CursorIcon";
        public const string DarkTheme = "DarkTheme";
        public const string DisableAero = "DisableAero";
        public const string DisableP2P = "disable_p2p";
        public const string EnableLan = "EnableLan";
        public const string EnableSystemTheme = "EnableSystemTheme";
        /// <summary>
        /// The value must keep this exact spelling, or settings stored under it are no longer
        /// found.
        /// </summary>
        public const string FontSmothing = "FontSmothing";
        public const string HostAllowDeny = "HostAllowDeny";
        public const string HostAllowDenyAction = "HostAllowDenyAction";
        public const string HostHW = "HostHW";
        public const string IsPrinterInstalled = "IsPrinterInstalled";
        public const string KeyC = "KeyC";
        public const string LockSettingsAdminOnly = "lock_settings_admin_only";
        public const string MinimizeTray = "MinimizeTray";
        public const string Notify = "Notify";
        public const string RecFilePath = "RecFilePath";
        public const string RecordingAutomatically = "RecordingAutomatically";
        public const string RemoveWallpaper = "RemoveWallpaper";
        public const string RemoveWallpaperOnConnect = "remove_wallpaper_on_connect";
        public const string SelectedQuality = "SelectedQuality";
        public const string SessionQualityEnabled = "session_quality_enabled";
        public const string ShowRPCNotifications = "ShowRPCNotifications";
        public const string StartRPCWithWindows = "StartRPCWithWindows";
        public const string ViewerHW = "ViewerHW";
        public const string WOLMID = "WOLMID";
        /// <summary>
        /// These two constants are named in lower case like their values; their names are used as
        /// they stand.
        /// </summary>
        public const string encoder = "encoder";
        public const string profile = "profile";
    }

    /// <summary>
    /// Ini section names.
    /// </summary>
    public static class IniSections
    {
        public const string DesktopIconClick = "DesktopIconClick";
        /// <summary>
        /// The section name has a space in it, unlike the other sections.
        /// </summary>
        public const string General_Settings = "General Settings";
        public const string NetworkSettings = "Network Settings";
        public const string RecordingLimit = "RecordingLimit";
        public const string UserAccess = "UserAccess";
        public const string Username = "Username";
    }
}
