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
    /// Second sign-in step with a Google Authenticator code: the login fields and the code go to the
    /// TwoFAVerification web API, and a reply with an access token completes the login.
    /// </summary>
    public partial class TwoStepVerificationViaGoogle : UserControl
    {
        private readonly List<string> loginParams;

        public TwoStepVerificationViaGoogle(List<string> paramsList)
        {
            InitializeComponent();
            loginParams = paramsList ?? new List<string>();
            ShowError(UserLogin.GetParam(loginParams, "Message"));
        }

        private void ShowError(string message)
        {
            txtError.Text = message ?? string.Empty;
            txtError.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            string code = txtVerificationCode.Text.Trim();
            if (string.IsNullOrEmpty(code))
            {
                ShowError(strings.String_EnterValidKey);
                txtVerificationCode.Focus();
                return;
            }
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            btnVerify.IsEnabled = false;
            bool trust = chkTrustDevice.IsChecked == true;
            new Thread(() =>
            {
                string error = TwoStepVerification.Verify(loginParams, code, trust, "google", RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator);
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    btnVerify.IsEnabled = true;
                    ShowError(error);
                });
            }) { IsBackground = true }.Start();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, true);
        }
    }
}
