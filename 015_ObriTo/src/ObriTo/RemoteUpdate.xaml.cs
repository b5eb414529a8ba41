namespace ObriTo.Notification
{
    /// <summary>
    /// The notice that a wake-on-LAN request was sent for a computer.
    /// </summary>
    public partial class RemoteUpdate : NotificationWindow
    {
        public RemoteUpdate(string title, bool autoClose, string computerName) : base(App.ProductName, "A wake-up request was sent to " + computerName + ".", autoClose)
        {
            InitializeComponent();
            MessageText.Text = Message;
        }
    }
}
