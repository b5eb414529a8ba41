/*
 * Shows the users a computer is shared with and removes them one at a time, each web call running
 * on a background STA thread with the window disabled. Both the first load and every unshare end
 * by fetching the list again, and the shown list is replaced only when that fetch succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace GalviRio
{
    /// <summary>
    /// Lists the users a computer is shared with (UnSharedUsers web API) and stops sharing with
    /// one of them (UnShareHost).
    /// </summary>
    public partial class ManageShareComputer : Window
    {
        private readonly RemoteHostModel hostItem;

        public ManageShareComputer(RemoteHostModel manageShareItem)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostItem = manageShareItem;
            txtTitle.Text = Properties.strings.ShareComputer + " - " + hostItem.HostName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RunWebCall(WebUrlEnum.UnSharedUsers, string.Empty);
        }

        private void btnUnshare_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries the user's email in Tag; a button without a string Tag
            // does nothing.
            if ((sender as Button)?.Tag is string email)
            {
                RunWebCall(WebUrlEnum.UnShareHost, email);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs the call off the UI thread; after an unshare the list is read again, so it always
        /// shows what the web holds.
        /// </summary>
        private void RunWebCall(WebUrlEnum url, string email)
        {
            // Disabling the whole window blocks a second call while one is still running.
            IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
            Thread webThread = new Thread(() =>
            {
                // A plain load needs no first request, so isDone starts true; after a failed
                // unshare the list is not fetched at all.
                bool isDone = url == WebUrlEnum.UnShareHost ? PostToWeb(url, "&email=" + HttpUtility.UrlEncode(email), out _) : true;
                List<string> sharedUsers = null;
                bool isListed = isDone && PostToWeb(WebUrlEnum.UnSharedUsers, string.Empty, out sharedUsers);
                Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                    IsEnabled = true;
                    if (isListed)
                    {
                        lstUsers.ItemsSource = sharedUsers;
                        txtError.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        txtError.Text = Properties.strings.String_UnableToError;
                        txtError.Visibility = Visibility.Visible;
                    }
                });
            });
            webThread.SetApartmentState(ApartmentState.STA);
            webThread.Start();
        }

        private bool PostToWeb(WebUrlEnum url, string extraData, out List<string> sharedUsers)
        {
            // Starts empty, so the caller never gets null, even when the call throws.
            sharedUsers = new List<string>();
            try
            {
                // mch and, for an unshare, email make up the extra data that follows the token
                // fields.
                bool isOK = DialogRequest.PostAccountRequest(url, "&mch=" + HttpUtility.UrlEncode(hostItem.MachineID) + extraData, "ManageShareComputer : " + url, out _, out JObject result);
                if (result != null)
                    sharedUsers = result.SelectTokens("$..email").Select(x => (string)x).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
                return isOK;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ManageShareComputer : E @ PostToWeb : " + ex.ToString());
            }
            return false;
        }
    }
}
