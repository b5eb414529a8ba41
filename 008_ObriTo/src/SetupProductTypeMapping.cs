/*
 * Maps each supported product variant to the product-specific strings the program needs:
 * executable names, icon resource names, web service addresses and query fragments, window header
 * suffixes, folder and file names, INI key names, service names and error-report fields. One
 * lazily created shared instance holds these tables as dictionaries keyed by a tuple of product
 * type and item kind. Each lookup method builds its key from the global ProductInfo.ProductType at
 * call time, so the answer follows whatever product is set when the call is made. Lookups that
 * find no entry return an empty string, or "Unknown" for the setup-type name. The class also
 * produces a machine ID from network adapter hardware addresses, and for the EntHost setup type
 * stores it in an INI settings file with a per-product tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace ObriTo
{
    /// <summary>
    /// Holds the lookup tables as public instance fields that callers reach through GetInstance.
    /// Each Get method reads ProductInfo on every call, so one instance serves any product type
    /// without being rebuilt.
    /// </summary>
    class SetupProductTypeMapping
    {
        /// <summary>
        /// Lock object used only by GetInstance, so that creating the shared instance happens once
        /// even when several threads ask for it at the same time.
        /// </summary>
        private static object _lockSetupProductTypeMappingObject = new object();
        /// <summary>
        /// Shared instance, null until GetInstance first runs; this class never resets it
        /// afterwards.
        /// </summary>
        private static SetupProductTypeMapping instance = null;

        #region RPC Mapping Variables
        /// <summary>
        /// Executable names per product; all three products list the same thirteen kinds, and
        /// Mirror repeats the RemotePC names for every kind except UI. Keys are Tuple values, which
        /// compare by content, so a freshly built Tuple.Create(product, kind) in GetExeName finds
        /// the entry. A duplicate pair in any of these initializers makes Dictionary.Add throw
        /// ArgumentException, which would make construction inside GetInstance fail.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>()
        {
            // RemotePC
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CodecEngine), "RPCCodecEngine" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CoreViewer), "RPCCoreViewer" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.FileTransfer), "BranoVo" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CommandLine), "RPCCmdHost" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.DesktopShortcut), "RemotePCShortcut" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.CodecChat), "RPCChat" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Printer), "RemotePCPrinter" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.ZaldaRio), "ZaldaRio" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.UI), "RemotePCUIU" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.BHS), "RemotePCBHS" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.ViewerHostKeyPopup), "RPCViewerHostKeyPopup" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.DnDConsole), "RpcDND_Console" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ExeNameEnum.Downloader), "RPCDownloader" },

            // RemoteDesktop
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.DnDConsole), "RDDND_Console" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.BHS), "RemoteDesktopBHS" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.UI), "RemoteDesktopUIU" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecEngine), "RemoteDesktopCodecEngine" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CoreViewer), "RemoteDesktopClient" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.FileTransfer), "RDFTHost" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CommandLine), "RDCmdHost" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.DesktopShortcut), "RemoteDesktopShortcut" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.CodecChat), "RDChat" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Printer), "RemoteDesktopPrinter" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ZaldaRio), "RemoteDesktopLauncher" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.ViewerHostKeyPopup), "RDViewerHostKeyPopup" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ExeNameEnum.Downloader), "RDDownloader" },

            // Mirror
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.CodecEngine), "RPCCodecEngine" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.CoreViewer), "RPCCoreViewer" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.FileTransfer), "BranoVo" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.CommandLine), "RPCCmdHost" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.DesktopShortcut), "RemotePCShortcut" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.CodecChat), "RPCChat" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.Printer), "RemotePCPrinter" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.ZaldaRio), "ZaldaRio" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.UI), "MirrorRemotePCUIU" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.BHS), "RemotePCBHS" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.ViewerHostKeyPopup), "RPCViewerHostKeyPopup" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.DnDConsole), "RpcDND_Console" },
            { Tuple.Create(ProductTypeEnum.Mirror, ExeNameEnum.Downloader), "RPCDownloader" }
        };
        /// <summary>
        /// Icon resource names per product, four kinds each; the Mirror entries use the same names
        /// as the RemotePC entries.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, IconNameEnum>, string> IconNameMapping = new Dictionary<Tuple<ProductTypeEnum, IconNameEnum>, string>()
        {
            // RemotePC
            { Tuple.Create(ProductTypeEnum.RemotePC, IconNameEnum.Tray), "" },
            { Tuple.Create(ProductTypeEnum.RemotePC, IconNameEnum.MainWindowLogo), "RPC_logoImage" },
            { Tuple.Create(ProductTypeEnum.RemotePC, IconNameEnum.TrayAbout), "about_rpc_icon" },
            { Tuple.Create(ProductTypeEnum.RemotePC, IconNameEnum.DesktopShortcut), "remotepc_noBorder" },

            // RemoteDesktop
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, IconNameEnum.Tray), "rd" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, IconNameEnum.MainWindowLogo), "RD_logoImage" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, IconNameEnum.TrayAbout), "about_rd_icon" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, IconNameEnum.DesktopShortcut), "remotedesktop_noBorder" },

            // Mirror
            { Tuple.Create(ProductTypeEnum.Mirror, IconNameEnum.Tray), "" },
            { Tuple.Create(ProductTypeEnum.Mirror, IconNameEnum.MainWindowLogo), "RPC_logoImage" },
            { Tuple.Create(ProductTypeEnum.Mirror, IconNameEnum.TrayAbout), "about_rpc_icon" },
            { Tuple.Create(ProductTypeEnum.Mirror, IconNameEnum.DesktopShortcut), "remotepc_noBorder" }
        };
        /// <summary>
        /// Web service addresses and URL fragments per product. Not every kind exists for every
        /// product: ErrorReportStorageAuthtoken and ErrorReportPreSignedURL are listed only for
        /// RemotePC, AuthenticateURLAll_post only for RemoteDesktop, and Mirror has no
        /// ValidateUnlockSettings entry, so GetWebUrl returns an empty string for those pairs. The
        /// AccountUpgradePage values end in a question mark and the ProductCode values begin with
        /// an ampersand, so both are pieces of a query string rather than complete addresses on
        /// their own.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string> WebUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>()
        {
            // RemotePC
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.WebLoginPage), "https://www.accessone.example/rpcnew/login" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.AccountUpgradePage), "https://login.accessone.example/rpcnew/auto?" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.HelpSupportPage), "https://www.accessone.example/help/windows/default.htm" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ProductCode), "&productCode=rpc" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.UserTypeData), "https://web1.accessone.example/rpcnew/api/v2/userType"},
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetPublicIPData), "https://ip.accessone.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetRemotePublicIPData), "https://ip.accessone.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ConfigureClients), "https://web1.accessone.example/rpcnew/api/config/v1/autoConfigureClients" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.SendErrorReportPage), "https://webdav.notifyhub.example/cgi-bin/Notify_unicode" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.UpdateHostInfoData), "https://web1.accessone.example/rpcnew/api/v1/update_host_info" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ValidateBackupCloudIDData), "https://web1.accessone.example/rpcnew/api/360backup/backup/device" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RenameBackupHostData), "https://web1.accessone.example/rpcnew/api/v1/computer/rename" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ErrorReportStorageAuthtoken), "https://web1.accessone.example/rpcnew/api/storage/token" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ErrorReportPreSignedURL), "https://web1.accessone.example/rpcnew/api/storage/presigned-url" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.AddComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/added" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RemoveComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/removed" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.RenameComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/renamed" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DisabledComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/disabled" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.MoveComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/moved" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetPolicyInfoData), "https://web1.accessone.example/rpcnew/api/policy/comp/get/" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetTokenData), "https://web1.accessone.example/rpcnew/gettoken" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.UpdateHostInfoSanitizeUrl_post), "https://web1.accessone.example/rpcnew/api/v1/update_host_info" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.CaptureAppErrorsJSP), "https://web1.accessone.example/rpcnew/api/captureAppErrors" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetDeployementDetailsData), "https://web1.accessone.example/rpcnew/api/v2/msiUserInfo" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetDeployementOldDetailsData), "https://web1.accessone.example/rpcnew/api/v1/deploymentInfo/device/settings" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetUserDetailsData), "https://web1.accessone.example/rpcnew/api/userType" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.GetProductVersionDetailsData), "https://version.accessone.example/rpcnew/api/v1/getOSVersion/win-new" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.E2url), "https://x6y8.or11.objectstore.example" },
            { Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.ValidateUnlockSettings), "https://web1.accessone.example/rpcnew/api/login/v2/validate/account" },

            // RemoteDesktop
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.WebLoginPage), "https://www.accesstwo.example/rpcnew/login" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.AccountUpgradePage), "https://login.accesstwo.example/rpcnew/auto?" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.HelpSupportPage), "https://www.accesstwo.example/help/windows/default.htm" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ProductCode), "&productCode=rdp" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UserTypeData), "https://web1.accesstwo.example/rpcnew/api/v2/userType"},
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetPublicIPData), "https://ip.accesstwo.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetRemotePublicIPData), "https://ip.accesstwo.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ConfigureClients), "https://web1.accesstwo.example/rpcnew/api/config/v1/autoConfigureClients" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.SendErrorReportPage), "https://webdav.notifyhub.example/cgi-bin/Notify_unicode" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UpdateHostInfoData), "https://web1.accesstwo.example/rpcnew/api/v1/update_host_info" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ValidateBackupCloudIDData), "https://web1.accesstwo.example/rpcnew/api/360backup/backup/device" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RenameBackupHostData), "https://web1.accesstwo.example/rpcnew/api/v1/computer/rename" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.AddComputerEmailAlertsData), "https://web1.accesstwo.example/rpcnew/api/emailAlerts/computer/added" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RemoveComputerEmailAlertsData), "https://web1.accesstwo.example/rpcnew/api/emailAlerts/computer/removed" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.RenameComputerEmailAlertsData), "https://web1.accesstwo.example/rpcnew/api/emailAlerts/computer/renamed" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.DisabledComputerEmailAlertsData), "https://web1.accesstwo.example/rpcnew/api/emailAlerts/computer/disabled" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.MoveComputerEmailAlertsData), "https://web1.accesstwo.example/rpcnew/api/emailAlerts/computer/moved" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetPolicyInfoData), "https://web1.accesstwo.example/rpcnew/api/policy/comp/get/" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetTokenData), "https://web1.accesstwo.example/rpcnew/gettoken" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.AuthenticateURLAll_post), "https://www1.accesstwo.example/cgi-bin/rpc/v3/register_user_client.cgi" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.UpdateHostInfoSanitizeUrl_post), "https://web1.accesstwo.example/rpcnew/api/v1/update_host_info" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.CaptureAppErrorsJSP), "https://web1.accesstwo.example/rpcnew/api/captureAppErrors" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetDeployementDetailsData), "https://web1.accesstwo.example/rpcnew/api/v2/msiUserInfo" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetDeployementOldDetailsData), "https://web1.accesstwo.example/rpcnew/api/v1/deploymentInfo/device/settings" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetUserDetailsData), "https://web1.accesstwo.example/rpcnew/api/userType" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.GetProductVersionDetailsData), "https://version.accesstwo.example/rpcnew/api/v1/getOSVersion/win-new" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.E2url), "https://x6y8.or11.objectstore.example" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, WebUrlEnum.ValidateUnlockSettings), "https://web1.accessone.example/rpcnew/api/login/v2/validate/account" },

            // Mirror
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.WebLoginPage), "https://www.accessone.example/rpcnew/login" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.AccountUpgradePage), "https://login.accessone.example/rpcnew/auto?" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.HelpSupportPage), "https://www.accessone.example/help/windows/default.htm" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.ProductCode), "&productCode=idrivemirror" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.UserTypeData), "https://web1.accessone.example/rpcnew/api/v2/userType"},
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.GetPublicIPData), "https://ip.accessone.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.GetRemotePublicIPData), "https://ip.accessone.example/rpcnew/getRemoteIP" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.ConfigureClients), "https://web1.accessone.example/rpcnew/mirror/api/v1/autoConfigure" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.SendErrorReportPage), "https://webdav.notifyhub.example/cgi-bin/Notify_unicode" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.UpdateHostInfoData), "https://web1.accessone.example/rpcnew/api/v1/update_host_info" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.ValidateBackupCloudIDData), "https://web1.accessone.example/rpcnew/api/360backup/backup/device" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.RenameBackupHostData), "https://web1.accessone.example/rpcnew/api/v1/computer/rename" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.AddComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/added" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.RemoveComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/removed" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.RenameComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/renamed" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.DisabledComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/disabled" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.MoveComputerEmailAlertsData), "https://web1.accessone.example/rpcnew/api/emailAlerts/computer/moved" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.GetPolicyInfoData), "https://web1.accessone.example/rpcnew/api/policy/comp/get/" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.GetTokenData), "https://web1.accessone.example/rpcnew/gettoken" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.UpdateHostInfoSanitizeUrl_post), "https://web1.accessone.example/rpcnew/api/v1/update_host_info" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.CaptureAppErrorsJSP), "https://web1.accessone.example/rpcnew/api/captureAppErrors" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.GetDeployementDetailsData), "https://web1.accessone.example/rpcnew/mirror/api/v2/msiUserInfo" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.GetDeployementOldDetailsData), "https://web1.accessone.example/rpcnew/api/v1/deploymentInfo/device/settings" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.GetUserDetailsData), "https://web1.accessone.example/rpcnew/api/userType" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.GetProductVersionDetailsData), "https://version.accessone.example/rpcnew/api/v1/getOSVersion/win-new" },
            { Tuple.Create(ProductTypeEnum.Mirror, WebUrlEnum.E2url), "https://x6y8.or11.objectstore.example" },
        };
        /// <summary>
        /// Window header suffixes; only the Performance kind is listed, and Mirror has no entry, so
        /// GetHeaderName returns an empty string whenever the product is Mirror.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, HeaderNameEnum>, string> HeaderNameMapping = new Dictionary<Tuple<ProductTypeEnum, HeaderNameEnum>, string>()
        {
            // RemotePC
            { Tuple.Create(ProductTypeEnum.RemotePC, HeaderNameEnum.Performance), " - RemotePC" },

            // RemoteDesktop
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, HeaderNameEnum.Performance), " - RemotePC" },
        };
        /// <summary>
        /// Folder and file names, five kinds for each of the three products; Mirror differs from
        /// RemotePC only in HostApplicationFoldername.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, FolderFileNameEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, FolderFileNameEnum>, string>()
        {
            // RemotePC
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceErrorReportZip), "remotepc-performance-viewer-log.zip" },
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.Printer), "RemotePCPrinter" },
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceDisplayFolder), "RemotePC Performance" },
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.HostApplicationFoldername), "RemotePC Host" },
            { Tuple.Create(ProductTypeEnum.RemotePC, FolderFileNameEnum.PerformanceDNDLogFolder), "RemotePC Performance" },

            // RemoteDesktop
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.HostApplicationFoldername), "RemoteDesktop Host" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceErrorReportZip), "remotedesktop-performance-viewer-log.zip" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.Printer), "RemoteDesktopPrinter" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDisplayFolder), "Performance" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, FolderFileNameEnum.PerformanceDNDLogFolder), "RemoteDesktop Performance Logs" },

            // Mirror
            { Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.HostApplicationFoldername), "Mirror Remote Access" },
            { Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.PerformanceErrorReportZip), "remotepc-performance-viewer-log.zip" },
            { Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.Printer), "RemotePCPrinter" },
            { Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.PerformanceDisplayFolder), "RemotePC Performance" },
            { Tuple.Create(ProductTypeEnum.Mirror, FolderFileNameEnum.PerformanceDNDLogFolder), "RemotePC Performance" },
        };
        /// <summary>
        /// INI key names; only VersionNumberBelowLogo exists and only for RemotePC and
        /// RemoteDesktop, so GetIniKeyName returns an empty string for Mirror.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, IniKeyEnum>, string> IniKeyEnumMapping = new Dictionary<Tuple<ProductTypeEnum, IniKeyEnum>, string>()
        {
            // RemotePC
            { Tuple.Create(ProductTypeEnum.RemotePC, IniKeyEnum.VersionNumberBelowLogo), "ProductVersion" },

            // RemoteDesktop
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, IniKeyEnum.VersionNumberBelowLogo), "ProductDisplayVersion" },
        };
        /// <summary>
        /// Windows service names; Mirror has only the RPC kind, so asking for Performance while the
        /// product is Mirror gives an empty string.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string> ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>()
        {
            // RemotePC
            { Tuple.Create(ProductTypeEnum.RemotePC, ServiceNameEnum.RPC), "RPCService" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ServiceNameEnum.Performance), "RPCPerformanceService" },

            // RemoteDesktop
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.RPC), "RemoteDesktopService" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ServiceNameEnum.Performance), "RemoteDesktopPerformanceService" },

            // Mirror
            { Tuple.Create(ProductTypeEnum.Mirror, ServiceNameEnum.RPC), "RPCMirrorService" },
        };
        /// <summary>
        /// Setup names for error reports. Unlike the other tables, the key puts the setup type
        /// first and the product second, so new entries must be written as Tuple.Create(setup,
        /// product); the reverse order builds a different tuple type and does not compile here.
        /// Only FullSuite and ViewerOnly are listed, and only for RemotePC and RemoteDesktop.
        /// </summary>
        public Dictionary<Tuple<SetupTypeEnum, ProductTypeEnum>, string> ErrorReportSetupNameMapping = new Dictionary<Tuple<SetupTypeEnum, ProductTypeEnum>, string>()
        {
            // RemotePC
            { Tuple.Create(SetupTypeEnum.FullSuite, ProductTypeEnum.RemotePC), "FullSuite" },
            { Tuple.Create(SetupTypeEnum.ViewerOnly, ProductTypeEnum.RemotePC), "Viewer" },

            // RemoteDesktop
            { Tuple.Create(SetupTypeEnum.FullSuite, ProductTypeEnum.RemoteDesktop), "RDFullSuite" },
            { Tuple.Create(SetupTypeEnum.ViewerOnly, ProductTypeEnum.RemoteDesktop), "RDViewer" },
        };
        /// <summary>
        /// Error-report field values for RemotePC and RemoteDesktop only; Mirror has no entries, so
        /// every GetErrorReportFiledsName call made while the product is Mirror returns an empty
        /// string.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum, ErrorReportFiledsEnum>, string> ErrorReportFiledsMapping = new Dictionary<Tuple<ProductTypeEnum, ErrorReportFiledsEnum>, string>()
        {
            // RemotePC
            { Tuple.Create(ProductTypeEnum.RemotePC, ErrorReportFiledsEnum.Header), "RemotePCWin" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ErrorReportFiledsEnum.ReleaseDate), "RemotePC Release Date" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ErrorReportFiledsEnum.PrinterVersion), "RemotePC Printer Version" },
            { Tuple.Create(ProductTypeEnum.RemotePC, ErrorReportFiledsEnum.SupportEmailID), "support@accessone.example" },

            // RemoteDesktop
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.Header), "RemoteDesktopWin" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.ReleaseDate), "RemoteDesktop Release Date" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.PrinterVersion), "RemoteDesktop Printer Version" },
            { Tuple.Create(ProductTypeEnum.RemoteDesktop, ErrorReportFiledsEnum.SupportEmailID), "support@accesstwo.example" },
        };
        #endregion
        /// <summary>
        /// Returns the one shared instance, creating it on first use with double-checked locking;
        /// all tables above are built by the field initializers during that single construction.
        /// </summary>
        public static SetupProductTypeMapping GetInstance
        {
            get
            {
                // Fast path: once the instance exists, callers return it without taking the lock.
                if(instance == null)
                {
                    // Only threads that saw null wait here, one at a time.
                    lock (_lockSetupProductTypeMappingObject)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited; without this check two instances
                        // could be built and earlier callers would hold a different object.
                        if (instance == null)
                        {
                            SetupProductTypeMapping setupProductTypeMappingObj = new SetupProductTypeMapping();
                            instance = setupProductTypeMappingObj;
                        }
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// Looks up the executable name for the current ProductInfo.ProductType and the given kind.
        /// A missing pair gives an empty string instead of an exception, so an empty result is how
        /// callers learn that the product has no such executable.
        /// </summary>
        public string GetExeName(ExeNameEnum exeNameType)
        {
            string exeName;
            // TryGetValue avoids the KeyNotFoundException that the dictionary indexer would throw
            // for a missing pair.
            if (!ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, exeNameType), out exeName))
            {
                return "";
            }
            return exeName;
        }
        /// <summary>
        /// Same lookup pattern for icon resource names, with the product taken from ProductInfo at
        /// call time.
        /// </summary>
        public string GetIconName(IconNameEnum iconNameType)
        {
            string iconName;
            if (!IconNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, iconNameType), out iconName))
            {
                return "";
            }
            return iconName;
        }
        /// <summary>
        /// Same lookup pattern for web addresses. Example: with ProductInfo.ProductType set to
        /// Mirror, GetWebUrl(WebUrlEnum.ProductCode) builds the key (Mirror, ProductCode) and
        /// returns the Mirror fragment, while GetWebUrl(WebUrlEnum.ValidateUnlockSettings) finds no
        /// key and returns an empty string.
        /// </summary>
        public string GetWebUrl(WebUrlEnum urlType)
        {
            string webUrl;
            if (!WebUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, urlType), out webUrl))
            {
                return "";
            }
            return webUrl;
        }
        /// <summary>
        /// Same lookup pattern for header suffixes; only the Performance kind can produce a
        /// non-empty result.
        /// </summary>
        public string GetHeaderName(HeaderNameEnum headerNameType)
        {
            string headerName;
            if (!HeaderNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, headerNameType), out headerName))
            {
                return "";
            }
            return headerName;
        }
        /// <summary>
        /// Same lookup pattern for folder and file names.
        /// </summary>
        public string GetFolderFileName(FolderFileNameEnum fileNameType)
        {
            string fileName;
            if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, fileNameType), out fileName))
            {
                return "";
            }
            return fileName;
        }
        /// <summary>
        /// Same lookup pattern for INI key names.
        /// </summary>
        public string GetIniKeyName(IniKeyEnum iniKeyType)
        {
            string iniKeyName;
            if (!IniKeyEnumMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, iniKeyType), out iniKeyName))
            {
                return "";
            }
            return iniKeyName;
        }
        /// <summary>
        /// Same lookup pattern for service names.
        /// </summary>
        public string GetServiceName(ServiceNameEnum serviceNameType)
        {
            string serviceName;
            if (!ServiceNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, serviceNameType), out serviceName))
            {
                return "";
            }
            return serviceName;
        }
        /// <summary>
        /// Error-report setup name for the current ProductInfo.SetupType and ProductType, both read
        /// at call time. Any combination not in the table, such as an EntHost setup or any Mirror
        /// setup, returns the literal Unknown, unlike the other lookups, which return an empty
        /// string. Example: ViewerOnly with RemoteDesktop builds the key (ViewerOnly,
        /// RemoteDesktop) and returns RDViewer.
        /// </summary>
        public string ErrorReportSetupType
        {
            get
            {
                string setupTypeName;
                // The tuple order here matches the setup-first key of ErrorReportSetupNameMapping.
                if (!ErrorReportSetupNameMapping.TryGetValue(Tuple.Create(ProductInfo.SetupType, ProductInfo.ProductType), out setupTypeName))
                {
                    return "Unknown";
                }
                return setupTypeName;
            }
        }
        /// <summary>
        /// Same lookup pattern for error-report fields, keyed by product first like the other
        /// tables.
        /// </summary>
        public string GetErrorReportFiledsName(ErrorReportFiledsEnum errorReportFiledsEnumType)
        {
            string errorFieldName;
            if (!ErrorReportFiledsMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, errorReportFiledsEnumType), out errorFieldName))
            {
                return "";
            }
            return errorFieldName;
        }
        /// <summary>
        /// Returns the machine ID. It first reads the ID key in the General Settings section of
        /// RPCSettings.ini and queries hardware only when that value is empty. For EntHost setups
        /// it then tags the address per product and writes it back, so later calls return the
        /// stored value without querying adapters again. For other setup types the hardware value
        /// is returned but not saved, so each call repeats the query.
        /// </summary>
        public string GetSystemMACID()
        {
            // A new INI file object is created on each call; nothing is cached in this class.
            IniFile objIniFile = new IniFile("RPCSettings.ini");
            // Trim is applied directly to the result of Read, so Read must not return null here; a
            // value made only of whitespace counts as empty.
            string StrMACID = objIniFile.Read("ID", "General Settings").Trim();
            if (string.IsNullOrEmpty(StrMACID))
            {
                RPCSuiteLog.WriteLogFile("System MACID is empty, fetching from system...");
                // Re-reads the same key that was just found empty, so unless the file changed in
                // between, GetMACAddress receives an empty previous ID and takes its branch that
                // returns the first adapter address it finds.
                StrMACID = GetMACAddress(objIniFile.Read("ID", "General Settings").Trim());
                if (!string.IsNullOrEmpty(StrMACID))
                {
                    // Product tagging and saving happen only when an address was obtained; a
                    // failed lookup leaves the INI file untouched.
                    if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                    {
                        // RemoteDesktop EntHost IDs get an -RD suffix unless one is already
                        // present, which keeps the suffix from being added twice. Example:
                        // hardware address 001A2B3C4D5E becomes 001A2B3C4D5E-RD, which is written
                        // to the INI and returned.
                        if(ProductInfo.SetupType == SetupTypeEnum.EntHost && (!StrMACID.Contains("-RD") && !StrMACID.Contains("-RDViewer")))
                        {
                            StrMACID = StrMACID + "-RD";
                            objIniFile.Write("ID", StrMACID, "General Settings");
                        }
                    }
                    else if(ProductInfo.ProductType == ProductTypeEnum.RemotePC)
                    {
                        // RemotePC EntHost stores the bare address with no suffix.
                        if (ProductInfo.SetupType == SetupTypeEnum.EntHost)
                        {
                            objIniFile.Write("ID", StrMACID, "General Settings");
                        }
                    }
                    else if(ProductInfo.ProductType == ProductTypeEnum.Mirror)
                    {
                        // Mirror EntHost appends -MR in the same way, so 001A2B3C4D5E becomes
                        // 001A2B3C4D5E-MR before it is written.
                        if (ProductInfo.SetupType == SetupTypeEnum.EntHost && (!StrMACID.Contains("-MR")))
                        {
                            StrMACID = StrMACID + "-MR";
                            objIniFile.Write("ID", StrMACID, "General Settings");
                        }
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("System MACID is empty, unable to fetch from system.");
                }
            }
            // Logs the final value on every call, including an empty one when no address was
            // found.
            RPCSuiteLog.WriteLogFile("System MACID - " + StrMACID);
            return StrMACID;
        }
        /// <summary>
        /// Returns a network adapter hardware address with separators removed. Adapters whose WMI
        /// PNPDeviceID contains PCI\ are tried first, and NetworkInterface is used as a fallback.
        /// When PrevMACID is non-empty the method prefers an adapter whose address equals it, so a
        /// stored ID stays the same while that adapter still exists; otherwise it returns the first
        /// candidate found. PrevMACID must not be null, because Trim is called on it
        /// unconditionally.
        /// </summary>
        public static string GetMACAddress(string PrevMACID)
        {
            string macAddresses = string.Empty;
            // A non-empty previous ID selects the matching search; the else branch below simply
            // takes the first address found.
            if (!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string StrMACID = string.Empty;
                try
                {
                    // The WMI query keeps only adapters that report both an address and a device
                    // ID, so the indexers below do not return null for these properties.
                    ManagementObjectSearcher mgmtObjSearcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject managementObject in mgmtObjSearcher.Get())
                    {
                        // Only devices whose PNP ID contains PCI\ are considered, which leaves out
                        // adapters enumerated under other device prefixes.
                        if (managementObject["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            macAddresses = managementObject["MACAddress"].ToString();
                            // WMI reports the address with colons, for example 00:1A:2B:3C:4D:5E,
                            // which becomes 001A2B3C4D5E and so has the same shape as the
                            // NetworkInterface result.
                            macAddresses = macAddresses.Replace(":", string.Empty);
                            // Exact, case-sensitive comparison with the previous ID. A match ends
                            // the search with macAddresses still holding the address, which also
                            // skips the fallback loop below.
                            if (PrevMACID == macAddresses)
                            {
                                StrMACID = macAddresses;
                                break;
                            }
                            // Remembers the first PCI address as the default in case no adapter
                            // matches.
                            if (string.IsNullOrEmpty(StrMACID.Trim()))
                            {
                                StrMACID = macAddresses;
                            }
                            // Cleared after each adapter that does not match, so macAddresses is
                            // non-empty after the loop only on a match; otherwise the fallback
                            // loop still runs even when a PCI default was found.
                            macAddresses = string.Empty;
                        }
                    }
                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }
                // Runs when no PCI adapter matched, including when WMI threw or listed no PCI
                // adapter.
                if (string.IsNullOrEmpty(macAddresses.Trim()))
                {
                    foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (macAddresses != string.Empty)
                        {
                            break;
                        }
                        IPInterfaceProperties iPInterfaceProperties = networkInterface.GetIPProperties();
                        // PhysicalAddress.ToString gives hex digits without separators. An
                        // interface with no hardware address yields an empty string, which never
                        // equals the non-empty PrevMACID and leaves the default unset for a later
                        // interface to fill.
                        macAddresses = networkInterface.GetPhysicalAddress().ToString();
                        if (PrevMACID == macAddresses)
                        {
                            StrMACID = macAddresses;
                            break;
                        }
                        if (string.IsNullOrEmpty(StrMACID.Trim()))
                        {
                            StrMACID = macAddresses;
                        }
                        macAddresses = string.Empty;
                    }
                }
                // After both passes StrMACID holds, in order of preference, an address equal to
                // PrevMACID, the first PCI address, or the first non-empty interface address; if
                // none was found, macAddresses normally stays empty.
                if (!string.IsNullOrEmpty(StrMACID.Trim()))
                {
                    macAddresses = StrMACID;
                }
            }
            else
            {
                try
                {
                    // No previous ID: the same WMI query is used, but the first PCI adapter's
                    // address is taken at once.
                    ManagementObjectSearcher mgmtObjSearcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject managementObject in mgmtObjSearcher.Get())
                    {
                        if (managementObject["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            macAddresses = managementObject["MACAddress"].ToString();
                            macAddresses = macAddresses.Replace(":", string.Empty);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }
                // Falls back when WMI threw or listed no PCI adapter with an address.
                if (string.IsNullOrEmpty(macAddresses.Trim()))
                {
                    foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        // In this branch macAddresses is not reset, so the loop stops at the first
                        // interface whose address string is non-empty and skips interfaces that
                        // report none.
                        if (macAddresses != string.Empty)
                        {
                            break;
                        }
                        IPInterfaceProperties iPInterfaceProperties = networkInterface.GetIPProperties();
                        macAddresses = networkInterface.GetPhysicalAddress().ToString();
                    }
                }
            }

            // Empty when neither WMI nor NetworkInterface produced an address; GetSystemMACID
            // checks for this before it writes anything to the INI file.
            return macAddresses;
        }
    }
}
