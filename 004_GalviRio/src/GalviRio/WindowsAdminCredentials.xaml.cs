/*
 * Holds the host and connection ids it was opened for. OK checks the fields, finds the host in
 * CompleteHostList and stores the login on that host model. It then closes, shows an
 * AdminAuthentication notice registered under the connection id, and starts a new connection to
 * the host. Closing by any path drops this window's entry from AdminCredobjectsDict.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Asked for by the CoreViewer of a session (ReConnectAsAdmin): takes a Windows administrator
    /// login for the host and connects to it again with that login. An AdminAuthentication notice
    /// stands for the connection until its viewer closes.
    /// </summary>
    public partial class WindowsAdminCredentials : Window
    {
        /// <summary>
        /// Compared with MachineID to find the host when OK is clicked.
        /// </summary>
        private readonly string hostMachineID;

        /// <summary>
        /// Key into both AdminCredobjectsDict and AdminAuthenticationobjectsDict.
        /// </summary>
        private readonly string connectionID;

        public WindowsAdminCredentials(string hostMacID, string connectionId)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostMachineID = hostMacID;
            connectionID = connectionId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtUserName.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The user name needs at least one non-blank character. The password only has to
                // be non-empty, so a password of all spaces is accepted.
                if (string.IsNullOrWhiteSpace(txtUserName.Text) || string.IsNullOrEmpty(txtPassword.Password))
                {
                    txtError.Text = Properties.strings.String_Entervalidusernameorpassword;
                    txtError.Visibility = Visibility.Visible;
                    return;
                }
                RemoteHostModel hostItem = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == hostMachineID);
                if (hostItem == null)
                {
                    Log.WriteLogFile("WindowsAdminCredentials : host not in list [" + hostMachineID + "]");
                    txtError.Text = Properties.strings.String_UnableToConnect;
                    txtError.Visibility = Visibility.Visible;
                    return;
                }
                // The login travels on the shared host model that is handed to
                // LaunchConnectionToHost below.
                hostItem.HostOSUser = txtUserName.Text.Trim();
                hostItem.HostOSPass = txtPassword.Password;
                Log.WriteLogFile("WindowsAdminCredentials : reconnect as admin to " + hostItem.HostName + " [" + connectionID + "]");
                // Closing here runs Window_Closed, which removes this window's entry before the
                // notice is stored under the same connection id.
                Close();

                AdminAuthentication authentication = new AdminAuthentication(hostItem.HostName, connectionID);
                // The indexer replaces any notice already stored for this connection id.
                RemotePCMainUI.GetInstance.AdminAuthenticationobjectsDict[connectionID] = authentication;
                authentication.Show();
                RemotePCMainUI.GetInstance.LaunchConnectionToHost(hostItem, false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WindowsAdminCredentials : E @ btnOK_Click : " + ex.ToString());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            RemotePCMainUI.GetInstance.AdminCredobjectsDict.Remove(connectionID);
        }
    }
}
