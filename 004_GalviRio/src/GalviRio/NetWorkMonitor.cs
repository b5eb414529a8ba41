/*
 * Watches Internet connectivity for the desktop UI and reacts when it changes. A polling loop runs
 * every 1.5 s and compares IsNetworkAvailable with the last state. That check combines wininet,
 * NetworkInterface and the COM NetworkListManager, and it also stops the refresh websocket thread
 * on loss and restarts it on regain. The NetworkAvailabilityChanged handler updates the same
 * bInternetAvailable flag, and both the loop and the handler show or remove the no-Internet banner
 * and error window. The NetworkAddressChanged handler runs at most once per 5 s. It refreshes the
 * local and public IP, user info, policy, group and scheduler data, each either at once or after a
 * 3-minute debounce, depending on when that API last ran.
 */
using GalviRio.NETWORKLIST;
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// Process-wide singleton reached only through GetInstance; its monitoring methods are meant to
    /// be started once by the caller.
    /// </summary>
    public class NetWorkMonitor
    {
        /// <summary>
        /// Static result of the most recent IsNetworkAvailable call, overwritten on every call by
        /// any instance method that runs it.
        /// </summary>
        public static bool bInternet = true;
        /// <summary>
        /// Created lazily by GetInstance and never reset.
        /// </summary>
        private static NetWorkMonitor instance = null;
        /// <summary>
        /// Guards only singleton creation; address-change callbacks use the separate lockObject
        /// below.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Private so GetInstance is the only way to get an object.
        /// </summary>
        private NetWorkMonitor()
        {

        }

        /// <summary>
        /// Double-checked creation: the outer null test avoids taking the lock once the instance
        /// exists.
        /// </summary>
        public static NetWorkMonitor GetInstance
        {
            get
            {
                if (NetWorkMonitor.instance == null)
                {
                    lock (NetWorkMonitor._lockObject)
                    {
                        // Re-tested inside the lock because two threads can both pass the outer
                        // test; only the first creates the instance.
                        if (NetWorkMonitor.instance == null)
                        {
                            NetWorkMonitor.instance = new NetWorkMonitor();
                        }
                    }
                }
                return NetWorkMonitor.instance;
            }
        }

        /// <summary>
        /// Last known connectivity, written both by the polling loop in NetworkMonitor and by
        /// NetworkAvailabilityChanged. The loop compares against whatever either of them wrote
        /// last.
        /// </summary>
        public bool bInternetAvailable;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);


        /// <summary>
        /// IsNetworkAvailable's memory of its previous outcome. It starts true, so the websocket
        /// relaunch happens only after this method has first seen a loss.
        /// </summary>
        private bool _internetStatus { get; set; } = true;

        /// <summary>
        /// One dispatcher per API, so a deferred public-IP call and a deferred user-info, policy,
        /// group or scheduler call are held on separate objects.
        /// </summary>
        private NonUIDebounceDispatcher IPdebounceTimer = new NonUIDebounceDispatcher();
        private NonUIDebounceDispatcher GetUserTypedebounceTimer = new NonUIDebounceDispatcher();
        private NonUIDebounceDispatcher PolicydebounceTimer = new NonUIDebounceDispatcher();
        private NonUIDebounceDispatcher DebounceGroupApiTimer = new NonUIDebounceDispatcher();
        private NonUIDebounceDispatcher DebounceSchedulerGroupApiTimer = new NonUIDebounceDispatcher();

        private NonUIDebounceDispatcher WebsocketdebounceTimer = new NonUIDebounceDispatcher();


        #region Internet Connectivity
        /// <summary>
        /// Never returns, so it must run on its own thread. If anything in the inner loop throws,
        /// the exception is logged and the outer loop starts again, re-reading the state and
        /// re-applying the banner.
        /// </summary>
        public void NetworkMonitor()
        {
            while (true)
            {
                try
                {
                    // Checks for Internet connectivity
                    bInternetAvailable = IsNetworkAvailable();
                    // Applies the banner once for the starting state, because the inner loop only
                    // acts on changes.
                    DisplayOrRemoveNoInternetBanner(bInternetAvailable);
                    while (true)
                    {
                        bool networkState = IsNetworkAvailable();
                        // Acts only on a change. For example, if the handler set the flag to false
                        // and the next poll reads true, the values differ and the banner is
                        // removed again.
                        if (bInternetAvailable != networkState)
                        {
                            bInternetAvailable = networkState;

                            DisplayOrRemoveNoInternetBanner(networkState);
                        }

                        // Poll interval of 1500 ms; each pass creates a new COM object inside
                        // IsNetworkAvailable.
                        Thread.Sleep(1500);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ NM [" + ex.ToString() + "]");
                }

            }

        }

        /// <summary>
        /// Returns bInternet after up to three checks. It also has side effects: on loss it aborts
        /// the refresh websocket thread, and in the COM-checked case it cancels RemotePCMainUI's
        /// token source; on regain it relaunches the websocket thread.
        /// </summary>
        public bool IsNetworkAvailable()
        {


            // The connection flags written to i are not used; only the boolean result is kept in
            // bInternet.
            bInternet = InternetGetConnectedState(out int i, 0);
            bool bIsConnected = NetworkInterface.GetIsNetworkAvailable();
            // Both halves require bIsConnected, so the test reduces to NetworkInterface reporting
            // a network. When it reports none, the else branch runs and the method returns
            // whatever InternetGetConnectedState gave.
            if ((bInternet & bIsConnected) || (!bInternet & bIsConnected))
            {
                try
                {
                    // Creates the COM object from the CLSID, casts it to NetworkListManager, and
                    // lets its IsConnectedToInternet decide the final answer, overriding the
                    // wininet result.
                    if (((NetworkListManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")))).IsConnectedToInternet)
                    {
                        bInternet = true;

                        // Relaunch only on a false-to-true transition seen by this method, and
                        // only when the DesktopIconClick setting reads "true".
                        if (!_internetStatus)
                        {
                            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                            {
                                RemotePCMainUI.GetInstance.LaunchWebSocketThread("IsNetworkAvailable", false);
                            }
                        }

                        _internetStatus = true;
                    }

                    else
                    {
                        // Loss as seen by NetworkListManager: the refresh websocket thread is
                        // aborted, the state is remembered, and any pending cancellation token is
                        // fired.
                        bInternet = false;
                        ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
                        _internetStatus = false;

                        try
                        {
                            if (RemotePCMainUI.GetInstance.cancellationTokenSource != null)
                            {
                                RemotePCMainUI.GetInstance.cancellationTokenSource.Cancel();
                                // Cleared after Cancel so later checks see null and do not cancel
                                // the same source twice. Any exception here is swallowed.
                                RemotePCMainUI.GetInstance.cancellationTokenSource = null;
                            }
                        }

                        catch (Exception Ex)
                        {
                        }

                    }
                }
                catch (Exception e)
                {
                    // A COM failure reports no Internet but leaves _internetStatus and the
                    // websocket thread untouched.
                    bInternet = false;
                }
            }
            else
            {
                // No network adapter: this path aborts the websocket thread but does not touch the
                // cancellation token source.
                _internetStatus = false;
                ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
            }

            return bInternet;
        }

        /// <summary>
        /// Re-checks connectivity. When it is down, the method shows the error window and returns
        /// false; when it is up, it closes any visible error window and returns true.
        /// </summary>
        public bool ShowNetWorkErrorWindow()
        {
            bool bStatus = false;
            if (!IsNetworkAvailable())
            {
                // The error window is built lazily and reused by DisplayOrRemoveNoInternetBanner,
                // which closes it if it is still visible when the network returns.
                if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj == null)
                {
                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj = new NetWorkErrorWindow();

                }

                Window parentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow(); ;

                // Owner is set only when a visible parent exists; otherwise the window is shown
                // without an owner.
                if (parentWindow !=null && parentWindow.IsVisible)
                {
                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Owner = parentWindow;
                }


                RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.ShowDialogExtention();
                // Cleared after ShowDialogExtention returns, so the next call builds a fresh
                // window and other code sees null once it has been shown.
                RemotePCMainUI.GetInstance.NetWorkErrorWindowObj = null;
                bStatus = false;
            }
            else
            {
                if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj != null)
                {
                    if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible)
                    {
                        RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                        // The parent's opacity is put back to 1 after the error window closes.
                        RemotePCMainUI.GetInstance.GetCurrentParrentWindow().Opacity = 1;
                        Log.WriteLogFile("NetWorkErrorWindow closed since network up");
                    }

                }

                bStatus = true;
            }
            return bStatus;
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent calls cannot interleave the remove and
        /// add.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void LaunchNetworkAddressChangedEventHandler()
        {
            try
            {
                // Removing first means repeated calls leave exactly one subscription, since a
                // delegate for the same method and target compares equal.
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(AddressChangedCallback);
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ LaunchNetworkAddressChangedEventHandler [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Serialises AddressChangedCallback runs and protects lastEventTime.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// MinValue makes the first qualifying event always pass the 5-second throttle.
        /// </summary>
        private static DateTime lastEventTime = DateTime.MinValue;
        /// <summary>
        /// Runs on NetworkChange's callback thread. It skips users who are not logged in and events
        /// while the Internet is down, throttles the rest, and then fans out the refresh calls
        /// below.
        /// </summary>
        private void AddressChangedCallback(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("Address Changed Call Back Event");
                if (!RemotePCMainUI.GetInstance.IsUserLoggedIn())
                {
                    return;
                }
                else
                {
                    try
                    {
                        lock (lockObject)
                        {

                            // Uses InternetConnectivityMonitor rather than this class's
                            // IsNetworkAvailable. Because the method returns here, down events
                            // never use up the throttle window.
                            if (!InternetConnectivityMonitor.GetInstance.IsInternetAvailable())
                            {
                                Log.WriteLogFile("Address Changed Call Back Event - Internet Down");
                                return;
                            }
                            else
                            {
                                Log.WriteLogFile("Address Changed Call Back Event - Internet Up");
                            }

                            // lastEventTime changes only when the test passes. If it passed at
                            // 10:00:00, an event at 10:00:03 (3000 ms) is dropped and one at
                            // 10:00:06 (6000 ms) runs.
                            if ((DateTime.Now - lastEventTime).TotalMilliseconds > 5000)  // 5000ms = 5 seconds
                            {
                                lastEventTime = DateTime.Now;

                                // The local IP refresh starts on its own thread, with its handle
                                // kept in objListOfThreads.
                                ThreadFunctions.CreateThread(CommonMethods.GetInstance.GetCurrentLocalIPAddress, ref RemotePCMainUI.GetInstance.objListOfThreads.GetCurrentLocalIPAddressThread);



                                // Only proceed if internet is available
                                GetPublicIPAfterNetworkRestored();
                                // Public IP and user info are refreshed for every logged-in user.
                                // Policy, group and scheduler depend on the role checks below.
                                GetUserInformationAfterNetworkRestored();

                                // Policy is refreshed only on configured machines;
                                // GetPolicyDetailsAfterNetworkRestored also skips ObjUt.User and
                                // viewer-only cases.
                                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                                {
                                    GetPolicyDetailsAfterNetworkRestored();
                                }

                                // Regular hosts refresh groups only when not configured. All
                                // others always refresh groups, plus the scheduler for
                                // schedule-access users.
                                if (RemotePCMainUI.GetInstance.IsRegularHost())
                                {
                                    if (!RemotePCMainUI.GetInstance.IsMachineConfigured())
                                    {
                                        GetGroupDetailsAfterNetworkRestored();
                                    }

                                }
                                else
                                {
                                    GetGroupDetailsAfterNetworkRestored();
                                    if (RemotePCMainUI.GetInstance.IsScheduleAccessUser())
                                    {
                                        GetSchedulerDetailsAfterNetworkRestored();
                                    }
                                }

                            }
                           
                        }
                    }
                    catch (Exception E)
                    {
                        Log.WriteLogFile("E @ AddressChangedCallback 1 [" + E.ToString() + "]");
                    }

                }




            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AddressChangedCallback [" + ex.ToString() + "]");
            }
        }


        /// <summary>
        /// Plain holder for one remoteIp string, with a public parameterless constructor and a
        /// settable property.
        /// </summary>
        public class PublicIPResultParser
        {
            public string remoteIp { get; set; }
            public PublicIPResultParser() { }
        }
        /// <summary>
        /// This method sets the timing pattern shared by the other AfterNetworkRestored methods.
        /// With no stored trigger time the call runs at once. With more than 3 minutes since the
        /// last trigger it also runs at once. Otherwise it is handed to a debounce dispatcher with
        /// 3*60*1000 = 180000 ms. For example, 2.5 minutes since the last trigger means a deferred
        /// call, and 4 minutes means an immediate one.
        /// </summary>
        private void GetPublicIPAfterNetworkRestored()
        {
            try
            {
                string lastpublicIPAPiTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("PublicIPApiTriggerTime");
                Log.WriteLogFile("After network resotred - PublicIPApiTriggerTime [" + lastpublicIPAPiTriggerTime + "]");
                if (!string.IsNullOrEmpty(lastpublicIPAPiTriggerTime))
                {
                    // The trigger time is converted to the minutes elapsed up to now; the value is
                    // compared against 3.
                    double timerDifference = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(lastpublicIPAPiTriggerTime);
                    Log.WriteLogFile("After network resotred - difference between previous PublicIPApiTriggerTime and present[" + timerDifference + "]");
                    if (timerDifference > 3)
                    {
                        ThreadFunctions.CreateThread(GetPublicIPFornetWorkFluctuation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPublicIPFornetWorkFluctuationThread);
                        Log.WriteLogFile("After network resotred - difference between previous PublicIPApiTriggerTime [" + timerDifference + "]");
                    }
                    else
                    {
                    // Runs through IPdebounceTimer, so the delayed call is held on this API's own
                    // dispatcher.
                    IPdebounceTimer.Debounce(3 * 60 * 1000, (parm) =>
                    {
                        Log.WriteLogFile("Get public IP after network fluctuation");
                        ThreadFunctions.CreateThread(GetPublicIPFornetWorkFluctuation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPublicIPFornetWorkFluctuationThread);
                    });

                    }

                }

                else
                {
                    Log.WriteLogFile("PublicIPApiTriggerTime is null, so calling publicIP api one time");
                    ThreadFunctions.CreateThread(GetPublicIPFornetWorkFluctuation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPublicIPFornetWorkFluctuationThread);
                }

            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPublicIPAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// May run up to 3 minutes after the address change, so it checks the login again before
        /// doing anything.
        /// </summary>
        private void GetPublicIPFornetWorkFluctuation()
        {
            try
            {
                if (!RemotePCMainUI.GetInstance.IsUserLoggedIn())
                {
                    return;
                }

                string publicIP = CommonMethods.GetInstance.GetPublicIP();
                if(!string.IsNullOrEmpty(publicIP))
                {
                    // Saves the new public IP under "IP" in "General Settings" only when
                    // GetPublicIP returned text.
                    ConfigurationIniFile.GetInstance.Write("IP", publicIP.ToString(), "General Settings");
                }
                

                Log.WriteLogFile("Network router restarted : Public IP Address [" + publicIP.ToString() + "]");
                try
                {
                    // Opens or creates the named manual-reset event and sets it. A manual-reset
                    // event stays signaled until something resets it, so a waiter that arrives
                    // late still sees it.
                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_IP_ADDRESS_REFRESH_TO_SERVICE);
                    eventObj.Set();
                    Log.WriteLogFile("GPIPFNF event set : " + PredefinedGlobalEvents.GetInstance.EVENT_IP_ADDRESS_REFRESH_TO_SERVICE);
                }
                catch (Exception Ex)
                {
                    Log.WriteLogFile(" E @ GetPublicIPFornetWorkFluctuation - Refresh Event [" + Ex.ToString() + "]");
                }
            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPublic IPFornetWork Fluctuation [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Same timing rules as GetPublicIPAfterNetworkRestored, applied to UserInfoApiTriggerTime
        /// and RemotePCMainUI.GetUserInformation.
        /// </summary>
        private void GetUserInformationAfterNetworkRestored()
        {
            try
            {
                string lastuserInfoAPiTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("UserInfoApiTriggerTime");
                Log.WriteLogFile("After network resotred - UserInfoApiTriggerTime [" + lastuserInfoAPiTriggerTime + "]");
                if (!string.IsNullOrEmpty(lastuserInfoAPiTriggerTime))
                {
                    double timerDifference = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(lastuserInfoAPiTriggerTime);
                    Log.WriteLogFile("After network resotred - difference between previous UserInfoApiTriggerTime and present[" + timerDifference + "]");
                    if (timerDifference > 3)
                    {
                        ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.GetUserInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetUserTypeThread);
                        Log.WriteLogFile("After network resotred - difference between previous UserInfoApiTriggerTime [" + timerDifference + "]");
                    }
                    else
                    {
                    GetUserTypedebounceTimer.Debounce(3 * 60 * 1000, (parm) =>
                    {
                        Log.WriteLogFile("Calling UserInfo api after network resotred");
                        ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.GetUserInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetUserTypeThread);

                    });

                    }

                }

                else
                {
                    Log.WriteLogFile("UserInfoApiTriggerTime is null, so calling userInfo api one time");
                    ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.GetUserInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetUserTypeThread);
                }

            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetUserInformationAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same timing rules, applied to GroupApiTriggerTime, with one extra way to force an
        /// immediate call.
        /// </summary>
        private void GetGroupDetailsAfterNetworkRestored()
        {
            try
            {
                // Checked before reading the trigger time, so neither an immediate call nor a
                // debounced one is queued.
                if (RemotePCMainUI.GetInstance.ObjUt.User) //If user is logged in no point updating the timer
                {
                    return;
                }

                string lastGroupAPiTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("GroupApiTriggerTime");
                Log.WriteLogFile("After network resotred - GroupApiTriggerTime [" + lastGroupAPiTriggerTime + "]");
                if (!string.IsNullOrEmpty(lastGroupAPiTriggerTime))
                {
                    double timerDifference = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(lastGroupAPiTriggerTime);
                    string restartStatus = ConfigurationIniFile.GetInstance.Read("UILaunchedAfterSystemRestart", "General Settings");
                    Log.WriteLogFile("After network resotred - difference between previous GroupApiTriggerTime and present[" + timerDifference + "] [" + restartStatus + "]");
                    // A "true" UILaunchedAfterSystemRestart flag forces the immediate path even
                    // when the last call was within 3 minutes.
                    if (timerDifference > 3 || restartStatus == "true")
                    {
                        ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetGroupDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.GroupAPICallNetworkChangeThead, true);
                        // Reset to "false" after the forced call, so the flag bypasses the time
                        // check only once. The debounced branch never reaches here because a
                        // "true" flag always takes this path.
                        ConfigurationIniFile.GetInstance.Write("UILaunchedAfterSystemRestart", "false", "General Settings");
                        Log.WriteLogFile("After network resotred - difference between previous GroupApiTriggerTime [" + timerDifference + "]");
                    }
                    else
                    {
                        DebounceGroupApiTimer.Debounce(3 * 60 * 1000, (parm) =>
                        {
                            Log.WriteLogFile("Calling Get GroupList From Broker after network resotred - dbt");
                            ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetGroupDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.GroupAPICallNetworkChangeThead, true);

                        });

                    }

                }


                else
                {
                    Log.WriteLogFile("GroupApiTriggerTime is null, so calling group api one time");
                    ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetGroupDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.GroupAPICallNetworkChangeThead, true);
                }
            }

            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetGroupDetailsAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same timing rules, applied to SchedulerApiTriggerTime and CallGetSchedulerDetails.
        /// </summary>
        private void GetSchedulerDetailsAfterNetworkRestored()
        {
            try
            {
                string lastSchedulerAPiTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("SchedulerApiTriggerTime");
                Log.WriteLogFile("After network resotred - SchedulerApiTriggerTime [" + lastSchedulerAPiTriggerTime + "]");
                if (!string.IsNullOrEmpty(lastSchedulerAPiTriggerTime))
                {
                    double timerDifference = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(lastSchedulerAPiTriggerTime);
                    Log.WriteLogFile("After network resotred - difference between previous SchedulerApiTriggerTime and present[" + timerDifference + "]");
                    if (timerDifference > 3)
                    {
                        ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetSchedulerDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.SchedulerAPICallNetworkChangeThead, true);
                        Log.WriteLogFile("After network resotred - difference between previous SchedulerApiTriggerTime [" + timerDifference + "]");
                    }
                    else
                    {
                            DebounceSchedulerGroupApiTimer.Debounce(3 * 60 * 1000, (parm) =>
                            {
                                Log.WriteLogFile("Calling Get Scheduler Details From Broker after network resotred - dbt");
                                ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetSchedulerDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.SchedulerAPICallNetworkChangeThead, true);

                            });


                    }

                }


                else
                {
                    Log.WriteLogFile("SchedulerApiTriggerTime is null, so calling group api one time");
                    ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetSchedulerDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.SchedulerAPICallNetworkChangeThead, true);
                }
            }

            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetSchedulerDetailsAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same timing rules, applied to PolicyTriggerTime. Here the boolean passed to
        /// GetPolicyInformation is false, while the group and scheduler calls pass true.
        /// </summary>
        private void GetPolicyDetailsAfterNetworkRestored()
        {
            try
            {
                if (RemotePCMainUI.GetInstance.ObjUt.User) //If user is logged in no point updating the timer
                {
                    return;
                }
                else
                {
                    // Viewer-only users also get no policy refresh.
                    if (RemotePCMainUI.GetInstance.IsViewerOnly())
                    {
                        return;
                    }
                }
                string lastPolicyTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("PolicyTriggerTime");
                Log.WriteLogFile("After network resotred - PolicyTriggerTime [" + lastPolicyTriggerTime + "]");
                if (!string.IsNullOrEmpty(lastPolicyTriggerTime))
                {
                    double timerDifference = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(lastPolicyTriggerTime);
                    Log.WriteLogFile("After network resotred - difference between previous PolicyTriggerTime and present[" + timerDifference + "]");
                    if (timerDifference > 3)
                    {
                        ThreadFunctions.CreateBoolParameterThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPolicyInformationThread, false);
                        Log.WriteLogFile("After network resotred - difference between previous PolicyTriggerTime [" + timerDifference + "]");
                    }
                    else
                    {
                        PolicydebounceTimer.Debounce(3 * 60 * 1000, (parm) =>
                        {
                            Log.WriteLogFile("Calling policy info after network resotred");
                            ThreadFunctions.CreateBoolParameterThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPolicyInformationThread, false);

                        });

                    }

                }


                else
                {
                    Log.WriteLogFile("Calling policy info since PolicyTriggerTime is null");
                    ThreadFunctions.CreateBoolParameterThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPolicyInformationThread, false);
                }

            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPolicyDetailsAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Behaviour depends on the DesktopIconClick setting. When it is "true", a loss shows the
        /// NoInternet banner; a regain clears the banner, shows the free-trial grid and closes a
        /// visible error window. In any other case only a regain is handled, and only the error
        /// window is closed; the banner is left alone.
        /// </summary>
        private void DisplayOrRemoveNoInternetBanner(bool networkStatus)
        {

            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true") //need to do manual toggling if the user is not logged in
            {
                if (!networkStatus)
                {
                    // Invoke is synchronous, so the calling thread (usually the polling loop)
                    // waits for the UI thread. If there is no Application, nothing runs.
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        RemotePCMainUI.GetInstance.DisplayUpperBanner(BannerTypes.NoInternet);
                        Log.WriteLogFile("##### Displayed NoInternet Banner");
                    });
                }
                else
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        RemotePCMainUI.GetInstance.DisplayUpperBanner(BannerTypes.NoBanner);
                        RemotePCMainUI.GetInstance.ShowFreeTrialGrid();
                        Log.WriteLogFile("##### Removed NoInternet Banner");
                        if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj != null)
                        {
                            if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible)
                            {
                                var parentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                                // When the current parent is not the error window, the loop closes
                                // every window in IsAnyPopUpWindowDisplayingOwnerObjectList except
                                // the main UI, empties the list and restores the main window's
                                // opacity. When the parent is the error window, only that window
                                // is closed.
                                if (parentWindow != RemotePCMainUI.GetInstance.NetWorkErrorWindowObj)
                                {
                                    foreach (Window window in RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList)
                                    {
                                        if (window != RemotePCMainUI.GetInstance)
                                        {
                                            window.Close(); // Close all owned windows
                                        }
                                    }

                                    // The list is emptied after closing so the same windows are
                                    // not closed again on the next regain.
                                    RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Clear();
                                    RemotePCMainUI.GetInstance.Opacity = 1;
                                }
                                else
                                {
                                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                                    parentWindow.Opacity = 1;
                                }
                                Log.WriteLogFile("NetWorkErrorWindow closed since network up");
                            }

                        }
                    });
                }
            }
            else
            {
                // Losses are ignored in this branch: no banner is shown.
                if (networkStatus)
                {
                    if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj != null)
                    {
                        // In this branch IsVisible is read through a separate Invoke before
                        // dispatching, unlike the first branch, which reads it inside one Invoke.
                        if (System.Windows.Application.Current?.Dispatcher.Invoke(() => RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible) == true)
                        {
                            // The same close-or-clear logic as the first branch, run on the UI
                            // thread.
                            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                            {
                                var parentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                                if (parentWindow != RemotePCMainUI.GetInstance.NetWorkErrorWindowObj)
                                {
                                    foreach (Window window in RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList)
                                    {
                                        if (window != RemotePCMainUI.GetInstance)
                                        {
                                            window.Close(); // Close all owned windows
                                        }
                                    }

                                    RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Clear();
                                    RemotePCMainUI.GetInstance.Opacity = 1;
                                }
                                else
                                {
                                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                                    parentWindow.Opacity = 1;
                                }
                            });
                            Log.WriteLogFile("NetWorkErrorWindow closed since network up - not logged in case");

                        }

                    }
                }
            }




        }
        #endregion Internet Connectivity

        /// <summary>
        /// Subscribes with += only, unlike LaunchNetworkAddressChangedEventHandler, so each call
        /// adds another subscription; it should be called once.
        /// </summary>
        public void LaunchNetWorkMonitor()
        {
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkAvailabilityChanged);
        }

        /// <summary>
        /// Trusts the OS availability flag directly, without calling IsNetworkAvailable. On loss it
        /// cancels RemotePCMainUI's token source, and in both cases it applies the banner.
        /// </summary>
        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            try
            {
                if (e.IsAvailable)
                {
                    bInternetAvailable = true;
                    Log.WriteLogFile("System Network is available");
                }
                else
                {
                    bInternetAvailable = false;
                    Log.WriteLogFile("System Network is not available");
                    try
                    {
                        // Cancel and then null, as in IsNetworkAvailable; any exception is
                        // swallowed.
                        if (RemotePCMainUI.GetInstance.cancellationTokenSource != null)
                        {
                            RemotePCMainUI.GetInstance.cancellationTokenSource.Cancel();
                            RemotePCMainUI.GetInstance.cancellationTokenSource = null;
                        }
                    }

                    catch (Exception Ex)
                    {
                    }

                }
                // Runs for both outcomes, so a regain reported here also removes the banner and
                // closes the error window.
                DisplayOrRemoveNoInternetBanner(bInternetAvailable);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NAC [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Re-applies only the no-Internet state. When the flag is false and DesktopIconClick is
        /// not "true", DisplayOrRemoveNoInternetBanner does nothing.
        /// </summary>
        public void UpdateNetworkBanner()
        {

            if (!bInternetAvailable)
            {
                DisplayOrRemoveNoInternetBanner(bInternetAvailable);
            }
        }
    }

}
