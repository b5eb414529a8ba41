/*
 * Holds the main window's update check, system-tray menu actions, help-balloon timers and
 * window-load setup, with most persisted state kept in an ini settings file. The update check
 * fetches the published version, compares it part by part with the installed version, and shows an
 * update dialog only when the server is newer or, from the tray, when both are equal. Each tray
 * action first restores the window through OpenCalvaBexFromTray and then shows a panel, toggles
 * unattended access, or runs the exit sequence. The exit sequence saves a stopped state to the ini
 * file, aborts the background threads, closes the host-list websocket and ends the process.
 * App.AppBusy is a shared guard: the enable/disable and exit actions set it while they run and
 * clear it on every path back to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using WebSocketClient;
using ObriTo.Common;
using Microsoft.Win32;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Xml.Linq;



namespace ObriTo
{
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region "Updation"
        /// <summary>
        /// Reads the published version from the server and the installed version from
        /// RPCSettings.ini, compares them, and picks a dialog from the result. A result of 1 means
        /// the server is newer. A result of 0 means the versions are equal. A result of -1 means
        /// the local copy is newer or a version is missing, and then no dialog opens.
        /// </summary>
        private void GetCalvaBexVersion()
        {
            try
            {
                string sPublishedVersion = ObriTo.Common.CommonUtilityFunctions.GetRPCVersion("https://web1.example/rpcnew/getOSVersion?os=win-new");
                // If the first request returns null or empty, the same request is made once more
                // before the method gives up.
                if (string.IsNullOrEmpty(sPublishedVersion))
                {
                    sPublishedVersion = ObriTo.Common.CommonUtilityFunctions.GetRPCVersion("https://web1.example/rpcnew/getOSVersion?os=win-new");
                }
                RPCSuiteLog.WriteLogFile("WV: " + sPublishedVersion);
                IniFile ini = new IniFile("RPCSettings.ini");

                App.CurrentInstalledSetupVersion = ini.Read("ProductVersion", "General Settings");
                // This stays -1 when either version string is empty, so a failed fetch or a
                // missing ini key shows no dialog.
                int nVersionCheckResult = -1;
                string lVersion = string.Empty;
                if (!string.IsNullOrEmpty(App.CurrentInstalledSetupVersion) && !string.IsNullOrEmpty(sPublishedVersion))
                {

                    // The installed value may carry a word before the number, so only the text
                    // after the first space is kept. For example, "Setup 7.4.7" becomes "7.4.7".
                    // When there is no space, IndexOf returns -1 and Substring(0) keeps the whole
                    // string.
                    int nSpaceIndex = App.CurrentInstalledSetupVersion.IndexOf(' ');
                    lVersion = App.CurrentInstalledSetupVersion.Substring(nSpaceIndex + 1);

                    RPCSuiteLog.WriteLogFile("WV: " + sPublishedVersion + ", LV: " + lVersion);

                    nVersionCheckResult = CompareVersionStrings(sPublishedVersion, lVersion);
                }
                RPCSuiteLog.WriteLogFile("Version check Result: " + nVersionCheckResult + " W: " + sPublishedVersion + " L: " + lVersion);

                // Equal versions open the "check for update" window only when the check was
                // started from the tray and no such window is already open. This lets a tray
                // request report that the app is up to date.
                if (nVersionCheckResult == 0)
                {
                    try
                    {
                        // App.ShowCFU is cleared when the dialog closes.
                        if (App.bFromtray == true && App.ShowCFU == null) //showCFU added for global check
                        {
                            // ShowDialog blocks until the window closes, so bFromtray is cleared
                            // only after the user dismisses it.
                            App.ShowCFU = new CheckForUpdate();
                            App.ShowCFU.ShowDialog();
                            App.bFromtray = false;
                        }
                    }
                    catch (Exception Ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ Launching CheckForUpdate Window: [" + Ex.ToString() + "]");
                        //Version Updation Failed.
                    }
                }
                else if (nVersionCheckResult == 1)
                {
                    // App.VU keeps a second check from opening a second update dialog. It is set
                    // back to null after ShowDialog returns, so a later check can show the dialog
                    // again.
                    if (App.VU == null)
                    {
                        App.VU = new VersionUpdate();
                        App.VU.ShowDialog();
                    }
                    App.VU = null;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and ends the check, including a network error or a
                // non-numeric version part thrown from CompareVersionStrings.
                RPCSuiteLog.WriteLogFile("Exception at UpgradeRemotePC " + ex.Message);
            }
        }

        /// <summary>
        /// Compares dot-separated numeric versions left to right and returns 1 when webVersion is
        /// newer, -1 when it is older, and 0 when both have the same parts. For example, "7.5.0"
        /// against "7.4.9" returns 1 at the second part, and "7.4.7" against "7.4.7" returns 0.
        /// </summary>
        private int CompareVersionStrings(String webVersion, String LocalVersion)
        {
            int retVal = -1;//oldversion

            string[] digitsServerVetsion = webVersion.Split('.');
            string[] digitslocalVersion = LocalVersion.Split('.');
            // Only as many parts as the shorter version has are compared one to one. The next part
            // of the longer version is checked afterwards.
            int LenOfLargestDigits = digitsServerVetsion.Length;
            if (digitslocalVersion.Length < LenOfLargestDigits)
            {
                LenOfLargestDigits = digitslocalVersion.Length;
            }
            if (LenOfLargestDigits > 0)
            {
                for (int i = 0; i < LenOfLargestDigits; i++)
                {
                    // A non-numeric part such as "4a" makes Convert.ToInt32 throw. The exception
                    // reaches the catch in GetCalvaBexVersion, so the update check is skipped.
                    int dWeb = System.Convert.ToInt32(digitsServerVetsion[i]);
                    int dLocal = System.Convert.ToInt32(digitslocalVersion[i]);
                    // The first part that differs decides the result. Later parts are never read,
                    // so "8.0" against "7.9.9" returns 1 straight away.
                    if (dWeb > dLocal)
                    {
                        return 1;//case when calvabex need to be updated
                    }
                    else if (dWeb < dLocal)
                        return -1;
                }
                // All shared parts were equal. When the part counts differ, only the first extra
                // part of the longer version is examined.
                if (digitsServerVetsion.Length != digitslocalVersion.Length)
                {
                    if (digitsServerVetsion.Length > digitslocalVersion.Length)
                    {
                        if (System.Convert.ToInt32(digitsServerVetsion[LenOfLargestDigits]) > 0)
                            return 1;
                    }
                    else if (digitsServerVetsion.Length < digitslocalVersion.Length)
                    {
                        if (System.Convert.ToInt32(digitslocalVersion[LenOfLargestDigits]) > 0)
                            return -1;
                    }
                }
                else
                    return 0;
            }
            return retVal;
        }

        #endregion

        #region Menu actions

        /// <summary>
        /// Restarts the logout-watcher and user-type threads, refreshes the bound data, and brings
        /// the main window to the front. Every other tray action calls this first, so the dialogs
        /// they open have a visible owner window.
        /// </summary>
        private void OpenCalvaBexFromTray(object sender, EventArgs args)
        {
            try
            {
                try
                {
                    // Any running watcher is aborted before a new one starts, so repeated tray
                    // clicks leave only one WaitForLogoutEvent thread alive.
                    if (LogoutEventThread != null && LogoutEventThread.IsAlive)
                        LogoutEventThread.Abort();
                    LogoutEventThread = new Thread(WaitForLogoutEvent);
                    // The thread is set to a single-threaded apartment before Start, because the
                    // apartment state can't be changed once a thread has started.
                    LogoutEventThread.SetApartmentState(ApartmentState.STA);
                    LogoutEventThread.Start();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("OpenCalvaBexFromTray - WaitForLogoutEvent [" + ex.ToString() + "]");
                }

                try
                {
                    if (UserTypeThread != null && UserTypeThread.IsAlive)
                        UserTypeThread.Abort();
                    UserTypeThread = new Thread(GetUserType);
                    if (UserTypeThread != null)
                    {
                        UserTypeThread.SetApartmentState(ApartmentState.STA);
                        UserTypeThread.Start();
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("OpenCalvaBexFromTray - GetUserType [" + ex.ToString() + "]");
                }

                // If this refresh throws, the outer catch logs it and the method still goes on to
                // show the window in the second try block.
                GeneralRefreshForXaml();
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at OpenCalvaBexFromTray for refresh: " + Ex.Message);
            }
            try
            {
                //Move existing login session to web...Logout the form to allow CalvaBex to login.
                if (ini.Read("RememberMe", "General Settings") == "0")
                {
                    // When "remember me" is off ("0") and the window was hidden in the tray, the
                    // form is logged out and the preference menu item is hidden. Reopening the
                    // window then asks for a fresh login.
                    if (Visibility == System.Windows.Visibility.Hidden || Visibility == System.Windows.Visibility.Collapsed)
                    {
                        LogoutFormTry_Click();

                        if (notifyIcon != null)
                        {
                            notifyIcon.HidePreferenceMenuItem();
                        }
                    }
                }

                // Visibility is set before Activate or Show. DataContext is reassigned so the
                // bindings point at this window again after it is restored.
                Visibility = System.Windows.Visibility.Visible;
                DataContext = this;

                //UnMinimize
                if (WindowState == System.Windows.WindowState.Minimized)
                    WindowState = System.Windows.WindowState.Normal;

                //If window is in Foreground
                if (this.IsVisible == true)
                    this.Activate();
                else
                    this.Show();
                // Re-renders the host list so it reflects any data that GeneralRefreshForXaml
                // changed.
                GroupHostListView.Items.Refresh();
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at Open from tray: " + Ex.Message);
            }
        }


        /// <summary>
        /// Restores the main window first, so the preference panel opens over a visible window.
        /// </summary>
        private void PreferenceFromTray(object sender, EventArgs args)
        {
            OpenCalvaBexFromTray(null, null);
            ShowPreferenceWindow();
        }


        private void FeedbackFromTray(object sender, EventArgs args)
        {
            OpenCalvaBexFromTray(null, null);
            // The three feedback fields are cleared each time, so text from an earlier visit is
            // not shown again.
            fbUsername.Text = "";
            fbContactNo.Text = "";
            fbMsg.Text = "";
            ShowFeedbackWindow();
        }
      
        /// <summary>
        /// Toggles unattended remote access from the tray menu, or shows the upgrade box when the
        /// account status or the trial days rule the toggle out. The trial days are read from an
        /// ini section named after the stored username.
        /// </summary>
        private void EnableDisableRPCFromTray(object sender, EventArgs args)
        {
            string strAccountStatus = ini.Read("AccountStatus", "General Settings");
            string decodedUsername = ini.Read("Username", "DesktopIconClick");
            string strFTrialDays = ini.Read("FreeTrailDays", decodedUsername);

            // An account status of "S" always leads to the upgrade box. Any other value, including
            // an empty one, goes on to the trial check.
            if (strAccountStatus != "S" || String.IsNullOrEmpty(strAccountStatus) == true)
            {
                // A trial-days value of "0" means no trial is left, so the upgrade box is shown
                // instead of the toggle. A missing value is not "0" and allows the toggle.
                if(strFTrialDays != "0" )
                {
                    ComputerRemovedMessage.Visibility = System.Windows.Visibility.Collapsed;
                    try
                    {
                        OpenCalvaBexFromTray(null, null); //added for GUI edits for enable/diable from tray.
                        // AppBusy turns a second tray click into a no-op while a toggle or exit is
                        // in progress. It is cleared after the work and in the catch block, so an
                        // exception can't leave it stuck.
                        if (App.AppBusy == false)
                        {
                            App.AppBusy = true;

                            // Service types "2" and "3" with ServiceStarted "1" mean access is on,
                            // so the action disables it. Any other combination enables it. For
                            // example, type "2" with ServiceStarted "0" calls
                            // enableUnattendedAccess.
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                            {
                                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                {
                                    // While instant access is enabled, disabling is skipped and
                                    // only the cursor is reset.
                                    if (EnableInstantAccess != true)
                                    {
                                        AutoCloseunattendedDisable = true;
                                        DisableUnAttendedAccess(false, true);
                                    }
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                                else
                                {
                                    // Old error text and the upgrade button are cleared before
                                    // enabling, so a failure from an earlier attempt is not shown
                                    // next to the new result.
                                    CRAErrorText.Text = "";
                                    CRAErrorText2.Text = "";
                                    UpgradeAccountBtn.Visibility = System.Windows.Visibility.Collapsed;
                                    enableUnattendedAccess();
                                }                        
                            }
                            else
                            {
                                CRAErrorText.Text = "";
                                CRAErrorText2.Text = "";
                                UpgradeAccountBtn.Visibility = System.Windows.Visibility.Collapsed;
                                enableUnattendedAccess();
                            }
                            App.AppBusy = false;
                        }
                    }
                    catch (System.Exception E)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while Enabling/Disabling from Tray " + E.Message);
                        App.AppBusy = false;
                    }
                }
                else
                {
                    // bPopupOpned stops a second upgrade box from stacking on one already shown.
                    if (!bPopupOpned)
                    {
                        UpgradeBox upgradeBox = new UpgradeBox(this);
                        upgradeBox.Owner = this;
                        upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // The main window is dimmed to 30% opacity while the modal box is open.
                        // Both opacities are set back to 1 once ShowDialog returns.
                        Opacity = 0.30;
                        upgradeBox.ShowDialog();
                        
                        upgradeBox.Opacity = 1;
                        Opacity = 1;
                    } 
                }
            }
            else
            {
                if (!bPopupOpned)
                {
                    UpgradeBox upgradeBox = new UpgradeBox(this);
                    upgradeBox.Owner = this;
                    upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    Opacity = 0.30;
                    upgradeBox.ShowDialog();
                    
                    upgradeBox.Opacity = 1;
                    Opacity = 1;
                } 
            }
        }
        
        /// <summary>
        /// Asks for confirmation and then shuts the whole app down. The prompt text depends on
        /// whether a session is active or the service is running. All three confirmed paths run the
        /// same teardown and end in Environment.Exit(0), so nothing after a confirmed exit runs.
        /// </summary>
        private void CloseApplication(object sender, EventArgs args)
        {
            try
            {
                // Restores the window first, so the confirmation message box has a visible owner.
                OpenCalvaBexFromTray(null, null); //added for GUI edits for enable/diable from tray.
                if (App.AppBusy == false)
                {
                    App.AppBusy = true;
                    // The checks run in priority order: an active session ("InSession" = "1"),
                    // then a running service ("ServiceStarted" = "1"), then a plain exit prompt.
                    // Only the first matching prompt is shown.
                    if (ini.Read("InSession", "General Settings") == "1")
                    {
                        if (CommonUtilityFunctions.ShowMsgBox(this, "Do you wish to exit? This will end the session.", 3, "CalvaBex"))
                        {
                            // The stopped state is written to the ini file before any thread is
                            // aborted or the process exits, so the stored settings never still
                            // show the service running.
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");
                            RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 10");
                            RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                            if (notifyIcon != null)
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Hide 17");
                            }
                            // exitFromTray is set before Close() is called, so it is already true
                            // when the window's closing runs.
                            exitFromTray = true;
                            // Any open instant-access session is closed before its ini flag is
                            // reset.
                            if (isInstanceActive)
                            {
                                CloseInstantAccessSession(false);
                                ini.Write("InstantInSession", "0", "General Settings");
                            }
                            ini.Write("InSession", "0", "General Settings");
                            // Each background thread is aborted only if it exists and is still
                            // alive. This skips threads that were never started or have already
                            // finished.
                            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive == true)
                                RemoveHostReceiveEventthread.Abort();
                            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive == true)
                                ChangePersonalKeyEventThread.Abort();
                            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive == true)
                                EndSessionReceiveEventthread.Abort();
                            if (AutoRefreshThread != null && AutoRefreshThread.IsAlive == true)
                                AutoRefreshThread.Abort();
                            if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive == true)
                                ViewerAutoRefreshThread.Abort();
                            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive == true)
                                SuiteWebsocketForRefreshThread.Abort();
                            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive == true)
                                AccessTokenCheckThread.Abort();
                            if (SuitePingThread != null && SuitePingThread.IsAlive == true)
                                SuitePingThread.Abort();
                            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive == true)
                                RenameReceiveEventthread.Abort();
                            // The websocket is closed only if it reports being connected, and the
                            // reference is then cleared in either case.
                            if (webSockForHostList != null)
                            {
                                if (webSockForHostList.isConnected == true)
                                    webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                            }

                            App.AppBusy = false;
                            App.bRestore = false; //added for reset global variable on exit . so that when multiple session started fron windows user ,no crash. 
                            // Close() runs the window's closing logic. Environment.Exit(0) then
                            // ends the process even if other foreground threads are still running.
                            Close();
                            System.Environment.Exit(0);
                        }
                    }
                    else if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        // Same teardown as the session branch. Only the prompt text and the log
                        // numbers differ.
                        if (CommonUtilityFunctions.ShowMsgBox(this, "Do you wish to exit? This will disable remote access on this machine.", 3, "CalvaBex"))
                        {
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");
                            RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 11");
                            RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                            if (notifyIcon != null)
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Hide 18");
                            }
                            exitFromTray = true;
                            if (isInstanceActive)
                            {
                                CloseInstantAccessSession(false);
                                ini.Write("InstantInSession", "0", "General Settings");
                            }
                            ini.Write("InSession", "0", "General Settings");
                            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive == true)
                                RemoveHostReceiveEventthread.Abort();
                            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive == true)
                                ChangePersonalKeyEventThread.Abort();
                            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive == true)
                                EndSessionReceiveEventthread.Abort();
                            if (AutoRefreshThread != null && AutoRefreshThread.IsAlive == true)
                                AutoRefreshThread.Abort();
                            if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive == true)
                                ViewerAutoRefreshThread.Abort();
                            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive == true)
                                SuiteWebsocketForRefreshThread.Abort();
                            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive == true)
                                AccessTokenCheckThread.Abort();
                            if (SuitePingThread != null && SuitePingThread.IsAlive == true)
                                SuitePingThread.Abort();
                            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive == true)
                                RenameReceiveEventthread.Abort();
                            if (webSockForHostList != null)
                            {
                                if (webSockForHostList.isConnected == true)
                                    webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                            }
                            App.AppBusy = false;
                            App.bRestore = false; //added for reset global variable on exit . so that when multiple session started fron windows user ,no crash. 
                            Close();
                            System.Environment.Exit(0);
                        }
                    }
                    else
                    {
                        // This is the fallback prompt when there is neither an active session nor
                        // a running service. Confirming still writes the stopped state and aborts
                        // the threads.
                        if (CommonUtilityFunctions.ShowMsgBox(this, "Do you wish to exit?", 3, "CalvaBex"))
                        {
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");
                            RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 12");
                            RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                            if (notifyIcon != null)
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Hide 19");
                            }
                            exitFromTray = true;
                            if (isInstanceActive)
                            {
                                CloseInstantAccessSession(false);
                                ini.Write("InstantInSession", "0", "General Settings");
                            }
                            ini.Write("InSession", "0", "General Settings");
                            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive == true)
                                RemoveHostReceiveEventthread.Abort();
                            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive == true)
                                ChangePersonalKeyEventThread.Abort();
                            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive == true)
                                EndSessionReceiveEventthread.Abort();
                            if (AutoRefreshThread != null && AutoRefreshThread.IsAlive == true)
                                AutoRefreshThread.Abort();
                            if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive == true)
                                ViewerAutoRefreshThread.Abort();
                            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive == true)
                                SuiteWebsocketForRefreshThread.Abort();
                            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive == true)
                                AccessTokenCheckThread.Abort();
                            if (SuitePingThread != null && SuitePingThread.IsAlive == true)
                                SuitePingThread.Abort();
                            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive == true)
                                RenameReceiveEventthread.Abort();
                            if (webSockForHostList != null)
                            {
                                if (webSockForHostList.isConnected == true)
                                    webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                            }
                            App.AppBusy = false;
                            App.bRestore = false; //added for reset global variable on exit . so that when multiple session started fron windows user ,no crash. 
                            Close();
                            System.Environment.Exit(0);
                        }
                    }
                    // Reached only when the user declines. The busy guard is released so that tray
                    // actions work again.
                    App.AppBusy = false;
                }
            }
            catch (System.Exception)
            {
                // If anything in the normal path throws, the guard is released and the exit prompt
                // is offered again. This retry checks only ServiceStarted, not InSession.
                App.AppBusy = false;
                if (App.AppBusy == false)
                {
                    App.AppBusy = true;
                    if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        // Same teardown as the main branches, so a failure in the first attempt
                        // still lets the user exit cleanly.
                        if (CommonUtilityFunctions.ShowMsgBox(this, "Do you wish to exit? This will disable remote access on this machine.", 3, "CalvaBex"))
                        {
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");
                            RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 13");
                            RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                            if (notifyIcon != null)
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Hide 20");
                            }
                            exitFromTray = true;
                            if (isInstanceActive)
                            {
                                CloseInstantAccessSession(false);
                                ini.Write("InstantInSession", "0", "General Settings");
                            }
                            ini.Write("InSession", "0", "General Settings");
                            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive == true)
                                RemoveHostReceiveEventthread.Abort();
                            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive == true)
                                ChangePersonalKeyEventThread.Abort();
                            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive == true)
                                EndSessionReceiveEventthread.Abort();
                            if (AutoRefreshThread != null && AutoRefreshThread.IsAlive == true)
                                AutoRefreshThread.Abort();
                            if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive == true)
                                ViewerAutoRefreshThread.Abort();
                            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive == true)
                                SuiteWebsocketForRefreshThread.Abort();
                            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive == true)
                                AccessTokenCheckThread.Abort();
                            if (SuitePingThread != null && SuitePingThread.IsAlive == true)
                                SuitePingThread.Abort();
                            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive == true)
                                RenameReceiveEventthread.Abort();
                            if (webSockForHostList != null)
                            {
                                if (webSockForHostList.isConnected == true)
                                    webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                            }
                            App.AppBusy = false;
                            App.bRestore = false; //added for reset global variable on exit . so that when multiple session started fron windows user ,no crash. 
                            Close();
                            System.Environment.Exit(0);
                        }
                    }
                    else
                    {
                        if (CommonUtilityFunctions.ShowMsgBox(this, "Do you wish to exit?", 3, "CalvaBex"))
                        {
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");
                            RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 14");
                            RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                            if (notifyIcon != null)
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Hide 21");
                            }
                            exitFromTray = true;
                            if (isInstanceActive)
                            {
                                CloseInstantAccessSession(false);
                                ini.Write("InstantInSession", "0", "General Settings");
                            }
                            ini.Write("InSession", "0", "General Settings");
                            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive == true)
                                RemoveHostReceiveEventthread.Abort();
                            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive == true)
                                ChangePersonalKeyEventThread.Abort();
                            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive == true)
                                EndSessionReceiveEventthread.Abort();
                            if (AutoRefreshThread != null && AutoRefreshThread.IsAlive == true)
                                AutoRefreshThread.Abort();
                            if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive == true)
                                ViewerAutoRefreshThread.Abort();
                            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive == true)
                                SuiteWebsocketForRefreshThread.Abort();
                            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive == true)
                                AccessTokenCheckThread.Abort();
                            if (SuitePingThread != null && SuitePingThread.IsAlive == true)
                                SuitePingThread.Abort();
                            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive == true)
                                RenameReceiveEventthread.Abort();
                            if (webSockForHostList != null)
                            {
                                if (webSockForHostList.isConnected == true)
                                    webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                            }
                            App.AppBusy = false;
                            App.bRestore = false; //added for reset global variable on exit . so that when multiple session started fron windows user ,no crash. 
                            Close();
                            System.Environment.Exit(0);
                        }
                    }
                    App.AppBusy = false;
                }
            }
        }
      
        /// <summary>
        /// Returns true only for a local plan of "Free User" whose account type is "1" and who
        /// already has at least one host online or in session. Paid accounts always get false.
        /// </summary>
        public bool HasMaxHostCountReached()
        {
            bool bRes = false;
            string planType = ini.Read("PlanType", "General Settings"); // to get plan type from local ini file
            if (planType == "Free User" && App.LAccountType() == "1")
            {
                // For example, a free user with 3 configured hosts, 1 online and 0 in session gets
                // 1 >= 1, so the result is true. With no configured hosts the result is false
                // whatever the other counts are.
                if (CompleteHostList.Count > 0 && (OnlineList.Count + InsessionList.Count) >= 1)
                {
                    bRes = true;
                    RPCSuiteLog.WriteLogFile("Loggedin user type is Free!! and Configured host count crossed his limit");
                }
            }
            else
                RPCSuiteLog.WriteLogFile("Loggedin user type is Paid,Ignore Configured count");
            return bRes;
        }
        #endregion

        /// <summary>
        /// Sets the shutdown flag, blocks the calling thread for 2 seconds, and then aborts the
        /// account and credential monitor threads if they exist. Any monitor loop that polls
        /// m_isRPCShutdown has those 2 seconds to stop by itself before Abort is called.
        /// </summary>
        private void FullCloseRPC()
        {

            m_isRPCShutdown = true;
            Thread.Sleep(2000);
            if (m_accMonitorThread != null)
                m_accMonitorThread.Abort();

            if (m_credentialMonitorThread != null)
                m_credentialMonitorThread.Abort();
        }

        #region LocationChanged
        /// <summary>
        /// Help balloons are placed at screen coordinates computed when they were shown, so both
        /// are hidden and their visibility flags cleared whenever the window moves.
        /// </summary>
        private void MainScreen_LocationChanged(object sender, EventArgs e)
        {
            if (BalloonUp != null)
            {
                BalloonUp.Hide();
                balloonVisFlagHelp1 = false;
            }
            if (BalloonDown != null)
            {
                BalloonDown.Hide();
                balloonVisFlagHelp2 = false;
            }
            // Copies the sender's position onto this window. The cast throws if the sender is not
            // a Window.
            Window u = (Window)sender;
            this.Top = u.Top;
            this.Left = u.Left;
        }

        #endregion

        #region Timer_Tick
        /// <summary>
        /// Fires 5 seconds after Help1_MouseDown shows the upper balloon. It hides the balloon,
        /// clears its flag and stops the timer, so the tick runs only once per display.
        /// </summary>
        private void Timer_TickHelp1(object sender, EventArgs e)
        {
            BalloonUp.Hide();
            balloonVisFlagHelp1 = false;
            timerHelp1.IsEnabled = false;
            timerHelp1.Stop();
        }

        /// <summary>
        /// Collapses the "unable to connect" message and stops both the viewer and host close
        /// timers. Either timer's tick therefore ends both countdowns.
        /// </summary>
        private void Timer_TickViewerClose(object sender, EventArgs e)
        {
            if (ViewerUnableToConnect.Visibility == System.Windows.Visibility.Visible)
                this.ViewerUnableToConnect.Visibility = System.Windows.Visibility.Collapsed;

            if (timerViewerClose != null)
            {
                timerViewerClose.IsEnabled = false;
                timerViewerClose.Stop();
            }

            if (timerHostClose != null)
            {
                timerHostClose.IsEnabled = false;
                timerHostClose.Stop();
            }

        }

        /// <summary>
        /// Collapses the key description and stops its timer, if one exists, so it does not fire
        /// again.
        /// </summary>
        private void HideKeyDescription(object sender, EventArgs e)
        {
            if (KeyDescription.Visibility != System.Windows.Visibility.Collapsed)
                this.KeyDescription.Visibility = System.Windows.Visibility.Collapsed;
            if (KeyDesribe != null)
            {
                KeyDesribe.IsEnabled = false;
                KeyDesribe.Stop();
            }
        }

    
        #endregion

        /// <summary>
        /// PointToScreen returns device pixels. TransformFromDevice converts them to
        /// device-independent units so they can be assigned to Window.Left and Top. At 150%
        /// scaling, screen point (300, 150) becomes (200, 100). The control must be shown in a
        /// presentation source, otherwise FromVisual returns null.
        /// </summary>
        private System.Windows.Point GetControlPosition(System.Windows.Controls.Control myControl)
        {
            System.Windows.Point controlPosition = myControl.PointToScreen(new System.Windows.Point(0, 0));
            System.Windows.Point transformedPosition = System.Windows.PresentationSource.FromVisual(myControl).CompositionTarget.TransformFromDevice.Transform(controlPosition);
            return transformedPosition;
        }

        #region help button
        private void Help1_MouseDown(object sender, RoutedEventArgs e)
        {
            // The timer is created on the first click and reused on later clicks.
            if (timerHelp1 == null)
                timerHelp1 = new System.Windows.Threading.DispatcherTimer();
            location = GetControlPosition(Help1);
            // The balloon is placed 25 units left of and 18 units below the help button's top-left
            // corner. A button at (400, 200) puts the balloon at (375, 218).
            BalloonUp.Left = location.X - (25);
            BalloonUp.Top = location.Y + (18);
            BalloonUp.Show();
            // Records the window's position at the moment the balloon is shown.
            leftprev = Left;
            topprev = Top;
            RemotePCSuit.balloonVisFlagHelp1 = true;
            // Sets a 5000 ms auto-hide. Setting IsEnabled to true starts the countdown, and
            // Timer_TickHelp1 stops it again.
            timerHelp1.Interval = TimeSpan.FromMilliseconds(5000);
            timerHelp1.IsEnabled = true;
            timerHelp1.Tick += Timer_TickHelp1;
            BalloonUp.Focus();
        }

        #endregion

        /// <summary>
        /// The image is encoded as BMP into a memory stream that is disposed when the using block
        /// ends. The returned Bitmap is a copy that does not depend on that stream.
        /// </summary>
        private System.Drawing.Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                // GDI+ needs the stream a Bitmap was loaded from to stay open for that Bitmap's
                // lifetime. The copy constructor makes a Bitmap that is independent of the stream
                // before both using blocks dispose their objects.
                using (System.Drawing.Bitmap streamBitmap = new System.Drawing.Bitmap(outStream))
                {
                    bitmap = new System.Drawing.Bitmap(streamBitmap);
                }
            }
            return bitmap;
        }
        #region MainScreen_Loaded

        /// <summary>
        /// Runs once the window has loaded. It creates the two owned help balloons, fixes the
        /// toolbar setting, and loads the remember-me, auto-login and cursor preferences from the
        /// ini file into the checkboxes and App flags. It then subscribes to the session-ending and
        /// power-mode system events.
        /// </summary>
        private void MainScreen_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting Owner keeps each balloon above this window and closes it together with the
            // window.
            BalloonDown = new HelpWindow(this, Properties.Resources.ID13);
            BalloonUp = new HelpWindow(this, Properties.Resources.ID12);
            BalloonDown.Owner = this;
            BalloonUp.Owner = this;
            VersionText = "Version 7.4.7";
          
            string strToolBarStatus = ini.Read("ToolBar", "General Settings");

            // A missing toolbar value or "1" is rewritten as "0", so after loading the stored
            // value is never empty or "1".
            if (String.IsNullOrEmpty(strToolBarStatus) == true || strToolBarStatus == "1")
                ini.Write("ToolBar", "0", "General Settings");

            string sIsLaunchedAfterInstall = ini.Read("IsLaunchedAfterInstall", "General Settings");

            DataContext = this;
            
            // Focusing at Input priority waits until the window has finished layout, so the
            // username box can actually take keyboard focus.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                username.Focus();
            }
            ));

            string sRememberMe = ini.Read("RememberMe", "General Settings");
            // A missing RememberMe value counts as "1". Both login-form checkboxes and both App
            // flags are set to match, so they always start out the same.
            if (String.IsNullOrEmpty(sRememberMe) == true || sRememberMe == "1")
            {
                Remember_CheckBox.IsChecked = true;
                SSORemember_CheckBox.IsChecked = true;
                App.m_bRememberAutoLogin = true;
                App.m_bRememberCheck = true;
            }
            else
            {
                Remember_CheckBox.IsChecked = false;
                SSORemember_CheckBox.IsChecked = false;
                App.m_bRememberAutoLogin = false;
                App.m_bRememberCheck = false;
            }
            // This second key overrides m_bRememberAutoLogin with inverted values: empty or "0"
            // gives true and "1" gives false. Any other value keeps the result from RememberMe.
            // For example, RememberMe "0" with an empty RememberAutoLogin ends with the flag set
            // to true.
            string sRememberAutoLogin = ini.Read("RememberAutoLogin", "General Settings");
            if (String.IsNullOrEmpty(sRememberAutoLogin) == true || sRememberAutoLogin == "0")
            {
                App.m_bRememberAutoLogin = true;
            }
            else if (sRememberAutoLogin == "1")
            {
                App.m_bRememberAutoLogin = false;
            }

            // A missing CursorIcon value counts as enabled, the same as "1".
            string sSetCursor = ini.Read("CursorIcon", "Advanced Settings");
            if (String.IsNullOrEmpty(sSetCursor) == true || sSetCursor == "1")
            {
                SetCursor.IsChecked = true;
            }
            else
            {
                SetCursor.IsChecked = false;
            }


            // These are static system events, so they keep a reference to this window for as long
            // as the handlers stay subscribed.
            SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }
        #endregion
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            RPCSuiteLog.WriteLogFile("Session logoof/Shutdown");
            // Records in the ini file that the Windows session is ending because of a logoff or
            // shutdown.
            ini.Write("Logoff-Shutdown", "1", "General Settings");
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
            }
        }

        #region Get PublicIP

        /// <summary>
        /// Asks the server for the caller's public IP and returns the "remoteIp" field of the JSON
        /// reply. It returns an empty string when the request fails, when the key is missing, or
        /// when parsing throws.
        /// </summary>
        public string GetPublicIP()
        {
            string ipAddress = string.Empty;
            try
            {
                string response = string.Empty;
                // ExecuteGetURL fills response by reference in both cases, so the failure log also
                // records what the server sent back.
                if (ExecuteGetURL("https://web1.example/rpcnew/getRemoteIP", ref response))
                {
                    RPCSuiteLog.WriteLogFile("Success: getRemoteIP returned with result - " + response);
                    // MaxJsonLength is raised to its maximum to remove the serializer's default
                    // size limit. The cast to a dictionary throws if the reply is not a JSON
                    // object, and the catch block then returns an empty string.
                    Dictionary<string, object> doc = (Dictionary<string, object>)new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.DeserializeObject(response);
                    object source = new object();
                    // If "remoteIp" is present but null, ToString throws and the catch block
                    // returns an empty string.
                    if (doc.TryGetValue("remoteIp", out source))
                    {
                        ipAddress = source.ToString();
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Error: getRemoteIP failed with result - " + response);

                }
                return ipAddress;
            }
            catch (Exception ex)
            {
                // Every failure path returns an empty string rather than null, so callers can test
                // for it with string.IsNullOrEmpty.
                ipAddress = "";
                RPCSuiteLog.WriteLogFile("Exception getting public IP: " + ex.Message);
                return ipAddress;
            }
        }
        #endregion
        /// <summary>
        /// After an automatic login, asks the server whether this host pushes the account past its
        /// host limit. If it does, the method turns unattended access off on the UI thread, offers
        /// an upgrade, and starts a host-list refresh thread. Because the UI work goes through the
        /// Dispatcher, the method can be called from a background thread.
        /// </summary>
        private void AutoLoginEnableAuthentication()
        {
            try
            {
                RPCSuiteLog.WriteLogFile("AutoLogin Enable Authentication");
                ServerCommunicator comm = new ServerCommunicator(this);
                string sUsername = ini.Read("Username", "DesktopIconClick");
                string strGenRes = string.Empty;
                string hDesc = ini.Read("Host Description", "RegSettings");
                string strAT = "";
                // CheckIfATValid fills strAT with the access token by reference. An invalid token
                // ends the method before the host-limit request is made.
                if (comm.CheckIfATValid(ref strAT) == false)
                {
                    RPCSuiteLog.WriteLogFile("AutoLoginEnableAuthentication : Invalidate token return main UI");
                    return;
                }
                // Only a return value of 1 counts as "limit reached". Any other value leaves
                // access as it is.
                if (comm.HasMaxHostReached(strAT, sUsername, hDesc, ref strGenRes) == 1)
                {
                    // BeginInvoke queues this work and returns at once, so the refresh thread
                    // below may start before the disable and the upgrade prompt have run.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Windows.Forms.MethodInvoker(() =>
                        {
                            DisableUnAttendedAccess(true,true);
                      
                            // Replaced MsgBox with window upgrade box
                            try
                            {
                                // Shows the upgrade prompt owned by this window and opens the
                                // upgrade flow if the user accepts.
                                if (CommonUtilityFunctions.UpgradeForMaxHostReached(this))
                                    Upgrade_Click(null, null);
                            }
                            catch (Exception)
                            {
                                // If showing the prompt with this window as owner throws, it is
                                // shown again with no owner.
                                if (CommonUtilityFunctions.UpgradeForMaxHostReached(null))
                                    Upgrade_Click(null, null);
                            }
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }));
                    // The refresh runs on its own STA thread, so it does not block the caller.
                    Thread thdHostListAutoRefAfterMaxReached = new Thread(StartRefreshOnMaxHostReached);
                    thdHostListAutoRefAfterMaxReached.SetApartmentState(ApartmentState.STA);
                    thdHostListAutoRefAfterMaxReached.Start();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at AutoLoginEnableAuthentication: " + ex.Message);
            }
        }

       
    }
}
