/*
 * Runs the main window's sign-in sequence for both password and single sign-on (SSO) accounts. It
 * resets the login screen, checks the entered email and password, and works out a saved device ID
 * and proxy credentials. It then calls the viewer's LoginAndDisplayHostList, whose integer result
 * picks the branch that follows. On success it checks the server certificate and writes account
 * and login flags to INI files. It also starts driver installers and background listener threads,
 * fetches and shows the host list and group tree, updates the tray icon, raises up to two status
 * toasts and saves remembered usernames to StoredValues.xml. Negative results become messages in
 * the login or SSO error text, a WebException is read as a JSON error body that picks the message,
 * and most steps sit in their own try/catch so one failure is logged while the rest still run.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Windows.Interop;
using System.Threading;
using System.Reflection;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Input;
using System.Web;
using System.Collections;
using System.ComponentModel;
using System.Windows.Threading;
using System.Web.Script.Serialization;
namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Reads and sets WPF controls directly, so it has to run on the UI thread; only a few
        /// steps go through the Dispatcher. The bSSOLogin flag decides which input box (username or
        /// ssousername) and which error text each step uses. A return inside the outer try still
        /// runs the finally block, which resets the cursor and the suggestion list. Such a return
        /// skips the closing refresh, though, and leaves App.isFreshLogin set to true.
        /// </summary>
        public void StartLogin()
        {
            // Clears the search filter and the no-host flag before any input is checked, so even a
            // rejected attempt starts clean. showRememberMe never changes here and is always
            // passed to the login call as true.
            Searchtext = string.Empty;
            bool showRememberMe = true;
            // Stays true for the whole attempt and is set back to false only after the outer try
            // finishes without returning; the early returns below leave it true.
            App.isFreshLogin = true;
            NoHostForUser = false;

            try
            {
                // Hides the certificate, local proxy and no-host setup messages left over from an
                // earlier attempt. Any exception here is swallowed so the login still goes ahead.
                CertificateErrorMessage.Visibility = Visibility.Collapsed; LocalProxyErrorMessage.Visibility = Visibility.Collapsed; SetupUAccessForNoHost.Visibility = Visibility.Collapsed; SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex) { ex.ToString(); }

            // The wait cursor stays for the whole attempt; the finally block clears the override
            // and the end of the method sets the arrow cursor.
            Mouse.OverrideCursor = Cursors.Wait;
            UsernameIntellisense.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            // Only the form that matches the login mode stays on screen, so an SSO attempt keeps
            // the SSO form and a password attempt keeps the password form.
            if (bSSOLogin)
            {
                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Visible;
            }
            else
            {
                LoginGrid.Visibility = Visibility.Visible;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
            }

            // Resets the one-time access layout: both one-time grids are hidden and the always-on
            // grid spans 3 columns. A successful login with the right flags narrows it to 1 column
            // later.
            OneTimeRPCGrid.Visibility = Visibility.Collapsed;
            ConnectOneTimeRPCGrid.Visibility = Visibility.Collapsed;
            Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            ConfigureNowGrid.Visibility = Visibility.Collapsed;
            SignUpNowGrid.Visibility = Visibility.Visible;
            App.LastReadHostList = string.Empty;
            try
            {
                // Drops hosts still marked as trying to connect and clears
                // updatingConnectionStatus, so connection tracking from an earlier session does
                // not carry over. The viewer component is created once for the window and reused
                // by later logins.
                OldUserLoginText.Visibility = Visibility.Collapsed; OnlineHoststryingConnection.Clear(); updatingConnectionStatus = false;
                if (m_rpcViewer == null)
                    m_rpcViewer = new ObriTo.RPC_Components.RPCViewer(this);
                RPCSuiteLog.WriteLogFile("RPCSuite : Login : Start");

                if (!bSSOLogin)
                {
                    // Writes the trimmed value back into the box, so every later read of
                    // username.Text sees the email without surrounding spaces: the login call, the
                    // INI writes, the display label and the stored usernames. An empty box ends
                    // the attempt here with a prompt, before any network call.
                    if (username.Text != username.Text.Trim())
                        username.Text = username.Text.Trim();
                    if (username.Text.Trim().Length == 0)
                    {
                        username.Focus();
                        LoginErrorText.Text = "Enter your Email address.";
                        LoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        return;
                    }
                    // A password is required only for password logins; in SSO mode this block is
                    // not reached.
                    if (password.Password.Length == 0 && !bSSOLogin)
                    {
                        password.Focus();
                        LoginErrorText.Text = "Enter your password.";
                        LoginErrorText.Visibility = Visibility.Visible;
                        return;
                    }
                }
                else
                {
                    // Same trimming and empty check for the SSO email box; no password is asked
                    // for in this mode.
                    if (ssousername.Text != ssousername.Text.Trim())
                        ssousername.Text = ssousername.Text.Trim();
                    if (ssousername.Text.Trim().Length == 0)
                    {
                        ssousername.Focus();
                        SSOLoginErrorText.Text = "Enter your Email address.";
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        return;
                    }
                }
                // The password box is copied into App.m_LoginPassword in both modes, and that copy
                // is what the login call receives.
                App.m_LoginPassword = password.Password;

                if (m_rpcViewer != null)
                {
                    try
                    {
                        // Runs before the server is contacted, so the tree is cleared even when
                        // the login then fails.
                        ClearHostsInTree();
                        // Created here but used only on the success path, to fetch the full host
                        // list once LoginAndDisplayHostList has returned.
                        ServerCommunicator communictor = new ServerCommunicator(this);

                        // Works out the device identifier in this order: the value already in
                        // MACID, then the "ID" key of "General Settings", then
                        // SetupProductTypeMapping.GetMACAddress. A newly found value is saved, so
                        // later logins read it from the INI instead of looking it up again.
                        if (string.IsNullOrEmpty(MACID))
                        {
                            if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                            {
                                MACID = SetupProductTypeMapping.GetMACAddress(MACID);
                                if (!string.IsNullOrEmpty(MACID))
                                    ini.Write("ID", MACID, "General Settings");
                            }
                            else
                                MACID = ini.Read("ID", "General Settings").Trim();
                        }

                        // Fallback when neither the stored value nor the address lookup gave
                        // anything: a 12-character random string, upper-cased and saved under the
                        // same key. From then on the device keeps that identifier across logins.
                        if (string.IsNullOrEmpty(MACID))
                        {
                            MACID = App.RandomString(12).ToUpper();
                            if (!string.IsNullOrEmpty(MACID))
                                ini.Write("ID", MACID, "General Settings");
                            RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " MACID API failed ..creating 12 digits random number");
                        }

                        RPCSuiteLog.WriteLogFile("ProxyFullListArray 11: ");
                        // LoadPoxyDict runs before the proxy settings are read. Proxy credentials
                        // are read only when proxytype is "1" or "2"; any other value, including a
                        // missing key, sends empty strings to the login call.
                        LoadPoxyDict();
                        string proxyUserValue = string.Empty;
                        string proxyPasswordValue = string.Empty;
                        string proxyType = ini.Read("proxytype", "Proxy Settings");
                        if (proxyType == "1" || proxyType == "2")
                        {
                            proxyUserValue = ini.Read("username", "Proxy Settings");
                            proxyPasswordValue = ini.Read("password", "Proxy Settings");
                        }
                        RPCSuiteLog.WriteLogFile("Proxy : StartLogin : Read Value UserName : " + proxyUserValue);

                        int loginStatus = 0;
                        RPCSuiteLog.WriteLogFile("Application login start");
                        // One blocking call that signs in and fills, through its ref parameters,
                        // the online, in-session and offline lists, the new-account flag and the
                        // current host list. Its return code drives every branch below. Codes 1
                        // and -3 take the success path, while -1, -2 and -4 to -14 each have their
                        // own branch. Any other value, including 0, is reported as an invalid
                        // email or password.
                        loginStatus = m_rpcViewer.LoginAndDisplayHostList(MACID, bSSOLogin ? ssousername.Text : username.Text, App.m_LoginPassword, ref OnlineList, ref InsessionList, ref OfflineList, ref m_isNewAccount, ref m_currentHostList, proxyUserValue, proxyPasswordValue, showRememberMe, bSSOLogin);
                        RPCSuiteLog.WriteLogFile("Application login end");
                        // Becomes true only after the certificate check passes. The check just
                        // after the success block uses it to decide whether unattended access is
                        // switched off.
                        bool connectSuccessfull = false;
                        if (loginStatus == 1 || loginStatus == -3)
                        {
                            // A separate IniFile handle on "RPCSettings.ini". It holds the
                            // desktop-icon username, the SSO flag and the account fields, while
                            // the other settings in this method go through the ini field.
                            IniFile lastSaveFile = new IniFile("RPCSettings.ini");
                            lastSaveFile.Write("Username", username.Text, "DesktopIconClick");
                            // Long emails are shortened for the label. A 25-character address
                            // shows its first 17 characters plus "...", 20 characters in all,
                            // while an address of 20 characters or fewer is shown whole. Both
                            // forms are lower-cased.
                            if (username.Text.Length > 20)
                            {
                                var  usernameSubstring = username.Text.Substring(0, 17);
                                UsernameForDisplayLabel.Text = usernameSubstring.ToLower() + "...";
                            }
                            else
                                UsernameForDisplayLabel.Text = username.Text.ToLower();
                            // The SSO flag goes under a section named after the email of the
                            // chosen mode, with "1" for SSO and "0" for password logins.
                            if (bSSOLogin)
                            {
                                lastSaveFile.Write("SSOLOgin", "1", ssousername.Text);
                            }
                            else
                            {
                                lastSaveFile.Write("SSOLOgin", "0", username.Text);
                            }
                            // The certificate is checked only after a successful login. An
                            // exception during the check leaves certificateValid false, which is
                            // treated the same as a failed check.
                            bool certificateValid = false;
                            try
                            {
                                //For SSL Thumbprint validation, if login is success
                                certificateValid = IsCertificateValid();
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception while validating certificate- IsCertificateValid [" + ex.ToString() + "]");
                            }
                            // On a failed check the error message is shown and logoutFromTray is
                            // called on the dispatcher thread, then the method returns. No further
                            // flags are written, no threads start and the closing refresh is
                            // skipped.
                            if (!certificateValid)
                            {
                                try
                                {
                                    Application.Current?.Dispatcher?.Invoke(() =>
                                    {
                                        CertificateErrorMessage.Visibility = Visibility.Visible; logoutFromTray(null, null);
                                    });
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception while logout from application in case of Certification Authentication failed [" + ex.ToString() + "]");
                                }
                                return;
                            }
                            connectSuccessfull = true;
                            try
                            {
                                // The options menu and the tray's preference item become available
                                // only after the certificate passes; errors here are ignored.
                                optionsToolStripMenuItem.Visibility = Visibility.Visible;
                                if (notifyIcon != null)
                                    notifyIcon.ShowPreferenceMenuItem();
                            }
                            catch (Exception) { }

                            try
                            {
                                CheckForAudioDevice();//Check if audio device avaiable
                            }
                            catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception while checking CheckForAudioDevice - StartLogin [" + ex.ToString() + "]"); }

                            // A trusted-device prompt left open by an earlier -6 result is hidden
                            // once login succeeds.
                            if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                            {//For trusted device, don't show this grid.
                                Trustedwindow_Grid.Visibility = Visibility.Collapsed;
                            }//End

                            //Free Trail not began if the account is Suspended
                            var AccountStatus = lastSaveFile.Read("AccountStatus", "General Settings");
                            // For a suspended account ("S" in AccountStatus) the upgrade grid
                            // replaces both free-trial grids. When PlanType is "paid user",
                            // compared without regard to case, the message and button switch to
                            // reactivation wording.
                            if (AccountStatus == "S")
                            {
                                UpgradeGrid.Visibility = Visibility.Visible;
                                var PlanType = lastSaveFile.Read("PlanType", "General Settings");
                                AccountStatus = lastSaveFile.Read("AccountStatus", "General Settings");
                                if (PlanType.ToLower() == "paid user" && AccountStatus.ToLower() == "s")
                                {
                                    UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
                                    Upgrade.Content = "Reactivate";
                                }
                                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                                FreeTrialGrid.Visibility = Visibility.Collapsed;
                            }

                            /*
                             * When logging into sub users account, ServiceStarted value should be 0 to avoid unattendedaccess issue
                             */
                            if (App.IsSubAdmin|| App.IsSubUser)
                            {
                                lastSaveFile.Write("ServiceStarted", "0", "General Settings");
                                lastSaveFile.Write("ServiceType", "0", "General Settings");
                            }

                        }
                        else
                        {
                            // Any result other than 1 or -3 sets the desktop-icon login flag to
                            // false and re-enables the SSO button so the user can try again.
                            ini.Write("Login", "false", "DesktopIconClick");

                            try
                            {
                                EnableSSOLoginButton();
                            }
                            catch (Exception) { }
                        }

                        // After a failed login, if the saved ServiceType is "2" or "3" and
                        // ServiceStarted is "1", unattended access is turned off. The setup flag
                        // is also cleared and the setup button text is reset to resource ID17.
                        if (!connectSuccessfull)
                        {
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                            {
                                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                {
                                    DisableUnAttendedAccess(true, true);
                                    m_isUAccessSetup = false;
                                    SetupUAccessContent = Properties.Resources.ID17;
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                            }
                        }


                        if (loginStatus == 1 || loginStatus == -3)
                        {
                            // Both version checks are called before App.IsWindows10orAbove and
                            // App.IsWindows7orAbove are read below.
                            IsWindows7andAbove();
                            IsWindows10andAbove();

                            if (App.IsWindows10orAbove)
                            {
                                //Do Download BHS drivers and then do driver installation

                                try
                                {
                                    // Each background job below follows the same pattern: a thread
                                    // still running in the field is aborted, then a new STA thread
                                    // replaces it. A repeated login therefore leaves one running
                                    // copy per field. Errors while starting are logged and the
                                    // login carries on.
                                    if (BHSThread != null && BHSThread.IsAlive)
                                        BHSThread.Abort();
                                    BHSThread = new Thread(DoWork);
                                    BHSThread.SetApartmentState(ApartmentState.STA);
                                    BHSThread.Start();
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("exception while StartLogin - DoWork [" + ex.ToString() + "]");
                                }
                            }
                            if (App.IsWindows7orAbove)
                            {
                                //Do Download PrinterDrivers and then do driver installation
                                try
                                {
                                    if (PrinterInstallThread != null && PrinterInstallThread.IsAlive)
                                        PrinterInstallThread.Abort();

                                    PrinterInstallThread = new Thread(DoPrintDriverWork);
                                    PrinterInstallThread.SetApartmentState(ApartmentState.STA);
                                    PrinterInstallThread.Start();
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("exception while StartLogin - DoWork [" + ex.ToString() + "]");
                                }
                            }

                            // Login is set to "true" and RememberAutoLogin to "0" before the
                            // username is saved. The Login flag is read back just below to decide
                            // on the auto-login authentication thread.
                            ini.Write("Login", "true", "DesktopIconClick");

                            //This will let the app to save state for Installation Monitor for unattended[For first time login].
                            ini.Write("RememberAutoLogin", "0", "General Settings");
                            ViewerLoggedIn = true;
                            // Username gets the trimmed email of whichever mode was used. The INI
                            // gets the box text as it stands, which the checks at the top have
                            // already trimmed.
                            if (!bSSOLogin)
                            {
                                ini.Write("Username", username.Text, "DesktopIconClick");
                                Username = username.Text.Trim();
                            }
                            else
                            {
                                ini.Write("Username", ssousername.Text, "DesktopIconClick");
                                Username = ssousername.Text.Trim();
                            }

                            // The auto-login authentication thread starts only when every
                            // condition holds: the flag is "true", ServiceType is "2" or "3",
                            // ServiceStarted is "1", PlanType is exactly "Free User" and
                            // App.LAccountType() returns "1".
                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    //Auto Login Enable Authentication
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                                    {
                                        Thread autologinEnableAuthentication = new Thread(AutoLoginEnableAuthentication);
                                        autologinEnableAuthentication.SetApartmentState(ApartmentState.STA);
                                        autologinEnableAuthentication.Start();
                                    }
                                }
                            }
                            connectSuccessfull = true;

                            try
                            {
                                RPCSuiteLog.WriteLogFile("calling - GetFreeTrailDays Thread");
                                // Free-trial days and user type are fetched on their own STA
                                // threads. Nothing waits for them, so the rest of the login runs
                                // alongside.
                                Thread GetFreeTrailDaysThread = new Thread(GetFreeTrailDays);
                                if (GetFreeTrailDaysThread != null)
                                {
                                    GetFreeTrailDaysThread.SetApartmentState(ApartmentState.STA);
                                    GetFreeTrailDaysThread.Start();
                                }
                            }
                            catch (Exception ex) { RPCSuiteLog.WriteLogFile("exception while StartLogin - GetFreeTrailDays [" + ex.ToString() + "]"); }
                            try
                            {
                                RPCSuiteLog.WriteLogFile("calling - GetUserType Thread");
                                Thread GetUserTypeThread = new Thread(GetUserType);
                                if (GetUserTypeThread != null)
                                {
                                    GetUserTypeThread.SetApartmentState(ApartmentState.STA);
                                    GetUserTypeThread.Start();
                                }
                            }
                            catch (Exception ex)
                            { RPCSuiteLog.WriteLogFile("exception while StartLogin - GetUserType [" + ex.ToString() + "]"); }
                            try
                            {
                                ini.Write("List", "0", "General Settings");//Making "online" as default tab.
                            }
                            catch (Exception)
                            {
                                RPCSuiteLog.WriteLogFile("Unable to Set \"online\" as default tab.");
                            }

                            // Users and super admins see the configure prompt, unless ServiceType
                            // is "2" or "3" with ServiceStarted "1", in which case both the
                            // configure and sign-up prompts are hidden. Other roles never see the
                            // configure prompt and get the free-trial grid instead.
                            if (App.IsUser || App.IsSuperAdmin)
                            {
                                ConfigureNowGrid.Visibility = Visibility.Visible;
                                //If Service Started, then the host app needs to be installed//
                                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                {
                                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                    SignUpNowGrid.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid12");
                                SignUpNowGrid.Visibility = Visibility.Collapsed;
                                this.GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                            }
                            // PopulateAndDisplayHostList fills ChangeDictionary; its keys are
                            // later shown as host names and its values as status text in toasts.
                            // The three strings receive the access token, the raw response and the
                            // online status from GetHostList.
                            Dictionary<string, string> ChangeDictionary = new Dictionary<string, string>();
                            string acessToken = "";
                            string strFullRespone = "";
                            string onlineStatus = "";
                            string viewerAT = ini.Read("ViewerAT", "AT");

                            try
                            {
                                // GetHostList gets the saved "ViewerAT" token, the email of the
                                // current mode and the password box. If it throws, the error is
                                // logged and the host list is still built from whatever the
                                // strings hold.
                                if (!bSSOLogin)
                                    communictor.GetHostList(viewerAT, username.Text, password.Password, ref acessToken, ref strFullRespone, ref onlineStatus);
                                else
                                    communictor.GetHostList(viewerAT, ssousername.Text, password.Password, ref acessToken, ref strFullRespone, ref onlineStatus);
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ GetHostList [" + ex.ToString() + "]");
                            }
                            bool isHostAvailable = false;
                            try
                            {
                                // Builds the online, in-session, offline and complete host lists
                                // from the raw response. It also reports whether any host exists,
                                // which hosts changed state, and whether this computer is online
                                // or in a session.
                                m_rpcViewer.PopulateAndDisplayHostList(strFullRespone, ref OnlineList, ref InsessionList, ref OfflineList, ref CompleteHostList, onlineStatus, ref isHostAvailable, ref ChangeDictionary, ref bSelfCompterOnline, ref bSelfComputerInsession);
                            }
                            catch (Exception ex)
                            { RPCSuiteLog.WriteLogFile("Exception @ PopulateAndDisplayHostList [" + ex.ToString() + "]"); }
                            RPCSuiteLog.WriteLogFile("5");
                            // The websocket refresh, token check, proxy ping and event listener
                            // threads start unless ServiceType is "2" or "3" and ServiceStarted is
                            // "1". In that case none of the threads in this block start here.
                            if ((!(ini.Read("ServiceType", "General Settings").Trim() == "2") && !(ini.Read("ServiceType", "General Settings").Trim() == "3")) || !(ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
                            {
                                if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                                    SuiteWebsocketForRefreshThread.Abort();

                                SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                                SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                                SuiteWebsocketForRefreshThread.Start();

                                if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                                    AccessTokenCheckThread.Abort();

                                AccessTokenCheckThread = new Thread(CheckIfATValidThread);
                                AccessTokenCheckThread.SetApartmentState(ApartmentState.STA);
                                AccessTokenCheckThread.Start();

                                if (SuitePingThread != null && SuitePingThread.IsAlive)
                                    SuitePingThread.Abort();

                                SuitePingThread = new Thread(StartPingForProxies);
                                SuitePingThread.SetApartmentState(ApartmentState.STA);
                                SuitePingThread.Start();

                                if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
                                    RenameEmailEventthread.Abort();

                                RenameEmailEventthread = new Thread(RenameMailEvent);
                                RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
                                RenameEmailEventthread.Start();

                                if (RemoveEmailEventthread != null && RemoveEmailEventthread.IsAlive)
                                    RemoveEmailEventthread.Abort();

                                RemoveEmailEventthread = new Thread(RemoveMailEvent);
                                RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
                                RemoveEmailEventthread.Start();

                                if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                                    RemoveHostReceiveEventthread.Abort();

                                RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
                                RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                                RemoveHostReceiveEventthread.Start();

                                // Personal key change events are watched only for super admins,
                                // and the three group events only for roles other than App.IsUser.
                                if (App.IsSuperAdmin)
                                {
                                    if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                                        ChangePersonalKeyEventThread.Abort();
                                    ChangePersonalKeyEventThread = new Thread(WaitForPersonalKeyChangeEvent);
                                    ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                                    ChangePersonalKeyEventThread.Start();
                                }

                                if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                                    EndSessionReceiveEventthread.Abort();

                                EndSessionReceiveEventthread = new Thread(EndSessionReceiveEvent);
                                EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                                EndSessionReceiveEventthread.Start();

                                if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                                    RenameReceiveEventthread.Abort();

                                RenameReceiveEventthread = new Thread(RenameHostReceiveEvent);
                                RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                                RenameReceiveEventthread.Start();

                                //Start group websocket events
                                if (!App.IsUser)
                                {
                                    if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                                        DeleteGroupEventThread.Abort();

                                    DeleteGroupEventThread = new Thread(DeleteGroupBroadcastEvent);
                                    DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                                    DeleteGroupEventThread.Start();

                                    if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                                        AddGroupEventThread.Abort();

                                    AddGroupEventThread = new Thread(AddGroupBroadcastEvent);
                                    AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                                    AddGroupEventThread.Start();

                                    if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                                        RenameGroupEventThread.Abort();

                                    RenameGroupEventThread = new Thread(RenameGroupBroadcastEvent);
                                    RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                                    RenameGroupEventThread.Start();
                                    //End group websocket events
                                }


                                // The send-message listener starts for every role that reaches
                                // this block.
                                if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                                    SendMessageToHostEventthread.Abort();

                                SendMessageToHostEventthread = new Thread(SendMessageToHostEvent);
                                SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                                SendMessageToHostEventthread.Start();
                            }
                            try
                            {
                                // The account status listener starts on every successful login,
                                // whatever the service settings, and sits outside the block above.
                                if (AccountStatusChangeEventThread != null && AccountStatusChangeEventThread.IsAlive)
                                    AccountStatusChangeEventThread.Abort();
                                AccountStatusChangeEventThread = new Thread(WaitForAccountStatusChangeEvent);
                                AccountStatusChangeEventThread.SetApartmentState(ApartmentState.STA);
                                AccountStatusChangeEventThread.Start();
                            }
                            catch (Exception ex) { RPCSuiteLog.WriteLogFile("exception while Login - AccountStatusChangeEventThread [" + ex.ToString() + "]"); }


                            RefreshIcon.Visibility = Visibility.Collapsed;
                            // Password logins keep both the email and the password in the viewer
                            // fields; SSO logins keep only the email.
                            if (!bSSOLogin)
                            {
                                m_viewerUsername = username.Text;
                                m_viewerPassword = password.Password;
                            }
                            else
                            {
                                m_viewerUsername = ssousername.Text;
                            }
                            // The host tree is built only after the lists have been filled, and
                            // the list title is set to the always-on view.
                            InitHostTree();
                            CompleteListCheck();
                            SelectedListName.Text = "Always-ON Remote Access";
                            // The tray icon state follows the saved service settings. With
                            // ServiceType "2" or "3" and ServiceStarted "1", state 2 is shown when
                            // InSession is "1" and state 1 otherwise. Without those settings,
                            // state 0 is shown when App.ProductName matches the checked name and
                            // state 1 for any other name. If an update throws, the tray is
                            // launched again, and only the in-session branch repeats the update
                            // after that.
                            if (notifyIcon != null)
                            {
                                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                {
                                    this.GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                                    if (ini.Read("InSession", "General Settings") == "1")
                                    {
                                        try
                                        {
                                            notifyIcon.UpdateNotifyIcon(2);
                                        }
                                        catch (Exception)
                                        {
                                            LaunchNotifyIconForTray(this);
                                            notifyIcon.UpdateNotifyIcon(2);
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            notifyIcon.UpdateNotifyIcon(1);
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception while launching Tray - StartLogin -1 [" + ex.ToString() + "]");
                                            LaunchNotifyIconForTray(this);
                                        }
                                    }
                                }
                                else if ("RemotePC" == App.ProductName)
                                {
                                    try
                                    {
                                        notifyIcon.UpdateNotifyIcon(0);
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception while launching Tray - StartLogin -2 [" + ex.ToString() + "]");
                                        LaunchNotifyIconForTray(this);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        notifyIcon.UpdateNotifyIcon(1);
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception while launching Tray - StartLogin 3 [" + ex.ToString() + "]");
                                        LaunchNotifyIconForTray(this);
                                    }
                                }

                            }
                            // Toasts are raised only when something changed and "Notify" is "1".
                            // At most two entries are used: i goes up before the check, so the
                            // third entry makes i > 2 and ends the loop.
                            if (ChangeDictionary.Count > 0 && ini.Read("Notify", "General Settings") == "1")
                            {
                                ChangeListQueue.Clear();
                                int i = 0;
                                foreach (KeyValuePair<string, string> item in ChangeDictionary)
                                {
                                    i++;
                                    if (i > 2)
                                        break;
                                    string hostName = string.Empty;
                                    // Host names longer than 10 characters are cut to 9 plus
                                    // "...". For example, "WorkstationA1" (13 characters) becomes
                                    // "Workstati...", and the queued text reads "Workstati... is "
                                    // followed by the dictionary value.
                                    if (item.Key.Length > 10)
                                    {
                                        hostName = item.Key.Substring(0, 9) + "...";
                                    }
                                    else
                                    {
                                        hostName = item.Key;
                                    }
                                    String txtOnlineOrOffline = hostName + " is " + item.Value;
                                    ChangeListQueue.Enqueue(txtOnlineOrOffline);
                                }

                                // Each message gets its own thread, which shows a toast through
                                // the dispatcher, waits 5000 ms off the UI thread, then closes it
                                // through the dispatcher. msg is declared inside the loop, so each
                                // lambda keeps its own message and the toasts appear at about the
                                // same time.
                                while (ChangeListQueue.Count > 0)
                                {
                                    string msg = ChangeListQueue.Dequeue();
                                    new Thread(() =>
                                    {
                                        ToastPopUp_New popUp = null;
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                                        {
                                            popUp = new ToastPopUp_New("", msg, NotificationType.Information, true, false);
                                            popUp.Show();
                                        });
                                        Thread.Sleep(5000);
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                                        {
                                            popUp.Close();
                                            popUp = null;
                                        });
                                    }).Start();
                                }
                                // A 10 ms pause on the calling thread once the toast threads have
                                // started; the toasts themselves do not depend on it.
                                Thread.Sleep(10);
                            }

                            try
                            {
                                // Adds the trimmed email to the remembered list only if it is not
                                // already there, so the list holds no duplicates. The whole list
                                // and the stored session IDs are then written to StoredValues.xml
                                // under App.dataPath. The file has a Data root with SessionIDs and
                                // Usernames children and replaces any earlier file.
                                if (!bSSOLogin)
                                {
                                    if (!StoredUsernameCompleteList.Contains(username.Text.Trim()))
                                        StoredUsernameCompleteList.Add(username.Text.Trim());
                                }
                                else
                                    if (!StoredUsernameCompleteList.Contains(ssousername.Text.Trim()))
                                    StoredUsernameCompleteList.Add(ssousername.Text.Trim());

                                string xmlPath = AppDomain.CurrentDomain.BaseDirectory;
                                xmlPath = App.dataPath;
                                XElement xmlElements =
                                new XElement("Data",
                                    new XElement("SessionIDs",
                                        from emp in StoredSessionIDCompleteList
                                        select new XElement("sessionID", emp)));
                                xmlElements.Add(
                                new XElement("Usernames",
                                        from emp in StoredUsernameCompleteList
                                        select new XElement("Username", emp)));
                                xmlElements.Save(xmlPath + "StoredValues.xml");
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ StartLogin [" + ex.ToString() + "]");
                            }

                            LoggedInLabel.Visibility = Visibility.Visible;
                            LoginLabel.Visibility = Visibility.Collapsed;
                            UsernameIntellisense.Visibility = Visibility.Collapsed;
                            LogoutMenu.Visibility = Visibility.Visible;
                            RPCSuiteLog.WriteLogFile("RPCSuite : Login : Success");
                            // Roles other than user and sub-user get the add-group control and the
                            // combined header. A sub-user gets a different icon margin, and a
                            // plain user keeps the current one.
                            if (!App.IsUser && !App.IsSubUser)
                            {
                                AddGroupIcon.Visibility = Visibility.Visible; TBLine.Visibility = Visibility.Visible; AllComputerList.Header = "All Computers / Groups"; ExpandCollapseIcon.Margin = new Thickness(415, -3, 0, 11);
                            }
                            else
                            {
                                AddGroupIcon.Visibility = Visibility.Collapsed; TBLine.Visibility = Visibility.Collapsed; AllComputerList.Header = "All Computers";
                                if (App.IsSubUser)
                                    ExpandCollapseIcon.Margin = new Thickness(360, -3, 0, 11);
                            }
                            if (bSSOLogin)
                                EnableSSOLoginButton();
                        }
                        else if (loginStatus == -1)
                        {
                            // For -1 the message goes into the password form's error text in both
                            // modes, and into the SSO error text as well when SSO was used.
                            LoginErrorText.Text = "Make sure you are connected to the internet";
                            LoginErrorText.Visibility = Visibility.Visible; RPCSuiteLog.WriteLogFile("No Internet Connection");
                            if (bSSOLogin)
                            {
                                EnableSSOLoginButton(); SSOLoginErrorText.Text = "Make sure you are connected to the internet";
                                SSOLoginErrorText.Visibility = Visibility.Visible;
                            }
                        }
                        else if (loginStatus == -2)
                        {
                            LoginErrorText.Text = "Please download an older version of RemotePC for using this account."; LoginErrorText.Visibility = Visibility.Visible; if (bSSOLogin) { EnableSSOLoginButton(); SSOLoginErrorText.Text = "Please download an older version of RemotePC for using this account."; SSOLoginErrorText.Visibility = Visibility.Visible; }; RPCSuiteLog.WriteLogFile("Please download an older version of RemotePC for using this account.");
                        }
                        else if (loginStatus == -5)
                        {
                            // -5 clears the normal error text and shows the old-account notice
                            // instead.
                            LoginErrorText.Text = ""; LoginErrorText.Visibility = Visibility.Collapsed; OldUserLoginText.Visibility = Visibility.Visible; RPCSuiteLog.WriteLogFile("Old User Account");// (Error Code : -5)
                        }
                        else if (loginStatus == -6)
                        {
                            RPCSuiteLog.WriteLogFile("User enabled trusted device option : Showing trusted window");
                            // -6 shows the trusted-device prompt. The 10000 ms (10 second) timer
                            // is created and started only the first time, so a repeated -6 does
                            // not attach TrustedDeviceUIPrompt twice.
                            Trustedwindow_Grid.Visibility = Visibility.Visible;
                            SignUpNowGrid.Visibility = Visibility.Collapsed;

                            if (timerTrusted == null)
                            {
                                timerTrusted = new System.Windows.Threading.DispatcherTimer();
                                timerTrusted.Interval = TimeSpan.FromMilliseconds(10000);
                                timerTrusted.IsEnabled = true;
                                timerTrusted.Tick += TrustedDeviceUIPrompt;
                            }
                        }
                        else if (loginStatus == -7)
                        {
                            //2Factor authentication closed
                            RPCSuiteLog.WriteLogFile("2FA : 2Factor authentication popup win closed.");
                        }
                        else if (loginStatus == -8)
                        {
                            //2Factor authentication
                            try
                            {
                                // -8 opens a modal "Two-step Verification" dialog. ShowDialog
                                // blocks this method until the dialog closes, after which the
                                // reference is dropped.
                                MonitorMsg = new MultipleMonitorMsg("Two-step Verification");
                                MonitorMsg.ShowDialog();
                                if (MonitorMsg != null) { MonitorMsg = null; }
                            }
                            catch (Exception)
                            {
                                RPCSuiteLog.WriteLogFile("Exception : 2FA sub user window.");
                            }
                            RPCSuiteLog.WriteLogFile("2FA : 2Factor authentication call for sub user.");
                        }
                        else if (loginStatus == -9)
                        {
                            //2Factor authentication
                            LoginErrorText.Text = "Preference for two-step verification has been updated for this account"; LoginErrorText.Visibility = Visibility.Visible; if (bSSOLogin) { EnableSSOLoginButton(); SSOLoginErrorText.Text = "Preference for two-step verification has been updated for this account."; SSOLoginErrorText.Visibility = Visibility.Visible; }; RPCSuiteLog.WriteLogFile("2FA : Retun result : 2FA Status has been changed");
                        }
                        else if (loginStatus == -10)
                        {
                            LoginErrorText.Text = "Your Account has been cancelled"; LoginErrorText.Visibility = Visibility.Visible; if (bSSOLogin) { EnableSSOLoginButton(); SSOLoginErrorText.Text = "Your Account has been cancelled"; SSOLoginErrorText.Visibility = Visibility.Visible; }; RPCSuiteLog.WriteLogFile("2FA : Suite Login : Account cancelled.");
                        }
                        else if (loginStatus == -11)
                        {
                            // -11 resets the Login flag and clears the password and the current
                            // mode's email box so the user starts over. The message shown depends
                            // on the mode.
                            ini.Write("Login", "false", "DesktopIconClick");
                            password.Password = "";
                            if (bSSOLogin) { EnableSSOLoginButton(); SSOLoginErrorText.Text = "Single Sign-On session has expired. Try again."; SSOLoginErrorText.Visibility = Visibility.Visible; ssousername.Text = ""; ssousername.Focus(); }
                            else { LoginErrorText.Text = "Unable to connect to RemotePC server. Try again."; LoginErrorText.Visibility = Visibility.Visible; username.Text = ""; username.Focus(); }
                            RPCSuiteLog.WriteLogFile("2FA : No Internet connection : WebExceptionStatus.Timeout.");
                        }

                        else if (loginStatus == -12)
                        {
                            // -12 is reported only in the SSO form.
                            EnableSSOLoginButton();
                            SSOLoginErrorText.Text = "Your account is not Single Sign-On enabled. Sign in to non-SSO account or contact admin to enable Single Sign-On.";
                            SSOLoginErrorText.Visibility = Visibility.Visible;
                            RPCSuiteLog.WriteLogFile("Your account is not Single Sign-On enabled. Sign in to non-SSO account or contact admin to enable Single Sign-On.");
                        }
                        else if (loginStatus == -13)
                        {
                            RPCSuiteLog.WriteLogFile("2FA : 2Factor authentication was disabled.");
                            LoginErrorText.Visibility = Visibility.Visible; LoginErrorText.Text = "Two-step verification has been disabled for this account. Try logging in again."; if (bSSOLogin) { EnableSSOLoginButton(); SSOLoginErrorText.Text = "Two-step verification has been disabled for this account. Try logging in again."; SSOLoginErrorText.Visibility = Visibility.Visible; }
                        }
                        else if (loginStatus == -14)
                        {
                            RPCSuiteLog.WriteLogFile("parent account free trail expired");
                            LoginErrorText.Visibility = Visibility.Visible; LoginErrorText.Text = "Parent account free trial expired."; if (bSSOLogin) { EnableSSOLoginButton(); SSOLoginErrorText.Text = "Parent account free trial expired."; SSOLoginErrorText.Visibility = Visibility.Visible; }
                        }
                        else if (loginStatus == -4)
                        {
                            // -4 writes the same invalid-email message into both error texts and
                            // shows both.
                            EnableSSOLoginButton();
                            LoginErrorText.Text = SSOLoginErrorText.Text = "Invalid email address"; LoginErrorText.Visibility = Visibility.Visible; SSOLoginErrorText.Visibility = Visibility.Visible; RPCSuiteLog.WriteLogFile("Invalid Email");
                        }
                        else
                        {
                            // Any status not matched above, including 0, ends up here.
                            LoginErrorText.Text = "Invalid email address or password"; LoginErrorText.Visibility = Visibility.Visible; RPCSuiteLog.WriteLogFile("Invalid Email or password");
                        }

                        // Only status 1 builds the group view and the one-time access layout; -3
                        // went through the success steps above but skips this block.
                        if (loginStatus == 1)
                        {
                            if (!App.IsUser)
                            {
                                ExpandCollapseIcon.Visibility = Visibility.Visible; RefreshIcon.Margin = new Thickness(0, 0, 50, 12);
                            }
                            else
                            {
                                ExpandCollapseIcon.Visibility = Visibility.Collapsed; RefreshIcon.Margin = new Thickness(0, 0, 20, 12);
                            }
                            // When CanAccessGroups is false, lstGroupNameID keeps its earlier
                            // value and getGroups2 builds the tree from it. The result becomes the
                            // ItemsSource of the group list view.
                            if (CanAccessGroups())
                                lstGroupNameID = FetchGroupsWithHostList(Username);
                            Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, "", "");
                            GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                            CheckForExpandTreeViewItem("");
                            ShowUIView("0");
                            GroupHostListView.Items.Refresh();
                            // A 50 ms pause on the calling thread after the list refresh.
                            System.Threading.Thread.Sleep(50);

                            // The ecom flag comes from an INI section named after the trimmed
                            // email, while AccountStatus comes from "General Settings".
                            string POIFlag = ini.Read("ecomflag", username.Text.Trim());
                            string AccountStatus = ini.Read("AccountStatus", "General Settings");
                            RPCSuiteLog.WriteLogFile("RPCSuite : Login : ecomflag [" + username.Text.Trim() + "]" + POIFlag + "]");

                            // One-time access grids are shown only when App.ProductName matches
                            // the checked name and the login form is hidden. They appear for flag
                            // "Y", or for flag "S" together with AccountStatus "Y". When they
                            // appear, the always-on grid shrinks to span 1 column.
                            if ("RemotePC" == App.ProductName)
                            {
                                if (POIFlag == "Y" && LoginGrid.Visibility == System.Windows.Visibility.Collapsed)
                                {
                                    if ("RemotePC" == App.ProductName)
                                    {
                                        this.Dispatcher.Invoke((Action)(() =>
                                        {
                                            OneTimeRPCGrid.Visibility = Visibility.Visible;
                                            ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 1);
                                        }));
                                    }
                                    else if ("RPCViewer" == App.ProductName)
                                    {
                                        this.Dispatcher.Invoke((Action)(() =>
                                        {
                                            OneTimeRPCGrid.Visibility = Visibility.Collapsed;
                                            ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                                        }));
                                    }
                                }
                                else if (POIFlag == "S" && AccountStatus == "Y" && LoginGrid.Visibility == System.Windows.Visibility.Collapsed)
                                {
                                    if ("RemotePC" == App.ProductName)
                                    {
                                        OneTimeRPCGrid.Visibility = Visibility.Visible;
                                        ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                                        Grid.SetColumnSpan(AlwaysOnRPCGrid, 1);
                                    }
                                    else if ("RPCViewer" == App.ProductName)
                                    {
                                        OneTimeRPCGrid.Visibility = Visibility.Collapsed;
                                        ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                                        Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                                    }
                                }
                            }
                        }
                    }
                    catch (WebException ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ Start Login  " + ex.ToString());
                        try
                        {
                            // Reads the server's error body from the exception's response. When
                            // the WebException has no response, ex.Response is null and reading it
                            // throws, so the handler below shows the connection-failure message.
                            using (Stream stream = ex.Response.GetResponseStream())
                            using (StreamReader sRead = new StreamReader(stream))
                            {
                                string ErrorResponse = string.Empty;
                                string errorDescription = string.Empty;
                                try
                                {
                                    // Expects a JSON object with a "status" field. When that field
                                    // is present, the body is parsed again into RootObject and the
                                    // first error's description is taken. If parsing fails, both
                                    // strings stay empty and the switch falls to its default
                                    // message.
                                    string responseFromServer = sRead.ReadToEnd();
                                    JavaScriptSerializer json_serializer = new JavaScriptSerializer();

                                    json_serializer.MaxJsonLength = Int32.MaxValue;
                                    // Raising MaxJsonLength stops JavaScriptSerializer from
                                    // rejecting a long body under its default size limit.
                                    Dictionary<string, object> json_collection = (Dictionary<string, object>)(json_serializer.DeserializeObject(responseFromServer) as ICollection);
                                    object objErrorDescribe = new object();
                                    if (json_collection.TryGetValue("status", out objErrorDescribe))
                                    {
                                        ErrorResponse = objErrorDescribe.ToString();
                                        RootObject errorResponseObject = json_serializer.Deserialize<RootObject>(responseFromServer);
                                        errorDescription = errorResponseObject.errors.FirstOrDefault()?.description;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    RPCSuiteLog.WriteLogFile("2FA : Exception at WebException(Suite) " + ex1);
                                }

                                // The status is matched without regard to case against four
                                // values, and each one picks a message, often based on the
                                // description text. For example, status "Forbidden" with
                                // description "Invalid login attempts" shows the too-many-attempts
                                // message.
                                switch (ErrorResponse.ToLower())
                                {
                                    case "forbidden":
                                        if (String.Equals(errorDescription, "Invalid login attempts"))
                                            PrintErrorMessage(errorDescription, "Too many failed attempts. Try again after a minute.");
                                        else
                                            PrintErrorMessage(errorDescription, "Invalid email address or password");
                                        break;
                                    // Unauthorized descriptions are compared exactly, except the
                                    // cancelled-user checks, which lower-case the description
                                    // first. An unmatched description shows the invalid-email
                                    // message for SSO and the invalid email-or-password message
                                    // otherwise. The 2FA status change case only writes a log
                                    // line.
                                    case "unauthorized":
                                        if (errorDescription.Contains("Parent account free triall expired") || errorDescription == "Parent account free trail expired" || errorDescription == "Parent account free trail expired")
                                        {
                                            PrintErrorMessage(errorDescription, "Parent account free trial expired");
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Parent account free trial expired");
                                        }
                                        else if (errorDescription == "2FA Status has been changed.")
                                            RPCSuiteLog.WriteLogFile("^^^Account info : 2FA Status has been changed");
                                        else if (errorDescription.ToLower() == "canceled user" || errorDescription.ToLower() == "error: cancelled user")
                                        {
                                            PrintErrorMessage(errorDescription, "Your Account has been cancelled");
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Your Account has been cancelled");
                                        }
                                        else if (errorDescription == "Invalid username or password")
                                        {
                                            PrintErrorMessage(errorDescription, "Invalid email address or password");
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Invalid email address or password");
                                        }
                                        else if (errorDescription == "Invalid token")
                                        {
                                            PrintErrorMessage(errorDescription, "Invalid email address");
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Invalid token : Invalid email address");
                                        }
                                        else if (errorDescription == "Parent account suspended")
                                        {
                                            PrintErrorMessage(errorDescription, "Parent account suspended");
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Parent account suspended");
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + errorDescription);
                                            if (bSSOLogin)
                                                PrintErrorMessage(errorDescription, "Invalid email address");
                                            else
                                                PrintErrorMessage(errorDescription, "Invalid email address or password");
                                        }
                                        break;
                                    // For a bad request, an SSO user on the password form is told
                                    // to use SSO sign-in. The two contact-admin descriptions share
                                    // one message.
                                    case "bad_request":
                                        if (errorDescription == "SSO_USER")
                                        {
                                            PrintErrorMessage(errorDescription, "Your account is Single Sign-On enabled. Sign in to SSO account");
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Your account is Single Sign-On enabled. Sign in to SSO account");
                                        }
                                        else if (errorDescription.ToLower() == "an error occured during authentiction. enter valid credentials.")
                                        {
                                            PrintErrorMessage(errorDescription, "Invalid email address");
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + errorDescription);
                                        }
                                        else if (errorDescription.ToLower() == "could not login. contact admin for assistance.")
                                        {
                                            PrintErrorMessage(errorDescription, "Login could not be completed. Contact admin for assistance.");
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + errorDescription);
                                        }
                                        else if (errorDescription.ToLower() == "saml authentication has failed. contact admin for assistance.")
                                        {
                                            PrintErrorMessage(errorDescription, "Login could not be completed. Contact admin for assistance.");
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + errorDescription);
                                        }
                                        else
                                        {
                                            PrintErrorMessage(errorDescription, "Invalid email address or password");
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Invalid email address or password");
                                        }
                                        break;
                                    case "internal_server_error":
                                        PrintErrorMessage(errorDescription, "An error occurred while generating passcode. Try again later.");
                                        RPCSuiteLog.WriteLogFile("^^^Account info : An error occurred while generating passcode. Try again later");
                                        break;
                                    default:
                                        PrintErrorMessage(errorDescription, "An error occurred. Try again.");
                                        RPCSuiteLog.WriteLogFile("^^^Account info : An error occurred. Try again");
                                        break;
                                }
                            }
                            // The SSO button is re-enabled after any error body that could be
                            // read.
                            EnableSSOLoginButton();

                        }
                        catch (Exception ex1)
                        {
                            // Reached when the error body cannot be read. The login flag is reset,
                            // the password and the current email box are cleared, the arrow cursor
                            // is set, and the method returns without the closing refresh.
                            ini.Write("Login", "false", "DesktopIconClick");
                            password.Password = "";
                            if (!bSSOLogin)
                            {
                                username.Text = "";
                                username.Focus();
                            }
                            else
                            {
                                ssousername.Text = "";
                                ssousername.Focus();
                                SSOLoginErrorText.Visibility = Visibility.Visible;
                                SSOLoginErrorText.Text = "The Single Sign-On has expired. Try again";

                            }
                            GeneralRefreshForXaml();
                            RPCSuiteLog.WriteLogFile("RPCSuite : WebException inner : Login : Failed : Due to Timeout [" + ex1.ToString() + "]");
                            LoginErrorText.Visibility = Visibility.Visible;
                            LoginErrorText.Text = "Unable to connect to RemotePC server. Try again.";
                            Mouse.OverrideCursor = Cursors.Arrow;
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other exception from the login steps gets the same reset: login flag
                        // false, password and email cleared, the connection-failure message shown,
                        // and an early return.
                        Mouse.OverrideCursor = Cursors.Arrow;
                        ini.Write("Login", "false", "DesktopIconClick");
                        password.Password = "";
                        if (!bSSOLogin)
                        {
                            username.Text = "";
                            username.Focus();
                        }
                        else
                        {
                            ssousername.Text = "";
                            ssousername.Focus();
                        }
                        GeneralRefreshForXaml();
                        RPCSuiteLog.WriteLogFile("RPCSuite: WebException Outer : Login: Failed : Due to Timeout[" + ex.ToString() + "]");
                        LoginErrorText.Visibility = Visibility.Visible;
                        LoginErrorText.Text = "Unable to connect to RemotePC server. Try again.";
                        return;
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions not caught above, such as from the input checks or the viewer
                // constructor, are only logged.
                RPCSuiteLog.WriteLogFile("ERROR in Start Login : " + ex.ToString());
            }
            finally
            {
                // Runs on every exit, early returns included; clearing the override here brings
                // back the default cursor when a return skips the lines after the try.
                UsernameIntellisense.Visibility = Visibility.Collapsed;//Hide Intellisense Grid.
                Mouse.OverrideCursor = null;
            }

            // Reached whenever the try finishes without returning, whatever the status code was.
            // It refreshes the window, sets the arrow cursor and ends the fresh-login state.
            GeneralRefreshForXaml();
            Mouse.OverrideCursor = Cursors.Arrow;
            App.isFreshLogin = false;
            // When user is login fresh, window should bring to top most
            // else after clicking on install, window will placed to back or in the tray window.
            // Make root level object to be top most and resume. So that Window will be foreground.
            try
            {
                // The Topmost toggle runs only after a fresh install or an SSO login; in every
                // other case only a log line is written.
                if (App.bFreshInstall|| bSSOLogin)
                {
                    Topmost = true;
                    Topmost = false;
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("^^^Fresh Installation - Not HWND_TOPMOST ");
                }
            }
            catch (Exception) { }
        }
    }
}
