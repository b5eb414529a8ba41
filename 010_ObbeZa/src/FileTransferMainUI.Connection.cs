/*
 * Opens the session's links and serves them afterwards. InitializeSocket sends suite launches
 * through InitializeGeneralFlow, which tries the suite LAN link and otherwise messages the host
 * and falls back to the relay. Every other launch goes straight to StartConnection, and both paths
 * end in ProtocolExchange. StartRemotePrint downloads a print document on its own thread.
 * ReceiveForStringChannel loops on the side channel and turns host commands into per-transfer stop
 * flags and log lines. The remaining helpers read RPCSettings.ini or DNS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using ObbeZa.Properties;

namespace ObbeZa
{
    /// <summary>The connection indexes that SocketCommunication serves (see SocketCommunication).</summary>
    public enum Sock
    {
        MAIN = 0
    }

    /// <summary>
    /// The start of a session: the worker thread's InitializeSocket chooses the flow by
    /// App.connType. A viewer launch (1 LAN, 2 relay) connects at once; a suite launch (3 LAN,
    /// 4 relay) first has the host agent started (InitializeGeneralFlow). StartConnection opens
    /// the transport and runs the protocol exchange, which authenticates and loads the listing.
    /// </summary>
    public partial class FileTransferMainUI
    {
        /// <summary>
        /// In milliseconds: StartConnection polls every 100 ms, so it waits through at most 200
        /// sleeps.
        /// </summary>
        private const int WAIT_20_SECONDS = 20 * 1000;
        private const int COUNT_ZERO = 0;
        private const uint SHGFI_DISPLAYNAME = 0x200;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

        private RPCSmallMessageBox permessionErrorMessageBox;
        private string listingSearchText = string.Empty;
        private DateTime listingSearchTime = DateTime.MinValue;

        private void InitializeSocket()
        {
            RPCFTLog.WriteLogFile("InitializeSocket ConnType : " + App.connType);
            // The printer module opens no connection here.
            if (App.ViewerModule == ModuleType.Printer)
                return;
            // Every connType other than 3 and 4, including values not named in the summary, goes
            // to StartConnection.
            if (App.connType == 3 || App.connType == 4)
                InitializeGeneralFlow(false);
            else
                StartConnection(false);
        }

        /// <summary>
        /// Suite launch: a LAN attempt through the host service for connType 3, else (or when it
        /// fails) the message-to that makes the host start its agent, then the relay connection.
        /// </summary>
        private void InitializeGeneralFlow(bool reconnection)
        {
            try
            {
                // Set first, so the later StartConnection passes true to
                // InitializeClientSocketForWebSocket and false as the first argument of
                // ProtocolExchange.
                App.suiteLaunch = true;
                if (App.connType == 3)
                {
                    InitializeSuiteFTLanConnection(App.IP);
                    if (IsLanConnSuccess)
                    {
                        // On LAN success no relay is tried.
                        ProtocolExchange(false, reconnection);
                        return;
                    }
                    RPCFTLog.WriteLogFile("Suite LAN failed, switching to relay");
                    // From here on StartConnection takes the relay branch. LanCipher treats 4 as a
                    // relay link, so chunks are no longer AES-encrypted.
                    App.connType = 4;
                }
                // An empty best proxy falls back to App.proxy.
                string vproxy = string.IsNullOrEmpty(App.BestViewerAndHostProxy) ? App.proxy : App.BestViewerAndHostProxy;
                // If the host cannot be messaged, the flow ends with a log line and no connection.
                if (!WebsockBroker(vproxy, reconnection))
                {
                    RPCFTLog.WriteLogFile("Message-to the host failed");
                    UpdateMultipleTransferLogsUI("Connection failed");
                    return;
                }
                StartConnection(reconnection);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no result.
                RPCFTLog.WriteLogFile("E @ InitializeGeneralFlow : " + ex.ToString());
            }
        }

        /// <summary>Opens the transport of App.connType and runs the protocol exchange on it.</summary>
        private void StartConnection(bool reconnection)
        {
            try
            {
                RPCFTLog.WriteLogFile("StartConnection ConnType : " + App.connType + " reconnection : " + reconnection);
                if (App.connType == 1 || App.connType == 3)
                {
                    // Both flags are cleared before the attempt starts, so the wait below reads
                    // only this attempt's outcome.
                    IsLanConnSuccess = false;
                    LANFailed = false;
                    if (App.connType == 1)
                        InitializeViewerFTLanConnection();
                    else
                        InitializeSuiteFTLanConnection(App.IP);
                    // The loop ends on success, on LANFailed or after 20 s. It depends on these
                    // flags being changed elsewhere while it sleeps.
                    for (int waited = 0; !IsLanConnSuccess && !LANFailed && waited < WAIT_20_SECONDS; waited += 100)
                        Thread.Sleep(100);
                    // A timeout and an explicit failure both land here.
                    if (!IsLanConnSuccess)
                    {
                        RPCFTLog.WriteLogFile("LAN connection failed");
                        UpdateMultipleTransferLogsUI("Connection failed");
                        return;
                    }
                }
                else
                {
                    // Relay and WebSocket path for connType 2, 4 and any other value.
                    // IsWSConnSuccess is read straight after the call.
                    InitializeClientSocketForWebSocket(App.suiteLaunch);
                    if (!IsWSConnSuccess)
                        return;
                }
                // The first argument is true only for a viewer launch.
                ProtocolExchange(!App.suiteLaunch, reconnection);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Remote print (connType 5): joins the host's print link, asks for the document (54),
        /// receives its name, size, date and raw chunks (length 0 ends, -5 stops), prints it and
        /// tells the host it is done (55).
        /// </summary>
        private void StartRemotePrint()
        {
            Thread printThread = new Thread(() =>
            {
                try
                {
                    // Opens the link with false, so this path does not use the suite form of the
                    // socket setup.
                    InitializeClientSocketForWebSocket(false);
                    if (!IsWSConnSuccess)
                        return;
                    SocketCommunication.GetInstance.Send(new byte[] { 54 }, 1);

                    byte[] lengthBuffer = new byte[4];
                    // Only the name length and each chunk length are read with -1 as the timeout
                    // argument; the other reads use the overload's default.
                    SocketCommunication.GetInstance.Receive(ref lengthBuffer, 4, -1);
                    int nameLength = BitConverter.ToInt32(lengthBuffer, 0);
                    byte[] nameBuffer = new byte[nameLength];
                    SocketCommunication.GetInstance.Receive(ref nameBuffer, nameLength);
                    // Separators are trimmed from both ends. Path.GetFileName below then keeps
                    // only the last component, so "\docs\a.pdf" becomes "a.pdf" inside the folder.
                    string fileName = Encoding.UTF8.GetString(nameBuffer, 0, nameLength).Trim('\\', '/');
                    byte[] sizeBuffer = new byte[8];
                    // The size and the date are read to keep the stream in step, but the print
                    // path does not use them.
                    SocketCommunication.GetInstance.Receive(ref sizeBuffer, 8);
                    SocketCommunication.GetInstance.Receive(ref lengthBuffer, 4);
                    int dateLength = BitConverter.ToInt32(lengthBuffer, 0);
                    byte[] dateBuffer = new byte[dateLength];
                    SocketCommunication.GetInstance.Receive(ref dateBuffer, dateLength);

                    // The file goes into a ProductInfo.Name subfolder of App.dataPath, or of the
                    // temp path when dataPath is empty.
                    string folder = Path.Combine(string.IsNullOrEmpty(App.dataPath) ? Path.GetTempPath() : App.dataPath, ProductInfo.Name);
                    Directory.CreateDirectory(folder);
                    string filePath = Path.Combine(folder, Path.GetFileName(fileName));
                    bool complete = false;
                    // FileMode.Create replaces any earlier file of the same name.
                    using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        while (true)
                        {
                            SocketCommunication.GetInstance.Receive(ref lengthBuffer, 4, -1);
                            int chunkLength = BitConverter.ToInt32(lengthBuffer, 0);
                            if (chunkLength == 0)
                            {
                                complete = true;
                                break;
                            }
                            // A negative length stops the download and leaves the partial file on
                            // disk unprinted.
                            if (chunkLength < 0)
                                break;
                            byte[] chunk = new byte[chunkLength];
                            SocketCommunication.GetInstance.Receive(ref chunk, chunkLength);
                            file.Write(chunk, 0, chunkLength);
                        }
                    }
                    RPCFTLog.WriteLogFile("Remote print file received : " + filePath + " complete : " + complete);
                    if (complete)
                        PrintImage(filePath);
                    // The 55 is sent whether the file was complete or stopped, but it is skipped
                    // when an exception is thrown.
                    SocketCommunication.GetInstance.Send(new byte[] { 55 }, 1);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ StartRemotePrint : " + ex.ToString());
                }
            });
            // SetApartmentState must be called before Start; PrintImage runs on this STA thread.
            printThread.SetApartmentState(ApartmentState.STA);
            printThread.Start();
        }

        /// <summary>
        /// The main link's string channel: on LAN the second socket carries one-byte commands
        /// (45 the host stopped the transfer, 47 it closed); on the relay, text messages are
        /// those commands or WebSockDataString JSON.
        /// </summary>
        private void ReceiveForStringChannel()
        {
            try
            {
                // The loop runs only while the file transfer window is open and ends on a closed
                // link, on command 47 or on an exception.
                while (App.IsFTUIOpen)
                {
                    int command;
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (LANStringSocket == null || !LANStringSocket.Connected)
                            break;
                        byte[] buffer = new byte[1];
                        // A return of 0 from Socket.Receive means the peer closed the connection
                        // gracefully.
                        if (LANStringSocket.Receive(buffer, 1, SocketFlags.None) == 0)
                            break;
                        command = buffer[0];
                    }
                    else
                    {
                        if (webSock == null || !webSock.isConnected)
                            break;
                        string text = webSock.RecieveDataAsString(0);
                        // Empty text is skipped and the loop reads again at once.
                        if (string.IsNullOrEmpty(text))
                            continue;
                        // "45" parses as command 45; anything non-numeric, such as JSON, goes to
                        // ReadStringWebSocketData.
                        if (!int.TryParse(text, out command))
                        {
                            ReadStringWebSocketData(text);
                            continue;
                        }
                    }
                    RPCFTLog.WriteLogFileWSstring("String channel command : " + command);
                    if (command == 45)
                    {
                        // Transfers are snapshotted with ToList, and only those in progress get
                        // their stop flag set.
                        foreach (int index in MultipleFTList.Where(x => x.IsTransferGoingOn).Select(x => x.TransferIndex).ToList())
                            App.stopFTDic[index] = true;
                        UpdateMultipleTransferLogsUI(strings.Text_Filetransferaborted);
                    }
                    else if (command == 47)
                    {
                        // Command 47 ends the loop; any other numeric command is only logged.
                        UpdateMultipleTransferLogsUI(strings.Text_SessionEnded);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the channel stops being read.
                RPCFTLog.WriteLogFile("E @ ReceiveForStringChannel : " + ex.Message);
            }
        }

        /// <summary>The best relay for this session, from the last one the suite measured for this host.</summary>
        public bool GentrateBestProxyUsingWebSocketCall()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            // HostBestProxy1 is tried first, then HostBestProxy, each read with App.hostMacID.
            string bestProxy = ini.Read("HostBestProxy1", App.hostMacID);
            if (string.IsNullOrEmpty(bestProxy))
                bestProxy = ini.Read("HostBestProxy", App.hostMacID);
            if (string.IsNullOrEmpty(bestProxy))
                return false;
            // Any port is dropped: "name:443" becomes "name". A value with no colon, or with a
            // colon at index 0, is kept whole.
            int colon = bestProxy.IndexOf(':');
            App.proxy = colon > 0 ? bestProxy.Substring(0, colon) : bestProxy;
            // Records the relay chosen for this connection.
            ini.Write("Connected Best Proxy", App.proxy, "General Settings");
            RPCFTLog.WriteLogFile("Best proxy : [" + App.proxy + "]");
            return true;
        }

        private HostsJsonData GetHostJsonObject(string json)
        {
            try
            {
                // Malformed JSON is logged and gives null, so callers must handle a null result.
                return JsonConvert.DeserializeObject<HostsJsonData>(json);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetHostJsonObject : " + ex.Message);
                return null;
            }
        }

        /// <summary>Returns the last IPv4 address DNS lists for this machine, or empty.</summary>
        private string GetLocalIPAddress()
        {
            string myIP = string.Empty;
            try
            {
                foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    // IPv6 entries are skipped, and each later IPv4 address replaces the one
                    // before.
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                        myIP = ip.ToString();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while fetching local ip address: " + ex.ToString());
            }
            return myIP;
        }

        /// <summary>The signed-in user's plan ("free" or a paid plan), lower case, or empty.</summary>
        public string GetUserPlanTye()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            // The username read here names where plan_desc is looked up. A missing plan gives an
            // empty string through ?. and ??.
            string username = ini.Read("Username", "DesktopIconClick");
            return ini.Read("plan_desc", username)?.ToLower() ?? string.Empty;
        }
    }
}
