/*
 * Collects a host's personal key and/or Windows user name and password in a modal dialog, then
 * returns them as an AuthenticationCredentials object once OK passes validation. The connection
 * authentication type decides which sections are visible. The constructor picks the sections,
 * fills them from the host item, and shows any first error through ShowError. ShowError maps known
 * error codes to localized text and can disable OK behind a one-second countdown timer. While the
 * window is open, outside code can drive it: AuthenticationSuccess closes it as accepted,
 * AuthenticationFailed clears the password and restarts the error and countdown, and
 * CloseAuthWindow closes it while recording that the user did not close it. CloseWindow sets
 * DialogResult only while the window is visible, and otherwise calls Close.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using GalviRio.Properties;

namespace GalviRio.PopUpWindows
{
    /// <summary>
    /// Asks for the personal key and/or the Windows login of a host before a connection. The main
    /// window keeps it in its authentication dictionary while it is open, so a performance host can
    /// report success, failure or a closed session to it.
    /// </summary>
    public partial class HostAuthentication : Window
    {
        /// <summary>
        /// Read only by the log entry in btnOK_Click; the constructor decides the visible sections
        /// from its parameter instead.
        /// </summary>
        private readonly ConnectionAuthentication authenticationType;
        private readonly RemoteHostModel hostItem;
        /// <summary>
        /// Like authenticationType, this is used only in the log entry written on OK.
        /// </summary>
        private readonly bool isPerformanceAuth;
        /// <summary>
        /// Each ShowError call with a positive wait replaces this timer, stopping the previous one
        /// first so two countdowns never run together; Window_Closing stops it as well.
        /// </summary>
        private DispatcherTimer waitTimer;
        /// <summary>
        /// Seconds left before OK is enabled again. For a wait of 3, the ticks show 2, 1 and 0, and
        /// the third tick re-enables OK and restores the plain message.
        /// </summary>
        private int remainingWaitSeconds;

        /// <summary>The credentials entered; filled when OK is pressed.</summary>
        public AuthenticationCredentials HostAuthenticationCredentials { get; private set; } = new AuthenticationCredentials();

        /// <summary>Set when the performance host closed the window (CloseAuthWindow), not the user.</summary>
        public bool IsPerformanceAuthWindowClosed { get; private set; }

        /// <summary>
        /// bIsHostLogOff turns the Windows login section on even when the type is not HostLogOff;
        /// isRememberMeTicked only sets the checkbox's starting state.
        /// </summary>
        public HostAuthentication(ConnectionAuthentication connectionAuthenticationType, RemoteHostModel hostAuthenticationComputer, bool isPerformaceAuth,
            bool isRememberMeTicked, string errorMsg, int waitTime, bool bIsHostLogOff = false)
        {
            InitializeComponent();
            authenticationType = connectionAuthenticationType;
            hostItem = hostAuthenticationComputer;
            isPerformanceAuth = isPerformaceAuth;

            // A null host leaves the name empty and skips the prefill below.
            txtHostName.Text = hostItem?.HostName ?? string.Empty;
            chkRememberMe.IsChecked = isRememberMeTicked;
            // PersonalKey and PersonalKeyAndWindowsLogin show the key section. WindowsLogin, the
            // combined type, HostLogOff or bIsHostLogOff show the login section. Any other type
            // shows neither, and OK then returns empty credentials.
            bool showKey = connectionAuthenticationType == ConnectionAuthentication.PersonalKey || connectionAuthenticationType == ConnectionAuthentication.PersonalKeyAndWindowsLogin;
            bool showLogin = connectionAuthenticationType == ConnectionAuthentication.WindowsLogin || connectionAuthenticationType == ConnectionAuthentication.PersonalKeyAndWindowsLogin
                || connectionAuthenticationType == ConnectionAuthentication.HostLogOff || bIsHostLogOff;
            // btnOK_Click tests these visibilities to decide which fields are required and which
            // are copied into the result.
            spPersonalKey.Visibility = showKey ? Visibility.Visible : Visibility.Collapsed;
            spWindowsLogin.Visibility = showLogin ? Visibility.Visible : Visibility.Collapsed;

            if (hostItem != null)
            {
                // The key and user name are prefilled from the host item; the password box always
                // starts empty.
                txtPersonalKey.Password = hostItem.HostKey ?? string.Empty;
                txtUserName.Text = hostItem.HostOSUser ?? string.Empty;
            }
            // A null or empty errorMsg hides the error text, and a waitTime of zero leaves OK
            // enabled.
            ShowError(errorMsg, waitTime);
            // Focus goes to the key box when its section is visible and to the user name box
            // otherwise.
            Loaded += (s, e) => (showKey ? (UIElement)txtPersonalKey : txtUserName).Focus();
        }

        /// <summary>
        /// Validates only the visible sections, then builds the credentials and closes with
        /// DialogResult true. Hidden sections give empty strings, so values prefilled from the host
        /// item are not returned for them.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string key = txtPersonalKey.Password;
                // The user name is trimmed, so a name of only spaces counts as empty; the key and
                // password are taken exactly as typed.
                string user = txtUserName.Text.Trim();
                string pass = txtPassword.Password;
                if (spPersonalKey.Visibility == Visibility.Visible && string.IsNullOrEmpty(key))
                {
                    ShowErrorText(strings.String_EnterValidPK);
                    txtPersonalKey.Focus();
                    return;
                }
                // Both user name and password are required, and focus moves to the user name if it
                // is empty, otherwise to the password.
                if (spWindowsLogin.Visibility == Visibility.Visible && (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass)))
                {
                    ShowErrorText(strings.String_Entervalidusernameorpassword);
                    (string.IsNullOrEmpty(user) ? (UIElement)txtUserName : txtPassword).Focus();
                    return;
                }
                // An indeterminate Remember me checkbox (IsChecked null) counts as not remembered.
                HostAuthenticationCredentials = new AuthenticationCredentials
                {
                    HostPersonalKeyEntered = spPersonalKey.Visibility == Visibility.Visible ? key : string.Empty,
                    HostProfileUsernameEntered = spWindowsLogin.Visibility == Visibility.Visible ? user : string.Empty,
                    HostProfilePasswordEntered = spWindowsLogin.Visibility == Visibility.Visible ? pass : string.Empty,
                    IsHostAuthenticationRemembered = chkRememberMe.IsChecked == true
                };
                // The log records the machine ID, type and performance flag, never the entered
                // values.
                Log.WriteLogFile("Authentication : credentials entered for [" + hostItem?.MachineID + "] type [" + authenticationType + "] performance [" + isPerformanceAuth + "]");
                // This line is reached only after validation passes without an exception, so the
                // caller sees true only with fresh credentials.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // After an exception the window stays open and HostAuthenticationCredentials keeps
                // its previous value.
                Log.WriteLogFile("Authentication : E @ btnOK_Click : " + ex.ToString());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping the countdown keeps its tick handler from updating the controls once the
            // window is closing.
            waitTimer?.Stop();
        }

        /// <summary>The performance host accepted the credentials: the window closes as verified.</summary>
        public void AuthenticationSuccess()
        {
            // A hidden window is left as it is; only a visible one closes as accepted.
            if (IsVisible)
                DialogResult = true;
        }

        /// <summary>The performance host refused the credentials: the reason is shown and OK waits for waitTime seconds.</summary>
        public void AuthenticationFailed(string errorMsg, int waitTime)
        {
            // Only the password is cleared, so the key and user name stay for the next attempt.
            txtPassword.Clear();
            ShowError(errorMsg, waitTime);
        }

        /// <summary>Closed by the performance host (the session ended or failed elsewhere).</summary>
        public void CloseAuthWindow()
        {
            // The flag is set before the close, so code running after ShowDialog returns already
            // sees true.
            IsPerformanceAuthWindowClosed = true;
            CloseWindow();
        }

        public void CloseWindow()
        {
            // A visible window closes through DialogResult false, and a hidden one is closed
            // directly.
            if (IsVisible)
                DialogResult = false;
            else
                Close();
        }

        private void ShowError(string errorMsg, int waitTime)
        {
            string text;
            // Known codes become localized messages, with IUOPassword and HostLoggedInDiffUser
            // sharing one text. Any other value, free text included, is shown as given.
            switch (errorMsg)
            {
                case "InvalidPersonalKey": text = strings.String_KeyNoMatchTry; break;
                case "IUOPassword": text = strings.String_InvalidUserPass; break;
                case "HostLoggedInDiffUser": text = strings.String_InvalidUserPass; break;
                case "TooManyFailedAttempts": text = strings.String_TooManyFailedAttemptsMessage; break;
                case "LockedAuthentication": text = strings.String_TooManyInvalidAttempts; break;
                default: text = errorMsg; break;
            }
            ShowErrorText(text);

            // Stopping the earlier countdown first lets AuthenticationFailed restart the wait
            // cleanly.
            waitTimer?.Stop();
            remainingWaitSeconds = waitTime;
            // A wait of zero or less enables OK immediately.
            if (waitTime > 0)
            {
                btnOK.IsEnabled = false;
                waitTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                // The handler stops the timer through the waitTimer field. That is still this
                // timer, because a newer one is created only after this one has been stopped.
                waitTimer.Tick += (s, e) =>
                {
                    remainingWaitSeconds--;
                    ShowErrorText(text + " (" + remainingWaitSeconds + " " + strings.String_Seconds + ")");
                    if (remainingWaitSeconds <= 0)
                    {
                        waitTimer.Stop();
                        btnOK.IsEnabled = true;
                        ShowErrorText(text);
                    }
                };
                waitTimer.Start();
            }
            else
            {
                btnOK.IsEnabled = true;
            }
        }

        private void ShowErrorText(string text)
        {
            // A null text shows as empty and collapses the error block.
            txtError.Text = text ?? string.Empty;
            txtError.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
