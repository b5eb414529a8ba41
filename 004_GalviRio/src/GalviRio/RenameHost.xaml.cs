/*
 * Dialog that renames a host: it checks the typed name, sends the rename on a background thread,
 * then closes the dialog or shows the error. Each keystroke runs a light check that only restyles
 * the OK button and the error text. OK runs a fuller check and starts RenameHostOperation on an
 * STA thread, which renames either this machine or a remote host. The dialog shares state across
 * threads through the host item, NewHostname and HostVersion, so the constructor taking a host
 * item must run before any other handler. Results go back to the UI thread through the dispatcher,
 * where CloseShowDialog or ShowErrorMsg clears the wait cursor that the OK handler set.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    public partial class RenameHost : Window
    {
        /// <summary>
        /// Trimmed text of the name box, refreshed on every text change and again on OK; the
        /// background rename reads it after validation.
        /// </summary>
        public string NewHostname = string.Empty;

        /// <summary>
        /// Name the host had when the dialog opened; RenameSelfMachine passes it to the email alert
        /// and the log.
        /// </summary>
        public string OldHostname = string.Empty;

        /// <summary>
        /// Host being renamed; its MachineID, HostOS, UserName and ShowSelfComputer decide how the
        /// rename is sent and checked.
        /// </summary>
        private RemoteHostModel RenameComputerHostItem;

        /// <summary>
        /// Copy of the host item's iHostVersion; GetBroadcastMsgForRenameMachine compares it with a
        /// threshold to decide Base64 encoding.
        /// </summary>
        private int HostVersion;

        /// <summary>
        /// Pre-fills the name box with the current host name and puts the caret at its end. Any
        /// exception is only logged, so the dialog can still open with some fields unset.
        /// </summary>
        public RenameHost(RemoteHostModel hostItem)
        {
            try
            {
                // ProcessRenderMode is process-wide in WPF, so this switches every window in the
                // process to software rendering, not just this dialog.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

                InitializeComponent();

                RenameComputerHostItem = hostItem;

                OldHostname = RenameComputerHostItem.HostName;

                txtHostName.Text = RenameComputerHostItem.HostName;
                txtHostName.CaretIndex = RenameComputerHostItem.HostName.Length;
               
                HostVersion = RenameComputerHostItem.iHostVersion;                
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ RenameHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Leaves the host item null and both names empty, so a rename started from this instance
        /// has no host data.
        /// </summary>
        public RenameHost()
        {
        }

        /// <summary>
        /// Selecting all the pre-filled text lets typing replace the old name at once.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtHostName.Focus();
            this.txtHostName.SelectAll();
        }

        #region EventHandlers

        /// <summary>
        /// Runs on every edit. The OK button is only restyled, never disabled here, so a click
        /// still goes through the full ValidateNewHostName check.
        /// </summary>
        private void HostName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                NewHostname = txtHostName.Text.Trim();
                string errorMsg = string.Empty;

                // HostName Validations - on textchange
                if (ValidatehostNameOnTextChanged(ref errorMsg))
                {
                    // A valid name gets the normal OK style and no error line.
                    btnHostOK.Style = (Style)Application.Current.Resources["PopupWindowOKButtonStyle"];
                    txtHostNameError.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnHostOK.Style = (Style)Application.Current.Resources["PopupWindowOKDisableButtonStyle"];
                    txtHostNameError.Text = errorMsg;
                    // An empty box yields an empty message, so the error line stays hidden while
                    // the OK button looks disabled.
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        txtHostNameError.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        txtHostNameError.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ HostName_TextChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Validates and, on success, locks both buttons and shows a wait cursor until the
        /// background rename reports back through CloseShowDialog or ShowErrorMsg.
        /// </summary>
        private void btnHostOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string errorMsg = string.Empty;
                bool isFocus = false;

                // Read again here because the text may have changed since the last TextChanged
                // event.
                NewHostname = txtHostName.Text.Trim();

                // HostName Validations -  OK button click
                if (ValidateNewHostName(ref errorMsg, ref isFocus))
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    btnHostOK.IsEnabled = false;
                    btnHostCancel.IsEnabled = false;

                    // The rename runs off the UI thread so the window stays responsive while the
                    // service or suite is contacted; every UI update from that thread goes through
                    // the dispatcher.
                    Thread ptRename = new Thread(() =>
                    {
                        RenameHostOperation();
                    });
                    ptRename.SetApartmentState(ApartmentState.STA);
                    ptRename.Start();                  
                }
                else
                {
                    // When errorMsg is empty, ShowErrorMsg changes nothing, so a failed check with
                    // no message leaves the dialog as it was.
                    ShowErrorMsg(errorMsg, isFocus);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ HostButtonOK_Click : " + ex.ToString());
            }
        }

        private void btnHostClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ HostClose_Click : " + ex.ToString());
            }
        }

        
        /// <summary>
        /// Host window drag move
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging is enabled only when the product name equals that exact string and the main
            // window is hidden.
            if (RemotePCMainUI.GetInstance.GetProductName() == "RemotePC Host" && !RemotePCMainUI.GetInstance.IsVisible)
            {
                try
                {
                    // DragMove throws if the left button is no longer down, so the empty catch
                    // ignores that case.
                    this.DragMove();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
       
        #region validateNewMachineName
        /// <summary>
        /// this method used to validate hostnmae on textchange event
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private bool ValidatehostNameOnTextChanged(ref string errorMsg)
        {
            // A non-empty name is checked only by the shared computer-name rules, not for
            // duplicates, so typing stays cheap.
            try
            {
                if (!string.IsNullOrEmpty(NewHostname))
                {
                    return RemotePCMainUI.GetInstance.ValidateConfigureComputerName(NewHostname, ref errorMsg);
                }
                else
                {
                    // Clearing the message makes an empty box disable OK without showing an error.
                    errorMsg = string.Empty;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ ValidatehostNameOnTextChanged : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// this method used to validate hostname on OK button click
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <param name="isFocus"></param>
        /// <returns></returns>
        private bool ValidateNewHostName(ref string errorMsg, ref bool isFocus)
        {
            // Order of checks: empty name, then the shared name rules, then a duplicate search in
            // the host list. Each failure sets errorMsg, and isFocus tells ShowErrorMsg to put
            // focus back in the name box.
            try
            {
                if (string.IsNullOrEmpty(NewHostname))
                {
                    errorMsg = GalviRio.Properties.strings.String_ComputerNameCannotBlank;
                    isFocus = true;
                    return false;
                }
                else
                {
                    // On failure, errorMsg keeps whatever message ValidateConfigureComputerName
                    // wrote.
                    if (RemotePCMainUI.GetInstance.ValidateConfigureComputerName(NewHostname, ref errorMsg))
                    {
                        // Runs only after the name passes the shared rules, so the list search
                        // never sees a name those rules reject.
                        if (IsCurrentMachineExistsInList())
                        {
                            errorMsg = GalviRio.Properties.strings.String_ComputerNameExists;
                            isFocus = true;
                            return false;
                        }

                        int sSpecialCharNameChangeHostVersion = 0;
                        UnicodeConversionUtility.GetInstance.IsSpecialCharacter(NewHostname);
                        if (sSpecialCharNameChangeHostVersion != 0 && HostVersion > 0)
                        {
                            int HostOS = RenameComputerHostItem.HostOS;
                            if (HostOS == 1)
                            {
                                if (HostVersion < 7649)
                                {
                                    errorMsg = GalviRio.Properties.strings.String_LatestVersion;
                                    return false;
                                }
                            }
                            else if (HostOS == 2)
                            {
                                if (HostVersion < 7634)
                                {
                                    errorMsg = GalviRio.Properties.strings.String_LatestVersion;
                                    return false;
                                }
                            }
                            else if (HostOS == 6)
                            {
                                if (HostVersion < 420)
                                {
                                    errorMsg = GalviRio.Properties.strings.String_LatestVersion;
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        isFocus = true;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ ValidateNewHostName : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// this method used to check whether rename hostname exists in list
        /// </summary>
        /// <returns></returns>
        private bool IsCurrentMachineExistsInList()
        {
            // Matches names after trimming and lowercasing, so "PC1 " and "pc1" count as the same.
            // Example: renaming host A from "Office-PC" to "office-pc" finds A itself with a
            // differently cased name, so the rename is allowed. Typing "Office-PC" unchanged finds
            // A with an exact match and is reported as existing. Any match on another MachineID
            // also counts as existing.
            bool isAlreadyExists = false;            
            // If CompleteHostList is null, the null-conditional leaves selectedHosts null and the
            // name counts as free.
            RemoteHostModel selectedHosts = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.HostName.Trim().ToLower() == NewHostname.Trim().ToLower());

            if (selectedHosts != null)
            {
                // Same MachineID means the match is the host being renamed, so only an exact
                // repeat of its current name is a conflict.
                if (selectedHosts.MachineID == RenameComputerHostItem.MachineID) //Rename Case
                {
                    if (selectedHosts.HostName == NewHostname.Trim()) //Old and New hostname both are same
                    {
                        isAlreadyExists = true;
                    }
                    else
                    {
                        isAlreadyExists = false;
                    }
                }
                else
                {
                    isAlreadyExists = true;
                }
            }
            return isAlreadyExists;
        }
        #endregion

        #region HostInfoScript Updation and Broadcast Operation

        /// <summary>
        /// this method used to rename host computer name
        /// </summary>
        private void RenameHostOperation()
        {
            // Runs on the background thread started by btnHostOK_Click. Any UI access from here
            // must go through the dispatcher, as both result branches below do.
            try
            {
                string errorMsg = string.Empty;

                bool isRenamed = false;

                // A ShowSelfComputer value of 0 picks the local rename path; any other value sends
                // a rename message to the remote host.
                if (RenameComputerHostItem.ShowSelfComputer == 0)
                {
                    Log.WriteLogFile("RenameHost : Self Machine Rename : " + RenameComputerHostItem.HostName);
                    isRenamed = RenameSelfMachine(NewHostname.Trim(), ref errorMsg);
                }
                else
                {
                    Log.WriteLogFile("RenameHost : Host Rename : " + RenameComputerHostItem.HostName);
                    isRenamed = SendBroadCastMessageForRename(ref errorMsg);
                }


                if (isRenamed)
                {
                    // Application.Current can be null during shutdown; the null-conditional then
                    // skips closing instead of throwing on this thread.
                    Application.Current?.Dispatcher.Invoke(new Action(() => { this.CloseShowDialog(); }));
                }
                else
                {
                    // Falls back to the generic retry message so that ShowErrorMsg, which ignores
                    // empty text, still re-enables the buttons and clears the wait cursor.
                    Application.Current?.Dispatcher.Invoke(new Action(() => { this.ShowErrorMsg(string.IsNullOrEmpty(errorMsg) ? GalviRio.Properties.strings.String_UnableRenameTry : errorMsg, true); }));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ RenameHostOperation : " + ex.ToString());
            }
        }
        
        /// <summary>
        /// this method used to rename self machine name
        /// </summary>
        /// <param name="newNameOfHost"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public bool RenameSelfMachine(string newNameOfHost, ref string errorMsg)
        {
            // Rewrites the local host info first. Only on success does it build the update
            // message, restart the service, notify it, send the email alert, update the other
            // registration and log analytics. A failed update leaves the service untouched and
            // sets a specific or generic error.
            try
            {               
                UpdateHostScriptInfoError hostScriptInfoError = UpdateHostScriptInfoError.None;
                // Two-step lookup: the user name is read from the DesktopIconClick section, then
                // HostAT is read from the section named by that user.
                string sHostFileKey = ConfigurationIniFile.GetInstance.Read("HostAT", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                if (RemotePCMainUI.GetInstance.UpdateHostInfoScript(true, sHostFileKey, newNameOfHost, ref hostScriptInfoError))
                {                  
                    // Built after the info update because the message reads the new name back from
                    // the Host Description setting.
                    string msg = GetBroadcastMsgForRenameSelfMachine();
                    RestartServiceAfterRename();                    
                    EventsToService.GetInstance.NotifyRenameHostUpdateToService(msg);
                    // The name reported to the alert and the log is the stored Host Description,
                    // not newNameOfHost itself.
                    string newHostDescription = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                    CommonMethods.GetInstance.RenameComputerEmailAlert(OldHostname, newHostDescription);
                    RemotePCMainUI.GetInstance.UpdateRemotePCHostNameToBriveDor360(false);
                    Log.WriteLogFile("RenameHost : Self Machine Rename Done from : " + OldHostname +", to : "+ newHostDescription);
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, RenameComputerHostItem, "0", "1", "Success", "", "", "");
                    return true;
                }
                else
                {
                    // A missing host description is treated as the name being taken; every other
                    // failure gets the generic retry text.
                    if (hostScriptInfoError == UpdateHostScriptInfoError.HostDescriptionnotavailable)
                    {
                        errorMsg = GalviRio.Properties.strings.String_ComputerAlreadyExists;
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, RenameComputerHostItem, "0", "0", errorMsg, "", "", "");
                    }
                    else
                    {
                        errorMsg = GalviRio.Properties.strings.String_UnableRenameTry;
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, RenameComputerHostItem, "0", "0", errorMsg, "", "", "");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RenameSelfMachine : " + ex.ToString());
            }
            // Reached on a failed update or an exception; after an exception errorMsg is
            // unchanged, so the caller falls back to the generic message.
            return false;
        }
       
        /// <summary>
        /// this method used to send broadcast message to service and suite for rename
        /// </summary>
        /// <param name="serror"></param>
        /// <returns></returns>
        private bool SendBroadCastMessageForRename(ref string serror)
        {
            // An empty message, which GetBroadcastMsgForRenameMachine returns after an exception,
            // counts as failure, and nothing is sent.
            try
            {
                string strMsg = GetBroadcastMsgForRenameMachine();
                if (!string.IsNullOrEmpty(strMsg))
                {
                    // The service carries the message only when the suite websocket is off, this
                    // machine is configured and the target HostOS is 1. Every other case is
                    // broadcast through the main UI.
                    if (!RemotePCMainUI.GetInstance.IsEnableSuiteWebsocket && RemotePCMainUI.GetInstance.IsMachineConfigured() && RenameComputerHostItem.HostOS == 1)
                    {
                        EventsToService.GetInstance.NotifyRenameHostUpdateToService(strMsg);
                        Log.WriteLogFile("RenameHost : Host Rename Brodcast Message Sent to Service : " + RenameComputerHostItem.HostName);
                    }
                    else
                    {
                        RemotePCMainUI.GetInstance.SendBroadCastMessage(strMsg, false);
                        Log.WriteLogFile("RenameHost : Host Rename Brodcast Message Sent from Suite : " + RenameComputerHostItem.HostName);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ SendBroadCastMessageForRename : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// this method used to get broadcast message formate for rename host
        /// </summary>    
        /// <returns></returns>
        private string GetBroadcastMsgForRenameMachine()
        {
            // Builds a MESSAGE_TO envelope aimed at the target machine and user, whose details
            // carry the old name, the new name, the viewer port and public IP, and flag5.
            string strBroadcastMsg = string.Empty;
            try
            {
                string strUsername = string.Empty;
                string strViewPort = string.Empty;

                strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // The viewer port is read from the section named by the current user, under the AT
                // key.
                strViewPort = ConfigurationIniFile.GetInstance.Read(strUsername, "AT");
                string strRefreshScreen = "0";
                string existedHostDescription = RenameComputerHostItem.HostName;
                string newHostDescription = NewHostname;               
                string strPublicIP = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");

                // Only hosts with HostOS 1 and a version below 7663 get encoding. Each name that
                // ConvertToBase64 flags as containing special characters is replaced by its Base64
                // form, and flag5 becomes "1" only when the new name was encoded. Example:
                // HostVersion 7600 with a flagged new name sends the Base64 new name and flag5
                // "1".
                if (RenameComputerHostItem.HostOS == 1 && HostVersion < 7663)
                {
                    bool isExistingHostSpecialChar = false;
                    bool isNewHostSpecialChar = false;
                    var existingHostname = ExtensionClass.ConvertToBase64(RenameComputerHostItem.HostName, ref isExistingHostSpecialChar);
                    var newHostname = ExtensionClass.ConvertToBase64(NewHostname, ref isNewHostSpecialChar);
                    if (isExistingHostSpecialChar)
                    {
                        existedHostDescription = existingHostname;
                    }
                    if (isNewHostSpecialChar)
                    {
                        newHostDescription = newHostname;
                        strRefreshScreen = "1";
                    }
                }


                // The JSON is built by string concatenation; only the user name is escaped, so a
                // quote or backslash in a name or port changes the message structure.
                strBroadcastMsg = "{\"message_type\":\"MESSAGE_TO\"" +
                        ",\"to_machine_id\":\"" + RenameComputerHostItem.MachineID + "\"" +
                        ",\"to_username\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(RenameComputerHostItem.UserName) + "\"" +
                        ",message_details:{" +
                            "\"type\":\"updatename\"" +
                            ",\"hostdesc\":\"" + existedHostDescription + "\"" +
                            ",\"newname\":\"" + newHostDescription + "\"" +
                            ",\"viewer_pt\":\"" + strViewPort + "\"" +
                            ",\"viewer_ip\":\"" + strPublicIP + "\"" +
                            ",\"flag5\":\"" + strRefreshScreen + "\"" +
                        "}" +
                    "}";
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ GetBroadcastMsgForRenameMachine : " + ex.ToString());
            }
            return strBroadcastMsg;
        }

        /// <summary>
        /// this method used to get broadcast message formate for rename self host
        /// </summary>   
        /// <returns></returns>
        private string GetBroadcastMsgForRenameSelfMachine()
        {
            // Serializes a HOST_DETAILS_UPDATE object whose host_name is the stored Host
            // Description and whose flag5 is "0"; returns an empty string after an exception.
            string strmessagebody = string.Empty;
            try
            {
                RenameSelfHostBrodcastMsg strbrodcastdetailsmsg = new RenameSelfHostBrodcastMsg();
                RenameSelfHostDetails strbrodcastdetails = new RenameSelfHostDetails();

                strbrodcastdetailsmsg.message_type = "HOST_DETAILS_UPDATE";
                strbrodcastdetails.host_name = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");                
                strbrodcastdetails.flag5 = "0";
                strbrodcastdetailsmsg.details = strbrodcastdetails;

                strmessagebody = JsonConvert.SerializeObject(strbrodcastdetailsmsg);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ GetBroadcastMsgForRenameSelfMachine : " + ex.ToString());
            }
            return strmessagebody;
        }

        /// <summary>
        /// this method used to restart the service - after rename
        /// </summary>
        private void RestartServiceAfterRename()
        {
            // Reads ServiceType and ServiceStarted from General Settings, writes intermediate
            // values, then the final ones, and notifies the service. Traced: type 3 started 1 goes
            // to 1 then back to 3; type 2 started 1 goes to 0/0 then back to 2/1; any other
            // started value ends as type 2, started 1.
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "3" && ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "1", "General Settings");
                }
                else if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "2" && ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                    Log.WriteLogFile("+++ RSAR 0/0 - Removed sleep here");
                    Log.WriteLogFile("@@@@@@ Stopping Service ReStartServiceAfterRename");
                }

                // Decides the final values from whatever the first block left, so a branch taken
                // above changes which case applies here.
                if (ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "1")
                    {
                        ConfigurationIniFile.GetInstance.Write("ServiceType", "3", "General Settings");
                    }
                    else
                    {
                        ConfigurationIniFile.GetInstance.Write("ServiceType", "2", "General Settings");
                        ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                    }
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "2", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                }
                // Sent after the settings are written, so the service sees the final ServiceType
                // and ServiceStarted values.
                EventsToService.GetInstance.NotifyServiceRestartToService();
                Log.WriteLogFile("+++ RSAR setting service startevent 1/2");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ ReStartServiceAfterRename : " + ex.ToString());
            }
        }

        #endregion

        #region Close/Open Dialog

        /// <summary>
        /// this method used to close the dialogbox
        /// </summary>
        private void CloseShowDialog()
        {
            // Clearing the process-wide wait cursor must happen before closing, or the override
            // would outlive the dialog.
            try
            {
                Mouse.OverrideCursor = null;
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ CloseShowDialog : " + ex.ToString());
            }
        }

        /// <summary>
        /// this method used to show the error message for hostname
        /// </summary>
        /// <param name="errorMsg"></param>
        private void ShowErrorMsg(string errorMsg, bool isFocus)
        {
            // Undoes the OK handler's lock-out (wait cursor, disabled buttons) and shows the
            // message. An empty message skips all of this, so callers pass non-empty text when
            // they need the dialog re-enabled.
            try
            {
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    Mouse.OverrideCursor = null;
                    txtHostNameError.Visibility = Visibility.Visible;
                    txtHostNameError.Text = errorMsg;
                    btnHostOK.IsEnabled = true;
                    btnHostCancel.IsEnabled = true;
                    if (isFocus)
                    {
                        this.txtHostName.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ ShowErrorMsg : " + ex.ToString());
            }
        }
        #endregion
    }
}
