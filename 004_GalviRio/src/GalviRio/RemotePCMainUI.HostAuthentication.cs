using Newtonsoft.Json;
using GalviRio.PopUpWindows;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using WebSocketSharp;
using MessageBox = System.Windows.MessageBox;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region code related to Authentication

        #region private methods

        /// <summary>
        /// Get a dictionary of machine IDs and host names of running file transfer proccesses
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetRunningFileTransferProccess(string processName)
        {
            // Keyed by the decrypted machine ID, so when two processes carry the same ID the one
            // enumerated later overwrites the earlier host name.
            var fileTransferProccesses = new Dictionary<string, string>();
            try
            {
                // Enumeration is by process name alone; the argument count check below decides
                // which instances are used.
                foreach (var proc in System.Diagnostics.Process.GetProcessesByName(processName)) // may called already running file transfer    
                {
                    // The try around each process means one process that cannot be read, for
                    // example one that exits during the scan, is logged and skipped while the loop
                    // goes on.
                    try
                    {
                        var parameters = GetCoreViewerCommandLineArgs(proc, processName);
                        // Index 6 is read below, so at least seven arguments are required; a
                        // process with six or fewer is left out of the result.
                        if (parameters.Count() > 6)
                        {
                            // Arguments 5 and 6 are stored encrypted and must pass through
                            // DecryptCommandLinePara before they can be used as machine ID and
                            // host name.
                            var processMacId = DecryptCommandLinePara(parameters[5].ToString());
                            var processHostName = DecryptCommandLinePara(parameters[6].ToString());
                            // The indexer is used rather than Add, so a repeated machine ID
                            // replaces the earlier entry instead of throwing.
                            fileTransferProccesses[processMacId] = processHostName;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ GetRunningFileTransferProccess inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetRunningFileTransferProccess : " + ex.ToString());
            }
            // Empty when no process qualifies or when the outer enumeration fails.
            return fileTransferProccesses;
        } // GetRunningFileTransferProccess ends

        /// <summary>
        /// Close all file transfers already connected to the host
        /// </summary>
        /// <param name="machineID"></param>
        private bool CloseRunningFT(string machineID, string processName)
        {
            try
            {
                // Every process with this name is checked, but only the first whose decrypted
                // argument 5 equals machineID is closed.
                foreach (var proc in System.Diagnostics.Process.GetProcessesByName(processName))
                {
                    try
                    {
                        var parameters = GetCoreViewerCommandLineArgs(proc, processName);
                        // Only argument 5 is needed here, so the threshold is one lower than in
                        // GetRunningFileTransferProccess.
                        if (parameters.Count() > 5)
                        {
                            // Plain string equality, so the match is ordinal and case-sensitive
                            // against the decrypted value.
                            if (machineID == DecryptCommandLinePara(parameters[5].ToString()))
                            {
                                Log.WriteLogFile("Before going to kill " + processName + " processID " + proc.Id + " ]");
                                // A graceful close is tried first, giving the process up to 10
                                // seconds to exit on its own before it is killed.
                                proc.CloseMainWindow();
                                proc.WaitForExit(10000);
                                // HasExited decides whether the graceful close worked within the
                                // timeout; if not, the process is forced to end.
                                if (proc != null && !proc.HasExited)
                                {
                                    proc.Kill();
                                    Log.WriteLogFile("Already running " + processName + " force killed for host connection [ " + machineID + " ]");
                                }
                                else
                                {
                                    Log.WriteLogFile("Already running " + processName + " killed for host connection [ " + machineID + " ]");
                                }
                                // Returns after the first match, so further processes with the
                                // same machine ID keep running.
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one process is logged and the scan moves on to the next.
                        Log.WriteLogFile("E @ CloseRunningFT inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseRunningFT : " + ex.ToString());
            }
            // false means no process matched, or every match failed before reaching the return
            // above.
            return false;
        }

        /// <summary>
        /// Handle authentication flow
        /// </summary>
        /// <param name="hostItem"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private bool VerifyAuthentication(RemoteHostModel hostItem, ref AuthenticationPopupStatus authPopUpStatus,
            ConnectionType operationType, bool isPerformaceAuth = false, bool isisPerformaceRetryFromAuth = false,
            string errorMsg = "", int waitTime = 0, bool isSwitchFromPerformance = false, ActiveConnectionDetails activeConnectionDetails = null)
        {
            // Starts true and only LaunchAuthenticationWindow can set it false, when the dialog is
            // not verified; an exception elsewhere still leaves it true.
            var bIsAuthVerified = true;
            try
            {
                // On a retry from authentication both this JSON-to-XML step and
                // LoadSavedCredentials are skipped, so the host item keeps the empty values set
                // below unless the active connection supplies some.
                if (!isisPerformaceRetryFromAuth)
                {
                    UpdatePerformanceViewerJsonCredentials(hostItem);   // update awl from codeengine json to xml  
                }
                // Defaults to ticked; LoadSavedCredentials unticks it only when the stored
                // remember value is "0", and the result is passed on to the dialog.
                bool IsRememberMeTicked = true;

                // Credentials are reset on every call so values left from an earlier attempt
                // cannot make GetAuthenticationType think nothing is missing.
                hostItem.HostKey = string.Empty;
                hostItem.HostOSUser = string.Empty;
                hostItem.HostOSPass = string.Empty;
                // Flag3 is refreshed before loading because LoadSavedCredentials and
                // GetAuthenticationType both branch on Flag3 being "1".
                string validatedAWLflag = ValidateWindowsAuthSupport(hostItem);
                hostItem.Flag3 = validatedAWLflag;  // set a valid windows login flag to host item

                if (!isisPerformaceRetryFromAuth)
                {
                    LoadSavedCredentials(hostItem, ref IsRememberMeTicked); // load saved authentication data from XML or from file transfer
                }

                // Non-empty values from the active connection override whatever was loaded from
                // storage; empty ones leave the loaded values in place.
                if (isSwitchFromPerformance && activeConnectionDetails != null)
                {
                    // load credentials from the active connection when switching from performance viewer
                    if (!string.IsNullOrEmpty(activeConnectionDetails.HostKey))
                    {
                        hostItem.HostKey = activeConnectionDetails.HostKey;
                    }
                    if (!string.IsNullOrEmpty(activeConnectionDetails.HostOSUser))
                    {
                        hostItem.HostOSUser = activeConnectionDetails.HostOSUser;
                    }
                    if (!string.IsNullOrEmpty(activeConnectionDetails.HostOSPass))
                    {
                        hostItem.HostOSPass = activeConnectionDetails.HostOSPass;
                    }
                }

                // None here means the host item already holds everything its flags call for, which
                // skips any dialog.
                var hostConnectionAuthenticationType = GetAuthenticationType(hostItem);  // get which type of authentication need here

                // For file transfer the full type is computed again without looking at filled
                // fields, and written under AuthType in this machine ID's INI section.
                if (operationType == ConnectionType.FileTransfer)
                {
                    var ftHostConnectionAuthenticationType = FTGetAuthenticationType(hostItem);  // get which type of authentication need for File Transfer
                    ConfigurationIniFile.GetInstance.Write("AuthType", ftHostConnectionAuthenticationType.ToString(), hostItem.MachineID);
                }

                // Something is still missing, so it must come from the one-time INI values or from
                // the dialog.
                if (hostConnectionAuthenticationType != ConnectionAuthentication.None)
                {
                    if (isPerformaceAuth)
                    {
                        // The performance engine is told authentication is under way before any
                        // dialog can block.
                        UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.Authenticating, hostItem.MachineID);
                    }
                    var hostAuthenticationCredentials = new AuthenticationCredentials();

                    // Stays empty in a web launcher link process, which sends that case straight
                    // to the dialog.
                    var isFTAndAllowedUser = string.Empty;
                    if (!WebLauncher.IsLinkProcess)
                    {
                        isFTAndAllowedUser = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTConnect", hostItem.MachineID);
                    }
                    // FTConnect set to "1" on a first attempt means credentials were left in the
                    // INI file for one-time use; they are read instead of prompting first.
                    if (!string.IsNullOrEmpty(isFTAndAllowedUser) && isFTAndAllowedUser == "1" && !isisPerformaceRetryFromAuth)
                    {
                        try
                        {
                            // Set before reading, so if these values cover every gap the status
                            // reports saved credentials rather than a dialog outcome.
                            authPopUpStatus = AuthenticationPopupStatus.LoadedSavedCred;

                            // FTKP, FTWAU and FTWAP are each read as Base64 and decoded as UTF-8;
                            // an empty entry leaves that credential field as constructed. A value
                            // that is not valid Base64 makes Convert.FromBase64String throw, which
                            // jumps to the catch below before the INI entries are cleared or a
                            // dialog is shown.
                            if (!string.IsNullOrEmpty(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTKP", hostItem.MachineID)))
                            {
                                byte[] encodedPersonalKey = Convert.FromBase64String(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTKP", hostItem.MachineID));
                                hostAuthenticationCredentials.HostPersonalKeyEntered = Encoding.UTF8.GetString(encodedPersonalKey);
                            }
                            if (!string.IsNullOrEmpty(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTWAU", hostItem.MachineID)))
                            {
                                byte[] encodedHostProfileUsername = Convert.FromBase64String(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTWAU", hostItem.MachineID));
                                hostAuthenticationCredentials.HostProfileUsernameEntered = Encoding.UTF8.GetString(encodedHostProfileUsername);
                            }
                            if (!string.IsNullOrEmpty(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTWAP", hostItem.MachineID)))
                            {
                                byte[] encodedHostProfilePassword = Convert.FromBase64String(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTWAP", hostItem.MachineID));
                                hostAuthenticationCredentials.HostProfilePasswordEntered = Encoding.UTF8.GetString(encodedHostProfilePassword);
                            }
                            // The INI values are wiped straight after reading so they serve only
                            // once.
                            ClearSavedCredentialsInIni(hostItem.MachineID);
                            // Copies the decoded values onto the host item, replacing what was
                            // loaded earlier even with fields left unset, and persists them as a
                            // normal success would.
                            UpdateAuthresult(hostItem, isPerformaceAuth, hostAuthenticationCredentials);
                            // Re-evaluated so the dialog opens only for what the handed-over
                            // values did not cover; if they cover everything, the status stays
                            // LoadedSavedCred.
                            hostConnectionAuthenticationType = GetAuthenticationType(hostItem);
                            if (hostConnectionAuthenticationType != ConnectionAuthentication.None)
                            {
                                authPopUpStatus = LaunchAuthenticationWindow(hostItem, operationType, isPerformaceAuth, errorMsg, waitTime, ref bIsAuthVerified, IsRememberMeTicked, hostConnectionAuthenticationType, ref hostAuthenticationCredentials);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("ex @ Connection from FT case [" + ex.ToString() + "]");
                        }
                    }
                    else
                    {
                        // Normal path: the dialog is shown for the type computed above.
                        authPopUpStatus = LaunchAuthenticationWindow(hostItem, operationType, isPerformaceAuth, errorMsg, waitTime, ref bIsAuthVerified, IsRememberMeTicked, hostConnectionAuthenticationType, ref hostAuthenticationCredentials);
                    }
                }
                else
                {
                    // Nothing is missing; the engine still gets the Authenticating state so its
                    // status sequence matches the dialog path.
                    if (isPerformaceAuth)
                    {
                        UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.Authenticating, hostItem.MachineID);
                    }
                    // Any non-empty field counts as saved credentials having been used; with all
                    // three empty the host needs no authentication and the status is None.
                    if (!string.IsNullOrEmpty(hostItem.HostKey) || !string.IsNullOrEmpty(hostItem.HostOSUser) || !string.IsNullOrEmpty(hostItem.HostOSPass))
                    {
                        authPopUpStatus = AuthenticationPopupStatus.LoadedSavedCred;
                    }
                    else
                    {
                        authPopUpStatus = AuthenticationPopupStatus.None;
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging, the method still returns bIsAuthVerified, which is true unless
                // the dialog had already been cancelled.
                Log.WriteLogFile("Authentication : E @ VerifyAuthentication : " + ex.ToString());
            }
            // Callers get two results: this flag and authPopUpStatus. true alone does not mean a
            // dialog was shown.
            return bIsAuthVerified;
        } // VerifyAuthentication ends

        /// <summary>
        /// Launch authentication window
        /// </summary>
        private AuthenticationPopupStatus LaunchAuthenticationWindow(RemoteHostModel hostItem, ConnectionType operationType,
            bool isPerformaceAuth, string errorMsg, int waitTime, ref bool isAuthenticateVerified, bool isRememberMeTicked,
            ConnectionAuthentication connectionAuthenticationType, ref AuthenticationCredentials hostAuthenticationCredentials)
        {
            // Assigned in exactly one of the two branches below.
            AuthenticationPopupStatus authPopUpStatus;
            // Blocks until the modal dialog closes; hostAuthenticationCredentials is replaced with
            // whatever the dialog holds.
            if (ShowHostAuthenticationWindow(connectionAuthenticationType, hostItem, isPerformaceAuth, isRememberMeTicked, ref hostAuthenticationCredentials, errorMsg, waitTime, operationType))
            {
                authPopUpStatus = AuthenticationPopupStatus.Success;
                // Only on success are the entered values copied to the host item and saved.
                UpdateAuthresult(hostItem, isPerformaceAuth, hostAuthenticationCredentials);
            }
            else
            {
                // Cancellation or failure goes back to the caller through the ref flag, which
                // VerifyAuthentication then returns.
                isAuthenticateVerified = false;
                authPopUpStatus = AuthenticationPopupStatus.Closed;
                if (isPerformaceAuth)
                {
                    // For performance authentication the engine is told the attempt was cancelled
                    // and its connection entry is removed, so it stops waiting on this host.
                    UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.AuthenticationCancelled, hostItem.MachineID);
                    RemoveCodeEngineConnectionDetailsFromList(hostItem.MachineID);
                }
            }

            return authPopUpStatus;
        }

        /// <summary>
        /// Blanks the three one-time credential entries in this machine ID's section of the Unicode
        /// INI file; any error is only logged.
        /// </summary>
        private void ClearSavedCredentialsInIni(string strHostMacid)
        {
            try
            {
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTKP", "", strHostMacid);
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTWAU", "", strHostMacid);
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTWAP", "", strHostMacid);
                // FTConnect is kept when IsAllowedUser is "1", so later calls for that host still
                // see FTConnect as "1" but find the three credential entries empty.
                if (ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("IsAllowedUser", strHostMacid) != "1")
                {
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTConnect", "", strHostMacid);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ Csc [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Update hot item fields after successful authentication 
        /// </summary>
        private void UpdateAuthresult(RemoteHostModel hostItem, bool isPerformaceAuth, AuthenticationCredentials hostAuthenticationCredentials)
        {
            // Copied field by field, so null or empty values in the credentials object replace
            // whatever the host item held.
            hostItem.HostKey = hostAuthenticationCredentials.HostPersonalKeyEntered;
            hostItem.HostOSUser = hostAuthenticationCredentials.HostProfileUsernameEntered;
            hostItem.HostOSPass = hostAuthenticationCredentials.HostProfilePasswordEntered;

            // Temp credentials are updated for both performance and normal authentication.
            UpdateTempCredentials(hostItem.MachineID, hostItem.HostKey, hostItem.HostOSUser, hostItem.HostOSPass);

            // Performance authentication only reports success here; nothing is written to the XML
            // or JSON stores.
            if (isPerformaceAuth)
            {
                UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.AuthenticationSuccess, hostItem.MachineID);
            }
            else
            {
                // The remember choice becomes "1" or "0"; with "0", UpdateCredentialsToXMLFile
                // deletes this host's stored credentials and records "0" in the remember list.
                string strRememberKey = hostAuthenticationCredentials.IsHostAuthenticationRemembered ? "1" : "0";
                string hostDescription = GetHostDescriptionXMLKey(hostItem.HostName, hostItem.MachineID);
                // The storage key comes from GetHostDescriptionXMLKey, so the same host may be
                // saved under its name or its machine ID depending on product type and launch
                // mode.
                UpdateCredentialsToXMLFile(hostDescription, strRememberKey, hostItem.HostKey, hostItem.HostOSUser, hostItem.HostOSPass); // save newly permanent authentication key
                // The JSON entry is removed first and then rebuilt from the XML just written, so
                // the JSON ends up matching the XML and the current Flag3.
                PerformanceViewerJson.GetInstance.RemoveJsonSettingAuthentication(hostItem.MachineID);   // remove codeengine settings.json authentication
                PerformanceViewerJson.GetInstance.SyncXmlToJsonCredentials(hostItem.MachineID, hostItem.HostName, hostItem.Flag3); //update awl and persist authentication from xml to codeengine settings.json authentication   
            }
        }

        /// <summary>
        /// Validate windows authentication hosts suppot for authentication
        /// </summary>
        public string ValidateWindowsAuthSupport(RemoteHostModel hostItem)
        {
            // The existing Flag3 is the default and is returned unchanged when ObjUt.User is true,
            // when HostOS is not 1, 2 or 6, or when an exception occurs.
            string validatedWindowsAuthSupport = hostItem.Flag3;
            try
            {
                if (!ObjUt.User)
                {
                    // Only these three HostOS values are checked against the AWL setting.
                    if (hostItem.HostOS == 1 || hostItem.HostOS == 2 || hostItem.HostOS == 6)
                    {
                        string strLoggedInUsername = GetLoggedInUserName();
                        // Reads the key named after the logged-in user from the AWL section; any
                        // value other than "1", including empty, gives "0". For example HostOS 2
                        // with "1" stored gives "1", while HostOS 3 keeps the old Flag3.
                        if (ConfigurationIniFile.GetInstance.Read(strLoggedInUsername, "AWL") == "1") //windows login already allow
                        {
                            validatedWindowsAuthSupport = "1";
                        }
                        else    //marked cs properties negative
                        {
                            validatedWindowsAuthSupport = "0";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ ValidateWindowsAuthSupport : " + ex.ToString());
            }
            return validatedWindowsAuthSupport;
        }

        /// <summary>
        /// Load saved authentication credentials
        /// </summary>
        private void LoadSavedCredentials(RemoteHostModel hostItem, ref bool isRememberMe)
        {
            try
            {
                // A return of "1" means this host's saved credentials have just been invalidated,
                // so nothing is loaded and isRememberMe keeps its incoming value.
                string loadCredentials = LoadCredentialsFromFileTransfer(hostItem);
                if (loadCredentials != "1")
                {
                    var rememberHostKey = string.Empty;
                    var personalKey = string.Empty;
                    var winUserName = string.Empty;
                    var winPassword = string.Empty;
                    var hostDescription = GetHostDescriptionXMLKey(hostItem.HostName, hostItem.MachineID);
                    // Looks up the remember list and stored credentials under the host key chosen
                    // by product type and launch mode, with Flag3 deciding whether a Windows
                    // credential fallback applies.
                    GetCredentialsFromXMLFile(hostDescription, hostItem.MachineID, hostItem.Flag3, ref rememberHostKey, ref personalKey, ref winUserName, ref winPassword);

                    // Only a remember value of exactly "1" copies anything onto the host item.
                    if (rememberHostKey == "1")
                    {
                        // For ObjUt.User with IsNewUser true the key is used only when Flag1 is
                        // "1"; otherwise it is used when Flag1 is "1" or ObjUt.User is true. These
                        // mirror the personal-key conditions of GetAuthenticationType, so a key is
                        // loaded only where that method could ask for one.
                        if (ObjUt.User && IsNewUser() == true)
                        {
                            if (hostItem.Flag1 == "1")
                            {
                                hostItem.HostKey = personalKey;
                            }
                        }
                        else if (hostItem.Flag1 == "1" ||
                            ObjUt.User)
                        {
                            hostItem.HostKey = personalKey;
                        }
                        // Windows credentials are loaded only when Flag3 is "1", matching the
                        // Windows login branches of GetAuthenticationType.
                        if (hostItem.Flag3 == "1") // if host supports windows os username password
                        {
                            hostItem.HostOSUser = winUserName;
                            hostItem.HostOSPass = winPassword;
                        }
                    }
                    // Any value other than "0" counts as ticked, so a host with nothing stored
                    // keeps the remember option ticked.
                    isRememberMe = rememberHostKey == "0" ? false : true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ LoadSavedCred : " + ex.ToString());
            }
        } // LoadSavedCredentials ends

        /// <summary>
        /// Load saved credentials from FileTransfer for a host if the remember key is set true in FileTransfer
        /// </summary>
        /// <param name="HostItem"></param>
        private string LoadCredentialsFromFileTransfer(RemoteHostModel HostItem)
        {
            // Returns whatever was read, or empty when the read fails or the key is absent.
            var strFTOSCred = string.Empty;
            try
            {
                // The "FTOSCred Valid" key in this machine ID's section acts as a one-shot signal
                // that saved credentials must be discarded.
                strFTOSCred = ConfigurationIniFile.GetInstance.Read("FTOSCred Valid", HostItem.MachineID);

                if (strFTOSCred == "1")
                {
                    Log.WriteLogFile(HostItem.HostName + " : FTOSCred is 1");
                    // The signal is cleared at once, so each "1" triggers the invalidation only
                    // once.
                    ConfigurationIniFile.GetInstance.Write("FTOSCred Valid", "", HostItem.MachineID);
                    // The in-memory credentials are cleared now, while the stored copies are
                    // removed on a separate thread, so this call returns without waiting for those
                    // writes.
                    HostItem.HostKey = string.Empty;
                    HostItem.HostOSUser = string.Empty;
                    HostItem.HostOSPass = string.Empty;
                    Thread LoadCredentialsFileTransferThread = new Thread(() => ClearCredentialsOfHost(HostItem.MachineID, HostItem.HostName));
                    LoadCredentialsFileTransferThread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ LoadCredntialsFromFileTransfer : " + ex.ToString());
            }
            return strFTOSCred;
        } // LoadCredntialsFromFileTransfer ends

        /// <summary>
        /// Get the appropriate authentication type for host
        /// </summary>
        private ConnectionAuthentication GetAuthenticationType(RemoteHostModel hostItem)
        {
            // None is kept when no branch below requires anything, including when an exception is
            // thrown.
            ConnectionAuthentication connectionAuthenticationType = ConnectionAuthentication.None;
            try
            {
                // Example: ObjUt.User and IsNewUser true, Flag1 "1", HostKey empty, Flag3 "1",
                // both OS fields empty gives PersonalKeyAndWindowsLogin; with the OS user filled
                // in, the result stays None even though the key is missing.
                if (ObjUt.User && IsNewUser() == true) //main user 
                {
                    if (hostItem.Flag1 == "1")
                    {
                        // Once HostKey holds a value this branch returns None, whatever the
                        // Windows credentials are.
                        if (string.IsNullOrEmpty(hostItem.HostKey))
                        {
                            if (hostItem.Flag3 == "1")
                            {
                                // Both OS fields must be empty to ask for them; either one filled
                                // counts as present.
                                if ((string.IsNullOrEmpty(hostItem.HostOSUser)) && (string.IsNullOrEmpty(hostItem.HostOSPass)))
                                {
                                    connectionAuthenticationType = ConnectionAuthentication.PersonalKeyAndWindowsLogin;
                                }
                            }
                            else
                            {
                                connectionAuthenticationType = ConnectionAuthentication.PersonalKey;
                            }
                        }
                    }
                    else if (hostItem.Flag3 == "1")
                    {
                        if ((string.IsNullOrEmpty(hostItem.HostOSUser)) && (string.IsNullOrEmpty(hostItem.HostOSPass)))
                        {
                            connectionAuthenticationType = ConnectionAuthentication.WindowsLogin;
                        }
                    }
                }
                else if (hostItem.Flag1 == "1" ||
                    ObjUt.User) // sub user and both personal key and user password allowed from Admin console
                {
                    if (string.IsNullOrEmpty(hostItem.HostKey))
                    {
                        if (hostItem.Flag3 == "1")
                        {
                            if ((string.IsNullOrEmpty(hostItem.HostOSUser)) && (string.IsNullOrEmpty(hostItem.HostOSPass)))
                            {
                                connectionAuthenticationType = ConnectionAuthentication.PersonalKeyAndWindowsLogin;
                            }
                        }
                        else
                        {
                            connectionAuthenticationType = ConnectionAuthentication.PersonalKey;
                        }
                    }
                }
                else if (hostItem.Flag3 == "1")
                {
                    if ((string.IsNullOrEmpty(hostItem.HostOSUser)) && (string.IsNullOrEmpty(hostItem.HostOSPass)))
                    {
                        connectionAuthenticationType = ConnectionAuthentication.WindowsLogin;
                    }
                }
                // Logged for every call, including when the result is None.
                Log.WriteLogFile("Authentication : type : " + connectionAuthenticationType.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ GetAuthenticationType : " + ex.ToString());
            }
            return connectionAuthenticationType;
        } // GetAuthenticationType ends

        /// <summary>
        /// Get the appropriate authentication type for host
        /// </summary>
        private ConnectionAuthentication FTGetAuthenticationType(RemoteHostModel hostItem)
        {
            // Same decision tree as GetAuthenticationType but without checking what is already
            // filled, so it gives the full type the flags call for. For example, Flag1 "1" with
            // Flag3 "1" yields PersonalKeyAndWindowsLogin even when the host item already has a
            // key.
            ConnectionAuthentication connectionAuthenticationType = ConnectionAuthentication.None;
            try
            {
                if (ObjUt.User && IsNewUser() == true) //main user 
                {
                    if (hostItem.Flag1 == "1")
                    {
                        if (hostItem.Flag3 == "1")
                        {
                            connectionAuthenticationType = ConnectionAuthentication.PersonalKeyAndWindowsLogin;
                        }
                        else
                        {
                            connectionAuthenticationType = ConnectionAuthentication.PersonalKey;
                        }
                    }
                    else if (hostItem.Flag3 == "1")
                    {
                        connectionAuthenticationType = ConnectionAuthentication.WindowsLogin;
                    }
                }
                else if (hostItem.Flag1 == "1" ||
                    ObjUt.User) // sub user and both personal key and user password allowed from Admin console
                {
                    if (hostItem.Flag3 == "1")
                    {
                        connectionAuthenticationType = ConnectionAuthentication.PersonalKeyAndWindowsLogin;
                    }
                    else
                    {
                        connectionAuthenticationType = ConnectionAuthentication.PersonalKey;
                    }
                }
                else if (hostItem.Flag3 == "1")
                {
                    connectionAuthenticationType = ConnectionAuthentication.WindowsLogin;
                }
                Log.WriteLogFile("FT Authentication : type : " + connectionAuthenticationType.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ GetAuthenticationType : " + ex.ToString());
            }
            return connectionAuthenticationType;
        } // FTGetAuthenticationType ends

        /// <summary>
        /// Launch authentication window
        /// </summary>
        private bool ShowHostAuthenticationWindow(ConnectionAuthentication connectionAuthenticationType, RemoteHostModel hostAuthenticationComputer, bool isPerformaceAuth,
            bool isRememberMeTicked, ref AuthenticationCredentials hostAuthenticationCredentials, string errorMsg, int waitTime, ConnectionType operationType, bool bIsHostLogOff = false)
        {
            // Stays false if anything throws, which callers treat like a cancelled dialog.
            var isVerified = false;
            try
            {
                // bIsHostLogOff defaults to false and is only passed on to the dialog.
                var hostAuthenticationWindow = new HostAuthentication(connectionAuthenticationType, hostAuthenticationComputer, isPerformaceAuth, isRememberMeTicked, errorMsg, waitTime, bIsHostLogOff);

                var isWebLauncher = WebLauncher.IsLinkProcess;
                // In a link process the animation window is hidden and the dialog is centred on
                // screen with no owner; otherwise the main window is restored or shown, activated
                // and made the dialog's owner.
                if (isWebLauncher)
                {
                    WebLauncher.GetInstance.HideAnimationWindow();
                    hostAuthenticationWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    else if (!IsVisible)
                    {
                        Show();
                    }
                    Activate();
                    hostAuthenticationWindow.Owner = this;
                }

                // Registered before showing so GetHostAuthenticationComputerObjFromDic can reach
                // the open dialog while ShowDialogExtention blocks; a second dialog for the same
                // machine ID and type replaces the entry.
                AddHostAuthenticationComputerObjToDic(hostAuthenticationComputer.MachineID, hostAuthenticationWindow, operationType);
                // ShowDialogExtention blocks until the dialog closes, and its result becomes this
                // method's return value.
                isVerified = hostAuthenticationWindow.ShowDialogExtention();

                // In a link process, a verified result or a closed performance dialog brings the
                // animation back; any other outcome reports cancellation to the launcher.
                if (isWebLauncher)
                {
                    if (isVerified)
                    {
                        WebLauncher.GetInstance.ShowAnimationWindow();
                    }
                    else if (hostAuthenticationWindow.IsPerformanceAuthWindowClosed)
                    {
                        WebLauncher.GetInstance.ShowAnimationWindow(); // no need for waiting for verification
                    }
                    else
                    {
                        WebLauncher.GetInstance.AuthenticationCancelled();
                    }
                }

                // Credentials are taken from the dialog whatever the result, so on cancel the
                // caller receives whatever the dialog holds.
                hostAuthenticationCredentials = hostAuthenticationWindow.HostAuthenticationCredentials;
                // The dictionary entry is removed only after the dialog has closed.
                RemoveHostAuthenticationComputerObjFromDic(hostAuthenticationComputer.MachineID, operationType);
                hostAuthenticationWindow = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ ShowHostAuthenticationWindow : " + ex.ToString());
            }
            return isVerified;
        } // ShowHostAuthenticationWindow ends

        /// <summary>
        /// Clear the host credentials entered
        /// </summary>
        private void ClearCredentialsOfHost(string machineID, string machineName)
        {
            // Runs on a background thread started by LoadCredentialsFromFileTransfer. It removes
            // the XML credential and remember entries, the performance viewer JSON credentials and
            // the cmd credentials for the host, and stops at the first step that throws.
            try
            {
                string hostDescription = GetHostDescriptionXMLKey(machineName, machineID);
                RemoveSavedCredentials(hostDescription);
                ClearPerformanceViewerJsonCredentialsWithMachineID(machineID);
                RemoveSavedCmdCredentials(machineID);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ ClearCredentialsOfHost : " + ex.ToString());
            }
        } // ClearCredentialsOfHost ends

        /// <summary>
        /// Add the computer details object to dictionary to track its authentication requests
        /// </summary>
        private void AddHostAuthenticationComputerObjToDic(string hostMachineID, HostAuthentication hostAuthenticationComputerObj, ConnectionType OperationType)
        {
            // The same lock guards every read and write of the dialog dictionary, so lookups from
            // other threads see a consistent state.
            lock (_lockHostAuthenticationWindowObject)
            {
                // The key joins machine ID and enum name, so ID "M1" with FileTransfer gives
                // "M1FileTransfer", letting one host have a separate dialog per connection type.
                HostAuthenticationWindowObjDictionary[hostMachineID + OperationType.ToString()] = hostAuthenticationComputerObj;
            }
        }
        /// <summary>
        /// get the corresponding host authentication window object from dictionary
        /// </summary>
        public HostAuthentication GetHostAuthenticationComputerObjFromDic(string hostMachineID, ConnectionType OperationType)
        {
            lock (_lockHostAuthenticationWindowObject)
            {
                // Returns null when no dialog is registered for this machine ID and type.
                if (HostAuthenticationWindowObjDictionary.ContainsKey(hostMachineID + OperationType.ToString()))
                {
                    return HostAuthenticationWindowObjDictionary[hostMachineID + OperationType.ToString()];
                }
            }
            return null;
        }
        /// <summary>
        /// Remove the host authentication window object from dictionary
        /// </summary>
        private void RemoveHostAuthenticationComputerObjFromDic(string hostMachineID, ConnectionType OperationType)
        {
            lock (_lockHostAuthenticationWindowObject)
            {
                // The existence check and the removal happen under the lock as a single step.
                if (HostAuthenticationWindowObjDictionary.ContainsKey(hostMachineID + OperationType.ToString()))
                {
                    HostAuthenticationWindowObjDictionary.Remove(hostMachineID + OperationType.ToString());
                }
            }
        }
        #endregion

        #region Internal Helper Methods
        /// <summary>
        /// Return the HostDescription based on the product type for saving credentials in xml
        /// In RemotePC, MachineName is used as key
        /// In RemoteDesktop, MachineID is used as key
        /// In a web launcher link's own process, MachineID is used as key
        /// </summary>
        /// <param name="machineName">The Host Computer's MachineName</param>
        /// <param name="machineID">The Host Computer's MachineID</param>
        /// <returns></returns>
        public string GetHostDescriptionXMLKey(string machineName, string machineID)
        {
            // In a link process the machine ID is used even for the product type that otherwise
            // uses the machine name, so one host can have two different keys depending on how the
            // app was launched.
            if (ProductInfo.ProductType == ProductTypeEnum.RemotePC && !WebLauncher.IsLinkProcess)
            {
                return machineName;
            }
            else
            {
                return machineID;
            }
        }

        /// <summary>
        /// Return the HostDescription Root node based on the product type for saving credentials in xml
        /// </summary>
        /// <returns></returns>
        public string GetHostDescriptionXMLRootNode()
        {
            // The root element name depends only on product type, not on launch mode, unlike the
            // host key.
            if (ProductInfo.ProductType == ProductTypeEnum.RemotePC)
            {
                return "RemotePC";
            }
            else
            {
                return "RemoteDesktop";
            }
        }

        /// <summary>
        /// Update New Host authentication details from popup window.
        /// Saves the host authentication details to the file
        /// </summary>
        public void UpdateCredentialsToXMLFile(string hostDesc, string rememberHostKey, string personalKey, string winUserName, string winPassword)
        {
            // Only exactly "1" saves credentials; any other value deletes this host's stored
            // credentials and records "0" in the remember list.
            if (rememberHostKey == "1")
            {
                // The remember entry is written before the credentials themselves.
                AddToHostDescriptionRMXML(hostDesc, rememberHostKey);
                AddToHostDescriptionXML(hostDesc, personalKey, winUserName, winPassword);
            }
            else
            {
                // Deletion comes first, so no stale credentials remain once remember is set to
                // "0".
                DeleteHostDesc(hostDesc, string.Empty);
                AddToHostDescriptionRMXML(hostDesc, "0");
            }
        }

        /// <summary>
        /// Get credentials from Remember HostKey XMLFile
        /// </summary>
        public void GetCredentialsFromXMLFile(string hostDesc, string machineID, string winAuthValue, ref string rememberHostKey, ref string personalKey, ref string winUserName, ref string winPassword)
        {
            // rememberHostKey decides everything below; credentials are looked up only when it is
            // "1".
            ReadHostDescriptionRMXML(hostDesc, ref rememberHostKey);
            if (rememberHostKey == "1")
            {
                Dictionary<string, string> hostCredentialList = new Dictionary<string, string>();
                ReadHostDescriptionsXML(out hostCredentialList);
                // A null or empty list skips the lookups and leaves the outputs unchanged.
                if (hostCredentialList?.Count > 0)
                {
                    // normalize the keys to lower case
                    var trimedHostCredentialList = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    foreach (KeyValuePair<string, string> entry in hostCredentialList.Where(entry => entry.Key != null))
                    {
                        trimedHostCredentialList[entry.Key.ToLower()] = entry.Value;
                    }
                    hostCredentialList = trimedHostCredentialList;

                    // get the value from key-value collection
                    hostCredentialList.TryGetValue(hostDesc.ToLower(), out personalKey);
                    // Windows credentials sit under the host key with "osuser" and "ospass"
                    // appended, e.g. host key "PC1" gives "pc1osuser" and "pc1ospass".
                    string winUsernameKey = hostDesc.ToLower() + "osuser";
                    string winPasswordKey = hostDesc.ToLower() + "ospass";
                    hostCredentialList.TryGetValue(winUsernameKey, out winUserName);
                    hostCredentialList.TryGetValue(winPasswordKey, out winPassword);
                }
            }
            // Fallback when Windows login applies and neither Windows field was found: cmd
            // credentials for the machine ID are used, but only if both are present.
            if (winAuthValue == "1" && string.IsNullOrEmpty(winUserName) && string.IsNullOrEmpty(winPassword))
            {
                var cmdUserName = string.Empty;
                var cmdPassword = string.Empty;
                ReadCmdHostDescFromXml(machineID, ref cmdUserName, ref cmdPassword);
                if (!string.IsNullOrEmpty(cmdUserName) && !string.IsNullOrEmpty(cmdPassword))
                {
                    winUserName = cmdUserName;
                    winPassword = cmdPassword;
                    // Cmd credentials that are found are written back with remember "1", along
                    // with whatever personalKey holds, so later reads find them in the main store.
                    UpdateCredentialsToXMLFile(hostDesc, "1", personalKey, winUserName, winPassword);
                }
            }
        }

        /// <summary>
        /// Remove all saved credentials from both Password XMLFile and Remember HostKey XMLFile
        /// </summary>
        public void RemoveAllSavedCredentials()
        {
            // Each file is rewritten under its own lock in turn with "deleteUser"; the two locks
            // are never held together.
            lock (_lockXMLObject)
            {
                WriteHostDescriptionsXML(null, "deleteUser", string.Empty);
            }
            lock (_lockRMXMLObject)
            {
                WriteHostDescriptionsRMXML((List<string>)null, "deleteUser", string.Empty);
            }
        }

        /// <summary>
        /// Remove credentials of a host from both Password XMLFile and Remember HostKey XMLFile
        /// </summary>
        /// <param name="hostDesc"></param>
        public void RemoveSavedCredentials(string hostDesc)
        {
            // The credentials are deleted first, then the remember entry.
            DeleteHostDesc(hostDesc, string.Empty);
            DeleteRMHostDesc(hostDesc, string.Empty);
        }

        /// <summary>
        /// Check if host credentials exists in Xml file
        /// </summary>
        /// <returns></returns>
        public bool IsCredentialsExistsInXML(string hostDesc)
        {
            // Result comes straight from CheckHostDescXML for this host description.
            return CheckHostDescXML(hostDesc);
        }

        /// <summary>
        /// Check if any host credentials exists in Xml file
        /// </summary>
        /// <returns></returns>
        public bool IsAnyCredentialExistsInXML()
        {
            // An empty host description is passed to CheckHostDescXML for this check.
            return CheckHostDescXML("");
        }

        /// <summary>
        /// Add host to xml with rememberkey
        /// </summary>
        /// <param name="HostDesc"></param>
        /// <param name="rememberKey"></param>
        private void AddToHostDescriptionRMXML(string HostDesc, string rememberKey)
        {
            // Holds the remember lock while it reads the current list, merges this host and
            // rewrites the whole file.
            lock (_lockRMXMLObject)
            {
                try
                {
                    // Each entry has the form "host|rememberKey", which WriteHostDescriptionsRMXML
                    // splits on '|'.
                    List<string> values = new List<string>();
                    bool os_exist = false;
                    var hostdescriptionRoot = GetHostDescriptionXMLRootNode();

                    // Load the file
                    var XmlPath = GetApplicationConfigurationFilesPath() + "HostDescRM.xml";
                    XmlNodeList nodes = null;
                    // A file that fails to load is deleted; the loop then ends because the file is
                    // gone, leaving nodes null so the list is rebuilt from this host alone. If
                    // deletion fails, the method returns without writing anything.
                    while (File.Exists(XmlPath))
                    {
                        XmlDocument xDoc = new XmlDocument();
                        // With no resolver, external resources referenced in the document are not
                        // fetched while loading.
                        xDoc.XmlResolver = null;
                        try
                        {
                            xDoc.Load(XmlPath);
                            nodes = xDoc.SelectNodes("/" + hostdescriptionRoot);
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ AddToHostDescriptionRMXML @ C : " + ex.ToString());
                            try
                            {
                                File.Delete(XmlPath);
                            }
                            catch (Exception ex1)
                            {
                                Log.WriteLogFile("E @ AddToHostDescriptionRMXML File Delete : " + ex1.ToString());
                                return;
                            }
                        }
                    }

                    // nodes is null when no file existed or an unreadable one was deleted, and
                    // then only the new entry below is written.
                    if (nodes != null)
                    {
                        string hostDescTemp = string.Empty;

                        // Only the first root match is used, and only entries under the current
                        // user's element are read.
                        XmlNode node = nodes[0];
                        string strUserName = GetconvertedUsernameForXML();
                        XmlNode nodeUser = node.SelectSingleNode(strUserName);
                        if (nodeUser != null)
                        {
                            if (nodeUser.HasChildNodes)
                            {
                                foreach (XmlNode childnode in nodeUser.ChildNodes)
                                {
                                    // Child nodes with fewer than two attributes are dropped from
                                    // the rebuilt list.
                                    if (childnode.Attributes.Count >= 2)
                                    {
                                        string valueToinsert = string.Empty;
                                        hostDescTemp = childnode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                        // Host names are compared trimmed and without regard to
                                        // case.
                                        if (HostDesc.Trim().ToLower() == hostDescTemp.Trim().ToLower())
                                        {
                                            // A matching host is written with the new remember
                                            // key, or dropped when rememberKey is empty.
                                            if (!string.IsNullOrEmpty(rememberKey))
                                            {
                                                valueToinsert = HostDesc.Trim() + "|" + rememberKey;
                                            }
                                            os_exist = true; // if the host already exists
                                        }
                                        else
                                        {
                                            // Other hosts are kept only when they have exactly two
                                            // attributes and a non-blank RememberKey.
                                            if (childnode.Attributes.Count == 2 && !string.IsNullOrWhiteSpace(childnode.Attributes.GetNamedItem("RememberKey").Value.Trim()))
                                            {
                                                valueToinsert = childnode.Attributes.GetNamedItem("Hostname").Value.Trim() +
                                                                    "|" +
                                                                    childnode.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(valueToinsert))
                                        {
                                            values.Add(valueToinsert);
                                        }
                                    }
                                } // foreach(XmlNode childnode in nodeUser.ChildNodes)
                            }   // if (nodeUser.HasChildNodes)
                        }
                    }

                    // A host not found is appended at the end, so existing hosts keep their order.
                    if (!os_exist) // if not exists, add the host to the list
                    {
                        if (!string.IsNullOrEmpty(rememberKey))
                        {
                            values.Add(HostDesc.Trim() + "|" + rememberKey);
                        }
                    }
                    // The rebuilt list replaces the whole stored list rather than patching one
                    // node.
                    WriteHostDescriptionsRMXML(values, "modifyUser", HostDesc);
                }// try
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ AddToHostDescriptionRMXML : " + ex.ToString());
                }
            }   // lock
        }

        /// <summary>
        /// Add Hosts to XML RM file
        /// </summary>
        /// <param name="hostDescList"></param>
        private void WriteHostDescriptionsRMXML(List<string> hostDescList)
        {
            try
            {
                // The file is fully recreated on each call instead of edited in place.
                var xmlPath = GetApplicationConfigurationFilesPath() + @"\HostDescRM.xml";
                string strUserName = GetconvertedUsernameForXML();
                var hostdescriptionRoot = GetHostDescriptionXMLRootNode();

                try
                {
                    // The old file is deleted first; if that fails the error is logged and writing
                    // is still tried.
                    if (File.Exists(xmlPath))
                    {
                        File.Delete(xmlPath);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ WriteHostDescriptionsRMXML2 : " + ex.ToString());
                }

                try
                {
                    XmlTextWriter xmlWriter = new XmlTextWriter(xmlPath, Encoding.UTF8);
                    xmlWriter.Formatting = System.Xml.Formatting.Indented;
                    //Start writing into xmlFile
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement(hostdescriptionRoot);
                    xmlWriter.WriteStartElement(strUserName);
                    // Each entry is split on '|' and its first two parts become the Hostname and
                    // RememberKey attributes; an entry without '|' makes HostDescArray[1] throw,
                    // which the catch below logs after the writer has already opened the file.
                    foreach (string hostDescVal in hostDescList)
                    {
                        string[] HostDescArray = hostDescVal.Split('|');
                        xmlWriter.WriteStartElement("HostDesc");
                        xmlWriter.WriteAttributeString("Hostname", HostDescArray[0]);
                        xmlWriter.WriteAttributeString("RememberKey", HostDescArray[1]);
                        xmlWriter.WriteEndElement();
                    }
                    // An empty list writes a NoHosts placeholder, so the user element is never
                    // empty.
                    if (hostDescList.Count == 0)
                    {
                        xmlWriter.WriteStartElement("NoHosts");
                        xmlWriter.WriteEndElement();
                    }

                    // Closes the user element, then the root element.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                    //write into xml
                    xmlWriter.Flush();
                    // Close releases the file so later loads of HostDescRM.xml can open it.
                    xmlWriter.Close();

                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ WriteHostDescriptionsRMXML1 : " + ex.ToString());
                }

            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ WriteHostDescriptionsRMXML : " + e.ToString());
            }
        }
        #endregion

        #endregion
    }
}
