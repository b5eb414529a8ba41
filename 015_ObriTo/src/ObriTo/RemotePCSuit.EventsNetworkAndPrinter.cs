/*
 * Connects the main window to cross-process signals and machine state. The Wait…Event methods each
 * block on a named Global event and react when another process sets it: they send an error report,
 * launch a helper executable, open a video chat window or refresh the account status. Because they
 * loop until the thread is aborted, each one must run on its own thread. AddressChangedCallback
 * handles network changes by refreshing the local IP, scheduling a public-IP lookup and, on
 * enterprise plans, a policy refresh. Other members add or remove the virtual printer, reject bad
 * TLS certificates by signalling a forced logout, load stored values from XML and adjust host-list
 * buttons. Most of these members share state through the `ini` settings object.
 */
using System;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using System.Security.AccessControl;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using websocket_sharp = WebSocketSharp;
using System.Web.Script.Serialization;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Net;
using Microsoft.Win32;
using System.Reflection;
using System.Management;
using System.Xml;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
    {
        void ShowConfigureGridForEvent()
        {
            try
            {
                // BeginInvoke queues the delegate on the window's UI thread and returns at once,
                // so the outer try/catch only covers queuing. Exceptions thrown inside the
                // delegate are handled only by the inner try below.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                {
                    string systemUsername = ini.Read("Username", "DesktopIconClick");
                    // The key is written under a section named after the logged-in username, so
                    // each user has their own setting.
                    ini.Write("ShowConfigWindow", "false", systemUsername);

                    // The compact view is created once and then reused. Later calls only change
                    // which of its grids are visible.
                    if (hostCompactView == null)
                    {
                        hostCompactView = new HostCompactView(this);
                        RPCSuiteLog.WriteLogFile("1");
                    }

                    // The role-specific layouts below are applied only when the stored login flag
                    // is the string "true". Otherwise the code skips straight to the topmost and
                    // notify-icon step.
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        hostCompactView.LoginGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.SignUpNowGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.FeedbackGrid.Visibility = Visibility.Collapsed;
                        hostCompactView.PreferenceGrid.Visibility = Visibility.Collapsed;

                        // If Super Admin
                        if (App.IsSuperAdmin)
                        {
                            hostCompactView.LogoutMenu.Visibility = Visibility.Visible;

                            string systemUserName = ini.Read("Username", "DesktopIconClick");

                            // The first character becomes an uppercase initial, so the stored
                            // username must be non-empty. An empty value makes Substring throw,
                            // and the exception escapes the dispatcher delegate.
                            hostCompactView.UsernameForDisplayLabel.Text = systemUserName.Substring(0, 1).ToUpper();
                            hostCompactView.UsernameDisplayStack.ToolTip = systemUserName;
                       
                            hostCompactView.CRAErrorText.Text = string.Empty;

                            hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Visible;


                            // Long captions are cut to 34 characters plus "...". For example, a
                            // 40-character caption shows as 37 characters, and the full localized
                            // string moves to the tooltip. Captions of 38 characters or fewer are
                            // left unchanged.
                            if (hostCompactView.ConfigureAlwaysOnTextBlock.Text.Length > 38)
                            {
                                string text = hostCompactView.ConfigureAlwaysOnTextBlock.Text.Substring(0, 34);
                                hostCompactView.ConfigureAlwaysOnTextBlock.Text = text + "...";
                                hostCompactView.ConfigureAlwaysOnTextBlock.ToolTip = Properties.strings.String_ConfigureAlwaysON;
                            }
                            else
                                hostCompactView.ConfigureAlwaysOnTextBlock.Text = hostCompactView.ConfigureAlwaysOnTextBlock.Text;
                            hostCompactView.enableRemoteAccess.Focus();
                            Keyboard.Focus(hostCompactView.enableRemoteAccess);


                            hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Collapsed;


                            // The host description is read with the Unicode-aware reader from its
                            // own file, so non-ASCII descriptions survive.
                            IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                            string hosthostDesc = iniFileForUnicode.ReadUnicodeData("Host Description", "RegSettings");

                            hostCompactView.EnterPrisehostHostDesc.Text = hosthostDesc;

                            // Groups are fetched only when the cached list is missing or empty. An
                            // already-filled list is reused as it is.
                            if (lstGroupNameID == null || lstGroupNameID.Count == 0)
                            {
                                lstGroupNameID = FetchGroupsWithHostList(Username);
                            }

                            hostCompactView.UpdateGroupComboBox();

                            hostCompactView.Show();
                        }
                        // If Sub - Admin 
                        else if (App.IsSubAdmin || App.IsSubUser)
                        {
                            hostCompactView.LoginGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.SignUpNowGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                            hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                            hostCompactView.PreferenceGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.SubUserSubAdminGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.FeedbackGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.FreeTrialGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.SubUserSubAdminGrid.Visibility = Visibility.Visible;
                            hostCompactView.Show();
                        }
                        else if (App.IsUser)
                        {
                            hostCompactView.LogoutMenu.Visibility = Visibility.Visible;

                            string systemUserName = ini.Read("Username", "DesktopIconClick");

                            hostCompactView.UsernameForDisplayLabel.Text = systemUserName.Substring(0, 1).ToUpper();
                            hostCompactView.UsernameDisplayStack.ToolTip = systemUserName;

                            hostCompactView.ConfigureRemoteAccess.Visibility = Visibility.Visible;
                            hostCompactView.CRAErrorText.Text = "";
                            hostCompactView.SignUpNowGrid.Visibility = Visibility.Collapsed;
                            hostCompactView.hostHostKey.Focus();
                            Keyboard.Focus(hostCompactView.hostHostKey);

                            hostCompactView.EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;

                            IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                            string hosthostDesc = iniFileForUnicode.ReadUnicodeData("Host Description", "RegSettings");

                            hostCompactView.hostHostDesc.Text = hosthostDesc;

                            hostCompactView.Show();
                        }
                    }

                    try
                    {
                        // Setting Topmost to true and then straight back to false brings the
                        // window to the front without keeping it pinned above other windows.
                        hostCompactView.Topmost = true;
                        hostCompactView.Topmost = false;
                        notifyIcon.UpdateNotifyIcon(0);

                        if (sw != null)
                        {
                            sw.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ while closing status window [" + ex.ToString() + "]");
                    }

                });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ SCGE [" + ex.ToString() + "]");
            }
        }

        void WaitForOTPErrorReportEvent()
        {
            // The retry count covers failures to create the event handle. It is never reset, so
            // after five such failures in total the listener stops for good.
            int retryCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle waitHandle = null;

                    if (waitHandle == null)
                    {
                        // Named events in the Global namespace are visible across sessions, so
                        // another process can set this one to trigger a report. The constructor
                        // opens the event if it already exists and creates it otherwise.
                        waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCErrorReport");
                    }

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("OTPErrorReportEvent: Waiting");
                            // This blocks the calling thread until the event is set. That is why
                            // the method must run on a background thread.
                            waitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("OTPErrorReportEvent Received");

                            // This is a manual-reset event, so it stays signalled until it is
                            // reset. Without the reset, WaitOne would return at once on every
                            // later pass and the report would be sent over and over.
                            waitHandle.Reset();

                            string username = ini.Read("Username", "DesktopIconClick");

                            // The report JSON is stored under the ErrorReport key in a section
                            // named after the current username.
                            string strErorrJson = ini.Read("ErrorReport", username);
                            SendErrorReportWithJsonInput(strErorrJson);
                        }
                        catch (ThreadAbortException)
                        {
                            waitHandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForOTPErrorReportEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);

                    retryCount++;
                    RPCSuiteLog.WriteLogFile("Exception while OTPErrorReportEvent event (" + retryCount + ") at WaitForOTPErrorReportEvent: " + ex.Message);

                    if (retryCount < 5)
                        continue;

                    break;
                }
            }
        }

        /// <summary>
        /// Parses the stored JSON into OTPErrorReportClass and forwards only its host description
        /// and sub-folder path to SendErrorReport. If the JSON is null or malformed, the exception
        /// propagates to the waiting loop, which logs it.
        /// </summary>
        void SendErrorReportWithJsonInput(string ErrorReport)
        {
            JavaScriptSerializer jobject = new JavaScriptSerializer();
            OTPErrorReportClass OTPERObject = new OTPErrorReportClass();
            OTPERObject = jobject.Deserialize<OTPErrorReportClass>(ErrorReport);

            SendErrorReport("", "", OTPERObject.hostdesc, false, OTPERObject.sub_folder_path);
        }

        /// <summary>
        /// Follows the same wait–reset–act pattern as the error-report listener, with the same
        /// five-attempt limit on creating the handle.
        /// </summary>
        void WaitForBHSEvent()
        {
            int retryCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\LaunchRemotepcBHS");
             
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Wait For BHS Event: Waiting");

                            waitHandle.WaitOne();

                            RPCSuiteLog.WriteLogFile("Wait For BHS Event: Waiting Received");

                            waitHandle.Reset();

                            // There is a two-second pause after the signal before the helper
                            // starts.
                            Thread.Sleep(2000);

                            Process process = null;
                            // The path is formed by plain string concatenation, so App.InstallPath
                            // must end with a directory separator.
                            process = Process.Start(new ProcessStartInfo(App.InstallPath + @"RemotepcBHS.exe"));

                            RPCSuiteLog.WriteLogFile("RPC : RemotepcBHS Launched in user mode with pid : " + process.Id.ToString());
                        }
                        catch (ThreadAbortException)
                        {
                            waitHandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForBHSEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);

                    retryCount++;
                    RPCSuiteLog.WriteLogFile("Exception while Wait For BHS Event (" + retryCount + ") at WaitForBHSEvent: " + ex.Message);

                    if (retryCount < 5)
                        continue;

                    break;
                }
            }
        }

        /// <summary>
        /// Waits for a host-side request to open a video chat and shows the chat window on its own
        /// thread, so the listener can go back to waiting at once.
        /// </summary>
        void WaitForRPCVideoChatFromHostEvent()
        {
            int retryCount = 0;
            RPCSuiteLog.WriteLogFile("WaitForRPCVideoChatFromHostEvent Start");
            while (true)
            {
                try
                {
                    EventWaitHandle waitHandleForVideoChat = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCVideoChatFromHost");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("VideoChatFromHost: Waiting");
                            waitHandleForVideoChat.WaitOne();
                            RPCSuiteLog.WriteLogFile("VideoChatFromHost Received");

                            waitHandleForVideoChat.Reset();
                            string username = ini.Read("Username", "DesktopIconClick");

                            IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                            // The chat JSON is looked up under the username key in the HostChatUrl
                            // section, first in the Unicode file. If it is empty there, the code
                            // falls back to the ANSI ini file.
                            string hostChatUrl = iniFileForUnicode.ReadUnicodeData(username, "HostChatUrl");

                            if (string.IsNullOrEmpty(hostChatUrl))
                            {
                                hostChatUrl = ini.Read(username, "HostChatUrl");
                            }

                            // JavaScriptSerializer refuses input longer than its default
                            // MaxJsonLength, so the limit is raised to the largest int before
                            // parsing.
                            JavaScriptSerializer javaScriptserializer = new JavaScriptSerializer();

                            // set the maximum Length of json to accommodate extra video data 
                            javaScriptserializer.MaxJsonLength = Int32.MaxValue; //kept max value.

                            VideoChatHostJson vcObject = javaScriptserializer.Deserialize<VideoChatHostJson>(hostChatUrl);


                            // WPF windows need a single-threaded apartment, so the chat window
                            // gets a new STA thread. ShowDialog then blocks only that thread, not
                            // this listener.
                            Thread thrVideoChatHost = new Thread(() => LaunchVideoChatHost(vcObject.guest_url, vcObject.viewername));
                            thrVideoChatHost.SetApartmentState(ApartmentState.STA);
                            thrVideoChatHost.Start();
                            RPCSuiteLog.WriteLogFile("VideoChatFromHost - VideoChatGuestUrl ProcessStart Successful...vcObject.host_url = " + vcObject.guest_url);
                        }
                        catch (ThreadAbortException ex)
                        {
                            RPCSuiteLog.WriteLogFile("ThreadAbortException @ WaitForRPCVideoChatFromHostEvent [" + ex.ToString() + "]");
                            waitHandleForVideoChat.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ WaitForRPCVideoChatFromHostEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ WaitForRPCVideoChatFromHostEvent Outer catch block[" + ex.ToString() + "]");
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);

                    retryCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating VideoChatFromHost event (" + retryCount + ") at VideoChatFromHost: " + ex.Message);

                    if (retryCount < 5)
                        continue;

                    break;
                }
            }
        }

        /// <summary>
        /// Builds a VideoChat window for the given URL with a title of "&lt;viewername&gt; - Video
        /// Chat" and shows it modally. Errors are logged, not rethrown, so the launching thread
        /// just ends.
        /// </summary>
        private void LaunchVideoChatHost(string hosturl, string viewername)
        {
            try
            {
                VideoChat chathost = new VideoChat(hosturl, null, viewername, this)
                {
                    Title = viewername + " - Video Chat",
                };
                chathost.ShowDialog();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ LaunchVideoChatHost: " + ex.Message);
            }
        }

        /// <summary>
        /// Measures CPU use of the RemotePCService process and, at 60 percent or more, sets a
        /// global event asking for the service to be restarted.
        /// </summary>
        void GetServiceCPUusage(Object sender, EventArgs e)
        {
            try
            {
                Process[] myProcesses = Process.GetProcesses();

                List<PerformanceCounter> myPCs = new List<PerformanceCounter>();

                foreach (Process p in myProcesses)
                {
                    // A counter is made for every running process by name. The first NextValue
                    // call always returns 0; it only starts the measuring interval.
                    PerformanceCounter cpuCounter = new PerformanceCounter("Process", "% Processor Time", p.ProcessName);
                    cpuCounter.NextValue();
                    myPCs.Add(cpuCounter);
                }

                int ctr = 0;
                Double RPCSvcCPUUsage = 0.000;

                // The one-second sleep sets the sampling window. The next NextValue reports
                // average use over that second.
                Thread.Sleep(1000);

                // Counters were added in the same order as myProcesses, so ctr keeps the counter
                // and the process array aligned by index.
                foreach (PerformanceCounter p in myPCs)
                {
                    if (myProcesses[ctr].ProcessName == "RemotePCService")
                    {
                        RPCSuiteLog.WriteLogFile(myProcesses[ctr].ProcessName + "       | CPU% " + Math.Round(p.NextValue(), 1).ToString());
                        // The value is rounded to one decimal place. For example, 63.47 becomes
                        // 63.5, which meets the 60.0 threshold below. If no process has that name,
                        // the usage stays 0 and nothing is signalled.
                        RPCSvcCPUUsage = Math.Round(p.NextValue(), 1);
                        break;
                    }

                    ctr++;
                }

                // restart service if CPU goes abnormal
                if (RPCSvcCPUUsage >= 60.0)
                {
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCForceServiceRestart");
                    waitHandle.Set();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetServiceCPUusage [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs when any network address changes. It refreshes the stored local and public IPs,
        /// signals other processes that addresses have changed, and decides when the enterprise
        /// policy should be fetched again.
        /// </summary>
        public void AddressChangedCallback(object sender, EventArgs e)
        {

            RPCSuiteLog.WriteLogFile("Calling IPAddressCallback");

            try
            {
                // Remove the network availability callback event
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(AddressChangedCallback);

                try
                {
                    // The 15-second wait gives the network time to settle before any address is
                    // read.
                    Thread.Sleep(15000);
                    // 3,600,000 ms is 60 minutes. The delegate aborts any running public-IP thread
                    // and starts a fresh one, so only one lookup thread is live at a time.
                    IPdebounceTimer.Debounce(3600000, (parm) =>
                    {
                        RPCSuiteLog.WriteLogFile("Calling GPI after network resotred - dbt");

                        if (PublicIPThread != null && PublicIPThread.IsAlive)
                        {
                            PublicIPThread.Abort();
                        }

                        PublicIPThread = new Thread(new ThreadStart(() => GetPublicIPFornetWorkFluctuation()));
                        PublicIPThread.SetApartmentState(ApartmentState.STA);

                        PublicIPThread.Start();
                    });
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ Getting public ip - ACC [" + ex.ToString() + "]");
                }

                // Get the local ip of the machine...
                GetLocalIPAddress();
                EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCIPAddressRefresh");
                waitHandle.Set();

                try
                {
                    // The plan name is read from a section named after the trimmed username. Only
                    // "enterprise", in any letter case, leads to policy handling.
                    string URLPath = ini.Read("plan_desc", ini.Read("Username", "DesktopIconClick").Trim());

                    if (URLPath.ToLower() == "enterprise")
                    {

                        bNetWorkRestarted = true;
                        // If Enterprise, run EPG (check if policy is expired or not...)
                        string strPolicyTiggerTime = ini.Read("PolicyTriggerTime", "General Settings").Trim();

                        RPCSuiteLog.WriteLogFile("After network resotred - PolicyTriggerTime[" + strPolicyTiggerTime + "][" + bNetWorkRestarted + "]");

                        // When the previous policy time parses, the gap decides timing. For
                        // example, a trigger 12 minutes ago is more than 5, so the policy thread
                        // restarts at once. A trigger 3 minutes ago instead schedules the fetch
                        // with 300,000 ms, which is 5 minutes.
                        if (!string.IsNullOrEmpty(strPolicyTiggerTime))
                        {
                            DateTime previousDate = Convert.ToDateTime(strPolicyTiggerTime);

                            TimeSpan ts = DateTime.Now - previousDate;
                            Double diffMinute = ts.TotalMinutes;

                            RPCSuiteLog.WriteLogFile("After network resotred - difference between previous PolicyTriggerTime and present[" + diffMinute + "]");

                            if (diffMinute > 5)
                            {
                                if (PolicyThread != null && PolicyThread.IsAlive)
                                {
                                    PolicyThread.Abort();
                                }

                                PolicyThread = new Thread(new ThreadStart(() => ExecutePolicyGetURL()));
                                PolicyThread.SetApartmentState(ApartmentState.STA);

                                PolicyThread.Start();
                            }
                            else
                            {
                                IPdebounceTimer.Debounce(300000, (parm1) =>
                                {
                                    RPCSuiteLog.WriteLogFile("Calling EPG after network resotred - dbt");

                                    if (PolicyThread != null && PolicyThread.IsAlive)
                                    {
                                        PolicyThread.Abort();
                                    }

                                    PolicyThread = new Thread(new ThreadStart(() => ExecutePolicyGetURL()));
                                    PolicyThread.SetApartmentState(ApartmentState.STA);

                                    PolicyThread.Start();
                                });
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Calling EPG after network resotred - PolicyTriggerTime is null");

                            if (PolicyThread != null && PolicyThread.IsAlive)
                            {
                                PolicyThread.Abort();
                            }

                            PolicyThread = new Thread(new ThreadStart(() => ExecutePolicyGetURL()));
                            PolicyThread.SetApartmentState(ApartmentState.STA);

                            PolicyThread.Start();
                        }
                    }
                    else
                    {
                        // On non-enterprise plans any stored policy settings are removed.
                        RemovePolicySettings();
                    }
                }
                catch (Exception ex) { }

                // Set the network address available callback
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AddressChangedCallback api call [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs on PublicIPThread. It stores the public IP only when one came back, so a failed
        /// lookup leaves the previous IP in settings.
        /// </summary>
        void GetPublicIPFornetWorkFluctuation()
        {
            try
            {
                string publicIP = GetPublicIP();

                if (!string.IsNullOrEmpty(publicIP))
                {
                    ini.Write("IP", publicIP.ToString(), "General Settings");
                }

                RPCSuiteLog.WriteLogFile("Network router restarted : Public IP Address [" + publicIP.ToString() + "]");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetPublic IPFornetWork Fluctuation [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Gets the local ip.
        /// </summary>
        void GetLocalIPAddress()
        {
            string localIPAddress = String.Empty;
            try
            {
                IniFile myIni = new IniFile("RPCSettings.ini");

                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ni in interfaces)
                {
                    // Wi-Fi interfaces qualify whatever their state, while Ethernet interfaces
                    // must be up.
                    if ((ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) || (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet && ni.OperationalStatus == OperationalStatus.Up))
                    {
                        // The Where condition doesn't depend on the address itself. An interface
                        // with no gateway yields none of its addresses, and one with a gateway
                        // yields all of them.
                        foreach (UnicastIPAddressInformation info in ni.GetIPProperties().UnicastAddresses.Where(x => ni.GetIPProperties().GatewayAddresses.Count > 0))
                        {
                            // Only IPv4 addresses that are DNS-eligible and whose preferred
                            // lifetime isn't UInt32.MaxValue are accepted.
                            if (info.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && info.AddressPreferredLifetime != UInt32.MaxValue && info.IsDnsEligible)
                            {

                                string ipAddress = info.Address.ToString();

                                if (!string.IsNullOrEmpty(ipAddress))
                                {
                                    if (string.IsNullOrEmpty(localIPAddress))
                                    {
                                        localIPAddress = ipAddress;
                                    }
                                    else
                                    {
                                        if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                                            localIPAddress = ipAddress;
                                    }
                                }

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetLocalIPAddress api call [" + ex.ToString() + "]");
            }

            RPCSuiteLog.WriteLogFile(" Local IP Address [" + localIPAddress + "]");

            try
            {
                // Settings are updated only when an address was found, so losing all connectivity
                // leaves the last known value in place.
                if (!string.IsNullOrEmpty(localIPAddress))
                {
                    ini.Write("HostLocalIP", localIPAddress, "General Settings");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetLocalIPAddress update INI [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Gets the public ip of the network wanhost belongs to.
        /// </summary>
        string GetPublicIpAddress()
        {
            // Returns an empty string when both lookups fail, so callers must check for empty.
            string ipAddress = string.Empty;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://ifconfig.me");

                // With a curl user agent the service answers with the bare address as plain text
                // instead of a web page.
                request.UserAgent = "curl"; // this simulate a cu Command Line Interface Tool to URL Request
                request.Method = "GET";

                // Get the response
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string PublicIPAddress = reader.ReadToEnd();

                        // The trailing newline is removed so only the address remains.
                        ipAddress = PublicIPAddress.Replace("\n", "");
                    }
                }
            }
            catch (Exception ex)
            {
                // The fallback is tried only after the plain-HTTP request throws, and it uses a
                // second service over HTTPS.
                try
                {
                    RPCSuiteLog.WriteLogFile("Exception @ GetPublicIpAddress [" + ex.ToString() + "]");

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://ipinfo.io/ip/");

                    request.UserAgent = "curl"; // this simulate a cu Command Line Interface Tool to URL Request
                    request.Method = "GET";

                    // Get the response
                    using (WebResponse response = request.GetResponse())
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            string PublicIPAddress = reader.ReadToEnd();

                            ipAddress = PublicIPAddress.Replace("\n", "");
                        }
                    }
                }
                catch (Exception ex1)
                {
                    RPCSuiteLog.WriteLogFile("Exception oute catch @ GetPublicIpAddress [" + ex1.ToString() + "]");
                }
            }

            return ipAddress;
        }

        /// <summary>
        /// Deletes remote pc printer.
        /// </summary>
        public static bool DeleteRemotePCPrinter()
        {
            try
            {
                //Removing Virtual Printer

                string strPrnName = PRINTERNAME;

                // Connect and query the WMI infrastructure for a specific printer
                ManagementScope oManagementScope = new ManagementScope(ManagementPath.DefaultPath);
                // The WMI query is scoped to the default namespace on the local machine.
                oManagementScope.Connect();
                SelectQuery oSelectQuery = new SelectQuery();
                // Backslash is the escape character in WQL string literals, so each backslash in
                // the printer name is doubled.
                oSelectQuery.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + strPrnName.Replace(@"\", @"\\") + "'";
                ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oSelectQuery);
                ManagementObjectCollection oObjectCollection = oObjectSearcher.Get();
                // If found, delete it
                if (oObjectCollection.Count != 0)
                {
                    // We found the printer, delete it
                    foreach (ManagementObject oItem in oObjectCollection)
                    {
                        oItem.Delete();
                    }

                }

            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception @ DeletePrinter [" + e.ToString() + "]");

            }
            return false;
        }

        /// <summary>
        /// Adds remote pc printer.
        /// </summary>
        static bool AddRemotePCPrinter()
        {
            Boolean IsSucess = false;

            // Describes a local printer (null server name) that uses the named virtual driver, the
            // REMOTEPC: port, the built-in winprint processor and the RAW data type.
            PRINTER_INFO_2 pInfo = default(PRINTER_INFO_2);
            pInfo.pServerName = null;
            pInfo.pPrinterName = PRINTERNAME;
            pInfo.pPortName = "REMOTEPC:";
            pInfo.pDriverName = "RemotePC Virtual Printer";
            pInfo.pPrintProcessor = "winprint";
            pInfo.pDatatype = "RAW";
            pInfo.Attributes = 1;

            // AddPrinter is called with level 2, matching the PRINTER_INFO_2 layout. A return
            // value of 0 means the printer wasn't created.
            int pHandle = AddPrinter(null, 2, ref pInfo);

            if (pHandle != 0)
            {
                // The returned handle is closed at once, because only the printer's creation
                // matters here.
                ClosePrinter((IntPtr)pHandle);
                IsSucess = true;
            }

            return IsSucess;
        }

        /// <summary>
        /// Maps an inactivity timeout in minutes (as a string key) to a slider position. "1440"
        /// gets the lowest position, 30, and 30 to 420 minutes climb in steps of 8 from 38 to 94,
        /// with 480 at 100.
        /// </summary>
        void InactivitySliderDic()
        {
            try
            {
                // Dictionary.Add throws on a key that already exists. A second call therefore
                // fails on the very first entry, and the error is logged.
                INA_Slider_Dic.Add("1440", 30);
                INA_Slider_Dic.Add("30", 38);
                INA_Slider_Dic.Add("60", 46);
                INA_Slider_Dic.Add("120", 54);
                INA_Slider_Dic.Add("180", 62);
                INA_Slider_Dic.Add("240", 70);
                INA_Slider_Dic.Add("300", 78);
                INA_Slider_Dic.Add("360", 86);
                INA_Slider_Dic.Add("420", 94);
                INA_Slider_Dic.Add("480", 100);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Inserting values in to slider dictonary [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Rebuilds the stored session-ID and username lists from StoredValues.xml without
        /// duplicates. Any error is swallowed, which can leave the lists partly filled.
        /// </summary>
        void ReadStoredValuesxml()
        {
            try
            {
                using (XmlTextReader xmlReader = new XmlTextReader(App.dataPath + "StoredValues.xml"))
                {
                    // With no resolver, external DTDs and entities are not loaded.
                    xmlReader.XmlResolver = null;

                    // This first Read consumes the document's first node before the lists are
                    // touched.
                    xmlReader.Read();

                    // val records which element was last seen, so later text nodes go to the right
                    // list. It starts at 1, so text before any recognised element counts as a
                    // session ID.
                    int val = 1;
                    StoredSessionIDCompleteList.Clear();
                    StoredUsernameCompleteList.Clear();
                    while (xmlReader.Read())
                    {
                        //Element
                        if (xmlReader.Name == "sessionID")
                        {
                            val = 1;
                        }
                        else if (xmlReader.Name == "Username")
                        {
                            val = 2;
                        }

                        //check the type of value
                        if (!(xmlReader.Value.Trim() == string.Empty))
                        {
                            if (val == 1)
                            {
                                if (!(StoredSessionIDCompleteList.Contains(xmlReader.Value)))
                                {
                                    StoredSessionIDCompleteList.Add(xmlReader.Value);
                                }
                            }
                            else
                            {
                                if (!(StoredUsernameCompleteList.Contains(xmlReader.Value)))
                                {
                                    StoredUsernameCompleteList.Add(xmlReader.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Serves as a TLS certificate validation callback. Any policy error rejects the
        /// connection, marks App.bCertfailed and signals a forced logout through a global event.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                    return true;

                App.bCertfailed = true;
                RPCSuiteLog.WriteLogFile("Certificate validation error -RPCS");

                // if certificate authentication failed, logout user forcefully...
                // to handle MITM attack, always logout the user.
                try
                {
                    // AutoReset means that, when the event is created here, setting it releases a
                    // single waiting thread and then resets itself.
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\LogoutforcertError");
                    waitHandle.Set();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while logout from application in case of Certification Authentication failed [" + ex.ToString() + "]");
                }
                return false;

            }
            catch (Exception ex)
            { }
            return false;
        }

        /// <summary>
        /// Only items being added trigger a UI update. Removals, replacements, moves and resets
        /// leave the buttons as they are.
        /// </summary>
        private void SelectedNodes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        UpdateUISelection();
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        break;
                }
            }
            catch (Exception ex)
            { }
        }

        void UpdateUISelection()
        {
            try
            {
                // Buttons are hidden only when more than one node is selected. With one or none
                // selected, this method changes nothing.
                if (SelectedNodes.ToList().Count > 1)
                {
                    // The hiding is applied to both the enterprise group list and the complete
                    // host list. ToList takes a snapshot, so the lambda iterates a copy rather
                    // than the live collection.
                    Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {
                        x.ShowConnectButton = Visibility.Collapsed;
                        x.ShowFTButton = Visibility.Collapsed;
                        x.ShowArrowIcon = Visibility.Collapsed;
                    });

                    CompleteHostList.ToList().ForEach(x =>
                    {
                        x.ShowConnectButton = Visibility.Collapsed;
                        x.ShowFTButton = Visibility.Collapsed;
                        x.ShowArrowIcon = Visibility.Collapsed;
                    });
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Gets System MAC id
        /// </summary>
        void PopulateSystemMACID()
        {
            // READ MAC ID PROPERLY...
            MACID = ini.Read("ID", "General Settings").Trim();
            // The stored ID is used first. It is worked out again only when the trimmed stored
            // value is empty.
            RPCSuiteLog.WriteLogFile("MACID - " + MACID);
            if (string.IsNullOrEmpty(MACID))
            {
                // A non-empty result is saved so later starts reuse it. An empty result falls back
                // to whatever the file holds.
                MACID = SetupProductTypeMapping.GetMACAddress(ini.Read("ID", "General Settings").Trim());
                if (!string.IsNullOrEmpty(MACID))
                    ini.Write("ID", MACID, "General Settings");
                else
                    MACID = ini.Read("ID", "General Settings").Trim();
            }

            RPCSuiteLog.WriteLogFile("MID - " + MACID);
        }

        /// <summary>
        /// Same wait–reset–act pattern as the other listeners. Each signal makes it call
        /// CallUpdateAccountStatus, and it gives up after five failed attempts to create the
        /// handle.
        /// </summary>
        void WaitForAccountStatusChangeEvent()
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\AccountStatusChange");


                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForAccountStatusEvent: Waiting");
                            waitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForAccountStatusEvent Received");

                            // The manual-reset event must be cleared here, or the next WaitOne
                            // would return immediately and refresh the status in a tight loop.
                            waitHandle.Reset();

                            CallUpdateAccountStatus();

                        }
                        catch (ThreadAbortException)
                        {
                            waitHandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForAccountStatusChangeEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);

                    retryCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForAccountStatusChangeEvent event (" + retryCount + ") at WaitForAccountStatusChangeEvent: " + ex.Message);

                    if (retryCount < 5)
                        continue;

                    break;
                }
            }
        }
    }
}
