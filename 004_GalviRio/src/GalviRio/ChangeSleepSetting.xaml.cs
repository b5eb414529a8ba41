using System;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Timers;
using System.Windows.Media;
using System.Windows.Interop;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for ChangeSleepSetting.xaml
    /// </summary>
    public partial class ChangeSleepSetting : Window
    {
        /// <summary>
        /// Five-second interval. The timer only starts after the power settings link is clicked, so
        /// the message is refreshed while the user may be changing the sleep time.
        /// </summary>
        private System.Timers.Timer objComputerSleepTimeTimer = new System.Timers.Timer(5000);

        public ChangeSleepSetting()
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();

           

            // An empty value means the key has never been written. It is seeded with "0" so later
            // reads of SettingsPower always find an explicit value.
            if (ConfigurationIniFile.GetInstance.Read("SettingsPower", "General Settings") == string.Empty)
            {
                ConfigurationIniFile.GetInstance.Write("SettingsPower", "0", "General Settings");
            }
            // The sleep-time message is read once on open. It is refreshed only after the user
            // opens the power settings.
            rpcsleeptime.Text = CommonMethods.GetInstance.GetComputerSleepTimeMsg();
        }

        /// <summary>
        /// btnOK_Click method is used to close the ChangeSleepSetting dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stop before dropping the reference so no further Elapsed callback fires into a
                // closing window. The field is left null afterwards, so this handler must not be
                // expected to run twice.
                objComputerSleepTimeTimer.Stop();
                objComputerSleepTimeTimer = null;
                this.Close();
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// chkDoNotAsk_Checked method is used to check DoNotAsk checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkDoNotAsk_Checked(object sender, RoutedEventArgs e)
        {
            // "1" records that the user asked not to be prompted again. Unchecking writes "0"
            // back, so the file always reflects the checkbox state.
            ConfigurationIniFile.GetInstance.Write("SettingsPower", "1", "General Settings");
        }

        /// <summary>
        /// chkDoNotAsk_Unchecked method is used to uncheck DoNotAsk checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkDoNotAsk_Unchecked(object sender, RoutedEventArgs e)
        {
            ConfigurationIniFile.GetInstance.Write("SettingsPower", "0", "General Settings");
        }

        /// <summary>
        /// tbChangeSleepSetting_MouseLeftButtonDown method is used to launch powercfg
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbChangeSleepSetting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the control panel power options so the user can change sleep settings
                // outside the app.
                Process.Start("powercfg.cpl");
                // A handler is attached on every click, so repeated clicks stack more handlers on
                // the same timer and refresh the message more than once per tick.
                objComputerSleepTimeTimer.Elapsed += new System.Timers.ElapsedEventHandler(ComputerSleepTimeTimer_Elapsed);
                objComputerSleepTimeTimer.Start();
            }
            catch (Exception)
            {
                Log.WriteLogFile("ChangeSleepSetting : E @ hyperlink click");
            }
        }

        /// <summary>
        /// ComputerSleepTimeTimer_Elapsed method is used to refresh the sleep time message for user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComputerSleepTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            // System.Timers.Timer raises Elapsed on a thread-pool thread. The Run must be updated
            // through the UI dispatcher, and the null checks cover shutdown, when no application
            // or dispatcher remains.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                rpcsleeptime.Text = " " + CommonMethods.GetInstance.GetComputerSleepTimeMsg() ;
            });
        }

    }
}
