using System.Windows;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// displayType 3 asks Yes / No; any other shows OK only. ChkBoxForRemAll overwrites every
    /// remaining existing file, ChkBoxForRemAll1 skips them.
    /// </summary>
    public partial class RPCMessageBoxWithRemAll : Window
    {
        public bool ChkBoxForRemAll => RemAllCheckBox.IsChecked == true;
        public bool ChkBoxForRemAll1 => RemAll1CheckBox.IsChecked == true;

        public RPCMessageBoxWithRemAll(string displayString, int displayType, string header)
        {
            InitializeComponent();
            RPCMessageBox.Fill(this, MessageText, OkButton, CancelButton, displayString, displayType, header);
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
