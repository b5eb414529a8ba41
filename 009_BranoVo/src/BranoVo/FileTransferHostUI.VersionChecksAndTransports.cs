/*
 * Holds the host side's transport and capability plumbing for file transfer. Version checks
 * compare the viewer's OS type and version, and pick features and the chunk buffer size from them.
 * The UDP path runs in a fixed order: the remote pair info arrives, a fresh UDP socket is built,
 * local pair info is sent back over the first websocket, a connect thread polls until the socket
 * is up, and then a receive loop reads one-byte message types and dispatches them. The websocket
 * path builds proxy URLs, waits up to a timer-driven timeout, and registers each connected client
 * with SocketCommunication. Either websocket dropping ends the process.
 */
using RPCViewerDnDUtility.CommonClasses;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Windows;

namespace BranoVo
{
    public partial class FileTransferHostUI : Window
    {
        /// <summary>
        /// Returns true when the parent folder of filePath exists or was created, and false when
        /// the path is too long or an exception is caught.
        /// </summary>
        private bool CreateDirectoryIfDoesntExists(string filePath)
        {
            try
            {
                // Any path of 248 characters or more is rejected before a FileInfo is built. For
                // example, a 250-character path logs and returns false.
                if (filePath.Length >= 248)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("File Path Greater than 248 : " + filePath);
                    return false;
                }
                FileInfo fileInfoObj = new FileInfo(filePath);
                // When the file already exists, its folder must exist too, so nothing is created.
                // Otherwise the whole parent chain is created, and CreateDirectory does nothing
                // for folders already present.
                if (!fileInfoObj.Exists)
                {
                    Directory.CreateDirectory(fileInfoObj.Directory.FullName);
                }
                return true;
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ CreateDirectoryIfDoesntExists Couldnot check for folder at" + filePath + "\n e: " + ex.ToString());
            }
            return false;
        }
       
        /// <summary>
        /// Sends the one-byte V2H_CHUNK_ACK message on connection con. blockCount is used only for
        /// the optional test log and is never put on the wire.
        /// </summary>
        private void SendV2HChuckACK(int con, int blockCount, bool transfer)
        {
            byte[] buff_out = new byte[1];
            buff_out[0] = Convert.ToByte(FileTranser_MSGTYPE.V2H_CHUNK_ACK);

            SocketCommunication.GetInstance.Send(buff_out, 1, con, transfer);
            if(App.TestingLogEnable)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile(con + " -> V2H Ack Sent : " + blockCount);
            }
        }

        /// <summary>
        /// Runs when the viewer reports that the whole V2H backup is complete. It replies with a
        /// 4-byte status and then turns the stop button into Close.
        /// </summary>
        public void SendV2HCompleteACK(int con = 0, bool bistransfer = false)
        {
            try
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("V2H Backup complete Acknowledgement received");
                // The status is 0 for success. It becomes -1 only when
                // V2HPartialTransferFailureDic has an entry for this connection set to true, so a
                // missing entry counts as success.
                int val = 0;


                if (App.V2HPartialTransferFailureDic.ContainsKey(con) && App.V2HPartialTransferFailureDic[con] == true)
                {
                    val = -1;
                }


                // BitConverter writes the int in the machine's byte order, so -1 goes out as four
                // 0xFF bytes and 0 as four zero bytes.
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(val), 4, con, bistransfer);
                FileBrowser.cs.RPCFTLog.WriteLogFile("ack sent : " + val);
                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
            }
            catch (Exception nex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ SendV2HCompleteACK : " + nex.ToString());
            }
        }

        /// <summary>
        /// Sends the one-byte V2H_END_OF_FILE_FOR_MAC marker on connection con, with no payload
        /// after it.
        /// </summary>
        private void SendV2HEndOfFileForMAC(int con, bool transfer)
        {
            byte[] buff_out = new byte[1];

            buff_out[0] = Convert.ToByte(FileTranser_MSGTYPE.V2H_END_OF_FILE_FOR_MAC);

            SocketCommunication.GetInstance.Send(buff_out, 1, con, transfer);
        }

        /// <summary>
        /// Builds a six-letter lowercase name, or returns the fixed fallback "rpctemp1" if an
        /// exception is caught.
        /// </summary>
        private string RandomString()
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                Random random = new Random();
                char ch;
                // The loop runs for i = 1 to 6, which gives six characters.
                for (int i = 1; i < 7; i++)
                {
                    // NextDouble is in [0,1), so 26 * it + 65 lies in [65,91). Its floor is an
                    // ASCII code from 65 ('A') to 90 ('Z'). For example, 0.5 gives 78, which is
                    // 'N'.
                    ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                    builder.Append(ch);
                }
                // Lowercasing turns the upper-case letters into a-z.
                return builder.ToString().ToLower();
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Exception while creating random string [" + ex.ToString() + "]");
            }

            return "rpctemp1";
        }

        /// <summary>
        /// Reports whether the viewer uses an acknowledgement every 25 chunks. It is false whenever
        /// big-chunk transfer applies, so the two modes never hold at the same time.
        /// </summary>
        private Boolean VersionCheckFor25AckSupport()
        {
            if (VersionCheckForBigChunkTransfer())
            {
                return false;
            }

            // Each OS type has its own minimum version, and any OS type not listed returns false.
            // For example, with OS type 1 a viewer at version 8 passes here, because big chunks
            // need 13. At version 13 the big-chunk check above has already returned false.
            if ((RPC_FT_V_OSTYPE == 1 && (App.m_iFTViewerVersion >= 6))
                || (RPC_FT_V_OSTYPE == 2 && (App.m_iFTViewerVersion >= 12))
                || (RPC_FT_V_OSTYPE == 3 && (App.m_iFTViewerVersion >= 8))
                || (RPC_FT_V_OSTYPE == 4 && (App.m_iFTViewerVersion >= 6))
                || (RPC_FT_V_OSTYPE == 6 && (App.m_iFTViewerVersion >= 6)))
                return true;

            return false;
        }

        /// <summary>
        /// Decides the ack-after-25-chunks rule used when a V2H transfer resumes. Big-chunk viewers
        /// are excluded first.
        /// </summary>
        private Boolean VersionCheckForAckAfter25ChunkForV2HResume()
        {
            if (VersionCheckForBigChunkTransfer())
            {
                return false;
            }

            // OS type 1 needs version 11 or later, and the big-chunk check leaves only versions 11
            // and 12 returning true. Every other OS type falls back to the general 25-ack rule.
            if (RPC_FT_V_OSTYPE == 1)
            {
                if (App.m_iFTViewerVersion >= 11)
                    return true;
            }
            else
            {
                return VersionCheckFor25AckSupport();
            }

            return false;
        }

        /// <summary>
        /// Gives the per-OS-type minimum version for big-chunk transfer. OS types 5, 6, 7 and any
        /// others return false. GetBufferSize and both 25-ack checks depend on this.
        /// </summary>
        private Boolean VersionCheckForBigChunkTransfer()
        {
            if ((RPC_FT_V_OSTYPE == 1 && (App.m_iFTViewerVersion >= 13))
                || (RPC_FT_V_OSTYPE == 2 && (App.m_iFTViewerVersion >= 14))
                || (RPC_FT_V_OSTYPE == 3 && (App.m_iFTViewerVersion >= 9))
                || (RPC_FT_V_OSTYPE == 4 && (App.m_iFTViewerVersion >= 7)))
                return true;

            return false;
        }

        /// <summary>
        /// The buffer size follows the big-chunk capability. It is 614400 bytes (600 KiB) when
        /// supported and 51200 bytes (50 KiB) otherwise, a twelvefold difference.
        /// </summary>
        public int GetBufferSize()
        {
            if (VersionCheckForBigChunkTransfer())
            {
                return 614400;
            }

            return 51200;
        }

        /// <summary>
        /// Depends only on the OS type (1, 2 or 7), whatever the viewer version.
        /// </summary>
        public bool VersionCheckForDualEngineSupport()
        {
            if (RPC_FT_V_OSTYPE == 1 || RPC_FT_V_OSTYPE == 2 || RPC_FT_V_OSTYPE == 7)
                return true;

            return false;
        }

        /// <summary>
        /// True only for OS type 1 at version 7 or later.
        /// </summary>
        private bool VersionCheckForOptimizedDeleteSupport()
        {
            if ((App.m_iFTViewerVersion >= 7) && RPC_FT_V_OSTYPE == 1)
                return true;

            return false;
        }

        /// <summary>
        /// Uses the same thresholds as the big-chunk check for OS types 1 to 4, and also accepts OS
        /// type 7 from version 8.
        /// </summary>
        private bool VersionCheckForSupportJsonEnum()
        {
            if (RPC_FT_V_OSTYPE == 1 && App.m_iFTViewerVersion >= 13)
                return true;
            if (RPC_FT_V_OSTYPE == 2 && App.m_iFTViewerVersion >= 14)
                return true;

            if (RPC_FT_V_OSTYPE == 3 && App.m_iFTViewerVersion >= 9)
                return true;

            if (RPC_FT_V_OSTYPE == 4 && App.m_iFTViewerVersion >= 7)
                return true;

            if (RPC_FT_V_OSTYPE == 7 && App.m_iFTViewerVersion >= 8)
                return true;

            return false;
        }

        /// <summary>
        /// OS type 2 passes at any version, while OS type 1 needs version 13.
        /// </summary>
        private bool VersionCheckForPortNumberMultipleLanConnection()
        {
            if (RPC_FT_V_OSTYPE == 1 && App.m_iFTViewerVersion >= 13)
                return true;

            if (RPC_FT_V_OSTYPE == 2)
                return true;

            return false;
        }

        private bool VersionCheckForDynamicClientServerSupport()
        {
            if (RPC_FT_V_OSTYPE == 1 && App.m_iFTViewerVersion >= 14)
                return true;

            return false;
        }

        /// <summary>
        /// The logic is inverted: only OS type 1 below version 14 returns false, so every other OS
        /// type, including unknown ones, returns true.
        /// </summary>
        public bool VersionCheckForMultipleFTConnectionIDChange()
        {
            if (RPC_FT_V_OSTYPE == 1 && App.m_iFTViewerVersion < 14)
                return false;

            return true;
        }

        private bool VersionCheckForDynamicBestProxySupport()
        {
            if (RPC_FT_V_OSTYPE == 1 && App.m_iFTViewerVersion >= 14)
                return true;

            return false;
        }

        /// <summary>
        /// UDP is offered only in a 64-bit process, and only when disable_ftp2p under "General
        /// Settings" in RPCSettings.ini is not "1". Any other value, including an empty read,
        /// leaves UDP enabled.
        /// </summary>
        private bool IsSupportUdp()
        {
            if (Environment.Is64BitProcess)
            {
                IniFile IniObj_setting = new IniFile("RPCSettings.ini");

                string DisableUDP = IniObj_setting.Read("disable_ftp2p", "General Settings");

                if (DisableUDP != "1")
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Handles the viewer's UDP pair info for connection con. It replaces any earlier socket
        /// for that slot and answers with the local pair info, so the peer-to-peer setup can go on.
        /// </summary>
        private void RecieveUDPRemotePairInfo(string remotepairinfo, int con = 0)
        {
            try
            {
                FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("remote pair info " + con +" : "+ remotepairinfo);

                // When UDP is not supported, nothing is built and no local pair info is sent back.
                if (IsSupportUdp())
                {
                    if (con == 0)
                    {                        
                        try
                        {
                            // A connect thread still polling the old socket is aborted first. The
                            // 100 ms sleep gives it time to unwind before that socket is disposed
                            // below.
                            if (ConnectUDPThread != null)
                            {
                                if (ConnectUDPThread.IsAlive)
                                {
                                    ConnectUDPThread.Abort();
                                    Thread.Sleep(100);
                                }
                            }


                        }
                        catch (Exception e)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("E @ RecieveUDPRemotePairInfo 1 : " + e.ToString());
                        }

                        try
                        {
                            if (udpsocket != null)
                            {
                                // Disposal errors are swallowed, so a broken old socket cannot
                                // stop a new one from being created.
                                udpsocket.Dispose();
                            }
                        }
                        catch (Exception e)
                        {
                        }

                        // The new socket must exist before SendUDPLocalPairInfo runs, because that
                        // method reads its pair info from udpsocket.
                        udpsocket = new RPCUDPSocket(con);
                        udpsocket.remotepairinfo = remotepairinfo;
                    }
                    else if (con == 1)
                    {
                        try
                        {
                            // Same teardown as connection 0, applied to the second connect thread
                            // and socket.
                            if (ConnectUDPThread2 != null)
                            {
                                if (ConnectUDPThread2.IsAlive)
                                {
                                    ConnectUDPThread2.Abort();
                                    Thread.Sleep(100);
                                }
                            }                          

                        }
                        catch (Exception e)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("E @ RecieveUDPRemotePairInfo 1 : " + e.ToString());
                        }

                        try
                        {
                            if (udpsocket2 != null)
                            { 
                                udpsocket2.Dispose();
                            }
                        }
                        catch (Exception e)
                        {
                        }

                        udpsocket2 = new RPCUDPSocket(con);
                        udpsocket2.remotepairinfo = remotepairinfo;
                    }

                    else
                    {
                        // Connections above 1 are handled by a HostMainClass per index, created
                        // here on first use, so later calls for the same con reuse it.
                        if (!HostMainClassDic.ContainsKey(con))
                            HostMainClassDic[con] = new HostMainClass(this, con);

                        HostMainClassDic[con].InitializeUDPSocket(remotepairinfo);                        
                    }

                    // The reply goes out only after the socket for this con has been rebuilt with
                    // the remote info.
                    SendUDPLocalPairInfo(con);
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ RecieveUDPRemotePairInfo : "+ ex.ToString());
            }
        }

        /// <summary>
        /// Sends this side's UDP pair info for con to the viewer as JSON over the first websocket
        /// client, whatever con is.
        /// </summary>
        private void SendUDPLocalPairInfo(int con = 0)
        {           
            try
            {
                // Acts only for connection types 2 and 4; for any other type this method does
                // nothing.
                if (App.connType == 2 || App.connType == 4)
                {                   
                    
                    string localinfo = string.Empty;

                    // Slot 0 reads udpsocket and slot 1 reads udpsocket2. Any other con reads from
                    // its HostMainClassDic entry, and a missing entry throws, which the outer
                    // catch logs.
                    if(con == 0)
                        localinfo = udpsocket.GetUDPPairInfo(true);
                    else if(con == 1)
                        localinfo = udpsocket2.GetUDPPairInfo(true);
                    else
                        localinfo = HostMainClassDic[con].GetLocalPairInfo(true);

                    FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("local pair info "+ con + " : " + localinfo);

                    if (webSockClient != null)
                    {
                        // The JSON carries the SEND_UDP_PAIRINFO protocol code, the connection
                        // index and the pair-info text, so the viewer can match it to the right
                        // slot.
                        WebSockDataString wsdatastrobj = new WebSockDataString
                        {
                            protocol = (int)FileTranser_MSGTYPE.SEND_UDP_PAIRINFO,
                            con = con,
                            information = localinfo
                        };

                        string json = JsonConvert.SerializeObject(wsdatastrobj);

                        webSockClient.SendData(json);
                        FileBrowser.cs.RPCFTLog.WriteLogFile("sent local pairinfo at SendUDPLocalPairInfo con : " + con);
                    }
                    else
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("websock is null at SendUDPLocalPairInfo");
                    }
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ SendUDPLocalPairInfo : "+ ex.ToString());
            }
            
        }

        /// <summary>
        /// Starts the UDP connect step for con. Slots 0 and 1 get a fresh STA thread running
        /// WaitForUdpConnection, and higher indexes delegate to their HostMainClass.
        /// </summary>
        private void StartUDPConnection(int con = 0)
        {
            try
            {
                if (con == 0)
                {
                    try
                    {
                        // A connect thread that is still running is aborted, so only one poller
                        // works on a socket at a time.
                        if (ConnectUDPThread != null && ConnectUDPThread.IsAlive)
                        {
                            ConnectUDPThread.Abort();
                        }

                        // The lambda captures con, so the thread always works on the slot it was
                        // started for.
                        ConnectUDPThread = new Thread(() =>
                        {
                            WaitForUdpConnection(con);
                        });

                        ConnectUDPThread.SetApartmentState(ApartmentState.STA);

                        ConnectUDPThread.Start();
                    }
                    catch (Exception e)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StartUDPConnection 1 : "+ e.ToString());
                    }
                }
                else if(con == 1)
                {
                    try
                    {
                        if (ConnectUDPThread2 != null && ConnectUDPThread2.IsAlive)
                        {
                            ConnectUDPThread2.Abort();
                        }

                        ConnectUDPThread2 = new Thread(() =>
                        {
                            WaitForUdpConnection(con);
                        });

                        ConnectUDPThread2.SetApartmentState(ApartmentState.STA);

                        ConnectUDPThread2.Start();
                    }
                    catch (Exception e)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StartUDPConnection 2 : "+ e.ToString());
                    }
                }
                else
                {
                    // An index with no HostMainClassDic entry throws KeyNotFoundException, which
                    // the outer catch logs.
                    HostMainClassDic[con].LaunchUDPConnection();                                       
                }
                
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StartUDPConnection : "+ ex.ToString());
            }
        }

        /// <summary>
        /// Runs on a connect thread. It waits for the UDP socket of slot 0 or 1 to connect, then
        /// registers it with SocketCommunication and starts its receive loop. Other indexes do
        /// nothing here.
        /// </summary>
        private void WaitForUdpConnection(int con=0)
        {
            try
            {
                // A one-second delay comes before the connect attempt.
                Thread.Sleep(1000);
                if (con == 0)
                {
                    udpsocket.ConnectToViewerUDP();
                    int timecount = 0;
                    // The poll loop ends on connect, on the socket's failure flag, or after 650
                    // polls of 100 ms. The last case is about 65 seconds, or 66 seconds counting
                    // the first delay.
                    while (!udpsocket.IsConnected)
                    {
                        if (udpsocket.IsConnectionFailed)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Udp Connect Failed, con : "+ con );
                            break;
                        }

                        Thread.Sleep(100);
                        timecount++;

                        if (timecount == 650)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Udp Connect TimeOut, con : "+ con );
                            break;
                        }
                    }

                    if (udpsocket.IsConnected)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("UDP Connection Success");
                        // Connection 0 is recorded at key 0, and the socket becomes
                        // SocketCommunication's main socket object for later sends and receives.
                        App.IsUdpConnectionDic[0] = true;
                        SocketCommunication.GetInstance.SetSocketObject(udpsocket);

                        // Any earlier receive loop is aborted before a new one starts, so one loop
                        // reads from this socket at a time.
                        if (ReceiveUdpThread != null && ReceiveUdpThread.IsAlive)
                            ReceiveUdpThread.Abort();

                        ReceiveUdpThread = new Thread(new ThreadStart(ReceiveDataFromUDPSocket_Host));
                        ReceiveUdpThread.SetApartmentState(ApartmentState.STA);

                        if (ReceiveUdpThread != null)
                            ReceiveUdpThread.Start();
                    }
                    else
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("UDP Connection Failed");
                    }
                }
                else if (con == 1)
                {
                    udpsocket2.ConnectToViewerUDP();
                    int timecount = 0;
                    while (!udpsocket2.IsConnected)
                    {
                        if (udpsocket2.IsConnectionFailed)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Udp Connect Failed, con : "+con);
                            break;
                        }

                        Thread.Sleep(100);
                        timecount++;

                        if (timecount == 650)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Udp Connect TimeOut, con : "+ con);
                            break;
                        }
                    }

                    if(udpsocket2.IsConnected)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("UDP Connection 2 Success");
                        // The second UDP socket is recorded at key 2 and registered through
                        // SetSocketSecondObject. It is then read on channel 2 by
                        // ReceiveDataFromUDPSocket2_Host.
                        App.IsUdpConnectionDic[2] = true;
                        SocketCommunication.GetInstance.SetSocketSecondObject(udpsocket2);

                        if (ReceiveUdpThread2 != null && ReceiveUdpThread2.IsAlive)
                            ReceiveUdpThread2.Abort();

                        ReceiveUdpThread2 = new Thread(new ThreadStart(ReceiveDataFromUDPSocket2_Host));
                        ReceiveUdpThread2.SetApartmentState(ApartmentState.STA);

                        if (ReceiveUdpThread2 != null)
                            ReceiveUdpThread2.Start();
                    }
                    else
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("UDP Connection 2 Failed");
                    }
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ WaitForUdpConnection : "+ ex.ToString());
            }
        }

        /// <summary>
        /// Closes the UDP connection for con. Slots 0 and 1 close their socket directly, and higher
        /// indexes close only when a HostMainClass exists for them.
        /// </summary>
        private void StopUdpConnection(int con)
        {
            try
            {
                if (con == 0)
                {
                    udpsocket.CloseConnection();
                }
                else if (con == 1)
                {
                    udpsocket2.CloseConnection();
                }
                else
                {
                    if (HostMainClassDic.ContainsKey(con))
                    {
                        HostMainClassDic[con].StopUdpConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StopUdpConnection : "+ ex.ToString());
            }
        }

        /// <summary>
        /// The receive loop for the first UDP socket. It reads one message-type byte at a time
        /// through SocketCommunication and handles each type with connection index 0 and the
        /// transfer flag set.
        /// </summary>
        private void ReceiveDataFromUDPSocket_Host()
        {
            FileBrowser.cs.RPCFTLog.WriteLogFile("UDPSOCK : Receive Data: Start");
            try
            {
                // The loop runs while udpsocket is non-null and connected. A disconnected socket
                // logs and breaks out, which ends the thread.
                while (udpsocket != null)
                {
                    if (udpsocket.IsConnected)
                    {
                        if (App.TestingLogEnable)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("UDPSOCK : Ready to Receive Data");
                        }

                        byte[] msg_in = new byte[1];

                        // This is a one-byte read of the message type, and any payload is read by
                        // the handler that is called next.
                        SocketCommunication.GetInstance.Receive(ref msg_in, 1, -1, 0, true);
                        if (App.TestingLogEnable)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("udp con 1 msg : " + msg_in[0]);
                        }

                        int protocol = msg_in[0];


                        switch (protocol)
                        {
                            // Chunk acks and test keep-alives need no reply, so they are consumed
                            // and the loop waits for the next byte.
                            case (int)FileTranser_MSGTYPE.V2H_CHUNK_ACK:
                            case (int)FileTranser_MSGTYPE.ALIVE_SOCK_ACKADDEDTEST:
                                {
                                    break;
                                }
                            // Each start message first turns the button into "stop file transfer".
                            // The first argument of RestoreItem is false for host-to-viewer and
                            // true for viewer-to-host.
                            case (int)FileTranser_MSGTYPE.START_H2V: //send to viewer
                                {
                                    UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                    RestoreItem(false, 0, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.START_V2H: //get from viewer
                                {
                                    UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                    RestoreItem(true, 0, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.START_BACKUP:
                                {
                                    UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                    StartH2VBackup(0, true);
                                    break;
                                }

                            case (int)FileTranser_MSGTYPE.START_RESUMED_BACKUP:
                                {
                                    UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                    InitiateResumeBackupH2V(0, true);
                                    break;
                                }


                            case (int)FileTranser_MSGTYPE.CREATE_NEW_FOLDER_ON_REMOTE:
                                {
                                    CreateNewRemoteFolder(0, true);
                                    break;
                                }

                            // A stop request from the viewer closes the transfer through
                            // CloseFT(false), and the loop keeps reading until the socket drops.
                            case (int)FileTranser_MSGTYPE.STOP_FILETRANSFER_FROM_CLIENT:
                                {
                                    CloseFT(false);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.V2H_ALL_FILE_BACKUP_COMPLETE_ACK:
                                {
                                    SendV2HCompleteACK(0, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.BACKUP_H2V_COMPLETION_ACK:
                                {
                                    SendH2VCompleteACK(0, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.ALIVE_SOCK_ACK:
                                {
                                    SendAliveACK(0, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.CHECK_INTERNET_SPEED:
                                {
                                    CalculateInternetSpeed(0, true);
                                    break;
                                }

                            // Unknown bytes are only logged and the loop keeps reading, so one
                            // stray byte does not end the session.
                            default:
                                {
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Unknown message type udp conn 1 " + msg_in[0]);
                                    break;
                                }
                        }

                    }
                    else
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("error udp con 1");
                        break;
                    }
                }
            }
            catch (SocketException e)
            {
                // Any exception, from the socket or elsewhere, ends the loop and sets the button
                // to Close.
                FileBrowser.cs.RPCFTLog.WriteLogFile("Socket E @ ReceiveDataFromUDPSocket_Host : "+ e.ToString());              
                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ ReceiveDataFromUDPSocket_Host : "+ ex.ToString());              
                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
            }
        }

        /// <summary>
        /// Mirrors the first UDP loop for the second socket. The receive and every handler use
        /// index 2, the key under which WaitForUdpConnection registered udpsocket2.
        /// </summary>
        private void ReceiveDataFromUDPSocket2_Host()
        {
            FileBrowser.cs.RPCFTLog.WriteLogFile("UDPSOCK 2: Receive Data: Start");
            try
            {
                // The loop stops when udpsocket2 is null or reports itself disconnected.
                while (udpsocket2 != null)
                {
                    if (udpsocket2.IsConnected)
                    {
                        if (App.TestingLogEnable)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("UDPSOCK 2: Ready to Receive Data");
                        }

                        byte[] msg_in = new byte[1];

                        // The fourth argument, 2, selects the second registered socket, matching
                        // SetSocketSecondObject.
                        SocketCommunication.GetInstance.Receive(ref msg_in, 1, -1, 2, true);
                        if (App.TestingLogEnable)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("udp con 2 msg : " + msg_in[0]);
                        }

                        int protocol = msg_in[0];


                        switch (protocol)
                        {
                            // These two types are consumed without a reply, as on the first
                            // channel.
                            case (int)FileTranser_MSGTYPE.V2H_CHUNK_ACK:
                            case (int)FileTranser_MSGTYPE.ALIVE_SOCK_ACKADDEDTEST:
                                {
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.START_H2V: //send to viewer
                                {
                                    UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                    RestoreItem(false, 2, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.START_V2H: //get from viewer
                                {
                                    UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                    RestoreItem(true, 2, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.START_BACKUP:
                                {
                                    UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                    StartH2VBackup(2, true);
                                    break;
                                }

                            case (int)FileTranser_MSGTYPE.START_RESUMED_BACKUP:
                                {
                                    UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                    InitiateResumeBackupH2V(2, true);
                                    break;
                                }


                            case (int)FileTranser_MSGTYPE.CREATE_NEW_FOLDER_ON_REMOTE:
                                {
                                    CreateNewRemoteFolder(2, true);
                                    break;
                                }

                            // A stop request on either channel runs CloseFT(false); it carries no
                            // connection index.
                            case (int)FileTranser_MSGTYPE.STOP_FILETRANSFER_FROM_CLIENT:
                                {
                                    CloseFT(false);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.V2H_ALL_FILE_BACKUP_COMPLETE_ACK:
                                {
                                    SendV2HCompleteACK(2, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.BACKUP_H2V_COMPLETION_ACK:
                                {
                                    SendH2VCompleteACK(2, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.ALIVE_SOCK_ACK:
                                {
                                    SendAliveACK(2, true);
                                    break;
                                }
                            case (int)FileTranser_MSGTYPE.CHECK_INTERNET_SPEED:
                                {
                                    CalculateInternetSpeed(2, true);
                                    break;
                                }

                            default:
                                {
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Unknown message type udp conn 2 " + msg_in[0]);
                                    break;
                                }
                        }

                    }
                    else
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("error rcv in udp con 2");
                        break;
                    }
                }
            }
            catch (SocketException e1)
            {
                // Both catch blocks set the button to Close, and after that the second channel's
                // loop stays stopped.
                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);              
                FileBrowser.cs.RPCFTLog.WriteLogFile("udp 2 sock exception: " + e1.ToString());
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("EXCEPTION : udp 2:" + ex.ToString());
                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);             
            }
        }

        /// <summary>
        /// Returns a nine-digit value from the shared rand9 generator. Next's upper bound is
        /// exclusive, so values run from 100000000 to 999999998. It returns 1 if an exception is
        /// caught.
        /// </summary>
        public static long GetCurrentHandle()
        {
            try
            {
                return rand9.Next(100000000, 999999999);
            }
            catch (Exception ex)
            {
                // Ignore if any exception.
            }
            return 1;
        }

        /// <summary>
        /// Opens the first proxy websocket. It builds both channel URLs, waits up to 20 seconds for
        /// a connection, and on success makes the client the main socket object. On timeout it ends
        /// the process.
        /// </summary>
        private void InitializeClientSocketForWebSocket(bool SuiteLaunch = false)
        {
            try
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Starting WebSocket Connection.");

                string proxyServer = string.Empty;

                // With no proxy topic, no URL can be built. WSFailed is set, and the method
                // returns without connecting or exiting.
                if (App.proxyTopic == string.Empty)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Empty ProxyTopic");
                    WSFailed = true;
                    return;
                }

                string tokenowner = string.Empty;
                bool isheldesk = false;

                // A product name of "Helpdesk" adds the helpdesk flag to both URLs.
                if (App.Productname == "Helpdesk")
                {
                    isheldesk = true;
                }

                // The token owner stays empty when the proxy topic is the host description, or
                // when OwnerTopicID is empty or equal to the topic. Only a different, non-empty
                // OwnerTopicID is sent.
                if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                {
                    tokenowner = string.Empty;
                }
                else
                {
                    if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        tokenowner = string.Empty;
                    }
                    else
                    {
                        tokenowner = OwnerTopicID;
                    }
                }

                // The first URL has no channel suffix. The second uses "2" and is kept in strUrl2,
                // which StartParallel_SecTCPConnection needs later, so this method must run first.
                proxyServer = GetHostWebsocketUrl(isheldesk, App.proxyTopic, tokenowner, "", false);
                strUrl2 = GetHostWebsocketUrl(isheldesk, App.proxyTopic, tokenowner, "2", false);

                // Records whether this launch came from the suite. A successful suite launch also
                // sets connType 4 below.
                App.m_iFTisSuiteLaunch = SuiteLaunch;

                FileBrowser.cs.RPCFTLog.WriteLogFile("wss url :[" + proxyServer + "]");
                FileBrowser.cs.RPCFTLog.WriteLogFile("wss url 2:[" + strUrl2 + "]");

                string username = string.Empty;
                string password = string.Empty;
                string urlProxy = string.Empty;

                // Empty proxy details mean the client connects without a proxy.
                GetProxyCredentials(out username, out password, out urlProxy);

                // A client that already exists and is connected is reused. A disconnected one is
                // replaced by a new client.
                if (webSockClient == null)
                {
                    webSockClient = new RPCNinjaWebSocketClient(proxyServer, urlProxy, username, password, 0);
                }
                else
                {
                    if (webSockClient.isConnected == false)
                    {
                        //close and new connection
                        webSockClient = new RPCNinjaWebSocketClient(proxyServer, urlProxy, username, password, 0);
                    }
                }

                FileBrowser.cs.RPCFTLog.WriteLogFile("Waiting for WebSocket Connection.");

                // Timers
                Timer WebSockTimeOutlTimer = new Timer(TimeOutForWS, null, 20 * 1000, -1);

                int wstimecount = 0;

                // Polls every 200 ms until connected, or until TimeOutForWS sets WSFailed after 20
                // seconds. The log line is written on polls 1, 11, 21 and so on, about every two
                // seconds.
                while (webSockClient.isConnected == false)
                {
                    wstimecount++;

                    if (wstimecount % 10 == 1)
                        FileBrowser.cs.RPCFTLog.WriteLogFile("WSFailed");
                    
                    if (WSFailed)
                    { break; }
                    Thread.Sleep(200);
                }

                // GC.KeepAlive keeps the one-shot timer reachable until the wait is over, so it
                // cannot be collected before its 20-second callback.
                GC.KeepAlive(WebSockTimeOutlTimer);
                WebSockTimeOutlTimer = new Timer(TimeOutForWS, null, 20 * 1000, -1);

                // WSFailed is false only when the loop ended because the client connected. That
                // lets the timer callback skip its work, since IsWSConnSuccess is now true.
                if (WSFailed == false)
                {
                    IsWSConnSuccess = true;
                    FileBrowser.cs.RPCFTLog.WriteLogFile("WebSocket Connection Success.");
                    SocketCommunication.GetInstance.SetSocketObject(webSockClient);
                    // The disconnect handler is attached only after a successful connect, so the
                    // handler never sees a client that never connected.
                    webSockClient.onDisconnected += webSockClient_onDisconnected;

                    if (SuiteLaunch)
                    {
                        App.connType = 4;
                    }
                }
                else
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("WebSocket Connection Failed After 20 secs Wait So Exit");
                    // A failed first websocket ends the whole process with exit code 0.
                    Environment.Exit(0);
                }
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitializeClientSocketForWebSocket : "+ e.ToString());
            }
        }

        /// <summary>
        /// Builds the proxy connect URL from the best proxy host. The query carries the user name,
        /// an optional token owner, action and machine id plus a connection-type suffix, and the
        /// ping, auth, optional helpdesk and token parameters.
        /// </summary>
        private string GetHostWebsocketUrl(bool isheldesk, string susername, string stokenowner, string ssecondcon, bool isprinter)
        {
            string url = string.Empty;
            string shelp = string.Empty;
            string stk = string.Empty;
            string sftorprint = string.Empty;
            string sping = string.Empty;

            if (isheldesk)
            {
                shelp = "&helpdesk=yes";
            }

            string username = "username=" + susername;

            if (!string.IsNullOrEmpty(stokenowner))
            {
                stk = "&token_owner=" + stokenowner;
            }

            // File-access mode wins over printer mode, and the plain transfer suffix carries
            // ssecondcon. For example, a second transfer channel gets "_ft2".
            if (App.bIsFileAccess)
            {
                sftorprint = "_ftfa1";
            }
            else if (isprinter)
            {
                sftorprint = "_print";
                sping = "&ping=yes";
            }
            else
            {
                sftorprint = "_ft" + ssecondcon;
            }

            // In command-line host mode, every earlier suffix choice is replaced, giving "_ftcl"
            // or "_ftcl2".
            if (App.HostModule == ModuleType.CommandLine)
            {
                sftorprint = "_ftcl" + ssecondcon;
            }

            // The ping flag is set after the branches, so every URL carries it, not only printer
            // URLs.
            sping = "&ping=yes";
            string action = "&action=start_host_machine";
            // Only the machine id is escaped. The suffix is appended straight after its value with
            // no separator.
            string machine_id = "&machine_id=" + Uri.EscapeDataString(App.connFromMacIdOrHostdesc);
            string auth = "&auth=true";
            string token = "&token=" + App.token;

            url = String.Format("wss://" + App.bestProxy + "/proxy/connect?" + username + stk + action + machine_id + sftorprint + sping + auth + shelp + token);
            return url;
        }

        /// <summary>
        /// Reads optional proxy settings from RPCSettings.ini. Every output starts empty and is
        /// filled only when proxytype is "1" or "2".
        /// </summary>
        public void GetProxyCredentials(out string username, out string password, out string urlProxy)
        {
            IniFile IniObj_setting = new IniFile("RPCSettings.ini");

            string proxyIp = string.Empty;
            string proxyPort = string.Empty;
            username = string.Empty;
            password = string.Empty;
            urlProxy = string.Empty;

            string ProxyType = IniObj_setting.Read("proxytype", "Proxy Settings");

            if (ProxyType == "1" || ProxyType == "2")
            {
                proxyIp = IniObj_setting.Read("proxyip", "Proxy Settings");
                proxyPort = IniObj_setting.Read("proxyport", "Proxy Settings");
                username = IniObj_setting.Read("username", "Proxy Settings");
                password = IniObj_setting.Read("password", "Proxy Settings");

                if (proxyIp != null && proxyIp != string.Empty)
                {
                    urlProxy = "http://" + proxyIp + ":" + proxyPort;
                }
            }
        }

        /// <summary>
        /// The timer callback for the first websocket. If no connection has succeeded by then, it
        /// sets WSFailed, which ends the wait loop, and closes the client. Close errors are
        /// ignored.
        /// </summary>
        private void TimeOutForWS(object state)
        {
            if (!IsWSConnSuccess)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("WebSock Timeout");
    
                WSFailed = true;

                try
                {
                    if (webSockClient != null)
                    {
                        webSockClient.CloseConnection();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Shares WSFailed with the first channel's timeout.
        /// </summary>
        private void TimeOutForWS_Con2(object state)
        {
            // This check looks at the second client itself, not IsWSConnSuccess, because the first
            // connection has already set that flag to true.
            if (webSockClient2 == null || webSockClient2.isConnected == false)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("WebSock 2 Timeout");
                WSFailed = true;

                try
                {
                    if (webSockClient2 != null)
                    {
                        webSockClient2.CloseConnection();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Runs when the first websocket drops. It detaches itself first so a repeated event cannot
        /// run the shutdown twice.
        /// </summary>
        private void webSockClient_onDisconnected(object sender, EventArgs e)
        {
            webSockClient.onDisconnected -= webSockClient_onDisconnected;


            // In the dynamic client or server LAN modes, the websocket is not the transfer path,
            // so losing it is only logged.
            if (lanConnectionType == LanConnectionType.dynamicclient || lanConnectionType == LanConnectionType.dynamicserver)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Ignore WebSock Disconnection on viewer end");
                return;
            }

            if (webSockClient != null)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("WebSock Disconnected on viewer end");

                try
                {
                    // Pinging the proxy only records in the log whether it can still be reached. A
                    // failed ping is swallowed and does not change the shutdown.
                    bool propingConn = PingHost(App.bestProxy);
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Ping to Proxy : " + App.bestProxy + " is " + propingConn);
                }
                catch(Exception ex1)
                {

                }

                try
                {
                    webSockClient.CloseConnection();

                    // Cleanup comes before exit: the zip for connection 0 is deleted and the
                    // end-time API is called, then the process exits with code 0.
                    App.DeleteZipFileIfExists(0);
                    App.CallEndTimeFileAccessAPI();
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Close FTHost at webSockClient_onDisconnected");
                    Environment.Exit(0);

                }
                catch (Exception ex)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("webSockClient_onDisconnected : Exception :"+ ex?.ToString());
                }
            }
        }

        /// <summary>
        /// Runs when the second websocket drops. It closes the client and ends the whole process,
        /// so losing either channel stops the host.
        /// </summary>
        private void webSockClient2_onDisconnected(object sender, EventArgs e)
        {
            webSockClient2.onDisconnected -= webSockClient2_onDisconnected;

            if (webSockClient2 != null)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("WebSock 2 Disconnected.");

                try
                {
                    webSockClient2.CloseConnection();                    
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Close FTHost at webSockClient2_onDisconnected");
                    Environment.Exit(0);

                }
                catch (Exception ex)
                {                   
                    FileBrowser.cs.RPCFTLog.WriteLogFile("webSockClient2_onDisconnected : Exception :"+ ex?.ToString());
                }
            }
        }

        /// <summary>
        /// Sends one ICMP echo with the default timeout. It returns true only for a Success reply;
        /// errors such as a host name that cannot be resolved are logged and give false.
        /// </summary>
        public bool PingHost(string nameOrAddress)        
        {
            bool pingable = false;

            try
            {                
                using (System.Net.NetworkInformation.Ping pinger = new System.Net.NetworkInformation.Ping())
                {                      

                    System.Net.NetworkInformation.PingReply reply = pinger.Send(nameOrAddress);

                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        pingable = true;
                    }
                }                
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ PingHost : "+e.ToString());
            }
            return pingable;            
        }


        /// <summary>
        /// Opens the second websocket to strUrl2 with the same proxy settings and 20-second wait as
        /// the first. On success it registers it as the second socket and starts its receive
        /// thread.
        /// </summary>
        public void StartParallel_SecTCPConnection()
        {
            try
            {
                string username = string.Empty;
                string password = string.Empty;
                string urlProxy = string.Empty;

                GetProxyCredentials(out username, out password, out urlProxy);

                // As with the first client, a connected client is kept and a disconnected or
                // missing one is replaced.
                if (webSockClient2 == null)
                {
                    webSockClient2 = new RPCNinjaWebSocketClient(strUrl2, urlProxy, username, password, 0);
                }
                else
                {
                    if (webSockClient2.isConnected == false)
                    {
                        webSockClient2 = new RPCNinjaWebSocketClient(strUrl2, urlProxy, username, password, 0);
                    }
                }

                
                FileBrowser.cs.RPCFTLog.WriteLogFile("Waiting for WebSocket Connection 2.");

                // Timers
                Timer WebSockTimeOutlTimer2 = new Timer(TimeOutForWS_Con2, null, 20 * 1000, -1);

                int wstimecount = 0;

                while (webSockClient2.isConnected == false)
                {
                    wstimecount++;

                    if (wstimecount % 10 == 1)
                        FileBrowser.cs.RPCFTLog.WriteLogFile("WSFailed 2");
                    // WSFailed is shared, so a flag still set from an earlier failure makes this
                    // loop exit at once.
                    if (WSFailed)
                    { break; }
                    Thread.Sleep(200);
                }

                GC.KeepAlive(WebSockTimeOutlTimer2);

                // Unlike the first channel, a failure here does not exit the process. The method
                // returns without registering the second socket.
                if (WSFailed == false)
                {
                    IsWSConnSuccess = true;
                    SocketCommunication.GetInstance.SetSecondSocketObject(webSockClient2);
                    FileBrowser.cs.RPCFTLog.WriteLogFile("WebSocket Connection 2 Success.");
                    webSockClient2.onDisconnected += webSockClient2_onDisconnected;

                    if (webSockClient2 != null)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile(" webSockClient2 not null");
                        if (webSockClient2.isConnected == true)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile(" webSockClient2 is connected true");
                            // Any earlier second-channel receive thread is aborted before a new
                            // STA thread starts reading this client.
                            if (ReceiveThread2 != null && ReceiveThread2.IsAlive)
                                ReceiveThread2.Abort();

                            ReceiveThread2 = new Thread(new ThreadStart(ReceiveDataFromWebSocket_2_Host));
                            ReceiveThread2.SetApartmentState(ApartmentState.STA);

                            if (ReceiveThread2 != null)
                                ReceiveThread2.Start();
                        }
                    }
                    else
                    {
                        if (webSockClient2 != null)
                        {
                            webSockClient2.CloseConnection();
                        }
                        FileBrowser.cs.RPCFTLog.WriteLogFile("WEBSOCK 2: Socket not connected...in Reconnection");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without the stack trace.
                FileBrowser.cs.RPCFTLog.WriteLogFile("Exception while starting the second connection : " + ex.Message);
            }
        }
    }
}
