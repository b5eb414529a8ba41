/*
 * Decides whether this Windows machine can reach the internet and reacts in the WPF UI when that
 * changes. Network availability and address events, plus a resume from sleep, feed a 5-second
 * debounce that ends in EvaluateNow. EvaluateNow probes the adapters in priority order, checking
 * gateway reachability, IPv4 DNS servers and a raw UDP query to port 53, and falls back to the
 * NetworkList COM object's IsConnectedToInternet. InternetStatusChanged is raised only when
 * availability or the adapter name differs from the last result. The handler added by
 * LaunchInternetNetWorkMonitor shows or removes the no-internet banner, closes the network error
 * window, relaunches the websocket after a 30-second debounce and informs the ConnectAttendedUser
 * view.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using WebSocketSharp;


namespace GalviRio
{
    /// <summary>
    /// Singleton reached through GetInstance. The constructor subscribes to static system events,
    /// so the first access to GetInstance starts monitoring, and those subscriptions stay live
    /// until Dispose removes them.
    /// </summary>
    public sealed class InternetConnectivityMonitor : IDisposable
    {
        /// <summary>
        /// Assigned only inside the lock in GetInstance.
        /// </summary>
        static InternetConnectivityMonitor instance = null;
        private NonUIDebounceDispatcher WebsocketdebounceTimer = new NonUIDebounceDispatcher();
        static readonly object _lockObject = new object();
        /// <summary>
        /// Static and shared by every reconnect attempt; it supplies the 100 to 1500 ms delay in
        /// TryFastWebSocketReconnect.
        /// </summary>
        private static readonly Random _jitterRandom = new Random();
        /// <summary>
        /// The ScheduleEvaluation call at the end means subscribers get a first
        /// InternetStatusChanged about 5 seconds after creation even if the network never changes,
        /// because _lastState starts out null.
        /// </summary>
        private InternetConnectivityMonitor()
        {
            NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
            NetworkChange.NetworkAddressChanged += OnNetworkChanged;
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            ScheduleEvaluation();
        }
        
        public static InternetConnectivityMonitor GetInstance
            {
            // Ref : http://stackoverflow.com/a/16793801/805132
            get
            {                                           // Best performance, No locking overhead 
                if (instance == null)
                {
                    lock (_lockObject)
                    {                                   // Handle thread contention
                        if (instance == null)
                        {                               // Redundant check to ensure that no other thread has created the instance
                            // A second instance would subscribe to the same system events again,
                            // so every change would be handled twice.
                            instance = new InternetConnectivityMonitor();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Raised from EvaluateNow, which usually runs on a thread-pool continuation from
        /// ScheduleEvaluation, so handlers must marshal UI work to the dispatcher themselves, as
        /// OnInternetStatusChanged does.
        /// </summary>
        public event Action<NetworkDiagnostics> InternetStatusChanged;

        /// <summary>
        /// Source for the pending 5-second delay. It is replaced on every ScheduleEvaluation, and
        /// it is read and cancelled only under _sync.
        /// </summary>
        private CancellationTokenSource _debounceCts;
        /// <summary>
        /// Last result reported to subscribers. It is null until the first evaluation, so that
        /// evaluation always raises the event.
        /// </summary>
        private NetworkDiagnostics _lastState;
        private readonly object _sync = new object();

        /// <summary>
        /// Both the availability and the address events land here. Each one restarts the 5-second
        /// timer, so a burst of adapter changes produces a single evaluation.
        /// </summary>
        private void OnNetworkChanged(object sender, EventArgs e)
        {
            // Do not call EvaluateNetwork() here asynchronously in the background!
            // If an actual change happens, OnNetworkChanged() happens.
            ScheduleEvaluation();
        }

		private readonly object _fastReconnectLock = new object();

        /// <summary>
        /// Fire-and-forget: the caller returns at once, and the sleep and launch run on a
        /// thread-pool thread. Exceptions are logged there and never reach the caller.
        /// </summary>
        private void TryFastWebSocketReconnect(string source)
        {
            Task.Run(() =>
            {
                try
                {
                    // Jitter prevents all hosts hitting the server at the same
                    // millisecond after restoring from sleep
                    Thread.Sleep(_jitterRandom.Next(100, 1500));

                    // The flag must read exactly the string "true". Any other value, including a
                    // missing key, ends the attempt silently after the jitter sleep.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    {
                        Log.WriteLogFile("######### " + source + " before launching websocket");
                        CalvaBexMainUI.GetInstance.LaunchWebSocketThread(source);
                    }
                }
                catch (Exception ex) { Log.WriteLogFile("E @ TryFastWebSocketReconnect (" + source + ") [" + ex.ToString() + "]"); }
            }); 
        }

        /// <summary>
        /// On Resume this cancels any pending debounced evaluation and, unless the product is the
        /// web launcher, may start a fast websocket reconnect. On Suspend it only logs, and other
        /// power modes are ignored. A fresh evaluation then waits for the next network event to
        /// call ScheduleEvaluation.
        /// </summary>
        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                if (e.Mode == PowerModes.Resume)
                {
                    Log.WriteLogFile("System resumed from sleep - scheduling network evaluation and websocket reconnect");
                    lock (_sync)
                    {
                        // Taken under _sync so the cancel cannot interleave with
                        // ScheduleEvaluation swapping in a new token source.
                        _debounceCts?.Cancel();
                    }

                    // Web Launcher check
                    if (ProductInfo.IsWebLauncher)
                    {
                        return;
                    }

                    // Only do this if not QS Mode
                    if (ProductInfo.SetupType == SetupTypeEnum.HostOnly || ProductInfo.SetupType == SetupTypeEnum.ViewerOnly)
                    {
                        TryFastWebSocketReconnect("SystemResume");
                    }
                }
                else if (e.Mode == PowerModes.Suspend)
                {
                    Log.WriteLogFile("System going to sleep/suspend");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OnPowerModeChanged [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Trailing-edge debounce: each call cancels the previous delay and starts a new 5000 ms
        /// one, so only the last call in a burst reaches EvaluateNow. For example, calls at t=0 s,
        /// 2 s and 4 s give a single evaluation at about t=9 s.
        /// </summary>
        private void ScheduleEvaluation()
        {
            lock (_sync)
            {
                _debounceCts?.Cancel(); // cancel previous

                _debounceCts = new CancellationTokenSource();
                var token = _debounceCts.Token;

                // ContinueWith is given no continuation options, so it also runs for a cancelled
                // delay. The IsCanceled test is what turns a superseded delay into a no-op.
                // TaskScheduler.Default puts EvaluateNow on the thread pool, never on the UI
                // thread.
                Task.Delay(5000, token)
                    .ContinueWith(t =>
                    {
                        if (!t.IsCanceled)
                            EvaluateNow();
                    },
                    TaskScheduler.Default);
            }
        }
        
        /// <summary>
        /// The NetworkList check runs only when the probe found no internet. If it answers yes,
        /// only InternetAvailable is flipped, and the other probe fields keep their values. Only
        /// availability and adapter name are compared with _lastState, so a change of gateway, DNS
        /// list or CanResolveDns alone raises nothing. Example: adapter "Wi-Fi" going from DNS
        /// failing to DNS working flips InternetAvailable from false to true and raises the event.
        /// </summary>
        public void EvaluateNow()
        {
            var info = EvaluateNetwork();

            bool isInternetConnectedByNLM = info.InternetAvailable;
            if (!isInternetConnectedByNLM && IsInternetConnectedByNLM())
            {
                isInternetConnectedByNLM = true;
                info.InternetAvailable = true;
            }

            if (_lastState == null ||
                info.InternetAvailable != _lastState.InternetAvailable ||
                info.AdapterName != _lastState.AdapterName)
            {
                _lastState = info;
                InternetStatusChanged?.Invoke(info);
            }
        }

        /// <summary>
        /// Synchronous and possibly slow: each adapter may wait up to 3000 ms on a ping plus about
        /// 200 ms on DNS. It returns the first adapter that passes every check, marked as internet
        /// available. Failing that, it returns the first adapter that passed the gateway and
        /// DNS-server checks but could not resolve. Otherwise it returns NoInternet.
        /// </summary>
        public NetworkDiagnostics EvaluateNetwork()
        {
            try
            {
                // Priority is 3 for Wi-Fi, 2 for wired Ethernet and 1 for anything else.
                // OrderByDescending is a stable sort, so adapters of equal priority keep
                // enumeration order. If Wi-Fi and Ethernet both work, the Wi-Fi adapter is the one
                // reported.
                var adapters = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(IsUsableAdapter)
                    .OrderByDescending(GetAdapterPriority)
                    .ToList();

                bool hasAnyConnectivity = false;
                NetworkDiagnostics connectivityWithoutDns = null;

                foreach (var adapter in adapters)
                {
                    IPInterfaceProperties props = adapter.GetIPProperties();

                    // Takes the first gateway that IsValidGateway accepts, which may be IPv6, even
                    // though only IPv4 DNS servers are used below.
                    var gateway = props.GatewayAddresses
                        .Select(g => g.Address)
                        .FirstOrDefault(IsValidGateway);

                    if (gateway == null)
                        continue;

                    // An adapter whose gateway fails both reachability tests is skipped outright
                    // and never becomes the connectivity-without-DNS fallback.
                    if (!CanReachGateway(gateway, adapter))
                        continue;

                    // Only IPv4 DNS servers count, so an adapter with IPv6-only DNS is skipped.
                    var dns = props.DnsAddresses
                        .Where(d => d.AddressFamily == AddressFamily.InterNetwork)
                        .ToList();

                    if (dns.Count == 0)
                        continue;

                    hasAnyConnectivity = true;

                    // Only the highest-priority adapter that reaches this point is kept as the
                    // fallback. Later adapters never overwrite it.
                    if (connectivityWithoutDns == null)
                    {
                        connectivityWithoutDns = new NetworkDiagnostics
                        {
                            InternetAvailable = false,
                            AdapterName = adapter.Name,
                            AdapterType = adapter.NetworkInterfaceType,
                            Gateway = gateway,
                            DnsServers = dns,
                            HasNetworkConnectivity = true,
                            CanResolveDns = false
                        };
                    }

                    // The fallback was recorded before this test. If this adapter resolves, a new
                    // object with CanResolveDns true is returned instead.
                    if (!CanResolveDns(dns))
                    {
                        Log.WriteLogFile("++++++++++ Adapter " + adapter.Name + " has network connectivity but DNS cannot resolve domains. Skipping.");
                        continue;
                    }

                    return new NetworkDiagnostics
                    {
                        InternetAvailable = true,
                        AdapterName = adapter.Name,
                        AdapterType = adapter.NetworkInterfaceType,
                        Gateway = gateway,
                        DnsServers = dns,
                        HasNetworkConnectivity = true,
                        CanResolveDns = true
                    };
                }

                // Both values are set in the same pass of the loop, so they are either both set or
                // both unset.
                if (hasAnyConnectivity && connectivityWithoutDns != null)
                {
                    Log.WriteLogFile("++++++++++ Network connectivity available but DNS resolution failed on all adapters.");
                    return connectivityWithoutDns;
                }

                Log.WriteLogFile("++++++++++ No network connectivity available.");
                return NetworkDiagnostics.NoInternet();
            }
            catch
            {
                // Any exception from enumerating or querying adapters yields the no-internet
                // result without logging.
                return NetworkDiagnostics.NoInternet();
            }
        }

        /// <summary>
        /// Fixed UDP payload sent unchanged to each DNS server. Only the length of the reply is
        /// checked, never its content.
        /// </summary>
        private static readonly byte[] DnsRootQuery = new byte[]
        {
            0x12,0x34,0x01,0x00,0x00,0x01,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x01,0x00,0x01
        };

        /// <summary>
        /// Queries all servers in parallel, each receive blocking up to 200 ms. The first reply of
        /// at least 12 bytes sets the flag and stops the loop, so no new iterations start, though
        /// running ones finish. Timeouts and socket errors are swallowed per server. An empty list
        /// returns false.
        /// </summary>
        private static bool CanResolveDns(List<IPAddress> dnsServers)
        {
            int resolved = 0;

            // Max 200ms per query and stop at first success
            Parallel.ForEach(
                dnsServers,
                (dnsServer, loopState) =>
                {
                    try
                    {
                        using (var udp = new UdpClient())
                        {
                            udp.Client.ReceiveTimeout = 200; // 200ms - WiFi needs a little more time to respond

                            udp.Connect(dnsServer, 53);

                            udp.Send(DnsRootQuery, DnsRootQuery.Length);

                            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);

                            byte[] response = udp.Receive(ref remote);

                            // 12 bytes is the fixed DNS header size. The reply is not parsed, so
                            // even an error response proves the server answered.
                            if (response.Length >= 12)
                            {
                                // Several workers may write the flag at once; Interlocked makes
                                // the write atomic, and every writer stores the same value 1.
                                Interlocked.Exchange(ref resolved, 1);
                                loopState.Stop();
                            }
                        }
                    }
                    catch { }
                });

            return resolved == 1;
        }

        /// <summary>
        /// Creates the COM class for this CLSID, casts it to NETWORKLIST.NetworkListManager and
        /// reads IsConnectedToInternet. It makes a new object on every call. Any failure, such as
        /// an unregistered class, a COM error or a failed cast, returns false.
        /// </summary>
        public static bool IsInternetConnectedByNLM()
        {
            try
            {
                Type type = Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B"));
                NETWORKLIST.NetworkListManager networkList = (NETWORKLIST.NetworkListManager)Activator.CreateInstance(type);

                return networkList.IsConnectedToInternet;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps adapters that are Up and are neither loopback nor tunnel. PPP, SLIP and every
        /// other type pass.
        /// </summary>
        static bool IsUsableAdapter(NetworkInterface n)
        {
            return n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel;
        }

        static int GetAdapterPriority(NetworkInterface n)
        {
            switch (n.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211:
                    return 3;
                case NetworkInterfaceType.Ethernet:
                    return 2;
                case NetworkInterfaceType.GigabitEthernet:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Rejects null, loopback and the IPv4 any-address 0.0.0.0. Other IPv4 and IPv6 gateways
        /// are accepted.
        /// </summary>
        static bool IsValidGateway(IPAddress ip)
        {
            if (ip == null) return false;
            if (IPAddress.IsLoopback(ip)) return false;
            if (ip.Equals(IPAddress.Any)) return false;
            return ip.AddressFamily == AddressFamily.InterNetwork ||
                   ip.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// Either test succeeding counts as reachable, so a gateway that drops ICMP still passes
        /// when the adapter's configuration looks valid. Exceptions count as unreachable.
        /// </summary>
        static bool CanReachGateway(IPAddress gateway, NetworkInterface adapter)
        {
            try
            {
                // Method 1: ICMP ping
                if (TryQuickPing(gateway))
                {
                    return true;
                }

                // Method 2: Check if adapter has other valid network indicators
                if (HasValidNetworkConfiguration(adapter))
                {
                    return true;
                }

                Log.WriteLogFile($"++++++++++ Gateway {gateway} appears unreachable");
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("++++++++++ Gateway test error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A single echo with a 3000 ms timeout that blocks the calling thread. Any exception, or
        /// any status other than Success, gives false.
        /// </summary>
        static bool TryQuickPing(IPAddress gateway)
        {
            try
            {
                using (var ping = new Ping())
                {
                    var reply = ping.Send(gateway, 3000);
                    return reply != null && reply.Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// First requires an IPv4 unicast address that is neither loopback nor APIPA. Adapters that
        /// look mobile or USB then pass whether or not they have DNS; all others need at least one
        /// IPv4 DNS server.
        /// </summary>
        static bool HasValidNetworkConfiguration(NetworkInterface adapter)
        {
            try
            {
                var ipProps = adapter.GetIPProperties();
                
                var validIP = ipProps.UnicastAddresses
                    .FirstOrDefault(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork && 
                                           !IPAddress.IsLoopback(addr.Address) &&
                                           !IsApipa(addr.Address));

                if (validIP == null)
                {
                    Log.WriteLogFile($"Adapter {adapter.Name} has no valid IP address");
                    return false;
                }

                Log.WriteLogFile($"Adapter {adapter.Name} has valid IP: {validIP.Address}");

                var dnsServers = ipProps.DnsAddresses.Where(dns => dns.AddressFamily == AddressFamily.InterNetwork).ToList();
                bool hasDns = dnsServers.Any();
                
                Log.WriteLogFile($"Adapter {adapter.Name} has DNS servers: {hasDns}");

                // For mobile/USB adapters, be more lenient
                if (IsLikelyMobileOrUsbAdapter(adapter))
                {
                    Log.WriteLogFile($"Adapter {adapter.Name} appears to be mobile/USB - assuming gateway reachable with valid config");
                    return true;
                }

                return hasDns;
             }
            catch (Exception ex)
            {
                Log.WriteLogFile("Network config check error: " + ex.Message);
                return false;
            }
        }

        static bool IsApipa(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            return bytes[0] == 169 && bytes[1] == 254;
        }

		/// <summary>
		/// Case-insensitive substring matching on the name and description. Wi-Fi adapters whose
		/// name or description contains "wireless" or one of these chip vendor names also match, as
		/// do PPP and SLIP types.
		/// </summary>
		static bool IsLikelyMobileOrUsbAdapter(NetworkInterface adapter)
        {
            string name = adapter.Name?.ToLower() ?? "";
            string description = adapter.Description?.ToLower() ?? "";
            
            return name.Contains("mobile") || name.Contains("usb") || name.Contains("wireless") ||
                   description.Contains("mobile") || description.Contains("usb") || description.Contains("wireless") ||
                   description.Contains("qualcomm") || description.Contains("broadcom") || description.Contains("realtek") ||
                   adapter.NetworkInterfaceType == NetworkInterfaceType.Ppp ||
                   adapter.NetworkInterfaceType == NetworkInterfaceType.Slip;
        }

        /// <summary>
        /// Removes the system-event subscriptions, then cancels and disposes the pending delay, so
        /// no new evaluation is scheduled by those events afterwards.
        /// </summary>
        public void Dispose()
        {
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
            NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            if (_debounceCts != null)
            {
                _debounceCts.Cancel();
                _debounceCts.Dispose();
            }
        }

        /// <summary>
        /// Each call adds the handler again, so calling this twice handles every status change
        /// twice. Call it once.
        /// </summary>
        public void LaunchInternetNetWorkMonitor()
        {
            InternetStatusChanged += OnInternetStatusChanged;
        }

        /// <summary>
        /// Runs on the thread that raised the event. It either shows the banner, or removes it and
        /// schedules a websocket check. In both cases it then notifies the ConnectAttendedUser view
        /// last.
        /// </summary>
        private void OnInternetStatusChanged(NetworkDiagnostics info)
        {
            Log.WriteLogFile(info.ToString());

            if (info.ShouldShowNetworkBanner())
            {
                // The banner is shown only when there is neither network connectivity nor DNS nor
                // internet by the network list. A DNS-only failure takes the else branch and
                // clears the banner.
                DisplayOrRemoveNoInternetBanner(false, true);
                Log.WriteLogFile("##### Displaying NoInternet Banner - No network connectivity");
            }
            else
            {
                DisplayOrRemoveNoInternetBanner(true, true);
                
                // These branches only log; the removal above has already run for both cases.
                if (info.InternetAvailable)
                {
                    Log.WriteLogFile("##### Removed NoInternet Banner - Full internet available");
                }
                else if (info.HasNetworkConnectivity && !info.CanResolveDns)
                {
                    Log.WriteLogFile("##### Not showing NoInternet Banner - Network available but DNS issues");
                }

                // Uses the shared debouncer with a 30000 ms delay. The flag and websocket state
                // are read when the action runs, not when it was scheduled.
                WebsocketdebounceTimer.Debounce(
                    30000,
                    (parm) =>
                    {
                        if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            // Need to check that previous websocket was disposed before launching - This may have happened because of network issues
                            if (CalvaBexMainUI.GetInstance.webSockForHostList == null)
                            {
                                CalvaBexMainUI.GetInstance.LaunchWebSocketThread("OnInternetStatusChanged");
                            }
                            else if (!CalvaBexMainUI.GetInstance.webSockForHostList.isConnected)
                            {
                                CalvaBexMainUI.GetInstance.LaunchWebSocketThread("OnInternetStatusChanged");
                            }
                            else
                            {
                                Log.WriteLogFile("######### Websocket already connected - OnInternetStatusChanged - no need to relaunch");
                            }
                        }
                    },
                    null);
            }

            NotifyConnectAttendedUserOfStatusChange(info);
        }

        /// <summary>
        /// Marshals synchronously to the UI thread. It does nothing when there is no WPF
        /// application, or when the loaded content is not a ConnectAttendedUser.
        /// </summary>
        private void NotifyConnectAttendedUserOfStatusChange(NetworkDiagnostics info)
        {
            try
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (CalvaBexMainUI.GetInstance.LoadConnectAttendeUserXaml?.Content is ConnectAttendedUser connectAttendedUser)
                    {
                        connectAttendedUser.HandleInternetStatusChanged(info);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NotifyConnectAttendedUserOfStatusChange [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// networkStatus false means show the warning and true means remove it. When the Login flag
        /// is not "true", only the network error window is handled, and only on removal.
        /// isOnInternetChange lets the full-screen NoInternetConnection control replace the loading
        /// panel, and later be swapped back.
        /// </summary>
        private void DisplayOrRemoveNoInternetBanner(bool networkStatus, bool isOnInternetChange = false)
        {
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                if (!networkStatus)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // The full-screen control is shown only while the loading panel is visible
                        // and no other user control is up. Otherwise the upper banner is used, and
                        // it is only re-shown when it is not already visible.
                        if (isOnInternetChange && CalvaBexMainUI.GetInstance.ComputerLoadingPanel.Visibility == System.Windows.Visibility.Visible)
                        {
                            if (CalvaBexMainUI.GetInstance.GetCurrentVisibleUserControl() == UserControlTypes.NoUserControl)
                            {
                                CalvaBexMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoInternetConnection, null);
                                Log.WriteLogFile("##### Displayed NoInternet Connection");
                            }
                        }
                        else
                        {
                            if (CalvaBexMainUI.GetInstance.GetCurrentVisibleUpperBanner() != BannerTypes.NoInternet)
                            {
                                CalvaBexMainUI.GetInstance.DisplayUpperBanner(BannerTypes.NoInternet);
                            }
                            Log.WriteLogFile("##### Displayed NoInternet Banner");
                        }
                    });
                }
                else
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // Swaps back to the background control only when the no-internet control
                        // is the one showing. The banner is cleared and the free-trial grid shown
                        // in every case.
                        if (isOnInternetChange && CalvaBexMainUI.GetInstance.GetCurrentVisibleUserControl() == UserControlTypes.NoInternetConnection)
                        {
                            CalvaBexMainUI.GetInstance.DisplayUserControl(CalvaBexMainUI.GetInstance.MainWindowBackgroundControl, null);
                                Log.WriteLogFile("##### Removed NoInternet Connection");
                        }
                        CalvaBexMainUI.GetInstance.DisplayUpperBanner(BannerTypes.NoBanner);
                        CalvaBexMainUI.GetInstance.ShowFreeTrialGrid();
                        Log.WriteLogFile("##### Removed NoInternet Banner");
                            
                        // When the error window is open: if it is not the current parent window,
                        // every tracked popup except the main window is closed, the list is
                        // cleared and the main window's opacity is restored. Otherwise the error
                        // window is closed directly.
                        if (CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj != null && CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible)
                        {
                            var parentWindow = CalvaBexMainUI.GetInstance.GetCurrentParrentWindow();

                            if (parentWindow != CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj)
                            {
                                foreach (var parentwindow in CalvaBexMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList)
                                {
                                    if (parentwindow != CalvaBexMainUI.GetInstance)
                                    {
                                        parentwindow.Close();
                                    }
                                }
                                CalvaBexMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Clear();
                                CalvaBexMainUI.GetInstance.Opacity = 1;
                            }
                            else
                            {
                                CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                                parentWindow.Opacity = 1;
                            }

                            Log.WriteLogFile("NetWorkErrorWindow closed since network up");
                        }
                    });
                }
            }
            else
            {
                // The IsVisible read is marshalled to the dispatcher because WPF properties belong
                // to the UI thread. With no application, the null result is not equal to true, so
                // nothing happens.
                if (networkStatus && CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj != null && System.Windows.Application.Current?.Dispatcher.Invoke(() => CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible) == true)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        var parentWindow = CalvaBexMainUI.GetInstance.GetCurrentParrentWindow();

                        if (parentWindow != CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj)
                        {
                            foreach (var parentwindow in CalvaBexMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList)
                            {
                                if (parentwindow != CalvaBexMainUI.GetInstance)
                                {
                                    parentwindow.Close();
                                }
                            }
                            CalvaBexMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Clear();
                            CalvaBexMainUI.GetInstance.Opacity = 1;
                        }
                        else
                        {
                            CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                            parentWindow.Opacity = 1;
                        }
                    });

                    Log.WriteLogFile("NetWorkErrorWindow closed since network up - not logged in case");
                }
            }
        }

        /// <summary>
        /// Blocking. When there is no internet it creates the error window if needed, makes a
        /// visible parent its owner and centres it for the web launcher. It shows the window
        /// through ShowDialogExtention, then clears the shared reference once that call returns,
        /// and returns false. When there is internet it closes a visible error window, restores the
        /// parent's opacity and returns true.
        /// </summary>
        public bool ShowNetWorkErrorWindow()
        {
            NetworkDiagnostics info = EvaluateNetwork();
            bool isInternetConnectedByNLM = info.InternetAvailable;
            if (!isInternetConnectedByNLM && IsInternetConnectedByNLM())
            {
                isInternetConnectedByNLM = true;
            }

            if (!isInternetConnectedByNLM)
            {
                if (CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj == null)
                {
                    CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj = new NetWorkErrorWindow();
                }

                var parentWindow = CalvaBexMainUI.GetInstance.GetCurrentParrentWindow();
                if (parentWindow != null && parentWindow.IsVisible)
                {
                    CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj.Owner = parentWindow;
                }

                if (ProductInfo.IsWebLauncher == true)
                {
                    CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }

                CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj.ShowDialogExtention();
                CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj = null;
                isInternetConnectedByNLM = false;
            }
            else
            {
                if (CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj != null && CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible)
                {
                    CalvaBexMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                    CalvaBexMainUI.GetInstance.GetCurrentParrentWindow().Opacity = 1;
                    Log.WriteLogFile("NetWorkErrorWindow closed since network up");
                }

                isInternetConnectedByNLM = true;
            }

            return isInternetConnectedByNLM;
        }

        /// <summary>
        /// Can only show the warning, never remove it. Because isOnInternetChange is false it
        /// always uses the upper banner rather than the full-screen control, and with the Login
        /// flag not "true" it does nothing.
        /// </summary>
        public void UpdateNetworkBanner()
        {
            NetworkDiagnostics info = EvaluateNetwork();
            bool isInternetConnectedByNLM = info.InternetAvailable;
            if (!isInternetConnectedByNLM && IsInternetConnectedByNLM())
            {
                isInternetConnectedByNLM = true;
            }

            if (!isInternetConnectedByNLM)
            {
                DisplayOrRemoveNoInternetBanner(isInternetConnectedByNLM);
            }
        }

        /// <summary>
        /// Same probe and fallback as EvaluateNow, but with no UI work. It neither updates
        /// _lastState nor raises InternetStatusChanged.
        /// </summary>
        public bool IsInternetAvailable()
        {
            NetworkDiagnostics info = EvaluateNetwork();

            bool isInternetConnectedByNLM = info.InternetAvailable;
            if (!isInternetConnectedByNLM && IsInternetConnectedByNLM())
            {
                isInternetConnectedByNLM = true;
            }
            return isInternetConnectedByNLM;
        }    
    }

    /// <summary>
    /// Mutable result of one evaluation. EvaluateNow may set InternetAvailable to true after the
    /// probe.
    /// </summary>
    public sealed class NetworkDiagnostics
    {
        public bool InternetAvailable { get; set; }
        public string AdapterName { get; set; }
        public NetworkInterfaceType AdapterType { get; set; }
        public IPAddress Gateway { get; set; }
        public List<IPAddress> DnsServers { get; set; }
        
        public bool HasNetworkConnectivity { get; set; }
        public bool CanResolveDns { get; set; }

        /// <summary>
        /// AdapterName, Gateway and DnsServers stay null, and AdapterType keeps the enum's default
        /// value.
        /// </summary>
        public static NetworkDiagnostics NoInternet()
        {
            return new NetworkDiagnostics
            {
                InternetAvailable = false,
                HasNetworkConnectivity = false,
                CanResolveDns = false
            };
        }

        /// <summary>
        /// Returns true only when there is neither network connectivity nor DNS and the network
        /// list reports no internet either; the result from NoInternet() is the main case.
        /// </summary>
        public bool ShouldShowNetworkBanner()
        {
            // Traces: a partial probe, with connectivity but no DNS, gives false. NoInternet with
            // the NetworkList reporting no internet gives true. NoInternet with the NetworkList
            // reporting internet has InternetAvailable set by EvaluateNow and gives false.
            if (HasNetworkConnectivity && !CanResolveDns)
            {
                return false;
            }
            else if (!InternetAvailable && !HasNetworkConnectivity && !CanResolveDns)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            // A null DnsServers list prints as empty brackets, and a null Gateway or AdapterName
            // prints as empty text.
            return $"Internet={InternetAvailable}, NetworkConn={HasNetworkConnectivity}, DNSResolve={CanResolveDns}, Adapter={AdapterName}, Type={AdapterType}, Gateway={Gateway}, DNS=[{(DnsServers == null ? string.Empty : string.Join(",", DnsServers))}]";
        }
    }
}
