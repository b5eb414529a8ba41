using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// The whiteboard tools for hosts that support the newer whiteboard (shapes as well as pens).
    /// It hands each choice to the CoreViewer, as WhiteBoardToolbar does through it.
    /// </summary>
    public partial class WhiteBoardToolBox : Window
    {
        private readonly string hostDescription;

        private readonly string hostMachineID;

        public WhiteBoardToolBox(string hostDesc, bool isHostSupportWhiteboardMsg, string machineID, bool isPerformance)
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
                WhiteBoardToolbar.SendWhiteBoardTool(hostDescription, hostMachineID, tool, (cmbColor.SelectedItem as ComboBoxItem)?.Content as string);
            }
        }

        private void cmbColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
                WhiteBoardToolbar.SendWhiteBoardTool(hostDescription, hostMachineID, "color", (cmbColor.SelectedItem as ComboBoxItem)?.Content as string);
        }

        public void DisplayAtRightCornerBottom()
        {
            Left = SystemParameters.WorkArea.Right - ActualWidth - 10;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight - 10;
            Activate();
        }

        public void SendWhiteBoardCloseMessage()
        {
            WhiteBoardToolbar.SendWhiteBoardTool(hostDescription, hostMachineID, "close", string.Empty);
        }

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
        /// rest of the session settings) and sets the CoreViewer's draw event for that host. The
        /// start hands it to WhiteBoardToolbar.ToolSender.
        /// </summary>
        internal static void SendToCoreViewer(string hostDesc, string machineID, string tool, string color)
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
