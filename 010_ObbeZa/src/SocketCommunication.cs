using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace ObbeZa
{
    /// <summary>
    /// The viewer's byte stream to the host (009 BranoVo), per connection index con: the LAN
    /// socket or the relay web socket of that connection, or its UDP P2P channel. con 0 is the
    /// main engine and con 1 its second (dual-engine) link; each transfer channel n of
    /// ViewerMainClass registers con n and n + 1. transfer asks for the connection's UDP channel
    /// when one is set (SocketCommunication.Udp.cs). Callers frame the stream themselves: a 1-byte
    /// opcode, 4-byte little-endian lengths, UTF-8 strings and chunks.
    /// </summary>
    public partial class SocketCommunication
    {
        private class Link
        {
            public Socket socket;
            public RPCNinjaWebSocketClient webSocket;
        }

        private static readonly SocketCommunication instance = new SocketCommunication();
        private readonly Dictionary<int, Link> links = new Dictionary<int, Link>();

        public static SocketCommunication GetInstance
        {
            get { return instance; }
        }

        public void SetSocketObject(Socket socket, int con = 0) { Set(con, new Link { socket = socket }); }
        public void SetSocketObject(RPCNinjaWebSocketClient webSocket, int con = 0) { Set(con, new Link { webSocket = webSocket }); }
        public void SetSocketSecondObject(Socket socket) { Set(1, new Link { socket = socket }); }
        public void SetSecondSocketObject(RPCNinjaWebSocketClient webSocket) { Set(1, new Link { webSocket = webSocket }); }

        private void Set(int con, Link link)
        {
            lock (links)
                links[con] = link;
        }

        private Link GetLink(int con)
        {
            lock (links)
                return links.TryGetValue(con, out Link link) ? link : null;
        }

        partial void SendUdp(int con, byte[] data, int len, bool transfer, bool streamSet, ref bool handled);
        partial void ReceiveUdp(int con, ref byte[] data, int len, int timeout, bool transfer, bool streamSet, ref bool handled);
        partial void HasUdp(int con, ref bool hasUdp);

        public void Send(byte[] data, int len, int con = 0, bool transfer = false)
        {
            Link link = GetLink(con);
            bool handled = false;
            SendUdp(con, data, len, transfer, link != null, ref handled);
            if (handled)
                return;
            if (link == null)
                throw new InvalidOperationException("No connection for channel " + con);
            lock (link)
            {
                if (link.socket != null)
                {
                    int sent = 0;
                    while (sent < len)
                        sent += link.socket.Send(data, sent, len - sent, SocketFlags.None);
                }
                else
                    link.webSocket.SendData(data, len);
            }
        }

        /// <summary>
        /// Fills data with exactly len bytes. timeout: 0 keeps the link's own timeout, -1 waits
        /// without limit, more is milliseconds. A LAN socket closed by the host throws
        /// SocketException.
        /// </summary>
        public void Receive(ref byte[] data, int len, int timeout = 0, int con = 0, bool transfer = false)
        {
            Link link = GetLink(con);
            if (data == null || data.Length < len)
                data = new byte[len];
            bool handled = false;
            ReceiveUdp(con, ref data, len, timeout, transfer, link != null, ref handled);
            if (handled)
                return;
            if (link == null)
                throw new InvalidOperationException("No connection for channel " + con);
            if (link.socket != null)
            {
                Socket socket = link.socket;
                int oldTimeout = socket.ReceiveTimeout;
                if (timeout != 0)
                    socket.ReceiveTimeout = timeout < 0 ? 0 : timeout;
                try
                {
                    int received = 0;
                    while (received < len)
                    {
                        int count = socket.Receive(data, received, len - received, SocketFlags.None);
                        if (count == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);
                        received += count;
                    }
                }
                finally
                {
                    if (timeout != 0)
                        socket.ReceiveTimeout = oldTimeout;
                }
            }
            else
                link.webSocket.ReceiveData(ref data, len, timeout < 0 ? 0 : timeout);
        }

        private bool IsConnected(int con)
        {
            Link link = GetLink(con);
            if (link != null)
                return link.socket != null ? link.socket.Connected : link.webSocket.isConnected;
            bool hasUdp = false;
            HasUdp(con, ref hasUdp);
            return hasUdp;
        }

        public bool CheckIfConnected() => IsConnected(0);
        public bool CheckIfSock1Connected() => IsConnected(0);
        public bool checkIfConnectedForCon2() => IsConnected(1);
        public bool CheckIfLanSock1Connected() => GetLink(0)?.socket?.Connected == true;
        public bool CheckIfWebSock1Connected() => GetLink(0)?.webSocket?.isConnected == true;
        public bool CheckIfWebSock2Connected() => GetLink(1)?.webSocket?.isConnected == true;
    }
}
