using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Lower banner shown after sign-in for a while: the connection is secure, with a link to
    /// the security page.
    /// </summary>
    public partial class TrustedBanner : UserControl, IDisposable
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

        public TrustedBanner()
        {
            InitializeComponent();
        }

        private void lnkLearnMore_Click(object sender, RoutedEventArgs e)
        {
            UserLogin.OpenPage(WebUrlEnum.TrustedBanner);
        }
    }
}
