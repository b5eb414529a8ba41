namespace ObriTo
{
    /// <summary>
    /// The notice that this computer's personal key was updated or removed.
    /// </summary>
    public partial class PersonalKeyNotification : NotificationWindow
    {
        public PersonalKeyNotification(string title, string message, NotificationType type, bool autoClose) : base(title, message, autoClose)
        {
            InitializeComponent();
            MessageText.Text = Message;
        }
    }
}
