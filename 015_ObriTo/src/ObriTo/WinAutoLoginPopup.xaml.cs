using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// Tells that Windows signs the remote user in to the host with a profile. It stays until
    /// the session's messages 2021-2023 minimize, restore or close it.
    /// </summary>
    public partial class WinAutoLoginPopup : Window
    {
        public string HostDescription { get; }
        public string ProfileName { get; }
        public string ViewerProcessId { get; }

        public WinAutoLoginPopup(string hostDesc, string profileName, string viewerPid)
        {
            InitializeComponent();
            HostDescription = hostDesc;
            ProfileName = profileName;
            ViewerProcessId = viewerPid;
            Title = hostDesc;
            MessageText.Text = "Signing in to Windows on " + hostDesc + " with the profile " + profileName + ".";
        }

        public WinAutoLoginPopup(string hostDesc, string profileName, int viewerPid) : this(hostDesc, profileName, viewerPid.ToString())
        {
        }
    }
}
