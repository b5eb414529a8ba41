/*
 * Runs the window's background work on threads kept in caller-owned fields, passed by ref. A field
 * that still holds a running thread blocks a new start for that work, and AbortThread clears the
 * field so the next start can go ahead. Each thread body goes through Run, which logs any
 * exception so that no thread throws out. ListOfThreads supplies one field per kind of work, so
 * each kind has at most one thread started through these methods at a time.
 */
using System;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Starts and stops the window's worker threads; each is kept in a field of ListOfThreads.
    /// </summary>
    public static class ThreadFunctions
    {
        /// <summary>Starts the work on a new background thread unless the one in the field still runs.</summary>
        public static void CreateThread(Action work, ref Thread thread)
        {
            // A start requested while the earlier thread is still alive is dropped, not queued, so
            // its work never runs.
            if (thread != null && thread.IsAlive)
                return;
            // As a background thread it does not keep the process alive when the window closes.
            thread = new Thread(() => Run(work)) { IsBackground = true };
            thread.Start();
        }

        public static void CreateBoolParameterThread(Action<bool> work, ref Thread thread, bool value)
        {
            // The value is captured when this is called, so a later change to the caller's
            // variable does not reach the thread.
            CreateThread(() => work(value), ref thread);
        }

        public static void CreateParameterThread<T>(Action<T> work, ref Thread thread, T value)
        {
            CreateThread(() => work(value), ref thread);
        }

        /// <summary>Stops the thread in the field, if any, and clears the field.</summary>
        public static void AbortThread(ref Thread thread)
        {
            // The field is cleared before the abort is tried, so it is null even when Abort
            // throws, and a later CreateThread can start a new thread.
            Thread running = thread;
            thread = null;
            try
            {
                // A thread never aborts itself here. Where Thread.Abort is not supported, the
                // exception is caught and logged.
                if (running != null && running.IsAlive && running != Thread.CurrentThread)
                    running.Abort();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ AbortThread [" + ex.Message + "]");
            }
        }

        static void Run(Action work)
        {
            try
            {
                // An aborted thread lands in the empty catch, so an abort requested by AbortThread
                // is not logged as an error. The runtime raises the abort again when that catch
                // ends.
                work();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its stack trace and ends the thread quietly,
                // so a failing worker does not bring the process down.
                Log.WriteLogFile("Ex @ thread [" + ex.ToString() + "]");
            }
        }
    }

    /// <summary>
    /// The main window's worker threads, one field each.
    /// </summary>
    public class ListOfThreads
    {
        /// <summary>
        /// Every field stays null until CreateThread first fills it, and AbortThread sets it back
        /// to null.
        /// </summary>
        public Thread AccountUpgradeNoficationThread;
        public Thread AttendedAccessThread;
        public Thread AwaitAccountCancelEventThread;
        public Thread AwaitAccountUpgradeEventThread;
        public Thread AwaitForAccountStatusChangeEventThread;
        public Thread AwaitForAccountUpgradeEventthread;
        public Thread AwaitForAudioEventthread;
        public Thread AwaitForBackupActivateEventthread;
        public Thread AwaitForFlag6UpdateEventThread;
        public Thread AwaitForIPBlockedLogoutEventThread;
        public Thread AwaitForIPWhiteListEventThread;
        public Thread AwaitForShowConfigureGridthread;
        public Thread AwaitForUserComputerSettingChangedEventThread;
        public Thread AwaitLogoutForCertErrorEventThread;
        public Thread AwaitPolicyDeleteEventThread;
        public Thread AwaitPolicySettingUpdateEventThread;
        public Thread AwaitPolicySettingUpdateForComputerEventThread;
        public Thread AwaitShowConfigureNowButtonEventFromServiceEventThread;
        public Thread BlankHostScreenOperationEventThread;
        public Thread CallBriveDor360RenameThread;
        public Thread CancelledAccountThread;
        public Thread CheckAudioDeviceConnectedORNotThread;
        public Thread DequeueThread;
        public Thread FetchLocalPrinterInfoThread;
        public Thread FullRefreshFromServiceThread;
        public Thread GetCurrentLocalIPAddressThread;
        public Thread GetFreeTrialThread;
        public Thread GetPolicyInformationThread;
        public Thread GetPublicIPFornetWorkFluctuationThread;
        public Thread GetUserTypeThread;
        public Thread GroupAPICallNetworkChangeThead;
        public Thread GroupUpdateFromServiceThread;
        public Thread HandleAccountUpgradeThread;
        public Thread HandleBRIVEDOR360NotificationThread;
        public Thread IncrementalRefreshFromServiceThread;
        public Thread LoginSucessThread;
        public Thread MACFileVaultErrorFromServiceThread;
        public Thread MachineRemovedFromServiceThread;
        public Thread OTPErrorReportFromServiceThread;
        public Thread PasswordChangedThread;
        public Thread PerformanceViewerCloseConnectionThread;
        public Thread PerformanceViewerGetUserTypeThread;
        public Thread PerformanceViewerLaunchHardWareMonitorUtilityThread;
        public Thread PerformanceViewerLoginThread;
        public Thread PerformanceViewerLogoutThread;
        public Thread PopulateAutoRecordingPathThread;
        public Thread ProcessPreLoginShortcutClicksThread;
        public Thread ReadCoreViewerPipeMessagesThread;
        public Thread RemotePrinterOperationEventThread;
        public Thread RemovedHostEventFromServiceThread;
        public Thread RestartWebSocketThread;
        public Thread SchedulerAPICallNetworkChangeThead;
        public Thread SearchThread;
        public Thread SelfMachineRemovedFromServiceThread;
        public Thread StickyNoteThread;
        public Thread SuiteWebsocketForRefreshThread;
        public Thread TwoFAEnableThread;
        public Thread UpdateSystemMacIDWithSerialNumberthread;
        public Thread ValidatePublicIPThread;
        public Thread WaitForBriveDor360TrayLaunchEventThread;
        public Thread WaitForLauncherBringFrontEventThread;
        public Thread WaitForMany2OneCountEventFromServiceThread;
        public Thread WaitForRPCHostAuthEndEventThread;
        public Thread WaitForRPCHostAuthStartEventThread;
        public Thread WaitForRPCVideoChatFromHostEventthread;
        public Thread WaitForReconnectionEndFromServiceThread;
        public Thread WaitForReconnectionFromServiceThread;
        public Thread WaitForReconnectionSuccessfulFromServiceThread;
        public Thread WhiteBoardToolFromServiceThread;
        public Thread WaitForVirtualDriverModifiedThread;
        public Thread WebDashBoardMachineRemovedFromServiceThread;
    }
}
