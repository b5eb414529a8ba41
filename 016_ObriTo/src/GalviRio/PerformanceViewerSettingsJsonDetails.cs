/*
 * Data-only classes with no methods, shaped as a nested settings document, flattened login and
 * user-type records, and message payloads. No serializer attributes are present. A name-based
 * serializer therefore maps these member names straight to keys, and renaming a member changes
 * which key it reads or writes.
 */
using System.Collections.Generic;

namespace GalviRio
{
    public class PerformanceViewerSettingsJsonDetails
    {
        /// <summary>
        /// This is a public field, not a property. Newtonsoft.Json serializes public fields too,
        /// but code that reflects only over properties will not see it.
        /// </summary>
        public PerformanceViewerRegistrationDetails registration;
        public bool isRegistrationValid { get; set; }
        public int inactivityTimeout { get; set; }
        public string recordingFilePath { get; set; }
        /// <summary>
        /// Each entry pairs a machineID with stored authentication. The list has no initializer, so
        /// it stays null until assigned.
        /// </summary>
        public List<PerformanceViewerSessionSettingsDetails> sessionSettings { get; set; }
        public PerformanceViewerUserTypeDetails userTypeInfo { get; set; }
        public PerformanceViewerUserComputerSettingsDetails userComputerSettings { get; set; }
        public PerformanceViewerPreferenceSettingsDetails preferenceSettings { get; set; }
    }

    public class PerformanceViewerRegistrationDetails
    {
        public string emailAddress { get; set; }
        public string brokerServer { get; set; }
        public string userName { get; set; }
        public string machineID { get; set; }
        public string token { get; set; }
    }

    public class PerformanceViewerSessionSettingsDetails
    {
        public string machineID { get; set; }
        public PerformanceViewerAuthenticationDetails authentication { get; set; }
    }

    public class PerformanceViewerAuthenticationDetails
    {
        public bool remember { get; set; }
        public string personalKey { get; set; }
        public string personalKeyV2 { get; set; }

        public string userName { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// These members start as "" rather than null, so deserializing a document that omits a key
    /// leaves "" there.
    /// </summary>
    public class PerformanceViewerUserTypeDetails
    {
        public string topic { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string plan_desc { get; set; } = string.Empty;
        public string userType { get; set; } = string.Empty;
    }

    /// <summary>
    /// Feature switches are strings, not bools. Four start empty and five start null, so readers
    /// must handle both.
    /// </summary>
    public class PerformanceViewerUserComputerSettingsDetails
    {
        public string file_transfer { get; set; } = string.Empty;
        public string enable_concurrent_remote_sessions { get; set; }
        public string remote_print { get; set; } = string.Empty;
        public string remote_reboot { get; set; } = string.Empty;
        public string sys_auth { get; set; } = string.Empty;
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string remote_sound { get; set; }
        public string in_session_indicator { get; set; }
    }

    public class PerformanceViewerPreferenceSettingsDetails
    {
        public bool enable_recording { get; set; }
        /// <summary>
        /// Kept as a string, so callers must parse it before using it as a number.
        /// </summary>
        public string recording_size_limit { get; set; } = "0"; // in MB's
    }

    /// <summary>
    /// A flat counterpart of the user-type details plus the computer-settings switches; every value
    /// stays a string.
    /// </summary>
    public class PerformanceViewerGetUserType
    {
        public string Topic { get; set; }
        public string PlanDesc { get; set; }       
        public string UserType { get; set; }
        public string SystemAuth { get; set; }
        public string FileTransfer { get; set; }
        public string ConcurrentSessions { get; set; }
        public string RemoteReboot { get; set; }
        public string RemotePrint { get; set; }
        public string SessionRecording { get; set; }
        public string VideoChat { get; set; }
        public string RemoteSound { get; set; }
        public string InSessionIndicator { get; set; }
    }

    /// <summary>
    /// A flat summary of a login: the registration fields, recording path, inactivity value and
    /// recording preferences.
    /// </summary>
    public class PerformanceViewerLogin
    {
        public bool Login { get; set; }
        public string MachineID { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
        public string Broker { get; set; }
        public string RecordingFilePath { get; set; }
        public int Inacitivity { get; set; }
        public string Topic { get; set; }
        public string FirstName { get; set; }
        public bool EnableAutoRecording { get; set; }
        public string AutoRecordingSizeLimit { get; set; }
    }

    /// <summary>
    /// An envelope for a targeted message: a type string, a details object, and the target machine
    /// id and username.
    /// </summary>
    public class PerformanceViewerMsgToClass
    {
        public string message_type { get; set; }
        public PerformanceViewerMsgToMessageDetailsClass message_details { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
    }

    /// <summary>
    /// A fresh instance serializes its three members as "" rather than null.
    /// </summary>
    public class PerformanceViewerMsgToMessageDetailsClass
    {
        public string msg { get; set; } = string.Empty;
        public string viewer_username { get; set; } = string.Empty;
        public string viewer_topicid { get; set; } = string.Empty;
    }

    /// <summary>
    /// Every member is a string, including flag-like ones such as enableFT, allowDeny and
    /// isReconnection, so their meaning depends on the text the sender uses.
    /// </summary>
    public class PerformanceViewerMsgToMessageDetails
    {
        public string machineId { get; set; }
        public string userName { get; set; }
        public string viewerVersion { get; set; }
        public string remoteOS { get; set; }
        public string viewerIp { get; set; }
        public string hostName { get; set; }
        public string viewerName { get; set; }
        public string registeredEmailId { get; set; }
        public string fileTransferAuth { get; set; }
        public string enableAuth { get; set; }
        public string personalKey { get; set; }
        public string userNameWin { get; set; }
        public string password { get; set; }
        public string sessionKey { get; set; }
        public string connectionId { get; set; }
        public string enableFT { get; set; }
        public string enableRemotePrint { get; set; }
        public string allowDeny { get; set; }
        public string lut { get; set; }
        public string lst { get; set; }
        public string isReconnection { get; set; }
        public string proxyIndex { get; set; }
        public string vproxy { get; set; }
        public string firstName { get; set; }
    }

    /// <summary>
    /// A minimal payload of message text plus the sending machine id and username.
    /// </summary>
    public class PerformanceHostWebsocketJson
    {
        public string msg { get; set; }
        public string from_machine_id { get; set; }
        public string from_username { get; set; }
    }
}
