/*
 * Builds a connect request that asks a remote host to start a file-transfer or classic session,
 * then sends it. SendMessageToHost first tries, on a LAN, to marshal a HostDiscovery struct into
 * raw bytes and send it as one UDP datagram to port 5960 on the host. If the struct cannot be
 * built or the send throws, it falls back to a JSON "MESSAGE_TO" payload sent through
 * RemotePCMainUI.SendBroadCastMessage. SendSessionMessageToHost sends only the JSON classic
 * payload. Which payload fields get filled depends on version checks that compare the host's OS
 * code and product version with per-OS minimums, and progress is recorded as per-machine keys in
 * the shared configuration ini file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GalviRio
{
    public class FilleTransferMessageTo
    {
        /// <summary>
        /// A sendToCount of 0 marks an ordinary request; any other value changes conntype and adds
        /// a suffix to viewer_u_desc in the TCP payload. On a LAN, MessageToViaSuitePipeForFT is
        /// written and the method returns only when the datagram was handed to the socket; every
        /// other outcome continues to the TCP path.
        /// </summary>
        public void SendMessageToHost(RemoteHostModel hostItem, bool isLanConnection, int sendToCount)
        {
            string hostMachineID = hostItem.MachineID;
            if (isLanConnection)
            {
                bool isLanSuccess = false;
                byte[] bytesToStream = GetViewerPayLoadForLAN(hostItem);
                if (bytesToStream != null)
                {
                    // This flag is written before the send, so it is set even when the send then
                    // fails and the TCP path runs.
                    ConfigurationIniFile.GetInstance.Write("MessageToViaSuiteForFT", "1", hostMachineID);
                    isLanSuccess = SendLanStructToHostService(bytesToStream, hostItem.HostIPAddress);
                }
                if (isLanSuccess)
                {
                    ConfigurationIniFile.GetInstance.Write("MessageToViaSuitePipeForFT", "1", hostMachineID);
                    return;
                }
                else isLanConnection = false;
            }

            // Reached when not on a LAN or when the LAN attempt failed. An empty payload, which is
            // what the builder returns after an exception, means nothing is sent and no flag is
            // written.
            string viewerPayLoad = GetViewerPayLoadForTCP(hostItem, sendToCount);
            if (!string.IsNullOrEmpty(viewerPayLoad))
            {
                RemotePCMainUI.GetInstance.SendBroadCastMessage(viewerPayLoad, false);
                ConfigurationIniFile.GetInstance.Write("MessageToViaSuiteForFT", "1", hostMachineID);
            }
        }

        /// <summary>
        /// Unlike SendMessageToHost, this has no LAN attempt and writes no ini flag; it only logs
        /// after sending.
        /// </summary>
        public void SendSessionMessageToHost(RemoteHostModel hostItem)
        {
            string viewerPayLoad = GetClassicViewerPayLoadForTCP(hostItem);
            if (!string.IsNullOrEmpty(viewerPayLoad))
            {
                RemotePCMainUI.GetInstance.SendBroadCastMessage(viewerPayLoad, false);
                Log.WriteLogFile("Payload sent");
            }
        }

        #region Connection With TCP

        /// <summary>
        /// Any exception, including a malformed host version that System.Version cannot parse in
        /// the checks below, leaves the result as an empty string, which callers treat as "do not
        /// send".
        /// </summary>
        private string GetViewerPayLoadForTCP(RemoteHostModel hostItem, int sendToCount)
        {
            string payLoadData = string.Empty;
            try
            {

                FTMessageTO msgTo = new FTMessageTO
                {
                    message_type = "MESSAGE_TO",
                    to_machine_id = hostItem.MachineID,
                    to_username = hostItem.UserName
                };
                // Building the details also looks up the proxy and writes it to the ini as a side
                // effect.
                FTMessageToDetails msgToDetails = GetViewerPayLoadMessageDetails(hostItem, sendToCount);
                msgTo.message_details = msgToDetails;

                payLoadData = JsonConvert.SerializeObject(msgTo);
                Log.WriteLogFile("FT Payload prepared for : " + hostItem.MachineID);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ GetViewerPayLoadForTCP : " + ex.ToString());
            }
            return payLoadData;
        }

        /// <summary>
        /// Fills the file-transfer details in three tiers by host capability: unicode-capable hosts
        /// get every address field plus unicode and viewer_u_desc, allow/deny-capable hosts get
        /// allow_deny and usually the address fields, and older hosts get the address fields only.
        /// Fields that are never set keep their empty-string defaults.
        /// </summary>
        private FTMessageToDetails GetViewerPayLoadMessageDetails(RemoteHostModel hostItem, int sendToCount)
        {
            FTMessageToDetails msgToDetails = new FTMessageToDetails();

            string bestProxy = GetBestProxyToConnect(hostItem.MachineID);
            // The chosen proxy is saved per machine ID, so it can be read back later under
            // MessageToViaSuiteForFTBestProxy.
            ConfigurationIniFile.GetInstance.Write("MessageToViaSuiteForFTBestProxy", bestProxy, hostItem.MachineID);

            string hostDesc = hostItem.HostName;
            // For example, sendToCount 0 gives conntype "2" and the plain viewer ID, while
            // sendToCount 3 gives conntype "13" and a viewer_u_desc ending in "_ST3".
            string connectionType = sendToCount == 0 ? "2" : "13";
            string emailID = RemotePCMainUI.GetInstance.GetLoggedInUserName();
            string viewerPlan = ConfigurationIniFile.GetInstance.Read("plan_desc", emailID);
            if (!string.IsNullOrEmpty(viewerPlan))
            {
                // Lowercasing makes the "enterprise" comparison below case-insensitive; a null
                // plan stays null and simply fails that comparison.
                viewerPlan = viewerPlan.ToLower();
            }
            string localipaddress = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
            string username = emailID;
            string firstName = RemotePCMainUI.GetInstance.GetLoggedInFirstName();
            string localIP = GetLocalIPAddress();
            string reconnect = "0";
            string unicode = "0";
            // For OS code 1 this also parses hostOSVersion, so a missing or non-numeric OS version
            // throws here and empties the whole payload.
            bool isUnicodeSupported = VersionCheckForUnicodeSupport(hostItem.HostOS, hostItem.Version, hostItem.HostOSVersion);
            string viewerUDesc = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string hostOSUser = hostItem.HostOSUser;
            string hostOSPass = hostItem.HostOSPass;

            // Many-to-one support takes priority, giving "2". Plain unicode support gives "1", and
            // otherwise the value stays "0". The value is only copied into the message in the
            // unicode-supported branch below.
            if (VersionCheckForManyToOne(hostItem.HostOS, hostItem.Version, hostItem.HostOSVersion))
            {
                unicode = "2";
            }
            else if (isUnicodeSupported) unicode = "1";

            // Null credentials become empty strings, so the emptiness check below works and the
            // JSON carries "" instead of null.
            if (hostOSUser == null) { hostOSUser = string.Empty; }
            if (hostOSPass == null) { hostOSPass = string.Empty; }

            if (!string.IsNullOrEmpty(hostOSUser))
            {
                hostOSUser = RemotePCMainUI.GetInstance.GetDomainName(hostOSUser);
            }

            msgToDetails.type = "connect";
            msgToDetails.hostdesc = hostDesc;
            msgToDetails.conntype = connectionType;
            msgToDetails.vproxy = bestProxy;
            msgToDetails.hostOsname = hostOSUser;
            msgToDetails.hostOspass = hostOSPass;
            msgToDetails.reconnect = reconnect;

            // The order of these checks matters: a host that passes the unicode check never
            // reaches the allow/deny branch, even though it may also pass that check.
            if (isUnicodeSupported)
            {
                msgToDetails.allow_deny = "1";
                msgToDetails.localip = localIP;
                msgToDetails.ip = localipaddress;
                msgToDetails.emailid = username;
                msgToDetails.unicode = unicode;
                msgToDetails.viewer_u_desc = sendToCount == 0 ? viewerUDesc : viewerUDesc + "_ST" + sendToCount.ToString();
            }
            else if (VersionCheckForAllowDeny(hostItem.HostOS, hostItem.Version))
            {
                msgToDetails.allow_deny = "1";
                // Every OS except code 2 gets the address fields here. OS code 2 gets them only
                // when its version passes VersionCheckForSessionId (7.6.31 or later); otherwise
                // only allow_deny is set.
                if (hostItem.HostOS != 2 || VersionCheckForSessionId(hostItem.HostOS, hostItem.Version))
                {
                    msgToDetails.localip = localIP;
                    msgToDetails.ip = localipaddress;
                    msgToDetails.emailid = username;
                }
            }
            else
            {
                msgToDetails.localip = localIP;
                msgToDetails.ip = localipaddress;
                msgToDetails.emailid = username;
            }
            // The first name is sent only for the enterprise plan; for any other plan it stays
            // empty.
            if (viewerPlan == "enterprise")
            {
                msgToDetails.firstname = firstName;
            }
            // Only OS code 1 gets an explicit "0" here; every other OS leaves use_old_websocket
            // empty.
            if (hostItem.HostOS == 1) msgToDetails.use_old_websocket = "0";

            return msgToDetails;
        }

        #endregion
        #region Connection With LAN

        /// <summary>
        /// Returns null on any exception, which makes SendMessageToHost skip the LAN send and go
        /// straight to TCP.
        /// </summary>
        private byte[] GetViewerPayLoadForLAN(RemoteHostModel hostItem)
        {
            try
            {
                HostDiscovery lanStruct = GetFTLanStruct(hostItem);
                return Serialize(lanStruct);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ GetViewerPayLoadForLAN : " + ex.ToString());
            }
            return null;
        }


        /// <summary>
        /// A true result only means SendTo did not throw: UDP gives no acknowledgement, so the host
        /// may still not have received the datagram. A null or malformed hostIP makes
        /// IPAddress.Parse throw, which leads to false.
        /// </summary>
        private bool SendLanStructToHostService(byte[] arrayToSend, string hostIP)
        {
            try
            {
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                Socket SenderSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
                if (SenderSocket != null)
                {
                    // Binding to IPAddress.Any with port 0 lets the OS choose the local interface
                    // and an ephemeral source port.
                    SenderSocket.Bind((EndPoint)ep);
                    IPEndPoint epR = new IPEndPoint(IPAddress.Parse(hostIP), 5960);
                    SenderSocket.SendTo(arrayToSend, (EndPoint)epR);
                    Log.WriteLogFile("Lan Struct Sent To Host Service : " + hostIP);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendLanStructToHostService : " + ex.ToString());
            }
            Log.WriteLogFile("Lan Struct Sent To Host Service Failed : " + hostIP);
            return false;
        }

        /// <summary>
        /// Winsock htonl converts a 32-bit value from host to network byte order. On a
        /// little-endian machine, a port of 25100 (0x620C) becomes an int whose bytes in memory
        /// read 00 00 62 0C.
        /// </summary>
        [DllImport("ws2_32.dll", SetLastError = true)]
        static extern int htonl(int hostLong);

        /// <summary>
        /// Fills the binary LAN request. m_port carries a free local TCP port in network byte
        /// order, and optional fields are set only when the matching version check passes;
        /// otherwise they keep the struct's default values.
        /// </summary>
        private HostDiscovery GetFTLanStruct(RemoteHostModel hostItem)
        {
            HostDiscovery hostStruct = new HostDiscovery();

            // The port is picked from the 25100–27099 range and stored in the ini under the
            // machine ID. A value of 0 here means no free port was found.
            int freePort = GetOpenPort();
            ConfigurationIniFile.GetInstance.Write("MessageToViaSuiteForFTFreePort", freePort.ToString(), hostItem.MachineID);

            string firstName = RemotePCMainUI.GetInstance.GetLoggedInFirstName();
            string emailID = RemotePCMainUI.GetInstance.GetLoggedInUserName();
            string viewerToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
            string displayId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string localIP = GetLocalIPAddress();

            string hostOSUser = hostItem.HostOSUser;
            string hostOSPass = hostItem.HostOSPass;

            if (hostOSUser == null) { hostOSUser = string.Empty; }
            if (hostOSPass == null) { hostOSPass = string.Empty; }

            if (!string.IsNullOrEmpty(hostOSUser))
            {
                hostOSUser = RemotePCMainUI.GetInstance.GetDomainName(hostOSUser);
            }

            hostStruct.m_hostDesc = hostItem.MachineID;
            // The host IP field is deliberately sent empty; the destination address is supplied to
            // the socket separately.
            hostStruct.m_hostIP = string.Empty;
            hostStruct.m_msgType = 1;
            hostStruct.m_userName = hostItem.UserName;
            hostStruct.m_port = htonl(freePort);
            hostStruct.m_ViewerType = 2;
            hostStruct.m_firstName = firstName;
            hostStruct.m_hostOsname = hostOSUser;
            hostStruct.m_hostOspass = hostOSPass;
            hostStruct.m_reconnect = 0;
            hostStruct.m_WinAutoLogin = 0;

            // Unlike the TCP payload, the allow/deny flag is always written, as 1 or 0.
            if (VersionCheckForAllowDeny(hostItem.HostOS, hostItem.Version))
            {
                hostStruct.m_allowDenySupport = 1;
            }
            else
            {
                hostStruct.m_allowDenySupport = 0;
            }
            if (VersionCheckForSessionId(hostItem.HostOS, hostItem.Version))
            {
                hostStruct.m_LocalIP = localIP;
                hostStruct.m_EmailID = emailID;
            }
            // With LAN validation support, the host's user name goes into m_proxyTopic and the
            // viewer token read from the ini goes into m_viewerToken.
            if (VersionCheckForLanValidation(hostItem.HostOS, hostItem.Version))
            {
                hostStruct.m_proxyTopic = hostItem.UserName;
                hostStruct.m_viewerToken = viewerToken;
            }
            if (VersionCheckForManyToOne(hostItem.HostOS, hostItem.Version, hostItem.HostOSVersion))
            {
                hostStruct.m_viewer_u_desc = displayId;
            }
            return hostStruct;
        }

        /// <summary>
        /// The loop overwrites myIP on each match, so the result is the last IPv4 address in the
        /// DNS list. It is empty when there is no IPv4 address or when the lookup throws.
        /// </summary>
        private string GetLocalIPAddress()
        {
            string myIP = string.Empty;
            try
            {
                IPAddress[] hostIPs = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                foreach (IPAddress ip in hostIPs)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        myIP = ip.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception while fetching local ip address: " + ex.ToString());
            }
            return myIP;
        }

        /// <summary>
        /// Proxy lookup order: the HostBestProxy1 key, then HostBestProxy, then the fixed fallback
        /// host. Any trailing ":port" is stripped from a stored value, and a non-empty "proxyurl"
        /// setting overrides the result. For example, a stored "host:443" becomes "host"; because
        /// the index must be above 0, a value that starts with ':' is not cut.
        /// </summary>
        private string GetBestProxyToConnect(string hostMachineID)
        {
            // Because connectionMode is fixed at 1, the first key read is always "HostBestProxy1".
            int connectionMode = 1;
            string bestproxy = ConfigurationIniFile.GetInstance.Read("HostBestProxy" + connectionMode, hostMachineID);
            if (string.IsNullOrEmpty(bestproxy))
            {
                bestproxy = ConfigurationIniFile.GetInstance.Read("HostBestProxy", hostMachineID);
            }
            int index = bestproxy.LastIndexOf(":");
            if (index > 0)
            {
                bestproxy = bestproxy.Substring(0, index);
            }
            if (string.IsNullOrEmpty(bestproxy))
            {
                bestproxy = "relay1.example";
            }

            string urlHardCoded = ConfigurationIniFile.GetInstance.Read("proxyurl", "General Settings");
            if (!string.IsNullOrEmpty(urlHardCoded))
            {
                bestproxy = urlHardCoded;
                Log.WriteLogFile(hostMachineID + " Using hardcoded best proxy : " + bestproxy);

            }
            return bestproxy;
        }

        /// <summary>
        /// Scans ports 25100 to 27099 in ascending order and returns the first one that no active
        /// TCP listener is using. It returns 0 when all of them are taken. UDP sockets and outgoing
        /// connections are not checked.
        /// </summary>
        private int GetOpenPort()
        {
            int minPort = 25100;
            int maxPort = 27100;

            System.Collections.Generic.List<int> portArray = new System.Collections.Generic.List<int>();

            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] endPoints = properties.GetActiveTcpListeners().Select(p => p).ToArray();
            portArray = endPoints.Select(p => p.Port).ToList();


            int port = 0;
            for (int unusedPort = minPort; unusedPort < maxPort; unusedPort++)
            {
                if (!portArray.Contains(unusedPort))
                {
                    port = unusedPort;
                    break;
                }
            }
            return port;
        }

        /// <summary>
        /// Takes the first space-separated token of the command line and decodes it from Base64 as
        /// UTF-8 text. A token that is not valid Base64 throws FormatException to the caller.
        /// </summary>
        private string GetHostIPAddress(string cmdLine)
        {
            if (!string.IsNullOrEmpty(cmdLine))
            {
                string[] arguments = cmdLine.Split(' ');
                if (arguments.Length > 0)
                {
                    byte[] bytesDecodeFromBase64 = Convert.FromBase64String(arguments[0]);
                    return Encoding.UTF8.GetString(bytesDecodeFromBase64);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// For OS code 1, Windows OS versions 5.x and 6.0 are rejected first ("6.0" fails, "6.1"
        /// goes on); then the product version must be at least 7.6.49. OS code 2 needs 7.6.34 or
        /// later, codes 4 and 6 always pass, and any other code fails. System.Version compares each
        /// part numerically, so 7.6.5 counts as lower than 7.6.49.
        /// </summary>
        private bool VersionCheckForUnicodeSupport(int hostOS, string hostVersion, string hostOSVersion)
        {
            if (hostOS == 1)
            {
                string[] versionSplit = hostOSVersion.Split('.');
                if ((int.Parse(versionSplit[0]) <= 5) || (int.Parse(versionSplit[0]) == 6 && int.Parse(versionSplit[1]) <= 0))
                {
                    return false;
                }
                System.Version WindowsVersion = new System.Version("7.6.49");
                System.Version CurrentHostVersion = new System.Version(hostVersion);
                return (CurrentHostVersion.CompareTo(WindowsVersion) >= 0);
            }
            else if (hostOS == 2)
            {
                System.Version MacVersion = new System.Version("7.6.34");
                System.Version CurrentHostVersion = new System.Version(hostVersion);
                return (CurrentHostVersion.CompareTo(MacVersion) >= 0);
            }
            else if (hostOS == 4)
            {
                return true;
            }
            else if (hostOS == 6)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The default threshold of 7.6.63 applies to OS code 1 and to any code not listed. Code 2
        /// needs 7.7.10, code 6 needs 4.6.0, and code 4 needs 1.4.0. Because hostVersion is parsed
        /// before the branches, a malformed product version throws for every OS.
        /// </summary>
        private bool VersionCheckForManyToOne(int hostOS, string hostVersion, string hostOSVersion)
        {
            System.Version TargetVersion = new System.Version("7.6.63");
            System.Version CurrentHostVersion = new System.Version(hostVersion);

            if (hostOS == 1)
            {
                string[] versionSplit = hostOSVersion.Split('.');
                if ((int.Parse(versionSplit[0]) <= 5) || (int.Parse(versionSplit[0]) == 6 && int.Parse(versionSplit[1]) <= 0))
                {
                    return false;
                }
            }
            else if (hostOS == 2)
            {
                TargetVersion = new System.Version("7.7.10");
            }
            else if (hostOS == 6)
            {
                TargetVersion = new System.Version("4.6.0");
            }
            else if (hostOS == 4)
            {
                TargetVersion = new System.Version("1.4.0");
            }
            return (CurrentHostVersion.CompareTo(TargetVersion) >= 0);
        }

        /// <summary>
        /// OS code 2 needs 7.6.30 or later; every other code needs 7.6.44 or later.
        /// </summary>
        private bool VersionCheckForAllowDeny(int hostOS, string hostVersion)
        {
            System.Version TargetVersion = new System.Version("7.6.44");
            System.Version CurrentHostVersion = new System.Version(hostVersion);

            if (hostOS == 2)
            {
                TargetVersion = new System.Version("7.6.30");
            }
            return (CurrentHostVersion.CompareTo(TargetVersion) >= 0);
        }

        /// <summary>
        /// Thresholds by OS code: 4.6.0 for code 6, 7.6.31 for code 2, 1.0.5 for code 4, and 7.6.45
        /// for all others.
        /// </summary>
        private bool VersionCheckForSessionId(int hostOS, string hostVersion)
        {
            System.Version TargetVersion = new System.Version("7.6.45");
            System.Version CurrentHostVersion = new System.Version(hostVersion);

            if (hostOS == 6)
            {
                TargetVersion = new System.Version("4.6.0");
            }
            else if(hostOS == 2)
            {
                TargetVersion = new System.Version("7.6.31");
            }
            else if (hostOS == 4)
            {
                TargetVersion = new System.Version("1.0.5");
            }

            return (CurrentHostVersion.CompareTo(TargetVersion) >= 0);
        }

        /// <summary>
        /// OS code 2 needs 7.6.33 or later; every other code needs 7.6.48 or later.
        /// </summary>
        private bool VersionCheckForLanValidation(int hostOS, string hostVersion)
        {
            System.Version TargetVersion = new System.Version("7.6.48");
            System.Version CurrentHostVersion = new System.Version(hostVersion);

            if (hostOS == 2)
            {
                TargetVersion = new System.Version("7.6.33");
            }
            return (CurrentHostVersion.CompareTo(TargetVersion) >= 0);
        }

        /// <summary>
        /// Copies the object's marshalled layout into a byte array. The size comes from
        /// Marshal.SizeOf, the data goes into a temporary unmanaged buffer, and that buffer is
        /// freed after the copy. fDeleteOld is false because the freshly allocated buffer holds no
        /// earlier structure.
        /// </summary>
        private byte[] Serialize(object obj)
        {
            int rawsize = Marshal.SizeOf(obj);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(obj, buffer, false);
            byte[] rawdatas = new byte[rawsize];
            Marshal.Copy(buffer, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }

        #endregion
        #region Classic Connection

        /// <summary>
        /// Same envelope as the file-transfer path but with the classic details. It returns an
        /// empty string on any exception, so SendSessionMessageToHost sends nothing.
        /// </summary>
        private string GetClassicViewerPayLoadForTCP(RemoteHostModel hostItem)
        {
            string payLoadData = string.Empty;
            try
            {
                ClassicConnectionMsgTo msgTo = new ClassicConnectionMsgTo
                {
                    message_type = "MESSAGE_TO",
                    to_machine_id = hostItem.MachineID,
                    to_username = hostItem.UserName
                };
                ClassicConnectionMessageDetails msgToDetails = GetClassicViewerPayLoadMessageDetails(hostItem);
                msgTo.message_details = msgToDetails;

                payLoadData = JsonConvert.SerializeObject(msgTo);
                Log.WriteLogFile("Classic Connection Payload prepared for : " + hostItem.MachineID);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Classic Connection : E @ GetViewerPayLoadForTCP : " + ex.ToString());
            }
            return payLoadData;
        }

        /// <summary>
        /// Fills the classic-session details. Most fields are fixed constants; the rest come from
        /// the ini, the logged-in user, the host model, and the scheduler when the host item is a
        /// scheduler entry.
        /// </summary>
        private ClassicConnectionMessageDetails GetClassicViewerPayLoadMessageDetails(RemoteHostModel hostItem)
        {
            ClassicConnectionMessageDetails msgToDetails = new ClassicConnectionMessageDetails();

            string hostDesc = hostItem.HostName;
            // When IsSpecialCharacter reports true for the host name, it is sent Base64-encoded
            // (UTF-8) instead of as plain text.
            if (UnicodeConversionUtility.GetInstance.IsSpecialCharacter(hostDesc))
            {
                hostDesc = Base64Encode(hostDesc);
            }
            string viewerUDesc = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string viewerVer = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            string encoding = ConfigurationIniFile.GetInstance.Read("H265Supported ", "General Settings");
            string emailID = RemotePCMainUI.GetInstance.GetLoggedInUserName();
            string localipaddress = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
            string firstName = RemotePCMainUI.GetInstance.GetLoggedInFirstName();
            string viewerAT = ConfigurationIniFile.GetInstance.Read(emailID, "AT");
            // viewer_topicid and pref are complementary. When the host's user name equals the
            // stored AT value, the topic is empty and pref is "1"; otherwise the topic carries the
            // AT value and pref is "0".
            string viewerAT64 = hostItem.UserName != viewerAT ? viewerAT : string.Empty;
            string bestProxy = GetBestProxyToConnect(hostItem.MachineID);
            string pref = hostItem.UserName == viewerAT ? "1" : "0";
            string plan = ConfigurationIniFile.GetInstance.Read("plan_desc", emailID);
            string printSwitch = "1";
            // Printing is turned off only for a sub-user whose remote_print setting is exactly
            // "0".
            if (RemotePCMainUI.GetInstance.ObjUt.SubUser && ConfigurationIniFile.GetInstance.Read("remote_print", emailID) == "0")
            {
                printSwitch = "0";
            }
            string hostOSUser = hostItem.HostOSUser;
            string hostOSPass = hostItem.HostOSPass;

            if (hostOSUser == null) { hostOSUser = string.Empty; }
            if (hostOSPass == null) { hostOSPass = string.Empty; }

            if (!string.IsNullOrEmpty(hostOSUser))
            {
                hostOSUser = RemotePCMainUI.GetInstance.GetDomainName(hostOSUser);
            }

            string resolution = ConfigurationIniFile.GetInstance.Read("RemoteResolution", hostItem.MachineID);

            // The encoder is "2" only for OS code 4 with iHostVersion 119 or higher and an OS
            // version that reads at least 29 once its dots are removed. For example, "2.9" becomes
            // 29 and gives "2", "2.8" becomes 28 and stays "1", and an unparsable value becomes 0
            // and stays "1".
            string encoder = "1";
            if (hostItem.HostOS == 4 && hostItem.iHostVersion >= 119)
            {
                int result = 0;
                int.TryParse(hostItem.HostOSVersion.Replace(".", ""), out result);
                if (result >= 29)
                {
                    encoder = "2";
                }
            }

            // allow_deny is "0" when ObjUt.User is true and "1" otherwise.
            string allowDenySwitch = RemotePCMainUI.GetInstance.ObjUt.User ? "0" : "1";
            string displayLangSwitch = "1";
            if (VersionCheckForSessionManyToOne(hostItem.HostOS, hostItem.Version, hostItem.HostOSVersion))
            {
                displayLangSwitch = "2";
            }
            string lstTimeStamp = string.Empty;
            string lutTimeStamp = string.Empty;
            // The timestamps are filled through ref parameters only for scheduler items; for other
            // items both stay empty.
            if (hostItem.IsSchedulerItem)
            {
                SchedulerListOperations.GetInstance.GetSchedulerDetailsForCodecMsgTo(hostItem, ref lutTimeStamp, ref lstTimeStamp);
            }

            msgToDetails.type = "connect";
            msgToDetails.hostdesc = hostDesc;
            msgToDetails.conntype = "0";
            msgToDetails.viewer_u_desc = viewerUDesc;
            msgToDetails.ver = viewerVer;
            msgToDetails.enc = encoding;
            msgToDetails.emailid = emailID;
            msgToDetails.ip = localipaddress;
            msgToDetails.issoundenabled = "0";
            msgToDetails.viewer_username = string.Empty;
            msgToDetails.firstname = firstName;
            msgToDetails.viewer_topicid = viewerAT64;
            msgToDetails.pno = "2";
            msgToDetails.vproxy = bestProxy;
            msgToDetails.pref = pref;
            msgToDetails.rscp = "1";
            msgToDetails.icon = "2";
            msgToDetails.dnd = "1";
            msgToDetails.blk = "1";
            msgToDetails.pri = printSwitch;
            msgToDetails.hostOsname = hostOSUser;
            msgToDetails.hostOspass = hostOSPass;
            msgToDetails.res = resolution;
            msgToDetails.icp = "4";
            msgToDetails.video_fmt = encoder;
            msgToDetails.allow_deny = allowDenySwitch;
            msgToDetails.reconnect = "0";
            msgToDetails.WinL = "1";
            msgToDetails.unicode = displayLangSwitch;
            msgToDetails.RDP = "1";
            msgToDetails.lut = lutTimeStamp;
            msgToDetails.lst = lstTimeStamp;
            return msgToDetails;
        }

        /// <summary>
        /// Encodes the text as UTF-8 and then as Base64, returning an empty string for null or
        /// empty input. For example, "é" becomes the bytes C3 A9, which encode to "w6k=".
        /// </summary>
        public string Base64Encode(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Uses the same thresholds and OS-version rule as VersionCheckForManyToOne, but is public
        /// and drives the unicode field of the classic payload.
        /// </summary>
        public bool VersionCheckForSessionManyToOne(int hostOS, string hostVersion, string hostOSVersion)
        {
            System.Version TargetVersion = new System.Version("7.6.63");
            System.Version CurrentHostVersion = new System.Version(hostVersion);

            if (hostOS == 1)
            {
                string[] versionSplit = hostOSVersion.Split('.');
                if ((int.Parse(versionSplit[0]) <= 5) || (int.Parse(versionSplit[0]) == 6 && int.Parse(versionSplit[1]) <= 0))
                {
                    return false;
                }
            }
            else if (hostOS == 2)
            {
                TargetVersion = new System.Version("7.7.10");
            }
            else if (hostOS == 6)
            {
                TargetVersion = new System.Version("4.6.0");
            }
            else if (hostOS == 4)
            {
                TargetVersion = new System.Version("1.4.0");
            }
            return (CurrentHostVersion.CompareTo(TargetVersion) >= 0);
        }
        #endregion
    }
}
