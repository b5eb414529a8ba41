using System;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
using System.Threading;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Windows.Controls.Primitives;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using ScrollChangedEventArgs = System.Windows.Controls.ScrollChangedEventArgs;
using Grid = System.Windows.Controls.Grid;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using WebSocketClient;

namespace ObriTo 
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window 
    {
        /// <summary>
        /// Listener thread body: blocks on the named event Global\RPCSSochange and, on each signal,
        /// starts a fresh thread running SSOAccountChangedToNonSSOMsg so the wait loop is back on
        /// the handle at once. The outer loop retries opening the handle; the inner loop services
        /// signals.
        /// </summary>
        private void WaitForSSOChangeEvent()
        {
            // Counts failures to create or open the named event. After the fifth failure, about
            // five seconds of one-second sleeps, the listener gives up and the thread ends.
            int i = 0;
            while (true)
            {
                try
                {

                    // EventWaitHandle with a name either creates the kernel event or opens the one
                    // that already exists, so the client and the local service meet on the same
                    // object whoever starts first. The Global\ prefix puts it in the machine-wide
                    // namespace, so a service in another session can signal it.
                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCSSochange");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Wait For SSO ChangeEvent: Waiting");
                            // Blocks with no timeout. The only ways out of this wait are a signal
                            // or an abort of this thread.
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("Wait For SSO ChangeEvent: Waiting Received");
                            // The event is manual-reset, so it stays signalled until reset here.
                            // Without this line WaitOne would return at once on every pass and the
                            // handler would spin. Signals that arrive between WaitOne and Reset
                            // merge into one.
                            eventObj.Reset();
                            // The handler runs on its own thread, so a slow handler does not delay
                            // the next wait. Two signals close together can have two handlers
                            // running at the same time.
                            Thread SSOworker = new Thread(SSOAccountChangedToNonSSOMsg);
                            SSOworker.Start();
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForSSOChangeEvent: " + ex.Message);
                        }

                    }
                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForSSOChangeEvent event (" + i + ") at WaitForSSOChangeEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Same listener pattern on Global\RPCPasswordchange. Each signal starts
        /// HandlePasswordChangeMsg on a new thread, and five failures to open the event end the
        /// listener.
        /// </summary>
        private void WaitForPasswordChangeEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle eventObj = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCPasswordchange");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForPasswordChangeEvent: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForPasswordChangeEvent Received");
                            eventObj.Reset();
                            // The thread is a fresh one per signal and is never joined, so
                            // overlapping password-change handlers are possible.
                            Thread Passwordworker = new Thread(HandlePasswordChangeMsg);
                            Passwordworker.Start();
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForPasswordChangeEvent: " + ex.Message);
                        }

                    }
                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForPasswordChangeEvent event (" + i + ") at WaitForPasswordChangeEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCGroupUpdateRefresh. Unlike the SSO and password listeners,
        /// UpdateGroupDetails runs inline on this thread, so signals that arrive meanwhile merge
        /// into one pass.
        /// </summary>
        private void WaitForGroupUpdateEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCGroupUpdateRefresh");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("GroupUpdateEvent: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("GroupUpdateEvent Received");
                            eventObj.Reset();
                            // The current user is read from the DesktopIconClick section. That
                            // user name is the section holding the per-user update_group_details
                            // value, so the two reads must stay in this order.
                            string username = ini.Read("Username", "DesktopIconClick");
                            string groupdetails_file = ini.Read("update_group_details", username);
                            UpdateGroupDetails(groupdetails_file);
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForGroupUpdateEvent: " + ex.Message);
                        }

                    }
                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while GroupUpdateEvent event (" + i + ") at WaitForGroupUpdateEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCAudioEvent. Each signal re-checks for an audio device and stores
        /// the result.
        /// </summary>
        private void WaitForAudioEventFromService()
        {
            int i = 0;
            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle eventObj = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCAudioEvent");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RPCAudioEvent: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("RPCAudioEvent event Received");
                            eventObj.Reset();

                            // Runs on the listener thread. A failure is logged by the inner catch
                            // and waiting resumes.
                            CheckForAudioDevice();
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForAudioEventFromService: " + ex.Message);
                        }

                    }
                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating Audio event (" + i + ") at WaitForAudioEventFromService: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Writes AudioDevice under General Settings as "1" when an audio device is found and "0"
        /// when not. The key is overwritten on every call, so it reflects only the latest check.
        /// </summary>
        public void CheckForAudioDevice()
        {
            if (IsAudioDeviceAvailabe())
            {
                ini.Write("AudioDevice", "1", "General Settings");
            }
            else
            {
                ini.Write("AudioDevice", "0", "General Settings");
            }
        }

        /// <summary>
        /// Rebuilds App.ProxyFullList and App.ProxyRtt from the ProxyFull and ProxyRtt values in
        /// General Settings. Each value is a comma-separated list of key:value pairs.
        /// </summary>
        public void LoadPoxyDict()
        {
            // Both dictionaries are cleared first, so an empty or absent ini value leaves them
            // empty rather than stale.
            App.ProxyFullList.Clear();
            App.ProxyRtt.Clear();

            string proxyFullSetting = ini.Read("ProxyFull", "General Settings");

            // proxyFullSetting.Length is taken with no null check, so this relies on ini.Read returning a
            // string for a missing key.
            if (proxyFullSetting.Length > 0)
            {
                // Example: "a:1,b:2" gives the entries "a" and "b". Empty items from ",," or a
                // trailing comma are skipped below.
                string[] proxyFullEntries = proxyFullSetting.Split(',');

                if (proxyFullEntries != null && proxyFullEntries.Length != 0)
                {
                    foreach (var item in proxyFullEntries)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            // Split(':') keeps only the first two parts. For "h:1:2" the key is
                            // "h" and the value is "1". An item with no colon is skipped.
                            var arrItms = item.Split(':');
                            if (arrItms.Length > 1)
                            {
                                try
                                {
                                    // A duplicate key replaces the earlier value, so the last pair
                                    // for a key wins.
                                    if (App.ProxyFullList.ContainsKey(arrItms[0]))
                                    {
                                        App.ProxyFullList.Remove(arrItms[0]);
                                    }
                                    if (!App.ProxyFullList.ContainsKey(arrItms[0]))
                                    {
                                        App.ProxyFullList.Add(arrItms[0], arrItms[1]);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception while adding in to ProxyFullList dict.[" + ex.ToString() + "]");
                                }
                            }
                        }
                        
                    }
                }
            }

            // The same parsing rules apply to the round-trip values. The key here is the value
            // side of a ProxyFullList entry.
            string proxyRttSetting = ini.Read("ProxyRtt", "General Settings");

            if (proxyRttSetting.Length > 0)
            {
                string[] proxyRttEntries = proxyRttSetting.Split(',');

               foreach (var item in proxyRttEntries)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        var arrItms = item.Split(':');
                        if (arrItms.Length > 1)
                        {
                            try
                            {
                                // The last occurrence of a repeated key wins, as above.
                                if (App.ProxyRtt.ContainsKey(arrItms[0]))
                                {
                                    App.ProxyRtt.Remove(arrItms[0]);
                                }
                                if (!App.ProxyRtt.ContainsKey(arrItms[0]))
                                {
                                    App.ProxyRtt.Add(arrItms[0], arrItms[1]);
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception while adding in to ProxyRtt dict.[" + ex.ToString() + "]");
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Two-step lookup: proxy name, then id from ProxyFullList, then RTT from ProxyRtt. Returns
        /// string.Empty when no id is found. It can return null when an id is found but no RTT key
        /// contains it.
        /// </summary>
        public string GetProxyPingValue(string strProxyname)
        {
            string strProxyPingValue = string.Empty;
            // Matching is by substring, not equality, and FirstOrDefault takes the first match in
            // dictionary order. A short name such as "a" can match a longer key such as "usa". A
            // null strProxyname throws here.
            string ProxyId = App.ProxyFullList.FirstOrDefault(kvp => kvp.Key.Contains(strProxyname.Trim())).Value;
            if (!string.IsNullOrEmpty(ProxyId))
            {
                // The id is also matched by substring, so id "1" can match a key "12". When no key
                // matches, the default pair gives a null Value.
                strProxyPingValue = App.ProxyRtt.FirstOrDefault(kvp => kvp.Key.Contains(ProxyId.Trim())).Value;
            }
            return strProxyPingValue;
        }

        /// <summary>
        /// Stops the refresh thread before closing the socket, so the loop is not left working
        /// against a closing connection. Errors are logged and not rethrown.
        /// </summary>
        public void StopNewWesockAutoRefresh()
        {
            try
            {
                // Abort is only tried on a live thread. An aborted listener closes its own handle
                // through its ThreadAbortException catch.
                if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                {
                    SuiteWebsocketForRefreshThread.Abort();
                }

                // Close is only called when the socket reports it is connected. A half-open socket
                // is left as it is.
                if (webSockForHostList != null && webSockForHostList.isConnected)
                {
                    webSockForHostList.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ StopNewWesockAutoRefresh [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Listener on Global\RPCRemoveMail. On each signal it reads the removed host name stored
        /// under the current user's section and sends the removal alert.
        /// </summary>
        private void RemoveMailEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCRemoveMail");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RemoveMailEvent: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("RemoveMailEvent Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            // The host name is read after the signal, so the service has to write
                            // RemovedHostname before it sets the event. Two removals close
                            // together can leave only the second name.
                            string RemovedHostname = ini.Read("RemovedHostname", username);
                            SendRemoveEmailAlertRequest(RemovedHostname);
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            // Setting the local to null has no effect after Close, because the
                            // method returns straight away.
                            eventObj = null;
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RenameMailEvent: " + ex.Message);
                        }

                    }
                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating end session event (" + i + ") at RenameMailEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCRenameMail. It sends a rename alert built from the old and new
        /// host names stored under the user's section.
        /// </summary>
        private void RenameMailEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCRenameMail");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RenameMailEvent: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("RenameMailEvent Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            // The old and new names are two separate reads with no lock. If the
                            // service writes both keys between signals, a pair from different
                            // renames can be read.
                            string Oldname = ini.Read("RenamedHostStringOldname", username);
                            string Newname = ini.Read("RenamedHostStringNewname", username);
                            SendRenameEmailAlert(Oldname, Newname);
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            eventObj = null;
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RenameMailEvent: " + ex.Message);
                        }

                    }
                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating end session event (" + i + ") at RenameMailEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

            /// <summary>
            /// Listener on Global\RPCEndInSession. It forwards the stored End Session Broadcast
            /// JSON unchanged over webSockForHostList.
            /// </summary>
            private void EndSessionReceiveEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCEndInSession");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("EndSession: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("EndSession Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            // Here the user name is the key and the broadcast name is the section,
                            // the reverse of the host-alert reads. The JSON text is written by the
                            // signalling side.
                            string final_jsonstr = ini.Read(username, "End Session Broadcast");
                            // The null check only covers a missing socket object. A disconnected
                            // socket still gets SendData, and whatever that throws is logged by
                            // the inner catch.
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(final_jsonstr);
                                RPCSuiteLog.WriteLogFile("End session success: msg - " + final_jsonstr);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Ensession Unsuccessful as Socket was null");
                            }
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            eventObj = null;
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at EndSessionReceiveEvent: " + ex.Message);
                        }

                    }
                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating end session event (" + i + ") at EndSessionReceiveEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCRemoteRebootEvent. It relays the stored RemoteReboot Broadcast
        /// JSON over the host-list websocket.
        /// </summary>
        private void RemoteRebootReceiveEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCRemoteRebootEvent");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RemoteReboot: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("RemoteReboot Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            // The payload is read fresh on each signal, so the latest value
                            // written before the signal is the one sent.
                            string final_jsonstr = ini.Read(username, "RemoteReboot Broadcast");
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(final_jsonstr);
                                RPCSuiteLog.WriteLogFile("RemoteReboot send  success: msg - " + final_jsonstr);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("RemoteReboot send Unsuccessful as Socket was null");
                            }
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RemoteRebootEvent: " + ex.Message);
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating end session event (" + i + ") at RemoteRebootEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCAllowWindowsLogin. It stores "1" under the AWL section for the
        /// current user, then calls UpdateAllowWindowsLogin(false).
        /// </summary>
        private void EnableWindowsLoginEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCAllowWindowsLogin");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("EnableWindowsLogin: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("EnableWindowsLogin Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            // final_jsonstr is read but not used in this handler.
                            string final_jsonstr = ini.Read(username, "RemoteReboot Broadcast");
                            // This reads the same DesktopIconClick Username key as above, so
                            // machineconstrq equals username. The user name is the key inside the
                            // AWL section.
                            string machineconstrq = ini.Read("Username", "DesktopIconClick");
                            ini.Write(machineconstrq, "1", "AWL");
                            UpdateAllowWindowsLogin(false);
                            RPCSuiteLog.WriteLogFile("Enable windows login successful with machine configured");
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at EnableWindowSLoginEvent: " + ex.Message);
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating enable windows login event (" + i + ") at EnableWindowSLoginEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCBlockWindowsLogin. It mirrors the enable listener but stores "0"
        /// under AWL for the current user.
        /// </summary>
        private void DisableWindowsLoginEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCBlockWindowsLogin");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("DisableWindowsLogin: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("DisableWindowsLogin Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            string final_jsonstr = ini.Read(username, "RemoteReboot Broadcast");
                            string machineconstrq = ini.Read("Username", "DesktopIconClick");
                            ini.Write(machineconstrq, "0", "AWL");
                            // Both the enable and the disable path pass false. The stored AWL
                            // value is the only thing that differs between them.
                            UpdateAllowWindowsLogin(false);
                            RPCSuiteLog.WriteLogFile("Disable windows login successful with machine configured");
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at DisableWindowsLoginEvent: " + ex.Message);
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while disabling windows login event (" + i + ") at DisableWindowsLoginEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RestartWebSocketEvent. Each signal aborts any running
        /// RestartWebSocket thread and starts a new one, so only the latest restart runs.
        /// </summary>
        private void RestartWebSocketEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RestartWebSocketEvent");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RestartWebSocketEvent: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("RestartWebSocketEvent Received");
                            eventObj.Reset();

                            {
                                RPCSuiteLog.WriteLogFile("Receive group_update from broker - restarting Websocket");
                                try
                                {
                                    // The previous restart thread is aborted, not waited on. It
                                    // may stop part-way through RestartWebSocket.
                                    if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                                    {
                                        RestartWebSocketThread.Abort();
                                    }
                                    // Creating, setting and starting the thread happen in this
                                    // order because SetApartmentState only works before Start. The
                                    // thread is set to STA, as WPF objects require.
                                    RestartWebSocketThread = new Thread(RestartWebSocket);
                                    RestartWebSocketThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                    RestartWebSocketThread.Start();
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ group_update case [" + ex.ToString() + "]");
                                }

                            }
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RestartWebSocketEvent: " + ex.Message);
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating RestartWebSocketEvent (" + i + ") at RestartWebSocketEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCAccountUpgrade. It refreshes the user type, clears FreeTrailDays,
        /// hides the trial, upgrade and configure grids, then restarts the websocket.
        /// </summary>
        private void UpgaredInfo_ReceiveEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCAccountUpgrade");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("UpgradeInfo : Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("UpgradeInfo : Received");
                            eventObj.Reset();
                            // GetUserType runs before the UI and socket steps, so the restarted
                            // socket sees the updated account type.
                            GetUserType();
                            string username = ini.Read("Username", "DesktopIconClick");
                            // Writing string.Empty, not deleting the key, is what marks the trial
                            // days as cleared for this user.
                            ini.Write("FreeTrailDays", string.Empty, username);

                            // The grids belong to the UI thread, so they are hidden through the
                            // dispatcher. Invoke blocks until that is done. If there is no current
                            // application, the ?. operators skip the whole step.
                            System.Windows.Application.Current?.Dispatcher?.Invoke((Action)delegate
                            {
                                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Hidden;
                                FreeTrialGrid.Visibility = Visibility.Hidden;
                                UpgradeGrid.Visibility = Visibility.Hidden;
                                ConfigureNowGrid.Visibility = Visibility.Hidden;
                            });
                           
                            // The same abort-then-restart sequence as RestartWebSocketEvent,
                            // sharing the RestartWebSocketThread field. A signal on either event
                            // replaces a restart begun by the other.
                            if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                            {
                                RestartWebSocketThread.Abort();
                            }
                            RestartWebSocketThread = new Thread(RestartWebSocket);
                            RestartWebSocketThread.SetApartmentState(System.Threading.ApartmentState.STA);
                            RestartWebSocketThread.Start();
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at UpgaredInfo_ReceiveEvent: " + ex.Message);
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating end session event (" + i + ") at UpgaredInfo_ReceiveEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCRefresh. Each signal redraws the view with the current Searchtext,
        /// so an active search filter is kept.
        /// </summary>
        private void RefreshUIEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCRefresh");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RefreshUIEvent: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("RefreshUIEvent Received");
                            eventObj.Reset();
                            // Searchtext is read on this background thread at the moment of the
                            // signal.
                            UpdateFinalUI(Searchtext);
                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RefreshUIEvent: " + ex.Message);
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating RefreshAgain event (" + i + ") at RefreshUIEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCDeleteGroupSuite. It relays the Delete Group Broadcast JSON stored
        /// under the user's key.
        /// </summary>
        private void DeleteGroupBroadcastEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCDeleteGroupSuite");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("DeleteGroupEvent: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("DeleteGroupEvent Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            string final_jsonstr = ini.Read(username, "Delete Group Broadcast");

                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(final_jsonstr);
                                RPCSuiteLog.WriteLogFile("Delete Group Broadcast msg sent - ");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Delete Group Broadcast Unsuccessful as Socket was null");
                            }

                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            // This logs ex.ToString() with the stack trace, where most listeners
                            // log only Message.
                            RPCSuiteLog.WriteLogFile("Exception at Delete Group Broadcast: " + ex.ToString());
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating  Delete Group Broadcast event (" + i + ") at DeleteGroupBroadcastEvent: " + ex.ToString());

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCRenameGroupSuite. It relays the Rename Group Broadcast JSON.
        /// </summary>
        private void RenameGroupBroadcastEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCRenameGroupSuite");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RenameGroupEvent: Waiting");
                            eventObj.WaitOne();
                            // The "AddGroupEvent Received" text also appears in the add-group
                            // listener, so in the log this line does not tell a rename from an
                            // add.
                            RPCSuiteLog.WriteLogFile("AddGroupEvent Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            string final_jsonstr = ini.Read(username, "Rename Group Broadcast");

                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(final_jsonstr);
                                RPCSuiteLog.WriteLogFile("Rename Group Broadcast msg sent - ");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Rename Group Broadcast Unsuccessful as Socket was null");
                            }

                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at Rename Group Broadcast: " + ex.ToString());
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating  Rename Group Broadcast event (" + i + ") at RenameGroupBroadcastEvent: " + ex.ToString());

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCAddGroupSuite. It relays the Add Group Broadcast JSON.
        /// </summary>
        private void AddGroupBroadcastEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCAddGroupSuite");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("AddGroupEvent: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("AddGroupEvent Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            string final_jsonstr = ini.Read(username, "Add Group Broadcast");

                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(final_jsonstr);
                                RPCSuiteLog.WriteLogFile("Add Group Broadcast msg sent - ");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Add Group Broadcast Unsuccessful as Socket was null");
                            }

                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at Add Group Broadcast: " + ex.ToString());
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating  Add Group Broadcast event (" + i + ") at AddGroupBroadcastEvent: " + ex.ToString());

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCRenameHost. It relays the Rename Broadcast JSON and logs the full
        /// payload on success.
        /// </summary>
        private void RenameHostReceiveEvent()
        {
            int i = 0;
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCRenameHost");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Rename: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("Rename Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            string final_jsonstr = ini.Read(username, "Rename Broadcast");

                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(final_jsonstr);
                                RPCSuiteLog.WriteLogFile("Rename success: msg - " + final_jsonstr);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Rename Unsuccessful as Socket was null");
                            }

                        }

                        catch (ThreadAbortException )
                        {
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at Rename: " + ex.Message);
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    i++;
                    RPCSuiteLog.WriteLogFile("Exception while creating Rename event (" + i + ") at RenameHostReceiveEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Listener on Global\RPCMessageToHost. It relays the MessageTo Broadcast JSON. Unlike the
        /// others, it logs the abort and writes nothing for outer retries.
        /// </summary>
        private void SendMessageToHostEvent()
        {
            int i = 0;
            RPCSuiteLog.WriteLogFile("SendMessageToHostEvent Start");
            while (true)
            {
                try
                {

                    System.Threading.EventWaitHandle eventObj = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCMessageToHost");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("MessageTo: Waiting");
                            eventObj.WaitOne();
                            RPCSuiteLog.WriteLogFile("MessageTo Received");
                            eventObj.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");
                            string final_jsonstr = ini.Read(username, "MessageTo Broadcast");

                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(final_jsonstr);
                                RPCSuiteLog.WriteLogFile("MessageTo success: msg - " + final_jsonstr);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("MessageTo Unsuccessful as Socket was null");
                            }

                        }
                        catch (ThreadAbortException ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ SendMessageToHostEvent [" + ex.ToString() + "]");
                            eventObj.Close();
                            return;
                        }

                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at MessageTo: " + ex.Message);
                        }

                    }

                }

                catch (ThreadAbortException )
                {
                    break;
                }

                catch (Exception)
                {
                    Thread.Sleep(1000);
                    i++;                    
                    if (i >= 5)
                        break;
                }
            }
        }
    }
}
