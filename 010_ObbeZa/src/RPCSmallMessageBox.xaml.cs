using System.Windows;

namespace ObbeZa
{
    /// <summary>A small non-modal notice with an OK button (and Cancel for display types 1 and 3).</summary>
    public partial class RPCSmallMessageBox : ViewerDialog
    {
        public RPCSmallMessageBox(string displayString, int displayType, string header, bool topmost)
        {
            InitializeComponent();
            Title = string.IsNullOrEmpty(header) ? ProductInfo.Name : header;
            Topmost = topmost;
            Message.Text = displayString;
            CancelButton.Visibility = displayType == 1 || displayType == 3 ? Visibility.Visible : Visibility.Collapsed;
        }

        void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
