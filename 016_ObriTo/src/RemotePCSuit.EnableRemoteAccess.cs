/*
 * Turns this machine's remote access on or off from the suite window, depending on
 * m_isDisableActive. To turn it off, it reads the host id and the session flag from the ini
 * settings and usually asks the user to confirm. It then stops the local service, reports the host
 * to the server with UpdateHostInfoScript, records success in Program.g_uAccessStatus and closes
 * the window. To turn it on, it checks the user's credentials and calls TryEnablingHost only if
 * they pass. Errors are logged and shown in CRAErrorText.
 */
using Microsoft.Win32;
using ObriTo.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Timer = System.Timers.Timer;
using WebSocketClient;
using System.Windows.Markup;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        #region Methods

        /// <summary>
        ///  Function to start enabling remote access
        /// </summary>
        /// <param name="AutoCloseunattended"></param>
        /// <param name="logout"></param>
        /// <param name="Disable"></param>
        public void StartEnableRemoteAccess(bool AutoCloseunattended = false, bool logout = false, bool Disable = false)
        {
            // The outer try covers the setup and the enable path. The disable path has its own
            // catch, so its exceptions never reach the error text set below.
            try
            {
                // Clears messages and hides the upgrade button left over from an earlier attempt,
                // so each attempt starts with a clean form; the enable path may set them again.
                CRAErrorText.Text = "";
                CRAErrorText2.Text = "";
                UpgradeAccountBtn.Visibility = System.Windows.Visibility.Collapsed;
                // m_isDisableActive chooses the direction: when set, remote access is on and this
                // call turns it off; when clear, this call tries to turn it on.
                if (m_isDisableActive)
                {                

                    try
                    {
                        // One communicator serves whichever disable branch runs below.
                        ServerCommunicator scom1 = new ServerCommunicator();
                        // Nested read: the inner call gets the Username value from the
                        // DesktopIconClick section, and that value names the section that HostAT
                        // is read from, so the host id is kept per user.
                        String MacId = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));

                        // "1" marks an ongoing remote session. Any other value, including a
                        // missing one, goes to the no-session branches.
                        if (ini.Read("InSession", "General Settings") == "1")
                        {
                            // With a session active, all three branches under this test act the
                            // same way: same prompt, same steps, and each resets InSession to "0"
                            // on confirm.
                            if (AutoCloseunattended)
                            {
                                if (!logout)
                                {
                                    // The cursor is cleared before the dialog so the user sees a
                                    // normal pointer while deciding; the Wait cursor is set again
                                    // once they answer.
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "Remote session is active. Do you want to end this session?", 3, "RemotePC Confirmation") == true)
                                    {
                                        // The Wait cursor stays in place through the service stop
                                        // and server call that follow.
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        // The service is stopped before the server is told the
                                        // host is disabled; updateResult is never checked, so a failed
                                        // server update still reports success and closes the
                                        // window.
                                        StopRemotePCService();

                                        // Passes false with the host id and the current
                                        // description text; updateResult is filled in by
                                        // reference.
                                        int updateResult = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref updateResult);
                                        // The status is set before Close so that code reading
                                        // Program.g_uAccessStatus after the window closes sees the
                                        // outcome.
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        // Resetting the flag means the next call no longer treats
                                        // a session as active.
                                        ini.Write("InSession", "0", "General Settings");
                                        Close();
                                    }
                                    else
                                    {
                                        // When the user declines, nothing is stopped or sent and
                                        // the window stays open.
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                                else
                                {
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "Remote session is active. Do you want to end this session?", 3, "RemotePC Confirmation") == true)
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();

                                        int updateResult = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref updateResult);
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        ini.Write("InSession", "0", "General Settings");
                                        Close();
                                    }
                                    else
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                            }
                            else
                            {
                                // Without AutoCloseunattended, an active session still needs
                                // confirmation, unlike the no-session case further down, which
                                // disables without asking.
                                Mouse.OverrideCursor = null;
                                // Can Disable.
                                if (CommonUtilityFunctions.ShowMsgBox(this, "Remote session is active. Do you want to end this session?", 3, "RemotePC Confirmation") == true)
                                {
                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                    StopRemotePCService();

                                    int updateResult = 0;
                                    scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref updateResult);
                                    Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                    ini.Write("InSession", "0", "General Settings");
                                    Close();
                                }
                                else
                                {
                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                }
                            }
                        }
                        else
                        {
                            // With no session, AutoCloseunattended picks the prompt by flag, and
                            // Disable is checked before logout. Disable=true with logout=true
                            // shows the "proceed" text. Disable=false with logout=false shows the
                            // "end this session" text. Disable=false with logout=true shows the
                            // logout warning.
                            if (AutoCloseunattended)
                            {
                                if (Disable)
                                {
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "This computer is currently configured for Remote Access. Are you sure you want to proceed?", 3, "RemotePC Confirmation") == true)
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();

                                        int updateResult = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref updateResult);
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        // The no-session branches leave InSession as it is,
                                        // because it was not "1".
                                        Close();
                                    }
                                    else
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                                else if (!logout)
                                {
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "This computer is currently configured for Remote Access. Do you want to end this session?", 3, "RemotePC Confirmation") == true)
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();

                                        int updateResult = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref updateResult);
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        Close();
                                    }
                                    else
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                                else
                                {
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "Logging out from your account will disable Remote Access on this machine. Do you wish to continue?", 3, "RemotePC Confirmation") == true)
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();

                                        int updateResult = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref updateResult);
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;

                                        Close();
                                    }
                                    else
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                            }
                            else
                            {
                                // Without AutoCloseunattended and with no session, the disable
                                // runs at once, with no prompt and no cursor change.
                                RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                StopRemotePCService();

                                int updateResult = 0;
                                scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref updateResult);
                                Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                // Closing right after setting the status ends the window for the
                                // silent disable too, the same as the confirmed branches.
                                Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Try Enabling.
                    if (ValidateUserCredentials() == true)
                    {
                        // This is logged only after the credentials pass; a failed check returns
                        // without calling TryEnablingHost.
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : UnChanged Info : Try Enable");
                        TryEnablingHost();
                    }
                }
            }
            catch (Exception ex)
            {
                // Shown for any exception that escapes the steps above; the message and stack
                // trace are also written to the log file.
                CRAErrorText.Text = "Unable to connect to RemotePC server. Try again.";
                RPCSuiteLog.WriteLogFile("Exception while enabling host Message " + ex.Message + " Stack Trace " + ex.StackTrace);
            }
        }

        #endregion
    }
}
