/*
 * Shows the viewers connected to this computer and keeps the list current. A background thread
 * waits on the service's named refresh event and re-reads the list on the UI thread, closing the
 * window once the list is empty. Disconnect buttons pass the viewer's machine ID, taken from the
 * button's Tag, to the main window, and closing the window clears Instance and ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Lists the viewers connected to this computer and ends their sessions, one or all, through
    /// the main window. The list is read again whenever the service sets the refresh event, and
    /// the window closes when no viewer is left.
    /// </summary>
    public partial class AccessedHost : Window
    {
        /// <summary>The open window, or null; the main window opens one at a time.</summary>
        public static AccessedHost Instance { get; private set; }

        /// <summary>
        /// Volatile so the background loop sees the flag that Window_Closed sets on the UI thread;
        /// the loop notices it within about one second, the WaitOne timeout.
        /// </summary>
        private volatile bool isClosed;

        public AccessedHost(List<ConnectedViewerInfoClass> connectedViewers, bool fromToastPopUp)
        {
            // RenderOptions.ProcessRenderMode is process-wide, so this switches every window of
            // the process to software rendering, not just this one.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            Instance = this;
            lstViewers.ItemsSource = connectedViewers;
            Thread refreshThread = new Thread(WaitForRefreshEvent) { IsBackground = true };
            refreshThread.Start();
        }

        private void WaitForRefreshEvent()
        {
            try
            {
                // Opens or creates the named event; in manual-reset mode it stays signalled until
                // Reset, so a Set made while nobody waits is not lost.
                using (EventWaitHandle refreshEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_REFRESH_ACCESSED_HOST_UI))
                {
                    while (!isClosed)
                    {
                        if (!refreshEvent.WaitOne(1000))
                            continue;
                        // Reset comes before the refresh, so a Set that arrives while
                        // RefreshViewers runs leaves the event signalled and causes one more pass.
                        refreshEvent.Reset();
                        // Invoke blocks this thread until the refresh has finished on the UI
                        // thread, the only thread that may touch lstViewers.
                        Dispatcher.Invoke(RefreshViewers);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("AccessedHost : E @ WaitForRefreshEvent : " + ex.ToString());
            }
        }

        private void RefreshViewers()
        {
            // A refresh can already be queued when the window closes; this guard stops it from
            // touching a closed window.
            if (isClosed)
                return;
            List<ConnectedViewerInfoClass> connectedViewers = RemotePCMainUI.GetInstance.GetAllConnctedViewersInfo();
            if (connectedViewers == null || connectedViewers.Count == 0)
            {
                // Closing raises Window_Closed, which sets isClosed and so ends the wait loop.
                Close();
                return;
            }
            lstViewers.ItemsSource = connectedViewers;
        }

        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // Null when the sender is not a Button or its Tag is not a string, and that null is
            // passed on unchanged.
            string viewerMachineID = (sender as Button)?.Tag as string;
            Log.WriteLogFile("AccessedHost : disconnect " + viewerMachineID);
            RemotePCMainUI.GetInstance.CloseConnectedViewer(viewerMachineID);
        }

        private void btnDisconnectAll_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.CloseAllConnectedSessionHosts();
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            isClosed = true;
            // Cleared so the main window can open a fresh one.
            Instance = null;
        }
    }
}
