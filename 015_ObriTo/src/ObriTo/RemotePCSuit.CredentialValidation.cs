/*
 * Validates the host name and personal key typed into the window and, once they pass, registers
 * this machine as an unattended-access host. ValidateUserCredentials reports problems inline
 * through CRAErrorText. AutoValidateUserCredentials returns name errors through a ref string and
 * shows key errors in message boxes. TryAutoEnablingHost asks the server whether the host may be
 * enabled; on success it stops the window's listener threads, stores the registration, starts
 * policy, share and monitor threads, and then updates the UI according to Program.g_uAccessStatus.
 * Settings pass between these steps through the ini field and two ini files opened by name, and
 * ExecuteGetURL is a GET helper that accepts only JSON replies.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Validation
        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure: duplicate name, blank
        /// name, forbidden characters, trimmed length, converted length, then the four key checks.
        /// Each failure focuses the offending box, puts a message in CRAErrorText and returns
        /// false. Passing every check returns true.
        /// </summary>
        private bool ValidateUserCredentials()
        {
            // Only passed by ref to Utilities.ConvertToBase64 in the length check below.
            bool strError = false;
            //Host Name Validations
            bool hostdescriptionvalidation = true;
            // Read once for the duplicate search; the later checks read hostHostDesc.Text again.
            string _currentHostName = hostHostDesc.Text;
            try
            {
                // An empty name skips the duplicate search and is caught by the blank check below.
                if (!string.IsNullOrEmpty(_currentHostName))
                {
                    // First pass asks whether any child in any group already carries this name,
                    // comparing trimmed and lower-cased text. Null groups and null children are
                    // skipped.
                    if (OriginalObsColGrpHostListData.ToList().Any(
                       x => x != null && x.Children.ToList().Any(y => y != null && (y?.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower()))))
                    {
                        // This machine's own ID from the General Settings section, used to tell
                        // whether the matching name belongs to this computer.
                        string macIDForCheck = ini.Read("ID", "General Settings").Trim();
                        // Second pass: a name match only counts as this computer's own when one
                        // child has both this machine's ID and the typed name. For example, if
                        // another computer is called Office and this one is Laptop, typing Office
                        // matches a name but no ID-plus-name pair, so it is rejected; retyping
                        // Laptop is accepted.
                        if (!OriginalObsColGrpHostListData.Any(
                           x => x != null && x.Children.Any(y => y != null && (
                           (y?.MachineID?.Trim()?.ToLower() == macIDForCheck?.ToLower()) ?
                           y.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower() : false))))
                        {
                            
                            hostHostDesc.Focus();
                            CRAErrorText.Text = ObriTo.Properties.strings.String_ComputerNameExists;
                            CRAErrorText.Visibility = Visibility.Visible;
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in the duplicate search is only logged. Validation continues with the
                // remaining checks, so the name can still pass.
                RPCSuiteLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + ",Error : " + e?.Message);
            }


            // This test is untrimmed: a name made only of spaces passes here and then fails the
            // trimmed length check below.
            if (String.IsNullOrEmpty(hostHostDesc.Text))
            {
                hostHostDesc.Focus();
                CRAErrorText.Text = ObriTo.Properties.strings.String_ComputerNameCannotBlank;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            else if (isEmojiCharacter(hostHostDesc.Text))
            {
                this.Cursor = Cursors.Arrow;
                hostHostDesc.Focus();
                // This branch uses a literal message rather than a resource string.
                CRAErrorText.Text = "Computer Name Cannot Contain '|'  or Emojis";
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            else if (hostHostDesc.Text.Trim().Length < 1 || hostHostDesc.Text.Trim().Length > 50)
            {
                hostHostDesc.Focus();
                CRAErrorText.Text = ObriTo.Properties.strings.String_ComputerName1to50Char;
                CRAErrorText.Visibility = Visibility.Visible;
                // The trimmed text replaces what was typed, so surrounding spaces are gone on the
                // next attempt.
                hostHostDesc.Text = hostHostDesc.Text.Trim();
                return false;
            }
            else if (Utilities.ConvertToBase64(hostHostDesc.Text.Trim(), ref strError).Length < 1 || Utilities.ConvertToBase64(hostHostDesc.Text.Trim(), ref strError).Length > 50)
            {
                // The 1 to 50 limit applies to the string returned by ConvertToBase64, not to the
                // typed name. A name that passed the previous check can therefore still fail here.
                hostHostDesc.Focus();
                CRAErrorText.Text = ObriTo.Properties.strings.Strings_ComputerNameLong;
                CRAErrorText.Visibility = Visibility.Visible;
                hostHostDesc.Text = hostHostDesc.Text.Trim();
                return false;
            }


            // Key checks start only after the name is accepted. Leading or trailing spaces are
            // rejected before emptiness is tested, and the key is never trimmed.
            if (hostHostKey.Password.StartsWith(" ") || hostHostKey.Password.EndsWith(" "))
            {
                hostHostKey.Focus();
                CRAErrorText.Text = ObriTo.Properties.strings.String_EnterNewCompName;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            else if (String.IsNullOrEmpty(hostHostKey.Password))
            {
                hostHostKey.Focus();
                CRAErrorText.Text = ObriTo.Properties.strings.String_EnterValidPK;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            else if (hostHostKey.Password.Length < 4 || hostHostKey.Password.Length > 25)
            {

                // The accepted range is 4 to 25 characters inclusive: a 3-character key fails and
                // a 25-character key passes.
                hostHostKey.Focus();
                CRAErrorText.Text = ObriTo.Properties.strings.String_KeyMin4to15Char;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            else if (!hostHostKey.Password.Equals(hostHostKeyConfirm.Password))
            {
                // The comparison is exact and case-sensitive. Only the confirm box gets focus on a
                // mismatch.
                hostHostKeyConfirm.Focus();
                CRAErrorText.Text = ObriTo.Properties.strings.String_KeyNoMatchTry;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            // Always true at this point, since every failing branch has already returned.
            return hostdescriptionvalidation;
        }

        /// <summary>
        /// Applies the same name and key rules as ValidateUserCredentials, without the
        /// duplicate-name search and without touching CRAErrorText. Name failures return their
        /// message through error. changeCompName is reset to false on entry and set to true only
        /// for a blank name or forbidden characters. Key failures show a message box and leave
        /// error untouched.
        /// </summary>
        private bool AutoValidateUserCredentials(ref bool changeCompName, ref string error)
        {
            bool strError = false;
            changeCompName = false;
            //Host Name Validations
            bool hostdescriptionvalidation = true;
            if (String.IsNullOrEmpty(hostHostDesc.Text))
            {
                error = ObriTo.Properties.strings.String_ComputerNameCannotBlank;
                changeCompName = true;
                return false;
            }
            else if (isEmojiCharacter(hostHostDesc.Text))
            {
                this.Cursor = Cursors.Arrow;
                error = ObriTo.Properties.strings.Strings_ComputerNameEmojis;
                changeCompName = true;
                return false;
            }
            else if (hostHostDesc.Text.Trim().Length < 1 || hostHostDesc.Text.Trim().Length > 50)
            {
                // Length failures leave changeCompName false, which separates them from blank or
                // forbidden-character names.
                error = ObriTo.Properties.strings.String_ComputerName1to50Char;
                return false;
            }
            else if (Utilities.ConvertToBase64(hostHostDesc.Text.Trim(), ref strError).Length < 1 || Utilities.ConvertToBase64(hostHostDesc.Text.Trim(), ref strError).Length > 50)
            {
                error = ObriTo.Properties.strings.Strings_ComputerNameLong;
                 return false;
            }

            // Emptiness is tested before the surrounding-space check, the reverse of
            // ValidateUserCredentials. An empty key gets the same result either way, because it
            // neither starts nor ends with a space.
            if (String.IsNullOrEmpty(hostHostKey.Password))
            {
                Common.CommonUtilityFunctions.ShowMsgBox(this , ObriTo.Properties.strings.String_EnterValidKey , 1, "");
                return false;
            }
            else if (hostHostKey.Password.StartsWith(" ") || hostHostKey.Password.EndsWith(" "))
            {
                Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_EnterNewCompName, 1, "");
                return false;
            }
            else if (hostHostKey.Password.Length < 4 || hostHostKey.Password.Length > 25)
            {
                // Same inclusive 4 to 25 range as the inline validator.
                Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_HostKeyConatin4to15Char, 1, "");
                 return false;
            }
            else if (!hostHostKey.Password.Equals(hostHostKeyConfirm.Password))
            {
                // Focus moves to the confirm box before the modal message box is shown.
                hostHostKeyConfirm.Focus();
                Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_TheConfirmError, 1, "");
                 return false;
            }
            // Always true here because every failure returned earlier.
            return hostdescriptionvalidation;
        }
        /// <summary>
        /// Matches only when every character is an ASCII letter, digit, underscore, space,
        /// apostrophe or hyphen. An empty string fails because the pattern needs at least one
        /// character, and null makes Regex.IsMatch throw.
        /// </summary>
        public static bool isAlphaNumericSpaceOrUnderscore(string strToCheck)
        {
            Regex rg = new Regex("^[a-zA-Z0-9_ '-]+$");
            return rg.IsMatch(strToCheck);
        }

        /// <summary>
        /// Despite the name, this also returns true for any '|' or ':'. Characters beyond the Basic
        /// Multilingual Plane are stored in .NET strings as surrogate pairs, and \p{Cs} matches any
        /// surrogate code unit, so those emoji are caught. Characters that fit in a single UTF-16
        /// unit are not matched by this class.
        /// </summary>
        public static bool isEmojiCharacter(string strToCheck)
        {
            Regex rg = new Regex(@"\p{Cs}");
            return strToCheck.Contains("|") || strToCheck.Contains(":") || rg.IsMatch(strToCheck);
        }
        #endregion

        #region AutoEnable
        /// <summary>
        /// Asks the server whether this machine may become a host under the stored desktop-click
        /// username and, if so, runs the whole enable sequence. Returns true only when the server
        /// answer ends up as RESULT_SUCCESS; CompNameError is set true only for
        /// RESULT_ERROR_BACETO. The caller is blocked by sleeps totalling about 10.5 s, and WPF
        /// controls are changed directly, so it has to run on the window's dispatcher thread.
        /// </summary>
        public bool TryAutoEnablingHost(ref bool CompNameError )
        {
            // Set to true only in the success branch; it is the method's return value.
            bool isUAccessSetup = false;
            ServerCommunicator SerComm = new ServerCommunicator(this);
            // Two ini files are opened by name. RPCSettings.ini holds the desktop-click login and
            // the registration settings; HostDesc.ini holds the Unicode host description shown in
            // the status window.
            IniFile iSettings = new IniFile("RPCSettings.ini");
            IniFileForUnicode Uicode = new IniFileForUnicode("HostDesc.ini");
            string errorStr = string.Empty;

            errorStr = "";

            string loginOption = iSettings.Read("Login", "DesktopIconClick");
            string username = iSettings.Read("Username", "DesktopIconClick");
            // Without a stored username nothing is sent to the server and the global access status
            // is left unchanged.
            if (string.IsNullOrEmpty(username))
            {
                RPCSuiteLog.WriteLogFile("TryAutoEnablingHost failed due to username NULL");
                return false;
            }
            if (SerComm != null)
            {
                string ret = "";
                string result = "";
                try
                {

                    // Loads the per-user host limit only when it has not been set yet. A
                    // non-numeric value makes int.Parse throw; the catch below turns that into a
                    // configuration-failure box and false.
                    if (Program.g_allowedHosts < 1)
                    {
                        string maxHost = ini.Read("MaxHostCount", username);
                        if (!string.IsNullOrEmpty(maxHost))
                        {
                            Program.g_allowedHosts = int.Parse(maxHost);
                        }
                    }
                    string _currentHostName = string.Empty;
                    // Administrator and sub-user roles name the host from the enterprise box;
                    // every other login uses the regular box.
                    if (App.IsSuperAdmin || App.IsSubAdmin || App.IsSubUser)
                    {
                        _currentHostName = EnterPrisehostHostDesc.Text.ToString();
                    }
                    else
                    {
                        _currentHostName = hostHostDesc.Text.ToString();
                    }
                    // err carries the server's verdict. ret, result and m_isNewUser are filled by
                    // the call, and result is later stored with the user data and sent as the
                    // token in the share request.
                    int err = SerComm.CheckIfThisHostCanBeEnabled(MACID, errorStr, username, App.m_LoginPassword, _currentHostName, out ret, out result, out m_isNewUser);

                    // A host-limit answer is adjusted by plan. A Paid User plan is turned into
                    // success, a Free User plan keeps the error, and any other plan also keeps it.
                    // Either the ini value or App.UserPlantype naming the plan is enough.
                    if (err == (int)ServerCommunicator.RESULT.RESULT_ERROR_ACETO)
                    {
                        string utype = ini.Read("PlanType", "General Settings");
                        if (utype == "Free User" || App.UserPlantype == "Free User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan free account exceeded the maximum number of computers.");
                            err = (int)ServerCommunicator.RESULT.RESULT_ERROR_ACETO;
                        }
                        else if (utype == "Paid User" || App.UserPlantype == "Paid User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan Paid account Max Hosts Reached, Additional hosts will be charged");
                            err = (int)ServerCommunicator.RESULT.RESULT_SUCCESS;
                        }
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                    }

                    // Order matters in the success path: the listener threads and the host-list
                    // socket are stopped before the new registration is stored, and the policy,
                    // share and monitor threads start after it.
                    if (err == (int)ServerCommunicator.RESULT.RESULT_SUCCESS)
                    {

                        isUAccessSetup = true;
                        // Written here and again at the end of this branch, under the
                        // desktop-click username's section.
                        ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Can Enable");
                        // Each listener is aborted only if it exists and is still running; the
                        // thread fields keep their references.
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        {
                            RemoveHostReceiveEventthread.Abort();
                        }
                        if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                        {
                            ChangePersonalKeyEventThread.Abort();
                        }
                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                        {
                            EndSessionReceiveEventthread.Abort();
                        }
                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                        {
                            SuiteWebsocketForRefreshThread.Abort();
                        }
                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                        {
                            SuitePingThread.Abort();
                        }
                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        {
                            RenameReceiveEventthread.Abort();

                        }
                        // The host-list socket is closed if it is connected, then dropped, so it
                        // is recreated rather than reused.
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                                webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                        }

                        // Stores a HOST_DETAILS_UPDATE message carrying the saved wol ID under the
                        // WOL Updated key. For an ID of abc the stored value is
                        // {"message_type":"HOST_DETAILS_UPDATE","details":{"wol":"abc"}}.
                        string newWOLID = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick"));
                        string payload = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + newWOLID + "\"}}";
                        ini.Write("WOL Updated", payload, ini.Read("Username", "DesktopIconClick"));

                        Thread.Sleep(500);

                        RPCRegitryAPIs storedValue = new RPCRegitryAPIs();
                        // Updates the window's Username property, which the registry store and the
                        // RegSettings writes below use.
                        Username = ini.Read("Username", "DesktopIconClick");
                        // Regular users store the typed name and key; other roles store the
                        // enterprise name with App.HostAutoKey. Both branches pass the server
                        // result and the new-user flag from the check above. This choice uses
                        // App.IsUser, while the name sent to the server was chosen by the admin
                        // and sub-user flags.
                        if (App.IsUser)
                        {
                            storedValue.StoreUserData(Username, string.Empty, hostHostDesc.Text.Trim(), hostHostKey.Password, result, true, m_isNewUser, hostHostDesc.Text, false, false, "");
                        }
                        else
                        {
                            storedValue.StoreUserData(Username, string.Empty, EnterPrisehostHostDesc.Text.Trim(), App.HostAutoKey, result, true, m_isNewUser, EnterPrisehostHostDesc.Text, false, false, "");
                        }
                        // Any InSession value other than "1" is normalised to "0"; an
                        // active-session flag is kept.
                        if (!(ini.Read("InSession", "General Settings") == "1"))
                        {
                            ini.Write("InSession", "0", "General Settings");
                        }

                        // Marks the global status as success, which selects the UI branch after
                        // the try block.
                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;

                        // ConvertToBase64 reports back through this ref flag, and the flag from
                        // the last conversion decides flag5.
                        bool CheckHostdesc = false;
                        if (App.IsUser)
                        {
                            iSettings.Write("ScriptHostDesc", Utilities.ConvertToBase64(hostHostDesc.Text, ref CheckHostdesc), "RegSettings");
                        }
                        else
                        {
                            iSettings.Write("ScriptHostDesc", Utilities.ConvertToBase64(EnterPrisehostHostDesc.Text, ref CheckHostdesc), "RegSettings");
                        }
                        iSettings.Write("Username", Username, "RegSettings");


                        // Only the ref flag from converting the enterprise box text is read,
                        // setting flag5 to "1" or "0".
                        string checkUsername = Utilities.ConvertToBase64(EnterPrisehostHostDesc.Text, ref CheckHostdesc);
                        if (CheckHostdesc == true)
                        {
                            ini.Write("flag5", "1", "RegSettings");

                        }
                        else
                        {
                            ini.Write("flag5", "0", "RegSettings");

                        }
                        // A running policy thread is aborted before a new one fetches policy with
                        // true. The apartment state is set before Start, the only point at which
                        // it can be set.
                        if (PolicyThread != null && PolicyThread.IsAlive)
                        {
                            PolicyThread.Abort();
                        }
                        PolicyThread = new Thread(() =>
                        {
                            ExecutePolicyGetURL(true);
                        });
                        PolicyThread.SetApartmentState(System.Threading.ApartmentState.STA);
                        PolicyThread.Start();
                        // Starts the service only after the registration and settings have been
                        // written.
                        StartRemotePCService();
                        // Shares the new computer with the account's admins after 5 s; the result
                        // is only logged.
                        string sharedHostID = result;
                        new Thread(() =>
                        {
                            Thread.Sleep(5000);
                            string shareResult = string.Empty;
                            // The request joins the server result as token, the HostPT value
                            // stored under this user, and this machine's ID.
                            string parameter = "token=" + sharedHostID + "&proxy_topic=" + iSettings.Read("HostPT", username) + "&machine_id=" + MACID;
                            if (ExecuteURL("https://web1.service.example/rpcnew/api/computer/share", ref shareResult, parameter))
                            {
                                RPCSuiteLog.WriteLogFile("Enterprise sub account response : " + shareResult);
                                // Success is judged by the response text containing "status":"OK";
                                // any other body is logged as a failure.
                                RPCSuiteLog.WriteLogFile(shareResult.Contains("\"status\":\"OK\"") ? "RPC : enterprise sub accounts configerd successful" : "RPC : enterprise sub accounts configerd failed");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Unable to get details to assign this computer to all admins; Error: " + shareResult);
                            }
                        }).Start();
                        // Blocks the caller for 8 s, longer than the share thread's 5 s delay,
                        // before the plan is read.
                        System.Threading.Thread.Sleep(8000);

                        string userName = ini.Read("Username", "DesktopIconClick").Trim();
                        var planvalue = ini.Read("plan_desc", userName.Trim());

                        // An enterprise plan, compared case-insensitively, gets a second policy
                        // fetch with false. Any other plan has its policy settings removed.
                        if (planvalue.ToLower() == "enterprise")
                        {
                            PolicyThread = new Thread(() =>
                            {
                                ExecutePolicyGetURL(false);
                            });
                            PolicyThread.SetApartmentState(System.Threading.ApartmentState.STA);
                            PolicyThread.Start();
                        }
                        else
                        {
                            RemovePolicySettings();
                        }
                        #region Codec
                        // Marks the codec settings as configured for hosting only when
                        // App.ProductName equals the product string. The same call is made again
                        // in the status handling below.
                        if (App.ProductName == "RemotePC")
                        {
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                            RPCSuiteLog.WriteLogFile("Codec Host Enabled from AutoEnable");

                        }
                        #endregion

                        try
                        {
                            // flag7, read from the user's section, selects the follow-up. "1"
                            // starts the rename call on its own STA thread; "3" resets the flag to
                            // "0" and signals the named event; any other value does nothing.
                            string briveDor360InstallationSuccess = ini.Read("flag7", ini.Read("Username", "DesktopIconClick"));
                            if (briveDor360InstallationSuccess == "1")
                            {
                                RPCSuiteLog.WriteLogFile("[Flag7 value is 1, so calling IDriv360 rename api -2]");
                                Thread renameThrid = new Thread(CallBriveDor360Rename);
                                renameThrid.SetApartmentState(System.Threading.ApartmentState.STA);
                                renameThrid.Start();
                            }
                            else if (briveDor360InstallationSuccess == "3")
                            {
                                RPCSuiteLog.WriteLogFile("[Flag7 value is zero or null, so not calling IDriv360 rename api]");
                                ini.Write("flag7", "0", ini.Read("Username", "DesktopIconClick"));
                                RPCSuiteLog.WriteLogFile("BriveDor360 Setup installation not succeded");
                                // Opens or creates a manual-reset event in the Global namespace,
                                // which other processes and sessions can open by name. Setting it
                                // releases every waiter, and it stays signalled until something
                                // resets it.
                                EventWaitHandle _briveDor360Status = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\BriveDor360");
                                _briveDor360Status.Set();
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("[Exception @ Rename BriveDor360 [" + ex.ToString() + "]");
                        }
                        //Display Driver
                        try
                        {
                            // Only when IsWindows10 returns true is the display-driver button
                            // shown. Its label offers uninstall when InstallDisplayDriver is "1"
                            // and install otherwise.
                            if (IsWindows10())
                            {
                                InstallDisplayDriver.Visibility = Visibility.Visible;
                                BlankHostScreenBorder.Visibility = Visibility.Visible;
                                BlankHostScreenBorder.Margin = new Thickness(20, 160, 20, 0);
                                if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                                {
                                    InstallDisplayDriver.Content = ObriTo.Properties.strings.String_UninstallMonitorDriver;
                                }
                                else
                                {
                                    InstallDisplayDriver.Content = ObriTo.Properties.strings.String_InstallMonitorDriver;
                                }
                            }
                            else
                            {
                                InstallDisplayDriver.Visibility = Visibility.Hidden;
                                BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                            }
                            try
                            {
                                // sw is created once as a StatusWindow and shown only when the app
                                // was not launched from startup. An existing window is updated
                                // with the configured-host text and activated instead.
                                if (sw == null)
                                {

                                    sw = new StatusWindow(this);

                                    if (!App.bApplicationLaunchFromStartup)
                                    {
                                        sw.Show();
                                        Refresh(sw);
                                        RPCSuiteLog.WriteLogFile("TAEH - show");
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile(" Hide the Sataus Window, since it's launched from startup -TAEH");
                                    }

                                }
                                else
                                {
                                    string hostdescriptionName = Uicode.ReadUnicodeData("Host Description", "RegSettings");
                                    // Descriptions longer than 20 characters are cut to 17
                                    // characters plus "...", with the full text as the tooltip. A
                                    // 25-character name therefore shows as 20 characters, and a
                                    // name of exactly 20 is shown whole.
                                    if (hostdescriptionName.Length > 20)
                                    {
                                        string shostdescriptionName = hostdescriptionName.Substring(0, 17);
                                        sw.HostDescription.Text = shostdescriptionName + "...";
                                        sw.HostDescription.ToolTip = hostdescriptionName;
                                    }
                                    else
                                    {
                                        sw.HostDescription.Text = hostdescriptionName;
                                    }

                                    sw.PopupLogo.Source = new BitmapImage(new Uri("/Resources/Windows_online.png", UriKind.Relative));
                                    sw.TextBoxShortDescription.Text = ObriTo.Properties.strings.Sting_AlwaysOnRemoteConfigured;
                                    sw.TextBoxShortDescription1.Text = ObriTo.Properties.strings.String_YourComputer;
                                    // Titles longer than 12 characters become their first 11
                                    // characters plus "...", so a 15-character title shows as 14
                                    // characters.
                                    if (ObriTo.Properties.strings.DISABLE_NOW_BUTTON_TITLE.Length > 12)
                                    {
                                        string sdisablestring = ObriTo.Properties.strings.DISABLE_NOW_BUTTON_TITLE.Substring(0, 11) + "...";
                                        sw.Disablebutton.Content = sdisablestring;
                                    }
                                    else
                                    {
                                        string sdisablestring = ObriTo.Properties.strings.DISABLE_NOW_BUTTON_TITLE;
                                        sw.Disablebutton.Content = sdisablestring;
                                    }
                                    sw.Activate();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            //To close Hostcompact view if already opened
                            if (hostCompactView != null)
                            {
                                // bForceClose is raised only while Close runs and is lowered again
                                // right after. The field is then cleared, so the null check skips
                                // it next time.
                                bForceClose = true;
                                hostCompactView.Close();
                                hostCompactView = null;
                                bForceClose = false;
                            }
                        }
                        catch (Exception excep)
                        {
                            RPCSuiteLog.WriteLogFile("Exception@ TryAutoEnablingHost [" + excep.ToString() + "]");
                        }

                        // The group-info signal runs on its own thread, so its 8 s delay does not
                        // hold this one.
                        Thread groupNoUpdate = new Thread(SetGroupUpdateEvent);
                        groupNoUpdate.SetApartmentState(System.Threading.ApartmentState.STA);
                        groupNoUpdate.Start();

                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Enabled");
                        ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));
                    }
                    else if (err == (int)ServerCommunicator.RESULT.RESULT_ERROR_BACETO)
                    {
                        // A name already in use is reported through CompNameError rather than a
                        // message box, leaving the reaction to the caller.
                        CompNameError = true;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
                        return false;
                    }
                    else if (err == (int)ServerCommunicator.RESULT.RESULT_ERROR_ACETO)
                    {
                        // Reached only when the limit error was not turned into success above, for
                        // example on the free plan. The status becomes UACCESS_UPGRADE and
                        // execution falls through to the status handling below, which logs it and
                        // returns false.
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ExceededMaxCompAllowed, 1, "");
                        Program.g_uAccessStatus = Program.UACCESS_UPGRADE;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                    }
                    else if (err == (int)ServerCommunicator.RESULT.RESULT_ERROR_DRONE_DETECTED)
                    {
                        // Shows the message but leaves g_uAccessStatus as it was, then falls
                        // through to the status handling below.
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_DownloadOlderVersion, 1, "");
                    }
                    else if (err == (int)ServerCommunicator.RESULT.RESULT_ERROR_INVALID_HD)
                    {
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_InvalidNameAllowedSpecialChar, 1, "");
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Invalid");
                        return false;
                    }
                    else if (err == (int)ServerCommunicator.RESULT.DEVICE_LOGGED_OUT)
                    {
                        // Logout runs on its own thread and the method returns at once.
                        Thread thr = new Thread(HandleLogOut);
                        thr.Start();
                        return false;
                    }
                    else
                    {
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_FailedToConfigure, 1, "");
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : TEH : Unknown result " + err);
                        return false;
                    }


                }
                catch (Exception ex)
                {
                    // Any exception in the server call or the enable sequence ends here with a
                    // failure box and false, including a bad MaxHostCount value. Work completed
                    // before the throw stays in place.
                    ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_FailedToConfigure, 1, "");
                    RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Exception ( " + ex.ToString() + " )");
                    return false;
                }
            }
            else
            {
                Program.g_uAccessStatus = Program.UACCESS_ERROR;
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Error");
            }

            // The branch below reads the global status. Paths that do not assign it, such as the
            // drone-detected result, act on whatever value it already held.
            UpdateHostStatus();
            if (Program.g_uAccessStatus == Program.UACCESS_SUCCESS)
            {
                // On success, instant access is switched off, the setup button text changes to the
                // disable action, and the codec settings also receive the HostAT registration
                // token stored for this user.
                EnableInstantAccess = false;
                m_isUAccessSetup = true;
                SetupUAccessContent = ObriTo.Properties.strings.String_DisableAccess;
                if (App.ProductName == "RemotePC")
                {
                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                    RPCSuiteLog.WriteLogFile("Codec Host Enabled from AutoEnable Success");
                    string regToken = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                    CodecJson.Instance.UpdateJsonSettingRegistrationToken(regToken);

                }
                StatusMessageText.Text = ObriTo.Properties.strings.String_ReadyToConnect;

                StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                ConfigureNowGrid.Visibility = Visibility.Collapsed;

                if (SetupUAccessForNoHostGroup.Visibility == Visibility.Visible)
                {
                    SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                }
                if (notifyIcon != null)
                {
                    notifyIcon.UpdateNotifyIcon(1);
                }

                // The account monitor is stopped and the credential monitor restarted, so a single
                // credential monitor is left running after enabling.
                if (m_accMonitorThread != null && m_accMonitorThread.IsAlive)
                {
                    m_accMonitorThread.Abort();
                }

                if (m_credentialMonitorThread != null && m_credentialMonitorThread.IsAlive)
                {
                    m_credentialMonitorThread.Abort();
                }
                m_credentialMonitorThread = new Thread(MonitorAccountCredentialChanges);
                if (m_credentialMonitorThread != null)
                {
                    RPCSuiteLog.WriteLogFile(" MonitorAccountCredentialChanges Thread - Started (E).");
                    m_credentialMonitorThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    m_credentialMonitorThread.Start();
                    Thread.Sleep(10);
                }
                // Waits 2 s before the general refresh and the compact-view close.
                Thread.Sleep(2000);
                GeneralRefreshForXaml(false);
                if (hostCompactView != null)
                {
                    bForceClose = true;
                    hostCompactView.Close();
                    hostCompactView = null;
                    bForceClose = false;
                }
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_INVALID)
            {
                // UACCESS_INVALID is not assigned in this method; this branch handles a value set
                // elsewhere.
                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_InValidCredTryLater, 1, "");
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Invalid Credentials");
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_ERROR)
            {
                ViewerUnableToConnect.Text = ObriTo.Properties.strings.String_UnableConnectRemotePCServerTry;
                ViewerUnableToConnect.Visibility = Visibility.Visible;
                SessionIdBox.IsEnabled = true;
                // The dispatcher timer is created once and reused. Each time this branch runs, the
                // timer is restarted with a 7 s interval and a Tick handler is attached.
                if (timerViewerClose == null)
                {
                    timerViewerClose = new System.Windows.Threading.DispatcherTimer();
                }
                timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
                timerViewerClose.IsEnabled = true;
                timerViewerClose.Tick += Timer_TickViewerClose;
                RPCSuiteLog.WriteLogFile("{0} RPCSuite : Setup Unattaneded Access : Unable to contact Server");
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_UPGRADE)
            {
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
            }
            // True only when the server check ended in success; the UI updates above do not change
            // it.
            return isUAccessSetup;
        }

        /// <summary>
        /// Runs on its own thread. After 8 s, super admins signal a named manual-reset event in the
        /// Global namespace; other roles do nothing.
        /// </summary>
        private static void SetGroupUpdateEvent()
        {
            Thread.Sleep(8000);
            if (App.IsSuperAdmin)
            {
                EventWaitHandle _groupInfo = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCGroupInfoUpdate");
                _groupInfo.Set();
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Fills result only for a 200 response whose Content-Type contains application/json, also
        /// accepting a spaced form of it. A 200 with any other type sets result to "NO INTERNET"
        /// and returns false. Statuses that make GetResponse throw a WebException, such as 404 or
        /// 500, and timeouts after 12 s go to the catch, which returns false and leaves result as
        /// the caller passed it.
        /// </summary>
        private bool ExecuteGetURL(string url, ref string result)
        {
            bool returnValue = true;
            try
            {
                // Sets the process-wide certificate callback, which then applies to every later
                // HTTPS request in the process, not only this one.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.Timeout = 12000;
                request.Method = "GET";
                request.UserAgent = AGENT + App.Version;
                // Get response
                using (HttpWebResponse urlResponse = (HttpWebResponse)request.GetResponse())
                {
                    if (urlResponse != null)
                    {
                        string ctype = urlResponse.ContentType.ToString();
                        bool iscontetntok = false;
                        if (ctype.Contains("application / json") || ctype.Contains("application/json"))
                        {
                            iscontetntok = true;
                        }
                        if (urlResponse.StatusCode == HttpStatusCode.OK && iscontetntok)
                        {
                            // Reads the whole body as text, using StreamReader's default UTF-8
                            // decoding with byte-order-mark detection.
                            StreamReader reader = new StreamReader(urlResponse.GetResponseStream());
                            result = reader.ReadToEnd();
                            urlResponse.Close();
                            reader.Close();
                            returnValue = true;
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                            result = "NO INTERNET";
                            returnValue = false;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                        result = "NO INTERNET";
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                RPCSuiteLog.WriteLogFile("exeption: " + ex.Message);
            }
            return returnValue;
        }
        #endregion
    }
}
