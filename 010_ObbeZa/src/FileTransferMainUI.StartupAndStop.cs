/*
 * Starts the transfer window and stops transfers. The constructor sets the window up according to
 * App.ViewerModule (file transfer, remote print or command line), creates named pipes and starts
 * worker threads, and the Loaded handler passes socket set-up to a background worker. A user stop
 * goes through StopFileTransferProgressbar, which raises the per-index stop flag in App and tells
 * the host over the LAN socket or the websocket, building the frame with StopMessage and
 * LanStopMessage; StopFileTransfer only raises the flag. Send-To requests become viewer-to-host
 * jobs on MultipleTransferQue. Most per-transfer state sits in dictionaries keyed by the transfer
 * index that these methods pass around.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Printing;
using System.Runtime.Remoting.Contexts;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Microsoft.Win32;
using GongSolutions.Wpf.DragDrop;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Net.WebSockets;
using System.Net.Sockets;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Button = System.Windows.Controls.Button;
using DataObject = System.Windows.DataObject;
using Image = System.Windows.Controls.Image;
using Rectangle = System.Windows.Shapes.Rectangle;
using Panel = System.Windows.Controls.Panel;
using UserControl = System.Windows.Controls.UserControl;
using Clipboard = System.Windows.Clipboard;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using Path = System.IO.Path;
using File = System.IO.File;


namespace ObbeZa
{
    // Interaction logic for FileTransferMainUI.xaml

    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {

        #region File Transfer Slow down 

        /// <summary>
        /// Handles a user abort for one transfer index. If neither stop flag is already set for
        /// that index, it re-enables the panes, finds the direction of the transfer, raises the
        /// matching App stop flag and sends the stop code on the channel that App.connType selects.
        /// If a flag is already set, it sends nothing and only shows a wait cursor for 100 ms.
        /// </summary>
        private void StopFileTransferProgressbar(int itansferindex)
        {
            // A second stop for an index that is already flagged is not sent again, so a double
            // click produces a single stop message.
            if (!App.GetstopFT(itansferindex) && !App.GetH2VStop(itansferindex))
            {
                try
                {
                    // Hit testing is turned back on before anything is sent. If a send throws, the
                    // catch below only logs it, and the panes still accept clicks.
                    LeftTopPanel.IsHitTestVisible = true;
                    RightTopPanel.IsHitTestVisible = true;
                    LocalRefresh.IsHitTestVisible = true;
                    RemoteRefresh.IsHitTestVisible = true;
                    RightFolderListing.IsHitTestVisible = true;
                    LeftFolderListing.IsHitTestVisible = true;
                    RPCFTLog.WriteLogFile("FileTransfer aborted by user");
                    // Host-to-viewer is tested first. If an index is marked in both directions,
                    // only this branch runs.
                    if (GetHostToViewer(itansferindex))
                    {
                        // Connection types 1 and 3 use the raw LAN string socket, and types 2 and
                        // 4 use the websocket. Any other type leaves this branch without setting
                        // the flag or sending anything.
                        if (App.connType == 1 || App.connType == 3)
                        {
                            if (LANStringSocket != null)
                            {
                                if (LANStringSocket.Connected)
                                {
                                    // In this direction the local H2V flag is set only after the
                                    // socket is confirmed to be connected. With no live channel,
                                    // the index is not flagged.
                                    App.H2VStopDic[itansferindex] = true;
                                    // Sleeps 100 ms on the calling thread, between raising the
                                    // local flag and sending the stop code.
                                    Thread.Sleep(100);
                                    // The LAN channel carries the code as raw bytes, while the
                                    // websocket channel sends it as text (StopMessage).
                                    byte[] data = LanStopMessage(itansferindex);
                                    // 45 Is OperationAbortedByUser
                                    LANStringSocket.Send(data, data.Length, SocketFlags.None);
                                    RPCFTLog.WriteLogFile("LAN: H2V FileTransfer aborted by user");
                                }
                            }
                        }
                        else if (App.connType == 2 || App.connType == 4)
                        {
                            if (webSock != null)
                            {
                                if (webSock.isConnected)
                                {
                                    App.H2VStopDic[itansferindex] = true;
                                    Thread.Sleep(100);
                                    webSock.SendData(StopMessage(itansferindex));
                                    RPCFTLog.WriteLogFile("WS: H2V FileTransfer aborted by user");
                                }
                            }
                            // This line is logged in every case of this branch, whether or not a
                            // stop code was sent.
                            RPCFTLog.WriteLogFile("websock connection");
                        }
                    }
                    else if (GetViewerToHost(itansferindex))
                    {
                        RPCFTLog.WriteLogFile("V2H FileTransfer aborted by user");
                        // Unlike the host-to-viewer branch, the viewer-to-host flag is set before
                        // any socket check. The local transfer is flagged even when no stop code
                        // can reach the host.
                        App.stopFTDic[itansferindex] = true;
                        Thread.Sleep(100);
                        if (App.connType == 1 || App.connType == 3)
                        {
                            if (LANStringSocket != null)
                            {
                                if (LANStringSocket.Connected)
                                {
                                    byte[] data = LanStopMessage(itansferindex);
                                    // 45 Is OperationAbortedByUser
                                    LANStringSocket.Send(data, data.Length, SocketFlags.None);
                                    RPCFTLog.WriteLogFile("LAN: V2H FileTransfer aborted by user");
                                }
                            }
                        }
                        else if (App.connType == 2 || App.connType == 4)
                        {
                            if (webSock != null)
                            {
                                if (webSock.isConnected)
                                {
                                    webSock.SendData(StopMessage(itansferindex));
                                    RPCFTLog.WriteLogFile("WS: V2H FileTransfer aborted by user");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Neither direction check matched this index, so nothing is flagged and
                        // nothing is sent.
                        RPCFTLog.WriteLogFile("UNKNOWN Stop.");
                    }

                }
                catch (Exception exx)
                {
                    // Only errors from the UI updates and socket sends reach this catch. Any flag
                    // set before the error stays set.
                    RPCFTLog.WriteLogFile("Exception in Stop_Click " + exx.ToString());
                }

            }
            else
            {
                // The cursor change and the sleep both run on the caller's thread, so a repeated
                // click briefly blocks that thread.
                Mouse.OverrideCursor = Cursors.Wait;
                Thread.Sleep(100);
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The stop of one transfer for the host's string channel: the bare 45 stops the main
        /// channel's engines; a transfer on an extra channel names it, {protocol 45, con} as JSON
        /// text on the relay and after 71 and its length on LAN, so the host stops that channel only.
        /// </summary>
        private string StopMessage(int itansferindex)
        {
            int con = GetChannelWithIndex(itansferindex);
            // Example: when GetChannelWithIndex returns 0, the result is the text "45". When it
            // returns 2, the result is a WebSockDataString with protocol 45 and con 2, serialized
            // by Json.NET.
            return con == 0 ? 45.ToString() : JsonConvert.SerializeObject(new WebSockDataString { protocol = 45, con = con });
        }

        /// <summary>
        /// Builds the LAN version of StopMessage. The main channel gets the single byte 45. An
        /// extra channel gets byte 71, then the JSON length as a 4-byte int in the machine's byte
        /// order from BitConverter, then the UTF-8 JSON. For example, 30 bytes of JSON give a frame
        /// of 1 + 4 + 30 = 35 bytes.
        /// </summary>
        private byte[] LanStopMessage(int itansferindex)
        {
            string message = StopMessage(itansferindex);
            byte[] json = Encoding.UTF8.GetBytes(message);
            // A serialized object never equals the text "45", so this comparison reliably picks
            // the single-byte form for the main channel.
            return message == 45.ToString() ? new byte[] { 45 } : new byte[] { 71 }.Concat(BitConverter.GetBytes(json.Length)).Concat(json).ToArray();
        }

        /// <summary>
        /// Closes both websocket clients if they are connected, then clears the ViewerMainClass
        /// entries. Each socket has its own try blocks, so a failure while closing the first does
        /// not stop the second from closing. Every error is swallowed.
        /// </summary>
        public void CloseExistingWebSockets()
        {
            try
            {
                if (webSock != null)
                {
                    if (webSock.isConnected)
                    {
                        try
                        {
                            webSock.CloseConnection();
                        }
                        catch (Exception exx) { }
                    }
                }
            }
            catch (Exception exx) { }
            // This block is independent of the one above. The second client is closed even if
            // closing the first one threw.
            try
            {
                if (webSock2 != null)
                {
                    if (webSock2.isConnected)
                    {
                        try
                        {
                            webSock2.CloseConnection();
                        }
                        catch (Exception exx) { }
                    }
                }
            }
            catch (Exception exx) { }
            // Runs whether the sockets were null, disconnected or failed to close.
            ClearViewerMainClassDic();
        }

        #endregion

        #region Transfer File

        /// <summary>
        /// Stops a transfer only locally. It raises the App stop flag for the index's direction and
        /// sends nothing to the host. The UI part is run through Dispatcher.Invoke, so this can be
        /// called from a worker thread.
        /// </summary>
        private void StopFileTransfer(int itansferindex)
        {
            if (GetHostToViewer(itansferindex))
            {
                App.H2VStopDic[itansferindex] = true;
            }
            else if (GetViewerToHost(itansferindex))
            {
                App.stopFTDic[itansferindex] = true;
            }

            // Dispatcher.Invoke is synchronous. The calling thread waits until the UI thread has
            // run this delegate.
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
            {
                LeftTopPanel.IsHitTestVisible = true;
                RightTopPanel.IsHitTestVisible = true;
                LocalRefresh.IsHitTestVisible = true;
                RemoteRefresh.IsHitTestVisible = true;
                RightFolderListing.IsHitTestVisible = true;
                LeftFolderListing.IsHitTestVisible = true;
            }));
        }

        /// <summary>
        /// Removes the Win32 extended-length prefix so the path can be compared in its normal form.
        /// "\\?\C:\a" becomes "C:\a", and "\\?\UNC\srv\share\x" becomes "\\srv\share\x":
        /// Substring(8) drops the eight characters of "\\?\UNC\" and the two leading backslashes
        /// are put back. Any other path is returned unchanged. A null path throws at the first
        /// StartsWith.
        /// </summary>
        public string NormalizePath(string sFilePath)
        {
            string sFilePathToCompare = sFilePath;
            if (sFilePathToCompare.StartsWith(@"\\?\"))
            {
                if (sFilePathToCompare.StartsWith(@"\\?\UNC\"))
                {
                    sFilePathToCompare = @"\\" + sFilePathToCompare.Substring(8);
                }
                else
                {
                    sFilePathToCompare = sFilePathToCompare.Substring(4);
                }
            }

            return sFilePathToCompare;
        }

        /// <summary>
        /// Returns true when the normalized path has a character from the list below, or a name
        /// that ends in a space or a dot. The check covers the whole path, not just the last name.
        /// Backslash and forward slash are not in the list, so separators pass.
        /// </summary>
        public bool IsPathDoesntSupportWindows(string sFilePath)
        {
            char[] invalidChars = { '\a', '\b', '\f', '\n', '\r', '\t', '\v', '\0', ':', '*', '?', '"', '<', '>', '|' };

            string sFilePathToCompare = NormalizePath(sFilePath);
            if (sFilePathToCompare.IndexOfAny(invalidChars) >= 0)
            {
                return true;
            }

            // Trailing spaces and dots are caught at the end of the path, and " \" or ".\" catch
            // the same cases inside it. For example, "dir \file" and "name.\file" both return
            // true.
            if (sFilePathToCompare.EndsWith(" ") ||
                sFilePathToCompare.EndsWith(".") ||
                sFilePathToCompare.Contains(" \\") ||
                sFilePathToCompare.Contains(".\\"))
            {
                return true;
            }

            return false;
        }

        #endregion Transfer File

        #region INotifyPropertyChanged Block
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so bindings re-read the named property. It does nothing when no
        /// handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// The setter replaces the whole collection and raises a change notification. Adding or
        /// removing items in the current collection is reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ProgressBarViewModel> MultipleFTList
        {
            get { return _multipleFTList; }
            set
            {
                _multipleFTList = value;
                NotifyPropertyChanged(nameof(MultipleFTList));
            }
        }
        #endregion
        private bool _isFolderInRename { get; set; }

        private double previousleftColumnWidth { get; set; }
        private double previousRightColumnWidth { get; set; }

        public ConcurrentQueue<string> responseQue = new ConcurrentQueue<string>();
        /// <summary>
        /// The semaphore starts with a count of 0, so a WaitOne blocks until something calls
        /// Release. More than 20000 releases that are not matched by a wait throw
        /// SemaphoreFullException.
        /// </summary>
        public Semaphore semaphore = new Semaphore(0, 20000);

        public bool bConnected = true;

        string _logText = string.Empty;

        private int iTimerInterval = 300;

        private CommandHistory commandHistory = new CommandHistory();
        private CircularBuffer logBuffer = new CircularBuffer(5000, 114);

        public ObservableCollection<string> LogLines { get; set; } = new ObservableCollection<string>();

        public string allow_deny = "1", unicodesupport = "0", OwnerTopicID = string.Empty;

        private bool bFirstConnection = true;
        private bool bFirstProxyConnection = true;

        private string viewerFTBestProxy = string.Empty;
        private string ViewerBestProxyForLongRange = string.Empty;

        private List<int> ConnectedLanPorts = new List<int>();

        public string DynamicServerHostIPAdd = string.Empty;

        #region Local Pane

        public FolderItem LeftCurrentContextItem = new FolderItem();

        private Dictionary<string, ImageSource> localIconCollection = new Dictionary<string, ImageSource>();
        private readonly object localIconCollectionLock = new object();
        private Dictionary<string, ImageSource> localIconDriveCollection = new Dictionary<string, ImageSource>();

        public bool IsLocalNotInRoot = true;

        public Dictionary<string, string> localDropDownDict = new Dictionary<string, string>();
        public ObservableCollection<FolderItem> localDropDownList = new ObservableCollection<FolderItem>();

        public ObservableCollection<FolderItem> _folderList = new ObservableCollection<FolderItem>();
        public ImageSource _leftComboBoxImage = new BitmapImage(new Uri("/Images/MultipleFT/local-computer.png", UriKind.Relative));

        public string _localItemsCount = string.Empty;
        public string _localItemsSelectedCount = string.Empty;
        public string _localItemsSelectedSize = string.Empty;

        private Stack<string> PreviousLocalFolderPaths = new Stack<string>();
        private string sPreviousLocalQueuePath = string.Empty;
        #endregion

        #region Remote Pane

        private Dictionary<string, ImageSource> RemoteIconCollection = new Dictionary<string, ImageSource>();

        public ObservableCollection<FolderItem> _RfolderList = new ObservableCollection<FolderItem>();
        public ImageSource _rightComboBoxImage = new BitmapImage(new Uri("/Images/MultipleFT/remote-computer.png", UriKind.Relative));

        public string _remoteItemsCount = string.Empty;
        public string _remoteItemsSelectedCount = string.Empty;
        public string _remoteItemsSelectedSize = string.Empty;

        public bool IsRemoteNotInRoot = true;

        public Dictionary<string, string> RemoteDropDownDict = new Dictionary<string, string>();
        public Dictionary<string, bool> RemoteDropDownDrivesDict = new Dictionary<string, bool>();
        public ObservableCollection<FolderItem> remoteDropDownList = new ObservableCollection<FolderItem>();

        private Stack<string> PreviousRemoteFolderPaths = new Stack<string>();
        private string sPreviousRemoteQueuePath = string.Empty;
        #endregion

        string searchtext = string.Empty;

        DebounceDispatcher debounceTimer = new DebounceDispatcher();
        DebounceDispatcher debounceTimerTextReset = new DebounceDispatcher();
        private readonly ConcurrentQueue<TerminalSendItem> _terminalSendQueue = new ConcurrentQueue<TerminalSendItem>();
        /// <summary>
        /// Starts with a count of zero, so a waiter blocks until a Release signals that an item was
        /// queued.
        /// </summary>
        private readonly SemaphoreSlim _terminalSendSignal = new SemaphoreSlim(0);

        System.Windows.Threading.DispatcherTimer printTimer = new System.Windows.Threading.DispatcherTimer();

        public FolderItem RightCurrentContextItem = new FolderItem();

        bool bIsChannel1Free = true;
        bool bIsChannel2Free = true;
        bool bIsChannel3Free = true;


        #region RPC FT WebHook

        

        public string strUrl2 = string.Empty;

        #endregion

        #region Dictionary Objects

        /// <summary>
        /// Per-transfer maps keyed by the same transfer index that the stop methods and
        /// SendSelectedFileToHost use. That index is 0 when multiple transfers are not supported.
        /// </summary>
        public Dictionary<int, bool> Flag_NeedWebSockDic = new Dictionary<int, bool>();
        private Dictionary<int, bool> TotalNumberOfJobsDic = new Dictionary<int, bool>();
        private Dictionary<int, bool> TotalNumberOfJobsCompletedDic = new Dictionary<int, bool>();
        private Dictionary<int, bool> TotalNumberOfJobsFailedDic = new Dictionary<int, bool>();
        private Dictionary<int, ThrottleDispatcher> throttleDispatcherTimerForProgressSetUIUpdateDic = new Dictionary<int, ThrottleDispatcher>();

        public Dictionary<int, bool> ViewerToHostDic = new Dictionary<int, bool>();
        public Dictionary<int, bool> HostToViewerDic = new Dictionary<int, bool>();
        public Dictionary<int, bool> ViewerToHostDualDic = new Dictionary<int, bool>();
        public Dictionary<int, bool> HostToViewerDualDic = new Dictionary<int, bool>();
        public Dictionary<int, System.Threading.Thread> ViewerTohostThreadDic = new Dictionary<int, System.Threading.Thread>();
        public Dictionary<int, System.Threading.Thread> HostToViewerThreadDic = new Dictionary<int, System.Threading.Thread>();

        public Dictionary<int, long> TotalBackupSetSizeDic = new Dictionary<int, long>();
        public Dictionary<int, long> CurrentBackedUpSizeDic = new Dictionary<int, long>();

        public Dictionary<int, long> TotalBackupFileCountDic = new Dictionary<int, long>();
        public Dictionary<int, long> CurrentBackupFileCountDic = new Dictionary<int, long>();

        public Dictionary<int, long> RemainingTimeDic = new Dictionary<int, long>();


        #endregion
        public string prevbackupPath = string.Empty;
        string previousmsg = string.Empty;
        System.Windows.Threading.DispatcherTimer backupTimer = new System.Windows.Threading.DispatcherTimer();
        private ObservableCollection<ProgressBarViewModel> _multipleFTList = new ObservableCollection<ProgressBarViewModel>();

        public int RPC_FT_V_OSTYPE = 1;

        private int m_iLeftListIndex = -1;
        private int m_iRightListIndex = -1;

        #region HighClean Socket
        public Dictionary<int, bool> ResumeTransferDic = new Dictionary<int, bool>();
        #endregion

        private string previouspath = string.Empty;
        private List<string> SystemDrivers = new List<string>();

        /// <summary>
        /// ClearViewerMainClassDic is called at the end of CloseExistingWebSockets.
        /// </summary>
        public Dictionary<int, ViewerMainClass> ViewerMainClassDic = new Dictionary<int, ViewerMainClass>();

        #region SendTo Handling

        /// <summary>
        /// Turns a Send-To request into a viewer-to-host job. Each file path is expanded to its
        /// long form, the source folder is taken from the first file, and a job is queued with
        /// DragnDrop false. If multiple transfers are supported, it is also registered in the job
        /// counters. An empty list throws at filePaths[0], and the catch then logs the error and
        /// closes the Send-To popup.
        /// </summary>
        private void SendSelectedFileToHost(string RightPath, List<string> filePaths)
        {
            try
            {
                List<FolderItem> inputList = new List<FolderItem>();
                // Every entry is marked as a file (isFolder false), and any 8.3 short name is
                // expanded, so the job carries full names.
                inputList = filePaths.Select(GetLongPath)
                    .Select(path => new FolderItem { Path = path, isFolder = false })
                    .ToList();

                // Only the first path decides the source folder. It is taken from the path as
                // given, not from its long form.
                string LeftPath = GetParentDirectory(filePaths[0]);

                // TransferIndex goes up on every call, but it becomes the job's index only when
                // multiple transfers are supported. For example, with TransferIndex at 4 the
                // counter becomes 5; the job uses 5 if multiple transfers are supported and 0
                // otherwise.
                TransferIndex += 1;
                RPCFTLog.WriteLogFile($"SendTo - SendSelectedFileToHost - TransferIndex : {TransferIndex} | LeftPath : {LeftPath}");
                int tansferindex = 0;

                if (App.bSupportMultipleFT)
                {
                    tansferindex = TransferIndex;
                }

                m_bIsDragSingle = false;
                m_iLeftListIndex = -1;

                MultipleSelectedJson OverWriteAllStat = new MultipleSelectedJson();
                OverWriteAllStat.TransferType = "v2h";
                OverWriteAllStat.tansferindex = tansferindex;
                OverWriteAllStat.SelectedInputList = inputList;
                OverWriteAllStat.LeftPath = LeftPath;
                OverWriteAllStat.RightPath = RightPath;
                OverWriteAllStat.DragnDrop = false;

                // The transfer starts from the shared queue, not from this method.
                MultipleTransferQue.GetInstance.EnqueMessage(OverWriteAllStat);

                if (App.bSupportMultipleFT)
                {
                    AddtoTotalNumberOfJobs(tansferindex);

                    UpdateMultipleTransferJobs();
                }

                // Tells the popup how many files were queued.
                sendToPopup.UpdateStatusText(3, filePaths.Count());

                RPCFTLog.WriteLogFile($"SendTo - ViewerToHost EnqueMessage : {tansferindex}");
            }
            catch (Exception exx)
            {
                RPCFTLog.WriteLogFile($"@E Exception - SendTo - SendSelectedFileToHost : {exx} ");
                sendToPopup.CloseSendTo();
            }

        }

        /// <summary>
        /// Calls the Win32 GetLongPathName twice. The first call, with no buffer and size 0,
        /// returns the buffer size needed including the terminating null. The second call fills a
        /// StringBuilder of that size. If either call returns 0, for example when the path does not
        /// exist, the input is returned unchanged. "C:\PROGRA~1\a.txt" comes back as "C:\Program
        /// Files\a.txt".
        /// </summary>
        public static string GetLongPath(string shortPath)
        {
            uint length = GetLongPathName(shortPath, null, 0);
            if (length == 0) return shortPath;

            StringBuilder sb = new StringBuilder((int)length);
            if (GetLongPathName(shortPath, sb, length) == 0) return shortPath;

            return sb.ToString();
        }

        /// <summary>
        /// Cuts the path at its last backslash. "C:\dir\f.txt" gives "C:\dir", "C:\f.txt" gives
        /// "C:" with no trailing backslash, and "f.txt" or "\f" gives an empty string, because a
        /// backslash at index 0 is not counted. Null or empty input is returned as it is.
        /// </summary>
        private string GetParentDirectory(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath)) return fullPath;

            int lastBackslashIndex = fullPath.LastIndexOf('\\');

            // If there's no usable backslash, return an empty string
            if (lastBackslashIndex <= 0) return string.Empty;

            // Return the portion before the last backslash
            return fullPath.Substring(0, lastBackslashIndex);
        }

        #endregion SendTo Handling


        int SW_RESTORE = 9;

        /// <summary>
        /// Sets up the window according to App.ViewerModule. The command-line module first gets a
        /// dark background with no custom chrome. Every module then starts the network monitor and
        /// sets TLS 1.2. The module-specific branch runs next, followed by Helpdesk branding and
        /// bringing the window to the foreground. The whole body is in one try, so an exception
        /// logs and leaves the rest of the set-up undone.
        /// </summary>
        public FileTransferMainUI()
        {
            try
            {
                InitializeComponent();

                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    this.Background = new SolidColorBrush(Color.FromRgb(65, 65, 65));
                    ChromeWindowGrid.Visibility = Visibility.Collapsed;
                    NormalFT.Visibility = Visibility.Collapsed;
                    Title = App.hostdesc;
                    System.Windows.Shell.WindowChrome.SetWindowChrome(this, null);
                }

                NetworkMonitor.GetInstance.LaunchNetWorkMonitor(this);
                // This replaces the process-wide ServicePointManager setting, so later
                // ServicePoint-based connections offer only TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                if (App.ViewerModule == ModuleType.FileTransfer)
                {
                    RPCFTLog.WriteLogFile("File Transfer :: Start");
                    StateChanged += MainWindowStateChangeRaised;

                    if (App.IsMessageToViaSuitePipe)
                    {
                        CreatePipeWithSuiteForMsgTo();
                    }

                    // The version is read by removing its dots: "7.2.1" gives 721. A version
                    // containing non-digits throws FormatException, which the outer catch logs,
                    // and the rest of the constructor, including the worker threads, is skipped.
                    iRPCVersionNo = int.Parse(App.hostVersion.Replace(".", string.Empty));
                    RPCFTLog.WriteLogFile("FT-Initiator : Host CalvaBex Version No : " + iRPCVersionNo.ToString());

                    // Text longer than 41 characters is cut to its first 32 characters plus "...",
                    // and the full text moves to the tooltip. A 50-character text therefore shows
                    // 35 characters.
                    if (CancelConfirmation.Text.ToString().Length > 41)
                    {
                        CancelConfirmation.ToolTip = CancelConfirmation.Text.ToString();
                        CancelConfirmation.Text = CancelConfirmation.Text.ToString().Substring(0, 32) + "...";
                    }
                    else
                    {
                        CancelConfirmation.Text = CancelConfirmation.Text;
                    }

                    _isFolderInRename = false;

                    if (App.strProductname == "Helpdesk")
                    {
                        Title = global::ObbeZa.Properties.strings.Title_FileTransfer + " - Helpdesk";
                    }

                    CreatePipeWithCoreViewer();

                    // The same icon is used for the window and for both combo boxes.
                    LocalRemotePCImage = GetLocalAndRemotePCIcon();
                    LeftComboBoxImage = LocalRemotePCImage;
                    RightComboBoxImage = LocalRemotePCImage;

                    // The drive monitor reports drive changes through OnDriveActionChanged.
                    // SystemDrivers is filled once here.
                    driveMonitor = new ObbeZa.FolderWatcher.DriveMonitorService();
                    driveMonitor.DriveAction += OnDriveActionChanged;
                    SystemDrivers = GetSystemDrives();

                    // In Send-To mode the window shrinks to 0x0 and every main grid is collapsed,
                    // so the SendToPopup is the only visible UI. When the popup closes, the close
                    // command goes to the host and the popup's JSON file is deleted. The local
                    // listing is filled only outside this mode.
                    if (App.isSendTo)
                    {
                        this.Width = 0;
                        this.Height = 0;
                        ChromeWindowGrid.Visibility = Visibility.Collapsed;
                        NormalFT.Visibility = Visibility.Collapsed;
                        CmdConnectingGrid.Visibility = Visibility.Collapsed;
                        ConnectingGrid.Visibility = Visibility.Collapsed;
                        // WPF requires WindowStyle None whenever AllowsTransparency is true, and
                        // both must be set before the window is shown, which is why they are set
                        // here in the constructor.
                        WindowStyle = WindowStyle.None;
                        AllowsTransparency = true;
                        ConnectingGridRequest.Visibility = Visibility.Collapsed;
                        FTGrid.Visibility = Visibility.Collapsed;
                        FTProgress.Visibility = Visibility.Collapsed;
                        FTPrint.Visibility = Visibility.Collapsed;
                        this.BorderThickness = new Thickness(0);
                        this.Background = new SolidColorBrush(Colors.Transparent);

                        sendToPopup = new SendToPopup(App.hostdesc, this);
                        sendToPopup.Closed += (s, e) =>
                        {
                            RPCFTLog.WriteLogFile("SendTo -> SendToPopup : Closed");
                            SendCloseFTCommandToHost();
                            sendToPopup.DeleteJsonFile();
                        };
                        sendToPopup.Show();
                    }
                    else
                    {
                        PopulateLocalListing();
                    }

                    // Three STA threads are started here: the stop-event watcher for index 0, the
                    // transfer-message reader and the wait-message reader. New threads are
                    // foreground threads by default, so they keep the process alive while they
                    // run.
                    Thread stopTransferThread = new Thread(() => StopFileTransferEvent(0));
                    stopTransferThread.SetApartmentState(ApartmentState.STA);
                    stopTransferThread.Start();

                    Thread readMessagesThread = new Thread(ReadTransferMessages);
                    readMessagesThread.SetApartmentState(ApartmentState.STA);
                    readMessagesThread.Start();

                    Thread readWaitMessagesThread = new Thread(ReadTransferWaitMessages);
                    readWaitMessagesThread.SetApartmentState(ApartmentState.STA);
                    readWaitMessagesThread.Start();

                    // The ListView is given the collection object that exists at this point.
                    MultipleFTListView.ItemsSource = MultipleFTList;
                }
                else if (App.ViewerModule == ModuleType.Printer)
                {
                    // Remote print mode hides the custom chrome and goes straight to
                    // StartRemotePrint.
                    Title = string.Format(global::ObbeZa.Properties.strings.CalvaBexHeader, ProductInfo.Name);
                    RPCFTLog.WriteLogFile("Remote printing FT");
                    ChromeWindowGrid.Visibility = Visibility.Collapsed;
                    StartRemotePrint();
                }
                else if (App.ViewerModule == ModuleType.CommandLine)
                {
                    RPCFTLog.WriteLogFile("Command Line Utility Viewer :: Start");
                    // Same version parsing as the file-transfer branch, with the same
                    // FormatException risk on a non-numeric version.
                    iRPCVersionNo = int.Parse(App.hostVersion.Replace(".", string.Empty));
                    RPCFTLog.WriteLogFile("Command Line-Initiator : Host CalvaBex Version No : " + iRPCVersionNo.ToString());

                    if (App.IsMessageToViaSuitePipe)
                    {
                        CreatePipeWithSuiteForMsgTo();
                    }

                    UpdateCommandLineUIOnStart();
                    UpdateCommandlineUIEventsOnStart();
                }

                // Helpdesk branding applies to every module. It has its own try, so an image that
                // fails to load only logs and does not end the constructor.
                if (App.strProductname == "Helpdesk")
                {
                    try
                    {
                        RemotePrintLogo.Source = new BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                        Icon = BitmapFrame.Create(Application.GetResourceStream(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.RelativeOrAbsolute)).Stream);
                        RemoteComputer.Source = new BitmapImage(new Uri("/Images/MultipleFT/remote-computer-HD.png", UriKind.Relative));
                        FTHeaderLogo.Source = new BitmapImage(new Uri("/Images/MultipleFT/FTHeaderhelpdeskLogo.png", UriKind.Relative));
                        FTHeaderLogo.Width = 18;
                        FTHeaderLogo.Height = 18;
                        btnConnect1.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile(ex.ToString());
                    }
                }

                try
                {
                    // Connection type 5 skips moving the process's main window to the foreground.
                    if (App.connType != 5)
                    {
                        SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ SetForegroundWindow : " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ FileTransferMainUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Creates the server pipe and the client pipe, only for connection types 1 and 2. The pipe
        /// names depend on App.strProductname. For any other product string, PipeName is not
        /// assigned here and Start is still called. The server is started before the client.
        /// </summary>
        private void CreatePipeWithCoreViewer()
        {
            try
            {
                if (App.connType == 1 || App.connType == 2)
                {
                    #region Pipe

                    ServerPipe = new NamedPipeServer(this);
                    if (App.strProductname == "Helpdesk")
                    {
                        ServerPipe.PipeName = "\\\\.\\pipe\\RPCHDFTViewerServerPipe";
                    }
                    else if (App.strProductname == "RPC")
                    {
                        ServerPipe.PipeName = "\\\\.\\pipe\\ObbeZaServerPipe";
                    }
                    else if (App.strProductname == "RD")
                    {
                        ServerPipe.PipeName = "\\\\.\\pipe\\RDFTViewerServerPipe";
                    }
                    ServerPipe.Start();

                    ClientPipe = new NamedPipeClient();
                    if (App.strProductname == "Helpdesk")
                    {
                        ClientPipe.PipeName = "\\\\.\\pipe\\RPCHDFTViewerClientPipe";
                    }
                    else if (App.strProductname == "RPC")
                    {
                        ClientPipe.PipeName = "\\\\.\\pipe\\ObbeZaClientPipe";
                    }
                    else if (App.strProductname == "RD")
                    {
                        ClientPipe.PipeName = "\\\\.\\pipe\\RDFTViewerClientPipe";
                    }
                    ClientPipe.Start();

                    RPCFTLog.WriteLogFile("Pipes Created");

                    #endregion
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CreatePipeWithCoreViewer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens a client pipe whose name is a product-specific prefix plus a value read from
        /// RPCSettings.ini with "Pipe" and "General Settings". The method returns false on every
        /// path, so its result does not report whether the pipe was created.
        /// </summary>
        private bool CreatePipeWithSuiteForMsgTo()
        {
            try
            {

                #region Client Pipe With Suite For Message To

                ClientPipeWithSuite = new NamedPipeClient();

                IniFile ini = new IniFile("RPCSettings.ini");
                string suitePipeName = ini.Read("Pipe", "General Settings");

                if (App.strProductname == "RPC")
                {
                    ClientPipeWithSuite.PipeName = "\\\\.\\pipe\\RPC" + suitePipeName;
                }
                else if (App.strProductname == "RD")
                {
                    ClientPipeWithSuite.PipeName = "\\\\.\\pipe\\RD" + suitePipeName;
                }
                else if (App.strProductname == "Helpdesk")
                {
                    ClientPipeWithSuite.PipeName = "\\\\.\\pipe\\RPCHD" + suitePipeName;
                }
                ClientPipeWithSuite.Start();

                RPCFTLog.WriteLogFile("Pipe with Suite Created");

                #endregion
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CreatePipeWithSuiteForMsgTo : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Runs once the window has loaded, for the file-transfer and command-line modules. In
        /// file-transfer mode it fills the titles, decides whether multiple transfers are
        /// supported, optionally clears old logs and, for Send-To, places a 20x20 window near the
        /// bottom right of the work area. In both modules it then starts socket set-up off the UI
        /// thread.
        /// </summary>
        private void ObbeZa_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.ViewerModule == ModuleType.FileTransfer || App.ViewerModule == ModuleType.CommandLine)
                {
                    #region File Transfer

                    if (App.ViewerModule == ModuleType.FileTransfer)
                    {
                        PopulateUIOnLoad();
                        // App.bSupportMultipleFT is set here, at load time. Code that reads it,
                        // such as the index choice in SendSelectedFileToHost, sees the value from
                        // this point on.
                        App.bSupportMultipleFT = VersionCheckForMultipleTransferSupport();
                        CheckForMultipleFTGrid();

                        if (App.TestingLogEnable)
                        {
                            Thread FTLogClear = new Thread(ClearOlderFTLogs);
                            FTLogClear.SetApartmentState(ApartmentState.STA);
                            FTLogClear.Start();
                        }
                        if (App.isSendTo)
                        {
                            this.Width = 20;
                            this.Height = 20;
                            double taskbarHeight = 20;

                            // Position the window above the taskbar
                            Top = SystemParameters.WorkArea.Bottom - 80 - taskbarHeight;
                            // Example: with the work area ending at bottom 1040 and right 1920,
                            // Top = 1040 - 80 - 20 = 940 and Left = 1920 - 170 - 20 = 1730.
                            Left = SystemParameters.WorkArea.Right - 170 - taskbarHeight;
                        }
                    }

                    ThemeListener.GetInstance.SetThemeToTitleBar(Application.Current.MainWindow, "");

                    // Setting Topmost and then clearing it raises the window above the others once
                    // without leaving it always on top.
                    Topmost = true;
                    Topmost = false;

                    // The socket start-up goes through two steps: this STA thread runs LaunchUI,
                    // which starts a BackgroundWorker, whose DoWork calls InitializeSocket.
                    Thread initializeSocketThread = new Thread(LaunchUI);
                    initializeSocketThread.SetApartmentState(ApartmentState.STA);
                    initializeSocketThread.Start();

                    #endregion
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ObbeZa_Loaded : " + ex.ToString());
            }
        }

        private void PopulateUIOnLoad()
        {
            try
            {

                Title = global::ObbeZa.Properties.strings.Title_FileTransfer + " : " + App.hostdesc;

                try
                {
                    App.Viewerdesc = System.Environment.MachineName;
                }
                catch (Exception ex)
                {

                }

                string fileTransferStr = global::ObbeZa.Properties.strings.String_File_Transfer;

                FileTransferTitle.Text = fileTransferStr + " " + App.hostdesc;
                LocalComputerName.Text = App.Viewerdesc;
                RemoteComputerName.Text = App.hostdesc;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PopulateUIOnLoad : " + ex.ToString());
            }
        }

        /// <summary>
        /// The parameter is not used; Thread.Start() without an argument passes null. The thread
        /// ends right after RunWorkerAsync, and no completion handler is attached.
        /// </summary>
        private void LaunchUI(object obj)
        {
            try
            {
                RPCFTLog.WriteLogFile("Launching InitializeSocketThread");
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in Launching UI : " + ex.ToString());
            }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Exceptions from InitializeSocket are only logged, so a failed socket set-up
                // leaves no other trace here.
                InitializeSocket();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in worker_DoWork : " + ex.ToString());
            }
        }

        /// <summary>
        /// Walks the visual tree depth-first and lazily, yielding each match before its descendants
        /// at any depth. The root itself is never yielded. A null root yields nothing. The walk
        /// goes only as far as the caller enumerates.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Reconnects after a break. If the app was started from the suite, it marks a suite
        /// reconnect and reruns the general flow. Separately, connection type 2 becomes 4 before
        /// StartConnection(true). Both steps can run in one call. The stop paths send on the
        /// websocket for both 2 and 4. SuiteReconnectionThread is set to null only when nothing
        /// above throws.
        /// </summary>
        public void StartSuiteReconnection()
        {
            try
            {
                if (App.suiteLaunch)
                {
                    RPCFTLog.WriteLogFile("SuiteReconnect: true");
                    App.SuiteReconnect = true;

                    RPCFTLog.WriteLogFile("initializeGeneralFlow 2");
                    InitializeGeneralFlow(true);
                }

                if (App.connType == 2)
                {
                    App.connType = 4;

                    RPCFTLog.WriteLogFile("StartConnection 1");
                    StartConnection(true);
                }

                SuiteReconnectionThread = null;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartSuiteReconnection : " + ex.ToString());
            }
        }



    }

}
