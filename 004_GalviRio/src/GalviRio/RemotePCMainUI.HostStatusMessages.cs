/*
 * Drives per-host feedback in the main window's host grid and the popups tied to a CoreViewer
 * session. Status and error text on a RemoteHostModel row is set on the WPF dispatcher. Background
 * threads keep re-applying that text in 100 ms polling loops for as long as the host's MachineID
 * sits in displayMsgDic, and removing that key is how other methods end a loop. Login block times
 * become countdown text and are saved to the configuration INI file so their expiry can be checked
 * later. Pipe messages are routed to handlers that tear down session state or open a multi-monitor
 * notice or a whiteboard toolbox per host description, each tracked in a dictionary that its
 * window's Closing handler cleans up.
 */
using System;
using System.Windows;
using System.Resources;
using System.Threading;
using System.ServiceProcess;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps a connection status message on the host's row by polling every 100 ms, up to 50
        /// passes after an initial 100 ms wait, and re-applying the message through
        /// UpdateConnectionStatusMsgHostRow whenever it has become collapsed. It blocks the calling
        /// thread for roughly five seconds, so it belongs on a worker thread. The loop ends early
        /// once the MachineID leaves displayMsgDic or the host shows as offline.
        /// </summary>
        private void RecheckAndUpdateConnectionStatusMsgHostRow(string machineID, string resource_SchedulerId, string message, bool isShowAnimation, bool isRecentlyAccessedGroup, bool isRemoveCancel)
        {
            try
            {
                Thread.Sleep(100);
                int retryCount = 0;
                while (retryCount < 50)
                {
                    // Removing the MachineID from displayMsgDic, as PopulateErrorMsgForHost does,
                    // is the signal that ends this loop; without the key nothing more is
                    // re-applied.
                    if (!GetDisplayMsgDicForHost(machineID))
                    {
                        break;
                    }
                    retryCount++;
                    // The row is looked up again on every pass rather than held, so whichever
                    // model currently represents this machine and scheduler id in the chosen group
                    // is the one updated. A null result just skips the pass.
                    RemoteHostModel hostItem = GetHostToDisplayMessage(machineID, resource_SchedulerId, isRecentlyAccessedGroup);
                    if (hostItem != null)
                    {
                        // An offline host ends the loop at once and leaves the row as it is.
                        if (hostItem.HostStatus == (int)Status.Offline)
                        {
                            break;
                        }
                        // Only a collapsed message is rewritten, so a message that is still
                        // showing is not touched every 100 ms.
                        if (hostItem.ShowDisplayMessage == Visibility.Collapsed)
                        {
                            UpdateConnectionStatusMsgHostRow(hostItem, message, isShowAnimation, isRemoveCancel);
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ RecheckAndUpdateConnectionStatusMsgHostRow : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Clears the status message, cancel button and animation from a row on the UI thread, and
        /// Invoke waits for that to finish before returning. With isShowSelection, the row's action
        /// buttons come back when the row is under the mouse or is the single selected item.
        /// isHideFT then hides the FT button while keeping its layout space, because Hidden
        /// reserves space where Collapsed does not.
        /// </summary>
        private void RemoveDisplayMsgForHost(RemoteHostModel hostItem, bool isShowSelection = false, bool isHideFT = false, bool isShowConnectButton = true)
        {
            Application.Current?.Dispatcher.Invoke(new Action(() => {
                try
                {
                    hostItem.ShowDisplayMessage = Visibility.Collapsed;
                    hostItem.ShowCancelButton = Visibility.Collapsed;
                    // Emptying DisplayMessage as well as collapsing it leaves no stale text behind
                    // if the message is made visible again.
                    hostItem.DisplayMessage = string.Empty;
                    hostItem.ShowAnimation = Visibility.Collapsed;
                    if (isShowSelection)
                    {
                        // With several rows selected, a selected row gets no buttons back unless
                        // the mouse is over it.
                        if (hostItem.IsMouseOver || (hostItem.IsSelected && GetSelectedItemsCount() == 1))
                        {
                            PopuplateButtonsHostGridRow(hostItem, isShowConnectButton);
                            if (isHideFT)
                            {
                                hostItem.ShowFTButton = Visibility.Hidden;
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ RemoveDisplayMsgForHost : " + Ex.ToString());
                }
            }));
        }

        /// <summary>
        /// Marks the host as having a message to keep on screen. The presence of the MachineID key
        /// is the flag, and the stored true value is not read in this file. A second add for the
        /// same MachineID leaves the single entry unchanged.
        /// </summary>
        public void AddDisplayMsgDicForHost(RemoteHostModel hostItem)
        {
            try
            {
                if (!displayMsgDic.ContainsKey(hostItem.MachineID))
                {
                    displayMsgDic.TryAdd(hostItem.MachineID, true);
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ AddDisplayMsgDicForHost : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Unmarks the host, which makes any recheck loop polling this MachineID stop on its next
        /// pass. Removing a key that is absent does nothing.
        /// </summary>
        public void RemoveDisplayMsgDicForHost(RemoteHostModel hostItem)
        {
            try
            {
                if (displayMsgDic.ContainsKey(hostItem.MachineID))
                {
                    bool val;
                    displayMsgDic.TryRemove(hostItem.MachineID, out val);
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ RemoveDisplayMsgDicForHost : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Reports whether the MachineID is flagged in displayMsgDic. An exception is logged and
        /// reported as false, which the recheck loops treat as a stop signal.
        /// </summary>
        public bool GetDisplayMsgDicForHost(string machineID)
        {
            try
            {
                if (displayMsgDic.ContainsKey(machineID))
                {
                    return true;
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ GetDisplayMsgDicForHost : " + Ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Replaces whatever the row shows with an error. The flag is cleared first so a running
        /// status or error loop for this machine stops. The UI thread then collapses the row's
        /// buttons and status parts and clears any old error. ShowErrorForHost runs on its own
        /// thread because it blocks while it keeps the error up. Credentials are cleared on another
        /// thread only when isClearCredentials is set and the row is not in the recently accessed
        /// group.
        /// </summary>
        private void PopulateErrorMsgForHost(RemoteHostModel hostItem, string errorMsg, bool isRecentlyAccessedGroup, bool isClearCredentials = false, int iBlockTime = 0)
        {
            try
            {
                RemoveDisplayMsgDicForHost(hostItem);
                // Invoke is synchronous, so the row is fully cleared before the error thread below
                // is started.
                Application.Current?.Dispatcher.Invoke(new Action(() => {
                    CollapseButtonsInHostGridRow(hostItem);
                    hostItem.ShowDisplayMessage = Visibility.Collapsed;
                    hostItem.ShowCancelButton = Visibility.Collapsed;
                    hostItem.DisplayMessage = string.Empty;
                    hostItem.ShowAnimation = Visibility.Collapsed;
                    ClearErrorForHost(hostItem);
                }));
                (new Thread(() => ShowErrorForHost(hostItem, errorMsg, isRecentlyAccessedGroup, iBlockTime))).Start();
                if (isClearCredentials && !isRecentlyAccessedGroup)
                {
                    (new Thread(() => ClearCredentialsOfHost(hostItem.MachineID, hostItem.HostName))).Start();
                }
                // In the link process, the same text is also shown in a message box through
                // WebLauncher.
                if (WebLauncher.IsLinkProcess)
                {
                    WebLauncher.GetInstance.ShowMessageBox(errorMsg, "");
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ PopulateErrorMsgForHost : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Writes empty BlockTime and StartTime values for the machine. IsBlockTimeExpired treats
        /// an empty value as expired, so this lifts a saved block.
        /// </summary>
        private void ResetBlockTimeDetails(RemoteHostModel hostItem)
        {
            ConfigurationIniFile.GetInstance.Write("BlockTime", "", hostItem.MachineID);
            ConfigurationIniFile.GetInstance.Write("StartTime", "", hostItem.MachineID);
        }
        /// <summary>
        /// Saves a block as its length in seconds plus the local start time formatted as
        /// yyyyMMddHHmmss, both keyed by MachineID, for IsBlockTimeExpired to read back. Failures
        /// go to the console rather than to the log file.
        /// </summary>
        private void SaveBlockTimeDetails(RemoteHostModel hostItem, int iBlockTime)
        {
            try
            {
                DateTime now = DateTime.Now;
                Log.WriteLogFile($"Block time {iBlockTime} Starttime {now}");
                ConfigurationIniFile.GetInstance.Write("BlockTime", iBlockTime.ToString(), hostItem.MachineID);
                ConfigurationIniFile.GetInstance.Write("StartTime", now.ToString("yyyyMMddHHmmss"), hostItem.MachineID);
            }
            catch (Exception Ex)
            {
                Console.WriteLine("CoreViewer Pipe Message : E @ SaveBlockDetails : " + Ex.Message);
            }
        }

        /// <summary>
        /// Decides from the saved BlockTime and StartTime whether the machine's block is over. A
        /// missing, zero, negative or unparseable value, and any exception, all count as expired
        /// and return true. Only while the block is still running does it write the remaining whole
        /// seconds, rounded up, into iTimeRemaining; otherwise the caller's value is left as
        /// passed.
        /// </summary>
        public bool IsBlockTimeExpired(RemoteHostModel hostItem, ref int iTimeRemaining)
        {
            try
            {
                // Both values are read under the machine's MachineID, the same key
                // SaveBlockTimeDetails writes them under.
                string blockTime = ConfigurationIniFile.GetInstance.Read("BlockTime", hostItem.MachineID);
                string startTime = ConfigurationIniFile.GetInstance.Read("StartTime", hostItem.MachineID);
                if (string.IsNullOrEmpty(blockTime) || blockTime == "0" || string.IsNullOrEmpty(startTime))
                {
                    return true;
                }
                if (!int.TryParse(blockTime, out int blockTimeSeconds) || blockTimeSeconds <= 0)
                {
                    return true;
                }
                // These flags tag the parsed value as UTC without shifting its digits. DateTime
                // comparison and subtraction use ticks regardless of Kind, so the saved local
                // clock reading is measured against local DateTime.Now below.
                if (!DateTime.TryParseExact(startTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime parsedStartTimeUtc))
                {
                    return true;
                }
                DateTime expirationTimeUtc = parsedStartTimeUtc.AddSeconds(blockTimeSeconds);
                if (DateTime.Now >= expirationTimeUtc)
                {
                    return true;
                }
                // Example: BlockTime 120 with a stored start 30.4 seconds before now leaves 89.6
                // seconds, so iTimeRemaining becomes 90.
                TimeSpan remainingTime = expirationTimeUtc - DateTime.Now;
                iTimeRemaining = (int)Math.Ceiling(remainingTime.TotalSeconds);
                return false;
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ IsBlockExpired : " + Ex.Message);
                return true;
            }
        }
        /// <summary>
        /// Runs on the worker thread started by PopulateErrorMsgForHost and does nothing for an
        /// empty message. It flags the machine, shows the error, then blocks in
        /// RecheckAndUpdateErrorForHost until that loop ends. Afterwards it unflags the machine,
        /// waits 200 ms and clears the error from the row it finds at that point.
        /// </summary>
        private void ShowErrorForHost(RemoteHostModel hostItem, string errorMsg, bool isRecentlyAccessedGroup, int iBlockTime)
        {
            try
            {
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    // The flag must be set before the loop starts, or the loop's first check would
                    // end it at once.
                    AddDisplayMsgDicForHost(hostItem);
                    UpdateErrorForHost(hostItem, errorMsg);
                    RecheckAndUpdateErrorForHost(hostItem.MachineID, hostItem.ResourceSchedulerUid, errorMsg, isRecentlyAccessedGroup, iBlockTime);
                    RemoveDisplayMsgDicForHost(hostItem);
                    Thread.Sleep(200);
                    // The row is fetched fresh, as in the loops, so the row current after the wait
                    // is the one cleared.
                    RemoteHostModel hostModel = GetHostToDisplayMessage(hostItem.MachineID, hostItem.ResourceSchedulerUid, isRecentlyAccessedGroup);
                    if (hostModel != null)
                    {
                        RemoveErrorMsgForHost(hostModel, true);
                        // When the error was shown outside the recently accessed group, this
                        // machine's row in the recently accessed group is cleared too, if one
                        // exists.
                        if (!isRecentlyAccessedGroup)
                        {
                            RemoteHostModel hostModel2 = GetHostToDisplayMessage(hostItem.MachineID, hostItem.ResourceSchedulerUid, true);
                            if (hostModel2 != null)
                            {
                                RemoveErrorMsgForHost(hostModel2, true);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowErrorForHost : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Shows errorMsg on the row from the UI thread and sets the row height to 70, twice the 35
        /// that ClearErrorForHost restores.
        /// </summary>
        private void UpdateErrorForHost(RemoteHostModel hostItem, string errorMsg)
        {
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    hostItem.ErrorMessage = errorMsg;
                    hostItem.ShowError = Visibility.Visible;
                    hostItem.GridHeight = 70;
                }
                catch (Exception Ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateErrorForHost : " + Ex.ToString());
                }
            }));
        }
        /// <summary>
        /// Hides and empties the error and sets the row height back to 35. It does not move to the
        /// dispatcher itself; both callers in this file run it inside Dispatcher.Invoke.
        /// </summary>
        private void ClearErrorForHost(RemoteHostModel hostItem)
        {
            try
            {
                hostItem.ErrorMessage = string.Empty;
                hostItem.ShowError = Visibility.Collapsed;
                hostItem.GridHeight = 35;
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ClearErrorForHost : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Keeps the error on the row by polling every 100 ms until the MachineID leaves
        /// displayMsgDic, the host is offline or the pass limit is reached. Without a block time
        /// the limit is 100 passes, about 10 seconds. With a block time it is iBlockTime * 10
        /// passes, so ten passes stand for one second and the error lasts about as long as the
        /// block, counting down as it goes.
        /// </summary>
        private void RecheckAndUpdateErrorForHost(string machineID, string resource_SchedulerId, string errorMsg, bool isRecentlyAccessedGroup, int iBlockTime)
        {
            try
            {
                Thread.Sleep(100);
                int LoopCounter = 100;
                if (iBlockTime > 0)
                {
                    // Example: iBlockTime 90 gives 900 passes of 100 ms, roughly 90 seconds.
                    LoopCounter = iBlockTime * 10;
                }
                int retryCount = 0;
                while (retryCount < LoopCounter)
                {
                    if (!GetDisplayMsgDicForHost(machineID))
                    {
                        break;
                    }
                    retryCount++;
                    RemoteHostModel hostItem = GetHostToDisplayMessage(machineID, resource_SchedulerId, isRecentlyAccessedGroup);
                    if (hostItem != null)
                    {
                        if (hostItem.HostStatus == (int)Status.Offline)
                        {
                            break;
                        }
                        if (iBlockTime > 0)
                        {
                            // A collapsed error is put back at once with the current countdown
                            // instead of waiting for the next whole second.
                            if (hostItem.ShowError == Visibility.Collapsed)
                            {
                                // Integer division turns passes into elapsed seconds. With
                                // iBlockTime 90, pass 310 gives 90 - 31 = 59, shown as seconds
                                // text, while pass 300 gives 60, which GetBlockTimeMessage turns
                                // into the one-minute text.
                                string errorMessage = GetBlockTimeMessage(iBlockTime - retryCount / 10);
                                UpdateErrorForHost(hostItem, errorMessage);
                            }
                            else if (retryCount % 10 == 0)
                            {
                                // Every tenth pass, about once a second, the countdown is
                                // recomputed. It is compared with the original errorMsg rather
                                // than with the text on the row, so it is re-applied each second
                                // once it differs from that starting text.
                                string errorMessage = GetBlockTimeMessage(iBlockTime - retryCount / 10);
                                if (errorMessage != errorMsg)
                                {
                                    UpdateErrorForHost(hostItem, errorMessage);
                                }
                            }
                        }
                        else if (hostItem.ShowError == Visibility.Collapsed)
                        {
                            // Without a block time, the fixed message is restored only when the
                            // row's error has been collapsed.
                            UpdateErrorForHost(hostItem, errorMsg);
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ RecheckAndUpdateErrorForHost : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Clears the row's error on the UI thread. With isShowSelection, it restores the action
        /// buttons, including connect, when the row is the single selected item. Unlike
        /// RemoveDisplayMsgForHost, mouse-over alone does not restore them.
        /// </summary>
        private void RemoveErrorMsgForHost(RemoteHostModel hostItem, bool isShowSelection = false)
        {
            Application.Current?.Dispatcher.Invoke(new Action(() => {
                try
                {
                    ClearErrorForHost(hostItem);
                    if (isShowSelection && hostItem.IsSelected && GetSelectedItemsCount() == 1)
                    {
                        PopuplateButtonsHostGridRow(hostItem, true);
                    }
                }
                catch (Exception Ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ RemoveErrorMsgForHost : " + Ex.ToString());
                }
            }));
        }
        /// <summary>
        /// Turns a block error payload into display text. A non-empty errorMsg is read as a count
        /// of seconds, formatted by GetBlockTimeMessage and also written to iBlockTime. An empty
        /// one yields String_InvalidUserPass and leaves iBlockTime unchanged.
        /// </summary>
        private string GetBlockTimeErrorForHost(string errorMsg, ref int iBlockTime)
        {
            string blockTimeErrorMsg = string.Empty;
            try
            {
                int iBlockTimeError = 0;
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    // A payload that is not an integer parses as 0, which gives an empty message
                    // and sets iBlockTime to 0. Example: "45" gives String_TooTofailed, 45 and
                    // String_Seconds, and sets iBlockTime to 45.
                    int.TryParse(errorMsg, out iBlockTimeError);
                    blockTimeErrorMsg = GetBlockTimeMessage(iBlockTimeError);
                    iBlockTime = iBlockTimeError;
                }
                else
                {
                    blockTimeErrorMsg = Properties.strings.String_InvalidUserPass;
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ GetBlockTimeErrorForHost : " + Ex.ToString());
            }
            return blockTimeErrorMsg;
        }
        /// <summary>
        /// Builds the block text from a number of seconds. Whole minutes take priority over
        /// seconds: exactly one minute uses String_FailedAttempts1, and other counts use
        /// String_TooTofailed plus the number and unit. Zero or negative input gives an empty
        /// string. When hostDesc is given, the moment the block ends is also saved under
        /// ConnectAllowTime together with the text.
        /// </summary>
        public string GetBlockTimeMessage(int secs, string hostDesc = "")
        {
            int sec = 0;
            int min = 0;
            string blockMessage = string.Empty;
            try
            {
                // The full count is copied here because secs is reused below to hold minutes, and
                // the allow time needs the original seconds.
                double blockTimeSeconds = Convert.ToDouble(secs.ToString());
                // Example: 150 gives sec 30 and min 2, so the text is String_TooTofailed, 2 and
                // String_Minutes, with the 30 seconds dropped. 45 gives min 0, so the seconds
                // branch builds the text with 45.
                sec = (int)secs % 60;
                secs = (int)secs / 60;
                min = (int)secs % 60;
                if (min > 0)
                {
                    if (min == 1)
                    {
                        blockMessage = Properties.strings.String_FailedAttempts1;
                    }
                    else
                    {
                        blockMessage = Properties.strings.String_TooTofailed + " " + min.ToString() + " " + Properties.strings.String_Minutes;
                    }
                }
                else if (sec > 0)
                {
                    if (sec == 1)
                    {
                        // Exactly one second uses a fixed singular word instead of String_Seconds.
                        blockMessage = Properties.strings.String_TooTofailed + " " + sec.ToString() + " second";
                    }
                    else
                    {
                        blockMessage = Properties.strings.String_TooTofailed + " " + sec.ToString() + " " + Properties.strings.String_Seconds;
                    }
                }
                if (!string.IsNullOrEmpty(hostDesc))
                {
                    // The allow time is the local current time plus the full block. It is stored
                    // as that time's default string form, a pipe, then the message.
                    DateTime startTimeUtc = DateTime.Now;
                    DateTime allowTimeUtc = startTimeUtc.AddSeconds(blockTimeSeconds);
                    // Host descriptions that contain special characters are stored under their
                    // Base64 form instead of the raw text.
                    if (UnicodeConversionUtility.GetInstance.IsSpecialCharacter(hostDesc))
                    {
                        ConfigurationIniFile.GetInstance.Write("ConnectAllowTime", allowTimeUtc.ToString() + "|" + blockMessage.ToString(), UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc));
                    }
                    else
                    {
                        ConfigurationIniFile.GetInstance.Write("ConnectAllowTime", allowTimeUtc.ToString() + "|" + blockMessage.ToString(), hostDesc);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Exception @ GetBlockTimeMessage Parsing [" + e.ToString() + "]");
            }
            return blockMessage;
        }
        /// <summary>
        /// Handles a connection-closed pipe message; a message with no host description is ignored.
        /// </summary>
        private void ProcessCoreViewerConnectionClosedMessage(List<string> receivedCoreViewerMessageList)
        {
            try
            {
                string hostDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                if (!string.IsNullOrEmpty(hostDesc))
                {
                    ProcessCoreViewerConnectionClosed(hostDesc);
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessCoreViewerConnectionClosedMessage : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Tears down the session state kept for the given host description: its CoreViewer popups,
        /// its scheduler connection pool entries and its entries in both active connection lists,
        /// each looked up by that description.
        /// </summary>
        private void ProcessCoreViewerConnectionClosed(string hostDesc)
        {
            try
            {
                CloseAllCoreViewerPipeMsgPopups(hostDesc, false);
                ClearSchedulerConnectionPoolDicWithMachineName(hostDesc);
                RemoveDeatilsFromActiveConnectionListWithMachineName(hostDesc);
                RemoveFromActiveAttendedConnectionListWithSessionID(hostDesc);
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Ex @ ProcessCoreViewerConnectionClosed [" + Ex.ToString() + "]");
            }
        }
        /// <summary>
        /// The third item of the pipe message, when present, carries the monitor count; shorter
        /// messages pass an empty string. The popup runs on a new STA thread, so the pipe handler
        /// returns without waiting through the popup's one-second delay.
        /// </summary>
        private void ProcessMultiMonitorMessage(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
            if (!string.IsNullOrEmpty(hostDesc))
            {
                string numberOfMonitors = receivedCoreViewerMessageList.Count > 2 ? receivedCoreViewerMessageList[2] : string.Empty;
                Thread thread = new Thread(() => ShowMultipleMonitorPopUp(hostDesc, numberOfMonitors));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        /// <summary>
        /// Waits one second, then shows at most one multi-monitor notice per host description. The
        /// window is created, registered in MultiMonitorMsgDic and shown on the UI thread. Its
        /// Closing handler removes the entry, so a later message can open a new notice.
        /// </summary>
        private void ShowMultipleMonitorPopUp(string hostDesc, string numberOfMonitors)
        {
            try
            {
                Thread.Sleep(1000);
                // This check runs on the worker thread before the dispatch, so it skips only hosts
                // whose notice is already registered.
                if (!MultiMonitorMsgDic.ContainsKey(hostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            MultipleMonitorMsg msgPopUp = new MultipleMonitorMsg(hostDesc, numberOfMonitors);
                            IntPtr coreViewerHandle = CommonMethods.GetInstance.GetClassicCoreViewerRunningHandle(hostDesc);
                            MultiMonitorMsgDic.TryAdd(hostDesc, msgPopUp);
                            MultiMonitorMsgDic[hostDesc].Closing += (sender, e) =>
                            {
                                try
                                {
                                    if (MultiMonitorMsgDic.ContainsKey(hostDesc))
                                    {
                                        MultipleMonitorMsg msgPopUpVal;
                                        MultiMonitorMsgDic.TryRemove(hostDesc, out msgPopUpVal);
                                    }
                                }
                                catch (Exception Ex)
                                {
                                    Log.WriteLogFile("E @ ShowMultipleMonitorPopUp Closing : " + Ex.ToString());
                                }
                            };
                            // When a CoreViewer window for the host is found, it becomes the
                            // owner, so the notice centres over it and stays above it as owned
                            // windows do. With no handle, the notice opens at its default
                            // position.
                            if (coreViewerHandle != IntPtr.Zero)
                            {
                                WindowInteropHelper windowInteropHelperObj = new WindowInteropHelper(msgPopUp);
                                windowInteropHelperObj.Owner = coreViewerHandle;
                                msgPopUp.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            }
                            msgPopUp.Show();
                            // Clearing Topmost after Show means the notice is not kept above every
                            // other window.
                            msgPopUp.Topmost = false;
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowMultipleMonitorPopUp 1 : " + Ex.ToString());
                        }
                    }));
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowMultipleMonitorPopUp : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Closes the host's notice on the UI thread. The dictionary entry is removed by the
        /// Closing handler set up in ShowMultipleMonitorPopUp.
        /// </summary>
        private void CloseMultipleMonitorPopUp(string sHostDesc)
        {
            try
            {
                if (MultiMonitorMsgDic.ContainsKey(sHostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            MultiMonitorMsgDic[sHostDesc].Close();
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ 1080 1 : " + Ex.ToString());
                        }
                    }));
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseMultipleMonitorPopUp : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Opens the whiteboard for a pipe request on a new STA thread, so the pipe handler does
        /// not wait on the dispatcher.
        /// </summary>
        private void ProcessWhiteBoardPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc;
            try
            {
                hostDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                if (!string.IsNullOrEmpty(hostDesc))
                {
                    Thread thread = new Thread(() => ShowWhiteBoardPopup(hostDesc));
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Ex@ ProcessWhiteBoardPopupMessage [" + Ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Shows one whiteboard toolbox per host description, first closing any whiteboard error
        /// popup for it. Performance hosts supply OS, machine id and version through the
        /// parameters. For other hosts these are read from the INI under the Base64 host
        /// description. VersionCheckForNewWhiteBoardSupport picks WhiteBoardToolBox or
        /// WhiteBoardToolbar, each tracked in its own dictionary, and a repeat request restores the
        /// open window instead of creating another.
        /// </summary>
        private void ShowWhiteBoardPopup(string hostDesc, bool isPerformanceHost = false, string hostMachineID = "", string hostOS = "", int checkVersion = 0)
        {
            try
            {
                CloseWhiteBoardErrorPopup(hostDesc);
                int iMachineOS = 1;
                // Message support needs IsEnableSuiteWebsocket and a Windows host at version 7689
                // or above. The OS used for this test is the starting value 1, not hostOS.
                bool isHostSupportWhiteboardMsgTo = IsEnableSuiteWebsocket && VersionCheckForHostWhiteBoardMsgSupport(iMachineOS, checkVersion);
                if (!isPerformanceHost)
                {
                    string machineName = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
                    hostOS = ConfigurationIniFile.GetInstance.Read("HostOS", machineName);
                    hostMachineID = ConfigurationIniFile.GetInstance.Read("HostMachineID", machineName);
                    checkVersion = Convert.ToInt32(ConfigurationIniFile.GetInstance.Read("HostVersion", machineName).Replace(".",""));
                    // Hosts that are not performance hosts get no message support, whatever the
                    // check above returned.
                    isHostSupportWhiteboardMsgTo = false;
                }
                // A hostOS that is not an integer sets iMachineOS to 0, because TryParse writes 0
                // on failure, replacing the starting 1.
                int.TryParse(hostOS, out iMachineOS);
                if (VersionCheckForNewWhiteBoardSupport(iMachineOS,checkVersion))
                {
                    // This ContainsKey test runs off the UI thread, and the dictionary entry is
                    // added only inside the dispatched action.
                    if (!NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                    {
                        Application.Current?.Dispatcher.Invoke(new Action(() => {
                            try
                            {
                                WhiteBoardToolBox newObj = new WhiteBoardToolBox(hostDesc, isHostSupportWhiteboardMsgTo, hostMachineID, isPerformanceHost);
                                IntPtr coreViewerHandle = IntPtr.Zero;
                                // The owner handle comes from the performance or the classic
                                // CoreViewer lookup to match the host type. It is captured once so
                                // the Closing handler can refocus that window later.
                                if (isPerformanceHost)
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetPerformanceCoreViewerRunningHandle(hostDesc);
                                }
                                else
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetClassicCoreViewerRunningHandle(hostDesc);
                                }
                                NewWhiteBoardPopupDic.TryAdd(hostDesc, newObj);
                                newObj.Closing += (sender, e) =>
                                {
                                    try
                                    {
                                        if (NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                                        {
                                            // The newer toolbox sends its close message from its
                                            // own Closing handler, which is why
                                            // CloseWhiteBoardPopup only calls Close on it.
                                            newObj.SendWhiteBoardCloseMessage();
                                            WhiteBoardToolBox outObj;
                                            NewWhiteBoardPopupDic.TryRemove(hostDesc, out outObj);
                                            if (coreViewerHandle != IntPtr.Zero)
                                            {
                                                // Focus goes back to the CoreViewer window the
                                                // toolbox was attached to.
                                                SetForegroundWindow(coreViewerHandle);
                                            }                                                                                        
                                        }                                        
                                    }
                                    catch (Exception Ex)
                                    {
                                        Log.WriteLogFile("E @ ShowWhiteBoardPopup - NewWhiteBoard Closing : " + Ex.ToString());
                                    }
                                };
                                if (coreViewerHandle != IntPtr.Zero)
                                {
                                    WindowInteropHelper windowInteropHelperObj = new WindowInteropHelper(newObj);
                                    windowInteropHelperObj.Owner = coreViewerHandle;
                                    newObj.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                }
                                newObj.Show();
                                // Analytics records the launch with an outcome flag: "1" here on
                                // success, and "0" in the catch when creation or display throws.
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.whiteboard_click, GetHosItemWithMachineID(hostMachineID), "0", "1", "Whiteboard Launched Successfully");
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - NewWhiteBoard : " + ex.ToString());
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.whiteboard_click, GetHosItemWithMachineID(hostMachineID), "0","0", "Whiteboard Launch failed");
                            }
                        }));
                    }
                    else
                    {
                        Application.Current?.Dispatcher.Invoke(new Action(() => {
                            try
                            {
                                NewWhiteBoardPopupDic.TryGetValue(hostDesc, out WhiteBoardToolBox existObj);
                                if (existObj != null)
                                {
                                    // An existing toolbox is restored from minimized and
                                    // repositioned with DisplayAtRightCornerBottom instead of a
                                    // second one being opened.
                                    existObj.WindowState = WindowState.Normal;
                                    existObj.DisplayAtRightCornerBottom();
                                }
                            }
                            catch (Exception Ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - NewWhiteBoard WindowState : " + Ex.ToString());
                            }
                        }));
                    }
                }
                else
                {
                    if (!OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                    {
                        Application.Current?.Dispatcher.Invoke(new Action(() => {
                            try
                            {
                                // The older toolbar takes the same arguments. Its Closing handler
                                // removes the entry and refocuses CoreViewer but sends no close
                                // message, and no analytics are recorded for it.
                                WhiteBoardToolbar oldObj = new WhiteBoardToolbar(hostDesc, isHostSupportWhiteboardMsgTo, hostMachineID, isPerformanceHost);
                                IntPtr coreViewerHandle = IntPtr.Zero;
                                if (isPerformanceHost)
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetPerformanceCoreViewerRunningHandle(hostDesc);
                                }
                                else
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetClassicCoreViewerRunningHandle(hostDesc);
                                }
                                OldWhiteBoardPopupDic.TryAdd(hostDesc, oldObj);
                                oldObj.Closing += (sender, e) =>
                                {
                                    try
                                    {
                                        if (OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                                        {
                                            WhiteBoardToolbar outObj;
                                            OldWhiteBoardPopupDic.TryRemove(hostDesc, out outObj);
                                            if (coreViewerHandle != IntPtr.Zero)
                                            {
                                                SetForegroundWindow(coreViewerHandle);
                                            }
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        Log.WriteLogFile("E @ ShowWhiteBoardPopup - NewWhiteBoard Closing : " + Ex.ToString());
                                    }
                                };
                                if (coreViewerHandle != IntPtr.Zero)
                                {
                                    WindowInteropHelper windowInteropHelperObj = new WindowInteropHelper(oldObj);
                                    windowInteropHelperObj.Owner = coreViewerHandle;
                                    oldObj.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                }
                                oldObj.Show();
                            }
                            catch (Exception Ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - OldWhiteBoard : " + Ex.ToString());
                            }
                        }));
                    }
                    else
                    {
                        Application.Current?.Dispatcher.Invoke(new Action(() => {
                            try
                            {
                                OldWhiteBoardPopupDic.TryGetValue(hostDesc, out WhiteBoardToolbar existObj);
                                if (existObj != null)
                                {
                                    existObj.WindowState = WindowState.Normal;
                                    existObj.DisplayAtRightCornerBottom();
                                }
                            }
                            catch (Exception Ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - NewWhiteBoard WindowState : " + Ex.ToString());
                            }
                        }));
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup : " + Ex.ToString());
            }
        }

		/// <summary>
		/// True only for a Windows host whose dot-stripped version number is at least 7689.
		/// </summary>
		private bool VersionCheckForHostWhiteBoardMsgSupport(int hostMachineOS,int hostVersionNumber)
		{
			if (hostMachineOS == (int)MachineOS.WINDOWS)
			{
				if (hostVersionNumber >= 7689)
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Closes the host's whiteboard on the UI thread, checking the older toolbar first, so if
        /// both dictionaries held the host only the older one would close. The older toolbar is
        /// told to send its close message here because its Closing handler does not. The newer
        /// toolbox sends that message itself while closing.
        /// </summary>
        private void CloseWhiteBoardPopup(string hostDesc)
        {
            try
            {
                if (OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            OldWhiteBoardPopupDic[hostDesc].SendWhiteBoardCloseMessage();
                            OldWhiteBoardPopupDic[hostDesc].Close();
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ Close Old WhiteBoardPopup 1 : " + Ex.ToString());
                        }
                    }));
                }
                else if (NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            NewWhiteBoardPopupDic[hostDesc].Close();
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ Close New WhiteBoardPopup 1 : " + Ex.ToString());
                        }
                    }));
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseWhiteBoardPopup : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Blocks interaction on the host's whiteboard while the session reconnects, preferring the
        /// older toolbar when one is registered. A host with no whiteboard is only logged.
        /// </summary>
        private void WBPopUpGoingForReconnection(string hostDesc)
        {
            try
            {
                Log.WriteLogFile("WBPopUpGoingForReconnection - Block Interaction of hostDesc : " + hostDesc);
                if (OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            OldWhiteBoardPopupDic[hostDesc].BlockInteraction();
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("WBPopUpGoingForReconnection : E @ BlockInteraction Old WhiteBoardPopup 1 : " + Ex.ToString());
                        }
                    }));
                }
                else if (NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            NewWhiteBoardPopupDic[hostDesc].BlockInteraction();
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("WBPopUpGoingForReconnection : E @ BlockInteraction New WhiteBoardPopup 1 : " + Ex.ToString());
                        }
                    }));
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("WBPopUpGoingForReconnection : E @ WBPopUpGoingForReconnection : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Re-enables whiteboard interaction after a reconnect, using the same older-then-newer
        /// lookup as WBPopUpGoingForReconnection so the window that was blocked becomes usable
        /// again.
        /// </summary>
        private void WBPopUpReconnectionSuccess(string hostDesc)
        {
            try
            {
                Log.WriteLogFile("WBPopUpReconnectionSuccess - Enable Interaction of hostDesc : " + hostDesc);
                if (OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            OldWhiteBoardPopupDic[hostDesc].EnableInteraction();
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("WBPopUpReconnectionSuccess : E @ EnableInteraction Old WhiteBoardPopup 1 : " + Ex.ToString());
                        }
                    }));
                }
                else if (NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            NewWhiteBoardPopupDic[hostDesc].EnableInteraction();
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("WBPopUpReconnectionSuccess : E @ EnableInteraction New WhiteBoardPopup : " + Ex.ToString());
                        }
                    }));
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("WBPopUpReconnectionSuccess : E @ WBPopUpReconnectionSuccess : " + Ex.ToString());
            }
        }
        /// <summary>
        /// Starts ShowWhiteBoardErrorPopup for the host on a new STA thread; messages without a
        /// host description are ignored.
        /// </summary>
        private void ProcessWhiteBoardErrorPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
            if (!string.IsNullOrEmpty(hostDesc))
            {
                Thread thread = new Thread(() => ShowWhiteBoardErrorPopup(hostDesc, false));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

    }
}
