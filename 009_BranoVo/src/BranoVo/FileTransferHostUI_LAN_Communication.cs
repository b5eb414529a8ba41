using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows;
using System.Diagnostics;
using System.IO;
using Path = System.IO.Path;
using System.Windows.Forms;
using ws = System.Net.WebSockets;

#if !HEADLESS
using BranoVo.Properties;
#endif


namespace BranoVo
{
    public partial class FileTransferHostUI
    {
        public void EnumerateWindowsShortcuts()
        {
            string path = string.Empty;
            string name = string.Empty;
            string username = string.Empty;
            string matchUserPath = string.Empty;
            try
            {
                IniFile profilefile = new IniFile("RPCSettings.ini");
                username = profilefile.Read("ProfileName", "General Settings");
                matchUserPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows).Substring(0, 2) + "\\Users\\" + username + "\\";

                //Desktop.
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                if (path == string.Empty)
                {
                    path = matchUserPath + "Desktop";
                }
                name = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                if (Directory.Exists(path))
                {
                    HtoVStruct info = new HtoVStruct();
                    info.nType = 1;
                    info.m_name = name;
                    info.lsize = "0";
                    info.m_FullPath = path;
                    if (RPC_FT_V_OSTYPE == 6)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("dd/MM/yy HH:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (RPC_FT_V_OSTYPE == 7)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString();
                    }
                    byte[] arrPack = Serialize(info);

                    if (App.connType == 1 || App.connType == 3 || App.ISViewerMAC)
                    {
                        byte[] packLength = BitConverter.GetBytes(arrPack.Length);
                        SocketCommunication.GetInstance.Send(packLength, 4, 0, false);
                    }

                    SocketCommunication.GetInstance.Send(arrPack, arrPack.Length, 0, false);
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Desktop Shortcut exception: " + ex.Message);
            }

            //Documents.
            try
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (path == string.Empty)
                {
                    path = matchUserPath + "Documents";
                }
                name = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                if (Directory.Exists(path))
                {
                    HtoVStruct info = new HtoVStruct();
                    info.nType = 1;
                    info.m_name = name;
                    info.lsize = "0";
                    info.m_FullPath = path;
                    if (RPC_FT_V_OSTYPE == 6)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("dd/MM/yy HH:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (RPC_FT_V_OSTYPE == 7)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString();
                    }
                    byte[] arrPack = Serialize(info);

                    if (App.connType == 1 || App.connType == 3 || App.ISViewerMAC)
                    {
                        byte[] packLength = BitConverter.GetBytes(arrPack.Length);
                        SocketCommunication.GetInstance.Send(packLength, 4, 0, false);
                    }

                    SocketCommunication.GetInstance.Send(arrPack, arrPack.Length, 0, false);
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Documents Shortcut exception: " + ex.Message);
            }

            //Download.
            try
            {
                string usernamefolder = username;

                if (string.IsNullOrEmpty(username))
                {
                    usernamefolder = System.Environment.UserName;
                }

                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows).Substring(0, 2) + "\\Users\\" + usernamefolder + "\\" + "Downloads";
                name = "Downloads";
                if (Directory.Exists(path))
                {
                    HtoVStruct info = new HtoVStruct();
                    info.nType = 1;
                    info.m_name = name;
                    info.lsize = "0";
                    info.m_FullPath = path;
                    if (RPC_FT_V_OSTYPE == 6)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("dd/MM/yy HH:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (RPC_FT_V_OSTYPE == 7)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString();
                    }
                    byte[] arrPack = Serialize(info);

                    if (App.connType == 1 || App.connType == 3 || App.ISViewerMAC)
                    {
                        byte[] packLength = BitConverter.GetBytes(arrPack.Length);
                        SocketCommunication.GetInstance.Send(packLength, 4, 0, false);
                    }

                    SocketCommunication.GetInstance.Send(arrPack, arrPack.Length, 0, false);
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Downloads Shortcut exception: " + ex.Message);
            }
            //Music.
            try
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
                if (path == string.Empty)
                {
                    path = matchUserPath + "Music";
                }
                name = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                if (Directory.Exists(path))
                {
                    HtoVStruct info = new HtoVStruct();
                    info.nType = 1;
                    info.m_name = name;
                    info.lsize = "0";
                    info.m_FullPath = path;
                    if (RPC_FT_V_OSTYPE == 6)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("dd/MM/yy HH:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (RPC_FT_V_OSTYPE == 7)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString();
                    }
                    byte[] arrPack = Serialize(info);

                    if (App.connType == 1 || App.connType == 3 || App.ISViewerMAC)
                    {
                        byte[] packLength = BitConverter.GetBytes(arrPack.Length);
                        SocketCommunication.GetInstance.Send(packLength, 4, 0, false);
                    }

                    SocketCommunication.GetInstance.Send(arrPack, arrPack.Length, 0, false);
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Music Shortcut exception: " + ex.Message);
            }
            //Pictures.
            try
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                if (path == string.Empty)
                {
                    path = matchUserPath + "Pictures";
                }
                name = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                if (Directory.Exists(path))
                {
                    HtoVStruct info = new HtoVStruct();
                    info.nType = 1;
                    info.m_name = name;
                    info.lsize = "0";
                    info.m_FullPath = path;
                    if (RPC_FT_V_OSTYPE == 6)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("dd/MM/yy HH:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (RPC_FT_V_OSTYPE == 7)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString();
                    }
                    byte[] arrPack = Serialize(info);

                    if (App.connType == 1 || App.connType == 3 || App.ISViewerMAC)
                    {
                        byte[] packLength = BitConverter.GetBytes(arrPack.Length);
                        SocketCommunication.GetInstance.Send(packLength, 4, 0, false);
                    }

                    SocketCommunication.GetInstance.Send(arrPack, arrPack.Length, 0, false);
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Pictures Shortcut exception: " + ex.Message);
            }
            //Videos.
            try
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);
                if (path == string.Empty)
                {
                    path = matchUserPath + "Videos";
                }

                name = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                if (Directory.Exists(path))
                {
                    HtoVStruct info = new HtoVStruct();
                    info.nType = 1;
                    info.m_name = name;
                    info.lsize = "0";
                    info.m_FullPath = path;
                    if (RPC_FT_V_OSTYPE == 6)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("dd/MM/yy HH:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (RPC_FT_V_OSTYPE == 7)
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        info.m_lmd = (new FileInfo(info.m_FullPath)).LastWriteTime.ToString();
                    }
                    byte[] arrPack = Serialize(info);

                    if (App.connType == 1 || App.connType == 3 || App.ISViewerMAC)
                    {
                        byte[] packLength = BitConverter.GetBytes(arrPack.Length);
                        SocketCommunication.GetInstance.Send(packLength, 4, 0, false);
                    }

                    SocketCommunication.GetInstance.Send(arrPack, arrPack.Length, 0, false);
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Videos Shortcut exception: " + ex.Message);
            }
        }

        public static byte[] Serialize(object obj)
        {
            Type type = obj.GetType();
            int len = Marshal.SizeOf(obj);

            IntPtr intPtr = Marshal.AllocHGlobal(len);
            Marshal.StructureToPtr(obj, intPtr, false);
            byte[] byteArr = new byte[len];
            Marshal.Copy(intPtr, byteArr, 0, len);

            HtoVStruct vtosp = (HtoVStruct)obj;
            try
            {
                if (!string.IsNullOrEmpty(vtosp.m_name) && !string.IsNullOrEmpty(vtosp.m_FullPath))
                {
                    var nameBytes = Encoding.UTF8.GetBytes(vtosp.m_name);
                    Buffer.BlockCopy(nameBytes, 0, byteArr, 4, nameBytes.Length);

                    var dataBytes = Encoding.UTF8.GetBytes(vtosp.m_FullPath);
                    Buffer.BlockCopy(dataBytes, 0, byteArr, 536, dataBytes.Length);
                }
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("exception " + vtosp.m_name + e.Message);
            }
           
            Marshal.FreeHGlobal(intPtr);

            return byteArr;
        }

        public void InitializeViewerFTLanConnection()
        {
            lanConnectionType = LanConnectionType.client;
            IsLanConnSuccess = false;
            AbortFTClientLanThread();
            InitializeClientSocketForLan(App.IP, App.port);
            System.Threading.Timer timer0 = new System.Threading.Timer(SuiteViewerFTLANTimeOut, null, 3000, Timeout.Infinite);
        }

        public void InitializeSuiteFTLanConnection()
        {
            lanConnectionType = LanConnectionType.client;
            IsLanConnSuccess = false;
            AbortFTClientLanThread();
            InitializeClientSocketForLan(App.IP, App.port);
            System.Threading.Timer timer0 = new System.Threading.Timer(SuiteViewerFTLANTimeOut, null, 3000, Timeout.Infinite);
        }

        private void UpdateElementsPostLanConnection()
        {
            try
            {
                if (LANMainSocket != null)
                {
                    if (LANMainSocket.Connected)
                    {
                        SocketCommunication.GetInstance.SetSocketObject(LANMainSocket);

                        FileBrowser.cs.RPCFTLog.WriteLogFile("Lan Connection Success ConnType : " + App.connType.ToString());

                        if ((int)App.HostModule == 0 || App.HostModule == ModuleType.Printer)
                        {
                            if (lanConnectionType == LanConnectionType.dynamicserver || lanConnectionType == LanConnectionType.dynamicclient)
                            {
                                if (App.connType == 2)//viewer tcp
                                {
                                    App.connType = 1;//viewer lan
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Dynamic Lan Connection Viewer TCP to LAN");
                                }
                                else if (App.connType == 4)//suite tcp
                                {
                                    App.connType = 3;//suite lan
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Dynamic Lan Connection Suite TCP to LAN");
                                }
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Dynamic Lan Connection Success ConnType : " + App.connType.ToString());
                            }
                            if (ReceiveThread != null)
                            {
                                if (ReceiveThread.IsAlive)
                                {
                                    ReceiveThread.Abort();
                                }
                            }
                            ReceiveThread = new Thread(ReceiveDataFromServer);
                            ReceiveThread.SetApartmentState(ApartmentState.STA);
                            ReceiveThread.Start();
                        }
                        else if (App.HostModule == ModuleType.CommandLine)
                        {
                            if (CMDHostConsoleObj == null)
                            {
                                CMDHostConsoleObj = new CommandLineHost();
                            }
                            CMDHostConsoleObj.StartCommandLine(this, "lan");
                        }
                    }
                    else
                    {
                        CloseLanMainSocketIfRunning();
                        FileBrowser.cs.RPCFTLog.WriteLogFile("LAN Main Socket not connected @ UpdateElementsPostLanConnection");
                    }
                }
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ UpdateElementsPostLanConnection : " + e.ToString());
            }
        }
        public void InitializeClientSocketForLan(string IP, int Port)// Host to viewer parallel connection.
        {
            try
            {
                if (!string.IsNullOrEmpty(IP) && (Port != 0))
                {
                    SocketPermission permission = new SocketPermission(NetworkAccess.Connect, TransportType.All, "", SocketPermission.AllPorts);
                    FileBrowser.cs.RPCFTLog.WriteLogFile("InitializeClientSocketForLan IP : " + IP + " , Port : " + Port.ToString());
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(IP), Port);
                    LANMainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    if (LANMainSocket != null)
                    {
                        LANMainSocket.NoDelay = false;
                        FileBrowser.cs.RPCFTLog.WriteLogFile("InitializeClientSocketForLan : waiting for Main Connection");
                        LANMainSocket.Connect(endPoint);
                        FileBrowser.cs.RPCFTLog.WriteLogFile("InitializeClientSocketForLan : Main Connection established : " + LANMainSocket.Connected.ToString());
                    }
                    if (LANMainSocket.Connected == true)
                    {
                        //****** InitializeStringSocket for sending filter and idle timeout*****
                        LANStringSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                        if (LANStringSocket != null)
                        {
                            LANStringSocket.NoDelay = false;
                            FileBrowser.cs.RPCFTLog.WriteLogFile("InitializeClientSocketForLan : waiting for String Socket Connection");
                            LANStringSocket.Connect(endPoint);
                            FileBrowser.cs.RPCFTLog.WriteLogFile("InitializeClientSocketForLan : String Socket Connection established : " + LANStringSocket.Connected.ToString());
                        }

                        IsLanConnSuccess = true;

                        if (lanConnectionType == LanConnectionType.client)//check whether the lan connection is for main engine or dual engine
                        {                            
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Launch Second Lan Connection For Dual Engine Thread");
                            Thread t1 = new Thread(() =>
                            {
                                StartDualEngineLANConnection();
                            });
                            t1.SetApartmentState(ApartmentState.STA);
                            t1.Start();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitializeClientSocketForLan : " + e.ToString());
            }
        }

        public void InitializeServerSocketForLan(int Port)// Viewer to Host
        {
            try
            {
                if (Port != 0)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("InitializeServerSocketForLan Port : " + Port.ToString());
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, Port);
                    SocketPermission permission = new SocketPermission(NetworkAccess.Accept, TransportType.All, "", SocketPermission.AllPorts);
                    CloseLanServerIfRunning();
                    LANServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    if (LANServerSocket != null)
                    {
                        LANServerSocket.Bind(endPoint);
                        FileBrowser.cs.RPCFTLog.WriteLogFile("Listening for LAN Connection");
                        LANServerSocket.Listen(10);
                        AsyncCallback callback = new AsyncCallback(AcceptCallback);
                        LANServerSocket.BeginAccept(callback, LANServerSocket);
                    }
                }
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitializeServerSocketForLan : " + e.ToString());
                LANFailed = true;
            }
        }
        public void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("AcceptCallback LAN Connection Accept");
                byte[] buffer = new byte[1024];
                Socket listener = (Socket)ar.AsyncState;

                LANMainSocket = listener.EndAccept(ar);
                FileBrowser.cs.RPCFTLog.WriteLogFile("Main LAN Connection Success AcceptCallback : " + LANMainSocket.Connected.ToString());
                if (LANMainSocket.Connected == true)
                {
                    LANMainSocket.NoDelay = false;
                    LANMainSocket.SendTimeout = 20000;
                    LANMainSocket.ReceiveTimeout = 25000;
                    listener.Listen(5);
                    //Accepting connections for main engine's string socket
                    LANStringSocket = listener.Accept();
                    FileBrowser.cs.RPCFTLog.WriteLogFile("String LAN Connection Status AcceptCallback : " + LANStringSocket.Connected.ToString());
                    IsLanConnSuccess = true;
                }
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Exception in AcceptCallback....." + e.ToString());
            }
        }

        /// <summary>
        /// This method start dual engine connection, while LAN FT
        /// </summary>
        public void StartDualEngineLANConnection()
        {
            try
            {
                int portdiff = 0;
                portdiff = App.connType == 1 ? App.port + 22 : (App.connType == 3 ? App.port + 10 : 0);
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(App.IP), portdiff);
                FileBrowser.cs.RPCFTLog.WriteLogFile("LAN Dual Engine Socket, IP : " + App.IP + ", Port : " + portdiff.ToString());
                LANDualSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                if (LANDualSocket != null)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Before Dual Engine Lan Socket Connection");
                    LANDualSocket.Connect(endPoint);
                    FileBrowser.cs.RPCFTLog.WriteLogFile("After Dual Engine Lan Socket Connection, Is Lan Connected : " + LANDualSocket.Connected.ToString());
                    if (LANDualSocket.Connected == true)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("Dual Engine Lan Socket Connection established");
                        SocketCommunication.GetInstance.SetSocketSecondObject(LANDualSocket);                        
                        if (ReceveLanThread2 != null)//this thread is to close existing thread, if it is already running
                        {
                            if (ReceveLanThread2.IsAlive)
                            {
                                ReceveLanThread2.Abort();
                            }
                        }
                        ReceveLanThread2 = new Thread(ReceiveDataFromLanSocket_2_Host);
                        ReceveLanThread2.SetApartmentState(ApartmentState.STA);
                        if (ReceveLanThread2 != null)
                        {
                            ReceveLanThread2.Start();
                        }                        
                    }
                }
            }
            catch (Exception Expn)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StartDualEngineLANConnection : " + Expn.ToString());
            }
        }
        private void AbortFTClientLanThread()
        {
            try
            {
                if (FTLanClientThread != null)
                {
                    if (FTLanClientThread.IsAlive)
                    {
                        FTLanClientThread.Abort();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void SuiteViewerFTLANTimeOut(object state)
        {
            if (LANMainSocket != null)
            {
                if (LANMainSocket.Connected == false)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("SuiteViewerFTLANTimeOut Timeout");
                    try
                    {
                        CloseLanMainSocketIfRunning();
                        Environment.Exit(1);
                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }
                    catch (Exception) { }
                }
                else
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("LAN Connection Success before timeout");
                }
            }
        }
        /// <summary>
        /// This method runs always to recevies the incoming messages from LAN Socket
        /// </summary>
        private void ReceiveDataFromServer()
        {
            FileBrowser.cs.RPCFTLog.WriteLogFile("LAN: Receive Data: Start");
            bool closeremote = false;
            try
            {
                while (LANMainSocket != null)
                {
                    if (@LANMainSocket.Connected == true)
                    {
                        if (App.TestingLogEnable)
                            FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("LAN: Ready to Receive Data");

                        byte[] packet = new byte[1];
                        SocketCommunication.GetInstance.Receive(ref packet, 1, -1, 0, false);
                        if (!HostKeyAllows(packet[0])) continue;
                        if (App.TestingLogEnable)
                            FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("LanSock 1 msg : " + packet[0].ToString());

                        if (DispatchFromViewer(packet))
                            closeremote = true;
                    }
                    else
                    {
                        if (closeremote) break;
                        CloseLanMainSocketIfRunning();
                        break;
                    }
                }
            }
            catch (SocketException SockExcn)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Exception 1 @ ReceiveDataFromServer : " + SockExcn.ToString());
                CloseLanMainSocketIfRunning();
                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                Environment.Exit(0);
            }
            catch (Exception Expn)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Exception 2 @ ReceiveDataFromServer : " + Expn.ToString());
                CloseLanMainSocketIfRunning();
                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// The opcodes of the main channel, as the LAN and the relay receive loops read them;
        /// true when the viewer closed the session (47).
        /// </summary>
        private bool DispatchFromViewer(byte[] packet)
        {
            bool closeremote = false;
                        switch (packet[0])
                        {
                            case 68:
                                break;
                            case 171:
                                break;
                            case 56:
                                CheckIfPathIsValid();
                                break;
                            case 1:
                                CreateNewRemoteFolder(0, false);
                                break;
                            case 40:
                                createNewFolder();
                                break;
                            case 2:
                                RenameRemoteFile();
                                break;
                            case 3:
                                RenameRemoteFolder();
                                break;
                            case 4:
                                DeleteRemoteFile();
                                break;
                            case 5:
                                DeleteRemoteFolder();
                                break;
                            case 6:
                                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                                EnumerateExistingFolders();
                                break;
                            case 16:
                                App.stopFTDic[0] = false;
                                App.abortFTDic[0] = false;
                                App.V2HStopFTDic[0] = false;
                                // If partial transfer failure occured in the previous instance propogate false
                                App.V2HPartialTransferFailureDic[0] = false;
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                ReceiveFilePathFromViewer(0, false);
                                break;
                            case 17:
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                RestoreItem(false, 0, false);
                                break;
                            case 35:
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                RestoreItem(true, 0, false);
                                break;
                            case 21:
                                App.stopFTDic[0] = false;
                                App.abortFTDic[0] = false;
                                App.V2HStopFTDic[0] = false;
                                App.H2VPartialTransferFailureDic[0] = false;
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                InitiateBackupFromHost(0, false);
                                break;
                            case 42:
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                StartH2VBackup(0, false);
                                break;
                            case 43:
                                UpdateStopOrClose(BranoVo.Properties.strings.String_StopFileTransfer);
                                InitiateResumeBackupH2V(0, false);
                                break;
                            case 41:
                                SendV2HCompleteACK(0, false);
                                break;
                            case 37:
                                CloseFT(false);
                                break;
                            case 47:
                                closeremote = true;
                                UpdateUI(BranoVo.Properties.strings.String_Filetransferwindowhasbeenclosed);
                                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                                if (App.connType != 5 && App.m_iFTisSuiteLaunch)    //Skipping this LogFile as it was coming into suites LogFile during close
                                {
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("FT-Initiator : Closing Host Window.");
                                }
                                CloseLANSockets();
                                Environment.Exit(0);
                                break;
                            case 52:
                                SendH2VCompleteACK(0, false);
                                break;
                            case 222:
                                HostKeyAuthentication();
                                break;
                            case 223:
                                ProtocolCheck();
                                break;
                            case 231:
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received request for parallel transfer");
                                Thread t1 = new Thread(() =>
                                {
                                    StartDualEngineLANConnection();
                                });
                                t1.SetApartmentState(ApartmentState.STA);
                                t1.Start();
                                break;
                            case 53:
                                if (App.TestingLogEnable)
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("end of a loop - added for cross platform");
                                break;
                            case 54:
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Recieved RPC Printing request from Viewer");
                                StartPrinting();
                                break;
                            case 55:
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Remote Print Completed.");
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Closing RemotePrint");
                                PritingCompleted();

                                try
                                {
                                    if (webSockClient != null)
                                    {
                                        webSockClient.CloseConnection();
                                    }
                                }
                                catch (Exception) { }
                                try
                                {
                                    Environment.Exit(1);
                                    System.Windows.Application.Current.Shutdown();
                                    Process.GetCurrentProcess().Kill();
                                }
                                catch (Exception) { }

                                break;

                            case 90:
                                if(App.connType != 5)
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                                {
                                    FTPopup = new FileTransferPopup(RPC_FT_V_OSTYPE);
                                    FTPopup.Show();
                                });
                                ReadViewerName();
                                break;
                            case 91:
                                ReadRemotePath();
                                break;
                            case 94:
                                ReadViewerVer_SendHostVer();
                                break;
                            case 224:
                                ReadAndSendOSType();
                                break;
                            case 233:
                                SendSessionID();
                                break;
                            case 172:
                                SendAliveACK(0, false);
                                break;
                            case 238:
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Recived 238 LAN");
                                SendFoldersFilesToViewer(0, false);
                                break;
                            case 73:
                                CalculateInternetSpeed(0, false);
                                break;
                            case 75:
                                GetConnectionIndex();
                                break;
                            case 83:
                                GetLisitingPathAndSendJsonDataToViewer(0, false);
                                break;
                            default:
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Unknown message type from server : " + packet[0].ToString());
                                break;
                        }
            return closeremote;
        }
    }
}
