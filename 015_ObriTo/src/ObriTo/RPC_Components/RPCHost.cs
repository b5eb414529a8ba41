/*
 * Opens the unattended-access window for a user's remote-access host in four ways. Each public
 * method builds a fresh SetupUnattendedAccess with its own flag combination and uses m_isNewUser
 * from the constructor. SetupRPCHost and ShowRemoteAccessDetails show that window as a modal
 * dialog centred on the parent, while the other two only set the owner and call a start method
 * directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.Management;
using System.ServiceProcess;
using System.Windows.Media.Animation;

namespace ObriTo.RPC_Components
{
    class RPCHost
    {
        public String m_userName;
        public String m_password;
        public String m_hostDesc;
        /// <summary>
        /// Set once by the constructor and passed as the second flag to every SetupUnattendedAccess
        /// built here.
        /// </summary>
        public Boolean m_isNewUser;

        public RPCHost(string username,string password,Boolean isNewUser)
        {
            m_userName = username;
            m_password = password;
            m_hostDesc = "";
            m_isNewUser = isNewUser;
        }

        public Int32 SetupRPCHost(Window parentWnd, Boolean LoggedIn = false)
        {
            SetupUnattendedAccess _access_window = new SetupUnattendedAccess(true, m_isNewUser, false, LoggedIn);
            if (_access_window != null)
            {
                _access_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _access_window.Owner = parentWnd;
                _access_window.ResizeMode = ResizeMode.NoResize;
                _access_window.Margin = parentWnd.Margin;
                _access_window.ShowInTaskbar = false;

                // Dims the parent while the dialog is up; ShowDialog blocks until the dialog
                // closes, so the reset below runs only after that.
                parentWnd.Opacity = 0.3;

                _access_window.ShowDialog();

                parentWnd.Opacity = 1.0;
            }

            // Returns 0 no matter how the dialog was closed.
            return 0;
        }

        public void ShowRemoteAccessDetails(Window parentWnd)
        {
            SetupUnattendedAccess _access_window = new SetupUnattendedAccess(false, m_isNewUser, true, false);

            _access_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _access_window.Owner = parentWnd;
            _access_window.ResizeMode = ResizeMode.NoResize;
            _access_window.Margin = parentWnd.Margin;
            _access_window.ShowInTaskbar = false;

            parentWnd.Opacity = 0.3;

            _access_window.ShowDialog();

            parentWnd.Opacity = 1.0;
        }

        public void ShowRemoteAccessDetailsForAuto(Window parentWnd, bool logout = false, bool disable = false)
        {
            SetupUnattendedAccess _access_window = new SetupUnattendedAccess(false, m_isNewUser, true, false);
            _access_window.Owner = parentWnd;
            // Forwards logout and disable unchanged, always with true as the first argument.
            _access_window.StartEnableRemoteAccess(true, logout, disable);
        }

        public void ShowRemoteAccessDetailsForPasswordChange(Window parentWnd)
        {
            SetupUnattendedAccess _access_window = new SetupUnattendedAccess(false, m_isNewUser, true, false);
            // If assigning the parent as owner throws, the window is left without an owner so the
            // password-change step below still runs.
            try
            {
                _access_window.Owner = parentWnd;
            }
            catch (Exception)
            {
                _access_window.Owner = null;
            }
            _access_window.StartDisableRemoteAccessPasswordChange();
        }
    }
}
