using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ObriTo.Common;
using WebSocketClient;

namespace ObriTo
{
    /// <summary>
    /// Members of the main window that its pieces use and none declares: the service-event and
    /// refresh threads, state flags, timers, the tray icon and the child windows it keeps open.
    /// </summary>
    public partial class RemotePCSuit
    {
        #region Threads
        private Thread AuthHostEventthread, AuthHostKillEventthread, BHSEventThread, CodecUpdateValuesAgain, DisableWindowsLoginThread, EnableWindowsLoginThread;
        private Thread FetchCodecProxyPnoThread, GroupUpdateRefreshThread, PasswordChangeEventThread, RefreshUIThread, RestoreWallpaperThread, SSOChangeEventThread;
        private Thread ShowConfigureGridThread, StartCommunicationWithPerformanceThread, UpgradeInfoEventThread, WaitForOTPErrorReportThread, WaitForRPCVideoChatFromHostEventthread, WaitforRebootEventThread;
        private Thread WaitforRemoteRebootEventThread, WinAutoLoginUIThread, AccessTokenCheckThread, AccountStatusChangeEventThread, AddGroupEventThread, AutoRefreshThread;
        private Thread BHSThread, ChangePersonalKeyEventThread, CodecConnectionThread, CodecPnoThreadAgian, DeleteGroupEventThread, EndSessionReceiveEventthread;
        private Thread LogoutEventThread, OTAThread, PolicyThread, PrinterInstallThread, PublicIPThread, RemoveEmailEventthread;
        private Thread RemoveHostReceiveEventthread, RenameEmailEventthread, RenameGroupEventThread, RenameReceiveEventthread, RestartWebSocketThread, SendMessageToHostEventthread;
        private Thread ShortCutServerThread, SuitePingThread, SuiteWebsocketForRefreshThread, UserTypeThread, ViewerAutoRefreshThread;
        private Thread m_UpdateNowThread, m_accMonitorThread, m_credentialMonitorThread;
        private System.Windows.Threading.DispatcherTimer Timer;
        #endregion

        #region Flags
        private bool AutoCloseunattendedDisable, CanMoveComputers, DisableContextMenu, IgnoreAutoRefresh, Intellisense, IsListItemClicked;
        private bool Logout_AlwaysON_Disable, NoHostForUser, OnlineGridExpanded, OverRide_AlwayaON_Disable, PreferenceLoading, ViewerLoggedIn;
        private bool _IsDragging, bConnectClick, bHostlist_contextmenu_Opened, bInternet, bNetWorkRestarted;
        private bool bSSOLogin, bSelfCompterOnline, bSelfComputerInsession, bUserSettingsChanged, balloonVisFlagHelp2;
        private bool exitFromTray, focusKeyDownUsername, focusKeydown, isInstanceActive, isSearch, m_isDisableActive;
        private bool m_isRPCShutdown, m_isUAccessSetup, mouseclickdownUsername, noInternet, preventDoubleRefresh, updatingConnectionStatus;
        #endregion

        public static bool balloonVisFlagHelp1;

        #region Timers
        private DispatcherTimer ErrorTimer, KeyDesribe, NotificationCloseTimer, timerViewerClose, CpuCheckTimer, ScreenshotNCloseTimer;
        private DispatcherTimer timerHelp1, timerHostClose, timerTrusted;
        #endregion

        #region State
        public bool MouseEnterForUsername, MouseEnterForSessionID, mouseclickdownSessionID;
        public static bool ToastPopUpAlreadyDisplayed;
        private bool AvoidMouseOverIssue, Istimevalid, AutoCloseInstant;
        private System.Threading.Timer timer;
        private List<GroupListDataModel> HostList = new List<GroupListDataModel>();

        /// <summary>
        /// Set once the account's e-mail and password unlocked the locked preferences.
        /// </summary>
        public bool IsUserUnlockedSettings;

        /// <summary>
        /// An error reply of the account API: {"errors":[{"code":..,"description":..}]}.
        /// </summary>
        public class RootObject
        {
            public List<Error> errors { get; set; }
            public string status { get; set; }
            public string message { get; set; }
        }

        public const string Blue = "Blue";
        public const string Green = "Green";
        public const string Red = "Red";
        public const string RTC = "Black";
        private const int COMPUTERS = 0, GROUPS = 1, USERS = 2;
        private const string PRINTERNAME = "RemotePC Printer";
        private const int SPI_SETDESKWALLPAPER = 20;
        private const int VER_SUITE_BLADE = 0x400;
        private int LoadedView = COMPUTERS;
        private int RetryCounter, WinOrMac;
        private double leftprev, topprev, windowActualWidth;
        private Point location, _startPoint;
        private DateTime _time1, _time2;
        private IntPtr _Handle;
        private readonly object _ConnectlockObject = new object();
        private readonly object _grouplockObject = new object();
        private string _lastExpandGroupName, Pipe_Color, Pipe_HostDesc, Pipe_Message;
        private char OStype;
        private string m_instHostDesc = string.Empty, m_instHostkey = string.Empty, m_instMachineID = string.Empty, m_instPassword = string.Empty, m_instUsername = string.Empty;
        public GroupListDataModel ContextMenuClickedItem, ContextMenuClickedGroup, lastHeldItem;
        private List<GroupListDataModel> ClonedObsColGrpHostListData = new List<GroupListDataModel>();
        private Queue<string> ChangeListQueue = new Queue<string>();
        private Queue<_Jqueue> JsonQue = new Queue<_Jqueue>();
        private Dictionary<string, string> OnlineHoststryingConnection = new Dictionary<string, string>();
        private Dictionary<string, int> instantSessionIds = new Dictionary<string, int>();
        private Dictionary<string, int> ViewerProcessIdForHostsDictionary = new Dictionary<string, int>();
        private Dictionary<string, WhiteBoardToolbar> ViewerWhiteboardToolbarThreadDict = new Dictionary<string, WhiteBoardToolbar>();
        private DispatcherTimer AvoidMouseOverIssuetimer, FreeTrialBannerTimer;
        #endregion

        /// <summary>
        /// Raises PropertyChanged for the bindings of the view.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The status window's disable button: the same as the tray's enable/disable item.
        /// </summary>
        internal void DisableRemoteAccessFromStatusWindow()
        {
            EnableDisableRPCFromTray(this, EventArgs.Empty);
        }

        /// <summary>
        /// The compact view's feedback button sends through this window's mail thread.
        /// </summary>
        internal void StartFeedbackMail()
        {
            new Thread(SendMailThread) { IsBackground = true }.Start();
        }

        #region Windows and helpers kept open
        private HealthDataWindow HDObject;
        private HelpWindow BalloonDown;
        private HelpWindow BalloonUp;
        public HostCompactView hostCompactView;
        private HostDescForAutoEnable RenameComputer;
        public InternetErrorWindow IEW;
        private static ManagementScope oManagementScope;
        private MultipleMonitorMsg MonitorMsg;
        private Notification.RemoteUpdate NotificationForWOl;
        public NotifyIcon notifyIcon;
        public bool bForceClose;
        private ObriTo.RPC_Components.RPCViewer m_rpcViewer;
        private PartnerUpgrade RemotePartnerUpgrade;
        private PersonalKey PersonalKeyBox;
        private Process proc;
        private ProcessStartInfo psi;
        private RPCMessageBox msgbx;
        private RPCPerformancePipe pipeClient;
        private RPCToolbar rt;
        private RPCWebSocketClient webSockForHostList;
        private Random m_randomGenerator;
        private ScreenShotNotification NotificationforScreenshot;
        private Server serverHandler;
        public StatusWindow sw;
        private StickyNote stickyNote;
        public ToastPopUp_New BallonPopUp;
        private UpdateContent updateCon;
        private RPCWebSocketClient webSockForInstant;
        private WhiteBoardToolbar ViewerWhiteboardToolbar;
        #endregion
    }
}
