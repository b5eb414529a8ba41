#region
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Drawing.Imaging;
using System.Web;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Web.Configuration;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Threading.Timer;
using WinForms = System.Windows.Forms;
using System.IO.Compression;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
#endregion


namespace GalviRio
{
    public partial class RemotePCMainUI : INotifyPropertyChanged
    {
        /// <summary>
        /// Runs only for a default deployment package installed through an MSI. A null anywhere in
        /// the message chain counts as not default, so once past the first check root.message is
        /// known to be non-null and its username and group_info can be read directly further down.
        /// </summary>
        private void HandleMsiDefaultPackageParams(DeployementDetailsResponse root)
        {
            if (root.message?.deployment_info?.userDeploymentInfo?.defaultDeploymentPackage != true)
            {
                Log.WriteLogFile("Installed custom package");
                return;
            }
            Log.WriteLogFile("Installed default package");
            // MSI values are applied only when the host was launched from an MSI installation;
            // otherwise the method stops after logging.
            if (!IsLaunchedFromMSIInstallation)
            {
                Log.WriteLogFile("No parameters from msi");
                return;
            }
            Log.WriteLogFile("Installation through msi");
            //AllowDenyRequest_ (actions)
            string sHostAllowDeny_ = ConfigurationIniFile.GetInstance.Read("HostAllowDeny", "RPCEnterpriseMSI");
            string sHostAllowDenyAction_ = ConfigurationIniFile.GetInstance.Read("HostAllowDenyAction", "RPCEnterpriseMSI");
            Log.WriteLogFile($"HostAllowDeny from msi [{sHostAllowDeny_}]");
            // Only the literal "1" enables connection permissions; any other value, including
            // empty, falls to the else branch and writes HostAllowDeny "0".
            if (!string.IsNullOrEmpty(sHostAllowDeny_) && sHostAllowDeny_ == "1")
            {
                // bAllow is taken from the raw action number before clamping. "0" or a negative
                // number disables permissions, while an out-of-range positive such as "7" still
                // allows and is then stored as action 1. An unparsable value becomes 1 and
                // therefore allows.
                if (!int.TryParse(sHostAllowDenyAction_, out int iActionNo)) iActionNo = 1;
                bool bAllow = (iActionNo > 0);
                if ((iActionNo < 1) || (iActionNo > 3)) iActionNo = 1; //Default is Allow permissions
                ConfigurationIniFile.GetInstance.Write("HostAllowDeny", bAllow ? "1" : "0", "UserAccess");
                // The action is written only when permissions are on, so disabling leaves any
                // earlier HostAllowDenyAction in the UserAccess section as it was.
                if (bAllow)
                    ConfigurationIniFile.GetInstance.Write("HostAllowDenyAction", iActionNo.ToString(), "UserAccess");
                Log.WriteLogFile(bAllow ? ("connection permissions enabled option " + iActionNo + "- CDI") : ("connection permissions disabled" + " - CDI"));
            }
            else
                ConfigurationIniFile.GetInstance.Write("HostAllowDeny", "0", "UserAccess"); //To disable con.req.perms
            //    LockOnSessionEnd_ = (actions)
            string sLockOnSessionEnd_ = ConfigurationIniFile.GetInstance.Read("LockOnSessionEndMSI", "RPCEnterpriseMSI");
            // An empty MSI value leaves the user's lock_on_session_end untouched; any non-empty
            // value other than "1" writes "0".
            if (!string.IsNullOrEmpty(sLockOnSessionEnd_))
            {
                Log.WriteLogFile($"Lock_on_session_end from msi [{sLockOnSessionEnd_}]");
                bool bLockOnSessionEnd = (sLockOnSessionEnd_ == "1");
                ConfigurationIniFile.GetInstance.Write("lock_on_session_end", bLockOnSessionEnd ? "1" : "0", root.message.username);
            }
            // The Unicode store is read first so non-ASCII computer names are kept, with the plain
            // INI reader used only when the Unicode read comes back empty.
            string sComputername_ = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Computername", "RPCEnterpriseMSI");
            if (string.IsNullOrEmpty(sComputername_))
            {
                sComputername_ = ConfigurationIniFile.GetInstance.Read("Computername", "RPCEnterpriseMSI");
            }
            Log.WriteLogFile($"Computername from msi [{sComputername_}]");
            if (!string.IsNullOrEmpty(sComputername_))
            {
                // Only a name that differs from the current Host Description is written. It goes
                // to both description keys in both the plain and Unicode stores, so the two stores
                // stay in step.
                if (sComputername_ != ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings"))
                {
                    ConfigurationIniFile.GetInstance.Write("Host Description", sComputername_, "RegSettings");
                    ConfigurationIniFile.GetInstance.Write("ScriptHostDesc", sComputername_, "RegSettings");
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("Host Description", sComputername_, "RegSettings");
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("ScriptHostDesc", sComputername_, "RegSettings");

                    //restarting service.
                    string sServiceType_ = ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim();
                    if (sServiceType_ == "2" || sServiceType_ == "3")
                    {
                        ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                        ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");

                        // The service is cycled with two signals: first 0/0 is written and the
                        // event set, then after a three-second pause 1/2 is written and the event
                        // set again. The pause separates the two states so each can be read before
                        // the next write replaces it.
                        EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_START1_TO_SERVICE);
                        ewh.Set();
                        Log.WriteLogFile("+++++ computername changed,so  - Setting Service start event 0/0");
                        Thread.Sleep(3000);
                        ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                        ConfigurationIniFile.GetInstance.Write("ServiceType", "2", "General Settings");
                        ewh = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_START1_TO_SERVICE);
                        ewh.Set();
                        Log.WriteLogFile("+++++ computername changed,after updation  - Setting Service start event 1/2");
                    }
                }
                else
                {
                    Log.WriteLogFile($"Computername from msi and existing name are same, so ignoring this");
                }
                // The MSI Computername is deleted from both stores whether or not it differed, so
                // the value is consumed once and a later run does not apply it again.
                ConfigurationIniFileForUnicode.GetInstance.DeleteKey("Computername", "RPCEnterpriseMSI");
                ConfigurationIniFile.GetInstance.DeleteKey("Computername", "RPCEnterpriseMSI");
            }
            //    HideTray_ = (actions)
            string sHideTray_ = ConfigurationIniFile.GetInstance.Read("HideTray", "RPCEnterpriseMSI");
            Log.WriteLogFile($"HideTray from msi [{sHideTray_}]");
            // HideTray "1" stores "1"; any other non-empty value clears hideTray to empty, and an
            // empty value leaves hideTray alone.
            if (!string.IsNullOrEmpty(sHideTray_))
            {
                ConfigurationIniFile.GetInstance.Write("hideTray", sHideTray_ == "1" ? "1" : string.Empty, "RPCEnterprise");
            }
            
            // Groupname is read from RPCEnterprise, not from the MSI section; a non-blank value
            // sets IsGroupnameFromMSI, which other code in this class can read.
            string sGroupname_ = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Groupname", "RPCEnterprise");
            if (!string.IsNullOrWhiteSpace(sGroupname_))
            {
                IsGroupnameFromMSI = true;  
                // A group_info of "-1" or empty is not stored for the user, but the broadcast text
                // below is still written.
                if (root.message.group_info != "-1" && !string.IsNullOrEmpty(root.message.group_info))
                {
                    ConfigurationIniFile.GetInstance.Write("group_info", root.message.group_info, root.message.username);
                }
                // The JSON is built by concatenation and stored under the username key of the
                // GroupInfo Broadcast section. A null group_info gives an empty group_info value,
                // because ?.Trim() yields null and string concatenation treats null as empty.
                string sJson = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"group_info\":\"" + (root.message.group_info)?.Trim() + "\"}}";
                ConfigurationIniFile.GetInstance.Write(root.message.username, sJson, "GroupInfo Broadcast");
                Log.WriteLogFile($"Groupname received from msi [{sGroupname_}] group_info [{root.message.group_info}] GroupInfo Broadcast [{sJson}]");
            }
        }

        /// <summary>
        /// Writes each deployment computer setting into the user's section. Each setting has its
        /// own try/catch, so a failure on one is logged and the rest still apply. The common rule:
        /// a true setting always writes the enabled value, and a false setting writes the disabled
        /// value only when bNeedRetainOldValues is false; when it is true the stored value is kept.
        /// </summary>
        private void ApplyDeploymentComputerSettings(string sUsername, bool bNeedRetainOldValues, DeploymentComputerSettings settings, UserDeploymentInfo userInfo)
        {
            try
            {
                // An enabled blank host screen sets both the local bhs_deployment flag and the
                // bhs_deploy_insession flag to "1".
                if (settings.blank_host_screen_insession == true)
                {
                    //For local
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", "1", sUsername);
                    //For server needs
                    ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", "1", sUsername);
                    //For RS to forclefully use this
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", "1", sUsername);
                }
                else
                {
                    // When retaining, both writes are skipped, so a previous "1" survives a
                    // package that has the option off.
                    if (!bNeedRetainOldValues)
                    {
                        //For server needs
                        ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", "0", sUsername);
                        ConfigurationIniFile.GetInstance.Write("bhs_deployment", "0", sUsername);
                    }
                    else
                    {
                        Log.WriteLogFile("Retain @ old blank_host_screen_insession value");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E@blank_host_screen_insession [{ex.ToString()}]");
            }
            try
            {
                // Idle timeout ignores bNeedRetainOldValues. The status is always written, and the
                // minutes are stored only when the status is on and cleared to empty otherwise.
                // For example, status true with 15 minutes writes "1" and "15", and status false
                // writes "0" and empty.
                var IdleStatus = settings.idle_timeout_status;
                ConfigurationIniFile.GetInstance.Write("Idle_timeout_status", IdleStatus ? "1" : "0", sUsername);
                if (IdleStatus)
                {
                    var timeOut = settings.idle_timeout_minutes;
                    ConfigurationIniFile.GetInstance.Write("idle_timeout_minutes", (timeOut.ToString()), sUsername);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("idle_timeout_minutes", string.Empty, sUsername);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E@idle_timeout_status [{ex.ToString()}]");
            }
            try
            {
                // Connection-request permissions touch the shared UserAccess section as well as
                // the user's section, so they are handled in ApplyConReqPermission under this
                // step's own try/catch.
                ApplyConReqPermission(sUsername, bNeedRetainOldValues, settings, userInfo);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E@ con_req_permission_status [{ex.ToString()}]");
            }
            try
            {
                // Inside this branch the ternary always yields "1"; a false value follows the
                // usual retain rule below.
                if (settings.block_remote_input)
                {
                    ConfigurationIniFile.GetInstance.Write("block_remote_input", settings.block_remote_input ? "1" : "0", sUsername);
                }
                else if (!bNeedRetainOldValues)
                {
                    ConfigurationIniFile.GetInstance.Write("block_remote_input", "0", sUsername);
                }
                else
                {
                    Log.WriteLogFile("Retain @ old block_remote_input value");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E@ block_remote_input [{ex.ToString()}]");
            }
            try
            {
                // Same retain rule for lock_on_session_end, a key that
                // HandleMsiDefaultPackageParams may also set from the MSI.
                if (settings.lock_host_screen_onsession_end)
                {
                    ConfigurationIniFile.GetInstance.Write("lock_on_session_end", "1", sUsername);
                    //When this flag is disabled to change the user need to do logoff and login
                    //And this is depends upon policy
                }
                else
                {
                    if (!bNeedRetainOldValues)
                    {
                        ConfigurationIniFile.GetInstance.Write("lock_on_session_end", "0", sUsername);
                    }
                    else
                    {
                        Log.WriteLogFile("Retain @ old lock_host_screen_onsession_end value");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E@ lock_host_screen_onsession_end [{ex.ToString()}]");
            }
            try
            {
                // Remote sound follows the same pattern through rs_deployment: "1" when enabled,
                // "0" when disabled and not retaining.
                if (settings.remote_sound)
                {
                    ConfigurationIniFile.GetInstance.Write("rs_deployment", "1", sUsername);
                }
                else
                {
                    if (!bNeedRetainOldValues)
                    {
                        ConfigurationIniFile.GetInstance.Write("rs_deployment", "0", sUsername);
                    }
                    else
                    {
                        Log.WriteLogFile("Retain @ old remote_sound value");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E@ remote_sound [{ex.ToString()}]");
            }
            try
            {
                // hideTray lives in the shared RPCEnterprise section, not the user's. An enabled
                // value is stored as bool.ToString(), which is "True", whereas
                // HandleMsiDefaultPackageParams stores "1"; clearing writes empty.
                if (settings.hide_tray)
                {
                    ConfigurationIniFile.GetInstance.Write("hideTray", settings.hide_tray.ToString(), "RPCEnterprise");
                }
                else 
                {
                    if(!bNeedRetainOldValues)
                    {
                        ConfigurationIniFile.GetInstance.Write("hideTray", string.Empty, "RPCEnterprise");
                        Log.WriteLogFile("Hide tray @ CDD - App");
                    }
                    else
                    {
                        Log.WriteLogFile("Retain @ old hide_tray value");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E@ hide_tray [{ex.ToString()}]");
            }
            // Only a custom package (defaultDeploymentPackage explicitly false) writes "1" or "0".
            // A default package or a null userInfo writes empty. This write runs outside any
            // try/catch and regardless of the retain flag.
            string sLockSettingsAdminOnlyDeployment = (userInfo?.defaultDeploymentPackage == false) ? (settings.lock_settings_admin_only) ? "1" : "0" : string.Empty;
            ConfigurationIniFile.GetInstance.Write("lock_settings_admin_only_deployment", sLockSettingsAdminOnlyDeployment, sUsername);
        }
        /// <summary>
        /// Enabled permissions always write cp_deployment "true", turn HostAllowDeny on and store
        /// con_req_permission as the action. Disabled permissions, when not retaining, are turned
        /// off for a custom package. For a default package they are turned off only if the
        /// previously installed package was custom, meaning the stored defaultDeploymentPackage
        /// marker is neither "true" nor empty.
        /// </summary>
        private void ApplyConReqPermission(string sUsername, bool bNeedRetainOldValues, DeploymentComputerSettings settings , UserDeploymentInfo userInfo)
        {
            if (settings.con_req_permission_status)
            {
                ConfigurationIniFile.GetInstance.Write("cp_deployment", "true", sUsername);  //"Con_req_permission"  - true
                ConfigurationIniFile.GetInstance.Write("HostAllowDeny", "1", "UserAccess");  //Permissions on
                // con_req_permission.ToString() is stored as given; unlike the MSI path in
                // HandleMsiDefaultPackageParams, no range check to 1–3 is made here.
                string htnt_action = settings.con_req_permission.ToString();
                ConfigurationIniFile.GetInstance.Write("HostAllowDenyAction", htnt_action, "UserAccess"); //Default permission
            }
            else
            {
                if (!bNeedRetainOldValues)
                {
                    if (!userInfo.defaultDeploymentPackage)
                    {
                        ConfigurationIniFile.GetInstance.Write("cp_deployment", "false", sUsername);
                        ConfigurationIniFile.GetInstance.Write("HostAllowDeny", "0", "UserAccess");
                    }
                    else
                    {
                        string sIsDefaultDeploymentpackage = ConfigurationIniFile.GetInstance.Read("defaultDeploymentPackage", "RPCEnterprise");
                        // An empty marker is treated like a previous default package, so
                        // installing a default package over a host with no marker leaves existing
                        // permissions alone.
                        if (sIsDefaultDeploymentpackage == "true" || string.IsNullOrEmpty(sIsDefaultDeploymentpackage))
                        {
                            Log.WriteLogFile("Installed Default package on default package");
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("cp_deployment", "false", sUsername);
                            ConfigurationIniFile.GetInstance.Write("HostAllowDeny", "0", "UserAccess");
                            Log.WriteLogFile("Installed Default package on custom package");
                        }
                    }
                }
                else
                {
                    Log.WriteLogFile("Retain @ old con_req_permission value");
                }
            }
        }

        //Appending suffix for customized deploymentpackage
        private string AppendRandomSuffix(string hostDesc)
        {
            // Keeps the result at most 50 characters and always appends at least one digit. A
            // 20-character name gets 5 digits (25 total), a 47-character name gets 3 (exactly 50),
            // and a 60-character name is cut to 44 and then gets 5 (49 total).
            if (hostDesc.Length >= 50)
            {
                hostDesc = hostDesc.Substring(0, 44);
            }


            // After truncation the length is at most 49. Lengths 45–49 are filled up to exactly
            // 50, and anything shorter takes five digits.
            int sLength = (hostDesc.Length >= 45) ? 50 - hostDesc.Length : 5;
            hostDesc = hostDesc + RandomString(sLength);
            return hostDesc;
        }

        /// <summary>
        /// Creates random string
        /// </summary>
        public string RandomString(int length)
        {
            // Builds length characters, each picked from the ten digits by the shared random
            // field, so the result is all digits. A zero length gives an empty string.
            try
            {
                const string chars = "0123456789";
                return new string(Enumerable.Repeat(chars, length)
                  .Select(s => s[random.Next(s.Length)]).ToArray());
            }
            catch (Exception ex)
            {
                // A negative length makes Enumerable.Repeat throw; the exception is logged and a
                // fixed digit string is returned, whose length does not follow the request.
                Log.WriteLogFile($"E @ RandomString [{ex.ToString()}]");
                return "010235"; //dummy substitute
            }
        }

        /// <summary>
        /// Decides whether settings that a new package turns off should keep their stored values.
        /// It reads the previous package marker and compares the stored deployment_id with
        /// DeployementID in RPCEnterprise. An empty marker means the earlier install has no marker
        /// and takes the first branch; otherwise the second branch decides from the marker and the
        /// IDs. Most not-retain cases call ResetPolicyAndStopServiceIfRunning, except
        /// custom-over-custom with equal IDs. On an exception, the value reached so far is
        /// returned.
        /// </summary>
        private bool DetermineRetainOldValues(bool defaultDeploymentPackage)
        {
            //vesion 5.10.3 N5 scenario1
            bool bNeedRetainOldValues = false;
            try
            {
                string sIsDefaultDeploymentpackage = ConfigurationIniFile.GetInstance.Read("defaultDeploymentPackage", "RPCEnterprise");
                Log.WriteLogFile($"IsPreviousPackageDefault [{sIsDefaultDeploymentpackage}]");
                string sOld_deployment_id = ConfigurationIniFile.GetInstance.Read("deployment_id", "RPCEnterprise").Trim();
                string sCurrent_Deployment_ID = ConfigurationIniFile.GetInstance.Read("DeployementID", "RPCEnterprise").Trim();
                // With no marker and both IDs present, equal IDs retain, and different IDs reset
                // the policy and do not retain.
                if (string.IsNullOrWhiteSpace(sIsDefaultDeploymentpackage))
                {
                    Log.WriteLogFile("@@@@Installing on topof pre-policy build");
                    Log.WriteLogFile($"@@@@Old_deployment_id [ {sOld_deployment_id} ] Current_Deployment_ID [ {sCurrent_Deployment_ID} ]");
                    if (!string.IsNullOrWhiteSpace(sOld_deployment_id) && !string.IsNullOrWhiteSpace(sCurrent_Deployment_ID))
                    {
                        if (sOld_deployment_id == sCurrent_Deployment_ID)
                        {
                            bNeedRetainOldValues = true;
                            Log.WriteLogFile("@@@@default on top of default - Retain values");
                        }
                        else
                        {
                            Log.WriteLogFile("@@@@default on top of default but different id - Not Retain values");
                            ResetPolicyAndStopServiceIfRunning("default on top of default but different id");
                        }
                    }
                    else
                    {
                        // The assignment inside the condition both stores defaultDeploymentPackage
                        // as the result and tests it, so a default package retains and a custom
                        // one resets.
                        if (bNeedRetainOldValues = defaultDeploymentPackage)
                        {
                            Log.WriteLogFile("@@@@ default on top of pre-policy default - Retain values");
                        }
                        else
                        {
                            Log.WriteLogFile("@@@@ custom on top of pre-policy default - Not Retain values");
                            ResetPolicyAndStopServiceIfRunning("custom on top of pre-policy default");
                        }
                    }
                    return bNeedRetainOldValues;
                }
                // Any marker other than "true" (case-insensitive) is taken to mean that the
                // previous package was custom.
                bool isPreviousPackageDefault = sIsDefaultDeploymentpackage.ToLower() == "true";

                Log.WriteLogFile("^^^^Installing on topof policy build");
                Log.WriteLogFile((isPreviousPackageDefault) ? "^^^^Previous package is default" : "^^^^Previous package is custom");
                Log.WriteLogFile($"^^^^Old_deployment_id [ {sOld_deployment_id} ] Current_Deployment_ID [ {sCurrent_Deployment_ID} ]");
                if (!string.IsNullOrWhiteSpace(sOld_deployment_id) && !string.IsNullOrWhiteSpace(sCurrent_Deployment_ID))
                {
                    if (sOld_deployment_id == sCurrent_Deployment_ID)
                    {
                        if (isPreviousPackageDefault)
                        {
                            bNeedRetainOldValues = true;
                            Log.WriteLogFile("^^^^^default on top of default - Retain values");
                        }
                        //Version 6.11.2- Custom with Auto Update issues
                        else
                        {
                            Log.WriteLogFile("^^^^previous and current custom id's are same");
                            string strInstallationType = ConfigurationIniFile.GetInstance.Read("InstallationType", "General Settings");
                            Log.WriteLogFile($"^^^^strInstallationType [ {strInstallationType} ]");
                            // An empty InstallationType leaves the result false, like a manual
                            // update; only the exact value "withoutdepolyementid" retains.
                            if (!string.IsNullOrWhiteSpace(strInstallationType))
                            {
                                if (strInstallationType == "withoutdepolyementid")
                                {
                                    bNeedRetainOldValues = true;
                                    Log.WriteLogFile("^^^^^custom on top of custom auto update - Retain values");
                                }
                                else
                                {
                                    Log.WriteLogFile("^^^^^custom on top of custom manual update - Not Retain values");
                                }
                            }
                        }
                    }
                    else
                    {
                        // The log text depends on the previous package type, but both cases reset
                        // the policy and do not retain.
                        string sLogContext = (isPreviousPackageDefault) ? "default / custom but different id" : "custom / default with different id";
                        Log.WriteLogFile("^^^^" + sLogContext + " - Not Retain values");
                        ResetPolicyAndStopServiceIfRunning(sLogContext);
                    }
                }
                else
                {
                        // When either ID is missing on a host that already has the marker, values
                        // are retained rather than reset.
                        bNeedRetainOldValues = true;
                        Log.WriteLogFile("^^^^^unknow case " + ((isPreviousPackageDefault)? "default" : "custom") +  " deployement case - Retain values");
                }
            }
            catch (Exception exe)
            {
                Log.WriteLogFile($"E @ Version manipulation [{exe.ToString()}]");
            }
            return bNeedRetainOldValues;
            //endversion 5.10.3
        }

        /// <summary>
        /// Clears the active policy: the user's policy_unique_id becomes "nopolicy" and the
        /// RPCEnterprise copy is emptied. The service is stopped only when ServiceStarted is "1"
        /// and ServiceType is "2". The 0/0 state and InSession 0 are written before the event is
        /// set, and then the method waits two seconds before returning.
        /// </summary>
        private void ResetPolicyAndStopServiceIfRunning(string logContext)
        {
            string sUsername = ConfigurationIniFile.GetInstance.Read("Username", "RPCEnterprise"); 
            ConfigurationIniFile.GetInstance.Write("policy_unique_id", "nopolicy", sUsername);
            ConfigurationIniFile.GetInstance.Write("policy_unique_id", "", "RPCEnterprise");
            string sServiceStarted = ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings");
            string sServiceType = ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings");
            if (sServiceStarted == "1" && sServiceType == "2")
            {
                Log.WriteLogFile(logContext + " -Setting Service Started: 0 and ServiceType: 0");
                ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                ConfigurationIniFile.GetInstance.Write("InSession", "0", "General Settings");

                EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_START1_TO_SERVICE);
                ewh.Set();
                Log.WriteLogFile("+++++ default / custom but different id - Setting Service start event 0/0");
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Acts only when the MSI section has Easydeployment exactly "1". It fills
        /// hostSetupCmdParam through PopulateEasyDeploymentParams and then deletes CommandLine.json
        /// from the host's folder under common application data, so the file is removed only after
        /// the populate call returns.
        /// </summary>
        private void HandleEasyDeploymentIfNeeded()
        {
            string sEasydeployment = ConfigurationIniFile.GetInstance.Read("Easydeployment", "RPCEnterpriseMSI");
            Log.WriteLogFile($"@HandleEasyDeploymentIfNeeded - Easydeployment [{sEasydeployment}]");
            if (sEasydeployment != "1")
                return;

            Log.WriteLogFile("Launched from Setup installation, going to populate easy deployment params for Host setup command");
            PopulateEasyDeploymentParams(hostSetupCmdParam);
            File.Delete(Path.Combine(Environment.GetFolderPath(
                            Environment.SpecialFolder.CommonApplicationData), "RemotePC Host", "CommandLine.json"));
        }
        /// <summary>
        /// Decides whether the host-configuration confirmation should be shown, and in some cases
        /// records Host_configuration_permission directly. The checks run in a fixed order and the
        /// first match wins: Mirror product, auto update, not an install launch, a non-MSI install,
        /// then the MSI rules. Values written here are "1" for Mirror and "2" for an auto update
        /// with no previous value. A stored "-1" forces the dialog outside installs.
        /// </summary>
        private bool DetermineConfirmationVisibility(bool deploymentApiCallSuccess, string remoteUpdate, string prevConfigPermission, string prevDeploymentID, string currDeploymentID, string prevProxyTopic, string currProxyTopic)        
        {
            // 1. Mirror
            if (ProductInfo.ProductType == ProductTypeEnum.Mirror)
            {
                ConfigurationIniFile.GetInstance.Write("Host_configuration_permission", "1", "General Settings");
                Log.WriteLogFile("Product is Mirror: Perm set to 1, skipping confirmation.");
                return false;
            }

            // 2. Auto Update
            if (remoteUpdate == "1")
            {
                // An auto update keeps any existing permission; only an empty one is set to "2",
                // and no dialog is shown either way.
                if (string.IsNullOrEmpty(prevConfigPermission))
                {
                    ConfigurationIniFile.GetInstance.Write("Host_configuration_permission", "2", "General Settings");
                    Log.WriteLogFile("Auto Update (Empty Perm): Perm set to 2.");
                }
                return false;
            }

            // 3. Not a new installation context
            if (!IsLaunchedDuringFreshInstallation && !IsLaunchedDuringOverrideInstallation && !IsLaunchedfromLFMSI && !IsLaunchedFromMSIInstallation)
            {
                if (prevConfigPermission == "-1")
                {
                    Log.WriteLogFile("Not during install, but Perm is -1 : Showing confirmation.");
                    return true;
                }
                Log.WriteLogFile("Not during install, skipping confirmation.");
                return false;
            }

            // 4. Manual Installation (not MSI)
            if (!IsLaunchedFromMSIInstallation)
            {
                // A non-MSI install stops the service before asking: 0/0 and InSession 0 are
                // written, the event is set, and the dialog is always requested.
                Log.WriteLogFile("Install (Not MSI): Showing confirmation.");
                // Setting ServiceStarted, ServiceType, and InSession for override installation
                ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                ConfigurationIniFile.GetInstance.Write("InSession", "0", "General Settings");
                EventWaitHandle ewh1 = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_START1_TO_SERVICE);
                ewh1.Set();
                Log.WriteLogFile("+++++ Manual override installation - Setting Service start event 0/0");
                return true;
            }

            // 5. MSI Installation
            return EvaluateMsiSpecificRules(deploymentApiCallSuccess, prevConfigPermission, prevDeploymentID, currDeploymentID, prevProxyTopic, currProxyTopic);
        }

        /// <summary>
        /// The MSI rules run in this order. An explicit ShowConfirm value decides alone: "0" skips
        /// and stores permission "3", and anything else shows. A fresh install shows. A failed
        /// deployment API call skips. Otherwise, an override with the same deployment ID or the
        /// same proxy topic shows only when the previous permission was "0" or "-1", and an
        /// override where both differ shows.
        /// </summary>
        private bool EvaluateMsiSpecificRules(bool deploymentApiCallSuccess, string prevConfigPermission, string prevDeploymentID, string currDeploymentID, string prevProxyTopic, string currProxyTopic)
        {
            // 1. confirmValue set via MSI 
            string confirmValue =  ConfigurationIniFile.GetInstance.Read("ShowConfirm", "General Settings");
            Log.WriteLogFile("It's installation from MSI confirmValue : " + confirmValue);
            if (!string.IsNullOrEmpty(confirmValue))
            {
                // getting confirmValue 0 to skip confirmation message and set configuration permission to 3
                if (confirmValue == "0")
                {
                    ConfigurationIniFile.GetInstance.Write("Host_configuration_permission", "3", "General Settings");
                    Log.WriteLogFile("It's installation from MSI 0, so setting configuration permission to 3");
                    return false;
                 }
                else
                {
                    Log.WriteLogFile("It's installation from MSI not 0, so showing confirmation message");
                    return true;
                }
            }
            // 2. Fresh Installation via MSI
            if (IsLaunchedDuringFreshInstallation)
            {
                Log.WriteLogFile("MSI Fresh Install: Showing confirmation.");
                return true;
            }

            // 3. Enterprise & deployment API success is false
            if (!deploymentApiCallSuccess)
            {
                Log.WriteLogFile("MSI Install: API failed, skipping confirmation.");
                return false;
            }

            // 4. Deployment API has success
            bool isDeploymentIdSame = (prevDeploymentID == currDeploymentID);
            bool isUserSame = (prevProxyTopic == currProxyTopic);
            Log.WriteLogFile("prevProxyTopic : " + prevProxyTopic + ", currProxyTopic : " + currProxyTopic);

            if (isDeploymentIdSame || isUserSame)
            {
                if (prevConfigPermission == "0" || prevConfigPermission == "-1")
                {
                    Log.WriteLogFile("MSI Override (Same " + (isDeploymentIdSame ? "ID" : "User") + ") & Perm " + prevConfigPermission + ": Showing confirmation.");
                    return true;
                }
                Log.WriteLogFile("MSI Override (Same " + (isDeploymentIdSame ? "ID" : "User") + "): Skipping confirmation.");
                return false;
            }
            Log.WriteLogFile("MSI Override with different user: Showing confirmation.");
            return true;
        }


        /// <summary>
        /// Shows the confirmation dialog when asked, with the RPCEnterprise username in the
        /// message, and stores the answer in Host_configuration_permission. Accept writes "1".
        /// Reject writes "0", which makes IsConfigurationAllowed return false, and clears the
        /// service state and hideTray before setting the service event, so the stopped state is
        /// already written when the event fires. Mirror products never see the dialog, even when
        /// isShowConfirmationMsg is true.
        /// </summary>
        public void ShowORSkipConfirmationWindow(bool isShowConfirmationMsg)
        {

            try
            {
                if (ProductInfo.ProductType == ProductTypeEnum.Mirror)
                {
                    Log.WriteLogFile("Product type is Mirror, so not showing confirmation window for Host configuration");
                    return;
                }

                if (!isShowConfirmationMsg)
                {
                    Log.WriteLogFile("isShowConfirmationMsg is false, so not showing confirmation window for Host configuration");
                    return;
                }
                Log.WriteLogFile("Showing confirmation window for Host configuration");

                string username = ConfigurationIniFile.GetInstance.Read("Username", "RPCEnterprise");
                string message = String.Format(GalviRio.Properties.strings.String_InstallingRPCWillAuthorize, username);
                if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), message, RPCMessageBoxOperation.DeployementDetails))
                {
                    Log.WriteLogFile("User accepted Host configuration in this [" + Environment.MachineName + "] machine and user account [" + username + "]");
                    ConfigurationIniFile.GetInstance.Write("Host_configuration_permission", "1", "General Settings");
                }

                else
                {
                    Log.WriteLogFile("User rejected Host configuration in this [" + Environment.MachineName + "] machine and user account [" + username + "]");
                    ConfigurationIniFile.GetInstance.Write("Host_configuration_permission", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("InSession", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("hideTray", string.Empty, "RPCEnterprise");
                    //here we are setting the event to trigger the service to start process after that service will goes to stop state
                    EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_START1_TO_SERVICE);
                    // The named event is opened or created on each call and then set; as a
                    // manual-reset event it stays signaled until some other party resets it.
                    ewh.Set();
                    Log.WriteLogFile("+++++ Host configuration rejected - Setting Service start event 0/0");

                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Ex @ While showing ShowORSkipConfirmationWindow [{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Only a stored "0" blocks configuration. Empty, "-1", "1", "2", "3" or any other value
        /// allows it, and Mirror products are always allowed without reading the value.
        /// </summary>
        public bool IsConfigurationAllowed()
        {
            if (ProductInfo.ProductType == ProductTypeEnum.Mirror)
            {
                return true;
            }

            var configurationPermission = ConfigurationIniFile.GetInstance.Read("Host_configuration_permission", "General Settings");
            Log.WriteLogFile("IsConfigurationAllowed value during AutoConfigure is [" + configurationPermission + "]");

            if (configurationPermission == "0")
            {
                Log.WriteLogFile("Host configuration is not allowed for this deployment");
                return false;
            }
            Log.WriteLogFile("Host configuration is allowed for this deployment");
            return true;
        }

        public bool IsHostdisabled()
        {
            // Reports true only when HostDisabled is exactly "1"; StartConfigurationProcess uses
            // this to skip enabling.
            var hostDisabled = ConfigurationIniFile.GetInstance.Read("HostDisabled", "General Settings");
            if (hostDisabled == "1")
            {
                Log.WriteLogFile("Host is disabled state before autologin, so not calling enbale");
                return true;
            }

            return false;
        }

        public bool IsUserProxyTopicDifferent()
        {
            // Compares the HostPT stored in the section named by the RegSettings Username with the
            // HostPT in RPCEnterprise, after trimming. Missing values on either side, or any
            // exception, return false, so "different" is reported only when both values exist and
            // differ.
            try
            {
                string sHostProxyTopic = ConfigurationIniFile.GetInstance.Read("HostPT", ConfigurationIniFile.GetInstance.Read("Username", "RegSettings"));
                string sHostPT = ConfigurationIniFile.GetInstance.Read("HostPT", "RPCEnterprise");

                if (string.IsNullOrEmpty(sHostProxyTopic))
                {
                    Log.WriteLogFile("@@@ Loggedin user proxy topic is null");
                    return false;
                }

                if (string.IsNullOrEmpty(sHostPT))
                {
                    Log.WriteLogFile("@@@ owner proxy topic is null through api");
                    return false;
                }

                var bIsDifferent = sHostProxyTopic.Trim() != sHostPT.Trim();
                if (bIsDifferent)
                {
                    Log.WriteLogFile("@@@ Previous user and current user proxy topics are different");
                    return true;
                }
                else
                {
                    Log.WriteLogFile("@@@ Previous user and current user proxy topics are same");
                    return false;
                }
            }
            catch (Exception)

            {
                return false;
            }
        }

        public void OTPValidation()
        {
            // Refreshes deployment details when the stored OTP creation time is more than ten
            // minutes old, and returns at once when no time is stored. For example, created
            // 10:00:00 and now 10:11:30 gives 11.5 minutes, so IsDeploymentIdDetailsAvailable is
            // called with an empty response string and true. If both parses in GetTimeDifference
            // fail, the difference stays 0 and nothing is refreshed.
            try
            {
                string sOTPCreatedTime = ConfigurationIniFile.GetInstance.Read("OTPCreatedTime", "General Settings");
                if (string.IsNullOrEmpty(sOTPCreatedTime))
                {
                    return;
                }
                double sTimeDiff = 0;
                try
                {
                    // The current time is formatted in the same invariant dd-MM-yyyy HH:mm:ss form
                    // that the stored value is parsed with, so both sides use one format.
                    sTimeDiff = GetTimeDifference(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture), sOTPCreatedTime);
                    Log.WriteLogFile("OTP Time Difference : " + sTimeDiff.ToString());
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile($"E @ OTP Time Difference : [{ex.ToString()}]");
                }
                if (sTimeDiff > 10)
                {
                    string sDeploymentPackageResponse = string.Empty;
                    IsDeploymentIdDetailsAvailable(ref sDeploymentPackageResponse, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ While writing otp created date [{ex.ToString()}]");
            }
        }

        private double GetTimeDifference(string sCurrentTime, string sOldTime)
        {
            // Returns the minutes from sOldTime to sCurrentTime, which are negative when the
            // stored time is later. If the exact parse fails, it falls back to Convert.ToDateTime
            // on sOldTime, which uses the current culture and measures against DateTime.Now rather
            // than sCurrentTime. If that also fails, it returns 0.
            double datetimeUS = 0;
            try
            {
                DateTime dtCurr = DateTime.ParseExact(sCurrentTime, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                DateTime dtOld = DateTime.ParseExact(sOldTime, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                Log.WriteLogFile("Current : " + sCurrentTime + ", Last : " + sOldTime);
                datetimeUS = (dtCurr - dtOld).TotalMinutes;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetTimeDifference : " + ex.ToString());
                try
                {
                    datetimeUS = ((DateTime.Now - Convert.ToDateTime(sOldTime)).TotalMinutes);
                }
                catch (Exception exc)
                {
                    Log.WriteLogFile("E @ GetTimeDifference 2 : " + exc.ToString());
                }
            }
            return datetimeUS;
        }

        public bool StartConfigurationProcess()
        {
            // The return value tells the caller whether to go on: true when there is nothing to
            // configure or configuration was started, false when permission was refused or the
            // host is disabled. Neither AutoEnable "true" nor a configured machine means there is
            // no work to do, and the method returns true.
            if (!(ConfigurationIniFile.GetInstance.Read("AutoEnable", "General Settings") == "true" || IsMachineConfigured()))
            {
                Log.WriteLogFile("either autoenable is false or machine is not configured");
                return true;
            }

            Log.WriteLogFile("Auto Enable is true, so calling EnableHost");
            //fixes for VAPT
            if (!IsConfigurationAllowed())
            {
                Log.WriteLogFile("%%%%%%%% Host configuration is not allowed for this deployment");
                // stop the flow if configuration is not allowed, or user cancelled the confirmation message box
                return false;
            }

            // If hostdisabled is 1, meaning there is no need to call enable host. so avoiding enable host call
            if(IsHostdisabled())
            {
                Log.WriteLogFile("%%%%%%%% Host is disabled previously, so not going for configuration");
                return false;
            }

            // The MAC and serial number update runs on its own thread before enabling, through the
            // thread reference held in objListOfThreads.
            ThreadFunctions.CreateBoolParameterThread(CommonMethods.GetInstance.UpdateSystemMacIDWithSerialNumber, ref objListOfThreads.UpdateSystemMacIDWithSerialNumberthread, true);

            string username = ConfigurationIniFile.GetInstance.Read("Username", "RPCEnterprise");
            string password = ConfigurationIniFile.GetInstance.Read("Password", "RPCEnterprise");
            var sHostAT = ConfigurationIniFile.GetInstance.Read("HostAT", username);
            string userName_RegSettings = ConfigurationIniFile.GetInstance.Read("Username", "RegSettings");

            // Missing stored credentials turn AutoEnable off, and the method returns true without
            // enabling.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                ConfigurationIniFile.GetInstance.Write("AutoEnable", "false", "General Settings");
            }
            else if (username == userName_RegSettings && !string.IsNullOrEmpty(sHostAT))
            {

                // Same user with an access token: if the deployment ID changed, the host is not in
                // session and the service type is "2", the service is stopped (0/0, flag cleared,
                // event set, two-second wait) before re-enabling. The DeployementIDDifferent flag
                // is cleared only on that path.
                if (ConfigurationIniFile.GetInstance.Read("DeployementIDDifferent", "General Settings") == "1")
                {
                    if (!(ConfigurationIniFile.GetInstance.Read("InSession", "General Settings").Trim() == "1"))
                    {
                        if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "2")
                        {
                            ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                            ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                            ConfigurationIniFile.GetInstance.Write("DeployementIDDifferent", "", "General Settings");
                            EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_START1_TO_SERVICE);
                            ewh.Set();
                            Log.WriteLogFile("+++ EnableHost - Setting Service Start event after making values 0/0");
                            Thread.Sleep(2000);
                            Log.WriteLogFile("@@@@@@ Before configuring host, Stopping existing Service since deployementID different");
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("@@@@@@ Before configuring host, not Stopping existing Service eventhough deployementID different - system in insession");
                    }
                }
                else
                {
                    Log.WriteLogFile("Since deployementID same, not restarting service");
                }
                // OTPValidation may refresh deployment details before
                // ConfigureAndEnableRemoteAccess(true) runs.
                OTPValidation();
                ConfigureAndEnableRemoteAccess(true);
            }
            else
            {
                // A different user or a missing access token enables with false, after logging the
                // current host description.
                string sHostDescription = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                Log.WriteLogFile($"^^^^^^^^Enabling Host with HostDescription [{sHostDescription}]");
                Log.WriteLogFile("%%%%%%%% Before AutoEnableRemoteAccess - 2");
                ConfigureAndEnableRemoteAccess(false);
            }

            return true;
        }

        public void ManipulatePersonalKey()
        {
            // Sets a personal key derived from the host proxy topic when IsDefaultkey is "1" and
            // bProxyTopicDifferent is set. The topic must be longer than five characters. Its
            // first four characters are encoded and encrypted into Access Password, password
            // change is turned off for the RPCEnterprise user, and the service is notified.
            // IsDefaultkey stays "1".
            var sUserName = ConfigurationIniFile.GetInstance.Read("Username", "RegSettings");

            if (ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings") == "1" && bProxyTopicDifferent)
            {
                var sHostProxyTopic = ConfigurationIniFile.GetInstance.Read("HostPT", sUserName);
                if (!string.IsNullOrEmpty(sHostProxyTopic) && sHostProxyTopic.Length > 5)
                {
                    string id4 = sHostProxyTopic.Substring(0, 4);
                    ConfigurationIniFile.GetInstance.Write("IsDefaultkey", "1", "RegSettings");
                    bool res = false;
                    string hostaccess_ = CommonMethods.AesHostKeyEncrypt(UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(id4, ref res));
                    ConfigurationIniFile.GetInstance.Write("Access Password", hostaccess_, "RegSettings");
                    ConfigurationIniFile.GetInstance.Write("AllowPasswordChange", "0", ConfigurationIniFile.GetInstance.Read("Username", "RPCEnterprise"));
                    EventsToService.GetInstance.NotifyPersonalKeyChangeToService();
                }
                else
                {
                    Log.WriteLogFile("Host PT null");
                }
            }
        }
    }
}
