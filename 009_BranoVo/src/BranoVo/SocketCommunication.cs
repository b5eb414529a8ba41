using System;
using System.Collections.Generic;
using System.Net.Sockets;
using RPCViewerDnDUtility.CommonClasses;

namespace BranoVo
{
    /// <summary>
    /// Sends and receives the host's byte stream on a channel: con 0 is the main engine, con 2
    /// the dual engine (the "second" objects), other numbers the extra transfer channels. Each
    /// channel has a stream link (the LAN socket or the relay web socket) and may have a UDP
    /// link; transfer selects the UDP link while it is connected.
    /// </summary>
    public class SocketCommunication
    {
        private class Link
        {
            public Socket socket;
            public RPCNinjaWebSocketClient webSocket;
            public RPCUDPSocket udpSocket;
            public long sentBytes;
        }

        private const int SECOND_CHANNEL = 2;
        private static readonly SocketCommunication instance = new SocketCommunication();
        private readonly Dictionary<int, Link> links = new Dictionary<int, Link>();

        public static SocketCommunication GetInstance
        {
            get { return instance; }
        }

        public void SetSocketObject(Socket socket, int con = 0)
        {
            Link link = GetOrAdd(con);
            link.socket = socket;
            link.webSocket = null;
        }

        public void SetSocketObject(RPCNinjaWebSocketClient webSocket, int con = 0)
        {
            Link link = GetOrAdd(con);
            link.webSocket = webSocket;
            link.socket = null;
        }

        public void SetSocketObject(RPCUDPSocket udpSocket, int con = 0)
        {
            GetOrAdd(con).udpSocket = udpSocket;
        }

        public void SetSocketSecondObject(Socket socket)
        {
            SetSocketObject(socket, SECOND_CHANNEL);
        }

        public void SetSocketSecondObject(RPCUDPSocket udpSocket)
        {
            SetSocketObject(udpSocket, SECOND_CHANNEL);
        }

        public void SetSecondSocketObject(RPCNinjaWebSocketClient webSocket)
        {
            SetSocketObject(webSocket, SECOND_CHANNEL);
        }

        /// <summary>
        /// Bytes sent so far on the channel's stream and UDP links together.
        /// </summary>
        public long GetSentBytes(int con)
        {
            lock (links)
                return links.TryGetValue(con, out Link link) ? link.sentBytes : 0;
        }

        private Link GetOrAdd(int con)
        {
            lock (links)
            {
                if (!links.TryGetValue(con, out Link link))
                {
                    link = new Link();
                    links[con] = link;
                }
                return link;
            }
        }

        private Link Get(int con)
        {
            lock (links)
            {
                if (links.TryGetValue(con, out Link link))
                    return link;
            }
            throw new InvalidOperationException("No connection for channel " + con);
        }

        private static bool UseUdp(Link link, bool transfer)
        {
            return transfer && link.udpSocket != null && link.udpSocket.IsConnected;
        }

        public void Send(byte[] data, int len, int con = 0, bool transfer = false)
        {
            Link link = Get(con);
            if (UseUdp(link, transfer))
                link.udpSocket.Send(data, len);
            else if (link.socket != null)
            {
                int sent = 0;
                while (sent < len)
                    sent += link.socket.Send(data, sent, len - sent, SocketFlags.None);
            }
            else if (link.webSocket != null)
                link.webSocket.SendData(data, len);
            else
                throw new InvalidOperationException("No connection for channel " + con);
            lock (links)
                link.sentBytes += len;
        }

        /// <summary>
        /// Fills data with exactly len bytes. timeout: 0 keeps the link's own timeout, -1 waits
        /// without limit, more is milliseconds. A LAN socket closed by the peer throws
        /// SocketException.
        /// </summary>
        public void Receive(ref byte[] data, int len, int timeout, int con = 0, bool transfer = false)
        {
            Link link = Get(con);
            if (UseUdp(link, transfer))
                link.udpSocket.Receive(ref data, len, timeout);
            else if (link.socket != null)
            {
                int oldTimeout = link.socket.ReceiveTimeout;
                if (timeout != 0)
                    link.socket.ReceiveTimeout = timeout < 0 ? 0 : timeout;
                try
                {
                    int received = 0;
                    while (received < len)
                    {
                        int count = link.socket.Receive(data, received, len - received, SocketFlags.None);
                        if (count == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);
                        received += count;
                    }
                }
                finally
                {
                    if (timeout != 0)
                        link.socket.ReceiveTimeout = oldTimeout;
                }
            }
            else if (link.webSocket != null)
                link.webSocket.ReceiveData(ref data, len, timeout);
            else
                throw new InvalidOperationException("No connection for channel " + con);
        }

        /// <summary>
        /// The viewer listens on the channel's port only after it has sent opcode 75 and the port,
        /// so the first tries may find nothing there yet.
        /// </summary>
        public const int CONNECT_ATTEMPTS = 20;
        public const int CONNECT_RETRY_MS = 500;

        public static Socket ConnectWithRetry(System.Net.IPEndPoint viewer, int attempts, int retryMs)
        {
            for (int attempt = 1; ; attempt++)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Connect(viewer);
                    return socket;
                }
                catch (SocketException)
                {
                    socket.Close();
                    if (attempt >= attempts)
                        throw;
                    System.Threading.Thread.Sleep(retryMs);
                }
            }
        }
    }
}
