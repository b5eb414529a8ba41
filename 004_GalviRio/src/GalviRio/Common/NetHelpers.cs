/*
 * Turns IPv4 addresses into 32-bit numbers, so a CIDR range check becomes one mask and compare,
 * and declares the performance host's settings shapes and the codec engine's command-line options.
 * IPSubnet masks its network once when built; Contains masks each candidate the same way and
 * compares the two. The settings classes are merged into settings.json by PerformanceHostJson, so
 * their property names are the file's keys.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace GalviRio
{
    /// <summary>An IPv4 address or CIDR range ("10.0.0.0/8"); Contains tells whether an address lies in it.</summary>
    public class IPSubnet
    {
        readonly uint network;
        readonly uint mask;

        public IPSubnet(string subnet)
        {
            string[] parts = (subnet ?? string.Empty).Trim().Split('/');
            // A missing or non-numeric prefix means 32, a single address; other prefixes are
            // clamped, so "/40" acts as /32 and "/-3" as /0, which contains every IPv4 address.
            int bits = parts.Length > 1 && int.TryParse(parts[1], out int b) ? Math.Max(0, Math.Min(32, b)) : 32;
            // Zero is handled apart because C# uses only the low five bits of a uint shift count,
            // so uint.MaxValue << 32 would stay all ones. For /8 the shift is 24, giving
            // 0xFF000000.
            mask = bits == 0 ? 0u : uint.MaxValue << (32 - bits);
            network = ToUInt(parts[0]) & mask;
        }

        public bool Contains(string address)
        {
            // Unparsable text and IPv6 addresses return false rather than throwing.
            return IPAddress.TryParse((address ?? string.Empty).Trim(), out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetwork
                && (ToUInt(ip.ToString()) & mask) == network;
        }

        static uint ToUInt(string address)
        {
            // Invalid or IPv6 text gives 0, the same value as 0.0.0.0.
            if (!IPAddress.TryParse(address, out IPAddress ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                return 0;
            byte[] b = ip.GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }
    }

    // The performance host's settings file (settings.json), written through PerformanceHostJson.

    public class PerformanceHostLogin
    {
        public string MachineID { get; set; }
        public bool HostConfigured { get; set; }
        public bool Login { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
        public string Broker { get; set; }
        public bool EnablePersonalKey { get; set; }
        public string PersonalKey { get; set; }
        public bool EnableWindowsAuth { get; set; }
        public bool RemoveWallpaper { get; set; }
        public bool showAccessDetails { get; set; }
    }

    /// <summary>
    /// Shares HostConfigured, EnablePersonalKey, PersonalKey and Token with the login shape, so
    /// whichever object is merged last sets those keys in the file.
    /// </summary>
    public class PerformanceHostConfigure
    {
        public bool HostConfigured { get; set; }
        public bool EnablePersonalKey { get; set; }
        public string PersonalKey { get; set; }
        public string Token { get; set; }
    }

    public class PerformanceHostUserType
    {
        public bool EnableFileTransfer { get; set; }
        public bool EnableRestart { get; set; }
    }

    public class PerformanceHostComputerSettings : DeployementSettings
    {
    }

    /// <summary>
    /// The member name itself is written as the JSON key, so renaming it renames the key in
    /// settings.json.
    /// </summary>
    public enum PerformanceHostPreference { AllowWindowsLogin }

    /// <summary>
    /// The codec engine's command line, one "--name=value" per property (RemotePCMainUI builds
    /// and parses it by reflection over these properties).
    /// </summary>
    public class PerformanceConnectionCommandLineArgs
    {
        /// <summary>
        /// The option names come from these property names, so renaming one changes what the codec
        /// engine receives. Many options are ints rather than bools.
        /// </summary>
        public string appMode { get; set; }
        public string url { get; set; }
        public string userName { get; set; }
        public string machineId { get; set; }
        public string machineDesc { get; set; }
        public string token { get; set; }
        public string hostIP { get; set; }
        public string tokenOwner { get; set; }
        public string sessionKey { get; set; }
        public string remoteVersion { get; set; }
        public string viewerName { get; set; }
        public string deploymentId { get; set; }
        public string policyId { get; set; }
        public string recordingPath { get; set; }
        public string encryptKeySelectMode { get; set; }
        public string enableScheduledAccess { get; set; }
        public string enableBHSBRIScheduledAccess { get; set; }
        public string scheduledStartTime { get; set; }
        public string scheduledEndTime { get; set; }
        public string sessionDisconnectOnSheduleEnd { get; set; }
        public string notifyUserBeforeSessionEnd { get; set; }
        public string eventPrefix { get; set; }
        public string proxyIndex { get; set; }
        public string sessionQualityMode { get; set; }
        public string webLauncher { get; set; }
        public int enableConsole { get; set; }
        public int useSSL { get; set; }
        public int enableUDP { get; set; }
        public int enableClipboard { get; set; }
        public int udpSwitchingDelay { get; set; }
        public int enableFileTransfer { get; set; }
        public int enableUniversalClipboard { get; set; }
        public int enableRemotePrint { get; set; }
        public int parentProcessId { get; set; }
        public int enableChat { get; set; }
        public int enableWhiteboard { get; set; }
        public int enableRecording { get; set; }
        public int enableBHS { get; set; }
        public int enableTakeScreenshot { get; set; }
        public int enableBlockRemoteInput { get; set; }
        public int enableRestart { get; set; }
        public int inactivityTimeout { get; set; }
        public int enableAutoLogin { get; set; }
        public int enableRemoteSound { get; set; }
        public int enableLockOnSessionEnd { get; set; }
        public int enableAutoRecording { get; set; }
        public int attendedAccess { get; set; }
        public int enableClassicFT { get; set; }
        public int enableClassicWhiteboard { get; set; }
        public int uiProcessId { get; set; }
        public int viewOnlyMode { get; set; }
        public int stopPauseSessionRecording { get; set; }
        public int sendKeyCombinations { get; set; }
        public int showPartnerCursor { get; set; }
        public long connectionId { get; set; }
        public uint hardwareStatus { get; set; }
    }
}
