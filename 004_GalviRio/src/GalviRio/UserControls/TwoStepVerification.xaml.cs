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
    /// Second sign-in step with a code sent by email: the login fields and the code go to the
    /// TwoFAVerification web API, and a reply with an access token completes the login.
    /// </summary>
    public partial class TwoStepVerification : UserControl, IDisposable
    {
        /// <summary>Holds nothing to release; the main window calls it when it takes the control down.</summary>
        public void Dispose()
        {
        }

        private readonly List<string> loginParams;

        public TwoStepVerification(List<string> paramsList)
        {
            InitializeComponent();
            loginParams = paramsList ?? new List<string>();
            SingleSignON.ShowText(txtError, UserLogin.GetParam(loginParams, "Message"));
        }

        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            SendCode(loginParams, txtVerificationCode, chkTrustDevice, btnVerify, txtError, "email", RemotePCMainUI.SubscribeBy.Login);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, true);
        }

        /// <summary>
        /// Verify of both second-step views (this one and TwoStepVerificationViaGoogle): checks the
        /// code, sends it off the UI thread and shows the error of the answer ("" once logged in).
        /// </summary>
        internal static void SendCode(List<string> loginParams, TextBox txtVerificationCode, CheckBox chkTrustDevice, Button btnVerify, TextBlock txtError, string tfaType, RemotePCMainUI.SubscribeBy subscribeBy)
        {
            string code = txtVerificationCode.Text.Trim();
            if (string.IsNullOrEmpty(code))
            {
                SingleSignON.ShowText(txtError, strings.String_EnterValidKey);
                txtVerificationCode.Focus();
                return;
            }
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            btnVerify.IsEnabled = false;
            bool trust = chkTrustDevice.IsChecked == true;
            new Thread(() =>
            {
                string error = Verify(loginParams, code, trust, tfaType, subscribeBy);
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    btnVerify.IsEnabled = true;
                    SingleSignON.ShowText(txtError, error);
                });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends the code of the second step; returns "" once the login is completed, else the
        /// message to show.
        /// </summary>
        internal static string Verify(List<string> loginParams, string code, bool trustDevice, string tfaType, RemotePCMainUI.SubscribeBy subscribeBy)
        {
            try
            {
                using (WEBAPI objWebAPI = new WEBAPI(30000))
                {
                    string postData = UserLogin.GetLoginPostData(UserLogin.GetParam(loginParams, "Username"), UserLogin.GetParam(loginParams, "Password"), objWebAPI) + "&" +
                        HttpUtility.UrlEncode("code") + "=" + HttpUtility.UrlEncode(code) + "&" +
                        HttpUtility.UrlEncode("tfa_type") + "=" + HttpUtility.UrlEncode(tfaType) + "&" +
                        HttpUtility.UrlEncode("trust_device") + "=" + (trustDevice ? "1" : "0");
                    APIResponse apiResponse = objWebAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.TwoFAVerification), postData, false, subscribeBy);
                    if (apiResponse.IsSuccess && UserLogin.CompleteLogin(UserLogin.GetLoginPayload(apiResponse.response)))
                        return string.Empty;
                    return string.IsNullOrEmpty(apiResponse.WebExceptionResponse) ? strings.String_KeyIsError : apiResponse.WebExceptionResponse;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("TwoStepVerification : E @ Verify : " + ex.ToString());
                return string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
            }
        }
    }
}
