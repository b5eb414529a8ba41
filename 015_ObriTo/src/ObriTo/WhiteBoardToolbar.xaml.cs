using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Newtonsoft.Json;

namespace ObriTo
{
    /// <summary>
    /// The whiteboard tools of a session: the viewer's for a classic session with an older host,
    /// the suite's one per host of a viewer session. Each chosen tool code and colour goes to the
    /// CoreViewer drawing on that session, or to a performance host that takes whiteboard messages.
    /// </summary>
    public partial class WhiteBoardToolbar : Window
    {
        /// <summary>
        /// The viewer's sender to performance hosts, set at its start: (host, machine id, to a
        /// performance host, tool, shape, colour). Other tools go to the CoreViewer.
        /// </summary>
        public static Action<string, string, bool, string, int, string> ToolSender;

        public const string CloseTool = "5";

        private readonly bool toPerformanceHost;

        private string currentTool = "2";

        private static readonly HashSet<string> openToolbars = new HashSet<string>();

        private readonly string hostDescription;

        private readonly string hostMachineID;

        public WhiteBoardToolbar(string hostDesc, bool isHostSupportWhiteboardMsg, string machineID, bool isPerformance)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostDescription = hostDesc;
            hostMachineID = machineID;
            toPerformanceHost = isHostSupportWhiteboardMsg && isPerformance;
            Title = "Whiteboard - " + hostDesc;
            Loaded += (s, e) => DisplayAtRightCornerBottom();
        }

        /// <summary>
        /// The suite's toolbar of a viewer session; one per host. With flag5 "" or "0" the host's
        /// description comes Base64-encoded.
        /// </summary>
        public WhiteBoardToolbar(string hostDesc, string viewerPid, string flag5)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostDescription = flag5 == "" || flag5 == "0" ? Encoding.UTF8.GetString(Convert.FromBase64String(hostDesc)) : hostDesc;
            Topmost = true;
            lock (openToolbars)
            {
                openToolbars.Add(hostDesc);
            }
            Closed += (s, e) => { lock (openToolbars) { openToolbars.Remove(hostDesc); } SendWhiteBoardCloseMessage(); };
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
                currentTool = tool;
                SendWhiteBoardTool(hostDescription, hostMachineID, toPerformanceHost, tool, 0, (cmbColor.SelectedItem as ComboBoxItem)?.Content as string);
            }
        }

        /// <summary>A new colour goes with the tool in use.</summary>
        private void cmbColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
                SendWhiteBoardTool(hostDescription, hostMachineID, toPerformanceHost, currentTool, 0, (cmbColor.SelectedItem as ComboBoxItem)?.Content as string);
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
            SendWhiteBoardTool(hostDescription, hostMachineID, toPerformanceHost, CloseTool, 0, string.Empty);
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
        /// The whiteboard data that a host takes: a JSON of the tool and shape codes, the colour,
        /// and the canvas code ("1" shown, "0" hidden when the whiteboard closes).
        /// </summary>
        public static string WhiteBoardData(string tool, int shape, string color)
        {
            return JsonConvert.SerializeObject(new { tool, shape, color, canvas = tool == CloseTool ? "0" : "1" });
        }

        /// <summary>
        /// To a performance host through ToolSender where the viewer set it; else writes the tool, shape and colour under
        /// the host's section (its Base64 description) and sets the CoreViewer's draw event.
        /// </summary>
        public static void SendWhiteBoardTool(string hostDesc, string machineID, bool toPerformanceHost, string tool, int shape, string color)
        {
            if (ToolSender != null && toPerformanceHost)
            {
                ToolSender(hostDesc, machineID, toPerformanceHost, tool, shape, color);
                return;
            }
            try
            {
                string machineName = Convert.ToBase64String(Encoding.UTF8.GetBytes(hostDesc ?? string.Empty));
                IniFile ini = new IniFile("RPCSettings.ini");
                ini.Write("WhiteBoardTool", tool, machineName);
                ini.Write("WhiteBoardShape", shape.ToString(), machineName);
                ini.Write("WhiteBoardColor", color ?? string.Empty, machineName);
                using (EventWaitHandle drawEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_WHITEBOARD_DRAW_TO_COREVIEWER(machineName)))
                {
                    drawEvent.Set();
                }
                RPCSuiteLog.WriteLogFile("WhiteBoard : " + tool + " sent for " + hostDesc);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("WhiteBoard : E @ SendWhiteBoardTool : " + ex.ToString());
            }
        }
    }
}
