using System;
using System.Windows;

namespace BranoVo
{
    /// <summary>
    /// Tells the user at the host that a viewer has opened a file transfer with this computer,
    /// and who it is.
    /// </summary>
    public partial class FileTransferPopup : Window
    {
        public FileTransferPopup(int viewerOsType)
        {
            InitializeComponent();
            StatusText.Text = viewerOsType == 6 ? "A web viewer opened a file transfer with this computer." : "A viewer opened a file transfer with this computer.";
        }

        public void UpdateViewerName(string viewerName)
        {
            Dispatcher.BeginInvoke(new Action(() => ViewerNameText.Text = viewerName + " is connected for file transfer"));
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
