using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace ObriTo
{
    /// <summary>
    /// The whiteboard tools of a session: the viewer's for a classic session with an older host,
    /// the suite's one per host of a viewer session. Each chosen tool and colour goes to
    /// ToolSender, which the viewer sets at start to hand them to the CoreViewer drawing on that
    /// session.
    /// </summary>
    public partial class WhiteBoardToolbar : Window
    {
        /// <summary>Hands (host, machine id, tool, colour) on; unset, a choice is only logged.</summary>
        public static Action<string, string, string, string> ToolSender;

        private static readonly HashSet<string> openToolbars = new HashSet<string>();

        private readonly string hostDescription;

        private readonly string hostMachineID;

        public string ViewerProcessId { get; }

        public WhiteBoardToolbar(string hostDesc, bool isHostSupportWhiteboardMsg, string machineID, bool isPerformance)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostDescription = hostDesc;
            hostMachineID = machineID;
            Title = "Whiteboard - " + hostDesc;
            Loaded += (s, e) => DisplayAtRightCornerBottom();
        }

        /// <summary>The suite's toolbar of a viewer session; one per host.</summary>
        public WhiteBoardToolbar(string hostDesc, string viewerPid, string flag5)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostDescription = hostDesc;
            ViewerProcessId = viewerPid;
            Topmost = true;
            lock (openToolbars)
            {
                openToolbars.Add(hostDesc);
            }
            Closed += (s, e) => { lock (openToolbars) { openToolbars.Remove(hostDesc); } };
        }

        public static bool ViewerToolbarExist(string hostDesc)
        {
            lock (openToolbars)
            {
                return openToolbars.Contains(hostDesc);
            }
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

        public static void SendWhiteBoardTool(string hostDesc, string machineID, string tool, string color)
        {
            if (ToolSender != null)
                ToolSender(hostDesc, machineID, tool, color);
            else
                RPCSuiteLog.WriteLogFile("WhiteBoard : " + tool + " chosen for " + hostDesc);
        }
    }
}
