/*
 * Asks for host credentials. The constructor shows the key panel, the login panel or both,
 * depending on authState. The OK handler checks only the visible fields, then copies them into
 * public fields that the caller reads after a true DialogResult.
 */
using System.Windows;

namespace ZaldaRio
{
    /// <summary>
    /// Asks for the host's personal key and/or the host login. authState: "2" key and login,
    /// "1" key only, "0" login only. OK returns DialogResult true with the values entered.
    /// </summary>
    public partial class HostKeyPopUp : Window
    {
        public string NewHostKey = string.Empty;
        public string NewWinUser = string.Empty;
        public string NewWinPass = string.Empty;
        public bool isKeySet = false;

        public HostKeyPopUp(string hostDesc, string errorMsg, string authState, string hostOS, string authType)
        {
            InitializeComponent();
            Title = RPCWebOpener.ProductInfo.Name;
            HostName.Text = "Connect to: " + hostDesc;
            Error.Text = errorMsg;
            // Any authState other than "0" or "1" shows both panels.
            PKPanel.Visibility = authState == "0" ? Visibility.Collapsed : Visibility.Visible;
            WinAuthPanel.Visibility = authState == "1" ? Visibility.Collapsed : Visibility.Visible;
            // Only Mac and Linux hosts change the header; others keep the text set in the XAML.
            if (hostOS == RPCWebOpener.PredefinedElements.Mac.ToString())
                WAHeader.Text = "Enter valid Mac credentials";
            else if (hostOS == RPCWebOpener.PredefinedElements.Linux.ToString())
                WAHeader.Text = "Enter valid Linux credentials";
        }

        private void HostAuthenticationButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // On failure the message is shown and the dialog stays open, because DialogResult is
            // not set.
            if (PKPanel.Visibility == Visibility.Visible && string.IsNullOrEmpty(NewHKey.Password))
            {
                Error.Text = "Enter valid personal key.";
                return;
            }
            if (WinAuthPanel.Visibility == Visibility.Visible && (string.IsNullOrEmpty(WAUsernameTB.Text) || string.IsNullOrEmpty(WAPasswordTB.Password)))
            {
                Error.Text = "Enter valid Windows credentials.";
                return;
            }
            // All three values are copied even when a panel is hidden, so a hidden panel's boxes
            // still supply their text.
            NewHostKey = NewHKey.Password;
            NewWinUser = WAUsernameTB.Text;
            NewWinPass = WAPasswordTB.Password;
            // IsChecked is a nullable bool, so comparing to true turns null into false.
            isKeySet = RememberCheckBox.IsChecked == true;
            DialogResult = true;
        }
    }
}
