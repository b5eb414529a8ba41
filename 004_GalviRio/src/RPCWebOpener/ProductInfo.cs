namespace RPCWebOpener
{
    /// <summary>
    /// Current product settings, filled by App.PopulateProductInfo from the folder the launcher runs in.
    /// </summary>
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType;
        public static SetupTypeEnum SetupType;
        public static string ProductPrefix = "RPC";
        public static string EVENTPREFIX = string.Empty;

        public static string Name
        {
            get
            {
                return ProductType == ProductTypeEnum.RemoteDesktop ? PredefinedElements.REMOTEDESKTOP : PredefinedElements.REMOTEPC;
            }
        }

        /// <summary>
        /// The launcher log, in the product's ProgramData folder.
        /// </summary>
        public static string LogFileName
        {
            get
            {
                return System.IO.Path.Combine(IniFile.DataFolder, ProductPrefix + "WebLauncher.log");
            }
        }
    }
}
