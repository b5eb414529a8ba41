using System.Windows;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// displayType: 1 = Ok / Cancel; 2 = Ok only; 3 = Yes / No. ChkBoxForRemAll overwrites every
    /// remaining existing file, ChkBoxForRemAll1 skips them.
    /// </summary>
    public partial class RPCMessageBoxWithRemAll : Window
    {
        public bool ChkBoxForRemAll => RemAllCheckBox.IsChecked == true;
        public bool ChkBoxForRemAll1 => RemAll1CheckBox.IsChecked == true;

        public RPCMessageBoxWithRemAll(string displayString, int displayType, string header)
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
