/*
 * Property-bag classes with no behavior that hold viewer settings, registration, per-machine
 * authentication, user type, computer permissions and preferences, plus login and message shapes.
 * PerformanceViewerSettingsJsonDetails is the root and nests most of the others.
 * PerformanceViewerGetUserType and PerformanceViewerLogin carry many of the same values flat,
 * under PascalCase names. Several strings default to empty text and recording_size_limit to "0",
 * so those read as non-null even when nothing assigns them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace GalviRio
{
    public class PerformanceViewerSettingsJsonDetails
    {
        public bool isRegistrationValid { get; set; }
        /// <summary>
        /// Declared as a field, not a property, so serializers that bind only properties by
        /// default, such as System.Text.Json, leave it null unless field binding is enabled.
        /// </summary>
        public PerformanceViewerRegistrationDetails registration;
        public int inactivityTimeout { get; set; }
        public string recordingFilePath { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null unless assigned.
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
        /// <summary>
        /// Each entry pairs a machineID with its authentication details; nothing here prevents
        /// duplicate IDs.
        /// </summary>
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
    public class PerformanceViewerUserTypeDetails
    {
        public string topic { get; set; } = String.Empty;
        public string first_name { get; set; } = String.Empty;
        public string plan_desc { get; set; } = String.Empty;
        public string userType { get; set; } = String.Empty;
    }
    public class PerformanceViewerUserComputerSettingsDetails
    {
        public string file_transfer { get; set; } = String.Empty;
        public string remote_print { get; set; } = String.Empty;
        public string remote_reboot { get; set; } = String.Empty;
        public string sys_auth { get; set; } = String.Empty;
        /// <summary>
        /// These five have no initializer, unlike the four above, so they are null when never
        /// assigned.
        /// </summary>
        public string enable_concurrent_remote_sessions { get; set; }
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string remote_sound { get; set; }
        public string in_session_indicator { get; set; }
    }
    public class PerformanceViewerPreferenceSettingsDetails
    {
        public bool enable_recording { get; set; }
        /// <summary>
        /// Held as text rather than a number, with "0" as the default.
        /// </summary>
        public string recording_size_limit { get; set; } = "0";
    }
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
    public class PerformanceViewerLogin
    {
        public bool Login { get; set; }
        public string MachineID { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
        public string Broker { get; set; }
        public string RecordingFilePath { get; set; }
        /// <summary>
        /// The name is spelled as declared, and renaming it changes any name-based serialization.
        /// </summary>
        public int Inacitivity { get; set; }
        public string Topic { get; set; }
        public string FirstName { get; set; }
        public bool EnableAutoRecording { get; set; }
        public string AutoRecordingSizeLimit { get; set; }
    }
    public class PerformanceViewerMsgToClass
    {
        public string message_type { get; set; }
        /// <summary>
        /// Null unless assigned, while its three strings default to empty text.
        /// </summary>
        public PerformanceViewerMsgToMessageDetailsClass message_details { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
    }
    public class PerformanceViewerMsgToMessageDetailsClass
    {
        public string msg { get; set; } = String.Empty;
        public string viewer_username { get; set; } = String.Empty;
        public string viewer_topicid { get; set; } = String.Empty;
    }
}
