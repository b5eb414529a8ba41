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
        public bool isConnected;
        private Queue<byte[]> _binaryMessageQueue;
        private ConcurrentQueue<string> _textMessageQueue;
        public bool isPingRevd = false;
        public int pingNotRevdCounter = 0;
        public event EventHandler onDisconnected;
        public RPCWebSocketClient(string url, string urlProxy, string username, string password)
        {
            SslProtocols sslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };

            ws = new WebSocket(url);

            if (ws != null)
            {
                _handle = new Object();
                ws.OnOpen += ws_OnOpen;
                ws.OnMessage += ws_OnMessage;
                ws.OnError += ws_OnError;
                ws.OnClose += ws_OnClose;
                ws.EmitOnPing = true;

                _binaryMessageQueue = new Queue<byte[]>();
                _textMessageQueue = new ConcurrentQueue<string>();

                ws.SslConfiguration.EnabledSslProtocols = sslProtocols;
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
            if (e.Type == Opcode.Binary)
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
            else if (e.Type == Opcode.Text)
            {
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
                        if (!e.Data.Contains("host_details"))
                        {
                            _textMessageQueue.Enqueue(e.Data);
                        }
                    }
                }
            }
            else if (e.Type == Opcode.Ping)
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
                while (_binaryMessageQueue.Count <= 0)
                    Thread.Sleep(100);
            }

            return _binaryMessageQueue.Dequeue();
        }

        public string RecieveDataAsString()
        {
            String strRevd = String.Empty;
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
                    pingNotRevdCounter++;
                    if (pingNotRevdCounter > 1200)
                        return "Ping Failed...";
                }
                Thread.Sleep(100);
            }

            _textMessageQueue.TryDequeue(out strRevd);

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
