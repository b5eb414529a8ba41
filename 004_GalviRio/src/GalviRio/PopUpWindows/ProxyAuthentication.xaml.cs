/*
 * Asks for a username and password for the proxy whose address and port are read from the "Proxy
 * Settings" section of the configuration INI. On sign-in, input is checked by ValidateCredentials
 * and the values are written to that section. If the main UI's proxy settings window is open, it
 * is filled in and closed. Cancel removes the entire section. Closing the window re-enables the
 * main UI. The password box mirrors into a visible text box and blocks copy and cut shortcuts,
 * showing a CopyErrorPopup instead.
 */
using GalviRio.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalviRio.PopUpWindows
{
    /// <summary>
    /// Interaction logic for ProxyAuthentication.xaml
    /// </summary>
    public partial class ProxyAuthentication : Window
    {
        public ProxyAuthentication()
        {
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            string sProxyIN = "";
            string sProxyPN = "";
            // Runs before the proxyip and proxyport keys are read, so their values come after
            // whatever this call does.
            CommonMethods.GetInstance.FetchConfiguredProxyDetails();
            sProxyIN = ConfigurationIniFile.GetInstance.Read("proxyip", "Proxy Settings");

            sProxyPN = ConfigurationIniFile.GetInstance.Read("proxyport", "Proxy Settings");
            // With proxyip X and proxyport Y the header becomes String_ProxyHeaderMsg1 + "X:Y " +
            // String_ProxyHeaderMsg2.
            sbProxyHeader.Text = strings.String_ProxyHeaderMsg1 + sProxyIN + ":" + sProxyPN + " " + strings.String_ProxyHeaderMsg2;
            txtProxyUsername.Focus();
            Keyboard.Focus(txtProxyUsername);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void txtProxyUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Copies every change into the plain text box that BtnPasswordBox_CLick can bring to
        /// focus. An empty password puts String_Password into Tag.
        /// </summary>
        private void pwdProxyPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            pwdWindowsPasswordShowBox.Text = pwdProxyPassword.Password;
            if (pwdProxyPassword.Password == "")
            {
                pwdProxyPassword.Tag = strings.String_Password;
            }
            else
            {
                pwdProxyPassword.Tag = "";
            }
        }

        /// <summary>
        /// Deletes the whole "Proxy Settings" section, not just the credential keys.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            ConfigurationIniFile.GetInstance.DeleteSection("Proxy Settings");
            Close();
        }

        /// <summary>
        /// Nothing is written and the dialog stays open unless ValidateCredentials returns true.
        /// </summary>
        private void btnSignIn_Click(object sender, RoutedEventArgs e)
        {
            bool blnsignIn = ValidateCredentials();
            if (blnsignIn)
            {
                this.DialogResult = true;
                ConfigurationIniFile.GetInstance.Write("username", txtProxyUsername.Text, "Proxy Settings");
                ConfigurationIniFile.GetInstance.Write("password", pwdProxyPassword.Password.ToString(), "Proxy Settings");

                ConfigurationIniFile.GetInstance.Write("IsProxyCredentialsEnabled", "true", "Proxy Settings");
                ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings");

                try
                {

                    // Only touched when the main UI holds a proxy settings window; any exception
                    // while filling it in is logged and Close still runs.
                    if (RemotePCMainUI.GetInstance.objProxySetting != null)
                    {
                        RemotePCMainUI.GetInstance.objProxySetting.rdbtnAutoDetect.IsChecked = true;
                        RemotePCMainUI.GetInstance.objProxySetting.txtProxyServer.Text = ConfigurationIniFile.GetInstance.Read("proxyip", "Proxy Settings");
                        RemotePCMainUI.GetInstance.objProxySetting.txtProxyPort.Text = ConfigurationIniFile.GetInstance.Read("proxyport", "Proxy Settings");
                        RemotePCMainUI.GetInstance.objProxySetting.txtProxyUsername.Text = txtProxyUsername.Text;
                        RemotePCMainUI.GetInstance.objProxySetting.pwPassword.Password = pwdProxyPassword.Password.ToString();
                        RemotePCMainUI.GetInstance.objProxySetting.tgbtnProxyServer.IsChecked = true;
                        RemotePCMainUI.GetInstance.objProxySetting.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ PA Sign in [" + ex.ToString() + "]");
                }


                Close();
            }
        }

        /// <summary>
        /// Every key press first closes an open copy-error popup.
        /// </summary>
        private void pwdProxyPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (CopyErrorPopup.IsOpen) 
            {
                CopyErrorPopup.IsOpen = false;
            }
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                btnSignIn_Click(null, null);
            }
            else if (pwdProxyPassword.Visibility == System.Windows.Visibility.Visible && e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control) ||
                e.Key == Key.X && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                if (!string.IsNullOrEmpty(pwdProxyPassword.Password.Trim()))
                {
                    CopyErrorPopup.IsOpen = true;
                }
                e.Handled = true;
            }
        }

        private void txtProxyUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                btnSignIn_Click(null, null);
            }
        }

        /// <summary>
        /// Whitespace-only input counts as empty. When both fields are empty the error asks for
        /// credentials and focuses the username field. An empty username alone gives the username
        /// error. An empty password alone gives the password error and focuses the password box.
        /// </summary>
        private bool ValidateCredentials()
        {
            bool retVal = false;
            if (String.IsNullOrEmpty(txtProxyUsername.Text.Trim()))
            {
                if (String.IsNullOrEmpty(pwdProxyPassword.Password.Trim()))
                {
                    txtErrorMsg.Visibility = System.Windows.Visibility.Visible;
                    txtErrorMsg.Text = strings.String_EnterYourCredentials;
                    txtProxyUsername.Focus();
                }
                else
                {
                    txtErrorMsg.Visibility = System.Windows.Visibility.Visible;
                    txtErrorMsg.Text = strings.String_EnterProxyUsername;
                    txtProxyUsername.Focus();
                }
            }
            else if (String.IsNullOrEmpty(pwdProxyPassword.Password.Trim()))
            {
                txtErrorMsg.Visibility = System.Windows.Visibility.Visible;
                txtErrorMsg.Text = strings.String_EnterPassword;
                pwdProxyPassword.Focus();
            }
            else
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Restores the main UI's opacity and enabled state. It then writes an empty
        /// ProxyDetectTriggerTime into the section named by the "Username" value read from
        /// "DesktopIconClick".
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            RemotePCMainUI.GetInstance.Opacity = 1;
            RemotePCMainUI.GetInstance.IsEnabled = true;
            ConfigurationIniFile.GetInstance.Write("ProxyDetectTriggerTime", "", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
            Close();
        }

        /// <summary>
        /// Focuses whichever password field is visible and moves the caret to the end. PasswordBox
        /// has no public Select, so the non-public method is called through reflection.
        /// </summary>
        private void BtnPasswordBox_CLick(object sender, RoutedEventArgs e)
        {

            if (pwdWindowsPasswordShowBox.Visibility == System.Windows.Visibility.Visible)
            {
                pwdWindowsPasswordShowBox.Focus();
                pwdWindowsPasswordShowBox.Select(pwdWindowsPasswordShowBox.Text.Length, 0);
            }
            else
            {
                pwdProxyPassword.Focus();
                typeof(PasswordBox).GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(pwdProxyPassword, new object[] { pwdProxyPassword.Password.Length, 0 });
            }
        }

    }
}
