using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The toolbar of a viewer session: the host, its OS, the session's message, whether its
    /// health data is being collected, and its system information (the static health data that
    /// the main window keeps per host) once the host has sent it.
    /// </summary>
    public partial class RPCToolbar : Window
    {
        private readonly string hostDesc;
        private readonly RemotePCSuit mainWindow;

        public RPCToolbar(string hostDesc, string message, string viewerPid, Window owner, bool healthDataLaunched, bool systemInfoAlive, string hostOSVersion, int hostOS)
        {
            InitializeComponent();
            this.hostDesc = hostDesc;
            mainWindow = owner as RemotePCSuit;
            Title = hostDesc;
            HostText.Text = hostDesc;
            OSText.Text = ((hostOS == 1 ? "Windows " : hostOS == 2 ? "Mac " : hostOS == 6 ? "Linux " : string.Empty) + hostOSVersion).Trim();
            MessageText.Text = message;
            HealthDataText.Visibility = systemInfoAlive ? Visibility.Visible : Visibility.Collapsed;
            SystemInfoButton.IsEnabled = healthDataLaunched;
        }

        /// <summary>The host sent its system information: shown at once.</summary>
        public void ShowSystemInfo()
        {
            SystemInfoButton.IsEnabled = true;
            string info;
            SystemInfoText.Text = mainWindow != null && mainWindow.HealthDataStaticDic.TryGetValue(hostDesc, out info) ? info : string.Empty;
            SystemInfoText.Visibility = Visibility.Visible;
            Show();
            Activate();
        }

        private void SystemInfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (SystemInfoText.Visibility == Visibility.Visible)
                SystemInfoText.Visibility = Visibility.Collapsed;
            else
                ShowSystemInfo();
        }
    }
}
