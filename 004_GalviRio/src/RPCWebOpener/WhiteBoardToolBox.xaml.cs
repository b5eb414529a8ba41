using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace RPCWebOpener
{
    /// <summary>
    /// The whiteboard tools of the launcher's session. Each choice goes to the host as whiteboard
    /// data: a JSON of RPCPaint's codes (tool, shape, color, canvas); the canvas shows on open and
    /// hides when the tools close.
    /// </summary>
    public partial class WhiteBoardToolBox : Window
    {
        private readonly Action<string> sendToHost;

        public WhiteBoardToolBox(string hostDesc, Action<string> sendToHost)
        {
            InitializeComponent();
            this.sendToHost = sendToHost;
            Title = "Whiteboard - " + hostDesc;
            Loaded += (s, e) => Send(WhiteBoardTool.Pen);
            Closed += (s, e) => Send(WhiteBoardTool.CloseWB);
        }

        private void Tool_Click(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as Button)?.Tag is string tool)
                Send(tool);
        }

        private void Send(string tool)
        {
            sendToHost(JsonConvert.SerializeObject(new
            {
                tool,
                shape = cmbShape.SelectedIndex,
                color = (cmbColor.SelectedItem as ComboBoxItem)?.Content as string,
                canvas = tool == WhiteBoardTool.CloseWB ? WhiteBoardTool.HideCanvas : WhiteBoardTool.ShowCanvas
            }));
        }
    }
}
