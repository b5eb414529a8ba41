// 016's viewer models (built in this assembly from ../016_ObriTo/src/GalviRio) and 015's PerformanceV2 (ObriTo), under the launcher's names
global using PerformanceHostWebsocketJson = GalviRio.PerformanceHostWebsocketJson;
global using PerformanceHostMsgTo = GalviRio.PerformanceViewerMsgToClass;
global using PerformanceHostMessageDetails = GalviRio.PerformanceViewerMsgToMessageDetailsClass;
global using PerformanceHostDeatils = GalviRio.PerformanceHostDetails;
global using PerformanceV2 = ObriTo.PerformanceV2;
// 008's web error reply (ObriTo)
global using WebExceptionResponse = ObriTo.WebExceptionResponse;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;

namespace RPCWebOpener
{
    /// <summary>
    /// The launch link's "key:value" pairs (see LaunchLink.CommandLineArgToJsonObject); the names are the link's keys.
    /// </summary>
    public class CommadLineArgs
    {
        /// <summary>
        /// Every property is a string, flags included, because GetItemandValue quotes each value,
        /// so isNewUser:1 arrives as "1". A key absent from the link leaves its property null.
        /// </summary>
        public string status { get; set; }
        public string username { get; set; }
        public string ownerTopicId { get; set; }
        public string macId { get; set; }
        public string hostDesc { get; set; }
        public string isNewUser { get; set; }
        public string isProxyEnabeld { get; set; }
        public string brokerServer { get; set; }
        public string hostIp { get; set; }
        public string isSoundEnabled { get; set; }
        public string hostVersion { get; set; }
        public string hostOSVersion { get; set; }
        public string viewerAccessToken { get; set; }
        public string proxy { get; set; }
        public string host_os { get; set; }
        public string show_key_prompt { get; set; }
        public string sys_auth { get; set; }
        public string host_publicip { get; set; }
        public string connectmsg_timestamp { get; set; }
        public string sessionIdleTimeout { get; set; }
        public string flag5 { get; set; }
        public string flag8 { get; set; }
        public string flag9 { get; set; }
        public string flag12 { get; set; }
        public string webLoginUser { get; set; }
        public string ruid { get; set; }
        public string suid { get; set; }
    }

    /// <summary>
    /// The host that this launch connects to, taken from the launch arguments.
    /// </summary>
    public class HostDetailsMessage
    {
        /// <summary>
        /// Uses a subset of the CommadLineArgs names, with the same spelling.
        /// </summary>
        public string username { get; set; }
        public string macId { get; set; }
        public string hostDesc { get; set; }
        public string brokerServer { get; set; }
        public string hostVersion { get; set; }
        public string host_os { get; set; }
        public string proxy { get; set; }
        public string viewerAccessToken { get; set; }
        public string webLoginUser { get; set; }
    }

    public class userTypeInfo
    {
        /// <summary>
        /// Defaults to empty, unlike user_type_infoJson below, so unset fields read as empty rather
        /// than null.
        /// </summary>
        public string topic { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string plan_desc { get; set; } = string.Empty;
        public string userType { get; set; } = string.Empty;
    }

    public class user_type_infoJson
    {
        /// <summary>
        /// Has the same four fields as userTypeInfo but no defaults, so a field missing from the
        /// JSON text stays null.
        /// </summary>
        public string topic { get; set; }
        public string first_name { get; set; }
        public string plan_desc { get; set; }
        public string userType { get; set; }
    }

    /// <summary>
    /// The GetUserInfoUrl reply.
    /// </summary>
    public class NewUserTypeJson
    {
        public string status { get; set; }
        /// <summary>
        /// The reply's numeric code, alongside the text status.
        /// </summary>
        public int code { get; set; }
        public UserInfoMessage message { get; set; }
    }

    public class UserInfoMessage
    {
        /// <summary>
        /// A JSON text of user_type_infoJson.
        /// </summary>
        public string user_type_info { get; set; }
        /// <summary>
        /// Typed as ZaldaRio.UserComputerSettingsJson, not as the userComputerSettings class of
        /// this namespace.
        /// </summary>
        public ZaldaRio.UserComputerSettingsJson userComputerSettings { get; set; }
    }

    public class userComputerSettings
    {
        /// <summary>
        /// Only file_transfer, remote_print, remote_reboot and sys_auth default to empty; the other
        /// settings stay null until set.
        /// </summary>
        public string file_transfer { get; set; } = string.Empty;
        public string enable_concurrent_remote_sessions { get; set; }
        public string remote_print { get; set; } = string.Empty;
        public string remote_reboot { get; set; } = string.Empty;
        public string sys_auth { get; set; } = string.Empty;
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string remote_sound { get; set; }
        public string hide_tray { get; set; }
        public string block_remote_input { get; set; }
        public string blank_host_screen { get; set; }
    }

    public class Features
    {
        /// <summary>
        /// A new instance has every feature false.
        /// </summary>
        public bool enableFileTransfer { get; set; }
        public bool enableRestart { get; set; }
        public bool enableBlockInput { get; set; }
        public bool enableBHS { get; set; }
        public bool enableWindowsAuthentication { get; set; }
    }

    public class Accesscontrolsettings
    {
        /// <summary>
        /// Both are false until set.
        /// </summary>
        public bool enableWindowsAuthentication { get; set; }
        public bool enablePersonalKeyAuthentication { get; set; }
    }

    /// <summary>
    /// What the user entered (or had saved) for the host's personal key and login.
    /// </summary>
    public class AuthenticationCredentials
    {
        /// <summary>
        /// The three texts start empty rather than null, and IsHostAuthenticationRemembered starts
        /// false.
        /// </summary>
        public string HostPersonalKeyEntered { get; set; } = string.Empty;
        public string HostProfileUsernameEntered { get; set; } = string.Empty;
        public string HostProfilePasswordEntered { get; set; } = string.Empty;
        public bool IsHostAuthenticationRemembered { get; set; }
    }

    public class ChatDetails
    {
        public string best_proxy { get; set; }
        public string machine_id { get; set; }
        public string connection_id { get; set; }
        public string remote_machine_name { get; set; }
        public string remote_os { get; set; }

        public override string ToString()
        {
            // Serializes with Newtonsoft using the property names as written, e.g.
            // {"best_proxy":...,"machine_id":...}, and null properties appear as null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }

    public class ChatMessageTO
    {
        public string message_type { get; set; }
        /// <summary>
        /// An envelope made of message_type plus nested details, addressed by to_machine_id and
        /// to_username.
        /// </summary>
        public ChatDataMessageToDetails message_details { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
    }

    public class ChatDataMessageToDetails
    {
        public string type { get; set; }
        /// <summary>
        /// A string, so any JSON put here is sent as escaped text inside the details.
        /// </summary>
        public string chat_details { get; set; }
    }

    public class HostLoggInStateMessageTo
    {
        public string message_type { get; set; }
        /// <summary>
        /// Same envelope shape as ChatMessageTO, with its own details type.
        /// </summary>
        public HostLoggInStateMessageToDetails message_details { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
    }

    public class HostLoggInStateMessageToDetails
    {
        public string type { get; set; }
        public string operation { get; set; }
        public string connection_type { get; set; }
        public string scheduler_uid { get; set; }
        /// <summary>The host's name, in a restart ("restart", "saferestart"); left out of the other messages when unset.</summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string hostdesc { get; set; }
        /// <summary>
        /// Like hostdesc, this is left out of the serialized JSON when null rather than written as
        /// null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string viewer_pt { get; set; }
    }

    public class PerformanceWhiteBoardDataMessageTO
    {
        public string message_type { get; set; }
        /// <summary>
        /// Same envelope again, with whiteboard_data carried as a string.
        /// </summary>
        public PerformanceWhiteBoardDataMessageToDetails message_details { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
    }

    public class PerformanceWhiteBoardDataMessageToDetails
    {
        public string type { get; set; }
        public string whiteboard_data { get; set; }
    }

    public class PerformanceRequestPermissionMsgDetails
    {
        public string permissionStatus { get; set; }
    }

    public class PerformanceAuthFailMsgDetails
    {
        public bool isAuthenticated { get; set; }
        public bool isLocked { get; set; }
        public int waitTime { get; set; }
        public string authenticatedType { get; set; }
        public bool hostLoggedInDifferentAccount { get; set; }
    }

    public class PerformanceStartChatClientMsgDetails
    {
        public string serverUrl { get; set; }
        public string connectionId { get; set; }
        /// <summary>
        /// hostVersion is a string here, while CodeEngineConnectionDetails keeps HostVersion as an
        /// int.
        /// </summary>
        public string hostVersion { get; set; }
    }

    public class PerformanceReconnection
    {
        public string bestProxy { get; set; }
        public string connectionId { get; set; }
        public string sessionKey { get; set; }
    }

    /// <summary>
    /// The CodecEngine's command line, one "--name=value" per set property (see ConstructCommandLineForCodecEngine).
    /// </summary>
    public class PerformanceConnectionCommandLineArgs
    {
        /// <summary>
        /// connectionId is a long and hardwareStatus a uint; these are the only numbers here that
        /// are not int.
        /// </summary>
        public int enableConsole { get; set; }
        public string appMode { get; set; }
        public string url { get; set; }
        public int useSSL { get; set; }
        public string userName { get; set; }
        public string machineId { get; set; }
        public string machineDesc { get; set; }
        public string token { get; set; }
        public int enableUDP { get; set; }
        public int enableClipboard { get; set; }
        public int enableFileTransfer { get; set; }
        public int enableRemotePrint { get; set; }
        public string tokenOwner { get; set; }
        public string sessionKey { get; set; }
        public long connectionId { get; set; }
        public string remoteVersion { get; set; }
        public string viewerName { get; set; }
        public uint hardwareStatus { get; set; }
        public int enableChat { get; set; }
        public int enableWhiteboard { get; set; }
        public int enableRecording { get; set; }
        public int enableBHS { get; set; }
        public int enableTakeScreenshot { get; set; }
        public int enableBlockRemoteInput { get; set; }
        public int enableRestart { get; set; }
        public int inactivityTimeout { get; set; }
        public int enableRemoteSound { get; set; }
        public int enableLockOnSessionEnd { get; set; }
        public string deploymentId { get; set; }
        public string policyId { get; set; }
        public string recordingPath { get; set; }
        public int enableClassicFT { get; set; }
        public int uiProcessId { get; set; }
        public string eventPrefix { get; set; }
        public string proxyIndex { get; set; }
        public string webLauncher { get; set; }
    }

    /// <summary>
    /// One CodecEngine session of this launcher (see AddCodeEngineConnectionDetailsOnSuccess).
    /// </summary>
    public class CodeEngineConnectionDetails
    {
        /// <summary>
        /// Text properties start empty rather than null, and ConnectionState starts at Default, the
        /// enum's first value.
        /// </summary>
        public string MachineID { get; set; } = string.Empty;
        public string UserTopic { get; set; } = string.Empty;
        public PerformanceHostConnectionState ConnectionState { get; set; }
        public int ProccessID { get; set; }
        public bool IsConnected { get; set; }
        public string ProxyServer { get; set; } = string.Empty;
        public Process ViewerProcess { get; set; }
        public string PolicyUniqueId { get; set; } = string.Empty;
        public bool EnableFT { get; set; }
        /// <summary>
        /// ViewerProcess and NamedPipeServer are null on a new instance.
        /// </summary>
        public NamedPipeServerStream NamedPipeServer { get; set; }
        public string HostName { get; set; } = string.Empty;
        public string Resource_Scheduler_Id { get; set; } = string.Empty;
        /// <summary>
        /// HostOS and HostVersion are numbers, not the text forms host_os and hostVersion of the
        /// launch link.
        /// </summary>
        public int HostOS { get; set; }
        public int HostVersion { get; set; }
        public bool isHostServiceDeepIntegrated { get; set; }
        public bool IsCredentialsSaved { get; set; }
        /// <summary>
        /// IsCredentialsSaved and IsRememberTicked are separate flags, and both are false on a new
        /// instance.
        /// </summary>
        public bool IsRememberTicked { get; set; }
        public string PersonalKey { get; set; } = string.Empty;
        public string WinUserName { get; set; } = string.Empty;
        public string WinPassword { get; set; } = string.Empty;
    }

    public class ResourceSchedulerGroup
    {
        /// <summary>
        /// Pairs a resource with its scheduler by id and name.
        /// </summary>
        public string resource_unique_id { get; set; }
        public string resource_name { get; set; }
        public string scheduler_unique_id { get; set; }
        public string scheduler_name { get; set; }
    }
}

namespace RPCWebOpener
{
    /// <summary>
    /// Sequential layout keeps the eight 16-bit fields in declaration order, matching the Win32
    /// SYSTEMTIME, so DayOfWeek must stay third.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public struct SYSTEMTIME
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public struct TIME_ZONE_INFORMATION
    {
        /// <summary>
        /// Matches Win32 TIME_ZONE_INFORMATION field for field. Bias is in minutes, with UTC equal
        /// to local time plus the bias.
        /// </summary>
        public int Bias;
        /// <summary>
        /// ByValTStr with the Unicode charset marshals a fixed 32-character buffer inline, as in
        /// the native struct.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 32)]
        public string StandardName;
        public SYSTEMTIME StandardDate;
        public int StandardBias;
        /// <summary>
        /// Uses the same fixed 32-character buffer for the daylight name.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DaylightName;
        public SYSTEMTIME DaylightDate;
        /// <summary>
        /// Added to Bias during daylight time, as StandardBias is during standard time.
        /// </summary>
        public int DaylightBias;
    }
}
