/*
 * Parses a user-type web response and stores per-user account, role, plan and session-policy
 * values in the INI configuration through ConfigurationIniFile, mostly in the section named by
 * GetLoggedInUserName. ParseGetUserTypeURLResponse deserializes the response and writes backup,
 * 2FA, plan and broker values. It can start a logout when 2FA becomes enabled or the token is
 * rejected; otherwise it passes preferences to UpdateUserPreference, writes role flags, and passes
 * computer settings to UpdateUserComputerSettings. When the in-session indicator changes,
 * UpdateUserComputerSettings starts an STA thread running UpdateListForInsessionIndicatorChange,
 * which uses UpdateInsessionIndicator to change host states and rebuild the tree views.
 * ValidatePublicIP fills the stored IP, and WaitForVirtualDriverModifiedEventFromViewerService
 * loops on a named event to reload virtual display data on the UI dispatcher.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Media.Effects;
using Newtonsoft.Json;

#endregion

namespace GalviRio
{
    public partial class RemotePCMainUI : INotifyPropertyChanged

    {
        #region User Details

        /// <summary>
        /// Three nested try blocks split the work. The first parses the response and writes account
        /// flags, and its catch handles error responses and invalid tokens. The second applies
        /// preferences, plan, role and broker values whenever usertypeJson was deserialized. The
        /// outer catch only logs the raw response. Because usertypeJson is assigned before anything
        /// else can throw, a failure partway through the first block still lets the second block
        /// run on the parsed data, unless the catch block returns.
        /// </summary>
        private void ParseGetUserTypeURLResponse(string response)
        {
            try
            {
                // The section name for almost every read and write below. A few keys deliberately
                // go to shared sections such as "General Settings", "enterprise", "Broker" or
                // "AWL" instead.
                string strLoggedInUser = GetLoggedInUserName();

                bool bIsLogout = false;

                // Both are declared outside the inner try so that the catch block and the second
                // block can inspect whatever was parsed before a failure.
                UserTypeJson usertypeJson = null;
                UpdateUserInfo userUserTypeInf = null;
                try
                {
                    // For a null or empty response nothing is parsed and usertypeJson stays null,
                    // so the second block is skipped and the method returns without writing or
                    // logging anything.
                    if (!string.IsNullOrEmpty(response))
                    {
                        usertypeJson = JsonConvert.DeserializeObject<UserTypeJson>(response);
                        // user_type_info is itself a JSON string inside message. It is
                        // deserialized separately below into UpdateUserInfo and attached as
                        // user_type_info1, which every later step reads instead of the raw string.
                        if (!string.IsNullOrEmpty(usertypeJson.message.user_type_info))
                        {
                            string strBackupPlanActivated = usertypeJson.message.is_backup_plan_activated;
                            string strIsUserRegisteredForBackup = usertypeJson.message.is_backup_user_registered;
                            string parentPt = usertypeJson.message.parent_pt;
                            // These three values are written to the user's section exactly as
                            // received, before any role or plan handling.
                            ConfigurationIniFile.GetInstance.Write("Backup_Plan_Activated", strBackupPlanActivated.ToString(), strLoggedInUser);
                            ConfigurationIniFile.GetInstance.Write("Backup_User_Registered", strIsUserRegisteredForBackup.ToString(), strLoggedInUser);
                            ConfigurationIniFile.GetInstance.Write("Parent_pt", parentPt, strLoggedInUser);
                            userUserTypeInf = JsonConvert.DeserializeObject<UpdateUserInfo>(usertypeJson.message.user_type_info);
                            usertypeJson.message.user_type_info1 = userUserTypeInf;

                            // is_admin is written only when a preferences object came back;
                            // otherwise the previous stored value stays.
                            if (usertypeJson.message.userPreferences != null)
                            {
                                ConfigurationIniFile.GetInstance.Write("is_admin", usertypeJson.message.userPreferences.is_admin.ToString(), strLoggedInUser);
                            }

                            // This try is separate so that a malformed creation date is only
                            // logged and does not abort the rest of the parsing.
                            try
                            {
                                string strAccountCreatedDate = usertypeJson.message.user_type_info1.parent_user_creation_date;
                                if (!string.IsNullOrEmpty(strAccountCreatedDate))
                                {
                                    // Keeps only the text before the first space, so a value "abc
                                    // def" is stored as "abc". An empty first token is not
                                    // written.
                                    string strFormatedDate = strAccountCreatedDate.Split(' ')[0];
                                    if (!string.IsNullOrEmpty(strFormatedDate))
                                    {
                                        ConfigurationIniFile.GetInstance.Write("AccountCreatedDate", strFormatedDate, strLoggedInUser);
                                    }
                                }
                            }
                            catch (Exception de)
                            {
                                Log.WriteLogFile("E @ date parsing [" + de.ToString() + "]");
                            }

                            // A web launcher link process skips the RMM flag and the whole 2FA
                            // check, so it can never log the user out over 2FA.
                            if (!WebLauncher.IsLinkProcess)
                            {
                                if (!string.IsNullOrEmpty(usertypeJson.message.isRmmEnabled))
                                {
                                    ConfigurationIniFile.GetInstance.Write("Is_RMM_Enabled", usertypeJson.message.isRmmEnabled.ToString(), strLoggedInUser);
                                }
                                // The previously stored 2FA state is read before it is
                                // overwritten, so that a change from the server can be detected.
                                string preTfaStatus = ConfigurationIniFile.GetInstance.Read("2fa_enabled", strLoggedInUser);
                                string curTfaStatus = usertypeJson.message.user_type_info1.status_2FA.ToString().ToLower();
                                // Logout happens only when a previous value exists, it differs
                                // case-insensitively, and the server now reports 2FA on. Stored
                                // "false" with server true gives "true", which differs, so the
                                // user is logged out. An empty stored value (first run) or a
                                // change to false is only recorded.
                                if (!string.IsNullOrEmpty(preTfaStatus) && preTfaStatus.ToLower() != curTfaStatus && usertypeJson.message.user_type_info1.status_2FA)
                                {
                                    Log.WriteLogFile("####2fa##### two factor authentication enabled for this user [" + strLoggedInUser + "]");
                                    // LogoutRequired goes to the section named by the Username key
                                    // of "DesktopIconClick", not to strLoggedInUser's section.
                                    ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                                    // The new state is stored before logging out, so the next
                                    // parse sees matching values and does not trigger the logout
                                    // again.
                                    ConfigurationIniFile.GetInstance.Write("2fa_enabled", curTfaStatus, strLoggedInUser);
                                    // The SuperAdmin variant of the message is chosen when either
                                    // the SuperAdmin or the User flag on ObjUt is set.
                                    string strMessage = ObjUt.SuperAdmin || ObjUt.User ? Properties.strings.string_2faSignedOutMsg_SuperAdmin : Properties.strings.string_2faSignedOutMsg;
                                    LogoutApplicationIncaseOfInvalidTokenValidation(false, strMessage);
                                    // Returning here skips the backup flags, preferences, plan,
                                    // role and computer-settings steps for this response.
                                    return;
                                }

                                // Reached when no logout was needed. The current state is always
                                // recorded, including when it switches from on to off.
                                ConfigurationIniFile.GetInstance.Write("2fa_enabled", curTfaStatus, strLoggedInUser);
                                Log.WriteLogFile("####2fa##### two factor authentication enabled value[" + curTfaStatus + "] for user [" + strLoggedInUser + "]");
                            }
                        }
                        // The list is serialized back to a JSON string for the INI file. Only a
                        // non-empty list overwrites dc_string, so an empty or missing list keeps
                        // the old value.
                        if (usertypeJson.message.backup_dcflags_available != null && usertypeJson.message.backup_dcflags_available.Count > 0)
                        {
                            string backup_dcflags = JsonConvert.SerializeObject(usertypeJson.message.backup_dcflags_available);
                            ConfigurationIniFile.GetInstance.Write("dc_string", backup_dcflags.ToString(), strLoggedInUser);
                        }

                        if (usertypeJson.message.user_type_info1.display_plan_details != null)
                        {
                            ConfigurationIniFile.GetInstance.Write("display_plan_details", usertypeJson.message.user_type_info1.display_plan_details.ToString(), strLoggedInUser);
                        }
                    }
                }
                catch (Exception e)
                {
                    // In a link process any parse error ends the method here. The invalid-token
                    // logout and the second block never run.
                    if (WebLauncher.IsLinkProcess)
                    {
                        Log.WriteLogFile("E @ ParseGetUserTypeURLResponse For Web Launcher : " + e.ToString());
                        return;
                    }

                    bool bInvalidToken = false;
                    // The response is re-read as ErrorJson and the first error's desciption is
                    // taken. A missing errors list yields null through the null-conditional
                    // operators.
                    string desc = JsonConvert.DeserializeObject<ErrorJson>(response).errors?.FirstOrDefault()?.desciption;
                    // A token counts as invalid if the description contains either the fixed
                    // English text or the localized Strings_NoTokenFound text.
                    if (!string.IsNullOrEmpty(desc) && (desc.Contains("Error: No such Active Token Found") || desc.Contains(Properties.strings.Strings_NoTokenFound)))
                    {
                        bInvalidToken = true;
                    }

                    // The token is re-checked through the errors field only when it was not
                    // already detected and the main JSON had been parsed.
                    if (!bInvalidToken && usertypeJson != null)
                    {
                        // An UNAUTHORIZED status is only logged. Any other status marks
                        // LogoutRequired for the user.
                        if (usertypeJson.status == "UNAUTHORIZED")
                        {
                            Log.WriteLogFile("Exception # GetUserInformation : UNAUTHORIZED");
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", strLoggedInUser);
                        }

                        // A non-empty errors string triggers a second parse as ErrorResponse. Only
                        // the values of the first dictionary are scanned, and the scan stops at
                        // the first match.
                        if (!string.IsNullOrEmpty(usertypeJson.errors))
                        {
                            try
                            {
                                // Failures in this secondary parse are swallowed, and
                                // bInvalidToken keeps whatever value it had.
                                List<Dictionary<string, string>> errorMsg = JsonConvert.DeserializeObject<ErrorResponse>(response).errors;
                                if (errorMsg.Count > 0)
                                {
                                    foreach (KeyValuePair<string, string> item in errorMsg[0])
                                    {
                                        string strTemp = item.Value.ToString();
                                        if (strTemp.Contains("Error: No such Active Token Found") || strTemp.Contains(Properties.strings.Strings_NoTokenFound))
                                        {
                                            bInvalidToken = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Logout on an invalid token happens only when the "Login" key of
                    // "DesktopIconClick" is "true".
                    if (bInvalidToken && ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    {
                        string strAutoUpdateConfigure = string.Empty;
                        strAutoUpdateConfigure = ConfigurationIniFile.GetInstance.Read("AutoUpdateConfigure", "General Settings");
                        // An empty or "0" AutoUpdateConfigure allows the logout path. Any other
                        // value only logs and falls through to the general log line below.
                        if (string.IsNullOrEmpty(strAutoUpdateConfigure) || strAutoUpdateConfigure == "0")
                        {
                            // Even with an invalid token, the user is signed out only when
                            // ShowInvalidTokenPopup is "true"; otherwise the logout is only
                            // logged.
                            if (ConfigurationIniFile.GetInstance.Read("ShowInvalidTokenPopup", "General Settings") == "true")
                            {
                                ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", strLoggedInUser);
                                Log.WriteLogFile("Logout initiated due to invalid token");
                                // LogoutRememberMeUntick runs synchronously on the UI thread
                                // through Invoke. After it returns, the dequeue and websocket
                                // refresh threads are aborted and the tree view is cleared.
                                Application.Current?.Dispatcher?.Invoke(() =>
                                {
                                    LogoutRememberMeUntick();
                                });
                                ThreadFunctions.AbortThread(ref objListOfThreads.DequeueThread);
                                ThreadFunctions.AbortThread(ref objListOfThreads.SuiteWebsocketForRefreshThread);
                                ClearTreeViewItems();
                            }
                            else
                            {
                                Log.WriteLogFile("*****Ignoring Logout even though invalid token - Since UI is launched without user involement - GUT1");
                            }

                            // Both branches return here, so after an invalid token with
                            // auto-update off, the second block does not apply any data.
                            return;
                        }

                        Log.WriteLogFile("AutoUpdateConfigure is true (GU), so not dispalying token inavalid alert");
                    }

                    // Reached for any other failure. Execution then continues into the second
                    // block if usertypeJson was deserialized.
                    Log.WriteLogFile("Exception # GetUserInformation 3: " + e.Message);
                }

                try
                {
                    // This also runs after the first block threw, as long as deserialization
                    // itself succeeded.
                    if (usertypeJson != null)
                    {
                        try
                        {
                            // Preferences are applied first: UpdateUserPreference writes SubAdmin,
                            // SubUser and GroupSubAdmin, and the userType branches below then
                            // overwrite or re-read those keys. Its boolean result is not checked,
                            // so the steps below run either way.
                            UpdateUserPreference(usertypeJson.message.userPreferences);
                            // The stored plan and the current user type are read before plan_desc
                            // is rewritten, so that changes can be detected.
                            string existingUserTypeDesc = ConfigurationIniFile.GetInstance.Read("plan_desc", strLoggedInUser);
                            string currentUserType = GetCurrentuserType();

                            if (usertypeJson.message.user_type_info1.plan_desc != null)
                            {
                                // A plan change is flagged only when an earlier plan was stored
                                // and differs ignoring case. It sets the class field
                                // bUserAccountPlaneChanged. On first run nothing is flagged.
                                if (!string.IsNullOrEmpty(existingUserTypeDesc) && (existingUserTypeDesc.ToLower() != usertypeJson.message.user_type_info1.plan_desc.ToLower()))
                                {
                                    Log.WriteLogFile("User account plan changed form [" + existingUserTypeDesc + "] to [" + usertypeJson.message.user_type_info1.plan_desc + "]");
                                    bUserAccountPlaneChanged = true;
                                }

                                // A user type change is only logged. The role flags below are
                                // rewritten regardless.
                                if (!string.IsNullOrEmpty(currentUserType) && (currentUserType.ToLower() != usertypeJson.message.user_type_info1.userType.ToLower()))
                                {
                                    Log.WriteLogFile("User type changed.. current type [" + currentUserType + "] and changed to [" + usertypeJson.message.user_type_info1.userType + "]");
                                }

                                // Plan description and name are stored lower-cased, which is what
                                // the "enterprise" comparisons here and in
                                // UpdateUserComputerSettings rely on.
                                ConfigurationIniFile.GetInstance.Write("plan_desc", usertypeJson.message.user_type_info1.plan_desc.ToLower(), strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("plan_name", usertypeJson.message.user_type_info1.plan_name.ToLower(), strLoggedInUser);
                                try
                                {
                                    // For enterprise plans, sys_auth goes to the "AWL" section
                                    // under a key equal to the user name: "1" stays "1" and any
                                    // other value becomes "0".
                                    if (usertypeJson.message.user_type_info1.plan_desc.ToLower() == "enterprise")
                                    {
                                        Log.WriteLogFile("^^^GetUserInformation - sysauth [" + usertypeJson.message.userComputerSettings.sys_auth.ToString() + "]");
                                        if (usertypeJson.message.userComputerSettings.sys_auth == "1")
                                        {
                                            ConfigurationIniFile.GetInstance.Write(strLoggedInUser, "1", "AWL");
                                        }
                                        else
                                        {
                                            ConfigurationIniFile.GetInstance.Write(strLoggedInUser, "0", "AWL");
                                        }
                                    }
                                }
                                catch (Exception comppe)
                                {
                                    Log.WriteLogFile("Exception @ while reading comp_pref [" + comppe.ToString() + "]");
                                }
                            }

                            // Stays empty for an unrecognized user type, so EntepriseUser is not
                            // written in that case.
                            string strEnterPrise = string.Empty;

                            // Each of the four recognized type strings, compared lower-cased, sets
                            // its own flag to "1" and the other role flags to "0". Sub user and
                            // admin sub user re-write the GroupSubAdmin value that
                            // UpdateUserPreference just derived from comp_pref.
                            if (usertypeJson.message.user_type_info1.userType.ToLower() == "sub user")
                            {
                                ConfigurationIniFile.GetInstance.Write("SubUser", "1", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("SuperAdmin", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("User", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("SubAdmin", "0", strLoggedInUser);
                                strEnterPrise = "1";
                                if (ConfigurationIniFile.GetInstance.Read("GroupSubAdmin", strLoggedInUser) == "1")
                                {
                                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "1", strLoggedInUser);
                                    Log.WriteLogFile("Logged in user is subuser and group admin role");
                                }
                                else
                                {
                                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", strLoggedInUser);
                                    Log.WriteLogFile("Logged in user is subuser, not a group admin role");
                                }
                            }
                            else if (usertypeJson.message.user_type_info1.userType.ToLower() == "user")
                            {
                                ConfigurationIniFile.GetInstance.Write("User", "1", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("SubUser", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("SuperAdmin", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("SubAdmin", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", strLoggedInUser);
                                strEnterPrise = "0";
                            }
                            else if (usertypeJson.message.user_type_info1.userType.ToLower() == "admin sub user")
                            {
                                ConfigurationIniFile.GetInstance.Write("SubAdmin", "1", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("SubUser", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("User", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("SuperAdmin", "0", strLoggedInUser);
                                strEnterPrise = "1";
                                if (ConfigurationIniFile.GetInstance.Read("GroupSubAdmin", strLoggedInUser) == "1")
                                {
                                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "1", strLoggedInUser);
                                    Log.WriteLogFile("Logged in user is subadmin and group admin role");
                                }
                                else
                                {
                                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", strLoggedInUser);
                                    Log.WriteLogFile("Logged in user is subAdmin, not a group admin role");
                                }
                            }
                            else if (usertypeJson.message.user_type_info1.userType.ToLower() == "super admin")
                            {
                                ConfigurationIniFile.GetInstance.Write("SuperAdmin", "1", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("SubUser", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("User", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("SubAdmin", "0", strLoggedInUser);
                                ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", strLoggedInUser);
                                strEnterPrise = "1";
                            }

                            // ecomflag is always overwritten. An "S" value sets FreeSubUser to
                            // "1"; other values leave FreeSubUser unchanged rather than clearing
                            // it.
                            ConfigurationIniFile.GetInstance.Write("ecomflag", usertypeJson.message.user_type_info1.ecomFlag, strLoggedInUser);
                            if (usertypeJson.message.user_type_info1.ecomFlag == "S" && !bIsLogout)
                            {
                                ConfigurationIniFile.GetInstance.Write("FreeSubUser", "1", strLoggedInUser);
                            }

                            // A link process skips every machine-wide write below ("enterprise",
                            // "General Settings" and "Broker"). Only the user-level computer
                            // settings are still applied.
                            if (!WebLauncher.IsLinkProcess)
                            {
                                if (!string.IsNullOrEmpty(strEnterPrise))
                                {
                                    // EntepriseUser is stored in the shared "enterprise" section,
                                    // not per user.
                                    ConfigurationIniFile.GetInstance.Write("EntepriseUser", strEnterPrise, "enterprise");
                                }

                                ConfigurationIniFile.GetInstance.Write("AccountStatus", usertypeJson.message.user_type_info1.account_status, "General Settings");
                                // Only "yes" (any case) writes PlanType. Any other value leaves
                                // the previous PlanType in place.
                                if (usertypeJson.message.user_type_info1.paid_subscription.ToLower() == "yes")
                                {
                                    ConfigurationIniFile.GetInstance.Write("PlanType", "Paid User", "General Settings");
                                    Log.WriteLogFile("CalvaBex User paid_subscription: [" + usertypeJson.message.user_type_info1.paid_subscription + "] ");
                                }
                                else
                                {
                                    bIsLogout = false;
                                }

                                Log.WriteLogFile("broker_server [" + usertypeJson.message.user_type_info1.broker_server + "]");
                                // The broker address is compared with the stored WB value. When it
                                // changed and the machine is configured, ServiceStarted is written
                                // "0" and then "1" 100 ms later, so the key passes through 0
                                // before ending at 1.
                                if (ConfigurationIniFile.GetInstance.Read("WB", "Broker") != usertypeJson.message.user_type_info1.broker_server)
                                {
                                    ConfigurationIniFile.GetInstance.Write("WB", usertypeJson.message.user_type_info1.broker_server, "Broker");
                                    if (IsMachineConfigured())
                                    {
                                        ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                                        Thread.Sleep(100);
                                        ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                                    }
                                }
                                else
                                {
                                    Log.WriteLogFile("@@@@@ previous and current broker_server is same");
                                }
                            }

                            // Computer settings are applied last, after the role flags, because
                            // UpdateUserComputerSettings reads the SubUser and plan_desc values
                            // written above.
                            UpdateUserComputerSettings(usertypeJson.message.userComputerSettings, true);
                        }
                        catch (Exception errre)
                        {
                            // Any failure in applying the data is logged together with the full
                            // response text.
                            Log.WriteLogFile("E @ PGUT: [" + errre.ToString() + "][" + response + "]");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("Exception # GetUserInformation 1: " + e.ToString());
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Exception getting usertype from result: " + response);
                Log.WriteLogFile("Error-" + e.Message);
            }
        }

        /// <summary>
        /// Writes session policy keys for the user's section and, in a link process, repeats the
        /// same writes into a "WebLauncher" section. Sub users get the server's values; every other
        /// role gets fixed defaults. Each section then signals the file-transfer policy event. The
        /// preferences UI reload is requested once, after the loop, and only outside a link
        /// process.
        /// </summary>
        public void UpdateUserComputerSettings(UserComputerSettingsJson userComputerSettings, bool isUserTypeApiCall)
        {
            try
            {
                string strLoggedInUser = GetLoggedInUserName();
                List<string> lstWriteSection = new List<string>() { strLoggedInUser };
                if (WebLauncher.IsLinkProcess)
                {
                    lstWriteSection.Add("WebLauncher");
                }

                foreach (string strSection in lstWriteSection)
                {
                    // Reset for each section, so the list refresh depends on the previous
                    // indicator value stored in that particular section.
                    bool insessionChanged = false;
                    // The SubUser flag is always read from the user's section, not strSection, so
                    // every section written takes the same branch.
                    if (ConfigurationIniFile.GetInstance.Read("SubUser", strLoggedInUser) == "1")
                    {
                        // file_transfer "1" stores "1", any other non-empty value stores "0", and
                        // a missing value also stores "1".
                        if (!string.IsNullOrEmpty(userComputerSettings.file_transfer))
                        {
                            if (userComputerSettings.file_transfer.ToString() == "1")
                            {
                                ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", strSection);
                            }
                            else
                            {
                                ConfigurationIniFile.GetInstance.Write("FTAllowed", "0", strSection);
                            }
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", strSection);
                        }

                        // These settings are written only when the server sent them; a missing
                        // value keeps whatever was stored before.
                        if (!string.IsNullOrEmpty(userComputerSettings.concurrent_remote_sessions))
                        {
                            ConfigurationIniFile.GetInstance.Write("concurrent_remote_sessions", userComputerSettings.concurrent_remote_sessions, strSection);
                        }

                        if (!string.IsNullOrEmpty(userComputerSettings.remote_reboot))
                        {
                            ConfigurationIniFile.GetInstance.Write("RemoteReboot", userComputerSettings.remote_reboot.ToString(), strSection);
                        }

                        if (!string.IsNullOrEmpty(userComputerSettings.session_recording))
                        {
                            ConfigurationIniFile.GetInstance.Write("session_recording", userComputerSettings.session_recording.ToString(), strSection);
                        }

                        if (!string.IsNullOrEmpty(userComputerSettings.video_chat_presession))
                        {
                            ConfigurationIniFile.GetInstance.Write("video_chat_presession", userComputerSettings.video_chat_presession.ToString(), strSection);
                        }

                        if (!string.IsNullOrEmpty(userComputerSettings.remote_print))
                        {
                            ConfigurationIniFile.GetInstance.Write("remote_print", userComputerSettings.remote_print, strSection);

                            // Outside a link process, remote_print is also copied to the shared
                            // "enterprise" section unless the User flag is "1".
                            if (!WebLauncher.IsLinkProcess && ConfigurationIniFile.GetInstance.Read("User", strLoggedInUser) != "1")
                            {
                                ConfigurationIniFile.GetInstance.Write("remote_print", userComputerSettings.remote_print, "enterprise");
                            }
                        }
                        if (!string.IsNullOrEmpty(userComputerSettings.in_session_indicator))
                        {
                            // The previous indicator value is read before the overwrite so that a
                            // change can be detected.
                            string previousInsessionIndicatorForTheUser = ConfigurationIniFile.GetInstance.Read("in-session_indicator", strSection);

                            ConfigurationIniFile.GetInstance.Write("in-session_indicator", userComputerSettings.in_session_indicator, strSection);
                            // With no stored value, only a new "0" counts as a change. Empty then
                            // "1" is not a change, empty then "0" is, and "1" then "0" is.
                            if (string.IsNullOrEmpty(previousInsessionIndicatorForTheUser))
                            {
                                if (userComputerSettings.in_session_indicator == "0")
                                {
                                    Log.WriteLogFile(
                                        "previous Insession Indicator : " + previousInsessionIndicatorForTheUser +
                                        ", updated Insession Indicator : " + userComputerSettings.in_session_indicator +
                                        " - changed");
                                    insessionChanged = true;
                                }
                            }
                            else
                                if (previousInsessionIndicatorForTheUser != userComputerSettings.in_session_indicator)
                            {
                                Log.WriteLogFile(
                                    "previous Insession Indicator : " + previousInsessionIndicatorForTheUser +
                                    ", updated Insession Indicator : " + userComputerSettings.in_session_indicator +
                                    " - changed");
                                insessionChanged = true;
                            }
                        }
                        if (!string.IsNullOrEmpty(userComputerSettings.remote_sound))
                        {
                            ConfigurationIniFile.GetInstance.Write("ResumeSound", userComputerSettings.remote_sound, strSection);
                        }

                        // Unlike the settings above, these keys are always written: a null from
                        // the server becomes an empty string and clears the old value.
                        ConfigurationIniFile.GetInstance.Write("access_control_viewonly", userComputerSettings.access_control_viewonly ?? string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("send_key_combinations", userComputerSettings.send_key_combinations ?? string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("stop_pause_session_recording", userComputerSettings.stop_pause_session_recording ?? string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("show_partner_cursor", userComputerSettings.show_partner_cursor ?? string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("web_copy_paste", userComputerSettings.copy_paste ?? string.Empty, strSection);
                        string auto_start = userComputerSettings.autostart_session_recording_manage;
                        // The auto-start mode is kept only when auto-start is managed ("1").
                        // Otherwise an empty mode is stored, even if the server sent one.
                        string startMode = auto_start == "1" ? userComputerSettings.autostart_session_recording : string.Empty;

                        ConfigurationIniFile.GetInstance.Write("autostart_session_recording_manage", auto_start ?? string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("autostart_session_recording", startMode ?? string.Empty, strSection);
                        string sessionQualityEnabled = userComputerSettings.session_quality_enabled;
                        // Session quality works the same way: the mode is stored only when
                        // session_quality_enabled is "1".
                        string sessionQualityMode = sessionQualityEnabled == "1" ? userComputerSettings.session_quality_mode : string.Empty;
                        ConfigurationIniFile.GetInstance.Write("session_quality_enabled", sessionQualityEnabled ?? string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("session_quality_mode", sessionQualityMode ?? string.Empty, strSection);

                        ConfigurationIniFile.GetInstance.Write("web_block_remote_input", userComputerSettings.block_remote_input ?? string.Empty, strSection);
                    }
                    else
                    {
                        // Non-sub users get fixed defaults: each permission key is set to "1" and
                        // the policy strings are cleared. The in-session indicator is forced to
                        // "1" here without change detection, so no list refresh follows.
                        ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", strSection);
                        ConfigurationIniFile.GetInstance.Write("concurrent_remote_sessions", "1", strSection);
                        ConfigurationIniFile.GetInstance.Write("RemoteReboot", "1", strSection);
                        ConfigurationIniFile.GetInstance.Write("session_recording", "1", strSection);
                        ConfigurationIniFile.GetInstance.Write("video_chat_presession", "1", strSection);
                        ConfigurationIniFile.GetInstance.Write("remote_print", "1", strSection);
                        ConfigurationIniFile.GetInstance.Write("in-session_indicator", "1", strSection);
                        ConfigurationIniFile.GetInstance.Write("ResumeSound", "1", strSection);
                        ConfigurationIniFile.GetInstance.Write("access_control_viewonly", string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("send_key_combinations", string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("stop_pause_session_recording", string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("show_partner_cursor", string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("web_copy_paste", string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("autostart_session_recording_manage", string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("autostart_session_recording", string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("session_quality_enabled", string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("session_quality_mode", string.Empty, strSection);
                        ConfigurationIniFile.GetInstance.Write("web_block_remote_input", string.Empty, strSection);
                    }

                    // Uses the plan_desc stored earlier by ParseGetUserTypeURLResponse. Here the
                    // "AWL" key is strSection, so a link process also writes a "WebLauncher" key.
                    if (ConfigurationIniFile.GetInstance.Read("plan_desc", strLoggedInUser).ToLower() == "enterprise")
                    {
                        if (userComputerSettings.sys_auth == "1")
                        {
                            ConfigurationIniFile.GetInstance.Write(strSection, "1", "AWL");
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write(strSection, "0", "AWL");
                        }
                    }

                    try
                    {
                        // Signals the named global event for a file-transfer policy change once
                        // per section. Any failure to obtain or set the event is ignored.
                        ShortcutFeatureMethods.GetInstance.GetGlobalEventHandle(PredefinedGlobalEvents.GetInstance.EVENT_FT_POLICY_CHANGE).Set();
                    }
                    catch (Exception)
                    {
                    }

                    // A link process always writes BHS and BRI as "1" in the "WebLauncher" section
                    // and never refreshes the host lists.
                    if (WebLauncher.IsLinkProcess)
                    {
                        ConfigurationIniFile.GetInstance.Write("BHS", "1", "WebLauncher");
                        ConfigurationIniFile.GetInstance.Write("BRI", "1", "WebLauncher");
                    }
                    else
                    if (insessionChanged && IsRegularHost() == false)
                    {
                        Log.WriteLogFile("InSession Indicator Changed So ReMapping");
                        Thread th = new Thread(() =>
                        {
                            UpdateListForInsessionIndicatorChange();
                        });
                        th.SetApartmentState(ApartmentState.STA);
                        th.Start();
                    }
                }

                if (!WebLauncher.IsLinkProcess)
                {
                    UpdatePreferenceUIToReload();
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ userComputerSettings parsing [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Returns false only when an SSO flag change starts a logout. It returns true when
        /// preferences are null, when it finishes normally, and after a logged exception.
        /// </summary>
        private bool UpdateUserPreference(UpdateUserSettings userPreferences)
        {
            string dispMsg;
            try
            {
                if (userPreferences != null)
                {
                    string strLoggedInUser = GetLoggedInUserName();

                    // These role flags are provisional: the userType branches in
                    // ParseGetUserTypeURLResponse run afterwards and overwrite them.
                    if (userPreferences.is_admin == true)
                    {
                        ConfigurationIniFile.GetInstance.Write("SubAdmin", "1", strLoggedInUser);
                        ConfigurationIniFile.GetInstance.Write("SubUser", "0", strLoggedInUser);
                    }
                    else
                    {
                        ConfigurationIniFile.GetInstance.Write("SubAdmin", "0", strLoggedInUser);
                        ConfigurationIniFile.GetInstance.Write("SubUser", "1", strLoggedInUser);
                    }

                    ConfigurationIniFile.GetInstance.Write("delete_computer", userPreferences.delete_computer.ToString(), strLoggedInUser);

                    string existingMRASettigsinINI = string.Empty;
                    // The stored SSO flag is read before it is written, so that a server-side
                    // change can be detected.
                    existingMRASettigsinINI = ConfigurationIniFile.GetInstance.Read("sso_flag", strLoggedInUser);
                    string UpdatedMRASettings = string.Empty;
                    UpdatedMRASettings = userPreferences.sso_flag.ToString();
                    if (!string.IsNullOrEmpty(UpdatedMRASettings) && !WebLauncher.IsLinkProcess)
                    {
                        // The SSO flag is compared ignoring case: stored "true" with new "True"
                        // counts as unchanged. A first run (empty stored value) or an unchanged
                        // flag stores the value and resets LogoutRequired to "0".
                        if (string.IsNullOrEmpty(existingMRASettigsinINI) || existingMRASettigsinINI.ToLower() == UpdatedMRASettings.ToLower())
                        {
                            ConfigurationIniFile.GetInstance.Write("sso_flag", UpdatedMRASettings.ToLower(), strLoggedInUser);
                            ConfigurationIniFile.GetInstance.Write("LogoutRequired", "0", strLoggedInUser);
                        }
                        else
                            if (!string.IsNullOrEmpty(existingMRASettigsinINI))
                        {
                            Log.WriteLogFile("SSO accoutn preferences changed ");
                            ConfigurationIniFile.GetInstance.Write("sso_flag", UpdatedMRASettings.ToLower(), strLoggedInUser);
                            ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", strLoggedInUser);
                            dispMsg = Properties.strings.String_TheSsoSettingsForYourAccountHaveBeenUpdatedMessage;
                            Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName
                                    (), dispMsg, RPCMessageBoxOperation.LogOutInvalidToken))
                                {
                                    LogoutRememberMeUntick();
                                }
                            });

                            ClearTreeViewItems();
                            ThreadFunctions.AbortThread(ref objListOfThreads.DequeueThread);
                            ThreadFunctions.AbortThread(ref objListOfThreads.SuiteWebsocketForRefreshThread);
                            // Returning false here skips the comp_pref and 2FA writes for this
                            // response.
                            return false;
                        }
                    }

                    // "Groups" sets GroupSubAdmin to "1", "All Comps" or "Selected Comps" set it
                    // to "0", and any other value leaves it unchanged. comp_pref itself is stored
                    // as received.
                    if (userPreferences.comp_pref == "Groups")
                    {
                        ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "1", strLoggedInUser);
                    }
                    else if (userPreferences.comp_pref == "All Comps" || userPreferences.comp_pref == "Selected Comps")
                    {
                        ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", strLoggedInUser);
                    }

                    ConfigurationIniFile.GetInstance.Write("comp_pref", userPreferences.comp_pref, strLoggedInUser);
                    // This overwrites the 2fa_enabled value that ParseGetUserTypeURLResponse
                    // compared and stored moments earlier. That comparison lower-cases the stored
                    // text, so letter case here does not affect the next check.
                    ConfigurationIniFile.GetInstance.Write("2fa_enabled", userPreferences.status_2FA.ToString(), strLoggedInUser);
                }
            }
            catch (Exception errre)
            {
                Log.WriteLogFile("E @ UUP [" + errre.ToString());
            }

            return true;
        }

        /// <summary>
        /// Reads the indicator from the section named by the Username key of "DesktopIconClick".
        /// Any value other than "0", including empty, re-enables the indicator; "0" disables it.
        /// Returns true when at least one host was changed. A failure, such as a null list, is
        /// logged and returns false.
        /// </summary>
        private bool UpdateInsessionIndicator(List<RemoteHostModel> hostDetailsList)
        {
            try
            {
                string strLoggedInUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (ConfigurationIniFile.GetInstance.Read("in-session_indicator", strLoggedInUser) != "0")
                {
                    // Hosts whose indicator had been disabled go back to the session-running state
                    // with its icon and spinner.
                    List<RemoteHostModel> lstInsessions = hostDetailsList.Where(x => x.DisableInsessionIndicator == true).ToList();
                    lstInsessions.ForEach(y =>
                    {
                        y.HostStatus = (int)RemoteHostStatus.RemoteSessionRunning;
                        y.DisableInsessionIndicator = false;
                        y.MachineIcon = PopulateListItems.GetInstance.GetMachineIcon(y.HostOS, (int)RemoteHostStatus.RemoteSessionRunning);

                        y.ShowInsessionSpinIcon = Visibility.Visible;
                        // The end-session control is hidden for hosts where
                        // VersionCheckForHostSupportM2O returns true.
                        y.ShowEndSession = VersionCheckForHostSupportM2O(y.iHostVersion, y.HostOS) ? Visibility.Collapsed : Visibility.Visible;
                    });
                    return lstInsessions.Count > 0;
                }
                else
                {
                    // With the indicator off, every host shown as session-running is set back to
                    // Online, and DisableInsessionIndicator marks it so the other branch can
                    // restore it later.
                    List<RemoteHostModel> lstInsessions = hostDetailsList.Where(x => x.HostStatus == (int)RemoteHostStatus.RemoteSessionRunning).ToList();
                    lstInsessions.ForEach(y =>
                    {
                        y.HostStatus = (int)RemoteHostStatus.Online;
                        y.DisableInsessionIndicator = true;
                        y.MachineIcon = PopulateListItems.GetInstance.GetMachineIcon(y.HostOS, (int)RemoteHostStatus.Online);
                        y.ShowInsessionSpinIcon = Visibility.Collapsed;
                        y.ShowEndSession = Visibility.Collapsed;
                    });
                    return lstInsessions.Count > 0;
                }
            }
            catch (Exception er)
            {
                Log.WriteLogFile("E @ UpdateInsessionIndicator [" + er.ToString() + "]");
            }

            return false;
        }

        /// <summary>
        /// Runs on the STA thread started by UpdateUserComputerSettings. A tree view is rebuilt
        /// only when UpdateInsessionIndicator changed a host in that list, and it auto-resizes when
        /// its displayed collection is null or empty.
        /// </summary>
        private void UpdateListForInsessionIndicatorChange()
        {
            try
            {
                if (UpdateInsessionIndicator(CompleteHostList))
                {
                    bool autoresize = RemoteHostObsColData == null || RemoteHostObsColData.Count == 0;
                    PopulateTreeView(autoresize, false);
                }

                // Because of short-circuit evaluation, the scheduler list is not touched at all
                // for users without schedule access.
                if (IsScheduleAccessUser() && UpdateInsessionIndicator(CompleteHostListScheduler))
                {
                    bool autoresize = RemoteHostObsColDataScheduler == null || RemoteHostObsColDataScheduler.Count == 0;
                    PopulateSchedulerTreeView(autoresize, false, false);
                }
            }
            catch (Exception er)
            {
                Log.WriteLogFile("E @ UpdateListForInSessionIndicatorChange [" + er.ToString() + "]");
            }
        }


        #endregion

        #region Virtual Driver Data from Service

        public void ValidatePublicIP()
        {
            try
            {
                string _ip = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
                if (string.IsNullOrEmpty(_ip) || _ip == "1.1.1.1" || WebLauncher.IsLinkProcess)
                {
                    string IP = CommonMethods.GetInstance.GetPublicIP();
                    Log.WriteLogFile("PublicIP from JSP [" + IP + "]");
                    if (!string.IsNullOrEmpty(IP))
                    {
                        ConfigurationIniFile.GetInstance.Write("IP", IP, "General Settings");
                    }
                    else
                    {
                        try
                        {
                            Thread.Sleep(100);
                            IP = CommonMethods.GetInstance.GetPublicIP();
                            if (!string.IsNullOrEmpty(IP))
                            {
                                ConfigurationIniFile.GetInstance.Write("IP", IP, "General Settings");
                            }
                            else
                            {
                                Log.WriteLogFile("GetPublicIP api not retuned any value, so writing localip in ini file");
                                string sLocalIPV4Address = CommonMethods.GetInstance.GetLocalIPv4(NetworkInterfaceType.Ethernet);
                                if (!string.IsNullOrEmpty(sLocalIPV4Address))
                                {
                                    ConfigurationIniFile.GetInstance.Write("IP", sLocalIPV4Address, "General Settings");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLogFile("E @ ValidatePublicIP 1 [" + e.ToString() + "]");
                        }
                    }
                }
            }
            catch (Exception er)
            {
                Log.WriteLogFile("E @ ValidatePublicIP : " + er.ToString());
            }
        }

        /// <summary>
        /// Waits in a loop for a named event from the viewer service and reloads the virtual
        /// display data each time it fires. A ThreadAbortException ends the loop. Failures while
        /// setting up the wait are retried after one second, up to five in total; the counter is
        /// never reset, and failures inside the inner loop are not counted.
        /// </summary>
        private void WaitForVirtualDriverModifiedEventFromViewerService()
        {
            int i = 0;

            while (true)
            {
                try
                {
                // A named EventWaitHandle opens the system-wide event if it already exists and
                // creates it otherwise. Manual-reset mode keeps it signaled until Reset is called.
                EventWaitHandle eh = new EventWaitHandle(//// waiting
                false, EventResetMode.ManualReset,
                PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE);
                while (true)
                {
                    try
                    {
                        Log.WriteLogFile("Wait For Virtual Driver Modified Event From VService Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE);
                        eh.WaitOne();
                        Log.WriteLogFile("Wait For Virtual Driver Modified Event From VService Waiting Received : " + PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE);
                        // Resetting is required with a manual-reset event. Without it, WaitOne
                        // would return at once on every pass and the reload would run
                        // continuously.
                        eh.Reset();

                        // The reload is done through the UI dispatcher and is skipped when no
                        // virtual display object exists. The event is still consumed in that case.
                        if (VirtualDisplayObj != null)
                        {
                            Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                VirtualDisplayObj.UpdateAddDisplayDriver();
                                VirtualDisplayObj.LoadVirtualMonitorData();
                            });
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // The handle is closed and the method returns, so an abort during the wait
                        // stops both loops.
                        eh.Close();
                        return;
                    }
                    catch (Exception me)
                    {
                        // Errors during one reload are logged, and the inner loop keeps waiting on
                        // the same handle.
                        Log.WriteLogFile("E @ at Wait for Virtual Driver Modified Event : [" + me.ToString() + "]");
                    }
                }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    i++;
                    // The counter includes the current failure, so the fifth failed setup attempt
                    // ends the method.
                    Log.WriteLogFile("Exception while Wait For Virtual Driver Modified Event event (" + i + ") at WaitForVirtualDriverModifiedEventFromService: [" + e.ToString() + "]");

                    if (i < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        #endregion

    }
}
