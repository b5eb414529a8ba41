// the launcher's broker message and computer settings (ZaldaRio.csproj)
global using WebsocketJson = ZaldaRio.WebsocketJson;
global using UserComputerSettingsJson = ZaldaRio.UserComputerSettingsJson;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalviRio
{
    // Bodies of the web API and service messages; the property names are the JSON keys.

    /// <summary>Settings of a deployment package: the same settings as a policy's.</summary>
    public class DeploymentComputerSettings : DeployementSettings
    {
    }

    /// <summary>Account preferences pushed by the web.</summary>
    public class UpdateUserSettings
    {
        public bool is_admin { get; set; }
        public int delete_computer { get; set; }
        public int sso_flag { get; set; }
        public string comp_pref { get; set; }
        public int status_2FA { get; set; }
    }

    /// <summary>AttendedAccess reply for a session ID.</summary>
    public class AttendedSessionIDDetails
    {
        public List<AttendedAccessHostDetail> host_details { get; set; } = new List<AttendedAccessHostDetail>();
        public string requested_user { get; set; }
    }

    public class AttendedAccessHostDetail
    {
        public string host_name { get; set; }
        public string host_os { get; set; }
        public string machine_id { get; set; }
        public string proxy { get; set; }
        public string username { get; set; }
        public string version { get; set; }
        public string host_status { get; set; }
        public string host_ip { get; set; }
        public string host_os_version { get; set; }
        public string flag2 { get; set; }
        public string flag3 { get; set; }
        public string flag5 { get; set; }
    }

    /// <summary>
    /// The LAN connect request sent to the host service over UDP 5960, as a fixed-layout block:
    /// the integers in order, the strings as zero-terminated ANSI buffers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct HostDiscovery
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_hostDesc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string m_hostIP;
        public int m_msgType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_userName;
        public int m_port;
        public int m_ViewerType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_firstName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_hostOsname;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_hostOspass;
        public int m_reconnect;
        public int m_WinAutoLogin;
        public int m_allowDenySupport;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string m_LocalIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_EmailID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_proxyTopic;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)] public string m_viewerToken;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string m_viewer_u_desc;
    }
}
