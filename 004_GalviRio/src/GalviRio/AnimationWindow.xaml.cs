using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// The web launcher's progress window: the host being connected, a running progress bar and the
    /// latest status message. A message box shown here stops the progress and closes the window on OK.
    /// </summary>
    public partial class AnimationWindow : Window
    {
        public AnimationWindow(string hostName)
        {
            InitializeComponent();
            txtHostName.Text = hostName;
            txtMessage.Text = Properties.strings.String_ConnectingInProgress;
        }

        public void UpdateMessage(string message)
        {
            txtMessage.Text = message;
        }

        public void DisplayMessageBox(string message, string title)
        {
            pbConnecting.Visibility = Visibility.Collapsed;
            txtTitle.Text = title ?? string.Empty;
            txtMessage.Text = message;
            btnOK.Visibility = Visibility.Visible;
            btnOK.Focus();
        }

        /// <summary>Brings the window in front once, without keeping it on top.</summary>
        public void BringToFocus()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Topmost = true;
            Activate();
            Focus();
            Topmost = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
