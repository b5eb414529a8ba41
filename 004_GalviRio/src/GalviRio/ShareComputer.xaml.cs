using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Shares a computer of the account with other users by email through the ShareHost web API.
    /// </summary>
    public partial class ShareComputer : Window
    {
        private readonly RemoteHostModel hostItem;

        public ShareComputer(RemoteHostModel shareComputerItem)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            hostItem = shareComputerItem;
            txtTitle.Text = Properties.strings.ShareComputer + " - " + hostItem.HostName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmails.Focus();
        }

        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            string[] emails = txtEmails.Text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
            if (emails.Length == 0)
            {
                ShowError(Properties.strings.String_EnterEmailAddress);
                return;
            }
            if (emails.Any(x => !Regex.IsMatch(x, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")))
            {
                ShowError(Properties.strings.String_EnterValidEmail);
                return;
            }
            DialogRequest.Run(this, new[] { btnShare, btnCancel }, txtError, () => ShareHost(string.Join(",", emails)));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowError(string errorMsg)
        {
            txtError.Text = errorMsg;
            txtError.Visibility = Visibility.Visible;
        }

        private bool ShareHost(string emails)
        {
            try
            {
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string postData = "token=" + HttpUtility.UrlEncode(RemotePCMainUI.GetInstance.GetLoggedInToken())
                    + "&proxy_topic=" + HttpUtility.UrlEncode(ConfigurationIniFile.GetInstance.Read(userName, "AT"))
                    + "&mch=" + HttpUtility.UrlEncode(hostItem.MachineID)
                    + "&emails=" + HttpUtility.UrlEncode(emails)
                    + SetupProductTypeMapping.GetInstance.AppendProductCode();
                using (WEBAPI api = new WEBAPI(30000))
                {
                    APIResponse apiResponse = api.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ShareHost), postData);
                    Log.WriteLogFile("ShareComputer : " + hostItem.HostName + " [" + apiResponse.IsSuccess + "] " + apiResponse.response);
                    return apiResponse.IsSuccess && Newtonsoft.Json.Linq.JObject.Parse(apiResponse.response).Value<string>("status") == "OK";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ShareComputer : E @ ShareHost : " + ex.ToString());
            }
            return false;
        }
    }
}
