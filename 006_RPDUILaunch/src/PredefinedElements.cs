/*
 * Holds compile-time string constants for product display names, two INI file names, an INI
 * section name and an event prefix name.
 */
namespace RPDUILaunch
{
    static class PredefinedElements
    {
        public const string REMOTEPC = "RemotePC";
        public const string REMOTEPCVIWER = "RemotePC Viewer";
        public const string REMOTEPCHOST = "RemotePC Host";
        public const string REMOTEDESKTOPCLIENT = "RemoteDesktop Client";
        public const string REMOTEDESKTOP = "RemoteDesktop";
        public const string REMOTEDESKTOPVIEWER = "RemoteDesktop Viewer";
        public const string REMOTEDESKTOPHOST = "RemoteDesktop Host";

        /// <summary>
        /// As const fields, these values are copied into each compiled caller, so a changed value
        /// needs those callers rebuilt.
        /// </summary>
        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";
        public const string RPC_INI_HOSTDESC_NAME = "HostDesc.ini";
        public const string EVENTPREFIX = "EventPrefix";
        public const string RPC_INI_SEC_GEN = "General Settings";
    }
}
