/*
 * Handles closing and toolbar actions for the transfer and command-line window. The close paths
 * (UserClose, CloseFTWindow, OnClose) may send a one-byte command to the host, tell the parent
 * over the pipe, close the LAN and web sockets, abort every per-transfer worker thread and end the
 * process. ExecuteWithDelay spaces out reconnection retries and gives up after a fixed count.
 * Drive-removal events stop affected transfers through named events and shared abort flags. The
 * toolbar handlers save terminal text, connect or disconnect, focus or launch a matching viewer
 * session, and apply and persist the hidden-item filter of both listings.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Printing;
using System.Windows.Resources;
using System.Windows.Media;
using System.Data;
using Microsoft.Win32;
using System.Web.UI.WebControls;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using System.Windows.Forms.VisualStyles;
using System.Windows.Threading;
using System.Web.UI;
using System.Windows.Media.Animation;
using Size = System.Drawing.Size;
using Point = System.Windows.Point;
using Color = System.Drawing.Color;
using ToolTip = System.Windows.Controls.ToolTip;
using MenuItem = System.Windows.Controls.MenuItem;
using Image = System.Windows.Controls.Image;
using ObbeZa.Common;
using Microsoft.Web.WebView2.Core;
using System.Windows.Input;
using System.Management;
using System.Web.Script.Serialization;
using Cursors = System.Windows.Input.Cursors;
using Newtonsoft.Json.Linq;
using Keys = System.Windows.Forms.Keys;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, GongSolutions.Wpf.DragDrop.IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Counts and paces one reconnection retry and returns (stop, retry, newCount). The
        /// incoming Retry value is never read, because each branch sets it. From count 0 it becomes
        /// 1, waits 5 seconds and returns (false, true, 1). Below 100 the caller keeps retrying, so
        /// a full run waits about 500 seconds. Cancelling the wait returns (true, false, count)
        /// without ending the window.
        /// </summary>
        private async Task<Tuple<bool, bool, int>> ExecuteWithDelay(bool Retry, int nRetryCount, int itansferindex, CancellationToken cancellationToken = default)
        {
            if (nRetryCount < 100)
            {
                nRetryCount++;
                Retry = true;
                // Index 0 is treated specially: only for it is the main LAN socket closed here,
                // and on exhaustion the whole window is closed.
                if (itansferindex == 0)
                {
                    CloseLanMainSocketIfRunning();
                }
                try
                {                                        
                    // Task.Delay throws TaskCanceledException when the token is cancelled, and the
                    // catch below turns that into a stop result rather than an error.
                    await Task.Delay(5000, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    Retry = false;
                    return Tuple.Create(true, Retry, nRetryCount);
                }
                return Tuple.Create(false, Retry, nRetryCount);
            }
            else
            {                
                Retry = false;
                // Past 100 retries the shared abort flag for this transfer index is raised, so
                // code that reads App.abortFTDic for that index sees the transfer as aborted.
                App.abortFTDic[itansferindex] = true;
                if (itansferindex == 0)
                {
                    CloseLanMainSocketIfRunning();

                    if (webSock != null)
                    {
                        this.webSock.CloseConnection();
                    }

                    RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
                    UpdateProgress(global::ObbeZa.Properties.strings.Error_UnabletotransferfileTryagain, 0);
                    // OnClose ends the process, so for index 0 the return below is not expected to
                    // run.
                    OnClose();
                }
                else
                {
                    RPCFTLog.WriteLogFile("File transfer aborted @ ExecuteWithDelay : " + itansferindex);
                }
                return Tuple.Create(true, Retry, nRetryCount);
            }
        }

        private void backupTimer_Tick(object sender, EventArgs e)
        {
            // Clears the reconnection status text when the backup timer fires.
            ReconnectionMessage.Text = string.Empty;
        }
        

        /// <summary>
        /// Sends USER_CLOSE to the host and, only in the FileTransfer module, tears down pipes,
        /// sockets and worker threads. With exit true (the default) it then ends the process with
        /// code 0 even if teardown threw, since the outer catch only logs.
        /// </summary>
        public void UserClose(bool exit = true)
        {
            try
            {
                RPCFTLog.WriteLogFile("UserClose Send 47");
                byte[] MSGPackage = new byte[1];
                MSGPackage[0] = Convert.ToByte(CommandType.USER_CLOSE);
                try
                {
                    // A failed send is ignored so that local teardown still runs when the
                    // connection is already gone.
                    SocketCommunication.GetInstance.Send(MSGPackage, 1, 0);
                    // Pauses 100 ms after sending, before the sockets are closed below.
                    Thread.Sleep(100);
                }
                catch (Exception)
                {
                }


                if (App.ViewerModule == ModuleType.FileTransfer)
                {
                    try
                    {
                        // The pipe message is only sent when not launched from the suite and a
                        // pipe exists; a write failure is swallowed so shutdown continues.
                        if (!App.suiteLaunch && ClientPipe != null)
                        {
                            this.ClientPipe.WriteMessage("106|FT Closed");
                        }
                    }
                    catch (Exception)
                    {
                    }
                    
                    // bCloseFT is raised before the sockets close.
                    bCloseFT = true;
                    CloseLanMainSocketIfRunning();
                    if (webSock != null)
                    {
                        this.webSock.CloseConnection();
                    }
                    AbortSuiteFTLanThread();
                    // The keys are copied into a list first, so the loop does not enumerate the
                    // live dictionary while threads are looked up and aborted.
                    var keys = new List<int>(ViewerTohostThreadDic.Keys);
                    foreach (var key in keys)
                    {
                        var th = GetViewerTohostThread(key);
                        if (th != null && th.IsAlive)
                            th.Abort();
                    }

                    var keys2 = new List<int>(HostToViewerThreadDic.Keys);
                    foreach (var key in keys2)
                    {
                        var th = GetHostToViewerThread(key);
                        if (th != null && th.IsAlive)
                            th.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UserClose : " + ex.ToString());
            }
            RPCFTLog.WriteLogFile("End User Closing : " + exit);
            if (exit)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Tells the host the window is closing, unless the close came from the host (bH2VClose
        /// true), and then runs OnClose. A send failure is ignored so that the local close always
        /// happens.
        /// </summary>
        public void CloseFTWindow(bool bH2VClose = false)
        {
            if (!bH2VClose)
            {
                byte[] MSGPackage = new byte[1];
                MSGPackage[0] = Convert.ToByte(CommandType.HOST_2_VIEWER_FT_CLOSE);
                try
                {
                    SocketCommunication.GetInstance.Send(MSGPackage, 1, 0);
                }
                catch
                {
                }
            }

            OnClose();
        }
       
       
        /// <summary>
        /// Runs the same teardown as UserClose and then shuts down the WPF application and kills
        /// the current process on the dispatcher thread. Any exception in teardown, such as a null
        /// ClientPipe when not suite-launched, skips the remaining steps and goes straight to the
        /// shutdown in the catch. The process ends there, so the second shutdown block is reached
        /// only when teardown succeeded.
        /// </summary>
        public void OnClose()
        {
            try
            {
                if (!App.suiteLaunch)
                {
                    this.ClientPipe.WriteMessage("106|FT Closed");
                }
                bCloseFT = true;
                CloseLanMainSocketIfRunning();
                if (webSock != null)
                {
                    this.webSock.CloseConnection();
                }
                AbortSuiteFTLanThread();
                var keys = new List<int>(ViewerTohostThreadDic.Keys);
                foreach (var key in keys)
                {
                    var th = GetViewerTohostThread(key);
                    if (th != null && th.IsAlive)
                        th.Abort();
                }

                var keys2 = new List<int>(HostToViewerThreadDic.Keys);
                foreach (var key in keys2)
                {
                    var th = GetHostToViewerThread(key);
                    if (th != null && th.IsAlive)
                        th.Abort();
                }
            }
            catch (Exception)
            {
                // Dispatcher.Invoke is synchronous, so Kill runs before this method would return.
                // Shutdown alone only starts WPF shutdown.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                    return;
                }));
            }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
            {
                System.Windows.Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
                return;
            }));
        }

        /// <summary>
        /// Queues an empty delegate at ApplicationIdle priority on the object's dispatcher.
        /// BeginInvoke returns at once, so the caller does not wait for pending layout or render
        /// work to finish.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            obj.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new NoArgDelegate
             (delegate () { return; }));
        }

        /// <summary>
        /// A missing index reads as false, so transfers never set are treated as not resuming.
        /// </summary>
        public bool GetResumeTransfer(int index)
        {
            return ResumeTransferDic.ContainsKey(index) && ResumeTransferDic[index];
        }

        /// <summary>
        /// Overwrites any existing value for the index by removing and re-adding under
        /// _ResumeTransferDictLock. Add would throw on a duplicate key without the remove.
        /// </summary>
        public void SetResumeTransfer(int index, bool value)
        {
            lock (_ResumeTransferDictLock)
            {
                if (ResumeTransferDic.ContainsKey(index))
                {
                    ResumeTransferDic.Remove(index);
                }

                ResumeTransferDic.Add(index, value);
            }
        }

        /// <summary>
        /// Handles a drive being added or removed. On "Removed" it stops every running transfer
        /// whose local or remote path lies on that drive. Whatever the event type, it refreshes the
        /// local listing when a local event happens while the left pane shows the computer view.
        /// </summary>
        private void OnDriveActionChanged(string driveName, string eventType, DriveType type, string triggeredFrom = "Local")
        {
            RPCFTLog.WriteLogFile(string.Format("{0} Drive({1}) {2} {3}: ", triggeredFrom, type, driveName, eventType));
            if (eventType == "Removed")
            {
                // The prefix match ignores case: for driveName "E:\\", a transfer with LocalPath
                // "e:\\data\\a.txt" is selected. Empty or null paths never match. ToList fixes the
                // set before the background task runs.
                var stuckTransfers = MultipleFTList
                            .Where(vm => vm.IsTransferGoingOn &&
                                 ((!string.IsNullOrEmpty(vm.LocalPath) && vm.LocalPath.StartsWith(driveName, StringComparison.OrdinalIgnoreCase)) ||
                                  (!string.IsNullOrEmpty(vm.RemotePath) && vm.RemotePath.StartsWith(driveName, StringComparison.OrdinalIgnoreCase))))
                            .ToList();

                if (stuckTransfers.Count > 0)
                {
                    RPCFTLog.WriteLogFile("Stoping the on going FT in " + driveName + " drive");
                    // BeginInvoke shows the error box without blocking this handler, so stopping
                    // the transfers below starts while the message is still open.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CommonUtilityFunctions.ShowMsgBox(
                                                   System.Windows.Application.Current.MainWindow,
                                                   global::ObbeZa.Properties.strings.String_FtExternalDrive_ErrorMsg,
                                                   1,
                                                   global::ObbeZa.Properties.strings.Text_Error_cap);
                    }));
                    Task.Run(() =>
                    {
                        foreach (var transfer in stuckTransfers)
                        {
                            var itransferIndex = transfer.TransferIndex;
                            // Setting this flag interrupts the PUT/GET data loop for the transfer
                            // index.
                            App.FileNotExistDic[itransferIndex] = true; //for interupting the PUT/GET data transfer 

                            // The event name joins EVENT_STOP_FT, App.uniqueid, an underscore and
                            // the channel number, so each channel has its own stop signal.
                            var stopEventName = $"{PredefinedGlobalEvents.EVENT_STOP_FT}{App.uniqueid}_{transfer.ChannelNumber}";
                            try
                            {
                                // Opening a named manual-reset event with the same name gives this
                                // process the same kernel event as any other holder. Set leaves it
                                // signalled after this handle is disposed while other handles stay
                                // open.
                                using (var evt = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, stopEventName))
                                {
                                    RPCFTLog.WriteLogFile(string.Format("Signaling stop for channel {0} on drive {1}", transfer.ChannelNumber, driveName));
                                    evt.Set();
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile($"Failed to signal stop for {stopEventName}: {ex}");
                            }                         
                     
                            // Invoke is synchronous, so each transfer's row shows the aborted text
                            // before the next transfer is signalled.
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                UpdateMultipleTransferCommentsUI(itransferIndex, global::ObbeZa.Properties.strings.Text_Filetransferaborted, true);
                            }));
                        }
                    });
                }
            }

            // Refreshes on any event type, added or removed, but only when the event is local and
            // the left header text contains "Computer".
            if (triggeredFrom == "Local" && LeftHeader.Text.ToString().Contains("Computer"))
            {
                LocalRefresh_Click(null, null);
            }
        }
        #region FILETRANSFER UI EVENTS

        

        /// <summary>
        /// Saves the terminal text to a file chosen by the user. The default name is "Commandline_"
        /// plus the host description plus a local yyyyMMdd_HHmmss timestamp and ".txt". The dialog
        /// opens in Documents\&lt;ProductInfo.Name&gt;, which is created if missing. Nothing is
        /// written if the dialog is cancelled.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The text is read before the dialog opens, so output that arrives while the dialog is
            // up is not included.
            string terminalString = await GetAllTerminalTextAsync();
            string envpath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + ProductInfo.Name;

            SaveFileDialog oSaveFileDialog = new SaveFileDialog();
            oSaveFileDialog.Filter = "Text Files(*.txt)|*.txt|All(*.*)|*";

            oSaveFileDialog.FileName = "Commandline_" + App.hostdesc + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
            if (System.IO.Directory.Exists(envpath))
            {
                oSaveFileDialog.InitialDirectory = envpath;
            }
            else
            {
                System.IO.Directory.CreateDirectory(envpath);
                oSaveFileDialog.InitialDirectory = envpath;
            }

            bool? Result = oSaveFileDialog.ShowDialog();
            if (Result == true)
            {
                File.WriteAllText(oSaveFileDialog.FileName, terminalString);
            }
        }
        /// <summary>
        /// Gets the terminal text from the web terminal when it is active and initialised, and
        /// otherwise from the legacy console. A script failure is logged and returns an empty
        /// string instead of falling back to the console.
        /// </summary>
        public async Task<string> GetAllTerminalTextAsync()
        {
            if (bIsModernTerminalActive && TerminalWebView != null && TerminalWebView.CoreWebView2 != null)
            {
                try
                {
                    // ExecuteScriptAsync returns the script result as JSON, so a string comes back
                    // quoted and escaped, and a missing result comes back as the text "null".
                    string jsResult = await TerminalWebView.CoreWebView2.ExecuteScriptAsync("getTerminalText();");
                    if (!string.IsNullOrEmpty(jsResult) && jsResult != "null")
                    {
                        // Removes the surrounding quotes and undoes the escapes: the JSON text
                        // "ls\r\n" in quotes becomes ls followed by a real CR LF.
                        return System.Text.RegularExpressions.Regex.Unescape(jsResult.Substring(1, jsResult.Length - 2));
                    }
                    return "";
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Save Error: " + ex.Message);
                    return "";
                }
            }
            string legacyText = GetFullConsoleText();
            return legacyText;
        }


        /// <summary>
        /// Toggles the connection. When disconnected it prompts for admin credentials and starts
        /// reconnection on index 0. When connected it stops the output thread, tells the host
        /// USER_CLOSE and records the session end time.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!bConnected)
            {
                bool bCancel = false;
                bIsDisconnectClicked = false;
             
                // The prompt runs synchronously on the dispatcher, so the flags below are set
                // before InitiateReconnection runs. Cancelling the prompt shuts down and kills the
                // process.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    EnterAdminCreds(App.hostdesc, "", ref bCancel);
                    if (bCancel)
                    {
                        RPCFTLog.WriteLogFile("User cancelled");
                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }
                    LogSystemMessage("\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + global::ObbeZa.Properties.strings.Text_Establishing);
                    CmdConnectingGrid.Visibility = Visibility.Visible;
                    bCmdForExit = false;
                    btnConnect.IsEnabled = false;
                    btnSave.IsEnabled = false;
                    bConnectClick = true;
                    bRunWriteOutputThread = true;
                    SessionEndUpdated = false;
                }));
                
                InitiateReconnection("Connect button click", 0, "Connect initiated by user");
            }
            else
            {
                bRunWriteOutputThread = false;
                // Releases one semaphore count so a waiter can proceed and see
                // bRunWriteOutputThread as false. The response queue is then replaced with an
                // empty one, dropping pending lines.
                this.semaphore.Release(1);
                this.responseQue = new ConcurrentQueue<string>();
                bIsDisconnectClicked = true;
                RPCFTLog.WriteLogFile("***** EXit ouput thread set **********");

                bCmdForExit = true;
                btnImage.SetResourceReference(System.Windows.Controls.Image.SourceProperty, "connectDrawingImage");
                bConnected = false;
                InputCommandTextBox.Text = "";
                InputCommandTextBox.IsEnabled = false;
                
                bConnectClick = false;
                byte[] MSGPackage = new byte[1];
                MSGPackage[0] = Convert.ToByte(CommandType.USER_CLOSE);
                // Unlike UserClose, this send is not wrapped in a try, so a send exception leaves
                // this handler before UpdateSessionEndTime runs.
                SocketCommunication.GetInstance.Send(MSGPackage, 1, 0);
                RPCFTLog.WriteLogFile("Disconnect clicked user close sent to host");
                UpdateSessionEndTime();
            }
        }

        private void btnSave_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            btnSave.Cursor = System.Windows.Input.Cursors.Hand;
            btnSave.ForceCursor = true;
        }

        private void btnSave_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, not just this button. The
            // leave handler sets it back to Arrow rather than clearing the override.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void btnSave_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void btnConnect_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void btnConnect_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        /// <summary>
        /// Reads the process's full command line through WMI by PID and returns it from the first
        /// result. It returns an empty string when WMI has no match or the CommandLine property is
        /// null.
        /// </summary>
        private static string GetCommandLine(Process process)
        {
            using (var searcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}"))
            {
                foreach (var item in searcher.Get()) // Get() returns all matching results
                {
                    return item["CommandLine"]?.ToString() ?? string.Empty;
                }
            }
            return string.Empty;
        }
  
        /// <summary>
        /// Brings an existing viewer session for this host to the front, or launches one through
        /// the shortcut executable. It searches three process names, which depend on the product
        /// type, and matches each candidate by command line and window title. If no window is
        /// brought forward, it writes the connection details to HostDesc.ini and starts the
        /// shortcut with pipe-separated arguments. Any exception is logged.
        /// </summary>
        private void btnSession_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool bFound = false;
                string EnPassword = string.Empty;
                List<Process> processes = new List<Process>();
                string searchProcessName = "RPCCoreViewer";
                string searchProcessName1 = "RPCCodecEngine";
                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    searchProcessName = "RemoteDesktopClient";
                    searchProcessName1 = "RemoteDesktopCodecEngine";
                }
                var processeslist = Process.GetProcessesByName(searchProcessName).ToList();
                var processeslist1 = Process.GetProcessesByName(ProductInfo.ImagePrefix + "CoreViewerL").ToList();
                var processeslist11 = Process.GetProcessesByName(searchProcessName1).ToList();
                processes.AddRange(processeslist);
                processes.AddRange(processeslist1);
                processes.AddRange(processeslist11);
                if (processes.Count() > 0)
                {
                    // The host MAC id is encrypted into EnPassword so it can be searched for in
                    // other processes' command lines.
                    EncryptPasswords(App.hostMacID, ref EnPassword);

                    foreach (Process process in processes)
                    {
                        string commandLine = GetCommandLine(process);
                        string Title = process.MainWindowTitle;
                        bool cond1 = commandLine.Contains(EnPassword);
                        bool cond2 = commandLine.Contains("LAUNCH_INSTANT");
                        bool cond3 = commandLine.Contains(App.hostMacID);
                        bool cond4 = Title.Contains(App.hostdesc);
                        // A process matches in three cases: its command line holds the encrypted
                        // id and is not an instant launch; or it holds the raw host id; or it is
                        // an instant launch with the encrypted id whose window title contains the
                        // host description.
                        if ((cond1 && !cond2) || cond3 || (cond1 && cond2 && cond4))
                        {
                            RPCFTLog.WriteLogFile(string.Format("Found CoreViewer process with hostid={0} (PID: {1})", App.hostMacID, process.Id));
                            // Bring the window to the front using its main window handle
                            IntPtr hWnd = process.MainWindowHandle;
                            if (hWnd == IntPtr.Zero)
                            {
                                RPCFTLog.WriteLogFile("No window handle found for the process.");
                            }
                            else
                            {
                                // The window is restored first, so a minimised session is shown
                                // before it is brought to the foreground.
                                ShowWindowAsync(hWnd, SW_RESTORE);

                                // Bring the window to the front and focus it
                                if (!SetForegroundWindow(hWnd))
                                {
                                    // If SetForegroundWindow fails, the loop goes on to the next
                                    // candidate and may end by launching a new session.
                                    RPCFTLog.WriteLogFile("Failed to bring the window to the foreground.");
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile("Window with hostid=" + App.hostMacID + " brought to the front successfully.");
                                    bFound = true;
                                    return;
                                }
                            }
                        }
                    }

                    // bFound is set only just before returning, so this check is always true when
                    // reached and logs that no window was brought forward.
                    if (!bFound)
                    {
                        RPCFTLog.WriteLogFile("No CoreViewer process with hostid=" + App.hostMacID + " found.");
                    }
                }
                


                string directoryPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                string rdioShortExe = Path.Combine(directoryPath, ProductInfo.Name + "Shortcut.exe");

                if (!File.Exists(rdioShortExe))
                {
                    RPCFTLog.WriteLogFile($"Error: CalvaBexShortcut.exe not found in {directoryPath}.");
                    return;
                }

                // Arguments are pipe-separated: host MAC id, quoted host description,
                // OwnerTopicID, user name, then RA and FTConnect.
                var arguments = $"{App.hostMacID}|\"{App.hostdesc}\"|{OwnerTopicID}|{App.username}|RA|FTConnect";

                if (App.IsSchedulerHost && !string.IsNullOrEmpty(App.ResourceUid) && !string.IsNullOrEmpty(App.SchedulerUid))
                {
                    // The resource and scheduler uids are appended, joined by an underscore, only
                    // when this is a scheduler host and both are non-empty.
                    arguments = arguments + $@"|{App.ResourceUid}_{App.SchedulerUid}";
                }
                RPCFTLog.WriteLogFile("Shortcut launch Argument : " + arguments);

                IniFileForUnicode ini = new IniFileForUnicode("HostDesc.ini");


                // The personal key is left blank for the CommandLine module and when the default
                // personal key is in use. Otherwise the original host key is passed on.
                var personalKey = App.OrginalHostkey;
                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    personalKey = string.Empty;
                    RPCFTLog.WriteLogFile("CommandLine - No PK");
                }
                else if(App.IsPersonalKeyDefault)
                {
                    personalKey = string.Empty;
                    RPCFTLog.WriteLogFile("FT - No PK");
                }

                // Each value is stored as Base64 of its UTF-8 bytes with App.hostMacID as the
                // third argument: an empty key becomes an empty string, and "ab" becomes "YWI=".
                ini.WriteUnicode("FTKP", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(personalKey)), App.hostMacID);
                ini.WriteUnicode("FTWAU", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(App.hostOSUser)), App.hostMacID);
                ini.WriteUnicode("FTWAP", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(App.hostOSPass)), App.hostMacID);
                if (IsAllowedUser)
                {
                    ini.WriteUnicode("IsAllowedUser", "1", App.hostMacID);
                }
                else
                {
                    ini.WriteUnicode("IsAllowedUser", "0", App.hostMacID);
                }
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = rdioShortExe,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    CreateNoWindow = false,
                };

                // Start the process
                try
                {                    
                    // Disposing the Process object only releases this process's handle to it. The
                    // launched program keeps running.
                    using (Process process = Process.Start(psi))
                    {
                        RPCFTLog.WriteLogFile("Coreviewer process started successfully!");                        
                    }

                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Error starting coreviewer process: " + ex.ToString());                    
                }


            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ btnSession_Click : " + ex.ToString());
            }
        }

        private void btnSession_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            btnSession.Cursor = System.Windows.Input.Cursors.Hand;
            btnSession.ForceCursor = true;
        }

        private void btnSession_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void btnSession_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Applies and saves the local pane's hidden-item toggle. Checked shows hidden items with
        /// the total count message, and unchecked filters them out with the non-hidden count. The
        /// state is saved as "1" or "0" under FTLocalHiddenItemState for this host. The selection
        /// is cleared first.
        /// </summary>
        private void LeftTopPanelHideViewBtn_Click(object sender, RoutedEventArgs e)
        {
            LeftFolderListing.SelectedItem = null;
            bool showHiddenFiles = LeftTopPanelHideViewBtn?.IsChecked ?? false;
            string hiddenItemValue = showHiddenFiles ? "1" : "0";
            // Called from the UI thread, Dispatcher.Invoke runs the delegate at once, so the count
            // message is set before the filter is applied.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(()=>
            {
                // Update the items count message
                LocalItemsCountMsg = showHiddenFiles ? _totalLeftFileFolderCountMsg : _nonHiddenLeftFileFolderCountMsg;
                return;
            }));

            ApplyHiddenItemFilter(showHiddenFiles, LeftFolderList);
            IniFileForUnicode fileReader = new IniFileForUnicode("HostDesc.ini");
            fileReader.WriteUnicode("FTLocalHiddenItemState", hiddenItemValue, App.hostMacID);
        }
        /// <summary>
        /// Sets the filter on the collection's default view, which every binding to that collection
        /// without its own view shares. A null filter shows everything, while the predicate keeps
        /// only items whose isHidden is false.
        /// </summary>
        public void ApplyHiddenItemFilter(bool showHiddenItems, ObservableCollection<FolderItem> FolderList)
        {
            // Apply the filter to the FolderList
            var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(FolderList);
            if (collectionView != null)
            {
                if (showHiddenItems)
                {
                    collectionView.Filter = null;
                }
                else
                {
                    collectionView.Filter = item => item is FolderItem folderItem && folderItem.isHidden == false;
                }
            }
        }
        /// <summary>
        /// Shows the no-internet banner for the given time when offline, and hides it at once when
        /// online. The timer is created only once, so its Tick handler is attached once and stops
        /// the timer after hiding the grid. That makes it one-shot.
        /// </summary>
        public void ShowNoInternetGridForDuration(int milliseconds = 10000)
        {
            if (!NetworkMonitor.GetInstance.IsInternetAvailable)
            {
                grdNoInternet.Visibility = Visibility.Visible;

                // Stop and configure the dispatcher timer
                if (_noInternetTimer == null)
                {
                    _noInternetTimer = new DispatcherTimer();
                    _noInternetTimer.Tick += (s, e) =>
                    {
                        grdNoInternet.Visibility = Visibility.Collapsed; // Hide the grid after timer
                        _noInternetTimer.Stop();                      // Stop the timer
                    };
                }
                else
                {
                    // Stopping before setting the interval and starting again restarts the
                    // countdown, so repeated calls extend the banner by a full period from the
                    // latest call, 10 seconds by default.
                    _noInternetTimer.Stop(); // Restart timer if already running
                }

                // Set the interval and start the timer
                _noInternetTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
                _noInternetTimer.Start();
            }
            else
            {
                if (grdNoInternet.Visibility == Visibility.Visible)
                {
                    grdNoInternet.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Does for the remote pane what LeftTopPanelHideViewBtn_Click does for the local one,
        /// saving the state under FTRemoteHiddenItemState.
        /// </summary>
        private void RightTopPanelViewHideBtn_Click(object sender, RoutedEventArgs e)
        {
            RightFolderListing.SelectedItem = null;
            bool showHiddenFiles = RightTopPanelViewHideBtn?.IsChecked ?? false;
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
            {
                // Update the items count message
                RemoteItemsCountMsg = showHiddenFiles ? _totalRightFileFolderCountMsg : _nonHiddenRightFileFolderCountMsg;
                return;
            }));

            ApplyHiddenItemFilter(showHiddenFiles, RightFolderList);
            IniFileForUnicode fileReader = new IniFileForUnicode("HostDesc.ini");
            string hiddenItemValue= showHiddenFiles ? "1" : "0";
            fileReader.WriteUnicode("FTRemoteHiddenItemState", hiddenItemValue, App.hostMacID);
        }
        /// <summary>
        /// Builds the items summary with singular or plural words. Folders 2 and files 1 give "2
        /// &lt;Folders&gt;, 1 &lt;File&gt;", folders 1 and files 0 give "1 &lt;Folder&gt;", and
        /// counts of zero or less are left out. When both are left out it returns the
        /// no-files-or-folders text.
        /// </summary>
        private string BuildItemsCountMessage(int folderCount, int fileCount)
        {
            if (folderCount > 0)
            {
                string folderSuffix = (folderCount > 1) ? global::ObbeZa.Properties.strings.Text_Folders : global::ObbeZa.Properties.strings.Text_Folder;
                if (fileCount > 0)
                {
                    string fileSuffix = (fileCount > 1) ? global::ObbeZa.Properties.strings.Text_Files : global::ObbeZa.Properties.strings.Text_File;
                    return $"{folderCount} {folderSuffix}, {fileCount} {fileSuffix}";
                }
                return $"{folderCount} {folderSuffix}";
            }
            else if (fileCount > 0)
            {
                string fileSuffix = (fileCount > 1) ? global::ObbeZa.Properties.strings.Text_Files : global::ObbeZa.Properties.strings.Text_File;
                return $"{fileCount} {fileSuffix}";
            }
            else
            {
                return global::ObbeZa.Properties.strings.Text_NoFilesorFolders;
            }
        }
        /// <summary>
        /// Queues the button removal with BeginInvoke, so it can be called from any thread without
        /// waiting and runs later on the UI thread.
        /// </summary>
        private void RemoveViewHideHiddenFilesUI()
        {
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(RemoveViewHideHiddenFilesUIButton));
        }
        #endregion
    }
}
