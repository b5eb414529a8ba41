/*
 * Creates a share link for this desktop through the web API and keeps it, with its broker, client
 * ID and access token, in the share-my-desktop ini under "RegSettings Instant". It also removes
 * that link again. StartSharing runs off the UI thread and passes its result to the window through
 * the dispatcher. On success it starts a background monitor that waits on a named event and shows
 * the viewer count read from the same ini. Stop Sharing sets a named close event, ends the monitor
 * loop, and deletes the link on the server and in the ini on another thread. Pause/Resume writes a
 * flag to the ini before setting its own named event.
 */
using System;
using System.Threading;
using System.Web;
using System.Windows;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// Share My Desktop: asks the web API for a share link (ShareMyDesktopIDCreation), keeps it in
    /// the share-my-desktop ini where the sharing service and the pipe code read it, watches the
    /// service's viewer event, and deletes the link again (ShareMyDesktopIDDeletion).
    /// </summary>
    public partial class ShareMyDesktop : Window
    {
        /// <summary>
        /// The ini section that every link, client ID and viewer-count read and write in this class
        /// uses.
        /// </summary>
        private const string InstantSection = "RegSettings Instant";
        /// <summary>
        /// Set by a successful StartSharing and cleared by DeactivateSharedLink. When it is empty,
        /// deactivation reads client_id from the ini instead.
        /// </summary>
        private string clientId = string.Empty;
        private Thread otaServiceMonitorThread;
        /// <summary>
        /// Volatile because the UI thread clears it while the monitor thread reads it in its loop;
        /// it also keeps a second monitor from starting.
        /// </summary>
        private volatile bool isMonitorRunning;

        public ShareMyDesktop()
        {
            InitializeComponent();
        }

        public Visibility GetStopSharingBorderVisibility()
        {
            return brdStopSharing.Visibility;
        }

        private void btnStartSharing_Click(object sender, RoutedEventArgs e)
        {
            // When this call returns false, no thread starts and the window stays as it is.
            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                return;
            // The web request runs on a background thread so the window stays responsive. No
            // callback is needed from the button.
            new Thread(() => StartSharing(null)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Creates the share link off the UI thread and hands it to onUrlReady (empty on failure).
        /// </summary>
        public void StartSharing(Action<string> onUrlReady)
        {
            string link = string.Empty;
            string error = string.Empty;
            try
            {
                // The device name is encoded as UTF-8, and the product code string is appended as
                // returned.
                string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(RemotePCMainUI.GetInstance.GetLoggedInToken()) + "&" +
                    HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(ConfigurationIniFile.GetInstance.Read(RemotePCMainUI.GetInstance.GetLoggedInUserName(), "AT")) + "&" +
                    HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName, System.Text.Encoding.UTF8) +
                    SetupProductTypeMapping.GetInstance.AppendProductCode();
                using (WEBAPI objWebAPI = new WEBAPI(30000))
                {
                    APIResponse apiResponse = objWebAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ShareMyDesktopIDCreation), postData, false, RemotePCMainUI.SubscribeBy.SMDIDCreation);
                    if (apiResponse.IsSuccess)
                    {
                        ShareMyScreenAPIClass reply = JsonConvert.DeserializeObject<ShareMyScreenAPIClass>(apiResponse.response);
                        // A successful reply without a link leaves both link and error empty, so
                        // the window returns to the start state without a message.
                        if (reply?.message != null && !string.IsNullOrEmpty(reply.message.link))
                        {
                            link = reply.message.link;
                            // Missing fields are written as empty strings, so every key exists in
                            // the section after a successful creation.
                            clientId = reply.message.client_id ?? string.Empty;
                            SharMyDesktopConfigurationIniFile.GetInstance.Write("ShareMyDesktopLink", link, InstantSection);
                            SharMyDesktopConfigurationIniFile.GetInstance.Write("Br", reply.message.broker_server ?? string.Empty, InstantSection);
                            SharMyDesktopConfigurationIniFile.GetInstance.Write("client_id", clientId, InstantSection);
                            SharMyDesktopConfigurationIniFile.GetInstance.Write("Access_token", reply.message.access_token ?? string.Empty, InstantSection);
                        }
                    }
                    else
                    {
                        // With no server text, the fallback message is formatted with the product
                        // name.
                        error = string.IsNullOrEmpty(apiResponse.WebExceptionResponse) ? string.Format(Properties.strings.String_UnableConnectRemotePCServerTry, ProductInfo.Name) : apiResponse.WebExceptionResponse;
                    }
                }
                // Only whether a link was made is logged, never the link itself.
                Log.WriteLogFile("ShareMyDesktop : link created [" + !string.IsNullOrEmpty(link) + "]");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ShareMyDesktop : E @ StartSharing : " + ex.ToString());
            }

            // Invoke is synchronous, so the window shows the result before the monitor starts and
            // before the callback runs. With no Application, the update is skipped.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                bool isSharing = !string.IsNullOrEmpty(link);
                txtShareLink.Text = link;
                brdStopSharing.Visibility = isSharing ? Visibility.Visible : Visibility.Collapsed;
                brdStartSharing.Visibility = isSharing ? Visibility.Collapsed : Visibility.Visible;
                txtError.Text = error;
                txtError.Visibility = string.IsNullOrEmpty(error) ? Visibility.Collapsed : Visibility.Visible;
            });
            // The viewer monitor runs only while a link exists.
            if (!string.IsNullOrEmpty(link))
                StartOTAServiceMonitor();
            // The callback gets the link, or an empty string on any failure, on this worker thread
            // and not on the UI thread.
            onUrlReady?.Invoke(link);
        }

        /// <summary>
        /// Deletes the share link on the server and in the ini. isExit skips the window updates,
        /// since the window is being closed.
        /// </summary>
        public void DeactivateSharedLink(bool isExit)
        {
            try
            {
                // Prefers the in-memory ID and falls back to the ini's client_id.
                string id = string.IsNullOrEmpty(clientId) ? SharMyDesktopConfigurationIniFile.GetInstance.Read("client_id", InstantSection) : clientId;
                // Without an ID no server call is made, but the ini keys are still removed and the
                // window is still reset.
                if (!string.IsNullOrEmpty(id))
                {
                    string query = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(RemotePCMainUI.GetInstance.GetLoggedInToken()) + "&" +
                        HttpUtility.UrlEncode("client_id") + "=" + HttpUtility.UrlEncode(id) + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    using (WEBAPI objWebAPI = new WEBAPI(30000))
                    {
                        APIResponse apiResponse = objWebAPI.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ShareMyDesktopIDDeletion), query, RemotePCMainUI.SubscribeBy.SMDIDDeletion);
                        Log.WriteLogFile("ShareMyDesktop : link deleted [" + apiResponse.IsSuccess + "]");
                    }
                }
                // Local state is cleared even if the server call failed; only the log records that
                // result. Only the link and client_id keys are removed, so Br and Access_token
                // remain in the section.
                clientId = string.Empty;
                SharMyDesktopConfigurationIniFile.GetInstance.DeleteKey("ShareMyDesktopLink", InstantSection);
                SharMyDesktopConfigurationIniFile.GetInstance.DeleteKey("client_id", InstantSection);
                // When closing, the window is not touched through the dispatcher.
                if (!isExit)
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        txtShareLink.Text = string.Empty;
                        brdStopSharing.Visibility = Visibility.Collapsed;
                        brdStartSharing.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                // An exception before the clearing steps leaves clientId and the ini keys in
                // place.
                Log.WriteLogFile("ShareMyDesktop : E @ DeactivateSharedLink : " + ex.ToString());
            }
        }

        /// <summary>
        /// Waits on the service's "viewers changed" event and shows the viewer count it wrote.
        /// </summary>
        private void StartOTAServiceMonitor()
        {
            // The flag is set before the thread exists, so repeated successful starts share one
            // monitor.
            if (isMonitorRunning)
                return;
            isMonitorRunning = true;
            otaServiceMonitorThread = new Thread(() =>
            {
                try
                {
                    // Opens or creates the event by name. Being auto-reset, each signal wakes one
                    // wait.
                    using (EventWaitHandle viewersEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_CONNECTED_SMD_VIEWERS_FROM_SERVICE))
                    {
                        while (isMonitorRunning)
                        {
                            // The one-second timeout lets the loop recheck isMonitorRunning, so
                            // after StopOTAServiceMonitor the thread ends within about a second.
                            if (!viewersEvent.WaitOne(1000))
                                continue;
                            // The count is read after each signal. For example, "3" shows
                            // "Viewers: 3", and an empty value clears the text.
                            string count = SharMyDesktopConfigurationIniFile.GetInstance.Read("count", InstantSection);
                            Application.Current?.Dispatcher.Invoke(() => txtViewerCount.Text = string.IsNullOrEmpty(count) ? string.Empty : "Viewers: " + count);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("ShareMyDesktop : E @ OTAServiceMonitor : " + ex.ToString());
                }
            })
            { IsBackground = true };
            otaServiceMonitorThread.Start();
        }

        public void StopOTAServiceMonitor()
        {
            // Only clears the flag; the thread leaves its loop at its next wake-up or timeout.
            isMonitorRunning = false;
        }

        private void btnCopyLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard access can throw when the clipboard is busy; such failures are only
                // logged.
                Clipboard.SetText(txtShareLink.Text);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ShareMyDesktop : E @ btnCopyLink_Click : " + ex.ToString());
            }
        }

        /// <summary>Pauses or resumes the shared screen: the ini key tells which, the event tells the service.</summary>
        private void tgbtnPauseResume_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An indeterminate (null) state counts as not paused.
                bool isPaused = tgbtnPauseResume.IsChecked == true;
                tgbtnPauseResume.Content = isPaused ? "Resume" : "Pause";
                // This flag lives under "General Settings", not the Instant section. It is written
                // before the event is set, so a reader woken by the event sees the new value.
                SharMyDesktopConfigurationIniFile.GetInstance.Write("SMSpauseScreen", isPaused ? "1" : "0", "General Settings");
                using (EventWaitHandle pauseEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_SMD_PAUSE_RESUME))
                {
                    pauseEvent.Set();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ShareMyDesktop : E @ tgbtnPauseResume_Click : " + ex.ToString());
            }
        }

        private void btnStopSharing_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A manual-reset event stays set after Set, so every waiter sees it, not only one.
                // It is set before the monitor stops and before the link is deleted.
                using (EventWaitHandle closeEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_SMD_CLOSE_ALL_CONNECTIONS))
                {
                    closeEvent.Set();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ShareMyDesktop : E @ btnStopSharing_Click : " + ex.ToString());
            }
            StopOTAServiceMonitor();
            // Deletion runs off the UI thread; false means the window is reset to the start state
            // afterward.
            new Thread(() => DeactivateSharedLink(false)) { IsBackground = true }.Start();
        }
    }
}
