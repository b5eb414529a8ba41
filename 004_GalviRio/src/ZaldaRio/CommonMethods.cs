/*
 * Shows a short-lived tray notification. A single instance, shared across the process, creates a
 * tray icon on the WPF dispatcher and shows a balloon with the text. A DispatcherTimer then
 * removes and disposes the icon after the same number of seconds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldaRio
{
    /// <summary>
    /// Shows the launcher's tray notifications.
    /// </summary>
    public class CommonMethods
    {
        private static readonly object _lockObject = new object();
        private static CommonMethods instance = null;

        public static CommonMethods GetInstance
        {
            get
            {
                // The lock is taken on every call, not just on creation, so all callers get one
                // instance.
                lock (_lockObject)
                {
                    if (instance == null)
                        instance = new CommonMethods();
                }
                return instance;
            }
        }

        /// <summary>
        /// Shows the text as a tray balloon for timeOut seconds, then removes the icon.
        /// </summary>
        public void DisplayNotification(string text, int timeOut)
        {
            // Invoke runs the body on the UI thread and waits for it. With no current Application,
            // nothing is shown.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    NotifyIcon notifyIcon = new NotifyIcon();
                    notifyIcon.Icon = SystemIcons.Information;
                    notifyIcon.Text = RPCWebOpener.ProductInfo.Name;
                    notifyIcon.Visible = true;
                    // ShowBalloonTip takes milliseconds, so timeOut is in seconds; for example, 5
                    // becomes 5000.
                    notifyIcon.ShowBalloonTip(timeOut * 1000, RPCWebOpener.ProductInfo.Name, text, ToolTipIcon.Info);
                    System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(timeOut) };
                    timer.Tick += (s, e) =>
                    {
                        // Stopping first makes the cleanup run once. Disposing takes the icon out
                        // of the tray, where it would otherwise stay.
                        timer.Stop();
                        notifyIcon.Visible = false;
                        notifyIcon.Dispose();
                    };
                    timer.Start();
                }
                catch (Exception ex)
                {
                    // A failure is logged and not rethrown, so the caller never sees it.
                    RPCWebOpener.Log.WriteErrorLog("E @ DisplayNotification : " + ex.ToString());
                }
            });
        }
    }
}
