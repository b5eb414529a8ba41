using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Shown when the account is suspended or its free trial has ended: the action is refused and
    /// the user is offered the account upgrade page. The check itself stays with the caller.
    /// </summary>
    public partial class UpgradeBox : Window, IDisposable
    {
        public UpgradeBox()
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            txtMessage.Text = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings") == "S"
                ? Properties.strings.String_YourAccountHasBeenSuspendedMessage
                : Properties.strings.String_FreeTrialExpire;
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            if (InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
            {
                Upgrade.OpenAccountUpgradePage();
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>Closes the box if it is still open; the caller drops it afterwards.</summary>
        public void Dispose()
        {
            if (IsLoaded)
                Close();
        }
    }
}
