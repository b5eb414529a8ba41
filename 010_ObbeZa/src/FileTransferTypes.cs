using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ObbeZa
{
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

}
