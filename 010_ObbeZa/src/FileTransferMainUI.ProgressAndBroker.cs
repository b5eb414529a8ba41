/*
 * Turns per-chunk transfer byte counts into on-screen progress, and opens the broker websocket
 * that announces this viewer to a remote host. UpdateComment adds each reported chunk to a running
 * total per transfer index. It derives percentage, size text and remaining time through
 * ConvertSize and ConvertTime, then passes them to OnProgressBarStatusChanged, which writes the
 * two file-name rows, the bar and the rate text. WebsockBroker either hands the connect payload to
 * a suite pipe or opens a fresh RPCWebSocketClient and sends the payload built by
 * GetViewerPayLoad. After a successful send it starts LogoffFlow on its own thread, which may end
 * the process when the broker reports the host as logged out.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using WebSocketClient;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Web.Script.Serialization;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using static ObbeZa.RPCConstants;
using System.Management;
using System.Net.Sockets;
using System.Windows.Media.Imaging;
using static ObbeZa.Common.PredefinedGlobalEvents;
using static ObbeZa.CommonUtilityFunctions;
using System.Windows.Forms;
using static ObbeZa.App;
using ListView = System.Windows.Controls.ListView;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using IDropTarget = GongSolutions.Wpf.DragDrop.IDropTarget;


namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region PublicMethods

        #region Mehtods for updating Transfer status

        /// <summary>
        /// Called once per transferred chunk: currentSize is the chunk's byte count, not a running
        /// total, and is added to the per-index total under _lockObject_size. con picks which of
        /// the two file-name rows (0 or other) shows the path. originalSize and callback are not
        /// read here.
        /// </summary>
        public void UpdateComment(string path, long currentSize, long originalSize, TimeSpan time, int itansferindex,int con, Action<string, long, string, int, int> callback=null)
        {
            double rate = 0;
            App.CurrentPath = path;
            string strPercentage = string.Empty;
            try
            {
                // Both the increment and the read-back happen inside one lock, so a concurrent
                // chunk for the same index cannot land between them and be missed or counted twice
                // in this call's figure.
                long currentBackedUpSize = 0;

                lock (_lockObject_size)
                {
                    CurrentBackedUpSizeDic[itansferindex] = this.GetCurrentBackedUpSize(itansferindex) + currentSize;
                    currentBackedUpSize = this.GetCurrentBackedUpSize(itansferindex);
                }
                string msg = string.Empty;
                double elapsedTime = time.TotalSeconds;

                // The progress branch runs only while bytes remain and some time has passed. A
                // zero elapsed time would make the rate a division by zero, so it gets its own
                // branch. Reaching or passing the total falls to the final branch, which reports
                // 100%.
                var totalSize = GetTotalBackupSetSize(itansferindex);
                if (currentBackedUpSize < totalSize && elapsedTime != 0)
                {
                    // Average speed since the start, not the speed of the last chunk. Example:
                    // 5,000,000 bytes after 10 s gives 500,000 B/s.
                    double bytesPerSecond = (double)currentBackedUpSize / (double)elapsedTime;

                    if (prevbackupPath == string.Empty || prevbackupPath.Trim() != path.Trim())
                    {
                        prevbackupPath = path.Trim();
                    }

                    long remainingTime = 0;

                    try
                    {
                        // Integer division on the bytes left. Example: total 20,000,000 and done
                        // 5,000,000 at 500,000 B/s gives 30 s. If the speed is under 1 B/s, the
                        // cast to long yields 0 and the division throws; the catch logs it and
                        // remainingTime stays 0.
                        remainingTime = ((totalSize - currentBackedUpSize) / (long)bytesPerSecond);
                    }
                    catch (Exception e)
                    {
                        RPCFTLog.WriteLogFile("Exception during calculating remainingTime: " + e.Message);
                    }

                    // A remaining time of 0, from the exception above or from under a second left,
                    // skips the UI update for this chunk entirely.
                    if (remainingTime > 0)
                    {
                        // Unrounded percentage. Example: 5,000,000 of 20,000,000 gives 25. A
                        // figure like 33.333… passes through as is; the bar rounds it later via
                        // Convert.ToInt32.
                        rate = (double)(currentBackedUpSize * 100) / ((double)totalSize);
                        string vtranstime = ConvertTime(remainingTime);
                        string vtranssize = ConvertSize(currentBackedUpSize, totalSize);
                        msg = Properties.strings.String_Transferring + "….." + rate + "%     " + Properties.strings.Text_Size + ":" + vtranssize + Environment.NewLine;
                        // Records this path in App.previousFile1 or App.previousFile2 according to
                        // con, so each row's most recent path is kept in shared App state.
                        if (con == 0)
                        {
                            App.previousFile1 = path;
                            msg = msg + Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
                            if (App.previousFile2 != string.Empty)
                            {
                                msg = msg + Properties.strings.Text_Filepath + " : " + App.previousFile2 + Environment.NewLine;
                            }
                        }
                        else
                        {
                            App.previousFile2 = path;
                            if (App.previousFile1 != string.Empty)
                            {
                                msg = msg + Properties.strings.Text_Filepath + " : " + App.previousFile1 + Environment.NewLine;
                            }
                            msg = msg + Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
                        }
                        msg = msg + Properties.strings.Text_Timeremaining + ": " + vtranstime;
                        // Text for the rate label. Example: "4.77 MB out of 19.07 MB. 30 seconds
                        // remaining", with the unit words taken from the localized strings.
                        strPercentage = vtranssize + " " + vtranstime + " " + Properties.strings.Text_remaining;
                        
                        try
                        {
                            // Queued at ApplicationIdle priority, so the progress refresh runs
                            // only after the UI thread finishes higher-priority work; failures are
                            // logged rather than thrown back to the transfer code.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (MethodInvoker)delegate
                            {
                                OnProgressBarStatusChanged(path, rate, strPercentage, con);
                            });
                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("Call to progressbar status change" + e.ToString());
                        }
                    }
                }
                else if (elapsedTime == 0)
                {
                    // No time has elapsed yet, so no speed or percentage can be derived.
                    msg = Properties.strings.Text_Transferringfile_s;
                }
                else
                {
                    // Reached when the running total is at or above the set size. The remaining
                    // time is fixed at 1, so the label shows "1" plus the seconds word and the bar
                    // is forced to 100.
                    long remainingTime = 1;

                    if (remainingTime > 0)
                    {
                        rate = 100;
                        string vtranstime = ConvertTime(remainingTime);
                        // Passes totalSize for both arguments, so the size text reads "total out
                        // of total" even if the running sum overshot it.
                        string vtranssize = ConvertSize(totalSize, totalSize);
                        msg = Properties.strings.String_Transferring + "….." + rate + "%     " + Properties.strings.Text_Size + ":" + vtranssize + Environment.NewLine;
                        if (con == 0)
                        {
                            App.previousFile1 = path;
                            msg = msg + Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
                            if (App.previousFile2 != string.Empty)
                            {
                                msg = msg + Properties.strings.Text_Filepath + " : " + App.previousFile2 + Environment.NewLine;
                            }
                        }
                        else
                        {
                            App.previousFile2 = path;
                            if (App.previousFile1 != string.Empty)
                            {
                                msg = msg + Properties.strings.Text_Filepath + " : " + App.previousFile1 + Environment.NewLine;
                            }
                            msg = msg + Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
                        }
                        strPercentage = vtranssize + "  " + vtranstime + ' ' + Properties.strings.Text_remaining;
                        try
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (MethodInvoker)delegate
                            {
                                OnProgressBarStatusChanged(path, rate, strPercentage, con);
                            });
                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("Call to progressbar status change" + e.ToString());
                        }
                    }
                    RPCFTLog.WriteLogFile("File(s) Transferred");
                }
            } catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("exception while updating comments : " + ex.Message);
            }

        }

        /// <summary>
        /// Writes only UI elements, each through Dispatcher.Invoke, so it may be called from any
        /// thread. A rate of exactly 0 is treated as a reset rather than as progress.
        /// </summary>
        public void OnProgressBarStatusChanged (string currentpath, double rate, string strPercentage, int con)
        {
            try
            {
                try
                {
                    // Zero rate clears both file-name rows, empties the bar and shows the
                    // "acquiring file details" text in place of sizes.
                    if (rate == 0)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                        {
                            TransferredFilename.Text = "";
                            TransferredFilename2.Text = "";
                            Refresh(TransferredRate);
                            ProgressBarValue.Value = 0;
                            Refresh(ProgressBarValue);
                            TransferredRate.Text = Properties.strings.Text_Acquiringfiledetails + "...";
                            Refresh(TransferredRate);
                        });
                    }
                    else
                    {
                        if (con == 0)
                        {
                            String showtext = currentpath;
                            // Paths of 63 characters or more are cut to "..." plus their last 60
                            // characters, keeping the file name end visible. The full path goes
                            // into the tooltip. Shorter paths leave the tooltip as it was.
                            if (showtext.Length >= 63)
                            {
                                showtext = "..." + showtext.Substring(showtext.Length - 60);
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                                {
                                    TransferredFilename.ToolTip = currentpath;
                                });
                            }
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                             {
                                 TransferredFilename.Text = showtext;
                                 Refresh(TransferredFilename);
                             });
                        }
                        else
                        {
                            String showtext = currentpath;
                            if (showtext.Length >= 63)
                            {
                                showtext = "..." + showtext.Substring(showtext.Length - 60);
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                                {
                                    TransferredFilename2.ToolTip = currentpath;
                                });
                            }
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                             {
                                 TransferredFilename2.Text = showtext;
                                 Refresh(TransferredFilename2);

                             });

                        }
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                        {
                            // Convert.ToInt32 rounds a double to the nearest integer, with halves
                            // going to the even neighbour: 25.4 becomes 25 and 98.5 becomes 98.
                            ProgressBarValue.Value = Convert.ToInt32(rate);
                            Refresh(ProgressBarValue);
                            TransferredRate.Text = strPercentage;
                            Refresh(TransferredRate);
                        });

                    }

                }
                catch (Exception Ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ OnProgressBarChanged inner : " + Ex.ToString());
                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ OnProgressBarChanged Outer : " + Ex.ToString());
            }
            
        }



        /// <summary>
        /// Input is whole seconds. Under 60 gives "N seconds". Under 3600 gives minutes and
        /// seconds. From one hour up it gives hours and minutes only, so seconds are dropped.
        /// </summary>
        public string ConvertTime(long timeValue)
        {
            string vtime = string.Empty;

            if (timeValue < 60)
            {
                vtime = timeValue.ToString() + " " + Properties.strings.String_Seconds;
            }
            else
            {
                // Example: 125 gives seconds 5, then timeValue 2, so the result is "2 minutes 5
                // seconds".
                long seconds = timeValue % 60;
                timeValue = timeValue / 60;

                if (timeValue < 60)
                {
                    vtime = timeValue.ToString() + " " + Properties.strings.String_Minutes + " " + seconds.ToString() + " " + Properties.strings.String_Seconds;
                }
                else
                {

                    long minutes = timeValue % 60;
                    timeValue = timeValue / 60;
                    // Example: 3725 gives seconds 5, then 62 minutes, then minutes 2 and hours 1,
                    // so the result is "1 hours 2 minutes".
                    vtime = timeValue.ToString() + " " + Properties.strings.String_Hours + " " + minutes.ToString() + " " + Properties.strings.String_Minutes;
                }
            }
            return vtime;
        }

        /// <summary>
        /// Builds "&lt;current&gt; &lt;unit out of&gt; &lt;total&gt; &lt;unit&gt;." Each value is
        /// divided by 1024 and rounded to two decimals at every step until it is under 1024, up to
        /// GB.
        /// </summary>
        public String ConvertSize(long currentSize, long originalSize)
        {
            string vstrSize = String.Empty;
            StringBuilder sbsize = new StringBuilder();
            CultureInfo ci = CultureInfo.CurrentCulture;
            // Returns an empty string when either size is zero or the current size exceeds the
            // original.
            if ((currentSize != 0) && (originalSize != 0))
            {
                if (currentSize <= originalSize)
                {
                    long size = currentSize;
                    if (size < 1024)
                    {
                        sbsize.Append(size.ToString() + " " + Properties.strings.String_Boutof + " ");
                    }
                    else
                    {
                        decimal result;
                        result = Convert.ToDecimal(size);
                        // Rounding is applied after each division, so later steps work on the
                        // rounded figure. Example: 5,000,000 / 1024 gives 4882.81, and / 1024
                        // again gives 4.77 MB.
                        result = Math.Round(result / 1024, 2);
                        if (result < 1024)
                        {
                            sbsize.Append(result.ToString() + " " + Properties.strings.String_KBoutof + " ");
                        }
                        else
                        {
                            result = Math.Round(result / 1024, 2);
                            if (result < 1024)
                            {
                                sbsize.Append(result.ToString() + " " + Properties.strings.String_MBoutof + " ");
                            }
                            else
                            {
                                result = Math.Round(result / 1024, 2);
                                sbsize.Append(result.ToString() + " " + Properties.strings.String_GBoutof + " ");
                            }
                        }
                    }
                    // The total's unit suffixes are fixed " B.", " KB.", " MB." and " GB." text,
                    // while the current part uses the localized "out of" strings.
                    size = originalSize;
                    if (size < 1024)
                    {
                        sbsize.Append(size.ToString() + " B.");
                    }
                    else
                    {
                        decimal result;
                        result = Convert.ToDecimal(size);
                        result = Math.Round(result / 1024, 2);
                        if (result < 1024)
                        {
                            sbsize.Append(result.ToString() + " KB.");
                        }
                        else
                        {
                            result = Math.Round(result / 1024, 2);
                            if (result < 1024)
                            {
                                sbsize.Append(result.ToString() + " MB.");
                            }
                            else
                            {
                                result = Math.Round(result / 1024, 2);
                                sbsize.Append(result.ToString() + " GB.");
                            }
                        }
                    }
                }
            }
            return sbsize.ToString();
        }

        /// <summary>
        /// Takes a byte count as text. Null or empty input returns an empty string. Non-numeric
        /// text makes Convert.ToDecimal throw, and nothing here catches it.
        /// </summary>
        public String SizeConvertor(String value)
        {
            String size = String.Empty;
            if ((value != null) && (!string.IsNullOrEmpty(value)))
            {
                decimal returnSize = Convert.ToDecimal(value);

                // Zero is shown as "0 KB", not as bytes.
                if (returnSize == decimal.Zero)
                {
                    size = "0 KB";
                }
                else if (returnSize < 1024)
                {
                    size = Math.Round(returnSize, 2) + " bytes";
                }
                else if ((returnSize / (decimal)1024) < 1023)
                {

                    // The KB range stops at 1023 KB, not 1024. Example: 1,048,000 bytes is 1023.44
                    // KB, fails this test and is shown as 1.00 MB instead.
                    size = Math.Round((returnSize / (decimal)1024), 2) + " KB";

                }
                else if ((returnSize / (decimal)1048576) < 1023)
                {
                    size = Math.Round((returnSize / (decimal)1024) / (decimal)1024, 2) + " MB";
                }
                else
                {
                    // Everything from 1023 MB upward is shown in GB, divided once by 1024³ and
                    // rounded to two decimals.
                    size = Math.Round(returnSize / (decimal)1073741824, 2) + " GB";
                }
            }
            return size;
        }

        /// <summary>
        /// Enable display the Yes/No ask for file transfer stop at the base panel
        /// </summary>
        public void FTP_Show()
        {
            // Dims the main grid to 0.3 opacity, shows the progress overlay and starts it on the
            // Cancel panel rather than the Yes/No confirmation.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                FTGrid.Opacity = 0.3;
                this.FTProgress.Visibility = Visibility.Visible;
                // For the Helpdesk product only, swaps in that product's logo. A failure to load
                // it is logged and the overlay still opens.
                if (App.strProductname == "Helpdesk")
                {
                    try
                    {
                        ConfirmationLogo.Source = new BitmapImage(new Uri(@"/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile(ex.ToString());
                    }

                }
                ConfirmationGrid.Visibility = Visibility.Collapsed;
                CancelGrid.Visibility = Visibility.Visible;
            });
        }

        public void FTGridDisable()
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    // Uses the same 0.3 value that CheckFTProgressBar compares against.
                    FTGrid.Opacity = 0.3;
                });
            }
            catch
            {

            }
        }

        public void CheckFTProgressBar()
        {
             this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                // Re-applies the dimming when the overlay is visible but the grid was restored
                // elsewhere. The exact 0.3 comparison matches the value written by FTP_Show and
                // FTGridDisable.
                if (FTProgress.Visibility == Visibility.Visible && FTGrid.Opacity != 0.3)
                {
                    FTGrid.Opacity = 0.3;
                }
            });

       

        }
        /// <summary>
        /// Returns "" for a null or empty list, the bare file name for one entry, and
        /// "&lt;count&gt; Files" for more. Example: three paths give "3 Files", which is not
        /// localized.
        /// </summary>
        public string GetFileDisplayString(List<string> inputList)
        {
            if (inputList == null || inputList.Count == 0)
            {
                return "";
            }

            if (inputList.Count == 1)
            {
                return Path.GetFileName(inputList[0]);
            }
            else
            {
                return inputList.Count + " Files";
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// On File Transfer stop confirmation
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // Opens or creates a system-wide named manual-reset event whose name ends in the
            // App.uniqueid and "_0". Any code waiting on that name is released, and the event
            // stays signalled because nothing here resets it.
            EventWaitHandle eventStopFT = new EventWaitHandle(false, EventResetMode.ManualReset, Common.PredefinedGlobalEvents.EVENT_STOP_FT + App.uniqueid + "_" + "0");
            eventStopFT.Set();
            // Blocks the UI thread for half a second after signalling, before the overlay is
            // hidden.
            Thread.Sleep(500);
            ConfirmationGrid.Visibility = Visibility.Collapsed;
            CancelGrid.Visibility = Visibility.Visible;
            this.FTProgress.Visibility = Visibility.Collapsed;
        }

        private void Yes_MouseEnter(object sender, MouseEventArgs e)
        {
            // Checks the window's own Cursor but sets Mouse.OverrideCursor, which applies
            // application-wide until another handler resets it.
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void Yes_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void No_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void No_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// If Remote File Trnasfer execution to be continue toggle the action panel
        /// </summary>
        private void No_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the transfer running and returns the overlay from the Yes/No question to the
            // Cancel panel.
            ConfirmationGrid.Visibility = Visibility.Collapsed;
            CancelGrid.Visibility = Visibility.Visible;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel does not stop anything by itself. It only shows the confirmation, and
            // Yes_Click does the stopping.
            ConfirmationGrid.Visibility = Visibility.Visible;
            CancelGrid.Visibility = Visibility.Collapsed;
        }

        private void Cancel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void Cancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void StatusImagedown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the Comments panel. Opening it also adds a 1-pixel top border and shows the
            // up arrow; closing it removes the border and shows the down arrow.
            if (Comments.Visibility == Visibility.Visible)
            {
                StatusImagedown.Visibility = Visibility.Visible;
                StatusImageUp.Visibility = Visibility.Collapsed;
                Comments.Visibility = Visibility.Collapsed;
                CommentsThickness.BorderThickness = (new Thickness(0, 0, 0, 0));
            }
            else
            {
                CommentsThickness.BorderThickness = (new Thickness(0, 1, 0, 0));
                Comments.Visibility = Visibility.Visible;
                StatusImageUp.Visibility = Visibility.Visible;
                StatusImagedown.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Disable display the Yes/No ask for file transfer stop at the base panel
        /// </summary>
        public void FTP_Close()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                // Hides only the overlay; the 0.3 dimming on FTGrid is not undone here.
                FTProgress.Visibility = Visibility.Collapsed;
            });
        }

        public void UpdateRemoteList(bool wait = false, int con = 0 , bool bUDPtransfer = false)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                // Runs the remote listing refresh for RPCConstants.RightSourcePath on the UI
                // thread, passing the caller's wait, con and bUDPtransfer flags through unchanged.
                this.RefreshRemoteFolderListing(RPCConstants.RightSourcePath, wait,con,bUDPtransfer);
            });
        }

        public void UpdateArrow()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            });
        }

        public void UpdateButtonVisibilityv()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                // Makes RemoteFolderUp respond to clicks again, marshalled onto the UI thread so
                // transfer threads can call it.
                this.RemoteFolderUp.IsHitTestVisible = true;
            });
        }

        public void UpdateButtonVisibility()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                // Same effect as UpdateButtonVisibilityv: restores hit testing on RemoteFolderUp
                // from any thread.
                this.RemoteFolderUp.IsHitTestVisible = true;

            });

        }
        #endregion

        #endregion

        #region Private Methods
        /// <summary>
        /// Connect the websocket for transfer and reconnect the websocket of transferis failed because of network/any issues.
        /// Broker server can send data wich machine socket is closed. To prevent that need to close the socket of the machine from client.
        /// </summary>
        private bool WebsockBroker(string vproxy, bool reconnection)
        {
            // Stays false unless a branch returns early or the best-proxy call sets it. When
            // NoOfArguements is below 8 and no early flag or pipe write succeeds, the method
            // returns false.
            bool status = false;
            RPCFTLog.WriteLogFile("WebsockBroker");
            try
            {

                // One-shot flag: it is cleared and reported as success without touching the
                // broker, so the next call takes the normal path.
                if (IsLanConnectionFailedSwitchtoTCP)
                {
                    RPCFTLog.WriteLogFile("Lan to TCP Switch");
                    IsLanConnectionFailedSwitchtoTCP = false;
                    return (true);
                }

                // Also a one-shot flag, cleared and treated as success without any network action.
                if (IsMessageToViaSuite)
                {
                    App.IsMessageToViaSuite = false;
                    RPCFTLog.WriteLogFile("Msg To sent by Suite");
                    return true;
                }

                // Sends the connect payload over the suite pipe instead of the broker. A missing
                // pipe or a failed write is logged and falls through to the broker path below.
                if (IsMessageToViaSuitePipe)
                {
                    App.IsMessageToViaSuitePipe = false;
                    proxy = vproxy;

                    string viewerPayload = GetViewerPayLoad(vproxy);
                    RPCFTLog.WriteLogFile("viewerPayload To Suite Pipe [" + viewerPayload + "]");
                    if (ClientPipeWithSuite != null)
                    {
                        // Pipe message layout: "12", host MAC id, host description and the JSON
                        // payload, separated by '|'.
                        string pipmesssage = "12|" + App.hostMacID + "|" + App.hostdesc + "|" + viewerPayload;
                        if (ClientPipeWithSuite.WriteMessage(pipmesssage))
                        {
                            RPCFTLog.WriteLogFile("ClientPipeWithSuite WriteMessage success");
                            return true;
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("ClientPipeWithSuite WriteMessage failed");
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("ClientPipeWithSuite is null");
                    }
                }
                if (NoOfArguements >= 8)
                {
                    string websockbrokerurl = GetWebsockBrokerUrl();
                    RPCFTLog.WriteLogFile("Websockbroker URL [" + websockbrokerurl + "]");
                    //only for websock over proxy
                    IniFile myini = new IniFile("RPCSettings.ini");

                    string ip = string.Empty;
                    string port = string.Empty;
                    string user = string.Empty;
                    string passwd = string.Empty;
                    string httproxy = string.Empty;
                    // Proxy host, port and credentials are read only for proxytype "1" or "2". A
                    // URL is formed only when an IP is present; otherwise httproxy stays empty.
                    string proxytype = myini.Read("proxytype", "Proxy Settings");
                    if (proxytype == "1" || proxytype == "2")
                    {
                        ip = myini.Read("proxyip", "Proxy Settings");
                        port = myini.Read("proxyport", "Proxy Settings");
                        user = myini.Read("username", "Proxy Settings");
                        passwd = myini.Read("password", "Proxy Settings");
                        if (!string.IsNullOrEmpty(ip))
                        {
                            httproxy = "http://" + ip + ":" + port;
                        }
                    }
                    string tempsessionid = App.username;

                    // Closes and drops any earlier broker client, so only one broker connection
                    // exists per window.
                    if (newWebSockBroker != null)
                    {
                        if (newWebSockBroker.isConnected)
                        {
                            newWebSockBroker.CloseConnection();
                        }
                        newWebSockBroker = null;
                    }

                    newWebSockBroker = new RPCWebSocketClient(websockbrokerurl, httproxy, user, passwd, true, 0);
                    // The flag is set by hand right after construction; LogoffFlow and
                    // HostlogoffState read it to decide whether to keep receiving.
                    newWebSockBroker.isConnected = true;

                    // Waits for the broker's first message. An empty reply skips the payload send
                    // and leaves the result false.
                    var result = newWebSockBroker.ReceiveDataForBroker();
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Re-checks the LAN-to-TCP flag, which may have been set while waiting for
                        // the broker.
                        if (IsLanConnectionFailedSwitchtoTCP)
                        {
                            return true;
                        }

                        string viewerPayload = GetViewerPayLoad(vproxy);
                        RPCFTLog.WriteLogFile("viewerPayload [" + viewerPayload + "]");
                        // The payload goes out only after the broker has answered once. A failed
                        // send returns false before the logoff watcher starts.
                        if (!newWebSockBroker.SendData(viewerPayload))
                        {
                            return false;
                        }
                        try
                        {
                            // Any earlier logoff watcher is aborted before a new one is started,
                            // so only the newest connection is watched.
                            if (tlogoff != null && tlogoff.IsAlive)
                            {
                                tlogoff.Abort();
                            }
                        }
                        catch (Exception E) { }
                        // LogoffFlow reads from newWebSockBroker on its own STA thread, so this
                        // method returns without waiting for the logoff check.
                        tlogoff = new Thread(this.LogoffFlow);
                        tlogoff.SetApartmentState(ApartmentState.STA);
                        tlogoff.Start();

                        // With a proxy given, it is stored in the proxy field and in
                        // RPCSettings.ini as "Connected Best Proxy", and the call succeeds.
                        // Otherwise the result comes from GentrateBestProxyUsingWebSocketCall.
                        if (!string.IsNullOrEmpty(vproxy))
                        {
                            proxy = vproxy;
                            RPCFTLog.WriteLogFile("Connected proxy : [" + vproxy + "]");
                            myini.Write("Connected Best Proxy", vproxy, "General Settings");
                            return true;
                        }
                        status = this.GentrateBestProxyUsingWebSocketCall();
                    }

                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Unable to connect to new broker: " + ex.ToString());
            }
            return status;
        }

        private bool HostStatusCheckForMAC(string outString)
        {
            // Returns false when the hosts JSON, its host list, or every entry for App.hostMacID
            // lacks a host_status of "1" or "2". No matching entry at all also gives false.
            HostsJsonData hostjsonObject = GetHostJsonObject(outString);
            if (hostjsonObject != null)
            {
                List<RemoteHostModel> hostjsonFullList = hostjsonObject.host_details;
                if (hostjsonFullList != null)
                {
                    var found = hostjsonFullList.Where(x => x.machine_id == App.hostMacID);

                    List<string> host_status_list = found?.Select(y => y.host_status)?.ToList();
                    if (host_status_list != null)
                    {

                        // The host counts as reachable if any entry for this machine has status
                        // "1" or "2".
                        if (!host_status_list.Contains("1") && !host_status_list.Contains("2"))
                        {
                            RPCFTLog.WriteLogFile("MAC Host is Offline So don't send MsgTo");
                            return false;
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("host_status_list is null for MAC Host");
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("HostjsonFullList is null for MAC Host");
                    return false;
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("HostjsonObject is null for MAC Host");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the broker URL query in a fixed order: username, action=connect, machine_id,
        /// optional helpdesk=yes, then token. hostip is never set, so it adds nothing.
        /// </summary>
        private string GetWebsockBrokerUrl()
        {
            string vwebsockBrokerurl = string.Empty;
            string username = string.Empty;
            string hostip = string.Empty;
            string action = "&action=connect";
            string machineid = "&machine_id=" + MACID + "_FT";
            string token = "&token=" + App.token;
            string ishelpdesk = string.Empty;
            if (strProductname == "Helpdesk")
            {
                ishelpdesk = "&helpdesk=yes";
            }

            // Connects as App.username when the proxy topic is the host description itself or the
            // owner topic, or when no owner topic exists; otherwise the owner topic ID is the
            // username.
            if (proxyTopic == hostdesc || OwnerTopicID == proxyTopic || string.IsNullOrEmpty(OwnerTopicID))
            {
                username = "username=" + App.username;
            }
            else
            {
                username = "username=" + OwnerTopicID;
            }

            // The machine id always ends in "_FT", with "CL" appended in command-line mode.
            // Example: MACID "ABC" gives machine_id=ABC_FTCL.
            if (App.ViewerModule == ModuleType.CommandLine)
            {
                machineid += "CL";
            }
            vwebsockBrokerurl = string.Format("wss://" + WebSocketBroker + "/proxy/remotehosts?" + username + hostip + action + machineid + ishelpdesk + token + "");
            return vwebsockBrokerurl;
        }

        /// <summary>
        /// Wraps the connect details in a MESSAGE_TO envelope addressed to the host's machine id
        /// and to proxyTopic as the username, then serializes it with Newtonsoft.Json.
        /// </summary>
        private string GetViewerPayLoad(string vproxy)
        {
            string viewerpayload = string.Empty;
            RPCFTLog.WriteLogFile("RPC : Best vproxy [" + vproxy + "], Host Name : " + hostdesc);

            FTMessageTO viewerpayloadObj = new FTMessageTO();
            viewerpayloadObj.message_type = "MESSAGE_TO";
            viewerpayloadObj.to_machine_id = hostMacID;
            viewerpayloadObj.to_username = proxyTopic;

            FTMessageToDetails detailobj = GetViewerPayLoadMessageDetails(vproxy);
            viewerpayloadObj.message_details = detailobj;
            viewerpayload = JsonConvert.SerializeObject(viewerpayloadObj);

            return viewerpayload;
        }

        /// <summary>
        /// Collects viewer identity from RPCSettings.ini and app state. Which optional fields are
        /// filled depends on the host's reported version checks and OS type, so older hosts receive
        /// fewer fields.
        /// </summary>
        private FTMessageToDetails GetViewerPayLoadMessageDetails(string vproxy)
        {
            FTMessageToDetails vdetails1 = new FTMessageToDetails();

            IniFile myini = new IniFile("RPCSettings.ini");
            string type = string.Empty;
            string IPADR = string.Empty;
            string emailID = string.Empty;
            string firstname = string.Empty;
            string Viewerlocalip = string.Empty;
            string vhostdesc = string.Empty;
            string reconnectflag = string.Empty;
            string conntype = "2";

            type = GetUserPlanTye();
            IPADR = myini.Read("IP", "General Settings");
            emailID = ViewerEmailAddress;
            firstname = myini.Read("FirstName", "General Settings");
            Viewerlocalip = GetLocalIPAddress();

            // The reconnect flag follows SuiteReconnect, except in command-line mode after a
            // connect click, where it is always "0".
            if (SuiteReconnect)
            {
                reconnectflag = "1";
            }
            else
            {
                reconnectflag = "0";
            }
            if (App.ViewerModule == ModuleType.CommandLine && bConnectClick)
            {
                reconnectflag = "0";
            }

            // Later checks override earlier ones, so the order decides the result: the default
            // "2", then "3" for a suite reconnect, then "10" for command-line mode, and "13" for
            // SendTo wins over all of them.
            if (SuiteReconnect)
            {
                conntype = "3";
            }
            if (App.ViewerModule == ModuleType.CommandLine)
            {
                conntype = "10";
            }
            if (App.isSendTo)
            {
                RPCFTLog.WriteLogFile("SendTo case -> Sending conn type 13 ");
                conntype = "13";
            }

            // Hosts whose description has special characters are sent the pre-encoded form from
            // encodinghostdesc instead of the raw text.
            if (IsSpecialCharacter(hostdesc))
            {
                RPCFTLog.WriteLogFile("Host desc having special char");
                vhostdesc = encodinghostdesc;
            }
            else
            {
                vhostdesc = hostdesc;
            }

            vdetails1.type = "connect";
            vdetails1.hostdesc = vhostdesc;
            vdetails1.conntype = conntype;
            vdetails1.vproxy = vproxy;
            vdetails1.hostOsname = hostOSUser;
            vdetails1.hostOspass = hostOSPass;
            vdetails1.reconnect = reconnectflag;
            // Full field set when the Unicode-support version check passes or hostOsType is "6" or
            // "4".
            if (VersionCheckForUnicodeSupport() >= 0 || hostOsType == "6" || hostOsType == "4")
            {
                vdetails1.allow_deny = allow_deny;
                vdetails1.localip = Viewerlocalip;
                vdetails1.ip = IPADR;
                vdetails1.emailid = emailID;
                vdetails1.unicode = unicodesupport;
                vdetails1.viewer_u_desc = viewermacid;
            }
            else if (VersionCheckForAllowDeny() >= 0)
            {
                vdetails1.allow_deny = allow_deny;
                // && binds tighter than ||: address fields go out when the host is neither MAC nor
                // OS type "2", or when the session-id version check passes on its own.
                if (!ISHostMAC && (hostOsType != "2") || VersionCheckForSessionId() >= 0)
                {
                    vdetails1.localip = Viewerlocalip;
                    vdetails1.ip = IPADR;
                    vdetails1.emailid = emailID;
                }
            }
            else
            {
                vdetails1.localip = Viewerlocalip;
                vdetails1.ip = IPADR;
                vdetails1.emailid = emailID;
            }
            // The first name from the ini is included only for the "enterprise" plan type.
            if (type == "enterprise")
            {
                vdetails1.firstname = firstname;
            }

            // Once set here, bUseOldWebsocket stays true for later payloads, since this method
            // never clears it.
            if (bFirstConnection && !bFirstProxyConnection)
            {
                bUseOldWebsocket = true;
            }
            // The old-websocket choice is sent as "1"/"0" only to hosts with OS type "1".
            if (hostOsType == "1")
            {
                vdetails1.use_old_websocket = bUseOldWebsocket ? "1" : "0";
            }

            return vdetails1;
        }

        /// <summary>
        /// Reads the numbered key "HostBestProxy&lt;n&gt;" in the ini section named after the host
        /// MAC id, falling back to the plain "HostBestProxy" key when that is empty.
        /// </summary>
        private string GetBestProxyToConnect(int bestproxynumber)
        {
            IniFile myini = new IniFile("RPCSettings.ini");
            string bestproxy = myini.Read("HostBestProxy" + bestproxynumber, hostMacID);
            if (string.IsNullOrEmpty(bestproxy))
            {
                bestproxy = myini.Read("HostBestProxy", hostMacID);
            }

            // Strips a trailing port after the last colon. Example: "proxyhost:443" becomes
            // "proxyhost". A colon at position 0, or no colon, leaves the value unchanged.
            int idx = bestproxy.LastIndexOf(':');
            if (idx > 0)
                bestproxy = bestproxy.Substring(0, idx);
            return bestproxy;
        }

        /// <summary>
        /// Runs on the tlogoff thread started by WebsockBroker. If the host is found logged out, it
        /// shows a notice in file-transfer mode and then ends the whole process.
        /// </summary>
        private void LogoffFlow()
        {
            try
            {
                string resultlog = null;
                // The broker is checked only when it is connected and the host's logout version
                // check passes; otherwise the stored IsHostLogOffState from an earlier call
                // decides alone.
                if (newWebSockBroker.isConnected && VersionCheckForlogOut() >= 0)
                {
                    IsHostLogOffState = this.HostlogoffState(resultlog);
                }
                if (IsHostLogOffState)
                {
                    RPCFTLog.WriteLogFile("Host is Logged out state so showing Popup");
                    if (App.ViewerModule == ModuleType.FileTransfer)
                    {
                        UpdateMultipleTransferLogsUI("Ensure that a user is logged in on the remote computer to initiate file transfer");
                    }
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        Window currentWindow = this;
                        if (App.ViewerModule == ModuleType.FileTransfer)
                        {
                            CommonUtilityFunctions.ShowMsgBox(currentWindow, Properties.strings.Message_Ensurethatauserisloggedinontheremotecomputertoinitiatefiletransfer, 1, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                        }
                    });
                    // Requests an application shutdown and then kills the current process at once,
                    // so nothing after this point runs.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    });

                }
            }
            catch (Exception E0)
            {
                if (tlogoff != null && tlogoff.IsAlive)
                {
                    tlogoff.Abort();
                }
                RPCFTLog.WriteLogFile("Log off " + E0.ToString());
            }
        }

        /// <summary>
        /// Reads at most one broker message, since every path through the loop body ends in break.
        /// It returns true only for an "Error" message from this host whose desc is exactly "Host
        /// is logged out state".
        /// </summary>
        private bool HostlogoffState(string brokerResponce)
        {
            RPCFTLog.WriteLogFile("Broker Reaponce for log out state");
            bool islogOffResult = false;
            try
            {
                while (newWebSockBroker.isConnected == true)
                {
                    brokerResponce = newWebSockBroker.ReceiveDataForBroker();
                    FTBrokerResponse newSession = null;
                    try
                    {
                        if (!string.IsNullOrEmpty(brokerResponce))
                        {
                            // A reply that fails to deserialize leaves newSession null and counts
                            // as not logged out.
                            newSession = JsonConvert.DeserializeObject<FTBrokerResponse>(brokerResponce);
                        }
                    }
                    catch (Exception E) { }

                    try
                    {
                        if (newSession != null)
                        {
                            if (newSession.type == "Error")
                            {
                                RPCFTLog.WriteLogFile("brokerResponce : " + brokerResponce);
                                if (newSession.from_machine_id == App.hostMacID)
                                {
                                    if (newSession.desc == "Host is logged out state")
                                    {
                                        RPCFTLog.WriteLogFile("Remote computer on logoff state");
                                        islogOffResult = true;
                                    }
                                }
                            }
                        }
                        break;
                    }
                    catch (Exception E) { break; }
                }
            }
            catch (Exception E)
            {
                RPCFTLog.WriteLogFile("No Data recived from " + E.ToString());
            }
            return islogOffResult;
        }
        #endregion 
    }
}
