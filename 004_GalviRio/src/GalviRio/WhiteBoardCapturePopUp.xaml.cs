/*
 * A popup window for whiteboard capture, kept as a single instance. Creating it stores "1" as the
 * machine's WhiteBoardCapturePopUp preference, and the checkbox switches that value between "1"
 * and "0". Both the OK button and closing the window set the named event
 * EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE. Closing also clears the instance and switches the
 * app-wide mouse cursor to a cross cursor loaded from a resource .cur file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Interop;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for WhiteBoardCapturePopUp.xaml
    /// </summary>
    public partial class WhiteBoardCapturePopUp : Window
    {
        private static WhiteBoardCapturePopUp instance;
        /// <summary>
        /// The instance is created without any locking. Window_Closed resets it to null because a
        /// closed WPF window cannot be shown again, so the next call builds a fresh one.
        /// </summary>
        public static WhiteBoardCapturePopUp GetInstance()
        {
            if (instance == null)
            {
                instance = new WhiteBoardCapturePopUp();
            }
            return instance;
        }

        private WhiteBoardCapturePopUp()
        {
            // The preference key is stored under whichever machine ID the ini currently lists as
            // the connected machine, and it defaults to "1" when the popup is created.
            string MachineID = ConfigurationIniFile.GetInstance.Read("Viewer", "ConnectedMachine");
            ConfigurationIniFile.GetInstance.Write("WhiteBoardCapturePopUp", "1", MachineID);

            // ProcessRenderMode applies to the whole process, not just this window.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
        }


        private void chkRememberMe_Click(object sender, RoutedEventArgs e)
        {
            string MachineID = ConfigurationIniFile.GetInstance.Read("Viewer", "ConnectedMachine");
            if (chkRememberMe.IsChecked == true)
            {
                ConfigurationIniFile.GetInstance.Write("WhiteBoardCapturePopUp", "1", MachineID);
                chkRememberMe.Background = Brushes.DeepSkyBlue;
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("WhiteBoardCapturePopUp", "0", MachineID);
                chkRememberMe.Background = Brushes.White;
            }
        }

        private void brdOK_Click(object sender, RoutedEventArgs e)
        {
            // Opening the event by name creates it if needed or attaches to the existing one.
            // Close then fires Window_Closed, which sets it again; a manual-reset event stays
            // signalled, so the second Set has no further effect.
            EventWaitHandle hEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE);
            hEvent.Set();
            Log.WriteLogFile("WBPOKC event set : " + PredefinedGlobalEvents.GetInstance.EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE);
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            instance = null;
            EventWaitHandle hEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE);
            hEvent.Set();
            Log.WriteLogFile("WBPWC event set : " + PredefinedGlobalEvents.GetInstance.EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE);
            // Mouse.OverrideCursor applies across the application until it is reset to null.
            Mouse.OverrideCursor = CrossCursor();
        }

        private Cursor CrossCursor()
        {
            Uri uri = new Uri("/Resources/WhiteBoard/rpc_cross.cur", UriKind.Relative);
            return new Cursor(GetCursorFromICO(uri, 10, 10));
        }

        private System.IO.Stream GetCursorFromICO(Uri uri, byte hotspotx, byte hotspoty)
        {

            System.IO.Stream stream = Application.GetResourceStream(uri).Stream;

            // In a .cur/.ico file, byte 2 holds the file type (2 means cursor), and bytes 10 and
            // 12 hold the hotspot X and Y in the first image entry. The cursor here gets a hotspot
            // of (10, 10).
            byte[] data = new byte[stream.Length];

            stream.Read(data, 0, (int)stream.Length);

            // Workaround, if the resource has not Type 2
            data[2] = 2;

            // Hotspot X
            data[0x0a] = hotspotx;

            // Hotspot Y
            data[0x0c] = hotspoty;

            System.IO.MemoryStream output = new System.IO.MemoryStream();

            output.Write(data, 0, (int)stream.Length);

            // The stream is rewound so the Cursor constructor reads the patched data from the
            // beginning.
            output.Position = 0;

            return output;
        }
    }
}
