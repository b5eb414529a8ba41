using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// The view shown instead of the computer list while it loads without internet. Retry shows
    /// the view behind it again once the internet is available.
    /// </summary>
    public partial class NoInternetConnection : UserControl
    {
        public NoInternetConnection()
        {
            InitializeComponent();
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            if (InternetConnectivityMonitor.GetInstance.IsInternetAvailable())
            {
                RemotePCMainUI.GetInstance.DisplayUserControl(RemotePCMainUI.GetInstance.MainWindowBackgroundControl);
            }
            else
            {
                InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow();
            }
        }
    }
}
