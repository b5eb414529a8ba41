/*
 * Checks a list of email addresses typed by the user and posts them, with the chosen computer's
 * machine ID, to the ShareHost account request. The click handler splits and validates the text on
 * the UI thread and shows any problem in txtError. Only when every address passes does it hand the
 * comma-joined list to DialogRequest.Run, together with the Share and Cancel buttons and the error
 * text block. ShareHost is the work passed along, and it reports success as a bool.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Shares a computer of the account with other users by email through the ShareHost web API.
    /// </summary>
    public partial class ShareComputer : Window
    {
        private readonly RemoteHostModel hostItem;

        public ShareComputer(RemoteHostModel shareComputerItem)
        {
            // In WPF this render mode is process-wide, so it switches every window of the process
            // to software rendering, not only this one.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostItem = shareComputerItem;
            txtTitle.Text = Properties.strings.ShareComputer + " - " + hostItem.HostName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmails.Focus();
        }

        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            string[] emails = txtEmails.Text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
            if (emails.Length == 0)
            {
                ShowError(Properties.strings.String_EnterEmailAddress);
                return;
            }
            if (emails.Any(x => !Regex.IsMatch(x, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")))
            {
                ShowError(Properties.strings.String_EnterValidEmail);
                return;
            }
            // Whatever separators were typed, the server receives the addresses joined by commas.
            DialogRequest.Run(this, new[] { btnShare, btnCancel }, txtError, () => ShareHost(string.Join(",", emails)));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowError(string errorMsg)
        {
            txtError.Text = errorMsg;
            txtError.Visibility = Visibility.Visible;
        }

        private bool ShareHost(string emails)
        {
            try
            {
                // Each value is URL-encoded on its own, and the string starts with "&".
                string extraData = "&mch=" + HttpUtility.UrlEncode(hostItem.MachineID) + "&emails=" + HttpUtility.UrlEncode(emails);
                // Both out values are discarded; only the bool result is used.
                return DialogRequest.PostAccountRequest(WebUrlEnum.ShareHost, extraData, "ShareComputer : " + hostItem.HostName, out _, out _);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ShareComputer : E @ ShareHost : " + ex.ToString());
            }
            // An exception is logged and reported as false, the same result a rejected request
            // gives.
            return false;
        }
    }
}
