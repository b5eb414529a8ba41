/*
 * Checks the computer name and personal key entered during configuration, starts and stops the
 * background listener threads for the configured and unconfigured states, and tears hosting down
 * when the computer is disabled, logged out, exited from the tray or removed. The validators
 * return a bool and report the first failure through the ref errorMsg and errorType arguments.
 * ValidateUserCredentials runs the name checks and then the key checks. Every listener thread is
 * stored in a named field of objListOfThreads, so each Start method is paired with a Stop method
 * that aborts the same fields, and both sides branch on IsEnableSuiteWebsocket. The two scheduler
 * checks either allow a connection at once or record a host-state request, send it to the host,
 * start a 5000 ms timer and return false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Path = System.IO.Path;
using GalviRio.Listing;
using GalviRio.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.CodeDom;
using System.IO.Compression;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using IWshRuntimeLibrary;
using SizeChangedEventArgs = System.Windows.SizeChangedEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using UserControl = System.Windows.Controls.UserControl;
using ComboBox = System.Windows.Controls.ComboBox;
using Button = System.Windows.Controls.Button;

namespace GalviRio
{
    public partial class RemotePCMainUI : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Hands the window and the string flag straight to TitleBarThemeHelper and does nothing
        /// else.
        /// </summary>
        public void SetThemeToTitleBar(System.Windows.Window window, string enableDarkMode)
        {
            TitleBarThemeHelper.SetWindowTitleBarTheme(window, enableDarkMode);
        }

        /// <summary>
        /// Sends an int of 1 (dark) or 0 (light) to DwmSetWindowAttribute for the given attribute
        /// id. It returns true only when the call returns 0. The method argument is used only in
        /// the log text, and exceptions are logged and turned into false, so callers never see a
        /// throw.
        /// </summary>
        private bool TrySetDarkMode(IntPtr hwnd, int dwAttribute, bool isDarkTheme, string method)
        {
            try
            {
                // TRUE = 1, FALSE = 0
                int pvAttribute = isDarkTheme ? 1 : (int)0;

                // Cache size of Attribute for DwmSetWindowAttribute
                int Attributesize = sizeof(int);

                // Try setting window title theme - DwmSetWindowAttribute returns 0 on success
                var result = DwmSetWindowAttribute(hwnd, dwAttribute, ref pvAttribute, Attributesize);
                // Only an HRESULT of exactly 0 counts as success, so any other return value,
                // including a nonzero success code, is reported as a failure.
                var success = result == 0;

                if (success)
                {
                    Log.WriteLogFile($"SetThemeToTitleBar : Successfully set title bar theme using {method} method (attribute: {dwAttribute})");
                    return true;
                }
                else
                {
                    // GetLastError is only logged next to the HRESULT for diagnosis and does not
                    // change the result.
                    var lastError = GetLastError();
                    Log.WriteLogFile($"SetThemeToTitleBar : Failed to set title bar theme using {method} method (attribute: {dwAttribute}), HRESULT: {result}, LastError: {lastError}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"SetThemeToTitleBar : Exception in {method} method (attribute: {dwAttribute}): " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// A null or empty name passes here, because blank names are rejected earlier by
        /// ValidateUserCredentials. A non-empty name must be at most 50 characters, must still be
        /// at most 50 characters after URL encoding, and must not contain '|', ':' or surrogate
        /// characters. An exception is logged and the name is accepted.
        /// </summary>
        public bool ValidateConfigureComputerName(string machineName, ref string errorMsg)
        {
            try
            {
                if (!string.IsNullOrEmpty(machineName))
                {
                    // The name is already non-empty at this point, so the upper bound of 50 is the
                    // check that decides the result.
                    if (machineName.Length < 1 || machineName.Length > 50)
                    {
                        errorMsg = strings.String_ComputerName1to50Char;
                        return false;
                    }
                    else
                    {
                        // UrlEncode turns spaces into '+' and writes each UTF-8 byte of a
                        // non-ASCII character as %xx. For example, 'é' (2 bytes) becomes 6
                        // characters, so a name of nine such letters is 9 characters raw but 54
                        // encoded, and it fails here.
                        var encodedText = System.Web.HttpUtility.UrlEncode(machineName);
                        if (encodedText.Length < 1 || encodedText.Length > 50)
                        {
                            errorMsg = strings.Strings_ComputerNameLong;
                            return false;
                        }
                        else if (IsEmojiCharacter(machineName))
                        {
                            errorMsg = strings.Strings_ComputerNameEmojis;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Because of the final return, a failure inside the checks leaves the name
                // accepted.
                Log.WriteLogFile("E @ ValidateConfigureComputerName : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// The checks run in a fixed order and the first one that fails sets the message. They are:
        /// empty, leading or trailing space, length from 4 to 25 characters, the CommonMethods key
        /// rule, UTF-8 size over 100 bytes, and a mismatch with the confirmation. Only the mismatch
        /// sets errorType to ConfirmHostKey. Every other failure points at HostKey. An exception is
        /// logged and the key is accepted.
        /// </summary>
        public bool ValidatePersonalKey(string personalKey, string confirmPersonalKey, ref string errorMsg, ref PreConfiguration errorType, bool bFromSetPersonalkey = false)
        {
            try
            {
                // A new user skips key validation entirely unless the call comes from the
                // set-personal-key path, which passes bFromSetPersonalkey = true.
                // ValidateUserCredentials always uses the default of false.
                if (IsNewUser() && !bFromSetPersonalkey)
                {
                    return true;
                }
                else if (string.IsNullOrEmpty(personalKey))
                {
                    errorMsg = strings.String_EnterValidPK;
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (personalKey.StartsWith(" ") || personalKey.EndsWith(" "))
                {
                    errorMsg = strings.String_KeyShouldNotStartWithSpace;
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (personalKey.Length < 4 || personalKey.Length > 25)
                {
                    errorMsg = strings.String_KeyMin4to25Char;
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (!CommonMethods.GetInstance.IsValidPersonalKey(personalKey))
                {
                    // The same rule failure gets a different message for a new user than for an
                    // existing one.
                    if (IsNewUser())
                    {
                        errorMsg = strings.String_PKError;
                    }
                    else
                    {
                        errorMsg = strings.String_KeyIsError;
                    }
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (System.Text.Encoding.UTF8.GetBytes(personalKey).Length > 100)
                {
                    errorMsg = strings.String_PersonalKeyLong;
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (personalKey != confirmPersonalKey)
                {
                    errorMsg = strings.String_KeyNoMatchTry;
                    errorType = PreConfiguration.ConfirmHostKey;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ValidatePersonalKey : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Rejects, in this order: a blank name, a name already used by another machine in the
        /// list, and a name that fails ValidateConfigureComputerName. All three set
        /// HostDescription. Only when isEntuser is false are the personal key checks run, and they
        /// set their own errorType. An exception is logged and the input is accepted.
        /// </summary>
        public bool ValidateUserCredentials(string hostDesc, bool isEntuser, string personalKey, string confirmPersonalKey, ref string errorMsg, ref PreConfiguration errorType)
        {
            try
            {
                if (string.IsNullOrEmpty(hostDesc))
                {
                    errorMsg = strings.String_ComputerNameCannotBlank;
                    errorType = PreConfiguration.HostDescription;
                    return false;
                }
                else if (CheckMachineNameExistsinList(hostDesc))
                {
                    errorMsg = strings.String_ComputerNameExists;
                    errorType = PreConfiguration.HostDescription;
                    return false;
                }
                else if (!ValidateConfigureComputerName(hostDesc, ref errorMsg))
                {
                    errorType = PreConfiguration.HostDescription;
                    return false;
                }
                else if(!isEntuser)
                {
                    if (!ValidatePersonalKey(personalKey, confirmPersonalKey, ref errorMsg, ref errorType))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ValidateUserCredentials : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Starts one listener thread per service event and stores each in its own objListOfThreads
        /// field, which StopConfiguredCaseThreads later passes to AbortThread. When the suite
        /// websocket is off, the fallback listeners are started first. All creations share one try,
        /// so an exception stops every thread after it from being created.
        /// </summary>
        public void StartConfiguredCaseThreads()
        {
            try
            {
                if (!IsEnableSuiteWebsocket)
                {
                    WebSocketFallbackEventsfromService();
                }
                ThreadFunctions.CreateThread(AwaitHostRemoveEventFromService, ref objListOfThreads.RemovedHostEventFromServiceThread);
                ThreadFunctions.CreateThread(RemoveMailEvent, ref objListOfThreads.SelfMachineRemovedFromServiceThread);
                ThreadFunctions.CreateThread(WebDashBoardMachineRemovedFromService, ref objListOfThreads.WebDashBoardMachineRemovedFromServiceThread);
                ThreadFunctions.CreateThread(WaitForOTPErrorReportEvent, ref objListOfThreads.OTPErrorReportFromServiceThread);
                ThreadFunctions.CreateThread(WaitForMany2OneCountEvent, ref objListOfThreads.WaitForMany2OneCountEventFromServiceThread);
                ThreadFunctions.CreateThread(WaitForReconnectionEvent, ref objListOfThreads.WaitForReconnectionFromServiceThread);
                ThreadFunctions.CreateThread(WaitForReconnectionSuccessEvent, ref objListOfThreads.WaitForReconnectionSuccessfulFromServiceThread);
                ThreadFunctions.CreateThread(WaitForReconnectionEndEvent, ref objListOfThreads.WaitForReconnectionEndFromServiceThread);
                ThreadFunctions.CreateThread(ToastPopUP.WaitForWhiteBoardToolEvent, ref objListOfThreads.WhiteBoardToolFromServiceThread);
                ThreadFunctions.CreateThread(RemotePrinterOperationEvent, ref objListOfThreads.RemotePrinterOperationEventThread);
                ThreadFunctions.CreateThread(WaitingForLeaveNoteEvent, ref objListOfThreads.StickyNoteThread);
                ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.AwaitPolicySettingUpdateForComputerEvent, ref objListOfThreads.AwaitPolicySettingUpdateForComputerEventThread);
                ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.AwaitPolicySettingUpdateEvent, ref objListOfThreads.AwaitPolicySettingUpdateEventThread);
                ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.AwaitPolicyDeleteEvent, ref objListOfThreads.AwaitPolicyDeleteEventThread);
                ThreadFunctions.CreateThread(WaitForVideoChatFromHostEvent, ref objListOfThreads.WaitForRPCVideoChatFromHostEventthread);
                ThreadFunctions.CreateThread(AwaitForBackupActivateEvent, ref objListOfThreads.AwaitForBackupActivateEventthread);
                ThreadFunctions.CreateThread(WaitForRPCHostAuthStartEvent, ref objListOfThreads.WaitForRPCHostAuthStartEventThread);
                ThreadFunctions.CreateThread(WaitForRPCHostAuthEndEvent, ref objListOfThreads.WaitForRPCHostAuthEndEventThread);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StartConfiguredCaseThreads : " + ex.ToString());
            }
        }

        /// <summary>
        /// Thread for get WebSocket Events from Service
        /// </summary>
        private void WebSocketFallbackEventsfromService()
        {
            try
            {
                // Hosts for which IsRegularHost is false also get the list refresh, machine
                // removal, group update and FileVault error listeners. Every host gets the
                // settings-changed and account-upgrade listeners.
                if (!GetInstance.IsRegularHost())
                {
                    ThreadFunctions.CreateThread(FullRefreshFromService, ref objListOfThreads.FullRefreshFromServiceThread);
                    ThreadFunctions.CreateThread(IncrementalRefreshFromService, ref objListOfThreads.IncrementalRefreshFromServiceThread);
                    ThreadFunctions.CreateThread(MachineRemovedFromService, ref objListOfThreads.MachineRemovedFromServiceThread);
                    ThreadFunctions.CreateThread(WaitForGroupUpdateEvent, ref objListOfThreads.GroupUpdateFromServiceThread);
                    ThreadFunctions.CreateThread(WaitForMACFileVaultErrorEvent, ref objListOfThreads.MACFileVaultErrorFromServiceThread);
                }
                ThreadFunctions.CreateThread(AwaitUserComputerSettingChangedEventFromService, ref objListOfThreads.AwaitForUserComputerSettingChangedEventThread);
                ThreadFunctions.CreateThread(AwaitForAccountUpgradeEventFromService, ref objListOfThreads.AwaitForAccountUpgradeEventthread);
            }
            catch(Exception ex) 
            {
                Log.WriteLogFile("Ex @ WFEFS [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Aborts all seven fallback fields unconditionally, including the five that are only
        /// started for hosts that are not regular hosts.
        /// </summary>
        private void StopWebSocketFallbackEventsfromService()
        {
            try
            {
                ThreadFunctions.AbortThread(ref objListOfThreads.FullRefreshFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.IncrementalRefreshFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.MachineRemovedFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.GroupUpdateFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.MACFileVaultErrorFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitForUserComputerSettingChangedEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitForAccountUpgradeEventthread);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ SWFEFS [" + ex.ToString() + "]");
            }
        }
        
        /// <summary>
        /// Debounces websocket creation. Inside _cwDebounceLock the elapsed time since
        /// _lastCWcalledTime is compared with _cwDebouncInterval and the new time is stored, so two
        /// concurrent callers cannot both pass. With the 2 s window named in the log text, calls at
        /// t=0 s and t=1.5 s start one thread, and a call at t=2.5 s starts another. The time is
        /// recorded before the thread is created.
        /// </summary>
        public void StartNonConfiguredCaseThreads()
        {
            if (!IsEnableSuiteWebsocket)
            {
                lock (_cwDebounceLock)
                {
                    if (DateTime.Now - _lastCWcalledTime < _cwDebouncInterval)
                    {
                        Log.WriteLogFile("createwebsokcet skipped @ StartNonConfiguredCaseThreads – debounce active (within 2 s)");
                        return;
                    }
                    _lastCWcalledTime = DateTime.Now;
                }
                Log.WriteLogFile("createwebsokcet called @ StartNonConfiguredCaseThreads");
                ThreadFunctions.CreateThread(CreateWebsocket, ref objListOfThreads.SuiteWebsocketForRefreshThread);
            }
        }

        /// <summary>
        /// Stops the fallback listeners first when the suite websocket is off, then aborts the
        /// configured-state threads by the same fields that StartConfiguredCaseThreads filled.
        /// </summary>
        public void StopConfiguredCaseThreads()
        {
            try
            {
                if (!IsEnableSuiteWebsocket)
                {
                    StopWebSocketFallbackEventsfromService();
                }
                ThreadFunctions.AbortThread(ref objListOfThreads.SelfMachineRemovedFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WebDashBoardMachineRemovedFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.OTPErrorReportFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForMany2OneCountEventFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForReconnectionFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForReconnectionSuccessfulFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForReconnectionEndFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WhiteBoardToolFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.BlankHostScreenOperationEventThread);                
                ThreadFunctions.AbortThread(ref objListOfThreads.RemotePrinterOperationEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.StickyNoteThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitPolicySettingUpdateForComputerEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitPolicySettingUpdateEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitPolicyDeleteEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForRPCVideoChatFromHostEventthread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForRPCHostAuthStartEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForRPCHostAuthEndEventThread);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StopConfiguredCaseThreads : " + ex.ToString());
            }
        }

        /// <summary>
        /// Aborts the websocket refresh thread through RemotePCMainUI.GetInstance rather than this
        /// instance's field, and only when the suite websocket is off, which matches the start
        /// side.
        /// </summary>
        public void StopNonConfiguredCaseThreads()
        {
            if (!IsEnableSuiteWebsocket)
            {
                ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
            }
        }
        
        /// <summary>
        /// The steps depend on disableType. Every type resets the one-shot remember-me flag, locks
        /// the settings and stops the service. All types except ExitFromTray also stop the
        /// configured threads and refresh this machine's details, and all of those except
        /// LogoutApplication also start the unconfigured websocket and update the tray and banner.
        /// Remove deletes the email alerts and the policy id, and the other types only disable the
        /// alerts.
        /// </summary>
        public void DisableHost(DeactivateHostSystem disableType)
        {
            try
            {
                // ForceFullRM is one-shot: when it is "1", both RememberMe and ForceFullRM itself
                // are cleared.
                if (ConfigurationIniFile.GetInstance.Read("ForceFullRM", "General Settings") == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("RememberMe", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ForceFullRM", "0", "General Settings");
                }

                if (disableType != DeactivateHostSystem.Remove)
                {
                    // Every type except Remove sends an empty WOL value to the service.
                    EventsToService.GetInstance.NotifyWOLUpdateToService(string.Empty);
                }

                // The settings are locked again before the service is stopped.
                IsUserUnlockedSettings = false;
                StopRemotePCService();
                if (disableType != DeactivateHostSystem.ExitFromTray)
                {
                    // Only DisableNow marks this machine offline in the list right away, before
                    // the threads are stopped.
                    if (disableType == DeactivateHostSystem.DisableNow)
                    {
                        Incremental.GetInstance.ShowSelfMachineOfflineQuickly();
                    }
                    StopConfiguredCaseThreads();
                    if (disableType != DeactivateHostSystem.LogoutApplication)
                    {
                        StartNonConfiguredCaseThreads();
                        try
                        {
                            if (Application.Current != null && Application.Current.Dispatcher != null)
                            {
                                // Invoke is synchronous, so this thread waits until the tray and
                                // banner have been updated on the UI thread. A failure there is
                                // logged separately and does not stop ShowSelfMachineDetails or
                                // the email alert steps.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    UpdateSystemTrayOptionsAndStatus();
                                    ShowConfigureNowBanner(disableType);
                                });                                
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ DH [" + ex.ToString());
                        }
                    }
                    ShowSelfMachineDetails();
                }

                // Remove Computer email templates
                var hostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                Log.WriteLogFile("hostDesc from hostdesc ini [" + hostDesc + "]");
                if (disableType == DeactivateHostSystem.Remove)
                {
                    Log.WriteLogFile("RemoveComputerEmailAlert");
                    CommonMethods.GetInstance.RemoveComputerEmailAlert(hostDesc);

                    // remove Policy unique id from config.ini
                    var userException = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    ConfigurationIniFile.GetInstance.Write("policy_unique_id", string.Empty, userException);
                }
                else
                {
                    // ExitFromTray passes false for isSendPerformanceHost. Disable, logout and the
                    // other non-remove types pass true.
                    bool isSendPerformanceHost = (disableType != DeactivateHostSystem.ExitFromTray);
                    Log.WriteLogFile("DisableComputerEmailAlert");
                    CommonMethods.GetInstance.DisableComputerEmailAlert(hostDesc, isSendPerformanceHost);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DisableHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Does nothing unless the current user control allows the Configure Now prompt. For
        /// Remove, the lower banner is shown when CanShowLowerConfigureBanner allows it and the
        /// suite is full. Otherwise the centre button is shown only when the list is unfiltered.
        /// Other disable types show the lower banner whenever the suite is full. Exceptions are
        /// swallowed without logging.
        /// </summary>
        private void ShowConfigureNowBanner(DeactivateHostSystem disableType)
        {
            try
            {
                if (CanShowConfigureNowWithCurrentUserControl())
                {
                    if (disableType == DeactivateHostSystem.Remove)
                    {
                        if (CanShowLowerConfigureBanner())
                        {
                            if (IsFullSuite())
                            {
                                DisplayLowerBanner(BannerTypes.ConfigureNow, null);
                                Log.WriteLogFile("Showing ConfigureNow lower banner @ DH");
                            }
                        }
                        else
                        {
                            var searchDetails = GetSearchPatternAndType();
                            // The centre button appears only with no search text and the default
                            // filter, so an empty result caused by a search or filter does not
                            // show it.
                            if (String.IsNullOrEmpty(searchDetails.search) && searchDetails.filter == ComputerFilter.Default)
                            {
                                spEmptyListConfigureNow.Visibility = Visibility.Visible;
                                Log.WriteLogFile("Showing center ConfigureNow button @ DH");
                            }
                        }
                    }
                    else
                    {
                        if (IsFullSuite())
                        {
                            DisplayLowerBanner(BannerTypes.ConfigureNow, null);
                        }
                    }
                }
                else
                {
                    Log.WriteLogFile("Not Showing ConfigureNow lower banner @ DH");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts at true and can only turn false when CompleteHostList is non-null and empty. With
        /// no groups it is false. When ObjUt.User is true and there are 1 or 2 groups, any group
        /// with TeamId "-1" or "-3" makes it false. For example, groups ["-1","5"] give false.
        /// Otherwise a single group with TeamId "-1" makes it false, while ["-1","5"] gives true.
        /// </summary>
        public bool CanShowLowerConfigureBanner()
        {
            var retVal = true;
            try
            {
                // With a null list, ?.Count == 0 evaluates to false, so the banner stays allowed.
                if (CompleteHostList?.Count == 0)
                {
                    if (GroupsList?.Count == 0)
                    {
                        retVal = false;
                    }

                    if (ObjUt.User)
                    {
                        if (GroupsList?.Count == 1 || GroupsList?.Count == 2)
                        {
                            foreach (var group in GroupsList)
                            {
                                if (group.TeamId == "-1" || group.TeamId == "-3")
                                {
                                    retVal = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (GroupsList?.Count == 1)
                        {
                            if (GroupsList[0].TeamId == "-1")
                            {
                                retVal = false;
                            }
                        }
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLogFile("E @ CLCB [" + ex.ToString() + "]");
            }
            return retVal;
        }

        /// <summary>
        /// A ServiceType of "3" is set to "1" and ServiceStarted and InSession are left as they
        /// are. Any other value sets ServiceType, ServiceStarted and InSession to "0". In both
        /// cases the service is then notified. Exceptions are logged and swallowed.
        /// </summary>
        public void StopRemotePCService()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "1", "General Settings");
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("InSession", "0", "General Settings");
                }
                EventsToService.GetInstance.NotifyServiceRestartToService();
                Log.WriteLogFile("+++ StopRS setting service startevent 0/0");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StopRemotePCService : " + ex.ToString());
            }
        }

        /// <summary>
        /// Blocks the calling thread for 8 seconds before doing anything, so calling it on the UI
        /// thread freezes the window. After that it adds email alerts on a fresh configure, sets
        /// the group and the Windows-auth flag, pushes the login and WOL values to the service,
        /// starts the policy fetch when ObjUt.User is false, and updates the host name.
        /// </summary>
        public void UpdateValuesAfterConfigure(bool isEntuser, bool isFreshConfigure, string machineName, string groupName)
        {
            try
            {
                // Add Computer email templates
                Thread.Sleep(8000);
                if (isFreshConfigure)
                {
                    CommonMethods.GetInstance.AddComputerEmailAlert(machineName);
                }
                var userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (isEntuser)
                {
                    // DEFAULT maps to "-1". Any other name is looked up by TeamName. For example,
                    // "Sales" resolves to that group's TeamId, while an unknown name or a null
                    // GroupsList gives null and no group event is sent.
                    var groupId = groupName == strings.DEFAULT ? "-1" : GroupsList?.FirstOrDefault(x => x.TeamName == groupName)?.TeamId;
                    if (!string.IsNullOrEmpty(groupId))
                    {
                        EventsToService.GetInstance.NotifySetGroupUpdateEventToService(groupId, userName);
                    }
                    // The value stored under the user's name in the AWL section is copied into
                    // AllowWinAuth in the user's own section.
                    string awlValue = ConfigurationIniFile.GetInstance.Read(userName, "AWL");
                    ConfigurationIniFile.GetInstance.Write("AllowWinAuth", awlValue, userName);
                }
                else
                {
                    var isWinAuLoginValue = ConfigurationIniFile.GetInstance.Read("AllowWinAuth", userName);
                    // A user who is not an enterprise user gets AllowWinAuth "0" only when no
                    // value exists yet, so an existing choice is kept.
                    if (String.IsNullOrEmpty(isWinAuLoginValue))
                    {
                        ConfigurationIniFile.GetInstance.Write("AllowWinAuth", "0", userName);
                    }
                }
                EventsToService.GetInstance.NotifyWindowsLoginChangeToService();
                var wolmid = ConfigurationIniFile.GetInstance.Read("WOLMID", userName);
                EventsToService.GetInstance.NotifyWOLUpdateToService(wolmid);
                try
                {
                    // This has its own try, so a failure starting the policy thread is logged and
                    // the host name update below still runs.
                    if (!ObjUt.User)
                    {
                        ThreadFunctions.CreateBoolParameterThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref objListOfThreads.GetPolicyInformationThread, false);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ UpdateValuesAfterConfigure while updating performance host json values for policy [" + ex.ToString() + "]");
                }
                UpdateRemotePCHostNameToBriveDor360(true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateValuesAfterConfigure : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when some other machine in CompleteHostList, meaning one whose MachineID
        /// differs from the ID in General Settings, has exactly this HostName (case-sensitive).
        /// Example: "Office" used by machine 7 while this is machine 3 gives true. An empty name, a
        /// null list or an exception gives false.
        /// </summary>
        private bool CheckMachineNameExistsinList(string hostDesc)
        {
            try
            {
                if (!string.IsNullOrEmpty(hostDesc))
                {
                    var machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                    return (CompleteHostList?.Any(x => x.HostName == hostDesc && x.MachineID != machineID)).GetValueOrDefault();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CheckMachineNameExistsinList : " + ex.ToString());
            }
            return false;
        }


        /// <summary>
        /// \p{Cs} matches UTF-16 surrogate code units, so any character outside the Basic
        /// Multilingual Plane matches. '|' and ':' are rejected as well. For example, "PC:1"
        /// returns true, while BMP symbols such as "☺" pass.
        /// </summary>
        private bool IsEmojiCharacter(string machineName)
        {
            var regex = new Regex(@"\p{Cs}");

            return machineName.Contains("|") || machineName.Contains(":") || regex.IsMatch(machineName);
        }

        /// <summary>
        /// Returns true only when the host version supports scheduling, no request for this machine
        /// and operation is pending, and the logged-in user is allowed access. An old host gets a
        /// notice, through WebLauncher when running as a link process and otherwise through a
        /// dialog on the UI thread. When access is not allowed, a host-state request is recorded
        /// and sent, a 5000 ms timer is started and false is returned.
        /// </summary>
        private bool ValidateSchedulerAllowConnection(RemoteHostModel hostItem, bool isPerformanceConnect, bool isConnectionPool)
        {
            if (!VersionCheckForSchedulerHostSupport(hostItem.HostOS, hostItem.iHostVersion))
            {
                if (WebLauncher.IsLinkProcess)
                {
                    WebLauncher.GetInstance.ShowMessageBox(string.Format(GalviRio.Properties.strings.Scheduled_Remote_Notice, ProductInfo.Name), string.Format(GalviRio.Properties.strings.String_Confirmation, ProductInfo.Name));
                }
                else
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(GalviRio.Properties.strings.String_Confirmation, ProductInfo.Name), string.Format(GalviRio.Properties.strings.Scheduled_Remote_Notice, ProductInfo.Name),
                            RPCMessageBoxOperation.CannotConnectOldSchHost);
                    });
                }
                return false;
            }
            var resposneMessageTo = ResponseFromHostMessageTo.SchedulerConnection;

            // A pending request for the same machine and operation makes this call return false,
            // so only one request is sent at a time.
            if (IsPreviousHostStateMessageInProgress(hostItem.MachineID, resposneMessageTo))
            {
                return false;
            }

            var isAllowConnection = SchedulerListOperations.GetInstance.AllowAccessLoggedInUser(hostItem);
            Log.WriteLogFile("CoreViewer Launch Host : " + hostItem.HostName + ", isAllowConnection : " + isAllowConnection);
            if (!isAllowConnection)
            {
                // The request is marked as performance only when the caller asked for it and the
                // host version supports it. For example, isPerformanceConnect = true on an
                // unsupported host sends false.
                var isPerformanceHost = isPerformanceConnect && VersionCheckForPerformanceConnection(hostItem);
                var details = new GetHostStateDetails
                {
                    HostMachineId = hostItem.MachineID,
                    UserTopic = hostItem.UserName,
                    Operation = resposneMessageTo,
                    IsPerformanceConnection = isPerformanceHost,
                    Resource_Scheduler_Id = hostItem.ResourceSchedulerUid,
                    IsConnectionPool = isConnectionPool
                };

                AddDetailsToGetHostStateList(details);
                // The fixed "scheduler_connection" message type is sent here. The other overload
                // gets its message type from the operation instead.
                SendAllowAccessLoggedInUserTimeoutToRPCHost("scheduler_connection", hostItem.MachineID, hostItem.UserName,
                                                            hostItem.HostOS, hostItem.iHostVersion, hostItem.SchedulerUid, isPerformanceHost);

                StartConnectionTimer(resposneMessageTo, hostItem.MachineID, 5000);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the same steps as the connect overload, but always uses the UI dialog for old
        /// hosts and never sets the performance or pool flags. It also returns true without sending
        /// a request when a scheduler session to this machine already exists and a classic session,
        /// or a supported performance session, is connected.
        /// </summary>
        private bool ValidateSchedulerAllowConnection(RemoteHostModel hostItem, ResponseFromHostMessageTo operationType)
        {
            if (!VersionCheckForSchedulerHostSupport(hostItem.HostOS, hostItem.iHostVersion))
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(GalviRio.Properties.strings.String_Confirmation, ProductInfo.Name), string.Format(GalviRio.Properties.strings.Scheduled_Remote_Notice, ProductInfo.Name),
                            RPCMessageBoxOperation.CannotConnectOldSchHost);
                });
                return false;
            }

            if (IsPreviousHostStateMessageInProgress(hostItem.MachineID, operationType))
            {
                return false;
            }

            var isAllowConnection = SchedulerListOperations.GetInstance.AllowAccessLoggedInUser(hostItem);
            Log.WriteLogFile(operationType.ToString() + " -> Host : " + hostItem.HostName + ", isAllowConnection : " + isAllowConnection);
            if (!isAllowConnection)
            {
                var hostDetails = GetDeatilsFromActiveConnectionListWithMachineID(hostItem.MachineID);
                // A stored scheduler id on the active connection entry shows that a scheduled
                // session is open. If neither session check passes, the code falls through and
                // sends a request.
                if (hostDetails != null && !string.IsNullOrEmpty(hostDetails.Resource_Scheduler_Id))
                {
                    Log.WriteLogFile(operationType.ToString() + " -> Host : " + hostItem.HostName + ", Session is Active");
                    if (CheckRegularConnectedORNotExists(hostItem.HostName))
                    {
                        Log.WriteLogFile(operationType.ToString() + " -> Host : " + hostItem.HostName + ", Classic Session is Active so procced for connection");
                        return true;
                    }
                    else if (VersionCheckForPerformanceConnection(hostItem) && CheckPerfConnectedORNotExists(hostItem.HostName))
                    {
                        Log.WriteLogFile(operationType.ToString() + " -> Host : " + hostItem.HostName + ", Performance Session is Active so procced for connection");
                        return true;
                    }
                }
                var details = new GetHostStateDetails 
                { 
                    HostMachineId = hostItem.MachineID,
                    UserTopic = hostItem.UserName,
                    Operation = operationType,
                    Resource_Scheduler_Id = hostItem.ResourceSchedulerUid
                };

                AddDetailsToGetHostStateList(details);

                // The operation type decides which message type is sent to the host, and that type
                // is passed to SendAllowAccessLoggedInUserTimeoutToRPCHost with the performance
                // flag set to false.
                var hostStateTypeMessage = GetHostStateTypeForOperationType(operationType);

                SendAllowAccessLoggedInUserTimeoutToRPCHost(hostStateTypeMessage, hostItem.MachineID, hostItem.UserName, hostItem.HostOS, hostItem.iHostVersion,
                                                            hostItem.SchedulerUid, false);

                // The timer runs for the same 5000 ms as in the connect overload, keyed by this
                // operation and machine.
                StartConnectionTimer(operationType, hostItem.MachineID, 5000);

                return false;
            }

            return true;
        }
    }
}
