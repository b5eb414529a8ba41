/*
 * Decides which account-status banners the main window shows and handles several side tasks around
 * them. ShowFreeTrialGrid calls ShouldShowAccountStatusBanner, which reads account settings and
 * returns a three-entry list of description, action text and a "true"/"false" flag;
 * ShowFreeTrialGrid then picks upper or lower banners from that list and from the banners already
 * visible. ShowConfigureNowLowerbanner and CanShowConfigureNowWithCurrentUserControl decide when
 * the ConfigureNow lower banner may appear. A second group reads uninstall registry entries,
 * checks the stored cloud backup id with a web API and posts flag7 updates; the rest opens the
 * single share-desktop window, prepares ini settings for the service and hides buttons on a host
 * row. Most shared state lives in the ConfigurationIniFile instance, and most methods catch and
 * log their own exceptions instead of throwing.
 */
using Newtonsoft.Json;
using Microsoft.Win32;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static GalviRio.RemotePCMainUI;
using System.Web.UI;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Text.RegularExpressions;
using Rectangle = System.Drawing.Rectangle;
namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Events And Handlers

        /// <summary>
        /// Posts form data to the given URL and only logs the outcome, so callers learn neither
        /// success nor the server's message. A body returned with HTTP 200 and an error body
        /// carried by a WebException are handled on separate paths.
        /// </summary>
        private void RenameBriveDor360PostRequest(string url, string postData, string rpcVersion, string porxyUsername, string proxyPassword)
        {
            // ServicePointManager settings are process-wide, so the TLS 1.2 choice and the
            // certificate callback below apply to every later request in the process, not only to
            // this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string disable_ssl = ConfigurationIniFile.GetInstance.Read("cv", "General Settings");
            // The "cv" value in General Settings picks the certificate check: an empty value or
            // "1" installs CommonMethods.ValidateServerCertificate, and any other value clears the
            // callback so the framework's default validation applies.
            if (string.IsNullOrEmpty(disable_ssl) || disable_ssl == "1")
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CommonMethods.ValidateServerCertificate);
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
            string responseFromServer = string.Empty;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are not followed, so a 3xx reply is returned as it is and, because it is
            // not 200, its body is only logged.
            request.AllowAutoRedirect = false;
            request.KeepAlive = false;
            // Both timeouts are in milliseconds, so connecting and each stream read or write may
            // take up to 30 seconds.
            request.Timeout = 30000;
            request.ReadWriteTimeout = 30000;
            request.Method = "POST";

            // Credentials are set only when both the name and the password are non-empty;
            // otherwise the request keeps its default proxy with no credentials added here.
            if (!string.IsNullOrEmpty(porxyUsername) && !string.IsNullOrEmpty(proxyPassword))
            {
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Credentials = new NetworkCredential(porxyUsername, proxyPassword);
                request.Proxy.Credentials = new NetworkCredential(porxyUsername, proxyPassword);
            }
            // The body is encoded as ASCII, so postData must already be URL-encoded ASCII text, or
            // any non-ASCII character turns into '?'.
            byte[] byteArray = Encoding.ASCII.GetBytes(postData);

            // Set the ContentType property of the WebRequest.  
            request.ContentType = "application/x-www-form-urlencoded";

            // Set the ContentLength property of the WebRequest.  
            request.ContentLength = byteArray.Length;
            request.UserAgent = "RemotePC Windows:" + rpcVersion;

            // The request stream is written inside the try, so connection failures during the
            // upload also reach the WebException handler below.
            try
            {
            // Get the request stream.  
            Stream dataStream = request.GetRequestStream();
            // Write the data to the request stream.  
            dataStream.Write(byteArray, 0, byteArray.Length);
            // Close the Stream object.  
            dataStream.Close();

                // GetResponse throws WebException for HTTP error statuses, so this block normally
                // sees only success and redirect replies; the raw body is logged before any
                // parsing.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    StreamReader readerrequest = new StreamReader(response.GetResponseStream());
                    string responsejson = readerrequest.ReadToEnd();
                    Log.WriteLogFile("result : [" + responsejson + "]");
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // The body is read as a loose dictionary, so numbers come back boxed
                            // and Convert.ToString turns them into text. For
                            // {"status":"OK","code":200,"message":"x"}, status is "OK", code
                            // becomes "200" and "x" is logged.
                            var item = JsonConvert.DeserializeObject<Dictionary<string, object>>(responsejson);
                            if ((item != null) && item.TryGetValue("status", out object statusObj) && (statusObj != null) && Convert.ToString(statusObj) == "OK")
                            {
                                // code is null when the key holds JSON null and empty when the key
                                // is absent; in both cases only the exact text "200" lets the
                                // message through.
                                string code;
                                if (item.TryGetValue("code", out object codeObj))
                                {
                                    if (codeObj != null)
                                    {
                                        code = Convert.ToString(codeObj);
                                    }
                                    else
                                    {
                                        code = null;
                                    }
                                }
                                else
                                {
                                    code = string.Empty;
                                }
                                if ((code == "200") && item.TryGetValue("message", out object messageObj) && (messageObj != null))
                                {
                                    Log.WriteLogFile("BriveDor360 Rename Result : [" + messageObj.ToString() + "]");
                                }
                            }
                        }
                        response.Close();
                        readerrequest.Close();
                    }
                }
            }
            catch (WebException ex)
            {
                // Error replies (4xx/5xx) arrive here with their body in ex.Response. When the
                // exception has no response at all, as on a timeout, reading it fails and the
                // inner catch below logs that failure.
                try
                {
                    using (Stream response_body = ex.Response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(response_body))
                        {
                            string status = string.Empty, erroroccured = string.Empty;
                            try
                            {
                                string result = reader.ReadToEnd();
                                // The body is parsed twice: first as a dictionary to find status,
                                // then as ErrorJson to take the first error's description. A
                                // missing or empty errors list leaves the description null instead
                                // of throwing.
                                var item = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
                                if ((item != null) && item.TryGetValue("status", out object statusObj) && (statusObj != null))
                                {
                                    status = Convert.ToString(statusObj);
                                    ErrorJson errorrs = JsonConvert.DeserializeObject<ErrorJson>(result);
                                    erroroccured = errorrs?.errors?.FirstOrDefault()?.description;
                                }

                            }
                            catch (Exception parseEx)
                            {
                                // A body that is not JSON is logged here and leaves status empty,
                                // so the switch falls to default.
                                Log.WriteLogFile("Exception at BriveDor360 Rename " + parseEx?.ToString());
                            }
                            // Every branch, including default for an unknown or empty status,
                            // writes the same line with the error description, so the status value
                            // does not change what is logged.
                            switch (status)
                            {
                                case "FORBIDDEN":
                                    {
                                        Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + erroroccured);
                                        break;
                                    }
                                case "UNAUTHORIZED":
                                    {
                                        Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + erroroccured);
                                        break;
                                    }
                                case "INTERNAL_SERVER_ERROR":
                                    {
                                        Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + erroroccured);
                                        break;
                                    }
                                case "BAD_REQUEST":
                                    {
                                        Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + erroroccured);
                                        break;
                                    }
                                default:
                                    {
                                        Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + erroroccured);
                                        break;
                                    }
                            }
                        }
                    }
                }
                catch (Exception readEx)
                {
                    Log.WriteLogFile("exception @ Brivedor360 Rename : [" + readEx.ToString() + "]");
                }
            }
            catch (Exception e)
            {
                // Catches failures that are not WebException, such as a success body that is not
                // valid JSON.
                Log.WriteLogFile("exception @ Brivedor360 Rename outer catch : [" + e.ToString() + "]");
            }
            return;
        }

        /// <summary>
        /// Returns true only when one of two uninstall entries has a non-empty path and the self
        /// computer in CompleteHostList does not have Flag7 "1". The registry is checked first and
        /// the host list second.
        /// </summary>
        public bool IsBriveDor360Installed()
        {
            bool isInstalled = false;
            try
            {
                string tempBriveDorPath = string.Empty;
                string BriveDorPath = string.Empty;

                // On a 64-bit OS the WOW6432Node path is read, which is where the 32-bit registry
                // view keeps uninstall entries; on 32-bit Windows the plain path is used.
                if (Environment.Is64BitOperatingSystem)
                {
                    tempBriveDorPath = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BriveDor_is1";
                }
                else
                {
                    tempBriveDorPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BriveDor_is1";
                }
                // First lookup: the machine-wide key under HKEY_LOCAL_MACHINE, value
                // InstallLocation. A missing key or value leaves BriveDorPath empty and triggers
                // the second lookup.
                using (RegistryKey rkUninstallKey360 = Registry.LocalMachine.OpenSubKey(tempBriveDorPath))
                {
                    if (rkUninstallKey360 != null)
                    {
                        object o360Location = rkUninstallKey360.GetValue("InstallLocation");
                        if (o360Location != null)
                        {
                            BriveDorPath = o360Location.ToString();
                        }
                    }
                }
                // The second lookup uses a different key name, the per-user hive HKEY_CURRENT_USER
                // and the value InstallationPath; only one of the two lookups needs to yield a
                // path.
                if (string.IsNullOrEmpty(BriveDorPath))
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        tempBriveDorPath = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BriveDor® 360_is1";
                    }
                    else
                    {
                        tempBriveDorPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BriveDor® 360_is1";
                    }
                    using (RegistryKey rkUninstallKey360 = Registry.CurrentUser.OpenSubKey(tempBriveDorPath))
                    {
                        if (rkUninstallKey360 != null)
                        {
                            object o360Location = rkUninstallKey360.GetValue("InstallationPath");
                            if (o360Location != null)
                            {
                                BriveDorPath = o360Location.ToString();
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(BriveDorPath))
                {
                    Log.WriteLogFile("*******BriveDor360 exist in this system");
                    RemoteHostModel sfHost = null;

                    // Waits for CompleteHostList to be filled. i runs from 0 to 3 and the thread
                    // sleeps 2 s after each of the first three empty checks, so the calling thread
                    // can block for up to 6 s before giving up.
                    for (int i = 0; i <= 3; i++)
                    {
                        if (CompleteHostList.Count > 0)
                        {
                            // The self computer is the first entry whose ShowSelfComputer is
                            // Visible. If no such entry exists, or its Flag7 is "1", the method
                            // returns false.
                            sfHost = CompleteHostList.Where(y => y.ShowSelfComputer == Visibility.Visible).FirstOrDefault();
                            if (sfHost != null && sfHost.Flag7 != "1")
                            {
                                isInstalled = true;
                            }
                            else
                            {
                                Log.WriteLogFile("*******BriveDor360 exist in this system, but it's not belongs to current loggedin user");
                            }
                            // The loop ends at the first non-empty list whatever the self-host
                            // check finds, so a missing self entry is never retried.
                            break;
                        }
                        else if (i < 3)
                        {
                            Thread.Sleep(2000);
                        }
                    }
                    // An empty list at this point means all four checks failed, and isInstalled
                    // stays false.
                    if (CompleteHostList.Count <= 0)
                    {
                        Log.WriteLogFile("CompleteHostList count null @ SF7");
                    }
                }
            }
            catch (Exception ie)
            {
                Log.WriteLogFile("Ë @ While checking BriveDor360 Installation [" + ie.ToString() + "]");
            }
            return isInstalled;
        }

        /// <summary>
        /// Asks the server whether the stored cloud backup id is known. Returns true only for
        /// status "OK", code 200, description "device found" and a returned deviceId equal to the
        /// stored one. bException reports a parse failure, web exception text or an empty reply, so
        /// callers can tell "not found" apart from "could not check".
        /// </summary>
        public bool ValidateExistingBackupCloudID(out bool bException)
        {
            bool a = false;
            bException = false;
            // The current user name from DesktopIconClick is also the section name for
            // cloud_backup_id and the key looked up in the AT section.
            var usernameInIni = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            var cloudBackup_Id = ConfigurationIniFile.GetInstance.Read("cloud_backup_id", usernameInIni);
            var hostatinibackup = ConfigurationIniFile.GetInstance.Read(usernameInIni, "AT");
            var viewer_at = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
            // The entry read under the user name in AT goes into proxy_topic; UpdateFlag7 reads
            // the same entry under the name viewer_at. Each name and value is URL-encoded and
            // joined into a form body such as token=...&proxy_topic=...&identifier=....
            var strpostdata = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewer_at) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(hostatinibackup) + "&" + HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(cloudBackup_Id);

            Log.WriteLogFile("ValidateExistingBackupCloudID [identifier=" + cloudBackup_Id + "]");

            string responsejson = string.Empty;
            string webExceptionResponse = string.Empty;
            // The request runs outside the try below, so an exception thrown by ExecutePostURL
            // reaches the caller instead of setting bException.
            using (WEBAPI objWebApi = new WEBAPI(30000))
            {
                APIResponse mfaOptions = objWebApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ValidateBackupCloudId), strpostdata, true, SubscribeBy.Deafult);
                responsejson = mfaOptions.response;
                webExceptionResponse = mfaOptions.WebExceptionResponse;
            }
            try
            {
            var jsonogj = JsonConvert.DeserializeObject<ValidateBackupCloudID>(responsejson);
            // A null result or any other status or code leaves the return value false; a null
            // message throws inside the try and sets bException.
            if (jsonogj != null && jsonogj.status == "OK" && jsonogj.code == 200)
            {
                if (jsonogj.message.desc == "device found" && cloudBackup_Id == jsonogj.message.deviceId)
                {
                    Log.WriteLogFile("BriveDor360 enabled for this host, so updating flag7");
                    a = true;
                }
                else if (jsonogj.message.desc == "device not found" && cloudBackup_Id == jsonogj.message.deviceId)
                {
                    // When the server reports the same id as not found, flag7 is reset to "0" in
                    // the user's ini section, and the method still returns false.
                    Log.WriteLogFile("BriveDor360 enabled for this host, but we recieved device not found result from api,so not updating flag7");
                    ConfigurationIniFile.GetInstance.Write("flag7", "0", usernameInIni);
                }
            }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ValidateExistingBackupCloudID [" + ex.ToString() + "]");
                bException = true;
            }
            // This check runs after parsing, so a reply that parsed but came with web exception
            // text still sets bException, and an empty reply sets it even when parsing threw
            // nothing.
            if (!string.IsNullOrEmpty(webExceptionResponse) || string.IsNullOrEmpty(responsejson))
            {
                Log.WriteLogFile("Web exception @ Flag7 Update [" + webExceptionResponse + "]");
                bException = true;
            }
            return a;
        }

        /// <summary>
        /// Posts a new flag7 value for this machine and returns true only when the call succeeded,
        /// the body is non-empty and its code is 200. If any input is missing, no request is sent
        /// and the method returns false.
        /// </summary>
        public bool UpdateFlag7(string strFlag7)
        {
            bool isUpdated = false;
            try
            {
                var usernameInIni = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var viewer_at = ConfigurationIniFile.GetInstance.Read(usernameInIni, "AT");
                var machien_id = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                string host_at = ConfigurationIniFile.GetInstance.Read("HostAT", usernameInIni);
                // All four values must be non-empty; strFlag7 is sent as given, for example "1" or
                // "0", and its content is not checked.
                if (!string.IsNullOrEmpty(host_at) && !string.IsNullOrEmpty(viewer_at) && !string.IsNullOrEmpty(machien_id) && !string.IsNullOrEmpty(strFlag7))
                {
                    // proxy_topic carries the same AT entry as in ValidateExistingBackupCloudID,
                    // while the token is HostAT from the user's section rather than ViewerAT.
                    // AppendProductCode adds its text to the end of the form body.
                    var strpostdata = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(host_at) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(viewer_at) + "&" + HttpUtility.UrlEncode("machine_id") + "=" + HttpUtility.UrlEncode(machien_id) + "&" + HttpUtility.UrlEncode("flag7") + "=" + HttpUtility.UrlEncode(strFlag7) + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    Log.WriteLogFile("UpdateFlag7 [machine_id=" + machien_id + "&flag7=" + strFlag7 + "]");
                    bool isSuccessInvokeExecToServiceMethod = false;
                    string responsejson = string.Empty, webExceptionResponse = string.Empty;
                    using (WEBAPI objWebApi = new WEBAPI(30000))
                    {
                        APIResponse apiResponse = objWebApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UpdateHostInfo), strpostdata, true, SubscribeBy.Deafult);
                        isSuccessInvokeExecToServiceMethod = apiResponse.IsSuccess;
                        responsejson = apiResponse.response;
                        webExceptionResponse = apiResponse.WebExceptionResponse;
                    }
                    if (isSuccessInvokeExecToServiceMethod)
                    {
                        if (!string.IsNullOrEmpty(responsejson))
                        {
                            // A body that deserializes to null, or one without message, throws
                            // here and is caught below, so the result is false.
                            var WELstResults = JsonConvert.DeserializeObject<Flag7Result>(responsejson);
                            if (WELstResults.code == 200)
                            {
                                Log.WriteLogFile("Flag7 Update result [" + WELstResults.message.message + "]");
                                isUpdated = true;
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("Flag7 Update not succeded");
                        }
                    }
                    // This check only logs; unlike ValidateExistingBackupCloudID, there is no out
                    // flag, so callers see just false.
                    if (!string.IsNullOrEmpty(webExceptionResponse) || string.IsNullOrEmpty(responsejson))
                    {
                        Log.WriteLogFile("Web exception @ Flag7 Update [" + webExceptionResponse + "]");
                    }


                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateFlag7 [" + ex.ToString() + "]");
            }
            return isUpdated;
        }



        /// <summary>
        /// Reads account state from the ini file and returns whether a trial or account-status
        /// banner applies. ASList gets three strings in order: description, action text and
        /// "true"/"false". Example: FreeTrailDays "0", PlanType "Paid User" and AccountStatus "S"
        /// give [suspended message 1, Reactivate, "true"] and a return of true. If an exception
        /// occurs before the list is filled, ASList stays empty and the method returns whatever
        /// freeTrailexists held, which starts as true.
        /// </summary>
        public bool ShouldShowAccountStatusBanner(out List<string> ASList)
        {
            bool freeTrailexists = true;
            string desc = string.Empty;
            string actionMessage = string.Empty;
            string strBool = "false";
            ASList = new List<string>();
            try
            {
                var usernameIni = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string strUserType = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings");
                string strPlanType = ConfigurationIniFile.GetInstance.Read("PlanType", "General Settings");
                string ecom_flag = ConfigurationIniFile.GetInstance.Read("ecomflag", usernameIni);
                string strFreeTrailDaysRemainging = ConfigurationIniFile.GetInstance.Read("FreeTrailDays", usernameIni);

                // A non-empty FreeTrailDays takes precedence over every other branch, and this
                // path never changes freeTrailexists, so it returns true.
                if (!string.IsNullOrEmpty(strFreeTrailDaysRemainging))
                {
                    if (strFreeTrailDaysRemainging == "0")
                    {
                        // The comparisons mix case handling: the paid-user check lower-cases both
                        // values, while the ecom "Y" with status "S" check is exact, so lower-case
                        // "y" or "s" match only the first form.
                        if ((strPlanType.ToLower() == "paid user" && strUserType.ToLower() == "s") || (ecom_flag == "Y" && strUserType == "S"))
                        {
                            desc = GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                            actionMessage = GalviRio.Properties.strings.String_Reactivate;
                            strBool = "true";
                        }
                        else if (!string.IsNullOrEmpty(ecom_flag) && (ecom_flag == "FT" || ecom_flag == "S" || ecom_flag == "N") && strUserType == "S")
                        {
                            if (ecom_flag == "S" && strUserType == "S")
                            {
                                desc = GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                            }
                            else
                            {
                                desc = GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                actionMessage = GalviRio.Properties.strings.String_UpgradeNow1;
                                strBool = "true";
                            }
                        }
                        else
                        {
                            desc = GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                            actionMessage = GalviRio.Properties.strings.String_UpgradeNow1;
                            strBool = "true";
                        }
                    }
                    else
                    {
                        // With days remaining, for example "5", the text is
                        // String_FreeTrialExpire, a space, "5" and then String_Days with no space
                        // before it. The action text stays empty, which ShowFreeTrialGrid turns
                        // into the FreeTrial upper banner.
                        desc = GalviRio.Properties.strings.String_FreeTrialExpire + " " + strFreeTrailDaysRemainging + GalviRio.Properties.strings.String_Days;
                        strBool = "true";
                        // The ConfigureNow check is queued on the window's dispatcher and runs
                        // after this method has returned, so its banner change is not reflected in
                        // ASList or in the return value. The cast gives the lambda a concrete
                        // delegate type, which BeginInvoke requires.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(() =>
                        {
                            // Users without User or SuperAdmin set get the lower banner cleared.
                            // For the others, ConfigureNow appears only when the visible control
                            // allows it, the machine is not configured and the install is a full
                            // suite.
                            if (ObjUt.User || ObjUt.SuperAdmin)
                            {
                                if (this.CanShowConfigureNowWithCurrentUserControl())
                                {
                                    if (!this.IsMachineConfigured())
                                    {
                                        if (this.IsFullSuite())
                                        {
                                            this.DisplayLowerBanner(BannerTypes.ConfigureNow);
                                            Log.WriteLogFile("Displaying CN lower banner @ FTHAUS");
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("Not Displaying CN lower banner @ FTHAUS");
                                    }
                                }
                                else
                                {
                                    Log.WriteLogFile("Not Displaying CN lower banner @ FTHAUS");
                                }
                            }
                            else
                            {
                                this.DisplayLowerBanner(BannerTypes.NoBanner);
                                Log.WriteLogFile("Displaying No lower banner @ FTHAUS");
                            }
                        }));
                    }
                }
                else if (ecom_flag.ToLower() == "y" && strUserType.ToLower() == "y")
                {
                    // Active account (both values "y", in any case): no trial banner applies. A
                    // configured full-suite machine has its lower banner cleared at once on the
                    // calling thread, while an unconfigured one gets the queued ConfigureNow
                    // check; installs that are not a full suite change nothing.
                    freeTrailexists = false;
                    if (this.IsFullSuite())
                    {
                        if (this.IsMachineConfigured())
                        {
                            this.DisplayLowerBanner(BannerTypes.NoBanner);
                            Log.WriteLogFile("Displaying No lower banner @ HAUS");
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(() =>
                            {
                                if (ObjUt.User || ObjUt.SuperAdmin)
                                {
                                    if (this.CanShowConfigureNowWithCurrentUserControl())
                                    {
                                        // Configuration is read again inside the queued action, at
                                        // the moment it runs, rather than reusing the check made
                                        // before queuing.
                                        if (!this.IsMachineConfigured())
                                        {
                                            this.DisplayLowerBanner(BannerTypes.ConfigureNow);
                                            Log.WriteLogFile("Displaying CN lower banner @ HAUS");
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("Not Displaying CN lower banner @ HAUS");
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("Not Displaying CN lower banner @ HAUS");
                                    }
                                }
                                else
                                {
                                    this.DisplayLowerBanner(BannerTypes.NoBanner);
                                    Log.WriteLogFile("Displaying No lower banner @ HAUS");
                                }
                            }));
                        }
                    }
                }
                else if (strUserType.ToLower() == "s" && ecom_flag.ToLower() == "s")
                {
                    // Cancelled account: the method returns false and passes
                    // HandleAccountCancelNotification, together with the CancelledAccountThread
                    // slot by reference, to ThreadFunctions.CreateThread.
                    freeTrailexists = false;
                    ThreadFunctions.CreateThread(new Action(HandleAccountCancelNotification), ref GetInstance.objListOfThreads.CancelledAccountThread);
                }
                else if (strPlanType.ToLower() == "free user" && ecom_flag == "F" && strUserType == "Y")
                {
                    // Free plan: the description is empty and the action is FreeTrial, which
                    // ShowFreeTrialGrid turns into the Free upper banner.
                    freeTrailexists = true;
                    actionMessage = GalviRio.Properties.strings.String_FreeTrial;
                    strBool = "true";
                }
                else if (strUserType.ToLower() == "s" && ecom_flag.ToLower() == "y")
                {
                    // Produces the same output as the paid suspended case above, reached when no
                    // trial day count is stored.
                    desc = GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                    actionMessage = GalviRio.Properties.strings.String_Reactivate;
                    strBool = "true";
                    freeTrailexists = true;
                }
                else
                {
                    freeTrailexists = false;
                }
                // The order of these three adds is what ShowFreeTrialGrid reads as [0], [1] and
                // [2].
                ASList.Add(desc);
                ASList.Add(actionMessage);
                ASList.Add(strBool);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ SSASB [" + ex.ToString() + "]");
            }
            return freeTrailexists;
        }

        /// <summary>
        /// Shows or removes the ConfigureNow lower banner, then calls HandleAccountUpdateStatus
        /// unless an exception is thrown earlier.
        /// </summary>
        public void ShowConfigureNowLowerbanner()
        {
            try
            {
                var currentvisibleBanner = GetCurrentVisibleLowerBanner();
                // A visible ReActivate or UpGrade banner takes priority, and ConfigureNow is never
                // shown over it.
                if (currentvisibleBanner != BannerTypes.ReActivate && currentvisibleBanner != BannerTypes.UpGrade)
                {
                    if (this.IsFullSuite())
                    {
                        if (ObjUt.User || ObjUt.SuperAdmin)
                        {
                            if (!this.IsMachineConfigured())
                            {
                                // When CanShowLowerConfigureBanner refuses, a ConfigureNow banner
                                // already on screen is taken down; any other lower banner is left
                                // as it is.
                                if (CanShowLowerConfigureBanner())
                                {
                                    this.DisplayLowerBanner(BannerTypes.ConfigureNow);
                                    Log.WriteLogFile("Showing Configure grid lower banner, since account status is Y");
                                }
                                else
                                {
                                    Log.WriteLogFile("Not Showing Configure grid lower banner, since Host and Group Count is zero");
                                    if (currentvisibleBanner == BannerTypes.ConfigureNow)
                                    {
                                        this.DisplayLowerBanner(BannerTypes.NoBanner);
                                        Log.WriteLogFile("Removing Configure grid lower banner, since Host and Group Count is zero");
                                    }
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("Not Showing Configure grid, already configured");
                            }
                        }
                    }
                }
                else
                {
                    Log.WriteLogFile("Not Showing Configure grid, since account is suspended / cancelled");
                }
                // Runs for every outcome of the checks above, including the suspended or cancelled
                // case.
                HandleAccountUpdateStatus();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SCNLB [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Returns true only when either no user control or the welcome control is visible and the
        /// spEmptyListConfigureNow panel is collapsed, so the lower ConfigureNow banner and that
        /// panel are never offered together.
        /// </summary>
        public bool CanShowConfigureNowWithCurrentUserControl()
        {

            UserControlTypes currentUserControlType = GetCurrentVisibleUserControl();
            Log.WriteLogFile("currentUserControlType : " + currentUserControlType.ToString());
            if (currentUserControlType == UserControlTypes.NoUserControl || currentUserControlType == UserControlTypes.WelcomeUserControl)
            {
                if (this.spEmptyListConfigureNow.Visibility == Visibility.Collapsed)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Entry point for the trial and account-status banners. It acts only when Login in
        /// DesktopIconClick is "true", and it changes nothing while the upper banner area shows
        /// NoBanner. It picks a banner by comparing the action text against the same resource
        /// strings that ShouldShowAccountStatusBanner assigns.
        /// </summary>
        public void ShowFreeTrialGrid()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    var userControlVisible = GetCurrentVisibleUserControl();
                    // While some user control is visible, only regular hosts continue; when no
                    // user control is visible, the host type is not checked.
                    if (userControlVisible != UserControlTypes.NoUserControl)
                    {
                        if (this.IsRegularHost() == false)
                        {
                            Log.WriteLogFile("Not require to show any Freetrail/Reactivate/Upgrade banners for : " + userControlVisible.ToString());
                            return;
                        }
                    }
                    List<string> ASList = new List<string>();
                    string desc = string.Empty;
                    string actionMessage = string.Empty;
                    string strBool = string.Empty;
                    if (ShouldShowAccountStatusBanner(out ASList))
                    {
                        var currentvisibleUpperBanner = GetCurrentVisibleUpperBanner();
                        var currentvisibleLowerBanner = GetCurrentVisibleLowerBanner();
                        // The decisions below are made only when an upper banner is currently
                        // visible.
                        if (currentvisibleUpperBanner != BannerTypes.NoBanner)
                        {
                            try
                            {
                                // An empty list, as left by an exception in
                                // ShouldShowAccountStatusBanner, keeps all three strings empty and
                                // so falls through to the final FreeTrial branch.
                                if (ASList.Count > 0)
                                {
                                    desc = ASList[0];
                                    actionMessage = ASList[1];
                                    strBool = ASList[2];
                                }
                            }
                            catch (Exception) { }
                            // Decision table: Reactivate with "true" gives a ReActivate lower
                            // banner and hides a FreeTrial upper one; FreeTrial with "true" gives
                            // the Free upper banner; UpgradeNow1 with "true" gives UpGrade; the
                            // flag "false" gives ReActivate with the list; anything else, such as
                            // a days-left message, gives the FreeTrial upper banner.
                            if (strBool == "true" && actionMessage == GalviRio.Properties.strings.String_Reactivate)
                            {
                                if (currentvisibleUpperBanner == BannerTypes.FreeTrial)
                                {
                                    this.DisplayUpperBanner(BannerTypes.NoBanner);
                                }
                                Log.WriteLogFile("showing ReActivate banner");
                                this.DisplayLowerBanner(BannerTypes.ReActivate);
                            }
                            else if (strBool == "true" && actionMessage == GalviRio.Properties.strings.String_FreeTrial)
                            {
                                Log.WriteLogFile("showing Free banner");
                                this.DisplayUpperBanner(BannerTypes.Free);
                            }
                            else if (strBool == "true" && actionMessage == GalviRio.Properties.strings.String_UpgradeNow1 && ConfigurationIniFile.GetInstance.Read("FreeTrailDays", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")) == "0")
                            {
                                // FreeTrailDays is read from the ini file again, and only "0"
                                // selects UpGrade; any other value sends the UpgradeNow1 case to
                                // the final branch.
                                Log.WriteLogFile("showing ReActivate UpGrade");
                                this.DisplayLowerBanner(BannerTypes.UpGrade, ASList);
                                if (currentvisibleUpperBanner == BannerTypes.FreeTrial || currentvisibleUpperBanner == BannerTypes.Free)
                                {
                                    this.DisplayUpperBanner(BannerTypes.NoBanner);
                                }
                            }
                            else if (strBool == "false")
                            {
                                // Of the results that reach this point, only ecom flag "S" with
                                // status "S" and zero days left carries "false"; the list is
                                // handed to DisplayLowerBanner together with the banner type.
                                Log.WriteLogFile("showing ReActivate banner");
                                this.DisplayLowerBanner(BannerTypes.ReActivate, ASList);
                                if (currentvisibleUpperBanner == BannerTypes.FreeTrial || currentvisibleUpperBanner == BannerTypes.Free)
                                {
                                    this.DisplayUpperBanner(BannerTypes.NoBanner);
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("showing freetrail banner");
                                this.DisplayUpperBanner(BannerTypes.FreeTrial);
                                // Switching to the trial banner clears a lower ReActivate, UpGrade
                                // or FreeTrial banner, so the two never show at once.
                                if (currentvisibleLowerBanner == BannerTypes.ReActivate || currentvisibleLowerBanner == BannerTypes.UpGrade || currentvisibleLowerBanner == BannerTypes.FreeTrial)
                                {
                                    this.DisplayLowerBanner(BannerTypes.NoBanner);
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("Not require to show any freetrail banners");
                    }
                }
                else
                {
                    Log.WriteLogFile("Since usershow any freetrail banners");
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile(" ex @ sft [" + ex.ToString() + "]");
            }

        }
        /// <summary>
        /// Stops BannerCollapseTimer and replaces the lower banner with SignUpNow; nothing happens
        /// if the timer was never created.
        /// </summary>
        public void RemoveTrustedBanner()
        {
            try
            {
                if (BannerCollapseTimer != null)
                {
                    BannerCollapseTimer.Stop();
                    this.DisplayLowerBanner(BannerTypes.SignUpNow);
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoveTrustedBanner [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets ucUpperGrid.IsDiaplsyAttendedOption only when ProductInfo.ProductType is RPC; other
        /// product types leave it unchanged. Example: plan_desc "SOHO" with ecomflag "N" hides the
        /// option, while the same plan with ecomflag "Y", or any plan outside the four listed,
        /// shows it.
        /// </summary>
        private void CanDisplayAttendedOption()
        {

            try
            {
                if (ProductInfo.ProductType == ProductTypeEnum.RPC)
                {
                    var usernameInIni = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string planType = ConfigurationIniFile.GetInstance.Read("plan_desc", usernameInIni);
                    string strPlan = ConfigurationIniFile.GetInstance.Read("plan_desc", usernameInIni);
                    string ecomflag = ConfigurationIniFile.GetInstance.Read("ecomflag", usernameInIni);
                    string strUserType = ConfigurationIniFile.GetInstance.Read("PlanType", "General Settings");
                    // The plan name is compared lower-cased against four values, and an ecomflag
                    // of "y" in any case overrides the plan and shows the option.
                    if ((strPlan.ToLower() == "consumer/soho" || strPlan.ToLower() == "free" || strPlan.ToLower() == "consumer" || strPlan.ToLower() == "soho") && ecomflag.ToLower() != "y")
                    {
                        this.ucUpperGrid.IsDiaplsyAttendedOption = false;
                    }
                    else
                    {
                        this.ucUpperGrid.IsDiaplsyAttendedOption = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CanDisplayAttendedOption : " + ex.ToString());
            }
        }
        /// <summary>
        /// Opens the single ShareMyDesktop window, or restores and activates the one already open
        /// in the shareMyDesktopWindow field. When sCreateurl is true, it also starts sharing on a
        /// background thread after the window step, whether that step succeeded or threw.
        /// </summary>
        public string OpenShareMyDesktopWindow(bool sCreateurl = false)
        {
            string shareUrl = string.Empty;
            try
            {
                Log.WriteLogFile("MoreOptions.ShareMyDesktop : Open Share My Desktop Window");
                // The field is the only reference to the open window, and the Closed handler
                // clears it, so the next call builds a new window.
                if (shareMyDesktopWindow == null)
                {
                    shareMyDesktopWindow = new ShareMyDesktop();
                    shareMyDesktopWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    // Setting Topmost to true and back to false raises the new window above others
                    // once without keeping it pinned on top.
                    shareMyDesktopWindow.Topmost = true;
                    shareMyDesktopWindow.Topmost = false;
                    shareMyDesktopWindow.Closed += (o, e) =>
                    {
                        // The window is captured before the field is cleared, so the cleanup
                        // thread can still reach it even if a new window has since been stored in
                        // the field.
                        var closingWindow = shareMyDesktopWindow;
                        shareMyDesktopWindow = null;
                        // Do cleanup on a separate thread
                        new Thread(() =>
                        {
                            // Running here keeps the 3 s pause between DeactivateSharedLink and
                            // StopOTAServiceMonitor off the UI thread. This thread is a foreground
                            // thread, so it keeps the process alive until it finishes.
                            try
                            {
                                // Remove SMSpauseScreen key
                                SharMyDesktopConfigurationIniFile.GetInstance.DeleteKey("SMSpauseScreen", "General Settings");
                                if (closingWindow != null) closingWindow.DeactivateSharedLink(false);
                                Thread.Sleep(3000);                              
                                if (closingWindow != null) closingWindow.StopOTAServiceMonitor();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("E @ shareMyDesktopWindow Closed cleanup : " + ex.ToString());
                            }
                        }).Start();
                    };

                    // Show comes first because ActualWidth and the PresentationSource used for DPI
                    // exist only once the window has been shown.
                    this.shareMyDesktopWindow.Show();
                    // WorkingArea is the area of the screen under the mouse pointer, in device
                    // pixels and excluding the taskbar.
                    Rectangle screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position).WorkingArea;
                    double scaleWidth = 1.0;
                    double scaleHeight = 1.0;

                    PresentationSource source = PresentationSource.FromVisual(this.shareMyDesktopWindow);
                    if (source?.CompositionTarget != null)
                    {
                        // M11 and M22 are the horizontal and vertical DPI scale factors; both stay
                        // 1.0 when no composition target is available.
                        scaleWidth = source.CompositionTarget.TransformToDevice.M11;
                        scaleHeight = source.CompositionTarget.TransformToDevice.M22;
                    }

                    // Dividing pixels by the scale gives WPF units and places the window at the
                    // top-right corner of the working area. Example: a right edge of 1920 px at
                    // 150% scale gives 1280, and a window 400 units wide gets Left = 880.
                    shareMyDesktopWindow.Left = (screen.Right / scaleWidth) - (this.shareMyDesktopWindow.ActualWidth);
                    shareMyDesktopWindow.Top = (screen.Top / scaleHeight);
                    this.shareMyDesktopWindow.BringIntoView();
                }
                else
                {
                    // An existing window is restored if it is minimized and is raised the same way
                    // as a new one, without being recreated.
                    if (shareMyDesktopWindow.WindowState == WindowState.Minimized)
                    {
                        shareMyDesktopWindow.WindowState = WindowState.Normal;
                    }
                    shareMyDesktopWindow.Topmost = true;
                    shareMyDesktopWindow.Topmost = false;
                    this.shareMyDesktopWindow.BringIntoView();
                    this.shareMyDesktopWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ MoreOptions.ShareMyDesktop [" + ex.ToString() + "]");
            }

            if (sCreateurl)
            {
                new Thread(() =>
                {
                    InitiateStartSharing();
                })
                { IsBackground = true }.Start();
            }
            return shareUrl;
        }
        /// <summary>
        /// Starts sharing on the open window and blocks the calling thread until StartSharing
        /// reports a URL through its callback or 30 s pass. A timeout or exception yields an empty
        /// string, and a null URL is stored as empty.
        /// </summary>
        private string InitiateStartSharing()
        {
            string shareUrl = string.Empty;
            try
            {
                // The event hands the result from the callback, which may fire on another thread,
                // to this waiting thread.
                using (var urlReadyEvent = new System.Threading.ManualResetEventSlim(false))
                {
                    this.shareMyDesktopWindow.StartSharing((url) =>
                    {
                        shareUrl = url ?? string.Empty;
                        urlReadyEvent.Set();
                    });
                    urlReadyEvent.Wait(30000);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ InitiateStartSharing [" + ex.ToString() + "]");
            }
            return shareUrl;
        }
        /// <summary>
        /// Prepares ini settings for the service and then tells it to restart; the writes come
        /// first, so they are already in the file when the notification is sent.
        /// </summary>
        public void StartRemotePCService()
        {
            try
            {
                // When RememberMe is "0", it is switched on together with ForceFullRM; any other
                // value is left alone.
                if (ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings") == "0")
                {
                    ConfigurationIniFile.GetInstance.Write("RememberMe", "1", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ForceFullRM", "1", "General Settings");
                }
                //start RemotePC
                ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                // ServiceType is normalised: "1" becomes "3", "2" and "3" stay as they are, and
                // anything else, including an empty value, becomes "2".
                string strOperationMode = ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim();
                if (strOperationMode == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "3", "General Settings");
                }
                else if (!(strOperationMode == "2" || strOperationMode == "3"))
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "2", "General Settings");
                }
                // For enterprise hosts, DisablemailSent is reset to "0" in the section named by
                // the DeployementID stored under RPCEnterprise, and DeployementIDDifferent is
                // blanked.
                if (GetInstance.IsEntHost())
                {
                    ConfigurationIniFile.GetInstance.Write("DisablemailSent", "0", ConfigurationIniFile.GetInstance.Read("DeployementID", "RPCEnterprise"));
                    ConfigurationIniFile.GetInstance.Write("DeployementIDDifferent", "", "General Settings");
                }
                EventsToService.GetInstance.NotifyServiceRestartToService();
                Log.WriteLogFile("+++ SRS setting service startevent 1/2");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ StartRemotePCService : " + ex.ToString());
            }

        }

        /// <summary>
        /// Hides all six action controls on one host row (both connect buttons, their separator,
        /// the FT button, chat and the more-options menu) by setting the row model's visibility
        /// properties. A null row throws and is caught and logged.
        /// </summary>
        public void CollapseButtonsInHostGridRow(RemoteHostModel heldItem)
        {
            try
            {
                heldItem.ShowPerfConnectButton = Visibility.Collapsed;
                heldItem.ShowClassicConnectButton = Visibility.Collapsed;
                heldItem.ShowConnectSeperator = Visibility.Collapsed;
                heldItem.ShowFTButton = Visibility.Collapsed;
                heldItem.ShowContextMenuMoreButton = Visibility.Collapsed;
                heldItem.ShowChatButton = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CollaspeHostGrid: " + ex.ToString());
            }
        }


        #endregion
    }
}
