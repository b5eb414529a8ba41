using System;
using System.Diagnostics;
using System.Windows;
using ObriTo.Common;
using System.Windows.Interop;
using System.Windows.Media;

namespace ObriTo
{
    /// <summary>
    /// Shown when the account is suspended, its free trial has ended, or a feature needs a paid
    /// plan: the action is refused and the user is offered the account upgrade page. The check
    /// itself stays with the caller. Upgrade Now ends the box with true once the page opens.
    /// </summary>
    public partial class UpgradeBox : Window, IDisposable
    {
        /// <summary>
        /// Opens the upgrade page, signed in, as the suite's Upgrade does; false when it cannot.
        /// The viewer sets its own at start.
        /// </summary>
        public static Func<bool> OpenUpgradePage = () =>
        {
            (Application.Current.MainWindow as RemotePCSuit)?.Upgrade_Click(null, null);
            return true;
        };

        /// <summary>The box for a suspended account or an ended free trial, as the settings file says.</summary>
        public UpgradeBox() : this(new IniFile("RPCSettings.ini").Read("AccountStatus", "General Settings") == "S"
                ? Properties.strings.String_YourAccountHasBeenSuspendedMessage
                : "Your free trial has expired. Upgrade your account to continue.")
        {
        }

        /// <summary>The box for a feature of a paid plan.</summary>
        public UpgradeBox(Window owner) : this("This feature is available on a paid plan. Upgrade your account to use it.")
        {
        }

        private UpgradeBox(string message)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            Title = App.ProductName;
            txtMessage.Text = message;
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            if (OpenUpgradePage())
            {
                this.Finish(true);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(false);
        }

        /// <summary>Closes the box if it is still open; the caller drops it afterwards.</summary>
        public void Dispose()
        {
            if (IsLoaded)
                Close();
        }
    }
}
