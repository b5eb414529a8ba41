using System.Windows;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// displayType: 1 = Ok / Cancel; 2 = Ok only; 3 = Yes / No.
    /// </summary>
    public partial class RPCMessageBox : Window
    {
        public RPCMessageBox(string displayString, int displayType, string header)
        {
            InitializeComponent();
            Title = header;
            MessageText.Text = displayString;
            OkButton.Content = displayType == 3 ? "Yes" : "OK";
            CancelButton.Content = displayType == 3 ? "No" : "Cancel";
            if (displayType == 2)
                CancelButton.Visibility = Visibility.Collapsed;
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
