using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// Tells that the remote computer runs an old version: "1" it can be updated from here, "2"
    /// it must be updated on the computer itself.
    /// </summary>
    public partial class PartnerUpgrade : NotificationWindow
    {
        public PartnerUpgrade(string kind, string hostDesc) : base(App.ProductName, kind == "1"
            ? hostDesc + " runs an older version. Update it to use this feature."
            : hostDesc + " runs a version that no longer supports this feature. Install the latest version on that computer.", false)
        {
            InitializeComponent();
            MessageText.Text = Message;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
