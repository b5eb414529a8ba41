/*
 * Enumerations that name products, setup variants, executables, services, web pages and icons.
 * Among these, ProductTypeEnum, SetupTypeEnum and ExeNameEnum are the ones used as dictionary keys
 * in SetupProductTypeMapping.
 */
namespace PreUninstall
{    public enum ProductTypeEnum
    {
        /// <summary>
        /// Lookups key on the enum value itself, not on its underlying integer, so reordering these
        /// members does not change which string a lookup returns.
        /// </summary>
        RemotePC,
        RemoteDesktop,
        /// <summary>
        /// Mirror has no entries in ExeNameMapping, so GetExeName returns "" for every executable
        /// kind when the product is Mirror.
        /// </summary>
        Mirror
    }

    /// <summary>
    /// Combined with a ProductTypeEnum value to form the FolderFileNameMapping key. For Mirror,
    /// only Host has an entry.
    /// </summary>
    public enum SetupTypeEnum
    {
        FullSuite,
        ViewerOnly,
        Host
    }


    public enum IniKeyEnum
    {
        VersionNumberBelowLogo
    }

    public enum ServiceNameEnum
    {
        RPC,
        Performance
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

    public enum WebUrlEnum
    {
        WebLoginPage,
        AccountUpgradePage,
        SignUpPage,
        TwoFAAHelpPage,
        ContactSupportPage,
        HelpSupportPage,
        ForgotPasswordPage,
        PersonaleKeyHelpPage,
        AttenedPage,
        Attended,
        TrustedBanner
    }

    public enum ServiceName
    {
        RPCService,
        RemoteDesktopService,
        RPCPerformanceService,
        RemoteDesktopPerformanceService
    }

    /// <summary>
    /// Both RemotePC and RemoteDesktop have an entry for every member of this enum in
    /// ExeNameMapping.
    /// </summary>
    public enum ExeNameEnum
    {
        CodecEngine,
        CoreViewer,
        FileTransfer,
        CommandLine,
        DesktopShortcut,
        CodecChat,
        Printer,
        FullUI,
        ViewerUI,
        RegularHostUI,
        HostUI
    }

    public enum IconNameEnum
    {
        Tray,
        MainWindowLogo,
        TrayAbout
    }
}
