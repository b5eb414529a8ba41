/*
 * Runs the login and window-closing side of the main window: closing hides the window and cancels
 * the close, and a successful login prepares the INI settings and starts many background threads.
 * LoginSuccess is the hub. It normalizes INI defaults through UpdateIniPostLogin, starts
 * event-waiting threads such as AwaitForAccountUpgrade and AwaitForAudioEventFromService, and
 * queues UI updates on the dispatcher. It also starts ProcessPreLoginDesktopHostsShortcutClick,
 * which replays desktop-shortcut clicks stored on disk before login. The methods share the INI
 * singleton, mainly the "DesktopIconClick" Username key, which most of them read to find the
 * per-user section. They also share the objListOfThreads slots that hold the started threads.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Management;
using System.Drawing.Imaging;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window
    {
        #region CalvaBexMainUIControlEvents

        /// <summary>
        /// Handles Closing by cancelling it, so the window is hidden rather than destroyed. The
        /// steps in between save whether it was visible, reset unlock settings, clear login-control
        /// messages and adjust the tray menu. Every step sits inside one outer catch, so a throw in
        /// an early step skips the rest, including setting e.Cancel.
        /// </summary>
        private void MainUI_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                Log.WriteLogFile("MainUI Closing");
                try
                {
                    // Shutdown is requested only when the close did not come from the user path
                    // that sets _isUserClose. The rest of the method still runs afterwards and
                    // cancels this Closing event.
                    if (!_isUserClose)
                    {
                        Log.WriteLogFile("Application close triggered unintentionally, hence closing the application");
                        System.Windows.Application.Current.Shutdown();
                    }
                }
                catch (Exception Ex)
                {
                    Log.WriteLogFile("E @ quitting application for system shutdown popup case [" + Ex.ToString() + "]");
                }

                // The sleep-settings prompt applies only to a configured machine.
                // CheckSleepSetting decides for itself whether the dialog is needed.
                if (IsMachineConfigured())
                {
                    Log.WriteLogFile("Since Machine is configured, checking for sleep settings");
                    CheckSleepSetting();
                }

                // This check must run before Visibility is set to Hidden two lines below, or it
                // would never record "1". UIOpenedState is written only when the window was
                // showing, and it is never cleared here.
                if (Visibility == System.Windows.Visibility.Visible)
                {
                    ConfigurationIniFile.GetInstance.Write("UIOpenedState", "1", "General Settings");
                }

                Visibility = Visibility.Hidden;

                // The true argument and the "MainWindow Closing" label are passed through as
                // given. This runs on every close, whether or not the machine is configured.
                EnterPrisePolicySettings.GetInstance.ResetUnlockSettings("MainWindow Closing", true);

                try
                {
                    // The dynamic content host may hold some control other than the login one. The
                    // as-cast gives null in that case and nothing is cleared.
                    if (GetInstance.LoadDynamicUserControl != null && GetInstance.LoadDynamicUserControl.Content != null)
                    {
                        UserLogin userLogin = GetInstance.LoadDynamicUserControl.Content as UserLogin;
                        if (userLogin != null)
                        {
                            if (userLogin != null)
                            {
                                // Clear UI errors messages in Login control
                                userLogin.ClearMessages();
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    Log.WriteLogFile("E @ Login Clear Messages UserControl [" + Ex.ToString() + "]");
                }

                // The tray's Remember Me item is unticked only when the login came from the
                // desktop-icon path ("true" as text) and RememberMe is not exactly "1". An empty
                // or missing RememberMe therefore also unticks it.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    if (ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings") != "1")
                    {
                        if (TrayNotifyIconObj != null)
                        {
                            TrayNotifyIconObj.UpdateContextMenuItemsRememberMeUntick();
                        }
                    }
                }

                Log.WriteLogFile("Application moved to the background");

                // Setting Cancel keeps the window object alive, so it can be shown again later. A
                // null e happens when the handler is called directly rather than by WPF.
                if (e != null)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MainUI_Closing : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs host-description sanitization at most once per time strReInstall is set. Machines
        /// that are not configured are skipped.
        /// </summary>
        private void ValidateSanitizedHost()
        {
            try
            {
                if (strReInstall && IsMachineConfigured() == true) // Never For activationpending host because Reg settings not exist
                {
                    // The flag is cleared before the read and the sanitize call. If either throws,
                    // the catch below logs it and the sanitization is not retried.
                    strReInstall = false;
                    // The description is read through the Unicode-aware INI reader. An empty value
                    // skips GetSantizeHostDescription entirely.
                    string strActualDescription = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                    if (!string.IsNullOrEmpty(strActualDescription))
                    {
                        GetSantizeHostDescription(strActualDescription);
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ hostdesc sanitization [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Shows the modal ChangeSleepSetting dialog only when the SettingsPower preference is
        /// unset or "0" and the computer currently has a non-zero sleep time.
        /// </summary>
        private void CheckSleepSetting()
        {
            try
            {
                // The value is trimmed, so " 0 " counts as "0" and a blank value counts as unset.
                // Any other value, such as "1", skips the prompt.
                if (ConfigurationIniFile.GetInstance.Read("SettingsPower", "General Settings").Trim() == "0" ||
                    ConfigurationIniFile.GetInstance.Read("SettingsPower", "General Settings").Trim() == "")
                {
                    // A sleep time of 0 means the computer is not set to sleep, so no prompt is
                    // shown.
                    if (CommonMethods.GetInstance.GetComputerSleepTime() != 0)
                    {
                        try
                        {
                            ChangeSleepSetting SleepsettingsUI = new ChangeSleepSetting();
                            // The dialog is owned by whichever window GetCurrentParrentWindow
                            // returns, and it is shown through the ShowDialogExtention helper.
                            SleepsettingsUI.Owner = GetCurrentParrentWindow();
                            SleepsettingsUI.ShowDialogExtention();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ launchPowersettingInfo : " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Ex @ CSS [" + Ex.ToString() + "]");
            }
        }

        #endregion CalvaBexMainUIControlEvents
        #region user_defined_functions

        /// <summary>
        /// Completes a login. Regular hosts take the HostLoginSuccess path and return at once. All
        /// other logins refresh user type and INI values, start many named background threads and
        /// queue UI updates. An auto login can end early when a pending logout flag is found. Each
        /// thread is stored in its own objListOfThreads slot through ref, so other code can reach
        /// it later.
        /// </summary>
        public void LoginSuccess(bool bAutoLogin)
        {
            try
            {
                Log.WriteLogFile("Login Success and is it AutoLogin :[" + bAutoLogin.ToString() + "]");

                // Both flags are set before any thread starts, so threads that read them see the
                // new login state.
                IsInitialLogin = true;
                IsUserUnlockedSettings = false;

                // The early return skips everything below for regular hosts, including the INI
                // normalization and the WebSocket connection.
                if (IsRegularHost())
                {
                    HostLoginSuccess(bAutoLogin);
                    return;
                }

                // The user type must be filled in before ObjUt.User and ObjUt.SuperAdmin are
                // tested further down.
                PopulateUserTypeFromInI(); // Method used to update the User type

                UpdateIniPostLogin(); // Used to handle the INI file at login

                // The return value is discarded, so only the call's own effects remain.
                CommonMethods.GetInstance.IsWindows7andAbove();

                // UserName will be populated while performing registration and activation.
                // IMP - In-order to show No products in my computer whe,
                // while opening RPC UI in RPC user context
                ConfigurationIniFile.GetInstance.Write("Username", string.Empty, "General Settings");

                // The IP-blocked logout, IP whitelist and auto-recording-path workers start before
                // the Username copy and suite checks below, and they run alongside the rest of
                // this method.
                ThreadFunctions.CreateThread(AwaitForIPBlockedLogoutEvent,
               ref objListOfThreads.AwaitForIPBlockedLogoutEventThread);

                ThreadFunctions.CreateThread(AwaitForIPWhiteListEvent,
               ref objListOfThreads.AwaitForIPWhiteListEventThread);

                ThreadFunctions.CreateThread(GetAndSetAutoRecordingPath,
                                 ref objListOfThreads.PopulateAutoRecordingPathThread);

                // The user name that logged in through the desktop icon is copied into
                // RegSettings. When it is empty, the RegSettings value written earlier is left
                // unchanged.
                string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (!string.IsNullOrEmpty(strUsername))
                {
                    ConfigurationIniFile.GetInstance.Write("Username", strUsername, "RegSettings");
                }

                // The Enable / Not Now screen is offered only on a full suite, for User or
                // SuperAdmin types. The user must not have chosen Not Now (the per-user "NotNow"
                // is not "1") and the machine must not yet be configured.
                if (IsFullSuite())
                {
                    if (ObjUt.User || ObjUt.SuperAdmin)
                    {
                        if ((ConfigurationIniFile.GetInstance.Read("NotNow", strUsername) != "1") && (IsMachineConfigured() == false))
                        {
                            IsEnableNotNowIsVisible = true;
                        }
                    }
                }

                // The MAC-ID and serial update runs on its own thread with the bool argument true.
                ThreadFunctions.CreateBoolParameterThread(CommonMethods.GetInstance.UpdateSystemMacIDWithSerialNumber,
                                                            ref objListOfThreads.UpdateSystemMacIDWithSerialNumberthread, true);

                // BeginInvoke queues this block and returns at once, and this thread carries on
                // without waiting. The later UpdateUpperGrid call waits for the UI thread, but at
                // Send priority, so it may still run before this block does.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    // Within this queued UI block, the Enable/Not Now choice decides which control
                    // is shown. The SignUpNow lower banner is removed so it does not stay on
                    // screen after login.
                    MainWindowBackgroundControl = UserControlTypes.ComputerLoading;
                    if (GetCurrentVisibleLowerBanner() == BannerTypes.SignUpNow)
                    {
                        DisplayLowerBanner(BannerTypes.NoBanner);
                        Log.WriteLogFile("Calling No lower banner after LS and remove SN banner");
                    }
                    if (IsEnableNotNowIsVisible)
                    {
                        DisplayUserControl(UserControlTypes.EnableAndNotNow);
                    }
                    else
                    {
                        DisplayUserControl(UserControlTypes.ComputerLoading);
                    }

                    DisplayUserAndSettingIcon();
                    UpdateUpperGrid(); // refereing objUt  
                }));
                // This runs before the DequeueJson thread is created in the branch below, so that
                // thread starts after the clear.
                CQJson.GetInstance.ClearJson();

                // bUserAccountPlaneChanged marks a re-login caused by a plan change. In that case
                // the user-info, printer, audio and dequeue threads are not started again and the
                // flag is reset for the next login.
                if (!bUserAccountPlaneChanged)
                {
                    // On auto login, user information is fetched on this thread, which blocks
                    // until it finishes, so the LogoutRequired check below sees its result. A
                    // manual login fetches it on a separate thread instead.
                    if (bAutoLogin)
                    {
                        GetUserInformation();
                        // Both the read and the write use the section named after the current
                        // desktop-icon user. If the flag is "1" it is reset to "0", and the method
                        // returns before the WebSocket, group, scheduler and event-waiting threads
                        // are started.
                        if (ConfigurationIniFile.GetInstance.Read("LogoutRequired", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")) == "1")
                        {
                            ConfigurationIniFile.GetInstance.Write("LogoutRequired", "0", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                            return;
                        }
                    }
                    else
                    {
                        ThreadFunctions.CreateThread(GetUserInformation, ref objListOfThreads.GetUserTypeThread);
                    }

                    ThreadFunctions.CreateThread(GetAccoutFreeTrailDays, ref objListOfThreads.GetFreeTrialThread);

                    ThreadFunctions.CreateThread(WriteLocalPrinters, ref objListOfThreads.FetchLocalPrinterInfoThread);

                    ThreadFunctions.CreateThread(CommonMethods.GetInstance.CheckForAudioDevice, ref objListOfThreads.CheckAudioDeviceConnectedORNotThread);

                    ThreadFunctions.CreateThread(DequeueJson, ref objListOfThreads.DequeueThread);
                }
                else
                {
                    // After a plan change, only the free-trial days are fetched again, and only
                    // for the RemoteDesktop product type.
                    bUserAccountPlaneChanged = false;
                    // we have to update the UserControl and upper grid UI according to Changes in subscription information.
                    if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                    {
                        ThreadFunctions.CreateThread(GetAccoutFreeTrailDays, ref objListOfThreads.GetFreeTrialThread);
                    }
                }
                // Connect to web socket for real time messages.
                LaunchWebSocketThread("LoginSuccess", false);

                IsFreshLogin = true; // IMP - To avoid LIST collection change while UI refreshing the data while the application is fresh login

                // To populate all the groups the users belongs to.
                StartGetGroupDetailsTask();
                // Scheduler details are loaded only for users with schedule access. Group details
                // are loaded for everyone.
                if (IsScheduleAccessUser()) // To populate all the scheduler the users belongs to.
                {
                    StartGetSchedulerDetailsTask();
                }

                // Unlike the BeginInvoke above, this call blocks until UpdateUpperGrid has run on
                // the UI thread, with IsFreshLogin already true.
                Dispatcher.Invoke(UpdateUpperGrid); // refereing objUt

                // Threads specific to a configured machine start only when it is configured. A
                // later configuration does not start them from this method.
                if (IsMachineConfigured())
                {
                    StartConfiguredCaseThreads();
                }

                ThreadFunctions.CreateThread(StartPerformanceViewerConnection, ref objListOfThreads.PerformanceViewerLoginThread);

                ThreadFunctions.CreateThread(AwaitForAccountStatusChangeEvent, ref objListOfThreads.AwaitForAccountStatusChangeEventThread);

                ThreadFunctions.CreateThread(ProcessPreLoginDesktopHostsShortcutClick, ref objListOfThreads.ProcessPreLoginShortcutClicksThread);

                ThreadFunctions.CreateThread(AwaitForAccountUpgrade, ref objListOfThreads.AwaitAccountUpgradeEventThread);

                ThreadFunctions.CreateThread(AwaitForAudioEventFromService, ref objListOfThreads.AwaitForAudioEventthread);

                // The null-conditional operators skip the tray and toast updates when there is no
                // current Application or dispatcher. The Invoke call waits for the UI thread to
                // finish them.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    UpdateSystemTrayOptionsAndStatus();
                    ShowOrHideHostToastPopup("");
                    Log.WriteLogFile("Update Toastpopup");

                    ToggleNotifyIconVisibility();
                    Log.WriteLogFile("Update Tray");
                });

                // After the Restart RPC service
                // For Disabling ConfigureNow Button with 60 sec service identified uninstall and reinstall conditions
                // For All the RPC logins
                // but user not configured success.
                ThreadFunctions.CreateThread(AwaitShowConfigureNowButtonEventFromService, ref objListOfThreads.AwaitShowConfigureNowButtonEventFromServiceEventThread);

                // This is one of several named-event waiter threads started in a row. Each has its
                // own objListOfThreads slot, so the order among them does not matter.
                ThreadFunctions.CreateThread(AwaitAccountCancelEvent, ref objListOfThreads.AwaitAccountCancelEventThread); //RPC-3801

                ThreadFunctions.CreateThread(AwaitLogoutForCertErrorEvent, ref objListOfThreads.AwaitLogoutForCertErrorEventThread);

                ThreadFunctions.CreateThread(ValidatePublicIP, ref objListOfThreads.ValidatePublicIPThread);

                ThreadFunctions.CreateThread(WaitForVirtualDriverModifiedEventFromViewerService, ref objListOfThreads.WaitForVirtualDriverModifiedThread);

                Log.WriteLogFile("Update Loaded Threads");
                //creating thread for launching Core viewer for trigger communication
                CreateCoreviewerPipe(ConfigurationIniFile.GetInstance.Read("Pipe", "General Settings"));

                // The hardware-monitor utility starts only when deep integration is enabled for
                // the performance viewer.
                if (IsPerformanceViewerDeepIntegration)
                {
                    ThreadFunctions.CreateThread(LaunchHardWareMonitorUtility, ref objListOfThreads.PerformanceViewerLaunchHardWareMonitorUtilityThread);
                }

                // UpdateFlag6 may sleep for 20 seconds, so it runs on its own thread to keep
                // LoginSuccess from waiting on it.
                ThreadFunctions.CreateThread(UpdateFlag6, ref objListOfThreads.AwaitForFlag6UpdateEventThread);

                ThreadFunctions.CreateThread(WaitForBriveDor360TrayLaunchEventFromDownloader, ref objListOfThreads.WaitForBriveDor360TrayLaunchEventThread);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LoginSuccess : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows the settings and user icons, with the upper-cased first letter of the desktop-icon
        /// user name as the badge and the full name as the tooltip. For a user named "alice", the
        /// badge shows "A".
        /// </summary>
        private void DisplayUserAndSettingIcon()
        {
            try
            {
                // Update the user logo
                var strUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // An empty name leaves both icons in their earlier visibility. Substring(0, 1) is
                // only reached when at least one character exists.
                if (!string.IsNullOrEmpty(strUser))
                {
                    ShowSettingsIcon = System.Windows.Visibility.Visible; // RPC-6008 : Upgrade - show settings icon for One for all.

                    ShowUserIcon = System.Windows.Visibility.Visible;

                    txtUserNameFirstLetterDisplay.Text = strUser.Substring(0, 1).ToUpper();
                    txtUserNameFirstLetterDisplay.ToolTip = strUser;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DisplayUserAndSettingIcon : " + ex.Message);
            }
        }
        /// <summary>
        /// Used to update flag 6 after updating flag7 for cloud backup account.
        /// </summary>
        public void UpdateFlag6()
        {
            // Signals the service through a named event once per user, when that user's flag7 is
            // "1" and a cloud_backup_id exists. After signalling, it writes UpdateFlag6 = "1" in
            // the user's section, so later logins skip the signal.
            try
            {
                if (IsMachineConfigured())
                {
                    Log.WriteLogFile("^^^^UpdateFlag6 Checking");
                    string strLoggedInUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string strUpdateFlag6 = ConfigurationIniFile.GetInstance.Read("UpdateFlag6", strLoggedInUser);
                    string strFlag7 = string.Empty;
                    string strCloudBackupId = string.Empty;
                    Log.WriteLogFile("^^^^UpdateFlag6 value [" + strUpdateFlag6 + "] LoggedIn User [" + strLoggedInUser + "]");
                    // Any non-blank UpdateFlag6 value, not only "1", counts as already done.
                    if (string.IsNullOrWhiteSpace(strUpdateFlag6))
                    {
                        strFlag7 = ConfigurationIniFile.GetInstance.Read("flag7", strLoggedInUser);
                        // flag7 must be exactly "1"; "0", empty or any other text skips the
                        // signal.
                        if ("1" == strFlag7)
                        {
                            strCloudBackupId = ConfigurationIniFile.GetInstance.Read("cloud_backup_id", strLoggedInUser);
                            Log.WriteLogFile("^^^^sFlag7 value [" + strFlag7 + "] cloudBackupId [" + strCloudBackupId + "]");
                            if (false == string.IsNullOrWhiteSpace(strCloudBackupId))//RPC-853 - Correction in UpdateFlag6 condition 
                            {
                                // The 20-second pause runs before the signal is sent. This is why
                                // the method runs on its own thread from LoginSuccess.
                                Thread.Sleep(20000);
                                // A named EventWaitHandle opens the existing system event with
                                // this name or creates it, in the non-signalled state. Set then
                                // signals every process that waits on it. Because the event is
                                // manual-reset, it stays signalled until some waiter resets it.
                                EventWaitHandle briveDor360TraySettingsReceivedEvent = new EventWaitHandle(false,
                                EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TO_SERVICE);
                                briveDor360TraySettingsReceivedEvent.Set();
                                // The flag is written only after Set succeeds. A throw before this
                                // point leaves the flag blank, so the next login tries again.
                                ConfigurationIniFile.GetInstance.Write("UpdateFlag6", "1", strLoggedInUser);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("^^^^ Ex @ UpdateFlag6  [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Normalizes INI settings after login. Each default is filled in only when its value is
        /// missing, except AutoUpdate, which is always forced to "1". An unset or "-1" Inactivity
        /// value also resets a group of related settings.
        /// </summary>
        public void UpdateIniPostLogin()
        {
            try
            {
                string strPreventSleep = ConfigurationIniFile.GetInstance.Read("PreventSleep", "General Settings");
                Log.WriteLogFile("^^^^strPreventSleep value - [" + strPreventSleep + "]");
                // PreventSleep becomes a strict "1"/"0" flag. Empty or "1" gives "1", and any
                // other text, such as "2" or "no", gives "0".
                if (string.IsNullOrEmpty(strPreventSleep) || strPreventSleep == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("PreventSleep", "1", "General Settings");
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("PreventSleep", "0", "General Settings");
                }

                //RPC-2684 RPC settings - LAN has no default values
                //This is an issue in legacy RPC, RPC related settings been set only once on login or during installation
                //On 2019-09-03; 3:38 am we released 7001 build wherein this settings not been updated
                //Then If we update RPC from 7001 to latest release version, lan and several other settings will not be initialized
                //So initializing lan setting if it found empty
                var strEnableLan = ConfigurationIniFile.GetInstance.Read("EnableLan", "Network Settings");
                Log.WriteLogFile("^^^^EnableLan value - [" + strEnableLan + "]");
                // EnableLan is filled with "1" only when it is empty. An existing "0" or "1" is
                // kept, and only the log line differs between the two branches.
                if (string.IsNullOrEmpty(strEnableLan))
                {
                    Log.WriteLogFile("^^^^EnableLan - 1");
                    ConfigurationIniFile.GetInstance.Write("EnableLan", "1", "Network Settings");
                }//else no need to set any (either 0 or 1 is fine)
                else
                {
                    Log.WriteLogFile("^^^^EnableLan - 0");
                }

                // 1 - Show, 0 - Dont Show
                if (string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read("Notify", "General Settings")))
                {
                    ConfigurationIniFile.GetInstance.Write("Notify", "0", "General Settings");
                }

                // Write Auto Update value to make latest one
                ConfigurationIniFile.GetInstance.Write("AutoUpdate", "1", "Advanced Settings");

                //1 - Show, 0 - Don't Show 
                //RPC-6439 - ShowRPCNotifications reading from config file
                if (string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read("ShowRPCNotifications", "General Settings")))//RPC-6886 - ShowRPCNotifications not shown in default settings. 
                {
                    ConfigurationIniFile.GetInstance.Write("ShowRPCNotifications", "0", "General Settings");
                }

                // An unset or "-1" Inactivity is taken as uninitialized settings. CheckUDP,
                // DisableAero and AutoLock are set to "0", and Inactivity is set to 1440. The JSON
                // inactive timeout is set to 0 and EnableLan is forced to "1", even over an
                // existing "0".
                if (ConfigurationIniFile.GetInstance.Read("Inactivity", "General Settings").Trim() == ""
                    || ConfigurationIniFile.GetInstance.Read("Inactivity", "General Settings").Trim() == "-1")
                {
                    ConfigurationIniFile.GetInstance.Write("CheckUDP", "0", "Advanced Settings");
                    ConfigurationIniFile.GetInstance.Write("DisableAero", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("AutoLock", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("Inactivity", "1440", "General Settings");
                    PerformanceViewerJson.GetInstance.UpdateJsonSettingInactiveTimeOut(0);
                    //On reinstallation (BVT case) default settings needs to be updated from backend
                    //so CheckAndUpdateJson not called in this case as he API call fails.
                    //Sanitize of desc will not happen in this case. only for reinstallation. Legacy issue
                    ConfigurationIniFile.GetInstance.Write("EnableLan", "1", "Network Settings");
                }

                // The key is spelled "FontSmothing", and readers must use this exact key. Empty or
                // "0" gives "0", and anything else, such as "yes", gives "1".
                var strFontSmoothing = ConfigurationIniFile.GetInstance.Read("FontSmothing", "General Settings");
                if (string.IsNullOrEmpty(strFontSmoothing) || strFontSmoothing == "0")
                {
                    ConfigurationIniFile.GetInstance.Write("FontSmothing", "0", "General Settings");
                }
                else
                {//No need to call as service anyway will do the same in its initialization
                    //never been updated as 0 even if that is 0.
                    ConfigurationIniFile.GetInstance.Write("FontSmothing", "1", "General Settings");
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Ex @ UPV [" + Ex.ToString());
            }
        }

        //RPC-1256 Inform Security/Compliance
        //This method use to check previously loggedin user and current loggedin user are sma
        public void ValidateCurrentUserSameAsPrevious(string username)
        {
            // When the new username differs from the previous login, this clears state tied to the
            // previous account. It resets MinimizeTray, and on a configured machine it zeroes the
            // service keys and asks the service to restart. It also refreshes the tray icon and
            // clears the performance-viewer credentials. It has no catch of its own, so any
            // exception reaches the caller.
            string existuser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            if (!IsLoggedinUserAndPreviousLoggedinUserSame(username))
            {
                //If A Configured, Logout into A without Remember me now B trying to login in A (allowed for remember me unticked) Previous A 
                ConfigurationIniFile.GetInstance.Write("MinimizeTray", "0", "General Settings");
                // ServiceStarted and ServiceType are both zeroed before the restart request is
                // sent, so the service starts from a cleared state.
                if (IsMachineConfigured())
                {
                    //if Account switching happened in service we need to also restart the service from here.
                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                    EventsToService.GetInstance.NotifyServiceRestartToService();
                    Log.WriteLogFile("+++ VCUSP setting service startevent 0/0");
                    Log.WriteLogFile("@ startLogin, previous account logged without remember me tick, so removing all instances of previous account ");
                }
                // The tray icon is toggled on the UI thread. If there is no current Application,
                // the null-conditional skips the call.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    ToggleNotifyIconVisibility();
                });
                #region performance viewer case : -clearing credentials while switching previous user
                // Credentials are cleared on every account switch, whether or not the machine is
                // configured.
                ClearPerformanceViewerJsonCredentials();
                #endregion performance viewer case
                Log.WriteLogFile("Session Settings UpdateLoginCredentials account switched -> Clear");
            }
        }

        /// <summary>
        /// This method reads printers present in system and writes it to ini file so that it can be fetched by user to change printer
        /// </summary>
        public void WriteLocalPrinters()
        {
            // Lists the installed printers through WMI (Win32_Printer) and stores their names,
            // joined with '|', under "LP" in General Settings. Printers "A" and "B" give "A|B".
            // With no printers an empty string is written, which replaces any older list.
            try
            {
                ManagementObjectSearcher pManageObjSearher = new ManagementObjectSearcher("SELECT * from Win32_Printer");
                string strHostPrinters = string.Empty;
                foreach (ManagementObject printer in pManageObjSearher.Get())
                {
                    string strprintername = printer.GetPropertyValue("Name")?.ToString();
                    // The separator is added only once the string is non-empty. A first printer
                    // whose name is null appends nothing, so the next printer is treated as the
                    // first.
                    if (!string.IsNullOrEmpty(strHostPrinters))
                    {
                        strHostPrinters = strHostPrinters + "|" + strprintername;
                    }
                    else
                    {
                        strHostPrinters = strHostPrinters + strprintername;
                    }
                }

                Log.WriteLogFile("Local System printers : [" + strHostPrinters + "]");
                // Any WMI failure is caught below, and nothing is written. The list saved earlier
                // then stays in place.
                ConfigurationIniFile.GetInstance.Write("LP", strHostPrinters, "General Settings");
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ LocalPrinters : [" + Ex.ToString() + "]");
            }
        }

        #region Thread_function
        /// <summary>
        /// Runs on a background thread and handles each account-upgrade signal from the service.
        /// The outer loop creates the named event, and the inner loop waits, resets and handles it
        /// again and again. A failure while handling drops back to the outer loop to open the event
        /// again. A failure while creating it is retried after one second, up to 5 times over the
        /// thread's lifetime.
        /// </summary>
        public void AwaitForAccountUpgrade()
        {
            // The counter is never reset, so the limit of 5 counts every creation failure since
            // the thread started, not only failures in a row.
            int iRetryCounter = 0;
            while (true)
            {
                try
                {
                    // With ManualReset and an initial state of false, a signal raised before this
                    // handle exists is still seen if the event was already created and set.
                    EventWaitHandle UpgradeAccountEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADE_FROM_SERVICE);

                    while (true)
                    {
                        try //Need to write this exception handler to avoid ghost thread for this account, When service moves its current thread to new session
                        {
                            Log.WriteLogFile("Account Upgrade event Waiting " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADE_FROM_SERVICE);

                            // The thread blocks here with no timeout until the service sets the
                            // event. Only an abort or an exception ends the wait in any other way.
                            UpgradeAccountEvent.WaitOne(); //Gets Blocked at this point unless service throws a event at this session 

                            Log.WriteLogFile("Account Upgrade event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADE_FROM_SERVICE);

                            // Because the event is manual-reset, it must be reset before handling.
                            // Otherwise WaitOne would return at once on each pass. Resetting
                            // before the handler also keeps any signal that arrives during the
                            // handling for the next wait.
                            UpgradeAccountEvent.Reset();

                            HandleAccountUpgradeNotification();
                        }
                        catch (ThreadAbortException)
                        {
                            // On abort the handle is closed and the thread ends. An ordinary
                            // exception instead breaks to the outer loop, which creates a new
                            // handle without closing this one.
                            UpgradeAccountEvent.Close();
                            return;
                        }
                        catch (Exception exe)
                        {
                            Log.WriteLogFile("E @ AFAU [" + exe.ToString() + "]");
                            break;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    Log.WriteLogFile("AFAU Thread aborted");
                    break;
                }
                catch (Exception ex)
                {
                    // Example: if creation keeps failing, each try waits 1 second. The fifth
                    // failure makes iRetryCounter 5, and the thread exits after about 5 seconds.
                    Thread.Sleep(1000);
                    iRetryCounter++;
                    Log.WriteLogFile("Exception while creating end session event (" + iRetryCounter + ") at UpgaredInfo_ReceiveEvent: " + ex.Message);
                    if (iRetryCounter >= 5)
                    {
                        break;
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Used to Get and Set Audio device.
        /// </summary>
        private void AwaitForAudioEventFromService()
        {
            // Follows the same wait, reset and handle pattern as AwaitForAccountUpgrade, for the
            // service's audio event. Each signal makes CommonMethods check the audio device again.
            // Creation failures are retried 5 times over the thread's lifetime.
            int iRetryCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle RPCAudioEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_AUDIO_FROM_SERVICE);

                    while (true)
                    {
                        try //Need to write this exception handler to avoid ghost thread for this account, When service moves its current thread to new session
                        {
                            Log.WriteLogFile("RPCAudioEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_AUDIO_FROM_SERVICE);
                            RPCAudioEvent.WaitOne(); //Gets Blocked at this point unless service throws a event at this session 
                            Log.WriteLogFile("RPCAudioEvent event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_AUDIO_FROM_SERVICE);
                            // Resetting before the device check keeps a signal raised during the
                            // check, so the next WaitOne returns at once and the check runs again.
                            RPCAudioEvent.Reset();
                            Log.WriteLogFile("*****IsAudioDeviceAvailabe calling @ AwaitForAudioEventFromService");
                            CommonMethods.GetInstance.CheckForAudioDevice();
                        }
                        catch (ThreadAbortException)
                        {
                            RPCAudioEvent.Close();
                            return;
                        }
                        catch (Exception exe)
                        {
                            Log.WriteLogFile("Exception at WaitForAudioEventFromService: " + exe.Message);
                            break;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // An abort during handle creation ends the loop quietly. An abort during the
                    // wait closes the handle first.
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCounter++;
                    Log.WriteLogFile("Exception while creating Audio event (" + iRetryCounter + ") at AwaitForAudioEventFromService: " + ex.Message);
                    if (iRetryCounter >= 5)
                    {
                        break;
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Replays desktop-shortcut launches that were saved while the user was not logged in, then
        /// deletes the saved files. It waits for the user's "AT" value and for the host lists to
        /// fill. It reads the last line of each shortcut file and starts a file-transfer or
        /// connection thread for it. Shortcut folders that belong to other users produce an error
        /// dialog each.
        /// </summary>
        public void ProcessPreLoginDesktopHostsShortcutClick()
        {
            try
            {
                int iRetryCount = 0;
                // Replay runs only when login came through the desktop-icon path and
                // ShortcutConnection is exactly "1". In any other case no files are read or
                // deleted.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    string strApplicationHandle = string.Empty;
                    string strApplicationConfPath = string.Empty;
                    // Dispatcher.Invoke runs the lambda on the UI thread and waits, so the value
                    // is set before it is used below. An assembly named "X" gives "X.exe". Without
                    // a current Application the handle stays empty.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        strApplicationHandle = Assembly.GetExecutingAssembly().GetName().Name + ".exe";
                    });

                    if (ConfigurationIniFile.GetInstance.Read("ShortcutConnection", "General Settings") == "1")
                    {
                        // The user's "AT" value is read from the section named by the trimmed
                        // desktop-icon username. Its Base64 form names the per-user shortcut
                        // folder.
                        string strEncryptedLoggedInUsername = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");

                        // Polls every 2 seconds for 30 retries, about 60 seconds in all, until the
                        // value appears. A return after that skips the deletions at the end, so
                        // the saved shortcut files stay for a later login.
                        while (true)
                        {
                            if (!string.IsNullOrEmpty(strEncryptedLoggedInUsername))
                            {
                                break;
                            }
                            else if (iRetryCount < 30)
                            {
                                Thread.Sleep(2000);
                                iRetryCount++;
                                strEncryptedLoggedInUsername = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");
                            }
                            else
                            {
                                Log.WriteLogFile("User proxy topic is null, so existing PPDHSC thread");
                                return;
                            }
                        }

                        // The retry count is reused for the host-list waits below. It is not reset
                        // per file, so a long wait for one file shortens the waits for later
                        // files.
                        iRetryCount = 0;

                        strEncryptedLoggedInUsername = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");
                        // The folder name is the UTF-8 bytes of the value in standard Base64. A
                        // value "ab" would map to the folder "YWI=\".
                        string unencodedString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(strEncryptedLoggedInUsername));
                        strApplicationConfPath = GetApplicationConfigurationFilesPath() + unencodedString + "\\";

                        //Get the Host Description file according to the logged-in machine proxy topic name from ApplicationConfigurationFiles folder.
                        List<string> strhostfiles = new List<string>();

                        // A missing folder leaves the list empty. The loop is then skipped, but
                        // the ShortcutClicks.txt handling and cleanup below still run.
                        if (Directory.Exists(strApplicationConfPath))
                        {
                            strhostfiles = Directory.GetFiles(strApplicationConfPath).ToList();
                        }

                        foreach (var fullConfFilePath in strhostfiles)
                        {
                            FileInfo oInfo = new FileInfo(fullConfFilePath);
                            string strConfFilename = oInfo.Name; //{machinename}-{geo}.txt
                            // The file name is cut at its last '.' and the result is discarded.
                            int iLastBackslashIndex = strConfFilename.LastIndexOf('.');
                            // host description naming changed to hostdescription-remotemachine-geo.txt
                            _ = strConfFilename.Substring(0, iLastBackslashIndex);

                            string strHostDescription = string.Empty;
                            string strResourceDeepLinkType = string.Empty;
                            string strShortCutMachineID = string.Empty;
                            string strShortCutProxyTopic = string.Empty;
                            string strShortCutMachineProfileName = string.Empty;
                            string strResourceSchID = string.Empty;

                            // The fields are overwritten on every line, so only the file's last
                            // line counts. Fields: 0 machine ID, 1 host description, 3 proxy
                            // topic, 4 link type, 5 Windows profile, and an optional 6 schedule
                            // ID. A line with fewer than six fields throws, and the outer catch
                            // then ends the whole replay.
                            foreach (string strRawConfig in File.ReadAllLines(fullConfFilePath))
                            {
                                string[] stringManager = strRawConfig.Split(new char[] { '|' });

                                //Handle all variable initialization part here since this will have only read line by line entries
                                strHostDescription = stringManager[1];
                                strResourceDeepLinkType = stringManager[4].Trim();
                                strShortCutMachineID = stringManager[0];
                                strShortCutMachineProfileName = stringManager[5].Trim();
                                strShortCutProxyTopic = stringManager[3].Trim(); // proxy topic name
                                if (stringManager.Length > 6)
                                {
                                    strResourceSchID = stringManager[6].Trim();
                                }
                            }

                            Log.WriteLogFile("ShortCutMachineProfile [" + strShortCutMachineProfileName +
                                " ] Current profile [" + System.Security.Principal.WindowsIdentity.GetCurrent().Name + "] ");

                            if (strShortCutMachineProfileName != System.Security.Principal.WindowsIdentity.GetCurrent().Name)
                            {
                                Log.WriteLogFile("Hostdescription [" + strHostDescription + " ] Shortcut profile [" + strShortCutMachineProfileName +
                                    "] and current profiles[" + Environment.UserName + "] are different so ignoring connection.");
                                continue;
                            }

                            Log.WriteLogFile("resourceSchID [" + strResourceSchID + "]");
                            // Waits until the host data is ready, using the scheduler lists when a
                            // schedule ID is set and the ordinary lists otherwise. Every branch
                            // ends in a break, so the replay continues even if the lists never
                            // fill.
                            while (true)
                            {
                                if (string.IsNullOrEmpty(strResourceSchID))
                                {
                                    // Once the complete list has entries, the observable
                                    // collection gets up to six 2-second polls, about 12 seconds.
                                    // The counter goes 0 to 5 and the sixth poll breaks.
                                    if (CompleteHostList != null && CompleteHostList.Count > 0) // Read host from memory
                                    {
                                        var cnt = 0;
                                        while (true)
                                        {
                                            if (RemoteHostObsColData != null && RemoteHostObsColData.Count > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                Thread.Sleep(2000);
                                                if (cnt < 5)
                                                {
                                                    cnt++;
                                                }
                                                else
                                                {
                                                    Log.WriteLogFile("User Computer count zero");
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        // While the complete list is still empty, the shared
                                        // counter allows 100 polls of 2 seconds, about 200
                                        // seconds, before it gives up. That budget is shared
                                        // across all the files.
                                        Thread.Sleep(2000);
                                        if (iRetryCount < 100)
                                        {
                                            iRetryCount++;
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("User Computers count zero");
                                            break;
                                        }
                                    }
                                }
                                else // To handle shortcut file saved for scheduler and scheduler host not yet populated in My computer list, we have to wait till other schedule host     //to get populated
                                {
                                    if (CompleteHostListScheduler != null && CompleteHostListScheduler.Count > 0) // Read host from memory
                                    {
                                        var cnt = 0;
                                        while (true)
                                        {
                                            if (RemoteHostObsColDataScheduler != null && RemoteHostObsColDataScheduler.Count > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                Thread.Sleep(2000);
                                                if (cnt < 5)
                                                {
                                                    cnt++;
                                                }
                                                else
                                                {
                                                    Log.WriteLogFile("User Computer count zero");
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(2000);
                                        if (iRetryCount < 100)
                                        {
                                            iRetryCount++;
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("User Computers count zero");
                                            break;
                                        }
                                    }
                                }
                            }

                            // "FT" in field 4 selects file transfer, and any other value starts a
                            // normal connection. SubUser and SubAdmin accounts must first find the
                            // matching host object so that its file-transfer permission can be
                            // checked.
                            if (strResourceDeepLinkType == "FT")
                            {
                                if (ObjUt.SubUser == true || ObjUt.SubAdmin == true) // Need to check whether the sub user got permission for
                                                                                     // file transfer and need to pass it to new filetransferobject
                                {
                                    RemoteHostModel ShortCutHeldItem = null;
                                    // Ordinary shortcuts are matched by machine ID, and scheduler
                                    // shortcuts by schedule ID. With several matches the last one
                                    // wins. With none, nothing is launched and no message is
                                    // shown.
                                    if (string.IsNullOrEmpty(strResourceSchID))
                                    {
                                        //Need to get the actual location of the sub user computer to access it., Existing item will have access to this work
                                        RemoteHostObsColData.ToList().ForEach(hostItem =>
                                        {
                                            if (hostItem.HostMachineID == strShortCutMachineID)
                                            {
                                                ShortCutHeldItem = hostItem;
                                            }
                                        });
                                    }
                                    else
                                    {
                                        if (RemoteHostObsColDataScheduler != null)
                                        {
                                            RemoteHostObsColDataScheduler.ToList().ForEach(hostItem =>
                                            {
                                                if (hostItem.ResourceSchedID == strResourceSchID)
                                                {
                                                    ShortCutHeldItem = hostItem;
                                                }
                                            });
                                        }
                                    }

                                    if (ShortCutHeldItem != null)
                                    {
                                        // Both Collapsed and Hidden from IsFTEnabledForHost mean
                                        // file transfer is not allowed for this host, so a message
                                        // box is shown instead of starting a transfer.
                                        if ((IsFTEnabledForHost(ShortCutHeldItem.HostOS, ShortCutHeldItem.HostOSVersion, ShortCutHeldItem.iHostVersion)) == System.Windows.Visibility.Collapsed ||
                                                (IsFTEnabledForHost(ShortCutHeldItem.HostOS, ShortCutHeldItem.HostOSVersion, ShortCutHeldItem.iHostVersion)) == System.Windows.Visibility.Hidden)
                                        {
                                            // IMP - company named string added here instead of txt file since when user logout and has FT connections it should not
                                            // mention BriveDor - FT while RP and RPC	
                                            string FTdisabled = "File transfer feature is disabled. Contact admin for assistance.";
                                            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(ShortCutHeldItem.HostName,
                                                                                                        FTdisabled, RPCMessageBoxOperation.Default);
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("FT launching from shortcut");
                                            // WPF needs an STA thread for any windows that thread
                                            // creates. SetApartmentState has to be called before
                                            // Start, because it cannot change the state of a
                                            // thread that is already running.
                                            Thread shortCutfileTransferThread = new Thread(() => fileTransferfromShortCutForSubUser(ShortCutHeldItem));
                                            shortCutfileTransferThread.SetApartmentState(ApartmentState.STA);
                                            shortCutfileTransferThread.Start();
                                        }
                                    }
                                }
                                else //Master user or Main category user
                                {
                                    Log.WriteLogFile("FT launching from shortcut");
                                    // The lambda captures variables declared inside this file's
                                    // loop body, so each thread keeps its own file's values even
                                    // after the loop moves on.
                                    Thread shortCutfileTransferThread = new Thread(() => fileTransferfromShortCut(strApplicationHandle, strHostDescription, strShortCutMachineID, strShortCutProxyTopic,
                                                                                                                                                strResourceSchID));
                                    shortCutfileTransferThread.SetApartmentState(ApartmentState.STA);
                                    shortCutfileTransferThread.Start();
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("Connection started from shortcut");
                                // Normal connections also run on their own STA thread, one per
                                // file, and this method does not wait for them.
                                Thread processDesktopShortCutClickThread = new Thread(() => ProcessShorcutClickFromFile(strApplicationHandle, strHostDescription,
                                                                                                    strShortCutMachineID, strShortCutProxyTopic, strResourceSchID));
                                processDesktopShortCutClickThread.SetApartmentState(ApartmentState.STA);
                                processDesktopShortCutClickThread.Start();
                            }
                        }

                        // #####################################
                        // Shortcut clicked when not logged in,
                        // but user has already logged in before
                        // #####################################
                        string connectionsFile = GetApplicationConfigurationFilesPath() + "ShortcutClicks.txt";
                        // ShortcutClicks.txt lists Base64 folder names separated by '|'. Folders
                        // that decode to a value other than the current "AT" value are treated as
                        // clicks made for other users.
                        try
                        {
                            if (File.Exists(connectionsFile))
                            {
                                foreach (var strUsers in File.ReadAllLines(connectionsFile))
                                {
                                    Log.WriteLogFile("Shortcut Clicks Filename line [" + strUsers + "]");

                                    if (!string.IsNullOrEmpty(strUsers))
                                    {
                                        string[] UserArray = strUsers.Split('|');
                                        if (UserArray.Count() > 0)
                                        {
                                            foreach (string User in UserArray)
                                            {
                                                if (!string.IsNullOrEmpty(User))
                                                {
                                                    // A token that is not valid Base64 throws a
                                                    // FormatException. The catch below then stops
                                                    // processing the rest of the file, and cleanup still
                                                    // runs.
                                                    string strDecodedUser = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(User));
                                                    if (strDecodedUser != strEncryptedLoggedInUsername)
                                                    {
                                                        string strShortcutClickedEncryptedUsername = GetApplicationConfigurationFilesPath() + User + "\\";

                                                        if (Directory.Exists(strShortcutClickedEncryptedUsername))
                                                        {
                                                            //Get the Host Description file according to the logged-in machine proxy topic name from ApplicationConfigurationFiles folder.
                                                            List<string> strClickedHostFiles = Directory.GetFiles(strShortcutClickedEncryptedUsername).ToList();

                                                            foreach (var fullConfFilePath in strClickedHostFiles)
                                                            {
                                                                FileInfo oInfo = new FileInfo(fullConfFilePath);
                                                                string strConfFilename = oInfo.Name; //{machinename}-{geo}.txt

                                                                string strHostDescription = string.Empty;
                                                                string strRDLinkType = string.Empty;

                                                                foreach (string strRawConfig in File.ReadAllLines(fullConfFilePath))
                                                                {
                                                                    Log.WriteLogFile("not loggedin proxy topic shortcut file [" + fullConfFilePath + "][" + strRawConfig + "]");

                                                                    //Handle all variable initialization part here since this will have only read line by line entries
                                                                    string[] stringManager = strRawConfig.Split(new char[] { '|' });
                                                                    // A line with at least five fields shows the
                                                                    // shortcut error dialog, once per such line, through
                                                                    // the UI thread. Lines with fewer fields are only
                                                                    // logged.
                                                                    if (stringManager.Count() > 4)
                                                                    {
                                                                        strHostDescription = stringManager[1];

                                                                        Application.Current?.Dispatcher?.Invoke(() =>
                                                                        {
                                                                            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), strings.ShortcutErrorMessage, RPCMessageBoxOperation.Shortcut);
                                                                        });
                                                                    }
                                                                    else
                                                                    {
                                                                        Log.WriteLogFile("Hostdescription not existed[" + fullConfFilePath + "]");
                                                                    }
                                                                }
                                                            }

                                                            // The other user's folder is deleted after its lines
                                                            // are handled, so the same clicks do not produce the
                                                            // error again.
                                                            Directory.Delete(strShortcutClickedEncryptedUsername, true);
                                                        }
                                                        else
                                                        {
                                                            Log.WriteLogFile("Folder not existed [" + strShortcutClickedEncryptedUsername + "]");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("E @ SCBLVT [" + Ex.ToString() + "]");
                        }

                        // Runs even when the ShortcutClicks processing failed. Deleting the
                        // current user's folder and the clicks file makes each saved shortcut
                        // replay only once.
                        try // Clearning mainfolder and shortcut click files.
                        {
                            if (!string.IsNullOrEmpty(strApplicationConfPath) && Directory.Exists(strApplicationConfPath))
                            {
                                Directory.Delete(strApplicationConfPath, true);
                            }
                            if (!string.IsNullOrEmpty(connectionsFile) && File.Exists(connectionsFile))
                            {
                                File.Delete(connectionsFile);
                            }
                        }
                        catch (Exception Ex)
                        {
                            Log.WriteLogFile("E @ while deleteing [" + strApplicationConfPath + "] [" + Ex.ToString() + "]");
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ PPLDHSC [" + Ex.ToString() + "]");
            }
        }
        #endregion Thread_function
        #endregion user_defined_functions
    }
}
