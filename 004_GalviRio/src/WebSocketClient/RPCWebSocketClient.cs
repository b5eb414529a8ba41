/*
 * Wraps a websocket-sharp connection and turns its events into polled queues. The event handlers
 * set isConnected and the ping flag, and fill a binary queue and a text queue. The receive methods
 * poll those queues every 100 ms on the caller's thread. A text reply containing the 202 success
 * code marks the session connected. A reply with the 404 error code marks it disconnected and
 * raises onDisconnected. In broker mode every text frame is queued for ReceiveDataForBroker;
 * otherwise status replies and host_details messages are kept out of RecieveDataAsString's queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using WebSocketSharp;

namespace WebSocketClient
{
    public class RPCWebSocketClient
    {
        WebSocket ws;
        private Object _handle = null;
        /// <summary>
        /// Set by OnOpen and by 202 replies. Cleared by close, error, 404 replies and
        /// CloseConnection. The text receive loops stop waiting once it is false.
        /// </summary>
        public bool isConnected;
        private Queue<byte[]> _binaryMessageQueue;
        /// <summary>
        /// Concurrent because the message handler enqueues while a receive method dequeues; the
        /// binary queue relies on the _handle lock instead.
        /// </summary>
        private ConcurrentQueue<string> _textMessageQueue;
        public bool isPingRevd = false;
        public int pingNotRevdCounter = 0;
        public event EventHandler onDisconnected;
        private bool _isBroker;
        private int _brokerTimeout;

        /// <summary>
        /// A broker client (isBroker) queues every text message, host details included, for
        /// ReceiveDataForBroker, which waits at most brokerTimeout ms (0: until the connection closes).
        /// </summary>
        public RPCWebSocketClient(string url, string urlProxy = null, string username = null, string password = null, bool isBroker = false, int brokerTimeout = 0)
        {
            _isBroker = isBroker;
            _brokerTimeout = brokerTimeout;
            SslProtocols sslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            // This replaces the process-wide ServicePointManager callback, so other .NET
            // connections in the process are affected. It accepts a certificate only when no
            // policy errors were reported.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };

            ws = new WebSocket(url);

            if (ws != null)
            {
                _handle = new Object();
                ws.OnOpen += ws_OnOpen;
                ws.OnMessage += ws_OnMessage;
                ws.OnError += ws_OnError;
                ws.OnClose += ws_OnClose;
                // With EmitOnPing set, incoming pings reach ws_OnMessage, which records them in
                // isPingRevd for the liveness check in RecieveDataAsString.
                ws.EmitOnPing = true;

                _binaryMessageQueue = new Queue<byte[]>();
                _textMessageQueue = new ConcurrentQueue<string>();

                // this websocket-sharp has an SSL configuration only for a wss:// address
                if (ws.IsSecure)
                {
                    ws.SslConfiguration.EnabledSslProtocols = sslProtocols;
                    ws.SslConfiguration.ServerCertificateValidationCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;
                }
                if (urlProxy != null)
                {
                    ws.SetProxy(urlProxy, username, password);
                }

                ws.Connect();

                System.Threading.Thread.Sleep(50);
            }
            else
            {
                isConnected = false;
            }
        }
        void ws_OnClose(object sender, CloseEventArgs e)
        {
            isConnected = false;
        }

        void ws_OnError(object sender, ErrorEventArgs e)
        {
            isConnected = false;

        }

        void ws_OnMessage(object sender, MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                lock (_handle)
                {
                    try
                    {
                        if (e.RawData != null)
                        {
                            _binaryMessageQueue.Enqueue(e.RawData);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (e.IsText)
            {
                if (_isBroker)
                {
                    // A broker queues every text frame, including the 202 and 404 status replies
                    // checked below.
                    _textMessageQueue.Enqueue(e.Data);
                }
                // Matches the exact text "success_code":"202" with no space after the colon; other
                // JSON spacing would not match.
                if (e.Data.Contains("\"success_code\":"+ "\"202\""))
                {
                    isConnected = true;
                }
                else if (e.Data.Contains("\"error_code\":"+"\"404\""))
                {
                    isConnected = false;
                    try
                    {
                        if (onDisconnected != null)
                        {
                            // Raised with a null sender and null args; exceptions from subscribers
                            // are swallowed.
                            onDisconnected.Invoke(null, null);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    lock (_handle)
                    {
                        // Non-broker clients drop host_details messages; broker clients already
                        // queued this frame above.
                        if (!_isBroker && !e.Data.Contains("host_details"))
                        {
                            _textMessageQueue.Enqueue(e.Data);
                        }
                    }
                }
            }
            else if (e.IsPing)
            {
                isPingRevd = true;
            }
        }

        void ws_OnOpen(object sender, EventArgs e)
        {
            isConnected = true;
        }

        public byte[] RecieveDataAsBinary(int nTimeout = 0)
        {
            if (nTimeout > -1)
            {
                int cnt = 0;
                // Each poll sleeps 100 ms. A timeout of 5000 becomes a limit of 100 polls and
                // throws after about 10.1 s. Any value up to 1000 becomes 200 polls, about 20 s.
                nTimeout = nTimeout > 1000 ? nTimeout / 50 : 200;
                while (_binaryMessageQueue.Count <= 0)
                {
                    cnt = cnt + 1;
                    Thread.Sleep(100);
                    if (cnt > nTimeout)
                    {
                        throw new SocketException();
                    }
                };
            }
            else
            {
                // A negative timeout waits indefinitely, even after the connection closes.
                while (_binaryMessageQueue.Count <= 0)
                    Thread.Sleep(100);
            }

            lock (_handle)
            {
                return _binaryMessageQueue.Dequeue();
            }
        }

        public string RecieveDataAsString()
        {
            String strRevd = String.Empty;
            // Returns the text "ConnectionClosed" when the link drops while waiting.
            while (_textMessageQueue.Count <= 0)
            {
                if (!isConnected)
                    return "ConnectionClosed";

                if (isPingRevd)
                {
                    isPingRevd = false;
                    pingNotRevdCounter = 0;
                }
                else
                {
                    // The counter persists across calls and resets only once a ping has arrived.
                    // 1200 polls of 100 ms is about two minutes without a ping.
                    pingNotRevdCounter++;
                    if (pingNotRevdCounter > 1200)
                        return "Ping Failed...";
                }
                Thread.Sleep(100);
            }

            _textMessageQueue.TryDequeue(out strRevd);

            return strRevd;
        }

        public string ReceiveDataForBroker()
        {
            string strRevd;
            int waited = 0;
            // waited counts only the sleeps, so a brokerTimeout of 1000 returns empty after ten
            // polls. A timeout of 0 or less waits until disconnect.
            while (!_textMessageQueue.TryDequeue(out strRevd))
            {
                if (!isConnected || (_brokerTimeout > 0 && waited >= _brokerTimeout))
                    return string.Empty;
                Thread.Sleep(100);
                waited += 100;
            }
            return strRevd;
        }

        public bool SendData(string strData)
        {
            if (strData == null)
                return false;

            try
            {
                ws.Send(strData);
            }
            catch (Exception)
            {
                // Any send failure surfaces as a parameterless SocketException, so callers see a
                // socket error rather than the library's exception.
                throw new SocketException();
            }

            return true;
        }

        public bool SendData(byte[] byteData)
        {
            if (byteData == null)
                return false;

            try
            {
                ws.Send(byteData);
            }
            catch (Exception)
            {
                throw new SocketException();
            }

            return true;
        }

        public void CloseConnection()
        {
            ws.Close();
            isConnected = false;
        }

    }
}
