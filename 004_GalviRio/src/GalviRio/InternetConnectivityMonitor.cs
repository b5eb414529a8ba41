/*
 * Decides whether this machine has working internet, announces changes to the user interface and
 * triggers websocket reconnects. OS network-change events and construction all go through
 * ScheduleEvaluation, which waits 5 s after the latest event before calling EvaluateNow.
 * EvaluateNow combines an adapter, gateway and DNS probe (EvaluateNetwork) with the Windows
 * Network List Manager answer, and raises InternetStatusChanged only when the result differs from
 * the last one raised. OnInternetStatusChanged, subscribed through LaunchInternetNetWorkMonitor,
 * shows or removes the no-internet banner, closes network error windows and notifies the
 * attended-user view. Resume from sleep takes a separate path with a jittered websocket reconnect.
 */
using GalviRio.NETWORKLIST;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using CoreDispatcher = System.Windows.Threading.Dispatcher;
namespace GalviRio
{
    /// Monitors internet connectivity changes with debounce, single source of diagnostics.
    public sealed class InternetConnectivityMonitor : IDisposable
    {
        // fields        
        private CancellationTokenSource _debounceCts;
        /// <summary>
        /// Snapshot from the last raised InternetStatusChanged; EvaluateNow compares new results
        /// against it, and null means nothing has been raised yet.
        /// </summary>
        private NetworkDiagnostics _lastState;
        /// <summary>
        /// Guards creation, replacement and cancellation of _debounceCts, which both the network
        /// event handlers and the power handler touch from different threads.
        /// </summary>
        private readonly object _sync = new object();
        private static InternetConnectivityMonitor instance = null;
        private static object _lockObject = new object();
        /// <summary>
        /// Delays the websocket relaunch that OnInternetStatusChanged queues once the banner is
        /// removed.
        /// </summary>
        private NonUIDebounceDispatcher WebsocketdebounceTimer = new NonUIDebounceDispatcher(); // 30 seconds delay on calling websocket on Internet connected

        // construction
        private InternetConnectivityMonitor()
        {
            // Availability and address changes share one handler, so any burst of adapter events
            // collapses into one delayed evaluation.
            NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
            NetworkChange.NetworkAddressChanged += OnNetworkChanged;
            // Resume and suspend are handled in OnPowerModeChanged rather than through the
            // debounced evaluation.
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            // Trigger an initial evaluation.
            ScheduleEvaluation();
        }
        // request API for InternetConnectivityMonitor for InternetStatusChanged and sync
        public static InternetConnectivityMonitor GetInstance
        {
            get
            {
                // Double-checked creation: the unlocked test skips the lock once the instance
                // exists, and the second test inside the lock stops two racing first callers from
                // both running the constructor and subscribing twice.
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        // Another thread may have created the instance while this one waited for
                        // the lock.
                        if (instance == null)
                        {
                            // The first access subscribes to system events and schedules the first
                            // evaluation about 5 s later.
                            instance = new InternetConnectivityMonitor();
                        }
                    }
                }
                return instance;
            }
        }

        #region Public API

        /// Occurs when internet availability changes (debounced).
        public event System.Action<NetworkDiagnostics> InternetStatusChanged;

        #endregion

        // events
        private void OnNetworkChanged(object sender, EventArgs e)
        {
            // Sender and arguments are ignored; only the timing of events matters, because every
            // call restarts the 5 s wait.
            ScheduleEvaluation();
        }

        /// <summary>
        /// Shared by every reconnect task to pick the startup delay.
        /// </summary>
        private static readonly Random _jitterRandom = new Random();

        /// <summary>
        /// Starts a fire-and-forget background task so the power-event thread is not held up by the
        /// sleep or by the websocket launch, and logs any exception instead of letting it escape.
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

                    // The websocket is launched only when the INI value Login/DesktopIconClick is
                    // exactly the string "true"; any other value, or a missing one, skips it.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    {
                        Log.WriteLogFile("######### " + source + " before launching websocket");
                        RemotePCMainUI.GetInstance.LaunchWebSocketThread(source);
                    }
                }
                catch (Exception ex) { Log.WriteLogFile("E @ TryFastWebSocketReconnect (" + source + ") [" + ex.ToString() + "]"); }
            });
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                // Only Resume does real work; Suspend is logged and every other power mode is
                // ignored.
                if (e.Mode == PowerModes.Resume)
                {
                    Log.WriteLogFile("System resumed from sleep - scheduling network evaluation and websocket reconnect");
                    lock (_sync)
                    {
                        // Cancelling here drops any evaluation still waiting from before sleep, so
                        // stale adapter state is not reported right after wake; no new evaluation
                        // is scheduled on this path, so the next one comes from the next network
                        // event.
                        _debounceCts?.Cancel();
                    }

                    // Web Launcher check
                    if (WebLauncher.IsLinkProcess)
                    {
                        // Link processes leave after cancelling the pending evaluation and never
                        // try the fast reconnect.
                        return;
                    }

                    // Only do this if not QS Mode
                    if (ProductInfo.SetupType == SetupTypeEnum.HostOnly || ProductInfo.SetupType == SetupTypeEnum.ViewerOnly || ProductInfo.SetupType == SetupTypeEnum.FullSuite)
                    {
                        // Reached only for the HostOnly, ViewerOnly and FullSuite setup types; any
                        // other setup type gets no reconnect on resume.
                        TryFastWebSocketReconnect("SystemResume");
                    }
                }
                else if (e.Mode == PowerModes.Suspend)
                {
                    // Suspend only writes a log entry; pending evaluations and subscriptions stay
                    // as they are.
                    Log.WriteLogFile("System going to sleep/suspend");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OnPowerModeChanged [" + ex.ToString() + "]");
            }
        }

        // tasks
        private void ScheduleEvaluation()
        {
            lock (_sync)
            {
                // Cancelling the previous token makes its Task.Delay finish as canceled, so its
                // continuation skips EvaluateNow. For example, events at 0 s and 2 s give a single
                // evaluation at about 7 s.
                if (_debounceCts != null)
                    _debounceCts.Cancel();

                _debounceCts = new CancellationTokenSource();
                var token = _debounceCts.Token;

                // The continuation is attached without a cancellation token so it always runs, and
                // TaskScheduler.Default keeps EvaluateNow on the thread pool rather than on
                // whatever scheduler the caller has.
                Task.Delay(5000, token).ContinueWith(t =>
                {
                    // A canceled delay means a newer event has replaced this one.
                    if (!t.IsCanceled)
                    {
                        EvaluateNow();
                    }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Immediately evaluates and raises the event, independent of the debounce.
        /// </summary>
        public void EvaluateNow()
        {
            // Runs the probes synchronously on the calling thread; with pings of up to 3 s per
            // adapter plus DNS checks, this can block for several seconds.
            var info = EvaluateNetwork();
            var status = info.InternetAvailable;
            if(status == false)
            {
                // Only InternetAvailable is overwritten with the NLM answer.
                // HasNetworkConnectivity and CanResolveDns keep the probe values, so a NoInternet
                // snapshot that NLM reports as connected still shows no connectivity and no DNS.
                status = IsInternetConnectedByNLM();
                info.InternetAvailable = status;
            }

            // Only raise when state meaningfully changed to avoid noisy events.
            if (_lastState == null ||
                info.InternetAvailable != _lastState.InternetAvailable ||
                info.AdapterName != _lastState.AdapterName
               )
            {
                // The snapshot is stored before subscribers run, so a handler that calls
                // EvaluateNow again compares against this result.
                _lastState = info;
                InternetStatusChanged?.Invoke(info);  // Internet Status Changed to invoke the LaunchInternetNetWorkMonitor next
            }
        }

        /// Evaluate physical adapter/gateway state using same TCP success criteria.
        public NetworkDiagnostics EvaluateNetwork()
        {
            try
            {
                // Wireless adapters sort first (priority 3), then wired Ethernet (2), then
                // everything else (1); the sort is stable, so adapters with the same priority keep
                // the order the OS listed them in.
                var adapters = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(IsUsableAdapter)
                    .OrderByDescending(GetAdapterPriority)
                    .ToList();

                bool foundNetworkConnectivity = false;
                NetworkDiagnostics bestNetworkInfo = null;

                foreach (var adapter in adapters)
                {
                    var props = adapter.GetIPProperties();
                    // Only the first gateway that passes IsValidGateway is tested; any further
                    // gateways on the same adapter are ignored.
                    var gateway = props.GatewayAddresses
                        .Select(g => g.Address)
                        .FirstOrDefault(IsValidGateway);

                    // CanReachGateway can pass without a ping reply when the adapter configuration
                    // looks valid, so this gate shows local configuration, not proven
                    // reachability.
                    if (gateway != null && CanReachGateway(gateway, adapter))
                    {
                        var dns = props.DnsAddresses
                            .Where(d => d.AddressFamily == AddressFamily.InterNetwork)
                            .ToList();

                        // Adapters without an IPv4 DNS server are skipped completely; they are
                        // neither returned nor kept as the fallback.
                        if (dns.Count > 0)
                        {
                            foundNetworkConnectivity = true;

                            // Store the best network info for potential fallback
                            if (bestNetworkInfo == null)
                            {
                                // Only the first adapter that gets this far becomes the fallback.
                                // It keeps InternetAvailable false, so a later DNS failure on
                                // every adapter reports network without internet.
                                bestNetworkInfo = new NetworkDiagnostics
                                {
                                    InternetAvailable = false, // Will be set correctly if DNS resolves
                                    AdapterName = adapter.Name,
                                    AdapterType = adapter.NetworkInterfaceType,
                                    Gateway = gateway,
                                    DnsServers = dns,
                                    HasNetworkConnectivity = true,
                                    CanResolveDns = false
                                };
                            }

                            // Validate DNS actually resolves usable domains
                            if (!CanResolveDns(dns))
                            {
                                Log.WriteLogFile($"++++++++++ Adapter {adapter.Name} has network connectivity but DNS cannot resolve domains. Skipping.");
                                // The next adapter is tried, and the fallback stays tied to the
                                // first adapter even when this one fails.
                                continue;
                            }

                            // The first adapter that passes both the gateway and the DNS checks
                            // wins, and no further adapters are probed.
                            return new NetworkDiagnostics
                            {
                                InternetAvailable = true, // Both gateway and DNS are working
                                AdapterName = adapter.Name,
                                AdapterType = adapter.NetworkInterfaceType,
                                Gateway = gateway,
                                DnsServers = dns,
                                HasNetworkConnectivity = true,
                                CanResolveDns = true
                            };
                        }

                    }
                }

                // If we found network connectivity but no DNS resolution, return the best connectivity info
                if (foundNetworkConnectivity && bestNetworkInfo != null)
                {
                    // Returns the fallback, which has HasNetworkConnectivity true and
                    // CanResolveDns false; ShouldShowNetworkBanner then keeps the banner hidden.
                    Log.WriteLogFile("++++++++++ Network connectivity available but DNS resolution failed on all adapters.");
                    return bestNetworkInfo;
                }

                Log.WriteLogFile("++++++++++ No network connectivity available.");
                // Also reached when there are no usable adapters at all.
                return NetworkDiagnostics.NoInternet();
            }
            catch
            {
                // Any exception from adapter enumeration or probing is reported as complete loss
                // of connectivity.
                return NetworkDiagnostics.NoInternet();
            }
        }

        /// <summary>
        /// Checks if any of the provided DNS servers can successfully resolve a domain
        /// </summary>
        private static bool CanResolveDns(List<IPAddress> dnsServers)
        {
            // Use a variable to track if any DNS server successfully resolves
            bool isResolved = false;
            // Use Parallel.ForEach to check all DNS servers in parallel
            Parallel.ForEach(dnsServers, (dnsServer, loopState) =>
            {
                try
                {
                    // Each server gets its own client, so parallel iterations share no socket
                    // state.
                    using (var udpClient = new UdpClient())
                    {
                        // Receive waits at most 200 ms, so a silent server adds about 200 ms to
                        // its own iteration and ends in the catch with a timeout.
                        udpClient.Client.ReceiveTimeout = 200; //Lower this to 200ms
                        udpClient.Connect(dnsServer, 53);

                        // Send a minimal DNS query for the root name (very basic DNS query)
                        byte[] dnsQuery = {
                        0x12, 0x34, 0x01, 0x00, 0x00, 0x01, 0x00, 0x00,
                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01
                    };

                        // The query bytes are sent unchanged; the reply is never parsed beyond its
                        // length.
                        udpClient.Send(dnsQuery, dnsQuery.Length);

                        IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
                        // Connect limits this socket to the chosen server, so replies from other
                        // hosts are not returned here.
                        byte[] response = udpClient.Receive(ref anyIP);

                        // If we got any valid response, DNS is working
                        if (response.Length >= 12)
                        {
                            // 12 bytes is the size of a DNS message header, so any reply at least
                            // that long counts as success whatever its response code.
                            isResolved = true;
                            // Stop keeps new iterations from starting; iterations already running
                            // still finish and may also set the flag, which is harmless because
                            // they only ever write true.
                            loopState.Stop(); // Stop other threads after success
                        }
                    }
                }
                catch
                {
                    // DNS server didn't respond properly to basic query
                }
            });

            // An empty list, or a list whose servers all time out or error, gives false.
            return isResolved;
        }

        /// Checks Windows Network Location Aware (network list manager) actual internet connetion state, 
        /// temporary solution to overcome the false NoInternet Monitor
        public static bool IsInternetConnectedByNLM()
        {
            try
            {
                // Creates the NLM COM object from its class id and casts it to the interop type
                // imported from the NETWORKLIST namespace.
                NetworkListManager nlm = (NetworkListManager)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));

                // Reflects the Windows own connectivity verdict, which can differ from this
                // class's probe.
                return nlm.IsConnectedToInternet;
            }
            catch
            {
                // Any failure to create or query the COM object is treated as not connected, so
                // NLM can only turn a negative probe positive when it actually answers.
                return false;
            }
        }

        #region Helpers

        private static bool IsUsableAdapter(NetworkInterface n)
        {
            // Adapters that are down, loopback or tunnel are never probed.
            return n.OperationalStatus == OperationalStatus.Up &&
                   n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                   n.NetworkInterfaceType != NetworkInterfaceType.Tunnel;
        }

        private static int GetAdapterPriority(NetworkInterface n)
        {
            // Callers sort in descending order, so a higher number is tried earlier.
            switch (n.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211:
                    return 3;
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.GigabitEthernet:
                    return 2;
                default:
                    return 1; // Allow all other adapter types including USB
            }
        }

        /// <summary>
        /// Accepts IPv4 and IPv6 gateways, although the DNS and configuration checks later look
        /// only at IPv4 addresses.
        /// </summary>
        private static bool IsValidGateway(IPAddress ip)
        {
            if (ip == null) return false;
            if (IPAddress.IsLoopback(ip)) return false;
            // Rejects the IPv4 all-zero address, which can show up as a gateway entry on adapters
            // without a real route.
            if (ip.Equals(IPAddress.Any)) return false;
            return ip.AddressFamily == AddressFamily.InterNetwork ||
                   ip.AddressFamily == AddressFamily.InterNetworkV6;
        }

        private static bool ShouldSkipPingForAdapter(NetworkInterface adapter)
        {
            // Lower-cased description keyword match plus the PPP interface type; a null
            // description counts as empty.
            var adapterDesc = adapter.Description?.ToLower() ?? "";
            return adapterDesc.Contains("mobile") ||
                   adapterDesc.Contains("hotspot") ||
                   adapterDesc.Contains("tether") ||
                   adapter.NetworkInterfaceType == NetworkInterfaceType.Ppp;
        }

        private static bool AssumeGatewayReachableForUsb(NetworkInterface adapter)
        {
            try
            {
                // For USB adapters, if they have proper IP configuration, assume gateway is reachable
                var hasValidIP = adapter.GetIPProperties().UnicastAddresses
                    .Any(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork &&
                                !IPAddress.IsLoopback(addr.Address));

                // Unlike HasValidNetworkConfiguration, link-local 169.254 addresses are accepted
                // here.
                Log.WriteLogFile($"USB adapter {adapter.Name} has valid IP config: {hasValidIP}");
                return hasValidIP;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsUsbNetworkAdapter(NetworkInterface adapter)
        {
            // Both strings are lower-cased once so every keyword test below is case-insensitive.
            var name = adapter.Name?.ToLower() ?? "";
            var desc = adapter.Description?.ToLower() ?? "";

            // Enhanced logging for debugging
            Log.WriteLogFile($"Checking USB adapter - Name: '{name}', Description: '{desc}', Type: {adapter.NetworkInterfaceType}");

            // USB adapters (including mobile hotspots)
            bool isUsbAdapter = name.Contains("usb") ||
                               desc.Contains("usb") ||
                               desc.Contains("mobile") ||
                               desc.Contains("wireless usb") ||
                               desc.Contains("tether") ||
                               desc.Contains("hotspot") ||
                               desc.Contains("dongle") ||
                               desc.Contains("realtek usb") ||
                               desc.Contains("generic mobile") ||
                               adapter.NetworkInterfaceType == NetworkInterfaceType.Ppp ||
                               adapter.NetworkInterfaceType == NetworkInterfaceType.Slip;

            // Also check for ethernet adapters with specific speeds that might be USB
            try
            {
                // Speed is in bits per second, so these values are 10 Mb/s, 100 Mb/s and 1 Gb/s.
                var speed = adapter.Speed;
                // Common USB ethernet speeds
                if ((speed == 10000000 || speed == 100000000 || speed == 1000000000) &&
                    (name.Contains("ethernet") || desc.Contains("ethernet")))
                {
                    Log.WriteLogFile($"Detected potential USB ethernet adapter based on speed: {speed}");
                    // For example, an adapter named "ethernet 2" reporting 1000000000 bit/s is
                    // classed as USB even though the keyword tests failed.
                    isUsbAdapter = true;
                }
            }
            catch
            {
                // Ignore speed check errors
            }

            Log.WriteLogFile($"USB adapter detection result: {isUsbAdapter}");
            return isUsbAdapter;
        }

        private static bool CanReachGateway(IPAddress gateway, NetworkInterface adapter)
        {
            // Any exception from either check is logged and counts as unreachable.
            try
            {
                // First try quick ping (with short timeout)
                if (TryQuickPing(gateway))
                {
                    // A ping reply settles the question and the configuration check is skipped.
                    return true;
                }

                // If ping fails but network config looks valid, assume reachable
                if (HasValidNetworkConfiguration(adapter))
                {
                    // Covers gateways that drop ICMP: an adapter with a usable IPv4 address and
                    // IPv4 DNS, or one that matches the mobile/USB keywords, is accepted even when
                    // the ping failed.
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

        private static bool TryQuickPing(IPAddress gateway)
        {
            try
            {
                using (var ping = new Ping())
                {
                    // A silent gateway blocks for up to 3 s, and this happens once per adapter
                    // during EvaluateNetwork.
                    var reply = ping.Send(gateway, 3000); // 3 second timeout
                    // Only Success counts; timeouts, unreachable replies and thrown exceptions all
                    // give false.
                    return reply != null && reply.Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }

        private static bool HasValidNetworkConfiguration(NetworkInterface adapter)
        {
            try
            {
                // Failures here, such as an adapter removed mid-check, fall to the catch and give
                // false.
                var props = adapter.GetIPProperties();

                // Check if adapter has valid IP addresses (must have at least one valid IPv4)
                var validIP = props.UnicastAddresses
                    .FirstOrDefault(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork &&
                                           !IPAddress.IsLoopback(addr.Address) &&
                                           !IsApipa(addr.Address));

                // An adapter with only link-local 169.254 addresses or only IPv6 addresses fails
                // here, whatever its type.
                if (validIP == null)
                {
                    Log.WriteLogFile($"Adapter {adapter.Name} has no valid IP address");
                    return false;
                }

                Log.WriteLogFile($"Adapter {adapter.Name} has valid IP: {validIP.Address}");

                // Check if it has DNS servers configured (requires valid IP to be meaningful)
                var hasDns = props.DnsAddresses
                    .Any(dns => dns.AddressFamily == AddressFamily.InterNetwork);

                // The DNS result is computed before the mobile/USB test but only decides the
                // outcome for adapters that fail that test.
                Log.WriteLogFile($"Adapter {adapter.Name} has DNS servers: {hasDns}");

                // For USB/mobile adapters a valid IP is enough
                if (IsLikelyMobileOrUsbAdapter(adapter))
                {
                    // For example, an adapter whose description contains "wireless" passes with a
                    // valid IPv4 address even when it has no DNS server configured.
                    Log.WriteLogFile($"Adapter {adapter.Name} appears to be mobile/USB - assuming gateway reachable with valid config");
                    return true;
                }

                // For other adapters, just require DNS servers (since we already have valid IP)
                return hasDns;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Network config check error: " + ex.Message);
                return false;
            }
        }

        // Helper to check for APIPA addresses (169.254.x.x)
        private static bool IsApipa(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return bytes[0] == 169 && bytes[1] == 254;
        }

        private static bool IsLikelyMobileOrUsbAdapter(NetworkInterface adapter)
        {
            var name = adapter.Name?.ToLower() ?? "";
            var desc = adapter.Description?.ToLower() ?? "";

            // Keyword matching on name and description, so the result follows the driver strings;
            // it is broader than IsUsbNetworkAdapter, since words such as "wireless" also match
            // built-in adapters.
            return name.Contains("mobile") ||
                   name.Contains("usb") ||
                   name.Contains("wireless") ||
                   desc.Contains("mobile") ||
                   desc.Contains("usb") ||
                   desc.Contains("wireless") ||
                   desc.Contains("qualcomm") ||
                   desc.Contains("broadcom") ||
                   desc.Contains("realtek") ||
                   adapter.NetworkInterfaceType == NetworkInterfaceType.Ppp ||
                   adapter.NetworkInterfaceType == NetworkInterfaceType.Slip;
        }

        private static bool TryBasicSocketTest(IPAddress gateway)
        {
            try
            {
                // The socket is IPv4 only, so an IPv6 gateway throws when connecting and ends in
                // the outer catch with false.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // Set shorter timeouts
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 3000);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 3000);

                    // Try to connect to common gateway ports
                    IPEndPoint endPoint = new IPEndPoint(gateway, 80); // HTTP port

                    // An asynchronous connect paired with WaitOne puts a hard 3 s limit on the
                    // attempt, which a plain blocking Connect would not have.
                    IAsyncResult result = socket.BeginConnect(endPoint, null, null);

                    // Wait for connection with timeout
                    if (result.AsyncWaitHandle.WaitOne(3000))
                    {
                        try
                        {
                            // EndConnect throws when the port refused or the connect failed, which
                            // the inner catch turns into false.
                            socket.EndConnect(result);
                            bool success = socket.Connected;
                            Log.WriteLogFile($"Basic socket test to {gateway}: {success}");
                            return success;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Socket connect completion failed: " + ex.Message);
                            return false;
                        }
                    }
                    else
                    {
                        Log.WriteLogFile($"Basic socket test to {gateway} timed out");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Basic socket test error: " + ex.Message);
                return false;
            }
        }

        /// Unsubscribe if the monitor instance is disposed.
        public void Dispose()
        {
            // Removing the same handlers that were added stops the static events from keeping this
            // instance alive and calling into it.
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
            NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            // Cancelling first means any pending delayed evaluation sees a canceled task and skips
            // EvaluateNow.
            if (_debounceCts != null)
            {
                _debounceCts.Cancel();
                _debounceCts.Dispose();
            }
        }
        #endregion

        /// to show or remove NoInternet Banner base on Internet connection state
        public void LaunchInternetNetWorkMonitor()
        {
            // Each call adds another subscription, so calling it twice runs the handler twice per
            // change. Because the event is raised only on a change, subscribing after the first
            // evaluation means nothing arrives until the status next differs.
            InternetStatusChanged += OnInternetStatusChanged;
        }

        private void OnInternetStatusChanged(NetworkDiagnostics info)
        {
            Log.WriteLogFile(info.ToString());
            // True only when the probe and NLM both failed and no adapter passed the gateway test;
            // a DNS-only failure falls to the else branch.
            if (info.ShouldShowNetworkBanner())
            {
                DisplayOrRemoveNoInternetBanner(false, true);
                Log.WriteLogFile($"##### Displaying NoInternet Banner - No network connectivity");
                // System remains connected - just show banner
            }
            else
            {
                // The removal path also runs when internet is not confirmed but an adapter has
                // network connectivity, so DNS trouble never leaves the banner up.
                DisplayOrRemoveNoInternetBanner(true, true);
                if (info.InternetAvailable)
                {
                    Log.WriteLogFile($"##### Removed NoInternet Banner - Full internet available");
                    // System remains connected - just remove banner
                }
                else if (info.HasNetworkConnectivity && !info.CanResolveDns)
                {
                    Log.WriteLogFile($"##### Not showing NoInternet Banner - Network available but DNS issues");
                    // Network is available, just DNS issue - don't show banner
                    // System remains connected
                }
                // Queued only on the removal path, with a 30000 ms delay; the INI flag is read
                // again when the action runs, not when it is queued.
                WebsocketdebounceTimer.Debounce(30000, (parm) =>
                {
                    // If Websocket closed and internet change detected then connect to websocket on internet connected
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    {
                        RemotePCMainUI.GetInstance.LaunchWebSocketThread("OnInternetStatusChanged");
                    }
                });
            }
            // to Invoke Connect Attended User Offline or Online state base on internet state
            NotifyConnectAttendedUserOfStatusChange(info);
        }

        /// <summary>
        /// To check ConnectAttendedUser.You are not connected, Check your internet and try again label content
        /// </summary>
        private void NotifyConnectAttendedUserOfStatusChange(NetworkDiagnostics info)
        {
            try
            {
                // Marshals to the WPF UI thread because the attended-user control can only be
                // touched there; with no running application nothing happens.
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    // The attended-user view is notified only when that control is currently
                    // loaded as the content.
                    if (RemotePCMainUI.GetInstance.LoadConnectAttendeUserXaml?.Content is ConnectAttendedUser connectAttendedUser)
                    {
                        connectAttendedUser.HandleInternetStatusChanged(info);
                    }
                });
            }
            catch (System.Exception ex)
            {
                Log.WriteLogFile("E @ NotifyConnectAttendedUserOfStatusChange [" + ex.ToString() + "]");
            }
        }

        private void DisplayOrRemoveNoInternetBanner(bool networkStatus, bool isOnInternetChange=false)
        {
            // With the flag set the full banner and control handling runs; otherwise only closing
            // the network error window on recovery is done.
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                // Weblauncher
                if (!networkStatus)
                {
                    // Display NoInternetConnection or NoInternetBanner
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // While the loading panel is visible the full-screen no-internet control
                        // is used, but only if no other user control is showing; otherwise nothing
                        // is displayed and only the log in the else branch is skipped.
                        if (isOnInternetChange == true && RemotePCMainUI.GetInstance.ComputerLoadingPanel.Visibility == System.Windows.Visibility.Visible)
                        {
                            // if ComputerLoading is on progress then Dispaly NoInternetConnection
                            if (RemotePCMainUI.GetInstance.GetCurrentVisibleUserControl() == UserControlTypes.NoUserControl)
                            {
                                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoInternetConnection);
                                Log.WriteLogFile("##### Displayed NoInternet Connection");
                            }
                        }
                        else
                        {
                            // Display NoInternetBanner if it is not already displayed
                            if (RemotePCMainUI.GetInstance.GetCurrentVisibleUpperBanner() != BannerTypes.NoInternet)
                            {
                                RemotePCMainUI.GetInstance.DisplayUpperBanner(BannerTypes.NoInternet);
                            }
                            Log.WriteLogFile("##### Displayed NoInternet Banner");
                        }
                    });
                }
                else
                {
                    // Display Continue to trial and removeNoInternetConnection/Removenointernetbanner
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // The background control replaces the no-internet control only when that
                        // control is the one visible, so other visible controls are left alone.
                        if (isOnInternetChange == true && RemotePCMainUI.GetInstance.GetCurrentVisibleUserControl() == UserControlTypes.NoInternetConnection)
                        {
                            // Remove NoInternetConnection if displayed
                            RemotePCMainUI.GetInstance.DisplayUserControl(RemotePCMainUI.GetInstance.MainWindowBackgroundControl);
                            Log.WriteLogFile("##### Removed NoInternet Connection");
                        }
                        // Remove NoInternetBanner if displayed
                        RemotePCMainUI.GetInstance.DisplayUpperBanner(BannerTypes.NoBanner);
                        // Runs on every recovery notification, whether or not a banner was
                        // showing.
                        RemotePCMainUI.GetInstance.ShowFreeTrialGrid();
                        Log.WriteLogFile("##### Removed NoInternet Banner");

                        // Close NetWorkErrorWindow
                        if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj != null && RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible)
                        {
                            // The window that currently counts as the parent decides whether only
                            // the error window closes or the whole popup chain does.
                            var parentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                            // When the error window is not the parent, every popup in the owner
                            // list except the main window is closed and the list is emptied, so
                            // its entries must stay valid windows until now.
                            if (parentWindow != RemotePCMainUI.GetInstance.NetWorkErrorWindowObj)
                            {
                                // If Owner/parent is different Close this
                                foreach (System.Windows.Window win in RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList)
                                {
                                    // Except the mainwindow
                                    if (win != RemotePCMainUI.GetInstance)
                                    {
                                        win.Close();
                                    }
                                }
                                // Clear the list
                                RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Clear();
                                // putting back the opacity of mainwiidow to normal
                                RemotePCMainUI.GetInstance.Opacity = 1.0;
                            }
                            else
                            {
                                // Here the error window is itself the parent, so closing it and
                                // restoring opacity ends its dimming.
                                RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                                parentWindow.Opacity = 1.0;
                            }
                            Log.WriteLogFile("NetWorkErrorWindow closed since network up");
                        }
                    });
                }
            }
            else
            {
                // Logged Until case
                if (networkStatus&& RemotePCMainUI.GetInstance.NetWorkErrorWindowObj != null &&
                    System.Windows.Application.Current?.Dispatcher.Invoke(() => RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible) == true)
                {
                    // The visibility check and the close both go through the dispatcher because
                    // the window belongs to the UI thread; they are two separate Invokes, so the
                    // window state can change between them.
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        var parentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                        if (parentWindow != RemotePCMainUI.GetInstance.NetWorkErrorWindowObj)
                        {
                            // If Owner/parent is different Close this
                            foreach (System.Windows.Window win in RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList)
                            {
                                // Except the mainwindow
                                if (win != RemotePCMainUI.GetInstance)
                                {
                                    win.Close();
                                }
                            }
                            // Clear the list
                            RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Clear();
                            // putting back the opacity of mainwiidow to normal
                            RemotePCMainUI.GetInstance.Opacity = 1.0;
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                            parentWindow.Opacity = 1.0;
                        }
                    });
                    Log.WriteLogFile("NetWorkErrorWindow closed since network up - not logged in case");
                }
            }
        }

        /// <summary>
        /// Probes synchronously, then either shows the network error window and returns false, or
        /// closes any open one and returns true; the same probe-then-NLM rule as EvaluateNow
        /// decides which.
        /// </summary>
        public Boolean ShowNetWorkErrorWindow()
        {
            var info = EvaluateNetwork();
            var status = info.InternetAvailable;
            if (status == false)
            {
                status = IsInternetConnectedByNLM();
            }

            if (!status)
            { 
                if(RemotePCMainUI.GetInstance.NetWorkErrorWindowObj== null)
                {
                    // The window is created lazily and reused if an earlier one is still
                    // referenced.
                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj = new NetWorkErrorWindow();
                }
                var parentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                // Ownership is set only for a visible parent, so a hidden or missing parent leaves
                // the window unowned.
                if (parentWindow != null && parentWindow.IsVisible)
                {
                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Owner = parentWindow;
                }

                //Set NetWorkErrorWindowObj start location
                if (WebLauncher.IsLinkProcess)
                {
                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.ShowDialogExtention();
                // The reference is cleared after the dialog call returns, so the next offline
                // check builds a new window.
                RemotePCMainUI.GetInstance.NetWorkErrorWindowObj = null;
                status = false;
            } else {
                if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj != null && RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible)
                {
                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                    RemotePCMainUI.GetInstance.GetCurrentParrentWindow().Opacity = 1.0;
                    Log.WriteLogFile("NetWorkErrorWindow closed since network up");
                }
                status = true;
            }
            return status;
        }

        /// <summary>
        /// to show or hide NoInternet banner
        /// </summary>
        public void UpdateNetworkBanner()
        {
            // Uses the same probe-then-NLM rule as EvaluateNow but never raises
            // InternetStatusChanged and does not touch _lastState.
            var info = EvaluateNetwork();
            var status = info.InternetAvailable;
            if (status == false)
            {
                status = IsInternetConnectedByNLM();
            }
            // Only the offline case acts, so this method can show the banner but never removes it;
            // removal is left to OnInternetStatusChanged.
            if (!status)
            {
                DisplayOrRemoveNoInternetBanner(status); // to show or hide NoInternet banner
            }          
        }

        /// <summary>
        /// Gives the same verdict EvaluateNow would, without raising the event or updating
        /// _lastState.
        /// </summary>
        public Boolean IsInternetAvailable()
        {
            var info = EvaluateNetwork();
            var status = info.InternetAvailable;
            if (status == false)
            {
                status = IsInternetConnectedByNLM();
            }
            // True when either the probe or NLM reports internet.
            return status;
        }
    }

    #region logging and diagnostics model

    /// <summary>
    /// Snapshot of current network and DNS status.
    /// </summary>
    public sealed class NetworkDiagnostics
    {
        /// <summary>
        /// True when an adapter passed both the gateway and DNS checks, or when EvaluateNow or a
        /// caller applied the NLM fallback.
        /// </summary>
        public bool InternetAvailable { get; set; }
        /// <summary>
        /// Null in the NoInternet snapshot; EvaluateNow compares it with the previous snapshot, so
        /// switching adapters raises an event even when availability stays the same.
        /// </summary>
        public string AdapterName { get; set; }
        public NetworkInterfaceType AdapterType { get; set; }
        /// <summary>
        /// The first valid gateway on the chosen adapter; it can be IPv6 even though the DNS list
        /// is IPv4 only.
        /// </summary>
        public IPAddress Gateway { get; set; }
        /// <summary>
        /// IPv4 DNS servers of the chosen adapter; null in the NoInternet snapshot.
        /// </summary>
        public List<IPAddress> DnsServers { get; set; }
        /// <summary>
        /// True once an adapter passed the gateway test and has IPv4 DNS, even if resolution then
        /// failed.
        /// </summary>
        public bool HasNetworkConnectivity { get; set; }
        public bool CanResolveDns { get; set; }

        /// <summary>
        /// Builds a fresh instance on each call, so callers can change the returned object, as
        /// EvaluateNow does, without affecting later snapshots.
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
        /// Determine if we should show "NoInternet" banner based on the diagnostics
        /// </summary>
        public bool ShouldShowNetworkBanner()
        {
            // Show banner only if NO network connectivity at all
            // If network available but DNS issues, it's likely home network/router DNS issue, not internet
            if (HasNetworkConnectivity && !CanResolveDns)
            {
                // EvaluateNetwork never sets CanResolveDns without HasNetworkConnectivity, so in
                // practice this returns true exactly when HasNetworkConnectivity and
                // InternetAvailable (the NLM fallback) are both false.
                return false; // Don't show banner - not a real internet issue
            }
            else if (!InternetAvailable && !HasNetworkConnectivity && !CanResolveDns)
            {
                // For example, NoInternet() with NLM also false gives true here; after NLM sets
                // InternetAvailable true, the same snapshot gives false.
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null DNS list prints as empty brackets, and a null adapter name or gateway prints as
        /// empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Internet={0}, NetworkConn={1}, DNSResolve={2}, Adapter={3}, Type={4}, Gateway={5}, DNS=[{6}]",
                InternetAvailable,
                HasNetworkConnectivity,
                CanResolveDns,
                AdapterName,
                AdapterType,
                Gateway,
                DnsServers == null ? string.Empty : string.Join(",", DnsServers)
            );
        }
    }

    #endregion
}
