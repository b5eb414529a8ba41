using System;
using System.Collections.Concurrent;
using System.Threading;
using WebSocketSharp;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// The relay link of a file transfer: a web socket that connects in the background (callers
    /// poll isConnected), carries the byte stream as binary messages and the string channel as
    /// text messages.
    /// </summary>
    public class RPCNinjaWebSocketClient
    {
        private readonly WebSocket webSocket;
        private readonly BlockingCollection<byte[]> binaryQueue = new BlockingCollection<byte[]>();
        private readonly BlockingCollection<string> stringQueue = new BlockingCollection<string>();
        private byte[] pending;
        private int pendingOffset;
        private readonly object receiveLock = new object();
        private readonly object sendLock = new object();

        public bool isConnected { get; private set; }
        public int Index { get; private set; }
        public event EventHandler onDisconnected;

        public RPCNinjaWebSocketClient(string url, string proxyDomain, string proxyAccountName, string proxyAccountPassword) : this(url, proxyDomain, proxyAccountName, proxyAccountPassword, 0)
        {
        }

        public RPCNinjaWebSocketClient(string url, string proxyUrl, string proxyUserName, string proxyPassword, int index)
        {
            Index = index;
            webSocket = new WebSocket(url);
            if (!string.IsNullOrEmpty(proxyUrl) && proxyUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                webSocket.SetProxy(proxyUrl, proxyUserName, proxyPassword);
            webSocket.OnOpen += (sender, e) => isConnected = true;
            webSocket.OnMessage += (sender, e) =>
            {
                if (e.IsBinary)
                    binaryQueue.Add(e.RawData);
                else
                    stringQueue.Add(e.Data);
            };
            webSocket.OnClose += (sender, e) => Disconnected();
            webSocket.OnError += (sender, e) =>
            {
                if (webSocket.ReadyState != WebSocketState.Open)
                    Disconnected();
            };
            webSocket.ConnectAsync();
        }

        private void Disconnected()
        {
            bool wasConnected = isConnected;
            isConnected = false;
            if (wasConnected)
                onDisconnected?.Invoke(this, EventArgs.Empty);
        }

        public void SendData(string data)
        {
            lock (sendLock)
                webSocket.Send(data);
        }

        public void SendData(byte[] data, int len)
        {
            byte[] message = new byte[len];
            Buffer.BlockCopy(data, 0, message, 0, len);
            lock (sendLock)
                webSocket.Send(message);
        }

        /// <summary>
        /// Fills data with exactly len bytes of the binary stream. timeout is in milliseconds;
        /// 0 or less waits without limit. Throws SocketException on a timeout or once closed, as a
        /// LAN socket does, so that the callers' reconnection handlers run on the relay too.
        /// </summary>
        public void ReceiveData(ref byte[] data, int len, int timeout = 0)
        {
            lock (receiveLock)
            {
                int filled = 0;
                while (filled < len)
                {
                    if (pending == null || pendingOffset >= pending.Length)
                    {
                        if (!isConnected && binaryQueue.Count == 0)
                            throw new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.ConnectionReset);
                        if (!binaryQueue.TryTake(out pending, timeout > 0 ? timeout : 1000))
                        {
                            if (timeout > 0)
                                throw new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.TimedOut);
                            continue;
                        }
                        pendingOffset = 0;
                    }
                    int count = Math.Min(len - filled, pending.Length - pendingOffset);
                    Buffer.BlockCopy(pending, pendingOffset, data, filled, count);
                    pendingOffset += count;
                    filled += count;
                }
            }
        }

        /// <summary>
        /// The next text message; timeout in milliseconds, 0 or less waits while connected.
        /// Returns an empty string on timeout or close.
        /// </summary>
        public string RecieveDataAsString(int timeout)
        {
            string data;
            if (timeout > 0)
                return stringQueue.TryTake(out data, timeout) ? data : string.Empty;
            while (isConnected || stringQueue.Count > 0)
            {
                if (stringQueue.TryTake(out data, 1000))
                    return data;
            }
            return string.Empty;
        }

        public void CloseConnection()
        {
            try
            {
                webSocket.Close();
            }
            catch (Exception)
            {
            }
            Disconnected();
        }
    }
}
