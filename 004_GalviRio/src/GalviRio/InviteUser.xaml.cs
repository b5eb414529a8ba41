/*
 * Offers the attended-access page address to a remote user, either copied to the clipboard or
 * placed in a new mail message.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Gives the attended-access page to a remote user, by copying the link or by a new mail;
    /// the user's session code is then entered in ConnectAttendedUser.
    /// </summary>
    public partial class InviteUser : Window
    {
        public InviteUser()
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            // The address is read once from the product's URL mapping; both buttons reuse the text
            // box's contents.
            txtInviteLink.Text = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AttendedPage);
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(txtInviteLink.Text);
                CommonMethods.GetInstance.DisplayNotification("Link copied", true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("InviteUser : E @ btnCopy_Click : " + ex.ToString());
            }
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string subject = Uri.EscapeDataString(ProductInfo.Name + " remote support");
                // Subject and body are escaped so that spaces, & or ? in the text or the link do
                // not break the mailto query.
                string body = Uri.EscapeDataString("Please open " + txtInviteLink.Text + " and tell me the session code it shows.");
                // The recipient is left empty for the user to fill in; a failure to start a mail
                // handler is only logged.
                Process.Start("mailto:?subject=" + subject + "&body=" + body);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("InviteUser : E @ btnEmail_Click : " + ex.ToString());
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
