// 008's first-commit models and the suite's AttendedAccessMessage (ObriTo.csproj)
global using SubscriptionDetails = ObriTo.SubscriptionDetails;
global using Flag7Result = ObriTo.Flag7Result;
global using ValidateBackupCloudID = ObriTo.ValidateBackupCloudID;
global using UserDeploymentInfo = ObriTo.UserDeploymentInfo;
global using AttendedAccessAPIResponse = ObriTo.Common.AttendedJsonDetails;
global using AttendedAccessMessage = ObriTo.Common.AttendedAccessMessage;
global using VideoChatHostJson = ObriTo.VideoChatHostJson;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GalviRio
{
    // Replies of the web API and broker, and messages sent to hosts; the property names are the JSON keys.

    public class ApiError
    {
        /// <summary>
        /// description and desciption are two different JSON keys; each binds only its own
        /// spelling, so code that wants the error text has to check both.
        /// </summary>
        public string description { get; set; }
        public string desciption { get; set; }
        public string accountStatus { get; set; }
    }

    /// <summary>
    /// Binds a body shaped as {"status", "code", "errors": [...]}; each error item maps onto
    /// ApiError, and under Json.NET's defaults any key it does not declare is dropped.
    /// </summary>
    public class WebExceptionResponse
    {
        public string status { get; set; }
        public string code { get; set; }
        public List<ApiError> errors { get; set; }
    }

    public class ErrorJson
    {
        public List<ApiError> errors { get; set; }
    }

    /// <summary>
    /// Unlike ErrorJson, each error item stays a string-to-string dictionary, so keys of any name
    /// survive; a nested object or array as a value does not fit a string.
    /// </summary>
    public class ErrorResponse
    {
        public List<Dictionary<string, string>> errors { get; set; }
    }

    public class AntiXSSHostDesc
    {
        /// <summary>
        /// code is an int, so a JSON number or numeric text binds, while other text makes
        /// deserialization throw; message here is an object, unlike HostConfigureJson's plain text.
        /// </summary>
        public int code { get; set; }
        public AntiXSSHostDescMessage message { get; set; }
    }

    public class AntiXSSHostDescMessage
    {
        public string host_description { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Every field, including hosts_allowed and creation_date, is held as text, so any number or
    /// date in them has to be parsed by the caller.
    /// </summary>
    public class AutoConfigureHostResponseMessage
    {
        public string sys_auth { get; set; }
        public string plan_type { get; set; }
        public string access_token { get; set; }
        public string group_info { get; set; }
        public string broker_server { get; set; }
        public string proxy_topic { get; set; }
        public string creation_date { get; set; }
        public string hosts_allowed { get; set; }
    }

    public class HostConfigureJson
    {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }

    public class HostConfigureMessage
    {
        public int error { get; set; }
        public string access_token { get; set; }
        public string proxy_topic { get; set; }
        public string host_description { get; set; }
        public string message { get; set; }
    }

    public class DeactivateTokenResult
    {
        public string msg { get; set; }
    }

    /// <summary>
    /// Deployment settings sit at message.deployment_info.deploymentComputerSettings; any level
    /// missing from the reply leaves that property null, so each step needs a null check.
    /// </summary>
    public class DeployementDetailsResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public DeploymentDetailsMessage message { get; set; }
    }

    public class DeploymentDetailsMessage
    {
        public string username { get; set; }
        public string app_password { get; set; }
        public string group_info { get; set; }
        public string group_name { get; set; }
        public string deployment_owner_pt { get; set; }
        public DeploymentInfo deployment_info { get; set; }
        public SubscriptionDetails subscription_details { get; set; }
    }

    public class DeploymentInfo
    {
        public DeploymentComputerSettings deploymentComputerSettings { get; set; }
        public UserDeploymentInfo userDeploymentInfo { get; set; }
        public PolicySettings policySettings { get; set; }
        /// <summary>
        /// The JSON key is rpcCompPolicyInfo, not the type name; renaming the property would stop
        /// it from binding.
        /// </summary>
        public PolicyInfo rpcCompPolicyInfo { get; set; }
    }

    public class FreeTraiAPIlResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public FreeTrialMessage message { get; set; }
    }

    public class FreeTrialMessage
    {
        public string subscription_type { get; set; }
        /// <summary>
        /// trialDaysLeft arrives as text, such as "5", and has to be parsed before any comparison
        /// or arithmetic.
        /// </summary>
        public string trialDaysLeft { get; set; }
    }

    public class UserTypeJson
    {
        public string status { get; set; }
        /// <summary>
        /// errors is a single string here, unlike the lists in ErrorJson and WebExceptionResponse,
        /// so an array under this key does not fit.
        /// </summary>
        public string errors { get; set; }
        public UserTypeMessage message { get; set; }
    }

    public class UserTypeMessage
    {
        public string parent_pt { get; set; }
        public string isRmmEnabled { get; set; }
        /// <summary>
        /// These flags are text, not bools, so tests on them compare strings.
        /// </summary>
        public string is_backup_plan_activated { get; set; }
        public string is_backup_user_registered { get; set; }
        public string user_type_info { get; set; }
        /// <summary>
        /// user_type_info is kept as text; user_type_info1 binds the structured UpdateUserInfo only
        /// from a key spelled exactly user_type_info1.
        /// </summary>
        public UpdateUserInfo user_type_info1 { get; set; }
        public UserComputerSettingsJson userComputerSettings { get; set; }
        public UpdateUserSettings userPreferences { get; set; }
        public List<BackupDcflagsAvailable> backup_dcflags_available { get; set; }
    }

    /// <summary>The account's plan, from UserTypeJson.message.user_type_info.</summary>
    public class UpdateUserInfo
    {
        public string userType { get; set; }
        public string plan_desc { get; set; }
        public string plan_name { get; set; }
        public string account_status { get; set; }
        public string broker_server { get; set; }
        public string ecomFlag { get; set; }
        public string paid_subscription { get; set; }
        public string parent_user_creation_date { get; set; }
        public string display_plan_details { get; set; }
        /// <summary>
        /// The only bool in this class; every other field above is text.
        /// </summary>
        public bool status_2FA { get; set; }
    }

    public class VideoChatAPIResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public VideoChatMessage message { get; set; }
    }

    public class VideoChatMessage
    {
        public VideoChatMeetingInfo meetingInfo { get; set; }
    }

    public class VideoChatMeetingInfo
    {
        /// <summary>
        /// Reached as message.meetingInfo.guest_url or host_url; a reply without meetingInfo leaves
        /// meetingInfo null, and both are then out of reach.
        /// </summary>
        public string guest_url { get; set; }
        public string host_url { get; set; }
    }

    public class WhiteListedIPRoot
    {
        public string status { get; set; }
        public int code { get; set; }
        public WhiteListedIPMessage message { get; set; }
    }

    // Broker and service messages

    public class MachineRemoved
    {
        /// <summary>
        /// Same shape as RemoveHostMessageDetailsAll: a host_details list whose items carry machine
        /// ID, proxy topic and viewer type. MachineRemovedClass is the single-host form, without
        /// viewer_type.
        /// </summary>
        public List<RemovedHostDetail> host_details { get; set; }
    }

    public class RemovedHostDetail
    {
        public string machine_id { get; set; }
        public string proxy_topic { get; set; }
        public string viewer_type { get; set; }
    }

    public class MachineRemovedClass
    {
        public string machine_id { get; set; }
        public string proxy_topic { get; set; }
    }

    public class RemoveHostMessageDetailsAll
    {
        public List<RemovedHostDetail> host_details { get; set; }
    }

    public class WebDashBoardHostRemovedClass
    {
        public string type { get; set; }
        public string machine_id { get; set; }
        public string hostdesc { get; set; }
    }

    public class FileVaultErrorMacClass
    {
        public string hostdesc { get; set; }
    }

    public class UPDATEIDRIVE360DETAILS
    {
        public string is_backup_plan_activated { get; set; }
        public string is_backup_user_registered { get; set; }
    }

    /// <summary>The file of the user last signed in on this computer.</summary>
    public class UserLoggedDetailsJson
    {
        /// <summary>
        /// Starts as an empty UserLoggedUsernames, so a file without a Usernames key still gives a
        /// non-null object; an explicit null in the file replaces it.
        /// </summary>
        public UserLoggedUsernames Usernames { get; set; } = new UserLoggedUsernames();
    }

    public class UserLoggedUsernames
    {
        public string CurrentUserName { get; set; }
    }

    public class RecordingFilelist
    {
        public string name { get; set; }
        public string location { get; set; }
        /// <summary>
        /// A long, so sizes beyond int's range, over about 2 GB, still fit.
        /// </summary>
        public long size { get; set; }
        public System.DateTime LastWrittenTime { get; set; }
    }

    // Messages to hosts ("MessageTo"): an envelope and its details

    public class RenameSelfHostBrodcastMsg
    {
        /// <summary>
        /// Serializes as {"message_type": ..., "details": {"host_name": ..., "flag5": ...}}; the
        /// property names become the keys.
        /// </summary>
        public string message_type { get; set; }
        public RenameSelfHostDetails details { get; set; }
    }

    public class RenameSelfHostDetails
    {
        public string host_name { get; set; }
        public string flag5 { get; set; }
    }

    // Performance viewer messages

    public class PerformanceSessionIDMsgDetails
    {
        public string sessionId { get; set; }
    }

    public class RPCMirrorJson
    {
        /// <summary>
        /// The keys keep their mixed styles, rpc_proxy_topic beside macID; respelling a property
        /// changes the key it maps to.
        /// </summary>
        public string rpc_proxy_topic { get; set; }
        public string rpc_deployment_id { get; set; }
        public string macID { get; set; }
    }
}
