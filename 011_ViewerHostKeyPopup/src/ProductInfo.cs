namespace ViewerHostKeyPopup
{
    public enum ProductTypeEnum { RemotePC, RemoteDesktop }

    /// <summary>
    /// The product this popup serves (App sets it from the exe name: RDViewerHostKeyPopup is RemoteDesktop's);
    /// the name is the root element of the host-description XML files.
    /// </summary>
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType = ProductTypeEnum.RemotePC;

        public static string Name
        {
            get { return ProductType == ProductTypeEnum.RemoteDesktop ? "RemoteDesktop" : "RemotePC"; }
        }
    }

    public enum EncodeTypeEnum { FFMPEG, INTEL, AMD, NVIDIA }

    public static class PredefinedEvents
    {
        /// <summary>Set before a restart that an admin issued; the host service waits on it.</summary>
        public const string RESTART_TRIGGER = "Global\\RPCRestartTrigger";
    }
}
