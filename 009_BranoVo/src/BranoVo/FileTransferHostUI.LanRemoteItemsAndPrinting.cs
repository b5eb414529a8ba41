/*
 * Serves the host side of a file-transfer session. A loop reads one-byte opcodes from the second
 * LAN channel and hands them to a switch that runs the matching restore, backup, folder,
 * keep-alive or speed handler on channel 2. A dynamic LAN handshake exchanges a length-prefixed
 * JSON request and reply over SocketCommunication, then listens on a free port or connects to a
 * pinged address, waiting about three seconds for the link. Remote requests to create, rename or
 * delete files and folders read length-prefixed UTF-8 paths and answer with a 4-byte status code.
 * Printing opens a WebSocket, then sends a spooled file's name, size and time ahead of its
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Threading;
using System.Net.Sockets;
using System.Diagnostics;
using System.IO;
using FileBrowser.cs;
using WebSocketSharp;
using RPCViewerDnDUtility.CommonClasses;

namespace BranoVo
{
    /// <summary>
    /// Interaction logic for FileTransferHostUI.xaml
    /// </summary>
    public partial class FileTransferHostUI : Window
    {
        #region LANSocket_2_Client_Methotds
        /// <summary>
        /// Runs for the life of the second LAN channel. It keeps reading one opcode byte at a time
        /// until LANDualSocket becomes null or reports itself disconnected. Any exception closes
        /// the dual socket, sets the stop/close control to its Close text and ends the whole
        /// process with exit code 0, so a broken channel 2 ends the session rather than being
        /// retried.
        /// </summary>
        private void ReceiveDataFromLanSocket_2_Host()
        {
            // Only a single byte is read per command. Any payload that belongs to a command is
            // read afterwards by the handler that DispatchFromSecondChannel calls.
            byte[] comcodebuffer = new byte[1];
            int comcode;
            RPCFTLog.WriteLogFile("LANSOCKET 2: Receive Data: Start");
            try
            {
                // CloseLANDualSocketIfRunning sets LANDualSocket to null, so calling it from
                // another thread makes this loop stop at its next check.
                while (LANDualSocket != null)
                {
                    if (LANDualSocket.Connected == true)
                    {
                        if (App.TestingLogEnable) {
                            RPCFTLog.WriteLogFileWSstring("LANSOCKET 2: Ready to Receive Data");
                        }
                        //Receive the server Command.
                        comcodebuffer = new byte[1];
                        // The 2 passed as the last argument is the same channel number the
                        // handlers below receive, so the opcode is read from the connection that
                        // those handlers go on to use.
                        SocketCommunication.GetInstance.Receive(ref comcodebuffer, 1, -1, 2);
                        // When HostKeyAllows rejects the byte, it is dropped without being
                        // dispatched and the loop goes straight back to read the next one.
                        if (!HostKeyAllows(comcodebuffer[0])) continue;
                        if (App.TestingLogEnable) {
                            RPCFTLog.WriteLogFileWSstring("Lan socket 2 msg : " + comcodebuffer[0].ToString());
                        }
                        comcode = comcodebuffer[0];
                        DispatchFromSecondChannel(comcode);
                    }
                    else
                    {
                        // A socket that is still assigned but no longer connected is closed and
                        // nulled before the loop breaks, so the next read does not block on a dead
                        // connection.
                        CloseLANDualSocketIfRunning();
                        RPCFTLog.WriteLogFile("error rcv in con 2");
                        break;
                    }
                }
            }
            catch (System.Net.Sockets.SocketException sktExc)
            {
                RPCFTLog.WriteLogFile("Exception 1 @ ReceiveDataFromLanSocket_2_Host : " + sktExc.ToString());
                CloseLANDualSocketIfRunning();
                // The stop/close control is set to its Close text before the exit, the same as in
                // the general exception branch below.
                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception 2 @ ReceiveDataFromLanSocket_2_Host : " + ex.ToString());
                CloseLANDualSocketIfRunning();
                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// The opcodes of the second (dual-engine) channel, channel 2, as the LAN and the relay
        /// receive loops read them.
        /// </summary>
        private void DispatchFromSecondChannel(int comcode)
        {
                        // Every handler is given 2 as its connection argument, so its follow-up
                        // reads and writes go over the same channel the opcode arrived on. An
                        // unknown opcode is only logged. No reply is sent for it and the loop
                        // carries on.
                        switch (comcode)
                        {
                            case 68:
                                //neednt process this command sinc ethis hasbeen handled in lan.
                                break;
                            case 171:
                                // neednt process this command sinc ethis hasbeen handled in lan.
                                break;
                            // Opcodes 17 and 35 both switch the control to its stop-transfer text
                            // and call RestoreItem. The only difference between them is the
                            // Boolean, which is false for 17 and true for 35.
                            case 17:
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                RestoreItem(false, 2);
                                break;
                            case 35:
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                RestoreItem(true, 2);
                                break;
                            // Before the backup starts, the control is switched to its
                            // stop-transfer text. Opcode 43 does the same before resuming a backup
                            // instead of starting a new one.
                            case 42:
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                StartH2VBackup(2);
                                break;
                            case 43:
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                InitiateResumeBackupH2V(2);
                                break;
                            // CreateNewRemoteFolder reads the folder path from channel 2 and sends
                            // its 4-byte status code back on channel 2.
                            case 1:
                                CreateNewRemoteFolder(2);
                                break;
                            case 37:
                                CloseFT();

                                break;
                            // SendAliveACK answers a keep-alive on the same channel it arrived on.
                            case 172:
                                SendAliveACK(2);
                                break;
                            case 73:
                                CalculateInternetSpeed(2);
                                break;
                            default:
                                RPCFTLog.WriteLogFile("Unknown message type server conn 2 " + comcode);
                                break;
                        }
        }
        #endregion LANSocket_2_Client_Methotds

        #region Lan_Private_Methods

        /// <summary>
        /// Closes only the main socket and the string socket. The dual socket and the server socket
        /// have their own close methods and are left open by this call.
        /// </summary>
        private void CloseLANSockets()
        {
            try
            {
                CloseLanMainSocketIfRunning();
                CloseLANStringSocketIfRunning();
            }
            catch (Exception e1)
            {
                RPCFTLog.WriteLogFile("E @ CloseLANSockets : " + e1.ToString());
            }
        }

        /// <summary>
        /// Each CloseXIfRunning method follows the same pattern. It shuts the socket down both
        /// ways, closes it, swallows any exception, and then nulls the field whether or not the
        /// close succeeded. This way a Shutdown that throws, for example on a socket that was never
        /// connected, still leaves the field null, and calling the method twice does no harm.
        /// </summary>
        private void CloseLanMainSocketIfRunning()
        {
            try
            {
                if (LANMainSocket != null)
                {
                    LANMainSocket.Shutdown(SocketShutdown.Both);
                    LANMainSocket.Close();
                }
            }
            catch (Exception)
            {

            }
            LANMainSocket = null;
        }

        private void CloseLANStringSocketIfRunning()
        {
            try
            {
                if (LANStringSocket != null)
                {
                    LANStringSocket.Shutdown(SocketShutdown.Both);
                    LANStringSocket.Close();
                }
            }
            catch (Exception)
            {

            }
            LANStringSocket = null;
        }

        private void CloseLANDualSocketIfRunning()
        {
            try
            {
                if (LANDualSocket != null)
                {
                    LANDualSocket.Shutdown(SocketShutdown.Both);
                    LANDualSocket.Close();
                }
            }
            catch (Exception)
            {

            }
            LANDualSocket = null;
        }

        /// <summary>
        /// Closes the listening socket and nulls the field in the same way as the connection
        /// sockets above.
        /// </summary>
        private void CloseLanServerIfRunning()
        {
            try
            {
                if (LANServerSocket != null)
                {
                    LANServerSocket.Shutdown(SocketShutdown.Both);
                    LANServerSocket.Close();
                }
            }
            catch (Exception)
            {
            }
            LANServerSocket = null;
        }
        #region Dynamic_Lan
        /// <summary>
        /// Handles one dynamic LAN request. It reads a JSON LanRequestStruct from the main channel.
        /// If server is true, it picks a free port and puts it in the reply. Otherwise it pings the
        /// given IP and, if the ping succeeds, sets ping to true in the reply. A request that
        /// cannot be parsed into an object still gets a reply, built from a default-constructed
        /// LanRequestStruct with no port and no ping set.
        /// </summary>
        private void ReceiveLanConnectionRequest()
        {
            try
            {
                bool bServer = false;
                bool bClient = false;
                int PortToListen = 0;
                String IPToConnect = String.Empty;
                int PortToConnect = 0;
                String ReceivedJson = GetTextJsonData();
                LanRequestStruct LanRequestStruct_Recv = null;
                LanRequestStruct_Recv = Newtonsoft.Json.JsonConvert.DeserializeObject<LanRequestStruct>(ReceivedJson);
                LanRequestStruct LanRequestStruct_Resp = new LanRequestStruct();
                if (LanRequestStruct_Recv != null)
                {
                    if (LanRequestStruct_Recv.server == true)
                    {
                        bServer = true;
                        PortToListen = GetOpenPort();
                        LanRequestStruct_Resp.port = PortToListen;
                    }
                    else
                    {
                        String RecvIP = LanRequestStruct_Recv.IP;
                        int RecvPort = LanRequestStruct_Recv.port;
                        if (PingViewerLanIP(RecvIP))
                        {
                            bClient = true;
                            IPToConnect = RecvIP;
                            PortToConnect = RecvPort;
                            LanRequestStruct_Resp.ping = true;
                        }
                    }
                }
                // The reply goes out before the connection thread starts, so the peer already has
                // the port or the ping result when this side begins listening or connecting.
                String respJson = Newtonsoft.Json.JsonConvert.SerializeObject(LanRequestStruct_Resp);
                SendTextJsonData(respJson);
                // Setting up the connection is moved to its own STA thread, so this method returns
                // right after replying. Neither flag set means the thread does nothing.
                var thread = new Thread(() =>
                {
                    StartDynamicLanConnection(bServer, bClient, PortToListen, IPToConnect, PortToConnect);
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            catch (Exception hostEx)
            {
                RPCFTLog.WriteLogFile("E @ ReceiveLanConnectionRequest : " + hostEx.ToString());
            }
        }
        /// <summary>
        /// Runs at most the server path and the client path, in that order. The caller above sets
        /// only one of the two flags.
        /// </summary>
        private void StartDynamicLanConnection(bool bServer, bool bClient, int PortToListen, String IPToConnect, int PortToConnect)
        {
            if (bServer == true)
            {
                InitializeDynamicServerSocketForLan(PortToListen);
            }
            if (bClient == true)
            {
                InitializeDynamicClientSocketForLan(IPToConnect, PortToConnect);
            }
        }
        /// <summary>
        /// Starts InitializeServerSocketForLan on its own thread, then polls every 100 ms until
        /// LANFailed or IsLanConnSuccess becomes true, or until the 30th pass. TimeCount is raised
        /// before the checks and the loop breaks on pass 30 without sleeping, so the timeout fires
        /// after 29 sleeps, about 2.9 seconds.
        /// </summary>
        public void InitializeDynamicServerSocketForLan(int Port)
        {
            try
            {
                lanConnectionType = LanConnectionType.dynamicserver;
                // IsLanConnSuccess is cleared before the worker starts, so a true value left over
                // from an earlier connection cannot end the wait early.
                IsLanConnSuccess = false;
                var thread = new Thread(() =>
                {
                    InitializeServerSocketForLan(Port);
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                int TimeCount = 0;
                while (true)
                {
                    TimeCount++;
                    if (LANFailed == true)
                    {
                        break;
                    }
                    else if (IsLanConnSuccess == true)
                    {
                        break;
                    }
                    else if (TimeCount == 30)
                    {
                        //if 3 secs is elapsed
                        RPCFTLog.WriteLogFile("DynamicServer 3 secs Timeout");
                        break;
                    }
                    Thread.Sleep(100);
                }
                RPCFTLog.WriteLogFile("DynamicServer Lan Connection Status : " + IsLanConnSuccess.ToString());
                // On success the UI elements are updated first and the string channel is launched
                // second. On timeout or failure, a listener thread that is still running is
                // aborted, and any exception raised by the abort is ignored.
                if (IsLanConnSuccess == true)
                {
                    UpdateElementsPostLanConnection();
                    LaunchStringChannelSocket();
                }
                else
                {
                    try
                    {
                        if (thread != null)
                        {
                            if (thread.IsAlive)
                            {
                                thread.Abort();
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception e1)
            {
                RPCFTLog.WriteLogFile("E @ InitializeDynamicServerSocketForLan : " + e1.ToString());
            }
        }
        /// <summary>
        /// Works the same way as the dynamic server path, but runs InitializeClientSocketForLan
        /// against IP:Port. It also records the peer's IP in DynamicServerViewerIPAdd before the
        /// attempt starts.
        /// </summary>
        public void InitializeDynamicClientSocketForLan(String IP, int Port)
        {
            try
            {
                lanConnectionType = LanConnectionType.dynamicclient;
                DynamicServerViewerIPAdd = IP;
                IsLanConnSuccess = false;
                //connect on IP:Port
                var thread = new Thread(() =>
                {
                    InitializeClientSocketForLan(IP, Port);
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // The wait lasts the same 30 passes of 100 ms as on the server side, about 2.9
                // seconds of sleeping before the timeout is logged.
                int TimeCount = 0;
                while (true)
                {
                    TimeCount++;
                    if (LANFailed == true)
                    {
                        break;
                    }
                    else if (IsLanConnSuccess == true)
                    {
                        break;
                    }
                    else if (TimeCount == 30)
                    {
                        //if 3 secs is elapsed
                        RPCFTLog.WriteLogFile("DynamicClient 3 secs Timeout");
                        break;
                    }
                    Thread.Sleep(100);
                }
                RPCFTLog.WriteLogFile("DynamicClient Lan Connection Status : " + IsLanConnSuccess.ToString());
                if (IsLanConnSuccess == true)
                {
                    UpdateElementsPostLanConnection();
                    LaunchStringChannelSocket();
                }
                else
                {
                    try
                    {
                        if (thread != null)
                        {
                            if (thread.IsAlive)
                            {
                                thread.Abort();
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception e1)
            {
                RPCFTLog.WriteLogFile("E @ InitializeDynamicClientSocketForLan : " + e1.ToString());
            }
        }
        /// <summary>
        /// Scans ports 25100 to 27099 and returns the first one that has no active TCP listener and
        /// is not already in ConnectedLanPorts. For example, if 25100 is listening and 25101 is in
        /// ConnectedLanPorts, it returns 25102. The chosen port is added to ConnectedLanPorts, so
        /// the next call skips it. If every port is taken, port keeps its starting value of 0, and
        /// 0 is what gets added and returned.
        /// </summary>
        private int GetOpenPort()
        {
            int startPort = 25100;
            int endPort = 27100;
            List<int> activeTcpPorts = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(p => p.Port).ToList();
            int port = 0;
            for (int i = startPort; i < endPort; i++)
            {
                if (!activeTcpPorts.Contains(i) && !ConnectedLanPorts.Contains(i))
                {
                    port = i;
                    break;
                }
            }
            ConnectedLanPorts.Add(port);
            return port;
        }
        /// <summary>
        /// Frames the text as a 4-byte length followed by the UTF-8 bytes. BitConverter writes the
        /// length in host byte order. For example, the JSON {} is 2 bytes and goes out as 02 00 00
        /// 00 on a little-endian host, followed by the two characters.
        /// </summary>
        private void SendTextJsonData(String json)
        {
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(json);
            int sendlen = buff.Length;
            byte[] lenbuff = BitConverter.GetBytes(sendlen);
            SocketCommunication.GetInstance.Send(lenbuff, 4, 0);
            SocketCommunication.GetInstance.Send(buff, sendlen, 0);
        }
        /// <summary>
        /// Returns the length unchanged when it lies in the range 0 to maxLength, both ends
        /// included, and otherwise throws InvalidDataException. Each caller's catch block then logs
        /// the exception, so no status reply is sent for that request.
        /// </summary>
        private static int CheckReceivedLength(int length, int maxLength)
        {
            if (length < 0 || length > maxLength)
            {
                throw new InvalidDataException("Received length out of range: " + length);
            }
            return length;
        }
        /// <summary>
        /// Reads the counterpart of SendTextJsonData: a 4-byte length and then that many bytes,
        /// decoded as UTF-8. The length is only checked for being negative here, because
        /// int.MaxValue is the upper bound.
        /// </summary>
        private String GetTextJsonData()
        {
            byte[] receivebuff = new byte[4];
            SocketCommunication.GetInstance.Receive(ref receivebuff, 4, 0, 0);
            int receivelen = CheckReceivedLength(BitConverter.ToInt32(receivebuff, 0), int.MaxValue);
            byte[] dataReceived = new byte[receivelen];
            SocketCommunication.GetInstance.Receive(ref dataReceived, receivelen, 0, 0);
            return System.Text.Encoding.UTF8.GetString(dataReceived, 0, receivelen);
        }
        /// <summary>
        /// Sends one ping with a 50 ms timeout. Any status other than Success, and any exception
        /// such as a name that cannot be resolved, gives false.
        /// </summary>
        public bool PingViewerLanIP(String nameOrAddress)
        {
            try
            {
                using (System.Net.NetworkInformation.Ping pinger = new System.Net.NetworkInformation.Ping())
                {
                    if (pinger.Send(nameOrAddress, 50).Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        RPCFTLog.WriteLogFile("PingViewerLanIP Success");
                        return true;
                    }
                }
            }
            catch (Exception pingEx)
            {
                RPCFTLog.WriteLogFile("E @ PingViewerLanIP : " + pingEx.ToString());
            }
            return false;
        }
        #endregion Dynamic_Lan
        #region CommonMethods

        /// <summary>
        /// Reads a parent folder path of at most 1024 bytes, creates a new, uniquely named
        /// subfolder inside it and replies. On failure it sends only the code 12. On success it
        /// sends 11, then the new folder's full path framed as a 4-byte length followed by UTF-8
        /// bytes, so the peer must read the path only after it has seen 11.
        /// </summary>
        private void createNewFolder()
        {
            try
            {
                int receivelen = 0;
                byte[] buff = new byte[1024];
                byte[] lenbuff = new byte[4];
                SocketCommunication.GetInstance.Receive(ref lenbuff, 4, 0, 0);
                // A length above 1024 throws here, and the outer catch only logs it. In that case
                // neither 11 nor 12 is sent back.
                receivelen = CheckReceivedLength(BitConverter.ToInt32(lenbuff, 0), buff.Length);
                SocketCommunication.GetInstance.Receive(ref buff, receivelen, 0, 0);
                string recFileName = System.Text.Encoding.UTF8.GetString(buff, 0, receivelen);
                recFileName = WindowsPath(recFileName);
                RPCFTLog.WriteLogFile("new folder name received: " + recFileName);
                UpdateUI("Creating New folder at " + recFileName);

                bool isErr = false;
                string sendPath = string.Empty;
                try
                {
                    sendPath = CreateNewDirectory(recFileName);
                }
                catch (Exception createEx)
                {
                    isErr = true;
                    RPCFTLog.WriteLogFile("CreateNewDirectory Failed : " + createEx.ToString());
                }

                // CreateNewDirectory returns an empty string for a parent that does not exist and
                // for any exception it catches, so an empty path counts as a failure just like an
                // exception would.
                if (isErr || sendPath == string.Empty)         // folder creation failed
                {
                    RPCFTLog.WriteLogFile("createNewFolder Failed");
                    byte[] sndStat = BitConverter.GetBytes(12);
                    SocketCommunication.GetInstance.Send(sndStat, 4, 0);
                }
                else
                {
                    RPCFTLog.WriteLogFile("createNewFolder Success");
                    byte[] sndStat = BitConverter.GetBytes(11);
                    SocketCommunication.GetInstance.Send(sndStat, 4, 0);

                    byte[] sndBuff = System.Text.Encoding.UTF8.GetBytes(sendPath);
                    int sendlen = sndBuff.Length;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(sendlen), 4, 0);
                    SocketCommunication.GetInstance.Send(sndBuff, sendlen, 0);
                    // Updating the timestamps happens after the reply has already been sent, so
                    // any failure here is ignored and does not change the status the peer
                    // received.
                    try
                    {
                        FileInfo ufi = new System.IO.FileInfo(sendPath);
                        ufi.LastWriteTime = DateTime.Now;
                        ufi.LastAccessTime = DateTime.Now;
                    }
                    catch{
                        //do nothing;
                    }
                }
            }
            catch (Exception newEx)
            {
                RPCFTLog.WriteLogFile("E @ createNewFolder : " + newEx.ToString());
            }
        }

        /// <summary>
        /// Builds the folder name from the localized String_NewFolder resource. If that name is
        /// taken, it tries the name followed by a space and 1, then 2, and so on, until a free one
        /// is found. For example, if the base name and the base name with 1 both exist, the folder
        /// is created with 2. The full path is returned, and an empty string is returned when the
        /// parent is missing or creation throws.
        /// </summary>
        private string CreateNewDirectory(string parentFolder)
        {
            string NewFolder = BranoVo.Properties.strings.String_NewFolder;
            string actualNewFolder = NewFolder;
            string path = actualNewFolder;

            try
            {
                if (Directory.Exists(parentFolder) == false)
                {
                    return String.Empty;
                }
                path = System.IO.Path.Combine(parentFolder, NewFolder);

                int counter = 1;
                while (Directory.Exists(path) == true)
                {
                    actualNewFolder = String.Format("{0} {1}", NewFolder, counter);
                    path = System.IO.Path.Combine(parentFolder, actualNewFolder);
                    counter++;
                }
                Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception CreateNewDirectoryEx)
            {
                RPCFTLog.WriteLogFile("Execption in CreateNewDirectory  " + CreateNewDirectoryEx.ToString());
                return String.Empty;
            }
        }

        /// <summary>
        /// con picks the channel to read from and reply on, and transfer is passed along with each
        /// call. The received path is cleaned of control characters and the characters / * ? " &lt;
        /// &gt; |, and the cleaned name is what gets created. Backslash and colon are not removed,
        /// so a full path keeps its drive letter and separators.
        /// </summary>
        public void CreateNewRemoteFolder(int con = 0, bool transfer = false)
        {
            try
            {
                if (App.TestingLogEnable) {
                    RPCFTLog.WriteLogFile("Creating New Folder");
                }
                int receivelen = 0;
                byte[] buff = new byte[1024];
                byte[] lenbuff = new byte[4];
                SocketCommunication.GetInstance.Receive(ref lenbuff, 4, 0, con, transfer);
                receivelen = CheckReceivedLength(BitConverter.ToInt32(lenbuff, 0), buff.Length);
                SocketCommunication.GetInstance.Receive(ref buff, receivelen, 0, con, transfer);
                string recFileName = System.Text.Encoding.UTF8.GetString(buff, 0, receivelen);
                recFileName = WindowsPath(recFileName);
                string newFolderName = recFileName;
                if ((newFolderName.Contains("\a")) || (newFolderName.Contains("\b")) || (newFolderName.Contains("\f")) || (newFolderName.Contains("\n")) || (newFolderName.Contains("\r")) || (newFolderName.Contains("\t")) || (newFolderName.Contains("\v")) || (newFolderName.Contains("\0")) || (newFolderName.Contains("/")) || (newFolderName.Contains("*")) || (newFolderName.Contains("?")) || (newFolderName.Contains("\"")) || (newFolderName.Contains("<")) || (newFolderName.Contains(">")) || (newFolderName.Contains("|")))
                {
                    newFolderName = newFolderName.Replace("\a", "");
                    newFolderName = newFolderName.Replace("\b", "");
                    newFolderName = newFolderName.Replace("\f", "");
                    newFolderName = newFolderName.Replace("\n", "");
                    newFolderName = newFolderName.Replace("\r", "");
                    newFolderName = newFolderName.Replace("\t", "");
                    newFolderName = newFolderName.Replace("\v", "");
                    newFolderName = newFolderName.Replace("\0", "");
                    newFolderName = newFolderName.Replace("*", "");
                    newFolderName = newFolderName.Replace("?", "");
                    newFolderName = newFolderName.Replace("\"", "");
                    newFolderName = newFolderName.Replace("<", "");
                    newFolderName = newFolderName.Replace(">", "");
                    newFolderName = newFolderName.Replace("|", "");
                    newFolderName = newFolderName.Replace("/", "");

                }

                // This length limit is checked against the name as received, not the cleaned one.
                // A name of 248 characters or more is answered with 12 and nothing is created.
                if (recFileName.Length >= 248)
                {
                    byte[] sndStat = BitConverter.GetBytes(12);
                    SocketCommunication.GetInstance.Send(sndStat, 4, con, transfer);
                    UpdateUI("Creating folder: " + recFileName + "failed");
                    return;
                }

                if (App.TestingLogEnable) {
                    RPCFTLog.WriteLogFile("new folder name received: " + recFileName);
                }
                UpdateUI("Creating folder: " + recFileName);
                try
                {
                    // A folder that already exists is not an error. The code 11 is still sent
                    // back, just as when the folder is newly created.
                    if (Directory.Exists(newFolderName) == false)
                    {
                        Directory.CreateDirectory(newFolderName);
                        if (App.TestingLogEnable) {
                            RPCFTLog.WriteLogFile("folder creation success");
                        }
                    }

                    byte[] sndStat = BitConverter.GetBytes(11);
                    SocketCommunication.GetInstance.Send(sndStat, 4, con, transfer);
                }
                catch (Exception addEx)
                {
                    RPCFTLog.WriteLogFile("folder creation failed : " + addEx.Message);

                    byte[] sndStat = BitConverter.GetBytes(12);
                    SocketCommunication.GetInstance.Send(sndStat, 4, con, transfer);
                    UpdateUI("Creating folder: " + recFileName + "failed");
                    return;
                }
            }
            catch (Exception newEx)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ CreateNewRemoteFolder : " + newEx.ToString());
            }
        }

        /// <summary>
        /// Reads two framed UTF-8 paths in order, the old one and then the new one, and moves the
        /// file. It replies 13 if the target file already exists, 7 if the move succeeds, and 8 if
        /// File.Move throws. A length that fails CheckReceivedLength only gets logged, with no
        /// reply.
        /// </summary>
        private void RenameRemoteFile()
        {
            //recieve both the file names
            try
            {
                int recChunkLen = 0;
                int recChunkLen1 = 0;
                string oldFileName = string.Empty;
                string newFileName = string.Empty;
                byte[] recBuffLen = new byte[4];
                SocketCommunication.GetInstance.Receive(ref recBuffLen, 4, 0, 0);
                recChunkLen = CheckReceivedLength(BitConverter.ToInt32(recBuffLen, 0), int.MaxValue);
                Byte[] recBuff = new Byte[recChunkLen];
                SocketCommunication.GetInstance.Receive(ref recBuff, recChunkLen, 0, 0);
                oldFileName = System.Text.Encoding.UTF8.GetString(recBuff);
                oldFileName = WindowsPath(oldFileName);

                //reading the second file name.
                byte[] recBuffLen1 = new byte[4];
                SocketCommunication.GetInstance.Receive(ref recBuffLen1, 4, 0, 0);
                recChunkLen1 = CheckReceivedLength(BitConverter.ToInt32(recBuffLen1, 0), int.MaxValue);
                Byte[] recBuff1 = new Byte[recChunkLen1];
                SocketCommunication.GetInstance.Receive(ref recBuff1, recChunkLen1, 0, 0);
                newFileName = System.Text.Encoding.UTF8.GetString(recBuff1);
                newFileName = WindowsPath(newFileName);

                RPCFTLog.WriteLogFile("received old file name : " + oldFileName + " to new file name : " + newFileName);
                UpdateUI("Moving File" + oldFileName + " to " + newFileName);
                if (System.IO.File.Exists(newFileName))
                {
                    RPCFTLog.WriteLogFile("File Exits");
                    byte[] sndStat = BitConverter.GetBytes(13);
                    SocketCommunication.GetInstance.Send(sndStat, 4, 0);
                }
                else
                {
                    try
                    {
                        System.IO.File.Move(oldFileName, newFileName);

                        RPCFTLog.WriteLogFile("File Rename Success");
                        byte[] sndStat = BitConverter.GetBytes(7);
                        SocketCommunication.GetInstance.Send(sndStat, 4, 0);
                    }
                    catch (Exception e1)
                    {
                        RPCFTLog.WriteLogFile("File Rename Failed : " + e1.ToString());
                        byte[] sndStat = BitConverter.GetBytes(8);
                        SocketCommunication.GetInstance.Send(sndStat, 4, 0);
                    }
                }
            }
            catch (Exception reEx)
            {
                RPCFTLog.WriteLogFile("E @ RenameRemoteFile : " + reEx.ToString());
            }
        }

        /// <summary>
        /// Uses the same framing and the same replies as RenameRemoteFile, but for directories: 13
        /// when the target directory exists, 7 on success, and 8 when Directory.Move throws.
        /// </summary>
        private void RenameRemoteFolder()
        {
            try
            {
                int recChunkLen = 0;
                int recChunkLen1 = 0;
                string oldFileName = string.Empty;
                string newFileName = string.Empty;
                byte[] recBuffLen = new byte[4];
                SocketCommunication.GetInstance.Receive(ref recBuffLen, 4, 0, 0);
                recChunkLen = CheckReceivedLength(BitConverter.ToInt32(recBuffLen, 0), int.MaxValue);
                Byte[] recBuff = new Byte[recChunkLen];
                SocketCommunication.GetInstance.Receive(ref recBuff, recChunkLen, 0, 0);
                oldFileName = System.Text.Encoding.UTF8.GetString(recBuff);
                oldFileName = WindowsPath(oldFileName);
                //reading the second file name.
                byte[] recBuffLen1 = new byte[4];
                SocketCommunication.GetInstance.Receive(ref recBuffLen1, 4, 0, 0);
                recChunkLen1 = CheckReceivedLength(BitConverter.ToInt32(recBuffLen1, 0), int.MaxValue);
                Byte[] recBuff1 = new Byte[recChunkLen1];
                SocketCommunication.GetInstance.Receive(ref recBuff1, recChunkLen1, 0, 0);
                newFileName = System.Text.Encoding.UTF8.GetString(recBuff1);
                newFileName = WindowsPath(newFileName);

                RPCFTLog.WriteLogFile("received old folder name : " + oldFileName + " to new folder name : " + newFileName);
                UpdateUI("Moving Folder: " + oldFileName + " to " + newFileName);
                if (System.IO.Directory.Exists(newFileName))
                {
                    RPCFTLog.WriteLogFile("Folder Exits");
                    byte[] sndStat = BitConverter.GetBytes(13);
                    SocketCommunication.GetInstance.Send(sndStat, 4, 0);
                }
                else
                {
                    try
                    {
                        System.IO.Directory.Move(oldFileName, newFileName);

                        RPCFTLog.WriteLogFile("Folder Rename Success");
                        byte[] sndStat = BitConverter.GetBytes(7);
                        SocketCommunication.GetInstance.Send(sndStat, 4, 0);
                    }
                    catch (Exception e1)
                    {
                        RPCFTLog.WriteLogFile("Folder Rename Failed : " + e1.ToString());
                        byte[] sndStat = BitConverter.GetBytes(8);
                        SocketCommunication.GetInstance.Send(sndStat, 4, 0);
                    }
                }
            }
            catch (Exception reEx)
            {
                RPCFTLog.WriteLogFile("E @ RenameRemoteFolder : " + reEx.ToString());
            }
        }

        /// <summary>
        /// When VersionCheckForOptimizedDeleteSupport is true, the peer may send several paths in
        /// one frame, separated by |. Otherwise it sends exactly one path of at most 1024 bytes.
        /// Both branches reply through SendAcknowledgment with 9 when everything was deleted and 10
        /// otherwise.
        /// </summary>
        private void DeleteRemoteFile()
        {
            //For checking the delete files or folders have "|" to support optimized delete files flow.
            if (VersionCheckForOptimizedDeleteSupport()) {
                int recLen = 0;
                byte[] bufferLen = new byte[4];
                SocketCommunication.GetInstance.Receive(ref bufferLen, 4, 0, 0);
                recLen = BitConverter.ToInt32(bufferLen, 0);
                if (recLen < 0) {
                    RPCFTLog.WriteLogFile("delete file name length out of range: " + recLen);
                    SendAcknowledgment(10);
                    return;
                }
                Byte[] buffer = new Byte[recLen];
                SocketCommunication.GetInstance.Receive(ref buffer, recLen, 0, 0);
                string recFileName = string.Empty;
                int filesNotDeleted = 0;
                try {
                    recFileName = System.Text.Encoding.UTF8.GetString(buffer);
                    if (!string.IsNullOrEmpty(recFileName)) {
                        // Each entry is trimmed, and empty entries are skipped. For example,
                        // "a.txt| b.txt |" gives three parts and deletes a.txt and b.txt. The
                        // trailing empty part is not counted as a failure.
                        string[] filesToDelete = recFileName.Split('|');
                        foreach (string eachfile in filesToDelete) {
                            string eachRecFileName = eachfile.Trim();
                            if (!string.IsNullOrEmpty(eachRecFileName)) {
                                if (System.IO.File.Exists(eachRecFileName)) {
                                    System.IO.File.Delete(eachRecFileName);
                                    UpdateUI("Deleted file " + eachRecFileName);
                                }
                                else {
                                    UpdateUI("File " + eachRecFileName + "  does not exist");
                                    filesNotDeleted++;
                                }
                            }
                        }
                    }
                    // The reply is 9 only if every non-empty entry existed and was deleted. A
                    // single missing file turns it into 10, but the files that were deleted stay
                    // deleted.
                    if (filesNotDeleted == 0) {
                        SendAcknowledgment(9);
                        RPCFTLog.WriteLogFile("All files deleted Success");
                    }
                    else {
                        SendAcknowledgment(10);
                        RPCFTLog.WriteLogFile("Few files deleted Failed");
                    }
                }
                catch (Exception e1) {
                    RPCFTLog.WriteLogFile("delete file exception : " + e1.Message);
                    SendAcknowledgment(10);
                }
            }
            else {
                int recLen = 0;
                byte[] buffer = new byte[1024];
                byte[] bufferLen = new byte[4];
                SocketCommunication.GetInstance.Receive(ref bufferLen, 4, 0, 0);
                recLen = BitConverter.ToInt32(bufferLen, 0);
                // A negative length, or one above 1024, is answered with 10 straight away, before
                // the path bytes are read.
                if (recLen < 0 || recLen > buffer.Length) {
                    RPCFTLog.WriteLogFile("delete file name length out of range: " + recLen);
                    SendAcknowledgment(10);
                    return;
                }
                SocketCommunication.GetInstance.Receive(ref buffer, recLen, 0, 0);
                string recFileName = System.Text.Encoding.UTF8.GetString(buffer, 0, recLen);
                recFileName = WindowsPath(recFileName);
                RPCFTLog.WriteLogFile("delete file name received: " + recFileName);
                try {
                    if (System.IO.File.Exists(recFileName)) {
                        System.IO.File.Delete(recFileName);
                        UpdateUI("Deleted file " + recFileName);
                        SendAcknowledgment(9);
                    }
                    else {
                        UpdateUI("File " + recFileName + "  does not exist");
                        SendAcknowledgment(10);
                    }
                }
                catch (Exception e1) {
                    RPCFTLog.WriteLogFile("delete file exception : " + e1.Message);
                    SendAcknowledgment(10);
                }
            }
        }

        /// <summary>
        /// Reads one framed path of at most 1024 bytes and deletes the directory with everything
        /// inside it, because recursive is set to true. It replies 9 on success and 10 if the
        /// directory is missing or the delete throws.
        /// </summary>
        private void DeleteRemoteFolder()
        {
            try
            {
                int recLen = 0;
                byte[] buffer = new byte[1024];
                byte[] bufferLen = new byte[4];
                SocketCommunication.GetInstance.Receive(ref bufferLen, 4, 0, 0);
                recLen = CheckReceivedLength(BitConverter.ToInt32(bufferLen, 0), buffer.Length);
                SocketCommunication.GetInstance.Receive(ref buffer, recLen, 0, 0);
                string recFileName = System.Text.Encoding.UTF8.GetString(buffer, 0, recLen);
                recFileName = WindowsPath(recFileName);

                RPCFTLog.WriteLogFile("delete folder name received : " + recFileName);
                try
                {
                    if (System.IO.Directory.Exists(recFileName))
                    {
                        System.IO.Directory.Delete(recFileName, true);
                        RPCFTLog.WriteLogFile("Folder Delete Success");
                        UpdateUI("Deleted folder " + recFileName);
                        SendAcknowledgment(9);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Folder Delete Failed as Folder Doesnot Exists");
                        UpdateUI("Folder " + recFileName + " does not exist");
                        SendAcknowledgment(10);
                    }
                }
                catch (Exception e1)
                {
                    RPCFTLog.WriteLogFile("Folder Delete Failed exception : " + e1.Message);
                    SendAcknowledgment(10);
                }
            }
            catch (Exception drEx)
            {
                RPCFTLog.WriteLogFile("E @ DeleteRemoteFolder : " + drEx.ToString());
            }
        }

        #endregion CommonMethods
        #endregion Lan_Private_Methods

        #region Websocket
        /// <summary>
        /// Opens the print WebSocket. An empty App.proxyTopic sets WSFailed and returns before any
        /// connection is tried. The owner topic is left empty when proxyTopic equals hostdesc, when
        /// OwnerTopicID equals proxyTopic, or when OwnerTopicID is empty. Otherwise OwnerTopicID is
        /// passed on to GetHostWebsocketUrl.
        /// </summary>
        private void InitializeRPCPrintClientSocketForWebSocket()
        {
            try
            {
                RPCFTLog.WriteLogFile("Starting Printer WebSocket Connection.");
                String websocketUrl = String.Empty;

                if (App.proxyTopic == String.Empty)
                {
                    WSFailed = true;//set WebSocket Failed as true.
                    RPCFTLog.WriteLogFile("Empty ProxyTopic");
                    return;
                }
                String ownerTopicID = String.Empty;
                bool isHelpdesk = false;
                if (App.Productname == "Helpdesk")
                {
                    isHelpdesk = true;
                }
                if (String.Compare(App.proxyTopic, App.hostdesc) == 0) {
                    ownerTopicID = String.Empty;
                }
                else if (String.Compare(OwnerTopicID, App.proxyTopic) == 0 || String.IsNullOrEmpty(OwnerTopicID)) {
                    ownerTopicID = String.Empty;
                }
                else {
                    ownerTopicID = OwnerTopicID;
                }

                websocketUrl = GetHostWebsocketUrl(isHelpdesk, App.proxyTopic, ownerTopicID, "", true);
                RPCFTLog.WriteLogFile("Printer Url : " + websocketUrl);
                string App_ProxyAccountName;
                string App_ProxyAccountPassword;
                string App_ProxyDomainName;
                GetProxyCredentials(out App_ProxyAccountName, out App_ProxyAccountPassword, out App_ProxyDomainName);
                // An existing client is kept only while it reports itself connected. A null client
                // or a disconnected one is replaced with a new client built from the URL and the
                // proxy credentials.
                if (webSockClient == null)
                {
                    webSockClient = new RPCNinjaWebSocketClient(websocketUrl, App_ProxyDomainName, App_ProxyAccountName, App_ProxyAccountPassword);
                }
                else if (webSockClient != null)
                {
                    if (webSockClient.isConnected == false)
                        webSockClient = new RPCNinjaWebSocketClient(websocketUrl, App_ProxyDomainName, App_ProxyAccountName, App_ProxyAccountPassword);
                    else
                    {
                        RPCFTLog.WriteLogFile("Printer WebSocket is Already Connected State");
                    }
                }
                RPCFTLog.WriteLogFile("Waiting for Print WebSocket Connection.");
                // The timer calls TimeOutForWS once, 20000 ms after it is created, and does not
                // repeat. The loop below polls isConnected every 200 ms and stops early once
                // WSFailed becomes true.
                System.Threading.Timer TimerWSconnStatus = new System.Threading.Timer(TimeOutForWS, null, 20000, Timeout.Infinite);
                while (!webSockClient.isConnected)
                {
                    if (WSFailed == true)
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }
                // Keeps the timer object reachable until the wait is over, because an unreferenced
                // System.Threading.Timer can be garbage collected before it fires.
                GC.KeepAlive(TimerWSconnStatus);
                // On success the client becomes SocketCommunication's active socket object, and
                // the disconnect handler is attached only at that point. On failure the process
                // exits with code 0.
                if (!WSFailed)
                {
                    IsWSConnSuccess = true;
                    RPCFTLog.WriteLogFile("Print WebSocket Connection Success.");
                    SocketCommunication.GetInstance.SetSocketObject(webSockClient);
                    //Adding DisConnection Receiving event
                    webSockClient.onDisconnected += new EventHandler(webSockClient_onDisconnected);
                }
                else
                {
                    RPCFTLog.WriteLogFile("Print WebSocket Connection Failed After 20 secs Wait So Exit");
                    Environment.Exit(0);
                }
            }
            catch (Exception exPrint)
            {
                RPCFTLog.WriteLogFile("E @ InitializeRPCPrintClientSocketForWebSocket : " + exPrint.ToString());
            }
        }
        #endregion Websocket

        #region Printing
        /// <summary>
        /// Starts RpcPrintFileConvert.exe from the folder of the entry assembly, hidden and without
        /// the shell, and blocks until it exits. The caller therefore can rely on the converted
        /// file being written once this returns. A failure to start the program is only logged.
        /// </summary>
        public void LauchRPCXpsToPdfConverter(string cmdLine)
        {
            try
            {
                String getDllPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\RpcPrintFileConvert.exe";
                ProcessStartInfo psi = new ProcessStartInfo(getDllPath, cmdLine);
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.UseShellExecute = false;
                RPCFTLog.WriteLogFile("Before launching Rpc_coverter " + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\RpcPrintFileConvert.exe " + cmdLine);
                Process.Start(psi).WaitForExit();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while launching LauchRPCXpsToPdfConverter " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the data path from Path.INI and the spooled print file path from RPCSettings.ini.
        /// It may convert the file to PDF, then sends a header made of a 4-byte name length, the
        /// name, an 8-byte file size, a 4-byte timestamp length and the timestamp. It then
        /// transfers the file and deletes it. An empty path is only logged.
        /// </summary>
        public void StartPrinting()
        {
            try
            {
                string sourceFilePath = string.Empty;
                IniFile ini = new IniFile("Path.INI");
                App.dataPath = ini.Read("path", "Path");
                IniFile settingsIni = new IniFile("RPCSettings.ini");
                sourceFilePath = settingsIni.Read("PrintFilePath", "General Settings");
                String ViewerPrintXspEnabled = settingsIni.Read("ViewerXpsPrintEnabled", "ConnectedMachine");
                RPCFTLog.WriteLogFile("strSourceFilePath " + sourceFilePath);
                if (!string.IsNullOrEmpty(sourceFilePath))
                {
                    //Convert the xps file into pdf when the viewer does not support xps printing.
                    if (ViewerPrintXspEnabled == "0" && sourceFilePath.Contains(".xps")) {
                        String args = "-sDEVICE=pdfwrite -sOutputFile=\"" + sourceFilePath.Replace(".xps", "") + ".pdf\" -dNOPAUSE \"" + sourceFilePath + "\"";
                        LauchRPCXpsToPdfConverter(args);
                        sourceFilePath = sourceFilePath.Replace(".xps", "") + ".pdf";
                    }

                    System.IO.FileInfo fi = new System.IO.FileInfo(sourceFilePath);
                    long printfilesize = fi.Length;
                    // Uses the invariant culture with a fixed pattern, so the timestamp is always
                    // 19 characters long and its bytes do not depend on the host's regional
                    // settings.
                    string printfileDateTime = fi.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    // The substring starts at the last backslash, so the name that gets sent keeps
                    // it. For example, C:\p\doc.pdf is sent as \doc.pdf.
                    string printfilename = sourceFilePath.TrimEnd('\\').Substring(sourceFilePath.LastIndexOf('\\'));
                    byte[] sndbuff = System.Text.Encoding.UTF8.GetBytes(printfilename);
                    int sendlen = sndbuff.Length;
                    byte[] SendingLenBuff = BitConverter.GetBytes(sendlen);
                    byte[] SendingFileSizeBuff = BitConverter.GetBytes(printfilesize);
                    byte[] prt_datetime = System.Text.Encoding.UTF8.GetBytes(printfileDateTime);
                    int dateTimeLen = prt_datetime.Length;
                    byte[] CDateTimeLen = BitConverter.GetBytes(dateTimeLen);

                    SocketCommunication.GetInstance.Send(SendingLenBuff, 4, 0);
                    SocketCommunication.GetInstance.Send(sndbuff, sendlen, 0);
                    // printfilesize is a long, so BitConverter gives 8 bytes here, while both
                    // length fields are 4-byte ints.
                    SocketCommunication.GetInstance.Send(SendingFileSizeBuff, 8, 0);
                    SocketCommunication.GetInstance.Send(CDateTimeLen, 4, 0);
                    SocketCommunication.GetInstance.Send(prt_datetime, dateTimeLen, 0);

                    // The file is deleted only after StartFileTransferForPrint returns, so the
                    // transfer reads the file before it is removed.
                    StartFileTransferForPrint(sourceFilePath);
                    DeletePrinterFile(sourceFilePath);
                }
                else {
                    RPCFTLog.WriteLogFile("strSourceFilePath is empty");
                }
            }
            catch (Exception pEx)
            {
                RPCFTLog.WriteLogFile("E @ StartPrinting : " + pEx.ToString());
            }
        }
        #endregion Printing
    }
}
