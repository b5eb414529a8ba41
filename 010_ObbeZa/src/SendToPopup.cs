/*
 * Shows a small window that reports the progress of sending files to a host, with one content type
 * per status stage. The constructor creates a ProgressBarViewModel and binds the progress border
 * to it. UpdateStatusText then changes the text and layout on the UI thread. The final stages, and
 * the cancel and close paths, call CloseWindowAfterDelay, which deletes the queued JSON file and
 * closes the window after a timer. The isTransferStarted flag and ProgressBarVM.IsTransferGoingOn
 * choose what the cancel button does: drop a pending request, confirm and stop a running transfer,
 * or simply close. When the window loads, it stacks itself above the popups of earlier-started
 * processes that share its name.
 */
using ObbeZa;
using ObbeZa.Common;
using System;
using System;
using System.ComponentModel;
using System.IO;
using System.IO;
using System.Linq;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading;
using System.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Threading;
using static ObbeZa.CommonUtilityFunctions;
using System.Diagnostics;

namespace ObbeZa
{
    public partial class SendToPopup : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Host name that is shown in bold in the status lines.
        /// </summary>
        private string HostName;
        /// <summary>
        /// Main UI whose ViewerToHostDic entry 0 is set when a pending request is dropped.
        /// </summary>
        private FileTransferMainUI FileMainInstance;

        /* application flow flag to manage the UI Text and functioning of the closebutton */
        public bool isTransferStarted = false;

        private ProgressBarViewModel _progressBarVM;

        /// <summary>
        /// Assigning the same instance does nothing. A new instance raises PropertyChanged and
        /// re-points ProgressBarBorder's DataContext, so the border always shows the current view
        /// model.
        /// </summary>
        public ProgressBarViewModel ProgressBarVM
        {
            get => _progressBarVM;
            set
            {
                if (_progressBarVM != value)
                {
                    _progressBarVM = value;
                    OnPropertyChanged();
                    ProgressBarBorder.DataContext = ProgressBarVM;
                    RPCFTLog.WriteLogFile("SendTo -> SendToPopup - ProgressBarVM property set and DataContext updated.");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setter can call this
        /// without arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public SendToPopup(string hostName,FileTransferMainUI fileMainInstance)
        {
            // This must run before ProgressBarVM is assigned, because the setter writes to
            // ProgressBarBorder.
            InitializeComponent();
            HostName = hostName;
            ProgressBarVM = new ProgressBarViewModel();
            // Bindings in the window resolve against its own properties, while the progress border
            // keeps the view model context set in the setter.
            this.DataContext = this;
            FileMainInstance = fileMainInstance;
        }

        /* ContentType 
        0 -> WaitingNotificationText
         1 -> Accepted Notification
         2 -> Declined Notification
         3 -> Selected file Notification
         4 -> Transfer Completed
         5 -> Transfer Aborted */
        public void UpdateStatusText(int contentType, int fileCount = 0)
        {
            try
            {
                // Invoke runs the update on the window's UI thread and blocks the caller until it
                // finishes, so worker threads can call this method directly.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(()=>
                {
                    switch (contentType)
                    {
                        // Waiting stage: the text is rebuilt from three runs, with the host name
                        // in the middle.
                        case 0:
                            txtProgressContent.Inlines.Clear();
                            txtProgressContent.Inlines.Add(new Run(Properties.strings.String_WaitingFor + " "));
                            txtProgressContent.Inlines.Add(new Run(HostName) { FontWeight = FontWeights.SemiBold });
                            txtProgressContent.Inlines.Add(new Run(" " + Properties.strings.String_ToAcceptYourRequest));
                            break;

                        case 1:
                            txtProgressContent.Inlines.Clear();
                            txtProgressContent.Inlines.Add(new Run(HostName) { FontWeight = FontWeights.SemiBold });
                            txtProgressContent.Inlines.Add(new Run(" " + Properties.strings.String_AcceptedYourRequest));
                            break;

                        case 2:
                            txtProgressContent.Inlines.Clear();
                            txtProgressContent.Inlines.Add(new Run(HostName) { FontWeight = FontWeights.SemiBold });
                            txtProgressContent.Inlines.Add(new Run(" " + Properties.strings.String_DeclineYourSession));
                            // Marking the transfer as started makes a cancel click during the
                            // remaining delay close the window, instead of taking the
                            // pending-request branch that fires the stop event.
                            isTransferStarted = true;
                            CloseWindowAfterDelay(5); // the "session declined" text will display for 5secs, then close
                            break;

                        case 3:
                            // This stage appends without clearing, so the file count (for example
                            // 3, formatted into the string) follows whatever text stage 0 or 1
                            // left.
                            txtProgressContent.Inlines.Add(new Run(" - " + string.Format(Properties.strings.String_SendingNoFiles, fileCount)));
                            break;

                        case 4:
                            // Completed stage: the progress border moves beside the hidden text,
                            // then the window closes after 7 seconds.
                            MoveProgressBar();
                            CloseWindowAfterDelay(7);  // the session completed text will be displayed for 7s, then close
                            break;

                        case 5:
                            // Assigning Text replaces any runs added by the other stages.
                            txtProgressContent.Text = Properties.strings.Text_Filetransferaborted;
                            HideProgressBar();
                            CloseWindowAfterDelay(5); // the aborted text will be displayed for 5s, then close
                            break;
                    }
                }));
                
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - UpdateStatusText : " + ex.ToString());
            }
        }

        private void CloseWindowAfterDelay(int seconds)
        {
            // The JSON file is deleted at once, before the timer starts, not when the window
            // closes.
            DeleteJsonFile();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };

            // The timer is stopped on its first tick, so Close runs once for this timer.
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                this.Close();
            };
            timer.Start();
        }

        public void DeleteJsonFile()
        {
            try
            {
                // The name comes from App.SendToCounter; a counter of 2 gives SendToFiles2.json
                // under App.dataPath. File.Delete does not throw if the file is missing, and other
                // failures are only logged.
                string tempPath = Path.Combine(App.dataPath, String.Format("SendToFiles{0}.json", App.SendToCounter));
                File.Delete(tempPath);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - DeleteJsonFile : " + ex.ToString());
            }
        }

        public void ShowProgressBar()
        {
            // The row grows to 135 to make room for the progress border, and the flag changes the
            // cancel button's behaviour from dropping a pending request to handling a transfer.
            ProgressGrid.Height = new GridLength(135);
            ProgressBarBorder.Visibility = Visibility.Visible;
            isTransferStarted = true;
        }

        private void MoveProgressBar()
        {
            // The view model's file path text is replaced with the success message.
            ProgressBarVM.ProgressBarDisplayFilePath = Properties.strings.String_SuccessfullySentAllFiles;
            ProgressGrid.Height = new GridLength(95);
            ProgressBarBorder.Margin = new Thickness(5, 0, 15, 0);
            // The border moves to row 0, column 1, taking the place of the status text, which is
            // collapsed next.
            Grid.SetColumn(ProgressBarBorder, 1);
            Grid.SetRow(ProgressBarBorder, 0);
            txtProgressContent.Visibility = Visibility.Collapsed;
        }

        private void HideProgressBar()
        {
            // The row shrinks back to 95, the same height MoveProgressBar uses.
            ProgressGrid.Height = new GridLength(95);
            ProgressBarBorder.Visibility = Visibility.Collapsed;
        }

        private void ProgressBarCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                RPCFTLog.WriteLogFile(string.Format("SendTo -> SendToPopup - ProgressBarCancel_Click : ProgressBarVM.IsTransferGoingOn : {0} | isTransferStarted : {1}", ProgressBarVM.IsTransferGoingOn, isTransferStarted));



                // There are three branches: nothing started yet, a transfer still running (which
                // asks for confirmation), or anything else (completed, declined or stopped), which
                // just closes.
                if (!isTransferStarted)
                {
                    RPCFTLog.WriteLogFile("SendTo -> SendToPopup - Waiting for request but exiting");

                    this.Hide();
                    CloseSendTo();
                }
                else if (ProgressBarVM.IsTransferGoingOn)
                {
                    // ShowMsgBox returns true when Yes is chosen in the Yes/No box.
                    bool msgBoxResult = ShowMsgBox(this, Properties.strings.Text_Doyouwanttocancelthefiletransfer
                            , (int)CommonUtilityFunctions.MsgBoxType.MB_CTRL_YESNO
                            , string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));

                    if (msgBoxResult)
                    {
                        RPCFTLog.WriteLogFile("SendTo -> SendToPopup - Clicked on YES cancel index -> " + ProgressBarVM.TransferIndex + ", channel : " + ProgressBarVM.ChannelNumber + ", transfer : " + ProgressBarVM.IsTransferGoingOn);
                        // The flag is checked again because it can change while the modal box is
                        // open.
                        if (ProgressBarVM.IsTransferGoingOn)
                        {
                            /* the cancel will set the eventStopFT -> this will stop the loop / channel from sending any other files */
                            var eventNameStop = PredefinedGlobalEvents.EVENT_STOP_FT + App.uniqueid + "_" + ProgressBarVM.ChannelNumber;
                            // This opens or creates a named manual-reset event for this channel,
                            // so another thread or process waiting on the same name sees the
                            // signal, and it stays signalled until reset.
                            EventWaitHandle evStopFT = new EventWaitHandle(false, EventResetMode.ManualReset, eventNameStop);

                            evStopFT.Set();
                            RPCFTLog.WriteLogFile("SendTo -> SendToPopup - StopFT Event 2 Set - " + eventNameStop);
                        }
                        this.Hide();
                        RPCFTLog.WriteLogFile("SendTo -> SendToPopup - PopUp Exit");


                        /* after the close of messagebox on YES button */
                        CloseWindowAfterDelay(2);
                        return;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("SendTo -> SendToPopup - Clicked on NO cancel index -> " + ProgressBarVM.TransferIndex + ", channel : " + ProgressBarVM.ChannelNumber + ", transfer : " + ProgressBarVM.IsTransferGoingOn);
                        /* execution will not happen, if No is clicked on message box */
                        return;
                    }
                }

                else
                {
                    // The transfer started but is no longer running, so the window closes at once
                    // with no confirmation.
                    RPCFTLog.WriteLogFile("SendTo -> SendToPopup - Transfer Completed/Stopped PopUp Closed");
                    this.Hide();
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - ProgressBarCancel_Click : " + ex.ToString());
            }
        }

        /* this method is to handle the close button on UI */
        public void CloseSendTo()
        {
            try
            {
                // Channel 0 is used here and in the event name below; this path does not read
                // ProgressBarVM.ChannelNumber.
                App.stopFTDic[0/*ViewerToCid*/] = false;
                FileMainInstance.ViewerToHostDic[0/*ViewerToCid*/] = true; // added to confirm the stop event 

                // The name ends in "_0", matching the channel written to the two dictionaries
                // above.
                var eventNameStop = PredefinedGlobalEvents.EVENT_STOP_FT + App.uniqueid + "_" + 0/*ViewerToCid*/.ToString();
                EventWaitHandle evStopFT = new EventWaitHandle(false, EventResetMode.ManualReset, eventNameStop);
                evStopFT.Set();
                RPCFTLog.WriteLogFile("SendTo -> SendToPopup - StopFT Event 1 Set - " + eventNameStop);

                CloseWindowAfterDelay(2); // the close will set the above event eventStopFT and will close the UI after 2 secs

                RPCFTLog.WriteLogFile("SendTo -> SendToPopup - Transfer Completed - Exit");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup - CloseSendTo : " + ex.ToString());
            }
        }


        /* this method will get triggered if application encounteres any abrupt disconnection or any other cases where it was stopped explicitly
        using close button etc */
        public bool Check_Aborted()
        {
            // This returns true only when a transfer was running, and it clears IsTransferGoingOn,
            // so a second call returns false.
            if (ProgressBarVM.IsTransferGoingOn)
            {
                txtProgressContent.Text = Properties.strings.Text_Filetransferaborted;
                HideProgressBar();
                ProgressBarVM.IsTransferGoingOn = false;
                return true;
            }
            return false;
        }

        /* Creates and arranges the popup window in proper layering if multiple instances are created and alive */
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                double marginFromScreenEdge = 20;
                // ActualHeight can still be 0 at this point, so 170 is used as the fallback
                // height.
                double popupHeight = this.ActualHeight > 0 ? this.ActualHeight : 170; // estimated height of the popup window incase its not defined

                using (var me = Process.GetCurrentProcess())
                {
                    var allProcessesRPCSim = Process.GetProcessesByName(me.ProcessName);
                    int popupIndex = 0;

                    // This counts other processes with the same name that started no later than
                    // this one. If StartTime throws, the empty catch skips that process. Every
                    // other process object is disposed, while the current one is disposed by the
                    // using block.
                    foreach (var proc in allProcessesRPCSim)
                    {
                        try
                        {
                            if (proc.Id != me.Id && proc.StartTime <= me.StartTime)
                            {
                                popupIndex++;
                            }
                        }
                        catch { }
                        finally
                        {
                            if (proc.Id != me.Id)
                            {
                                proc.Dispose();
                            }
                        }
                    }
                    // For example, with height 170, margin 20 and index 2, the offset is 380, so
                    // the top is the work area bottom minus 570. If that rises above the work
                    // area, the popup drops back to the lowest slot.
                    double verticalOffset = (popupHeight + marginFromScreenEdge) * popupIndex;
                    double popupTop = SystemParameters.WorkArea.Bottom - popupHeight - marginFromScreenEdge - verticalOffset;

                    if (popupTop < SystemParameters.WorkArea.Top)
                    {
                        popupTop = SystemParameters.WorkArea.Bottom - popupHeight - marginFromScreenEdge;
                    }
                    this.Top = popupTop;
                    this.Left = SystemParameters.WorkArea.Right - this.Width - marginFromScreenEdge;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SendTo -> @E Exception SendToPopup Positioning: " + ex.Message);
                // On failure, the same 170 height and 20 margin place the popup in the
                // bottom-right slot.
                this.Top = SystemParameters.WorkArea.Bottom - 170 - 20;
                this.Left = SystemParameters.WorkArea.Right - this.Width - 20;
            }
        }

        private void TopGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check guards it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
