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
        /// <summary>Holds nothing to release; the main window calls it when it takes the control down.</summary>
        public void Dispose()
        {
        }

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
