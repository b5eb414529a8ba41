using Microsoft.Win32;
using Newtonsoft.Json;
using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Forms = System.Windows.Forms;

namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Looks up an attended host by session code over the broker websocket, saves its details
        /// in settings and starts the viewer with encrypted arguments. Blocks the calling thread
        /// until a host_details message is handled or a connection cannot be made. The result is
        /// always an empty string, so callers learn the outcome only from the UI changes and the
        /// saved settings.
        /// </summary>
        public string GetInstantID(string hostUsername, string viewerToken, string Broker_server, Thread OTAThread = null)
        {
            string retValue = string.Empty;
            bool isComplete = false;
            int iRetryCount = 0;
            string viewerLoginToken = viewerToken;

            // Outer loop: each pass opens a fresh websocket. A pass repeats only when connecting
            // fails (up to 20 retries) or when the inner read loop asks for a reconnect.
            while (true)
            {
                bool retryConnection = false;
                string hostUsername_reduced = hostUsername;
                string hostUsername_email = hostUsername;
                string retryWebsockServer = Broker_server;

                // With no broker passed in, the broker saved in settings is used, then the
                // built-in first broker.
                if (String.IsNullOrEmpty(Broker_server))
                {
                    retryWebsockServer = ini.Read("WB", "Broker");

                    if (string.IsNullOrEmpty(retryWebsockServer))
                    {
                        retryWebsockServer = "broker1.example"; //defaulting to first broker server in case of main broker failure
                    }
                }
                else
                {
                    retryWebsockServer = Broker_server;
                }

                // Second fallback in case the passed broker value becomes empty on a later pass.
                if (String.IsNullOrEmpty(retryWebsockServer))
                {
                    retryWebsockServer = "broker1.example"; //defaulting to first broker server in case of main broker failure
                }

                // The machine id gets the "_att" suffix so the broker can tell this attended
                // lookup apart from the machine's other connections. The gzip_output=yes flag asks
                // the broker to compress its replies.
                string wsurl = "wss://" + retryWebsockServer + "/proxy/remotehosts?username=" + hostUsername_reduced
                       + "&action=connect&token=" + viewerLoginToken + "&machine_id=" + ini.Read("ID", "General Settings").Trim() + "_att" + "&gzip_output=yes";
          
                // The token is masked in the log. The mask only matches when the token sits
                // between "&token=" and the next "&", which is always true for the URL built
                // above.
                RPCSuiteLog.WriteLogFile("Creating WebsockBroker Instant  [" + wsurl.Replace("&token=" + viewerLoginToken + "&", "&token=***&") + "]");
                try
                {
                    // An earlier socket is closed and dropped before a new one is made, so only
                    // one instant socket is ever open at a time.
                    if (webSockForInstant != null)
                    {
                        if (webSockForInstant.isConnected == true)
                        {
                            webSockForInstant.CloseConnection();
                        }
                        webSockForInstant = null;
                    }
                    string proxytype = string.Empty;
                    string proxyip = string.Empty;
                    string proxyport = string.Empty;
                    string username = string.Empty;
                    string password = string.Empty;
                    string proxy = string.Empty;
                    string proxy_type = ini.Read("proxytype", "Proxy Settings");
                    if (proxy_type == "1" || proxy_type == "2")
                    {
                        proxyip = ini.Read("proxyip", "Proxy Settings");
                        proxyport = ini.Read("proxyport", "Proxy Settings");
                        username = ini.Read("username", "Proxy Settings");
                        password = ini.Read("password", "Proxy Settings");
                        if (!string.IsNullOrEmpty(proxyip))
                            proxy = "http://" + proxyip + ":" + proxyport;
                    }
                   webSockForInstant = new WebSocketClient.RPCWebSocketClient(wsurl, proxy, username, password);
                    // A failed connect waits 500 ms and retries. iRetryCount reaches 21 on the
                    // 21st failure, so there are 20 retries, about 10 s of waiting, before giving
                    // up with an empty result.
                    if (webSockForInstant != null && webSockForInstant.isConnected == false)
                    {
                        iRetryCount = iRetryCount + 1;
                        if (iRetryCount < 21)
                        {
                            Thread.Sleep(500);
                            continue;
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Instant Websocket creation failed");
                            return retValue;
                        }
                    }
                }
                catch (Exception err)
                {
                    // An exception while building the socket is logged and counted as a failed
                    // connect, so it is retried the same way before giving up.
                    RPCSuiteLog.WriteLogFile("E @ GetInstantID [" + err.ToString() + "]");
                    iRetryCount = iRetryCount + 1;
                    if (iRetryCount < 21)
                    {
                        Thread.Sleep(500);
                        continue;
                    }
                    return retValue;
                }
                RPCSuiteLog.WriteLogFile("WebsockBroker Created Instant");
                // The retry counter is reset so a later reconnect after a dropped connection gets
                // its own full set of attempts.
                iRetryCount = 0;
                // isComplete is set once a host_details message is handled. Otherwise this loop
                // ends only through one of the breaks below, or a return when the host is unusable.
                // After an incremental message is handled, it goes back to reading.
                while (!isComplete)
                {
                    string comingOutput = string.Empty;
                    try
                    {
                        // A failed read leaves comingOutput empty. The JSON parse below then fails
                        // and is logged, and the loop reads again.
                        comingOutput = webSockForInstant.RecieveDataAsString();
                    }
                    catch (Exception err)
                    {
                        RPCSuiteLog.WriteLogFile("Ex @ WebsockBroker RecieveDataAsString [" + err.ToString() + "]");
                    }

                    RPCSuiteLog.WriteLogFile("WebsockBroker Instant [" + comingOutput + "]");
                    // A null read is treated as empty text so the string checks below cannot
                    // throw.
                    if (comingOutput == null)
                        comingOutput = string.Empty;
                    else if (comingOutput == "ConnectionClosed")
                    {
                        RPCSuiteLog.WriteLogFile(comingOutput);
                        retryConnection = true;
                        break;
                    }
                    else if (comingOutput == "Ping Failed...")
                    {
                        RPCSuiteLog.WriteLogFile(comingOutput);
                        webSockForInstant.CloseConnection();
                        webSockForInstant = null;
                        retryConnection = true;
                        break;
                    }
                    else if (comingOutput.Contains("\"desc\":\"invalid token\"") || comingOutput.Contains("\"desc\":\"invalid value passed for token\""))
                    {
                        RPCSuiteLog.WriteLogFile(comingOutput);
                        webSockForInstant.CloseConnection();
                        webSockForInstant = null;
                        viewerLoginToken = ini.Read("HostAT", "RegSettings Instant");
                        retryConnection = true;
                        break;
                    }
                    else if (comingOutput.ToLower().Contains("\"error\""))
                    {
                        RPCSuiteLog.WriteLogFile("Received error in broker: wait" + comingOutput);
                        webSockForInstant.CloseConnection();
                        webSockForInstant = null;
                        retryConnection = true;
                        break;
                    }


                    try
                    {
                        JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                        // The length limit is raised so large host lists are not rejected by the
                        // serializer's default maximum.
                        jsSerializer.MaxJsonLength = Int32.MaxValue;
                        // The untyped parse is used only to read "type" and to find host_details.
                        // The full reply is parsed again below with Json.NET into OTARoot. A reply
                        // that is not a JSON object leaves hostListResult null, and the foreach
                        // then throws into the outer catch.
                        ICollection hostListResult = jsSerializer.DeserializeObject(comingOutput) as ICollection;
                        object responseObj = new object();
                        string commandType = string.Empty;
                        object hostDetails = null;
                        
                        foreach (KeyValuePair<string, object> kvp in hostListResult)
                        {
                            if (kvp.Key.ToLower() == "type")
                            {
                                commandType = kvp.Value.ToString();
                            }
                            else if (kvp.Key.ToLower() == "host_details")
                            {
                                hostDetails = kvp.Value;
                            }
                        }
                        if (!String.IsNullOrEmpty(commandType))
                        {
                            switch (commandType.ToLower())
                            {
                                case "host_details":
                                    // A reply with an empty host_details array means the code
                                    // matched no host. Only a non-empty reply goes on to launch
                                    // the viewer.
                                    if (!comingOutput.Contains("host_details\":[]")
                                        && !String.IsNullOrEmpty(comingOutput.Trim()))
                                    {
                                        OTARoot hostListRootObject = JsonConvert.DeserializeObject<OTARoot>(comingOutput);
                                        string host_name = string.Empty;
                                        string host_mac = string.Empty;
                                        string hostIP = string.Empty;
                                        string attBrokerOTA = string.Empty;
                                        string GatewayOTA = string.Empty;
                                        string host_proxy = string.Empty;
                                        string host_commnets = string.Empty;
                                        string host_version = string.Empty;
                                        string host_state = string.Empty;
                                        string host_os_version = string.Empty;
                                        string host_os = string.Empty;
                                        string hostActiveScript = string.Empty;

                                        // Only the first host in the list is used. Any further
                                        // entries in the reply are ignored.
                                        host_name = hostListRootObject.host_details[0].host_name;
                                        host_mac = hostListRootObject.host_details[0].machine_id;
                                        hostIP = hostListRootObject.host_details[0].host_ip;
                                        attBrokerOTA = hostListRootObject.host_details[0].flag2;
                                        GatewayOTA = hostListRootObject.host_details[0].flag5;
                                        host_proxy = string.Empty;
                                        host_proxy = hostListRootObject.host_details[0].proxy;
                                        host_commnets = hostListRootObject.host_details[0].comments;
                                        host_version = hostListRootObject.host_details[0].version;
                                        host_state = hostListRootObject.host_details[0].host_status;
                                        host_os_version = hostListRootObject.host_details[0].host_os_version;
                                        host_os = hostListRootObject.host_details[0].host_os;
                                        string hostActiveAccountType = hostListRootObject.host_details[0].flag3;
                                        // Settings are saved per host: this key is stored under
                                        // the host name's section, and the others under the
                                        // machine id's section. They are written before the state
                                        // checks, so they are saved even for an offline or busy
                                        // host.
                                        ini.Write("Connected_Instant_HostMACID", host_mac, host_name);
                                        ini.Write("HostIP", hostIP, host_mac);
                                        ini.Write("HostUserName", hostUsername, host_mac);
                                        ini.Write("HostOSDetails", host_os_version, host_mac);
                                        // The state, version, public address and proxies that the session-code connect reads back.
                                        ini.Write("HostVersion", host_version, host_mac);
                                        ini.Write("HostStatus", host_state, host_mac);
                                        ini.Write("HostPublicIP", attBrokerOTA, host_mac);
                                        ini.Write("HostBestProxyList", host_proxy, host_mac);
                                        // State "0" means offline. The error is shown here and
                                        // again at line 248, and the second message replaces
                                        // "session code is invalid". The second check returns, so
                                        // the arguments are not built and the viewer is not
                                        // started.
                                        if (host_state == "0")
                                        {
                                            RPCSuiteLog.WriteLogFile(hostUsername + "- Recived as offline");
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Forms.MethodInvoker(() => { ErrorText.Text = "The session code is invalid."; ErrorText.Visibility = System.Windows.Visibility.Visible; ShowInstantSessionButtonPanel(); Mouse.OverrideCursor = Cursors.Arrow; if (OTAThread != null && OTAThread.IsAlive == true) { OTAThread.Abort(); } }));
                                        }
                                        // State "2" means in session. A viewer counts as already
                                        // connected when its window title minus the last 11
                                        // characters equals the host name. For example, "PC-42"
                                        // plus an 11-character suffix matches "PC-42". Titles
                                        // shorter than 11 characters are skipped.
                                        if (host_state == "2")
                                        {
                                            RPCSuiteLog.WriteLogFile(hostUsername + "- Recived as Insession");
                                            string[] coreviewerList = Array.ConvertAll(Process.GetProcessesByName("RPCCoreViewer"), p => p.MainWindowTitle);
                                            foreach (string coreviewWndTitle in coreviewerList)
                                            {
                                                if (coreviewWndTitle != null && coreviewWndTitle.Length >= 11)
                                                {
                                                    if (coreviewWndTitle.Substring(0, coreviewWndTitle.Length - 11) == host_name)
                                                    {
                                                        RPCSuiteLog.WriteLogFile("System is in In-Session state. Aborting Instant Connection");
                                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Forms.MethodInvoker(() => { ErrorText.Visibility = Visibility.Collapsed; ErrorText.Text = ObriTo.Properties.strings.Strings_ConnAlreadyRun; ErrorText.Visibility = Visibility.Visible; SessionIdBox.IsEnabled = true; SessionBtn.Visibility = Visibility.Visible; instantConnectClose.Visibility = Visibility.Visible; StartConnectStack.Visibility = Visibility.Collapsed; ConnectingMsg.Content = string.Empty; ProgessRing1.Visibility = Visibility.Collapsed; CancelInstantSessionBtn.Visibility = Visibility.Collapsed; DisableConnect.Visibility = Visibility.Collapsed; ViewerUnableToConnect.Text = string.Empty; ViewerUnableToConnect.Visibility = Visibility.Collapsed; this.Cursor = Cursors.Arrow; if (OTAThread != null && OTAThread.IsAlive == true) { OTAThread.Abort(); } }));
                                                        return retValue;
                                                    }
                                                }
                                            }
                                        }
                                        if (host_state == "0")
                                        {
                                            RPCSuiteLog.WriteLogFile("System is in offline state. Aborting Instant Connection");
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Forms.MethodInvoker(() => { ErrorText.Visibility = Visibility.Collapsed; ErrorText.Text = "The remote computer is offline at the moment"; ErrorText.Visibility = Visibility.Visible; SessionIdBox.IsEnabled = true; SessionBtn.Visibility = Visibility.Visible; instantConnectClose.Visibility = Visibility.Visible; StartConnectStack.Visibility = Visibility.Collapsed; ConnectingMsg.Content = string.Empty; ProgessRing1.Visibility = Visibility.Collapsed; CancelInstantSessionBtn.Visibility = Visibility.Collapsed; DisableConnect.Visibility = Visibility.Collapsed; this.Cursor = Cursors.Arrow; if (OTAThread != null && OTAThread.IsAlive == true) { OTAThread.Abort(); } }));
                                            return retValue;
                                        }
                                        // A missing machine id is reported to the user and stops
                                        // the launch below. A null host_mac has already been used
                                        // by the ini writes above.
                                        if (host_mac == null || host_mac == string.Empty)
                                        {
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Forms.MethodInvoker(() => { ErrorText.Visibility = Visibility.Collapsed; ErrorText.Text = "Unable to get Attended Access Host Details"; ErrorText.Visibility = Visibility.Visible; SessionIdBox.IsEnabled = true; SessionBtn.Visibility = Visibility.Visible; instantConnectClose.Visibility = Visibility.Visible; StartConnectStack.Visibility = Visibility.Collapsed; ConnectingMsg.Content = string.Empty; ProgessRing1.Visibility = Visibility.Collapsed; CancelInstantSessionBtn.Visibility = Visibility.Collapsed; DisableConnect.Visibility = Visibility.Collapsed; RPCSuiteLog.WriteLogFile("Unable to fetch macid of host. Aborting Instant Connection"); this.Cursor = Cursors.Arrow; if (OTAThread != null && OTAThread.IsAlive == true) { OTAThread.Abort(); } }));
                                            return retValue;
                                        }
                                        if (!string.IsNullOrEmpty(host_proxy))
                                        {
                                            // Proxies from the broker are stored against the
                                            // session code and the machine id for the viewer to
                                            // use.
                                            SaveBestProxy(host_proxy, storedSessionIDText, host_mac);
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("For instant access - No proxies received ");
                                        }
                                        if (string.IsNullOrEmpty(hostIP))
                                        {
                                            RPCSuiteLog.WriteLogFile("hostIP - InstantRC- so setting [1.1.1.1]");
                                            hostIP = "1.1.1.1";
                                        }
                                        if (string.IsNullOrEmpty(host_version))
                                        {
                                            host_version = App.Version;
                                            if (string.IsNullOrEmpty(host_version))
                                            {
                                                host_version = "7.5.1";
                                            }
                                        }
                                        // host_os_version is assumed not to be null here. A
                                        // missing field would throw into the outer catch before
                                        // the launch.
                                        if (string.IsNullOrEmpty(host_os_version.Trim()))
                                        {
                                            host_os_version = "0.0";
                                        }
                                        // Both branches write the same value. The flag is stored
                                        // as received.
                                        if (string.IsNullOrEmpty(GatewayOTA) || GatewayOTA == "0")
                                        {
                                            ini.Write("IsStandaredHost", GatewayOTA, host_name);
                                        }
                                        else
                                        {
                                            ini.Write("IsStandaredHost", GatewayOTA, host_name);
                                        }

                                        string addedCommand = "GO_TCP";
                                        if (!String.IsNullOrEmpty(attBrokerOTA))
                                        {
                                            string hostInstantPubIP = string.Empty;
                                            if (attBrokerOTA.Contains(":"))
                                            {
                                                hostInstantPubIP = attBrokerOTA.Substring(0, attBrokerOTA.IndexOf(':'));
                                            }
                                            else
                                            {
                                                hostInstantPubIP = attBrokerOTA;
                                            }
                                            string viewerInstantPubIP = string.Empty;
                                            viewerInstantPubIP = ini.Read("IP", "General Settings");
                                            if (!String.IsNullOrEmpty(viewerInstantPubIP) && !String.IsNullOrEmpty(hostInstantPubIP))
                                            {
                                                if (viewerInstantPubIP == hostInstantPubIP)
                                                {
                                                    addedCommand = "GO_LAN";
                                                }
                                                else
                                                {
                                                    addedCommand = "GO_TCP";
                                                }
                                                addedCommand = addedCommand + ":INSTANT";
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                                            }
                                        }

                                        RPCSuiteLog.WriteLogFile("After websocket params validation");
                                        RPCSuiteLog.WriteLogFile("Before commandline preparation");
                                        // host_os.ToString() throws when host_os is null, which
                                        // ends this message's handling before the launch.
                                        ini.Write("HostOS", host_os.ToString(), storedSessionIDText);
                                        ini.Write("HostOS", host_os.ToString(), host_mac);
                                        ini.Write("Attended", "1", host_mac);
                                        ini.Write("Attended", "1", storedSessionIDText);
                                        hostActiveScript = ini.Read("Script_hostdesc", storedSessionIDText);
                                        string viewerWebBrokerName = ini.Read("AttendedBroker", storedSessionIDText);
                                        string hostAccessToken = ini.Read("Access_token", storedSessionIDText);
                                        // In instant mode the session code is used as host user,
                                        // viewer user and viewer password. Its first four
                                        // characters act as the host password. A code shorter than
                                        // 4 characters makes Substring throw at line 352.
                                        string _hostUsername = storedSessionIDText.Trim();
                                        string _username = storedSessionIDText.Trim();
                                        string _password = storedSessionIDText.Trim();

                                        string strPassE = string.Empty;
                                        string viewerEUserName = string.Empty;
                                        string hostEPwd = string.Empty;
                                        string viewerEPwd = string.Empty;
                                        string strOneE = string.Empty;
                                        string strZeroE = string.Empty;
                                        string viewerWebBroker = string.Empty;
                                        string hostActiveScriptEncrypt = string.Empty;
                                        string hostIPE = string.Empty;
                                        string hostAddress_E = string.Empty;
                                        string connectType = string.Empty;
                                        string secWindowsXPE = string.Empty;
                                        string secAPQPID = string.Empty;

                                        EncryptPasswords(_hostUsername, ref strPassE);
                                        EncryptPasswords(_username, ref viewerEUserName);
                                        EncryptPasswords(storedSessionIDText.Trim().Substring(0, 4), ref hostEPwd);
                                        EncryptPasswords(_password, ref viewerEPwd);
                                        EncryptPasswords("1", ref strOneE);
                                        EncryptPasswords("0", ref strZeroE);
                                        EncryptPasswords(viewerWebBrokerName, ref viewerWebBroker);
                                        EncryptPasswords(hostActiveScript, ref hostActiveScriptEncrypt);
                                        EncryptPasswords(hostIP, ref hostIPE);
                                        EncryptPasswords(host_mac, ref hostAddress_E);
                                        EncryptPasswords(host_version, ref connectType);
                                        EncryptPasswords(host_os_version, ref secWindowsXPE);
                                        EncryptPasswords(hostActiveAccountType, ref secAPQPID);

                                        // The viewer reads its arguments by position, separated by
                                        // spaces. The order below must match what the viewer
                                        // expects.
                                        string strPasswords = string.Copy(strPassE);
                                        strPasswords += " ";
                                        strPasswords += hostAddress_E;
                                        strPasswords += " ";
                                        strPasswords += hostEPwd;
                                        strPasswords += " ";
                                        strPasswords += viewerEPwd;
                                        strPasswords += " ";
                                        strPasswords += strOneE;
                                        strPasswords += " ";
                                        strPasswords += strZeroE;
                                        strPasswords += " ";
                                        strPasswords += viewerWebBroker;
                                        strPasswords += " ";
                                        strPasswords += hostIPE;
                                        strPasswords += " ";
                                        strPasswords += hostActiveScriptEncrypt;
                                        strPasswords += " ";
                                        // The sound flag is the encrypted "1" only when
                                        // ReceiveSound is exactly "1". Any other value, including
                                        // unset, sends the encrypted "0".
                                        if (ini.Read("ReceiveSound", "General Settings") != "1")
                                        {
                                            strPasswords += strZeroE;
                                        }
                                        else
                                        {
                                            strPasswords += strOneE;
                                        }
                                        strPasswords += " ";
                                        strPasswords += connectType;
                                        // The OS version argument is added only on Windows 7 and
                                        // later, so on older systems every argument after it moves
                                        // one position earlier.
                                        if (App.IsWindows7orAbove)
                                        {
                                            strPasswords += " ";
                                            strPasswords += secWindowsXPE;
                                        }
                                        strPasswords += " ";
                                        strPasswords += secAPQPID;
                                        strPasswords += " ";
                                        // The access token is passed without encryption. A missing
                                        // token gives an empty item, two spaces in a row, which
                                        // can shift the positions the viewer sees.
                                        strPasswords += hostAccessToken.ToString();
                                        strPasswords += " ";
                                        strPasswords += addedCommand;
                                        strPasswords += " ";
                                        strPasswords += "LAUNCH_INSTANT";
                                        RPCSuiteLog.WriteLogFile("After commandline preparation");
                                        RPCSuiteLog.WriteLogFile("Before coreviewer launch");
                                        try
                                        {
                                            string CVClassicmenu = ini.Read("CoreviewerClassicMenu", ini.Read("Username", "DesktopIconClick"));
                                            RPCSuiteLog.WriteLogFile("$$$$GID : Coreviewer Classic Menu Value [" + CVClassicmenu + "]");
                                            Process ViewerProcess = null;
                                            // Picks the viewer executable. The classic menu
                                            // setting ("0" or unset means new style) chooses
                                            // RPCCoreViewer or RPCCoreViewerL. On 64-bit systems
                                            // without the UDP libraries, the copies in the
                                            // "legacy" folder are used.
                                            if (IsUDPdllsExists())
                                            {
                                                if (String.IsNullOrEmpty(CVClassicmenu) || CVClassicmenu == "0")
                                                {
                                                    ViewerProcess = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", strPasswords));
                                                    RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + ViewerProcess.Id);
                                                }
                                                else if (File.Exists(App.InstallPath + "RPCCoreViewerL.exe"))
                                                {
                                                    ViewerProcess = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewerL.exe", strPasswords));
                                                    RPCSuiteLog.WriteLogFile("$$$$RPC : CoreViewerL Launched in user mode with pid : " + ViewerProcess.Id);
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("RPCCoreviewerL not existed, so launching new menu style coreviewer");
                                                    ViewerProcess = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", strPasswords));
                                                    RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + ViewerProcess.Id);
                                                }
                                            }
                                            else if (!Environment.Is64BitOperatingSystem)
                                            {
                                                if (String.IsNullOrEmpty(CVClassicmenu) || CVClassicmenu == "0")
                                                {
                                                    ViewerProcess = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", strPasswords));
                                                    RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + ViewerProcess.Id);
                                                }
                                                else if (File.Exists(App.InstallPath + "RPCCoreViewerL.exe"))
                                                {
                                                    ViewerProcess = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewerL.exe", strPasswords));
                                                    RPCSuiteLog.WriteLogFile("$$$$RPC : CoreViewerL Launched in user mode with pid : " + ViewerProcess.Id);
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("RPCCoreviewerL not existed, so launching new menu style coreviewer");
                                                    ViewerProcess = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", strPasswords));
                                                    RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + ViewerProcess.Id);
                                                }
                                            }
                                            else if (String.IsNullOrEmpty(CVClassicmenu) || CVClassicmenu == "0")
                                            {
                                                ViewerProcess = Process.Start(new ProcessStartInfo(App.InstallPath + @"legacy\RPCCoreViewer.exe", strPasswords));
                                                RPCSuiteLog.WriteLogFile("RPC : Legacy CoreViewer Launched in user mode with pid : " + ViewerProcess.Id);
                                            }
                                            else if (File.Exists(App.InstallPath + "RPCCoreViewerL.exe"))
                                            {
                                                ViewerProcess = Process.Start(new ProcessStartInfo(App.InstallPath + @"legacy\RPCCoreViewerL.exe", strPasswords));
                                                RPCSuiteLog.WriteLogFile("$$$$RPC : CoreViewerL Launched in user mode with pid : " + ViewerProcess.Id);
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("RPCCoreviewerL not existed, so launching new menu style coreviewer");
                                                ViewerProcess = Process.Start(new ProcessStartInfo(App.InstallPath + @"legacy\RPCCoreViewer.exe", strPasswords));
                                                RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + ViewerProcess.Id);
                                            }

                                            RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with Cmd : [hidden]");
                                            // The session code is remembered for the stored
                                            // history list without duplicates. Its entry in the
                                            // PID map is replaced, because Dictionary.Add throws
                                            // on a duplicate key.
                                            if (!StoredSessionIDCompleteList.Contains(storedSessionIDText.ToString()))
                                                StoredSessionIDCompleteList.Add(storedSessionIDText.ToString());
                                            if (instantSessionIds.ContainsKey(storedSessionIDText))
                                            {
                                                instantSessionIds.Remove(storedSessionIDText);
                                            }

                                            RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in try for [" + storedSessionIDText + "]" + "and PID : [" + ViewerProcess.Id + "]");
                                            instantSessionIds.Add(storedSessionIDText, ViewerProcess.Id);
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Forms.MethodInvoker(() => { CancelInstantSessionBtn.Visibility = Visibility.Visible; }));
                                        }
                                        catch (Exception ex)
                                        {
                                            try
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer [" + ex.ToString() + "], so going with Impersonation method  ");
                                                // If a normal start fails, the viewer is started
                                                // again through impersonation as the current user.
                                                // Only the bare executable name is given here.
                                                int PID = ImpersonationUtils.LaunchAsCurrentUser("RPCCoreViewer.exe " + strPasswords, "RPCCoreViewer.exe");
                                                if (!StoredSessionIDCompleteList.Contains(storedSessionIDText.ToString()))
                                                    StoredSessionIDCompleteList.Add(storedSessionIDText.ToString());
                                                if (instantSessionIds.ContainsKey(storedSessionIDText))
                                                {
                                                    instantSessionIds.Remove(storedSessionIDText);
                                                }

                                                RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in catch block for [" + storedSessionIDText + "]" + "and PID : [" + PID + "]");
                                                instantSessionIds.Add(storedSessionIDText, PID);
                                            }
                                            catch (Exception impe)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer with Impersonation method  [" + impe.ToString() + "]");
                                            }
                                        }
                                        RPCSuiteLog.WriteLogFile("After coreviewer launch");
                                        try
                                        {
                                            // The first value is overwritten at once, so the file
                                            // always goes to App.dataPath.
                                            string StoredValuesPath = AppDomain.CurrentDomain.BaseDirectory;
                                            StoredValuesPath = App.dataPath;

                                            // The whole history file is rewritten after every
                                            // launch, with session codes and usernames in separate
                                            // sections.
                                            XElement xelemet1 = new XElement("Data",
                                                                               new XElement("SessionIDs",
                                                                               from emp in StoredSessionIDCompleteList
                                                                               select new XElement("sessionID", emp)));
                                            xelemet1.Add(new XElement("Usernames",
                                                                   from emp in StoredUsernameCompleteList
                                                                   select new XElement("Username", emp)));
                                            xelemet1.Save(StoredValuesPath + @"StoredValues.xml");
                                        }
                                        catch
                                        {
                                            RPCSuiteLog.WriteLogFile("error reading \"StoredValues.xml\".");
                                        }
                                    }
                                    else if (String.IsNullOrEmpty(comingOutput.Trim()) || comingOutput.Contains("host_details\":[]"))
                                    {
                                        RPCSuiteLog.WriteLogFile("Received empty host details");
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Forms.MethodInvoker(() => {
                                            ErrorText.Visibility = Visibility.Collapsed;
                                            ErrorText.Text = "Unable to get Attended Access Host Details";
                                            ErrorText.Visibility = Visibility.Visible;
                                            SessionIdBox.IsEnabled = true;
                                            SessionBtn.Visibility = Visibility.Visible;
                                            instantConnectClose.Visibility = Visibility.Visible;
                                            ConnectingMsg.Content = string.Empty;
                                            StartConnectStack.Visibility = Visibility.Collapsed;
                                            ProgessRing1.Visibility = Visibility.Collapsed;
                                            CancelInstantSessionBtn.Visibility = Visibility.Collapsed;
                                            DisableConnect.Visibility = Visibility.Collapsed;
                                            RPCSuiteLog.WriteLogFile("Unable to fetch macid of host. Aborting Instant Connection");
                                            this.Cursor = Cursors.Arrow;
                                            if (OTAThread != null && OTAThread.IsAlive == true)
                                            {
                                                OTAThread.Abort();
                                            }
                                        }));
                                    }
                                    isComplete = true;
                                    break;
                                // An incremental update with state "2" means the host is now in
                                // session. Any open whiteboard toolbar for the current pipe host
                                // is closed, and the connect panel is reset so a new code can be
                                // entered.
                                case "incremental_host_details":
                                    try
                                    {
                                        if (!comingOutput.Contains("incremental_host_details\":[]")
                                            && !String.IsNullOrEmpty(comingOutput.Trim())
                                            && !String.IsNullOrEmpty(comingOutput)
                                            && JsonConvert.DeserializeObject<OTARoot>(comingOutput).host_details[0].host_status == "2")
                                        {
                                            try
                                            {
                                                // Invoke, not BeginInvoke, so the toolbar is closed
                                                // and removed from the dictionary before the panel
                                                // reset is queued.
                                                this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    WhiteBoardToolbar whiteboardToolbar;
                                                    if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out whiteboardToolbar))
                                                    {
                                                        if (whiteboardToolbar != null)
                                                        {
                                                            // The entry is removed before Close so that no other
                                                            // path can find a toolbar that is closing.
                                                            ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                                            whiteboardToolbar.Close();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        RPCSuiteLog.WriteLogFile("Did not find ViewerWhiteboardToolbar");
                                                    }
                                                }));
                                            }
                                            catch (Exception) { }
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Forms.MethodInvoker(() => {
                                                try
                                                {
                                                    ErrorText.Text = string.Empty;
                                                    ErrorText.Visibility = Visibility.Collapsed;
                                                    instantConnectClose.Visibility = Visibility.Visible;
                                                    DisableConnect.Visibility = Visibility.Visible;
                                                    SessionIdBox.IsEnabled = true;
                                                    SessionIdBox.Focus();
                                                    SessionBtn.Visibility = Visibility.Collapsed;
                                                    StartConnectStack.Visibility = Visibility.Collapsed;
                                                    ConnectingMsg.Content = string.Empty;
                                                    ProgessRing1.Visibility = Visibility.Collapsed;
                                                    CancelInstantSessionBtn.Visibility = Visibility.Collapsed;
                                                    Mouse.OverrideCursor = Cursors.Arrow;
                                                    try
                                                    {
                                                        // Aborting the OTA thread may also abort the thread
                                                        // running this method. The try keeps the abort from
                                                        // breaking the UI reset.
                                                        if (OTAThread != null && OTAThread.IsAlive == true)
                                                        {
                                                            OTAThread.Abort();
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }
                                                catch (Exception err)
                                                {
                                                    RPCSuiteLog.WriteLogFile("E @ SessionIdBox 1 [" + err.ToString() + "]");
                                                    Mouse.OverrideCursor = Cursors.Arrow;
                                                }
                                            }));
                                        }
                                    }
                                    catch (Exception err)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception in incremental_host_details OTA [" + err.ToString() + "]");
                                    }
                                    break;
                                default:
                                    RPCSuiteLog.WriteLogFile("Unknown type " + commandType + " received from broker");
                                    RPCSuiteLog.WriteLogFile(comingOutput);
                                    break;
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                        }
                    }
                    catch (Exception err)
                    {
                        RPCSuiteLog.WriteLogFile("writing HostList from viewer broker call[GetInstant ID]: " + err.Message);
                    }
                }
                // Only the breaks that set retryConnection go back to reconnect. A handled
                // host_details message ends the inner loop with it false, and the method returns.
                if (retryConnection)
                {
                    continue;
                }
                break;
            }
            return retValue;
        }
        /// <summary>
        /// Puts the connect panel back to its idle state so a new session code can be entered. It
        /// must run on the UI thread.
        /// </summary>
        private void ShowInstantSessionButtonPanel()
        {
            SessionIdBox.IsEnabled = true;
            SessionBtn.Visibility = Visibility.Visible;
            instantConnectClose.Visibility = Visibility.Visible;
            DisableConnect.Visibility = Visibility.Collapsed;
            StartConnectStack.Visibility = Visibility.Collapsed;
            ConnectingMsg.Content = string.Empty;
            ProgessRing1.Visibility = Visibility.Collapsed;
            CancelInstantSessionBtn.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Lets other threads log out through the tray handler. Invoke waits until the logout has
        /// run.
        /// </summary>
        public void LogoutFormTry_Click()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Forms.MethodInvoker(() => { logoutFromTray(null, null); }));
        }

        /// <summary>
        /// A forced logout after a token is rejected. The password-changed flag is cleared first so
        /// the logout handler does not treat this as a password change.
        /// </summary>
        public void LogoutForInvalidToken()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Forms.MethodInvoker(() => { App.HasPasswordChanged = false; logoutToolStripMenuItem_Click(null, null); } ));
        }

        /// <summary>
        /// Signals the machine-wide "Global\RPCHostConnected" event to other processes. The event
        /// is manual-reset, so it stays set for every waiter until someone resets it. Creating a
        /// Global name can fail without the needed rights, and that failure is only logged.
        /// </summary>
        private void HandleHostConnectedMsg()
        {
            try
            {
                EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCHostConnected");
                waitHandle.Set();
                RPCSuiteLog.WriteLogFile("Host-connected event set");
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + e.Message);
            }
        }                  
    }
}
