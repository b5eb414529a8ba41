/*
 * Moves the main window into its logged-in state and launches remote viewer sessions for listed
 * computers. SimulateLoggedIn records the login in the ini store, derives the user's role from
 * per-username ini flags, fetches and populates the host lists, and may start a set of STA
 * listener threads before switching the grids and tray icon to the logged-in view.
 * ConnectToSelectedHost passes a chosen list item to ConnectToHost. ConnectToHost picks a
 * connection mode from the public IPs, base64-encodes each field with EncryptPasswords, and starts
 * a separate viewer process with the fields as one space-separated argument string, keeping that
 * process id per host name. CheckIfATValidThread keeps refreshing the access token for as long as
 * the ini Login flag reads "true", while MainScreen_Closing, CloseConnection and UpgradeRemotePC
 * handle window close, session end and upgrade requests.
 */
using Microsoft.Win32;
using ObriTo;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace ObriTo
{
    public partial class RemotePCSuit : Window
    {
        /// <summary>
        /// Builds the logged-in UI from ini values and a host-list fetch. It sets
        /// App.bSimulateLogin and writes Login "true" plus the typed username under the
        /// DesktopIconClick section. That Login flag is the loop condition of CheckIfATValidThread,
        /// so the token thread started below keeps running after this method returns.
        /// </summary>
        private void SimulateLoggedIn()
        {
            App.bSimulateLogin = true;
            // Created with this window as owner and used later in the method for GetHostList.
            ServerCommunicator serverComm = new ServerCommunicator(this);
            // Login is written just before it is read back below, so the auto-login check that
            // follows depends only on the ServiceType, ServiceStarted, PlanType and account-type
            // values.
            ini.Write("Login", "true", "DesktopIconClick");
            ViewerLoggedIn = true;
            ini.Write("Username", username.Text, "DesktopIconClick");
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    // The auto-login authentication thread starts only when ServiceType is "2" or
                    // "3", ServiceStarted is "1", PlanType is "Free User" and App.LAccountType()
                    // returns "1". It runs on its own STA thread, so this method does not wait for
                    // it.
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                    {
                        Thread bruv = new Thread(AutoLoginEnableAuthentication);
                        bruv.SetApartmentState(ApartmentState.STA);
                        bruv.Start();
                    }
                }
            }
            // Username comes from the SSO field when bSSOLogin is set and from the normal field
            // otherwise. It is trimmed and then used as the ini section holding the role flags
            // below.
            if (!bSSOLogin)
            {
                Username = username.Text.Trim();
            }
            else
            {
                Username = ssousername.Text.Trim();
            }
            // The four role checks run in the order User, SubUser, SubAdmin, SuperAdmin, and each
            // match clears the other three flags, so when several are "1" the last one wins. For
            // example, User=1 and SuperAdmin=1 leave only IsSuperAdmin true. If none is "1", the
            // App role flags keep whatever values they already had.
            if (ini.Read("User", Username.Trim()) == "1")
            {
                App.IsUser = true;
                App.IsSubUser = false;
                App.IsSubAdmin = false;
                App.IsSuperAdmin = false;
                RPCSuiteLog.WriteLogFile("Simulated login - user");
            }
            if (ini.Read("SubUser", Username.Trim()) == "1")
            {
                App.IsSubUser = true;
                App.IsUser = false;
                App.IsSubAdmin = false;
                App.IsSuperAdmin = false;
                RPCSuiteLog.WriteLogFile("Simulated login - Sub user");
            }
            if (ini.Read("SubAdmin", Username.Trim()) == "1")
            {
                App.IsSubAdmin = true;
                App.IsUser = false;
                App.IsSubUser = false;
                App.IsSuperAdmin = false;
                RPCSuiteLog.WriteLogFile("simulated login - Sub admin");
            }
            if (ini.Read("SuperAdmin", Username.Trim()) == "1")
            {
                App.IsSuperAdmin = true;
                App.IsUser = false;
                App.IsSubUser = false;
                App.IsSubAdmin = false;
                RPCSuiteLog.WriteLogFile("simulated login - Super admin");
            }
            try
            {
                // Resetting List to "0" also decides the empty-list text further down, which will
                // read "No computers added yet".
                ini.Write("List", "0", "General Settings");
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("Unable to Set \"online\" as default tab.");
            }

            // For User and SuperAdmin roles the configure grid appears only under the first
            // product-name value; any other product shows the free-trial grid instead. Afterwards,
            // ServiceType "2"/"3" with ServiceStarted "1" hides both the configure and sign-up
            // grids regardless of product.
            if (App.IsUser || App.IsSuperAdmin)
            {
                if ("RemotePC" == App.ProductName)
                {
                    ConfigureNowGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Hidden;
                    ShowFreeTrialWithoutConfigureGrid();
                    RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid14");
                }

                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    ConfigureNowGrid.Visibility = Visibility.Hidden;
                    SignUpNowGrid.Visibility = Visibility.Hidden;
                }

            }
            else
            {
                ConfigureNowGrid.Visibility = Visibility.Hidden;
                SignUpNowGrid.Visibility = Visibility.Hidden;
            }

            // Group management controls are shown for every role except User and SubUser, and the
            // header text changes to match. The expand/collapse icon margin is moved so it lines
            // up with the longer header.
            if (!App.IsUser && !App.IsSubUser)
            {
                AddGroupIcon.Visibility = Visibility.Visible;
                TBLine.Visibility = Visibility.Visible;
                AllComputerList.Header = "All Computers / Groups";
                ExpandCollapseIcon.Margin = new Thickness(415, -3, 0, 11);
            }
            else
            {
                AddGroupIcon.Visibility = Visibility.Hidden;
                TBLine.Visibility = Visibility.Hidden;
                AllComputerList.Header = "All Computers";
                // Only enterprise-plan sub-users get a new margin here; other users and sub-users
                // keep whatever margin the icon already had.
                if ((GetUserPlanTye() == "enterprise") && App.IsSubUser)
                {
                    ExpandCollapseIcon.Margin = new Thickness(360, -3, 0, 11);
                }
            }
            // Plain users get no expand/collapse icon, so the refresh icon's right margin grows
            // from 20 to 50 to take up that space.
            if (!App.IsUser)
            {
                ExpandCollapseIcon.Visibility = Visibility.Visible;
                RefreshIcon.Margin = new Thickness(0, 0, 20, 12);
            }
            else
            {
                ExpandCollapseIcon.Visibility = Visibility.Hidden;
                RefreshIcon.Margin = new Thickness(0, 0, 50, 12);
            }
            // These holders are filled by ref: the three session strings by GetHostList, and
            // listMap together with the host lists by PopulateAndDisplayHostList.
            Dictionary<string, string> listMap = new Dictionary<string, string>();
            string noOfAllowedSessions = "";
            string noOfCurrentSessions = "";
            string isSessionsFetchCall = "";
            string VIEWER_AT = ini.Read("ViewerAT", "AT");
            if (!bSSOLogin)
            {
                // Both branches send the stored viewer access token and the password box value;
                // only the username field differs between the normal and SSO paths.
                serverComm.GetHostList(VIEWER_AT, username.Text, password.Password, ref noOfAllowedSessions, ref noOfCurrentSessions, ref isSessionsFetchCall);

            }
            else
            {
                serverComm.GetHostList(VIEWER_AT, ssousername.Text, password.Password, ref noOfAllowedSessions, ref noOfCurrentSessions, ref isSessionsFetchCall);

            }
            bool isAllowedCountNot = false;
            
            // Fills the Online, InSession, Offline and Complete host lists and the self-computer
            // online/in-session flags by ref, using the current-session count and fetch flag
            // returned by GetHostList.
            m_rpcViewer.PopulateAndDisplayHostList(noOfCurrentSessions, ref OnlineList, ref InsessionList, ref OfflineList, ref CompleteHostList, isSessionsFetchCall, ref isAllowedCountNot, ref listMap, ref bSelfCompterOnline, ref bSelfComputerInsession);
            // Listener threads start only when the ServiceType-"2"/"3"-with-ServiceStarted-"1"
            // condition does not hold. For each listener, a thread that is still alive is aborted
            // before its field is replaced, so logging in again does not leave two listeners for
            // the same event; every new thread is set to STA and started.
            if (!(ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") || !(ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
            {
                if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                {
                    SuiteWebsocketForRefreshThread.Abort();
                }
                SuiteWebsocketForRefreshThread = new Thread(new ThreadStart(StartNewWesockAutoRefresh));
                SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                SuiteWebsocketForRefreshThread.Start();
                if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                {
                    AccessTokenCheckThread.Abort();
                }
                // Runs CheckIfATValidThread, which loops for as long as the ini Login flag written
                // above stays "true".
                AccessTokenCheckThread = new Thread(new ThreadStart(CheckIfATValidThread));
                AccessTokenCheckThread.SetApartmentState(ApartmentState.STA);
                AccessTokenCheckThread.Start();
                //start RenameEmailevent thread
                if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
                {
                    RenameEmailEventthread.Abort();
                }
                RenameEmailEventthread = new Thread(new ThreadStart(RenameMailEvent));
                RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
                RenameEmailEventthread.Start();
                //start pingthread
                if (SuitePingThread != null && SuitePingThread.IsAlive)
                {
                    SuitePingThread.Abort();
                }
                SuitePingThread = new Thread(new ThreadStart(StartPingForProxies));
                SuitePingThread.SetApartmentState(ApartmentState.STA);
                SuitePingThread.Start();
                //Event handlers are installed here.
                if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                {
                    RemoveHostReceiveEventthread.Abort();
                }
                RemoveHostReceiveEventthread = new Thread(new ThreadStart(RemoveHostReceiveEvent));
                RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                RemoveHostReceiveEventthread.Start();

                // The personal-key change listener is started only for SuperAdmin.
                if (App.IsSuperAdmin)
                {
                    if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                    {
                        ChangePersonalKeyEventThread.Abort();
                    }
                    ChangePersonalKeyEventThread = new Thread(new ThreadStart(WaitForPersonalKeyChangeEvent));
                    ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                    ChangePersonalKeyEventThread.Start();
                }
                if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                {
                    EndSessionReceiveEventthread.Abort();
                }
                EndSessionReceiveEventthread = new Thread(new ThreadStart(EndSessionReceiveEvent));
                EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                EndSessionReceiveEventthread.Start();


                if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                {
                    RenameReceiveEventthread.Abort();
                }
                RenameReceiveEventthread = new Thread(new ThreadStart(RenameHostReceiveEvent));
                RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                RenameReceiveEventthread.Start();


                // Group delete, add and rename broadcast listeners are started for every role
                // except User, matching the group controls shown earlier.
                if (!(App.IsUser))
                {
                    if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                    {
                        DeleteGroupEventThread.Abort();
                    }
                    DeleteGroupEventThread = new Thread(new ThreadStart(DeleteGroupBroadcastEvent));
                    DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                    DeleteGroupEventThread.Start();

                    if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                    {
                        AddGroupEventThread.Abort();
                    }
                    AddGroupEventThread = new Thread(new ThreadStart(AddGroupBroadcastEvent));
                    AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                    AddGroupEventThread.Start();

                    if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                    {
                        RenameGroupEventThread.Abort();
                    }
                    RenameGroupEventThread = new Thread(new ThreadStart(RenameGroupBroadcastEvent));
                    RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                    RenameGroupEventThread.Start();
                }
                if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                {
                    SendMessageToHostEventthread.Abort();
                }
                SendMessageToHostEventthread = new Thread(new ThreadStart(SendMessageToHostEvent));
                SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                SendMessageToHostEventthread.Start();
            }
            // end of websocket.          

            RefreshIcon.Visibility = Visibility.Hidden;

            // Only the non-SSO path stores the password. In SSO mode m_viewerPassword keeps its
            // earlier value, and CheckIfATValidThread and ConnectToHost later use it for token
            // requests and viewer arguments.
            if (!bSSOLogin)
            {
                m_viewerUsername = username.Text;
                m_viewerPassword = password.Password;
            }
            else
            {
                m_viewerUsername = ssousername.Text;
            }
            // Hides the login grid, shows either the logged-in or the password-changed grid, and
            // disables the login button.
            InitHostTree();

            // These flags are read under the username written to DesktopIconClick earlier, which
            // is the untrimmed normal field, not the SSO name. Only isUser is used: groups are
            // fetched only when it is exactly "0", and otherwise lstGroupNameID keeps its previous
            // contents.
            string DesktopIconUsername = ini.Read("Username", "DesktopIconClick");
            string isSubUser = ini.Read("SubUser", DesktopIconUsername);
            string isSuperAdm = ini.Read("SuperAdmin", DesktopIconUsername);
            string isUser = ini.Read("User", DesktopIconUsername);
            string isSubAdmin = ini.Read("SubAdmin", DesktopIconUsername);
            if (isUser == "0")
            {
                lstGroupNameID = FetchGroupsWithHostList(Username);
            }
            // Builds the grouped host data that backs the tree view. An empty result switches to
            // the flat list grid and sets the empty-list text, chosen from the List setting that
            // was reset to "0" above.
            Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, "", "");
            GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
            CheckForExpandTreeViewItem("");
            GroupGrid.Visibility = Visibility.Visible;
            ListGrid.Visibility = Visibility.Hidden;
            GroupHostListView.Visibility = Visibility.Visible;
            GroupHostListView.Items.Refresh();
            if (Ent_ObsColGrpHostListData.Count == 0)
            {
                EmptyList.Visibility = Visibility.Visible;
                HostListView.Visibility = Visibility.Hidden;
                GroupHostListView.Visibility = Visibility.Hidden;
                ListGrid.Visibility = Visibility.Visible;
                GroupGrid.Visibility = Visibility.Hidden;
                if (ini.Read("List", "General Settings") == "0")
                {
                    NoListContent = "No computers added yet";
                }
                else
                {
                    NoListContent = "No computers";
                }
            }
            SelectedListName.Text = "Always-ON Remote Access";
            CompleteListCheck();
            // Tray icon state is 2 when the service is started and InSession is "1", 1 when the
            // service is started but not in a session, and 0 otherwise. In the started case,
            // whichever list is visible loses its margin.
            if (notifyIcon != null)
            {
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {

                        if (ListGrid.Visibility == System.Windows.Visibility.Visible)
                        {
                            HostListView.Margin = new Thickness(0, 0, 0, 0);
                        }
                        else
                        {
                            GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                        }
                        if (ini.Read("InSession", "General Settings") == "1")
                        {
                            notifyIcon.UpdateNotifyIcon(2);
                        }
                        else
                        {
                            notifyIcon.UpdateNotifyIcon(1);
                        }
                    }
                    else
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }
                }
                else
                {
                    notifyIcon.UpdateNotifyIcon(0);
                }
            }

            LoggedInLabel.Visibility = Visibility.Visible;
            LoginLabel.Visibility = Visibility.Hidden;
            UsernameIntellisense.Visibility = Visibility.Hidden;
            LogoutMenu.Visibility = System.Windows.Visibility.Visible;
            ComputerRemovedMessage.Visibility = Visibility.Hidden;
            // At a list height of exactly 430, the group list keeps 34 units free at the bottom.
            if (GroupHostListView.Height == 430)
            {
                GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
            }
            // The one-time access grids appear only while the login grid is Collapsed, and only
            // when ecomflag is "Y", or when ecomflag is "S" and AccountStatus is "Y". The first
            // product name shows both grids with the always-on grid spanning one column; the other
            // shows only the connect grid with a span of two. Dispatcher.Invoke runs each change
            // on the UI thread, and any exception is ignored.
            try
            {
                string isAccountCancelled = ini.Read("AccountStatus", "General Settings");
                string twousername = ini.Read("Username", "DesktopIconClick");
                string ecomflag = ini.Read("ecomflag", twousername);
                if (ecomflag == "Y" && LoginGrid.Visibility == System.Windows.Visibility.Collapsed)
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            OneTimeRPCGrid.Visibility = Visibility.Visible;
                            ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 1);
                        }));
                    }

                    else if ("RPCViewer" == App.ProductName)
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            OneTimeRPCGrid.Visibility = Visibility.Hidden;
                            ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                        }));
                    }
                }
                else if (ecomflag == "S" && isAccountCancelled == "Y" && LoginGrid.Visibility == System.Windows.Visibility.Collapsed)
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            OneTimeRPCGrid.Visibility = Visibility.Visible;
                            ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 1);
                        }));
                    }

                    else if ("RPCViewer" == App.ProductName)
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            OneTimeRPCGrid.Visibility = Visibility.Hidden;
                            ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                        }));
                    }
                }
            }
            catch (Exception)
            {
            }
            // Shows the preferences entries in the window menu and the tray menu; a failure here
            // is ignored so the login can still finish.
            try
            {
                optionsToolStripMenuItem.Visibility = Visibility.Visible;
                if (notifyIcon != null)
                {
                    notifyIcon.ShowPreferenceMenuItem();
                }
            }
            catch (Exception)
            {
            }
            RPCSuiteLog.WriteLogFile("RPCSuite: Login: Success: No Internet");
            // Called last, after every UI and thread change above.
            UpdateAllowWindowsLogin(false);
        }
        /// <summary>
        /// Empties all four host collections that PopulateAndDisplayHostList fills by ref.
        /// </summary>
        private void ClearHostsInTree()
        {
            CompleteHostList.Clear();
            OnlineList.Clear();
            OfflineList.Clear();
            InsessionList.Clear();
        }       
        public bool IsEmailAddress(string providedText)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(providedText, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        }
        /// <summary>
        /// Whether the password-changed grid shows depends on App.HasPasswordChanged, which
        /// CheckIfATValidThread sets in one of its authentication-failure paths.
        /// </summary>
        private void InitHostTree()
        {
            LoginGrid.Visibility = Visibility.Hidden;
            if (!App.HasPasswordChanged)
            {
                LoggedInGrid.Visibility = Visibility.Visible;
                PasswordChangedGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                LoggedInGrid.Visibility = Visibility.Hidden;
                PasswordChangedGrid.Visibility = Visibility.Visible;
            }
            LoginButton.IsEnabled = false;
        }
        /// <summary>
        /// Returns the base64 form of the UTF-8 bytes, for example "1" becomes "MQ==" and "0"
        /// becomes "MA==". A null input makes GetBytes throw. Base64 output contains no spaces,
        /// which ConnectToHost needs because it joins these values with spaces into one argument
        /// string.
        /// </summary>
        public void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] encodedPassword = Encoding.UTF8.GetBytes(plainPwd);
            encPwd = Convert.ToBase64String(encodedPassword);
        }
        /// <summary>
        /// Reverses EncryptPasswords. Input that is not valid base64 throws FormatException from
        /// Convert.FromBase64String.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            
            byte[] decodedPassword = Convert.FromBase64String(encPwd);
            decPwd = Encoding.UTF8.GetString(decodedPassword);

        }
        /// <summary>
        /// Returns false without a message when m_rpcViewer is null; the message box is shown only
        /// for a null selection.
        /// </summary>
        private bool ConnectToSelectedHost(GroupListDataModel selectedItem)
        {
            if (selectedItem != null)
            {
                if (m_rpcViewer != null)
                {
                    RPCSuiteLog.WriteLogFile("selectedItem.HostIPAddress " + selectedItem.HostIPAddress);
                    string hostOSDetail = string.Empty;
                    hostOSDetail = selectedItem.HostOSDetail;
                    // HostOSVer keeps the part before the first dot, for example "10.0.19045"
                    // becomes "10". A null HostOSDetail throws NullReferenceException at Split.
                    HostOSVer = hostOSDetail.Split('.')[0];
                    WinOrMac = selectedItem.MachineOS;
                    // The hasLocalProxy argument is always false on this path.
                    return ConnectToHost(selectedItem.MachineName, selectedItem.HostKey, selectedItem.HostIPAddress, false, selectedItem.SupportsIntegratedSound, selectedItem.HostVersion,
                        selectedItem.MachineID, selectedItem.UserTopic, selectedItem.HostOSDetail, selectedItem.HostPublicIP,selectedItem.HostProxyAddress,selectedItem.HostOSUser,selectedItem.HostOSPass);
                }
                return false;
            }
            else
            {
                CommonUtilityFunctions.ShowMsgBox(this, "Please select a computer to connect.", 1, "");
                return false;
            }
        }
        /// <summary>
        /// Runs on its own thread for as long as the ini Login flag is "true". Each pass validates
        /// the current token, requests a new one with MACID and the stored credentials if it is
        /// invalid, and falls back to the ini ViewerAT on "NO INTERNET" or a blank reply. A
        /// cancelled account or failed authentication ends the thread, and so does an abort from
        /// SimulateLoggedIn, which is caught silently.
        /// </summary>
        public void CheckIfATValidThread()
        {
            string ACCESSTOKEN = "";
            string proxyID = string.Empty;
            // proxyID is passed by ref to GetAccessTokenForViewer, so the token request can update
            // it.
            proxyID = ini.Read(m_viewerUsername, "AT");

            ServerCommunicator serverComm = new ServerCommunicator();
            try
            {
                while (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    try
                    {
                        if (!serverComm.CheckIfATValid(ref ACCESSTOKEN))
                        {

                            ACCESSTOKEN = serverComm.GetAccessTokenForViewer(MACID, m_viewerUsername, m_viewerPassword, ref proxyID);
                        }
                        if ((ACCESSTOKEN == "NO INTERNET") || string.IsNullOrEmpty(ACCESSTOKEN.Trim()))
                        {
                            ACCESSTOKEN = ini.Read("ViewerAT", "AT");
                        }
                        else
                        {
                            if (ACCESSTOKEN == "CANCELLED USER")
                            {
                                // A cancelled account shows its message on a separate thread and
                                // then stops the loop for good.
                                Thread pwdChangeMsg = new Thread(HandleAccountCancelMsg);
                                pwdChangeMsg.Start();
                                Mouse.OverrideCursor = Cursors.Arrow;
                                return;
                            }
                            else if (ACCESSTOKEN == "AUTHENTICATION FAILED")
                            {
                                // With ServiceType "2"/"3" and the service started, an
                                // authentication failure only logs and sets
                                // App.HasPasswordChanged, which InitHostTree uses to show the
                                // password-changed grid. In every other case the password-change
                                // message thread is started. Either way the loop ends.
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                    {
                                        RPCSuiteLog.WriteLogFile("AT Validation failed, given result Authentication failed because of Password has been changed");
                                        App.HasPasswordChanged = true;
                                    }
                                    else
                                    {
                                        Thread pwdChangeMsg = new Thread(HandlePasswordChangeMsg);
                                        pwdChangeMsg.Start();
                                    }
                                }
                                else
                                {
                                    Thread pwdChangeMsg = new Thread(HandlePasswordChangeMsg);
                                    pwdChangeMsg.Start();
                                }
                                Mouse.OverrideCursor = Cursors.Arrow;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in a pass ends the thread after resetting the token from
                        // the ini and showing the server message.
                        ACCESSTOKEN = ini.Read("ViewerAT", "AT");
                        RPCSuiteLog.WriteLogFile("Connect to host exception: " + ex.ToString());
                        CommonUtilityFunctions.ShowMsgBox(this, "Unable to connect to RemotePC server. Try again.", 1, "");
                        return;
                    }

                    // The pause between checks is 36,000,000 ms, which is 10 hours.
                    Thread.Sleep(36000000);
                }
            }
            catch (ThreadAbortException)
            {
                
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at CheckIfATValidThread: " + ex.ToString());
            }
            
        }
        /// <summary>
        /// Writes the host's proxy list to the ini, in the section named by _UserName;
        /// ConnectToHost passes the host description here. "p1,p2,p3" becomes HostBestProxy1=p1,
        /// HostBestProxy2=p2, HostBestProxy3=p3 and HostBestProxyCount=3, with entries not trimmed.
        /// Split always returns at least one element, so any non-empty list reaches the loop.
        /// </summary>
        private void SaveBestProxy(string _ProxyList, string _UserName)
        {
            if (!string.IsNullOrEmpty(_ProxyList))
            {
                string proxy = "";
                string secondProxy = "";
                string[] strList = _ProxyList.Split(',');
                if (strList.Length > 0)
                {
                    try
                    {
                        for (int i = 1; i <= strList.Length; i++)
                        {
                            ini.Write("HostBestProxy" + i, strList[i - 1], _UserName);
                        }
                        ini.Write("HostBestProxyCount", strList.Length.ToString(), _UserName);
                    }
                    catch (Exception ex)
                    {
                        // The fallback keeps only the first two entries, trimmed, under
                        // HostBestProxy and HostSecondBestProxy. The second key is written empty
                        // when the list has one entry.
                        RPCSuiteLog.WriteLogFile("Exception while writing best proxies in ini file, so we are going to old method. [" + ex.ToString() + "]");
                        proxy = strList[0].Trim();
                        if (strList.Length > 1)
                        {
                            secondProxy = strList[1].Trim();
                        }
                        ini.Write("HostBestProxy", proxy, _UserName);
                        ini.Write("HostSecondBestProxy", secondProxy, _UserName);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true once the viewer process is started, whether or not the remote connection
        /// later succeeds. The result is false when the token check reports a cancelled or failed
        /// account, when the token check throws, or when both launch methods fail.
        /// </summary>
        public bool ConnectToHost(string hostDesc, string hostKey, string hostipaddress, bool hasLocalProxy, bool soundSupported, string HostVersion, string HostMachineID, string HostUserTopic, string HostOSDetail, string HostPublicIP, string HostProxyList, string OSUser, string OSPass)
        {
            // Without this, an empty IP would encode to an empty field. Standard Windows argument
            // splitting treats the two spaces around an empty field as one separator, which would
            // shift every later argument.
            if (string.IsNullOrEmpty(hostipaddress))
            {
                RPCSuiteLog.WriteLogFile("hostipaddress null - ConnectTOhsot - so setting [1.1.1.1]");
                hostipaddress = "1.1.1.1";
            }
            SaveBestProxy(HostProxyList, hostDesc);
            // ValidatePublicIP runs at the same time and is not waited for; the viewer IP read
            // below is whatever the ini holds at that moment.
            Thread thread = new Thread(delegate ()
            {
                ValidatePublicIP();
            });
            thread.Start();
            bool isViewerLaunched = false;

            // The mode depends on the public IPs. For host "X:port" the part before the first
            // colon, "X", is compared with the viewer's ini IP: a match gives "GO_LAN:UNATTENDED"
            // and a mismatch gives "GO_TCP:UNATTENDED". If either value is empty the mode stays
            // plain "GO_TCP" with no suffix.
            string connectionMode = "GO_TCP";

            if (!string.IsNullOrEmpty(HostPublicIP))
            {
                string viewerPublicIP = string.Empty;
                string hostPublicIP = string.Empty;

                viewerPublicIP = ini.Read("IP", "General Settings");

                if (HostPublicIP.Contains(":"))
                {
                    hostPublicIP = HostPublicIP.Substring(0, HostPublicIP.IndexOf(':'));
                }
                else
                {
                    hostPublicIP = HostPublicIP;
                }

                if (!string.IsNullOrEmpty(viewerPublicIP) && !string.IsNullOrEmpty(hostPublicIP))
                {
                    if (viewerPublicIP == hostPublicIP)
                    {
                        connectionMode = "GO_LAN";
                    }
                    else
                    {
                        connectionMode = "GO_TCP";
                    }
                    connectionMode += ":UNATTENDED";
                    RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer : " + viewerPublicIP + ", Public IP of Host : " + HostPublicIP + ", Connection going through : " + connectionMode);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                }
            }
            else
            {
                RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Host is Empty");
            }

            string ACCESSTOKEN = string.Empty;
            string encMachineName, encproxyTopic, encPassword, encHostKey, encHostDspName, encSound, encHasLocalProxy, encVersion, encConnectedHostDesc, encBroker, encHostIPAddress, encMachineID, encOSInfo, encOCXVersion, encHostOSDetail, encHostOSUser, encHostOSPass;
            string args;
            string proxyID = string.Empty;
            proxyID = ini.Read(m_viewerUsername, "AT");

            // On Windows 7 or above the stored token is used as is. On older systems it goes
            // through the same validate-or-refresh steps as CheckIfATValidThread, and a cancelled
            // or failed account aborts the launch.
            ACCESSTOKEN = ini.Read("ViewerAT", "AT");
            // connectedhost in the AWL section gets the lowercased, trimmed host name only when OS
            // user credentials come with the request; otherwise it is cleared.
            if (!string.IsNullOrEmpty(OSUser))
            {
                ini.Write("connectedhost", hostDesc.ToLower().Trim(), "AWL");
            }
            else
            {
                ini.Write("connectedhost", "", "AWL");
            }
            if (!App.IsWindows7orAbove)
            {
                try
                {
                    ServerCommunicator serverComm =  new ServerCommunicator();
                    if (serverComm != null)
                    {
                        if (!serverComm.CheckIfATValid(ref ACCESSTOKEN))
                        {
                            ACCESSTOKEN = serverComm.GetAccessTokenForViewer(MACID, m_viewerUsername, m_viewerPassword, ref proxyID);
                        }
                        if ((ACCESSTOKEN == "NO INTERNET") || string.IsNullOrEmpty(ACCESSTOKEN.Trim()))
                        {
                            ACCESSTOKEN = ini.Read("ViewerAT", "AT");
                        }
                        else
                        {
                            if (ACCESSTOKEN == "CANCELLED USER")
                            {
                                Thread pwdChangeMsg = new Thread(new ThreadStart(HandleAccountCancelMsg));
                                pwdChangeMsg.Start();
                                Mouse.OverrideCursor = Cursors.Arrow;
                                return false;
                            }
                            else if (ACCESSTOKEN == "AUTHENTICATION FAILED")
                            {
                                Thread pwdChangeMsg = new Thread(new ThreadStart(HandlePasswordChangeMsg));
                                pwdChangeMsg.Start();
                                Mouse.OverrideCursor = Cursors.Arrow;
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ACCESSTOKEN = ini.Read("ViewerAT", "AT");
                    RPCSuiteLog.WriteLogFile("Connect to host exception: " + ex.ToString());
                    CommonUtilityFunctions.ShowMsgBox(this, "Unable to connect to RemotePC server. Try again.", 1, "");
                    return false;
                }
            }
            
            if (proxyID.Trim() == string.Empty)
            {
                RPCSuiteLog.WriteLogFile("proxyTopic is not found");
            }
            encMachineName = string.Empty;
            encproxyTopic = string.Empty;
            encPassword = string.Empty;
            encHostKey = string.Empty;
            encHostDspName = string.Empty;
            encSound = string.Empty;
            encHasLocalProxy = string.Empty;
            encBroker = string.Empty;
            encConnectedHostDesc = string.Empty;
            encVersion = string.Empty;
            encMachineID = string.Empty;
            encHostIPAddress = string.Empty;
            encOSInfo = string.Empty;
            encHostOSDetail = string.Empty;
            encHostOSUser = string.Empty;
            encHostOSPass = string.Empty;
            string broker = ini.Read("WB", "Broker");

            EncryptPasswords(HostUserTopic, ref encproxyTopic);
            EncryptPasswords(m_viewerPassword, ref encPassword);
            EncryptPasswords(hostKey, ref encHostKey);
            EncryptPasswords(hostDesc, ref encHostDspName);
            // The encoded "1" and "0" are reused later as on/off values for the sound field.
            EncryptPasswords("1", ref encSound);
            EncryptPasswords("0", ref encHasLocalProxy);
            EncryptPasswords(hostipaddress, ref encHostIPAddress);
            EncryptPasswords(broker, ref encBroker);
            EncryptPasswords(hostDesc, ref encConnectedHostDesc);
            EncryptPasswords(HostMachineID, ref encMachineID);
            EncryptPasswords(HostVersion, ref encVersion);
            EncryptPasswords(HostOSDetail, ref encHostOSDetail);          
            EncryptPasswords(OSUser, ref encHostOSUser);
            EncryptPasswords(OSPass, ref encHostOSPass);
            // Argument order is: topic, machine id, host key, display name, encoded "1", encoded
            // "0", broker, IP, host description, sound flag, version, OS detail (Windows 7 or
            // above only), access token, connection mode, OS user, OS password. The token and mode
            // are not encoded. On older Windows every field after version sits one position
            // earlier.
            args = encproxyTopic;   //RPC MAINTOPIC
            args += " ";
            args += encMachineID;
            args += " ";
            args += encHostKey;
            args += " ";
            args += encHostDspName;
            args += " ";
            args += encSound;
            args += " ";
            args += encHasLocalProxy;
            args += " ";
            args += encBroker;
            args += " ";
            args += encHostIPAddress;
            args += " ";
            args += encConnectedHostDesc;
            args += " ";
            // The sound field carries the encoded "1" only when the host supports integrated sound
            // and ReceiveSound is "1"; otherwise it carries the encoded "0".
            if (soundSupported && ini.Read("ReceiveSound", "General Settings") == "1")
            {
                args += encSound;
            }
            else
            {
                args += encHasLocalProxy;
            }
            args += " ";
            args += encVersion;
            if (App.IsWindows7orAbove)
            {
                args += " ";
                args += encHostOSDetail;
            }
            args += " ";
            args += ACCESSTOKEN;
            args += " ";
            args += connectionMode;
            args += " ";
            args += encHostOSUser;
            args += " ";
            args += encHostOSPass;
            try
            {
                // The first attempt is a direct Process.Start from App.InstallPath. Any exception
                // falls back to ImpersonationUtils.LaunchAsCurrentUser with the same command line.
                // Both paths replace the host's entry in ViewerProcessIdForHostsDictionary,
                // removing it first because Add throws on a duplicate key, so the dictionary
                // always holds the newest process id.
                Process pp = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", args));
                isViewerLaunched = true;
                if (ViewerProcessIdForHostsDictionary.ContainsKey(hostDesc))
                {
                    ViewerProcessIdForHostsDictionary.Remove(hostDesc);
                }
                ViewerProcessIdForHostsDictionary.Add(hostDesc, pp.Id);
                RPCSuiteLog.WriteLogFile("RPC:  Viewer Launched in user mode");
            }
            catch (Exception egf)
            {
                try
                {
                    RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer [" + egf.ToString() + "], so going with Impersonation method  ");
                    int rpcCoreViewerPID = ObriTo.Common.ImpersonationUtils.LaunchAsCurrentUser("RPCCoreViewer.exe " + args, "RPCCoreViewer.exe");
                    isViewerLaunched = true;
                    if (ViewerProcessIdForHostsDictionary.ContainsKey(hostDesc))
                    {
                        ViewerProcessIdForHostsDictionary.Remove(hostDesc);
                    }
                    ViewerProcessIdForHostsDictionary.Add(hostDesc, rpcCoreViewerPID);
                    RPCSuiteLog.WriteLogFile("RPC:  Viewer Launched in user mode after Impersonation.");

                }
                catch (Exception ghj)
                {
                    // If the impersonated launch also fails, the error is only logged and the
                    // method returns false.
                    RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer with Impersonation method  [" + ghj.ToString() + "]");
                }
            }
            return isViewerLaunched;
        }
        /// <summary>
        /// Cancelling the close and hiding the window keeps the application alive in the tray. The
        /// null check on e lets this be called directly with no event arguments. When RememberMe is
        /// "0" the preferences entries are hidden, and the websocket auto-refresh is stopped on
        /// every close.
        /// </summary>
        private void MainScreen_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                App.bCertfailed = false;
                if (e != null)
                {
                    e.Cancel = true;
                }
                this.Visibility = System.Windows.Visibility.Hidden;

                LaunchNotifyIconForTray(this);                              

                if (ini.Read("RememberMe", "General Settings") == "0")
                {
                    optionsToolStripMenuItem.Visibility = Visibility.Hidden;
                    if(notifyIcon != null)
                    {
                        notifyIcon.HidePreferenceMenuItem();                        
                    }
                }

                StopNewWesockAutoRefresh();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ MainScreen_Closing [" + ex.ToString() +"]");
            }
        }
        /// <summary>
        /// Records that the host ended the session, then opens or creates the named global event
        /// and signals it. CreateEvent with an existing name returns a handle to that same
        /// auto-reset event, so anything waiting on it is woken. An active instant-access session
        /// is also closed and its ini flag reset.
        /// </summary>
        private void CloseConnection(object sender, EventArgs args)
        {
            ini.Write("EndedByHost", "1", "ConnectedMachine");
            IntPtr hCaptureEvent = CreateEvent(_Attributes,false,false, @"Global\RPCStopCurrentSession");
            try
            {
                if (ini.Read("InstantInSession", "General Settings").Trim() == "1")
                {
                    if (isInstanceActive == true)
                    {
                        AutoCloseInstant = false;
                        CloseInstantAccessSession(true);
                        ini.Write("InstantInSession", "0", "General Settings");
                    }
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Instant CloseConnection [" + ex.ToString() +"]");
            }

            if (hCaptureEvent != IntPtr.Zero)
            {
                SetEvent(hCaptureEvent);
            }
            // The handle is closed here after signalling; the tray icon then goes back to 1 when
            // the service is started and to 0 otherwise.
            CloseHandle(hCaptureEvent);
            BallonPopUp.Close();
            if (notifyIcon != null)
            {
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                        notifyIcon.UpdateNotifyIcon(1);
                    }
                    else
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }
                }
                else
                {
                    notifyIcon.UpdateNotifyIcon(0);
                }
            }
        }
        /// <summary>
        /// Sets App.bFromtray before starting the version check on its own STA thread, so that
        /// check can see the request came from the tray.
        /// </summary>
        private void UpgradeRemotePC(object sender, EventArgs args)
        {
            App.bFromtray = true;
            Thread verthread = new Thread(GetCalvaBexVersion);
            verthread.SetApartmentState(ApartmentState.STA);
            verthread.Start();
        }

    }
}
