/*
 * Sets up one extra transfer channel, numbered con, and serves the viewer's requests on it.
 * StartConnection opens a LAN TCP socket or a relay web socket, registers it in
 * SocketCommunication under con, and starts ReceiveData(false) on its own thread. A UDP link can
 * be added by calling InitializeUDPSocket, then GetLocalPairInfo(true), then LaunchUDPConnection;
 * once connected, it is registered under the same con and read by a second loop,
 * ReceiveData(true). Each loop reads one opcode byte at a time, drops opcodes the host key check
 * refuses, and hands the rest to the window's handlers. Opcode 47 or any failed read closes every
 * link of the channel.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BranoVo.Properties;
using FileBrowser.cs;
using RPCViewerDnDUtility.CommonClasses;

namespace BranoVo
{
    /// <summary>
    /// One extra transfer channel (opcode 75 gives its number): its own LAN socket or relay web
    /// socket, and optionally a UDP link, registered in SocketCommunication under that number,
    /// with a receive loop that runs the window's transfer handlers for it.
    /// </summary>
    public class HostMainClass
    {
        /// <summary>
        /// The window whose handlers the receive loops call, and whose LAN mode, viewer address and
        /// proxy settings StartConnection reads.
        /// </summary>
        private readonly FileTransferHostUI hostUI;
        /// <summary>
        /// Channel number. It is the key for this channel's socket in SocketCommunication and for
        /// its flags in the App dictionaries.
        /// </summary>
        private readonly int con;
        /// <summary>
        /// Only one of lanSocket and webSocket is set, depending on connType; CloseChannel closes
        /// whichever one is not null.
        /// </summary>
        private Socket lanSocket;
        private RPCNinjaWebSocketClient webSocket;
        private RPCUDPSocket udpSocket;
        /// <summary>
        /// receiveThread runs the loop on the LAN or web socket; udpThread first waits for the UDP
        /// link and then runs the UDP loop.
        /// </summary>
        private Thread receiveThread;
        private Thread udpThread;

        public HostMainClass(FileTransferHostUI hostUI, int con)
        {
            this.hostUI = hostUI;
            this.con = con;
        }

        /// <summary>
        /// LAN: connects to the viewer on FreePort, or listens there when this host is the
        /// dynamic LAN server. Relay: opens the channel's web socket on vproxy and waits up to
        /// 20 s for it.
        /// </summary>
        public void StartConnection(int FreePort, string vproxy)
        {
            try
            {
                // connType 1 or 3 takes the LAN path; any other value takes the relay web socket
                // path.
                if (App.connType == 1 || App.connType == 3)
                {
                    if (hostUI.lanConnectionType == LanConnectionType.dynamicserver)
                    {
                        // As the dynamic server, the host waits for one viewer on FreePort. Accept
                        // blocks this thread with no timeout. The listener is closed after the
                        // first connection, so no second viewer can connect on that port.
                        Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        listener.Bind(new IPEndPoint(IPAddress.Any, FreePort));
                        listener.Listen(1);
                        lanSocket = listener.Accept();
                        listener.Close();
                    }
                    else
                    {
                        // A dynamic client connects to the viewer address learned for the dynamic
                        // server; otherwise it connects to App.IP.
                        string viewerIP = hostUI.lanConnectionType == LanConnectionType.dynamicclient ? hostUI.DynamicServerViewerIPAdd : App.IP;
                        // A parse or connect failure throws. The catch below logs it, and no
                        // receive loop is started.
                        lanSocket = SocketCommunication.ConnectWithRetry(new IPEndPoint(IPAddress.Parse(viewerIP), FreePort), SocketCommunication.CONNECT_ATTEMPTS, SocketCommunication.CONNECT_RETRY_MS);
                    }
                    // From here on, SocketCommunication Send and Receive calls that pass this con
                    // use this socket.
                    SocketCommunication.GetInstance.SetSocketObject(lanSocket, con);
                    RPCFTLog.WriteLogFile(con.ToString() + " -> LAN channel connected on port " + FreePort.ToString());
                }
                else
                {
                    string username, password, urlProxy;
                    hostUI.GetProxyCredentials(out username, out password, out urlProxy);
                    webSocket = new RPCNinjaWebSocketClient(hostUI.GetChannelWebsocketUrl(con, vproxy), urlProxy, username, password, con);
                    // Polls 100 times at 200 ms, which makes up to 20 s for the web socket to
                    // report connected.
                    for (int wait = 0; !webSocket.isConnected && wait < 100; wait++)
                        Thread.Sleep(200);
                    // On timeout the socket is closed and the method returns before the receive
                    // thread starts, so nothing reads this channel.
                    if (!webSocket.isConnected)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> WebSocket channel not connected after 20 secs");
                        webSocket.CloseConnection();
                        return;
                    }
                    SocketCommunication.GetInstance.SetSocketObject(webSocket, con);
                    RPCFTLog.WriteLogFile(con.ToString() + " -> WebSocket channel connected");
                }
                // Receive blocks, so the loop runs on its own thread, set to STA apartment state
                // before Start.
                receiveThread = new Thread(() => ReceiveData(false));
                receiveThread.SetApartmentState(ApartmentState.STA);
                receiveThread.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ HostMainClass.StartConnection : " + ex.ToString());
            }
        }

        public void InitializeUDPSocket(string remotepairinfo)
        {
            // Any earlier UDP link of this channel is closed, and its flag cleared, before the new
            // socket is made.
            StopUdpConnection();
            udpSocket = new RPCUDPSocket(con);
            // The viewer's pair info, which ConnectToViewerUDP later passes to the native connect
            // call.
            udpSocket.remotepairinfo = remotepairinfo;
        }

        public string GetLocalPairInfo(bool local)
        {
            // Returns an empty string before InitializeUDPSocket. With local true, GetUDPPairInfo
            // also creates the native handle, so this call must come before LaunchUDPConnection.
            return udpSocket == null ? string.Empty : udpSocket.GetUDPPairInfo(local);
        }

        /// <summary>
        /// Connects the UDP link, waiting up to 65 s; once connected, transfers of this channel
        /// go over it and a receive loop reads it.
        /// </summary>
        public void LaunchUDPConnection()
        {
            // Without an earlier InitializeUDPSocket there is nothing to connect.
            if (udpSocket == null)
                return;
            udpThread = new Thread(() =>
            {
                try
                {
                    udpSocket.ConnectToViewerUDP();
                    // Polls 650 times at 100 ms, which makes up to 65 s. The wait ends early once
                    // the native connect reports failure.
                    for (int wait = 0; !udpSocket.IsConnected && !udpSocket.IsConnectionFailed && wait < 650; wait++)
                        Thread.Sleep(100);
                    // Covers both the timeout and a reported failure; the thread then ends without
                    // registering anything.
                    if (!udpSocket.IsConnected)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> UDP Connection Failed");
                        return;
                    }
                    // Marks the channel as using UDP before the UDP socket is registered under
                    // con.
                    App.IsUdpConnectionDic[con] = true;
                    SocketCommunication.GetInstance.SetSocketObject(udpSocket, con);
                    // This thread becomes the UDP receive loop and stays in it until the link
                    // fails or opcode 47 arrives.
                    ReceiveData(true);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> E @ LaunchUDPConnection : " + ex.ToString());
                }
            });
            udpThread.SetApartmentState(ApartmentState.STA);
            udpThread.Start();
        }

        public void StopUdpConnection()
        {
            if (udpSocket != null)
            {
                // Closes the native session, then disposes the socket. The udpSocket field keeps
                // its reference afterwards.
                udpSocket.CloseConnection();
                udpSocket.Dispose();
            }
            // Cleared even when there was no UDP socket, so the dictionary always has an entry for
            // con after this call.
            App.IsUdpConnectionDic[con] = false;
        }

        /// <summary>
        /// transfer is passed to every Receive call and handler, so work started from this loop
        /// uses the UDP link when transfer is true.
        /// </summary>
        private void ReceiveData(bool transfer)
        {
            RPCFTLog.WriteLogFile(con.ToString() + " -> Channel Receive Data: Start, udp : " + transfer.ToString());
            try
            {
                while (true)
                {
                    byte[] packet = new byte[1];
                    SocketCommunication.GetInstance.Receive(ref packet, 1, -1, con, transfer);
                    // A refused opcode gets no reply; the loop goes on to read the next byte.
                    if (!hostUI.HostKeyAllows(packet[0])) continue;
                    switch (packet[0])
                    {
                        // These opcodes are accepted and ignored.
                        case 68:
                        case 171:
                        case 53:
                            break;
                        case 1:
                            hostUI.CreateNewRemoteFolder(con, transfer);
                            break;
                        case 16:
                            // Clears this channel's stop, abort and viewer-to-host partial-failure
                            // flags before receiving paths, so flags left by an earlier transfer
                            // do not affect the new one.
                            App.stopFTDic[con] = false;
                            App.abortFTDic[con] = false;
                            App.V2HStopFTDic[con] = false;
                            App.V2HPartialTransferFailureDic[con] = false;
                            hostUI.UpdateStopOrClose(strings.String_StopFileTransfer);
                            hostUI.ReceiveFilePathFromViewer(con, transfer);
                            break;
                        case 17:
                            hostUI.UpdateStopOrClose(strings.String_StopFileTransfer);
                            hostUI.RestoreItem(false, con, transfer);
                            break;
                        case 35:
                            hostUI.UpdateStopOrClose(strings.String_StopFileTransfer);
                            hostUI.RestoreItem(true, con, transfer);
                            break;
                        case 21:
                            // Same reset as opcode 16, except that the host-to-viewer
                            // partial-failure flag is cleared instead of the viewer-to-host one.
                            App.stopFTDic[con] = false;
                            App.abortFTDic[con] = false;
                            App.V2HStopFTDic[con] = false;
                            App.H2VPartialTransferFailureDic[con] = false;
                            hostUI.UpdateStopOrClose(strings.String_StopFileTransfer);
                            hostUI.InitiateBackupFromHost(con, transfer);
                            break;
                        case 42:
                            hostUI.UpdateStopOrClose(strings.String_StopFileTransfer);
                            // The viewer asks for one enumerated item here, after the enumeration
                            // that H2VEnum sends.
                            hostUI.StartH2VBackup(con, transfer);
                            break;
                        case 43:
                            hostUI.UpdateStopOrClose(strings.String_StopFileTransfer);
                            hostUI.InitiateResumeBackupH2V(con, transfer);
                            break;
                        case 41:
                            hostUI.SendV2HCompleteACK(con, transfer);
                            break;
                        case 52:
                            hostUI.SendH2VCompleteACK(con, transfer);
                            break;
                        case 172:
                            hostUI.SendAliveACK(con, transfer);
                            break;
                        case 73:
                            hostUI.CalculateInternetSpeed(con, transfer);
                            break;
                        case 37:
                            hostUI.CloseFT(false);
                            break;
                        case 47:
                            // The viewer closes the channel. All links are closed and the return
                            // ends this loop's thread.
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Channel closed by viewer");
                            CloseChannel();
                            return;
                        default:
                            // Unknown opcodes are only logged; the loop keeps reading.
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Unknown message type on channel : " + packet[0].ToString());
                            break;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // An aborted thread only logs; it does not close the channel.
                RPCFTLog.WriteLogFile(con.ToString() + " -> Channel receive thread aborted");
            }
            catch (Exception ex)
            {
                // Any other exception, such as a broken socket, closes every link of the channel.
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ HostMainClass.ReceiveData : " + ex.ToString());
                CloseChannel();
            }
        }

        private void CloseChannel()
        {
            try
            {
                // Closes the LAN socket, then the web socket, then the UDP link. An exception is
                // logged and not rethrown.
                lanSocket?.Close();
                webSocket?.CloseConnection();
                StopUdpConnection();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ CloseChannel : " + ex.Message);
            }
        }
    }
}
