/*
 * Runs and tracks file transfers between viewer and host, and recovers their socket connections
 * when a transfer loses its network. StartFTV2H and StartFTH2V each run one transfer to completion
 * on the calling thread. Each one resets that transfer index's stop and failure flags in App,
 * marks its connection as needed, runs the engine, then frees the connection and reports the end.
 * Per-index state lives in shared dictionaries keyed by transfer index or connection number, and
 * the getters return false, null or 0 for missing keys. Transfer threads block in
 * CheckForReconnection until InitiateReconnection sets the resume flag again, and they close the
 * app after about 200 seconds without it. The size and time formatters build the progress-bar
 * text, and list reordering runs on the WPF dispatcher.
 */
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using Newtonsoft.Json;
using ObbeZa.Common;
using ObbeZa.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region Multiple Transfer Related

        /// <summary>
        /// Records a transfer index in the set of running jobs; the dictionary serves as a set, so
        /// adding the same index twice keeps one entry.
        /// </summary>
        private void AddtoTotalNumberOfJobs(int index)
        {
            try
            {
                TotalNumberOfJobsDic[index] = true;
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ AddtoTotalNumberOfJobs : " + e.ToString());
            }
        }

        /// <summary>
        /// Removes the index from all three job sets (total, completed, failed), so a finished or
        /// cancelled index leaves no trace in any count.
        /// </summary>
        private void RemovefromTotalNumberOfJobs(int index)
        {
            try
            {
                if (TotalNumberOfJobsDic.ContainsKey(index))
                    TotalNumberOfJobsDic.Remove(index);

                RemovefromTotalNumberOfJobsCompleted(index);
                RemovefromTotalNumberOfJobsFailed(index);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ RemovefromTotalNumberOfJobs : " + e.ToString());
            }
        }

        /// <summary>
        /// Marks an index as completed; like the other job sets, only the key matters and the value
        /// is always true.
        /// </summary>
        private void AddtoTotalNumberOfJobsCompleted(int index)
        {
            try
            {
                TotalNumberOfJobsCompletedDic[index] = true;
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ AddtoTotalNumberOfJobsCompleted : " + e.ToString());
            }
        }

        private void RemovefromTotalNumberOfJobsCompleted(int index)
        {
            try
            {
                if (TotalNumberOfJobsCompletedDic.ContainsKey(index))
                    TotalNumberOfJobsCompletedDic.Remove(index);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ RemovefromTotalNumberOfJobsCompleted : " + e.ToString());
            }
        }

        /// <summary>
        /// Marks an index as failed; an index can sit in both the completed and failed sets,
        /// because nothing here removes it from the other.
        /// </summary>
        private void AddtoTotalNumberOfJobsFailed(int index)
        {
            try
            {
                TotalNumberOfJobsFailedDic[index] = true;
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ AddtoTotalNumberOfJobsFailed : " + e.ToString());
            }
        }

        private void RemovefromTotalNumberOfJobsFailed(int index)
        {
            try
            {
                if (TotalNumberOfJobsFailedDic.ContainsKey(index))
                    TotalNumberOfJobsFailedDic.Remove(index);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ RemovefromTotalNumberOfJobsFailed : " + e.ToString());
            }
        }

        /// <summary>
        /// Moves the progress bar of the given transfer to the top of MultipleFTList; nothing
        /// happens if no bar has that index.
        /// </summary>
        private void BringProgressBarToFirst(int itansferindex)
        {
            try
            {
                // The list is changed inside a dispatcher Invoke so that Remove and Insert run on
                // the UI thread, and the caller waits until both are done.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    var getForMyValue = MultipleFTList.Where(x => x.TransferIndex == itansferindex)?.FirstOrDefault();
                    if (getForMyValue != null)
                    {
                        MultipleFTList.Remove(getForMyValue);
                        MultipleFTList.Insert(0, getForMyValue);
                    }
                });
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ BringProgressBarToFirst : " + e.ToString());
            }
        }

        /// <summary>
        /// On completion, moves a transfer's bar below the bars still running near the top of the
        /// list.
        /// </summary>
        private void PushProgressBarOnComplete(int itansferindex)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ProgressBarViewModel getForMyValue = MultipleFTList.Where(x => x.TransferIndex == itansferindex)?.FirstOrDefault();
                    if (getForMyValue != null)
                    {
                        MultipleFTList.Remove(getForMyValue);
                        // Only the first three positions are checked for running bars. The bar
                        // goes to the first of them that is idle, or to position 3 if all three
                        // are busy, or to the end if the list is shorter. Example: [busy, busy,
                        // idle, X] puts it at 2; [busy, busy, busy, X] puts it at 3; [busy] puts
                        // it at 1.
                        List<ProgressBarViewModel> myTempList = MultipleFTList.ToList();
                        int iMovingBarIndex = myTempList.Count;
                        for (int i = 0; i < myTempList.Count; i++)
                        {
                            if (i == 0 || i == 1 || i == 2)
                            {
                                if (!myTempList[i].IsTransferGoingOn)
                                {
                                    iMovingBarIndex = i;
                                    break;
                                }
                            }
                            else
                            {
                                iMovingBarIndex = i;
                                break;
                            }
                        }
                        MultipleFTList.Insert(iMovingBarIndex, getForMyValue);
                    }
                });
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ PushProgressBarOnComplete : " + e.ToString());
            }
        }



        /// <summary>
        /// Formats a second count as at most two units, dropping the smallest one once hours
        /// appear. Example: 45 gives "45 Seconds", 61 gives "1 Minute 1 Second", and 3725 becomes
        /// 62 minutes and 5 seconds, then 1 hour and 2 minutes, giving "1 Hour 2 Minutes".
        /// </summary>
        public string ConvertTimeForMultiple(Int64 timeValue)
        {
            string ret = string.Empty;
            if (timeValue < 60)
                ret = GetConvertedSeconds(timeValue);
            else
            {
                Int64 iRemainingSeconds = timeValue % 60;
                timeValue /= 60;
                if (timeValue < 60)
                    ret = GetConvertedMinutes(timeValue) + " " + GetConvertedSeconds(iRemainingSeconds);
                else
                {
                    Int64 iRemainingMinutes = timeValue % 60;
                    timeValue /= 60;
                    ret = GetConvertedHours(timeValue) + " " + GetConvertedMinutes(iRemainingMinutes);
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds the unit in singular only for exactly 1, so 0 gives "0 Seconds"; the two helpers
        /// below use the same rule.
        /// </summary>
        private string GetConvertedSeconds(Int64 timeValue)
        {
            string ret = timeValue.ToString() + " ";
            if (timeValue == 1)
                ret += "Second";
            else
                ret += "Seconds";
            return ret;
        }

        private string GetConvertedMinutes(Int64 timeValue)
        {
            string ret = timeValue.ToString() + " ";
            if (timeValue == 1)
                ret += "Minute";
            else
                ret += "Minutes";
            return ret;
        }

        private string GetConvertedHours(Int64 timeValue)
        {
            string ret = timeValue.ToString() + " ";
            if (timeValue == 1)
                ret += "Hour";
            else
                ret += "Hours";
            return ret;
        }


        /// <summary>
        /// Builds text such as "1.5 KB OF 2 MB" from the bytes done and the total. It returns an
        /// empty string when either value is 0 or when the done value exceeds the total.
        /// </summary>
        public string ConvertSizeForMultiple(Int64 currentSize, Int64 originalSize)
        {
            string temp = string.Empty;
            StringBuilder stb = new StringBuilder();

            if (currentSize != 0 && originalSize != 0 && currentSize <= originalSize)
            {
                Int64 backup = currentSize;
                // Each side is scaled on its own, stepping B, KB, MB, GB by 1024 and rounding to
                // two decimals at every step. Example: 1536 gives 1.5 KB; 2097152 gives 2048 KB,
                // then 2 MB. GB is the top unit, so larger values stay in GB.
                if (backup < 1024)
                {
                    stb.Append(backup.ToString() + " B OF ");
                }
                else
                {
                    Decimal convertVal = Convert.ToDecimal(backup);
                    convertVal = Math.Round((convertVal / 1024), 2);
                    if (convertVal < 1024)
                    {
                        // Decimal.ToString uses the current culture, so the decimal separator
                        // follows the user's locale.
                        stb.Append(convertVal.ToString() + " KB OF ");
                    }
                    else
                    {
                        convertVal = Math.Round((convertVal / 1024), 2);
                        if (convertVal < 1024)
                        {
                            stb.Append(convertVal.ToString() + " MB OF ");
                        }
                        else
                        {
                            convertVal = Math.Round((convertVal / 1024), 2);
                            stb.Append(convertVal.ToString() + " GB OF ");
                        }
                    }
                }
                // A total under 1024 ends with " B." including a period; the KB, MB and GB
                // branches add no period.
                Int64 original = originalSize;
                if (original < 1024)
                {
                    stb.Append(original.ToString() + " B.");
                }
                else
                {
                    Decimal convertOri = Convert.ToDecimal(original);
                    convertOri = Math.Round((convertOri / 1024), 2);
                    if (convertOri < 1024)
                    {
                        stb.Append(convertOri.ToString() + " KB");
                    }
                    else
                    {
                        convertOri = Math.Round((convertOri / 1024), 2);
                        if (convertOri < 1024)
                        {
                            stb.Append(convertOri.ToString() + " MB");
                        }
                        else
                        {
                            convertOri = Math.Round((convertOri / 1024), 2);
                            stb.Append(convertOri.ToString() + " GB");
                        }
                    }
                }
            }
            return stb.ToString();
        }

        /// <summary>
        /// Scales one byte count the same way as above. A value under 1024 is returned as bare
        /// digits with no unit, so 512 gives "512" and 2048 gives "2 KB".
        /// </summary>
        public string ConvertSizeForMultiple(Int64 lSize)
        {
            string temp = string.Empty;
            StringBuilder stb = new StringBuilder();

            if (lSize < 1024)
            {
                stb.Append(lSize.ToString());
            }
            else
            {
                Decimal convertOri = Convert.ToDecimal(lSize);
                convertOri = Math.Round((convertOri / 1024), 2);
                if (convertOri < 1024)
                {
                    stb.Append(convertOri.ToString() + " KB");
                }
                else
                {
                    convertOri = Math.Round((convertOri / 1024), 2);
                    if (convertOri < 1024)
                    {
                        stb.Append(convertOri.ToString() + " MB");
                    }
                    else
                    {
                        convertOri = Math.Round((convertOri / 1024), 2);
                        stb.Append(convertOri.ToString() + " GB");
                    }
                }
            }

            return stb.ToString();
        }

        /// <summary>
        /// Appends a line with a 12-hour timestamp, such as "03:07:09 PM: text", to the log box. It
        /// does nothing when multiple transfers are unsupported or the message is null or empty.
        /// </summary>
        public void UpdateMultipleTransferLogsUI(string strMsg)
        {
            if (App.bSupportMultipleFT && !string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    // Invoke blocks the calling transfer thread until the text has been appended
                    // on the UI thread.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(() =>
                    {
                        LogBlock.AppendText(DateTime.Now.ToString("hh:mm:ss tt") + ": " + strMsg + Environment.NewLine);
                    }));
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferLogsUI : " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Drops the per-index throttle first, then App's per-index state. Any failure is swallowed
        /// without logging.
        /// </summary>
        private void ClearAllValuesFromDicAfterTransfer(int index)
        {
            try
            {
                if (throttleDispatcherTimerForProgressSetUIUpdateDic.ContainsKey(index))
                    throttleDispatcherTimerForProgressSetUIUpdateDic.Remove(index);

                App.ClearAllValuesFromDicAfterTransfer(index);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the throttle for an index, creating a 0.5 second one on first use. The lookup
        /// runs outside the lock, and only the store into the dictionary is guarded.
        /// </summary>
        public ThrottleDispatcher GetThrottleDispatcher(int index)
        {
            if (throttleDispatcherTimerForProgressSetUIUpdateDic.ContainsKey(index))
                return throttleDispatcherTimerForProgressSetUIUpdateDic[index];
            else
            {
                ThrottleDispatcher timer = new ThrottleDispatcher(TimeSpan.FromSeconds(0.5));
                lock (_lockObject_throttle)
                {
                    throttleDispatcherTimerForProgressSetUIUpdateDic[index] = timer;
                }
                return timer;
            }
        }

        /// <summary>
        /// Runs one viewer-to-host upload synchronously on the calling thread; cleanup and the end
        /// report follow once DoUpload returns or throws.
        /// </summary>
        private void StartFTV2H(List<FolderItem> V2HSelectedInputList, string leftpath, string rightpath, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            try
            {
                RPCFTLog.WriteLogFile("StartFTV2H : " + itansferindex.ToString());
                // In send-to mode only the popup's progress bar is shown. Otherwise the main
                // window's grid and progress UI are prepared, but only for channel 0.
                if (App.isSendTo)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(() =>
                    {
                        sendToPopup.ShowProgressBar();
                    }));
                }
                else
                {
                    if (channelnumber == 0)
                    {
                        FTGridDisable();
                        OnProgressBarStatusChanged("Start", 0, "0", 0);
                        FTP_Show();
                        UpdateProgress(strings.Text_Acquiringfiledetails, channelnumber);
                        App.previousFile1 = string.Empty;
                        App.previousFile2 = string.Empty;
                    }
                }

                // Clears every stop, abort and failure flag for this index before starting, so
                // flags left by an earlier transfer with the same index cannot end this one at
                // once.
                App.abortInsufficientSpaceDic[itansferindex] = false;
                App.abortFTDic[itansferindex] = false;
                App.stopFTDic[itansferindex] = false;
                App.H2VStopDic[itansferindex] = false;
                App.V2HDestPerIssueDic[itansferindex] = false;
                App.V2HPartialTransferFailureDic[itansferindex] = false;
                App.V2HReadFailureDic[itansferindex] = false;
                App.FileNotExistDic[itansferindex] = false;

                // Marks the index as an upload in progress and marks connection con1 as needed;
                // both flags are cleared again after the transfer.
                ViewerToHostDic[itansferindex] = true;
                Flag_NeedWebSockDic[con1] = true;

                CArchiveList m_InputList = new CArchiveList();

                // The list holds only path strings, so a folder is told apart only by the appended
                // backslash; for example, folder C:\Data is added as C:\Data\.
                V2HSelectedInputList.ForEach(Item =>
                {
                    if (Item.isFolder)
                    {
                        string downloadfile = Item.Path + @"\";
                        m_InputList.add(downloadfile);
                    }
                    else
                        m_InputList.add(Item.Path);
                });

                // Checks UDP on con1 through App. For con2, the UDP-connection flag is set only
                // when App reports UDP enabled, and never cleared here.
                App.CheckIsEnableUdpConnection(con1);

                if (App.GetIsEnableUdpConnection(con2))
                    App.IsUdpConnectionDic[con2] = true;

                // The inner catch keeps an engine failure from skipping the release of the
                // connection flags below.
                try
                {
                    FileTransferV2H ft = new FileTransferV2H(this);
                    ft.DoUpload(m_InputList, leftpath, rightpath, itansferindex, channelnumber, con1, con2, bUDPtransfer);
                    if (ft != null)
                        ft.Dispose();

                    RPCFTLog.WriteLogFile("EndFTV2H : " + itansferindex.ToString());
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("E @ StartFTV2H DoUpload : " + e.ToString());
                }

                // Marks con1's WebSocket and UDP socket as free and clears the need flag, so the
                // connection can serve another transfer.
                ViewerToHostDic[itansferindex] = false;
                App.IsWebSocketFreeDic[con1] = true;
                App.IsUdpSocketFreeDic[con1] = true;
                Flag_NeedWebSockDic[con1] = false;

                UpdateMultipleTransferChannel(channelnumber);

                // In send-to mode the popup gets a stopped or success status, chosen by the stop
                // flag the engine may have set for this index.
                if (App.isSendTo)
                {
                    if (App.stopFTDic[itansferindex])
                    {
                        sendToPopup.UpdateStatusText(5, 0);
                        RPCFTLog.WriteLogFile(string.Format("SendTo -> File Transfer aborted [itansferindex : {0}]", itansferindex));
                    }

                    else
                    {
                        // On success both the path and the name on the bar are replaced with the
                        // all-files-sent text; the property change runs on the UI thread.
                        var getForMyValue = MultipleFTList.Where(x => x.TransferIndex == itansferindex)?.FirstOrDefault();
                        if (getForMyValue != null)
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(() =>
                            {
                                getForMyValue.ProgressBarDisplayFilePath = strings.String_SuccessfullySentAllFiles;
                                getForMyValue.DisplayName = strings.String_SuccessfullySentAllFiles;
                            }));
                        sendToPopup.UpdateStatusText(4, 0);
                        RPCFTLog.WriteLogFile(string.Format("SendTo -> File Transfer successfully completed [itansferindex : {0}]", itansferindex));
                    }
                }

                UpdateMultipleTransferEnd(itansferindex);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ StartFTV2H : " + e.ToString());
            }
        }

        /// <summary>
        /// Runs one host-to-viewer download synchronously. It follows the same flag, socket and
        /// end-report order as StartFTV2H, but has no send-to branch and does not reset the
        /// V2H-only flags.
        /// </summary>
        private void StartFTH2V(List<FolderItem> H2VSelectedInputList, string leftpath, string rightpath, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            try
            {
                RPCFTLog.WriteLogFile("StartFTH2V : " + itansferindex.ToString());
                if (channelnumber == 0)
                {
                    FTGridDisable();
                    OnProgressBarStatusChanged("Start", 0, "0", 0);
                    FTP_Show();
                    UpdateProgress(strings.Text_Acquiringfiledetails, channelnumber);
                    App.previousFile1 = string.Empty;
                    App.previousFile2 = string.Empty;
                }

                App.abortInsufficientSpaceDic[itansferindex] = false;
                App.abortFTDic[itansferindex] = false;
                App.stopFTDic[itansferindex] = false;
                App.H2VStopDic[itansferindex] = false;
                App.H2VPartialTransferFailureDic[itansferindex] = false;

                Flag_NeedWebSockDic[con1] = true;
                HostToViewerDic[itansferindex] = true;

                CArchiveList m_InputList = new CArchiveList();

                H2VSelectedInputList.ForEach(Item =>
                {
                    if (Item.isFolder)
                    {
                        string downloadfile = Item.Path + @"\";
                        m_InputList.add(downloadfile);
                    }
                    else
                        m_InputList.add(Item.Path);
                });

                App.CheckIsEnableUdpConnection(con1);

                if (App.GetIsEnableUdpConnection(con2))
                    App.IsUdpConnectionDic[con2] = true;

                // After the download, the local pane is listed again so received files show up.
                // For channel 0 the panels and refresh buttons accept mouse input again.
                try
                {
                    FileTransferH2V ft = new FileTransferH2V(this);
                    ft.DoDownload(m_InputList, leftpath, rightpath, itansferindex, channelnumber, con1, con2, bUDPtransfer);
                    RPCFTLog.WriteLogFile("EndFTH2V : " + itansferindex.ToString());

                    LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);

                    if (channelnumber == 0)
                    {
                        UpdateButtonVisibility();
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                        {
                            LeftTopPanel.IsHitTestVisible = true;
                            RightTopPanel.IsHitTestVisible = true;
                            LocalRefresh.IsHitTestVisible = true;
                            RemoteRefresh.IsHitTestVisible = true;
                            RightFolderListing.IsHitTestVisible = true;
                            LeftFolderListing.IsHitTestVisible = true;
                        });
                    }
                }
                catch (Exception e)
                {
                    UpdateProgress("File transfer Disconnected", channelnumber);
                    RPCFTLog.WriteLogFile("FT exception " + e.ToString());
                }

                HostToViewerDic[itansferindex] = false;
                App.IsWebSocketFreeDic[con1] = true;
                App.IsUdpSocketFreeDic[con1] = true;

                Flag_NeedWebSockDic[con1] = false;

                UpdateMultipleTransferChannel(channelnumber);
                UpdateMultipleTransferEnd(itansferindex);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ StartFTH2V : " + e.ToString());
            }
        }

        #endregion

        #region Reconnection Related

        /// <summary>
        /// Blocks the calling transfer thread until InitiateReconnection or other code marks
        /// connection con as resumable again.
        /// </summary>
        public void CheckForReconnection(string sMsg, int con)
        {
            try
            {
                int count = 0;
                while (!GetResumeTransfer(con))
                {
                    // Logs once on the first pass and then every 50th pass, which is about every 5
                    // seconds at 100 ms per pass.
                    count++;

                    if (count == 1)
                        RPCFTLog.WriteLogFile(con.ToString() + @" ->  Waiting For Retry Start - " + sMsg);
                    else if (count % 50 == 0)
                        RPCFTLog.WriteLogFile(con.ToString() + @" ->  Waiting For Retry - " + sMsg);

                    // After 2001 passes of 100 ms, about 200 seconds, it stops waiting and shuts
                    // the whole application down through CloseFTforStuckState.
                    if (count > 2000)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + @" ->  Waiting For Retry End - " + sMsg);
                        try
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + @" ->  File transfer aborted due to network disconnection Popup @ : " + sMsg);
                            CloseFTforStuckState();
                            RPCFTLog.WriteLogFile(con.ToString() + @" ->  File transfer aborted due to network disconnection Popup 1 @ : " + sMsg);
                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("E @ CloseFTforStuckState 1 : " + e.ToString());
                        }
                        break;
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ CheckForReconnection : " + e.ToString());
            }
        }

        /// <summary>
        /// Shows the connection-failed message, then ends the process. The flag is set here and
        /// never cleared, so any later caller only logs.
        /// </summary>
        public void CloseFTforStuckState()
        {
            try
            {
                if (bIsFTStuckPopupOpen)
                    RPCFTLog.WriteLogFile("CloseFTforStuckState FT Stuck Popup Already Open");
                else
                {
                    bIsFTStuckPopupOpen = true;
                    // Invoke runs the message box on the UI thread and holds the calling thread
                    // until the box is closed and shutdown starts.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                    {
                        try
                        {
                            // The second ShowMsgBox argument is 1 for the de-DE culture and 0 for
                            // all others.
                            if (CultureInfo.CurrentCulture.Name == "de-DE")
                                CommonUtilityFunctions.ShowMsgBox(this, strings.Text_Connectionfailedtryagain, 1, string.Format(strings.RemotePCHeader, ProductInfo.Name));
                            else
                                CommonUtilityFunctions.ShowMsgBox(this, strings.Text_Connectionfailedtryagain, 0, string.Format(strings.RemotePCHeader, ProductInfo.Name));

                            // In send-to mode the popup's JSON file is deleted before exit,
                            // because the process does not get past the lines below.
                            if (App.isSendTo && sendToPopup != null)
                            {
                                RPCFTLog.WriteLogFile("ShowConnectionFailedTryAgainPopup -> App is SendTo. Force deleting JSON before exit.");
                                sendToPopup.DeleteJsonFile();
                            }

                            // Shutdown is followed by Kill, so the process ends even if shutdown
                            // leaves threads running.
                            System.Windows.Application.Current.Shutdown();
                            Process.GetCurrentProcess().Kill();
                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("E @ CloseFTforStuckState : " + e.ToString());
                        }
                    });
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ CloseFTforStuckState : " + e.ToString());
            }
        }

        /// <summary>
        /// Handles a socket failure on connection con. It either rebuilds just that connection or
        /// tears everything down and starts a full reconnection. The lock lets only one failure be
        /// handled at a time.
        /// </summary>
        public void InitiateReconnection(string sMsg, int con, string sEx)
        {
            lock (_lockReconnectionObject)
            {
                try
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> E @ " + sMsg + " : " + sEx.ToString());
                    // Clearing the resume flag first makes every transfer on this connection wait
                    // in CheckForReconnection until recovery succeeds.
                    SetResumeTransfer(con, false);

                    bool bReconnectthissocket = false;
                    // Single-connection recovery is tried only for a connection other than 0,
                    // while socket 1 is still connected and the proxy answers a ping.
                    if (con != 0 && SocketCommunication.GetInstance.CheckIfSock1Connected())
                    {
                        try
                        {
                            string proxyNameforHost = App.proxy;
                            // For connType 1 or 3 with no proxy set, the proxy is read from
                            // RPCSettings.ini under HostBestProxy1, then HostBestProxy. Anything
                            // from the last colon on is cut, so "proxy:443" becomes "proxy". A
                            // colon at position 0 or no colon leaves the text unchanged.
                            if ((App.connType == 1 || App.connType == 3) && string.IsNullOrEmpty(proxyNameforHost))
                            {
                                IniFile ini = new IniFile("RPCSettings.ini");
                                proxyNameforHost = ini.Read("HostBestProxy1", App.hostMacID);
                                if (string.IsNullOrEmpty(proxyNameforHost))
                                    proxyNameforHost = ini.Read("HostBestProxy", App.hostMacID);
                                int lport1 = proxyNameforHost.LastIndexOf(":");
                                if (lport1 > 0)
                                    proxyNameforHost = proxyNameforHost.Substring(0, lport1);
                            }

                            bool bCanPingProxy = App.PingHost(proxyNameforHost);

                            RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateReconnection Ping to Proxy : " + proxyNameforHost + " is " + bCanPingProxy.ToString());
                            if (bCanPingProxy)
                                bReconnectthissocket = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Without multiple-transfer support, every failure takes the full reconnection
                    // path below.
                    if (!App.bSupportMultipleFT)
                    {
                        bReconnectthissocket = false;
                        RPCFTLog.WriteLogFile(con.ToString() + " -> Reconnect all sockets for Host doesn't support Multiple FT");
                    }

                    RPCFTLog.WriteLogFile(con.ToString() + " -> bReconnectthissocket : " + bReconnectthissocket.ToString());
                    
                    if (bReconnectthissocket)
                    {
                        // Closes and removes this connection's engine, then checks the connection
                        // again and resumes waiting transfers only if that check returns true. If
                        // con has no entry, resume stays false and the waiters run out after about
                        // 200 seconds.
                        if (ViewerMainClassDic.ContainsKey(con))
                        {
                            ViewerMainClassDic[con].CloseAllSockets();
                            try
                            {
                                ViewerMainClassDic.Remove(con);
                            }
                            catch (Exception) { }
                            if (CheckForSocketConnection(con, true))
                                SetResumeTransfer(con, true);
                            RPCFTLog.WriteLogFile(con.ToString() + " -> startresumefunctionality : " + GetResumeTransfer(con).ToString());
                        }
                    }
                    else
                    {
                        // Full recovery closes all sockets, switches connType to 4 and marks the
                        // connection as not established, while proxyretrycount rises with each
                        // such attempt.
                        lanConnectionType = LanConnectionType.none;
                        CloseAllSockets();
                        App.suiteLaunch = true;
                        App.connType = 4;
                        bFirstConnection = false;
                        proxyretrycount++;
                        Connectionestablished = false;

                        // A new reconnection thread starts only while the field is null; this
                        // method never clears it, so later failures only log.
                        if (SuiteReconnectionThread == null)
                        {
                            UpdateMultipleTransferLogsUI("Reconnecting to remote computer");
                            RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateReconnection Suite Reconnection...");

                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateReconnection Suite Reconnection Ignore");
                    }
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("E @ InitiateReconnection : " + e.ToString());
                }
            }
        }

        /// <summary>
        /// The sockets closed depend on connType: LAN sockets for 1 and 3, the two WebSockets for
        /// 2, 4 and 6. Every per-connection engine is disposed for any type.
        /// </summary>
        private void CloseAllSockets()
        {
            try
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    CloseLanServerIfRunning();
                    CloseLanMainSocketIfRunning();
                    CloseLanServerIfRunning();
                    CloseLANStringSocketIfRunning();
                    CloseLANDualSocketIfRunning();
                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                {
                    // Each WebSocket field is set to null after closing, so later null checks
                    // treat it as gone.
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                        webSock = null;
                    }
                    if (webSock2 != null)
                    {
                        webSock2.CloseConnection();
                        webSock2 = null;
                    }
                }
                ClearViewerMainClassDic();
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ CloseAllSockets : " + e.ToString());
            }
        }

        /// <summary>
        /// Iterates over a copy of the keys because entries are removed from the dictionary during
        /// the loop. Each engine found is closed and disposed, and the final Clear also drops keys
        /// whose value was null.
        /// </summary>
        private void ClearViewerMainClassDic()
        {
            try
            {
                ViewerMainClassDic.Keys.ToList().ForEach(key =>
                {
                    ViewerMainClass obj;
                    ViewerMainClassDic.TryGetValue(key, out obj);
                    if (obj != null)
                    {
                        ViewerMainClassDic.Remove(key);
                        obj.CloseAllSockets();
                        obj.Dispose();
                    }
                });

                ViewerMainClassDic.Clear();
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ ClearViewerMainClassDic : " + e.ToString());
            }
        }

        /// <summary>
        /// Rechecks connections 3 to 8 that a transfer has marked as needed; 4, 6 and 8 are checked
        /// only when VersionCheckForDualEngine returns 0 or more.
        /// </summary>
        private void InitiateReconnectionForMultipleSocketConnection()
        {
            try
            {
                bool bIsDualSupported = VersionCheckForDualEngine() >= 0;
                if (GetFlag_NeedWebSock(3))
                    CheckForSocketConnection(3, false);
                if (bIsDualSupported && GetFlag_NeedWebSock(4))
                    CheckForSocketConnection(4, false);

                if (GetFlag_NeedWebSock(5))
                    CheckForSocketConnection(5, false);
                if (bIsDualSupported && GetFlag_NeedWebSock(6))
                    CheckForSocketConnection(6, false);

                if (GetFlag_NeedWebSock(7))
                    CheckForSocketConnection(7, false);
                if (bIsDualSupported && GetFlag_NeedWebSock(8))
                    CheckForSocketConnection(8, false);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ InitiateReconnectionForMultipleSocketConnection : " + e.ToString());
            }
        }

        #endregion

        #region Get Dictionary Values

        /// <summary>
        /// Each getter below returns false, null or 0 for an index never stored, so callers can ask
        /// about any index without a key check.
        /// </summary>
        public bool GetViewerToHost(int index)
        {
            return ((ViewerToHostDic.ContainsKey(index) && ViewerToHostDic[index])) ? true : false;
        }

        public bool GetHostToViewer(int index)
        {
            return ((HostToViewerDic.ContainsKey(index) && HostToViewerDic[index])) ? true : false;
        }

        public bool GetViewerToHostDual(int index)
        {
            return ((ViewerToHostDualDic.ContainsKey(index) && ViewerToHostDualDic[index])) ? true : false;
        }

        public bool GetHostToViewerDual(int index)
        {
            return ((HostToViewerDualDic.ContainsKey(index) && HostToViewerDualDic[index])) ? true : false;
        }

        public Thread GetViewerTohostThread(int index)
        {
            if (ViewerTohostThreadDic.ContainsKey(index))
                return ViewerTohostThreadDic[index];
            return null;
        }

        public Thread GetHostToViewerThread(int index)
        {
            if (HostToViewerThreadDic.ContainsKey(index))
                return HostToViewerThreadDic[index];
            return null;
        }

        public long GetTotalBackupSetSize(int index)
        {
            if (TotalBackupSetSizeDic.ContainsKey(index))
                return TotalBackupSetSizeDic[index];
            return 0;
        }

        public long GetTotalBackupFileCount(int index)
        {
            if (TotalBackupFileCountDic.ContainsKey(index))
                return TotalBackupFileCountDic[index];
            return 0;
        }

        public long GetCurrentBackupFileCount(int index)
        {
            if (CurrentBackupFileCountDic.ContainsKey(index))
                return CurrentBackupFileCountDic[index];
            return 0;
        }

        public long GetCurrentBackedUpSize(int index)
        {
            if (CurrentBackedUpSizeDic.ContainsKey(index))
                return CurrentBackedUpSizeDic[index];
            return 0;
        }

        public long GetRemainingTime(int index)
        {
            if (RemainingTimeDic.ContainsKey(index))
                return RemainingTimeDic[index];
            return 0;
        }

        public bool GetFlag_NeedWebSock(int index)
        {
            return ((Flag_NeedWebSockDic.ContainsKey(index) && Flag_NeedWebSockDic[index])) ? true : false;
        }

        #endregion

        #region  Dual Engine Related

        /// <summary>
        /// Sets the shared Flag_NeedWebSock2, the need flag for con, and the upload or download
        /// dual flag for the transfer index, all to the same value.
        /// </summary>
        public void UpdateDualEngineSocketFlags(int itansferindex, int con, bool value, bool v2h)
        {
            Flag_NeedWebSock2 = value;
            Flag_NeedWebSockDic[con] = value;
            if (v2h)
                ViewerToHostDualDic[itansferindex] = value;
            else
                HostToViewerDualDic[itansferindex] = value;
        }

        /// <summary>
        /// Makes sure a second connection, con2, exists for a transfer. Channel 0 uses the main
        /// window's webSock2, and other channels go through CheckForSocketConnection.
        /// </summary>
        public void CheckForDualEngineSocketConnection(int itansferindex, int con1, int con2)
        {
            if (GetChannelWithIndex(itansferindex) == 0)
            {
                // Only for connType 2 or 4, when con2 is not on UDP and webSock2 is missing or
                // disconnected, the single byte 231 is sent over con1 before the secondary TCP
                // connection starts.
                if ((App.connType == 2 || App.connType == 4) && !App.GetIsUdpConnection(con2) && (webSock2 == null || (webSock2 != null && !webSock2.isConnected)))
                {
                    byte[] arr = new byte[1];
                    arr[0] = 231;
                    SocketCommunication.GetInstance.Send(arr, 1, con1, false);
                    StartParallel_SecTCPConnection();
                }
            }
            else
            {
                // For connType 1 or 3 con2 is always checked; for 2, 4 or 6 it is skipped while
                // con2 is on UDP, and any other connType does nothing.
                if (App.connType == 1 || App.connType == 3)
                    CheckForSocketConnection(con2, false);
                else if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                {
                    if (!App.GetIsUdpConnection(con2))
                        CheckForSocketConnection(con2, false);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Listens on a named system event for this channel and stops the matching transfer's
        /// progress bar each time the event is signalled; it runs until its thread is aborted.
        /// </summary>
        private void StopFileTransferEvent(int ichannelnumber)
        {
            int count = 0;
            EventWaitHandle WaitForWindowCloseEvent = null;
            while (true)
            {
                try
                {
                    // The event name joins the stop-event prefix, App.uniqueid and the channel
                    // number, so each channel of each instance has its own event.
                    WaitForWindowCloseEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_STOP_FT + App.uniqueid + "_" + ichannelnumber.ToString());
                    while (true)
                    {
                        try
                        {
                            // The event is manual-reset, so Reset is needed after each wake-up;
                            // without it, WaitOne would return at once on every later pass.
                            WaitForWindowCloseEvent.WaitOne();
                            WaitForWindowCloseEvent.Reset();

                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // The channel is mapped to its current transfer index at signal
                                // time, so the stop applies to whatever transfer holds the channel
                                // then.
                                StopFileTransferProgressbar(GetIndexWithChannel(ichannelnumber));
                            }
                            ));
                        }
                        catch (ThreadAbortException) { WaitForWindowCloseEvent.Close(); return; }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("StopFileTransferEvent : Exception at StopFileTransferEvent: " + e.Message);
                        }
                    }
                }
                catch (ThreadAbortException) { break; }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    count++;
                    RPCFTLog.WriteLogFile("StopFileTransferEvent : Exception while creating  event (" + count + ") at WaitForWindowCloseEvent: " + e.Message);
                    if (count < 5)
                        continue;
                    else break;
                }
            }
        }

        #endregion
    }
}
