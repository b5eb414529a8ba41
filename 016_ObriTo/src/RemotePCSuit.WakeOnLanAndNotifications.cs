/*
 * Handles host-list actions in the main window: waking a remote machine, refreshing the
 * instant-access panel, renaming a host and changing a host's personal key. Wake requests come
 * from a pipe-separated string stored on the clicked list item. A "1|" string sends a local magic
 * packet and mediator messages over a websocket. A "2|" string sends packets straight to the
 * listed addresses. Several paths hand work to whatever waits on a named global event: they first
 * write a JSON message into the ini file, then set the event, so the waiter finds the message when
 * it wakes. The ini file, the two notification fields and their close timers are state shared by
 * all these handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Mime;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Security.Cryptography;
using WebSocketClient;
using System.Runtime.InteropServices.ComTypes;
using ObriTo.Common;
using System.Windows.Media.Imaging;
using RemotePCMac;
using System.Windows.Controls;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Threading.Tasks.Schedulers;
using static ObriTo.Common.RPCWebServices;
using RemotePCSuite.NetworkConfigurator;
using SystemTray;
using RemotePCSuite.ExceptionLogger;
using RemotePCSuite.viewmodel.Tutorial;
using RemotePCSuite.viewmodel;
using RemotePCSuite.view.Tutorial;
using System.Windows.Input;


namespace ObriTo
{
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Reads the wake string of the clicked host and picks a path from its first field. A
        /// string starting with neither "1|" nor "2|" does nothing. All failures end in the outer
        /// catch and are only logged, so nothing is shown to the user on error.
        /// </summary>
        private void TriggerWOL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked element's DataContext must be a GroupListDataModel. Any other
                // context leaves heldItem null, and the next line then throws into the outer
                // catch.
                var lvi = (e.OriginalSource as System.Windows.FrameworkElement);

                var heldItem = (lvi.DataContext) as GroupListDataModel;
                RPCSuiteLog.WriteLogFile("WOL Click - heldItem [" + heldItem.MachineName + "]");
                string SavedMediators = heldItem.WOLString.Trim();
                RPCSuiteLog.WriteLogFile("WOL Click - SavedMediators [" + SavedMediators + "]");
                // Split once here so the local thread and the length check below share the same
                // fields. For "1|m1|m2|m3" this gives four fields, with field 1 ("m1") as the
                // first mediator.
                string[] WolStrinfArr = SavedMediators.Split('|');
                if (SavedMediators.StartsWith("1|"))
                {
                    // The local path needs three things: service type "2", a started service, and
                    // the current host appearing in the saved string. Otherwise the request goes
                    // out as websocket messages to other mediators.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && CheckIfCurrentHostPresent(SavedMediators))
                    {
                        // Sending the packet runs on its own thread so the click handler returns
                        // at once. Any failure inside the thread is logged there, because the
                        // outer catch cannot see exceptions thrown on another thread.
                        Thread thread1 = new Thread(new ThreadStart(() =>
                            {
                                try
                                {
                                    CBroadCastData brTest = new CBroadCastData(9, false, "0");
                                    string wolString = WolStrinfArr[1];
                                    RPCSuiteLog.WriteLogFile("WOL Click - First Mediator MacID [" + wolString + "]");
                                    CWolClient wolTest = new CWolClient(wolString);
                                    wolTest.BroadcastMagicPacket(ref brTest);
                                    RPCSuiteLog.WriteLogFile("WOL Click - First Mediator - After BroadcastMagicPacket");
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Unable to use WOL(Local): exception: " + ex.ToString());
                                }
                            }));

                        thread1.Start();
                        // With more than three fields, the string names more mediators than the
                        // local one. The whole string is also handed on as a broadcast through the
                        // ini file and the named event. With "1|m1" (two fields) only the local
                        // packet is sent.
                        if (WolStrinfArr.Length > 3)
                        {
                            string strRetry = string.Empty;
                            // Replace is used instead of string.Format because the template's
                            // literal JSON braces would make string.Format throw a
                            // FormatException.
                            strRetry = "{\"message_type\":\"MESSAGE_BROADCAST\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";


                            strRetry = strRetry.Replace("{0}", SavedMediators);
                            RPCSuiteLog.WriteLogFile("WOL Click - broadcastMsg [" + strRetry + "]");
                            // The message goes under the current user's key in the "End Session
                            // Broadcast" section. It is written before the event is set, so a
                            // waiter woken by the event can already read it.
                            ini.Write(ini.Read("Username", "DesktopIconClick"), strRetry, "End Session Broadcast");
                            // A manual-reset named event stays signalled until someone resets it.
                            // It is opened by name in the global namespace, so any process using
                            // the same name sees the Set.
                            EventWaitHandle PKeyhandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCEndInSession");
                            PKeyhandle.Set();
                            RPCSuiteLog.WriteLogFile("WOL event set");
                        }

                    }
                    else
                    {
                        string strRetry = string.Empty;
                        try
                        {
                            // The search object holds the split wake string and an empty list. The
                            // mediator collectors fill that list with "id|user" entries, which the
                            // send loop below splits.
                            WolMediatorSearch kp = new WolMediatorSearch
                            {
                                wolString = SavedMediators.Split('|'),
                                macidstring = new List<string>()
                            };

                            // The host-group list is rebuilt before the search, so mediators are
                            // matched against fresh data. This call also replaces the window's
                            // Ent_ObsColGrpHostListData.
                            Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, string.Empty, "");

                            // Index 0 is the "1" type marker, so the search starts at 1. For each
                            // wake field, the five collectors run in order across every group.
                            for (int i = 1; i < kp.wolString.Count(); i++)
                            {
                                Ent_ObsColGrpHostListData.ToList().ForEach(item => kp.CollectMediatorsLevel1(item, i));
                                Ent_ObsColGrpHostListData.ToList().ForEach(item => kp.CollectMediatorsLevel2(item, i));
                                Ent_ObsColGrpHostListData.ToList().ForEach(item => kp.CollectMediatorsLevel3(item, i));
                                Ent_ObsColGrpHostListData.ToList().ForEach(item => kp.CollectMediatorsLevel4(item, i));
                                Ent_ObsColGrpHostListData.ToList().ForEach(item => kp.CollectMediatorsLevel5(item, i));
                            }

                            WebSocketClient.RPCWebSocketClient tempwebsock = null;

                            // A short-lived connection is opened only when the window has no
                            // host-list socket. It is closed again after sending.
                            if (webSockForHostList == null)
                            {
                                tempwebsock = CreateTempWebSocket();
                            }

                            foreach (var mid in kp.macidstring)
                            {
                                // Field 0 becomes to_machine_id and field 1 becomes to_username.
                                // For "ABC|bob" the message targets machine ABC for user bob. An
                                // entry without a "|" throws IndexOutOfRange into the fallback
                                // catch.
                                string[] splitArr = mid.Split('|');

                                strRetry = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{1}\",\"to_username\":\"{2}\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";
                                strRetry = strRetry.Replace("{1}", splitArr[0]);
                                strRetry = strRetry.Replace("{2}", splitArr[1]);
                                // The saved string is filled in last, after the {1} and {2}
                                // placeholders, so any brace text inside it is never treated as a
                                // placeholder.
                                strRetry = strRetry.Replace("{0}", SavedMediators);

                                if (webSockForHostList != null)
                                {
                                    webSockForHostList.SendData(strRetry);
                                    RPCSuiteLog.WriteLogFile("WOL MESSAGE_TO to Mediator MacID [" + splitArr[0] + "][" + strRetry + "]");
                                }
                                else
                                {
                                    tempwebsock.SendData(strRetry);

                                    RPCSuiteLog.WriteLogFile("WOL MESSAGE_TO to Mediator MacID [" + splitArr[0] + "][" + strRetry + "]");
                                }
                            }

                            // The temporary socket is closed only if it connected, then dropped.
                            // The shared host-list socket is left open.
                            if (tempwebsock != null)
                            {
                                if (tempwebsock.isConnected)
                                {
                                    tempwebsock.CloseConnection();
                                }
                                tempwebsock = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ WOL MESSAGE_TO, sowe are going to MESSAGE_BROADCAST [" + ex.ToString() + "]");
                            strRetry = "{\"message_type\":\"MESSAGE_BROADCAST\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";

                            strRetry = strRetry.Replace("{0}", SavedMediators);
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(strRetry);
                                RPCSuiteLog.WriteLogFile("WOL BroadCostMessage  - [" + strRetry + "]");
                            }
                        }

                        RPCSuiteLog.WriteLogFile("WOL event set");
                    }

                    // Any previous wake notification is closed first, so only one is on screen.
                    // The new one is closed by NotificationClose when the 7000 ms timer ticks.
                    if (NotificationForWOl != null)
                    {
                        NotificationForWOl.Close();
                    }
                    NotificationForWOl = new Notification.RemoteUpdate("RemoteUpdateNotification", true, heldItem.MachineName);
                    NotificationForWOl.Show();
                    // The timer is created once and reused. Each click sets its interval again and
                    // re-enables it.
                    if (NotificationCloseTimer == null)
                    {
                        NotificationCloseTimer = new DispatcherTimer();
                    }
                    NotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                    NotificationCloseTimer.IsEnabled = true;
                    NotificationCloseTimer.Tick += NotificationClose;
                }
                else if (SavedMediators.StartsWith("2|"))
                {
                    RPCSuiteLog.WriteLogFile("WOL Click - Public IP [" + SavedMediators + "]");

                    // A public-IP wake string must have exactly four fields: a type marker, an
                    // address field, a text value and a numeric value. Any other count skips the
                    // request without logging.
                    string[] SavedWolParametrs = SavedMediators.Split('|');

                    if (SavedWolParametrs.Length == 4)
                    {
                        try
                        {
                            // This thread splits the address field on commas and sends one packet
                            // per entry. For "2|a,b|x|7" it sends to "a" and then "b", each built
                            // with the value 7 and the text "x".
                            Thread thread1 = new Thread(new ThreadStart(() =>
                                {
                                    try
                                    {
                                        // The fourth field goes through Convert.ToInt32, so a
                                        // non-numeric value throws inside the thread. The error is
                                        // logged there and no packet is sent from this thread.
                                        CBroadCastData brTest = new CBroadCastData(Convert.ToInt32(SavedWolParametrs[3]), true, SavedWolParametrs[2]);
                                        string[] broadcastIPAdd = SavedWolParametrs[1].Split(',');

                                        for (int i = 0; i < broadcastIPAdd.Length; i++)
                                        {
                                            CWolClient wolTest1 = new CWolClient(broadcastIPAdd[i]);
                                            wolTest1.BroadcastMagicPacket(ref brTest);
                                            RPCSuiteLog.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket - macID -" + broadcastIPAdd[i]);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                    }
                                }));

                            thread1.Start();

                            // This second thread passes the address field whole, without splitting
                            // it. For "2|a,b|x|7" its client is built from "a,b". For a single
                            // address both threads send to the same one.
                            Thread thread2 = new Thread(new ThreadStart(() =>
                                {
                                    try
                                    {
                                        CBroadCastData brTest = new CBroadCastData(Convert.ToInt32(SavedWolParametrs[3]), true, SavedWolParametrs[2]);
                                        CWolClient wolTest = new CWolClient(SavedWolParametrs[1]);
                                        wolTest.BroadcastMagicPacket(ref brTest);
                                        RPCSuiteLog.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket");
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                    }
                                }));

                            thread2.Start();


                            // The notification is shown right after both threads start, without
                            // waiting for their packets, so it appears even if a send later fails.
                            if (NotificationForWOl != null)
                            {
                                NotificationForWOl.Close();
                            }
                            NotificationForWOl = new Notification.RemoteUpdate("RemoteUpdateNotification", true, heldItem.MachineName);
                            NotificationForWOl.Show();
                            if (NotificationCloseTimer == null)
                            {
                                NotificationCloseTimer = new DispatcherTimer();
                            }
                            NotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                            NotificationCloseTimer.IsEnabled = true;
                            NotificationCloseTimer.Tick += NotificationClose;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Unable to use WOL: exception: " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("TriggerWOL_Click: exception: " + ex.ToString());
            }
        }
        /// <summary>
        /// Builds a websocket client for the configured broker, using the stored user, tokens and
        /// proxy settings. If building fails it logs the error and returns null.
        /// </summary>
        public WebSocketClient.RPCWebSocketClient CreateTempWebSocket()
        {
            WebSocketClient.RPCWebSocketClient tempwebsock = null;
            try
            {
                // The username read from DesktopIconClick is the key for that user's access token
                // in the "AT" section, so the two reads must happen in this order.
                string usrName = ini.Read("Username", "DesktopIconClick");
                string strProfileAccessToken = ini.Read(usrName, "AT");
                string strViewerAccessTok = ini.Read("ViewerAT", "AT");
                string currentBroker = ini.Read("WB", "Broker");
                // An empty broker setting falls back to a fixed default host, so a URL can always
                // be built.
                if (string.IsNullOrEmpty(currentBroker))
                {
                    currentBroker = "broker1.relay.example";
                }
                // The local machine ID gets a "_wol" suffix, so this temporary connection
                // registers under an ID different from the plain local ID.
                string url = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_wol",
                    currentBroker, strProfileAccessToken, strViewerAccessTok, ini.Read("ID", "General Settings").Trim());
                string strProxyAddr = string.Empty;
                string strProxyPort = string.Empty;
                string strProxyUsername = string.Empty;
                string strProxyPassword = string.Empty;
                string fullProxyIp = string.Empty;

                string isProxyNeeded = ini.Read("proxytype", "Proxy Settings");
                if (isProxyNeeded == "1" || isProxyNeeded == "2")
                {
                    strProxyAddr = ini.Read("proxyip", "Proxy Settings");
                    strProxyPort = ini.Read("proxyport", "Proxy Settings");
                    strProxyUsername = ini.Read("username", "Proxy Settings");
                    strProxyPassword = ini.Read("password", "Proxy Settings");
                    if (strProxyAddr != null && strProxyAddr != string.Empty)
                    {
                        fullProxyIp = "http://" + strProxyAddr + ":" + strProxyPort;
                    }
                }
                tempwebsock = new RPCWebSocketClient(url, fullProxyIp, strProxyUsername, strProxyPassword);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CreateTempWebSocket [" + ex.ToString() + "]");
            }

            return tempwebsock;
        }
        /// <summary>
        /// Tick handler of the wake-notification timer. It closes the notification, clears the
        /// field and disables the timer, so it fires once per wake click.
        /// </summary>
        private void NotificationClose(object sender, EventArgs e)
        {
            if (NotificationForWOl != null)
            {
                NotificationForWOl.Close();
            }
            NotificationForWOl = null;
            NotificationCloseTimer.IsEnabled = false;
        }

        /// <summary>
        /// Does the same for the screenshot notification and its own timer, which are kept separate
        /// from the wake ones.
        /// </summary>
        private void ScreenshotNotificationClose(object sender, EventArgs e)
        {
            if (NotificationforScreenshot != null)
            {
                NotificationforScreenshot.Close();
            }
            NotificationforScreenshot = null;
            ScreenshotNCloseTimer.IsEnabled = false;
        }

        /// <summary>
        /// Refreshes the instant-access fields and the sign-up and configure banners. It can be
        /// called from a background thread, so each part runs on the UI thread through
        /// Dispatcher.Invoke, which waits until the delegate finishes.
        /// </summary>
        private void CallInstantChanges()
        {
            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
            {
                m_instUsername = ini.Read("Username", "RegSettings Instant");
                // The stored access password is decrypted before it is shown in the host-key box.
                // The text fields and generatedSessionID then all use the same ini values.
                m_instHostkey = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings Instant"));
                sessionIDBox.Text = m_instUsername;
                sessionHostKeyBox.Text = m_instHostkey;
                ShowCancelOrRefreshButton(InstantSesssionState.CloseSession);
                RpcHostStatusColor = RTC;
                StatusMessageText.Text = "Ready to connect";
                StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                generatedSessionID = sessionIDBox.Text;
            })); RPCSuiteLog.WriteLogFile("RPCSuite : Instant Access : Enabled");
            }
            catch (ObjectDisposedException)
            {
                RPCSuiteLog.WriteLogFile(
                    "The Instant Access dialog was closed before the instant access ID was generated and a \"ObjectDisposedException\" was thrown .");
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                {
                    // A "true" login hides sign-up. Users and super admins then get a free-trial
                    // grid whose kind depends on the product name. Other roles only lose the
                    // configure banner.
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        SignUpNowGrid.Visibility = Visibility.Collapsed;
                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            if ("RemotePC" == App.ProductName)
                            {
                                ShowFreeTrialGrid();
                            }
                            else
                            {
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid25");
                            }
                            // This check runs after the product branch and can override it. For
                            // the "RemotePC" product with service type "3" started,
                            // ShowFreeTrialGrid runs first, then the configure banner is collapsed
                            // and the grid shown without it.
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid26");
                            }
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        SignUpNowGrid.Visibility = Visibility.Visible;
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }

                    // With both banners hidden, the visible list view gets a zero margin. If
                    // either banner shows, the group list keeps a 34-unit bottom margin.
                    if ((SignUpNowGrid.Visibility == Visibility.Collapsed) && (ConfigureNowGrid.Visibility == Visibility.Collapsed))
                    {
                        if (ListGrid.Visibility == Visibility.Visible)
                            HostListView.Margin = new Thickness(0, 0, 0, 0);
                        else
                            GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }
                }));
        }

        /// <summary>
        /// Runs as a waiting loop, so it belongs on a background thread. Each signal on the
        /// "Global\RPCSuite" event refreshes the instant-access panel and then waits again.
        /// </summary>
        private void OTAConfiguredFromwebReceiveEvent()
        {
            int tryCount = 0;

            while (true)
            {
                try
                {
                    // Opens or creates the manual-reset named event. If this throws, the outer
                    // catch waits one second and tries again.
                    EventWaitHandle PKeyhandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCSuite");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("EndSession: Waiting");
                            // Blocks until another party sets the event, so the thread is idle
                            // between signals.
                            PKeyhandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("EndSession Received");
                            CallInstantChanges();
                            ShowCancelOrRefreshButton(InstantSesssionState.CloseSession);
                            // A manual-reset event stays signalled, so without this Reset, WaitOne
                            // would return at once and the refresh would repeat in a tight loop.
                            PKeyhandle.Reset();
                        }
                        catch (ThreadAbortException)
                        {
                            PKeyhandle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at OTAConfiguredFromwebReceiveEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    tryCount++;

                    if (tryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Rename Button Click Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuRename_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ContextMenuClickedItem != null)
            {
                string ct = ContextMenuClickedItem.MachineName;
                string isAccountExpired = string.Empty;
                isAccountExpired = ini.Read("AccountStatus", "General Settings");
                string FreeTrail = string.Empty;
                FreeTrail = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // A status of "S" blocks renaming. The empty check adds no extra case, since an
                // empty status already differs from "S".
                if (isAccountExpired != "S" || string.IsNullOrEmpty(isAccountExpired))
                {
                    // FreeTrailDays is read from the current user's section, and "0" means no
                    // renaming is allowed. An empty or missing value still allows the rename.
                    if (FreeTrail != "0")
                    {
                        var RenameDialog = new RenameHostWindow(ContextMenuClickedItem, OriginalObsColGrpHostListData?.ToList());
                        if (WindowState == WindowState.Minimized)
                        {
                            RenameDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            RenameDialog.Owner = this;
                            // The main window is dimmed while the modal dialog is open and
                            // restored afterwards. Setting Topmost to true and then false brings
                            // it back to the front without leaving it pinned on top.
                            this.Opacity = 0.3;
                        }
                        else
                        {
                            RenameDialog.Owner = this;
                            RenameDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            this.Opacity = 0.3;
                        }
                        var dialogResult = RenameDialog.ShowDialog().Value;
                        this.Opacity = 1;
                        this.Topmost = true;
                        this.Topmost = false;
                        try
                        {
                            if (bInternet)
                            {
                                try
                                {
                                    // The rename dialog's results are read back from the user's
                                    // ini section. Both names must be present, otherwise the list
                                    // is left unchanged.
                                    string newName = ini.Read("NewHostname", ini.Read("Username", "DesktopIconClick"));
                                    string oldName = ini.Read("OldHostname", ini.Read("Username", "DesktopIconClick"));
                                    if (!string.IsNullOrEmpty(newName) && !string.IsNullOrEmpty(oldName))
                                    {
                                        // Only groups whose number equals the item's group_info
                                        // are searched. A non-numeric group_info throws and is
                                        // swallowed by the empty catch below, and the saved names
                                        // are then not cleared.
                                        var selectedList = this.Ent_ObsColGrpHostListData.ToList().Where(x => x.Groupinfonumber == Convert.ToInt32(ContextMenuClickedItem.group_info)).ToList();
                                        string _machineName = oldName;
                                        if (selectedList != null)
                                            foreach (var item in selectedList.ToList())
                                            {
                                                // Only the first child in each group whose name
                                                // matches the old name is renamed. The list rows are
                                                // changed in place, without reloading the groups.
                                                var listItem = item.Children.ToList().FirstOrDefault(x => x.MachineName == _machineName);
                                                if (listItem != null)
                                                {
                                                    listItem.MachineName = newName;
                                                }
                                            }
                                        // Both saved names are cleared after use, so a later
                                        // dialog that is cancelled does not rename the rows again.
                                        ini.Write("NewHostname", string.Empty, ini.Read("Username", "DesktopIconClick"));
                                        ini.Write("OldHostname", string.Empty, ini.Read("Username", "DesktopIconClick"));
                                    }
                                }
                                catch (Exception) { }

                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ ContexMenuRename [" + ex.ToString() + "]");
                        }
                    }
                    else
                    {
                        // bPopupOpned stops a second upgrade box from opening on top of one
                        // already shown.
                        if (!bPopupOpned)
                        {
                            var renameUpgradeBox = new ObriTo.NewUI.UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                            this.Opacity = 0.3;
                            renameUpgradeBox.ShowDialog();
                            renameUpgradeBox.Opacity = 1;
                            this.Opacity = 1;
                        }

                    }

                }
                else
                {
                    if (!bPopupOpned)
                    {
                        var renameUpgradeBox = new ObriTo.NewUI.UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        this.Opacity = 0.3;
                        renameUpgradeBox.ShowDialog();
                        renameUpgradeBox.Opacity = 1;
                        this.Opacity = 1;
                    }

                }

            }
        }

        /// <summary>
        /// Asks for a new personal key for the chosen host and passes it on through the ini file
        /// and a named event. A remote host gets a JSON message, while the local host gets an
        /// encrypted key in its own settings.
        /// </summary>
        private void ContextMenuPersonalKey_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (ini.Read("AccountStatus", "General Settings") != "S")
                {
                    // When opened outside the context menu, the item is taken from the clicked
                    // element's DataContext. If that is not a GroupListDataModel it stays null and
                    // the error message is shown.
                    if (ContextMenuClickedItem == null)
                        ContextMenuClickedItem = (e.OriginalSource as System.Windows.FrameworkElement).DataContext as GroupListDataModel;
                    if (ContextMenuClickedItem != null)
                    {
                        bool isCancelClick = false;
                        // The level passed to the key dialog is 0 by default, 1 when the host
                        // allows password changes, and 2 for App.IsUser, which wins over 1.
                        int enableFullControl = 0;

                        if (ContextMenuClickedItem.AllowPasswordChange == "1")
                        {
                            enableFullControl = 1;
                        }
                        if (App.IsUser)
                        {
                            enableFullControl = 2;
                        }
                        string sChangeKey = ChangePersonalKey(this, ContextMenuClickedItem.MachineName, enableFullControl, ref isCancelClick);
                        // Cancelling the dialog sends nothing and writes nothing.
                        if (isCancelClick == false)
                        {
                            if (ContextMenuClickedItem.SelfComputer != Enumerations.SelfComputer.Self)
                            {
                                string jsonString = string.Empty;

                                // A returned "RMV" means removal. For a remote host this sends an
                                // empty pkeyset, while any other key is encrypted before being
                                // placed in the message.
                                if (sChangeKey == "RMV")
                                {
                                    // Remove personao lkey
                                    jsonString = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\",\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\",message_details:{\"type\":\"personalkey\",\"hostdesc\":\"" + ContextMenuClickedItem.MachineName + "\",\"pkeyset\":\"" + "" + "\"}}";
                                }
                                else
                                {
                                    string encryptedString = string.Empty;
                                    EncryptPasswords(sChangeKey.Trim(), ref encryptedString);
                                    jsonString = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\",\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\",message_details:{\"type\":\"personalkey\",\"hostdesc\":\"" + ContextMenuClickedItem.MachineName + "\",\"pkeyset\":\"" + encryptedString + "\"}}";
                                }

                                // The message goes under the current user's key in the "Change
                                // Personal Key" section. It is written before the RPCChangePKey
                                // event is set, so the waiter can read it when woken.
                                ini.Write(ini.Read("Username", "DesktopIconClick"), jsonString, "Change Personal Key");
                                EventWaitHandle PKeyhandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangePKey");
                                PKeyhandle.Set();
                                RPCSuiteLog.WriteLogFile("Change Personal Key event set");
                            }
                            else
                            {
                                string sDefKeyFlag = "0";
                                if (sChangeKey == "RMV")
                                {
                                    // Removing the local key resets it to the first four
                                    // characters of UserTopic and marks it as the default. A
                                    // UserTopic shorter than four characters throws, and the outer
                                    // catch then shows the error box.
                                    sChangeKey = ContextMenuClickedItem.UserTopic.Substring(0, 4);
                                    sDefKeyFlag = "1";
                                }
                                ini.Write("IsDefaultkey", sDefKeyFlag, "RegSettings");
                                string strEncryptedpkey = string.Empty;
                                // The local key is saved AES-encrypted under RegSettings.
                                // RPCChangeSelfPKey is then set, so a waiter can apply the new
                                // key.
                                strEncryptedpkey = RPCRegitryAPIs.AesHostKeyEncrypt(sChangeKey);
                                ini.Write("Access Password", strEncryptedpkey, "RegSettings");
                                EventWaitHandle PKeyhandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                                PKeyhandle.Set();
                                RPCSuiteLog.WriteLogFile("Change Self Personal Key event set");
                            }
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Context was null");
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, "Unable to change/set Personal Key, please try later", 1, "");
                    }
                }
                else
                {
                    // The cursor is reset first, so a busy cursor left by an earlier step does not
                    // stay over the upgrade box.
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    if (!bPopupOpned)
                    {
                        var renameUpgradeBox = new ObriTo.NewUI.UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        this.Opacity = 0.3;
                        renameUpgradeBox.ShowDialog();
                        renameUpgradeBox.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("error: " + ex.ToString());
                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, "Unable to change/set Personal Key, please try later", 1, "");
            }
        }
    }
}
