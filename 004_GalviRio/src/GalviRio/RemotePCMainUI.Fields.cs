// the launcher's classes (ZaldaRio.csproj) and 003's RelayCommand (ChatAppWpf.csproj), under the viewer's names
global using Launch = RPCWebOpener;
global using CoreViewerPipeMessageQue = RPCWebOpener.CoreViewerPipeMessageQue;
global using PrintScreen = ZaldaRio.PrintScreen;
global using RelayCommand = ChatAppWpf.RelayCommand;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GalviRio.PopUpWindows;

namespace GalviRio
{
    /// <summary>
    /// State of the main window that its other pieces use.
    /// </summary>
    public partial class RemotePCMainUI
    {
        // Host lists
        public List<RemoteHostModel> CompleteHostList = new List<RemoteHostModel>();
        public List<RemoteHostModel> CompleteHostListScheduler = new List<RemoteHostModel>();
        public List<RemoteHostModel> SelectedItemsList = new List<RemoteHostModel>();
        public List<ResourceDetails> ResourcesDetailsList = new List<ResourceDetails>();
        public List<SchedulerDetails> SchedulerDetailsList = new List<SchedulerDetails>();
        public List<ResourceSchedulerGroup> ResourceSchedulerGroupList = new List<ResourceSchedulerGroup>();
        public HashSet<ComputerFilter> FilteredTypes = new HashSet<ComputerFilter>();
        public HashSet<OSFilter> OSFilteredTypes = new HashSet<OSFilter>();
        public HashSet<DeviceFilter> DeviceFilteredTypes = new HashSet<DeviceFilter>();
        public HashSet<string> GroupFilteredTypes = new HashSet<string>();
        public HashSet<ComputerFilter> SchedulerFilteredTypes = new HashSet<ComputerFilter>();
        public HashSet<OSFilter> SchedulerOSFilteredTypes = new HashSet<OSFilter>();
        public HashSet<DeviceFilter> SchedulerDeviceFilteredTypes = new HashSet<DeviceFilter>();
        public HashSet<string> SchedulerGroupFilteredTypes = new HashSet<string>();
        public Thread FilterThread;
        public Thread RemoteToScheduleSwitchThread;

        // Sessions
        public List<ActiveConnectionDetails> ActiveConnectionDetailsList = new List<ActiveConnectionDetails>();
        public List<CodeEngineConnectionDetails> PerformanceViewerSessionDetailsList = new List<CodeEngineConnectionDetails>();
        public List<AttendedSessionIDDetails> ActiveAttendedConnectionDetailsList = new List<AttendedSessionIDDetails>();
        public List<GetHostStateDetails> GetHostStateDetailsList = new List<GetHostStateDetails>();
        public AttendedSessionIDDetails sessionIDDetails;
        public AttendedAccessHostDetail hostDetails;

        // Broker websockets and pipes
        public WebSocketClient webSockForHostList;
        public WebSocketClient restartWebSockForHostList;
        public bool bUIWebSocketFailed;
        public Task wscTask;
        public CancellationTokenSource wscCancellationTokenSource = new CancellationTokenSource();
        public CancellationToken wscCancellationToken;
        public NamedPipeClient namedPipeClient;
        public Task PipeConnectionWithPerfViewerTask;
        public CancellationTokenSource PipeConnectionWithPerfViewerCancellationTokenSource = new CancellationTokenSource();
        public CancellationToken PipeConnectionWithPerfViewerCancellationToken;
        public bool IsPerformancePipeConnectionSuccess;
        public bool ReconnectionSuccess;

        // Windows kept open by the main window
        public TrayNotifyIcon TrayNotifyIconObj;
        public ToastPopUP HostToastPopUPObj;
        public ToastPopUP HideToastPopUpObj;
        public StickyNote stickyNote;
        public VirtualDisplay VirtualDisplayObj;
        public UpgradeBox objUpgradeBox;
        public ShareMyDesktop shareMyDesktopWindow;
        public NetWorkErrorWindow NetWorkErrorWindowObj;
        public ProxySetting objProxySetting;

        // Launch and account state
        public bool IsLaunchedFromMSIInstallation;
        public bool IsLaunchedfromLFMSI;
        public bool IsLaunchedDuringFreshInstallation;
        public bool IsLaunchedDuringOverrideInstallation;
        public bool bApplicationLaunchFromStartup;
        public bool IsGroupnameFromMSI;
        public bool shouldRetainOldValues;
        public bool IsFreshLogin;
        public bool IsInitialLogin;
        public bool bUserAccountPlaneChanged;
        public bool bRefreshButtonClick;
        public bool IsEnableNotNowIsVisible;
        public bool IsUserUnlockedSettings;
        public bool isCompactUI;
        public bool IsWindows7orAbove = Environment.OSVersion.Version >= new Version(6, 1);
        public bool IsWindows10orAbove = Environment.OSVersion.Version.Major >= 10;

        // Tree view interaction
        public RemoteHostModel LastCtrlKeyboardNavigationItem;
        public RemoteHostModel LastMouseOverItem;
        public RemoteHostModel MouseDownHostItem;
        public RemoteHostModel LastShiftItem;
        public RemoteHostModel LastCtrlItem;
        public Point LastMouseDownPoint;
        public bool IsDraggingTreeViewItem;
        public bool IsContextMenuOperationOpen;
        public bool IsScrollBarVisible;
        public bool IsSchedulerScrollBarVisible;
        public double CurrentMainUITreeViewBroderWidth;
        private bool _isMoveLocked;

        // Performance viewer and list refresh tasks
        public RemotePCMainUI MainUI => this;
        public uint PerformanceHardWareStatus;
        public bool SystemThemeEventIsSet;
        public Task GetGroupDetailsTask;
        public CancellationTokenSource GetGroupDetailsCancellationTokenSource = new CancellationTokenSource();
        public CancellationToken GetGroupDetailsCancellationToken;
        public Task GetSchedulerDetailsTask;
        public CancellationTokenSource GetSchedulerDetailsCancellationTokenSource = new CancellationTokenSource();
        public CancellationToken GetSchedulerDetailsCancellationToken;

        // Backing fields of the bound properties
        private ObservableCollection<RemoteHostModel> _remotehostobscoldata = new ObservableCollection<RemoteHostModel>();
        private ObservableCollection<RemoteHostModel> _remotehostobscoldataScheduler = new ObservableCollection<RemoteHostModel>();
        private bool _isSchedulerUI;
        private int lowerWrapItemCount;
        private HorizontalAlignment lowerbannersCPHA = HorizontalAlignment.Left;
        private RelayCommand hostOperationCmd;
        private RelayCommand groupOperationCmd;
        private bool _isUserClose;
        public bool strReInstall;

        // Window messages handled by WndProc
        const int WM_COPYDATA = 0x004A;
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_CLOSE = 0xF060;
        const int SC_MINIMIZE = 0xF020;
        const int SC_MAXIMIZE = 0xF030;
        const int WM_QUERYENDSESSION = 0x0011;
        const int WM_ENDSESSION = 0x0016;
        const int WM_NCLBUTTONDOWN = 0x00A1;
        const int WM_DISPLAYCHANGE = 0x007E;
        const int WM_DPICHANGED = 0x02E0;
        const int WM_HOTKEY = 0x0312;

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        [DllImport("kernel32.dll")]
        static extern uint GetLastError();
    }
}
