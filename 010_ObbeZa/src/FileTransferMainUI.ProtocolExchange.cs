/*
 * Runs the viewer side of the handshake that follows a connection, over the shared
 * SocketCommunication singleton. ProtocolExchange authenticates and swaps versions with the host.
 * For the performance tab it then sends OS type, session id, send-to state, initial remote path
 * and viewer name, starts helper threads and marks socket ids resumable; for the command-line
 * module it sends OS details and the viewer name and starts the command-line viewer. Each step
 * writes a one-byte code followed by fixed-width or length-prefixed fields and reads its reply in
 * order on the same socket, so the call sequence must match the host. Other helpers handle the
 * send-to flow, JSON messages from a second connection, and a proxy-latency check that can switch
 * the proxy.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GongSolutions.Wpf.DragDrop;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Printing;
using System.Windows.Markup;
using System.Printing.Interop;
using System.Windows.Media.Media3D;
using System.Windows.Input;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Dispatches a JSON text message by its protocol field. 137 starts a UDP connection from
        /// the message's information and con values, 138 stops the one named by con, and 73 carries
        /// the remote speed reply that GetLocalRemoteBestProxy asked for.
        /// </summary>
        private void ReadStringWebSocketData(string json)
        {
            try
            {
                WebSockDataString data = null;
                // A message that fails to parse leaves data null and is dropped without a log
                // entry; only later exceptions reach the outer catch.
                try
                {
                    data = JsonConvert.DeserializeObject<WebSockDataString>(json);
                }
                catch (Exception) { }

                if (data != null)
                {
                    switch (data.protocol)
                    {
                        case 137:
                            StartUDPConnection(data.information, data.con);
                            break;
                        case 138:
                            StopUdpConnection(data.con);
                            break;
                        case 73:
                            RPCFTLog.WriteLogFile("speed : " + json);
                            // information holds the remote speed as text; EvaluateLocalRemoteSpeed
                            // treats anything non-numeric as zero.
                            EvaluateLocalRemoteSpeed(data.information);
                            break;
                        default:
                            RPCFTLog.WriteLogFile("Unknown type in second conn ReadStringWebSocketData received.");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ReadStringWebSocketData : " + ex.ToString());
            }
        }

        /// <summary>
        /// bViewerLaunch forces the viewer-launch authentication path, and bReconnection decides
        /// which steps repeat. Steps run in a fixed order because each one consumes the host's
        /// reply to the one before it. Any exception that escapes a step lands in the catch at the
        /// end, which starts a reconnection.
        /// </summary>
        private void ProtocolExchange(bool bViewerLaunch,bool bReconnection)
        {
            try
            {
                // With connType 3 or 4, full Authentication runs only when the product name is not
                // "Helpdesk", this is not a viewer launch and IsPerformanceViewerFT is false. A
                // false result stops the whole exchange here, before the version exchange. Every
                // other case uses AuthenticationForViewerLaunch, whose outcome is not checked.
                if (App.connType == 3 || App.connType == 4)
                {
                    if (App.strProductname != "Helpdesk" && bViewerLaunch == false)
                    {
                        if (App.IsPerformanceViewerFT == true)
                        {
                            AuthenticationForViewerLaunch();
                        }
                        else if (!Authentication(bReconnection))
                        {
                            return;
                        }
                    }
                    else
                    {
                        AuthenticationForViewerLaunch();
                    }
                }
                else
                {
                    AuthenticationForViewerLaunch();
                }
                // Sets App.m_iFTHostVersion, which GetMaxfilepathLen, the initial-path step and
                // SendViewerName read later, so it has to run before them.
                SendViewerVer_GetHostVer();
                if (App.ViewerModule == ModuleType.PerformanceTab)
                {
                    SendViewer_OSType();
                    // GetMaxfilepathLen writes App.iMaxFilePathLength itself and returns it; the
                    // assignment here stores the same value again.
                    App.iMaxFilePathLength = GetMaxfilepathLen();

                    if (App.connType == 2 || App.connType == 4)
                    {
                        // The LAN request is sent only when the host version supports dynamic
                        // client/server and both ends are on the same network.
                        if (VersionCheckForDynamicClientServerSupport() && IsViewerAndHostSameNetwork())
                        {
                            SendLanConnectionRequest();
                            if(App.connType == 3)
                            {
                                TriggerUpdateSessionStartTimeEvent();
                            }
                        }
                    }
                    // On a reconnection with multiple-transfer support, the viewer dictionary is
                    // cleared here; InitiateReconnectionForMultipleSocketConnection rebuilds the
                    // connections further down.
                    if (App.bSupportMultipleFT && bReconnection)
                    {
                        ClearViewerMainClassDic();
                    }
                    if (App.connType == 2 || App.connType == 4 || 
                        App.connType == 6)
                    {
                        // The proxy-latency check runs only on the first connection. It runs on
                        // its own STA thread, so this method carries on while the latency probing
                        // and the websocket speed request happen.
                        if(bReconnection == false && VersionCheckForSpeedCheckSupport())
                        {
                            Thread threadBestProxy = new Thread(GetLocalRemoteBestProxy);
                            threadBestProxy.SetApartmentState(ApartmentState.STA);
                            threadBestProxy.Start();
                        }

                        // UDP pair info starts only when the host supports UDP and
                        // bLongRangeConnection is false. Otherwise the session start time is
                        // updated right away. bLongRangeConnection is written by
                        // GetLocalRemoteBestProxy.
                        if (VersionCheckForUdpSupport() && bLongRangeConnection == false)
                        {
                            StartSendUDPLocalPairInfoThread();
                        }
                        else
                        {
                            TriggerUpdateSessionStartTimeEvent();
                        }
                    }

                    // VersionCheckForSessionId signals support with any non-negative result.
                    // SendFTLogSessionID also acts only for connType 1 or 2, and it has no catch
                    // of its own, so a socket failure there leads to a reconnection.
                    if (VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")
                    {
                        SendFTLogSessionID();
                    }


                    // The send-to flag goes out before any listing request, and on reconnection it
                    // tells the host whether a request is still pending.
                    if (App.isSendTo)
                    {
                        SendEnableSendToFlag(bReconnection);
                    }
                    // Listing loads on the first connection, or on a reconnection when
                    // IsLoadListingForReconnection is set. The catch below sets that flag, so a
                    // reconnection after a failed exchange reloads the remote view.
                    if (!bReconnection || IsLoadListingForReconnection )
                    {
                        if (!App.isSendTo)
                        {
                            // HostDesc.ini keeps, per host MAC id, the last remote folder and
                            // whether hidden items were shown.
                            IniFileForUnicode IniFrnc = new IniFileForUnicode("HostDesc.ini");
                            string sRemPath = IniFrnc.ReadUnicodeData("FTRemotePath", App.hostMacID);

                            if (IniFrnc.ReadUnicodeData("FTRemoteHiddenItemState", App.hostMacID) == "1")
                            {
                                // BeginInvoke queues the checkbox change on the UI thread without
                                // waiting, because this method can run off the UI thread.
                                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    RightTopPanelViewHideBtn.IsChecked = true;
                                }));
                            }

                            bool bRemPathSuccess = false;
                            if (!VersionCheckForViewHiddenFilesSupport())
                            {
                                RemoveViewHideHiddenFilesUI();
                            }

                            // "Computer" stands for the root listing. A saved path is tried only
                            // when the host version is at least 1 and the path is neither
                            // "Computer" nor empty. It is used only when SendInitialPath gets the
                            // host's acceptance.
                            if (App.m_iFTHostVersion >= 1)
                            {
                                RPCFTLog.WriteLogFile("RemPath ProtocolExchange : " + sRemPath);
                                if (!sRemPath.Equals("Computer"))
                                {
                                    if (!string.IsNullOrEmpty(sRemPath) && SendInitialPath(sRemPath))
                                    {
                                        bRemPathSuccess = true;
                                    }
                                }
                            }
                            // On success the root is populated without touching the previous-path
                            // history, then the saved folder is listed over it. On failure only
                            // the root is shown, with history updated.
                            if (bRemPathSuccess)
                            {
                                PopulateComputerRemotePath(false);
                                PopulateRemoteFolders(sRemPath, true, true);
                            }
                            else
                            {
                                PopulateComputerRemotePath();
                            }
                        }
                    }

                    else
                    {
                        // A reconnection that keeps the current listing only removes the
                        // connecting overlay and restores opacity. Invoke waits for the UI thread
                        // before continuing.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            if(App.ViewerModule == ModuleType.CommandLine)
                            {
                                CmdConnectingGrid.Visibility = Visibility.Hidden;
                            }
                            else if (App.ViewerModule == ModuleType.PerformanceTab) 
                            {
                                ConnectingGrid.Visibility = Visibility.Hidden;
                            }
                            FTGrid.Opacity = 1;
                            NormalFT.Opacity = 1;
                        }));
                    }
                    // The flag is reset so that a later reconnection reloads the listing only if
                    // another failure sets it again.
                    IsLoadListingForReconnection = false;
                    SendViewerName();
                    CheckForSchedulerHostStartMsg();
                    AnalyticsData.GetInstance.CaptureOperationAnalytics("1", "ftu_connect_after_retry");

                    // The multiple-transfer reconnection takes precedence; the dual-engine second
                    // connection is considered only when that branch is not taken.
                    if (App.bSupportMultipleFT && bReconnection)
                    {
                        InitiateReconnectionForMultipleSocketConnection();
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        // A second TCP connection starts only when the host supports the dual
                        // engine, Flag_NeedWebSock2 is set and con2 is not already connected. The
                        // single byte 0xE7 goes over the main socket first, then the parallel
                        // connection is opened.
                        if (VersionCheckForDualEngine() >= 0 && Flag_NeedWebSock2 && !SocketCommunication.GetInstance.checkIfConnectedForCon2())
                        {
                            RPCFTLog.WriteLogFile("Start Dual Engine : Start Connection");

                            byte[] ba = new byte[1] { 0xE7 }; //231
                            SocketCommunication.GetInstance.Send(ba, 1);

                            StartParallel_SecTCPConnection();
                        }
                    }
                    

                    // Socket 0 is marked free, and any live dummy thread of the same kind is
                    // aborted before a new one starts, so one websocket or LAN dummy thread runs
                    // per exchange. connType values outside 1 to 4 start neither.
                    if (App.connType == 2 || App.connType == 4)
                    {
                        App.IsWebSocketFreeDic[0] = true;
                        if (WebSockDummyThread != null && WebSockDummyThread.IsAlive)
                        {
                            WebSockDummyThread.Abort();
                        }
                        WebSockDummyThread = new Thread(new ThreadStart(DummyThreadForWebsocket1));
                        WebSockDummyThread.SetApartmentState(ApartmentState.STA);
                        WebSockDummyThread.Start();
                    }
                    else if (App.connType == 1 || App.connType == 3)
                    {
                        App.IsWebSocketFreeDic[0] = true;
                        if (LanSockDummyThread != null && LanSockDummyThread.IsAlive)
                        {
                            LanSockDummyThread.Abort();
                        }
                        LanSockDummyThread = new Thread(new ThreadStart(DummyThreadForLAN1));
                        LanSockDummyThread.SetApartmentState(ApartmentState.STA);
                        LanSockDummyThread.Start();
                    }
                    // The send-to thread is launched on the first connection, or on a reconnection
                    // while the remote answer was still awaited. Any running instance is aborted
                    // first, and errors from that abort are ignored.
                    if (App.isSendTo)
                    {
                        if (!bReconnection || _sendToStatus_IsWaitingFrAck)
                        {
                            if (SendToV2HThread != null && SendToV2HThread.IsAlive)
                            {
                                try
                                {
                                    SendToV2HThread.Abort();
                                }
                                catch { }
                            }
                            RPCFTLog.WriteLogFile("Launch SendTo Thread");
                            SendToV2HThread = new Thread(new ThreadStart(SendToFunctionality));
                            SendToV2HThread.SetApartmentState(ApartmentState.STA);
                            SendToV2HThread.Start();
                        }
                    }
                    // Socket ids 0 and 1 are always resumed; with multiple-transfer support, ids 3
                    // through 8 are added. Id 2 is not in the list.
                    List<int> lstSocketId = new List<int>() { 0, 1 };
                    if (App.bSupportMultipleFT)
                    {
                        lstSocketId.AddRange(new List<int>() { 3, 4, 5, 6, 7, 8 });
                    }
                    foreach (int iSockId in lstSocketId)
                    {
                        SetResumeTransfer(iSockId, true);
                    }
                    // The LAN-failure flag is cleared once the exchange reaches this point.
                    IsLanConnectionFailedSwitchtoTCP = false;
                    RPCFTLog.WriteLogFile("Resume True");
                }
                else if(App.ViewerModule == ModuleType.CommandLine)
                {
                    // In command-line mode, OS type is sent for hostOsType "1" or when the host
                    // supports the modern terminal. The OS version needs modern-terminal support.
                    // SendViewerName always uses the machine name in this module.
                    if(App.hostOsType == "1" || VersionCheckForHostModernTerminalSupport())
                    {
                        SendViewer_OSType();
                    }
                    if (VersionCheckForHostModernTerminalSupport())
                    {
                        SendViewerOSVersion();
                    }
                    SendViewerName();

                    CheckForSchedulerHostStartMsg();
                    AnalyticsData.GetInstance.CaptureOperationAnalytics("1", "ftu_connect_after_retry");

                    StartCommandLineViewer(bReconnection);
                }
            }
            catch (Exception ex)
            {
                // Reconnection runs on a new STA thread with "ProtocolExchange" and the exception
                // text as its reason. IsLoadListingForReconnection is set so the next successful
                // exchange reloads the listing. A failure to start that thread is swallowed.
                try
                {
                    IsLanConnectionFailedSwitchtoTCP = false;
                    IsLoadListingForReconnection = true;
                    Thread ModernReconnecttion = new Thread(() => InitiateReconnection("ProtocolExchange", 0, ex.ToString()));
                    ModernReconnecttion.SetApartmentState(ApartmentState.STA);
                    ModernReconnecttion.Start();
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// The exchange runs only for hosts past a version gate: iRPCVersionNo above 7611 for
        /// non-MAC hosts, above 764 for MAC hosts, and always for hostOsType "6" or "4". It sends
        /// code 0x5E and the viewer version 23 as four bytes, then reads four bytes as the host
        /// version. If every attempt throws, App.m_iFTHostVersion keeps its earlier value.
        /// </summary>
        private void SendViewerVer_GetHostVer()
        {
            if (((!App.ISHostMAC) && (iRPCVersionNo > 7611)) || (App.ISHostMAC && iRPCVersionNo > 764) || (App.hostOsType == "6" || App.hostOsType == "4"))
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Viewer Version : [" + 23 + "]");
                // hostOsType "1" gets three attempts and every other type gets one. With three
                // attempts, failures on attempts 1 and 2 each log and sleep 300 ms; a third
                // failure only logs, and the loop ends.
                int retries = App.hostOsType == "1" ? 3 : 1;
                for (int attempt = 1; attempt <= retries; attempt++)
                {
                    try
                    {
                        byte[] sProtocol = new byte[1] { 0x5E };
                        SocketCommunication.GetInstance.Send(sProtocol, 1, 0, false);
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(23), 4, 0, false);

                        byte[] iHostVer = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref iHostVer, 4);
                        App.m_iFTHostVersion = BitConverter.ToInt32(iHostVer, 0);
                    }
                    catch (SocketException se)
                    {
                        RPCFTLog.WriteLogFile("FT-Initiator : SocketException SendViewerVer_GetHostVer : " + se);
                        if (attempt < retries)
                        {
                            RPCFTLog.WriteLogFile("FT-Initiator : Retrying version exchange, attempt " + (attempt + 1) + " of " + retries);
                            Thread.Sleep(300);
                        }
                        continue;
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewerVer_GetHostVer : " + ex);
                        if (attempt < retries)
                        {
                            RPCFTLog.WriteLogFile("FT-Initiator : Retrying version exchange, attempt " + (attempt + 1) + " of " + retries);
                            Thread.Sleep(300);
                        }
                        continue;
                    }
                    // Reached only when the send and the receive both complete without throwing;
                    // this ends the retry loop.
                    break;
                }
                RPCFTLog.WriteLogFile("FT-Initiator : Host Version : [" + App.m_iFTHostVersion + "]");
            }
            else
                RPCFTLog.WriteLogFile("FT-Initiator : Host CalvaBex Version : [" + 23 + "] is Old, Stoped new features");

        }
        /// <summary>
        /// The host's dotted App.hostVersion is compared with 7.6.15 for MAC hosts or 7.6.21
        /// otherwise. For example, a non-MAC host at 7.6.20 compares as -1 and is skipped unless
        /// the product or hostOsType exceptions apply. A malformed version string makes the Version
        /// constructor throw; that is logged and nothing is sent.
        /// </summary>
        private void SendViewer_OSType()
        {
            try
            {
                Version reqVersion = new Version(App.ISHostMAC ? "7.6.15" : "7.6.21");
                Version hostVersion = new Version(App.hostVersion);
                int result = hostVersion.CompareTo(reqVersion);
                RPCFTLog.WriteLogFile("Sent OS type " + hostVersion + " " + reqVersion);
                if (result >= 0 || App.strProductname == "Helpdesk" || App.hostOsType == "6" || App.hostOsType == "4")
                {
                    byte[] sProtocol = new byte[1] { 0xE0 };
                    SocketCommunication.GetInstance.Send(sProtocol, 1, 0, false);
                    // Only the first byte of BitConverter's encoding of RPC_FT_V_OSTYPE is sent,
                    // which is the low-order byte on little-endian machines.
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(RPC_FT_V_OSTYPE), 1, 0, false);
                    RPCFTLog.WriteLogFile("Sent OS type");
                    byte[] byOSType = new byte[1];
                    SocketCommunication.GetInstance.Receive(ref byOSType, 1);
                    // This one-byte reply is stored in RPC_FT_H_OSTYPE. SendFTLogSessionID later
                    // reads it to decide how to treat the length field it receives.
                    RPC_FT_H_OSTYPE = byOSType[0];
                    RPCFTLog.WriteLogFile("OS type Received : " + RPC_FT_H_OSTYPE);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewer_OSType : " + ex);
            }
        }
        /// <summary>
        /// Sends code 0xEF followed by one byte and reads no reply. hostOsType "1" receives the raw
        /// OS version code. Other hosts get 1 when the code is at least 10, else 0. For example,
        /// code 10 sent to hostOsType "2" becomes 1.
        /// </summary>
        private void SendViewerOSVersion()
        {
            try
            {
                byte OSVersion = (byte)App.OSVersionCode();
                byte[] SendCode = new byte[1];
                byte[] valueToSent = new byte[1];
                SendCode[0] = 0xEF; // 239
                if (App.hostOsType == "1")
                {
                    valueToSent[0] = OSVersion;
                }
                else if (OSVersion >= 10)
                {
                    valueToSent[0] = 1;
                }
                else
                {
                    valueToSent[0] = 0;
                }
                SocketCommunication.GetInstance.Send(SendCode, 1, 0, false);
                SocketCommunication.GetInstance.Send(valueToSent, 1, 0, false);
                RPCFTLog.WriteLogFile("Sent Viewer OS: " + OSVersion + ", value sent : " + valueToSent[0] + ", hostOsType : " + App.hostOsType);
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendViewerOSVersion : " + ex.ToString());
            }
        }
        /// <summary>
        /// Sets App.iMaxFilePathLength from hostOsType and returns it. For hostOsType "1" it also
        /// depends on the host version: 248 up to version 13, 32767 above that. A type not listed
        /// here returns whatever value the field already held.
        /// </summary>
        private int GetMaxfilepathLen()
        {
            if (App.hostOsType == "1")
            {
                if (App.m_iFTHostVersion <= 13)
                {
                    App.iMaxFilePathLength = 248;
                }
                else
                {
                    App.iMaxFilePathLength = 32767;
                }
            }
            if (App.hostOsType == "2")
            {
                App.iMaxFilePathLength = 1024;
            }
            if (App.hostOsType == "3")
            {
                App.iMaxFilePathLength = 1024;
            }
            if (App.hostOsType == "4")
            {
                App.iMaxFilePathLength = 248;
            }
            if (App.hostOsType == "6")
            {
                App.iMaxFilePathLength = 4096;
            }
            return App.iMaxFilePathLength;
        }
        /// <summary>
        /// Only connType 1 or 2 send code 233. The reply is a four-byte length, passed through
        /// SwapInt32 unless RPC_FT_H_OSTYPE is 7, followed by that many UTF-8 bytes. These are
        /// written to RPCSettings.ini as FTSessionID under the host MAC id section. A length of
        /// zero or less reads nothing more.
        /// </summary>
        private void SendFTLogSessionID()// Protocol 233
        {
            if (App.connType == 2 || App.connType == 1)
            {
                byte[] sProtocol = new byte[1] { 233 };
                SocketCommunication.GetInstance.Send(sProtocol, 1, 0, false);
                RPCFTLog.WriteLogFile("Sent Session Id Protocol");

                string ssIDResult = string.Empty;
                int iIDlength = 0;
                byte[] bssIDlen = new byte[4];
                SocketCommunication.GetInstance.Receive(ref bssIDlen, 4);
                iIDlength = BitConverter.ToInt32(bssIDlen, 0);
                if (RPC_FT_H_OSTYPE != 7)
                {
                    iIDlength = SwapInt32(iIDlength);
                }
                RPCFTLog.WriteLogFile("Receive Session Id Len: " + iIDlength);

                if (iIDlength > 0)
                {
                    byte[] bssIDString = new byte[iIDlength];
                    SocketCommunication.GetInstance.Receive(ref bssIDString, iIDlength);
                    ssIDResult = System.Text.Encoding.UTF8.GetString(bssIDString, 0, iIDlength);
                    RPCFTLog.WriteLogFile("Receive Session Id: " + ssIDResult);

                    IniFile IniFrnc = new IniFile("RPCSettings.ini");
                    IniFrnc.Write("FTSessionID", ssIDResult, App.hostMacID);
                }
                else
                {
                    RPCFTLog.WriteLogFile("Receive Session Id: { Host didn't send the Session ID } ");
                }
            }
        }

        /// <summary>
        /// Enables the remote home, up and new-folder buttons and disables delete on the UI thread.
        /// It then sends code 91, a four-byte byte count and the UTF-8 path, and returns true only
        /// when the host replies with 92. Any other reply or a receive error returns false.
        /// </summary>
        private bool SendInitialPath(string sPath)
        {

            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RemoteHome.IsEnabled = RemoteFolderUp.IsEnabled = RightTopPanelCreateNewFolderBtn.IsEnabled = true;
                    RemoteHome.Opacity = RemoteFolderUp.Opacity = RightTopPanelCreateNewFolderBtn.Opacity = 1;
                    RightTopPanelDeleteBtn.IsEnabled = false;
                    RightTopPanelDeleteBtn.Opacity = 0.5;
                }));
                try
                {
                    byte[] sProtocol = new byte[] { 91 };

                    RPCFTLog.WriteLogFile("JALVERA_FT_SEND_INITIALPATH : 91");

                    byte[] sPathInBytes = System.Text.Encoding.UTF8.GetBytes(sPath);
                    // The prefix counts UTF-8 bytes, not characters, and is sent without
                    // SwapInt32. For example, a path of four characters ending in "é" yields a
                    // prefix of 5.
                    byte[] dStartRange = BitConverter.GetBytes(sPathInBytes.Length);

                    SocketCommunication.GetInstance.Send(sProtocol, sProtocol.Length, 0, false);
                    SocketCommunication.GetInstance.Send(dStartRange, dStartRange.Length, 0, false);
                    SocketCommunication.GetInstance.Send(sPathInBytes, sPathInBytes.Length, 0, false);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("FT-Initiator : Exception SendInitialPath : " + ex);
                }

                // A failure during the sends above is only logged, and the method still waits here
                // for the four-byte status.
                byte[] iResultVal = new byte[4];
                SocketCommunication.GetInstance.Receive(ref iResultVal, 4);
                int iPathStatus = BitConverter.ToInt32(iResultVal, 0);
                RPCFTLog.WriteLogFile("JALVERA_FT_SEND_INITIALPATH Ack : " + iPathStatus);
                if (iPathStatus == 92)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendInitialPath : [" + ex.ToString() + "]");
                return false;
            }
        }   
        /// <summary>
        /// Runs on its own thread. It reads the file list, sends code 0x60 with a four-byte file
        /// count, then waits for the remote user's answer. An answer of 1 is followed by a
        /// length-prefixed download path and starts the upload; 0 marks the request as declined or
        /// timed out; other values change nothing. A failure reconnects on this same thread.
        /// </summary>
        private void SendToFunctionality()
        {
            try
            {
                RPCFTLog.WriteLogFile("SendTo -> SendToFunctionality Started : 96 Protocol");

                int nFileCount = 0;
                List<string> lstFiles = new List<string>();

                try
                {
                    // App.SendToCounter selects which SendToFiles JSON to read. If reading or
                    // parsing fails, the count stays 0 and an empty list is used, so the request
                    // still goes out with count 0.
                    string jsonText = File.ReadAllText(System.IO.Path.Combine(App.dataPath, string.Format("SendToFiles{0}.json", App.SendToCounter)));
                    lstFiles = JsonConvert.DeserializeObject<List<string>>(jsonText);
                    nFileCount = lstFiles.Count;
                    RPCFTLog.WriteLogFile(string.Format("SendTo -> FileCount : {0}", nFileCount));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - SendToFunctionality : Deserializing the Json : " + ex.ToString());
                }

                try
                {
                    byte[] sProtocol = new byte[1] { 0x60 }; // 96

                    SocketCommunication.GetInstance.Send(sProtocol, 1, 0, false);

                    // For example, a JSON of ["a.txt","b.txt"] gives a count of 2, sent as the
                    // four bytes 02 00 00 00.
                    byte[] nFileSize = BitConverter.GetBytes(nFileCount);

                    SocketCommunication.GetInstance.Send(nFileSize, 4, 0, false);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - SendToFunctionality [ Send 96 ] : " + ex.ToString());
                }

                // Status 0 is shown only on a first attempt; a resend after reconnection while
                // still waiting leaves the popup text as it is.
                if (!_sendToStatus_IsWaitingFrAck)
                    sendToPopup.UpdateStatusText(0, 0);

                RPCFTLog.WriteLogFile("SendTo -> Waiting for remote user to accept the request");
                // The flag is set before the blocking receive and cleared only after an answer
                // arrives. If the receive throws, it stays true. ProtocolExchange then relaunches
                // this thread on reconnection, and SendEnableSendToFlag reports 0.
                _sendToStatus_IsWaitingFrAck = true;
                byte[] b95iAck = new byte[4];
                SocketCommunication.GetInstance.Receive(ref b95iAck, 4, -1);
                int iAck = BitConverter.ToInt32(b95iAck, 0);
                RPCFTLog.WriteLogFile(string.Format("SendTo -> Received iAck : {0}", iAck));
                _sendToStatus_IsWaitingFrAck = false;
                if (iAck == 1)
                {
                    RPCFTLog.WriteLogFile("SendTo -> Remote user accepted the request");
                    byte[] b95DowPathLen = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref b95DowPathLen, 4);
                    int iDowPathLen = BitConverter.ToInt32(b95DowPathLen, 0);
                    byte[] b95DowPath = new byte[iDowPathLen];
                    SocketCommunication.GetInstance.Receive(ref b95DowPath, iDowPathLen);
                    string sDowPath = System.Text.Encoding.UTF8.GetString(b95DowPath, 0, iDowPathLen);
                    // The host's path is passed through WindowsPath before SendSelectedFileToHost
                    // uses it as the remote destination.
                    sDowPath = WindowsPath(sDowPath);
                    RPCFTLog.WriteLogFile("SendTo -> Received RemoteDownloadPath : " + sDowPath);
                    sendToPopup.UpdateStatusText(1, 0);
                    SendSelectedFileToHost(sDowPath, lstFiles);
                }
                else if (iAck == 0)
                {
                    RPCFTLog.WriteLogFile("SendTo -> Remote user Declined / TimeOut the request");
                    sendToPopup.UpdateStatusText(2, 0);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - SendToFunctionality [ Send 95 ] : " + ex.ToString() + " ");
                InitiateReconnection("SendTo", 0, "Disconnection on host end");
            }
        }
        /// <summary>
        /// Sends code 0x5F and a four-byte value. On a first connection it sends 0, and on a
        /// reconnection with a request still awaiting an answer it also sends 0. On a reconnection
        /// after the answer it sends 1 followed by the file count read again from the same JSON. If
        /// that read fails, the error is logged and no count follows.
        /// </summary>
        private void SendEnableSendToFlag(bool isReconnection)
        {
            try
            {
                byte[] sProtocol = new byte[1] { 0x5F }; // 95
                SocketCommunication.GetInstance.Send(sProtocol, 1, 0, false);
                RPCFTLog.WriteLogFile(string.Format("SendTo -> SendEnableSendToFlag : 95 Protocol | isReconnection : {0} ", isReconnection));
                int ack = isReconnection ? 1 : 0;
                if (_sendToStatus_IsWaitingFrAck)
                    ack = 0;
                SendAcknowledgment(ack);
                if (isReconnection && !_sendToStatus_IsWaitingFrAck)
                {
                    try
                    {
                        string jsonText = File.ReadAllText(System.IO.Path.Combine(App.dataPath, string.Format("SendToFiles{0}.json", App.SendToCounter)));
                        var lstFiles = JsonConvert.DeserializeObject<List<string>>(jsonText);
                        byte[] bFileCount = BitConverter.GetBytes(lstFiles.Count);
                        SocketCommunication.GetInstance.Send(bFileCount, 4, 0, false);
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - SendToFunctionality : Send Total File Count : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - SendEnableSendToFlag [ Send 96 ] : " + ex.ToString() + " ");
            }
        }
        /// <summary>
        /// Writes the value as four bytes in BitConverter order; a send failure is only logged.
        /// </summary>
        private void SendAcknowledgment(int iAck)
        {
            try
            {
                byte[] b96iAck = BitConverter.GetBytes(iAck);
                SocketCommunication.GetInstance.Send(b96iAck, 4, 0, false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendAcknowledgment : " + ex.ToString());
            }
        }
        /// <summary>
        /// The name comes from the "Assignme" key under the hostdesc section of RPCSettings.ini
        /// when the product is "Helpdesk", and from the machine name otherwise. It is sent only
        /// when the host version is at least 1. An empty value and the command-line module both
        /// fall back to the machine name. The message is code 0x5A, then the UTF-8 byte count
        /// passed through SwapInt32, then the bytes.
        /// </summary>
        private void SendViewerName()
        {
            try
            {
                IniFile jalveraIni = new IniFile("RPCSettings.ini");
                string sViewerName = string.Empty;
                if (App.strProductname == "Helpdesk")
                    sViewerName = jalveraIni.Read("Assignme", App.hostdesc);
                else
                    sViewerName = Environment.MachineName;

                if (App.m_iFTHostVersion >= 1)
                {
                    if (string.IsNullOrEmpty(sViewerName))
                    {
                        sViewerName = Environment.MachineName;
                    }

                    if (App.ViewerModule == ModuleType.CommandLine)
                        sViewerName = Environment.MachineName;
                    byte[] sProtocol = new byte[1] { 0x5A }; // 90
                    byte[] sNameinBytes = Encoding.UTF8.GetBytes(sViewerName);
                    byte[] dStartRange = BitConverter.GetBytes(SwapInt32(sNameinBytes.Length));

                    SocketCommunication.GetInstance.Send(sProtocol, sProtocol.Length, 0, false);
                    SocketCommunication.GetInstance.Send(dStartRange, dStartRange.Length, 0, false);
                    SocketCommunication.GetInstance.Send(sNameinBytes, sNameinBytes.Length, 0, false);

                    RPCFTLog.WriteLogFile("FT-Initiator : Sending Viewer Name : " + sViewerName);
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : ArgumentOutOfRangeException SendViewerName : " + ex);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewerName : " + ex);
            }
        }

        /// <summary>
        /// Lists the root "Computer" view and then removes the connecting overlay. ProtocolExchange
        /// passes false when a saved folder is about to be listed right after, so the root is not
        /// recorded as the previous path.
        /// </summary>
        private void PopulateComputerRemotePath(bool bUpdatePreviousPath = true)
        {
            PopulateRemoteFolders("Computer", true, bUpdatePreviousPath);
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
            {
                ConnectingGrid.Visibility = Visibility.Hidden;
                FTGrid.Opacity = 1;
                NormalFT.Opacity = 1;
            }));
        }

        /// <summary>
        /// Runs on a separate thread. When the latency check finds a long-distance pairing, it sets
        /// bLongRangeConnection and remembers the viewer's best proxy. It then sends a protocol-73
        /// JSON naming that proxy over webSock. The reply comes back through
        /// ReadStringWebSocketData into EvaluateLocalRemoteSpeed.
        /// </summary>
        private void  GetLocalRemoteBestProxy()
        {
            try
            {
                string sViewerBestProxy= string.Empty;
                if (IsViewerAndHostLongDistance(ref sViewerBestProxy))
                {
                    // Log this to register about the scenario to know how better we have to handle
                    RPCFTLog.WriteLogFile("Long Range Machine Connection - Only TCP");
                    bLongRangeConnection = true;
                    ViewerBestProxyForLongRange = sViewerBestProxy;
                    string message = JsonConvert.SerializeObject(new WebSockDataString { protocol = 73, information = sViewerBestProxy});
                    if (webSock != null)
                    {
                        webSock.SendData(message);
                        RPCFTLog.WriteLogFile("send request to get speed info : " + message);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Websocket is null, cannot send speed request");
                    }
                }
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetLocalRemoteBestProxy : " + ex.ToString());
            }
        }

        /// <summary>
        /// Switches App.BestViewerAndHostProxy to the proxy saved by GetLocalRemoteBestProxy only
        /// when both speeds are positive and the remote one exceeds 1.25 times the local one. For
        /// example, local 40 against remote 51 switches because 51 &gt; 50, but remote 50 does not.
        /// </summary>
        private void EvaluateLocalRemoteSpeed(string remoteSpeed)
        {
            try
            {
                if (string.IsNullOrEmpty(remoteSpeed))
                {
                    RPCFTLog.WriteLogFile("Remote speed info is empty");
                    return;
                }
                int iLocalSpeed = GetLocalInternetSpeed();
                // Text that does not parse as an int becomes 0, which rules out the switch.
                int iRemoteSpeed = int.TryParse(remoteSpeed, out int result) ? result : 0;
                
                RPCFTLog.WriteLogFile("Local Speed : " + iLocalSpeed + ", Remote Speed : " + iRemoteSpeed);
                if (iLocalSpeed > 0 && iRemoteSpeed > 0 && iRemoteSpeed > 1.25 * iLocalSpeed)
                {
                    App.BestViewerAndHostProxy = ViewerBestProxyForLongRange;
                    RPCFTLog.WriteLogFile("Viewer Best Proxy : " + App.BestViewerAndHostProxy);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EvaluateLocalRemoteSpeed : " + ex.ToString());
            }
        }

        /// <summary>
        /// Compares the host's proxy latency with five times the viewer's best latency. For
        /// example, a viewer best of 30 gives a threshold of 150: a host latency of 160 counts as
        /// long distance, 150 does not. With no usable viewer proxy or a latency of 0 or less, the
        /// result is false.
        /// </summary>
        private bool IsViewerAndHostLongDistance(ref string sViewerBestProxy)
        {
            bool bIsLongDistanceConn = false;
            try
            {
                int iViewerBestProxyLatency = 0;
                int iHostBestProxyLatency = 0;
                if (GetViewerBestProxy(ref sViewerBestProxy, ref iViewerBestProxyLatency) && !string.IsNullOrEmpty(sViewerBestProxy) && iViewerBestProxyLatency > 0)
                {
                    bool bHostProxyLatencyExists = false;
                    int iDistanceThreshold = 5 * iViewerBestProxyLatency;
                    // When the host proxy is not in the viewer's list, App.proxy is pinged with
                    // the threshold passed along. A failed ping alone marks the connection as long
                    // distance.
                    if (GetHostProxyLatencyFromViewer(ref iHostBestProxyLatency))
                    {
                        bHostProxyLatencyExists = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Host Proxy Doesn't exists in list");

                        string hostProxy = App.proxy;
                        if (PingProxyAndGetRTT(hostProxy, iDistanceThreshold, ref iHostBestProxyLatency))
                        {
                            bHostProxyLatencyExists = true;
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Ping Host Proxy Failed");
                            bIsLongDistanceConn = true;
                        }
                    }
                    if (bHostProxyLatencyExists && iHostBestProxyLatency > iDistanceThreshold)
                    {
                        bIsLongDistanceConn = true;
                    }
                }
                RPCFTLog.WriteLogFile("HostProxy : " + App.proxy + " : " + iHostBestProxyLatency + ", ViewerProxy : " + sViewerBestProxy + " : " + iViewerBestProxyLatency);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ IsViewerAndHostLongDistance : " + ex.ToString());
            }

            return bIsLongDistanceConn;
        }

        /// <summary>
        /// Parses the "pno" value in the RegSettings section of RPCSettings.ini as comma-separated
        /// name:latency pairs with optional quotes. It sorts them by latency and returns the first
        /// entry of the resulting dictionary. For example, "p1":40,"p2":25 gives p2 and 25. A pair
        /// without a colon, a repeated name or a non-integer latency throws, which is logged, and
        /// false is returned.
        /// </summary>
        private bool GetViewerBestProxy(ref string bestproxy, ref int latency)
        {
            bool retVal = false;
            try
            {
                IniFile jalveraIni = new IniFile("RPCSettings.ini");
                string proxyLatency = jalveraIni.Read("pno", "RegSettings");
                if (!string.IsNullOrEmpty(proxyLatency))
                {
                    var dictionary = proxyLatency.Split(',')
                                    .Select(pair => pair.Split(':'))
                                    .Where(keyValue => !string.IsNullOrEmpty(keyValue[0]) && !string.IsNullOrEmpty(keyValue[1])
                                    && !string.IsNullOrEmpty(keyValue[0].Trim('"')) && !string.IsNullOrEmpty(keyValue[1].Trim('"')))
                                    .ToDictionary(keyValue => keyValue[0].Trim('"'), keyValue => keyValue[1].Trim('"'))
                                    .Select(kvp => new { Key = kvp.Key, Value = int.Parse(kvp.Value) })
                                    .OrderBy(kvp => kvp.Value)
                                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                    // An empty dictionary leaves both ref arguments unchanged and returns false.
                    if (dictionary.Count > 0)
                    {
                        bestproxy = dictionary.First().Key;
                        latency = dictionary.First().Value;
                        retVal = true;
                    }
                }
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetViewerBestProxy : " + ex.ToString());
            }
            return retVal;
        }

    }
}
