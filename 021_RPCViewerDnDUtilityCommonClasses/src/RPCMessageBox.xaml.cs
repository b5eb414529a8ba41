using System.Windows;
using System.Windows.Controls;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// displayType 3 asks Yes / No; any other shows OK only.
    /// </summary>
    public partial class RPCMessageBox : Window
    {
        public RPCMessageBox(string displayString, int displayType, string header)
        {
            InitializeComponent();
            Fill(this, MessageText, OkButton, CancelButton, displayString, displayType, header);
        }

        /// <summary>
        /// The header, the text and the buttons of either message box.
        /// </summary>
        internal static void Fill(Window box, TextBlock messageText, Button okButton, Button cancelButton, string displayString, int displayType, string header)
        {
            box.Title = header;
            messageText.Text = displayString;
            okButton.Content = displayType == 3 ? "Yes" : "OK";
            cancelButton.Content = "No";
            if (displayType != 3)
                cancelButton.Visibility = Visibility.Collapsed;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
