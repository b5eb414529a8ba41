/*
 * Handles websocket replies that report a host's login state, the timeout path taken when no reply
 * arrives, the setup run after login, and first-time host configuration. Before a request, a
 * GetHostStateDetails record is kept in GetHostStateDetailsList, keyed by machine ID and operation
 * and guarded by _lockGetHostStateDetailsObject. A Timer for the same pair is kept in
 * ConnectionTimersDic, guarded by _lockSessionTimerObject. ParseWebsocketForHostLoggedInState
 * stops that timer, finds the record and host item, and acts on the operation; if the timer fires
 * first, ConnectionFailedTimerCallback runs a fallback and cleans up both. HostLoginSuccess starts
 * worker threads and the websocket, and ConfigureHostComputer posts data built by
 * GetConfigureHostPostData and stores the parsed tokens in the ini file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using Window = System.Windows.Window;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using WindowState = System.Windows.WindowState;

namespace GalviRio
{
    // core Host functions

    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Websocket Methods

        /// <summary>
        /// Parse Websocket For Host Logged In State
        /// </summary>
        /// <param name="json"></param>
        private void ParseWebsocketForHostLoggedInState(string json)
        {
            // Any exception from deserializing or from the per-operation handlers is logged and
            // swallowed, so a bad message never propagates to the caller.
            try
            {
                Log.WriteLogFile("ParseWebsocketForHostLoggedInState : " + json);

                // Newtonsoft returns null for an empty or "null" payload, which the check below
                // turns into a silent no-op; malformed JSON throws and ends in the catch block.
                HostLoggedInResultDetails response = Newtonsoft.Json.JsonConvert.DeserializeObject<HostLoggedInResultDetails>(json);

                if (response != null)
                {
                    // The operation string is mapped through HostStateOperationToResponseMap; an
                    // unknown string becomes ResponseFromHostMessageTo.Default, which reaches the
                    // default case only if a record with that operation exists.
                    ResponseFromHostMessageTo operationTypeEnum = GetOperationTypeForGetHostState(response.operation);

                    String hostMachineID = response.from_machine_id;

                    //Connected Successfully And Stop the timer
                    HostConnectionTimer connectionDetails = new HostConnectionTimer
                    {
                        Operation = operationTypeEnum,
                        HostMachineID = hostMachineID,
                    };

                    // Stops the pending timeout for this (machine ID, operation) pair before the
                    // reply is handled, so the fallback in ConnectionFailedTimerCallback does not
                    // also act on a request that got an answer.
                    StopConnectionTimer(connectionDetails);

                    //Get the details from the list
                    GetHostStateDetails sessionDetails = GetDetailsFromHostStateListWithMachineID(hostMachineID, operationTypeEnum);
                    // No record means the request was already finished, for example by the timeout
                    // callback, or was never registered, so the reply is dropped after logging.
                    if (sessionDetails == null)
                    {
                        Log.WriteLogFile(connectionDetails.Operation.ToString() + " -> ParseWebsocketForHostLoggedInState : host details is null : " + hostMachineID);
                        return;
                    }

                    //Get the Host Item from MachineID and Resource ID
                    RemoteHostModel item = GetHosItemWithMachineID(hostMachineID, sessionDetails.Resource_Scheduler_Id);

                    // The pending record is removed here so that
                    // IsPreviousHostStateMessageInProgress no longer reports this host and
                    // operation as in progress.
                    if (item == null)
                    {
                        Log.WriteLogFile(connectionDetails.Operation.ToString() + " -> ParseWebsocketForHostLoggedInState : host Item is null : " + hostMachineID);
                        RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationTypeEnum);
                        return;
                    }

                    // Each case decides from response.state and response.connection_type, both
                    // compared as strings; connection_type "2" selects the performance variant,
                    // which is passed on as a bool.
                    switch (operationTypeEnum)
                    {
                        case ResponseFromHostMessageTo.FileTransfer:
                            bool isPerfViewer = response.connection_type == "2";
                            if (response.state == "2")//Sign off state - launch classic
                            {
                                ProcessFileTransferOnHostSignOutState(sessionDetails, item, isPerfViewer);
                            }
                            else
                            {
                                //Update the host profile with the details
                                item.HostKey = sessionDetails.PersonalKey;
                                // The credentials held in the pending record are copied onto the
                                // shared host item before the transfer starts, so
                                // ProcessFileTransfer reads them from the item.
                                item.HostOSUser = sessionDetails.WinAuthUserName;
                                item.HostOSPass = sessionDetails.WinAuthPassword;
                                // Dispatcher.Invoke runs the transfer on the UI thread and blocks
                                // until it finishes; if Application.Current is null the call is
                                // skipped and the record is still removed below.
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    ProcessFileTransfer(item, isPerfViewer, false);
                                });
                            }
                            // Removal happens after either branch, so one reply consumes the
                            // record whether the host was signed off or not.
                            RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationTypeEnum);
                            break;
                        case ResponseFromHostMessageTo.WhiteBoard:
                            bool isWhiteBoardPerf = response.connection_type == "2";
                            // Only state "0" opens the whiteboard; every other value, including
                            // "2", shows the error popup.
                            if (response.state == "0")
                            {
                                ShowWhiteBoardPopup(item.HostName, isWhiteBoardPerf, hostMachineID, item.HostOS.ToString(), item.iHostVersion);
                            }
                            else
                            {
                                ShowWhiteBoardErrorPopup(item.HostName, isWhiteBoardPerf);
                            }
                            RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationTypeEnum);
                            break;
                        case ResponseFromHostMessageTo.Chat:
                            // Unlike the whiteboard case, only "2" is treated as an error here;
                            // every other state value proceeds to launch chat.
                            if (response.state == "2")
                            {
                                ShowChatErrorPopup(item.HostName);
                            }
                            else
                            {
                                SendChatMessageToHostAndLaunchChat(item);
                            }
                            RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationTypeEnum);
                            break;
                        // The braces scope bPerfHost and isConnectionPool to this case. On the
                        // allow branch and the error-popup branch the record stays in the list;
                        // only the connection-pool branch removes it here.
                        case ResponseFromHostMessageTo.SchedulerConnection:
                            {
                                bool bPerfHost = response.connection_type == "2";
                                bool isConnectionPool = sessionDetails.IsConnectionPool;
                                if (IsAllowAccessLoggedInUser(item, response))
                                {
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        ProcessLaunchCodeEngineOperation(item, bPerfHost, true);//Allow to connect host scheduler
                                    });
                                }
                                else if (isConnectionPool)
                                {
                                    // The record is removed before moving on. The scheduler ID is
                                    // still read from sessionDetails afterwards, because the local
                                    // reference outlives its removal from the list.
                                    RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationTypeEnum);
                                    String resourceSchdeulerId = sessionDetails.Resource_Scheduler_Id;
                                    GoToNextSchedulerHostInGroupToConnect(resourceSchdeulerId);
                                }
                                else
                                {
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        DoNotAllowLoggedInUserPopup(item, operationTypeEnum);//Launch Error popup                                
                                    });
                                }
                            }
                            break;
                        // The access check comes before the state check, so a user who is not
                        // allowed gets the error popup even when the host is signed off.
                        case ResponseFromHostMessageTo.SchedulerFileTransfer:
                            if (IsAllowAccessLoggedInUser(item, response))
                            {
                                if (response.state == "2")//Sign off state - launch classic
                                {
                                    // Here the record is removed before
                                    // ProcessFileTransferOnHostSignOutState runs; on the other two
                                    // branches of this case it stays in the list.
                                    RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationTypeEnum);
                                    bool bPerfHost = response.connection_type == "2";
                                    ProcessFileTransferOnHostSignOutState(sessionDetails, item, bPerfHost);
                                }
                                else
                                {
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        ProcessSchedulerFileTransferOperation(item);//Allow to connect host scheduler
                                    });
                                }
                            }
                            else
                            {
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    DoNotAllowLoggedInUserPopup(item, operationTypeEnum);//Launch Error popup
                                });
                            }
                            break;
                        // Same allow-or-popup pattern as SchedulerConnection, but with no
                        // connection-pool fallback and no record removal.
                        case ResponseFromHostMessageTo.SchedulerCommandLine:
                            if (IsAllowAccessLoggedInUser(item, response))
                            {
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    ProcessSchedulerCommandLineOperation(item);//Allow to connect host scheduler
                                });
                            }
                            else
                            {
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    DoNotAllowLoggedInUserPopup(item, operationTypeEnum);//Launch Error popup
                                });
                            }
                            break;
                        // Same pattern as the command-line case, calling the video-chat handler
                        // instead.
                        case ResponseFromHostMessageTo.SchedulerVideoChat:
                            if (IsAllowAccessLoggedInUser(item, response))
                            {
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    ProcessSchedulerVideoChatOperation(item);//Allow to connect host scheduler
                                });
                            }
                            else
                            {
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    DoNotAllowLoggedInUserPopup(item, operationTypeEnum);//Launch Error popup
                                });
                            }
                            break;
                        //End of scheduler
                        case ResponseFromHostMessageTo.SendTo:
                            {
                                // Mirrors the FileTransfer case but passes true as the last
                                // argument of ProcessFileTransfer and calls it on the current
                                // thread rather than through the dispatcher.
                                bool isSendToPerfHost = response.connection_type == "2";
                                if (response.state == "2")//Sign off state - launch classic
                                {
                                    ProcessFileTransferOnHostSignOutState(sessionDetails, item, isSendToPerfHost);
                                }
                                else
                                {
                                    //Update the host profile with the details
                                    item.HostKey = sessionDetails.PersonalKey;
                                    item.HostOSUser = sessionDetails.WinAuthUserName;
                                    item.HostOSPass = sessionDetails.WinAuthPassword;
                                    ProcessFileTransfer(item, isSendToPerfHost, true);
                                }

                                RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationTypeEnum);
                            }
                            break;
                        // Operations with no case are only logged, and their record stays in the
                        // list.
                        default:
                            Log.WriteLogFile("Unknown message @ HostLoggedinState:[" + operationTypeEnum.ToString() + "]");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ParseWebsocketForHostLoggedInState : " + ex.ToString());
            }
        }

        /// <summary>
        /// Get operation Type For GetHostState
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        private ResponseFromHostMessageTo GetOperationTypeForGetHostState(string operation)
        {
            // TryGetValue performs a single lookup; on a miss the operation name is logged and
            // Default is returned, so callers always get an enum value.
            ResponseFromHostMessageTo _operationType;
            if (HostStateOperationToResponseMap.TryGetValue(operation, out _operationType))
            {
                return _operationType;
            }
            else
            {
                Log.WriteLogFile("Unknown message @ GetOperationTypeForGetHostState (operation): [" + operation + "]");
                return ResponseFromHostMessageTo.Default;
            }
        }

        /// <summary>
        /// Get Host State Type For Operation Type
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        private string GetHostStateTypeForOperationType(ResponseFromHostMessageTo operation)
        {
            // Reverse lookup by scanning the map. If several keys map to the same operation, the
            // first in enumeration order wins. With no match, FirstOrDefault yields a default pair
            // whose string Key is null, which ?? turns into an empty string.
            string operationType = HostStateOperationToResponseMap.FirstOrDefault(pair => pair.Value.Equals(operation)).Key ?? string.Empty;
            if (!string.IsNullOrEmpty(operationType))
            {
                return operationType;
            }
            else
            {
                Log.WriteLogFile(string.Format("Unknown message @ GetHostStateTypeForOperationType (operation): [{0}]", operation));
                return string.Empty;
            }
        }

        private string GetHostStateTypeToSendHost(int hostOS, int hostVersion)
        {
            // Example: hostOS 1 with hostVersion 7689 gets "get_logged_in_state"; hostVersion
            // 7690, or any other hostOS, gets "current_hostlogin_state".
            if (hostOS == 1 && hostVersion <= 7689)
            {
                return "get_logged_in_state";
            }
            else
            {
                return "current_hostlogin_state";
            }
        }

        private GetHostStateDetails PopulateGetHostStateDetailsForFT(ResponseFromHostMessageTo operationType, String hostMachineID,
                                                                    String hostUserTopic, String hostName, String hostKey,
                                                                    String hostWinAuthUserName, String hostWinAuthPassword,
                                                                    bool isFTPerformance, String resourceSchID)
        {
            // Only builds the record and does not touch the list or the lock; it counts as pending
            // only after it is passed to AddDetailsToGetHostStateList.
            GetHostStateDetails sessionDetails = new GetHostStateDetails
            {
                HostMachineId = hostMachineID,
                UserTopic = hostUserTopic,
                HostMachineName = hostName,
                PersonalKey = hostKey,
                WinAuthUserName = hostWinAuthUserName,
                WinAuthPassword = hostWinAuthPassword,
                IsPerformanceConnection = isFTPerformance,
                Operation = operationType,
                Resource_Scheduler_Id = resourceSchID
            };

            return sessionDetails;
        }

        private void AddDetailsToGetHostStateList(GetHostStateDetails sessionDetails)
        {
            // Entries for the same machine and operation are removed under the same lock before
            // the add, which keeps at most one record per pair. The FirstOrDefault lookups rely on
            // that.
            lock (_lockGetHostStateDetailsObject)
            {
                // Calls the helper that takes no lock, because the lock is already held here; C#
                // lock is reentrant, so the nesting would not deadlock either.
                RemoveGetHostStateItemsWithMachineID(sessionDetails.HostMachineId, sessionDetails.Operation);

                if (GetHostStateDetailsList == null)
                {
                    // The list is created on first use, so a null list means nothing has been
                    // registered yet.
                    GetHostStateDetailsList = new List<GetHostStateDetails>();
                }

                GetHostStateDetailsList.Add(sessionDetails);
            }
        }

        private void RemoveDetailsFromGetHostStateListWithMachineID(String hostMachineID, ResponseFromHostMessageTo operationType)
        {
            // Locked wrapper for callers that do not already hold _lockGetHostStateDetailsObject.
            lock (_lockGetHostStateDetailsObject)
            {
                RemoveGetHostStateItemsWithMachineID(hostMachineID, operationType);
            }
        }

        private void RemoveGetHostStateItemsWithMachineID(String hostMachineID, ResponseFromHostMessageTo operationType)
        {
            try
            {
                // Callers are expected to hold the lock. Matches are copied with ToList so that
                // removing from GetHostStateDetailsList does not change the sequence being
                // enumerated; a null list yields null and nothing is removed.
                List<GetHostStateDetails> objDetails = GetHostStateDetailsList?.Where(x => x.HostMachineId == hostMachineID && x.Operation == operationType).ToList();
                if (objDetails != null)
                {
                    foreach (GetHostStateDetails item in objDetails)
                    {
                        if (GetHostStateDetailsList.Contains(item))
                        {
                            // Remove deletes the first equal element, and Contains guards against
                            // an element already gone.
                            GetHostStateDetailsList.Remove(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a caller continues as if the removal had succeeded.
                Log.WriteLogFile("E @ RemoveGetHostStateItemsWithMachineID : " + ex.ToString());
            }
        }

        public GetHostStateDetails GetDetailsFromHostStateListWithMachineID(String hostMachineID, ResponseFromHostMessageTo operationType)
        {
            lock (_lockGetHostStateDetailsObject)
            {
                // Returns null when the list was never created or no record matches the pair; the
                // returned record is the shared instance, not a copy.
                return GetHostStateDetailsList?.FirstOrDefault(x => x.HostMachineId == hostMachineID && x.Operation == operationType);
            }
        }

        private bool IsPreviousHostStateMessageInProgress(String hostMachineID, ResponseFromHostMessageTo operationType)
        {
            // The lookup takes the list lock itself, so this may be called without holding it.
            GetHostStateDetails getHostStateDetails = GetDetailsFromHostStateListWithMachineID(hostMachineID, operationType);
            if (getHostStateDetails != null)
            {
                // Logs and returns true when a record for the pair is already registered;
                // otherwise returns false.
                Log.WriteLogFile(operationType.ToString() + " -> in Progress : " + hostMachineID);
                return true;
            }

            return false;
        }

        #endregion

        #region get Host State Connection Timer

        /// <summary>
        /// Start Session Timer
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="hostMachineID"></param>
        /// <param name="interval"></param>
        private void StartConnectionTimer(ResponseFromHostMessageTo operation, String hostMachineID, int interval)
        {
            // Exceptions while creating or registering the timer are logged and not rethrown, so
            // the caller cannot tell whether a timer is running.
            try
            {
                HostConnectionTimer connectTimer = new HostConnectionTimer
                {
                    Operation = operation,
                    HostMachineID = hostMachineID
                };

                // Stopping any existing timer for the pair first means a restart replaces the old
                // timer instead of failing the TryAdd below.
                StopConnectionTimer(connectTimer);

                lock (_lockSessionTimerObject)
                {
                    // dueTime and period are both interval, so the callback repeats every interval
                    // milliseconds until StopConnectionTimer disposes it; with 15000 it fires at
                    // 15 s, 30 s, and so on. The HostConnectionTimer becomes the callback state.
                    Timer timer = new Timer(ConnectionFailedTimerCallback, connectTimer, interval, interval);
                    // Tuple uses value equality, so a tuple freshly built in StopConnectionTimer
                    // with the same machine ID and operation finds this entry.
                    Tuple<String, ResponseFromHostMessageTo> map = Tuple.Create(connectTimer.HostMachineID, connectTimer.Operation);
                    if (ConnectionTimersDic.TryAdd(map, timer))
                    {
                        Log.WriteLogFile(connectTimer.Operation.ToString() + " -> Timer started : " + connectTimer.HostMachineID);
                    }
                    else
                    {
                        Log.WriteLogFile(connectTimer.Operation.ToString() + " -> Timer Failed to start : " + connectTimer.HostMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StartConnectionTimer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Stop Connection Timer
        /// </summary>
        /// <param name="connectionDetails"></param>
        private void StopConnectionTimer(HostConnectionTimer connectionDetails)
        {
            try
            {
                lock (_lockSessionTimerObject)
                {
                    Tuple<String, ResponseFromHostMessageTo> map = Tuple.Create(connectionDetails.HostMachineID, connectionDetails.Operation);
                    Timer timer;
                    // A missing key makes this a no-op, so StopConnectionTimer can be called
                    // repeatedly or for pairs that never had a timer.
                    if (ConnectionTimersDic.TryRemove(map, out timer))
                    {
                        timer.Dispose();
                        Log.WriteLogFile(connectionDetails.Operation.ToString() + " -> Timer removed : " + connectionDetails.HostMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StopConnectionTimer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Connection Failed Timer Callback
        /// </summary>
        /// <param name="state"></param>
        private void ConnectionFailedTimerCallback(object state)
        {
            // Declared outside the try so the launch-thread lambda below captures a stable copy of
            // the machine ID.
            String hostMachineID;
            try
            {
                // The state is the HostConnectionTimer instance given to the Timer constructor in
                // StartConnectionTimer.
                HostConnectionTimer connectionDetails = (HostConnectionTimer)state;
                Log.WriteLogFile(connectionDetails.Operation.ToString() + " -> Timer executed : " + connectionDetails.HostMachineID);

                ResponseFromHostMessageTo operation = connectionDetails.Operation;
                String hostMachineId = connectionDetails.HostMachineID;

                // A timed-out performance connection does not use GetHostStateDetailsList. It
                // closes the performance auth and sync, switches to the classic viewer on a new
                // thread, waits, then drops the code engine details.
                if (operation == ResponseFromHostMessageTo.PerformanceConnection)
                {
                    hostMachineID = hostMachineId;

                    //Close Open Auth & sync
                    ClosePerfAuthAndSyncCredentialsForFailedCases(hostMachineID);

                    //Launch Classic Host
                    Thread launchClassicThread = new Thread(() =>
                        {
                            SwitchFromPerformanceToClassic(hostMachineID, RemotePCPerfSwitchCmd.LaunchClassicCoreViewer, true);
                        });
                    // WPF objects need an STA thread, and the apartment state must be set before
                    // Start is called.
                    launchClassicThread.SetApartmentState(ApartmentState.STA);
                    launchClassicThread.Start();

                    //Thread.Sleep give time to invoke close/kill session code engine process
                    Thread.Sleep(1000);

                    // Runs about one second after the classic-launch thread starts, on the timer's
                    // thread.
                    RemoveCodeEngineConnectionDetailsFromList(hostMachineID);
                }
                else
                {
                    //Get the details from the list
                    GetHostStateDetails sessionDetails = GetDetailsFromHostStateListWithMachineID(hostMachineId, operation);
                    // A missing record means the reply path or an earlier tick already handled the
                    // request, so the timer is stopped to end the repeats.
                    if (sessionDetails == null)
                    {
                        Log.WriteLogFile(connectionDetails.Operation.ToString() + " -> Timer session details is null : " + connectionDetails.HostMachineID);
                        StopConnectionTimer(connectionDetails);
                        return;
                    }

                    RemoteHostModel item = GetHosItemWithMachineID(hostMachineId, sessionDetails.Resource_Scheduler_Id);
                    if (item == null)
                    {
                        // With no host item, the record and timer are both cleared so that nothing
                        // for this pair stays pending.
                        Log.WriteLogFile(connectionDetails.Operation.ToString() + " -> Timer : host Item is null : " + connectionDetails.HostMachineID);
                        RemoveDetailsFromGetHostStateListWithMachineID(hostMachineId, operation);
                        StopConnectionTimer(connectionDetails);
                        return;
                    }

                    // On timeout, file transfer goes ahead with the record's performance flag, the
                    // whiteboard opens, and chat launches; the scheduler operations only fall
                    // through to cleanup. This runs on the timer's thread-pool thread.
                    switch (operation)
                    {
                        case ResponseFromHostMessageTo.FileTransfer:
                            ProcessFileTransfer(item, sessionDetails.IsPerformanceConnection, false);
                            break;
                        case ResponseFromHostMessageTo.WhiteBoard:
                            ShowWhiteBoardPopup(item.HostName, sessionDetails.IsPerformanceConnection, hostMachineId, item.HostOS.ToString(), item.iHostVersion);
                            break;
                        case ResponseFromHostMessageTo.Chat:
                            SendChatMessageToHostAndLaunchChat(item);
                            break;
                        case ResponseFromHostMessageTo.SchedulerConnection:
                            break;
                        case ResponseFromHostMessageTo.SchedulerFileTransfer:
                            break;
                        case ResponseFromHostMessageTo.SchedulerCommandLine:
                            break;
                        case ResponseFromHostMessageTo.SchedulerVideoChat:
                            break;
                        default:
                            Log.WriteLogFile("Unknown message @ ConnectionFailedTimerCallback:[" + operation.ToString() + "]");
                            break;
                    }
                    // Cleanup runs after every case, removing the record first and then disposing
                    // the timer so the callback does not repeat.
                    RemoveDetailsFromGetHostStateListWithMachineID(hostMachineId, operation);
                    StopConnectionTimer(connectionDetails);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the timer is left as it was.
                Log.WriteLogFile("E @ ConnectionFailedTimerCallback : " + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// /This function is called when HostLoginsucccess
        /// </summary>
        public void HostLoginSuccess(bool bAutoLogin)
        {
            // Order matters: user type and ini cleanup come before the default group, and the
            // default group comes before the group-details task that reads it. UI work is queued,
            // then account information, the websocket and the dequeue thread start, followed by
            // the remaining waiter threads.
            Log.WriteLogFile("Login Success and is it AutoLogin :[" + bAutoLogin.ToString() + "]");

            /// Read Usertype from the Ini file
            PopulateUserTypeFromInI();

            /// remove unwanted values from Ini file.
            UpdateIniPostLogin();

            //DA-1190 Vista : Null ref exception seen while loading group details in flash messageBox. Moved default Group here.
            AssignDefaultGroup();

            /// Start Task For Get Group Details For User.
            StartGetGroupDetailsTask();

            //DA-2789
            CommonMethods.GetInstance.IsWindows7andAbove();

            // Clears the Username key under General Settings to an empty string.
            ConfigurationIniFile.GetInstance.Write("Username", "", "General Settings");

            ///Wait for IP Blocked event
            ThreadFunctions.CreateThread(AwaitForIPBlockedLogoutEvent, ref objListOfThreads.AwaitForIPBlockedLogoutEventThread);
            ThreadFunctions.CreateThread(AwaitForIPWhiteListEvent, ref objListOfThreads.AwaitForIPWhiteListEventThread);

            /// To resolve Unique MachineID(DA-2993) all service installed machines should use SerialNumber+Mac ID as Machine ID
            ThreadFunctions.CreateBoolParameterThread(CommonMethods.GetInstance.UpdateSystemMacIDWithSerialNumber, ref objListOfThreads.UpdateSystemMacIDWithSerialNumberthread, true);
            ThreadFunctions.CreateThread(CommonMethods.GetInstance.CheckForAudioDevice, ref objListOfThreads.CheckAudioDeviceConnectedORNotThread);

            //When the application is launched from Desktop icon, setting value is empty, so updating flag value
            String strUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            // The desktop-icon username is copied to RegSettings only when non-empty, so an empty
            // value never overwrites an existing entry.
            if (!String.IsNullOrEmpty(strUserName))
            {
                ConfigurationIniFile.GetInstance.Write("Username", strUserName, "RegSettings");
            }

            /// Single place to UI thread also. If mulitple place, value will br changed, and after next iteration will br what was there last.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new MethodInvoker(delegate
            {
                //Calling this method for displaying normal icon meanwhile also it will update related information
                DisplayUserAndSettingIcon();
                // This lambda runs through BeginInvoke at Normal priority, so HostLoginSuccess
                // does not wait for it; the decisions here may happen after the threads started
                // further down.
                string autoConfigureFlag = ConfigurationIniFile.GetInstance.Read("AutoConfigure", "General Settings");
                Log.WriteLogFile("Is it Autoconfigure [" + autoConfigureFlag + "]");

                // A configured machine without AutoConfigure "1" shows the status window only for
                // a manual login. AutoConfigure "1" always tries AutoConfigureHost, even on a
                // configured machine, and on failure falls back to the unconfigured screen.
                if (IsMachineConfigured() && autoConfigureFlag != "1")
                {
                    if (bAutoLogin == false)
                    {
                        Log.WriteLogFile("It's not a autologin, so showing status window");
                        ShowHostConfigurationStatusWindow(true);
                    }
                    else
                    {
                        Log.WriteLogFile("It's an autologin, so showing status window");
                    }
                }
                else
                {
                    if (autoConfigureFlag == "1")
                    {
                        if (!AutoConfigureHost())
                        {
                            DisplayLowerBanner(BannerTypes.NoBanner);
                            // Sub users and sub admins get EchoNodeControl; every other user type
                            // gets ConfigureAlwaysON.
                            if (ObjUt.SubUser == true || ObjUt.SubAdmin == true)
                            {
                                DisplayUserControl(UserControlTypes.EchoNodeControl, null, true);
                            }
                            else
                            {
                                DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
                            }
                        }
                    }
                    else
                    {
                        DisplayLowerBanner(BannerTypes.NoBanner);
                        if (ObjUt.SubUser == true || ObjUt.SubAdmin == true)
                        {
                            DisplayUserControl(UserControlTypes.EchoNodeControl, null, true);
                        }
                        else
                        {
                            DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
                        }
                    }
                }
            }));

            // When bUserAccountPlaneChanged is true, the account calls are skipped once and the
            // flag is reset for the next login.
            if (bUserAccountPlaneChanged != true)
            {
                /// Send bill cycled.
                if (bAutoLogin == true)
                {
                    // Autologin fetches user information synchronously on this thread; a manual
                    // login does it on a separate thread.
                    GetUserInformation();
                    /// Do the Unattended / Autologin work first and then webservice calls later.
                    /// PersonalPlan - HPS : agent service relaunch follow is different from PersonalPlan based edition so taken lis flag.  
                    String isLogoutRequired = ConfigurationIniFile.GetInstance.Read("LogoutRequired", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                    // The LogoutRequired key is read from a section named after the current
                    // username. When it is "1", the key is reset to "0" and the method returns
                    // early, skipping the websocket, the dequeue thread and every later step.
                    if (isLogoutRequired == "1")
                    {
                        ConfigurationIniFile.GetInstance.Write("LogoutRequired", "0", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                        return;
                    }
                }
                else
                {
                    ThreadFunctions.CreateThread(GetUserInformation, ref objListOfThreads.GetUserTypeThread);
                }

                ThreadFunctions.CreateThread(GetAccoutFreeTrailDays, ref objListOfThreads.GetFreeTrialThread);
            }
            else
            {
                // Reset here so that only one login skips the account calls.
                bUserAccountPlaneChanged = false;
            }

            /// Intilaize and launch the web socket client
            LaunchWebSocketThread("HostLoginSuccess");

            /// Start - Dequeue Json
            ThreadFunctions.CreateThread(DequeueJson, ref objListOfThreads.DequeueThread);
            // Set only after the websocket and dequeue threads are launched.
            IsFreshLogin = true;

            // The configured-machine check is repeated here, because the earlier check inside
            // BeginInvoke may not have run yet.
            if (IsMachineConfigured())
            {
                StartConfiguredCaseThreads();
            }

            /// Awaits Event and posts WS status message to Viewer
            ThreadFunctions.CreateThread(AwaitForAccountStatusChangeEvent, ref objListOfThreads.AwaitForAccountStatusChangeEventThread);
            ThreadFunctions.CreateThread(AwaitForAccountUpgrade, ref objListOfThreads.AwaitAccountUpgradeEventThread);

            ///Wait for reading Audio event from RCPT-Service
            ThreadFunctions.CreateThread(AwaitForAudioEventFromService, ref objListOfThreads.AwaitForAudioEventthread);

            //Adding dispatcher invoke since (due to invoke exception) there were chances some of the below methods wont hit making trouble in login
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                UpdateSystemTrayOptionsAndStatus();
                ShowOrHideHostToastPopup("");
                Log.WriteLogFile("Update Toastpopup");
                ToggleNotifyIconVisibility();
                Log.WriteLogFile("Update Tray");
            });

            //Wait for signal from RCTP-service to open configure now bottom bar upon receiving post-install event
            ThreadFunctions.CreateThread(AwaitShowConfigureNowButtonEventFromService,
                ref RemotePCMainUI.GetInstance.objListOfThreads.AwaitShowConfigureNowButtonEventFromServiceEventThread);

            //DA-1582 - Unable to connect to host after usersignout from host when usersession changes.
            ThreadFunctions.CreateThread(AwaitAccountCancelEvent, ref RemotePCMainUI.GetInstance.objListOfThreads.AwaitAccountCancelEventThread);

            ThreadFunctions.CreateThread(ValidatePublicIP, ref RemotePCMainUI.GetInstance.objListOfThreads.ValidatePublicIPThread);
            ///Wait the signal from Viewer-service
            ThreadFunctions.CreateThread(WaitForVirtualDriverModifiedEventFromViewerService, ref objListOfThreads.WaitForVirtualDriverModifiedThread);
            ThreadFunctions.CreateThread(UpdateFlag6, ref objListOfThreads.AwaitForFlag6UpdateEventThread);

            ///Wait for event fromdownloader to launch tray
            ThreadFunctions.CreateThread(WaitForBriveDor360TrayLaunchEventFromDownloader, ref objListOfThreads.WaitForBriveDor360TrayLaunchEventThread);
            Log.WriteLogFile("Update Loaded Threads");
        }

        private void AssignDefaultGroup()
        {
            try
            {
                if (ObjUt.SuperAdmin)
                {
                    // Clear runs before the field is replaced, so any code still holding the old
                    // list sees it empty.
                    GroupsList?.Clear();
                    GroupsList = null;
                    GroupsList = new List<GroupModel>();
                    // Only a SuperAdmin gets the reset list, holding the single default entry with
                    // Index -1 and TeamId "-1"; for other users GroupsList is left untouched.
                    GroupsList.Add(new GroupModel() { Index = -1, TeamId = "-1", TeamName = Properties.strings.DEFAULT });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ AssignDefaultGroup [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Returns Host description with random chars followd.
        /// </summary>
        /// <param name="hostDesc">Input Host Description</param>
        /// <returns>Host Description with random chars</returns>
        private string GetHostDescriptionWithRandomNumber(string hostDesc)
        {
            // If RandomString(n) yields n characters: "Office" becomes "Office_xxxxx" (12
            // characters), and since that is under 45, five more are added, giving 17. A null
            // hostDesc concatenates as empty.
            hostDesc = hostDesc + "_" + CommonMethods.GetInstance.RandomString(5);

            // A 48-character input becomes 54 after the suffix, so it is cut to 44 characters plus
            // five random ones, giving 49. Substring is safe because the length is at least 50.
            if (hostDesc.Length >= 50)
            {
                hostDesc = hostDesc.Substring(0, 44) + CommonMethods.GetInstance.RandomString(5);
            }
            else if (hostDesc.Length >= 45)
            {
                // A 40-character input becomes 46 after the suffix and is padded with 50 - 46 = 4
                // characters to exactly 50.
                hostDesc += CommonMethods.GetInstance.RandomString(50 - hostDesc.Length);
            }
            else
            {
                hostDesc += CommonMethods.GetInstance.RandomString(5);
            }

            Log.WriteLogFile("GetHostDescriptionWithRandomNumber - [" + hostDesc + "]");
            return hostDesc;
        }

        private string GetConfigureHostPostData(string shostDesc)
        {
            string strPostData = string.Empty;

            //DA-1436 , TT#948387 - Proxy issue, Unable to connect sometimes 
            string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            // The access token, app password and trusted token are read from ini sections or keys
            // named after the desktop-icon username, so that username must be stored before this
            // is called.
            String strUserAT = ConfigurationIniFile.GetInstance.Read(sUserName, "AT");
            String strAppPass = ConfigurationIniFile.GetInstance.Read("AppPassword", sUserName);
            String strVierwerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
            String strTrustedToken = ConfigurationIniFile.GetInstance.Read("TrustedToken", sUserName);

            String sID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string sProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            string sOSVersion = Environment.OSVersion.ToString();

            // Builds an application/x-www-form-urlencoded body of key=value pairs joined by "&";
            // each key and value is URL-encoded, and the host description is encoded explicitly as
            // UTF-8.
            strPostData = strPostData + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(strVierwerAT) + "&" +
            HttpUtility.UrlEncode("topic_id") + "=" + HttpUtility.UrlEncode(strUserAT) + "&" +
            HttpUtility.UrlEncode("app_pwd") + "=" + HttpUtility.UrlEncode(strAppPass) + "&" +
            HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(sID) + "&" +
            HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(shostDesc, Encoding.UTF8) + "&" +
            HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode(sOSVersion) + "&" +
            HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(sProductVersion) + "&" +
            HttpUtility.UrlEncode("trust_token") + "=" + HttpUtility.UrlEncode(strTrustedToken) +
            SetupProductTypeMapping.GetInstance.AppendProductCode();// DARWIN-543 (IDCOMPANION-15)
            // AppendProductCode's output is joined directly after the trust_token value, so any
            // separator must come from that string.
            return strPostData;
        }

        /// <summary>
        /// Configure Host Computer First Time Install
        /// </summary>
        /// <param name="postData">Post Data To Configure Host Machine</param>
        /// <param name="errorMsg">Error Msg will be returned when Return status is false</param>
        /// <returns>Configure Status</returns>
        private bool ConfigureHostComputer(string postData, ref string errorMsg)
        {
            // Returns false, with errorMsg unchanged, on any exception; on a web failure errorMsg
            // receives the WebExceptionResponse text.
            bool bConfigureResult = false;

            try
            {
                Log.WriteLogFile("Configure Host : ConfigureHostComputerAsFresh");

                bool bWebSuccess = false;
                string strResponse = string.Empty;
                string strWebExceptionResponse = string.Empty;

                // 30000 is passed to the WEBAPI constructor. The response fields are copied to
                // locals so they survive disposal of objWebApi when the using block ends.
                using (WEBAPI objWebApi = new WEBAPI(30000))
                {
                    APIResponse response = objWebApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ConfigureHost), postData, true, SubscribeBy.HostConfigure);

                    bWebSuccess = response.IsSuccess;
                    strResponse = response.response;
                    strWebExceptionResponse = response.WebExceptionResponse;
                }

                if (bWebSuccess == true)
                {
                    Log.WriteLogFile("Configure Host : ConfigureHost Computer Success");
                    // An HTTP success still depends on the body: the final result comes from
                    // ParseConfigureHostResponse.
                    return ParseConfigureHostResponse(strResponse, ref errorMsg);
                }
                else
                {
                    errorMsg = strWebExceptionResponse;
                    Log.WriteLogFile("Configure Host : ConfigureHost Failed : " + strWebExceptionResponse);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ConfigureHost : " + ex.ToString());
            }

            return bConfigureResult;
        }

        /// <summary>
        /// Parse Configure Host Response
        /// </summary>
        /// <param name="response">Response To Parse</param>
        /// <param name="errorMsg">Error Msg will be returned when Return status is false</param>
        /// <returns>Parse Status</returns>
        private bool ParseConfigureHostResponse(string response, ref string errorMsg)
        {
            // The response is JSON in two levels: the outer HostConfigureJson carries status and
            // code, and its message field is itself a JSON string for HostConfigureMessage. A
            // parse failure at either level is logged and leaves that object null, so the method
            // returns false without setting errorMsg.
            bool bConfigureResult = false;

            try
            {
                HostConfigureJson messageJson = null;
                HostConfigureMessage hostResponse = null;

                try
                {
                    if (!string.IsNullOrEmpty(response))
                    {
                        messageJson = Newtonsoft.Json.JsonConvert.DeserializeObject<HostConfigureJson>(response);
                    }
                }
                catch (Exception exc1)
                {
                    Log.WriteLogFile("E @ PCHR - HCJ [" + exc1.ToString() + "]");
                }

                // Both status "OK" and code 200 are required; a null messageJson fails the check
                // through the null-conditionals.
                if (messageJson?.status == "OK" && messageJson?.code == 200)
                {
                    String strMessage = messageJson.message;
                    try
                    {
                        if (!string.IsNullOrEmpty(strMessage))
                        {
                            hostResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<HostConfigureMessage>(strMessage);
                        }
                        else
                        {
                            Log.WriteLogFile("HostConfigureJson message is null");
                        }
                    }
                    catch (Exception exc1)
                    {
                        Log.WriteLogFile("E @ PCHR - HCM [" + exc1.ToString() + "]");
                    }
                }

                if (hostResponse != null)
                {
                    // error 0 is the only success value; any other value copies the server's
                    // message into errorMsg.
                    if (hostResponse.error == 0)
                    {
                        string strAccessToken = hostResponse.access_token;
                        string strProxyTopic = hostResponse.proxy_topic;

                        string strUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        // HostAT and HostId are both set from access_token, and HostPT from
                        // proxy_topic, under the section named by the current desktop-icon
                        // username.
                        ConfigurationIniFile.GetInstance.Write("HostAT", strAccessToken, strUserName);
                        ConfigurationIniFile.GetInstance.Write("HostId", strAccessToken, strUserName);
                        ConfigurationIniFile.GetInstance.Write("HostPT", strProxyTopic, strUserName);

                        // The host description is written as base64 through ConfigurationIniFile
                        // and then as raw Unicode through ConfigurationIniFileForUnicode, under
                        // the same two key names in RegSettings.
                        ConfigurationIniFile.GetInstance.Write("Host Description", UnicodeConversionUtility.GetInstance.ConvertToBase64(hostResponse.host_description), "RegSettings");
                        ConfigurationIniFile.GetInstance.Write("ScriptHostDesc", UnicodeConversionUtility.GetInstance.ConvertToBase64(hostResponse.host_description), "RegSettings");

                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("ScriptHostDesc", hostResponse.host_description, "RegSettings");
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("Host Description", hostResponse.host_description, "RegSettings");

                        // Success is reported only after every ini write; an exception in a write
                        // skips this and returns false.
                        bConfigureResult = true;
                    }
                    else
                    {
                        errorMsg = hostResponse.message;
                        bConfigureResult = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and false is returned with errorMsg left as the caller
                // passed it.
                Log.WriteLogFile("Configure Host : E @ ParseRegisterHostResponse : " + ex.ToString());
            }

            return bConfigureResult;
        }
    }
}
