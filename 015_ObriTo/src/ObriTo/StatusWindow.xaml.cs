using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The state of this computer as a host, with the button that disables remote access.
    /// </summary>
    public partial class StatusWindow : Window
    {
        private readonly RemotePCSuit mainWindow;
        public bool bLogout;

        public StatusWindow(RemotePCSuit mainWindow)
        {
            InitializeComponent();
            Title = App.ProductName;
            this.mainWindow = mainWindow;
        }

        private void Disablebutton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.DisableRemoteAccessFromStatusWindow();
            Close();
        }
    }
}
