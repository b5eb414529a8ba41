// the pipe command numbers of the launcher's enums (ZaldaRio.csproj)
global using RemotePCPerformanceCommand = RPCWebOpener.RemotePCPerformanceCommand;
global using RemotePCPerformanceGeneralCommands = RPCWebOpener.RemotePCPerformanceGeneralCommands;
namespace GalviRio
{
    // Host OS numbers of the host list (host_os): 1 Windows, 2 Mac, 4 iOS, 5 Linux, 6 Chrome, 7 Android.
    // The files name them under several enums; all carry these values.
    public enum HostMachineType { Windows = 1, Mac = 2, Linux = 5, Chrome = 6 }
    public enum HostOSType { Windows = 1, Mac = 2, Linux = 5 }
    public enum ActualHostOS { Windows = 1, Mac = 2, iPhone = 4, Android = 7 }
    public enum HOST_OS { WINDOWS = 1 }
    public enum MachineOS { WINDOWS = 1 }
    public enum ConnectHostOS { Windows = 1 }
    public static class ClientOsType { public const int Windows = 1; }

    // Host states of the host list (host_status): 0 offline, 1 online, 2 in a session.
    public enum HostStatusType { Offline = 0, Online = 1, Busy = 2 }
    public enum RemoteHostStatus { Offline = 0, Online = 1, RemoteSessionRunning = 2 }
    public enum Status { Offline = 0, Online = 1 }

    public static class RemotePCConstants
    {
        /// <summary>Host states carried by the many-to-one (M2O) commands.</summary>
        public enum M2OCommandType { RM_HostStatus_offline = 0, RM_HostStatus_Online = 1, RM_HostStatus_InAcess = 2 }
    }

    /// <summary>OS codes that the codec engine takes on its command line.</summary>
    public enum CodecConstants { OSUNSUPPORTED = 0, OSWIN = 1, OSMAC = 2, OSLINUX = 3, OSIOS = 4, OSANDROID = 5, OSCHROMEBOOK = 6 }

    /// <summary>Connect progress steps broadcast to the viewer ("step|machine id").</summary>
    public enum ProgressStatus { AuthenticationStepCompleted = 1, LoadAuthendicationStepCompleted = 2 }

    public enum PerformanceErrorCodes { WRONGPERSONALKEYANDCONNECTED = 101, ALLOWDENYENABLEDANDCONNECTED = 102 }

    /// <summary>SetErrorMode flags.</summary>
    [System.Flags]
    public enum ErrorModes : uint { SYSTEM_DEFAULT = 0x0, SEM_FAILCRITICALERRORS = 0x0001, SEM_NOGPFAULTERRORBOX = 0x0002, SEM_NOOPENFILEERRORBOX = 0x8000 }

    /// <summary>How a host asks the viewer to authenticate.</summary>
    public enum ConnectionAuthentication { None, PersonalKey, WindowsLogin, PersonalKeyAndWindowsLogin, HostLogOff }

    /// <summary>Connect steps and failures of a performance or file-transfer connection.</summary>
    public enum ConnectionProgressStatus
    {
        Connecting, Authenticating, AuthenticationCancelled, ConnectionSuccess, InvalidToken, WaitingforthePermission, PermissionDenied, HostNotReady, BrokerNotReady, ProxyIndex,
        CodecInvalidTokenErrorSwitchToRegular, CodecWebsocketNotReadySwitchToRegular, Codec30TimeOutSwitchToRegular, CodecClosed, Codecuploadpath, SwitchToRegularAsNoSuchHost, HostInConnectionStateAsHostOffine,
        FTUStarted, FTUClosed, FTHostWebsocketconnectionNotReady, FTHostTokenInvalid, FTHostOffline, FTHostNotReady, FTHostDetailsNotAvailable, FTHostBrokerNotReady, FTHost30secRequestTimeout, FTAuthCancelled
    }
}

namespace GalviRio
{
    /// <summary>What a performance session falls back to in the classic viewer.</summary>
    public enum RemotePCPerfSwitchCmd { LaunchClassicCoreViewer, LaunchClassicFT }

    public class PredefinedGlobalConstants
    {
        static readonly PredefinedGlobalConstants instance = new PredefinedGlobalConstants();
        public static PredefinedGlobalConstants GetInstance => instance;

        /// <summary>GroupInfo of the recently accessed group; the list code also writes it as the literal "-2".</summary>
        public readonly string RECENTLY_ACCESSED_LIST_KEY = "-2";

        /// <summary>A host's block time when no block is in force.</summary>
        public readonly int BLOCK_TIME_DEFAULT_VALUE = 0;
    }
}
