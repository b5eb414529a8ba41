/*
 * Fetches the enterprise policy for this machine, stores each setting as "1", "0" or an empty
 * value in the INI configuration section named after the current user, and signals a named system
 * event so another process can read a JSON summary of those values. Policy data arrives by three
 * routes: the web call in GetPolicyInformation, and listener loops that wake on named events and
 * read a JSON payload stored in the INI file under a fixed key. Every route ends in
 * SavePolicySettings or RemovePolicySettings. Both of those rebuild the summary through
 * GetFlag12JsonValue, which reads back the values just written, so the INI writes must come first.
 * The class is a lazily created singleton whose methods share state only through the INI file. The
 * unlock helpers at the end gate settings changes on the stored lock_settings_admin_only value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Web;
using System.Timers;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Media.Animation;


namespace GalviRio
{
    /// <summary>
    /// Holds no policy data in fields. Each method reads the current user name and values from the
    /// INI file when it runs, so calls from the listener threads and from the UI see whatever was
    /// written last.
    /// </summary>
    public class EnterPrisePolicySettings
    {
        /// <summary>
        /// Guards only the creation of the singleton instance. No other method here takes this
        /// lock, so INI reads and writes from different threads are not serialized by this class.
        /// </summary>
        private static Object _lockObject = new Object();
        /// <summary>
        /// Null until the first read of GetInstance; after that every caller gets the same object.
        /// </summary>
        private static EnterPrisePolicySettings instance = null;
        /// <summary>
        /// Used only by Get2DigitRandomNumber. It lives on the singleton, so repeated rename
        /// retries draw from one sequence instead of reseeding each time.
        /// </summary>
        private Random TwoDigitRandomNumberGen = new Random();

        /// <summary>
        /// Private, so the only way to get an instance is the GetInstance property.
        /// </summary>
        private EnterPrisePolicySettings()
        {

        }

        /// <summary>
        /// Lazy singleton accessor that uses double-checked locking.
        /// </summary>
        public static EnterPrisePolicySettings GetInstance
        {
            get
            {
                // The outer check skips taking the lock once the instance exists. The inner check
                // stops a second thread that also saw null, and then waited on the lock, from
                // creating another instance.
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new EnterPrisePolicySettings();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Cal policy information
        /// </summary>
        /// <param name="bNoSleep"></param>
        public void GetPolicyInformation(bool bNoSleep = false)
        {
            // The outer try logs any failure under "E @ GetPolicyInformation", so a caller never
            // sees an exception from this method. With bNoSleep false it blocks the calling thread
            // for at least 8 seconds, plus up to 30 seconds for the request.
            try
            {
                // When no user is logged in, or the app is viewer only, it returns before any INI
                // write, so the stored policy keys keep their previous values.
                if (RemotePCMainUI.GetInstance.IsUserLoggedIn() == false)
                {
                    return;
                }

                if (RemotePCMainUI.GetInstance.IsViewerOnly() == true)
                {
                    return;
                }

                // The default path waits 8000 ms before the request. Callers passing true skip the
                // wait and request at once.
                if (bNoSleep == false)
                {
                    //wait for sometime to get network connection
                    Thread.Sleep((8 * 1000));
                }

                // The trigger time is recorded before the request is built, so it is written even
                // when the call later fails.
                RemotePCMainUI.GetInstance.WriteCurrentTriggerTime("PolicyTriggerTime");

                // The user name read from the DesktopIconClick section is the INI section name for
                // every per-user policy key below. An empty name makes all these reads and writes
                // use an empty section name.
                string UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // The base GetPolicyInfo URL is joined directly with the machine ID from General
                // Settings, and the query string is appended at the end. For example, base
                // ".../policy/" and ID "H1" give ".../policy/H1?token=...".
                string strpolicyresult = string.Empty,
                        strHostUserAT = string.Empty,
                        strproxy_topic = string.Empty,
                        urlGetPolicyInfo = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetPolicyInfo) + ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
  
                // These three locals collect the outcome of the web call so the using block can
                // dispose the client before the result is processed.
                bool bRetVal = false;
                string strWebException = string.Empty;
                string strApiSuccess = string.Empty;

                /// <summary>
                /// Get user key from ini file
                /// </summary>
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    // A configured machine takes its token and proxy topic from the HostAT and
                    // HostPT keys in the user's own section.
                    strHostUserAT = ConfigurationIniFile.GetInstance.Read("HostAT", UserName);
                    strproxy_topic = ConfigurationIniFile.GetInstance.Read("HostPT", UserName);
                }
                else
                {
                    // Otherwise both values come from the "AT" section: the proxy topic from a key
                    // named after the user, and the token from ViewerAT.
                    strproxy_topic = ConfigurationIniFile.GetInstance.Read(UserName, "AT");
                    strHostUserAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                }

                // Both values are URL-encoded so characters such as '&', '=' or spaces cannot
                // split the query. For example, a token "a b&c" becomes "a+b%26c". The product
                // code fragment is appended as returned, without encoding.
                string PolicyParam = "token=" + HttpUtility.UrlEncode(strHostUserAT) + "&proxy_topic=" + HttpUtility.UrlEncode(strproxy_topic) + SetupProductTypeMapping.GetInstance.AppendProductCode();
                urlGetPolicyInfo = urlGetPolicyInfo + "?" + PolicyParam;

                // timeout 30 seconds
                using (WEBAPI webapi = new WEBAPI(30000))
                {
                    // A 30000 ms timeout is passed to the client, which the using statement
                    // disposes before the response is examined. Only three fields of the response
                    // are kept.
                    APIResponse ObjResponse = webapi.ExecuteGetUrl(urlGetPolicyInfo, string.Empty);
                    bRetVal = ObjResponse.IsSuccess;
                    strpolicyresult = ObjResponse.response;
                    strWebException = ObjResponse.WebExceptionResponse;
                }


                // On success with an empty body, nothing is logged or written and the existing
                // policy keys stay as they are.
                if (bRetVal)
                {
                    if (!string.IsNullOrEmpty(strpolicyresult))
                    {
                        Log.WriteLogFile("PolicyApiResult [" + strpolicyresult.ToString() + "]");
                        // A body that is not valid JSON makes this call throw. That throw is
                        // caught by the outer handler, not by the try below, so it is logged as "E
                        // @ GetPolicyInformation".
                        RootPolicy rpClass = JsonConvert.DeserializeObject<RootPolicy>(strpolicyresult);
                        // This try covers a body that deserializes to null, such as the literal
                        // null. The rpClass.message access then throws and is logged as a
                        // deserialize error.
                        try
                        {
                            // A response without a message, or without policyInfo or
                            // policySettings, simply skips the matching block, with no error.
                            if (rpClass.message != null)
                            {
                                if (rpClass.message.policyInfo != null)
                                {
                                    // Failures while writing the descriptive policy fields are
                                    // swallowed. A throw part-way leaves the earlier fields
                                    // written and still lets the settings block below run.
                                    try
                                    {
                                        //Save Policy information in ini file
                                        ConfigurationIniFile.GetInstance.Write("policy_created_date", rpClass.message.policyInfo.created_date.ToString(), UserName);
                                        ConfigurationIniFile.GetInstance.Write("policy_modified_date", rpClass.message.policyInfo.modified_date.ToString(), UserName);
                                        ConfigurationIniFile.GetInstance.Write("policy_description", rpClass.message.policyInfo.policy_description?.ToString() ?? string.Empty, UserName);
                                        ConfigurationIniFile.GetInstance.Write("policy_name", rpClass.message.policyInfo.policy_name?.ToString() ?? string.Empty, UserName);
                                        // The stored policy_unique_id decides which value encoding
                                        // GetFlag12JsonValue uses. HandlePolicyDelete also
                                        // compares against it before removing settings.
                                        ConfigurationIniFile.GetInstance.Write("policy_unique_id", rpClass.message.policyInfo.policy_unique_id.ToString(), UserName);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                // When policySettings is absent, no setting keys are changed and
                                // no summary event is raised, even though the descriptive fields
                                // above may have been updated.
                                if (rpClass.message.policySettings != null)
                                {
                                    //Save Policy settings in ini file
                                    SavePolicySettings(rpClass);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This catches a failure anywhere in SavePolicySettings as well, since
                            // that method has no try of its own.
                            Log.WriteLogFile("E @ Deserialize message [" + ex.ToString() + "]");
                        }
                    }
                }
                else
                {

                    // The failure branches split on what came back. An empty body with error text
                    // is parsed for the "not assigned" phrases, which can clear all policy keys.
                    // Both empty is only logged. A non-empty body goes to the parser with whatever
                    // error text there is.
                    if (string.IsNullOrEmpty(strpolicyresult) && !string.IsNullOrEmpty(strWebException))
                    {
                        //remove the policies from ini file
                        Log.WriteLogFile("Policy API call failed with error [" + strWebException + "]");
                        // For example, an error text containing "policy details not found" leads
                        // to RemovePolicySettings and a fresh summary event.
                        ParsePolicyWebException(strWebException);
                    }
                    else if (string.IsNullOrEmpty(strpolicyresult) && string.IsNullOrEmpty(strWebException))
                    {
                        // The error text is empty on this branch, so the brackets in the log line
                        // are empty.
                        Log.WriteLogFile("Policy API call failed with error [" + strWebException + "]");
                    }
                    else
                    {
                        // Reached when the call failed but returned a body. If the error text is
                        // empty or whitespace, ParsePolicyWebException does nothing and the
                        // failure leaves no log entry.
                        ParsePolicyWebException(strWebException);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPolicyInformation [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Parse Policy WebException
        /// </summary>
        /// <param name="strWebException"></param>
        public void ParsePolicyWebException(string strWebException)
        {
            // Any exception, including one from RemovePolicySettings, ends up in this method's own
            // log line and is not passed back to the caller.
            try
            {
                // Empty or whitespace text is ignored without logging, so the stored settings are
                // left untouched.
                if (!string.IsNullOrWhiteSpace(strWebException))
                {
                    // The match is a case-sensitive substring test, so either phrase anywhere in
                    // the text counts. For example, "Error: policy not assigned" matches, but
                    // "Policy Not Assigned" does not.
                    if (strWebException.Contains("policy not assigned") || strWebException.Contains("policy details not found"))
                    {
                        Log.WriteLogFile("Policy not assigned to this computer, so removing the policy settings from ini file");
                        // This is the only path from a web error to clearing the stored policy.
                        // Any other error text is just logged below.
                        RemovePolicySettings();
                    }
                    else
                    {
                        // The settings stay as they were, so a transient server error does not
                        // wipe a policy already applied.
                        Log.WriteLogFile("Policy API call failed with error [" + strWebException + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ParsePolicyWebException [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        ///  Save Policy Settings to ini file to maintain same settings before and after reboot
        ///  At the time of startup read settings, 
        ///      and apply the values to respective preferences. 
        /// </summary>
        /// <param name="rpClass"></param>
        private void SavePolicySettings(RootPolicy rpClass)
        {
            // The method has no try of its own, so an exception stops the remaining writes and
            // skips the summary event; callers catch and log it. Each "_manage" flag gates its
            // value key: when managed, the value is written as "1" or "0"; when not managed, the
            // value key is emptied. GetFlag12JsonValue later turns an empty value into an empty
            // field.
            string UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            //blank_host_screen settings
            if (rpClass.message.policySettings.blank_host_screen_insession_manage)
            {
                // The managed flag for the blank host screen is written first; the two deployment
                // keys below follow from the in-session value.
                ConfigurationIniFile.GetInstance.Write("blank_host_screen_insession_manage", "1", UserName);
                if (rpClass.message.policySettings.blank_host_screen_insession)
                {
                    // Both keys get the same value, but only bhs_deploy_insession is read back
                    // when the summary is built.
                    ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", "1", UserName);
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", "1", UserName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", "0", UserName);
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", "0", UserName);
                }
            }
            else
            {
                // Unmanaged clears both deployment keys to empty, not "0". That difference carries
                // through to the summary as an empty field instead of "2".
                ConfigurationIniFile.GetInstance.Write("blank_host_screen_insession_manage", "0", UserName);
                ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, UserName);
            }

            //Idle Timeout
            if (rpClass.message.policySettings.idle_timeout_status)
            {
                // Idle timeout has no manage flag. Its status is always "1" or "0", and the
                // minutes value is written in both branches, so the stored minutes always reflect
                // the server value.
                ConfigurationIniFile.GetInstance.Write("Idle_timeout_status", "1", UserName);
                ConfigurationIniFile.GetInstance.Write("idle_timeout_minutes", rpClass.message.policySettings.idle_timeout_minutes.ToString(), UserName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("Idle_timeout_status", "0", UserName);
                ConfigurationIniFile.GetInstance.Write("idle_timeout_minutes", rpClass.message.policySettings.idle_timeout_minutes.ToString(), UserName);
            }


            //remote sound
            if (rpClass.message.policySettings.remote_sound_manage)
            {
                // Same managed/value pattern as the blank host screen, with rs_deployment as the
                // value key.
                ConfigurationIniFile.GetInstance.Write("remote_sound_manage", "1", UserName);
                if (rpClass.message.policySettings.remote_sound)
                {
                    ConfigurationIniFile.GetInstance.Write("rs_deployment", "1", UserName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("rs_deployment", "0", UserName);
                }
            }
            else
            {
                // Unmanaged remote sound leaves rs_deployment empty, which maps to an empty field
                // in both summary encodings.
                ConfigurationIniFile.GetInstance.Write("remote_sound_manage", "0", UserName);
                ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, UserName);
            }


            //Hide tray
            if (rpClass.message.policySettings.hide_tray)
            {
                // Hiding the tray writes to two sections: hideTray in the user's section and
                // MinimizeTray in the shared General Settings section.
                Log.WriteLogFile("hide tray is true from policy, so hiding the tray");
                // Unlike the flags below, the off state of hideTray is stored as an empty value,
                // not "0".
                ConfigurationIniFile.GetInstance.Write("hideTray", "1", UserName);   //// Write hideTray icon property in Policy Setting

                // Write in general section also
                ConfigurationIniFile.GetInstance.Write("MinimizeTray", "1", "General Settings");

                //if uninstallation starts then tray icon not getting hide, so added below condition
                if (!string.IsNullOrEmpty(rpClass.message.policySettings.hide_tray.ToString()))
                {
                    // Dispatcher.Invoke runs the toggle synchronously on the UI thread and blocks
                    // this thread until it returns. When Application.Current is null, the
                    // null-conditional skips the call entirely.
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // The toggle runs after both INI writes above in this branch and in the
                        // else branch.
                        RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                    });

                    Log.WriteLogFile("Hide tray received from policy computer settings");
                }
            }
            else
            {
                // The tray is made visible again by clearing hideTray and setting MinimizeTray to
                // "0", followed by the same UI-thread toggle.
                ConfigurationIniFile.GetInstance.Write("hideTray", string.Empty, UserName);  //// Write hideTray icon property in Policy Setting

                ConfigurationIniFile.GetInstance.Write("MinimizeTray", "0", "General Settings");

                //This is require when to make show the tray when policy changed from true to false after when machine has been restarted
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                });
            }

            // File transfer has no manage flag, so it is always stored as "1" or "0".
            // RemovePolicySettings resets it to "1", not to empty.
            if (!rpClass.message.policySettings.file_transfer)
            {
                ConfigurationIniFile.GetInstance.Write("file_transfer", "0", UserName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("file_transfer", "1", UserName);
            }


            //copy paste settings
            if (rpClass.message.policySettings.copy_paste)
            {
                // Copy/paste is also a plain flag stored as "1" or "0".
                ConfigurationIniFile.GetInstance.Write("copy_paste", "1", UserName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("copy_paste", "0", UserName);
            }



            //lock_on_session_end settings
            if (rpClass.message.policySettings.lock_host_screen_onsession_end_manage)
            {
                // Same managed/value pattern, here for locking the host screen when a session
                // ends, with lock_on_session_end as the value key.
                ConfigurationIniFile.GetInstance.Write("lock_host_screen_onsession_end_manage", "1", UserName);
                if (rpClass.message.policySettings.lock_host_screen_onsession_end)
                {
                    ConfigurationIniFile.GetInstance.Write("lock_on_session_end", "1", UserName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("lock_on_session_end", "0", UserName);
                }
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("lock_host_screen_onsession_end_manage", "0", UserName);
                ConfigurationIniFile.GetInstance.Write("lock_on_session_end", string.Empty, UserName);
            }

            //block_remote_input settings
            if (rpClass.message.policySettings.block_remote_input_manage)
            {
                // Same managed/value pattern for block_remote_input. Unmanaged clears the value
                // key to empty.
                ConfigurationIniFile.GetInstance.Write("block_remote_input_manage", "1", UserName);
                if (rpClass.message.policySettings.block_remote_input)
                {
                    ConfigurationIniFile.GetInstance.Write("block_remote_input", "1", UserName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("block_remote_input", "0", UserName);
                }
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("block_remote_input_manage", "0", UserName);
                ConfigurationIniFile.GetInstance.Write("block_remote_input", string.Empty, UserName);
            }


            //lock_remote_pc_name
            if (rpClass.message.policySettings.lock_remote_pc_name)
            {
                // The next three settings are plain flags written as "1" or "0" with no manage
                // key. lock_settings_admin_only is the value CheckForUnlockSetting reads.
                ConfigurationIniFile.GetInstance.Write("lock_remote_pc_name", "1", UserName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("lock_remote_pc_name", "0", UserName);
            }

            //lock_settings_admin_only
            if (rpClass.message.policySettings.lock_settings_admin_only)
            {
                ConfigurationIniFile.GetInstance.Write("lock_settings_admin_only", "1", UserName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("lock_settings_admin_only", "0", UserName);
            }

            // disable_remote_pc_shutdown
            if (rpClass.message.policySettings.disable_remote_pc_shutdown)
            {
                // Shutdown permission has no manage flag and is not included in the summary built
                // by GetFlag12JsonValue.
                ConfigurationIniFile.GetInstance.Write("disable_remote_pc_shutdown", "1", UserName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("disable_remote_pc_shutdown", "0", UserName);
            }

            //  Incoming view only mode
            if (rpClass.message.policySettings.incoming_view_only_mode_manage)
            {
                // Same managed/value pattern for incoming view-only mode.
                ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode_manage", "1", UserName);
                if (rpClass.message.policySettings.incoming_view_only_mode)
                {
                    ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode", "1", UserName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode", "0", UserName);
                }
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode_manage", "0", UserName);
                ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode", string.Empty, UserName);
            }

            //remove_wallpaper_on_connect
            if (rpClass.message.policySettings.remove_wallpaper_on_connect_manage)
            {
                // The wallpaper setting follows the managed/value pattern but is not part of the
                // summary.
                ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect_manage", "1", UserName);
                if (rpClass.message.policySettings.remove_wallpaper_on_connect)
                {
                    ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect", "1", UserName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect", "0", UserName);
                }
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect_manage", "0", UserName);
                ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect", string.Empty, UserName);
            }

            // Sync Host with OS
            if (rpClass.message.policySettings.sync_with_os_hostname)
            {
                // SyncHostNameWithOSName reads this value on the thread started below and renames
                // only when it is "1".
                ConfigurationIniFile.GetInstance.Write("sync_with_os_hostname", "1", UserName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("sync_with_os_hostname", "0", UserName);
            }

            // The connection request permission stores a status flag plus a free string. When the
            // status is off, the string is cleared whatever the server sent.
            if (rpClass.message.policySettings.con_req_permission_status)
            {
                ConfigurationIniFile.GetInstance.Write("con_req_permission_status", "1", UserName);
                string contype = rpClass.message.policySettings.con_req_permission;
                // A null string from the server is stored as empty so the INI key always exists
                // after a save.
                ConfigurationIniFile.GetInstance.Write("con_req_permission", contype == null ? string.Empty : contype, UserName); 
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("con_req_permission_status", "0", UserName);
                ConfigurationIniFile.GetInstance.Write("con_req_permission", string.Empty, UserName);
            }


            // ApplyPolicyChanges runs on its own thread, so the UI reload and any host rename
            // proceed at the same time as the summary work below, not before it.
            Thread applyPolicyChangeThread = new Thread(() => ApplyPolicyChanges());
            // The STA apartment must be set before Start; SetApartmentState cannot be changed once
            // the thread is running.
            applyPolicyChangeThread.SetApartmentState(ApartmentState.STA);
            // This is a foreground thread by default, so the process does not end until the reload
            // and rename attempts finish.
            applyPolicyChangeThread.Start();

            // The set flag is written before the summary value and before the event below is
            // raised.
            ConfigurationIniFile.GetInstance.Write("flag12_set ", "1", UserName);

            // The summary is rebuilt from the keys just written, so every write above must finish
            // first.
            string strFlag12JsonResult = GetFlag12JsonValue();

            //after deserilaize write it in ini file
            ConfigurationIniFile.GetInstance.Write("flag12_value ", strFlag12JsonResult, UserName);
            // Opens the named manual-reset event, or creates it if no other process has yet.
            // Because it is manual-reset, it stays signaled after Set until a listener resets it.
            EventWaitHandle objEventWaitHandleFlag12 = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
            objEventWaitHandleFlag12.Set();
            // Logged with the "SPS" prefix, while RemovePolicySettings logs "RPS", so the log
            // shows which path raised the event.
            Log.WriteLogFile("SPS event set : " + PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
        }


        /// <summary>
        /// Fetch FLAG12 Json Value From Ini config file
        /// </summary>
        /// <param name="bDeletePolicy"></param>
        public string GetFlag12JsonValue(bool bDeletePolicy = false)
        {
            // Returns an empty string if anything throws. Otherwise it returns a JSON message
            // whose flag12 field holds either the inner settings JSON or an empty string.
            string strFlag12Json = string.Empty;
            try
            {
                // Every field starts empty, and several are assigned in only one branch. Those
                // left untouched reach the summary as empty strings.
                string blank_host_screen_insession = string.Empty;
                string remote_sound = string.Empty;
                string file_transfer = string.Empty;
                string lock_on_session_end = string.Empty;
                string block_remote_input = string.Empty;
                string strpolicyunique_ID = string.Empty;
                string lock_remote_pc_name = string.Empty;
                string incoming_view_only_mode = string.Empty;
                string sync_with_os_hostname = string.Empty;
                string copypaste = string.Empty;

                string UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // The stored policy id picks the encoding. If it is non-empty and not "nopolicy",
                // values "1"/"0" become "3"/"2"; otherwise they stay "1"/"0".
                strpolicyunique_ID = ConfigurationIniFile.GetInstance.Read("policy_unique_id", UserName);

                Log.WriteLogFile("FetchFlag12JsonValue - policy_unique_id [" + strpolicyunique_ID + "]");

                // Worked example: policy id "P1", bhs_deploy_insession "1" and rs_deployment ""
                // give blank_host_screen_insession "3" and remote_sound "". With no id, the same
                // keys give "1" and "".
                if (!string.IsNullOrEmpty(strpolicyunique_ID) && strpolicyunique_ID != "nopolicy")
                {
                    // Each branch reads the INI key again for its comparison, so the key is read
                    // up to twice. Any value other than "1" or "0", including empty, gives an
                    // empty field.
                    if (ConfigurationIniFile.GetInstance.Read("bhs_deploy_insession", UserName) == "1")
                    {
                        blank_host_screen_insession = "3";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("bhs_deploy_insession", UserName) == "0")
                    {
                        blank_host_screen_insession = "2";
                    }
                    else
                    {
                        blank_host_screen_insession = "";
                    }


                    if (ConfigurationIniFile.GetInstance.Read("rs_deployment", UserName) == "1")
                    {
                        remote_sound = "3";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("rs_deployment", UserName) == "0")
                    {
                        remote_sound = "2";
                    }
                    else
                    {
                        remote_sound = "";
                    }

                    if (ConfigurationIniFile.GetInstance.Read("file_transfer", UserName) == "1")
                    {
                        file_transfer = "3";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("file_transfer", UserName) == "0")
                    {
                        file_transfer = "2";
                    }
                    else
                    {
                        file_transfer = "";
                    }

                    //copy paste settings
                    if (ConfigurationIniFile.GetInstance.Read("copy_paste", UserName) == "1")
                    {
                        // copy_paste and the three flags below it have no final else; they stay at
                        // their initial empty value unless the key is "1" or "0".
                        copypaste = "3";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("copy_paste", UserName) == "0")
                    {
                        copypaste = "2";
                    }

                    if (ConfigurationIniFile.GetInstance.Read("lock_on_session_end", UserName) == "1")
                    {
                        lock_on_session_end = "3";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("lock_on_session_end", UserName) == "0")
                    {
                        lock_on_session_end = "2";
                    }
                    else
                    {
                        lock_on_session_end = "";
                    }

                    if (ConfigurationIniFile.GetInstance.Read("block_remote_input", UserName) == "1")
                    {
                        block_remote_input = "3";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("block_remote_input", UserName) == "0")
                    {
                        block_remote_input = "2";
                    }
                    else
                    {
                        block_remote_input = "";
                    }

                    // lock_remote_pc_name, incoming_view_only_mode and sync_with_os_hostname are
                    // filled only in this policy branch. Without a policy they always remain
                    // empty.
                    if (ConfigurationIniFile.GetInstance.Read("lock_remote_pc_name", UserName) == "1")
                    {
                        lock_remote_pc_name = "3";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("lock_remote_pc_name", UserName) == "0")
                    {
                        lock_remote_pc_name = "2";
                    }

                    if (ConfigurationIniFile.GetInstance.Read("incoming_view_only_mode", UserName) == "1")
                    {
                        incoming_view_only_mode = "3";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("incoming_view_only_mode", UserName) == "0")
                    {
                        incoming_view_only_mode = "2";
                    }

                    // Same mapping for host name sync: "1" gives "3", "0" gives "2", anything else
                    // leaves it empty.
                    if (ConfigurationIniFile.GetInstance.Read("sync_with_os_hostname", UserName) == "1")
                    {
                        sync_with_os_hostname = "3";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("sync_with_os_hostname", UserName) == "0")
                    {
                        sync_with_os_hostname = "2";
                    }

                }
                else
                {
                    //If policy is not set, need set the default settings to service
                    if (ConfigurationIniFile.GetInstance.Read("bhs_deploy_insession", UserName) == "1")
                    {
                        // Without a policy, only five settings are passed through, keeping their
                        // "1"/"0" values. For example, file_transfer "1" after
                        // RemovePolicySettings gives "1" here.
                        blank_host_screen_insession = "1";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("bhs_deploy_insession", UserName) == "0")
                    {
                        blank_host_screen_insession = "0";
                    }
                    else
                    {
                        blank_host_screen_insession = "";
                    }

                    // Remote sound passes through unchanged in this branch; empty stays empty.
                    if (ConfigurationIniFile.GetInstance.Read("rs_deployment", UserName) == "1")
                    {
                        remote_sound = "1";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("rs_deployment", UserName) == "0")
                    {
                        remote_sound = "0";
                    }
                    else
                    {
                        remote_sound = "";
                    }

                    // RemovePolicySettings writes file_transfer as "1", so after a removal this
                    // field is "1" rather than empty.
                    if (ConfigurationIniFile.GetInstance.Read("file_transfer", UserName) == "1")
                    {
                        file_transfer = "1";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("file_transfer", UserName) == "0")
                    {
                        file_transfer = "0";
                    }
                    else
                    {
                        file_transfer = "";
                    }

                    // Lock-on-session-end passes "1"/"0" through, and empty gives empty.
                    if (ConfigurationIniFile.GetInstance.Read("lock_on_session_end", UserName) == "1")
                    {
                        lock_on_session_end = "1";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("lock_on_session_end", UserName) == "0")
                    {
                        lock_on_session_end = "0";
                    }
                    else
                    {
                        lock_on_session_end = "";
                    }

                    // Block remote input passes through in the same way.
                    if (ConfigurationIniFile.GetInstance.Read("block_remote_input", UserName) == "1")
                    {
                        block_remote_input = "1";
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("block_remote_input", UserName) == "0")
                    {
                        block_remote_input = "0";
                    }
                    else
                    {
                        block_remote_input = "";
                    }
                }

                // The nine values are passed by position, so the argument order must match the
                // parameters of CreateAndRetrieveFlag12Json exactly.
                string strFlag12JsonResult = CreateAndRetrieveFlag12Json(blank_host_screen_insession, remote_sound, file_transfer, lock_on_session_end, block_remote_input, lock_remote_pc_name, incoming_view_only_mode, sync_with_os_hostname,copypaste);
                Flag12updateclass msgClass = new Flag12updateclass();
                Flag12msgdetails msgDetails = new Flag12msgdetails();

                // The outer message type is a fixed string for every summary, with or without a
                // policy.
                msgClass.message_type = "HOST_DETAILS_UPDATE";

                // When all nine fields are empty, flag12 is blanked as if a delete had been
                // requested. After RemovePolicySettings this check alone would not fire, because
                // file_transfer is "1"; that call passes true instead.
                if (blank_host_screen_insession == "" &&
                    remote_sound == "" && file_transfer == "" &&
                    lock_on_session_end == "" && block_remote_input == "" &&
                    lock_remote_pc_name == "" && incoming_view_only_mode == "" &&
                    sync_with_os_hostname == "" && copypaste == ""
                    )
                {
                    bDeletePolicy = true;
                    Log.WriteLogFile("Since all values are null, making flag12 value null");
                }

                // bDeletePolicy, whether passed in or set above, replaces the inner JSON with an
                // empty string but keeps the outer message.
                if (bDeletePolicy == false)
                {
                    msgDetails.flag12 = strFlag12JsonResult;
                }
                else
                {
                    msgDetails.flag12 = "";
                }

                // The inner JSON is already a string, so serializing the outer object embeds it as
                // an escaped string value, not as a nested object.
                msgClass.details = msgDetails;
                //serialize the value again to write in ini file
                strFlag12Json = JsonConvert.SerializeObject(msgClass);

                Log.WriteLogFile("Flag12 JsonString [" + strFlag12Json + "]");

            }
            catch (Exception ex)
            {
                // On failure, strFlag12Json keeps its initial empty value, and callers then write
                // that empty string to flag12_value.
                Log.WriteLogFile("E@FF12 [" + ex.ToString() + "]");
            }

            return strFlag12Json;
        }

        /// <summary>
        /// Serialize the flag12 values to a json string
        /// </summary>
        public string CreateAndRetrieveFlag12Json(string bhs_deployement, string rs_deployement,
            string ft_deployement, string ls_deployement,
            string bri_deployement, string lockname_deployement,
            string viewonly_deployement, string syncname_deployement, string uc_deployement
            )
        {
            // Returns an empty string if serialization throws.
            string strFlag12Json = string.Empty;
            try
            {
                // Each parameter is copied to the property at the same position in the list, so
                // reordering the parameters changes which field gets which value.
                Flag12JsonClass myobj = new Flag12JsonClass();

                myobj.bhs = bhs_deployement;
                myobj.rs = rs_deployement;
                myobj.ft = ft_deployement;
                myobj.ls = ls_deployement;
                myobj.bri = bri_deployement;
                myobj.ld = lockname_deployement;
                myobj.vo = viewonly_deployement;
                myobj.sn = syncname_deployement;
                myobj.uc = uc_deployement;

                // Empty parameters are serialized as empty strings, not left out, so every
                // property appears in the output.
                strFlag12Json = JsonConvert.SerializeObject(myobj);

                Log.WriteLogFile("Flag12 JsonString after serialize [" + strFlag12Json + "]");

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@CRF12 [" + ex.ToString() + "]");
            }
            return strFlag12Json;
        }


        #region "Handling Policy settings for Compters Updates at Default Computer Policys"

        /// <summary>
        /// Blocks its thread for good, waiting on the named computer-policy event, so it must run
        /// on a dedicated thread. The outer loop retries creating the event handle after a 1 second
        /// pause and gives up after the fifth consecutive failure. Errors inside the inner loop are
        /// logged and waiting resumes; only a ThreadAbortException ends it.
        /// </summary>
        public void AwaitPolicySettingUpdateForComputerEvent()
        {
            // Counts failures to open the event handle. For example, five failures take about 5
            // seconds, and then the method returns.
            int iRetryCount = 0;
            while (true)
            {
                try
                {
                    // Creates or opens the system-wide event by name, so the process that sets it
                    // and this listener must agree on the name string.
                    EventWaitHandle objEventWaitHandlePolicySettingEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("AwaitPolicySettingUpdateForComputerEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE);
                            // Waits with no timeout. Any exception other than an abort is caught
                            // below, logged, and the loop waits again.
                            objEventWaitHandlePolicySettingEvent.WaitOne();
                            Log.WriteLogFile("AwaitPolicySettingUpdateForComputerEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_COMPUTER_FROM_SERVICE);
                            // The event is manual-reset, so without this Reset the next WaitOne
                            // would return at once and the handler would run repeatedly for a
                            // single signal.
                            objEventWaitHandlePolicySettingEvent.Reset();
                            // The handler runs on this listener thread. It can spend up to about 4
                            // seconds polling the INI file before returning to wait.
                            HandleComputerPolicySettingUpdate();
                        }
                        catch (ThreadAbortException)
                        {
                            // The handle is closed only on the abort path. The runtime raises the
                            // abort again at the end of this catch, so the outer catch sees it
                            // too.
                            objEventWaitHandlePolicySettingEvent.Close();
                            objEventWaitHandlePolicySettingEvent = null;
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at AwaitPolicySettingUpdateForComputerEvent: [" + ex.ToString() + "]");
                        }
                    }
                    // Reached only after the inner loop breaks on an abort, which ends the method
                    // without a retry.
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Only failures outside the inner loop, such as failing to create the handle,
                    // reach here. Each one costs a 1 second pause before the next attempt.
                    Thread.Sleep(1000);
                    iRetryCount++;
                    Log.WriteLogFile("Exception while AwaitPolicySettingUpdateForComputerEvent  (" + iRetryCount + ") at AwaitPolicySettingUpdateForComputerEvent: " + ex.ToString());

                    //if retry count exceeds 5, then breaking the loop and returning
                    if (iRetryCount < 5)
                    {
                        // A new handle is created on the next pass; the retry counter is never
                        // reset, even after a later success.
                        continue;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Reads the computer-policy payload from the INI file, deserializes it, and then applies
        /// or removes the policy depending on whether this machine's ID appears in the assigned or
        /// unassigned lists. Any exception, including one from a missing list, is logged as "E @
        /// HPSU".
        /// </summary>
        public void HandleComputerPolicySettingUpdate()
        {
            try
            {
                string UserName = string.Empty, strComputerPolicyResult = string.Empty;
                // Counts empty reads. With iCounter starting at 0, an empty key is read four times
                // with a 1 second sleep after each, so the method gives up after about 4 seconds.
                int iCounter = 0;
                while (true)
                {
                    // The user name is read again on each pass, so a change between polls switches
                    // which section is read.
                    UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    strComputerPolicyResult = ConfigurationIniFile.GetInstance.Read("PolicySettingComputer", UserName);

                    if (string.IsNullOrEmpty(strComputerPolicyResult))
                    {
                        // The sleep happens before the counter check, so even the last empty read
                        // costs a full second.
                        Thread.Sleep(1000);
                        if (iCounter >= 3)
                        {
                            Log.WriteLogFile("AwaitPolicySettingUpdateForComputerEvent - PolicySettingComputer value came null from service");
                            break;
                        }
                        iCounter++;
                    }
                    else
                    {
                        break;
                    }
                }


                // After giving up, processing continues with the empty value; deserialization then
                // decides whether anything further runs.
                Log.WriteLogFile("AwaitPolicySettingUpdateForComputerEvent - PolicySettingComputer [" + strComputerPolicyResult + "]");

                UPDATEPOLICYSETTINGCOMPUTERS messageUpdateClassResponse = JsonConvert.DeserializeObject<UPDATEPOLICYSETTINGCOMPUTERS>(strComputerPolicyResult);

                // A null result skips all changes, leaving the stored policy as it was.
                if (messageUpdateClassResponse != null)
                {
                    List<string> listAssignedComputers = messageUpdateClassResponse.assigned_computers;
                    List<string> listUnAssignedComputers = messageUpdateClassResponse.unassigned_computers;
                    string strEndhostSysId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                    // The machine ID is trimmed, and each list entry is compared to it with exact,
                    // case-sensitive equality. For example, entry "ab12" does not match ID "AB12".
                    string strEndhostSysIdMAC = strEndhostSysId.Trim();
                    string strAssignedSysId = string.Empty;
                    // FirstOrDefault returns the matching entry or null. A missing list makes this
                    // throw, which the outer catch logs.
                    strAssignedSysId = listAssignedComputers.FirstOrDefault(s => s == strEndhostSysIdMAC);
                    string strUnAssignedSysId = string.Empty;
                    strUnAssignedSysId = listUnAssignedComputers.FirstOrDefault(s => s == strEndhostSysIdMAC);

                    // The assigned and unassigned checks are independent. If the ID is in both
                    // lists, the settings are saved first and then removed, so removal wins.
                    if (!string.IsNullOrEmpty(strAssignedSysId))
                    {
                        // The policy id is stored even when the settings block is missing. This id
                        // switches GetFlag12JsonValue to the "3"/"2" encoding the next time it
                        // runs.
                        ConfigurationIniFile.GetInstance.Write("policy_unique_id", messageUpdateClassResponse.policy_id, UserName);

                        if (messageUpdateClassResponse.settings != null)
                        {
                            // Builds the same shape the web response deserializes into, so
                            // SavePolicySettings can be reused. policyInfo is left empty because
                            // SavePolicySettings does not read it.
                            RootPolicy rpClass = new RootPolicy();
                            rpClass.message = new PolicyMessage();
                            rpClass.message.policyInfo = new PolicyInfo();
                            rpClass.message.policySettings = new PolicySettings();

                            // Each setting is copied field by field. A new policy setting must be
                            // added here, in HandlePolicySettingUpdate, and in SavePolicySettings,
                            // or this path will send the default value.
                            rpClass.message.policySettings.blank_host_screen_insession_manage = messageUpdateClassResponse.settings.blank_host_screen_insession_manage;
                            rpClass.message.policySettings.blank_host_screen_insession = messageUpdateClassResponse.settings.blank_host_screen_insession;
                            rpClass.message.policySettings.idle_timeout_status = messageUpdateClassResponse.settings.idle_timeout_status;
                            rpClass.message.policySettings.idle_timeout_minutes = messageUpdateClassResponse.settings.idle_timeout_minutes;
                            rpClass.message.policySettings.remote_sound_manage = messageUpdateClassResponse.settings.remote_sound_manage;
                            rpClass.message.policySettings.remote_sound = messageUpdateClassResponse.settings.remote_sound;
                            rpClass.message.policySettings.hide_tray = messageUpdateClassResponse.settings.hide_tray;
                            rpClass.message.policySettings.file_transfer = messageUpdateClassResponse.settings.file_transfer;
                            rpClass.message.policySettings.copy_paste = messageUpdateClassResponse.settings.copy_paste;
                            rpClass.message.policySettings.lock_host_screen_onsession_end_manage = messageUpdateClassResponse.settings.lock_host_screen_onsession_end_manage;
                            rpClass.message.policySettings.lock_host_screen_onsession_end = messageUpdateClassResponse.settings.lock_host_screen_onsession_end;
                            rpClass.message.policySettings.block_remote_input_manage = messageUpdateClassResponse.settings.block_remote_input_manage;
                            rpClass.message.policySettings.block_remote_input = messageUpdateClassResponse.settings.block_remote_input;
                            // The policy id is also copied into the settings object, though
                            // SavePolicySettings writes only the id stored at the line that writes
                            // policy_unique_id above.
                            rpClass.message.policySettings.Policy_unique_id = messageUpdateClassResponse.policy_id;
                            rpClass.message.policySettings.lock_remote_pc_name = messageUpdateClassResponse.settings.lock_remote_pc_name;
                            rpClass.message.policySettings.lock_settings_admin_only = messageUpdateClassResponse.settings.lock_settings_admin_only;
                            rpClass.message.policySettings.disable_remote_pc_shutdown = messageUpdateClassResponse.settings.disable_remote_pc_shutdown;
                            rpClass.message.policySettings.incoming_view_only_mode_manage = messageUpdateClassResponse.settings.incoming_view_only_mode_manage;
                            rpClass.message.policySettings.incoming_view_only_mode = messageUpdateClassResponse.settings.incoming_view_only_mode;
                            rpClass.message.policySettings.remove_wallpaper_on_connect_manage = messageUpdateClassResponse.settings.remove_wallpaper_on_connect_manage;
                            rpClass.message.policySettings.remove_wallpaper_on_connect = messageUpdateClassResponse.settings.remove_wallpaper_on_connect;
                            rpClass.message.policySettings.sync_with_os_hostname = messageUpdateClassResponse.settings.sync_with_os_hostname;
                            rpClass.message.policySettings.con_req_permission_status = messageUpdateClassResponse.settings.con_req_permission_status;
                            rpClass.message.policySettings.con_req_permission = messageUpdateClassResponse.settings.con_req_permission;

                            // This saves every setting, starts the UI reload and rename thread,
                            // and raises the summary event.
                            SavePolicySettings(rpClass);
                        }
                    }
                    // An unassigned match clears all policy keys and then asks the preference UI
                    // to reload, so the screen stops showing policy-controlled values.
                    if (!string.IsNullOrEmpty(strUnAssignedSysId))
                    {
                        // RemovePolicySettings catches its own exceptions, so the UI reload below
                        // runs even if clearing failed part-way.
                        RemovePolicySettings();
                        //handleing the UI options after removing all the assigned policies
                        RemotePCMainUI.GetInstance.UpdatePreferenceUIToReload();
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HPSU [" + ex.ToString() + "]");
            }
        }


        #endregion

        /// <summary>
        /// Remove Policy Settings and make all local options
        /// </summary>

        #region "Removing Policy Settings and make all local policy options"
        private void RemovePolicySettings()
        {
            // Any exception is logged as "Ex @ RemovePolicySettings", and the keys written before
            // it stay cleared.
            try
            {
                // Clears the policy keys in the current user's section. Most are set to empty, but
                // MinimizeTray is set to "0" and file_transfer to "1".
                string UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                //Remove all ini settings from the Default
                //User policies
                ConfigurationIniFile.GetInstance.Write("policy_unique_id", string.Empty, UserName);
                // Clearing the policy id first makes GetFlag12JsonValue below use the plain
                // "1"/"0" pass-through encoding.
                ConfigurationIniFile.GetInstance.Write("blank_host_screen_insession_manage", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("Idle_timeout_status", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("idle_timeout_minutes", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("remote_sound_manage", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("hideTray", string.Empty, UserName);


                // MinimizeTray lives in the shared General Settings section and is reset to "0" so
                // the tray can be shown again.
                ConfigurationIniFile.GetInstance.Write("MinimizeTray", "0", "General Settings");

                //This is require when to show the tray when policy removed after machine has been restarted
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    // Runs synchronously on the UI thread after hideTray has been cleared. It is
                    // skipped when there is no WPF Application.
                    RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                });
                Log.WriteLogFile("Hide tray received from policy computer settings");

                // File transfer is left as "1", not empty, so without a policy the summary reports
                // it as "1" for this field.
                ConfigurationIniFile.GetInstance.Write("file_transfer", "1", UserName);
                // Copy/paste and the keys below are cleared to empty, which maps to empty summary
                // fields.
                ConfigurationIniFile.GetInstance.Write("copy_paste", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("lock_host_screen_onsession_end_manage", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("lock_on_session_end", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("block_remote_input_manage", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("block_remote_input", string.Empty, UserName);

                ConfigurationIniFile.GetInstance.Write("lock_remote_pc_name", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("lock_settings_admin_only", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("disable_remote_pc_shutdown", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("con_req_permission_status", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("con_req_permission", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode_manage", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect_manage", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect", string.Empty, UserName);
                ConfigurationIniFile.GetInstance.Write("sync_with_os_hostname", string.Empty, UserName);

                // Passing true forces the summary's flag12 field to an empty string regardless of
                // the values still read back, such as file_transfer "1".
                ConfigurationIniFile.GetInstance.Write("flag12_set ", "1", UserName);
                //Get the deserilaize policy after removing policy
                string strFlag12JsonResult = GetFlag12JsonValue(true);

                //after deserilaize write it in ini file
                ConfigurationIniFile.GetInstance.Write("flag12_value ", strFlag12JsonResult, UserName);
                // Raises the same named manual-reset event as SavePolicySettings, so the reader
                // cannot tell a removal from an update except by the empty flag12.
                EventWaitHandle objEventWaitHandleFlag12 = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
                objEventWaitHandleFlag12.Set();
                Log.WriteLogFile("RPS event set : " + PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ RemovePolicySettings [" + ex.ToString() + "]");
            }
        }
        #endregion


        #region "Handling Policy settings Updates at Particulay computer for policy"

        /// <summary>
        /// Same listener pattern as AwaitPolicySettingUpdateForComputerEvent, but on the
        /// policy-setting event, and it logs only exception messages, not stack traces. It must run
        /// on its own thread because it never returns except on abort or after five handle-creation
        /// failures.
        /// </summary>
        public void AwaitPolicySettingUpdateEvent()
        {
            int iRetryCount = 0;
            while (true)
            {
                try
                {
                    // A different named event from the computer listener, so each kind of service
                    // notification has its own waiting thread.
                    EventWaitHandle objEventWaitHandlePolicySettingEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("AwaitPolicySettingUpdateEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_FROM_SERVICE);
                            // Waits without a timeout. Errors after waking are logged and the loop
                            // waits again.
                            objEventWaitHandlePolicySettingEvent.WaitOne();
                            Log.WriteLogFile("AwaitPolicySettingUpdateEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_POLICY_SETTING_FROM_SERVICE);
                            // Reset is needed because the event is manual-reset; otherwise one
                            // signal would trigger the handler again and again.
                            objEventWaitHandlePolicySettingEvent.Reset();
                            // Runs the update on this listener thread, so up to about 4 seconds of
                            // polling can pass before the next wait.
                            HandlePolicySettingUpdate();
                        }
                        catch (ThreadAbortException)
                        {
                            objEventWaitHandlePolicySettingEvent.Close();
                            objEventWaitHandlePolicySettingEvent = null;
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at AwaitPolicySettingUpdateEvent: " + ex.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCount++;
                    Log.WriteLogFile("Exception while AwaitPolicySettingUpdateEvent  (" + iRetryCount + ") at AwaitPolicySettingUpdateEvent: " + ex.Message);

                    //if retry count exceeds 5, then breaking the loop and returning
                    if (iRetryCount < 5)
                    {
                        continue;
                    }

                    break;

                }
            }
        }


        /// <summary>
        /// Reads the PolicySetting payload and applies it only when this machine's ID is in
        /// assigned_computers. Unlike the computer handler, there is no unassigned list, so this
        /// path never removes settings.
        /// </summary>
        public void HandlePolicySettingUpdate()
        {
            try
            {
                string UserName = string.Empty, strPolicyResult = string.Empty;
                // Polls the same way as the computer handler: four empty reads, each followed by a
                // 1 second sleep, then it continues with the empty value.
                int iCounter = 0;
                while (true)
                {
                    UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    // The payload key differs from the computer handler's key, so each listener
                    // reads its own value.
                    strPolicyResult = ConfigurationIniFile.GetInstance.Read("PolicySetting", UserName);

                    if (string.IsNullOrEmpty(strPolicyResult))
                    {
                        Thread.Sleep(1000);
                        if (iCounter >= 3)
                        {
                            Log.WriteLogFile("AwaitPolicySettingUpdateEvent - PolicySettingComputerResponse value null from service");
                            break;
                        }
                        iCounter++;
                    }
                    else
                    {
                        break;
                    }
                }


                Log.WriteLogFile("AwaitPolicySettingUpdateEvent - PolicySetting [" + strPolicyResult + "]");

                // Deserialization errors and a missing assigned list both end in the outer catch,
                // logged as "E @ PSU".
                UPDATEPOLICYSETTINGS messageUpdateClassResponse = JsonConvert.DeserializeObject<UPDATEPOLICYSETTINGS>(strPolicyResult);

                if (messageUpdateClassResponse != null)
                {
                    List<string> listAssignedComputers = messageUpdateClassResponse.assigned_computers;
                    string strEndhostSysId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                    string strEndhostSysIdMAC = strEndhostSysId.Trim();
                    string strAssignedSysId = string.Empty;
                    // Exact, case-sensitive match of the trimmed machine ID against each entry; a
                    // null match leaves every setting unchanged.
                    strAssignedSysId = listAssignedComputers.FirstOrDefault(s => s == strEndhostSysIdMAC);

                    if (!string.IsNullOrEmpty(strAssignedSysId))
                    {

                        // The id is written before the settings check, so an update with no
                        // settings still changes which encoding the next summary uses.
                        ConfigurationIniFile.GetInstance.Write("policy_unique_id", messageUpdateClassResponse.policy_id, UserName);

                        if (messageUpdateClassResponse.settings != null)
                        {
                            // The same field-by-field copy as in the computer handler; both copies
                            // must be kept in step when settings are added.
                            RootPolicy rpClass = new RootPolicy();
                            rpClass.message = new PolicyMessage();
                            rpClass.message.policyInfo = new PolicyInfo();
                            rpClass.message.policySettings = new PolicySettings();

                            rpClass.message.policySettings.blank_host_screen_insession_manage = messageUpdateClassResponse.settings.blank_host_screen_insession_manage;
                            rpClass.message.policySettings.blank_host_screen_insession = messageUpdateClassResponse.settings.blank_host_screen_insession;
                            rpClass.message.policySettings.idle_timeout_status = messageUpdateClassResponse.settings.idle_timeout_status;
                            rpClass.message.policySettings.idle_timeout_minutes = messageUpdateClassResponse.settings.idle_timeout_minutes;
                            rpClass.message.policySettings.remote_sound_manage = messageUpdateClassResponse.settings.remote_sound_manage;
                            rpClass.message.policySettings.remote_sound = messageUpdateClassResponse.settings.remote_sound;
                            rpClass.message.policySettings.hide_tray = messageUpdateClassResponse.settings.hide_tray;
                            rpClass.message.policySettings.file_transfer = messageUpdateClassResponse.settings.file_transfer;
                            rpClass.message.policySettings.copy_paste = messageUpdateClassResponse.settings.copy_paste;
                            rpClass.message.policySettings.lock_host_screen_onsession_end_manage = messageUpdateClassResponse.settings.lock_host_screen_onsession_end_manage;
                            rpClass.message.policySettings.lock_host_screen_onsession_end = messageUpdateClassResponse.settings.lock_host_screen_onsession_end;
                            rpClass.message.policySettings.block_remote_input_manage = messageUpdateClassResponse.settings.block_remote_input_manage;
                            rpClass.message.policySettings.block_remote_input = messageUpdateClassResponse.settings.block_remote_input;
                            rpClass.message.policySettings.Policy_unique_id = messageUpdateClassResponse.policy_id;
                            rpClass.message.policySettings.lock_remote_pc_name = messageUpdateClassResponse.settings.lock_remote_pc_name;
                            rpClass.message.policySettings.lock_settings_admin_only = messageUpdateClassResponse.settings.lock_settings_admin_only;
                            rpClass.message.policySettings.disable_remote_pc_shutdown = messageUpdateClassResponse.settings.disable_remote_pc_shutdown;
                            rpClass.message.policySettings.incoming_view_only_mode_manage = messageUpdateClassResponse.settings.incoming_view_only_mode_manage;
                            rpClass.message.policySettings.incoming_view_only_mode = messageUpdateClassResponse.settings.incoming_view_only_mode;
                            rpClass.message.policySettings.remove_wallpaper_on_connect_manage = messageUpdateClassResponse.settings.remove_wallpaper_on_connect_manage;
                            rpClass.message.policySettings.remove_wallpaper_on_connect = messageUpdateClassResponse.settings.remove_wallpaper_on_connect;
                            rpClass.message.policySettings.sync_with_os_hostname = messageUpdateClassResponse.settings.sync_with_os_hostname;
                            rpClass.message.policySettings.con_req_permission_status = messageUpdateClassResponse.settings.con_req_permission_status;
                            rpClass.message.policySettings.con_req_permission = messageUpdateClassResponse.settings.con_req_permission;

                            // This saves the settings, starts the apply thread, and raises the
                            // summary event, just as the web path does.
                            SavePolicySettings(rpClass);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PSU [" + ex.ToString() + "]");
            }
        }
        #endregion


        /// <summary>
        /// to Delete the Policies Events between the Computers and End Users
        /// </summary>
        #region "Deleting Policies Events between the Computers and End Users"
        public void AwaitPolicyDeleteEvent()
        {
            // Same listener pattern again, this time waiting for policy deletions, with up to five
            // handle-creation failures before it gives up.
            int iRetryCount = 0;
            while (true)
            {
                try
                {
                    // Uses the delete event's name. The handler below removes settings only for a
                    // matching policy id.
                    EventWaitHandle objEventWaitHandlePolicySettingEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_DELTE_POLICY_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("AwaitPolicyDeleteEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_DELTE_POLICY_FROM_SERVICE);
                            objEventWaitHandlePolicySettingEvent.WaitOne();
                            Log.WriteLogFile("AwaitPolicyDeleteEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_DELTE_POLICY_FROM_SERVICE);
                            objEventWaitHandlePolicySettingEvent.Reset();
                            // Runs on this thread after the manual Reset above, so each signal
                            // triggers at most one delete check.
                            HandlePolicyDelete();
                        }
                        catch (ThreadAbortException)
                        {
                            objEventWaitHandlePolicySettingEvent.Close();
                            objEventWaitHandlePolicySettingEvent = null;
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at AwaitPolicyDeleteEvent: " + ex.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCount++;
                    Log.WriteLogFile("Exception while AwaitPolicyDeleteEvent  (" + iRetryCount + ") at AwaitPolicyDeleteEvent: " + ex.Message);

                    //if retry count exceeds 5, then breaking the loop and returning
                    if (iRetryCount < 5)
                    {
                        continue;
                    }

                    break;

                }
            }
        }

        /// <summary>
        /// Reads the DeletePolicy payload and clears all policy keys only when its type is
        /// "DELETE_POLICY_SETTINGS" and its policy id equals the stored policy_unique_id. For
        /// example, stored "P7" with a delete for "P8" changes nothing.
        /// </summary>
        public void HandlePolicyDelete()
        {
            try
            {
                string UserName = string.Empty, strPolicyResult = string.Empty; ;
                int iCounter = 0;
                while (true)
                {
                    UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    // Polled four times with a 1 second sleep after each empty read, like the
                    // other handlers.
                    strPolicyResult = ConfigurationIniFile.GetInstance.Read("DeletePolicy", UserName);

                    if (string.IsNullOrEmpty(strPolicyResult))
                    {
                        Thread.Sleep(1000);
                        if (iCounter >= 3)
                        {
                            Log.WriteLogFile("AwaitPolicyDeleteEvent - DeletePolicy value came null from service");
                            break;
                        }
                        iCounter++;
                    }
                    else
                    {
                        break;
                    }
                }

                Log.WriteLogFile("AwaitPolicyDeleteEvent - DeletePolicy [" + strPolicyResult + "]");

                // An unparsable payload is caught below and logged as "E @ HPD", with nothing
                // removed.
                DELETEPOLICYSETTINGS messageDeleteClassResponse = JsonConvert.DeserializeObject<DELETEPOLICYSETTINGS>(strPolicyResult);

                if (messageDeleteClassResponse != null)
                {
                    // The stored id is read in the section of the user name from the last polling
                    // pass.
                    string strOldPolicyId = ConfigurationIniFile.GetInstance.Read("policy_unique_id", UserName);
                    // Both conditions use exact string equality, so a different type string or a
                    // differently cased id leaves the policy in place.
                    if (messageDeleteClassResponse.type == "DELETE_POLICY_SETTINGS" && messageDeleteClassResponse.policy_id == strOldPolicyId)
                    {
                        // Clearing also raises the summary event with an empty flag12. The UI
                        // reload follows so the preference screen stops showing policy values.
                        RemovePolicySettings();
                        Log.WriteLogFile("AwaitPolicyDeleteEvent - Removed Policy settings");

                        //handleing the UI options after removing all the assigned policies
                        RemotePCMainUI.GetInstance.UpdatePreferenceUIToReload();
                    }

                }
            }
            catch (Exception ex)
            {

                Log.WriteLogFile("E @ HPD [" + ex.ToString() + "]");
            }
        }
        #endregion


        #region Sync Hostname with OS Computer Name
        /// <summary>
        /// Returns a two-digit string used as a host-name suffix on rename retries.
        /// </summary>
        private string Get2DigitRandomNumber()
        {
            // The upper bound of Random.Next is exclusive, so the result is from 10 to 98. For
            // example, "DESK1" becomes something like "DESK1-42".
            return TwoDigitRandomNumberGen.Next(10, 99).ToString();
        }


        /// <summary>
        /// Runs on the STA thread started by SavePolicySettings. It reloads the preference UI
        /// first, then attempts the host-name sync, and logs any exception instead of throwing it.
        /// </summary>
        private void ApplyPolicyChanges()
        {
            try
            {
                Log.WriteLogFile("ApplyPolicyChanges Start");
                // The UI reload happens before the rename attempt, so a slow or failing rename
                // does not delay it.
                RemotePCMainUI.GetInstance.UpdatePreferenceUIToReload();

                // The boolean result is ignored here; success and failure are only written to the
                // log.
                SyncHostNameWithOSName();
                Log.WriteLogFile("ApplyPolicyChanges End");

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Policy - ApplyPolicyChanges [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Renames the host to the OS computer name when the policy asks for it and the names
        /// differ. On success it records the pair it synced so a later run does not rename again.
        /// Returns true only when a rename succeeds.
        /// </summary>
        private bool SyncHostNameWithOSName()
        {
            // The flag is read back from the INI file, not from the policy object, so it reflects
            // whatever SavePolicySettings wrote just before.
            string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            // Only the exact value "1" enables the sync; empty or "0" returns false at once.
            if (ConfigurationIniFile.GetInstance.Read("sync_with_os_hostname", strUsername) != "1")
            {
                return false;
            }

            // Environment.MachineName gives the OS NetBIOS computer name, which is compared
            // against the stored host description.
            string strOSName = Environment.MachineName;
            // These values are read through the Unicode INI reader from the RegSettings section,
            // separate from the per-user policy section.
            string strHostName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");

            // The synced pair records the OS name and the host name chosen at the last successful
            // rename, possibly with a random suffix.
            string strSyncedOSName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("SyncedOSName", "RegSettings");
            string strSyncedHostName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("SyncedHostName", "RegSettings");

            Log.WriteLogFile("Policy - osName : " + strOSName + ", hostName : " + strHostName + ", syncedOSName : " + strSyncedOSName + ", syncedHostName : " + strSyncedHostName);

            // Exact, case-sensitive comparison; for example, "DESK1" and "desk1" count as
            // different and lead to a rename.
            if (strOSName == strHostName)
            {
                //no change needed in hostname
                return false;
            }


            // This prevents renaming again when an earlier sync produced a suffixed name. For
            // example, OS "DESK1" synced to host "DESK1-42" matches the stored pair, so nothing
            // changes.
            if (!string.IsNullOrEmpty(strSyncedOSName) && !string.IsNullOrEmpty(strSyncedHostName) && strOSName == strSyncedOSName && strHostName == strSyncedHostName)
            {
                //The OS name and host name were already synced earlier (possibly with a random 2 digit suffix),
                // so the hostname is not updated again.
                return false;
            }

            // The first attempt uses the bare OS name; only an "already exists" failure switches
            // to suffixed names.
            string strNewHostName = strOSName;

            // Allows up to three suffixed retries after the first attempt, so at most four renames
            // are tried in all.
            const int maxRetryCount = 3;
            int retryCount = 0;

            while (true)
            {
                Log.WriteLogFile("Policy - Applying policy change - Sync with OS hostname is enabled. Updating host name from [" + strHostName + "] to [" + strNewHostName + "]");

                // A fresh RenameHost is created for each attempt, with the error message passed
                // back by ref.
                RenameHost renameHost = new RenameHost();
                string strErrorMessage = string.Empty;

                // On success the OS name and the name actually used are stored so the check before
                // the rename can recognise this state next time.
                if (renameHost.RenameSelfMachine(strNewHostName, ref strErrorMessage))
                {
                    Log.WriteLogFile("Policy - Host rename successful as per policy setting to " + strNewHostName);
                    //write the changed computer name to ini file so that we can track the modification
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("SyncedOSName", strOSName, "RegSettings");
                    // Both values are written after the rename, so a failed rename leaves the
                    // previous synced pair unchanged.
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("SyncedHostName", strNewHostName, "RegSettings");
                    return true;
                }

                // Any failure is logged with its error text before deciding whether to retry.
                Log.WriteLogFile("Policy - Host rename failed as per policy setting. Error: " + strErrorMessage);


                //When host rename failed because of error ("Computer already exists"),
                //retry with the hostname followed by a random 2 digit number.
                if (strErrorMessage == GalviRio.Properties.strings.String_ComputerAlreadyExists)
                {
                    // Only the exact localized "already exists" message triggers a retry. Trace:
                    // first failure gives retryCount 1 and a suffixed name; the fourth failure
                    // gives 4, which exceeds 3 and leaves the loop.
                    retryCount++;
                    // Once the limit is passed, the loop ends and the final failure message below
                    // is logged.
                    if (retryCount > maxRetryCount)
                    {
                        break;
                    }

                    // The suffix is always added to the OS name, not to the previous attempt, so
                    // names never grow to something like "DESK1-12-34".
                    strNewHostName = strOSName + "-" + Get2DigitRandomNumber();
                    Log.WriteLogFile("Policy - Retrying host rename with new name: " + strNewHostName);
                    continue;
                }

                // Any other error ends the attempt at once, with no retry.
                return false;
            }
            // Reached only after the retry limit has been passed on repeated "already exists"
            // errors.
            Log.WriteLogFile("Policy - Host rename failed as per policy setting after retries");

            return false;
        }
        #endregion


        #region Unlock Settings
        /// <summary>
        /// Returns true when the action may proceed. If ObjUt.User is true, no check is made.
        /// Otherwise, when lock_settings_admin_only is "1", the unlock dialog decides. msg is used
        /// only in the log line.
        /// </summary>
        public bool CheckForUnlockSetting(string msg)
        {
            // This check comes first, so when it is true the stored lock flag is never read.
            if (RemotePCMainUI.GetInstance.ObjUt.User)
            {
                return true;
            }

            string struser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            // Only the exact value "1" locks; empty, as left by RemovePolicySettings, or "0" lets
            // the action go ahead.
            if (ConfigurationIniFile.GetInstance.Read("lock_settings_admin_only", struser) == "1")
            {
                Log.WriteLogFile(msg + " is locked for this host");
                // A cancelled or failed dialog blocks the action. A prior unlock in this session
                // makes the dialog method return true without showing anything.
                if (!ShowUnlockSettingsDialogWindow())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the unlock dialog modally and returns its result. If settings were already
        /// unlocked, it returns true at once; any exception is logged and gives false.
        /// </summary>
        public bool ShowUnlockSettingsDialogWindow()
        {
            bool bSuccess = false;
            try
            {
                // The unlocked state persists until ResetUnlockSettings clears it, so one unlock
                // covers several locked actions in a row.
                if (RemotePCMainUI.GetInstance.IsUserUnlockedSettings)
                {
                    Log.WriteLogFile("User has already unlocked the settings, so no need to show unlock settings dialog.");
                    return true;
                }

                // The window is created before placement is decided; if no parent window is found,
                // it opens with its default position and no owner.
                GalviRio.PopUpWindows.UnlockSettings ObjUnLockWindow = new GalviRio.PopUpWindows.UnlockSettings();

                // The parent window decides ownership. Setting an owner keeps the dialog above it
                // and centred on it.
                Window CurrentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();

                if (CurrentWindow != null)
                {
                    // On a host setup the placement depends on whether the main UI is visible: if
                    // so, the dialog is centred on it; if not, it is centred on screen and kept on
                    // top.
                    if (RemotePCMainUI.GetInstance.IsAnyHost())
                    {
                        // When visible, the dialog is owned by the current parent window and the
                        // main UI is activated so the dialog appears in front.
                        if (RemotePCMainUI.GetInstance.IsVisible)
                        {
                            ObjUnLockWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            ObjUnLockWindow.Owner = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                            RemotePCMainUI.GetInstance.Activate();
                        }
                        else
                        {
                            // With no visible main UI to own it, the dialog is centred on screen
                            // and set Topmost so it is not hidden behind other windows.
                            ObjUnLockWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            ObjUnLockWindow.Topmost = true;
                            ObjUnLockWindow.BringIntoView();
                        }
                    }
                    else
                    {
                        // In the other case the parent is shown and restored from minimized first,
                        // because a dialog owned by a hidden or minimized window would not be
                        // visible.
                        if (!CurrentWindow.IsVisible)
                        {
                            CurrentWindow.Show();
                        }
                        // A minimized parent is restored to Normal before being set as owner.
                        if (CurrentWindow.WindowState == WindowState.Minimized)
                        {
                            CurrentWindow.WindowState = WindowState.Normal;
                        }

                        //To Make the thumbnail visible in task bar
                        ObjUnLockWindow.Owner = CurrentWindow;
                        // Activating the main UI brings the owner, and with it the dialog, to the
                        // foreground.
                        RemotePCMainUI.GetInstance.Activate();
                    }
                }

                // The result of the extension method is returned as is; any exception before this
                // point leaves bSuccess false.
                bSuccess = ObjUnLockWindow.ShowDialogExtention();
                // Clears the local reference once the dialog has closed.
                ObjUnLockWindow = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowUnlockSettingsDialogWindow : " + ex.ToString());
            }
            return bSuccess;
        }

        /// <summary>
        /// Shows a fixed policy error message box using localized resource strings and a dedicated
        /// message type.
        /// </summary>
        public void ShowPolicyErrorMessage()
        {
            // The PolicyError message type is passed so the message box can be told apart from
            // others by its type.
            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GalviRio.Properties.strings.Policy_RemoteAccessControl, GalviRio.Properties.strings.PolicyInfoMessage, RPCMessageBoxOperation.PolicyError);
        }

        /// <summary>
        /// Clears an earlier unlock so the next locked action asks again. On a host setup the
        /// decision comes from the open windows; otherwise the caller decides by passing
        /// isMainWindow.
        /// </summary>
        public void ResetUnlockSettings(string msg, bool isMainWindow = false)
        {
            try
            {
                // Nothing happens when settings are not unlocked, so repeated calls are harmless.
                if (RemotePCMainUI.GetInstance.IsUserUnlockedSettings)
                {
                    bool bIsResetUnlockSettings = false;
                    // Host setups use the window-based check; other setups reset only when the
                    // caller says this comes from the main window.
                    if (RemotePCMainUI.GetInstance.IsAnyHost())
                    {
                        bIsResetUnlockSettings = IsResetUnlockSettingsForRegularHost();
                    }
                    else
                    {
                        // For example, a call with isMainWindow false on a non-host setup keeps
                        // the unlock in place.
                        bIsResetUnlockSettings = isMainWindow;
                    }

                    if (bIsResetUnlockSettings)
                    {
                        Log.WriteLogFile("Reset Unlock settings from " + msg);
                        // The flag is cleared before the UI reload, so the reloaded preferences
                        // show the locked state.
                        RemotePCMainUI.GetInstance.IsUserUnlockedSettings = false;
                        RemotePCMainUI.GetInstance.UpdatePreferenceUIToReload();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ResetUnlockSettings : " + ex.ToString());
            }
        }

        /// <summary>
        /// Decides whether an unlock may be dropped on a host setup. It returns true only when the
        /// main UI is not visible and either no listed popup is open or an open RPCMsgBox has a
        /// type other than DisableNow or TrayExit. Errors give false.
        /// </summary>
        private bool IsResetUnlockSettingsForRegularHost()
        {
            bool bIsResetUnlockSettings = false;
            try
            {
                // While the main UI is visible the unlock is always kept, and false is returned.
                if (RemotePCMainUI.GetInstance.Visibility != Visibility.Visible)
                {
                    // Popups are matched by class name string, so renaming one of these window
                    // classes changes this result.
                    List<string> unlockSettingsWindows = new List<string>() { "PersonalKey", "RenameHost", "RPCMsgBox" };
                    // Only popups whose type name is in the list are considered; any other open
                    // window is ignored.
                    List<Window> popupwindows = RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Where(x => unlockSettingsWindows.Contains(x.GetType().Name)).ToList();

                    // With no matching popup open, the unlock is reset.
                    if (popupwindows.Count == 0)
                    {
                        bIsResetUnlockSettings = true;
                    }
                    else
                    {
                        foreach (Window window in popupwindows)
                        {
                            // An open PersonalKey or RenameHost window never causes a reset. For
                            // example, open windows [RenameHost] return false, but [RenameHost,
                            // RPCMsgBox of type Default] return true.
                            if (window.GetType().Name == "PersonalKey" || window.GetType().Name == "RenameHost")
                            {
                                Log.WriteLogFile("Not resetting unlock settings as " + window.GetType().Name + " window is open.");
                                continue;
                            }
                            else
                            {
                                try
                                {
                                    // The name filter means only windows named RPCMsgBox reach
                                    // this cast; any failure inside is swallowed and that window
                                    // is skipped.
                                    RPCMsgBox ObjRPCMsgBox = (RPCMsgBox)window;
                                    RPCMessageBoxOperation msgType = RPCMessageBoxOperation.Default;
                                    if (ObjRPCMsgBox != null)
                                    {
                                        msgType = ObjRPCMsgBox.MessageBoxType;
                                    }
                                    // Message boxes of type DisableNow or TrayExit keep the
                                    // unlock. Any other message box type sets the result to true,
                                    // and a later window cannot set it back to false.
                                    if (msgType == RPCMessageBoxOperation.DisableNow || msgType == RPCMessageBoxOperation.TrayExit)
                                    {
                                        Log.WriteLogFile("Not resetting unlock settings as " + msgType.ToString() + " window is open.");
                                        continue;
                                    }
                                    else
                                    {
                                        bIsResetUnlockSettings = true;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ IsResetUnlockSettingsForRegularHost : " + ex.ToString());
            }
            // False unless one of the cases above set it; an exception while checking also leaves
            // it false.
            return bIsResetUnlockSettings;
        }
        #endregion
    }
}
