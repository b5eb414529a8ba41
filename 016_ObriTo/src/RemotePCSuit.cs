/*
 * Runs background listener loops and a few input handlers for the main window. Each loop opens a
 * system-wide named event (the "Global\\" names let processes in other sessions signal the same
 * object), blocks on it on a worker thread, and passes UI work to the window's Dispatcher. One
 * loop refreshes the host list when a per-user file changes, and two track session start and end
 * through the tray icon, status text, toast popup and a helper process. Others hide or show the
 * tray icon or open a sticky note. The session-start handler fills stickyNoteViewerName and the
 * leave-note loop reads it, and the ini file holds flags that several loops read and write.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using ObriTo.Common;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the manual-reset event that other processes set to ask for a host-list check.
        /// </summary>
        private const string ViewerAutoRefreshSyncObjName = "Global\\RPCRefreshSuite";
        /// <summary>
        /// Loops for the life of the thread, one pass per signal. It reads the host list saved for
        /// the desktop-icon user and compares it with App.LastReadHostList. A changed list queues a
        /// full refresh on the UI thread, and an unchanged one rebuilds the group host counts for
        /// the current list filter. It leaves the loop only on ThreadAbortException or when the
        /// file reports a cancelled user.
        /// </summary>
        private void ViewerAutoRefresh()
        {
            // Manual reset means the event stays signalled after WaitOne returns. The Reset in the
            // finally block is what makes the next WaitOne block again; without it the loop would
            // run passes back to back.
            EventWaitHandle refreshEvent = new EventWaitHandle(false, EventResetMode.ManualReset, ViewerAutoRefreshSyncObjName);
            while (true)
            {                
                try
                {
                    // Blocks until another process sets the named event.
                    refreshEvent.WaitOne();
                    // The continue still runs the finally block, so a signal that arrives while
                    // IgnoreAutoRefresh is set is cleared and dropped, not kept for later.
                    if (IgnoreAutoRefresh)
                    {
                        continue;
                    }

                    string userName = string.Empty;
                    // The whole pass is skipped unless the stored login flag is exactly "true".
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        string latestHostList = String.Empty;
                        try
                        {
                            userName = ini.Read("Username", "DesktopIconClick");
                            if (!string.IsNullOrEmpty(userName))
                            {
                                // The file name is the Base64 of the UTF-8 user name. For example
                                // "ab" is bytes 0x61 0x62, which gives "YWI=", so the file read is
                                // App.dataPath + "YWI=.rpc".
                                string fileName = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                                if (File.Exists(App.dataPath + fileName + ".rpc"))
                                {
                                    string hosts = string.Empty;
                                    // Takes the shared lock so this read does not overlap any
                                    // other code in this process that holds the same lock object.
                                    lock (CommonUtilityFunctions._lockObject)
                                    {
                                        hosts = File.ReadAllText(App.dataPath + fileName + ".rpc");
                                    }
                                    // An empty file leaves latestHostList as the empty string,
                                    // which the comparison below still treats as a list.
                                    if (!string.IsNullOrEmpty(hosts))
                                    {
                                        latestHostList = hosts;
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("File " + App.dataPath + fileName + ".rpc not found");
                                }
                            }
                            else
                            {
                                // Reached when the stored user name is empty, so the brackets in
                                // this message show nothing.
                                RPCSuiteLog.WriteLogFile(".rpc file not found for [" + userName + "]");
                            }

                            // A file whose trimmed text is "cancelled user" ends this listener for
                            // good. The cancellation is handled on its own thread, break leaves
                            // the while loop, and the finally block still resets the event.
                            if (latestHostList.Trim() == "cancelled user")
                            {
                                //New thread to handle this
                                new Thread(new ThreadStart(HandleAccountCancelMsg)).Start();
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // On a read failure, latestHostList keeps what it had (usually empty)
                            // and the comparison below still runs.
                            RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex.Message);
                        }


                        // The trimmed text is compared so that whitespace alone does not count as
                        // a change. A missing file gives an empty string, which differs from any
                        // non-empty last list and so takes the refresh branch.
                        if (String.Compare(latestHostList.Trim(), App.LastReadHostList.Trim()) != 0)
                        {                            
                            // While preventDoubleRefresh is set, a changed list does nothing on
                            // this pass: no refresh and no count update.
                            if (!preventDoubleRefresh)
                            {
                                RPCSuiteLog.WriteLogFile("Auto Refresh will be executed");
                                // BeginInvoke queues the refresh at DataBind priority and returns
                                // at once, so this thread may already be waiting again when it
                                // runs. That is why IgnoreAutoRefresh is checked a second time
                                // inside the delegate.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
                                        new System.Windows.Forms.MethodInvoker(delegate()
                                        {
                                            if (IgnoreAutoRefresh)
                                            {
                                                //DoNothing
                                            }
                                            else
                                            {
                                                // A wait cursor is shown while DoAutoRefresh runs,
                                                // and the arrow is restored below whichever branch
                                                // is taken.
                                                this.Cursor = Cursors.Wait;
                                                DoAutoRefresh();
                                                // App.LastReadHostList is updated only after a
                                                // refresh has actually run. If the refresh was
                                                // skipped, the next signal compares against the old
                                                // list and tries again. A "No Hosts" marker is
                                                // stored as a JSON host_details message with an
                                                // empty array.
                                                if (latestHostList.Trim() != "No Hosts")
                                                {
                                                    App.LastReadHostList = latestHostList.Trim();
                                                }
                                                else
                                                {
                                                    App.LastReadHostList = "{\"type\":\"host_details\",\"host_details\":[]}";
                                                }
                                            }

                                            // Runs even when the refresh was skipped, so the
                                            // cursor always ends as the arrow.
                                            this.Cursor = Cursors.Arrow;
                                           
                                        }));
                            }
                        }
                        else
                        {
                            // With the list unchanged, only the group data is rebuilt: groups and
                            // their hosts are fetched again, then filtered by the "List" setting
                            // and the current search text.
                            try
                            {
                                //Update the Host Count in the Groups
                                //Fetching the group names along with its IDs.
                                lstGroupNameID = FetchGroupsWithHostList(Username);///Total Groups (ID,NAME) and HostList

                                // The "List" value picks the filter passed to getGroups2 and the
                                // title shown. "0" passes "" (Always-ON), "1" passes "1" (Online),
                                // "2" passes "2" (In Session) and "3" passes "0" (Offline). Any
                                // other value rebuilds nothing and starts no display thread.
                                if (ini.Read("List", "General Settings") == "0")
                                {
                                    // When search text is present in mode "0", the list is rebuilt
                                    // on the UI thread through UpdateOptimizedSerachList instead
                                    // of by getGroups2 here.
                                    if (!string.IsNullOrEmpty(Searchtext))
                                    {
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
                                        new System.Windows.Forms.MethodInvoker(delegate()
                                        {
                                            UpdateOptimizedSerachList();
                                        }));                                        
                                    }
                                    else
                                    {
                                        Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "");
                                    }

                                    // The display work gets its own thread, whose apartment state
                                    // has to be set to STA before Start, because it cannot be
                                    // changed once the thread runs.
                                    Thread getGroups = new Thread(() => DisplayUIThread("Always-ON Remote Access"));
                                    getGroups.SetApartmentState(ApartmentState.STA);
                                    getGroups.Start();
                                }
                                else if (ini.Read("List", "General Settings") == "1")
                                {
                                    Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "1");
                                    Thread getGroups = new Thread(() => DisplayUIThread("Online Computers"));
                                    getGroups.SetApartmentState(ApartmentState.STA);
                                    getGroups.Start();
                                }
                                else if (ini.Read("List", "General Settings") == "2")
                                {
                                    Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "2");
                                    Thread getGroups = new Thread(() => DisplayUIThread("In Session Computers"));
                                    getGroups.SetApartmentState(ApartmentState.STA);
                                    getGroups.Start();
                                }
                                else if (ini.Read("List", "General Settings") == "3")
                                {
                                    Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "0");
                                    Thread getGroups = new Thread(() => DisplayUIThread("Offline Computers"));
                                    getGroups.SetApartmentState(ApartmentState.STA);
                                    getGroups.Start();
                                }
                                //When we first time enter into the RemotePC
                                //If Any recent connections are done then expand that group in viewer.
                                try
                                {
                                    // Only done while isExpandFirstTime is set. It has its own try
                                    // so that a failure here is logged with its own message.
                                    if (isExpandFirstTime)
                                    {
                                        ExpandRecentlyAccessdGroup();
                                    }
                                }
                                catch(Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ ExpandRecentlyAccessdGroup [" + ex.ToString() + "]");
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ ViewerAutoRefresh: [" + ex.ToString() + "]");
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    //This exception is expected when RSM tries to abort the Thread
                    break;
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and the loop waits again. The finally block
                    // still resets the event.
                    RPCSuiteLog.WriteLogFile("Error at waitone() for AutoRefreshEvent: " + ex.Message);
                }
                finally
                {
                    // Clears the signal so the next WaitOne blocks. A Set that arrives while a
                    // pass is still running is cleared here too and does not cause another pass.
                    refreshEvent.Reset();
                }
            }
        }
        /// <summary>
        /// Name of the auto-reset event that other processes set when a remote session begins.
        /// </summary>
        private const string HostStartingInsessionSyncObjName = "Global\\RPCSessionStart";
        /// <summary>
        /// For each session-start signal, clears the CloseInstant flag and updates the tray and
        /// status on the UI thread. It then starts a thread that launches the console helper and
        /// waits for the viewer name, which it uses to show the toast and to set
        /// stickyNoteViewerName for the leave-note loop.
        /// </summary>
        private void HostGoingToInsession()
        {           
           // Auto reset means each WaitOne uses up one signal, so no Reset call is needed here.
           EventWaitHandle hostInSessionEvent = new EventWaitHandle(false, EventResetMode.AutoReset, HostStartingInsessionSyncObjName);
            
            while (true)
            {
                try
                {
                    RPCSuiteLog.WriteLogFile("Waiting for Host Going To Insession");
                    hostInSessionEvent.WaitOne();
                    RPCSuiteLog.WriteLogFile("Host Going To Insession");
                    // Writing "0" here means HostComingOutOfInsession, which closes instant access
                    // only when it reads "1", ignores any close request made before this session
                    // started.
                    ini.Write("CloseInstant", "0", "General Settings");
                    // Invoke waits for the UI update to finish, so the tray and status are set
                    // before the helper thread below starts.
                    this.Dispatcher.Invoke(new Action(() => 
                    {
                        if (notifyIcon != null)
                        {
                            // The in-session icon state 2 is set only when the InstantInSession or
                            // InSession setting is "1".
                            if ((ini.Read("InstantInSession", "General Settings") == "1") || (ini.Read("InSession", "General Settings") == "1"))
                            {
                                RPCSuiteLog.WriteLogFile("^^^^^ Host Going To Insession - Updating tray icon");
                                notifyIcon.UpdateNotifyIcon(2);
                            }
                        }

                        StatusMessageText.Text = "Connected";
                        StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/Connected.png", UriKind.Relative));
                        RpcHostStatusColor = RemotePCSuit.Green;
                    }));

                    // The slow work runs on a fresh thread so the listener can go back to waiting.
                    // Each signal starts its own thread, so two close session starts can run this
                    // code at the same time.
                    new Thread(new ThreadStart(() => 
                    {

                        string drivePath = "";
                        string installPath = "";
                        try
                        {
                            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one. A 64-bit
                            // process has to name WOW6432Node to reach the 32-bit registry view,
                            // where a 32-bit process is redirected on its own.
                            bool is64BitProcess = (IntPtr.Size == 4) ? false : true;
                            string keyPath = "";
                            if (is64BitProcess)
                            {
                                keyPath = @"SOFTWARE\WOW6432Node" + @"\RemotePC";
                            }
                            else
                            {
                                keyPath = @"SOFTWARE\RemotePC";
                            }
                            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(keyPath))
                            {
                                if (rk != null)
                                {
                                    // A trailing backslash is added, so "C:\Apps" becomes
                                    // "C:\Apps\". If the key or value is missing, the exception is
                                    // swallowed and installPath stays empty, so the helper is
                                    // started by its bare file name.
                                    drivePath = rk.GetValue("InstallPath").ToString();
                                    if (drivePath != null)
                                    {
                                        installPath = (drivePath.ToString()) + @"\";
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // psi and proc are fields, and each session start overwrites them. The
                        // second argument is the command-line text passed to the helper.
                        psi = new ProcessStartInfo(installPath + @"RpcDND_Console.exe", "RPC_DND_Console.exe");
                        // UseShellExecute has to be false for RedirectStandardOutput to be
                        // allowed.
                        psi.UseShellExecute = false;
                        psi.RedirectStandardOutput = true;
                        psi.CreateNoWindow = true;
                        psi.WorkingDirectory = installPath;
                        proc = new Process();
                        proc.StartInfo = psi;
                        
                        try
                        {
                            // A failed start is swallowed, and the viewer-name wait below runs
                            // anyway.
                            proc.Start();
                            RPCSuiteLog.WriteLogFile("RpcDND_Console launched successfully!!");
                        }
                        catch (Exception) 
                        {
                        }

                        try
                        {
                                string viewerName = string.Empty;
                                // Polls up to 8 times with 500 ms between tries, about 4 seconds,
                                // for a viewer name in the ConnectedMachine section. For
                                // enterprise plans FirstName is preferred and Viewer is the
                                // fallback.
                                for (int retryCnt = 0; retryCnt < 8; retryCnt++)//waiting for 4 Seconds
                                {
                                    if (GetUserPlanTye().ToLower().ToString() == "enterprise")
                                    {
                                        viewerName = ini.Read("FirstName", "ConnectedMachine");
                                        if (string.IsNullOrEmpty(viewerName))
                                        {
                                            viewerName = ini.Read("Viewer", "ConnectedMachine");
                                        }
                                    }
                                    else
                                    {
                                        viewerName = ini.Read("Viewer", "ConnectedMachine");
                                    }                                    
                                    if (!string.IsNullOrEmpty(viewerName))
                                    {
                                        break;
                                    }
                                    Thread.Sleep(500);
                                }
                                // If no name appeared after all tries, no toast is shown and
                                // stickyNoteViewerName is left unchanged.
                                if (!string.IsNullOrEmpty(viewerName))
                                {
                                    // stickyNoteViewerName always comes from the Viewer key, even
                                    // when the toast uses FirstName. It is polled up to 10 more
                                    // times (about 5 seconds) because the leave-note loop and the
                                    // check below compare against it.
                                    stickyNoteViewerName = ini.Read("Viewer", "ConnectedMachine");
                                    //We should keep hold until we get the proper viewer name
                                    for (int retryCnt = 0; string.IsNullOrEmpty(stickyNoteViewerName) && retryCnt < 10; retryCnt++)//waiting for 5 Seconds
                                    {
                                        stickyNoteViewerName = ini.Read("Viewer", "ConnectedMachine");
                                        Thread.Sleep(500);
                                    }
                                    string viewerType = ini.Read("ViewerType", "ConnectedMachine");
                                    // If the open sticky note belongs to this same viewer, editing
                                    // starts again, which undoes the StopEditing done when the
                                    // last session ended.
                                    if (stickyNote != null && string.Equals(stickyNote.StickycomputerName, stickyNoteViewerName))
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() => { stickyNote.StartEditing(); }));
                                    }
                                    // Builds the toast on the UI thread. Any earlier popup is
                                    // closed and dropped first, so the field holds only the newest
                                    // one.
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        try
                                        {
                                            if (BallonPopUp != null)
                                            {
                                                BallonPopUp.Close();
                                            }
                                        }
                                        catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception in Dispatcher ex Message " + ex.Message + " Stack Trace " + ex.StackTrace); }
                                        BallonPopUp = null;
                                        // Viewer type "6" passes true as the last constructor
                                        // argument, and when notifications are off it selects the
                                        // Linux tray menu items.
                                        if (string.Compare(viewerType, "6") == 0)
                                        {
                                            BallonPopUp = new ToastPopUp_New("", viewerName, NotificationType.Information, false, true);
                                        }
                                        else
                                        {
                                            BallonPopUp = new ToastPopUp_New("", viewerName, NotificationType.Information, false, false);
                                        }
                                        // The close-connection and chat handlers are attached
                                        // whether the toast is shown or kept hidden.
                                        BallonPopUp.CloseConnectionEvent += new EventHandler(CloseConnection);
                                        BallonPopUp.StartChatEvent += new EventHandler(StartChat);
                                        // With ShowRPCNotifications set to "1", the toast is shown
                                        // and the tray's in-session items are hidden. Otherwise
                                        // the toast stays hidden and the tray menu offers those
                                        // actions.
                                        if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                                        {
                                            BallonPopUp.AdjustWindow();
                                            BallonPopUp.Show();
                                            BallonPopUp.AdjustWindow();
                                            notifyIcon.HideInsessionMenuItems();
                                        }
                                        else
                                        {
                                            BallonPopUp.Hide();
                                            if (string.Compare(viewerType, "6") == 0)
                                            {
                                                notifyIcon.ShowInsessionMenuItemsForLinux();
                                            }
                                            else
                                            {
                                                notifyIcon.ShowInsessionMenuItems();
                                            }
                                        }
                                        // EndedByHost is reset to "0" at the start of every
                                        // session that shows a toast.
                                        ini.Write("EndedByHost", "0", "ConnectedMachine");
                                    }));
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Viewer name is empty, so not showing ToastPopu");
                                }
                        }
                        catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception ex Message " + ex.Message + " Stack Trace " + ex.StackTrace); }                       
                    })).Start();                   
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes back to waiting for the next session
                    // start.
                    RPCSuiteLog.WriteLogFile("Error at waitone() for GoingToInsessionEvent: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Waits on the named hide-tray event. On each signal it hides the tray icon and restarts
        /// GetUserType on a fresh STA thread. The outer catch is reached only if the event cannot
        /// be opened, and the method then returns.
        /// </summary>
        public void HideTrayEvent()
        {
            try
            {
                EventWaitHandle hideTrayEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCHideTray");
                while (true)
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("Waiting for HideTray Event");
                        hideTrayEvent.WaitOne();
                        RPCSuiteLog.WriteLogFile("Received HideTray Event");
                        if (notifyIcon != null)
                        {
                            notifyIcon.HideNotifyIcon();
                            RPCSuiteLog.WriteLogFile("Hide 23");
                            // A GetUserType thread that is still running is aborted first, so this
                            // code never leaves two of them running.
                            if (UserTypeThread != null && UserTypeThread.IsAlive)
                            {
                                UserTypeThread.Abort();
                            }
                            UserTypeThread = new Thread(new ThreadStart(GetUserType));
                            if (UserTypeThread != null)
                            {
                                UserTypeThread.SetApartmentState(ApartmentState.STA);
                                UserTypeThread.Start();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while waiting for HideTray Event" + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception outer catch while waiting for HideTray Event" + ex.ToString());
            }
        }
        /// <summary>
        /// Same pattern as HideTrayEvent but on the show-tray event: it shows the icon and restarts
        /// GetUserType.
        /// </summary>
        private void ShowTrayEvent()
        {
            try
            {
                EventWaitHandle hideTrayEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCShowTray");
                while (true)
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("Waiting for ShowTray Event");
                        hideTrayEvent.WaitOne();
                        RPCSuiteLog.WriteLogFile("Received ShowTray Event");
                        if (notifyIcon != null)
                        {
                            notifyIcon.ShowNotifyIcon();
                            if (UserTypeThread != null && UserTypeThread.IsAlive)
                            {
                                UserTypeThread.Abort();
                            }
                            UserTypeThread = new Thread(new ThreadStart(GetUserType));
                            if (UserTypeThread != null)
                            {
                                UserTypeThread.SetApartmentState(ApartmentState.STA);
                                UserTypeThread.Start();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while waiting for ShowTray Event" + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception outer catch while waiting for ShowTray Event" + ex.ToString());
            }
        }
        /// <summary>
        /// Opens a sticky note for stickyNoteViewerName on each leave-note signal, unless one for
        /// that same viewer is already open.
        /// </summary>
        private void WaitingForLeaveNoteEvent(object obj)
        {
            EventWaitHandle hostInSessionEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCLeaveNote");

            while (true)
            {
                try
                {
                    RPCSuiteLog.WriteLogFile("Waiting For LeaveNote Event");
                    hostInSessionEvent.WaitOne();
                    RPCSuiteLog.WriteLogFile("Leave Note Event Recvd...");
                    // There are three cases: no note opens a new one, a note for another viewer is
                    // replaced, and a note for the same viewer is left as it is.
                    if (stickyNote == null)
                    {
                        
                        // The window itself is created on the UI thread through Invoke. The extra
                        // thread only keeps this listener from blocking while that happens.
                        Thread launchStickyNote = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    stickyNote = new StickyNote(stickyNoteViewerName);
                                    stickyNote.Show();
                                    // Subscribing to closeStickyNote lets CloseStickyNote clear
                                    // the field when the note closes itself.
                                    stickyNote.closeStickyNote += new EventHandler(CloseStickyNote);
                                }));
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception in Launching Leave Note " + ex.Message);
                            }
                        }));
                        launchStickyNote.SetApartmentState(ApartmentState.STA);
                        launchStickyNote.Start();
                    }
                    else if (!string.Equals(stickyNote.StickycomputerName, stickyNoteViewerName))
                    {
                        
                        Thread launchStickyNote = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    stickyNote.Close();
                                    // This sleep runs inside Invoke, so the UI thread is blocked
                                    // for half a second between closing the old note and creating
                                    // the new one.
                                    Thread.Sleep(500);
                                    stickyNote = null;
                                    stickyNote = new StickyNote(stickyNoteViewerName);
                                    stickyNote.Show();
                                    stickyNote.closeStickyNote += new EventHandler(CloseStickyNote);
                                }));
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception in Launching Leave Note " + ex.Message);
                            }
                        }));
                        launchStickyNote.SetApartmentState(ApartmentState.STA);
                        launchStickyNote.Start();
                    }                  
                }
                catch { }
            }
        }
        /// <summary>
        /// Closes the note and sets the field to null, so the next leave-note signal creates a
        /// fresh note. The sender is not checked.
        /// </summary>
        private void CloseStickyNote(object sender, EventArgs e)
        {
            if (stickyNote != null)
            {
                stickyNote.Close();
                stickyNote = null;
            }
        }
        /// <summary>
        /// On each session-end signal, either closes a pending instant-access session or puts the
        /// tray, toast, sticky note and status back to the idle state.
        /// </summary>
        private void HostComingOutOfInsession(object obj)
        {
           
            EventWaitHandle hostInSessionEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCSessionEnd");
            
            while (true)
            {
                try
                {
                    RPCSuiteLog.WriteLogFile("Waiting for Host coming Out of remote session  -before wait one");
                    RPCSuiteLog.WriteLogFile("Waiting for Host coming Out of remote session");
                    hostInSessionEvent.WaitOne();
                    RPCSuiteLog.WriteLogFile("Waiting for Host coming Out of remote session  - after waitOne");
                    RPCSuiteLog.WriteLogFile("Host coming Out of remote session");
                    // With ServiceType "1" or "3", and ServiceStarted, InstantInSession and
                    // CloseInstant all "1", the instant-access session is closed and the normal
                    // idle reset is skipped by continue. CloseInstant must have been set to "1"
                    // after the last session start, which wrote "0".
                    if (ini.Read("ServiceType", "General Settings").Trim() == "1" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && ini.Read("InstantInSession", "General Settings").Trim() == "1" && ini.Read("CloseInstant", "General Settings").Trim() == "1")
                        {
                            // The flag is cleared before the close is queued, so the same request
                            // is handled only once.
                            ini.Write("CloseInstant", "0", "General Settings");
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                CloseInstantAccessSession(true);
                                ini.Write("InstantInSession", "0", "General Settings");
                            }));
                            continue;
                        }
                    }
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
                                        new System.Windows.Forms.MethodInvoker(delegate()
                                        {
                                            if (notifyIcon != null)
                                            {

                                                // With ServiceType "2" or "3", the icon state is 1
                                                // when the service has started and 0 otherwise. All
                                                // other service types always get 0.
                                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                                {
                                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                                    {
                                                        notifyIcon.UpdateNotifyIcon(1);
                                                    }
                                                    else
                                                    {
                                                        notifyIcon.UpdateNotifyIcon(0);
                                                    }
                                                }
                                                else
                                                {
                                                    notifyIcon.UpdateNotifyIcon(0);
                                                }
                                                notifyIcon.HideInsessionMenuItems();
                                            }
                                            // The toast is closed and dropped, but the sticky note
                                            // stays open with editing stopped, ready for
                                            // StartEditing if the same viewer connects again.
                                            if (BallonPopUp != null)
                                            {
                                                BallonPopUp.Close();
                                                BallonPopUp = null;
                                            }
                                            if (stickyNote != null)
                                            {
                                                stickyNote.StopEditing();
                                            }
                                            StatusMessageText.Text = "Ready to connect";
                                            StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                                            // Status colour goes back to RTC, the counterpart of
                                            // the Green set at session start.
                                            RpcHostStatusColor = RTC;
                                        }));
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Error at waitone() for ComingOutOfInsessionEvent: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Runs the instant-session suggestion logic and sets Intellisense when the session ID box
        /// gets focus, and hides any earlier error text.
        /// </summary>
        private void SessionIdBox_GotFocus(object sender, RoutedEventArgs e)
        {
            IntellisenseForInstant();

            Intellisense = true;
            this.ErrorText.Visibility = System.Windows.Visibility.Hidden;
            this.ErrorText.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// When the host key box gets focus, the error text and any visible session ID suggestion
        /// list are hidden.
        /// </summary>
        private void HostKeyForInstant_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ErrorText.Visibility = System.Windows.Visibility.Hidden;
            if (SessionIDIntellisense.Visibility == System.Windows.Visibility.Visible)
            {
                SessionIDIntellisense.Visibility = System.Windows.Visibility.Hidden;
            }
        }

                        #region New code
                        #endregion
    }
}
