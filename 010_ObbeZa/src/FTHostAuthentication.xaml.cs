/*
 * A dialog that shows the key field, the login fields or both, according to the authentication
 * type it is given, and shows the error text passed in. When accepted, it copies the entered
 * values into HostAuthenticationCredentials for the caller to read along with AuthenticationType
 * and the remember-me choice.
 */
using System.Windows;

namespace ObbeZa
{
    /// <summary>What FTHostAuthentication collected.</summary>
    public class HostAuthenticationCredentials
    {
        public string HostPersonalKeyEntered { get; set; } = string.Empty;
        public string HostProfileUsernameEntered { get; set; } = string.Empty;
        public string HostProfilePasswordEntered { get; set; } = string.Empty;
    }

    /// <summary>
    /// Asks for what the host requires: its personal key, a Windows login or both.
    /// </summary>
    public partial class FTHostAuthentication : ViewerDialog
    {
        public ConnectionAuthentication AuthenticationType { get; private set; }
        public HostAuthenticationCredentials HostAuthenticationCredentials { get; } = new HostAuthenticationCredentials();
        /// <summary>
        /// An unticked or indeterminate box reads as false.
        /// </summary>
        public bool bIsRememberMeTicked { get => rememberMe.IsChecked == true; set => rememberMe.IsChecked = value; }

        public FTHostAuthentication(ConnectionAuthentication authenticationType, string errorMessage)
        {
            InitializeComponent();
            AuthenticationType = authenticationType;
            // Worked cases: PersonalKey shows only the key panel, PersonalKeyAndWindowsLogin shows
            // both panels, and any other value shows only the login panel.
            bool askKey = authenticationType == ConnectionAuthentication.PersonalKey || authenticationType == ConnectionAuthentication.PersonalKeyAndWindowsLogin;
            bool askLogin = !askKey || authenticationType == ConnectionAuthentication.PersonalKeyAndWindowsLogin;
            KeyPanel.Visibility = askKey ? Visibility.Visible : Visibility.Collapsed;
            LoginPanel.Visibility = askLogin ? Visibility.Visible : Visibility.Collapsed;
            error.Text = errorMessage ?? string.Empty;
        }

        protected override bool Accept()
        {
            // Only the username is trimmed; the key and password are kept exactly as typed.
            HostAuthenticationCredentials.HostPersonalKeyEntered = key.Password;
            HostAuthenticationCredentials.HostProfileUsernameEntered = user.Text.Trim();
            HostAuthenticationCredentials.HostProfilePasswordEntered = password.Password;
            return true;
        }
    }
}
