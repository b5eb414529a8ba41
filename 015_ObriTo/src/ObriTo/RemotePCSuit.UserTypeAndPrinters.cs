/*
 * Fetches the signed-in account's type and preferences from a web service and applies them
 * locally. GetUserType posts the stored tokens, unwraps a JSON reply whose "message" field is
 * itself JSON text, and walks its keys. From those keys it updates per-user INI entries, the
 * static App role flags, codec settings through CodecJson.Instance, and window elements through
 * the Dispatcher. It ends by optionally signalling a machine-wide refresh event and showing or
 * hiding the permission panel. A long-running listener re-applies codec values whenever a named
 * global event fires, and the remaining helpers query or record installed printers through WMI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs the whole account-sync pass in one call. Results are keyed by the section named
        /// after the stored username. Because the keys of the nested message are handled in the
        /// order the server sends them, some branches depend on values set by earlier keys. The
        /// usertype branch reads bGroups from userpreferences, paid_subscription reads
        /// App.FreeSubUser from ecomFlag, and sys_auth reads App.UserTypePlanDescription from
        /// plan_desc. Any value not yet set falls back to its default or to a value left by an
        /// earlier call.
        /// </summary>
        private void GetUserType()
        {
            // A local INI reader for this pass. AddDeletePrinterCheck and WriteLocalPrinters use
            // the class member named ini rather than this instance.
            IniFile ini = new IniFile("RPCSettings.ini");
            string viewerAT = ini.Read("ViewerAT", "AT");
            string url = "https://web1.service.example/rpcnew/api/v2/userType";

            // The username stored under DesktopIconClick. It is both the section name for every
            // per-user write below and the key used to look up the proxy topic.
            string sUserName = ini.Read("Username", "DesktopIconClick");

            // The form body joins two stored values as they are. The token comes from ViewerAT in
            // section AT, and proxy_topic comes from the AT entry keyed by the username.
            string postData = "token=" + viewerAT + "&proxy_topic=" + ini.Read(sUserName, "AT");
            string result = string.Empty;
            // Stays false unless a comp_pref of "Groups" is seen. The sub-user and admin-sub-user
            // branches read it to choose the group-admin layout and the GroupSubAdmin flag.
            bool bGroups = false;
            // ExecuteURL reports success as its return value and fills result by reference. On
            // failure only the returned text is logged, and processing skips straight to the
            // refresh and panel steps after this block.
            if (ExecuteURL(url, ref result, postData))
            {
                RPCSuiteLog.WriteLogFile("GetUserType - Result [" + result + "]");
                try
                {
                    JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                    jsSerializer.MaxJsonLength = int.MaxValue;
                    // JavaScriptSerializer turns a JSON object into a Dictionary<string, object>,
                    // which the foreach below enumerates as key/value pairs. A reply that is not a
                    // JSON object, or that fails to parse, throws inside this try and is logged by
                    // the outer catch.
                    ICollection objReqParams = jsSerializer.DeserializeObject(result) as ICollection;
                    object objMessage = new object();
                    string sMessage = string.Empty;
                    string sUserType = string.Empty;
                    bool bSubscribed = false;
                    string sSysauth = string.Empty;
                    // Scans the top-level keys only until "message" is found. Key matching here
                    // ignores case, so "Message" also matches.
                    foreach (KeyValuePair<string, object> kv in objReqParams)
                    {

                        if (kv.Key.ToLower() == "message")
                        {
                            objMessage = kv.Value;
                            sMessage = objMessage.ToString();

                            try
                            {
                                // The message value is expected to be JSON text, not an
                                // already-parsed object, so its string form is parsed a second
                                // time. If parsing fails, the catch below logs it, skips all
                                // remaining keys, and still breaks out of the outer loop.
                                ICollection objMessageReqParams = jsSerializer.DeserializeObject(sMessage) as ICollection;

                                // Each key of the inner object goes through the chain below. A key
                                // that matches none of the branches is ignored. The
                                // userpreferences and product-specific blocks run separately from
                                // the main else-if chain, so one key can pass through more than
                                // one of them.
                                foreach (KeyValuePair<string, object> KeyValue in objMessageReqParams)
                                {
                                    object objValue = new Object();
                                    string UserPrefsVal = string.Empty;
                                    // userpreferences is a third level of JSON text, parsed the
                                    // same way. An empty string skips all preference handling.
                                    if (KeyValue.Key.ToLower() == "userpreferences")
                                    {
                                        UserPrefsVal = KeyValue.Value.ToString();
                                        if (!string.IsNullOrEmpty(UserPrefsVal))
                                        {
                                            jsSerializer = new JavaScriptSerializer();
                                            jsSerializer.MaxJsonLength = int.MaxValue;
                                            ICollection objUserPref = jsSerializer.DeserializeObject(UserPrefsVal) as ICollection;

                                            // The cast assumes the preferences parse to a JSON
                                            // object. Any other shape throws here, outside the
                                            // comp_pref try, and ends the whole message loop
                                            // through the catch below. A found is_admin value is
                                            // stored lower-cased in the user's section.
                                            if (((Dictionary<string, object>)objUserPref).TryGetValue("is_admin", out objValue))
                                            {
                                                objValue.ToString();
                                                ini.Write("is_admin", objValue.ToString().ToLower(), sUserName);
                                            }

                                            // The previously stored SSO flag for this user. It is
                                            // compared with the server value to detect a change of
                                            // sign-in mode.
                                            string strSSOFlag = string.Empty;
                                            strSSOFlag = ini.Read("sso_flag", sUserName);

                                            string sso_flag = string.Empty;
                                            if (((Dictionary<string, object>)objUserPref).TryGetValue("sso_flag", out objValue))
                                            {
                                                sso_flag = objValue.ToString();
                                                // The comparison ignores case. For example, stored
                                                // "true" against server "True" counts as unchanged:
                                                // the flag is rewritten lower-cased and
                                                // LogoutRequired is cleared to 0. When they differ
                                                // and nothing was stored yet, no write happens at
                                                // all.
                                                if (strSSOFlag.ToLower() == sso_flag.ToLower())
                                                {
                                                    ini.Write("sso_flag", objValue.ToString().ToLower(), sUserName);
                                                    ini.Write("LogoutRequired", "0", sUserName);
                                                }
                                                else
                                                {
                                                    // show apply changes popup for BOTH the sso <=> non_sso prefs cases
                                                    if (!string.IsNullOrEmpty(strSSOFlag))//to handle case : when user logged in host first time and we add host account, in this case sso_flag will be empty , we should not show the pop-up in that case
                                                    {
                                                        RPCSuiteLog.WriteLogFile("SSO accoutn preferences changed ");
                                                        // A real change, such as stored "false" and server
                                                        // "true", records the new flag, sets LogoutRequired
                                                        // to 1, and shows the notice on its own thread.
                                                        ini.Write("sso_flag", objValue.ToString().ToLower(), sUserName);
                                                        ini.Write("LogoutRequired", "1", sUserName);
                                                        Thread thdSSOPrefsChange = new Thread(SSOAccountChangedToNonSSOMsg);
                                                        thdSSOPrefsChange.Start();
                                                        // Returning here ends the whole method. Every later
                                                        // key, the post-loop Windows-authentication step,
                                                        // the refresh event, the codec registration values
                                                        // and the permission-panel update are all skipped
                                                        // for this call.
                                                        return;
                                                    }
                                                }
                                            }

                                            try
                                            {
                                                // Maps the computer-list preference onto bGroups.
                                                // "Groups" gives true, and "All Comps" or "Selected
                                                // Comps" give false. Any other value leaves bGroups
                                                // as it was, and a failure here is logged without
                                                // stopping the loop.
                                                if (((Dictionary<string, object>)objUserPref).TryGetValue("comp_pref", out objValue))
                                                {
                                                    if (objValue.ToString() == "Groups")
                                                    {
                                                        bGroups = true;
                                                    }
                                                    else if (objValue.ToString() == "All Comps" || objValue.ToString() == "Selected Comps")
                                                    {
                                                        bGroups = false;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ while reading comp_pref [" + ex.ToString()+"]");
                                            }
                                        }
                                    }

                                    // Runs for every inner key under this product-name check, but
                                    // only acts when the key is plan_desc. It rewrites the codec
                                    // host and personal-key settings from the local host
                                    // configuration.
                                    if (App.ProductName == "RemotePC")
                                    {
                                        //Codec
                                        try
                                        {
                                            // ServiceStarted in General Settings equal to "1",
                                            // after trimming spaces, is treated as the machine
                                            // being configured as a host. Any other value,
                                            // including empty, takes the disabled path.
                                            string strConfiguredAsHost = ini.Read("ServiceStarted", "General Settings").Trim();

                                            if (KeyValue.Key.ToLower() == "plan_desc")
                                            {
                                                // Only this product-specific path sets sUserType.
                                                // The post-loop Windows-authentication step
                                                // therefore runs only when this product and an
                                                // enterprise plan are both present.
                                                if (KeyValue.Value.ToString().ToLower() == "enterprise")
                                                {
                                                    sUserType = "enterprise";;
                                                    if (strConfiguredAsHost == "1")
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                                                        RPCSuiteLog.WriteLogFile("Codec Host Enabled from GetUserType - ENT");
                                                        // The personal key is pushed to the codec only when
                                                        // IsDefaultkey is exactly "0". Any other value
                                                        // clears the key and turns key authentication off,
                                                        // even though the stored password was already
                                                        // decrypted.
                                                        string strIsDefaultKey = ini.Read("IsDefaultkey", "RegSettings");
                                                        string sPersonalDecrytedValue = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));
                                                        string sPersonaVal = string.Empty;
                                                        // When isPKUnicode is "1", the decrypted value is
                                                        // treated as Base64 and converted before use.
                                                        // Otherwise the decrypted text is used directly.
                                                        if (ini.Read("isPKUnicode", "RegSettings") == "1")
                                                        {
                                                            sPersonaVal = Utilities.ConvertFromBase64(sPersonalDecrytedValue, "0");
                                                        }
                                                        else
                                                        {
                                                            sPersonaVal = sPersonalDecrytedValue;
                                                        }

                                                        if (strIsDefaultKey == "0")
                                                        {
                                                            CodecJson.Instance.UpdateJsonSettingPersonalKey(sPersonaVal);
                                                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                                                        }
                                                        else
                                                        {
                                                            CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                                                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false);
                                                        RPCSuiteLog.WriteLogFile("Codec Host Disabled from GetUserType - ENT");
                                                        CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                                                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                                                    }
                                                }
                                                else
                                                {
                                                    // Non-enterprise plans skip the IsDefaultkey check.
                                                    // A configured host always gets the decrypted
                                                    // personal key with authentication enabled, and an
                                                    // unconfigured one gets both cleared.
                                                    if (strConfiguredAsHost == "1")
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                                                        RPCSuiteLog.WriteLogFile("Codec Host Enabled from GetUserType - Non-ENT");
                                                        string sPersonalDecrytedValue = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));
                                                        string sPersonalValue = string.Empty;
                                                        if (ini.Read("isPKUnicode", "RegSettings") == "1")
                                                        {
                                                            sPersonalValue = Utilities.ConvertFromBase64(sPersonalDecrytedValue, "0");
                                                        }
                                                        else
                                                        {
                                                            sPersonalValue = sPersonalDecrytedValue;
                                                        }
                                                        CodecJson.Instance.UpdateJsonSettingPersonalKey(sPersonalValue);
                                                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                                                    }
                                                    else
                                                    {
                                                        CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false);
                                                        RPCSuiteLog.WriteLogFile("Codec Host Disabled from GetUserType - Non-ENT");
                                                        CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                                                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception @ while reading comp_pref [" + ex.ToString()+"]");
                                        }
                                    }

                                    // Matches the user type case-insensitively against four
                                    // values. Each match sets exactly one of the four App role
                                    // flags and clears the other three. An unrecognised value
                                    // leaves all App flags and INI entries unchanged.
                                    if (KeyValue.Key.ToLower() == "usertype")
                                    {
                                        sMessage = KeyValue.Value.ToString();
                                        if (sMessage.ToLower() == "sub user")
                                        {
                                            App.IsSubUser = true;
                                            App.IsUser = false;
                                            App.IsSubAdmin = false;
                                            App.IsSuperAdmin = false;
                                            // Dispatcher.Invoke runs the block synchronously on
                                            // the window's thread, which owns the bound visibility
                                            // properties and the margins changed here. The INI
                                            // writes happen inside the same block, so they finish
                                            // before the loop moves on.
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                ini.Write("SubUser", "1", sUserName);
                                                ini.Write("SuperAdmin", "0", sUserName);
                                                ini.Write("User", "0", sUserName);
                                                ini.Write("SubAdmin", "0", sUserName);
                                                ini.Write("EntepriseUser", "1", "RPCEnterprise");
                                                ini.Write("Username", sUserName, "RPCEnterprise");
                                                ini.Write("HostUser", "0", "General Settings");
                                                ShowAddGroupIcon = Visibility.Collapsed;
                                                ShowTBLine = Visibility.Collapsed;
                                                // Thickness takes left, top, right and bottom. Only
                                                // the left offset of the expand/collapse icon
                                                // differs between layouts: 360 here, 365 with
                                                // groups, and 415 for the admin variants without
                                                // groups.
                                                ExpandCollapseIcon.Margin = new Thickness(360, -3, 0, 11);
                                                // bGroups holds a value only if userpreferences came
                                                // before usertype in the message. Otherwise this
                                                // takes the non-group path.
                                                if (bGroups)
                                                {
                                                    App.IsGroupUser = true;
                                                    ini.Write("GroupSubAdmin", "1", sUserName);
                                                    ShowAddGroupIcon = Visibility.Collapsed;
                                                    ShowTBLine = Visibility.Collapsed;
                                                    ExpandCollapseIcon.Margin = new Thickness(365, -3, 0, 11);
                                                    RefreshIcon.Margin = new Thickness(0, 0, 70, 12);
                                                    RPCSuiteLog.WriteLogFile("Logged in user is subuser and group admin role");
                                                }
                                                else
                                                {
                                                    App.IsGroupUser = false;
                                                    ini.Write("GroupSubAdmin", "0", sUserName);
                                                    RPCSuiteLog.WriteLogFile("Logged in user is subuser, not a group admin role");
                                                }
                                            });
                                        }
                                        else if (sMessage.ToLower() == "user")
                                        {
                                            App.IsUser = true;
                                            App.IsSubUser = false;
                                            App.IsSubAdmin = false;
                                            App.IsSuperAdmin = false;
                                            // A plain user is the only role that marks the machine
                                            // as a host user and clears the enterprise flag. It
                                            // does not write the enterprise Username entry.
                                            this.Dispatcher.Invoke(() =>
                                                {
                                                    ini.Write("User", "1", sUserName);
                                                    ini.Write("SubUser", "0", sUserName);
                                                    ini.Write("SuperAdmin", "0", sUserName);
                                                    ini.Write("SubAdmin", "0", sUserName);
                                                    ini.Write("EntepriseUser", "0", "RPCEnterprise");
                                                    App.IsGroupUser = false;
                                                    ini.Write("GroupSubAdmin", "0", sUserName);
                                                    ini.Write("HostUser", "1", "General Settings");
                                                });
                                        }
                                        else if (sMessage.ToLower() == "admin sub user")
                                        {
                                            App.IsSubAdmin = true;
                                            App.IsUser = false;
                                            App.IsSubUser = false;
                                            App.IsSuperAdmin = false;
                                            // The admin sub-user starts with the add-group icon
                                            // and toolbar line visible. The bGroups check then
                                            // hides them again for group admins and moves the
                                            // refresh icon 70 units from the right instead of 20.
                                            this.Dispatcher.Invoke(() =>
                                                {
                                                    ini.Write("SubAdmin", "1", sUserName);
                                                    ini.Write("SubUser", "0", sUserName);
                                                    ini.Write("User", "0", sUserName);
                                                    ini.Write("SuperAdmin", "0", sUserName);
                                                    ini.Write("EntepriseUser", "1", "RPCEnterprise");
                                                    ini.Write("Username", sUserName, "RPCEnterprise");
                                                    ini.Write("HostUser", "0", "General Settings");
                                                    ExpandCollapseIcon.Margin = new Thickness(415, -3, 0, 11);
                                                    ShowAddGroupIcon = Visibility.Visible;
                                                    ShowTBLine = Visibility.Visible;
                                                    // to check the admin has group 
                                                    if (bGroups)
                                                    {
                                                        App.IsGroupUser = true;
                                                        ini.Write("GroupSubAdmin", "1", sUserName);
                                                        ShowAddGroupIcon = Visibility.Collapsed;
                                                        ShowTBLine = Visibility.Collapsed;
                                                        ExpandCollapseIcon.Margin = new Thickness(365, -3, 0, 11);
                                                        RefreshIcon.Margin = new Thickness(0, 0, 70, 12);
                                                        RPCSuiteLog.WriteLogFile("Logged in user is subadmin and group admin role");
                                                    }
                                                    else
                                                    {
                                                        App.IsGroupUser = false;
                                                        ini.Write("GroupSubAdmin", "0", sUserName);
                                                        ExpandCollapseIcon.Margin = new Thickness(415, -3, 0, 11);
                                                        RefreshIcon.Margin = new Thickness(0, 0, 20, 12);
                                                        RPCSuiteLog.WriteLogFile("Logged in user is subAdmin, not a group admin role");
                                                    }
                                                });
                                        }
                                        else if (sMessage.ToLower() == "super admin")
                                        {
                                            App.IsSuperAdmin = true;
                                            App.IsUser = false;
                                            App.IsSubAdmin = false;
                                            App.IsSubUser = false;
                                            // Super admin keeps the add-group controls visible and
                                            // always clears the group flag, regardless of bGroups.
                                            this.Dispatcher.Invoke(() =>
                                                {
                                                    ini.Write("SuperAdmin", "1", sUserName);
                                                    ini.Write("SubUser", "0", sUserName);
                                                    ini.Write("User", "0", sUserName);
                                                    ini.Write("SubAdmin", "0", sUserName);
                                                    ini.Write("EntepriseUser", "1", "RPCEnterprise");
                                                    ini.Write("Username", sUserName, "RPCEnterprise");
                                                    ini.Write("HostUser", "0", "General Settings");
                                                    ExpandCollapseIcon.Margin = new Thickness(415, -3, 0, 11);
                                                    ShowAddGroupIcon = Visibility.Visible;
                                                    ShowTBLine = Visibility.Visible;
                                                    App.IsGroupUser = false;
                                                    ini.Write("GroupSubAdmin", "0", sUserName);
                                                });
                                        }
                                    }
                                    else if (KeyValue.Key.ToLower() == "plan_desc")
                                    {
                                        // Stores the plan lower-cased both in
                                        // App.UserTypePlanDescription and in the user's INI
                                        // section. The sys_auth branch and the permission-panel
                                        // step later compare against this value.
                                        if (KeyValue.Value != null)
                                        {
                                            App.UserTypePlanDescription = KeyValue.Value.ToString().ToLower();
                                            ini.Write("plan_desc", KeyValue.Value.ToString().ToLower(), sUserName);
                                            if (KeyValue.Value.ToString().ToLower() == "enterprise")
                                            {
                                                // Enterprise plans show the expand/collapse icon.
                                                // Other plans hide it together with the add-group
                                                // controls and move the refresh icon from 20 to 50
                                                // units off the right edge.
                                                this.Dispatcher.Invoke(() =>
                                                    {
                                                        ShowExpandCollapseIcon = Visibility.Visible;
                                                        RefreshIcon.Margin = new Thickness(0, 0, 20, 12);
                                                    });
                                            }
                                            else
                                            {
                                                this.Dispatcher.Invoke(() =>
                                                    {
                                                        ShowExpandCollapseIcon = Visibility.Collapsed;
                                                        ShowAddGroupIcon = Visibility.Collapsed;
                                                        ShowTBLine = Visibility.Collapsed;
                                                        RefreshIcon.Margin = new Thickness(0, 0, 50, 12);
                                                    });
                                            }
                                        }
                                    }
                                    else if (KeyValue.Key.ToLower() == "account_status")
                                    {
                                        // Written unchanged to General Settings, not to the
                                        // per-user section.
                                        ini.Write("AccountStatus", KeyValue.Value.ToString(), "General Settings");
                                    }
                                    else if (KeyValue.Key == "paid_subscription")
                                    {
                                        // Unlike most keys, both the key and the "YES" value are
                                        // matched with exact case. Only "YES" marks the plan as
                                        // paid and rearranges the one-time grids; every other
                                        // value just sets bSubscribed to false.
                                        if (KeyValue.Value.ToString() == "YES")
                                        {
                                            RPCSuiteLog.WriteLogFile("paid_subscription [" + KeyValue.Value.ToString()+"]");
                                            ini.Write("PlanType", "Paid User", "General Settings");
                                            RPCSuiteLog.WriteLogFile("RemotePC User paid_subscription: [" + KeyValue.Value.ToString() + "] ");
                                            if (App.ProductName == "RemotePC")
                                            {
                                                // With the Login flag set to "true", the
                                                // connect-one-time grid is shown and the always-on
                                                // grids span 2 columns to leave room for it.
                                                // Otherwise both one-time grids are hidden and the
                                                // always-on grids span all 3 columns.
                                                if (ini.Read("Login", "DesktopIconClick") == "true")
                                                {
                                                    this.Dispatcher.Invoke(() =>
                                                        {
                                                            ShowOneTimeRPCGrid = Visibility.Collapsed;
                                                            ShowConnectOneTimeRPCGrid = Visibility.Visible;
                                                            Grid.SetColumnSpan(this.AlwaysOnRPCGrid, 2);
                                                            Grid.SetColumnSpan(this.AlwaysOnRPCGridCompact, 2);
                                                        });
                                                }
                                                else
                                                {
                                                    this.Dispatcher.Invoke(() =>
                                                        {
                                                            ShowOneTimeRPCGrid = Visibility.Collapsed;
                                                            ShowConnectOneTimeRPCGrid = Visibility.Collapsed;
                                                            Grid.SetColumnSpan(this.AlwaysOnRPCGrid, 3);
                                                            Grid.SetColumnSpan(this.AlwaysOnRPCGridCompact, 3);
                                                        });
                                                }
                                            }
                                            else if (App.ProductName == "RPCViewer")
                                            {
                                                if (ini.Read("Login", "DesktopIconClick") == "true")
                                                {
                                                    // App.FreeSubUser is set by the ecomFlag branch, so
                                                    // it takes effect here only if ecomFlag arrived
                                                    // earlier in this message or was set by a previous
                                                    // call.
                                                    if (App.FreeSubUser)
                                                    {
                                                        this.Dispatcher.Invoke(() =>
                                                            {
                                                                ShowOneTimeRPCGrid = Visibility.Collapsed;
                                                                ShowConnectOneTimeRPCGrid = Visibility.Collapsed;
                                                                Grid.SetColumnSpan(this.AlwaysOnRPCGrid, 3);
                                                                Grid.SetColumnSpan(this.AlwaysOnRPCGridCompact, 3);
                                                            });
                                                    }
                                                    else
                                                    {
                                                        this.Dispatcher.Invoke(() =>
                                                            {
                                                                ShowOneTimeRPCGrid = Visibility.Collapsed;
                                                                ShowConnectOneTimeRPCGrid = Visibility.Visible;
                                                                Grid.SetColumnSpan(this.AlwaysOnRPCGrid, 2);
                                                                Grid.SetColumnSpan(this.AlwaysOnRPCGridCompact, 2);
                                                            });
                                                    }
                                                }
                                                else
                                                {
                                                    this.Dispatcher.Invoke(() =>
                                                        {
                                                            ShowOneTimeRPCGrid = Visibility.Collapsed;
                                                            ShowConnectOneTimeRPCGrid = Visibility.Collapsed;
                                                            Grid.SetColumnSpan(this.AlwaysOnRPCGrid, 3);
                                                            Grid.SetColumnSpan(this.AlwaysOnRPCGridCompact, 3);
                                                        });
                                                }
                                            }
                                        }
                                        else
                                        {
                                            bSubscribed = false;
                                        }
                                    }
                                    else if (KeyValue.Key == "file_transfer")
                                    {
                                        // The value is stored lower-cased. The codec turns file
                                        // transfer and clipboard on only for exactly "1", so any
                                        // other value, such as "true", disables both.
                                        ini.Write("FTAllowed", KeyValue.Value.ToString().ToLower(), sUserName);
                                        if (App.ProductName == "RemotePC")
                                        {
                                            if (KeyValue.Value.ToString() == "1")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableFileTransfer(true);
                                                CodecJson.Instance.UpdateJsonSettingEnableClipboard(true);
                                            }
                                            else
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableFileTransfer(false);
                                                CodecJson.Instance.UpdateJsonSettingEnableClipboard(false);
                                            }
                                        }
                                    }
                                    else if (KeyValue.Key == "blank_host_screen")
                                    {
                                        // The remaining feature keys follow one pattern. The raw
                                        // value is stored under a short per-user key, and for the
                                        // codec-enabled product the matching codec switch is on
                                        // only when the value is exactly "1".
                                        ini.Write("BHS", KeyValue.Value.ToString(), sUserName);
                                        if (App.ProductName == "RemotePC")
                                        {
                                            if (KeyValue.Value.ToString() == "1")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableBHS(true);
                                            }
                                            else
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableBHS(false);
                                            }
                                        }
                                    }
                                    else if (KeyValue.Key == "block_remote_input")
                                    {
                                        ini.Write("BRI", KeyValue.Value.ToString(), sUserName);
                                        if (App.ProductName == "RemotePC")
                                        {
                                            if (KeyValue.Value.ToString() == "1")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableBlockInput(true);
                                            }
                                            else
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableBlockInput(false);
                                            }
                                        }
                                    }
                                    else if (KeyValue.Key == "remote_reboot")
                                    {
                                        ini.Write("RemoteReboot", KeyValue.Value.ToString(), sUserName);
                                        if (App.ProductName == "RemotePC")
                                        {
                                            if (KeyValue.Value.ToString() == "1")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableRestart(true);
                                            }
                                            else
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableRestart(false);
                                            }
                                        }
                                    }
                                    else if (KeyValue.Key == "hide_tray")
                                    {
                                        // Only recorded in the user's section; no codec setting
                                        // changes.
                                        ini.Write("hideTray", KeyValue.Value.ToString(), sUserName);
                                    }
                                    else if (KeyValue.Key == "remote_print")
                                    {
                                        // Non-plain users also get the value in the RPCEnterprise
                                        // section. AddDeletePrinterCheck writes it to the per-user
                                        // section.
                                        if (!App.IsUser)
                                        {
                                            ini.Write("remote_print", KeyValue.Value.ToString(), "RPCEnterprise");
                                        }
                                        RPCSuiteLog.WriteLogFile("Before Printer verification");

                                        // The printer check runs on its own thread and is not
                                        // awaited. The "After" log line below is written as soon
                                        // as the thread starts, not when the check finishes. The
                                        // lambda captures this iteration's KeyValue, so it reads
                                        // the remote_print value.
                                        Thread thdprint = new Thread(() =>
                                        {
                                            AddDeletePrinterCheck(KeyValue.Value.ToString());
                                        });

                                        // The apartment state must be set before Start; calling it
                                        // afterwards would throw.
                                        thdprint.SetApartmentState(ApartmentState.STA);
                                        thdprint.Start();
                                        RPCSuiteLog.WriteLogFile("After Printer verification");
                                    }

                                    if (KeyValue.Key == "ecomFlag")
                                    {
                                        // A value of exactly "S" while bSubscribed is false sets
                                        // App.FreeSubUser. Nothing in this method clears that flag
                                        // back to false.
                                        ini.Write("ecomflag", KeyValue.Value.ToString(), sUserName);
                                        if (KeyValue.Value.ToString() == "S" && !bSubscribed)
                                        {
                                            App.FreeSubUser = true;
                                        }
                                    }

                                    // Acts only once the plan description already reads
                                    // "enterprise", so it depends on plan_desc appearing earlier
                                    // in this message or on a previous call. If that description
                                    // is still null, the ToLower call throws and ends the message
                                    // loop.
                                    if (KeyValue.Key == "sys_auth" && App.UserTypePlanDescription.ToLower() == "enterprise")
                                    {
                                        string sSysAuth = string.Empty;
                                        sSysAuth = KeyValue.Value.ToString();
                                        RPCSuiteLog.WriteLogFile("^^^GetUserType - sysauth [" + sSysAuth.ToString() + "]");

                                        string sRegUsername = ini.Read("Username", "DesktopIconClick");

                                        // Records the raw value in the AWL section under the
                                        // DesktopIconClick username, which is the same key as
                                        // sUserName. The lines below then overwrite that entry
                                        // with a normalised "1" or "0".
                                        ini.Write(sRegUsername, sSysAuth.ToString(), "AWL");
                                        if (sSysAuth.ToString() == "1")
                                        {
                                            ini.Write(sUserName, "1", "AWL");
                                            if (App.ProductName == "RemotePC")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                                            }
                                        }
                                        else
                                        {
                                            ini.Write(sUserName, "0", "AWL");
                                            if (App.ProductName == "RemotePC")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                                            }
                                        }
                                    } //sys_auth

                                    // Captured on every pass, regardless of plan, so the post-loop
                                    // step can reapply Windows authentication once the whole
                                    // message has been read.
                                    if (KeyValue.Key == "sys_auth")
                                    {
                                        sSysauth = KeyValue.Value.ToString();
                                    }                                   
                                }
                            }
                            catch (Exception Ex)
                            {
                                RPCSuiteLog.WriteLogFile("Error getting user type from message: " + result);
                                RPCSuiteLog.WriteLogFile("Error-" + Ex.Message);
                            }
                            // Once "message" has been handled, or has failed, no further top-level
                            // keys are examined.
                            break;
                        }
                    }
                    // Reapplies Windows authentication after the loop. A sys_auth that arrived
                    // before plan_desc, and so was skipped above, still takes effect here, but
                    // only in the codec product's enterprise path.
                    if (sUserType.ToLower() == "enterprise")
                    {
                        if (App.ProductName == "RemotePC")
                        {
                            if (sSysauth == "1")
                            {
                                CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                            }
                            else
                            {
                                CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures of the first parse and of the outer key scan. In that case
                    // no role or preference is applied, but the steps after this block still run.
                    RPCSuiteLog.WriteLogFile("Exception getting usertype from result: " + result);
                    RPCSuiteLog.WriteLogFile("Error-" + ex.Message);
                }
            }
            else
            {
                RPCSuiteLog.WriteLogFile("Error getting user type: " + result);
            }

            // bUserSettingsChanged is not assigned here, so its value comes from elsewhere in the
            // class. Plain users skip the group and host list fetch before the refresh is
            // signalled.
            if (bUserSettingsChanged)
            {
                if (!App.IsUser)
                {
                    lstGroupNameID = FetchGroupsWithHostList(sUserName);
                }

                // Opens, or creates, a machine-wide manual-reset event and sets it. It stays
                // signalled until a listener resets it, so a listener that starts waiting later
                // still sees the refresh.
                EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCRefreshSuite");
                ewh.Set();
                RPCSuiteLog.WriteLogFile("Auto-Refresh set");
            }

            // The codec-enabled product always records the current username and MACID, whether or
            // not the service call succeeded.
            if (App.ProductName == "RemotePC")
            {
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(sUserName);
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
            }

            try
            {
                // Uses whatever plan description is current, possibly from an earlier call if this
                // one never saw plan_desc. A null description throws, which the catch below only
                // logs. The panel is touched only when the compact host view exists.
                if (App.UserTypePlanDescription.ToLower() == "enterprise")
                {
                    RPCSuiteLog.WriteLogFile("Showing permission panel, since it's a enterprise user");

                    if (hostCompactView != null)
                        hostCompactView.RPCConnectionPermissionPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Not Showing permission panel, since it's a team user");
                    if (hostCompactView != null)
                        hostCompactView.RPCConnectionPermissionPanel.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("E @ showing / hiding permission panel");
            }            
        }

        /// <summary>
        /// Loops for the life of its thread, re-running CodecPnoUpdateValuesAgain each time another
        /// process signals the global codec event. Only a thread abort, or five failures to set up
        /// the wait, ends it.
        /// </summary>
        private void WaitForCodecJsonUpdateEventFromService()
        {
            int remainingExceptionLimit = 0;

            while (true)
            {
                try
                {
                    // Opens, or creates, the manual-reset event shared across sessions by its
                    // Global name. If this throws, for example on access rights, control drops to
                    // the outer catch's retry count.
                    EventWaitHandle eventCodecJsonUpdateEventFromService = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\CodecRefreshFromService");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("CodecJsonUpdateEventFromService: Waiting");

                            // Blocks without a timeout until the event is set.
                            eventCodecJsonUpdateEventFromService.WaitOne();

                            RPCSuiteLog.WriteLogFile("CodecJsonUpdateEventFromService Received");
                            // A manual-reset event stays signalled after WaitOne returns.
                            // Resetting it here keeps the next WaitOne from returning at once in a
                            // tight loop. A signal that arrives while the update runs remains set
                            // and triggers one more round.
                            eventCodecJsonUpdateEventFromService.Reset();

                            try
                            {
                                RPCSuiteLog.WriteLogFile(" Again updating codec values");
                                CodecPnoUpdateValuesAgain();
                            }
                            catch (Exception Ex)
                            {
                                RPCSuiteLog.WriteLogFile(" Exception @ WaitForCodecJsonUpdateEventFromService [" + Ex.ToString() + "]");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // On .NET Framework a ThreadAbortException is raised again at the end
                            // of each catch. This one closes the handle, and the outer abort catch
                            // then leaves the loop.
                            eventCodecJsonUpdateEventFromService.Close();
                            return;
                        }
                        catch (Exception Ex)
                        {
                            // Other errors during waiting or resetting are logged and the wait
                            // restarts at once, without a delay or a limit.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForCodecJsonUpdateEventFromService: " + Ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception Ex)
                {
                    // Setup failures wait one second before retrying. The counter goes 1 through 4
                    // with a retry after each, and the fifth failure ends the method for good.
                    System.Threading.Thread.Sleep(1000);
                    remainingExceptionLimit++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForCodecJsonUpdateEventFromService event (" + remainingExceptionLimit + ") at WaitForCodecJsonUpdateEventFromService: " + Ex.Message);
                    if (remainingExceptionLimit < 5)
                    {
                        continue; //While
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Reports whether WMI lists a printer with exactly this name. Any failure to connect or
        /// query is logged and reported as false, the same as a printer that is not found.
        /// </summary>
        public static bool IsPrinterInstalled(string sPrinterName)
        {
            int iInstalledPrinters = 0;

            try
            {
                // The scope is stored in a shared static field, so concurrent callers overwrite
                // each other's scope.
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath);
                oManagementScope.Connect();

                SelectQuery oSelectQuery = new SelectQuery();
                // WQL string literals need backslashes doubled and single quotes escaped, in that
                // order. Backslashes come first so the backslash added before a quote is not
                // doubled too. For example, a\b becomes a\\b and O'Neil becomes O\'Neil.
                oSelectQuery.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + sPrinterName.Replace(@"\", "\\\\").Replace("'", "\\'") + "'";

                ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oSelectQuery);
                // Reading Count runs the query and counts the matching Win32_Printer entries.
                iInstalledPrinters = oObjectSearcher.Get().Count;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("[Exception]" + DateTime.Now.ToString() + "[IsPrinterInstalled - " + ex.ToString() + "]");
            }

            return iInstalledPrinters > 0; // Returns true if printer is installed
        }

        /// <summary>
        /// Runs on the STA thread started by GetUserType. It stores the remote_print value in the
        /// user's section, then checks for the PRINTERNAME printer when the value is "1" or empty.
        /// A value of "0", or any other value, stops after the write.
        /// </summary>
        private void AddDeletePrinterCheck(string printervalue)
        {
            try
            {
                string sUserName = ini.Read("Username", "DesktopIconClick");
                ini.Write("remote_print", printervalue, sUserName);
                if (!string.IsNullOrEmpty(printervalue))//so checking if it is 0 or 1
                {
                    if (printervalue == "1")
                    {
                        IsPrinterInstalled(PRINTERNAME);
                    }
                }
                else
                {
                    IsPrinterInstalled(PRINTERNAME);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Add/Delete printer [" + ex.ToString()+"]");
            }
        }

        /// <summary>
        /// Delegates directly to AddRemotePCPrinter, with no checks of its own.
        /// </summary>
        private void AddRPCPrinter()
        {
            AddRemotePCPrinter();
        }

        /// <summary>
        /// Delegates directly to DeleteRemotePCPrinter, with no checks of its own.
        /// </summary>
        private void DeleteRPCPrinter()
        {
            DeleteRemotePCPrinter();
        }

        /// <summary>
        /// Records the names of all installed printers as one pipe-separated string in the LP entry
        /// of General Settings. A WMI failure is logged and leaves LP unchanged.
        /// </summary>
        private void WriteLocalPrinters()
        {
            try
            {
                ManagementObjectSearcher printerObjectQuery = new ManagementObjectSearcher("SELECT * from Win32_Printer");
                string sPrinterNames = string.Empty;
                foreach (ManagementBaseObject printerObject in printerObjectQuery.Get())
                {
                    object propValue = printerObject.GetPropertyValue("Name");
                    // The separator goes before each name once the string is non-empty. For
                    // example, A and B give "A|B". A null name adds nothing, so null then X gives
                    // "X", while A, null, B gives "A||B".
                    if (!string.IsNullOrEmpty(sPrinterNames))
                    {
                        sPrinterNames = sPrinterNames + "|" + (propValue != null ? propValue.ToString() : null);
                    }
                    else
                    {
                        sPrinterNames = sPrinterNames + (propValue != null ? propValue.ToString() : null);
                    }
                }
                // No printers write an empty string, which replaces any earlier list.
                ini.Write("LP", sPrinterNames, "General Settings");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in WriteLocalPrinters : " + ex.Message);
            }
        }
    }
}
