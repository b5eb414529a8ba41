/*
 * Wraps a WebSocketSharp connection so that callers can use it in a blocking, polling style. The
 * constructor sets up TLS and an optional proxy, starts an asynchronous connect, and waits up to
 * 15 seconds for the open, error or close path to release it. The library's event handlers run on
 * their own threads and write to shared state. Incoming text goes into a locked queue, binary
 * frames are gzip-decoded to text and go into the same queue, and public flags record connection,
 * timeout, token and ping status. Callers drain that queue with RecieveDataAsString, push data
 * with SendData, and end the socket with CloseConnection, which also releases any waiter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using WebSocketSharp;

namespace GalviRio
{
    public class WebSocketClient
    {
        private WebSocket ws;
        /// <summary>
        /// Lock object for the queues; ws_OnMessage and RecieveDataAsString both lock on it when
        /// they enqueue and dequeue, and it is created only when the socket object is created.
        /// </summary>
        private object _handle;
        /// <summary>
        /// RecieveDataAsBinary polls this queue, while ws_OnMessage routes decompressed binary
        /// frames into the text queue.
        /// </summary>
        private Queue<Byte[]> _binaryMessageQueue;
        private Queue<string> _textMessageQueue;
        /// <summary>
        /// Starts unset; ws_OnOpen, ws_OnError and CloseConnection set it so that the constructor's
        /// 15-second wait ends early.
        /// </summary>
        private ManualResetEventSlim _connectEvent;
        public bool isConnected;
        /// <summary>
        /// Set when the constructor's wait times out; after that, a late ws_OnOpen or ws_OnMessage
        /// closes this socket instead of using it.
        /// </summary>
        public bool isTimeOutClose; 
        public bool isTokenInvalid;
        /// <summary>
        /// Ping frames set this and RecieveDataAsString clears it; pingNotRevdCounter counts the
        /// empty polls that pass without a ping.
        /// </summary>
        public bool isPingRevd;
        public int pingNotRevdCounter;
        /// <summary>
        /// A fresh GUID for each instance, used in log lines and, for unattended connections,
        /// compared with the global ID to detect a socket that has been replaced.
        /// </summary>
        private string trackingID = string.Empty;
        private bool isUnattendedTrackingID = false;

        // This class will send the disconnect notification from notification message
        public event EventHandler onDisconnected;
         
        /// <summary>
        /// Used only when the "cv" setting is present and is not "1". It accepts a certificate with
        /// no policy errors. When chain errors are present, it walks each chain status and returns
        /// false on the first status other than NoError, unless that status is UntrustedRoot on a
        /// certificate whose subject equals its issuer. Policy errors that include no chain error,
        /// such as a name mismatch alone, are rejected.
        /// </summary>
        static bool CertificateValidationCallBack(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        // Example: a self-signed certificate whose only status is UntrustedRoot is
                        // accepted, while the same status on a certificate issued by another party
                        // returns false at the next check.
                        if ((certificate.Subject == certificate.Issuer) && (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are valid. 
                            Log.WriteLogFile("RPC : Certificate Validation : WS: Self-signed certificates with an untrusted root are valid. ");
                            continue;
                        }
                        else
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                Log.WriteLogFile("RPC : Certificate Validation : WS:  the certificate is invalid ");
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, the only errors in the certificate chain are 
                // untrusted root errors for self-signed certificates, so return true.
                return true;
            }
            else
            {
                // In all other cases, return false.
                Log.WriteLogFile("RPC : Certificate Validation : WS : If there are errors in the certificate chain, look at each error to determine the cause. ");
                return false;
            }
        }

        /// <summary>
        /// Blocks the calling thread for up to 15 seconds. On return, isConnected is true after a
        /// successful open and false after an error or a timeout; isTimeOutClose tells the timeout
        /// case apart.
        /// </summary>
        public WebSocketClient(string url, string urlProxy, string sLocalProxyUsername, string sLocalProxyPassword, bool isUnattended = false)
        {
            SslProtocols sslProtocol = System.Security.Authentication.SslProtocols.Tls12;
            // A missing, empty or "1" value for "cv" selects the CommonMethods validator; any
            // other value selects the local callback above.
            string sServerCertVerification = ConfigurationIniFile.GetInstance.Read("cv", "General Settings");

            // TLS identification.
            if (string.IsNullOrEmpty(sServerCertVerification) || sServerCertVerification == "1")
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(GalviRio.CommonMethods.ValidateServerCertificate);
            }
            else
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    new RemoteCertificateValidationCallback(CertificateValidationCallBack);
            }

            trackingID = Guid.NewGuid().ToString();
            if (isUnattended)
            {
                // Publishing the new ID globally makes any older unattended client close itself on
                // its next message, because its stored ID no longer matches.
                RemotePCMainUI.GetInstance.globalWebsockettrackingID = trackingID;
                isUnattendedTrackingID = true;
                Log.WriteIncLogFile("WebSocketClient: Initializing Unattended WebSocket connection with ID: " + trackingID);
            }
            else
            {
                 Log.WriteIncLogFile("WebSocketClient: Initializing WebSocket connection with ID: " + trackingID);
            }

            ws = new WebSocketSharp.WebSocket(url);
            if (ws != null)
            {
                _handle = new Object();
                ws.OnOpen += ws_OnOpen;
                ws.OnMessage += ws_OnMessage;
                ws.OnError += ws_OnError;
                ws.OnClose += ws_OnClose;
                // With EmitOnPing set, ping frames reach ws_OnMessage as IsPing messages, which is
                // the only place isPingRevd gets set.
                ws.EmitOnPing = true;

                _binaryMessageQueue = new Queue<byte[]>();
                _textMessageQueue = new Queue<string>();
                _connectEvent = new ManualResetEventSlim(false);

                ws.SslConfiguration.EnabledSslProtocols = sslProtocol;
                // Copies the process-wide callback chosen above onto this socket's own SSL
                // configuration, which WebSocketSharp uses for its own handshake.
                ws.SslConfiguration.ServerCertificateValidationCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;

                if (!string.IsNullOrEmpty(urlProxy))
                {
                    ws.SetProxy(urlProxy, sLocalProxyUsername, sLocalProxyPassword);
                }

                ws.ConnectAsync();
                
                // The wait ends as soon as any handler sets the event, so a quick error also ends
                // it early but leaves isConnected false and isTimeOutClose unset.
                if (!_connectEvent.Wait(TimeSpan.FromSeconds(15)))
                {
                    Log.WriteLogFile("WebSocketClient: Connection timed out. Closing WebSocket with ID: " + trackingID);
                    isConnected = false;
                    // Set before Close, so that a late open or message for this socket closes it
                    // rather than marking it connected.
                    isTimeOutClose = true;
                    
                    try
                    {
                        ws.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteIncLogFile("WebSocketClient: Exception while closing timed-out WebSocket " + trackingID + ": " + ex.ToString());
                    }
                }
            }
            else
            {
                isConnected = false;
            } 
        }

        private void ws_OnClose(object sender, CloseEventArgs e)
        {
            Log.WriteIncLogFile("WebSocketClient: WebSocket closed with ID: " + trackingID);
            // Only clears the flag; the polling loops notice it on their next check.
            isConnected = false;
        }

        private void ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            Log.WriteIncLogFile("WebSocketClient: WebSocket error with ID: " + trackingID);
            isConnected = false;
            _connectEvent?.Set(); // Ensure we unblock the waiting thread
        }
        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0, which marks the end of the stream.
        /// </summary>
        public  static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Decompresses a gzip payload and decodes the result as UTF-8; input that is not gzip
        /// makes GZipStream throw, and ws_OnMessage catches and logs that.
        /// </summary>
        public static string Unzip(byte[] bytes)
        {
            using (MemoryStream msi = new MemoryStream(bytes))
            using (MemoryStream mso = new MemoryStream())
            {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    CopyTo(gs, mso);
                }

                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }

        private void ws_OnMessage(object sender, MessageEventArgs e)
        {
            // Order matters here: the timeout check and the replaced-ID check come first, so a
            // socket that should be gone is closed before any data is queued.
            if (isTimeOutClose)
            {
                Log.WriteIncLogFile("WebSocketClient: Received message after connection timed out. Closing WebSocket with ID: " + trackingID);
                CloseConnection();
                return;
            }

            // Only unattended clients compare IDs; attended ones skip this check.
            if (isUnattendedTrackingID && trackingID != RemotePCMainUI.GetInstance.globalWebsockettrackingID)
            {
                Log.WriteIncLogFile("WebSocketClient: Received message for WebSocket with ID: " + trackingID + ", but current global WebSocket ID is " + RemotePCMainUI.GetInstance.globalWebsockettrackingID + ". Closing this WebSocket.");
                CloseConnection();
                return;
            }
 
            // Binary frames are treated as gzip-compressed text: each is unzipped and queued as a
            // string, and empty results are dropped.
            if (e.IsBinary)
            {
                lock (_handle)
                {
                    try
                    {
                        if (e.RawData != null)
                        { 
                            string data = string.Empty;
                            data = Unzip(e.RawData);
                            if (!string.IsNullOrEmpty(data))
                            {
                                _textMessageQueue.Enqueue(data);
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("e.Rawdata is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("exception: " + ex.ToString());
                    }
                }
                return;
            }

            if (e.IsText)
            {
                // The 202 reply is a control message; it marks the connection live and is not
                // queued for the reader.
                if (e.Data.Contains("\"success_code\":\"202\""))
                {
                    isConnected = true;
                    return;
                }
                if (e.Data.Contains("\"error_code\":\"404\""))
                {
                    isConnected = false;
                    try
                    {
                        // Invokes the handlers with a null sender and null args; any exception,
                        // including the one from invoking an event with no subscribers, is logged
                        // rather than passed back into WebSocketSharp.
                        this.onDisconnected(null, null);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Exception in ws_OnMessage.... " + ex.ToString());
                    }
                }
                else if (e.Data.Contains("invalid token"))
                {
                    // Setting isTokenInvalid lets the caller tell a token rejection apart from an
                    // ordinary disconnect; the message itself is not queued.
                    Log.WriteLogFile("Websocket client connection failed: " + e.Data.ToString());
                    isTokenInvalid = true;
                    isConnected = false;
                    return;
                }
                else
                {
                    lock (_handle)
                    {
                        // Any other text is queued unchanged for RecieveDataAsString.
                        _textMessageQueue.Enqueue(e.Data);
                    }
                    return;
                }
            }

            if (e.IsPing)
            {
                // Ping frames only raise the flag; RecieveDataAsString uses it to reset its
                // silence counter.
                isPingRevd = true;
            }
        }
        private void ws_OnOpen(object sender, EventArgs e)
        {
            Log.WriteIncLogFile("WebSocketClient: WebSocket connection opened with ID: " + trackingID);
            // A socket that opens after the constructor gave up is closed here and never marked
            // connected.
            if (isTimeOutClose)
            {
                Log.WriteIncLogFile("WebSocketClient: Connection opened after connection timed out. Closing WebSocket with ID: " + trackingID);
                CloseConnection();
                return;
            }
            isConnected = true;
            _connectEvent?.Set(); // Signal that connection (and OnOpen) is complete
        }
        /// <summary>
        /// Polls every 200 ms and returns null once isConnected is false while the queue is still
        /// empty.
        /// </summary>
        public byte[] RecieveDataAsBinary()
        {
            while (_binaryMessageQueue.Count <= 0)
            {
                if (!isConnected)
                {
                    return null;
                }
                Thread.Sleep(200);
            }
            return _binaryMessageQueue.Dequeue();
        }

        /// <summary>
        /// Polls every 100 ms. Each empty poll without a fresh ping adds one to pingNotRevdCounter,
        /// and a ping resets it to 0, so 1201 polls in a row without a ping (about 120 seconds)
        /// return "Ping Failed...". A disconnect with an empty queue returns "ConnectionClosed",
        /// and callers must compare against these strings to tell them from data.
        /// </summary>
        public string RecieveDataAsString()
        { 
            while (_textMessageQueue.Count <= 0)
            {
                if (!isConnected)
                {
                    return "ConnectionClosed";
                }
                if (isPingRevd)
                {
                    isPingRevd = false;
                    pingNotRevdCounter = 0;
                }
                else
                {
                    pingNotRevdCounter++;
                    if (pingNotRevdCounter > 1200)
                    {
                        return "Ping Failed...";
                    }
                }
                Thread.Sleep(100);
            }

            if (_textMessageQueue != null)
            {
                lock (_handle)
                {
                    return _textMessageQueue.Dequeue();
                }
            }
            else
            {
                return "Reconnect....";
            }
        }

        /// <summary>
        /// A null string returns false without sending. A send failure is logged with the socket's
        /// ReadyState and rethrown as a SocketException, so callers must handle both outcomes.
        /// </summary>
        public bool SendData(string strData)
        {
            if (strData == null)
            {
                Log.WriteLogFile("Send: strData is null");
                return false;
            }
            try
            {
                ws.Send(strData);
            }
            catch (Exception)
            {
                Log.WriteLogFile("Send Failed... readyState of socket is " + ws.ReadyState);
                throw new SocketException();
            }
            return true;
        }

        /// <summary>
        /// Same contract as the string overload, for byte arrays.
        /// </summary>
        public bool SendData(byte[] byteData)
        {
            if (byteData == null)
            {
                Log.WriteLogFile("Send: byteData is null");
                return false;
            }
            try
            {
                ws.Send(byteData);
            }
            catch (Exception)
            {
                Log.WriteLogFile("Send Failed... readyState of socket is " + ws.ReadyState);
                throw new SocketException();
            }
            return true;
        }

        /// <summary>
        /// Also sets _connectEvent, so a constructor still waiting on the connect is released;
        /// ws_OnOpen and ws_OnMessage call this for timed-out or replaced sockets.
        /// </summary>
        public void CloseConnection()
        {
            ws.Close();
            Log.WriteIncLogFile("WebSocketClient: CloseConnection called. WebSocket with ID " + trackingID + " is closing.");
            isConnected = false;
            _connectEvent?.Set(); // Ensure blocking thread is released if close is called prematurely
        }
    }

    public class UPDATEACCOUNTSTATUSINFO
    {
        public string op { get; set; }
        public string account_type { get; set; }
        public string type { get; set; }
    }
}
