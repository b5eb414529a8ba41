/*
 * Builds the names of the named events shared between this product's processes and keeps them on
 * one lazily created shared instance. Most names are "Global\" plus App.PrefixForGlobalEvents plus
 * a fixed suffix, so the same event gets a different name for each product prefix. By the Windows
 * naming rule for kernel objects, the "Global\" prefix puts a name in the namespace seen by all
 * sessions. A few names leave that prefix out or arrange their parts differently. Callers read the
 * names through GetInstance and never build them directly.
 */
namespace ObriTo
{
    /// <summary>
    /// Every name is an instance field set by a field initializer, so App.PrefixForGlobalEvents is
    /// read once, when GetInstance first creates the object; a prefix set after that point never
    /// reaches these strings.
    /// </summary>
    internal class PredefinedGlobalEvents
    {
        /// <summary>
        /// The C# literal "Global\\" holds a single backslash, so the text is Global\ followed
        /// directly by the product prefix.
        /// </summary>
        public const string GLOBAL_PREFIX = "Global\\";

       /// <summary>
       /// Lock object used only to guard the first creation of the shared instance.
       /// </summary>
       static object _lockPredefinedGlobalEventsObject = new object();
        /// <summary>
        /// Stays null until the first GetInstance read; after that it holds the single object every
        /// caller shares.
        /// </summary>
        static PredefinedGlobalEvents instance = null;
        /// <summary>
        /// A property rather than a method; each read after the first returns the same object, so
        /// the names it exposes are the same for all threads.
        /// </summary>
        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                // Fast path: once the instance exists, reads return it without taking the lock.
                if (instance == null)
                {
                    lock (_lockPredefinedGlobalEventsObject)
                    {
                        // Second check inside the lock: two threads that both saw null above reach
                        // this point one after the other, and only the first creates the object.
                        if (instance == null)
                        {
                            instance = new PredefinedGlobalEvents();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// With a product prefix of ABC, this field holds the text Global\ABCSessionStart; the
        /// other fields in this form differ only in the suffix.
        /// </summary>
        public string EVENT_SESSION_START = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "SessionStart";
        public string EVENT_SESSION_END = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "SessionEnd";
        public string EVENT_MULTIPLE_CONN_SEND = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "MultipleConnSend";
        public string EVENT_CHAT_OPEN_FROM_HOST = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ChatOpenFromHost";
        public string EVENT_BLANK_HOST_SCREEN_INSTALL = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "BlankHostScreenInstall";
        public string EVENT_UPDATE_DEPLOY_PACKAGE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "UpdateDeployPackageEvent";
        public string EVENT_POLICY_SETTING_COMPUTER = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "PolicySettingComputer";
        public string EVENT_POLICY_SETTING = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "PolicySetting";
        public string EVENT_DELETE_POLICY = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "DeletePolicy";
        public string EVENT_LOGOUT_FOR_CERT_ERROR = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "LogoutforcertError";
        public string EVENT_CLOSE_CONNECTION = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "CloseConnection";
        public string EVENT_ACCESSED_HOST_UI = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "AccessedHostUIEvent";
        public string EVENT_RESTART_WEBSCOKET = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RestartWebsocket";
        public string EVENT_PRINTER_DRIVER_OPERATION_DONE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "PrinterDriverOperationDone";
        /// <summary>
        /// EVENT_BLANK_HOST_DRIVER_OPERATION further down has the same suffix, so both fields hold
        /// the same name and refer to the same named object.
        /// </summary>
        public string EVENT_BLANK_HOST_DRIVER_OPERATION_DONE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "BlankHostDriverOperationDone";
        public string EVENT_ALLOW_WINDOW_AUTH_EVENT_FOR_SERVICE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "AllowWindowAuthEventforService";
        public string EVENT_BLANK_HOST_SCREEN_UNISTALL = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "BlankHostScreenUninstall";
        public string EVENT_PRINTER_INSTALL = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "PrinterInstall";
        public string EVENT_PRINTER_UNISTALL = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "PrinterUnInstall";
        public string EVENT_RENAME_HOST = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RenameHost";
        public string EVENT_UPDATE_STATUS_HD = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "UpdateStatusHD";
        /// <summary>
        /// The suffix here is "RenameCompleted", not text built from the field name, so search by
        /// the string value when matching this event with code in another process.
        /// </summary>
        public string EVENT_UPDATE_RENAMED_HD = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RenameCompleted";
        public string EVENT_MULTIPLE_MONITOR_CLOSE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "HOSTDESC";
        public string EVENT_OPEN_WHITEBOARD = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "OpenWhiteBoardEvent";
        public string EVENT_END_SESSION = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "EndSessionEvent";
        /// <summary>
        /// The suffix starts with an underscore, so the product prefix and "_PROXYWINDOW_EVENT" are
        /// joined by that underscore.
        /// </summary>
        public string EVENT_PROXY_WINDOW = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "_PROXYWINDOW_EVENT";
        public string EVENT_PROXY_CHANGE_MESSAGE_TO_HOST = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ProxyChangeMessageToHost";
        public string EVENT_SHOW_CONFIGURE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ShowConfigureEvent";
        public string EVENT_ERROR_REPORT = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ErrorReport";
        public string EVENT_LAUNCH_REMOTEPC_BHS = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "LaunchRemotepcBHS";
        public string EVENT_VIDEO_CHAT_FROM_HOST = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "VideoChatFromHost";
        public string EVENT_FORCE_SERVICE_RESTART = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ForceServiceRestart";
        public string EVENT_IP_ADDRESS_REFRESH = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "IPAddressRefresh";
        public string EVENT_ACCOUNT_STATUS_CHANGE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "AccountStatusChange";
        public string EVENT_SSO_CHANGE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "SSochange";
        public string EVENT_PASSWORD_CHANGE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "Passwordchange";
        public string EVENT_GROUP_UPDATE_REFRESH = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "GroupUpdateRefresh";
        public string EVENT_BRIVEDOR_360_TRAY = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "BriveDor360Tray";
        public string EVENT_AUDIO = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "AudioEvent";
        public string EVENT_REMOVE_MAIL = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RemoveMail";
        public string EVENT_RENAME_MAIL = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RenameMail";
        /// <summary>
        /// Same name as EVENT_BRIVEDOR360_TO_SERVICE, so setting either field's event signals both.
        /// </summary>
        public string EVENT_BRIVEDOR_360 = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "BriveDor360";
        public string EVENT_END_IN_SESSION = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "EndInSession";
        public string EVENT_REMOTE_REBOOT = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RemoteRebootEvent";
        public string EVENT_ALLOW_WINDOWS_LOGIN = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "AllowWindowsLogin";
        public string EVENT_BLOCK_WINDOWS_LOGIN = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "BlockWindowsLogin";
        public string EVENT_PROXY_LATENCY_UPDATE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ProxyLatencyUpdate";
        /// <summary>
        /// This name differs from EVENT_RESTART_WEBSCOKET in both letter case and the "Event"
        /// ending, so the two fields are separate events.
        /// </summary>
        public string EVENT_RESTART_WEBSCOKET_EVENT = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RestartWebSocketEvent";
        public string EVENT_ACCOUNT_UPGRADE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "AccountUpgrade";
        public string EVENT_REFRESH = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "Refresh";
        public string EVENT_DELETE_GROUP_SUITE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "DeleteGroupSuite";
        public string EVENT_RENAME_GROUP_SUITE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RenameGroupSuite";
        public string EVENT_ADD_GROUP_SUITE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "AddGroupSuite";
        public string EVENT_MESSAGE_TO_HOST = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "MessageToHost";
        public string EVENT_REMOVE_HOST = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RemoveHost";
        /// <summary>
        /// EVENT_CHANGE_PK holds the same "ChangePKey" name, so signalling one of the two fields
        /// signals the other.
        /// </summary>
        public string EVENT_CHANGE_PK_KEY = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ChangePKey";
        public string EVENT_LOGOUT_FOR_IP_BLOCKED = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "Logoutforipblocked";
        public string EVENT_HIDE_TRAY = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "HideTray";
        public string EVENT_SHOW_TRAY = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ShowTray";
        public string EVENT_IP_WHITE_LIST = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "IPWhiteListEvent";
        public string EVENT_REFRESH_SUITE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RefreshSuite";
        public string EVENT_CODEC_REFRESH_FROM_SERVICE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "CodecRefreshFromService";
        /// <summary>
        /// This name has neither the "Global\" prefix nor the product prefix, so it is the same
        /// text for every product.
        /// </summary>
        public string EVENT_CANCEL = "CancelEvent";
        public string EVENT_START_ANIMATION = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "StartAnimation";
        public string EVENT_CHANGE_SELF_PK_KEY = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ChangeSelfPKey";
        public string EVENT_ACC_MONITOR = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "accmonitor";
        public string EVENT_WIN_AUTO_LOGIN_EVENT = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "WinAutoLoginEvent";
        public string EVENT_WOL_UPDATE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "WolUpdate";
        public string EVENT_CHECK_ACCOUNT_VALIDATION = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "CheckAccountValidation";
        public string EVENT_INC_REFRESH_SUITE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "IncRefreshSuite";
        public string EVENT_LEAVE_NOTE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "LeaveNote";
        public string EVENT_UPDATE_TRAY_FOR_PK_KEY = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "UpdateTrayForPkey";
        public string EVENT_HOST_AUTH_KILL = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "HostAuthKill";
        public string EVENT_HOST_AUTH_START = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "HostAuthStart";
        public string EVENT_GROUP_INFO_UPDATE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "GroupInfoUpdate";
        public string EVENT_CHANGE_PK = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "ChangePKey";
        public string EVENT_BLANK_HOST_DRIVER_OPERATION = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "BlankHostDriverOperationDone";
        public string EVENT_RESTORE_WALLPAPER = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "RestoreWallpaper";
        public string EVENT_INSTANT_END_SESSION = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "InstantEndInSession";
        public string EVENT_StartEvent1 = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "StartEvent1";
        public string EVENT_StopCurrentSession = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "StopCurrentSession";
        /// <summary>
        /// Here the product prefix comes first, followed by "_PrintScreen", and there is no
        /// "Global\" part, so by the Windows rule the name is local to the session that creates it.
        /// </summary>
        public string EVENT_PRINT_SCREEN = App.PrefixForGlobalEvents + "_PrintScreen";
        public string EVENT_SAVE_WHITEBOARD_IMAGE_MOBILE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "SaveWhiteboardImageMobile";
        /// <summary>
        /// "WH_" sits between "Global\" and the product prefix; with a prefix of ABC this gives
        /// Global\WH_ABCWhiteboardToolEvent.
        /// </summary>
        public string EVENT_WHITEBOARD_TOOL = GLOBAL_PREFIX + "WH_" + App.PrefixForGlobalEvents + "WhiteboardToolEvent";
        /// <summary>
        /// This field and the three TB fields below start with an underscore in place of "Global\",
        /// so each creating session gets its own event under these names.
        /// </summary>
        public string EVENT_DRAW = "_" + App.PrefixForGlobalEvents + "DrawEvent";
        public string EVENT_TB_WINDOW_SIZE_CHANGE = "_" + App.PrefixForGlobalEvents + "TBWindowSizeChangeEvent";
        public string EVENT_TB_DE_ACTIVATE = "_" + App.PrefixForGlobalEvents + "TBDeActiveEvent";
        public string EVENT_TB_ACTIVE = "_" + App.PrefixForGlobalEvents + "TBActiveEvent";
        /// <summary>
        /// Its suffix is "WinAutoLogin", not the "WinAutoLoginEvent" used by
        /// EVENT_WIN_AUTO_LOGIN_EVENT, so the two fields name different events.
        /// </summary>
        public string EVENT_WIN_AUTO_LOGIN = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "WinAutoLogin";
        public string EVENT_UpdateEvent = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "UpdateEvent";
        public string EVENT_WB_RECONNECTION_FROM_SERVICE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "WBReconnection";
        public string EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "WBReconnectionSuccess";
        public string EVENT_WB_RECONNECTION_END_FROM_SERVICE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "WBConnectionEnds";
        public string EVENT_BRIVEDOR360_TO_SERVICE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "BriveDor360";
        /// <summary>
        /// The "to viewer service" and "from viewer service" names differ only in "Modify" and
        /// "Modified", which gives one event for each direction.
        /// </summary>
        public string EVENT_VMD_MODIFIY_TO_VIEWERSERVICE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "VirtualMonitorDriverModifyEvent";
        public string EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE = GLOBAL_PREFIX + App.PrefixForGlobalEvents + "VirtualMonitorDriverModifiedEvent";
    }
}
