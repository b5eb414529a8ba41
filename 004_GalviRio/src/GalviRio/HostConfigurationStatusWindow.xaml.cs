using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// Shown instead of the main window on a configured host: the description this computer is
    /// reachable under. One instance at a time, kept in GetInstance, which makes one (not yet
    /// shown) on first use.
    /// </summary>
    public partial class HostConfigurationStatusWindow : Window
    {
        private static HostConfigurationStatusWindow instance;

        public static HostConfigurationStatusWindow GetInstance
        {
            get { return instance ?? (instance = new HostConfigurationStatusWindow()); }
        }

        public static void SetInstance(HostConfigurationStatusWindow window)
        {
            instance = window;
        }

        public HostConfigurationStatusWindow()
        {
            InitializeComponent();
        }

        /// <summary>Shows the host description as the service stored it.</summary>
        public void UpdateStatusWindow()
        {
            txtHostDescription.Text = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
        }
    }
}
