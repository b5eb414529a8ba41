using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// Shown instead of the main window on a configured host: the description this computer is
    /// reachable under. One instance at a time, kept in GetInstance.
    /// </summary>
    public partial class HostConfigurationStatusWindow : Window
    {
        public static HostConfigurationStatusWindow GetInstance { get; private set; }

        public static void SetInstance(HostConfigurationStatusWindow window)
        {
            GetInstance = window;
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
