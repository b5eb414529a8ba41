using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObriTo;

namespace RPCWebOpener
{
    /// <summary>
    /// The whiteboard tools of a session with a host that has the newer whiteboard (shapes as well
    /// as pens), for the launcher and the viewer. Each choice goes as RPCPaint's codes (tool,
    /// shape, colour): the launcher's as whiteboard data to its host; the viewer's to the
    /// CoreViewer or, for a performance host that takes whiteboard messages, to that host.
    /// </summary>
    public partial class WhiteBoardToolBox : Window
    {
        private readonly Action<string, int, string> sendTool;

        private string currentTool = WhiteBoardTool.Pen;

        /// <summary>The launcher's tools: the canvas shows on open and hides when they close.</summary>
        public WhiteBoardToolBox(string hostDesc, Action<string> sendToHost)
        {
            InitializeComponent();
            sendTool = (tool, shape, color) => sendToHost(WhiteBoardToolbar.WhiteBoardData(tool, shape, color));
            Title = "Whiteboard - " + hostDesc;
            Loaded += (s, e) => Send(WhiteBoardTool.Pen);
            Closed += (s, e) => SendWhiteBoardCloseMessage();
        }

        /// <summary>The viewer's tools; it tells the host itself when they close.</summary>
        public WhiteBoardToolBox(string hostDesc, bool isHostSupportWhiteboardMsg, string machineID, bool isPerformance)
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            bool toPerformanceHost = isHostSupportWhiteboardMsg && isPerformance;
            sendTool = (tool, shape, color) => WhiteBoardToolbar.SendWhiteBoardTool(hostDesc, machineID, toPerformanceHost, tool, shape, color);
            Title = "Whiteboard - " + hostDesc;
            Loaded += (s, e) => DisplayAtRightCornerBottom();
        }

        private void Tool_Click(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as Button)?.Tag is string tool)
                Send(tool);
        }

        private void Send(string tool)
        {
            if (tool != WhiteBoardTool.CloseWB)
                currentTool = tool;
            sendTool(tool, cmbShape.SelectedIndex, (cmbColor.SelectedItem as ComboBoxItem)?.Content as string);
        }

        /// <summary>A new shape or colour goes with the tool in use.</summary>
        private void Choice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
                Send(currentTool);
        }

        public void DisplayAtRightCornerBottom()
        {
            Left = SystemParameters.WorkArea.Right - ActualWidth - 10;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight - 10;
            Activate();
        }

        public void SendWhiteBoardCloseMessage()
        {
            Send(WhiteBoardTool.CloseWB);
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
    }
}
