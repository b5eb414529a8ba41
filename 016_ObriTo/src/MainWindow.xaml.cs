/*
 * Shows a login error in the error text block matching the bSSOLogin flag and logs it, and hides
 * the trusted-device prompt by showing the sign-up grid and stopping timerTrusted.
 */
namespace ObriTo
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using RemotePCSuite.Device;
    using RemotePCSuite.Device.UI;
    using RemotePCSuite.Properties;
    using RemotePCSuite.RPCSuiteManager;
    using RemotePCSuite.StorageUI;
    using RemotePCSuite.UpdateManager;
    using RemotePCSuite.ViewModel;
    using System;
    using System.ComponentModel;
    using System.Drawing.Imaging;
    using System.Management;
    using System.ServiceProcess;
    using System.Timers;
    using System.Web;
    using System.Web.Script.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Windows.Media.Effects;

    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// DisplayText goes on screen while sError is only written to the log.
        /// </summary>
        private void PrintErrorMessage(string sError, string DisplayText)
        {
            try
            {
                if (!bSSOLogin)
                {
                    LoginErrorText.Text = DisplayText;
                    LoginErrorText.Visibility = Visibility.Visible;
                }
                else
                {
                    SSOLoginErrorText.Text = DisplayText;
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PrintErrorMessage [" + ex.ToString() + "]");
            }
            // Sits outside the try, so the error is still logged when updating the text block
            // throws.
            RPCSuiteLog.WriteLogFile("2FA : RPCSuite : " + sError);
        }

        /// <summary>
        /// Has the (sender, EventArgs) shape so it can be attached to an event, and ignores both
        /// arguments.
        /// </summary>
        private void TrustedDeviceUIPrompt(object sender, EventArgs e)
        {
            CollapseTrustedPrompt();
        }

        private void CollapseTrustedPrompt()
        {
            try
            {
                Trustedwindow_Grid.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Visible;
                // The null check lets this run again after the timer is already gone without
                // throwing.
                if (timerTrusted != null)
                {
                    timerTrusted.Stop();
                    // Clearing the field makes a later call skip Stop instead of stopping the same
                    // timer twice.
                    timerTrusted = null;
                }
            }
            catch(Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception : CollapseTrustedPrompt : " + e);
            }
        }
    }
}
