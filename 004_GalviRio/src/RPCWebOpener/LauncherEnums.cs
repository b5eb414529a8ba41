namespace RPCWebOpener
{
    /// <summary>
    /// Message types sent by the CoreViewer on its pipe; the names are the pipe text (the viewer also sends the numbers).
    /// </summary>
    public enum CoreViewerPipeMsg
    {
        DefaultValue, WaitingForRemoteUser, RefusedConnection, Connecting, Authenticated, CoreViewerClosed, ConnectionFailureError, CancellConnection, Authenticating, UnableToConnectTryAgainError,
        UnableToConnectError, TokenValidationFailedLogout, RetryConnection, EnterValidKeyError, CoreViewerExited, TooManyFailedAttemptsError, ShowWhiteBoardPopup, ShowWhiteBoardErrorPopup, ShowSessionStartEndNotification, ShowScreenShotNotification,
        ShowPrintScreenPopup, ShareMyScreen, Rtt, RedirectUSB, RedirectMic, Reconnection, ReConnectAsAdmin, MultiMonitor, LinuxHeadLess, LaunchClassicChat,
        IPBlockError, FileTransferBroadCastMsg, CloseWhiteBoardErrorPopup, BroadCastMsg, BlockTimeError, BRI, BHS, AttendedBroadCastMsg, DefaultAuthCompletedMessage, DefaultASyncReceivedMessage,
        AbortConnection
    }

    /// <summary>
    /// Status names sent by the CodecEngine on its pipe ("status|pipeName|text").
    /// </summary>
    public enum CodeEngineConnectionProgressStatus
    {
        Authenticating,
        AuthenticationCancelled,
        AuthenticationSuccess,
        ChatClosed,
        ChatStarted,
        CodecClosed,
        ConnectionFlowUpdate,
        ConnectionSuccess,
        ConnectionType,
        FTUClosed,
        FTUStarted,
        HostUnlocked,
        InvalidToken,
        LaunchClassicFT,
        LaunchClassicWhiteBoard,
        PermissionDenied,
        PermissionGranted,
        ProxyIndex,
        ReconnectionAttempt,
        SetStartTime,
        ShowSessionEndNotification,
        ShowSessionStartNotification,
        WaitingforthePermission
    }

    /// <summary>
    /// Connection states reported by the broker and the host. The CodecEngine's statuses reach
    /// OnPipeMessageReceivedFromCodecEngine as numbers, so a name in both enums has the same value
    /// and the others here start at 100.
    /// </summary>
    public enum ConnectionProgressStatus
    {
        InvalidToken = CodeEngineConnectionProgressStatus.InvalidToken,
        PermissionDenied = CodeEngineConnectionProgressStatus.PermissionDenied,
        WaitingforthePermission = CodeEngineConnectionProgressStatus.WaitingforthePermission,
        BrokerNotReady = 100,
        Codec30TimeOutSwitchToRegular,
        CodecWebsocketNotReadySwitchToRegular,
        FTHost30secRequestTimeout,
        FTHostBrokerNotReady,
        FTHostDetailsNotAvailable,
        FTHostNotReady,
        FTHostOffline,
        FTHostWebsocketconnectionNotReady,
        HostInConnectionStateAsHostOffine,
        HostNotReady,
        SwitchToRegularAsNoSuchHost
    }

    public enum PerformanceHostConnectionState { Default, Connecting, CodecEngineLaunched, Authenticating, AuthenticationSuccess, AuthenticationCancelled }

    public enum MessageBoxOperationType
    {
        None
    }

    /// <summary>
    /// Host OS ids as the web sends them (see PredefinedElements).
    /// </summary>
    public enum HostOSList
    {
        OSIDWindows = PredefinedElements.Windows,
        OSIDApple = PredefinedElements.Mac,
        OSIDLinux = PredefinedElements.Linux
    }
}
