using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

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
            SingleSignON.ShowText(txtError, UserLogin.GetParam(loginParams, "Message"));
        }

        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            TwoStepVerification.SendCode(loginParams, txtVerificationCode, chkTrustDevice, btnVerify, txtError, "google", RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, true);
        }
    }
}
