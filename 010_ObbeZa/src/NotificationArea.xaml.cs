using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ObbeZa
{
    /// <summary>A toast's text, shown by NotificationManager.</summary>
    public class NotificationContent
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The place where NotificationManager shows toasts: it registers itself under its Name and
    /// shows each notice as a card that goes away when its time is up.
    /// </summary>
    public partial class NotificationArea : UserControl
    {
        public NotificationArea()
        {
            InitializeComponent();
            NotificationManager.AddArea(this);
        }

        public void Show(object content, TimeSpan expirationTime)
        {
            var notice = content as NotificationContent ?? new NotificationContent { Message = Convert.ToString(content) };
            items.Items.Add(notice);
            var timer = new DispatcherTimer { Interval = expirationTime };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                items.Items.Remove(notice);
            };
            timer.Start();
        }
    }
}
