/*
 * Shows the verification notice for the address passed in as "Username", and lets the user ask for
 * another link or go back to sign-in. A resend click checks connectivity, disables its button and
 * posts the address on a background thread. The outcome is sent back to the UI thread, which
 * re-enables the button and shows the reply text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// Shown while the account's email address is not verified: resends the verification link
    /// (ResendVerificationEmail web API) or goes back to the sign-in view.
    /// </summary>
    public partial class VerifyYourAccount : UserControl
    {
        private readonly string email;

        public VerifyYourAccount(List<string> paramsList)
        {
            InitializeComponent();
            email = UserLogin.GetParam(paramsList, "Username");
            string message = UserLogin.GetParam(paramsList, "Message");
            // An empty or missing "Message" parameter falls back to a sentence built from the
            // address.
            txtMessage.Text = string.IsNullOrEmpty(message) ? "A verification link was sent to " + email + ". Open it, then sign in again." : message;
        }

        private void btnResend_Click(object sender, RoutedEventArgs e)
        {
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            // Stays disabled until the dispatcher callback below runs, so a second click cannot
            // start another request in the meantime.
            btnResend.IsEnabled = false;
            new Thread(() =>
            {
                string result;
                try
                {
                    string postData = HttpUtility.UrlEncode("email") + "=" + HttpUtility.UrlEncode(email) + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    using (WEBAPI objWebAPI = new WEBAPI(30000))
                    {
                        APIResponse apiResponse = objWebAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ResendVerificationEmail), postData, false, RemotePCMainUI.SubscribeBy.Login);
                        // Success shows the success string. A failure shows the server's error
                        // text, or the generic unable-to-connect message when that text is empty.
                        result = apiResponse.IsSuccess ? strings.String_SUCCESS : (string.IsNullOrEmpty(apiResponse.WebExceptionResponse) ? string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name) : apiResponse.WebExceptionResponse);
                    }
                }
                catch (Exception ex)
                {
                    result = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                    Log.WriteLogFile("VerifyYourAccount : E @ Resend : " + ex.ToString());
                }
                // Controls may only be touched on the UI thread; the null check skips the update
                // when Application.Current is null.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    btnResend.IsEnabled = true;
                    txtResult.Text = result;
                    txtResult.Visibility = Visibility.Visible;
                });
            }) { IsBackground = true }.Start();
        }

        private void btnBackToLogin_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, true);
        }
    }
}
