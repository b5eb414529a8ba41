/*
 * Listens on two machine-wide named events and, when one is signaled, sends the matching per-user
 * message stored in the ini settings to the remote-host broker over WebSocket. The remove-host
 * listener uses the shared host-list socket, except for sub-admins. For them the request runs on
 * its own thread through LaunchWBForSuperAdmin, which opens a dedicated broker connection, waits
 * for a non-empty host list, then sends the two messages and closes.
 * GetInstantHostIPFromWebsockBroker makes a one-shot broker connection for an instant session and
 * takes the first host_ip from its host list. Broker, token and proxy settings are read through
 * the shared ini object on each call, and ValidateAndGetLatestViewerToken reports an invalid
 * viewer token by overwriting it with a marker string.
 */
using Newtonsoft.Json;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Timer = System.Windows.Forms.Timer;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Blocks its thread for as long as it listens. Each time the named event is set, it reads
        /// the remove-host message and its broadcast variant for the current username and sends
        /// both. They go through the shared host-list socket, or, for a sub-admin, through a
        /// separate broker connection opened by LaunchWBForSuperAdmin. Only a thread abort ends the
        /// wait loop; other per-signal failures are logged and the loop waits again.
        /// </summary>
        void RemoveHostReceiveEvent()
        {
            // Counts failed attempts to create the event; the method gives up after the fifth
            // failure, so at most five attempts are made, one second apart.
            int initTrialCount = 0;
        retryInit:

            try
            {
                // The Global\ prefix puts the event in the machine-wide namespace, so a process in
                // another session can signal it by the same name. Manual reset keeps it set until
                // Reset is called below.
                EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCRemoveHost");
                while (true)
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("RemoveHost: Waiting");
                        ewh.WaitOne();
                        RPCSuiteLog.WriteLogFile("RemoveHost Received");
                        // Without this reset the manual-reset event would stay signaled, and
                        // WaitOne would return at once on every pass, resending the messages in a
                        // tight loop. Signals that arrive between WaitOne and Reset fold into this
                        // one.
                        ewh.Reset();

                        // The username read from DesktopIconClick selects which stored message is
                        // used, so each signal sends the message of whoever is current at that
                        // moment.
                        var removeHostMessage = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host");
                        var removeHostMessagebroadcast = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host Broadcast");

                        // Non-sub-admins reuse the already open host-list socket; when it is null
                        // the request is only logged and dropped, not queued.
                        if (!App.IsSubAdmin)
                        {
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(removeHostMessage);
                                webSockForHostList.SendData(removeHostMessagebroadcast);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Unable to remove, try after some time");
                            }
                        }
                        else
                        {
                            // A new thread per signal keeps this loop free to wait again, because
                            // LaunchWBForSuperAdmin can block for long periods while it retries
                            // the broker connection.
                            Thread SuperAdminSendThread = new Thread(() =>
                            {
                                try
                                {
                                    string AdminTopic = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host Topic");
                                    // Argument order matches the parameters: topic, then
                                    // broadcast, then the remove-host message.
                                    if (!LaunchWBForSuperAdmin(AdminTopic, removeHostMessagebroadcast, removeHostMessage))
                                        RPCSuiteLog.WriteLogFile("Coudn't remove Host");
                                }
                                catch (Exception splEx)
                                {
                                    RPCSuiteLog.WriteLogFile("Remove Host Exception for pseudo-admin: " + splEx.ToString());
                                }
                            });
                            SuperAdminSendThread.Start();
                        }
                    }
                    catch (System.Threading.ThreadAbortException abortEx)
                    {
                        // Closing the handle here releases this process's reference to the named
                        // event before the thread exits.
                        ewh.Close();
                        return;
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception at RemoveHostReceiveEvent: " + ex.Message);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException abortEx)
            {
                return;
            }
            catch (Exception ex)
            {
                // Example: if creating the event throws every time, the counter goes from 1 to 5
                // with a one-second pause before each check. At 5 the condition fails and the
                // method returns without a listener.
                Thread.Sleep(1000);
                initTrialCount++;
                RPCSuiteLog.WriteLogFile("Exception while creating remove event (" + initTrialCount + ") at RemoveHostReceiveEvent: " + ex.Message);
                if (initTrialCount < 5)
                    goto retryInit;
            }
        }

        /// <summary>
        /// Follows the same wait, reset and retry pattern as RemoveHostReceiveEvent on its own
        /// named event. It only forwards the change-personal-key message through the shared
        /// host-list socket; there is no sub-admin path.
        /// </summary>
        void WaitForPersonalKeyChangeEvent()
        {
            int initTrialCount = 0;
        retryInit:

            try
            {
                EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCChangePKey");
                while (true)
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("Change Key: Waiting");
                        ewh.WaitOne();
                        RPCSuiteLog.WriteLogFile("Change Key Received");
                        // Reset is required for the same reason as in RemoveHostReceiveEvent: the
                        // event is manual-reset.
                        ewh.Reset();

                        var changePersonalKeyMsg = ini.Read(ini.Read("Username", "DesktopIconClick"), "Change Personal Key");

                        // When the shared socket is null the request is logged and lost; a later
                        // signal is needed to try again.
                        if (webSockForHostList != null)
                        {
                            webSockForHostList.SendData(changePersonalKeyMsg);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Unable to change personal key, try after some time");
                        }

                    }
                    catch (System.Threading.ThreadAbortException abortEx)
                    {
                        ewh.Close();
                        return;
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception at WaitForPersonalKeyChangeEvent: " + ex.Message);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException abortEx)
            {
                return;
            }
            catch (Exception ex)
            {
                Thread.Sleep(1000);
                initTrialCount++;
                RPCSuiteLog.WriteLogFile("Exception while creating change personal key event (" + initTrialCount + ") at WaitForPersonalKeyChangeEvent: " + ex.Message);
                if (initTrialCount < 5)
                    goto retryInit;
            }
        }

        /// <summary>
        /// Opens a dedicated broker connection for the given topic and reads messages until a
        /// non-empty host list arrives or the service settings show it is no longer running. It
        /// then sends removeHostUpdate followed by broadcastString on that connection and closes
        /// it. It returns false on cancel_info, on pwd_info, on a repeated invalid-token reply, or
        /// on a closed connection while the service is stopped.
        /// </summary>
        private bool LaunchWBForSuperAdmin(string AdminTopic, string broadcastString, string removeHostUpdate)
        {
            WebSocketClient.RPCWebSocketClient webSock = null;
            var username = ini.Read("Username", "DesktopIconClick");
            string sender = string.Empty;
            // iWebSocError counts consecutive failed connects and iWebSocRecErr counts consecutive
            // error replies; each decides between a short and a long retry delay.
            int iWebSocError = 0;
            int iWebSocRecErr = 0;
            // Set after the first invalid-token reply, so a second one in a row stops the method
            // instead of retrying again.
            bool isTokenSent = false;
            bool isHostListReceived = false;
            string strWebSocketCreateUrl = AdminTopic;
            ServerCommunicator sc = new ServerCommunicator();
        // Every goto reTryMe jumps back here, so the settings, token and proxy values below are
        // read again and a new connection is built on each retry.
        reTryMe:
            while (true)
            {
                var currentUsername = ini.Read("Username", "DesktopIconClick");
                // The token owner is stored per current username and the token itself under
                // ViewerAT; reading them on each pass picks up a token refreshed elsewhere.
                var tokenOwner = ini.Read(currentUsername, "AT");
                var accessToken = ini.Read("ViewerAT", "AT");
                string brokerHostPri = ini.Read("WB", "Broker");
                if (string.IsNullOrEmpty(brokerHostPri))
                {
                    brokerHostPri = "broker1.example";
                }

                string WB = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token_owner={2}&token={3}", brokerHostPri, strWebSocketCreateUrl, tokenOwner, accessToken);

                RPCSuiteLog.WriteLogFile("Creating WebsockBroker for superadmin");
                // Drops any socket left from an earlier pass before a replacement is created.
                if (webSock != null)
                {
                    if (webSock.isConnected)
                        webSock.CloseConnection();
                    webSock = null;
                }


                string strProxyIp = string.Empty;
                string strProxyPort = string.Empty;
                string strProxyUsername = string.Empty;
                string strProxyPwd = string.Empty;

                string strProxyUrl = string.Empty;
                string proxyType = ini.Read("proxytype", "Proxy Settings");

                // Proxy types "1" and "2" use the configured proxy; any other value connects
                // directly with an empty proxy URL. The URL is built only when an IP is set, with
                // the port appended as stored.
                if (proxyType == "1" || proxyType == "2")
                {
                    strProxyIp = ini.Read("proxyip", "Proxy Settings");
                    strProxyPort = ini.Read("proxyport", "Proxy Settings");
                    strProxyUsername = ini.Read("username", "Proxy Settings");
                    strProxyPwd = ini.Read("password", "Proxy Settings");

                    if (!string.IsNullOrEmpty(strProxyIp))
                    {
                        strProxyUrl = "http://" + strProxyIp + ":" + strProxyPort;
                    }
                }
                webSock = new WebSocketClient.RPCWebSocketClient(WB, strProxyUrl, strProxyUsername, strProxyPwd);
                // A failed connect is retried without limit. For example, failures 1 to 20 wait
                // 500 ms each, and from the 21st on each waits two minutes; a successful connect
                // resets the count.
                if (!webSock.isConnected)
                {
                    iWebSocError++;
                    if (iWebSocError < 21)
                        Thread.Sleep(500);
                    else
                        Thread.Sleep(120000);
                    continue;
                }
                RPCSuiteLog.WriteLogFile("WebsockBroker Created for superadmin");
                iWebSocError = 0;

                // Both service settings are read again on every pass, so changing them ends the
                // read loop after the current receive returns.
                while (!isHostListReceived &&
                    ini.Read("ServiceType", "General Settings").Trim() == "2" && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    var receivedData = webSock.RecieveDataAsString();
                    if (receivedData == null)
                    {
                        // A null read becomes an empty string so the string checks below don't
                        // throw on null.
                        receivedData = string.Empty;
                    }
                    else
                    {
                        if (receivedData == "ConnectionClosed")
                        {
                            RPCSuiteLog.WriteLogFile(receivedData);

                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                // The closed socket is discarded and, after ten seconds, a fresh
                                // connection is made if the service is still running.
                                webSock = null;
                                Thread.Sleep(10000);
                                goto reTryMe;
                            }
                            else
                                return false;
                        }
                        else if (receivedData == "Ping Failed...")
                        {
                            RPCSuiteLog.WriteLogFile(receivedData);
                            webSock.CloseConnection();
                            webSock = null;
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                Thread.Sleep(10000);
                                goto reTryMe;
                            }
                            else
                                return false;
                        }
                        else if (receivedData.Contains("\"desc\":\"invalid token\"") ||
                            receivedData.Contains("\"desc\":\"invalid value passed for token\""))
                        {
                            RPCSuiteLog.WriteLogFile(receivedData);
                            webSock.CloseConnection();
                            webSock = null;

                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                Thread.Sleep(10000);
                                // Example: the first invalid-token reply sets isTokenSent and
                                // reconnects after ten seconds. If the next reply is also an
                                // invalid token, the method returns false. Any reply that reaches
                                // the parse below clears the flag again.
                                if (!isTokenSent)
                                {
                                    isTokenSent = true;
                                    goto reTryMe;
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Stopped fetching latest host list for WOL due to continuous invalid token error");
                                    return false;
                                }
                            }

                        }
                        else if (receivedData.ToLower().Contains("\"error\""))
                        {
                            RPCSuiteLog.WriteLogFile("Received error in broker: wait" + receivedData);
                            webSock.CloseConnection();
                            webSock = null;

                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                // Uses the same delay scale as connect failures: the first 20
                                // consecutive error replies retry after 500 ms, later ones after
                                // two minutes.
                                iWebSocRecErr++;
                                if (iWebSocRecErr < 21)
                                {
                                    Thread.Sleep(500);
                                    goto reTryMe;
                                }
                                else
                                {
                                    Thread.Sleep(120000);
                                    goto reTryMe;
                                }
                            }
                        }
                    }
                    // Reaching this point means the reply was not one of the handled failures, so
                    // both failure streaks start over.
                    iWebSocRecErr = 0;
                    isTokenSent = false;

                    try
                    {
                        // JavaScriptSerializer turns a JSON object into a string-keyed dictionary,
                        // read here pair by pair. MaxJsonLength is raised so large host lists are
                        // not rejected for size. Parse or cast failures land in the catch below
                        // and the loop reads again.
                        System.Collections.ICollection dict = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.DeserializeObject(receivedData) as System.Collections.ICollection;
                        object gobject = new object();
                        string stype = string.Empty;
                        string woldata = string.Empty;
                        foreach (KeyValuePair<string, object> item in dict)
                        {
                            // Keys are matched case-insensitively; only type, host_details and
                            // woldata are taken, and later duplicates overwrite earlier ones.
                            if (item.Key.ToLower() == "type")
                            {
                                stype = item.Value.ToString();
                            }
                            else if (item.Key.ToLower() == "host_details")
                            {
                                gobject = item.Value;
                            }
                            else if (item.Key.ToLower() == "woldata")
                            {
                                woldata = item.Value.ToString();
                            }
                        }

                        if (!string.IsNullOrEmpty(stype))
                        {
                            switch (stype.ToLower())
                            {
                                case "connect":
                                    {
                                    }
                                    break;
                                case "bestproxy":
                                    {
                                    }
                                    break;
                                case "woldetails":
                                    {
                                    }
                                    break;
                                // An empty host_details array leaves the flag false so the loop
                                // keeps waiting; only a non-empty list ends it.
                                case "host_details":
                                    {
                                        if (receivedData.Contains("host_details\":[]") || string.IsNullOrEmpty(receivedData.Trim()))
                                        {

                                        }
                                        else
                                        {
                                            isHostListReceived = true;
                                        }
                                    }
                                    break;
                                // cancel_info and pwd_info return at once, before the remove-host
                                // messages are sent.
                                case "cancel_info":
                                    return false;
                                case "upgrade_info":
                                case "group_update":
                                    RPCSuiteLog.WriteLogFile("SuperAdmin - upgrade_info - Recived");
                                    break;
                                case "pwd_info":
                                    return false;

                                default:
                                    RPCSuiteLog.WriteLogFile("Unknown type " + stype + " received from broker for WOL");
                                    RPCSuiteLog.WriteLogFile(receivedData);
                                    break;
                            }
                        }
                        else
                            RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("writing HostList from viewer broker call[LaunchWBForSuperAdmin]: " + ex.Message);
                    }

                }
                // Leaves the outer loop once the read loop ends, whether because a host list
                // arrived or because the service settings no longer match.
                break;
            }

            // Reaching here with a socket sets the result to true, even when the read loop ended
            // because the service settings stopped matching rather than because a host list
            // arrived.
            if (webSock != null)
            {
                isHostListReceived = true;
                webSock.SendData(removeHostUpdate);
                webSock.SendData(broadcastString);
                // The one-second wait sits between the two sends and the close below.
                System.Threading.Thread.Sleep(1000);
            }

            if (webSock != null)
            {
                if (webSock.isConnected)
                    webSock.CloseConnection();
                webSock = null;
            }
            return isHostListReceived;
        }

        //**********************************************************************************
        // Function : This function validates the viewer access token.
        //            If the token is not valid, it is set so that the
        //            login page is shown.
        //
        // Parameters : accessToken.
        //
        // Return : NONE  
        //**********************************************************************************
        void ValidateAndGetLatestViewerToken(ref string accessToken)
        {
            // CheckIfATValid may replace the ref token. When that check fails, the token becomes
            // the marker "ShowLoginPage", which the caller compares against in place of a return
            // value. An exception is only logged and sets no marker.
            ServerCommunicator serverCommunicator = new ServerCommunicator(this);
            try
            {
                if (!serverCommunicator.CheckIfATValid(ref accessToken))
                {
                    RPCSuiteLog.WriteLogFile("ValidateAndGetLatestViewerToken : Invalidate token return main UI");
                    accessToken = "ShowLoginPage";
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception @ ValidateAndGetLatestViewerToken :[ " + ex.ToString() + "]");
            }
        }

        //**********************************************************************************
        // Function : This function is return instant host IP from broker host details
        //
        // Parameters : instantID and InstantAccessToken.
        //
        // Return : hostIP  
        //**********************************************************************************
        public String GetInstantHostIPFromWebsockBroker(string InstantID, string InstantAccessToken)
        {

            // Proxy settings are read the same way as in LaunchWBForSuperAdmin: only for types "1"
            // or "2", with a URL built only when an IP is set.
            string strProxyIp = string.Empty;
            string strProxyPort = string.Empty;
            string strProxyUsername = string.Empty;
            string strProxyPwd = string.Empty;

            string strProxyUrl = string.Empty;
            string proxyType = ini.Read("proxytype", "Proxy Settings");

            if (proxyType == "1" || proxyType == "2")
            {
                strProxyIp = ini.Read("proxyip", "Proxy Settings");
                strProxyPort = ini.Read("proxyport", "Proxy Settings");
                strProxyUsername = ini.Read("username", "Proxy Settings");
                strProxyPwd = ini.Read("password", "Proxy Settings");

                if (!string.IsNullOrEmpty(strProxyIp))
                {
                    strProxyUrl = "http://" + strProxyIp + ":" + strProxyPort;
                }
            }

            // Returned unchanged when no host_ip is found or anything fails along the way.
            string strIp = "1.1.1.1";
            string senderID = string.Empty;
            string brokerHost = ini.Read("Br", "RegSettings Instant");
            if (string.IsNullOrEmpty(brokerHost))
            {
                brokerHost = "broker1.example";
            }
            WebSocketClient.RPCWebSocketClient webSock = null;
            // machine_id is the stored General Settings ID with "_S" appended; the broker host
            // comes from the Instant registration settings.
            string WB = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_S", brokerHost, InstantID, InstantAccessToken, ini.Read("ID", "General Settings").Trim());
            webSock = new WebSocketClient.RPCWebSocketClient(WB, strProxyUrl, strProxyUsername, strProxyPwd);
            // Only one message is read; unlike LaunchWBForSuperAdmin there is no reconnect or
            // retry.
            if (webSock.isConnected)
            {
                var receivedData = webSock.RecieveDataAsString();
                // Parsing is skipped for an empty reply, the connection-closed and ping-failed
                // markers, an invalid-token description, and any reply containing an "error" key.
                // In each of these cases the default address is returned.
                if (!string.IsNullOrEmpty(receivedData) && receivedData != "ConnectionClosed" && receivedData != "Ping Failed..." && !receivedData.Contains("\"desc\":\"invalid token\"") && !receivedData.ToLower().Contains("\"error\""))
                {
                    try
                    {
                        System.Collections.ICollection dict = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.DeserializeObject(receivedData) as System.Collections.ICollection;
                        object gobject = new object();
                        string stype = string.Empty;
                        int hosttype = 0;
                        foreach (KeyValuePair<string, object> item in dict)
                        {

                            if (item.Key.ToLower() == "type")
                            {
                                stype = item.Value.ToString();
                            }
                            else if (item.Key.ToLower() == "host_details")
                            {
                                gobject = item.Value;
                                // host_details must deserialize to a JSON array (object[]); any
                                // other shape throws here and is caught below, leaving the
                                // default.
                                hosttype = ((object[])(item.Value)).Length;
                            }
                        }

                        if (!string.IsNullOrEmpty(stype))
                        {
                            switch (stype.ToLower())
                            {
                                case "host_details":
                                    {
                                        if (gobject != null && hosttype > 0)
                                        {
                                            // Takes the host_ip of the first entry that has one.
                                            // Example: for [{"name":"a"},{"host_ip":"x"}] the
                                            // first entry is skipped and "x" is returned. An entry
                                            // reached that is not a JSON object throws on the cast
                                            // and ends the search with the default.
                                            for (int itr = 0; itr < hosttype; itr++)
                                            {
                                                object HostDetails = ((object[])(gobject))[itr];
                                                object host_ip = new object();
                                                if ((((System.Collections.Generic.Dictionary<string, object>)HostDetails).TryGetValue("host_ip", out host_ip)))
                                                {
                                                    strIp = host_ip.ToString();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    break;

                                default:
                                    RPCSuiteLog.WriteLogFile("Unknown type " + stype + " received from broker INSTANT");
                                    RPCSuiteLog.WriteLogFile(receivedData);
                                    break;
                            }
                        }
                        else
                            RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("HostList from viewer broker call for INSTANT: " + ex.Message);
                    }
                }
            }
            // Closes the socket whether or not parsing succeeded.
            if (webSock != null && webSock.isConnected)
                webSock.CloseConnection();
            return strIp;
        }

        public void StartPingForProxies()
        {

        }
    }
}
