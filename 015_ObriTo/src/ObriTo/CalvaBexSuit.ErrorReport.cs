/*
 * Builds a support report about this machine and the installed product, then hands it off as
 * URL-encoded form data for mailing. SendErrorReport picks one of two builders from the Fbfailed
 * setting: SendErrorReportE2Upload writes a system summary, and SendFeedbackMail writes the same
 * summary plus the contents of many local log files. Both first get a report ID and start a
 * background STA thread that uploads logs using the shared ErrorReportUniqueID and ErrorReportDate
 * fields. The body is then filled from the shared ini reader, WMI, monitor and service queries.
 * The encoded text is stored in the shared m_fullData field just before a send-mail thread is
 * started, and that call is passed only the bUserClicked flag.
 */
using ObriTo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using System.Web;
using System.Windows.Interop;
using Microsoft.Win32;
using System.ComponentModel;
using System.Security.Cryptography;
using WebSocketSharp;
using Newtonsoft.Json;
using System.Threading;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows.Media.Animation;


namespace ObriTo
{
    public partial class RemotePCSuit :Window, INotifyPropertyChanged
    {
        #region ErrorReport

        /// <summary>
        /// Maps the running Windows version number to a product name, and is used only when
        /// GetOSName returns nothing. The result starts as OSVersion.ToString(), so a major version
        /// not handled below, or an unlisted minor under major 5 or 6, is reported in that raw
        /// form. For example, major 6 minor 4 falls through every branch and returns the raw
        /// string.
        /// </summary>
        private string GetCustomOSName()
        {
            string sOsName = System.Environment.OSVersion.ToString();
            try
            {
                // Only majors 3, 4, 5, 6 and 10 are matched. Each matched case only overwrites
                // sOsName and then breaks.
                switch (System.Environment.OSVersion.Version.Major)
                {
                    case 3:
                        sOsName = "Windows NT 3.51";
                        break;
                    case 4:
                        sOsName = "Windows NT 4.0";
                        break;
                    case 5:
                        if (System.Environment.OSVersion.Version.Minor == 0)
                        {
                            sOsName = "Windows 2000";
                        }
                        else if (System.Environment.OSVersion.Version.Minor == 1)
                        {
                            sOsName = "Windows XP";
                        }
                        else if (System.Environment.OSVersion.Version.Minor == 2)
                        {
                            try
                            {
                                // Every server/desktop pair is decided by this same platform
                                // comparison on the result of ToString(). If evaluating it throws,
                                // the inner catch picks the desktop name of the pair, such as
                                // "Windows XP" here.
                                if (System.Environment.OSVersion.Platform.ToString().Equals('3'))
                                {
                                    sOsName = "Windows Server 2003";
                                }
                                else
                                    sOsName = "Windows XP";
                            }
                            catch (Exception)
                            {
                                sOsName = "Windows XP";
                            }
                        }
                        break;

                    // Under major 6, minors 0 to 3 each choose between a server name and a desktop
                    // name. For example, minor 1 gives "Windows 7" whenever the platform
                    // comparison is false.
                    case 6:
                        if (System.Environment.OSVersion.Version.Minor == 0)
                        {
                            try
                            {
                                if (System.Environment.OSVersion.Platform.ToString().Equals('3'))
                                {
                                    sOsName = "Windows Server 2008";
                                }
                                else
                                    sOsName = "Windows Vista";
                            }
                            catch (Exception)
                            {
                                sOsName = "Windows Vista";
                            }
                        }
                        else if (System.Environment.OSVersion.Version.Minor == 1)
                        {
                            try
                            {
                                if (System.Environment.OSVersion.Platform.ToString().Equals('3'))
                                {
                                    sOsName = "Windows Server 2008 R2";
                                }
                                else
                                    sOsName = "Windows 7";
                            }
                            catch (Exception)
                            {
                                sOsName = "Windows 7";
                            }
                        }
                        else if (System.Environment.OSVersion.Version.Minor == 2)
                        {
                            try
                            {
                                if (System.Environment.OSVersion.Platform.ToString().Equals('3'))
                                {
                                    sOsName = "Windows Server 2012";
                                }
                                else
                                    sOsName = "Windows 8";
                            }
                            catch (Exception)
                            {
                                sOsName = "Windows 8";
                            }

                        }
                        else if (System.Environment.OSVersion.Version.Minor == 3)
                        {
                            try
                            {
                                if (System.Environment.OSVersion.Platform.ToString().Equals('3'))
                                {
                                    sOsName = "Windows Server 2012 R2";
                                }
                                else
                                    sOsName = "Windows 8.1";
                            }
                            catch (Exception)
                            {
                                sOsName = "Windows 8.1";
                            }
                        }
                        break;

                    // Major 10 has no minor check, so every 10.x version goes through the same
                    // single server/desktop choice.
                    case 10:
                        try
                        {
                            if (System.Environment.OSVersion.Platform.ToString().Equals('3'))
                            {
                                sOsName = "Windows Server 2016";
                            }
                            else
                                sOsName = "Windows 10";
                        }
                        catch (Exception)
                        {
                            sOsName = "Windows 10";
                        }
                        break;
                }

            }
            catch (Exception)
            {
                // If anything in the switch throws, the result is reset to the raw OSVersion
                // string rather than a partly chosen name.
                sOsName = System.Environment.OSVersion.ToString();
            }
            return sOsName ;
        }

        
        /// <summary>
        /// Asks WMI in the local root\CIMV2 namespace for the Name of each Win32_Processor and
        /// joins them with Environment.NewLine. For example, two entries "A" and "B" give "A", a
        /// newline, then "B". On any failure, such as a connect error, a query error or a null
        /// Name, the exception is logged and whatever was gathered so far is returned, which may be
        /// empty. Callers leave out the Processor line when the result is blank.
        /// </summary>
        private string GetProcessorDetail()
        {
            string sProcessor = string.Empty;
            try
            {

                string machineName = "localhost";
                // The format string produces \\localhost\root\CIMV2, so the query always targets
                // this machine. A null ConnectionOptions means the default options are used.
                ManagementScope scope = new ManagementScope(String.Format("\\\\{0}\\root\\CIMV2", machineName), null);
                // Connect throws if the namespace cannot be reached; the catch below turns that
                // into a log entry and an empty result.
                scope.Connect();

                ObjectQuery query = new ObjectQuery("SELECT Name FROM Win32_Processor");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // While nothing non-blank has been collected, the current name replaces the
                    // string instead of being appended, so no leading newline appears. A blank
                    // first name is therefore overwritten by the next one.
                    if (string.IsNullOrEmpty(sProcessor.Trim()))
                    {
                        sProcessor = queryObj["Name"].ToString();
                        continue;
                    }
                    else
                        sProcessor = sProcessor + Environment.NewLine + queryObj["Name"].ToString();
                }

            }
            catch (Exception e)
            {
                // Only the message and stack trace are logged. The caller cannot tell a failed
                // query from a machine with no processor names.
                RPCSuiteLog.WriteLogFile(string.Format("Exception {0} Trace {1}", e.Message, e.StackTrace));
            }
            return sProcessor;
        }


        /// <summary>
        /// Entry point for sending a report. An Fbfailed value under General Settings of exactly
        /// "1" routes to SendFeedbackMail, which puts log contents in the mail body. Any other
        /// value, including empty, routes to SendErrorReportE2Upload. subFolderPath is passed
        /// through unchanged to GetErrorReportId. Exceptions from either path are caught and logged
        /// here, so a failed report does not reach the caller.
        /// </summary>
        public void SendErrorReport(string sfbUsername, string sfbContactNo, string sErrorMsg,
            bool bUserClicked,
            string subFolderPath = "")
        {

            try
            {
                var fbFailed = ini.Read("Fbfailed", "General Settings");
                if (fbFailed == "1")
                    SendFeedbackMail(sfbUsername, sfbContactNo, sErrorMsg,bUserClicked,subFolderPath);
                else
                    SendErrorReportE2Upload(sfbUsername, sfbContactNo, sErrorMsg, bUserClicked, subFolderPath);
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception at SendErrorReport : " + e.Message);
            }
        }

        /// <summary>
        /// Builds the summary report without log contents and queues it for mailing. With
        /// bUserClicked true, the username, contact and the user's message are included, and the
        /// subject comes from that message. Otherwise the message becomes "Error Report From Web"
        /// and the username is read from the DesktopIconClick section. The order is: get IDs, start
        /// the upload thread, build the body, encode the form, store it in m_fullData, then start
        /// the mail thread.
        /// </summary>
        public void SendErrorReportE2Upload(string sfbUsername, string sfbContactNo, string sErrorMsg,
            bool bUserClicked,
            string subFolderPath)
        {
            if (bUserClicked)
            {
                // FbMsgText is cleared here and later set to sErrorMsg; the subject of a
                // user-clicked report is cut from that field.
                FbMsgText = string.Empty;

                IniFileForUnicode iniHostDesc = new IniFileForUnicode("HostDesc.ini");
                iniHostDesc.ReadUnicodeData("Host Description", "RegSettings");
            }

            // Both locals stay empty if GetSetupType or GetErrorReportId throws. The report is
            // still built and sent in that case, with an empty ErrorReport ID line.
            string sErrorReportID = string.Empty;
            string setuptype = string.Empty;

            try
            {
                setuptype = GetSetupType();
                sErrorReportID = GetErrorReportId(bUserClicked, subFolderPath);

                // ErrorReportUniqueID and PerformanceErrorReportID are shared fields, not locals.
                // They are logged after GetErrorReportId, and read again by the upload thread and
                // by the Performance Error Report Path line.
                RPCSuiteLog.WriteLogFile("ErrorReportUniqueID : "+ErrorReportUniqueID);
                RPCSuiteLog.WriteLogFile("Classic ErrorReportID : " + sErrorReportID);
                RPCSuiteLog.WriteLogFile("PerformanceErrorReportID : " + PerformanceErrorReportID);

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetUnquieID : " + ex.ToString());
            }

            try
            {
                // The upload runs on its own thread so building the report continues at once. The
                // lambda reads the ErrorReportUniqueID and ErrorReportDate fields when the thread
                // runs, while setuptype is the local captured above. The thread is never joined,
                // so the mail can be sent before the upload finishes.
                System.Threading.Thread UploadLogsThread = new System.Threading.Thread(() =>
                {
                UploadLogstoDrive(ErrorReportUniqueID, ErrorReportDate, setuptype);
            });
                // The apartment state must be set before Start, because calling SetApartmentState
                // on a thread that has already started throws.
                UploadLogsThread.SetApartmentState(System.Threading.ApartmentState.STA);
                UploadLogsThread.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UploadLogstoDriveThread [" + ex.ToString() + "]");
            }

            FbMsgText = sErrorMsg;
            StringBuilder sb = new StringBuilder();

            // A missing or empty ReleaseDate setting falls back to a fixed date string, so the
            // first body line always has a value.
            string sReleaseDate = ini.Read("ReleaseDate", "General Settings");
            if (string.IsNullOrEmpty(sReleaseDate))
            {
                sReleaseDate = "17th May 2018";
            }

            sb.Append("CalvaBex Release Date: " + sReleaseDate + "\n");

            //OS
            sb.Append("Operating System: ");
            // GetOSName is tried first. GetCustomOSName is called only when GetOSName returns null
            // or an empty string.
            string myOSName = GetOSName();
            if (string.IsNullOrEmpty(myOSName))
            {
                myOSName = GetCustomOSName();
            }

            //is64bit
            string is64bit = ini.Read("Is64Bit", "General Settings");
            // The OS name is written only when Is64Bit is exactly "1" or "0". For any other value,
            // including a missing setting, the Operating System line keeps just its label before
            // the newline.
            if (is64bit == "1")
                sb.Append(myOSName + "(64 bit)");
            else if (is64bit == "0")
                sb.Append(myOSName + "(32 bit)");
            sb.Append("\n");

            //mac id
            string sMacId = ini.Read("ID", "General Settings").Trim();
            // The MAC-ID and Processor lines are left out entirely when their values are blank.
            // The HW and SendKeyCombinationsEnabled lines below are always written, even with
            // empty values.
            if (!string.IsNullOrEmpty(sMacId))
            {
                sb.Append("MAC-ID: ");
                sb.Append(sMacId);
                sb.Append("\n");
            }

            string sProcessor = GetProcessorDetail();
            if (!string.IsNullOrEmpty(sProcessor.Trim()))
            {
                sb.Append("Processor: ");
                sb.Append(sProcessor);
                sb.Append("\n");
            }

            //hw
            string sHW = ini.Read("HostHW", "Advanced Settings");
            sb.Append("HW: ");
            sb.Append(sHW);
            sb.Append("\n");
            
            //SendKC
            string sSendKC = ini.Read("KeyC", "General Settings");
            sb.Append("SendKeyCombinationsEnabled: ");
            sb.Append(sSendKC);
            sb.Append("\n");

            try
            {
                //No of Monitors
                int i = 0;
                StringBuilder sbResolution = new StringBuilder();
                // Each monitor adds width*height followed by a semicolon, so two monitors give
                // e.g. "1920*1080;1280*1024;" with a trailing semicolon. The count is written
                // before the list. If enumerating the monitors throws, nothing from this block
                // reaches sb, because all appends to sb come after the loop.
                foreach (Monitor mn in Monitor.AllMonitors)
                {
                    sbResolution.Append(mn.Bounds.Width);
                    sbResolution.Append("*");
                    sbResolution.Append(mn.Bounds.Height);
                    sbResolution.Append(";");
                    i++; 
                }
                sb.Append("No Of Monitors: " + "");
                sb.Append(i);
                sb.Append("\n");

                //System Resolution
                if (i > 0)
                {
                    sb.Append("System Resolutions: ");
                    sb.Append(sbResolution);
                    sb.Append("\n");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Unable to fetch System Resolutions");
            }

            //Version
            sb.Append("Installed Version : ");
            // No newline follows the version; each later optional line starts with its own "\n",
            // so the line order stays correct whichever ones are present.
            sb.Append(ini.Read("ProductVersion","General Settings"));

            // This Username line appears only for user-clicked reports. Web reports carry their
            // username only in the form's user_email field.
            if (bUserClicked)
            {
                // username
                sb.Append("\n");
                sb.Append("Username: ");
                sb.Append(sfbUsername);
            }

            // Only the exact string "true" in DesktopIconClick/Login counts as logged in. That
            // adds the four role flags read from App. Anything else writes "Logged-in: No".
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                // Both names are trimmed and lower-cased, so "Bob " and "bob" match and no extra
                // line is written. For web reports this compares against the caller's argument,
                // because sfbUsername is only replaced further down.
                if (ini.Read("Username", "DesktopIconClick").ToLower().Trim() != sfbUsername.ToLower().Trim())
                {
                    sb.Append("\n");
                    sb.Append("Logged-in Username: ");
                    sb.Append(ini.Read("Username", "DesktopIconClick").ToLower().Trim());
                }

                sb.Append("\n");
                sb.Append("User : ");
                if (App.IsUser)
                {
                    sb.Append("Yes");
                }
                else
                {
                    sb.Append("No");
                }
                sb.Append("\n");
                sb.Append("Sub User : ");
                if (App.IsSubUser)
                {
                    sb.Append("Yes");
                }
                else
                {
                    sb.Append("No");
                }
                sb.Append("\n");
                sb.Append("Sub Admin : ");
                if (App.IsSubAdmin)
                {
                    sb.Append("Yes");
                }
                else
                {
                    sb.Append("No");
                }
                sb.Append("\n");
                sb.Append("Super Admin : ");
                if (App.IsSuperAdmin)
                {
                    sb.Append("Yes");
                }
                else
                {
                    sb.Append("No");
                }
            }
            else
            {
                sb.Append("\n");
                sb.Append("Logged-in: No");
            }

            // The contact number, like the Username line, is written only for user-clicked
            // reports.
            if (bUserClicked)
            {
                sb.Append("\n");
                // usernumber
                sb.Append("User Contact: ");
                sb.Append(sfbContactNo);
            }
            sb.Append("\n");
            //public ip
            sb.Append("Public IP :");
            sb.Append(ini.Read("IP", "General Settings"));
            sb.Append("\n");
            //timestamp
            sb.Append("Date-Time: ");
            // DateTime.Now.ToString() uses local time in the current culture's format, so the
            // stamp's layout depends on the machine's regional settings.
            sb.Append(DateTime.Now.ToString());

            #region service running
            // CheckRPCServiceStatus(true) and CheckRPCServiceStatus(false) supply the two service
            // lines. Each line is written only when its call returns a non-empty string.
            string sServRunning = CheckRPCServiceStatus(true);
            if (!string.IsNullOrEmpty(sServRunning))
            {
                sb.Append("\n");
                sb.Append("RPC Service Status: ");
                sb.Append(sServRunning);
            }
            string sRPCServRunning = CheckRPCServiceStatus(false);
            if (!string.IsNullOrEmpty(sRPCServRunning))
            {
                sb.Append("\n");
                sb.Append("RPCPerformanceService Status: ");
                sb.Append(sRPCServRunning);
            }
            #endregion

            // Host details are added only when ServiceStarted is "1" after trimming; any other
            // value writes "Enabled: No".
            if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                try
                {
                    string sHostCompactIp = ini.Read("HostLocalIP", "General Settings");

                    sb.Append("\n");
                    sb.Append("Host Local IP : ");
                    sb.Append(" " + sHostCompactIp);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ reding host local/Public ip");
                }

                string sHostType = ini.Read("ServiceType", "General Settings").Trim();
                string sinSession = ini.Read("InSession", "General Settings").Trim();
                string sInstantinSession = ini.Read("InstantInSession", "General Settings").Trim();
                sb.Append("\n");
                sb.Append("Enabled: Yes - ");

                // ServiceType "2" reports Unattended with the Unicode description from
                // HostDesc.ini. "1" reports Instant with the trimmed description from the main
                // ini. "3" reports both in that order. Any other value leaves "Enabled: Yes - "
                // with no type after it.
                if (sHostType == "2")
                {
                    sb.Append("Unattended");
                    IniFileForUnicode iniHostDesc = new IniFileForUnicode("HostDesc.ini");
                    string sHostText = iniHostDesc.ReadUnicodeData("Host Description", "RegSettings");
                    sb.Append(" " + sHostText);
                }
                else if (sHostType == "1")
                {
                    sb.Append("Instant");
                    string sHostText = ini.Read("Host Description", "RegSettings Instant").Trim();
                    sb.Append(" " + sHostText);
                }
                else if (sHostType == "3")
                {
                    sb.Append("Unattended");
                    string flag5 = ini.Read("flag5", "RegSettings");
                    string sHostText = string.Empty;
                    IniFileForUnicode iniHostDesc = new IniFileForUnicode("HostDesc.ini");
                    sHostText = iniHostDesc.ReadUnicodeData("Host Description", "RegSettings");
                    sb.Append(" " + sHostText);
                    sb.Append(" - Instant");
                    sHostText = ini.Read("Host Description", "RegSettings Instant").Trim();
                    sb.Append(" " + sHostText);
                }

                // The two session suffixes are checked separately, so both can appear. For
                // example: "Enabled: Yes - Instant desc - In Session - Instant In Session".
                if (sinSession == "1")
                {
                    sb.Append(" - In Session");
                }
                if (sInstantinSession == "1")
                {
                    sb.Append(" - Instant In Session");
                }
            }
            else
            {
                sb.Append("\n");
                sb.Append("Enabled: No");

            }

            //errorreportid
            sb.Append("\n");
            sb.Append("ErrorReport ID : " + sErrorReportID);

            // For reports the user did not start, the message and username are replaced here. This
            // happens after the body's username section is written but before the Suggestion line,
            // the subject and user_email are built.
            if (!bUserClicked)
            {
                sErrorMsg = "Error Report From Web";
                sfbUsername = ini.Read("Username", "DesktopIconClick").ToLower().Trim();
         }

            
            // The path is the shared PerformanceErrorReportID followed by a fixed zip name. If
            // that ID is empty or null, the line reads just "/calvabex-performance-host-log.zip".
            string performanceErrorReportPath = PerformanceErrorReportID + "/calvabex-performance-host-log.zip";

            sb.Append("\n");
            sb.Append("Performance Error Report Path: ");
            sb.Append(performanceErrorReportPath);
            sb.Append("\n");

            //fb message
            sb.Append("Suggestion/Issue: ");
            sb.Append(sErrorMsg);
            sb.Append("\n");

            //Local Printer Install count
            sb.Append("Local Printers : ");

            // The LP setting is copied as stored; an empty value still writes the label.
            string localPrinterCount = ini.Read("LP", "General Settings");
            sb.Append(localPrinterCount);
            sb.Append("\n");

            try
            {
                // The version is read from the assembly metadata of the executable under Program
                // Files. If the file is absent, the line is written with a blank value. If reading
                // the metadata throws, for example for a file that is not a .NET assembly, the
                // line is left out and the error is logged.
                string clientprinterLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\CalvaBexPrinter\\CalvaBexPrinter.exe";

                if (System.IO.File.Exists(clientprinterLocation))
                {
                    string clientprinter = System.Reflection.AssemblyName.GetAssemblyName(clientprinterLocation).Version.ToString();

                    sb.Append("CalvaBex Printer version : ");
                    sb.Append(clientprinter);
                    sb.Append("\n");
                }
                else
                {
                    sb.Append("CalvaBex Printer version : ");
                    sb.Append(" ");
                    sb.Append("\n");

                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ Printerversion added case [" + ex.ToString() + "]");


            }


            

            // The payload is a set of key=value fields, with each value URL-encoded and each field
            // followed by "\r\n&". The keys are EMAIL, SUBJECT, CONTENT and user_email, in that
            // order. The separators themselves are not encoded.
            string emailData = "EMAIL=";
            emailData += HttpUtility.UrlEncode("support@helpdesk.example");
            emailData += "\r\n&";
            emailData += "SUBJECT=";

            string strFbMsg = string.Empty;
            // A user-clicked subject uses FbMsgText cut to 50 characters plus "..." when it is
            // longer. For example, a 60-character message becomes its first 50 characters followed
            // by "...", while a message of exactly 50 stays whole. A web report uses the replaced
            // message in full.
            if (bUserClicked)
            {
                if (FbMsgText.Length > 50)
                    strFbMsg = FbMsgText.Substring(0, 50) + "...";
                else
                    strFbMsg = FbMsgText;
            }
            else
                strFbMsg = sErrorMsg;

            // Every subject starts with "CalvaBexWin : ", followed by the chosen text.
            string strSubject = "CalvaBexWin : " + strFbMsg;
            emailData += HttpUtility.UrlEncode(strSubject);
            emailData += "\r\n&";
            emailData += "CONTENT=";
            emailData += HttpUtility.UrlEncode(sb.ToString());
            emailData += "\r\n&";
            emailData += "user_email=";
            emailData += HttpUtility.UrlEncode(sfbUsername);
            emailData += "\r\n&";

            // m_fullData is assigned before SendMailThread is started, because that call receives
            // only the bUserClicked flag.
            m_fullData = emailData;
            SendMailThread(bUserClicked);
        }

        /// <summary>
        /// Builds the long report: the same system summary as SendErrorReportE2Upload, plus the
        /// last cached host list and the text of many log files, each between start and end marker
        /// lines. Unlike the summary path, the Username and User Contact lines are always written.
        /// FbMsgText is never assigned here, so the subject of a user-clicked report uses whatever
        /// value that field already holds. The defaults let it be called with no arguments as a
        /// user-clicked report.
        /// </summary>
        public void SendFeedbackMail(string sfbUsername = "", string sfbContactNo = "", string sErrorMsg = "",
            bool bUserClicked = true,
            string subFolderPath = "")
        {
            string sErrorReportID = string.Empty;
            string setuptype = string.Empty;

            try
            {
                setuptype = GetSetupType();
                sErrorReportID = GetErrorReportId(bUserClicked, subFolderPath);

                RPCSuiteLog.WriteLogFile("ErrorReportUniqueID : " + ErrorReportUniqueID);
                RPCSuiteLog.WriteLogFile("Classic ErrorReportID : " + sErrorReportID);
                RPCSuiteLog.WriteLogFile("PerformanceErrorReportID : " + PerformanceErrorReportID);

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetUnquieID : " + ex.ToString());
            }

            // Same background upload as the summary path. It is started before the slow log
            // reading below, so both proceed in parallel.
            try
            {
                System.Threading.Thread UploadLogsThread = new System.Threading.Thread(() =>
                {
                    UploadLogstoDrive(ErrorReportUniqueID, ErrorReportDate, setuptype);
                });
                UploadLogsThread.SetApartmentState(System.Threading.ApartmentState.STA);
                UploadLogsThread.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UploadLogstoDriveThread [" + ex.ToString() + "]");
            }

            // Here the web substitution happens before the body is built. For web reports, the
            // Username line therefore shows the name from DesktopIconClick rather than the
            // argument.
            if (!bUserClicked)
            {
                sErrorMsg = "Error Report From Web";
                sfbUsername = ini.Read("Username", "DesktopIconClick").ToLower().Trim();
            }

            StringBuilder sb = new StringBuilder();
            string sReleaseDate = ini.Read("ReleaseDate", "General Settings");
            if (string.IsNullOrEmpty(sReleaseDate))
            {
                sReleaseDate = "17th May 2018";
            }
            sb.Append("CalvaBex Release Date: " + sReleaseDate + "\n");

            //OS
            sb.Append("Operating System: ");
            string myOSName = GetOSName();
            if (string.IsNullOrEmpty(myOSName))
            {
                myOSName = GetCustomOSName();
            }

            //is64bit
            string is64bit = ini.Read("Is64Bit", "General Settings");
            if (is64bit == "1")
                sb.Append(myOSName + "(64 bit)");
            else if (is64bit == "0")
                sb.Append(myOSName + "(32 bit)");
            sb.Append("\n");

            //mac id
            string sMacId = ini.Read("ID", "General Settings").Trim();
            if (!string.IsNullOrEmpty(sMacId))
            {
                sb.Append("MAC-ID: ");
                sb.Append(sMacId);
                sb.Append("\n");
            }

            string sProcessor = GetProcessorDetail();
            if (!string.IsNullOrEmpty(sProcessor.Trim()))
            {
                sb.Append("Processor: ");
                sb.Append(sProcessor);
                sb.Append("\n");
            }

            //hw
            string sHW = ini.Read("HostHW", "Advanced Settings");
            sb.Append("HW: ");
            sb.Append(sHW);
            sb.Append("\n");

            //SendKC
            string sSendKC = ini.Read("KeyC", "General Settings");
            sb.Append("SendKeyCombinationsEnabled: ");
            sb.Append(sSendKC);
            sb.Append("\n");


            try
            {
                //No of Monitors
                int i = 0;
                StringBuilder sbResolution = new StringBuilder();
                foreach (Monitor mn in Monitor.AllMonitors)
                {
                    sbResolution.Append(mn.Bounds.Width);
                    sbResolution.Append("*");
                    sbResolution.Append(mn.Bounds.Height);
                    sbResolution.Append(";");
                    i++;
                }
                sb.Append("No Of Monitors: " + "");
                sb.Append(i);
                sb.Append("\n");

                //System Resolution
                if (i > 0)
                {
                    sb.Append("System Resolutions: ");
                    sb.Append(sbResolution);
                    sb.Append("\n");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Unable to fetch System Resolutions");
            }


            //Version
            sb.Append("Installed Version : ");
            sb.Append(ini.Read("ProductVersion", "General Settings"));
            // username
            sb.Append("\n");
            sb.Append("Username: ");
            sb.Append(sfbUsername);

            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                // When sfbUsername has already been replaced from the ini, this comparison
                // matches, and the Logged-in Username line is skipped for web reports.
                if (ini.Read("Username", "DesktopIconClick").ToLower().Trim() != sfbUsername.ToLower().Trim())
                {
                    sb.Append("\n");
                    sb.Append("Logged-in Username: ");
                    sb.Append(ini.Read("Username", "DesktopIconClick").ToLower().Trim());
                }


                sb.Append("\n");
                sb.Append("User : ");
                if (App.IsUser)
                {
                    sb.Append("Yes");
                }
                else
                {
                    sb.Append("No");
                }
                sb.Append("\n");
                sb.Append("Sub User : ");
                if (App.IsSubUser)
                {
                    sb.Append("Yes");
                }
                else
                {
                    sb.Append("No");
                }
                sb.Append("\n");
                sb.Append("Sub Admin : ");
                if (App.IsSubAdmin)
                {
                    sb.Append("Yes");
                }
                else
                {
                    sb.Append("No");
                }
                sb.Append("\n");
                sb.Append("Super Admin : ");
                if (App.IsSuperAdmin)
                {
                    sb.Append("Yes");
                }
                else
                {
                    sb.Append("No");
                }
            }
            else
            {
                sb.Append("\n");
                sb.Append("Logged-in: No");

            }

            // The contact line is written even when sfbContactNo is empty, so the label always
            // appears.
            sb.Append("\n");
            // usernumber
            sb.Append("User Contact: ");
            sb.Append(sfbContactNo);
            sb.Append("\n");

            sb.Append("Public IP :");
            sb.Append(ini.Read("IP", "General Settings"));
            sb.Append("\n");

            //timestamp
            sb.Append("Date-Time: ");
            sb.Append(DateTime.Now.ToString());

            #region service running
            string sServRunning = CheckRPCServiceStatus(true);
            if (!string.IsNullOrEmpty(sServRunning))
            {
                sb.Append("\n");
                sb.Append("RPC Service Status: ");
                sb.Append(sServRunning);
            }
            string sRPCServRunning = CheckRPCServiceStatus(false);
            if (!string.IsNullOrEmpty(sRPCServRunning))
            {
                sb.Append("\n");
                sb.Append("RPCPerformanceService Status: ");
                sb.Append(sRPCServRunning);
            }
            #endregion

            if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                try
                {
                    string sHostCompactIp = ini.Read("HostLocalIP", "General Settings");

                    sb.Append("\n");
                    sb.Append("Host Local IP : ");
                    sb.Append(" " + sHostCompactIp);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ reding host local/Public ip");
                }

                string sHostType = ini.Read("ServiceType", "General Settings").Trim();
                string sinSession = ini.Read("InSession", "General Settings").Trim();
                string sInstantinSession = ini.Read("InstantInSession", "General Settings").Trim();
                sb.Append("\n");
                sb.Append("Enabled: Yes - ");

                if (sHostType == "2")
                {
                    sb.Append("Unattended");
                    IniFileForUnicode iniHostDesc = new IniFileForUnicode("HostDesc.ini");
                    string sHostText = iniHostDesc.ReadUnicodeData("Host Description", "RegSettings");
                    sb.Append(" " + sHostText);
                }
                else if (sHostType == "1")
                {
                    sb.Append("Instant");
                    string sHostText = ini.Read("Host Description", "RegSettings Instant").Trim();
                    sb.Append(" " + sHostText);
                }
                else if (sHostType == "3")
                {
                    sb.Append("Unattended");
                    string flag5 = ini.Read("flag5", "RegSettings");
                    string sHostText = string.Empty;
                    IniFileForUnicode iniHostDesc = new IniFileForUnicode("HostDesc.ini");
                    sHostText = iniHostDesc.ReadUnicodeData("Host Description", "RegSettings");
                    sb.Append(" " + sHostText);
                    sb.Append(" - Instant");
                    sHostText = ini.Read("Host Description", "RegSettings Instant").Trim();
                    sb.Append(" " + sHostText);
                }

                if (sinSession == "1")
                {
                    sb.Append(" - In Session");
                }
                if (sInstantinSession == "1")
                {
                    sb.Append(" - Instant In Session");
                }
            }
            else
            {
                sb.Append("\n");
                sb.Append("Enabled: No");

            }

            //errorreportid
            sb.Append("\n");
            sb.Append("ErrorReport ID : " + sErrorReportID);

            string performanceErrorReportPath = PerformanceErrorReportID + "/calvabex-performance-host-log.zip";

            sb.Append("\n");
            sb.Append("Performance Error Report Path: ");
            sb.Append(performanceErrorReportPath);
            // The host list section is added only when App.LastReadHostList has non-whitespace
            // text, and it is written trimmed.
            if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
            {
                sb.Append("\n");
                sb.Append("\n");
                sb.Append("Latest Host List: ");
                sb.Append(App.LastReadHostList.Trim());
                sb.Append("\n");
            }
            //fb message
            sb.Append("\n");
            sb.Append("Suggestion/Issue: ");
            sb.Append(sErrorMsg);
            sb.Append("\n");

            //Local Printer Install count
            sb.Append("Local Printers : ");

            string localPrinterCount = ini.Read("LP", "General Settings");
            sb.Append(localPrinterCount);
            sb.Append("\n");

            try
            {
                string clientprinterLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\CalvaBexPrinter\\CalvaBexPrinter.exe";

                if (System.IO.File.Exists(clientprinterLocation))
                {
                    string clientprinter = System.Reflection.AssemblyName.GetAssemblyName(clientprinterLocation).Version.ToString();

                    sb.Append("CalvaBex Printer version : ");
                    sb.Append(clientprinter);
                    sb.Append("\n");
                }
                else
                {
                    sb.Append("CalvaBex Printer version : ");
                    sb.Append(" ");
                    sb.Append("\n");

                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ Printerversion added case [" + ex.ToString() + "]");


            }
            #region appendPerformaceLogFiles


            // Each fetch helper below fills its string through a ref parameter. Whatever text it
            // leaves there is appended between the marker lines, even when that text is empty.
            sb.Append("\n************Performance logs start************\n");

            string sPerfLogFetchErrMsg = "";
            FetchCodecJsonFile(ref sPerfLogFetchErrMsg, 30);
            sb.Append(sPerfLogFetchErrMsg);

            sb.Append("\n");

            //RPCPerformanceService
            string perfLogsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string genericPerfLogsFolder = perfLogsFolder + "\\CalvaBex Performance Host\\Logs\\";
            string rpcperformanceservice = genericPerfLogsFolder + "RPCPerformanceService.log";
            string pluginInstaller = genericPerfLogsFolder + "PluginInstaller.log";
            string performanceSetup = genericPerfLogsFolder + "PerformanceSetup.log";


            // The performance host logs are added only when the product name is exactly "CalvaBex".
            if ("CalvaBex" == App.ProductName)
            {
                sb.Append("\n************RPCPerformanceService start************\n");
                string sRPCPerformanceError = "";
                FetchCodecLogFiles(ref sRPCPerformanceError, rpcperformanceservice, 30);
                sb.Append(sRPCPerformanceError);
                sb.Append("\n");
                sb.Append("\n************RPCPerformanceService end************\n");

                sb.Append("\n************PluginInstaller start************\n");
                string sRPlugInInstallerError = "";
                FetchCodecLogFiles(ref sRPlugInInstallerError, pluginInstaller, 30);
                sb.Append(sRPlugInInstallerError);
                sb.Append("\n");
                sb.Append("\n************PluginInstaller end************\n");

                sb.Append("\n************PerformanceSetup start************\n");
                string sPerformanceSetupError = "";
                FetchCodecLogFiles(ref sPerformanceSetupError, performanceSetup, 30);
                sb.Append(sPerformanceSetupError);
                sb.Append("\n");
                sb.Append("\n************PerformanceSetup start************\n");
            }

            //RPCPerformanceViewerLog
            string perfviewerLogsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string genericPerfViewerLogsFolder = perfviewerLogsFolder + "\\CalvaBex Performance Viewer\\Logs\\";
            string RPCPerfViewerLog = genericPerfViewerLogsFolder + "RPCPerfViewer.log";

            sb.Append("\n************RPCPerfViewerLog start************\n");
            string sPerfViewerLogError = "";
            FetchCodecLogFiles(ref sPerfViewerLogError, RPCPerfViewerLog, 30);
            sb.Append(sPerfViewerLogError);
            sb.Append("\n");
            sb.Append("\n************RPCPerfViewerLog end************\n");

            sb.Append("\n************Performance logs end************\n");
            #endregion

            #region appendSuiteLogFiles

            //service log
            sb.Append("\n************Service Log Starts************\n");
            string sServiceLog = "";


            // The service log is read by file name through FetchSuiteLogs, as are the other suite
            // logs below.
            FetchSuiteLogs(ref sServiceLog, "CalvaBexService.txt", 20);
            sb.Append(sServiceLog);
            sb.Append("\n************Service Log Ends************\n");

            // If the service log came back blank, FetchSystemServiceLog is tried with the same
            // file name and the same variable. The system copy is added only when the first read
            // produced nothing.
            if (string.IsNullOrEmpty(sServiceLog.Trim()))
            {
                sb.Append("\n************System Service Log Starts************\n");
                FetchSystemServiceLog(ref sServiceLog, "CalvaBexService.txt", 30);
                sb.Append(sServiceLog);
                sb.Append("\n************System Service Log Ends************\n");
            }

            sb.Append("\n************Desktop Log Starts************\n");
            string sDesktopLog = "";
            FetchSuiteLogs(ref sDesktopLog, "CalvaBexDesktop.txt", 20);
            sb.Append(sDesktopLog);
            sb.Append("\n************Desktop Log Ends************\n");

            //Check for latest viewer log

            string sViewer = "CalvaBexViewer";
            // The viewer log is picked by name pattern: any file in App.dataPath whose name
            // contains CalvaBexViewer qualifies.
            var info = new DirectoryInfo(App.dataPath);
            var fileInfo = info.GetFiles("*" + sViewer + "*.*");
            // Sorting by last access time, newest first, puts the most recently opened viewer log
            // at index 0; write time is not considered.
            var latestViewerLogInfo = fileInfo.OrderByDescending(f => f.LastAccessTime).ToList();

            try
            {
                // With no match, a notice line stands in for the section. The try turns a failing
                // fetch of the chosen file into a different notice, and a start marker already
                // appended stays in place.
                if (fileInfo.Length == 0)
                    sb.Append("\n Couldn't find any viewer logs \n");

                else

                {
                    sb.Append("\n************"+ latestViewerLogInfo[0].Name +" Log Starts************\n");
                    string sViewerLog = "";
                    FetchSuiteLogs(ref sViewerLog, latestViewerLogInfo[0].Name, 20);
                    sb.Append(sViewerLog);
                    sb.Append("\n************" + latestViewerLogInfo[0].Name + " Log Ends************\n");
                }
            }
            catch (Exception)
            {
                sb.Append("\n Couldn't fetch viewer logs \n");
            }
            // The remaining suite logs follow in a fixed order. Each uses its own fresh empty
            // string, so one log's text never carries into the next section.
            sb.Append("\n************FT Viewer Log Starts************\n");
            string sFTLog = "";
            FetchSuiteLogs(ref sFTLog, "RPCFTlogfile.txt", 20);
            sb.Append(sFTLog);
            sb.Append("\n************FT Viewer Log Ends************\n");
            sb.Append("\n************FT Host Log Starts************\n");
            string sHFTLog = "";
            FetchSuiteLogs(ref sHFTLog, "BranoVologfile.txt", 20);
            sb.Append(sHFTLog);
            sb.Append("\n************FT Host Log Ends************\n");
            sb.Append("\n************Downloader Log Starts************\n");
            string sDownloaderLog = "";
            FetchSuiteLogs(ref sDownloaderLog, "RPCDownloaderLogFile.txt", 20);
            sb.Append(sDownloaderLog);
            sb.Append("\n************Downloader Log Ends************\n");
            sb.Append("\n************RPCPing Log Starts************\n");
            string sPingLog = "";
            FetchSuiteLogs(ref sPingLog, "RPCPing.txt", 20);
            sb.Append(sPingLog);
            sb.Append("\n************RPCPing Log Ends************\n");
            sb.Append("\n************Print Trace Starts************\n");
            string sPrintTraceLog = "";
            FetchSuiteLogs(ref sPrintTraceLog, "RPCPrintTrace.txt", 20);
            sb.Append(sPrintTraceLog);
            sb.Append("\n************Print Trace Log Ends************\n");
            sb.Append("\n************Pre-Installer Log Starts************\n");
            string spreuninstlLog = "";
            FetchSuiteLogs(ref spreuninstlLog, "RPCPreUninstall.log", 20);
            sb.Append(spreuninstlLog);
            sb.Append("\n************Pre-Installer Log Ends************\n");
            sb.Append("\n************Suite Log Starts************\n");
            string spreRPCSuiteLog = "";
            FetchSuiteLogs(ref spreRPCSuiteLog, "RPCSuite.log", 20);
            sb.Append(spreRPCSuiteLog);
            sb.Append("\n************Suite Log Ends************\n");


            // The three drag-and-drop logs are separate files, and each gets its own marked
            // section.
            sb.Append("\n************RPC_DND_CONSOLE Log Starts************\n");
            string sFileDnDLog = "";
            FetchSuiteLogs(ref sFileDnDLog, "RPC_DND_CONSOLE_Logs.txt", 20);
            sb.Append(sFileDnDLog);
            sb.Append("\n************RPC_DND_CONSOLE Log Ends************\n");

            sb.Append("\n************RPCHostDnDlogfile Log Starts************\n");
            string sHostDnDlogfileLog = "";
            FetchSuiteLogs(ref sHostDnDlogfileLog, "RPCHostDnDlogfile.txt", 20);
            sb.Append(sHostDnDlogfileLog);
            sb.Append("\n************RPCHostDnDlogfile Log Ends************\n");

            sb.Append("\n************RPCViewerDnDlogfile Log Starts************\n");
            string sViewerDnDlogfileLog = "";
            FetchSuiteLogs(ref sViewerDnDlogfileLog, "RPCViewerDnDlogfile.txt", 20);
            sb.Append(sViewerDnDlogfileLog);
            sb.Append("\n************RPCViewerDnDlogfile Log Ends************\n");
            sb.Append("\n************RPCDnD Log Starts************\n");
            string sRPCDnDLog = "";
            FetchSuiteLogs(ref sRPCDnDLog, "RPCDnD.log", 20);
            sb.Append(sRPCDnDLog);
            sb.Append("\n************RPCDnD Log Ends************\n");
            sb.Append("\n************RPCUtiltiy Log Starts************\n");
            string sRPCUtiltiyLog = "";
            FetchSuiteLogs(ref sRPCUtiltiyLog, "RPCUtility.txt", 20);
            sb.Append(sRPCUtiltiyLog);
            sb.Append("\n************RPCUtiltiy Log Ends************\n");
            sb.Append("\n************RPCBHS Log Starts************\n");
            string sRPCBHSLog = "";
            FetchSuiteLogs(ref sRPCBHSLog, "RPCBHS.log", 20);
            sb.Append(sRPCBHSLog);
            sb.Append("\n************RPCBHS Log Ends************\n");

            // The power option log is the last section, so it sits at the end of the CONTENT
            // field.
            sb.Append("\n************RPCPowerOptionLog Log Starts************\n");
            string sRPCPowerOptionLog = "";
            FetchSuiteLogs(ref sRPCPowerOptionLog, "RPCPowerOptionLog.log", 20);
            sb.Append(sRPCPowerOptionLog);
            sb.Append("\n************RPCPowerOptionLog Log Ends************\n");
            #endregion

            // The form encoding is the same as in the summary path. Here the CONTENT field carries
            // all the appended log text, so it can be much larger.
            string emailData = "EMAIL=";
            emailData += System.Web.HttpUtility.UrlEncode("support@helpdesk.example");
            emailData += "\r\n&";
            emailData += "SUBJECT=";

            string strFbMsg = string.Empty;
            if (bUserClicked)
            {
                if (FbMsgText.Length > 50)
                    strFbMsg = FbMsgText.Substring(0, 50) + "...";
                else
                    strFbMsg = FbMsgText;
            }
            else
                strFbMsg = sErrorMsg;

            string strSubject = "CalvaBexWin : " + strFbMsg;
            emailData += System.Web.HttpUtility.UrlEncode(strSubject);
            emailData += "\r\n&";
            emailData += "CONTENT=";
            emailData += System.Web.HttpUtility.UrlEncode(sb.ToString());
            emailData += "\r\n&";
            emailData += "user_email=";
            emailData += System.Web.HttpUtility.UrlEncode(sfbUsername);
            emailData += "\r\n&";

            m_fullData = emailData;
            // The send is started through hostCompactView rather than this instance. m_fullData is
            // written just before the call, which again receives only the flag.
            hostCompactView.SendMailThread(bUserClicked);
        }

        #endregion
    }
}
