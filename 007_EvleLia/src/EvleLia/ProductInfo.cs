/*
 * Declares the enums naming product, setup, service, executable and folder or file kinds. It also
 * holds internal string constants for product display names, the settings and host-description ini
 * file names, and other setting names and values. The static ProductInfo fields are shared across
 * the service. Log reads ProductInfo.SetupType to choose its file name, and the other declarations
 * hold no logic.
 */
using System.Collections.Generic;

namespace EvleLia
{
    /// <summary>
    /// Members take implicit values in declaration order, from Usb = 0 through UtilityViewer = 7,
    /// so inserting or reordering members changes the numbers of those after them.
    /// </summary>
    public enum ExeNameEnum
    {
        Usb, FullUI, ViewerUI, EntUI, RegularUI, Shortcut, FTViewer,UtilityViewer
    }
    /// <summary>
    /// Members number 0 to 10 in order, from PerformanceErrorReportZipFile = 0 to
    /// HostApplicationFoldername = 10. Its FullSuite and Host members are separate from
    /// SetupTypeEnum's same-named members.
    /// </summary>
    public enum FolderFileNameEnum
    {
        PerformanceErrorReportZipFile, PrinterFolder, PerformanceFolder, PerformanceRpcAppFolder, PerformanceDisplayFolder, PerformanceDNDLogFolder,FullSuite,ViewerOnly,RegularHost,Host,HostApplicationFoldername
    }

    /// <summary>
    /// Being const, each value is copied into the compiled code of every caller, so callers must be
    /// recompiled to see a change.
    /// </summary>
    internal static class PredefinedElements
    {
        //GUI
        public const string REMOTEPC = "RemotePC";
        public const string REMOTEPCVIWER = "RemotePC Viewer";
        public const string REMOTEPCHOST = "RemotePC Host";
        public const string REMOTEDESKTOP = "RemoteDesktop";
        public const string REMOTEDESKTOPVIEWER = "RemoteDesktop Viewer";
        public const string REMOTEDESKTOPHOST = "RemoteDesktop Host";
        public const string MIRRORREMOTEACCESSHOST = "Mirror Remote Access";

        public const string RPC_PRODUCTION = "ProductVersion";
        public const string RPC_INI_SEC_PROXY = "Proxy Settings";
        public const string RPC_INI_LOCAL_PROXYTYPE = "proxytype";


        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";
        public const string RPC_INI_HOSTDESC_NAME = "HostDesc.ini";
        public const string EVENTPREFIX = "EventPrefix";




        public const string RPC_INI_SEC_GEN = "General Settings";
        public const string RPC_IS_LOCALPROXY_AUTOMATED = "Is_LocalProxy_Automated";
        public const string SHAREMYDESKTOP = "ShareMyDesktop";

        public const string RPC_HOSTDESC = "Host Description";

        public const string RPC_INI_SEC_REGSETTING_INSTANT = "RegSettings Instant";

        public const string PERFORMANCE_HostText = "Host";
        public const string PERFORMANCE_ViewerText = "Viewer";
        public const string VMD_VIRTUAL_MONITOR = "Virtual Monitor";
        public const string VMD_DRIVER_INSTALL_STATE = "DriverInstallState";
        public const string VMD_INSTALL = "Install";
        public const string VMD_MODIFY_DRIVER = "ModifyDriver";
        public const string VMD_RUN_VM_APP = "RunVirtualMonitorApp";
        public const string VMD_IGNORE_RES_CHANGE = "IgnoreResoltionChange";
        public const string VMD_ADDED_LIST = "Added List";
        public const string VMD_MONITOR_LIST = "Monitor List";
        public const string VMD_CURRENT_DEVICE_NAME = "CurrentDeviceName";
        public const string VMD_NO_MONITOR_INSTALL = "No Monitor Install";
        public const string VMD_SUPPORT = "Support";

        /// <summary>
        /// Setting values are kept as strings, e.g. "1" and "true", so comparisons against them are
        /// text comparisons.
        /// </summary>
        public const string RPC_INI_VALUE_ZERO = "0";
        public const string RPC_INI_VALUE_ONE = "1";
        public const string RPC_INI_VALUE_TWO = "2";
        public const string RPC_INI_VALUE_THREE = "3";
        public const string RPC_INI_VALUE_TRUE = "true";
        public const string RPC_INI_VALUE_FALSE = "false";
        public const string RPC_INI_VALUE_EMPTY = "";
    }
    public enum ProductTypeEnum
    {
        RemotePC, RemoteDesktop, Mirror
    };
    /// <summary>
    /// Log tests only for Host, so any other value falls to the viewer log file.
    /// </summary>
    public enum SetupTypeEnum
    {
        FullSuite, ViewerOnly, Host
    };

    public enum ServiceNameEnum
    {
        RPC, RemoteDesktop, Performance
    };
}
namespace EvleLia
{
    /// <summary>
    /// The product and setup this service runs for; Service1 sets them from RPCSettings.ini when it
    /// starts, and Log and CreateLogsZip read them.
    /// </summary>
    public static class ProductInfo
    {
        /// <summary>
        /// Until assigned, these static fields hold their enums' first members, RemotePC and
        /// FullSuite.
        /// </summary>
        public static ProductTypeEnum ProductType;
        public static SetupTypeEnum SetupType;
    }
}
