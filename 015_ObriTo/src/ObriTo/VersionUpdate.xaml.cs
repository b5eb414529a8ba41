/*
 * Offers a newer version of the suite. Update tries to start the downloader and then calls
 * Finish(true), Later calls Finish(false), and closing the window by any route clears App.VU.
 */
using System;
using System.Diagnostics;
using System.Windows;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// A newer version of the suite is available; Update starts the downloader.
    /// </summary>
    public partial class VersionUpdate : Window
    {
        public VersionUpdate(bool fromTray = false)
        {
            InitializeComponent();
            Title = App.ProductName;
            MessageText.Text = "A new version of " + App.ProductName + " is available.";
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The path is a plain concatenation, so App.InstallPath must already end with a
                // directory separator.
                Process.Start(App.InstallPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Downloader) + ".exe");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ VersionUpdate [" + ex.Message + "]");
            }
            // Runs even when the downloader failed to start, because the catch only logs.
            this.Finish(true);
        }

        private void Later_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(false);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            App.VU = null;
        }
    }
}
