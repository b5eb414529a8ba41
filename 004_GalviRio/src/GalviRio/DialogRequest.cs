using System;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;

namespace GalviRio
{
    /// <summary>
    /// The OK flow of the host and group dialogs (GroupOperations, ShareComputer, MoveHost,
    /// HostOperations): the web request runs on an STA thread while the buttons are disabled and
    /// the wait cursor shows. PostAccountRequest is the web call of these dialogs and of ManageShareComputer.
    /// </summary>
    internal static class DialogRequest
    {
        /// <summary>
        /// Runs request; when it succeeded (or closeOnFailure is set), onClose gets its result and
        /// the dialog closes with it as DialogResult. Else txtError shows the error and the buttons
        /// are enabled again.
        /// </summary>
        internal static void Run(Window dialog, UIElement[] buttons, TextBlock txtError, Func<bool> request, Action<bool> onClose = null, bool closeOnFailure = false)
        {
            foreach (UIElement button in buttons)
                button.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
            Thread requestThread = new Thread(() =>
            {
                bool isDone = request();
                dialog.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                    if (isDone || closeOnFailure)
                    {
                        onClose?.Invoke(isDone);
                        dialog.DialogResult = isDone;
                        dialog.Close();
                    }
                    else
                    {
                        txtError.Text = Properties.strings.String_UnableToError;
                        txtError.Visibility = Visibility.Visible;
                        foreach (UIElement button in buttons)
                            button.IsEnabled = true;
                    }
                });
            });
            requestThread.SetApartmentState(ApartmentState.STA);
            requestThread.Start();
        }

        /// <summary>
        /// Posts the signed-in account's token and proxy topic, then extraData and the product code,
        /// to url; true when the web answers with status OK. response is the raw answer, reply the
        /// parsed one (null when the call failed); logText heads the log line.
        /// </summary>
        internal static bool PostAccountRequest(WebUrlEnum url, string extraData, string logText, out string response, out JObject reply)
        {
            reply = null;
            string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string postData = "token=" + HttpUtility.UrlEncode(RemotePCMainUI.GetInstance.GetLoggedInToken())
                + "&proxy_topic=" + HttpUtility.UrlEncode(ConfigurationIniFile.GetInstance.Read(userName, "AT"))
                + extraData
                + SetupProductTypeMapping.GetInstance.AppendProductCode();
            using (WEBAPI api = new WEBAPI(30000))
            {
                APIResponse apiResponse = api.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(url), postData);
                response = apiResponse.response;
                Log.WriteLogFile(logText + " [" + apiResponse.IsSuccess + "] " + response);
                if (!apiResponse.IsSuccess)
                    return false;
                reply = JObject.Parse(response);
                return reply.Value<string>("status") == "OK";
            }
        }
    }
}
