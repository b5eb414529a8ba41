namespace ObbeZa
{
    public enum ProductTypeEnum
    {
        CalvaBex,
        RemoteDesktop
    }

    public enum WebUrlEnum
    {
        LogUpload,
        UpdateStartTime,
        UpdateEndTime,
        HelpLink
    }

    /// <summary>
    /// The product this viewer runs as. App.OnStartup switches it to RemoteDesktop for the rd*viewer
    /// exe names; every other name keeps the CalvaBex default, under which APIURLS finds its entries.
    /// </summary>
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType = ProductTypeEnum.CalvaBex;
        public static string Name = "CalvaBex";
        public static string ImagePrefix = "RPC";
        public static string PrefixForGlobalEvents = "RPC";
    }
}
