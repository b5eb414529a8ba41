using System.Collections.Generic;

namespace ObriTo
{
    /// <summary>
    /// A group of the account as the groups API lists it.
    /// </summary>
    public class GroupNameID
    {
        public string team_id { get; set; }
        public string team_name { get; set; }
        public string team_computer { get; set; }
        public string team_user { get; set; }
        public string GroupSearchText { get; set; }
    }

    /// <summary>
    /// One computer of the broker's host list (host_details), as the .rpc cache keeps it.
    /// </summary>
    public class HostDetail
    {
        public string machine_id { get; set; }
        public string host_name { get; set; }
        public string username { get; set; }
        public string host_os { get; set; }
        public string host_os_version { get; set; }
        public string version { get; set; }
        public string host_status { get; set; }
        public string host_type { get; set; }
        public string host_ip { get; set; }
        public string group_info { get; set; }
        public string wol { get; set; }
        public string block { get; set; }
        public string proxy { get; set; }
        public string flag1 { get; set; }
        public string flag2 { get; set; }
        public string flag3 { get; set; }
        public string flag4 { get; set; }
        public string flag5 { get; set; }
        public string flag6 { get; set; }
        public string flag7 { get; set; }
        public string flag8 { get; set; }
        public string flag9 { get; set; }
        public string flag10 { get; set; }
        public string flag12 { get; set; }
        public string reconnect_flag { get; set; }
        public string remotedata_status { get; set; }
        public string comments { get; set; }
        public string viewer_ip { get; set; }
        public string viewer_username { get; set; }
        public string viewer_session_close_time { get; set; }
        public string viewer_last_session_time { get; set; }
        public string host_register_time { get; set; }
        public string last_access_time { get; set; }
    }

    /// <summary>
    /// The host-list message: {"type":"host_details","host_details":[...]}.
    /// </summary>
    public class DeatilsOfHosts
    {
        public string type { get; set; }
        public List<HostDetail> host_details { get; set; }
    }

    /// <summary>
    /// A host-list message for one computer (OTA and gateway flags).
    /// </summary>
    public class OTARoot
    {
        public string type { get; set; }
        public List<HostDetail> host_details { get; set; }
    }

    public class WolMachineDetails
    {
        public string MachineID { get; set; }
        public string MachineName { get; set; }
        public string EthernetMacID { get; set; }
    }

    public class Error
    {
        public string code { get; set; }
        public string description { get; set; }
    }

    public class Message
    {
        public string code { get; set; }
        public string description { get; set; }
    }

    public class UserDetailsJson
    {
        public UserDetailsMessage message { get; set; }
        public string status { get; set; }
        public int code { get; set; }
    }

    /// <summary>
    /// The account details of the user-details API.
    /// </summary>
    public class UserDetailsMessage
    {
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string emailid { get; set; }
        public string ecomFlag { get; set; }
        public string userType { get; set; }
        public string account_status { get; set; }
        public string subscription_type { get; set; }
        public string paid_subscription { get; set; }
        public string plan_desc { get; set; }
        public string trialDaysLeft { get; set; }
        public string broker_server { get; set; }
    }

    /// <summary>
    /// A node of the group tree in the group dialogs: a group or one of its computers.
    /// </summary>
    public class TreeItemViewModel
    {
        public bool IsGroup { get; set; }
        public bool IsSelected { get; set; }
        public object MachineData { get; set; }
        public object GroupData { get; set; }
    }

    /// <summary>
    /// The wake-on-LAN request of a mediator: the '|' parts and the MAC addresses found for them.
    /// </summary>
    public class MacIDStruct
    {
        public string[] wolString;
        public List<string> macidstring;
    }

    /// <summary>
    /// A pen or eraser size of the whiteboard toolbar: the dot shown and the stroke width.
    /// </summary>
    public class SizeItem
    {
        public double diameter { get; set; }
        public double margin { get; set; }
        public double value { get; set; }
    }

    public enum NotificationType
    {
        Information
    }
}

namespace ObriTo.Login2FAuthentication
{
    public class RootObject
    {
        public List<Error> errors { get; set; }
    }
}
