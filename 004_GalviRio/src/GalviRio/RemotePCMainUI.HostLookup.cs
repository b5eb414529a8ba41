/*
 * Resolves host entries for remote sessions and handles several messages relayed from the viewer
 * process for this main window. The lookup helpers choose between the regular host list, the
 * scheduler host list and the children of the tree group whose GroupInfo is "-2". They choose by
 * whether an active connection record for the machine carries a Resource_Scheduler_Id.
 * Pipe-message handlers cover attended broadcasts, attended status updates and admin-credential
 * prompts, and they marshal all window work onto the UI dispatcher. The classic-grid handlers turn
 * button clicks and double-clicks on a host row into connection launches.
 */
using Newtonsoft.Json;
using GalviRio.PopUpWindows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using CheckBox = System.Windows.Controls.CheckBox;
using Binding = System.Windows.Data.Binding;

namespace GalviRio
{
    public partial class RemotePCMainUI : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        private List<RemoteHostModel> GetHostMachineItems(string machineId, string hostDesc)
        {
            List<RemoteHostModel> returnResourceList = new List<RemoteHostModel>();
            ActiveConnectionDetails sessiondetails = null;

            if (!String.IsNullOrEmpty(machineId))
            {
                // If no active connection is known for the ID, a bare record holding only the ID
                // is built, so the ID is still used for matching below.
                sessiondetails = GetDeatilsFromActiveConnectionListWithMachineID(machineId);
                if (sessiondetails == null)
                {
                    sessiondetails = new ActiveConnectionDetails();
                    sessiondetails.HostMachineId = machineId;
                }
            }

            if (!String.IsNullOrEmpty(hostDesc))
            {
                sessiondetails = GetDeatilsFrommActiveConnectionListWithMachineName(hostDesc);
                if (sessiondetails == null)
                {
                    sessiondetails = new ActiveConnectionDetails();
                    sessiondetails.HostMachineName = hostDesc;
                }
            }

            if (sessiondetails != null)
            {
                // An empty scheduler ID sends the search to the regular host list. A non-empty one
                // sends it to the scheduler host list.
                if (string.IsNullOrEmpty(sessiondetails.Resource_Scheduler_Id))
                {
                    // The machine ID takes priority over the host name when the record has both.
                    if (!string.IsNullOrEmpty(sessiondetails.HostMachineId))
                    {
                        // Each list the search reads can be null, and the null-conditional chain
                        // falls back to an empty list. Entries from the "-2" tree group are
                        // searched separately and appended after the regular matches.
                        returnResourceList = CompleteHostList?.Where(x => x.MachineID == sessiondetails.HostMachineId && x.HostStatus != 0)?.ToList() ?? new List<RemoteHostModel>();
                        var hostItemTouple = RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == "-2")?.Children.FirstOrDefault(y => y.MachineID == sessiondetails.HostMachineId && y.HostStatus != 0);

                        if (hostItemTouple != null)
                            returnResourceList.Add(hostItemTouple);

                        return returnResourceList;
                    }
                    else if (!string.IsNullOrEmpty(sessiondetails.HostMachineName))
                    {
                        returnResourceList = CompleteHostList?.Where(x => x.HostName == sessiondetails.HostMachineName && x.HostStatus != 0)?.ToList() ?? new List<RemoteHostModel>();
                        var hostItemTouple2 = RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == "-2")?.Children.FirstOrDefault(y => y.HostName == sessiondetails.HostMachineName && y.HostStatus != 0);

                        if (hostItemTouple2 != null)
                            returnResourceList.Add(hostItemTouple2);

                        return returnResourceList;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(sessiondetails.HostMachineId))
                    {
                        // The scheduler branch matches only on machine ID or name here, not on the
                        // scheduler ID, and it does not consult the "-2" group.
                        returnResourceList = CompleteHostListScheduler?.Where(x => x.MachineID == sessiondetails.HostMachineId && x.HostStatus != 0)?.ToList() ?? new List<RemoteHostModel>();
                        return returnResourceList;
                    }
                    else if (!string.IsNullOrEmpty(sessiondetails.HostMachineName))
                    {
                        returnResourceList = CompleteHostListScheduler?.Where(x => x.HostName == sessiondetails.HostMachineName && x.HostStatus != 0)?.ToList() ?? new List<RemoteHostModel>();
                        return returnResourceList;
                    }
                }
            }

            return returnResourceList;
        }

        /// <summary>
        /// Finds a single host by name through its active connection record. Reconnection set to
        /// true drops the HostStatus != 0 filter, so a host with status 0 can still be returned for
        /// a reconnect.
        /// </summary>
        private RemoteHostModel GetHosItemWithMachineName(string hostDesc, bool Reconnection = false)
        {
            RemoteHostModel hostItem = null;
            ActiveConnectionDetails sessiondetails = GetDeatilsFrommActiveConnectionListWithMachineName(hostDesc);
            // With no active connection record, the match is made on HostName directly. With a
            // record, the match is made on its HostMachineId, which can find the host even when
            // the displayed name differs.
            if (sessiondetails == null)
            {
                if (!Reconnection)
                    hostItem = CompleteHostList?.FirstOrDefault(x => x.HostName == hostDesc && x.HostStatus != 0);
                else
                    hostItem = CompleteHostList?.FirstOrDefault(x => x.HostName == hostDesc);
            }
            else if (string.IsNullOrEmpty(sessiondetails.Resource_Scheduler_Id))
            {
                if (!Reconnection)
                    hostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == sessiondetails.HostMachineId && x.HostStatus != 0);
                else
                    hostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == sessiondetails.HostMachineId);
            }
            else
            {
                // For scheduler sessions, both the machine ID and the scheduler ID must match,
                // because the scheduler list can hold the same machine under several scheduler
                // entries.
                if (!Reconnection)
                    hostItem = CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == sessiondetails.HostMachineId && x.ResourceSchedulerUid == sessiondetails.Resource_Scheduler_Id && x.HostStatus != 0);
                else
                    hostItem = CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == sessiondetails.HostMachineId && x.ResourceSchedulerUid == sessiondetails.Resource_Scheduler_Id);
            }
            return hostItem;
        }


        /// <summary>
        /// Builds a fresh RemoteHostModel for an attended session instead of looking one up in the
        /// host lists. The lookup key is a session ID by default, or a machine ID when isMachineID
        /// is true. It returns null when no attended record is found.
        /// </summary>
        private RemoteHostModel GetRemoteHostModelOfAttendedHostItem(string ATsessionID, bool isMachineID = false)
        {
            RemoteHostModel hostItem = null;
            AttendedSessionIDDetails AttendedInfo = isMachineID ? GetItemFromAttendedActiveConnectionListMachineID(ATsessionID) : GetItemFromAttendedActiveConnectionListSessionID(ATsessionID);
            if (AttendedInfo != null)
            {
                // Only the first entry of host_details is used.
                AttendedAccessHostDetail hostDetail = AttendedInfo?.host_details[0];
                hostItem = new RemoteHostModel(false);
                hostItem.MachineID = hostDetail.machine_id;
                hostItem.UserName = hostDetail.username;
                hostItem.ResourceSchedulerUid = "";
                hostItem.Proxy = hostDetail.proxy;
                hostItem.HostName = hostDetail.host_name;
                hostItem.Version = hostDetail.version;
                // The OS string has its dots removed before parsing, so "10.0" becomes 100. A
                // string that still fails to parse leaves HostOS at 0.
                int.TryParse(hostDetail.host_os.Replace(".", ""), out int hostos);
                hostItem.HostOS = hostos;
            }
            return hostItem;
        }

        /// <summary>
        /// Returns the display name for a machine ID, or an empty string when the ID is empty or no
        /// host matches. Unlike the other lookups, this one does not filter on HostStatus.
        /// </summary>
        private string GetHostDescriptionFromMachineID(string hostMachineID)
        {
            if (string.IsNullOrEmpty(hostMachineID))
            {
                return string.Empty;
            }
            ActiveConnectionDetails sessiondetails = GetDeatilsFromActiveConnectionListWithMachineID(hostMachineID);
            RemoteHostModel hostItem;
            // The scheduler list is searched only when an active connection record exists and
            // carries a scheduler ID. Otherwise the regular list is searched.
            if (sessiondetails == null || string.IsNullOrEmpty(sessiondetails.Resource_Scheduler_Id))
            {
                hostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == hostMachineID);
            }
            else
            {
                hostItem = CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == hostMachineID && x.ResourceSchedulerUid == sessiondetails.Resource_Scheduler_Id);
            }
            return hostItem?.HostName ?? string.Empty;
        }

        /// <summary>
        /// Finds an available host, one whose HostStatus is not 0, by machine ID. The scheduler ID
        /// is taken from the machine's active connection record.
        /// </summary>
        private RemoteHostModel GetHosItemWithMachineID(string hostMachineID)
        {
            RemoteHostModel hostItem = null;
            ActiveConnectionDetails sessiondetails = GetDeatilsFromActiveConnectionListWithMachineID(hostMachineID);
            if (sessiondetails == null || string.IsNullOrEmpty(sessiondetails.Resource_Scheduler_Id))
            {
                hostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == hostMachineID && x.HostStatus != 0);
            }
            else
            {
                hostItem = CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == hostMachineID && x.ResourceSchedulerUid == sessiondetails.Resource_Scheduler_Id && x.HostStatus != 0);
            }
            return hostItem;
        }

        /// <summary>
        /// Same search as the single-argument overload, but the caller supplies the scheduler ID.
        /// An empty or null value selects the regular host list.
        /// </summary>
        private RemoteHostModel GetHosItemWithMachineID(string hostMachineID, string resource_Scheduler_Id)
        {
            RemoteHostModel hostItem = null;
            if (string.IsNullOrEmpty(resource_Scheduler_Id))
            {
                hostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == hostMachineID && x.HostStatus != 0);
            }
            else
            {
                hostItem = CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == hostMachineID && x.ResourceSchedulerUid == resource_Scheduler_Id && x.HostStatus != 0);
            }
            return hostItem;
        }

        /// <summary>
        /// Picks the host entry whose display message should be shown. Scheduler hosts come from
        /// the scheduler list. Other hosts come from the "-2" group's children when
        /// isRecentlyAccessedGroup is true, or from the regular list otherwise.
        /// </summary>
        private RemoteHostModel GetHostToDisplayMessage(string machineID, string resource_SchedulerId, bool isRecentlyAccessedGroup)
        {
            RemoteHostModel hostItem = null;
            if (string.IsNullOrEmpty(resource_SchedulerId))
            {
                if (isRecentlyAccessedGroup)
                {
                    hostItem = RemoteHostObsColData.Where(x => x.GroupInfo == "-2").FirstOrDefault()?.Children.Where(y => y.MachineID == machineID && y.HostStatus != 0)?.FirstOrDefault();
                }
                else
                {
                    hostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == machineID && x.HostStatus != 0);
                }
            }
            else
            {
                hostItem = CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == machineID && x.ResourceSchedulerUid == resource_SchedulerId && x.HostStatus != 0);
            }
            return hostItem;
        }

        /// <summary>
        /// When the given host has SHFlag1 equal to "2", clears display messages on other entries
        /// for the same machine. It then closes that machine's host-authentication window. Any
        /// exception is caught and logged, so callers never see a failure from here.
        /// </summary>
        private void ClearPreviousSchedulerHostDisplayMessages(RemoteHostModel hostItem)
        {
            try
            {
                List<RemoteHostModel> hosts = new List<RemoteHostModel>();


                if (hostItem.SHFlag1 == "2")
                {
                    // The lists searched are the opposite of the host's own kind. A scheduler item
                    // clears the regular-list and "-2" group copies, and a regular item clears the
                    // scheduler-list copies. This leaves the message on the given host itself in
                    // place.
                    if (hostItem.IsSchedulerItem)
                    {
                        hosts = CompleteHostList?.Where(x => x.MachineID == hostItem.MachineID && !string.IsNullOrEmpty(x.DisplayMessage))?.ToList() ?? new List<RemoteHostModel>();
                        RemoteHostModel hostItemTouple = RemoteHostObsColData?.Where(x => x.GroupInfo == "-2").FirstOrDefault()?.Children.Where(y => y.MachineID == hostItem.MachineID && !string.IsNullOrEmpty(y.DisplayMessage)).FirstOrDefault();
                        if (hostItemTouple != null)
                            hosts.Add(hostItemTouple);
                    }
                    else
                    {
                        List<RemoteHostModel> hosts2 = CompleteHostListScheduler?.Where(x => x.MachineID == hostItem.MachineID && !string.IsNullOrEmpty(x.DisplayMessage))?.ToList() ?? new List<RemoteHostModel>();
                        hosts.AddRange(hosts2);
                    }


                    // The authentication window is closed only if at least one message was
                    // actually cleared.
                    if (hosts.Any())
                    {
                        foreach (var host in hosts)
                        {
                            RemoveDisplayMsgForHost(host, true, false, true);
                        }
                        var hostAuthComputerObj = GetHostAuthenticationComputerObjFromDic(hostItem.MachineID, ConnectionType.RemoteConnection);
                        if (hostAuthComputerObj != null)
                        {
                            // Closing the window goes through the application dispatcher because
                            // this method may run off the UI thread.
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                hostAuthComputerObj.CloseWindow();
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ClearPreviousSchedulerHostDisplayMessages : " + ex.ToString());
            }
        }

        //Attended Access Broadcast Server.
        private void ProcessAttendedBroadCastMessage(List<string> receivedCoreViewerMessageList)
        {
            // Expects the broadcast payload at index 1 and an optional machine ID at index 2. A
            // list with fewer than two items is ignored without logging.
            try
            {
                if (receivedCoreViewerMessageList.Count > 1)
                {
                    var msg = receivedCoreViewerMessageList[1];
                    if (!string.IsNullOrEmpty(msg))
                    {
                        try
                        {
                            // Resolve target sessionID from machineid included in the message
                            string targetSessionID = string.Empty;

                            // Prefer resolving targetSessionID by machine id embedded in the message
                            var macID = receivedCoreViewerMessageList.Count >= 3 ? receivedCoreViewerMessageList[2] : string.Empty;
                            if (!String.IsNullOrEmpty(macID))
                            {
                                // The machine ID is compared ignoring case, so "AB12" matches a
                                // stored "ab12".
                                var entry = AttendedSessionIDList.FirstOrDefault(t => string.Equals(t.Macid, macID, StringComparison.OrdinalIgnoreCase));
                                if (entry != null)
                                    targetSessionID = entry.SessionID;
                            }

                            // Fallback: Try to parse hostdesc from the core viewer message
                            if (string.IsNullOrEmpty(targetSessionID))
                            {
                                // The fallback takes the hostdesc value from the JSON text of the
                                // message and uses it as the target session ID. For example, a
                                // message containing "hostdesc":"S-7" targets session S-7. If
                                // there is no match, Groups[1].Value is an empty string, which
                                // leads to the broadcast-to-all branch.
                                targetSessionID = Regex.Match(msg, "\"hostdesc\":\"([^\"]+)\"").Groups[1].Value;
                            }

                            if (!string.IsNullOrEmpty(targetSessionID))
                            {
                                SendAttendedBroadCastMessage(msg, targetSessionID);
                                Log.WriteLogFile("Connect to Attended Host Brodcast Done for sessionID [" + targetSessionID + "]");
                            }
                            else
                            {
                                // Without a target, the message goes to every tracked attended
                                // socket that is non-null and reports isConnected.
                                Log.WriteLogFile("ProcessAttendedBroadCastMessage: sessionID not found in message list, broadcasting to all active attended sockets");
                                // Fallback: broadcast to all currently active attended websockets.
                                foreach (var kvp in AttendedWebsocketTracker)
                                {
                                    // Each socket send has its own try block, so one failing
                                    // socket is logged and the loop still reaches the rest.
                                    try
                                    {
                                        if (kvp.Value != null && kvp.Value.isConnected)
                                        {
                                            kvp.Value.SendData(msg);
                                        }
                                    }
                                    catch (Exception exSocket)
                                    {
                                        Log.WriteLogFile("Exception broadcasting to attended socket [" + kvp.Key + "]: " + exSocket.ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception @ Attended Host Brodcast [" + ex.ToString() + "]");
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("ProcessAttendedBroadCastMessage: Received empty broadcast message from CoreViewer");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessAttendedBroadCastMessage : " + ex.ToString());
            }
        }

        /// <summary>
        /// Forwards a viewer status message to the attended-user view, but only when that view is
        /// the content currently loaded in LoadConnectAttendeUserXaml. Otherwise the message is
        /// dropped. The check and the call run on the UI thread through the dispatcher.
        /// </summary>
        private void UpdateAttendedSessionStatus(List<string> coreViewerMessageList)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (LoadConnectAttendeUserXaml.Content != null)
                    {
                        var conn = LoadConnectAttendeUserXaml.Content;
                        if (conn is ConnectAttendedUser)
                        {
                            (conn as ConnectAttendedUser)?.UpdateAttendedStatusFromCoreViewer(coreViewerMessageList);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateInstantSessionStatus : " + ex.ToString());
            }
        }

        /// <summary>
        /// Handles a reconnect-as-admin request: index 1 holds the host machine ID and index 2 the
        /// connection ID. The prompt is opened from a new STA thread so the pipe handler returns
        /// without waiting for the window.
        /// </summary>
        private void ProcessReConnectAsAdminMessage(List<string> ReceivedCoreViewerMessageList)
        {
            if (ReceivedCoreViewerMessageList.Count > 2)
            {
                try
                {
                    var macid = ReceivedCoreViewerMessageList[1];
                    var connectionID = ReceivedCoreViewerMessageList[2];
                    Thread t = new Thread(() => ShowWindowsAdminCredentialWindow(macid, connectionID));
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : " + "Exception @ statusID == 87983" + ex.Message);
                }
            }
            else
            {
                Log.WriteLogFile("CoreViewer Pipe Message : Status ID 87983 recevied for reconnent as admin from Coreviewer with incorrect pipe message.");
            }
        }

        /// <summary>
        /// Keeps at most one admin-credential window per connection ID, tracked in
        /// AdminCredobjectsDict. A repeated request for the same ID brings the existing window
        /// forward instead of opening another.
        /// </summary>
        private void ShowWindowsAdminCredentialWindow(string hostMacID, string connectionID)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (!AdminCredobjectsDict.ContainsKey(connectionID))
                    {
                        WindowsAdminCredentials windowsAdminCredentials = new WindowsAdminCredentials(hostMacID, connectionID);
                        windowsAdminCredentials.Show();
                        // Setting Topmost on and then off lifts the window above other windows
                        // once without leaving it pinned on top. Activate then gives it focus.
                        windowsAdminCredentials.Topmost = true;
                        windowsAdminCredentials.Topmost = false;
                        windowsAdminCredentials.Activate();
                        AdminCredobjectsDict.Add(connectionID, windowsAdminCredentials);
                    }
                    else
                    {
                        var credWindow = AdminCredobjectsDict[connectionID] as WindowsAdminCredentials;
                        credWindow.Topmost = true;
                        credWindow.Topmost = false;
                        credWindow.Activate();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWindowsAdminCredentialWindow : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes any admin-credential or admin-authentication popup registered under the
        /// connection ID. Both dictionaries are checked independently, so one or both popups may be
        /// closed.
        /// </summary>
        public void CloseAdminPopupsWhenViewerClosed(string connectionID)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    if (AdminCredobjectsDict.ContainsKey(connectionID))
                    {
                        (AdminCredobjectsDict[connectionID] as WindowsAdminCredentials).Close();
                    }

                    if (AdminAuthenticationobjectsDict.ContainsKey(connectionID))
                    {
                        (AdminAuthenticationobjectsDict[connectionID] as AdminAuthentication).Close();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseAdminPopupsWhenViewerClosed : " + ex.ToString());
            }
        }

        #region ClassicGrid

        /// <summary>
        /// Connect button handler for a grid row. It stops if the network-error window reports a
        /// problem or the account needs an upgrade. Otherwise it selects the matching tree item and
        /// launches a connection.
        /// </summary>
        private void ClassicConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                    return;
                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }
                if (((FrameworkElement)sender).DataContext is RemoteHostModel hostItem)
                {
                    if (hostItem != null)
                    {
                        GridSelectTreeViewHostItem(hostItem, true);
                        // The dual-connect button setting takes precedence over the version check.
                        // In that case the launch always uses false for the second argument.
                        // Otherwise, a host that passes VersionCheckForPerformanceHost is launched
                        // with true, an empty string and false.
                        if (IsDualConnectButton)
                        {
                            LaunchConnectionToHost(hostItem, false);
                        }
                        else if (VersionCheckForPerformanceHost(hostItem))
                        {
                            LaunchConnectionToHost(hostItem, true, "",false);
                        }
                        else
                        {
                            LaunchConnectionToHost(hostItem, false);
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ClassicConnectButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// A double-click on the host name connects only if the click lands within the rendered
        /// width of the text. The width is measured with FormattedText using the TextBlock's own
        /// font settings.
        /// </summary>
        private void HostMachineName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    TextBlock textBlock = sender as TextBlock;
                    Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                    FormattedText formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);
                    // Both values are rounded to two decimals before comparing. For example, a
                    // text width of 84.37 and a click at x 120.5 is ignored as a click on the
                    // blank area past the name, while a click at x 40.12 connects.
                    double actualWidth = Math.Round(formattedText.Width, 2);
                    double x = Math.Round(e.GetPosition(textBlock).X, 2);
                    if (x <= actualWidth)
                    {
                        ConnectToHostOnDoubleClick(sender);
                    }
                }

            }
            catch (Exception eX)
            {
                Log.WriteLogFile("E @ HostMachineName_MouseLeftButtonDown : " + eX.ToString());
            }
        }

        /// <summary>
        /// Unlike the name handler, any double-click on the icon connects, with no position check.
        /// </summary>
        private void HostMachineIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    ConnectToHostOnDoubleClick(sender);
                }
            }
            catch (Exception eX)
            {
                Log.WriteLogFile("E @ HostMachineIcon_MouseLeftButtonDown : " + eX.ToString());
            }
        }

        /// <summary>
        /// Any double-click on the in-session circle connects in the same way as the icon.
        /// </summary>
        private void HostMachineInsessionCircle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    ConnectToHostOnDoubleClick(sender);
                }
            }
            catch (Exception eX)
            {
                Log.WriteLogFile("E @ HostMachineInsessionCircle_MouseLeftButtonDown : " + eX.ToString());
            }
        }

        #endregion
    }
}
