/*
 * Tracks network availability for the whole program through one shared instance.
 * LaunchNetWorkMonitor stores the window and subscribes to the system's availability event, which
 * then keeps IsInternetAvailable current and shows the window's notice only when the network goes
 * away.
 */
using System.Net.NetworkInformation;

namespace ObbeZa
{
    /// <summary>
    /// Whether this machine has a network, kept current from the system's availability events;
    /// when it drops, the window shows its no-internet notice.
    /// </summary>
    public class NetworkMonitor
    {
        private static readonly NetworkMonitor instance = new NetworkMonitor();
        private FileTransferMainUI window;

        public static NetworkMonitor GetInstance
        {
            get { return instance; }
        }

        /// <summary>
        /// Read once when the shared instance is created, then refreshed on launch and by each
        /// availability event.
        /// </summary>
        public bool IsInternetAvailable { get; private set; } = NetworkInterface.GetIsNetworkAvailable();

        public void LaunchNetWorkMonitor(FileTransferMainUI mainWindow)
        {
            window = mainWindow;
            // Removing the handler before adding it keeps a second launch from attaching it twice,
            // which would log and notify twice per change.
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            IsInternetAvailable = NetworkInterface.GetIsNetworkAvailable();
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            IsInternetAvailable = e.IsAvailable;
            RPCFTLog.WriteLogFile("Network available : " + e.IsAvailable);
            // The event can arrive off the UI thread, so the notice is queued to the window's
            // dispatcher; regaining the network only updates the flag.
            if (!e.IsAvailable && window != null)
                window.Dispatcher.BeginInvoke(new System.Action(() => window.ShowNoInternetGridForDuration()));
        }
    }
}
