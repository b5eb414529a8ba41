using Microsoft.Win32;
using ObriTo.Common;
using RemotePCSuite.Languages;
using RemotePCSuite.Properties;
using RemotePCSuite.ViewModel;
using RemotePCSuite.WOL;
using RPC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Timer = System.Timers.Timer;
using WebSocketClient;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Markup;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {

        #region Methods

        /// <summary>
        ///  Function to start enabling remote access
        /// </summary>
        /// <param name="AutoCloseunattended"></param>
        /// <param name="logout"></param>
        /// <param name="Disable"></param>
        public void StartEnableRemoteAccess(bool AutoCloseunattended = false, bool logout = false, bool Disable = false)
        {
            try
            {
                CRAErrorText.Text = "";
                CRAErrorText2.Text = "";
                UpgradeAccountBtn.Visibility = System.Windows.Visibility.Collapsed;
                // Disabling is chosen by window state (m_isDisableActive), not by the Disable
                // parameter; Disable only selects which confirmation text is shown once the
                // computer is configured and AutoCloseunattended is set.
                if (m_isDisableActive)
                {                

                    // Any failure while disabling is swallowed here, so the outer handler's
                    // "Unable to connect" text is never shown for the disable path.
                    try
                    {
                        ServerCommunicator scom1 = new ServerCommunicator();
                        // The host identifier is read from the section named after the signed-in
                        // username; if that username is empty, the section lookup falls back to
                        // whatever the ini reader returns for an empty section name.
                        String MacId = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));

                        // An active remote session ("InSession" = "1") always asks before
                        // stopping, whatever the logout flag; only this branch resets InSession to
                        // "0" after disabling.
                        if (ini.Read("InSession", "General Settings") == "1")
                        {
                            if (AutoCloseunattended)
                            {
                                if (!logout)
                                {
                                    // The wait cursor is cleared so the confirmation box is
                                    // usable; both answers set the wait cursor again, so the
                                    // caller is expected to reset it afterwards.
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "Remote session is active. Do you want to end this session?", 3, "RemotePC Confirmation") == true)
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        // The service is stopped before the server is told the
                                        // host is disabled; result1 is never checked, so a failed
                                        // server update still reports success and closes the
                                        // window.
                                        StopRemotePCService();

                                        int result1 = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref result1);
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        ini.Write("InSession", "0", "General Settings");
                                        Close();
                                    }
                                    else
                                    {
                                        // Declining leaves the wait cursor set and the window open
                                        // with access still enabled.
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                                else
                                {
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "Remote session is active. Do you want to end this session?", 3, "RemotePC Confirmation") == true)
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();

                                        int result1 = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref result1);
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        ini.Write("InSession", "0", "General Settings");
                                        Close();
                                    }
                                    else
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                            }
                            else
                            {
                                Mouse.OverrideCursor = null;
                                // Can Disable.
                                if (CommonUtilityFunctions.ShowMsgBox(this, "Remote session is active. Do you want to end this session?", 3, "RemotePC Confirmation") == true)
                                {
                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                    StopRemotePCService();

                                    int result1 = 0;
                                    scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref result1);
                                    Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                    ini.Write("InSession", "0", "General Settings");
                                    Close();
                                }
                                else
                                {
                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                }
                            }
                        }
                        else
                        {
                            // With no active session, confirmation is only asked when
                            // AutoCloseunattended is set; otherwise access is switched off
                            // silently.
                            if (AutoCloseunattended)
                            {
                                // Disable takes precedence over logout when choosing the message;
                                // the logout text is shown only when Disable is false and logout
                                // is true.
                                if (Disable)
                                {
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "This computer is currently configured for Remote Access. Are you sure you want to proceed?", 3, "RemotePC Confirmation") == true)
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();

                                        int result1 = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref result1);
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        Close();
                                    }
                                    else
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                                else if (!logout)
                                {
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "This computer is currently configured for Remote Access. Do you want to end this session?", 3, "RemotePC Confirmation") == true)
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();

                                        int result1 = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref result1);
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        Close();
                                    }
                                    else
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                                else
                                {
                                    Mouse.OverrideCursor = null;
                                    // Can Disable.
                                    if (CommonUtilityFunctions.ShowMsgBox(this, "Logging out from your account will disable Remote Access on this machine. Do you wish to continue?", 3, "RemotePC Confirmation") == true)
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();

                                        int result1 = 0;
                                        scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref result1);
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;

                                        Close();
                                    }
                                    else
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    }
                                }
                            }
                            else
                            {
                                // Silent path: no confirmation and no InSession write, since
                                // InSession is already not "1" here.
                                RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                StopRemotePCService();

                                int result1 = 0;
                                scom1.UpdateHostInfoScript(false, MacId, hostHostDesc.Text, ref result1);
                                Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Try Enabling.
                    if (ValidateUserCredentials() == true)
                    {
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : UnChanged Info : Try Enable");
                        TryEnablingHost();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the disable block is reported as a server connection
                // failure, even when the cause is local.
                CRAErrorText.Text = "Unable to connect to RemotePC server. Try again.";
                RPCSuiteLog.WriteLogFile("Exception while enabling host Message " + ex.Message + " Stack Trace " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Function to validate user credentials
        /// </summary>               
        private bool ValidateUserCredentials()
        {            
            // The name is compared trimmed and lower-cased, so "Office PC " and "office pc" count
            // as the same computer.
            string _currentHostName = hostHostDesc.Text;
            try
            {
                if (!string.IsNullOrEmpty(_currentHostName))
                {
                    // First pass: does any group already hold a computer with this name? Null
                    // groups and null children are skipped rather than failing the lookup.
                    var _getUserDetails = OriginalObsColGrpHostListData.ToList().Any(x => x != null && x.Children.ToList().Any(y => y != null && y?.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower()));
                    if (_getUserDetails)
                    {
                        // The "ID" entry identifies this machine; when the matching name belongs
                        // to this same machine ID, the name is not a conflict and the user may
                        // keep it.
                        string _macID = this.ini.Read("ID", "General Settings").Trim();
                        // True only when some entry has this machine's ID and this name; a name
                        // taken by a different machine ID yields false and blocks the setup.
                        var _checkMacID = this.OriginalObsColGrpHostListData.Any(x => x != null && x.Children.ToList().Any(y => { if (y != null) { return (y?.MachineID?.Trim()?.ToLower() == _macID?.ToLower()) ? y.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower() : false; } return false; }));
                        if (!_checkMacID)
                        {
                            hostHostDesc.Focus();
                            this.CRAErrorText.Text = "Computer name already exists";
                            this.CRAErrorText.Visibility = System.Windows.Visibility.Visible;
                            return false;
                        }
                    }
                }

                
            }
            catch (Exception ex)
            {
                // A failure in the duplicate check is logged and ignored, so validation falls
                // through to the field checks below instead of blocking the setup.
                RPCSuiteLog.WriteLogFile($"Error in {System.Reflection.MethodBase.GetCurrentMethod().Name},Error : {ex?.Message}");
               
            }


            //Check Validations
            if (string.IsNullOrEmpty(hostHostDesc.Text))
            {
                hostHostDesc.Focus();
                CRAErrorText.Text = "Computer name cannot be blank";
                CRAErrorText.Visibility = Visibility.Visible;

                return false;
            }

            // The pattern allows letters, digits, underscore, space, apostrophe and hyphen; an
            // empty string never matches, but that case is caught just above.
            if (!isAlphaNumericSpaceOrUnderscore(hostHostDesc.Text))
            {
                this.Cursor = Cursors.Arrow;
                hostHostDesc.Focus();

                CRAErrorText.Text = "Computer Name Can Only Contain 'a-z', 'A-Z', '0-9',  _, ' and -. ";
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }


            // Length is measured after trimming, so "   " passes the blank check above yet fails
            // here with length 0, and the field is trimmed for the user to retry.
            if (hostHostDesc.Text.Trim().Length < 1 || hostHostDesc.Text.Trim().Length > 50)
            {
                hostHostDesc.Focus();
                CRAErrorText.Text = "Computer name should be between 1-50 characters";
                this.CRAErrorText.Visibility = Visibility.Visible;
                hostHostDesc.Text = hostHostDesc.Text.Trim();
                return false;
            }
            if (string.IsNullOrEmpty(hostHostKey.Password))
            {
                hostHostKey.Focus();
                this.CRAErrorText.Text = "Enter valid Key";
                this.CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            // Leading or trailing spaces are rejected, not trimmed, so the stored key is exactly
            // what was typed.
            if (hostHostKey.Password.StartsWith(" ") || hostHostKey.Password.EndsWith(" "))
            {
                hostHostKey.Focus();
                this.CRAErrorText.Text = "Key shouldn't start or end with space";
                this.CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            // Key length is inclusive 4 to 15 characters: "abcd" passes, "abc" and a 16-character
            // key fail.
            if (hostHostKey.Password.Length < 4 || hostHostKey.Password.Length > 15)
            {
                hostHostKey.Focus();
                this.CRAErrorText.Text = "Key should be of minimum 4 and maximum 15 characters";
                this.CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            // Ordinal, case-sensitive comparison; "Key1" and "key1" do not match.
            if (!hostHostKey.Password.Equals(hostHostKeyConfirm.Password))
            {
                hostHostKeyConfirm.Focus();
                this.CRAErrorText.Text = " Key does not match. Try again.";
                this.CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to validate user credentials
        /// </summary>
        /// <param name="changeCompName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool AutoValidateUserCredentials(ref bool changeCompName, ref string error)
        {
            // changeCompName is set only for the blank and invalid-character cases so the caller
            // can ask for a new name; the length failure and all key failures leave it false.
            changeCompName = false;
            //Check Validations
            if (string.IsNullOrEmpty(hostHostDesc.Text))
            {
                error = "Computer name cannot be blank";
                changeCompName = true;
                return false;
            }
            

            if (!isAlphaNumericSpaceOrUnderscore(hostHostDesc.Text))
            {
                this.Cursor = Cursors.Arrow;
                error = "Computer Name Can Only Contain 'a-z', 'A-Z', '0-9',  _, ' and -. ";
                changeCompName = true;
                return false;
            }

            // Unlike the interactive check, this length failure does not set changeCompName, even
            // though the name is the problem.
            if (hostHostDesc.Text.Trim().Length < 1 || hostHostDesc.Text.Trim().Length > 50)
            {
                error = "Computer name should be between 1-50 characters";
                return false;
            }
            // Key errors are shown as message boxes rather than through error, so the caller gets
            // false with error left unchanged.
            if (string.IsNullOrEmpty(hostHostKey.Password))
            {
                CommonUtilityFunctions.ShowMsgBox(this, "Enter valid Host Key.", 1, "");
                return false;
            }
            if (hostHostKey.Password.StartsWith(" ") || hostHostKey.Password.EndsWith(" "))
            {
                CommonUtilityFunctions.ShowMsgBox(this, "Key shouldn't start or end with space", 1, "");
                return false;
            }
            if (hostHostKey.Password.Length < 4 || hostHostKey.Password.Length > 15)
            {
                CommonUtilityFunctions.ShowMsgBox(this, "The Host Key can only contain between 4 to 15 characters.", 1, "");
                return false;
            }
            if (!hostHostKey.Password.Equals(hostHostKeyConfirm.Password))
            {
                hostHostKeyConfirm.Focus();
                CommonUtilityFunctions.ShowMsgBox(this, "The Confirm Host Key must be the same as the Host Key.", 1, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to check whether input string is alpha numeric, contains space underscore
        /// </summary>
        /// <param name="strToCheck"></param>
        /// <returns></returns>
        public static bool isAlphaNumericSpaceOrUnderscore(string strToCheck)
        {
            // Anchored at both ends with +, so the whole string must consist of allowed characters
            // and must hold at least one; a null argument throws from IsMatch.
            Regex reg = new Regex("^[a-zA-Z0-9_ '-]+$");
            return reg.IsMatch(strToCheck);
        }

       

        /// <summary>
        /// Function to try enabling host
        /// </summary>        
        public bool TryAutoEnablingHost(ref bool CompNameError)
        {
            // True only on the result == 1 path; every other outcome returns false, either early
            // or at the end.
            bool isEnabled = false;
            ServerCommunicator scom1 = new ServerCommunicator(this);

            IniFile rpcIniFile = new IniFile("RPCSettings.ini");

            string strTempToken = string.Empty;
            strTempToken = "";
            string username = string.Empty;
            // "Login" = "true" means a stored access token is reused; any other value triggers a
            // fresh AUTOREGISTER authentication with the held credentials.
            string login = rpcIniFile.Read("Login", "DesktopIconClick");
            username = rpcIniFile.Read("Username", "DesktopIconClick");
            // Without a username there is no ini section to read plan limits or tokens from, so
            // setup stops before contacting the server.
            if (string.IsNullOrEmpty(username))
            {
                RPCSuiteLog.WriteLogFile("TryAutoEnablingHost failed due to username NULL");
                return false;
            }

            if (login.ToLower().Trim() == "true")
            {
                if (scom1.CheckIfATValid(ref strTempToken) == false)
                {
                    RPCSuiteLog.WriteLogFile("TryEnablingHost RPCSuite : Invalidate token, Return to main UI");
                    // strTempToken is a local, so this marker value is not seen by any caller.
                    strTempToken = "AUTHENTICATION FAILED";
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";
                    return false;
                }
            }
            else
            {
                string encyptPwdToSend = string.Empty;
                string data1 = scom1.GetAESGCMEncryption(MACID, hostUserName, hostPassword, encyptPwdToSend, "AUTOREGISTER", "", 0, "", "");

                string ServerURL = scom1.Authentication2FA_Post;
                string authResult = string.Empty;
                string authMessage = string.Empty;

                HttpWebResponseHandler(data1, ServerURL, ref authResult, ref authMessage);
                // Only the literal "NO INTERNET" exits silently; other failures fall to the
                // authentication-failed branch that sets an error text.
                if (authResult == "NO INTERNET")
                {
                    return false;
                }

                JavaScriptSerializer js1 = new JavaScriptSerializer();
                js1.MaxJsonLength = Int32.MaxValue;
                // The response is deserialized before authResult is checked; a reply that is not a
                // JSON object makes the cast below throw outside any try block here.
                ICollection objectAuthenticationResponseArr1 = js1.DeserializeObject(authMessage) as ICollection;
                Object ot = new Object();
                if (authResult == "0") // Authentication successful
                {
                    // If "access_token" is missing, strTempToken stays empty and the host check is
                    // still attempted with it.
                    if (((Dictionary<string, Object>)objectAuthenticationResponseArr1).TryGetValue("access_token", out ot))
                    {
                        strTempToken = ot.ToString();
                    }
                }
                else // Else: Authentication failed
                {
                    RPCSuiteLog.WriteLogFile("AUTHENTICATION FAILED. authResult : " + authMessage);
                    strTempToken = "AUTHENTICATION FAILED";
                    CRAErrorText.Text = "Failed to configure your computer. Try again.";
                    return false;
                }
            }

            if (scom1 != null)
            {
                int result;
                string hostResult = "";
                string newHostID = "";
                try
                {
                    // A zero or negative allowance in memory is refilled from the cached
                    // "MaxHostCount"; int.Parse throws on a non-numeric value, which is caught
                    // below as a configuration failure.
                    if (Program.g_allowedHosts < 1)
                    {
                        var hostsCount = ini.Read("MaxHostCount", username);
                        if (!string.IsNullOrEmpty(hostsCount))
                            Program.g_allowedHosts = int.Parse(hostsCount);
                    }
                    string HostNameToBeDisplayed = string.Empty;
                    // Enterprise roles name the computer from the enterprise name field; everyone
                    // else uses hostHostDesc. The same split decides what is stored below.
                    if (App.IsSuperAdmin || App.IsSubAdmin || App.IsSubUser)
                    {
                        HostNameToBeDisplayed = this.EnterPrisehostHostDesc.Text.ToString();
                    }
                    else
                    {
                        HostNameToBeDisplayed = hostHostDesc.Text.ToString();
                    }
                    result = scom1.CheckIfThisHostCanBeEnabled(MACID, strTempToken, username, App.m_LoginPassword, HostNameToBeDisplayed, ref hostResult, ref newHostID, ref m_isNewUser);
                    // Result 3 means the limit is reached: free plans keep 3 (blocked), paid plans
                    // are turned into 1 and proceed, since extra computers are billed. Any other
                    // plan text keeps 3.
                    if (result == 3)
                    {
                        string subType = ini.Read("PlanType", "General Settings");
                        if (subType == "Free User"||App.UserPlantype== "Free User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan free account exceeded the maximum number of computers.");
                            result = 3;
                        }
                        else if (subType == "Paid User" || App.UserPlantype == "Paid User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan Paid account Max Hosts Reached, Additional hosts will be charged");
                            result = 1;
                        }
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                    }

                    if (result == 1)
                    {
                        isEnabled = true;
                        // ShowDefaultGroup is written here and again at the end of this branch.
                        ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));
                        //Store AT in_RPCSuiteIni
                        string newRAT = ini.Read(ini.Read("Username", "DesktopIconClick"), "AT").Trim();
                        String RPCSuiteReadHostPT = ini.Read("HostPT", ini.Read("Username", "DesktopIconClick")).Trim();
                        String strDefaultVInstance = ini.Read("Username", "DesktopIconClick").Trim();
                        if (!string.IsNullOrEmpty(strDefaultVInstance) && (RPCSuiteReadHostPT != newRAT) && !string.IsNullOrEmpty(newRAT))
                        {
                            ini.Write("HostPT", newRAT, strDefaultVInstance);
                            RPCSuiteLog.WriteLogFile("HostPT changed");
                        }

                        //Show Success.
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Can Enable");

                        // All listener threads and the host-list websocket are torn down before
                        // the service starts, so they must be re-created after this point if still
                        // needed.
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

                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                            {
                                webSockForHostList.CloseConnection();
                            }
                            webSockForHostList = null;
                        }
                        

                        
                        String MID = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick"));

                        // A HOST_DETAILS_UPDATE message carrying the WOL MID is queued in the ini
                        // under "WOL Updated" rather than sent here.
                        string updateWOLJson = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + MID + "\"}}";
                        ini.Write("WOL Updated", updateWOLJson, ini.Read("Username", "DesktopIconClick"));
                        Thread.Sleep(500);

                        RPCRegitryAPIs clsReg = new RPCRegitryAPIs();
                        if (App.IsUser)
                        {
                            // The enterprise branch below passes EnterPrisehostHostDesc, so the
                            // stored name always matches the name sent to the server above.
                            clsReg.StoreUserData(Username, "", hostHostDesc.Text.Trim(), hostHostKey.Password, newHostID, true, m_isNewUser, hostHostDesc.Text, false
                                , false, "");
                            SendAddEmailAlert(hostHostDesc.Text.ToString());
                            RPCSuiteLog.WriteLogFile("RPC : TryAutoEnablingHost -Isuer - Sent Add computer mail");
                        }
                        else
                        {
                            clsReg.StoreUserData(Username, "", EnterPrisehostHostDesc.Text.Trim(), hostHostKey.Password, newHostID, true, m_isNewUser
                                , EnterPrisehostHostDesc.Text, false, false, "");
                            SendAddEmailAlert(EnterPrisehostHostDesc.Text.Trim());
                            RPCSuiteLog.WriteLogFile("RPC : TryAutoEnablingHost - Sent Add computer mail");
                        }

                        // Anything other than "1" is normalized to "0", so a missing InSession
                        // entry becomes an explicit "0" while an active session is kept.
                        if (ini.Read("InSession", "General Settings") != "1")
                        {
                            ini.Write("InSession", "0", "General Settings");
                        }
                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                        if (App.IsUser)
                        {
                            rpcIniFile.Write("ScriptHostDesc", hostHostDesc.Text, "RegSettings");
                        }
                        else
                        {
                            rpcIniFile.Write("ScriptHostDesc", EnterPrisehostHostDesc.Text, "RegSettings");
                        }
                        // ScriptHostDesc and Username are written to RPCSettings.ini for the
                        // service, so they must be stored before StartRemotePCService.
                        rpcIniFile.Write("Username", Username, "RegSettings");

                        StartRemotePCService();
                        // Shares the new computer with the account's admins on a background thread
                        // after 5 s; the result is only logged and never affects isEnabled.
                        new Thread(() =>
                        {
                            Thread.Sleep(5000);
                            string URLPath = "https://web1.service.example/rpcnew/api/computer/share";
                            var RPCHostPT = rpcIniFile.Read("HostPT", username);
                            // newHostID is sent as the token parameter, with the HostPT read from
                            // RPCSettings.ini under the username section.
                            string parameter = "token=" + newHostID + "&proxy_topic=" + RPCHostPT + "&machine_id=" + MACID;
                            string SuccessResult = string.Empty;
                            if (ExecuteURL(URLPath, ref SuccessResult, parameter) == true)
                            {
                                RPCSuiteLog.WriteLogFile("Enterprise sub account response : " + SuccessResult);
                                JavaScriptSerializer js = new JavaScriptSerializer();
                                js.MaxJsonLength = int.MaxValue;
                                // A non-object reply makes the dictionary cast throw inside this
                                // thread, where nothing catches it.
                                ICollection shareResponse = js.DeserializeObject(SuccessResult) as ICollection;
                                Object statusValue = new Object();
                                string status = string.Empty;

                                if (((Dictionary<string, Object>)shareResponse).TryGetValue("status", out statusValue))
                                {
                                    status = statusValue.ToString();
                                }
                                if (status == "OK")
                                {
                                    RPCSuiteLog.WriteLogFile("RPC : enterprise sub accounts configerd successful");
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("RPC : enterprise sub accounts configerd failed");
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Unable to get details to assign this computer to all admins; Error: " + SuccessResult);
                            }
                        }).Start();
                        /*If Windows 10, Then Display*/
                        try
                        {
                            // Windows 10 shows the monitor-driver button; margins shift the next
                            // panels down (160 to 290) to make room for the blank-screen option.
                            if (IsWindows10() == true)
                            {
                                InstallDisplayDriver.Visibility = System.Windows.Visibility.Visible;
                                BlankHostScreenBorder.Visibility = System.Windows.Visibility.Visible;
                                BlankHostScreenBorder.Margin = new Thickness(20, 160, 20, 0);
                                WLBorder.Margin = new Thickness(20, 290, 20, 0);
                                if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                                {
                                    InstallDisplayDriver.Content = "Uninstall monitor driver";
                                }
                                else
                                {
                                    InstallDisplayDriver.Content = "Install monitor driver";
                                }
                            }
                            else
                            {
                                InstallDisplayDriver.Visibility = System.Windows.Visibility.Hidden;
                                BlankHostScreenBorder.Visibility = System.Windows.Visibility.Collapsed;
                                WLBorder.Margin = new Thickness(20, 160, 20, 0);
                            }
                        }
                        catch (Exception ee)
                        {
                            RPCSuiteLog.WriteLogFile("Exception@ TryAutoEnablingHost [" + ee.ToString() + "]");
                        }
                        
                        // STA thread that waits 8 s and then signals the group-update event; the
                        // wait runs off the UI thread.
                        Thread trdGroupEventUpdate = new Thread(SetGroupUpdateEvent);
                        trdGroupEventUpdate.SetApartmentState(ApartmentState.STA);
                        trdGroupEventUpdate.Start();

                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Enabled");
                        ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));
                    }
                    else if (result == 2)
                    {
                        // Result 2: name already used on the account; the caller is told through
                        // CompNameError and no message is shown here.
                        CompNameError = true;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
                        return false;
                    }
                    else if (result == 3)
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, "You have exceeded the maximum number of computers allowed for your subscription!", 1, "");
                        Program.g_uAccessStatus = Program.UACCESS_UPGRADE;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                    }
                    else if (result == 4)
                    {
                        // Result 4 shows a message but falls through to the status checks with
                        // g_uAccessStatus unchanged from before.
                        CommonUtilityFunctions.ShowMsgBox(this, "Please download an older version of RemotePC for using this account.", 1, "");
                    }
                    else if (result == 5)
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, "Invalid Computer Name. Allowed special characters are '_' and '-'.", 1, "");
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Invalid");
                        return false;
                    }
                    else if (result == 6)
                    {
                        // Result 6 logs the user out on a background thread; the method returns
                        // immediately without waiting for it.
                        new Thread(() =>
                            HandleLogOut()
                        ).Start();
                        return false;
                    }
                    else
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, "Failed to configure your computer. Try again.", 1, "");
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : TEH : Unknown result " + result);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    CommonUtilityFunctions.ShowMsgBox(this, "Failed to configure your computer. Try again.", 1, "");
                    RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Exception ( " + ex.ToString() + " )");
                    return false;
                }
            }
            else
            {
                Program.g_uAccessStatus = Program.UACCESS_ERROR;
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Error");
            }
            // Reached after success, the limit case, the result-4 case, or a null scom1; the
            // blocks below react to whatever g_uAccessStatus now holds.
            UpdateHostStatus();
            if (Program.g_uAccessStatus == Program.UACCESS_SUCCESS)
            {
                EnableInstantAccess = false;
                m_isUAccessSetup = true;
                SetupUAccessContent = Properties.Resources.ID18;
                StatusMessageText.Text = Properties.Resources.ID19;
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

                // The account monitor is stopped and the credential monitor is restarted, so only
                // one credential monitor runs after setup.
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
                    m_credentialMonitorThread.SetApartmentState(ApartmentState.STA);
                    m_credentialMonitorThread.Start();

                    Thread.Sleep(10);
                }
                // These sleeps run on the calling thread; when that is the UI thread the window
                // freezes for about 2 s before refreshing.
                Thread.Sleep(2000);
                GeneralRefreshForXaml();
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_INVALID)
            {
                CommonUtilityFunctions.ShowMsgBox(this, "Invalid credentials, please try later.", 1, "");
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Invalid Credentials");
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_ERROR)
            {
                ViewerUnableToConnect.Text = "Unable to connect to RemotePC server. Try again.";
                ViewerUnableToConnect.Visibility = System.Windows.Visibility.Visible;
                // The timer is reused, but the Tick handler is added on every error, so repeated
                // errors make Timer_TickViewerClose run several times per tick.
                if (timerViewerClose == null)
                {
                    timerViewerClose = new DispatcherTimer();
                }
                timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
                timerViewerClose.IsEnabled = true;
                timerViewerClose.Tick += new EventHandler(Timer_TickViewerClose);
                RPCSuiteLog.WriteLogFile("{0} RPCSuite : Setup Unattaneded Access : Unable to contact Server");
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_UPGRADE)
            {
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
            }
            return isEnabled;
        }

        private static void SetGroupUpdateEvent()
        {
            // Waits 8 s before signalling; the manual-reset event named
            // "Global\RPCGroupInfoUpdate" stays set once signalled, and only super admins signal
            // it.
            Thread.Sleep(8000); // To Clear All Existing Event 
            if (App.IsSuperAdmin)
            {
                bool autoReset = false;
                EventWaitHandle myEvent = new EventWaitHandle(autoReset, EventResetMode.ManualReset, "Global\\" + "RPCGroupInfoUpdate");
                myEvent.Set();
            }
        }

        /// <summary>
        /// Succeeds only for HTTP 200 with a JSON content type; any other reply sets result to "NO
        /// INTERNET".
        /// </summary>
        private bool ExecuteGetURL(string url, ref string result)
        {
            bool IsSuccess = true;
            try
            {
                // This replaces the process-wide certificate callback, so it affects every later
                // HTTPS request in the application, not just this one.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                HttpWebRequest urlRequest = (HttpWebRequest) WebRequest.Create(url);
                // Timeout is 12000 ms; a timeout throws and is caught below, leaving result
                // unchanged.
                urlRequest.Timeout = 12000;
                urlRequest.Method = "GET";
                urlRequest.UserAgent = AGENT + App.Version;

                HttpWebResponse urlResponse = (HttpWebResponse) urlRequest.GetResponse();
                if (urlResponse != null)
                {
                    String contType = urlResponse.ContentType.ToString();
                    bool JSONResp = false;
                    // The spaced form "application / json" is accepted too, so either content-type
                    // spelling counts as JSON.
                    if (contType.Contains("application / json") || contType.Contains("application/json") == true)
                    {
                        JSONResp = true;
                    }
                    if (urlResponse.StatusCode == HttpStatusCode.OK && JSONResp == true)
                    {
                        Stream receiveStream = urlResponse.GetResponseStream();
                        StreamReader readStream = new StreamReader(receiveStream);

                        result = readStream.ReadToEnd();
                        urlResponse.Close();
                        readStream.Close();
                        IsSuccess = true;
                    }
                    else
                    {

                        RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                        result = "NO INTERNET";
                        IsSuccess = false;
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                    result = "NO INTERNET";
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                // On an exception result is left as the caller passed it, unlike the non-JSON case
                // which sets "NO INTERNET".
                IsSuccess = false;
                RPCSuiteLog.WriteLogFile("exeption: " + ex.Message);
            }
            return IsSuccess;
        }

        #endregion
    }
}
