using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// A notice shown at the bottom right of the work area that closes itself after a while.
    /// </summary>
    public class NotificationWindow : Window
    {
        /// <summary>
        /// The notice's text: shown as the window's content, or by the view that derives from it.
        /// </summary>
        protected string Message { get; }

        public NotificationWindow(string title, string message, bool autoClose)
        {
            Title = string.IsNullOrEmpty(title) ? App.ProductName : title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Message = message;
            Content = message;
            WindowStyle = WindowStyle.ToolWindow;
            Topmost = true;
            ShowInTaskbar = false;
            MouseLeftButtonUp += (s, e) => Close();
            Loaded += (s, e) =>
            {
                Left = SystemParameters.WorkArea.Right - ActualWidth - 8;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight - 8;
            };
            if (autoClose)
            {
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(7) };
                timer.Tick += (s, e) => { timer.Stop(); Close(); };
                timer.Start();
            }
        }
    }
}

namespace ObriTo
{
    /// <summary>
    /// A display of this computer, as the error report and the viewer list them.
    /// </summary>
    public class Monitor
    {
        public System.Drawing.Rectangle Bounds { get; private set; }

        public static IEnumerable<Monitor> AllMonitors
        {
            get { return System.Windows.Forms.Screen.AllScreens.Select(screen => new Monitor { Bounds = screen.Bounds }).ToList(); }
        }
    }
}
