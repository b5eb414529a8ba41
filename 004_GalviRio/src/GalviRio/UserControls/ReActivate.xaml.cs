using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Lower banner of a cancelled or expired account: the account-status text and a Reactivate
    /// action, which opens the account page in the browser. It unlocks nothing by itself.
    /// </summary>
    public partial class ReActivate : UserControl, IDisposable
    {
        /// <summary>Holds nothing to release; the main window calls it when it takes the control down.</summary>
        public void Dispose()
        {
        }

        public ReActivate(System.Collections.Generic.List<string> paramsList)
        {
            InitializeComponent();
            txtDescription.Text = paramsList != null && paramsList.Count > 0 ? paramsList[0] : string.Empty;
            btnReActivate.Content = paramsList != null && paramsList.Count > 1 && !string.IsNullOrEmpty(paramsList[1]) ? paramsList[1] : Properties.strings.String_Reactivate;
        }

        private void btnReActivate_Click(object sender, RoutedEventArgs e)
        {
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            Upgrade.OpenAccountUpgradePage();
        }
    }
}
