/*
 * Manages the file-transfer window's queue of transfers and the UDP sockets that can carry the
 * session. Each transfer request becomes a ProgressBarViewModel row in MultipleFTList. A request
 * that gets a channel from IsAnyChannelFree is started on its own STA thread by
 * StartV2HOrH2VTransfer; one without a channel is shown as awaiting and put into
 * MultipleTransferQue. The cancel and host-stop paths remove the row, the queued message and the
 * job count together. Channels 3, 5 and 7 are claimed and released through three shared free
 * flags, and 0 stands for the only channel when multiple transfers are off. For UDP,
 * SendUDPLocalPairInfo creates a socket and sends its local pair info over webSock, and
 * StartUDPConnection takes the remote pair info and starts WaitForUdpConnection, which connects,
 * hands the socket to SocketCommunication, sets per-connection flags in App and starts a
 * keep-alive thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using ObbeZa.Common;
using GongSolutions.Wpf.DragDrop;
using System.Security;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Builds the progress row for one transfer request and either shows it as running on the
        /// given channel or, when bstarttransfer is false, shows it as awaiting and enqueues the
        /// request in MultipleTransferQue. Any exception is logged and swallowed, so the caller
        /// gets no signal that the row was not added.
        /// </summary>
        private void PopulateNewProgressBarViewModel(int channelnumber, MultipleSelectedJson sTransferMsg, int itansferindex, bool bstarttransfer)
        {
            ProgressBarViewModel SelectedProgressBarViewModel;
            try
            {
                SelectedProgressBarViewModel = new ProgressBarViewModel();
                SelectedProgressBarViewModel.TransferIndex = itansferindex;
                // The same label is used for ProgressBarDisplayFilePath, DisplayName and every log
                // line below, so the row and the log always name the transfer the same way.
                string ProgressBarDisplayFilePath = string.Empty;
                //if single file
                if (sTransferMsg.SelectedInputList.Count == 1)
                {
                    ProgressBarDisplayFilePath = sTransferMsg.SelectedInputList[0].DisplayName;
                    SelectedProgressBarViewModel.IsSingleSelectedItemFolder = sTransferMsg.SelectedInputList[0].isFolder;
                }
                else//multiple files
                {
                    // For a multi-item selection the label is a count, not a name; for example 2
                    // folders and 3 files give "2 Folders, 3 Files".
                    long nfolders = sTransferMsg.SelectedInputList.Where(x => x.isFolder == true).Count();
                    long nfiles = sTransferMsg.SelectedInputList.Where(x => x.isFolder == false).Count();
                    ProgressBarDisplayFilePath = GetTransferInfoNameWithFolderAndFileCount(nfolders, nfiles);
                }
                SelectedProgressBarViewModel.ProgressBarDisplayFilePath = ProgressBarDisplayFilePath;
                SelectedProgressBarViewModel.DisplayName = ProgressBarDisplayFilePath;
                SelectedProgressBarViewModel.ProgressBarDisplayStatus = Properties.strings.String_Awaiting;
                SelectedProgressBarViewModel.NumberOfSelectedItems = sTransferMsg.SelectedInputList.Count;
                SelectedProgressBarViewModel.TransferType = sTransferMsg.TransferType;
                SelectedProgressBarViewModel.LocalPath = sTransferMsg.LeftPath;
                SelectedProgressBarViewModel.RemotePath = sTransferMsg.RightPath;

                // A drag-and-drop request gets an extra "Dropped" log line before the usual
                // awaiting line. Transfer types other than "v2h" and "h2v" get neither line.
                if (sTransferMsg.DragnDrop)
                {
                    if (sTransferMsg.TransferType == "v2h")
                    {
                        UpdateMultipleTransferLogsUI(ProgressBarDisplayFilePath + " Dropped to remote computer");
                    }
                    else if (sTransferMsg.TransferType == "h2v")
                    {
                        UpdateMultipleTransferLogsUI(ProgressBarDisplayFilePath + " Dropped from remote to local");
                    }
                }

                if (sTransferMsg.TransferType == "v2h")
                {
                    UpdateMultipleTransferLogsUI(ProgressBarDisplayFilePath + " transfer of selected items from local to remote is in awaiting");
                }
                else if (sTransferMsg.TransferType == "h2v")
                {
                    UpdateMultipleTransferLogsUI(ProgressBarDisplayFilePath + " transfer of selected items from remote to local is in awaiting");
                }
                   
                //if start transfer
                if (bstarttransfer)
                {
                    SelectedProgressBarViewModel.ChannelNumber = channelnumber;
                    SelectedProgressBarViewModel.IsTransferGoingOn = true;
                    SelectedProgressBarViewModel.ProgressBarCancelToolTip = "Cancel";

                    // Dispatcher.Invoke runs the change synchronously on the UI thread, so the row
                    // is in MultipleFTList before this method returns, even when it is called from
                    // a worker thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // In send-to mode the popup is pointed at the same view model object, so
                        // it shows the same progress as the main list.
                        if (App.isSendTo)
                        {
                            if (sendToPopup != null)
                            {
                                sendToPopup.ProgressBarVM = SelectedProgressBarViewModel;
                            }
                            RPCFTLog.WriteLogFile("SendTo -> Adding To ProgressBar ViewModel : " + itansferindex.ToString());
                        }
                        MultipleFTList.Add(SelectedProgressBarViewModel);
                        RPCFTLog.WriteLogFile("MultipleFTList : " + itansferindex.ToString());
                    });
                }
                else//awaiting transfers
                {
                    // The row is added and the message is queued in one dispatcher call, so the
                    // row and the queue entry appear together. UpdateItemOnCanceled later removes
                    // both by TransferIndex.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MultipleFTList.Add(SelectedProgressBarViewModel);
                        MultipleTransferQue.GetInstance.AddMessage(sTransferMsg);
                        RPCFTLog.WriteLogFile("AddMessage : " + itansferindex.ToString());
                    });
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ PopulateNewProgressBarViewModel : " + e.ToString());
            }
        }


        /// <summary>
        /// Builds a label such as "1 Folder, 4 Files", using singular words only for a count of
        /// exactly 1. A zero count drops that part, so (3, 0) gives "3 Folders" and (0, 0) gives an
        /// empty string.
        /// </summary>
        private string GetTransferInfoNameWithFolderAndFileCount(long nfolders, long nfiles)
        {
            string displayInfo = string.Empty;
            try
            {
                string folderend = "Folders";
                string fileend = "Files";
                if (nfolders == 1)
                {
                    folderend = "Folder";
                }
                if (nfiles == 1)
                {
                    fileend = "File";
                }

                if (nfolders > 0)
                {
                    if (nfiles > 0)
                    {
                        displayInfo = nfolders.ToString() + " " + folderend + ", " + nfiles.ToString() + " " + fileend;
                    }
                    else
                    {
                        displayInfo = nfolders.ToString() + " " + folderend;
                    }
                }
                else
                {
                    if (nfiles > 0)
                    {
                        displayInfo = nfiles.ToString() + " " + fileend;
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ GetTransferInfoNameWithFolderAndFileCount : " + e.ToString());
            }
            return displayInfo;
        }

        /// <summary>
        /// Starts the actual transfer on a new STA thread stored in ViewerTohostThreadDic or
        /// HostToViewerThreadDic under the transfer index. Any thread already stored at that index
        /// is replaced in the dictionary, not stopped. Types other than "v2h" and "h2v" start
        /// nothing.
        /// </summary>
        private void StartV2HOrH2VTransfer(int channelnumber, int con1, int con2, MultipleSelectedJson sTransferMsg, int itansferindex, bool bUDPtransfer)
        {
            try
            {
                if (App.bSupportMultipleFT)
                {
                    // With multiple transfers on, the row for this index is moved to the front of
                    // the list before the thread starts.
                    BringProgressBarToFirst(itansferindex);
                }

                if (sTransferMsg.TransferType == "v2h")
                {
                    // The lambda captures sTransferMsg and the connection numbers, so the worker
                    // reads the selected items and paths from the same message object that was
                    // passed in.
                    ViewerTohostThreadDic[itansferindex] = new Thread(() =>
                    {
                        StartFTV2H(sTransferMsg.SelectedInputList, sTransferMsg.LeftPath, sTransferMsg.RightPath,
                                                            itansferindex, channelnumber, con1, con2, bUDPtransfer);
                    });
                    ViewerTohostThreadDic[itansferindex].SetApartmentState(ApartmentState.STA);
                    ViewerTohostThreadDic[itansferindex].Start();
                }
                else if (sTransferMsg.TransferType == "h2v")
                {
                    HostToViewerThreadDic[itansferindex] = new Thread(() =>
                    {
                        StartFTH2V(sTransferMsg.SelectedInputList, sTransferMsg.LeftPath, sTransferMsg.RightPath,
                                                            itansferindex, channelnumber, con1, con2, bUDPtransfer);
                    });
                    HostToViewerThreadDic[itansferindex].SetApartmentState(ApartmentState.STA);
                    HostToViewerThreadDic[itansferindex].Start();
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ StartV2HOrH2VTransfer : " + e.ToString());
            }
        }

        /// <summary>
        /// Claims a channel for a new transfer. In single-transfer mode it always returns true with
        /// channel 0 and claims nothing. Otherwise it takes the first free of channels 3, 5 and 7,
        /// marks it busy and returns true. When all three are busy it returns false and leaves
        /// ichannelnumber unchanged. A channel claimed here stays busy until
        /// UpdateMultipleTransferChannel releases it.
        /// </summary>
        private bool IsAnyChannelFree(ref int ichannelnumber)
        {
            if (!App.bSupportMultipleFT)//main card as ft channel
            {
                ichannelnumber = 0;
                return true;
            }
            if (bIsChannel1Free)
            {
                ichannelnumber = 3;
                bIsChannel1Free = false;
                return true;
            }
            else if (bIsChannel2Free)
            {
                ichannelnumber = 5;
                bIsChannel2Free = false;
                return true;
            }
            else if (bIsChannel3Free)
            {
                ichannelnumber = 7;
                bIsChannel3Free = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the channel of the row with the given transfer index, or 0 when there is no such
        /// row. A 0 result is therefore the same for "not found" and for the single-transfer
        /// channel.
        /// </summary>
        public int GetChannelWithIndex(int index)
        {
            var result = MultipleFTList.Where(x => x.TransferIndex == index).FirstOrDefault();
            if (result != null)
            {
                return result.ChannelNumber;
            }
            return 0;
        }

        //4 -> 3, 6 -> 5, 8 -> 7
        public int GetIndexWithChannel(int channelnumber)
        {
            // Each transfer channel seems to come as a pair, and an even partner number is folded
            // onto its odd channel before the lookup. For example, 6 becomes 5, so either number
            // finds the transfer running on channel 5.
            if (channelnumber == 4)
            {
                channelnumber = 3;
            }
            else if (channelnumber == 6)
            {
                channelnumber = 5;
            }
            else if (channelnumber == 8)
            {
                channelnumber = 7;
            }

            // Only a row that is marked as going on matches, so an awaiting row never claims a
            // channel. When nothing matches, 0 is returned, which callers cannot tell apart from a
            // real transfer index of 0.
            var result = MultipleFTList.Where(x => (x.ChannelNumber == channelnumber) && x.IsTransferGoingOn).FirstOrDefault();
            if (result != null)
            {
                return result.TransferIndex;
            }
            return 0;
        }

        /// <summary>
        /// Releases a channel claimed by IsAnyChannelFree so the next queued transfer can use it.
        /// Any number other than 3, 5 or 7, including 0, only writes the log line.
        /// </summary>
        private void UpdateMultipleTransferChannel(int channelnumber)
        {
            if (channelnumber == 3)
            {
                bIsChannel1Free = true;
            }
            else if (channelnumber == 5)
            {
                bIsChannel2Free = true;
            }
            else if (channelnumber == 7)
            {
                bIsChannel3Free = true;
            }
            RPCFTLog.WriteLogFile("UpdateMultipleTransferChannel channelnumber : " + channelnumber.ToString());
        }

        /// <summary>
        /// Handles the cancel button on a progress row. The row comes from the button's
        /// DataContext, so the same handler serves every row in the list.
        /// </summary>
        private void ProgressBarCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgressBarViewModel cancelitem = (sender as FrameworkElement).DataContext as ProgressBarViewModel;
                if (cancelitem != null)
                {
                    RPCFTLog.WriteLogFile("Clicked on cancel index -> " + cancelitem.TransferIndex.ToString() +
                                                        ", channel : " + cancelitem.ChannelNumber.ToString() +
                                                        ", transfer : " + cancelitem.IsTransferGoingOn.ToString());

                    if (cancelitem.IsTransferGoingOn)
                    {
                        // Only a running transfer asks for confirmation; an awaiting row is
                        // removed right away in the outer else below.
                        if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_Doyouwanttocancelthefiletransfer, MessageBoxButton.YesNo,
                                                                    string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name)))
                        {
                            RPCFTLog.WriteLogFile("Clicked on YES cancel index -> " + cancelitem.TransferIndex.ToString() +
                                                                ", channel : " + cancelitem.ChannelNumber.ToString() +
                                                                ", transfer : " + cancelitem.IsTransferGoingOn.ToString());
                            //v7.0 multiple transfer
                            //transfer is running
                            if (cancelitem.IsTransferGoingOn)
                            {
                                //v7.0 send stop ft command to main thread
                                EventWaitHandle stopftevent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_STOP_FT + App.uniqueid.ToString() + "_" + cancelitem.ChannelNumber.ToString());
                                stopftevent.Set();
                            }
                            else //cancel from awaiting progress list
                            {
                                //v7.0 remove from progressbar list
                                UpdateItemOnCanceled(cancelitem);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Clicked on NO cancel index -> " + cancelitem.TransferIndex.ToString() +
                                                                ", channel : " + cancelitem.ChannelNumber.ToString() +
                                                                ", transfer : " + cancelitem.IsTransferGoingOn.ToString());
                        }
                    }
                    else
                    {
                        UpdateItemOnCanceled(cancelitem);
                    }
                    // The job count and time-left display are refreshed after every click,
                    // including when the user answers No.
                    UpdateMultipleTransferJobs();
                    UpdateMultipleTransferTimeLeft();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ProgressBarCancel_Click : " + ex.ToString());
            }

        }

        //v7.0 remove canceled item from the progressbar and log the cancel in logsblock
        private void UpdateItemOnCanceled(ProgressBarViewModel canceleditem)
        {
            //remove total jobs
            RemovefromTotalNumberOfJobs(canceleditem.TransferIndex);

            // The cancel log line is built before the row leaves MultipleFTList.
            // IsTransferCompleted chooses the word "closed" over "cancelled" in that line.
            UpdateMultipleTransferCancelLogsUI(canceleditem.TransferType, canceleditem.TransferIndex, canceleditem.IsTransferCompleted);

            // The list is changed on the UI thread. The queued message is removed afterwards by
            // TransferIndex, so an awaiting request is not started later for a row that is gone.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MultipleFTList.Remove(canceleditem);
            });
            MultipleTransferQue.GetInstance.RemoveMessage(canceleditem.TransferIndex);
        }

        //v7.0 get the current progressbar which has mouseleftbuttondown event and focus it
        private void ProgressListStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Making the clicked row focusable before calling Focus lets a container that is
                // not normally focusable take keyboard focus; BringIntoView scrolls it into sight
                // first.
                FrameworkElement clickedcontrol = sender as FrameworkElement;
                if (clickedcontrol != null)
                {
                    clickedcontrol.Focusable = true;
                    clickedcontrol.BringIntoView();
                    clickedcontrol.Focus();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ProgressListStackPanel_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        private void LogBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Keeps the newest log line visible by scrolling to the end each time text is
                // added.
                LogBlock.ScrollToEnd();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LogBlock_TextChanged : " + ex.ToString());
            }
        }

        private void ProgressBarCancelImage_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Mouse.OverrideCursor applies to the whole application, so the hand cursor is set
                // only when the window is not showing the wait cursor, to avoid hiding a busy
                // state.
                if (Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
            catch (Exception)
            {
            }
        }

        private void ProgressBarCancelImage_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (Cursor != Cursors.Wait)
                {
                    // On leave the override is set to Arrow rather than cleared, so the arrow
                    // stays forced until something else changes Mouse.OverrideCursor.
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception)
            {
            }
        }

        private void CheckForMultipleFTGrid()
        {
            try
            {
                // BeginInvoke queues the change without waiting, so this can be called from any
                // thread. The layout switches between the queue and time-left grids in
                // multiple-transfer mode and the comment stack otherwise.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(() =>
                {
                    if (App.bSupportMultipleFT)
                    {
                        MultipleFTQueGrid.Visibility = Visibility.Visible;
                        MultipleFTTimeLeftGrid.Visibility = Visibility.Visible;
                        CommentStack.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        MultipleFTQueGrid.Visibility = Visibility.Collapsed;
                        MultipleFTTimeLeftGrid.Visibility = Visibility.Collapsed;
                        CommentStack.Visibility = Visibility.Visible;
                    }
                }));
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ CheckForMultipleFTGrid : " + e.ToString());
            }
        }

        //v7.0 to clear transfers when user enter from stop in host
        private void HostStopTransferClearTransfers()
        {
            try
            {
                // In single-transfer mode nothing is queued, so nothing is cleared and the job
                // display is not refreshed.
                if (App.bSupportMultipleFT)
                {
                    // Empties the main queue first, then the wait queue. For each message dequeued
                    // its row is removed; a null message is skipped but still leaves the loop to
                    // check the queue again.
                    while (MultipleTransferQue.GetInstance.IsQueContainsMsgs())
                    {
                        MultipleSelectedJson transferMsg;
                        transferMsg = MultipleTransferQue.GetInstance.DequeMessage();
                        if (transferMsg != null)
                        {
                            RemoveHostStopItem(transferMsg.tansferindex);
                        }
                    }

                    while (MultipleTransferQue.GetInstance.IsWaitQueContainsMsgs())
                    {
                        MultipleSelectedJson transferMsg;
                        transferMsg = MultipleTransferQue.GetInstance.DequeWaitMessage();
                        if (transferMsg != null)
                        {
                            RemoveHostStopItem(transferMsg.tansferindex);
                        }
                    }

                    UpdateMultipleTransferJobs();
                    UpdateMultipleTransferTimeLeft();
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ HostStopTransferClearTransfers : " + e.ToString());
            }
        }

        //v7.0 remove from progressbar list when host press stop
        private void RemoveHostStopItem(int itansferindex)
        {
            try
            {
                // A transfer index with no row is ignored, so clearing a message whose row was
                // already removed does nothing.
                ProgressBarViewModel StopProgressBarViewModel = MultipleFTList.Where(x => x.TransferIndex == itansferindex).FirstOrDefault();
                if (StopProgressBarViewModel != null)
                {
                    //remove total jobs
                    RemovefromTotalNumberOfJobs(StopProgressBarViewModel.TransferIndex);

                    // Here the row leaves MultipleFTList before the log line is built, which is
                    // the opposite order from UpdateItemOnCanceled. The log always uses the
                    // "cancelled" wording because IsTransferCompleted is left at its default.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MultipleFTList.Remove(StopProgressBarViewModel);
                    });
                    UpdateMultipleTransferCancelLogsUI(StopProgressBarViewModel.TransferType, StopProgressBarViewModel.TransferIndex);
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ RemoveHostStopItem : " + e.ToString());
            }
        }

        //v7.0 log the cancel in logsblock
        private void UpdateMultipleTransferCancelLogsUI(string TransferType, int TransferIndex, bool IsTransferCompleted = false)
        {
            try
            {
                string displayName = string.Empty;
                // The message begins with the row's display name and direction, for example
                // "<name> set local to remote transfer cancelled". A type other than "v2h" or
                // "h2v" leaves only the final word.
                if (TransferType == "v2h")
                {
                    displayName = GetMultipleTransferProgressItemDisplayName(TransferIndex) + " set local to remote transfer ";
                }
                else if (TransferType == "h2v")
                {
                    displayName = GetMultipleTransferProgressItemDisplayName(TransferIndex) + " set remote to local transfer ";
                }

                if (IsTransferCompleted)
                {
                    displayName = displayName + "closed";
                }
                else
                {
                    displayName = displayName + "cancelled";
                }
                UpdateMultipleTransferLogsUI(displayName);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferCancelLogsUI : " + e.ToString());
            }
        }

        /// <summary>
        /// Starts the exchange of UDP pair info and, in every mode, a one-shot thread that checks
        /// for a host reply. With multiple transfers on, the work goes to a ViewerMainClass for
        /// connection 3, created on first use and reused after that. Otherwise any previous sender
        /// thread is aborted and a new one sends for connection 0.
        /// </summary>
        private void StartSendUDPLocalPairInfoThread()
        {
            try
            {
                if (App.bSupportMultipleFT)
                {
                    int connumber3 = 3;
                    if (!ViewerMainClassDic.ContainsKey(connumber3))
                    {
                        ViewerMainClassDic[connumber3] = new ViewerMainClass(this, connumber3);
                    }
                    ViewerMainClassDic[connumber3].StartSendUDPLocalPairInfoThread();
                }
                else
                {
                    if (SendUDPLocalPairInfoThread != null && SendUDPLocalPairInfoThread.IsAlive)
                    {
                        SendUDPLocalPairInfoThread.Abort();
                    }
                    SendUDPLocalPairInfoThread = new Thread(() =>
                    {
                        SendUDPLocalPairInfo(0);
                    });
                    SendUDPLocalPairInfoThread.SetApartmentState(ApartmentState.STA);
                    SendUDPLocalPairInfoThread.Start();
                }

                // Any earlier response checker is aborted before the new one starts, so only one
                // ten-second wait is running at a time.
                if (CheckUDPHostResponseThread != null && CheckUDPHostResponseThread.IsAlive)
                {
                    CheckUDPHostResponseThread.Abort();
                }
                CheckUDPHostResponseThread = new Thread(() =>
                {
                    CheckUDPHostResponse();
                });
                CheckUDPHostResponseThread.SetApartmentState(ApartmentState.STA);
                CheckUDPHostResponseThread.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartSendUDPLocalPairInfoThread : " + ex.ToString());
            }
        }

        /// <summary>
        /// Does anything only when App.connType is 2 or 4. It replaces the socket for connection 0
        /// or 1 with a new RPCUDPSocket, reads its local pair info, and sends that over webSock
        /// with the connection number. StartUDPConnection later writes the remote pair info into
        /// this same socket object, so this must run first for that connection.
        /// </summary>
        private void SendUDPLocalPairInfo(int con = 0)
        {
            try
            {
                if (App.connType == 2 || App.connType == 4)//udp || relayudp
                {
                    string localpairinfo = string.Empty;

                    if (con == 0)
                    {
                        // Errors from disposing the old socket are ignored, so a socket that is
                        // already broken does not stop a new one from being created.
                        try
                        {
                            if (udpsocket != null)
                            {
                                udpsocket.Dispose();
                            }
                        }
                        catch (Exception) { }

                        udpsocket = new RPCUDPSocket(0);
                        localpairinfo = udpsocket.GetUDPPairInfo(false);
                    }
                    else if (con == 1)
                    {
                        try
                        {
                            if (udpsocket2 != null)
                            {
                                udpsocket2.Dispose();
                            }
                        }
                        catch (Exception) { }

                        udpsocket2 = new RPCUDPSocket(1);
                        localpairinfo = udpsocket2.GetUDPPairInfo(false);
                    }

                    // For a con other than 0 or 1 no socket is created, and the message below is
                    // still sent with an empty information field.
                    RPCFTLog.WriteLogFileWSstring("local pair info " + con.ToString() + " : " + localpairinfo);
                    
                    if (webSock != null)
                    {
                        //json send, udpconnect remoteinfo
                        string json_localpairinfo = JsonConvert.SerializeObject(new WebSockDataString
                        {
                            protocol = 137,
                            con = con,
                            information = localpairinfo
                        });

                        // If webSock is null the pair info is only logged; no retry happens here.
                        webSock.SendData(json_localpairinfo);
                        RPCFTLog.WriteLogFileWSstring("sent local pairinfo at SendUDPLocalPairInfo con : " + con.ToString());
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("websock is null at SendUDPLocalPairInfo");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendUDPLocalPairInfo ex : " + ex.ToString());
            }
        }

        /// <summary>
        /// Takes the remote pair info for a connection and starts the wait for the UDP link.
        /// Connections 0 and 1 use the sockets in this class; any other number is passed to its
        /// ViewerMainClass, and an unknown number is ignored.
        /// </summary>
        private void StartUDPConnection(string remotepairinfo, int con = 0)
        {
            try
            {
                RPCFTLog.WriteLogFileWSstring("Main remote pair info " + con.ToString() + " : " + remotepairinfo);
                // Non-empty info on connection 0 or 3 counts as a host reply, which stops
                // CheckUDPHostResponse from triggering the session-start update after its delay.
                if (con == 0 || con == 3)
                {
                    if (!string.IsNullOrEmpty(remotepairinfo))
                    {
                        bRecievedUDPResposnseFromHost = true;
                    }
                }

                if (con == 0)
                {
                    // udpsocket must already exist from SendUDPLocalPairInfo(0); if it is null the
                    // exception is caught by the outer handler and logged.
                    udpsocket.remotepairinfo = remotepairinfo;
                    try
                    {
                        // Any wait already running for this connection is aborted first. Empty
                        // remote info then leaves no wait thread running, which ends the attempt.
                        if (ConnectUDPThread != null && ConnectUDPThread.IsAlive)
                        {
                            ConnectUDPThread.Abort();
                        }
                        if (!string.IsNullOrEmpty(remotepairinfo))
                        {
                            ConnectUDPThread = new Thread(() =>
                            {
                                WaitForUdpConnection(0);
                            });
                            ConnectUDPThread.SetApartmentState(ApartmentState.STA);
                            ConnectUDPThread.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ WaitForUdpConnection Start : " + ex.ToString());
                    }
                }
                else if (con == 1)
                {
                    udpsocket2.remotepairinfo = remotepairinfo;
                    try
                    {
                        if (ConnectUDPThread2 != null && ConnectUDPThread2.IsAlive)
                        {
                            ConnectUDPThread2.Abort();
                        }
                        if (!string.IsNullOrEmpty(remotepairinfo))
                        {
                            ConnectUDPThread2 = new Thread(() =>
                            {
                                WaitForUdpConnection(1);
                            });
                            ConnectUDPThread2.SetApartmentState(ApartmentState.STA);
                            ConnectUDPThread2.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ WaitForUdpConnection 2 Start : " + ex.ToString());
                    }
                }
                else
                {
                    if (ViewerMainClassDic.ContainsKey(con))
                    {
                        ViewerMainClassDic[con].StartUDPConnection(remotepairinfo);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartUDPConnection ex : " + ex.ToString());
            }
        }

        /// <summary>
        /// Connects one UDP socket and waits for the result on the calling thread. The loop polls
        /// every 100 ms and stops on failure or after 650 polls, about 65 seconds. On success the
        /// socket is registered with SocketCommunication and the per-connection App flags are set.
        /// On failure the socket is closed and, after a 60-second pause, new local pair info is
        /// sent, which restarts the exchange.
        /// </summary>
        private void WaitForUdpConnection(int con = 0)
        {
            try
            {
                // Channel 0 is used here, so index is the transfer running on the single-transfer
                // channel, or 0 when none is running. The direction checks below use it.
                int ichannelnumber = 0;
                int index = GetIndexWithChannel(ichannelnumber);

                if (con == 0)
                {
                    // The retry count grows on every attempt and is reset to 0 only on success.
                    // Attempts 1 to 4 that fail schedule another try; the fifth failure gives up.
                    // For example, after four failed attempts the count is 5, the check "< 5"
                    // fails, and no new pair info is sent.
                    updconnectionretry++;

                    // The local connect is started before the request is sent over webSock, so the
                    // socket is already trying when the host is asked to connect.
                    udpsocket.ConnectToHostUDP();
                    //json send, udpconnect
                    string json_udpconnectrequest = JsonConvert.SerializeObject(new WebSockDataString
                    {
                        protocol = 139,
                        con = 0
                    });

                    webSock.SendData(json_udpconnectrequest);
                    RPCFTLog.WriteLogFile("sent 139 at WaitForUdpConnection : " + con.ToString());

                    int counter = 0;
                    while (udpsocket.IsConnected == false)
                    {
                        if (udpsocket.IsConnectionFailed)
                        {
                            RPCFTLog.WriteLogFile("Udp Connect Failed at try : " + updconnectionretry.ToString() + ", con : " + con.ToString());
                            break;
                        }

                        Thread.Sleep(100);
                        counter++;
                        if (counter == 650)
                        {
                            RPCFTLog.WriteLogFile("Udp Connect TimeOut at try : " + updconnectionretry.ToString() + ", con : " + con.ToString());
                            break;
                        }
                    }

                    // The connection state is checked again after the loop, because the loop also
                    // ends on failure or time-out.
                    if (udpsocket.IsConnected == true)
                    {
                        RPCFTLog.WriteLogFile("UDP Connection Success");
                        updconnectionretry = 0;

                        // Connection 0 becomes the session's main socket, and
                        // bSessionSwitchedToUDP plus the session-start event mark that the session
                        // now runs over UDP.
                        SocketCommunication.GetInstance.SetSocketObject(udpsocket);
                        bSessionSwitchedToUDP = true;
                        TriggerUpdateSessionStartTimeEvent();
                        App.IsEnableUdpConnectionDic[con] = true;
                        // When reconnection support is present, a transfer already running in
                        // either direction gets a one-time switch flag, which SwichToUdpCheck
                        // reads and clears. Without a running transfer the plain UDP flag is set
                        // instead. Without reconnection support, only the idle case sets the UDP
                        // flag.
                        if (VersionCheckForUDPReconnectionSupport())
                        {
                            if (GetViewerToHost(index))
                            {
                                App.V2HSwitchToUdpDic[con] = true;
                                RPCFTLog.WriteLogFile(con.ToString() + " -> V2HSwitchToUdp");
                            }
                            else if (GetHostToViewer(index))
                            {
                                App.H2VSwitchToUdpDic[con] = true;
                                RPCFTLog.WriteLogFile(con.ToString() + " -> H2VSwitchToUdp");
                            }
                            else
                            {
                                App.IsUdpConnectionDic[con] = true;
                                RPCFTLog.WriteLogFile(con.ToString() + " -> IsUdpConnection");
                            }
                        }
                        else
                        {
                            if (!GetViewerToHost(index) && !GetHostToViewer(index))
                            {
                                App.IsUdpConnectionDic[con] = true;
                            }
                        }

                        //v7.0.2
                        App.IsUdpSocketFreeDic[con] = true;
                        // IsUdpSocketFreeDic marks the socket as usable for keep-alive pings, and
                        // the keep-alive thread is restarted for the new socket.
                        if (UDPDummyThread != null && UDPDummyThread.IsAlive)
                        {
                            UDPDummyThread.Abort();
                        }
                        UDPDummyThread = new Thread(() =>
                        {
                            DummyThreadForUdpsocket();
                        });
                        UDPDummyThread.SetApartmentState(ApartmentState.STA);
                        UDPDummyThread.Start();

                        //dual engine
                        if (VersionCheckForUdpDualEngine())
                        {
                            //start parallel udp socket
                            RPCFTLog.WriteLogFile("Start Parallel UDP Socket");
                            SendUDPLocalPairInfo(1);
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("UDP Connection Failed : " + updconnectionretry.ToString());
                        if (updconnectionretry < 5)
                        {
                            // The 60-second sleep runs on this wait thread, so the retry delay
                            // does not block the caller of StartUDPConnection.
                            udpsocket.CloseConnection();
                            Thread.Sleep(60000);
                            SendUDPLocalPairInfo(0);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("UDP Connection Failed after All Retries");
                        }
                    }
                }
                else if (con == 1)
                {
                    // Connection 1 has its own retry counter, so failures on the second socket do
                    // not use up the main socket's retries.
                    updsecondconnectionretry++;

                    udpsocket2.ConnectToHostUDP();
                    //json send, udpconnect
                    string json_udpconnectrequest = JsonConvert.SerializeObject(new WebSockDataString
                    {
                        protocol = 139,
                        con = 1
                    });

                    webSock.SendData(json_udpconnectrequest);
                    RPCFTLog.WriteLogFile("sent 139 at WaitForUdpConnection : " + con.ToString());

                    int counter = 0;
                    while (udpsocket2.IsConnected == false)
                    {
                        if (udpsocket2.IsConnectionFailed)
                        {
                            RPCFTLog.WriteLogFile("Udp Connect Failed at try : " + updsecondconnectionretry.ToString() + ", con : " + con.ToString());
                            break;
                        }

                        Thread.Sleep(100);
                        counter++;
                        if (counter == 650)
                        {
                            RPCFTLog.WriteLogFile("Udp Connect TimeOut at try : " + updsecondconnectionretry.ToString() + ", con : " + con.ToString());
                            break;
                        }
                    }

                    if (udpsocket2.IsConnected == true)
                    {
                        RPCFTLog.WriteLogFile("UDP Connection 2 Success");
                        updsecondconnectionretry = 0;

                        // Connection 1 is registered as the second socket and does not set
                        // bSessionSwitchedToUDP or trigger the session-start event. The direction
                        // checks use the Dual variants of the lookups.
                        SocketCommunication.GetInstance.SetSocketSecondObject(udpsocket2);
                        App.IsEnableUdpConnectionDic[con] = true;
                        if (VersionCheckForUDPReconnectionSupport())
                        {
                            if (GetViewerToHostDual(index))
                            {
                                App.V2HSwitchToUdpDic[con] = true;
                                RPCFTLog.WriteLogFile(con.ToString() + " -> V2HSwitchToUdp");
                            }
                            else if (GetHostToViewerDual(index))
                            {
                                App.H2VSwitchToUdpDic[con] = true;
                                RPCFTLog.WriteLogFile(con.ToString() + " -> H2VSwitchToUdp");
                            }
                            else
                            {
                                App.IsUdpConnectionDic[con] = true;
                                RPCFTLog.WriteLogFile(con.ToString() + " -> IsUdpConnection");
                            }
                        }
                        else
                        {
                            if (!GetViewerToHostDual(index) && !GetHostToViewerDual(index))
                            {
                                App.IsUdpConnectionDic[con] = true;
                            }
                        }

                        //v7.0.2
                        App.IsUdpSocketFreeDic[con] = true;
                        if (UDPDummyThread2 != null && UDPDummyThread2.IsAlive)
                        {
                            UDPDummyThread2.Abort();
                        }
                        UDPDummyThread2 = new Thread(() =>
                        {
                            DummyThreadForUdpsocket(con);
                        });
                        UDPDummyThread2.SetApartmentState(ApartmentState.STA);
                        UDPDummyThread2.Start();
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("UDP Connection 2 Failed : " + updsecondconnectionretry.ToString());
                        if (updsecondconnectionretry < 5)
                        {
                            udpsocket2.CloseConnection();
                            Thread.Sleep(60000);
                            SendUDPLocalPairInfo(1);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("UDP Connection 2 Failed after All Retries");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ WaitForUdpConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the UDP link for a connection without clearing the App flags set on connect.
        /// Connections 0 and 1 close the sockets in this class; other numbers go to their
        /// ViewerMainClass if one exists.
        /// </summary>
        private void StopUdpConnection(int con)
        {
            try
            {
                if (con == 0)
                {
                    udpsocket.CloseConnection();
                }
                else if (con == 1)
                {
                    udpsocket2.CloseConnection();
                }
                else
                {
                    if (ViewerMainClassDic.ContainsKey(con))
                    {
                        ViewerMainClassDic[con].StopUdpConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StopUdpConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads and clears the one-time switch flag for a connection, so it returns true at most
        /// once per switch set by WaitForUdpConnection. The viewer-to-host flag is checked first;
        /// when both flags are set, the host-to-viewer flag stays set for the next call.
        /// </summary>
        public bool SwichToUdpCheck(int con)
        {
            //switched to udpsocket
            if (App.GetV2HSwitchToUdp(con))
            {
                App.V2HSwitchToUdpDic[con] = false;
                return true;
            }
            else if (App.GetH2VSwitchToUdp(con))
            {
                App.H2VSwitchToUdpDic[con] = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps a UDP connection alive with a one-byte ping every WAIT_20_SECONDS while the
        /// transfer window is open. The ping is sent only while the socket is marked free, so a
        /// busy socket is skipped for that round rather than interrupted. The loop ends when the
        /// socket is reported disconnected or a send throws.
        /// </summary>
        public void DummyThreadForUdpsocket(int con = 0)
        {
            try
            {
                Thread.Sleep(WAIT_20_SECONDS);

                while (App.IsFTUIOpen)
                {
                    try
                    {
                        if (App.GetIsUdpSocketFree(con))
                        {
                            if (SocketCommunication.GetInstance.CheckIfUdpSockConnected(con))
                            {
                                byte[] pingarray = new byte[1];
                                // The ping is a single fixed byte passed with length 1 and the
                                // connection number.
                                pingarray[0] = (byte)171;
                                SocketCommunication.GetInstance.Send(pingarray, 1, con, true);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(con.ToString() + " -> UdpSocket is disconnected so break");
                                break;
                            }
                        }

                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFileWSstring(con.ToString() + " -> IsUdpSocketFree : " + App.GetIsUdpSocketFree(con).ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        RPCFTLog.WriteLogFile("E @ DummyThreadForUdpsocket : " + e.ToString());
                        break;
                    }
                    Thread.Sleep(WAIT_20_SECONDS);
                }
            }
            catch (Exception)
            {
            }
        }

        private void CheckUDPHostResponse()
        {
            try
            {
                // A one-shot check: if no remote pair info has arrived for connection 0 or 3
                // within ten seconds, the session-start update is triggered anyway, so the session
                // continues without waiting for UDP.
                Thread.Sleep(10 * 1000);
                if (bRecievedUDPResposnseFromHost == false)
                {
                    TriggerUpdateSessionStartTimeEvent();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckUDPHostResponse : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns a random nine-digit handle from the shared rand9 generator. Because Random.Next
        /// excludes the upper bound, the result is between 100000000 and 999999998. It returns 1
        /// only if the call throws.
        /// </summary>
        public static long GetCurrentHandle()
        {
            try
            {
                return rand9.Next(100000000, 999999999);
            }
            catch (Exception)
            {
            }
            return 1;
        }
    }
}
