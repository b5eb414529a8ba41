using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;

namespace GalviRio
{
    /// <summary>
    /// Keeps per-instance state only: the timeout, the User-Agent prefix, and an HttpClient and URL
    /// that AssignHeadersAndUrl sets. Requests go through ServicePointManager and
    /// WebRequest.Create, so the certificate callback and TLS choice made by one call also hold for
    /// calls on every other instance.
    /// </summary>
    public class WEBAPI : IDisposable
    {
        /// <summary>
        /// The User-Agent prefix. Each request method appends the ProductVersion value read from
        /// "General Settings" directly after the colon, with no space, so an empty setting leaves
        /// only the prefix.
        /// </summary>
        private string AGENT = "RemotePC Windows:";
        /// <summary>
        /// Passed to HttpWebRequest.Timeout, in milliseconds. The constructor always overwrites
        /// this initializer, so an instance made with no argument waits 30000 ms, not 12000.
        /// </summary>
        public int HTTPTimeOut = 12000; // in milliseconds
        /// <summary>
        /// Replaced by each AssignHeadersAndUrl call, which also sets _url. The request methods
        /// below build their own HttpWebRequest rather than going through this client.
        /// </summary>
        private HttpClient _client;
        private string _url;

        #region constructor/destructor

        /// <summary>
        /// The optional argument sets the per-request timeout in milliseconds: new WEBAPI(5000)
        /// gives a five-second limit on each synchronous request the instance makes.
        /// </summary>
        public WEBAPI(int timeout = 30000)
        {
            // default 30 seconds in milliseconds
            HTTPTimeOut = timeout;
        }

        #region destructor

        /// <summary>
        /// The finalizer passes false so that Dispose(bool) can tell a GC-driven call from an
        /// explicit Dispose.
        /// </summary>
        ~WEBAPI()
        {
            Dispose(false);
        }

        private bool disposedValue; // To detect redundant calls
        /// <summary>
        /// The only work is setting disposedValue, so a second call, from either path, does nothing
        /// more. No field is released or nulled here, and the instance can still send requests
        /// after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs the same Dispose(bool) path and then removes the object from the finalization
        /// queue, so the finalizer does not run a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        #region methods

        /// <summary>
        /// Sends postData as a UTF-8 form body and returns an APIResponse. IsSuccess is true only
        /// for a 200 reply, and response then holds the body text. When a WebException occurs,
        /// HandleWebException fills the failure text and accountStatus, and it may resend through a
        /// nested ExecutePostURL call. Other exceptions return ex.Message as WebExceptionResponse.
        /// bchecklocalproxy has no effect on the request itself; it is only passed along to the
        /// retry.
        /// </summary>
        public APIResponse ExecutePostURL(string url, string postData, bool bchecklocalproxy = false, RemotePCMainUI.SubscribeBy subscribeBy = RemotePCMainUI.SubscribeBy.Deafult)
        {
            // Retry counter handed by reference to HandleWebException. It starts at zero in every
            // call, including the nested call a proxy retry makes.
            int nretrycount = 0;
            bool result = false;
            string response = string.Empty;
            string webAPIException = string.Empty;
            string accountStatus = string.Empty;

            try
            {
                #region SSL validation

                // Process-wide setting: it limits every later ServicePointManager connection to
                // TLS 1.2, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Certificate check. Error reports always use the strict lambda, which accepts a
                // certificate only when there are no SSL policy errors. For other callers, a "cv"
                // setting that is missing, empty or "1" picks
                // CommonMethods.ValidateServerCertificate, and any other value picks the strict
                // lambda.
                if (subscribeBy != RemotePCMainUI.SubscribeBy.SendErrorReport)
                {
                    string cv = ConfigurationIniFile.GetInstance.Read("cv", "General Settings");
                    if (string.IsNullOrEmpty(cv) || cv == "1")
                    {
                        ServicePointManager.ServerCertificateValidationCallback = CommonMethods.ValidateServerCertificate;
                    }
                    else
                    {
                        ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
                    }
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
                }

                #endregion SSL validation

                // The cast holds for http and https URLs. A malformed URL throws here and ends in
                // the general catch, which returns the exception's message.
                var urlRequest = (HttpWebRequest)WebRequest.Create(url);
                urlRequest.Timeout = HTTPTimeOut;
                urlRequest.Method = "POST";

                // GetProxyCredentials may leave both strings empty, and a NetworkCredential with
                // an empty name and password is still attached. The default proxy object from the
                // request is reused, with only its Credentials replaced.
                if (CommonMethods.GetInstance.IsProxyEnabled())
                {
                    string Proxy_Uname = string.Empty;
                    string Proxy_password = string.Empty;
                    GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                    IWebProxy proxy = urlRequest.Proxy;
                    proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                    urlRequest.Proxy = proxy;
                }

                Log.WriteLogFile("url [" + url + "]");
                // ContentLength must be the UTF-8 byte count, not the character count. For example
                // "n=é" is 3 characters but 4 bytes, so data.Length gives 4.
                byte[] data = Encoding.UTF8.GetBytes(postData);
                string sProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                urlRequest.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                urlRequest.ContentLength = data.Length;
                urlRequest.UserAgent = AGENT + sProductVersion;

                // Only SMDID creation calls carry cookies. Each value that is not empty is added
                // as "NAME=value; ", and the header is set only when at least one was added.
                if (subscribeBy == RemotePCMainUI.SubscribeBy.SMDIDCreation)
                {
                    string BROWSERAUTHTOKEN = "<BROWSER_AUTH_TOKEN>";
                    string JSESSIONID = "<JSESSIONID>";

                    StringBuilder cookieBuilder = new StringBuilder();
                    if (!string.IsNullOrEmpty(BROWSERAUTHTOKEN))
                    {
                        cookieBuilder.Append("BROWSERAUTHTOKEN=" + BROWSERAUTHTOKEN + "; ");
                    }
                    if (!string.IsNullOrEmpty(JSESSIONID))
                    {
                        cookieBuilder.Append("JSESSIONID=" + JSESSIONID + "; ");
                    }

                    if (cookieBuilder.Length > 0)
                    {
                        // Trailing spaces and semicolons are trimmed, so "BROWSERAUTHTOKEN=x;
                        // JSESSIONID=y; " becomes "BROWSERAUTHTOKEN=x; JSESSIONID=y".
                        urlRequest.Headers["Cookie"] = cookieBuilder.ToString().TrimEnd(' ', ';');
                    }
                }

                //Cancel the web API request if Auth process getting cancelled.
                if (RemotePCMainUI.GetInstance.cancellationTokenSource == null)
                    RemotePCMainUI.GetInstance.cancellationTokenSource = new CancellationTokenSource();

                // The token source on the RemotePCMainUI singleton is created on first use and
                // shared across calls. Cancelling it aborts this request, so GetRequestStream or
                // GetResponse throws a WebException, which HandleWebException then handles like
                // any other network failure.
                RemotePCMainUI.GetInstance.cancellationTokenSource.Token.Register(() =>
                {
                    urlRequest.Abort();
                });

                // The body must be written in full before GetResponse, because the request was
                // declared with ContentLength equal to data.Length. Writing fewer bytes makes the
                // request fail.
                using (Stream stream = urlRequest.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                // GetResponse throws a WebException for error statuses such as 4xx and 5xx. The
                // else branch below is reached only for other non-200 replies, such as 201 or 204.
                using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
                {
                    if (urlResponse != null && urlResponse.StatusCode == HttpStatusCode.OK)
                    {
                        result = true;
                        using (var resultReader = new StreamReader(urlResponse.GetResponseStream()))
                        {
                            response = resultReader.ReadToEnd();
                        }
                    }
                    else
                    {
                        // The unable-to-connect text is formatted with ProductInfo.Name and
                        // returned at once with IsSuccess still false. WebExceptionResponse and
                        // accountStatus are empty on this path.
                        response = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                        return new APIResponse { IsSuccess = result, response = response, WebExceptionResponse = webAPIException, accountStatus = accountStatus };
                    }
                }
            }
            catch (WebException webEx)
            {
                // The locals are passed by reference, so the final return below reports whatever
                // HandleWebException left in them, including the result of a nested retry.
                HandleWebException(webEx, subscribeBy, ref nretrycount,
                                                ref webAPIException,
                                                ref accountStatus,
                                                ref response,
                                                ref result,
                                                ref url,
                                                ref postData,
                                                ref bchecklocalproxy);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ExecutePostURL " + ex?.ToString());
                // For non-network failures, such as a bad URL or a configuration read error, the
                // exception text goes into WebExceptionResponse, and response keeps whatever it
                // held before the throw.
                return new APIResponse { IsSuccess = result, response = response, WebExceptionResponse = ex.Message, accountStatus = accountStatus };
            }
            return new APIResponse { IsSuccess = result, response = response, WebExceptionResponse = webAPIException, accountStatus = accountStatus };
        }

        /// <summary>
        /// Fills the caller's failure fields from a WebException. A 407 from a proxy is handled
        /// here, and any other failure goes to ParseWebException. A connection failure also wipes
        /// the "Proxy Settings" section and replaces the text with a localized message. The only
        /// time it returns early is after a nested retry, which leaves that call's results in the
        /// ref parameters as they are.
        /// </summary>
        private void HandleWebException(WebException webEx, RemotePCMainUI.SubscribeBy subscribeBy, ref int nRetryCount,
                                         ref string webAPIException, ref string accountStatus, ref string response,
                                         ref bool result, ref string url,
                                         ref string postData, ref bool bchecklocalproxy)
        {
            // Read once and used only for the 407 branch. Only the exact value "1" counts as an
            // automated local proxy.
            string automatedProxyEnabled = ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings");
            var res = webEx.Response as HttpWebResponse;
            // A 407 comes with a response object. Connection failures and timeouts have none, so
            // they go to the else branch and ParseWebException.
            if (res != null && res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                if (automatedProxyEnabled == "1")
                {
                    // The counter belongs to the ExecutePostURL call that raised this exception
                    // and goes up before the nested call. Once it is 1 or more, the
                    // wrong-credentials message is returned instead of opening the dialog again.
                    if (nRetryCount < 1)
                    {
                        // The stored proxy username and password are blanked before the dialog
                        // opens, so the next GetProxyCredentials call does not send the values the
                        // proxy just refused.
                        ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                        ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                        if (CommonMethods.GetInstance.LaunchProxyAuthDialogWindow())
                        {
                            nRetryCount++;
                            Cursor curCursor = Cursors.Wait;
                            // The wait cursor is set through the WPF dispatcher because this code
                            // may run off the UI thread. When Application.Current is null, nothing
                            // happens. The cursor is not cleared again here.
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                System.Windows.Input.Mouse.OverrideCursor = curCursor;
                            });
                            // The retry is a full new ExecutePostURL call. Its four result fields
                            // are copied into the caller's refs, and the return skips the
                            // connection-error rewrite and logging below.
                            APIResponse apiRespon = ExecutePostURL(url, postData, bchecklocalproxy, subscribeBy);
                            webAPIException = apiRespon.WebExceptionResponse;
                            accountStatus = apiRespon.accountStatus;
                            response = apiRespon.response;
                            result = apiRespon.IsSuccess;
                            return;
                        }
                        else
                        {
                            // When the user declines the dialog, proxytype is cleared and the
                            // failure text is left empty, so the caller gets IsSuccess false with
                            // no message.
                            ConfigurationIniFile.GetInstance.Write("proxytype", "", "Proxy Settings");
                            Log.WriteLogFile("User system behind local proxy, user not ready to give credentials, so post api failed");
                        }
                    }
                    else
                    {
                        webAPIException = strings.Strings_WrongProxyCredentials;
                    }
                }
                else
                {
                    // Without an automated local proxy, a 407 gets this fixed English text and is
                    // not retried.
                    webAPIException = "Proxy Authentication Required";
                }
            }
            else
            {
                // Parse other WebExceptions
                var webExceptionResponse = ParseWebException(webEx, subscribeBy);
                // accountStatus comes from the first entry of the JSON errors array when the
                // server sent one.
                webAPIException = webExceptionResponse.webExecption;
                accountStatus = webExceptionResponse.accountStatus;
            }

            // The search ignores case and matches anywhere in the text, so a parsed message that
            // contains this phrase also deletes the whole "Proxy Settings" section and becomes the
            // localized unable-to-connect message.
            if (!string.IsNullOrEmpty(webAPIException) && webAPIException.IndexOf("Unable to connect to the remote server", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                ConfigurationIniFile.GetInstance.DeleteSection("Proxy Settings");
                webAPIException = string.Format(strings.String_UnableToConnectRPCServer, ProductInfo.Name);
            }

            Log.WriteLogFile("webAPIException @ ExecutePostURL " + webAPIException);
        }

        /// <summary>
        /// A GET, or a DELETE for SMDID deletion, whose result is judged from the body text. Some
        /// fixed server strings map to fixed responses with IsSuccess false, and any other
        /// non-empty body comes back as-is with IsSuccess true. A 407 behind an automated local
        /// proxy loops back once after the credentials dialog. Every other path ends the loop after
        /// one pass.
        /// </summary>
        public APIResponse ExecuteGetUrl(string sUrl, string postData, RemotePCMainUI.SubscribeBy subscribeBy = RemotePCMainUI.SubscribeBy.Deafult)
        {
            int nretrycount = 0;
            string response = string.Empty;
            string webAPIExecption = string.Empty;
            string accountStatus = string.Empty;
            bool result = false;

            // The only way back to the top is the continue after a confirmed proxy dialog. Every
            // other path, including success, reaches the break at the end of the body.
            while (true) // Retry loop for proxy auth
            {
                try
                {
                    #region SSL validation

                    // Same setup as ExecutePostURL. It is repeated on each pass because other
                    // calls in the process may have changed the global callback in the meantime.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    if (subscribeBy != RemotePCMainUI.SubscribeBy.SendErrorReport)
                    {
                        string cv = ConfigurationIniFile.GetInstance.Read("cv", "General Settings");
                        if (string.IsNullOrEmpty(cv) || cv == "1")
                        {
                            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CommonMethods.ValidateServerCertificate);
                        }
                        else
                        {
                            ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
                        }
                    }
                    else
                    {
                        ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
                    }

                    #endregion SSL validation

                    HttpWebRequest urlRequest = null;
                    if (!string.IsNullOrEmpty(postData))
                    {
                        urlRequest = (HttpWebRequest)WebRequest.Create(sUrl + "?" + postData);
                    }
                    else
                    {
                        urlRequest = (HttpWebRequest)WebRequest.Create(sUrl);
                    }

                    string sProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                    urlRequest.Timeout = HTTPTimeOut;
                    urlRequest.Method = "GET";

                    // The HTTP method is chosen by caller: SMDIDDeletion sends DELETE to the same
                    // URL, with the query string built as above.
                    if (subscribeBy == RemotePCMainUI.SubscribeBy.SMDIDDeletion)
                    {
                        urlRequest.Method = "DELETE";
                    }

                    // The form content type is sent even though no body is written.
                    urlRequest.ContentType = "application/x-www-form-urlencoded";
                    urlRequest.UserAgent = AGENT + sProductVersion;

                    if (CommonMethods.GetInstance.IsProxyEnabled())
                    {
                        string Proxy_Uname = string.Empty;
                        string Proxy_password = string.Empty;
                        GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                        IWebProxy proxy = urlRequest.Proxy;
                        proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                        urlRequest.Proxy = proxy;
                    }

                    // The same cookie rules as in ExecutePostURL, but here only for SMDID
                    // deletion.
                    if (subscribeBy == RemotePCMainUI.SubscribeBy.SMDIDDeletion)
                    {
                        string BROWSERAUTHTOKEN = "<BROWSER_AUTH_TOKEN>";
                        string JSESSIONID = "<JSESSIONID>";

                        StringBuilder cookieBuilder = new StringBuilder();

                        if (!string.IsNullOrEmpty(BROWSERAUTHTOKEN))
                        {
                            cookieBuilder.Append("BROWSERAUTHTOKEN=" + BROWSERAUTHTOKEN + "; ");
                        }

                        if (!string.IsNullOrEmpty(JSESSIONID))
                        {
                            cookieBuilder.Append("JSESSIONID=" + JSESSIONID + "; ");
                        }

                        if (cookieBuilder.Length > 0)
                        {
                            urlRequest.Headers["Cookie"] = cookieBuilder.ToString().TrimEnd(' ', ';');
                        }
                    }

                    // As in ExecutePostURL, error statuses throw into the WebException catch, so
                    // the else below covers only other success codes.
                    using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
                    {
                        if (urlResponse != null && urlResponse.StatusCode == HttpStatusCode.OK)
                        {
                            using (var resultReader = new StreamReader(urlResponse.GetResponseStream()))
                            {
                                string strResult = resultReader.ReadToEnd();
                                // A 200 reply with an empty body leaves response empty and
                                // IsSuccess false, with no error text.
                                if (!string.IsNullOrEmpty(strResult))
                                {
                                    // The token-not-found check is a substring match against
                                    // either the English text or the localized string. The two
                                    // later checks need an exact match. The token-authenticated
                                    // body maps to "SUCCESS" and the cancelled-user body to
                                    // "canceled user", both with result false, so callers must
                                    // test response as well as IsSuccess.
                                    if (strResult.Contains("Error: No such Active Token Found") || strResult.Contains(strings.Strings_NoTokenFound))
                                    {
                                        response = strings.Strings_NoTokenFound;
                                        result = false;
                                    }
                                    else if (strResult == "Success: Token Authenticated")
                                    {
                                        response = "SUCCESS";
                                        result = false;
                                    }
                                    else if (strResult == "Error: Canceled User")
                                    {
                                        response = "canceled user";
                                        result = false;
                                    }
                                    else
                                    {
                                        // Any other non-empty body is the payload itself, and this
                                        // is the only branch in this method that sets IsSuccess
                                        // true.
                                        response = strResult;
                                        result = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            response = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                            result = false;
                        }
                    }
                }
                catch (WebException webEx)
                {
                    // The behaviour splits on the automated local proxy setting read at this
                    // moment. Only the exact value "1" allows the credentials dialog and a retry.
                    if (ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1")
                    {
                        var res = webEx.Response as HttpWebResponse;
                        if (res != null && res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            // nretrycount lives outside the loop, so across passes of the same
                            // call the dialog can open at most once. A second 407 gives the
                            // wrong-credentials text.
                            if (nretrycount < 1)
                            {
                                ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                                ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                                if (CommonMethods.GetInstance.LaunchProxyAuthDialogWindow())
                                {
                                    nretrycount++;
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                                    });
                                    // The next pass rebuilds the request from scratch and reads
                                    // the credentials again through GetProxyCredentials, so values
                                    // saved by the dialog are used.
                                    continue;
                                }
                                else
                                {
                                    // Clearing proxytype on refusal means that, without the
                                    // automated setting, GetProxyCredentials no longer fills the
                                    // username or password.
                                    ConfigurationIniFile.GetInstance.Write("proxytype", "", "Proxy Settings");
                                    Log.WriteLogFile("User system behind local proxy, user not ready to give credentials, so get api failed");
                                }
                            }
                            else
                            {
                                webAPIExecption = strings.Strings_WrongProxyCredentials;
                            }
                        }
                        else
                        {
                            // Any non-407 failure goes through the JSON error parsing, which
                            // yields both the text and the account status.
                            var webExceptionResponse = ParseWebException(webEx, subscribeBy);
                            webAPIExecption = webExceptionResponse.webExecption;
                            accountStatus = webExceptionResponse.accountStatus;
                        }
                    }
                    else
                    {
                        // Without automation, a 407 gets fixed English text and no retry. Every
                        // other failure is parsed the same way as in the automated branch.
                        var res = webEx.Response as HttpWebResponse;
                        if (res != null && res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            webAPIExecption = "Proxy Authentication Required";

                        }
                        else
                        {
                            var webExceptionResponse = ParseWebException(webEx, subscribeBy);
                            webAPIExecption = webExceptionResponse.webExecption;
                            accountStatus = webExceptionResponse.accountStatus;
                        }
                    }
                    // Every WebException path that does not continue ends with IsSuccess false,
                    // even when the parsed text is empty.
                    result = false;
                }
                catch (Exception ex)
                {
                    // General failures keep the exception message for the caller and log the full
                    // exception text, including the stack.
                    Log.WriteLogFile("Exception @ ExecuteGetUrl " + ex.ToString());
                    webAPIExecption = ex.Message;
                    result = false;
                }
                break; // Exit loop after processing response
            }
            // accountStatus stays empty unless ParseWebException set it from a JSON error body.
            return new APIResponse { IsSuccess = result, response = response, WebExceptionResponse = webAPIExecption, accountStatus = accountStatus };
        }

        /// <summary>
        /// Older form that reports through ref parameters. On a non-200 status it returns
        /// String_UnableConnectRemotePCServerTry with ProductInfo.Name filled in.
        /// </summary>
        public bool ExecuteGetUrl_old(string sUrl, string postData, ref string response, ref string webAPIExecption, ref string accountStatus, RemotePCMainUI.SubscribeBy subscribeBy = RemotePCMainUI.SubscribeBy.Deafult)
        {
            // Results are returned straight from inside the loop, and the only outputs are the ref
            // strings. The loop repeats only through continue after a confirmed proxy dialog,
            // which a counter outside the loop limits to one.
            int nretrycount = 0;
            while (true)
            {
                try
                {
                    #region SSL validation

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    if (subscribeBy != RemotePCMainUI.SubscribeBy.SendErrorReport)
                    {
                        string cv = ConfigurationIniFile.GetInstance.Read("cv", "General Settings");
                        if (string.IsNullOrEmpty(cv) || cv == "1")
                        {
                            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CommonMethods.ValidateServerCertificate);
                        }
                        else
                        {
                            ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
                        }
                    }
                    else
                    {
                        ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
                    }

                    #endregion SSL validation

                    HttpWebRequest urlRequest = null;
                    // The query string is joined raw, as in ExecuteGetUrl, so postData must
                    // already be encoded.
                    if (!string.IsNullOrEmpty(postData))
                    {
                        urlRequest = (HttpWebRequest)WebRequest.Create(sUrl + "?" + postData);
                    }
                    else
                    {
                        urlRequest = (HttpWebRequest)WebRequest.Create(sUrl);
                    }

                    string sProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                    urlRequest.Timeout = HTTPTimeOut;
                    urlRequest.Method = "GET";
                    urlRequest.ContentType = "application/x-www-form-urlencoded";
                    urlRequest.UserAgent = AGENT + sProductVersion;

                    // Credentials are added the same way as in ExecuteGetUrl. This form sends no
                    // cookies and always uses GET.
                    if (CommonMethods.GetInstance.IsProxyEnabled())
                    {
                        string Proxy_Uname = string.Empty;
                        string Proxy_password = string.Empty;
                        GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                        IWebProxy proxy = urlRequest.Proxy;
                        proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                        urlRequest.Proxy = proxy;
                    }

                    string outputResult = string.Empty;
                    using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
                    {
                        if (urlResponse != null && urlResponse.StatusCode == HttpStatusCode.OK)
                        {
                            // The whole body is read as one string. The response is released when
                            // the using block ends.
                            outputResult = (new StreamReader(urlResponse.GetResponseStream())).ReadToEnd();
                            // A 200 with an empty body takes none of these returns. Control falls
                            // out of the using and the try and hits the break, so the method
                            // returns false without touching response.
                            if (!string.IsNullOrEmpty(outputResult))
                            {
                                // The same mapping as in ExecuteGetUrl: only an unmatched
                                // non-empty body returns true, and the three known strings return
                                // false with a fixed response.
                                if (outputResult.Contains("Error: No such Active Token Found") || outputResult.Contains(strings.Strings_NoTokenFound))
                                {
                                    response = strings.Strings_NoTokenFound;
                                    return false;
                                }
                                else if (outputResult == "Success: Token Authenticated")
                                {
                                    response = "SUCCESS";
                                    return false;
                                }
                                else if (outputResult == "Error: Canceled User")
                                {
                                    response = "canceled user";
                                    return false;
                                }
                                else
                                {
                                    response = outputResult;
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            // Reached for success codes other than 200. The formatted
                            // unable-to-connect text goes into response, not into webAPIExecption.
                            response = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                            return false;
                        }
                    }
                }
                catch (WebException webEx)
                {
                    if (webEx != null)
                    {
                        // The proxy handling matches ExecuteGetUrl: with automation, one dialog
                        // and a retry through continue; without it, a 407 gets fixed text; any
                        // other failure is parsed into webAPIExecption and accountStatus.
                        if (ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1")
                        {
                            var resonse = webEx.Response as HttpWebResponse;
                            if (resonse != null && resonse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                            {
                                if (nretrycount < 1)
                                {
                                    ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                                    ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                                    if (CommonMethods.GetInstance.LaunchProxyAuthDialogWindow())
                                    {
                                        nretrycount++;
                                        Application.Current?.Dispatcher.Invoke(() =>
                                        {
                                            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                                        });
                                        continue;
                                    }
                                    else
                                    {
                                        ConfigurationIniFile.GetInstance.Write("proxytype", "", "Proxy Settings");
                                        Log.WriteLogFile("User system behind local proxy, user not ready to give credentials, so get api failed");
                                    }
                                }
                                else
                                {
                                    webAPIExecption = strings.Strings_WrongProxyCredentials;
                                }
                            }
                            else
                            {
                                var webExceptionResponse = ParseWebException(webEx, subscribeBy);
                                webAPIExecption = webExceptionResponse.webExecption;
                                accountStatus = webExceptionResponse.accountStatus;
                            }
                        }
                        else
                        {
                            var resonse = webEx.Response as HttpWebResponse;
                            if (resonse != null && resonse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                            {
                                webAPIExecption = "Proxy Authentication Required";
                            }
                            else
                            {
                                var webExceptionResponse = ParseWebException(webEx, subscribeBy);
                                webAPIExecption = webExceptionResponse.webExecption;
                                accountStatus = webExceptionResponse.accountStatus;
                            }
                        }
                    }
                    // Every WebException that is not retried ends here with false. The refs carry
                    // any text that was set.
                    return false;
                }
                catch (Exception ex)
                {
                    // Here the refs are left as they were and only the log records the exception,
                    // so a caller sees false with possibly empty error text.
                    Log.WriteLogFile("Exception @ ExecuteGetUrl " + ex.ToString());
                    return false;
                }
                break;
            }
            return false;
        }

        /// <summary>
        /// A GET that succeeds only when the reply is 200 and declares a JSON content type. It
        /// sends the URL as given, with no query joined, and sets no SSL callback or TLS protocol,
        /// so it uses whatever ServicePointManager values earlier calls left. Failures fill
        /// WebExceptionResponse and accountStatus as in ExecuteGetUrl. One difference: when the
        /// proxy is not automated, a 407 goes to ParseWebException instead of getting fixed text.
        /// </summary>
        public APIResponse ExecuteGetURLWithoutURLEncoded(string url, RemotePCMainUI.SubscribeBy subscribeBy = RemotePCMainUI.SubscribeBy.Deafult)
        {
            int nRetryCount = 0;
            string response = string.Empty;
            string webAPIException = string.Empty;
            string accountStatus = string.Empty;
            bool result = false;

            while (true) // Retry loop for proxy auth
            {
                try
                {
                    string sProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                    // No ContentType is set because no body is sent.
                    HttpWebRequest urlRequest = (HttpWebRequest)WebRequest.Create(url);

                    urlRequest.Timeout = HTTPTimeOut;
                    urlRequest.Method = "GET";
                    urlRequest.UserAgent = AGENT + sProductVersion;

                    if (CommonMethods.GetInstance.IsProxyEnabled())
                    {
                        string Proxy_Uname = string.Empty;
                        string Proxy_password = string.Empty;
                        GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                        IWebProxy proxy = urlRequest.Proxy;
                        proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                        urlRequest.Proxy = proxy;
                    }

                    using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
                    {
                        if (urlResponse != null)
                        {
                            // The test checks for a substring, so "application/json;
                            // charset=utf-8" passes, as does a value written with spaces around
                            // the slash. A "text/html" reply does not.
                            string strcontentType = urlResponse.ContentType.ToString();
                            bool jsonData;
                            if (strcontentType.Contains("application / json") || strcontentType.Contains("application/json"))
                                jsonData = true;
                            else
                                jsonData = false;

                            // A 200 with a non-JSON type is treated as failure. The body is not
                            // read, and only StatusDescription is logged, so response stays empty
                            // and WebExceptionResponse stays empty too.
                            if (urlResponse.StatusCode == HttpStatusCode.OK && jsonData)
                            {
                                using (StreamReader str = new StreamReader(urlResponse.GetResponseStream()))
                                {
                                    response = str.ReadToEnd();
                                }
                                result = true;
                            }
                            else
                            {
                                Log.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                                result = false;
                            }
                        }
                        else
                        {
                            // Branch for a null response object. It is logged with the URL and
                            // yields IsSuccess false.
                            Log.WriteLogFile(url + " urlResponse is Empty urlResponse= [" + urlResponse + "]");
                            result = false;
                        }
                    }
                }
                catch (WebException webEx)
                {
                    // The same one-time credentials dialog and retry as in ExecuteGetUrl, with its
                    // own counter.
                    if (ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1")
                    {
                        var res = webEx.Response as HttpWebResponse;
                        if (res != null && res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            if (nRetryCount < 1)
                            {
                                ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                                ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                                if (CommonMethods.GetInstance.LaunchProxyAuthDialogWindow())
                                {
                                    nRetryCount++;
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                                    });
                                    continue;
                                }
                                else
                                {
                                    ConfigurationIniFile.GetInstance.Write("proxytype", "", "Proxy Settings");
                                    Log.WriteLogFile("User system behind local proxy, user not ready to give credentials, so get api without encode failed");
                                }
                            }
                            else
                            {
                                webAPIException = strings.Strings_WrongProxyCredentials;
                            }
                        }
                        else
                        {
                            var webExceptionResponse = ParseWebException(webEx, subscribeBy);
                            webAPIException = webExceptionResponse.webExecption;
                            accountStatus = webExceptionResponse.accountStatus;
                        }
                    }
                    else
                    {
                        // Without automation, every WebException, 407 included, goes to
                        // ParseWebException here.
                        var webExceptionResponse = ParseWebException(webEx, subscribeBy);
                        webAPIException = webExceptionResponse.webExecption;
                        accountStatus = webExceptionResponse.accountStatus;
                    }
                    result = false;
                }
                catch (Exception ex)
                {
                    // Only ex.Message is logged on this path, and the same text goes into
                    // WebExceptionResponse.
                    result = false;
                    webAPIException = ex.Message;
                    Log.WriteLogFile("Execption @ ExecuteGetURL " + ex.Message);
                }
                break; // Exit loop after processing response
            }
            // response is filled only on the JSON success path and is empty on every other path.
            return new APIResponse { IsSuccess = result, response = response, WebExceptionResponse = webAPIException, accountStatus = accountStatus }; ;
        }

        /// <summary>
        /// Older ref-parameter form. On a WebException it returns false, while webAPIExecption holds
        /// the error text.
        /// </summary>
        public bool ExecuteGetURLWithoutURLEncoded_old(string url, ref string result, ref string webAPIExecption, ref string accountStatus, RemotePCMainUI.SubscribeBy subscribeBy = RemotePCMainUI.SubscribeBy.Deafult)
        {
            // The body goes into the ref result and errors into webAPIExecption. success is reset
            // at the top of each pass so that a retry starts clean.
            int nretrycount = 0;
            bool success;
            while (true)
            {
                // Reset on each pass so a failure flag from a pass that ended in continue does not
                // carry over.
                success = true;
                try
                {
                    string sProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                    HttpWebRequest urlRequest = (HttpWebRequest)WebRequest.Create(url);

                    urlRequest.Timeout = HTTPTimeOut;
                    urlRequest.Method = "GET";
                    urlRequest.UserAgent = AGENT + sProductVersion;

                    if (CommonMethods.GetInstance.IsProxyEnabled())
                    {
                        string Proxy_Uname = string.Empty;
                        string Proxy_password = string.Empty;
                        GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                        IWebProxy proxy = urlRequest.Proxy;
                        proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                        urlRequest.Proxy = proxy;
                    }

                    using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
                    {
                        if (urlResponse != null)
                        {
                            // The same JSON content-type test as ExecuteGetURLWithoutURLEncoded: a
                            // substring match on "application/json" or the spaced variant.
                            string strcontentType = urlResponse.ContentType.ToString();
                            bool jsonData = false;
                            if (strcontentType.Contains("application / json") || strcontentType.Contains("application/json"))
                                jsonData = true;

                            if (urlResponse.StatusCode == HttpStatusCode.OK && jsonData)
                            {
                                StreamReader str = new StreamReader(urlResponse.GetResponseStream());
                                // On success the caller's result string is replaced with the body.
                                // On failure it keeps its incoming value.
                                result = str.ReadToEnd();

                                // The response and reader are closed here, and the using block
                                // disposes the response again when it ends.
                                urlResponse.Close();
                                str.Close();

                                success = true;
                            }
                            else
                            {
                                // A non-JSON or non-200 reply logs only its StatusDescription and
                                // leaves webAPIExecption untouched.
                                Log.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                                success = false;
                            }
                        }
                        else
                        {
                            Log.WriteLogFile(url + " urlResponse is Empty urlResponse= [" + urlResponse + "]");
                            success = false;
                        }
                    }
                }
                catch (WebException webEx)
                {
                    if (webEx != null)
                    {
                        if (ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1")
                        {
                            var res = webEx.Response as HttpWebResponse;
                            if (res != null && res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                            {
                                if (nretrycount < 1)
                                {
                                    ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                                    ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                                    if (CommonMethods.GetInstance.LaunchProxyAuthDialogWindow())
                                    {
                                        nretrycount++;
                                        Application.Current?.Dispatcher.Invoke(() =>
                                        {
                                            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                                        });
                                        continue;
                                    }
                                    else
                                    {
                                        ConfigurationIniFile.GetInstance.Write("proxytype", "", "Proxy Settings");
                                        Log.WriteLogFile("User system behind local proxy, user not ready to give credentials, so get api without encode failed");
                                    }
                                }
                                else
                                {
                                    webAPIExecption = strings.Strings_WrongProxyCredentials;
                                }
                            }
                            else
                            {
                                var webExceptionResponse = ParseWebException(webEx, subscribeBy);
                                webAPIExecption = webExceptionResponse.webExecption;
                                accountStatus = webExceptionResponse.accountStatus;
                            }
                        }
                        else
                        {
                            var webExceptionResponse = ParseWebException(webEx, subscribeBy);
                            webAPIExecption = webExceptionResponse.webExecption;
                            accountStatus = webExceptionResponse.accountStatus;
                        }
                    }
                    // Every WebException that is not retried returns false here, and its text is
                    // available only through the refs.
                    return false;
                }
                catch (Exception ex)
                {
                    // Other exceptions set false and log only the message, leaving webAPIExecption
                    // and accountStatus as the caller passed them.
                    success = false;
                    Log.WriteLogFile("Execption @ ExecuteGetURL " + ex.Message);
                }
                break;
            }
            return success;
        }

        /// <summary>
        /// Using Automated/Manual proxy type switch the credentials made.
        /// </summary>
        /// <param name="Proxy_Uname"></param>
        /// <param name="Proxy_password"></param>
        private void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            // When the local proxy is automated, the saved username and password are always read
            // from "Proxy Settings". Otherwise they are read only when proxytype is "1" or "2",
            // and for any other value the refs keep the empty strings the callers passed in.
            if (ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1")
            {
                Proxy_Uname = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                Proxy_password = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
            }
            else
            {
                string sProxyType = ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings");
                if (sProxyType == "1" || sProxyType == "2")
                {
                    Proxy_Uname = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                    Proxy_password = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                }
            }
        }

        /// <summary>
        /// Turns a WebException into display text and an account status. Timeouts and the 404
        /// message come from the exception itself. When a response exists, its body is read: a JSON
        /// object with a "status" key supplies the error code and the first error's description and
        /// account status, and a body that is not JSON is returned whole as the text. The code is
        /// lowercased and dispatched to the caller-specific Parse methods. If anything throws, the
        /// text set so far is returned, usually empty.
        /// </summary>
        public ParseWebExceptionResult ParseWebException(WebException ex, RemotePCMainUI.SubscribeBy subscribeBy)
        {
            string webExecption = string.Empty;
            // Starts as null rather than empty. It stays null unless a JSON error body with a
            // status is read, and becomes "" when that body has an empty or missing errors list.
            string accountStatus = null;

            try
            {
                string errorMessage = string.Empty;
                string errorDescription = string.Empty;
                Stream stream = null;
                StreamReader reader = null;

                // A timeout is recognised by status or by the exact message text, ignoring case.
                // Either way it becomes this string, which the "the operation has timed out" case
                // below turns into the localized timeout message.
                string wasTimeOut = "The operation has timed out";
                string notFoundMessage = "The remote server returned an error: (404) Not Found.";

                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    errorMessage = wasTimeOut;
                }
                else if (ex.Message.ToString().Equals(wasTimeOut, StringComparison.OrdinalIgnoreCase))
                {
                    errorMessage = wasTimeOut;
                }
                else if (ex.Message.ToString().Equals(notFoundMessage, StringComparison.OrdinalIgnoreCase))
                {
                    // The 404 text matches no case in the switch, so the default branch returns it
                    // unchanged as the error text.
                    errorMessage = notFoundMessage;
                }
                else
                {
                    if (ex.Response != null)
                    {
                        // When the response's string form is blank, the body is not read and the
                        // result has empty text and a null account status.
                        if (String.IsNullOrWhiteSpace(ex.Response.ToString()))
                        {
                            // If ex.Response.ToString() is null
                            return new ParseWebExceptionResult { webExecption = webExecption, accountStatus = accountStatus };
                        }
                        else
                        {
                            // The raw body is logged before parsing, so even bodies that fail to
                            // parse show up in the log.
                            using (stream = ex.Response.GetResponseStream())
                            {
                                using (reader = new StreamReader(stream))
                                {
                                    String strOutput = reader.ReadToEnd();
                                    Log.WriteLogFile("PWE [" + strOutput + "]");
                                    try
                                    {
                                        // Worked example: the body
                                        // {"status":"FORBIDDEN","errors":[{"description":"IP
                                        // Blocked"}]} gives errorMessage "FORBIDDEN", which
                                        // lowercases to "forbidden", and errorDescription "IP
                                        // Blocked", which ParseForbiddenException lowercases and
                                        // matches as "ip blocked". Valid JSON with no "status" key
                                        // leaves errorMessage empty, and the default case then
                                        // returns "".
                                        var jsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(strOutput);
                                        object statusObj;
                                        if (jsonDictionary != null && jsonDictionary.TryGetValue("status", out statusObj) && statusObj != null)
                                        {
                                            errorMessage = statusObj.ToString();

                                            // The body is deserialized a second time into the
                                            // typed WebExceptionResponse to reach errors[0]. When
                                            // errors is missing, errorDescription becomes null,
                                            // and the Parse methods that call string methods on it
                                            // then throw into the outer catch.
                                            WebExceptionResponse message = JsonConvert.DeserializeObject<WebExceptionResponse>(strOutput);
                                            errorDescription = message?.errors?.FirstOrDefault()?.description;
                                            accountStatus = message?.errors != null && message.errors.Count > 0 ?
                                                       message.errors[0].accountStatus : string.Empty;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // The response wasn't in JSON format, so return the entire string
                                        webExecption = strOutput;
                                        // Bodies that are not JSON, such as an HTML error page,
                                        // skip the status switch and come back whole as the error
                                        // text with a null account status.
                                        return new ParseWebExceptionResult { webExecption = webExecption, accountStatus = accountStatus };
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (ex.Message != null)
                        {
                            // With no response object, for example on a connection failure, the
                            // exception message becomes the error code. It usually hits the
                            // default case and is returned as-is.
                            errorMessage = ex.Message.ToString();
                        }
                        else
                        {
                            errorMessage = ex.ToString();
                        }
                    }
                }
                // The match is on the lowercase form under invariant culture, so "BAD_REQUEST" and
                // "Bad_Request" both reach ParseBadRequestException.
                switch (errorMessage.ToLower(CultureInfo.InvariantCulture))
                {
                    case "forbidden":
                        webExecption = ParseForbiddenException(subscribeBy, errorDescription);
                        break;

                    case "unauthorized":
                        webExecption = ParseUnAuthorizedException(subscribeBy, errorDescription);
                        break;

                    case "bad_request":
                        webExecption = ParseBadRequestException(subscribeBy, errorDescription);
                        break;

                    case "internal_server_error":
                        webExecption = ParseInternalServerErrorException(subscribeBy, errorDescription);
                        break;

                    case "the operation has timed out":
                        webExecption = strings.String_OperationTimedOut;
                        break;

                    default:
                        webExecption = errorMessage;
                        break;
                }
            }
            catch (Exception e)
            {
                // A failure inside a Parse method, or while reading the body, is only logged. The
                // returned text is whatever was set before it, usually empty.
                Log.WriteLogFile("Exception at ParseWebException " + e.ToString());
            }
            return new ParseWebExceptionResult { webExecption = webExecption, accountStatus = accountStatus };
        }
        /// <summary>
        /// Takes the same path as ParseWebException but returns only the text and drops the account
        /// status.
        /// </summary>
        public string ParseWebException_old(WebException ex, RemotePCMainUI.SubscribeBy subscribeBy)
        {
            string webExecption = string.Empty;
            try
            {
                string errorMessage = string.Empty;
                string errorDescription = string.Empty;
                Stream stream = null;
                StreamReader reader = null;

                string wasTimeOut = "The operation has timed out";
                string notFoundMessage = "The remote server returned an error: (404) Not Found.";

                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    errorMessage = wasTimeOut;
                }
                else if (ex.Message.ToString().Equals(wasTimeOut, StringComparison.OrdinalIgnoreCase))
                {
                    errorMessage = wasTimeOut;
                }
                else if (ex.Message.ToString().Equals(notFoundMessage, StringComparison.OrdinalIgnoreCase))
                {
                    errorMessage = notFoundMessage;
                }
                else
                {
                    if (ex.Response != null)
                    {
                        if (String.IsNullOrWhiteSpace(ex.Response.ToString()))
                        {
                            // Blank response text returns empty without reading the body.
                            return webExecption;
                        }
                        else
                        {
                            using (stream = ex.Response.GetResponseStream())
                            {
                                using (reader = new StreamReader(stream))
                                {
                                    String strOutput = reader.ReadToEnd();
                                    Log.WriteLogFile("PWE [" + strOutput + "]");
                                    try
                                    {
                                        var jsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(strOutput);
                                        object statusObj;
                                        if (jsonDictionary != null && jsonDictionary.TryGetValue("status", out statusObj) && statusObj != null)
                                        {
                                            errorMessage = statusObj.ToString();

                                            WebExceptionResponse message = JsonConvert.DeserializeObject<WebExceptionResponse>(strOutput);
                                            errorDescription = message?.errors?.FirstOrDefault()?.description;
                                            // Here a missing description becomes "", so the Parse
                                            // methods below receive a non-null string even when
                                            // the JSON has no errors array.
                                            if (errorDescription == null)
                                                errorDescription = string.Empty;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // The response wasn't in JSON format, so return the entire string
                                        webExecption = strOutput;
                                        // A body that is not JSON is returned whole, as in
                                        // ParseWebException.
                                        return webExecption;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (ex.Message != null)
                        {
                            errorMessage = ex.Message.ToString();
                        }
                        else
                        {
                            errorMessage = ex.ToString();
                        }
                    }
                }
                // The same dispatch on the lowercase status as in ParseWebException.
                switch (errorMessage.ToLower(CultureInfo.InvariantCulture))
                {
                    case "forbidden":
                        webExecption = ParseForbiddenException(subscribeBy, errorDescription);
                        break;

                    case "unauthorized":
                        webExecption = ParseUnAuthorizedException(subscribeBy, errorDescription);
                        break;

                    case "bad_request":
                        webExecption = ParseBadRequestException(subscribeBy, errorDescription);
                        break;

                    case "internal_server_error":
                        webExecption = ParseInternalServerErrorException(subscribeBy, errorDescription);
                        break;

                    case "the operation has timed out":
                        webExecption = strings.String_OperationTimedOut;
                        break;

                    default:
                        webExecption = errorMessage;
                        break;
                }
            }
            catch (Exception e)
            {
                // The log label names ParseWebException, so entries from this method and from
                // ParseWebException carry the same prefix.
                Log.WriteLogFile("Exception at ParseWebException " + e.ToString());
            }
            return webExecption;
        }

        /// <summary>
        /// Builds the text for a 403. AttendedAccess and TwoFAGoogleAuthenticator callers always
        /// get "". sErrorType must not be null, because it is lowercased for the IP-blocked test.
        /// </summary>
        public string ParseForbiddenException(RemotePCMainUI.SubscribeBy subscribeBy, string sErrorType)
        {
            string response = string.Empty;

            if (subscribeBy != RemotePCMainUI.SubscribeBy.AttendedAccess && subscribeBy != RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator)
            {
                // The IP-blocked test ignores case. The login-attempts test below needs an exact,
                // case-sensitive match.
                if (sErrorType.ToLower() == "ip blocked")
                {
                    // For a link process the short "ip blocked" text is returned with no other
                    // effect. On a configured machine the block is only logged and "" is returned.
                    // Only the remaining case also writes the logout and ipblocked flags.
                    if (WebLauncher.IsLinkProcess)
                    {
                        response = "ip blocked";
                    }
                    else if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        Log.WriteLogFile("Ignoring IP blocked, since Machine is in configured state - SC-DH");
                    }
                    else
                    {
                        response = "ip blocked";
                        // The section written is named by the "Username" value stored under
                        // "DesktopIconClick", so both flags land in a section named after that
                        // user.
                        ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                        ConfigurationIniFile.GetInstance.Write("ipblocked", "1", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                        Log.WriteLogFile("Logoutforipblocked event set @ DHIJ");
                    }
                }
                else if (sErrorType == "Invalid login attempts")
                {
                    response = strings.String_TooManyFailedAttempt;
                }
                else
                {
                    // Any other description is passed through unchanged, including "" when the
                    // server gave none.
                    response = sErrorType;
                }
            }
            return response;
        }

        /// <summary>
        /// Builds the text for a 401 according to the caller. sErrorType must not be null for the
        /// Login, MoveOperation, HostConfigure, VideoChat and Comments branches, because they call
        /// Contains on it.
        /// </summary>
        public string ParseUnAuthorizedException(RemotePCMainUI.SubscribeBy calledBy, string sErrorType)
        {
            string response = string.Empty;

            switch (calledBy)
            {
                case RemotePCMainUI.SubscribeBy.Login:
                case RemotePCMainUI.SubscribeBy.DeleteHost:
                case RemotePCMainUI.SubscribeBy.GroupAPI:
                    // The token-not-found test is a substring match against the English text or
                    // the localized string. The remaining tests are exact comparisons.
                    if (sErrorType.Contains("Error: No such Active Token Found") || sErrorType.Contains(strings.Strings_NoTokenFound))
                    {
                        response = strings.Strings_NoTokenFound;
                    }
                    else if (sErrorType == "Success: Token Authenticated")
                    {
                        response = strings.String_SUCCESS;
                    }
                    else if (sErrorType == "Error: Canceled User")
                    {
                        response = strings.String_canceled_user;
                        // Besides returning the cancelled-user text, this starts the
                        // account-cancel handler on a new thread and stores the thread in
                        // CancelledAccountThread on the singleton's thread list.
                        ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.HandleAccountCancelNotification, ref RemotePCMainUI.GetInstance.objListOfThreads.CancelledAccountThread);
                    }
                    else if (sErrorType == "Invalid username or password")
                    {
                        response = strings.String_Entervalidusernameorpassword;
                    }
                    else
                    {
                        response = sErrorType;
                    }
                    break;

                // For move operations, an invalid token asks the user to log in again, and any
                // other text passes through.
                case RemotePCMainUI.SubscribeBy.MoveOperation:
                    if (sErrorType.Contains("Error: No such Active Token Found") || sErrorType.Contains(strings.Strings_NoTokenFound))
                    {
                        response = strings.Strings_NoTokenFound;
                    }
                    else if (sErrorType == "Error: Valid token not found")
                    {
                        response = strings.String_PleaseReloginTry;
                    }
                    else
                    {
                        response = sErrorType;
                    }
                    break;

                case RemotePCMainUI.SubscribeBy.HostConfigure:
                    // HostConfigure reports only two outcomes: any description containing
                    // "Canceled User" gives the localized text, and everything else, empty
                    // included, gives the fixed "UNAUTHORIZED".
                    if (sErrorType == "Error: Canceled User" || sErrorType.Contains("Canceled User"))
                    {
                        response = strings.String_canceled_user;
                    }
                    else
                    {
                        response = "UNAUTHORIZED";
                    }
                    break;

                // VideoChat and Comments map a bad login to the email-and-password message rather
                // than the username-and-password one used for Login.
                case RemotePCMainUI.SubscribeBy.VideoChat:
                case RemotePCMainUI.SubscribeBy.Comments:
                    if (sErrorType.Contains("Error: No such Active Token Found") || sErrorType.Contains(strings.Strings_NoTokenFound))
                    {
                        response = strings.Strings_NoTokenFound;
                    }
                    else if (sErrorType == "Error: Canceled User")
                    {
                        response = strings.String_canceled_user;
                        // Starts the same account-cancel thread as the Login group.
                        ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.HandleAccountCancelNotification, ref RemotePCMainUI.GetInstance.objListOfThreads.CancelledAccountThread);
                    }
                    else if (sErrorType == "Invalid username or password")
                    {
                        response = strings.String_InvalidEmailAddressPassword;
                    }
                    else
                    {
                        response = sErrorType;
                    }
                    break;

                // These callers always get "", which leaves them to handle the 401 themselves.
                case RemotePCMainUI.SubscribeBy.AttendedAccess:
                case RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator:
                    break;

                // Any other caller gets the description unchanged.
                default:
                    response = sErrorType;
                    break;
            }
            return response;
        }

        /// <summary>
        /// Builds the text for a 400. AttendedAccess translates only the unknown-host-machine text,
        /// returning "" for anything else, and TwoFAGoogleAuthenticator always gets "".
        /// </summary>
        public string ParseBadRequestException(RemotePCMainUI.SubscribeBy calledBy, string sErrorType)
        {
            string response = string.Empty;

            switch (calledBy)
            {
                case RemotePCMainUI.SubscribeBy.AttendedAccess:
                    if (sErrorType == "Error: Unable to find Host Machine")
                    {
                        response = strings.String_ErrorValidSessionCode;
                    }
                    break;

                case RemotePCMainUI.SubscribeBy.MoveOperation:
                    response = sErrorType;
                    break;

                case RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator:
                    break;

                // Other callers get the description. When it contains the contact-admin text,
                // ignoring case, it is swapped for the localized login-not-completed message.
                default:
                    response = sErrorType;
                    if (response.ContainsWithIgnoreCase("Could not login. Contact admin for assistance.", StringComparison.OrdinalIgnoreCase))
                        response = strings.LOGIN_NOT_COMPLETED;
                    break;
            }
            return response;
        }

        /// <summary>
        /// Builds the text for a 500. Login callers get fixed English advice no matter what the
        /// server sent, AttendedAccess and TwoFAGoogleAuthenticator get "", and MoveOperation gets
        /// the localized temporary-issue text.
        /// </summary>
        public string ParseInternalServerErrorException(RemotePCMainUI.SubscribeBy calledBy, string sErrorType)
        {
            string response = string.Empty;

            switch (calledBy)
            {
                case RemotePCMainUI.SubscribeBy.Login:
                    response = "Unable to login. You can try again, contact your administrator/support team to ensure your IP is not blocked, or check your firewall settings";
                    break;

                case RemotePCMainUI.SubscribeBy.AttendedAccess:
                case RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator:
                    break;

                case RemotePCMainUI.SubscribeBy.MoveOperation:
                    response = strings.String_TemporaryIssueTry;
                    break;

                default:
                    response = sErrorType;
                    break;
            }
            return response;
        }
        /// <summary>
        /// Reports whether the "LocalProxy" section enables a proxy and fills its host, port and,
        /// when authentication is on, its credentials.
        /// </summary>
        public bool CheckIfThereIsLocalProxy(ref string proxyName, ref int proxyPort, ref string proxyUsername, ref string proxyPwd)
        {
            bool islocalproxy = false;
            try
            {
                string enableproxy = ConfigurationIniFile.GetInstance.Read("enableProxy", "LocalProxy");
                if (enableproxy == "1")
                {
                    proxyName = ConfigurationIniFile.GetInstance.Read("IPAddress", "LocalProxy");
                    string port = ConfigurationIniFile.GetInstance.Read("ProxyPort", "LocalProxy");
                    // Int32.Parse throws on an empty or non-numeric port. The catch then logs it
                    // and the method returns false, but proxyName has already been overwritten.
                    // For example "8080" gives 8080, and "" gives false.
                    proxyPort = Int32.Parse(port);

                    // The authentication flag is read from "Proxy Settings", while the credentials
                    // come from "LocalProxy". When the flag is not "1", the username and password
                    // refs keep their incoming values.
                    if (ConfigurationIniFile.GetInstance.Read("Authentication", "Proxy Settings") == "1")
                    {
                        proxyUsername = ConfigurationIniFile.GetInstance.Read("ProxyUsername", "LocalProxy");
                        proxyPwd = ConfigurationIniFile.GetInstance.Read("ProxyPassword", "LocalProxy");
                    }
                    // Set only after every read and the port parse succeed.
                    islocalproxy = true;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ CheckIfThereIsLocalProxy : " + e.ToString());
            }

            return islocalproxy;
        }

        /// <summary>
        /// Builds the URL-encoded login form: the encrypted username, the machine id, the os code,
        /// and then either an encrypted password or an app_password for SSO users. An OAuth token
        /// is added when one is saved, then the fields for sSwitchType, then the product code. Each
        /// name and value goes through HttpUtility.UrlEncode. An unknown or empty sSwitchType adds
        /// no extra fields.
        /// </summary>
        public string GetPostData(string sMacID,
            string sUserName,
            string sPassword,
            string sSwitchType,
            string s2FAType = "",
            int iVerfiy = 0,
            string sPasscode = "",
            string resend_Type = "",
            string sSSOUser = "")
        {
            string postdata = string.Empty;

            string ProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            string hostDescription = ConfigurationIniFile.GetInstance.Read("Host Description", "RegSettings");
            // The saved OAuth token is looked up under the plain username as the key. This must
            // happen before the username is encrypted below, or the lookup would use the encrypted
            // text.
            string oAuthToken = ConfigurationIniFile.GetInstance.Read(sUserName, "General Settings");

            // An empty stored host description falls back to the machine's name.
            if (string.IsNullOrEmpty(hostDescription))
            {
                hostDescription = Environment.MachineName;
            }

            // The same IV from GetAESIV256 and the same key encrypt both the username and, for
            // users who are not SSO, the password.
            string AESIV256 = GetAESIV256(sMacID);
            CryptLib cryptLib = new CryptLib();
            // The key read here is passed to cryptLib.encrypt as given, including when the setting
            // is empty.
            string sKey = ConfigurationIniFile.GetInstance.Read("yeksea", "General Settings"); 
                                                                                              
            sUserName = cryptLib.encrypt(sUserName, sKey, AESIV256);
            
            // For example, with id "A1B2C3" the base form is "username=<encrypted,
            // encoded>&id=A1B2C3&os=1".
            postdata = postdata + HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(sUserName) 
                + "&" + HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(sMacID)
                + "&" + HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode("1");

            // Only the exact string "true" counts as an SSO user. That path sends the password
            // unencrypted under app_password. Any other value encrypts it and sends it as
            // password.
            if(sSSOUser == "true")
            {
                postdata += "&" + HttpUtility.UrlEncode("app_password") + "=" + HttpUtility.UrlEncode(sPassword);
            }
            else
            {               
                sPassword = cryptLib.encrypt(sPassword, sKey, AESIV256);
                postdata += "&" + HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(sPassword);
            }

            // oauth2_token is added only when a token is saved for this username.
            if (!string.IsNullOrEmpty(oAuthToken))
            {
                postdata = postdata + "&" + HttpUtility.UrlEncode("oauth2_token") + "=" + HttpUtility.UrlEncode(oAuthToken);
            }

            // TRUSTED_2FA sends device_name but no 2falogintype. GOOGLE always sends verify_2fa=1
            // and 2falogintype=google and ignores iVerfiy and s2FAType. The resend form adds
            // resendType. The REGISTER forms use hostDescription and ProductVersion read above.
            switch (sSwitchType)
            {
                case "TRUSTED_2FA":
                    postdata = postdata + "&" + HttpUtility.UrlEncode("verify_2fa") + "=" + HttpUtility.UrlEncode(iVerfiy.ToString()) +
                        "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName) +
                        "&" + HttpUtility.UrlEncode("passcode") + "=" + HttpUtility.UrlEncode(sPasscode);
                    break;
                case "2FA_RESEND":
                    postdata = postdata + "&" + HttpUtility.UrlEncode("verify_2fa") + "=" + HttpUtility.UrlEncode(iVerfiy.ToString()) +
                       "&" + HttpUtility.UrlEncode("passcode") + "=" + HttpUtility.UrlEncode(sPasscode) +
                       "&" + HttpUtility.UrlEncode("resendType") + "=" + HttpUtility.UrlEncode(resend_Type) +
                       "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName) +
                       "&" + HttpUtility.UrlEncode("2falogintype") + "=" + HttpUtility.UrlEncode(s2FAType);
                    break;
                case "2FA_VERIFY":
                    postdata = postdata + "&" + HttpUtility.UrlEncode("verify_2fa") + "=" + HttpUtility.UrlEncode(iVerfiy.ToString()) +
                        "&" + HttpUtility.UrlEncode("passcode") + "=" + HttpUtility.UrlEncode(sPasscode) +
                        "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName) +
                        "&" + HttpUtility.UrlEncode("2falogintype") + "=" + HttpUtility.UrlEncode(s2FAType);
                    break;
                case "GOOGLE":
                    postdata = postdata + "&" + HttpUtility.UrlEncode("verify_2fa") + "=" + HttpUtility.UrlEncode("1") +
                        "&" + HttpUtility.UrlEncode("passcode") + "=" + HttpUtility.UrlEncode(sPasscode) +
                        "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName) +
                        "&" + HttpUtility.UrlEncode("2falogintype") + "=" + HttpUtility.UrlEncode("google");
                    break;
                // AUTOREGISTER is REGISTER plus op_type=auto_configure.
                case "AUTOREGISTER":
                    postdata += "&" + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(hostDescription) +
                               "&" + HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(ProductVersion) +
                               "&" + HttpUtility.UrlEncode("op_type") + "=" + HttpUtility.UrlEncode("auto_configure");
                    break;
                case "REGISTER":
                    postdata = postdata + "&" + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(hostDescription) +
                                "&" + HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(ProductVersion);
                    break;
            }

            // Whatever AppendProductCode returns is appended as-is. No separator is added here.
            postdata += SetupProductTypeMapping.GetInstance.AppendProductCode();
            return postdata;
        }
        /// <summary>
        /// Fits the machine id to exactly 16 characters for the IV. Shorter ids are padded on the
        /// right with '0', and longer ones are cut. For example "A1B2C3" (6 characters) gets 10
        /// zeros and becomes "A1B2C30000000000", and a 20-character id keeps its first 16. A null
        /// id throws on the Length check.
        /// </summary>
        public string GetAESIV256(string sMacID)
        {
            string sAESIV256 = string.Empty;
            if (sMacID.Length < 16)
            {
                // The number of zero characters to append: 16 minus the current length, for
                // example 16 - 6 = 10.
                int macIDDifference = 16 - sMacID.Length;
                sAESIV256 = sMacID;
                for (int i = 0; i < macIDDifference; i++)
                {
                    sAESIV256 = sAESIV256 + "0";
                }
            }
            else
            {
                sAESIV256 = sMacID.Substring(0, 16);
            }
            return sAESIV256;
        }

        /// <summary>
        /// Creates a new HttpClient on every call and replaces the previous one in _client. It sets
        /// the User-Agent and, when a token is given, a Bearer Authorization header, both through
        /// TryAddWithoutValidation so the values are not checked for header format. It also
        /// switches the process to TLS 1.2.
        /// </summary>
        public void AssignHeadersAndUrl(string sUrl, string userAgent, string accessToken = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            _client = new HttpClient();

            _client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
            _url = sUrl;

            if (!string.IsNullOrEmpty(accessToken))
            {
                _client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", ("Bearer " + accessToken));
            }
        }

        /// <summary>
        /// Posts a UTF-8 JSON body, with an optional Bearer token, and awaits the reply. IsSuccess
        /// is true only for 200, with the body as response. Error replies yield the first error's
        /// description, or the raw body when it is not JSON. No proxy-authentication retry is done,
        /// and accountStatus is always returned empty.
        /// </summary>
        public async Task<APIResponse> ExecutePostJsonAsync(string url, string jsonData, string accessToken = "", RemotePCMainUI.SubscribeBy subscribeBy = RemotePCMainUI.SubscribeBy.Deafult)
        {
            bool result = false;
            string response = string.Empty, webAPIException = string.Empty, accountStatus = string.Empty;

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                #region SSL validation

                // Uses the same cv-based choice of certificate check as ExecutePostURL.
                if (subscribeBy != RemotePCMainUI.SubscribeBy.SendErrorReport)
                {
                    string cv = ConfigurationIniFile.GetInstance.Read("cv", "General Settings");
                    if (string.IsNullOrEmpty(cv) || cv == "1")
                    {
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CommonMethods.ValidateServerCertificate);
                    }
                    else
                    {
                        ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
                    }
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
                }

                #endregion SSL validation

                string sProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                string userAgent = AGENT + sProductVersion;
                HttpWebRequest urlRequest = (HttpWebRequest)WebRequest.Create(url);
                urlRequest.Timeout = HTTPTimeOut;
                urlRequest.Method = "POST";
                urlRequest.ContentType = "application/json; charset=utf-8";
                urlRequest.UserAgent = userAgent;
                // The Authorization header is added only when a token is passed, so an empty token
                // sends the request without it.
                if (!string.IsNullOrEmpty(accessToken))
                {
                    urlRequest.Headers["Authorization"] = "Bearer " + accessToken;
                }

                if (CommonMethods.GetInstance.IsProxyEnabled())
                {
                    string Proxy_Uname = string.Empty;
                    string Proxy_password = string.Empty;
                    GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                    IWebProxy proxy = urlRequest.Proxy;
                    proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                    urlRequest.Proxy = proxy;
                }

                // ContentLength is the UTF-8 byte count of the JSON, and the whole array is
                // written below before the response is requested.
                byte[] data = Encoding.UTF8.GetBytes(jsonData);
                urlRequest.ContentLength = data.Length;
                Log.WriteLogFile("ExecutePostJsonAsync url [" + url + "]");

                using (Stream stream = await urlRequest.GetRequestStreamAsync())
                    await stream.WriteAsync(data, 0, data.Length);

                // As with the synchronous calls, error statuses throw a WebException into the
                // catch below instead of returning here.
                WebResponse webResponse = await urlRequest.GetResponseAsync();
                using (HttpWebResponse urlResponse = (HttpWebResponse)webResponse)
                {
                    if (urlResponse != null && urlResponse.StatusCode == HttpStatusCode.OK)
                    {
                        result = true;
                        var resultReader = new StreamReader(urlResponse.GetResponseStream());
                        try
                        {
                            response = await resultReader.ReadToEndAsync();
                        }
                        finally
                        {
                            resultReader?.Dispose();
                        }
                    }
                    else
                    {
                        response = string.Format(strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name);
                    }
                }
            }
            catch (WebException webEx)
            {
                // An error reply's body is read and logged. When it deserializes to a
                // WebExceptionResponse, the first error's description becomes the text ("" when
                // errors is empty or missing). When it is not JSON, the raw body is used instead.
                var errorResponse = webEx.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    var resultReader = new StreamReader(errorResponse.GetResponseStream());
                    try
                    {
                        string errorContent = await resultReader.ReadToEndAsync();
                        Log.WriteLogFile("ExecutePostJsonAsync WebException response: " + errorContent);

                        try
                        {
                            WebExceptionResponse errorObj = JsonConvert.DeserializeObject<WebExceptionResponse>(errorContent);
                            if (errorObj != null)
                            {
                                webAPIException = errorObj.errors?.Count > 0 ? errorObj.errors[0].description : string.Empty;
                                // The log line records the parsed status and code, but only the
                                // description goes back to the caller.
                                Log.WriteLogFile($"ExecutePostJsonAsync Error Status: {errorObj.status}, Code: {errorObj.code}, Description: {webAPIException}");
                            }
                        }
                        catch (Exception)
                        {
                            webAPIException = errorContent;
                        }
                    }
                    finally
                    {
                        resultReader?.Dispose();
                    }
                }
                else
                {
                    // Without a response object, for example on a connection failure or timeout,
                    // the exception message is the error text.
                    webAPIException = webEx.Message;
                }
                Log.WriteLogFile("WebException @ ExecutePostJsonAsync " + webEx.Message);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ExecutePostJsonAsync " + ex.Message);
                webAPIException = ex.Message;
            }

            // response is filled only on a 200. On other success codes it holds the
            // unable-to-connect text, and WebExceptionResponse stays empty.
            return new APIResponse { IsSuccess = result, response = response, WebExceptionResponse = webAPIException, accountStatus = accountStatus };
        }

        /// <summary>
        /// Uploads a file's bytes with PUT as application/octet-stream. IsSuccess is true for a 200
        /// or 204 reply. This method always uses the strict certificate check and sends no
        /// User-Agent and no proxy credentials. An error reply is reported as "StatusCode - body".
        /// </summary>
        public async Task<APIResponse> ExecutePutFileAsync(string url, string filePath)
        {
            bool result = false;
            string response = string.Empty, webAPIException = string.Empty, accountStatus = string.Empty;

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };

                // The whole file is read into memory on a thread-pool thread before the request is
                // built. A missing or locked file throws into the general catch, which returns its
                // message.
                byte[] fileBytes = await Task.Run(() => File.ReadAllBytes(filePath));

                HttpWebRequest urlRequest = (HttpWebRequest)WebRequest.Create(url);
                urlRequest.Timeout = HTTPTimeOut;
                urlRequest.Method = "PUT";
                urlRequest.ContentType = "application/octet-stream";
                // ContentLength is fixed to the file size, so the full array must be written
                // before GetResponseAsync.
                urlRequest.ContentLength = fileBytes.Length;

                Log.WriteLogFile("ExecutePutFileAsync url [" + url + "] file [" + filePath + "]");

                using (Stream stream = await urlRequest.GetRequestStreamAsync())
                    await stream.WriteAsync(fileBytes, 0, fileBytes.Length);

                WebResponse webResponse = await urlRequest.GetResponseAsync();
                using (HttpWebResponse urlResponse = (HttpWebResponse)webResponse)
                {
                    if (urlResponse != null)
                    {
                        // 204 counts as success even though its body, and so response, is empty.
                        if (urlResponse.StatusCode == HttpStatusCode.OK ||
                            urlResponse.StatusCode == HttpStatusCode.NoContent)
                        {
                            result = true;
                            var resultReader = new StreamReader(urlResponse.GetResponseStream());
                            try
                            {
                                response = await resultReader.ReadToEndAsync();
                            }
                            finally
                            {
                                resultReader?.Dispose();
                            }
                        }
                        else
                        {
                            // Reached for other success codes, such as 201. The enum name goes
                            // into the text, for example "PUT failed with status: Created".
                            webAPIException = $"PUT failed with status: {urlResponse.StatusCode}";
                            Log.WriteLogFile("ExecutePutFileAsync: " + webAPIException);
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                var errorResponse = webEx.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    var resultReader = new StreamReader(errorResponse.GetResponseStream());
                    try
                    {
                        string errorContent = await resultReader.ReadToEndAsync();
                        Log.WriteLogFile("ExecutePutFileAsync WebException response: " + errorContent);
                        // The status enum's name is joined with the raw body. For example, a 413
                        // reply gives "RequestEntityTooLarge - " followed by the body.
                        webAPIException = $"{errorResponse.StatusCode} - {errorContent}";
                    }
                    finally
                    {
                        resultReader?.Dispose();
                    }
                }
                else
                {
                    webAPIException = webEx.Message;
                }
                Log.WriteLogFile("WebException @ ExecutePutFileAsync " + webEx.Message);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ExecutePutFileAsync " + ex.Message);
                webAPIException = ex.Message;
            }

            // accountStatus is never set in this method and is always returned empty.
            return new APIResponse { IsSuccess = result, response = response, WebExceptionResponse = webAPIException, accountStatus = accountStatus };
        }

        #endregion methods
    }
}
