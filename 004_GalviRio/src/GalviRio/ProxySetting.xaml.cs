using System.Threading;
using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// The proxy used for the web API and the broker: none, detected, or a given server with
    /// optional credentials. Saved to the ini's Proxy Settings (proxytype 1 detected, 2 given,
    /// empty none); the service is told through its proxy-change event.
    /// </summary>
    public partial class ProxySetting : Window
    {
        const string Section = "Proxy Settings";

        public ProxySetting()
        {
            InitializeComponent();
            string proxyType = ConfigurationIniFile.GetInstance.Read("proxytype", Section);
            tgbtnProxyServer.IsChecked = proxyType == "1" || proxyType == "2";
            rdbtnAutoDetect.IsChecked = proxyType == "1";
            txtProxyServer.Text = ConfigurationIniFile.GetInstance.Read("proxyip", Section);
            txtProxyPort.Text = ConfigurationIniFile.GetInstance.Read("proxyport", Section);
            txtProxyUsername.Text = ConfigurationIniFile.GetInstance.Read("username", Section);
            pwPassword.Password = ConfigurationIniFile.GetInstance.Read("password", Section);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationIniFile ini = ConfigurationIniFile.GetInstance;
            bool useProxy = tgbtnProxyServer.IsChecked == true;
            ini.Write("proxytype", !useProxy ? string.Empty : rdbtnAutoDetect.IsChecked == true ? "1" : "2", Section);
            ini.Write("proxyip", useProxy ? txtProxyServer.Text.Trim() : string.Empty, Section);
            ini.Write("proxyport", useProxy ? txtProxyPort.Text.Trim() : string.Empty, Section);
            ini.Write("username", useProxy ? txtProxyUsername.Text.Trim() : string.Empty, Section);
            ini.Write("password", useProxy ? pwPassword.Password : string.Empty, Section);
            if (EventWaitHandle.TryOpenExisting(PredefinedGlobalEvents.GetInstance.EVENT_PROXY_CHANGE_TO_SERVICE, out EventWaitHandle proxyChanged))
            {
                using (proxyChanged)
                    proxyChanged.Set();
            }
            DialogResult = true;
        }
    }
}
