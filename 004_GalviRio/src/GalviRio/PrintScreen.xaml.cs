using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for PrintScreen.xaml
    /// </summary>
    public partial class PrintScreen : Window
    {
        #region Global Variables

        private string PrintScreenType = string.Empty;
        private string HostMachineID = string.Empty;
        private string sHostDesc = string.Empty; 

        #endregion

        #region Constructor
        public PrintScreen(string printScreenType, string hostMACID, string hostDesc)
        {
            try
            {
                // Forces software rendering for the whole process, not only this window.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

                InitializeComponent();
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

                //Force the Window to Focus
                Topmost = true;
                Topmost = false;

                PrintScreenType = printScreenType;
                HostMachineID = hostMACID;
                sHostDesc = hostDesc;

                // Only "1" and "2" change the layout; any other value leaves both button rows
                // collapsed, so only the message area and the close button remain.
                if (PrintScreenType == "1")
                {
                    //Only Print Screen Key
                    tbPrintScreenMsg.Text = "Print Screen key pressed. Capture the remote screen or your local screen?";
                    brdScreenShot.Visibility = System.Windows.Visibility.Collapsed;
                    brdPrintKey.Visibility = System.Windows.Visibility.Visible;
                }
                else if (PrintScreenType == "2")
                {
                    //Screen Shot Captured
                    tbPrintScreenMsg.Text = "Screenshot captured.";
                    brdScreenShot.Visibility = System.Windows.Visibility.Visible;
                    brdPrintKey.Visibility = System.Windows.Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PrintScreen : " + ex.ToString());
            }
        }
        #endregion

        #region UI Controls

        private void PrintScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is still pressed, hence the guard.
                DragMove();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PrintScreen_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PrintScreenClose_Click : " + ex.ToString());
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "BMP Image (*.bmp)|*.bmp|GIF Image (*.gif)|*.gif|JPEG Image (*.jpg,*.jpeg,*.jfif,*.jif)|*.jpg;*.jpeg;*.jfif;*.jif|PNG Image (*.png)|*.png|TIFF Image (*.tif,*.tiff)|*.tif;*.tiff";
                // Starts in a folder named after the product inside My Documents.
                saveFileDialog.InitialDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name);
                // FilterIndex is 1-based, so 4 selects the PNG entry, matching the .png default
                // name.
                saveFileDialog.FilterIndex = 4;
                // Example name: ScreenShot_Office_20240131_154502.png when sHostDesc is "Office".
                // The host description is used unchanged, so characters not valid in file names
                // end up in the suggested name.
                saveFileDialog.FileName = "ScreenShot_" + sHostDesc + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";

                if (saveFileDialog.ShowDialog() == true)
                {
                    // Without a host ID the ini section and the event name cannot target a viewer,
                    // so nothing is written or signalled, and the dialog stays open.
                    if (!string.IsNullOrEmpty(HostMachineID))
                    {
                        ConfigurationIniFile objIniFile = ConfigurationIniFile.GetInstance;
                        // The viewer reads PrintScreenType after the event fires, so both keys
                        // must be written before TriggerPrintScreenEvent. "3" means save to the
                        // path in PrintScreenFilePath.
                        objIniFile.Write(PredefinedElements.RPC_INI_PRINT_SCREEN_TYPE, "3", HostMachineID);
                        objIniFile.Write(PredefinedElements.RPC_INI_PRINT_SCREEN_PATH, saveFileDialog.FileName, HostMachineID);
                        TriggerPrintScreenEvent();
                        saveFileDialog = null;
                        this.Close();
                    }
                    else
                    {
                        Log.WriteLogFile("PrintScreen save MacID : " + HostMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PrintScreen - btnSave_Click : " + ex.ToString());
                try
                {
                    this.Close();
                }
                catch (Exception ex1)
                {
                    Log.WriteLogFile("E @ PrintScreen - btnSave_Click 1 : " + ex1.ToString());
                }
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigurationIniFile objIniFile = ConfigurationIniFile.GetInstance;
                // "4" asks the viewer to copy the captured image; no file path is written.
                objIniFile.Write(PredefinedElements.RPC_INI_PRINT_SCREEN_TYPE, "4", HostMachineID);
                TriggerPrintScreenEvent();
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PrintScreen - btnCopy_Click : " + ex.ToString());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PrintScreen - btnCancel_Click : " + ex.ToString());
            }
        }

        private void btnRemote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigurationIniFile objIniFile = ConfigurationIniFile.GetInstance;
                // "1" asks for a capture of the remote screen.
                objIniFile.Write(PredefinedElements.RPC_INI_PRINT_SCREEN_TYPE, "1", HostMachineID);
                TriggerPrintScreenEvent();
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PrintScreen - btnRemote_Click : " + ex.ToString());
            }
        }

        private void btnLocal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigurationIniFile objIniFile = ConfigurationIniFile.GetInstance;
                // "2" asks for a capture of the local screen.
                objIniFile.Write(PredefinedElements.RPC_INI_PRINT_SCREEN_TYPE, "2", HostMachineID);
                TriggerPrintScreenEvent();
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PrintScreen - btnLocal_Click : " + ex.ToString());
            }
        }

        private void TriggerPrintScreenEvent()
        {
            try
            {
                // Named system event shared with the viewer process; the name is built from
                // HostMachineID, so only the viewer for this host wakes. Auto-reset releases one
                // waiter per Set. The handle is not disposed here.
                System.Threading.EventWaitHandle ewh = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(HostMachineID));
                ewh.Set();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TriggerPrintScreenEvent : " + ex.ToString());
            }
        }

        #endregion
    }
}
