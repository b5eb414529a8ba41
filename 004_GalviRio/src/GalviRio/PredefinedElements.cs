/*
 * Holds compile-time constants shared across the program: service endpoint addresses, registry
 * subkey paths and value names, settings file, section and key names, message names, status codes,
 * layout sizes and minimum host build numbers. The class has no access modifier, so it is
 * internal, and being static with only const members it holds no state and can't be created. Every
 * member is a const, so the compiler copies each value into the code that reads it, and a changed
 * value takes effect there only once that code is rebuilt. Several constants share one string, so
 * wherever they are used against one store they address the same entry.
 */
using System.IO;

namespace GalviRio
{
    /// <summary>
    /// This class defines the constant types.
    /// </summary>
    static class PredefinedElements
    {
        #region String values

        #region API Constants
        /// <summary>
        /// The first three endpoints share a v1 path and differ only in their last segment
        /// (register, generate, details); ATTENDED_ACCESS_DETAILS reaches the same last segment
        /// under a v2 path. All of them are complete absolute addresses with no placeholders, so a
        /// caller sends them unchanged.
        /// </summary>
        public const string OTA_REGISTER_MACHINE = "https://web1.service.example/rpcnew/api/ota/v1/register";
        public const string OTA_CREATE_RPC_ACCOUNT = "https://web1.service.example/rpcnew/api/ota/v1/generate";
        public const string OTA_ACCESS_DETAILS = "https://web1.service.example/rpcnew/api/ota/v1/details";
        public const string ATTENDED_ACCESS_DETAILS = "https://web1.service.example/rpcnew/api/ota/v2/details";
        /// <summary>
        /// BackupPageUrl and ManageBackupAgentUrl end in an ampersand, so they are query prefixes:
        /// a caller appends further name=value pairs directly. Appending "a=1" to BackupPageUrl,
        /// for example, ends the address in page=backup&amp;a=1 with no extra separator.
        /// RemoveBackupAgentUrl has no query part and is used whole.
        /// </summary>
        public const string BackupPageUrl = "https://login.service.example/rpcnew/login?page=backup&";
        public const string RemoveBackupAgentUrl = "https://web1.service.example/rpcnew/api/360backup/remove/device";
        public const string ManageBackupAgentUrl = "https://login.service.example/rpcnew/login?page=manage_backup&";
        #endregion

        #region Product Version
        public const string RELEASE_DATE = "01/07/2025";
        /// <summary>
        /// The version is held as text, and ordinal string comparison doesn't follow numeric order:
        /// character by character "7.6.100" sorts before "7.6.91". Numeric ordering needs the parts
        /// parsed first.
        /// </summary>
        public const string VERSION = "7.6.91";
        #endregion

        #region REGISTRY CONSTANTS

        /// <summary>
        /// Registry paths are verbatim strings, so each backslash is one path separator. They name
        /// subkeys only, and the hive they open under is chosen by the code that opens them.
        /// </summary>
        public const string EASEOFACCESS = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        #region Common Registry Settings Key
        /// <summary>
        /// RPC_SETTINGS is a subkey path, while the strings after it hold single names with no
        /// backslash, the form a registry value name takes. Some of them, such as RPC_HOSTDESC and
        /// RPC_APWD, contain spaces that are part of the name.
        /// </summary>
        public const string RPC_SETTINGS = @"SOFTWARE\RemotePC\RPC Settings";
        public const string RPC_USERNAME = @"Username";
        public const string RPC_CLIENT_SIGNATURE = "Sig";
        public const string RPC_PASSWORD = "Password";
        public const string RPC_HOSTDESC = "Host Description";
        public const string RPC_SCRIPTHOSTDESC = "ScriptHostDesc";
        public const string RPC_APWD = "Access Password";
        public const string RPC_ISDEFAULTKEY = "IsDefaultkey";
        public const string RPC_ISPKUnicode = "isPKUnicode";
        public const string RPC_DP = "DynamicExchangeRequired";
        public const string RPC_REMME = "Remember Me";
        #endregion

        #region Common Registry Viewer Key
        /// <summary>
        /// A second subkey path under the same parent as RPC_SETTINGS; the names that follow it are
        /// single words with no separators.
        /// </summary>
        public const string RPC_VIEWER_SETTINGS = @"SOFTWARE\RemotePC\RPC Viewer";
        /// <summary>
        /// RPC_HID holds the same text as RPC_INI_HOST_ID, so either constant names the same entry
        /// in whatever store it is used with.
        /// </summary>
        public const string RPC_HID = "HostId";
        public const string RPC_SERVICE_TYPE = "ServiceType";
        public const string RPC_INSTANT_INSESSION = "InstantInSession";
        public const string RPC_GRP_NAME = "GroupName";
        public const string RPC_HOST_TYPE = "HostType";
        #endregion

        #region Old Registry Key
        public const string OLD_RPC_HOST_SETTINGS = @"SOFTWARE\SelmeRiaCorp\RemotePC Host";
        /// <summary>
        /// The 64-bit variants add the Wow6432Node segment, which is where 64-bit Windows redirects
        /// registry access made by 32-bit processes, so the right path depends on the bitness of
        /// the process doing the lookup.
        /// </summary>
        public const string OLD_RPC_HOST_SETTINGS64 = @"SOFTWARE\Wow6432Node\SelmeRiaCorp\RemotePC Host";
        public const string OLD_RPC_HOST_DATA = @"SOFTWARE\SelmeRia\RemotePC\RPC Server settings";
        public const string OLD_RPC_VIEWER_DATA = @"SOFTWARE\SelmeRia\RemotePC\RemotePC Viewer";
        public const string OLD_RPC_VIEWER_SETTINGS = @"SOFTWARE\SelmeRiaCorp\RemotePC Viewer";
        public const string OLD_RPC_VIEWER_SETTINGS64 = @"SOFTWARE\Wow6432Node\SelmeRiaCorp\RemotePC Viewer";
        #endregion

        #region Other Keys
        public const string RPC_INSTALL_PATH = @"InstallPath";

        /// <summary>
        /// Present Host Status in Viewer Registry
        /// </summary>
        public const int RPC_IS_OFFLINE_NOTLOGGGEDIN = 3;
        /// <summary>
        /// The host status codes cover 0 to 4 with no gaps but are declared out of numeric order,
        /// starting with RPC_IS_OFFLINE_NOTLOGGGEDIN at 3. The five values are distinct, so a
        /// switch on them has one case per code. Offline, Online and Insession further down reuse
        /// 0, 1 and 2.
        /// </summary>
        public const int RPC_IS_OFFLINE = 0;
        public const int RPC_IS_ONLINE = 1;
        public const int RPC_IS_INSESSION = 2;
        public const int RPC_IS_SINGEDIN = 4;

        #endregion

        #endregion

        #region INI File or settings names
        /// <summary>
        /// The file names carry no folder, so a caller has to join them with a directory, for
        /// example through Path.Combine from the System.IO namespace imported above.
        /// RPC_JSON_FILE_NAME ends in .txt, so a search by extension has to use .txt.
        /// </summary>
        public const string RPC_CONFIGINI_FILE_NAME = "RPCConfig.ini";
        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";
        public const string RPC_HOSTDESCINI_FILE_NAME = "HostDesc.ini";
        public const string RPC_JSON_FILE_NAME = @"RPCWhiteboard.txt";

        /// <summary>
        /// Several section names contain spaces. In an INI file the bracketed heading is matched on
        /// its full text, so the space can't be dropped.
        /// </summary>
        public const string RPC_INI_SEC_GEN = "General Settings";
        public const string RPC_INI_SEC_NW = "Network Settings";
        public const string RPC_INI_SEC_ADV = "Advanced Settings";
        public const string RPC_USER_ACCESS = "UserAccess";

        /// <summary>
        /// The lowercase proxy keys here are different strings from the capitalised proxy names
        /// further down (IPAddress, ProxyPort, ProxyUsername, ProxyPassword). The two sets never
        /// address the same entry, even with case ignored.
        /// </summary>
        public const string RPC_INI_SEC_PROXY = "Proxy Settings";
        public const string RPC_INI_LOCAL_PROXYTYPE = "proxytype";
        public const string RPC_INI_LOCAL_PROXYIP = "proxyip";
        public const string RPC_INI_LOCAL_PROXYPORT = "proxyport";
        public const string RPC_INI_LOCAL_PROXYUNAME = "username";
        public const string RPC_INI_LOCAL_PROXYPWD = "password";

        /// <summary>
        /// RPC_INI_SEC_REGSETTING_INSTANT is RPC_INI_SEC_REGSETTING followed by " Instant". A
        /// prefix match on the shorter name catches both sections; an exact match catches only one.
        /// </summary>
        public const string RPC_INI_SEC_REGSETTING = "RegSettings";
        public const string RPC_INI_SEC_REGSETTING_INSTANT = "RegSettings Instant";
        public const string RPC_INI_SEC_Desktop_Click = "DesktopIconClick";
        public const string RPC_INI_SEC_TestProxy = "TestProxy";
        public const string RPC_INI_SEC_PROXYLIST = "ProxyList";
        public const string RPC_INI_SEC_PROXYCOUNT = "ProxyCount";
        public const string RPC_INI_SEC_ISPROXTCREDENTIALS_ENABLED = "IsProxyCredentialsEnabled";

        public const string RPC_INI_SET_AL = "AutoLock";

        public const string RPC_INI_SET_LSE = "OnCloseLock";

        public const string RPC_INI_SET_RK = "RememberKey";
        public const string RPC_INI_SET_FFRM = "ForceFullRM";
        public const string RPC_INI_SET_VHW = "ViewerHW";
        public const string RPC_INI_SET_TBC = "ToolBar";

        public const string RPC_INI_SET_MMM = "MonitorMsg";
        /// <summary>
        /// RPC_INI_SET_USA holds "AutoUpdate", the same text as RPC_INI_SET_AUTOUPDATE in the
        /// enterprise region, so both constants address one entry within a given section.
        /// </summary>
        public const string RPC_INI_SET_USA = "AutoUpdate";
        public const string RPC_INI_SET_LAN_ACT = "Activate";
        public const string RPC_INI_SET_LAN_DEACT = "Deactivate";
        public const string RPC_INI_SET_UDP = "CheckUDP";
        public const string RPC_INI_SET_CV = "CheckVersion";
        /// <summary>
        /// RPC_INI_SET_MONTHLY, WEEKLY and NEVER are three distinct words. Where a stored value is
        /// matched against them with an ordinal comparison, its casing must match exactly.
        /// </summary>
        public const string RPC_INI_SET_MONTHLY = "Monthly";
        public const string RPC_INI_SET_WEEKLY = "Weekly";
        public const string RPC_INI_SET_NEVER = "Never";
        public const string RPC_INI_SET_EP = "enableProxy";
        public const string RPC_INI_SET_PIP = "IPAddress";
        public const string RPC_INI_SET_PPORT = "ProxyPort";
        public const string RPC_INI_SET_PAUTH = "Authentication";
        public const string RPC_INI_SET_PUN = "ProxyUsername";
        public const string RPC_INI_SET_PPWD = "ProxyPassword";
        public const string RPC_INI_SET_LP = "LocalProxy";
        public const string RPC_INI_SET_SS = "ServiceStarted";
        public const string RPC_INI_SET_InS = "InSession";
        public const string RPC_INI_SET_TestProxy = "TestingProxy";
        public const string RPC_INI_SET_ProxyName = "Proxy";

        public const string RPC_USER_PLANTYPE = "PlanType";
        public const string RPC_USER_FIRSTNAME = "FirstName";
        public const string RPC_USER_ACCOUNT_STATUS = "AccountStatus";
        public const string RPC_Host_BESTPROXY = "HostBestProxy";
        public const string RPC_INI_SET_REMEMBER_ME = "RememberMe";
        public const string RPC_INI_SET_REMEMBER_AUTOLOGIN = "RememberAutoLogin";
        public const string RPC_Host_BHSDRIVER = "InstallDisplayDriver";
        public const string RPC_Host_PRINTERDRIVER = "IsPrinterInstalled";

        public const string RPC_USER_ECOMFLAG = "ecomflag";
        public const string RPC_USER_LOGIN = "Login";
        /// <summary>
        /// RPC_USER_LOGIN_SUCCESS holds the same lowercase "true" as RPC_INI_VALUE_TRUE.
        /// bool.ToString() gives "True", so an ordinal comparison against a formatted bool fails
        /// unless case is ignored.
        /// </summary>
        public const string RPC_USER_LOGIN_SUCCESS = "true";
        public const string RPC_CONNECT_FROM = "ConnectFrom";
        public const string RPC_START_PERFORMANCE_SERVICE = "StartPerformanceService";
        public const string RPC_APPSTOREAPP = "AppStoreApp";
        /// <summary>
        /// The three provider identifiers are distinct lowercase words, so exact matching of one
        /// stored value against them picks at most one.
        /// </summary>
        public const string RPC_USER_LOGIN_GOOGLE_REGISTRATION_ID = "google";
        public const string RPC_USER_LOGIN_MICROSOFET_REGISTRATION_ID = "microsoft";
        public const string RPC_USER_LOGIN_APPLE_REGISTRATION_ID = "apple";
        public const string RPC_AUDIO_DEVICE = "AudioDevice";
        public const string RPC_PREVIOUSANDCURRENTUSER_SAME = "PreviousAndCurrentUserSame";
        public const string RPC_AUTO_CONFIGURE = "AutoConfigure";

        #region PrintScreen Common
        public const string RPC_INI_PRINT_SCREEN_TYPE = "PrintScreenType";
        public const string RPC_INI_PRINT_SCREEN_PATH = "PrintScreenFilePath";
        /// <summary>
        /// The print screen modes are the text digits "1" to "4", not ints, so they compare by
        /// string equality. int.Parse turns a stored mode into 1 to 4 when a numeric switch is
        /// wanted.
        /// </summary>
        public const string RPC_INI_PRINT_SCREEN_TYPE_REMOTE = "1";
        public const string RPC_INI_PRINT_SCREEN_TYPE_LOCAL = "2";
        public const string RPC_INI_PRINT_SCREEN_TYPE_SAVE = "3";
        public const string RPC_INI_PRINT_SCREEN_TYPE_COPY = "4";
        #endregion

        #region Host settings'
        public const string RPC_INI_SET_WP = "RemoveWallpaper";
        public const string RPC_INI_SET_DA = "DisableAero";
        public const string RPC_INI_SET_FS = "FontSmothing";
        public const string RPC_TRAY_MINIMIZE = "MinimizeTray";
        public const string RPC_INI_NOTIFY = "Notify";
        public const string RPC_SHOWRPCNOTIFICATIONS = "ShowRPCNotifications";
        public const string RPC_INI_SET_SENDKEYCOMBINATIONSENABLED = "KeyC";        
        public const string RPC_INI_SET_EL = "EnableLan";
        public const string RPC_INI_SET_DISABLEUDP = "disable_p2p";
        public const string RPC_INI_ENABLE_H265 = "profile";

        public const string RPC_INI_SEC_ENCODER = "encoder";
        #endregion

        public const string RPC_INI_SET_REMOTECURSOR = "CursorIcon";
        public const string RPC_COREVIEWER_CLASSIC_MENU = "CoreviewerClassicMenu";
        public const string RPC_INI_SET_HHW = "HostHW";
        public const string RPC_INI_SET_RDP = "ConnectViaRDP";
        public const string RPC_INI_SET_AWL = "AWL";
        public const string RPC_INI_SET_WRITEAWL = "AllowWinAuth";
        public const string RPC_INI_SET_START_RPC_WITHWINDOWS = "StartRPCWithWindows";
        public const string RPC_INI_SET_SELECTED_QUALITY = "SelectedQuality";
        /// <summary>
        /// The three quality choices are distinct lowercase words, while the key
        /// RPC_INI_SET_SELECTED_QUALITY that precedes them is capitalised.
        /// </summary>
        public const string RPC_SELECTEDQUALITY_AUTO = "auto";
        public const string RPC_SELECTEDQUALITY_QUALITY = "quality";
        public const string RPC_SELECTEDQUALITY_SPEED = "speed";

        #region Wake on LAN Settings
        /// <summary>
        /// RPC_INI_WOL is a prefix of the three spaced names after it, and "WOL Local" is a prefix
        /// of "WOL Local MacID". Code that matches keys with StartsWith therefore picks up more
        /// than one of them; only exact equality keeps them apart.
        /// </summary>
        public const string RPC_INI_WOLMID = "WOLMID";
        public const string RPC_INI_WOL = "WOL";
        public const string RPC_INI_WOL_LOCAL = "WOL Local";
        public const string RPC_INI_WOL_LOCAL_ID = "WOL Local MacID";
        public const string RPC_INI_WOL_PUBLIC = "WOL Public";
        public const string RPC_INI_ADAPER_MACADDRESS = "AllAdapterMacAddress";
        #endregion

        public const string RPC_INI_SET_IA = "Inactivity";
        /// <summary>
        /// The default is held as text, unlike the int timeouts further down.
        /// int.Parse(RPC_INACTIVITY_DEFAULT_TIME) gives 1440 when a number is needed.
        /// </summary>
        public const string RPC_INACTIVITY_DEFAULT_TIME = "1440";

        #region Recording Settings
        public const string RPC_RECORDING_FILEPATH = "RecFilePath";
        public const string RPC_RECORDING_AUTOMATICALLY = "RecordingAutomatically";
        public const string RPC_RECORDING_LIMIT = "RecordingLimit";
        #endregion

        public const string RPC_DARK_THEME = "DarkTheme";
        public const string RPC_ENABLE_SYSTEM_THEME = "EnableSystemTheme";
        public const string RPC_CURRENT_THEME = "CurrentTheme";
        public const string RPC_COMPACT_VIEW = "CompactView";

        public const string RPC_INI_PREVENT_SLEEP = "PreventSleep";
        /// <summary>
        /// These two hold the same text as RPC_HOSTALLOWDENY and RPC_HOST_ALLOWDENY_ACTION in the
        /// enterprise region, so either pair addresses the same two entries.
        /// </summary>
        public const string RPC_HOST_ALLOW_DENY = "HostAllowDeny";
        public const string RPC_HOST_ALLOW_DENY_ACTION = "HostAllowDenyAction";

        #region  INI Values
        public const string RPC_INI_Update_FLAG6 = "UpdateFlag6";
        /// <summary>
        /// The "0" to "3" values are text digits and "true"/"false" are lowercase, so stored values
        /// are compared as strings. bool.Parse accepts any casing when a real bool is needed.
        /// </summary>
        public const string RPC_INI_VALUE_ZERO = "0";
        public const string RPC_INI_VALUE_ONE = "1";
        public const string RPC_INI_VALUE_TWO = "2";
        public const string RPC_INI_VALUE_THREE = "3";
        public const string RPC_INI_VALUE_TRUE = "true";
        public const string RPC_INI_VALUE_FALSE = "false";
        public const string RPC_INI_VALUE_EMPTY = "";
        #endregion

        #region RPC INI Setting Values'
        public const string RPC_INI_HOST_ACCESSTOKEN = "HostAT";
        public const string RPC_INI_HOST_ID = "HostId";
        public const string RPC_INI_HOSTPROXY_TOPIC = "HostPT";
        public const string RPC_INI_WOL_UPDATED = "WOL Updated";
        public const string RPC_INI_UPDATED_GROUP_DETAILS = "update_group_details";
        /// <summary>
        /// RPC_INI_CONNECT_BUTTON_CLICK_TIME and RPC_INI_GET_CONNECTVALUE both hold
        /// "ConnectButtonClickTime", so they name one stored entry.
        /// </summary>
        public const string RPC_INI_CONNECT_BUTTON_CLICK_TIME = "ConnectButtonClickTime";

        /// <summary>
        /// RPC_INI_VIEWER_ACCESSTOKEN and RPC_INI_AT hold the same text as VIEWER_AT and AT among
        /// the viewer constants. RPC_INI_ACCESSTOKEN is a third, separate name.
        /// </summary>
        public const string RPC_INI_VIEWER_ACCESSTOKEN = "ViewerAT";
        public const string RPC_INI_AT = "AT";
        public const string RPC_INI_ACCESSTOKEN = "Access_token";
        public const string RPC_INI_GET_FTLAUNCHVALUE = "UnattendedFTLaunch";
        public const string RPC_INI_FT_PID = "FtPid";
        public const string RPC_INI_FT_HOSTIPADDRESSS = "FTHostIPAddress";
        public const string RPC_INI_FT_DISABLELAN = "disable_ftlan";
        public const string RPC_INI_FTOSCRED_VALID = "FTOSCred Valid";
        /// <summary>
        /// "MessageToViaSuiteForFT" is a prefix of the best-proxy and free-port names below it, so
        /// only exact comparison separates those three. The pipe variant inserts "Pipe" earlier and
        /// shares no such prefix.
        /// </summary>
        public const string RPC_INI_FT_MSGTO_VIA_SUITE = "MessageToViaSuiteForFT";
        public const string RPC_INI_FT_MSGTO_VIA_SUITE_PIPE = "MessageToViaSuitePipeForFT";
        public const string RPC_INI_FT_MSGTO_VIA_SUITE_BEST_PROXY = "MessageToViaSuiteForFTBestProxy";
        public const string RPC_INI_FT_MSGTO_VIA_SUITE_BEST_FREE_PORT = "MessageToViaSuiteForFTFreePort";

        public const string RPC_INI_FTCMD_PID = "FtCMDPid";
        public const string RPC_INI_CMDUTILITY_SETTINGS = "CmdUtility_Settings";
        public const string RPC_INI_CMD_BLOCKED = "Blocked";
        #endregion
        #region RPC Host State
        /// <summary>
        /// RPC_HOST_STATE_OP_FT holds the same "file_transfer" as RPC_DEPLOYMENT_FT. The last four
        /// operation names all start with "scheduler_", so a StartsWith("scheduler_") test
        /// separates them from the first four.
        /// </summary>
        public const string RPC_HOST_STATE_OP_FT = "file_transfer";
        public const string RPC_HOST_STATE_OP_SENDTO = "ft_sendto";
        public const string RPC_HOST_STATE_OP_WHITEBOARD = "whiteboard";
        public const string RPC_HOST_STATE_OP_CHAT = "chat";
        public const string RPC_HOST_STATE_OP_SCH_CONNECTION = "scheduler_connection";
        public const string RPC_HOST_STATE_OP_SCH_FT = "scheduler_file_transfer";
        public const string RPC_HOST_STATE_OP_SCH_CMD = "scheduler_commandline_viewer";
        public const string RPC_HOST_STATE_OP_SCH_VIDEO_CHAT = "scheduler_video_chat";

        /// <summary>
        /// The login, lock and sign-out states are the text digits "0", "1" and "2", the same
        /// strings as RPC_INI_VALUE_ZERO, ONE and TWO. The connection kinds below reuse "1" and
        /// "2", so a bare value can't show which set it belongs to without its key.
        /// </summary>
        public const string RPC_HOST_STATE_LOGGEDIN = "0";
        public const string RPC_HOST_STATE_LOCK = "1";
        public const string RPC_HOST_STATE_SIGNOUT = "2";

        public const string RPC_HOST_STATE_CLASSIC_CONNECTION = "1";
        public const string RPC_HOST_STATE_PERFORMANCE_CONNECTION = "2";
        /// <summary>
        /// This is the only int in the host state group; it is used as a number and is not parsed
        /// from text like the states above it.
        /// </summary>
        public const int RPC_HOST_STATE_TIME_OUT = 5000;
        #endregion
        #region Performance Host INI Settings'
        public const string RPC_INI_HOSTOS = "HostOS";
        public const string RPC_INI_ATTENDED = "Attended";
        public const string RPC_INI_HOSTVERSION = "HostVersion";
        public const string RPC_INI_HOST_MACHINE_ID = "HostMachineID";
        public const string RPC_INI_HOSTOSDETAILS = "HostOSDetails";

        #endregion
        public const string RPC_INI_CONNECTALLOWTIME = "ConnectAllowTime";
        public const string RPC_INI_UNICODEHD = "UnicodeHD";
        public const string RPC_INI_HOSTPUBLICIP = "hostpublicIP";
        public const string RPC_INI_CONNECTEDHOST = "connectedhost";
        public const string RPC_INI_ISPKDEFAULT = "ispkdefault";
        public const string RPC_INI_RECEIVESOUND = "ReceiveSound";
        public const string RPC_INI_UPGRADEJASON = "UpgradeJason";
        public const string RPC_INI_UPDATE_ACCOUNT_STATUSJASON = "UpdateAccountStatusJason";
        /// <summary>
        /// Both flag12 names end in a space that is part of the string, so "flag12_set" typed
        /// without it is a different key. They also differ in case from RPC_FLAG12's "Flag12".
        /// </summary>
        public const string RPC_INI_FLAG12_SET = "flag12_set ";
        public const string RPC_INI_FLAG12_VALUE = "flag12_value ";

        public const string RPC_INI_NOPOLICY = "nopolicy";
        public const string RPC_INI_POLICY_SETTING_COMPUTER = "PolicySettingComputer";
        public const string RPC_INI_POLICY_SETTING = "PolicySetting";
        public const string RPC_INI_DELETE_POLICY_SETTING = "DeletePolicy";
        /// <summary>
        /// RPC_NOPOLICY repeats RPC_INI_NOPOLICY's "nopolicy", so both name one entry.
        /// </summary>
        public const string RPC_NOPOLICY = "nopolicy";
        public const string RPC_USER_NOTNOW = "NotNow";
        public const string RPC_USER_DISABLECONFIGUREPROMPTWINDOW = "DisableConfigurePromptWindow";
        public const string RPC_INI_SET_SWL = "SaveWinCred";
        /// <summary>
        /// "CodecViewerLaunch" is a prefix of RPC_INI_CODEC_VIEWERLAUNCH_SWITCH's value, so a
        /// StartsWith match on it finds both.
        /// </summary>
        public const string RPC_INI_CODECVIEWERLAUNCH = "CodecViewerLaunch";
        public const string RPC_INI_CODEC_VIEWERLAUNCH_SWITCH = "CodecViewerLaunchSwitch";
        public const string RPC_USER_FTD = "FreeTrailDays";
        public const string RPC_Host_BESTPROXYCOUNT = "HostBestProxyCount";
        public const string RPC_Host_SECOND_BESTPROXY = "HostSecondBestProxy";
        public const string RPC_Host_SET_PROFILENAME = "ProfileName";
        public const string RPC_INI_OS_VERSION = "OSInfo";
        /// <summary>
        /// RPC_INI_SET_RS repeats RPC_INI_RECEIVESOUND's "ReceiveSound". RPC_REMOTE_SOUND further
        /// down holds "ResumeSound", a different string, so it never addresses this entry.
        /// </summary>
        public const string RPC_INI_SET_RS = "ReceiveSound";
        /// <summary>
        /// These sizes are ints, and an int converts to double implicitly without loss, so they can
        /// be assigned directly to double-typed widths and heights.
        /// </summary>
        public const int RPC_ACTUALWIDTH = 822;
        public const int RPC_ACTUALHEIGHT = 582;
        public const string RPC_INI_GET_DATEVALUE = "DateValue";
        public const string RPC_INI_PERSONALKEY = "SetPersonalKey";
        public const string RPC_INI_GET_CONNECTVALUE = "ConnectButtonClickTime";
        public const string RPC_INI_GROUPAPI_TRIGGER_TIME = "GroupApiTriggerTime";
        public const string RPC_INI_SCHEDULERAPI_TRIGGER_TIME = "SchedulerApiTriggerTime";
        public const string RPC_INI_PUBLIC_IP_API_TRIGGER_TIME = "PublicIPApiTriggerTime";
        public const string RPC_INI_USER_INFO_API_TRIGGER_TIME = "UserInfoApiTriggerTime";
        public const string RPC_INI_POLICY_API_TRIGGER_TIME = "PolicyTriggerTime";
        public const string RPC_INI_PROXY_DETECT_TRIGGER_TIME = "ProxyDetectTriggerTime";

        /// <summary>
        /// MyComputersName and MyComputerName differ only by a trailing s, so an exact comparison
        /// tells them apart, but a prefix test with MyComputerName matches both.
        /// </summary>
        public const string MyComputersName = "My Computers";
        public const string MyComputerName = "My Computer";

        /// <summary>
        /// REMOTEPCHOST and REMOTEPCREGULARHOST hold identical text. The host and viewer names
        /// begin with REMOTEPC's text, and the desktop names begin with REMOTEDESKTOP's, so
        /// StartsWith on the shorter name is true for several of the longer ones.
        /// </summary>
        public const string REMOTEPC = "RemotePC";
        public const string REMOTEPCVIEWER = "RemotePC Viewer";
        public const string REMOTEPCHOST = "RemotePC Host";
        public const string REMOTEPCREGULARHOST = "RemotePC Host";        
        public const string REMOTEDESKTOPREGULARHOST = "RemoteDesktop Host";
        public const string REMOTEDESKTOP = "RemoteDesktop";
        public const string REMOTEPCDESKTOPVIEWER = "RemoteDesktop Viewer";
        public const string REMOTEDESKTOPCLIENT = "RemoteDesktop Client";
        public const string RPCAPPLAUNCHER = "ZaldaRio";
        public const string RDAPPLAUNCHER = "RemoteDesktopLauncher";
        public const string SHAREMYDESKTOP = "ShareMyDesktop";
        public const string RecentlyAccessed = "Recently Accessed";

        #region variable naming convention
        public const string RPC_PLAN_DESC = "plan_desc";
        public const string RPC_PLAN_NAME = "plan_name";
        public const string RPC_FT_ALLOWED = "FTAllowed";
        public const string RPC_BHS = "BHS";
        public const string RPC_BRI = "BRI";
        /// <summary>
        /// RPC_REBOOT and RPC_REMOTE_REBOOT further down both hold "RemoteReboot".
        /// </summary>
        public const string RPC_REBOOT = "RemoteReboot";
        public const string Hide_Tray = "hide_tray";
        public const string RPC_PRINT = "remote_print";
        public const string RPC_DELETE_COMPUTER = "delete_computer";
        public const string RPC_IS_ADMIN = "is_admin";
        public const string RPC_SSO_FLAG = "sso_flag";
        public const string RPC_COMP_PREFERENCE = "comp_pref";
        /// <summary>
        /// RPC_2FA_ENABLE here and RPC_2FA_ENABLED in the two-factor region hold the same text.
        /// </summary>
        public const string RPC_2FA_ENABLE = "2fa_enabled";
        public const string RPC_ACCOUNT_OPTION = "Account_Option";
        public const string RPC_ACCOUNT_TYPE = "Account_type";
        public const string RPC_DEEP = "DeepIntegration";
        public const string RPC_ZIP_LAUNCH = "zip_launch";
        /// <summary>
        /// LAN_CONNECTION and TCP_CONNECTION share the "GO_" prefix and differ only in their last
        /// three letters.
        /// </summary>
        public const string LAN_CONNECTION = "GO_LAN";
        public const string TCP_CONNECTION = "GO_TCP";
        /// <summary>
        /// These four are whole sentences, not keys. DisplaySingleComputerMoveMessage and
        /// DisplayMultiComputerMoveMessage are singular and plural wordings of one message.
        /// </summary>
        public const string No_Internet_Move_Message = "No network. Please check your connection.";
        public const string ComputerMoveResponse = "Computers moved successful";
        public const string DisplaySingleComputerMoveMessage = "Computer has been moved";
        public const string DisplayMultiComputerMoveMessage = "Computers have been moved";
        /// <summary>
        /// The three group markers are negative numbers written as text. As strings they are
        /// distinct, and int.Parse gives -1, -2 and -3 when a numeric check is wanted.
        /// </summary>
        public const string DefaultGroupInfo = "-1";
        public const string RecentlyAccessedGroupInfo = "-2";
        public const string ShareComputerGroupInfo = "-3";
        #endregion        

        #region RPC PRODUCT VARIABLES'
        public const string RPC_CULTURE_INFO = "CultureInfo";
        public const string RPC_USER_PROFILE = "UserProfile";
        public const string RPC_PRODUCTION = "ProductVersion";
        public const string RD_PRODUCTION = "ProductDisplayVersion";
        public const string RPC_INI_PRODUCT_VERSION = "ProductNewVersion";
        public const string RPC_INI_RELEASE_DATE = "ReleaseDate";
        public const string RPC_PIPE = "Pipe";

        #endregion RPC PRODUCT VARIABLES'

        #region LAUNCHER UI VARIABLES'
        public const string RPC_SILENTUPDATE = "SilentUpdate";
        public const string RPC_64BIT = "Is64Bit";
        public const string RPC_AUTOUPDATE_CONFIGURE = "AutoUpdateConfigure";
        public const string RPC_FRESH_INSTALL = "FreshInstall";
        public const string RPC_UPDATERUN = "UpdateRun";
        public const string RPC_OVERRIDINSTALL = "OverrideInstall";
        public const string RPC_LOGOFF_SHUTDOWN = "Logoff-Shutdown";
        #endregion LAUNCHER UI VARIABLES'

        #region RPC UI OpenedState
        public const string RPC_UI_OPENEDSTATE = "UIOpenedState";
        #endregion

        #region RPC CONNECT FROM SHORTCUT VARIABLES'
        public const string RPC_LANCH_FROM_SHORTCUT = "ShortcutLaunch";
        /// <summary>
        /// RPC_SHORTCUT_PROXYTOPIC and RPC_SHORTCUT_MACID hold the same text as
        /// RPC_INI_SHORTUCT_PROXY_TOPIC and RPC_INI_SHORTUCT_MACID in the shortcut region below, so
        /// each pair addresses one entry.
        /// </summary>
        public const string RPC_SHORTCUT_PROXYTOPIC = "ShortCutProxyTopic";
        public const string RPC_SHORTCUT_HOST = "ShortCutHost";
        public const string RPC_SHORTCUT_MACID = "ShortCutMachineID";
        public const string RPC_SHORTCUT_CONNECTION = "ShortcutConnection";

        #endregion RPC CONNECT FROM SHORTCUT VARIABLES'
        #region CONNECT FROM PARAMETERS

        public const string RPC_LANCH_FROM_VIEWER_SERVICE = "LaunchFromViewerService";
        public const string RPC_UILANCHED_AFTER_SYSTEMRESTART = "UILaunchedAfterSystemRestart";
        public const string RPC_SHOW_INVALID_TOKENPOPUP = "ShowInvalidTokenPopup";
        public const string RPC_SHOW_UI = "showUI";        
        #endregion CONNECT FROM PARAMETERS

        #region COMMON RPC VIEWER CONSTANTS
        /// <summary>
        /// ID differs in case from the "Id" ending of RPC_HID's "HostId". That matters only where
        /// names are compared case-sensitively.
        /// </summary>
        public const string ID = "ID";
        public const string VIEWER_AT = "ViewerAT";
        public const string AT = "AT";
        public const string MAX_HOST_COUNT = "MaxHostCount";
        public const string BROKER = "Broker";
        public const string WB = "WB";
        public const string TRUSTED_TOKEN = "TrustedToken";
        public const string IP = "IP";
        public const string RPC_SYSTEM_CURRENT_LOCAL_IP = "HostLocalIP";
        public const string APPPASSWORD = "AppPassword";
        public const string SERIALNUMBER = "SerialNumber";
        public const string EVENTPREFIX = "EventPrefix";
        public const string BEST_PROXY_INDEX = "ProxyIndex";
        #endregion

        #region INSTALL INFO
        /// <summary>
        /// RPC_INSTAL and VMD_INSTALL both hold "Install".
        /// </summary>
        public const string RPC_INSTAL = "Install";
        public const string RPC_INSTAL_VALUE = "value";
        #endregion INSTALL INFO

        #region COMMON RPC CONSTANTS
        public const string RPC_LAUNCHFROMWEB = "LaunchFromWeb";
        public const string RPC_AUTHENTICATION = "TRUSTED_2FA";
        public const string RPC_YEK_SEA = "yeksea";
        /// <summary>
        /// A bare host name with no scheme or path, which is the form the {0} slot of the WebSocket
        /// address templates below expects.
        /// </summary>
        public const string RPC_INI_BROKER1 = "broker1.service.example";
        #endregion COMMON RPC CONSTANTS

        #region RPC VIEWER - HOST SHORTCUT SPECIFIC STRINGS
        /// <summary>
        /// RPC_SHORTCUT_CONNECTION's "ShortcutConnection" is a prefix of both the event-ready and
        /// type names, so a prefix match on it finds three entries.
        /// </summary>
        public const string RPC_INI_SHORTCUT_CONNECTION_EVENT_READY = "ShortcutConnectioneventReady";
        public const string RPC_INI_SHORTCUT_CONNECTION_TYPE = "ShortcutConnectionType";
        public const string RPC_INI_SHORTUCT_MACID = "ShortCutMachineID";
        public const string RPC_INI_SHORTUCT_MACHINE_PROFILE = "ShortCutMachineProfile";
        public const string RPC_INI_SHORTUCT_PROXY_TOPIC = "ShortCutProxyTopic";
        public const string RPC_INI_SHORTUCT_HANDLE = "ShortCutHandle";
        public const string RPC_INI_SHORTUCT_RES_SCH_ID = "ShortCutResourceSchedulerID";

        #endregion RPC VIEWER - HOST SHORTCUT SPECIFIC STRINGS

        #region WEBSOCKET
        public const string RPC_WEBSOCKET_URL = "wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_S&gzip_output=yes";
        /// <summary>
        /// This string matches the one above except that the machine id gets "_RWS" instead of
        /// "_S". With the same four arguments the two addresses differ only there: m1_RWS versus
        /// m1_S.
        /// </summary>
        public const string RPC_RESTART_WEBSOCKET_URL = "wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_RWS&gzip_output=yes";
        #endregion

        #region IP Control
        /// <summary>
        /// RPC_WEBSOCKET_APP_REMOTE_ACCESS_IP_CONTROL holds this text in lower case. An ordinal
        /// comparison treats the two as different, while StringComparison.OrdinalIgnoreCase treats
        /// them as equal.
        /// </summary>
        public const string RPC_INI_IP_CONTROL_STRING = "APP_REMOTE_ACCESS_IP_CONTROL";
        #endregion

        #region File Transfer Security

        /// <summary>
        /// The file transfer names start with "FT", except for the values of RPC_FT_IS_ALLOWEDUSER
        /// and RPC_FT_AUTHTYPE, so a search for FT-prefixed entries misses those two.
        /// </summary>
        public const string RPC_FT_PK = "FTKP";
        public const string RPC_FT_WAU = "FTWAU";
        public const string RPC_FT_WAP = "FTWAP";
        public const string RPC_FT_CONNECT = "FTConnect";
        public const string RPC_FT_IS_ALLOWEDUSER = "IsAllowedUser";
        public const string RPC_FT_AUTHTYPE = "AuthType";

        #endregion File Transfer Security
        #endregion

        #region General Purpose
        /// <summary>
        /// DoubleGridHeight and TripleGridHeight equal 2 × 35 = 70 and 3 × 35 = 105, but they are
        /// literals, not expressions of NormalGridHeight, so changing NormalGridHeight leaves them
        /// unchanged.
        /// </summary>
        public const int NormalGridHeight = 35;
        public const int DoubleGridHeight = 70;
        public const int TripleGridHeight = 105;
        public const int TREEVIEW_BORDER_MARGIN = 0;
        public const int TREEVIEW_SCROLLBAR_WIDTH = 8;
        /// <summary>
        /// The border and scrollbar widths are ints while the connect button widths below are
        /// doubles. Mixed in arithmetic, the ints convert to double implicitly.
        /// </summary>
        public const int MAINUI_BORDER_WIDTH = 16;
        /// <summary>
        /// Width of Connect Button in Main UI
        /// </summary>
        public const double CONNECT_BUTTON_COMPACT_WIDTH = 150;
        /// <summary>
        /// The normal width of 354 is 204 more than the compact 150. Both are well below the 780
        /// switch width declared next, so each button width fits inside a window at that threshold.
        /// </summary>
        public const double CONNECT_BUTTON_NORMAL_WIDTH = 354;

        /// <summary>
        /// Below this Width. Switch the style to Drop down
        /// </summary>
        public const double CONNECT_BUTTON_STYLE_SWITCH_WIDTH = 780;
        #endregion

        #region Login
        /// <summary>
        /// ToastPopupWhiteBoardHeight (328) is exactly 100 more than WhiteBoardHeight (228), and
        /// ToastPopupWidth (370) is 30 more than WhiteBoardWidth (340). Since all four are separate
        /// literals, changing one leaves these gaps to be kept by hand.
        /// </summary>
        public const double ToastPopupWidth = 370;
        public const double ToastPopupWhiteBoardHeight = 328;
        public const double WhiteBoardHeight = 228;
        public const double WhiteBoardWidth = 340;
        /// <summary>
        /// Host_OSDetails
        /// </summary>
        public const int Windows = 1;
        /// <summary>
        /// The OS codes are not in numeric order: Windows 1, Mac 2, Android 4, IOS 5, Linux 6, Web
        /// 7. None of the six holds 3, so a 3 matches no constant here and falls to whatever
        /// default branch a switch on them has.
        /// </summary>
        public const int Mac = 2;
        public const int Linux = 6;
        public const int Android = 4;
        public const int IOS = 5;
        public const int Web = 7;
        /// <summary>
        /// Login Form Status on Mainform
        /// </summary>
        public const int Online = 1;
        /// <summary>
        /// Online, Insession and Offline equal RPC_IS_ONLINE, RPC_IS_INSESSION and RPC_IS_OFFLINE
        /// (1, 2 and 0), so both sets compare equal to the same stored number.
        /// </summary>
        public const int Insession = 2;
        public const int Offline = 0;

        #region Compact UI Version Constants
        /// <summary>
        /// The build thresholds in the regions below are plain ints, so a check against them needs
        /// the other side in the same integer form. The Windows ones lie between 7665 and 7698 and
        /// the Mac ones between 7737 and 7744, while Linux (5102, 6107) and Android (145) use
        /// separate number ranges.
        /// </summary>
        public const int WindowsHostCompactUIVersion = 7689;
        #endregion

        #region Scheduler minimum supported versions
        public const int WindowsHostSchedulerVersion = 7691;
        #endregion
        #region Windows White Board New UI support Version
        public const int WindowsHostNewWBSupportVersion = 7682;
        #endregion

        #region Mac Host Scheduler support version
        public const int MacHostSchedulerVersion = 7738;
        #endregion

        #region Mac Host Chat & WB support version
        public const int MacHostChatWBSupportVersion = 7737;
        #endregion

        #region Linux Host Chat support version
        /// <summary>
        /// The Linux chat threshold of 6107 is above the Linux scheduler threshold of 5102. The Mac
        /// pair runs the other way, with the scheduler at 7738 above chat at 7737.
        /// </summary>
        public const int LinuxHostChatSupportVersion = 6107;
        #endregion

        #region Android Host Chat support version
        public const int AndroidHostChatSupportVersion = 145;
        #endregion

        #region Linux Host Scheduler support version
        public const int LinuxHostSchedulerVersion = 5102;
        #endregion

        #region Windows HOST WB NOT Retained
        public const int WindowsHostWBRetention = 7694;
        #endregion

        #region FT LOGOFF Supported versions
        public const int WindowsHostFTLogoffSupportVersion = 7697;
        #endregion
        #region Performance UI values
        public const string RPC_INI_SEAPERFORMANCE = "SeaPerformance";
        /// <summary>
        /// One command-line text of space-separated name=value pairs, passed as a whole; xPos and
        /// yPos are fixed at 50 and 500.
        /// </summary>
        public const string PERFORMANCE_RPCPERFVIEWER_CMD = "integrationMode=true xPos=50 yPos=500  integrationLevel=1";
        public const int PERFORMANCE_DEEPINTEGRATION_WIN_VERSIONSUPPORT = 7665;
        /// <summary>
        /// This value equals WindowsHostSchedulerVersion (7691) and is above the plain integration
        /// threshold of 7665 on the previous line.
        /// </summary>
        public const int PERFORMANCE_HOST_SERVICE_DEEPINTEGRATION_WIN_VERSIONSUPPORT = 7691;
        /// <summary>
        /// Four dot-separated numbers, a form System.Version.Parse accepts, so it can be compared
        /// numerically. As text, ordinal order would put "1.0.1000.0" before it.
        /// </summary>
        public const string PERFORMANCE_DEEPINTEGRATION_WIN_PERFVEIWERVERSION = "1.0.282.0";
        public const string PERFORMANCE_HostText = "Host";
        public const string PERFORMANCE_ViewerText = "Viewer";
        #endregion
        #region Send To Supported Versions
        /// <summary>
        /// The send-to thresholds are 7698 for Windows and 7744 for Mac, each above every other
        /// threshold for the same OS in this class.
        /// </summary>
        public const int SEND_TO_WIN_VERSIONSUPPORT = 7698;
        public const int SEND_TO_MAC_VERSIONSUPPORT = 7744;
        #endregion Send To Supported Versions
        /// <summary>
        /// RPC_SESSION_COUNT and RPC_SMD_VIEWER_COUNT both hold "count", and
        /// RPC_SESSION_MACHINE_LIST and RPC_SMD_CONNECTED_MACHINES both hold "machine_list", so
        /// each pair names one entry within a given store.
        /// </summary>
        public const string RPC_SESSION_MULTIPLE_CONN = "multiple_conn";
        public const string RPC_SESSION_COUNT = "count";
        public const string RPC_SESSION_MACHINE_LIST = "machine_list";
        public const string RPC_SESSION_CLOSE_LIST = "SessionCloseList";
        public const string RPC_CONCURRENT_REMOTE_SESSIONS = "concurrent_remote_sessions";
        public const string RPC_REMOTE_REBOOT = "RemoteReboot";
        public const string RPC_SESSION_RECORDING = "session_recording";
        public const string RPC_VIDEO_CHAT_PRESESSIONN = "video_chat_presession";
        /// <summary>
        /// This value mixes a hyphen with an underscore, so code that builds names by joining words
        /// with underscores won't produce it.
        /// </summary>
        public const string RPC_INSESSION_INDICATOR = "in-session_indicator";
        public const string RPC_REMOTE_SOUND = "ResumeSound";
        public const string RPC_ACCESS_CONTROL_VIEWONLY = "access_control_viewonly";
        public const string RPC_SEND_KEY_COMBINATIONS = "send_key_combinations";
        public const string RPC_SESSION_QUALITY_ENABLED = "session_quality_enabled";
        public const string RPC_SESSION_QUALITY_MODE = "session_quality_mode";
        public const string RPC_AUTOSTART_SESSION_RECORDING_MANAGE = "autostart_session_recording_manage";
        public const string RPC_AUTOSTART_SESSION_RECORDING = "autostart_session_recording";
        public const string RPC_STOP_PAUSE_SESSION_RECORDING = "stop_pause_session_recording";
        public const string RPC_SHOW_PARTNER_CURSOR = "show_partner_cursor";
        /// <summary>
        /// These two carry a "web_" prefix, so they differ from RPC_DEPLOYMENT_UC ("copy_paste")
        /// and RPC_Host_BLOCK_REMOTE_INPUT ("block_remote_input").
        /// </summary>
        public const string RPC_ENABLE_UC = "web_copy_paste";
        public const string RPC_BLOCK_REMOTE_INPUT = "web_block_remote_input";
        #endregion

        #region  WEBSOCKET FUNCTIONS
        /// <summary>
        /// RPC_WEBSOCKET_FULL_REFRESH's "host_details" is the tail of "incremental_host_details".
        /// An EndsWith or Contains test for the full-refresh name therefore also matches the
        /// incremental one, and only exact equality keeps them apart.
        /// </summary>
        public const string RPC_WEBSOCKET_INCREMENTAL_REFRESH = "incremental_host_details";
        public const string RPC_WEBSOCKET_FULL_REFRESH = "host_details";
        public const string RPC_WEBSOCKET_CANCEL_INFO = "cancel_info";
        public const string RPC_WEBSOCKET_PWD_INFO = "pwd_info";
        public const string RPC_WEBSOCKET_MACHINE_REMOVED = "machineremoved";
        public const string RPC_WEBSOCKET_MACHINE_CONNECT = "connect";
        public const string RPC_WEBSOCKET_BEST_PROXY = "bestproxy";
        /// <summary>
        /// "upgrade" is a prefix of "upgrade_info", so the same point holds: a StartsWith test for
        /// RPC_WEBSOCKET_UPGRADE matches both message names.
        /// </summary>
        public const string RPC_WEBSOCKET_UPGRADE_INFO = "upgrade_info";
        public const string RPC_WEBSOCKET_UPGRADE = "upgrade";
        public const string RPC_WEBSOCKET_UPDATE_USER_SETTINGS = "update_user_settings";
        public const string RPC_WEBSOCKET_UPDATE_USER_COMPUTR_SETTINGS = "update_user_computer_settings";
        public const string RPC_WEBSOCKET_UPDATE_ACCOUNT_STATUS = "update_account_status";
        public const string RPC_WEBSOCKET_UPDATE_BRIVEDOR360_DETAILS = "update_brivedor360_details";
        public const string RPC_WEBSOCKET_WOL_DETAILS = "woldetails";
        /// <summary>
        /// RPC_WEBSOCKET_UPDATE_GROUP_DETAILS holds the same text as RPC_INI_UPDATED_GROUP_DETAILS.
        /// </summary>
        public const string RPC_WEBSOCKET_UPDATE_GROUP_DETAILS = "update_group_details";
        public const string RPC_WEBSOCKET_UPDATE_BROKER_SERVER_DETAILS = "update_broker_server_details";
        public const string RPC_WEBSOCKET_FILEVAULT_ERROR = "filevaulterror";
        public const string RPC_WEBSOCKET_ERROR_REPORT = "errorreport";
        public const string RPC_WEBSOCKET_APP_REMOTE_ACCESS_IP_CONTROL = "app_remote_access_ip_control";
        #endregion WEBSOCKET FUNCTIONS
        #region CREDENTIAL ASSIGNMENT

        public const string RPC_USER_COMPUTER_SETTINGS_JSON = "UserComputerSetting";

        #endregion CREDENTIAL ASSIGNMENT

        #region MANAGE SETTINGS - HOST LOGIN STATE

        #region RPC CONSTANTS

        /// <summary>
        /// "hostlogin_state" is the tail of "current_hostlogin_state", so only exact comparison
        /// tells these two message names apart.
        /// </summary>
        public const string RPC_WEBSOCKET_GET_HOST_LOGGED_IN_STATE = "get_logged_in_state";
        public const string RPC_WEBSOCKET_CURRENT_HOST_LOGGED_IN_STATE = "current_hostlogin_state";
        public const string RPC_WEBSOCKET_HOST_LOGGED_IN_STATE = "hostlogin_state";
        
        #endregion RPC CONSTANTS

        #endregion MANAGE SETTINGS - HOST LOGIN STATE
        #region FLAGS

        #region RPC CONSTANTS
        /// <summary>
        /// These flag names are upper case with underscores, unlike the mixed-case policy names
        /// PolicySetting, PolicySettingComputer and DeletePolicy, so a case-sensitive comparison
        /// keeps the two sets apart.
        /// </summary>
        public const string RPC_DELETE_POLICY_SETTINGS = "DELETE_POLICY_SETTINGS";
        public const string RPC_UPDATE_POLICY_SETTINGS = "UPDATE_POLICY_SETTINGS";
        public const string RPC_UPDATE_POLICY_SETTING_COMPUTERS = "UPDATE_POLICY_SETTING_COMPUTERS";
        #endregion RPC CONSTANTS

        #endregion FLAGS

        #region ACCOUNT STATUS

        #region RPC CONSTANTS
        public const string RPC_WEBSOCKET_ACCOUNT_SUSPENDED = "account_suspended";
        /// <summary>
        /// RPC_WEBSOCKET_ACCOUNT_DEACTIVATED holds "account_deleted", so it matches received text
        /// only through that exact word.
        /// </summary>
        public const string RPC_WEBSOCKET_ACCOUNT_DEACTIVATED = "account_deleted";
        #endregion RPC CONSTANTS

        #endregion ACCOUNT STATUS

        #region TWO FACTOR AUTHENTICATION

        #region RPC CONSTANTS

        public const string RPC_RMM_ENABLED = "enabled_rmm";
        /// <summary>
        /// The enabled and disabled names share the "2fa_" prefix and differ only after it, so
        /// telling them apart needs the full text.
        /// </summary>
        public const string RPC_2FA_ENABLED = "2fa_enabled";
        public const string RPC_2FA_DISABLED = "2fa_disabled";

        #endregion RPC CONSTANTS

        #endregion TWO FACTOR AUTHENTICATION

        #region SCHEDULER SETTINGS
        #region RPC CONSTANTS
        public const string RPC_SCH_ENABLED = "SchedulerEnabled";
        /// <summary>
        /// The three access message names share the "update_schedule_access_" prefix. The six
        /// resource and schedule actions pair add, update and delete with a noun, giving six
        /// distinct strings.
        /// </summary>
        public const string RPC_WEBSOCKET_UPDATE_SCHEDULE_ACCESS_DETAILS = "update_schedule_access_details";
        public const string RPC_WEBSOCKET_UPDATE_SCHEDULE_ACCESS_TIMEZONE = "update_schedule_access_timezone";
        public const string RPC_WEBSOCKET_UPDATE_SCHEDULE_ACCESS_CLIENT = "update_schedule_access_client";
        public const string ADD_RESOURCE = "add_resource";
        public const string UPDATE_RESOURCE = "update_resource";
        public const string DELETE_RESOURCE = "delete_resource";
        public const string ADD_SCHEDULE = "add_schedule";
        public const string UPDATE_SCHEDULE = "update_schedule";
        public const string DELETE_SCHEDULE = "delete_schedule";
        /// <summary>
        /// The value ends in an underscore, so it is a prefix to which a suffix is appended: adding
        /// "42" gives "PreviousConnectionPoolHost_42".
        /// </summary>
        public const string SCHEDULER_PREVIOUS_CONNECTION_POOL_HOST = "PreviousConnectionPoolHost_";
        public const string SCHEDULER_TIME_ZONE_OFF_SET = "SchedulerUserTimeZoneOffSet";
        public const string SCHEDULER_COUNT = "UserSchedulerCount";
        #endregion RPC CONSTANTS
        #endregion SCHEDULER SETTINGS

        #region NEW MANAGEUSER POPUP AND LOGIN PLAN DETAILS
        #region RPC CONSTANTS
        public const string RPC_USER_PLAN_DETAILS = "display_plan_details";
        #endregion RPC CONSTANTS
        #endregion NEW MANAGEUSER POPUP AND LOGIN PLAN DETAILS

        #region BACKUP SUPPORTED VERSION
        #region RPC CONSTANTS
        public const string RPC_BACKUP_CLOUD_ID = "cloud_backup_id";
        public const string RPC_BACKUP_PLAN_ACTIVATED = "Backup_Plan_Activated";
        public const string RPC_BACKUP_USER_REGISTERED = "Backup_User_Registered";
        public const string RPC_IS_RMM_ENABLED = "Is_RMM_Enabled";
        public const string RPC_PARENT_PT = "Parent_pt";
        public const string RPC_DC_STRING = "dc_string";
        public const string RPC_ANALYTICS_STRING = "analytics";
        #endregion RPC CONSTANTS
        #endregion BACKUP SUPPORTED VERSION
        #region LOGOUT REQUIRED 
        #region RPC CONSTANTS
        public const string RPC_LOGOUT_REQUIRED = "LogoutRequired";
        #endregion RPC CONSTANTS
        #endregion LOGOUT REQUIRED

        #region COMPUTER MOVE TO GROUPS
        #region RPC CONSTANTS
        public const string RPC_GROUPS = "Groups";
        /// <summary>
        /// RPC_ALL_COMPUTERS, RPC_SELECTED_COMPUTERS and RPC_PAID_USER further down contain spaces
        /// that are part of their values.
        /// </summary>
        public const string RPC_ALL_COMPUTERS = "All Comps";
        public const string RPC_SELECTED_COMPUTERS = "Selected Comps";
        #endregion RPC CONSTANTS
        #endregion COMPUTER MOVE TO GROUPS

        #region GROUP BROADCAST MESSAGE
        public const string RPC_ENTERPRISE = "enterprise";
        public const string RPC_CV = "cv";
        #endregion

        #region USER ROLE
        #region RPC CONSTANT
        /// <summary>
        /// RPC_USER's "User" is the tail of several other role values, for example "SubUser" and
        /// "FreeSubUser", so an EndsWith("User") test matches more than one role; only exact
        /// comparison picks one.
        /// </summary>
        public const string RPC_SUBUSER = "SubUser";
        public const string RPC_SUPERADMIN = "SuperAdmin";
        public const string RPC_USER = "User";
        public const string RPC_SUBADMIN = "SubAdmin";
        public const string RPC_ENTERPRISEUSER = "EntepriseUser";
        public const string RPC_GROUPSUBADMIN = "GroupSubAdmin";
        public const string RPC_FREE_SUBUSER = "FreeSubUser";
        public const string RPC_PAID_USER = "Paid User";
        #endregion RPC CONSTANTS
        #endregion USER ROLE
        #region PreviousConnVersion

        #region RPC CONSTANTS
        public const string RPC_YES = "yes";
        #endregion RPC CONSTANTS

        #endregion PrevConnVersion

        #region CheckIPBlocked
        #region RPC CONSTANTS
        public const string RPC_IP_BLOCKED = "ipblocked";
        #endregion RPC CONSTANTS

        #endregion CheckIPBlocked
        #region RPC BUILD TYPE
        public const string RPC_BUILD_TYPE = "RPCType";
        #endregion RPC BUILD TYPE

        #region SSO
        public const string RPC_IS_SSO_USER = "IsSSOuser";
        #endregion SSO

        #region Remote Printing
        #region RPC CONSTANTS
        public const string RPC_LOCAL_PRINTERS = "LP";
        #endregion RPC CONSTANTS
        #endregion Remote Printing

        #region WINDOWS_10
        #region RPC CONSTANTS
        public const string RPC_ACCOUNT_CREATION_DATE = "AccountCreatedDate";
        /// <summary>
        /// Held as text in year-month-day order with zero-padded fields, so an ordinal comparison
        /// with another date in the same form follows calendar order. DateTime.ParseExact with the
        /// "yyyy-MM-dd" format turns it into a date.
        /// </summary>
        public const string RPC_ACCOUNT_CREATION_CUTOFF_DATE = "2025-12-20";
        #endregion RPC_CONSTANTS
        #endregion WINDOWS_10
        #region hide notification tray by default
        #region RPC CONSTANTS
        /// <summary>
        /// "hideTray" differs from Hide_Tray's "hide_tray" by the underscore as well as by case, so
        /// even a case-insensitive match doesn't join them.
        /// </summary>
        public const string RPC_INI_SET_HIDETRAY = "hideTray";
        #endregion
        #endregion 
        #region DEPLOYMENT
        /// <summary>
        /// Some deployment names are a base plus "_manage": block_remote_input_manage is
        /// RPC_Host_BLOCK_REMOTE_INPUT with the suffix added. The lock pair uses two different
        /// bases, so these names can't all be derived by appending and each has to be written out.
        /// </summary>
        public const string RPC_Host_BLOCK_REMOTE_INPUT_MANAGE = "block_remote_input_manage";
        public const string RPC_Host_BLOCK_REMOTE_INPUT = "block_remote_input";
        public const string RPC_LOCK_ON_SESSION_END_MANAGE = "lock_host_screen_onsession_end_manage";
        public const string RPC_LOCK_ON_SESSION_END = "lock_on_session_end";
        public const string RPC_INI_BHS_DEPLOY_INSESSION_MANAGE = "blank_host_screen_insession_manage";
        public const string RPC_INI_BHS_DEPLOY_INSESSION = "bhs_deploy_insession";
        /// <summary>
        /// RPC_INI_BHS_DEPLOYMENT and RPC_DEPLOYMENT_BHS in the enterprise region both hold
        /// "bhs_deployment".
        /// </summary>
        public const string RPC_INI_BHS_DEPLOYMENT = "bhs_deployment";
        public const string RPC_INI_IDLE_TIMEOUT_MINUTES = "idle_timeout_minutes";
        public const string RPC_INI_IDLE_TIMEOUT_STATUS = "Idle_timeout_status";
        public const string RPC_INI_LOCK_REMOTEPC_NAME = "lock_remote_pc_name";
        public const string RPC_INI_LOCK_SETTINGS_ADMIN_ONLY = "lock_settings_admin_only";
        public const string RPC_INI_DISABLE_REMOTEPC_SHUTDOWN = "disable_remote_pc_shutdown";
        /// <summary>
        /// The incoming view-only pair and the wallpaper pair below follow the base-plus-"_manage"
        /// form, so each base is a prefix of its manage name.
        /// </summary>
        public const string RPC_INI_INCOMING_VIEWONLY_MODE_MANAGE = "incoming_view_only_mode_manage";
        public const string RPC_INI_INCOMING_VIEWONLY_MODE = "incoming_view_only_mode";

        public const string RPC_INI_REMOVE_WALLPAPER_ON_CONNECT_MANAGE = "remove_wallpaper_on_connect_manage";
        public const string RPC_INI_REMOVE_WALLPAPER_ON_CONNECT = "remove_wallpaper_on_connect";

        public const string RPC_INI_SYNC_WITH_OS_HOSTNAME = "sync_with_os_hostname";

        /// <summary>
        /// RPC_INI_CON_REQ_PERMISSION's value is a prefix of the status name, which adds "_status".
        /// </summary>
        public const string RPC_INI_CON_REQ_PERMISSION_STATUS = "con_req_permission_status";
        public const string RPC_INI_CON_REQ_PERMISSION = "con_req_permission";

        public const string RPC_SYNCED_OS_NAME = "SyncedOSName";
        public const string RPC_SYNCED_HOST_NAME = "SyncedHostName";

        public const string RPC_INI_REMOTE_SOUND = "rs_deployment";
        public const string RPC_INI_REMOTE_SOUND_MANAGE = "remote_sound_manage";

        public const string RPC_DEPLOYMENT_CP = "cp_deployment";
        public const string RPC_DEPLOYMENT_ID = "deployment_id";
        public const string RPC_DEPLOYMENT_NAME = "deployment_name";
        public const string RPC_DEPLOYMENT_COMPUTER_NAME_TYPE = "computer_name_type";
        public const string RPC_DEPLOYMENT_CREATED_DATE = "created_date";
        public const string RPC_DEPLOYMENT_GROUP_NAME = "team_name";
        /// <summary>
        /// RPC_DEPLOYMENT_ISDEFAULT is camel case, while the other deployment names in this block
        /// are lower case with underscores, so a case-sensitive reader has to use it exactly.
        /// </summary>
        public const string RPC_DEPLOYMENT_ISDEFAULT = "defaultDeploymentPackage";
        public const string RPC_DEPLOYMENT_FT = "file_transfer";
        public const string RPC_DEPLOYMENT_UC = "copy_paste";
        public const string RPC_DEPLOYMENT_LOCK_ON_SESSION_END = "ls_deployment";
        public const string RPC_DEPLOYMENT_BRI = "bri_deployment";
        public const string RPC_DEPLOYMENT_POLICY_CREATED_DATE = "policy_created_date";
        public const string RPC_DEPLOYMENT_POLICY_MODIFIED_DATE = "policy_modified_date";
        public const string RPC_DEPLOYMENT_POLICY_DESCRIPTION = "policy_description";
        public const string RPC_DEPLOYMENT_POLICY_NAME = "policy_name";
        public const string RPC_DEPLOYMENT_POLICY_UNIQUE_ID = "policy_unique_id";
        #endregion


        #region Flags
        /// <summary>
        /// The flag names are mixed in case: "Flag12" and "Flag8" start upper case and "flag7"
        /// lower, so under an ordinal comparison "Flag7" matches none of them.
        /// </summary>
        public const string RPC_FLAG12 = "Flag12";
        public const string RPC_FLAG8 = "Flag8";
        public const string RPC_FLAG7 = "flag7";
        public const string RPC_GROUP_INFO = "group_info";
        public const string RPC_GROUP_INFO_BROADCAST_MESSAGE = "GroupInfo Broadcast";
        #endregion

        public const string RPC_SHOW_CONFIGURE_BUTTON_FORCEFULLY = "ShowConfigureButtonForcefully";

        public const string RPC_LATEST_CONNECTION = "LatestConnection";
        public const string RPC_IS_LOCALPROXY_AUTOMATED = "Is_LocalProxy_Automated";
        #endregion

        #region EMAILCONSTANTS
        public const int EMAILALERTSHTTPTIMEOUT = 12000;
        public const string SUPPORT_MAIL_ID = "support@service.example";
        public const string RD_SUPPORT_MAIL_ID = "support@desktop-service.example";
        /// <summary>
        /// RPC_WINDOWS is the string "Windows", while the Windows OS code above is the int 1. The
        /// two differ in type and never compare equal.
        /// </summary>
        public const string RPC_REMOVE_HOST = "Remove Host";
        public const string RPC_PRETATION = "pretation";        
        public const string RPC_CIRTEMMYSK = "cirtemmysk";      
        public const string RPC_DEESV = "deesv";
        public const string RPC_WINDOWS = "Windows";
        #endregion
        #region RPC Notification TIME OUT
        /// <summary>
        /// Both are bare ints, and SCH_NOTIFICATION_TIME_OUT is three times NOTIFICATION_TIME_OUT,
        /// a ratio that holds only while both literals are changed together.
        /// </summary>
        public const int NOTIFICATION_TIME_OUT = 5;
        public const int SCH_NOTIFICATION_TIME_OUT = 15;

        #endregion

        #region Virtual Monitor
        #region RPC CONSTANTS
        /// <summary>
        /// VMD_VIRTUAL_MONITOR, VMD_ADDED_LIST and VMD_MONITOR_LIST contain spaces that are part of
        /// their values.
        /// </summary>
        public const string VMD_VIRTUAL_MONITOR = "Virtual Monitor";
        public const string VMD_DRIVER_INSTALL_STATE = "DriverInstallState";
        public const string VMD_INSTALL = "Install";
        public const string VMD_MODIFY_DRIVER = "ModifyDriver";
        public const string VMD_RUN_VM_APP = "RunVirtualMonitorApp";
        public const string VMD_IGNORE_RES_CHANGE = "IgnoreResoltionChange";
        public const string VMD_ADDED_LIST = "Added List";
        public const string VMD_MONITOR_LIST = "Monitor List";
        public const string VMD_CURRENT_DEVICE_NAME = "CurrentDeviceName";
        #endregion
        #endregion
        #region RPC CONSTANTS
        public const string RPC_INI_BLOCKTIME = "BlockTime";
        public const string RPC_INI_STARTTIME = "StartTime";
        /// <summary>
        /// "SSO" is contained in "NonSSO", so a Contains test for the SSO kind matches both, and
        /// only exact comparison separates the three login kinds.
        /// </summary>
        public const string RPC_INI_GENERAL_LOGIN = "NonSSO";
        public const string RPC_INI_SSO_LOGIN = "SSO";
        public const string RPC_INI_THIRD_LOGIN = "ThirdParty";
        /// <summary>
        /// The C# escape makes this a one-character string holding a single backslash, so "a" +
        /// DoubleSlash + "b" gives a\b, joined by the Windows path separator.
        /// </summary>
        public const string DoubleSlash = "\\";
        public const string APP_LAUNCH = "app_launch";
        public const string PATH = "Path";
        public const string CLASSIC_PROGRAM_DATA_PATH = "classicprogramdatapath";
        public const string CLASSIC_ZIP_PATH = "classiczippath";
        public const string PERFORMANCE_ZIP_PATH = "perfzippath";
        public const string LAUNCH_CLASSIC_DRIECT = "LaunchClassicDirect";
        public const string CLASSIC_ZIP_DOWNLOADED = "ClassicZipDownloadSuccessOrFail";
        public const string RPC_APPDATA = "AppData";
        public const string RPC_HOST_CONNECTED_STATE = "HostConnectedState";
        #endregion

        #region Service and Setting

        #region WIN DESKTOP SHARING CONSTANTS
        /// <summary>
        /// Used in concatenation, RPC_SMD_PREFIX + "42" gives "RPCSMD42" and "42" +
        /// RPC_SMD_MACID_SUFFIX gives "42_SMD".
        /// </summary>
        public const string RPC_SMD_PREFIX = "RPCSMD";
        public const string RPC_SMD_MACID_SUFFIX = "_SMD";
        public const string RPC_SMD_BROKER = "Br";
        public const string RPC_SMD_AES_ENCRIPTED = "AesEncrypted";
        public const string RPC_SMD_CLOSE_INSTANT = "CloseInstant";
        public const string RPC_SMD_LINK = "ShareMyDesktopLink";
        /// <summary>
        /// RPC_SMD holds the same text as SHAREMYDESKTOP.
        /// </summary>
        public const string RPC_SMD = "ShareMyDesktop";
        public const string RPC_SMD_VIEWER_COUNT = "count";
        public const string RPC_PNO = "pno";
        public const string RPC_SMD_MULT_VIEWER_COUNT = "multiple_ota_conn";
        /// <summary>
        /// These two values start with "SMS" rather than RPC_SMD_PREFIX's text, so a search for
        /// that prefix doesn't find them.
        /// </summary>
        public const string RPC_SMD_MONITORNUMBER = "SMSswitchedmonNum";
        public const string RPC_SMD_CONNECTED_MACHINES = "machine_list";
        public const string RPC_SMD_PAUSE_RESUME = "SMSpauseScreen";
        #endregion WIN DESKTOP SHARING CONSTANTS

        #region RPC CONSTANTS
        public const string RPC_BITBLT = "bitblt";
        public const string RPC_DONOTLAUNCHPL = "DoNotLaunchPL";
        public const string RPC_IS_LOGOFF = "IsLogOff";
        public const string RPC_LAN_DATA_IV = "LanDataIV";
        public const string RPC_LAN_DATA_YEK = "LANDataYek";
        public const string RPC_SMD_DP = "DP";
        #endregion
        #region vpn Sharemydesktop constants
        public const string RPC_VPN = "VPN";
        #endregion vpn Sharemydesktop constants
        #region ENTPRISE
        #region MSI KEYS

        #region RPC CONSTANTS
        public const string RPC_INI_SET_ENTERPRISEMSI = "RPCEnterpriseMSI";
        /// <summary>
        /// RPC_INI_SET_DEPLOYEMENTID's value is a prefix of the Different variant, and the MSI
        /// variant ends with that variant's full text. StartsWith and EndsWith tests on these names
        /// therefore match more than one.
        /// </summary>
        public const string RPC_INI_SET_DEPLOYEMENTID = "DeployementID";
        public const string RPC_INI_SET_DEPLOYEMENTIDDifferent = "DeployementIDDifferent";
        public const string RPC_INI_SET_MSIDEPLOYEMENTIDDifferent = "MSIDeployementIDDifferent";
        /// <summary>
        /// "RPCEnterprise" is a prefix of RPC_INI_SET_ENTERPRISEMSI's "RPCEnterpriseMSI", so only
        /// exact comparison separates them.
        /// </summary>
        public const string RPC_INI_ENTERPRISE = "RPCEnterprise";
        public const string RPC_INI_SET_GROUPNAME = "Groupname";
        public const string RPC_INI_SET_PERSONALKEY = "PersonalKey";
        public const string RPC_INI_SET_AUTOUPDATE = "AutoUpdate";
        public const string RPC_INI_SET_SHOWCONFIRM = "ShowConfirm";
        public const string RPC_INI_SEC_HELPDESK_INSTALLER = "HelpDeskInstaller";
        /// <summary>
        /// A file name with a .json extension, unlike the other names in this region, and, like the
        /// settings file names, it carries no folder.
        /// </summary>
        public const string RPC_INI_COMMAND_LINE_JSON = "CommandLine.json";
        public const string RPC_INI_LOCON_SESSIONEND_MSI = "LockOnSessionEndMSI";
        public const string RPC_INI_SET_MSIREMOTE_PRINT = "msi_remote_print";
        public const string RPC_INI_SET_COMPUTERNAME = "Computername";
        public const string RPC_HOST_CONFIGURATION_PERMISSION = "Host_configuration_permission";
        public const string RPC_INI_SET_INSTALLATION_FROM_MSI = "InstallationFromMsi";
        public const string RPC_INI_SET_REMOTE_UPDATE = "RemoteUpdate";
        public const string RPC_HOST_SUBSCRIPTION_DETAILS = "subscription_details";
        public const string RPC_HOST_SUBSCRIPTION_OPTION_ID = "subscription_optionId";
        public const string RPC_DEPLOYMENT_BHS = "bhs_deployment";
        /// <summary>
        /// This value is RPC_INI_LOCK_SETTINGS_ADMIN_ONLY's text plus "_deployment", so that name
        /// is a prefix of it.
        /// </summary>
        public const string RPC_DEPLOYMENT_LOCK_SETTINGS = "lock_settings_admin_only_deployment";
        public const string RPC_HOSTALLOWDENY = "HostAllowDeny";
        public const string RPC_HOST_ALLOWDENY_ACTION = "HostAllowDenyAction";
        public const string RPC_AUTO_ENABLE = "AutoEnable";
        public const string RPC_HOST_DISABLED = "HostDisabled";
        public const string RPC_INI_SET_ALLOWPASSWORDCHANGE = "AllowPasswordChange";

        public const string RPC_INI_SET_OTPCREATEDTIME = "OTPCreatedTime";
        public const string RPC_INI_SET_DISABLEMAILSENT = "DisablemailSent";
        #endregion
        #endregion
        #endregion
    }

    #endregion String values

}
