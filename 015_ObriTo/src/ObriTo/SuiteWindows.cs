using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// The plain view the suite's small windows share: a message and a row of buttons, built in
    /// code.
    /// </summary>
    public class PlainWindow : Window
    {
        protected readonly StackPanel Body = new StackPanel { Margin = new Thickness(16) };
        protected readonly TextBlock MessageText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12), MaxWidth = 420 };
        protected readonly StackPanel Buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        public PlainWindow(string title, string message)
        {
            Title = string.IsNullOrEmpty(title) ? App.ProductName : title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            MessageText.Text = message;
            Body.Children.Add(MessageText);
            Content = Body;
        }

        protected Button AddButton(string text, Action click)
        {
            Button button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(4, 0, 0, 0) };
            button.Click += (s, e) => click();
            if (!Body.Children.Contains(Buttons))
            {
                Body.Children.Add(Buttons);
            }
            Buttons.Children.Add(button);
            return button;
        }

        /// <summary>
        /// Ends a modal window with the result; a modeless one just closes.
        /// </summary>
        protected void Finish(bool result)
        {
            try
            {
                DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }
    }

    /// <summary>
    /// A notice shown at the bottom right of the work area that closes itself after a while.
    /// </summary>
    public class NotificationWindow : PlainWindow
    {
        public NotificationWindow(string title, string message, bool autoClose) : base(title, message)
        {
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

    public class PersonalKeyNotification : NotificationWindow
    {
        public PersonalKeyNotification(string title, string message, NotificationType type, bool autoClose) : base(title, message, autoClose)
        {
        }
    }

    public class ScreenShotNotification : NotificationWindow
    {
        public ScreenShotNotification(string title, string message, NotificationType type, bool autoClose) : base(App.ProductName, message, autoClose)
        {
        }
    }

    /// <summary>
    /// Tells that the remote computer runs an old version: "1" it can be updated from here, "2"
    /// it must be updated on the computer itself.
    /// </summary>
    public class PartnerUpgrade : NotificationWindow
    {
        public PartnerUpgrade(string kind, string hostDesc) : base(App.ProductName, kind == "1"
            ? hostDesc + " runs an older version. Update it to use this feature."
            : hostDesc + " runs a version that no longer supports this feature. Install the latest version on that computer.", false)
        {
            AddButton("OK", Close);
        }
    }

    public class HelpWindow : PlainWindow
    {
        public HelpWindow(Window owner, string text) : base(App.ProductName, text)
        {
            Owner = owner;
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            MouseLeftButtonUp += (s, e) => Hide();
        }
    }

    /// <summary>
    /// Health data of a host in session: the last static report, and the live reports as the
    /// viewer queues them.
    /// </summary>
    public class HealthDataWindow : PlainWindow
    {
        private readonly Queue<_Jqueue> reports;
        private readonly TextBox live = new TextBox { IsReadOnly = true, Height = 200, Width = 420, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, TextWrapping = TextWrapping.Wrap };

        public HealthDataWindow(string hostDesc, ref Queue<_Jqueue> jsonQueue, string staticData, char osType) : base(hostDesc, staticData)
        {
            reports = jsonQueue;
            Body.Children.Add(live);
            AddButton("Close", Close);
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (s, e) =>
            {
                lock (reports)
                {
                    while (reports.Count > 0)
                    {
                        live.AppendText(reports.Dequeue().m_json + Environment.NewLine);
                    }
                }
            };
            timer.Start();
            Closed += (s, e) => timer.Stop();
        }
    }

    /// <summary>
    /// A newer version of the suite is available; Update starts the downloader.
    /// </summary>
    public class VersionUpdate : PlainWindow
    {
        public VersionUpdate(bool fromTray = false) : base(App.ProductName, "A new version of " + App.ProductName + " is available.")
        {
            AddButton("Update", () =>
            {
                try
                {
                    Process.Start(App.InstallPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Downloader) + ".exe");
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ VersionUpdate [" + ex.Message + "]");
                }
                Finish(true);
            }).IsDefault = true;
            AddButton("Later", () => Finish(false)).IsCancel = true;
            Closed += (s, e) => App.VU = null;
        }
    }

    /// <summary>
    /// A video chat with the remote user: its page opens in the web browser.
    /// </summary>
    public class VideoChat : PlainWindow
    {
        public VideoChat(string url, object options, string viewerName, Window owner) : base(viewerName, viewerName + " invites you to a video chat.")
        {
            AddButton("Join", () => { Process.Start(url); Close(); }).IsDefault = true;
            AddButton("Decline", Close).IsCancel = true;
        }
    }

    /// <summary>
    /// The picture of the whiteboard just captured, with where it was saved.
    /// </summary>
    public class WhiteboardCapturePopUp : NotificationWindow
    {
        public WhiteboardCapturePopUp(string savedPath) : base("Whiteboard", "The whiteboard was saved to " + savedPath, true)
        {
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

namespace ObriTo.Notification
{
    /// <summary>
    /// The notice that a wake-on-LAN request was sent for a computer.
    /// </summary>
    public class RemoteUpdate : NotificationWindow
    {
        public RemoteUpdate(string title, bool autoClose, string computerName) : base(App.ProductName, "A wake-up request was sent to " + computerName + ".", autoClose)
        {
        }
    }
}
