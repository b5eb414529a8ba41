using System.Diagnostics;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// A video chat with the remote user: its page opens in the web browser.
    /// </summary>
    public partial class VideoChat : Window
    {
        private readonly string url;

        public VideoChat(string url, object options, string viewerName, Window owner)
        {
            InitializeComponent();
            this.url = url;
            Title = string.IsNullOrEmpty(viewerName) ? App.ProductName : viewerName;
            MessageText.Text = viewerName + " invites you to a video chat.";
        }

        private void Join_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(url);
            Close();
        }

        private void Decline_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
