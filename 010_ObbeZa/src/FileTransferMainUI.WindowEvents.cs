/*
 * Handles the window-level behaviour of a file-transfer and command-line viewer window. It covers
 * custom title-bar chrome, tooltips shown only for clipped text, click-to-position scroll bars,
 * horizontal wheel scrolling, and a folder watcher that refreshes the local listing. Closing runs
 * in two passes: the first pass saves or discards the terminal text according to a per-host ini
 * preference, closes the socket and disposes the web view, then queues a second Close that the
 * bIsSafeToClose flag lets through. Closed stops any running transfers, clears the process-id
 * entry in the ini file and ends the process. Background work raises and lowers two busy counters,
 * and a 150 ms timer turns those counters into a wait cursor over the matching listing. Progress
 * text and connection messages from the server are marshalled onto the UI thread through the
 * Dispatcher.
 */
using GongSolutions.Wpf.DragDrop;
using System.Drawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Wpf;
using WebSocketSharp;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace ObbeZa
{
    /// <summary>
    /// Logique d'interaction pour FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged,IDropTarget
    {
        /// <summary>
        /// Reads the OS's current zone through the native GetTimeZoneInformation call, then returns
        /// the first system TimeZoneInfo whose standard or daylight name equals the native one. If
        /// no name matches, it returns TimeZoneInfo.Local. If an exception is raised, it returns
        /// null, so callers must handle a null result.
        /// </summary>
        public TimeZoneInfo GetCurrentTimeZone()
        {
            try
            {
              
                    // The native call fills tzi with the zone the OS is set to, and its name
                    // strings are the only link used to find the managed TimeZoneInfo.
                    uint result = GetTimeZoneInformation(out TIME_ZONE_INFORMATION tzi);
                    var timeZones = TimeZoneInfo.GetSystemTimeZones();
                    foreach (var tz in timeZones)
                    {
                        // A match on either name is enough, so the first zone in
                        // GetSystemTimeZones order that shares one of the two names is returned.
                        if (tz.StandardName == tzi.StandardName || tz.DaylightName == tzi.DaylightName)
                        {
                            return tz;
                        }
                    }

                    // Reached when the scan finds no matching name, so the caller still gets a
                    // usable zone.
                    return TimeZoneInfo.Local;
             
            }
            catch (Exception ex )
            {

            }
            return null; 
        }

        /// <summary>
        /// Takes a wall-clock time in exact "HH:mm" form, places it on today's date in
        /// localTimeZone, converts it to UTC and then shifts it to the given offset. For example,
        /// "09:30" in a zone at UTC+02:00 with offset "-05:00" becomes 07:30 UTC and returns
        /// "02:30". The offset must be written as hh:mm. A bare number such as "5" would be parsed
        /// as days, and ToOffset throws for any offset beyond ±14 hours.
        /// </summary>
        public string ConvertLocalTimeToOffset(string localTimeStr, string offset, TimeZoneInfo localTimeZone)
        {
            // ParseExact throws FormatException for any other shape, such as "9:30" or "09:30:00".
            // Only the hour and minute of the parsed value are used.
            DateTime localTime = DateTime.ParseExact(localTimeStr, "HH:mm", CultureInfo.InvariantCulture);

            // Building the value on today's date means the daylight-saving rule in force today
            // decides the UTC shift. A time that falls in a skipped spring-forward hour makes
            // ConvertTimeToUtc throw.
            DateTimeOffset localWithZone = TimeZoneInfo.ConvertTimeToUtc(
                new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, localTime.Hour, localTime.Minute, 0),
                localTimeZone
            );
            TimeSpan offsetTime;
            // A leading '+' is stripped before parsing, while a leading '-' is left in place so
            // TimeSpan.Parse reads the offset as negative.
            if (offset.StartsWith("+"))
            {
                offsetTime = TimeSpan.Parse(offset.TrimStart('+')); 
            }
            else
            {
                offsetTime = TimeSpan.Parse(offset);
            }

            // The UTC ticks are wrapped with a zero offset so ToOffset shifts from UTC. Only hours
            // and minutes are formatted, so results wrap past midnight: 23:00 UTC at "+02:00"
            // gives "01:00".
            var targetTime = new DateTimeOffset(localWithZone.Ticks, TimeSpan.Zero).ToOffset(offsetTime);

            return targetTime.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lets the borderless window be dragged from any area that does not handle the click
        /// itself. DragMove throws if the left button is no longer pressed, and that exception is
        /// caught and logged here.
        /// </summary>
        private void FileTransferMainUIWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    this.DragMove();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception Window_MouseDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs once per close attempt. In FileTransfer mode it asks for confirmation when any
        /// channel is still transferring. In CommandLine mode it always cancels the first attempt
        /// and does its cleanup, then schedules a fresh Close that the bIsSafeToClose check lets
        /// through.
        /// </summary>
        private async void ObbeZa_Closing(object sender, CancelEventArgs e)
        {
            try
            {
            RPCFTLog.WriteLogFile("Start Closing");
            App.IsFTUIOpen = false;
            if (App.ViewerModule == ModuleType.FileTransfer)
            {
                bool bcheckFT = false;
                // Iterates over a snapshot of the keys so that channels added or removed in
                // App.stopFTDic during the loop cannot break the enumeration.
                List<int> keys = new List<int>(App.stopFTDic.Keys);
                foreach (int channelnumber in keys)
                {
                    // A channel counts as in progress only when it is not flagged as stopped and a
                    // transfer in either direction is still active.
                    if (App.GetstopFT(channelnumber) == false)
                    {
                        if (GetViewerToHost(channelnumber) || GetHostToViewer(channelnumber))
                        {                            
                            bcheckFT = true;
                        }
                    }
                }
                if (bcheckFT)
                {
                    // Declining the prompt cancels the close. Accepting it lets the window close,
                    // and the Closed handler then stops the running transfers.
                    if (CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Messagr_FiletransferisinprogressDoyouwanttoabortFileTransfer, 3, "") == false)
                        e.Cancel = true;
                }                
            }
            else if (App.ViewerModule == ModuleType.CommandLine)
            {
                // Set just before the queued Close, so the second pass returns at once and keeps
                // e.Cancel false, which lets the window actually close.
                if (bIsSafeToClose)
                {
                    // The window is actually trying to close the second time.
                    // Return and prevent endless loop.
                    return;
                }

                // This tells the UI the "Cancel" button is clicked 
                // However, we don't want to cancel it for real
                // We will call the close again programmatically to force close the window after the logout
                e.Cancel = true;

                // Detaches the web view from its grid before disposing the hosted window, then
                // drops the reference. Errors during disposal are ignored so the rest of the close
                // sequence still runs.
                Action cleanUpWebView = () =>
                {
                    bIsModernTerminalActive = false;
                    if (TerminalWebView != null)
                    {
                        try
                        {
                            TerminalStyleCMDGrid.Children.Clear();
                            ((System.Windows.Interop.HwndHost)TerminalWebView).Dispose();
                            TerminalWebView = null;
                        }
                        catch {}
                    }
                };

                // The modern terminal closes without saving its text or asking the user,
                // regardless of the stored save preference.
                if (bIsModernTerminalActive)
                {
                    RPCFTLog.WriteLogFile("Closing Modern Terminal (bypassing save popups).");
                    if (bConnected)
                    {
                        UpdateSessionEndTime(false);
                    }
                    // Teardown order: session end time (only while connected), user logout, socket
                    // close, web view disposal. Only after all of these is the safe-to-close flag
                    // set.
                    UserClose(false);
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                        webSock = null;
                    }
                    cleanUpWebView();
                    bIsSafeToClose = true;
                    // WPF throws if Close is called while the window is already closing, so the
                    // second Close is queued on the Dispatcher to run after this handler returns.
                    this.Dispatcher.InvokeAsync(() => { Close(); });
                    return;
                }

                System.Threading.Thread.Sleep(500);
                App.IsCMDUIOpen = false;
                // The ini values decide the path below. A per-host "Save" value of "1" saves the
                // terminal text automatically and "2" closes without saving. "0" or empty asks the
                // user, but only when DesktopIconClick is "true".
                IniFile ini = new IniFile("RPCSettings.ini");
                string strcaption = ini.Read("Login", "DesktopIconClick");
                string removed = ini.Read(App.hostMacID + "Removed", "CmdUtility_Settings");
                string Rmchk = ini.Read(App.hostMacID + "Save", "CmdUtility_Settings");
                RPCFTLog.WriteLogFile("Logout state = "+ strcaption.ToString() +" Rememberme = "+ Rmchk);
                if (Rmchk == "1")
                {
                    // Terminal logs go to a folder named after the product under the user's
                    // Documents folder. Files are named Commandline_<host
                    // description>_<yyyyMMdd_HHmmss>.txt.
                    string strInitialPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProductInfo.Name;
                    string strFileName = "Commandline_" + App.hostdesc + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";

                    if (System.IO.Directory.Exists(strInitialPath) == false)
                    {
                        System.IO.Directory.CreateDirectory(strInitialPath);
                    }
                    // The handler yields at this await, but e.Cancel was already set to true
                    // above, so the first close attempt stays cancelled whatever happens
                    // afterwards.
                    string info = await GetAllTerminalTextAsync();
                    string filePath = strInitialPath + "\\" + strFileName;
                    File.WriteAllText(filePath, info);
                    // The main window is hidden so only the popup that shows the saved path
                    // remains visible until it is dismissed.
                    this.Visibility = Visibility.Hidden;
                    SavePopup obj = new SavePopup();
                    obj.Savedpath.Text = filePath;
                    obj.ShowDialog();
                    if (bConnected)
                    {
                        UpdateSessionEndTime(false);
                    }
                    UserClose(false);
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                        webSock = null;
                    }
                    cleanUpWebView();
                    bIsSafeToClose = true;
                    this.Dispatcher.InvokeAsync(() => { this.Close(); });
                    return;
                }
                else if (Rmchk == "2")
                {
                    if (bConnected)
                    {
                        UpdateSessionEndTime(false);
                    }
                    UserClose(false);
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                        webSock = null;
                    }
                    cleanUpWebView();
                    bIsSafeToClose = true;
                    this.Dispatcher.InvokeAsync(() => { this.Close(); });
                    return;
                }
                else
                {
                    // If DesktopIconClick is not "true", or Save holds a value other than "0",
                    // "1", "2" or empty, nothing below runs. e.Cancel stays true and the window
                    // remains open.
                    if (strcaption.ToLower() == "true")
                    {
                        if (Rmchk == "0" || string.IsNullOrEmpty(Rmchk))
                        {
                            CloseConfirmation dlgConfirm = new CloseConfirmation();
                            dlgConfirm.Owner = this;
                            dlgConfirm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            // Dims the terminal while the modal confirmation dialog is open. Both
                            // outcomes of the dialog restore full opacity.
                            this.Opacity = 0.3;
                            // A true result means the user chose to save the terminal text before
                            // closing.
                            if (dlgConfirm.ShowDialog() == true)
                            {
                                this.Opacity = 1;
                                string strInitialPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProductInfo.Name;
                                SaveFileDialog dlgSaveCommands = new SaveFileDialog();
                                dlgSaveCommands.Filter = "Text Files(*.txt)|*.txt|All(*.*)|*";
                                dlgSaveCommands.FileName = "Commandline_" + App.hostdesc + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
                                if (System.IO.Directory.Exists(strInitialPath))
                                {
                                    dlgSaveCommands.InitialDirectory = strInitialPath;
                                }
                                else
                                {
                                    System.IO.Directory.CreateDirectory(strInitialPath);
                                    dlgSaveCommands.InitialDirectory = strInitialPath;
                                }
                                // Cancelling the file dialog returns with e.Cancel still true, so
                                // the window stays open and the preference is not written.
                                if (dlgSaveCommands.ShowDialog() == true)
                                {
                                    string info = await GetAllTerminalTextAsync();
                                    File.WriteAllText(dlgSaveCommands.FileName, info);
                                }
                                else
                                {
                                    return;
                                }
                                // With "always" ticked, "1" is stored so later closes take the
                                // automatic-save branch without asking.
                                if (dlgConfirm.bAlways)
                                    ini.Write(App.hostMacID + "Save", "1", "CmdUtility_Settings");
                                else
                                    ini.Write(App.hostMacID + "Save", "0", "CmdUtility_Settings");
                                UpdateSessionEndTime(false);
                                cleanUpWebView();
                                UserClose(false);
                                if (webSock != null)
                                {
                                    webSock.CloseConnection();
                                    webSock = null;
                                } 
                                bIsSafeToClose = true;
                                this.Dispatcher.InvokeAsync(() => { Close(); });
                            }
                            else
                            {
                                this.Opacity = 1;
                                // A false result covers two cases. If the dialog was dismissed
                                // (bClosed), the close stays cancelled. Otherwise the user chose
                                // to close without saving.
                                if (dlgConfirm.bClosed)
                                    e.Cancel = true;
                                // With "always" ticked, "2" is stored so later closes skip both
                                // saving and the prompt.
                                if (dlgConfirm.bAlways)
                                    ini.Write(App.hostMacID + "Save", "2", "CmdUtility_Settings");
                                else
                                    ini.Write(App.hostMacID + "Save", "0", "CmdUtility_Settings");

                                if (!dlgConfirm.bClosed)
                                {
                                    if (bConnected)
                                    {
                                        UpdateSessionEndTime(false);
                                    }
                                    cleanUpWebView();
                                    UserClose(false);
                                    if (webSock != null)
                                    {
                                        webSock.CloseConnection();
                                        webSock = null;
                                    }   
                                    bIsSafeToClose = true;
                                    this.Dispatcher.InvokeAsync(() => { Close(); });
                                }
                            }
                        }
                    }
                }
            }
            // Also logged on the paths that leave the window open, so this entry alone does not
            // mean the window closed.
            RPCFTLog.WriteLogFile("End Closing");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ ObbeZa_Closing : " + ex.ToString());
            }

        }

        /// <summary>
        /// Runs after the window has closed. Both module types end by terminating the whole process
        /// with exit code 0, and the catch block does the same after logging an exception.
        /// </summary>
        private void ObbeZa_Closed(object sender, EventArgs e)
        {
            try
            {
                RPCFTLog.WriteLogFile("Start Closed");
                if (App.ViewerModule == ModuleType.FileTransfer)
                {
                    // The session end time is recorded on a thread-pool task so it can run
                    // alongside the stopping of the remaining transfers.
                    Task Session_Summary_task = Task.Run(() => { UpdateSessionEndTime(false);  }); 
                    List<int> keys = new List<int>(App.stopFTDic.Keys);
                    foreach (int channelnumber in keys)
                    {
                        if (App.GetstopFT(channelnumber) == false)
                        {
                            if (GetViewerToHost(channelnumber) || GetHostToViewer(channelnumber))
                            {
                                RPCFTLog.WriteLogFile("Transfer In Progress : " + channelnumber.ToString());
                                // Called only for channels that are neither stopped nor idle,
                                // matching the check made while the window was closing.
                                StopFileTransferProgressbar(channelnumber);
                            }
                        }
                    }
                    //Give time to release the ini file before writing to it
                    System.Threading.Thread.Sleep(100);
                    IniFile ini = new IniFile("RPCSettings.ini");
                    // Blanks this host's FtPid entry in RPCSettings.ini.
                    ini.Write("FtPid", "", App.hostMacID);
                    // Restores the normal cursor in case the busy timer had left the wait cursor
                    // in place.
                    Mouse.OverrideCursor = Cursors.Arrow;
                    UserClose(false); 
                    if (!Session_Summary_task.IsCompleted)
                    {
                        // Waits at most 5 seconds. If the task is still running after that,
                        // Environment.Exit below ends it together with the process.
                        Session_Summary_task.Wait(TimeSpan.FromSeconds(5));
                    }
                    
                }
                else if (App.ViewerModule == ModuleType.CommandLine)
                {
                    IniFile ini = new IniFile("RPCSettings.ini");
                    // Blanks this host's FtCMDPid entry in RPCSettings.ini.
                    ini.Write("FtCMDPid", "", App.hostMacID);
                }
                RPCFTLog.WriteLogFile("End Closed");
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ ObbeZa_Closed : " + ex.ToString());
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Moves the caret to the end after every text change, so the newest end of long text stays
        /// in view. A sender that is not a TextBox makes the cast throw, which is logged.
        /// </summary>
        private void PART_EditableTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ((TextBox)sender).CaretIndex = ((TextBox)sender).Text.ToString().Length;
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ PART_EditableTextBox_TextChanged : " + Ex.ToString());
            }


        }

        /// <summary>
        /// Measures the text at the block's own font, size and culture. If it fits within the
        /// block's ActualWidth, marking the event handled cancels the tooltip. For example, text
        /// measuring 180 px in a 200 px block shows no tooltip, while 240 px does.
        /// </summary>
        private void FileTransferTextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                var textBlock = (sender as TextBlock);

                // Text + Font details (used in ToolTip)
                var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                var formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);

                // ToolTip Open..Can be cancelled
                if (!(formattedText.Width > textBlock.ActualWidth))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ FileTransferTextBlock_ToolTipOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Same rule as for the TextBlock: the tooltip opens only when the measured text is wider
        /// than the TextBox's ActualWidth.
        /// </summary>
        private void FileTransferTextBox_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                var textBox = (sender as TextBox);

                // Text + Font details (used in ToolTip)
                var typeface = new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch);
                var formattedText = new FormattedText(textBox.Text, Thread.CurrentThread.CurrentCulture, textBox.FlowDirection, typeface, textBox.FontSize, textBox.Foreground);

                // ToolTip Open..Can be cancelled
                if (!(formattedText.Width > textBox.ActualWidth))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ FileTransferTextBox_ToolTipOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Every bound window command is always enabled, so the custom title-bar buttons never grey
        /// out.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = true;
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ CommandBinding_CanExecute : " + Ex.ToString());
            }
        }

        /// <summary>
        /// The custom title-bar buttons route through SystemCommands, so minimize, maximize and
        /// restore behave like the standard window buttons.
        /// </summary>
        private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                SystemCommands.MinimizeWindow(this);
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ CommandBinding_Executed_Minimize : " + Ex.ToString());
            }
        }

        private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                SystemCommands.MaximizeWindow(this);
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ CommandBinding_Executed_Maximize : " + Ex.ToString());
            }
        }

        private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                SystemCommands.RestoreWindow(this);
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ CommandBinding_Executed_Restore : " + Ex.ToString());
            }
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
            // Starts the normal close sequence, which raises the Closing handler above.
            SystemCommands.CloseWindow(this);
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ CommandBinding_Executed_Close : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Swaps the maximize and restore buttons so only the relevant one shows. It also pads the
        /// content with an 8-pixel border while maximized and removes it otherwise.
        /// </summary>
        private void MainWindowStateChangeRaised(object sender, EventArgs e)
        {
            try
            {
            if (WindowState == WindowState.Maximized)
            {
                MainWindowBorder.BorderThickness = new Thickness(8);
                RestoreButton.Visibility = Visibility.Visible;
                MaximizeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                MainWindowBorder.BorderThickness = new Thickness(0);
                RestoreButton.Visibility = Visibility.Collapsed;
                MaximizeButton.Visibility = Visibility.Visible;
            }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ MainWindowStateChangeRaised : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Makes a click on the vertical track jump straight to the clicked point instead of
        /// paging. The click's fraction of the bar height is scaled by Maximum plus ViewportSize,
        /// which is the whole content extent. For example, a 200 px bar with Maximum 600 and
        /// ViewportSize 200 gives 800, and a click at Y=50 scrolls to 200.
        /// </summary>
        private void VerticalScrollBarRepeatButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
            RepeatButton button = (RepeatButton)sender;
            if (button != null)
            {
                ScrollBar scrollBar = (ScrollBar)button.TemplatedParent;
                if (scrollBar != null)
                {
                    ScrollViewer scrollViewer = (ScrollViewer)scrollBar.TemplatedParent;
                    if (scrollViewer != null)
                    {
                        var ht = scrollBar.ActualHeight;
                        if (ht > 0)
                        {
                            var TotalValue = scrollBar.Maximum + scrollBar.ViewportSize;
                            var positionValue = (e.GetPosition(scrollBar).Y / ht) * TotalValue;
                            scrollViewer.ScrollToVerticalOffset(positionValue);
                        }
                        // Handled is set even when the height is zero, so the RepeatButton's own
                        // page-scrolling never runs while this template is in use.
                        e.Handled = true;
                    }
                }
            }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ VerticalScrollBarRepeatButton_PreviewMouseLeftButtonDown : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Horizontal version of the same jump: the click's X fraction of the bar width is scaled
        /// by Maximum plus ViewportSize. For example, a click at 100 px on a 400 px bar with a
        /// total of 1200 scrolls to 300.
        /// </summary>
        private void HorizontalScrollBarRepeatButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
            RepeatButton button = (RepeatButton)sender;
            if (button != null)
            {
                ScrollBar scrollBar = (ScrollBar)button.TemplatedParent;
                if (scrollBar != null)
                {
                    ScrollViewer scrollViewer = (ScrollViewer)scrollBar.TemplatedParent;
                    if (scrollViewer != null)
                    {
                        var wd = scrollBar.ActualWidth;
                        if (wd > 0)
                        {
                            var TotalValue = scrollBar.Maximum + scrollBar.ViewportSize;
                            var positionValue = (e.GetPosition(scrollBar).X / wd) * TotalValue;
                            scrollViewer.ScrollToHorizontalOffset(positionValue);
                        }
                        e.Handled = true;
                    }
                }
            }
                }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ HorizontalScrollBarRepeatButton_PreviewMouseLeftButtonDown : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Marks the click as handled so it does not reach ancestor mouse handlers.
        /// </summary>
        private void HorizontalQueueScrollBarBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Turns wheel movement over the transfer list into horizontal scrolling. A negative Delta
        /// (wheel pulled toward the user) moves one line right and a positive one moves one line
        /// left, whatever the size of the Delta.
        /// </summary>
        private void MultipleFTListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
            ListView listView = sender as ListView;

            if (listView != null)
            {
                ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(listView);
                if (scrollViewer != null && e != null)
                {
                    // Scroll horizontally based on mouse wheel
                    if (e.Delta < 0)
                    {
                        scrollViewer.LineRight();
                    }
                    else
                    {
                        scrollViewer.LineLeft();
                    }

                    //this method call fix the mouse scroll issue in second time.
                    scrollViewer.UpdateLayout();

                    // Mark the event as handled to prevent vertical scrolling
                    e.Handled = true;
                }
            }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ MultipleFTListView_PreviewMouseWheel : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Depth-first search in which each child is tested and then its whole subtree is searched
        /// before moving to the next sibling. It returns the first element of type T found, or null
        /// if there is none or an exception occurs.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            try { 
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is T)
                {
                    return (T)child;
                }

                var childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ FindVisualChild : " + Ex.ToString());
            }

            return null;
        }
        #region localwatcher funcitons
        /// <summary>
        /// Keeps exactly one watcher: the previous one is disposed before a new one is created for
        /// sFolderPath. Only the folder itself is watched, and only change, create and delete
        /// events are subscribed. Setting Path throws if the folder does not exist, and that
        /// exception is logged.
        /// </summary>
        private void AddWatcherToLocalListing(string sFolderPath)
        {
            try
            {
                if (LocalWatcher != null)
                {
                    LocalWatcher.Dispose();
                    LocalWatcher = null;
                }

                LocalWatcher = new FileSystemWatcher();
                LocalWatcher.Path = sFolderPath;
                LocalWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite
                    | NotifyFilters.LastAccess;
                LocalWatcher.Changed += new FileSystemEventHandler(OnFolderChanged);
                LocalWatcher.Created += new FileSystemEventHandler(OnFolderChanged);
                LocalWatcher.Deleted += new FileSystemEventHandler(OnFolderChanged);
                LocalWatcher.EnableRaisingEvents = true;

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ AddWatcherToLocalListing : " + Ex.ToString());
            }
        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread. Every event relists the whole
        /// watched folder, so a single file copy that raises several Changed events triggers
        /// several refreshes.
        /// </summary>
        private void OnFolderChanged(object source, FileSystemEventArgs e)
        {
            try
            {
        
                FileSystemWatcher watcher = source as FileSystemWatcher;
                if (watcher != null)
                {
                    
                    LocalFilesFolderListing(watcher.Path, true, true);

                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ OnFolderChanged : " + Ex.ToString());
            }


        }
        #endregion
        /// <summary>
        /// Counts pending remote operations, so the side stays busy until every overlapping
        /// operation has ended. Volatile.Read makes sure increments from other threads are seen.
        /// </summary>
        private bool IsRemoteBusy
        {
            get { return Volatile.Read(ref nRemoteBusyCount) > 0; }
        }

        /// <summary>
        /// Increments on true and decrements on false. A decrement below zero is reset to 0, so a
        /// stray "not busy" call cannot cancel a later "busy" call: from 0, a false gives -1 then
        /// 0, and the next true gives 1. The timer update is queued on the Dispatcher because the
        /// DispatcherTimer belongs to the UI thread.
        /// </summary>
        private void SetRemoteBusy(bool bBusy)
        {
            try
            {
                if (bBusy)
                {
                    Interlocked.Increment(ref nRemoteBusyCount);
                }
                else if (Interlocked.Decrement(ref nRemoteBusyCount) < 0)
                {
                    Interlocked.Exchange(ref nRemoteBusyCount, 0);
                }


                this.Dispatcher.BeginInvoke(new Action(UpdateBusyCursorTimer));
               
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ SetRemoteBusy : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Counts pending local operations in the same way as the remote counter.
        /// </summary>
        private bool IsLocalBusy
        {
            get { return Volatile.Read(ref nLocalBusyCount) > 0; }
        }

        /// <summary>
        /// Local counterpart of SetRemoteBusy, with the same clamping of the counter at zero and
        /// the same Dispatcher-queued timer update.
        /// </summary>
        private void SetLocalBusy(bool bBusy)
        {
            try
            {
                if (bBusy)
                {
                    Interlocked.Increment(ref nLocalBusyCount);
                }
                else if (Interlocked.Decrement(ref nLocalBusyCount) < 0)
                {
                    Interlocked.Exchange(ref nLocalBusyCount, 0);
                }

                this.Dispatcher.BeginInvoke(new Action(UpdateBusyCursorTimer));
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ SetLocalBusy : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Creates the 150 ms timer the first time either side becomes busy and restarts it when
        /// needed. It stops the timer once both counters reach zero.
        /// </summary>
        private void UpdateBusyCursorTimer()
        {
            try
            {
                if (IsRemoteBusy || IsLocalBusy)
                {
                    if (busyCursorTimer == null)
                    {
                        busyCursorTimer = new DispatcherTimer();
                        busyCursorTimer.Interval = TimeSpan.FromMilliseconds(150);
                        busyCursorTimer.Tick += BusyCursorTimer_Tick;
                    }
                    if (!busyCursorTimer.IsEnabled)
                    {
                        busyCursorTimer.Start();
                    }
                }
                else
                {
                    busyCursorTimer?.Stop();
                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateBusyCursorTimer : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Tests the pointer against the element's own bounds, with the edges included. An element
        /// that is null or not visible never counts as hovered.
        /// </summary>
        private static bool IsMouseOverElement(FrameworkElement element)
        {
            if (element == null || !element.IsVisible)
            {
                return false;
            }

            var pos = Mouse.GetPosition(element);
            return pos.X >= 0 && pos.Y >= 0 && pos.X <= element.ActualWidth && pos.Y <= element.ActualHeight;
        }

        /// <summary>
        /// On each tick the timer stops itself once both sides are idle, and leaves the cursor
        /// alone while the window is inactive. Otherwise it shows the wait cursor only when the
        /// pointer is over the listing whose side is busy. With only the remote side busy, hovering
        /// over the left listing keeps the arrow.
        /// </summary>
        private void BusyCursorTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!IsRemoteBusy && !IsLocalBusy)
                {
                    busyCursorTimer.Stop();
                    return;
                }

                if (!IsActive)
                {
                    return;
                }

                bool bShowWait =
                    (IsRemoteBusy && IsMouseOverElement(RightFolderListing)) ||
                    (IsLocalBusy && IsMouseOverElement(LeftFolderListing));

                if (bShowWait)
                {
                    // The cursor is set only when it changes, and it is reset only if it is
                    // currently Wait, so other cursor overrides are not replaced.
                    if (Mouse.OverrideCursor != Cursors.Wait)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                }
                else if (Mouse.OverrideCursor == Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("E @ BusyCursorTimer_Tick : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Does work only in single-transfer mode and ignores every call when multiple transfers
        /// are supported. Messages are matched with Contains against localized resource strings. An
        /// "acquiring details" message dims the grid, any terminal message closes the popup and
        /// restores opacity, and every message is appended to the comments box.
        /// </summary>
        public void UpdateProgress(string strText,int channelnumber = 0)
        {
            if (!App.bSupportMultipleFT)
            {
                if (strText.Contains(global::ObbeZa.Properties.strings.Text_Acquiringfiledetails))
                {
                    // Dispatcher.Invoke runs synchronously, so the caller waits until the UI
                    // thread has applied the change.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                    {
                        FTGrid.Opacity = 0.3;
                    }));
                }

                //Close popup before showing error msg. when file transfer aborting from the left progress.
                if (strText.Contains(global::ObbeZa.Properties.strings.Text_Filetransferaborted) || strText.Contains(global::ObbeZa.Properties.strings.Text_error))
                {
                    FTP_Close();
                }

                if (strText.Contains(global::ObbeZa.Properties.strings.Text_error) || strText.Contains(global::ObbeZa.Properties.strings.Text_SkippedtheFiletransfer)
                    || strText.Contains(global::ObbeZa.Properties.strings.Text_SkippedFiletransfer) || strText.Contains(global::ObbeZa.Properties.strings.Text_Filetransferaborted)
                    || strText.Contains(global::ObbeZa.Properties.strings.Text_Filetransfercomplete) || strText.Contains(global::ObbeZa.Properties.strings.Text_Filetransfersuccessfullycompleted))
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                    {
                        FTP_Close();
                        FTGrid.Opacity = 1;
                    }));
                }

                // A newline is added only before text that follows existing text, so the first
                // line has no leading break.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    // Keep updating the progress from the server, else newer progress wont be visible
                    if (Comments.Text.IsNullOrEmpty())
                        Comments.AppendText(strText);
                    else
                        Comments.AppendText("\n" + strText);
                }));
            }

        }
        
        /// <summary>
        /// Any non-empty message closes both sockets so the next reconnect starts fresh. Repeating
        /// the previous message leaves the label unchanged. An empty message after a non-empty one
        /// closes nothing and clears the label, and the label is updated only in FileTransfer mode.
        /// </summary>
        public void UpdateConnectionStatus(string msg)
        {
            try
            {
                //Closing again so that reconnect call goes fresh
                //Note : Should not close the socket when there is no message  and it is already closed
                if (msg != "")
                {
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }

                    // to reconnect in case there is a problem with both sockets
                    if (webSock2 != null)
                    {
                        webSock2.CloseConnection();
                    }
                }

                if (previousmsg == msg)
                {
                    return;
                }

                if (App.ViewerModule == ModuleType.FileTransfer)
                {
                    // BeginInvoke queues the label change without blocking the calling thread.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                    {
                        ReconnectionMessage.Text = msg;
                    }));
                    
                }

                // The message is stored only after it has been shown, so the early return above
                // skips duplicates but not new messages.
                previousmsg = msg;
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile(" Exception while updating connection status : " + Ex.Message);
            }
        }
    }
}
