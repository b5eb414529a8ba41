/*
 * Applies remote policy settings that another process announces through named Global events, and
 * also works out the Windows version and drives the window's show/hide bindings. Each watcher loop
 * blocks on its event, rereads RPCSettings.ini until the JSON payload shows up, deserializes it
 * and checks whether this machine's stored ID is listed. It then either writes the settings
 * through SavePolicySettings or blanks the same keys. Either way it stores flag12 values, sets
 * Global\RPCUpdateDeployPackageEvent and starts an STA thread that calls
 * CodecJson.Instance.UpdateComputerSettings. The per-user keys go into the INI section named by
 * the "Username" key of "DesktopIconClick", and tray icon changes are sent to the UI thread
 * through Dispatcher.Invoke. The visibility properties read the "CompactView" section each time
 * they are set to Visible, to choose between the normal and the compact control.
 */
using Microsoft.Win32;
using System;
using GalviRio;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Xml.Serialization;
using MouseButtons = System.Windows.Forms.MouseButtons;

namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Copies the five strings into a Flag12JsonClass and serializes it with Newtonsoft.Json.
        /// Any exception is logged with the E@CGF12 tag and the method returns String.Empty, so
        /// callers must accept an empty string as the failure result.
        /// </summary>
        public String CreateAndGetFlag12Json(String bhs_deployement, String rs_deployement, String ft_deployement, String ls_deployement, String bri_deployement)
        {
            // Starts empty so that a failed serialization returns an empty string, not null.
            String strFlag12JsonString = String.Empty;
            try
            {
                Flag12JsonClass flagJson = new Flag12JsonClass();
                flagJson.bhs = bhs_deployement;
                flagJson.rs = rs_deployement;
                flagJson.ft = ft_deployement;
                flagJson.ls = ls_deployement;
                flagJson.bri = bri_deployement;

                // The JSON property names come from Flag12JsonClass, so renaming its members
                // changes the output that gets logged and returned.
                strFlag12JsonString = Newtonsoft.Json.JsonConvert.SerializeObject(flagJson);

                // Logs the whole serialized payload, which helps when matching it against what the
                // deployment side receives.
                RPCSuiteLog.WriteLogFile("Flag12 JsonString after serialize [" + strFlag12JsonString + "]");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E@CGF12 [" + ex.ToString() + "]");
            }
            return strFlag12JsonString;
        }
        /// <summary>
        /// Writes one policy into the current user's section of the INI through the ini field,
        /// adjusts the tray icon, records flag12 data, signals RPCUpdateDeployPackageEvent and
        /// hands the values to UpdateComputerSettings on a new thread. It is called from the event
        /// watcher loops, which run off the UI thread. For that reason every notifyIcon change
        /// below goes through Dispatcher.Invoke.
        /// </summary>
        private void SavePolicySettings(
    bool blank_host_screen_insession,
    bool idle_timeout_status,
    int idle_timeout_minutes,
    bool remote_sound,
    bool hide_tray,
    bool file_transfer,
    bool lock_host_scrren_onsession_end,
    bool block_remote_input,
    string strPolicy_id,
    String deployement_id
    )
        {
            // Every Write in this method uses this user name as the INI section, so policy values
            // are stored per user.
            string uname = ini.Read("Username", "DesktopIconClick");
            if (blank_host_screen_insession)
            {
                // A driver install is requested only when InstallDisplayDriver in "General
                // Settings" is "0" or empty. Any other stored value, for example "1", skips the
                // signal, but the two bhs keys below are still written.
                string str_deployInsessionInstall = ini.Read("InstallDisplayDriver", "General Settings");
                if (str_deployInsessionInstall == "0" || string.IsNullOrEmpty(str_deployInsessionInstall))
                {
                    // The App flag is set before the event is signalled, so it is already true by
                    // the time the waiting side can react.
                    App.bBHSDriverInstallFromDeployementID = true;
                    // A named EventWaitHandle opens the existing kernel event when one already
                    // exists. The Global\ prefix places it in the namespace shared by all
                    // sessions, so a process in another session waiting on the same name is woken
                    // by Set.
                    EventWaitHandle evntInstllBlankHostDrivr2 = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCBlankHostScreenInstall");
                    evntInstllBlankHostDrivr2.Set();
                    RPCSuiteLog.WriteLogFile("RPCBlankHostScreenInstall event set to service to install bhs driver");
                }
                // Both bhs keys are set to the same value. The unassign and delete paths blank
                // both of them together.
                ini.Write("bhs_deploy_insession", "1", uname);
                ini.Write("bhs_deployment", "1", uname); //Blank host screen
            }
            else
            {
                ini.Write("bhs_deploy_insession", "0", uname);
                ini.Write("bhs_deployment", "0", uname); //Blank host screen
            }

            // The minutes are written in both branches, so a disabled timeout still keeps the
            // policy's number. For example, false with 15 stores "0" and "15".
            if (idle_timeout_status)
            {
                ini.Write("Idle_timeout_status", "1", uname);
                ini.Write("idle_timeout_minutes", idle_timeout_minutes.ToString(), uname);
            }
            else
            {
                ini.Write("Idle_timeout_status", "0", uname);
                ini.Write("idle_timeout_minutes", idle_timeout_minutes.ToString(), uname);
            }

            // Remote sound is stored as "1" or "0" under rs_deployment.
            if (remote_sound)
                ini.Write("rs_deployment", "1", uname); //Remote Sound
            else
                ini.Write("rs_deployment", "0", uname);

            //Hide Tray
            if (hide_tray)
            {
                // Hiding the tray stores "1". The not-hidden branch stores an empty string, not
                // "0", so readers must treat "" as not hidden.
                RPCSuiteLog.WriteLogFile("hide tray is true from policy, so hiding the tray");
                ini.Write("hideTray", "1", uname);
                // Inside this branch hide_tray is true, so bool.ToString() gives "True" and both
                // string checks pass. The icon is always collapsed here.
                if (!String.IsNullOrEmpty(hide_tray.ToString()))
                {
                    if (hide_tray.ToString().ToLower() == "true")
                    {
                        // Dispatcher.Invoke blocks this worker thread until the UI thread has run
                        // the lambda, so the icon is collapsed before the INI work below
                        // continues.
                        if (notifyIcon != null)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                notifyIcon.Visibility = System.Windows.Visibility.Collapsed;
                            });
                        }
                        else
                        {
                            // When no icon exists yet, it is created and collapsed in one
                            // UI-thread call, so it is never left visible. An exception from that
                            // call is caught and not logged, and execution continues with the
                            // file_transfer key.
                            RPCSuiteLog.WriteLogFile("Notification icon null 1, so creating notification icon");
                            try
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    LaunchNotifyIconForTray(this);
                                    notifyIcon.Visibility = System.Windows.Visibility.Collapsed;
                                });
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                    // This log line is written only on the hide path.
                    RPCSuiteLog.WriteLogFile("Hide tray received from policy computer settings");
                }
            }
            else
            {
                // The hideTray key is cleared and the icon shown. As on the hide path, a missing
                // icon is created first inside one Dispatcher call.
                ini.Write("hideTray", "", uname);
                if (notifyIcon != null)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        notifyIcon.Visibility = System.Windows.Visibility.Visible;
                    });
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Notification icon null 2, so creating notification icon");
                    try
                    {
                        // Creation and making the icon visible share one Invoke, so the new icon's
                        // visibility is set on the UI thread right after LaunchNotifyIconForTray
                        // returns.
                        this.Dispatcher.Invoke(() =>
                        {
                            LaunchNotifyIconForTray(this);
                            notifyIcon.Visibility = System.Windows.Visibility.Visible;
                        });
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }

            // File transfer is stored as "0" when off and "1" when on.
            if (!file_transfer)
            {
                ini.Write("file_transfer", "0", uname);
            }
            else
            {
                ini.Write("file_transfer", "1", uname);
            }


            // Lock-on-session-end is stored as "1" or "0" under lock_on_session_end.
            if (lock_host_scrren_onsession_end)
                ini.Write("lock_on_session_end", "1", uname); //Lock HOST Screen on session end
            else
                ini.Write("lock_on_session_end", "0", uname);

            // Block remote input is stored as "1" or "0" under block_remote_input.
            if (block_remote_input)
                ini.Write("block_remote_input", "1", uname); //Block Remote Input
            else
                ini.Write("block_remote_input", "0", uname);

            //Flag12 settings
            ini.Write("flag12_set ", "1", uname);
            // This apply path passes false. The delete handler and RemovePolicySettings pass true.
            string flag12_jsonValue = FetchFlag12JsonValue(false);
            // The key name includes a trailing space, and the unassign and delete paths write
            // under the same spaced names.
            ini.Write("flag12_value ", flag12_jsonValue, uname);
            // The event is set only after every INI write above, so a process woken by it reads
            // the updated values. If opening or setting the event fails, the error is logged and
            // the settings thread below still starts.
            try
            {
                EventWaitHandle evnt = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCUpdateDeployPackageEvent");
                evnt.Set();
                RPCSuiteLog.WriteLogFile("RPCUpdateDeployPackageEvent  @ SPC ");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ Setting RPCUpdateDeployPackageEvent [" + ex.ToString() + "]");
            }

            //Update Computer Idle Settings
            Thread thread = new Thread(() => CodecJson.Instance.UpdateComputerSettings(blank_host_screen_insession, remote_sound, idle_timeout_status, idle_timeout_minutes, lock_host_scrren_onsession_end, block_remote_input, file_transfer, strPolicy_id, ""));
            // The apartment state has to be set before Start, because it cannot be changed once
            // the thread is running. The lambda passes the parameters in a fixed order: blank
            // screen, sound, idle status, idle minutes, lock, block input, file transfer, policy
            // id and an empty string.
            thread.SetApartmentState(ApartmentState.STA);
            // The thread is started and not joined, so this method returns while
            // UpdateComputerSettings may still be running.
            thread.Start();
        }
        /// <summary>
        /// Runs as a long-lived loop that handles "computer assignment" policy updates. The inner
        /// loop handles one event per pass and logs any ordinary exception before waiting again.
        /// The outer loop mostly sees failures to open the event; it sleeps one second and retries.
        /// count is never reset, so after the fifth such failure in the thread's lifetime the
        /// method returns.
        /// </summary>
        private void WaitForUpdatePolicySettingComputerEvent()
        {
            int count = 0;
            while (true)
            {
                try
                {
                    // initialState false only applies when this call creates the event. If the
                    // event already exists and is signalled, the first WaitOne returns at once.
                    EventWaitHandle evnt = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCPolicySettingComputer");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingComputerEvent: Waiting");
                            // Waits with no timeout. Only a Set on the event or a thread abort
                            // ends the wait.
                            evnt.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingComputerEvent Received");
                            // The event is manual-reset, so it stays signalled until it is reset
                            // here. Without this Reset, the next WaitOne would return immediately
                            // and the same payload would be processed again and again.
                            evnt.Reset();
                            // A new IniFile is made for each event, so values written by the other
                            // process since the last event are read fresh.
                            IniFile initmp = new IniFile("RPCSettings.ini");
                            int icntr1 = 0;
                            string uname = null;
                            string tempProp = null;
                            // Polls until the PolicySettingComputer value is non-empty, rereading
                            // the user name each time. For example, with four empty reads icntr1
                            // goes 0, 1, 2, 3, and the fourth read logs and breaks after four
                            // one-second sleeps, leaving tempProp empty.
                            while (true)
                            {
                                uname = initmp.Read("Username", "DesktopIconClick");
                                tempProp = initmp.Read("PolicySettingComputer", uname);

                                if (!String.IsNullOrEmpty(tempProp))
                                    break;
                                else
                                {
                                    Thread.Sleep(1000);
                                    if (icntr1 < 3)
                                        icntr1++;
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingComputerEvent - PolicySettingComputer value null from service");
                                        break;
                                    }
                                }
                            }
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingComputerEvent - PolicySettingComputer [" + tempProp + "]");

                            // An empty string makes Newtonsoft return null, so nothing is applied.
                            // A null payload throws instead, and the inner catch logs it.
                            UPDATEPOLICYSETTINGCOMPUTERS policySettingsComputerUpdate = Newtonsoft.Json.JsonConvert.DeserializeObject<UPDATEPOLICYSETTINGCOMPUTERS>(tempProp);
                            if (policySettingsComputerUpdate != null)
                            {
                                // If either list is missing from the JSON, the FirstOrDefault
                                // calls below throw ArgumentNullException. The inner catch logs it
                                // and this event's payload is dropped.
                                List<string> assignedMacIds = policySettingsComputerUpdate.assigned_computers;
                                List<string> unassignedMacIds = policySettingsComputerUpdate.unassigned_computers;
                                // The machine identity compared against the lists is the "ID" key
                                // of "General Settings".
                                string SystemMACID = initmp.Read("ID", "General Settings");

                                if (String.IsNullOrEmpty(SystemMACID))
                                {
                                    // When the stored ID is empty, the value comes from
                                    // SetupProductTypeMapping.GetMACAddress, which is given the
                                    // same stored key after Trim.
                                    SystemMACID = SetupProductTypeMapping.GetMACAddress(initmp.Read("ID", "General Settings").Trim());
                                }

                                string isAssignedComputer = string.Empty;
                                string isUnAssignedComputer = string.Empty;

                                // Membership uses exact, case-sensitive string equality. "ABC" in
                                // the list does not match a stored "abc". FirstOrDefault returns
                                // null on no match, which the IsNullOrEmpty tests treat as absent.
                                isAssignedComputer = assignedMacIds.FirstOrDefault(s => s == SystemMACID);
                                isUnAssignedComputer = unassignedMacIds.FirstOrDefault(s => s == SystemMACID);

                                // The assigned and unassigned checks are independent. An ID
                                // present in both lists first gets the policy applied and then has
                                // it cleared by the block below.
                                if (!String.IsNullOrEmpty(isAssignedComputer))
                                {
                                    // The policy id is recorded even when settings is null. The
                                    // delete handler later compares against this value, so a
                                    // delete for a policy that was never recorded is ignored.
                                    initmp?.Write("policy_unique_id", policySettingsComputerUpdate.policy_id, uname);
                                    // SavePolicySettings writes through the ini field, not initmp,
                                    // so both IniFile objects write into the same user section of
                                    // the settings file.
                                    if (policySettingsComputerUpdate.settings != null)
                                        SavePolicySettings(policySettingsComputerUpdate.settings.blank_host_screen_insession, policySettingsComputerUpdate.settings.idle_timeout_status, policySettingsComputerUpdate.settings.idle_timeout_minutes,
                                            policySettingsComputerUpdate.settings.remote_sound, policySettingsComputerUpdate.settings.hide_tray, policySettingsComputerUpdate.settings.file_transfer, policySettingsComputerUpdate.settings.lock_host_screen_onsession_end, policySettingsComputerUpdate.settings.block_remote_input, policySettingsComputerUpdate.policy_id, string.Empty);
                                }
                                // Unassigning blanks the per-user policy keys and stores an empty
                                // policy_unique_id. file_transfer alone is set to "1", not blank.
                                if (!string.IsNullOrEmpty(isUnAssignedComputer))
                                {
                                    initmp.Write("policy_unique_id", "", uname);
                                    initmp.Write("bhs_deploy_insession", "", uname);
                                    initmp.Write("bhs_deployment", "", uname);
                                    initmp.Write("Idle_timeout_status", "", uname);
                                    initmp.Write("idle_timeout_minutes", "", uname);
                                    initmp.Write("rs_deployment", "", uname);
                                    initmp.Write("hideTray", "", uname);
                                    // Unlike SavePolicySettings, this path does not create a
                                    // missing icon. It only logs.
                                    if (notifyIcon != null)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            notifyIcon.Visibility = System.Windows.Visibility.Visible;
                                        });
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("Notification icon null 3");
                                    }

                                    initmp.Write("file_transfer", "1", uname);
                                    initmp.Write("lock_on_session_end", "", uname);
                                    initmp.Write("block_remote_input", "", uname);

                                    //Flag12 settings
                                    initmp.Write("flag12_set ", "1", uname);
                                    // The unassign path passes false, as the apply path does,
                                    // while the delete path passes true.
                                    string flag12_jsonValue = FetchFlag12JsonValue(false);
                                    initmp.Write("flag12_value ", flag12_jsonValue, uname);
                                    // As in SavePolicySettings, the event is set after all key
                                    // writes so any listener sees the cleared values.
                                    try
                                    {
                                        EventWaitHandle evnt1 = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCUpdateDeployPackageEvent");
                                        evnt1.Set();
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("E @ Setting RPCUpdateDeployPackageEvent [" + ex.ToString() + "]");
                                    }

                                    // These fixed arguments follow the same positions as the call
                                    // in SavePolicySettings. They mean blank screen on, sound on,
                                    // idle timeout off with 0 minutes, lock off, block input off,
                                    // file transfer on, and an empty policy id.
                                    Thread thread = new Thread(() => CodecJson.Instance.UpdateComputerSettings(true, true, false, 0, false, false, true, "", ""));
                                    thread.SetApartmentState(ApartmentState.STA);
                                    thread.Start();
                                }
                            }
                        }
                        catch (ThreadAbortException abortException)
                        {
                            evnt.Close();
                            evnt = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Only ex.Message is logged. The loop then goes back to WaitOne on the
                            // same handle.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForUpdatePolicySettingComputerEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException thabortex)
                {
                    // An abort outside the inner loop ends the method without a retry.
                    break;
                }
                catch (Exception ex)
                {
                    // Example: if the event cannot be opened five times, count goes 1 to 4 with a
                    // continue each time. The fifth failure breaks after about five seconds of
                    // sleeps.
                    Thread.Sleep(1000);
                    count++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForUpdatePolicySettingComputerEvent  (" + count + ") at WaitForUpdatePolicySettingComputerEvent: " + ex.Message);
                    if (count < 5)
                        continue;
                    else
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same wait, reset, poll and retry shape as the computer-assignment watcher,
        /// but listens on Global\RPCPolicySetting and reads the "PolicySetting" key. It handles
        /// only the assigned list. A machine not listed keeps its current settings, and nothing is
        /// cleared.
        /// </summary>
        private void WaitForUpdatePolicySettingsEvent()
        {
            int count = 0;
            while (true)
            {
                try
                {
                    // This handle is opened once for each pass of the outer loop and reused for
                    // every event until an exception escapes the inner loop.
                    EventWaitHandle evnt = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCPolicySetting");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingEvent: Waiting");
                            evnt.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingEvent Received");
                            // The Reset right after waking lets the next WaitOne block until the
                            // service sets the event again.
                            evnt.Reset();
                            IniFile initmp = new IniFile("RPCSettings.ini");
                            int icntr1 = 0;
                            string uname = null;
                            string tempProp = null;
                            // Same polling rule: at most four reads one second apart. The log text
                            // refers to PolicySettingComputerResponse, but the key read is
                            // "PolicySetting".
                            while (true)
                            {
                                uname = initmp.Read("Username", "DesktopIconClick");
                                tempProp = initmp.Read("PolicySetting", uname);

                                if (!String.IsNullOrEmpty(tempProp))
                                    break;
                                else
                                {
                                    Thread.Sleep(1000);
                                    if (icntr1 < 3)
                                        icntr1++;
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingsEvent - PolicySettingComputerResponse value null from service");
                                        break;
                                    }
                                }
                            }

                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingsEvent - PolicySetting [" + tempProp + "]");

                            // Deserialized as UPDATEPOLICYSETTINGS. An empty payload yields null,
                            // and the whole block is skipped.
                            UPDATEPOLICYSETTINGS policySettingsComputerUpdate = Newtonsoft.Json.JsonConvert.DeserializeObject<UPDATEPOLICYSETTINGS>(tempProp);
                            if (policySettingsComputerUpdate != null)
                            {
                                // A missing assigned_computers list makes FirstOrDefault throw.
                                // That is logged by the inner catch.
                                List<string> assignedMacIds = policySettingsComputerUpdate.assigned_computers;
                                string SystemMACID = initmp.Read("ID", "General Settings");

                                if (String.IsNullOrEmpty(SystemMACID))
                                {
                                    SystemMACID = SetupProductTypeMapping.GetMACAddress(initmp.Read("ID", "General Settings").Trim());
                                }

                                string isAssignedComputer = string.Empty;

                                // The same exact, case-sensitive match on the stored machine ID as
                                // in the computer-assignment handler.
                                isAssignedComputer = assignedMacIds.FirstOrDefault(s => s == SystemMACID);

                                if (!String.IsNullOrEmpty(isAssignedComputer))
                                {
                                    // The policy id is stored first, so a later delete event can
                                    // match it even if settings is null.
                                    initmp.Write("policy_unique_id", policySettingsComputerUpdate.policy_id, uname);
                                    if (policySettingsComputerUpdate.settings != null)
                                        SavePolicySettings(policySettingsComputerUpdate.settings.blank_host_screen_insession, policySettingsComputerUpdate.settings.idle_timeout_status, policySettingsComputerUpdate.settings.idle_timeout_minutes,
                                            policySettingsComputerUpdate.settings.remote_sound, policySettingsComputerUpdate.settings.hide_tray, policySettingsComputerUpdate.settings.file_transfer, policySettingsComputerUpdate.settings.lock_host_screen_onsession_end, policySettingsComputerUpdate.settings.block_remote_input, policySettingsComputerUpdate.policy_id, string.Empty);
                                }
                            }
                        }
                        catch (ThreadAbortException abortException)
                        {
                            // Closes the handle before returning. The abort is then raised again
                            // and stops the outer loop too.
                            evnt.Close();
                            evnt = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            // An ordinary exception only costs this one event. The watcher keeps
                            // listening.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForUpdatePolicySettingEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException thabortex)
                {
                    // An abort at the outer level ends the method.
                    break;
                }
                catch (Exception ex)
                {
                    // The retry counter is shared across the thread's lifetime, so five outer
                    // failures in total end the watcher.
                    Thread.Sleep(1000);
                    count++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForUpdatePolicySettingEvent  (" + count + ") at WaitForUpdatePolicySettingEvent: " + ex.Message);
                    if (count < 5)
                        continue;
                    else
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Watches Global\RPCDeletePolicy with the same wait, reset, poll and retry structure as
        /// the other watchers. It clears this user's policy keys only when the payload names the
        /// policy that is currently recorded.
        /// </summary>
        private void WaitForDeletePolicyEvent()
        {
            int count = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle evnt = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCDeletePolicy");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForDeletePolicyEvent: Waiting");
                            // Blocks until the service sets the delete event. There is no timeout.
                            evnt.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForDeletePolicyEvent Received");
                            evnt.Reset();
                            // A fresh IniFile is created so the DeletePolicy value written by the
                            // service before setting the event is read.
                            IniFile initmp = new IniFile("RPCSettings.ini");
                            int icntr1 = 0;
                            string uname = null;
                            string tempProp = null;
                            // Polls the "DeletePolicy" key up to four times, one second apart. An
                            // empty result deserializes to null and nothing is deleted.
                            while (true)
                            {
                                uname = initmp.Read("Username", "DesktopIconClick");
                                tempProp = initmp.Read("DeletePolicy", uname);

                                if (!String.IsNullOrEmpty(tempProp))
                                    break;
                                else
                                {
                                    Thread.Sleep(1000);
                                    if (icntr1 < 3)
                                        icntr1++;
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("WaitForDeletePolicyEvent - DeletePolicy value came null from service");
                                        break;
                                    }
                                }
                            }

                            RPCSuiteLog.WriteLogFile("WaitForDeletePolicyEvent - DeletePolicy [" + tempProp + "]");

                            // Deserialized as DELETEPOLICYSETTINGS. Only its type and policy_id
                            // fields are used below.
                            DELETEPOLICYSETTINGS deletePolicySettings = Newtonsoft.Json.JsonConvert.DeserializeObject<DELETEPOLICYSETTINGS>(tempProp);
                            if (deletePolicySettings != null)
                            {
                                // The stored id is written by the update handlers, replaced by
                                // "nopolicy" here, and set to "" by the unassign path.
                                string strPolicyUniqueId = initmp?.Read("policy_unique_id", uname);
                                // Both conditions must hold. For example, with "p1" stored, a
                                // delete for "p2" or a payload with any other type string is
                                // ignored.
                                if (deletePolicySettings.type == "DELETE_POLICY_SETTINGS" && deletePolicySettings.policy_id == strPolicyUniqueId)
                                {
                                    // Writes the "nopolicy" marker instead of the empty string the
                                    // unassign path uses, so the two ways of losing a policy leave
                                    // different stored ids.
                                    initmp.Write("policy_unique_id", "nopolicy", uname);
                                    initmp.Write("bhs_deploy_insession", "", uname);
                                    initmp.Write("bhs_deployment", "", uname);
                                    initmp.Write("Idle_timeout_status", "", uname);
                                    initmp.Write("idle_timeout_minutes", "", uname);
                                    initmp.Write("rs_deployment", "", uname);
                                    initmp.Write("hideTray", "", uname);
                                    // The icon is shown only if it already exists. A null icon is
                                    // just logged.
                                    if (notifyIcon != null)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            notifyIcon.Visibility = System.Windows.Visibility.Visible;
                                        });
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("Notification icon null 4");
                                    }

                                    // Here file_transfer is blanked, while the unassign path and
                                    // RemovePolicySettings set it to "1".
                                    initmp.Write("file_transfer", "", uname);
                                    initmp.Write("lock_on_session_end", "", uname);
                                    initmp.Write("block_remote_input", "", uname);

                                    //Flag12 settings
                                    initmp.Write("flag12_set ", "1", uname);
                                    // The delete path passes true, as RemovePolicySettings does.
                                    string flag12_jsonValue = FetchFlag12JsonValue(true);
                                    initmp.Write("flag12_value ", flag12_jsonValue, uname);
                                    // The event is signalled after the keys are cleared. A failure
                                    // is logged and the default settings thread still starts.
                                    try
                                    {
                                        EventWaitHandle evnt1 = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCUpdateDeployPackageEvent");
                                        evnt1.Set();
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("E @ Setting RPCUpdateDeployPackageEvent [" + ex.ToString() + "]");
                                    }

                                    // The same default arguments as the unassign path: blank
                                    // screen and sound on, idle off with 0 minutes, lock and block
                                    // off, file transfer on, no policy id.
                                    Thread thread = new Thread(() => CodecJson.Instance.UpdateComputerSettings(true, true, false, 0, false, false, true, "", ""));
                                    thread.SetApartmentState(ApartmentState.STA);
                                    thread.Start();
                                }
                            }
                        }
                        catch (ThreadAbortException abortException)
                        {
                            // Closes the handle and returns. The re-raised abort then reaches the
                            // outer handler and ends the loop.
                            evnt.Close();
                            evnt = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged and the watcher waits for the next delete
                            // event.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForDeletePolicyEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException thabortex)
                {
                    // Ends the watcher when aborted outside the inner loop.
                    break;
                }
                catch (Exception ex)
                {
                    // Same rule as the other watchers: five outer failures over the thread's
                    // lifetime end it.
                    Thread.Sleep(1000);
                    count++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForDeletePolicyEvent  (" + count + ") at WaitForDeletePolicyEvent: " + ex.Message);
                    if (count < 5)
                        continue;
                    else
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Clears the current user's policy synchronously on the calling thread through the ini
        /// field, without waiting for any event. It writes the "nopolicy" marker, sets
        /// file_transfer to "1", blanks the eight keys in the list, shows the tray icon, records
        /// flag12 data and starts the default settings thread.
        /// </summary>
        private void RemovePolicySettings()
        {
            // Dispatcher.Invoke runs the lambda at once when called on the UI thread and blocks
            // until it finishes otherwise, so this works from either kind of caller. A null icon
            // is only logged.
            void ShowTrayIcon()
            {
                if (notifyIcon != null)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        notifyIcon.Visibility = System.Windows.Visibility.Visible;
                    });
                    return;
                }

                RPCSuiteLog.WriteLogFile("Notification icon null 4");
            }

            string uname = ini.Read("Username", "DesktopIconClick");
            // file_transfer is not in this list, so the "1" written just above is kept.
            String[] policyPropertyList = { "bhs_deploy_insession", "bhs_deployment", "Idle_timeout_status",
                "idle_timeout_minutes", "rs_deployment", "hideTray",
            "lock_on_session_end", "block_remote_input" };
            // The same "nopolicy" marker the delete handler writes, so a later delete event cannot
            // match a real policy id.
            ini.Write("policy_unique_id", "nopolicy", uname);
            ini.Write("file_transfer", "1", uname);

            foreach (string str in policyPropertyList)
            {
                ini.Write(str, "", uname);
            }

            // The icon is shown after the keys are cleared, matching the now empty hideTray value.
            ShowTrayIcon();

            //Flag12 settings
            ini.Write("flag12_set ", "1", uname);
            // Passes true, as the delete handler does.
            string flag12_jsonValue = FetchFlag12JsonValue(true);
            ini.Write("flag12_value ", flag12_jsonValue, uname);
            // Any process woken by the event sees the cleared values, because all writes happen
            // before Set.
            try
            {
                EventWaitHandle evnt = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCUpdateDeployPackageEvent");
                evnt.Set();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ Setting RPCUpdateDeployPackageEvent [" + ex.ToString() + "]");
            }

            // The same default argument set as the unassign and delete paths.
            Thread thread = new Thread(() => CodecJson.Instance.UpdateComputerSettings(true, true, false, 0, false, false, true, "", ""));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Sets App.IsWindows7orAbove from Environment.OSVersion. For example, 6.1 sets it to true,
        /// while 6.0 or 5.1 leaves it unchanged, because the method never writes false.
        /// </summary>
        public static void IsWindows7andAbove()
        {
            // dwOSVersionInfoSize has to be filled in before GetVersionEx, because the Win32 call
            // uses it to know which structure layout it was given.
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;

            // Optional: Best practice is to specify the version of the operating system. 
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            // A failure in the native call is only logged. The version test below still runs,
            // since it reads Environment.OSVersion.
            try
            {
                // Determine the type of server or workstation on which the application is running.
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Cannot distinguish between server and workstation");
            }

            // Major above 6, or 6 with minor above 0, counts as Windows 7 or later.
            if ((os.Version.Major > 6) || ((os.Version.Major == 6) && (os.Version.Minor > 0)))
            {
                App.IsWindows7orAbove = true;
            }
        }
        /// <summary>
        /// Sets App.IsWindows10orAbove only on success and never resets it to false.
        /// </summary>
        public static void IsWindows10andAbove()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;

            // Optional: Best practice is to specify the version of the operating system. 
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            try
            {
                // Determine the type of server or workstation on which the application is running.
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Cannot distinguish between server and workstation");
            }

            // Minor >= 0 always holds, so the test works out to major >= 10. For example, 10.0
            // sets the flag and 6.3 leaves it unchanged.
            if ((os.Version.Major > 10) || ((os.Version.Major == 10) && (os.Version.Minor >= 0)))
            {
                App.IsWindows10orAbove = true;
            }
        }
        /// <summary>
        /// Returns true only when GetOSName returns exactly "Windows 10". Major-10 systems
        /// reporting a server or domain controller product type get a Server 2016 name and return
        /// false.
        /// </summary>
        public static bool IsWindows10()
        {
            try
            {
                if (GetOSName() == "Windows 10")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // On an exception the result falls back to ProductName under the 32-bit registry
                // view of HKLM. If the key or value is missing, OpenSubKey or GetValue returns
                // null, and the exception thrown inside this catch propagates to the caller.
                RPCSuiteLog.WriteLogFile("Exception @ IsWindows10 [" + ex.ToString() + "]");
                string registryKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion";
                if (Registry.LocalMachine.OpenSubKey(registryKey).GetValue("ProductName").ToString().Contains("Windows 10"))
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Builds a display name from Environment.OSVersion, using wProductType from GetVersionEx
        /// to tell servers apart. Per the Win32 definitions, 3 means server, 2 domain controller
        /// and 1 workstation. If the native call throws, wProductType stays 0 and the workstation
        /// name is used. Any unmatched platform or version returns "UNKNOWN".
        /// </summary>
        public static String GetOSName()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;

            // Optional: Best practice is to specify the version of the operating system. 
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            // Fills osVersionInfo. Only its wProductType field is used below, to pick between
            // workstation, server and domain-controller names.
            try
            {
                // Determine the type of server or workstation on which the application is running.
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Cannot distinguish between server and workstation");
            }

            String strOSName = "UNKNOWN";
            // Only Win32Windows and Win32NT are matched. Any other platform keeps "UNKNOWN".
            switch (os.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        // The 9x family is told apart only by minor version: 0, 10 or 90. Other
                        // minors keep "UNKNOWN".
                        switch (os.Version.Minor)
                        {
                            case 0:
                                strOSName = "Windows 95";
                                break;
                            case 10:
                                if (os.Version.Revision.ToString() == "2222A")
                                    strOSName = "Windows 98 Second Edition";
                                else
                                    strOSName = "Windows 98";
                                break;
                            case 90:
                                strOSName = "Windows Me";
                                break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        // NT versions are chosen by major version first. Major values other than
                        // 3, 4, 5, 6 and 10 keep "UNKNOWN".
                        switch (os.Version.Major)
                        {
                            case 3:
                                strOSName = "Windows NT 3.51";
                                break;
                            case 4:
                                strOSName = "Windows NT 4.0";
                                break;
                            case 5:
                                // Minor 0 and 1 map directly. Only minor 2 consults wProductType,
                                // and other minors keep "UNKNOWN".
                                if (os.Version.Minor == 0)
                                    strOSName = "Windows 2000";
                                else if (os.Version.Minor == 1)
                                    strOSName = "Windows XP";
                                else if (os.Version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                            strOSName = "Windows Server 2003 (or 2003 R2)";
                                        else if (osVersionInfo.wProductType == 2)
                                            strOSName = "Windows Server 2003 (or 2003 R2) (DC)";
                                        else
                                            strOSName = "Windows XP";
                                    }
                                    catch (Exception ex)
                                    {
                                        strOSName = "Windows XP";
                                    }
                                }
                                break;
                            case 6:
                                // For major 6, minors 0 to 3 each map to a workstation and a
                                // server name. For example, 6.1 with type 1 gives "Windows 7" and
                                // with type 3 gives "Windows Server 2008 R2". A minor of 4 or more
                                // keeps "UNKNOWN".
                                if (os.Version.Minor == 0)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                            strOSName = "Windows Server 2008";
                                        else if (osVersionInfo.wProductType == 2)
                                            strOSName = "Windows Server 2008 (DC)";
                                        else
                                            strOSName = "Windows Vista";
                                    }
                                    catch (Exception ex)
                                    {
                                        strOSName = "Windows Vista";
                                    }
                                }
                                else if (os.Version.Minor == 1)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                            strOSName = "Windows Server 2008 R2";
                                        else if (osVersionInfo.wProductType == 2)
                                            strOSName = "Windows Server 2008 R2 (DC)";
                                        else
                                            strOSName = "Windows 7";
                                    }
                                    catch (Exception ex)
                                    {
                                        strOSName = "Windows 7";
                                    }
                                }
                                else if (os.Version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                            strOSName = "Windows Server 2012";
                                        else if (osVersionInfo.wProductType == 2)
                                            strOSName = "Windows Server 2012 (DC)";
                                        else
                                            strOSName = "Windows 8";
                                    }
                                    catch (Exception ex)
                                    {
                                        strOSName = "Windows 8";
                                    }
                                }
                                else if (os.Version.Minor == 3)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                            strOSName = "Windows Server 2012 R2";
                                        else if (osVersionInfo.wProductType == 2)
                                            strOSName = "Windows Server 2012 R2 (DC)";
                                        else
                                            strOSName = "Windows 8.1";
                                    }
                                    catch (Exception ex)
                                    {
                                        strOSName = "Windows 8.1";
                                    }
                                }
                                break;
                            // Every minor under major 10 is treated alike. Type 3 gives the Server
                            // 2016 name, type 2 the DC variant, and anything else, including 0
                            // after a failed call, gives "Windows 10".
                            case 10:
                                try
                                {
                                    if (osVersionInfo.wProductType == 3)
                                        strOSName = "Windows Server 2016";
                                    else if (osVersionInfo.wProductType == 2)
                                        strOSName = "Windows Server 2016 (DC)";
                                    else
                                        strOSName = "Windows 10";
                                }
                                catch (Exception ex)
                                {
                                    // Unlike the other branches, this catch logs the exception
                                    // message before falling back to "Windows 10".
                                    RPCSuiteLog.WriteLogFile("exception differentiating server from workstation: " + ex.Message);
                                    strOSName = "Windows 10";
                                }
                                break;
                        }
                        break;
                    }
            }

            return strOSName;
        }
        public bool HandleRequestToBringIntoView { get; set; }
        /// <summary>
        /// This collection is static, so every window instance reads and replaces the same
        /// selection.
        /// </summary>
        public static ObservableCollection<GroupListDataModel> SelectedNodes { get; set; }
        /// <summary>
        /// A plain wrapper with no change notification, so bindings are not told when the value
        /// changes.
        /// </summary>
        public string ExpandGroupName
        {
            get { return _expandGroupName; }
            set { _expandGroupName = value; }
        }
        /// <summary>
        /// Like ExpandGroupName, setting this raises no PropertyChanged, so bound controls do not
        /// refresh on their own.
        /// </summary>
        public string LastExpandGroupName
        {
            get { return _lastExpandGroupName; }
            set { _lastExpandGroupName = value; }
        }
        /// <summary>
        /// The setters below raise this through OnPropertyChanged with property names given as
        /// string literals, so renaming a property also needs its literal updated.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setting Visible reads "IsEnabled" from "CompactView" every time. "1" shows the compact
        /// control and collapses this one, and any other non-empty value does the reverse. An empty
        /// or missing value leaves this Visible and the compact property untouched. Setting
        /// Collapsed or Hidden collapses both, so Hidden is stored as Collapsed.
        /// </summary>
        public System.Windows.Visibility ShowUpperGrid
        {
            get
            {
                return _showUpperGrid;
            }
            set
            {
                _showUpperGrid = value;
                if (value == System.Windows.Visibility.Visible)
                {
                    {
                        // This local IniFile shadows the ini field and rereads the file on each
                        // set, so a compact-view change takes effect the next time the property is
                        // set.
                        IniFile ini = new IniFile("RPCSettings.ini");
                        string strCompactViewEnabled = ini.Read("IsEnabled", "CompactView");
                        if (!String.IsNullOrEmpty(strCompactViewEnabled))
                        {
                            if (strCompactViewEnabled == "1")
                            {
                                // Setting the compact property raises its own notification, and
                                // the second call below raises it again. The getter returns
                                // Collapsed right after a caller set Visible.
                                ShowUpperGridCompact = System.Windows.Visibility.Visible;
                                _showUpperGrid = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                ShowUpperGridCompact = System.Windows.Visibility.Collapsed;
                                _showUpperGrid = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    // Both controls are hidden together, whatever the compact setting says.
                    ShowUpperGridCompact = System.Windows.Visibility.Collapsed;
                    _showUpperGrid = System.Windows.Visibility.Collapsed;
                }
                OnPropertyChanged("ShowUpperGrid");
                OnPropertyChanged("ShowUpperGridCompact");
            }
        }
        // Property to show/hide Compact View Control
        public System.Windows.Visibility ShowUpperGridCompact
        {
            get
            {
                return _showUpperGridCompact;
            }
            set
            {
                _showUpperGridCompact = value;
                OnPropertyChanged("ShowUpperGridCompact");
            }
        }
        /// <summary>
        /// Uses the same compact-view switch as ShowUpperGrid, but for the logged-in label and its
        /// compact twin.
        /// </summary>
        public System.Windows.Visibility ShowLoggedInLabel
        {
            get
            {
                return _showLoggedInLabel;
            }
            set
            {
                _showLoggedInLabel = value;
                if (value == System.Windows.Visibility.Visible)
                {
                    {
                        // Reads the compact-view flag fresh each time the label is set to Visible.
                        IniFile ini = new IniFile("RPCSettings.ini");
                        string strCompactViewEnabled = ini.Read("IsEnabled", "CompactView");
                        if (!String.IsNullOrEmpty(strCompactViewEnabled))
                        {
                            if (strCompactViewEnabled == "1")
                            {
                                // With compact view on, the compact label is shown and the normal
                                // one collapsed, even though Visible was requested.
                                ShowLoggedInLabelCompact = System.Windows.Visibility.Visible;
                                _showLoggedInLabel = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                ShowLoggedInLabelCompact = System.Windows.Visibility.Collapsed;
                                _showLoggedInLabel = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    // Hiding the label hides both forms of it.
                    ShowLoggedInLabelCompact = System.Windows.Visibility.Collapsed;
                    _showLoggedInLabel = System.Windows.Visibility.Collapsed;
                }
                OnPropertyChanged("ShowLoggedInLabel");
                OnPropertyChanged("ShowLoggedInLabelCompact");
            }
        }
        // Property to show/hide Compact View Control
        public System.Windows.Visibility ShowLoggedInLabelCompact
        {
            get
            {
                return _showLoggedInLabelCompact;
            }
            set
            {
                _showLoggedInLabelCompact = value;
                OnPropertyChanged("ShowLoggedInLabelCompact");
            }
        }
        /// <summary>
        /// Uses the same compact-view switch again, this time for the login label. An empty
        /// CompactView value leaves the compact label as it was.
        /// </summary>
        public System.Windows.Visibility ShowLoginLabel
        {
            get
            {
                return _showLoginLabel;
            }
            set
            {
                _showLoginLabel = value;
                if (value == System.Windows.Visibility.Visible)
                {
                    {
                        // A separate IniFile is read on every Visible assignment.
                        IniFile ini = new IniFile("RPCSettings.ini");
                        string strCompactViewEnabled = ini.Read("IsEnabled", "CompactView");
                        if (!String.IsNullOrEmpty(strCompactViewEnabled))
                        {
                            if (strCompactViewEnabled == "1")
                            {
                                // Compact view "1" moves the login label to its compact form and
                                // collapses the normal one.
                                ShowLoginLabelCompact = System.Windows.Visibility.Visible;
                                _showLoginLabel = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                ShowLoginLabelCompact = System.Windows.Visibility.Collapsed;
                                _showLoginLabel = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    // Collapsed or Hidden input collapses both login labels.
                    ShowLoginLabelCompact = System.Windows.Visibility.Collapsed;
                    _showLoginLabel = System.Windows.Visibility.Collapsed;
                }
                OnPropertyChanged("ShowLoginLabel");
                OnPropertyChanged("ShowLoginLabelCompact");
            }
        }
        /// <summary>
        /// A simple notifying setter that is not tied to ShowLoginLabel.
        /// </summary>
        public System.Windows.Visibility ShowLoginLabelCompact
        {
            get
            {
                return _showLoginLabelCompact;
            }
            set
            {
                _showLoginLabelCompact = value;
                OnPropertyChanged("ShowLoginLabelCompact");
            }
        }
        /// <summary>
        /// Uses the same switch for the search control: "1" shows only the compact search, any
        /// other non-empty value only the normal one, and an empty value leaves the normal one
        /// Visible.
        /// </summary>
        public System.Windows.Visibility ShowSearch
        {
            get
            {
                return _showSearch;
            }
            set
            {
                _showSearch = value;
                if (value == System.Windows.Visibility.Visible)
                {
                    {
                        // Rereads the compact-view setting from the INI each time search is made
                        // visible.
                        IniFile ini = new IniFile("RPCSettings.ini");
                        string strCompactViewEnabled = ini.Read("IsEnabled", "CompactView");
                        if (!String.IsNullOrEmpty(strCompactViewEnabled))
                        {
                            if (strCompactViewEnabled == "1")
                            {
                                // The getter now returns Collapsed although Visible was set,
                                // because the compact search takes its place.
                                ShowSearchCompact = System.Windows.Visibility.Visible;
                                _showSearch = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                ShowSearchCompact = System.Windows.Visibility.Collapsed;
                                _showSearch = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    // Any non-Visible value hides both search controls.
                    ShowSearchCompact = System.Windows.Visibility.Collapsed;
                    _showSearch = System.Windows.Visibility.Collapsed;
                }
                OnPropertyChanged("ShowSearch");
                OnPropertyChanged("ShowSearchCompact");
            }
        }
        // Property to show/hide Compact View Control
        public System.Windows.Visibility ShowSearchCompact
        {
            get
            {
                return _showSearchCompact;
            }
            set
            {
                _showSearchCompact = value;
                OnPropertyChanged("ShowSearchCompact");
            }
        }
    }
}
