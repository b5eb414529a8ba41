using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using ObriTo.Common;
using WebSocketSharp;
using Screen = System.Windows.Forms.Screen;


namespace ObriTo
{
    # region COMMON

    public partial class RemotePCSuit : Window
    {
        /// <summary>
        /// To disable the Unattended access settings
        /// *** if suppressMessage is required in minimum argument call you need to specify the refresh argument and vice-versa ***
        /// </summary>
        /// <param name="suppressMessage">used to pass false if there is down some machine action where we need to show popup from ourself rather than showing on this method</param>
        /// <param name="refresh">If we don't want to refresh the ui else in all callee 'true' has been passed</param>
        private void DisableUnAttendedAccess(bool suppressMessage = false, bool refresh = true)
        {
            // Three branches, chosen in this order: OverRide_AlwayaON_Disable, then
            // Logout_AlwaysON_Disable, then a general disable. Each branch asks for confirmation
            // unless suppressMessage is true. If the user declines, nothing is changed, except
            // that the logout branch clears sw.bLogout. The INI file named here is read only for
            // the host description sent in the disabled-email alert.
            IniFileForUnicode iniUnicode = new IniFileForUnicode("HostDesc.ini");
            if (OverRide_AlwayaON_Disable)                                                              //// in OverRide key auth, we show messageBox
            {
                // ShowMsgBoxWithNote runs only when suppressMessage is false, because ||
                // short-circuits. When the caller has already asked the user, or no user is
                // present, the teardown runs without a prompt.
                if (suppressMessage || CommonUtilityFunctions.ShowMsgBoxWithNote(this, Properties.strings.String_ThisComputerIsCurrentlyConfiguredForAlwaysOnRemoteAccessMessage, "1", 3, Properties.strings.String_TonfOutError))											
                {
                    // Viewers are closed first, so nobody stays connected while the host state is
                    // torn down underneath them.
                    CloseAllPerfConnectedViewersOnLogout();
                    // An empty "wol" value in a HOST_DETAILS_UPDATE message clears wake-on-LAN for
                    // this host. The message is stored in the INI section named by the
                    // DesktopIconClick username, and the named event signals whoever reads it.
                    String wolCommand = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
                    ini.Write("WOL Updated", wolCommand, ini.Read("Username", "DesktopIconClick"));
                    // "Global\\" places the event in the machine-wide namespace, so a process in
                    // another session can see it. It is a manual-reset event, so it stays
                    // signalled until a waiter resets it. The handle is not disposed here.
                    EventWaitHandle RPCPakkageErrorTriggered = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                    RPCPakkageErrorTriggered.Set();
                    RPCSuiteLog.WriteLogFile("WOL Disabled on host disable");
                    // Gives the WOL-update listener time to pick up the signal before the rest of
                    // the teardown begins.
                    System.Threading.Thread.Sleep(1000);                                                ////wait for 1 sec
                    #region closeCompactViewForm

                    if ((hostCompactView != null))
                    {
                        // bForceClose is raised only around Close(). This lets the compact view's
                        // closing logic tell a forced close from a user close. It is lowered
                        // straight afterwards, so later user closes behave normally.
                        bForceClose = true;
                        hostCompactView.Close();
                        hostCompactView = null;
                        bForceClose = false;
                    }
                    #endregion
                    OnlineGridExpanded = false;
                    Mouse.OverrideCursor = Cursors.Wait;
                    RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed: " + suppressMessage);
                    // This branch tests the "InSession" flag before marking the service as not
                    // started. The other two branches test whether ServiceType is "3" instead.
                    if (ini.Read("InSession", "General Settings").Trim() != "1")
                    {
                        ini.Write("ServiceStarted", "0", "General Settings");
                        //Close any existing session and notify greeting popup
                        if (BallonPopUp != null)
                        {
                            BallonPopUp.Close();
                            BallonPopUp = null;
                        }
                    }

                    SetupUAccessContent = Properties.strings.String_ConfigureNow;

                    //Change the Status Icon as well as sending the Event to the all onkline views as well.
                    if (notifyIcon != null)
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }

                    //Wait For event for Remove Host
                    if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                    {
                        // Each listener thread is aborted if still running and then recreated.
                        // This keeps exactly one waiter per event, because a second waiter on the
                        // same event would handle each broadcast twice. The threads are started
                        // even while disabling, so they keep waiting for their events while the
                        // host is off.
                        RemoveHostReceiveEventthread.Abort();
                    }
                    RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
                    // The listeners run in STA apartments, which matches the apartment model WPF
                    // UI code requires.
                    RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                    RemoveHostReceiveEventthread.Start();

                    //Wait For event for Change Personal Key
                    if (App.IsSuperAdmin)
                    {
                        if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                        {
                            ChangePersonalKeyEventThread.Abort();
                        }
                        ChangePersonalKeyEventThread = new Thread(WaitForPersonalKeyChangeEvent);
                        ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                        ChangePersonalKeyEventThread.Start();
                    }

                    //Wait for Session End/Logoff
                    if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                    {
                        EndSessionReceiveEventthread.Abort();
                    }
                    EndSessionReceiveEventthread = new Thread(EndSessionReceiveEvent);
                    EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                    EndSessionReceiveEventthread.Start();

                    if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
                    {
                        RenameEmailEventthread.Abort();
                    }
                    RenameEmailEventthread = new Thread(RenameMailEvent);
                    RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
                    RenameEmailEventthread.Start();

                    if (RemoveEmailEventthread != null && RemoveEmailEventthread.IsAlive)
                    {
                        RemoveEmailEventthread.Abort();
                    }
                    RemoveEmailEventthread = new Thread(RemoveMailEvent);
                    RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
                    RemoveEmailEventthread.Start();

                    // App.IsUser is false for both super admins and admins, so only those roles
                    // get group listeners and the personal-key reset.
                    if (!App.IsUser)    //both super and admin
                    {
                        if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                        {
                            DeleteGroupEventThread.Abort();
                        }

                        DeleteGroupEventThread = new Thread(DeleteGroupBroadcastEvent);
                        DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                        DeleteGroupEventThread.Start();

                        if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                        {
                            AddGroupEventThread.Abort();
                        }

                        AddGroupEventThread = new Thread(AddGroupBroadcastEvent);
                        AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                        AddGroupEventThread.Start();

                        if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                        {
                            RenameGroupEventThread.Abort();
                        }

                        RenameGroupEventThread = new Thread(RenameGroupBroadcastEvent);
                        RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                        RenameGroupEventThread.Start();

                        String username = ini.Read("Username", "RegSettings");
                        String hostPersonalKey = ini.Read("HostPT", username);
                        if (!String.IsNullOrEmpty(hostPersonalKey))
                        {
                            String isDefaultkey = "0";

                            // The default key is the first four characters of the stored HostPT
                            // value. Substring(0, 4) throws ArgumentOutOfRangeException if the
                            // value has fewer than four characters. For example, a HostPT of
                            // "ab12xyz" gives the key "ab12".
                            String pass = hostPersonalKey.Substring(0, 4);

                            // IsDefaultkey is always written as "1" here. The "0" it was given
                            // first is never stored.
                            isDefaultkey = "1";
                            ini.Write("IsDefaultkey", isDefaultkey, "RegSettings");
                            String encryptedPersonalKey = String.Empty;
                            // The encrypted key is written to both ini and ConfigIni, so the two
                            // configuration files agree on the access password.
                            encryptedPersonalKey = RPCRegitryAPIs.AesHostKeyEncrypt(pass);
                            ini.Write("Access Password", encryptedPersonalKey, "RegSettings");
                            ConfigIni.Write("Access Password", encryptedPersonalKey, "RegSettings");

                            //for show on the UI host key
                            EventWaitHandle EWHToSetDefaultPersonalKey = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                            // The machine-wide RPCChangeSelfPKey event tells the UI to show the
                            // reset host key.
                            EWHToSetDefaultPersonalKey.Set();
                        }
                    }
                    RpcHostStatusColor = Red;
                    StatusMessageText.Text = Properties.strings.String_Disconnected;
                    StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                    RPCSuiteLog.WriteLogFile(" RPCSuite : RemotePC : Disabled");
                    //Set the event to stop the Host and the lib 
                    Thread serThread = new Thread(SetEventForDisable);
                    serThread.SetApartmentState(ApartmentState.STA);
                    serThread.Start();
                    if (App.IsSuperAdmin)
                    {
                        // AllowPasswordChange is stored per enterprise user, in the section named
                        // by the RPCEnterprise username.
                        ini.Write("AllowPasswordChange", "0", ini.Read("Username", "RPCEnterprise"));
                    }
                    // Waits a second so the stop signal takes effect before the UI is refreshed.
                    // This runs on the calling thread, so the window freezes during the wait.
                    System.Threading.Thread.Sleep(1000);
                    /// winForm
                    if (refresh)
                        GeneralRefreshForXaml(false);
                    //xaml
                    BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = Visibility.Hidden;
                    // Codec JSON settings are updated only for the "RemotePC" product. The host
                    // flag and the personal-key settings are cleared together.
                    if ("RemotePC" == App.ProductName)
                    {
                        CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false);
                        RPCSuiteLog.WriteLogFile("Codec Host Disabled, from Disable Unattended Access and Enable OTA");
                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                        CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                    }
                    //Below Login is added to show on popup window that Your Account is disabled as our remote access option is having complete control over that.
                    try
                    {
                        if (sw != null)
                        {
                            // The status-window text is marshalled onto the dispatcher, so it runs
                            // on the UI thread whatever thread called this method. The ?.
                            // operators skip the update silently when there is no application or
                            // dispatcher.
                            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() => {
                                sw.PopupLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Windows_offline.png", UriKind.Relative));
                                sw.TextBoxShortDescription.Text = Properties.strings.String_AlwaysOnRemoteDisabled;
                                sw.TextBoxShortDescription1.Text = Properties.strings.String_YourComputer;
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure to update the status window is logged and does not stop the
                        // disable.
                        RPCSuiteLog.WriteLogFile("Exception while showing on status window - OverRide_AlwayaON_Disable[" + ex.ToString() + "]");
                    }
                    // Brings the main window back from the tray so the user can see the disabled
                    // state.
                    OpenCalvaBexFromTray(null, null);
                }
            }

            else if (Logout_AlwaysON_Disable)                           ////setting this bool in ForcedLogOff method on DLL commad
            {
                // The upper grid is shown only when the preferences grid is collapsed, so the two
                // do not overlap behind the confirmation box.
                if (PreferenceGrid.Visibility != Visibility.Collapsed)
                {
                    ShowUpperGrid = Visibility.Collapsed;
                }
                else
                {
                    ShowUpperGrid = Visibility.Visible;
                }
                /// on confiramtion of user io would do disable
                if (suppressMessage || CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_LoggingOutFromYourAccountWillDisableAlwaysOnRemoteAccessOnThisMachineMessage, 3, Properties.strings.String_TonfOutError))											
                {
                    // In the logout branch, viewers are closed and the login flag is cleared
                    // before any key or WOL cleanup.
                    CloseAllPerfConnectedViewersOnLogout();
                    try
                    {
                        // Login is set to "false" first, so the account counts as logged out even
                        // if the email alert that follows throws. Any exception from this block is
                        // swallowed.
                        ini.Write("Login", "false", "DesktopIconClick");
                        if ("RemotePC" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false); // this is to invalidate regInfo.login
                        }
                        String hDescription = iniUnicode.ReadUnicodeData("Host Description", "RegSettings");
                        SendDisabledEmailAlert(hDescription);
                    }
                    catch (Exception) 
                    { 
                        
                    }

                    // The personal-key reset matches the override branch, but here the codec
                    // personal key is also cleared when the product is "RemotePC".
                    if (!App.IsUser)                                                                    ////Only for Admins and Supervior
                    {
                        String username = ini.Read("Username", "RegSettings");
                        String hostPersonalKey = String.Empty;
                        hostPersonalKey = ini.Read("HostPT", username);
                        if (!String.IsNullOrEmpty(hostPersonalKey))
                        {
                            String IsDefaultkey = "0";

                            String pass = hostPersonalKey.Substring(0, 4);

                            IsDefaultkey = "1";
                            ini.Write("IsDefaultkey", IsDefaultkey, "RegSettings");
                            String InnEncPassword = String.Empty;
                            InnEncPassword = RPCRegitryAPIs.AesHostKeyEncrypt(pass);
                            ini.Write("Access Password", InnEncPassword, "RegSettings");
                            ConfigIni.Write("Access Password", InnEncPassword, "RegSettings");
                            if ("RemotePC" == App.ProductName)
                            {
                                CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty); // Npte: Personal key is cleared
                                CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                            }
                            //for show on the UI host key
                            EventWaitHandle EWHToSetDefaultPersonalKey = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                            EWHToSetDefaultPersonalKey.Set();
                        }
                    }
                    String wolCommand = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
                    ini.Write("WOL Updated", wolCommand, ini.Read("Username", "DesktopIconClick"));
                    EventWaitHandle RPCPakkageErrorTriggered = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                    RPCPakkageErrorTriggered.Set();
                    RPCSuiteLog.WriteLogFile("WOL Disabled on host disable");

                    System.Threading.Thread.Sleep(1000);                                            ////wait for 1 sec
                    #region closeCompactViewForm

                    if ((hostCompactView != null))
                    {
                        bForceClose = true;
                        hostCompactView.Close();
                        hostCompactView = null;
                        bForceClose = false;
                    }
                    #endregion
                    OnlineGridExpanded = false;
                    Mouse.OverrideCursor = Cursors.Wait;

                    RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed: " + suppressMessage);
                    // When ServiceType is "3", the ServiceStarted and popup cleanup is skipped and
                    // ServiceType is set to "1" instead.
                    if (ini.Read("ServiceType", "General Settings").Trim() != "3")
                    {

                        ini.Write("ServiceStarted", "0", "General Settings");
                        //Close any existing session and notify greeting popup
                        if (BallonPopUp != null)
                        {
                            BallonPopUp.Close();
                            BallonPopUp = null;
                        }
                    }
                    else
                    {
                        ini.Write("ServiceType", "1", "General Settings");
                    }

                    SetupUAccessContent = Properties.strings.String_ConfigureNow;
                    // Re-enables instant access, so one-time access stays available after logout.
                    EnableInstantAccess = true;			////Used on the loading form

                    //Change the Status Icon as well as sending the Event to the all online views as well.
                    if (notifyIcon != null)
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }

                    //Wait For event for Remove Host
                    if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                    {
                        RemoveHostReceiveEventthread.Abort();
                    }
                    RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
                    RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                    RemoveHostReceiveEventthread.Start();

                    //Wait For event for rename email
                    if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
                    {
                        RenameEmailEventthread.Abort();
                    }
                    RenameEmailEventthread = new Thread(RenameMailEvent);
                    RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
                    RenameEmailEventthread.Start();

                    //Wait For event for remove email
                    if (RemoveEmailEventthread != null && RemoveEmailEventthread.IsAlive)
                    {
                        RemoveEmailEventthread.Abort();
                    }
                    RemoveEmailEventthread = new Thread(RemoveMailEvent);
                    RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
                    RemoveEmailEventthread.Start();

                    //Wait For event for Change Personal Key
                    if (App.IsSuperAdmin)
                    {
                        if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                        {
                            ChangePersonalKeyEventThread.Abort();
                        }
                        ChangePersonalKeyEventThread = new Thread(WaitForPersonalKeyChangeEvent);
                        ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                        ChangePersonalKeyEventThread.Start();
                    }
                    //Wait for Session End/Logoff
                    if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                    {
                        EndSessionReceiveEventthread.Abort();
                    }
                    EndSessionReceiveEventthread = new Thread(EndSessionReceiveEvent);
                    EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                    EndSessionReceiveEventthread.Start();

                    //Wait For event for Rename Host
                    if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                    {
                        RenameReceiveEventthread.Abort();
                    }
                    RenameReceiveEventthread = new Thread(RenameHostReceiveEvent);
                    RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                    RenameReceiveEventthread.Start();

                    if (!App.IsUser)
                    {
                        if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                        {
                            DeleteGroupEventThread.Abort();
                        }

                        DeleteGroupEventThread = new Thread(DeleteGroupBroadcastEvent);
                        DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                        DeleteGroupEventThread.Start();

                        if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                        {
                            AddGroupEventThread.Abort();
                        }

                        AddGroupEventThread = new Thread(AddGroupBroadcastEvent);
                        AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                        AddGroupEventThread.Start();

                        if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                        {
                            RenameGroupEventThread.Abort();
                        }

                        RenameGroupEventThread = new Thread(RenameGroupBroadcastEvent);
                        RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                        RenameGroupEventThread.Start();
                    }
                    RpcHostStatusColor = Red;
                    StatusMessageText.Text = Properties.strings.String_Disconnected;
                    StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                    RPCSuiteLog.WriteLogFile(" RPCSuite : RemotePC : Disabled");

                    /// Setting event to stop the expected host exe (win or mac)
                    Thread serThread = new Thread(SetEventForDisable);
                    serThread.SetApartmentState(ApartmentState.STA);
                    serThread.Start();
                    //Below Login is added to show on popup window that Your Account is disabled as our remote access option is having complete control over that.
                    try
                    {
                        if (sw != null)
                        {
                            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() => {
                                sw.PopupLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Windows_offline.png", UriKind.Relative));
                                sw.TextBoxShortDescription.Text = " " + Properties.strings.String_AlwaysOnRemoteDisabled;
                                sw.TextBoxShortDescription1.Text = Properties.strings.String_YourComputer;
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while showing on status window - Logout_AlwaysON_Disable[" + ex.ToString() + "]");
                    }

                    if (App.IsSuperAdmin)
                    {
                        ini.Write("AllowPasswordChange", "0", ini.Read("Username", "RPCEnterprise"));
                    }
                    System.Threading.Thread.Sleep(1000);

                    /// winForm
                    if (refresh)
                        GeneralRefreshForXaml(false);
                    //xaml
                    BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = Visibility.Hidden;

                    // After logout the one-time access grids are hidden, and the always-on grids
                    // span all three columns.
                    ShowOneTimeRPCGrid = Visibility.Collapsed;
                    ShowConnectOneTimeRPCGrid = Visibility.Collapsed;
                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
                    Grid.SetColumnSpan(AlwaysOnRPCGridCompact, 3);
                    OpenCalvaBexFromTray(null, null);
                }
                else
                {
                    // When the user declines, bLogout is cleared, so the codec settings below stay
                    // unchanged. This dereferences sw without a null check, unlike the guarded
                    // uses above.
                    sw.bLogout = false;
                }
                // The codec host settings are cleared only when a logout is actually in progress.
                // This check runs whether or not the user confirmed.
                if (sw.bLogout && "RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false);
                    RPCSuiteLog.WriteLogFile("Codec Host Disabled, from Disable Unattended Access Logout");
                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                    CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                }
            }
            else																						////General disable
            {
                if (PreferenceGrid.Visibility != Visibility.Collapsed)
                {
                    ShowUpperGrid = Visibility.Collapsed;
                }
                else
                {
                    ShowUpperGrid = Visibility.Visible;
                }
                if (suppressMessage || CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_AreYouError, 3, Properties.strings.String_TonfOutError))											
                {
                    //Code for sending disable email alert.
                    try
                    {
                        String hDescription = iniUnicode.ReadUnicodeData("Host Description", "RegSettings");
                        SendDisabledEmailAlert(hDescription);
                        if (App.IsSuperAdmin)
                        {
                            ini.Write("AllowPasswordChange", "0", ini.Read("Username", "RPCEnterprise"));
                        }
                    }
                    catch (Exception) 
                    { 
                        
                    }

                    try
                    {
                        if (sw != null)
                        {
                            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() => {
                                sw.PopupLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Windows_offline.png", UriKind.Relative));
                                sw.TextBoxShortDescription.Text = " " + Properties.strings.String_AlwaysOnRemoteDisabled;
                                sw.TextBoxShortDescription1.Text = Properties.strings.String_YourComputer;
                                // Only the general branch closes the status window after updating
                                // its text.
                                sw.Close();
                            }));
                        }
                    }
                    catch (Exception ex) 
                    { 
                        RPCSuiteLog.WriteLogFile("Exception while showing on status window - GeneralDisable[" + ex.ToString() + "]");
                    }

                    String wolCommand = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
                    ini.Write("WOL Updated", wolCommand, ini.Read("Username", "DesktopIconClick"));
                    EventWaitHandle RPCPakkageErrorTriggered = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                    RPCPakkageErrorTriggered.Set();
                    RPCSuiteLog.WriteLogFile("WOL Disabled on host disable");

                    System.Threading.Thread.Sleep(1000);                                                       ////wait for 1 sec
                    #region closeCompactViewForm

                    if ((hostCompactView != null))
                    {
                        bForceClose = true;
                        hostCompactView.Close();
                        hostCompactView = null;
                        bForceClose = false;
                    }
                    #endregion
                    OnlineGridExpanded = false;
                    Mouse.OverrideCursor = Cursors.Wait;

                    RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed: " + suppressMessage);
                    if (ini.Read("ServiceType", "General Settings").Trim() != "3")
                    {
                        ini.Write("ServiceStarted", "0", "General Settings");
                        //Close any existing session and notify greeting popup
                        if (BallonPopUp != null)
                        {
                            BallonPopUp.Close();
                            BallonPopUp = null;
                        }
                    }
                    // The ServiceType checks run in order against freshly read values. A value of
                    // "2" becomes "0" to stop the service. A value of "3" becomes "1". The "2"
                    // case is tested first, and its result "0" cannot match the later "3" test.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2")
                    {
                        ini.Write("ServiceType", "0", "General Settings"); ////stopping service 1st 
                        RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 7");
                    }
                    if (ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        ini.Write("ServiceType", "1", "General Settings");
                    }
                    SetupUAccessContent = Properties.strings.String_ConfigureNow;

                    //Change the Status Icon as well as sending the Event to the all onkline views as well.
                    if (notifyIcon != null)
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }
                    try
                    {
                        // This condition only writes a log line. The listeners below are restarted
                        // either way.
                        if (ini.Read("Login", "DesktopIconClick") == "true" 
                            && ini.Read("ServiceType", "General Settings").Trim() != "2"  ////if not in reconnecting state
                            && ini.Read("ServiceType", "General Settings").Trim() != "3") ////if not in cancel state
                        {
                            RPCSuiteLog.WriteLogFile("DisableUnAttendedAccess:Inside if loop ");
                        }
                        //Wait For event for Remove Host
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        {
                            RemoveHostReceiveEventthread.Abort();
                        }
                        RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
                        RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                        RemoveHostReceiveEventthread.Start();

                        //Wait For event for rename email
                        if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
                        {
                            RenameEmailEventthread.Abort();
                        }
                        RenameEmailEventthread = new Thread(RenameMailEvent);
                        RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
                        RenameEmailEventthread.Start();

                        //Wait For event for remove email
                        if (RemoveEmailEventthread != null && RemoveEmailEventthread.IsAlive)
                        {
                            RemoveEmailEventthread.Abort();
                        }
                        RemoveEmailEventthread = new Thread(RemoveMailEvent);
                        RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
                        RemoveEmailEventthread.Start();

                        //Wait For event for Change Personal Key
                        if (App.IsSuperAdmin)
                        {
                            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                            {
                                ChangePersonalKeyEventThread.Abort();
                            }
                            ChangePersonalKeyEventThread = new Thread(WaitForPersonalKeyChangeEvent);
                            ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                            ChangePersonalKeyEventThread.Start();
                        }
                        //Wait for Session End/Logoff
                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                        {
                            EndSessionReceiveEventthread.Abort();
                        }
                        EndSessionReceiveEventthread = new Thread(EndSessionReceiveEvent);
                        EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                        EndSessionReceiveEventthread.Start();

                        //Wait For event for Rename Host
                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        {
                            RenameReceiveEventthread.Abort();
                        }
                        RenameReceiveEventthread = new Thread(RenameHostReceiveEvent);
                        RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                        RenameReceiveEventthread.Start();

                        if (!App.IsUser)					////Super admin and Admin
                        {
                            if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                            {
                                DeleteGroupEventThread.Abort();
                            }

                            DeleteGroupEventThread = new Thread(DeleteGroupBroadcastEvent);
                            DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                            DeleteGroupEventThread.Start();

                            if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                            {
                                AddGroupEventThread.Abort();
                            }

                            AddGroupEventThread = new Thread(AddGroupBroadcastEvent);
                            AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                            AddGroupEventThread.Start();

                            if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                            {
                                RenameGroupEventThread.Abort();
                            }

                            RenameGroupEventThread = new Thread(RenameGroupBroadcastEvent);
                            RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                            RenameGroupEventThread.Start();

                            String username = ini.Read("Username", "RegSettings");
                            String hostPersonalKey = ini.Read("HostPT", username);
                            if (!String.IsNullOrEmpty(hostPersonalKey))
                            {
                                String isDefaultkey = "0";

                                String pass = hostPersonalKey.Substring(0, 4);

                                isDefaultkey = "1";
                                ini.Write("IsDefaultkey", isDefaultkey, "RegSettings");
                                String InnEncPassword = String.Empty;
                                InnEncPassword = RPCRegitryAPIs.AesHostKeyEncrypt(pass);
                                ini.Write("Access Password", InnEncPassword, "RegSettings");
                                ConfigIni.Write("Access Password", InnEncPassword, "RegSettings");
                                if ("RemotePC" == App.ProductName)
                                {
                                    CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                                }
                                //for show on the UI host key
                                EventWaitHandle EWHToSetDefaultPersonalKey = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                                EWHToSetDefaultPersonalKey.Set();
                            }
                        }
                        //Send Message to other that unattended acess is disabled
                        if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                        {
                            SendMessageToHostEventthread.Abort();
                        }
                        SendMessageToHostEventthread = new Thread(SendMessageToHostEvent);
                        SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                        SendMessageToHostEventthread.Start();
                        RpcHostStatusColor = Red;
                        StatusMessageText.Text = Properties.strings.String_Disconnected;
                        StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                        RPCSuiteLog.WriteLogFile(" RPCSuite : RemotePC : Disabled");

                        /// Setting event to stop the expected host exe (win or mac)
                        Thread serThread = new Thread(SetEventForDisable);
                        serThread.SetApartmentState(ApartmentState.STA);
                        serThread.Start();
                        System.Threading.Thread.Sleep(1000);

                        /// winForm
                        if (refresh)
                            GeneralRefreshForXaml(true);
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception in DisableUnAttendedAccess: " + ex.Message);
                    }
                    //xaml
                    BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = Visibility.Hidden;
                    if ("RemotePC" == App.ProductName)
                    {
                        CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false);
                        RPCSuiteLog.WriteLogFile("Codec Host Disabled, from Disable Unattended Access - Disable");
                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                        CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                    }
                    OpenCalvaBexFromTray(null, null);
                }
            }
        }
        #endregion COMMON
    }
}
