/*
 * Routes the status messages that the core viewer process sends over its pipe to the main window's
 * host rows, to analytics, to the broadcast channels and, in link-launched runs, to the web
 * launcher. ProcessStatusMessageFromCoreViewer switches on the message kind. Most connection
 * states call UpdateClassicHostsUI, which finds the matching host rows from the message fields,
 * applies a per-row action and then signals a shortcut event; the closing states then run the
 * shared connection-closed handling. Row text changes go through PopulateDisplayMsgForHost on the
 * UI dispatcher, with an optional later clear on a background thread. Broadcast payloads go to the
 * service when the suite websocket is off and the machine is configured, and are otherwise sent
 * directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Authentication;
using System.Diagnostics;


namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Core Viewer Process - Receive Public Messages  

        /// <summary>
        /// Handles one pipe message. In receivedCoreViewerMessageList, index 1 is read as the
        /// machine ID, and indexes 2 and 3 carry values that depend on the case. All cases run
        /// inside one try block, so an exception in any handler is logged and dropped rather than
        /// passed back to the caller. After the switch, link-launched runs get the web launcher
        /// follow-up and an executed line is logged, unless a case returned early.
        /// </summary>
        private void ProcessStatusMessageFromCoreViewer(CoreViewerPipeMsg statusType, List<string> receivedCoreViewerMessageList)
        {
            try
            {
                switch (statusType)
                {
                    // The broadcast kinds differ in where the payload sits: BroadCastMsg reads
                    // index 1 and FileTransferBroadCastMsg reads index 3, while
                    // AttendedBroadCastMsg is handed whole to its own handler.
                    case CoreViewerPipeMsg.BroadCastMsg:
                        ProcessBroadCastMessage(receivedCoreViewerMessageList);
                        break;
                    case CoreViewerPipeMsg.AttendedBroadCastMsg:
                        ProcessAttendedBroadCastMessage(receivedCoreViewerMessageList);
                        break;
                    case CoreViewerPipeMsg.FileTransferBroadCastMsg:
                        ProcessBroadCastMessageForFT(receivedCoreViewerMessageList);
                        break;
                    // Connecting and RetryConnection take the same path: the row shows the
                    // connecting text with the animation and the cancel button kept, and the same
                    // connecting shortcut event fires.
                    case CoreViewerPipeMsg.Connecting:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_ConnectingInProgress, true, false, false, false);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CONNECTING_TO_SHORTCUT);
                        break;
                    // Block time details are reset before the status text is removed. The
                    // scheduler's previous-connection pool is then updated and a
                    // connect_after_retry analytics event is sent with "1" as its fourth argument,
                    // where the failure cases below send "0".
                    case CoreViewerPipeMsg.Authenticated:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            ResetBlockTimeDetails(hostItem);
                            RemoveDisplayMsgForHost(hostItem, true, false, false);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATED_TO_SHORTCUT);
                        UpdateSchedulerPreviousConnectionPoolForClassic(receivedCoreViewerMessageList);
                        string receivedMCName = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(receivedMCName), "0", "1", "Successfully Connected", "", "", "");
                        break;
                    case CoreViewerPipeMsg.Authenticating:
                        // Authenticating also resets block time details, so the reset happens both
                        // when authentication starts and again when it succeeds.
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            ResetBlockTimeDetails(hostItem);
                            PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_Authenticating, true, false, false, false);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATING_TO_SHORTCUT);
                        break;
                    case CoreViewerPipeMsg.RetryConnection:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_ConnectingInProgress, true, false, false, false);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CONNECTING_TO_SHORTCUT);
                        break;
                    // Cancelling clears the row text and then runs the same connection-closed
                    // handling as the error cases. RemoveDisplayMsgForHost gets the same arguments
                    // here as for CoreViewerClosed and CoreViewerExited.
                    case CoreViewerPipeMsg.CancellConnection:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            RemoveDisplayMsgForHost(hostItem, true, false, true);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_CONNECTION_FROM_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;
                    case CoreViewerPipeMsg.WaitingForRemoteUser:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_WaitRemoteUser, true, false, false, false);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_PERMISSION_TO_SHORTCUT);
                        break;
                    // Refusal is the only case in this switch that passes isClearMsgAfterTimeOut
                    // as true. The refusal text is shown without animation and without a cancel
                    // button, and a background thread later clears it through
                    // ShowDisplayMsgForHost.
                    case CoreViewerPipeMsg.RefusedConnection:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            // The recently accessed flag is set when GroupInfo equals "-2"; the
                            // BlockTimeError case makes its test against
                            // RECENTLY_ACCESSED_LIST_KEY instead.
                            var isRecentlyAccessedGroup = hostItem.GroupInfo == "-2";
                            PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_RemoteUserRefusedConn1, false, true, isRecentlyAccessedGroup, true);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_DECLINE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;
                    // The error cases share one shape: the row gets an error text, the close
                    // shortcut event fires and the connection-closed handling runs. Some of them
                    // also record a failed connect_after_retry event with their own reason text.
                    case CoreViewerPipeMsg.UnableToConnectError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            var isRecentlyAccessedGroup = hostItem.GroupInfo == "-2";
                            PopulateErrorMsgForHost(hostItem, GalviRio.Properties.strings.String_UnableConnect, isRecentlyAccessedGroup);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        string mcName = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(mcName), "0", "0", "Unable To Connect", "", "", "");
                        break;
                    case CoreViewerPipeMsg.EnterValidKeyError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            var isRecentlyAccessedGroup = hostItem.GroupInfo == "-2";
                            // EnterValidKeyError and TooManyFailedAttemptsError are the only cases
                            // that pass the extra true argument to PopulateErrorMsgForHost.
                            PopulateErrorMsgForHost(hostItem, GalviRio.Properties.strings.String_EnterValidKey, isRecentlyAccessedGroup, true);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;
                    case CoreViewerPipeMsg.UnableToConnectTryAgainError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            var isRecentlyAccessedGroup = hostItem.GroupInfo == "-2";
                            PopulateErrorMsgForHost(hostItem, GalviRio.Properties.strings.String_UnableToConnectTry, isRecentlyAccessedGroup);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        string mcName1 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(mcName1), "0", "0", "Unable to connect try again", "", "", "");
                        break;
                    case CoreViewerPipeMsg.ConnectionFailureError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            var isRecentlyAccessedGroup = hostItem.GroupInfo == "-2";
                            PopulateErrorMsgForHost(hostItem, GalviRio.Properties.strings.String_ConnFailure, isRecentlyAccessedGroup);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        string mcName2 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(mcName2), "0", "0", "connection failure","","","");
                        break;
                    case CoreViewerPipeMsg.TooManyFailedAttemptsError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            var isRecentlyAccessedGroup = hostItem.GroupInfo == "-2";
                            PopulateErrorMsgForHost(hostItem, GalviRio.Properties.strings.String_TooManyFailedAttemptsMessage, isRecentlyAccessedGroup, true);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        string mcName3 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(mcName3), "0", "0", "Too many failed attempts", "", "", "");
                        break;
                    // The host name comes from index 2; with two or fewer fields it stays empty
                    // and GetBlockTimeErrorForHost is called with an empty name. That call returns
                    // the error text, and through the ref argument it returns the block time that
                    // the log line below reports in minutes.
                    case CoreViewerPipeMsg.BlockTimeError:
                        string blockTimeMcName = string.Empty;
                        if (receivedCoreViewerMessageList?.Count > 2)
                        {
                            blockTimeMcName = receivedCoreViewerMessageList[2];
                        }
                        var blockTimeValue = 0;
                        var blockTimeErrorMsg = GetBlockTimeErrorForHost(blockTimeMcName, ref blockTimeValue);
                        var iBlockTime = blockTimeValue; // To avoid block time changes on lamda fn use below iBlockTime
                        blockTimeValue = 0;
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            var isRecentlyAccessedGroup = hostItem.GroupInfo == PredefinedGlobalConstants.GetInstance.RECENTLY_ACCESSED_LIST_KEY;
                            PopulateErrorMsgForHost(hostItem, blockTimeErrorMsg, isRecentlyAccessedGroup);

                            // Update Block time only for ip only and not for ip + mc
                            if (hostItem.BlockTimeValue <= PredefinedGlobalConstants.GetInstance.BLOCK_TIME_DEFAULT_VALUE)
                            {
                                // A row keeps a block time that is already above
                                // BLOCK_TIME_DEFAULT_VALUE. With a default of D, a row at D or
                                // below takes the new value, say 15, while a row already at D + 30
                                // keeps its own.
                                hostItem.BlockTimeValue = iBlockTime;
                            }
                            if (hostItem.isScheduledAndBlocked)
                            {
                                // Every matched row that this block error reaches has its
                                // scheduled-and-blocked flag cleared.
                                hostItem.isScheduledAndBlocked = false;
                            }
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        Log.WriteLogFile($"Host blocked [{iBlockTime.ToString()}] mins, closing shortcut");
                        break;
                    // An IP block shows the generic remote connection error text rather than a
                    // block-time message, and it leaves BlockTimeValue untouched.
                    case CoreViewerPipeMsg.IPBlockError:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            var isRecentlyAccessedGroup = hostItem.GroupInfo == "-2";
                            PopulateErrorMsgForHost(hostItem, GalviRio.Properties.strings.String_RemoteConnectionError, isRecentlyAccessedGroup);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        Log.WriteLogFile("IP blocked, closing shortcut");
                        break;
                    case CoreViewerPipeMsg.CoreViewerClosed:
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            RemoveDisplayMsgForHost(hostItem, true, false, true);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;
                    // An exit is acted on only while the resolved host is still in the active
                    // connection list. Otherwise the method returns at once, skipping the web
                    // launcher follow-up and the executed log line. Unlike the other closing
                    // cases, it calls ProcessCoreViewerConnectionClosed with the host name rather
                    // than with the message list.
                    case CoreViewerPipeMsg.CoreViewerExited:
                        var mcName4 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        if (!GetIfHostIsInActiveConnectionList(mcName4))
                        {
                            return;
                        }
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            RemoveDisplayMsgForHost(hostItem, true, false, true);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosed(mcName4);
                        break;
                    case CoreViewerPipeMsg.MultiMonitor:
                        ProcessMultiMonitorMessage(receivedCoreViewerMessageList);
                        break;
                    case CoreViewerPipeMsg.ShowWhiteBoardPopup:
                        ProcessWhiteBoardPopupMessage(receivedCoreViewerMessageList);
                        break;
                    case CoreViewerPipeMsg.ShowScreenShotNotification:
                        ProcessScreenShotNotification(receivedCoreViewerMessageList);
                        break;
                    // In a link-launched run the failure is shown in the web launcher's message
                    // box and the method returns. Both the token-failure handling below and the
                    // web launcher follow-up after the switch are skipped in that case.
                    case CoreViewerPipeMsg.TokenValidationFailedLogout:
                        Log.WriteLogFile("Received 2004 from coreviewer");
                        if (WebLauncher.IsLinkProcess)
                        {
                            WebLauncher.GetInstance.ShowMessageBox(GalviRio.Properties.strings.String_UnableToConnectTry, string.Empty);
                            return;
                        }
                        ProcessTokenValidationFailedMessage(receivedCoreViewerMessageList, string.Empty);
                        break;
                    case CoreViewerPipeMsg.ShowPrintScreenPopup:
                        ProcessPrintScreenPopupMessage(receivedCoreViewerMessageList);
                        break;
                    case CoreViewerPipeMsg.ShowWhiteBoardErrorPopup:
                        ProcessWhiteBoardErrorPopupMessage(receivedCoreViewerMessageList);
                        break;
                    // Closing the whiteboard error popup is followed by WBPopUpReconnectionSuccess
                    // for the same host, resolved from the message.
                    case CoreViewerPipeMsg.CloseWhiteBoardErrorPopup:
                        ProcessCloseWhiteBoardErrorPopupMessage(receivedCoreViewerMessageList);
                        string mcId = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        WBPopUpReconnectionSuccess(mcId);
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
                        string machineId = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        CloseAllCoreViewerPipeMsgPopups(machineId, true);
                        break;
                    // These four cases only log analytics: each one resolves the host from the
                    // message and records an enable or click event with a fixed text and "1" as
                    // the fourth argument.
                    case CoreViewerPipeMsg.BHS:
                        string mcId2 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bhs_enable, GetHosItemWithMachineName(mcId2), "0", "1", "bhs enabled successfully", "", "", "");
                        break;
                    case CoreViewerPipeMsg.BRI:
                        string mcId3 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bri_enable, GetHosItemWithMachineName(mcId3), "0", "1", "bri enabled successfully", "", "", "");
                        break;
                    case CoreViewerPipeMsg.RedirectMic:
                        string mcId4 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.redirect_mic_click, GetHosItemWithMachineName(mcId4), "0", "1", "redirect mic enabled successfully", "", "", "");
                        break;
                    case CoreViewerPipeMsg.RedirectUSB:
                        string mcId5 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.usb_redirection_click, GetHosItemWithMachineName(mcId5), "0", "1", "usb redirection enabled successfully", "", "", "");
                        break;
                    // The round-trip value is read from index 2 and passed as the seventh
                    // analytics argument. With no list, or with two or fewer fields, nothing is
                    // recorded.
                    case CoreViewerPipeMsg.Rtt:
                        string mcId6 = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);

                        if((receivedCoreViewerMessageList != null) &&
                            (receivedCoreViewerMessageList.Count > 2))
                        {
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_round_trip, GetHosItemWithMachineName(mcId6), "0", "1", "", "", receivedCoreViewerMessageList[2], "");
                        }
                        break;
                    // A headless Linux host is treated like a connection error: the row shows the
                    // monitorless text and the connection is closed as in the other error cases.
                    case CoreViewerPipeMsg.LinuxHeadLess:
                        Log.WriteLogFile("Recieved Linux headLess message from coreviewer");
                        UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem =>
                        {
                            var isRecentlyAccessedGroup = hostItem.GroupInfo == "-2";
                            PopulateErrorMsgForHost(hostItem, GalviRio.Properties.strings.String_MonitorlessNotSupported, isRecentlyAccessedGroup);
                        }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                        ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                        break;
                    // This case has its own try block, so a failure here is logged under its own
                    // text and the break after it still runs.
                    case CoreViewerPipeMsg.ShareMyScreen:
                        try
                        {
                            Log.WriteLogFile("Recieved ShareMyScreen message from coreviewer");
                            bool isAttendedSession = false;
                            string hostDescription = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);

                            // Index 2 carries the machine ID, and an optional index 3 equal to
                            // "ATTENDED", matched case-sensitively, marks an attended session.
                            // With two or fewer fields nothing happens.
                            if (receivedCoreViewerMessageList.Count > 2)
                            {
                                string machineId1 = receivedCoreViewerMessageList[2];
                                Log.WriteLogFile($"Recieved ShareMyScreen message from coreviewer for host [{hostDescription}] with machineID [{machineId1}]");

                                if (
                                    (receivedCoreViewerMessageList.Count > 3) &&
                                    (receivedCoreViewerMessageList[3] == "ATTENDED")
                                   )
                                {
                                    isAttendedSession = true;
                                }
                                int iRetryAttempt = 0;

                                // The host is looked up at most four times, once plus three
                                // retries 2 seconds apart. The calling thread can therefore block
                                // for about 6 seconds before the case gives up with a log line.
                                while (true)
                                {
                                    RemoteHostModel hostItem = null;
                                    // Attended sessions are found by the host description; all
                                    // others are found by the machine ID from index 2.
                                    if (isAttendedSession)
                                    {
                                        hostItem = GetRemoteHostModelOfAttendedHostItem(hostDescription, false);
                                    }
                                    else
                                    {
                                        hostItem = GetHosItemWithMachineID(machineId1);
                                    }

                                    if (hostItem != null)
                                    {
                                        ProcessShareMyScreen(hostItem, isAttendedSession);
                                        break;
                                    }
                                    else
                                    {
                                        if (iRetryAttempt >= 3)
                                        {
                                            Log.WriteLogFile($"hostItem null for  [{hostDescription}]");
                                            break;
                                        }
                                        iRetryAttempt++;
                                        Log.WriteLogFile($"hostItem null for  [{hostDescription}], retrying [{iRetryAttempt.ToString()}]");
                                        Thread.Sleep(2000);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.WriteLogFile($"Ex @ ShareMyScreen pipe message [{ex.ToString()}]");
                        }
                        break;
                    // An unknown kind is logged but still reaches the web launcher follow-up and
                    // the executed log line.
                    default:
                        Log.WriteLogFile("Unknown message [" + statusType.ToString() + "]");
                        break;
                }
                // The web launcher follow-up runs after the main handling. On Authenticated, for
                // example, the host rows are updated before the launcher's animation window is
                // hidden.
                if (WebLauncher.IsLinkProcess)
                {
                    HandleWebLauncherSpecifics(statusType);
                }
                Log.WriteLogFile("CoreViewer Pipe Message : " + statusType.ToString() + " executed");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessStatusMessageFromCoreViewer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Resolves the text used as the host name for a pipe message. For attended sessions it
        /// returns the SessionID of the AttendedSessionIDList entry whose Macid matches index 1,
        /// ignoring case, or an empty string. For other sessions it maps the machine ID to a host
        /// description and, if that yields nothing, falls back to the machine name carried in the
        /// message. Exceptions are logged, and whatever was found so far is returned.
        /// </summary>
        private string GetHostDescriptionFromPipeMessage(List<string> receivedCoreViewerMessageList)
        {
            string machineName = string.Empty;

            try
            {
                if (CheckForAttendedSessionStatus(receivedCoreViewerMessageList))
                {
                    // The Count >= 2 test guards index 1; a shorter list gives an empty ID and so
                    // an empty result.
                    string macID = receivedCoreViewerMessageList.Count >= 2 ? receivedCoreViewerMessageList[1] : string.Empty;
                    if (!string.IsNullOrEmpty(macID))
                    {
                        var session = AttendedSessionIDList.FirstOrDefault(t => string.Equals(t.Macid, macID, StringComparison.OrdinalIgnoreCase));
                        if (session != null)
                        {
                            machineName = session.SessionID;
                        }
                    }
                    return machineName;
                }

                string machineId = GetHostMachineIDFromCoreViewerMessage(receivedCoreViewerMessageList);
                if (!string.IsNullOrEmpty(machineId))
                {
                    machineName = GetHostDescriptionFromMachineID(machineId);
                }

                // The message's machine name is used only when no machine ID was found or the ID
                // maps to no description.
                if (string.IsNullOrEmpty(machineName))
                {
                    machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetHostDescriptionFromPipeMessage [" + ex.ToString() + "]");
            }
            return machineName;
        }

        /// <summary>
        /// The broadcast is started once, on a new thread after the dispatcher work, whatever the
        /// share window's state was. When the share window is missing, only the window is opened
        /// there; when sharing had been stopped, sharing is started again.
        /// </summary>
        private void ProcessShareMyScreen(RemoteHostModel hostItem, bool isAttended)
        {
            try
            {
                // When Application.Current is null the window step is skipped entirely, yet the
                // broadcast thread below still starts.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // An existing window whose stop-sharing border is visible falls through
                        // both branches and is left as it is.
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

                // The send runs on its own thread because SendShareMyScreenBroadcastToHost sleeps
                // while it waits for the share link, which would otherwise hold the caller.
                new Thread(() =>
                {
                    SendShareMyScreenBroadcastToHost(hostItem, isAttended);
                }).Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessShareMyScreen : " + ex.ToString());
            }

        }

        /// <summary>
        /// Mirrors selected statuses onto the web launcher. Waiting updates the animation text,
        /// refusal shows a message box, success hides the animation window, cancel reports the
        /// cancellation, and the unable-to-connect and invalid-key errors report the connection as
        /// closed. Every other status, including the other error kinds, leaves the launcher alone;
        /// exceptions are logged.
        /// </summary>
        private void HandleWebLauncherSpecifics(CoreViewerPipeMsg statusType)
        {
            try
            {
                WebLauncher weblaunch = WebLauncher.GetInstance;
                switch (statusType)
                {
                    case CoreViewerPipeMsg.WaitingForRemoteUser:
                        weblaunch.UpdateAnimationWindowMessage(GalviRio.Properties.strings.String_WaitRemoteUser);
                        break;
                    case CoreViewerPipeMsg.RefusedConnection:
                        weblaunch.ShowMessageBox(GalviRio.Properties.strings.String_RemoteUserRefusedConn1, string.Empty);
                        break;
                    case CoreViewerPipeMsg.Authenticated:
                        weblaunch.HideAnimationWindow();
                        break;
                    case CoreViewerPipeMsg.CancellConnection:
                        weblaunch.AuthenticationCancelled();
                        break;
                    case CoreViewerPipeMsg.UnableToConnectError:
                    case CoreViewerPipeMsg.EnterValidKeyError:
                        weblaunch.ConnectionClosed();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ HandleWebLauncherSpecifics : " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies action to every host row that matches the message, then signals the shortcut
        /// event for the first of them. Attended-session messages return at once, so neither the
        /// rows nor the shortcut event are touched for them. Rows are found by the machine ID at
        /// index 1 together with the resolved host description, and only rows whose HostStatus is
        /// non-zero are kept. If none remain, the action never runs and the shortcut event is
        /// skipped with a log line.
        /// </summary>
        private void UpdateClassicHostsUI(List<string> receivedCoreViewerMessageList, Action<RemoteHostModel> action, string shortcutEventName = "")
        {
            if (CheckForAttendedSessionStatus(receivedCoreViewerMessageList))
            {
                return;
            }

            string mcName = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
            string receivedMCID = string.Empty;
            try
            {
                // A list with a single field leaves the machine ID empty, and a failure while
                // reading it is logged without stopping the update.
                if (receivedCoreViewerMessageList.Count > 1)
                {
                    receivedMCID = receivedCoreViewerMessageList[1];
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateClassicHostsUI : " + ex.ToString());
            }
            var allHostItems = GetHostMachineItems(receivedMCID, mcName);
            allHostItems = allHostItems.Where(x => x.HostStatus != 0).ToList();
            foreach (var hostItem in allHostItems)
            {
                action.Invoke(hostItem);
            }

            try
            {
                if (!string.IsNullOrEmpty(shortcutEventName))
                {
                    // Only the first matched row's MachineID is sent with the event, even when
                    // several rows were updated.
                    var hostItem = allHostItems.FirstOrDefault();
                    if (hostItem != null)
                    {                       
                        Log.WriteLogFile("classic connection shortcut event set name : " + shortcutEventName + hostItem.MachineID);
                        ShortcutFeatureMethods.GetInstance.SetEvent(shortcutEventName, hostItem.MachineID);
                    }
                    else
                    {
                        Log.WriteLogFile("classic connection host list item null, not setting : " + shortcutEventName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateClassicHostsUI Shortcut : " + ex.ToString());
            }
        }

        /// <summary>
        /// Forwards the payload at index 1. When the suite websocket is off and IsMachineConfigured
        /// holds, the payload goes to the service through EventsToService; in every other
        /// combination it is sent directly. Empty payloads and single-field lists are dropped, and
        /// any exception during sending is swallowed without a log line.
        /// </summary>
        private void ProcessBroadCastMessage(List<string> receivedCoreViewerMessageList)
        {
            if (receivedCoreViewerMessageList.Count > 1)
            {
                string message = receivedCoreViewerMessageList[1];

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
                            Log.WriteLogFile("CoreViewer Pipe Message : Connect to Host Brodcast Done");
                        }
                    }
                    catch (System.Exception)
                    {
                        // ignore
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same routing as ProcessBroadCastMessage, but takes the payload from index 3, so
        /// the message needs at least four fields.
        /// </summary>
        private void ProcessBroadCastMessageForFT(List<string> receivedCoreViewerMessageList)
        {
            if (receivedCoreViewerMessageList.Count > 3)
            {
                string message = receivedCoreViewerMessageList[3];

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
                    catch (System.Exception)
                    {
                        // ignore
                    }
                }
            }
        }


        /// <summary>
        /// Waits for the share link, builds a MESSAGE_TO request that carries it, and sends it by
        /// the route that fits the session. The link is read from the INI file after a 1-second
        /// pause; if it is empty it is read again up to five times at 3-second intervals, so the
        /// wait can reach 16 seconds. If every read stays empty, the message is still built and the
        /// send still goes ahead.
        /// </summary>
        private void SendShareMyScreenBroadcastToHost(RemoteHostModel hostItem, bool isAttended)
        {
            try
            {
                Thread.Sleep(1000);
                string uploadLink = SharMyDesktopConfigurationIniFile.GetInstance.Read("ShareMyDesktopLink", "RegSettings Instant");

                if (string.IsNullOrEmpty(uploadLink))
                {
                    for (int i = 1; i <= 5; i++)
                    {
                        Thread.Sleep(3000);
                        uploadLink = SharMyDesktopConfigurationIniFile.GetInstance.Read("ShareMyDesktopLink", "RegSettings Instant");

                        Log.WriteLogFile($"CoreViewer Pipe Message : SendShareMyScreenBroadcastToHost: sharemyscreen_url retry [{i.ToString()}/{5.ToString()}] url [{uploadLink}]");
                        if (!string.IsNullOrEmpty(uploadLink))
                        {
                            break;
                        }
                    }
                }

                // The null host check comes after the link wait, so a null host still costs that
                // wait before the method returns.
                if (hostItem == null)
                {
                    Log.WriteLogFile($"CoreViewer Pipe Message : SendShareMyScreenBroadcastToHost: hostItem is null");
                    return;
                }

                // The JSON is built by joining strings together; the user name and the link are
                // escaped, the machine ID goes in as it is.
                string shareMyScreenMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + hostItem.
                    MachineID + "\",\"to_username\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(hostItem.UserName) +
                    "\",\"message_details\":{\"type\":\"ShareMyScreen\",\"sharemyscreen_url\":\"" +
                    System.Web.HttpUtility.JavaScriptStringEncode(uploadLink) + "\",\"viewername\":\"" + Environment.MachineName + "\"}}";

                // Attended sessions are sent to the session ID found for the host's MachineID in
                // the attended active connection list. Other sessions use the same
                // service-or-direct choice as ProcessBroadCastMessage, with the service route
                // using the video chat broadcast call.
                if (isAttended)
                {
                    SendAttendedBroadCastMessage(shareMyScreenMsg, GetSessionIDAttendedActiveConnectionListMachineID(hostItem.MachineID));
                }
                else if (!IsEnableSuiteWebsocket && IsMachineConfigured())
                {
                    EventsToService.GetInstance.NotifyVideoChatBroadCastToHostToService(shareMyScreenMsg);
                    Log.WriteLogFile("Share My Screen Brodcast Message Sent to Service from Suite : " + shareMyScreenMsg);
                }
                else
                {
                    SendBroadCastMessage(shareMyScreenMsg);
                    Log.WriteLogFile("Share My Screen Brodcast Message Sent from Suite : " + shareMyScreenMsg);
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLogFile($"CoreViewer Pipe Message : E @ SendShareMyScreenBroadcastToHost : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Shows a status text on the host's row, unless the row's end-session control is visible,
        /// in which case nothing changes. The row update runs synchronously on the dispatcher. When
        /// isClearMsgAfterTimeOut is true, a new thread then runs ShowDisplayMsgForHost, so this
        /// method returns without waiting for the text to be cleared.
        /// </summary>
        private void PopulateDisplayMsgForHost(RemoteHostModel hostItem, string message, bool isShowAnimation = false, bool isClearMsgAfterTimeOut = false, bool isRecentlyAccessedGroup = false, bool isRemoveCancel = false)
        {
            if (hostItem.ShowEndSession == Visibility.Visible)
            {
                return;
            }
            UpdateConnectionStatusMsgHostRow(hostItem, message, isShowAnimation, isRemoveCancel);

            if (isClearMsgAfterTimeOut)
            {
                new Thread(() =>
                {
                    ShowDisplayMsgForHost(hostItem, message, isShowAnimation, isRecentlyAccessedGroup, isRemoveCancel);
                }).Start();
            }

        }

        /// <summary>
        /// Removes the host's display-message dictionary entry first, then on the dispatcher hides
        /// the row buttons and any error and shows the text. For example, isShowAnimation true with
        /// isRemoveCancel false shows both the animation and the cancel button, as the connecting
        /// states use; the refusal case passes the opposite pair.
        /// </summary>
        private void UpdateConnectionStatusMsgHostRow(RemoteHostModel hostItem, string message, bool isShowAnimation, bool isRemoveCancel)
        {
            RemoveDisplayMsgDicForHost(hostItem);

            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {

                    CollapseButtonsInHostGridRow(hostItem);
                    ClearErrorForHost(hostItem);
                    hostItem.ShowDisplayMessage = Visibility.Visible;
                    hostItem.ShowCancelButton = (isRemoveCancel == true) ? Visibility.Collapsed : Visibility.Visible;
                    hostItem.DisplayMessage = message;
                    hostItem.ShowAnimation = (isShowAnimation == true) ? Visibility.Visible : Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile($"CoreViewer Pipe Message : E @ UpdateConnectionStatusMsgHostRow : {ex.ToString()} ");
                }
            });
        }

        /// <summary>
        /// Runs on a background thread. It copies the host's MachineID and ResourceSchedulerUid
        /// first, adds the host to the display-message dictionary, redraws the text through
        /// RecheckAndUpdateConnectionStatusMsgHostRow, and then removes the dictionary entry. After
        /// a 200 ms pause it looks the row up again by those IDs and clears its text, so the clear
        /// reaches whatever row the lookup returns at that moment rather than the instance passed
        /// in. An empty message does nothing.
        /// </summary>
        private void ShowDisplayMsgForHost(RemoteHostModel hostItem, string message, bool isShowAnimation, bool isRecentlyAccessedGroup, bool isRemoveCancel)
        {
            try
            {
                if (!string.IsNullOrEmpty(message))
                {
                    string machineID = hostItem.MachineID;
                    string schedulerDetailsID = hostItem.ResourceSchedulerUid;

                    AddDisplayMsgDicForHost(hostItem);
                    RecheckAndUpdateConnectionStatusMsgHostRow(machineID, schedulerDetailsID, message, isShowAnimation, isRecentlyAccessedGroup, isRemoveCancel);
                    RemoveDisplayMsgDicForHost(hostItem);
                    Thread.Sleep(200);
                    RemoteHostModel currHostItemInHostDetails = GetHostToDisplayMessage(machineID, schedulerDetailsID, isRecentlyAccessedGroup);
                    if (currHostItemInHostDetails != null)
                    {
                        RemoveDisplayMsgForHost(currHostItemInHostDetails, true, false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"CoreViewer Pipe Message : E @ ShowDisplayMsgForHost : {ex.ToString()} ");
            }
        }

        #endregion
    }
}
