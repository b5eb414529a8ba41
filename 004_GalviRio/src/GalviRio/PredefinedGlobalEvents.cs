/*
 * Supplies string names, mostly for named system events, as fields on one lazily created shared
 * instance. Most names are "Global\" plus PrefixForGlobalEvents plus a fixed suffix. They are
 * built by instance field initialisers when the singleton is first constructed, so they keep the
 * prefix and user name of that moment. The GET_ methods build per-machine names on every call and
 * read the prefix afresh. A few names hard-code "RPCSMD" or are verbatim literals and ignore the
 * prefix. The fields are public and writable, so a value assigned through the shared instance is
 * seen by every other user of it.
 */
using System;

namespace GalviRio
{
    /// <summary>
    /// Internal, so only code in this assembly can reach GetInstance.
    /// </summary>
    internal class PredefinedGlobalEvents
    {
        /// <summary>
        /// Guards only the first construction inside GetInstance; reading the fields afterwards
        /// takes no lock.
        /// </summary>
        private static object _lockPredefinedGlobalEventsObject = new object();
        /// <summary>
        /// Stays null until GetInstance is first read; after that every GetInstance caller gets
        /// this same object.
        /// </summary>
        private static PredefinedGlobalEvents instance = null;

        /// <summary>
        /// Public and not readonly. A value assigned before the first GetInstance changes every
        /// prefixed field name. A value assigned after it reaches only the GET_ methods, because
        /// the fields are already built. Example: set to "ABC" after creation,
        /// EVENT_FT_POLICY_CHANGE stays "Global\RPCFTPolicyChange" while
        /// GET_EVENT_CANCEL_TO_VIEWERHOSTKEYPOPUP("PC1") returns "Global\ABCPC1CancelEvent".
        /// </summary>
        public static string PrefixForGlobalEvents = "RPC";

        /// <summary>
        /// Double-checked lazy creation; every instance field is computed during this first
        /// construction.
        /// </summary>
        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                // This unlocked check lets later reads skip the lock once the instance exists.
                if (instance == null)
                {
                    // Makes sure only one thread at a time can reach the constructor.
                    lock (_lockPredefinedGlobalEventsObject)
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance between the first check and taking the lock; without this, two
                        // objects could be built and callers could hold different instances.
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
        /// Appends Environment.UserName as read at construction, so the name is per user and stays
        /// fixed for the life of the singleton. With the default prefix and user "user1", it is
        /// "Global\RPCOpenuser1".
        /// </summary>
        public string EVENT_OPEN_SUITE = "Global\\" + PrefixForGlobalEvents + "Open" + System.Environment.UserName;
        /// <summary>
        /// "Global\\" in a regular literal is one backslash, giving "Global\RPCLogoutforcertError".
        /// The Global namespace makes a kernel object name visible from every session, not only
        /// from the session that created it.
        /// </summary>
        public string EVENT_LOGOUT_FOR_CERT_ERROR = "Global\\" + PrefixForGlobalEvents + "LogoutforcertError";
        public string EVENT_LOGOUT_FOR_IP_BLOCKED = "Global\\" + PrefixForGlobalEvents + "Logoutforipblocked";
        public string EVENT_REFRESH_ACCESSED_HOST_UI = "Global\\" + PrefixForGlobalEvents + "AccessedHostUIEvent";
        public string EVENT_IP_WHITE_LIST = "Global\\" + PrefixForGlobalEvents + "IPWhiteListEvent";
        public string EVENT_FT_POLICY_CHANGE = "Global\\" + PrefixForGlobalEvents + "FTPolicyChange";
        public string EVENT_CHANGE_DRAK_LIGHT_THEME = "Global\\" + PrefixForGlobalEvents + "ChangeTheme";
        public string EVENT_RESTART_FULLSUITE_UI_TO_VIEWERSERVICE = "Global\\" + PrefixForGlobalEvents + "RestartUI";
        public string EVENT_RESTART_VIEWERONLY_UI_TO_VIEWERSERVICE = "Global\\" + PrefixForGlobalEvents + "RestartViewerUI";
        public string EVENT_RESTART_REGULARHOST_UI_TO_VIEWERSERVICE = "Global\\" + PrefixForGlobalEvents + "RestartRegularHostUI";
        public string EVENT_RESTART_ENTHOST_UI_TO_VIEWERSERVICE = "Global\\" + PrefixForGlobalEvents + "RestartEntHostUI";
        public string EVENT_VMD_MODIFIY_TO_VIEWERSERVICE = "Global\\" + PrefixForGlobalEvents + "VirtualMonitorDriverModifyEvent";
        public string EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE = "Global\\" + PrefixForGlobalEvents + "VirtualMonitorDriverModifiedEvent";
        public string EVENT_CONNECTING_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "Connecting";
        public string EVENT_AUTHENTICATING_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "Authenticating";
        public string EVENT_AUTHENTICATED_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "Authenticated";
        public string EVENT_WAITING_FOR_PERMISSION_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "WaitingforthePermission";
        public string EVENT_WAITING_FOR_DECLINE_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "WaitingfortheDecline";
        public string EVENT_AUTHENTICATION_CANCELLED_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "AuthenticationCancelled";
        public string EVENT_CLOSE_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "CloseShortut";
        public string EVENT_NO_HOST_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "NoHost";
        public string EVENT_CONNECTION_IN_PROGRESS_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "ConnectionInProgress";
        public string EVENT_FT_BLOCKED_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "FTBlocked";
        public string EVENT_CONNECTION_EXIST_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "Connectionexist";
        public string EVENT_CONCURRENT_DISABLE_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "ConcurrentDisable";
        public string EVENT_OFFLINE_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "OfflineShortcut";
        public string EVENT_POPUP_WINDOWS_HIDE_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "PopupWindowHide";
        public string EVENT_HOST_NOT_IN_LOGGED_IN_ACCOUNT_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "HostNotInLoggedInAccount";
        public string EVENT_START_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "StartShortcut";
        public string EVENT_CONNECTION_DENIED_TO_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "ConnectionDenied";
        public string EVENT_START_CONNECTING_FROM_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "StartConnecting";
        public string EVENT_CANCEL_CONNECTION_FROM_SHORTCUT = "Global\\" + PrefixForGlobalEvents + "CancelConnection";
        public string EVENT_BHS_DRIVER_OPERATION_DONE_FROM_VIEWERHOSTKEYPOPUP = "Global\\" + PrefixForGlobalEvents + "BlankHostDriverOperationDone";
        public string EVENT_EXIT_ABORT_TO_CODEC_ENGINE_VIEWER = "Global\\" + PrefixForGlobalEvents + "ExitCodecAbort_viewer_";
        public string EVENT_EXIT_ABNORMAL_TO_CODEC_ENGINE_VIEWER = "Global\\" + PrefixForGlobalEvents + "ExitCodecAbnormal_viewer_";
        /// <summary>
        /// Unlike its neighbours, this name has no "Global\" part. Used as a kernel object name,
        /// "RPC-Chat-Close-" therefore resolves in the caller's own session namespace.
        /// </summary>
        public string EVENT_CLOSE_TO_CODE_CHAT = PrefixForGlobalEvents + "-Chat-Close-";
        public string EVENT_BRING_TO_FRONT_CHAT = "Global\\" + PrefixForGlobalEvents + "-Chat-BringToFront-";
        public string EVENT_UPDATE_FLAG12_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "UpdateDeployPackageEvent";
        public string EVENT_RENAME_HOST_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "RenameHost";
        public string EVENT_REMOTE_REBOOT_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "RemoteRebootEvent";
        public string EVENT_REMOVE_HOST_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "RemoveHost";
        public string EVENT_MACHINE_REMOVED_FROM_VIEWER_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "MachineRemovedFromViewer";
        public string EVENT_CHANGE_SELF_PK_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "ChangeSelfPKey";
        public string EVENT_MESSAGETO_HOST_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "MessageToHost";
        public string EVENT_END_INSESSION_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "EndInSession";
        public string EVENT_START1_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "StartEvent1";
        public string EVENT_GROUP_INFO_UPDATE_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "GroupInfoUpdate";
        public string EVENT_CHAT_OPEN_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "ChatOpenFromHost";
        public string EVENT_CLOSE_CONNECTION_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "CloseConnection";
        public string EVENT_ALLOW_WIN_AUTH_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "AllowWindowAuthEventforService";
        public string EVENT_BHS_INSTALL_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "BlankHostScreenInstall";
        public string EVENT_BHS_UNINSTALL_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "BlankHostScreenUninstall";
        public string EVENT_PRINTER_INSTALL_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "PrinterInstall";
        public string EVENT_PRINTER_UNINSTALL_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "PrinterUnInstall";
        public string EVENT_WOL_UPDATE_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "WolUpdate";
        public string EVENT_WOL_VIA_SUITE_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "WOLviasuite";
        public string EVENT_PROXY_CHANGE_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "ProxyChangeMessageToHost";
        public string EVENT_FORCE_RESTART_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "ForceServiceRestart";
        public string EVENT_VIDEO_CHAT_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "VideoChatToHost";
        public string EVENT_INSTANT_END_INSESSION_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "InstantEndInSession";
        public string EVENT_IP_ADDRESS_REFRESH_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "IPAddressRefresh";
        public string EVENT_BRIVEDOR360_TO_SERVICE = "Global\\" + PrefixForGlobalEvents + "BriveDor360";
        public string EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "PolicySettingComputer";
        public string EVENT_POLICY_SETTING_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "PolicySetting";
        public string EVENT_DELTE_POLICY_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "DeletePolicy";
        /// <summary>
        /// Puts "WH_" before the prefix, giving "Global\WH_RPCWhiteboardToolEvent".
        /// </summary>
        public string EVENT_WHITEBOARD_FROM_SERVICE = "Global\\" + "WH_" + PrefixForGlobalEvents + "WhiteboardToolEvent";
        public string EVENT_REMOVE_HOST_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "RemoveMail";
        public string EVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "HostDashBoardRemoved";
        public string EVENT_CONNECTED_VIEWERS_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "MultipleConnSend";
        public string EVENT_WB_RECONNECTION_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "WBReconnection";
        public string EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "WBReconnectionSuccess";
        public string EVENT_WB_RECONNECTION_END_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "WBConnectionEnds";
        public string EVENT_ERROR_REPORT_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "ErrorReport";
        public string EVENT_CODEC_REFRESH_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "CodecRefreshFromService";
        public string EVENT_PROXY_LANTENCY_UPDATE_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "ProxyLatencyUpdate";
        public string EVENT_SHOW_CONFIGURE_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "ShowConfigureEvent";
        public string EVENT_STICKY_NOTE_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "LeaveNote";
        public string EVENT_FULL_REFRESH_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "Refresh";
        public string EVENT_INC_REFRESH_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "IncRefreshSuite";
        public string EVENT_MACHINE_REMOVED_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "MachineRemoved";
        public string EVENT_GROUP_UPDATE_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "GroupUpdateRefresh";
        public string EVENT_FILE_VAULT_ERROR_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "_fileVaultError";
        public string EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "AllowWindowsLogin";
        public string EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "BlockWindowsLogin";
        public string EVENT_WEB_COMPUTER_SETTINGS_CHANGED_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "WebComputerSettingsChanged";
        public string EVENT_ACCOUNT_UPGRADED_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "AccountUpgraded";
        public string EVENT_ACCOUNT_STATUS_CHANGE_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "AccountStatusChange";
        public string EVENT_LAUNCH_VIDEO_CHAT_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "VideoChatFromHost";
        public string EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "SaveWhiteboardImageMobile";
        public string EVENT_ACCOUNT_UPGRADE_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "AccountUpgrade";
        public string EVENT_AUDIO_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "AudioEvent";
        public string EVENT_CANCEL_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "Cancel";
        public string EVENT_CLOUD_BACKUP_DETAILS_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "_cloud_backup_details";
        public string EVENT_HOST_REMOVED_ANALYTICS_FROM_SERVICE = "Global\\" + PrefixForGlobalEvents + "HostRemovedAnalytics";
        public string EVENT_H265_FROM_COREVIEWER = "Global\\" + PrefixForGlobalEvents + "H265CheckCompleted";
        public string EVENT_OPERATION_DONE_FROM_PRINTER_DOWNLOADER = "Global\\" + PrefixForGlobalEvents + "PrinterDriverOperationDone";
        public string EVENT_BRIVEDOR360_TRAY_FROM_DOWNLOADER = "Global\\" + PrefixForGlobalEvents + "BriveDor360Tray";
        public string EVENT_HOST_AUTH_KILL = "Global\\" + PrefixForGlobalEvents + "HostAuthKill";
        public string EVENT_HOST_AUTH_START = "Global\\" + PrefixForGlobalEvents + "HostAuthStart";
        public string EVENT_CLASSIC_ZIP_DOWNLOAD_COMPLETED = "Global\\" + PrefixForGlobalEvents + "ClassicZipDownloadCompletedEvent";
        /// <summary>
        /// These four use the literal "RPCSMD" rather than PrefixForGlobalEvents, so they keep
        /// their names whatever the prefix is set to. For example, "Global\RPCSMDCloseConnection"
        /// here differs from EVENT_CLOSE_CONNECTION_TO_SERVICE, which is
        /// "Global\RPCCloseConnection".
        /// </summary>
        public string EVENT_CONNECTED_SMD_VIEWERS_FROM_SERVICE = "Global\\" + "RPCSMD" + "MultipleConnSend";
        public string EVENT_SMD_SWITCH_MONITOR_TO_SMSSERVICE = "Global\\" + "RPCSMD" + "SMSswitchmonitor";
        public string EVENT_SMD_CLOSE_ALL_CONNECTIONS = "Global\\" + "RPCSMD" + "CloseConnection";
        public string EVENT_SMD_PAUSE_RESUME = "Global\\" + "RPCSMD" + "SMSPauseResumeScreen";
        /// <summary>
        /// Built from the prefix plus "SMD...", so unlike the RPCSMD names above it follows a
        /// changed prefix.
        /// </summary>
        public string EVENT_DEACTIVATE_SHAREMYDESKTOP = "Global\\" + PrefixForGlobalEvents + "SMDDeactivateShareMyDesktop";
        public string EVENT_UPDATE_POLICYID = "Global\\" + PrefixForGlobalEvents + "UpdatePolicyid";
        /// <summary>
        /// Evaluates to "Global\RPCGroupInfoUpdate", the same string as
        /// EVENT_GROUP_INFO_UPDATE_TO_SERVICE. Both fields therefore name one object, and a signal
        /// through either reaches waiters on both.
        /// </summary>
        public string EVENT_GROUPINFO_UPDATE = "Global\\" + PrefixForGlobalEvents + "GroupInfoUpdate";
        public string EVENT_UPDATE_TRAY_FOR_PK = "Global\\" + PrefixForGlobalEvents + "UpdateTrayForPkey";
        /// <summary>
        /// Verbatim literals: @"Global\..." holds a single backslash, the same as "Global\\"
        /// elsewhere, and no prefix is applied to these two.
        /// </summary>
        public string EVENT_RPC_MIRROR_START = @"Global\mirror_rpc_start";
        public string EVENT_RPC_MIRROR_CONFIGURE = @"Global\mirror_rpc_configure";

        /// <summary>
        /// Builds the name on each call from the current prefix: machineID "42" gives
        /// "Global\RPC_42_BringLauncherFront". A null machineID concatenates as empty, giving
        /// "Global\RPC__BringLauncherFront".
        /// </summary>
        public string GET_EVENT_BRING_LAUNCHER_FRONT(string machineID)
        {
            return "Global\\" + PrefixForGlobalEvents + "_" + machineID + "_BringLauncherFront";
        }

        /// <summary>
        /// Puts no separator between prefix, name and suffix: "PC1" gives
        /// "Global\RPCPC1CancelEvent".
        /// </summary>
        public string GET_EVENT_CANCEL_TO_VIEWERHOSTKEYPOPUP(string machineName)
        {
            return "Global\\" + PrefixForGlobalEvents + machineName + "CancelEvent";
        }

        /// <summary>
        /// Puts the machine name first and the prefix after an underscore: "PC1" gives
        /// "Global\PC1_RPCDrawEvent". The next two methods use the same layout with their own
        /// suffixes.
        /// </summary>
        public string GET_EVENT_WHITEBOARD_DRAW_TO_COREVIEWER(string machineName)
        {
            return "Global\\" + machineName + "_" + PrefixForGlobalEvents + "DrawEvent";
        }

        /// <summary>
        /// "42" gives "Global\42_RPCPrintScreen".
        /// </summary>
        public string GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(string machineID)
        {
            return "Global\\" + machineID + "_" + PrefixForGlobalEvents + "PrintScreen";
        }

        /// <summary>
        /// "42" gives "Global\42_RPCInSessionRename".
        /// </summary>
        public string GET_EVENT_INSESSION_RENAME_TO_COREVIEWER(string machineID)
        {
            return "Global\\" + machineID + "_" + PrefixForGlobalEvents + "InSessionRename";
        }
    }
}
