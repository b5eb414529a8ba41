/*
 * Lets the user rename a host. It prefills the current name, checks each edit against the main
 * UI's shared naming rule, and on confirmation runs the rename on a separate STA thread. For the
 * local machine (ShowSelfComputer == 0) it rewrites the host config, resets service flags in the
 * INI file, notifies the service, sends an email alert, updates the server and records analytics.
 * For any other host it builds a JSON message addressed to that host's machine ID and sends it
 * through either the service or the main UI. NewHostname is the shared state: the text handler and
 * the OK click both set it, and validation and message building read it. Results return to the UI
 * thread through the dispatcher, which either closes the window or shows the error.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Threading;
using GalviRio.Properties;
using Microsoft.Win32;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RenameHost.xaml
    /// </summary>
    /// 
    public partial class RenameHost : Window
    {

        /// <summary>
        /// Trimmed textbox text, refreshed on every edit and again on OK. The worker thread reads
        /// it, so it must hold its final value before the thread starts.
        /// </summary>
        public string NewHostname = string.Empty;
        /// <summary>
        /// Name captured at construction. After a local rename it serves as the "from" name in the
        /// email alert and the log.
        /// </summary>
        public string OldHostname = string.Empty;
        /// <summary>
        /// Host being renamed. It supplies the machine ID, user name, OS code, self flag and
        /// current name used by every later step.
        /// </summary>
        private RemoteHostModel RenameComputerHostItem;
        /// <summary>
        /// Copied from iHostVersion. Together with HostOS == 1, a value below 7663 turns on Base64
        /// encoding of names in the remote rename message.
        /// </summary>
        private int HostVersion;

        #region Constructor
        /// <summary>
        /// Any exception, such as a null hostItem, is only logged. The window still exists, and the
        /// fields not yet reached keep their defaults.
        /// </summary>
        public RenameHost(RemoteHostModel hostItem)
        {
            try
            {
                // ProcessRenderMode is a static property, so this switches rendering for the whole
                // process, not only this window.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                this.InitializeComponent();

                RenameComputerHostItem = hostItem;
                
                OldHostname = RenameComputerHostItem.HostName;
                txtHostName.Text = RenameComputerHostItem.HostName;
                // Puts the caret after the prefilled name. Window_Loaded later selects all the
                // text, so the first keystroke replaces it.
                txtHostName.CaretIndex = RenameComputerHostItem.HostName.Length;
                HostVersion = RenameComputerHostItem.iHostVersion;
            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ RenameHost : "+ex.ToString());
            }
        }

        /// <summary>
        /// Skips InitializeComponent, so the named controls are not created, and
        /// RenameComputerHostItem is left null.
        /// </summary>
        public RenameHost()
        {
        }
        #endregion

        #region TextboxChangedEvents
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtHostName.Focus();
            txtHostName.SelectAll();
        }
        /// <summary>
        /// Runs on every edit. It switches the OK button between the enabled and disabled styles
        /// but never sets IsEnabled, so the button stays clickable and btnHostOK_Click repeats the
        /// full validation.
        /// </summary>
        private void HostName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                NewHostname = txtHostName.Text.Trim();
                string errorMsg = string.Empty;
                bool bressult = ValidatehostNameOnTextChanged(ref errorMsg);
                if (bressult)
                {
                    btnHostOK.Style = System.Windows.Application.Current.Resources["PopupWindowOKButtonStyle"] as Style;
                    txtHostNameError.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnHostOK.Style = System.Windows.Application.Current.Resources["PopupWindowOKDisableButtonStyle"] as Style;
                    txtHostNameError.Text = errorMsg;
                    // A blank box yields an empty message, so the error line is hidden rather than
                    // shown empty, while OK still gets the disabled style.
                    if (!string.IsNullOrEmpty(errorMsg))
                        txtHostNameError.Visibility = Visibility.Visible;
                    else
                        txtHostNameError.Visibility = Visibility.Collapsed;
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ HostName_TextChanged : " + ex.ToString());
            }
        }

        #endregion

        #region ButtonClickEvents
        /// <summary>
        /// Full validation runs first, including the duplicate check that the live check skips.
        /// Only on success is the wait cursor set and are both buttons disabled before the work
        /// moves off the UI thread.
        /// </summary>
        private void btnHostOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string error_Msg = string.Empty;
                bool bisFocus = false;
                NewHostname = txtHostName.Text.Trim();
                if (ValidateNewHostName(ref error_Msg,ref bisFocus))
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    btnHostOK.IsEnabled = false;
                    btnHostCancel.IsEnabled = false;

                    // The rename does blocking config, service and network work here, so the
                    // dialog stays responsive. RenameHostOperation brings its outcome back through
                    // Dispatcher.Invoke.
                    var t = new Thread(() =>
                    {
                        RenameHostOperation();
                    });

                    // SetApartmentState must be called before Start, or it throws.
                    t.SetApartmentState(System.Threading.ApartmentState.STA);
                    t.Start();
                }
                else
                {
                    // The buttons were not disabled on this path. ShowErrorMsg re-enables them
                    // anyway and focuses the textbox when bisFocus is true.
                    ShowErrorMsg(error_Msg,bisFocus);
                }
            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ HostButtonOK_Click : " + ex.ToString());
            }
        }

        private void btnHostClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ HostClose_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Dragging is allowed only when the product name matches this value and the main UI is
        /// hidden. DragMove throws when the left button is no longer pressed, and that exception is
        /// swallowed.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //To Move the Window Position using mouse
            if (RemotePCMainUI.GetInstance.GetProductName() == "RemotePC Host" && RemotePCMainUI.GetInstance.IsVisible == false)
            {
                try
                {
                    DragMove();
                }
                catch (Exception) { }
            }
        }


        #endregion

        #region Validate Methods
        /// <summary>
        /// An empty name returns false with an empty message, so the text handler hides the error.
        /// Any other name goes to the shared validator, which fills errorMsg. An exception returns
        /// false.
        /// </summary>
        private bool ValidatehostNameOnTextChanged(ref string errorMsg)
        {
            bool bResult = false;
            try
            {
                if (!string.IsNullOrEmpty(NewHostname))
                {
                    bResult = RemotePCMainUI.GetInstance.ValidateConfigureComputerName(NewHostname, ref errorMsg);
                }
                else
                {
                    errorMsg = string.Empty;
                    bResult = false;
                }
            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ ValidatehostNameOnTextChanged : " + ex.ToString());
            }
            return bResult;
        }

        /// <summary>
        /// Checks run in order: blank name, shared naming rule, then collision with the host list.
        /// Each failure sets isFocus and returns false. When the naming rule fails, errorMsg keeps
        /// whatever ValidateConfigureComputerName wrote.
        /// </summary>
        private bool ValidateNewHostName(ref string errorMsg,ref bool isFocus)
        {
            try
            {
                if (string.IsNullOrEmpty(NewHostname))
                {
                    errorMsg = strings.String_ComputerNameCannotBlank;
                    isFocus = true;
                    return false;
                }

                bool result = RemotePCMainUI.GetInstance.ValidateConfigureComputerName(NewHostname, ref errorMsg);
                if (result)
                {
                    bool bExists = IsCurrentMachineExistsInList();
                    if (bExists)
                    {
                        errorMsg = strings.String_ComputerNameExists;
                        isFocus = true;
                        return false;
                    }
                    else
                    {                        
                        UnicodeConversionUtility.GetInstance.IsSpecialCharacter(NewHostname);
                    }
                }
                else
                {
                    isFocus = true;
                    return false;
                }

            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ ValidateNewHostName : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Matches trimmed, lower-cased names across CompleteHostList. A match on another machine
        /// ID is a collision. A match on this same host counts only if the name is unchanged,
        /// including its case. Example: "Office-PC" renamed to "office-pc" matches its own entry,
        /// but "Office-PC" != "office-pc", so the change is allowed. Submitting "Office-PC"
        /// unchanged returns true.
        /// </summary>
        private bool IsCurrentMachineExistsInList()
        {
            bool bExists = false;
            // If CompleteHostList is null, the ?. operator yields null, which counts as no
            // collision.
            var tempHost = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault((x) => { return x.HostName.Trim().ToLower() == NewHostname.Trim().ToLower(); });
            if (tempHost != null)
            {
                if (tempHost.MachineID == RenameComputerHostItem.MachineID)
                {
                    if (tempHost.HostName == NewHostname.Trim())
                    {
                        bExists = true;
                    }
                }
                else
                {
                    bExists = true;
                }
            }
            return bExists;
        }
        #endregion
        
        #region Rename Host Operation

        /// <summary>
        /// Runs on the worker thread. Dispatcher.Invoke blocks it until the UI has closed the
        /// window or shown the error. If Application.Current is null, nothing on screen changes.
        /// </summary>
        private void RenameHostOperation()
        {
            try
            {
                string errorMsg = string.Empty; 
                bool bResult = false;
                // A value of 0 marks the machine this program runs on. Every other value is
                // treated as a remote host.
                if (RenameComputerHostItem.ShowSelfComputer == 0)
                {
                    Log.WriteLogFile("RenameHost : Self Machine Rename : "+RenameComputerHostItem.HostName);
                    bResult = RenameSelfMachine(NewHostname.Trim(),ref errorMsg);
                }
                else
                {
                    Log.WriteLogFile("RenameHost : Host Rename : "+RenameComputerHostItem.HostName);
                    bResult = SendBroadCastMessageForRename(ref errorMsg);
                }

                if (bResult)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new System.Action(() =>
                    {
                        CloseShowDialog();
                    }));
                }
                else
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // Both rename paths can fail with an empty message, for example after a
                        // caught exception, so the generic retry text is shown instead.
                        ShowErrorMsg(string.IsNullOrEmpty(errorMsg) ? strings.String_UnableRenameTry : errorMsg,true);
                    }));
                }
            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ RenameHostOperation : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the login user name from the INI file, then that user's HostAT value, and passes
        /// both to UpdateHostInfoScript along with the new name. The follow-up steps run only if
        /// that update succeeds. A caught exception returns false with errorMsg untouched.
        /// </summary>
        public bool RenameSelfMachine(string newNameOfHost,ref string errorMsg)
        {
            try
            {
                UpdateHostScriptInfoError hostError = UpdateHostScriptInfoError.None;
                string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string sHostAT = ConfigurationIniFile.GetInstance.Read("HostAT", sUserName);
                bool bStatus = RemotePCMainUI.GetInstance.UpdateHostInfoScript(true, sHostAT, newNameOfHost, ref hostError); // Updates latest host description in config file
                if (bStatus)
                {
                    // This must follow UpdateHostInfoScript, because the message reads the new
                    // description back from the INI file rather than using newNameOfHost.
                    string msg = GetBroadcastMsgForRenameSelfMachine();
                    // Rewrites the service flags and asks for a restart before the rename
                    // broadcast is sent to the service.
                    RestartServiceAfterRename();
                    EventsToService.GetInstance.NotifyRenameHostUpdateToService(msg); //Sending suite brodcast message to service                                      
                    // The name used in the alert and the log is whatever UpdateHostInfoScript
                    // stored, which may differ from the typed text.
                    string sNewHostname = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                    CommonMethods.GetInstance.RenameComputerEmailAlert(OldHostname, sNewHostname);  // Rename Self Host Computer
                    RemotePCMainUI.GetInstance.UpdateRemotePCHostNameToBriveDor360(false);  // Updates to BriveDor360 Server after Rename
                    Log.WriteLogFile("RenameHost : Self Machine Rename Done from : "+OldHostname+", to : "+sNewHostname);
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, RenameComputerHostItem, "0", "1", "Success", "", "", "");
                    return true;
                }
                else
                {
                    // Only the missing-description error maps to the "already exists" text. Every
                    // other failure gets the generic retry text. Both cases are recorded as failed
                    // renames.
                    if (hostError == UpdateHostScriptInfoError.HostDescriptionnotavailable)
                    {
                        errorMsg = strings.String_ComputerAlreadyExists;
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, RenameComputerHostItem, "0", "0", errorMsg, "", "", "");
                    }
                    else
                    {
                        errorMsg = strings.String_UnableRenameTry;
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, RenameComputerHostItem, "0", "0", errorMsg, "", "", "");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RenameSelfMachine : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as the message is handed off. It does not wait for the remote host
        /// to confirm.
        /// </summary>
        private bool SendBroadCastMessageForRename(ref string serror)
        {
            try
            {
                string message = GetBroadcastMsgForRenameMachine();
                // An empty message means building it threw. That returns false with errorMsg still
                // empty, and the caller shows the generic retry message.
                if (!string.IsNullOrEmpty(message))
                {
                    // The message goes through the service only when the suite websocket is off,
                    // the machine is configured and the target's HostOS is 1. Otherwise the main
                    // UI sends it itself.
                    if (RemotePCMainUI.GetInstance.IsEnableSuiteWebsocket == false
                         && RemotePCMainUI.GetInstance.IsMachineConfigured() == true && RenameComputerHostItem.HostOS == 1)
                    {
                        EventsToService.GetInstance.NotifyRenameHostUpdateToService(message); //Sending suite brodcast message to service 
                        Log.WriteLogFile("RenameHost : Host Rename Brodcast Message Sent to Service : "+RenameComputerHostItem.HostName);
                    }
                    else
                    {
                        RemotePCMainUI.GetInstance.SendBroadCastMessage(message); //Sending suite brodcast message from suite
                        Log.WriteLogFile("RenameHost : Host Rename Brodcast Message Sent from Suite : "+RenameComputerHostItem.HostName);
                    }
                    return true;
                }

            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ SendBroadCastMessageForRename : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Builds the remote "updatename" message from INI values (the viewer's AT entry and IP)
        /// and the old and new names. On an exception it returns an empty string, which the caller
        /// treats as failure.
        /// </summary>
        private string GetBroadcastMsgForRenameMachine()
        {
            string resultMessage = string.Empty;
            try
            {
                string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string viewer_Pt = ConfigurationIniFile.GetInstance.Read(sUserName, "AT");
                string isString = "0";
                string niv_Name = RenameComputerHostItem.HostName;
                string new_name = NewHostname;
                string viewer_Ip = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
                // ConvertToBase64 reports through its ref flag whether encoding was needed, and a
                // name is replaced only when it was. Only the new name sets flag5. Example: HostOS
                // 1 at version 7600 with a new name that needs encoding sends the encoded newname
                // and flag5 "1". At version 7663 both names go raw with flag5 "0".
                if (RenameComputerHostItem.HostOS == 1 && HostVersion < 7663)
                {
                    bool nrequired = false;
                    bool nnewrequired = false;
                    string niv_Name_tmp = ExtensionClass.ConvertToBase64(RenameComputerHostItem.HostName, ref nrequired);
                    string new_name_tmp = ExtensionClass.ConvertToBase64(NewHostname, ref nnewrequired);
                    if (nrequired)
                    {
                        niv_Name = niv_Name_tmp;
                    }
                    if(nnewrequired)
                    {
                        new_name = new_name_tmp;
                        isString = "1";
                    }
                }
                // The message is addressed by to_machine_id and to_username. hostdesc carries the
                // current name and newname the replacement, followed by the viewer's AT value and
                // IP.
                resultMessage = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + RenameComputerHostItem.MachineID + "\",\"to_username\":\"" + RenameComputerHostItem.UserName + "\",message_details:{\"type\":\"updatename\",\"hostdesc\":\"" + niv_Name + "\",\"newname\":\"" + new_name + "\",\"viewer_pt\":\"" + viewer_Pt + "\",\"viewer_ip\":\"" + viewer_Ip + "\",\"flag5\":\"" + isString + "\"}}";
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ GetBroadcastMsgForRenameMachine : " + ex.ToString());
            }
            return resultMessage;
        }

        /// <summary>
        /// Serialized with Json.NET. message_type is HOST_DETAILS_UPDATE, host_name is the
        /// description just stored in the INI file, and flag5 is always "0". An exception yields an
        /// empty string.
        /// </summary>
        private string GetBroadcastMsgForRenameSelfMachine()
        {        
            string resultMessage = string.Empty;
            try
            {
                RenameSelfHostBrodcastMsg sendRenameSelfHost = new RenameSelfHostBrodcastMsg();
                RenameSelfHostDetails renameMsgDetails = new RenameSelfHostDetails();
                sendRenameSelfHost.message_type = "HOST_DETAILS_UPDATE";
                renameMsgDetails.host_name = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                renameMsgDetails.flag5 = "0"; // added for unicode support... flag5=1 content is unicode...flag5=0 content is not unicode..
                sendRenameSelfHost.details = renameMsgDetails;
                resultMessage = JsonConvert.SerializeObject(sendRenameSelfHost);
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("RenameHost : E @ GetBroadcastMsgForRenameSelfMachine : " + ex.ToString());
            }
            return resultMessage;
        }

        /// <summary>
        /// Rewrites ServiceType and ServiceStarted in two passes, then always requests a restart.
        /// The second pass rereads values the first may have written. Traced outcomes as (type,
        /// started): (3,1) becomes 1 and then 3, ending at (3,1). (2,1) becomes (0,0) and then
        /// (2,1). (1,1) ends at (3,1). Any other type with started 1, or any state with started not
        /// 1, ends at (2,1).
        /// </summary>
        private void RestartServiceAfterRename()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "3" 
                    && ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "1", "General Settings");
                }
                else if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "2" 
                    && ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                    Log.WriteLogFile("+++ RSAR 0/0 - Removed sleep here");
                    Log.WriteLogFile("@@@@@@ Stopping Service ReStartServiceAfterRename");
                }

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

                // Sent whichever branch ran above, so the service always gets a restart request
                // after a local rename.
                EventsToService.GetInstance.NotifyServiceRestartToService();
                Log.WriteLogFile("+++ RSAR setting service startevent 1/2");
            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ ReStartServiceAfterRename : "+ex.ToString());
            }
        }

        /// <summary>
        /// Clears the process-wide wait cursor set on OK before closing. It is invoked on the UI
        /// thread by RenameHostOperation.
        /// </summary>
        private void CloseShowDialog()
        {
            try
            {
                System.Windows.Input.Cursor apply = null;
                System.Windows.Input.Mouse.OverrideCursor = apply;
                this.Close();
            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ CloseShowDialog : " + ex.ToString());
            }
        }

        /// <summary>
        /// An empty message changes nothing, leaving the wait cursor and the disabled buttons as
        /// they are. RenameHostOperation substitutes the generic text, so its calls always carry a
        /// message.
        /// </summary>
        private void ShowErrorMsg(string errorMsg,bool isFocus)
        {
            try
            {
                if (!(string.IsNullOrEmpty(errorMsg)))
                {
                    System.Windows.Input.Cursor apply = null;
                    System.Windows.Input.Mouse.OverrideCursor = apply;
                    txtHostNameError.Visibility = Visibility.Visible;
                    txtHostNameError.Text = errorMsg;
                    btnHostOK.IsEnabled = true;
                    btnHostCancel.IsEnabled = true;
                    if (isFocus)
                        txtHostName.Focus();
                }
            }
            catch (Exception ex) {
                Log.WriteLogFile("RenameHost : E @ ShowErrorMsg : " + ex.ToString());
            }
        }
        #endregion
    }
}
