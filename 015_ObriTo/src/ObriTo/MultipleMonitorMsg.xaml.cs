using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ObriTo
{
    /// <summary>
    /// A notice about the monitors of a host (or another short notice of the suite): the remote
    /// computer of a session has several monitors and the viewer's monitor menu switches between
    /// them. Opened with the suite's list of open notices, closing it clears the host's entry.
    /// </summary>
    public partial class MultipleMonitorMsg : Window
    {
        public MultipleMonitorMsg(string message)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            Title = App.ProductName;
            txtMessage.Text = message;
        }

        public MultipleMonitorMsg(string hostDesc, string numberOfMonitors)
            : this(hostDesc + " has " + numberOfMonitors + " monitors. Use the monitor option in the viewer toolbar to switch between them.")
        {
        }

        public MultipleMonitorMsg(string hostDesc, string message, ref Dictionary<string, bool> openMessages) : this(message)
        {
            Title = hostDesc;
            Dictionary<string, bool> messages = openMessages;
            Closed += (s, e) => messages.Remove(hostDesc);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
