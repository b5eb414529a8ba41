/*
 * Turns a link-style command line into one remote connection and owns the launcher's lifetime in
 * its process. ProcessCommandLineAndStartConnection parses the text into CommandLineArgs and
 * copies it into hostItem and the session properties. It stops when a viewer or another launcher
 * for the same host is already running, and otherwise shows the animation window and hands
 * InitializeWebLauncherConnection to a new STA thread. Named global events connect processes: a
 * second launcher wakes the first to bring its window forward, and a download-complete event
 * releases classic zip connections. Every close path hides the window, closes the websocket and
 * calls Environment.Exit. The rest writes or removes the URL protocol registry keys.
 */
using Newtonsoft.Json;
using GalviRio.PopUpWindows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using static GalviRio.RemotePCMainUI;
using static GalviRio.ThreadFunctions;

namespace GalviRio
{
    /// <summary>
    /// Process-wide singleton reached only through GetInstance; the private constructor does
    /// nothing, so every field stays at its default until ProcessCommandLineAndStartConnection
    /// fills hostItem and the properties.
    /// </summary>
    public class WebLauncher
    {
        /// <summary>
        /// Created lazily by GetInstance; IsLinkProcess also reads it to see whether hostItem has
        /// been populated.
        /// </summary>
        static WebLauncher _singletonInstance = null;
        static Object _lockObjectWL = new Object();

        /// <summary>
        /// Set to true by ShowMessageBox, AuthenticationCancelled, ConnectionClosed and
        /// AnimationWindowClosed; InitializeWebLauncherConnection checks it after
        /// GetUserInformation and returns before launching when it is set.
        /// </summary>
        public bool isExitConnection = false;

        //hostitem
        public RemoteHostModel hostItem;

        /// <summary>
        /// Stays null until ProcessCommandLineAndStartConnection creates it, and the window methods
        /// below reach it only through the application dispatcher.
        /// </summary>
        private AnimationWindow _animationWindow;

        /// <summary>
        /// Kept in a field so the named mutex handle stays open for as long as this process runs,
        /// and later launchers for the same host keep seeing createdNew as false.
        /// </summary>
        private Mutex _applicationLauncherMutex;

        /// <summary>True only in a link's own process, which has the launcher's window and ends with its session.</summary>
        public static bool IsLinkProcess => ProductInfo.IsWebLauncher && _singletonInstance?.hostItem != null;

        #region Public properties
        /// <summary>
        /// These are filled from the command line by PopulateHostItemWithCommandLineArgs;
        /// InitializeWebLauncherConnection writes proxyTopic and webLoginEmailID to the ini file.
        /// </summary>
        public string proxyTopic { get; set; }
        public string brokerServer { get; set; }
        public string accessToken { get; set; }
        public string sessionIdleTimeOut { get; set; }
        public string webLoginEmailID { get; set; }
        public string firstName { get; set; }

        /// <summary>
        /// Double-checked locking: the outer null test avoids taking the lock once the instance
        /// exists, and the inner test stops two threads that both passed the outer test from each
        /// creating one.
        /// </summary>
        public static WebLauncher GetInstance
        {
            get
            {
                if (_singletonInstance == null)
                {
                    lock (_lockObjectWL)
                    {
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new WebLauncher();
                        }
                    }
                }
                return _singletonInstance;
            }
        }

        private WebLauncher()
        {

        }


        /// <summary>
        /// Returns false when nothing was started: parsing failed, a viewer or launcher for this
        /// host is already up, the network check failed, or an exception was logged. It returns
        /// true once the animation window is shown, which includes the offline-host case. hostItem
        /// is populated first because every later check reads its HostName or MachineID.
        /// </summary>
        public bool ProcessCommandLineAndStartConnection(string commandLine)
        {
            try
            {
                CommandLineArgs args = ExtractCommandLineArgs(commandLine);

                if (args != null)
                {
                    //viewer instance and launcher instance validation
                    PopulateHostItemWithCommandLineArgs(args);
                    // A classic viewer already showing this host is brought forward and this
                    // launch ends. The performance viewer is checked only when the host's version
                    // qualifies for a performance connection.
                    if (CommonMethods.GetInstance.IsClassicCoreViewerRunningAndBringFront(hostItem.HostName))
                    {
                        return false;
                    }
                    //check for perofrmance viewer
                    else if (RemotePCMainUI.GetInstance.VersionCheckForPerformanceConnection(hostItem))
                    {
                        if (CommonMethods.GetInstance.IsPerformanceCoreViewerRunningAndBringFront(hostItem.HostName))
                            return false;
                    }

                    // This call also creates the per-host mutex, so the first launcher to get here
                    // holds it. A later one signals the holder's bring-front event, keyed by
                    // MachineID, and returns.
                    if (IsWebLauncherRunningWithSameHost(hostItem.HostName))
                    {
                        NotifyLauncherBringFront();
                        return false;
                    }

                    // Start a thread to wait for the LauncherBringFrontEvent
                    ThreadFunctions.CreateThread(WaitForLauncherBringFrontEvent, ref RemotePCMainUI.GetInstance.objListOfThreads.WaitForLauncherBringFrontEventThread);

                    // The bring-front listener thread is already running before this network
                    // check, so a launch that stops here has still started it.
                    if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                    {
                        return false;
                    }

                    // Closing this window runs AnimationWindowClosed, which cancels the host
                    // session and ends the process.
                    _animationWindow = new AnimationWindow(hostItem.HostName);
                    _animationWindow.Closing += (s, e) => AnimationWindowClosed();
                    _animationWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    _animationWindow.Show();
                    _animationWindow.BringToFocus();

                    //Check hosted machine online or offline
                    if (this.hostItem.HostStatus == 0)
                    {
                        // HostStatus is 0 when host_status is missing or not a number, because
                        // TryParse leaves 0, so those cases also end here. ShowMessageBox sets
                        // isExitConnection, and no connection thread is started.
                        ShowMessageBox(GalviRio.Properties.strings.Strings_RemoteMachineOffline);
                        return true;
                    }

                    // SetApartmentState must be called before Start, because the apartment cannot
                    // be changed once the thread runs; the connection work then runs off the UI
                    // thread.
                    System.Threading.Thread thread = new System.Threading.Thread(() => InitializeWebLauncherConnection());
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ProcessCommandLine : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Parses the comma separated key:value pairs that follow "://?" in the launcher command line
        /// </summary>
        /// <param name="input">command line for launcher</param>
        /// <returns>DecodedCommandLine</returns>
        private CommandLineArgs ExtractCommandLineArgs(string input)
        {
            try
            {
                string[] parts = input.Split(new[] { "://?" }, StringSplitOptions.None);
                string key_valuePair = parts.Last();
                string[] keyValuePairs = key_valuePair.Split(',');// includes all cmdline keypair

                //Forms into a dictionary of key values
                Dictionary<string, string> keyValuePairDictionary = new Dictionary<string, string>();
                foreach (string pair in keyValuePairs)
                {
                    // A pair whose value itself contains ':' splits into more than two parts and
                    // is dropped. A repeated key keeps its last value.
                    string[] kvp = pair.Split(':');
                    if (kvp.Length == 2)
                    {
                        string key = kvp[0];
                        string value = kvp[1];
                        keyValuePairDictionary[key] = value;
                    }
                }

                //Create a dictionary of key value objects
                var jsonObject = JsonConvert.SerializeObject(keyValuePairDictionary);

                //Convert the dictionary into a deserialized object
                CommandLineArgs decodedCommandLine = null;
                // Serializing a dictionary always gives at least "{}", so input with no valid
                // pairs still returns a non-null object whose fields are all null.
                if (!string.IsNullOrEmpty(jsonObject))
                {
                    decodedCommandLine = JsonConvert.DeserializeObject<CommandLineArgs>(jsonObject);
                }
                return decodedCommandLine;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ExtractCommandLineArgs : " + ex.ToString());
            }
            return null;
        }

        private void PopulateHostItemWithCommandLineArgs(CommandLineArgs args)
        {
            // TryParse sets 0 on null or invalid text, so a missing host_status reads as offline
            // later.
            int.TryParse(args.host_os, out int hostOs);
            int.TryParse(args.host_status, out int hostStatus);

            // Variables
            hostItem = new RemoteHostModel(false)
            {
                UserName = Base64Decode(args.ownerTopicId),
                MachineID = Base64Decode(args.macId),
                HostName = HttpUtility.UrlDecode(args.hostDesc),
                HostIPAddress = Base64Decode(args.hostIp),
                Version = Base64Decode(args.hostVersion),
                HostOSVersion = Base64Decode(args.hostOSVersion),
                Proxy = Base64Decode(args.proxy),
                HostOS = hostOs,
                Flag1 = args.show_key_prompt ?? "0",
                Flag3 = args.sys_auth ?? "0",
                Flag2 = Base64Decode(args.host_publicip),
                Flag5 = args.flag5 ?? string.Empty,
                Flag8 = args.flag8 ?? string.Empty,
                Flag9 = args.flag9 ?? string.Empty,
                Flag12 = Base64Decode(args.flag12),
                HostStatus = hostStatus,
                RemotedataStatus = args.remotedata_status ?? string.Empty,
                ResourceUid = Base64Decode(args.ruid),
                SchedulerUid = Base64Decode(args.suid),
                SHFlag1 = !string.IsNullOrEmpty(args.ruid) && !string.IsNullOrEmpty(args.suid) ? "1" : string.Empty
            };

            // The decoded ids must both be non-empty. For example, ResourceUid "r1" and
            // SchedulerUid "s1" give ResourceSchedulerUid "r1_s1".
            if (!string.IsNullOrEmpty(hostItem.ResourceUid) && !string.IsNullOrEmpty(hostItem.SchedulerUid))
            {
                hostItem.IsSchedulerItem = true;
                hostItem.ResourceSchedulerUid = hostItem.ResourceUid + "_" + hostItem.SchedulerUid;
            }

            //Public Properties
            proxyTopic = Base64Decode(args.username);
            brokerServer = Base64Decode(args.brokerServer);
            // Unlike username and brokerServer, these three values are stored as received, with no
            // Base64 or URL decoding.
            accessToken = args.viewerAccessToken;
            sessionIdleTimeOut = args.sessionIdleTimeout;
            webLoginEmailID = args.webLoginUser;
        }

        /// <summary>
        /// Returns true only when a mutex with this name already existed. The name joins a fixed
        /// prefix, the process friendly name, the Windows user name and the host name, so only the
        /// same executable, user and host collide; the Global\ prefix puts it in the global
        /// namespace. Any exception is logged and treated as not running.
        /// </summary>
        private bool IsWebLauncherRunningWithSameHost(string hostName)
        {
            try
            {
                var processName = AppDomain.CurrentDomain.FriendlyName;
                bool createdNew;

                string MutexName = "Global\\ZaldaRioMutex1947" + processName + Environment.UserName + hostName;

                // Passing true asks for initial ownership; createdNew reports whether this call
                // created the named mutex or opened an existing one.
                _applicationLauncherMutex = new Mutex(true, MutexName, out createdNew);

                if (!createdNew)
                {
                    Log.WriteLogFile("***** Other instance of Launcher running *****");
                    return true;
                }
                else
                {
                    Log.WriteLogFile("***** Other instance of Launcher not running *****");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ IsWebLauncherRunningWithSameHost : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Wait until an event is received signaling that another launcher instance
        /// was started for the same host and bring this launcher to front
        /// </summary>
        private void WaitForLauncherBringFrontEvent()
        {
            // Counts failures to create the event handle. After five, each followed by a
            // one-second sleep, the listener gives up for good.
            int eventTimeoutCount = 0;
            while (true)
            {
                try
                {
                    // Initialize EventWaitHandle for global events
                    EventWaitHandle _handleBringWebLauncherToFront = new EventWaitHandle(initialState: false, mode: EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_BRING_LAUNCHER_FRONT(hostItem.MachineID));

                    // The handle is created once and then reused for every signal; the event name
                    // depends on hostItem.MachineID, which is already set before this thread is
                    // created.
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForLauncherBringFrontEvent Waiting : " + PredefinedGlobalEvents.GetInstance.GET_EVENT_BRING_LAUNCHER_FRONT(hostItem.MachineID));
                            // Wait until the event is signaled
                            _handleBringWebLauncherToFront.WaitOne();
                            Log.WriteLogFile("WaitForLauncherBringFrontEvent Received : " + PredefinedGlobalEvents.GetInstance.GET_EVENT_BRING_LAUNCHER_FRONT(hostItem.MachineID));

                            // The event is manual-reset, so without this Reset the next WaitOne
                            // would return at once and the loop would spin, bringing the window
                            // forward over and over.
                            _handleBringWebLauncherToFront.Reset();

                            BringAnimationWindowToFront();
                        }
                        catch (ThreadAbortException )
                        {
                            // An abort from the thread helpers ends the listener; the handle is
                            // closed before leaving.
                            _handleBringWebLauncherToFront.Close();
                            _handleBringWebLauncherToFront = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForLauncherBringFrontEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }

                catch (Exception ex)
                {
                    // Reached when creating the handle throws. The outer loop retries with a fresh
                    // handle one second later.
                    Thread.Sleep(1000);
                    eventTimeoutCount++;
                    Log.WriteLogFile("Exception while creating event (" + eventTimeoutCount + ") at WaitForLauncherBringFrontEvent: " + ex.ToString());

                    if (eventTimeoutCount >= 5)
                    {
                        break;
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Opens or creates the same named manual-reset event the first launcher waits on and sets
        /// it, which wakes that launcher's WaitForLauncherBringFrontEvent loop. It needs hostItem
        /// set for the MachineID.
        /// </summary>
        public void NotifyLauncherBringFront()
        {
            try
            {
                Log.WriteLogFile("NotifyLauncherBringFront");
                EventWaitHandle _handleBringWebLauncherToFront = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_BRING_LAUNCHER_FRONT(hostItem.MachineID));
                _handleBringWebLauncherToFront.Set();
                Log.WriteLogFile("NLBF event set : " + PredefinedGlobalEvents.GetInstance.GET_EVENT_BRING_LAUNCHER_FRONT(hostItem.MachineID));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(" E @ NotifyLauncherBringFront [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Never returns null: empty or null input, and text that is not valid Base64, both give an
        /// empty string, and the failure case is logged with the input.
        /// </summary>
        private string Base64Decode(string base64EncodedData)
        {
            if (string.IsNullOrEmpty(base64EncodedData))
                return string.Empty;
            try
            {
                // Convert Base64 string to byte array
                byte[] base64EncodedBytes = Convert.FromBase64String(base64EncodedData);

                // Convert byte array to string
                return Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Base64Decode format exception for data '" + base64EncodedData + "': " + ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs on the STA thread started by ProcessCommandLineAndStartConnection, and in order
        /// prepares the ini file, the host lists, background threads and user information before
        /// launching on the UI thread.
        /// </summary>
        private void InitializeWebLauncherConnection()
        {
            try
            {
                //Write to ini file
                ConfigurationIniFile.GetInstance.Write(this.webLoginEmailID, this.proxyTopic, "AT");
                // Only the zip launcher also records the login user, under the DesktopIconClick
                // section.
                if (ProductInfo.IsZipLauncher)
                {
                    ConfigurationIniFile.GetInstance.Write("Username", this.webLoginEmailID, "DesktopIconClick");
                }

                //Mimic CompleteHostList
                if (hostItem.IsSchedulerItem)
                {
                    // Scheduler details are fetched before the lists are replaced. The host then
                    // goes into exactly one of the two lists, so downstream host-list code sees
                    // only this host.
                    new SchedulerGroupsAPICall().FetchSchedularDetailsForWebLauncher(hostItem.ResourceUid, hostItem.SchedulerUid);
                    RemotePCMainUI.GetInstance.CompleteHostList = new List<RemoteHostModel>();
                    RemotePCMainUI.GetInstance.CompleteHostListScheduler = new List<RemoteHostModel>() { hostItem };
                }
                else
                {
                    RemotePCMainUI.GetInstance.CompleteHostList = new List<RemoteHostModel>() { hostItem };
                    RemotePCMainUI.GetInstance.CompleteHostListScheduler = new List<RemoteHostModel>();
                }

                // A "true" LaunchClassicDirect setting in General Settings turns a qualifying host
                // into a classic connection.
                bool isPerformanceConnection = RemotePCMainUI.GetInstance.VersionCheckForPerformanceConnection(hostItem);

                //Override
                if (ConfigurationIniFile.GetInstance.Read("LaunchClassicDirect", "General Settings") == "true")
                {
                    Log.WriteIncLogFile("Launch Classic Directly");
                    isPerformanceConnection = false;
                }

                //start Perf Utility
                if (isPerformanceConnection)
                {
                    // The hardware monitor utility is started only for performance connections.
                    CreateThread(RemotePCMainUI.GetInstance.LaunchHardWareMonitorUtility, ref RemotePCMainUI.GetInstance.objListOfThreads.PerformanceViewerLaunchHardWareMonitorUtilityThread);
                }

                //Initiate the validate publicIP request
                CreateThread(RemotePCMainUI.GetInstance.ValidatePublicIP, ref RemotePCMainUI.GetInstance.objListOfThreads.ValidatePublicIPThread);


                //Create thread for websocket
                CreateThread(RemotePCMainUI.GetInstance.CreateWebLauncherWebSocket, ref RemotePCMainUI.GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);

                //Get user information
                RemotePCMainUI.GetInstance.GetUserInformation();

                // Set when a message box was shown or a close path ran during the earlier steps;
                // returning here skips the launch.
                if (isExitConnection)
                {
                    return;
                }

                //Copy Machine Name credentials to Machine ID
                if(ProductInfo.ProductType == ProductTypeEnum.Evdeza_Assist) SyncCredentialsFromMachineNameToID();

                // Called only for its side effect of caching the Windows version; the return value
                // is not used.
                CommonMethods.GetInstance.IsWindows7andAbove();  //initialize Windows version

                CreateThread(RemotePCMainUI.GetInstance.GetAndSetAutoRecordingPath, ref RemotePCMainUI.GetInstance.objListOfThreads.PopulateAutoRecordingPathThread);

                // The launch runs synchronously on the UI dispatcher. When there is no current
                // Application, the null-conditional skips it and no connection is made.
                System.Windows.Application.Current?.Dispatcher?.Invoke(() => RemotePCMainUI.GetInstance.LaunchConnectionToHost(hostItem, isPerformanceConnection, "", isConnectionPool: false, isWebLauncherConnection: true));

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ InitializeWebLauncherConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Moves credentials saved under the host name to the machine ID, but only when none are
        /// already saved under the machine ID.
        /// </summary>
        private void SyncCredentialsFromMachineNameToID()
        {
            string machineName = hostItem.HostName;
            string machineID = hostItem.MachineID;

            string auth = RemotePCMainUI.GetInstance.ValidateWindowsAuthSupport(hostItem);
            // Nothing is synced unless Windows authentication is supported ("1") or the key prompt
            // flag is "1".
            if(auth != "1" && hostItem.Flag1 != "1")
            {
                Log.WriteLogFile("No Credentials Set");
                return;
            }

            //Get saved credentials with MachineID
            CredentialData remCredsWithMachineID = GetCreds(machineID, machineID, auth);
            if (!remCredsWithMachineID.IsSaved)
            {
                Log.WriteLogFile("No credentials saved with Machine ID. Checking with Machine Name for credentials to sync.");

                // If no credentials found with MachineID, check with Machine name
                CredentialData remCredsWithMachineName = GetCreds(machineName, machineID, auth);

                if(remCredsWithMachineName.IsSaved)
                {
                    Log.WriteLogFile("Credentials found with Machine Name. Syncing credentials to Machine ID.");
                    // The old entry under the host name is removed before the credentials are
                    // written under the machine ID, so they are not stored under both.
                    RemotePCMainUI.GetInstance.RemoveSavedCredentials(machineName);
                    RemotePCMainUI.GetInstance.UpdateCredentialsToXMLFile(machineID, remCredsWithMachineName.Remember, remCredsWithMachineName.Key, remCredsWithMachineName.User, remCredsWithMachineName.Pass);
                }
            }
            else
            {
                Log.WriteLogFile("Credentials already saved with Machine ID. No need to sync from Machine Name.");
            }

        }

        /// <summary>
        /// Looks up credentials stored under searchKey and reports in IsSaved whether anything was
        /// found.
        /// </summary>
        private CredentialData GetCreds(string searchKey, string mID, string auth)
        {
            // Check if credentials are saved using the given search key
            CredentialData remCreds = new CredentialData();
            // Preset to "1" so that a lookup which changes it to "0" can be told apart. A "0"
            // counts as saved even with empty fields; otherwise any non-empty key, user or
            // password counts as saved.
            remCreds.Remember ="1";

            RemotePCMainUI.GetInstance.GetCredentialsFromXMLFile(searchKey, mID, auth, ref remCreds.Remember, ref remCreds.Key, ref remCreds.User, ref remCreds.Pass);

            if (remCreds.Remember == "0")
            {
                remCreds.IsSaved = true;
            }
            else
            {
                remCreds.IsSaved = !string.IsNullOrEmpty(remCreds.Key) || !string.IsNullOrEmpty(remCreds.User) || !string.IsNullOrEmpty(remCreds.Pass);
            }

            return remCreds;
        }

        /// <summary>
        /// Returns the raw ini value; IsClassicZipDownloaded accepts only the exact text "true".
        /// </summary>
        public string GetClassicZipDownloadStatus()
        {
            return ConfigurationIniFile.GetInstance.Read("ClassicZipDownloadSuccessOrFail", "General Settings");
        }

        public bool IsClassicZipDownloaded()
        {
            return GetClassicZipDownloadStatus() == "true";
        }

        /// <summary>
        /// Blocks the calling thread until the download-complete event fires, with no timeout, and
        /// then reads the status again. On "true" it starts the classic connection and returns
        /// true; any other value shows a message box, which also sets isExitConnection.
        /// </summary>
        public bool ValidateZipLauncherConnectionToHost(RemoteHostModel hostItem, bool isConnectionPool, string coreViewerCmdLineArgs)
        {
            Log.WriteLogFile("Classic Zip not yet downloaded. Waiting for event...");

            // Wait until the event is received
            WaitForClassicZipDownloadCompleteEvent();

            // Once the event is received, check the status again
            string classicZipDownloaded = GetClassicZipDownloadStatus();
            Log.WriteLogFile("Classic Zip Download Status : " + classicZipDownloaded);

            if (classicZipDownloaded == "true")
            {
                RemotePCMainUI.GetInstance.ProcessClassicConnection(hostItem, isConnectionPool, coreViewerCmdLineArgs);
                return true;
            }
            else
            {
                Log.WriteLogFile("Classic Zip Download Failed");
                ShowMessageBox(GalviRio.Properties.strings.String_UnableConnect);
                return false;
            }

        }

        /// <summary>
        /// Waits with no timeout on the named manual-reset event, then resets it. The reset clears
        /// the event for every process that uses the same name.
        /// </summary>
        public void WaitForClassicZipDownloadCompleteEvent()
        {
            try
            {
                // Initialize EventWaitHandle for global events
                EventWaitHandle _handleOnClassicZipDownloadComplete = new EventWaitHandle(initialState: false, mode: EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CLASSIC_ZIP_DOWNLOAD_COMPLETED);

                try
                {
                    Log.WriteLogFile("WaitForClassicZipDownloadCompleteEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CLASSIC_ZIP_DOWNLOAD_COMPLETED);
                    // Wait until the event is signaled
                    _handleOnClassicZipDownloadComplete.WaitOne();
                    Log.WriteLogFile("WaitForClassicZipDownloadCompleteEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CLASSIC_ZIP_DOWNLOAD_COMPLETED);
                    _handleOnClassicZipDownloadComplete.Reset();
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception while creating event at WaitForClassicZipDownloadCompleteEvent: " + ex.ToString());
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception at WaitForClassicZipDownloadCompleteEvent: " + ex.ToString());
            }
        }
        /// <summary>
        /// Invoke is synchronous, so the caller waits until the window is shown if hidden, its
        /// message is updated and it is focused.
        /// </summary>
        public void UpdateAnimationWindowMessage(string message)
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                if(!_animationWindow.IsVisible) _animationWindow?.Show();
                _animationWindow?.UpdateMessage(message);
                _animationWindow?.BringToFocus();
            });
        }

        public void HideAnimationWindow()
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                if (_animationWindow != null)
                {
                    _animationWindow.Hide();
                }
            });
        }

        /// <summary>
        /// Shows the window if hidden and focuses it, synchronously on the dispatcher.
        /// </summary>
        public void ShowAnimationWindow()
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                if (!_animationWindow.IsVisible) _animationWindow?.Show();
                _animationWindow?.BringToFocus();
            });
        }

        /// <summary>
        /// isExitConnection is set before the message is displayed, so an
        /// InitializeWebLauncherConnection still running stops before it launches.
        /// </summary>
        public void ShowMessageBox(string message, string title = "")
        {
            this.isExitConnection = true;
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                if (!_animationWindow.IsVisible) _animationWindow?.Show();
                _animationWindow?.DisplayMessageBox(message, title);
                _animationWindow?.BringToFocus();
            });
        }

        /// <summary>
        /// Runs when another launcher signals this one. A visible animation window is focused.
        /// Otherwise the host authentication popup for this machine is raised by turning Topmost on
        /// and then off, which brings it above other windows without leaving it pinned.
        /// </summary>
        private void BringAnimationWindowToFront()
        {
            System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() =>
            {

                if (_animationWindow != null && _animationWindow.IsVisible)
                {
                    _animationWindow.BringToFocus();
                }
                else
                {
                    //bring popup dialog to front
                    HostAuthentication popUpWindow = RemotePCMainUI.GetInstance.GetHostAuthenticationComputerObjFromDic(hostItem.MachineID, ConnectionType.RemoteConnection);
                    if(popUpWindow != null)
                    {
                        popUpWindow.Topmost = true;
                        popUpWindow.Activate();
                        popUpWindow.Focus();
                        popUpWindow.Topmost = false;
                    }
                    
                }

            }));
        }

        /// <summary>
        /// Same shutdown as ConnectionClosed: mark exit, hide the window, close the websocket, then
        /// end the process with code 0.
        /// </summary>
        public void AuthenticationCancelled()
        {
            this.isExitConnection = true;
            QuickHideAnimationWindow();
            CloseWebSocketConnection();
            Log.WriteLogFile("Authentication cancelled, shutting down the application.");
            Environment.Exit(0);
        }

        public void ConnectionClosed()
        {
            this.isExitConnection = true;
            QuickHideAnimationWindow();
            CloseWebSocketConnection();

            Log.WriteLogFile("Connection closed, shutting down the application.");
            Environment.Exit(0);
        }

        /// <summary>
        /// Runs from the window's Closing handler. CancelHostSession can block, so a one-shot timer
        /// on a pool thread forces the exit after 5000 ms. If the cancel returns first, the timer
        /// is stopped and the normal exit runs.
        /// </summary>
        private void AnimationWindowClosed()
        {
            try
            {
                Log.WriteLogFile("Animation window closed");
                QuickHideAnimationWindow();

                // Set a timeout to force-close if CancelHostSession takes too long
                System.Timers.Timer forceCloseTimer = new System.Timers.Timer(5000); // 5 seconds timeout
                forceCloseTimer.Elapsed += (sender, e) =>
                {
                    CloseWebSocketConnection();

                    Log.WriteLogFile("CancelHostSession timed out. Force shutting down the application.");
                    Environment.Exit(0);
                };

                // AutoReset false makes the timer fire at most once.
                forceCloseTimer.AutoReset = false;
                forceCloseTimer.Start();
                RemotePCMainUI.GetInstance.CancelHostSession(hostItem);

                this.isExitConnection = true;
                forceCloseTimer.Stop();
                CloseWebSocketConnection();

                Log.WriteLogFile("Animation window closed, shutting down the application.");
                Environment.Exit(0);
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("E @ AnimationWindowClosed : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the host-list websocket if it exists, then aborts the thread that
        /// CreateWebLauncherWebSocket was started on.
        /// </summary>
        private void CloseWebSocketConnection()
        {
            Log.WriteLogFile("Close WebSocketConnection called");
            if (RemotePCMainUI.GetInstance.webSockForHostList != null) RemotePCMainUI.GetInstance.webSockForHostList.CloseConnection();
            ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
        }

        /// <summary>
        /// Hides the window and refreshes it on the dispatcher. Errors are caught inside the
        /// dispatched action, so they are logged there rather than thrown back to the caller.
        /// </summary>
        private void QuickHideAnimationWindow()
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (_animationWindow != null && _animationWindow.IsVisible)
                    {
                        _animationWindow.Hide();
                    }
                    if (_animationWindow != null)
                    {
                        CommonMethods.GetInstance.Refresh(_animationWindow);
                    }
                }catch(Exception ex)
                {
                    Log.WriteLogFile("E @ QuickHideAnimationWindow : " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// The three path getters read the Path section of the zip launcher ini file and return
        /// whatever text is stored there.
        /// </summary>
        public string GetClassicDataPath()
        {
            return ConfigurationZipLauncherIniFile.GetInstance.Read("classicprogramdatapath", "Path");
        }
        public string GetClassicZipPath()
        {
            return ConfigurationZipLauncherIniFile.GetInstance.Read("classiczippath", "Path");
        }
        public string GetPerformanceZipPath()
        {
            return ConfigurationZipLauncherIniFile.GetInstance.Read("perfzippath", "Path");
        }

        /// <summary>
        /// Registers the URL protocol under HKEY_CLASSES_ROOT: a description default value, an
        /// empty URL Protocol value, a DefaultIcon, and a Shell\Open\command that runs the launcher
        /// with the URL as its argument, which ProcessCommandLineAndStartConnection later parses.
        /// </summary>
        public void CreateAppCustomProtocol()
        {
            try
            {
                Log.WriteLogFile("CreateAppCustomProtocol start");
                string protocol = SetupProductTypeMapping.GetInstance.GetApplicationProtocol();
                Microsoft.Win32.RegistryKey baseRegistryKey = Microsoft.Win32.Registry.ClassesRoot;

                if (ProductInfo.ProductType == ProductTypeEnum.Evdeza_Assist)
                {
                    RegistryWrite("", "URL:" + ProductInfo.ImagePrefix + " Protocol", baseRegistryKey, protocol);
                }
                else
                {
                    RegistryWrite("", ProductInfo.Name, baseRegistryKey, protocol);
                }

                // RegistryWrite upper-cases value names, so this is stored as "URL PROTOCOL".
                RegistryWrite("URL Protocol", "", baseRegistryKey, protocol);

                string winDiskDrive = string.Empty;
                string programFiles = string.Empty;
                string productpath = string.Empty;
                string path = string.Empty;
                bool pathFound = false;
                // When ProgramFiles(x86) is undefined, ExpandEnvironmentVariables returns the text
                // unchanged; that case falls back to the ProgramFiles folder.
                winDiskDrive = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");

                if (string.IsNullOrEmpty(winDiskDrive) || winDiskDrive.Equals("%ProgramFiles(x86)%"))
                {
                    programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    productpath = programFiles + "\\" + RemotePCMainUI.GetInstance.FolderName + "\\";
                    if (Directory.Exists(productpath))
                    {
                        productpath = programFiles + "\\" + RemotePCMainUI.GetInstance.FolderName + "\\";
                        path = productpath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.WebLauncher);
                        if (Directory.Exists(productpath))
                        {

                            path = productpath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.WebLauncher);
                            if (!File.Exists(path))
                            {
                                Log.WriteLogFile("Unable to find application path");
                            }
                            else
                            {
                                pathFound = true;
                            }
                        }
                    }
                    productpath = programFiles + "\\" + RemotePCMainUI.GetInstance.FolderName + "\\";
                    // This second check runs only when the first did not find the executable. If
                    // the product folder does not exist, path stays empty and the keys below are
                    // still written with that empty path.
                    if (pathFound == false && Directory.Exists(productpath))
                    {
                        path = productpath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.WebLauncher);
                        if (!File.Exists(path))
                        {
                            Log.WriteLogFile("Unable to find application path");
                        }
                        else
                        {
                            pathFound = true;
                        }
                    }
                }
                else
                {
                    productpath = winDiskDrive + "\\" + RemotePCMainUI.GetInstance.FolderName + "\\";
                    if (Directory.Exists(productpath))
                    {
                        productpath = winDiskDrive + "\\" + RemotePCMainUI.GetInstance.FolderName + "\\";
                        path = productpath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.WebLauncher);
                        if (Directory.Exists(productpath))
                        {

                            path = productpath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.WebLauncher);
                            if (!File.Exists(path))
                            {
                                Log.WriteLogFile("Unable to find application path");
                            }
                            else
                            {
                                pathFound = true;
                            }
                        }
                    }
                    productpath = winDiskDrive + "\\" + RemotePCMainUI.GetInstance.FolderName + "\\";
                    // Same second check for the ProgramFiles(x86) case: it only runs when the
                    // first pass did not set pathFound.
                    if (pathFound == false && Directory.Exists(productpath))
                    {
                        path = productpath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.WebLauncher);
                        if (!File.Exists(path))
                        {
                            Log.WriteLogFile("Unable to find application path");
                        }
                        else
                        {
                            pathFound = true;
                        }
                    }
                }
                // The icon is taken from the launcher executable itself.
                RegistryWrite("", path, baseRegistryKey, protocol + "\\DefaultIcon");

                if (ProductInfo.ProductType == ProductTypeEnum.Evdeza_Assist)
                {
                    RegistryWrite("", "", baseRegistryKey, protocol + "\\Shell");
                }
                else
                {
                    RegistryWrite("", ProductInfo.Name, baseRegistryKey, protocol + "\\Shell");
                }
                RegistryWrite("", "", baseRegistryKey, protocol + "\\Shell\\Open");
                // Both parts are quoted so paths with spaces survive; for example, C:\P F\App.exe
                // becomes "C:\P F\App.exe" "%1", and Windows puts the clicked URL in place of %1.
                RegistryWrite("", "\"" + path + "\" \"%1\"", baseRegistryKey, protocol + "\\Shell\\Open\\command");
                Log.WriteLogFile("CreateAppCustomProtocol End");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception in CreateAppCustomProtocol " + ex.ToString());
            }
        }
        /// <summary>
        /// Deletes the protocol key tree under HKEY_CLASSES_ROOT. For Evdeza_Assist it also deletes
        /// one fixed key and that key with each of five listed suffixes, each only when it exists.
        /// </summary>
        public void RemoveAppCustomProtocol()
        {
            try
            {
                Log.WriteLogFile("RemoveAppCustomProtocol Start");
                Microsoft.Win32.RegistryKey baseRegistryKey = Microsoft.Win32.Registry.ClassesRoot;
                string protocol = SetupProductTypeMapping.GetInstance.GetApplicationProtocol();
                SafeDeleteSubKeyTree(baseRegistryKey, protocol);
                if (ProductInfo.ProductType == ProductTypeEnum.Evdeza_Assist)
                {
                    SafeDeleteSubKeyTree(baseRegistryKey, "RemotePC");

                    List<string> labArray = new List<string>();
                    labArray.Add("7623");
                    labArray.Add("7625");
                    labArray.Add("7626");
                    labArray.Add("7652");
                    labArray.Add("7653");
                    foreach (string lab in labArray)
                    {
                        SafeDeleteSubKeyTree(baseRegistryKey, "RemotePC" + lab);
                    }
                }

                Log.WriteLogFile("RemoveAppCustomProtocol End");

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception in RemoveAppCustomProtocol " + ex.ToString());
            }
        }

        /// <summary>
        /// Undoes the per-user zip install. It kills matching viewer and DND console processes,
        /// deletes the per-user class keys and deletes the uninstall entry. Each step has its own
        /// try, so a failure in one still lets the later steps run.
        /// </summary>
        public void RemoveZipCustomProtocol()
        {
            try
            {
                Log.WriteLogFile("RemoveZipCustomProtocol Start");

                Microsoft.Win32.RegistryKey baseRegistryKey = Microsoft.Win32.Registry.CurrentUser;

                try
                {
                    // Get a list of all processes with the specified name
                    Process[] processes = Process.GetProcessesByName((PredefinedGlobalEvents.PrefixForGlobalEvents + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.ViewerUIU)));

                    // Iterate through each process in the array
                    foreach (Process theProc in processes)
                    {
                        // Kill the process
                        theProc.Kill();
                        // Viewer processes are matched by the global-event prefix joined to the
                        // viewer executable name, which must equal the process name exactly.
                        Log.WriteLogFile("Removed" + PredefinedGlobalEvents.PrefixForGlobalEvents + "ViewerUI");
                    }
                }
                catch (Exception ex)
                {
                    // Handle any exceptions that may occur
                    Log.WriteLogFile("Exception in removing" + PredefinedGlobalEvents.PrefixForGlobalEvents + "ViewerUI " + ex.ToString());
                }

                // Remove RpcDND_Console process
                try
                {
                    // Get a list of all processes with the specified name
                    Process[] processesDND = Process.GetProcessesByName((SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DND_Console)));

                    // Iterate through each process in the array
                    foreach (Process theDNDProc in processesDND)
                    {
                        // Kill the process
                        theDNDProc.Kill();
                        Log.WriteLogFile("Removed RpcDND_Console");
                    }
                }
                catch (Exception ex)
                {
                    // Handle any exceptions that may occur
                    Log.WriteLogFile("Exception in removing RpcDND_Console: " + ex.ToString());
                }

                #region Remove Registry

                Log.WriteLogFile("in RemoveProtocol");
                try
                {
                    // Deletes the product-named class key and the same name with each of the five
                    // listed suffixes, all under HKEY_CURRENT_USER.
                    SafeDeleteSubKeyTree(baseRegistryKey, "SOFTWARE\\Classes\\" + ProductInfo.Name);
                    List<string> labArray = new List<string>();
                    labArray.Add("7623");
                    labArray.Add("7625");
                    labArray.Add("7626");
                    labArray.Add("7652");
                    labArray.Add("7653");
                    foreach (string lab in labArray)
                    {
                        SafeDeleteSubKeyTree(baseRegistryKey, "SOFTWARE\\Classes\\" + ProductInfo.Name + lab);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception in RemoveProtocol " + ex.ToString());
                }

                Microsoft.Win32.RegistryKey keyUninstall = Microsoft.Win32.Registry.CurrentUser;
                try
                {
                    // Called without the existence check, so a missing entry throws, and that
                    // exception is swallowed along with any other.
                    keyUninstall.DeleteSubKeyTree("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + ProductInfo.Name + " AppLauncher\\");
                }
                catch (Exception)
                {
                }
                #endregion
                Log.WriteLogFile("RemoveZipCustomProtocol End");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ RemoveZipCustomProtocol : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the key first only to test that it exists, so a missing key is skipped quietly
        /// instead of throwing. Access denied and other errors are logged separately and never
        /// propagate.
        /// </summary>
        public void SafeDeleteSubKeyTree(Microsoft.Win32.RegistryKey parentKey, string subKeyPath)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey open = parentKey.OpenSubKey(subKeyPath))
                {
                    if (open != null)
                    {
                        parentKey.DeleteSubKeyTree(subKeyPath);
                        Log.WriteLogFile($"Successfully deleted: {subKeyPath}");
                    }
                }
            }
            catch (UnauthorizedAccessException uex)
            {
                Log.WriteLogFile("Access Denied: Insufficient permissions to delete '" + subKeyPath + "'. " + uex.Message);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception in SafeDeleteSubKeyTree for '" + subKeyPath + "': " + ex.ToString());
            }
        }
        /// <summary>
        /// CreateSubKey opens the key or creates it, and the value name is upper-cased. An empty
        /// KeyName writes the key's default value. Returns false and logs when any step throws.
        /// </summary>
        public bool RegistryWrite(string KeyName, object Value, Microsoft.Win32.RegistryKey baseRegistryKey, string subKey = "")
        {
            try
            {
                Microsoft.Win32.RegistryKey rk = baseRegistryKey.CreateSubKey(subKey, Microsoft.Win32.RegistryKeyPermissionCheck.Default);
                rk.SetValue(KeyName.ToUpper(), Value);
                rk.Close();
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception in Writing registry [" + KeyName.ToUpper() + "]" + ex.ToString());
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Plain mutable fields so GetCredentialsFromXMLFile can fill them through ref parameters.
        /// </summary>
        private class CredentialData
        {
            public string Remember;
            public string Key;
            public string User;
            public string Pass;
            public bool IsSaved;
        }
    }

    /// <summary>
    /// Property names match the keys in the command line text exactly as typed, because
    /// ExtractCommandLineArgs binds them through JSON. Every value arrives as a string or null, and
    /// PopulateHostItemWithCommandLineArgs decides which ones are Base64 or URL decoded.
    /// </summary>
    public class CommandLineArgs
    {
        //Important Fields
        public string status { get; set; }
        /// <summary>
        /// Base64 decoded into proxyTopic, not into the host's UserName, which comes from
        /// ownerTopicId.
        /// </summary>
        public string username { get; set; }
        public string ownerTopicId { get; set; }
        public string macId { get; set; }
        /// <summary>
        /// URL-decoded rather than Base64-decoded, and used as the host name for the viewer checks
        /// and the mutex name.
        /// </summary>
        public string hostDesc { get; set; }
        public string isNewUser { get; set; }
        public string isProxyEnabeld { get; set; }
        public string brokerServer { get; set; }
        public string hostIp { get; set; }
        public string isSoundEnabled { get; set; }
        public string hostVersion { get; set; }
        public string hostOSVersion { get; set; }
        public string viewerAccessToken { get; set; }
        public string proxy { get; set; }
        public string host_os { get; set; }
        public string show_key_prompt { get; set; }
        public string sys_auth { get; set; }
        public string host_publicip { get; set; }
        public string sessionIdleTimeout { get; set; }
        public string connectmsg_timestamp { get; set; } //timestamp
        public string flag5 { get; set; }
        public string flag9 { get; set; }
        public string webLoginUser { get; set; }
        public string remotedata_status { get; set; }
        /// <summary>
        /// Parsed as an integer; a missing value or 0 shows the offline message instead of
        /// connecting.
        /// </summary>
        public string host_status { get; set; }
        public string flag12 { get; set; }
        public string flag8 { get; set; }

        /// <summary>
        /// The host becomes a scheduler item only when both ruid and suid decode to non-empty
        /// values.
        /// </summary>
        public string ruid { get; set; }
        public string suid { get; set; }

        //Optional Fields
        public string sch_pool { get; set; }

    }
}
