/*
 * A small dialog: OK opens the product's web login page, taken from SetupProductTypeMapping,
 * through Process.Start and then closes, while Close only closes. Exceptions in either handler are
 * logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;

namespace GalviRio
{
    public partial class TwoFactorVerificationWindow : Window
    {
        public TwoFactorVerificationWindow()
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ TFV close [" + ex.ToString());
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The launch runs before Close, so if starting the page throws, the dialog stays
                // open.
                Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CVB [" + ex.ToString()+"]");
            }
        }
    }
}
