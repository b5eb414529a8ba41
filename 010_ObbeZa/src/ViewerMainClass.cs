/*
 * Builds one extra transfer channel's links and registers each with SocketCommunication under the
 * channel number. StartConnection picks LAN or relay from App.connType and reports failure as
 * false. The relay path also starts a reader thread that waits for the host's UDP pair info.
 * StartSendUDPLocalPairInfoThread must create the UDP socket first, because StartUDPConnection
 * ignores pair info until it exists. A UDP link that connects is registered under the same
 * channel, so transfer traffic for it then goes over UDP. CloseAllSockets and Dispose tear down
 * all three links.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;

namespace ObbeZa
{
    /// <summary>
    /// The sockets of one extra transfer channel (3, 5 or 7) when several transfers run at once:
    /// a LAN link (the viewer listens on the port it told the host with opcode 75, or connects
    /// to the host's port in the dynamic-client role) or a relay web socket "_ft&lt;channel&gt;",
    /// and the channel's UDP P2P link, whose pair info goes over that web socket. Each link is
    /// registered with SocketCommunication under the channel number.
    /// </summary>
    public class ViewerMainClass : IDisposable
    {
        /// <summary>
        /// Shared cap for the LAN connect, the LAN accept and the web socket wait.
        /// </summary>
        private const int CONNECT_TIMEOUT_MS = 20000;

        private readonly FileTransferMainUI owner;
        private readonly int channel;
        /// <summary>
        /// Created by StartSendUDPLocalPairInfoThread and reused by StartUDPConnection.
        /// </summary>
        private RPCUDPSocket udpSocket;
        private Thread stringThread;

        public Socket LanSocket;
        public RPCNinjaWebSocketClient webSockClient;
        /// <summary>
        /// Set by the UDP connect thread once its wait ends; cleared by StopUdpConnection.
        /// </summary>
        public bool IsUDPConnSuccess;
        public bool bIsReconnection;

        public ViewerMainClass(FileTransferMainUI owner, int channel)
        {
            this.owner = owner;
            this.channel = channel;
        }

        /// <summary>Opens this channel's link to the host; false when none came up in 20 seconds.</summary>
        public bool StartConnection(int port, string vproxy)
        {
            try
            {
                // connType 1 or 3 means LAN and any other value means relay; any exception in
                // either path comes back as false.
                if (App.connType == 1 || App.connType == 3)
                    return StartLanConnection(port);
                return StartWebSocketConnection(vproxy);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(channel + " -> E @ ViewerMainClass.StartConnection : " + ex.ToString());
                return false;
            }
        }

        private bool StartLanConnection(int port)
        {
            // Port 0 means no port was agreed, so no socket is opened.
            if (port == 0)
                return false;
            // In the dynamic-client role the viewer dials App.IP itself; otherwise it listens on
            // every interface and waits for the host.
            if (owner.lanConnectionType == LanConnectionType.dynamicclient)
            {
                LanSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IAsyncResult connect = LanSocket.BeginConnect(IPAddress.Parse(App.IP), port, null, null);
                // The handle wait bounds the connect at 20 seconds; on timeout the socket is
                // closed.
                if (!connect.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
                {
                    CloseLan();
                    return false;
                }
                // EndConnect throws when the connect failed, and StartConnection turns that into
                // false.
                LanSocket.EndConnect(connect);
            }
            else
            {
                // The listener lives for exactly one accept with a backlog of one; the accepted
                // socket outlives it.
                using (Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    listener.Bind(new IPEndPoint(IPAddress.Any, port));
                    listener.Listen(1);
                    IAsyncResult accept = listener.BeginAccept(null, null);
                    if (!accept.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
                    {
                        RPCFTLog.WriteLogFile(channel + " -> LAN accept timeout on port " + port);
                        return false;
                    }
                    LanSocket = listener.EndAccept(accept);
                }
            }
            RPCFTLog.WriteLogFile(channel + " -> LAN channel connected");
            // Replaces any earlier link registered for this channel.
            SocketCommunication.GetInstance.SetSocketObject(LanSocket, channel);
            return true;
        }

        private bool StartWebSocketConnection(string vproxy)
        {
            // ownerid stays empty when the proxy topic is the host's own description or the
            // owner's topic; otherwise the owner topic goes in the URL.
            string ownerid = (string.Compare(App.proxyTopic, App.hostdesc) == 0 || string.Compare(owner.OwnerTopicID, App.proxyTopic) == 0) ? string.Empty : owner.OwnerTopicID;
            string url = owner.GetViewerWebsocketUrl(App.strProductname == "Helpdesk", App.proxyTopic, ownerid, channel.ToString());
            if (!string.IsNullOrEmpty(vproxy) && vproxy != App.proxy)
                url = url.Replace("wss://" + App.proxy + "/", "wss://" + vproxy + "/");

            IniFile ini = new IniFile("RPCSettings.ini");
            string proxyStr = string.Empty;
            string proxyType = ini.Read("proxytype", "Proxy Settings");
            string proxyip = ini.Read("proxyip", "Proxy Settings");
            if ((proxyType == "1" || proxyType == "2") && !string.IsNullOrEmpty(proxyip))
                proxyStr = "http://" + proxyip + ":" + ini.Read("proxyport", "Proxy Settings");

            webSockClient = new RPCNinjaWebSocketClient(url, proxyStr, ini.Read("username", "Proxy Settings"), ini.Read("password", "Proxy Settings"), channel);
            // The connection is polled every 200 ms, so 100 polls cover the 20 seconds.
            for (int waited = 0; !webSockClient.isConnected && waited < CONNECT_TIMEOUT_MS; waited += 200)
                Thread.Sleep(200);
            if (!webSockClient.isConnected)
            {
                RPCFTLog.WriteLogFile(channel + " -> channel web socket timeout");
                // The client is closed and cleared so that CloseAllSockets and the UDP code see no
                // channel socket.
                webSockClient.CloseConnection();
                webSockClient = null;
                return false;
            }
            RPCFTLog.WriteLogFile(channel + " -> channel web socket connected");
            SocketCommunication.GetInstance.SetSocketObject(webSockClient, channel);
            // Only the relay path gets a string reader, started after the socket is registered.
            stringThread = new Thread(ReceiveStrings) { IsBackground = true };
            stringThread.Start();
            return true;
        }

        /// <summary>The channel's string messages: the host's UDP pair info (137) starts the P2P link.</summary>
        private void ReceiveStrings()
        {
            // The local copy keeps the loop on this client even after webSockClient is cleared;
            // the loop ends when the client disconnects.
            RPCNinjaWebSocketClient client = webSockClient;
            while (client != null && client.isConnected)
            {
                string message = client.RecieveDataAsString(0);
                // Null or empty results are skipped and reading goes on.
                if (string.IsNullOrEmpty(message))
                    continue;
                try
                {
                    // Malformed JSON is logged and the loop keeps reading.
                    WebSockDataString data = JsonConvert.DeserializeObject<WebSockDataString>(message);
                    RPCFTLog.WriteLogFileWSstring(channel + " -> string channel protocol " + data.protocol);
                    if (data.protocol == 137)
                        StartUDPConnection(data.information);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(channel + " -> E @ ViewerMainClass.ReceiveStrings : " + ex.Message);
                }
            }
        }

        /// <summary>Sends this channel's local UDP pair info (137) to the host over its web socket.</summary>
        public void StartSendUDPLocalPairInfoThread()
        {
            new Thread(() =>
            {
                try
                {
                    // Any earlier UDP socket is disposed, so each call begins a fresh pairing.
                    udpSocket?.Dispose();
                    udpSocket = new RPCUDPSocket(channel);
                    string localpairinfo = udpSocket.GetUDPPairInfo(false);
                    // A LAN channel has no web socket of its own, so the owner's main web socket
                    // carries the pair info.
                    RPCNinjaWebSocketClient client = webSockClient ?? owner.webSock;
                    client?.SendData(JsonConvert.SerializeObject(new WebSockDataString { protocol = 137, con = channel, information = localpairinfo }));
                    RPCFTLog.WriteLogFileWSstring(channel + " -> sent local pair info, reconnection : " + bIsReconnection);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(channel + " -> E @ StartSendUDPLocalPairInfoThread : " + ex.Message);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Connects the UDP link to the host's pair info and asks the host to connect too (139).</summary>
        public void StartUDPConnection(string remotepairinfo)
        {
            // Pair info that arrives before the local UDP socket exists, or that is empty, is
            // dropped.
            if (udpSocket == null || string.IsNullOrEmpty(remotepairinfo))
                return;
            new Thread(() =>
            {
                try
                {
                    udpSocket.remotepairinfo = remotepairinfo;
                    udpSocket.ConnectToHostUDP();
                    RPCNinjaWebSocketClient client = webSockClient ?? owner.webSock;
                    client?.SendData(JsonConvert.SerializeObject(new WebSockDataString { protocol = 139, con = channel }));
                    // Polls every 100 ms for up to 65 seconds and stops early on success or on
                    // failure.
                    for (int waited = 0; !udpSocket.IsConnected && !udpSocket.IsConnectionFailed && waited < 65000; waited += 100)
                        Thread.Sleep(100);
                    IsUDPConnSuccess = udpSocket.IsConnected;
                    RPCFTLog.WriteLogFile(channel + " -> UDP connection : " + IsUDPConnSuccess);
                    if (IsUDPConnSuccess)
                    {
                        // Registering makes SocketCommunication send transfer calls for this
                        // channel over UDP.
                        SocketCommunication.GetInstance.SetSocketObject(udpSocket, channel);
                        App.IsEnableUdpConnectionDic[channel] = true;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(channel + " -> E @ ViewerMainClass.StartUDPConnection : " + ex.Message);
                }
            }) { IsBackground = true }.Start();
        }

        public void StopUdpConnection()
        {
            try
            {
                // Closes the link but keeps the object; Dispose releases it.
                udpSocket?.CloseConnection();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(channel + " -> E @ StopUdpConnection : " + ex.Message);
            }
            IsUDPConnSuccess = false;
        }

        private void CloseLan()
        {
            try
            {
                // Shutdown can throw on a socket that is not connected; the error is ignored so
                // that Close still runs.
                LanSocket?.Shutdown(SocketShutdown.Both);
            }
            catch (Exception) { }
            LanSocket?.Close();
            LanSocket = null;
        }

        public void CloseAllSockets()
        {
            CloseLan();
            // Closing ends the ReceiveStrings loop once the client reports that it is no longer
            // connected.
            webSockClient?.CloseConnection();
            webSockClient = null;
            StopUdpConnection();
        }

        public void Dispose()
        {
            CloseAllSockets();
            // Runs after the close in CloseAllSockets, so the UDP socket is released only once its
            // link is stopped.
            udpSocket?.Dispose();
            udpSocket = null;
        }
    }
}
