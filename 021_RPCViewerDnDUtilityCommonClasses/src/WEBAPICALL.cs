/*
 * Sends one HTTP POST with a per-call timeout and returns the status code, the Location header and
 * the body through ref arguments. Any failure is written to the drag-and-drop log and reported as
 * false.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>Posts to the web API with a timeout in milliseconds.</summary>
    public class WEBAPICALL
    {
        private readonly int timeout;

        public WEBAPICALL(int timeout)
        {
            this.timeout = timeout;
        }

        /// <summary>
        /// Posts postData; response gets the body, responsecode the HTTP status and location the
        /// Location header. Returns false when no response came back.
        /// </summary>
        public bool ExecutePostURL(string url, string postData, string mediaType, ref string response, ref string responsecode, ref string location)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = mediaType;
                request.Timeout = timeout;
                // A null postData is sent as an empty body with ContentLength 0.
                byte[] body = Encoding.UTF8.GetBytes(postData ?? string.Empty);
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                HttpWebResponse httpResponse;
                // Error statuses such as 404 or 500 make GetResponse throw a WebException that
                // carries the response. Taking that response lets a 404 still return true, with
                // responsecode "404" and its body. A failure with no response, such as a timeout
                // or a refused connection, falls through to the outer catch.
                try
                {
                    httpResponse = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse)
                {
                    httpResponse = (HttpWebResponse)ex.Response;
                }
                using (httpResponse)
                using (StreamReader reader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    // The numeric status is passed on as decimal text, so HttpStatusCode.Created
                    // gives "201".
                    responsecode = ((int)httpResponse.StatusCode).ToString();
                    location = httpResponse.Headers["Location"] ?? string.Empty;
                    response = reader.ReadToEnd();
                }
                return true;
            }
            catch (Exception ex)
            {
                // The ref arguments are not cleared here. If reading failed after responsecode or
                // location was set, those keep their new values.
                RPCViewerDnDLog.WriteLogFile("E @ ExecutePostURL : " + ex.Message);
                return false;
            }
        }
    }
}
