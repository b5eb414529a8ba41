using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, IDropTarget
    {
        #region ClientSide

        /// <summary>
        /// This joins two INI lists. "ProxyFull" maps a proxy name to a key, and "ProxyRtt" maps
        /// that key to an RTT. For example, ProxyFull "a":"x","b":"y" with ProxyRtt "x":"40" gives
        /// latency 40 for proxy a, and b is dropped. The method returns true only when App.proxy is
        /// in the joined map, and latency is written only in that case.
        /// </summary>
        private bool GetHostProxyLatencyFromViewer(ref int latency)
        {
            bool isValueFound = false;
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                string proxyFullNameLatencyList = iniFile.ReadLarge("ProxyFull", "General Settings");
                string proxyRttList = iniFile.ReadLarge("ProxyRtt", "General Settings");

                // Entries are split on ',' and then on ':'. Only the first two parts are used, and
                // entries whose name or value is empty, even after stripping quotes, are
                // discarded. An entry with no ':' or a repeated name throws. The exception is
                // caught below, and the method returns false.
                Dictionary<string, string> proxyFullNameLatencyPair = proxyFullNameLatencyList.Split(',')
                                    .Select(pair => pair.Split(':'))
                                    .Where(keyValue => !string.IsNullOrEmpty(keyValue[0]) && !string.IsNullOrEmpty(keyValue[1]) && !string.IsNullOrEmpty(keyValue[0].Trim('"')) && !string.IsNullOrEmpty(keyValue[1].Trim('"')))
                                    .ToDictionary(keyValue => keyValue[0].Trim('"'), keyValue => keyValue[1].Trim('"'));

                Dictionary<string, string> rttList = proxyRttList.Split(',')
                                    .Select(pair => pair.Split(':'))
                                    .Where(keyValue => !string.IsNullOrEmpty(keyValue[0]) && !string.IsNullOrEmpty(keyValue[1]) && !string.IsNullOrEmpty(keyValue[0].Trim('"')) && !string.IsNullOrEmpty(keyValue[1].Trim('"')))
                                    .ToDictionary(keyValue => keyValue[0].Trim('"'), keyValue => keyValue[1].Trim('"'));

                Dictionary<string, string> proxyFinalList = new Dictionary<string, string>();

                foreach (var item in proxyFullNameLatencyPair)
                {
                    if (rttList.ContainsKey(item.Value))
                    {
                        proxyFinalList.Add(item.Key, rttList[item.Value]);
                    }
                }

                if (proxyFinalList.ContainsKey(App.proxy))
                {
                    isValueFound = true;
                    latency = int.Parse(proxyFinalList[App.proxy]);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetHostProxyLatencyFromViewer : " + ex.ToString());
            }

            return isValueFound;
        }

        /// <summary>
        /// Downloads the test file five times and returns the best rate in KB/s, truncated to an
        /// int. For example, 2,097,152 bytes in 0.5 s is 4,194,304 B/s, which gives 4096. The
        /// result is 0 when no attempt measures anything. An exception ends the remaining attempts
        /// but keeps the best value found so far.
        /// </summary>
        private int GetLocalInternetSpeed()
        {
            int downloadSpeedVal = 0;
            try
            {
                for (int i = 0; i < 5; i++)
                {
                    string url = "https://download.example/downloads/speedtest.txt";
                    string savePath = App.dataPath;
                    if (!savePath.EndsWith("\\"))
                    {
                        savePath += "\\";
                    }
                    // The host MAC ID in the file name gives each host its own test file path.
                    savePath = savePath + "FileTransferViewerTestFile_" + App.hostMacID + ".txt";
                    var speedTestClock = new System.Diagnostics.Stopwatch();
                    speedTestClock.Start();
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.DownloadFile(url, savePath);
                    }
                    speedTestClock.Stop();

                    long ByteLength = 0;
                    string itemdetailsGetLength = string.Empty;
                    ExtendedFileInfo itemdetails;
                    // If the size lookup fails, ByteLength stays 0. That attempt then yields 0 and
                    // is ignored by the > 0 check.
                    if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(savePath, out itemdetails, out itemdetailsGetLength))
                    {
                        ByteLength = itemdetails.Size;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("E @ FileSizeRetrieval: Failed to get file size for path: " + savePath + " Error: " + itemdetailsGetLength);
                    }

                    var speedTestTimeSeconds = speedTestClock.Elapsed.TotalSeconds;
                    var downloadSpeed = ByteLength / speedTestTimeSeconds;
                    downloadSpeed = downloadSpeed / 1024;
                    if (downloadSpeed > 0)
                    {
                        if (downloadSpeed > downloadSpeedVal)
                            downloadSpeedVal = (int)downloadSpeed;
                    }
                    // The file is deleted after every attempt, so each download starts from
                    // nothing.
                    File.Delete(savePath);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetLocalInternetSpeed : " + ex.ToString());
            }
            return downloadSpeedVal;
        }

        /// <summary>
        /// There are two ways to reach the host directly. If the host's LAN IP answers a 50 ms
        /// ping, the viewer asks the host to be the server (server = true) and connects as a client
        /// to the port in the reply. Otherwise the viewer offers its own IP and a free port (server
        /// = false), and it listens only if the reply says ping = true.
        /// </summary>
        private void SendLanConnectionRequest()
        {
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                string hostIPAddress = iniFile.Read("FTHostIPAddress", App.hostMacID);

                if (PingHostLanIP(hostIPAddress))
                {
                    RPCFTLog.WriteLogFile("Ping to Host Success : " + App.connType.ToString());

                    byte[] pingACK = new byte[1];
                    pingACK[0] = 72;
                    // Both paths send the same one-byte message ahead of the JSON frame, so the
                    // host sees the same sequence either way.
                    SocketCommunication.GetInstance.Send(pingACK, 1, 0, false);

                    string sendJsonString = JsonConvert.SerializeObject(new LanRequestStruct() { ping = true, server = true });
                    SendTextJsonData(sendJsonString);

                    // then wait for receive lan port for server in host

                    string receiveJsonString = GetTextJsonData();
                    LanRequestStruct receiveLanRequestStruct = null;

                    receiveLanRequestStruct = JsonConvert.DeserializeObject<LanRequestStruct>(receiveJsonString);

                    // If the reply deserializes to null, no client connection is attempted.
                    if (receiveLanRequestStruct != null)
                    {
                        InitializeDynamicClientSocketForLan(hostIPAddress, receiveLanRequestStruct.port);
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("Ping to Host Failed : " + App.connType.ToString());

                    string openIPAddress = GetLocalIPAddress();
                    int openPort = GetOpenPort();

                    byte[] pingACK = new byte[1];
                    pingACK[0] = 72;
                    SocketCommunication.GetInstance.Send(pingACK, 1, 0, false);

                    string sendJsonString = JsonConvert.SerializeObject(new LanRequestStruct() { server = false, IP = openIPAddress, port = openPort});
                    SendTextJsonData(sendJsonString);

                    RPCFTLog.WriteLogFile("sendjson : " + sendJsonString);

                    string receiveJsonString = GetTextJsonData();

                    RPCFTLog.WriteLogFile("receivejson : " + receiveJsonString);

                    LanRequestStruct receiveLanRequestStruct = JsonConvert.DeserializeObject<LanRequestStruct>(receiveJsonString);

                    // A reply that deserializes to null throws here. The exception is caught and
                    // logged below, and no listener is started.
                    if (receiveLanRequestStruct.ping)
                    {
                        InitializeDynamicServerSocketForLan(openPort);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendLanConnectionRequest : " + ex.ToString());
            }
        }

        /// <summary>
        /// True only when the viewer's public IP and the host's public IP are both non-empty and
        /// equal after trimming. The host entry may include a ":port" suffix, which is cut off, so
        /// "A:5000" is compared as "A".
        /// </summary>
        private bool IsViewerAndHostSameNetwork()
        {
            bool isvalue = false;
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                string viewerPublicIP = iniFile.Read("IP", "General Settings");

                string hostIPAddress = iniFile.Read("hostpublicIP", App.hostMacID);

                string hostPublicIP = string.Empty;

                if (!string.IsNullOrEmpty(hostIPAddress))
                {
                    if (hostIPAddress.Contains(":"))
                    {
                        hostPublicIP = hostIPAddress.Substring(0, hostIPAddress.IndexOf(':'));
                    }
                    else
                    {
                        hostPublicIP = hostIPAddress;
                    }

                    if (!string.IsNullOrEmpty(viewerPublicIP) && !string.IsNullOrEmpty(hostPublicIP) && viewerPublicIP.Trim() == hostPublicIP.Trim())
                    {
                        isvalue = true;
                    }
                }

                RPCFTLog.WriteLogFile("ViewerPublic : " + viewerPublicIP + ", HostPublicIP : " + hostPublicIP + " -> " + isvalue.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ IsViewerAndHostSameNetwork : " + ex.ToString());
            }

            return isvalue;
        }

        /// <summary>
        /// The 4-byte length goes out before the payload. GetTextJsonData reads exactly 4 bytes
        /// first, so the two sends must stay in this order.
        /// </summary>
        private void SendTextJsonData(string json)
        {
            byte[] byteMessage = Encoding.UTF8.GetBytes(json);

            // Send the length of the message first
            int messageLength = byteMessage.Length;
            byte[] messageLengthPrefix = BitConverter.GetBytes(messageLength);
            SocketCommunication.GetInstance.Send(messageLengthPrefix, 4, 0, false);

            // Send the actual message
            SocketCommunication.GetInstance.Send(byteMessage, messageLength, 0, false);
        }

        /// <summary>
        /// Reads one frame written in the SendTextJsonData format: a 4-byte length in the machine's
        /// native byte order (BitConverter), then that many UTF-8 bytes. Both sides must use the
        /// same framing and byte order, or the length is misread. A zero length skips the loop and
        /// returns an empty string.
        /// </summary>
        private string GetTextJsonData()
        {
            // Receive the length prefix first
            byte[] messageLengthPrefix = new byte[4];
            SocketCommunication.GetInstance.Receive(ref messageLengthPrefix, 4, 0, 0, false);
            int messageLength = BitConverter.ToInt32(messageLengthPrefix, 0);
            // A negative length is rejected before any buffer is sized from it.
            if (messageLength < 0)
            {
                throw new InvalidDataException("Invalid message length: " + messageLength);
            }

            // Receive the actual message based on the length prefix, in chunks as the data arrives
            using (MemoryStream messageStream = new MemoryStream())
            {
                int remaining = messageLength;
                while (remaining > 0)
                {
                    // The payload is collected in pieces of at most 8192 bytes. For example, a
                    // 20000-byte message is read as 8192, 8192 and 3616.
                    int chunkLength = Math.Min(remaining, 8192);
                    byte[] chunk = new byte[chunkLength];
                    SocketCommunication.GetInstance.Receive(ref chunk, chunkLength, 0, 0, false);
                    messageStream.Write(chunk, 0, chunkLength);
                    remaining -= chunkLength;
                }

                byte[] byteMessage = messageStream.ToArray();
                return Encoding.UTF8.GetString(byteMessage, 0, byteMessage.Length);
            }
        }

        public bool PingHostLanIP(string nameOrAddress)
        {
            try
            {
                if (!string.IsNullOrEmpty(nameOrAddress))
                {
                    using (Ping ping = new Ping())
                    {
                        // The 50 ms timeout means only hosts that answer very quickly count as
                        // reachable. An empty name or any exception returns false.
                        var reply = ping.Send(nameOrAddress, 50);
                        if (reply.Status == IPStatus.Success)
                        {
                            RPCFTLog.WriteLogFile("PingHostLanIP Success");
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PingHostLanIP : " + ex.ToString());
            }
            return false;
        }

        public bool PingProxyAndGetRTT(string nameOrAddress, int maxwaittime, ref int pingtime)
        {
            try
            {
                if (!string.IsNullOrEmpty(nameOrAddress))
                {
                    using (Ping ping = new Ping())
                    {
                        // pingtime is written only when the ping succeeds.
                        var reply = ping.Send(nameOrAddress, maxwaittime);
                        if (reply.Status == IPStatus.Success)
                        {
                            RPCFTLog.WriteLogFile("Ping Proxy Success");
                            pingtime = (int)reply.RoundtripTime;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PingProxyAndGetRTT : " + ex.ToString());
            }
            return false;
        }

        #endregion


        #region WPFUI

        private void GridViewIconColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Keeps the icon column at least 30 wide.
                if (e.NewSize.Width <= 30)
                {
                    e.Handled = true;
                    ((GridViewColumnHeader)sender).Column.Width = 30;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ GridViewIconColumnHeader_SizeChanged [" + ex.ToString() + "]");
            }
        }

        private void GridViewNameColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void GridViewSizeColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width <= 80)
                {
                    e.Handled = true;
                    ((GridViewColumnHeader)sender).Column.Width = 80;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ GridViewSizeColumnHeader_SizeChanged [" + ex.ToString() + "]");
            }
        }

        private void GridViewLMDColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Widths at or below 145 snap up to 150 rather than to 145, so 146 to 149 are the
                // only widths allowed below 150.
                if (e.NewSize.Width <= 145)
                {
                    e.Handled = true;
                    ((GridViewColumnHeader)sender).Column.Width = 150;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ GridViewLMDColumnHeader_SizeChanged [" + ex.ToString() + "]");
            }
        }

        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The wait cursor is left in place, so a busy indicator is not replaced by the resize
            // cursor.
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.SizeWE;
            }
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void OnMouseLeaveOnTextBox(object sender, MouseEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // The cursor and the edit flag change only while the TextBox holds keyboard focus.
            if (textBox != null && textBox.IsKeyboardFocusWithin)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                IsFolderAndFileInEditMode = false;
            }
        }

        private void OnMouseEnterOnTextBox(object sender, MouseEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox != null && textBox.IsKeyboardFocusWithin)
            {
                Mouse.OverrideCursor = Cursors.IBeam;
                IsFolderAndFileInEditMode = true;
            }
        }

        public bool _IsLeftGroupDrag { get; set; } = false;
        public bool _IsRightGroupDrag { get; set; } = false;
        public string _dragoverListing { get; set; } = string.Empty;
        public bool goforDrag { get; set; }

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            try
            {
                if (dropInfo == null || dropInfo.DragInfo == null)
                {
                    if (dropInfo != null)
                    {
                        dropInfo.Effects = DragDropEffects.None;
                    }
                    return;
                }

                dropInfo.Effects = DragDropEffects.Move;
                // The name of the hovered listing is recorded here, and Drop starts a transfer
                // only when it is non-empty.
                _dragoverListing = ((FrameworkElement)dropInfo.VisualTarget).Name;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + ",Error : " + ex?.ToString());
            }
        }

        void IDragSource.StartDrag(IDragInfo dragInfo)
        {
            try
            {
                if (dragInfo == null)
                {
                    dragInfo.Effects = DragDropEffects.None;
                    return;
                }

                if (!IsCtlPressed)
                {
                    dragInfo.Effects = DragDropEffects.Move;
                    if (_IsLeftGroupDrag == true)
                    {
                        // The whole listing control is attached as drag data. When Ctrl is held,
                        // neither effects nor data are set.
                        dragInfo.Data = LeftFolderListing;
                    }
                    else if (_IsRightGroupDrag == true)
                    {
                        dragInfo.Data = RightFolderListing;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The first stage rejects a drop onto the same listing the drag came from. The second
        /// stage starts a transfer in the direction given by which listing last received a
        /// mouse-down.
        /// </summary>
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            try
            {
                if (dropInfo == null || dropInfo.DragInfo == null)
                {
                    if (dropInfo != null)
                    {
                        dropInfo.Effects = DragDropEffects.None;
                    }
                    return;
                }

                string dragSourceListingName = ((FrameworkElement)((DragInfo)dropInfo.DragInfo).VisualSource).Name;
                string dropTargetListingName = ((FrameworkElement)dropInfo.VisualTarget).Name;

                if (dragSourceListingName == dropTargetListingName)
                {
                    dropInfo.Effects = DragDropEffects.None;
                    return;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + ",Error : " + ex?.ToString());
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(_dragoverListing))
                {
                    if ((_IsLeftGroupDrag == true) && (_IsRightGroupDrag == false))
                    {
                        ViewerToHost_Click(null, null);
                    }
                    else if ((_IsLeftGroupDrag == false) && (_IsRightGroupDrag == true))
                    {
                        HostToViewer_Click(null, null);
                    }
                }
                // The recorded target is cleared after every drop attempt, including on error, so
                // it cannot trigger a later drop.
                _dragoverListing = string.Empty;
            }
            catch (Exception ex)
            {
                _dragoverListing = string.Empty;
                RPCFTLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + ",Error : " + ex?.ToString());
            }
        }
        /// <summary>
        /// A click on empty space clears focus and returns before the drag-direction flags are set.
        /// Any other click, including one that throws, marks the right listing as the drag source.
        /// </summary>
        private void RightFolderListing_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Get the position of the click relative to the DataGrid
                Point clickPosition = e.GetPosition((IInputElement)sender);

                // Get the clicked item in the DataGrid
                HitTestResult result = VisualTreeHelper.HitTest(RightFolderListing, clickPosition);
                DataGridRow clickedRow = VisualHelperClass.GetParentOfType<DataGridRow>(result.VisualHit);
                DataGridColumnHeader clickedcol = VisualHelperClass.GetParentOfType<DataGridColumnHeader>(result.VisualHit);
                ScrollViewer clickedScrollViewer = VisualHelperClass.GetParentOfType<ScrollViewer>(result.VisualHit);
                TextBox clickedTextBox = VisualHelperClass.GetParentOfType<TextBox>(result.VisualHit);

                // A pending edit is committed unless the click lands inside a TextBox.
                if (RightCurrentCellEditMode || clickedRow == null)
                {
                    if (clickedTextBox == null)
                    {
                        RightFolderListing.Focus();
                        RightFolderListing.CommitEdit();
                    }
                }

                if (clickedRow == null && clickedcol == null && clickedScrollViewer == null)
                {
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    return;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error in RightFolderPreviewMouseDown" + ex.ToString());
            }
            _IsRightGroupDrag = true;
            _IsLeftGroupDrag = false;
        }

        private void RightFolderListing_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void RightFolderListing_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A click on empty space returns before the flags change. Unlike the right listing,
        /// keyboard focus is not cleared here.
        /// </summary>
        private void LeftFolderListing_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Get the position of the click relative to the DataGrid
                Point clickPosition = e.GetPosition((IInputElement)sender);

                // Get the clicked item in the DataGrid
                HitTestResult result = VisualTreeHelper.HitTest(LeftFolderListing, clickPosition);
                ScrollViewer clickedSCrollViewer = VisualHelperClass.GetParentOfType<ScrollViewer>(result.VisualHit);
                DataGridRow clickedRow = VisualHelperClass.GetParentOfType<DataGridRow>(result.VisualHit);
                DataGridColumnHeader clickedcol = VisualHelperClass.GetParentOfType<DataGridColumnHeader>(result.VisualHit);

                // The edit is committed when the listing is not in edit mode or the click is not
                // on a row.
                if (!LeftCurrentCellEditMode || clickedRow == null)
                {
                    LeftFolderListing.Focus();
                    LeftFolderListing.CommitEdit();
                }

                if (clickedRow == null && clickedcol == null && IsFolderAndFileInEditMode == false && clickedSCrollViewer == null)
                {
                    IsManualKeyBoardFocus = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error in LeftFolderPreviewMouseDown" + ex.ToString());
            }
            _IsRightGroupDrag = false;
            _IsLeftGroupDrag = true;
        }

        private void LeftDataGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void LeftFolderListing_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SharedResources.gofordrag = false;
        }

        /// <summary>
        /// A drag can start only while SharedResources.gofordrag is set. Mouse-up on the left
        /// listing, a drop and a cancel all clear it.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            if (SharedResources.gofordrag)
            {
                return true;
            }
            return false;
        }

        public void Dropped(IDropInfo dropInfo)
        {
            SharedResources.gofordrag = false;
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public void DragCancelled()
        {
            SharedResources.gofordrag = false;
        }

        /// <summary>
        /// Returning true marks the drag-drop exception as handled.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Clears the record of connected ports, then listens as the server on App.port.
        /// </summary>
        public void InitializeViewerFTLanConnection()
        {
            try
            {
                App.suiteLaunch = false;
                ConnectedLanPorts.Clear();

                lanConnectionType = LanConnectionType.server;

                InitializeServerSocketForLan(App.port);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeViewerFTSocketForLan : " + ex.ToString());
            }
        }

        /// <summary>
        /// Announces the viewer's IP and a free port to the host over UDP, starts a listener on
        /// that port in a separate thread, and waits about 3 s for the connection. A loopback
        /// address means no usable network, so the LAN path is marked as failed right away.
        /// </summary>
        public void InitializeSuiteFTLanConnection(string HostIP)
        {
            int freePortForLAN;
            try
            {
                lanConnectionType = LanConnectionType.server;

                string localIp = GetLocalIPAddress();
                // An empty IP is only logged, and LANFailed is not set. The wait below then runs
                // until its timeout unless another thread sets a flag.
                if (localIp == string.Empty)
                {
                    RPCFTLog.WriteLogFile("IP not found");
                }
                else if (localIp == "127.0.0.1")
                {
                    RPCFTLog.WriteLogFile("No Internet. Retrying using websocket.");
                    LANFailed = true;
                }
                else
                {
                    freePortForLAN = GetOpenPort();
                    
                    bool response = SendLanStructToHostService(localIp, HostIP, freePortForLAN);

                    if (response)
                    {
                        // App.port is updated only after the announcement has been handed to the
                        // socket.
                        App.port = freePortForLAN;

                        // Any earlier listener thread is stopped before the new one starts, so
                        // only one listener thread runs at a time.
                        AbortSuiteFTLanThread();

                        SuiteFTLanThread = new Thread(() =>
                        {
                            InitializeServerSocketForLan(freePortForLAN);
                        });
                        SuiteFTLanThread.SetApartmentState(ApartmentState.STA);
                        SuiteFTLanThread.Start();
                    }
                    else
                    {
                        LANFailed = true;
                    }
                }

                WaitForLanConnection();

                // On timeout, both the listener thread and the listening socket are torn down, so
                // a late connection cannot arrive after LANFailed has been set.
                if (!IsLanConnSuccess)
                {
                    RPCFTLog.WriteLogFile("LAN Timeout");
                    LANFailed = true;
                    AbortSuiteFTLanThread();
                    CloseLanServerIfRunning();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeSuiteFTLanConnection : " + ex.ToString());
                LANFailed = true;
            }
        }

        /// <summary>
        /// Polls every 150 ms for up to 20 attempts, about 3 s in total. It exits early on success
        /// or failure, and logs on attempts 1, 6, 11 and 16.
        /// </summary>
        private void WaitForLanConnection()
        {
            int attempt = 0;
            while (true)
            {
                if (IsLanConnSuccess)
                {
                    break;
                }
                if (LANFailed)
                {
                    RPCFTLog.WriteLogFile("Lan Failed @ WaitForLanConnection");
                    break;
                }
                attempt++;
                if (attempt % 5 == 1)
                {
                    RPCFTLog.WriteLogFile("LanFailed");
                }
                if (attempt == 20)
                {
                    RPCFTLog.WriteLogFile("Lan 3 secs Timeout @ WaitForLanConnection");
                    break;
                }
                Thread.Sleep(150);
            }
        }

        /// <summary>
        /// Sends the viewer's address and port to the host as a single UDP datagram. True only
        /// means the datagram was handed to the socket. No reply is awaited.
        /// </summary>
        private bool SendLanStructToHostService(string localIp, string HostIP, int freePortForLAN)
        {
            try
            {
                // sending Viewer IP to the host using UDP
                IPEndPoint clientEp = new IPEndPoint(0, 0);
                Socket clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
                if (clientSock != null)
                {
                    clientSock.Bind(clientEp);

                    HostDiscovery toSendStruct = GetFTLanStruct(freePortForLAN, localIp);

                    IPEndPoint ServerEp = new IPEndPoint(IPAddress.Parse(HostIP), 5960);
                    byte[] byteStructToSend = Serialize(toSendStruct);
                    clientSock.SendTo(byteStructToSend, ServerEp);

                    return true;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendLanStructToHostService : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// A port of 0 does nothing here and does not set LANFailed.
        /// </summary>
        public void InitializeServerSocketForLan(int Port)
        {
            try
            {
                if (Port != 0)
                {
                    RPCFTLog.WriteLogFile("InitializeServerSocketForLan Port : " + Port.ToString());

                    IPEndPoint ep = new IPEndPoint(0, Port);
                    SocketPermission permission = new SocketPermission(NetworkAccess.Accept, TransportType.All, "", SocketPermission.AllPorts);

                    // close the LAN server if running
                    CloseLanServerIfRunning();

                    LANServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    if (LANServerSocket != null)
                    {
                        // Bind the listening Socket to the port
                        LANServerSocket.Bind(ep);

                        RPCFTLog.WriteLogFile("Listening for LAN Connection");

                        // Start listening
                        LANServerSocket.Listen(10);

                        // Create the call back for any client connections...

                        AsyncCallback callback = new AsyncCallback(AcceptCallback);
                        // The accept completes in AcceptCallback. The listener is passed as state
                        // because that callback also takes the second connection from it.
                        LANServerSocket.BeginAccept(callback, LANServerSocket);
                    }
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeServerSocketForLan : " + ex.ToString());
                LANFailed = true;
            }
        }

        /// <summary>
        /// Both flags are reset before the listener thread starts, so stale values from an earlier
        /// attempt cannot end the wait early.
        /// </summary>
        public void InitializeDynamicServerSocketForLan(int Port)
        {
            try
            {
                lanConnectionType = LanConnectionType.dynamicserver;

                IsLanConnSuccess = false;
                LANFailed = false;

                Thread dynamicServerThread = new Thread(() =>
                {
                    InitializeServerSocketForLan(Port);
                });
                dynamicServerThread.SetApartmentState(ApartmentState.STA);
                dynamicServerThread.Start();

                // Polls 30 × 100 ms, about 3 s. The loop also stops as soon as another thread sets
                // LANFailed.
                int counter = 0;
                while (!LANFailed)
                {
                    counter++;
                    if (IsLanConnSuccess)
                    {
                        break;
                    }
                    if (counter == 30)
                    {
                        RPCFTLog.WriteLogFile("DynamicServer 3 secs Timeout");
                        break;
                    }
                    Thread.Sleep(100);
                }

                RPCFTLog.WriteLogFile("DynamicServer Lan Connection Status : " + IsLanConnSuccess.ToString());

                // On failure, a listener thread that is still running is aborted. Any exception
                // from the abort is swallowed.
                if (!IsLanConnSuccess)
                {
                    try
                    {
                        if (dynamicServerThread != null && dynamicServerThread.IsAlive)
                        {
                            dynamicServerThread.Abort();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeDynamicServerSocketForLan : " + ex.ToString());
            }
        }

        /// <summary>
        /// The first connection accepted becomes the main socket and the second becomes the string
        /// socket. InitializeClientSocketForLan connects in that same order to the same endpoint,
        /// so the roles depend on the order of arrival. The second Accept blocks this callback
        /// thread until the peer connects again.
        /// </summary>
        public void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                RPCFTLog.WriteLogFile("AcceptCallback LAN Connection Accept");
                Socket listener = (Socket)ar.AsyncState;
                LANMainSocket = listener.EndAccept(ar);

                RPCFTLog.WriteLogFile("Main LAN Connection Success AcceptCallback : " + LANMainSocket.Connected.ToString());

                if (LANMainSocket.Connected)
                {
                    // Nagle's algorithm stays enabled on the main socket, and the client side sets
                    // the same.
                    LANMainSocket.NoDelay = false;

                    SetTimeoutForSocket(LANMainSocket);

                    Thread.Sleep(50);

                    LANStringSocket = listener.Accept(); // Accepting second connection for string transfer

                    RPCFTLog.WriteLogFile("String LAN Connection Status AcceptCallback : " + LANStringSocket.Connected.ToString());


                    // The extra check with the host runs only for the dynamic modes, and only when
                    // the version check allows it. If the check fails, the method returns before
                    // UpdateElementsPostLanConnection, so the connection is never marked as
                    // usable.
                    if (lanConnectionType == LanConnectionType.dynamicserver || lanConnectionType == LanConnectionType.dynamicclient)
                    {
                        if (VersionCheckForLanACKAfterConnectionSupport())
                        {
                            if (!ValidateLanConnectionWithHost())
                            {
                                return;
                            }
                        }
                    }

                    UpdateElementsPostLanConnection();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in AcceptCallback....." + ex.ToString());
            }
        }

        /// <summary>
        /// The main and string connections both go to the same endpoint, main first. The server's
        /// AcceptCallback assigns roles in that order, so swapping the two connects here would swap
        /// the sockets' roles.
        /// </summary>
        public void InitializeClientSocketForLan(string IP, int Port)
        {
            try
            {
                if (!string.IsNullOrEmpty(IP) && Port != 0)
                {
                    SocketPermission permission = new SocketPermission(NetworkAccess.Connect, TransportType.All, "", SocketPermission.AllPorts);
                    RPCFTLog.WriteLogFile("InitializeClientSocketForLan IP : " + IP + " , Port : " + Port.ToString());

                    // Define an Endpoint (IP) where the server is listening for the client
                    IPEndPoint ep = new IPEndPoint(IPAddress.Parse(IP), Port);

                    LANMainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    if (LANMainSocket != null)
                    {
                        LANMainSocket.NoDelay = false;

                        RPCFTLog.WriteLogFile("InitializeClientSocketForLan : waiting for Main Connection");
                        LANMainSocket.Connect(ep);
                        RPCFTLog.WriteLogFile("InitializeClientSocketForLan : Main Connection established : " + LANMainSocket.Connected.ToString());
                    }

                    if (LANMainSocket.Connected)
                    {
                        // There is a short pause between the two connects, matching the 50 ms
                        // pause on the accept side.
                        Thread.Sleep(100);

                        LANStringSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                        if (LANStringSocket != null)
                        {
                            LANStringSocket.NoDelay = false;

                            RPCFTLog.WriteLogFile("InitializeClientSocketForLan : waiting for String Socket Connection");
                            LANStringSocket.Connect(ep);
                            RPCFTLog.WriteLogFile("InitializeClientSocketForLan : String Socket Connection established : " + LANStringSocket.Connected.ToString());
                        }

                        if (lanConnectionType == LanConnectionType.dynamicserver || lanConnectionType == LanConnectionType.dynamicclient)
                        {
                            if (VersionCheckForLanACKAfterConnectionSupport())
                            {
                                if (!ValidateLanConnectionWithHost())
                                {
                                    return;
                                }
                            }
                        }

                        UpdateElementsPostLanConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeClientSocketForLan : " + ex.ToString());
            }
        }

        public void InitializeDynamicClientSocketForLan(string IP, int Port)
        {
            try
            {
                lanConnectionType = LanConnectionType.dynamicclient;
                // The host IP is stored before the client thread starts, so it is already set when
                // the connection is validated.
                DynamicServerHostIPAdd = IP; // for validation

                IsLanConnSuccess = false;
                LANFailed = false;

                Thread dynamicClientThread = new Thread(() =>
                {
                    InitializeClientSocketForLan(IP, Port);
                });
                dynamicClientThread.SetApartmentState(ApartmentState.STA);
                dynamicClientThread.Start();

                // Same wait as the dynamic server: 30 × 100 ms, about 3 s.
                int counter = 0;
                while (!LANFailed)
                {
                    counter++;
                    if (IsLanConnSuccess)
                    {
                        break;
                    }
                    if (counter == 30)
                    {
                        RPCFTLog.WriteLogFile("DynamicClient 3 secs Timeout");
                        break;
                    }
                    Thread.Sleep(100);
                }

                RPCFTLog.WriteLogFile("DynamicClient Lan Connection Status : " + IsLanConnSuccess.ToString());

                if (!IsLanConnSuccess)
                {
                    try
                    {
                        if (dynamicClientThread != null && dynamicClientThread.IsAlive)
                        {
                            dynamicClientThread.Abort();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeDynamicClientSocketForLan : " + ex.ToString());
            }
        }
    }
}
