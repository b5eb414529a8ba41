/*
 * Takes a new name for this computer, checks it here, then hands it to the main window's
 * SaveSelfHostName. On success, the message that call returned goes out through
 * SendRenameBroadcast. The result is left in message and computerName for the caller to read after
 * Finish.
 */
using System;
using System.Windows;
using ObriTo.Common;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// Renames this computer: the name goes to the server, then to the settings and the service.
    /// message is "success" (computerName holds the new name) or "failed"; a name that is taken
    /// keeps the window open.
    /// </summary>
    public partial class HostDescForAutoEnable : Window
    {
        private readonly string lastComputerName;
        public string message;
        public string computerName;

        public HostDescForAutoEnable(string lastComputerName, string error, Window owner = null)
        {
            InitializeComponent();
            // A null name becomes empty so the Trim at the comparison below cannot throw.
            this.lastComputerName = lastComputerName ?? string.Empty;
            ComputerNameBox.Text = this.lastComputerName;
            ErrorText.Text = error;
            ComputerNameBox.Focus();
            // The old name is selected, so typing replaces it.
            ComputerNameBox.SelectAll();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string name = ComputerNameBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                ErrorText.Text = "Computer name cannot be blank";
                return;
            }
            // The length is counted after trimming, so "  abc  " counts as 3.
            if (name.Length > 50)
            {
                ErrorText.Text = "Computer name should be between 1-50 characters";
                return;
            }
            // The match ignores case and surrounding spaces, so "Office" against " office " is
            // refused as the current name.
            if (name.ToLower() == lastComputerName.Trim().ToLower())
            {
                ErrorText.Text = "Computer already exists";
                return;
            }
            RemotePCSuit mainWindow = Application.Current.MainWindow as RemotePCSuit;
            // rowid starts at 0, so a null main window leaves it at 0 and the result is "failed".
            // Only a 2 set by SaveSelfHostName keeps the window open.
            int rowid = 0;
            string broadcastMsg = string.Empty;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (mainWindow != null && mainWindow.SaveSelfHostName(name, ref rowid, ref broadcastMsg))
                {
                    mainWindow.SendRenameBroadcast(broadcastMsg);
                    message = "success";
                    computerName = name;
                }
                else if (rowid == 2)
                {
                    ErrorText.Text = "Computer already exists";
                    return;
                }
                else
                {
                    message = "failed";
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ HostDescForAutoEnable rename [" + ex.ToString() + "]");
                message = "failed";
            }
            finally
            {
                // This also runs on the return for a taken name, so the wait cursor is never left
                // behind.
                Mouse.OverrideCursor = null;
            }
            this.Finish(message == "success");
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(false);
        }
    }
}
