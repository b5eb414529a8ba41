/*
 * Shows the free-trial days left and handles the Upgrade Now button. After a network check, a
 * "true" DesktopIconClick flag in the Login section of the config file sends the user to the
 * account upgrade page with token, topic and op query parameters plus the product code. Otherwise,
 * or when building that URL throws, the web login page opens instead.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for FreeTrial.xaml
    /// </summary>
    public partial class FreeTrial : UserControl, IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~FreeTrial()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        /// <summary>
        /// dynamicData is shown as given with the localized days text appended directly, and no
        /// space or number formatting is added.
        /// </summary>
        public FreeTrial(string dynamicData)
        {
            // ProcessRenderMode applies to the whole process, so building this control switches
            // every WPF window in the process to software rendering.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            txtFreeTrailDays.Text = dynamicData + Properties.strings.String_Days;
        }

        private void btnUpgradeNow_Click(object sender, RoutedEventArgs e)
        {
            // Stops here when ShowNetWorkErrorWindow returns false, so no browser is opened.
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;

            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    string viewerDat = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    // The Username value under DesktopIconClick is trimmed and used as the section
                    // name, and that section's AT value becomes the topic. The read on the
                    // previous line is discarded.
                    string topicName = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");

                    string urlParameters = string.Empty;

                    // Each name and value is URL-encoded, and the string begins with "token=" with
                    // no "?" or "&" in front. It is appended as-is to the upgrade page URL
                    // returned by GetWebUrl.
                    urlParameters = urlParameters + System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(viewerDat) + "&" + System.Web.HttpUtility.UrlEncode("topic") + "=" + System.Web.HttpUtility.UrlEncode(topicName) + "&" + System.Web.HttpUtility.UrlEncode("op") + "=" + System.Web.HttpUtility.UrlEncode("upgrade") + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AccountUpgradePage) + urlParameters);

                    Log.WriteLogFile("Url [" + SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AccountUpgradePage) + "]");
                }
                else
                {
                    Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                }
            }
            catch (Exception ex)
            {
                // Any failure in reading the config or launching the upgrade URL falls back to
                // opening the login page, and the exception is logged after that.
                Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                Log.WriteLogFile("E @ upgradebutton click [" + ex.ToString() + "]");
            }
        }
    }
}
