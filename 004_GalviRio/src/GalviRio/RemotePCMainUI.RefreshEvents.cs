/*
 * Listens on the window class for named system events that the service raises, and turns each one
 * into a local action; the last region wires the group context-menu commands. Every listener opens
 * a manual-reset EventWaitHandle by a name held in PredefinedGlobalEvents, blocks in WaitOne,
 * resets the event, and then reads the related data and acts on it. That data comes mostly from
 * ConfigurationIniFile, or from a per-user host-list file. Because WaitOne blocks with no timeout,
 * each listener needs a thread of its own, and each returns when a ThreadAbortException reaches
 * it. Most listeners retry opening their event after a failure, sleeping one second and giving up
 * after five failures. The full and incremental host-list readers share
 * ReadAndWriteRPCFileLockObject, and the incremental one also uses App.LastReadHostList to skip
 * unchanged lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using System.Security.AccessControl;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System.Net.Http;
using System.ServiceProcess;
using System.Web;
using GalviRio.Listing;
using System.Windows.Threading;
using System.Windows.Interop;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Add Computer in UI methods

        /// <summary>
        /// Reloads the whole host list when the service signals EVENT_FULL_REFRESH_FROM_SERVICE. A
        /// signal leads to work only when the Login entry reads exactly "true". In that case the
        /// host-list websocket is dropped, the per-user .rpc file is read under the shared lock,
        /// and its text is handed to HandleHostDetails. Any other Login value, including an empty
        /// one, just returns to waiting.
        /// </summary>
        private void FullRefreshFromService()
        {
            try
            {
                // The named handle opens the event the service raises, or creates it unset if it
                // does not exist yet. If this throws, the outer catch only logs it, so unlike the
                // later listeners this one never retries and the thread ends.
                EventWaitHandle hostFullUpdatedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FULL_REFRESH_FROM_SERVICE);

                while (true)
                {
                    try
                    {
                        hostFullUpdatedEvent.WaitOne();
                        // Reset before the file is read; the event is manual-reset, so without it
                        // WaitOne would return at once on every pass. A signal raised while the
                        // file is still being read leaves the event set and causes another reload.
                        hostFullUpdatedEvent.Reset();

                        // The check is made on every signal, so a change to the Login entry takes
                        // effect at the next signal without restarting the thread.
                        if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            try
                            {
                                // The connection is closed only while it is still connected, but
                                // the field is cleared whenever this branch runs, so later null
                                // checks see no socket. Any exception here is swallowed so that
                                // the file is still read.
                                if (IsFullSuite()
                                    && IsMachineConfigured() && webSockForHostList != null)
                                {
                                    if (webSockForHostList.isConnected)
                                    {
                                        webSockForHostList.CloseConnection();
                                    }
                                    webSockForHostList = null;
                                }

                            }
                            catch (Exception) { }

                            // Counts failed read attempts for this one signal only; it starts
                            // again at zero on every pass.
                            int errorCnt = 0;

                            // Retry loop. Every pass that gets through without an exception leaves
                            // through the break below, including the file-not-found and no-user
                            // cases; only an exception leads to another attempt.
                            while (true)
                            {
                                try
                                {

                                    string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                                    string appData_SubFolder_name = string.Empty;

                                    if (!string.IsNullOrEmpty(userName))
                                    {
                                        // The file name is the Base64 of the UTF-8 user name. For
                                        // "bob", the bytes 62 6F 62 give "Ym9i", so the path ends
                                        // in "Ym9i.rpc"; the incremental reader builds the same
                                        // name with ".rpc_inc".
                                        appData_SubFolder_name = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));

                                        string strAppDataPath = GetApplicationConfigurationFilesPath() + appData_SubFolder_name + ".rpc";

                                        if (File.Exists(strAppDataPath))
                                        {
                                            string strTemp = string.Empty;
                                            // Only the read is done under the lock, which the
                                            // incremental reader also takes. HandleHostDetails
                                            // runs after the lock is released, so the lock is not
                                            // held while the list is processed.
                                            lock (ReadAndWriteRPCFileLockObject)
                                            {
                                                strTemp = File.ReadAllText(strAppDataPath);
                                            }

                                            // An empty file counts as a finished pass: nothing is
                                            // handled and no retry follows.
                                            if (!string.IsNullOrEmpty(strTemp))
                                            {
                                                // HandleHostDetails receives the raw file text,
                                                // untrimmed.
                                                HandleHostDetails(strTemp);
                                            }

                                        }
                                        else
                                        {
                                            Log.WriteLogFile("File " + strAppDataPath + ".rpc not found");
                                        }
                                    }
                                    else
                                    {
                                        // Without a user name no file can be named, so this only
                                        // logs and ends the pass without a retry.
                                        Log.WriteLogFile(".rpc file not found for user [" + userName + "]");
                                    }

                                    // Leaving here ends the retry loop for this signal, whether or
                                    // not the file was found.
                                    break;
                                }
                                catch (Exception ex1)
                                {
                                    // Allows up to six retries 400 ms apart, seven attempts in
                                    // all. Failures one to six raise errorCnt from 0 to 6 and
                                    // sleep; the seventh finds errorCnt at 6, logs the exception
                                    // and gives up until the next signal. Only that last failure
                                    // is logged.
                                    if (errorCnt < 6)
                                    {
                                        errorCnt++;
                                        Thread.Sleep(400);
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("Exception reading new Host list: " + ex1.ToString());
                                        break;
                                    }

                                }
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Thread.Abort ends the listener.
                        return;
                    }
                    catch (Exception waitEx)
                    {
                        // Any other failure, in waiting, resetting or reading the Login entry, is
                        // logged and the loop goes straight back to WaitOne.
                        Log.WriteLogFile("Error at waitone() for FullRefreshFromService: " + waitEx.ToString());

                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when the named handle cannot be opened, since the loop body catches
                // every other exception itself.
                Log.WriteLogFile("E @ FullRefreshFromService() " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies incremental host-list changes on EVENT_INC_REFRESH_FROM_SERVICE, under the same
        /// Login check as the full reload. It reads the per-user .rpc_inc file and ignores it when
        /// its trimmed text equals App.LastReadHostList. Otherwise it either starts the
        /// cancelled-account handler or queues the text for CQJson as an IncrementalRefreshForList
        /// item.
        /// </summary>
        private void IncrementalRefreshFromService()
        {
            try
            {
                // As in the full reload, a failure to open this handle is only logged by the outer
                // catch and the listener is not started again.
                EventWaitHandle hostIncUpdatedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_INC_REFRESH_FROM_SERVICE);

                while (true)
                {
                    try
                    {
                        hostIncUpdatedEvent.WaitOne();
                        // Reset before the file is read, so a signal raised while it is read or
                        // handled leaves the event set and causes another pass.
                        hostIncUpdatedEvent.Reset();

                        // Allows two attempts per signal. The first failure sets errorCnt to 1 and
                        // retries; the second sets it to 2, resets it to 0 and gives up until the
                        // next signal.
                        int errorCnt = 0;

                        if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            string strGetNewList = string.Empty;

                            while (true)
                            {
                                try
                                {
                                    string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                                    string appData_SubFolder_name = string.Empty;

                                    if (!string.IsNullOrEmpty(userName))
                                    {
                                        appData_SubFolder_name = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));

                                        // Same Base64 name as the full reader with the ".rpc_inc"
                                        // suffix; for user "bob" the file is "Ym9i.rpc_inc".
                                        string strAppDataPath = GetApplicationConfigurationFilesPath() + appData_SubFolder_name + ".rpc_inc";

                                        if (File.Exists(strAppDataPath))
                                        {
                                            string strTemp = string.Empty;
                                            // Holding ReadAndWriteRPCFileLockObject keeps this
                                            // read from overlapping the full reader's read of the
                                            // .rpc file. The contents are also logged inside the
                                            // lock.
                                            lock (ReadAndWriteRPCFileLockObject)
                                            {
                                                strTemp = File.ReadAllText(strAppDataPath);
                                                Log.WriteIncLogFile("latest incremental List: " + strTemp.Trim());
                                            }

                                            // An empty file is written to the incremental log and
                                            // ends the pass without touching App.LastReadHostList.
                                            if (string.IsNullOrEmpty(strTemp))
                                            {
                                                Log.WriteIncLogFile("No incremental hostlist to read from (empty file)");
                                            }
                                            else
                                            {

                                                strGetNewList = strTemp;

                                                // Both sides are trimmed, so contents that differ
                                                // only in leading or trailing whitespace count as
                                                // unchanged. For example, a file holding "A\r\n" is
                                                // skipped after "A" was stored.
                                                if (string.Compare(strGetNewList.Trim(), App.LastReadHostList.Trim()) != 0)
                                                {
                                                    Log.WriteIncLogFile("Auto Refresh will be executed for Incremental");

                                                    // The exact trimmed text "cancelled user" is a
                                                    // marker rather than a host list.
                                                    // HandleAccountCancelNotification runs on the thread
                                                    // kept in CancelledAccountThread.
                                                    if (strGetNewList.Trim() == "cancelled user")
                                                    {

                                                        ThreadFunctions.CreateThread(new Action(HandleAccountCancelNotification), ref GetInstance.objListOfThreads.CancelledAccountThread);
                                                        // Returning ends this listener for good: after a
                                                        // cancelled-user marker this method never waits on
                                                        // the incremental event again.
                                                        return;
                                                    }
                                                    else if (strGetNewList.Trim() != "No Hosts")
                                                    {
                                                        // Reached for any changed text other than the two
                                                        // markers; "No Hosts" is neither queued nor recorded
                                                        // in LastReadHostList. The current count of
                                                        // CompleteHostList, or 0 when that list is null,
                                                        // goes with the queued item to EnqueJson.
                                                        int fullHostListCount = CompleteHostList != null ? CompleteHostList.Count : 0;

                                                        var jsonUpdate = new CQJsonData();
                                                        jsonUpdate.jsontype = CQType.IncrementalRefreshForList;
                                                        // The untrimmed file text is queued, while the
                                                        // trimmed form is what gets stored for the next
                                                        // comparison.
                                                        jsonUpdate.jsondata = strTemp;

                                                        CQJson.GetInstance.EnqueJson(jsonUpdate, fullHostListCount);
                                                        // The text is stored only after EnqueJson returns.
                                                        // If the enqueue throws, the text is not marked as
                                                        // seen, so the retry in the catch below can queue it
                                                        // again.
                                                        App.LastReadHostList = strGetNewList.Trim();
                                                    }
                                                }

                                            }

                                        }
                                        else
                                        {
                                            Log.WriteLogFile("File " + GetApplicationConfigurationFilesPath() + appData_SubFolder_name + ".rpc_inc not found");
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLogFile(".rpcinc file not found for user [" + userName + "]");

                                    }

                                    // A pass that reaches this point ends the retry loop, whether
                                    // or not the file was found.
                                    break;

                                }
                                catch (Exception ex)
                                {
                                    // Every failure is logged here, unlike the full reader, which
                                    // logs only its last one.
                                    Log.WriteLogFile("Exception reading new Inc Host list: " + ex.ToString());
                                    errorCnt++;

                                    if (errorCnt < 2)
                                    {
                                        continue;
                                    }

                                    errorCnt = 0;
                                    break;
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception waitEx)
                    {
                        // Failures outside the retry loop, such as in WaitOne, Reset or the Login
                        // read, are logged and the thread waits again.
                        Log.WriteLogFile("Error at waitone() for IncrementalRefreshFromService : " + waitEx.ToString());

                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ IncrementalRefreshFromService: [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Removes a machine from the list when the service raises
        /// EVENT_MACHINE_REMOVED_FROM_SERVICE. The inner loop waits, resets, reads the
        /// MachineRemoved entry for the current user name, and passes a non-empty value to
        /// RemoveMachineFromListForRemoveComputer. Failures there are logged and waiting resumes;
        /// the outer loop matters only when opening the handle throws.
        /// </summary>
        private void MachineRemovedFromService()
        {
            // Counts handle-opening failures over the life of the thread and is never reset, so
            // the fifth failure in total ends the listener. Failures one to four leave errorCnt at
            // 1 to 4 and retry after a second; the fifth brings it to 5 and breaks.
            int errorCnt = 0;

            while (true)
            {
                try
                {
                    // Created inside the outer loop so that each retry tries to open the named
                    // event again.
                    EventWaitHandle hostRemovedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_MACHINE_REMOVED_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("MachineRemovedFromHostEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_MACHINE_REMOVED_FROM_SERVICE);
                            // Blocks with no timeout; the log lines before and after mark each
                            // wait and each signal received.
                            hostRemovedEvent.WaitOne();
                            Log.WriteLogFile("MachineRemovedFromHostEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_MACHINE_REMOVED_FROM_SERVICE);
                            hostRemovedEvent.Reset();

                            // The user name read from the DesktopIconClick entry is passed as the
                            // second argument of the MachineRemoved read.
                            string removeHostFromConfiguredMachine = ConfigurationIniFile.GetInstance.Read("MachineRemoved", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                            Log.WriteLogFile("removeHostFromConfiguredMachine [" + removeHostFromConfiguredMachine + "]");
                            // An empty or missing value is only logged, and nothing is removed.
                            if (!string.IsNullOrEmpty(removeHostFromConfiguredMachine))
                            {
                                RemoveMachineFromListForRemoveComputer(removeHostFromConfiguredMachine);
                            }
                            else
                            {
                                Log.WriteLogFile("MachineRemoved string is null in ini");

                            }
                        }
                        catch (ThreadAbortException abortEx)
                        {
                            // Closing releases this thread's handle to the named event before the
                            // thread ends.
                            hostRemovedEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at MachineRemovedFromServiceReceiveEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Pauses one second before trying to open the event again.
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while creating remove host from configured Machine event (" + errorCnt.ToString() + ") at MachineRemovedFromServiceReceiveEvent: " + ex.Message);
                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Passes group changes to GroupListOperations on EVENT_GROUP_UPDATE_FROM_SERVICE. It reads
        /// the update_group_details entry for the current user name and hands it over with true as
        /// the second argument. There is no empty check here, so an empty entry is passed on as it
        /// is. Handle-opening failures follow the same five-failure retry as
        /// MachineRemovedFromService.
        /// </summary>
        private void WaitForGroupUpdateEvent()
        {
            int errorCnt = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle groupUpdateEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_GROUP_UPDATE_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("GroupUpdateEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_GROUP_UPDATE_FROM_SERVICE);
                            groupUpdateEvent.WaitOne();
                            Log.WriteLogFile("GroupUpdateEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_GROUP_UPDATE_FROM_SERVICE);
                            groupUpdateEvent.Reset();

                            var objUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                            var strData = ConfigurationIniFile.GetInstance.Read("update_group_details", objUserName);

                            GroupListOperations.GetInstance.UpdateGroupDetails(strData, true);

                        }
                        catch (ThreadAbortException abortEx)
                        {
                            groupUpdateEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForGroupUpdateEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while GroupUpdateEvent event (" + errorCnt.ToString() + ") at WaitForGroupUpdateEvent: " + ex.Message);
                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles EVENT_FILE_VAULT_ERROR_FROM_SERVICE by logging the fileVaultError entry for the
        /// current user name and passing it to ShowFileVaultErrorWindow on a new thread. The
        /// listener goes back to waiting without waiting for that call to return.
        /// </summary>
        private void WaitForMACFileVaultErrorEvent()
        {
            int errorCnt = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle macFileVaultEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FILE_VAULT_ERROR_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("MACFileVaultErrorEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_FILE_VAULT_ERROR_FROM_SERVICE);
                            macFileVaultEvent.WaitOne();
                            Log.WriteLogFile("MACFileVaultErrorEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_FILE_VAULT_ERROR_FROM_SERVICE);
                            macFileVaultEvent.Reset();

                            var objUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                            var fileVaultErrorResponse = ConfigurationIniFile.GetInstance.Read("fileVaultError", objUserName);

                            Log.WriteLogFile("WaitForMACFilevaultErrorEvent - FileVaultErrorResponse [" + fileVaultErrorResponse + "]");
                            try
                            {
                                // The lambda captures a variable declared inside this pass, so
                                // each thread sees the response read for its own signal even if
                                // another signal arrives meanwhile. A new thread is started for
                                // every signal, and nothing here limits how many run at once.
                                System.Threading.Thread thrShowFileVaultMsg = new System.Threading.Thread(() => { ShowFileVaultErrorWindow(fileVaultErrorResponse); });
                                // WPF windows must be created on a single-threaded apartment
                                // thread, and the apartment state can only be set before Start.
                                thrShowFileVaultMsg.SetApartmentState(System.Threading.ApartmentState.STA);
                                thrShowFileVaultMsg.Start();
                            }
                            catch (Exception) { }
                        }
                        catch (ThreadAbortException abortEx)
                        {
                            macFileVaultEvent.Close();
                            macFileVaultEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at MACFileVaultErrorEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while creating event (" + errorCnt.ToString() + ") at MACFileVaultErrorEvent: " + ex.ToString());

                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes "1" to the AWL entry for the current user name when the service raises
        /// EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE. WaitForDisableWindowsLoginEvent writes "0" to
        /// the same entry, so whichever listener handles its signal last decides the stored value.
        /// </summary>
        private void WaitForEnableWindowsLoginEvent()
        {
            int errorCnt = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle enableAllowWinLoginEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("EnableWindowsLoginErrorEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE);
                            enableAllowWinLoginEvent.WaitOne();
                            Log.WriteLogFile("EnableWindowsLoginErrorEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE);
                            enableAllowWinLoginEvent.Reset();

                            var objUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                            ConfigurationIniFile.GetInstance.Write(objUserName, "1", "AWL");
                        }
                        catch (ThreadAbortException abortEx)
                        {
                            enableAllowWinLoginEvent.Close();
                            enableAllowWinLoginEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at EnableWindowsLoginErrorEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while creating event (" + errorCnt.ToString() + ") at EnableWindowsLoginErrorEvent: " + ex.ToString());

                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of the listener above: on EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE it writes
        /// "0" to the same AWL entry. It uses the same wait, reset and five-failure retry pattern.
        /// </summary>
        private void WaitForDisableWindowsLoginEvent()
        {
            int errorCnt = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle disableAllowWinLoginEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("DisableWindowsLoginErrorEvent: Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE);
                            disableAllowWinLoginEvent.WaitOne();
                            Log.WriteLogFile("DisableWindowsLoginErrorEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE);
                            disableAllowWinLoginEvent.Reset();

                            var objUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                            ConfigurationIniFile.GetInstance.Write(objUserName, "0", "AWL");
                        }
                        catch (ThreadAbortException abortEx)
                        {
                            disableAllowWinLoginEvent.Close();
                            disableAllowWinLoginEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at DisableWindowsLoginErrorEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while creating event (" + errorCnt.ToString() + ") at DisableWindowsLoginErrorEvent: " + ex.ToString());

                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles EVENT_WEB_COMPUTER_SETTINGS_CHANGED_FROM_SERVICE by reading the
        /// UserComputerSetting entry for the current user name and passing it to
        /// ApplyUserComputerSettings.
        /// </summary>
        private void AwaitUserComputerSettingChangedEventFromService()
        {
            int errorCnt = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle userComputerSettingsEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WEB_COMPUTER_SETTINGS_CHANGED_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Await User ComputerSetting Changed Event Service Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_WEB_COMPUTER_SETTINGS_CHANGED_FROM_SERVICE);
                            userComputerSettingsEvent.WaitOne();
                            Log.WriteLogFile("Await User ComputerSetting Changed Event Service Received : " + PredefinedGlobalEvents.GetInstance.EVENT_WEB_COMPUTER_SETTINGS_CHANGED_FROM_SERVICE);
                            userComputerSettingsEvent.Reset();

                            // The two-second pause comes after the reset, so a signal arriving
                            // during it stays set and triggers another read straight afterwards.
                            // The entry is read only once the pause ends.
                            Thread.Sleep(2000);

                            var objUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                            var strData = ConfigurationIniFile.GetInstance.Read("UserComputerSetting", objUserName);
                            ApplyUserComputerSettings(strData);

                        }
                        catch (ThreadAbortException abortEx)
                        {
                            userComputerSettingsEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ at Await User ComputerSetting Changed From Service: [" + ex.ToString() + "]");
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while Await User ComputerSetting Changed Service event (" + errorCnt.ToString() + ") at AwaitUserComputerSettingChangedEventFromService: [" + ex.ToString() + "]");
                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Listens for EVENT_ACCOUNT_UPGRADED_FROM_SERVICE. On each signal it logs the UpgradeJason
        /// entry and starts GetUserInformation in the GetUserTypeThread slot. The entry is only
        /// logged, and GetUserInformation is started with no arguments.
        /// </summary>
        public void AwaitForAccountUpgradeEventFromService()
        {
            int errorCnt = 0;

            do
            {
                try
                {
                    // Opened again on each outer pass, which also happens after a handling failure
                    // in the inner catch.
                    EventWaitHandle upgradedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADED_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Account Upgrade event from service Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADED_FROM_SERVICE);
                            upgradedEvent.WaitOne();
                            Log.WriteLogFile("Account Upgrade event from service Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADED_FROM_SERVICE);
                            upgradedEvent.Reset();

                            var objUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                            var strData = ConfigurationIniFile.GetInstance.Read("UpgradeJason", objUserName);
                            Log.WriteLogFile("^^^^^upgrade - received [" + strData + "]");

                            // The slot is passed by ref, so CreateThread can replace the thread
                            // held in GetUserTypeThread.
                            ThreadFunctions.CreateThread(new Action(GetInstance.GetUserInformation), ref GetInstance.objListOfThreads.GetUserTypeThread);

                        }
                        catch (ThreadAbortException abortEx)
                        {
                            upgradedEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Unlike most listeners above, a handling failure leaves the inner
                            // loop. The outer loop then opens the named event again with no pause,
                            // and this path does not count towards the five-failure limit.
                            Log.WriteLogFile("E @ AFAU [" + ex.ToString() + "]");
                            break;
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    Log.WriteLogFile("AFAU Thread aborted");
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while creating end session event (" + errorCnt.ToString() + ") at UpgaredInfo_ReceiveEvent: [" + ex.ToString() + "]");
                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            } while (true);

        }

        /// <summary>
        /// Handles EVENT_ACCOUNT_STATUS_CHANGE_FROM_SERVICE by reading the UpdateAccountStatusJason
        /// entry for the current user name, logging it, and passing it to
        /// ProcessUpdateAccountStatus.
        /// </summary>
        private void AwaitForAccountStatusChangeEvent()
        {
            int errorCnt = 0;

            do
            {
                try
                {
                    EventWaitHandle accountStatusEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_STATUS_CHANGE_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Await For Account Status Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_STATUS_CHANGE_FROM_SERVICE);
                            accountStatusEvent.WaitOne();
                            Log.WriteLogFile("Await For Account Status Event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_STATUS_CHANGE_FROM_SERVICE);
                            accountStatusEvent.Reset();

                            var objUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                            var upgradeResponse = ConfigurationIniFile.GetInstance.Read("UpdateAccountStatusJason", objUserName);
                            Log.WriteLogFile("Account Upgrade Message [" + upgradeResponse + "]");
                            ProcessUpdateAccountStatus(upgradeResponse);

                        }
                        catch (ThreadAbortException abortEx)
                        {
                            accountStatusEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ Await For Account Status Change Event: [" + ex.ToString() + "]");
                            // A handling failure closes this handle and breaks out. The outer loop
                            // reopens the event straight away, and this path does not count
                            // towards the five-failure limit.
                            accountStatusEvent.Close();
                            break;
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("E @ (" + errorCnt.ToString() + ") at Await For Account Status Change Event: [" + ex.ToString() + "]");
                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            } while (true);
        }

        /// <summary>
        /// Passes cloud backup details to HandleBRIVEDOR360Notification on
        /// EVENT_CLOUD_BACKUP_DETAILS_FROM_SERVICE. Here the user name is read with "RegSettings"
        /// rather than the "DesktopIconClick" used by the other listeners. That user name then
        /// selects where cloud_backup_details is read.
        /// </summary>
        private void AwaitForBackupActivateEvent()
        {
            int errorCnt = 0;

            do
            {
                try
                {
                    EventWaitHandle cloudBackUpDetailsEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CLOUD_BACKUP_DETAILS_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Wait For BackupActivate Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CLOUD_BACKUP_DETAILS_FROM_SERVICE);
                            cloudBackUpDetailsEvent.WaitOne();
                            Log.WriteLogFile("Wait For BackupActivate Waiting Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CLOUD_BACKUP_DETAILS_FROM_SERVICE);
                            cloudBackUpDetailsEvent.Reset();

                            var objUserName = ConfigurationIniFile.GetInstance.Read("Username", "RegSettings");

                            var strData = ConfigurationIniFile.GetInstance.Read("cloud_backup_details", objUserName);
                            Log.WriteLogFile("cloud_backup_details [" + strData + "]");
                            // An empty value is logged and skipped.
                            if (!string.IsNullOrEmpty(strData))
                            {
                                HandleBRIVEDOR360Notification(strData);
                            }
                            else
                            {
                                Log.WriteLogFile("Received empty cloud_backup_details string from service");

                            }
                        }
                        catch (ThreadAbortException abortEx)
                        {
                            cloudBackUpDetailsEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            // The handle is closed before logging, and the outer loop then reopens
                            // the event at once; such failures are not counted.
                            cloudBackUpDetailsEvent.Close();
                            Log.WriteLogFile("Exception at AwaitForBackupActivateEvent: [" + ex.ToString() + "]");
                            break;
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while AwaitForBackupActivateEvent event (" + errorCnt.ToString() + ") at AwaitForBackupActivateEvent: " + ex.ToString());
                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            } while (true);

        }

        /// <summary>
        /// Reports a computer removal to analytics when EVENT_HOST_REMOVED_ANALYTICS_FROM_SERVICE
        /// is raised. The details come from AnalyticsData.strRemovedHostDetails. That value may
        /// still be empty when the signal arrives, so it is polled for a few seconds before giving
        /// up.
        /// </summary>
        public void AwaitHostRemoveEventFromService()
        {
            int errorCnt = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle hostRemoveAnalyticsEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_HOST_REMOVED_ANALYTICS_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("AwaitHostRemoveEventFromService Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_HOST_REMOVED_ANALYTICS_FROM_SERVICE);
                            hostRemoveAnalyticsEvent.WaitOne();
                            Log.WriteLogFile("AwaitHostRemoveEventFromService Received : " + PredefinedGlobalEvents.GetInstance.EVENT_HOST_REMOVED_ANALYTICS_FROM_SERVICE);
                            hostRemoveAnalyticsEvent.Reset();

                            // Makes four checks spread over about three seconds. With repeat at 0,
                            // 1 and 2, an empty value leads to a one-second sleep; at 3, the
                            // fourth empty check logs and stops.
                            int repeat = 0;
                            while (true)
                            {
                                // A non-empty value ends polling whether or not it yields any
                                // hosts.
                                if (!string.IsNullOrEmpty(AnalyticsData.GetInstance.strRemovedHostDetails))
                                {
                                    MachineRemoved message = JsonConvert.DeserializeObject<MachineRemoved>(AnalyticsData.GetInstance.strRemovedHostDetails);
                                    // Only the first host_details entry is reported, and only its
                                    // viewer_type varies; the other analytics values are fixed. A
                                    // null or empty list skips the report.
                                    if (message != null && message.host_details != null && message.host_details.Count > 0)
                                    {
                                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.remove_computer, extDestComputerGUID: null,
                                            hostViewType: "0", osType: "1", eventStatus: "Success",
                                            sourcecomputer_version: "", destcomputer_version: "", viewerType: message.host_details[0].viewer_type);
                                    }

                                    // The value is not cleared here, so a later signal finds the
                                    // same text unless something else replaces it.
                                    break;
                                }
                                else if (repeat == 3)
                                {
                                    Log.WriteLogFile("Machine removed string is null from broker, so ignoring analytics data");
                                    break;
                                }

                                repeat++;
                                Thread.Sleep(1000);
                            }
                        }
                        catch (ThreadAbortException abortEx)
                        {
                            hostRemoveAnalyticsEvent.Close();
                            hostRemoveAnalyticsEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at AwaitHostRemoveEventFromService: [" + ex.ToString() + "]");
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while AwaitHostRemoveEventFromService  (" + errorCnt.ToString() + ") at AwaitHostRemoveEventFromService: " + ex.ToString());

                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// On EVENT_HOST_AUTH_KILL, ends the ViewerHostKeyPopup process and writes "0" for
        /// AuthenticateHost with "UserAccess". The process name is the popup's exe name without its
        /// extension, which is the form Process.GetProcessesByName expects.
        /// </summary>
        private void WaitForRPCHostAuthEndEvent()
        {
            int errorCnt = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle rpchostAuthKillEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_HOST_AUTH_KILL);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Waiting For RPCHostAuthEnd Event : " + PredefinedGlobalEvents.GetInstance.EVENT_HOST_AUTH_KILL);
                            rpchostAuthKillEvent.WaitOne();
                            Log.WriteLogFile("Received For RPCHostAuthEnd Event : " + PredefinedGlobalEvents.GetInstance.EVENT_HOST_AUTH_KILL);
                            rpchostAuthKillEvent.Reset();
                            //This means stop waiting popup...

                            Process[] remoteHostAuthWindowProcesses = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.ViewerHostKeyPopup)));
                            // The break ends the loop after its first pass, so at most one
                            // matching process is killed even if several are running. When none is
                            // running, only the ini write happens.
                            for (int i = 0; i < remoteHostAuthWindowProcesses.Length; i++)
                            {
                                remoteHostAuthWindowProcesses[i].Kill();
                                Log.WriteLogFile("ViewerHostKeyPopup terminated forcefully");
                                break;
                            }

                            // If Kill throws, the catch below logs it and this write is skipped
                            // for that signal.
                            ConfigurationIniFile.GetInstance.Write("AuthenticateHost", "0", "UserAccess");
                        }
                        catch (ThreadAbortException abortEx)
                        {
                            rpchostAuthKillEvent.Close();
                            rpchostAuthKillEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForRPCHostAuthEndEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while WaitForRPCHostAuthEndEvent  (" + errorCnt.ToString() + ") at WaitForRPCHostAuthEndEvent: " + ex.Message);

                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the ViewerHostKeyPopup program from the application folder with the argument "11"
        /// when EVENT_HOST_AUTH_START is raised. Launch failures are logged and waiting resumes.
        /// Nothing here tracks the started process after its id is logged.
        /// </summary>
        private void WaitForRPCHostAuthStartEvent()
        {
            int errorCnt = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle rpchostAuthStartEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_HOST_AUTH_START);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Waiting For RPCHostAuthStart Event : " + PredefinedGlobalEvents.GetInstance.EVENT_HOST_AUTH_START);
                            rpchostAuthStartEvent.WaitOne();
                            Log.WriteLogFile("Received For RPCHostAuthStart Event : " + PredefinedGlobalEvents.GetInstance.EVENT_HOST_AUTH_START);
                            rpchostAuthStartEvent.Reset();

                            // string.Copy returns a new string with the same content, "11"; what
                            // the argument means is up to the launched program.
                            string argumentToLaunch = string.Copy("11");

                            var exeName = SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.ViewerHostKeyPopup);
                            var filePath = GetApplicationPath() + exeName;
                            Log.WriteLogFile("ViewerKeypopup exe path= " + filePath);

                            var process = Process.Start(new ProcessStartInfo(filePath, argumentToLaunch));
                            Log.WriteLogFile("ViewerKeypopup exe launched with 11, and process id [" + process.Id.ToString() + "]");
                        }
                        catch (ThreadAbortException abortEx)
                        {
                            rpchostAuthStartEvent.Close();
                            rpchostAuthStartEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForRPCHostAuthStartEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException abortEx)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    errorCnt++;
                    Log.WriteLogFile("Exception while RPCHostAuthStartEvent  (" + errorCnt.ToString() + ") at WaitForRPCHostAuthStartEvent: " + ex.Message);

                    if (errorCnt < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }


        #endregion

        #region Group Operation
        /// <summary>
        /// Built on first read and cached in hostOperationCmd, so bindings get the same command
        /// instance every time. The command parameter goes straight to
        /// HostContextMenuOperationCommand.
        /// </summary>
        public RelayCommand HostOperationCommand
        {
            get
            {
                return (hostOperationCmd = hostOperationCmd ?? new RelayCommand((param) => HostContextMenuOperationCommand(param)));
            }
        }
        /// <summary>
        /// Same caching for group actions; the parameter reaches GroupContextMenuOperationCommand,
        /// which expects a ContextMenuGroupOperation value.
        /// </summary>
        public RelayCommand GroupOperationCommand
        {
            get
            {
                return (groupOperationCmd = groupOperationCmd ?? new RelayCommand((param) => GroupContextMenuOperationCommand(param)));
            }
        }

        /// <summary>
        /// Opens the group operation dialog for the chosen action. Rename and delete fill it with
        /// the selected group's name, which is empty unless exactly one group is selected; create
        /// needs no prefill. Any other value is only logged, but the dialog is still shown. A
        /// parameter that is not a ContextMenuGroupOperation, null included, fails the cast, which
        /// is logged, and no dialog appears.
        /// </summary>
        public void GroupContextMenuOperationCommand(object actionType)
        {
            try
            {
                ContextMenuGroupOperation groupOperation = (ContextMenuGroupOperation)actionType;
                Log.WriteLogFile("%%%% User initiated " + groupOperation.ToString() + " Group Operation");

                GroupOperations _groupOperationWindow = new GroupOperations(groupOperation);
                // The owner comes from GetCurrentParrentWindow and is set before the dialog is
                // shown.
                _groupOperationWindow.Owner = GetCurrentParrentWindow();
                switch (groupOperation)
                {
                    case ContextMenuGroupOperation.RenameGroup:
                        var groupName = GetSelectedGroupName();
                        _groupOperationWindow.UpdateRenameGroupDetails(groupName);
                        break;
                    case ContextMenuGroupOperation.DeleteGroup:
                        var groupToRemove = GetSelectedGroupName();
                        _groupOperationWindow.UpdateDeleteGroupDetails(groupToRemove);
                        break;
                    case ContextMenuGroupOperation.CreateGroup:
                        break;
                    default:
                        Log.WriteLogFile("None of group selected");
                        break;
                }


                // The main window is brought forward before ShowDialogExtention is called on the
                // dialog.
                RemotePCMainUI.GetInstance.Activate();
                _groupOperationWindow.ShowDialogExtention();

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ContextMenuGroupOperationClick : " + ex.ToString());
            }
        }
        /// <summary>
        /// Returns the selected item's CurrentGroupName only when exactly one item is selected and
        /// it is a group. In every other case it returns an empty string and logs why.
        /// </summary>
        private string GetSelectedGroupName()
        {
            var selectedGroup = string.Empty;
            if (GetSelectedItemsCount() == 1)
            {
                var selectedModel = GetFirstSelectedItem();
                if (selectedModel.IsGroup)
                {
                    selectedGroup = selectedModel.CurrentGroupName;
                    Log.WriteLogFile("Selected group name [" + selectedGroup + "]");
                }
                else
                {
                    Log.WriteLogFile("Selected Item is not a group [" + selectedModel.HostName + "]");
                }
            }
            else
            {
                // The test is for a count other than one, so this message is also written when
                // nothing is selected.
                Log.WriteLogFile("Selected more than one group");
            }

            return selectedGroup;
        }
        #endregion
    }


}
