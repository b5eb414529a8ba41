/*
 * Holds the fixed identifiers the RPCWebOpener code shares: enums for protocols, web URL kinds,
 * product and setup types and numbered command codes, plus a static class of integer and string
 * constants. The constants cover platform codes, version thresholds, host state operations,
 * websocket message names, INI file, section and key names, role names and INI value strings.
 * Nothing here runs. Every value is a compile-time constant or an explicit enum number, so
 * changing one changes every place that uses it.
 */
using System;

namespace RPCWebOpener
{
    public enum ProtocolEnum
    {
        ApplauncherProtocol = 0
    }

    public enum WebUrlEnum
    {
        GetHostInfoUrl = 0,
        Faq = 1,
        GetUserInfoUrl = 2,
        GetRemoteIPUrl = 3,
        ApplauncherUrlForAboveWin10 = 4,
        ApplauncherUrlForBelowWin10 = 5,
        GetSchedulerUrl = 6
    }
    public enum ProductTypeEnum
    {
        RemotePC = 0,
        RemoteDesktop = 1
    }

    
    public enum SetupTypeEnum
    {
        FullSuite = 0,
        ViewerOnly = 1,
        Host = 2
    }

    /// <summary>
    /// Members carry explicit numbers from 1017 to 1025 with no gaps, so reordering them keeps
    /// their values; a new member needs its own unused number.
    /// </summary>
    public enum RemotePCPerformanceCommand2
    {
        ConnectToHost = 1017,
        ExitApp = 1018,
        ConnectToChat = 1019,
        ConnectToFTU = 1020,
        Restart = 1021,
        RestartSafeMode = 1022,
        CancelConnection = 1023,
        SendErrorReport = 1024,
        CancelFTConnection = 1025
    }


    /// <summary>
    /// Numbered from 2001 to 2005, a separate block from the 1017 to 1025 range of
    /// RemotePCPerformanceCommand2.
    /// </summary>
    public enum RemotePCPerformanceGeneralCommands
    {
        SessionId = 2001,
        WindowsLogin = 2002,
        UserWebSettingChange = 2003,
        UACModeSendAdminStatus = 2004,
        CloseAllAppBeforeExit = 2005
    }


    static class PredefinedElements
    {
        /// <summary>
        /// Platform codes are not in sequence: Windows is 1, Mac 2, Android 4, IOS 5, Linux 6 and
        /// Web 7, and no constant here takes 3.
        /// </summary>
        public const int Windows = 1;
        public const int Mac = 2;
        public const int Linux = 6;
        public const int Android = 4;
        public const int IOS = 5;
        public const int Web = 7;
        public const int WindowsHostCompactUIVersion = 7689;

        public const int RPC_HOST_STATE_TIME_OUT = 15000;
        /// <summary>
        /// Shares the value 7691 with WindowsHostSchedulerVersion below; the two are separate
        /// constants, so changing one leaves the other as it is.
        /// </summary>
        public const int PERFORMANCE_HOST_SERVICE_DEEPINTEGRATION_WIN_VERSIONSUPPORT = 7691;

        public const string RPC_HOST_STATE_OP_FT = "file_transfer";
        public const string RPC_HOST_STATE_OP_WHITEBOARD = "whiteboard";
        public const string RPC_HOST_STATE_OP_CHAT = "chat";
        public const string RPC_WEBSOCKET_GET_HOST_LOGGED_IN_STATE = "get_logged_in_state";
        public const string RPC_WEBSOCKET_HOST_LOGGED_IN_STATE = "hostlogin_state";
        public const string RPC_WEBSOCKET_UPDATE_USER_COMPUTR_SETTINGS = "update_user_computer_settings";
        public const string RPC_HOST_STATE_OP_SCH_CONNECTION = "scheduler_connection";
        public const string RPC_WEBSOCKET_CURRENT_HOST_LOGGED_IN_STATE = "current_hostlogin_state";
        /// <summary>
        /// Host login states are strings, not numbers: "0" logged in, "1" locked, "2" signed out,
        /// so they match only as text.
        /// </summary>
        public const string RPC_HOST_STATE_LOGGEDIN = "0";
        public const string RPC_HOST_STATE_LOCK = "1";
        public const string RPC_HOST_STATE_SIGNOUT = "2";

        //Host Scheudler Version Number
        public const int WindowsHostSchedulerVersion = 7691;
        public const int MacHostSchedulerVersion = 7738;
        public const int LinuxHostSchedulerVersion = 5102;

        /// <summary>
        /// The verbatim literal holds one backslash character, not two.
        /// </summary>
        public const string DoubleSlash = @"\";


        public const string REMOTEPC = "RemotePC";
        public const string REMOTEPCVIWER = "RemotePC Viewer";
        public const string REMOTEPCHOST = "RemotePC Host";
        public const string REMOTEDESKTOP = "RemoteDesktop";
        public const string REMOTEDESKTOPVIEWER = "RemoteDesktop Viewer";
        public const string REMOTEDESKTOPHOST = "RemoteDesktop Host";

        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";
        public const string RPC_INI_HOSTDESC_NAME = "HostDesc.ini";

        public const string RPC_INI_SEC_GEN = "General Settings";


        public const string EVENTPREFIX = "EventPrefix";

        public const int NOTIFICATION_TIME_OUT = 5;
        public const int SCH_NOTIFICATION_TIME_OUT = 15;

        public const string RPC_INI_PRINT_SCREEN_TYPE = "PrintScreenType";
        public const string RPC_INI_PRINT_SCREEN_PATH = "PrintScreenFilePath";

        /// <summary>
        /// Print screen type codes are the strings "1" to "4" rather than integers.
        /// </summary>
        public const string RPC_INI_PRINT_SCREEN_TYPE_REMOTE = "1";
        public const string RPC_INI_PRINT_SCREEN_TYPE_LOCAL = "2";
        public const string RPC_INI_PRINT_SCREEN_TYPE_SAVE = "3";
        public const string RPC_INI_PRINT_SCREEN_TYPE_COPY = "4";

        public const string RPC_SUBUSER = "SubUser";
        public const string RPC_SUPERADMIN = "SuperAdmin";
        public const string RPC_USER = "User";
        public const string RPC_SUBADMIN = "SubAdmin";
        public const string RPC_ENTERPRISEUSER = "EntepriseUser";
        public const string RPC_GROUPSUBADMIN = "GroupSubAdmin";
        public const string RPC_GROUPS = "Groups";
        public const string RPC_ALL_COMPUTERS = "All Comps";
        public const string RPC_SELECTED_COMPUTERS = "Selected Comps";
        public const string RPC_ENTERPRISE = "enterprise";
        public const string RPC_FT_ALLOWED = "FTAllowed";

        /// <summary>
        /// String forms of INI values; "0" to "3", "true" and "false" are text, so any comparison
        /// against them is a string comparison.
        /// </summary>
        public const string RPC_INI_VALUE_ZERO = "0";
        public const string RPC_INI_VALUE_ONE = "1";
        public const string RPC_INI_VALUE_TWO = "2";
        public const string RPC_INI_VALUE_THREE = "3";
        public const string RPC_INI_VALUE_TRUE = "true";
        public const string RPC_INI_VALUE_FALSE = "false";
        public const string RPC_INI_VALUE_EMPTY = "";


        public const string RPC_INI_HOST_MACHINE_ID = "HostMachineID";

    }
}
