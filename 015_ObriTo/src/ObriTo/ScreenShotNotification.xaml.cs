namespace ObriTo
{
    /// <summary>
    /// The notice that a screenshot of a session was taken.
    /// </summary>
    public partial class ScreenShotNotification : NotificationWindow
    {
        public ScreenShotNotification(string title, string message, NotificationType type, bool autoClose) : base(App.ProductName, message, autoClose)
        {
            InitializeComponent();
            MessageText.Text = Message;
        }
    }
}
