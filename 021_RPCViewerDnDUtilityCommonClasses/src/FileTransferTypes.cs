using System.IO;
using System.Runtime.InteropServices;

namespace RPCViewerDnDUtility.CommonClasses
{
    // The types that the file-transfer viewer (ObbeZa) and host (BranoVo) exchange or share,
    // written once so that the two sides cannot drift.

    /// <summary>
    /// What a viewer or host instance serves, chosen from connType or the launch mode at start.
    /// FT, FT_Sender and PerformanceTab are the file-transfer module under its other names.
    /// </summary>
    public enum ModuleType
    {
        FileTransfer = 0,
        FT = FileTransfer,
        FT_Sender = FileTransfer,
        Printer = 1,
        CommandLine = 2,
        PerformanceTab = FileTransfer
    }

    /// <summary>
    /// The role on a LAN link: the viewer listens (server) and the host connects (client), or
    /// the dynamic roles agreed through opcode 72.
    /// </summary>
    public enum LanConnectionType
    {
        none,
        server,
        client,
        dynamicserver,
        dynamicclient
    }

    /// <summary>
    /// One listing entry in the 792-byte layout: the type at 0 (1 folder, 2 file, 4 drive; 3 ends
    /// the listing), the name at 4, the size text at 260, the modified date at 516 and the full
    /// path at 536.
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
    /// One entry of the host's JSON folder listing or search result. The viewer reads the fields
    /// from m_ShortName on; a drive has isDirectory and a driveType.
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
        public byte[] imageBytes { get; set; }
    }

    /// <summary>A message on the web-socket string channel.</summary>
    public class WebSockDataString
    {
        public int protocol { get; set; }
        public string information { get; set; }
        public int con { get; set; }
    }

    /// <summary>
    /// One file or folder of the JSON enumeration both peers exchange before a transfer
    /// (opcodes 16 and 21): folders carry isfolder and no size.
    /// </summary>
    public class EnumeratedItem
    {
        public string path { get; set; }
        public long size { get; set; }
        public string lmd { get; set; }
        public bool isfolder { get; set; }
    }

    /// <summary>The size fields are read as signed ints, as the listings add 2^32 back to a negative low part.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATAW
    {
        public FileAttributes dwFileAttributes;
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

    public static class RPCConstants
    {
        /// <summary>
        /// Extensions of files that are already compressed, each followed by "|"; their chunks
        /// go without zlib.
        /// </summary>
        public const string EXCLUDE_EXTN = ".zip|.rar|.7z|.gz|.tgz|.bz2|.xz|.cab|.jpg|.jpeg|.png|.gif|.mp3|.mp4|.avi|.mkv|.mov|.wmv|.docx|.xlsx|.pptx|";
    }
}
