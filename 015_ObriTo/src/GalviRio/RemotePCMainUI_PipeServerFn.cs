/*
 * Turns status messages from the core viewer into UI updates on host rows, broadcast sends,
 * analytics records and follow-up handlers. Each message is a type code plus a list of strings;
 * index 1 holds the machine id, and indexes 2 and 3 carry case-specific values.
 * ProcessStatusMessageFromCoreViewer switches on the type, and most connection-state cases pass
 * UpdateClassicHostsUI a per-row lambda, which resolves the matching rows, runs the lambda on each
 * and signals a shortcut event. Broadcasts and share-my-screen run on new threads because they
 * sleep and retry. The display-message helpers write status text through the WPF dispatcher and
 * can start a worker that keeps the text on the row while the host has an entry in a shared
 * display-message dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using RemotePCUI.CommonClasses;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// This file contains most of the functions relatd to pipe Server functionality
    /// This is a part of RemotePCMainUI partial class and code is splitted into to multiple smaller partial files
    /// </summary>
    public partial class RemotePCMainUI
    {
        #region Process

        /// <summary>
        /// Processes received Status message from coreviwer and update UI accordingly
        /// </summary>
        /// <param name="statusType">statusType of message received</param>
        private void ProcessStatusMessageFromCoreViewer(CoreViewerPipeMsg statusType, List<string> receivedCoreViewerMessageList)
        {
            // Any exception thrown by a case is logged and swallowed here, so the web launcher
            // step and the final "executed" log line are skipped for that message.
            try
            {
                // Cases read receivedCoreViewerMessageList at their own indexes. The cases that
                // return early (CoreViewerExited for an inactive host, and
                // TokenValidationFailedLogout in web launcher mode) also bypass
                // HandleWebLauncherSpecifics and the final log.
                switch (statusType)
                {
                    case CoreViewerPipeMsg.BroadCastMsg:
                        // The broadcast runs on its own thread because ProcessBroadCastMessage can
                        // retry for about 10.5 seconds in total, which would otherwise hold up the
                        // handling of this message.
                        Thread threadBC = new Thread(new ThreadStart(() => ProcessBroadCastMessage(receivedCoreViewerMessageList)));
                        // The apartment state has to be set before Start, because
                        // SetApartmentState throws once the thread is running.
                        threadBC.SetApartmentState(ApartmentState.STA);
                        threadBC.Start();
                        break;

                    case CoreViewerPipeMsg.AttendedBroadCastMsg:
                        // This case ignores the message list and always sends the fixed connect
                        // string as an attended broadcast.
                        Thread threadAB = new Thread(new ThreadStart(() => SendAttendedBroadCastMessage(Properties.strings.String_Connect)));
                        threadAB.SetApartmentState(ApartmentState.STA);
                        threadAB.Start();
                        break;

                    case CoreViewerPipeMsg.FileTransferBroadCastMsg:
                        // Unlike the plain broadcast case, the file-transfer broadcast runs on the
                        // calling thread and makes a single send attempt.
                        ProcessBroadCastMessageForFT(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.Connecting:
                        // For a row with nickname "Lab" the text becomes the connecting string + "
                        // Lab ...", shown with animation and the cancel button kept. Without a
                        // nickname it becomes the connecting string + " ...".
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            string msg = Resources.String_Connecting;
                            if (!string.IsNullOrEmpty(hostItem.NickName))
                            {
                                msg += " " + hostItem.NickName;
                            }
                            msg += " ...";
                            PopulateDisplayMsgForHost(hostItem, msg, true, false, false, false);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CONNECTING_TO_SHORTCUT);
                        break;

                    // Authenticated first removes the row's current message, then either finishes
                    // a reconnect or prepares a timed connecting message.
                    case CoreViewerPipeMsg.Authenticated:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            bool showDisplayMsg = false;
                            bool clearMsgAfterTimeOut = true;
                            string msg = Resources.String_Connecting;
                            RemoveDisplayMsgForHost(hostItem);

                            // The reconnect branch runs only when the reconnect is flagged
                            // successful and has a group id. A null ReconnectHostDetails makes the
                            // ?. comparison false, so it takes the else branch.
                            if (hostItem.ReconnectHostDetails?.IsReconnectSuccess == true && !string.IsNullOrEmpty(hostItem.ReconnectHostDetails.GroupId))
                            {
                                RemoteHostModel hostItemToCollapse = hostItem;
                                RemoteHostModel hostItemToShowMsg = hostItem;
                                // The reconnect group list is searched first. When the host is not
                                // there, the recently-connected group list is tried if a group id
                                // for it exists.
                                RemoteHostModel hostItemInReconnectList = GetHostItemFromReconnectGroupList(hostItem.ReconnectHostDetails.GroupId, hostItem.ReconnectHostDetails.MachineId);

                                if (hostItemInReconnectList == null)
                                {
                                    if (!string.IsNullOrEmpty(hostItem.ReconnectHostDetails.RecentlyConGroupId))
                                    {
                                        hostItemInReconnectList = GetHostItemFromRecentlyAccessGroupList(hostItem.ReconnectHostDetails.RecentlyConGroupId, hostItem.ReconnectHostDetails.MachineId);
                                    }
                                    if (hostItemInReconnectList != null)
                                    {
                                        // The recently-accessed row becomes both the row to
                                        // collapse and hostItemInReconnectList, so the MachineID
                                        // comparison further down finds them equal on this path.
                                        hostItemToCollapse = hostItemInReconnectList;
                                    }
                                    else
                                    {
                                        // Returning here only leaves the lambda for this row. This
                                        // row gets no message and keeps its ReconnectHostDetails,
                                        // while other matching rows are still processed.
                                        Log.WriteLogFile("Coreviewer : auth pipe msg - reconnect from list but host not found in list [" + hostItem.MachineID + "]");
                                        return;
                                    }
                                }
                                else
                                {
                                    // The inactive reconnected-host record is added only when the
                                    // row was found in the reconnect group list, not in the
                                    // recently-accessed one.
                                    AddHostIdToInactiveReconnectedHost(hostItem);
                                }

                                // From here on, scheduling, refresh, the reconnection message and
                                // the dictionary update all act on the list row, not on the
                                // incoming hostItem. Only the analytics call uses hostItem.
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.reconnect_successful, hostItem);
                                ScheduleReconnectionAction(hostItemInReconnectList);
                                RefreshHostListForAction(hostItemInReconnectList, false, false);
                                ShowDisplayMsgDuringReconnection(hostItemInReconnectList, true);
                                AddDictionaryDataForUpdatingReconnection(hostItemInReconnectList, source: "AUTHENTICATED");

                                // This can be true only on the reconnect-group path, when the
                                // found row's MachineID differs from the incoming row's. That row
                                // is then refreshed again with the extra true argument.
                                if (hostItemToCollapse.MachineID != hostItemInReconnectList.MachineID)
                                {
                                    RefreshHostListForAction(hostItemToCollapse, false, false, true);
                                }
                            }
                            else
                            {
                                // Without a successful reconnect, a non-empty stored password adds
                                // the nickname to the text (with no trailing dots) and turns on
                                // the animation.
                                if (hostItem.Password != null && hostItem.Password.Length > 0)
                                {
                                    showDisplayMsg = true;
                                    msg += " " + hostItem.NickName;
                                }
                            }

                            // showDisplayMsg is passed as isShowAnimation, so the text is written
                            // in every case that reaches here. clearMsgAfterTimeOut is always
                            // true, so the timed worker thread starts.
                            PopulateDisplayMsgForHost(hostItem, msg, showDisplayMsg, clearMsgAfterTimeOut);
                            // ReconnectHostDetails is cleared after each handled row, so later
                            // cancel or error messages see null reconnect details for this host.
                            hostItem.ReconnectHostDetails = null;
                        }, PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATED_TO_SHORTCUT);

                        // This runs once per message, after all matching rows have been updated,
                        // and is not part of the per-row lambda.
                        UpdateSchedulerPreviousConnectionPoolForClassic(receivedCoreViewerMessageList);

                        string connectionName1 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        // The row is looked up by the resolved description. "1" with "Successfully
                        // Connected" marks success, while the failure cases below pass "0" with
                        // their own reason text.
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(connectionName1), "0", "1", "Successfully Connected");
                        break;

                    // Authenticating always shows the animated "... " text and starts no timer, so
                    // the text stays until a later message replaces it.
                    case CoreViewerPipeMsg.Authenticating:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            bool showDisplayMsg = true;
                            string msg = Resources.String_Connecting;
                            if (!string.IsNullOrEmpty(hostItem.NickName))
                            {
                                msg += " " + hostItem.NickName;
                            }
                            msg += " ...";
                            PopulateDisplayMsgForHost(hostItem, msg, showDisplayMsg, false);

                            // The inactive reconnected-host record is added only when a reconnect
                            // was flagged successful and the row still holds a non-empty password.
                            if (hostItem.ReconnectHostDetails?.IsReconnectSuccess == true && hostItem.Password != null && hostItem.Password.Length > 0)
                            {
                                AddHostIdToInactiveReconnectedHost(hostItem);
                            }
                        }, PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATING_TO_SHORTCUT);
                        break;

                    // RetryConnection shows the redirecting text with animation and starts the
                    // timed worker (fourth argument true), which keeps the text on the row for
                    // about five seconds.
                    case CoreViewerPipeMsg.RetryConnection:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            bool showDisplayMsg = true;
                            string msg = Resources.String_Redirecting;
                            if (!string.IsNullOrEmpty(hostItem.NickName))
                            {
                                msg += " " + hostItem.NickName;
                            }
                            msg += " ...";
                            PopulateDisplayMsgForHost(hostItem, msg, showDisplayMsg, true);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CONNECTING_TO_SHORTCUT);
                        break;

                    // The cancel path turns off both reconnect flags when the row is reconnecting
                    // or has HostStatus 1, but only if reconnect details exist.
                    case CoreViewerPipeMsg.CancellConnection:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            if ((hostItem.IsReconnecting || hostItem.HostStatus == 1) && hostItem.ReconnectHostDetails != null)
                            {
                                hostItem.ReconnectHostDetails.IsReconnectSuccess = false;
                                hostItem.ReconnectHostDetails.IsReconnectMonitoring = false;
                            }

                            // An existing Error1 is kept. Only an empty one is filled from the
                            // error saved when reconnecting started, and that also stamps the time
                            // the host stopped being accessible.
                            if (string.IsNullOrEmpty(hostItem.Error1))
                            {
                                if ((hostItem.ReconnectHostDetails != null) && (!string.IsNullOrEmpty(hostItem.ReconnectHostDetails.ReconnectingAtError)))
                                {
                                    hostItem.Error1 = hostItem.ReconnectHostDetails.ReconnectingAtError;
                                    hostItem.ShowError1 = Visibility.Visible;
                                    UpdateTimeWhenNoLongerAccessible(hostItem);
                                }
                            }

                            RefreshResetConnectionButtonIf2045StateForClassicHost(hostItem);
                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_CONNECTION_FROM_SHORTCUT);

                        // The connection-closed handling runs once per message, after every
                        // matching row has been updated.
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.WaitingForRemoteUser:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            // Arguments map to: animation on, no timer, isRecentlyAccessedGroup
                            // true. With no timer, that last flag has no effect, because only
                            // ShowDisplayMsgForHost uses it.
                            PopulateDisplayMsgForHost(hostItem, Properties.strings.String_WaitRemoteUser, true, false, true);

                            ClearErrorForHost(hostItem);
                            // This must come after PopulateDisplayMsgForHost, which sets the
                            // cancel button visible again on the UI thread before it returns.
                            hostItem.ShowCancelButton = Visibility.Collapsed;
                        }, PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_PERMISSION_TO_SHORTCUT);
                        break;

                    case CoreViewerPipeMsg.RefusedConnection:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            // The refusal text is shown without animation or a timer. The error
                            // set below is added next to it.
                            PopulateDisplayMsgForHost(hostItem, Properties.strings.String_RemoteUserRefusedConn1, false, false, true);

                            string strError = Properties.strings.String_TTRefusedConn;
                            // A positive ban time adds a second line. For example, 15 minutes
                            // gives the refused text + "\n" + the consecutive-refusal format with
                            // "15" in place of {0}. A value of zero or less adds nothing.
                            int banMinutes = WalletSyncAccountAllowDeny.GetInstance.GetMachineBanTime(hostItem.MachineID);
                            if (banMinutes > 0)
                            {
                                string strTemp = string.Format(Properties.strings.String_AccessDeniedConsecutiveRefused, banMinutes.ToString());
                                strError += "\n" + strTemp;
                            }
                            AddError1ForHostWithoutPing(hostItem, strError);
                            RefreshResetConnectionButtonIf2045StateForClassicHost(hostItem);
                            hostItem.ShowCancelButton = Visibility.Collapsed;
                        }, PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_DECLINE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.UnableToConnectError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            // Earlier errors are cleared first, so only "unable to connect" is
                            // shown. The no-longer-accessible time is stamped only for rows whose
                            // reconnect was flagged successful.
                            ClearErrorForHost(hostItem);
                            hostItem.Error1 = Properties.strings.String_UnableToConnect;
                            hostItem.ShowError1 = Visibility.Visible;

                            if (hostItem.ReconnectHostDetails?.IsReconnectSuccess == true)
                            {
                                UpdateTimeWhenNoLongerAccessible(hostItem);
                            }

                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);

                        string connectionName2 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(connectionName2), "0", "0", "Unable To Connect");
                        break;

                    // Clearing Password means a later Authenticated on this row skips the password
                    // branch, and a later Authenticating does not record an inactive reconnected
                    // host.
                    case CoreViewerPipeMsg.EnterValidKeyError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            ClearErrorForHost(hostItem);
                            hostItem.Error1 = Properties.strings.String_EnterValidKey;
                            hostItem.ShowError1 = Visibility.Visible;
                            hostItem.Password = null;
                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;

                    // This case uses the same clear-error, set-error, remove-message pattern as
                    // the other failures, followed by connection-closed handling and a failure
                    // analytics record with its own reason text.
                    case CoreViewerPipeMsg.UnableToConnectTryAgainError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            ClearErrorForHost(hostItem);
                            hostItem.Error1 = Properties.strings.String_UnableToConnectTry;
                            hostItem.ShowError1 = Visibility.Visible;
                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        string connectionName3 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(connectionName3), "0", "0", "Unable to connect try again");
                        break;

                    case CoreViewerPipeMsg.ConnectionFailureError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            ClearErrorForHost(hostItem);
                            hostItem.Error1 = Properties.strings.String_ConnectionFailure;
                            hostItem.ShowError1 = Visibility.Visible;
                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        string connectionName4 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(connectionName4), "0", "0", "connection failure");
                        break;

                    case CoreViewerPipeMsg.TooManyFailedAttemptsError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            ClearErrorForHost(hostItem);
                            hostItem.Error1 = Properties.strings.String_TooManyInvalidAttempts;
                            hostItem.ShowError1 = Visibility.Visible;
                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        string connectionName5 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(connectionName5), "0", "0", "Too many failed attempts");
                        break;

                    case CoreViewerPipeMsg.BlockTimeError:
                        // The block minutes are read from index 2 only when the list has more than
                        // two entries. Otherwise an empty string goes to GetBlockTimeErrorForHost,
                        // which returns the text and sets the minute value through ref.
                        string blockMinutes = string.Empty;
                        if (receivedCoreViewerMessageList?.Count > 2)
                        {
                            blockMinutes = receivedCoreViewerMessageList[2];
                        }

                        int blockTimeValue = 0;
                        string blockTimeErrorMsg = GetBlockTimeErrorForHost(blockMinutes, ref blockTimeValue);
                        // The error text is built once, before the row loop, so every matching row
                        // gets the same message. The log line uses this copied minute count.
                        int iBlockTime = blockTimeValue;
                        blockTimeValue = 0;

                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            ClearErrorForHost(hostItem);
                            hostItem.Error1 = blockTimeErrorMsg;
                            hostItem.ShowError1 = Visibility.Visible;
                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        Log.WriteLogFile("Host blocked [" + iBlockTime.ToString() + "] mins, closing shortcut");
                        break;

                    // The IP-block case shows the access-denied text and then runs the same
                    // closing sequence as the other failures.
                    case CoreViewerPipeMsg.IPBlockError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            ClearErrorForHost(hostItem);
                            hostItem.Error1 = Properties.strings.String_AccessDenied;
                            hostItem.ShowError1 = Visibility.Visible;
                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        Log.WriteLogFile("IP blocked, closing shortcut");

                        break;

                    // CoreViewerClosed only removes the rows' messages before the shared closing
                    // handling; it leaves error fields alone.
                    case CoreViewerPipeMsg.CoreViewerClosed:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.CoreViewerExited:
                        // The description is resolved before the check. A host missing from the
                        // active connection list ends processing here, skipping the web launcher
                        // step and the final log.
                        string hostRecentDescription = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        if (!GetIfHostIsInActiveConnectionList(hostRecentDescription))
                        {
                            return;
                        }

                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            RemoveDisplayMsgForHost(hostItem);
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        // Unlike the other closing cases, this one passes the resolved description
                        // instead of the raw message list.
                        ProcessCoreViewerConnectionClosed(hostRecentDescription);
                        break;

                    case CoreViewerPipeMsg.MultiMonitor:
                        // This case and the popup, screenshot, print-screen, chat,
                        // session-notification and admin-reconnect cases hand the whole list to
                        // their handlers unchanged.
                        ProcessMultiMonitorMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.ShowWhiteBoardPopup:
                        ProcessWhiteBoardPopupMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.ShowScreenShotNotification:
                        ProcessScreenShotNotification(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.TokenValidationFailedLogout:
                        Log.WriteLogFile("Received 2004 from coreviewer");
                        // In web launcher mode, only a message box is shown. Returning skips
                        // ProcessTokenValidationFailedMessage and HandleWebLauncherSpecifics.
                        if (ProductInfo.IsWebLauncher)
                        {
                            WebLauncher.GetInstance.ShowMessageBox(Properties.strings.String_UnableToConnectTry, "");
                            return;
                        }

                        ProcessTokenValidationFailedMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.ShowPrintScreenPopup:
                        ProcessPrintScreenPopupMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.ShowWhiteBoardErrorPopup:
                        ProcessWhiteBoardErrorPopupMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.CloseWhiteBoardErrorPopup:
                        // After the error popup is closed, reconnection success is reported for
                        // the same host, identified by the resolved description.
                        ProcessCloseWhiteBoardErrorPopupMessage(receivedCoreViewerMessageList);

                        string strHostDescription = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        WBPopUpReconnectionSuccess(strHostDescription);
                        break;

                    case CoreViewerPipeMsg.LaunchClassicChat:
                        ProcessClassicChat(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.ShowSessionStartEndNotification:
                        Log.WriteLogFile("Received 2029 to show session time left notification");
                        ProcessClassicSessionStartEndNotification(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.ReConnectAsAdmin:
                        ProcessReConnectAsAdminMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.Reconnection:
                        string reconnectionWarningConnectionName = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        // The description resolved from the message chooses which connection's
                        // popups are closed.
                        CloseAllCoreViewerPipeMsgPopups(reconnectionWarningConnectionName, true);
                        break;

                    case CoreViewerPipeMsg.BHS:
                        string connectionBHSName = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        // BHS, BRI, microphone and USB messages only record a success analytics
                        // event for the resolved host; the UI is not changed.
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bhs_enable, GetHosItemWithMachineName(connectionBHSName), "0", "1", "bhs enabled successfully");
                        break;

                    case CoreViewerPipeMsg.BRI:
                        string connectionBRIName = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bri_enable, GetHosItemWithMachineName(connectionBRIName), "0", "1", "bri enabled successfully");
                        break;

                    case CoreViewerPipeMsg.RedirectMic:
                        string connectionRediName = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.redirect_mic_click, GetHosItemWithMachineName(connectionRediName), "0", "1", "redirect mic enabled successfully");
                        break;

                    case CoreViewerPipeMsg.RedirectUSB:
                        string connectionUSBName = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.usb_redirection_click, GetHosItemWithMachineName(connectionUSBName), "0", "1", "usb redirection enabled successfully");
                        break;

                    case CoreViewerPipeMsg.Rtt:
                        string connectionRttName = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        // The round-trip value at index 2 is passed as the last analytics
                        // argument. Nothing is recorded when the list is null or has two or fewer
                        // entries. The description call above catches its own exceptions and
                        // returns empty.
                        if (receivedCoreViewerMessageList != null && receivedCoreViewerMessageList.Count > 2)
                        {
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_round_trip, GetHosItemWithMachineName(connectionRttName), "0", "1", "", "", receivedCoreViewerMessageList[2]);
                        }
                        break;

                    case CoreViewerPipeMsg.LinuxHeadLess:
                        Log.WriteLogFile("Recieved Linux headLess message from coreviewer");
                        // Unlike the other error cases, the headless error is set without clearing
                        // earlier errors or removing the display message.
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                        {
                            string msg = Resources.String_HeadlessError;
                            hostItem.Error1 = msg;
                            hostItem.ShowError1 = Visibility.Visible;
                        }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);

                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;

                    case CoreViewerPipeMsg.ShareMyScreen:
                        // Handled on a new thread because ParseShareMyScreenDetails can sleep up
                        // to three times for two seconds each while waiting for the host row.
                        Thread thread = new Thread(new ThreadStart(() => ParseShareMyScreenDetails(receivedCoreViewerMessageList)));
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                        break;

                    default:
                        // Unknown types are only logged, and processing still continues to the web
                        // launcher step.
                        Log.WriteLogFile("Unknown message [" + statusType.ToString() + "]");
                        break;
                }

                //hanlde web launcher specific pipe messages
                if (ProductInfo.IsWebLauncher)
                {
                    // This runs after the switch for every type that did not return early.
                    // HandleWebLauncherSpecifics ignores types it has no case for.
                    HandleWebLauncherSpecifics(statusType);
                }

                Log.WriteLogFile("CoreViewer Pipe Message : " + statusType.ToString() + " executed");
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessStatusMessageFromCoreViewer : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Extracts Sharemydesktop details from coreviewer and map it to respective hosts
        /// </summary>
        private void ParseShareMyScreenDetails(List<string> receivedCoreViewerMessageList)
        {
            // Runs on the STA thread started by the ShareMyScreen case, so the sleeps below block
            // only that thread.
            try
            {
                Log.WriteLogFile("Recieved ShareMyScreen message from coreviewer");

                bool isAttended = false;
                // The description is resolved before the count check and is used for logging and
                // for attended lookups.
                string MachineDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);

                // With two or fewer entries nothing happens. Index 2 is the machine id, and index
                // 3, when present and exactly "ATTENDED" (case-sensitive), marks an attended
                // session.
                if (receivedCoreViewerMessageList.Count > 2)
                {
                    string id = receivedCoreViewerMessageList[2];
                    Log.WriteLogFile("Recieved ShareMyScreen message from coreviewer for host [" + MachineDesc + "] with machineID [" + id + "]");

                    if (receivedCoreViewerMessageList.Count > 3 && receivedCoreViewerMessageList[3] == "ATTENDED")
                    {
                        isAttended = true;
                    }

                    // The retry loop makes up to four lookups with three 2-second sleeps between
                    // them. For example, if the row never appears, retryCount goes 1, 2, 3 and the
                    // fourth miss logs and stops after about 6 seconds.
                    int retryCount = 0;
                    while (true)
                    {
                        RemoteHostModel hostItem = null;
                        // Attended hosts are found by the session description, classic hosts by
                        // the machine id taken from index 2.
                        if (isAttended)
                        {
                            hostItem = GetRemoteHostModelOfAttendedHostItem(MachineDesc, false);
                        }
                        else
                        {
                            hostItem = GetHosItemWithMachineID(id);
                        }

                        if (hostItem != null)
                        {
                            // ProcessShareMyScreen is called on this worker thread and marshals
                            // its own window work to the dispatcher.
                            ProcessShareMyScreen(hostItem, isAttended);
                            break;
                        }
                        else if (retryCount < 3)
                        {
                            retryCount++;
                            Log.WriteLogFile("hostItem null for  [" + MachineDesc + "], retrying [" + retryCount.ToString() + "]");
                            Thread.Sleep(2000);
                        }
                        else
                        {
                            Log.WriteLogFile("hostItem null for  [" + MachineDesc + "]");
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ ShareMyScreen pipe message [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Gets host description(nick-name or machine-name) from coreviwer pipe message based on available information
        /// </summary>
        /// <param name="receivedCoreViewerMessageList">message list received from coreviewer</param>
        /// <returns>host description</returns>
        private string GetHostDescriptionFromPipeMessage(List<string> receivedCoreViewerMessageList)
        {
            // The empty string is returned when there is no match or when an exception is caught.
            string hostDescription = string.Empty;
            try
            {
                if (CheckForAttendedSessionStatus(receivedCoreViewerMessageList))
                {
                    // For attended sessions, index 1 is compared case-insensitively with each
                    // session's Macid. If several match, the first wins, and the result is its
                    // SessionID, not a nickname.
                    string macID = receivedCoreViewerMessageList.Count >= 2 ? receivedCoreViewerMessageList[1] : string.Empty;
                    if (!string.IsNullOrEmpty(macID))
                    {
                        AttendedSessionInfo matchingSession = AttendedSessionIDList.FirstOrDefault(
                        t => string.Equals(t.Macid, macID, StringComparison.OrdinalIgnoreCase));

                        if (matchingSession != null)
                        {
                            hostDescription = matchingSession.SessionID;
                        }
                    }
                }
                else
                {
                    // For classic hosts, the machine id is mapped to a description. If the id is
                    // missing or maps to nothing, the machine name carried in the message is used
                    // instead.
                    string macId = GetHostMachineIDFromCoreViewerMessage(receivedCoreViewerMessageList);
                    if (!string.IsNullOrEmpty(macId))
                    {
                        hostDescription = GetHostDescriptionFromMachineID(macId);
                    }

                    if (string.IsNullOrEmpty(hostDescription))
                    {
                        hostDescription = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetHostDescriptionFromPipeMessage [" + ex.ToString() + "]");
            }
            return hostDescription;
        }

        /// <summary>
        /// Handles share my desktop functionality when server click on "share my desktop" from popup
        //Provides visual feedback of ongoing process
        /// </summary>
        private void ProcessShareMyScreen(RemoteHostModel hostItem, bool isAttended)
        {
            // Runs on the ShareMyScreen worker thread, after a host row has been found.
            try
            {
                // Invoke blocks until the UI thread has run the window logic. When
                // Application.Current is null this step is skipped, but the broadcast thread below
                // still starts.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // With no window, one is opened. With a window whose stop-sharing border
                        // is collapsed, sharing is started. When that border is already visible,
                        // nothing is done.
                        if (shareMyDesktopWindow == null)
                        {
                            OpenShareMyDesktopWindow(true);
                        }
                        else if (shareMyDesktopWindow.GetStopSharingBorderVisibility() == Visibility.Collapsed)
                        {
                            InitiateStartSharing();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessShareMyScreen (dispatcher) : " + ex.ToString());
                    }
                });

                // The broadcast gets its own thread because it waits at least 1 second and up to
                // 16 seconds (1 + 5 × 3) for the share link.
                Thread th = new Thread(new ThreadStart(() => SendShareMyScreenBroadcastToHost(hostItem, isAttended)));
                th.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessShareMyScreen : " + ex.ToString());
            }
        }

        /// <summary>
        /// Handles web launcher related pipe messages
        /// </summary>
        /// <param name="statusType">status message type</param>
        private void HandleWebLauncherSpecifics(CoreViewerPipeMsg statusType)
        {
            try
            {
                // Called after the main switch. It only drives the web launcher's animation window
                // and message boxes.
                WebLauncher webLauncher = WebLauncher.GetInstance;
                switch (statusType)
                {
                    // Connecting and Authenticating are listed but do nothing, just like any type
                    // without a case.
                    case CoreViewerPipeMsg.Connecting:
                        break;

                    case CoreViewerPipeMsg.Authenticating:
                        break;

                    case CoreViewerPipeMsg.Authenticated:
                        webLauncher.HideAnimationWindow();
                        break;

                    case CoreViewerPipeMsg.WaitingForRemoteUser:
                        webLauncher.UpdateAnimationWindowMessage(Properties.strings.String_WaitRemoteUser);
                        break;

                    case CoreViewerPipeMsg.RefusedConnection:
                        webLauncher.ShowMessageBox(Properties.strings.String_RemoteUserRefusedConn1, "");
                        break;

                    case CoreViewerPipeMsg.CancellConnection:
                        webLauncher.AuthenticationCancelled();
                        break;

                    // Both error types fall through to the same ConnectionClosed call.
                    case CoreViewerPipeMsg.UnableToConnectTryAgainError:
                    case CoreViewerPipeMsg.ConnectionFailureError:
                        webLauncher.ConnectionClosed();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ HandleWebLauncherSpecifics : " + ex.ToString());
            }
        }

        /// <summary>
        /// Matches host description present in coreviwerpipe msg with host list and invokes the processing action
        /// </summary>
        /// <param name="receivedCoreViewerMessageList">coreviewer full message list</param>
        /// <param name="action">current pipe message action</param>
        private void UpdateClassicHostsUI(List<string> receivedCoreViewerMessageList, Action<RemoteHostModel> action, string shortcutEventName = "")
        {
            // Attended-session messages are skipped completely: no row action runs and no shortcut
            // event is set.
            if (CheckForAttendedSessionStatus(receivedCoreViewerMessageList))
            {
                return;
            }

            string MachineDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
            string machineId = string.Empty;
            try
            {
                // The machine id comes from index 1 when present. If the Count check throws, the
                // exception is logged and machineId stays empty, so matching relies on the
                // description.
                if (receivedCoreViewerMessageList.Count > 1)
                {
                    machineId = receivedCoreViewerMessageList[1];
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateClassicHostsUI : " + ex.ToString());
            }

            // Rows are matched by both id and description. Rows with HostStatus 0 are dropped, so
            // the action never runs on them.
            var MachineItems = GetHostMachineItems(machineId, MachineDesc);
            MachineItems = MachineItems.Where(x => x.HostStatus != 0).ToList();
            // The action runs synchronously on the caller's thread, once for each remaining row in
            // list order, so a host shown in several rows is updated in each.
            foreach (var hostitem in MachineItems)
            {
                action.Invoke(hostitem);
            }

            try
            {
                // The shortcut event is set once, for the first remaining row's MachineID. With an
                // empty event name or no remaining rows, nothing is signalled.
                if (!string.IsNullOrEmpty(shortcutEventName))
                {
                    var lItem = MachineItems.FirstOrDefault();
                    if (lItem != null)
                    {
                        Log.WriteLogFile("classic connection shortcut event set name : " + shortcutEventName + lItem.MachineID);
                        GalviRio.CommonClasses.ShortcutFeatureMethods.GetInstance.SetEvent(shortcutEventName, lItem.MachineID);
                    }
                    else
                    {
                        Log.WriteLogFile("classic connection host list item null, not setting : " + shortcutEventName);
                    }
                }
            }
            catch (Exception ex) 
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateClassicHostsUI Shortcut : " + ex.ToString());
            }
        }

        /// <summary>
        /// Processes broad cast message
        /// </summary>
        /// <param name="receivedCoreViewerMessageList">full broacast message list</param>
        private void ProcessBroadCastMessage(List<string> receivedCoreViewerMessageList)
        {
            string message;
            string status;

            // Index 1 carries the broadcast text. A list with one entry or fewer, or an empty
            // text, sends nothing.
            if (receivedCoreViewerMessageList.Count > 1)
            {
                message = receivedCoreViewerMessageList[1];

                if (!string.IsNullOrEmpty(message))
                {
                    try
                    {
                        // When the suite websocket is disabled and the machine is configured, the
                        // text goes to the service once, with no retry. Otherwise it is sent over
                        // the websocket with retries.
                        if (!IsEnableSuiteWebsocket && IsMachineConfigured())
                        {
                            EventsToService.GetInstance.NotifyConnectMessageTotoService(message);
                        }
                        else
                        {
                            const int maxAttempts = 10;
                            int attempt = 0;

                            // check multiple attempts to connect to websocket and send broadcast message
                            while (true)
                            {
                                // status is assigned on every pass, so it always has a value when
                                // the loop exits.
                                bool isSent = SendBroadCastMessage(message);
                                status = isSent ? "Succeeded" : "Failed";

                                if (isSent)
                                    break;


                                // After the first failed send, a websocket-creation thread is
                                // started and stored in the shared thread slot, then the code
                                // waits 1.5 seconds before retrying.
                                if (attempt == 0)
                                {
                                    Log.WriteLogFile(string.Format("@@@@@Classic : Retrying SendBroadCastMessage (0), attempt: {0}", attempt));
                                    ThreadFunctions.CreateThread(new Action(CreateWebsocket), ref objListOfThreads.SuiteWebsocketForRefreshThread);
                                    attempt++;
                                    Thread.Sleep(1500);
                                }
                                else
                                {
                                    // Later failures wait 1 second each until attempt reaches 10.
                                    // That makes at most 11 sends and about 10.5 seconds of sleep
                                    // before "failed" is logged.
                                    if (attempt >= maxAttempts)
                                    {
                                        Log.WriteLogFile(string.Format("@@@@@Classic :SendBroadCastMessage failed after {0} attempts", maxAttempts));
                                        break;
                                    }

                                    attempt++;
                                    Log.WriteLogFile(string.Format("@@@@@Classic : Retrying SendBroadCastMessage (1), attempt: {0}", attempt));
                                    Thread.Sleep(1000);
                                }
                            }
                            Log.WriteLogFile("@@@@@Classic : SendBroadCastMessage status : " + status + " broadCastMsg: " + message);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// handle the broadcast messages of fiile transfer
        /// </summary>
        /// <param name="receivedCoreViewerMessageList"></param>
        private void ProcessBroadCastMessageForFT(List<string> receivedCoreViewerMessageList)
        {
            // The file-transfer payload is at index 3 and needs more than three entries. The send
            // result is not checked, so the "done" log appears either way.
            if (receivedCoreViewerMessageList.Count > 3)
            {
                var message = receivedCoreViewerMessageList[3];
                if (!string.IsNullOrEmpty(message))
                {
                    try
                    {
                        if (!IsEnableSuiteWebsocket && IsMachineConfigured())
                        {
                            EventsToService.GetInstance.NotifyConnectMessageTotoService(message);
                        }
                        else
                        {
                            SendBroadCastMessage(message);
                            Log.WriteLogFile("FT Pipe Message : FT Connect to Host Brodcast Done");
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Triggers sharemydesktop broadcast content and sends it to host corresponding to script received
        /// </summary>
        /// <param name="hostItem">host view model for which brodacst is to be sent</param>
        private void SendShareMyScreenBroadcastToHost(RemoteHostModel hostItem, bool isAttended)
        {
            try
            {
                // Waits 1 second, then reads the link. If it is empty, it reads five more times, 3
                // seconds apart. If the link is still empty, the message is sent with an empty
                // url.
                Thread.Sleep(1000);
                string url = SharMyDesktopConfigurationIniFile.GetInstance.Read("ShareMyDesktopLink", "RegSettings Instant");

                if (string.IsNullOrEmpty(url))
                {
                    for (int i = 1; i <= 5; i++)
                    {
                        Thread.Sleep(3000);
                        url = SharMyDesktopConfigurationIniFile.GetInstance.Read("ShareMyDesktopLink", "RegSettings Instant");
                        Log.WriteLogFile("CoreViewer Pipe Message : SendShareMyScreenBroadcastToHost: sharemyscreen_url retry [" + i.ToString() + "/" + 5.ToString() + "] url [" + url + "]");
                        if (!string.IsNullOrEmpty(url))
                        {
                            break;
                        }
                    }
                }

                // A null host is detected only after the waits above, so the thread still spends
                // that time before returning.
                if (hostItem == null)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : SendShareMyScreenBroadcastToHost: hostItem is null");
                    return;
                }

                // The JSON addresses the host by MachineID and UserName. Its message_details has
                // type ShareMyScreen, the share link, and this computer's name as viewername.
                string ShareMyScreenBroadCastMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + hostItem.MachineID
                    + "\",\"to_username\":\"" + hostItem.UserName
                    + "\",\"message_details\":{\"type\":\"ShareMyScreen\",\"sharemyscreen_url\":\"" + url
                    + "\",\"viewername\":\"" + Environment.MachineName + "\"}}";
                // Attended hosts get the message through their session id, found by machine id.
                // Otherwise the same service-or-websocket choice as the plain broadcast is made,
                // without retries.
                if (isAttended)
                {
                    SendAttendedBroadCastMessage(ShareMyScreenBroadCastMsg, GetSessionIDAttendedActiveConnectionListMachineID(hostItem.MachineID));
                }
                else if (!IsEnableSuiteWebsocket && IsMachineConfigured())
                {
                    EventsToService.GetInstance.NotifyVideoChatBroadCastToHostToService(ShareMyScreenBroadCastMsg);
                    Log.WriteLogFile("Share My Screen Brodcast Message Sent to Service from Suite : " + ShareMyScreenBroadCastMsg);
                }
                else
                {
                    SendBroadCastMessage(ShareMyScreenBroadCastMsg);
                    Log.WriteLogFile("Share My Screen Brodcast Message Sent from Suite : " + ShareMyScreenBroadCastMsg);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ SendShareMyScreenBroadcastToHost : " + ex.ToString());
            }
        }

        #endregion

        #region Display message

        /// <summary>
        /// populate the message data for a host item
        /// </summary>
        /// <param name="hostItem"></param>
        /// <param name="message"></param>
        private void PopulateDisplayMsgForHost(RemoteHostModel hostItem, string message, bool isShowAnimation = false,
            bool isClearMsgAfterTimeOut = false, bool isRecentlyAccessedGroup = false, bool isRemoveCancel = false)
        {
            // Rows that show the end-session control are left unchanged: no text is written and no
            // timer starts.
            if (hostItem.ShowEndSession == Visibility.Visible)
            {
                return;
            }

            // The text is written immediately through the dispatcher, before the optional timer
            // starts.
            UpdateConnectionStatusMsgHostRow(hostItem, message, isShowAnimation, isRemoveCancel);

            if (isClearMsgAfterTimeOut)
            {
                // The timed worker keeps the text on the row for up to about five seconds and then
                // removes it. It runs on its own thread so the caller is not blocked.
                Thread thread = new Thread(new ThreadStart(() => ShowDisplayMsgForHost(hostItem, message, isShowAnimation, isRecentlyAccessedGroup, isRemoveCancel)));
                thread.Start();
            }
        }

        /// <summary>
        /// update the host item for connection status messages
        /// </summary>
        /// <param name="hostItem"></param>
        /// <param name="message"></param>
        private void UpdateConnectionStatusMsgHostRow(RemoteHostModel hostItem, string message, bool isShowAnimation, bool isRemoveCancel)
        {
            // The host's display-message dictionary entry is removed before writing.
            // RecheckAndUpdateConnectionStatusMsgHostRow stops polling once
            // GetDisplayMsgDicForHost reports no entry for the machine.
            RemoveDisplayMsgDicForHost(hostItem);
            // Invoke returns only after the UI thread has applied the changes. If
            // Application.Current is null, the row is not updated.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Buttons and errors are cleared first, so the row shows only the status text
                    // and, unless isRemoveCancel is set, the cancel button.
                    CollapseButtonsInHostGridRow(hostItem);
                    ClearErrorForHost(hostItem);
                    hostItem.ShowDisplayMessage = Visibility.Visible;
                    hostItem.ShowCancelButton = isRemoveCancel ? Visibility.Collapsed : Visibility.Visible;
                    hostItem.DisplayMessage = message;
                    hostItem.ShowAnimation = (isShowAnimation ? Visibility.Visible : Visibility.Collapsed);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateConnectionStatusMsgHostRow : " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// show the entered display messages to the host item for a timeout seconds
        /// kept even the programmed seconds is over, if the connection is not closed
        /// </summary>
        /// <param name="hostItem"></param>
        /// <param name="message"></param>
        private void ShowDisplayMsgForHost(RemoteHostModel hostItem, string message, bool isShowAnimation, bool isRecentlyAccessedGroup, bool isRemoveCancel)
        {
            try
            {
                // An empty message starts no polling and removes nothing.
                if (string.IsNullOrEmpty(message))
                {
                    return;
                }
                // The dictionary entry added here keeps the polling loop below running.
                AddDisplayMsgDicForHost(hostItem);

                // Blocks this worker for at most about 5.1 seconds (an initial 100 ms plus up to
                // 50 polls of 100 ms).
                RecheckAndUpdateConnectionStatusMsgHostRow(hostItem.MachineID, hostItem.ResourceSchedulerUid, message, isShowAnimation, isRecentlyAccessedGroup, isRemoveCancel);

                // The entry is removed and, after 200 ms, the row is looked up again by machine id
                // and scheduler uid instead of reusing hostItem.
                RemoveDisplayMsgDicForHost(hostItem);
                Thread.Sleep(200);

                RemoteHostModel hostRowItem = GetHostToDisplayMessage(hostItem.MachineID, hostItem.ResourceSchedulerUid, isRecentlyAccessedGroup);
                if (hostRowItem != null)
                {
                    // The final removal is applied to the row found by the lookup; if no row is
                    // found, nothing is removed.
                    RemoveDisplayMsgForHost(hostRowItem, true, false, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowDisplayMsgForHost : " + ex.ToString());
            }
        }

        /// <summary>
        ///  recheck the display Msg Dictionary status and the the host item host status 
        /// </summary>
        /// <param name="machineID"></param>
        /// <param name="message"></param>
        private void RecheckAndUpdateConnectionStatusMsgHostRow(string machineID, string resource_SchedulerId, string message, bool isShowAnimation, bool isRecentlyAccessedGroup, bool isRemoveCancel)
        {
            try
            {
                // Waits 100 ms before the first check so the first UI update can settle.
                Thread.Sleep(100);

                int recheckCount = 0;
                // Polls up to 50 times, 100 ms apart. It stops early when the dictionary no longer
                // has the machine or when the row's HostStatus is 0. A missing row just leads to
                // another poll.
                while (recheckCount < 50)
                {
                    if (!GetDisplayMsgDicForHost(machineID))
                    {
                        break;
                    }

                    recheckCount++;
                    RemoteHostModel hostItem = GetHostToDisplayMessage(machineID, resource_SchedulerId, isRecentlyAccessedGroup);

                    if (hostItem != null)
                    {
                        if (hostItem.HostStatus == 0)
                        {
                            break;
                        }
                        else if (hostItem.ShowDisplayMessage == Visibility.Collapsed)
                        {
                            UpdateConnectionStatusMsgHostRow(hostItem, message, isShowAnimation, isRemoveCancel);
                        }
                    }

                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ RecheckAndUpdateConnectionStatusMsgHostRow : " + ex.ToString());
            }
        }

        #endregion
    }
}
