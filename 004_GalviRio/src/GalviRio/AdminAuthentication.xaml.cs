using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Notice that a session is reconnecting with administrator credentials; the main window
    /// closes it when the session's viewer closes.
    /// </summary>
    public partial class AdminAuthentication : Window
    {
        private readonly string connectionID;

        public AdminAuthentication(string hostDesc, string connectionId)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            connectionID = connectionId;
            txtMessage.Text = Properties.strings.String_Authenticating + " " + hostDesc;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            RemotePCMainUI.GetInstance.AdminAuthenticationobjectsDict.Remove(connectionID);
        }
    }
}
