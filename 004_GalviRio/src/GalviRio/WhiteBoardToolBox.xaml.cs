using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// The whiteboard tools for hosts that support the newer whiteboard (shapes as well as pens).
    /// It hands each choice to the CoreViewer as WhiteBoardToolbar does.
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
    }
}
