using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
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
    public class NotificationArea : UserControl
    {
        readonly StackPanel items = new StackPanel();

        public NotificationArea()
        {
            Content = items;
            NotificationManager.AddArea(this);
        }

        public void Show(object content, TimeSpan expirationTime)
        {
            var notice = content as NotificationContent;
            var card = new Border
            {
                Background = Brushes.WhiteSmoke,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 4, 0, 0),
                MaxWidth = 320,
                Child = new TextBlock { Text = notice != null ? notice.Message : Convert.ToString(content), TextWrapping = TextWrapping.Wrap }
            };
            items.Children.Add(card);
            var timer = new DispatcherTimer { Interval = expirationTime };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                items.Children.Remove(card);
            };
            timer.Start();
        }
    }
}
