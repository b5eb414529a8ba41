// the launcher's models (ZaldaRio.csproj), which the viewer shares
global using ChatDataMessageToDetails = RPCWebOpener.ChatDataMessageToDetails;
global using ChatDetails = RPCWebOpener.ChatDetails;
global using ChatMessageTO = RPCWebOpener.ChatMessageTO;
global using HostLoggInStateMessageTo = RPCWebOpener.HostLoggInStateMessageTo;
global using HostLoggInStateMessageToDetails = RPCWebOpener.HostLoggInStateMessageToDetails;
global using PerformanceAuthFailMsgDetails = RPCWebOpener.PerformanceAuthFailMsgDetails;
global using PerformanceRequestPermissionMsgDetails = RPCWebOpener.PerformanceRequestPermissionMsgDetails;
global using PerformanceWhiteBoardDataMessageTO = RPCWebOpener.PerformanceWhiteBoardDataMessageTO;
global using PerformanceWhiteBoardDataMessageToDetails = RPCWebOpener.PerformanceWhiteBoardDataMessageToDetails;
global using AuthenticationCredentials = RPCWebOpener.AuthenticationCredentials;
global using PerformanceReconnection = RPCWebOpener.PerformanceReconnection;
global using PerformanceStartChatClientMsgDetails = RPCWebOpener.PerformanceStartChatClientMsgDetails;
global using CodeEngineConnectionDetails = RPCWebOpener.CodeEngineConnectionDetails;
global using PerformanceHostConnectionState = RPCWebOpener.PerformanceHostConnectionState;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// The signed-in account's roles, read from the ini at login.
    /// </summary>
    public class UserType
    {
        /// <summary>
        /// Each role is its own flag, and setting one never clears another, so an instance can
        /// report several roles at once or none at all.
        /// </summary>
        public bool User { get; set; }
        public bool SuperAdmin { get; set; }
        public bool SubUser { get; set; }
        public bool SubAdmin { get; set; }
        public bool GroupUser { get; set; }
        public bool FreeSubUser { get; set; }
    }

    /// <summary>
    /// A group (team) of the host list.
    /// </summary>
    public class GroupModel
    {
        /// <summary>
        /// Index and IsSelected are plain values with no link to TeamId; TeamId and TeamName start
        /// empty rather than null.
        /// </summary>
        public int Index { get; set; }
        public string TeamId { get; set; } = string.Empty;
        public string TeamName { get; set; } = string.Empty;
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// A classic (CoreViewer) session that this viewer has open.
    /// </summary>
    public class ActiveConnectionDetails
    {
        /// <summary>
        /// Every string starts empty, so a partly filled record reads as empty text rather than
        /// null.
        /// </summary>
        public string HostMachineId { get; set; } = string.Empty;
        public string HostMachineName { get; set; } = string.Empty;
        public string UserTopic { get; set; } = string.Empty;
        public string Resource_Scheduler_Id { get; set; } = string.Empty;
        public string HostKey { get; set; } = string.Empty;
        public string HostOSUser { get; set; } = string.Empty;
        public string HostOSPass { get; set; } = string.Empty;
        /// <summary>
        /// HostOS and iHostVersion are plain ints, not one of the OS enums, so any number is stored
        /// here unchecked.
        /// </summary>
        public int HostOS { get; set; }
        public int iHostVersion { get; set; }
        public bool IsPerformanceConnection { get; set; }
        public bool IsConnectionPool { get; set; }
        public bool IsHostServiceDeepIntegarted { get; set; }
        /// <summary>
        /// The CoreViewer process of this session; it stays null until assigned, so code reading it
        /// has to allow for that.
        /// </summary>
        public Process CoreViewerProcess { get; set; }
    }

    /// <summary>
    /// Body of a classic connect request sent to a host; the names are the JSON keys.
    /// </summary>
    public class ClassicConnectionMessageDetails
    {
        /// <summary>
        /// Every key starts as an empty string, so serialising an untouched instance still writes
        /// all keys, with empty values instead of nulls. Yes-or-no keys such as reconnect,
        /// allow_deny or WinL are strings too, so the exact text sent is whatever the caller
        /// stores.
        /// </summary>
        public string type { get; set; } = string.Empty;
        public string hostdesc { get; set; } = string.Empty;
        public string conntype { get; set; } = string.Empty;
        public string viewer_u_desc { get; set; } = string.Empty;
        public string ver { get; set; } = string.Empty;
        public string enc { get; set; } = string.Empty;
        public string emailid { get; set; } = string.Empty;
        public string ip { get; set; } = string.Empty;
        public string issoundenabled { get; set; } = string.Empty;
        public string viewer_username { get; set; } = string.Empty;
        public string firstname { get; set; } = string.Empty;
        public string viewer_topicid { get; set; } = string.Empty;
        public string pno { get; set; } = string.Empty;
        public string vproxy { get; set; } = string.Empty;
        public string pref { get; set; } = string.Empty;
        public string rscp { get; set; } = string.Empty;
        public string icon { get; set; } = string.Empty;
        public string dnd { get; set; } = string.Empty;
        public string blk { get; set; } = string.Empty;
        public string pri { get; set; } = string.Empty;
        public string hostOsname { get; set; } = string.Empty;
        public string hostOspass { get; set; } = string.Empty;
        public string res { get; set; } = string.Empty;
        public string icp { get; set; } = string.Empty;
        public string video_fmt { get; set; } = string.Empty;
        public string allow_deny { get; set; } = string.Empty;
        public string reconnect { get; set; } = string.Empty;
        public string WinL { get; set; } = string.Empty;
        public string unicode { get; set; } = string.Empty;
        public string RDP { get; set; } = string.Empty;
        public string lut { get; set; } = string.Empty;
        public string lst { get; set; } = string.Empty;
    }

    /// <summary>
    /// Login reply pushed by the service; the names are the JSON keys.
    /// </summary>
    public class LoginAPIMessageClass
    {
        /// <summary>
        /// No defaults here: a key missing from the reply leaves its string null, and
        /// hosts_allowed, the one number, reads 0.
        /// </summary>
        public string broker_server { get; set; }
        public string userType { get; set; }
        public string username { get; set; }
        public string comp_pref { get; set; }
        public string plan_type { get; set; }
        public string account_status { get; set; }
        public string plan_desc { get; set; }
        public string access_token { get; set; }
        public int hosts_allowed { get; set; }
        public string trust_token { get; set; }
        public string first_name { get; set; }
        public string proxy_topic { get; set; }
        public string ecomFlag { get; set; }
        public string parent_user_creation_date { get; set; }
    }

    /// <summary>
    /// Which preference options the Preference view shows.
    /// </summary>
    public class PreferenceUIOptions
    {
        /// <summary>
        /// All options start false, so a new instance shows none of them until something sets its
        /// flag.
        /// </summary>
        public bool UnlockSettings { get; set; }
        public bool RemoveWallPaper { get; set; }
        public bool ConnectViaActiveSession { get; set; }
        public bool AllowWindowsLogin { get; set; }
        public bool BlankHostScreen { get; set; }
        public bool RemotePrint { get; set; }
        public bool ShowWhoIsAccessing { get; set; }
        public bool WakeOnLan { get; set; }
        public bool SystemPowerOptions { get; set; }
        public bool UseHardwareAcceleration { get; set; }
        public bool StartWithWindows { get; set; }
        public bool VirtualDisplay { get; set; }
    }

    /// <summary>
    /// Pairs a viewer's machine ID with its name; both start as empty strings.
    /// </summary>
    public class ConnectedViewerInfoClass
    {
        public string viewerMachineID { get; set; } = string.Empty;
        public string viewerName { get; set; } = string.Empty;
    }

    /// <summary>
    /// What WEBAPI makes of a failed request: the exception and the account status it carried.
    /// </summary>
    public class ParseWebExceptionResult
    {
        /// <summary>
        /// Both strings stay null unless set, so a caller can tell an unfilled result from an empty
        /// one.
        /// </summary>
        public string webExecption { get; set; }
        public string accountStatus { get; set; }
    }

    /// <summary>
    /// StartTime reads DateTime.MinValue and ErrorCode 0 until set; ProxyPairTime is kept as text,
    /// not as a time value.
    /// </summary>
    public class PerformanceConnectionTimeInfo
    {
        public DateTime StartTime { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public string ProxyPairTime { get; set; }
    }

    /// <summary>
    /// A session that a host reported through get-host-state.
    /// </summary>
    public class GetHostStateDetails
    {
        public string HostMachineName { get; set; } = string.Empty;
        public string HostMachineId { get; set; } = string.Empty;
        public string UserTopic { get; set; } = string.Empty;
        public string Resource_Scheduler_Id { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the string fields, which start empty, Operation holds the enum's zero value until
        /// it is assigned.
        /// </summary>
        public ResponseFromHostMessageTo Operation { get; set; }
        public string PersonalKey { get; set; } = string.Empty;
        public string WinAuthUserName { get; set; } = string.Empty;
        public string WinAuthPassword { get; set; } = string.Empty;
        public bool IsConnectionPool { get; set; }
        public bool IsPerformanceConnection { get; set; }
    }

    /// <summary>
    /// A host's get-host-state reply; the names are the JSON keys.
    /// </summary>
    public class HostLoggedInResultDetails
    {
        /// <summary>
        /// Every field, idle_time included, is a string, so any numeric reading is left to the code
        /// that uses the reply, and missing keys leave nulls.
        /// </summary>
        public string state { get; set; }
        public string idle_time { get; set; }
        public string connection_type { get; set; }
        public string operation { get; set; }
        public string from_machine_id { get; set; }
    }

    /// <summary>
    /// Pairs a host machine ID with the operation for that host; the ID has no default and starts
    /// null.
    /// </summary>
    public class HostConnectionTimer
    {
        public ResponseFromHostMessageTo Operation { get; set; }
        public string HostMachineID { get; set; }
    }

    public class ContextMenuInfo
    {
        public string MacId { get; set; }
        public string UserTopic { get; set; }

        /// <summary>
        /// Two menu keys are equal when both MacId and UserTopic match by ordinal, case-sensitive
        /// comparison; a null argument or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ContextMenuInfo other && other.MacId == MacId && other.UserTopic == UserTopic;
        }

        public override int GetHashCode()
        {
            // Null parts hash as empty strings, so equal keys always hash alike. XOR is symmetric,
            // so ("a", "b") and ("b", "a") share a hash, and Equals still keeps them apart.
            return (MacId ?? string.Empty).GetHashCode() ^ (UserTopic ?? string.Empty).GetHashCode();
        }
    }

    public class ContextMenuInfoItem
    {
        /// <summary>
        /// Joins a WPF ContextMenu to the key it was built for; GroupInfo holds the group key, such
        /// as "-2" for the recently accessed group (RECENTLY_ACCESSED_LIST_KEY).
        /// </summary>
        public ContextMenu contextMenu { get; set; }
        public string GroupInfo { get; set; }
        public ContextMenuInfo contextmenuinfo { get; set; }
        public string Resource_scheduler_uid { get; set; }
    }

    /// <summary>An attended-access session started from this viewer.</summary>
    public class AttendedSessionInfo
    {
        /// <summary>
        /// Sets all three values at once; the setters stay public, so the values can still change
        /// after construction.
        /// </summary>
        public AttendedSessionInfo(string sessionID, int processID, string macid)
        {
            SessionID = sessionID;
            ProcessId = processID;
            Macid = macid;
        }

        public string SessionID { get; set; }
        public int ProcessId { get; set; }
        public string Macid { get; set; }
    }

    /// <summary>A step of the inactivity slider: its tick, the minutes stored in the ini ("1440" is Off) and its text.</summary>
    public class InactivitySetting
    {
        /// <summary>
        /// TimeoutValue is kept as text, in the form stored in the ini, and is not parsed to a
        /// number.
        /// </summary>
        public InactivitySetting(int sliderIndex, string timeoutValue, string displayText)
        {
            SliderIndex = sliderIndex;
            TimeoutValue = timeoutValue;
            DisplayText = displayText;
        }

        public int SliderIndex { get; set; }
        public string TimeoutValue { get; set; }
        public string DisplayText { get; set; }
    }

    public class AutoConfigureHostResponse
    {
        /// <summary>
        /// status and message are text and code is a number; they stay null or 0 when absent from
        /// the reply.
        /// </summary>
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }

    public class SchedulerHostDetailJson
    {
        /// <summary>
        /// Three IDs, all strings, left null when absent.
        /// </summary>
        public string machine_id { get; set; }
        public string scheduler_uid { get; set; }
        public string resource_uid { get; set; }
    }

    public class WhiteListedIPMessage
    {
        /// <summary>
        /// Starts as an empty list, so an instance made without this key can be enumerated without
        /// a null check.
        /// </summary>
        public List<string> whitelisted_ipaddress { get; set; } = new List<string>();
    }

    /// <summary>
    /// A row key of the Listing selection: the same item in a rebuilt list.
    /// </summary>
    public class SelectedItemClass
    {
        public string MachineID { get; set; }
        public string UserTopic { get; set; }
        public string CurrentGroupName { get; set; }
        public string group_info { get; set; }
        public bool IsGroup { get; set; }

        public override bool Equals(object obj)
        {
            // All five parts must match, with strings compared ordinally and case-sensitively, so
            // the same machine under another group or topic is a different selection.
            return obj is SelectedItemClass other && other.MachineID == MachineID && other.UserTopic == UserTopic
                && other.CurrentGroupName == CurrentGroupName && other.group_info == group_info && other.IsGroup == IsGroup;
        }

        public override int GetHashCode()
        {
            // Joins the parts with "|" and hashes the string; nulls add nothing. For example,
            // MachineID "m1", UserTopic "t", CurrentGroupName "g", group_info "-2" and IsGroup
            // true give "m1|t|g|-2|True". Equal keys build the same string and so hash alike.
            return ((MachineID ?? string.Empty) + "|" + UserTopic + "|" + CurrentGroupName + "|" + group_info + "|" + IsGroup).GetHashCode();
        }
    }
}
