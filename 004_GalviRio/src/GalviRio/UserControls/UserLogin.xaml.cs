/*
 * Signs a user in with email and password, and holds the helpers that the SSO and second-step
 * views share. The click handler validates the fields and the network, then a background thread
 * posts the encrypted form body from GetLoginPostData; GetLoginPayload picks the account object
 * out of the reply, and CompleteLogin saves it and opens the signed-in view when it has an access
 * token. Without a token the thread switches to the email or Google second-step view and hands it
 * the email and password as a key-value list that GetParam reads back. Errors return to the UI
 * thread and appear in the view's error line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// The sign-in view: email and password go to the Login web API (encrypted as the other account
    /// calls do); a reply with an access token is saved by the main window (UpdateLoginResultToINI)
    /// and starts the signed-in view (LoginSuccess). A reply without a token asks for the second step.
    /// </summary>
    public partial class UserLogin : UserControl, IDisposable
    {
        /// <summary>Holds nothing to release; the main window calls it when it takes the control down.</summary>
        public void Dispose()
        {
        }

        public UserLogin(List<string> paramsList)
        {
            InitializeComponent();
            txtTitle.Text = string.Format(strings.String_SignInRPC, ProductInfo.Name);
            txtEmail.Text = ConfigurationIniFile.GetInstance.Read("Username", "RegSettings");
            // Remember Me is ticked only when the stored value is exactly "1"; Login writes it
            // back after each answered request.
            chkRememberMe.IsChecked = ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings") == "1";
            UpdateLoginErrorMessage(GetParam(paramsList, "Message"));
        }

        /// <summary>The value that follows key in a [key, value, key, value...] list, or "".</summary>
        internal static string GetParam(List<string> paramsList, string key)
        {
            if (paramsList != null)
            {
                // Keys are looked for at even indexes only, so a value equal to a key is never
                // matched; the first match wins and an odd trailing item is ignored. Example:
                // ["Message", "Hi"] with key Message gives "Hi".
                for (int i = 0; i + 1 < paramsList.Count; i += 2)
                {
                    if (paramsList[i] == key)
                        return paramsList[i + 1] ?? string.Empty;
                }
            }
            return string.Empty;
        }

        public void ClearMessages()
        {
            UpdateLoginErrorMessage(string.Empty);
        }

        public void UpdateLoginErrorMessage(string message)
        {
            txtLoginError.Text = message ?? string.Empty;
            // Collapsing the block for empty text keeps the form from reserving a blank error
            // line.
            txtLoginError.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            string email = txtEmail.Text.Trim();
            string password = txtPassword.Password;
            if (string.IsNullOrEmpty(email))
            {
                UpdateLoginErrorMessage(strings.String_EnterEmailAddress);
                txtEmail.Focus();
                return;
            }
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                UpdateLoginErrorMessage(strings.String_EnterValidEmail);
                txtEmail.Focus();
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                UpdateLoginErrorMessage(strings.String_EnterPassword);
                txtPassword.Focus();
                return;
            }
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;

            // Old errors are cleared and the button disabled so a second click can't start another
            // login thread while one runs.
            ClearMessages();
            btnLogin.IsEnabled = false;
            bool rememberMe = chkRememberMe.IsChecked == true;
            this.WaitCursor();
            // The values are read here on the UI thread because the worker can't touch WPF
            // controls.
            new Thread(() => Login(email, password, rememberMe)) { IsBackground = true }.Start();
        }

        private void Login(string email, string password, bool rememberMe)
        {
            string error = string.Empty;
            try
            {
                using (WEBAPI objWebAPI = new WEBAPI(30000))
                {
                    APIResponse apiResponse = objWebAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Login), GetLoginPostData(email, password, objWebAPI), false, RemotePCMainUI.SubscribeBy.Login);
                    if (!apiResponse.IsSuccess)
                    {
                        // A failed request shows the server's own text when it sent one, else the
                        // generic message.
                        error = string.IsNullOrEmpty(apiResponse.WebExceptionResponse) ? string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name) : apiResponse.WebExceptionResponse;
                    }
                    else
                    {
                        // Saved once the server answers, whether the login completes now or goes
                        // on to a second step.
                        ConfigurationIniFile.GetInstance.Write("RememberMe", rememberMe ? "1" : "0", "General Settings");
                        JObject payload = GetLoginPayload(apiResponse.response);
                        if (!CompleteLogin(payload))
                        {
                            // No token yet: the account asks for its second step.
                            var stepParams = new List<string> { "Username", email, "Password", password };
                            // A tfa_type of "google" in any letter case picks the authenticator
                            // view; any other value, or none, picks the email-code view. The list
                            // follows GetParam's layout, so Verify finds Username and Password in
                            // it.
                            bool isGoogle = string.Equals((string)payload?["tfa_type"], "google", StringComparison.OrdinalIgnoreCase);
                            Application.Current?.Dispatcher.Invoke(() => RemotePCMainUI.GetInstance.DisplayUserControl(
                                isGoogle ? UserControlTypes.TwoStepVerificationViaGoogle : UserControlTypes.TwoStepVerification, stepParams, true));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                Log.WriteLogFile("UserLogin : E @ Login : " + ex.ToString());
            }
            RemotePCMainUI.GetInstance.ClearCursor();
            Application.Current?.Dispatcher.Invoke(() =>
            {
                btnLogin.IsEnabled = true;
                // An empty error means the login completed or moved on to a second step, so only
                // the button is restored.
                if (!string.IsNullOrEmpty(error))
                    UpdateLoginErrorMessage(error);
            });
        }

        /// <summary>
        /// Form body of the login calls (Login and TwoFAVerification): the email and password are
        /// encrypted with the ini key and the IV made from this machine's ID.
        /// </summary>
        internal static string GetLoginPostData(string email, string password, WEBAPI objWebAPI)
        {
            // The same machine ID feeds the AES IV and also goes into the body as id.
            string sGuid = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
            string aesKey = objWebAPI.GetAESIV256(sGuid);
            string yeksea = ConfigurationIniFile.GetInstance.Read("yeksea", "General Settings");
            CryptLib cryptlib = new CryptLib();
            string productVer = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            // Read from the ini section named by the email, so each account keeps its own trust
            // token.
            string trustToken = ConfigurationIniFile.GetInstance.Read("TrustedToken", email);

            // Email and password are each encrypted with the yeksea key and that IV before
            // URL-encoding; os is fixed at 1 and the product code is appended last.
            return HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(cryptlib.encrypt(email, yeksea, aesKey)) + "&" +
                   HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(cryptlib.encrypt(password, yeksea, aesKey)) + "&" +
                   HttpUtility.UrlEncode("trust_token") + "=" + HttpUtility.UrlEncode(trustToken) + "&" +
                   HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode("1") + "&" +
                   HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(productVer) + "&" +
                   HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(sGuid) + "&" +
                   HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName, Encoding.UTF8) +
                   SetupProductTypeMapping.GetInstance.AppendProductCode();
        }

        /// <summary>The account object of a login reply: its "message" object, or the reply itself.</summary>
        internal static JObject GetLoginPayload(string response)
        {
            JObject reply = JObject.Parse(response);
            // A "message" field that is a string, or no such field, leaves the whole reply as the
            // payload; JObject.Parse throws on text that isn't JSON, and each caller catches it.
            return reply["message"] as JObject ?? reply;
        }

        /// <summary>
        /// Saves a login reply that carries an access token and starts the signed-in view; false
        /// when the reply has no token.
        /// </summary>
        internal static bool CompleteLogin(JObject payload)
        {
            // A null payload, or one without access_token, returns false without touching the ini
            // file.
            LoginAPIMessageClass loginMsg = payload?.ToObject<LoginAPIMessageClass>();
            if (loginMsg == null || string.IsNullOrEmpty(loginMsg.access_token))
                return false;
            // The user check runs before UpdateLoginResultToINI saves the new reply.
            RemotePCMainUI.GetInstance.ValidateCurrentUserSameAsPrevious(loginMsg.username);
            RemotePCMainUI.GetInstance.UpdateLoginResultToINI(loginMsg);
            // Callers run on worker threads, so LoginSuccess is dispatched to the UI thread.
            Application.Current?.Dispatcher.Invoke(() => RemotePCMainUI.GetInstance.LoginSuccess(false));
            return true;
        }

        private void lnkForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            OpenPage(WebUrlEnum.ForgotPasswordPage);
        }

        private void lnkSignUp_Click(object sender, RoutedEventArgs e)
        {
            OpenPage(WebUrlEnum.SignUpPage);
        }

        private void lnkSSO_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.SingleSignON, null, true);
        }

        internal static void OpenPage(WebUrlEnum page)
        {
            try
            {
                // Opens the address with its default handler; any failure is only logged, so a
                // link click never raises.
                Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(page));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OpenPage " + page + " [" + ex.ToString() + "]");
            }
        }
    }
}
