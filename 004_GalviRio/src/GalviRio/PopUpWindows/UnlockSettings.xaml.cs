/*
 * Shows a sign-in dialog that unlocks the settings screen once a web service accepts an email and
 * password. OK checks the network first, then the form fields, then starts an STA worker thread.
 * That thread builds an encrypted, URL-encoded POST body from configuration values and sends it.
 * The result comes back through the dispatcher: success marks settings unlocked on RemotePCMainUI,
 * reloads preferences and closes with DialogResult true, while failure maps the server's code to a
 * message in EmailLoginError. The other handlers keep the error label, the plain-text password
 * mirror and header tooltips in step with input.
 */
namespace GalviRio.PopUpWindows
{
    using System;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using GalviRio.Properties;

    public partial class UnlockSettings : Window
    {
        #region Constructor

        public UnlockSettings()
        {
            // Setting software only rendering mode to avoid crash
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            // The render mode is process-wide, so it is set before this window's visual tree is
            // built.
            this.InitializeComponent();
            EmailLoginUsername.Focus();
        }

        #endregion Constructor

        #region Events

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes a ShowDialog caller receive false, the
            // same as Cancel.
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as Button)?.Focus();
                this.EmailLoginError.Visibility = Visibility.Hidden;
                // A false return stops the attempt before any local checks or server call; the
                // error label was already hidden.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                Log.WriteLogFile("Unlock Settings Login Clicked");
                if (this.ValidateCredentials())
                {
                    // The wait cursor and the disabled OK button stay until the worker thread
                    // resets them, which also blocks a second submission while one is pending.
                    Mouse.OverrideCursor = Cursors.Wait;
                    this.btnOK.IsEnabled = false;
                    // Field values are read here on the UI thread because WPF controls cannot be
                    // read from the worker thread.
                    string userEmailID = this.EmailLoginUsername.Text.Trim();
                    string userPassword = this.EmailLoginPassword.Password.Trim();

                    Thread thread = new Thread(() =>
                    {
                        this.ValidateUserCredentials(userEmailID, userPassword);
                    });
                    // Exceptions on this thread are caught inside ValidateUserCredentials; the
                    // surrounding catch only covers the UI-side steps above.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UnlockSettings : E @ btnOK_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the worker thread, so every control access below goes through Dispatcher.Invoke.
        /// </summary>
        private void ValidateUserCredentials(string userEmailID, string userPassword)
        {
            try
            {
                bool isLoginAPISuccess = false;
                string loginFailedReason = string.Empty;
                string loginWebExceptionResult = string.Empty;
                using (WEBAPI objWebAPI = new WEBAPI(30000))
                {
                    string sRemotePCAPIUrl = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ValidateUnlockSettings);
                    string postUserData = this.GetPostDataToValidate(userEmailID, userPassword, objWebAPI);
                    APIResponse apiResponse = objWebAPI.ExecutePostURL(sRemotePCAPIUrl, postUserData, false, RemotePCMainUI.SubscribeBy.Login);
                    // The response fields are copied into locals so they stay usable after the
                    // using block disposes the WEBAPI object.
                    isLoginAPISuccess = apiResponse.IsSuccess;
                    loginFailedReason = apiResponse.response;
                    loginWebExceptionResult = apiResponse.WebExceptionResponse;
                }

                RemotePCMainUI.GetInstance.ClearCursor();

                // If there is no current Application or Dispatcher, the null-conditional calls
                // skip the UI update entirely and the OK button stays disabled.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    this.btnOK.IsEnabled = true;
                    if (isLoginAPISuccess)
                    {
                        RemotePCMainUI.GetInstance.IsUserUnlockedSettings = true;
                        Log.WriteLogFile("Unlock Settings Validation Success");
                        RemotePCMainUI.GetInstance.UpdatePreferenceUIToReload();
                        // Setting DialogResult to true also closes a window shown with ShowDialog
                        // and becomes its return value.
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        // The error message comes from WebExceptionResponse, not from the response
                        // text.
                        string errorMsg = this.GetFailedErrorMsg(loginWebExceptionResult);
                        this.EmailLoginError.Text = errorMsg;
                        this.EmailLoginError.Visibility = Visibility.Visible;
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UnlockSettings : E @ ValidateUserCredentials : " + ex.ToString());
                RemotePCMainUI.GetInstance.ClearCursor();
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    this.btnOK.IsEnabled = true;
                    // Passing an empty string always falls to the default case, so any exception
                    // shows the generic "unable to connect" message.
                    this.EmailLoginError.Text = this.GetFailedErrorMsg(string.Empty);
                    this.EmailLoginError.Visibility = Visibility.Visible;
                });
            }
        }

        /// <summary>
        /// Maps server or validation codes to one of three messages: bad credentials, missing admin
        /// privilege, or a generic connection failure that includes the product name. Matching is
        /// exact and case-sensitive, so "Invalid access" and "invalid_access" are both listed, and
        /// any unknown code falls to the default.
        /// </summary>
        private string GetFailedErrorMsg(string loginWebExceptionResult)
        {
            string message = string.Empty;
            switch (loginWebExceptionResult)
            {
                case "Email cannot be blank":
                case "Enter valid email":
                case "Password cannot be blank":
                case "invalid_user":
                case "credentials_invalid":
                case "EMAIL_DOESNT_EXIST":
                    message = strings.Policy_EmailOrPasswordIsIncorrect;
                    break;
                case "invalid_access":
                case "Invalid access":
                case "invalid_sub_user":
                    message = strings.Policy_YouDontHaveAdminPrivilege;
                    break;
                default:
                    message = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                    break;
            }

            return message;
        }

        /// <summary>
        /// Builds an application/x-www-form-urlencoded style body. Each name and value is
        /// URL-encoded separately and joined with "=" and "&amp;", and the product-code suffix is
        /// appended as returned, without encoding.
        /// </summary>
        private string GetPostDataToValidate(string userEmailID, string userPassword, WEBAPI objWebAPI)
        {
            string appendData = string.Empty;
            string sRegistrationCode = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            // The registration code read first is passed as the second argument of the HostAT and
            // HostPT reads, so both values depend on it.
            string sHostAT = ConfigurationIniFile.GetInstance.Read("HostAT", sRegistrationCode);
            string sHostPT = ConfigurationIniFile.GetInstance.Read("HostPT", sRegistrationCode);

            string sGuid = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
            // The key is derived from the trimmed ID value, and the same key and yeksea value
            // encrypt both the username and the password.
            string aesKey = objWebAPI.GetAESIV256(sGuid);

            CryptLib cryptlib = new CryptLib();
            string yeksea = ConfigurationIniFile.GetInstance.Read("yeksea", "General Settings");
            string en_username = cryptlib.encrypt(userEmailID, yeksea, aesKey);
            string en_password = cryptlib.encrypt(userPassword, yeksea, aesKey);

            string productVer = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            string hostDes = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();
            if (string.IsNullOrEmpty(hostDes.Trim()))
            {
                // A blank host description falls back to the machine name, so host_description is
                // never sent empty unless the machine name is.
                hostDes = Environment.MachineName;
            }

            // host_description and device_name are encoded explicitly as UTF-8 so non-ASCII
            // machine names survive; os is always sent as "1".
            var domain = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(sHostAT) + "&" +
                     HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(sHostPT) + "&" +
                     HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(en_username) + "&" +
                     HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(en_password) + "&" +
                     HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(hostDes, Encoding.UTF8) + "&" +
                     HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode("1") + "&" +
                     HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(productVer) + "&" +
                     HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(sGuid) + "&" +
                     HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName, Encoding.UTF8) +
                     (SetupProductTypeMapping.GetInstance.AppendProductCode());

            return domain;
        }

        private bool ValidateCredentials()
        {
            bool isValid = false;
            // Both fields empty gets its own message and puts focus on the email box.
            if (string.IsNullOrEmpty(this.EmailLoginUsername.Text.Trim()) && string.IsNullOrEmpty(this.EmailLoginPassword.Password.Trim()))
            {
                this.EmailLoginError.Visibility = Visibility.Visible;
                this.EmailLoginError.Text = strings.String_EnterYourCredentials;
                this.EmailLoginUsername.Focus();
            }
            else if (string.IsNullOrEmpty(this.EmailLoginUsername.Text.Trim()))
            {
                this.EmailLoginError.Visibility = Visibility.Visible;
                this.EmailLoginError.Text = strings.String_EnterEmailAddress;
                this.EmailLoginUsername.Focus();
            }
            else if (!Regex.IsMatch(this.EmailLoginUsername.Text.Trim(), "\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z", RegexOptions.IgnoreCase))
            {
                this.EmailLoginError.Visibility = Visibility.Visible;
                this.EmailLoginError.Text = strings.String_EnterValidEmail;
                this.EmailLoginUsername.Focus();
            }
            else if (string.IsNullOrEmpty(this.EmailLoginPassword.Password.Trim()))
            {
                this.EmailLoginError.Visibility = Visibility.Visible;
                this.EmailLoginError.Text = strings.String_EnterPassword;
                this.EmailLoginPassword.Focus();
            }
            else
            {
                isValid = true;
            }

            return isValid;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void EmailLoginUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Clearing the box does not bring the error back; only non-empty text hides it.
                if (!string.IsNullOrEmpty(this.EmailLoginUsername.Text))
                {
                    this.EmailLoginError.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UnlockSettings : E @ EmailLoginUsername_TextChanged : " + ex.ToString());
            }
        }

        private void EmailLoginPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // EmailPasswordShow mirrors the password so the visibility toggle can swap between
                // the two controls without losing text.
                this.EmailPasswordShow.Text = this.EmailLoginPassword.Password;
                if (!string.IsNullOrEmpty(this.EmailLoginPassword.Password))
                {
                    this.EmailLoginError.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UnlockSettings : E @ EmailLoginPassword_PasswordChanged : " + ex.ToString());
            }
        }

        private void BtnTogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The caret goes to the end of whichever control is now visible, so typing
                // continues after the existing text.
                if (this.EmailPasswordShow.Visibility == Visibility.Visible)
                {
                    this.EmailPasswordShow.Focus();
                    this.EmailPasswordShow.Select(this.EmailPasswordShow.Text.Length, 0);
                }
                else
                {
                    this.EmailLoginPassword.Focus();
                    // PasswordBox has no public Select, so its non-public Select is called through
                    // reflection with start at the text length and length 0.
                    typeof(PasswordBox).GetMethod(
                        "Select",
                        BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(
                        this.EmailLoginPassword, new object[] { this.EmailLoginPassword.Password.Length, 0 });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UnlockSettings : E @ BtnTogglePasswordVisibility_Click : " + ex.ToString());
            }
        }
        private void TextBlockHeader_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                // A sender that is not a TextBlock leaves header null, and the resulting exception
                // is caught and logged, so the tooltip opens normally.
                TextBlock header = sender as TextBlock;
                Typeface myTypeface = new Typeface(header.FontFamily, header.FontStyle, header.FontWeight, header.FontStretch);
                FormattedText currentTextSize = new FormattedText(header.Text, Thread.CurrentThread.CurrentCulture, header.FlowDirection, myTypeface, header.FontSize, header.Foreground);
                var TextWidth = Math.Round(currentTextSize.Width, 2);
                var TextBlockWidth = Math.Round(header.ActualWidth, 2);
                // Marking the event handled cancels the tooltip when the text fits. For example,
                // text measuring 120.4 in a 150-wide block shows no tooltip, while 180.0 does.
                if (TextWidth <= TextBlockWidth)
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UnlockSettings - TextBlockHeader_ToolTipOpening : " + ex.ToString());
            }
        }
        #endregion Events
    }
}
