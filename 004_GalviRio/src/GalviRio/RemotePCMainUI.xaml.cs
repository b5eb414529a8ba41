/*
 * Takes a JSON deployment-details response, checks it, and saves its values into INI settings. The
 * sections used are "RPCEnterprise", "RegSettings", "General Settings" and a section named after
 * the returned username. ProcessDeploymentApiResult first writes the credentials and account
 * markers; an auto-login call stops there. Otherwise it goes on to computer settings, the host
 * description (ApplyComputerNameType), deployment metadata (WriteUserDeploymentInfoToIni), policy
 * data and MSI parameters. Instance state links these steps: the launch-origin flags
 * bApplicationLaunchFromStartup and IsLaunchedfromLFMSI decide which steps run. The method also
 * updates shouldRetainOldValues, IsCustomDeployment and IsPolicyAppliedWithCustomDeployment for
 * later use.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Web;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;

#pragma warning disable 1591

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns false and writes nothing in three cases: the JSON cannot be parsed, status is
        /// not "OK" or code is not 200, or message is null. It returns true once the credential and
        /// marker writes are done, whether or not any later step fails.
        /// </summary>
        private bool ProcessDeploymentApiResult(string result, bool bFromAutoLogin = false)
        {
            DeployementDetailsResponse deployementDetailsResponse = null;
            try
            {
                // A parse exception is caught and logged, leaving the response null so the check
                // below returns false.
                deployementDetailsResponse = JsonConvert.DeserializeObject<DeployementDetailsResponse>(result);
                Log.WriteLogFile("API Result received, length : [" + (result?.Length ?? 0) + "]");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @  ProcessDeploymentApiResult: [" + ex.ToString() + "]");
            }
            // For example, status "OK" with code 500 fails here even though the body parsed, and
            // only the server message (if any) is logged.
            if (deployementDetailsResponse == null || deployementDetailsResponse.status != "OK" || deployementDetailsResponse.code != 200)
            {
                if (deployementDetailsResponse?.message != null)
                {
                    Log.WriteLogFile("deployementDetailsResponse.message [" + deployementDetailsResponse.message.ToString() + "]");
                }
                return false;
            }
            // Checked separately because the failure branch above only logs a message; a success
            // response with no message would otherwise fail on the member accesses below.
            if (deployementDetailsResponse.message == null)
            {
                return false;
            }
            // Stays false unless both deploymentComputerSettings and userDeploymentInfo are
            // present, so later host-description and group writes overwrite existing values by
            // default.
            bool bNeedRetainOldValues = false;
            string policy_uniqueId = string.Empty;
            // Empty or null credentials are skipped, so values already in the INI file are kept
            // rather than cleared.
            if (!string.IsNullOrEmpty(deployementDetailsResponse.message.app_password))
            {
                ConfigurationIniFile.GetInstance.Write("Password", deployementDetailsResponse.message.app_password, "RPCEnterprise");
            }
            if (!string.IsNullOrEmpty(deployementDetailsResponse.message.username))
            {
                ConfigurationIniFile.GetInstance.Write("Username", deployementDetailsResponse.message.username, "RPCEnterprise");
            }
            // Only a null check here, so an empty string from the server does overwrite the stored
            // HostPT.
            if (deployementDetailsResponse.message.deployment_owner_pt != null)
            {
                ConfigurationIniFile.GetInstance.Write("HostPT", deployementDetailsResponse.message.deployment_owner_pt, "RPCEnterprise");
            }
            if (deployementDetailsResponse.message.subscription_details?.type != null)
            {
                ConfigurationIniFile.GetInstance.Write("subscription_details", deployementDetailsResponse.message.subscription_details.type, "RPCEnterprise");
                // The option id is written only when a subscription type is present, keeping the
                // two keys in step.
                ConfigurationIniFile.GetInstance.Write("subscription_optionId", deployementDetailsResponse.message.subscription_details.optionId.ToString(), "RPCEnterprise");
            }
            // Written on every successful response, before the auto-login return, so both paths
            // mark the account as enterprise.
            ConfigurationIniFile.GetInstance.Write("EntepriseUser", "1", "RPCEnterprise");
            // Stored as day-month-year with 24-hour time using the invariant culture, so the text
            // does not depend on the machine's regional settings.
            ConfigurationIniFile.GetInstance.Write("OTPCreatedTime", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture), "General Settings");
            // The auto-login path needs only the credentials, so deployment_info, host description
            // and policy data are left untouched.
            if (bFromAutoLogin)
            {
                Log.WriteLogFile("ProcessDeploymentApiResult -  AutoLogin so returning once we received username and app password ");
                return true;
            }
            try
            {
                // Failures here are logged and swallowed so the rest of the deployment data is
                // still applied.
                HandleEasyDeploymentIfNeeded();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ PEDP [" + ex.ToString() + "]");
            }
            DeploymentInfo deploymentInfo = deployementDetailsResponse.message.deployment_info;
            // Computer settings are the gate for this block; userDeploymentInfo without them skips
            // group handling and settings application.
            if (deploymentInfo?.deploymentComputerSettings != null)
            {
                if (deploymentInfo.userDeploymentInfo != null)
                {
                    bNeedRetainOldValues = DetermineRetainOldValues(deploymentInfo.userDeploymentInfo.defaultDeploymentPackage);
                    // The field is only updated when userDeploymentInfo exists, so otherwise it
                    // keeps whatever value it held before this call.
                    shouldRetainOldValues = bNeedRetainOldValues;
                }
                Log.WriteLogFile(" bNeedRetainOldValues  [" + bNeedRetainOldValues.ToString() + "]");
                if (!bNeedRetainOldValues)
                {
                    try
                    {
                        // group_info goes into the per-user section (named by the username), while
                        // Groupname goes into "RPCEnterprise".
                        ConfigurationIniFile.GetInstance.Write("group_info", deployementDetailsResponse.message.group_info, deployementDetailsResponse.message.username);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E@GI [" + ex.ToString() + "]");
                    }
                    try
                    {
                        if (deployementDetailsResponse.message.group_name != null)
                        {
                            ConfigurationIniFile.GetInstance.Write("Groupname", deployementDetailsResponse.message.group_name.ToString(), "RPCEnterprise");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E@Gn [" + ex.ToString() + "]");
                    }
                }
                else
                {
                    Log.WriteLogFile("Retain @ old group_info value");
                }
                // Receives the username, the retention flag and both deployment objects, so it
                // runs after the flag is known.
                ApplyDeploymentComputerSettings(deployementDetailsResponse.message.username, bNeedRetainOldValues, deploymentInfo.deploymentComputerSettings, deploymentInfo.userDeploymentInfo);
            }
            // Runs even when the computer-settings block was skipped; in that case the retention
            // flag is false and the host description is rewritten according to computer_name_type.
            if (deploymentInfo?.userDeploymentInfo != null)
            {
                try
                {
                    // Errors from host-description handling, such as a null computer_name, are
                    // caught here so deployment metadata is still written.
                    ApplyComputerNameType(bNeedRetainOldValues, deploymentInfo.userDeploymentInfo);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E@ computer_name_type [" + ex.ToString() + "]");
                }
                WriteUserDeploymentInfoToIni(deployementDetailsResponse.message.username, deploymentInfo.userDeploymentInfo);                
            }
            // Policy and MSI handling run only when the app was not started from startup.
            if (!bApplicationLaunchFromStartup)
            {
                if (deploymentInfo?.policySettings != null)
                {
                    // Both flags are written before ApplyPolicySettings is called, so they are
                    // already set even if applying the policy throws.
                    ConfigurationIniFile.GetInstance.Write("IsPolicyApplied", "true", "RPCEnterprise");
                    ConfigurationIniFile.GetInstance.Write("IsCallApplyPolicySettingsFromApp", "true", "RPCEnterprise");
                    Log.WriteLogFile("Applying Policy Changes at CallCallJSPForDeploymentID");
                    ApplyPolicySettings(deployementDetailsResponse.message.username, deploymentInfo.policySettings);
                }
                else
                {
                    // Clears a previous "true" so a deployment without policy settings is recorded
                    // as unpoliced.
                    ConfigurationIniFile.GetInstance.Write("IsPolicyApplied", "false", "RPCEnterprise");
                }
                if (deploymentInfo?.rpcCompPolicyInfo != null)
                {
                    try
                    {
                        // Policy metadata is stored per user, and each null field is passed on as
                        // null through the ?. operator.
                        ConfigurationIniFile.GetInstance.Write("policy_created_date", deploymentInfo.rpcCompPolicyInfo.created_date?.ToString(), deployementDetailsResponse.message.username);
                        ConfigurationIniFile.GetInstance.Write("policy_modified_date", deploymentInfo.rpcCompPolicyInfo.modified_date?.ToString(), deployementDetailsResponse.message.username);
                        ConfigurationIniFile.GetInstance.Write("policy_description", deploymentInfo.rpcCompPolicyInfo.policy_description?.ToString(), deployementDetailsResponse.message.username);
                        ConfigurationIniFile.GetInstance.Write("policy_name", deploymentInfo.rpcCompPolicyInfo.policy_name?.ToString(), deployementDetailsResponse.message.username);

                        policy_uniqueId = deploymentInfo.rpcCompPolicyInfo.policy_unique_id?.ToString();
                        ConfigurationIniFile.GetInstance.Write("policy_unique_id", policy_uniqueId, deployementDetailsResponse.message.username);

                        // This runs after WriteUserDeploymentInfoToIni, so the policy id from
                        // rpcCompPolicyInfo replaces the one that call stored in both sections.
                        ConfigurationIniFile.GetInstance.Write("policy_unique_id", policy_uniqueId, "RPCEnterprise");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E@ rpcCompPolicyInfo [" + ex.ToString() + "]");
                    }
                }
                try
                {
                    HandleMsiDefaultPackageParams(deployementDetailsResponse);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E@ While checking msi params [" + ex.ToString() + "]");
                }
            }
            // A null defaultDeploymentPackage does not equal false, so a missing flag is not
            // treated as a custom deployment; these properties are only ever set to true here,
            // never reset.
            if (deployementDetailsResponse.message?.deployment_info?.userDeploymentInfo?.defaultDeploymentPackage == false)
            {
                IsCustomDeployment = true;
                if (deployementDetailsResponse.message?.deployment_info?.policySettings != null)
                {
                    IsPolicyAppliedWithCustomDeployment = true;
                }
            }
            Log.WriteLogFile($"CallJSPForDeploymentID at App IsCustomDeployment : {IsCustomDeployment}, IsPolicyAppliedWithCustomDeployment : {IsPolicyAppliedWithCustomDeployment}, IsPolicyAppliedFromSettings : {IsPolicyAppliedFromSettings}");
            return true;
        }

        /// <summary>
        /// Stores the same text under two keys in both the ANSI and the Unicode INI files, so
        /// readers of either file see a consistent host description.
        /// </summary>
        private void WriteHostDescriptionToIni(string hostDesc)
        {
            ConfigurationIniFile.GetInstance.Write("Host Description", hostDesc, "RegSettings");
            ConfigurationIniFile.GetInstance.Write("ScriptHostDesc", hostDesc, "RegSettings");
            ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("Host Description", hostDesc, "RegSettings");
            ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("ScriptHostDesc", hostDesc, "RegSettings");
        }

        /// <summary>
        /// Decides the host description. A startup or LFMSI launch keeps the stored one, or falls
        /// back to the machine name when none is stored. An installation launch chooses by
        /// computer_name_type, unless the retention flag keeps the existing value.
        /// </summary>
        private void ApplyComputerNameType(bool bNeedRetainOldValues, UserDeploymentInfo userInfo)
        {
            // Check if application is launched from startup/startmenu or LFMSI
            if (bApplicationLaunchFromStartup || IsLaunchedfromLFMSI)
            {
                Log.WriteLogFile("Application launched from startup/startmenu");

                // Reads from the Unicode file, so a description with non-ANSI characters is
                // recognised as present.
                string existingHostDescription = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                if (string.IsNullOrEmpty(existingHostDescription))
                {
                    Log.WriteLogFile("host desc empty in ini, so we are consider system name [" + Environment.MachineName + "]");
                    WriteHostDescriptionToIni(Environment.MachineName);
                }
                else
                {
                    Log.WriteLogFile("Since host desc existing in ini, so we are consider same [" + existingHostDescription + "]");
                }

                return;
            }

            // Application launched from Installation
            Log.WriteLogFile("Application launched from installation");

            // Type 2 appends a random suffix to the custom name, type 3 combines the custom name
            // with the machine name, and type 1 or any other value uses the machine name alone.
            int computerNameType = userInfo.computer_name_type;
            switch (computerNameType)
            {
                case 2:
                    Log.WriteLogFile("we received computer name type 2, so we are going to appened random number to computer name");
                    if (bNeedRetainOldValues)
                    {
                        // The prefix only tags the log lines; retention behaves the same for every
                        // type.
                        RetainOrFallbackHostDesc("&&&&");
                    }
                    else
                    {
                        // A null computer_name throws here, and the exception reaches the catch
                        // around the call in ProcessDeploymentApiResult, so no host description is
                        // written.
                        string deviceName = userInfo.computer_name.ToString();
                        Log.WriteLogFile("^^^^Selectded computer name from CustomPackage(Not retaning old hostdesc) [" + deviceName + "]");
                        deviceName = AppendRandomSuffix(deviceName);
                        Log.WriteLogFile("^^^^Selectded computer name after adding random number [" + deviceName + "]");

                        WriteHostDescriptionToIni(deviceName);
                    }
                    break;

                case 3:
                    Log.WriteLogFile("we received computer name type 3, so we are going custom + OS name");
                    if (bNeedRetainOldValues)
                    {
                        RetainOrFallbackHostDesc("&&&&");
                    }
                    else
                    {
                        string customName = userInfo.computer_name.ToString();
                        string osName = Environment.MachineName;
                        Log.WriteLogFile("^^^^Selected computer name from CustomPackage(Not retaining old computerName) [" + customName + "], OS Name [" + osName + "]");

                        string combinedComputerName = GetComputerNameWithOSName(customName, osName);
                        // An empty result arises when GetComputerNameWithOSName caught an
                        // exception, for example on a null custom name.
                        if (string.IsNullOrEmpty(combinedComputerName))
                        {
                            Log.WriteLogFile("Selected + OS computer name is empty, so we are going to use system name only");
                            combinedComputerName = osName;
                        }

                        Log.WriteLogFile("^^^^Selected computer name after combining with OS name [" + combinedComputerName + "]");

                        WriteHostDescriptionToIni(combinedComputerName);
                    }
                    break;

                case 1:
                default:
                    Log.WriteLogFile("****we received computer name type 1, so we are going to use local computer name");
                    if (!bNeedRetainOldValues)
                    {
                        Log.WriteLogFile("****Default system name from CustomPackage(Not retaning old hostdesc)");
                        WriteHostDescriptionToIni(Environment.MachineName);
                    }
                    else
                    {
                        RetainOrFallbackHostDesc("####");
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds "custom - machine" capped at 50 characters. For example, a 24-character machine
        /// name is cut to 20, leaving 50 - 20 - 3 = 27 characters for the custom name, so a
        /// 30-character custom name is cut to 27 and the total is 27 + 3 + 20 = 50. On any
        /// exception it returns an empty string.
        /// </summary>
        private string GetComputerNameWithOSName(string computerName, string osName)
        {
            string tempDeviceName = string.Empty;
            try
            {
                string trimmedOsName = osName.Length > 20 ? osName.Substring(0, 20) : osName;
                // The 3 is the length of the " - " separator joined below.
                int maxComputerNameLength = 50 - trimmedOsName.Length - 3;
                string trimmedComputerName = computerName.Length > maxComputerNameLength ? computerName.Substring(0, maxComputerNameLength) : computerName;
                tempDeviceName = trimmedComputerName + " - " + trimmedOsName;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetComputerNameWithOSName" + ex.ToString());
            }
            return tempDeviceName;
        }

        /// <summary>
        /// Keeps the stored description if there is one; otherwise the machine name is written so
        /// the description is never left empty.
        /// </summary>
        private void RetainOrFallbackHostDesc(string logPrefix)
        {
            Log.WriteLogFile(logPrefix + "Retaining existing hostdesription");
            string existingHostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");

            if (string.IsNullOrEmpty(existingHostDesc))
            {
                Log.WriteLogFile(logPrefix + "host desc empty in ini, so we are consider system name [" + Environment.MachineName + "]");
                WriteHostDescriptionToIni(Environment.MachineName);
            }
            else
            {
                Log.WriteLogFile(logPrefix + "Considering existed Hostdescription only");
            }
        }

        /// <summary>
        /// Each value has its own try block so one failing write does not stop the others.
        /// </summary>
        private void WriteUserDeploymentInfoToIni(string userName, UserDeploymentInfo info)
        {
            try
            {
                // Empty id and name are skipped, leaving earlier stored values in place.
                if (!string.IsNullOrEmpty(info.deployment_id))
                {
                    ConfigurationIniFile.GetInstance.Write("deployment_id", info.deployment_id, "RPCEnterprise");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ deployment_id [" + ex.ToString() + "]");
            }
            try
            {
                if (!string.IsNullOrEmpty(info.deployment_name))
                {
                    ConfigurationIniFile.GetInstance.Write("deployment_name", info.deployment_name, "RPCEnterprise");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ deployment_name [" + ex.ToString() + "]");
            }
            try
            {
                if (info.created_date != null)
                {
                    ConfigurationIniFile.GetInstance.Write("created_date", info.created_date.ToString(), "RPCEnterprise");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ created_date [" + ex.ToString() + "]");
            }
            try
            {
                // Always written, because computer_name_type is a value type with no null case.
                ConfigurationIniFile.GetInstance.Write("computer_name_type", info.computer_name_type.ToString(), "RPCEnterprise");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ computer_name_type [" + ex.ToString() + "]");
            }
            try
            {
                // With an id, the same value goes to the per-user section and "RPCEnterprise".
                if (info.policy_unique_id != null)
                {
                    string policyUniqueId = info.policy_unique_id.ToString();
                    ConfigurationIniFile.GetInstance.Write("policy_unique_id", policyUniqueId, userName);
                    ConfigurationIniFile.GetInstance.Write("policy_unique_id", policyUniqueId, "RPCEnterprise");
                }
                else
                {
                    Log.WriteLogFile("Policy unique id is null through deployement");
                    // Without an id, the per-user section gets the marker "nopolicy" while
                    // "RPCEnterprise" is cleared to an empty string, so the two sections hold
                    // different values.
                    ConfigurationIniFile.GetInstance.Write("policy_unique_id", "nopolicy", userName);
                    ConfigurationIniFile.GetInstance.Write("policy_unique_id", string.Empty, "RPCEnterprise");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ policy_unique_id [" + ex.ToString() + "]");
            }
            try
            {
                // Lowercased because bool.ToString gives "True" or "False", so the stored value is
                // "true" or "false".
                ConfigurationIniFile.GetInstance.Write("defaultDeploymentPackage", info.defaultDeploymentPackage.ToString().ToLower(), "RPCEnterprise");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ defaultDeploymentPackage [" + ex.ToString() + "]");
            }
        }
    }
}
