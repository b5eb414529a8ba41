/*
 * Holds the state and startup logic of the main window, which exists once and is reached through
 * the lazily created GetInstance singleton. The fields are shared with the other partial files of
 * this class: popups and timers kept per key in concurrent dictionaries, lookup tables that turn
 * operation names or menu entries into enum values or visibility flags, and the bound visibility
 * and width values. The private constructor sets up rendering and binding, and the Loaded handler
 * then sets the version label, the SendTo shortcut and the title bar theme. Other members build
 * scheduler host copies, keep in-progress status messages across list reloads, drain queued SendTo
 * requests, apply incremental host changes from broker JSON and handle refresh and expand keys.
 */
#region "Namespace"

using GalviRio.PopUpWindows;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
#endregion

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The tick count is cast to int, which keeps only the low 32 bits of the 64-bit value to
        /// use as the seed.
        /// </summary>
        public System.Random random = new System.Random((int)DateTime.Now.Ticks);
        private string EnterPrise_PersonalKey = string.Empty;
        public bool IsPerformanceHostDeepIntegration = true;

        /// <summary>
        /// Two separate instances of the same pipe type, so each one keeps its own state apart from
        /// the other.
        /// </summary>
        public RPCAcessDetailsNotificationPipe RPCPipeWithPerformanceService = new RPCAcessDetailsNotificationPipe();
        public RPCAcessDetailsNotificationPipe RPCPipeWithPerformanceServiceForDetails = new RPCAcessDetailsNotificationPipe();

        private List<ConnectedViewerInfoClass> AllConnectedPerformanceViewersList = new List<ConnectedViewerInfoClass>();

        public string SendErrorReportPerformanceViewerPath = string.Empty;

        private Dictionary<string, PerformanceConnectionTimeInfo> _performanceConnectionTimeInfo = new Dictionary<string, PerformanceConnectionTimeInfo>();




        public bool IsPerformanceViewerDeepIntegration = true;

        /// <summary>
        /// Keyed by a string paired with the kind of host response, so one string key can hold a
        /// separate timer for each response kind; the concurrent dictionary allows adds and removes
        /// from several threads without an outside lock.
        /// </summary>
        public ConcurrentDictionary<Tuple<string, ResponseFromHostMessageTo>, System.Threading.Timer> ConnectionTimersDic = new ConcurrentDictionary<Tuple<string, ResponseFromHostMessageTo>, System.Threading.Timer>();

        /// <summary>
        /// Turns operation names into response kinds, for example "ft_sendto" gives SendTo. The
        /// default comparer is case-sensitive, and a name that is not listed is not a key, so the
        /// indexer throws KeyNotFoundException where TryGetValue returns false.
        /// </summary>
        private Dictionary<string, ResponseFromHostMessageTo> HostStateOperationToResponseMap = new Dictionary<string, ResponseFromHostMessageTo> {
            { "file_transfer", ResponseFromHostMessageTo.FileTransfer },
            { "whiteboard", ResponseFromHostMessageTo.WhiteBoard },
            { "chat", ResponseFromHostMessageTo.Chat },
            { "scheduler_connection", ResponseFromHostMessageTo.SchedulerConnection },
            { "scheduler_file_transfer", ResponseFromHostMessageTo.SchedulerFileTransfer },
            { "scheduler_commandline_viewer", ResponseFromHostMessageTo.SchedulerCommandLine },
            { "scheduler_video_chat", ResponseFromHostMessageTo.SchedulerVideoChat },
            { "ft_sendto", ResponseFromHostMessageTo.SendTo }
        };


        public ConcurrentDictionary<string, SchedulerConnectionPool> SchedulerConnectionPoolDic = new ConcurrentDictionary<string, SchedulerConnectionPool>();

        /// <summary>
        /// Readonly, so every lock taken on it uses the same monitor for the whole life of the
        /// window.
        /// </summary>
        public readonly object ReadAndWriteRPCFileLockObject = new object();

        private Dictionary<ContextMenuInfo, ContextMenuInfoItem> ContextDict = new Dictionary<ContextMenuInfo, ContextMenuInfoItem>();

        /// <summary>
        /// Each group menu operation maps to a delegate that reads the matching flag from a
        /// GroupContextMenu object, so a caller gets an entry's visibility by looking up the
        /// operation and invoking the delegate on the menu data, for example DeleteGroup reads
        /// contextMenuRegion1.DeleteGroup.
        /// </summary>
        private Dictionary<ContextMenuGroupOperation, Func<GroupContextMenu, bool>> GroupOperationVisibilityMap = new Dictionary<ContextMenuGroupOperation, Func<GroupContextMenu, bool>>{
            { ContextMenuGroupOperation.RenameGroup, contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.RenameGroup },
            { ContextMenuGroupOperation.DeleteGroup, contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.DeleteGroup },
            { ContextMenuGroupOperation.CreateGroup, contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.CreateGroup },
            { ContextMenuGroupOperation.Separator1, contextMenuItemObj => contextMenuItemObj.Separator1 },
        };

        /// <summary>
        /// Same scheme for the host menu, with delegates that reach into nested regions;
        /// CreateRemoteAccessShortcut, for example, walks
        /// contextMenuRegion4.DesktopShortcutRegion.contextMenuRegion4Sub1. If any region on that
        /// path is null, invoking the delegate throws NullReferenceException.
        /// </summary>
        private Dictionary<ContextMenuMachineOperation, Func<HostContextMenu, bool>> HostOperationVisibilityMap = new Dictionary<ContextMenuMachineOperation, Func<HostContextMenu, bool>>{
            { ContextMenuMachineOperation.DisableNow, contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.DisableNow },
            { ContextMenuMachineOperation.ClassicViewer, contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.ClassicViewer },
            { ContextMenuMachineOperation.CommandLineViewer, contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.CommandLineViewer },
            { ContextMenuMachineOperation.SetPersonalKey, contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.SelfPersonalKey },
            { ContextMenuMachineOperation.ShareComputer, contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.ShareComputer },
            { ContextMenuMachineOperation.ManageShare, contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.ManageShare },
            { ContextMenuMachineOperation.EnableBackup, contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.EnableBackup },
            { ContextMenuMachineOperation.Rename, contextMenuItemObj => contextMenuItemObj.contextMenuRegion3.Rename },
            { ContextMenuMachineOperation.Move, contextMenuItemObj => contextMenuItemObj.contextMenuRegion3.Move },
            { ContextMenuMachineOperation.Comments, contextMenuItemObj => contextMenuItemObj.contextMenuRegion3.Comments },
            { ContextMenuMachineOperation.DesktopShortcut, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcut },
            { ContextMenuMachineOperation.CreateRemoteAccessShortcut, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.contextMenuRegion4Sub1.CreateRemoteAccessShortcut },
            { ContextMenuMachineOperation.DeleteRemoteAccessShortcut, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.contextMenuRegion4Sub1.DeleteRemoteAccessShortcut },
            { ContextMenuMachineOperation.CreateFileTransferShortcut, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.contextMenuRegion4Sub2.CreateFileTransferShortcut },
            { ContextMenuMachineOperation.DeleteFileTransferShortcut, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.contextMenuRegion4Sub2.DeleteFileTransferShortcut },
            { ContextMenuMachineOperation.Restart, contextMenuItemObj => contextMenuItemObj.contextMenuRegion5.Restart },
            { ContextMenuMachineOperation.RestartSafe, contextMenuItemObj => contextMenuItemObj.contextMenuRegion5.RestartSafe },
            { ContextMenuMachineOperation.ClearCredentials, contextMenuItemObj => contextMenuItemObj.contextMenuRegion6.ClearCredentials },
            { ContextMenuMachineOperation.Remove, contextMenuItemObj => contextMenuItemObj.contextMenuRegion7.Remove },
            { ContextMenuMachineOperation.Separator1, contextMenuItemObj => contextMenuItemObj.Separator1 },
            { ContextMenuMachineOperation.Separator2, contextMenuItemObj => contextMenuItemObj.Separator2 },
            { ContextMenuMachineOperation.Separator3, contextMenuItemObj => contextMenuItemObj.Separator3 },
            { ContextMenuMachineOperation.DesktopShortcutSubSeparator, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.Region4SubSeparator },
            { ContextMenuMachineOperation.Separator4, contextMenuItemObj => contextMenuItemObj.Separator4 },
            { ContextMenuMachineOperation.Separator5, contextMenuItemObj => contextMenuItemObj.Separator5 },
            { ContextMenuMachineOperation.Separator6, contextMenuItemObj => contextMenuItemObj.Separator6 },
        };

        private ConcurrentDictionary<string, bool> displayMsgDic = new ConcurrentDictionary<string, bool>();

        public ConcurrentDictionary<string, MultipleMonitorMsg> MultiMonitorMsgDic = new ConcurrentDictionary<string, MultipleMonitorMsg>();

        public ConcurrentDictionary<string, WhiteBoardToolbar> OldWhiteBoardPopupDic = new ConcurrentDictionary<string, WhiteBoardToolbar>();

        public ConcurrentDictionary<string, WhiteBoardToolBox> NewWhiteBoardPopupDic = new ConcurrentDictionary<string, WhiteBoardToolBox>();

        /// <summary>
        /// Keyed by a string paired with the message box operation, so the same string key can hold
        /// one message box for each operation at the same time.
        /// </summary>
        public ConcurrentDictionary<Tuple<String, RPCMessageBoxOperation>, RPCMsgBox> RPCMsgBoxPopupDic = new ConcurrentDictionary<Tuple<string, RPCMessageBoxOperation>, RPCMsgBox>();

        public ConcurrentDictionary<string, PrintScreen> PrintScreenPopupDic = new ConcurrentDictionary<string, PrintScreen>();
        /// <summary>
        /// These and the authbox dictionaries below are plain Dictionary objects, unlike the
        /// concurrent ones above, so code that uses them from more than one thread needs its own
        /// locking.
        /// </summary>
        public Dictionary<string, System.Object> AdminCredobjectsDict = new Dictionary<string, System.Object>();
        public Dictionary<string, System.Object> AdminAuthenticationobjectsDict = new Dictionary<string, System.Object>();

        private Dictionary<string, GalviRio.PopUpWindows.HostAuthentication> HostAuthenticationWindowObjDictionary = new Dictionary<string, GalviRio.PopUpWindows.HostAuthentication>();

        public ComputerFilter FilteredType = ComputerFilter.Default;

        public string SearchText = string.Empty;

        /// <summary>
        /// CommonApplicationData is the machine-wide data folder, shared by all Windows users, and
        /// not the per-user profile folder.
        /// </summary>
        public string strApplicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        public string strWindowsProfileName = Environment.UserName;
        /// <summary>
        /// A single source is shared by all its users; once cancelled it cannot be reset, so any
        /// token taken from it afterwards is already cancelled.
        /// </summary>
        public CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private bool _isVirtualizingEnabled { get; set; } = true;
        public bool IsVirtualizingEnabled
        {
            get { return _isVirtualizingEnabled; }
            set
            {
                _isVirtualizingEnabled = value;
                // The event is raised on every set, even when the value is unchanged; bindings see
                // it because the window is its own DataContext.
                OnPropertyChanged(nameof(IsVirtualizingEnabled));
            }
        }

        public ListOfThreads objListOfThreads = new ListOfThreads();

        public UserType ObjUt = new UserType();

        private string stickyNoteViewerName = string.Empty;

        NonUIDebounceDispatcher GetUserTypedebounceTimer = new NonUIDebounceDispatcher();

        DebounceDispatcher SearchdebounceTimer = new DebounceDispatcher();

        readonly object _lockObjectShowUI = new object();

        /// <summary>
        /// Initial and maximum count are both 1, so only one caller at a time can hold it, and
        /// WaitAsync lets that waiting happen without blocking a thread.
        /// </summary>
        readonly SemaphoreSlim _openMainUISemaphore = new SemaphoreSlim(1, 1);

        public List<Window> CloseWindowsAtAllPopupsClosedList = new List<Window>();

        public List<Window> IsAnyPopUpWindowDisplayingOwnerObjectList = new List<Window>();

        //Properties For Portable & Commandline
        public string strProductname { get; set; } = string.Empty;
        public string strProductExename = string.Empty;
        public string strProductNameWithoutExt = string.Empty;
        public string PipePartialName = string.Empty;
        /// <summary>
        /// Declares two string fields on one line.
        /// </summary>
        public string SilentInstall = string.Empty, ProductVersion = string.Empty;
        public string StrPipePartialName = string.Empty;
        public string StrSilentInstall = string.Empty;
        public string StrProductVersion = string.Empty;
        public string strFreshInstallation = string.Empty;
        public string strSchedulerEnabled = string.Empty;
        public string LogPath = string.Empty;
        public string IncLogPath = string.Empty;
        public string FolderName = string.Empty;
        public string strAppdataFolder = string.Empty;

        public List<AttendedSessionInfo> AttendedSessionIDList = new List<AttendedSessionInfo>();

        public UserControlTypes MainWindowBackgroundControl = UserControlTypes.NoUserControl;

        public Dictionary<string, WebSocketClient> AttendedWebsocketTracker = new Dictionary<string, WebSocketClient>();


        public string globalWebsockettrackingID = string.Empty;

        private Dictionary<string, bool> authboxValidated = new Dictionary<string, bool>();
        private Dictionary<string, string> authboxStatus = new Dictionary<string, string>();
        private Dictionary<string, Object> authboxObjects = new Dictionary<string, Object>();

        public System.Windows.Threading.DispatcherTimer BannerCollapseTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// The background user control types listed here are the ones checked by membership against
        /// this list; any type that is not listed fails that check.
        /// </summary>
        private List<UserControlTypes> UpperGridVisibleUserControlList = new List<UserControlTypes> {
            UserControlTypes.NoUserControl,
            UserControlTypes.ComputerLoading,
            UserControlTypes.ShowTreeView,
            UserControlTypes.NoComputersAddedYet,
            UserControlTypes.NoComputersAddedYetConfigure,
            UserControlTypes.NoComputers,
            UserControlTypes.NoComputersFilter,
            UserControlTypes.NoSearchResults
        };

        private Visibility toshowBannersContainer = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Parsed from the hex string once, when the window is constructed.
        /// </summary>
        private Brush MainGridBackgroundcolor = (SolidColorBrush)new BrushConverter().ConvertFrom("#F5F6FA");
        private Visibility showUserIcon = System.Windows.Visibility.Collapsed;
        private Visibility showSettingsIcon = System.Windows.Visibility.Collapsed;

        private Visibility toShowTreeView = System.Windows.Visibility.Collapsed;
        private Visibility toShowSchedulerTreeView = System.Windows.Visibility.Collapsed;
        private Visibility toShowUpperGrid = System.Windows.Visibility.Collapsed;
        private Visibility ToshowmainUI = System.Windows.Visibility.Collapsed;


        /// <summary>
        /// The scheduler tree starts at 400 wide, with 200 of that for the machine name column.
        /// </summary>
        private double _hostSchedulerTreeViewGridWidth = 400;
        private double _hostSchedulerTreeViewMachineNameGridWidth = 200;

        private double _hostTreeViewGridWidth = 400;
        private double _hostTreeViewMachineNameGridWidth = 200;
        public bool IsEnableSuiteWebsocket = true;
        #region "Constructor"
        /// <summary>
        /// Private, so the only way to get a window is GetInstance. ProcessRenderMode applies to
        /// the whole process, so every WPF window turns to software rendering. The DataContext is
        /// set before InitializeComponent, so the bindings in the markup resolve against this
        /// window's own properties from the start.
        /// </summary>
        private RemotePCMainUI()
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;

            this.DataContext = this;

            InitializeComponent();
        }
        #endregion

        #region "Window"

        /// <summary>
        /// Each step runs inside one try, so a failure in an early step (for example the version
        /// read) skips every later step; the exception is only logged.
        /// </summary>
        private void MainUI_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Main Window Loaded");
                this.DataContext = this;
                Log.WriteLogFile("Main Window Data Context Assigned");
                UpdateVersionLabelAndLogo();
                CheckForDualConnectButton();
                // Runs on every load, so the SendTo shortcut is deleted and written again each
                // time the window opens.
                FTSendToShortCut(true);
                // The theme is applied to Application.Current.MainWindow and not to this object,
                // so it goes to whatever window the application has set as its main window.
                string currentTheme = ConfigurationIniFile.GetInstance.Read("CurrentTheme", "General Settings");
                SetThemeToTitleBar(System.Windows.Application.Current.MainWindow, currentTheme);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MainUI_Loaded : " + ex.ToString());
            }
        }

        /// <summary>
        /// Setups of type RegularHost return at once, so for them the shortcut is neither created
        /// nor removed. Viewer-only setups get the viewer shortcut name and argument; every other
        /// setup type gets the general ones. With AddTheSortcut false, the shortcut is only deleted
        /// when present.
        /// </summary>
        private void FTSendToShortCut(bool AddTheSortcut = true)
        {
            try
            {
                if (ProductInfo.SetupType == SetupTypeEnum.RegularHost)
                {
                    return;
                }

                string shortcutArguments = ProductInfo.SetupType == SetupTypeEnum.ViewerOnly ? "RemotePCViewer" : "RemotePC";
                string shortcutName = ProductInfo.SetupType == SetupTypeEnum.ViewerOnly ? "RemotePC Viewer" : "RemotePC";
                // The .lnk file goes in the current user's SendTo folder, which feeds the Send to
                // entry of the Explorer context menu.
                string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), shortcutName + ".lnk");

                Log.WriteLogFile("SendTo -> " + (AddTheSortcut ? "Adding SendTo Shortcut" : "Removing SendTo Shortcut") + " | SendToPath : " + shortcutName);

                if (AddTheSortcut)
                {
                    // CreateShortcut on a path that already exists loads that shortcut, so
                    // deleting it first means no property of the old file survives the Save below.
                    if (File.Exists(shortcutPath))
                    {
                        File.Delete(shortcutPath);
                    }

                    // The target exe and its icon are looked for in the same folder as the running
                    // assembly; Save does not check that either file exists.
                    string sendToExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RemotePCSendTo.exe");
                    string iconPath = Path.Combine(Path.GetDirectoryName(sendToExePath), "remotepc_noBorder.ico");

                    // WshShell is the Windows Script Host COM object; the shortcut is only written
                    // to disk when Save is called.
                    IWshRuntimeLibrary.WshShell wshShell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wshShell.CreateShortcut(shortcutPath);
                    shortcut.TargetPath = sendToExePath;
                    shortcut.Arguments = shortcutArguments ?? "";
                    shortcut.WorkingDirectory = Path.GetDirectoryName(sendToExePath);
                    shortcut.Description = "Send to RemotePC";
                    shortcut.IconLocation = iconPath;
                    shortcut.Save();
                }
                else if (File.Exists(shortcutPath))
                {
                    File.Delete(shortcutPath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ FTSendToShortCut : " + ex.ToString());
            }
        }

        private void UpdateVersionLabelAndLogo()
        {
            try
            {
                // The ini key that holds the version is looked up through the product type
                // mapping, so each setup and product type can read a different key under General
                // Settings.
                string versionNumber = ConfigurationIniFile.GetInstance.Read(SetupProductTypeMapping.GetInstance.GetIniKeyName(IniKeyEnum.VersionNumberBelowLogo), "General Settings");
                // For a version value of N, viewer-only setups show "v N (Viewer)" and all other
                // setups show "v N".
                if (IsViewerOnly())
                {
                    VersionLabel.Content = "v " + versionNumber + " (Viewer)";
                }
                else
                {
                    VersionLabel.Content = "v " + versionNumber;
                }

                // Only the RemoteDesktop product type changes the layout: the logo is widened to
                // 200, and the negative top margin of 20 pulls the label up under it with a 40
                // left indent.
                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    svgRPCLogo.Width = 200;
                    VersionLabel.Margin = new Thickness(40, -20, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateLogoAndVersionLabel : " + ex.ToString());
            }
        }

        /// <summary>
        /// Walks the scheduler entries in order and returns one deep copy of the matching host for
        /// each entry, so a machine listed in two schedules appears twice, each copy with its own
        /// ids. The source hosts are left unchanged. For resource uid r1 and scheduler uid s1,
        /// ResourceSchedulerUid becomes "r1_s1". Entries with no host of that machine id are
        /// skipped, and null inputs throw.
        /// </summary>
        public List<RemoteHostModel> GetSchedulerCompleteHost(List<RemoteHostModel> schCompleteList, List<SchedulerHostDetailJson> scheduleHostDetails)
        {
            List<RemoteHostModel> schHostDetailsList = new List<RemoteHostModel>();
            foreach (SchedulerHostDetailJson schedulerItem in scheduleHostDetails)
            {//Only if it is a host.which devices ownership is not removed
                RemoteHostModel remoteObj = schCompleteList.FirstOrDefault(x => x.MachineID == schedulerItem.machine_id);
                // Hosts whose HostOS equals 4 get no scheduler copy.
                if (remoteObj != null && remoteObj.HostOS != 4)
                {
                    RemoteHostModel tmpremoteObj = remoteObj.DeepCopy();
                    tmpremoteObj.SchedulerUid = schedulerItem.scheduler_uid;
                    tmpremoteObj.ResourceUid = schedulerItem.resource_uid;
                    tmpremoteObj.IsSchedulerItem = true;
                    tmpremoteObj.ResourceSchedulerUid = tmpremoteObj.ResourceUid + "_" + tmpremoteObj.SchedulerUid;
                    schHostDetailsList.Add(tmpremoteObj);
                }
            }
            return schHostDetailsList;
        }

        private void UpdateDescriptionIfCommentWindowOpen()
        {
            // Invoke runs the body on the UI thread and blocks the caller until it finishes; if
            // Application.Current is null, nothing runs.
            System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (LoadDynamicUserControl.Content != null)
                    {
                        var dynamicUC = LoadDynamicUserControl.Content;
                        if (dynamicUC is Comments)
                        {
                            using (Comments objcom = dynamicUC as Comments)
                            {
                                if (objcom != null)
                                {
                                    // When ObjUt.User is false the machine id alone finds the
                                    // host; when it is true the user name must also match, since
                                    // the same machine can be listed once per user.
                                    RemoteHostModel remoteObj = CompleteHostList?.FirstOrDefault(x => x.MachineID == objcom.hostDetails.MachineID && (!ObjUt.User || x.UserName == objcom.hostDetails.UserName));
                                    if (remoteObj != null)
                                    {
                                        objcom.AutoUpdateDescription(remoteObj);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E UpdateDescriptionIfCommentWindowOpen : " + ex.ToString());
                }
            }));
        }

        /// <summary>
        /// Carries over status messages from the current list to the newly built list, so a host
        /// that is still connecting, authenticating or waiting for the remote user keeps its
        /// message after a reload. Hosts with any other message, and hosts missing from the new
        /// list, lose their message. ToList takes a snapshot, so the loop does not iterate the live
        /// query while messages are set.
        /// </summary>
        private void RetainDisplayMessages(ref List<RemoteHostModel> completeList)
        {
            try
            {
                if (CompleteHostList != null)
                {
                    foreach (RemoteHostModel hostDisplayMsgitem in CompleteHostList.Where(x => !string.IsNullOrEmpty(x.DisplayMessage)).ToList())
                    {
                        // Matching follows the same machine id and optional user name rule as the
                        // comments window lookup.
                        RemoteHostModel remoteObj = completeList.FirstOrDefault(x => x.MachineID == hostDisplayMsgitem.MachineID && (!GalviRio.RemotePCMainUI.GetInstance.ObjUt.User || x.UserName == hostDisplayMsgitem.UserName));
                        if (remoteObj != null)
                        {
                            if (hostDisplayMsgitem.DisplayMessage == GalviRio.Properties.strings.String_ConnectingInProgress || hostDisplayMsgitem.DisplayMessage == GalviRio.Properties.strings.String_Authenticating || hostDisplayMsgitem.DisplayMessage == GalviRio.Properties.strings.String_WaitRemoteUser)
                            {
                                PopulateDisplayMsgForHost(remoteObj, hostDisplayMsgitem.DisplayMessage, true, false, false, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E ListUpdate @ RetainDisplayMessages : " + ex.ToString());
            }
        }

        private void OpenSendToPopups()
        {
            try
            {
                // Drains the queue in FIFO order, one SendTo window per queued counter. If opening
                // a window throws, the loop stops, the remaining counters stay queued and isSendTo
                // is not cleared.
                while (App.SendToCounterQueue.Count > 0)
                {
                    int _sendToCounter = App.SendToCounterQueue.Dequeue();
                    Log.WriteLogFile($"SendTo -> Processing queued Counter ID: {_sendToCounter}");
                    ShowFTSendToWindow(_sendToCounter);
                }
                App.isSendTo = false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E ListUpdate @ OpenSendToPopups : " + ex.ToString());
            }
        }

        /// <summary>
        /// Parses one broker message and routes it to the incremental processors. Only the first
        /// host in each list is treated as the changed host, and a host with an empty HostName is
        /// ignored.
        /// </summary>
        private void ExecuteIncrementalRefresh(string brokerResponseJson)
        {
            try
            {
                HostsJsonData hostsJsonObj = PopulateListItems.GetInstance.GetHostDetailsJsonData(brokerResponseJson, false);
                if (hostsJsonObj != null)
                {
                    var hostDetailsList = new List<RemoteHostModel>();
                    var schedulerHostDetailsList = new List<RemoteHostModel>();
                    var scheduleHostDetails = new List<SchedulerHostDetailJson>();
                    bool isInterimRegistrationPending = false;
                    PopulateListItems.GetInstance.PopulateCompleteHostListFromJson(hostsJsonObj, ref hostDetailsList, ref schedulerHostDetailsList, ref scheduleHostDetails, false, ref isInterimRegistrationPending);

                    if (hostDetailsList.Count > 0)
                    {
                        RemoteHostModel changedRemoteModel = hostDetailsList[0];
                        if (changedRemoteModel != null && !string.IsNullOrEmpty(changedRemoteModel.HostName))
                            Listing.Incremental.GetInstance.ProcessIncrementalHostChange(changedRemoteModel);
                    }

                    if (schedulerHostDetailsList.Count > 0)
                    {//scheduled computer changes

                        // When schedule details come with the scheduler hosts, the whole set is
                        // handled as schedules added or removed; with no details, only the first
                        // scheduler host is applied as a single host change.
                        if (scheduleHostDetails != null && scheduleHostDetails.Count > 0)
                        {
                            SchedulerIncremental.GetInstance.UpdateListForMachinesAddedIncrementalRefreshScheduler(schedulerHostDetailsList, scheduleHostDetails);//Update some user schedules added or removed
                        }
                        else
                        {
                            RemoteHostModel changedRemoteModel = schedulerHostDetailsList[0];
                            if (changedRemoteModel != null && !string.IsNullOrEmpty(changedRemoteModel.HostName))
                                SchedulerIncremental.GetInstance.ProcessIncrementalSchedulerHostChange(changedRemoteModel);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ListUpdate ExecuteIncrementalRefresh [" + ex.ToString() + "]");
            }
        }

        private void MainUI_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event tunnels down before child controls see the click, so an open
            // context menu closes before a new one can be opened.
            CloseContextMenu();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The shortcuts work only when this ini value is exactly "true", a case-sensitive
                // compare, and only for setups where IsAnyHost is false.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
                {
                    return;
                }
                if (IsAnyHost())
                {
                    return;
                }
                if (e.Key == Key.F5)
                {
                    Log.WriteLogFile("F5 key pressed, Refreshing the list");
                    RefreshList();
                    e.Handled = true;
                }
                else if (e.Key == Key.R && System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
                {
                    Log.WriteLogFile("Ctrl + R key pressed, Refreshing the list");
                    RefreshList();
                    e.Handled = true;
                }
                else if (e.Key == Key.Right && System.Windows.Input.Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
                {
                    ucUpperGrid?.MoreOptionsOperation(MoreOptions.Expand);
                    e.Handled = true;

                }
                else if (e.Key == Key.Left && System.Windows.Input.Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
                {
                    ucUpperGrid?.MoreOptionsOperation(MoreOptions.Collapse);
                    e.Handled = true;

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ Window_PreviewKeyDown [" + ex.ToString() + "]");
            }
        }

        private void brdMainUI_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Both tree view widths are worked out before the centre grid style is updated.
                GetTreeViewWidth();
                GetSchedulerTreeViewWidth();

                UpdateStyleForTreeViewCenterGrid();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ brdMainUI_SizeChanged : " + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Starting at MinValue makes a time-since-last-call check on the first call come out as a
        /// very long gap.
        /// </summary>
        private DateTime _lastCWcalledTime = System.DateTime.MinValue;

        #region "Object For External Access"

        /// <summary>
        /// Double-checked locking: the outer null check skips the lock once the window exists, and
        /// the inner check stops two threads that both saw null from each building a window. WPF
        /// needs an STA thread to create a Window, and the thread of the first caller owns it.
        /// </summary>
        public static RemotePCMainUI GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObjectForMainUI)
                    {
                        if (instance == null)
                        {
                            instance = new RemotePCMainUI();
                        }
                    }
                }
                return instance;
            }
        }

        #endregion //External Access

    }
}
