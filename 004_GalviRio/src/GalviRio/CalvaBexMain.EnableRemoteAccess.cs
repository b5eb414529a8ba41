/*
 * Configures this machine as a remote-access host and keeps companion processes informed of its
 * state. ConfigureAndEnableRemoteAccess first tries the saved host token. If that fails or is
 * skipped, it posts an encrypted auto-configure request, retrying with a new description suffix
 * when the server reports the name as taken. On success, HandleAutoConfigureSuccess spreads the
 * reply over many INI sections and signals the service through named global events, and
 * ApplyPersonalKey or SetDefaultPersonalkey writes an encrypted key to two INI stores. The
 * remaining methods copy login, user type, key and configure state into the performance-host JSON,
 * and add or remove connected viewers from "type|name|id|viewer" pipe messages.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace GalviRio
{
  /// <summary>
  /// Interaction logic for RemotePCMainUI.xaml
  /// </summary>
  public partial class RemotePCMainUI : Window
  {
    /// <summary>
    /// Copies the per-user "AWL" flag into the user's AllowWinAuth key only for enterprise plans,
    /// then signals the service. Values other than "1" or "0" leave AllowWinAuth unchanged.
    /// </summary>
    private void UpdateAllowWindowsLogin()
    {
      string currUserName = ConfigurationIniFile.GetInstance.Read("Username", "RPCEnterprise");

      // The AWL section is keyed by user name, so each account keeps its own flag, while plan_desc
      // is read from the user's own section.
      string sMachineid = ConfigurationIniFile.GetInstance.Read(currUserName, "AWL");
      string plan_desc = ConfigurationIniFile.GetInstance.Read("plan_desc", currUserName);

      // ToLower makes the match case-insensitive, so "Enterprise" also passes. An empty plan skips
      // the write but still reaches the service signal below.
      if (!string.IsNullOrEmpty(plan_desc) && plan_desc.ToLower() == "enterprise")
      {
        if (sMachineid == "1")
        {
          ConfigurationIniFile.GetInstance.Write("AllowWinAuth", "1", currUserName);
        }
        else if (sMachineid == "0")
        {
          ConfigurationIniFile.GetInstance.Write("AllowWinAuth", "0", currUserName);
        }
      }

      // The INI write above has already happened by this point; an unconfigured machine only skips
      // the event to the service.
      if (!IsMachineConfigured())
      {
        Log.WriteLogFile("unable to set allow windows login event as machine is not configured or service is not running");
        return;
      }

      // The event is opened by a global name shared with the service; a manual-reset event stays
      // signalled after Set until something resets it.
      EventWaitHandle oHandleALLOW_WIN_AUTH_FROM_RPCMAINUI = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ALLOW_WIN_AUTH_TO_SERVICE);
      oHandleALLOW_WIN_AUTH_FROM_RPCMAINUI.Set();
      Log.WriteLogFile("Enable/Disable windows login event set from service: " + sMachineid.ToString().Trim());
    }

    /// <summary>
    /// With bAutoEnable true, the saved token is tried first and the method returns if it works. A
    /// taken description continues with a suffixed name; any other error returns. With bAutoEnable
    /// false the token step is skipped and the auto-configure API is always called.
    /// </summary>
    public void ConfigureAndEnableRemoteAccess(bool bAutoEnable = false)
    {
      //1. call update_host_script with saved token to update data_model
      //2. if error is not the one related to the token, return from here else continue for auto-configure (we already tried updating data-model with the token, no need to do it again)
      UpdateHostScriptInfoError errorEnumTemp = UpdateHostScriptInfoError.None;
      // The RPCEnterprise user name wins; the RegSettings one is used only when it is empty.
      string username = ConfigurationIniFile.GetInstance.Read("Username", "RPCEnterprise");
      string username1 = ConfigurationIniFile.GetInstance.Read("Username", "RegSettings");
      if (string.IsNullOrEmpty(username))
        username = username1;

      // The saved token is read only on the auto-enable path, the only place it is used.
      string hostPT = bAutoEnable ? ConfigurationIniFile.GetInstance.Read("HostAT", username) : string.Empty;
      string hostdesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");

      // An unset description falls back to the machine name, so the request always carries a
      // non-empty host description.
      if (string.IsNullOrEmpty(hostdesc))
        hostdesc = System.Environment.MachineName;
      string plainpassword = ConfigurationIniFile.GetInstance.Read("Password", "RPCEnterprise");
      string mac_id = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");

      if (bAutoEnable)
      {
        // errorEnumTemp is filled by reference so the branches below can tell a taken description
        // from every other failure.
        bool bSuccess = UpdateHostInfoScript(true, hostPT, hostdesc, ref errorEnumTemp);
        if (bSuccess)
        {
          Log.WriteLogFile("Auto Configure: Using Previous Token Success");
          return;
        }
        else if (errorEnumTemp == UpdateHostScriptInfoError.HostDescriptionnotavailable)
        {
          //If description is not available, append a suffix and go on
          Log.WriteLogFile("%%%%% Auto Configure - host description not available -  going to appended hostdesc");
          // Changing the description here means the auto-configure call below starts with a name
          // that differs from the one just rejected.
          hostdesc = AppendRandomSuffix(hostdesc);
        }
        else
        {
          //For other errors, return from here
          Log.WriteLogFile("%%%%% Auto Configure -  [" + errorEnumTemp.ToString() + "] - returning");
          return;
        }
      }

      Log.WriteLogFile("Auto Configure: Using Previous Token null / Failed");

      //signal service to store configured = "0"
      if (IsMachineConfigured())
      {
        ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
        ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
        ConfigurationIniFile.GetInstance.Write("InSession", "0", "General Settings");

        EventWaitHandle waitHandleStart = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_START1_TO_SERVICE);
        waitHandleStart.Set();
        Log.WriteLogFile("+++ Auto Configure: Using Previous Token Failed - Setting Service Start event 0/0");

        // The thread blocks for two seconds after the signal, so the service has that long to
        // handle the start event before the configuration call.
        Thread.Sleep(2000);

        Log.WriteLogFile("Auto Configure: Using Previous Token Failed -Setting Service Started: 0 and ServiceType: 0");
      }

      // Counts duplicate-description retries; because the check is ">= 12", the API is called at
      // most 13 times.
      int iRetryCount = 0;

      // The loop repeats only through the continue on a duplicate description; every other path,
      // success included, ends in a break.
      while (true)
      {
        // Each attempt uses a new WEBAPI created with 30000 and disposed when the attempt ends.
        using (WEBAPI oWebApi = new WEBAPI(30000))
        {
          string url = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AutoConfigureHost);

          // The body is rebuilt on every pass because hostdesc may have gained a new suffix.
          string post_data = BuildAutoConfigurePostData(oWebApi, username, plainpassword, hostdesc, mac_id);

          APIResponse apiResponse = oWebApi.ExecutePostURL(url, post_data, false, SubscribeBy.HostConfigure);

          if (!apiResponse.IsSuccess)
          {
            Log.WriteLogFile("Auto Configure: API Failed - " + apiResponse.WebExceptionResponse);
            // Only this exact server text, compared in lower case, leads to a retry; any other
            // failure ends the loop.
            if (apiResponse.WebExceptionResponse.ToLower() == "error: a host with this host_description already exists")
            {
              if (iRetryCount >= 12)
              {
                Log.WriteLogFile("Auto Configure: API Failed - Host description already exists, retry count exceeded");
                break;
              }
              else
              {
                hostdesc = AppendRandomSuffix(hostdesc);
                iRetryCount += 1;
                // Five seconds between retries, so twelve retries wait about one minute in total
                // before giving up.
                Thread.Sleep(5000);
                continue;
              }
            }
            break;
          }

          // A null result, for example from an empty body, ends the method without retrying.
          AutoConfigureHostResponse responseClass = JsonConvert.DeserializeObject<AutoConfigureHostResponse>(apiResponse.response);
          if (responseClass == null)
          {
            Log.WriteLogFile("Auto Configure: API Failed - Deserialization returned null");
            break;
          }

          // Both checks must pass; any other status or code is logged and falls through to the
          // final break.
          if (responseClass.status == "OK" && responseClass.code == 200)
          {
            Log.WriteLogFile("Auto Configure: API Success");
            ThreadFunctions.CreateThread(new Action(GetUserInformation), ref objListOfThreads.GetUserTypeThread);

            // HandleAutoConfigureSuccess sets IsLaunchedFromMSIInstallation to false. The value is
            // therefore saved first and put back for ApplyPersonalKey, which reads it to decide
            // whether to apply a supplied key.
            bool bLaunchedFromMSI = IsLaunchedFromMSIInstallation;
            HandleAutoConfigureSuccess(responseClass, username, hostdesc);
            IsLaunchedFromMSIInstallation = bLaunchedFromMSI;
            ApplyPersonalKey();
            // Cleared again so code after this point does not treat the launch as an MSI install.
            IsLaunchedFromMSIInstallation = false;

            //call common methods to start
            StartConfiguredCaseThreads();

            break;
          }
          else
          {
            Log.WriteLogFile("Auto Configure: API Failed - " + responseClass.message);
          }
        }
        break;
      }
    }

    /// <summary>
    /// Encrypts the user name and password with the AES key stored under "yeksea" and an IV derived
    /// from the machine ID, then builds a form body. Every name and value goes through UrlEncode,
    /// so spaces or '&amp;' in a description cannot split fields.
    /// </summary>
    private string BuildAutoConfigurePostData(WEBAPI webApi, string username, string appPassword, string hostDescription, string macId)
    {
      CryptLib cryptLib = new CryptLib();
      // The IV depends only on macId here, so both credentials are encrypted with the same key and
      // IV.
      string iv = webApi.GetAESIV256(macId);
      string key = ConfigurationIniFile.GetInstance.Read("yeksea", "General Settings");
      //Encrypt login
      string username1 = cryptLib.encrypt(username, key, iv);
      string password1 = cryptLib.encrypt(appPassword, key, iv);

      String os = Environment.OSVersion.ToString();
      string VERSION = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");

      // Yields a body like
      // username=..&password=..&host_description=My+PC&os=..&version=..&id=..&op_type=auto_configure,
      // where UrlEncode turns spaces into '+'.
      string post_data = HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(username1) + "&" +
                                   HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(password1) + "&" +
                                   HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(hostDescription) + "&" +
                                   HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode(os) + "&" +
                                   HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(VERSION) + "&" +
                                   HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(macId) + "&" +
                                   HttpUtility.UrlEncode("op_type") + "=" + HttpUtility.UrlEncode("auto_configure");



      //get the group name - used here for Easy deployment kit use - ie. If app was installed via MSI or In app fresh install (Option 1, 2)
      string groupname = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Groupname", "RPCEnterprise");

      // group_name is added only when set, so a plain install sends seven fields and a group
      // install sends eight.
      if (!string.IsNullOrEmpty(groupname))
      {
        post_data += "&" + HttpUtility.UrlEncode("group_name") + "=" + HttpUtility.UrlEncode(groupname);
      }
      return post_data;
    }

    /// <summary>
    /// Parses the reply's message field, writes its values to several INI sections, and starts the
    /// service with its policy fetch. It then forwards policy, group and key changes to the service
    /// through global events, removes install-time keys, and refreshes the tray.
    /// </summary>
    private void HandleAutoConfigureSuccess(AutoConfigureHostResponse autoConfigureClass, string username, string sHostDescription)
    {
      // The message field carries JSON text inside the outer JSON, so it is deserialized a second
      // time.
      AutoConfigureHostResponseMessage autoConfigureMsg = JsonConvert.DeserializeObject<AutoConfigureHostResponseMessage>(autoConfigureClass.message);

      //save allow windows login flag
      string usernameRPC = ConfigurationIniFile.GetInstance.Read("Username", "RPCEnterprise");
      // sys_auth is stored in two places: per user in AWL and as AllowWinAuth in the user's
      // section, the same pair UpdateAllowWindowsLogin keeps in step.
      ConfigurationIniFile.GetInstance.Write(usernameRPC, autoConfigureMsg.sys_auth, "AWL");

      //save allow windows login flag under the user section
      ConfigurationIniFile.GetInstance.Write("AllowWinAuth", autoConfigureMsg.sys_auth, usernameRPC);

      ConfigurationIniFile.GetInstance.Write("PlanType", autoConfigureMsg.plan_type, "General Settings");
      ConfigurationIniFile.GetInstance.Write("HostAT", autoConfigureMsg.access_token, username);
      ConfigurationIniFile.GetInstance.Write("group_info", autoConfigureMsg.group_info, username);
      // An empty broker_server is replaced with a fixed default host, so WB is never written
      // blank.
      ConfigurationIniFile.GetInstance.Write("WB", string.IsNullOrEmpty(autoConfigureMsg.broker_server) ? "broker.hostlink.example" : autoConfigureMsg.broker_server, "Broker");
      // proxy_topic is written three times: in AT keyed by the RPCEnterprise user, as HostPT in
      // the user's section, and in the HostPT section keyed by user. SetDefaultPersonalkey reads
      // the AT copy.
      ConfigurationIniFile.GetInstance.Write(usernameRPC, autoConfigureMsg.proxy_topic, "AT");
      ConfigurationIniFile.GetInstance.Write("HostPT", autoConfigureMsg.proxy_topic, username);
      ConfigurationIniFile.GetInstance.Write(username, autoConfigureMsg.proxy_topic, "HostPT");
      ConfigurationIniFile.GetInstance.Write("AccountCreatedDate", autoConfigureMsg.creation_date, username);

      //Get Dynamic exchange required or not for the user info created - depending upon date
      DateTime accDateTime;
      // Only the part before the first space is parsed, so a value with a trailing time part still
      // matches "yyyy-MM-dd". If parsing fails, DynamicExchangeRequired is left as it was.
      if (DateTime.TryParseExact(autoConfigureMsg.creation_date.Split(new char[] { ' ' })[0], "yyyy-MM-dd",
                         System.Globalization.CultureInfo.InvariantCulture,
                         DateTimeStyles.None, out accDateTime))
      {

        DateTime WIN_SERVER_ONLY_RELEASE_DATE = new DateTime(2016, 09, 7);
        // The comparison is inclusive, so an account created on the cutoff day itself is flagged
        // "true".
        bool bDynamicExRequire = accDateTime >= WIN_SERVER_ONLY_RELEASE_DATE;
        Log.WriteLogFile(bDynamicExRequire ? "Auto Configure: New account created after 7th Sep 2016" : "Auto Configure: Old account created before 7th Sep 2016");
        ConfigurationIniFile.GetInstance.Write("DynamicExchangeRequired", bDynamicExRequire ? "true" : "false", "RegSettings");
      }

      ConfigurationIniFile.GetInstance.Write("MaxHostCount", autoConfigureMsg.hosts_allowed.ToString(), username);
      ConfigurationIniFile.GetInstance.Write("AesEncrypted", "1", "General Settings");
      ConfigurationIniFile.GetInstance.DeleteKey("Remember Me", "RegSettings");


      // get InSession read everytime as when new install, this will be 1 always and writting it back will effect other
      string sInSession = ConfigurationIniFile.GetInstance.Read("InSession", "General Settings");
      // An existing "1" is kept; anything else, including empty, is normalised to "0".
      if (sInSession != "1")
      {
        ConfigurationIniFile.GetInstance.Write("InSession", "0", "General Settings");
      }

      string strWOLMID = ConfigurationIniFile.GetInstance.Read("WOLMID", username);
      // A stored WOLMID of abc gives
      // {"message_type":"HOST_DETAILS_UPDATE","details":{"wol":"abc"}} under "WOL Updated".
      ConfigurationIniFile.GetInstance.Write("WOL Updated", "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + strWOLMID + "\"}}", username);
      // The description goes to both the Unicode and the plain INI stores under two key names
      // each, so readers of either store see the same value.
      ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("Host Description", sHostDescription, "RegSettings");
      ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("ScriptHostDesc", sHostDescription, "RegSettings");
      ConfigurationIniFile.GetInstance.Write("Host Description", sHostDescription, "RegSettings");
      ConfigurationIniFile.GetInstance.Write("ScriptHostDesc", sHostDescription, "RegSettings");
      ConfigurationIniFile.GetInstance.Write("Username", username, "RegSettings");

      // The policy fetch thread, service start and flag12 forwarding run only when the host is not
      // disabled.
      if (!IsHostdisabled())
      {
        ThreadFunctions.CreateBoolParameterThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref objListOfThreads.GroupAPICallNetworkChangeThead, true);
        StartCalvaBexService();

        // Blocks for eight seconds after starting the service before IsPolicyApplied is checked.
        System.Threading.Thread.Sleep(8000);

        // The flag is reset to "false" before signalling, so each "true" leads to one policy-ID
        // event and one flag12 update.
        if (ConfigurationIniFile.GetInstance.Read("IsPolicyApplied", "RPCEnterprise") == "true")
        {
          ConfigurationIniFile.GetInstance.Write("IsPolicyApplied", "false", "RPCEnterprise");

          var HandleEVENT_UPDATE_POLICYID = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_POLICYID);
          HandleEVENT_UPDATE_POLICYID.Set();
          System.Threading.Thread.Sleep(2000);
          ConfigurationIniFile.GetInstance.Write("flag12_set ", "1", username);
          string flag12Value = EnterPrisePolicySettings.GetInstance.GetFlag12JsonValue(false);
          ConfigurationIniFile.GetInstance.Write("flag12_value ", flag12Value, username);

          //Event to config flag12_set and flag12_value in service pool
          //Depending account info will be fetched from service start request.(no need to send it again from here)
          var HandleEVENT_UPDATE_FLAG12_TO_SERVICE = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
          HandleEVENT_UPDATE_FLAG12_TO_SERVICE.Set();

          Log.WriteLogFile(" @CAE event set : " + PredefinedGlobalEvents.GetInstance.EVENT_UPDATE_FLAG12_TO_SERVICE);
        }

      }

      //Check if groupname is change from earlier groupname -->Then update groupinfo broadcast
      if (!bApplicationLaunchFromStartup && !shouldRetainOldValues || IsGroupnameFromMSI)
      {
        EventWaitHandle GROUP_UPDATE = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_GROUPINFO_UPDATE);
        GROUP_UPDATE.Set();

        Thread.Sleep(1000);
        Log.WriteLogFile("Group update info updated");
        // Cleared so a later call does not signal again for the same MSI group name.
        IsGroupnameFromMSI = false;
      }



      IsLaunchedFromMSIInstallation = false;

      // After these deletions, a later run finds none of the install-time MSI values; the
      // enterprise keys below are removed from both INI stores.
      ConfigurationIniFile.GetInstance.DeleteKey("InstallationFromMsi", "RPCEnterpriseMSI");
      ConfigurationIniFile.GetInstance.DeleteKey("Computername", "RPCEnterpriseMSI");
      ConfigurationIniFile.GetInstance.DeleteKey("HostAllowDeny", "RPCEnterpriseMSI");
      ConfigurationIniFile.GetInstance.DeleteKey("LockOnSessionEndMSI", "RPCEnterpriseMSI");
      ConfigurationIniFile.GetInstance.DeleteKey("hideTray", "RPCEnterpriseMSI");

      ConfigurationIniFile.GetInstance.DeleteKey("Groupname", "RPCEnterprise");

      ConfigurationIniFile.GetInstance.DeleteKey("PersonalKey", "RPCEnterprise");
      ConfigurationIniFile.GetInstance.DeleteKey("AutoUpdate", "RPCEnterprise");

      ConfigurationIniFileForUnicode.GetInstance.DeleteKey("Groupname", "RPCEnterprise");
      ConfigurationIniFileForUnicode.GetInstance.DeleteKey("PersonalKey", "RPCEnterprise");
      ConfigurationIniFileForUnicode.GetInstance.DeleteKey("AutoUpdate", "RPCEnterprise");

      // When password change is allowed, the key is marked non-default and the service is told
      // that the key changed.
      if (ConfigurationIniFile.GetInstance.Read("AllowPasswordChange", username) == "1")
      {
        ConfigurationIniFile.GetInstance.Write("IsDefaultkey", "0", "RegSettings");
        Log.WriteLogFile("Since pwd set, so singnaling to service");
        new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_SELF_PK_TO_SERVICE).Set();
      }


      //if due to auto-startup do not broadcast group info
      if (!bApplicationLaunchFromStartup)
      {
        // Wraps the group_info just written into a HOST_DETAILS_UPDATE message stored under the
        // user in "GroupInfo Broadcast".
        string GroupInfo = ConfigurationIniFile.GetInstance.Read("group_info", username);
        ConfigurationIniFile.GetInstance.Write(username, "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"group_info\":\"" + GroupInfo + "\"}}", "GroupInfo Broadcast");
      }

      if (ConfigurationIniFile.GetInstance.Read("InSession", "General Settings").ToString().Trim() == "1")
      {
        new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CONNECTED_VIEWERS_FROM_SERVICE).Set();
      }

      if (ProductInfo.ProductType == ProductTypeEnum.Mirror)
      {
        // For the Mirror product type, the proxy topic and IDs are also handed to the mirror UI
        // through a JSON file and an event.
        SetEventToMirrorUI(username);
      }


      UpdateSystemTrayOptionsAndStatus();

      //Add Computer Alert Notification Email only on fresh installaiton
      if (ConfigurationIniFile.GetInstance.Read("FreshInstall", "General Settings") == "1")
        CommonMethods.GetInstance.AddComputerEmailAlert(sHostDescription);
    }

    /// <summary>
    /// Acts only for fresh, MSI or LFMSI launches. A supplied key is validated and stored; "RMV",
    /// "NOKEY" or an invalid key gets the default key. With no supplied key, an existing key is
    /// kept unless the proxy topic changed.
    /// </summary>
    private void ApplyPersonalKey()
    {
      if (IsLaunchedDuringFreshInstallation || IsLaunchedFromMSIInstallation || IsLaunchedfromLFMSI)
      {
        if (!string.IsNullOrEmpty(EnterPrise_PersonalKey))
        {
          Log.WriteLogFile("****Recieved personal key from msi/easy deployement");

          // These two values ask for the existing key to be removed, so the default key is set and
          // nothing else is checked.
          if (EnterPrise_PersonalKey == "RMV" || EnterPrise_PersonalKey == "NOKEY")
          {
            Log.WriteLogFile("****Auto Configure: user passed pk as RMV/NOKEY, so removing existing pk and setting default pk");
            SetDefaultPersonalkey();
            return;
          }

          // Accepted lengths are 4 to 25 inclusive; a 3-character or 26-character key gets the
          // default instead.
          if (EnterPrise_PersonalKey.Length < 4 || EnterPrise_PersonalKey.Length > 25)
          {
            Log.WriteLogFile("Auto Configure: Invalid Personal Key length [" + EnterPrise_PersonalKey.Length + "]");
            Log.WriteLogFile("Auto Configure: Invalid Personal Key recieved - Setting default key");
            SetDefaultPersonalkey();
          }
          else if (EnterPrise_PersonalKey.StartsWith(" ") || EnterPrise_PersonalKey.EndsWith(" "))
          {
            // Leading or trailing spaces reject the key outright rather than trimming it.
            Log.WriteLogFile("Key shouldn't start or end with space.Not able to set");
            Log.WriteLogFile("Auto Configure: Invalid Personal Key recieved - Setting default key");
            SetDefaultPersonalkey();
          }
          else
          {
            bool isPKUnicode = false;

            // The key is converted to Base64, with isPKUnicode reporting the Unicode case, then
            // AES-encrypted; GetSelfMachinePersonalKey reverses these steps using the flag written
            // below.
            string encryptedPersonalKey = CommonMethods.AesHostKeyEncrypt(UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(EnterPrise_PersonalKey, ref isPKUnicode));
            ConfigurationIniFile.GetInstance.Write("Access Password", encryptedPersonalKey, "RegSettings");
            // The same encrypted value is written to both the main INI and the separate PK INI
            // store.
            ConfigurationPKIniFile.GetInstance.Write("Access Password", encryptedPersonalKey, "RegSettings");

            ConfigurationIniFile.GetInstance.Write("isPKUnicode", isPKUnicode ? "1" : "0", "RegSettings");
            ConfigurationIniFile.GetInstance.Write("IsDefaultkey", "0", "RegSettings");
          }
        }
        else
        {
          // With no key supplied, a changed proxy topic always replaces any existing key with the
          // default.
          if (bProxyTopicDifferent)
          {
            Log.WriteLogFile("Auto Configure: Proxy topic is different, so not able to set personal key");
            SetDefaultPersonalkey();
            return;
          }

          // A key already in RegSettings is kept untouched when the proxy topic has not changed.
          if (!string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read("Access Password", "RegSettings")))
          {
            Log.WriteLogFile("Auto Configure: Existing Personal Key is present, so not required to set personal key");
            return;
          }

          Log.WriteLogFile("Auto Configure: Existing Personal Key is not present, so setting default personal key");
          SetDefaultPersonalkey();
        }
      }
    }

    /// <summary>
    /// Derives the default key from the first four characters of the stored proxy topic, so topic
    /// "abcd1234" gives "abcd". It encrypts that key like a user key, writes both stores, marks it
    /// as default and notifies the service.
    /// </summary>
    private void SetDefaultPersonalkey()
    {
      try
      {
        string usernameRPC = ConfigurationIniFile.GetInstance.Read("Username", "RPCEnterprise");
        string sProxyTopic = string.Empty;

        sProxyTopic = ConfigurationIniFile.GetInstance.Read(usernameRPC, "AT");

        // A missing or too-short topic leaves every key unchanged, and the check keeps
        // Substring(0, 4) from throwing.
        if (string.IsNullOrEmpty(sProxyTopic) || sProxyTopic.Length < 4)
        {
          Log.WriteLogFile("SetDefaultPersonalkey: proxyTopic is null or too short [" + sProxyTopic + "]");
          return;
        }

        bool bIsUnicodePK = false;
        string sProxyTopic4Chars = sProxyTopic.Substring(0, 4);
        string sPersonalKeyDefaultInAPKFormat = CommonMethods.AesHostKeyEncrypt(UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(sProxyTopic4Chars, ref bIsUnicodePK));

        string sIsPKUnicode = bIsUnicodePK ? "1" : "0";
        ConfigurationIniFile.GetInstance.Write("isPKUnicode", sIsPKUnicode, "RegSettings");

        ConfigurationIniFile.GetInstance.Write("Access Password", sPersonalKeyDefaultInAPKFormat, "RegSettings");
        ConfigurationPKIniFile.GetInstance.Write("Access Password", sPersonalKeyDefaultInAPKFormat, "RegSettings");

        // AllowPasswordChange "0" plus IsDefaultkey "1" mark the key as default.
        // GetHostPersonalKeyDetails then reports no key for a non-User account.
        ConfigurationIniFile.GetInstance.Write("AllowPasswordChange", "0", usernameRPC);
        ConfigurationIniFile.GetInstance.Write("IsDefaultkey", "1", "RegSettings");

        //Signal service to update Personal Key
        EventsToService.GetInstance.NotifyPersonalKeyChangeToService();
      }
      catch (Exception ex)
      {
        // Any failure is only logged, so callers continue with whatever was written before it.
        Log.WriteLogFile("E @ SetDefaultPersonalkey [" + ex.ToString() + "]");
      }
    }

    /// <summary>
    /// Writes the proxy topic, deployment ID and machine ID as indented JSON, then sets an
    /// auto-reset event that releases one waiting thread per Set. Failures are logged, and if the
    /// file write throws the event is not set.
    /// </summary>
    public void SetEventToMirrorUI(string username)
    {
      try
      {
        //generate json
        RPCMirrorJson _RPCMirrorJson = new RPCMirrorJson
        {
          rpc_proxy_topic = ConfigurationIniFile.GetInstance.Read("HostPT", username),
          rpc_deployment_id = ConfigurationIniFile.GetInstance.Read("DeployementID", "RPCEnterprise"),
          macID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings")
        };

        //save to json file
        string json = JsonConvert.SerializeObject(_RPCMirrorJson, Newtonsoft.Json.Formatting.Indented);
        Log.WriteLogFile("TAEH updating json  [" + json + "]");
        // An empty path from GetRPCMirrorJsonPath makes WriteAllText throw, which lands in the
        // catch below.
        System.IO.File.WriteAllText(GetRPCMirrorJsonPath(), json);

        //signal mirror UI
        EventWaitHandle HandleEVENT_RPC_MIRROR_CONFIGURE = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_RPC_MIRROR_CONFIGURE);
        HandleEVENT_RPC_MIRROR_CONFIGURE.Set();
        Log.WriteLogFile("Set the " + PredefinedGlobalEvents.GetInstance.EVENT_RPC_MIRROR_CONFIGURE + " event to MirrorUI");
      }
      catch (Exception ex)
      {
        Log.WriteLogFile("E @ TAEH while setting mirror configure event [" + ex.ToString() + "]");

      }
    }

    /// <summary>
    /// Places mirror_rpc.json under the common application data folder, adding the product folder
    /// only when the running assembly's directory contains that name. Returns an empty string if
    /// anything throws.
    /// </summary>
    public string GetRPCMirrorJsonPath()
    {
      string sRPCHostJsonFilePath = string.Empty;
      try
      {
        string myPath = Assembly.GetExecutingAssembly().Location;
        // Keeps the trailing backslash, so "C:\App\Host\x.exe" yields "C:\App\Host\".
        string directoryPath = myPath.Substring(0, (myPath.LastIndexOf("\\") + 1));
        string sProgramData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
        string HostAppFoldername = SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.HostApplicationFoldername);
        // Contains is a substring test, so any directory that includes the folder name selects it.
        string foldername = directoryPath.Contains(HostAppFoldername) ? HostAppFoldername : string.Empty;
        sRPCHostJsonFilePath = Path.Combine(sProgramData, foldername, "mirror_rpc.json");
      }
      catch (Exception ex)
      {
        Log.WriteLogFile("Exception in - GetRPCMirrorJsonPath --- " + ex.ToString());
      }
      return sRPCHostJsonFilePath;
    }

    #region Performance Host Details Action between UI and Serivce

    /// <summary>
    /// A performanceHostJsonComputerSettingsObj that is not PerformanceHostComputerSettings throws
    /// on the cast, and the exception is logged. The JSON is updated only for full-suite or host
    /// products.
    /// </summary>
    public void UpdatePerformanceHostJsonComputerSetting(object performanceHostJsonComputerSettingsObj)
    {
      try
      {
        PerformanceHostComputerSettings performanceHostJsonComputerSettings = (PerformanceHostComputerSettings)performanceHostJsonComputerSettingsObj;

        if (IsFullSuite() || IsAnyHost())
        {
          PerformanceHostJson.GetInstance.UpdateComputerSettingsJsonForPolicy(performanceHostJsonComputerSettings);
        }
      }
      catch(Exception ex)
      {
        Log.WriteLogFile("Ex @ UPHJC [" + ex.ToString());
      }
    }

    /// <summary>
    /// Logs the preference and its value, then forwards both unchanged; exceptions are logged and
    /// swallowed.
    /// </summary>
    public void UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference hostCodecPeferenceEnum, bool value)
    {
      try
      {
        Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Preference Change Cmd : "
                               + hostCodecPeferenceEnum.ToString() + ", value : " + value.ToString());
        PerformanceHostJson.GetInstance.UpdateJsonSettingPreferenceChange(hostCodecPeferenceEnum, value);
      }
      catch(Exception ex)
      {
        Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonPreferenceChange : " + ex.ToString());
      }
    }

    /// <summary>
    /// Machine ID and configured state are always sent. The account, token, broker, key and option
    /// fields are filled only when DesktopIconClick Login is "true"; otherwise a logged-out
    /// snapshot is written.
    /// </summary>
    private void UpdatePerformanceHostJsonLogin()
    {
      try
      {
        if (IsFullSuite() || IsAnyHost())
        {
          Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Login");
          PerformanceHostLogin performanceHostLoginObj = new PerformanceHostLogin();
          string sLoginUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
          string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();

          performanceHostLoginObj.MachineID = machineID;
          performanceHostLoginObj.HostConfigured = IsMachineConfigured();

          if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
          {
            performanceHostLoginObj.Login = true;

            performanceHostLoginObj.EmailAddress = sLoginUserName;
            // The user name field takes the proxy topic stored in AT under the login e-mail, not
            // the e-mail itself.
            performanceHostLoginObj.UserName = ConfigurationIniFile.GetInstance.Read(sLoginUserName, "AT"); // proxy topic
            performanceHostLoginObj.Token = ConfigurationIniFile.GetInstance.Read("HostAT", sLoginUserName);

            string brokerServer = ConfigurationIniFile.GetInstance.Read("WB", "Broker");

            if (!string.IsNullOrEmpty(brokerServer))
            {
              brokerServer = "wss://" + brokerServer;
            }

            performanceHostLoginObj.Broker = brokerServer;

            bool isEnablePersonalKey = false;
            string personalKey = string.Empty;

            GetHostPersonalKeyDetails(out isEnablePersonalKey, out personalKey);

            performanceHostLoginObj.EnablePersonalKey = isEnablePersonalKey;
            performanceHostLoginObj.PersonalKey = personalKey;

            // Windows authentication is reported only when ObjUt.User is true and AllowWinAuth for
            // the login user is "1".
            if (ObjUt.User && ConfigurationIniFile.GetInstance.Read("AllowWinAuth", sLoginUserName) == "1")
            {
              performanceHostLoginObj.EnableWindowsAuth = true;
            }

            if (ConfigurationIniFile.GetInstance.Read("RemoveWallpaper", "General Settings") == "1")
            {
              performanceHostLoginObj.RemoveWallpaper = true;
            }

            if (ConfigurationIniFile.GetInstance.Read("ShowRPCNotifications", "General Settings") == "1")
            {
              performanceHostLoginObj.showAccessDetails = true;
            }
          }

          PerformanceHostJson.GetInstance.UpdateJsonSettingOnLogin(performanceHostLoginObj);

          // The logged JSON holds only these six fields, leaving out the proxy topic, token and
          // personal key.
          string performanceHostLoginJsonString = JsonConvert.SerializeObject(new
          {
            performanceHostLoginObj.MachineID,
            performanceHostLoginObj.HostConfigured,
            performanceHostLoginObj.Login,
            performanceHostLoginObj.EmailAddress,
            performanceHostLoginObj.Broker,
            performanceHostLoginObj.EnablePersonalKey
          });

          Log.WriteLogFile("Performance Host : Login : " + performanceHostLoginJsonString);

        }
      }
      catch(Exception ex)
      {
        Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonLogin : " + ex.ToString());
      }
    }

    /// <summary>
    /// When ObjUt.User is false, the AWL value is sent as the allow-windows-login preference. File
    /// transfer and restart both start enabled; only "sub user" (case-insensitive) can have either
    /// turned off by a "0" in FTAllowed or RemoteReboot.
    /// </summary>
    private void UpdatePerformanceHostJsonUserType()
    {
      try
      {
        Log.WriteLogFile("Performance Host : Updated Performance Host Json File during UserType");
        string sLoginUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

        if (!ObjUt.User)
        {
          bool bAllowLogin = ConfigurationIniFile.GetInstance.Read(sLoginUserName, "AWL") == "1";
          UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference.AllowWindowsLogin, bAllowLogin);
        }

        PerformanceHostUserType performanceHostUserTypeObj = new PerformanceHostUserType();
        performanceHostUserTypeObj.EnableFileTransfer = true;
        performanceHostUserTypeObj.EnableRestart = true;

        string userTypeStr = GetUserTypeInfoForPerformance();

        if (!string.IsNullOrEmpty(userTypeStr) && userTypeStr.ToLower() == "sub user")
        {
          //file transfer value extraction  -> "FTAllowed"
          if (ConfigurationIniFile.GetInstance.Read("FTAllowed", sLoginUserName) == "0")
          {
            performanceHostUserTypeObj.EnableFileTransfer = false;
          }

          //restart value extraction -> "RemoteReboot"
          if (ConfigurationIniFile.GetInstance.Read("RemoteReboot", sLoginUserName) == "0")
          {
            performanceHostUserTypeObj.EnableRestart = false;
          }
        }

        PerformanceHostJson.GetInstance.UpdateJsonSettingUserType(performanceHostUserTypeObj);

        string userTypeJsonObjStr = JsonConvert.SerializeObject(performanceHostUserTypeObj);

        Log.WriteLogFile("Performance Host : UserType : " + userTypeJsonObjStr);
      }
      catch(Exception ex)
      {
        Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonUserType : " + ex.ToString());
      }
    }
    /// <summary>
    /// Sends a newly constructed PerformanceHostLogin, so whatever login data was stored is
    /// replaced by the object's initial values.
    /// </summary>
    private void UpdatePerformanceHostJsonLogout()
    {
      try
      {
        Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Logout");
        PerformanceHostLogin performanceHostLoginObj = new PerformanceHostLogin();
        PerformanceHostJson.GetInstance.UpdateJsonSettingOnLogin(performanceHostLoginObj);
      }
      catch(Exception ex)
      {
        Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonLogout : " + ex.ToString());
      }
    }
    /// <summary>
    /// Recomputes the key and its enabled flag through GetHostPersonalKeyDetails and forwards both,
    /// so the JSON matches the current INI state.
    /// </summary>
    private void UpdatePerformanceHostJsonSetChangePersonalKey()
    {
      try
      {
        Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Personal Key change");
        bool isEnablePersonalKey = false;
        string personalKey = string.Empty;

        GetHostPersonalKeyDetails(out isEnablePersonalKey, out personalKey);
        PerformanceHostJson.GetInstance.UpdateJsonSettingPersonalKey(isEnablePersonalKey, personalKey);
      }
      catch(Exception ex)
      {
        Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonSetChangePersonalKey : " + ex.ToString());
      }
    }
    /// <summary>
    /// An unconfigured machine sends a new PerformanceHostConfigure with no configured flag, key or
    /// token set.
    /// </summary>
    private void UpdatePerformanceHostJsonEnableDisable()
    {
      try
      {
        Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Enable/Disable");
        PerformanceHostConfigure configureObj = new PerformanceHostConfigure();
        if (IsMachineConfigured())
        {
          configureObj.HostConfigured = true;
          bool isEnablePersonalKey = false;
          string personalKey = string.Empty;
          GetHostPersonalKeyDetails(out isEnablePersonalKey, out personalKey);
          configureObj.EnablePersonalKey = isEnablePersonalKey;
          configureObj.PersonalKey = personalKey;
          string sLoginUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
          configureObj.Token = ConfigurationIniFile.GetInstance.Read("HostAT", sLoginUserName);
        }
        PerformanceHostJson.GetInstance.UpdateJsonSettingHostConfigureState(configureObj);
      }
      catch (Exception ex)
      {
        Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonEnableDisable : " + ex.ToString());
      }
    }

    /// <summary>
    /// Both outputs are set first, so callers get false and empty on any exception. The key is read
    /// only for a configured machine. A non-User account whose IsDefaultkey is "1" gets none, and
    /// the enabled flag is true exactly when the key is non-empty.
    /// </summary>
    private void GetHostPersonalKeyDetails(out bool isEnablePersonalKey, out string personalKey)
    {
      isEnablePersonalKey = false;
      personalKey = string.Empty;
      try
      {
        if (IsMachineConfigured())
        {
          if (ObjUt.User) //if current user is sub user , always available, personal key.
          {
            personalKey = GetSelfMachinePersonalKey();
          }
          else //if current user is main user we need to check IsDefaultkey key in registry
          {
            if (ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings") != "1")
            {
              personalKey = GetSelfMachinePersonalKey();
            }
          }
        }

        if (!string.IsNullOrEmpty(personalKey))
          isEnablePersonalKey = true;
      }
      catch (Exception ex)
      {
        Log.WriteLogFile("Performance Host : E @ GetHostPersonalKeyDetails : " + ex.ToString());
      }
    }

    /// <summary>
    /// Reverses the storage steps: AES-decrypts "Access Password", then decodes Base64 only when
    /// isPKUnicode is "1". Returns an empty string if anything throws.
    /// </summary>
    private string GetSelfMachinePersonalKey()
    {
      string personalKey = string.Empty;
      try
      {
        string sDecryptedPersonalKey = CommonMethods.AesHostKeyDecrypt(ConfigurationIniFile.GetInstance.Read("Access Password", "RegSettings"));
        if (ConfigurationIniFile.GetInstance.Read("isPKUnicode", "RegSettings") == "1")
        {
          personalKey = UnicodeConversionUtility.GetInstance.ConvertFromBase64(sDecryptedPersonalKey, "0");
        }
        else
        {
          personalKey = sDecryptedPersonalKey;
        }
      }
      catch (Exception ex)
      {
        Log.WriteLogFile("Performance Host : E @ GetSelfMachinePersonalKey : " + ex.ToString());
      }
      return personalKey;
    }

    #endregion

    #region Pipe Connection with Performance Host svc

    /// <summary>
    /// Starts the access notification pipe client only in deep-integration mode; otherwise it only
    /// logs.
    /// </summary>
    public void LaunchPipeConnectionWithPerformanceHostService()
    {
      try
      {
        if (IsPerformanceHostDeepIntegration)
        {
          Log.WriteLogFile("Start AcessNotificationPipe");
          RPCPipeWithPerformanceService.StartAccessDetailPipeClient("AcessNotificationPipe");
        }
        else
        {
          Log.WriteLogFile("It's not a Performance Host DeepIntegration so not starting AcessNotificationPipe");
        }
      }
      catch(Exception ex)
      {
        Log.WriteLogFile("Ex @ LaunchPipeConnectionWithPerformanceHostService [" + ex.ToString() + "]");
      }
    }

    /// <summary>
    /// Splits the message on '|' into type, machine name, viewer ID and viewer name, with absent
    /// fields empty. "1001" adds a viewer, "1002" removes one by ID, and "1005" starts the details
    /// pipe client; any other type is ignored.
    /// </summary>
    public void OnPipeMessageReceivedFromPerformanceService(string notificationPipeName, string message)
    {
      try
      {
        Log.WriteLogFile(notificationPipeName + " -> OnPipeMessageReceivedFromPerformanceService : " + message);

        string[] tokenArray = message.Split('|');

        string type = tokenArray[0];

        // With two or more fields, a blank name becomes "Unknown"; with only the type present it
        // stays empty.
        string machineName = tokenArray.Length > 1 ? (string.IsNullOrWhiteSpace(tokenArray[1]) ? "Unknown" : tokenArray[1]) : string.Empty;

        string connectedViewerMachineId = tokenArray.Length > 2 ? tokenArray[2] : string.Empty;

        string connectedViewerName = tokenArray.Length > 3 ? tokenArray[3] : string.Empty;

        if (type == "1001")
        {
          if (!string.IsNullOrWhiteSpace(connectedViewerMachineId))
          {
            // Quotes are trimmed, so "1001|\"PC1\"|42|Ann" stores viewer 42 as PC1 (Ann).
            machineName = machineName.Trim(new char[] { '\"' });

            if (!string.IsNullOrEmpty(connectedViewerName))
            {
              machineName = machineName + " (" + connectedViewerName + ")";
            }

            ConnectedViewerInfoClass connectedViewerInfo = new ConnectedViewerInfoClass();
            connectedViewerInfo.viewerMachineID = connectedViewerMachineId;
            connectedViewerInfo.viewerName = machineName;

            AddToPerformanceConnectedViewers(connectedViewerInfo);

            ShowSelfMachineDetails();
          }
        }
        else if (type == "1002")
        {
          // A missing or blank viewer ID skips both the removal and the display refresh.
          if (!string.IsNullOrWhiteSpace(connectedViewerMachineId))
          {
            RemoveFromPerformanceConnectedViewers(connectedViewerMachineId);
            ShowSelfMachineDetails();
          }
        }
        else if (type == "1005")
        {
          RPCPipeWithPerformanceServiceForDetails.StartAccessDetailPipeClient("AcessDetailsNotificationPipe");
        }
      }
      catch (Exception ex)
      {
        Log.WriteLogFile("Performance Host : Exception @ OnPipeMessageReceivedFromPerformanceService ["+ex.Message+"]");
      }
    }

    /// <summary>
    /// Returns true when any viewer in the list has the given ID; the comparison is an exact,
    /// case-sensitive string match.
    /// </summary>
    public bool IsPerformanceConnectedViewer(string viewerMachineId)
    {
      return AllConnectedPerformanceViewersList.FirstOrDefault(x => x.viewerMachineID == viewerMachineId) != null;
    }

    private List<ConnectedViewerInfoClass> GetPerformanceConnectedViewers()
    {
      return AllConnectedPerformanceViewersList;
    }
    #endregion
  }
}
