using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Lower banner of the sign-in views: opens the sign-up page.
    /// </summary>
    public partial class SignUpNowBanner : UserControl, IDisposable
    {
        /// <summary>Holds nothing to release; the main window calls it when it takes the control down.</summary>
        public void Dispose()
        {
        }

        public SignUpNowBanner()
        {
            InitializeComponent();
        }

        private void btnSignUpNow_Click(object sender, RoutedEventArgs e)
        {
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            UserLogin.OpenPage(WebUrlEnum.SignUpPage);
        }
    }
}
