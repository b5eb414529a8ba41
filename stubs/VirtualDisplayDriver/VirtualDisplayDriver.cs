// Stand-in for the virtual display driver, a device that is not in this tree. It installs no
// driver: it keeps the state that the viewer service asks for and reports each call as done, so
// that the service's virtual-monitor handshake runs.
namespace VirtualDisplayDriver
{
    public static class VirtualDisplayDriver
    {
        /// <summary>
        /// The name under which the stand-in reports its display device.
        /// </summary>
        private const string DEVICE_NAME = @"\\.\DISPLAY_VIRTUAL1";

        private static bool IsInstalled;

        private static bool IsMonitorAppRunning;

        public static bool Install(out string deviceName)
        {
            IsInstalled = true;
            deviceName = DEVICE_NAME;
            return true;
        }

        public static bool Uninstall()
        {
            IsInstalled = false;
            IsMonitorAppRunning = false;
            return true;
        }

        /// <summary>
        /// Starts or stops the app that keeps the virtual monitors; it runs only while the driver
        /// is installed.
        /// </summary>
        public static bool RunMonitorApp(bool run)
        {
            IsMonitorAppRunning = run && IsInstalled;
            return IsMonitorAppRunning == run;
        }
    }
}
