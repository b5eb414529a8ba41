/*
 * Runs single sign-on off the UI thread: the click handler checks the email and the network,
 * disables the button and starts a worker that gets a token, opens the identity provider page in
 * the browser and then polls until the server returns the login reply. UserLogin.CompleteLogin
 * saves that reply and starts the signed-in view. The disposed flag is shared with the worker and
 * stops the polling once the main window takes the control down. A failure or timeout returns to
 * the UI thread to re-enable the button and show one error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// Single sign-on: the GetSSOToken web API gives a token for the email, the identity provider's
    /// page (SSOIDP + token) opens in the browser, and SSOLogin + token is asked until it answers
    /// with the login reply, which completes the login as the email sign-in does.
    /// </summary>
    public partial class SingleSignON : UserControl, IDisposable
    {
        #region IDisposable Support
        /// <summary>
        /// Set by Dispose and read by the polling worker in SSOLogin, so taking the control down
        /// ends further SSOLogin requests.
        /// </summary>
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

        /// <summary>
        /// With 60 polls three seconds apart, the browser sign-in has at least 180 seconds before
        /// the timed-out message appears.
        /// </summary>
        private const int SSOPollSeconds = 3;
        private const int SSOPollCount = 60;

        public SingleSignON(List<string> paramsList)
        {
            InitializeComponent();
            txtEmail.Text = ConfigurationIniFile.GetInstance.Read("Username", "RegSettings");
            ShowText(txtError, UserLogin.GetParam(paramsList, "Message"));
        }

        /// <summary>
        /// Shared with both second-step views: null or empty text clears the block and collapses
        /// it, so an empty error keeps no space.
        /// </summary>
        internal static void ShowText(TextBlock block, string text)
        {
            block.Text = text ?? string.Empty;
            block.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btnSSOLogin_Click(object sender, RoutedEventArgs e)
        {
            string email = txtEmail.Text.Trim();
            if (string.IsNullOrEmpty(email))
            {
                ShowText(txtError, strings.String_EnterEmailAddress);
                txtEmail.Focus();
                return;
            }
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            ShowText(txtError, string.Empty);
            btnSSOLogin.IsEnabled = false;
            // The email is read here on the UI thread because the worker can't read WPF controls;
            // the button stays disabled until the worker ends.
            new Thread(() => SSOLogin(email)) { IsBackground = true }.Start();
        }

        private void SSOLogin(string email)
        {
            string error = string.Empty;
            try
            {
                string token;
                using (WEBAPI objWebAPI = new WEBAPI(30000))
                {
                    APIResponse apiResponse = objWebAPI.ExecuteGetURLWithoutURLEncoded(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetSSOToken) + HttpUtility.UrlEncode(email) + SetupProductTypeMapping.GetInstance.AppendProductCode(), RemotePCMainUI.SubscribeBy.Login);
                    if (!apiResponse.IsSuccess)
                        throw new InvalidOperationException(string.IsNullOrEmpty(apiResponse.WebExceptionResponse) ? string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name) : apiResponse.WebExceptionResponse);
                    JObject reply = JObject.Parse(apiResponse.response);
                    // Accepts three reply shapes: {"message":{"token":"t"}}, {"token":"t"} and
                    // {"message":"t"} all give t.
                    token = (string)((reply["message"] as JObject)?["token"] ?? reply["token"] ?? reply["message"]);
                }
                if (string.IsNullOrEmpty(token))
                    throw new InvalidOperationException(string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name));

                Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SSOIDP) + HttpUtility.UrlEncode(token));
                Application.Current?.Dispatcher.Invoke(() => ShowText(txtStatus, "Complete the sign-in in your browser."));

                // Each pass sleeps before asking, so the first SSOLogin request goes out three
                // seconds after the browser opens.
                for (int i = 0; i < SSOPollCount && !disposedValue; i++)
                {
                    Thread.Sleep(SSOPollSeconds * 1000);
                    using (WEBAPI objWebAPI = new WEBAPI(30000))
                    {
                        APIResponse apiResponse = objWebAPI.ExecuteGetURLWithoutURLEncoded(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SSOLogin) + HttpUtility.UrlEncode(token), RemotePCMainUI.SubscribeBy.Login);
                        // A reply without an access token makes CompleteLogin return false and
                        // polling goes on; only a completed login leaves the method without
                        // showing an error.
                        if (apiResponse.IsSuccess && UserLogin.CompleteLogin(UserLogin.GetLoginPayload(apiResponse.response)))
                        {
                            ConfigurationIniFile.GetInstance.Write("IsSSOuser", "true", email);
                            return;
                        }
                    }
                }
                error = strings.String_OperationTimedOut;
            }
            catch (InvalidOperationException ex)
            {
                // Messages raised above are already worded for the user and shown as they are; any
                // other exception is logged and replaced by the generic server message.
                error = ex.Message;
            }
            catch (Exception ex)
            {
                error = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                Log.WriteLogFile("SingleSignON : E @ SSOLogin : " + ex.ToString());
            }
            // Reached only on error or timeout: the button is enabled again and the browser hint
            // is replaced by the error.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                btnSSOLogin.IsEnabled = true;
                ShowText(txtStatus, string.Empty);
                ShowText(txtError, error);
            });
        }

        private void lnkEmailLogin_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, true);
        }
    }
}
