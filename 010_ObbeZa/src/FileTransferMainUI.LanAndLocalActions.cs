/*
 * Handles the LAN side of the file-transfer window and its local (left-hand) file pane. After a
 * LAN socket connects, UpdateElementsPostLanConnection registers it with SocketCommunication, may
 * switch App.connType from a WebSocket type to the matching TCP type, and starts the
 * string-channel receive thread. For server connections it can also start a second listener for
 * the dual-engine channel. Shared state includes the LANMainSocket, LANDualSocket, LANStringSocket
 * and LANServerSocket fields, the ConnectedLanPorts list and RPCConstants.LeftSourcePath. The
 * local-pane handlers drive deletes, refreshes, keyboard navigation, type-ahead search and queuing
 * of viewer-to-host transfers through MultipleTransferQue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Input;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Drawing;
using Newtonsoft.Json;
using System.Collections;
using System.ComponentModel;
using System.Security;
using System.Management;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Media.Animation;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Converters;
using System.Runtime.InteropServices.WindowsRuntime;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Runs once a LAN socket is connected. For the FileTransfer module it registers
        /// LANMainSocket as the main socket, converts a WebSocket connection type to the matching
        /// TCP type for dynamic links, starts the string channel, closes the old web socket and
        /// sets IsLanConnSuccess. Any other module only sets the flag. Exceptions are logged, not
        /// rethrown, so a failure here can leave IsLanConnSuccess false.
        /// </summary>
        private void UpdateElementsPostLanConnection()
        {
            try
            {
                // Registered first so that the string-channel thread started below and other
                // SocketCommunication callers find the LAN socket already in place.
                SocketCommunication.GetInstance.SetSocketObject(LANMainSocket);

                RPCFTLog.WriteLogFile("Lan Connection Success ConnType : " + App.connType.ToString());

                if (App.ViewerModule == ModuleType.FileTransfer)
                {
                    // Dynamic server and client links replace an existing web-socket session. The
                    // connection type is moved to the TCP variant so that later checks such as
                    // StartDualEngineLANConnection's port choice see a TCP type.
                    if(lanConnectionType == LanConnectionType.dynamicserver || lanConnectionType == LanConnectionType.dynamicclient)
                    {
                        if (App.connType == (int)ConnType.WEBSOCKET)
                        {
                            App.connType = (int)ConnType.TCP;
                            RPCFTLog.WriteLogFile("Dynamic Lan Connection Viewer TCP to LAN");
                        }
                        else if (App.connType == (int)ConnType.WEBSOCKET_SUITE)
                        {
                            App.connType = (int)ConnType.TCP_SUITE;
                            RPCFTLog.WriteLogFile("Dynamic Lan Connection Suite TCP to LAN");
                        }
                        RPCFTLog.WriteLogFile("Dynamic Lan Connection Success ConnType : " + App.connType.ToString());
                    }
                    // Only the server path restores full grid opacity, marshalled to the UI thread
                    // because this method can run off it.
                    if(lanConnectionType == LanConnectionType.server)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                        {
                            FTGrid.Opacity = 1;
                        });
                    }
                    // Starts the string channel before the web socket is closed, so the
                    // replacement channel is already receiving when the old one goes away.
                    LaunchMainChannelStringThread();
                    if(lanConnectionType == LanConnectionType.dynamicserver || lanConnectionType == LanConnectionType.dynamicclient)
                    {
                        // The 100 ms pauses before and after closing the web socket space the
                        // close away from the thread start and from setting IsLanConnSuccess.
                        // Errors from CloseConnection are ignored so the flag is still set.
                        Thread.Sleep(100);
                        try
                        {
                            if (webSock != null)
                            {
                                webSock.CloseConnection();
                            }
                        }
                        catch (Exception e) { }
                        Thread.Sleep(100);
                    }
                    IsLanConnSuccess = true;   
                    // A second socket is opened only when this side is the LAN server, the host
                    // version passes the dual-engine check, and multiple-transfer mode is off.
                    if(lanConnectionType == LanConnectionType.server && VersionCheckForDualEngine() >= 0 && !App.bSupportMultipleFT)
                    {
                        RPCFTLog.WriteLogFile("Launch Second Lan Connection For Dual Engine Thread");
                        // The listener runs on its own STA thread because
                        // StartDualEngineLANConnection blocks in Accept until the host connects.
                        Thread threadOpen = new Thread(delegate ()
                        {
                            StartDualEngineLANConnection();
                        });
                        threadOpen.SetApartmentState(ApartmentState.STA);
                        threadOpen.Start();
                    }
                }
                else
                {
                    IsLanConnSuccess = true;
                }             
                
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateElementsPostLanConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends a single byte with value 68 on LANMainSocket and waits up to 1000 ms for one byte
        /// back. It returns true only if the received byte is also 68. On a timeout, a closed
        /// connection or any socket exception it logs and returns false.
        /// </summary>
        private bool ValidateLanConnectionWithHost()
        {
            try
            {
                byte[] dummy = new byte[1];
                dummy[0] = Convert.ToByte(68);
                LANMainSocket.Send(dummy, 1, SocketFlags.None);
                // The timeout is set after the send, so it only limits the wait for the reply and
                // stays on the socket for later receives.
                LANMainSocket.ReceiveTimeout = 1000;
                int totalData = 1;
                int readData = totalData;
                byte[] bData = new byte[totalData];
                // The loop reads into bData until readData reaches zero, stops on a zero or
                // negative receive count, and reads only once for this one-byte buffer. If nothing
                // arrives, bData[0] keeps its default of 0 and the check below fails.
                do
                {
                    int curPendSize = totalData - readData;
                    if (curPendSize < 0)
                        break;
                    int Size = 0;
                    Size = LANMainSocket.Receive(bData, curPendSize, readData, SocketFlags.None);
                    if (Size <= 0)
                        break;
                    readData -= Size;
                } while (readData > 0);

                if(bData[0] == 68)
                {
                    RPCFTLog.WriteLogFile("Lan Connection Success and Validation Success");
                    return true;
                }                
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ValidateLanConnectionWithHost : " + ex.ToString());
            }
            RPCFTLog.WriteLogFile("Lan Connection Success But Validation Failed");
            return false;
        }

        /// <summary>
        /// Opens the second, dual-engine LAN channel as a one-shot server. It listens on a port
        /// offset from App.port, accepts exactly one connection, closes the listener and hands the
        /// accepted socket to SocketCommunication as the second socket. All exceptions, including
        /// bind failures when the port is taken, are logged and swallowed.
        /// </summary>
        public void StartDualEngineLANConnection()
        {
            try
            {
                // The offset depends on the connection type. With App.port = 5000 a TCP link
                // listens on 5022 and a TCP_SUITE link on 5010. For any other type the port stays
                // 0, which lets the operating system choose a free port.
                int freePortForLAN = 0;
                if (App.connType == (int)ConnType.TCP)
                {
                    freePortForLAN = App.port + 22;
                }
                else if(App.connType == (int)ConnType.TCP_SUITE)
                {
                    freePortForLAN = App.port + 10;
                }
                RPCFTLog.WriteLogFile("Start Lan Dual Engine Lan Connection Port : " + freePortForLAN.ToString());

                // This local listener shadows the LANMainSocket field, so the main connection
                // socket is not touched here.
                Socket LANMainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);

                if (LANMainSocket != null)
                {
                    IPEndPoint ServerEndPoint = new IPEndPoint(IPAddress.Any, freePortForLAN);
                    LANMainSocket.Bind(ServerEndPoint);

                    LANMainSocket.Listen(10);

                    {
                        // Accept blocks this thread until the host connects. Closing the listener
                        // right after means only one dual connection is ever taken per call.
                        LANDualSocket = LANMainSocket.Accept();
                        LANMainSocket.Close();
                        RPCFTLog.WriteLogFile("Dual Engine Lan Connection Status : " + LANDualSocket.Connected.ToString());
                        SocketCommunication.GetInstance.SetSocketSecondObject(LANDualSocket);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartDualEngineLANConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Keep-alive loop for the main LAN socket. It first waits WAIT_20_SECONDS, then while the
        /// FT UI is open it sends a one-byte value of 171 each interval, but only when the main
        /// channel is reported free so it never interleaves with other traffic. The loop ends when
        /// the LAN socket is no longer connected, when the UI closes, or on the first exception.
        /// </summary>
        public void DummyThreadForLAN1()
        {
            try
            {
                Thread.Sleep(WAIT_20_SECONDS);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        if (App.GetIsWebSocketFree((int)Sock.MAIN) == true)
                        {
                            if (SocketCommunication.GetInstance.CheckIfLanSock1Connected())
                            {
                                byte[] dummy = new byte[1];
                                dummy[0] = 171;
                                SocketCommunication.GetInstance.Send(dummy, 1, (int)Sock.MAIN, false);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Main Lansocket is disconnected so break");
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ DummyThreadForLAN1 : " + ex.ToString());
                        break;
                    }
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFileWSstring("IsLanSocket1Free : " + App.GetIsWebSocketFree((int)Sock.MAIN).ToString());
                    }
                    Thread.Sleep(WAIT_20_SECONDS);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Scans ports from 25100 up to 27099 and returns the first one that has no active TCP
        /// listener on this machine and is not already in ConnectedLanPorts. The chosen port is
        /// recorded so the next call skips it. For example, if 25100 is listening and 25101 was
        /// handed out before, 25102 is returned. If every port in the range is taken, 0 is returned
        /// and 0 is still added to the list.
        /// </summary>
        private int GetOpenPort()
        {
            int PORT_START_RANGE = 25100;
            int PORT_END_RANGE = 27100;

            var properties = IPGlobalProperties.GetIPGlobalProperties();
            List<int> existingPorts = properties.GetActiveTcpListeners().Select(p => p.Port).ToList();

            int portTobeReturned = 0;
            for (int i = PORT_START_RANGE; i < PORT_END_RANGE; i++)
            {
                if (!existingPorts.Contains(i) && !ConnectedLanPorts.Contains(i))
                {
                    portTobeReturned = i;
                    break;
                }
            }

            ConnectedLanPorts.Add(portTobeReturned);

            return portTobeReturned;
        }

        /// <summary>
        /// Builds the HostDiscovery record sent to the host for a LAN session on freePortForLAN.
        /// Fields that older hosts cannot handle are filled only when the matching version check
        /// returns zero or more. Otherwise they keep their default values: local IP and email,
        /// proxy topic and token, and viewer descriptor. FirstName is read from the General
        /// Settings section of RPCSettings.ini each time this is called.
        /// </summary>
        private HostDiscovery GetFTLanStruct(int freePortForLAN, string localIp)
        {
            HostDiscovery hostDiscovery = new HostDiscovery();
            IniFile ini = new IniFile("RPCSettings.ini");
            hostDiscovery.m_hostDesc = App.hostMacID;
            hostDiscovery.m_hostIP = string.Empty;
            hostDiscovery.m_msgType = 1;
            hostDiscovery.m_userName = App.username;
            // The port goes through htonl before being stored, unlike the other integer fields.
            hostDiscovery.m_port = htonl(freePortForLAN);
            hostDiscovery.m_ViewerType = 2;
            string firstName = ini.Read("FirstName", "General Settings");
            string LoginMailId = App.ViewerEmailAddress;
            hostDiscovery.m_firstName = firstName;
            hostDiscovery.m_hostOsname = App.hostOSUser;
            hostDiscovery.m_hostOspass = App.hostOSPass;
            // The allow/deny and reconnect flags are always set to either ENABLE or DISABLE, so
            // the host receives an explicit value whatever its version.
            if (VersionCheckForAllowDeny() >= 0)
            {
                hostDiscovery.m_allowDenySupport = (int)EnableDisableOption.ENABLE;
            }
            else
            {
                hostDiscovery.m_allowDenySupport = (int)EnableDisableOption.DISABLE;
            }
            if (App.SuiteReconnect)
            {
                hostDiscovery.m_reconnect = (int)EnableDisableOption.ENABLE;
            }
            else
            {
                hostDiscovery.m_reconnect = (int)EnableDisableOption.DISABLE;
            }
            hostDiscovery.m_WinAutoLogin = 0;
            if(VersionCheckForSessionId() >= 0)
            {
                hostDiscovery.m_LocalIP = localIp;
                hostDiscovery.m_EmailID = LoginMailId;
            }
            if(VersionCheckForLanValidation() >= 0)
            {
                hostDiscovery.m_proxyTopic = App.proxyTopic;
                hostDiscovery.m_viewerToken = App.token;
            }
            if(VersionCheckForManyToOne() >= 0)
            {
                hostDiscovery.m_viewer_u_desc = App.viewermacid;
            }
            // The messages label the host OS fields, but the values written are the allow/deny and
            // reconnect flags.
            RPCFTLog.WriteLogFile("hostDiscovery.m_hostOsname: " + hostDiscovery.m_allowDenySupport.ToString());
            RPCFTLog.WriteLogFile("hostDiscovery.m_hostOspass: " + hostDiscovery.m_reconnect.ToString());
            
            return hostDiscovery;
        }

        /// <summary>
        /// Converts a value into its unmanaged byte layout. Marshal.SizeOf gives the native size,
        /// the value is marshalled into a temporary HGlobal block, and the block is copied into a
        /// managed array and freed. obj must be a type that Marshal can lay out. A null obj throws
        /// at GetType. If StructureToPtr or Copy throws, the block is not freed.
        /// </summary>
        public byte[] Serialize(Object obj)
        {
            Type objType = obj.GetType();
            int size = System.Runtime.InteropServices.Marshal.SizeOf(obj);
            IntPtr Buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            System.Runtime.InteropServices.Marshal.StructureToPtr(obj, Buffer, false);
            byte[] destByte = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(Buffer, destByte, 0, size);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(Buffer);
            return destByte;
        }

        /// <summary>
        /// Sets a 20-second send timeout and a 25-second receive timeout. The receive limit is
        /// longer than the send limit, and both replace any earlier values such as the 1000 ms set
        /// during validation.
        /// </summary>
        public void SetTimeoutForSocket(Socket sock)
        {
            sock.SendTimeout = 20000;
            sock.ReceiveTimeout = 25000;
        }

        /// <summary>
        /// Aborts the suite LAN thread only if it exists and is still running. Any exception from
        /// Abort is swallowed, so callers can invoke this without checking the thread state.
        /// </summary>
        private void AbortSuiteFTLanThread()
        {
            try
            {
                if (SuiteFTLanThread != null && SuiteFTLanThread.IsAlive)
                {
                    SuiteFTLanThread.Abort();
                }
            }
            catch (Exception ex) { }
        }

        #region For Main Channel Data

        /// <summary>
        /// Aborts any running string-channel thread before starting a new one, so at most one
        /// ReceiveForStringChannel loop reads the channel after a reconnect.
        /// </summary>
        private void LaunchMainChannelStringThread()
        {
            AbortMainChannelStringThread();
            StartMainChannelStringThread();
        }

        private void AbortMainChannelStringThread()
        {
            try
            {
                if (MainChannelStringThread != null && MainChannelStringThread.IsAlive)
                {
                    MainChannelStringThread.Abort();
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Creates a new STA thread that runs ReceiveForStringChannel and stores it in
        /// MainChannelStringThread, so the next LaunchMainChannelStringThread call can find and
        /// abort it.
        /// </summary>
        private void StartMainChannelStringThread()
        {
            MainChannelStringThread = new Thread(delegate ()
            {
                ReceiveForStringChannel();
            });

            MainChannelStringThread.SetApartmentState(ApartmentState.STA);
            MainChannelStringThread.Start();
            RPCFTLog.WriteLogFile("Launched Main Channel String Connection Thread");
        }
        #endregion

        /// <summary>
        /// Shuts down both directions, then closes the LAN server socket. Exceptions such as a
        /// socket that is not connected are ignored. The field is nulled even when closing fails,
        /// so repeated calls do nothing. The three Close methods below follow the same pattern for
        /// their own sockets.
        /// </summary>
        private void CloseLanServerIfRunning()
        {
            try
            {
                if (LANServerSocket != null)
                {
                    LANServerSocket.Shutdown(SocketShutdown.Both);
                    LANServerSocket.Close();
                }
            }
            catch (Exception ex) { }
            LANServerSocket = null;
        }

        private void CloseLanMainSocketIfRunning()
        {
            try
            {
                if (LANMainSocket != null)
                {   
                    LANMainSocket.Shutdown(SocketShutdown.Both);
                    LANMainSocket.Close();
                }
            }
            catch (Exception ex) { }
            LANMainSocket = null;
        }

        private void CloseLANStringSocketIfRunning()
        {
            try
            {
                if (LANStringSocket != null)
                {
                    LANStringSocket.Shutdown(SocketShutdown.Both);
                    LANStringSocket.Close();
                }
            }
            catch (Exception ex) { }
            LANStringSocket = null;
        }

        private void CloseLANDualSocketIfRunning()
        {
            try
            {
                if (LANDualSocket != null)
                {
                    LANDualSocket.Shutdown(SocketShutdown.Both);
                    LANDualSocket.Close();
                }
            }
            catch (Exception ex) { }
            LANDualSocket = null;
        }

        #region Left-Host PC

        /// <summary>
        /// Deletes the items selected in the local pane after a Yes/No confirmation. The "Computer"
        /// root view, which lists drives, is refused with a message, and nothing happens without a
        /// current context item or a selection. The actual deletion runs on a background thread,
        /// and the grid is re-sorted on the UI thread afterwards.
        /// </summary>
        private void LeftDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RPCConstants.LeftSourcePath == "Computer")
                {
                    CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_Couldnotdeletefolderfile, (int)MessageOption.Show_Ok,
                string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                    return;
                }

                if (LeftCurrentContextItem == null)
                {
                    RPCFTLog.WriteLogFile("LeftCurrentContextItem is null @ LeftDelete_Click");
                    return;
                }

                if (LeftFolderListing.SelectedItems != null && LeftFolderListing.SelectedItems.Count > 0)
                {
                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders,
                        (int)MessageOption.Show_Yes_No, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name)))
                    {
                        // The wait cursor is set here on the UI thread and is not reset in this
                        // method.
                        Mouse.OverrideCursor = Cursors.Wait;

                        // The selection is copied into a plain list before the worker thread
                        // starts, so the thread does not read the grid's SelectedItems collection
                        // off the UI thread.
                        List<FolderItem> SelectedItemForDelete = new List<FolderItem>();
                        IList items = (IList)LeftFolderListing.SelectedItems;
                        SelectedItemForDelete = items.Cast<FolderItem>().ToList();
                        if (SelectedItemForDelete != null && SelectedItemForDelete.Count > 0)
                        {
                            Thread thread = new Thread(delegate ()
                            {
                                DeleteLocalItems(SelectedItemForDelete);

                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (_lastSortedColumn != null)
                                    {
                                        // Re-applies the last column sort because DeleteLocalItems
                                        // reloads the listing, and the reload can come back in a
                                        // different order.
                                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                                    }
                                }));
                            });

                            thread.SetApartmentState(ApartmentState.STA);
                            thread.Start();
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftDelete_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Deletes each given file or folder through LongFilePathHandler, reports the result in the
        /// progress line, the transfer log and a message box, and then reloads the current local
        /// folder. A path that no longer exists leaves delSuccess true and counts as deleted.
        /// Despite its name, sucessCount counts failures.
        /// </summary>
        private void DeleteLocalItems(List<FolderItem> SelectedItemForDelete)
        {
            try
            {
                FolderItem SelectedItemForDeleteFI = null;
                // Item-specific log text is used only when exactly one item was selected. With
                // several items the messages stay generic.
                if (SelectedItemForDelete.Count == 1)
                {
                    SelectedItemForDeleteFI = SelectedItemForDelete[0];
                }

                int sucessCount = 0;
                string msg = String.Empty;

                PathStatus pathStatus;

                foreach (FolderItem item in SelectedItemForDelete)
                {
                    bool delSuccess = true;
                    try
                    {
                        pathStatus = LongFilePathHandler.LongPathFileStatus(item.Path, out msg);

                        if (item.isFolder)
                        {
                            if (pathStatus == PathStatus.DirectoryExists)
                            {
                                delSuccess = LongFilePathHandler.DeleteLongPathDirectory(item.Path, true, out msg);
                            }
                        }
                        else
                        {
                            if (pathStatus == PathStatus.FileExists)
                            {
                                delSuccess = LongFilePathHandler.DeleteFile(item.Path, out msg);
                            }
                        }

                        // A failed delete and an exception both add one to the failure count, so
                        // one bad item does not stop the rest.
                        if (!delSuccess)
                        {
                            sucessCount = sucessCount + 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        sucessCount = sucessCount + 1;
                        RPCFTLog.WriteLogFile("Exeception in DeleteLocalItems 1 " + ex.ToString());
                    }
                }

                if (sucessCount > 0)
                {
                    string sMsgError = string.Empty;
                    // With one failure out of three selected items, SelectedItemForDeleteFI is
                    // null because the selection held more than one item, so the generic "Item
                    // could not be deleted" branch is taken.
                    if (sucessCount == 1)
                    {
                        UpdateProgress(Properties.strings.Text_Couldnotdeletefolderfile, COUNT_ZERO);
                        if (SelectedItemForDeleteFI != null)
                        {
                            if (SelectedItemForDeleteFI.isFolder)
                            {
                                UpdateMultipleTransferLogsUI("Folder path " + SelectedItemForDeleteFI.Path + " could not be deleted from local computer");
                                sMsgError = "Could not delete the folder";
                            }
                            else
                            {
                                UpdateMultipleTransferLogsUI("File path " + SelectedItemForDeleteFI.Path + " could not be deleted from local computer");
                                sMsgError = "Could not delete the file";
                            }
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("Item could not be deleted from local computer");
                            sMsgError = Properties.strings.Text_Couldnotdeletefolderfile;
                        }
                    }
                    else
                    {
                        UpdateProgress(Properties.strings.Text_Couldnotdeletefoldersfiles, 0);
                        UpdateMultipleTransferLogsUI("Items could not be deleted from local computer");
                        sMsgError = Properties.strings.Text_Couldnotdeletefolderfile;
                    }
                    // The message box is marshalled to the UI thread because this method runs on
                    // the worker thread started by LeftDelete_Click.
                    if (!string.IsNullOrEmpty(sMsgError))
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, sMsgError, (int)MessageOption.Show_Ok, "");
                        });
                    }
                }
                else
                {
                    if (SelectedItemForDelete.Count > 1)
                    {
                        UpdateProgress(Properties.strings.Text_foldersfilesdeletedsucessfully, 0);
                    }
                    else
                    {
                        UpdateProgress(Properties.strings.Text_folderfiledeletedsucessfully, 0);
                    }

                    if (SelectedItemForDeleteFI != null)
                    {
                        if (SelectedItemForDeleteFI.isFolder)
                        {
                            UpdateMultipleTransferLogsUI("Folder path " + SelectedItemForDeleteFI.Path + " deleted from local computer");
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("File path " + SelectedItemForDeleteFI.Path + " deleted from local computer");
                        }
                    }
                    else
                    {
                        UpdateMultipleTransferLogsUI("Items deleted from local computer");
                    }
                }

                // The listing is reloaded after both success and failure so the pane matches the
                // disk.
                LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);

                
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ DeleteLocalItems : " + ex.ToString());
            }
        }

        #endregion

        #region Delete Sender Button
        /// <summary>
        /// Shows the hand cursor over the delete button unless the window is showing the wait
        /// cursor, so hovering does not hide a busy state.
        /// </summary>
        private void LeftTopPanelDeleteBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LeftTopPanelDeleteBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
#endregion

        /// <summary>
        /// Queues a viewer-to-host transfer of the selected local items into the current remote
        /// folder. The source and destination must both be real folders, not empty, the root "\" or
        /// the "Computer" view. The request is sent as a MultipleSelectedJson message through
        /// MultipleTransferQue, and a null sender marks it as coming from drag and drop.
        /// </summary>
        private void ViewerToHost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RPCConstants.LeftSourcePath != "\\" && RPCConstants.LeftSourcePath.TrimEnd('\\') != "Computer" && RPCConstants.LeftSourcePath != "")
                {
                    if (RPCConstants.RightSourcePath != "" && RPCConstants.RightSourcePath.TrimEnd('\\') != "Computer" && RPCConstants.RightSourcePath != "\\")
                    {
                        if (!(LeftFolderListing.SelectedItems.Count == 0))
                        {
                            // TransferIndex is increased on every attempt, but the message carries
                            // it only when multiple transfers are supported. Otherwise the index
                            // sent is 0.
                            TransferIndex = TransferIndex + 1;

                            RPCFTLog.WriteLogFile("ViewerToHost_Click : " + TransferIndex.ToString());

                            int transferIndex = 0;
                            if(App.bSupportMultipleFT)
                            {
                                transferIndex = TransferIndex;
                            }

                            List<FolderItem> SelectedInputList = new List<FolderItem>();

                            // For a single-item drag, the row under the pointer, m_iLeftListIndex,
                            // is used instead of the grid selection. Both drag markers are reset
                            // afterwards so the next click uses the normal selection.
                            if (m_bIsDragSingle && m_iLeftListIndex >= 0 && LeftFolderListing.SelectedItems.Count == 1)
                            {
                                try
                                {
                                    FolderItem item = LeftFolderListing.Items[m_iLeftListIndex] as FolderItem;
                                    SelectedInputList.Add(item);
                                }
                                catch(Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("Exception : ViewerToHost_Click :" + ex);
                                }
                            }
                            else
                            {
                                SelectedInputList = LeftFolderListing.SelectedItems.Cast<FolderItem>().ToList();
                            }

                            m_bIsDragSingle = false;
                            m_iLeftListIndex = -1;

                            MultipleSelectedJson msCommand = new MultipleSelectedJson();
                            msCommand.TransferType = "v2h";
                            msCommand.tansferindex = transferIndex;
                            msCommand.SelectedInputList = SelectedInputList;
                            msCommand.LeftPath = RPCConstants.LeftSourcePath;
                            msCommand.RightPath = RPCConstants.RightSourcePath;
                            if(sender == null)
                            {
                                msCommand.DragnDrop = true;
                            }
                            MultipleTransferQue.GetInstance.EnqueMessage(msCommand);

                            if (App.bSupportMultipleFT)
                            {
                                // In multiple-transfer mode the job is counted and the jobs view
                                // refreshed as soon as it is queued.
                                AddtoTotalNumberOfJobs(transferIndex);
                                UpdateMultipleTransferJobs();
                            }

                            RPCFTLog.WriteLogFile("ViewerToHost_Click EnqueMessage : " + transferIndex.ToString());
                        }
                        else
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                            {
                                ReconnectionMessage.Text = Properties.strings.Message_Selectfiles_folderstotransfer;

                                // With nothing selected, a hint is shown and backupTimer is
                                // restarted at 3 seconds. A Tick handler is added each time this
                                // branch runs.
                                if (backupTimer != null)
                                {
                                    backupTimer.Interval = TimeSpan.FromMilliseconds(3000);
                                    backupTimer.IsEnabled = true;
                                    backupTimer.Tick += new EventHandler(backupTimer_Tick);
                                }
                            });
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Selectvaliddestinationpath, (int)MessageOption.Show_Ok, "");
                        });
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Selectvalidsourcepaths,
                           (int)MessageOption.Show_Ok, "");
                    });
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ViewerToHost_Click : " + ex.ToString());
            }
        }


        #region Keyboard Events
        /// <summary>
        /// Sends typed characters to the left pane's type-ahead search while no cell is being
        /// edited. Space is skipped here because PreviewKeyDown passes it to the search. If the
        /// search throws, the search text is cleared so the next keystroke starts a new search.
        /// </summary>
        private void LeftFolderListing_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (LeftEdit == false)
                {
                    string KeyText = e.Text;
                    if (KeyText != " ")
                        FolderListingSearch(KeyText, "left");
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_OnPreviewTextInput : " + ex.ToString());
                searchtext = String.Empty;
            }
        }

       

        /// <summary>
        /// Key shortcuts for the local grid: Delete deletes, F5 refreshes, and F2 starts renaming
        /// the current item except in the "Computer" view. If no item could enter edit mode, the
        /// folder is reloaded.
        /// </summary>
        private void LeftFolderListing_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    LeftDelete_Click(sender, e);
                }
                else if (e.Key == Key.F5)
                {
                    LocalRefresh_Click(sender, e);
                }
                else if (e.Key == Key.F2)
                {
                    if (LeftHeader.Text.ToString() != Properties.strings.Header_Computer)
                    {
                        if (!(SetCurrentItemInEditMode(true, sender)))
                        {
                            LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_KeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Main keyboard handler for the local grid. Every key is swallowed while IsLocalBusy is
        /// set. It also tracks the Ctrl state, handles the Delete, F5, F2, R, Space and Enter
        /// shortcuts, and marks the keys it consumes as handled so the DataGrid does not also act
        /// on them.
        /// </summary>
        private void LeftFolderListing_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if(IsLocalBusy)
                {
                    e.Handled = true;
                    return;
                }

                if (e.Key == Key.Delete)
                {
                    LeftDelete_Click(sender, e);
                    e.Handled = true;
                }
                if (e.Key == Key.F5)
                {
                    LocalRefresh_Click(sender, e);
                    e.Handled = true;
                }

                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    IsCtlPressed = true;
                }

                // Ctrl+Up and Ctrl+Left are swallowed so the grid does not move its selection. The
                // navigation itself happens in PreviewKeyUp.
                if (e.Key == Key.Up && IsCtlPressed == true)
                {
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Left && IsCtlPressed == true)
                {
                    e.Handled = true;
                    return;            
                }

                // R is marked handled and passed to the search directly, so the grid never
                // receives it.
                if (e.Key == Key.R)
                {
                    if (LeftEdit == false)
                    {
                        e.Handled = true;
                        FolderListingSearch("R", "left");
                    }
                }
                if (e.Key == Key.Space)
                {
                    if (LeftEdit == false)
                    {
                        FolderListingSearch(" ", "left");
                    }
                }
                if (e.Key == Key.F2)
                {
                    // Renaming is blocked in the drive view and when more than one row is
                    // selected.
                    if (LeftHeader.Text.ToString() == Properties.strings.Header_Computer || LeftFolderListing.SelectedItems.Count > 1)
                    {
                        e.Handled = true;
                        return;
                    }
                    if (LeftHeader.Text.ToString() != Properties.strings.Header_Computer)
                    {
                        if (!(SetCurrentItemInEditMode(true, sender)))
                        {
                            LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                        }
                        
                    }
                }
                else if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    if(LeftFolderListing.SelectedItems.Count == 1)
                    {
                        // Enter opens a folder or launches a file only when it is not flagged to
                        // be ignored and no cell is in edit mode. A pending ignoreEnter flag is
                        // cleared instead, so it swallows exactly one Enter.
                        if (!ignoreEnter && !LeftCurrentCellEditMode)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            if (LeftFolderListing.SelectedItem != null)
                            {
                                FolderItem item = new FolderItem();
                                item = LeftFolderListing.SelectedItem as FolderItem;
                                if (item.isFolder)
                                {
                                    string name = (LeftFolderListing.SelectedItem as FolderItem).Path;
                                    RPCConstants.LeftSourcePath = name;
                                    LeftHeader.Text = name;
                                    // Entering a folder updates the shared LeftSourcePath and the
                                    // header before the reload, so later transfers and deletes use
                                    // the new path. The sort is then re-applied.
                                    LocalFilesFolderListing(name, true, true);
                                    if (_lastSortedColumn != null && item.isFolder)
                                    {
                                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                                    }
                                }
                                else
                                {
                                    string name = (LeftFolderListing.SelectedItem as FolderItem).Path;
                                    RPCFTLog.WriteLogFile(item.Path + " is a file");
                                    // A file is opened with its default application through
                                    // Process.Start on the full path.
                                    System.Diagnostics.Process.Start(name);
                                }
                            }
                            Mouse.OverrideCursor = Cursors.Arrow;
                            e.Handled = true;
                        }
                        else
                        {
                            ignoreEnter = false;
                        }
                    }                     
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftDelete_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Clears the Ctrl flag when either Ctrl key is released, which ends the Ctrl shortcuts
        /// checked in PreviewKeyDown and PreviewKeyUp.
        /// </summary>
        private void LeftFolderListing_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    IsCtlPressed = false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_KeyUp : " + ex.ToString());
            }
        }

        /// <summary>
        /// Ctrl navigation, run on key release: Ctrl+Backspace goes to the local home, Ctrl+Up goes
        /// to the parent folder, and Ctrl+Left goes back only when PreviousLocalFolderPaths has
        /// history.
        /// </summary>
        private void LeftFolderListing_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Back)
                {
                    if (IsCtlPressed == true)
                    {
                        LocalHome_Click(sender, e);
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (IsCtlPressed == true)
                    {
                        LocalFolderUp_Click(sender, e);
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (IsCtlPressed == true)
                    {
                        if (PreviousLocalFolderPaths.Count > 0)
                        {
                            LocalFolderPrevious_Click(sender, e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_PreviewKeyUp : " + ex.ToString());
            }
        }



        /// <summary>
        /// Swallows Enter and Space on the viewer-to-host button so the keyboard cannot start a
        /// transfer.
        /// </summary>
        private void viewerToHost_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                e.Handled = true;
            if (e.Key == Key.Space)
                e.Handled = true;
        }
        #endregion
        /// <summary>
        /// Updates the status-bar selection count and size, and enables or disables the transfer
        /// and delete buttons. The size is summed only when no folder is selected. For example,
        /// files of 100 and 250 bytes give "350", no files gives "0 bytes", and any folder in the
        /// selection leaves the size text empty.
        /// </summary>
        private void LeftFolderListing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var grid = sender as DataGrid;
                double total = 0;
                string totalTextSize = "";
                var bytes = grid
            .SelectedItems
            .OfType<FolderItem>()
            .ToList();
                if (!(bytes.Any(fi => fi.isFolder == true)))
                {
                    total = bytes.Sum(fi => fi.SizeInBytes);
                    totalTextSize = total > 0 ? total.ToString() : "0 bytes";
                }

                int SelectionCount = LeftFolderListing.SelectedItems.Count;

                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                {
                    if (SelectionCount == 1)
                    {
                        LocalItemsSelectedCountMsg = string.Format(" |  {0} {1} ", SelectionCount, Properties.strings.String_item_selected);
                        LocalItemsSelectedSizeMsg = totalTextSize;
                    }
                    else if (SelectionCount > 1)
                    {
                        LocalItemsSelectedCountMsg = string.Format(" |  {0} {1} ", SelectionCount, Properties.strings.String_items_selected);
                        LocalItemsSelectedSizeMsg = totalTextSize;
                    }
                    else
                    {
                        LocalItemsSelectedCountMsg = "";
                        LocalItemsSelectedSizeMsg = "";
                    }
                });

                // When LocalHome is disabled, both buttons stay disabled whatever is selected.
                if (!LocalHome.IsEnabled)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        viewerToHost.IsEnabled = false;
                        LeftTopPanelDeleteBtn.IsEnabled = false;
                        LeftTopPanelDeleteBtn.Opacity = 0.5;
                    });
                }
                else
                {
                    if ((LeftFolderListing.SelectedItems.Count == 0 || LeftFolderListing.SelectedItem == null))
                    {
                        this.Dispatcher.Invoke(() =>
                        {

                            viewerToHost.IsEnabled = false;
                            LeftTopPanelDeleteBtn.IsEnabled = false;
                            LeftTopPanelDeleteBtn.Opacity = 0.5;
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // With a selection, delete is always enabled, but transfer is enabled
                            // only while the remote side is not at its root, since
                            // ViewerToHost_Click rejects a root destination.
                            viewerToHost.IsEnabled = IsRemoteNotInRoot;
                            LeftTopPanelDeleteBtn.IsEnabled = true;
                            LeftTopPanelDeleteBtn.Opacity = 1;
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_SelectionChanged : " + ex.ToString());
            }
        }

        
    }
}
