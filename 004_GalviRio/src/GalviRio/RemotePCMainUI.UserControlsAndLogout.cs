/*
 * Manages which screen the main window shows and tears down a user's session. Login-style controls
 * sit in LoadDynamicUserControl and attended-connection controls in LoadConnectAttendeUserXaml.
 * Banners sit in LoadDynamicUpperBannerUserControl, lstLowerBanners and wrpBannersContainer. The
 * Get* methods inspect these hosts by runtime type, and the Release* methods dispose and detach
 * what they hold. Logout resets per-user values in the INI configuration, stops worker threads,
 * empties the cached host lists, and then shows the login or single sign-on screen.
 * GetUserInformation posts the stored token to the user-type endpoint and, on certain failures,
 * starts an IP-block logout or an invalid-token logout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    public partial class RemotePCMainUI
    {
        #region Methods

        /// <summary>
        /// ResetEmptyComputerGrid
        /// </summary>
        private void ResetEmptyComputerGrid()
        {
            // Hides both tree views and every empty-state message: loading, no computers, no
            // schedule, nothing added, no search result and configure now. It then shows the
            // empty-list container together with the upper grid and the main UI. The result is a
            // visible but blank empty-list area with no message selected.
            ToShowTreeView = Visibility.Collapsed;
            ToShowSchedulerTreeView = Visibility.Collapsed;
            
            ComputerLoadingPanel.Visibility = Visibility.Collapsed;
            NoComputersLabel.Visibility = Visibility.Collapsed;
            spNoScheduleAssigned.Visibility = Visibility.Collapsed;

            NoComputerAddedYetLabel.Visibility = Visibility.Collapsed;
            NoSearchResultLabel.Visibility = Visibility.Collapsed;
            spEmptyListConfigureNow.Visibility = Visibility.Collapsed;

            EmptyComputersListGrid.Visibility = Visibility.Visible;
            ToShowUpperGrid = Visibility.Visible;
            ToShowMainUI = Visibility.Visible;
        }

        /// <summary>
        /// To Update Display User Control.
        /// </summary>
        /// <param name="userControlObject">object - Class user control object.</param>
        public void UpdateDisplayUserControl(object userControlObject)
        {
            // Maps the runtime type of the given control to a UserControlTypes value and passes it
            // to DisplayUserControl, then places the object itself in LoadDynamicUserControl. The
            // three verification types pass an empty message list, while UserLogin and
            // SingleSignON pass null. An object of any other type skips DisplayUserControl but is
            // still set as the content. If DisplayUserControl throws, the exception is logged, the
            // assignment below is skipped and the previous content stays.
            try
            {
                if (userControlObject is UserLogin)
                {
                    DisplayUserControl(UserControlTypes.UserLogin, null, false);
                }
                else if (userControlObject is SingleSignON)
                {
                    DisplayUserControl(UserControlTypes.SingleSignON, null, false);
                }
                else if (userControlObject is TwoStepVerification)
                {
                    List<string> AppropriateMsg = new List<string>();
                    DisplayUserControl(UserControlTypes.TwoStepVerification, AppropriateMsg, false);
                }
                else if (userControlObject is TwoStepVerificationViaGoogle)
                {
                    List<string> AppropriateMsg = new List<string>();
                    DisplayUserControl(UserControlTypes.TwoStepVerificationViaGoogle, AppropriateMsg, false);
                }
                else if (userControlObject is VerifyYourAccount)
                {
                    List<string> AppropriateMsg = new List<string>();
                    DisplayUserControl(UserControlTypes.AccountEmailVerification, AppropriateMsg, false);
                }
                // Content is set to null before the new object is assigned, so the previous
                // control is detached from the host first.
                LoadDynamicUserControl.Content = null;

                LoadDynamicUserControl.Content = userControlObject;
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Exception @ UpdateDisplayUserControl : " + Ex.ToString());
            }
        }

        /// <summary>
        /// Method to get application path
        /// </summary>
        public string GetApplicationPath()
        {
            // Keeps everything up to and including the last backslash of the executing assembly's
            // location. For example, "C:\Apps\GalviRio\GalviRio.exe" gives "C:\Apps\GalviRio\".
            // With no backslash, LastIndexOf returns -1, the length becomes 0 and the result is an
            // empty string.
            string strAppPath = string.Empty;
            string sAppPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
            strAppPath = sAppPath.Substring(0, sAppPath.LastIndexOf('\\') + 1);
            return strAppPath;
        }

        /// <summary>
        /// Method to get product name
        /// </summary>
        public string GetProductName()
        {
            return strProductname;
        }

        /// <summary>
        /// Each setup-type check compares ProductInfo.SetupType against a single SetupTypeEnum
        /// value.
        /// </summary>
        public bool IsFullSuite()
        {
            return ProductInfo.SetupType == SetupTypeEnum.FullSuite;
        }

        public bool IsViewerOnly()
        {
            return ProductInfo.SetupType == SetupTypeEnum.ViewerOnly;
        }

        public bool IsRegularHost()
        {
            return ProductInfo.SetupType == SetupTypeEnum.RegularHost;
        }

        public bool IsEntHost()
        {
            return ProductInfo.SetupType == SetupTypeEnum.EntHost;
        }

        /// <summary>
        /// True for RegularHost and EntHost setups, false for FullSuite and ViewerOnly.
        /// </summary>
        public bool IsAnyHost()
        {
            return IsRegularHost() || IsEntHost();
        }

        /// <summary>
        /// Reads the username stored under the DesktopIconClick section. Any exception from the
        /// read is swallowed, and the empty string set above is returned instead.
        /// </summary>
        public string GetUsername()
        {
            string strUserName = string.Empty;
            try
            {
                strUserName = ConfigurationIniFile.GetInstance.Read("Username",
                                                               "DesktopIconClick");
            }
            catch (Exception)
            {
            }
            return strUserName;
        }

        /// <summary>
        /// A Windows Store packaged UI keeps its configuration under the path that the
        /// IsWindowsStoreApp helper reports. Any other build uses strAppdataFolder.
        /// </summary>
        public string GetApplicationConfigurationFilesPath()
        {
            string sApplicationPath;
            if (!IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                sApplicationPath = this.strAppdataFolder;
            else
                sApplicationPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath();
            return sApplicationPath;
        }

        /// <summary>
        /// Empties every cached host, group, resource, scheduler, selection and session list,
        /// leaving nothing from the previous session. The two observable collections behind the
        /// tree views are cleared inside Dispatcher.Invoke, because WPF collection views do not
        /// accept changes from other threads. The plain lists are cleared on the calling thread.
        /// Each list is cleared and then set to null, and the null-conditional calls make a
        /// repeated call harmless. An exception partway through is logged, and the remaining lists
        /// keep their items.
        /// </summary>
        private void ClearTreeViewItems()
        {
            try
            {
                Application.Current?.Dispatcher?.Invoke(delegate
                {
                    RemoteHostObsColData?.Clear();
                    RemoteHostObsColData = null;

                    RemoteHostObsColDataScheduler?.Clear();
                    RemoteHostObsColDataScheduler = null;
                });                                                               
                
                CompleteHostList?.Clear();
                CompleteHostList = null;

                CompleteHostListScheduler?.Clear();
                CompleteHostListScheduler = null;
                                                              
                GroupsList?.Clear();
                GroupsList = null;

                ResourcesDetailsList?.Clear();
                ResourcesDetailsList = null;
                
                SchedulerDetailsList?.Clear();
                SchedulerDetailsList = null;
                
                ResourceSchedulerGroupList?.Clear();
                ResourceSchedulerGroupList = null;
                
                SelectedItemsList?.Clear();
                SelectedItemsList = null;
                
                PerformanceViewerSessionDetailsList?.Clear();
                PerformanceViewerSessionDetailsList = null;

                ActiveConnectionDetailsList?.Clear();
                ActiveConnectionDetailsList = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ClearTreeViewItems : " + ex.ToString());
            }
        }

        /// <summary>
        /// Resets account status, remember-me, saved Windows credentials, the login flag and the
        /// shortcut-ready flag, then returns to a login screen. Unlike LogoutApplication, it leaves
        /// host tokens, other per-user entries and the cached lists alone. Shortcut executables are
        /// killed for every setup except RegularHost.
        /// </summary>
        public void LogoutRememberMeUntick()
        {
            try
            {
                ConfigurationIniFile.GetInstance.Write("AccountStatus", string.Empty,
                    "General Settings");
                ConfigurationIniFile.GetInstance.Write("RememberKey", "0",
                                                    "Advanced Settings");
                ConfigurationIniFile.GetInstance.Write("SaveWinCred", "0", "Advanced Settings");

                ConfigurationIniFile.GetInstance.Write("Login", "false", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("ShortcutConnectioneventReady", "0",
                                                    "General Settings");

                ClearCursor();

                if (!IsRegularHost())
                    CommonMethods.GetInstance.KllShortcutExecutables();

                // IsSSOuser is stored in a section named after the username, so the username is
                // read first and used as that section name. Only the exact string "true" leads to
                // the single sign-on screen. Any other value, including an empty one, shows the
                // ordinary login screen.
                if (ConfigurationIniFile.GetInstance.Read("IsSSOuser", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")) == "true")
                {
                    DisplayUserControl(UserControlTypes.SingleSignON, null, true);                    
                }
                else
                {
                    DisplayUserControl(UserControlTypes.UserLogin, null, true);                    
                }

                // Refreshes the tray options and status after the INI values above have been
                // changed and the login screen has been chosen.
                UpdateSystemTrayOptionsAndStatus();
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Ex @ LRU [" + Ex.ToString() + "]");
            }
        }
        
        /// <summary>
        /// Full logout. bLogoutWithoutMessageBox skips the confirmation dialog, and
        /// bLogoutWithoutDisableHost skips DisableHost and keeps the host credentials in the INI
        /// file. A non-empty strErrorMessage is shown on the resulting login screen. The sequence
        /// is: disable the host, stop threads and clear the JSON cache, reset INI entries, clear
        /// cached lists, update the tray and popups on the UI thread, show the login or single
        /// sign-on screen, then close the share-my-desktop window.
        /// </summary>
        public void LogoutApplication(bool bLogoutWithoutMessageBox = false, bool bLogoutWithoutDisableHost = false, string strErrorMessage = "")
        {
            Log.WriteLogFile("Logout initiated");
            if (!bLogoutWithoutDisableHost)
            {
                // The host is disabled only when the machine is configured. An unconfigured
                // machine goes straight on to the logout steps, without a dialog.
                if (IsMachineConfigured())
                {
                    if (!bLogoutWithoutMessageBox)
                    {
                        if (CommonMethods.GetInstance.ShowLogOutMessageBoxDialogWindow(GalviRio.Properties.strings.String_LoggingOutFromYourAccountWillDisableAlwaysOnRemoteAccessOnThisMachineMessage))
                        {
                            DisableHost(DeactivateHostSystem.LogoutApplication);
                        }
                        else
                        {
                            // Declining the dialog ends the method here, before any thread, INI
                            // value or list has been touched, so the session remains as it was.
                            Log.WriteLogFile("Logout operation cancelled");
                            this.ClearCursor();
                            return;
                        }
                    }
                    else
                    {
                        DisableHost(DeactivateHostSystem.LogoutApplication);
                    }
                }
            }
            else
            {
                Log.WriteLogFile("Logout initiated without disbling host");
            }
            IsEnableNotNowIsVisible = false;

            IsUserUnlockedSettings = false;
            
            // The dequeue thread and the suite websocket refresh thread are stopped through
            // ThreadFunctions.AbortThread before the stored tokens are cleared below.
            ThreadFunctions.AbortThread(ref objListOfThreads.DequeueThread);
            ThreadFunctions.AbortThread(ref objListOfThreads.SuiteWebsocketForRefreshThread);
            CQJson.GetInstance.ClearJson();
            
            CommonMethods.GetInstance.KllShortcutExecutables();

            // The username has to be read before the writes below, because several of them use it
            // as the section name. For example, update_group_details, ConnectButtonClickTime and
            // the host credentials are all written under the section named after this username.
            string strUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            
            try
            {
                ConfigurationIniFile.GetInstance.Write("AccountStatus", "", "General Settings");
                ConfigurationIniFile.GetInstance.Write("Login", "false", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("RememberKey", "0", "Advanced Settings");
                ConfigurationIniFile.GetInstance.Write("SaveWinCred", "0", "Advanced Settings");

                ConfigurationIniFile.GetInstance.Write("update_group_details", string.Empty, strUserName);
                ConfigurationIniFile.GetInstance.Write("ConnectButtonClickTime", string.Empty,
                                                        strUserName);

                ConfigurationIniFile.GetInstance.Write("ViewerAT", string.Empty, "AT");

                ConfigurationIniFile.GetInstance.Write("ShortcutConnectioneventReady", "0", "General Settings");

                // HostAT, HostPT, HostId, the RegSettings username and the WOL value are cleared
                // only when bLogoutWithoutDisableHost is false. This happens even when the machine
                // was not configured and DisableHost was never called.
                if (!bLogoutWithoutDisableHost)
                {
                    ConfigurationIniFile.GetInstance.Write("HostAT", string.Empty, strUserName);
                    ConfigurationIniFile.GetInstance.Write("HostPT", string.Empty, strUserName);
                    ConfigurationIniFile.GetInstance.Write("HostId", string.Empty, strUserName);

                    ConfigurationIniFile.GetInstance.Write("Username", string.Empty, "RegSettings");

                    ConfigurationIniFile.GetInstance.Write("WOL Updated", string.Empty, strUserName);
                }
                Log.WriteLogFile(@"Cleared the user details");
            }
            catch (Exception ex)
            {
                // A failed INI write is logged and logout continues. Values written before the
                // failure stay changed, and the ones after it keep their old contents.
                Log.WriteLogFile("Exception while deleting ini entires [" + ex.ToString() + "]");
            }
            ClearTreeViewItems();

            ClearCursor();
            // UpdatePerformanceViewerJsonLogout and ClosePipeConnectionWithPerfViewer each run on
            // their own background thread, and this method does not wait for either.
            ThreadFunctions.CreateThread(UpdatePerformanceViewerJsonLogout, ref objListOfThreads.PerformanceViewerLogoutThread);
            ThreadFunctions.CreateThread(ClosePipeConnectionWithPerfViewer, ref objListOfThreads.PerformanceViewerCloseConnectionThread);
            CloseAllCommandLineViewer();
            // IsSSOuser is read here, before it is blanked near the end of this method, so the
            // screen choice below still sees the value from the session being closed.
            string strSSOUser = ConfigurationIniFile.GetInstance.Read("IsSSOuser", strUserName);

            try
            {
                // The tray, banner, popup and search-box changes touch WPF objects, so they run
                // through the dispatcher. Any exception there is swallowed, so the login screen is
                // still shown.
                Application.Current?.Dispatcher?.Invoke(delegate
                {
                    UpdateSystemTrayOptionsAndStatus();
                    ToggleNotifyIconVisibility();
                    ReleaseUpperBannerUserControlObject();
                    CloseSendToPopups();
                    ucUpperGrid.txtSearch.Clear();
                });
            }
            catch (Exception)
            {
            }

            // An empty or "false" flag selects the ordinary login screen, and any other value
            // selects the single sign-on screen. An error message travels as the two-item list
            // {"Message", text}; with no message, null is passed.
            if (string.IsNullOrEmpty(strSSOUser) || strSSOUser == "false")
            {
                if (!string.IsNullOrEmpty(strErrorMessage))
                {
                    var AppropriateMsg = new List<string>() { "Message", strErrorMessage };
                    DisplayUserControl(UserControlTypes.UserLogin, AppropriateMsg, true);
                }
                else
                {
                    DisplayUserControl(UserControlTypes.UserLogin, null, true);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(strErrorMessage))
                {
                    var AppropriateMsg = new List<string>() { "Message", strErrorMessage };
                    DisplayUserControl(UserControlTypes.SingleSignON, AppropriateMsg, true);
                }
                else
                {
                    DisplayUserControl(UserControlTypes.SingleSignON, null, true);
                }
            }


            try
            {
                // A RegularHost setup also closes the host configuration status window and reopens
                // the main UI. Failures in this step are ignored.
                if (IsRegularHost())
                {
                    HostConfigurationStatusWindow.GetInstance?.Close();
                    OpenMainUI(true);
                }
            }
            catch (Exception)
            {
            }

            // Blanked only after the screen choice above has used it.
            ConfigurationIniFile.GetInstance.Write("IsSSOuser", string.Empty, strUserName);

            // The attended session IDs belong to the session being closed, so the list is cleared
            // and released.
            if (this.AttendedSessionIDList != null)
            {
                this.AttendedSessionIDList.Clear();
                this.AttendedSessionIDList = null;
            }
            // Sets the named global deactivate event, then deactivates the shared link and stops
            // the OTA service monitor. Both try blocks only log, so the window is still closed and
            // the field set to null when those steps throw.
            if (this.shareMyDesktopWindow != null)
            {
                try
                {
                    try
                    {
                        new EventWaitHandle(false, EventResetMode.ManualReset,
                                            PredefinedGlobalEvents.GetInstance.EVENT_DEACTIVATE_SHAREMYDESKTOP).Set();

                        this.shareMyDesktopWindow.DeactivateSharedLink(true);
                        this.shareMyDesktopWindow.StopOTAServiceMonitor();
                    }
                    catch(Exception ex)
                    {
                        Log.WriteLogFile("Exception while closing share my desktop window during exit from application [" + ex.ToString() + "]");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception while closing share my desktop window during logout [" + ex.ToString() + "]");
                }
                this.shareMyDesktopWindow.Close();
                this.shareMyDesktopWindow = null;
            }
        }
        /// <summary>
        /// Runs LoginSuccess(true) on the calling thread. Then, when the machine is configured and
        /// ObjUt.User is false, GetPolicyInformation runs on a separate thread with false as its
        /// argument. Any exception, including one from LoginSuccess, is logged and swallowed.
        /// </summary>
        public void CallAutoLogin()
        {
            try
            {
                LoginSuccess(true);

                if(IsMachineConfigured() && !ObjUt.User)
                {
                    ThreadFunctions.CreateBoolParameterThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref objListOfThreads.GetPolicyInformationThread, false);
                }
                
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ CAL [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs on the UI thread. Recognised control types in LoadDynamicUserControl are disposed
        /// before the host is emptied, and other types are detached without Dispose. An
        /// attended-connection control whose connection is still in progress is kept and only
        /// collapsed; otherwise it is disposed and removed.
        /// </summary>
        private void ReleaseUserControlObject()
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(delegate
                {
                    if (LoadDynamicUserControl.Content != null)
                    {
                        object objUserControl = LoadDynamicUserControl.Content;
                        if (objUserControl is UserLogin)
                        {
                            (objUserControl as UserLogin).Dispose();
                        }
                        else if (objUserControl is ConfigureAlwaysON)
                        {
                            (objUserControl as ConfigureAlwaysON).Dispose();
                        }
                        else if (objUserControl is SendErrorReport)
                        {
                            (objUserControl as SendErrorReport).Dispose();
                        }
                        else if (objUserControl is TwoStepVerification)
                        {
                            (objUserControl as TwoStepVerification).Dispose();
                        }
                        else if (objUserControl is Preference)
                        {
                            (objUserControl as Preference).Dispose();
                        }
                        else if (objUserControl is UpperGrid)
                        {
                            (objUserControl as UpperGrid).Dispose();
                        }
                        LoadDynamicUserControl.Content = null;
                    }

                    if (LoadConnectAttendeUserXaml.Content != null)
                    {
                        object objUserControl = LoadConnectAttendeUserXaml.Content;
                        if (objUserControl is ConnectAttendedUser)
                        {
                            ConnectAttendedUser uc = objUserControl as ConnectAttendedUser;
                            // After a logout the Login value is "false", which overrides the
                            // in-progress flag, so the attended control is disposed rather than
                            // kept hidden.
                            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false")
                            {
                                uc.IsAttendedConnectionInProgress = false;
                            }

                            if (!uc.IsAttendedConnectionInProgress)
                            {
                                uc.Dispose();
                                LoadConnectAttendeUserXaml.Content = null;
                            }
                            else
                            {
                                LoadConnectAttendeUserXaml.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                });
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Exception @ReleaseUserControlObject " + Ex.ToString());
            }
        }

        /// <summary>
        /// Reports the type of the control currently shown. LoadDynamicUserControl wins whenever it
        /// has content. Only when it is empty is the attended-connection host checked, and then
        /// only a visible control counts, because ReleaseUserControlObject can leave a collapsed
        /// one in place. Content of an unlisted type, or an exception, gives NoUserControl.
        /// </summary>
        public UserControlTypes GetCurrentVisibleUserControl()
        {
            UserControlTypes userControlType = UserControlTypes.NoUserControl;
            try
            {
                if (LoadDynamicUserControl.Content != null)
                {
                    object objUserControl = LoadDynamicUserControl.Content;
                    if (objUserControl is ConfigureAlwaysON)
                    {
                        userControlType = UserControlTypes.ConfigureAlwaysON;
                    }
                    else if (objUserControl is Preference)
                    {
                        userControlType = UserControlTypes.Preference;
                    }
                    else if (objUserControl is SendErrorReport)
                    {
                        userControlType = UserControlTypes.SendErrorReport;
                    }
                    else if (objUserControl is ConnectAttendedUser)
                    {
                        userControlType = UserControlTypes.ConnectAttendedUser;
                    }
                    else if (objUserControl is Comments)
                    {
                        userControlType = UserControlTypes.Comments;
                    }
                    else if (objUserControl is EnableAndNotNow)
                    {
                        userControlType = UserControlTypes.EnableAndNotNow;
                    }
                    else if (objUserControl is UserLogin)
                    {
                        userControlType = UserControlTypes.UserLogin;
                    }
                    else if (objUserControl is SingleSignON)
                    {
                        userControlType = UserControlTypes.SingleSignON;
                    }
                    else if (objUserControl is VerifyYourAccount)
                    {
                        userControlType = UserControlTypes.AccountEmailVerification;
                    }
                    else if (objUserControl is NoInternetConnection)
                    {
                        userControlType = UserControlTypes.NoInternetConnection;
                    }
                    else if (objUserControl is TwoStepVerification)
                    {
                        userControlType = UserControlTypes.TwoStepVerification;
                    }
                    else if (objUserControl is TwoStepVerificationViaGoogle)
                    {
                        userControlType = UserControlTypes.TwoStepVerificationViaGoogle;
                    }
                }
                else if (LoadConnectAttendeUserXaml.Content != null)
                {
                    if (LoadConnectAttendeUserXaml.Content is ConnectAttendedUser && LoadConnectAttendeUserXaml.Visibility == Visibility.Visible)
                    {
                        userControlType = UserControlTypes.ConnectAttendedUser;
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Exception @ GetUserControlObject " + Ex.ToString());
            }
            return userControlType;
        }

        /// <summary>
        /// True when the requested type differs from what is shown. For example, asking for
        /// UserLogin while nothing is shown returns true, and asking for NoUserControl while
        /// nothing is shown returns false.
        /// </summary>
        public bool IsDifferenetCurrentUserControl(UserControlTypes userControlType)
        {
            UserControlTypes currentControlType = GetCurrentVisibleUserControl();
            return userControlType != currentControlType;
        }

        /// <summary>
        /// Maps the upper banner's content type to a BannerTypes value, or NoBanner when the host
        /// is empty or the type is unrecognised. The checks are separate ifs rather than an else
        /// chain, so the last matching check decides. Unlike its neighbours, this method has no
        /// try/catch.
        /// </summary>
        public BannerTypes GetCurrentVisibleUpperBanner()
        {
            BannerTypes FreeBannerType = BannerTypes.NoBanner;
            if (LoadDynamicUpperBannerUserControl.Content != null)
            {
                object objUserControl = LoadDynamicUpperBannerUserControl.Content;
                if (objUserControl is FreeTrial)
                {
                    FreeBannerType = BannerTypes.FreeTrial;
                }
                if (objUserControl is FreeUser)
                {
                    FreeBannerType = BannerTypes.Free;
                }
                if (objUserControl is NoInternet)
                {
                    FreeBannerType = BannerTypes.NoInternet;
                }
            }
            return FreeBannerType;
        }

        /// <summary>
        /// Checks the first item of lstLowerBanners. Then, if wrpBannersContainer holds more than
        /// two children, it scans them all, and the first SignUpNowBanner, ReActivate or Upgrade
        /// found replaces the earlier result. ConfigureNow is recognised only in the list. An
        /// exception is logged, and the value found so far is returned.
        /// </summary>
        public BannerTypes GetCurrentVisibleLowerBanner()
        {
            BannerTypes FreeBannerType = BannerTypes.NoBanner;
            try
            {
                if (lstLowerBanners.Items.Count > 0)
                {
                    if (lstLowerBanners.Items[0] is SignUpNowBanner)
                    {
                        FreeBannerType = BannerTypes.SignUpNow;
                    }
                    if (lstLowerBanners.Items[0] is ReActivate)
                    {
                        FreeBannerType = BannerTypes.ReActivate;
                    }
                    if (lstLowerBanners.Items[0] is Upgrade)
                    {
                        FreeBannerType = BannerTypes.UpGrade;
                    }
                    if (lstLowerBanners.Items[0] is ConfigureNow)
                    {
                        FreeBannerType = BannerTypes.ConfigureNow;
                    }
                }
                // The threshold of two matches ReleaseLowerBannerUserControlObject, which keeps
                // the first two children and resets LowerWrapItemCount to 2. The scan itself still
                // visits every child, the first two included.
                if (wrpBannersContainer.Children.Count > 2)
                {
                    foreach (object obj in wrpBannersContainer.Children)
                    {
                        if (obj is SignUpNowBanner)
                        {
                            FreeBannerType = BannerTypes.SignUpNow;
                            break;
                        }
                        if (obj is ReActivate)
                        {
                            FreeBannerType = BannerTypes.ReActivate;
                            break;
                        }
                        if (obj is Upgrade)
                        {
                            FreeBannerType = BannerTypes.UpGrade;
                            break;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Ex @ GCVLB [" + Ex.ToString());
            }
            return FreeBannerType;
        }

        /// <summary>
        /// Disposes a FreeTrial or NoInternet upper banner. A FreeUser banner or any other content
        /// is detached without Dispose. Either way, the host is emptied.
        /// </summary>
        public void ReleaseUpperBannerUserControlObject()
        {
            try
            {
                if (LoadDynamicUpperBannerUserControl.Content != null)
                {
                    object objUserControl = LoadDynamicUpperBannerUserControl.Content;
                    if (objUserControl is FreeTrial)
                    {
                        (objUserControl as FreeTrial).Dispose();
                    }
                    else if (objUserControl is NoInternet)
                    {
                        (objUserControl as NoInternet).Dispose();
                    }
                    LoadDynamicUpperBannerUserControl.Content = null;
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Exception @ReleaseUpperBannerUserControlObject " + Ex.ToString());
            }
        }

        /// <summary>
        /// ToList takes a snapshot of the TrustedBanner children, so removing each one does not
        /// invalidate the enumeration over Children.
        /// </summary>
        private void ReleaseTrustedBannerUserControlObject()
        {
            try
            {
                if (wrpBannersContainer.Children.Count > 0)
                {
                    foreach (TrustedBanner objTBanner in wrpBannersContainer.Children.OfType<TrustedBanner>().ToList())
                    {
                        objTBanner.Dispose();
                        wrpBannersContainer.Children.Remove(objTBanner);
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("E @ RTBU [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Disposes ConfigureNow and SignUpNowBanner items and empties lstLowerBanners, then
        /// removes wrap-panel children after the first two. The loop walks backward from the last
        /// index down to 2, so a removal never shifts a child that has not been visited yet. With
        /// five children it visits 4, 3 and 2 and leaves 0 and 1 in place. Children of other types
        /// at those indices are neither disposed nor removed.
        /// </summary>
        private void ReleaseLowerBannerUserControlObject()
        {
            try
            {
                if (lstLowerBanners.Items.Count > 0)
                {
                    foreach (object obj in lstLowerBanners.Items)
                    {
                        if (obj != null)
                        {
                            if (obj is ConfigureNow)
                            {
                                (obj as ConfigureNow).Dispose();
                            }
                            if (obj is SignUpNowBanner)
                            {
                                (obj as SignUpNowBanner).Dispose();
                            }
                        }
                    }
                    lstLowerBanners.Items.Clear();
                }
                if (wrpBannersContainer.Children.Count > 2)
                {
                    for(int iIndex = wrpBannersContainer.Children.Count - 1; iIndex >= 2; iIndex--)
                    {
                        UIElement obj = wrpBannersContainer.Children[iIndex];
                        if (obj != null)
                        {
                            if (obj is FreeTrial)
                            {
                                (obj as FreeTrial).Dispose();
                                wrpBannersContainer.Children.Remove(obj as FreeTrial);
                            }
                            if (obj is Upgrade)
                            {
                                (obj as Upgrade).Dispose();
                                wrpBannersContainer.Children.Remove(obj as Upgrade);
                            }
                            if (obj is ReActivate)
                            {
                                (obj as ReActivate).Dispose();
                                wrpBannersContainer.Children.Remove(obj as ReActivate);
                            }
                            if (obj is TrustedBanner)
                            {
                                (obj as TrustedBanner).Dispose();
                                wrpBannersContainer.Children.Remove(obj as TrustedBanner);
                            }
                        }
                    }
                    // Set only in this branch. A container with two or fewer children leaves the
                    // count unchanged.
                    LowerWrapItemCount = 2;
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Exception @ ReleaseLowerBannerUserControlObject " + Ex.ToString());
            }
        }

        /// <summary>
        /// Refreshes the account type from the server, and returns at once when no user is logged
        /// in. On success, the response is parsed. On failure, the method does one of four things:
        /// shows a message in a link process, starts an IP-block logout, starts an invalid-token
        /// logout, or falls back to values already stored. Outside a link process, it then updates
        /// the performance viewer on a thread. If bUserAccountPlaneChanged is set,
        /// LoginSuccess(false) also runs on a thread.
        /// </summary>
        public void GetUserInformation()
        {
            try
            {
                if(!IsUserLoggedIn())
                {
                    return;
                }

                WriteCurrentTriggerTime("UserInfoApiTriggerTime");

                bool bResult = false;
                string response = string.Empty;
                string webExecptionResponse = string.Empty;

                // Form-encoded body: the logged-in token, a proxy_topic read from the AT section
                // under a key equal to the logged-in username, and then the product code suffix.
                string regdCommands = "token=" + GetLoggedInToken()
                                    + "&proxy_topic=" + ConfigurationIniFile.GetInstance.Read(GetLoggedInUserName(), "AT")
                                    + SetupProductTypeMapping.GetInstance.AppendProductCode();

                // 30 * 1000 evaluates to 30000 and is passed to the WEBAPI constructor. The using
                // block disposes the client once the success flag and both response strings have
                // been read.
                using (WEBAPI objWEB = new WEBAPI(30 * 1000))
                {
                    APIResponse apiResponse = objWEB.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UserType),
                        regdCommands, false, SubscribeBy.Deafult);
                    bResult = apiResponse.IsSuccess;
                    response = apiResponse.response;
                    webExecptionResponse = apiResponse.WebExceptionResponse;
                }

                if (bResult)
                {
                    Log.WriteLogFile("GetUserInformation - Result [" + response + "]");
                    ParseGetUserTypeURLResponse(response);
                }
                else
                {
                    Log.WriteLogFile("Error getting user type response: [" + response + "] and webExecptionResponse [" + webExecptionResponse + "]");

                    // In a link's own process, a blocked IP or an unknown token shows a message
                    // box and stops the method. Other failures continue to the checks below.
                    if(WebLauncher.IsLinkProcess)
                    {
                        string message = string.Empty;

                        if(webExecptionResponse == "ip blocked")
                        {
                            message = GalviRio.Properties.strings.String_AccessDeniedIP + " " + ConfigurationIniFile.GetInstance.Read("IP", "General Settings") + " " + GalviRio.Properties.strings.String_ContactAdmin;
                        }
                        else if (webExecptionResponse.Contains("Error: No such Active Token Found") || webExecptionResponse.Contains(GalviRio.Properties.strings.Strings_NoTokenFound))
                        {
                            message = GalviRio.Properties.strings.String_UnableToConnectTry;
                        }

                        if(!string.IsNullOrEmpty(message))
                        {
                            WebLauncher.GetInstance.ShowMessageBox(message, string.Empty);
                            return;
                        }
                    }

                    string ipblocked = ConfigurationIniFile.GetInstance.Read("ipblocked",
                                                                        ConfigurationIniFile.GetInstance.Read(
                                                                            "Username",
                                                                            "DesktopIconClick"));
                    Log.WriteLogFile("strIPblocked [" + ipblocked + "]");
                   
                    // A stored ipblocked value of "1" under the user's section is handled here. On
                    // a configured machine it is only logged, and the method continues with stored
                    // values. Otherwise the named global logout event is set, the flag is reset to
                    // "0" and the method returns.
                    if (ipblocked == "1")
                    {
                        //This cond will not be considered, in case machine is already associated with user and OTS is in configured state
                        if(IsMachineConfigured())
                        {
                            Log.WriteLogFile("Ignoring IP blocked, since Machine is in configured state - usertype");
                        }
                        else
                        {
                            EventWaitHandle LogoutForIPBlocked_Event = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                            LogoutForIPBlocked_Event.Set();
                            ConfigurationIniFile.GetInstance.Write("ipblocked", "0", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                            Log.WriteLogFile(@"Logout for ipblocked - usertype " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                            return;
                        }                        
                    }
                    else if (webExecptionResponse.Contains("Error: No such Active Token Found") || webExecptionResponse.Contains(GalviRio.Properties.strings.Strings_NoTokenFound))
                    {
                        Log.WriteLogFile(@"Token got invalidated so calling logout the application");
                        ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                        Application.Current?.Dispatcher.Invoke(delegate
                        {
                            LogoutApplicationIncaseOfInvalidTokenValidation(false, "");
                        });
                        return;
                    }
                }

                // Reached on success, after ParseGetUserTypeURLResponse, and on any failure not
                // handled above. The user type is then loaded from the INI file.
                if (IsUserLoggedIn())
                {
                    PopulateUserTypeFromInI();
                }                

                // A link's own process stops here and starts neither the performance viewer thread
                // nor the LoginSuccess thread.
                if (WebLauncher.IsLinkProcess)
                {
                    return;
                }

                ThreadFunctions.CreateThread(UpdatePerformanceViewerJsonUserType, ref objListOfThreads.PerformanceViewerGetUserTypeThread);

                if (bUserAccountPlaneChanged)
                {
                    ThreadFunctions.CreateBoolParameterThread(GetInstance.LoginSuccess, ref GetInstance.objListOfThreads.LoginSucessThread, false);
                }
            }
            catch (Exception Ex)
            {
                Log.WriteLogFile("Exception @ - GetUserInformation [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// These getters read the settings file, and the link's session in a link's own process.
        /// </summary>
        public string GetLoggedInUserName()
        {
            if (!WebLauncher.IsLinkProcess)
                return ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            else
                return WebLauncher.GetInstance.webLoginEmailID;

        }

        public string GetLoggedInFirstName()
        {
            if (!WebLauncher.IsLinkProcess)
                return ConfigurationIniFile.GetInstance.Read("FirstName", "General Settings");
            else
                return WebLauncher.GetInstance.firstName;

        }

        /// <summary>
        /// Supplies the token field of the request in GetUserInformation. Outside a link process,
        /// this is the ViewerAT value that LogoutApplication blanks.
        /// </summary>
        public string GetLoggedInToken()
        {
            if (!WebLauncher.IsLinkProcess)
                return ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
            else
                return WebLauncher.GetInstance.accessToken;

        }

        public string GetLoggedInBroker()
        {
            if (!WebLauncher.IsLinkProcess)
                return ConfigurationIniFile.GetInstance.Read("WB", "Broker");
            else
                return WebLauncher.GetInstance.brokerServer;

        }
        /// <summary>
        /// A link's own process is always treated as logged in. Otherwise the stored "Login" value must
        /// be exactly "true".
        /// </summary>
        public bool IsUserLoggedIn()
        {
            return ((ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                || WebLauncher.IsLinkProcess);
        }

        #endregion Methods
    }
}
