/*
 * Builds and acts on the list of viewers connected to this machine. GetAllConnctedViewersInfo is
 * the single source: it parses the classic viewer list from the configuration INI readers and,
 * when deep integration is on, appends the performance viewers. ShowSelfMachineDetails, the
 * AccessedHost window, the close handlers and IsSelfMachineInSession all start from that list.
 * Closing splits by viewer kind: classic viewers go to the service through EventsToService, and
 * performance viewers get a pipe command plus removal from the local performance list. The
 * end-session and grid close handlers select the clicked row's host before acting on it.
 */
using Newtonsoft.Json;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.ComponentModel;


namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Common : viewers, Connected hosts, 
        private void ViewAllViewersButton_Click(object sender, RoutedEventArgs e)
        {
            ShowViewAllViewersWindow();
        }

        /// <summary>
        /// Raises or restores this window and then opens at most one AccessedHost window, filled
        /// with a fresh viewer snapshot. When fromToastPopUp is true the window is shown without
        /// blocking and the main window is dimmed until it closes; otherwise it goes through
        /// ShowDialogExtention. Exceptions are only logged.
        /// </summary>
        public void ShowViewAllViewersWindow(bool fromToastPopUp = false)
        {
            try
            {
                // Bring an existing instance of the window to front
                if (WindowState == System.Windows.WindowState.Minimized)
                {
                    WindowState = System.Windows.WindowState.Normal;
                }
                else if (IsVisible == false && !IsRegularHost())
                {
                    GetInstance.Show();
                }
                GetInstance.Activate();

                // A live AccessedHost instance means the viewers window is already open, so
                // nothing more is created.
                if (AccessedHost.Instance != null)
                {
                    return;
                }
                AccessedHost accessedHostForm = new AccessedHost(GetAllConnctedViewersInfo(), fromToastPopUp)
                {
                    Owner = GetCurrentParrentWindow()
                };
                if (fromToastPopUp)
                {
                    // Dims this window to 30% and stops it taking mouse input while the
                    // non-blocking viewers window is open; the Closing handler below puts both
                    // back.
                    this.Opacity = 0.3;
                    this.IsHitTestVisible = false;
                    accessedHostForm.Show();
                    // The handler is attached after Show, but Show returns straight away, so it is
                    // in place before the user can close the window.
                    accessedHostForm.Closing += (sender, e) =>
                    {
                        this.Opacity = 1;
                        this.IsHitTestVisible = true;
                    };
                }
                else
                {
                    accessedHostForm.ShowDialogExtention();
                }
                accessedHostForm = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowViewAllViewersWindow : " + ex.ToString());
            }
        }

        /// <summary>
        /// Each cancel button carries the viewer's machine ID in its Tag. A missing button, a
        /// non-string Tag or an empty ID does nothing.
        /// </summary>
        private void ConnectedViewerCancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Button cButton = sender as Button;
                if (cButton != null)
                {
                    string viewerMachineID = cButton.Tag as string;
                    if (!string.IsNullOrEmpty(viewerMachineID))
                    {
                        CloseConnectedViewer(viewerMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ConnectedViewerCancelClick : " + ex.ToString());
            }
        }

        /// <summary>
        /// Refreshes every view of who is connected to this machine. The self-machine row is looked
        /// up in the full host list and among the children of the group whose GroupInfo is "-2";
        /// the two may be different objects, and each found one is updated. The viewer list is read
        /// once, before the dispatcher call, so both rows, the toast popup and the sticky note all
        /// get the same snapshot.
        /// </summary>
        public void ShowSelfMachineDetails()
        {
            try
            {
                var selfMachine = CompleteHostList?.FirstOrDefault(x => x.ShowSelfComputer == Visibility.Visible);
                var raSelfMachine = RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == "-2")?.Children?.FirstOrDefault(y => y.ShowSelfComputer == Visibility.Visible);
                List<ConnectedViewerInfoClass> allConnectedViewerDetails = GetAllConnctedViewersInfo();
                // The row models feed bindings, so they are updated on the UI thread. Invoke is
                // synchronous, so this step finishes before the global event below is set.
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    if (selfMachine != null)
                    {
                        PopulateSelfMachineConnectedViewers(selfMachine, allConnectedViewerDetails);
                    }

                    if (raSelfMachine != null)
                    {
                        PopulateSelfMachineConnectedViewers(raSelfMachine, allConnectedViewerDetails);
                    }

                    ShowOrHideHostToastPopup("", allConnectedViewerDetails);
                    //To Close the sticky Note if it is not active connections
                    if (StickyNote.Instance != null)
                    {
                        // Gives the sticky note the names of the viewers still connected, so it
                        // can drop the ones that have left.
                        stickyNote.RemoveViewer(allConnectedViewerDetails?.Select(x => x.viewerName).ToList());
                    }
                }));

                // refresh viewers dialog
                try
                {
                    // Opens or creates a named, manual-reset event and sets it. Any other window
                    // or process waiting on that name, such as an open AccessedHost view, is told
                    // to reload its list. A failure here is logged on its own and does not undo
                    // the UI update above.
                    EventWaitHandle myEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_REFRESH_ACCESSED_HOST_UI);
                    myEvent.Set();
                    Log.WriteLogFile("SSMD event set : " + PredefinedGlobalEvents.GetInstance.EVENT_REFRESH_ACCESSED_HOST_UI);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception at ConnectedHostEvent : " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception at ShowSelfMachineDetails : " + ex.ToString());
            }
        }

        /// <summary>
        /// Fills the two viewer slots and the "show all" summary on a host row, and sets the row
        /// height to fit. 0 viewers: everything collapsed, height 35. 1 viewer: slot 1 only, height
        /// 70. 2 viewers: both slots, height 105. 3 or more: both slots emptied, the count shown as
        /// text (for example "4"), height 70. When no list is passed, it is read here.
        /// </summary>
        public void PopulateSelfMachineConnectedViewers(RemoteHostModel hostMachineItem, List<ConnectedViewerInfoClass> allConnectedViewerDetails = null)
        {
            try
            {
                if (allConnectedViewerDetails == null)
                {
                    allConnectedViewerDetails = GetAllConnctedViewersInfo();
                }

                // Each branch sets every slot property, including the unused ones, so a row that
                // held more viewers before doesn't keep stale names or IDs.
                if (allConnectedViewerDetails.Count > 0)
                {
                    if (allConnectedViewerDetails.Count == 1)
                    {
                        hostMachineItem.ShowConnectedViewer1 = Visibility.Visible;
                        hostMachineItem.ConnectedViewer1Name = allConnectedViewerDetails[0].viewerName;
                        hostMachineItem.ConnectedViewer1MACID = allConnectedViewerDetails[0].viewerMachineID;

                        hostMachineItem.ShowConnectedViewer2 = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewer2Name = string.Empty;
                        hostMachineItem.ConnectedViewer2MACID = string.Empty;

                        hostMachineItem.ShowAllConnectedViewers = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewersCount = string.Empty;

                        hostMachineItem.GridHeight = 70;
                    }
                    else if (allConnectedViewerDetails.Count == 2)
                    {
                        hostMachineItem.ShowConnectedViewer1 = Visibility.Visible;
                        hostMachineItem.ConnectedViewer1Name = allConnectedViewerDetails[0].viewerName;
                        hostMachineItem.ConnectedViewer1MACID = allConnectedViewerDetails[0].viewerMachineID;

                        hostMachineItem.ShowConnectedViewer2 = Visibility.Visible;
                        hostMachineItem.ConnectedViewer2Name = allConnectedViewerDetails[1].viewerName;
                        hostMachineItem.ConnectedViewer2MACID = allConnectedViewerDetails[1].viewerMachineID;

                        hostMachineItem.ShowAllConnectedViewers = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewersCount = string.Empty;

                        hostMachineItem.GridHeight = 105;
                    }
                    else
                    {
                        hostMachineItem.ShowConnectedViewer1 = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewer1Name = string.Empty;
                        hostMachineItem.ConnectedViewer1MACID = string.Empty;

                        hostMachineItem.ShowConnectedViewer2 = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewer2Name = string.Empty;
                        hostMachineItem.ConnectedViewer2MACID = string.Empty;

                        hostMachineItem.ShowAllConnectedViewers = Visibility.Visible;
                        hostMachineItem.ConnectedViewersCount = Convert.ToString(allConnectedViewerDetails.Count);

                        hostMachineItem.GridHeight = 70;
                    }
                }
                else
                {
                    hostMachineItem.ShowConnectedViewer1 = Visibility.Collapsed;
                    hostMachineItem.ConnectedViewer1Name = string.Empty;
                    hostMachineItem.ConnectedViewer1MACID = string.Empty;

                    hostMachineItem.ShowConnectedViewer2 = Visibility.Collapsed;
                    hostMachineItem.ConnectedViewer2Name = string.Empty;
                    hostMachineItem.ConnectedViewer2MACID = string.Empty;

                    hostMachineItem.ShowAllConnectedViewers = Visibility.Collapsed;
                    hostMachineItem.ConnectedViewersCount = string.Empty;

                    hostMachineItem.GridHeight = 35;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PopulateSelfMachineConnectedViewers : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the distinct classic viewers from configuration, followed by any performance
        /// viewers. Each value is read first through the Unicode INI reader and, when that gives
        /// nothing, through the plain reader. A missing or "0" count skips the machine list
        /// entirely. Parse errors are swallowed, so callers get whatever was collected up to that
        /// point, and the result is never null.
        /// </summary>
        public List<ConnectedViewerInfoClass> GetAllConnctedViewersInfo()
        {
            List<ConnectedViewerInfoClass> connectedViewers = new List<ConnectedViewerInfoClass>();
            try
            {
                string viewerCount = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("count", "multiple_conn");
                if (string.IsNullOrEmpty(viewerCount))
                {
                    viewerCount = ConfigurationIniFile.GetInstance.Read("count", "multiple_conn");
                }

                if (!string.IsNullOrEmpty(viewerCount) && viewerCount != "0")
                {
                    try
                    {
                        string machineList = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("machine_list", "multiple_conn");
                        if (string.IsNullOrEmpty(machineList))
                        {
                            machineList = ConfigurationIniFile.GetInstance.Read("machine_list", "multiple_conn");
                        }

                        if (!string.IsNullOrEmpty(machineList))
                        {
                            // The list is '|'-separated entries of "machineID,name". Trace of
                            // "M1,Desk|M1,Lab|M2,|M3": M1 is added as Desk; the second M1 is
                            // ignored because the first ID wins; "M2," splits into two parts with
                            // an empty name, so it becomes "Unknown"; "M3" has no comma and is
                            // skipped.
                            foreach (string machineEntry in machineList.Split('|'))
                            {
                                if (string.IsNullOrEmpty(machineEntry))
                                {
                                    continue;
                                }

                                string viewerMachineID = string.Empty;
                                string viewerName = string.Empty;
                                string[] entryParts = machineEntry.Split(',');
                                if (entryParts.Length > 1)
                                {
                                    viewerMachineID = entryParts[0];
                                    viewerName = entryParts[1];
                                }

                                if (!string.IsNullOrEmpty(viewerMachineID))
                                {
                                    if (string.IsNullOrEmpty(viewerName))
                                    {
                                        viewerName = "Unknown";
                                    }

                                    if (!connectedViewers.Any(x => x.viewerMachineID == viewerMachineID))
                                    {
                                        ConnectedViewerInfoClass viewerInfo = new ConnectedViewerInfoClass();
                                        viewerInfo.viewerMachineID = viewerMachineID;
                                        viewerInfo.viewerName = viewerName;
                                        connectedViewers.Add(viewerInfo);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }

            Log.WriteLogFile("Classic Connected Viewers : " + connectedViewers.Count.ToString());
            // Performance viewers are appended without checking them against the classic IDs, so
            // an ID present in both would appear twice.
            if (IsPerformanceHostDeepIntegration)
            {
                List<ConnectedViewerInfoClass> performanceViewers = GetPerformanceConnectedViewers();
                Log.WriteLogFile("Performance Connected Viewers : " + performanceViewers.Count.ToString());
                connectedViewers.AddRange(performanceViewers);
            }
            return connectedViewers;
        }

        /// <summary>
        /// Routes a single disconnect by viewer kind. A performance viewer gets the message "1001|"
        /// followed by its ID on the performance pipe and is then removed from the local
        /// performance list. Any other viewer is closed through a service notification. An empty ID
        /// is ignored.
        /// </summary>
        public void CloseConnectedViewer(string viewerMachineID)
        {
            try
            {
                if (string.IsNullOrEmpty(viewerMachineID))
                {
                    return;
                }

                if (IsPerformanceHostDeepIntegration && IsPerformanceConnectedViewer(viewerMachineID))
                {
                    Log.WriteLogFile("Performance Host Disconnecting : " + viewerMachineID);
                    int commandID = 1001;
                    string pipeMessage = commandID.ToString() + "|" + viewerMachineID;
                    RPCPipeWithPerformanceServiceForDetails.WriteAccesspipe(pipeMessage, commandID);
                    RemoveFromPerformanceConnectedViewers(viewerMachineID);
                }
                else
                {
                    Log.WriteLogFile("Disconnecting : " + viewerMachineID);
                    EventsToService.GetInstance.NotifyCloseConnectedViewerSessionToService(viewerMachineID);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseConnectedViewer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Disconnects every viewer in two batches. Classic IDs are joined into one '|'-prefixed
        /// string for a single service notification; for example, A and B give "|A|B". Performance
        /// IDs are sent as a single pipe message, 1002 followed by "|A|B", after which the local
        /// performance list is cleared. A failed service notification is logged and the performance
        /// batch still runs.
        /// </summary>
        public void CloseAllConnectedSessionHosts()
        {
            try
            {
                List<string> classicViewerIDs = GetAllConnctedViewersInfo()
                    .Where(x => !IsPerformanceConnectedViewer(x.viewerMachineID))
                    .Select(y => y.viewerMachineID)
                    .ToList();

                string viewerIDs = string.Empty;
                foreach (string viewerID in classicViewerIDs)
                {
                    if (!string.IsNullOrEmpty(viewerID))
                    {
                        viewerIDs = viewerIDs + "|" + viewerID;
                    }
                    else
                    {
                        viewerIDs = viewerID;
                    }
                }

                try
                {
                    if (!string.IsNullOrEmpty(viewerIDs))
                    {
                        Log.WriteLogFile("Disconnecting All : " + viewerIDs);
                        EventsToService.GetInstance.NotifyCloseConnectedViewerSessionToService(viewerIDs);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile(" E @ RPCCloseConnection event @ CloseAllConnectedSessionHosts [" + ex.ToString() + "]");
                }

                if (IsPerformanceHostDeepIntegration)
                {
                    // The viewer list is read again here rather than reused. Between the two reads
                    // the classic batch has already been sent.
                    List<string> performanceViewerIDs = GetAllConnctedViewersInfo()
                        .Where(x => IsPerformanceConnectedViewer(x.viewerMachineID))
                        .Select(y => y.viewerMachineID)
                        .ToList();

                    if (performanceViewerIDs != null && performanceViewerIDs.Count > 0)
                    {
                        Log.WriteLogFile("Performance Host Disconnecting All");
                        string joinedIDs = "";
                        int commandID = 1002;
                        foreach (string viewerID in performanceViewerIDs)
                        {
                            joinedIDs = joinedIDs + "|" + viewerID;
                        }
                        string pipeMessage = commandID.ToString() + joinedIDs;
                        RPCPipeWithPerformanceServiceForDetails.WriteAccesspipe(pipeMessage, commandID);
                        ClearFromPerformanceConnectedViewers();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseAllConnectedSessionHosts : " + ex.ToString());
            }
        }

        /// <summary>
        /// The INI InSession flag "1" means in session in both modes. With deep integration, any
        /// connected performance viewer also counts, even when the flag isn't set.
        /// </summary>
        public bool IsSelfMachineInSession()
        {
            bool isSelfInSession = false;
            if (IsPerformanceHostDeepIntegration)
            {
                if (ConfigurationIniFile.GetInstance.Read("InSession", "General Settings") == "1")
                {
                    isSelfInSession = true;
                }
                else
                {
                    List<ConnectedViewerInfoClass> allPerfConnectedViewerDetails = GetAllConnctedViewersInfo();
                    if (allPerfConnectedViewerDetails != null && allPerfConnectedViewerDetails.Any(x => IsPerformanceConnectedViewer(x.viewerMachineID)))
                    {
                        isSelfInSession = true;
                    }
                }
            }
            else
            {
                if (ConfigurationIniFile.GetInstance.Read("InSession", "General Settings") == "1")
                {
                    return true;
                }
            }
            return isSelfInSession;
        }

        #endregion

        #region Endsession 
        /// <summary>
        /// This region contains the common code repeated for older grid style control
        /// </summary>
        private void EndSessionbutton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops here when the connectivity monitor reports a network problem; by its name,
                // it shows the error window at that point.
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                RemoteHostModel remoteHostModel = (sender as System.Windows.FrameworkElement).DataContext as RemoteHostModel;
                if (remoteHostModel != null)
                {
                    if (remoteHostModel != null)
                    {
                        // Selects the clicked host in the tree before ValidateHostEndSession and
                        // the confirmation dialog run.
                        GridSelectTreeViewHostItem(remoteHostModel, true);
                        if (ValidateHostEndSession())
                        {
                            Log.WriteLogFile("Initiate Endsession : " + remoteHostModel.HostName);
                            if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(remoteHostModel.HostName, GalviRio.Properties.strings.String_RemoteSessionIsActiveMessage, RPCMessageBoxOperation.EndsessionConfirmationPopup))
                            {
                                // The order is: drop the stored core viewer details, kill the
                                // local core viewer if it is running, report that viewer as closed
                                // only when it was running, and then ask for the host session to
                                // end.
                                RemoveCoreViewerDetails(remoteHostModel.MachineID);
                                if (KillCoreViewerIfRunning(remoteHostModel.MachineID))
                                {
                                    ProcessCoreViewerConnectionClosed(remoteHostModel.HostName);
                                }
                                SendEndSessionForHost(remoteHostModel);
                            }
                        }
                    }
                }

                // Clears focus from the button once the handler has run, whichever path it took.
                Button bt = sender as Button;
                if (bt != null)
                    ClearFocusFromElement(bt);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OldEndSessionbutton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Blocks an end session that comes right after a Connect click. The click time is stored
        /// as a yyyyMMddHHmmss number under the current user's section, and the current time is
        /// formatted the same way. Within the same minute the difference is seconds: a click stored
        /// ending in 05, checked at 07, gives 2 and blocks. A difference of 0 or 3 or more is
        /// allowed. A value that can't be parsed is logged and allowed.
        /// </summary>
        private bool ValidateHostEndSession()
        {
            try
            {
                string host = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string strConnectBtnClick = ConfigurationIniFile.GetInstance.Read("ConnectButtonClickTime", host);

                if (!string.IsNullOrEmpty(strConnectBtnClick))
                {
                    long connectBtnClick = Convert.ToInt64(strConnectBtnClick);

                    long current = Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture));

                    long timeDiff = current - connectBtnClick;
                    Log.WriteLogFile("^^^^^^^ timeDiff Connect Click [" + timeDiff.ToString() + "]");
                    if (timeDiff < 3 && timeDiff > 0)
                    {
                        Log.WriteLogFile("EndSession Click Connect Button Click, blocking endsession");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ValidateHostEndSession : " + ex.ToString());
            }
            return true;
        }
        #endregion


        /// <summary>
        /// Selects the row's host in the tree and then cancels its pending session. A sender
        /// without a RemoteHostModel DataContext does nothing.
        /// </summary>
        private void GridHostCloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("GridHostCloseButton_Click");
                RemoteHostModel remoteHostModel = (sender as System.Windows.FrameworkElement).DataContext as RemoteHostModel;
                if (remoteHostModel != null)
                {
                    Log.WriteLogFile("hostname [" + remoteHostModel.HostName + "]");
                    GridSelectTreeViewHostItem(remoteHostModel, true);
                    CancelHostSession(remoteHostModel);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ GridHostCloseButton_Click : " + ex.ToString());
            }
        }
    }
}
