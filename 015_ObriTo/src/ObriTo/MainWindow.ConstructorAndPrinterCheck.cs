/*
 * Constructs the main window and starts the background work it depends on. Field initializers run
 * first and create the ini wrappers, lists and dictionaries. The constructor body then sets
 * process-wide rendering and TLS options, starts a connectivity timer and a service CPU timer,
 * loads the XAML, restores the remembered login name and starts the named-pipe and shortcut
 * listeners. It also starts a long series of STA or background threads that each wait on a
 * service-signalled event. Near the end it checks the registry for the printer entry and stores
 * the result as 1 or 0 in the settings ini. WaitForShowConfigureGridFromService is one of those
 * waiting loops; it resets a global manual-reset event after each signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Web.Script.Serialization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ObriTo;
using WebSocketSharp;
using System.Timers;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO.Compression;
using System.ServiceProcess;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Collections.ObjectModel;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        //---------//
        //Variables//
        //---------//

        public string AGENT = "RemotePC Windows:";
        public bool bShowConfigWindow = true;

        public string PerformanceErrorReportID = string.Empty;

        string PipeName = string.Empty;
        
        //To move list data model
        public List<GroupListDataModel> ToMoveComputer = new List<GroupListDataModel>();
        
        public string ErrorReportUniqueID = string.Empty;
        public string ErrorReportDate = string.Empty;
        public bool isExpandFirstTime = true;

        #region Host Lists

        public List<GroupListDataModel> CompleteHostList = new List<GroupListDataModel>();
        public List<GroupListDataModel> OnlineList = new List<GroupListDataModel>();
        public List<GroupListDataModel> InsessionList = new List<GroupListDataModel>();
        public List<GroupListDataModel> OfflineList = new List<GroupListDataModel>();
        /// <summary>
        /// This is a list of key/value pairs rather than a Dictionary, so duplicate keys are
        /// allowed and entries keep their insertion order.
        /// </summary>
        public List<KeyValuePair<string, string>> MachineListDict = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// These private temp lists have the same element type as the public host lists above, and
        /// each starts empty.
        /// </summary>
        List<GroupListDataModel> tempCompleteList = new List<GroupListDataModel>();
        List<GroupListDataModel> tempOnlineList = new List<GroupListDataModel>();
        List<GroupListDataModel> tempInsessionList = new List<GroupListDataModel>();
        List<GroupListDataModel> tempOfflineList = new List<GroupListDataModel>();
        /// <summary>
        /// This is a plain List, not an ObservableCollection, so adding to or removing from it
        /// raises no collection-change notification to any bound control.
        /// </summary>
        public List<GroupListDataModel> Ent_ObsColGrpHostListData = new List<GroupListDataModel>();
        public List<GroupListDataModel> OriginalObsColGrpHostListData = new List<GroupListDataModel>();
        List<string> StoredSessionIDCompleteList = new List<string>();
        List<string> StoredSessionIDSearchList = new List<string>();
        List<string> StoredUsernameCompleteList = new List<string>();
        List<string> StoredUsernameSearchList = new List<string>();

        #endregion

        #region Instances

        /// <summary>
        /// Each debounce field is its own instance, so whatever pending state one of them holds is
        /// not shared with the other.
        /// </summary>
        NonUIDebounceDispatcher IPdebounceTimer = new NonUIDebounceDispatcher();
        NonUIDebounceDispatcher PolicydebounceTimer = new NonUIDebounceDispatcher();
        List<string> MultipleUsernameList = new List<string>();
        List<string> TobeRenamedList = new List<string>();
        string stickyNoteViewerName = string.Empty;
        string LastInstantViewerAT = string.Empty;
        bool m_isNewUser = true;
        string hostUserName = string.Empty;
        string hostPassword = string.Empty;
        IntPtr _Attributes = IntPtr.Zero;
        /// <summary>
        /// Captured once while the field initializers run, so it holds the Windows identity of the
        /// thread that constructed the window, not of any later caller.
        /// </summary>
        System.Security.Principal.WindowsIdentity _user = System.Security.Principal.WindowsIdentity.GetCurrent();
        /// <summary>
        /// A second Add with a key already present throws ArgumentException, so code that fills
        /// this must use the indexer or check ContainsKey first.
        /// </summary>
        Dictionary<string, RPCMessageBox> printscreentypeMessagebox = new Dictionary<string, RPCMessageBox>();

        #endregion

        #region List<> Variables

        /// <summary>
        /// These four expand-state lists start empty and are public, so any part of the class can
        /// read or change them.
        /// </summary>
        public List<string> AllComputerExpandGroupList = new List<string>();
        public List<string> OnLineExpandGroupList = new List<string>();
        public List<string> OffLineExpandGroupList = new List<string>();
        public List<string> InSessionExpandGroupList = new List<string>();

        #endregion

        #region Ini Files

        //Ini files
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Both wrappers exist before the constructor body runs, and the constructor reads General
        /// Settings and DesktopIconClick values through ini. Later steps build separate IniFile
        /// instances over the same file names instead of reusing these fields.
        /// </summary>
        IniFile ConfigIni = new IniFile("RPCConfig.ini");

        #endregion

        #region String Variables

        string m_currentHostList = "";
        string m_viewerUsername = "";
        string m_viewerPassword = "";

        #endregion

        #region Boolean Variables

        bool EnableInstantAccess = true;

        #endregion

        #region Session ID

        string storedSessionIDText = string.Empty;
        public string generatedSessionID = string.Empty;

        #endregion

        #region 

        bool m_isNewAccount = true;
        string m_p2pServerIPAddress = "";
        public string HostDescForUpdate = string.Empty;
        public string HostDescForOLDUpdate = string.Empty;
        string CName = string.Empty;
        string MACID = string.Empty;
        string OSName = string.Empty;

        #endregion

        #region Dictionary Variables

        /// <summary>
        /// These public dictionaries start empty. HealthDataDic maps string keys to flags, while
        /// HealthDataStaticDic maps them to strings.
        /// </summary>
        public Dictionary<string, string> ToolBarDic = new Dictionary<string, string>();
        public Dictionary<string, bool> HealthDataDic = new Dictionary<string, bool>();
        public Dictionary<string, string> HealthDataStaticDic = new Dictionary<string, string>();
        public Dictionary<string, bool> MultipleMon = new Dictionary<string, bool>();
        /// <summary>
        /// Popups are keyed by string, so a key can hold at most one WinAutoLoginPopup at a time.
        /// </summary>
        public Dictionary<string, WinAutoLoginPopup> WinAutoLoginDic = new Dictionary<string, WinAutoLoginPopup>();
        #endregion

        #region Other Variables

        private string HostOSVer = string.Empty;
        private string SelectedGroupInfo = string.Empty;
        public bool bShowDefaultGroup = true;

        #endregion

        #region Binding Fields

        /// <summary>
        /// Backing fields for bound properties. Every Visibility field in this region starts
        /// Collapsed, so each bound element is hidden until its property is changed. Once
        /// DataContext is set to the window, the bindings resolve against this class.
        /// </summary>
        string _expandGroupName = string.Empty;
        public List<string> GroupNamesList = new List<string>();
        Visibility _showUpperGrid = Visibility.Collapsed;
        Visibility _showUpperGridCompact = Visibility.Collapsed;
        Visibility _showLoggedInLabel = Visibility.Collapsed;
        Visibility _showLoggedInLabelCompact = Visibility.Collapsed;
        Visibility _showLoginLabel = Visibility.Collapsed;
        Visibility _showLoginLabelCompact = Visibility.Collapsed;
        Visibility _showSearch = Visibility.Collapsed;
        Visibility _showSearchCompact = Visibility.Collapsed;
        Visibility _showSearchCloseImage = Visibility.Collapsed;
        Visibility _showSearchCloseImageCompact = Visibility.Collapsed;
        Visibility _showAddGroupIcon = Visibility.Collapsed;
        Visibility _showAddGroupIconCompact = Visibility.Collapsed;
        Visibility _showTBLine = Visibility.Collapsed;
        Visibility _showTBLineCompact = Visibility.Collapsed;
        Visibility _showExpandCollapseIcon = Visibility.Collapsed;
        Visibility _showExpandCollapseIconCompact = Visibility.Collapsed;
        Visibility _showRefreshIcon = Visibility.Collapsed;
        Visibility _showRefreshIconCompact = Visibility.Collapsed;
        Visibility _showOneTimeRPCGrid = Visibility.Collapsed;
        Visibility _showOneTimeRPCGridCompact = Visibility.Collapsed;
        Visibility _showConnectOneTimeRPCGrid = Visibility.Collapsed;
        Visibility _showConnectOneTimeRPCGridCompact = Visibility.Collapsed;
        bool _instantAccessButtonEnabled = true;
        string _noListContent = string.Empty;
        Visibility _allowWindowsLoginVis = Visibility.Collapsed;
        Dictionary<string, int> INA_Slider_Dic = new Dictionary<string, int>();
        string _username = "";
        string _sessionIDEditText = "";
        bool _setupUAccessEnabled = true;
        /// <summary>
        /// The initial button text comes from the localized resource strings and is looked up while
        /// the field initializers run, before the constructor body starts.
        /// </summary>
        string _setupUAccessContent = ObriTo.Properties.strings.String_ConfigureNow;
        string _rpcHostStatusColor = "#f65a5a";
        bool _connectButtonEnabled = true;
        string WhiteBoardCheckedEvent = string.Empty;
        string WhiteBoardUnCheckedEvent = string.Empty;
        List<GroupNameID> _lstGroupNameID = new List<GroupNameID>();
        List<GroupListDataModel> FinalCollection = new List<GroupListDataModel>();
        public string strInstantID = string.Empty;

        #endregion

        #region Limits

        int HTTPTIMEOUT = 12000;
        /// <summary>
        /// These limits are ordinary instance fields, not constants, so any code in the class can
        /// change them at run time.
        /// </summary>
        int m_maxForHostDesc = 99;
        int m_maxForPwd = 9999;
        int m_machineID = 999999999;
        public string m_fullData = "";

        #endregion

        #region Feedback

        string _fbUsernameText = "";
        string _fbContactNoText = "";
        string _fbMsgText = "";
        /// <summary>
        /// Environment.SpecialFolder.Personal resolves to the Documents folder of the account
        /// running the process. The path is computed once, when the window is built.
        /// </summary>
        string _SaveRecordingFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        #endregion

        #region Search

        List<GroupListDataModel> SortedGroups = new List<GroupListDataModel>();
        /// <summary>
        /// Each search dictionary maps a string key to its own list of host entries, and each
        /// starts empty.
        /// </summary>
        Dictionary<string, List<GroupListDataModel>> toSearchOnlinedict = new Dictionary<string, List<GroupListDataModel>>();
        Dictionary<string, List<GroupListDataModel>> toSearchOfflinedict = new Dictionary<string, List<GroupListDataModel>>();
        Dictionary<string, List<GroupListDataModel>> toSearchInsessiondict = new Dictionary<string, List<GroupListDataModel>>();
        Dictionary<string, List<GroupListDataModel>> toSearchFulldict = new Dictionary<string, List<GroupListDataModel>>();
        public string GroupName = string.Empty;

        #endregion

        //------------// 
        //Constructor//
        //-----------//
        public RemotePCSuit()
        {
            // ProcessRenderMode is process-wide, so this forces software rendering for every WPF
            // window in the process. It is set before InitializeComponent so the first render
            // already uses it.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            // This replaces the process-wide protocol set used by ServicePointManager with TLS
            // 1.0, 1.1 and 1.2. Every later HttpWebRequest or WebClient in the process can then
            // negotiate any of the three.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            RPCSuiteLog.WriteLogFile("InitializeComponent");            

            string isServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();
            
            // The codec JSON files are written only when App.ProductName equals this exact,
            // case-sensitive literal. The same test guards the codec update thread and the proxy
            // fetch thread further down.
            if ("RemotePC" == App.ProductName)
            {
                CodecJson.Instance.JsonForCodecSettings();
                CodecJson.Instance.JsonForCodecProxySettings();
                RPCSuiteLog.WriteLogFile("Create Codec Json Files in RemotePCSuit");
            }

            //Checks whether it is flagged or not.
            HandleRequestToBringIntoView = false;
            // The collection is created and its handler attached before InitializeComponent. The
            // handler therefore already runs for any add, remove or reset made while the XAML
            // loads.
            SelectedNodes = new ObservableCollection<GroupListDataModel>();
            SelectedNodes.CollectionChanged += SelectedNodes_CollectionChanged;
            // The connection state that drag-and-drop and the group dialogs check.
            Timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            // A DispatcherTimer ticks on the thread that created it, here the UI thread, so
            // IsConnectedtoInternet can touch controls directly. The first tick comes five seconds
            // after Start, not at once.
            Timer.Tick += this.IsConnectedtoInternet;
            Timer.Start();
            // Host-list messages queued by the broker websocket are applied by the incremental refresh.
            ObriTo.Common.CQJson.GetInstance.Handler = ExecuteIncRefresh;

            // CpuCheck Interval
            CpuCheckTimer = new System.Windows.Threading.DispatcherTimer();
            // A DispatcherTimer does not tick on Start, so the first service CPU check happens an
            // hour after construction and then every hour after that.
            CpuCheckTimer.Interval = TimeSpan.FromMinutes(60);
            CpuCheckTimer.Tick += new EventHandler(GetServiceCPUusage);
            CpuCheckTimer.Start();

            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentUICulture;

            try
            {
                // Builds the XAML tree, so the named controls used below exist only after this
                // returns. An exception here is logged and not rethrown, so construction carries
                // on.
                InitializeComponent();

                // The window is hidden right after loading, so it stays off screen during the rest
                // of construction. Refresh is then passed the window itself.
                this.Hide();
                
                Refresh(this);

                // The Login value under DesktopIconClick is compared with the exact string true.
                // Any other value, including a missing one, puts focus on the username box.
                if (ini.Read("Login", "DesktopIconClick") != "true")
                {
                    username.Focus();
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception @ InitializeComponent [" + e.ToString() + "]");
            }

            if ("RemotePC" == App.ProductName)
            {
                try
                {
                    // This abort-then-recreate pattern recurs for every thread stored in a field
                    // below. A live earlier thread is aborted, which raises ThreadAbortException
                    // inside it, and a fresh thread is created. The field then refers to only one
                    // running waiter.
                    if (CodecUpdateValuesAgain != null && CodecUpdateValuesAgain.IsAlive)
                    {
                        CodecUpdateValuesAgain.Abort();
                    }
                    CodecUpdateValuesAgain = new System.Threading.Thread(WaitForCodecJsonUpdateEventFromService);
                    // SetApartmentState must be called before Start, otherwise it throws, so every
                    // thread below sets STA first and starts afterwards.
                    CodecUpdateValuesAgain.SetApartmentState(System.Threading.ApartmentState.STA);
                    CodecUpdateValuesAgain.Start();
                }
                catch (Exception)
                {
                }
            }

            // The pipes listen from construction: a window started in the tray is never loaded.
            serverHandler = new Server(this);
            // The pipe path joins the local pipe prefix with App.PipePartialName, so the listening
            // name changes with that value. Start is called only after the name is assigned.
            serverHandler.PipeName = @"\\.\pipe\RPC" + App.PipePartialName;
            serverHandler.Start();
            // The desktop-shortcut program hands its machine IDs to this listener.
            ShortCutServerThread = new System.Threading.Thread(StartServer) { IsBackground = true };
            // Background threads do not keep the process alive, so this listener and the ones
            // started below end when the last foreground thread exits.
            ShortCutServerThread.Start();
            new System.Threading.Thread(NetWorkMonitor) { IsBackground = true }.Start();
            // The session toast, tray and leave-note listeners wait on the service's events.
            new System.Threading.Thread(HostGoingToInsession) { IsBackground = true }.Start();
            // None of these threads is stored in a field, so nothing in the class can later join
            // or abort them.
            new System.Threading.Thread(HostComingOutOfInsession) { IsBackground = true }.Start();
            new System.Threading.Thread(HideTrayEvent) { IsBackground = true }.Start();
            new System.Threading.Thread(ShowTrayEvent) { IsBackground = true }.Start();
            new System.Threading.Thread(WaitingForLeaveNoteEvent) { IsBackground = true }.Start();

            //Clear performance viewers details
            IniFileForUnicode perfINI = new IniFileForUnicode("HostDesc.ini");
            // The count is set to 0 and the machine list to empty in the perf_multiple_conn
            // section on every construction. Viewer entries written earlier are therefore not
            // carried into this session.
            perfINI.Write("perf_count", "0", "perf_multiple_conn");
            perfINI.WriteUnicode("perf_machine_list", "", "perf_multiple_conn");
            RPCSuiteLog.WriteLogFile("Clear Performance Connected Viewers @ RemotePCSuit");

            try
            {
                // bSSOLogin chooses which box receives the remembered name: the normal username
                // box or the SSO username box.
                if (!bSSOLogin)
                {
                    // RememberMe must equal 1 exactly. When a stored name is restored, focus moves
                    // to the password box; when the stored name is empty, focus stays on username.
                    if (ini.Read("RememberMe", "General Settings") == "1")
                    {
                        username.Text = ini.Read("Username", "DesktopIconClick");

                        if (!string.IsNullOrEmpty(username.Text.ToString()))
                        {
                            password.Focus();
                        }
                        else
                        {
                            username.Focus();
                        }
                    }
                    else
                    {
                        username.Focus();
                    }
                }
                else
                {
                    if (ini.Read("RememberMe", "General Settings") == "1")
                    {
                        // In SSO mode the remembered name is filled in, but focus goes to the SSO
                        // username box in both branches.
                        ssousername.Text = ini.Read("Username", "DesktopIconClick");
                        ssousername.Focus();
                    }
                    else
                    {
                        ssousername.Focus();
                    }
                }
            }
            catch (Exception ake)
            {
                RPCSuiteLog.WriteLogFile("Exception while reading Remember me option [" + ake.ToString() + "]");
            }

            try
            {
                // These three threads run alongside the rest of the constructor and nothing waits
                // for them. Fields they fill, such as the MAC or OS details, may still hold their
                // initial values while later steps run.
                System.Threading.Thread SID_Doc_Thread = new System.Threading.Thread(ReadStoredValuesxml);
                SID_Doc_Thread.SetApartmentState(System.Threading.ApartmentState.STA);
                SID_Doc_Thread.Start();

                System.Threading.Thread MACIDthread = new System.Threading.Thread(PopulateSystemMACID);
                MACIDthread.SetApartmentState(System.Threading.ApartmentState.STA);
                MACIDthread.Start();

                System.Threading.Thread GetOSVerForMachInfo = new System.Threading.Thread(CheckForWin7);
                GetOSVerForMachInfo.SetApartmentState(System.Threading.ApartmentState.STA);
                GetOSVerForMachInfo.Start();
            }
            catch (Exception idfg)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PopulateSystemMACID Couldn't get system information [" + idfg.ToString() + "]");
            }

            try
            {
                // A fresh IniFile over the same settings file is read here. A missing or empty cv
                // value, or the value 1, installs ValidateServerCertificate as the process-wide
                // callback.
                string cv = new IniFile("RPCSettings.ini").Read("cv", "General Settings");
                if (string.IsNullOrEmpty(cv) || cv == "1")
                {
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
                }
                else
                {
                    // Any other cv value installs a callback that accepts a server certificate
                    // only when the platform reported no SSL policy errors at all. Like the other
                    // branch, it applies to every ServicePointManager connection made afterwards.
                    ServicePointManager.ServerCertificateValidationCallback =
                   (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception certificate: " + ex.ToString());
            }            

            Trusted_Label.Text = ObriTo.Properties.strings.String_TrustedDevice;

            // With the window as its own DataContext, XAML bindings resolve against this class's
            // properties. INotifyPropertyChanged is what lets those bindings see later changes to
            // the backing fields.
            this.DataContext = this;

            // updateCon wraps UpdateConnectingMsg in the UpdateContent delegate type, so it can be
            // passed around or invoked through a dispatcher like any delegate.
            updateCon = new UpdateContent(UpdateConnectingMsg);

            username.Visibility = Visibility.Visible;

            PartnerUpgradeForHost += new EventHandler(launchForUpdate);
            PartnerUpgradeMessage += new EventHandler(launchForUpdateStatus);

            GeneralRefreshForXaml(false);

            // This is the same Login test as before. When the value is not true, the intellisense
            // list is hidden. When it is true, the logged-in grid is collapsed, the computers load
            // grid is shown, and RefreshControl is called on both.
            if (ini.Read("Login", "DesktopIconClick") != "true")
            {
                username.Focus();
                UsernameIntellisense.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                LoggedInGrid.Visibility = System.Windows.Visibility.Collapsed;
                ComputersLoadGrid.Visibility = System.Windows.Visibility.Visible;

                RefreshControl(LoggedInGrid);
                RefreshControl(ComputersLoadGrid);
            }           

            // The variable setup, local printer and audio-event threads are held only in locals,
            // so they are not tracked after Start, unlike the field-held threads that follow.
            System.Threading.Thread etu = new System.Threading.Thread(InitilizeVariables);
            etu.SetApartmentState(System.Threading.ApartmentState.STA);
            etu.Start();

            System.Threading.Thread qwsr = new System.Threading.Thread(WriteLocalPrinters);
            qwsr.SetApartmentState(System.Threading.ApartmentState.STA);
            qwsr.Start();

            System.Threading.Thread qwsa = new System.Threading.Thread(WaitForAudioEventFromService);
            qwsa.SetApartmentState(System.Threading.ApartmentState.STA);
            qwsa.Start();

            if (WaitforRebootEventThread != null && WaitforRebootEventThread.IsAlive)
            {
                WaitforRebootEventThread.Abort();
            }
            WaitforRebootEventThread = new System.Threading.Thread(WaitForRebootEvent);
            WaitforRebootEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
            WaitforRebootEventThread.Start();

            if (WaitforRemoteRebootEventThread != null && WaitforRemoteRebootEventThread.IsAlive)
            {
                WaitforRemoteRebootEventThread.Abort();
            }
            WaitforRemoteRebootEventThread = new System.Threading.Thread(RemoteRebootReceiveEvent);
            WaitforRemoteRebootEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
            WaitforRemoteRebootEventThread.Start();

            if (EnableWindowsLoginThread != null && EnableWindowsLoginThread.IsAlive)
            {
                EnableWindowsLoginThread.Abort();
            }

            EnableWindowsLoginThread = new System.Threading.Thread(EnableWindowsLoginEvent);
            EnableWindowsLoginThread.SetApartmentState(System.Threading.ApartmentState.STA);
            EnableWindowsLoginThread.Start();

            if (DisableWindowsLoginThread != null && DisableWindowsLoginThread.IsAlive)
            {
                DisableWindowsLoginThread.Abort();
            }
            DisableWindowsLoginThread = new System.Threading.Thread(DisableWindowsLoginEvent);
            DisableWindowsLoginThread.SetApartmentState(System.Threading.ApartmentState.STA);
            DisableWindowsLoginThread.Start();

            if (AuthHostEventthread != null && AuthHostEventthread.IsAlive)
            {
                AuthHostEventthread.Abort();
            }
            AuthHostEventthread = new System.Threading.Thread(WaitForRPCHostAuthStartEvent);
            AuthHostEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
            AuthHostEventthread.Start();

            if (AuthHostKillEventthread != null && AuthHostKillEventthread.IsAlive)
            {
                AuthHostKillEventthread.Abort();
            }
            AuthHostKillEventthread = new System.Threading.Thread(WaitForRPCHostAuthEndEvent);
            AuthHostKillEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
            AuthHostKillEventthread.Start();

            if (UpgradeInfoEventThread != null && UpgradeInfoEventThread.IsAlive)
            {
                UpgradeInfoEventThread.Abort();
            }

            UpgradeInfoEventThread = new System.Threading.Thread(UpgaredInfo_ReceiveEvent);
            UpgradeInfoEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
            UpgradeInfoEventThread.Start();

            if (PasswordChangeEventThread != null && PasswordChangeEventThread.IsAlive)
            {
                PasswordChangeEventThread.Abort();
            }

            PasswordChangeEventThread = new System.Threading.Thread(WaitForPasswordChangeEvent);
            PasswordChangeEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
            PasswordChangeEventThread.Start();

            if (SSOChangeEventThread != null && SSOChangeEventThread.IsAlive)
            {
                SSOChangeEventThread.Abort();
            }

            SSOChangeEventThread = new System.Threading.Thread(WaitForSSOChangeEvent);
            SSOChangeEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
            SSOChangeEventThread.Start();

            if (GroupUpdateRefreshThread != null && GroupUpdateRefreshThread.IsAlive)
            {
                GroupUpdateRefreshThread.Abort();
            }
            GroupUpdateRefreshThread = new System.Threading.Thread(WaitForGroupUpdateEvent);
            GroupUpdateRefreshThread.SetApartmentState(System.Threading.ApartmentState.STA);
            GroupUpdateRefreshThread.Start();

            if (RefreshUIThread != null && RefreshUIThread.IsAlive)
            {
                RefreshUIThread.Abort();
            }
            RefreshUIThread = new System.Threading.Thread(RefreshUIEvent);
            RefreshUIThread.SetApartmentState(System.Threading.ApartmentState.STA);
            RefreshUIThread.Start();

            if (RestoreWallpaperThread != null && RestoreWallpaperThread.IsAlive)
            {
                RestoreWallpaperThread.Abort();
            }
            RestoreWallpaperThread = new System.Threading.Thread(MyRPCRestoreWallPaperWaitMethod);
            RestoreWallpaperThread.SetApartmentState(System.Threading.ApartmentState.STA);
            RestoreWallpaperThread.Start();

            if (WinAutoLoginUIThread != null && WinAutoLoginUIThread.IsAlive)
            {
                WinAutoLoginUIThread.Abort();
            }
            WinAutoLoginUIThread = new System.Threading.Thread(WaitForWinAutoLoginEvent);
            WinAutoLoginUIThread.SetApartmentState(System.Threading.ApartmentState.STA);
            WinAutoLoginUIThread.Start();
            
            System.Threading.Thread INAAutoLoginThread = new System.Threading.Thread(InactivitySliderDic);
            INAAutoLoginThread.SetApartmentState(System.Threading.ApartmentState.STA);
            INAAutoLoginThread.Start();

            // App.bCertfailed is read once here. Invoke runs the change synchronously on the
            // dispatcher, and the null-conditional operators skip the call when there is no
            // Application or Dispatcher.
            if (App.bCertfailed)
            {
                // To display certificate error label
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    CertificateErrorMessage.Visibility = System.Windows.Visibility.Visible;
                });
            }

            try
            {
                System.Threading.Thread getLocalIPThread = new System.Threading.Thread(GetLocalIPAddress);
                getLocalIPThread.SetApartmentState(System.Threading.ApartmentState.STA);
                getLocalIPThread.Start();

                // NetworkChange.NetworkAddressChanged is a static event. Removing this handler
                // before adding it keeps the window to a single subscription even if this code
                // runs twice on the same instance.
                NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
                NetworkChange.NetworkAddressChanged += AddressChangedCallback;
            }
            catch (Exception dfgh)
            {
                RPCSuiteLog.WriteLogFile("Exception @ NetworkChange api call [" + dfgh.ToString() + "]");
            }

            try
            {
                // start animation event thread
                System.Threading.Thread StartRPCAnimationEvent = new System.Threading.Thread(StartAnimationEvent);
                StartRPCAnimationEvent.SetApartmentState(System.Threading.ApartmentState.STA);
                StartRPCAnimationEvent.Start();
            }
            catch (Exception)
            {
            }

            try
            {
                // start waitevent thread for briveDor 360 client
                System.Threading.Thread biky = new System.Threading.Thread(WaitForBriveDor360TrayLaunchEvent);
                biky.SetApartmentState(System.Threading.ApartmentState.STA);
                biky.Start();

                //To handle many to one
                System.Threading.Thread ManyToOneThread = new System.Threading.Thread(WaitForMany2OneCountEvent);
                ManyToOneThread.SetApartmentState(System.Threading.ApartmentState.STA);
                ManyToOneThread.Start();
            }
            catch (Exception)
            {
            }

            // The proxy fetch thread starts only for the same product name as the codec steps and
            // uses the same abort-then-recreate pattern.
            if ("RemotePC" == App.ProductName)
            {
                try
                {
                    if (FetchCodecProxyPnoThread != null && FetchCodecProxyPnoThread.IsAlive)
                    {
                        FetchCodecProxyPnoThread.Abort();
                    }

                    FetchCodecProxyPnoThread = new System.Threading.Thread(FetchCodecProxyPnoEvent);
                    FetchCodecProxyPnoThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    FetchCodecProxyPnoThread.Start();
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // if config ini is not there, then copy config from regsettings@install
                string isServiceStarted1 = ini.Read("ServiceStarted", "General Settings").Trim();
                // ServiceType is read and trimmed twice; only the values 2 and 3 make this flag
                // true.
                bool bTypeSame = (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3");
                // The copy runs only when all three conditions hold: ServiceStarted trims to 1,
                // the type flag is true, and RPCConfig.ini does not exist under App.dataPath. Once
                // the file exists, the step is skipped on later starts. The value is written
                // through a new IniFile, not through the ConfigIni field.
                if (isServiceStarted1 == "1" && bTypeSame
                    && !File.Exists(App.dataPath + "\\RPCConfig.ini"))
                {
                    string pwd = ini.Read("Access Password", "RegSettings");
                    IniFile RPCConfigIni = new IniFile("RPCConfig.ini");
                    RPCConfigIni.Write("Access Password", pwd, "RegSettings");
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("E @ while creating config ini [" + e.ToString() + "]");
            }

            WaitForRPCVideoChatFromHostEventthread = new System.Threading.Thread(WaitForRPCVideoChatFromHostEvent);
            WaitForRPCVideoChatFromHostEventthread.SetApartmentState(ApartmentState.STA);
            WaitForRPCVideoChatFromHostEventthread.Start();

            if (WaitForOTPErrorReportThread != null && WaitForOTPErrorReportThread.IsAlive)
            {
                WaitForOTPErrorReportThread.Abort();
            }

            WaitForOTPErrorReportThread = new System.Threading.Thread(WaitForOTPErrorReportEvent);
            WaitForOTPErrorReportThread.SetApartmentState(System.Threading.ApartmentState.STA);
            WaitForOTPErrorReportThread.Start();

            if (BHSEventThread != null && BHSEventThread.IsAlive)
            {
                BHSEventThread.Abort();
            }

            BHSEventThread = new System.Threading.Thread(WaitForBHSEvent);
            BHSEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
            BHSEventThread.Start();

            if (ShowConfigureGridThread != null && ShowConfigureGridThread.IsAlive)
            {
                ShowConfigureGridThread.Abort();
            }

            ShowConfigureGridThread = new System.Threading.Thread(WaitForShowConfigureGridFromService);
            if (ShowConfigureGridThread != null)
            {
                ShowConfigureGridThread.SetApartmentState(System.Threading.ApartmentState.STA);
                ShowConfigureGridThread.Start();
            }

            try
            {
                // The result is reduced to two stored values: 1 when the printer entry is found,
                // and 0 for every other outcome, including the error codes 2 and 3.
                int output = CheckRPCPrinterInstalledORNot();
                if (output == 1)
                {
                    ini.Write("IsPrinterInstalled", "1", "General Settings");
                }
                else
                {
                    ini.Write("IsPrinterInstalled", "0", "General Settings");
                }
            }
            catch (Exception ROPR)
            {
                RPCSuiteLog.WriteLogFile("E @ CPIN [" + ROPR.ToString() + "]");
            }

            RPCSuiteLog.WriteLogFile("Calling StartCommunicationWithPerformance method from Main window");
            // The performance communication thread is started last, after the printer flag has
            // already been written to the settings ini.
            if (StartCommunicationWithPerformanceThread != null && StartCommunicationWithPerformanceThread.IsAlive)
            {
                StartCommunicationWithPerformanceThread.Abort();
            }
            StartCommunicationWithPerformanceThread = new System.Threading.Thread(StartCommunicationWithPerformance);
            StartCommunicationWithPerformanceThread.SetApartmentState(System.Threading.ApartmentState.STA);
            StartCommunicationWithPerformanceThread.Start();
        }

        #region CheckRemoteprintInstalled

        /// <summary>
        /// Scans every subkey of the machine-wide Uninstall key without stopping early, and each
        /// outcome overwrites valueReturned. For example, if a match is followed by a subkey that
        /// throws, the result is 2, while a failing subkey followed by a match ends as 1. If the
        /// Uninstall key cannot be opened, OpenSubKey returns null and GetSubKeyNames throws, which
        /// yields 3. A null subkey throws inside the inner try and yields 2.
        /// </summary>
        public int CheckRPCPrinterInstalledORNot()
        {
            int valueReturned = 0; // 0 - Not installed, 1 - Installed, 2 - catched exception while reading individual subkey value, 3 - Outer exception
            try
            {
                string registry = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registry))
                {
                    foreach (String subkeyName in key.GetSubKeyNames())
                    {
                        using (RegistryKey subkey = key.OpenSubKey(subkeyName))
                        {
                            try
                            {
                                // DisplayName is read twice and compared with PRINTERNAME using
                                // exact, case-sensitive string equality; a missing value counts as
                                // no match.
                                if (subkey.GetValue("DisplayName") != null && subkey.GetValue("DisplayName").ToString() == PRINTERNAME)
                                {
                                    valueReturned = 1;
                                }
                            }
                            catch (Exception ue)
                            {
                                valueReturned = 2;
                                RPCSuiteLog.WriteLogFile("E @ while checking remotepc printer [" + ue.ToString() + "]");
                            }
                        }
                    }
                }
            }
            catch (Exception jg)
            {
                valueReturned = 3;
                RPCSuiteLog.WriteLogFile("E @ CPN [" + jg.ToString()  + "]");
            }

            return valueReturned;
        }

        /// <summary>
        /// The outer loop creates or opens the named event and retries on failure. The inner loop
        /// waits, resets and acts on each signal for as long as the thread lives.
        /// </summary>
        private void WaitForShowConfigureGridFromService()
        {
            int OutercatchCount = 0;
            while (true)
            {
                try
                {
                    // A ManualReset event stays signalled until Reset is called. The Global prefix
                    // shares the name across sessions, and if the service created the event first,
                    // this constructor opens that same event rather than a new one.
                    System.Threading.EventWaitHandle KDevent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCShowConfigureEvent");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Wait For ShowConfigureNow Button Event From Service : Waiting");
                            KDevent.WaitOne();

                            RPCSuiteLog.WriteLogFile("Wait For ShowConfigureNow Button Event From Service: Waiting Received");
                            KDevent.Reset();

                            // The pause comes after Reset, so a signal that arrives during these
                            // two seconds stays set and is handled by the next WaitOne.
                            System.Threading.Thread.Sleep(2 * 1000);

                            IniFile settingsIni = new IniFile("RPCSettings.ini");
                            // The remembered username is used as the ini section name for the
                            // ShowConfigWindow lookup below.
                            string gImgUser = settingsIni.Read("Username", "DesktopIconClick");
                            
                            string showConfigNow = settingsIni.Read("ShowConfigWindow", gImgUser);
                            // Any non-empty ShowConfigWindow value suppresses the grid, whatever
                            // it says. Only a missing or empty value starts
                            // ShowConfigureGridForEvent on a new STA thread.
                            if (string.IsNullOrEmpty(showConfigNow))
                            {
                                System.Threading.Thread UpdateUIGridSetupUA = new System.Threading.Thread(ShowConfigureGridForEvent);
                                UpdateUIGridSetupUA.SetApartmentState(System.Threading.ApartmentState.STA);
                                UpdateUIGridSetupUA.Start();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("ShowConfigWindow false");
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            // An abort while waiting closes the handle and leaves the method. Any
                            // other exception is logged, and the inner loop resumes waiting on the
                            // same handle.
                            KDevent.Close();
                            return;
                        }
                        catch (Exception frg)
                        {
                            RPCSuiteLog.WriteLogFile("E @ at WaitForShowConfigureNowButtonEventFromService: [" + frg.ToString() + "]");                           
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // An abort raised outside the inner loop, for example while the event is being
                    // created, ends the outer loop.
                    break;
                }
                catch (Exception o)
                {
                    // Failures while creating the event are retried after one second. The counter
                    // is never reset, so the fifth failure makes it 5 and breaks the loop, and at
                    // most five attempts are made.
                    System.Threading.Thread.Sleep(1 * 1000);
                    OutercatchCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForShowConfigureNowButtonEventFromService event (" + OutercatchCount + ") at WaitForShowConfigureNowButtonEventFromService: [" + o.ToString() + "]");
                    if (OutercatchCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        #endregion
    }
}
