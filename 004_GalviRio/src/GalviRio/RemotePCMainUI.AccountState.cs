/*
 * Manages account and session state for the main window and runs its cross-process event waiters.
 * INI values are read and written per user, with the stored "Username" key of "DesktopIconClick"
 * used as the section name, to decide configuration, upgrade, schedule-access, plan and
 * personal-key state and to record trigger timestamps. Several background waiters each block on a
 * named manual-reset EventWaitHandle and react by launching processes, refreshing the IP
 * whitelist, handling account cancellation or logging out on the UI dispatcher. The IP waiters
 * work as a pair: when the whitelist event fires, GetWhiteListedIPs runs, and if no whitelist
 * entry matches the public IP it sets the IP-blocked event, which AwaitForIPBlockedLogoutEvent
 * turns into a logout with a message. Most methods catch and log exceptions instead of throwing,
 * so callers get default values such as false, 0 or an empty string on failure.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalviRio;
using GalviRio.PopUpWindows;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using WebSocketSharp;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Methods


        /// <summary>
        /// Thread task - To wait on the Brivedor 360 launch event from downloader
        /// Created a separate thread since we cannot be in lock state in cross process in service. This will be informed via INI update
        /// </summary>
        private void WaitForBriveDor360TrayLaunchEventFromDownloader()
        {
            // Counts only failures that reach the outer catch, which in practice means failures
            // creating the named event, because the inner loop catches its own exceptions; counts
            // 1 to 4 retry after a one-second sleep and the fifth failure ends the thread for
            // good.
            int iRetryCount = 0;
            while (true)
            {
                try
                {
                    // The named event is opened or created by name so another process can signal
                    // it; with a manual-reset handle the signal stays set until Reset is called,
                    // which is why the loop resets it right after waking.
                    EventWaitHandle eventToWaitBrivedor360TrayLaunchDownloader = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TRAY_FROM_DOWNLOADER);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile(@"Wait For Brivedor 360 Tray Event From Downloader Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TRAY_FROM_DOWNLOADER);
                            // Blocks indefinitely, so this method must run on its own background
                            // thread and never on the UI thread.
                            eventToWaitBrivedor360TrayLaunchDownloader.WaitOne();
                            Log.WriteLogFile(@"Wait For Brivedor 360 Tray Event From Downloader Waiting Received : " + PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TRAY_FROM_DOWNLOADER);
                            // Without this Reset the manual-reset event would stay signalled and
                            // WaitOne would return at once on every pass, launching the processes
                            // in a tight loop; a signal raised after this point stays set and
                            // causes one more launch pass.
                            eventToWaitBrivedor360TrayLaunchDownloader.Reset();
                            try
                            {
                                Log.WriteLogFile("Launching Idrivetray");
                                // Both executables are resolved under the same folder beneath the
                                // 32-bit Program Files path that ProgramFilesx86 returns.
                                string programfilesx86 = ProgramFilesx86();
                                string id_bgl = programfilesx86 + "\\BriveDorWindows\\id_tray.exe";
                                string args = String.Empty;
                                // The argument string ends with a trailing space, so the first
                                // process receives "minremotepc " and the second receives "mini ".
                                args = String.Copy("minremotepc");
                                args += " ";

                                try
                                {
                                    // Each launch has its own try block, so if the first
                                    // executable is missing or fails to start, the second is still
                                    // attempted.
                                    Process p = Process.Start(new ProcessStartInfo(id_bgl, args));
                                    Log.WriteLogFile(String.Format("Launched id_tray : {0} from {1}", p.Id, id_bgl));
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("Exception @ launching id_tray [" + ex.ToString() + "]");
                                }

                                string id_bg = programfilesx86 + "\\BriveDorWindows\\id_bglaunch.exe";
                                string arg = String.Empty;
                                arg = String.Copy("mini");
                                arg += " ";

                                try
                                {
                                    Process p1 = Process.Start(new ProcessStartInfo(id_bg, arg));
                                    Log.WriteLogFile(String.Format("Launched id_bglaunch : {0} from {1}", p1.Id, id_bg));
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("Exception @ launching id_bglaunch [" + ex.ToString() + "]");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile(" Exception @ Launching id_tray/id_bglaunch [" + ex.ToString() + "]");
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            // A thread abort closes the handle and leaves the method; any other
                            // exception is only logged, and the loop waits again on the same
                            // handle.
                            eventToWaitBrivedor360TrayLaunchDownloader.Close();
                            return;
                        }//No need to handle
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ at Wait for Brivedor 360 Tray Event : [" + ex.ToString() + "]");
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }//No need to handle                   
                catch (Exception ex)
                {
                    // The one-second pause keeps repeated handle-creation failures from retrying
                    // back to back before the limit of five is reached.
                    System.Threading.Thread.Sleep(1000);
                    iRetryCount++;
                    Log.WriteLogFile("Exception while Wait For Brivedor 360 Tray Event (" + iRetryCount.ToString() + ") at WaitForBriveDor360TrayLaunchEventFromDownloader: [" + ex.ToString() + "]");
                    if (iRetryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        private void CloseSendToPopups()
        {
            try
            {
                // The null-conditional makes a null popup list produce a null result, so nothing
                // is closed; ToList takes a snapshot, so the loop does not enumerate the live list
                // while the dialogs close.
                var dialog = GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList?.OfType<FTSendToHostSelector>().ToList();

                var SendToOpenDialogs = dialog;

                if (SendToOpenDialogs != null)
                {
                    foreach (FTSendToHostSelector SendToHost in SendToOpenDialogs)
                    {
                        // Only FTSendToHostSelector windows are closed, and any other popups in
                        // the list stay open.
                        SendToHost.Close();
                    }
                }

            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("SendTo -> @E Exception CloseSendToPopups : " + Ex.ToString());
            }
        }

        /// <summary>
        /// To check whether the machine is configured or not
        /// </summary>
        /// <returns></returns>
        public bool IsMachineConfigured()
        {
            // Starting from false means that a failed INI read also counts as not configured.
            bool isConfigured = false;

            try
            {
                //To check the client is configured properly
                if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "2" || ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    // Only ServiceType values "2" or "3", after trimming whitespace, count as
                    // configured; an empty or any other value leaves the result false.
                    isConfigured = true;
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Ex @ IsMachineConfigured [" + Ex.ToString() + "]");
            }

            return isConfigured;
        }

        /// <summary>
        /// To check whether the logged in account requires account login or not
        /// </summary>
        /// <returns></returns>
        public bool IsAccoutLoginAndNotConfigured()
        {
            // The DesktopIconClick Login value must be exactly "true" (a case-sensitive
            // comparison); when it is, the result is true if the suite websocket is enabled or the
            // machine is not configured, and false otherwise.
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                // #36325 (D2C Enhancement for free trial user)
                if (IsEnableSuiteWebsocket || !IsMachineConfigured())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compare the previous logged in user and current logged in user to decide Device_name_updated key to be preserved or reset
        /// </summary>
        /// <returns></returns>
        public bool IsLoggedinUserAndPreviousLoggedinUserSame(string userName)
        {
            // Holds the username stored by the earlier login, which is compared with the name
            // passed in.
            string previousUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            // If either name is null or empty, the users are treated as the same, and "true" is
            // written and returned.
            if (!string.IsNullOrEmpty(previousUserName) && !string.IsNullOrEmpty(userName))
            {
                // string.Compare without options is case-sensitive, so "Alice" against "alice"
                // counts as different users and writes "false".
                if (string.Compare(previousUserName, userName) != 0)
                {
                    ConfigurationIniFile.GetInstance.Write("PreviousAndCurrentUserSame", "false", "General Settings");
                    return false;
                }

            }
            // The result is saved under PreviousAndCurrentUserSame in "General Settings" on both
            // paths, so other code can read it back from the INI file.
            ConfigurationIniFile.GetInstance.Write("PreviousAndCurrentUserSame", "true", "General Settings");
            return true;
        }

        /// <summary>
        /// To check whether the logged in user account needs to be upgraded or not
        /// </summary>
        /// <returns></returns>
        public bool IsAccountNeedsToUpgrade(bool isShowUpgradePopUp = true)
        {
            bool isUpgradeRequired = false;

            try
            {
                // The free-trial day count is read from the section named after the current user,
                // so each account keeps its own value.
                string accountStatus = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings");
                string FreeTrialExpired = ConfigurationIniFile.GetInstance.Read("FreeTrailDays", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                // Either condition is enough to require an upgrade; the match is exact, so a days
                // value of "00" or " 0" does not count as zero.
                if (accountStatus == "S" || FreeTrialExpired == "0")
                {
                    isUpgradeRequired = true;
                    if (isShowUpgradePopUp)
                    {
                        // The popup is shown synchronously before true is returned; callers that
                        // only want the status pass false.
                        ShowUpgradePopup();
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Exception @ CheckAccountStatus: " + Ex.ToString());
            }

            return isUpgradeRequired;
        }

        //Modern UI
        public void ShowUpgradePopup()
        {
            // The objUpgradeBox field is null on a normal call, so a new box is built, owned by
            // the topmost popup, shown modally, then disposed; if a box already exists it is shown
            // again with ShowDialog.
            if (objUpgradeBox == null)
            {
                objUpgradeBox = new UpgradeBox();
                objUpgradeBox.Owner = GetCurrentParrentWindow();
                objUpgradeBox.ShowDialogExtention();
                objUpgradeBox.Dispose();
            }
            else
            {
                objUpgradeBox.ShowDialog();
            }
            // The field is cleared on both paths, so the next call builds a fresh box.
            objUpgradeBox = null;
        }

        public Window GetCurrentParrentWindow()
        {
            Window OwnerWindow = null;
            try
            {
                // The last entry in the popup list becomes the owner, so new dialogs stack over
                // the most recent popup; an empty list falls back to the main window, while a null
                // list throws, is logged, and null is returned.
                OwnerWindow = GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.AsQueryable().LastOrDefault();
                if (OwnerWindow == null)
                {
                    OwnerWindow = GetInstance;
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ GCPW [" + Ex.ToString() + "]");
            }
            return OwnerWindow;
        }

        public void LogoutApplicationIncaseOfInvalidTokenValidation(bool isDisableHost = false, string strErrorMessage = "")
        {
            // Invoke marshals onto the UI thread so background waiters can call this method; the
            // calling thread blocks until the user has answered the dialog.
            this.Dispatcher.Invoke(new Action(() =>
            {
                string validateMessage = string.Empty;
                // An empty or null message falls back to the generic connect error string from the
                // resources.
                if (string.IsNullOrEmpty(strErrorMessage))
                {
                    validateMessage = Properties.strings.Connect_Error;
                }
                else
                {
                    validateMessage = strErrorMessage;
                }

                // Logout happens only when the dialog returns true; otherwise only the cursor
                // override is cleared.
                if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), validateMessage, RPCMessageBoxOperation.PasswordChanged))
                {
                    //To prevent auto loggedin user when this ui is closed from this public method
                    ConfigurationIniFile.GetInstance.Write("LogoutRequired", "0", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                    //#43012 - Confirm? dialog for logout during pk change
                    LogoutApplication(isDisableHost, true, "");
                }
                // Clearing the override cursor on both paths keeps a busy cursor set by the caller
                // from staying on screen.
                Mouse.OverrideCursor = null;
            }));
        }

        public void WriteCurrentTriggerTime(string key)
        {
            try
            {
                // Link-process launches skip the INI write, so no trigger time is recorded for
                // them.
                if (WebLauncher.IsLinkProcess)
                {
                    return; //#45715: Removed trigger properties from ini == IsWebLauncher check exists
                }
                // The fixed format and invariant culture let GetPreviousTriggerTimeInMinutes and
                // GetPreviousTriggerTimeInSeconds parse the value exactly; the stored time is
                // local time from DateTime.Now.
                string strFormat = "yyyy-MM-dd HH:mm:ss";
                string strCurrentTime = DateTime.Now.ToString(strFormat, CultureInfo.InvariantCulture);

                // The timestamp is stored under the given key in the current user's section, where
                // GetPreviousTriggerTime reads it back.
                ConfigurationIniFile.GetInstance.Write(key, strCurrentTime, ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ WriteCurrentTriggerTime : " + Ex.ToString());
            }
        }

        public string GetPreviousTriggerTime(string key)
        {
            //Read from ini
            return ConfigurationIniFile.GetInstance.Read(key, ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
        }

        public double GetPreviousTriggerTimeInMinutes(string triggerTime)
        {
            // The result stays 0 when the text cannot be parsed in either format or when an
            // exception is caught.
            double strMinutes = 0;
            try
            {
                string strFormat = "yyyy-MM-dd HH:mm:ss";

                DateTime dtPreviousDateTime;
                // The exact invariant format written by WriteCurrentTriggerTime is tried first,
                // and Convert.ToDateTime with the current culture is the fallback for other
                // layouts.
                if (!DateTime.TryParseExact(triggerTime, strFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtPreviousDateTime))
                {
                    try
                    {
                        // A null string makes Convert.ToDateTime return DateTime.MinValue instead
                        // of throwing, so the elapsed minutes then come out very large rather than
                        // 0.
                        dtPreviousDateTime = Convert.ToDateTime(triggerTime);
                    }
                    catch
                    {
                        return strMinutes;
                    }
                }

                // Local now minus the stored local time; a value stored 90 seconds ago gives 1.5
                // minutes, and a stored time in the future gives a negative result.
                var dt = DateTime.Now - dtPreviousDateTime;
                strMinutes = dt.TotalMinutes;

            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ GetPreviousTriggerTimeInMinutes : " + Ex.ToString());
            }

            return strMinutes;
        }

        public double GetPreviousTriggerTimeInSeconds(string triggerTime)
        {
            // The same parsing rules as the minutes version apply, with 0 returned for text that
            // cannot be parsed.
            double strSeconds = 0;
            try
            {
                string strFormat = "yyyy-MM-dd HH:mm:ss";

                DateTime dtPreviousDateTime;
                if (!DateTime.TryParseExact(triggerTime, strFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtPreviousDateTime))
                {
                    try
                    {
                        dtPreviousDateTime = Convert.ToDateTime(triggerTime);
                    }
                    catch
                    {
                        return strSeconds;
                    }
                }

                // For a time stored 90 seconds ago this yields 90.0, while the minutes version
                // yields 1.5 for the same input.
                var dt = DateTime.Now - dtPreviousDateTime;
                strSeconds = dt.TotalSeconds;

            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ GetPreviousTriggerTimeInSeconds : " + Ex.ToString());
            }

            return strSeconds;
        }

        /// <summary>
        /// Method to filter out schedule access for user
        /// - To filter out the subuser and subadmin
        /// </summary>
        /// <returns></returns>
        public bool IsScheduleAccessUser()
        {
            // Requires all three parts: not a plain User, then SubUser or both SubAdmin and
            // GroupUser, and the scheduler flag exactly "1"; for example, SubAdmin without
            // GroupUser and without SubUser gives false.
            if (!ObjUt.User && (ObjUt.SubUser || (ObjUt.SubAdmin && ObjUt.GroupUser)) && strSchedulerEnabled == "1")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to filter out whether schedule access for user is enabled
        /// -  Filter out the list null check. Dependency flags to decide the content of list - SchedulerStatus flag
        /// </summary>
        /// <returns></returns>
        public bool IsScheduleAccessForUserEnabled()
        {
            // With a null list, ?.Count gives null and null > 0 is false, so a missing list reads
            // the same as an empty one.
            if (IsScheduleAccessUser() && ResourceSchedulerGroupList?.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update Personal key in INI file.
        /// </summary>
        /// <param name="sPersonalKey">If personal key is provided, update it in ini or else set default Personal key.</param>
        public void UpdatePersonalKey(String sPersonalKey)
        {
            try
            {
                // An empty key marks the key as default with "1" and derives it from the first
                // four characters of the user's AT value; if that value is shorter than four
                // characters, the key stays empty and is still encoded and saved.
                if (String.IsNullOrEmpty(sPersonalKey))
                {
                    ConfigurationIniFile.GetInstance.Write("IsDefaultkey", "1", "RegSettings");

                    string _username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string sAT = ConfigurationIniFile.GetInstance.Read(_username, "AT");
                    if (!String.IsNullOrEmpty(sAT))
                    {
                        // For example, an AT value of "abcdef12" yields the default key "abcd".
                        if (sAT.Length >= 4)
                        {
                            sPersonalKey = sAT.Substring(0, 4);
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("Update Personal Key Proxy topic is empty : " + sAT);
                    }
                }
                else
                {
                    // A supplied key clears the default marker to "0" before it is encoded.
                    ConfigurationIniFile.GetInstance.Write("IsDefaultkey", "0", "RegSettings");
                }
                bool containsUnicode = false;
                // The key is first converted to base64, with a ref flag reporting whether it held
                // Unicode characters, and then AES-encrypted; the flag is saved as "1" or "0" in
                // isPKUnicode next to the ciphertext.
                string sAccessPswd = CommonMethods.AesHostKeyEncrypt(UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(sPersonalKey, ref containsUnicode));
                string iPKUni = containsUnicode ? "1" : "0";
                ConfigurationIniFile.GetInstance.Write("isPKUnicode", iPKUni, "RegSettings");
                ConfigurationIniFile.GetInstance.Write("Access Password", sAccessPswd, "RegSettings");
                // The same ciphertext goes to both the main INI file and the PK INI file, and the
                // service is notified only after both writes.
                ConfigurationPKIniFile.GetInstance.Write("Access Password", sAccessPswd, "RegSettings");

                EventsToService.GetInstance.NotifyPersonalKeyChangeToService();
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ UpdatePersonalKey : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Clear cursor
        /// </summary>
        public void ClearCursor()
        {
            try
            {
                // Nothing happens when there is no current Application or dispatcher, and any
                // exception from Invoke is swallowed without logging.
                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = null;
                }));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// To decide the flow of connected users chat launch  - either service level or session level
        /// </summary>
        public void LaunchHostChat()
        {
            try
            {
                // With deep integration, chat is routed by viewer kind: if any viewer is not a
                // performance viewer the service is notified, and if any is a performance viewer a
                // pipe message is sent, so a mixed list triggers both; a null list does nothing.
                if (IsPerformanceHostDeepIntegration)
                {
                    List<ConnectedViewerInfoClass> connectedViewerList = GetAllConnctedViewersInfo();
                    if (connectedViewerList != null)
                    {
                        if (connectedViewerList.Any(x => !IsPerformanceConnectedViewer(x.viewerMachineID)))
                            EventsToService.GetInstance.NotifyOpenChatToService();//#43215 - Host chat doesn't open from the toast. 

                        if (connectedViewerList.Any(x => IsPerformanceConnectedViewer(x.viewerMachineID)))
                        {
                            int MSG_FROM_PERF_TO_NOTIFIER_HOST_LAUNCH_CHAT = 1005;
                            // The pipe message text is the numeric code written as a string, and
                            // the same code is passed as the message id.
                            var M = MSG_FROM_PERF_TO_NOTIFIER_HOST_LAUNCH_CHAT.ToString();
                            RPCPipeWithPerformanceServiceForDetails.WriteAccesspipe(M, MSG_FROM_PERF_TO_NOTIFIER_HOST_LAUNCH_CHAT);
                        }
                    }

                }
                else
                {//Always launch through service normally to fix performance launch issue
                    EventsToService.GetInstance.NotifyOpenChatToService();
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ LaunchHostChat : " + Ex.ToString());
            }
        }

        public string GetUserPlanTye()
        {
            //To determine free machine or paid
            string Username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            // The plan description is lowercased before it is returned, and a null Read result
            // becomes an empty string.
            return ConfigurationIniFile.GetInstance.Read("plan_desc", Username)?.ToLower() ?? string.Empty;
        }

        /// <summary>
        /// To handle the not now variable related operations - #36925 - D2C SPOT 1 - Option
        /// </summary>
        public void UpdateEnableNotNowValueInINI()
        {
            try
            {
                // The flag works as a once-only guard: it is cleared before the INI write, so
                // later calls skip the write until something sets the flag again.
                if (IsEnableNotNowIsVisible) // to avoid multiple ini write.
                {
                    IsEnableNotNowIsVisible = false; //Enable and Not Now will show only once. On close or Not Now value will be made false.

                    string loggedinAccount = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    // NotNow is stored as "1" in the section of the account that is logged in.
                    ConfigurationIniFile.GetInstance.Write("NotNow", "1", loggedinAccount);
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Enable And Not Now : E @ UpdateNotNowValueInINI : " + Ex.ToString());
            }
        }

        /// <summary>
        /// To Logout the application for the IP block due to organisation specific IP configuration
        /// </summary>
        private void AwaitForIPBlockedLogoutEvent()
        {
            // Only failures that reach the outer catch count toward the limit of five; a goto
            // retry from the inner catch builds a fresh handle without touching this counter.
            int iRetryCount = 0;
        retry:
            while (true)
            {
                try
                {
                    // This named event is the one GetWhiteListedIPs sets when the public IP is not
                    // whitelisted.
                    EventWaitHandle eventToIPBlockedLogout = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile(@"Await For IP Blocked Logout Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                            eventToIPBlockedLogout.WaitOne();
                            Log.WriteLogFile(@"Await For IP Blocked Logout Event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                            // Reset before the logout so the manual-reset event does not wake the
                            // next WaitOne at once and log out a second time.
                            eventToIPBlockedLogout.Reset();
                            try
                            {
                                // The logout runs on the UI thread through Invoke, so this waiter
                                // blocks until it finishes; the message is built from resource
                                // strings around the IP stored in "General Settings".
                                Application.Current?.Dispatcher.Invoke(new Action(() =>
                                {
                                    string strMessage = Properties.strings.String_AccessDeniedIP + " " + ConfigurationIniFile.GetInstance.Read("IP", "General Settings") + " " + Properties.strings.String_ContactAdmin;

                                    LogoutApplication(false, true, strMessage);
                                }));
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("E @ ABLE [" + ex.ToString() + "]");
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            eventToIPBlockedLogout.Close();
                            return;
                        }//No need to handle
                        catch (Exception ex)
                        {
                            // Unlike the tray waiter, an inner failure closes this handle and
                            // jumps back to create a new one, instead of waiting again on the same
                            // handle.
                            eventToIPBlockedLogout.Close();
                            Log.WriteLogFile("Exception at WaitForIPBlockedLogoutEvent: " + ex.Message);
                            goto retry;
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }//No need to handle                   
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                    iRetryCount++;
                    Log.WriteLogFile("Exception while WaitForIPBlockedLogoutEvent event (" + iRetryCount.ToString() + ") at WaitForIPBlockedLogoutEvent: " + ex.Message);
                    if (iRetryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        private void AwaitForIPWhiteListEvent()
        {
            int iRetryCount = 0;
        retry:
            while (true)
            {
                try
                {
                    EventWaitHandle eventToIPWhiteList = null;
                    if (eventToIPWhiteList == null)
                    {
                        // The handle is opened by name, so it attaches to the same event that the
                        // service or other code signals to request a whitelist refresh.
                        eventToIPWhiteList = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                    }

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile(@"Await For IP White List Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                            eventToIPWhiteList.WaitOne();
                            Log.WriteLogFile(@"Await For IP WhiteListEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                            eventToIPWhiteList.Reset();
                            // The fetch runs synchronously on this waiter thread; a signal raised
                            // during the fetch stays set and starts another fetch right after this
                            // one ends.
                            GetWhiteListedIPs();
                        }
                        catch (System.Threading.ThreadAbortException ex)
                        {
                            eventToIPWhiteList.Close();
                            Log.WriteLogFile("E @ Await For IP WhiteList Event - ThreadAbortException inner: [" + ex.ToString() + "]");
                            return;
                        }//No need to handle
                        catch (Exception ex)
                        {
                            eventToIPWhiteList.Close();
                            Log.WriteLogFile("E @ Await For IP WhiteList Event: [" + ex.ToString() + "]");
                            // Closing the handle and jumping to retry recreates it on the next
                            // pass, and these jumps are not counted toward the retry limit.
                            goto retry;
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    Log.WriteLogFile("E @ Await For IP WhiteList Event - ThreadAbortException outer: [" + ex.ToString() + "]");
                    break;
                }//No need to handle                   
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                    iRetryCount++;
                    Log.WriteLogFile("E @ while Await For IP WhiteList Event event (" + iRetryCount.ToString() + ") at Await For IP WhiteList Event: [" + ex.ToString() + "]");
                    if (iRetryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// To fetch the white list IP's and handle the organization specific IP forced login.
        /// </summary>
        public string GetWhiteListedIPs()
        {
            string strResult = string.Empty;
            try
            {
                try
                {
                    bool isSuccessResult = false;
                    string strJsonResult = string.Empty;
                    string strWebExceptionResult = string.Empty;

                    // The request is authorised with the token stored under ViewerAT and the
                    // per-user AT value, which is sent as proxy_topic.
                    string token = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    string proxy_topic = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT");

                    // Builds a URL-encoded form string, "proxy_topic=<topic>&token=<token>",
                    // followed by whatever AppendProductCode adds.
                    string jsonPostParam = HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" +
                                           HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) +
                                           SetupProductTypeMapping.GetInstance.AppendProductCode();

                    string strPublicIP = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");

                    // A live public-IP lookup is made only when no IP is stored in "General
                    // Settings".
                    if (string.IsNullOrEmpty(strPublicIP))
                    {
                        strPublicIP = CommonMethods.GetInstance.GetPublicIP();
                    }

                    // Starts as blocked, so a successful response with an empty whitelist, or with
                    // no matching entry, sets the logout event.
                    bool isIPBlocked = true;

                    using (WEBAPI objwebapilocal = new WEBAPI(30000))
                    {
                        APIResponse _APIResponce = objwebapilocal.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetAllowedIps), jsonPostParam, SubscribeBy.Deafult);
                        isSuccessResult = _APIResponce.IsSuccess;
                        strJsonResult = _APIResponce.response;
                        strWebExceptionResult = _APIResponce.WebExceptionResponse;

                        if (isSuccessResult)
                        {
                            Log.WriteLogFile("Get white listed ips result - [" + strJsonResult + "]");
                            // If deserialization yields null, or the message or its address list
                            // is null, the property access throws and the inner catch logs it
                            // without setting any event.
                            WhiteListedIPRoot serializedJsonVal = JsonConvert.DeserializeObject<WhiteListedIPRoot>(strJsonResult);
                            // A response with any other code or status leaves the event unset, so
                            // the user stays logged in.
                            if (serializedJsonVal.code == 200 && serializedJsonVal.status == "OK")
                            {
                                WhiteListedIPMessage strIPlist = serializedJsonVal.message;
                                if (strIPlist.whitelisted_ipaddress.Count > 0)
                                {
                                    // The loop does not stop at the first match; a single matching
                                    // entry is enough to clear the blocked flag, and later entries
                                    // cannot set it back.
                                    foreach (var item in strIPlist.whitelisted_ipaddress)
                                    {
                                        try
                                        {
                                            if (IsPublicIPExist(strPublicIP, strIPlist, item))
                                            {
                                                isIPBlocked = false;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            //This exception is to skip the listing of whitelisted if ip address is hostname - #39493
                                        }
                                    }
                                }

                                if (isIPBlocked)
                                {
                                    // Opens the named event by name and sets it;
                                    // AwaitForIPBlockedLogoutEvent wakes on it and performs the
                                    // logout on the UI thread.
                                    EventWaitHandle eventToIPBlockedLogout = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                                    eventToIPBlockedLogout.Set();
                                    Log.WriteLogFile("Set the Logoutforipblocked event at GWLIP : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                                }
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("Get white listed ips failure result - [" + strWebExceptionResult + "]");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ Get white listed ips: [" + ex.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetWhiteListedIPs [" + ex.ToString() + "]");
            }
            return strResult;
        }

        private bool IsPublicIPExist(string strPublicIP, WhiteListedIPMessage message, string item)
        {
            bool isIPMatched = false;

            try
            {
                // The entry is first treated as a subnet; if IPSubnet cannot parse it or Contains
                // throws, the catch falls back to an exact string comparison with the public IP.
                isIPMatched = new IPSubnet(item).Contains(strPublicIP);
            }
            catch (Exception)
            {
                // In the fallback, only an entry identical to the public IP string matches; a
                // hostname entry fails here and returns false.
                if (item == strPublicIP)
                {
                    isIPMatched = true;
                    Log.WriteLogFile("Local public IP matched with Whitelisted ip's [" + item + "][" + strPublicIP + "]");
                }
                else
                {
                    Log.WriteLogFile("Local public IP not matched with Whitelisted ip's [" + item + "][" + strPublicIP + "]");
                    return isIPMatched;
                }
            }

            return isIPMatched;
        }

        private void AwaitAccountCancelEvent()
        {
            int iRetryCount = 0;
            while (true)
            {
                try
                {
                    // Waits on the account-cancel event from the service.
                    EventWaitHandle eventToIPBlockedLogout = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile(@"Await For Account Cancel Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_FROM_SERVICE);
                            eventToIPBlockedLogout.WaitOne();
                            Log.WriteLogFile(@"Await For Account Cancel Event Waiting Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_FROM_SERVICE);
                            // Reset right after waking so the manual-reset event does not
                            // re-trigger the handler on the next WaitOne.
                            eventToIPBlockedLogout.Reset();
                            // After a two-second pause, the cancel handling runs on a new thread,
                            // with the CancelledAccountThread slot of objListOfThreads passed by
                            // ref to CreateThread, so this waiter returns to WaitOne without
                            // waiting for the handler.
                            Thread.Sleep(2000);
                            ThreadFunctions.CreateThread(new Action(() => HandleAccountCancelNotification()), ref GetInstance.objListOfThreads.CancelledAccountThread);
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            eventToIPBlockedLogout.Close();
                            return;
                        }//No need to handle
                        catch (Exception ex)
                        {
                            // Inner failures are only logged, and the loop waits again on the same
                            // handle.
                            Log.WriteLogFile("Exception at AwaitForAccountCancelEvent: [" + ex.ToString() + "]");
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }//No need to handle                   
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                    iRetryCount++;
                    Log.WriteLogFile("Exception while AwaitForAccountCancelEvent event (" + iRetryCount.ToString() + ") at AwaitForAccountCancelEvent: " + ex.Message);
                    if (iRetryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        private void AwaitLogoutForCertErrorEvent()
        {
            int iRetryCount = 0;
        retry:
            while (true)
            {
                try
                {
                    EventWaitHandle eventToLogoutForCertError = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_CERT_ERROR);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile(@"Await Logout For CertError Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_CERT_ERROR);
                            eventToLogoutForCertError.WaitOne();
                            Log.WriteLogFile(@"Await Logout For CertError Event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_CERT_ERROR);
                            // Reset before the logout so a single signal causes a single logout.
                            eventToLogoutForCertError.Reset();

                            // Logout runs first, and the content check comes after it, so the
                            // error text is set only if the control shown after logout is a
                            // UserLogin.
                            Application.Current?.Dispatcher.Invoke(new Action(() =>
                            {
                                LogoutApplication(false, true, string.Empty);
                                if (LoadDynamicUserControl.Content != null)
                                {
                                    var currentUserControl = LoadDynamicUserControl.Content;
                                    if (currentUserControl != null && currentUserControl is UserLogin)
                                    {
                                        (currentUserControl as UserLogin).UpdateLoginErrorMessage(string.Format(Properties.strings.String_UnableToConnectRPCServer, ProductInfo.Name));
                                    }
                                }
                            }));
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            eventToLogoutForCertError.Close();
                            return;
                        }//No need to handle
                        catch (Exception ex)
                        {
                            // As in the IP-block waiter, an inner failure closes the handle and
                            // jumps back to recreate it, without counting toward the limit of
                            // five.
                            eventToLogoutForCertError.Close();
                            Log.WriteLogFile("E @ Await Logout For CertError Event: [" + ex.ToString() + "]");
                            goto retry;
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }//No need to handle                   
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                    iRetryCount++;
                    Log.WriteLogFile("E @ Await Logout For CertError Event (" + iRetryCount.ToString() + ") at Await Logout For CertError Event: [" + ex.ToString() + "]");
                    if (iRetryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Forces the refresh of UI.
        /// </summary>
        /// <param name="obj">The object.</param>
        public static void Refresh(DependencyObject obj)
        {
            // Invoking an empty delegate at ApplicationIdle priority blocks until the dispatcher
            // has processed its pending higher-priority work, such as layout and rendering, which
            // forces a visible refresh.
            obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new RemotePCMainUI.NOArgDelegate(() => { }));//modified for error handling & app stablility - 34532
        }

        public static void ClearFocusFromElement(UIElement element)
        {
            try
            {
                // Clears the logical focus in the element's focus scope and then the keyboard
                // focus, since WPF tracks these two separately.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(element), null);
                Keyboard.ClearFocus();
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Ex @ ClearFocusFromElement [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Update the host name to briveDor360 - Trigger by cloudservererror.xml result. will happen before incremental backup
        /// </summary>
        public void UpdateRemotePCHostNameToBriveDor360(bool isDuringConfigure)
        {
            try
            {
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                // flag7 is read from the current user's section, and its value decides which
                // branch runs.
                string flag7 = ConfigurationIniFile.GetInstance.Read("flag7", userName);
                if (flag7 == "1")
                {
                    Log.WriteLogFile("Flag7 value is 1, so calling IDriv360 rename api : " + isDuringConfigure.ToString());
                    // With flag7 "1", the rename runs on a background thread, so this method
                    // returns at once whatever isDuringConfigure is.
                    ThreadFunctions.CreateThread(new Action(() => CallBriveDor360Rename()), ref GetInstance.objListOfThreads.CallBriveDor360RenameThread); //#41358 
                }
                else
                {
                    if (isDuringConfigure)
                    {
                        // During configuration, "3" is reset to "0" and the service event is
                        // signalled without calling the rename; any other value during
                        // configuration does nothing and is not logged.
                        if (flag7 == "3")//#34592 
                        {
                            Log.WriteLogFile("Flag7 value is 3, so not calling IDriv360 rename api but triggering Event");
                            ConfigurationIniFile.GetInstance.Write("flag7", "0", userName);
                            Log.WriteLogFile("BriveDor360 Setup installation not succeded");
                            // Opens the service-facing named event by name and sets it so the
                            // service side is told of the result.
                            EventWaitHandle eventToBriveDor360CallFromService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TO_SERVICE);
                            eventToBriveDor360CallFromService.Set();
                        }
                    }
                    else
                        Log.WriteLogFile("Flag7 value is zero or null, so not calling IDriv360 rename api : " + isDuringConfigure.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("[Exception @ UpdateRemotePCHostNameToBriveDor360 [" + ex.ToString() + "]");
            }
        }

        private void CallBriveDor360Rename()
        {
            //To fix the isssue - service gets the api call in slower than brivedor360 getcloudservererror post request. Hence 15 seconds are allotted from when the flag gets written
            try
            {
                Thread.Sleep(15000);

                // #34592 - To fix the issue - when the backup exists already with same name - still getting the device moved message and hence added service side option to reset the flag if the api not triggered
                bool isHostNameUpdateAPIResultSuccess = false;
                bool brivedor360Installed = false;
              
                // Returns whether a backup id already exists, and reports through the out flag
                // whether the API call itself succeeded.
                var isDeviceBackupIDExistsInBriveDor = ValidateExistingBackupCloudID(out isHostNameUpdateAPIResultSuccess);

                brivedor360Installed = IsBriveDor360Installed();

                // First case: the API call succeeded, no backup id exists and flag7 is not "0", so
                // flag7 becomes "1" and the service is signalled without a rename call.
                if (isHostNameUpdateAPIResultSuccess == true && isDeviceBackupIDExistsInBriveDor == false && ConfigurationIniFile.GetInstance.Read("flag7", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")) != "0")
                {
                    UpdateFlag7("1");
                    EventWaitHandle eventToBriveDor360CallFromService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TO_SERVICE);
                    eventToBriveDor360CallFromService.Set();
                    Log.WriteLogFile("*******Flag7 = 1 updated through service since api failed");
                }

                // #34592 - Calling the api for rename only if there is no such backup name. Else api is already called from the Performance - do not want to call again. in this case flag7 = 1
                if (isDeviceBackupIDExistsInBriveDor && brivedor360Installed)
                {
                    // Second case, which is checked on its own: an existing backup id and an
                    // installed client set flag7 to "1", signal the service, and then send the
                    // rename request.
                    UpdateFlag7("1");
                    EventWaitHandle eventToBriveDor360CallFromService = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TO_SERVICE);
                    eventToBriveDor360CallFromService.Set();

                    string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string cloudBackupID = ConfigurationIniFile.GetInstance.Read("cloud_backup_id", userName);
                    string briveDorTopic = ConfigurationIniFile.GetInstance.Read(userName, "AT");
                    string briveDorToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

                    // The stored host description is base64 and is decoded before it is sent as
                    // the new device name.
                    string hostName = ConfigurationIniFile.GetInstance.Read("Host Description", "RegSettings").ConvertFromBase64("0"); ;
                    string briveDorProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                    string briveDorPorxyUserName = ConfigurationIniFile.GetInstance.Read("ProxyUsername", "LocalProxy");
                    string briveDorProxyPassword = ConfigurationIniFile.GetInstance.Read("ProxyPassword", "LocalProxy");

                    // The form body holds the token, proxy topic, new device name and backup
                    // identifier; the product version and proxy credentials go to the request
                    // method as separate arguments.
                    string jsonPostParam = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(briveDorToken) + "&" +
                                             HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(briveDorTopic) + "&" +
                                             HttpUtility.UrlEncode("newdevice_name") + "=" + HttpUtility.UrlEncode(hostName) + "&" +
                                             HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(cloudBackupID);

                    RenameBriveDor360PostRequest(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.RenameBackupHost), jsonPostParam, briveDorProductVersion, briveDorPorxyUserName, briveDorProxyPassword);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CallBriveDor360Rename : [" + ex.ToString() + "]");
            }
        }
        #endregion Methods
    }
}
