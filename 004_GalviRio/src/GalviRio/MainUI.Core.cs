/*
 * Configures this machine as a host, connects to resource-scheduler groups, and closes sessions
 * that no longer belong to the scheduler's host list. AutoConfigureHost keeps retrying against the
 * configure calls until it succeeds or gives up; on success it swaps background threads, writes
 * service flags to the ini file, notifies the service and refreshes the tray on the UI thread. A
 * group connect registers a SchedulerConnectionPool under the group's scheduler uid in
 * SchedulerConnectionPoolDic, and GoToNextSchedulerHostInGroupToConnect then asks that same pool
 * for a host, so registration must come first. VerifyRunningSchedulerConnections compares running
 * sessions against CompleteHostListScheduler and closes the ones whose machine and scheduler uid
 * pair is gone. A background loop waits on a named event and disables the host when it is
 * signalled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using GalviRio.Properties;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true only when the host ends up configured, either by refreshing info with a
        /// stored access token or by configuring afresh; all retries happen inline on the calling
        /// thread, including the 5-second sleeps.
        /// </summary>
        public bool AutoConfigureHost()
        {
            Log.WriteLogFile("Inside AutoConfigureHost");
            bool boolAutoConfigured = false;
            try
            {
                // An empty stored description falls back to the machine name, so the first
                // configure request always has a non-empty description.
                string hostDescription = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();
                if (string.IsNullOrEmpty(hostDescription.Trim()))
                {
                    hostDescription = Environment.MachineName;
                }
                string hostCMName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string hostCMPassword = ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick");
                // The token is read from an ini section named after the stored username, so each
                // account keeps its own host token.
                string hostAccessToken = ConfigurationIniFile.GetInstance.Read("HostAT", hostCMName);
                try
                {
                    // Shared by the credential, UNAUTHORIZED and other-error branches, so at most
                    // 12 failures of those kinds in any mix end the loop, about a minute of
                    // 5-second waits. Description conflicts and token-branch failures do not add
                    // to it.
                    int tryCount = 0;
                    while (true)
                    {
                        // With no token the configure call is used. The token branch below clears
                        // the token on most failures, so the next pass falls through to this
                        // branch.
                        if (string.IsNullOrEmpty(hostAccessToken))
                        {
                            Log.WriteLogFile("hostAccessToken is null");
                            string hostPostData = GetConfigureHostPostData(hostDescription);
                            string returnResult = string.Empty;
                            if (ConfigureHostComputer(hostPostData, ref returnResult))
                            {
                                boolAutoConfigured = true;
                                break;
                            }
                            else
                            {
                                // A taken description is retried at once with a random suffix and
                                // no sleep, and it does not count as an attempt.
                                if (returnResult.Contains("Error: A host with this host_description already exists"))
                                {
                                    Log.WriteLogFile("Configuration result : Host description not avaliable, so going with randomname");
                                    hostDescription = AppendRandomSuffix(hostDescription);
                                    continue;
                                }
                                else
                                {
                                    if (returnResult.Contains("Error: Invalid combination of username and/or app_password"))
                                    {
                                        Log.WriteLogFile("EnableHost failed : Invalid combination of username and/or app_password");
                                        tryCount++;
                                        if (tryCount >= 12)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            Thread.Sleep(5 * 1000);
                                            continue;
                                        }
                                    }
                                    else if (returnResult == strings.String_canceled_user)
                                    {
                                        Log.WriteLogFile("EnableHost failed : CanceledUser");
                                        break;
                                    }
                                    else if (returnResult == "UNAUTHORIZED")
                                    {
                                        Log.WriteLogFile("EnableHost failed : UNAUTHORIZED [" + tryCount.ToString() + "]");
                                        tryCount++;
                                        if (tryCount >= 12)
                                        {
                                            Log.WriteLogFile("EnableHost failed : UNAUTHORIZED [" + tryCount.ToString() + "]");
                                            break;
                                        }
                                        else
                                        {
                                            Thread.Sleep(5000);
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("EnableHost failed : None");
                                        tryCount++;
                                        if (tryCount < 12)
                                        {
                                            Thread.Sleep(5 * 1000);
                                            continue;
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("EnableHost failed : [" + tryCount.ToString() + "]");
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The error is passed by ref and only checked when the update call
                            // returns false.
                            UpdateHostScriptInfoError updateHostScriptInfoError = UpdateHostScriptInfoError.None;
                            if (GetInstance.UpdateHostInfoScript(true, hostAccessToken, hostDescription, ref updateHostScriptInfoError))
                            {
                                Log.WriteLogFile("Configuration succeeded with existing token, so returning success");
                                boolAutoConfigured = true;
                                break;
                            }
                            else
                            {
                                // For a taken description the token is kept and only the name
                                // changes, so the next pass retries the update with the same
                                // token.
                                if (updateHostScriptInfoError == UpdateHostScriptInfoError.HostDescriptionnotavailable)
                                {
                                    Log.WriteLogFile("Configuration result : Host description not avaliable, so going with randomname");
                                    hostDescription = AppendRandomSuffix(hostDescription);
                                }
                                else if (updateHostScriptInfoError == UpdateHostScriptInfoError.NosuchActiveTokenFound)
                                {
                                    hostAccessToken = string.Empty;
                                    Log.WriteLogFile("Configuration result : NosuchActiveTokenFound, so goign with fresh token");
                                }
                                else if (updateHostScriptInfoError == UpdateHostScriptInfoError.invalidtoken)
                                {
                                    hostAccessToken = string.Empty;
                                    Log.WriteLogFile("Configuration result : invalidtoken, so goign with fresh token");
                                }
                                else
                                {
                                    Log.WriteLogFile("Configuration result : empty, so goign with fresh token");
                                    hostAccessToken = string.Empty;
                                }
                                // Every token-branch failure loops again with no sleep. With the
                                // token cleared, the next pass goes to the configure branch.
                                continue;
                            }
                        }
                    }
                }
                catch (Exception excEnableEntHost)
                {
                    Log.WriteLogFile("Configure Host : E @ EnableNonEntHost : " + excEnableEntHost.ToString());
                }
            }
            catch (Exception excAutoCF)
            {
                Log.WriteLogFile("Configure Host : E @ AutoConfigureHost : " + excAutoCF.ToString());
            }
            // Reached after both catch blocks, so a thrown exception leaves the result false and
            // only the failure is logged.
            if (boolAutoConfigured)
            {
                // Threads for the unconfigured state are stopped before the configured-state
                // threads start, so the two sets do not run side by side.
                StopNonConfiguredCaseThreads();
                StartConfiguredCaseThreads();

                #region Notify service about the CalvaBex Startup
                try
                {
                    // These writes come before the service notification, so the service can read
                    // ServiceStarted, ServiceType and the cleared AutoConfigure value when it
                    // reacts.
                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "2", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("AutoConfigure", string.Empty, "General Settings");
                    EventsToService.GetInstance.NotifyServiceRestartToService(); //TCP
                    Log.WriteLogFile("+++ HLS setting service startevent 1/2");
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("HLS : E @ StartCalvaBexService : " + ex.ToString());
                }
                #endregion
                try
                {
                    ClearCursor();
                    // Invoke is synchronous, so the tray and control updates finish before the
                    // method returns true. With no current application the UI refresh is skipped.
                    if (Application.Current != null && Application.Current.Dispatcher != null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            UpdateSystemTrayOptionsAndStatus();
                            ToggleNotifyIconVisibility();
                            DisplayUserControl(UserControlTypes.NoUserControl, null, true);
                        });
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("RegularHost - AutoConfigure tray update status. [" + ex.ToString() + "]");
                }
            }
            else
            {
                Log.WriteLogFile("AutoConfigureHost failed.");
            }
            return boolAutoConfigured;
        }


        /// <summary>
        /// Does nothing but log when the machine is not configured. Otherwise any open status
        /// window is closed and replaced, so the user always gets a freshly built window.
        /// </summary>
        public void ShowHostConfigurationStatusWindow(bool isHideMainWindow = true)
        {
            try
            {
                if (IsMachineConfigured())
                {
                    Log.WriteLogFile("ShowHostConfigurationStatusWindow method called.");
                    if (isHideMainWindow)
                    {
                        GetInstance.Hide();
                    }
                    HostConfigurationStatusWindow hostConfigStatusWindow = HostConfigurationStatusWindow.GetInstance;
                    // Both branches end in the same state: a new window registered through
                    // SetInstance, shown and activated.
                    if (hostConfigStatusWindow == null || !hostConfigStatusWindow.IsLoaded)
                    {
                        hostConfigStatusWindow = new HostConfigurationStatusWindow();
                        HostConfigurationStatusWindow.SetInstance(hostConfigStatusWindow);
                        hostConfigStatusWindow.Show();
                        // Setting Topmost around Activate brings the window in front of other
                        // windows, then clears Topmost so it does not stay pinned above them.
                        hostConfigStatusWindow.Topmost = true;
                        hostConfigStatusWindow.Activate();
                        hostConfigStatusWindow.Topmost = false;
                    }
                    else if (hostConfigStatusWindow != null)
                    {
                        hostConfigStatusWindow.Close();
                        hostConfigStatusWindow = new HostConfigurationStatusWindow();
                        HostConfigurationStatusWindow.SetInstance(hostConfigStatusWindow);
                        hostConfigStatusWindow.Show();
                        hostConfigStatusWindow.Topmost = true;
                        hostConfigStatusWindow.Activate();
                        hostConfigStatusWindow.Topmost = false;
                    }
                    // GetInstance now returns the window just registered, so this updates the new
                    // window and not the closed one.
                    HostConfigurationStatusWindow.GetInstance.UpdateStatusWindow();
                    EnterPrisePolicySettings.GetInstance.ResetUnlockSettings("Show Status Window", false);
                }
                else
                {
                    Log.WriteLogFile("Machine is offline not showing HostConfiguration Status Window.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ShowHostConfigurationStatusWindow : " + ex.ToString());
            }
        }

        #region Resource  Scheduler

        /// <summary>
        /// Stops early when the network-error check returns false or the account needs an upgrade.
        /// Otherwise the group row bound to the button is selected in the tree and a pooled
        /// connection is started for it.
        /// </summary>
        private void SchedulerGroupConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }
                // The button's DataContext is the bound group row. Anything other than a
                // RemoteHostModel gives null, and nothing happens.
                RemoteHostModel groupItem = ((FrameworkElement)sender).DataContext as RemoteHostModel;
                if (groupItem != null)
                {
                    if (groupItem != null)
                    {
                        GridSelectTreeViewHostItem(groupItem, true);
                        LaunchConnectionToHostInSchGroup(groupItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroupConnectButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the tooltip when it opens, so the count reflects the group at that moment. With
        /// PoolHostListCount 3 the text ends in " (3 available)".
        /// </summary>
        private void SchedulerGroupConnectButton_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                RemoteHostModel groupItem = ((FrameworkElement)sender).DataContext as RemoteHostModel;
                if (groupItem != null)
                {
                    if (groupItem != null)
                    {
                        Button btn = sender as Button;
                        if (btn != null)
                        {
                            btn.ToolTip = strings.String_Connect + " (" + groupItem.PoolHostListCount + " available)";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroupConnectButton_ToolTipOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Every launch builds a new pool for the group's scheduler uid. Registering it replaces
        /// any pool left from an earlier attempt, and the next call then picks the first host from
        /// it.
        /// </summary>
        private void LaunchConnectionToHostInSchGroup(RemoteHostModel groupItem)
        {
            try
            {
                Log.WriteLogFile("Connect to Group : " + groupItem.GroupName + " - " + groupItem.ResourceSchedulerUid);
                string resourceSchedulerUid = groupItem.ResourceSchedulerUid;
                SchedulerConnectionPool schedulerPoolObject = new SchedulerConnectionPool(resourceSchedulerUid);
                AddToSchedulerConnectionPoolDic(resourceSchedulerUid, schedulerPoolObject);
                GoToNextSchedulerHostInGroupToConnect(resourceSchedulerUid);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LaunchConnectionToHostInSchGroup : " + ex.ToString());
            }

        }

        /// <summary>
        /// Needs a pool already registered under the uid; without one it only logs. Running and
        /// non-success results remove the pool, while Success leaves it registered, so a later call
        /// with the same uid asks the same pool for its next host.
        /// </summary>
        private void GoToNextSchedulerHostInGroupToConnect(string resourceSchedulerUid)
        {
            try
            {
                SchedulerConnectionPool schedulerPoolObject = GetFromSchedulerConnectionPoolDic(resourceSchedulerUid);
                if (schedulerPoolObject == null)
                {
                    Log.WriteLogFile("No Connection pool object in group : " + resourceSchedulerUid);
                    return;
                }
                RemoteHostModel hostItem = null;
                // hostItem is filled by ref and is only used in the Running and Success branches.
                SchedulerHostAvailability status = schedulerPoolObject.GetNextSchedulerHostToConnect(ref hostItem);
                if (status == SchedulerHostAvailability.Running)
                {
                    Log.WriteLogFile("Connection with Host is Running : " + hostItem.HostName);
                    RemoveFromSchedulerConnectionPoolDic(resourceSchedulerUid);
                }
                else if (status == SchedulerHostAvailability.Success)
                {
                    LaunchConnectionToHost(hostItem, true, "", true, true, false, null);
                }
                else
                {
                    Log.WriteLogFile("No Available host in group : " + resourceSchedulerUid);
                    // The message box is marshalled to the UI thread because this can run off it.
                    // With no current application the dialog is skipped, but the pool is still
                    // removed.
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(strings.Access_Denied, strings.No_Computers_Remote, RPCMessageBoxOperation.CannotConnectNotAvailable);
                    }));
                    RemoveFromSchedulerConnectionPoolDic(resourceSchedulerUid);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GoToNextSchedulerHostInGroupToConnect : " + ex.ToString());
            }

        }


        #region Communication to RPC Host

        /// <summary>
        /// Sends a MESSAGE_TO broadcast addressed to one host machine and user topic. The details
        /// carry the state type derived from the host's OS and version, the operation name, the
        /// scheduler uid and the connection type.
        /// </summary>
        private void SendAllowAccessLoggedInUserTimeoutToRPCHost(string operationType, string hostMachineID, string hostUserTopic,
                                                                  int hostOS, int hostVersion, string schedulerUid, bool isPerformanceViewer)
        {
            try
            {
                HostLoggInStateMessageTo inputParams = new HostLoggInStateMessageTo();
                inputParams.message_type = "MESSAGE_TO";
                inputParams.to_machine_id = hostMachineID;
                inputParams.to_username = hostUserTopic;
                HostLoggInStateMessageToDetails loggedinStatjson = new HostLoggInStateMessageToDetails();
                loggedinStatjson.type = GetHostStateTypeToSendHost(hostOS, hostVersion);
                loggedinStatjson.operation = operationType;
                loggedinStatjson.scheduler_uid = schedulerUid;
                // Connection type "1" marks a classic session and "2" a performance-viewer
                // session.
                loggedinStatjson.connection_type = !isPerformanceViewer ? "1" : "2";
                inputParams.message_details = loggedinStatjson;
                string messageToSend = JsonConvert.SerializeObject(inputParams);
                SendBroadCastMessage(messageToSend, false);
                Log.WriteLogFile("Scheduler Connection MsgTo Sent " + messageToSend);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendAllowAccessLoggedInUserTimeoutToRPCHost : " + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// State "2" always allows access. For other states, access is allowed only when the
        /// scheduler permits logged-in-user access and the host idle time has reached the timeout.
        /// For example, timeout 10 with idle_time "15" gives true, and idle_time "5" gives false.
        /// </summary>
        private bool IsAllowAccessLoggedInUser(RemoteHostModel hostItem, HostLoggedInResultDetails hostStateDetailsJsonObj)
        {
            if (hostStateDetailsJsonObj.state != "2")
            {
                // Starts at -1, so if the getter leaves it unchanged, any parsed idle time of 0 or
                // more meets it.
                int allowLogTimeOut = -1;
                bool isAllowAccess = SchedulerListOperations.GetInstance.GetAllowAccessLoggedInUserTimeout(hostItem, ref allowLogTimeOut);
                int hostIdleTimeOut = 0;
                string idleTimeStr = hostStateDetailsJsonObj.idle_time;
                // An empty or unparsable idle_time leaves the idle value at 0, so only a timeout
                // of 0 or below lets such a host through.
                if (!string.IsNullOrEmpty(idleTimeStr))
                {
                    Int32.TryParse(idleTimeStr, out hostIdleTimeOut);
                }
                Log.WriteLogFile("Scheduler Connection isAllowAccess : " + isAllowAccess + ", hostIdleTimeOut : " + hostIdleTimeOut + ", loggedInTimeOut : " + allowLogTimeOut);
                if (isAllowAccess)
                {
                    if (hostIdleTimeOut >= allowLogTimeOut)
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
            return false;
        }


        #endregion

        #region Resource Scheduler Connection Pool

        /// <summary>
        /// Removing first makes a new pool replace an older one under the same uid instead of
        /// TryAdd failing on the existing key.
        /// </summary>
        private void AddToSchedulerConnectionPoolDic(string resourceSchedulerUid, SchedulerConnectionPool schedulerConnectionPoolObj)
        {
            RemoveFromSchedulerConnectionPoolDic(resourceSchedulerUid);
            SchedulerConnectionPoolDic.TryAdd(resourceSchedulerUid, schedulerConnectionPoolObj);
        }

        private void RemoveFromSchedulerConnectionPoolDic(string resourceSchedulerUid)
        {
            if (SchedulerConnectionPoolDic.ContainsKey(resourceSchedulerUid))
            {
                SchedulerConnectionPool schedulerConnectionPool;
                SchedulerConnectionPoolDic.TryRemove(resourceSchedulerUid, out schedulerConnectionPool);
            }
        }

        /// <summary>
        /// Returns null when no pool is registered under the uid. Callers treat null as "no pool".
        /// </summary>
        private SchedulerConnectionPool GetFromSchedulerConnectionPoolDic(string resourceSchedulerUid)
        {
            if (SchedulerConnectionPoolDic.ContainsKey(resourceSchedulerUid))
            {
                SchedulerConnectionPool schedulerConnectionPool;
                SchedulerConnectionPoolDic.TryGetValue(resourceSchedulerUid, out schedulerConnectionPool);
                return schedulerConnectionPool;
            }
            else
                return null;
        }

        /// <summary>
        /// Resolves the session through the host description carried in the pipe message, then
        /// records its host as the group's previous pooled host.
        /// </summary>
        private void UpdateSchedulerPreviousConnectionPoolForClassic(List<string> receivedCoreViewerMessageList)
        {
            try
            {
                string hostDescription = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                ActiveConnectionDetails sessionItem = GetDeatilsFrommActiveConnectionListWithMachineName(hostDescription);
                UpdateSchedulerPreviousConnectionPool(sessionItem);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateSchedulerPreviousConnectionPool : " + ex.ToString());
            }
        }

        /// <summary>
        /// Same recording as the classic path, but the session is found by machine id.
        /// </summary>
        private void UpdateSchedulerPreviousConnectionPoolForPerformance(string machineId)
        {
            try
            {
                ActiveConnectionDetails hostItem = GetDeatilsFromActiveConnectionListWithMachineID(machineId);
                UpdateSchedulerPreviousConnectionPool(hostItem);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateSchedulerPreviousConnectionPoolForPerformance : " + ex.ToString());
            }
        }


        /// <summary>
        /// Acts only on sessions started through a connection pool. A null session or a non-pool
        /// session is ignored through the null-conditional comparison.
        /// </summary>
        private void UpdateSchedulerPreviousConnectionPool(ActiveConnectionDetails sessiondetails)
        {
            if (sessiondetails?.IsConnectionPool == true)
            {
                #region Setting Group Pool
                string hostCMName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // Stored under a key built from the scheduler id, for example
                // "PreviousConnectionPoolHost_" plus the id, in the ini section named after the
                // stored username. The value is the host machine id.
                ConfigurationIniFile.GetInstance.Write("PreviousConnectionPoolHost_" + sessiondetails.Resource_Scheduler_Id, sessiondetails.HostMachineId, hostCMName);
                RemoveFromSchedulerConnectionPoolDic(sessiondetails.HostMachineId);
                #endregion
            }
        }

        /// <summary>
        /// Looks the session up by host description and removes the pool entry keyed by its host
        /// machine id. Sessions not started from a pool are left alone.
        /// </summary>
        private void ClearSchedulerConnectionPoolDicWithMachineName(string hostDesc)
        {
            try
            {
                ActiveConnectionDetails sessionItem = GetDeatilsFrommActiveConnectionListWithMachineName(hostDesc);
                if (sessionItem != null && sessionItem.IsConnectionPool)
                {
                    RemoveFromSchedulerConnectionPoolDic(sessionItem.HostMachineId);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ClearSchedulerConnectionPoolDic : " + ex.ToString());
            }
        }

        /// <summary>
        /// Same as the name-based variant, but the session is found by machine id.
        /// </summary>
        private void ClearSchedulerConnectionPoolDicWithMachineID(string machineID)
        {
            try
            {
                ActiveConnectionDetails sessionItem = GetDeatilsFromActiveConnectionListWithMachineID(machineID);
                if (sessionItem != null && sessionItem.IsConnectionPool)
                {
                    RemoveFromSchedulerConnectionPoolDic(sessionItem.HostMachineId);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ClearSchedulerConnectionPoolDic : " + ex.ToString());
            }
        }

        /// <summary>
        /// Gives the minimum host build per OS code (1, 2 or 6) that supports scheduler
        /// connections. Any other OS code returns false.
        /// </summary>
        public bool VersionCheckForSchedulerHostSupport(int hostOS, int hostVersion)
        {
            try
            {
                if ((hostOS == 1 && hostVersion >= 7691) || //windows
                (hostOS == 2 && hostVersion >= 7738) || //Mac
                (hostOS == 6 && hostVersion >= 5102))     //Linux
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ VersionCheckForSchedulerHostSupport : " + ex.ToString());
            }
            return false;
        }


        #endregion
        #region On Close/Update handling of Resource Scheduler
        /// <summary>
        /// Runs the checks in a fixed order: comment window, classic and performance sessions, then
        /// file-transfer and command-line processes. The suffix passed for each process type picks
        /// the matching ini keys.
        /// </summary>
        public void VerifyRunningSchedulerConnections()
        {
            try
            {
                CloseIfCommentWindowOpen();
                CloseConnectionIfHostDoesntExistsInScheduler();
                CloseFTConnectionIfHostDoesntExistsInScheduler(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer), "_ft");
                CloseFTConnectionIfHostDoesntExistsInScheduler(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CommandLine), "_cl");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ VerifyRunningSchedulerConnections : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the UI thread because it reads and closes the loaded user control.
        /// </summary>
        private void CloseIfCommentWindowOpen()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try // close the comment window, if update(credentials/access/any) to the host occurs
                {
                    if (LoadDynamicUserControl.Content != null)
                    {
                        object returnFocusControl = LoadDynamicUserControl.Content;
                        if (returnFocusControl is Comments)
                        {
                            using (Comments objcom = returnFocusControl as Comments)
                            {
                                if (objcom != null)
                                {
                                    // A host counts as still present only when both machine id and
                                    // scheduler uid match. A null list also gives null, which
                                    // closes the window.
                                    RemoteHostModel existingItem = CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == objcom.hostDetails.MachineID && x.ResourceSchedulerUid == objcom.hostDetails.ResourceSchedulerUid);
                                    if (existingItem == null)   //host no more exists
                                    {
                                        Log.WriteLogFile("Close Comment Window as Host is not present : " + objcom.hostDetails.HostName);
                                        objcom.CloseCommentWindow();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E UpdateDescriptionIfCommentWindowOpen : " + ex.ToString());
                }
            });
        }

        private void CloseConnectionIfHostDoesntExistsInScheduler()
        {
            try
            {
                // Loops over a list fetched up front, so sessions closed during the loop do not
                // change what is being iterated.
                List<ActiveConnectionDetails> tempActiveConnectionList = GetAllDeatilsFrommActiveConnectionList();
                foreach (ActiveConnectionDetails sessionItem in tempActiveConnectionList)
                {
                    CloseSchedulerConnection(sessionItem);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseConnectionIfHostDoesntExistsInScheduler : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only sessions tied to a scheduler are checked. They are closed when the list is null or
        /// no longer has their machine id and scheduler uid pair.
        /// </summary>
        private void CloseSchedulerConnection(ActiveConnectionDetails sessionItem)
        {
            try
            {
                if (!string.IsNullOrEmpty(sessionItem.Resource_Scheduler_Id))
                {
                    if (CompleteHostListScheduler == null || !CompleteHostListScheduler.Any(x => x.MachineID == sessionItem.HostMachineId && x.ResourceSchedulerUid == sessionItem.Resource_Scheduler_Id))
                    {
                        Log.WriteLogFile("Host Details not present in Host List " + sessionItem.HostMachineName + " - " + sessionItem.HostMachineId);
                        bool isSessionClosed = false;
                        // The group is fetched before anything is closed. A null result later
                        // makes the notification check return true.
                        ResourceSchedulerGroup rsGroupItem = SchedulerListOperations.GetInstance.GetResourceSchedulerGroupItem(sessionItem.Resource_Scheduler_Id);
                        if (sessionItem.IsPerformanceConnection)
                        {
                            Log.WriteLogFile(sessionItem.HostMachineName + " - closing performance session");
                            // The performance session counts as closed only when a running engine
                            // was actually closed. Only then is the connection cancelled.
                            if (CloseCodeEngineIfRunning(sessionItem.HostMachineId))
                            {
                                CancelConnectionToPerformanceHost(sessionItem.HostMachineId, sessionItem.UserTopic, sessionItem.IsHostServiceDeepIntegarted);
                                isSessionClosed = true;
                            }
                        }
                        else
                        {
                            Log.WriteLogFile(sessionItem.HostMachineName + " - closing classic session");
                            // Viewer details are removed even when no viewer process turns out to
                            // be running.
                            RemoveCoreViewerDetails(sessionItem.HostMachineId);//Call always
                            if (CloseCoreViewerIfRunning(sessionItem.HostMachineId))
                            {
                                ProcessCoreViewerConnectionClosed(sessionItem.HostMachineName);
                                isSessionClosed = true;
                            }
                        }
                        if (isSessionClosed)
                        {
                            ConfigurationIniFile.GetInstance.Read("scheduled_end_time", sessionItem.HostMachineName);
                            // Called with an empty end time, so the notification appears unless
                            // the group's local end time is also empty and both status flags are
                            // not false.
                            isSessionClosed = IsShowSessionClosedNotification("", sessionItem.HostMachineId, rsGroupItem);
                            if (isSessionClosed)
                            {
                                string msg = string.Format(strings.Remote_Session_Disconnected, sessionItem.HostMachineName);
                                CommonMethods.GetInstance.DisplayNotification(msg, false, 15);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseSchedulerConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// The running-process map goes from host machine id to the name shown in logs and
        /// messages. Its keys are copied to a list before the loop.
        /// </summary>
        private void CloseFTConnectionIfHostDoesntExistsInScheduler(string processName, string moduleType) //processName as ExeName
        {
            try
            {
                Dictionary<string, string> temporaryActiveConnectionList = GetRunningFileTransferProccess(processName);
                foreach (var sessionItem in temporaryActiveConnectionList.Keys.ToList())
                {
                    CloseSchedulerFTConnection(processName, moduleType, temporaryActiveConnectionList, sessionItem);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseFTConnectionIfHostDoesntExistsInScheduler : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only processes flagged in the ini file as scheduler-launched are considered. The flag,
        /// ids and end time are read from the section named after the host machine id, with keys
        /// suffixed by the module type, for example "is_scheduler_host_ft".
        /// </summary>
        private void CloseSchedulerFTConnection(string processName, string moduleType, Dictionary<string, string> activeFTDetailsList, string sessionItemHostMachineID)
        {
            try
            {
                string isSchedulerHostReg = "is_scheduler_host" + moduleType;
                string resourceIdReg = "resource_unique_id" + moduleType;
                string schedIdReg = "scheduler_unique_id" + moduleType;
                string schedulerEndTime = "scheduled_end_time" + moduleType;
                if (ConfigurationIniFile.GetInstance.Read(isSchedulerHostReg, sessionItemHostMachineID) == "1")  //It is a scheduler launched so closing
                {
                    string resourceId = ConfigurationIniFile.GetInstance.Read(resourceIdReg, sessionItemHostMachineID);
                    string schedId = ConfigurationIniFile.GetInstance.Read(schedIdReg, sessionItemHostMachineID);
                    // Rebuilds the uid compared against ResourceSchedulerUid. For example,
                    // resource id "r1" and scheduler id "s9" give "r1_s9".
                    string resource_scheduler_unique_id = resourceId + "_" + schedId;
                    if (CompleteHostListScheduler == null || !CompleteHostListScheduler.Any(x => x.MachineID == sessionItemHostMachineID && x.ResourceSchedulerUid == resource_scheduler_unique_id))
                    {
                        Log.WriteLogFile(processName + " Host Deatils not present in Host List " + sessionItemHostMachineID);
                        ResourceSchedulerGroup rsGroupItem = SchedulerListOperations.GetInstance.GetResourceSchedulerGroupItem(resource_scheduler_unique_id);
                        Log.WriteLogFile(activeFTDetailsList[sessionItemHostMachineID] + " - closing ft session");
                        // The process is closed before the notification check, so the session ends
                        // even when no message is shown.
                        CloseRunningFT(sessionItemHostMachineID, processName);
                        string sessionEndTime = ConfigurationIniFile.GetInstance.Read(schedulerEndTime, sessionItemHostMachineID);
                        if (IsShowSessionClosedNotification(sessionEndTime, sessionItemHostMachineID, rsGroupItem))
                        {
                            string msg = string.Empty;
                            // "_cl" selects the command-line message. Any other suffix uses the
                            // file-transfer message.
                            if (moduleType == "_cl")
                            {
                                msg = string.Format(strings.Cmd_Session_Disconnected, activeFTDetailsList[sessionItemHostMachineID]);
                            }
                            else
                            {
                                msg = string.Format(strings.File_Transfer_Disconnected, activeFTDetailsList[sessionItemHostMachineID]);
                            }
                            CommonMethods.GetInstance.DisplayNotification(msg, false, 15);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseSchedulerFTConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when the group is missing, when the given end time differs from the group's
        /// local end time, or when the schedule or resource status is false. Returns false only
        /// when the end time matches and neither status is false.
        /// </summary>
        private bool IsShowSessionClosedNotification(string endTime, string hostMachineID, ResourceSchedulerGroup rsGroupItem)
        {
            if (rsGroupItem != null)
            {
                string rsGroupEndTime = rsGroupItem.scheduled_end_time_local;
                if (endTime != rsGroupEndTime)
                {
                    return true;
                }
                if (rsGroupItem.scheduler_settings != null && rsGroupItem.scheduler_settings.schedule_status == false)
                {
                    return true;
                }
                if (rsGroupItem.resource_settings != null && rsGroupItem.resource_settings.resource_status == false)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        #region Time Zone Calcutaion

        //Register scheduler time zone
        public void UpdateSchedulerUserTimeZoneOffSet(string timeZoneOffSet)
        {
            // The offset is stored in the ini section named after the logged-in user, so each user
            // keeps their own offset.
            string username = GetLoggedInUserName();
            ConfigurationIniFile.GetInstance.Write("SchedulerUserTimeZoneOffSet", timeZoneOffSet, username);
        }

        public string GetSchedulerUserTimeZoneOffSet()
        {
            string username = GetLoggedInUserName();
            return ConfigurationIniFile.GetInstance.Read("SchedulerUserTimeZoneOffSet", username);
        }

        //Admin/Host will be in different time zone, so calculates the end time based on the time zone
        public int GetRemainingSessionTimeInMinutes(string endTimeStr)
        {
            try
            {
                // Both the current time and the end time are converted with the stored offset,
                // then parsed as times of day on the same date. For example, now 13:20 and end
                // 14:05 give 45. Now 23:50 and end 00:10 give 0, because now is later than end.
                string timeZoneOffSet = GetSchedulerUserTimeZoneOffSet();
                TimeZoneInfo currentTimeZoneInfo = SchedulerMappingElements.GetInstance.GetCurrentTimeZone();
                DateTime now = TimeZoneInfo.ConvertTime(DateTime.UtcNow, currentTimeZoneInfo);
                var nowTimeStr = now.ToString("HH:mm", CultureInfo.InvariantCulture);

                string nowTimeOffset = SchedulerMappingElements.GetInstance.ConvertLocalTimeToOffset(nowTimeStr, timeZoneOffSet, currentTimeZoneInfo);
                string endTimeOffset = SchedulerMappingElements.GetInstance.ConvertLocalTimeToOffset(endTimeStr, timeZoneOffSet, currentTimeZoneInfo);

                Log.WriteLogFile("In Admin User Time Zone - " + nowTimeOffset + " - " + endTimeOffset);

                DateTime dtNowTime = DateTime.ParseExact(nowTimeOffset, "HH:mm", CultureInfo.InvariantCulture);
                DateTime dtEndTime = DateTime.ParseExact(endTimeOffset, "HH:mm", CultureInfo.InvariantCulture);
                if (dtNowTime <= dtEndTime)
                {
                    TimeSpan dtDiff = dtEndTime - dtNowTime;
                    return (int)dtDiff.TotalMinutes;
                }
            }
            catch (Exception)
            {

            }
            return 0;
        }


        #endregion


        /// <summary>
        /// Waits forever on a named manual-reset event. Each signal is reset, then handled on a new
        /// STA thread, so handling does not block the wait loop.
        /// </summary>
        private void RemoveMailEvent()
        {
            int tryCount = 0;
            while (true)
            {
                try
                {
                    // Creating the handle is retried after a 1-second pause. Up to five failed
                    // creations end the method; a thread abort also ends it.
                    EventWaitHandle RemoveMailEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("RemoveMailEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST_FROM_SERVICE);
                            RemoveMailEvent.WaitOne();
                            Log.WriteLogFile("RemoveMailEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST_FROM_SERVICE);
                            // With a manual-reset event, skipping Reset would let WaitOne return
                            // at once on every pass and handle the same signal again and again.
                            RemoveMailEvent.Reset(); //Then once done resetting, otherwise if UI activates, it will not detect it
                            Thread RemoveMsgReceivedFromServiceThread = new Thread(() => RemoveMsgReceivedFromService());
                            RemoveMsgReceivedFromServiceThread.SetApartmentState(ApartmentState.STA);
                            RemoveMsgReceivedFromServiceThread.Start();
                            string hostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, GetHosItemWithMachineName(hostDesc, false), "1", "1", "Success", "", "", "");
                            // The pause gives the started handling thread time before the wait
                            // begins again.
                            Thread.Sleep(1500); //this is a ManualReset so there can be multiple Connect to machine at the same time
                        }
                        catch (ThreadAbortException)
                        {
                            RemoveMailEvent.Close();
                            RemoveMailEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at RemoveMailEvent: " + ex.Message);
                        }
                    }

                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1 * 1000);
                    tryCount++;
                    Log.WriteLogFile("Exception while creating end session event (" + tryCount + ") at RenameMailEvent: " + ex.Message);
                    if (tryCount >= 5)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// DisableHost runs first, and the Preferences view is reloaded only after it returns.
        /// </summary>
        private void RemoveMsgReceivedFromService()
        {
            DisableHost(DeactivateHostSystem.Remove);   //We cant call this function from RemoveMailEvent start reciving. Because DisableHost will stop that thread
            UpdatePreferenceUIToReload();
        }

        /// <summary>
        /// Runs on the UI thread. It reloads only when the loaded control is the Preferences view;
        /// any other content is left as it is.
        /// </summary>
        public void UpdatePreferenceUIToReload()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (LoadDynamicUserControl != null && LoadDynamicUserControl.Content != null)
                    {
                        Preference objPref = LoadDynamicUserControl.Content as Preference;
                        if (objPref != null)
                        {
                            objPref?.ReloadPreferenceUI();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ UpdatePreferenceUIOnRemove [" + ex.ToString() + "]");
                }
            });
        }
        #endregion
    }
}
