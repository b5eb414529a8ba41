/*
 * Declares the named value sets that the viewer passes between its parts. These include product
 * and setup kinds, and keys for its URL, executable, folder, ini and error-report tables. Others
 * cover the main window's views and banners, host list refresh kinds and filters, message box,
 * preference and context menu operations, and status and error codes. Members without explicit
 * values are numbered from 0 in declaration order, so inserting one in the middle renumbers every
 * later member, and a field never assigned holds the first member.
 */
namespace GalviRio
{
    /// <summary>
    /// Product editions. CalvaBex and RPC are the same edition as RemotePC: the mapping tables are
    /// keyed by CalvaBex and the URL table by RemotePC, so one value serves both.
    /// </summary>
    public enum ProductTypeEnum { RemotePC = 0, RemoteDesktop = 1, Mirror = 2, Evdeza_Assist = 3, Full = 4, CalvaBex = RemotePC, RPC = RemotePC }

    /// <summary>
    /// FullSuite is 0, so a setup type that was never set reads as the full suite.
    /// </summary>
    public enum SetupTypeEnum { FullSuite, ViewerOnly, RegularHost, EntHost, Both, HostOnly }

    public enum LauncherTypeEnum { Application, Zip }

    /// <summary>
    /// Keys of the APIURLS table.
    /// </summary>
    public enum WebUrlEnum
    {
        /// <summary>
        /// GroupsAPICall passes Groups to GetWebUrl to get the group list address; each member
        /// names one entry of that table.
        /// </summary>
        Login, GetSSOToken, SSOIDP, SSOLogin, ThirdPartyLogin, VerifyThirdPartyLogin, ThirdPartyLoginAbort, TwoFAVerification, TwoFAAHelpPage, WebLoginPage,
        SignUpPage, AccountUpgradePage, TrustedBanner, FreeUserTrail, BuyNow, ResendVerificationEmail, UserType, Groups, ScheduleAccess, ScheduleAccessWebLauncher,
        FreeTrialDays, AttendedPage, Attended, AttendedAccess, PublicIP, OldPublicIP, GetAllowedIps, ContactSupportPage, HelpSupportPage, ForgotPasswordPage,
        PersonalKeyHelpPage, SendErrorReport, ConfigureHost, AutoConfigureHost, DeactivateHostToken, UpdateHostInfo, RemoveHost, RemoveHostLastAccessInfo, ShareHost, UnShareHost,
        UnSharedUsers, MoveComputer, GetComments, PostComments, PostCommentsDescription, GetPolicyInfo, VideoChat, CaptureAppErrors, ValidateUnlockSettings, AddGroup,
        RenameGroup, DeleteGroup, AddComputerEmailAlerts, RemoveComputerEmailAlerts, RenameComputerEmailAlerts, DisabledComputerEmailAlerts, MoveComputerEmailAlerts, UninstallComputerEmailAlerts, RestartComputerEmailAlerts, BackupPage,
        ValidateBackupCloudId, RenameBackupHost, ErrorReportStorageAuthtoken, ErrorReportPreSignedURL, ShareMyDesktopIDCreation, ShareMyDesktopIDDeletion, GetDeployementDetailsData
    }

    public enum ExeNameEnum { CodecEngine, CoreViewer, FileTransfer, CommandLine, DesktopShortcut, CodecChat, Printer, FullUI, ViewerUI, RegularHostUI, ViewerHostKeyPopup, WebLauncher, ViewerUIU, DND_Console }

    public enum IconNameEnum { Tray, TrayAbout }

    public enum HeaderNameEnum { Performance }

    public enum FolderFileNameEnum { PerformanceErrorReportZipFile, PrinterFolder, PerformanceFolder, PerformanceRpcAppFolder, PerformanceDisplayFolder, PerformanceDNDLogFolder, FullSuite, ViewerOnly, HostApplicationFoldername }

    public enum IniKeyEnum { VersionNumberBelowLogo }

    public enum ServiceNameEnum { RPC, Performance }

    public enum ErrorReportFiledsEnum { Header, ReleaseDate, PrinterVersion, ServiceStatus, SupportEmailID }

    /// <summary>
    /// The views that the main window loads into its content host.
    /// </summary>
    public enum UserControlTypes
    {
        /// <summary>
        /// NoUserControl is 0, so a view selection that was never set means no view is loaded.
        /// </summary>
        NoUserControl, ConfigureAlwaysON, UserLogin, ComputerLoading, NoInternetConnection, SingleSignON, Preference, ShowTreeView, SendErrorReport, EnableAndNotNow,
        ConnectAttendedUser, TwoStepVerificationViaGoogle, TwoStepVerification, NoSearchResults, NoComputersFilter, NoComputersAddedYetConfigure, NoComputersAddedYet, NoComputers, EchoNodeControl, Comments,
        AccountEmailVerification, WelcomeUserControl
    }

    /// <summary>
    /// NoBanner is 0, the value of a banner field that was never set.
    /// </summary>
    public enum BannerTypes { NoBanner, FreeTrial, ConfigureNow, UpGrade, ReActivate, Free, SignUpNow, NoInternet, TrustedBanner }

    /// <summary>
    /// Kinds of host list refresh queued to the counter queue.
    /// </summary>
    public enum CQType { FullRefreshForList, IncrementalRefreshForList, IncrementalSelfOnlineRefreshForList, IncrementalSelfOfflineRefreshForList, RemoveHostMachinesFromList, GroupOperationForList, SchedulerOperationForList }

    /// <summary>
    /// Default is 0 and comes before the three state filters, so a filter that was never set reads
    /// as Default rather than Online.
    /// </summary>
    public enum ComputerFilter { Default, Online, Offline, Insession }

    public enum OSFilter { Windows, macOS, Linux, Android }

    public enum DeviceFilter { Computer, Mobile }

    public enum RPCMessageBoxOperation
    {
        /// <summary>
        /// Default is 0, the value a message box operation holds when none was set.
        /// </summary>
        Default, LogOutInvalidToken, FileTransferError, DisableNow, WhiteboardError, PasswordChanged, ChatError, TrayExit, CannotConnectOldSchHost, WOLSelectMediator,
        Shortcut, SendToMsgBox, RemoveHostFailed, PolicyError, Filevault, FileTransferPolicyError, EndsessionConfirmationPopup, ClearCredentialsOfHost, ClearCredentialsOfAllHosts, CannotConnectNotAvailable,
        VirtualDisplay2Monitors, RemovePersonalKey, DesktopShortcutReplace, DeployementDetails, CannotConnectIdleTimeOut, CancelledAccount
    }

    public enum PreferenceUIOperation
    {
        UseHardwareAcceleration, SyncRemoteCursor, StartRPCWithWindows, ShowWhoIsAccessing, ShowDesktopNotification, SendKeyCombinations, RemoveWallPaper, MinimizedSystemTray, EnableUDP, EnableSystemTheme,
        EnableLAN, EnableH265, EnableClassicMenu, EnableAutoRecording, DisableFontSmothing, DisableAeroTheme, ConnectionRequestPermission, ConnectToRDP, CompactView, AllowWindowsLogin
    }

    public enum MoreOptions { ShareMyDesktop, Refresh, CreateGroup, Expand, Collapse }

    /// <summary>
    /// Separator1 matches GroupContextMenu.Separator1 by name.
    /// </summary>
    public enum ContextMenuGroupOperation { CreateGroup, RenameGroup, DeleteGroup, Separator1 }

    public enum ContextMenuMachineOperation
    {
        Default, SetPersonalKey, Remove, ShareComputer, RestartSafe, Restart, Rename, Move, ManageShare, EnableBackup,
        DisableNow, DesktopShortcut, DeleteRemoteAccessShortcut, DeleteFileTransferShortcut, CreateRemoteAccessShortcut, CreateFileTransferShortcut, Comments, CommandLineViewer, ClearCredentials, ClassicViewer,
        /// <summary>
        /// Separator1 to Separator6 and DesktopShortcutSubSeparator match, by name,
        /// HostContextMenu's Separator1 to Separator6 and ContextMenuRegion4Sub's
        /// Region4SubSeparator, where their visibility is computed.
        /// </summary>
        UserSetpersonalKey, EditUserPersonalKey, EditPersonalKey, DesktopShortcutSubSeparator, Separator1, Separator2, Separator3, Separator4, Separator5, Separator6
    }

    public enum PreConfiguration { None, HostKey, ConfirmHostKey, HostDescription }

    /// <summary>
    /// Remove is 0, so a field of this type that was never set reads as Remove.
    /// </summary>
    public enum DeactivateHostSystem { Remove, LogoutApplication, ExitFromTray, DisableNow }

    public enum UpdateHostScriptInfoError { None, HostDescriptionnotavailable, invalidtoken, NosuchActiveTokenFound, host_descriptioncanotbeblank }

    /// <summary>
    /// None is 0 here and in UpdateHostScriptInfoError, so a result that was never set reads as no
    /// error.
    /// </summary>
    public enum HostConfigureError { None, HostDescriptionExists, UnAuthorized, InvalidAppPassword, CanceledUser }

    public enum ConnectionType { RemoteConnection, FileTransfer }

    public enum HostInfo { Windows }

    /// <summary>
    /// Success is 0, so an availability that was never set reads as Success.
    /// </summary>
    public enum SchedulerHostAvailability { Success, Failed, Running }

    /// <summary>
    /// ToString gives each name exactly as spelled here, underscores included.
    /// </summary>
    public enum AnalitycsEventType { connect_after_retry, rename_computer, whiteboard_click, ui_refresh_click, connect_round_trip, bri_enable, bhs_enable, video_chat_click, usb_redirection_click, redirect_mic_click, remove_computer, reconnect_successful }

    public enum PolicyDeploymentMode { Disabled, Enabled }

    /// <summary>
    /// None is 0, the value before any popup result is set.
    /// </summary>
    public enum AuthenticationPopupStatus { None, LoadedSavedCred, Success, PopupClosed, Closed }

    /// <summary>
    /// Progress messages sent by the codec engine as "Name|value"; parsed by name.
    /// </summary>
    public enum CodeEngineConnectionProgressStatus
    {
        /// <summary>
        /// The codec engine's messages are matched by name, so renaming a member stops messages
        /// that use the old name from being recognised.
        /// </summary>
        CodecClosed, WaitingforthePermission, ShowSessionStartNotification, ShowSessionEndNotification, ShareMyScreen, SetStartTime, ReconnectionAttempt, RTT, ProxyIndex, PermissionDenied,
        LaunchClassicWhiteBoard, LaunchClassicFT, InvalidToken, HostUnlocked, FTUStarted, FTUClosed, ConnectionType, ConnectionSuccess, ConnectionFlowUpdate, ChatStarted,
        ChatClosed, BRI, BHS, AuthenticationSuccess, AuthenticationCancelled, Authenticating
    }
}
