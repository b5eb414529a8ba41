using System.ComponentModel;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The list of the viewers connected to this computer; one window for the suite, hidden
    /// rather than closed.
    /// </summary>
    public partial class DisplayConnectedViewerWindow : Window
    {
        private static DisplayConnectedViewerWindow instance;

        private DisplayConnectedViewerWindow()
        {
            InitializeComponent();
        }

        public static DisplayConnectedViewerWindow Instance
        {
            get { return instance ?? (instance = new DisplayConnectedViewerWindow()); }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
