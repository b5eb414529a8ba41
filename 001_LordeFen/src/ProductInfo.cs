namespace LordeFen
{
    /// <summary>
    /// The product this program downloads for, and the enums that the mapping tables are keyed
    /// by. Program sets ProductType before the mapping is first read.
    /// </summary>
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType;
        public static SetupTypeEnum SetupType;

        public enum ProductTypeEnum
        {
            RemotePC, RemoteDesktop, Mirror
        }

        public enum SetupTypeEnum
        {
            FullSuite, ViewerOnly, Host
        }

        public enum WebUrlEnum
        {
            DownloadVcredistx64,
            DownloadVcredistx86,
            DownloadVc22redistx64,
            DownloadVc22redistx86,
            DownloadRpcApp64,
            DownloadRpcApp86,
            DownloadDrivers64,
            DownloadDrivers86,
            DownloadAvcodec59,
            DownloadAvfilter8,
            DownloadAvformat59,
            DownloadDllzip,
            S3BucketUrl
        }

        public enum ExeNameEnum
        {
            CodecEngine, CoreViewer, FileTransfer, CommandLine, DesktopShortcut, CodecChat, Printer, Service
        }

        public enum ServiceNameEnum
        {
            RPC, RemoteDesktop, Performance
        }
    }
}
