namespace RPCDownloader
{
    /// <summary>
    /// The edition this downloader serves; App sets it from the exe name (RPCDownloader or
    /// RDDownloader) before the mapping is first read.
    /// </summary>
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType;
        public static SetupTypeEnum SetupType;
        public static string Name
        {
            get { return ProductType == ProductTypeEnum.RemoteDesktop ? "RemoteDesktop" : "RemotePC"; }
        }
    }
}
