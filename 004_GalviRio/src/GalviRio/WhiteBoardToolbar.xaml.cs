using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// The whiteboard tools for a classic session with an older host. The chosen tool and colour
    /// are written to the host's ini section and the CoreViewer drawing on that session is woken
    /// through its draw event.
    /// </summary>
    public partial class WhiteBoardToolbar : Window
    {
        private readonly string hostDescription;

        private readonly string hostMachineID;

        public WhiteBoardToolbar(string hostDesc, bool isHostSupportWhiteboardMsg, string machineID, bool isPerformance)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostDescription = hostDesc;
            hostMachineID = machineID;
            Title = Properties.strings.String_Whiteboard + " - " + hostDesc;
            Loaded += (s, e) => DisplayAtRightCornerBottom();
        }

        private void Tool_Click(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as Button)?.Tag is string tool)
            {
                SendWhiteBoardTool(hostDescription, hostMachineID, tool, (cmbColor.SelectedItem as ComboBoxItem)?.Content as string);
            }
        }

        private void cmbColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
                SendWhiteBoardTool(hostDescription, hostMachineID, "color", (cmbColor.SelectedItem as ComboBoxItem)?.Content as string);
        }

        /// <summary>Places the toolbar at the bottom right of the work area.</summary>
        public void DisplayAtRightCornerBottom()
        {
            Left = SystemParameters.WorkArea.Right - ActualWidth - 10;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight - 10;
            Activate();
        }

        /// <summary>Tells the CoreViewer that the whiteboard is closed, so it stops drawing.</summary>
        public void SendWhiteBoardCloseMessage()
        {
            SendWhiteBoardTool(hostDescription, hostMachineID, "close", string.Empty);
        }

        /// <summary>While the session reconnects no tool can be chosen.</summary>
        public void BlockInteraction()
        {
            spTools.IsEnabled = false;
        }

        public void EnableInteraction()
        {
            spTools.IsEnabled = true;
        }

        /// <summary>
        /// Writes the tool and colour under the host's section (its Base64 description, as the
        /// rest of the session settings) and sets the CoreViewer's draw event for that host.
        /// </summary>
        internal static void SendWhiteBoardTool(string hostDesc, string machineID, string tool, string color)
        {
            try
            {
                string machineName = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
                ConfigurationIniFile.GetInstance.Write("WhiteBoardTool", tool, machineName);
                ConfigurationIniFile.GetInstance.Write("WhiteBoardColor", color ?? string.Empty, machineName);
                using (EventWaitHandle drawEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_WHITEBOARD_DRAW_TO_COREVIEWER(machineName)))
                {
                    drawEvent.Set();
                }
                Log.WriteLogFile("WhiteBoard : " + tool + " sent for " + hostDesc + " [" + machineID + "]");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WhiteBoard : E @ SendWhiteBoardTool : " + ex.ToString());
            }
        }
    }
}
