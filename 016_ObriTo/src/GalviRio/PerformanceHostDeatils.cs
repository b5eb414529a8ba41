/*
 * Holds the server address, UDP and feature switches, a lock flag, and deployment, session and
 * caller details for one host connection. Each property is set and read on its own, with no
 * validation or links between them.
 */
namespace GalviRio
{
    public class PerformanceHostDetails
    {
        // performance parameters
        public string serverUrl { get; set; }
        public string serverLatency { get; set; }
        public bool enableUDP { get; set; }
        /// <summary>
        /// This is a plain int, and no unit or range is enforced here.
        /// </summary>
        public int udpSwitchingDelay { get; set; }

        public bool enableFT { get; set; }
        public bool enableBHS { get; set; }
        public bool enableChat { get; set; }
        public bool enableClipboard { get; set; }
        public bool enableBlockInput { get; set; }
        public bool enableTakeScreenshot { get; set; }
        public bool enableWhiteboard { get; set; }
        public bool enableRecording { get; set; }
        public bool enableRestart { get; set; }

        public bool enableRemoteSound { get; set; }

        // security
        public bool lockOnSessionEnd { get; set; }

        public string deploymentId { get; set; }
        public string policyUniqueId { get; set; }

        public string sessionKey { get; set; }
        /// <summary>
        /// Stays 0 until it is assigned.
        /// </summary>
        public long connectionId { get; set; }
        public string hostPublicIp { get; set; }
        public string hostVersion { get; set; }
        /// <summary>
        /// This defaults to true, while every other bool here starts false until it is set.
        /// </summary>
        public bool useSSL { get; set; } = true;
        public string from_machine_id { get; set; }
        public string from_username { get; set; }
        public string proxyIndex { get; set; }
    }
}
