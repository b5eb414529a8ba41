/*
 * Starts the file-transfer viewer process. At startup it reads settings files and Base64-decodes
 * positional command-line arguments into static fields. It picks the product from the executable
 * name and the module (file transfer, printer or command line) from the connection code. It then
 * ends any older instance whose arguments name the same host. All state lives in public static
 * fields, so the rest of the program reads connection, host, scheduler and per-transfer data from
 * App after OnStartup fills them. Per-index bool dictionaries hold transfer outcomes and socket
 * choices; their getters return false for absent indexes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Management;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Markup;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : Application
    {
        #region Fields
        /// <summary>
        /// Window state of the main file-transfer window, shared through App so other windows can
        /// read or restore it.
        /// </summary>
        public static WindowState FTMainWindowState;
        /// <summary>
        /// Host OS code read from RPCSettings.ini under the host's id section; OnStartup compares
        /// it with "2", "4" and "6" to set ISHostMAC and CheckForInsufficientSpace.
        /// </summary>
        public static string hostOsType;
        /// <summary>
        /// Count of command-line arguments. OnStartup branches on it: 0 exits, exactly 4 takes the
        /// short form, 8 or more takes the full form, and 14, 15 or 16 decide where host OS
        /// credentials sit.
        /// </summary>
        public static int NoOfArguements = 0;
        public static string IP = string.Empty;
        /// <summary>
        /// In the 4-argument form this holds the decoded port plus 33 (0 stays 0). The full form
        /// overwrites it with 6003.
        /// </summary>
        public static int port = 0;
        public static bool IsServer = false;
        /// <summary>
        /// Connection code after OnStartup's mapping: 1 viewer LAN, 2 viewer TCP, 3 suite LAN, 4
        /// suite TCP, 5 printer. Incoming codes 9 and 11 become 3, and 10, 12 and 13 become 4, with
        /// their meaning moved into ViewerModule, IsPerformanceViewerFT or isSendTo.
        /// </summary>
        public static int connType = 0;

        // FT Framework UI Version
        public static string ProductVersion = "7.6.90"; // New Release - FT UI 76 version

        /// <summary>
        /// Decoded from argument 4 and copied into proxyTopic, which is logged as missing when
        /// empty.
        /// </summary>
        public static string username = string.Empty;
        /// <summary>
        /// Host id decoded from argument 5. It names the RPCSettings.ini section holding this
        /// host's settings and forms the tail of uniqueid.
        /// </summary>
        public static string hostMacID = string.Empty;
        public static string connFromMacIdOrHostdesc = string.Empty;
        /// <summary>
        /// hostdesc, encodinghostdesc and decodedhostdesc all end up holding the same text decoded
        /// from argument 6, which is also written to the ConnectedHost key.
        /// </summary>
        public static string hostdesc = string.Empty;
        public static string Viewerdesc = string.Empty;
        public static string encodinghostdesc = string.Empty;
        public static string decodedhostdesc = string.Empty;
        /// <summary>
        /// hostkey is decoded from argument 7. OrginalHostkey is a second Base64 decode of it when
        /// the host's IsHostPKUnicode flag is "1", and a plain copy otherwise.
        /// </summary>
        public static string hostkey = string.Empty;
        public static string OrginalHostkey = string.Empty;
        public static bool IsPersonalKeyDefault = false;
        public static string proxyTopic = string.Empty;
        /// <summary>
        /// Token copied from argument 11 as given, without the Base64 decoding applied to the other
        /// arguments.
        /// </summary>
        public static string token = string.Empty;
        /// <summary>
        /// Proxy decoded from argument 12. A printer connection with no proxy gets a fixed default,
        /// and a pending MessageToViaSuiteForFTBestProxy value replaces it.
        /// </summary>
        public static string proxy = string.Empty;
        /// <summary>
        /// Filled only for suite LAN launches (connType 3) from a one-time ini value that is
        /// deleted after reading.
        /// </summary>
        public static string FreePortFromSuite = string.Empty;
        public static string BestViewerAndHostProxy = string.Empty;

        public static string dataPath = string.Empty;
        public static string scriptHostDesc = string.Empty;
        /// <summary>
        /// Decoded from argument 9 when present; an empty result falls back to a fixed default
        /// broker name.
        /// </summary>
        public static string WebSocketBroker = string.Empty;

        public static string hostVersion = string.Empty;
        public static string ViewerLocalIP = string.Empty;
        public static string ViewerPublicIP = string.Empty;
        public static string HostPublicIP = string.Empty;
        /// <summary>
        /// Host description read from HostDesc.ini. When it or the ServiceType setting is empty,
        /// the ProfileName setting is used instead.
        /// </summary>
        public static string ViewerHostDec = string.Empty;
        /// <summary>
        /// Copy of MACID taken after any SendTo suffix has been added, so it carries the same "_ST"
        /// form.
        /// </summary>
        public static string viewermacid = string.Empty;

        /// <summary>
        /// Decoded from the last two arguments only when there are exactly 14, 15 or 16 arguments;
        /// other counts leave both empty.
        /// </summary>
        public static string hostOSUser = string.Empty;
        public static string hostOSPass = string.Empty;
        public static string EnteredUserName = string.Empty;
        /// <summary>
        /// Taken from FTAppLauncherEmailID when the one-time FTAppLauncher flag is "1", otherwise
        /// from the DesktopIconClick username.
        /// </summary>
        public static string ViewerEmailAddress = string.Empty;

        /// <summary>
        /// Set when the connection code is 13. It suffixes MACID with "_ST" and the counter, and
        /// makes OnStartup return before the duplicate-instance scan.
        /// </summary>
        public static bool isSendTo = false;

        public static int SendToCounter = 0;

        /// <summary>
        /// True only for command-line module launches against a host whose OS code is "2".
        /// </summary>
        public static bool ISHostMAC = false;

        /// <summary>
        /// Outcome flags per transfer, keyed by an int index. The matching Get methods below treat
        /// a missing key as false, and ClearAllValuesFromDicAfterTransfer removes an index from all
        /// of these.
        /// </summary>
        public static Dictionary<int, bool> V2HDestPerIssueDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> V2HPartialTransferFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VPartialTransferFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VSourcePerIssueDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VDestPerIssueDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> V2HReadFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> abortFTDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> stopFTDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VStopDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> V2HSkippedFilesDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VSkippedFilesDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VUnsupportedFilesDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> abortInsufficientSpaceDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> FileNotExistDic = new Dictionary<int, bool>();

        /// <summary>
        /// Starts true. OnStartup clears it for viewer LAN/TCP connections (codes 1 or 2) with
        /// server types 4, 5 and 10, and with server type 2 unless the host OS code is "6" or "4".
        /// </summary>
        public static bool CheckForInsufficientSpace = true;

        /// <summary>
        /// Both paths come from argument 13 when more than 13 arguments exist: server types 3 and 4
        /// fill dragDropPath, and types 5 to 8 fill CopiedItemsPath.
        /// </summary>
        public static string dragDropPath = string.Empty;
        public static string CopiedItemsPath = string.Empty;

        public static bool suiteLaunch = true;
        public static bool SuiteReconnect = false;
        public static bool AuthFailed = false;
        /// <summary>
        /// Set from the debugftlog and createdebugftlog keys of RPCSettings.ini, each only when the
        /// value is exactly "1".
        /// </summary>
        public static bool TestingLogEnable = false;
        public static bool CreateMultipleLogEnable = false;

        public static bool bFipsAlgorithm = false;

        /// <summary>
        /// Cached by IsWindows8andAbove, which only ever sets it to true, so once true it stays
        /// true.
        /// </summary>
        public static bool IsWindows8orAbove = false;

        /// <summary>
        /// Device id kept in RPCSettings.ini under ID. It is computed through GetMACAddress only
        /// when that key is empty, and then saved so later launches reuse the same value.
        /// </summary>
        public static string MACID = string.Empty;

        /// <summary>
        /// Chosen from the executable file name: Helpdesk, RPC or RD. It stays empty for any other
        /// name, and then no uniqueid prefix matches.
        /// </summary>
        public static string strProductname = string.Empty;
        public static string CurrentPath = string.Empty;

        public static string previousFile1 = string.Empty;
        public static string previousFile2 = string.Empty;

        public static bool IsFTUIOpen = true;
        public static bool IsCMDUIOpen = true;

        /// <summary>
        /// Socket choice per connection index, updated together by CheckIsUdpConnection,
        /// CheckIsEnableUdpConnection, UpdateSocketFreeDic and the switch-to-UDP checks.
        /// </summary>
        public static Dictionary<int, bool> IsWebSocketFreeDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> IsUdpSocketFreeDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> IsUdpConnectionDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> IsEnableUdpConnectionDic = new Dictionary<int, bool>();

        /// <summary>
        /// One-shot requests per index. CheckV2HSwitchToUdp and CheckH2VSwitchToUdp clear the
        /// request and mark the connection as UDP.
        /// </summary>
        public static Dictionary<int, bool> V2HSwitchToUdpDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VSwitchToUdpDic = new Dictionary<int, bool>();

        public static List<FolderItem> specialFolderList = new List<FolderItem>();

        public static List<string> JsonArray = new List<string>();

        /// <summary>
        /// Built in OnStartup as a product- and module-specific prefix plus MACID and hostMacID,
        /// for example "_RPC_" + MACID + "_" + hostMacID for an RPC file transfer.
        /// </summary>
        public static string uniqueid = string.Empty;

        /// <summary>
        /// Log file name from GetLogFileName. It is computed after PrefixForGlobalEvents is read,
        /// so the prefix from the ini is part of the name.
        /// </summary>
        public static string FtViewerLogFileName = string.Empty;

        public static bool bSupportMultipleFT = true;

        public static bool bUseOldWebsocket = false;

        /// <summary>
        /// Set when the cv setting is non-empty and not "1"; an empty cv leaves it false.
        /// </summary>
        public static bool bByPassCertificateValidation = false;

        /// <summary>
        /// Both are Base64-decoded from RPCSettings.ini and turned into strings with ASCII
        /// decoding; the full-argument branch of OnStartup fills them.
        /// </summary>
        public static string LanDataIV = string.Empty;
        public static string LanDatayek = string.Empty;

        //---------------------------
        // CMD
        //---------------------------
        public static bool CMDLaunch = true;
        /// <summary>
        /// Default module. Connection code 5 switches it to Printer, and codes 9 and 10 switch it
        /// to CommandLine.
        /// </summary>
        public static ModuleType ViewerModule = ModuleType.FileTransfer;
        public static CmdReconnect ReconnectionHost = CmdReconnect.Reconnect;
        public static bool bCmdCloseCalled = false;
        public static bool bDummyThreadResponse = true;

        // Auth
        public static bool bUserConnect = true;

        /// <summary>
        /// Readonly, so every lock taken on it uses the same instance for the whole process.
        /// </summary>
        public static readonly object objLock = new object();

        /// <summary>
        /// Set for suite performance launches (codes 11 and 12). ParseSchedulerHostDetails then
        /// withholds scheduler notifications.
        /// </summary>
        public static bool IsPerformanceViewerFT = false;
        public static bool IsMessageToViaSuite = false;
        public static bool IsMessageToViaSuitePipe = false;

        /// <summary>
        /// Scheduler fields filled by ParseSchedulerHostDetails from keys under the host's section,
        /// with key names suffixed "_ft" or "_cl" for suite connections.
        /// </summary>
        public static bool IsSchedulerHost = false;
        public static bool IsShowSchedulerNofications = false;
        public static string ResourceUid = string.Empty;
        public static string SchedulerUid = string.Empty;
        public static string ResourceSettings = string.Empty;
        public static string SchedulerSettings = string.Empty;
        public static string ScheduledStartTime = string.Empty;
        public static string ScheduledEndTime = string.Empty;
        public static string SessionDisconnectOnScheduleEnd = string.Empty;
        /// <summary>
        /// Parsed only when SessionDisconnectOnScheduleEnd is "1" on a suite, non-performance
        /// launch; unparsable text leaves 0.
        /// </summary>
        public static int NotifyUserBeforeSessionEndMinutes = 0;

        public static string SelectedPrinter = string.Empty;

        public static string DefaultPrinter = string.Empty;
        public static bool P2LP = false;
        public static bool P2D = false;

        public static bool bContinue = false;
        public static bool bCancel = false;
        /// <summary>
        /// ftViewerOSVersion receives the 0/7/8/10/11 code from OSVersionCode, which OnStartup
        /// calls first.
        /// </summary>
        public static int m_iFTHostVersion = 0;
        public static int ftViewerOSVersion = 0;
        #endregion

        #region unicodefiles path
        public static int iMaxFilePathLength = 248;
        #endregion unicodefiles path

        #region OSInfo
        // Starts- API calls for OS version checking...  
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Managed mirror of the Win32 OSVERSIONINFOEX layout, laid out sequentially so it can
            /// be passed by reference to GetVersionEx and RtlGetVersion. dwOSVersionInfoSize must
            /// hold the struct size before either call.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// Fixed 128-character inline buffer, matching the native structure's service-pack
            /// string field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            /// <summary>
            /// Product type compared with VER_NT_SERVER (3) and VER_NT_DOMAIN_CONTROLLER (2) to
            /// tell servers from workstations.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Native version query used by OSVersionCode. It returns an NTSTATUS, where 0 means
        /// success, and fills the struct in place.
        /// </summary>
        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        /// <summary>
        /// Values of wProductType and suite-mask bits as defined for OSVERSIONINFOEX; only the
        /// product-type values are compared in this class.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;
        private const int VER_SUITE_SMALLBUSINESS = 1;
        private const int VER_SUITE_ENTERPRISE = 2;
        private const int VER_SUITE_TERMINAL = 16;
        private const int VER_SUITE_DATACENTER = 128;
        private const int VER_SUITE_SINGLEUSERTS = 256;
        private const int VER_SUITE_PERSONAL = 512;
        private const int VER_SUITE_BLADE = 1024;

        /// <summary>
        /// Native call used by GetOSName and the Windows 7/8 checks only to read wProductType; the
        /// major and minor numbers come from Environment.OSVersion.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
        // ...Ends- API calls for OS version checking 

        public static string GetOSName()
        {
            // Starts- Variables for OS version check   
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            // Version and platform come from Environment.OSVersion, while osVersionInfo supplies
            // only the product type used to split server from workstation names.
            System.OperatingSystem osInfo = Environment.OSVersion;
            // The size must be set before the call or the native function rejects the structure.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            // ...Ends- Variables for OS version check             

            try
            {
                // A failure here is logged and ignored. wProductType then stays 0, which matches
                // neither server value, so the workstation name is chosen.
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception )
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }
            // Returned unchanged for any platform or version not matched below.
            string strOSName = "UNKNOWN";

            // Win32Windows covers the older 9x line; Win32NT selects by major version and then by
            // minor version or build.
            switch (osInfo.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        switch (osInfo.Version.Minor)
                        {
                            case 0: strOSName = "Windows 95"; break;
                            case 10:
                                {
                                    if (osInfo.Version.Revision.ToString() == "2222A")
                                    {
                                        strOSName = "Windows 98 Second Edition";
                                    }
                                    else
                                    {
                                        strOSName = "Windows 98";
                                    }
                                }
                                break;
                            case 90: strOSName = "Windows Me"; break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        switch (osInfo.Version.Major)
                        {
                            case 3: strOSName = "Windows NT 3.51"; break;
                            case 4: strOSName = "Windows NT 4.0"; break;
                            case 5:
                                {
                                    if (osInfo.Version.Minor == 0)
                                    {
                                        strOSName = "Windows 2000";
                                    }
                                    else if (osInfo.Version.Minor == 1)
                                    {
                                        strOSName = "Windows XP"; // VER_NT_WORKSTATION
                                    }
                                    else if (osInfo.Version.Minor == 2)
                                    {
                                        try
                                        {
                                            // Major 5, minor 2 is shared by Server 2003 and 64-bit
                                            // XP, so the product type decides: 3 gives a server
                                            // name, 2 a domain-controller name, anything else XP.
                                            if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            {
                                                strOSName = "Windows Server 2003 (or 2003 R2)";
                                            }
                                            else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            {
                                                strOSName = "Windows Server 2003 (or 2003 R2) (DC)";
                                            }
                                            else
                                            {
                                                strOSName = "Windows XP";
                                            }
                                        }
                                        catch (Exception )
                                        {
                                            strOSName = "Windows XP";
                                        }
                                    }
                                }
                                break;
                            // Major 6 splits by minor: 0 gives Vista/2008, 1 gives 7/2008 R2, 2
                            // gives 8/2012 and 3 gives 8.1/2012 R2. Each uses wProductType to
                            // choose between the server and workstation name.
                            case 6:
                                {
                                    if (osInfo.Version.Minor == 0)
                                    {
                                        try
                                        {
                                            if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            {
                                                strOSName = "Windows Server 2008";
                                            }
                                            else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            {
                                                strOSName = "Windows Server 2008 (DC)";
                                            }
                                            else
                                            {
                                                strOSName = "Windows Vista";
                                            }
                                        }
                                        catch (Exception )
                                        {
                                            strOSName = "Windows Vista";
                                        }
                                    }
                                    else if (osInfo.Version.Minor == 1)
                                    {
                                        try
                                        {
                                            if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            {
                                                strOSName = "Windows Server 2008 R2";
                                            }
                                            else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            {
                                                strOSName = "Windows Server 2008 R2 (DC)";
                                            }
                                            else
                                            {
                                                strOSName = "Windows 7";
                                            }
                                        }
                                        catch (Exception )
                                        {
                                            strOSName = "Windows 7";
                                        }
                                    }
                                    else if (osInfo.Version.Minor == 2)
                                    {
                                        try
                                        {
                                            if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            {
                                                strOSName = "Windows Server 2012";
                                            }
                                            else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            {
                                                strOSName = "Windows Server 2012 (DC)";
                                            }
                                            else
                                            {
                                                strOSName = "Windows 8";
                                            }
                                        }
                                        catch (Exception )
                                        {
                                            strOSName = "Windows 8";
                                        }
                                    }
                                    else if (osInfo.Version.Minor == 3)
                                    {
                                        try
                                        {
                                            if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            {
                                                strOSName = "Windows Server 2012 R2";
                                            }
                                            else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            {
                                                strOSName = "Windows Server 2012 R2 (DC)";
                                            }
                                            else
                                            {
                                                strOSName = "Windows 8.1";
                                            }
                                        }
                                        catch (Exception )
                                        {
                                            strOSName = "Windows 8.1";
                                        }
                                    }
                                }
                                break;
                            // Major 10 covers both Windows 10 and 11, so workstations are split on
                            // build number. For example, build 22631 gives "Windows 11" and build
                            // 19045 gives "Windows 10"; servers are all reported as Server 2016.
                            case 10:
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                        {
                                            strOSName = "Windows Server 2016";
                                        }
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                        {
                                            strOSName = "Windows Server 2016 (DC)";
                                        }
                                        else
                                        {
                                            if (osInfo.Version.Build >= 22000)
                                            {
                                                strOSName = "Windows 11";
                                            }
                                            else
                                            {
                                                strOSName = "Windows 10";
                                            }
                                        }
                                    }
                                    catch (Exception ex )
                                    {
                                        RPCFTLog.WriteLogFile("exception differentiating server from workstation: " + ex.Message);
                                        strOSName = "Windows 10";

                                    }
                                }
                                break;
                        }
                        break;
                    }
            }
            return strOSName;
        }

        /// <summary>
        /// Returns true for version 6.2 and above, or any major above 6. For example, 6.1 gives
        /// false and 6.2 gives true. The result is also cached in IsWindows8orAbove, which is never
        /// set back to false.
        /// </summary>
        public static bool IsWindows8andAbove()
        {
            //  Is Windows 8 and above
            // Starts- Variables for OS version check   
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            System.OperatingSystem osInfo = Environment.OSVersion;
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            // ...Ends- Variables for OS version check 
            try
            {
                // Called only for its logging on failure; the version test below reads
                // Environment.OSVersion alone.
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception )
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }
            if (osInfo.Version.Major > 6 || (osInfo.Version.Major == 6 && osInfo.Version.Minor > 1))
            {
                IsWindows8orAbove = true;
            }
            return IsWindows8orAbove;
        }

        /// <summary>
        /// Same test as IsWindows8andAbove but with minor &gt;= 1, so 6.1 already counts, and the
        /// result is kept in a local rather than a static field.
        /// </summary>
        public static bool IsWindows7andAbove()
        {
            //  Is Windows 7 and above
            // Starts- Variables for OS version check   
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            System.OperatingSystem osInfo = Environment.OSVersion;
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            // ...Ends- Variables for OS version check 
            bool isOSWindows7OrAbove = false;
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception )
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }
            if (osInfo.Version.Major > 6 || (osInfo.Version.Major == 6 && osInfo.Version.Minor >= 1))
            {
                isOSWindows7OrAbove = true;
            }
            return isOSWindows7OrAbove;
        }

        /// <summary>
        /// Maps the version reported by RtlGetVersion to a small code: 6.1 gives 7, 6.2 and 6.3
        /// give 8, major 10 or more gives 10 or 11 by build, and 6.0 or lower gives 0. The code is
        /// stored in ftViewerOSVersion and returned.
        /// </summary>
        public static int OSVersionCode()
        {
            int viewerOSVersion = 0;

            // Starts- Variables for OS version check   
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            // ...Ends- Variables for OS version check             

            int NTSTATUS = RtlGetVersion(ref osVersionInfo);
            // A nonzero status is only logged; the struct then holds zeros, which fall into the
            // "Vista or lower" case and give 0.
            if (NTSTATUS != 0)
            {
                RPCFTLog.WriteLogFile("OSVersionCode: RtlGetVersion failed.");
            }

            int iMajorVersion = osVersionInfo.dwMajorVersion;
            int iMinorVersion = osVersionInfo.dwMinorVersion;

            // Windows 7 - Version check 6.1
            if (iMajorVersion == 6 && iMinorVersion == 1)
            {
                viewerOSVersion = 7;
            }
            // Windows 8, 8.1 - Version check 6.2, 6.3
            else if (iMajorVersion == 6 && (iMinorVersion == 2 || iMinorVersion == 3))
            {
                viewerOSVersion = 8;
            }
            // Windows 10 - Version check 10.0
            else if (iMajorVersion >= 10)
            {
                // Build 22000 is the dividing line here: for example, version 10.0 build 22621
                // yields 11, while build 19045 yields 10.
                if (osVersionInfo.dwBuildNumber >= 22000)
                {
                    viewerOSVersion = 11;
                }
                else
                {
                    viewerOSVersion = 10;
                }
            }
            // Windows Vista or lower - Version check 6.0 or lower
            else if (iMajorVersion < 6 || (iMajorVersion == 6 && iMinorVersion == 0))
            {
                viewerOSVersion = 0;
            }

            ftViewerOSVersion = viewerOSVersion;

            return viewerOSVersion;
        }
        #endregion OSInfo

        #region ProcessArguments
        /// <summary>
        /// Base64-decodes encPwd and reads the bytes as UTF-8 into decPwd. Every command-line
        /// argument except the token goes through it. Text that is not valid Base64 throws
        /// FormatException, which most callers in OnStartup do not catch.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] decbuff = Convert.FromBase64String(encPwd);
            decPwd = Encoding.UTF8.GetString(decbuff);
        }

        // This function will determine of the
        // supplied text has a special character
        public static bool IsSpecialCharacter(string hostDes)
        {
            // Returns true when the first character fails the pattern's character class, or when
            // any character is in Unicode category OtherLetter. Latin text that passes the
            // first-character test returns false.
            RPCFTLog.WriteLogFile("Host desc having special char inside method" + hostDes);
            bool isFirstCharSpecial = false;
            bool isCharacterSpecial = false;

            // Create a new Regular Expression with a pattern of a-z and 0-9
            var r = new Regex("^[a-zA-Z0-9_'-. ]");

            // A non-matching first character sets isFirstCharSpecial, which makes the loop return
            // true on its first character. For an empty string the loop never runs, so the result
            // is false.
            if (!r.IsMatch(hostDes))
            {
                isFirstCharSpecial = true;
            }
            // Loop through each character in the supplied
            // string and place it into a Character variable
            // using the toCharArray method
            foreach (char c in hostDes.ToCharArray())
            {
                // OtherLetter covers scripts without case, such as CJK ideographs, so "漢字" returns
                // true while "abc" returns false.
                if ((char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter) || isFirstCharSpecial)
                {
                    isCharacterSpecial = true;
                    break;
                }
                else
                {
                    isCharacterSpecial = false;
                    continue;
                }
            }
            return isCharacterSpecial;
        }

        /// <summary>
        /// Returns an adapter address without colons, for example "001122AABBCC". With PrevMACID
        /// set it prefers the adapter whose address equals it, and otherwise keeps the first
        /// candidate seen. With PrevMACID empty it takes the first PCI adapter, then the first
        /// interface with a non-empty physical address. PrevMACID must not be null, since it is
        /// trimmed first.
        /// </summary>
        public string GetMACAddress(string PrevMACID)
        {
            string MacAddress = string.Empty;

            if (!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string finalMacAddress = string.Empty;
                try
                {
                    // WMI lists only adapters that have both a MAC address and a PnP device id;
                    // the "PCI\\" test keeps physical PCI devices and drops virtual ones.
                    ManagementObjectSearcher objMOS = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject objManagementObject in objMOS.Get())
                    {
                        if ((objManagementObject["PNPDeviceID"]).ToString().Contains("PCI\\"))
                        {
                            MacAddress = (objManagementObject["MACAddress"]).ToString();
                            MacAddress = MacAddress.Replace(":", string.Empty);
                            // On a match the loop breaks before MacAddress is cleared, so a
                            // non-empty MacAddress afterwards means a match was found. Each
                            // non-matching candidate is cleared, so the fallback below runs
                            // whenever no WMI adapter matched.
                            if (PrevMACID == MacAddress)
                            {
                                finalMacAddress = MacAddress;
                                break;
                            }
                            else if (string.IsNullOrEmpty(finalMacAddress.Trim()))
                            {
                                finalMacAddress = MacAddress;
                            }
                            MacAddress = string.Empty;
                        }
                    }
                }
                catch (Exception )
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                // Fallback over all network interfaces. It can only replace finalMacAddress on an
                // exact match, or fill it when WMI found no PCI adapter at all.
                if (string.IsNullOrEmpty(MacAddress.Trim()))
                {
                    foreach (NetworkInterface NI in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (MacAddress == string.Empty)
                        {
                            IPInterfaceProperties IPIP = NI.GetIPProperties();
                            MacAddress = NI.GetPhysicalAddress().ToString();
                            if (PrevMACID == MacAddress)
                            {
                                finalMacAddress = MacAddress;
                                break;
                            }
                            else if (string.IsNullOrEmpty(finalMacAddress.Trim()))
                            {
                                finalMacAddress = MacAddress;
                            }
                            MacAddress = string.Empty;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // finalMacAddress holds either the matching address or the first candidate, so the
                // result is empty only when no adapter was found by either method.
                if (!string.IsNullOrEmpty(finalMacAddress.Trim()))
                {
                    MacAddress = finalMacAddress;
                }
            }
            else
            {
                try
                {
                    // Same WMI query as above, but the first PCI adapter wins immediately.
                    ManagementObjectSearcher objMOS = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject objManagementObject in objMOS.Get())
                    {
                        if ((objManagementObject["PNPDeviceID"]).ToString().Contains("PCI\\"))
                        {
                            MacAddress = (objManagementObject["MACAddress"]).ToString();
                            MacAddress = MacAddress.Replace(":", string.Empty);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                if (string.IsNullOrEmpty(MacAddress.Trim()))
                {
                    foreach (NetworkInterface NI in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        // The loop keeps going while MacAddress is still empty, so interfaces
                        // whose physical address prints as empty are skipped. It stops on the
                        // first non-empty one.
                        if (MacAddress == string.Empty)
                        {
                            IPInterfaceProperties IPIP = NI.GetIPProperties();
                            MacAddress = NI.GetPhysicalAddress().ToString();
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return MacAddress;
        }

        /// <summary>
        /// Logs any exception escaping the UI dispatcher and sets Handled so WPF does not terminate
        /// the application. A failure while logging is itself logged using the inner exception's
        /// message when there is one.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                RPCFTLog.WriteLogFile("Application_DispatcherUnhandledException [" + e.Exception.ToString() + "]");
                e.Handled = true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Application_DispatcherUnhandledException [" + (ex.InnerException ?? ex).Message.ToString() + "]");
            }
        }


        /// <summary>
        /// Hooks three exception sources, all routed to ShowUnhandledException: AppDomain
        /// exceptions from any thread, unobserved task exceptions, and the application's UI
        /// dispatcher. OnStartup runs this on a separate STA thread, but Dispatcher here is the
        /// application's own dispatcher, so UI-thread exceptions are still caught.
        /// </summary>
        private void SetupUnhandledExceptionHandling()
        {
            try
            {
                // catch exceptions from all threads in the AppDomain 
                AppDomain.CurrentDomain.UnhandledException += (sender, args) => ShowUnhandledException(args.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException", false);

                // catch exceptions from each AppDomain that uses a task scheduler for async operations 
                TaskScheduler.UnobservedTaskException += (sender, args) => ShowUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException", false);

                // catch exceptions from a single specific UI dispatcher thread 
                Dispatcher.UnhandledException += (sender, args) =>
                {
                    // if we are debugging, let Visual Studio handle the exception and take us to the code that threw it 
                    if (!Debugger.IsAttached)
                    {
                        // Marking the exception handled keeps the application running. This is
                        // skipped under a debugger so the exception stops execution where it was
                        // thrown.
                        args.Handled = true;
                        ShowUnhandledException(args.Exception, "Dispatcher.UnhandledException", true);
                    }
                };
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SetupUnhandledExceptionHandling  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Only writes the full exception text to the log; no prompt or shutdown happens whichever
        /// caller invoked it.
        /// </summary>
        void ShowUnhandledException(Exception e, string unhandledExceptionType, bool promptUserForShutdown)
        {
            RPCFTLog.WriteLogFile("Application Unhandled exception  [" + e.ToString() + "]");
        }

        /// <summary>
        /// Sets the current thread's culture and UI culture, then makes the culture's IETF tag the
        /// default Language for all FrameworkElements. Metadata for a type can be overridden only
        /// once per process, so a second call would throw InvalidOperationException.
        /// </summary>
        public static void ChangeLanguage(string cultureCode)
        {
            CultureInfo culture = new CultureInfo(cultureCode);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            //assigning culture to dispatcher
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));

            MessageBox.Show("Language changed to: " + culture.DisplayName);
        }

        /// <summary>
        /// Steps run in a fixed order. The OS code is read first. Log settings and the event prefix
        /// come before GetLogFileName and the first log lines, and the product name comes before
        /// uniqueid. Then come the argument decoding, ini reads and the duplicate-instance scan.
        /// With 1 to 3 or 5 to 7 arguments, neither decoding branch runs and the static defaults
        /// stay.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            OSVersionCode();

            IniFile inifile = new IniFile("Path.INI");
            // dataPath comes from Path.INI; RPCSettings.ini, opened next, supplies every other
            // setting read in this method.
            dataPath = inifile.Read("path", "Path");

            string strModuleName = Process.GetCurrentProcess().MainModule.FileName;
            // Takes the text after the last backslash of the full module path, for example
            // "ObbeZa.exe" from "C:\\Apps\\ObbeZa.exe". This is later matched case-insensitively
            // to choose the product.
            string strFilename = strModuleName.Substring(strModuleName.LastIndexOf('\\') + 1);

            inifile = new IniFile("RPCSettings.ini");
            string DebugMode = inifile.Read("debugftlog", "General Settings");
            if (DebugMode == "1")
            {
                TestingLogEnable = true;
            }

            string DebugModeCreateMultiple = inifile.Read("createdebugftlog", "General Settings");
            if (DebugModeCreateMultiple == "1")
            {
                CreateMultipleLogEnable = true;
            }

            string sPrefix = inifile.Read("EventPrefix", "General Settings");
            if (!string.IsNullOrEmpty(sPrefix))
            {
                // A non-empty EventPrefix replaces the product's global event prefix. This must
                // happen before GetLogFileName, whose names start with this prefix.
                ProductInfo.PrefixForGlobalEvents = sPrefix;
            }

            ThemeListener.GetInstance.ApplyThemeFromIni();

            FtViewerLogFileName = GetLogFileName(e.Args);

            //----------------------------------------------------
            // Assign Product Name for Helpdesk, RPC and RD
            //----------------------------------------------------
            if (strFilename.ToLower() == "rpchelpdeskftviewer.exe")
            {
                strProductname = "Helpdesk";
            }
            else if (strFilename.ToLower() == "obbeza.exe" || strFilename.ToLower() == "rpccmdviewer.exe")
            {
                strProductname = "RPC";
            }
            else if (strFilename.ToLower() == "rdftviewer.exe" || strFilename.ToLower() == "rdcmdviewer.exe")
            {
                strProductname = "RD";
                // The RD executables also switch ProductInfo's name, image prefix and product
                // type; the other two products keep their defaults.
                ProductInfo.Name = "RemoteDesktop";
                ProductInfo.ImagePrefix = "RD";
                ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
            }

            NoOfArguements = e.Args.Length;

            RPCFTLog.WriteLogFile("***** Viewer FT Started - NOA : " + NoOfArguements.ToString() + "*****");
            RPCFTLog.WriteLogFile("EventPrefix  : [ " + sPrefix + " ]");
            RPCFTLog.WriteLogFile("Productname  [" + strProductname + " ]");

            //get product version
            ProductVersion = inifile.Read("ProductVersion", "General Settings");
            RPCFTLog.WriteLogFile("ProductVersion : " + ProductVersion);

            string cmdParaArguments = "Viewer Command Line Para :";

            try
            {
                // Argument 7 and every argument from 11 onward are logged as "****". For example,
                // with 14 arguments positions 7, 11, 12 and 13 are masked and the rest are logged
                // as received.
                for (int i = 0; i < NoOfArguements; i++)
                {
                    // host key, token and host credentials are not written to the log
                    cmdParaArguments = cmdParaArguments + " " + ((i == 7 || i >= 11) ? "****" : e.Args[i].ToString());
                }
            }
            catch (Exception exceptionCmdViewerput)
            {
                RPCFTLog.WriteLogFile("E @ Commdpara : " + exceptionCmdViewerput.ToString());
            }
            RPCFTLog.WriteLogFile(cmdParaArguments);

            //If Zero Command Line Args so exit
            if (NoOfArguements == 0)
            {
                RPCFTLog.WriteLogFile("FTViewer Launched with Zero Command Line Args so Exit");
                Environment.Exit(0);
            }

            // Short form: IP, port, server type and connection code, all Base64 encoded. Each
            // decoded value after the IP must be numeric text, because int.Parse throws otherwise.
            // For example, a port decoding to "6000" becomes 6033.
            if (NoOfArguements == 4)
            {
                DecryptPasswords(e.Args[0].ToString(), ref IP);
                string strPort = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref strPort);
                port = int.Parse(strPort);
                if (port != 0)
                {
                    port = port + 33;
                }
                string servType = string.Empty;
                DecryptPasswords(e.Args[2].ToString(), ref servType);
                if (int.Parse(servType) == 1)
                {
                    IsServer = true;
                }
                else
                {
                    IsServer = false;
                }

                string connString = string.Empty;
                DecryptPasswords(e.Args[3].ToString(), ref connString);
                // Codes 1 to 4 are kept as they are; any other value becomes 0.
                if (int.Parse(connString) == 1)
                {
                    connType = 1; //Viewer - LAN
                }
                else if (int.Parse(connString) == 2)
                {
                    connType = 2; //Viewer - TCP
                }
                else if (int.Parse(connString) == 3)
                {
                    connType = 3; //Suite - LAN
                }
                else if (int.Parse(connString) == 4)
                {
                    connType = 4; //Suite - TCP
                }
                else
                {
                    connType = 0;
                }
            }

            //if command line arguments count is 8 or more
            if (NoOfArguements >= 8)
            {
                // Decrpting Host IP
                DecryptPasswords(e.Args[0].ToString(), ref IP);

                // Decrypting Port Number
                string strPort = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref strPort);
                port = int.Parse(strPort);

                // The adjusted port only lasts until the IP and port are re-read from the settings
                // file later in this block.
                if (port != 0)
                {
                    port = port + 33;
                }

                // Decrypting Server Type
                string servType = string.Empty;
                DecryptPasswords(e.Args[2].ToString(), ref servType);

                // Decrypting Connection String
                string connString = string.Empty;
                DecryptPasswords(e.Args[3].ToString(), ref connString);

                DecryptPasswords(e.Args[5].ToString(), ref hostMacID);
                // The host id must be decoded before this read, because it names the ini section
                // holding the host OS code.
                hostOsType = inifile.Read("HostOS", hostMacID);

                IniFileForUnicode inifilesForUnicodeChar = new IniFileForUnicode("HostDesc.ini");
                Viewerdesc = inifilesForUnicodeChar.ReadUnicodeData("Host Description", "RegSettings");

                // Server type decides which optional work is done: space-check changes for types
                // 2, 4, 5 and 10, and reading argument 13 as a drag-drop path (3, 4) or
                // copied-items path (5 to 8). IsServer becomes true only for type 1, and an
                // unlisted type sets it false.
                if (int.Parse(servType) == 1)
                {
                    IsServer = true;
                }

                else if (int.Parse(servType) == 2)
                {
                    if ((int.Parse(connString) == 1 || int.Parse(connString) == 2))
                    {
                        // For server type 2 on viewer LAN/TCP, the space check stays on only for
                        // host OS codes "6" and "4".
                        if (!(hostOsType == "6" || hostOsType == "4"))
                            CheckForInsufficientSpace = false;
                    }
                }
                else if (int.Parse(servType) == 3)
                {
                    if (NoOfArguements > 13)
                    {
                        // Argument 13 is read only when more than 13 arguments were passed, so
                        // shorter launches keep the path empty.
                        DecryptPasswords(e.Args[13].ToString(), ref dragDropPath);
                    }
                }

                else if (int.Parse(servType) == 4)
                {
                    if ((int.Parse(connString) == 1 || int.Parse(connString) == 2))
                    {
                        CheckForInsufficientSpace = false;
                    }
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref dragDropPath);
                    }
                }

                else if (int.Parse(servType) == 9)
                {
                    //Suite Server Cmd
                }
                else if (int.Parse(servType) == 10)
                {
                    if ((int.Parse(connString) == 1 || int.Parse(connString) == 2))
                    {
                        CheckForInsufficientSpace = false;
                    }
                }
                else if (int.Parse(servType) == 5)
                {
                    RPCFTLog.WriteLogFile("Copy-Paste Operation for Mac");
                    if ((int.Parse(connString) == 1 || int.Parse(connString) == 2))
                    {
                        CheckForInsufficientSpace = false;
                        RPCFTLog.WriteLogFile("Copy-Paste Operation for Mac - CheckForInsufficientSpace false 111111111");
                    }

                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                    }
                }
                else if (int.Parse(servType) == 6)
                {
                    RPCFTLog.WriteLogFile("Copy-Paste Operation for Windows");
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                    }
                }
                else if (int.Parse(servType) == 8)
                {
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                        RPCFTLog.WriteLogFile("ObbeZa launched with CopiedItemsPath " + CopiedItemsPath.ToString());
                    }
                }
                else if (int.Parse(servType) == 7)
                {
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                    }
                }

                else
                {
                    IsServer = false;
                }

                RPCFTLog.WriteLogFile("#### SendTo - ConnString : " + connString);

                // Codes 1 to 5 and 9 to 13 are kept for the mapping below; anything else becomes 0
                // and gets no module or flag change.
                if (int.Parse(connString) == 1)
                {
                    connType = 1; //Viewer - LAN
                }
                else if (int.Parse(connString) == 2)
                {
                    connType = 2; //Viewer - TCP
                }
                else if (int.Parse(connString) == 3)
                {
                    connType = 3; //Suite - LAN
                }
                else if (int.Parse(connString) == 4)
                {
                    connType = 4; //Suite - TCP
                }
                else if (int.Parse(connString) == 5)
                {
                    connType = 5; //Printer
                }
                else if (int.Parse(connString) == 9)
                {
                    connType = 9; //Cmd LAN
                }
                else if (int.Parse(connString) == 10)
                {
                    connType = 10; //Cmd TCP
                }
                else if (int.Parse(connString) == 11)
                {
                    connType = 11; //Suite LAN - Performance Viewer
                }
                else if (int.Parse(connString) == 12)
                {
                    connType = 12; //Suite TCP - Performance Viewer
                }
                else if (int.Parse(connString) == 13) //Suite Tcp Send To
                {
                    connType = 13; //Suite TCP
                }
                else
                {
                    connType = 0;
                }

                if (connType == 1)
                {
                    RPCFTLog.WriteLogFile("Viewer LAN");
                }
                else if (connType == 2)
                {
                    RPCFTLog.WriteLogFile("Viewer TCP");
                }
                else if (connType == 3)
                {
                    RPCFTLog.WriteLogFile("Suite LAN");
                }
                else if (connType == 4)
                {
                    RPCFTLog.WriteLogFile("Suite TCP");
                }
                else if (connType == 5)
                {
                    RPCFTLog.WriteLogFile("Printer TCP");
                    // Printer connections keep connType 5, which later selects the default proxy
                    // and the PRINT uniqueid prefixes.
                    ViewerModule = ModuleType.Printer;
                }
                else if (connType == 9)
                {
                    // Command-line launches are folded into the suite codes: 9 becomes 3 and 10
                    // becomes 4. For example, a decoded "10" ends as connType 4 with ViewerModule
                    // CommandLine.
                    RPCFTLog.WriteLogFile("CMD LAN");
                    connType = 3;
                    ViewerModule = ModuleType.CommandLine;
                }
                else if (connType == 10)
                {
                    RPCFTLog.WriteLogFile("CMD TCP");
                    connType = 4;
                    ViewerModule = ModuleType.CommandLine;
                }
                else if (connType == 11)
                {
                    // Performance launches are also folded: 11 becomes 3 and 12 becomes 4, with
                    // IsPerformanceViewerFT set to keep the distinction.
                    RPCFTLog.WriteLogFile("Suite LAN - Performance");
                    connType = 3;
                    IsPerformanceViewerFT = true;
                }
                else if (connType == 12)
                {
                    RPCFTLog.WriteLogFile("Suite TCP - Performance");
                    connType = 4;
                    IsPerformanceViewerFT = true;
                }
                else if (connType == 13)
                {
                    // Code 13 runs as suite TCP (4) with isSendTo set, which later changes MACID
                    // and skips the duplicate-instance scan.
                    connType = 4;
                    isSendTo = true;
                    RPCFTLog.WriteLogFile(string.Format("SendTo -> isSendTo : {0}", isSendTo));
                }


                DecryptPasswords(e.Args[4].ToString(), ref username);
                proxyTopic = username;

                DecryptPasswords(e.Args[6].ToString(), ref hostdesc);
                encodinghostdesc = hostdesc;
                // Writes the decoded host description to the ConnectedHost key of the settings
                // file.
                inifile.Write("ConnectedHost", hostdesc, "General Settings");
                DecryptPasswords(e.Args[7].ToString(), ref hostkey);

                // A host flagged "1" for IsHostPKUnicode has its key Base64-encoded twice, so it
                // is decoded once more here.
                if (inifile.Read("IsHostPKUnicode", hostMacID) == "1")
                {
                    DecryptPasswords(hostkey, ref OrginalHostkey);
                }
                else
                {
                    OrginalHostkey = hostkey;
                }

                // Only the exact text "true" sets the flag; any other value leaves it false.
                if (inifile.Read("ispkdefault", hostMacID) == "true")
                {
                    IsPersonalKeyDefault = true;
                }
                DecryptPasswords(e.Args[8].ToString(), ref hostVersion);
                RPCFTLog.WriteLogFile("Hostversion: " + hostVersion);
                string strIsOldHost = inifile.Read("flag5", hostMacID);

                string hostos = inifile.Read("HostOS", hostMacID);
                decodedhostdesc = hostdesc;
                hostdesc = encodinghostdesc;
                // Optional trailing arguments are read only when the count reaches their position,
                // so a launch with exactly 8 or 9 arguments keeps these fields at their defaults.
                if (NoOfArguements > 9)
                {
                    DecryptPasswords(e.Args[9].ToString(), ref WebSocketBroker);
                }
                if (string.IsNullOrEmpty(WebSocketBroker))
                {
                    WebSocketBroker = "broker1.example";
                }
                if (NoOfArguements > 12)
                {
                    DecryptPasswords(e.Args[12].ToString(), ref proxy);
                }
                // The default proxy applies only to printer connections; other types keep an empty
                // proxy unless argument 12 or a suite message supplies one.
                if (connType == 5)
                {
                    if (string.IsNullOrEmpty(proxy))
                        proxy = "california.example";
                }
                if (NoOfArguements > 11)
                {
                    token = e.Args[11].ToString();
                }
                // The credential pair sits in the last two positions: 12-13 for 14 arguments,
                // 13-14 for 15 and 14-15 for 16. Any other count leaves both empty.
                if (NoOfArguements == 14)
                {
                    DecryptPasswords(e.Args[12].ToString(), ref hostOSUser);
                    DecryptPasswords(e.Args[13].ToString(), ref hostOSPass);
                }
                if (NoOfArguements == 15)
                {
                    DecryptPasswords(e.Args[13].ToString(), ref hostOSUser);
                    DecryptPasswords(e.Args[14].ToString(), ref hostOSPass);
                }
                if (NoOfArguements == 16)
                {
                    DecryptPasswords(e.Args[14].ToString(), ref hostOSUser);
                    DecryptPasswords(e.Args[15].ToString(), ref hostOSPass);
                }
                if (NoOfArguements > 10)
                {
                    DecryptPasswords(e.Args[10].ToString(), ref scriptHostDesc);
                }

                if (proxyTopic == string.Empty)
                {
                    RPCFTLog.WriteLogFile("Proxy topic not found");
                }

                //Starts - Get device MAC (Device Wise settings will be copied during upgrade)
                MACID = inifile.Read("ID", "General Settings").Trim();
                if (string.IsNullOrEmpty(MACID))
                {
                    MACID = GetMACAddress(MACID);
                    inifile.Write("ID", MACID, "General Settings");
                }
                //Ends - Get device MAC (Device Wise settings will be copied during upgrade)

                #region Updating MacId
                if (isSendTo)
                {
                    // The raw counter text is appended even when it does not parse, while
                    // SendToCounter falls back to 0. For example, stored id 001122AABBCC with
                    // counter "3" gives MACID 001122AABBCC_ST3.
                    string strSendtoNumber = inifilesForUnicodeChar.ReadUnicodeData("SendToCounter", "RegSettings");
                    if (!int.TryParse(strSendtoNumber, out SendToCounter))
                    {
                        SendToCounter = 0;
                    }
                    MACID = MACID + "_ST" + strSendtoNumber;
                    RPCFTLog.WriteLogFile("SendTo -> SendToCounter : " + SendToCounter.ToString() + " | MacID : " + MACID);
                }
                #endregion Updating MacId

                ViewerPublicIP = inifile.Read("IP", "General Settings");
                HostPublicIP = inifile.Read("hostpublicIP", hostMacID);

                #region Host Desc Read from HostDesc.ini

                ViewerHostDec = inifilesForUnicodeChar.ReadUnicodeData("Host Description", "RegSettings");

                string serviceType = inifile.Read("ServiceType", "General Settings");
                // Either an empty description or an empty ServiceType switches to the ProfileName
                // setting.
                if (string.IsNullOrEmpty(ViewerHostDec) || string.IsNullOrEmpty(serviceType))
                {
                    ViewerHostDec = inifile.Read("ProfileName", "General Settings");
                }

                #endregion Host Desc Read from HostDesc.ini

                #region CMD

                if (ViewerModule == ModuleType.CommandLine && hostOsType == "2")
                {
                    ISHostMAC = true;
                }
                #endregion CMD

                // The host IP and port are re-read from this host's settings, replacing what the
                // arguments supplied; the port is fixed at 6003.
                IP = inifile.Read("FTHostIPAddress", hostMacID);
                port = 6003;

                // Both values are Base64 in the settings file and become strings through ASCII
                // decoding; invalid Base64 throws FormatException here.
                byte[] arrLanDataIV = Convert.FromBase64String(inifile.Read("LanDataIV", "General Settings"));
                LanDataIV = Encoding.ASCII.GetString(arrLanDataIV);
                byte[] arrLanDataYek = Convert.FromBase64String(inifile.Read("LANDataYek", "General Settings"));
                LanDatayek = Encoding.ASCII.GetString(arrLanDataYek);
                string ViewerConnectionSecurity = inifile.Read("cv", "General Settings");

                // Only a non-empty cv other than "1" sets the bypass flag.
                if (!string.IsNullOrEmpty(ViewerConnectionSecurity))
                {
                    if (ViewerConnectionSecurity != "1")
                    {
                        bByPassCertificateValidation = true;
                    }
                }

                // These MessageToViaSuite values are one-time: each is deleted right after
                // reading, so the next launch for the same host does not reuse them.
                string strFTLaunchNotify = inifile.Read("MessageToViaSuiteForFT", hostMacID);
                if (strFTLaunchNotify == "1")
                {
                    RPCFTLog.WriteLogFile("Message To Via Suite for FT");
                    IsMessageToViaSuite = true;
                    inifile.DeleteKey("MessageToViaSuiteForFT", hostMacID);

                    //For Smart Proxy Selection
                    string proxy = inifile.Read("MessageToViaSuiteForFTBestProxy", hostMacID);
                    inifile.DeleteKey("MessageToViaSuiteForFTBestProxy", hostMacID);
                    App.proxy = proxy;
                    RPCFTLog.WriteLogFile("Message To Via Suite for FT best proxy : " + proxy);

                    // The free port is read and deleted only for suite LAN (connType 3); for other
                    // types the key is left in the file.
                    if (connType == 3)
                    {
                        //For Free port from suite
                        string freePort = inifile.Read("MessageToViaSuiteForFTFreePort", hostMacID);
                        inifile.DeleteKey("MessageToViaSuiteForFTFreePort", hostMacID);
                        App.FreePortFromSuite = freePort;
                        RPCFTLog.WriteLogFile("Message To Via Suite for FT free port : " + App.FreePortFromSuite);
                    }
                }

                // Another one-time flag: when it is "1" the pipe variant is enabled and the key is
                // removed.
                string strFTLaunchPipeNotify = inifile.Read("MessageToViaSuitePipeForFT", hostMacID);
                if (strFTLaunchPipeNotify == "1")
                {
                    RPCFTLog.WriteLogFile("Message To Via Suite for FT via Pipe");
                    IsMessageToViaSuitePipe = true;
                    inifile.DeleteKey("MessageToViaSuitePipeForFT", hostMacID);
                }
                #region Email Address

                string strAppLauncher = inifile.Read("FTAppLauncher", hostMacID);
                RPCFTLog.WriteLogFile("FT AppLauncher Connection : " + strAppLauncher);
                // A launcher flag of "1" is consumed and the e-mail comes from the launcher key;
                // otherwise the desktop-icon user name is used.
                if (strAppLauncher == "1")
                {
                    inifile.DeleteKey("FTAppLauncher", hostMacID);
                    ViewerEmailAddress = inifile.Read("FTAppLauncherEmailID", hostMacID);
                }
                else
                {
                    ViewerEmailAddress = inifile.Read("Username", "DesktopIconClick");
                }
                RPCFTLog.WriteLogFile("Viewer Email Address : " + ViewerEmailAddress);
                #endregion Email Address

                // Scheduler details are loaded only for file-transfer and command-line modules;
                // printer launches skip them.
                if (ViewerModule == ModuleType.FileTransfer || ViewerModule == ModuleType.CommandLine)
                {
                    ParseSchedulerHostDetails();
                }

                if (inifile.Read("WebSocketSharp", "General Settings") == "1")
                {
                    RPCFTLog.WriteLogFile("WebSocketSharp is enabled");
                    bUseOldWebsocket = true;
                }

                // Exception hooks are installed from a separate STA thread; this thread ends once
                // the handlers are attached.
                System.Threading.Thread handleExceptionThread = new System.Threading.Thread(SetupUnhandledExceptionHandling);
                handleExceptionThread.SetApartmentState(System.Threading.ApartmentState.STA);
                handleExceptionThread.Start();

                viewermacid = MACID; //shared to ftsuitepasswordviewer.cs to list in audit trail

                // The prefix depends on module and product, for example "_PRINTRD_" for an RD
                // printer launch or "_RPCCMD_" for an RPC command-line launch. An unknown product
                // leaves uniqueid empty.
                if (ViewerModule == ModuleType.FileTransfer)
                {
                    if (strProductname == "Helpdesk")
                    {
                        uniqueid = "_RPCHD_" + MACID + "_" + hostMacID;
                    }
                    else if (strProductname == "RPC")
                    {
                        uniqueid = "_RPC_" + MACID + "_" + hostMacID;
                    }
                    else if (strProductname == "RD")
                    {
                        uniqueid = "_RD_" + MACID + "_" + hostMacID;
                    }
                }
                else if (ViewerModule == ModuleType.Printer)
                {
                    if (strProductname == "Helpdesk")
                    {
                        uniqueid = "_PRINTRPCHD_" + MACID + "_" + hostMacID;
                    }
                    else if (strProductname == "RPC")
                    {
                        uniqueid = "_PRINTRPC_" + MACID + "_" + hostMacID;
                    }
                    else if (strProductname == "RD")
                    {
                        uniqueid = "_PRINTRD_" + MACID + "_" + hostMacID;
                    }
                }
                else if (ViewerModule == ModuleType.CommandLine)
                {
                    if (strProductname == "Helpdesk")
                    {
                        uniqueid = "_RPCCMDHD_" + MACID + "_" + hostMacID;
                    }
                    else if (strProductname == "RPC")
                    {
                        uniqueid = "_RPCCMD_" + MACID + "_" + hostMacID;
                    }
                    else if (strProductname == "RD")
                    {
                        uniqueid = "_RDCMD_" + MACID + "_" + hostMacID;
                    }
                }


                #region Check if same FT viewer is already running - kill previous vieweweing process
                // SendTo launches return here, so several of them for the same host can run side
                // by side.
                if (isSendTo)
                    return;
                try
                {
                    Process currentprocess = Process.GetCurrentProcess();
                    int currentprocessid = currentprocess.Id;
                    RPCFTLog.WriteLogFile("ftviewer processid : " + currentprocessid.ToString());

                    // Every other process with the same name whose arguments give the same
                    // non-empty id (host id plus "_CMD" or "_ST" suffix) is killed, and its exit
                    // is awaited for up to 2000 ms. Any exception, including one from decoding an
                    // argument, is caught below and ends the scan.
                    string currentUniqueID = GetUniqueID(e.Args);
                    foreach (Process existingprocess in Process.GetProcessesByName(currentprocess.ProcessName))
                    {
                        if (currentprocess.Id != existingprocess.Id)
                        {
                            string[] arrExistingCommandArgs = GetCommandLineArgs(existingprocess, strFilename, strModuleName);
                            string existingUniqueID = GetUniqueID(arrExistingCommandArgs);

                            if (!string.IsNullOrEmpty(currentUniqueID) && !string.IsNullOrEmpty(existingUniqueID) && currentUniqueID == existingUniqueID)
                            {
                                RPCFTLog.WriteLogFile("Close Existing Process");
                                existingprocess.Kill();
                                RPCFTLog.WriteLogFile("Close Existing Process Wait for Exit");
                                existingprocess.WaitForExit(2000);
                                RPCFTLog.WriteLogFile("Closed Existing Process");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ Closing Existing Process : " + ex.ToString());
                }
                #endregion Check if same FT viewer is already running - kill previous vieweweing process
            }
        }

        /// <summary>
        /// Reads scheduler settings for the host from RPCSettings.ini. Key names get "_ft" or "_cl"
        /// only for suite connections (3 or 4), for example "is_scheduler_host_ft" for suite file
        /// transfer; other connections use the bare names. Any exception is logged and leaves the
        /// remaining fields at their defaults.
        /// </summary>
        void ParseSchedulerHostDetails()
        {
            try
            {
                IniFile inifile = new IniFile("RPCSettings.ini");
                string prefix = string.Empty;
                if (connType == 3 || connType == 4)
                {
                    if (ViewerModule == ModuleType.FileTransfer)
                    {
                        prefix = "_ft";
                    }
                    else if (ViewerModule == ModuleType.CommandLine)
                    {
                        prefix = "_cl";
                    }
                }
                string sIsSchedulerHost = inifile.Read("is_scheduler_host" + prefix, hostMacID);
                RPCFTLog.WriteLogFile("sIsSchedulerHost : " + sIsSchedulerHost);
                // Only the exact value "1" loads the rest; other values leave IsSchedulerHost
                // false and all scheduler fields empty.
                if (sIsSchedulerHost == "1")
                {
                    IsSchedulerHost = true;
                    ResourceUid = inifile.Read("resource_unique_id" + prefix, hostMacID);
                    SchedulerUid = inifile.Read("scheduler_unique_id" + prefix, hostMacID);
                    ResourceSettings = inifile.Read("resource_settings" + prefix, hostMacID);
                    SchedulerSettings = inifile.Read("scheduler_settings" + prefix, hostMacID);
                    ScheduledStartTime = inifile.Read("scheduled_start_time" + prefix, hostMacID);
                    ScheduledEndTime = inifile.Read("scheduled_end_time" + prefix, hostMacID);
                    SessionDisconnectOnScheduleEnd = inifile.Read("session_disconnect_on_schedule_end" + prefix, hostMacID);
                    RPCFTLog.WriteLogFile("Resource : " + hostMacID + " - " + ResourceUid + ", " + SchedulerUid + ", " + ResourceSettings);
                    RPCFTLog.WriteLogFile("Scheduler : " + hostMacID + " - " + ResourceUid + ", " + SchedulerUid + ", " + SchedulerSettings);
                    RPCFTLog.WriteLogFile("Launch Time : " + hostMacID + " - " + ScheduledStartTime + ", " + ScheduledEndTime);
                    // Notifications are enabled only for suite, non-performance launches; the
                    // warning minutes are parsed only when disconnect-on-end is "1".
                    if (connType == 3 || connType == 4)
                    {
                        if (!IsPerformanceViewerFT)
                        {
                            IsShowSchedulerNofications = true;
                            if (SessionDisconnectOnScheduleEnd == "1")
                            {
                                int.TryParse(inifile.Read("notify_user_before_session_end_minutes" + prefix, hostMacID), out NotifyUserBeforeSessionEndMinutes);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ParseSchedulerHostDetails : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the id used to spot a duplicate viewer: decoded argument 5 (the host id), except
        /// for connection code "5". Codes "9"/"10" add "_CMD" and "13" adds "_ST". For example,
        /// code "10" with host id "H1" gives "H1_CMD". An empty result means no match is possible.
        /// </summary>
        string GetUniqueID(string[] cmdArgs)
        {
            string result = string.Empty;
            string pairingId = string.Empty;
            // This local connection code hides the static connType, so reading another process's
            // arguments never changes this process's state.
            string connType = string.Empty;
            if (cmdArgs.Length > 3)
            {
                DecryptPasswords(cmdArgs[3].ToString(), ref connType);
            }
            if (connType != "5" && cmdArgs.Length > 5)
            {
                DecryptPasswords(cmdArgs[5].ToString(), ref pairingId);
            }

            if (!string.IsNullOrEmpty(pairingId))
            {
                result = pairingId;
            }
            if ((connType == "9" || connType == "10") && !string.IsNullOrEmpty(result))
            {
                result = result + "_CMD";
            }
            else if (connType == "13" && !string.IsNullOrEmpty(result))
            {
                result = result + "_ST";
            }
            RPCFTLog.WriteLogFile("result : " + result);
            return result;
        }

        /// <summary>
        /// Turns another process's full command line into its argument list. It removes the module
        /// path, the file name and all quotes, then splits on spaces. Base64 arguments contain no
        /// spaces, so they come back in their original positions. Any exception, including a null
        /// command line, returns an empty array.
        /// </summary>
        string[] GetCommandLineArgs(Process process, string Filename, string strMadulename)
        {
            try
            {
                string sCommand = ExtractCommandLineFromWin32(process);
                string[] arrCommands = sCommand.Replace(strMadulename, "").Replace(Filename, "").Replace("\"", "").Trim().Split(' ');
                return arrCommands;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetCommandLineArgs : " + ex.ToString());
            }
            return new string[] { };
        }
        /// <summary>
        /// Reads the CommandLine property of the process with this id through WMI. No matching row
        /// gives null, and an exception gives an empty string.
        /// </summary>
        string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                using (ManagementObjectSearcher commandLineSearcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                {
                    using (ManagementObjectCollection commandLines = commandLineSearcher.Get())
                    {
                        return commandLines.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces every character invalid in file names with "_", trims the result and cuts it to
        /// 100 characters. For example, "a/b:c" becomes "a_b_c". Null, blank, or a name that trims
        /// to nothing gives "default".
        /// </summary>
        public static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return "default";
            }

            // Character class of all characters invalid in file names
            string pattern = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string basePattern = "[" + pattern + "]";

            // Replace invalid filename characters with underscore
            string sanitized = Regex.Replace(name, basePattern, "_");
            // Trim any leading or trailing whitespace
            sanitized = sanitized.Trim();
            if (string.IsNullOrEmpty(sanitized))
            {
                return "default";
            }
            // Ensure the sanitized name is not too long
            if (sanitized.Length > 100)
            {
                sanitized = sanitized.Substring(0, 100);
            }

            return sanitized;
        }

        /// <summary>
        /// Builds the log name from the event prefix and argument 6. Connection code "5" gives
        /// "FTPrinterlogfile_" plus the raw description, and "9"/"10" give "CMDlogfile_" plus the
        /// sanitized description. Anything else gives "FTlogfile_" plus the raw description. If
        /// decoding fails, the name stays prefix + "FTlogfile" with no suffix.
        /// </summary>
        string GetLogFileName(string[] cmdArgs)
        {
            string result = ProductInfo.PrefixForGlobalEvents + "FTlogfile";

            try
            {
                string servType = string.Empty;
                string pairingId = string.Empty;

                if (cmdArgs.Length > 3)
                {
                    DecryptPasswords(cmdArgs[3].ToString(), ref servType);
                }

                if (cmdArgs.Length > 6)
                {
                    DecryptPasswords(cmdArgs[6].ToString(), ref pairingId);
                }

                if (servType == "5")
                {
                    result = ProductInfo.PrefixForGlobalEvents + "FTPrinterlogfile";
                }
                else if (servType == "9" || servType == "10")
                {
                    string safe = SanitizeFileName(pairingId);
                    result = ProductInfo.PrefixForGlobalEvents + "CMDlogfile";
                    pairingId = safe;
                }
                // Only the command-line case sanitizes the description; the file-transfer and
                // printer names use it as decoded.
                result = result + "_" + pairingId;
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Sends one ICMP echo with the default timeout and returns true only on Success. A failed
        /// name lookup or other exception is logged and gives false.
        /// </summary>
        public static bool PingHost(string nameOrAddress)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(nameOrAddress);
                    if (reply.Status == IPStatus.Success)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PingHost : " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Each Get method below returns the stored flag for the index, or false when the index has
        /// no entry, so callers need no existence check.
        /// </summary>
        public static bool GetV2HDestPerIssue(int index)
        {
            return V2HDestPerIssueDic.ContainsKey(index) && V2HDestPerIssueDic[index];
        }

        public static bool GetH2VSourcePerIssueDic(int index)
        {
            return H2VSourcePerIssueDic.ContainsKey(index) && H2VSourcePerIssueDic[index];
        }

        public static bool GetH2VDestPerIssue(int index)
        {
            return H2VDestPerIssueDic.ContainsKey(index) && H2VDestPerIssueDic[index];
        }

        public static bool GetV2HPartialTransferFailure(int index)
        {
            return V2HPartialTransferFailureDic.ContainsKey(index) && V2HPartialTransferFailureDic[index];
        }

        public static bool GetH2VPartialTransferFailure(int index)
        {
            return H2VPartialTransferFailureDic.ContainsKey(index) && H2VPartialTransferFailureDic[index];
        }

        public static bool GetV2HReadFailure(int index)
        {
            return V2HReadFailureDic.ContainsKey(index) && V2HReadFailureDic[index];
        }

        public static bool GetFileNotExist(int index)
        {
            return FileNotExistDic.ContainsKey(index) && FileNotExistDic[index];
        }
        public static bool GetabortFT(int index)
        {
            return abortFTDic.ContainsKey(index) && abortFTDic[index];
        }

        public static bool GetstopFT(int index)
        {
            return stopFTDic.ContainsKey(index) && stopFTDic[index];
        }

        public static bool GetH2VStop(int index)
        {
            return H2VStopDic.ContainsKey(index) && H2VStopDic[index];
        }

        public static bool GetabortInsufficientSpace(int index)
        {
            return abortInsufficientSpaceDic.ContainsKey(index) && abortInsufficientSpaceDic[index];
        }

        public static bool GetV2HSkippedFiles(int index)
        {
            return V2HSkippedFilesDic.ContainsKey(index) && V2HSkippedFilesDic[index];
        }

        public static bool GetH2VSkippedFiles(int index)
        {
            return H2VSkippedFilesDic.ContainsKey(index) && H2VSkippedFilesDic[index];
        }

        public static bool GetH2VUnsupportedFiles(int index)
        {
            return H2VUnsupportedFilesDic.ContainsKey(index) && H2VUnsupportedFilesDic[index];
        }

        public static bool GetIsWebSocketFree(int index)
        {
            return IsWebSocketFreeDic.ContainsKey(index) && IsWebSocketFreeDic[index];
        }

        public static bool GetIsUdpSocketFree(int index)
        {
            return IsUdpSocketFreeDic.ContainsKey(index) && IsUdpSocketFreeDic[index];
        }

        public static bool GetIsUdpConnection(int index)
        {
            return IsUdpConnectionDic.ContainsKey(index) && IsUdpConnectionDic[index];
        }

        /// <summary>
        /// Marks one socket kind busy and the other free for this connection: UDP makes the UDP
        /// socket busy and the web socket free, and TCP does the reverse.
        /// </summary>
        public static void CheckIsUdpConnection(int con)
        {
            if (GetIsUdpConnection(con))
            {
                // UDP connection
                IsUdpSocketFreeDic[con] = false;
                IsWebSocketFreeDic[con] = true;
            }
            else
            {
                // Tcp connection
                IsUdpSocketFreeDic[con] = true;
                IsWebSocketFreeDic[con] = false;
            }
        }

        public static bool GetIsEnableUdpConnection(int index)
        {
            return IsEnableUdpConnectionDic.ContainsKey(index) && IsEnableUdpConnectionDic[index];
        }

        /// <summary>
        /// When UDP is enabled for the connection, it is also recorded as a UDP connection and the
        /// socket flags are set as for UDP. Otherwise the socket flags are set as for TCP and
        /// IsUdpConnectionDic is left as it was.
        /// </summary>
        public static void CheckIsEnableUdpConnection(int con)
        {
            if (GetIsEnableUdpConnection(con))
            {
                // UDP connection
                IsUdpConnectionDic[con] = true;
                IsWebSocketFreeDic[con] = true;
                IsUdpSocketFreeDic[con] = false;
            }
            else
            {
                // Tcp connection
                IsWebSocketFreeDic[con] = false;
                IsUdpSocketFreeDic[con] = true;
            }
        }

        /// <summary>
        /// Marks both socket kinds free for the connection, whatever their earlier state.
        /// </summary>
        public static void UpdateSocketFreeDic(int con)
        {
            IsWebSocketFreeDic[con] = true;
            IsUdpSocketFreeDic[con] = true;
        }

        public static bool GetV2HSwitchToUdp(int index)
        {
            return V2HSwitchToUdpDic.ContainsKey(index) && V2HSwitchToUdpDic[index];
        }

        /// <summary>
        /// One-shot: a pending request is cleared, UDP is enabled and recorded for the connection,
        /// and the socket flags are set as for UDP. Without a pending request nothing changes.
        /// </summary>
        public static void CheckV2HSwitchToUdp(int con)
        {
            if (GetV2HSwitchToUdp(con))
            {
                V2HSwitchToUdpDic[con] = false;
                IsEnableUdpConnectionDic[con] = true;
                IsUdpConnectionDic[con] = true;

                // Update respective Dic
                IsUdpSocketFreeDic[con] = false;
                IsWebSocketFreeDic[con] = true;

                RPCFTLog.WriteLogFile("V2H Switch to UDP : " + con.ToString());
            }
        }

        /// <summary>
        /// Same one-shot switch as CheckV2HSwitchToUdp, driven by the host-to-viewer request
        /// dictionary.
        /// </summary>
        public static void CheckH2VSwitchToUdp(int con)
        {
            if (GetH2VSwitchToUdp(con))
            {
                H2VSwitchToUdpDic[con] = false;
                IsEnableUdpConnectionDic[con] = true;
                IsUdpConnectionDic[con] = true;

                // Update respective Dic
                IsUdpSocketFreeDic[con] = false;
                IsWebSocketFreeDic[con] = true;

                RPCFTLog.WriteLogFile("H2V Switch to UDP : " + con.ToString());
            }
        }

        public static bool GetH2VSwitchToUdp(int index)
        {
            return H2VSwitchToUdpDic.ContainsKey(index) && H2VSwitchToUdpDic[index];
        }
        /// <summary>
        /// Removes the index from every outcome dictionary, so later Get calls for it return false.
        /// The socket, UDP and switch dictionaries keep their entries for this index.
        /// </summary>
        public static void ClearAllValuesFromDicAfterTransfer(int index)
        {
            if (V2HDestPerIssueDic.ContainsKey(index))
            {
                V2HDestPerIssueDic.Remove(index);
            }
            if (H2VSourcePerIssueDic.ContainsKey(index))
            {
                H2VSourcePerIssueDic.Remove(index);
            }
            if (H2VDestPerIssueDic.ContainsKey(index))
            {
                H2VDestPerIssueDic.Remove(index);
            }
            if (V2HPartialTransferFailureDic.ContainsKey(index))
            {
                V2HPartialTransferFailureDic.Remove(index);
            }
            if (H2VPartialTransferFailureDic.ContainsKey(index))
            {
                H2VPartialTransferFailureDic.Remove(index);
            }
            if (V2HReadFailureDic.ContainsKey(index))
            {
                V2HReadFailureDic.Remove(index);
            }
            if (FileNotExistDic.ContainsKey(index))
            {
                FileNotExistDic.Remove(index);
            }
            if (abortFTDic.ContainsKey(index))
            {
                abortFTDic.Remove(index);
            }
            if (stopFTDic.ContainsKey(index))
            {
                stopFTDic.Remove(index);
            }
            if (H2VStopDic.ContainsKey(index))
            {
                H2VStopDic.Remove(index);
            }
            if (abortInsufficientSpaceDic.ContainsKey(index))
            {
                abortInsufficientSpaceDic.Remove(index);
            }
            if (V2HSkippedFilesDic.ContainsKey(index))
            {
                V2HSkippedFilesDic.Remove(index);
            }
            if (H2VSkippedFilesDic.ContainsKey(index))
            {
                H2VSkippedFilesDic.Remove(index);
            }
            if (H2VUnsupportedFilesDic.ContainsKey(index))
            {
                H2VUnsupportedFilesDic.Remove(index);
            }
        }

        #endregion ProcessArguments
    }
}
