using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using BranoVo.Properties;
using FileBrowser.cs;
using Newtonsoft.Json;
using RPCViewerDnDUtility.CommonClasses;

namespace BranoVo
{
    /// <summary>
    /// The host window's state, its start, and the handlers its dispatchers call: the handshake
    /// (protocol, host key, version, OS type, session id, viewer name), the remote listings, the
    /// keep-alive and speed answers, and the relay receive loops.
    /// </summary>
    public partial class FileTransferHostUI : Window
    {
        /// <summary>
        /// The host's file-transfer protocol version (opcode 94) and OS type (opcode 224, 1 is
        /// Windows).
        /// </summary>
        internal const int HOST_FT_VERSION = 23;
        internal const byte HOST_OS_TYPE = 1;
        /// <summary>The last opcode-222 result: null before any key.</summary>
        private bool? hostKeyValid;

        /// <summary>
        /// A listing entry on the wire is 792 bytes; relay listings go in frames of 75 entries.
        /// </summary>
        private const int LISTING_FRAME_LENGTH = 59400;

        #region Connections
        private Socket LANMainSocket;
        private Socket LANStringSocket;
        private Socket LANDualSocket;
        private Socket LANServerSocket;
        internal LanConnectionType lanConnectionType = LanConnectionType.client;
        private bool IsLanConnSuccess = false;
        private bool LANFailed = false;
        internal string DynamicServerViewerIPAdd = string.Empty;
        private List<int> ConnectedLanPorts = new List<int>();

        private RPCNinjaWebSocketClient webSockClient;
        private RPCNinjaWebSocketClient webSockClient2;
        private bool WSFailed = false;
        private bool IsWSConnSuccess = false;
        private string OwnerTopicID = string.Empty;
        private string strUrl2 = string.Empty;

        private RPCUDPSocket udpsocket;
        private RPCUDPSocket udpsocket2;
        #endregion Connections

        #region Threads
        private Thread ReceiveThread;
        private Thread ReceiveThread2;
        private Thread ReceveLanThread2;
        private Thread ReceiveUdpThread;
        private Thread ReceiveUdpThread2;
        private Thread ConnectUDPThread;
        private Thread ConnectUDPThread2;
        private Thread FTLanClientThread;
        private Thread MainChannelStringThread;
        #endregion Threads

        #region Transfer state
        private Dictionary<int, HostMainClass> HostMainClassDic = new Dictionary<int, HostMainClass>();
        private Dictionary<int, List<Thread>> ListOfSearchThreadsDic = new Dictionary<int, List<Thread>>();

        public delegate void SyncUploadloopFunc(FileUploadOutput data, bool bsucess, int con, bool transfer);
        private Dictionary<string, SyncUploadloopFunc> SyncUploadDelegateDic = new Dictionary<string, SyncUploadloopFunc>();
        private Dictionary<string, File_Access.FileAccessSyncUpload> FileAccessSyncUploadDic = new Dictionary<string, File_Access.FileAccessSyncUpload>();

        private Dictionary<int, string> LastTempFilePathDic = new Dictionary<int, string>();
        private Dictionary<int, string> HostDestinationDic = new Dictionary<int, string>();
        private readonly object _lockHostDestUpdate = new object();
        private readonly object TempPathDictlock = new object();
        private readonly object _lockLanSecondRecieveObject = new object();
        private readonly object _searchLockObject = new object();
        private readonly object _idrivesyncuploadLockObject = new object();
        private readonly object _sendListingLockObject = new object();

        private static Random rand9 = new Random();
        private long lReceiveFileCount = 0;

        /// <summary>
        /// Local drives ("C:"); free space on any other destination is asked with
        /// GetDiskFreeSpaceEx.
        /// </summary>
        private List<string> SystemDrivers = new List<string>();

        private FileTransferPopup FTPopup;
        private CommandLineHost CMDHostConsoleObj;

        /// <summary>
        /// This session's id, sent for opcode 233 so the viewer can file its transfer logs.
        /// </summary>
        private readonly string HostSessionId = Guid.NewGuid().ToString("N");
        #endregion Transfer state

        #region Win32
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindNextFileW")]
        private static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, ref long lpFreeBytesAvailable, ref long lpTotalNumberOfBytes, ref long lpTotalNumberOfFreeBytes);
        #endregion Win32

        public FileTransferHostUI()
        {
            InitializeComponent();
            StopFT.Content = strings.String_Close;
            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType != DriveType.Network)
                        SystemDrivers.Add(drive.Name.TrimEnd('\\'));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ FileTransferHostUI drives : " + ex.ToString());
            }
            Loaded += FileTransferHostUI_Loaded;
        }

        /// <summary>
        /// Connecting blocks (LAN connect, relay wait), so it runs off the UI thread.
        /// </summary>
        private void FileTransferHostUI_Loaded(object sender, RoutedEventArgs e)
        {
            Thread connectThread = new Thread(InitializeClientSocket);
            connectThread.SetApartmentState(ApartmentState.STA);
            connectThread.IsBackground = true;
            connectThread.Start();
        }

        public void UpdateUI(string text)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    LogBlock.AppendText(text + Environment.NewLine);
                }));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateUI : " + ex.ToString());
            }
        }

        public string WindowsPath(string filepath)
        {
            return WindowsPathforoverride(filepath);
        }

        private void FTInitiatorLableChange(long lSentCount)
        {
            UpdateInitiatorLabel(string.Format("Files sent : {0}", lSentCount));
        }

        private void FTInitiatorLableChange(long lDirectoryCount, long lReceivedCount)
        {
            UpdateInitiatorLabel(lDirectoryCount > 0
                ? string.Format("Folders received : {0}, Files received : {1}", lDirectoryCount, lReceivedCount)
                : string.Format("Files received : {0}", lReceivedCount));
        }

        private void FTInitiatorLableChange_forHDWebViewer(string fileName, string action)
        {
            UpdateInitiatorLabel(fileName + " " + action);
        }

        private void UpdateInitiatorLabel(string text)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    FTInitiatorLabel.Text = text;
                }));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateInitiatorLabel : " + ex.ToString());
            }
        }

        #region Handshake
        /// <summary>
        /// Opcode 223: the viewer's protocol value (4 bytes). The reply is 1, this Windows host,
        /// or 0 when the value is not a protocol this host speaks.
        /// </summary>
        private void ProtocolCheck()
        {
            try
            {
                int viewerProtocol = ReadDataAsInt(0, false);
                RPCFTLog.WriteLogFile("Viewer Protocol Value : " + viewerProtocol.ToString());
                SendDataAsInt(viewerProtocol >= 1 ? 1 : 0, 0, false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ProtocolCheck : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opcode 222: a key attempt (length, UTF-8 key, Base64 when it holds special characters)
        /// answered with 0 when it matches this host's key and 1 when not. "EXIT" ends the
        /// attempts, gets no answer and ends the session.
        /// </summary>
        private void HostKeyAuthentication()
        {
            try
            {
                int keyLength = ReadDataAsInt(0, false);
                string receivedKey = Encoding.UTF8.GetString(ReceivePayload(keyLength, 0, false));
                if (receivedKey == "EXIT")
                {
                    RPCFTLog.WriteLogFile("Viewer ended host key authentication");
                    EndSessionForHostKey();
                    return;
                }
                bool valid = HostKeyCheck.IsValid(receivedKey, App.hostkey, App.althostkey, App.username);
                hostKeyValid = valid;
                RPCFTLog.WriteLogFile("Host key authentication : " + (valid ? "valid" : "invalid"));
                SendDataAsInt(valid ? 0 : 1, 0, false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ HostKeyAuthentication : " + ex.ToString());
            }
        }

        /// <summary>
        /// The opcode gate of the receive loops: an opcode past the handshake after a refused key
        /// ends the session. A key is not asked before serving: the viewer sends none on its
        /// reconnection to a newly started host, nor for the Performance viewer's transfer.
        /// </summary>
        internal bool HostKeyAllows(byte opcode)
        {
            if (HostKeyCheck.Allows(opcode, hostKeyValid, false))
                return true;
            RPCFTLog.WriteLogFile("Opcode " + opcode.ToString() + " refused without a valid host key");
            EndSessionForHostKey();
            return false;
        }

        private void EndSessionForHostKey()
        {
            UpdateUI(strings.String_Filetransferwindowhasbeenclosed);
            if (webSockClient != null)
                webSockClient.CloseConnection();
            CloseLANSockets();
            Environment.Exit(0);
        }

        /// <summary>
        /// Opcode 94: the viewer's version (4 bytes), kept and stored for later checks; the reply
        /// is this host's version.
        /// </summary>
        private void ReadViewerVer_SendHostVer()
        {
            try
            {
                App.m_iFTViewerVersion = ReadDataAsInt(0, false);
                RPCFTLog.WriteLogFile("Viewer Version : " + App.m_iFTViewerVersion.ToString());
                new IniFile("RPCSettings.ini").Write("Connected_Viewer_Version", App.m_iFTViewerVersion.ToString(), "General Settings");
                SendDataAsInt(HOST_FT_VERSION, 0, false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ReadViewerVer_SendHostVer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opcode 224: the viewer's OS type (1 byte, 2 is a Mac), kept and stored; the reply is
        /// this host's OS type byte.
        /// </summary>
        private void ReadAndSendOSType()
        {
            try
            {
                byte[] osType = new byte[1];
                SocketCommunication.GetInstance.Receive(ref osType, 1, 0, 0, false);
                RPC_FT_V_OSTYPE = osType[0];
                App.ISViewerMAC = RPC_FT_V_OSTYPE == 2;
                RPCFTLog.WriteLogFile("Viewer OS Type : " + RPC_FT_V_OSTYPE.ToString());
                new IniFile("RPCSettings.ini").Write("Connected_Os_Version", RPC_FT_V_OSTYPE.ToString(), "General Settings");
                SocketCommunication.GetInstance.Send(new byte[] { HOST_OS_TYPE }, 1, 0, false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ReadAndSendOSType : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opcode 233: this session's id, its length in network byte order as the viewer reads it
        /// from a Windows host.
        /// </summary>
        private void SendSessionID()
        {
            try
            {
                byte[] sessionId = Encoding.UTF8.GetBytes(HostSessionId);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(sessionId.Length)), 4, 0, false);
                SocketCommunication.GetInstance.Send(sessionId, sessionId.Length, 0, false);
                RPCFTLog.WriteLogFile("Session Id sent : " + HostSessionId);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendSessionID : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opcode 90: the viewer's name, its length in network byte order, shown in the window and
        /// the popup.
        /// </summary>
        private void ReadViewerName()
        {
            try
            {
                int nameLength = IPAddress.NetworkToHostOrder(ReadDataAsInt(0, false));
                string viewerName = Encoding.UTF8.GetString(ReceivePayload(nameLength, 0, false));
                RPCFTLog.WriteLogFile("Viewer Name : " + viewerName);
                UpdateUI(viewerName + " is connected");
                FTPopup?.UpdateViewerName(viewerName);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ReadViewerName : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opcode 91: the path the viewer listed last time; 92 when it still exists here, 93 when
        /// not.
        /// </summary>
        private void ReadRemotePath()
        {
            try
            {
                string path = WindowsPath(ReceiveString(0, false));
                bool exists = Directory.Exists(path);
                RPCFTLog.WriteLogFile("Remote Path : " + path + ", exists : " + exists.ToString());
                SendDataAsInt(exists ? 92 : 93, 0, false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ReadRemotePath : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opcode 56: 57 when the path exists here, 58 when not.
        /// </summary>
        private void CheckIfPathIsValid()
        {
            try
            {
                string path = WindowsPath(ReceiveString(0, false));
                SendDataAsInt(Directory.Exists(path) || File.Exists(path) ? 57 : 58, 0, false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckIfPathIsValid : " + ex.ToString());
            }
        }
        #endregion Handshake

        #region Keep-alive and speed
        public void SendAliveACK(int con = 0, bool transfer = false)
        {
            try
            {
                byte[] ack = new byte[] { (byte)FileTranser_MSGTYPE.ALIVE_SOCK_ACK };
                SocketCommunication.GetInstance.Send(ack, 1, con, transfer);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ SendAliveACK : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opcode 73: this host's download speed in KB/s (4 bytes), timed on the speed test file
        /// the viewer times its own on; 0 when it cannot be fetched.
        /// </summary>
        public void CalculateInternetSpeed(int con = 0, bool transfer = false)
        {
            int speed = 0;
            try
            {
                Stopwatch clock = Stopwatch.StartNew();
                byte[] data;
                using (WebClient webClient = new WebClient())
                {
                    data = webClient.DownloadData("https://download.example/downloads/speedtest.txt");
                }
                speed = (int)(data.LongLength / clock.Elapsed.TotalSeconds / 1024);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CalculateInternetSpeed : " + ex.Message);
            }
            try
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> Host speed : " + speed.ToString());
                SendDataAsInt(speed, con, transfer);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ CalculateInternetSpeed : " + ex.ToString());
            }
        }
        #endregion Keep-alive and speed

        #region Listings
        /// <summary>
        /// Opcode 6: the folder's entries as 792-byte structs, then an end entry. The top level
        /// ("\" or "Computer") is the user's shortcut folders and the drives. On LAN, or to a Mac
        /// viewer, each frame is a length and up to 75 entries; on the relay, frames are always
        /// 75 entries, the last one padded.
        /// </summary>
        private void EnumerateExistingFolders()
        {
            try
            {
                string path = ReceiveString(0, false);
                if (!HostFolderListing.IsTopLevel(path))
                    path = WindowsPath(path);
                RPCFTLog.WriteLogFile("Listing path : " + path);
                bool lengthFramed = App.connType == 1 || App.connType == 3 || App.ISViewerMAC;
                long sentBefore = SocketCommunication.GetInstance.GetSentBytes(0);
                if (HostFolderListing.IsTopLevel(path))
                {
                    EnumerateWindowsShortcuts();
                }
                long shortcutBytes = SocketCommunication.GetInstance.GetSentBytes(0) - sentBefore;

                List<HostFileDetails> items = HostFolderListing.GetItems(path, RPC_FT_V_OSTYPE);
                List<byte[]> entries = new List<byte[]>();
                foreach (HostFileDetails item in items)
                {
                    entries.Add(Serialize(new HtoVStruct { nType = item.nType, m_name = item.m_name, lsize = item.lsize, m_lmd = item.m_lmd, m_FullPath = item.m_FullPath }));
                }
                entries.Add(Serialize(new HtoVStruct { nType = HostFolderListing.END_OF_DATA, m_name = string.Empty, lsize = "0", m_lmd = string.Empty, m_FullPath = string.Empty }));

                using (MemoryStream listing = new MemoryStream())
                {
                    foreach (byte[] entry in entries)
                        listing.Write(entry, 0, entry.Length);
                    byte[] data = listing.ToArray();
                    if (lengthFramed)
                    {
                        int frameLength = LISTING_FRAME_LENGTH;
                        for (int offset = 0; offset < data.Length; offset += frameLength)
                        {
                            int count = Math.Min(frameLength, data.Length - offset);
                            byte[] frame = new byte[count];
                            Buffer.BlockCopy(data, offset, frame, 0, count);
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(count), 4, 0, false);
                            SocketCommunication.GetInstance.Send(frame, count, 0, false);
                        }
                    }
                    else
                    {
                        long total = shortcutBytes + data.Length;
                        long padded = (total + LISTING_FRAME_LENGTH - 1) / LISTING_FRAME_LENGTH * LISTING_FRAME_LENGTH;
                        byte[] frame = new byte[padded - shortcutBytes];
                        Buffer.BlockCopy(data, 0, frame, 0, data.Length);
                        SocketCommunication.GetInstance.Send(frame, frame.Length, 0, false);
                    }
                }
                RPCFTLog.WriteLogFile("Listing sent : " + items.Count.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EnumerateExistingFolders : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opcode 238: one folder's whole listing, a JSON array of HostFileDetails (the user's
        /// folders and the drives at the top level), gzipped, sent as a length and the bytes and
        /// ended by a length of 0. -8 answers a folder that does not exist, -6 one that cannot be
        /// read.
        /// </summary>
        public void SendFoldersFilesToViewer(int con = 0, bool transfer = false)
        {
            try
            {
                string path = ReceiveString(con, transfer);
                List<HostFileDetails> items;
                try
                {
                    if (HostFolderListing.IsTopLevel(path))
                    {
                        items = HostFolderListing.GetShortcutFolders(RPC_FT_V_OSTYPE);
                        items.AddRange(HostFolderListing.GetItems(path, RPC_FT_V_OSTYPE));
                    }
                    else
                        items = HostFolderListing.GetItems(WindowsPath(path), RPC_FT_V_OSTYPE);
                }
                catch (Exception ex) when (ex is DirectoryNotFoundException || ex is UnauthorizedAccessException)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Listing failed : " + ex.Message);
                    SendDataAsInt(ex is DirectoryNotFoundException ? -8 : -6, con, transfer);
                    return;
                }
                SendJsonByteArray(ZipStringToByteArray(JsonConvert.SerializeObject(items)), con, transfer);
                SendDataAsInt(0, con, transfer);
                RPCFTLog.WriteLogFile(con.ToString() + " -> Listing Json sent : " + items.Count.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ SendFoldersFilesToViewer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opcode 83: a listing request as JSON ({"folderpath", "index"}); the listing follows in
        /// pages of 1000 entries, each zipped JSON after opcode 80, "inprogress" and then
        /// "completed". A length of 0 or less stops the listing in progress.
        /// </summary>
        public void GetLisitingPathAndSendJsonDataToViewer(int con = 0, bool transfer = false)
        {
            try
            {
                int length = ReadDataAsInt(con, transfer);
                if (length <= 0)
                {
                    App.bAbortListingDic[con] = true;
                    return;
                }
                string requestJson = Encoding.UTF8.GetString(ReceivePayload(length, con, transfer));
                RPCFTLog.WriteLogFile(con.ToString() + " -> listing input json : " + requestJson);
                SearchInput request = JsonConvert.DeserializeObject<SearchInput>(requestJson);
                if (request == null)
                    return;
                App.bAbortListingDic[con] = false;
                string path = request.folderpath ?? string.Empty;
                if (!HostFolderListing.IsTopLevel(path))
                    path = WindowsPath(path);
                Thread listingThread = new Thread(() =>
                {
                    try
                    {
                        List<HostFileDetails> items = HostFolderListing.GetItems(path, RPC_FT_V_OSTYPE);
                        for (int start = 0; start < items.Count && !App.bAbortListingDic[con]; start += 1000)
                        {
                            List<HostFileDetails> page = items.GetRange(start, Math.Min(1000, items.Count - start));
                            SendListingJsonData(HostFolderListing.ToJson(path, "inprogress", page, request.index), con, transfer);
                        }
                        if (!App.bAbortListingDic[con])
                            SendListingJsonData(HostFolderListing.ToJson(path, "completed", new List<HostFileDetails>(), request.index), con, transfer);
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> E @ listing thread : " + ex.ToString());
                    }
                });
                listingThread.SetApartmentState(ApartmentState.STA);
                listingThread.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ GetLisitingPathAndSendJsonDataToViewer : " + ex.ToString());
            }
        }

        private void SendListingJsonData(string json, int con, bool transfer)
        {
            lock (_sendListingLockObject)
            {
                SocketCommunication.GetInstance.Send(new byte[] { 80 }, 1, con, transfer);
                SendJsonByteArray(ZipStringToByteArray(json), con, transfer);
            }
        }

        /// <summary>
        /// The JSON text as UTF-8, gzip-compressed.
        /// </summary>
        public byte[] ZipStringToByteArray(string value)
        {
            return HostFolderListing.Zip(value);
        }

        /// <summary>
        /// A 4-byte length, then the bytes.
        /// </summary>
        public void SendJsonByteArray(byte[] json, int con, bool transfer)
        {
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(json.Length), 4, con, transfer);
            SocketCommunication.GetInstance.Send(json, json.Length, con, transfer);
        }
        #endregion Listings

        #region Relay receive loops
        /// <summary>
        /// The relay's main channel: one opcode byte at a time, dispatched as the LAN loop's are,
        /// but for what the relay does its own way (close, the second channel) or alone carries
        /// (dynamic LAN, file access search and upload, session id).
        /// </summary>
        private void ReceiveDataFromWebSocketHost()
        {
            RPCFTLog.WriteLogFile("WEBSOCK: Receive Data: Start");
            try
            {
                while (webSockClient != null && webSockClient.isConnected)
                {
                    byte[] packet = new byte[1];
                    SocketCommunication.GetInstance.Receive(ref packet, 1, -1, 0, false);
                    if (!HostKeyAllows(packet[0])) continue;
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFileWSstring("WebSock msg : " + packet[0].ToString());

                    switch (packet[0])
                    {
                        case 47:
                            UpdateUI(strings.String_Filetransferwindowhasbeenclosed);
                            UpdateStopOrClose(strings.String_Close);
                            webSockClient.CloseConnection();
                            App.DeleteZipFileIfExists(0);
                            App.CallEndTimeFileAccessAPI();
                            Environment.Exit(0);
                            break;
                        case 72:
                            ReceiveLanConnectionRequest();
                            break;
                        case 76:
                            SendUPLOADJsonDataToViewer(0, false);
                            break;
                        case 78:
                            SendSearchJsonDataToViewer(0, false);
                            break;
                        case 231:
                            RPCFTLog.WriteLogFile("Received request for parallel transfer");
                            Thread secondChannel = new Thread(StartParallel_SecTCPConnection);
                            secondChannel.SetApartmentState(ApartmentState.STA);
                            secondChannel.Start();
                            break;
                        case 234:
                            GetSessionIdFromViewer();
                            break;
                        default:
                            DispatchFromViewer(packet);
                            break;
                    }
                }
                RPCFTLog.WriteLogFile("WEBSOCK: Receive Data: End");
            }
            catch (ThreadAbortException)
            {
                RPCFTLog.WriteLogFile("WEBSOCK: receive thread aborted");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ReceiveDataFromWebSocketHost : " + ex.ToString());
                UpdateStopOrClose(strings.String_Close);
            }
        }

        /// <summary>
        /// The relay's second (dual-engine) channel, registered as channel 2, dispatched as the LAN's.
        /// </summary>
        private void ReceiveDataFromWebSocket_2_Host()
        {
            RPCFTLog.WriteLogFile("WEBSOCK 2: Receive Data: Start");
            try
            {
                while (webSockClient2 != null && webSockClient2.isConnected)
                {
                    byte[] packet = new byte[1];
                    SocketCommunication.GetInstance.Receive(ref packet, 1, -1, 2, false);
                    if (!HostKeyAllows(packet[0])) continue;
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFileWSstring("WebSock 2 msg : " + packet[0].ToString());

                    DispatchFromSecondChannel(packet[0]);
                }
            }
            catch (ThreadAbortException)
            {
                RPCFTLog.WriteLogFile("WEBSOCK 2: receive thread aborted");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ReceiveDataFromWebSocket_2_Host : " + ex.ToString());
                UpdateStopOrClose(strings.String_Close);
            }
        }

        /// <summary>
        /// The relay address of an extra transfer channel: the main channel's with "_ft" and the
        /// channel number, on the proxy the viewer chose for it when it names one.
        /// </summary>
        internal string GetChannelWebsocketUrl(int con, string vproxy)
        {
            string tokenowner = string.Empty;
            if (string.Compare(App.proxyTopic, App.hostdesc) != 0 && !string.IsNullOrEmpty(OwnerTopicID) && string.Compare(OwnerTopicID, App.proxyTopic) != 0)
            {
                tokenowner = OwnerTopicID;
            }
            string url = GetHostWebsocketUrl(App.Productname == "Helpdesk", App.proxyTopic, tokenowner, con.ToString(), false);
            string mainProxy = "wss://" + App.bestProxy;
            if (!string.IsNullOrEmpty(vproxy) && url.StartsWith(mainProxy))
            {
                url = "wss://" + vproxy + url.Substring(mainProxy.Length);
            }
            return url;
        }
        #endregion Relay receive loops

        #region Frames
        private string ReceiveString(int con, bool transfer)
        {
            int length = ReadDataAsInt(con, transfer);
            return Encoding.UTF8.GetString(ReceivePayload(length, con, transfer));
        }

        /// <summary>
        /// A transfer's JSON list: a 4-byte length, then the UTF-8 JSON. A length of 0 or less
        /// gives null, and -5 also stops the transfer.
        /// </summary>
        public List<T> ReceiveJsonList<T>(int con, bool transfer)
        {
            int length = ReadDataAsInt(con, transfer);
            if (length <= 0)
            {
                if (length == -5)
                    App.V2HStopFTDic[con] = true;
                return null;
            }
            return JsonConvert.DeserializeObject<List<T>>(Encoding.UTF8.GetString(ReceivePayload(length, con, transfer))) ?? new List<T>();
        }

        private void SendAcknowledgment(int iAck)
        {
            try
            {
                SendDataAsInt(iAck, 0, false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendAcknowledgment : " + ex.ToString());
            }
        }
        #endregion Frames
    }
}
