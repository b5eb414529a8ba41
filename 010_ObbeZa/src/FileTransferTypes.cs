using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ObbeZa
{
    /// <summary>What this viewer instance serves, chosen from connType in App.OnStartup.
    /// FT, FT_Sender and PerformanceTab are the file-transfer viewer under its other names.</summary>
    public enum ModuleType
    {
        FileTransfer,
        FT = FileTransfer,
        FT_Sender = FileTransfer,
        Printer,
        CommandLine,
        PerformanceTab = FileTransfer
    }

    /// <summary>The viewer's role on a LAN link: listener for the host, or the dynamic roles agreed through opcode 72.</summary>
    public enum LanConnectionType
    {
        none,
        server,
        dynamicserver,
        dynamicclient
    }

    /// <summary>The host's sign-in that the suite stores as AuthType in RPCSettings.ini, per host.</summary>
    public enum ConnectionAuthentication
    {
        None,
        PersonalKey,
        WindowsLogin,
        PersonalKeyAndWindowsLogin,
        HostLogOff
    }

    /// <summary>App.connType values: viewer LAN/relay and suite LAN/relay.</summary>
    public enum ConnType
    {
        TCP = 1,
        WEBSOCKET = 2,
        TCP_SUITE = 3,
        WEBSOCKET_SUITE = 4
    }

    /// <summary>The display type handed to the message boxes (RPCMessageBox: 2 OK only, 3 Yes/No).</summary>
    public enum MessageOption
    {
        Show_Ok = 2,
        Show_Yes_No = 3
    }

    public enum EnableDisableOption
    {
        DISABLE = 0,
        ENABLE = 1
    }

    /// <summary>HtoVStruct.nType of a listing entry, as the host fills it (1 folder, 2 file, 4 drive; 3 ends the listing).</summary>
    public enum hv_node_type
    {
        hv_mac_folder = 1,
        hv_mac_file = 2,
        hv_mac_drive = 4,
        end_of_data = 3
    }

    public enum Acknowledgement
    {
        NoAccessOnMac = -2
    }

    public enum OS_TYPE
    {
        EMBEDDED_LINUX = 3
    }

    /// <summary>Tags of the command-line terminal messages sent to the host.</summary>
    public enum RPC_FT_H_TO_M_TAGTYPE
    {
        RPC_FT_H_START = 1,
        RPC_FT_H_COMMAND = 2,
        RPC_FT_H_CANCEL = 3
    }

    public enum P2PConnectionState
    {
        Ready = 0,
        Open = 1,
        Closed = 2,
        Failed = 3
    }

    public enum P2PTimeout
    {
        Wait = 1
    }

    /// <summary>Opcodes that end a transfer or a session (37 stop, 47 close in the host's dispatcher).</summary>
    public enum CommandType
    {
        HOST_2_VIEWER_FT_CLOSE = 37,
        USER_CLOSE = 47
    }

    public enum PathStatus
    {
        DoesNotExist,
        FileExists,
        DirectoryExists
    }

    /// <summary>
    /// One listing entry in the 792-byte layout the host packs: the type at 0, the name at 4, the
    /// size text at 260, the modified date at 516 and the full path at 536.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct HtoVStruct
    {
        public int nType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string lsize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string m_lmd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_FullPath;
    }

    /// <summary>
    /// The LAN announcement sent by UDP to the host service (port 5960) so that it starts the
    /// host agent, which then connects to m_port (network order). 004 GalviRio sends the same
    /// struct; both must keep this field order and these sizes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct HostDiscovery
    {
        public int m_msgType;
        public int m_port;
        public int m_ViewerType;
        public int m_allowDenySupport;
        public int m_reconnect;
        public int m_WinAutoLogin;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_hostDesc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_hostIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_userName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_firstName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_hostOsname;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_hostOspass;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_LocalIP;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_EmailID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_proxyTopic;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string m_viewerToken;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_viewer_u_desc;
    }

    /// <summary>A message on the web-socket string channel.</summary>
    public class WebSockDataString
    {
        public int protocol { get; set; }
        public string information { get; set; }
        public int con { get; set; }
    }
}
