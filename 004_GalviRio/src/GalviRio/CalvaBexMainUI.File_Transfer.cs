/*
 * Starts the external file-transfer and command-line tool processes for a selected remote host,
 * after checking policy flags, block state and whether a tool window is already open for that
 * host. A launch begins at FileTransferButton_Click or LaunchFileTransferToHost. When the host
 * supports the suite websocket path, a file_transfer MESSAGE_TO is broadcast and a 5000 ms timer
 * is started instead of launching, and a later call with a non-Default operation type goes
 * straight to ProcessFileTransfer. ProcessFileTransfer authenticates, then
 * PopulateINIValuesAndGetCmdForFileTransferLaunch writes per-host INI keys and builds an
 * encrypted, space-separated argument list, and LaunchFileTransfer starts the executable and
 * stores its PID in the INI file. IsFileTransferWindowRunning reads that stored PID to bring an
 * existing window forward, and KillRunningFileTransferForPerformance decodes the argument
 * positions to find performance-viewer transfers.
 */
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable C1801 // Parameter can be removed
#pragma warning disable 618

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
#pragma warning disable IDE1006 // Naming Styles

namespace GalviRio
{
    public partial class RemotePCMainUI
    {
        #region File Transfer

        /// <summary>
        /// Grid button handler. It stops early when the network-error window reports no
        /// connectivity or the account needs an upgrade, and neither check disables the button.
        /// </summary>
        private void FileTransferButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                Button ctl = sender as Button;
                // The button stays disabled while the launch runs, so repeated clicks cannot start
                // a second launch for the same row before this one returns.
                ctl.IsEnabled = false;
                // The inner try keeps a launch failure from skipping the re-enable step below, so
                // the button does not stay greyed out after an exception.
                try
                {
                    if ((sender as FrameworkElement).DataContext is RemoteHostModel hostItem)
                    {
                        if (hostItem != null)
                        {
                            // The row is selected in the tree view before launching, so the tree
                            // selection matches the host being used.
                            GridSelectTreeViewHostItem(hostItem, true);
                            // The isLaunchPerfViewer argument is only written to the log in
                            // LaunchFileTransferToHost. The empty string fills shortcutHandle, and
                            // false marks this as a normal transfer rather than a
                            // performance-viewer one.
                            LaunchFileTransferToHost(hostItem, !IsPerformanceViewerDeepIntegration, "", false);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLogFile("File Transfer : E @ FileTransferButton_Click 1 : " + exc.ToString());
                }

                ctl.IsEnabled = true;
            }
            catch (Exception ec)
            {
                Log.WriteLogFile("File Transfer : E @ FileTransferButton_Click : " + ec.ToString());
            }
        }

        /// <summary>
        /// Entry point for a transfer to one host. The Default operationType runs the validation
        /// chain and, on the suite path, only sends the start message. Any other operationType
        /// skips validation and goes to ProcessFileTransfer. A non-zero sendToCount skips the
        /// open-window check and the suite message and is passed on to the launch.
        /// </summary>
        public void LaunchFileTransferToHost(RemoteHostModel hostItem, bool isLaunchPerfViewer, string shortcutHandle, bool isPerformanceViewerFT, ResponseFromHostMessageTo operationType = ResponseFromHostMessageTo.Default, int sendToCount = 0)
        {
            try
            {
                Log.WriteLogFile("File Transfer Host : " + hostItem.HostName + ", PerfViewer: " + isLaunchPerfViewer);
                bool isSuiteMsgTo = false;
                if (IsEnableSuiteWebsocket)
                {
                    // The suite path is used only for Windows hosts at version 7689 or later, and
                    // only when the suite websocket is enabled. Otherwise isSuiteMsgTo stays false
                    // and the direct launch is used.
                    isSuiteMsgTo = VersionCheckForHostGetHostStateSupport(hostItem.HostOS, hostItem.iHostVersion);
                }

                if (operationType == ResponseFromHostMessageTo.Default)
                {
                    // Runs before the other checks, so a host whose policy forbids file transfer
                    // is refused before any window lookup or block-time message.
                    if (!ValidateHostFlag12(hostItem, sendToCount))
                    {
                        return;
                    }

                    // SendTo launches skip this check. They do not record FtPid (see
                    // LaunchFileTransfer), so they are not held back by an open window from a
                    // normal transfer.
                    if (sendToCount == 0 && !ValidateFTToHost(hostItem, isSuiteMsgTo, isPerformanceViewerFT))
                    {
                        return;
                    }

                    // Scheduler items also need the scheduler to allow a SchedulerFileTransfer
                    // connection at this moment.
                    if (hostItem.IsSchedulerItem && !ValidateSchedulerAllowConnection(hostItem, ResponseFromHostMessageTo.SchedulerFileTransfer))
                    {
                        return;
                    }
                }

                // The suite path is taken only on the first, Default call without SendTo. It
                // registers the pending state, asks the host for its state and starts a 5000 ms
                // timer, and it does not start the tool here.
                if (isSuiteMsgTo && operationType == ResponseFromHostMessageTo.Default && sendToCount == 0)
                {
                    GetHostStateDetails getHostStateDetails = PopulateGetHostStateDetailsForFT(ResponseFromHostMessageTo.FileTransfer, hostItem.MachineID, hostItem.UserName,
                                                                    hostItem.HostName, hostItem.HostKey, hostItem.HostOSUser, hostItem.HostOSPass,
                                                                    isPerformanceViewerFT, hostItem.ResourceSchedulerUid);

                    // Registering the details before the message is sent lets
                    // IsPreviousHostStateMessageInProgress see this request as pending, so a
                    // second click for the same host is treated as already running.
                    AddDetailsToGetHostStateList(getHostStateDetails);
                    SendFileTransferStartMessageToRPCHost(hostItem.MachineID, hostItem.UserName, hostItem.HostOS, hostItem.iHostVersion, isPerformanceViewerFT);
                    StartConnectionTimer(ResponseFromHostMessageTo.FileTransfer, hostItem.MachineID, 5000);
                }
                else
                {
                    // Reached for non-suite hosts, for SendTo launches, and for follow-up calls
                    // with a non-Default operationType after the host answered.
                    ProcessFileTransfer(hostItem, isPerformanceViewerFT, isSuiteMsgTo, false, sendToCount);
                }
            }
            catch (Exception ec)
            {
                Log.WriteLogFile("File Transfer : E @ LaunchFileTransferToHost : " + ec.ToString());
            }
        }

        /// <summary>
        /// Authenticates if needed, writes the launch INI values, sends the suite message when
        /// required and starts the tool. With bIsHostLogOff true the auth prompt is skipped,
        /// because ProcessFileTransferOnHostSignOutState already collected OS credentials.
        /// Performance-viewer transfers also skip VerifyAuthentication.
        /// </summary>
        private void ProcessFileTransfer(RemoteHostModel hostItem, bool isPerformanceViewerFT, bool isSuiteMsgTo, bool bIsHostLogOff = false, int sendToCount = 0)
        {
            try
            {
                bool isAllowedToLaunch = false;

                if (bIsHostLogOff)
                {
                    isAllowedToLaunch = true;
                }
                else
                {
                    AuthenticationPopupStatus authPopupStatus = AuthenticationPopupStatus.None;

                    // Performance Viewer FT Host Authentication Section
                    if (!isPerformanceViewerFT)
                    {
                        // authPopupStatus is filled by VerifyAuthentication and is not read again
                        // in this method. Only the boolean result decides whether the launch
                        // continues.
                        isAllowedToLaunch = VerifyAuthentication(hostItem, ref authPopupStatus, ConnectionType.FileTransfer);
                    }
                    else
                    {
                        isAllowedToLaunch = true;
                    }
                }

                if (isAllowedToLaunch)
                {
                    bool isLanConnection = false;
                    // isLanConnection comes back through ref. It is forced to false on the suite
                    // path and computed by IsFTConnectionTypeLAN otherwise, and it is then passed
                    // to the suite message below.
                    string cmdLine = PopulateINIValuesAndGetCmdForFileTransferLaunch(hostItem, isSuiteMsgTo, isPerformanceViewerFT, false, ref isLanConnection, sendToCount);

                    // The timestamp parts are zero-padded, as the suite's connect click reads
                    // them. For example, 2024-3-5 9:07:02 gives "20240305090702".
                    string sPipeName = DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                    // The timestamp is stored under the section named by the Base64 form of the
                    // host name, so the reader can find it from the host name alone.
                    ConfigurationIniFile.GetInstance.Write("UnattendedFTLaunch", sPipeName, UnicodeConversionUtility.GetInstance.ConvertToBase64(hostItem.HostName));

                    if (isSuiteMsgTo)
                    {
                        FilleTransferMessageTo filleTransferMessageTo = new FilleTransferMessageTo();
                        // On the suite path, FilleTransferMessageTo sends its own message to the
                        // host carrying the LAN flag and SendTo count before the tool process
                        // starts.
                        filleTransferMessageTo.SendMessageToHost(hostItem, isLanConnection, sendToCount);
                        Log.WriteLogFile("FT N Flow : " + hostItem.HostName);
                    }
                    else
                    {
                        Log.WriteLogFile("FT P Flow : " + hostItem.HostName);
                    }

                    if (sendToCount != 0)
                    {
                        Log.WriteLogFile(string.Format("SendTo - Writing to INI counter : {0}", sendToCount));
                        // The SendTo counter goes into the RegSettings section before the tool
                        // starts, so the new process can find which SendToFiles{n}.json to use.
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("SendToCounter", sendToCount.ToString(), "RegSettings");
                    }

                    // Passing false selects the file-transfer executable and the FtPid key, and
                    // writes the close-to-shortcut event after start.
                    LaunchFileTransfer(cmdLine, hostItem.MachineID, false, sendToCount);
                }
            }
            catch (Exception ec)
            {
                Log.WriteLogFile("File Transfer : E @ ProccessFileTransfer : " + ec.ToString());
            }
        }

        /// <summary>
        /// Handles a host that reported it is signed out. Windows hosts at version 7697 or later,
        /// for a non-performance-viewer request, get a credentials prompt and then a launch with
        /// the entered OS user and password. Every other case shows the file-transfer error popup
        /// and launches nothing.
        /// </summary>
        private void ProcessFileTransferOnHostSignOutState(GetHostStateDetails getHostStateDetails, RemoteHostModel hostItem, bool isPerfViewer)
        {
            if (!isPerfViewer && VersionCheckForFTHostLaunchInSignOutStateSupport(hostItem.HostOS, hostItem.iHostVersion))
            {
                ConnectionAuthentication connectionAuthenticationType = ConnectionAuthentication.HostLogOff;
                AuthenticationCredentials hostAuthenticationCredentials = new AuthenticationCredentials();
                // AuthType HostLogOff is written under the machine ID before the prompt appears,
                // so the dialog and the later launch share the same authentication mode.
                ConfigurationIniFile.GetInstance.Write("AuthType", connectionAuthenticationType.ToString(), hostItem.MachineID);

                // The prompt must run on the UI thread. Invoke is synchronous, so the launch
                // inside also finishes before this method returns. If Application.Current is null,
                // nothing is shown and nothing launches.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (ShowHostAuthenticationWindow(connectionAuthenticationType, hostItem, false, true,
                        ref hostAuthenticationCredentials, "", 0, ConnectionType.FileTransfer, true))
                    {
                        // The host key is cleared so that only the OS credentials just entered are
                        // used for the sign-out launch.
                        hostItem.HostKey = string.Empty;
                        hostItem.HostOSUser = hostAuthenticationCredentials.HostProfileUsernameEntered;
                        hostItem.HostOSPass = hostAuthenticationCredentials.HostProfilePasswordEntered;
                        // isSuiteMsgTo is true here because this method is only reached from the
                        // suite host-state flow, and bIsHostLogOff skips VerifyAuthentication.
                        ProcessFileTransfer(hostItem, isPerfViewer, true, true);
                    }
                });
                return;
            }

            // The clipboard flag mirrors the performance-viewer flag, so the popup shows the
            // clipboard variant only for performance-viewer requests.
            bool isClipboard = isPerfViewer;
            ShowFileTransferErrorPopup(getHostStateDetails.HostMachineName, isPerfViewer, isClipboard);
            return;
        }

        /// <summary>
        /// Returns true only for a Windows host at version 7689 or later. This decides whether the
        /// suite host-state message flow is used. For example, version 7688 returns false, and 7689
        /// or 7690 return true.
        /// </summary>
        private bool VersionCheckForHostGetHostStateSupport(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == (int)HOST_OS.WINDOWS && hostVersionNumber >= 7689)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same form as the check above, with a threshold of 7697. Hosts from 7689 to 7696 use the
        /// suite flow but still get the error popup when signed out, instead of the credentials
        /// prompt.
        /// </summary>
        private bool VersionCheckForFTHostLaunchInSignOutStateSupport(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == (int)HOST_OS.WINDOWS && hostVersionNumber >= 7697)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the host's Flag12 JSON. When its ft field equals "2", a policy message is shown
        /// and false is returned. A parse failure is logged, and the method still returns true, so
        /// the transfer is allowed.
        /// </summary>
        private bool ValidateHostFlag12(RemoteHostModel hostItem, int sendToCount = 0)
        {
            try
            {
                if (!string.IsNullOrEmpty(hostItem.Flag12))
                {
                    // A null result, for example from the JSON text "null", falls through and
                    // allows the transfer.
                    Flag12JsonClass flagAndInsessionJsonObj = JsonConvert.DeserializeObject<Flag12JsonClass>(hostItem.Flag12);
                    if (flagAndInsessionJsonObj != null)
                    {
                        if (flagAndInsessionJsonObj.ft == "2")
                        {
                            Log.WriteLogFile("FT disable for this remote machine [" + hostItem.HostName.ToString() + "]");
                            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(),
                                                            GalviRio.Properties.strings.String_RACLine1 + " " + GalviRio.Properties.strings.String_RACLine2, RPCMessageBoxOperation.FileTransferPolicyError);

                            if (sendToCount != 0)
                            {
                                // A SendTo launch prepared SendToFiles{n}.json in the app data
                                // folder. It is deleted here because the refused transfer will
                                // never consume it.
                                File.Delete(Path.Combine(GetInstance.strAppdataFolder, string.Format("SendToFiles{0}.json", sendToCount)));
                            }
                            return false;
                        }
                    }
                }
                else
                {
                    // 36951 - Feature: Permission to access host.
                    ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, hostItem.MachineID);
                    // With no Flag12 data, the per-host permission keys are reset to empty under
                    // the machine ID. When Flag12 is present but ft is not "2", these keys are
                    // left unchanged.
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("file_transfer", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("ls_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("bri_deployment", string.Empty, hostItem.MachineID);
                }
            }
            catch (Exception exc)
            {
                Log.WriteLogFile("E @ SNC Fiag12 parsing [" + exc.ToString() + "][" + hostItem.Flag12 + "]");
            }

            // Reached in every case except ft equal to "2", including after a caught exception.
            return true;
        }


        /// <summary>
        /// This returns false when a tool window is already open for the host, when the block
        /// time has not yet expired, or when the account is suspended. Any exception counts as allowed.
        /// </summary>
        private bool ValidateFTToHost(RemoteHostModel hostItem, bool isSuiteMsgTo, bool isSkipAuth, bool isCommandLineViewer = false)
        {
            // The open-window check runs before the isSkipAuth early return, so even
            // performance-viewer transfers are refused while a window for this host is open or a
            // suite request is pending.
            try
            {
                if (IsFileTransferWindowRunning(hostItem.MachineID, isSuiteMsgTo, isCommandLineViewer))
                {
                    return false;
                }

                if (isSkipAuth)
                {
                    // Skipped-auth requests, such as performance-viewer transfers, bypass both the
                    // block-time and suspension checks.
                    return true;
                }

                // Unattended block
                if (hostItem.BlockMessage != "1")
                {
                    try
                    {
                        int iLeftOutMinutes = 0;
                        // IsBlockTimeExpired fills iLeftOutMinutes through ref.
                        // GetBlockTimeMessage uses that count for the message text, which is shown
                        // against the host row.
                        if (!IsBlockTimeExpired(hostItem, ref iLeftOutMinutes))
                        {
                            string blockMsg = GetBlockTimeMessage(iLeftOutMinutes, hostItem.HostName);
                            // The third argument is whether the host's GroupInfo equals "-2". It
                            // is passed through unchanged, as in the other PopulateErrorMsgForHost
                            // calls in this file.
                            PopulateErrorMsgForHost(hostItem, blockMsg, hostItem.GroupInfo == "-2", false);
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception in the block-time check is logged, and the method continues
                        // to return true, so the transfer is allowed.
                        Log.WriteLogFile("Exception @ UnAttened FT, showing many attempts failed case [" + e.ToString() + "]");
                    }
                }
                else
                {
                    // Your account has been suspended
                    PopulateErrorMsgForHost(hostItem, GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage, hostItem.GroupInfo == "-2", false);
                    // BlockMessage "1" refuses the transfer with the suspension text. No
                    // block-time check is made in that case.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ ValidateFTToHost : " + ex.ToString());
            }

            return true;
        }

        /// <summary>
        /// Returns true when a suite request for this host is still pending, or when the PID stored
        /// for the host belongs to a live process with the expected executable name. In the second
        /// case that window is brought to the front.
        /// </summary>
        private bool IsFileTransferWindowRunning(string hostMachineID, bool isSuiteMsgTo, bool isCommandLineViewer)
        {
            try
            {
                if (isSuiteMsgTo)
                {
                    // Only suite launches register pending host-state requests, so this check
                    // applies only when isSuiteMsgTo is true.
                    if (IsPreviousHostStateMessageInProgress(hostMachineID, ResponseFromHostMessageTo.FileTransfer))
                    {
                        return true;
                    }                    
                }

                string sPID;
                if (isCommandLineViewer)
                {
                    // Command-line utility launches and file-transfer launches store PIDs under
                    // different keys, FtCMDPid and FtPid. Each kind therefore blocks only its own
                    // second window per host.
                    sPID = ConfigurationIniFile.GetInstance.Read("FtCMDPid", hostMachineID);
                }
                else
                {
                    sPID = ConfigurationIniFile.GetInstance.Read("FtPid", hostMachineID);
                }

                int iID = 0;
                if (!string.IsNullOrEmpty(sPID))
                {
                    int.TryParse(sPID, out iID);
                    Process p = null;
                    try
                    {
                        // GetProcessById throws when no process has that ID, for example after the
                        // tool exited. The empty catch below turns that into "not running".
                        p = Process.GetProcessById(iID);
                        bool isFileTransfer = false;
                        if (isCommandLineViewer)
                        {
                            // Comparing the process name guards against a reused PID that now
                            // belongs to another program being taken for the tool.
                            isFileTransfer = p?.ProcessName == SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CommandLine);
                        }
                        else
                        {
                            isFileTransfer = p?.ProcessName == SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer);
                        }

                        if (isFileTransfer)
                        {
                            StaticElements.BringWindowForeground(p.MainWindowHandle);
                            Log.WriteLogFile("ObbeZa running bring front : " + hostMachineID);
                            return true;
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception ec)
            {
                Log.WriteLogFile("File Transfer : E @ IsFileTransferWindowRunning : " + ec.ToString());
            }

            return false;
        }

        /// <summary>
        /// Writes the per-host INI keys the launched tool reads, decides the LAN flag and returns
        /// the command line from GetFTCommandLineParameters. Keys are written under both the Base64
        /// host name and the machine ID. Any exception is logged and an empty string is returned.
        /// </summary>
        private string PopulateINIValuesAndGetCmdForFileTransferLaunch(RemoteHostModel hostItem, bool isSuiteMsgTo, bool isPerformanceViewerFT, bool isCommandLineViewer, ref bool isLanConnection, int sendToCount = 0)
        {
            string cmdLine = string.Empty;
            try
            {
                string hostDesc = hostItem.HostName;
                string hostMachineID = hostItem.MachineID;
                string machineOS = hostItem.HostOS.ToString();
                string hostOSVersion = hostItem.HostOSVersion;
                string hostVersion = hostItem.Version;
                int iHostVersion = hostItem.iHostVersion;
                string hostUserTopic = hostItem.UserName;
                string hostIP = hostItem.HostIPAddress;
                // Flag2 holds the host public IP, possibly with a ":port" suffix. It is used both
                // for the hostpublicIP key and for the LAN check.
                string hostPublicIp = hostItem.Flag2;

                string hostProxy = hostItem.Proxy;
                string hostUntrustedID = GetLoggedInUserName();
                string viewerAT = ConfigurationIniFile.GetInstance.Read(hostUntrustedID, "AT");
                string sAccessToken = GetLoggedInToken();
                string sBrokerIP = GetLoggedInBroker();

                string cryHostdesc = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);

                try
                {
                    if (!string.IsNullOrEmpty(hostPublicIp))
                    {
                        string sActIp = hostPublicIp.Split(':')[0];
                        ConfigurationIniFile.GetInstance.Write("hostpublicIP", sActIp, cryHostdesc);
                        ConfigurationIniFile.GetInstance.Write("hostpublicIP", sActIp, hostMachineID);
                    }
                    else
                    {
                        Log.WriteLogFile("File Transfer : Host public ip empty");
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLogFile("File Transfer : Exception @ hostgetting public ip [" + exc.ToString() + "]");
                }

                if (string.IsNullOrEmpty(hostIP))
                {
                    Log.WriteLogFile("File Transfer : hostipaddress empty - so setting [1.1.1.1]");
                    // An empty host IP is replaced by a fixed address, so the FTHostIPAddress key
                    // and the first command-line argument are never empty.
                    hostIP = "1.1.1.1";
                }

                if (WebLauncher.IsLinkProcess)
                {
                    // Marks launches from a link process and records the logged-in user under the
                    // machine ID, for the launched tool to read.
                    ConfigurationIniFile.GetInstance.Write("FTAppLauncher", "1", hostMachineID);
                    ConfigurationIniFile.GetInstance.Write("FTAppLauncherEmailID", hostUntrustedID, hostMachineID);
                }

                DefaultKeyCheck(hostItem);

                WriteBestProxies(hostProxy, hostDesc, hostMachineID, cryHostdesc);

                ConfigurationIniFile.GetInstance.Write("HostOS", machineOS, cryHostdesc);
                ConfigurationIniFile.GetInstance.Write("HostOS", machineOS, hostMachineID);
                ConfigurationIniFile.GetInstance.Write("Attended", "0", hostMachineID);
                ConfigurationIniFile.GetInstance.Write("HostOSDetails", hostOSVersion, hostMachineID);
                ConfigurationIniFile.GetInstance.Write("FTHostIPAddress", hostIP, hostMachineID);

                if (isCommandLineViewer)
                {
                    // When ObjUt.User is true the host's Flag3 is stored as the command-line
                    // settings. Otherwise the account's AWL value read from the INI file is stored
                    // under the same key.
                    if (ObjUt.User)
                    {
                        ConfigurationIniFile.GetInstance.Write(hostDesc + "ReadXML", hostItem.Flag3, "CmdUtility_Settings");
                    }
                    else
                    {
                        string accountAccessAPIResponse = ConfigurationIniFile.GetInstance.Read(hostUntrustedID, "AWL");
                        ConfigurationIniFile.GetInstance.Write(hostDesc + "ReadXML", accountAccessAPIResponse, "CmdUtility_Settings");
                    }

                    // Remove host OS username and password, as it is not required for command line utitliy launch 
                    hostItem.HostOSUser = string.Empty;
                    // Clearing these on hostItem changes the shared host model. The emptied values
                    // also keep the username and password arguments out of the command line built
                    // below.
                    hostItem.HostOSPass = string.Empty;
                }
                else if (isSuiteMsgTo)
                {
                    // Suite launches never use LAN mode. The command-line branch above leaves
                    // isLanConnection at the caller's value.
                    isLanConnection = false;
                }
                else
                {
                    isLanConnection = IsFTConnectionTypeLAN(hostPublicIp, hostIP, machineOS);
                }

                // Stored as "1" or "0" under IsHostPKUnicode, according to IsSpecialCharacterForPK
                // for the host key. It is always "0" for the command-line utility, which sends no
                // host key.
                string isUnicode = UnicodeConversionUtility.GetInstance.IsSpecialCharacterForPK(hostItem.HostKey) ? "1" : "0";
                if (isCommandLineViewer)
                {
                    isUnicode = "0";
                }
                ConfigurationIniFile.GetInstance.Write("IsHostPKUnicode", isUnicode, hostMachineID);

                string sSchedulerModuleOperation;
                if (isCommandLineViewer)
                {
                    sSchedulerModuleOperation = "_cl";
                }
                else
                {
                    sSchedulerModuleOperation = "_ft";
                }
                // The suffix "_cl" or "_ft" selects which scheduler module's details
                // PopulateSchedulerHostDetails writes for this host.
                PopulateSchedulerHostDetails(hostItem, sSchedulerModuleOperation);

                cmdLine = GetFTCommandLineParameters(isCommandLineViewer, isPerformanceViewerFT, hostMachineID, hostDesc, machineOS, hostVersion,
                                                    iHostVersion, hostUserTopic, hostItem.HostKey, hostItem.HostOSUser, hostItem.HostOSPass, hostPublicIp, hostIP,
                                                    sAccessToken, sBrokerIP, isLanConnection, sendToCount);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ PopulateINIValuesAndGetCmdForFileTransferLaunch : " + ex.ToString());
            }

            return cmdLine;
        }

        /// <summary>
        /// Builds the tool's arguments in a fixed order: local IP, port "0", LAN flag, run type,
        /// user topic, machine ID, description, host state, host version, broker, description
        /// again, access token, then optional domain-qualified username and password.
        /// KillRunningFileTransferForPerformance relies on index 3 holding the run type and index 5
        /// holding the machine ID.
        /// </summary>
        private string GetFTCommandLineParameters(bool isCommandLineViewer, bool isPerformanceViewerFT, string hostMachineID, string hostDesc, string machineOS, string hostVersion,
                                                    int iHostVersion, string hostUserTopic, string hostKey, string hostWinUserName, string hostWinPassword, string hostPublicIp,
                                                    string hostIPAddress, string accessToken, string brokerIP, bool isLanConnection, int sendToCount)
        {
            string cmdLine = string.Empty;
            List<string> lstCmdLine = new List<string>();

            // The host key comes from GetEncrHostKey and is not passed through
            // EncryptCommandLinePara again. The access token is also added as given.
            string hostStateStr = GetEncrHostKey(machineOS, iHostVersion, hostKey);

            string desc = EncryptCommandLinePara(hostDesc);

            lstCmdLine.Add(EncryptCommandLinePara(hostIPAddress)); // localIP
            lstCmdLine.Add(EncryptCommandLinePara("0")); // port

            if (isCommandLineViewer)
            {
                // The command-line utility gets an encrypted "0" in place of the host key.
                hostStateStr = EncryptCommandLinePara("0");
            }

            if (isLanConnection)
            {
                // In LAN mode the run type is chosen in this order: SendTo gives "13", a
                // performance-viewer transfer gives "11", and anything else gives "3".
                lstCmdLine.Add(EncryptCommandLinePara("1")); // Is lan

                if (sendToCount != 0)
                {
                    lstCmdLine.Add(EncryptCommandLinePara("13"));
                }
                else if (isPerformanceViewerFT)
                {
                    lstCmdLine.Add(EncryptCommandLinePara("11"));
                }
                else
                {
                    lstCmdLine.Add(EncryptCommandLinePara("3"));
                }
            }
            else
            {
                // Outside LAN mode the order is: command-line utility "10", SendTo "13",
                // performance viewer "12", and otherwise "4". A performance-viewer transfer
                // therefore always carries "11" or "12", the values the kill routine looks for.
                lstCmdLine.Add(EncryptCommandLinePara("0")); // Is lan

                if (isCommandLineViewer)
                {
                    lstCmdLine.Add(EncryptCommandLinePara("10"));
                }
                else if (sendToCount != 0)
                {
                    lstCmdLine.Add(EncryptCommandLinePara("13"));
                }
                else if (isPerformanceViewerFT)
                {
                    lstCmdLine.Add(EncryptCommandLinePara("12"));
                }
                else
                {
                    lstCmdLine.Add(EncryptCommandLinePara("4")); // Reg Proxy
                }
            }

            lstCmdLine.Add(EncryptCommandLinePara(hostUserTopic)); // hostUserTopic
            lstCmdLine.Add(EncryptCommandLinePara(hostMachineID)); // hostMachineID
            lstCmdLine.Add(EncryptCommandLinePara(hostDesc)); // hostDesc

            lstCmdLine.Add(hostStateStr); // hostState

            lstCmdLine.Add(EncryptCommandLinePara(hostVersion)); // hostVersion
            lstCmdLine.Add(EncryptCommandLinePara(brokerIP));

            lstCmdLine.Add(desc); // hostdesc
            lstCmdLine.Add(accessToken); // access token

            if (!string.IsNullOrEmpty(hostWinUserName))
            {
                hostWinUserName = GetDomainName(hostWinUserName);
                lstCmdLine.Add(EncryptCommandLinePara(hostWinUserName));
            }

            if (!string.IsNullOrEmpty(hostWinPassword))
            {
                lstCmdLine.Add(EncryptCommandLinePara(hostWinPassword));
            }

            // The list always holds at least twelve entries before this point, so reading index 0
            // is in range. The loop joins the entries with single spaces.
            cmdLine = lstCmdLine[0];
            for (int i = 1; i < lstCmdLine.Count; i++)
            {
                cmdLine = cmdLine + " " + lstCmdLine[i];
            }

            return cmdLine;
        }

        public string GetDomainName(string hostWinUserNameInput)
        {
            string outputUserName = hostWinUserNameInput;
            try
            {
                // The double-backslash pattern is tried first. Pattern 2 would also match that
                // input but keep a leading backslash in the username.
                string pattern1 = @"^(?<domain>[^\\]+)\\\\(?<username>.+)$"; // for xxx\\xxx (domain & username)
                string pattern2 = @"^(?<domain>[^\\]+)\\(?<username>.+)$"; // for xxx\xxx (domain & username)
                // Pattern 3 splits at the first "@", because the username part cannot contain "@".
                // Any later "@" stays in the domain.
                string pattern3 = @"^(?<username>[^@]+)@(?<domain>.+)$"; // for xxx@xxx (username & domain)

                Match match = Regex.Match(hostWinUserNameInput, pattern1);

                // If not matched, try Pattern 2
                if (!match.Success)
                {
                    match = Regex.Match(hostWinUserNameInput, pattern2);
                }

                // If still not matched, try Pattern 3
                if (!match.Success)
                {
                    match = Regex.Match(hostWinUserNameInput, pattern3);
                }

                if (match.Success)
                {
                    string domain = match.Groups["domain"].Value;
                    string username = match.Groups["username"].Value;

                    // Output
                    outputUserName = domain + @"\" + username;
                }
            }
            catch (Exception ec)
            {
                Log.WriteLogFile("File Transfer : E @ GetDomainName : " + ec.ToString());
            }

            return outputUserName;
        }

        /// <summary>
        /// Starts the file-transfer executable, or the command-line executable when
        /// isCommandLineViewer is true, with the given arguments. It records the new process ID per
        /// host. The using block only releases the Process handle, and the started tool keeps
        /// running.
        /// </summary>
        private void LaunchFileTransfer(string cmdLine, string hostMachineID, bool isCommandLineViewer, int sendToCount = 0)
        {
            try
            {
                string AppPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                // The folder is the executing assembly's path up to and including its last
                // backslash, for example "C:\App\Main.exe" gives "C:\App\".
                string AppFolderPath = AppPath.Substring(0, AppPath.LastIndexOf('\\') + 1);

                if (ProductInfo.IsZipLauncher)
                {
                    AppFolderPath = WebLauncher.GetInstance.GetClassicZipPath();
                }

                if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    // The Store-app data path is checked last, so it wins when both the zip
                    // launcher and Store-app checks are true.
                    AppFolderPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath();
                }

                string runFilePath = AppFolderPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer) + ".exe";
                if (isCommandLineViewer)
                {
                    runFilePath = AppFolderPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CommandLine) + ".exe";
                }

                Log.WriteLogFile("File Transfer : ObbeZa exe path : " + runFilePath);

                using (Process p = Process.Start(new ProcessStartInfo(runFilePath, cmdLine)))
                {
                    int id = p.Id;
                    if (isCommandLineViewer)
                    {
                        ConfigurationIniFile.GetInstance.Write("FtCMDPid", id.ToString(), hostMachineID);
                    }
                    else if (sendToCount == 0)
                    {
                        // SendTo launches do not record FtPid, so IsFileTransferWindowRunning
                        // never treats them as the open window for the host.
                        ConfigurationIniFile.GetInstance.Write("FtPid", id.ToString(), hostMachineID);
                    }

                    Log.WriteLogFile("File Transfer : ObbeZa Launched with pid : " + p.Id.ToString());

                    if (!isCommandLineViewer)
                    {
                        // The close-to-shortcut event is signalled for the host only for
                        // file-transfer launches, not for the command-line utility.
                        ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT, hostMachineID);
                    }
                }
            }
            catch (Exception ec)
            {
                Log.WriteLogFile("File Transfer : E @ LaunchFileTransfer : " + ec.ToString());
            }
        }

        /// <summary>
        /// Returns true only when every condition holds: the OS value is "1" or "2", disable_ftlan
        /// is not "1", the host public IP (port removed) equals the viewer's stored public IP after
        /// trimming, and the host's local IP answers a 50 ms ping. Any exception gives false.
        /// </summary>
        private bool IsFTConnectionTypeLAN(string hostPublicIP, string hostLocalIP, string machineOS)
        {
            bool bIsLanConnection = false;
            try
            {
                string isDisableFTLanSetting = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.IniKey.disable_ftlan.ToString(), "General Settings");
                if (machineOS == "1" || machineOS == "2")
                {
                    if (isDisableFTLanSetting != "1")
                    {
                        Log.WriteLogFile("File Transfer : HostPublicIP : " + hostPublicIP + ", HostLocalIP : " + hostLocalIP);
                        if (!string.IsNullOrEmpty(hostPublicIP))
                        {
                            string sActualHostPublicIp = string.Empty;

                            string viewerPublicIpAddress = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
                            Log.WriteLogFile("File Transfer : ViewerPublic : " + viewerPublicIpAddress);
                            if (hostPublicIP.Contains(':'))
                            {
                                sActualHostPublicIp = hostPublicIP.Substring(0, hostPublicIP.IndexOf(':'));
                            }
                            else
                            {
                                sActualHostPublicIp = hostPublicIP;
                            }

                            Log.WriteLogFile("File Transfer : HostPublicIP after trim : " + sActualHostPublicIp);

                            if (!string.IsNullOrEmpty(viewerPublicIpAddress) && !string.IsNullOrEmpty(sActualHostPublicIp))
                            {
                                // The local IP is pinged only after the public IPs match, so hosts
                                // behind a different public address cost no ping.
                                if (viewerPublicIpAddress.Trim() == sActualHostPublicIp.Trim()
                                    && !string.IsNullOrEmpty(hostLocalIP)
                                    && PingFTHostLanIP(hostLocalIP))
                                {
                                    Log.WriteLogFile("File Transfer : Launch FT Lan Connection");
                                    return true;
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("File Transfer : IsFTConnectionTypeLAN : Public IP of Viewer is Empty");
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("File Transfer : IsFTConnectionTypeLAN : Public IP of Host is Empty");
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                Log.WriteLogFile("File Transfer : E @ IsFTConnectionTypeLAN : " + ec.ToString());
            }

            return bIsLanConnection;
        }

        /// <summary>
        /// Sends one ICMP echo and returns true only on Success. A timeout, an unreachable host, or
        /// an exception such as an unresolvable name returns false.
        /// </summary>
        public bool PingFTHostLanIP(string nameOrAddress)
        {
            try
            {
                using (Ping pingSender = new Ping())
                {
                    // Wait 50 milliseconds for reply.
                    if ((int)pingSender.Send(nameOrAddress, 50).Status == (int)IPStatus.Success)
                    {
                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLogFile("File Transfer : E @ PingHostLanIP : " + exc.ToString());
            }

            return false;
        }

        /// <summary>
        /// Builds a MESSAGE_TO addressed by machine ID and username, with operation "file_transfer"
        /// and connection_type "2" for performance-viewer transfers or "1" otherwise. The JSON is
        /// broadcast once, without retry.
        /// </summary>
        public void SendFileTransferStartMessageToRPCHost(string hostMachineID, string hostUserTopic, int hostOS, int hostVersion, bool isPerformanceViewerFT)
        {
            try
            {
                HostLoggInStateMessageTo hostGetStateMessageTo = new HostLoggInStateMessageTo
                {
                    message_type = "MESSAGE_TO",
                    to_machine_id = hostMachineID,
                    to_username = hostUserTopic
                };

                HostLoggInStateMessageToDetails hostGetStateMessageToDetails = new HostLoggInStateMessageToDetails();
                // The message type depends on the host's OS and version, through
                // GetHostStateTypeToSendHost.
                hostGetStateMessageToDetails.type = GetHostStateTypeToSendHost(hostOS, hostVersion);
                hostGetStateMessageToDetails.operation = "file_transfer";
                hostGetStateMessageToDetails.connection_type = isPerformanceViewerFT ?  "2" : "1";
                hostGetStateMessageTo.message_details = hostGetStateMessageToDetails;

                string hostStateJsonString = JsonConvert.SerializeObject(hostGetStateMessageTo);

                SendBroadCastMessage(hostStateJsonString, isRetry: false);
                Log.WriteLogFile("File Transfer MsgTo Sent " + hostStateJsonString);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ SendFileTransferStartMessageToRPCHost : " + e.ToString());
            }
        }


        /// <summary>
        /// Looks through all running file-transfer processes for one started for this machine with
        /// run type "11" or "12", the two codes GetFTCommandLineParameters gives performance-viewer
        /// transfers. It kills the first match, clears FtPid and returns true. It returns false
        /// when none is found.
        /// </summary>
        private bool KillRunningFileTransferForPerformance(string machineID)
        {
            try
            {
                Process[] ftProcesses = Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer));

                foreach (Process ftProcess in ftProcesses)
                {
                    try
                    {
                        string[] FTCommandLineArgs = GetFileTransferCommandLineArgs(ftProcess);
                        // More than five arguments are needed so that index 5, the machine ID,
                        // exists. Each process is checked in its own try, so one unreadable
                        // process does not stop the search.
                        if (FTCommandLineArgs.Count() > 5)
                        {
                            // Arguments are decoded with ConvertFromBase64 using a fallback of
                            // "0", and then compared as plain text.
                            string ftRunType = UnicodeConversionUtility.GetInstance.ConvertFromBase64(FTCommandLineArgs[3], "0");
                            string hostMachineId = UnicodeConversionUtility.GetInstance.ConvertFromBase64(FTCommandLineArgs[5], "0");

                            if (machineID == hostMachineId && (ftRunType == "11" || ftRunType == "12"))
                            {
                                ftProcess.Kill();
                                // FtPid is cleared so IsFileTransferWindowRunning no longer
                                // matches the killed process.
                                ConfigurationIniFile.GetInstance.Write("FtPid", "", hostMachineId);
                                Log.WriteLogFile("File Transfer Closed");
                                return true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLogFile("E @ KillRunningFileTransferForPerformance inner : " + e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ KillRunningFileTransferForPerformance : " + e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Reads a process's full command line, removes the executable path and quotes, and splits
        /// on spaces. An empty or failed read gives an empty array, which the caller's length check
        /// rejects.
        /// </summary>
        private string[] GetFileTransferCommandLineArgs(Process process)
        {
            try
            {
                string ftCmdLineArgsString = ExtractCommandLineFromWin32(process);
                Log.WriteLogFile("existing FT cmdline read");
                if (!string.IsNullOrEmpty(ftCmdLineArgsString))
                {
                    string AppPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                    string AppFolderPath = AppPath.Substring(0, AppPath.LastIndexOf('\\') + 1);

                    if (ProductInfo.IsZipLauncher)
                    {
                        AppFolderPath = WebLauncher.GetInstance.GetClassicZipPath();
                    }

                    if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                    {
                        AppFolderPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath();
                    }

                    // The path is built exactly as LaunchFileTransfer builds it, so Replace
                    // removes the path of a tool launched from this folder. The remaining tokens
                    // then line up with the argument list.
                    string runFilePath = AppFolderPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer) + ".exe";

                    ftCmdLineArgsString = ftCmdLineArgsString.Replace(runFilePath, "");
                    ftCmdLineArgsString = ftCmdLineArgsString.Replace("\"", "").Trim();

                    return ftCmdLineArgsString.Split(' ');
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ GetFileTransferCommandLineArgs : " + e.ToString());
            }

            return new string[] { };
        }

        /// <summary>
        /// Launches the command-line utility for a host. It reuses the file-transfer INI and
        /// argument code with isCommandLineViewer set, so the utility executable, the FtCMDPid key
        /// and run type "10" are used. Only the Default operation type runs the block, open-window
        /// and scheduler checks.
        /// </summary>
        private void LaunchCommandLineToHost(RemoteHostModel hostItem, ResponseFromHostMessageTo operationType = ResponseFromHostMessageTo.Default)
        {
            try
            {
                Log.WriteLogFile("Command Line Host : " + hostItem.HostName);
                if (operationType == ResponseFromHostMessageTo.Default)
                {
                    string cmdlineUtilityErrorMsg = string.Empty;
                    // The utility has its own two-minute lockout after failed attempts, checked
                    // before the shared validation. The returned text is shown on the host row.
                    if (IsCommandLineUtilityBlocked(hostItem.MachineID, hostItem.HostName, ref cmdlineUtilityErrorMsg))
                    {
                        Log.WriteLogFile("Command Line Host : " + hostItem.HostName + ", " + cmdlineUtilityErrorMsg);
                        PopulateErrorMsgForHost(hostItem, cmdlineUtilityErrorMsg, hostItem.GroupInfo == "-2", false);
                        return;
                    }

                    // The final true makes ValidateFTToHost look up the FtCMDPid key, so an open
                    // file-transfer window does not block the utility.
                    if (!ValidateFTToHost(hostItem, false, false, true))
                    {
                        return;
                    }

                    if (hostItem.IsSchedulerItem && !ValidateSchedulerAllowConnection(hostItem, ResponseFromHostMessageTo.SchedulerCommandLine))
                    {
                        return;
                    }
                }

                // When LoadCredentialsFromFileTransfer does not return "1",
                // UpdatePerformanceViewerJsonCredentials is called for the host.
                if (LoadCredentialsFromFileTransfer(hostItem) != "1")
                {
                    UpdatePerformanceViewerJsonCredentials(hostItem);
                }

                bool isLanConnection = false;
                string cmdLine = PopulateINIValuesAndGetCmdForFileTransferLaunch(hostItem, false, false, true, ref isLanConnection);

                // This flag is written under the machine ID before the utility starts.
                ConfigurationIniFile.GetInstance.Write("MessageToViaSuitePipeForFT", "1", hostItem.MachineID);
                LaunchFileTransfer(cmdLine, hostItem.MachineID, true);

                string sPipeName = DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                // Here the timestamp is written after the process starts. ProcessFileTransfer
                // writes it before starting the tool.
                ConfigurationIniFile.GetInstance.Write("UnattendedFTLaunch", sPipeName, UnicodeConversionUtility.GetInstance.ConvertToBase64(hostItem.HostName));
            }
            catch (Exception exc)
            {
                Log.WriteLogFile("File Transfer : E @ LaunchCommandLineToHost : " + exc.ToString());
            }
        }

        /// <summary>
        /// Returns true with a message while less than two minutes have passed since the time
        /// stored under "&lt;machineID&gt;Blocked" in CmdUtility_Settings. Otherwise it clears that
        /// key and returns false. A parse failure is logged and returns false without clearing the
        /// key.
        /// </summary>
        private bool IsCommandLineUtilityBlocked(string hostMachineID, string hostName, ref string errorMsg)
        {
            try
            {
                string sBlockedTime = ConfigurationIniFile.GetInstance.Read(hostMachineID + "Blocked", "CmdUtility_Settings");

                if (!string.IsNullOrEmpty(sBlockedTime))
                {
                    // The stored time must match "dd:MM:yyyy:HH:mm:ss", for example
                    // "05:03:2024:09:07:02". A null provider means the current culture is used for
                    // parsing.
                    DateTime blockedDateTime = DateTime.ParseExact(sBlockedTime, "dd:MM:yyyy:HH:mm:ss", null);
                    TimeSpan outofBlockTime = DateTime.Now - blockedDateTime;
                    TimeSpan pausedTime = new TimeSpan(0, 0, 2, 0, 0);
                    // leftOutTime is the part of the two minutes still remaining. For example, 30
                    // s after blocking it is 1:30, and 75 s after it is 0:45.
                    TimeSpan leftOutTime = pausedTime.Subtract(outofBlockTime);

                    if (outofBlockTime.TotalMinutes < 2)
                    {
                        errorMsg = "Command line utility is blocked due to multiple incorrect attempts. Try again after ";

                        if (leftOutTime.Minutes > 0)
                        {
                            // Between one and two minutes left rounds up to "2 minutes." Exactly
                            // one minute and zero seconds gives "a minute." For example, 1:30 left
                            // gives "2 minutes.".
                            if (leftOutTime.Minutes == 1 && leftOutTime.Seconds > 0)
                            {
                                errorMsg += "2 minutes.";
                            }
                            else if (leftOutTime.Minutes == 1 && leftOutTime.Seconds == 0)
                            {
                                errorMsg += "a minute.";
                            }
                        }
                        else if (leftOutTime.Seconds > 0)
                        {
                            // Under a minute, the seconds are printed with two digits, for example
                            // 0:45 gives "45 seconds." and 0:01 gives "01 second.".
                            if (leftOutTime.Seconds == 1)
                            {
                                errorMsg += leftOutTime.Seconds.ToString("D2") + " second.";
                            }
                            else
                            {
                                errorMsg += leftOutTime.Seconds.ToString("D2") + " seconds.";
                            }
                        }

                        return true;
                    }
                }

                // Reached when no block is stored or the two minutes have passed. Clearing the key
                // means a later check skips parsing.
                ConfigurationIniFile.GetInstance.Write(hostMachineID + "Blocked", "", "CmdUtility_Settings");
            }
            catch (Exception exc)
            {
                Log.WriteLogFile("File Transfer : E @ IsCommandLineUtilityBlocked : " + exc.ToString());
            }

            return false;
        }

        /// <summary>
        /// Deletes the whole CmdUtility_Settings INI section, including block times and stored
        /// settings, then asks every running command-line utility process to close its main window.
        /// </summary>
        private void CloseAllCommandLineViewer()
        {
            try
            {
                ConfigurationIniFile.GetInstance.DeleteSection("CmdUtility_Settings");

                Process[] cmdLineProcesses = Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CommandLine));

                foreach (Process cmdLineProcess in cmdLineProcesses)
                {
                    cmdLineProcess.CloseMainWindow();
                    // Close only releases this program's handle to the process. Whether the tool
                    // actually exits depends on how it handles the close-window request.
                    cmdLineProcess.Close();
                }
            }
            catch (Exception ec)
            {
                Log.WriteLogFile("Exception @ CloseAllCommandLineViewer " + ec.Message);
            }
        }

        #endregion
    }
}
