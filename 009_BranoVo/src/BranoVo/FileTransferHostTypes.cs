using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BranoVo
{
    /// <summary>
    /// What this host instance serves, chosen from the launch mode in App.OnStartup.
    /// </summary>
    public enum ModuleType
    {
        FileTransfer = 0,
        Printer = 1,
        CommandLine = 2
    }

    /// <summary>
    /// The host's role on a LAN link: client of the viewer's listener, or the dynamic roles
    /// agreed through opcode 72.
    /// </summary>
    public enum LanConnectionType
    {
        client,
        dynamicserver,
        dynamicclient
    }

    /// <summary>
    /// Opcodes of the file-transfer protocol as the host sends and reads them.
    /// </summary>
    public enum FileTranser_MSGTYPE
    {
        CREATE_NEW_FOLDER_ON_REMOTE = 1,
        START_H2V = 17,
        START_V2H = 35,
        STOP_FILETRANSFER_FROM_CLIENT = 37,
        V2H_ALL_FILE_BACKUP_COMPLETE_ACK = 41,
        START_BACKUP = 42,
        START_RESUMED_BACKUP = 43,
        BACKUP_H2V_COMPLETION_ACK = 52,
        V2H_END_OF_FILE_FOR_MAC = 53,
        V2H_CHUNK_ACK = 68,
        CHECK_INTERNET_SPEED = 73,
        SEND_UDP_PAIRINFO = 137,
        ALIVE_SOCK_ACKADDEDTEST = 171,
        ALIVE_SOCK_ACK = 172
    }

    /// <summary>
    /// Signals the host sends on the string channel when it stops or closes a transfer.
    /// </summary>
    public enum FTCmd
    {
        STOP_FT_CMD = 45,
        CLOSE_FT_CMD = 47
    }

    /// <summary>
    /// One listing entry in the 792-byte layout the viewer unpacks: the type at 0, the UTF-8 name
    /// at 4, the size text at 260, the modified date at 516 and the full path at 536.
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
    /// One entry of a JSON listing or search result. The viewer's opcode 238 listing reads the
    /// fields from m_ShortName on; a drive has isDirectory and a driveType.
    /// </summary>
    public class HostFileDetails
    {
        public int nType { get; set; }
        public string m_name { get; set; }
        public string lsize { get; set; }
        public string m_lmd { get; set; }
        public string m_FullPath { get; set; }
        public string m_ShortName { get; set; }
        public string m_size { get; set; }
        public string c_time { get; set; }
        public bool isDirectory { get; set; }
        public bool isHidden { get; set; }
        public string driveType { get; set; }
        public string driveFormat { get; set; }
        public long availableFreeSpace { get; set; }
        public long totalSize { get; set; }
    }

    /// <summary>
    /// A message on the web-socket string channel.
    /// </summary>
    public class WebSockDataString
    {
        public int protocol { get; set; }
        public string information { get; set; }
        public int con { get; set; }
    }

    /// <summary>
    /// A message on the LAN string channel (opcode 71).
    /// </summary>
    public class LanSecondJson
    {
        public int protocol { get; set; }
        public int con { get; set; }
    }

    public class SearchInput
    {
        public string folderpath { get; set; }
        public string searchpattern { get; set; }
        public int index { get; set; }
    }

    public class SearchOutput
    {
        public string status { get; set; }
        public List<HostFileDetails> fileslist { get; set; }
        public int index { get; set; }
    }

    /// <summary>
    /// The folder listing the host sends for opcodes 238 and 83 (gzipped JSON after opcode 80).
    /// </summary>
    public class FolderListOutput
    {
        public string path { get; set; }
        public string status { get; set; }
        public List<HostFileDetails> fileslist { get; set; }
        public int index { get; set; }
    }

    /// <summary>
    /// One file or folder of a JSON transfer list (opcodes 16 and 21 with JSON enumeration):
    /// folders carry isfolder and no size.
    /// </summary>
    public class EnumeratedItem
    {
        public string path { get; set; }
        public long size { get; set; }
        public string lmd { get; set; }
        public bool isfolder { get; set; }
    }

    public class FileUploadInput
    {
        public string index { get; set; }
        public bool Abort { get; set; }
        public List<string> fileslist { get; set; }
    }

    public class FileUploadOutput
    {
        public string index { get; set; }
        public string status { get; set; }
        public string message { get; set; }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATAW
    {
        public System.IO.FileAttributes dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        public int nFileSizeHigh;
        public int nFileSizeLow;
        public int dwReserved0;
        public int dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }
}
