/*
 * Listens for a machine-wide named logout signal and, each time it fires, shows a connection error
 * on the login screen and logs out through the tray logout handler. An inner loop waits, rearms
 * the manual-reset event and updates the UI. An outer loop retries creating the event handle and
 * stops after five failures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Media;

using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        #region "Private Veriable Declaration"

        private bool _internetStatus { get; set; } = true;

        #endregion
        #region "System.Security.Principal.WindowsIdentity"
        #endregion
        #region "Printer Functions"
        #endregion
        #region "Callback APIs"
        #endregion
        #region -- SSL validation Methods --
        #endregion
        #region "PopulateSystemMACID"
        #endregion
        #region "CheckForWin7"
        #endregion
        #region "Wait Methods"

        #region "WaitForLogoutEvent"

        /// <summary>
        /// WaitForLogoutEvent
        /// </summary>
        private void WaitForLogoutEvent()
        {
            // Counts failed attempts to open the event; it is never reset, so failures add up
            // toward the limit of five.
            int i = 0;

            while (true)
            {
                try
                {
                    // The Global\ prefix shares the event across sessions; false means it starts
                    // unsignaled if this call creates it.
                    EventWaitHandle LogoutEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\LogoutforcertError");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForLogoutEvent: Waiting");
                            // Blocks this thread until another process signals the event.
                            LogoutEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForLogoutEvent Received");
                            // A manual-reset event stays signaled until reset, so without this
                            // WaitOne would return at once and repeat the logout endlessly.
                            LogoutEvent.Reset();

                            // Controls must be touched on the UI thread; Invoke waits for the
                            // dispatcher, and the null checks skip it when no dispatcher exists.
                            Application.Current?.Dispatcher?.Invoke((Action)(() =>
                            {
                                CertificateErrorMessage.Visibility = System.Windows.Visibility.Visible;
                                LoginErrorText.Visibility = System.Windows.Visibility.Visible;
                                LoginErrorText.Text = "Unable to connect to RemotePC server.Contact support for assistance.";
                                logoutFromTray(null, null);
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            LogoutEvent.Close();
                            return;
                        }
                        catch (Exception e)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForLogoutEvent: " + e.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForLogoutEvent event (" + i + ") at WaitForLogoutEvent: " + ex.Message);
                    // For example, after the fifth failure and its one-second sleep, i reaches 5
                    // and waiting stops.
                    if (i >= 5)
                    {
                        break;
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
