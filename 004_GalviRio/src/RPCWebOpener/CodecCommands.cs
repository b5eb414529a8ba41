using System.Linq;

namespace RPCWebOpener
{
    /// <summary>
    /// Represents websocket events to be sent to browsers
    /// </summary>
    public class CodecCommands
    {
        /// <summary>
        /// Start host command. Launcher will launch Host Application(s) 
        /// </summary>
        public const string START_HOST = "startHost";
        /// <summary>
        /// Start Viewer command. Launcher will launch Viewer.
        /// </summary>
        public const string START_VIEWER = "startViewer";
        /// <summary>
        /// Error: Host Not Ready. Redirect page to Error.htm
        /// </summary>
        public const string HOST_NOT_READY = "hostNotReady";
        /// <summary>
        /// Browser start Launcher Chat Server
        /// </summary>
        public const string START_CHAT_SERVER = "startChatServer";
        /// <summary>
        /// Browser start Launcher Chat Client
        /// </summary>
        public const string START_CHAT_CLIENT = "startChatClient";
        /// <summary>
        /// Browser start Launcher File Transfer Server (not supported)
        /// </summary>
        public const string START_FTU_SERVER = "startFTUServer";
        /// <summary>
        /// Browser start Launcher File Transfer Client
        /// </summary>
        public const string START_FTU_CLIENT = "startFTUClient";
        /// <summary>
        /// Restart Host command. Launcher will restart Host Application(s)
        /// </summary>
        public const string RESTART_HOST = "restartHost";
        /// <summary>
        /// Launcher to send host configuration info to HTML connect page.
        /// </summary>
        public const string GET_HOST_FEATURES = "getHostFeatures";
        /// <summary>
        /// Browser send host configurations, including host PC hostname, preferences, and features. For connection page.
        /// </summary>
        public const string HOST_FEATURES = "hostFeatures";
        /// <summary>
        /// Web portal based password authentication no longer happening in launcher. Keep this command to prevent from exception
        /// </summary>
        public const string AUTHENTICATE_HOST_RESPONSE = "authenticateHostResponse";
        /// <summary>
        /// Browser tells launcher that HTML showing duplicate session notification (FTU)
        /// </summary>
        public const string HOST_DETAIL_UPDATE = "hostDetailUpdate";
        /// <summary>
        /// Host clicked logoff button on webportal. Launcher will shutdown FTU IOService and send response to JS to set logoff popupview
        /// </summary>
        public const string CLOSE_FTU_SERVER = "closeFTUServer";
        /// <summary>
        /// Error: Brokers not ready. Redirect page to Error.htm
        /// </summary>
        public const string BROKER_NOT_READY = "brokerNotReady";
        /// <summary>
        /// Browser tells launcher that viewer codec is exiting.
        /// </summary>
        public const string CODEC_VIEWER_EXIT = "codecViewerExit";
        /// <summary>
        /// Browser passes session Log SID.
        /// </summary>
        public const string PASS_LOG_SESSION_ID = "passSessionId";
        /// <summary>
        /// Browser pass request permission result 
        /// </summary>
        public const string REQUEST_PERMISSION_NEEDED = "requestPermissionNeeded";
        /// <summary>
        /// Host clicked Logoff button. Launcher send response to let page browser 
        /// refresh the page and exit FTU IOService.
        /// </summary>
        public const string FTU_LOGOFF_RESPONSE = "ftuLogOffResponse";
        /// <summary>
        /// Host request to upload host log. Launcher send response to HTML.
        /// </summary>
        public const string UPLOAD_HOST_LOG = "uploadHostLog";
        /// <summary>
        /// Error: Invalid browser connection token. Redirect page to Error.htm
        /// </summary>
        public const string INVALID_TOKEN = "invalidToken";
        /// <summary>
        /// Browers tells launcher that host codec is ready to exit.
        /// </summary>
        public const string CODEC_HOST_EXIT = "codecHostExit";
        /// <summary>
        /// Used for launcher to show host not ready message, if launcher does not respond to 
        /// client requests.
        /// </summary>
        public const string HOST_NOT_READY_FTU = "hostNotReadyFileTransfer";
        /// <summary>
        /// Used for launcher to show host not ready message, if launcher does not respond to 
        /// client requests.
        /// </summary>
        public const string HOST_NOT_READY_CHAT = "hostNotReadyChat";
        /// <summary>
        /// Browser tells launcher web user setting changed
        /// </summary>
        public const string USER_WEB_SETTING_CHANGE = "userWebSettingChange";
        /// <summary>
        /// Browser pass policy status.
        /// </summary>
        public const string FTU_POLICY_RESPONSE = "ftuPolicyResponse";
        /// <summary>
        /// Browser send whiteboard start/stop
        /// </summary>
        public const string WHITEBOARD_START_STOP = "whiteBoardStartStop";
        /// <summary>
        /// Browser send ping result to Launcher
        /// </summary>
        public const string VIEWER_PING_RESULT = "viewerPingResult";
    }
}
