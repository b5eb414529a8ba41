using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BranoVo
{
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
}
