/*
 * Edits the Proxy Settings section of RPCSettings.ini. The constructor loads the five values into
 * the fields, Save writes them all back and closes, and Cancel closes without writing.
 */
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The proxy of the "Proxy Settings" section that every web call and web socket uses
    /// (proxytype, proxyip, proxyport, username, password).
    /// </summary>
    public partial class ProxySettings : Window
    {
        /// <summary>
        /// Each Write re-reads and rewrites the file, so one save rewrites it five times.
        /// </summary>
        private readonly IniFile ini = new IniFile("RPCSettings.ini");

        public ProxySettings()
        {
            InitializeComponent();
            string proxyType = ini.Read("proxytype", "Proxy Settings");
            // Any stored value other than "" or "0" ticks the box, but saving always writes "1" or
            // "0".
            UseProxy.IsChecked = proxyType != "" && proxyType != "0";
            ProxyIP.Text = ini.Read("proxyip", "Proxy Settings");
            ProxyPort.Text = ini.Read("proxyport", "Proxy Settings");
            ProxyUserName.Text = ini.Read("username", "Proxy Settings");
            ProxyPassword.Password = ini.Read("password", "Proxy Settings");
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate box is saved as "0".
            ini.Write("proxytype", UseProxy.IsChecked == true ? "1" : "0", "Proxy Settings");
            ini.Write("proxyip", ProxyIP.Text.Trim(), "Proxy Settings");
            ini.Write("proxyport", ProxyPort.Text.Trim(), "Proxy Settings");
            ini.Write("username", ProxyUserName.Text.Trim(), "Proxy Settings");
            // The password is stored as typed, without trimming and in plain text in the file.
            ini.Write("password", ProxyPassword.Password, "Proxy Settings");
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
