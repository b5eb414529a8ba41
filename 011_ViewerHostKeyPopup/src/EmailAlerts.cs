/*
 * Sends the restart alert as a form-encoded POST built from the host's access and proxy tokens in
 * RPCSettings.ini, the computer name and the viewer's proxy topic. The call reports success only
 * for HTTP 200. The response body, or the exception message, is returned through the ref
 * parameter.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Asks the web service to mail the account owner about a computer event, with the host's tokens from RPCSettings.ini.
    /// </summary>
    public class EmailAlerts
    {
        public bool RestartComputer(string computerName, string viewer_pt, ref string response)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            // The tokens live in a section named after the user stored in [RegSettings]. A missing
            // user or key yields empty strings, which are still sent.
            string winUser = ini.Read("Username", "RegSettings");
            string sPostData = "token=" + HttpUtility.UrlEncode(ini.Read("HostAT", winUser))
                             + "&proxy_topic=" + HttpUtility.UrlEncode(ini.Read("HostPT", winUser))
                             + "&computer_name=" + HttpUtility.UrlEncode(computerName, Encoding.UTF8)
                             + "&viewer_pt=" + HttpUtility.UrlEncode(viewer_pt);
            try
            {
                // Sets the TLS versions for the whole process, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(APIURLS.GetUrl(WebUrlEnum.RestartComputerEmailAlerts));
                req.Method = "POST";
                // The timeout is 12 seconds. When it expires, a WebException is thrown and handled
                // in the catch below.
                req.Timeout = 12000;
                req.ContentType = "application/x-www-form-urlencoded";
                req.UserAgent = "CalvaBex Windows:" + App.Version;
                // ASCII is enough here because UrlEncode output contains only ASCII. The computer
                // name's UTF-8 bytes arrive as percent escapes.
                byte[] body = Encoding.ASCII.GetBytes(sPostData);
                req.ContentLength = body.Length;
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (HttpWebResponse webresponse = (HttpWebResponse)req.GetResponse())
                using (StreamReader reader = new StreamReader(webresponse.GetResponseStream()))
                {
                    response = reader.ReadToEnd();
                    // Any other success code returns false. HTTP errors such as 4xx or 5xx make
                    // GetResponse throw, so they end up in the catch with the error message.
                    return webresponse.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                response = ex.Message;
                return false;
            }
        }
    }
}
