/*
 * Builds the names of Windows named kernel objects that separate processes open to signal each
 * other, and hands them out through one lazily created shared instance. Nearly every name is
 * "Global\" followed by App.PrefixForGlobalEvents and a fixed suffix; the "Global\" prefix places
 * the object in the namespace shared by all sessions. Per-machine names come from methods, and
 * fixed names from instance fields. The fields read App.PrefixForGlobalEvents once, when an
 * instance is constructed, so the prefix must be set before GetInstance is first called.
 */
#region Usings

using System;

#endregion //Usings


namespace ObriTo
{
    /// <summary>
    /// Two processes only reach the same event when both build the exact same string, so changing a
    /// suffix or the order of its parts breaks the link with any process built from the old string.
    /// </summary>
    class PredefinedGlobalEvents
    {
        /// <summary>
        /// Serves only as the monitor for creating the instance; the class holds no other shared
        /// state to guard.
        /// </summary>
        private static object _lockPredefinedGlobalEventsObject = new object();
        /// <summary>
        /// Stays null until the first GetInstance read, so the field initializers and their prefix
        /// read run at that moment.
        /// </summary>
        private static PredefinedGlobalEvents instance = null;

        /// <summary>
        /// The constructor is public, so `new` gives a separate object whose fields hold the prefix
        /// as it is at that call, not the one the shared instance saw.
        /// </summary>
        public PredefinedGlobalEvents()
        {
        }

        #region Global Events (Shared between global process)



        /// <summary>
        /// Double-checked creation: once the instance exists, reads skip the lock.
        /// </summary>
        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                // The unlocked check avoids taking the lock on every access after the first.
                if (instance == null)
                {
                    lock (_lockPredefinedGlobalEventsObject)
                    {
                        // Re-checked inside the lock because two threads can both pass the outer
                        // check; without it the second would replace the instance the first
                        // already returned.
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
        /// The prefix comes before the machine name here, so with prefix "P" and machine "M1" this
        /// gives "Global\PM1CancelEvent".
        /// </summary>
        public String GET_EVENT_CANCEL_TO_VIEWERHOSTKEYPOPUP(String machineName)
        {
            return @"Global\" + App.PrefixForGlobalEvents + machineName + "CancelEvent";
        }

        /// <summary>
        /// Unlike the cancel name, the machine name comes first, followed by an underscore: prefix
        /// "P" and machine "M1" give "Global\M1_PDrawEvent".
        /// </summary>
        public String GET_EVENT_WHITEBOARD_DRAW_TO_COREVIEWER(String machineName)
        {
            return @"Global\" + machineName + "_" + App.PrefixForGlobalEvents + "DrawEvent";
        }

        /// <summary>
        /// Same machine-first layout as the draw event, so prefix "P" and machine "M1" give
        /// "Global\M1_PPrintScreen"; the caller's machine id must match the one the listening
        /// process used.
        /// </summary>
        public string GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(string machineID)
        {
            return @"Global\" + machineID + "_" + App.PrefixForGlobalEvents + "PrintScreen";
        }

        /// <summary>
        /// Every field from here is an instance field, evaluated once at construction, so a later
        /// change to App.PrefixForGlobalEvents does not reach the shared instance's strings.
        /// </summary>
        public String EVENT_CHANGE_DRAK_LIGHT_THEME = @"Global\" + App.PrefixForGlobalEvents + "ChangeTheme";

        public String EVENT_RESTART_FULLSUITE_UI_TO_VIEWERSERVICE = @"Global\" + App.PrefixForGlobalEvents + "RestartUI";
        public String EVENT_RESTART_VIEWERONLY_UI_TO_VIEWERSERVICE = @"Global\" + App.PrefixForGlobalEvents + "RestartViewerUI";

        public String EVENT_VMD_MODIFIY_TO_VIEWERSERVICE = @"Global\" + App.PrefixForGlobalEvents + "VirtualMonitorDriverModifyEvent";
        public String EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE = @"Global\" + App.PrefixForGlobalEvents + "VirtualMonitorDriverModifiedEvent";

        public String EVENT_CLOSE_TO_CODE_CHAT = @"Global\" + App.PrefixForGlobalEvents + "-Chat-Close-";

        public String EVENT_CHANGE_SELF_PERSONAL_KEY = @"Global\" + App.PrefixForGlobalEvents + "ChangeSelfPKey";

        public String EVENT_UPDATE_TRAY_FOR_PK = @"Global\" + App.PrefixForGlobalEvents + "UpdateTrayForPkey";

        public String EVENT_CONNECTED_VIEWERS_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "MultipleConnSend";

        public String EVENT_SESSION_START = @"Global\" + App.PrefixForGlobalEvents + "SessionStart";

        public String EVENT_SESSION_END = @"Global\" + App.PrefixForGlobalEvents + "SessionEnd";

        public String EVENT_UPDATE_FLAG12_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "UpdateDeployPackageEvent";

        public String EVENT_BHS_INSTALL_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "BlankHostScreenInstall";

        public String EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "PolicySettingComputer";

        public String EVENT_POLICY_SETTING = @"Global\" + App.PrefixForGlobalEvents + "PolicySetting";
        public String EVENT_DELETE_POLICY = @"Global\" + App.PrefixForGlobalEvents + "DeletePolicy";

        public String EVENT_CLOSE_CONNECTION = @"Global\" + App.PrefixForGlobalEvents + "CloseConnection";

        public String EVENT_REFRESH_ACCESSED_HOST_UI = @"Global\" + App.PrefixForGlobalEvents + "AccessedHostUIEvent";
        public String EVENT_RENAME_HOST = @"Global\" + App.PrefixForGlobalEvents + "RenameHost";

        public string EVENT_PROXYWINDOW_EVENT = @"Global\" + App.PrefixForGlobalEvents + "_PROXYWINDOW_EVENT";
        public string EVENT_CHAT_OPEN_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "ChatOpenFromHost";
        public string EVENT_OPEN_WHITE_BOARD_EVENT = @"Global\" + App.PrefixForGlobalEvents + "OpenWhiteBoardEvent";
        public string EVENT_END_SESSION_EVENT = @"Global\" + App.PrefixForGlobalEvents + "EndSessionEvent";
        public string EVENT_RESTART_WEBSOCKET = @"Global\" + App.PrefixForGlobalEvents + "RestartWebsocket";
        public string EVENT_FORCE_SERVICE_RESTART = @"Global\" + App.PrefixForGlobalEvents + "ForceServiceRestart";
        public String EVENT_PROXY_LANTENCY_UPDATE_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "ProxyLatencyUpdate";

        public String EVENT_CODEC_REFRESH_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "CodecRefreshFromService";
        public String EVENT_BRIVEDOR_360_TRAY = @"Global\" + App.PrefixForGlobalEvents + "BriveDor360Tray";
        public String EVENT_IPADDRESS_REFRESH = @"Global\" + App.PrefixForGlobalEvents + "IPAddressRefresh";

        /// <summary>
        /// Builds the same "RemoveMail" string as EVENT_REMOVE_MAIL, so a signal on either field's
        /// name is seen by waiters on the other.
        /// </summary>
        public String EVENT_REMOVE_HOST_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "RemoveMail";
        /// <summary>
        /// Same string as EVENT_BRIVEDOR360_TO_SERVICE, so the two fields refer to one signal.
        /// </summary>
        public String EVENTS_BRIVEDOR_360 = @"Global\" + App.PrefixForGlobalEvents + "BriveDor360";

        public String EVENT_RENAME_MAIL = @"Global\" + App.PrefixForGlobalEvents + "RenameMail";
        public String EVENT_AUDIO_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "AudioEvent";
        public String EVENT_WOL_UPDATE_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "WolUpdate";
        public String EVENT_ACC_MONITOR = @"Global\" + App.PrefixForGlobalEvents + "accmonitor";
        public String EVENT_GROUP_UPDATE_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "GroupUpdateRefresh";
        public String EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "AllowWindowsLogin";
        public String EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "BlockWindowsLogin";

        public String EVENT_LAUNCH_CALVABEXHOST = @"Global\" + App.PrefixForGlobalEvents + "LaunchCalvaBexHost";
        public String EVENT_CHECK_ACCOUNT_VALIDATION = @"Global\" + App.PrefixForGlobalEvents + "CheckAccountValidation";
        /// <summary>
        /// Identical to EVENT_SERVICE_START_EVENT ("StartEvent1"), so both fields name one kernel
        /// object.
        /// </summary>
        public String EVENT_START_EVENT = @"Global\" + App.PrefixForGlobalEvents + "StartEvent1";
        public String EVENT_UINST_EVENT = @"Global\" + App.PrefixForGlobalEvents + "Uinst";
        public String EVENT_OTA_DISABLE = @"Global\" + App.PrefixForGlobalEvents + "OTADisable";
        public String EVENT_STOP_CURRENT_SESSION = @"Global\" + App.PrefixForGlobalEvents + "StopCurrentSession";
        public String EVENT_HOST_AUTH_START = @"Global\" + App.PrefixForGlobalEvents + "HostAuthStart";
        public String EVENT_HOST_AUTH_KILL = @"Global\" + App.PrefixForGlobalEvents + "HostAuthKill";
        public String EVENT_REFRESH = @"Global\" + App.PrefixForGlobalEvents + "Refresh";
        public String EVENT_HIDE_TRAY = @"Global\" + App.PrefixForGlobalEvents + "HideTray";
        public String EVENT_SHOW_TRAY = @"Global\" + App.PrefixForGlobalEvents + "ShowTray";
        public String EVENT_LEAVE_NOTE = @"Global\" + App.PrefixForGlobalEvents + "LeaveNote";
        public String EVENT_UPDATE_POLICYID = @"Global\" + App.PrefixForGlobalEvents + "UpdatePolicyid";
        public String EVENT_GROUPINFO_UPDATE = @"Global\" + App.PrefixForGlobalEvents + "GroupInfoUpdate";
        public string EVENT_REMOTE_REBOOT_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "RemoteRebootEvent";
        public string EVENT_ERROR_REPORT_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "ErrorReport";
        public string EVENT_BHS_DRIVER_OPERATION_DONE_FROM_VIEWERHOSTKEYPOPUP = @"Global\" + App.PrefixForGlobalEvents + "BlankHostDriverOperationDone";
        public string EVENT_BHS_UNINSTALL_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "BlankHostScreenUninstall";

        public string EVENT_OPERATION_DONE_FROM_PRINTER_DOWNLOADER = @"Global\" + App.PrefixForGlobalEvents + "PrinterDriverOperationDone";
        public string EVENT_PRINTER_INSTALL_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "PrinterInstall";
        public string EVENT_PRINTER_UNINSTALL_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "PrinterUnInstall";
        public String EVENT_ALLOW_WIN_AUTH_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "AllowWindowAuthEventforService";

        public string EVENT_LAUNCH_VIDEO_CHAT_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "VideoChatFromHost";
        /// <summary>
        /// Breaks the usual layout by putting "WH_" before the prefix, so prefix "P" gives
        /// "Global\WH_PWhiteboardToolEvent".
        /// </summary>
        public string EVENT_WHITEBOARD_FROM_SERVICE = @"Global\WH_" + App.PrefixForGlobalEvents + "WhiteboardToolEvent";

        public String EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "SaveWhiteboardImageMobile";

        /// <summary>
        /// Named kernel objects of all kinds share one namespace, so this name must not match any
        /// event name built here, or opening it as a mutex fails.
        /// </summary>
        public string EVENT_APPLICATION_MUTEX = @"Global\" + App.PrefixForGlobalEvents + "Mutex1947";


        #endregion

        public string EVENT_REMOVE_MAIL = @"Global\" + App.PrefixForGlobalEvents + "RemoveMail";
        public string EVENT_SERVICE_START_EVENT = @"Global\" + App.PrefixForGlobalEvents + "StartEvent1";
        /// <summary>
        /// The prefix sits between "Launch" and "BHS", so prefix "P" gives "Global\LaunchPBHS".
        /// </summary>
        public string EVENT_LANCH_BHS_EVENT = @"Global\Launch" + App.PrefixForGlobalEvents + "BHS";
        public String EVENT_WB_RECONNECTION_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "WBReconnection";
        public String EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "WBReconnectionSuccess";
        public String EVENT_WB_RECONNECTION_END_FROM_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "WBConnectionEnds";
        public String EVENT_BRIVEDOR360_TO_SERVICE = @"Global\" + App.PrefixForGlobalEvents + "BriveDor360";


        #region MIRROR DRIVER RELATED EVENTS
        /// <summary>
        /// These two names leave out App.PrefixForGlobalEvents, so they stay the same whatever the
        /// prefix is set to.
        /// </summary>
        public String EVENT_RPC_MIRROR_START = @"Global\mirror_rpc_start";
        public String EVENT_RPC_MIRROR_CONFIGURE = @"Global\mirror_rpc_configure";
        #endregion

        /// <summary>
        /// Uses the usual layout of "Global\" followed by the prefix and a fixed suffix, so prefix
        /// "P" gives "Global\PUninstallEntHost".
        /// </summary>
        public string EVENT_FROM_SUITE_TO_UNINSTALL_ENTHOST = @"Global\" + App.PrefixForGlobalEvents + "UninstallEntHost";
    }
}
