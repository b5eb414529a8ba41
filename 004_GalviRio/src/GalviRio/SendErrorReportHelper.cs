/*
 * Builds an error report from local configuration, system details and product log files, emails a
 * short summary, and uploads a full copy as a zip. SendReport drives everything: GetErrorReportId
 * sets the ID fields, two passes fill separate StringBuilders (a short mail body and a full
 * report), and SendMail posts the short body on a worker thread. After the mail call returns, a
 * dedicated STA thread starts UploadLogstoE2Drive. That method requests an access token, then a
 * pre-signed URL, then PUTs a zip that bundles the full report. The ID, Date, UniqueID and
 * SubFolderPath fields are shared across these steps, so GetErrorReportId has to run before
 * anything reads them.
 */
using Newtonsoft.Json;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using static GalviRio.RemotePCMainUI;

namespace GalviRio
{
    /// <summary>
    /// Each instance keeps per-report state in fields, so one instance is meant to serve one
    /// SendReport call. The builders and ID fields are replaced on every call, and the background
    /// upload reads them after SendReport has moved on. Starting a second report on the same
    /// instance while an upload is pending would let the upload read the newer report's data.
    /// </summary>
    public class SendErrorReportHelper : IDisposable
    {
        #region Data Members

        /// <summary>
        /// Set to true on the first Dispose call so later calls skip the body; the class releases
        /// nothing else.
        /// </summary>
        private bool disposedValue = false;
        /// <summary>
        /// Composite key built as Date + "/" + UniqueID by GetErrorReportId. It appears in both
        /// report texts, and with backslashes turned into slashes plus ".zip" it becomes the
        /// uploaded file name.
        /// </summary>
        private string ErrorReportID = string.Empty;
        /// <summary>
        /// Holds the two-digit day, two-digit month and four-digit year joined with no separators,
        /// normally followed by "/" and the random sub-folder. When a caller supplies a sub-folder
        /// path, this holds that path instead. The same value goes out as sub_folder_path in
        /// broadcast messages and in the viewer-service zip request.
        /// </summary>
        private string Date = string.Empty;
        /// <summary>
        /// Setup type from SetupProductTypeMapping, prefixed with "StoreApp" when the UI is running
        /// as a Store app. GetLogFolderName turns it into a local log folder name.
        /// </summary>
        private string ErrorReportSetupType = string.Empty;
        /// <summary>
        /// Either the plain setup type, or the setup type + "_Host_" + host description when the
        /// report belongs to another machine's sub-folder. It is passed to the bundle builder and
        /// used as the key for the named-pipe reply.
        /// </summary>
        private string UniqueID = string.Empty;
        /// <summary>
        /// Copy of the sub-folder path that GetErrorReportId finally chose. It is kept so the
        /// upload and the viewer-service request use the same folder as the ID.
        /// </summary>
        private string SubFolderPath = string.Empty;

        /// <summary>
        /// A verbatim string holding one backslash; it is used as the Windows path separator when
        /// building paths.
        /// </summary>
        private string DoubleSlash = @"\";
        private string LogFolderName = "Logs";

        //Performance
        private string ProgramDataPath = string.Empty;
        /// <summary>
        /// Folder names under the application data path; InitializePerformanceLogsPath joins them
        /// with the Logs folder and the file names below.
        /// </summary>
        private string PerformanceHostFolderName = "RemotePC Performance Host";
        private string PerformanceViewerFolderName = "RemotePC Performance Viewer";

        private string RPCPerformanceServiceLogName = "RPCPerformanceService.log";
        private string PluginInstallerLogName = "PluginInstaller.log";
        private string PerformanceSetupLogName = "PerformanceSetup.log";
        private string RPCPerfViewerLogName = "RPCPerfViewer.log";

        private string PerformanceSettingJsonName = "settings.json";
        private string PerformanceProxySettingJsonName = "proxySettings.json";

        /// <summary>
        /// Full paths filled in by InitializePerformanceLogsPath; they stay empty until that method
        /// runs.
        /// </summary>
        private string PerfHostLogPath = string.Empty;
        private string PerfServiceLogPath = string.Empty;
        private string PluginInstallerPath = string.Empty;
        private string PerformanceSetupPath = string.Empty;
        private string PerfViewerLogPath = string.Empty;

        /// <summary>
        /// Folder paths that end with a separator, so a settings file name can be appended
        /// directly.
        /// </summary>
        private string PerfHostPath = string.Empty;
        private string PerfHostSettingJsonPath = string.Empty;
        private string PerfHostProxySettingJsonPath = string.Empty;

        private string PerfViewerPath = string.Empty;
        private string PerfViewerSettingJsonPath = string.Empty;

        //RemotePC
        private string RemotePCProductFolderPath = string.Empty;
        private string RemotePCServiceLogName = "RemotePCService.txt";
        private string RemotePCDesktopLogName = "RemotePCDesktop.txt";
        /// <summary>
        /// Not a full file name: FetchRemotePCViewerLogData wraps it in wildcards to find any
        /// matching viewer log.
        /// </summary>
        private string RemotePCViewerLogName = "RemotePCViewer";

        private string ObbeZaLogName = "RPCFTlogfile.txt";
        private string BranoVoLogName = "BranoVologfile.txt";
        private string RPCDownloaderLogFileLogName = "RPCDownloaderLogFile.txt";
        private string RPCPingLogName = "RPCPing.txt";
        private string RPCPrintTraceLogName = "RPCPrintTrace.txt";
        private string RPCPreUninstallLogName = "RPCPreUninstall.log";
        /// <summary>
        /// Prefix that is followed by the current Windows user name. For user U the suite log is
        /// RPCSuite_U.log and the incremental log is RPCSuite_U_Inc.log.
        /// </summary>
        private string RPCSuite_ = "RPCSuite_";
        private string RPCSuiteLaunchLogName = "RPCsuiteLaunch.txt";
        private string RPCDnDLogName = "RPCDnD.log";
        private string RPCViewerDnDLogName = "RPCViewerDnDlogfile.txt";
        private string RPCHostDnDLogName = "RPCHostDnDlogfile.txt";
        private string RPCDNDConsoleLogName = "RPC_DND_CONSOLE_Logs.txt";

        private string RPCUtilityLogName = "RPCUtility.txt";
        private string RPCBHSLogName = "RPCBHS.log";
        private string RPCPowerOptionLogName = "RPCPowerOptionLog.log";

        /// <summary>
        /// Short mail-body text, filled only by AppendToLogForMailBody and sent as the CONTENT form
        /// field.
        /// </summary>
        private StringBuilder sbLogData = null;
        /// <summary>
        /// Full report text, filled only by AppendToLog. It is written to disk by
        /// CreateErrorReportFile and bundled into the uploaded zip.
        /// </summary>
        private StringBuilder sbNewLogData = null;

        #endregion Data Members

        #region :IDisposable Implementation:

        /// <summary>
        /// Finalizer runs the shared dispose path with disposing false; no unmanaged handles are
        /// held here.
        /// </summary>
        ~SendErrorReportHelper()
        {
            Dispose(false);
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            // Runs the dispose logic for managed state; the call below then tells the GC that the
            // finalizer is no longer needed.
            Dispose(true);

            // Stops the finalizer from running once Dispose has run, so the object can be
            // collected without a finalization pass.
            GC.SuppressFinalize(this);
        }

        #endregion :IDisposable Implementation:

        #region :protected virtual void Dispose(bool disposing):

        /// <summary>
        /// Method of IDisposable. Frees up managed and unmanaged objects.
        /// </summary>
        /// <param name="disposing"/>
        protected virtual void Dispose(bool disposing)
        {
            // Makes dispose idempotent: only the first call flips the flag, and no other state is
            // released.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        #endregion :protected virtual void Dispose(bool disposing):

        #region Public Method.

        /// <summary>
        /// Send Error Report after collecting report information
        /// </summary>
        /// <param name="sfbUsername"></param>
        /// <param name="sfbContactNo"></param>
        /// <param name="hostdesc"></param>
        /// <param name="sErrorMsg"></param>
        /// <param name="isUserClicked"></param>
        /// <param name="subFolderPath"></param>
        public async void SendReport(string sfbUsername, string sfbContactNo, string hostdesc, string sErrorMsg, bool isUserClicked, string subFolderPath)
        {
            // This is async void, so callers cannot await it and nothing waits for the upload.
            // Both builders are recreated first, which means text from an earlier report on this
            // instance is discarded rather than mixed into this one.
            Log.WriteLogFile("Start SendErrorReport");
            sbLogData = new StringBuilder();
            sbNewLogData = new StringBuilder();

            // The hostdesc argument is replaced here by the trimmed host description from the
            // Unicode settings file, so the caller's value is never used.
            hostdesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();

            // Must run before the two collection passes, because both of them write ErrorReportID
            // into their text and the upload relies on the Date, UniqueID and SubFolderPath fields
            // it sets.
            GetErrorReportId(isUserClicked, ref subFolderPath);
            // Mail-body pass into sbLogData. It comes before the full pass into sbNewLogData, and
            // the two do not share text.
            GetreportInformationForMailBody(sfbUsername, sErrorMsg);
            GetReportInformation(sfbUsername, sfbContactNo, hostdesc, sErrorMsg, isUserClicked, subFolderPath);

            // Shortens long messages to 50 characters for the subject only; the full message was
            // already added to both report texts. A 60-character message becomes its first 47
            // characters plus "...", which is 50 in total. A message of exactly 50 characters is
            // kept as is.
            if (sErrorMsg.Length > 50)
            {
                sErrorMsg = sErrorMsg.Substring(0, 47) + "...";
            }
            // Subject line: the product-specific header label, " : ", then the possibly shortened
            // message.
            string feedbackHead = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.Header) + " : " + sErrorMsg;

            // Built after the mail-body pass, because GetMailData URL-encodes the current contents
            // of sbLogData.
            string mailData = GetMailData(sfbUsername, feedbackHead);

            // SendMail blocks on the web request and may raise notifications, so it runs on the
            // thread pool. The awaited task means the upload thread below starts only after the
            // mail attempt finishes, whatever its result.
            bool isSendMailAPISucess = false;
            //{#269}Create Task which would execute Mail sending Process Asynchronously - R33
            await Task.Run(() =>
            isSendMailAPISucess = SendMail(mailData, isUserClicked));

            {
                // The upload runs on its own thread whether or not the mail succeeded.
                // SyncTelemetry is async void, so this thread ends at its first await and the
                // later token, URL and upload steps continue on thread-pool continuations.
                Thread t = new Thread(() => { UploadLogstoE2Drive(); });
                // The thread is marked STA before Start; apartment state can only be set before
                // the thread begins.
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }


            // Marshals onto the UI thread, because the content of the dynamic user control may
            // only be touched there. The null-conditional skips this step when no WPF Application
            // exists.
            Application.Current?.Dispatcher.Invoke(() => {
                try
                {
                    // Only acts when the currently loaded control is the error-report view; any
                    // other screen is left unchanged.
                    if (RemotePCMainUI.GetInstance.LoadDynamicUserControl != null && RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content != null)
                    {
                        SendErrorReport errorReportWindow = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content as SendErrorReport;
                        if (errorReportWindow != null)
                        {
                            // Hands control back to the error-report view once the mail attempt is
                            // done, even though the upload may still be running.
                            if (errorReportWindow != null)
                                errorReportWindow.ReturnFromSendErrorReport();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ SendReport [" + ex.ToString() + "]");
                }
            });

            Log.WriteLogFile("End SendErrorReport");
        }

        #endregion Public Method.

        #region Helper Method

        /// <summary>
        /// Create Unique Error Report which is concatenation UId, Product Type, Date
        /// </summary>
        private void GetErrorReportId(bool isUserClicked, ref string subFolderPath)
        {
            // Chooses the sub-folder and builds ErrorReportID. For a user-clicked report, or an
            // automatic one with no sub-folder, the ID has the form DDMMYYYY/R/T, where R is a new
            // 10-character random string and T is the setup type. For an automatic report given a
            // sub-folder S, the ID is S/T_Host_D, where D is the host description. The ref
            // parameter hands the chosen sub-folder back to SendReport.
            try
            {
                ErrorReportSetupType = SetupProductTypeMapping.GetInstance.ErrorReportSetupType;
                // For a Store app UI the type gains a "StoreApp" prefix, so setup type Viewer
                // becomes StoreAppViewer in the ID and UniqueID.
                if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    ErrorReportSetupType = "StoreApp" + ErrorReportSetupType;
                }

                // Day, month and four-digit year, each read from a separate DateTime.Now call,
                // joined without separators.
                Date = DateTime.Now.ToString("dd") + DateTime.Now.ToString("MM") + DateTime.Now.ToString("yyyy");

                // A user-clicked report always gets a fresh random sub-folder, even if the caller
                // passed one in.
                if (isUserClicked)
                {
                    subFolderPath = CommonMethods.GetInstance.Get10DigitRandomString();
                    UniqueID = ErrorReportSetupType;
                    Date = Date + "/" + subFolderPath;
                }
                else
                {
                    // A non-empty sub-folder from the caller is used directly as Date. The
                    // untrimmed host description is then added to UniqueID, so this report falls
                    // under the caller's folder and is labelled with this host.
                    if (!string.IsNullOrEmpty(subFolderPath))
                    {
                        string hostdesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                        UniqueID = ErrorReportSetupType + "_Host_" + hostdesc;
                        Date = subFolderPath;
                    }
                    else
                    {
                        // Same path as a user click: an automatic report with no sub-folder starts
                        // its own dated random folder.
                        subFolderPath = CommonMethods.GetInstance.Get10DigitRandomString();
                        UniqueID = ErrorReportSetupType;
                        Date = Date + "/" + subFolderPath;
                    }
                }

                // Example: setup type Viewer, user click and random R produce DDMMYYYY/R/Viewer.
                ErrorReportID = Date + "/" + UniqueID;
                SubFolderPath = subFolderPath;
                Log.WriteLogFile("ErrorReportID : " + ErrorReportID);
            }
            catch (Exception ex)
            {
                // If anything throws, the fields keep whatever was set before the failure,
                // possibly still their empty initial values. Only the ID is logged, not the
                // exception.
                Log.WriteLogFile("Ex @  GetErrorReportId : " + ErrorReportID);
            }
        }

        /// <summary>
        /// Collect the short report information sent in the mail body
        /// </summary>
        private void GetreportInformationForMailBody(string sfbUsername, string sErrorMsg)
        {
            // Fills the short mail body in a fixed order: release date, OS, product version, login
            // details, report ID, then the issue text. Any exception stops the sequence silently,
            // leaving only the fields already added.
            try
            {
                string ReleaseDate = ConfigurationIniFile.GetInstance.Read("ReleaseDate", "General Settings");
                if (string.IsNullOrEmpty(ReleaseDate))
                {
                    // A fixed fallback is used when the release date setting is empty, so the
                    // release-date line is always present.
                    ReleaseDate = "01/07/2025";
                }
                string strReleaseDate = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.ReleaseDate);

                AppendToLogForMailBody(strReleaseDate, ReleaseDate);

                string strOsName = GetOSName();
                AppendToLogForMailBody("Operating System", strOsName);
                /*Changes for version display*/
                string strProductNewVersion = ConfigurationIniFile.GetInstance.Read("ProductNewVersion", "General Settings");
                // Every setup type except RegularHost shows both versions. For example, new
                // version A and product version B display as "A (B)".
                if (ProductInfo.SetupType != SetupTypeEnum.RegularHost)
                {
                    strProductNewVersion = (strProductNewVersion + " (" + ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings") + ")");
                }
                AppendToLogForMailBody("Product Version", strProductNewVersion);

                // The login flag is compared with the exact string "true". Any other value,
                // including "True", is reported as "Logged-In : No".
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    //{#232} condition introduced so that Logged username always shows one received by UI
                    if (ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim() != sfbUsername.ToLower().Trim())
                    {
                        // The stored username is added only when it differs from the one given by
                        // the UI, comparing lower-cased and trimmed values, so the same name is
                        // not shown twice.
                        AppendToLogForMailBody("Logged-In Username", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim());
                    }
                    /*for enhancment R35 plan server values are dropping*/
                    try
                    {
                        // The plan name is looked up in a section named after the lower-cased
                        // username. Failures here are swallowed, so the ID and issue lines after
                        // this block are still written.
                        string planUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim();
                        string planName = ConfigurationIniFile.GetInstance.Read("plan_name", planUser);
                        if (!string.IsNullOrWhiteSpace(planName))
                        {
                            // Capitalizes the first letter and lower-cases the rest, so PREMIUM
                            // becomes Premium. The whitespace check above guarantees that index 0
                            // exists.
                            AppendToLogForMailBody("User Plan Name", planName[0].ToString().ToUpper() + planName.Substring(1).ToLower());
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    AppendToLogForMailBody("Logged-In", "No");
                }
                // ErrorReportID was set by GetErrorReportId, which is why that method has to run
                // first.
                AppendToLogForMailBody("ErrorReport ID", ErrorReportID);
                AppendToLogForMailBody("Suggestion/Issue", sErrorMsg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Full report pass into sbNewLogData. It repeats the mail-body fields and adds hardware,
        /// display, service, host, contact, printer and connection details. The SubFolderPath
        /// parameter hides the field of the same name inside this method. A single outer catch logs
        /// any failure, and the report then stops at the last field added.
        /// </summary>
        private void GetReportInformation(string sfbUsername, string sfbContactNo, string hostdesc, string sErrorMsg, bool bUserClicked, string SubFolderPath)
        {
            try
            {
                string ReleaseDate = ConfigurationIniFile.GetInstance.Read("ReleaseDate", "General Settings");
                if (string.IsNullOrEmpty(ReleaseDate))
                {
                    ReleaseDate = "01/07/2025";
                }
                string strReleaseDate = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.ReleaseDate);

                AppendToLog(strReleaseDate, ReleaseDate);

                string strOSName = GetOSName();
                AppendToLog("Operating System", strOSName);

                // Optional fields such as this ID, the processor and the hardware are skipped when
                // blank, so missing settings leave no empty lines.
                string strMacID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                if (!string.IsNullOrEmpty(strMacID))
                {
                    AppendToLog("MAC-ID", strMacID);
                }

                // The processor text is trimmed only for the emptiness test; the untrimmed value
                // is what gets written.
                string strProcessor = CommonMethods.GetInstance.GetProcessorDetail();
                if (!string.IsNullOrEmpty(strProcessor.Trim()))
                {
                    AppendToLog("Processor", strProcessor);
                }

                string strHardware = ConfigurationIniFile.GetInstance.Read("HostHW", "Advanced Settings");
                if (!string.IsNullOrEmpty(strHardware))
                {
                    AppendToLog("Hardware", strHardware);
                }

                // Writes the monitor count and resolutions at this point, so they appear between
                // the hardware and product-version lines.
                GetMonitorInformation();

                /*Changes for version display*/
                string strProductNewVersion = ConfigurationIniFile.GetInstance.Read("ProductNewVersion", "General Settings");
                if (ProductInfo.SetupType != SetupTypeEnum.RegularHost)
                {
                    strProductNewVersion = (strProductNewVersion + " (" + ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings") + ")");
                }
                AppendToLog("Product Version", strProductNewVersion);
                // Adds login, plan and user-type lines; the UI username is passed so a matching
                // stored name is left out.
                GetUserInfo(sfbUsername);

                // Public IP is written even when the setting is empty, unlike the optional fields
                // above.
                AppendToLog("Public IP", ConfigurationIniFile.GetInstance.Read("IP", "General Settings"));

                AppendToLog("Error Report Time", DateTime.Now.ToString());

                // Service status and host configuration are only relevant where a host component
                // exists: the full suite or any host setup.
                if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsAnyHost())
                {
                    GetServiceStatus();
                    GetIfServiceStarted();
                }

                // A configured machine reports its host description; otherwise the local machine
                // name is reported as Viewername.
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    AppendToLog("Host Description", hostdesc);
                }
                else
                {
                    AppendToLog("Viewername", Environment.MachineName);
                }

                AppendToLog("Username", sfbUsername);

                // Contact numbers are included only for user-initiated reports, and only when one
                // was entered.
                if (bUserClicked)
                {
                    if (!string.IsNullOrEmpty(sfbContactNo))
                    {
                        AppendToLog("User Contact", sfbContactNo);
                    }
                }

                #region Printer Detail

                // Printer version and the local printer list are gathered only for full-suite or
                // host setups.
                if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsAnyHost())
                {
                    try
                    {
                        // Tries the 64-bit Program Files path first, then the x86 one.
                        // FirstOrDefault returns null when neither exe exists.
                        string strPrinterfile = new string[] {
                     Environment.GetEnvironmentVariable("ProgramW6432")+ @"\"+ SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PrinterFolder)+ @"\"+ SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Printer) +".exe",
                     (Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)) + @"\"+ SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PrinterFolder)+@"\"+ SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Printer) +".exe"
                            }
                                    .FirstOrDefault(x => File.Exists(x));

                        string strPrintVersion = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.PrinterVersion);

                        // File.Exists returns false for null, so the not-installed text also
                        // covers the case where no candidate was found.
                        if (File.Exists(strPrinterfile))
                        {
                            // Reads the version from the assembly manifest. If the file is not a
                            // managed assembly this throws, and the catch below logs it so the
                            // rest of the report continues.
                            string strVersion = AssemblyName.GetAssemblyName(strPrinterfile).Version.ToString();
                            AppendToLog(strPrintVersion, strVersion);
                        }
                        else
                        {
                            AppendToLog(strPrintVersion, "Printer is not Installed");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Ex @ Fetch Printer Version : " + ex.ToString());
                    }

                    // WriteLocalPrinters is called just before the LP setting is read, so the
                    // printer list is read after that call completes.
                    RemotePCMainUI.GetInstance.WriteLocalPrinters();
                    string strLP = ConfigurationIniFile.GetInstance.Read("LP", "General Settings");
                    AppendToLog("Local Printers", strLP);
                }

                #endregion Printer Detail

                // The latest-connection text is appended raw, with no key and one newline, under
                // the logged-in user's section of the Unicode settings file.
                string strUnicodeData = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("LatestConnection", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                if (!string.IsNullOrEmpty(strUnicodeData))
                {
                    sbNewLogData.Append(strUnicodeData + "\n");
                }
                // The last host list is included only when Fbfailed is exactly "1" and the list is
                // not blank.
                if (ConfigurationIniFile.GetInstance.Read("Fbfailed", "General Settings") == "1" && !string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                {
                    AppendToLog("Latest Host List", App.LastReadHostList.Trim());
                }
                // The ID and the full issue text close the report, matching the last two mail-body
                // lines.
                AppendToLog("ErrorReport ID", ErrorReportID);
                AppendToLog("Suggestion/Issue", sErrorMsg);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @  " + ex.ToString());
            }
        }

        /// <summary>
        /// Get information for host desktop either service started or not
        /// </summary>
        private void GetIfServiceStarted()
        {
            //Host LayOut started or not
            try
            {
                // Only ServiceStarted equal to "1" counts as configured. With "1" the local IP is
                // always written, but a ServiceType other than "1" or "2" adds no Host Configured
                // line.
                if (ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    string strHostLocalIP = ConfigurationIniFile.GetInstance.Read("HostLocalIP", "General Settings");
                    AppendToLog("Host Local IP", strHostLocalIP);

                    string svctype = ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim();
                    // Type "2" is labelled Unattended and uses the Unicode host description. Type
                    // "1" below is labelled Instant and reads its description from a separate
                    // section of the regular settings file.
                    if (svctype == "2")
                    {
                        string strIsThisSessionRecording = ConfigurationIniFile.GetInstance.Read("InSession", "General Settings").Trim();
                        string strCurrentUnicodeData = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();

                        // Example: InSession "1" with description D gives "Host Configured : Yes -
                        // Unattended D - In Session".
                        if (strIsThisSessionRecording == "1")
                        {
                            AppendToLog("Host Configured", "Yes - Unattended " + strCurrentUnicodeData + " - In Session");
                        }
                        else
                        {
                            AppendToLog("Host Configured", "Yes - Unattended " + strCurrentUnicodeData);
                        }
                    }
                    else if (svctype == "1")
                    {
                        // Example: InstantInSession "1" with description D gives "Yes - Instant D
                        // - Instant In Session"; any other value drops the session suffix.
                        string strInInstantSession = ConfigurationIniFile.GetInstance.Read("InstantInSession", "General Settings").Trim();
                        string strCurrentRegValueData = ConfigurationIniFile.GetInstance.Read("Host Description", "RegSettings Instant").Trim();

                        if (strInInstantSession == "1")
                        {
                            AppendToLog("Host Configured", "Yes - Instant " + strCurrentRegValueData + " - Instant In Session");
                        }
                        else
                        {
                            AppendToLog("Host Configured", "Yes - Instant " + strCurrentRegValueData);
                        }
                    }
                }
                else
                {
                    // Reached only when ServiceStarted is not "1", including when it is missing.
                    AppendToLog("Host Configured", "No");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetIfServiceStarted " + ex.ToString());
            }
        }

        /// <summary>
        /// Get Service Status
        /// </summary>
        private void GetServiceStatus()
        {
            try
            {
                // An empty status string adds no line; the field label itself comes from the
                // product mapping.
                String strStatus = CommonMethods.GetInstance.CheckRPCServiceStatus();
                if (!string.IsNullOrEmpty(strStatus))
                {
                    string strFieldName = SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.ServiceStatus);
                    AppendToLog(strFieldName, strStatus);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetServiceStatus " + ex.ToString());
            }
        }

        /// <summary>
        /// Get information about logged in user
        /// </summary>
        /// <param name="userName"></param>
        private void GetUserInfo(string userName)
        {
            try
            {
                // Same login test and username rule as the mail-body pass, but written to the full
                // report, which also gets a user type line.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    //Logged-In Username Send username of currently logged user.  New functionality
                    //{#232} condition introduced so that Logged username always shows one received by UI
                    if (ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim() != userName.ToLower().Trim())
                    {
                        // Stored username, lower-cased and trimmed, added only when it differs
                        // from the UI username.
                        AppendToLog("Logged-In Username", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim());
                    }
                    /*for enhancment R35 plan server values dropping*/
                    try
                    {
                        // Plan lookup is in its own try, so a failure here still lets the
                        // user-type checks run.
                        string planUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").ToLower().Trim();
                        string planName = ConfigurationIniFile.GetInstance.Read("plan_name", planUser);
                        if (!string.IsNullOrWhiteSpace(planName))
                        {
                            // Same capitalization as in the mail body: first character upper-case,
                            // the rest lower-case.
                            AppendToLog("User Plan Name", planName[0].ToString().ToUpper() + planName.Substring(1).ToLower());
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    /*Updated as it was showing only usertype*/
                    if (RemotePCMainUI.GetInstance.ObjUt.SuperAdmin)
                    {
                        // Checks run in a fixed priority: Super Admin, User, Sub Admin, Sub User.
                        // Only the first true flag is written, and none is written if all are
                        // false.
                        AppendToLog("Usertype", "Super Admin");
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        AppendToLog("Usertype", "User");
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.SubAdmin)
                    {
                        AppendToLog("Usertype", "Sub Admin");
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.SubUser)
                    {
                        AppendToLog("Usertype", "Sub User");
                    }
                }
                else
                {
                    // When not logged in, no user type or plan lines are added.
                    AppendToLog("Logged-In", "No");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetUserInfo " + ex.ToString());
            }
        }

        /// <summary>
        /// Get available system monitors information
        /// </summary> 
        private void GetMonitorInformation()
        {
            try
            {
                // Counts monitors and builds width*height pairs separated by semicolons. Two
                // monitors of 1920x1080 and 1280x1024 give "1920*1080;1280*1024" after the final
                // semicolon is trimmed.
                int iCntr = 0;
                StringBuilder sbMID = new StringBuilder(string.Empty);
                foreach (Monitor m in Monitor.AllMonitors)
                {
                    sbMID.Append(m.Bounds.Width);
                    sbMID.Append("*");
                    sbMID.Append(m.Bounds.Height);
                    sbMID.Append(";");
                    iCntr++;
                }

                // The count is always written, even when it is 0.
                AppendToLog("No Of Monitors", iCntr.ToString());
                // With zero monitors the resolution line is left out.
                if (iCntr > 0)
                {
                    AppendToLog("System Resolutions", sbMID.ToString().TrimEnd(';'));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetMonitorInformation " + ex.ToString());
            }
        }

        /// <summary>
        /// Get OS Name and Version
        /// </summary>
        /// <returns></returns>
        private string GetOSName()
        {
            //Get OS Name
            string OSName = CommonMethods.GetInstance.GetOSName();
            // Falls back to the custom OS name when the primary lookup returns null or empty.
            if (String.IsNullOrEmpty(OSName))
            {
                OSName = CommonMethods.GetInstance.GetCustomOSName();
            }
            //Get Platform
            string strIs64Bit = ConfigurationIniFile.GetInstance.Read("Is64Bit", "General Settings");
            // The bitness suffix is added with no space, for example "N(64 bit)". Any value other
            // than "1" or "0" leaves the name unchanged.
            if (strIs64Bit == "1")
            {
                OSName += "(64 bit)";
            }
            else if (strIs64Bit == "0")
            {
                OSName += "(32 bit)";
            }
            return OSName;
        }

        #region Performance Method

        /*Wait for performance logs to be saved for PCID as well as HostID*/
        private void GetPerformanceSendErrorReportPath()
        {
            // Blocks the calling thread for up to 30 seconds on a named event, or until another
            // process signals it.
            Log.WriteLogFile("Performance Viewer Log Wait Start");
            try
            {
                // A Global\ name puts the event in the session-wide namespace, so another process
                // can open and set the same event. It is manual-reset and starts unsignaled; if it
                // already exists, the existing one is opened.
                EventWaitHandle pfLogPathEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCSendErrorReportPerformanceViewer");
                // The return value is ignored, so a timeout and a signal both lead to the same end
                // log.
                pfLogPathEvent.WaitOne(30000);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(" E @ GetPerformanceSendErrorReportPathEvent [" + ex.ToString() + "]");
            }
            Log.WriteLogFile("Performance Viewer Log Wait End");
        }

        /// <summary>
        /// Initialize path variable related to performance logs
        /// </summary>
        private void InitializePerformanceLogsPath()
        {
            try
            {
                // All performance paths start from the application data folder. They must be set
                // before any performance fetch method runs, because until then the path fields are
                // empty.
                ProgramDataPath = RemotePCMainUI.GetInstance.strApplicationDataFolderPath;

                #region Performance Host logs

                //Performance\HOST\Logs
                PerfHostLogPath = ProgramDataPath + DoubleSlash + PerformanceHostFolderName + DoubleSlash + LogFolderName + DoubleSlash;

                //For full suite or Performance suite
                PerfServiceLogPath = PerfHostLogPath + RPCPerformanceServiceLogName;
                PluginInstallerPath = PerfHostLogPath + PluginInstallerLogName;
                PerformanceSetupPath = PerfHostLogPath + PerformanceSetupLogName;

                #endregion Performance Host logs

                #region Performance Viewer logs

                //Performance\Viewer\Logs
                PerfViewerLogPath = ProgramDataPath + DoubleSlash + PerformanceViewerFolderName + DoubleSlash + LogFolderName + DoubleSlash + RPCPerfViewerLogName;

                #endregion Performance Viewer logs

                #region JSON files

                //Host
                PerfHostPath = ProgramDataPath + DoubleSlash + PerformanceHostFolderName + DoubleSlash;
                // The settings files live in the folder above Logs. The host has both a settings
                // file and a proxy settings file; the viewer has only a settings file.
                PerfHostSettingJsonPath = PerfHostPath + PerformanceSettingJsonName;
                PerfHostProxySettingJsonPath = PerfHostPath + PerformanceProxySettingJsonName;
                //Viewer
                PerfViewerPath = ProgramDataPath + DoubleSlash + PerformanceViewerFolderName + DoubleSlash;
                // The viewer uses the same settings file name, so the folder alone tells the two
                // files apart.
                PerfViewerSettingJsonPath = PerfViewerPath + PerformanceSettingJsonName;

                #endregion JSON files
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ InitializePerformanceLogsPath " + ex.ToString());
            }
        }

        /// <summary>
        /// Fetch all logs from perf which are written by backup process for that user
        /// </summary>
        private void GetAllLogsData()
        {
            try
            {
                #region Performance Logs

                // Collects log text into the full report in two marked sections. Settings JSON is
                // always read, while the four performance logs are read only in the full suite.
                // Each fetch adds its own start and end markers inside the section.
                Log.WriteLogFile("Fetach Perfomance Logs Start");
                AppendToLog("", "************Performance logs start************");

                // Runs first in the performance section, so the encrypted settings appear before
                // any performance log.
                FetchPerformaceJsonFilesData();     //Fetch Json file Data

                // The service, plugin installer, setup and perf viewer logs are read only for the
                // full suite.
                if (RemotePCMainUI.GetInstance.IsFullSuite())
                {
                    FetchPerformanceServiceLogData();
                    FetchPluginInstallerLogData();
                    FetchPerformanceSetupLogData();
                    FetchPerformancePerfViewerLogData();
                }

                AppendToLog("", "************Performance logs ends************");
                Log.WriteLogFile("Fetach Perfomance Logs Ends");

                #endregion Performance Logs

                #region RemotePC Logs

                Log.WriteLogFile("Fetach RemotePC Logs Start");
                // The order of the calls below is the order in which the product logs appear in
                // the report.
                AppendToLog("", "************RemotePC logs start************");   //Starting
                FetchRPCServiceLogData();
                FetchRPCDesktopLogData();
                FetchRemotePCViewerLogData();
                FetchFTViewerLogData();
                FetchFTHostLogData();
                FetchDownloaderLogData();
                FetchRPCPingLogData();
                FetchRPCPrintTraceLogData();
                FetchRPCPreUninstallLogData();
                FetchRPCSuiteLogData();
                FetchRPCSuiteIncLogData();
                FetchRPCSuiteLaunchLogData();
                FetchRPCDNDLogsData();
                FetchRPCUtiltiyLogsData();
                FetcRPCBHSLogsData();
                FetchRPCPowerOptionLogData();

                AppendToLog("", "************RemotePC logs end************");     //End
                Log.WriteLogFile("Fetach RemotePC Logs Ends");

                #endregion RemotePC Logs
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetAllLogsData " + ex.ToString());
            }
        }

        /// <summary>
        /// Fetch RPCPerformance Service log
        /// </summary>
        private void FetchPerformanceServiceLogData()
        {
            // Each fetch method wraps one file's text in start and end marker lines. A blank read
            // is shown as " No Log", because AppendToLog replaces blank values for the Log key.
            AppendToLog("", "************RPCPerformanceService log start************");

            string RPCPerformanceServiceLogdata = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                // The second argument, 30, is the read size passed to ReadLogFile; the service and
                // viewer logs use 40. The reader is disposed right after the single read.
                RPCPerformanceServiceLogdata = reader.ReadLogFile(PerfServiceLogPath, 30);     //Service
            }
            AppendToLog("Log", RPCPerformanceServiceLogdata);

            AppendToLog("", "************RPCPerformanceService log end************");
        }

        /// <summary>
        /// Same pattern for the plugin installer log in the performance host Logs folder.
        /// </summary>
        private void FetchPluginInstallerLogData()
        {
            AppendToLog("", "************PluginInstaller log start************");

            string RPCPluginInstallerLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCPluginInstallerLogData = reader.ReadLogFile(PluginInstallerPath, 30);
            }
            AppendToLog("Log", RPCPluginInstallerLogData);

            AppendToLog("", "************PluginInstaller log end************");
        }

        /// <summary>
        /// Same pattern for the performance setup log in the performance host Logs folder.
        /// </summary>
        private void FetchPerformanceSetupLogData()
        {
            AppendToLog("", "************PerformanceSetup log start************");

            string RPCPerfSetupLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCPerfSetupLogData = reader.ReadLogFile(PerformanceSetupPath, 30);
            }
            AppendToLog("Log", RPCPerfSetupLogData);

            AppendToLog("", "************PerformanceSetup log end************");
        }

        /// <summary>
        /// Fetch RPCPerfViewer log file
        /// </summary>
        private void FetchPerformancePerfViewerLogData()
        {
            // Reads the perf viewer log, whose path points into the performance viewer Logs folder
            // rather than the host one.
            AppendToLog("", "************RPCPerfViewerLog log start************");

            string RPCPerformanceViewerLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCPerformanceViewerLogData = reader.ReadLogFile(PerfViewerLogPath, 30);
            }
            AppendToLog("Log", RPCPerformanceViewerLogData);

            AppendToLog("", "************RPCPerfViewerLog log end************");
        }

        /// <summary>
        /// Fetch settings json from host path
        /// </summary>
        private void FetchPerformaceJsonFilesData(int readLenInKB = 30)
        {
            try
            {
                // Reads the three settings files in parallel and adds each one encrypted. The
                // readLenInKB parameter is not passed on; each reader uses 30.
                AppendToLog("", "************PerformaceJsonFileData Start************");

                // StartNew with a lambda that returns a string produces Task<string>. The array is
                // typed as Task[] only so it can be passed to WaitAll, and the casts below recover
                // the results.
                var taskList = new Task[]
                {
                Task.Factory.StartNew(() => GetPerformanceHostSettingsJsonData(PerfHostSettingJsonPath)),
                Task.Factory.StartNew(() => GetPerformanceHostProxySettingsJsonData(PerfHostProxySettingJsonPath)),
                Task.Factory.StartNew(() => GetPerformanceViewerSettingsJsonData(PerfViewerSettingJsonPath)),
                };

                // Blocks until all three reads finish. If any read throws, WaitAll raises an
                // AggregateException, the catch logs only its message, and the end marker is never
                // written.
                Task.WaitAll(taskList);

                // Indexes 0 to 2 match the order of the array, so these casts must change if the
                // array order changes.
                string hostsettingsJsonData = ((Task<string>)taskList[0]).Result;
                string proxyhostsettingJsonData = ((Task<string>)taskList[1]).Result;
                string viewersettingJsonData = ((Task<string>)taskList[2]).Result;

                // Settings contents are passed through AesHostKeyEncrypt before being added, so
                // the report holds ciphertext rather than the raw JSON.
                AppendToLog("HostSettingsJsonData", CommonMethods.AesHostKeyEncrypt(hostsettingsJsonData));
                AppendToLog("ProxySettingsJsonData", CommonMethods.AesHostKeyEncrypt(proxyhostsettingJsonData));
                AppendToLog("ViewerSettingsJsonData", CommonMethods.AesHostKeyEncrypt(viewersettingJsonData));

                AppendToLog("", "************PerformaceJsonFileData End************");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ FetchPerformaceJsonFilesData: " + ex.Message);
            }
        }

        /// <summary>
        /// The three JSON readers differ only in name; each opens its own reader so they can run at
        /// the same time on separate tasks.
        /// </summary>
        private string GetPerformanceHostSettingsJsonData(string logpath)
        {
            string PFPeformanceHostData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                PFPeformanceHostData = reader.ReadLogFile(logpath, 30);
            }
            return PFPeformanceHostData;
        }

        private string GetPerformanceHostProxySettingsJsonData(string logpath)
        {
            string PFProxyPeformanceHostData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                PFProxyPeformanceHostData = reader.ReadLogFile(logpath, 30);
            }
            return PFProxyPeformanceHostData;
        }

        private string GetPerformanceViewerSettingsJsonData(string logpath)
        {
            string PFPerformanceViewerData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                PFPerformanceViewerData = reader.ReadLogFile(logpath, 30);
            }
            return PFPerformanceViewerData;
        }

        #endregion Performance Method

        #region RemotePC Method

        /// <summary>
        /// Fetch RPCPowerOption service log
        /// </summary>
        private void FetchRPCPowerOptionLogData()
        {
            // Product logs below are read from RemotePCProductFolderPath joined directly with the
            // file name, so that field has to end with a separator for the paths to form.
            AppendToLog("", "************RPCPowerOptionLog Log Starts************");

            string RPCPowerOptionLogdata = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCPowerOptionLogdata = reader.ReadLogFile(RemotePCProductFolderPath + RPCPowerOptionLogName, 30);
            }
            AppendToLog("Log", RPCPowerOptionLogdata);

            AppendToLog("", "************RPCPowerOptionLog Log Ends************");
        }

        /// <summary>
        /// Fetch RPCBHS service log
        /// </summary>
        private void FetcRPCBHSLogsData()
        {
            // Same single-file pattern for the BHS log.
            AppendToLog("", "************RPCBHS Log Starts************");

            string RPCBHSLogdata = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCBHSLogdata = reader.ReadLogFile(RemotePCProductFolderPath + RPCBHSLogName, 30);     //Service
            }
            AppendToLog("Log", RPCBHSLogdata);
            AppendToLog("", "************RPCBHS Log Ends************");
        }

        /// <summary>
        /// Fetch RPCUtility log file
        /// </summary>
        private void FetchRPCUtiltiyLogsData()
        {
            // Same single-file pattern for the utility log.
            AppendToLog("", "************RPCUtiltiy Log Starts************");
            string RPCUtilityLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCUtilityLogData = reader.ReadLogFile(RemotePCProductFolderPath + RPCUtilityLogName, 30);
            }
            AppendToLog("Log", RPCUtilityLogData);
            AppendToLog("", "************RPCUtiltiy Log Ends************");
        }

        /// <summary>
        /// Fetch DND logs data of console, host and viewer
        /// </summary>
        private void FetchRPCDNDLogsData()
        {
            #region RPC_DND_CONSOLE_Logs.txt

            // Reads four drag-and-drop logs in a fixed order: console, host, viewer, then the
            // general DnD log. Each has its own markers and its own reader.
            AppendToLog("", "************RPC_DND_CONSOLE Log Starts************");
            string RPCDNDConsoleLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCDNDConsoleLogData = reader.ReadLogFile(RemotePCProductFolderPath + RPCDNDConsoleLogName, 30);
            }
            AppendToLog("Log", RPCDNDConsoleLogData);

            AppendToLog("", "************RPC_DND_CONSOLE Log Ends************");

            #endregion RPC_DND_CONSOLE_Logs.txt

            #region Content

            AppendToLog("", "************RPCHostDnDlogfile Log Starts************");
            string RPCHostDnDLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCHostDnDLogData = reader.ReadLogFile(RemotePCProductFolderPath + RPCHostDnDLogName, 30);
            }
            AppendToLog("Log", RPCHostDnDLogData);

            AppendToLog("", "************RPCHostDnDlogfile Log Ends************");

            AppendToLog("", "************RPCViewerDnDlogfile Log Starts************");
            string RPCViewerDnDLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCViewerDnDLogData = reader.ReadLogFile(RemotePCProductFolderPath + RPCViewerDnDLogName, 30);
            }
            AppendToLog("Log", RPCViewerDnDLogData);

            AppendToLog("", "************RPCViewerDnDlogfile Log Ends************");

            AppendToLog("", "************RPCDnD Log Starts************");

            string RPCDnDLogdata = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCDnDLogdata = reader.ReadLogFile(RemotePCProductFolderPath + RPCDnDLogName, 30);
            }
            AppendToLog("Log", RPCDnDLogdata);

            AppendToLog("", "************RPCDnD Log Ends************");

            #endregion Content
        }

        /// <summary>
        /// Fetch RPCSuiteLaunch log
        /// </summary>
        private void FetchRPCSuiteLaunchLogData()
        {
            // Same single-file pattern for the suite launch log.
            AppendToLog("", "************RPCSuiteLaunch Starts************");

            string strRPCSuiteLaunch = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                strRPCSuiteLaunch = reader.ReadLogFile(RemotePCProductFolderPath + RPCSuiteLaunchLogName, 30);
            }
            AppendToLog("Log", strRPCSuiteLaunch);

            AppendToLog("", "************RPCSuiteLaunch Ends************");
        }

        /// <summary>
        /// Fetch RPCSuite_Inc log 
        /// </summary>
        private void FetchRPCSuiteIncLogData()
        {
            // Builds the per-user incremental log name from the prefix, the current Windows user
            // name and "_Inc.log".
            AppendToLog("", "************Suite Inc Log Starts************");

            string RPCSuiteInclogdata = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCSuiteInclogdata = RPCSuiteInclogdata = reader.ReadLogFile(RemotePCProductFolderPath + RPCSuite_ + Environment.UserName + "_Inc.log", 30);
            }
            AppendToLog("Log", RPCSuiteInclogdata);

            AppendToLog("", "************Suite Inc Log Ends************");
        }

        /// <summary>
        /// Fetch RPCSuite log 
        /// </summary>
        private void FetchRPCSuiteLogData()
        {
            // Builds the per-user suite log name from the prefix, the current Windows user name
            // and ".log".
            AppendToLog("", "************Suite Log Starts************");

            string RPCSuitelogdata = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCSuitelogdata = reader.ReadLogFile(RemotePCProductFolderPath + RPCSuite_ + Environment.UserName + ".log", 30);
            }
            AppendToLog("Log", RPCSuitelogdata);

            AppendToLog("", "************Suite Log Ends************");
        }

        /// <summary>
        /// Fetch RPCPreUninstall log
        /// </summary>
        private void FetchRPCPreUninstallLogData()
        {
            // The marker text here says Pre-Installer while the file read is the pre-uninstall
            // log.
            AppendToLog("", "************Pre-Installer Log Starts************");

            string RPCPreUninstallLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCPreUninstallLogData = reader.ReadLogFile(RemotePCProductFolderPath + RPCPreUninstallLogName, 30);
            }
            AppendToLog("Log", RPCPreUninstallLogData);

            AppendToLog("", "************Pre-Installer Log Ends************");
        }

        /// <summary>
        /// Fetch RPCTrace log
        /// </summary>
        private void FetchRPCPrintTraceLogData()
        {
            // Same single-file pattern for the print trace log.
            AppendToLog("", "************Print Trace Starts************");
            string RPCPrintTraceLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCPrintTraceLogData = reader.ReadLogFile(RemotePCProductFolderPath + RPCPrintTraceLogName, 30);
            }
            AppendToLog("Log", RPCPrintTraceLogData);
            AppendToLog("", "************Print Trace Log Ends************");
        }

        /// <summary>
        /// Fetch RPCPing data
        /// </summary>
        private void FetchRPCPingLogData()
        {
            // Same single-file pattern for the ping log.
            AppendToLog("", "************RPCPing Log Starts************");

            string RPCPingLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCPingLogData = reader.ReadLogFile(RemotePCProductFolderPath + RPCPingLogName, 30);
            }
            AppendToLog("Log", RPCPingLogData);

            AppendToLog("", "************RPCPing Log Ends************");
        }

        /// <summary>
        /// Fetch Downloader log
        /// </summary>
        private void FetchDownloaderLogData()
        {
            // Same single-file pattern for the downloader log.
            AppendToLog("", "************Downloader Log Starts************");

            string RPCDownloaderLogFileLogData = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                RPCDownloaderLogFileLogData = reader.ReadLogFile(RemotePCProductFolderPath + RPCDownloaderLogFileLogName, 30);
            }
            AppendToLog("Log", RPCDownloaderLogFileLogData);

            AppendToLog("", "************Downloader Log Ends************");
        }

        /// <summary>
        /// fetch FTHost service log data
        /// </summary>
        private void FetchFTHostLogData()
        {
            // Reads the file-transfer host log into the FT Host section.
            AppendToLog("", "************FT Host Log Starts************");

            string strFTHostLogFile = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                strFTHostLogFile = reader.ReadLogFile(RemotePCProductFolderPath + BranoVoLogName, 30);     //Service
            }
            AppendToLog("Log", strFTHostLogFile);

            AppendToLog("", "************FT Host Log Ends************");
        }

        /// <summary>
        /// Fetch FTViewer service log data
        /// </summary>
        private void FetchFTViewerLogData()
        {
            // Reads the file-transfer viewer log into the FT Viewer section.
            AppendToLog("", "************FT Viewer Log Starts************");
            string strFTLogdata = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                strFTLogdata = reader.ReadLogFile(RemotePCProductFolderPath + ObbeZaLogName, 30);     //Service
            }
            AppendToLog("Log", strFTLogdata);

            AppendToLog("", "************FT Viewer Log Ends************");
        }

        /// <summary>
        /// Fetch RemotePCViewer service log data
        /// </summary>
        private void FetchRemotePCViewerLogData()
        {
            // The directory listing and the sort run before the try block, so any exception there
            // reaches the caller and is logged by GetAllLogsData, which skips the remaining
            // product logs.
            DirectoryInfo dir = new DirectoryInfo(ProgramDataPath);
            // Matches any file whose name contains the viewer log fragment, with any extension, in
            // the application data folder.
            System.IO.FileInfo[] f = dir.GetFiles("*" + RemotePCViewerLogName + "*.*");
            // The file accessed most recently comes first, so index 0 is the only viewer log read.
            List<FileInfo> ff = f.OrderByDescending(x => x.LastAccessTime).ToList();
            try
            {
                // With no match, a single notice line is written instead of the start and end
                // markers.
                if (f.Length == 0)
                {
                    AppendToLog("", " Couldn't find any viewer logs ");
                }
                else
                {
                    AppendToLog("", "************" + ff[0].Name + " Log Starts************");

                    string RemotePCViewerDataLogdata = string.Empty;
                    using (ReadFilesParallel reader = new ReadFilesParallel())
                    {
                        // Only the file name of the newest match is reused, joined to the product
                        // folder path, and read with the larger size of 40.
                        RemotePCViewerDataLogdata = reader.ReadLogFile(RemotePCProductFolderPath + ff[0].Name, 40);
                    }
                    AppendToLog("Log", RemotePCViewerDataLogdata);

                    AppendToLog("", "************" + ff[0].Name + " Log Ends************");
                }
            }
            catch (Exception ex)
            {
                AppendToLog("", " Couldn't fetch viewer logs ");
            }
        }

        /// <summary>
        /// Fetch Desktop service log data
        /// </summary>
        private void FetchRPCDesktopLogData()
        {
            AppendToLog("", "************Desktop Log Starts************");

            string strRPCDesktopLogdata = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                strRPCDesktopLogdata = reader.ReadLogFile(RemotePCProductFolderPath + RemotePCDesktopLogName, 30);
            }
            AppendToLog("Log", strRPCDesktopLogdata);

            AppendToLog("", "************Desktop Log Ends************");
        }

        /// <summary>
        /// Fetch RemotePCService service log data
        /// </summary>
        private void FetchRPCServiceLogData()
        {
            // Reads the service log first with size 40. If that read comes back blank, it then
            // tries a copy named the same way in the 32-bit system folder.
            AppendToLog("", "************RPC Service Log Starts************");
            //Fetch AppData folder logs
            string strRPCServicelogdata = string.Empty;
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                strRPCServicelogdata = reader.ReadLogFile(RemotePCProductFolderPath + RemotePCServiceLogName, 40);     //Service
            }
            AppendToLog("Log", strRPCServicelogdata);

            AppendToLog("", "************RPC Service Log Ends************");

            // Trim is called on the read result, so this fallback depends on ReadLogFile returning
            // a non-null string.
            if (string.IsNullOrEmpty(strRPCServicelogdata.Trim()))
            {
                //Fetch System32 Logs
                string sys32logdata = string.Empty;
                // Builds the system-folder path from SpecialFolder.SystemX86, a separator and the
                // service log name.
                string _sys32File = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + DoubleSlash + RemotePCServiceLogName;

                AppendToLog("", "************System Service Log Starts************");
                using (ReadFilesParallel reader = new ReadFilesParallel())
                {
                    sys32logdata = reader.ReadLogFile(RemotePCProductFolderPath + _sys32File, 40);     //Service
                }
                AppendToLog("Log", sys32logdata);

                AppendToLog("", "************System Service Log Ends************");
            }
        }
        #endregion RemotePC Method

        /// <summary>
        /// Get Mail Data for sending Error Report
        /// </summary>
        private string GetMailData(string sfbUsername, string feedBackHeader)
        {
            // Builds a form-style body with four fields: the support address, the subject, the
            // short mail body and the user's email. Each value is URL-encoded. An exception
            // returns whatever was built so far, and an empty string if it failed before the first
            // field.
            string data = string.Empty;
            try
            {
                data = "EMAIL=";
                data += HttpUtility.UrlEncode(SetupProductTypeMapping.GetInstance.GetErrorReportFiledsName(ErrorReportFiledsEnum.SupportEmailID));
                // Fields are separated by a CR LF followed by "&", and the last field is also
                // followed by that separator.
                data += "\r\n&";
                data += "SUBJECT=";
                data += HttpUtility.UrlEncode(feedBackHeader);
                data += "\r\n&";
                data += "CONTENT=";
                // CONTENT carries only the short mail body; the full report goes into the uploaded
                // zip instead.
                data += HttpUtility.UrlEncode(sbLogData.ToString());
                data += "\r\n&";
                data += "user_email=";
                data += HttpUtility.UrlEncode(sfbUsername);
                data += "\r\n&";
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetMailData " + ex.ToString());
            }
            return data;
        }

        /// <summary>
        /// Append mail body information with stringbuilder
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="appendnewLine"></param>
        private void AppendToLogForMailBody(string key, string value, bool appendnewLine = true)
        {
            try
            {
                // The key test is case-insensitive, so "log" also triggers the " No Log"
                // substitution for blank values. A null key throws here, and the catch logs it
                // without appending anything.
                if (key.Equals("Log", StringComparison.OrdinalIgnoreCase))
                {
                    value = string.IsNullOrWhiteSpace(value) ? " No Log" : value;
                }
                // A non-blank key becomes "key : ", so ("OS", "X") writes "OS : X" followed by a
                // newline.
                key = string.IsNullOrWhiteSpace(key) ? key : key + " : ";
                if (appendnewLine)
                {
                    sbLogData.Append(key + value + "\n");
                }
                else
                {
                    sbLogData.Append(key + value);
                }
                // A blank key marks a section line and gets an extra newline. ("", "***start***")
                // writes "***start***" followed by two newlines, which leaves a blank line after
                // each marker.
                if (string.IsNullOrWhiteSpace(key))
                {
                    sbLogData.Append("\n");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ AppendToLogs " + ex.ToString());
            }
        }

        /// <summary>
        /// Append all log at once with stringbuilder
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="appendnewLine"></param>
        private void AppendToLog(string key, string value, bool appendnewLine = true)
        {
            try
            {
                // Same formatting rules as AppendToLogForMailBody, but writes to sbNewLogData, the
                // full report.
                if (key.Equals("Log", StringComparison.OrdinalIgnoreCase))
                {
                    value = string.IsNullOrWhiteSpace(value) ? " No Log" : value;
                }
                key = string.IsNullOrWhiteSpace(key) ? key : key + " : ";
                if (appendnewLine)
                {
                    sbNewLogData.Append(key + value + "\n");
                }
                else
                {
                    sbNewLogData.Append(key + value);
                }
                if (string.IsNullOrWhiteSpace(key))
                {
                    sbNewLogData.Append("\n");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ AppendToLogs " + ex.ToString());
            }
        }

        /// <summary>
        /// Sends Error Report
        /// </summary>
        /// <param name="mailData"></param>
        /// <param name="isUserClicked"></param>
        private bool SendMail(string mailData, bool isUserClicked)
        {
            bool bSendMailResult = false;
            try
            {
                // Posts the prepared form body to the error-report URL. The result comes from
                // IsSuccess alone; the response text is only logged.
                string mailURL = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SendErrorReport);

                // The WEBAPI constructor gets 12000 here, while the storage calls later use 30000.
                using (WEBAPI objAPI = new WEBAPI(12000))
                {
                    APIResponse apiResponse = objAPI.ExecutePostURL(mailURL, mailData, false, RemotePCMainUI.SubscribeBy.SendErrorReport);
                    bSendMailResult = apiResponse.IsSuccess;
                    Log.WriteLogFile("Send Error Report Response : " + apiResponse.response);
                    // Notifications are shown only for user-initiated reports. Automatic reports
                    // log the response and give no visual feedback.
                    if (isUserClicked)
                    {
                        if (bSendMailResult)
                        {
                            CommonMethods.GetInstance.DisplayNotification(strings.String_ErrorReportSent, false, 5);
                        }
                        else
                        {
                            CommonMethods.GetInstance.DisplayNotification(strings.String_UnableSendErrorReportTry, false, 5);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ SendMail [" + ex.ToString() + "]");
            }
            return bSendMailResult;
        }

        /// <summary>
        /// Call UI to display success or failure response
        /// </summary>
        /// <param name="result"></param>
        private void DisplaySendMailResult(string result)
        {
            try
            {
                // Runs the field updates on the UI thread, because text boxes, focus and the
                // cursor must be changed from the dispatcher thread.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content != null)
                    {
                        object objcontrol = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content;
                        if (objcontrol is SendErrorReport)
                        {
                            (objcontrol as SendErrorReport).txtError.Text = result;
                            (objcontrol as SendErrorReport).txtContactNumber.Text = string.Empty;
                            (objcontrol as SendErrorReport).txtFBMessage.Text = string.Empty;
                            (objcontrol as SendErrorReport).txtContactNumber.Focus();
                            Keyboard.Focus((objcontrol as SendErrorReport).txtContactNumber);
                            // Clearing the override cursor restores the normal cursor after the
                            // send.
                            Mouse.OverrideCursor = null;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ DisplaySendMailResult [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Write logs to E2Drive
        /// </summary>
        private void UploadLogstoE2Drive()
        {
            try
            {
                string logFolderName = string.Empty;
                string logFolderPath = string.Empty;
                // Outside a Store app, the log folder is the application data folder plus a
                // product-specific folder name. If the setup type has no mapping, the name is
                // empty and the path is the data folder with two separators.
                if (!IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    string appDataFolderPath = RemotePCMainUI.GetInstance.strApplicationDataFolderPath;
                    logFolderName = GetLogFolderName(ErrorReportSetupType);
                    logFolderPath = appDataFolderPath + @"\" + logFolderName + @"\";
                }
                else
                {
                    // A Store app stores data under the local application data Packages folder, in
                    // a folder named after its package.
                    string packagesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages");
                    // Checks the two package folder names in order and uses the first one that
                    // exists.
                    foreach (string packageName in new string[] { "SelmeRiaCorp.RemotePC_2387a1vc3cyww", "SelmeRiaCorp.RemotePC_dv814fccbkvne" })
                    {
                        string packagePath = Path.Combine(packagesFolder, packageName);
                        if (Directory.Exists(packagePath))
                        {
                            logFolderPath = packagePath + @"\";
                            break;
                        }
                    }
                }

                // Upload starts only when a folder was found and exists. Otherwise the method ends
                // quietly, and only the emailed summary has been sent.
                if (!string.IsNullOrEmpty(logFolderPath) && Directory.Exists(logFolderPath))
                {
                    SyncTelemetry(logFolderPath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ UploadLogstoDrive [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Convert backslashes of a path to forward slashes
        /// </summary>
        private string ConvertToLinuxPath(string windowsPath)
        {
            // Returns null or empty input unchanged. Otherwise every backslash becomes a forward
            // slash, so "a\b\c" becomes "a/b/c".
            if (string.IsNullOrEmpty(windowsPath))
            {
                return windowsPath;
            }
            return windowsPath.Replace(@"\", "/");
        }

        /// <summary>
        /// Get storage token and upload URL, then upload the log bundle
        /// </summary>
        private async void SyncTelemetry(string logFolderPath)
        {
            try
            {
                // Runs three steps in strict order: access token, then pre-signed URL, then the
                // zip upload. Each step needs the previous one's output, and an empty result stops
                // the chain with a log line. This is async void, so failures are only seen in the
                // log.
                string sMacid = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                string uUid;
                string accessToken;
                string uploadUrl;
                using (WEBAPI objAPI = new WEBAPI(30000))
                {
                    // The IV is derived from the machine ID and the key is read from settings;
                    // both feed the encryption of the request identifier.
                    string iv = objAPI.GetAESIV256(sMacid);
                    string key = ConfigurationIniFile.GetInstance.Read("yeksea", "General Settings");
                    // A new GUID is encrypted for each report. The same encrypted value is sent to
                    // both the token and URL requests, so the two requests share one identifier.
                    uUid = new CryptLib().encrypt(Guid.NewGuid().ToString(), key, iv);
                }

                // May take several minutes in the worst case: four attempts with 30-second waits
                // between them.
                accessToken = await GetStorageAccessTokenAsync(sMacid, uUid);
                if (string.IsNullOrEmpty(accessToken))
                {
                    Log.WriteLogFile("###### SyncTelemetry: access token empty, so error report not sent");
                    return;
                }

                // The pre-signed URL request sends the token from the previous step along with the
                // same identifier and machine ID.
                uploadUrl = await GetPreSignedUrlAsync(sMacid, uUid, accessToken);
                if (string.IsNullOrEmpty(uploadUrl))
                {
                    Log.WriteLogFile("###### SyncTelemetry: pre-signed URL empty, so error report not sent");
                    return;
                }

                // Bundles and uploads the logs; that method handles its own retries and cleanup.
                await UploadLogsToPreSignedUrlAsync(logFolderPath, uploadUrl);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ SyncTelemetry " + ex.ToString());
            }
        }

        /// <summary>
        /// Get access token for error report storage with retries
        /// </summary>
        private async Task<string> GetStorageAccessTokenAsync(string sMacid, string uUid)
        {
            string accessToken = string.Empty;
            // The request asks for an upload operation of type LOGS_E2, identified by the
            // encrypted identifier and machine ID.
            var request = new { uuid = uUid, mac_id = sMacid, operation = "UPLOAD", type = "LOGS_E2" };
            string json = JsonConvert.SerializeObject(request);
            string sUrl = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ErrorReportStorageAuthtoken);

            // Up to four attempts. A failed response or a WebException waits 30 seconds and
            // retries, so the waits add up to at most 90 seconds. A timeout or any other exception
            // stops at once.
            int attempt = 1;
            while (attempt <= 4)
            {
                try
                {
                    using (WEBAPI objAPI = new WEBAPI(30000))
                    {
                        // accessToken is still empty on every call in this loop, because it is
                        // only assigned when a call succeeds, and that returns straight away.
                        APIResponse apiResponse = await objAPI.ExecutePostJsonAsync(sUrl, json, accessToken, RemotePCMainUI.SubscribeBy.SendErrorReport);
                        if (apiResponse != null && apiResponse.IsSuccess)
                        {
                            Log.WriteLogFile("Storage Auth API Success");
                            StorageAuth storageAuth = JsonConvert.DeserializeObject<StorageAuth>(apiResponse.response);
                            // Null-conditional access turns a missing message or token into null
                            // instead of throwing.
                            accessToken = storageAuth?.message?.accessToken;
                            if (string.IsNullOrEmpty(accessToken))
                            {
                                Log.WriteLogFile("Storage Auth: access token is empty.");
                            }
                            // A successful response ends the loop even if it carried no token, so
                            // an empty token is returned without a retry.
                            return accessToken;
                        }

                        // Both response fields are null-conditional, so a null response is logged
                        // rather than throwing, and the loop goes on to retry.
                        Log.WriteLogFile(string.Format("Storage Auth API Failed (attempt {0}): ", attempt) + apiResponse?.response + " WebExceptionResponse : " + apiResponse?.WebExceptionResponse);
                    }
                }
                catch (WebException ex)
                {
                    // Network errors are the only exception type that leads to another attempt.
                    Log.WriteLogFile(string.Format("Network error on GetStorageAccessTokenAsync attempt {0}: {1}", attempt, ex.Message));
                }
                catch (TaskCanceledException ex)
                {
                    // A timeout ends the loop with no retry, and the method returns an empty
                    // token.
                    Log.WriteLogFile(string.Format("Request timed out on GetStorageAccessTokenAsync attempt {0}: {1}", attempt, ex.Message));
                    break;
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile(string.Format("Ex @ GetStorageAccessTokenAsync attempt {0} [{1}]", attempt, ex.ToString()));
                    // Any other exception also stops retrying.
                    break;
                }

                // No wait after the last attempt. Attempts 1 to 3 each wait 30 seconds before the
                // next one.
                if (attempt < 4)
                {
                    Log.WriteLogFile(string.Format("GetStorageAccessTokenAsync: Retrying in {0}s... (attempt {1}/{2})", 30, attempt, 4));
                    await Task.Delay(30000);
                }
                attempt++;
            }

            Log.WriteLogFile("GetStorageAccessTokenAsync: All attempts failed.");
            return accessToken;
        }

        /// <summary>
        /// Get pre-signed upload URL for the error report zip with retries
        /// </summary>
        private async Task<string> GetPreSignedUrlAsync(string sMacid, string uUid, string accessToken)
        {
            string uploadUrl = string.Empty;
            // The zip name is the report ID with slashes plus ".zip". DDMMYYYY/R/Viewer becomes
            // DDMMYYYY/R/Viewer.zip, which keeps the folder structure in the stored object name.
            var request = new { uuid = uUid, mac_id = sMacid, file_name = ConvertToLinuxPath(ErrorReportID) + ".zip" };
            string presignedJson = JsonConvert.SerializeObject(request);
            string sPresignedUrl = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ErrorReportPreSignedURL);

            int attempt = 1;
            // Same retry rules as the token request: four attempts, 30-second waits, retry on
            // failure or WebException, stop on a timeout or any other exception.
            while (attempt <= 4)
            {
                try
                {
                    using (WEBAPI objAPI = new WEBAPI(30000))
                    {
                        APIResponse apiResponse = await objAPI.ExecutePostJsonAsync(sPresignedUrl, presignedJson, accessToken, RemotePCMainUI.SubscribeBy.SendErrorReport);
                        if (apiResponse != null && apiResponse.IsSuccess)
                        {
                            PreSignedurlResponse preSignedResponse = JsonConvert.DeserializeObject<PreSignedurlResponse>(apiResponse.response);
                            uploadUrl = preSignedResponse?.message?.uploadUrl;
                            if (string.IsNullOrEmpty(uploadUrl))
                            {
                                Log.WriteLogFile("PreSigned URL is empty.");
                            }
                            // A successful response returns straight away, even when the URL
                            // inside is empty; SyncTelemetry then stops before uploading.
                            return uploadUrl;
                        }

                        Log.WriteLogFile(string.Format("PreSigned URL API Failed (attempt {0}): ", attempt) + apiResponse?.response + " WebExceptionResponse : " + apiResponse?.WebExceptionResponse);
                    }
                }
                catch (WebException ex)
                {
                    Log.WriteLogFile(string.Format("Network error on GetPreSignedUrlAsync attempt {0}: {1}", attempt, ex.Message));
                }
                catch (TaskCanceledException ex)
                {
                    Log.WriteLogFile(string.Format("Request timed out on GetPreSignedUrlAsync attempt {0}: {1}", attempt, ex.Message));
                    // A timeout ends the loop and leaves the URL empty.
                    break;
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile(string.Format("Ex @ GetPreSignedUrlAsync attempt {0} [{1}]", attempt, ex.ToString()));
                    break;
                }

                if (attempt < 4)
                {
                    Log.WriteLogFile(string.Format("GetPreSignedUrlAsync: Retrying in {0}s... (attempt {1}/{2})", 30, attempt, 4));
                    await Task.Delay(30000);
                }
                attempt++;
            }

            Log.WriteLogFile("GetPreSignedUrlAsync: All attempts failed.");
            return uploadUrl;
        }

        /// <summary>
        /// Bundle the logs into a zip and upload it to the pre-signed URL
        /// </summary>
        private async Task UploadLogsToPreSignedUrlAsync(string logFolderPath, string preSignedURL)
        {
            string zipPath = string.Empty;
            try
            {
                using (AWSUploadLogs objAWS = new AWSUploadLogs())
                {
                    try
                    {
                        // Writes the full report text into the log folder so it goes into the
                        // bundle. The finally block below removes it again.
                        objAWS.CreateErrorReportFile(sbNewLogData.ToString(), logFolderPath);
                        // Builds the zip on the thread pool from the same UniqueID, Date and
                        // SubFolderPath that produced the ID, so the zip matches the requested
                        // file name.
                        zipPath = await Task.Run(() => objAWS.GetBundlePath(UniqueID, logFolderPath, Date, SubFolderPath));

                        // The "access_denied" return is a signal rather than a path. It triggers a
                        // request for the viewer service to build the zip instead.
                        if (zipPath == "access_denied")
                        {
                            zipPath = string.Empty;
                            zipPath = await GetZipFileFromViewerService(logFolderPath);
                            Log.WriteLogFile("###### UploadLogsToPreSignedUrlAsync: Received zip path from viewer service: " + zipPath);
                        }

                        // A missing zip ends the method; the finally block still removes the
                        // temporary report file.
                        if (string.IsNullOrEmpty(zipPath) || !File.Exists(zipPath))
                        {
                            Log.WriteLogFile("Zip file not found for upload: " + zipPath);
                            return;
                        }

                        bool uploadSuccess = false;
                        int attempt = 1;
                        // Up to four PUT attempts. Waits grow as 30000 times the attempt number:
                        // 30, 60, then 90 seconds, so 180 seconds at most. Unlike the token and
                        // URL calls, a timeout here is also retried.
                        while (attempt <= 4)
                        {
                            try
                            {
                                using (WEBAPI objAPI = new WEBAPI(30000))
                                {
                                    // Sends the zip file to the pre-signed URL. The URL itself
                                    // carries the permission, so no token is passed.
                                    APIResponse apiResponse = await objAPI.ExecutePutFileAsync(preSignedURL, zipPath);
                                    if (apiResponse.IsSuccess)
                                    {
                                        Log.WriteLogFile("File uploaded successfully on attempt " + attempt.ToString());
                                        uploadSuccess = true;
                                        break;
                                    }
                                    Log.WriteLogFile(string.Format("File upload failed (attempt {0}): ", attempt) + apiResponse.WebExceptionResponse);
                                }
                            }
                            catch (WebException ex)
                            {
                                Log.WriteLogFile(string.Format("Network error on upload attempt {0}: {1}", attempt, ex.Message));
                            }
                            catch (TaskCanceledException ex)
                            {
                                Log.WriteLogFile(string.Format("Upload timed out on attempt {0}: {1}", attempt, ex.Message));
                            }

                            if (attempt < 4)
                            {
                                // Attempt 1 waits 30000 ms, attempt 2 waits 60000 and attempt 3
                                // waits 90000; attempt 4 does not wait.
                                int delay = 30000 * attempt;
                                Log.WriteLogFile(string.Format("Retrying upload in {0}ms...", delay));
                                await Task.Delay(delay);
                            }
                            attempt++;
                        }

                        // This branch only writes a log line; no other path is taken when every
                        // attempt fails.
                        if (!uploadSuccess)
                        {
                            Log.WriteLogFile("###### UploadLogsToPreSignedUrlAsync: All upload attempts failed, falling back to HandleSystemRecords_OldStyle");
                        }
                    }
                    finally
                    {
                        // Runs on success, failure or exception. It removes the temporary report
                        // file and then the zip, and a failed zip delete is logged without being
                        // raised.
                        objAWS.DeleteErrorReportFile();
                        if (!string.IsNullOrEmpty(zipPath) && File.Exists(zipPath))
                        {
                            try
                            {
                                File.Delete(zipPath);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("Ex @ delete zip: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ UploadLogsToPreSignedUrlAsync [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Ask the viewer service to create the zip when access is denied
        /// </summary>
        private async Task<string> GetZipFileFromViewerService(string logFolderPath)
        {
            try
            {
                Log.WriteLogFile("###### GetZipFileFromViewerService: Access denied while creating zip");
                try
                {
                    bool isConnected = false;
                    // The pipe name is the configured event prefix followed by a fixed suffix. The
                    // pipe client is shared through RemotePCMainUI, so other code sees the same
                    // connection.
                    string pipeName = ConfigurationIniFile.GetInstance.Read("EventPrefix", "General Settings") + "ViewerServicePipe";
                    // Three cases: no client yet, so create one and connect; a client that is not
                    // connected, so reconnect the same object; or an existing connection, which is
                    // reused.
                    if (RemotePCMainUI.GetInstance.namedPipeClient == null)
                    {
                        Log.WriteLogFile("##### GetZipFileFromViewerService: Creating named pipe client for access denied notification");
                        RemotePCMainUI.GetInstance.namedPipeClient = new NamedPipeClient();
                        isConnected = await RemotePCMainUI.GetInstance.namedPipeClient.CreateClientPipe(pipeName);
                        // Starts the client's receive loop without awaiting it, so replies keep
                        // arriving while this method goes on to send its request.
                        Task.Run(async () => await RemotePCMainUI.GetInstance.namedPipeClient.ReceiveAsync());
                    }
                    else if (!RemotePCMainUI.GetInstance.namedPipeClient.IsConnected())
                    {
                        Log.WriteLogFile("##### GetZipFileFromViewerService: Named pipe client exists but not connected, attempting to reconnect");
                        isConnected = await RemotePCMainUI.GetInstance.namedPipeClient.CreateClientPipe(pipeName);
                        Task.Run(async () => await RemotePCMainUI.GetInstance.namedPipeClient.ReceiveAsync());
                    }
                    else
                    {
                        isConnected = true;
                        Log.WriteLogFile("##### GetZipFileFromViewerService: Named pipe client already connected");
                    }

                    // Sends the request only after a confirmed connection; otherwise it logs and
                    // returns an empty string.
                    if (isConnected)
                    {
                        // The request carries the same unique ID, folder, date and sub-folder used
                        // for the local bundle, plus the application data folder and a type tag,
                        // so the service can build the same zip.
                        string request = JsonConvert.SerializeObject(new JsonParseModel()
                        {
                            unique_id = UniqueID,
                            log_folder_path = logFolderPath,
                            date = Date,
                            sub_folder_path = SubFolderPath,
                            appdata_folder = RemotePCMainUI.GetInstance.strApplicationDataFolderPath,
                            type = "error_report_zip"
                        });
                        // The request is sent first; the reply is then read with UniqueID as the
                        // key, which ties it to this report.
                        await RemotePCMainUI.GetInstance.namedPipeClient.SendAsync(request);
                        // An empty reply returns an empty string. The caller then finds no zip and
                        // skips the upload.
                        string zipFilePath = RemotePCMainUI.GetInstance.namedPipeClient.ReceiveData(UniqueID);
                        if (string.IsNullOrEmpty(zipFilePath))
                        {
                            Log.WriteLogFile("###### GetZipFileFromViewerService: Received empty response from viewer service");
                            return string.Empty;
                        }
                        return zipFilePath;
                    }

                    Log.WriteLogFile("###### GetZipFileFromViewerService: Failed to create named pipe client for access denied notification");
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("###### GetZipFileFromViewerService: Exception occurred while communicating with viewer service: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("###### GetZipFileFromViewerService: Exception occurred while getting zip file from viewer service: " + ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Get log folder based on product type for creating zip name for CBW
        /// </summary>
        /// <param name="setuptype"></param>
        /// <returns></returns>
        private string GetLogFolderName(string setuptype)
        {
            string strlogfolder = string.Empty;
            try
            {
                // Maps the setup type to a log folder name. Matches are exact, so a prefixed value
                // such as StoreAppViewer finds no case and falls to default.
                switch (setuptype)
                {
                    case "FullSuite":
                        strlogfolder = "RemotePC";
                        break;
                    case "Viewer":
                    case "StoreApp":
                        strlogfolder = "RemotePC Viewer";
                        break;
                    case "EntHost":
                    case "RegularHost":
                        strlogfolder = "RemotePC Host";
                        break;

                    case "RDFullSuite":
                        strlogfolder = "RemoteDesktop Client";
                        break;

                    case "RDViewer":
                        strlogfolder = "RemoteDesktop Viewer";
                        break;

                    case "RDRegularHost":
                        strlogfolder = "RemoteDesktop Host";
                        break;

                    // Unmatched setup types return an empty folder name.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetLogFolderName : " + ex.ToString());
            }
            return strlogfolder;
        }

        /// <summary>
        /// Send boradcast to all connected hosts
        /// </summary>
        private bool SendBroadCastMessageForErrorReport()
        {
            try
            {
                // Sends the built messages only when at least one was created. It returns true
                // only when a send was attempted without an exception.
                List<string> BroadcastMsg = GetBroadcastMsgForSendErrorReport();

                // An empty list, for example with no active connections, returns false without
                // sending anything.
                if (BroadcastMsg.Count > 0)
                {
                    RemotePCMainUI.GetInstance.SendBroadCastMessage(BroadcastMsg);
                    Log.WriteLogFile("Send Error Report : Error Report Brodcast Message Sent from Suite : ");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Send Error Report : E @ SendBroadCastMessageForErrorReport : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Get Broadcast Message for Send Error Report
        /// </summary>
        /// <returns></returns>
        private List<string> GetBroadcastMsgForSendErrorReport()
        {
            List<string> BroadcastMessgae = new List<string>();
            try
            {
                // Builds one JSON message per active non-performance connection whose host passes
                // the version check. Any exception is swallowed, and the messages built so far are
                // returned.
                List<ActiveConnectionDetails> lstActiveConnDetails = RemotePCMainUI.GetInstance.GetAllDeatilsFrommActiveConnectionList();

                if (lstActiveConnDetails != null)
                {
                    foreach (ActiveConnectionDetails objActiveDetails in lstActiveConnDetails)
                    {
                        // Performance connections are always skipped.
                        if (!objActiveDetails.IsPerformanceConnection)
                        {
                            // Only Windows hosts at or above the version threshold receive a
                            // message.
                            if (VersionCheckForHostSendErrorReport(objActiveDetails.HostOS, objActiveDetails.iHostVersion))
                            {
                                string strSubTopic = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                                string strAT = ConfigurationIniFile.GetInstance.Read(strSubTopic, "AT");

                                OTPErrorReportClassMsgToClass objMsgToClass = new OTPErrorReportClassMsgToClass();
                                OTPErrorReportMessageDetails objmessageDetails = new OTPErrorReportMessageDetails();
                                objMsgToClass.message_type = "MESSAGE_TO";
                                objMsgToClass.to_machine_id = objActiveDetails.HostMachineId;
                                objMsgToClass.to_username = objActiveDetails.UserTopic;
                                objmessageDetails.type = "ErrorReport";
                                objmessageDetails.hostdesc = objActiveDetails.HostMachineName;
                                // Date is sent as sub_folder_path. For a new report this is the
                                // date plus the random folder, which has the same shape that
                                // GetErrorReportId accepts as a caller-supplied sub-folder.
                                objmessageDetails.sub_folder_path = Date;
                                objMsgToClass.message_details = objmessageDetails;

                                // Each message is addressed to the host's machine ID and user
                                // topic and carries type ErrorReport with the host's machine name.
                                string msg = JsonConvert.SerializeObject(objMsgToClass);
                                //Send boradcast - start
                                BroadcastMessgae.Add(msg);
                                //Send boradcast - end
                            }
                        }
                    }
                }
            }
            catch { }
            // Returns an empty list when the connection list is null, and a partial list if an
            // exception stopped the loop.
            return BroadcastMessgae;
        }

        // bool if versions are supported
        private bool VersionCheckForHostSendErrorReport(int HostMachineOS, int HostVersionNumber)
        {
            //Support until Windows. Absent for OSX
            if (HostMachineOS == (int)HostInfo.Windows
                && HostVersionNumber >= 7689)
            {
                // Both conditions must hold: a Windows host with version 7688 returns false and
                // 7689 returns true, while any non-Windows host returns false whatever its
                // version.
                return true;
            }
            return false;
        }

        #endregion Helper Method
    }
}
