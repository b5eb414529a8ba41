using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// Tells that Windows signs the remote user in to the host with a profile. It stays until
    /// the session's messages 2021-2023 minimize, restore or close it.
    /// </summary>
    public partial class WinAutoLoginPopup : Window
    {
        public WinAutoLoginPopup(string hostDesc, string profileName, string viewerPid)
        {
            InitializeComponent();
            Title = hostDesc;
            MessageText.Text = "Signing in to Windows on " + hostDesc + " with the profile " + profileName + ".";
        }
    }
}
