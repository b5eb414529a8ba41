using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Web;
using Newtonsoft.Json;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using WebSocketSharp;
using System.Management;
using System.Security.Principal;


namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
		/// <summary>
		/// Writes one policy object into the per-user configuration file, one setting at a time.
		/// Each setting group up to block_remote_input has its own try/catch, so a missing or
		/// mistyped field is logged and the next group still runs. The groups from
		/// lock_remote_pc_name onward have no catch, so a failed cast there throws out of the
		/// method and skips every later write.
		/// </summary>
		private void ApplyPolicySettings(string userName, dynamic policy)
        {
            try
            {
                // The *_manage flag decides whether policy owns the setting. When it is false, the
                // value keys are written empty rather than "0", which leaves "unmanaged" distinct
                // from "managed and off".
                if ((bool)policy.blank_host_screen_insession_manage)
                {
                    ConfigurationIniFile.GetInstance.Write("blank_host_screen_insession_manage", "1", userName);
                    // The same policy value feeds both bhs_deploy_insession and bhs_deployment, so
                    // the two keys always hold the same value.
                    bool blankHostScreen = (bool)policy.blank_host_screen_insession;
                    ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", blankHostScreen ? "1" : "0", userName);
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", blankHostScreen ? "1" : "0", userName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("blank_host_screen_insession_manage", "0", userName);
                    ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, userName);
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, userName);
                }
            }
            catch (Exception ex)
            {
                // The log tag names the policy field, so a failure can be traced back to the
                // setting that caused it.
                Log.WriteLogFile("E@ policySettings.blank_host_screen_insession [" + ex.ToString() + "]");
            }

            try
            {
                bool isIdleTimeoutStatus = (bool)policy.idle_timeout_status;

                // The timeout status and minutes are both read before either is written. A bad
                // minutes value therefore leaves both keys untouched instead of writing the status
                // alone.
                int idleTimeoutMinutes = (int)policy.idle_timeout_minutes;
                
                ConfigurationIniFile.GetInstance.Write("Idle_timeout_status", isIdleTimeoutStatus ? "1" : "0", userName);
                // The minutes are stored exactly as given, with no range check. For example, 0 or
                // a negative number is written through as "0" or "-5".
                ConfigurationIniFile.GetInstance.Write("idle_timeout_minutes", idleTimeoutMinutes.ToString(), userName);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ policySettings.idle_timeout_status [" + ex.ToString() + "]");
            }
            
            try
            {
                // This follows the same manage/value pattern as screen blanking. An empty
                // rs_deployment means the policy does not control remote sound.
                if ((bool)policy.remote_sound_manage)
                {
                    ConfigurationIniFile.GetInstance.Write("remote_sound_manage", "1", userName);
                    bool enableRemoteSound = (bool)policy.remote_sound;
                    ConfigurationIniFile.GetInstance.Write("rs_deployment", enableRemoteSound ? "1" : "0", userName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("remote_sound_manage", "0", userName);
                    ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, userName);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ policySettings.remote_sound [" + ex.ToString() + "]");
            }

            try
            {
                bool enableHideTray = (bool)policy.hide_tray;
                // This setting goes to the "RPCEnterprise" section, not the user's section, so it
                // is shared rather than per user. When true it stores the bool's ToString() text;
                // when false it stores an empty string, not "0".
                ConfigurationIniFile.GetInstance.Write("hideTray", enableHideTray ? enableHideTray.ToString() : string.Empty, "RPCEnterprise");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ policySettings.hide_tray [" + ex.ToString() + "]");
            }

            try
            {
                // File transfer and copy_paste have no manage flag. They are always written as "1"
                // or "0", so an applied policy always overrides the user's local choice.
                bool enableFileTransfer = (bool)policy.file_transfer;
                ConfigurationIniFile.GetInstance.Write("file_transfer", enableFileTransfer ? "1" : "0", userName);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ policySettings.file_transfer [" + ex.ToString() + "]");
            }

            try
            {
                ConfigurationIniFile.GetInstance.Write("copy_paste", (bool)policy.copy_paste ? "1" : "0", userName);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ policySettings.copy_paste [" + ex.ToString() + "]");
            }

            try
            {
                if ((bool)policy.lock_host_screen_onsession_end_manage)
                {
                    ConfigurationIniFile.GetInstance.Write("lock_host_screen_onsession_end_manage", "1", userName);
                    bool lockScreen = (bool)policy.lock_host_screen_onsession_end;
                    ConfigurationIniFile.GetInstance.Write("lock_on_session_end", lockScreen ? "1" : "0", userName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("lock_host_screen_onsession_end_manage", "0", userName);
                    ConfigurationIniFile.GetInstance.Write("lock_on_session_end", string.Empty, userName);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ policySettings.lock_host_screen_onsession_end [" + ex.ToString() + "]");
            }

            try
            {
                if ((bool)policy.block_remote_input_manage)
                {
                    ConfigurationIniFile.GetInstance.Write("block_remote_input_manage", "1", userName);
                    bool blockInput = (bool)policy.block_remote_input;
                    ConfigurationIniFile.GetInstance.Write("block_remote_input", blockInput ? "1" : "0", userName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("block_remote_input_manage", "0", userName);
                    ConfigurationIniFile.GetInstance.Write("block_remote_input", string.Empty, userName);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ policySettings.block_remote_input [" + ex.ToString() + "]");
            }

            // Unlike the groups above, these writes are not wrapped. If any of these fields is
            // missing or not a bool, the exception reaches the caller, and view-only, wallpaper
            // and connection-approval settings are left as they were.
            ConfigurationIniFile.GetInstance.Write("lock_remote_pc_name", (bool)policy.lock_remote_pc_name ? "1" : "0", userName);
            ConfigurationIniFile.GetInstance.Write("lock_settings_admin_only", (bool)policy.lock_settings_admin_only ? "1" : "0", userName);
            ConfigurationIniFile.GetInstance.Write("disable_remote_pc_shutdown", (bool)policy.disable_remote_pc_shutdown ? "1" : "0", userName);
            ConfigurationIniFile.GetInstance.Write("sync_with_os_hostname", (bool)policy.sync_with_os_hostname ? "1" : "0", userName);

            if ((bool)policy.incoming_view_only_mode_manage)
            {
                ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode_manage", "1", userName);
                ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode", (bool)policy.incoming_view_only_mode ? "1" : "0", userName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode_manage", "0", userName);
                ConfigurationIniFile.GetInstance.Write("incoming_view_only_mode", string.Empty, userName);
            }

            if ((bool)policy.remove_wallpaper_on_connect_manage)
            {
                ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect_manage", "1", userName);
                ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect", (bool)policy.remove_wallpaper_on_connect ? "1" : "0", userName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect_manage", "0", userName);
                ConfigurationIniFile.GetInstance.Write("remove_wallpaper_on_connect", string.Empty, userName);
            }

            if ((bool)policy.con_req_permission_status)
            {
                ConfigurationIniFile.GetInstance.Write("con_req_permission_status", "1", userName);
                // The permission is stored as a string. A null value becomes an empty string, so
                // the key is written empty, the same as when the status flag is off.
                ConfigurationIniFile.GetInstance.Write("con_req_permission", ((string)policy.con_req_permission) ?? string.Empty, userName);
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("con_req_permission_status", "0", userName);
                ConfigurationIniFile.GetInstance.Write("con_req_permission", string.Empty, userName);
            }
        }
    }
}
