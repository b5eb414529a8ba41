/*
 * Holds the state of a file-transfer window that also drives a command-line terminal, LAN, UDP and
 * WebSocket links, and printing, and runs the start of the session handshake. The fields here are
 * shared by the window's threads, timers and sockets, and the Win32 imports cover disk space, time
 * zone, byte order, file listing, shell icons, printer settings and window focus. Authentication
 * picks a path by App.ViewerModule: the sender module does host-key authentication and then a
 * protocol exchange, while the command-line module does admin-credential authentication only. In
 * the exchange the viewer sends the byte 223, then the protocol number 1 as four bytes, then reads
 * a four-byte host code. A code of 0 shuts down and kills the process, and certain nonzero codes
 * set App flags that later code reads.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using ObbeZa.FolderWatcher;
using ObbeZa.Properties;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region Variable Declarations

        private bool IsAllowedUser;

        private Thread ReceiveCommandLineDataThread;

        private Thread WriteOutputThread;

        private bool bConnectClick = false;

        private bool bRunWriteOutputThread = true;


        public bool bIsModernTerminalActive = false;
        public bool bLegacyTerminalSelected = true; // default view > Terminal style without window > true 
        private string lastInput = string.Empty;
        private bool bIsSynced = true;
        public bool bCmdForExit = false;
        public bool bIsDisconnectClicked = false;
        public bool bMarkEnabled = false;

        const int MaxLines = 5000;

        private int inputStart = 1;
        /// <summary>
        ///0 - For suggestions
        ///1 - For history
        ///2 - no suggestions obtained, closes popup when uparrow pressed once when it is 2
        /// </summary>
        private int iCurrentSelectedCmdHistory = 0;
        private BackgroundWorker retainLinesWorker;
        private DispatcherTimer _updateTimer;
        private Thread Inputthread;
        private Thread _terminalSendThread;
        /// <summary>
        /// Marked volatile, so a write from one thread is seen by reads on other threads without a
        /// cached copy.
        /// </summary>
        private volatile bool _runTerminalSendThread = false;
        private bool bIsSafeToClose = false;

        /// <summary>
        /// Created with the window, before any constructor code runs, so it is never null but
        /// watches nothing until a path is set and raising events is turned on.
        /// </summary>
        private FileSystemWatcher LocalWatcher = new FileSystemWatcher();

        int nRemoteBusyCount;
        int nLocalBusyCount;
        private DispatcherTimer busyCursorTimer;

        public bool IsHostLogOffState = false;
        WebSocketClient.RPCWebSocketClient newWebSockBroker;
        Thread tlogoff;
        public bool IsLanConnectionFailedSwitchtoTCP = false;
        public bool IsLoadListingForReconnection = false;

        private bool IsFirstConnectionShiftToSuiteFT = false;//If FT launched from Init.cmd, this flag is marked as true
        private bool IsViewerFTReconnection = false;//If FT launched from VwrLaunch.exe, this flag is marked later of first connection
        int proxyretrycount = 0; //Indicate how many time we are trying to make p2p connection in proxy
        private bool bLongRangeConnection = false;

        bool isSessionStartNotificationMsgShown;
        bool _sendToStatus_IsWaitingFrAck = false;
        #region LAN Variables
        Socket LANMainSocket;
        private Socket LANServerSocket;

        public Socket LANStringSocket;
        public Socket LANDualSocket;
        private Thread SuiteFTLanThread, MainChannelStringThread, LanSockDummyThread, SendToV2HThread, DisplaySendToPopUp;
        public bool IsLanConnSuccess;
        public bool LANFailed;
        #endregion

        public bool WSFailed;

        public LanConnectionType lanConnectionType;

        public ImageSource LocalRemotePCImage;
        private bool bLocalHeaderChangeFromListing = false;

        public double LeftNamecoulmwidth;
        public double RightNamecoulmnwidth;



        private bool LeftCurrentCellEditMode = false;//used to keep track of the edit mode for left list

        public bool LeftEdit;
        private bool ignoreEnter;
        private bool anyWhereClick;


        public bool IsRemoteLoadedFirstTime;

        private ObservableCollection<FolderItem> RFilesList = new ObservableCollection<FolderItem>();
        private ObservableCollection<FolderItem> RFoldersList = new ObservableCollection<FolderItem>();

        private bool RightCurrentCellEditMode = false;
        private bool _isRightFolderReconnecting = false;

        private bool bRemoteHeaderChangeFromListing = false;

        public bool RightEdit;

        private bool rightRemoteRename = false;
        private string RemotefolderNewName;


        /// <summary>
        /// Flag values for SHGetFileInfo: SHGFI_ICON asks for an icon handle, and it is OR-ed with
        /// a size flag, e.g. ICON|SMALLICON gives 0x101 and ICON|LARGEICON stays 0x100 because the
        /// large flag is zero.
        /// </summary>
        private const uint SHGFI_ICON = 0x000000100;     // get icon 
        private const uint SHGFI_LARGEICON = 0x000000000;     // get large icon 
        private const uint SHGFI_SMALLICON = 0x000000001;     // get small icon 
        /// <summary>
        /// Stock icon ids for SHGetStockIconInfo, where 3 selects the folder icon and 94 the
        /// desktop PC icon, paired with the SHGSI flags below, which follow the same icon/size
        /// pattern.
        /// </summary>
        private const uint SHSIID_FOLDER = 0x3;
        private const uint SIID_DESKTOPPC = 94;
        private const uint SHGSI_ICON = 0x000000100;
        private const uint SHGSI_LARGEICON = 0x000000000;
        private const uint SHGSI_SMALLICON = 0x000000001;

        private bool isEnterpressed;
        private bool IsRightClickOnheader;

        #region Printing variables

        /// <summary>
        /// These printing settings are static, so every window instance in the process reads and
        /// writes one shared copy.
        /// </summary>
        public static bool Landscape;
        public static PaperSize Papersize;
        public static RectangleF bounds;
        public static bool color;
        public static int hardMarginX;
        public static int hardMarginY;
        public static bool duplex;

        public static PageOrientation Orientation;
        public static string paper_size_name;
        public static int paper_count;
        public static int pages_PerSheet;
        public static bool isCollate;

        private string temppath;

        private int intPage = 0;
        private System.Drawing.Image objPrintImage;
        /// <summary>
        /// FrameDimension is the System.Drawing type used to choose a frame or page of a
        /// multi-frame image.
        /// </summary>
        private System.Drawing.Imaging.FrameDimension objDimension;

        #endregion

        ///
        /// Wait flag
        /// Host which has 13.3.2 and below will become unresponsive if SetActiveWindow is called. 
        /// So host need some time to recover before viewer shutsdown
        /// 
        public bool waitBeforeClose = false;

        #region UDP Variables
        private RPCUDPSocket udpsocket;
        private RPCUDPSocket udpsocket2;
        private Thread SendUDPLocalPairInfoThread;
        private Thread ConnectUDPThread, ConnectUDPThread2, UDPDummyThread, UDPDummyThread2;
        private Thread CheckUDPHostResponseThread;
        private bool bRecievedUDPResposnseFromHost = false;
        private int updconnectionretry = 0;
        private int updsecondconnectionretry = 0;
        #endregion

        public RPCNinjaWebSocketClient webSock = null;
        public RPCNinjaWebSocketClient webSock2 = null;
        public WebSocketClient.RPCWebSocketClient PrinterwebSock;
        public bool Flag_NeedWebSock2 = false;
        public bool IsWSConnSuccess;


        private System.Threading.Timer timerws;

        private Thread WebSockDummyThread, WebSockDummyThread2, WebSockDummyThread_CMD;

        public int count;

        public bool IsStartSession;
        Thread UpdateSessionStartTimeThread;
        Thread UpdateSessionTimeToWebThread;
        public bool bSessionSwitchedToUDP;
        private bool SessionEndUpdated = false;

        public bool iscellSizechanged = false;
        public double LeftNamecol;
        public double RightNamecol;

        public bool IsFolderAndFileInEditMode;
        private bool IsManualKeyBoardFocus;
        private bool IsRenameCallMultipletime;
        public bool IsCtlPressed;

        private ContextMenu originalContextMenu;


        public Thread SuiteReconnectionThread;
        private int TransferIndex;
        private bool bIsFTStuckPopupOpen;
        private string _totalLeftFileFolderCountMsg;
        private string _nonHiddenLeftFileFolderCountMsg;
        private string _totalRightFileFolderCountMsg;
        private string _nonHiddenRightFileFolderCountMsg;


        public NamedPipeServer ServerPipe;
        public NamedPipeClient ClientPipe;
        public NamedPipeClient ClientPipeWithSuite;
        public SendToPopup sendToPopup;

        public long TotalSizeToSkipH2V;
        public bool Connectionestablished;
        private int iRPCVersionNo;
        public int RPC_FT_H_OSTYPE;
        private bool m_bIsDragSingle;
        #endregion

        #region DLLProtypes
        /// <summary>
        /// Returns nonzero on success and writes the three byte counts through the ref arguments,
        /// which the caller must declare before the call.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetDiskFreeSpaceEx(string lpDirectoryName, ref long lpFreeBytesAvailable,
            ref long lpTotalNumberOfBytes, ref long lpTotalNumberOfFreeBytes);

        /// <summary>
        /// The uint result is a time zone id code, and the structure is filled through the out
        /// argument.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetTimeZoneInformation(out TIME_ZONE_INFORMATION lpTimeZoneInformation);


        /// <summary>
        /// Converts a 32-bit value from host byte order to network (big-endian) order, e.g. 1
        /// becomes the bytes 00 00 00 01 on the wire.
        /// </summary>
        [DllImport("ws2_32.dll")]
        private static extern int htonl(int hostLong);

        /// <summary>
        /// Frees a GDI object handle such as a bitmap handle, since the garbage collector does not
        /// release unmanaged GDI handles.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);



        /// <summary>
        /// Returns INVALID_HANDLE_VALUE (-1) on failure, and otherwise a search handle that must be
        /// released with FindClose after FindNextFile returns false.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FindFirstFileW", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindFirstFileW([MarshalAs(UnmanagedType.LPWStr)] string lpFileName, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll")]
        public static extern bool FindClose(IntPtr hFindFile);


        /// <summary>
        /// Returns an HRESULT, and the cbSize field of the structure must be set to its marshalled
        /// size before the call or the call fails.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetStockIconInfo(uint siid, uint uFlags, ref SHSTOCKICONINFO psii);

        /// <summary>
        /// Releases an icon handle such as the one returned in SHFILEINFO or SHSTOCKICONINFO once
        /// it has been turned into a managed image.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr handle);
        /// <summary>
        /// cbSizeFileInfo must be the marshalled size of SHFILEINFO, and uFlags takes the SHGFI
        /// values above.
        /// </summary>
        [DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);


        /// <summary>
        /// Called with an fMode of zero, it returns the byte size of the DEVMODE buffer needed, and
        /// with the output and input flags it reads or applies printer settings through the two
        /// buffers.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter,
          [MarshalAs(UnmanagedType.LPStr)] string pDeviceName, IntPtr pDevModeOutput,
          IntPtr pDevModeInput, int fMode);


        /// <summary>
        /// GlobalLock, GlobalUnlock and GlobalFree work together: lock a global memory handle to
        /// get a pointer, unlock it when done, then free the handle.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalFree(IntPtr hMem);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string printerName);


        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// nCmdShow is a standard ShowWindow code, and the call returns without waiting for the
        /// target window to act on it.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);


        /// <summary>
        /// Returns the length written, or the buffer length needed if the buffer is too small, and
        /// zero on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetLongPathName(string shortPath, System.Text.StringBuilder longPathBuffer, uint bufferLength);


        #endregion



        #region TransferTypes
        /// <summary>
        /// Static, so the value is shared by every instance in the process.
        /// </summary>
        public static bool isInsideSpecialFolder;
        #endregion

        private DriveMonitorService driveMonitor;

        /// <summary>
        /// Last sorted column and direction for each list, so a later sort or refresh can reapply
        /// or toggle the same order.
        /// </summary>
        private DataGridColumn _lastSortedColumn;
        private System.ComponentModel.ListSortDirection _lastSortDirection;
        private DataGridColumn _RightlastSortedColumn;
        private System.ComponentModel.ListSortDirection _RightlastSortDirection;
        private DispatcherTimer _noInternetTimer;

        #region Authentication

        //Added for version >= 13.3.2
        //Authentication for FT when LAUNCHED FROM VIEWER LAUNCHER
        private bool AuthenticationForViewerLaunch()
        {
            // Starts true and only turns false on a host code of 0, so any other host reply counts
            // as success.
            bool bAuthSuccess = true;

            // The one-byte marker goes first, ahead of the protocol number, and the host code is
            // read only after both sends.
            byte[] ackData = { 223 };
            SocketCommunication.GetInstance.Send(ackData, 1, 0, false);

            //Send protocol
            int iProtocol = 1;
            // BitConverter uses the machine byte order, so on x86 and x64 the value 1 is sent as
            // 01 00 00 00.
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(iProtocol), 4, 0, false);
            RPCFTLog.WriteLogFile($"FT-Initiator : Protocol Value [{iProtocol.ToString()}]");

            byte[] retBuff = new byte[4];
            // Reads the four-byte host reply into retBuff, which ToInt32 then decodes in the same
            // machine byte order used for sending.
            SocketCommunication.GetInstance.Receive(ref retBuff, 4, 0, 0, false);
            int hostAuthCode = BitConverter.ToInt32(retBuff, 0);
            RPCFTLog.WriteLogFile($"FT-Initiator : AuthenticationForViewerLaunch : Host Protocol Value : {hostAuthCode.ToString()}");

            if (hostAuthCode == 0)
            {
                App.AuthFailed = true;
                RPCFTLog.WriteLogFile("Protocol Mismatch");
                System.Windows.MessageBox.Show(strings.Message_AnerroroccurredTryagain);
                // Invoke is synchronous, so the shutdown and the process kill run on the UI thread
                // before this method moves on.
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new System.Windows.Forms.MethodInvoker(
                        delegate
                        {
                            Application.Current.Shutdown();
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }));

                bAuthSuccess = false;
            }
            else
            {
                // Only 2 is treated as a MAC host here, so a reply of 4 is accepted with no flag
                // set, unlike in Authentication.
                if (hostAuthCode == 2)
                {
                    App.ISHostMAC = true;
                    RPCFTLog.WriteLogFile("MAC Host");
                }
                RPCFTLog.WriteLogFile("FT-Initiator : Protocol Matched");
            }
            return bAuthSuccess;
        }
        /// <summary>
        /// Returns true for any module type that is neither FT_Sender nor CommandLine, because
        /// neither branch runs and the initial value stays.
        /// </summary>
        private bool Authentication(bool reconnection = false)
        {
            bool bAuthSuccess = true;

            //Send CMD to authenticate
            if ((ModuleType)App.ViewerModule == ModuleType.FT_Sender)
            {
                // On reconnection the host-key step is skipped, but the marker byte and the
                // protocol exchange below are still sent.
                if (!reconnection)
                {
                    UpdateMultipleTransferLogsUI("Authenticating");

                    bAuthSuccess = HostKeyAuthentication(reconnection);

                    if (bAuthSuccess)
                    {
                        UpdateMultipleTransferLogsUI("Authenticated");
                    }
                    else
                    {
                        UpdateMultipleTransferLogsUI("Authenication failed");
                        // Returning here means no handshake bytes are sent after a failed key
                        // check.
                        return bAuthSuccess;
                    }
                }

                byte[] ackData = { 223 };
                SocketCommunication.GetInstance.Send(ackData, 1, 0, false);

                //Send protocol
                int iProtocol = 1;

                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(iProtocol), 4, 0, false);
                RPCFTLog.WriteLogFile($"FT-Initiator : Authentication : Viewer Protocol Value [{iProtocol.ToString()}]");

                byte[] retBuff = new byte[4];
                SocketCommunication.GetInstance.Receive(ref retBuff, 4, 0, 0, false);
                int hostAuthCode = BitConverter.ToInt32(retBuff, 0);
                RPCFTLog.WriteLogFile($"FT-Initiator : Authentication : Host Protocol Value : {hostAuthCode.ToString()}");

                if (hostAuthCode == 0)
                {

                    App.AuthFailed = true;
                    RPCFTLog.WriteLogFile("Protocol Mismatch");
                    // The message box is shown on the UI thread, and the process is shut down and
                    // killed after it is closed.
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                        new System.Windows.Forms.MethodInvoker(
                        delegate
                                {
                                    CommonUtilityFunctions.ShowMsgBox(this, strings.Message_AnerroroccurredTryagain, 1, string.Format(strings.RemotePCHeader, ProductInfo.Name));
                                    Application.Current.Shutdown();
                                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                                }));

                    bAuthSuccess = false;
                }
                else
                {
                    // Both 2 and 4 mark the host as MAC, but only 2 also turns off the
                    // insufficient-space check, e.g. a reply of 4 sets App.ISHostMAC and leaves
                    // CheckForInsufficientSpace unchanged.
                    if (hostAuthCode == 2 || hostAuthCode == 4)
                    {
                        if (hostAuthCode == 2)
                        {
                            App.CheckForInsufficientSpace = false; // Add this flag to avoid insufficient space check for 13.3.2 version
                        }

                        App.ISHostMAC = true;
                        RPCFTLog.WriteLogFile("MAC Host");
                    }
                    RPCFTLog.WriteLogFile("FT-Initiator : Protocol Matched");
                }
            }
            else if (ModuleType.CommandLine == App.ViewerModule)
            {
                UpdateMultipleTransferLogsUI("Authenticating");
                bAuthSuccess = AdminCredAuthentication(reconnection);
                if (bAuthSuccess)
                {
                    UpdateMultipleTransferLogsUI("Authenticated");
                }
                else
                {
                    UpdateMultipleTransferLogsUI("Authenication failed");
                    return bAuthSuccess;
                }
            }

            return bAuthSuccess;
        }

        public void InitiateReconnectionAuthFailureForFT()
        {
            // The sleep blocks whichever thread calls this method for the whole second.
            Thread.Sleep(1000); // wait to check unexpected disconnection, in which case file transfer will not start
            // Passes the reason Authentication, a zero argument and the retry message through to
            // InitiateReconnection.
            InitiateReconnection("Authentication"
                , 0, "Retry with new admin credentials");
        }
        #endregion
    }
}
