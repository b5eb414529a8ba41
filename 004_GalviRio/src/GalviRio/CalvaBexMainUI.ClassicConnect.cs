/*
 * Starts a remote connection to a host chosen in the main window, either by handing it to the
 * performance viewer or by launching a separate classic viewer process. LaunchConnectionToHost is
 * the hub: it checks block time, account suspension, scheduler rules and authentication, then
 * takes either the performance path or the classic path. The classic path writes per-host settings
 * into the shared ConfigurationIniFile singleton, keyed by machine ID and by the Base64 host
 * description, and only then builds the encrypted argument string and starts the viewer
 * executable. A launched viewer is recorded in the active connection list, and its Exited event
 * puts a closed message on the CoreViewerPipeMessageQue. The performance path also keeps a
 * per-machine timing entry in _performanceConnectionTimeInfo.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Drawing.Imaging;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Text;
using System.Windows.Controls;

using System.Threading;
using System.Threading.Tasks;


#endregion

namespace GalviRio
{
    /// <summary>
    /// This class has most of the business logic code that is handled in the
    /// CalvaBex main screen
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region  ConnectToHost




        /// <summary>
        /// Handles a double-click on a host row. The sender's DataContext must be a
        /// RemoteHostModel. If the sender is not a FrameworkElement, reading DataContext throws a
        /// NullReferenceException, which the catch below logs, and no connection starts.
        /// </summary>
        private void ConnectToHostOnDoubleClick(object sender)
        {
            try
            {
                // A false result from the network check ends the handler before the upgrade check
                // or any host lookup runs.
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                // When the account needs an upgrade, the handler stops here and nothing is
                // connected.
                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                RemoteHostModel hostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;

                // A connection starts only for a row that is not the self-computer entry, has no
                // pending display message, and currently shows its connect button.
                if (hostItem != null && hostItem != null && hostItem.ShowSelfComputer != Visibility.Visible && string.IsNullOrEmpty(hostItem.DisplayMessage) && IsConnectButtonVisible(hostItem))
                {
                    // The version check only decides the isPerformanceConnect flag. Both branches
                    // go through LaunchConnectionToHost.
                    if (VersionCheckForPerformanceHost(hostItem))
                    {
                        LaunchConnectionToHost(hostItem, true);
                    }
                    else
                    {
                        LaunchConnectionToHost(hostItem, false);
                    }
                }
            }
            catch (Exception e1)
            {
                Log.WriteLogFile("E @ ConnectToHostOnDoubleClick : " + e1.ToString());
            }
        }

        /// <summary>
        /// Runs the connection steps in a fixed order: block time, suspension check, scheduler
        /// check, clearing row messages, collapsing row buttons, session recording, the performance
        /// attempt, authentication, building the command line, clearing the old viewer, and launch.
        /// Any step that fails ends the method quietly. Exceptions are logged and not rethrown, so
        /// callers get no failure signal.
        /// </summary>
        public void LaunchConnectionToHost(RemoteHostModel hostItem, bool isPerformanceConnect, string shortcutHandle = "", bool isConnectionPool = false, bool isSendMsgToForSchHost = true, bool isSwitchFromPerformance = false, ActiveConnectionDetails activeConnectionDetails = null, bool isWebLauncherConnection = false)
        {
            try
            {
                Log.WriteLogFile("CoreViewer Launch Host : " + hostItem.HostName + ", PerfViewer: " + isPerformanceConnect + ", Link: " + isWebLauncherConnection);
                // Filled through ref by IsBlockTimeExpired, and used only to build the wait
                // message when the block has not yet expired.
                int blockTimeInSeconds = 0;

                // While the block is active, the message goes onto the host row and the method
                // returns before any validation, recording or launch happens.
                if (!IsBlockTimeExpired(hostItem, ref blockTimeInSeconds))
                {
                    // A GroupInfo of "-2" is passed as the enterprise flag to the error display.
                    bool isEnterPriseHost = hostItem.GroupInfo == "-2";
                    string msg = GetBlockTimeMessage(blockTimeInSeconds, hostItem.HostName);

                    PopulateErrorMsgForHost(hostItem, msg, isEnterPriseHost, false);
                    return;
                }

                // On a false result ValidateConnectionToHost has already put the suspension
                // message on the row, so nothing else is needed here.
                if (ValidateConnectionToHost(hostItem, isPerformanceConnect))
                {
                    // The scheduler check is skipped when the caller passes isSendMsgToForSchHost
                    // as false, or when the host is not a scheduler item.
                    if (isSendMsgToForSchHost && hostItem.IsSchedulerItem && !ValidateSchedulerAllowConnection(hostItem, isPerformanceConnect, isConnectionPool))
                        return;

                    // These three steps come before the performance/classic split, so both paths
                    // clear old scheduler messages, hide the row buttons and trigger session
                    // recording.
                    ClearPreviousSchedulerHostDisplayMessages(hostItem);

                    CollapseButtonsInHostGridRow(hostItem);

                    AutoSessionRecording();

                    // Returns only when the performance launch succeeds. If
                    // ProcessPerformanceConnection returns false, execution falls through to
                    // authentication and the classic viewer, so a failed performance attempt
                    // becomes a classic connection.
                    if (isPerformanceConnect && ProcessPerformanceConnection(hostItem, shortcutHandle, isConnectionPool))
                        return;

                    // Passed by ref to VerifyAuthentication. Its value after the call is not read
                    // in this method.
                    AuthenticationPopupStatus authenticationStatus = AuthenticationPopupStatus.None;

                    if (VerifyAuthentication(hostItem, ref authenticationStatus, ConnectionType.RemoteConnection, false, false, "", 0, isSwitchFromPerformance, activeConnectionDetails))
                    {
                        // The audio device check runs on the thread pool and is not awaited, so
                        // the launch does not wait for it.
                        Task.Run(() => { CommonMethods.GetInstance.CheckForAudioDevice(); });

                        // Builds the argument string and, as a side effect, writes all per-host
                        // INI keys. It must run before the viewer starts so those keys are in
                        // place when the process launches.
                        string coreViewerCmdLineArgs = PopulateINIValuesAndGetCmdForCoreViewerLaunch(hostItem);

                        // Clears the stored viewer details and the viewer and codec processes tied
                        // to this machine ID before a new viewer is started for it.
                        RemoveCoreViewerDetails(hostItem.MachineID);
                        KillCoreViewerIfRunning(hostItem.MachineID);
                        KillCodecEngineIfRunning(hostItem.MachineID);

                        // With the zip launcher, the classic package may not be present yet. In
                        // that case the prepared arguments go to WebLauncher on a background task,
                        // and the direct launch below does not run.
                        if (ProductInfo.IsZipLauncher && !WebLauncher.GetInstance.IsClassicZipDownloaded())
                        {
                            Log.WriteLogFile("Classic Zip not yet downloaded");

                            Task.Run(() => { WebLauncher.GetInstance.ValidateZipLauncherConnectionToHost(hostItem, isConnectionPool, coreViewerCmdLineArgs); });
                            return;
                        }
                        else
                        {
                            ProcessClassicConnection(hostItem, isConnectionPool, coreViewerCmdLineArgs);
                        }
                    }
                    else
                    {
                        // Authentication failed: the row buttons collapsed earlier are shown
                        // again, and a pooled connection is dropped from the scheduler pool by its
                        // ResourceSchedulerUid.
                        PopuplateButtonsHostGridRow(hostItem, true);
                        if (isConnectionPool)
                            RemoveFromSchedulerConnectionPoolDic(hostItem.ResourceSchedulerUid);
                    }                    
                }
            }
            catch (Exception e1)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ LaunchConnectionToHost : " + e1.ToString());
            }
        }

        /// <summary>
        /// Starts the classic viewer with prepared arguments, records the session, and tells the
        /// pipe queue the host is connecting. It also stores the click time and the latest
        /// connection per user. LaunchCoreViewer returns 0 when both launch methods fail. If the id
        /// lookup then fails, a null process is recorded and no Exited handler is attached, so no
        /// exit message will be queued for that session.
        /// </summary>
        public void ProcessClassicConnection(RemoteHostModel hostItem, bool isConnectionPool, string coreViewerCmdLineArgs)
        {
            Log.WriteLogFile("before Launching Coreviewer");
            var viewerProcessId = LaunchCoreViewer(coreViewerCmdLineArgs);
            Log.WriteLogFile("After Launching Coreviewer and Pid [" + viewerProcessId + "]");

            // The Process object from Process.Start is disposed inside LaunchCoreViewer, so the
            // running viewer is looked up again by id to get an object whose Exited event can be
            // watched.
            Process coreViewerProcess = GetCoreViewerProcesssWithID(viewerProcessId);

            ActiveConnectionDetails activeConnectionDetails = PopulateSessionDetailsForHost(hostItem, false, isConnectionPool, coreViewerProcess);
            AddDeatilsToActiveConnectionList(activeConnectionDetails);

            if (coreViewerProcess != null)
            {
                // Exited is only raised when EnableRaisingEvents is true, so the flag must be set
                // before the handler can ever fire.
                coreViewerProcess.EnableRaisingEvents = true;
                coreViewerProcess.Exited += CoreViewerProcess_Exited;
            }

            // Pipe fields are separated by '|': message kind, machine ID, status text, host name.
            // For example, machine "M1" and host "Desk" give "Connecting|M1|Connecting...|Desk".
            string pipemessage = CoreViewerPipeMsg.Connecting.ToString() + "|" + hostItem.MachineID + "|Connecting...|" + hostItem.HostName;
            CoreViewerPipeMessageQue.GetInstance.EnqueMessage(pipemessage);

            // Local time as a 14-digit string with the year first, formatted with the invariant
            // culture, so the text does not depend on regional settings and sorts in time order.
            string time = DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            var user = GetLoggedInUserName();
            ConfigurationIniFile.GetInstance.Write("ConnectButtonClickTime", time, user);

            string connectionMessage = "Latest Classic Connection : " + hostItem.HostName;
            // The same LatestConnection key is written by the performance path, so it holds
            // whichever connection type ran last for this user.
            ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("LatestConnection", connectionMessage, user);
        }

        /// <summary>
        /// Attempts a performance viewer connection. It records the session first, resets the
        /// host's timing entry, then sends the ConnectToHost command. It returns true only when
        /// sending succeeds. On failure it runs the codec-closed handling for the machine and
        /// returns false, and the caller then continues with a classic launch.
        /// </summary>
        private bool ProcessPerformanceConnection(RemoteHostModel hostItem, string shortcutHandle, bool isConnectionPool)
        {
            ActiveConnectionDetails activeConnectionDetails = PopulateSessionDetailsForHost(hostItem, true, isConnectionPool);
            AddDeatilsToActiveConnectionList(activeConnectionDetails);

            _performanceConnectionTimeInfo.Remove(hostItem.MachineID);
            // The fresh entry starts at the current UTC time with ErrorCode 100 and the text
            // "Connection", replacing any earlier entry for this machine.
            _performanceConnectionTimeInfo[hostItem.MachineID] = new PerformanceConnectionTimeInfo { StartTime = DateTime.UtcNow, ErrorCode = 100, ErrorDescription = "Connection" };
            
            var result = SendProtocolToPerformanceViewer(hostItem, RemotePCPerformanceCommand.ConnectToHost, shortcutHandle);

            if (result)
            {
                Log.WriteLogFile("CoreViewer Launch : Performance Viewer Launched So Return : " + hostItem.HostName);

                var user = GetLoggedInUserName();
                string connectionMessage = "Latest Performance Connection : " + hostItem.HostName;
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("LatestConnection", connectionMessage, user);

                return true;
            }
            else
            {
                ProcessCodecConnectionClosedMessage(hostItem.MachineID);
            }

            return false;
        }

        /// <summary>
        /// Performance connections always pass. Classic connections pass unless BlockMessage is
        /// exactly "1", in which case the suspension message is shown and false is returned. An
        /// exception also yields false.
        /// </summary>
        private bool ValidateConnectionToHost(RemoteHostModel hostItem, bool isPerformanceConnect)
        {
            try
            {
                bool isEnterPriseHost = hostItem.GroupInfo == "-2";

                if (isPerformanceConnect)
                {
                    return true;
                }
                else if (hostItem.BlockMessage != "1")
                {
                    return true;
                }
                else
                {
                    PopulateErrorMsgForHost(hostItem, Properties.strings.String_YourAccountHasBeenSuspendedMessage, isEnterPriseHost, false);
                    Log.WriteLogFile("CoreViewer Launch Host Account Suspended : " + hostItem.HostName);
                    return false;
                }
            }
            catch (Exception ValidateConnectionToHost)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ ValidateConnectionToHost : " + ValidateConnectionToHost.ToString());
            }

            return false;
        }

        /// <summary>
        /// Writes every per-host INI key the viewer launch uses, then builds the argument string.
        /// Most keys are written twice, under the machine ID section and under the Base64 host
        /// description section. Because the return value is assigned only in the last step, any
        /// exception before it makes the method return an empty string.
        /// </summary>
        private string PopulateINIValuesAndGetCmdForCoreViewerLaunch(RemoteHostModel hostItem)
        {
            string coreViewerCmdLineArgs = string.Empty;

            try
            {
                string hostDesc = hostItem.HostName;
                string machineID = hostItem.MachineID;
                string machineOS = hostItem.HostOS.ToString();
                string hostOSVersion = hostItem.HostOSVersion;
                string hostVersion = hostItem.Version;
                int iHostVersion = hostItem.iHostVersion;
                string hostUserTopic = hostItem.UserName;
                string hostIPAddress = hostItem.HostIPAddress;
                string hostPublicIP = hostItem.Flag2;
                string hostProxy = hostItem.Proxy;
                // Sound support depends only on the host version number and the integer OS type;
                // see CheckForSoundSupport.
                bool isSoundSupported = CheckForSoundSupport(iHostVersion, hostItem.HostOS);
                string hostKey = hostItem.Flag5;

                string hostWindowsUserName = hostItem.Flag8;

                string user = GetLoggedInUserName();
                // Two tokens are read. The one from the INI file is written only as TokenOwner in
                // link mode. The one from GetLoggedInToken is placed on the command line.
                string accessToken = ConfigurationIniFile.GetInstance.Read(user, "AT");

                string accessToken1 = GetLoggedInToken();
                string brokerIP = GetLoggedInBroker();

                // Base64 text contains only letters, digits, '+', '/' and '=', so this value
                // serves as an INI section name for any host name.
                string encHostDesc = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
          
                bool isSpecialCharInHostDesc = UnicodeConversionUtility.GetInstance.IsSpecialCharacter(hostDesc);

                // The public IP writes have their own try, so a failure here is logged and the
                // rest of the keys are still written.
                try
                {
                    if (!string.IsNullOrEmpty(hostPublicIP))
                    {
                        // Keeps only the text before the first colon. For example, "hostaddr:5000"
                        // becomes "hostaddr"; a value with no colon is used whole.
                        string publicIP = hostPublicIP.Split(new char[] { ':' })[0];
                        ConfigurationIniFile.GetInstance.Write("hostpublicIP", publicIP, encHostDesc);
                        ConfigurationIniFile.GetInstance.Write("hostpublicIP", publicIP, machineID);
                    }
                    else
                    {
                        Log.WriteLogFile("CoreViewer Launch : Host public ip empty");
                    }
                }
                catch (Exception publicIPException)
                {
                    Log.WriteLogFile("CoreViewer Launch : Exception @ hostgetting public ip [" + publicIPException.ToString() + "]");
                }

                // An empty host IP is replaced so that FTHostIPAddress and the host IP argument
                // are never empty.
                if (string.IsNullOrEmpty(hostIPAddress))
                {
                    Log.WriteLogFile("CoreViewer Launch : hostipaddress empty - so setting [1.1.1.1]");
                    hostIPAddress = "1.1.1.1";
                }

                DefaultKeyCheck(hostItem);

                WriteBestProxies(hostProxy, hostDesc, machineID, encHostDesc);

                ConfigurationIniFile.GetInstance.Write("HostOS", machineOS, encHostDesc);
                ConfigurationIniFile.GetInstance.Write("HostOS", machineOS, machineID);
                ConfigurationIniFile.GetInstance.Write("Attended", "0", machineID);
                ConfigurationIniFile.GetInstance.Write("HostOSDetails", hostOSVersion, machineID);
                ConfigurationIniFile.GetInstance.Write("HostOSDetails", hostOSVersion, encHostDesc);
                ConfigurationIniFile.GetInstance.Write("FTHostIPAddress", hostIPAddress, machineID);
                ConfigurationIniFile.GetInstance.Write("HostVersion", hostVersion, encHostDesc);
                ConfigurationIniFile.GetInstance.Write("HostMachineID", machineID, encHostDesc);

                ConfigurationIniFile.GetInstance.Write("Flag8", hostWindowsUserName, machineID);

                // UnicodeHD is set to "1" or "0" from the same special-character test that later
                // adds HOSTDESC_UNICODE to the command line, so the INI flag and the argument
                // agree.
                if (isSpecialCharInHostDesc)
                {
                    ConfigurationIniFile.GetInstance.Write("UnicodeHD", "1", encHostDesc);
                    ConfigurationIniFile.GetInstance.Write("UnicodeHD", "1", machineID);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("UnicodeHD", "0", encHostDesc);
                    ConfigurationIniFile.GetInstance.Write("UnicodeHD", "0", machineID);
                }

                // Yields "GO_LAN:UNATTENDED" or "GO_TCP:UNATTENDED"; see GetConnectionType.
                string connectionLanOrTcp = GetConnectionType(hostPublicIP);

                // With a Windows user set on the host, the AWL section records "<Base64
                // description>|<Flag5>". Otherwise the entry is cleared to empty.
                if (!string.IsNullOrEmpty(hostItem.HostOSUser))
                {
                    ConfigurationIniFile.GetInstance.Write("connectedhost", encHostDesc + "|" + hostKey, "AWL");
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("connectedhost", "", "AWL");
                }

                // Converting to UTF-16 bytes and back returns the same text for well-formed
                // strings. The Unicode-aware writer then stores it, and any exception here is
                // ignored so the method continues.
                try
                {
                    byte[] unicodeBytes = Encoding.Unicode.GetBytes(hostDesc);
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("HostDesc", Encoding.Unicode.GetString(unicodeBytes), machineID);
                }
                catch (Exception HostDescrWrite)
                {
                }

                // Only for a link-launched process: stores the token owner, idle timeout and
                // encrypted user topic, may force TCP and send a session message, and creates the
                // named pipe for this machine.
                if (WebLauncher.IsLinkProcess)
                {
                    ConfigurationIniFile.GetInstance.Write("TokenOwner", accessToken, encHostDesc);

                    ConfigurationIniFile.GetInstance.Write("Inactivity", WebLauncher.GetInstance.sessionIdleTimeOut, "RPCAppLauncher");


                    ConfigurationIniFile.GetInstance.Write("userTopicID", EncryptCommandLinePara(hostItem.UserName), "WebLauncher");

                    if (hostItem.IsSchedulerItem)
                    {
                        // Swapping only the prefix keeps the suffix, so "GO_LAN:UNATTENDED"
                        // becomes "GO_TCP:UNATTENDED".
                        connectionLanOrTcp = connectionLanOrTcp.Replace("GO_LAN", "GO_TCP");
                        Log.WriteLogFile("app launcher : scheduler host making TCP connection as default");
                    }

                    // With SendClassicMsgTo set to "1" and a TCP connection, the H265 check runs
                    // first and blocks this thread for up to two seconds. The session message is
                    // then sent on a background task.
                    if (ConfigurationIniFile.GetInstance.Read("SendClassicMsgTo", "General Settings") == "1")
                    {
                        Log.WriteLogFile("app launcher : Send Classic Msg To is enabled");
                        if (connectionLanOrTcp.Contains("GO_TCP"))
                        {
                            CheckH265SupportOrNot();

                            Task.Run(() => { new FilleTransferMessageTo().SendSessionMessageToHost(hostItem); });
                        }
                    }
                    // The pipe name is "ApplauncherPipe_" plus the machine ID. It is stored under
                    // the machine ID section before the pipe is created.
                    string pipeName = "ApplauncherPipe_" + hostItem.MachineID;
                    ConfigurationIniFile.GetInstance.Write("Pipe", pipeName, hostItem.MachineID);
                    CreateCoreviewerPipe(pipeName);
                }

                PopulateFlag12Values(hostItem);
         
                // An empty moduleType means the scheduler keys are written without a suffix.
                PopulateSchedulerHostDetails(hostItem, string.Empty);
                
                // The argument order is fixed by GetCommandLineParameters, which takes the
                // possibly adjusted hostIPAddress and connectionLanOrTcp values from above.
                coreViewerCmdLineArgs = GetCommandLineParameters(machineID, hostDesc, machineOS, hostVersion, iHostVersion, hostOSVersion, hostUserTopic, hostItem.HostKey, hostItem.HostOSUser, hostItem.HostOSPass, hostIPAddress, isSoundSupported, accessToken1, connectionLanOrTcp, brokerIP);
            }
            catch (Exception PopulateINIValuesAndGetCmdForCoreViewerLaunch)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ PopulateINIValuesAndGetCmdForCoreViewerLaunch : " + PopulateINIValuesAndGetCmdForCoreViewerLaunch.ToString());
            }

            return coreViewerCmdLineArgs;
        }

        /// <summary>
        /// Stores the raw Flag12 JSON, then copies each known field (bhs, rs, ft, uc, ls, bri, vo)
        /// to its own key under the machine ID section. A missing field clears its key. An empty
        /// Flag12 clears every key and sets FTAllowed to "1". If parsing throws, the error and raw
        /// text are logged and every key after the raw one keeps its earlier value. A null parse
        /// result writes only the raw value.
        /// </summary>
        private void PopulateFlag12Values(RemoteHostModel hostItem)
        {
            try
            {
                ConfigurationIniFile.GetInstance.Write("Flag12", hostItem.Flag12, hostItem.MachineID);

                if (!string.IsNullOrEmpty(hostItem.Flag12))
                {
                    Flag12JsonClass flag12Json = Newtonsoft.Json.JsonConvert.DeserializeObject<Flag12JsonClass>(hostItem.Flag12);

                    if (flag12Json != null)
                    {
                        if (!string.IsNullOrEmpty(flag12Json.bhs))
                        {
                            ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", flag12Json.bhs, hostItem.MachineID);
                            // The bhs value feeds two keys, bhs_deploy_insession and
                            // bhs_deployment, with the same text.
                            ConfigurationIniFile.GetInstance.Write("bhs_deployment", flag12Json.bhs, hostItem.MachineID);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, hostItem.MachineID);
                            ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, hostItem.MachineID);
                        }

                        if (!string.IsNullOrEmpty(flag12Json.rs))
                        {
                            ConfigurationIniFile.GetInstance.Write("rs_deployment", flag12Json.rs, hostItem.MachineID);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, hostItem.MachineID);
                        }

                        if (!string.IsNullOrEmpty(flag12Json.ft))
                        {
                            ConfigurationIniFile.GetInstance.Write("file_transfer", flag12Json.ft, hostItem.MachineID);
                            // "2" turns FTAllowed off; "0", "1" and "3" turn it on. Any other
                            // non-empty value, such as "5", is stored in file_transfer but leaves
                            // FTAllowed at whatever it held before for this machine.
                            if (flag12Json.ft == "2")
                            {
                                ConfigurationIniFile.GetInstance.Write("FTAllowed", "0", hostItem.MachineID);
                            }
                            else if (flag12Json.ft == "0" || flag12Json.ft == "1" || flag12Json.ft == "3")
                            {
                                ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", hostItem.MachineID);
                            }
                        }
                        else
                        {
                            // A JSON object without ft sets file_transfer to "1". An empty Flag12,
                            // in the else branch further down, sets file_transfer to empty; both
                            // cases set FTAllowed to "1".
                            ConfigurationIniFile.GetInstance.Write("file_transfer", "1", hostItem.MachineID);
                            ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", hostItem.MachineID);
                        }

                        if (!string.IsNullOrEmpty(flag12Json.uc))
                        {
                            ConfigurationIniFile.GetInstance.Write("copy_paste", flag12Json.uc, hostItem.MachineID);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("copy_paste", string.Empty, hostItem.MachineID);
                        }

                        if (!string.IsNullOrEmpty(flag12Json.ls))
                        {
                            ConfigurationIniFile.GetInstance.Write("ls_deployment", flag12Json.ls, hostItem.MachineID);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("ls_deployment", string.Empty, hostItem.MachineID);
                        }

                        if (!string.IsNullOrEmpty(flag12Json.bri))
                        {
                            ConfigurationIniFile.GetInstance.Write("bri_deployment", flag12Json.bri, hostItem.MachineID);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("bri_deployment", string.Empty, hostItem.MachineID);
                        }

                        if (!string.IsNullOrEmpty(flag12Json.vo))
                        {
                            ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode", flag12Json.vo, hostItem.MachineID);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode", string.Empty, hostItem.MachineID);
                        }
                    }
                }
                else
                {
                    // Empty Flag12: all nine derived keys are written, so no values from an
                    // earlier connection to this machine remain.
                    ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("file_transfer",string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("copy_paste", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("bri_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("ls_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode", string.Empty, hostItem.MachineID);
                }
            }
            catch (Exception exce)
            {
                Log.WriteLogFile("E @ Flag12 parsing [" + exce.ToString() + "][" + hostItem.Flag12 + "]");
            }
        }

        /// <summary>
        /// Writes scheduler keys for the host under its machine ID section, each key name followed
        /// by moduleType. A non-scheduler host only gets is_scheduler_host "0". A scheduler host
        /// whose group item cannot be found only gets a log line, so its existing keys are left as
        /// they were.
        /// </summary>
        private void PopulateSchedulerHostDetails(RemoteHostModel hostItem, string moduleType)
        {
            try
            {
                if (hostItem.IsSchedulerItem)
                {
                    string resourceSettings = string.Empty;
                    string schedulerSettings = string.Empty;

                    var schedulerItem = SchedulerListOperations.GetInstance.GetResourceSchedulerGroupItem(hostItem.ResourceUid, hostItem.SchedulerUid);
                    if (schedulerItem != null)
                    {
                        if (schedulerItem.resource_settings != null)
                        {
                            // Settings objects are stored as JSON text. A null object leaves the
                            // matching key empty.
                            resourceSettings = Newtonsoft.Json.JsonConvert.SerializeObject(schedulerItem.resource_settings);
                        }
                        if (schedulerItem.scheduler_settings != null)
                        {
                            schedulerSettings = Newtonsoft.Json.JsonConvert.SerializeObject(schedulerItem.scheduler_settings);
                        }

                        ConfigurationIniFile.GetInstance.Write("is_scheduler_host" + moduleType, "1", hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("resource_unique_id" + moduleType, hostItem.ResourceUid, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("scheduler_unique_id" + moduleType, hostItem.SchedulerUid, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("resource_settings" + moduleType, resourceSettings, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("scheduler_settings" + moduleType, schedulerSettings, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("scheduled_start_time" + moduleType, schedulerItem.scheduled_start_time_local, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("scheduled_end_time" + moduleType, schedulerItem.scheduled_end_time_local, hostItem.MachineID);
                        // The disconnect-at-schedule-end flag is always written as "1" for
                        // scheduler hosts.
                        ConfigurationIniFile.GetInstance.Write("session_disconnect_on_schedule_end" + moduleType, "1", hostItem.MachineID);
                        // scheduler_settings is read here without a null check. When it is null
                        // this throws, the catch logs it, the keys above stay written, and the log
                        // lines below are skipped.
                        ConfigurationIniFile.GetInstance.Write("notify_user_before_session_end_minutes" + moduleType, schedulerItem.scheduler_settings.notify_user_before_session_end_minutes.ToString(), hostItem.MachineID);

                        Log.WriteLogFile("CoreViewer Launch Resource : " + hostItem.MachineID + " - " + hostItem.ResourceUid + ", " + hostItem.SchedulerUid + ", " + resourceSettings);
                        Log.WriteLogFile("CoreViewer Launch Scheduler : " + hostItem.MachineID + " - " + hostItem.ResourceUid + ", " + hostItem.SchedulerUid + ", " + schedulerSettings);
                        Log.WriteLogFile("CoreViewer Launch Time : " + hostItem.MachineID + " - " + schedulerItem.scheduled_start_time_local + ", " + schedulerItem.scheduled_end_time_local);
                    }
                    else
                    {
                        Log.WriteLogFile("CoreViewer Launch " + hostItem.MachineID + " Details not found");
                    }
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("is_scheduler_host" + moduleType, "0", hostItem.MachineID);
                }
            }
            catch (Exception scEx)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ PopulateSchedulerHostDetails : " + scEx.ToString());
            }
        }

        /// <summary>
        /// Builds the viewer arguments as one space-separated string in a fixed order: user topic,
        /// machine ID, host key, description, "1", "0", broker IP, host IP, title description,
        /// sound flag, host version, OS version (conditional), "1", access token, connection type,
        /// then optional Windows user, Windows password, HOSTDESC_UNICODE and LAUNCH_WEB. Optional
        /// items shift the positions of later ones. The token and connection type are added without
        /// EncryptCommandLinePara. An exception yields an empty string.
        /// </summary>
        private string GetCommandLineParameters(string hostMachineID, string hostDesc, string machineOS, string hostVersion, int iHostVersion, string hostOSVersion, string hostUserTopic, string hostKey, string hostWinUserName, string hostWinPassword, string hostIPAddress, bool isSoundSupported, string accessToken, string connectionLanOrTcp, string brokerIP)
        {
            string coreViewerCmdLineArgs = string.Empty;

            try
            {
                List<string> cmdLinePara = new List<string>();

                bool isSpecialCharInHostDesc = UnicodeConversionUtility.GetInstance.IsSpecialCharacter(hostDesc);

                // The host key encoding depends on the OS and host version; GetEncrHostKey takes
                // both along with the raw key.
                string encHostKey = GetEncrHostKey(machineOS, iHostVersion, hostKey);

                string encHostDesc = EncryptCommandLinePara(hostDesc);

                string encHostDescForTitle = EncryptCommandLinePara(hostDesc);

                string encUserTopic = EncryptCommandLinePara(hostUserTopic);

                bool isWebLauncher = WebLauncher.IsLinkProcess;

                // In link mode, when the host's topic differs from the launcher's proxy topic, the
                // first argument becomes "<encrypted proxy topic>|<encrypted host topic>".
                if (WebLauncher.IsLinkProcess && hostUserTopic != WebLauncher.GetInstance.proxyTopic)
                {
                    encUserTopic = EncryptCommandLinePara(WebLauncher.GetInstance.proxyTopic) + "|" + EncryptCommandLinePara(hostUserTopic);
                }

                cmdLinePara.Add(encUserTopic);
                cmdLinePara.Add(EncryptCommandLinePara(hostMachineID));
                cmdLinePara.Add(encHostKey);
                cmdLinePara.Add(encHostDesc);
                cmdLinePara.Add(EncryptCommandLinePara("1"));
                cmdLinePara.Add(EncryptCommandLinePara("0"));
                cmdLinePara.Add(EncryptCommandLinePara(brokerIP));
                cmdLinePara.Add(EncryptCommandLinePara(hostIPAddress));
                cmdLinePara.Add(encHostDescForTitle);
                // The sound flag is "1" only when the host supports sound and the ReceiveSound
                // general setting is "1". Otherwise "0" is added.
                if (isSoundSupported && ConfigurationIniFile.GetInstance.Read("ReceiveSound", "General Settings") == "1")
                {
                    cmdLinePara.Add(EncryptCommandLinePara("1"));
                }
                else
                {
                    cmdLinePara.Add(EncryptCommandLinePara("0"));
                }
                cmdLinePara.Add(EncryptCommandLinePara(hostVersion));
                // On systems where IsWindows7orAbove is false, the OS version is left out and
                // every later argument moves one place earlier.
                if (IsWindows7orAbove) cmdLinePara.Add(EncryptCommandLinePara(hostOSVersion));
                cmdLinePara.Add(EncryptCommandLinePara("1"));
                cmdLinePara.Add(accessToken);
                cmdLinePara.Add(connectionLanOrTcp);
                if (!string.IsNullOrEmpty(hostWinUserName))
                {
                    cmdLinePara.Add(EncryptCommandLinePara(hostWinUserName));
                }
                if (!string.IsNullOrEmpty(hostWinPassword))
                {
                    cmdLinePara.Add(EncryptCommandLinePara(hostWinPassword));
                }
                if (isSpecialCharInHostDesc)
                {
                    cmdLinePara.Add("HOSTDESC_UNICODE");
                }
                if (isWebLauncher)
                {
                    cmdLinePara.Add("LAUNCH_WEB");
                }

                // The list always has at least the topic entry, so index 0 exists. The loop joins
                // the entries with single spaces; for example, ["a","b","c"] becomes "a b c".
                coreViewerCmdLineArgs = cmdLinePara[0];

                for (int i = 1; i < cmdLinePara.Count; i++)
                {
                    coreViewerCmdLineArgs = coreViewerCmdLineArgs + " " + cmdLinePara[i];
                }
            }
            catch (Exception GetCommandLineParameters)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ GetCommandLineParameters : " + GetCommandLineParameters.ToString());
            }

            return coreViewerCmdLineArgs;
        }

        /// <summary>
        /// Chooses LAN only when both the viewer's stored public IP and the host's IP (with any
        /// ":port" removed) are non-empty and equal; otherwise TCP. The ":UNATTENDED" suffix is
        /// added after the try, so it is present even when an exception is logged. Example: host
        /// "addrA:4000" and viewer "addrA" give "GO_LAN:UNATTENDED".
        /// </summary>
        private string GetConnectionType(string hostPublicIP)
        {
            string connection = "GO_TCP";
            try
            {
                if (!string.IsNullOrEmpty(hostPublicIP))
                {
                    string ip = string.Empty;

                    string myPublicIP = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");

                    if (hostPublicIP.Contains(":"))
                    {
                        ip = hostPublicIP.Substring(0, hostPublicIP.IndexOf(':'));
                    }
                    else
                    {
                        ip = hostPublicIP;
                    }

                    if (!string.IsNullOrEmpty(myPublicIP) && !string.IsNullOrEmpty(ip))
                    {
                        if (myPublicIP == ip)
                        {
                            connection = "GO_LAN";
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("CoreViewer Launch : LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                    }
                }
                else
                {
                    Log.WriteLogFile("CoreViewer Launch : LAN Enhancement : Public IP of Host is Empty");
                }
            }
            catch (Exception GetConnectionType)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ GetConnectionType : " + GetConnectionType.ToString());
            }

            connection = connection + ":UNATTENDED";

            return connection;
        }

        /// <summary>
        /// OS type 1 needs a version above 724 and OS type 2 a version above 721; any other OS type
        /// returns false. For example, (725, 1) is true, (724, 1) is false, and (722, 2) is true.
        /// </summary>
        private bool CheckForSoundSupport(int version, int osType)
        {
            return (osType == 1 && version > 724) || (osType == 2 && version > 721);
        }

        /// <summary>
        /// Starts a viewer with the single argument "H265" and waits up to 2000 ms on a named
        /// manual-reset event. Because the event is named, an existing event with that name is
        /// opened rather than a new one created. The WaitOne result is not checked, so the
        /// completion log line is written after a signal and after a timeout alike.
        /// </summary>
        private void CheckH265SupportOrNot()
        {
            try
            {
                LaunchCoreViewer("H265");
                EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_H265_FROM_COREVIEWER);
                eventWaitHandle.WaitOne(2000);
                Log.WriteLogFile("Received event from Coreviewer H265 CheckCompleted");
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ CheckH265SupportOrNot " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the new viewer's process id, or 0 when both launch methods fail. Process.Start
        /// is tried first. If it throws, the launch is retried through ImpersonationUtils with the
        /// exe name followed by the arguments.
        /// </summary>
        public int LaunchCoreViewer(string cmdLine)
        {
            int processId = 0;

            // exeName is passed by ref and may be changed to the legacy exe name, so the
            // impersonation fallback uses the same exe that the resolved path points to.
            string exeName = GetCoreViewerExeName() + ".exe";

            string coreViewerLaunchPath = GetCoreViewerLaunchPath(ref exeName);

            Log.WriteLogFile("CoreViewer Launch : exe path : " + coreViewerLaunchPath);

            try
            {
                // The Process object is disposed right after its Id is read. Callers re-acquire
                // the process by id when they need to watch it.
                using (var prostart = Process.Start(new ProcessStartInfo(coreViewerLaunchPath, cmdLine)))
                {
                    processId = prostart.Id;
                    Log.WriteLogFile("CoreViewer Launch : Launched in user mode with pid : " + processId);
                    Log.WriteLogFile("CoreViewer Launch : Launched cmdLine : " + cmdLine);
                }
            }
            catch (Exception Ex)
            {
                try
                {
                    Log.WriteLogFile("CoreViewer Launch : Exception while launching [" + Ex.ToString() + "], so going with Impersonation method  ");

                    processId = ImpersonationUtils.LaunchAsCurrentUser(exeName + " " + cmdLine, exeName, coreViewerLaunchPath);

                    Log.WriteLogFile("CoreViewer Launch : Launched in user mode after Impersonation : " + processId);
                }
                catch (Exception loginExcep)
                {
                    Log.WriteLogFile("CoreViewer Launch : Exception while launching with Impersonation method  [" + loginExcep.ToString() + "]");
                }
            }

            return processId;
        }

        /// <summary>
        /// Resolves the full viewer exe path. It starts from the folder of the running assembly, or
        /// the classic zip folder under the zip launcher. When the per-user CoreviewerClassicMenu
        /// setting is "1" and the legacy exe exists, it switches exeName to the legacy name.
        /// Otherwise it uses the normal name.
        /// </summary>
        private string GetCoreViewerLaunchPath(ref string exeName)
        {
            string coreViewerLaunchPath = string.Empty;
            string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();

            // Keeps the path through its last backslash, so "dir\app.exe" becomes "dir\".
            // GetRPCCoreviewerPath needs this trailing separator because it joins paths by plain
            // concatenation.
            string coreViewerEXEPath = exePath.Substring(0, exePath.LastIndexOf('\\') + 1);

            var user = GetLoggedInUserName();

            if (ProductInfo.IsZipLauncher)
            {
                coreViewerEXEPath = WebLauncher.GetInstance.GetClassicZipPath();
            }

            var CoreviewerClassicMenu = ConfigurationIniFile.GetInstance.Read("CoreviewerClassicMenu", user);
            

            if (CoreviewerClassicMenu == "1")
            {
                // The legacy name is the normal exe name with "L" appended before ".exe".
                string legacyCoreViewerName = GetCoreViewerExeName(true) + ".exe";
                string legacyCoreViewerPath = GetRPCCoreviewerPath(legacyCoreViewerName, coreViewerEXEPath);
                if (File.Exists(legacyCoreViewerPath))
                {
                    exeName = legacyCoreViewerName;
                    coreViewerLaunchPath = legacyCoreViewerPath;
                }
                else
                {
                    Log.WriteLogFile("CoreViewer Launch Old Menu Item CoreViewer doesn't exist : " + coreViewerLaunchPath);
                    coreViewerLaunchPath = GetRPCCoreviewerPath(exeName, coreViewerEXEPath);
                }
            }
            else
            {
                coreViewerLaunchPath = GetRPCCoreviewerPath(exeName, coreViewerEXEPath);
            }

            return coreViewerLaunchPath;
        }

        /// <summary>
        /// Picks the folder for the viewer exe. A Store app uses its application data path. A
        /// 64-bit OS uses the install folder when the three codec DLLs are present there, or else
        /// its "legacy\" subfolder. A 32-bit OS uses the install folder directly. installPath must
        /// end with a separator.
        /// </summary>
        private string GetRPCCoreviewerPath(string exeName, string installPath)
        {
            string coreViewerLaunchPath = string.Empty;
            if (!IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    if (IsRPCCoreViewer64BitDllsExists(installPath))
                    {
                        coreViewerLaunchPath = installPath + exeName;

                    }
                    else
                    {
                        coreViewerLaunchPath = installPath + @"legacy\" + exeName;

                    }
                }
                else
                {
                    coreViewerLaunchPath = installPath + exeName;
                }
            }
            else
            {
                coreViewerLaunchPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath() + exeName;
            }

            return coreViewerLaunchPath;
        }

        /// <summary>
        /// Returns true only when all three named DLLs exist directly in installPath. Any missing
        /// file, or an exception during the checks, gives false.
        /// </summary>
        public bool IsRPCCoreViewer64BitDllsExists(string installPath)
        {
            bool IsRPCCoreViewer64BitDllsExists = false;
            try
            {

                string avcodecDllPath = installPath + "avcodec-59.dll";
                string avfilterDllPath = installPath + "avfilter-8.dll";
                string avformatDllPath = installPath + "avformat-59.dll";

                Log.WriteLogFile("CoreViewer Launch : avcodec-59.dll path  [" + avcodecDllPath + "]");
                Log.WriteLogFile("CoreViewer Launch : avfilter-8.dll path  [" + avfilterDllPath + "]");
                Log.WriteLogFile("CoreViewer Launch : avformat-59.dll path [" + avformatDllPath + "]");

                bool avformatDllExists = false;
                bool avfilterDllExists = false;
                bool avcodecDllExists = false;

                if (File.Exists(avcodecDllPath))
                {
                    avcodecDllExists = true;
                    Log.WriteLogFile("CoreViewer Launch : avcodec-59.dll copied");
                }
                if (File.Exists(avfilterDllPath))
                {
                    avfilterDllExists = true;
                    Log.WriteLogFile("CoreViewer Launch : avfilter-8.dll copied");
                }
                if (File.Exists(avformatDllPath))
                {
                    avformatDllExists = true;
                    Log.WriteLogFile("CoreViewer Launch : avformat-59.dll copied");
                }

                if (avcodecDllExists && avfilterDllExists && avformatDllExists)
                {
                    IsRPCCoreViewer64BitDllsExists = true;
                }
                else
                {
                    Log.WriteLogFile("CoreViewer Launch : 64 bit dlls not ready");
                }

            }
            catch (Exception IsCoreViewer64BitDllsExists)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ IsRPCCoreViewer64BitDllsExists : " + IsCoreViewer64BitDllsExists.ToString());
            }

            return IsRPCCoreViewer64BitDllsExists;
        }

        /// <summary>
        /// A 64-bit process (pointer size 8) or a 32-bit process under WOW64 (where
        /// PROCESSOR_ARCHITEW6432 is set) reads ProgramFiles(x86). A 32-bit process on a 32-bit OS
        /// reads ProgramFiles. An exception yields an empty string.
        /// </summary>
        public string ProgramFilesx86()
        {
            string programFilesx86Path = string.Empty;
            try
            {
                if ((8 == IntPtr.Size)
                    || (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    programFilesx86Path = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    programFilesx86Path = Environment.GetEnvironmentVariable("ProgramFiles");
                }
            }
            catch (Exception ProgramFilesx86Excep)
            {
                Log.WriteLogFile("CoreViewer Launch : Exception @ ProgramFilesx86");
            }
            return programFilesx86Path;
        }

        /// <summary>
        /// Returns null when the lookup throws, for example when no process with that id is
        /// running; the exception is logged.
        /// </summary>
        private Process GetCoreViewerProcesssWithID(int processId)
        {
            try
            {
                return Process.GetProcessById(processId);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Exception @ GetCoreViewerProcesssWithID : " + e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Runs when a tracked viewer exits. It finds the session recorded for that process, queues
        /// "CoreViewerExited|&lt;machine ID&gt;|Connection Closed" on the pipe queue, and unhooks
        /// itself. The using block disposes the Process object afterwards. A process with no
        /// recorded session is only logged and unhooked.
        /// </summary>
        private void CoreViewerProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                using (Process coreViewerProcess = sender as Process)
                {
                    if (coreViewerProcess != null)
                    {
                        Log.WriteLogFile("CoreViewer process exited: Id : " + coreViewerProcess.Id + ", Exit Code : " + coreViewerProcess.ExitCode);

                        ActiveConnectionDetails activeConnectionDetails = GetDeatilsFrommActiveConnectionListWithProcess(coreViewerProcess);

                        if (activeConnectionDetails != null)
                        {
                            string pipemessage = CoreViewerPipeMsg.CoreViewerExited.ToString() + "|" + activeConnectionDetails.HostMachineId + "|Connection Closed";
                            CoreViewerPipeMessageQue.GetInstance.EnqueMessage(pipemessage);

                            Log.WriteLogFile("CoreViewer process exited: 1019 enqued");
                        }

                        coreViewerProcess.Exited -= CoreViewerProcess_Exited;
                        Log.WriteLogFile("CoreViewer process exited : success");
                    }
                }
            }
            catch (Exception CoreViewerProcess_Exited)
            {
                Log.WriteLogFile("Exception @ CoreViewerProcess_Exited : " + CoreViewerProcess_Exited.ToString());
            }
        }

        /// <summary>
        /// Returns the product's viewer exe name without ".exe", with "L" appended for the legacy
        /// viewer. For example, a mapped name "Viewer" becomes "ViewerL". Callers add the
        /// extension.
        /// </summary>
        public string GetCoreViewerExeName(bool isLegacy = false)
        {
            string coreViewerExeName = SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CoreViewer);

            if (isLegacy)
            {
                coreViewerExeName += "L";
            }

            return coreViewerExeName;
        }

        #endregion
    }
}
