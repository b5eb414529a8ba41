using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    /// <summary>
    /// Lower banner of an account that can be upgraded: the account-status text and its action,
    /// which opens the account upgrade page in the browser. It unlocks nothing by itself.
    /// </summary>
    public partial class Upgrade : UserControl, IDisposable
    {
        /// <summary>Holds nothing to release; the main window calls it when it takes the control down.</summary>
        public void Dispose()
        {
        }

        public Upgrade(System.Collections.Generic.List<string> paramsList)
        {
            InitializeComponent();
            // paramsList is the account-status list: description, action text, flag.
            txtDescription.Text = paramsList != null && paramsList.Count > 0 ? paramsList[0] : string.Empty;
            btnUpgrade.Content = paramsList != null && paramsList.Count > 1 && !string.IsNullOrEmpty(paramsList[1]) ? paramsList[1] : "Upgrade Now";
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            OpenAccountUpgradePage();
        }

        /// <summary>
        /// Opens the account upgrade page with the signed-in account's token and topic, or the web
        /// login page when no account is signed in here (as FreeTrial does).
        /// </summary>
        internal static void OpenAccountUpgradePage()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    string viewerDat = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    string topicName = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");
                    string urlParameters = System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(viewerDat) + "&" + System.Web.HttpUtility.UrlEncode("topic") + "=" + System.Web.HttpUtility.UrlEncode(topicName) + "&" + System.Web.HttpUtility.UrlEncode("op") + "=" + System.Web.HttpUtility.UrlEncode("upgrade") + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AccountUpgradePage) + urlParameters);
                }
                else
                {
                    System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OpenAccountUpgradePage [" + ex.ToString() + "]");
            }
        }
    }
}
