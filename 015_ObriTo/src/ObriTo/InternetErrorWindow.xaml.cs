/*
 * Shows an internet error dialog that can be dragged with the left mouse button, closed with OK,
 * and used to open one ProxySettings window that it owns. The rpcSuit field links back to the
 * HostCompactView that opened the dialog. On close, the dialog clears that view's IEW reference
 * and closes any open proxy window. The hover handlers switch the application-wide override cursor
 * between hand and arrow unless this window is showing the wait cursor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace ObriTo
{

    /// <summary>
    /// Interaction logic for InternetErrorWindow.xaml
    /// </summary>
    public partial class InternetErrorWindow : Window
    {
        /// <summary>
        /// Set only by the constructor and may be null, so every use checks it first.
        /// </summary>
        private HostCompactView rpcSuit = null;
        /// <summary>
        /// Holds the open proxy window, or null when none is open; the Closed handler added in
        /// ProxySettings_Click resets it, so a later click builds a new window.
        /// </summary>
        private ProxySettings prs = null;

        public InternetErrorWindow(HostCompactView rpc)
        {
            
            InitializeComponent();
            rpcSuit = rpc;
            // Mouse.OverrideCursor applies to the whole application, so setting Arrow here
            // replaces whatever override was active when the dialog opened.
            Mouse.OverrideCursor = Cursors.Arrow;
        }


        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is not down, and
                // the empty catch swallows it.
                this.DragMove();
            }
            catch (Exception ex)
            {

            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (rpcSuit != null) rpcSuit.IEW = null; // opened from the main window it has no compact view
                // Closing the owned proxy window here means it does not stay open after the dialog
                // has gone.
                if (prs != null)
                {
                    prs.Close();
                }
                this.Close();
            }
            catch (Exception ex)
            {

            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rpcSuit != null) rpcSuit.IEW = null; // opened from the main window it has no compact view
                // This is the same cleanup as Window_Closed; the Close call below also raises
                // Closed, so the checks on rpcSuit and prs run a second time.
                if (prs != null)
                {
                    prs.Close();
                }
                this.Close();
            }
            catch (Exception ex)
            {

            }
        }


        private void OK_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // The hand cursor is set only when this window is not showing the wait cursor, so
                // hovering does not override a busy state.
                if (!this.Cursor.Equals(Cursors.Wait))
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void OK_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (!this.Cursor.Equals(Cursors.Wait))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void ProxySettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Only one proxy window exists at a time: null means a new one is created,
                // otherwise the existing one is focused.
                if (prs == null)
                {
                    prs = new ProxySettings();
                    // Resetting prs when the proxy window closes lets the next click create a new
                    // window instead of focusing a closed one.
                    prs.Closed += (s, args) => prs = null;
                    prs.ShowInTaskbar = false;
                    // With this dialog as its Owner, the proxy window stays above the dialog and
                    // closes along with it.
                    prs.Owner = this;
                    prs.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                    try
                    {
                        prs.Show();
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while closing proxy window - IEW[" + ex.ToString() + "]");
                        // If Show fails there is no usable window, so prs is cleared to let a
                        // later click try again.
                        prs = null;
                    }
                }
                else
                {
                    prs.Focus();
                    prs.BringIntoView();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ ProxySettings IEW [" + ex.ToString() + "]");
                prs = null;
            }
        }

        private void ProxySettings_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (!this.Cursor.Equals(Cursors.Wait))
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void ProxySettings_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (!this.Cursor.Equals(Cursors.Wait))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
