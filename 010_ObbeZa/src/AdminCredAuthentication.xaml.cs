/*
 * Checks the administrator login typed into the dialog. A blank user name or an empty password
 * puts a red prompt in the header and returns false; otherwise it stores the trimmed name and the
 * password in the public fields for the caller to read.
 */
using System.Windows.Media;

namespace ObbeZa
{
    /// <summary>Asks for an administrator's Windows login for the command-line session.</summary>
    public partial class AdminCredAuthentication : ViewerDialog
    {
        public bool bError;
        /// <summary>
        /// A null (indeterminate) checkbox state counts as false.
        /// </summary>
        public bool bAlways => SaveCredentials_CheckBox.IsChecked == true;
        public string NewWinUser = string.Empty;
        public string NewWinPass = string.Empty;
        public string strEnteredUserName = string.Empty;

        public AdminCredAuthentication()
        {
            InitializeComponent();
        }

        protected override bool Accept()
        {
            // Only the user name is checked for whitespace, so a password of spaces passes.
            if (string.IsNullOrWhiteSpace(WAUsernameTB.Text) || string.IsNullOrEmpty(WAPasswordTB.Password))
            {
                WAHeader.Text = "Enter valid Windows credentials";
                WAHeader.Foreground = Brushes.Red;
                return false;
            }
            strEnteredUserName = WAUsernameTB.Text.Trim();
            // NewWinUser gets the same trimmed name as strEnteredUserName.
            NewWinUser = strEnteredUserName;
            NewWinPass = WAPasswordTB.Password;
            return true;
        }
    }
}
