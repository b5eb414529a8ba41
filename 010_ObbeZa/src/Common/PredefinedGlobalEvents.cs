namespace ObbeZa.Common
{
    /// <summary>
    /// Names of the kernel events that the viewer shares with its other windows and processes;
    /// callers append the session id (and the channel number) to them.
    /// </summary>
    public static class PredefinedGlobalEvents
    {
        public static string EVENT_STOP_FT => "Global\\" + ProductInfo.PrefixForGlobalEvents + "StopFT";
        public static string EVENT_UPDATE_FT_SESSION_START => "Global\\" + ProductInfo.PrefixForGlobalEvents + "UpdateFTSessionStart";
        public static string EVENT_UDP_FT_VIEWER => "Global\\" + ProductInfo.PrefixForGlobalEvents + "UDPFTViewer";
    }
}
