/*
 * Asks the user to confirm logging out and reports the answer as the window's DialogResult: Yes
 * gives true, while No and the close button both give false. Dragging the window by mouse works
 * only while the host is a regular host and the main window is hidden.
 */
namespace GalviRio.PopUpWindows
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;

    public partial class LoggingOut : Window
    {
        #region ClassConstructor

        public LoggingOut()
        {
            // Setting software only rendering mode to avoid crash
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            // The render mode is set before the XAML loads. It is a process-wide setting, so it
            // affects every window in the application.
            this.InitializeComponent();
        }

        #endregion ClassConstructor

        #region WindowEvents
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult also closes a window opened with ShowDialog. If the window
                // was not opened that way, WPF throws InvalidOperationException, which is logged
                // here.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LoggingOut - btnYes_Click : " + ex.ToString());
            }
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LoggingOut - btnNo_Click : " + ex.ToString());
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LoggingOut - btnClose_Click : " + ex.ToString());
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (RemotePCMainUI.GetInstance.IsRegularHost() && !RemotePCMainUI.GetInstance.IsVisible)
            {
                try
                {
                    // DragMove throws InvalidOperationException if the left button is no longer
                    // down. Any exception is swallowed so a failed drag has no effect.
                    this.DragMove();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        #endregion WindowEvents
    }
}
