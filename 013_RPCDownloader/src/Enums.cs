/*
 * Declares five enums naming download sources, product kinds, setup kinds, services and
 * executables, with no logic of its own.
 */
namespace RPCDownloader
{
    /// <summary>
    /// No member has an explicit value, so each one's integer is its position from 0: Vc12r64 is 0
    /// and IA32 is 30, and inserting or reordering members shifts every later value.
    /// </summary>
    public enum WebUrlEnum
    {
        Vc12r64,
        Vc12r86,
        PVc64,
        Vc2008x64,
        Performance64zip,
        Performance32zip,
        ffmpeg,
        StoreApp32Viewer,
        StoreApp64Viewer,
        RemotePCViewerzip,
        RemotePCViewerUDPzip,
        winnew,
        Helpdeskwinnew,
        MicrosoftEdgeWebview2Setupexe,
        SpirePdf,
        BriveDor360,
        update_host_info,
        rename,
        HelpDesk,
        RemotePCHost,
        HelpDeskViewer,
        RemotePCViewer,
        RemotePC,
        EVc64,
        EVc32,
        PV64,
        PView,
        SA64,
        SA32,
        IA64,
        IA32
    }
    public enum ProductTypeEnum
    {
        /// <summary>
        /// RemotePC here is 0, while WebUrlEnum.RemotePC is 22.
        /// </summary>
        RemotePC,
        RemoteDesktop
    }
    public enum SetupTypeEnum
    {
        /// <summary>
        /// FullSuite is 0, so it is the default value of this enum.
        /// </summary>
        FullSuite,
        ViewerOnly,
        RegularHost,
        Host
    }
    public enum ServiceNameEnum
    {
        RPC,
        Performance
    }
    /// <summary>
    /// BackgroundUtility is LordeFen, which fetches the RpcApp and zip components.
    /// </summary>
    public enum ExeNameEnum
    {
        BackgroundUtility,
        FullUI,
        ViewerUI,
        RegularHostUI,
        HostUI,
        Service
    }
}
