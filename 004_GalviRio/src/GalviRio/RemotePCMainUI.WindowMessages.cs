/*
 * Hooks the main window's Win32 message loop and drives two helper channels from it. When the
 * window source is initialized, it registers two global hotkeys and adds two hooks. One hook
 * dispatches hotkey presses. The other decodes WM_COPYDATA commands from other processes, enforces
 * a movement lock while an external module runs, and schedules UI refreshes on display or DPI
 * changes. A received file-transfer command either queues its counter until login or opens a
 * stacked send-to picker window on the dispatcher, while a background task launches the
 * performance viewer executable, connects a pipe to it with retries and backoff, and a
 * lock-guarded list tracks connected performance viewers by machine ID.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using GalviRio.PopUpWindows;
using static GalviRio.RemotePCMainUI;
using MsgCmd = GalviRio.InterProcessSender.MsgCmd;
using COPYDATASTRUCT = GalviRio.InterProcessSender.COPYDATASTRUCT;
using WF = System.Windows.Forms;


namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window
    {

        /// <summary>
        /// Replaces rather than duplicates: any entry with the same viewerMachineID is removed
        /// first, so calls through this method leave at most one entry per machine ID. The removal
        /// and the add happen under one lock, so no other locked caller sees the list between them.
        /// </summary>
        private void AddToPerformanceConnectedViewers(ConnectedViewerInfoClass cvInfoItem)
        {
            lock (_lockObjectPerfViewersConnections)
            {
                //Remove if already present
                RemovePerformanceConnectedViewers(cvInfoItem.viewerMachineID);

                AllConnectedPerformanceViewersList.Add(cvInfoItem);
            }
        }


        /// <summary>
        /// Locked wrapper around the unlocked removal helper; removing an ID that is not in the
        /// list does nothing.
        /// </summary>
        private void RemoveFromPerformanceConnectedViewers(string viewerMachineID)
        {
            lock (_lockObjectPerfViewersConnections)
            {
                RemovePerformanceConnectedViewers(viewerMachineID);
            }

        }

        /// <summary>
        /// Takes no lock itself, so callers must already hold _lockObjectPerfViewersConnections, as
        /// both callers here do. Only the first entry matching the ID is removed.
        /// </summary>
        private void RemovePerformanceConnectedViewers(string viewerMachineID)
        {
            var obj = AllConnectedPerformanceViewersList.FirstOrDefault(x => x.viewerMachineID == viewerMachineID);
            if (obj != null)
            {
                AllConnectedPerformanceViewersList.Remove(obj);
            }
        }

        /// <summary>
        /// Empties the list under the same lock used for add and remove, so it cannot interleave
        /// with an add's remove-then-add pair.
        /// </summary>
        public void ClearFromPerformanceConnectedViewers()
        {
            lock (_lockObjectPerfViewersConnections)
            {
                AllConnectedPerformanceViewersList.Clear();
            }
        }

        /// <summary>
        /// The window handle exists once this override runs, which is why the hooks and
        /// RegisterHotKey are set up here. The copy-data hook (WndProc) is installed first, then
        /// the hotkey hook, so the window ends up with both hooks.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            InterProcessCommunicationReceiver();
            try
            {
                // Hotkey IDs 1 and 2 are the values HwndHook compares against and OnClosed
                // unregisters, so changing one means changing all three places. The modifier value
                // 9 combines the ALT (1) and WIN (8) flags.
                var windowHelper = new WindowInteropHelper(this);
                // Register WIN + ALT + Right and WIN + ALT + Left keys
                RegisterHotKey(windowHelper.Handle, 1, 9, 0x27); // WIN + ALT + Right Arrow
                RegisterHotKey(windowHelper.Handle, 2, 9, 0x25); // WIN + ALT + Left Arrow

                // Subclass the window procedure
                HwndSource source = HwndSource.FromHwnd(windowHelper.Handle);
                // Adds a second hook next to WndProc. WPF passes every message to each hook, and
                // HwndHook acts only on WM_HOTKEY.
                source.AddHook(HwndHook);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ while RegisterHotKey - OnSourceInitialized [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Handles only WM_HOTKEY with IDs 1 and 2, marking them handled. Every other message,
        /// including other hotkey IDs, passes on untouched. Exceptions from the actions are logged
        /// and swallowed, so a failing handler does not break message processing.
        /// </summary>
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == WM_HOTKEY)
                {
                    // For WM_HOTKEY, wParam carries the ID that was given to RegisterHotKey.
                    int hotkeyId = wParam.ToInt32();
                    if (hotkeyId == 1) // WIN + ALT + Right Arrow
                    {
                        OnWinAltRight();
                        handled = true;
                    }
                    else if (hotkeyId == 2) // WIN + ALT + Left Arrow
                    {
                        OnWinAltLeft();
                        handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ while HwndHook -  [" + ex.ToString() + "]");
            }
            // Zero is returned in every case; when handled is true it becomes the window
            // procedure's result.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Attaches WndProc to the window's HwndSource through Dispatcher.Invoke, so it can be
        /// called from a non-UI thread. If the window has no handle yet, nothing is hooked and
        /// there is no retry, but "Started" is still logged.
        /// </summary>
        public void InterProcessCommunicationReceiver()
        {
            try
            {
                var windowHelper = new System.Windows.Interop.WindowInteropHelper(this);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // The handle is zero until the window's source exists, and hooking is
                        // skipped in that case.
                        if (windowHelper.Handle != null && windowHelper.Handle != IntPtr.Zero)
                        {
                            System.Windows.Interop.HwndSource.FromHwnd(windowHelper.Handle).AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ InterProcessCommunication() Adding Hook Exception : " + ex.ToString());
                    }

                }));



            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ while InterProcessCommunication - [" + ex.ToString() + "]");
            }

            Log.WriteLogFile("InterProcessCommunication() Started ");
        }

        /// <summary>
        /// Central message filter. WM_COPYDATA carries commands from other processes, and system
        /// commands and caption clicks are filtered while _isMoveLocked is set. Shutdown messages
        /// are only logged, and display or DPI changes trigger a refresh.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == WM_COPYDATA)
                {

                    // lParam points to the sender's COPYDATASTRUCT, which is valid only while the
                    // message is processed, so the payload is copied into a MsgCmd here. The
                    // sender's lpData must hold a MsgCmd with an identical layout.
                    COPYDATASTRUCT cds = (COPYDATASTRUCT)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                    MsgCmd command = (MsgCmd)System.Runtime.InteropServices.Marshal.PtrToStructure(cds.lpData, typeof(MsgCmd));

                    // WM_COPYDATA is delivered with SendMessage, so the sending process stays
                    // blocked until HandleMessage returns.
                    HandleMessage(command);
                    handled = true;
                }
                else if (msg == WM_SYSCOMMAND)
                {
                    // Mask out lower 4 bits to get the actual SC_* command
                    int cmd = wParam.ToInt32() & 0xFFF0;


                    // If movement is locked, block ALL system movement and close commands
                    if (_isMoveLocked)
                    {
                        // This check runs before the SC_CLOSE bookkeeping below, so a close
                        // blocked here never sets _isUserClose. Restore and move system commands
                        // are not in this list and still pass.
                        if (cmd == SC_CLOSE || cmd == SC_MINIMIZE || cmd == SC_MAXIMIZE)
                        {
                            handled = true;
                            return IntPtr.Zero; // Prevent processing
                        }

                    }

                    // Not marked handled, so the close still goes through default processing. The
                    // flag only records that the close arrived as a system command, for example
                    // from the title bar button or Alt+F4.
                    if (cmd == SC_CLOSE)
                    {
                        _isUserClose = true;
                        Log.WriteLogFile("WM_SYSCOMMAND SC_CLOSE received: user initiated close.");

                    }
                }
                else if (msg == WM_QUERYENDSESSION)
                {
                    Log.WriteLogFile("******Shutdown popup detected! Preparing for shutdown*******");
                    // Leaving handled false lets the default procedure answer the query, so this
                    // window does not veto the shutdown.
                    handled = false; // Allow processing
                }
                else if (msg == WM_ENDSESSION)
                {
                    // A nonzero wParam means the session is really ending; here only the exact
                    // value 1 is logged.
                    if (wParam.ToInt32() == 1) // If system is actually ending
                    {
                        Log.WriteLogFile("******System is now shutting down.************");
                    }
                }
                    else
                {
                    // 🔐 Block manual title bar drag if movement is locked
                    if (_isMoveLocked && msg == WM_NCLBUTTONDOWN)
                    {
                        // For WM_NCLBUTTONDOWN, wParam is the hit-test code of the clicked
                        // non-client area. Only the caption is blocked, so borders and caption
                        // buttons still receive clicks.
                        int hitTest = wParam.ToInt32();
                        if (hitTest == 2) // HTCAPTION = title bar
                        {
                            handled = true;
                            return IntPtr.Zero; // Cancel drag
                        }
                    }

                    // The refresh is posted at Background priority, so it runs after WPF's own
                    // layout work for the change. Exceptions while posting are ignored.
                    if (msg == WM_DISPLAYCHANGE || msg == WM_DPICHANGED)
                    {
                        try
                        {
                            this.Dispatcher.BeginInvoke(new Action(ForceFullUIRefresh),
                                System.Windows.Threading.DispatcherPriority.Background);

                        }
                        catch (Exception)
                        {
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ WndProc() Exception : " + ex.ToString());
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Every activation posts a full refresh at ContextIdle, so it runs once higher-priority
        /// dispatcher work has drained. base.OnActivated sits inside the try, so an exception from
        /// Activated handlers is logged rather than propagated.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            try {
            base.OnActivated(e);

                this.Dispatcher.BeginInvoke(
                    new Action(ForceFullUIRefresh),
                    System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OnActivated()  : [" + ex.ToString() + "]");
            }
    }




        /// <summary>
        /// Releases hotkey IDs 1 and 2 while the handle is still available, before base.OnClosed
        /// runs. Failures are logged and closing continues.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                var windowHelper = new WindowInteropHelper(this);
                UnregisterHotKey(windowHelper.Handle, 1);
                UnregisterHotKey(windowHelper.Handle, 2);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OnClosed()  : [" + ex.ToString() + "]");
            }
            base.OnClosed(e);

        }

        /// <summary>
        /// Collapsing and re-showing grdLogoGrid in one call leaves its visibility unchanged but
        /// marks it for re-measure; the explicit invalidations then queue measure, arrange and
        /// render. The two try blocks are separate, so a failure on the grid still lets the
        /// window-level invalidate and the synchronous UpdateLayout run.
        /// </summary>
        private void ForceFullUIRefresh()
        {

            try
            {
                grdLogoGrid.Visibility = Visibility.Collapsed;
                grdLogoGrid.Visibility = Visibility.Visible;

                grdLogoGrid.InvalidateMeasure();
                grdLogoGrid.InvalidateArrange();
                grdLogoGrid.InvalidateVisual();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ForceFullUIRefresh : [" + ex.ToString() + "]");
            }

            try
            {
                this.InvalidateVisual();
                this.UpdateLayout(); // Safe in WPF (not a DirectX surface)
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ForceFullUIRefresh-1 : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Dispatches on module and command. Module 1 with command 1 marks an external module as
        /// running, with value as its process ID. Module 2 with command 2 starts the send-to flow,
        /// with value as a counter. Any other combination is only logged.
        /// </summary>
        private void HandleMessage(MsgCmd msgCmd)
        {
            Log.WriteLogFile($@"InterProcessReceiver - HandleMessage() - Received -> Module : {msgCmd.module}, Command : {msgCmd.command}, Value : {msgCmd.value}");
            try
            {
                if (msgCmd.module == 1)
                {
                    if (msgCmd.command == 1)
                    {
                        // Restored first, so the dimmed and locked state shows on a visible window
                        // rather than a minimized one.
                        if (this.WindowState == WindowState.Minimized)
                            this.WindowState = WindowState.Normal;

                        // Subscribes before the window is dimmed. If the process lookup throws,
                        // the catch below restores opacity and hit-testing, and the lock flag is
                        // not set.
                        SetModuleExistedEvent(msgCmd.value);

                        // Together, opacity 0.3, disabled hit testing and _isMoveLocked make the
                        // window look inactive and ignore clicks. WndProc also refuses move,
                        // close, minimize and maximize until ModuleProcessExited reverses all
                        // three.
                        this.Opacity = 0.3;
                        this.IsHitTestVisible = false;
                        _isMoveLocked = true;       // Lock movement while module is running

                    }

                }
                else if (msgCmd.module == 2)
                {
                    if (msgCmd.command == 2)
                    {
                        ShowFTSendToWindow(msgCmd.value);
                    }

                }
            }
            catch (Exception ex)
            {
                // Restores opacity and hit-testing, so a failed module command does not leave the
                // window dimmed and unclickable.
                this.Opacity = 1.0;
                this.IsHitTestVisible = true;
                Log.WriteLogFile("E @ HandleMessage() Exception : " + ex.ToString());
            }


        }

        /// <summary>
        /// Exited is raised only when EnableRaisingEvents is true, so it is set before subscribing.
        /// Each call attaches the handler to a new Process object, and the handler fires when that
        /// process ends.
        /// </summary>
        private void SetModuleExistedEvent(int processId)
        {
            Process proc = Process.GetProcessById(processId);
            if (proc != null)
            {
                proc.EnableRaisingEvents = true;
                proc.Exited += ModuleProcessExited;
            }
            else
                Log.WriteLogFile("HandleMessage() : Module Process is Null");
        }

        /// <summary>
        /// Exited is raised on a thread-pool thread, so the UI state is restored through
        /// Dispatcher.Invoke. This undoes the three changes HandleMessage made for module 1.
        /// </summary>
        private void ModuleProcessExited(object sender, EventArgs e)
        {

            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Opacity = 1.0;
                this.IsHitTestVisible = true;

                _isMoveLocked = false;
                return;
            }));



        }

        /// <summary>
        /// counter is passed to the picker window and names the SendToFiles{counter}.json file that
        /// is deleted when transfer is disallowed. The login state and the FTAllowed flag are read
        /// from the ini file on the calling thread, and only the UI work is posted to the
        /// dispatcher.
        /// </summary>
        private void ShowFTSendToWindow(int counter)
        {
            try
            {
                bool isUserLoggedIn = ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true";
                Log.WriteLogFile($"SendTo -> ShowFTSendToWindow -> Counter : {counter} | User is {(isUserLoggedIn ? "LoggedIn" : "LoggedOut")}");

                // Before login the request is kept: App.isSendTo flags a pending send-to and the
                // counter is queued. The main window is then brought forward.
                if (!isUserLoggedIn)
                {
                    App.isSendTo = true;
                    App.SendToCounterQueue.Enqueue(counter);
                    BringWindowToFrontAsync();
                    return;
                }


                string username =  ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // With an empty username, the FTAllowed lookup below reads from a section with an
                // empty name.
                if (string.IsNullOrEmpty(username))
                {
                    Log.WriteLogFile("SendTo -> ShowFTSendToWindow -> Warning: Username is null or empty");
                    username = string.Empty;
                }

                // Only the exact string "1" enables file transfer; a missing or different value
                // takes the error path.
                bool isFTEnabled = ConfigurationIniFile.GetInstance.Read("FTAllowed", username) == "1";

                // Ensure dispatcher thread handles UI updates (SendTo and MainViewModel accessing connections data from two different threads, so wenr getting exceptions more often)
                // Dispatcher ensures MainViewModel modifications do not interfere with data bindings
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (isFTEnabled)
                    {
                        FTSendToHostSelector objFTSendTo = null; // Ensure variable declaration

                        try
                        {

                            objFTSendTo = new FTSendToHostSelector(counter);

                            RemotePCMainUI mainUI = GetInstance.MainUI;

                            // ✅ Correct way to stack multiple windows dynamically
                            var existingWindows = IsAnyPopUpWindowDisplayingOwnerObjectList;
                            // Only open FTSendToHostSelector windows in the popup list count
                            // toward the offset. For example, two already open give 2 × 30 = 60 px
                            // down and right for the new one, and the first window gets no shift.
                            int existingCount = existingWindows.OfType<FTSendToHostSelector>().Count();
                            int offsetAmount = existingCount * 30; // slight offset per existing window

                            // ✅ Set Owner BEFORE Show()
                            if (mainUI != null && mainUI.IsVisible)
                            {
                                // The picker is owned by the main window only when that window is
                                // visible; otherwise it is centred on screen.
                                objFTSendTo.Owner = mainUI;

                                // Restore main window if minimized
                                if (mainUI.WindowState == WindowState.Minimized)
                                    mainUI.WindowState = WindowState.Normal;

                                // Bring the main window to the front
                                mainUI.Topmost = true;
                                // Setting Topmost to true and then false raises the main window
                                // above others without leaving it topmost. Activate then gives it
                                // focus.
                                mainUI.Topmost = false;
                                mainUI.Activate();

                            }
                            else
                            {
                                // When main UI isn’t available, just use screen center
                                objFTSendTo.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            // Open the window and position it relative to the owner.
                            objFTSendTo.Loaded += (s, e) =>
                            {
                                // The shift is applied in Loaded, after the startup position has
                                // been computed, so it moves the window relative to where it was
                                // first placed.
                                if (offsetAmount > 0)
                                {
                                    // Put centering aside, now we can manipulate its position
                                    objFTSendTo.WindowStartupLocation = WindowStartupLocation.Manual;
                                    objFTSendTo.Top += offsetAmount;
                                    objFTSendTo.Left += offsetAmount;
                                }

                                // ✅ Ensure new window is active and gets focus
                                objFTSendTo.Focus();
                            };

                            // ✅ Add + remove from list
                            existingWindows.Add(objFTSendTo);
                            // Added before Show and removed on Closed, so the list's count of
                            // pickers matches the open ones. The next window's offset shrinks once
                            // one closes.
                            objFTSendTo.Closed += (s, e) => existingWindows.Remove(objFTSendTo);

                            // ✅ Show safely after setting owner
                            objFTSendTo.Show();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("SendTo -> @E Exception InterProcessCommunication - ShowFTSendToWindow : Launching the FTSendToHostSelector window : " + ex.ToString());

                            // ✅ Clean up if anything goes wrong
                            if (objFTSendTo != null)
                            {
                                try
                                {
                                    // Removes the half-created window from the list and closes it,
                                    // so a failed launch leaves no entry behind to skew later
                                    // offsets.
                                    GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Remove(objFTSendTo);
                                    objFTSendTo.Close(); // 🔥 Ensure it's closed
                                }
                                catch (Exception innerEx)
                                {
                                    Log.WriteLogFile("SendTo -> @E Exception during cleanup: " + innerEx.ToString());
                                }
                            }
                        }

                    }
                    else
                    {

                        // Clean up any files saved in TEMP to avoid clutter
                        try
                        {
                            // The JSON file for this counter is deleted only on this disallowed
                            // path; it is not read here.
                            string tempFile = Path.Combine(GetInstance.strAppdataFolder, $"SendToFiles{counter}.json");

                            if (File.Exists(tempFile))
                            {
                                File.Delete(tempFile);
                                Log.WriteLogFile("SendTo -> Deleted temporary file: " + tempFile);
                            }
                        }
                        catch (Exception cleanupEx)
                        {
                            Log.WriteLogFile("SendTo -> Warning: Could not delete temporary file: " + cleanupEx.Message);
                        }

                        // Show error in your standard RPC message popup style
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(
                            GetProductName(),
                            Properties.strings.String_RACLine3 + " " + Properties.strings.String_RACLine2,
                            RPCMessageBoxOperation.FileTransferError
                        );
                    }
                }), DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("SendTo -> @E Exception InterProcessCommunication - ShowFTSendToWindow : " + ex.ToString());
            }


        }


        /// <summary>
        /// Set by GetApplicationHandle during the pipe setup; holds the main window's HWND.
        /// </summary>
        private IntPtr ApplicationHandle { get; set; }

        /// <summary>
        /// UpdatePerformanceViewerJsonLogin runs before the deep-integration check, so it happens
        /// in both modes; only the separate viewer process and pipe are skipped under deep
        /// integration. Each call replaces the token source and starts a fresh task.
        /// </summary>
        private void StartPerformanceViewerConnection()
        {
            try
            {

                UpdatePerformanceViewerJsonLogin();

                if (IsPerformanceViewerDeepIntegration)
                {
                    return;
                }

                Log.WriteLogFile("Performance Viewer : StartPerformanceViewerConnection");
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    if (PipeConnectionWithPerfViewerTask != null
                        && PipeConnectionWithPerfViewerTask.Status == TaskStatus.Running)
                    {
                        // Cancel only signals the old token; the old task is not awaited, and its
                        // source is then replaced.
                        PipeConnectionWithPerfViewerCancellationTokenSource.Cancel();
                    }
                    PipeConnectionWithPerfViewerCancellationTokenSource = new CancellationTokenSource();
                    PipeConnectionWithPerfViewerCancellationToken = PipeConnectionWithPerfViewerCancellationTokenSource.Token;
                    // The task is created with its token, so if that token is cancelled before the
                    // task is scheduled, the body never runs.
                    PipeConnectionWithPerfViewerTask = new Task(StartPipeConnectionWithPerfViewer, PipeConnectionWithPerfViewerCancellationToken);
                    PipeConnectionWithPerfViewerTask.Start();

                }
                else
                {
                    Log.WriteLogFile("Performance Viewer : StartPerformanceViewerConnection : Not Launching Perfviewer as Login is not true");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ StartPerformanceViewerConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Each pass of the outer loop kills an earlier integration-mode viewer, relaunches it,
        /// opens a new pipe and waits for the connection callback. Login is rechecked on every pass
        /// and inside the launch loop, so a logout stops the cycle at the next check. The loop
        /// gives up after five failed pipe attempts.
        /// </summary>
        private void StartPipeConnectionWithPerfViewer()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer");
                int pipeRetry = 0;
                while (true)
                {
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    {

                        // Reset before the new pipe starts, so the wait loop below reacts only to
                        // the callback from this attempt.
                        IsPerformancePipeConnectionSuccess = false;
                        // Killing first means the pipe pairs with the instance launched below
                        // rather than a leftover one.
                        KillPerfViewerIfRunning();



                        int relaunchRetry = 0;
                        bool isLaunchSuccess = false;
                        while (true)
                        {
                            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                            {

                                relaunchRetry++;
                                // relaunchRetry is counted before this check, which the retry
                                // limits in both branches depend on.
                                if (File.Exists(GetPerfViewerLaunchPath()))
                                {
                                    // if File.Exists not working, or not accesible, this operation will loop forerve.
                                    // adding this to avoid entire app hanging
                                    try
                                    {
                                        Task PerfLaunchTask = null;
                                        CancellationTokenSource perfViewerLaunchCancellationTokenSource = null;
                                        try
                                        {
                                            perfViewerLaunchCancellationTokenSource = new CancellationTokenSource();
                                            var perfViewerLaunchCancellationToken = perfViewerLaunchCancellationTokenSource.Token;

                                            PerfLaunchTask = new Task(LaunchRPCPerfViewer, perfViewerLaunchCancellationToken);
                                            PerfLaunchTask.Start();

                                            // Waits at most 5 s. LaunchRPCPerfViewer only starts
                                            // the process and catches its own exceptions, so the
                                            // wait normally ends when Process.Start returns.
                                            // isLaunchSuccess is set even if the wait times out,
                                            // and the pipe's wait below then decides success.
                                            PerfLaunchTask.Wait(5000); // wait for 5 seconds, as after launch we need to start the pipe connect as quickly as possible
                                            if (PerfLaunchTask != null && PerfLaunchTask.Status == TaskStatus.Running)
                                            {
                                                perfViewerLaunchCancellationTokenSource.Cancel();
                                            }
                                            isLaunchSuccess = true;
                                            Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Sucess");
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.WriteLogFile("E @ Performance Viewer : StartPipeConnectionWithPerfViewer - PerfLaunchTask [" + ex.ToString());
                                        }


                                        // The break sits outside the inner try, so the launch loop
                                        // always ends after one launch attempt, whether or not
                                        // that attempt threw.
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile("Exception @ Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Part [" + ex.ToString() + "]");

                                        // Allows five 10-second waits; on the sixth failing pass
                                        // relaunchRetry is 6 and the loop ends.
                                        if (relaunchRetry <= 5)
                                        {
                                            Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Fail case 1: " + relaunchRetry);
                                            Thread.Sleep(10000);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // With the executable missing, each pass waits 30 s. The break
                                    // comes on the 11th pass after ten waits, about five minutes,
                                    // with isLaunchSuccess still false, which also ends the outer
                                    // loop.
                                    if (relaunchRetry > 10)
                                    {
                                        break;
                                    }
                                    Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Fail case 2: " + relaunchRetry);
                                    Thread.Sleep(30 * 1000);
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer 1 : Not Launching Perfviewer as Login is not true");
                                return;
                            }
                        }

                        if (isLaunchSuccess == true)
                        {
                            Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Pipe Start");



                            try
                            {
                                if (PerfViewerPipeClient != null)
                                {
                                    PerfViewerPipeClient.ClosePipe();
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            // The constructor receives a callback that writes
                            // IsPerformancePipeConnectionSuccess; that is how the polling loop
                            // below learns the pipe connected.
                            PerfViewerPipeClient = new RPCPerformancePipe(value => IsPerformancePipeConnectionSuccess = value);
                            PerfViewerPipeClient.Start();

                            PerfViewerPipeClient.MessageNotify += OnPipeMessageReceivedFromPerfViewer;//MessageNotify which is designed to handle incoming commands from the other end

                            // Captures the window handle on the UI thread while the pipe is
                            // connecting.
                            GetApplicationHandle();

                            int waitCounter = 0;
                            // Polls once per second. The counter exceeds 20 on the 21st wake-up,
                            // so about 21 s pass before the attempt counts as failed.
                            while (IsPerformancePipeConnectionSuccess == false)//still this callback not called..so after pipe start
                            {
                                Thread.Sleep(1000);
                                waitCounter++;
                                if (waitCounter > 20) //wait for 20 sec to wait for connection to assume 
                                {
                                    Log.WriteLogFile("Performance Viewer : Pipe Connection not succeded so breaking from retry");
                                    break;
                                }
                            }

                            if (IsPerformancePipeConnectionSuccess == false)
                            {
                                try
                                {
                                    PerfViewerPipeClient.ClosePipe();
                                }
                                catch (Exception ex)
                                {

                                }
                                Log.WriteLogFile("Performance Viewer : Pipe Connection not succeded so retrying again");
                                // Backoff grows with the attempt count: waits of 10, 20, 30 and 40
                                // s after attempts one to four, 100 s in total. The fifth failure
                                // stops without waiting.
                                pipeRetry++;

                                if (pipeRetry >= 5)
                                {
                                    Log.WriteLogFile("Performance Viewer : All posibilities are closed, we cannot do anything.");
                                    break;
                                }
                                Thread.Sleep(pipeRetry * 10000);
                            }
                            else
                            {
                                // Connected: the retry loop ends and the pipe stays open in
                                // PerfViewerPipeClient.
                                break;
                            }
                        }
                        else
                        {
                            // The launch did not succeed, either because the executable never
                            // appeared or the launch retries ran out, so no pipe is attempted.
                            break;
                        }

                    }
                    else
                    {
                        Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer 2 : Not Launching Perfviewer as Login is not true");
                        return;
                    }
                }

                Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Pipe End");

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ StartPipeConnectionWithPerfViewer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes only processes named RPCPerfViewer whose remaining command line equals the exact
        /// argument string used by LaunchRPCPerfViewer, including its double space; instances
        /// started with other arguments keep running. CloseMainWindow is tried first, and Kill is
        /// used when it returns false. An exception ends the whole scan.
        /// </summary>
        private void KillPerfViewerIfRunning()
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName("RPCPerfViewer"))
                {
                    // check for command line args to confirm, as we may also be testing
                    string commandLineArgs = GetCommandLineArgsForPerfViewer(process);
                    if (commandLineArgs == "integrationMode=true xPos=50 yPos=500  integrationLevel=1")
                    {
                        if (!process.CloseMainWindow())
                        {
                            process.Kill();
                        }
                    }
                    process.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ KillPerfViewerIfRunning : " + ex.ToString());
            }
        }
        /// <summary>
        /// Process.Start returns once the process is created, and disposing the Process object only
        /// releases this handle and leaves the viewer running. The argument string must stay
        /// identical to the one KillPerfViewerIfRunning compares against.
        /// </summary>
        private void LaunchRPCPerfViewer()
        {
            try
            {
                string fileName = GetPerfViewerLaunchPath();
                Log.WriteLogFile("Performance Viewer : RPCPerfViewer exe path [" + fileName + "]");
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, "integrationMode=true xPos=50 yPos=500  integrationLevel=1");
                Log.WriteLogFile("Performance Viewer : PerfViewerLaunch Lauch before");
                using (Process process = Process.Start(startInfo))
                {
                    Log.WriteLogFile("Performance Viewer : PerfViewerLaunch Lauch after : " + process.Id.ToString());
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ LaunchRPCPerfViewer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Store-packaged builds use the app data path and others the application path. Both are
        /// joined by plain concatenation, so each base must end with a path separator.
        /// </summary>
        private string GetPerfViewerLaunchPath()
        {
            string launchPath = string.Empty;

            if (!IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
            {
                launchPath = GetApplicationPath() + "RemotePCPerformance\\RPCPerfViewer.exe";

            }
            else
            {
                launchPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath() + "RemotePCPerformance\\RPCPerfViewer.exe";
            }

            return launchPath;
        }


        /// <summary>
        /// Strips the launch path and quotes from the full command line, so "\"&lt;launch
        /// path&gt;\" integrationMode=true ..." reduces to "integrationMode=true ...". Replace is
        /// case-sensitive, so the extracted path must match GetPerfViewerLaunchPath exactly or it
        /// stays in and the comparison fails. A null or empty result is returned unchanged, and an
        /// exception yields an empty string.
        /// </summary>
        private string GetCommandLineArgsForPerfViewer(Process process)
        {
            try
            {
                // Call the ExtractCommandLineFromWin32 method
                string extractedCommandLine = ExtractCommandLineFromWin32(process);

                if (!string.IsNullOrEmpty(extractedCommandLine))
                {
                    extractedCommandLine = extractedCommandLine.Replace(GetPerfViewerLaunchPath(), "");
                    extractedCommandLine = extractedCommandLine.Replace("\"", "").Trim();
                }

                return extractedCommandLine;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ GetCommandLineArgsForPerfViewer : " + ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Asks the viewer to exit over the pipe, waits 100 ms, then force-closes any matching
        /// instance still running. PerfViewerPipeClient itself is left assigned.
        /// </summary>
        private void ClosePipeConnectionWithPerfViewer()
        {
            try
            {
                if(PerfViewerPipeClient!=null)
                {
                    PerfViewerPipeClient.ExitApplication();
                }
                Thread.Sleep(100);
                KillPerfViewerIfRunning();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ ClosePipeConnectionWithPerfViewer: " + ex.ToString());
            }
        }

        /// <summary>
        /// Called from the pipe task's thread. EnsureHandle runs through Dispatcher.Invoke on the
        /// UI thread, and its result is stored in ApplicationHandle.
        /// </summary>
        private void GetApplicationHandle()
        {
            System.Windows.Interop.WindowInteropHelper interop = new System.Windows.Interop.WindowInteropHelper(this);

            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {

                    ApplicationHandle = interop.EnsureHandle();

                }));
            }
            catch (Exception exception)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ GetApplicationHandle(): " + exception.ToString());
            }
        }
    }

}
