using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Upper banner of the sign-in views for the free edition: opens the free-trial sign-up page.
    /// </summary>
    public partial class FreeUser : UserControl
    {
        public FreeUser()
        {
            InitializeComponent();
        }

        private void btnFreeTrial_Click(object sender, RoutedEventArgs e)
        {
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            UserLogin.OpenPage(WebUrlEnum.FreeUserTrail);
        }
    }
}
