/*
 * Reports file-transfer and command-line viewer sessions to a web API and drives the progress
 * display for several concurrent transfers, each keyed by an integer transfer index. Session start
 * and end data are built as URL-encoded form strings from App state and the RPCSettings.ini file.
 * A failed end-time post saves the end time and session ID in the ini, so a later call with
 * PreviousUpdateTime set can send them again. Transfer log entries collect in App.JsonArray, are
 * flushed in chunks to a temporary JSON file, and are uploaded from a separate STA thread under a
 * lock. Progress updates add to per-index size dictionaries, work out percent done and time left
 * for each transfer, and push text to the bound list items and window controls through the
 * dispatcher; when a transfer ends, its dictionary entries are removed before the window-wide
 * totals and taskbar progress are recomputed.
 */
namespace ObbeZa
{
    #region NameSpace

    using global::ObbeZa.Common;
    using Newtonsoft.Json;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.Wpf;
    using GongSolutions.Wpf.DragDrop;
    using Microsoft.Win32;
    using ObbeZa;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Shell;

    using System.Windows.Threading;
    using System.Web;
    using MessageBox = System.Windows.MessageBox;
    using TreeViewItem = System.Windows.Controls.TreeViewItem;
    using ListViewItem = System.Windows.Controls.ListViewItem;
    using System.Runtime.CompilerServices;
    using System.Windows.Interop;

    using System.Net.Sockets;
    using System.Threading;
    using Path = System.IO.Path;
    using System.Runtime.Serialization.Json;
    using System.Resources;
    using System.Reflection;
    using System.Windows.Forms;
    using Button = System.Windows.Controls.Button;
    using System.Security.Cryptography;
    using Newtonsoft.Json.Linq;
    using System.Printing;
    using System.Web.UI;
    using System.Collections.Concurrent;
    using System.Web.Security;
    #endregion


    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        #region MultipleProgressBar

        /// <summary>
        /// Builds the URL-encoded form body for the session-start record. Each key and value goes
        /// through HttpUtility.UrlEncode and the pairs are joined with '&amp;', so a value
        /// containing '&amp;', '=' or spaces cannot split a field. The username and token_owner
        /// fields both carry OwnerTopicID, and start_time and latency are sent as empty values.
        /// </summary>
        private string GetSessionStartTimePostData()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string uname = App.ViewerEmailAddress;
            string usertoken = OwnerTopicID;
            string subtoken = App.token;
            // The proxy setting and the host's public IP come from RPCSettings.ini; the host IP is
            // stored in a section named after App.hostMacID.
            string proxyserver = ini.Read("Connected Best Proxy", "General Settings");
            string hostIP = ini.Read("hostpublicIP", App.hostMacID);
            string ViewerLocalIP = string.Empty;
            string ViewerPublicIP = string.Empty;
            // For connection types 2 and 4, the viewer address comes from the ini and the
            // connection_type field records whether the session moved to UDP. For every other
            // type, the in-memory local address is used and the field is LAN.
            if (App.connType == 2 || App.connType == 4)
            {
                ViewerLocalIP = ini.Read("IP", "General Settings");
                RPCFTLog.WriteLogFile("GetSessionStartTimePostData bSessionSwitchedToUDP : " + bSessionSwitchedToUDP.ToString());
                if (bSessionSwitchedToUDP)
                    ViewerPublicIP = "UDP";
                else
                    ViewerPublicIP = "TCP";
            }
            else
            {
                ViewerLocalIP = App.ViewerLocalIP;
                ViewerPublicIP = "LAN";
            }
            // Empty addresses are replaced with a fixed placeholder address, so the host_public_ip
            // and viewer_ip fields are never sent empty.
            if (string.IsNullOrEmpty(hostIP))
                hostIP = "1.1.1.1";
            if (string.IsNullOrEmpty(ViewerLocalIP))
                ViewerLocalIP = "1.1.1.1";

            // The module decides the name of a flag field, not its value: file transfer sends
            // ft_log=yes and command line sends cmd_log=yes.
            string module = string.Empty;
            if (App.ViewerModule == ModuleType.FileTransfer)
                module = "ft_log";
            else if (App.ViewerModule == ModuleType.CommandLine)
                module = "cmd_log";

            // Scheduler hosts report is_performance_session as 6; all other viewers report 2.
            string isPerformanceSession = App.IsSchedulerHost ? "6" : "2";

            // viewer_type is always 1, and connection_type carries the UDP, TCP or LAN label
            // chosen above rather than an address.
            string postdata = HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(usertoken)
               + "&" + HttpUtility.UrlEncode("start_time") + "=" + HttpUtility.UrlEncode("") + "&" + HttpUtility.UrlEncode("host_name") + "=" + HttpUtility.UrlEncode(App.decodedhostdesc)
               + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(subtoken)
               + "&" + HttpUtility.UrlEncode("token_owner") + "=" + HttpUtility.UrlEncode(OwnerTopicID) + "&" + HttpUtility.UrlEncode("host_machine_owner_pt") + "=" + HttpUtility.UrlEncode(App.proxyTopic) + "&" + HttpUtility.UrlEncode("host_machine_id") + "=" + HttpUtility.UrlEncode(App.hostMacID) + "&" + HttpUtility.UrlEncode("host_public_ip") + "=" + HttpUtility.UrlEncode(hostIP) + "&" + HttpUtility.UrlEncode("viewer_ip") + "=" + HttpUtility.UrlEncode(ViewerLocalIP) + "&" + HttpUtility.UrlEncode("viewer_type") + "=" + HttpUtility.UrlEncode("1") +
               "&" + HttpUtility.UrlEncode("proxy_server") + "=" + HttpUtility.UrlEncode(proxyserver) +
               "&" + HttpUtility.UrlEncode("latency") + "=" + HttpUtility.UrlEncode("") + "&" + HttpUtility.UrlEncode(module) + "=" + HttpUtility.UrlEncode("yes") + "&" + HttpUtility.UrlEncode("connection_type") + "=" + HttpUtility.UrlEncode(ViewerPublicIP) + "&" + HttpUtility.UrlEncode("is_performance_session") + "=" + HttpUtility.UrlEncode(isPerformanceSession);

            return postdata;
        }

        #region Perf instrumentation start and end time api call
        /// <summary>
        /// Blocks the calling thread until the named manual-reset event is signalled or 30 seconds
        /// pass, whichever comes first. The name combines a predefined event name with
        /// App.uniqueid, so TriggerUpdateSessionStartTimeEvent, or any process opening the same
        /// name, releases the wait. The result of WaitOne is not examined, so a timeout and a
        /// signal lead to the same return.
        /// </summary>
        private void UpdateSessionStartTimeEvent()
        {
            try
            {
                EventWaitHandle evUpdateSessionStartTime = new EventWaitHandle(false, EventResetMode.ManualReset, global::ObbeZa.Common.PredefinedGlobalEvents.EVENT_UPDATE_FT_SESSION_START + App.uniqueid);
                try
                {
                    // Close runs on both the normal path and the exception path, so the handle is
                    // released either way.
                    evUpdateSessionStartTime.WaitOne(30 * 1000);// wait for 30 seconds or until receive any signal.
                    evUpdateSessionStartTime.Close();
                }
                catch (Exception e)
                {
                    evUpdateSessionStartTime.Close();
                    RPCFTLog.WriteLogFile("Exception @ UpdateSessionStartTimeEvent : " + e.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ UpdateSessionStartTimeEvent Outer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens or creates the same named event that UpdateSessionStartTimeEvent waits on, and
        /// sets it. Because the event is manual-reset, it stays signalled after Set. A waiter that
        /// starts later therefore returns at once, as long as the event still exists.
        /// </summary>
        public void TriggerUpdateSessionStartTimeEvent()
        {
            try
            {
                EventWaitHandle evUpdateSessionStartTime = new EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, global::ObbeZa.Common.PredefinedGlobalEvents.EVENT_UPDATE_FT_SESSION_START + App.uniqueid);
                evUpdateSessionStartTime.Set();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ TriggerUpdateSessionStartTimeEvent : " + ex.ToString());
            }
        }

        /// <summary>
        /// Posts the session end time to the web API. With PreviousUpdateTime set, it instead
        /// resends an end time saved in the ini by an earlier failed attempt. Performance-viewer
        /// file transfers skip the call entirely. SessionEndUpdated is set only by a
        /// current-session call, so a replay of the saved time does not use up the one
        /// current-session call; once the current call has run, later replays are skipped too.
        /// </summary>
        private void UpdateSessionEndTime(bool PreviousUpdateTime = false)
        {
            try
            {
                if (App.IsPerformanceViewerFT)
                {
                    RPCFTLog.WriteLogFile("Ignore Session end api call for performance viewer FT");
                    return;
                }

                RPCFTLog.WriteLogFile(string.Format("PreviousUPdateTime = {0} and SessionEndUpdated = {1}", PreviousUpdateTime, SessionEndUpdated));
                if (!SessionEndUpdated)
                {
                    // The flag is set before the post is attempted, so a failed current-session
                    // call is not retried through this path; its data is kept in the ini further
                    // down instead.
                    if (!PreviousUpdateTime)
                        SessionEndUpdated = true;

                    // Requires VersionCheckForSessionId to return zero or more and the product
                    // name not to be Helpdesk; after that, only connection types 3 and 4 make the
                    // call.
                    if (VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")  // Helpdesk exclude
                    {
                        if (App.connType == 3 || App.connType == 4)
                        {
                            RPCFTLog.WriteLogFile("Before UpdateSessionEndTime");
                            string url = APIURLS.GetWebUrl(WebUrlEnum.UpdateEndTime);
                            // An empty result means no session ID was found; in that case nothing
                            // is posted and the ini is left untouched.
                            string postdata = GetSessionEndTimePostData(PreviousUpdateTime);
                            RPCFTLog.WriteLogFile(string.Format("Connection type = {0} | Url = {1}", App.connType, url));
                            if (!string.IsNullOrEmpty(postdata))
                            {
                                IniFile ini = new IniFile("RPCSettings.ini");
                                WEBAPICALL api_call = new WEBAPICALL(MaxLines);
                                string strResponse = "";
                                string strApiException = "";
                                string strExecutionError = "";
                                string strtemp = "";
                                string contentType = "application/x-www-form-urlencoded; charset=utf-8";

                                // The command line viewer uses its own ini keys so they are not overwritten by the file transfer viewer.
                                string CmdSuffix = "";
                                if (App.ViewerModule == ModuleType.CommandLine)
                                    CmdSuffix = "_CMD";

                                // Example: the command line viewer uses the keys
                                // PreviousEndTime_CMD and PreviousSessionId_CMD, and the file
                                // transfer viewer uses PreviousEndTime and PreviousSessionId, all
                                // under General Settings.
                                string strPreviousEndTimeindex = "PreviousEndTime" + CmdSuffix;
                                string strPreviousSessionIdindex = "PreviousSessionId" + CmdSuffix;

                                // A successful post clears the saved pair, whether it sent the
                                // current session or a replay, so the same end time is not sent
                                // again.
                                if (api_call.ExecutePostURL(url, postdata, contentType, ref strResponse, ref strApiException, ref strExecutionError))
                                {
                                    RPCFTLog.WriteLogFile("Remove Session Id and End time from the INI");
                                    ini.Write(strPreviousEndTimeindex, "", "General Settings");
                                    ini.Write(strPreviousSessionIdindex, "", "General Settings");
                                }
                                else if (!PreviousUpdateTime)
                                {
                                    // Only a failed current-session post saves data: the current
                                    // UTC time and the session ID of the running module are
                                    // written, so a later call with PreviousUpdateTime can send
                                    // them. A failed replay leaves the saved pair as it was, so it
                                    // can be tried again.
                                    RPCFTLog.WriteLogFile("No Internet conntion. Save Session Id and End time in ini");
                                    // The time is written with the default text format of
                                    // DateTime.ToString, and GetSessionEndTimePostData later sends
                                    // that text back unchanged as end_time.
                                    ini.Write(strPreviousEndTimeindex, DateTime.UtcNow.ToString(), "General Settings");
                                    strtemp = ini.Read(App.ViewerModule == ModuleType.CommandLine ? "CMDSessionID" : "FTSessionID", App.hostMacID);
                                    ini.Write(strPreviousSessionIdindex, strtemp, "General Settings");
                                }
                                RPCFTLog.WriteLogFile("response = " + strResponse + " APIException = " + strApiException + " Execution error = " + strExecutionError);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UpdateSessionEndTime Postdata is Empty");
                            }
                            RPCFTLog.WriteLogFile("After UpdateSessionEndTime");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateSessionEndTime : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the form body for the end-time post. For the current session, the ID is read from
        /// the module's key in the section named by App.hostMacID and end_time is left empty. For a
        /// replay, both the ID and the end time come from the saved General Settings keys. If
        /// neither module matches or the ID is empty, it returns an empty string, which
        /// UpdateSessionEndTime treats as nothing to send.
        /// </summary>
        private string GetSessionEndTimePostData(bool PreviousUpdateTime)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string subtoken = App.token;
            string sessionId = string.Empty;
            string endtime = string.Empty;
            if (!PreviousUpdateTime)
            {
                if (App.ViewerModule == ModuleType.FileTransfer)
                    sessionId = ini.Read("FTSessionID", App.hostMacID);
                if (App.ViewerModule == ModuleType.CommandLine)
                    sessionId = ini.Read("CMDSessionID", App.hostMacID);
            }
            else
            {
                string CmdSuffix = "";
                if (App.ViewerModule == ModuleType.CommandLine)
                    CmdSuffix = "_CMD";
                string strPreviousEndTimeindex = "PreviousEndTime" + CmdSuffix;
                string strPreviousSessionIdindex = "PreviousSessionId" + CmdSuffix;
                sessionId = ini.Read(strPreviousSessionIdindex, "General Settings");
                endtime = ini.Read(strPreviousEndTimeindex, "General Settings");
                RPCFTLog.WriteLogFile("Update the previous Ft Session log");
            }
            if (!string.IsNullOrEmpty(sessionId))
            {
                RPCFTLog.WriteLogFile("GetSessionEndTimePostData - SessionID is " + sessionId);
                // The saved end time is URL-encoded inside the end_time value, so its spaces
                // become '+' and its slashes and colons are percent-encoded.
                string postdata = HttpUtility.UrlEncode("log_session_id") + "=" + HttpUtility.UrlEncode(sessionId)
                   + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(subtoken)
                   + "&" + HttpUtility.UrlEncode("token_owner") + "=" + HttpUtility.UrlEncode(OwnerTopicID) + "&" + HttpUtility.UrlEncode("host_machine_id") + "=" + HttpUtility.UrlEncode(App.hostMacID)
                   + "&" + HttpUtility.UrlEncode("latency") + "=" + HttpUtility.UrlEncode("") + "&" + HttpUtility.UrlEncode("end_time") + "=" + HttpUtility.UrlEncode(endtime);

                return postdata;
            }
            RPCFTLog.WriteLogFile("GetSessionEndTimePostData - SessionID is empty");
            return string.Empty;
        }
        #endregion

        #region FT Log API
        /// <summary>
        /// Flushes the pending transfer log entries once 2000 or more are queued, the transfer at
        /// itansferindex has been stopped, or nfilescheck is set; otherwise the entries stay queued
        /// for a later call. The entries are copied, the shared list is cleared, and the copy is
        /// joined into a JSON array. The array is written to a file with a random four-character
        /// prefix in the folder read from Path.INI. The upload runs on a new STA thread, so this
        /// caller does not wait for the network.
        /// </summary>
        [STAThread]
        public void UploadTransferLogsToWeb(int itansferindex, bool nfilescheck, string sType)
        {
            try
            {
                if (((App.JsonArray.Count >= 2000) || (App.GetstopFT(itansferindex))) || (nfilescheck))
                {
                    // An empty queue writes no file and starts no thread, even when a flush
                    // condition holds.
                    if (App.JsonArray.Count > 0)
                    {
                        // The chunk is taken as a copy and the shared list is then cleared, so the
                        // next flush starts from an empty queue.
                        List<string> Jsonlist = new List<string>(App.JsonArray);
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("WEB Logs File Count in a Chunk - [" + App.JsonArray.Count + "]");
                        }
                        App.JsonArray.Clear();
                        // Entries are concatenated as they are, without parsing. Example: entries
                        // {"a":1} and {"b":2} become [{"a":1},{"b":2}] once the trailing comma is
                        // trimmed.
                        string Jsondata = "[";
                        foreach (var item in Jsonlist)
                        {
                            Jsondata = Jsondata + item + ",";
                        }
                        Jsondata = Jsondata.TrimEnd(',') + "]";
                        IniFile ini = new IniFile("Path.INI");
                        string pth = ini.Read("path", "Path");
                        string filename = RPCConstants.RandomString(4) + "_ft.json";
                        // The folder and file name are joined by plain concatenation, so the path
                        // in Path.INI needs its trailing separator for the file to land inside
                        // that folder.
                        string JsonFileName = pth + filename;
                        File.WriteAllText(JsonFileName, Jsondata);

                        // JsonFileName reaches the new thread through the closure; StartFTLogAPI
                        // reads that file and then deletes it.
                        Thread t = new Thread(() =>
                        {
                            StartFTLogAPI(JsonFileName, sType);
                        });
                        t.SetApartmentState(ApartmentState.STA);
                        t.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UploadLTransferLogsToweb : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the chunk file, deletes it, and posts its contents as the JSON body to the
        /// log-upload URL, with the session fields appended as a query string. A failed delete is
        /// logged but does not stop the upload. The post runs under FTLogAPICall_lockObject, so
        /// uploads from several flush threads go out one at a time. The response and error outputs
        /// are not examined afterwards.
        /// </summary>
        public void StartFTLogAPI(string JsonFilePath, string sType)
        {
            try
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("Json Filename - [" + JsonFilePath + "]");
                }
                // The content is read into memory before the delete, and the file is removed
                // whether or not the upload later takes place.
                string Jsondata = File.ReadAllText(JsonFilePath);
                try
                {
                    File.Delete(JsonFilePath);
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("Json File path [" + JsonFilePath + "]");
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(sType + " : Exception while deleting json file [" + ex.ToString() + "]");
                }

                // The same version and Helpdesk checks as the end-time call gate the upload; when
                // they fail, the chunk is dropped, because its file has already been deleted.
                if (VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")  // Helpdesk exclude
                {
                    string postdata = GetLogUpdatePostData(sType);
                    if (!string.IsNullOrEmpty(postdata))
                    {
                        // The form-encoded session fields are appended directly to the base URL,
                        // while the request body carries the JSON array.
                        string url = APIURLS.GetWebUrl(WebUrlEnum.LogUpload) + postdata;
                        WEBAPICALL api_call = new WEBAPICALL(30000);
                        string strResponse = "";
                        string contentType = "application/json; charset=utf-8";
                        string strApiException = "";
                        string strExecutionError = "";
                        lock (FTLogAPICall_lockObject)
                        {
                            api_call.ExecutePostURL(url, Jsondata, contentType, ref strResponse, ref strApiException, ref strExecutionError);
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("StartFTLogAPI Postdata is Empty");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartFTLogAPI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the query fields for a log upload. The session ID is always read from the
        /// FTSessionID key, whichever module is active, and the Trasnfer_status field is fixed to
        /// SUCCESS. An empty session ID yields an empty string, and StartFTLogAPI then skips the
        /// upload.
        /// </summary>
        private string GetLogUpdatePostData(string sType)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string sessionId = ini.Read("FTSessionID", App.hostMacID);
            string uname = App.ViewerEmailAddress;
            string usertoken = OwnerTopicID;
            string subtoken = App.token;

            if (!string.IsNullOrEmpty(sessionId))
            {
                string postdata = HttpUtility.UrlEncode("session_id") + "=" + HttpUtility.UrlEncode(sessionId)
                   + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(subtoken)
                   + "&" + HttpUtility.UrlEncode("token_owner") + "=" + HttpUtility.UrlEncode(OwnerTopicID) + "&" + HttpUtility.UrlEncode("viewer_pt") + "=" + HttpUtility.UrlEncode(usertoken)
                   + "&" + HttpUtility.UrlEncode("transfer_type") + "=" + HttpUtility.UrlEncode(sType) + "&" + HttpUtility.UrlEncode("Trasnfer_status") + "=" + HttpUtility.UrlEncode("SUCCESS");
                return postdata;
            }
            RPCFTLog.WriteLogFile("GetLogUpdatePostData - SessionID is empty");
            return string.Empty;
        }
        #endregion

        #region Update UI ProgressBar and ProgressSet
        /// <summary>
        /// Adds currentSize bytes to the running total for one transfer and derives percent done
        /// and seconds left from the average rate since the start. It then hands the UI update to
        /// the throttle dispatcher for that index. currentSize is added to the stored value on
        /// every call, so it is a delta, not a running total. time is treated as the elapsed time
        /// of the whole transfer, because the stored total is divided by it.
        /// </summary>
        public void UpdateMultipleTransferUI(int itransferindex, string filepath, long currentSize, TimeSpan time)
        {
            try
            {
                string DisplayString = string.Empty;
                long progress = 0;
                long currentBackedUpSize = 0;

                // The add and the read-back happen under _lockObject_size, so two calls for the
                // same index cannot both read the old total and lose one of the additions.
                lock (_lockObject_size)
                {
                    CurrentBackedUpSizeDic[itransferindex] = GetCurrentBackedUpSize(itransferindex) + currentSize;
                    currentBackedUpSize = GetCurrentBackedUpSize(itransferindex);
                }

                double elapsed_Secs = time.TotalSeconds;
                long totalbackupsetsize = GetTotalBackupSetSize(itransferindex);
                long remainingSize = totalbackupsetsize - currentBackedUpSize;

                // Time based on the speed
                if (currentBackedUpSize < totalbackupsetsize && elapsed_Secs != 0)
                {
                    // Example: 250 of 1000 bytes done after 5 seconds gives a rate of 50 bytes per
                    // second, 750 / 50 = 15 seconds left, and progress 250 * 100 / 1000 = 25.
                    double throughPutRate = currentBackedUpSize / elapsed_Secs;
                    long remainingTime = 0;
                    try
                    {
                        // The rate is truncated to a whole number before dividing. When it is
                        // below 1 byte per second, for example 0 bytes after 3 seconds, the
                        // divisor is 0 and the division throws; the exception is logged and
                        // remainingTime stays 0.
                        remainingTime = (totalbackupsetsize - currentBackedUpSize) / (long)throughPutRate;
                    }
                    catch(Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception during calculating remainingTime: " + ex.Message);
                    }
                    // The per-index remaining time is stored so UpdateMultipleTransferTimeLeft can
                    // add it into the window-wide time left.
                    RemainingTimeDic[itransferindex] = remainingTime;

                    if (totalbackupsetsize > 0)
                        progress = (currentBackedUpSize * 100 / totalbackupsetsize);

                    // Remaining items is the total file count minus the files done, both read from
                    // the per-index counters.
                    long remainingItems = GetTotalBackupFileCount(itransferindex) - GetCurrentBackupFileCount(itransferindex);

                    DisplayString = Properties.strings.String_Items_Remaining + " : " + remainingItems.ToString() + " (" + ConvertSizeForMultiple(remainingSize) + ")";
                }
                else if (elapsed_Secs == 0)
                {
                    // With zero elapsed time no rate can be computed, so only the generic
                    // transferring text is shown and progress stays 0.
                    DisplayString = Properties.strings.Text_Transferringfile_s;
                }
                else
                    progress = 100;
                // When the done size has reached or passed the total, progress is 100 and
                // DisplayString stays empty, so the status text already shown is kept. The closure
                // captures the values computed in this call, and the throttled update uses those
                // numbers.
                Action updateaction = () => Update(itransferindex, DisplayString, progress);

                // The throttle dispatcher is looked up by transfer index, and the update is passed
                // to it rather than run directly.
                var throttle = GetThrottleDispatcher(itransferindex);

                throttle.Throttle(updateaction);

                // Runs four UI updates for one transfer: the progress bar and status, enabling the
                // details area, the size and file-count details, and an empty speed text.
                void Update(int transferindex, string displaystring, long iprogress)
                {
                    UpdateMultipleTransferProgressSetUI(transferindex, filepath, displaystring, (int)(iprogress));

                    UpdateMultipleTransferProgressSetEnableDetailsUI(transferindex, true);
                    string sDisplayString = ConvertSizeForMultiple(currentBackedUpSize) + " " + Properties.strings.String_OF + " " + ConvertSizeForMultiple(totalbackupsetsize) + " " + Properties.strings.DiskSizes;
                    if (totalbackupsetsize <= (2 * 1024))//if total backup size <= 2 KB, then show the string as $filename - 1 items. Instead of $filename - 0 KB of 0 KB
                    {
                        sDisplayString = ConvertSizeForMultiple(GetTotalBackupFileCount(itransferindex) - GetCurrentBackupFileCount(itransferindex)) + " " + Properties.strings.String_Items;
                    }
                    UpdateMultipleTransferFilesDetailsUI(transferindex, sDisplayString, ConvertSizeForMultiple(GetCurrentBackupFileCount(transferindex)) + " " + Properties.strings.String_Files + ", " + ConvertSizeForMultiple(GetTotalBackupFileCount(transferindex)) + " " + Properties.strings.Foldersdis);
                    UpdateMultipleTransferSpeedUI(transferindex, string.Empty);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Finds the list entry for the transfer index and sets its file name, status and progress
        /// on the UI thread through a blocking Dispatcher.Invoke; if no entry matches, nothing is
        /// updated. Only the file-name part of filepath is shown, and if Path.GetFileName throws,
        /// the full path is shown instead. An empty status keeps the previous status text, while
        /// the progress value is written on every call.
        /// </summary>
        private void UpdateMultipleTransferProgressSetUI(int itransferindex, string filepath, string status, int progress)
        {
            try
            {
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex).FirstOrDefault();
                if(currentpgv != null)
                    {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)(System.Windows.Forms.MethodInvoker)delegate
                    {
                        if (!string.IsNullOrEmpty(filepath))
                        {
                            try
                            {
                                currentpgv.ProgressBarDisplayFilePath = Path.GetFileName(filepath);
                            }
                            catch (Exception)
                            {
                                currentpgv.ProgressBarDisplayFilePath = filepath;
                            }
                        }
                        if (!string.IsNullOrEmpty(status))
                        {
                            currentpgv.ProgressBarDisplayStatus = status;
                        }
                            currentpgv.ProgressBarValue = progress;
                        });
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferProgressSetUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Rewrites an entry's display name with the folder and file counts once its transfer is
        /// done. For one selected folder, the counts are appended in parentheses to the existing
        /// name, using one less than nFolders. For several selected items, the name is replaced by
        /// the counts alone. With one selected file, or when the counts text is empty, the name is
        /// left unchanged.
        /// </summary>
        public void UpdateMultipleTransferProgressSetDisplayNameAfterTransfer(int itransferindex, long nFolders, long nFiles)
        {
            try
            {
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex).FirstOrDefault();
                if (currentpgv != null)
                {
                    string sDisplayName = string.Empty;
                    if (currentpgv.NumberOfSelectedItems == 1)
                    {
                        if (currentpgv.IsSingleSelectedItemFolder)
                        {
                            // Example: a selected folder reported with 3 folders and 10 files
                            // passes 2 and 10, and the name becomes the folder name followed by
                            // the counts text in parentheses.
                            string sCounts = GetTransferInfoNameWithFolderAndFileCount(nFolders - 1, nFiles);
                            if (!string.IsNullOrEmpty(sCounts))
                                sCounts = " (" + sCounts + ")";
                            sDisplayName = currentpgv.DisplayName + sCounts;
                        }
                    }
                    else
                        sDisplayName = GetTransferInfoNameWithFolderAndFileCount(nFolders, nFiles);

                    if (!string.IsNullOrEmpty(sDisplayName))
                    {
                        currentpgv.DisplayName = sDisplayName;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferProgressSetDisplayNameAfterTransfer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets an entry's status text on the UI thread. With bError, the entry is also marked as
        /// failed, the message is kept as its error text, and the bar colour is set to red.
        /// </summary>
        public void UpdateMultipleTransferCommentsUI(int itransferindex, string sComment, bool bError)
        {
            try
            {
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex).FirstOrDefault();
                if (currentpgv != null)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)(System.Windows.Forms.MethodInvoker)delegate
                    {
                        currentpgv.ProgressBarDisplayStatus = sComment;
                        if (bError)
                        {
                            currentpgv.IsError = true;
                            currentpgv.DisplayError = sComment;
                            currentpgv.ProgressBarDisplayColor = "#" + "ff0000";
                            currentpgv.ShowProgressText = Visibility.Collapsed;//Hide the speed and copied MB...
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferCommentsUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the display name of the entry for the transfer index, or an empty string if no
        /// entry exists.
        /// </summary>
        public string GetMultipleTransferProgressItemDisplayName(int itransferindex)
        {
            string sDisplayname = string.Empty;
            var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex).FirstOrDefault();
            if (currentpgv != null)
                sDisplayname = currentpgv.DisplayName;
            return sDisplayname;
        }

        /// <summary>
        /// Marks a transfer finished and updates the window-wide figures. The entry's flags and
        /// close tooltip are set first, then the end display runs on the UI thread. The per-index
        /// size, file-count and time entries are removed before UpdateMultipleTransferJobs and
        /// UpdateMultipleTransferTimeLeft run, so the totals they sum no longer include this
        /// transfer. The remaining per-index values are cleared afterwards, and the queue's
        /// ReleaseMessage is called last. Nothing happens when no entry matches the index.
        /// </summary>
        public void UpdateMultipleTransferEnd(int itransferindex)
        {
            try
            {
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex).FirstOrDefault();
                if (currentpgv != null)
                {
                    currentpgv.IsTransferGoingOn = false;
                    currentpgv.IsTransferCompleted = true;
                    currentpgv.ProgressBarCancelToolTip = "Close";

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)(System.Windows.Forms.MethodInvoker)delegate
                    {
                        DisplayProgressEnd(currentpgv);
                    });

                    RemoveSizeFilesValuesFromDic(itransferindex);
                    UpdateMultipleTransferJobs();
                    UpdateMultipleTransferTimeLeft();
                    ClearAllValuesFromDicAfterTransfer(itransferindex);

                    MultipleTransferQue.GetInstance.ReleaseMessage();

                    RPCFTLog.WriteLogFile("UpdateMultipleTransferEnd itransferindex : " + itransferindex.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferEnd : " + ex.ToString());
            }
        }

        /// <summary>
        /// Waits 30 seconds on the calling thread, then removes a completed entry if it is still in
        /// the list, logs a closed message by transfer direction, and refreshes the job count and
        /// time left. The sleep blocks whatever thread runs it, so a call from the UI thread would
        /// freeze the window for that time. An entry already removed during the wait is skipped.
        /// </summary>
        private void RemoveCompletedItemFromListAfter30Secs(int itransferindex)
        {
            try
            {
                Thread.Sleep(30 * 1000); //For 30 secs
                RPCFTLog.WriteLogFile("Completed item after 30 secs : " + itransferindex.ToString());
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex).FirstOrDefault();
                if (currentpgv != null)
                {
                    RPCFTLog.WriteLogFile("Completed item after 30 secs exists so remove: " + itransferindex.ToString());
                    // v2h is logged as a local-to-remote transfer and h2v as remote-to-local; any
                    // other type logs nothing but is still removed.
                    if (currentpgv.TransferType == "v2h")
                    {
                        UpdateMultipleTransferLogsUI(GetMultipleTransferProgressItemDisplayName(itransferindex) + " set local to remote transfer closed");
                    }
                    else if (currentpgv.TransferType == "h2v")
                    {
                        UpdateMultipleTransferLogsUI(GetMultipleTransferProgressItemDisplayName(itransferindex) + " set remote to local transfer closed");

                    }

                    // The removal goes through the application dispatcher, so the collection is
                    // changed on the UI thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MultipleFTList.Remove(currentpgv);
                    }));

                    // The job is dropped from the total count before the job and time-left texts
                    // are refreshed, so those figures no longer include it.
                    RemovefromTotalNumberOfJobs(itransferindex);
                    UpdateMultipleTransferJobs();
                    UpdateMultipleTransferTimeLeft();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemoveCompletedItemFromListAfter30Secs : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sums the done size, total size and remaining time over every transfer that still has
        /// entries, and shows them in one line with the time left. The keys are copied to lists
        /// first, so each sum runs over a snapshot of the keys. Example: transfers at 300 of 1000
        /// and 200 of 500 bytes, with 10 and 5 seconds left, show 500 of 1500 bytes and 15 seconds.
        /// When the done size equals or exceeds the total, including when no transfers remain, the
        /// text is cleared.
        /// </summary>
        private void UpdateMultipleTransferTimeLeft()
        {
            try
            {
                long CurrentBackedUpSize = 0;
                long TotalBackupSetSize = 0;
                long remainingTime = 0;

                var itrKeys1 = CurrentBackedUpSizeDic.Keys.ToList();
                var itrKeys2 = TotalBackupSetSizeDic.Keys.ToList();
                var itrKeys3 = RemainingTimeDic.Keys.ToList();

                itrKeys1.ForEach(x =>
                {
                    CurrentBackedUpSize += GetCurrentBackedUpSize(x);
                });
                itrKeys2.ForEach(x =>
                {
                    TotalBackupSetSize += GetTotalBackupSetSize(x);
                });
                itrKeys3.ForEach(x =>
                {
                    remainingTime += GetRemainingTime(x);
                });

                string sDisplayStringDataTransfer = ConvertSizeForMultiple(CurrentBackedUpSize, TotalBackupSetSize);
                string sRemainingTime = ConvertTimeForMultiple(remainingTime);

                string sDisplayString = string.Empty;
                if (CurrentBackedUpSize < TotalBackupSetSize)
                {
                    sDisplayString = sDisplayStringDataTransfer + " - " + Properties.strings.String_Time_left + " : " + sRemainingTime;
                }
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)(System.Windows.Forms.MethodInvoker)delegate
                {
                    MultipleFTSizeAndTimeLeft.Text = sDisplayString;
                });

                //Update task bar progress state
                UpdateTaskBarProgressState(CurrentBackedUpSize, TotalBackupSetSize);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferTimeLeftGrid : " + ex.ToString());
            }
        }

        /// <summary>
        /// Maps the summed sizes to the window's taskbar progress. Equal sizes, including 0 of 0,
        /// clear the indicator with value 1. Otherwise it shows the fraction done, for example
        /// about 0.33 for 500 of 1500, or 0 when the total is 0. Any failed job switches the state
        /// to Error, whatever the sizes are.
        /// </summary>
        private void UpdateTaskBarProgressState(long CurrentBackedUpSize, long TotalBackupSetSize)
        {
            try
            {
                TaskbarItemProgressState progressState = TaskbarItemProgressState.None;
                double progressPercentage = 0;

                if (CurrentBackedUpSize == TotalBackupSetSize)
                {
                    progressState = TaskbarItemProgressState.None;
                    progressPercentage = 1;
                }
                else
                {
                    progressState = TaskbarItemProgressState.Normal;
                    if (TotalBackupSetSize > 0)
                        progressPercentage = (double)CurrentBackedUpSize / (double)TotalBackupSetSize;
                    else
                        progressPercentage = 0;
                }

                if (TotalNumberOfJobsFailedDic.Count > 0)
                {
                    progressState = TaskbarItemProgressState.Error;
                }

                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)(System.Windows.Forms.MethodInvoker)delegate
                {
                    FileTransferViewerTaskBarItemInfo.ProgressState = progressState;
                    FileTransferViewerTaskBarItemInfo.ProgressValue = progressPercentage;
                });

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateTaskBarProgressState : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows the completed-job text only while some but not all jobs are done, for example 2 of
        /// 5 completed. The failed-job text is shown while between one and all of the jobs have
        /// failed. Each text block is collapsed when its string is empty. The counts are the sizes
        /// of the job, failed and completed dictionaries.
        /// </summary>
        private void UpdateMultipleTransferJobs()
        {
            try
            {
                string sDisplayString = string.Empty;
                string sDisplayStringFailed = string.Empty;
                //Number of items
                int jobCount = TotalNumberOfJobsDic.Count;
                int failedCount = TotalNumberOfJobsFailedDic.Count;
                int completedCount = TotalNumberOfJobsCompletedDic.Count;

                if ((completedCount < jobCount) && (completedCount > 0))
                {
                    sDisplayString = completedCount.ToString() + " " + Properties.strings.String_OF + " " + jobCount.ToString() + " " + Properties.strings.String_Job_Completed;
                }

                if ((failedCount <= jobCount) && (failedCount > 0))
                {
                    sDisplayStringFailed = failedCount.ToString();
                    if (failedCount == 1)
                        sDisplayStringFailed += " " + Properties.strings.String_Job_Failed;
                    else
                        sDisplayStringFailed += " " + Properties.strings.String_Job_Failed;
                }


                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)(System.Windows.Forms.MethodInvoker)delegate
                {
                    if (!string.IsNullOrEmpty(sDisplayString))
                    {
                        MultipleFTJobs.Text = sDisplayString;
                        MultipleFTJobs.Visibility = Visibility.Visible;
                    }
                    else
                        MultipleFTJobs.Visibility = Visibility.Collapsed;

                    if (!string.IsNullOrEmpty(sDisplayStringFailed))
                    {
                        MultipleFTFailedJobs.Text = sDisplayStringFailed;
                        MultipleFTFailedJobs.Visibility = Visibility.Visible;
                    }
                    else
                        MultipleFTFailedJobs.Visibility = Visibility.Collapsed;
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferJobs : " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes the transfer's total size, done size, total file count, done file count and
        /// remaining time, skipping any key that is absent. UpdateMultipleTransferEnd calls this
        /// before recomputing the window-wide totals.
        /// </summary>
        private void RemoveSizeFilesValuesFromDic(int itransferindex)
        {
            try
            {
                if (TotalBackupSetSizeDic.ContainsKey(itransferindex))
                {
                    TotalBackupSetSizeDic.Remove(itransferindex);
                }
                if (CurrentBackedUpSizeDic.ContainsKey(itransferindex))
                {
                    CurrentBackedUpSizeDic.Remove(itransferindex);
                }
                if (TotalBackupFileCountDic.ContainsKey(itransferindex))
                {
                    TotalBackupFileCountDic.Remove(itransferindex);
                }
                if (CurrentBackupFileCountDic.ContainsKey(itransferindex))
                {
                    CurrentBackupFileCountDic.Remove(itransferindex);
                }
                if (RemainingTimeDic.ContainsKey(itransferindex))
                {
                    RemainingTimeDic.Remove(itransferindex);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemoveSizeFilesValuesFromDic : " + ex.ToString());
            }
        }
        #endregion
        #endregion
    }
}
