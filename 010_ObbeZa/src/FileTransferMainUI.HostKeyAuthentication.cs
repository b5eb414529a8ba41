/*
 * Runs the personal-key and OS-credential handshake with a remote host over the shared socket
 * singleton, retrying through a prompt dialog, and keeps per-host retry, block and remembered-key
 * state in RPCSettings.ini and HostDescriptions.xml. HostKeyAuthentication drives a loop that
 * sends a command byte, a 4-byte length and the UTF-8 key, then reads a 4-byte status and branches
 * on it. Failing statuses call SetRetryCount, which writes a block time on every third failure;
 * GetRetryMessage later reads that time through IsBlockTimeExpired. LuanchFTHostAuthentication
 * shows the credential dialog and writes the entered values into App static fields, which the next
 * loop pass sends. Terminal outcomes show a message on the dispatcher thread, then shut down and
 * kill the process.
 */
#region References and Namespaces
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Xml;

using MessageBox = System.Windows.MessageBox;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using Path = System.IO.Path;
using ProgressBar = System.Windows.Controls.ProgressBar;
#endregion
namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Returns true when the host accepts the key or the remote user allows the connection, and
        /// false when the handshake is abandoned. bReconnection chooses how a retry with OS
        /// credentials restarts: through StartConnection(false), or through a new STA thread
        /// running InitiateReconnectionAuthFailureForFT. If the loop ends without any branch
        /// changing isContinue, its initial true is returned.
        /// </summary>
        private bool HostKeyAuthentication(bool bReconnection)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            // Strips the dots so the version compares as an integer; for example, 4.5.0 becomes
            // 450.
            String hostport = App.hostVersion.Replace(".", "");

            // Stays 450 when the version cannot be parsed, which is above the 449 threshold, so an
            // unreadable version takes the newer-host path, as the log message below says.
            int _OldVersionfordefaultpasswordsupport = 450;
            int versioncomparewithold = 449;
            bool isContinue = true;
            try
            {
                // Trim throws on a null App.hostMacID; the surrounding catch only logs, and the
                // method carries on.
                if (!string.IsNullOrEmpty(App.hostMacID.Trim()))
                {
                    if (App.hostMacID.Contains(":"))
                        versioncomparewithold = 449;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Couldn't check if mac before auth");
            }

            try
            {
                // Convert.ToInt32 throws on non-numeric text such as an empty string; the catch
                // leaves the default 450 in place.
                _OldVersionfordefaultpasswordsupport = Convert.ToInt32(hostport.Trim());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Couldn't get host version. Assuming latest host...");
            }

            // Starts true so the first pass sends the stored key without prompting; after that it
            // holds the result of each dialog call.
            bool cancel = true;
            int loopCount = 3;
            // 0 means no earlier failure, 1 an invalid key, 2 blocked, 3 OS credential mismatch;
            // any nonzero value other than 1 does not trigger the personal-key prompt at the top
            // of the loop.
            int preserror = 0;
            // validOutcome and invalidOutcome are not const because old hosts swap their meanings
            // below.
            int validOutcome = 0;
            int invalidOutcome = 1;
            const int blockedOutcome = 2;
            const int credMismatch = 3;
            const int osAndPKPass = 4;
            const int ackForAllowDeny = 5;
            const int hostVersionMismatch = 6;
            // Hosts at or below 449 get a single attempt and use inverted codes (1 valid, 0
            // invalid); for example, 440 < 450 takes this branch, and 450 does not.
            if (_OldVersionfordefaultpasswordsupport < versioncomparewithold + 1)
            {
                loopCount = 1;
                validOutcome = 1;
                invalidOutcome = 0;
            }
           
            // Host OS type "4" always gets three attempts and the newer 0/1 codes, whatever the
            // version check above decided.
            if(App.hostOsType=="4") //Linux host
            {
                loopCount = 3;
                validOutcome = 0;
                invalidOutcome = 1;
            }
            // Each host has its own INI section, named by its MAC ID; BlockTime and StartTime are
            // read here only for the log line.
            string strFTRetryCnt = ini.Read("FTRetryCount", App.hostMacID);
            string strFTBlockTimeS = ini.Read("BlockTime", App.hostMacID);
            string strFTStartCounter = ini.Read("StartTime", App.hostMacID);
            ConnectionAuthentication AuthType = GetConnectionAuthenticationType();
            int iAttempts;
            // A missing or non-numeric stored count starts at zero.
            if (string.IsNullOrEmpty(strFTRetryCnt) || !int.TryParse(strFTRetryCnt, out iAttempts))
            {
                iAttempts = 0;
            }
            // Only the position inside the current block of loopCount attempts counts here. A stored count of 4
            // makes the loop start at i = 1, which leaves two tries; a stored count of 3 or 6
            // starts a fresh set of three.
            iAttempts %= loopCount;
            RPCFTLog.WriteLogFile(string.Format("Attempts at start =  {0}, preveerror = {1} blocktime = {2} Start time = {3}", iAttempts, preserror, strFTBlockTimeS, strFTStartCounter));
            // The loop counter doubles as the attempt index: i == 0 is a fresh first try, and i ==
            // loopCount - 1 is the last try, where failures terminate the process.
            for (int i = iAttempts; i < loopCount; i++)
            {
                bool bFirstAttempt = false;
                // The default-key substitution applies only on the first pass, and only for hosts
                // above the version threshold or of OS type "6" or "4".
                if (_OldVersionfordefaultpasswordsupport > versioncomparewithold || App.hostOsType == "6" || App.hostOsType == "4")
                {
                    
                    if (i == 0)
                    {
                        bFirstAttempt = true;
                        if (string.IsNullOrEmpty(App.hostkey))
                        {
                            // Takes the first four characters of the username, so a username
                            // shorter than four characters throws here.
                            App.hostkey = App.username.Substring(0, 4); // This is done to handle older products which had a restriction that username should not be less than 4 characters.
                        }
                        // "0000" is what LuanchFTHostAuthentication stores when the key is left
                        // empty; when the host's INI section marks ispkdefault as "true", the
                        // username prefix is sent instead.
                        if (App.hostkey == "0000" && ini.Read("ispkdefault", App.hostMacID) == "true")
                        {
                            App.hostkey = App.username.Substring(0, 4); // This is done to handle older products which had a restriction that username should not be less than 4 characters.
                        }
                    }
                }
                // After an invalid-key reply on an earlier pass, the user is prompted again before
                // the next send; Dispatcher.Invoke runs the dialog on the window's thread and
                // waits for it to close.
                if (!bFirstAttempt && preserror == 1)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                    {
                        cancel = LuanchFTHostAuthentication("InvalidPersonalKey", ref AuthType);
                    });
                    // If the dialog produced both an OS username and password, this handshake is
                    // abandoned: EXIT is sent, the failure is flagged, and the connection is
                    // restarted with those credentials.
                    if (!string.IsNullOrEmpty(App.hostOSUser) && !string.IsNullOrEmpty(App.hostOSPass))
                    {
                        RPCFTLog.WriteLogFile("Breaking the loop");
                        // This will trigger username /password mismatch
                        App.AuthFailed = true;
                        SendAuthExitCommand();
                        if (!bReconnection)
                        {
                            StartConnection(false);
                        }
                        else
                        {
                            Thread t = new Thread(InitiateReconnectionAuthFailureForFT);
                            // WPF windows need a single-threaded apartment, so the reconnection
                            // thread is set to STA before it starts.
                            t.SetApartmentState(ApartmentState.STA);
                            t.Start();
                        }
                        return false;
                    }
                }
                // A false value from the dialog leads to the cancellation branch at the end, which
                // sends EXIT and ends the process.
                if (cancel)
                {
                    //win auth
                    ini.Write("FTOSCred Valid", "0", App.hostMacID);

                    // A request is framed as one command byte, then the payload length as 4 bytes
                    // from BitConverter (machine byte order), then the UTF-8 payload;
                    // SendAuthExitCommand uses the same framing.
                    byte[] CommandBuffer = new byte[1];
                    CommandBuffer[0] = 0xDE;
                    string orginalHostKey = string.Empty;
                    // The key is kept as typed, before any Base64 conversion below, so the
                    // remember-key branch stores the original text.
                    orginalHostKey = App.hostkey;
                    App.OrginalHostkey = orginalHostKey;
                    SocketCommunication.GetInstance.Send(CommandBuffer, 1);

                    if (string.IsNullOrEmpty(App.hostkey))
                    {
                        App.hostkey = App.username.Substring(0, 4); // This is done to handle older products which had a restriction that username should not be less than 4 characters.
                    }

                    // When VersionCheckForUnicodeSupport returns zero or more and
                    // IsSpecialCharacterForPK accepts the key, the ConvertToBase64 result is sent
                    // in its place.
                    if (VersionCheckForUnicodeSupport() >= 0)
                    {
                        if (IsSpecialCharacterForPK(App.hostkey))
                            App.hostkey = ConvertToBase64(App.hostkey);
                    }

                    byte[] hostkey = Encoding.UTF8.GetBytes(App.hostkey);
                    // The length counts UTF-8 bytes, not characters; for example, "abcd" gives 4,
                    // and each non-ASCII character adds more than one byte.
                    int nlength = hostkey.Length;
                    byte[] lengthbuffer = BitConverter.GetBytes(nlength);
                    SocketCommunication.GetInstance.Send(lengthbuffer, 4);
                    SocketCommunication.GetInstance.Send(hostkey, nlength);
                    byte[] Buffer = new byte[4];
                    // Blocks until the host replies with a 4-byte status, which selects one of the
                    // branches below.
                    SocketCommunication.GetInstance.Receive(ref Buffer, 4);
                    int Status = BitConverter.ToInt32(Buffer, 0);
                    RPCFTLog.WriteLogFile("PK ACk : " + Status.ToString());
                    // Status 4 clears the saved key for this host (unless the auth type is
                    // HostLogOff), shows the blocked-connection message and terminates.
                    if (Status == osAndPKPass)
                    {
                        if (AuthType != ConnectionAuthentication.HostLogOff)
                        {
                            AddToHostDescriptionXML(App.decodedhostdesc, "");
                            if (App.strProductname == "RPC" || App.strProductname == "RD")
                            {
                                UpdateHostKeyAtCodecJson(App.hostMacID, "");
                            }
                        }
                        // Personal Key Authentication
                        UpdateMultipleTransferLogsUI(Properties.strings.Message_RemoteconnectiontothiscomputerisblockedforthiscontactorIPaddress);
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_RemoteconnectiontothiscomputerisblockedforthiscontactorIPaddress, 1, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                            // Kill ends the current process from inside this call, so nothing
                            // after the Invoke runs.
                            Application.Current.Shutdown();
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        });
                    }
                    else if (Status == ackForAllowDeny)
                    {

                        // Status 5 swaps the connecting grid for the request grid, then waits in
                        // commandforallowdeny for the remote user's answer.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {
                            ConnectingGrid.Visibility = Visibility.Hidden;
                            ConnectingGridRequest.Visibility = Visibility.Visible;
                        });
                        UpdateMultipleTransferLogsUI("Waiting for the remote user to respond to the connection request");
                        commandforallowdeny();
                        // commandforallowdeny sets IsAllowedUser through a synchronous
                        // Dispatcher.Invoke or directly, so it already holds the answer when it is
                        // read here.
                        if (IsAllowedUser)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {
                                ConnectingGridRequest.Visibility = Visibility.Hidden;
                            });
                            isContinue = true;
                            break;
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("The remote user has refused the connection");
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {
                                ConnectingGridRequest.Visibility = Visibility.Hidden;
                                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_Connectionfailedheremoteuserhasrefusedtheconnection, 1, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                                Application.Current.Shutdown();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            });

                        }
                    }
                    else if (Status == invalidOutcome)
                    {
                        // Marks the failure so the next pass prompts with the "InvalidPersonalKey"
                        // message before sending again.
                        preserror = 1;

                        // Raises the persistent per-host counter; every third failure also records
                        // a block time.
                        SetRetryCount();
                        // Passing an empty password clears the stored key for this host, unless
                        // the auth type is HostLogOff.
                        if (AuthType != ConnectionAuthentication.HostLogOff)
                        {
                            AddToHostDescriptionXML(App.decodedhostdesc, "");
                            if (App.strProductname == "RPC" || App.strProductname == "RD")
                            {
                                UpdateHostKeyAtCodecJson(App.hostMacID, "");
                            }
                        }
                        // Exits only on the last pass of a multi-attempt run; earlier passes go
                        // round the loop to re-prompt.
                        if (i == (loopCount - 1) && loopCount != 1)
                        {
                            SendAuthExitCommand();
                            App.AuthFailed = true;
                            RPCFTLog.WriteLogFile("HostKey Mismatch");
                            // Personal Key Authentication
                            UpdateMultipleTransferLogsUI("Enter a valid personal key/Personal key provided is invalid");
                            // The retry text is built before the Invoke and reflects the block
                            // time that SetRetryCount may just have written.
                            string strMessage = GetRetryMessage();
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, strMessage, 6, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                                Application.Current.Shutdown();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            });
                            isContinue = false;
                        }
                    }
                    else if (Status == validOutcome) // valid auth
                    {
                        // Clears the failure marker; the INI writes below reset retry and block
                        // state so the next session starts at attempt zero.
                        preserror = 0;
                        if (string.IsNullOrEmpty(App.hostOSUser) && string.IsNullOrEmpty(App.hostOSPass))
                        {
                            RPCFTLog.WriteLogFile("Credentials Matched");
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("HostKey Matched");
                        }
                        ini.Write("FTRetryCount", "0", App.hostMacID);
                        ini.Write("BlockTime", "", App.hostMacID);
                        ini.Write("StartTime", "", App.hostMacID);
                        // For a key-only login, the original key is saved for this host when
                        // RememberKey is "1" and the auth type is not HostLogOff.
                        if (string.IsNullOrEmpty(App.hostOSUser) && string.IsNullOrEmpty(App.hostOSPass))
                        {
                            if (ini.Read("RememberKey", "Advanced Settings") == "1" && AuthType != ConnectionAuthentication.HostLogOff)
                            {
                                AddToHostDescriptionXML(App.decodedhostdesc, orginalHostKey);
                                if (App.strProductname == "RPC" || App.strProductname == "RD")
                                {
                                    UpdateHostKeyAtCodecJson(App.hostMacID, orginalHostKey);
                                }
                            }
                        }
                        else // For Win credentials Json Writing
                        {
                            // For an OS-credential login, the username and password are saved only
                            // when success came after the first pass, and only under the same
                            // RememberKey and auth-type conditions.
                            if (i != 0 && ini.Read("RememberKey", "Advanced Settings") == "1" && AuthType != ConnectionAuthentication.HostLogOff)
                            {
                                AddToHostDescriptionXML(App.decodedhostdesc, "", App.hostOSUser, App.hostOSPass);
                                if (App.strProductname == "RPC" || App.strProductname == "RD")
                                {
                                    PerformanceCodec.PerformanceCodecJson.Instance.UpdateJsonSettingWinAuth(App.hostMacID, App.hostOSUser, App.hostOSPass);
                                }
                            }
                        }
                        isContinue = true;
                        break;
                    }
                    else if (Status == blockedOutcome)
                    {
                        // A blocked reply on an earlier pass just moves to the next pass; on the
                        // last pass it clears the saved key, sends EXIT and terminates.
                        preserror = blockedOutcome;
                        if (i == (loopCount - 1))
                        {
                            if (AuthType != ConnectionAuthentication.HostLogOff)
                            {
                                AddToHostDescriptionXML(App.decodedhostdesc, "");
                                if (App.strProductname == "RPC" || App.strProductname == "RD")
                                {
                                    UpdateHostKeyAtCodecJson(App.hostMacID, "");
                                }
                            }
                            SendAuthExitCommand();
                            App.AuthFailed = true;
                            RPCFTLog.WriteLogFile("HostKey Mismatch");
                            // Personal Key Authentication
                            UpdateMultipleTransferLogsUI("Enter a valid personal key/Personal key provided is invalid");
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_InvalidPersonalKey, 0, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                                Application.Current.Shutdown();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            });
                            isContinue = false;
                        }
                    }
                    else if (Status == credMismatch)
                    {
                        // Flags the credentials as invalid in the INI, clears the saved key and
                        // credentials for this host, and counts the failure.
                        preserror = credMismatch;
                        RPCFTLog.WriteLogFile("OSCred mismatch");
                        ini.Write("FTOSCred Valid", "1", App.hostMacID);
                        if (AuthType != ConnectionAuthentication.HostLogOff)
                        {
                            AddToHostDescriptionXML(App.decodedhostdesc, "", "", "");
                            if (App.strProductname == "RPC" || App.strProductname == "RD")
                            {
                                UpdateHostKeyAtCodecJson(App.hostMacID, "");
                            }
                        }
                        SetRetryCount();
                        if (i == (loopCount - 1) && loopCount != 1)
                        {
                            RPCFTLog.WriteLogFile("OSCred Mismatch closing the application");
                            // Personal Key Authentication
                            UpdateMultipleTransferLogsUI("Enter a valid username or password/ Username or password is invalid");
                            string strMessage = GetRetryMessage();
                            // In send-to mode the popup's JSON file is deleted before the process
                            // is killed.
                            if (App.isSendTo && sendToPopup != null)
                            {
                                RPCFTLog.WriteLogFile("Force deleting JSON before exit.");
                                sendToPopup.DeleteJsonFile();
                            }
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, strMessage, 6, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                                Application.Current.Shutdown();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            });
                            return false;
                        }
                        else
                        {
                            // A throwaway auth type is passed, so the AuthType read at the start
                            // stays unchanged for the rest of the loop.
                            ConnectionAuthentication AuthType1 = ConnectionAuthentication.None;
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {
                                cancel = LuanchFTHostAuthentication("IUOPassword", ref AuthType1);
                            });
                            // this will trigger with Invalid Crededintial or password
                            if (!string.IsNullOrEmpty(App.hostOSUser) && !string.IsNullOrEmpty(App.hostOSPass))
                            {
                                App.AuthFailed = true;
                                SendAuthExitCommand();
                                if (!bReconnection)
                                {
                                    StartConnection(false);
                                }
                                else
                                {
                                    Thread t = new Thread(InitiateReconnectionAuthFailureForFT);
                                    t.SetApartmentState(ApartmentState.STA);
                                    t.Start();
                                }
                                return false;
                            }
                        }
                    }
                    else if (Status == hostVersionMismatch)
                    {
                        // Status 6 deletes any send-to JSON file, then shows the too-many-attempts
                        // text and terminates.
                        if (App.isSendTo && sendToPopup != null)
                        {
                            RPCFTLog.WriteLogFile("Force deleting JSON before exit.");
                            sendToPopup.DeleteJsonFile();
                        }
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_TooManyAttempts_FT, 1, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                            Application.Current.Shutdown();
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        });
                    }
                    else
                    {
                        // An unrecognised status is only logged; the loop moves on with cancel and
                        // preserror unchanged, so the same key is sent again.
                        RPCFTLog.WriteLogFile("Unknown acknowledgement for Personal Key autentication");
                    }
                }
                else
                {
                    // The cancellation branch tells the host to exit before ending the process.
                    App.AuthFailed = true;
                    RPCFTLog.WriteLogFile("User cancelled");
                    SendAuthExitCommand();
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                    {
                        Application.Current.Shutdown();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    });
                    isContinue = false;
                    break;
                }
            }
            return isContinue;
        }
        /// <summary>
        /// Picks the wording from the seconds that IsBlockTimeExpired reports: 120 or more shows
        /// whole minutes, 60 to 119 shows the singular minute text with no number, and anything
        /// lower, including 0 when no block is stored, shows seconds.
        /// </summary>
        public string GetRetryMessage()
        {
            int iTimeRemaining = 0;
            IsBlockTimeExpired(ref iTimeRemaining);
            if (iTimeRemaining >= 120)
            {
                // Integer division truncates; for example, 150 seconds shows as 2 minutes.
                int minutes = (int)(iTimeRemaining / 60);
                return (string.Format("{0} {1} {2}.\n{3}", Properties.strings.Text_TooManyAttempts_FT, minutes, Properties.strings.Text_Minutes, Properties.strings.Text_FTClosing));
            }
            else if (iTimeRemaining >= 60)
            {
                return (Properties.strings.Text_TooManyAttempts_FT + " " + Properties.strings.Text_Minute + ".\n" + Properties.strings.Text_FTClosing);
            }
            else
            {
                return (string.Format("{0} {1} {2}.\n{3}", Properties.strings.Text_TooManyAttempts_FT, iTimeRemaining, Properties.strings.String_Seconds, Properties.strings.Text_FTClosing));
            }
        }
        /// <summary>
        /// Sends the command byte followed by the framed text "EXIT" (length 4), telling the host
        /// to end the handshake.
        /// </summary>
        private void SendAuthExitCommand()
        {
            byte[] CommandBuffer = new byte[1];
            CommandBuffer[0] = 0xDE;
            SocketCommunication.GetInstance.Send(CommandBuffer, 1);
            string command = "EXIT";
            byte[] commandbuf = Encoding.UTF8.GetBytes(command);
            int nlength = commandbuf.Length;
            byte[] lengthbuffer = BitConverter.GetBytes(nlength);
            SocketCommunication.GetInstance.Send(lengthbuffer, 4);
            SocketCommunication.GetInstance.Send(commandbuf, nlength);
        }
        /// <summary>
        /// Returns true, meaning not blocked, when BlockTime or StartTime is missing, zero,
        /// negative or unparseable, or when the block has run out. Otherwise it returns false and
        /// sets iTimeRemaining to the stored BlockTime seconds.
        /// </summary>
        private bool IsBlockTimeExpired(ref int iTimeRemaining)
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string strBlockTimeS = ini.Read("BlockTime", App.hostMacID);
                string strStartTimeS = ini.Read("StartTime", App.hostMacID);
                iTimeRemaining = 0;
                if (string.IsNullOrEmpty(strBlockTimeS) || strBlockTimeS == "0" || string.IsNullOrEmpty(strStartTimeS))
                    return true;

                int iBlockTimeS;
                if (!int.TryParse(strBlockTimeS, out iBlockTimeS) || iBlockTimeS <= 0)
                    return true;

                DateTime parsedStart;
                // StartTime must be in the yyyyMMddHHmmss form that SetRetryCount writes; this
                // parse reads it as a universal time.
                if (!DateTime.TryParseExact(
                        strStartTimeS,
                        "yyyyMMddHHmmss",
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                        out parsedStart))
                {
                    return true;
                }

                // For example, a start of 10:00:00 with a BlockTime of 240 gives an end of
                // 10:04:00.
                DateTime blockEndTime = parsedStart.AddSeconds(iBlockTimeS);

                if (DateTime.Now >= blockEndTime)
                    return true;

                iTimeRemaining = iBlockTimeS;
                return false;

            }
            catch (System.Exception ex)
            {
                // Any exception is logged and treated as an expired block.
                RPCFTLog.WriteLogFile("CoreViewer Pipe Message : E @ IsBlockExpired : " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Adds one to the host's stored failure count and returns the new value. On every multiple
        /// of three it also writes a block of 120 seconds per completed set: 3 gives 120, 6 gives
        /// 240 and 9 gives 360.
        /// </summary>
        private int SetRetryCount()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string strFTRetryCnt = ini.Read("FTRetryCount", App.hostMacID);
            int iAttempts;
            if (string.IsNullOrEmpty(strFTRetryCnt) || !int.TryParse(strFTRetryCnt, out iAttempts))
            {
                iAttempts = 0;
            }
            iAttempts += 1;

            RPCFTLog.WriteLogFile(string.Format("Retry count = {0}", iAttempts));

            if (iAttempts % 3 == 0 && iAttempts > 0)
            {
                int iTimeToBlockS = 120 * (int)(iAttempts / 3);
                ini.Write("FTRetryCount", iAttempts.ToString(), App.hostMacID);
                ini.Write("BlockTime", iTimeToBlockS.ToString(), App.hostMacID);
                // Stamps the block start with the local time in the same format that
                // IsBlockTimeExpired parses.
                ini.Write("StartTime", DateTime.Now.ToString("yyyyMMddHHmmss"), App.hostMacID);
                RPCFTLog.WriteLogFile(string.Format("Retry count = {0} Time = {1}", iAttempts, DateTime.Now.ToString("yyyyMMddHHmmss")));
            }
            else
            {
                ini.Write("FTRetryCount", iAttempts.ToString(), App.hostMacID);
            }
            return iAttempts;
        }

        /// <summary>
        /// Reads the host's AuthType from the INI and parses it case-insensitively; an empty or
        /// unparseable value yields None.
        /// </summary>
        public ConnectionAuthentication GetConnectionAuthenticationType()
        {
            IniFile ini = new IniFile("RPCSettings.ini");

            string strType = ini.Read("AuthType", App.hostMacID);

            if (string.IsNullOrEmpty(strType))
            {
                RPCFTLog.WriteLogFile("Authtype key is missing or empty in INI file. Defaulting to None.");
                return ConnectionAuthentication.None;
            }

            ConnectionAuthentication type;
            if (Enum.TryParse<ConnectionAuthentication>(strType, true, out type))
            {
                return type;
            }

            RPCFTLog.WriteLogFile("Invalid authtype '" + strType + "' in INI file. Defaulting to None.");
            return ConnectionAuthentication.None;
        }


        /// <summary>
        /// Overwrites the caller's AuthType with the INI value; when that value is None, no dialog
        /// is shown. Every path that returns gives true; cancelling the dialog ends the process
        /// instead of returning.
        /// </summary>
        public bool LuanchFTHostAuthentication(string strErrorMsg, ref ConnectionAuthentication AuthType)
        {
            AuthType = GetConnectionAuthenticationType();
            IniFile ini = new IniFile("RPCSettings.ini");
            if (AuthType != ConnectionAuthentication.None)
            {
                FTHostAuthentication FaDialog = new FTHostAuthentication(AuthType, strErrorMsg);

                if (this == null)
                {
                    FaDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else if (App.isSendTo)
                {
                    // In send-to mode the dialog is owned by the first open SendToPopup, which may
                    // be null if none is open.
                    var windowpopup = Application.Current.Windows.OfType<SendToPopup>().FirstOrDefault();
                    FaDialog.Owner = windowpopup;
                }
                else if (this.WindowState == System.Windows.WindowState.Minimized)
                {
                    // When this window is owned and not in send-to mode, it is dimmed and made
                    // unclickable; the OK path restores it.
                    FaDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    FaDialog.Owner = this;
                    this.Opacity = 0.7;
                    this.IsHitTestVisible = false;
                }
                else
                {
                    FaDialog.Owner = this;
                    FaDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.7;
                    this.IsHitTestVisible = false;
                }
                FaDialog.ShowInTaskbar = false;
                FaDialog.txtHostAuthenticationTitle.Text = App.hostdesc;
                Dictionary<string, string> HostDescRemBool = new Dictionary<string, string>();
                // The remember-me state is looked up by host description: "1" ticks the box, any
                // other non-empty value unticks it, and a missing entry leaves the dialog's
                // default.
                ReadHostDescRMXML(out HostDescRemBool);
                string strRememberMeBool = string.Empty;
                if (HostDescRemBool.Count > 0)
                {
                    HostDescRemBool.TryGetValue(App.hostdesc, out strRememberMeBool);
                    if (!string.IsNullOrEmpty(strRememberMeBool))
                    {
                        if (strRememberMeBool == "1")
                        {
                            FaDialog.bIsRememberMeTicked = true;
                        }
                        else
                        {
                            FaDialog.bIsRememberMeTicked = false;
                        }
                    }
                }

                if (FaDialog.ShowDialog() == true)
                {
                    // These App fields are what HostKeyAuthentication sends on its next pass and
                    // tests to decide whether OS credentials were entered.
                    App.hostkey = FaDialog.HostAuthenticationCredentials.HostPersonalKeyEntered;
                    App.hostOSUser = FaDialog.HostAuthenticationCredentials.HostProfileUsernameEntered;
                    App.hostOSPass = FaDialog.HostAuthenticationCredentials.HostProfilePasswordEntered;
                    AuthType = FaDialog.AuthenticationType;


                    if (string.IsNullOrEmpty(App.hostkey))
                    {
                        App.hostkey = "0000"; // This is the default host key for host when password not enabled
                    }
                    this.Opacity = 1;
                    this.IsHitTestVisible = true;

                    // The remember-me choice is written to three places: the global RememberKey
                    // setting, the per-host XML entry and the codec JSON.
                    ini.Write("RememberKey", FaDialog.bIsRememberMeTicked == true ? "1" : "0", "Advanced Settings");
                    if (FaDialog.bIsRememberMeTicked)
                    {
                        AddToHostDescriptionRMXML(App.hostdesc, "1");
                    }
                    else
                    {
                        AddToHostDescriptionRMXML(App.hostdesc, "0");
                    }
                    PerformanceCodec.PerformanceCodecJson.Instance.UpdateJsonSettingRememberMe(App.hostMacID, FaDialog.bIsRememberMeTicked);
                    RPCFTLog.WriteLogFile(string.Format("Username = {0}", App.hostOSUser));
                }
                else
                {
                    // A cancelled dialog deletes any send-to JSON file and terminates the process.
                    if (App.isSendTo && sendToPopup != null)
                    {
                        RPCFTLog.WriteLogFile("Force deleting JSON before exit.");
                        sendToPopup.DeleteJsonFile();
                    }
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                    {
                        Application.Current.Shutdown();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    });

                }
            }
            return true;
        }

        /// <summary>
        /// Shows PromptForHostKey and returns the key entered, or an empty string with exit set to
        /// true when the dialog is dismissed; the window's opacity and hit testing are restored
        /// either way.
        /// </summary>
        public string EnterHostKey(string HostDesc, string error, ref bool exit)
        {
            exit = false;
            string strHostKey = string.Empty;
            PromptForHostKey phk = new PromptForHostKey(HostDesc, error, this);
            if (this == null)
            {
                phk.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                phk.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                phk.Owner = this;
                this.Opacity = 0.7;
                this.IsHitTestVisible = false;
            }
            else
            {
                phk.Owner = this;
                phk.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.Opacity = 0.7;
                this.IsHitTestVisible = false;
            }
            phk.ShowInTaskbar = false;
            if (phk.ShowDialog().Value)
            {
                strHostKey = phk.NewHostKey;
            }
            else
            {
                exit = true;
            }
            if (this != null)
            {
                this.Opacity = 1;
                this.IsHitTestVisible = true;
            }
            return strHostKey;
        }

        /// <summary>
        /// Blocks on a 4-byte status from the host: 0 allows the connection, and any other value
        /// denies it. On allow, the module's connecting grid is hidden, the transfer views are made
        /// fully opaque and IsAllowedUser is set, all synchronously on the dispatcher thread.
        /// </summary>
        public void commandforallowdeny()
        {
           
            byte[] Buffer = new byte[4];
            SocketCommunication.GetInstance.Receive(ref Buffer, 4);
            int Status = BitConverter.ToInt32(Buffer, 0);
            if (Status == 0)
            {

                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                {
                    if (App.ViewerModule == ModuleType.CommandLine)
                    {
                        CmdConnectingGrid.Visibility = Visibility.Hidden;
                    }
                    else if (App.ViewerModule == ModuleType.FileTransfer) {
                        ConnectingGrid.Visibility = Visibility.Hidden;
                    }
                    NormalFT.Opacity = 1;
                    FTGrid.Opacity = 1;
                    IsAllowedUser = true;
                });

            }
            else
            {
                RPCFTLog.WriteLogFile("Deny");
                IsAllowedUser = false;

            }
        }

        /// <summary>
        /// Rebuilds the current viewer's list of host entries from HostDescriptions.xml, with the
        /// entry for HostDes replaced or added, and hands it to WriteHostDescriptionsXML. An empty
        /// Password gives "host|", which clears the stored key for that host. For the RemoteDesktop
        /// product type, the MAC ID is used as the host name.
        /// </summary>
        public void AddToHostDescriptionXML(string HostDes, string Password)
        {
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                HostDes = App.hostMacID;
            string strHostMacId = HostDes;
            // The lock serializes this read-modify-write of the XML file.
            lock (_lockXMLObject)
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                List<String> strHostDescPKXML = new List<String>();
                try
                {
                    XmlDocument xdoc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        xdoc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList xNodeList = xdoc.SelectNodes("/" + ProductInfo.Name);
                        XmlNode AccountNameNode = xNodeList[0];
                        string adder = App.ViewerEmailAddress;
                        // The account node's name is the viewer's email in Base64, passed through
                        // XmlConvert.EncodeName because Base64 can contain '+', '/' and '=', which
                        // are not legal in element names.
                        string base64adder = Convert.ToBase64String(Encoding.UTF8.GetBytes(adder));
                        base64adder = XmlConvert.EncodeName(base64adder);
                        XmlNode EmailNode = AccountNameNode.SelectSingleNode((base64adder));
                        bool strvalueofhostdesc = false;

                        if (EmailNode != null)
                        {
                            if (EmailNode.HasChildNodes)
                            {
                                foreach (XmlNode xRemoteAPI in EmailNode.ChildNodes)
                                {
                                    // Nodes with fewer than two attributes are left out of the
                                    // rebuilt list.
                                    if (xRemoteAPI.Attributes.Count >= 2)
                                    {
                                        string hostnamevalyepluskeyvalue = string.Empty;
                                        if (HostDes == xRemoteAPI.Attributes.GetNamedItem("Hostname").Value.Trim())
                                        {
                                            if (!string.IsNullOrEmpty(Password))
                                            {
                                                // A non-empty key is converted with
                                                // ConvertToBase64ForPK, then passed to
                                                // AesHostKeyEncrypt, before it is stored as
                                                // "host|value".
                                                string Password64 = ConvertToBase64ForPK(Password);
                                                string WinPrivatekey = RPCRegitryAPIs.AesHostKeyEncrypt(Password64);
                                                hostnamevalyepluskeyvalue = HostDes.Trim() + "|" + WinPrivatekey;
                                            }
                                            else
                                            {
                                                string WinPrivatekey = string.Empty;
                                                hostnamevalyepluskeyvalue = HostDes.Trim() + "|" + WinPrivatekey;
                                            }
                                            strvalueofhostdesc = true;
                                        }
                                        else if (xRemoteAPI.Attributes.Count == 3 && xRemoteAPI.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(xRemoteAPI.Attributes.GetNamedItem("Hostkey").Value.Trim()))//hostkey
                                        {
                                            hostnamevalyepluskeyvalue = xRemoteAPI.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + xRemoteAPI.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                        }
                                        else if (xRemoteAPI.Attributes.Count > 3)//winueser/winpass
                                        {
                                            if (!string.IsNullOrEmpty(xRemoteAPI.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(xRemoteAPI.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                            {
                                                hostnamevalyepluskeyvalue = xRemoteAPI.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + xRemoteAPI.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + xRemoteAPI.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(hostnamevalyepluskeyvalue))
                                        {
                                            strHostDescPKXML.Add(hostnamevalyepluskeyvalue);
                                        }
                                    }
                                }
                            }
                        }
                        
                        // If the host had no existing entry, a new one is added with the same
                        // encoding rules.
                        if (!strvalueofhostdesc)
                        {
                            if (!string.IsNullOrEmpty(Password))
                            {
                                string Password64 = ConvertToBase64ForPK(Password);
                                string WinPrivatekey = RPCRegitryAPIs.AesHostKeyEncrypt(Password64);
                                strHostDescPKXML.Add(HostDes.Trim() + "|" + WinPrivatekey);
                            }
                            else
                            {
                                string WinPrivatekey = string.Empty;
                                strHostDescPKXML.Add(HostDes.Trim() + "|" + WinPrivatekey);
                            }
                        }
                    }
                    else
                    {
                        // With no XML file yet, the list holds only this host's entry.
                        if (!string.IsNullOrEmpty(Password))
                        {
                            string Password64 = ConvertToBase64ForPK(Password);
                            string WinPrivatekey = RPCRegitryAPIs.AesHostKeyEncrypt(Password64);
                            strHostDescPKXML.Add(HostDes.Trim() + "|" + WinPrivatekey);
                        }
                        else
                        {
                            string WinPrivatekey = string.Empty;
                            strHostDescPKXML.Add(HostDes.Trim() + "|" + WinPrivatekey);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading is logged, and the write below still runs with
                    // whatever entries were collected.
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 1:  " + ex.Message.ToString() + " ]");
                }
                try
                {
                    // "modifyUser" is passed with strHostMacId, which is HostDes after any
                    // RemoteDesktop substitution above.
                    WriteHostDescriptionsXML(strHostDescPKXML, "modifyUser", strHostMacId);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 2:  " + ex.Message.ToString() + " ]");
                }
            }
        }
    }

}
