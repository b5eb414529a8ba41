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
        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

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
