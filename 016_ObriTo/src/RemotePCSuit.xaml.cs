using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Media;

using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region "Private Veriable Declaration"

        public string AGENT = "RemotePC Windows:";

        public bool isExpandFirstTime = true;

        public List<GroupListDataModel> ToMoveComputer = new List<GroupListDataModel>();
        public List<GroupListDataModel> CompleteHostList = new List<GroupListDataModel>();
        public List<GroupListDataModel> OnlineList = new List<GroupListDataModel>();
        public List<GroupListDataModel> InsessionList = new List<GroupListDataModel>();
        public List<GroupListDataModel> OfflineList = new List<GroupListDataModel>();

        private List<GroupListDataModel> tempCompleteList = new List<GroupListDataModel>();
        private List<GroupListDataModel> tempOnlineList = new List<GroupListDataModel>();
        private List<GroupListDataModel> tempInsessionList = new List<GroupListDataModel>();
        private List<GroupListDataModel> tempOfflineList = new List<GroupListDataModel>();
        
        public List<GroupListDataModel> Ent_ObsColGrpHostListData = new List<GroupListDataModel>();
        public List<GroupListDataModel> OriginalObsColGrpHostListData = new List<GroupListDataModel>();

        List<string> StoredSessionIDCompleteList = new List<string>();
        List<string> StoredSessionIDSearchList = new List<string>();

        List<string> StoredUsernameCompleteList = new List<String>();
        List<string> StoredUsernameSearchList = new List<string>();

        List<String> MultipleUsernameList = new List<string>();

        List<String> TobeRenamedList = new List<string>();

        IniFile ini = new IniFile("RPCSettings.ini");

        string m_currentHostList = "";
        string m_viewerUsername = "";
        string m_viewerPassword = "";
        bool EnableInstantAccess = true;
        string stickyNoteViewerName = String.Empty;

        string LastInstantViewerAT = string.Empty;

        string hostUserName = string.Empty;
        string hostPassword = string.Empty;

        // Editable session
        string storedSessionIDText = String.Empty;

        // Global Variable for Auto generated IssueID
        public string generatedSessionID = String.Empty;

        private bool _internetStatus { get; set; } = true;

        private bool m_isNewUser = true;
        private bool m_isNewAccount = true;

        string m_p2pServerIPAddress = "";

        public string HostDescForUpdate =string.Empty;
        public string HostDescForOLDUpdate = string.Empty;

        string CName = String.Empty;
        string MACID = String.Empty;
        string OSName = String.Empty;

        public Dictionary<string, string> ToolBarDic = new Dictionary<string, string>();
        public Dictionary<string, bool> HealthDataDic = new Dictionary<string, bool>();
        public Dictionary<string, string> HealthDataStaticDic = new Dictionary<string, string>();
        public Dictionary<string, bool> MultipleMon = new Dictionary<string, bool>();
        public Dictionary<string, WinAutoLoginPopup> WinAutoLoginDic = new Dictionary<string, WinAutoLoginPopup>();
        string HostOSVer = String.Empty;
        string SelectedGroupInfo = String.Empty;
        public bool bShowDefaultGroup = true;

        private string _expandGroupName = String.Empty;
        public List<String> GroupNamesList = new List<string>();

        bool _instantAccessButtonEnabled = true;

        String _noListContent = String.Empty;

        Visibility _allowWindowsLoginVis = Visibility.Collapsed;

        Dictionary<string, int> INA_Slider_Dic = new Dictionary<string, int>();

        string _username = "";
        string m_fullData = "";

        string _sessionIDEditText = "";
        bool _setupUAccessEnabled = true;
        string _setupUAccessContent = Properties.Resources.ID17;
        string _rpcHostStatusColor = "#f65a5a";

        bool _connectButtonEnabled = true;

        string WhiteBoardCheckedEvent = string.Empty;
        string WhiteBoardUnCheckedEvent = string.Empty;

        private List<GroupNameID> _lstGroupNameID = new List<GroupNameID>();

        private List<GroupListDataModel> FinalCollection = new List<GroupListDataModel>();

        int HTTPTIMEOUT = 12000;
        int m_maxForHostDesc = 99;
        int m_maxForPwd = 9999;
        int m_machineID = 999999999;

        string _fbUsernameText = "";
        string _fbContactNoText = "";
        string _fbMsgText = "";

        private List<GroupListDataModel> SortedGroups = new List<GroupListDataModel>();

        private Dictionary<string, List<GroupListDataModel>> toSearchOnlinedict = new Dictionary<string, List<GroupListDataModel>>();
        private Dictionary<string, List<GroupListDataModel>> toSearchOfflinedict = new Dictionary<string, List<GroupListDataModel>>();
        private Dictionary<string, List<GroupListDataModel>> toSearchInsessiondict = new Dictionary<string, List<GroupListDataModel>>();
        private Dictionary<string, List<GroupListDataModel>> toSearchFulldict = new Dictionary<string, List<GroupListDataModel>>();

        public string GroupName = string.Empty;

        #endregion

        IntPtr _Attributes = IntPtr.Zero;

        #region "System.Security.Principal.WindowsIdentity"

        private System.Security.Principal.WindowsIdentity _user = System.Security.Principal.WindowsIdentity.GetCurrent();

        #endregion

        public List<string> AllComputerExpandGroupList = new List<string>();
        public List<string> OnLineExpandGroupList = new List<string>();
        public List<string> OffLineExpandGroupList = new List<string>();
        public List<string> InSessionExpandGroupList = new List<string>();

        public RemotePCSuit()
        {
            // Forces software rendering for the whole process, and not just for this window.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            
            // This sets the protocols for every later HttpWebRequest in the process. It has to run
            // before the first request is made.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            RPCSuiteLog.WriteLogFile("InitializeComponent");
            HandleRequestToBringIntoView = false;
            SelectedNodes = new ObservableCollection<GroupListDataModel>();
            SelectedNodes.CollectionChanged += SelectedNodes_CollectionChanged;
            Timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };

            Timer.Tick += this.IsConnectedtoInternet;
            Timer.Start();

            // Only this constructor thread gets the English UI culture. The worker threads started
            // below keep the default culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            
            try
            {
                InitializeComponent();
                // The same ini check appears again after GeneralRefreshForXaml. The first one sets
                // focus early, and the second decides which grid is shown.
                if (ini.Read("Login", "DesktopIconClick") != "true")
                {
                    this.username.Focus();
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ InitializeComponent [" + Ex.ToString() + "]");
            }

            try
            {
                // When SSO login is used, the remembered name goes into the SSO box and focus
                // stays there even when the name is filled. Otherwise focus moves to the password
                // box only when a name was restored.
                if (!bSSOLogin)
                {
                    if (ini.Read("RememberMe", "General Settings") == "1")
                    {
                        this.username.Text = ini.Read("Username", "DesktopIconClick");
                        if (!string.IsNullOrEmpty(this.username.Text.ToString()))
                        {
                            this.password.Focus();
                        }
                        else
                        {
                            this.username.Focus();
                        }
                    }
                    else
                    {
                        this.username.Focus();
                    }
                }
                else
                {
                    if (ini.Read("RememberMe", "General Settings") == "1")
                    {
                        this.ssousername.Text = ini.Read("Username", "DesktopIconClick");
                        this.ssousername.Focus();
                    }
                    else
                    {
                        this.ssousername.Focus();
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while reading Remember me option [" + Ex.ToString() + "]");
            }

            try
            {
                // This thread fills the stored session-ID and username lists that the search lists
                // are built from. Nothing waits for it, so the lists can still be empty while the
                // window is first shown.
                Thread thread = new Thread(ReadStoredValuesxml);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                // To populate system MACID
                Thread thread_Pupulate_systemMac = new Thread(PopulateSystemMACID);
                thread_Pupulate_systemMac.SetApartmentState(ApartmentState.STA);
                thread_Pupulate_systemMac.Start();

                Thread thread_win = new Thread(CheckForWin7);
                thread_win.SetApartmentState(ApartmentState.STA);
                thread_win.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PopulateSystemMACID Couldn't get system information [" + ex.ToString() + "]");
            }

            try
            {
                // The callback is process-wide, so it validates every HTTPS request made through
                // ServicePointManager, including requests from other windows.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception certificate: " + e.ToString());
            }
            Trusted_Label.Content = "    You need to first confirm this device is a trusted device to ensure continued security of your account. We have sent \n    you a verification email with a link for device authorization. If you have not received this email, check your junk or \n    spam folder.";


            this.DataContext = this;

            updateCon = new UpdateContent(UpdateConnectingMsg);

            this.username.Visibility = System.Windows.Visibility.Visible;

            
            PartnerUpgradeForHost += new EventHandler(launchForUpdate);
            PartnerUpgradeMessage += new EventHandler(launchForUpdateStatus);

            GeneralRefreshForXaml();
            if (ini.Read("Login", "DesktopIconClick") != "true")
            {
                this.username.Focus();
                this.UsernameIntellisense.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.LoggedInGrid.Visibility = System.Windows.Visibility.Hidden;
                this.ComputersLoadGrid.Visibility = System.Windows.Visibility.Visible;
                RefreshControl(this.LoggedInGrid);
                RefreshControl(this.ComputersLoadGrid);
            }

            Thread thread1 = new Thread(InitilizeVariables);
            thread1.SetApartmentState(ApartmentState.STA);
            thread1.Start();

            // To Write Local Printers
            Thread thread2 = new Thread(WriteLocalPrinters);
            thread2.SetApartmentState(ApartmentState.STA);
            thread2.Start();

            // Instant Audio Thread
            Thread thread3 = new Thread(WaitForAudioEventFromService);
            thread3.SetApartmentState(ApartmentState.STA);
            thread3.Start();

            // The window is just being constructed, so none of these thread fields can belong to
            // it yet. This check only applies if the fields outlive the instance.
            if (WaitforRebootEventThread != null && WaitforRebootEventThread.IsAlive)
            {
                WaitforRebootEventThread.Abort();
            }
            WaitforRebootEventThread = new Thread(WaitForRebootEvent);
            WaitforRebootEventThread.SetApartmentState(ApartmentState.STA);
            WaitforRebootEventThread.Start();

            if (WaitforRemoteRebootEventThread != null && WaitforRemoteRebootEventThread.IsAlive)
            {
                WaitforRemoteRebootEventThread.Abort();
            }
            WaitforRemoteRebootEventThread = new Thread(RemoteRebootReceiveEvent);
            WaitforRemoteRebootEventThread.SetApartmentState(ApartmentState.STA);
            WaitforRemoteRebootEventThread.Start();

            if (EnableWindowsLoginThread != null && EnableWindowsLoginThread.IsAlive)
            {
                EnableWindowsLoginThread.Abort();
            }
            EnableWindowsLoginThread = new Thread(EnableWindowsLoginEvent);
            EnableWindowsLoginThread.SetApartmentState(ApartmentState.STA);
            EnableWindowsLoginThread.Start();

            if (DisableWindowsLoginThread != null && DisableWindowsLoginThread.IsAlive)
            {
                DisableWindowsLoginThread.Abort();
            }
            DisableWindowsLoginThread = new Thread(DisableWindowsLoginEvent);
            DisableWindowsLoginThread.SetApartmentState(ApartmentState.STA);
            DisableWindowsLoginThread.Start();

            if (UpgradeInfoEventThread != null && UpgradeInfoEventThread.IsAlive)
            {
                UpgradeInfoEventThread.Abort();
            }
            UpgradeInfoEventThread = new Thread(UpgaredInfo_ReceiveEvent);
            UpgradeInfoEventThread.SetApartmentState(ApartmentState.STA);
            UpgradeInfoEventThread.Start();

            if (PasswordChangeEventThread != null && PasswordChangeEventThread.IsAlive)
            {
                PasswordChangeEventThread.Abort();
            }
            PasswordChangeEventThread = new Thread(WaitForPasswordChangeEvent);
            PasswordChangeEventThread.SetApartmentState(ApartmentState.STA);
            PasswordChangeEventThread.Start();

            if (SSOChangeEventThread != null && SSOChangeEventThread.IsAlive)
            {
                SSOChangeEventThread.Abort();
            }
            SSOChangeEventThread = new Thread(WaitForSSOChangeEvent);
            SSOChangeEventThread.SetApartmentState(ApartmentState.STA);
            SSOChangeEventThread.Start();


            if (GroupUpdateRefreshThread != null && GroupUpdateRefreshThread.IsAlive)
            {
                GroupUpdateRefreshThread.Abort();
            }
            GroupUpdateRefreshThread = new Thread(WaitForGroupUpdateEvent);
            GroupUpdateRefreshThread.SetApartmentState(ApartmentState.STA);
            GroupUpdateRefreshThread.Start();

            if (RefreshUIThread != null && RefreshUIThread.IsAlive)
            {
                RefreshUIThread.Abort();
            }
            RefreshUIThread = new Thread(RefreshUIEvent);
            RefreshUIThread.SetApartmentState(ApartmentState.STA);
            RefreshUIThread.Start();

            //Restoring Wall Paper

            if (RestoreWallpaperThread != null && RestoreWallpaperThread.IsAlive)
            {
                RestoreWallpaperThread.Abort();
            }
            RestoreWallpaperThread = new Thread(MyRPCRestoreWallPaperWaitMethod);
            RestoreWallpaperThread.SetApartmentState(ApartmentState.STA);
            RestoreWallpaperThread.Start();

            if (WinAutoLoginUIThread != null && WinAutoLoginUIThread.IsAlive)
            {
                WinAutoLoginUIThread.Abort();
            }
            WinAutoLoginUIThread = new Thread(WaitForWinAutoLoginEvent);
            WinAutoLoginUIThread.SetApartmentState(ApartmentState.STA);
            WinAutoLoginUIThread.Start();


            // Runs on its own thread while the UI thread may read INA_Slider_Dic. A second call
            // would throw on the duplicate keys, and that exception is logged and swallowed.
            Thread Inactivity_Slider = new Thread(InactivitySliderDic);
            Inactivity_Slider.SetApartmentState(ApartmentState.STA);
            Inactivity_Slider.Start();

            this.Width = 840;
            // Catches a certificate failure from before this window existed. Later failures arrive
            // through the LogoutforcertError event instead.
            if (App.bCertfailed)
            {
                Application.Current?.Dispatcher?.Invoke((Action)(() =>
                {

                    CertificateErrorMessage.Visibility = System.Windows.Visibility.Visible;
                }));
            }

            try
            {
                // The handler is never removed here, so the window stays referenced by the static
                // NetworkChange event.
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(AddressChangedCallback);
            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ NetworkChange api call [" + ex.ToString() + "]");
            }

            
        }

        #region "Printer Functions"

        /// <summary>
        /// DeleteRemotePCPrinter
        /// </summary>
        /// <returns></returns>
        public static bool DeleteRemotePCPrinter()
        {
            try
            {
                string printerName = PRINTERNAME;

                System.Management.ManagementScope scope = new System.Management.ManagementScope(System.Management.ManagementPath.DefaultPath);
                scope.Connect();

                System.Management.SelectQuery query = new System.Management.SelectQuery();
                query.QueryString =
                "SELECT * FROM Win32_Printer WHERE Name = '" + printerName.Replace("\\", "\\\\") + "'";

                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, query);

                System.Management.ManagementObjectCollection coll = searcher.Get();

                if (coll.Count != 0)
                {
                    foreach (System.Management.ManagementBaseObject o in coll)
                    {
                        System.Management.ManagementObject mo = (System.Management.ManagementObject)o;
                        // Deletes every printer whose name matches. Backslashes are doubled
                        // because WQL string literals use them as escapes.
                        mo.Delete();
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ DeletePrinter [" + Ex.ToString() + "]");
            }
            // Returns false even after a successful delete, so callers cannot tell success from
            // failure.
            return false;
        }

        /// <summary>
        /// AddRemotePCPrinter
        /// </summary>
        /// <returns></returns>
        private static bool AddRemotePCPrinter()
        {
            bool bRet = false;

            PRINTER_INFO_2 pi2 = new PRINTER_INFO_2();

            pi2.pServerName = null;
            pi2.pPrinterName = PRINTERNAME;
            pi2.pPortName = "REMOTEPC:";
            pi2.pDriverName = "RemotePC Virtual Printer";
            pi2.pPrintProcessor = "winprint";
            pi2.pDatatype = "RAW";
            // 0x00000001 is PRINTER_ATTRIBUTE_QUEUED, which spools the whole job before sending it
            // to the port.
            pi2.Attributes = 0x00000001;

            // A non-zero handle means the printer was created. The handle is closed at once,
            // because it is only needed to confirm success.
            int phPrinter = AddPrinter(null, 2, ref pi2);

            if (phPrinter != 0)
            {
                ClosePrinter((IntPtr)phPrinter);
                bRet = true;
            }
            return bRet;
        }

        #endregion

        #region "Callback APIs"

        /// <summary>
        /// AddressChangedCallback based on router IP change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AddressChangedCallback(object sender, EventArgs e)
        {
            // Runs on a system thread each time any adapter address changes. It opens its own
            // IniFile instead of using the window's shared one.
            try
            {
                IniFile ini1 = new IniFile("RPCSettings.ini");

                string IPAddress = string.Empty;

                // A failed public-IP lookup is ignored, so the local address is still written and
                // the service is still signalled.
                try
                {
                    IPAddress = GetPublicIpAddress();

                    if (!string.IsNullOrEmpty(IPAddress))
                    {
                        // An empty result from GetPublicIpAddress leaves the stored public IP
                        // unchanged. The log line below still runs with the empty value.
                        ini1.Write("PublicIP", IPAddress.ToString(), "NetWorkAddress");
                    }
                    RPCSuiteLog.WriteLogFile("Network router restarted : Public IP Address [" + IPAddress.ToString() + "]");
                }
                catch (Exception)
                {

                }

                //add network address read/write for validating network change
                foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    // The && binds tighter than ||, so a wireless adapter passes whatever its
                    // status is and only an Ethernet adapter must also be Up.
                    if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 || ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet && ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        // The Where filter ignores its argument, so it keeps every unicast address
                        // when the adapter has at least one gateway and none when it has no
                        // gateway.
                        foreach (var ip in ni.GetIPProperties().UnicastAddresses.Where(x => ni.GetIPProperties().GatewayAddresses.Count > 0))
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // 4294967295 is uint.MaxValue, which marks an address with an
                                // infinite preferred lifetime. Only addresses with a finite
                                // lifetime are written and announced here.
                                if (ip.AddressPreferredLifetime != 4294967295)
                                {
                                    string _ipValue = ip.Address.ToString();

                                    if (!string.IsNullOrEmpty(_ipValue))
                                    {
                                        ini1.Write("HostLocalIP", _ipValue, "NetWorkAddress");
                                    }
                                    RPCSuiteLog.WriteLogFile("Network router restarted : Local IP Address [" + _ipValue.ToString() + "]");

                                    // The handle is manual-reset and is set once for each
                                    // qualifying address. It stays signalled until a listener
                                    // resets it, so several addresses in one callback reach that
                                    // listener as a single signal.
                                    EventWaitHandle IPAddressChangeEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCIPAddressRefresh");
                                    IPAddressChangeEvent.Set();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ AddressChangedCallback api call [" + Ex.ToString() + "]");
            }

        }

        /// <summary>
        /// GetPublicIpAddress
        /// </summary>
        /// <returns></returns>
        private string GetPublicIpAddress()
        {
            string ip = string.Empty;
            try
            {
                // The request uses plain http, so the certificate callback set in the constructor
                // never runs for it. The "curl" user agent asks the service for a bare text reply.
                var request = (HttpWebRequest)WebRequest.Create("http://ifconfig.me");

                request.UserAgent = "curl";
                request.Method = "GET";
                string publicIPAddress;

                using (var response = request.GetResponse())
                {
                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        publicIPAddress = reader.ReadToEnd();
                    }
                }
                // Only "\n" is removed. A "\r" or any other whitespace in the response stays in
                // the returned value.
                ip = publicIPAddress.Replace("\n", "");
            }
            catch (Exception Ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ GetPublicIpAddress [" + Ex.ToString() + "]");
            }

            return ip;
        }


        #endregion
        void InactivitySliderDic()
        {
            try
            {
                // Maps an inactivity timeout in minutes, given as a string key, to a slider
                // position. The positions go up by 8 per step and the last one is capped at 100,
                // for example "60" maps to 46. "1440" sits at the lowest position, 30.
                INA_Slider_Dic.Add("1440", 30);
                INA_Slider_Dic.Add("30", 38);
                INA_Slider_Dic.Add("60", 46);
                INA_Slider_Dic.Add("120", 54);
                INA_Slider_Dic.Add("180", 62);
                INA_Slider_Dic.Add("240", 70);
                INA_Slider_Dic.Add("300", 78);
                INA_Slider_Dic.Add("360", 86);
                INA_Slider_Dic.Add("420", 94);
                INA_Slider_Dic.Add("480", 100);
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Inserting values in to slider dictonary [" + Ex.ToString() + "]");
            }
        }

        void ReadStoredValuesxml()
        {
            try
            {
                // Missing or malformed XML is swallowed, which leaves both lists empty.
                XmlTextReader xmlTR = new XmlTextReader(App.dataPath + "StoredValues.xml");
                // Setting a null resolver stops external entities and DTDs from being fetched
                // while the file is read.
                xmlTR.XmlResolver = null;
                xmlTR.Read();
                // j remembers which element was entered last, so text nodes inside it are filed
                // under that list. Text that comes before any sessionID or Username element counts
                // as a session ID, because j starts at 1.
                int j = 1;

                StoredSessionIDCompleteList.Clear();
                StoredUsernameCompleteList.Clear();

                while (xmlTR.Read())
                {
                    if (xmlTR.Name == "sessionID")
                    {
                        j = 1;
                    }
                    else if (xmlTR.Name == "Username")
                    {
                        j = 2;
                    }

                    if (xmlTR.Value.Trim() != string.Empty) //jump the white space
                    {
                        if (j == 1)
                        {
                            // Duplicate values are skipped, so each list keeps the first
                            // occurrence in document order.
                            if (!StoredSessionIDCompleteList.Contains(xmlTR.Value))
                            {
                                StoredSessionIDCompleteList.Add(xmlTR.Value);
                            }

                        }
                        else if (j == 2)
                        {
                            if (!StoredUsernameCompleteList.Contains(xmlTR.Value))
                            {
                                StoredUsernameCompleteList.Add(xmlTR.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #region -- SSL validation Methods --

        /// <summary>
        /// Accepts a certificate only when there are no policy errors at all. Any error fails the
        /// request, and the handler also raises the global logout event.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                else
                {
                    // The flag is static and is never cleared here. Once any request fails
                    // validation, later windows show the certificate error at startup.
                    App.bCertfailed = true;
                    RPCSuiteLog.WriteLogFile("Certificate validation error -RPCS");
                    try
                    {
                        // This handle is opened as AutoReset, while WaitForLogoutEvent opens the
                        // same name as ManualReset. Whichever side creates the named event first
                        // fixes its reset mode, and the other side's mode is ignored.
                        EventWaitHandle IPAddressChangeEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\LogoutforcertError");
                        IPAddressChangeEvent.Set();
                    }
                    catch (Exception Ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while logout from application in case of Certification Authentication failed [" + Ex.ToString() + "]");
                    }
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        #endregion

        /// <summary>
        /// SelectedNodes_CollectionChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedNodes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        UpdateUISelection();
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        break;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// UpdateUISelection
        /// </summary>
        private void UpdateUISelection()
        {
            try
            {
                // The buttons are hidden only when more than one node is selected. Going back to a
                // single selection does not show them again, because Remove and Reset do nothing
                // in the handler above.
                if (SelectedNodes.ToList().Count > 1)
                {
                    this.Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {
                        x.ShowConnectButton = Visibility.Collapsed;
                        x.ShowFTButton = Visibility.Collapsed;
                        x.ShowArrowIcon = Visibility.Collapsed;
                    });

                    this.CompleteHostList.ToList().ForEach(x =>
                    {
                        x.ShowConnectButton = Visibility.Collapsed;
                        x.ShowFTButton = Visibility.Collapsed;
                        x.ShowArrowIcon = Visibility.Collapsed;
                    });
                }

            }
            catch (Exception)
            {
            }
        }

        #region "PopulateSystemMACID"

        /// <summary>
        /// PopulateSystemMACID
        /// </summary>
        private void PopulateSystemMACID()
        {
            // Determine the Unique System ID for the current System

            //Get Machine ID
            MACID = ini.Read("ID", "General Settings").Trim();

            RPCSuiteLog.WriteLogFile("MACID - " + MACID);

            // Falls back to GetMACAddress only when no ID is stored, and persists its result. If
            // that also returns empty, MACID stays empty after it reads the ini again.
            if (string.IsNullOrEmpty(MACID))
            {
                MACID = GetMACAddress(ini.Read("ID", "General Settings").Trim());
                if (!string.IsNullOrEmpty(MACID))
                {
                    ini.Write("ID", MACID, "General Settings");
                }
                else
                {
                    MACID = ini.Read("ID", "General Settings").Trim();
                }
            }
            RPCSuiteLog.WriteLogFile("MID - " + MACID);
        }

        #endregion

        #region "CheckForWin7"

        /// <summary>
        /// CheckForWin7
        /// </summary>
        private void CheckForWin7()
        {
            IsWindows7andAbove();

            try
            {
                if (!App.IsWindows7orAbove)
                {
                    // The thread that starts this method is not the dispatcher thread, so the
                    // control is changed through BeginInvoke.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                    {
                        HWAcclr.Visibility = Visibility.Hidden;
                    });
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CheckForWin7 [" + ex.ToString() + "]");
            }
        }

        #endregion

        #region "Wait Methods"

        private void WaitForAccountStatusChangeEvent()
        {
            int i = 0;

            // The outer loop recreates the named handle if opening it fails. It gives up after
            // five failures, one second apart. Failures inside the inner loop are only logged and
            // do not count toward that limit.
            while (true)
            {
                try
                {
                    EventWaitHandle accountChanged = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\AccountStatusChange");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForAccountStatusEvent: Waiting");
                            accountChanged.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForAccountStatusEvent Received");
                            // The event is manual-reset, so it must be reset by hand or WaitOne
                            // would return again at once.
                            accountChanged.Reset();

                            CallUpdateAccountStatus();
                        }
                        catch (ThreadAbortException)
                        {
                            // The handle is closed only when the thread is aborted. Any other exit
                            // leaves it open.
                            accountChanged.Close();
                            return;
                        }
                        catch (Exception e)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForAccountStatusChangeEvent: " + e.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForAccountStatusChangeEvent event (" + i + ") at WaitForAccountStatusChangeEvent: " + ex.Message);
                    if (i >= 5)
                    {
                        break;
                    }
                }
            }
        }

        #region "WaitForLogoutEvent"

        /// <summary>
        /// WaitForLogoutEvent
        /// </summary>
        private void WaitForLogoutEvent()
        {
            // Uses the same retry pattern as WaitForAccountStatusChangeEvent: at most five failed
            // opens, one second apart.
            int i = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle LogoutEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\LogoutforcertError");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForLogoutEvent: Waiting");
                            LogoutEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForLogoutEvent Received");
                            LogoutEvent.Reset();

                            // The UI changes and logoutFromTray run on the dispatcher. Invoke
                            // blocks this thread until they finish, so a new signal is handled
                            // only after that.
                            Application.Current?.Dispatcher?.Invoke((Action)(() =>
                            {
                                CertificateErrorMessage.Visibility = System.Windows.Visibility.Visible;
                                LoginErrorText.Visibility = System.Windows.Visibility.Visible;
                                LoginErrorText.Text = "Unable to connect to RemotePC server.Contact support for assistance.";
                                logoutFromTray(null, null);
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            LogoutEvent.Close();
                            return;
                        }
                        catch (Exception e)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForLogoutEvent: " + e.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForLogoutEvent event (" + i + ") at WaitForLogoutEvent: " + ex.Message);
                    if (i >= 5)
                    {
                        break;
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
