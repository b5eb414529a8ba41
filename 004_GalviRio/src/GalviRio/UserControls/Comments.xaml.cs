/*
 * Shows comments for one computer and adds new ones through two web API calls. Both calls share a
 * post body of token, proxy topic, machine ID and product code. The constructor takes the main
 * window's first selected host, or an empty model, and starts loading at once. Each network call
 * runs on a background thread and hands its result to the UI through the dispatcher.
 * CallCommentsAPI turns every failure, including exceptions, into an APIResponse that carries a
 * message, so callers only test IsSuccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// The comments of the selected computer: read with the GetComments web API, added with
    /// PostComments. The main window updates or closes it when the host changes or goes away.
    /// </summary>
    public partial class Comments : UserControl, IDisposable
    {
        /// <summary>Holds nothing to release; the main window calls it when it takes the control down.</summary>
        public void Dispose()
        {
        }

        /// <summary>The computer whose comments are shown (the first selected one).</summary>
        public RemoteHostModel hostDetails;

        public Comments()
        {
            InitializeComponent();
            // With nothing selected, an empty host model is used.
            hostDetails = RemotePCMainUI.GetInstance.GetFirstSelectedItem() ?? new RemoteHostModel(false);
            txtHostName.Text = hostDetails.HostName;
            // Loading starts as soon as the control is built.
            LoadComments();
        }

        /// <summary>The host row changed in the list: shows its current details.</summary>
        public void AutoUpdateDescription(RemoteHostModel remoteObj)
        {
            // A null row is ignored and the current host is kept.
            if (remoteObj == null)
                return;
            // The list is not reloaded here. The next load or post uses this host's MachineID,
            // because GetPostData reads hostDetails when it is called.
            hostDetails = remoteObj;
            txtHostName.Text = remoteObj.HostName;
        }

        /// <summary>Leaves the comments for the computer list.</summary>
        public void CloseCommentWindow()
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            CloseCommentWindow();
        }

        /// <summary>
        /// extra is placed between machine_id and the product code, so it must begin with "&amp;",
        /// or be empty.
        /// </summary>
        private string GetPostData(string extra)
        {
            string userName = RemotePCMainUI.GetInstance.GetLoggedInUserName();
            return HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(RemotePCMainUI.GetInstance.GetLoggedInToken()) + "&" +
                   HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(ConfigurationIniFile.GetInstance.Read(userName, "AT")) + "&" +
                   HttpUtility.UrlEncode("machine_id") + "=" + HttpUtility.UrlEncode(hostDetails.MachineID) + extra +
                   SetupProductTypeMapping.GetInstance.AppendProductCode();
        }

        private void LoadComments()
        {
            // The body is built on the UI thread, so it holds the host as it is at this moment.
            string postData = GetPostData(string.Empty);
            new Thread(() =>
            {
                APIResponse apiResponse = CallCommentsAPI(WebUrlEnum.GetComments, postData);
                // On failure an empty list replaces whatever was shown.
                List<string> comments = apiResponse.IsSuccess ? ParseComments(apiResponse.response) : new List<string>();
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    lstComments.ItemsSource = comments;
                    // On success an empty string is passed, which replaces any earlier error text.
                    SingleSignON.ShowText(txtError, apiResponse.IsSuccess ? string.Empty : apiResponse.WebExceptionResponse);
                });
            }) { IsBackground = true }.Start();
        }

        private void btnAddComment_Click(object sender, RoutedEventArgs e)
        {
            string comment = txtNewComment.Text.Trim();
            // A blank comment is ignored without any message.
            if (string.IsNullOrEmpty(comment))
                return;
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            // Disabling the button prevents a second post while one is in flight. Both outcomes
            // re-enable it.
            btnAddComment.IsEnabled = false;
            // The comment text is encoded as UTF-8.
            string postData = GetPostData("&" + HttpUtility.UrlEncode("comment") + "=" + HttpUtility.UrlEncode(comment, System.Text.Encoding.UTF8));
            new Thread(() =>
            {
                APIResponse apiResponse = CallCommentsAPI(WebUrlEnum.PostComments, postData);
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    btnAddComment.IsEnabled = true;
                    if (apiResponse.IsSuccess)
                    {
                        txtNewComment.Clear();
                        // The new comment appears only after the fresh GetComments reply arrives.
                        LoadComments();
                    }
                    else
                    {
                        SingleSignON.ShowText(txtError, apiResponse.WebExceptionResponse);
                    }
                });
            }) { IsBackground = true }.Start();
        }

        private static APIResponse CallCommentsAPI(WebUrlEnum api, string postData)
        {
            try
            {
                using (WEBAPI objWebAPI = new WEBAPI(30000))
                {
                    APIResponse apiResponse = objWebAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(api), postData, false, RemotePCMainUI.SubscribeBy.Comments);
                    // A failure without server text gets the generic product-named message, so
                    // callers always have something to show.
                    if (!apiResponse.IsSuccess && string.IsNullOrEmpty(apiResponse.WebExceptionResponse))
                        apiResponse.WebExceptionResponse = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                    return apiResponse;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Comments : E @ " + api + " : " + ex.ToString());
                // Exceptions produce the same generic message as an empty failure.
                return new APIResponse { IsSuccess = false, WebExceptionResponse = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name) };
            }
        }

        /// <summary>
        /// One line per comment of the reply's "message" list; an object comment shows its values
        /// (author, date, text) joined.
        /// </summary>
        private static List<string> ParseComments(string response)
        {
            try
            {
                JToken reply = JToken.Parse(response);
                // Accepts several reply shapes. An object root uses "message", or failing that
                // "comments", and an array root is used as is. Both {"message":[...]} and
                // {"message":{"comments":[...]}} reach an array.
                JToken list = reply is JObject obj ? (obj["message"] ?? obj["comments"]) : reply;
                if (list is JObject inner)
                    list = inner["comments"] ?? inner;
                if (list is JArray array)
                {
                    // Object items join their non-empty values in property order, so
                    // {"author":"A","date":"","text":"hi"} shows "A - hi". Other items show as
                    // their token text.
                    return array.Select(item => item is JObject o
                        ? string.Join(" - ", o.Properties().Select(p => p.Value.ToString()).Where(v => !string.IsNullOrEmpty(v)))
                        : item.ToString()).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Comments : E @ ParseComments : " + ex.ToString());
            }
            // A parse error or a reply of any other shape gives an empty list.
            return new List<string>();
        }
    }
}
