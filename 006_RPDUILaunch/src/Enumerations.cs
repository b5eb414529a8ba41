/*
 * Declares the launcher's fixed option sets as plain enums: error report fields, executables,
 * icons, INI keys, product folders and types, schedule descriptions, services, setup types and web
 * addresses. No member has an explicit value, so each one gets an int that counts up from zero in
 * declaration order.
 */
namespace RPDUILaunch
{
    public enum ErrorReportFiledsEnum
    {
        Header,
        ReleaseDate,
        PrinterVersion
    }
    public enum ExeNameEnum
    {
        Downloader,
        ServiceMonitor
    }
    public enum HeaderNameEnum
    {
        Performance
    }
    public enum IconNameEnum
    {
        Tray,
        MainWindowLogo,
        TrayAbout
    }
    public enum IniKeyEnum
    {
        VersionNumberBelowLogo
    }
    public enum ProductFolderNameNameEnum
    {
        RemotePC,
        RemotePCViewer,
        RemotePCHost,
        RemoteDesktop,
        RemoteDesktopViewer,
        RemoteDesktopHost
    }
    public enum ProductTypeEnum
    {
        RemotePC,
        RemoteDesktop
    }
    public enum SchDescriptionEnum
    {
        ServiceMonitor,
        AutoUpdate,
        ServiceHealthCheck,
        StartsService,
        StartsServiceWithDelay
    }

    /// <summary>
    /// ServiceName and ServiceNameEnum are distinct types with different member counts, so casting
    /// through int matches members by position, not by name.
    /// </summary>
    public enum ServiceName
    {
       RPCService,
       RemoteDesktopService,
       RPCPerformanceService,
       RemoteDesktopPerformanceService
    }

    public enum ServiceNameEnum
    {
        RPC,
        RemoteDesktop,
        Performance
    }
    public enum SetupTypeEnum
    {
        FullSuite,
        ViewerOnly,
        Host
    }
    /// <summary>
    /// Inserting or reordering members here shifts the underlying int of every later member.
    /// </summary>
    public enum WebUrlEnum
    {
        DownloadVcredistx64,
        DownloadVcredistx86,
        DownloadRpcApp64,
        DownloadRpcApp86,
        DownloadAvcodec59,
        DownloadAvfilter8,
        DownloadAvformat59,
        DownloadDllzip,
        S3BucketUrl,
        S3ResourceAddUrl,
        S3HdBucketUrl,
        S3HdResourceAddUrl
    }
}
