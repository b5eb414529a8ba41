/*
 * Declares seven enums whose members carry no explicit values, so each member's integer is its
 * position in its list, counting from zero.
 */
namespace EvleLia
{
    public enum ServiceName
    {
        RPCService,
        RemoteDesktopService,
        RPCPerformanceService,
        RemoteDesktopPerformanceService
    }

    /// <summary>
    /// Twelve members give values 0 through 11; inserting one renumbers every later member.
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

    /// <summary>
    /// For example, RemoteDesktop is 3, after three earlier members.
    /// </summary>
    public enum ProductFolderNameNameEnum
    {
        CalvaBex,
        CalvaBexViewer,
        CalvaBexHost,
        RemoteDesktop,
        RemoteDesktopViewer,
        RemoteDesktopHost
    }

    public enum IconNameEnum
    {
        Tray,
        MainWindowLogo,
        TrayAbout
    }

    public enum HeaderNameEnum
    {
        Performance
    }

    public enum ErrorReportFiledsEnum
    {
        Header,
        ReleaseDate,
        PrinterVersion
    }

    /// <summary>
    /// Its one member is 0, the same as the enum's default value.
    /// </summary>
    public enum IniKeyEnum
    {
        VersionNumberBelowLogo,
    }

}
