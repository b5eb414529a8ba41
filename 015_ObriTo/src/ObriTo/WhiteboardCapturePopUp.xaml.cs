namespace ObriTo
{
    /// <summary>
    /// The notice that the whiteboard just captured was saved, with where.
    /// </summary>
    public partial class WhiteboardCapturePopUp : NotificationWindow
    {
        public WhiteboardCapturePopUp(string savedPath) : base("Whiteboard", "The whiteboard was saved to " + savedPath, true)
        {
            InitializeComponent();
            MessageText.Text = Message;
        }
    }
}
