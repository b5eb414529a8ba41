using ObriTo.Common;
using System.Threading;
using System;
using System.ComponentModel;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using RemotePCSuite.CustomControls;
using System.Net;
using System.Security.Authentication;
using System.IO;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Security;
using System.Text;
using System.Management;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Linq;

namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Turns off Always-ON access through one of three paths: override, logout, or a plain
        /// disable. Each path runs only when suppressMessage is true or the user confirms the
        /// prompt. Cancelling the prompt leaves every setting and listener as it was. When refresh
        /// is false, GeneralRefreshForXaml is skipped, so the caller must refresh the view itself.
        /// </summary>
        private void DisableUnAttendedAccess(bool suppressMessage = false, bool refresh = true)
        {
            if (OverRide_AlwayaON_Disable)
            {
                // The override path skips the disabled-email alert that the other two paths send.
                // It also keeps ServiceStarted unchanged while a session is marked active.
                if (suppressMessage || CommonUtilityFunctions.ShowMsgBoxWithNote(this, "This computer is currently configured for Always-ON Remote Access. Do you wish to disable this and enable One-Time Remote Access?", "1", System.Windows.MessageBoxButton.YesNoCancel, "RemotePC Confirmation"))
                {
                    // An empty "wol" value tells the listener to clear wake-on-LAN for this host.
                    // The payload is stored under the logged-in user's section, so the listener
                    // must read that same section.
                    string WolData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
                    ini.Write("WOL Updated", WolData, ini.Read("Username", "DesktopIconClick"));
                    // The named global event signals another process that the WOL entry has
                    // changed. Since it is manual-reset, it stays signalled after Set until
                    // something resets it.
                    EventWaitHandle WolUpdateEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                    WolUpdateEvent.Set();
                    RPCSuiteLog.WriteLogFile("WOL Disabled on host disable");
                    // Gives the listener of the global event time to pick up the INI change before
                    // the view changes.
                    Thread.Sleep(1000);
                    OnlineGridExpanded = false;
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed: " + suppressMessage);
                    // During an active session, ServiceStarted and the balloon are kept so the
                    // running session is not marked as stopped.
                    if (ini.Read("InSession", "General Settings").Trim() != "1")
                    {
                        ini.Write("ServiceStarted", "0", "General Settings");
                        if (BallonPopUp != null)
                        {
                            BallonPopUp.Close();
                            BallonPopUp = null;
                        }
                    }
                    SetupUAccessContent = ObriTo.Properties.Resources.ID17;
                    if (notifyIcon != null)
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }
                    // The auto-refresh websocket thread restarts only for a logged-in user whose
                    // service type is neither 2 nor 3.
                    if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                    {
                        // Each listener follows the same pattern: abort any live instance, then
                        // start a fresh STA thread. This way only one thread per event ever waits.
                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                            SuiteWebsocketForRefreshThread.Abort();
                        SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                        SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                        SuiteWebsocketForRefreshThread.Start();
                    }

                    if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        RemoveHostReceiveEventthread.Abort();
                    RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
                    RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                    RemoveHostReceiveEventthread.Start();

                    // Only super admins listen for personal key changes.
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

                    // Non-user roles also get the group broadcast listeners, and their access key
                    // is reset.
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
                        string username = ini.Read("Username", "RegSettings");
                        string pKey = ini.Read("HostPT", username);
                        string IsDefaultKey = "0";
                        // The access password is reset to the first four characters of the stored
                        // HostPT value. On this path, pKey is not checked for null or length, so a
                        // value shorter than four characters throws here.
                        string temp = pKey.Substring(0, 4);
                        IsDefaultKey = "1";
                        ini.Write("IsDefaultkey", IsDefaultKey, "RegSettings");
                        string encyptAccesPassword = string.Empty;
                        encyptAccesPassword = RPCRegitryAPIs.AesHostKeyEncrypt(temp);
                        ini.Write("Access Password", encyptAccesPassword, "RegSettings");
                        // Tells the other process to reload the self access key written above.
                        EventWaitHandle ChangePkey = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                        ChangePkey.Set();
                    }
                    RpcHostStatusColor = Red;
                    StatusMessageText.Text = "Disconnected";
                    StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                    RPCSuiteLog.WriteLogFile(" RPCSuite : RemotePC : Disabled");
                    // SetEventForDisable runs on its own thread. The sleep that follows gives it
                    // about a second before the view refreshes.
                    Thread th = new Thread(new ThreadStart(SetEventForDisable));
                    th.SetApartmentState(ApartmentState.STA);
                    th.Start();
                    Thread.Sleep(1000);
                    if (refresh)
                        GeneralRefreshForXaml();

                    BlankHostScreenBorder.Visibility = System.Windows.Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = System.Windows.Visibility.Hidden;
                    WLBorder.Margin = new System.Windows.Thickness(20, 160, 20, 0);
                    // Errors from the tray icon and checkbox are swallowed so the disable flow
                    // still finishes.
                    try
                    {
                        ShowHidechkBox.IsEnabled = true;
                        string HideOnClose = ini.Read("MinimizeTray", "General Settings");
                        if (notifyIcon != null)
                        {
                            if (HideOnClose == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            else if (Logout_AlwaysON_Disable)
            {
                // The logout path clears the Login flag before anything else. Because of that, the
                // auto-refresh condition further down is false on this path, and that thread is
                // not restarted.
                if (suppressMessage || CommonUtilityFunctions.ShowMsgBox(this, "Logging out from your account will disable Always-ON Remote Access on this machine. Do you wish to continue?", System.Windows.MessageBoxButton.YesNoCancel, "RemotePC Confirmation"))
                {
                    try
                    {
                        ini.Write("Login", "false", "DesktopIconClick");
                        string HostNameEmail = ini.Read("Host Description", "RegSettings");
                        SendDisabledEmailAlert(HostNameEmail);
                    }
                    catch (Exception ex) { }
                    if (!App.IsUser)
                    {
                        string username = ini.Read("Username", "RegSettings");
                        string pKey = string.Empty;
                        pKey = ini.Read("HostPT", username);
                        // Unlike the other two paths, this one skips the key reset when HostPT is
                        // empty.
                        if (!string.IsNullOrEmpty(pKey))
                        {
                            string IsDefaultKey = "0";
                            string temp = pKey.Substring(0, 4);
                            IsDefaultKey = "1";
                            ini.Write("IsDefaultkey", IsDefaultKey, "RegSettings");
                            string encyptAccesPassword = string.Empty;
                            encyptAccesPassword = RPCRegitryAPIs.AesHostKeyEncrypt(temp);
                            ini.Write("Access Password", encyptAccesPassword, "RegSettings");
                            EventWaitHandle ChangePkey = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                            ChangePkey.Set();
                        }

                    }

                    string WolData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
                    ini.Write("WOL Updated", WolData, ini.Read("Username", "DesktopIconClick"));
                    EventWaitHandle WolUpdateEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                    WolUpdateEvent.Set();
                    RPCSuiteLog.WriteLogFile("WOL Disabled on host disable");
                    Thread.Sleep(1000);
                    OnlineGridExpanded = false;
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed: " + suppressMessage);
                    // Service type 3 becomes 1 and leaves ServiceStarted unchanged. Any other
                    // value marks the service as stopped.
                    if (ini.Read("ServiceType", "General Settings").Trim() != "3")
                    {
                        ini.Write("ServiceStarted", "0", "General Settings");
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
                    SetupUAccessContent = ObriTo.Properties.Resources.ID17;
                    // Logout turns instant (one-time) access back on. At the end of this path, the
                    // one-time grids are hidden and the Always-ON grid spans all 3 columns.
                    EnableInstantAccess = true;
                    if (notifyIcon != null)
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }
                    if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                    {
                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                            SuiteWebsocketForRefreshThread.Abort();
                        SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                        SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                        SuiteWebsocketForRefreshThread.Start();
                    }

                    if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        RemoveHostReceiveEventthread.Abort();
                    RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
                    RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                    RemoveHostReceiveEventthread.Start();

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
                    // The rename-host listener is restarted on the logout and plain paths only,
                    // not on the override path.
                    if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        RenameReceiveEventthread.Abort();
                    RenameReceiveEventthread = new Thread(RenameHostReceiveEvent);
                    RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                    RenameReceiveEventthread.Start();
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

                    }
                    RpcHostStatusColor = Red;
                    StatusMessageText.Text = "Disconnected";
                    StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                    RPCSuiteLog.WriteLogFile(" RPCSuite : RemotePC : Disabled");
                    Thread th = new Thread(new ThreadStart(SetEventForDisable));
                    th.SetApartmentState(ApartmentState.STA);
                    th.Start();
                    try
                    {
                        ShowHidechkBox.IsEnabled = true;
                        string HideOnClose = ini.Read("MinimizeTray", "General Settings");
                        if (notifyIcon != null)
                        {
                            if (HideOnClose == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    Thread.Sleep(1000);
                    if (refresh)
                        GeneralRefreshForXaml();
                    BlankHostScreenBorder.Visibility = System.Windows.Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = System.Windows.Visibility.Hidden;
                    WLBorder.Margin = new System.Windows.Thickness(20, 160, 20, 0);
                    OneTimeRPCGrid.Visibility = System.Windows.Visibility.Collapsed;
                    ConnectOneTimeRPCGrid.Visibility = System.Windows.Visibility.Collapsed;
                    System.Windows.Controls.Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
                }
            }
            else
            {
                // The plain disable path. It steps the service type down and wraps the listener
                // restarts in a try block, so a failure is logged and the layout reset below still
                // runs.
                if (suppressMessage || CommonUtilityFunctions.ShowMsgBox(this, "Are you sure you want to disable Always-ON Remote Access on this machine?", System.Windows.MessageBoxButton.YesNoCancel, "RemotePC Confirmation"))
                {
                    try
                    {
                        string HostNameEmail = ini.Read("Host Description", "RegSettings");
                        SendDisabledEmailAlert(HostNameEmail);
                    }
                    catch (Exception ex) { }
                    string WolData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
                    ini.Write("WOL Updated", WolData, ini.Read("Username", "DesktopIconClick"));
                    EventWaitHandle WolUpdateEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                    WolUpdateEvent.Set();
                    RPCSuiteLog.WriteLogFile("WOL Disabled on host disable");
                    Thread.Sleep(1000);
                    OnlineGridExpanded = false;
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed: " + suppressMessage);
                    // This check reads the service type before the step-down below, so type 3
                    // keeps ServiceStarted unchanged.
                    if (ini.Read("ServiceType", "General Settings").Trim() != "3")
                    {
                        ini.Write("ServiceStarted", "0", "General Settings");
                        if (BallonPopUp != null)
                        {
                            BallonPopUp.Close();
                            BallonPopUp = null;
                        }
                    }
                    // The three checks run in order and each one rereads the INI. A value of 1 or
                    // 2 becomes 0, and 3 becomes 1. Later checks therefore see the updated value:
                    // 3 ends up as 1, and then none of the branches after it match.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "1")
                    {
                        ini.Write("ServiceType", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 6");

                    }
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2")
                    {
                        ini.Write("ServiceType", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 7");

                    }
                    if (ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        ini.Write("ServiceType", "1", "General Settings");

                    }
                    SetupUAccessContent = ObriTo.Properties.Resources.ID17;
                    if (notifyIcon != null)
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }
                    try
                    {
                        // The service type here is after the step-down, so a starting type of 3
                        // now reads as 1 and passes this check.
                        if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                        {
                            RPCSuiteLog.WriteLogFile("DisableUnAttendedAccess:Inside if loop ");

                            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                                SuiteWebsocketForRefreshThread.Abort();
                            SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                            SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                            SuiteWebsocketForRefreshThread.Start();
                        }

                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                            RemoveHostReceiveEventthread.Abort();
                        RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
                        RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                        RemoveHostReceiveEventthread.Start();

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
                            string username = ini.Read("Username", "RegSettings");
                            string pKey = ini.Read("HostPT", username);
                            string IsDefaultKey = "0";
                            string temp = pKey.Substring(0, 4);
                            IsDefaultKey = "1";
                            ini.Write("IsDefaultkey", IsDefaultKey, "RegSettings");
                            string encyptAccesPassword = string.Empty;
                            encyptAccesPassword = RPCRegitryAPIs.AesHostKeyEncrypt(temp);
                            ini.Write("Access Password", encyptAccesPassword, "RegSettings");
                            EventWaitHandle ChangePkey = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                            ChangePkey.Set();
                        }

                        // Only the plain path restarts the send-message-to-host listener.
                        if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                            SendMessageToHostEventthread.Abort();
                        SendMessageToHostEventthread = new Thread(SendMessageToHostEvent);
                        SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                        SendMessageToHostEventthread.Start();
                        RpcHostStatusColor = Red;
                        StatusMessageText.Text = "Disconnected";
                        StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                        RPCSuiteLog.WriteLogFile(" RPCSuite : RemotePC : Disabled");
                        Thread th = new Thread(new ThreadStart(SetEventForDisable));
                        th.SetApartmentState(ApartmentState.STA);
                        th.Start();
                        try
                        {
                            ShowHidechkBox.IsEnabled = true;
                            string HideOnClose = ini.Read("MinimizeTray", "General Settings");
                            if (notifyIcon != null)
                            {
                                if (HideOnClose == "1")
                                {
                                    notifyIcon.HideNotifyIcon();
                                }
                                else
                                {
                                    notifyIcon.ShowNotifyIcon();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        Thread.Sleep(1000);
                        if (refresh)
                            GeneralRefreshForXaml();
                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("Exception in DisableUnAttendedAccess: " + e.Message);
                    }
                    BlankHostScreenBorder.Visibility = System.Windows.Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = System.Windows.Visibility.Hidden;
                    WLBorder.Margin = new System.Windows.Thickness(20, 160, 20, 0);

                }
            }
        }

        /// <summary>
        /// Posts form-encoded postData to url through the default proxy, using the configured proxy
        /// credentials. It returns true only on HTTP 200, with the body in result. A non-OK
        /// response sets result to "NO INTERNET". An exception leaves result unchanged and returns
        /// false.
        /// </summary>
        private bool ExecuteURL(string url, ref string result, string postData)
        {
            bool flag = true;
            try
            {
                // This replaces the process-wide certificate callback, so it applies to every
                // later HTTPS request in the process, not just this one.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                HttpWebRequest hwr = HttpWebRequest.Create(url) as HttpWebRequest;
                // Times out after 12000 ms, which is 12 seconds.
                hwr.Timeout = 12000;
                hwr.Method = "POST";
                IWebProxy myproxy = hwr.Proxy;
                string myproxy_uname = string.Empty;
                string myproxy_password = string.Empty;
                GetProxyCredentials(ref myproxy_uname, ref myproxy_password);

                RPCSuiteLog.WriteLogFile("Proxy : ExecuteURL : UserName = " + myproxy_uname);
                // Credentials are always set. When no proxy type is configured, the name and
                // password stay empty, because GetProxyCredentials only fills them for types 1 and
                // 2.
                myproxy.Credentials = new NetworkCredential(myproxy_uname, myproxy_password);
                hwr.Proxy = myproxy;

                // ASCII encoding replaces any non-ASCII characters in postData with '?'.
                // ContentLength has to match this byte count, not the string length.
                byte[] requestBytes = System.Text.Encoding.ASCII.GetBytes(postData);

                hwr.ContentType = "application/x-www-form-urlencoded";
                hwr.ContentLength = requestBytes.Length;
                hwr.UserAgent = AGENT + App.Version;

                Stream sw = hwr.GetRequestStream();
                sw.Write(requestBytes, 0, requestBytes.Length);
                sw.Close();

                // GetResponse throws on HTTP error statuses, so those requests end in the catch
                // block and do not set "NO INTERNET".
                HttpWebResponse response = hwr.GetResponse() as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader responseReader = new StreamReader(response.GetResponseStream());
                    result = responseReader.ReadToEnd();
                    response.Close();
                    responseReader.Close();

                }
                else
                {
                    result = "NO INTERNET";
                    flag = false;
                }

            }
            catch (Exception ex)
            {
                flag = false;
                RPCSuiteLog.WriteLogFile("exeption: @ ExecuteURL" + ex.ToString());
            }

            return flag;
        }

        /// <summary>
        /// Refreshes the status indicator from the service state and the INI. A running service of
        /// type 1 shows Connected only while InSession is 1. A running service of any other type
        /// shows the secure state and disables instant access. A stopped service shows
        /// Disconnected.
        /// </summary>
        private void UpdateStatusMessage()
        {
            if (IsRPCServiceRunning())
            {
                // This comparison is exact, without the Trim used in DisableUnAttendedAccess, so a
                // value with surrounding spaces falls into the else branch.
                if (ini.Read("ServiceType", "General Settings") == "1")
                {
                    if (ini.Read("InSession", "General Settings") == "1")
                    {
                        RpcHostStatusColor = Green;
                        StatusMessageText.Text = "Connected";
                        StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Connected.png", UriKind.Relative));
                    }
                    else
                    {
                        RpcHostStatusColor = Red;
                        StatusMessageText.Text = "Disconnected";
                        StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                    }
                    EnableInstantAccess = true;
                }
                else
                {
                    RpcHostStatusColor = RTC;

                    StatusMessageText.Text = ObriTo.Properties.Resources.ID19;
                    StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                    m_isUAccessSetup = true;
                    SetupUAccessContent = ObriTo.Properties.Resources.ID18;
                    EnableInstantAccess = false;
                }
            }
            else
            {
                RpcHostStatusColor = Red;
                StatusMessageText.Text = "Disconnected";
                StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                EnableInstantAccess = true;
            }

        }

        /// <summary>
        /// Leaves both ref values unchanged unless the proxy type is 1 or 2.
        /// </summary>
        public void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            string p = ini.Read("proxytype", "Proxy Settings");
            if (p == "1" || p == "2")
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }

        }

        /// <summary>
        /// Thread entry point that fetches the relay (P2P) server address and stores it under
        /// Broker/IPAddress in RPCSettings.INI. The threadParams argument is not used.
        /// </summary>
        public void GetP2PServerAddr(object threadParams)
        {
            ServerCommunicator server = new ServerCommunicator();
            if (server != null)
            {

                string result = "";
                server.GetP2PServerAddress(ref result);

                // A response with "NO INTERNET" or without the "Success: " marker leaves both the
                // stored address and m_p2pServerIPAddress unchanged.
                if (!result.Contains("NO INTERNET"))
                {
                    int kIndex = result.IndexOf("Success: ");
                    if (kIndex != -1)
                    {
                        string sstr = result.Substring(kIndex + 9);
                        sstr = sstr.Replace('\n', ' ');
                        m_p2pServerIPAddress = sstr.Trim();
                        IniFile CheckServerReachability = new IniFile("RPCSettings.INI");
                        if (CheckServerReachability != null)
                        {
                            CheckServerReachability.Write("IPAddress", m_p2pServerIPAddress, "Broker");
                        }
                    }

                }

            }
        }

    }
}
