/*
 * Defines the string constants and enums that name the two product lines, their setup variants,
 * services, printer download kinds, printer names and executable kinds. ProductInfo,
 * PredefinedGlobalEvents and SetupProductTypeMapping use them as settings-file names and keys, and
 * as the parts of the tuple keys in the lookup tables.
 */
using System.Windows;

namespace RPCDownloader
{
    static class PredefinedElements
    {
        public const string REMOTEPC = "RemotePC";
        public const string REMOTEPCVIWER = "RemotePC Viewer";
        public const string REMOTEPCHOST = "RemotePC Host";
        public const string REMOTEDESKTOP = "RemoteDesktop";
        public const string REMOTEDESKTOPVIEWER = "RemoteDesktop Viewer";
        public const string REMOTEDESKTOPHOST = "RemoteDesktop Host";
        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";
        public const string RPC_INI_HOSTDESC_NAME = "HostDesc.ini";

        /// <summary>
        /// Key that ReadGlobalEventPrefix reads from the RPC_INI_SEC_GEN section of
        /// RPC_INI_FILE_NAME.
        /// </summary>
        public const string EVENTPREFIX = "EventPrefix";
        public const string RPC_INI_SEC_GEN = "General Settings";
    }

    /// <summary>
    /// Stored in ProductInfo.ProductType, and the first part of every lookup key in
    /// SetupProductTypeMapping, so it picks which row of each table applies.
    /// </summary>
    public enum ProductTypeEnum
    {
        RemotePC,
        RemoteDesktop,
    }

    public enum ProductFolderNameNameEnum
    {
        RemotePC,
        RemotePCViewer,
        RemotePCHost,
        RemoteDesktop,
        RemoteDesktopViewer,
        RemoteDesktopHost,
    }

    public enum ServiceName
    {
        RPCService,
        RemoteDesktopService,
        RPCPerformanceService,
        RemoteDesktopPerformanceService
    }

    /// <summary>
    /// Paired with ProductTypeEnum to key FolderFileNameMapping, for example (RemotePC, ViewerOnly)
    /// gives REMOTEPCVIWER.
    /// </summary>
    public enum SetupTypeEnum
    {
        FullSuite,
        ViewerOnly,
        Host,
    }

    public enum WebUrlEnum
    {
        DownloadPrinterx64,
        DownloadPrinterx86,
        DownloadPrinterRedist
    }

    /// <summary>
    /// Only RPC has entries in PrinterNameMapping; a lookup with RemoteDesktop returns an empty
    /// string.
    /// </summary>
    public enum PrinterNameEnum
    {
        RPC,
        RemoteDesktop,
    }

    public enum ExeNameEnum
    {
        CodecEngine,
        CoreViewer,
        FileTransfer,
        CommandLine,
        DesktopShortcut,
        CodecChat,
        Printer,
        Service
    }
}
