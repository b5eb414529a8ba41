namespace RPCWebOpener
{
    /// <summary>
    /// Message types sent by the CoreViewer on its pipe; the names are the pipe text.
    /// </summary>
    public enum CoreViewerPipeMsg
    {
        LaunchClassicChat,
        ShowWhiteBoardPopup,
        ShowScreenShotNotification,
        CoreViewerClosed,
        ShowWhiteBoardErrorPopup,
        CloseWhiteBoardErrorPopup,
        CancellConnection,
        ConnectionFailureError,
        ShowSessionStartEndNotification,
        LinuxHeadLess,
        ShowPrintScreenPopup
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

    public enum PerformanceHostConnectionState
    {
        None,
        CodecEngineLaunched
    }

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
