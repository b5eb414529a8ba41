/*
 * Holds per-install product settings and the fixed names the uninstaller shares: a deactivation
 * endpoint, registry key paths and value names, INI file, section and key names, status codes and
 * product display names. ProductSettings only stores the five values passed to its constructor.
 * RPCConstants is static, and every member except its last two fields is a compile-time constant.
 */
using System;

namespace PreUninstall
{
    /// <summary>
    /// Plain settings holder with public setters, so any code holding the instance can change a
    /// value after construction.
    /// </summary>
    public class ProductSettings
    {
        public string LogFolder { get; set; }
        public SetupTypeEnum SetupType { get; set; }
        public ProductTypeEnum  ProductType { get; set; }
        public string  FolderName{ get; set; }
        public string  ShortcutLink{ get; set; }

        /// <summary>
        /// Stores each argument as given with no checks, so null strings stay null.
        /// </summary>
        public ProductSettings(string logFolder, SetupTypeEnum setupType, ProductTypeEnum productType, string folderName, string shortcutLink)
        {
            LogFolder = logFolder;
            SetupType = setupType;
            ProductType = productType;
            FolderName = folderName;
            ShortcutLink = shortcutLink;
        }
    }

    static class RPCConstants
    {
        /// <summary>
        /// Template with two placeholders for string formatting: {0} takes the machine id and {1}
        /// the device list, inserted as given. The _post constant is the same endpoint without a
        /// query string.
        /// </summary>
        public const string DeactivateToken = "https://www1.service.example/cgi-bin/rpc/v1/deactivate_machine.cgi?id={0}&device_list={1}";
        public const string DeactivateToken_post = "https://www1.service.example/cgi-bin/rpc/v1/deactivate_machine.cgi";

        public const string RELEASE_DATE = "02/25/2015";
        public const string RPC_VERSION = "7.0";

        /// <summary>
        /// Registry path with no hive, like every key path here; the hive is chosen by the code
        /// that opens it.
        /// </summary>
        public const string EASEOFACCESS = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System";

        public const string RPC_SETTINGS = "SOFTWARE\\RemotePC\\RPC Settings";
        public const string RPC_USERNAME = "Username";
        public const string RPC_CLIENT_SIGNATURE = "Sig";
        public const string RPC_PASSWORD = "Password";
        public const string RPC_HOSTDESC = "Host Description";
        public const string RPC_APWD = "Access Password";
        public const string RPC_DP = "DynamicExchangeRequired";
        public const string RPC_REMME = "Remember Me";

        public const string RPC_VIEWER_SETTINGS = "SOFTWARE\\RemotePC\\RPC Viewer";
        public const string RPC_HID = "HostId";
        public const string RPC_SERVICE_TYPE = "ServiceType";

        /// <summary>
        /// Each older location comes in a pair, where the 64 form inserts Wow6432Node, the node in
        /// which 64-bit Windows shows keys written by 32-bit programs, so both registry views can
        /// be checked.
        /// </summary>
        public const string OLD_RPC_HOST_SETTINGS = "SOFTWARE\\AldeVia\\RemotePC Host";
        public const string OLD_RPC_HOST_SETTINGS64 = "SOFTWARE\\Wow6432Node\\AldeVia\\RemotePC Host";

        public const string OLD_RPC_HOST_DATA = "SOFTWARE\\SelmeRia\\RemotePC\\RPC Server settings";
        public const string OLD_RPC_HOST_DATA64 = "SOFTWARE\\Wow6432Node\\SelmeRia\\RemotePC\\RPC Server settings";

        public const string OLD_RPC_VIEWER_DATA = "SOFTWARE\\SelmeRia\\RemotePC\\RemotePC Viewer";
        public const string OLD_RPC_VIEWER_DATA64 = "SOFTWARE\\Wow6432Node\\SelmeRia\\RemotePC\\RemotePC Viewer";

        public const string OLD_RPC_VIEWER_SETTINGS = "SOFTWARE\\AldeVia\\RemotePC Viewer";
        public const string OLD_RPC_VIEWER_SETTINGS64 = "SOFTWARE\\Wow6432Node\\AldeVia\\RemotePC Viewer";

        public const string RPC_INSTALL_PATH = "InstallPath";


        /// <summary>
        /// Three distinct status codes: 0, 1 and 2.
        /// </summary>
        public const Int32 RPC_IS_OFFLINE = 0x0;
        public const Int32 RPC_IS_ONLINE = 0x1;
        public const Int32 RPC_IS_INSESSION = 0x02;

        /// <summary>
        /// INI file names. The RPC_INI_SEC_ constants below name sections, and the RPC_INI_SET_
        /// constants name keys or values inside them.
        /// </summary>
        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";
        public const string RPC_INI_HOSTDESC_NAME = "HostDesc.ini";

        public const string RPC_INI_SEC_GEN = "General Settings";
        public const string RPC_INI_SEC_NW = "Network Settings";
        public const string RPC_INI_SEC_ADV = "Advanced Settings";
        public const string RPC_INI_SEC_PROXY = "LocalProxy";
        public const string RPC_INI_SEC_REGSETTING = "RegSettings";
        public const string RPC_INI_SEC_REGSETTING_INSTANT = "RegSettings Instant";
        public const string RPC_INI_SEC_Desktop_Click = "DesktopIconClick";
        public const string RPC_INI_SEC_PROXYLIST = "ProxyList";
        public const string RPC_INI_SEC_RESLIST = "ResList";
        public const string RPC_INI_SEC_RESCOUNT = "ResCount";
        public const string RPC_INI_SEC_SUITEID = "PROCESS_ID";

        public const string RPC_INI_SET_WP = "RemoveWallpaper";
        public const string RPC_INI_SET_DA = "DisableAero";
        public const string RPC_INI_SET_AL = "AutoLock";
        public const string RPC_INI_SET_IA = "Inactivity";
        public const string RPC_INI_SET_FS = "FontSmothing";
        public const string RPC_INI_SET_EL = "EnableLan";

        public const string RPC_INI_SET_LAN_ACT = "Activate";
        public const string RPC_INI_SET_LAN_DEACT = "Deactivate";

        public const string RPC_INI_SET_UDP = "CheckUDP";
        public const string RPC_INI_SET_CV = "CheckVersion";
        public const string RPC_INI_SET_MONTHLY = "Monthly";
        public const string RPC_INI_SET_WEEKLY = "Weekly";
        public const string RPC_INI_SET_NEVER = "Never";

        public const string RPC_INI_SET_EP = "enableProxy";
        public const string RPC_INI_SET_PIP = "IPAddress";
        public const string RPC_INI_SET_PPORT = "ProxyPort";
        public const string RPC_INI_SET_PAUTH = "Authentication";
        public const string RPC_INI_SET_PUN = "ProxyUsername";
        public const string RPC_INI_SET_PPWD = "ProxyPassword";

        public const string RPC_INI_SET_SS = "ServiceStarted";
        public const string REMOTEPC = "RemotePC";
        public const string REMOTEPCVIWER = "RemotePC Viewer";
        public const string REMOTEPCHOST = "RemotePC Host";
        public const string MIRRORREMOTEACCESS = "Mirror Remote Access";
        public const string REMOTEDESKTOP = "RemoteDesktop Client";
        public const string REMOTEDESKTOPVIEWER = "RemoteDesktop Viewer";
        public const string REMOTEDESKTOPHOST = "RemoteDesktop Host";
        /// <summary>
        /// Mutable statics, unlike the constants above: they stay empty until code assigns them and
        /// are shared process-wide by every reader.
        /// </summary>
        public static string ProductFoldername = string.Empty;
        public static string ProductShortcutLink = string.Empty;

    }
}
