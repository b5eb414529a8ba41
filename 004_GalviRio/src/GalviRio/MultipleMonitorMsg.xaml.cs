using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Tells the user that the remote computer of a session has several monitors and that the
    /// viewer's monitor menu switches between them.
    /// </summary>
    public partial class MultipleMonitorMsg : Window
    {
        public MultipleMonitorMsg(string hostDesc, string numberOfMonitors)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            txtMessage.Text = hostDesc + " has " + numberOfMonitors + " monitors. Use the monitor option in the viewer toolbar to switch between them.";
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
