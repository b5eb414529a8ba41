/*
 * Collects diagnostic details about the machine, the signed-in user and the installed service into
 * a plain-text report, appends the tail of several log files, and posts the URL-encoded result as
 * a form to a notification endpoint; the user is then told the outcome by a toast that closes
 * itself. SendFeedbackMail builds the report and stores the finished form body in the shared field
 * m_fullData, then calls SendMailThread directly, which reads that field, sends it and passes the
 * outcome through the window's dispatcher to SentMailResult. FetchSuiteLogs and
 * FetchSystemServiceLog use the same tail-reading steps and differ only in the folder they read
 * from. A separate mouse handler switches the window's panels to the login view.
 */
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Data;
using System.Collections.Generic;
using System;
using System.Web;
using System.IO;
using System.Threading;
using System.Text;
using System.Net;
using WebSocketSharp;
using System.Windows.Input;
using System.Windows.Interop;
using System.Diagnostics;
using System.ServiceProcess;
using ObriTo.Common;
using System.Runtime.CompilerServices;
using System.Management;
using System.Net.Sockets;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows.Resources;
using System.Xaml;
using System.Windows.Documents;
using System.Web.Script.Serialization;
using System.Web.UI;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {

        #region WOL Events
        #endregion WOL Events
        #region Feedback
        #region Notify Property Changed
        #endregion Notify Property Changed
            #region Validate Email address
            #endregion Validate Email address
        /// <summary>
        /// Maps the status of the Windows service named RPCService to a short label, and any status
        /// not listed (for example a pending pause or continue) becomes "Status Changing". If the
        /// service is absent or can't be queried, the exception is logged and "UNKNOWN" is
        /// returned, so every path yields a non-empty string.
        /// </summary>
        private string CheckRPCServiceStatus()
        {
            try
            {
                ServiceController sc = new ServiceController("RPCService");

                switch (sc.Status)
                {
                    case ServiceControllerStatus.Running:
                        return "Running";
                    case ServiceControllerStatus.Stopped:
                        return "Stopped";
                    case ServiceControllerStatus.Paused:
                        return "Paused";
                    case ServiceControllerStatus.StopPending:
                        return "Stopping";
                    case ServiceControllerStatus.StartPending:
                        return "Starting";
                    default:
                        return "Status Changing";
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception fetching Service status: " + e.Message);
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Builds the report in logDataStr one labelled line at a time, in a fixed order:
        /// environment details, user and role details, service state, the user's message, printers,
        /// then one delimited section per log file. It reads the fbUsername and fbContactNo text
        /// boxes directly, so as a WPF method it has to run on the window's dispatcher thread.
        /// </summary>
        private void SendFeedbackMail(int feedbackFor)
        {
            StringBuilder logDataStr = new StringBuilder();

            // Settings come from the ini reader by key and section; a missing release date is
            // replaced by a fixed text so the first line is never blank.
            string strReleaseDate = ini.Read("ReleaseDate", "General Settings");
            if (String.IsNullOrEmpty(strReleaseDate))
                strReleaseDate = "17th May 2018";

            logDataStr.Append("CalvaBex Release Date: " + strReleaseDate + "\n");
            logDataStr.Append("Operating System: ");

            string strOSInfo = GetOSName();
            // The service status is fetched here but appended further down, after the Date-Time
            // line.
            string serviceStatus = CheckRPCServiceStatus();
            // GetCustomOSName is only a fallback for when GetOSName returns null or empty.
            if (String.IsNullOrEmpty(strOSInfo))
            {
                strOSInfo = GetCustomOSName();
            }

            string strOSBit = ini.Read("Is64Bit", "General Settings");
            // Is64Bit must be exactly "1" or "0"; any other value, including a missing key, leaves
            // the OS line as the bare name followed by the newline below.
            if (strOSBit == "1")
            {
                logDataStr.Append(strOSInfo + "(64 bit)");
            }
            else if (strOSBit == "0")
            {
                logDataStr.Append(strOSInfo + "(32 bit)");
            }
            logDataStr.Append("\n");

            // The ID line is written only when the trimmed value is non-empty.
            string strMacId = ini.Read("ID", "General Settings").Trim();
            if (!String.IsNullOrEmpty(strMacId))
            {
                logDataStr.Append("MAC-ID: ");
                logDataStr.Append(strMacId);
                logDataStr.Append("\n");
            }

            string strProcessorDetail = GetProcessorDetail();
            // The emptiness test trims, but the untrimmed detail is what gets appended.
            if (!String.IsNullOrEmpty(strProcessorDetail.Trim()))
            {
                logDataStr.Append("Processor: ");
                logDataStr.Append(strProcessorDetail);
                logDataStr.Append("\n");
            }

            // HW and SendKeyCombinationsEnabled lines are always written, so an empty setting
            // gives a label with nothing after it, such as "HW: ".
            string strHostHW = ini.Read("HostHW", "Advanced Settings");
            logDataStr.Append("HW: ");
            logDataStr.Append(strHostHW);
            logDataStr.Append("\n");

            string strKeyC = ini.Read("KeyC", "General Settings");
            logDataStr.Append("SendKeyCombinationsEnabled: ");
            logDataStr.Append(strKeyC);
            logDataStr.Append("\n");

            // Add System Resolutions in Feedback Mail
            try
            {
                // Each monitor adds "Width*Height;" and bumps the count; two 1920x1080 screens
                // give "1920*1080;1920*1080;" with a count of 2.
                int totMonitors = 0;
                StringBuilder monitorDetail = new StringBuilder();
                foreach (Monitor monitor in Monitor.AllMonitors)
                {
                    monitorDetail.Append(monitor.Bounds.Width);
                    monitorDetail.Append("*");
                    monitorDetail.Append(monitor.Bounds.Height);
                    monitorDetail.Append(";");
                    totMonitors = totMonitors + 1;
                }

                // These lines are appended only after the loop completes, so if enumeration
                // throws, neither the count nor the resolutions appear and only the log entry is
                // written.
                logDataStr.Append("No Of Monitors: ");
                logDataStr.Append(totMonitors);
                logDataStr.Append("\n");

                // With zero monitors the count line is still written but the resolutions line is
                // left out.
                if (totMonitors > 0)
                {
                    logDataStr.Append("System Resolutions: ");
                    logDataStr.Append(monitorDetail);
                    logDataStr.Append("\n");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Unable to fetch System Resolutions");
            }

            logDataStr.Append("Installed Version : ");
            logDataStr.Append(ini.Read("ProductVersion", "General Settings"));
            logDataStr.Append("\n");
            logDataStr.Append("Username: ");
            logDataStr.Append(fbUsername.Text);
            // When the DesktopIconClick login flag is "true", the stored name is added only if it
            // differs from the typed name after lower-casing and trimming, and the four role flags
            // from App follow as Yes/No lines; otherwise a single "Logged-in: No" line is written.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (ini.Read("Username", "DesktopIconClick").ToLower().Trim() != fbUsername.Text.ToLower().Trim())
                {
                    logDataStr.Append("\n");
                    logDataStr.Append("Logged-in Username: ");
                    logDataStr.Append(ini.Read("Username", "DesktopIconClick").ToLower().Trim());
                }
                logDataStr.Append("\n");
                logDataStr.Append("User : ");
                if (App.IsUser)
                {
                    logDataStr.Append("Yes");
                }
                else
                {
                    logDataStr.Append("No");
                }
                logDataStr.Append("\n");
                logDataStr.Append("Sub User : ");
                if (App.IsSubUser)
                {
                    logDataStr.Append("Yes");
                }
                else
                {
                    logDataStr.Append("No");
                }
                logDataStr.Append("\n");
                logDataStr.Append("Sub Admin : ");
                if (App.IsSubAdmin)
                {
                    logDataStr.Append("Yes");
                }
                else
                {
                    logDataStr.Append("No");
                }
                logDataStr.Append("\n");
                logDataStr.Append("Super Admin : ");
                if (App.IsSuperAdmin)
                {
                    logDataStr.Append("Yes");
                }
                else
                {
                    logDataStr.Append("No");
                }
            }
            else
            {
                logDataStr.Append("\n");
                logDataStr.Append("Logged-in: No");
            }
            // This newline closes whichever branch ran above, so "User Contact" always starts on
            // its own line.
            logDataStr.Append("\n");
            logDataStr.Append("User Contact: ");
            logDataStr.Append(fbContactNo.Text);
            logDataStr.Append("\n");
            logDataStr.Append("Public IP :");
            logDataStr.Append(ini.Read("IP", "General Settings"));
            logDataStr.Append("\n");
            logDataStr.Append("Date-Time: ");
            // DateTime.Now.ToString uses the current culture's format, so the layout of this stamp
            // depends on the machine's regional settings.
            logDataStr.Append(DateTime.Now.ToString());
            // CheckRPCServiceStatus returns a non-empty label on every path, so this line is
            // written in every case.
            if (!String.IsNullOrEmpty(serviceStatus))
            {
                logDataStr.Append("\n");
                logDataStr.Append("Service Status: ");
                logDataStr.Append(serviceStatus);
            }

            // With ServiceStarted set to "1", the ServiceType codes map as follows: "2" adds
            // Unattended with the RegSettings host description, "1" adds Instant with the
            // RegSettings Instant description, "3" adds both, and any other value is echoed after
            // "Unknown: ". For example, type "3" with both session flags "1" gives "Enabled: Yes -
            // Unattended <desc> - Instant <desc> - In Session - Instant In Session".
            if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                string strServiceType = ini.Read("ServiceType", "General Settings").Trim();
                string strInSession = ini.Read("InSession", "General Settings").Trim();
                string strInSession_Instant = ini.Read("InstantInSession", "General Settings").Trim();

                logDataStr.Append("\n");
                logDataStr.Append("Enabled: Yes - ");
                if (strServiceType == "2")
                {
                    logDataStr.Append("Unattended");
                    // strServiceType is reused to hold the description once the type code has been
                    // matched.
                    strServiceType = ini.Read("Host Description", "RegSettings").Trim();

                    logDataStr.Append(" " + strServiceType);
                }
                else if (strServiceType == "1")
                {
                    logDataStr.Append("Instant");

                    strServiceType = ini.Read("Host Description", "RegSettings Instant").Trim();
                    logDataStr.Append(" " + strServiceType);
                }
                else if (strServiceType == "3")
                {
                    logDataStr.Append("Unattended");

                    strServiceType = ini.Read("Host Description", "RegSettings").Trim();
                    logDataStr.Append(" " + strServiceType);

                    logDataStr.Append(" - Instant");

                    strServiceType = ini.Read("Host Description", "RegSettings Instant").Trim();
                    logDataStr.Append(" " + strServiceType);

                }
                else
                {
                    logDataStr.Append("Unknown: " + strServiceType);
                }

                if (strInSession == "1")
                {
                    logDataStr.Append(" - In Session");
                }
                if (strInSession_Instant == "1")
                {
                    logDataStr.Append(" - Instant In Session");
                }
            }
            else
            {
                logDataStr.Append("\n");
                logDataStr.Append("Enabled: No");
            }

            // The host list section, preceded by a blank line, appears only when
            // App.LastReadHostList is not blank.
            if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
            {
                logDataStr.Append("\n");
                logDataStr.Append("\n");
                logDataStr.Append("Latest Host List: ");
                logDataStr.Append(App.LastReadHostList.Trim());
                logDataStr.Append("\n");
            }
            logDataStr.Append("\n");
            logDataStr.Append("Suggestion/Issue: ");
            // FbMsgText, the user's message, is also used below to build the mail subject.
            logDataStr.Append(FbMsgText);
            logDataStr.Append("\n");

            // Add Printer Details to Feedback
            string printers = ini.Read("LP", "General Settings");
            // The LP setting is copied as stored, with no formatting of its own.
            logDataStr.Append("\n************Local Printer details************\n");
            logDataStr.Append(printers);
            logDataStr.Append("\n");

            logDataStr.Append("\n************Service Log Starts************\n");
            string svcLogsData = "";
            // svcLogsData is filled by reference; FetchSuiteLogs clears it to "" on any failure,
            // so a missing file gives an empty section between the markers.
            FetchSuiteLogs(ref svcLogsData, "CalvaBexService.txt", 20);
            logDataStr.Append(svcLogsData);
            logDataStr.Append("\n************Service Log Ends************\n");

            // Only when the data-folder service log is missing or blank is the same file name
            // tried in the system folder, and svcLogsData is overwritten with that result.
            if (String.IsNullOrEmpty(svcLogsData.Trim()))
            {
                logDataStr.Append("\n************System Service Log Starts************\n");
                FetchSystemServiceLog(ref svcLogsData, "CalvaBexService.txt", 30);
                logDataStr.Append(svcLogsData);
                logDataStr.Append("\n************System Service Log Ends************\n");
            }

            logDataStr.Append("\n************Desktop Log Starts************\n");
            string uiLogsData = "";
            FetchSuiteLogs(ref uiLogsData, "CalvaBexDesktop.txt", 20);
            logDataStr.Append(uiLogsData);
            logDataStr.Append("\n************Desktop Log Ends************\n");

            // Viewer Logs
            string viewrLogsData;
            string initialFileName = "CalvaBexViewer";
            DirectoryInfo dir = new DirectoryInfo(App.dataPath);
            // Matches any file whose name contains CalvaBexViewer. Each one is then read by name
            // from App.dataPath.
            FileInfo[] viewLogFile = dir.GetFiles("*" + initialFileName + "*.*"); ;
            try
            {
                // Zero matches give a single note line; otherwise each matching file gets its own
                // section titled with its name.
                if (viewLogFile.Length == 0)
                {
                    logDataStr.Append("\n Couldn't find any viewer logs \n");
                }
                else
                {
                    foreach (FileInfo file in viewLogFile)
                    {
                        logDataStr.Append("\n************" + file.Name + " Log Starts************\n");
                        viewrLogsData = "";
                        FetchSuiteLogs(ref viewrLogsData, file.Name, 20);
                        logDataStr.Append(viewrLogsData);
                        logDataStr.Append("\n************" + file.Name + " Log Ends************\n");
                    }
                }
            }
            catch (Exception ex)
            {
                // Sections already appended before an exception stay in the report, and this note
                // follows them.
                logDataStr.Append("\n Couldn't fetch viewer logs \n");
            }

            // From here each known log file gets a section with a fixed title and a 20 KB tail;
            // because FetchSuiteLogs swallows its own errors, a file that is absent still produces
            // its markers with nothing between them.
            logDataStr.Append("\n************FT Viewer Log Starts************\n");
            string ftLog = "";
            FetchSuiteLogs(ref ftLog, "RPCFTlogfile.txt", 20);
            logDataStr.Append(ftLog);
            logDataStr.Append("\n************FT Viewer Log Ends************\n");

            logDataStr.Append("\n************FT Host Log Starts************\n");
            string hostlLog = "";
            FetchSuiteLogs(ref hostlLog, "BranoVologfile.txt", 20);
            logDataStr.Append(hostlLog);
            logDataStr.Append("\n************FT Host Log Ends************\n");

            logDataStr.Append("\n************Downloader Log Starts************\n");
            string downloaderLogsData = "";
            FetchSuiteLogs(ref downloaderLogsData, "RPCDownloaderLogFile.txt", 20);
            logDataStr.Append(downloaderLogsData);
            logDataStr.Append("\n************Downloader Log Ends************\n");

            logDataStr.Append("\n************RPCPing Log Starts************\n");
            string pingLogsData = "";
            FetchSuiteLogs(ref pingLogsData, "RPCPing.txt", 20);
            logDataStr.Append(pingLogsData);
            logDataStr.Append("\n************RPCPing Log Ends************\n");

            logDataStr.Append("\n************Print Trace Starts************\n");
            string printTrace = "";
            FetchSuiteLogs(ref printTrace, "RPCPrintTrace.txt", 20);
            logDataStr.Append(printTrace);
            logDataStr.Append("\n************Print Trace Log Ends************\n");


            logDataStr.Append("\n************Pre-Installer Log Starts************\n");
            string preInstallerLog = "";
            FetchSuiteLogs(ref preInstallerLog, "RPCPreUninstall.log", 20);
            logDataStr.Append(preInstallerLog);
            logDataStr.Append("\n************Pre-Installer Log Ends************\n");

            // The suite log section carries only the tail of RPCSuite.log, even though that log
            // also receives this method's own error entries.
            logDataStr.Append("\n************Suite Log Starts************\n");
            string suiteLog = "";
            FetchSuiteLogs(ref suiteLog, "RPCSuite.log", 20);
            logDataStr.Append(suiteLog);
            logDataStr.Append("\n************Suite Log Ends************\n");

            logDataStr.Append("\n************RPC_DND_CONSOLE Log Starts************\n");
            string file_transfer_log = "";
            FetchSuiteLogs(ref file_transfer_log, "RPC_DND_CONSOLE_Logs.txt", 20);
            logDataStr.Append(file_transfer_log);
            logDataStr.Append("\n************RPC_DND_CONSOLE Log Ends************\n");

            // The DnD-related logs in the sections that follow are read the same way, each from
            // App.dataPath.
            logDataStr.Append("\n************RPCHostDnDlogfile Log Starts************\n");
            string hostDnDLog = "";
            FetchSuiteLogs(ref hostDnDLog, "RPCHostDnDlogfile.txt", 20);
            logDataStr.Append(hostDnDLog);
            logDataStr.Append("\n************RPCHostDnDlogfile Log Ends************\n");

            logDataStr.Append("\n************RPCViewerDnDlogfile Log Starts************\n");
            string viewerDnDLog = "";
            FetchSuiteLogs(ref viewerDnDLog, "RPCViewerDnDlogfile.txt", 20);
            logDataStr.Append(viewerDnDLog);
            logDataStr.Append("\n************RPCViewerDnDlogfile Log Ends************\n");

            logDataStr.Append("\n************RPCDnD Log Starts************\n");
            string dndLog = "";
            FetchSuiteLogs(ref dndLog, "RPCDnD.log", 20);
            logDataStr.Append(dndLog);
            logDataStr.Append("\n************RPCDnD Log Ends************\n");

            logDataStr.Append("\n************RPCUtiltiy Log Starts************\n");
            string rpcUtilityLog = "";
            FetchSuiteLogs(ref rpcUtilityLog, "RPCUtility.txt", 20);
            logDataStr.Append(rpcUtilityLog);
            logDataStr.Append("\n************RPCUtiltiy Log Ends************\n");


            // The body has four fields, EMAIL, SUBJECT, CONTENT and user_email, each URL-encoded
            // and each followed by a literal CRLF and then "&", so the body ends with "&".
            m_fullData = "EMAIL=";
            m_fullData += HttpUtility.UrlEncode("support@vendor.example");
            m_fullData += "\r\n&";            // Start writing full POST data

            m_fullData += "SUBJECT=";
            string subTemp = string.Empty;
            // The subject uses the first 50 characters of the message plus "...". An 80-character
            // message gives a 53-character tail after the "CalvaBexWin : " prefix.
            if (FbMsgText.Length > 50)
            {
                subTemp = FbMsgText.Substring(0, 50) + "...";
            }
            else
            {
                // A message of exactly 50 characters or fewer is used unchanged, with no "..."
                // added.
                subTemp = FbMsgText;
            }
            string sub = "CalvaBexWin : " + subTemp;
            m_fullData += HttpUtility.UrlEncode(sub);
            m_fullData += "\r\n&";

            m_fullData += "CONTENT=";
            // UrlEncode turns spaces into "+" and newlines and non-ASCII characters into percent
            // escapes, so the whole body is ASCII; SendMailThread depends on this when it sizes
            // and encodes the request.
            m_fullData += HttpUtility.UrlEncode(logDataStr.ToString());
            m_fullData += "\r\n&";

            m_fullData += "user_email=";
            m_fullData += HttpUtility.UrlEncode(fbUsername.Text);
            m_fullData += "\r\n&";

            // This runs synchronously on the calling thread, and the result reaches the user only
            // through SentMailResult.
            SendMailThread();
        }

        /// <summary>
        /// Hides the feedback panel, then starts a worker thread that shows a toast through the
        /// dispatcher, sleeps for 7 seconds and closes it again through the dispatcher. The sleep
        /// therefore never blocks the UI thread. Both branches work the same way and differ only in
        /// the message shown.
        /// </summary>
        public void SentMailResult(bool result)
        {
            // The panel is collapsed whatever the result; this runs on the UI thread because
            // SendMailThread reaches it through Dispatcher.Invoke.
            FeedbackGrid.Visibility = Visibility.Collapsed;
            if (result)
            {
                new Thread(() =>
                {
                    ToastPopUp_New popUp = null;
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        popUp = new ToastPopUp_New("", "Error report sent successfully.", NotificationType.Information, true, false);
                        popUp.Show();
                    }));

                    // Dispatcher.Invoke is synchronous, so popUp has already been assigned by the
                    // first call before this sleep starts, and the closing call below sees it.
                    System.Threading.Thread.Sleep(7000);

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        popUp.Close();
                        popUp = null;
                    }));

                }).Start();
            }
            else
            {
                new Thread(() =>
                {
                    ToastPopUp_New popUp = null;
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        popUp = new ToastPopUp_New("", "Unable to send error report. Try again.", NotificationType.Information, true, false);
                        popUp.Show();
                    }));

                    System.Threading.Thread.Sleep(7000);

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        popUp.Close();
                        popUp = null;
                    }));

                }).Start();
            }
        }

        #region Thread To Send Mail

        /// <summary>
        /// Matches SentMailResult's signature so Dispatcher.Invoke can pass the bool result as its
        /// single argument.
        /// </summary>
        public delegate void OnSentMail(bool result);
        /// <summary>
        /// Posts m_fullData as a form and reports true only for an exact 200 OK. Other statuses
        /// that return normally take the else branch, and any exception, including the WebException
        /// that GetResponse throws for error statuses, reports false without being logged.
        /// </summary>
        void SendMailThread()
        {
            OnSentMail OnMailSend = new OnSentMail(SentMailResult);
            try
            {
                HttpWebRequest objHttpWebRequest =
                   (HttpWebRequest)WebRequest.Create("https://notify.example/cgi-bin/Notify_unicode");

                if (objHttpWebRequest != null)
                {
                    objHttpWebRequest.Method = "POST";
                    // The character count can be used as the byte count only because the body is
                    // pure ASCII, so one character encodes to one byte.
                    objHttpWebRequest.ContentLength = m_fullData.Length;
                    objHttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    // The user agent is AGENT followed by App.Version, so the receiving side can
                    // tell which build sent the report.
                    objHttpWebRequest.UserAgent = AGENT + App.Version;
                    Stream requestStream = objHttpWebRequest.GetRequestStream();

                    byte[] bytes = Encoding.ASCII.GetBytes(m_fullData);
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();


                    HttpWebResponse objResponse =
                       (HttpWebResponse)objHttpWebRequest.GetResponse();

                    if (objResponse != null && objResponse.StatusCode == HttpStatusCode.OK)
                    {
                        string responseCode =
                           objResponse.StatusDescription;

                        StreamReader objInputStream =
                           new StreamReader(objResponse.GetResponseStream());

                        // The response body is read to the end and discarded; only the status code
                        // decides the outcome.
                        objInputStream.ReadToEnd();

                        objResponse.Close();
                        objInputStream.Close();
                        // Dispatcher.Invoke runs SentMailResult on the UI thread and returns only
                        // after it completes, and it runs directly if already called on that
                        // thread.
                        this.Dispatcher.Invoke(OnMailSend, true);

                    }
                    else
                    {
                        this.Dispatcher.Invoke(OnMailSend, false);
                    }
                }
            }
            catch (Exception e)
            {
                this.Dispatcher.Invoke(OnMailSend, false);
            }
        }
        #endregion Thread To Send Mail
        /// <summary>
        /// Returns through logsData the tail of App.dataPath + fileName, so dataPath has to end
        /// with a path separator. The file is opened with FileShare.ReadWrite, so logs still held
        /// open for writing by other processes can be read. A file no longer than readLenInKB *
        /// 1024 bytes is read whole; for example, with 20 KB a 15,000-byte or an exactly
        /// 20,480-byte file is returned in full.
        /// </summary>
        void FetchSuiteLogs(ref string logsData, string fileName, int readLenInKB = 20)
        {
            string logFilepath = App.dataPath + fileName;
            // CalvaBexService.txt always gets a 30 KB window, whatever the caller passes, so the 20
            // given by SendFeedbackMail is raised here.
            if (fileName == "CalvaBexService.txt")
            {
                readLenInKB = 30;
            }

            try
            {
                FileStream logFile = new FileStream(logFilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (logFile != null)
                {
                    long len = logFile.Length;
                    long readPos = 0;
                    if (len - (readLenInKB * 1024) > 0)
                    {
                        readPos = (int)(len - (readLenInKB * 1024));
                        // For larger files it seeks readLenInKB * VER_SUITE_BLADE bytes back from
                        // the end, then steps back one byte at a time until it reads a CR or LF,
                        // so the excerpt starts at a line boundary instead of partway through a
                        // line.
                        logFile.Seek(-(readLenInKB * VER_SUITE_BLADE), SeekOrigin.End);
                        char ch = Convert.ToChar(logFile.ReadByte());
                        while (ch != '\n' && ch != '\r')
                        {
                            logFile.Seek(-1, SeekOrigin.Current);
                            ch = Convert.ToChar(logFile.ReadByte());
                            logFile.Seek(-1, SeekOrigin.Current);
                        }
                        // Moving one byte forward past the break found gives the real start
                        // position, and this replaces the estimate set above.
                        readPos = logFile.Seek(1, SeekOrigin.Current);
                    }

                    byte[] logBytes = new byte[len - readPos];
                    if (logBytes != null)
                    {
                        // The excerpt is read with a single Read call and decoded as UTF-8;
                        // starting just after a line break keeps it from beginning inside a
                        // multi-byte character.
                        logFile.Read(logBytes, 0, (int)(len - readPos));
                        logsData = System.Text.Encoding.UTF8.GetString(logBytes);
                    }
                    logFile.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or an I/O error, leaves logsData empty and
                // writes the reason to the suite log.
                logsData = "";
                RPCSuiteLog.WriteLogFile("error fetching log file for feedback: " + ex.Message);
            }
        }



        /// <summary>
        /// Uses the same tail-reading steps as FetchSuiteLogs but reads from the 32-bit system
        /// folder (SysWOW64 on 64-bit Windows, System32 otherwise) and does not apply the
        /// service-file override; it is only called with 30, so the window is 30 KB.
        /// </summary>
        void FetchSystemServiceLog(ref string logsData, string fileName, int readLenInKB = 30)
        {
            try
            {
                string logFilepath = Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86) + "\\" + fileName;
                FileStream logFile = new FileStream(logFilepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (logFile != null)
                {
                    long len = logFile.Length;
                    long readPos = 0;
                    if (len - (readLenInKB * 1024) > 0)
                    {
                        readPos = (int)(len - (readLenInKB * 1024));
                        logFile.Seek(-(readLenInKB * VER_SUITE_BLADE), SeekOrigin.End);
                        char ch = Convert.ToChar(logFile.ReadByte());
                        while (ch != '\n' && ch != '\r')
                        {
                            logFile.Seek(-1, SeekOrigin.Current);
                            ch = Convert.ToChar(logFile.ReadByte());
                            logFile.Seek(-1, SeekOrigin.Current);
                        }
                        readPos = logFile.Seek(1, SeekOrigin.Current);
                    }

                    byte[] logBytes = new byte[len - readPos];
                    if (logBytes != null)
                    {
                        logFile.Read(logBytes, 0, (int)(len - readPos));
                        logsData = Encoding.UTF8.GetString(logBytes);
                    }
                    logFile.Close();
                }
            }
            catch (Exception ex)
            {
                // Failure here also clears logsData, which overwrites whatever the earlier
                // data-folder read put in the caller's variable.
                logsData = "";
                RPCSuiteLog.WriteLogFile("error fetching system log file for feedback: " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Shows the SSO login panel or the standard login panel depending on bSSOLogin, collapses
        /// every other working panel, widens AlwaysOnRPCGrid to span three columns and shows the
        /// sign-up panel.
        /// </summary>
        private void LoginLabel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (bSSOLogin)
            {
                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Visible;
            }
            else
            {
                LoginGrid.Visibility = Visibility.Visible;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
            }
            OneTimeRPCGrid.Visibility = Visibility.Collapsed;
            ConnectOneTimeRPCGrid.Visibility = Visibility.Collapsed;
            Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            SignUpNowGrid.Visibility = Visibility.Visible;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;
            ConfigureNowGrid.Visibility = Visibility.Collapsed;
            // SignUpNowGrid has just been made visible, so the condition is false here and the
            // list always gets the 34-unit bottom margin.
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
            else
                GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
            // Focus moves to the username box whichever login panel was shown.
            username.Focus();
        }
    }
}
