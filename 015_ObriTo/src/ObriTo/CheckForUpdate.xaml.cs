using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The update check from the tray found the published version equal to the installed one:
    /// says so. App.ShowCFU is cleared when it closes, so a later check can show it again.
    /// </summary>
    public partial class CheckForUpdate : Window
    {
        public CheckForUpdate()
        {
            InitializeComponent();
            Title = App.ProductName;
            string installed = string.IsNullOrEmpty(App.CurrentInstalledSetupVersion) ? App.Version : App.CurrentInstalledSetupVersion;
            MessageText.Text = "You have the latest version of " + App.ProductName + " (" + installed + ").";
            Closed += (s, e) => App.ShowCFU = null;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
